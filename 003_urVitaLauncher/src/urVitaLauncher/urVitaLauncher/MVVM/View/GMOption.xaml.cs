/*
 * Developer-options window that loads the launcher and patch base addresses from Setting into four
 * text boxes, lets the user pick a preset or edit them by hand, and writes them back through
 * Setting.SaveSetting. Opening the window saves the current values at once and turns DevelopMode
 * on, which also runs Setting's developer callback. The close handler saves again and calls the
 * supplied callback with false. The end-developer button instead deletes the settings file,
 * restores the defaults and turns DevelopMode off.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace urVitaLauncher.MVVM.View
{
    /// <summary>
    /// GMOption.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GMOption : Window
    {
        /// <summary>
        /// Callback supplied by the creator. It is invoked with false only when the window closes
        /// through the close handler, not when developer mode is ended.
        /// </summary>
        Action<bool> AppCheck;

        public GMOption(Action<bool> Appcheck)
        {
            InitializeComponent();
            AppCheck = Appcheck;
            OpenSetting();

            // After confirmation the saved file is removed and the in-memory settings are reset,
            // so the next Init starts without developer mode. The AppCheck callback is not invoked
            // on this path.
            btnEndDevelop.Click += (sender, e) =>
            {
                if (MessageBox.Show("설정이 초기화 됩니다.\r\n개발자 모드를 종료하시겠습니까?", "알림", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (File.Exists(Setting.settingFilePathName))
                    {
                        File.Delete(Setting.settingFilePathName);
                    }
                    Setting.SetDefaultSetting();
                    Setting.DevelopMode = false;
                    Close();
                }
            };
        }

        void OpenSetting()
        {
            LauncherVersion_text.Content = "런처버전 : " + Setting.verion;

            LauncherURL1.Text = Setting.settingInfo.launcherUrl1;
            LauncherURL2.Text = Setting.settingInfo.launcherUrl2;
            PatchURL1.Text = Setting.settingInfo.patchUrl1;
            PatchURL2.Text = Setting.settingInfo.patchUrl2;
            SettingComboBox.SelectedIndex = Setting.settingInfo.address;
            // Saving here writes Setting.ini. From then on Init finds the file and starts in
            // developer mode.
            SaveSetting();
            Setting.DevelopMode = true;
        }

        private void OnDrageTitle(object sender, MouseButtonEventArgs e)
        {
            DragMove();
            e.Handled = true;
        }

        private void OnCloseButtonUp(object sender, MouseButtonEventArgs e)
        {
            SaveSetting();
            AppCheck?.Invoke(false);
            Close();
        }

        void SaveSetting()
        {
            Setting.SaveSetting(new SettingInfo
            {
                launcherUrl1 = LauncherURL1.Text,
                launcherUrl2 = LauncherURL2.Text,
                patchUrl1 = PatchURL1.Text,
                patchUrl2 = PatchURL2.Text,
                address = SettingComboBox.SelectedIndex
            });
        }

        /// <summary>
        /// Index 0 fills both launcher boxes and both patch boxes with the main/release addresses,
        /// and index 1 fills them with the develop addresses. Any other index leaves the boxes
        /// unchanged. Nothing is persisted until SaveSetting runs.
        /// </summary>
        private void SettingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (SettingComboBox.SelectedIndex)
            {
                case 0:
                    LauncherURL1.Text = "https://cdn.example/Launcher/main/";
                    LauncherURL2.Text = "https://cdn.example/Launcher/main/";
                    PatchURL1.Text = "https://cdn.example/WindowPatch/release/";
                    PatchURL2.Text =  "https://cdn.example/WindowPatch/release/";
                    break;
                case 1:
                    LauncherURL1.Text = "https://cdn.example/Launcher/develop/";
                    LauncherURL2.Text = "https://cdn.example/Launcher/develop/";
                    PatchURL1.Text = "https://cdn.example/WindowPatch/develop/";
                    PatchURL2.Text = "https://cdn.example/WindowPatch/develop/";
                    break;
            }
               
        }
    }
}
