/*
 * Runs the launcher window: the constructor loads settings, starts the local Server and a
 * PipeServer, adds a tray icon, and stops the server and disposes the icon when the application
 * exits. Once the window has loaded, it forwards any command-line link to the server and runs an
 * update check as a chain of callbacks. The chain chooses reachable launcher and patch hosts,
 * shows the notice, warns about a newer launcher, fetches the patch list, and then downloads, one
 * file at a time, every file that is missing or whose hash differs. The start button is enabled
 * only after the last download, and only when the notice was not a ban.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using urVitaLauncher.MVVM.View;

namespace urVitaLauncher
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        Server server = new Server();
        TrayIcon trayIcon;
        /// <summary>
        /// Set by the notice in AppCheck and read when the downloads finish; AppCheck clears it
        /// first so that an earlier ban does not stick.
        /// </summary>
        bool ban;

        public MainWindow()
        {
            InitializeComponent();
            Setting.Init(() =>
            {
                if (Setting.DevelopMode)
                    ConsoleLog.OnConsole();
            });

            server.On();
            new PipeServer(this);
            trayIcon = new TrayIcon(OnOpen, () => Application.Current.Shutdown());
            Application.Current.Exit += (sender, e) =>
            {
                server.Off();
                trayIcon.Dispose();
            };

            KeyDown += (sender, e) =>
            {
                if (e.Key == Key.G && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                    new GMOption(AppCheck).ShowDialog();
            };
            Loaded += (sender, e) =>
            {
                // Index 0 is the program itself, so args[1] is the link the launcher was started
                // with.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length > 1)
                    OnLink(args[1]);
                AppCheck(true);
            };
        }

        void OnOpen()
        {
            Show();
            Activate();
        }

        /// <summary>
        /// Dispatcher.Invoke runs OnOpen on the UI thread, so this method may be called from
        /// another thread.
        /// </summary>
        public void OnLink(string link)
        {
            server.PacketEnqueue(new LauncherMsg { Type = LauncherMsgType.Mode, content = link.Trim() });
            Dispatcher.Invoke(OnOpen);
        }

        void AppCheck(bool isStart)
        {
            btnStart.IsEnabled = false;
            ban = false;
            // Host 0 is used when its version file answers, otherwise host 1; the same rule picks
            // the patch host separately, so the two can differ.
            int launcherIdx = DataMgr.CheckUrl(Setting.GetLauncherVersionPathName(0)) ? 0 : 1;
            Setting.SetLauncherPath(launcherIdx);
            int patchIdx = DataMgr.CheckUrl(Setting.GetPatchPathName(0)) ? 0 : 1;
            Setting.SetPatchPath(patchIdx);

            // Nesting the requests fixes their order; a null notice, such as one from a failed
            // request, just skips the message box.
            DataMgr.WebRequest<ConnectNoti>(Setting.GetNotiPathName(), noti =>
            {
                if (noti != null)
                {
                    ban = noti.notiType == ConnectNoti.NotiType.ConnectBan;
                    MessageBox.Show(noti.content, noti.title);
                }
                DataMgr.WebRequest<LauncherPatch>(Setting.GetLauncherVersionPathName(launcherIdx), launcherPatch =>
                {
                    if (launcherPatch != null && DataMgr.IsUpdate(launcherPatch.version, Setting.verion))
                        MessageBox.Show("새로운 런처가 있습니다.\r\n런처를 업데이트 해주세요.", "알림");
                    DataMgr.WebRequest<PatchList>(Setting.GetPatchPathName(patchIdx), CheckPatch);
                });
            });
        }

        void CheckPatch(PatchList patchList)
        {
            if (patchList == null)
            {
                Status_text.Content = "패치 서버에 연결할 수 없습니다.";
                return;
            }
            // ToList runs the filter inside the using, so the shared MD5 is still alive while
            // every file is hashed.
            using (var md5 = MD5.Create())
            {
                Download(patchList.patchItems.Where(item =>
                {
                    string path = Setting.gameDirectory + item.pathName;
                    return !File.Exists(path) || DataMgr.CreateHashCode(md5, path) != item.hash;
                }).ToList(), 0);
            }
        }

        void Download(List<PatchItem> items, int i)
        {
            // Reached after the last file, or at once when nothing needs downloading.
            if (i >= items.Count)
            {
                PatchProgress.Value = 100;
                Status_text.Content = ban ? "접속이 제한되었습니다." : "게임을 시작할 수 있습니다.";
                btnStart.IsEnabled = !ban;
                return;
            }
            string path = Setting.gameDirectory + items[i].pathName;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Status_text.Content = $"다운로드 중 ({i + 1}/{items.Count}) : {items[i].pathName}";
            // Overall progress counts each finished file as 100: the second of 3 files at 50%
            // gives (1*100+50)/3 = 50. On an error the chain stops and the start button stays
            // disabled; otherwise the completion callback starts the next file.
            DataMgr.SaveDataAsync(Setting.ApplyPatchUrl + items[i].pathName, path,
                (sender, e) => PatchProgress.Value = (i * 100 + e.ProgressPercentage) / items.Count,
                (sender, e) =>
                {
                    if (e.Error != null)
                        Status_text.Content = "다운로드 실패 : " + items[i].pathName;
                    else
                        Download(items, i + 1);
                });
        }

        private void OnStartButton(object sender, RoutedEventArgs e)
        {
            // Hiding rather than closing keeps the server and tray icon running while the game
            // plays.
            Process.Start(new ProcessStartInfo(Setting.gameDirectory + Setting.gameFileName) { WorkingDirectory = Setting.gameDirectory });
            Hide();
        }
    }
}
