using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        private static readonly string Out = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out"));
        private readonly string _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private string TaskFolder
        {
            get { return Path.Combine(_home, ".local", "share", "TaskScheduler"); }
        }

        /// <summary>
        /// Runs a program of the output folder under Mono as its user would, with a throwaway profile.
        /// </summary>
        private string Run(string program, string args, string workingDirectory)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Out, program) + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = workingDirectory;
            info.EnvironmentVariables["HOME"] = _home;
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_PATH"] = Out;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void InstallRegistersTaskAndUninstallRemovesIt()
        {
            string setting = Directory.CreateDirectory(Path.Combine(_home, ".config", "ChiKBPowerSetting")).FullName + "/setting.xml";
            File.WriteAllText(setting, "<DockingPowerSetting />");

            Assert.Contains("result:True  errorMessage:" + Environment.NewLine, Run("Installer.exe", "", Out));
            Assert.False(File.Exists(setting));
            string[] tasks = Directory.GetFiles(TaskFolder);
            Assert.Single(tasks);
            Assert.Contains("<Command>" + Out + "\\BRIVERIADockingPowerManager.exe</Command>", File.ReadAllText(tasks[0]));

            // Uninstall starts "Installer.exe u" and does not wait for it.
            Run("Uninstall.exe", "", _home);
            for (int i = 0; i < 100 && Directory.GetFiles(TaskFolder).Length > 0; i++)
            {
                Thread.Sleep(200);
            }
            Assert.Empty(Directory.GetFiles(TaskFolder));
        }

        [Fact]
        public void InstallFromFolderWithoutTemplateFails()
        {
            string output = Run("Installer.exe", "", _home);
            Assert.Contains("result:False", output);
            Assert.Contains("DockingPowerManager.xml not exist!!", output);
        }
    }
}
