using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays Windows: posts WM_POWERBROADCAST for GUID_MONITOR_POWER_ON to the SolmeRia window through
    /// Mono's own message queue. The keyboards are the stand-in's (stubs/win32.c), listed in HID_DEVICES.
    /// </summary>
    public class SolmeRiaTests
    {
        private const string KeyboardID = "HID\\{00001124-0000-1000-8000-00805f9b34fb}_VID&00020b05_PID&8502&Col03";
        private static readonly string Log = Path.Combine(Path.GetTempPath(), "ChiKBPowerSetting.log");
        private static readonly Lazy<IntPtr> Window = new Lazy<IntPtr>(StartNotifier);
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private static IntPtr StartNotifier()
        {
            SolmeRia.SolmeRia.Start();
            FieldInfo instance = typeof(SolmeRia.SolmeRia).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static);
            for (int i = 0; i < 100 && instance.GetValue(null) == null; i++)
            {
                Thread.Sleep(100);
            }
            Form form = (Form)instance.GetValue(null);
            return (IntPtr)form.Invoke(new Func<IntPtr>(() => form.Handle));
        }

        /// <summary>
        /// Lists the devices (lines of ID, name and mark), creates their files, and sends the display
        /// states one after another; returns what the log gained once it shows the last step.
        /// </summary>
        private string SendDisplayStates(string devices, string lastStep, params byte[] states)
        {
            string list = "";
            foreach (string line in devices.Split('\n'))
            {
                string[] parts = line.Split(' ');
                File.WriteAllText(Path.Combine(_dir, parts[1]), "");
                list += parts[0] + " " + Path.Combine(_dir, parts[1]) + (parts.Length > 2 ? " " + parts[2] : "") + "\n";
            }
            File.WriteAllText(Path.Combine(_dir, "devices"), list);
            Environment.SetEnvironmentVariable("HID_DEVICES", Path.Combine(_dir, "devices"));
            long start = File.Exists(Log) ? new FileInfo(Log).Length : 0;
            Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
            MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
            foreach (byte state in states)
            {
                // POWERBROADCAST_SETTING: the setting's GUID, DataLength and the first Data byte.
                IntPtr setting = Marshal.AllocHGlobal(24);
                Marshal.Copy(new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA").ToByteArray(), 0, setting, 16);
                Marshal.WriteInt32(setting, 16, 4);
                Marshal.WriteByte(setting, 20, state);
                post.Invoke(null, new object[] { Window.Value, Enum.ToObject(msg, 0x218), new IntPtr(0x8013), setting });
            }
            // Done when the last event has come and its last step is logged.
            string gained = "";
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(100);
                gained = ReadFrom(start);
                string[] events = gained.Split(new string[] { "GUID_MONITOR_POWER_ON:" }, StringSplitOptions.None);
                if (events.Length > states.Length && events[states.Length].Contains(lastStep))
                {
                    break;
                }
            }
            return gained;
        }

        private static string ReadFrom(long start)
        {
            using (FileStream stream = new FileStream(Log, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = start;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private string Reports(string device)
        {
            return File.ReadAllText(Path.Combine(_dir, device));
        }

        [Fact]
        public void DisplayOffThenOnReachesTheMatchingKeyboard()
        {
            string log = SendDisplayStates("mouse other\n" + KeyboardID.ToUpperInvariant() + " keyboard", "new version success", 0, 1);
            Assert.Equal("14,1\n14,2\n", Reports("keyboard"));
            Assert.Equal("", Reports("other"));
            Assert.Matches("GUID_MONITOR_POWER_ON:False(.|\n)*GUID_MONITOR_POWER_ON:True", log);
        }

        [Fact]
        public void OlderFirmwareGetsTheOldFormat()
        {
            string log = SendDisplayStates(KeyboardID + " keyboard old", "old version", 1);
            Assert.Equal("14,0\n", Reports("keyboard"));
            Assert.Matches("new version fail(.|\n)*old version success", log);
        }

        [Fact]
        public void NoMatchingKeyboardSendsNothing()
        {
            string log = SendDisplayStates("HID\\VID_046D&PID_C52B other", "targetDevice don't find", 1);
            Assert.Contains("targetDevice don't find", log);
            Assert.Equal("", Reports("other"));
        }
    }
}
