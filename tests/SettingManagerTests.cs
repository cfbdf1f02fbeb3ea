using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class SettingManagerTests
    {
        static SettingManagerTests()
        {
            // Mono takes the application data folder from XDG_CONFIG_HOME: keep off the real profile.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
        }

        private static string SettingPath
        {
            get { return SettingManager.SettingManager.SettingFolder + "setting.xml"; }
        }

        private static void AssertDefaults(SettingManager.SettingManager settings)
        {
            Assert.True(settings.LowBatteryAlarm);
            Assert.True(settings.FirstRun);
            Assert.False(settings.ShowTrayIcon);
            Assert.Contains("<LowBatteryAlarm>True</LowBatteryAlarm>", File.ReadAllText(SettingPath));
        }

        [Fact]
        public void FirstConstructionWritesDefaults()
        {
            File.Delete(SettingPath);
            AssertDefaults(new SettingManager.SettingManager());
        }

        [Fact]
        public void ChangedValueIsReadByNewInstance()
        {
            SettingManager.SettingManager settings = new SettingManager.SettingManager();
            settings.LowBatteryAlarm = false;
            settings.ShowTrayIcon = true;
            SettingManager.SettingManager again = new SettingManager.SettingManager();
            Assert.False(again.LowBatteryAlarm);
            Assert.True(again.ShowTrayIcon);
        }

        [Fact]
        public void DamagedFileFallsBackToDefaults()
        {
            File.WriteAllText(SettingPath, "<DockingPowerSetting><LowBatteryAlarm>False</LowBatteryAlarm><FirstRun>maybe");
            AssertDefaults(new SettingManager.SettingManager());
        }
    }
}
