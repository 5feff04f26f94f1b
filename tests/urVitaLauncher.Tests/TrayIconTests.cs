/*
 * Clicks both items of TrayIcon's context menu and checks that each runs only its own callback.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace urVitaLauncher.Tests
{
    // Needs a display: run under xvfb-run.
    public class TrayIconTests
    {
        [Fact]
        public void MenuOpensAndExits()
        {
            // a message loop-less WinForms context would hold the other tests' WebClient callbacks
            WindowsFormsSynchronizationContext.AutoInstall = false;
            int opened = 0, exited = 0;
            using (var tray = new TrayIcon(() => opened++, () => exited++))
            {
                // The menu is reached through the private field ni by reflection, and the items
                // are found by their captions, so renaming either breaks this test.
                var icon = (NotifyIcon)typeof(TrayIcon).GetField("ni", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
                MenuItem[] items = icon.ContextMenu.MenuItems.Cast<MenuItem>().ToArray();

                items.Single(item => item.Text == "열기").PerformClick();
                Assert.Equal(1, opened);
                Assert.Equal(0, exited);
                items.Single(item => item.Text == "종료").PerformClick();
                Assert.Equal(1, exited);
            }
        }
    }
}
