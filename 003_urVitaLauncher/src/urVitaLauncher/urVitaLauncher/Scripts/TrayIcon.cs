/*
 * Shows a system tray icon whose context menu offers open and exit, each forwarding to a callback
 * from the creator. Double-clicking the icon also opens. The icon becomes visible in the
 * constructor and stays until Dispose releases it.
 */
using System;
using System.Windows.Forms;

namespace urVitaLauncher
{
    public class TrayIcon : IDisposable
    {
        NotifyIcon ni = new NotifyIcon();
        public TrayIcon(Action onOpen, Action onExit)
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem open = new MenuItem();
            MenuItem exit = new MenuItem();

            contextMenu.MenuItems.Add(open);
            contextMenu.MenuItems.Add(exit);

            // Index sets the menu order, with open first and exit second.
            open.Index = 0;
            open.Text = "열기";
            open.Click += new EventHandler((sender, e) =>
            {
                onOpen?.Invoke();
            });

            exit.Index = 1;
            exit.Text = "종료";
            exit.Click += new EventHandler((sender, e) =>
            {
                onExit?.Invoke();
            });

            ni.Icon = urVitaLauncher.Properties.Resources.icon;
            ni.Visible = true;
            ni.DoubleClick += new EventHandler((senders, args) =>
            {
                onOpen?.Invoke();
            });

            ni.ContextMenu = contextMenu;
            ni.Text = "urVita";

        }

        public void Dispose()
        {
            ni.Dispose();
        }
    }
}
