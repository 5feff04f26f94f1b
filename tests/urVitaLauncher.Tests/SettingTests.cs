/*
 * Tests Setting's ini round trip and its choice between the first and second URLs; Setting's state
 * is static, and the ini file sits next to the test binaries.
 */
using System;
using System.IO;
using Xunit;

namespace urVitaLauncher.Tests
{
    public class SettingTests
    {
        [Fact]
        public void InitSaveAndLoadSettingIni()
        {
            string ini = AppDomain.CurrentDomain.BaseDirectory + "Setting.ini";
            // Deleting the ini makes Init start from the defaults.
            File.Delete(ini);
            int developCalls = 0;
            SettingInfo checkedInfo = null;

            // The first callback runs only in develop mode; the second receives the loaded
            // SettingInfo.
            Setting.Init(() => developCalls++, info => checkedInfo = info);
            Assert.False(Setting.DevelopMode);
            Assert.Equal(0, developCalls);
            Assert.Same(Setting.settingInfo, checkedInfo);
            Assert.Equal("https://cdn.example/Launcher/main/", Setting.settingInfo.launcherUrl2);
            Assert.Equal("https://cdn.example/WindowPatch/release/", Setting.settingInfo.patchUrl1);

            var saved = new SettingInfo { address = 1, launcherUrl1 = "http://launcher.test/", patchUrl2 = "http://patch.test/" };
            // Saving writes the ini and hands the saved object to the same check callback.
            Setting.SaveSetting(saved);
            Assert.Same(saved, checkedInfo);
            Assert.True(File.Exists(ini));

            // Reloading gives address 1, which turns on DevelopMode and runs the develop callback
            // once.
            Setting.Init(() => developCalls++, info => checkedInfo = info);
            Assert.True(Setting.DevelopMode);
            Assert.Equal(1, developCalls);
            Assert.Equal(1, Setting.settingInfo.address);
            Assert.Equal("http://launcher.test/", Setting.settingInfo.launcherUrl1);
            Assert.Equal("http://patch.test/", Setting.settingInfo.patchUrl2);
            File.Delete(ini);
        }

        [Fact]
        public void IndexChoosesUrl1OrUrl2()
        {
            // Setting settingInfo directly skips the ini.
            Setting.settingInfo = new SettingInfo { launcherUrl1 = "L1/", launcherUrl2 = "L2/", patchUrl1 = "P1/", patchUrl2 = "P2/" };
            Assert.Equal("P1/Patch.json", Setting.GetPatchPathName(0));
            Assert.Equal("P2/Patch.json", Setting.GetPatchPathName(1));
            Assert.Equal("L1/Patch_ZalbeTro.json", Setting.GetLauncherVersionPathName(0));
            Assert.Equal("L2/Patch_ZalbeTro.json", Setting.GetLauncherVersionPathName(1));

            // SetPatchPath chooses the base that ApplyPatchUrl returns, and SetLauncherPath
            // chooses the base that GetNotiPathName uses.
            Setting.SetPatchPath(1);
            Assert.Equal("P2/", Setting.ApplyPatchUrl);
            Setting.SetPatchPath(0);
            Assert.Equal("P1/", Setting.ApplyPatchUrl);
            Setting.SetLauncherPath(1);
            Assert.Equal("L2/Noti.json", Setting.GetNotiPathName());
            Setting.SetLauncherPath(0);
            Assert.Equal("L1/Noti.json", Setting.GetNotiPathName());
        }
    }
}
