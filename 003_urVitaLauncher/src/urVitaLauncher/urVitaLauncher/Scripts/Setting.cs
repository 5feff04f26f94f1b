/*
 * Launcher settings held in static state. They cover paths derived from the executable location,
 * the file version, a SettingInfo with two launcher and two patch base addresses plus a preset
 * index, and the chosen addresses in use. Init must run first: it loads Setting.ini as JSON if
 * present, which also switches developer mode on; otherwise it fills in defaults without writing a
 * file. SaveSetting replaces the info, runs the check callback and writes the file.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace urVitaLauncher
{
    /// <summary>
    /// Stored in Setting.ini as indented JSON. The address field holds the preset index chosen in
    /// the options combo box.
    /// </summary>
    [Serializable]
    public class SettingInfo
    {
        public int address;
        public string launcherUrl1 = null;
        public string launcherUrl2 = null;
        public string patchUrl1 = null; // 패치 주소
        public string patchUrl2 = null; // 패치 주소
    }

    public static class Setting
    {
        public const string gameFileName = "urVita.exe";
        public const string patchFileName = "Patch.json";
        public const string noticeFileName = "Noti.json";

        public static bool OnOption;
        public static string verion;
        public static string launcherDirectory;
        public static string gameDirectory;
        public static string settingFilePathName;

        public static SettingInfo settingInfo;

        static string applyPatchUrl;
        public static string ApplyPatchUrl
        {
            get
            {
                return applyPatchUrl;
            }
        }
        static string applyLauncherUrl;
        public static string ApplyLauncherUrl
        {
            get
            {
                return applyLauncherUrl;
            }
        }

        /// <summary>
        /// Setting DevelopMode runs the callback given to Init every time, even when the value does
        /// not change.
        /// </summary>
        static bool developer;
        public static bool DevelopMode
        {
            get
            {
                return developer;
            }
            set
            {
                developer = value;
                DevelopCallBack?.Invoke();
            }
        }
        static Action DevelopCallBack;

        static Action<SettingInfo> settingCheck;

        /// <summary>
        /// Each call replaces both callbacks. settingcheck runs once at the end with either the
        /// loaded or the default settings.
        /// </summary>
        public static void Init(Action developcallback = null, Action<SettingInfo> settingcheck = null)
        {
            DevelopCallBack = developcallback;
            settingCheck = settingcheck;

            verion = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;
            launcherDirectory = AppDomain.CurrentDomain.BaseDirectory;
            gameDirectory = AppDomain.CurrentDomain.BaseDirectory + "urVita\\";
            settingFilePathName = AppDomain.CurrentDomain.BaseDirectory + "Setting.ini";

            // The presence of the settings file alone turns developer mode on.
            if (new FileInfo(settingFilePathName).Exists)
            {
                settingInfo = JsonConvert.DeserializeObject<SettingInfo>(File.ReadAllText(settingFilePathName));
                DevelopMode = true;
            }
            else
            {
                settingInfo = new SettingInfo();
                SetDefaultSetting();
            }
            settingCheck?.Invoke(settingInfo);
        }

        /// <summary>
        /// Resets only the fields of the current settingInfo. It neither runs the callback nor
        /// saves.
        /// </summary>
        public static void SetDefaultSetting()
        {
            settingInfo.launcherUrl1 = "https://cdn.example/Launcher/main/";
            settingInfo.launcherUrl2 = "https://cdn.example/Launcher/main/";
            settingInfo.patchUrl1 = "https://cdn.example/WindowPatch/release/";
            settingInfo.patchUrl2 = "https://cdn.example/WindowPatch/release/";
            settingInfo.address = 0;
        }

        public static void SaveSetting(SettingInfo info)
        {
            settingInfo = info;
            settingCheck?.Invoke(settingInfo);
            string jsonData = JsonConvert.SerializeObject(settingInfo, Formatting.Indented);
            File.WriteAllText(settingFilePathName, jsonData);
        }

        /// <summary>
        /// An index of 0 or below picks the first address, and anything higher picks the second.
        /// Example: idx 1 gives patchUrl2 + "Patch.json".
        /// </summary>
        public static string GetPatchPathName(int idx)
        {
            return idx <= 0? settingInfo.patchUrl1 + patchFileName : settingInfo.patchUrl2 + patchFileName;
        }
        public static string GetLauncherVersionPathName(int idx)
        {
            return idx <= 0 ? settingInfo.launcherUrl1 + "Patch_ZalbeTro.json" : settingInfo.launcherUrl2 + "Patch_ZalbeTro.json";
        }
        /// <summary>
        /// Depends on SetLauncherPath having run first. Before that, applyLauncherUrl is null and
        /// the result is just the file name.
        /// </summary>
        public static string GetNotiPathName()
        {
            return applyLauncherUrl + noticeFileName;
        }

        /// <summary>
        /// Chooses the patch base returned by ApplyPatchUrl, using the same index rule as
        /// GetPatchPathName.
        /// </summary>
        public static void SetPatchPath(int idx)
        {
            if (idx <= 0)
                applyPatchUrl = settingInfo.patchUrl1;
            else
                applyPatchUrl = settingInfo.patchUrl2;
        }

        public static void SetLauncherPath(int idx)
        {
            if (idx <= 0)
                applyLauncherUrl = settingInfo.launcherUrl1;
            else
                applyLauncherUrl = settingInfo.launcherUrl2;
        }
    }
}
