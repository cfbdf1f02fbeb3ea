/*
 * Runs a hidden window on its own STA thread that registers for monitor power setting
 * notifications and, on each change, sends a two-byte HID feature report to one specific keyboard.
 * Start launches the thread and Application.Run. The first SetVisibleCore call creates the window
 * handle, registers for the notification and records the shared static instance that Stop later
 * uses. WndProc routes WM_POWERBROADCAST to OnPowerBroadcast, which unpacks the setting and passes
 * its data byte to SendData. SendData finds the device, opens it, tries the newer report encoding
 * and falls back to the older one, logging each outcome through ShowOutput.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;

namespace SolmeRia
{
    /// <summary>
    /// Managed mirror of the payload that lParam points to; Data is declared as a single byte, so
    /// only the first byte of the setting's data is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct POWERBROADCAST_SETTING
    {
        public Guid PowerSetting;
        public uint DataLength;
        public byte Data;
    }
    public class SolmeRia : System.Windows.Forms.Form
    {

        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        private static Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA");

        [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(
            IntPtr hRecipient,
            ref Guid PowerSettingGuid,
            Int32 Flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateFile([MarshalAs(UnmanagedType.LPStr)] string strName,
         uint nAccess, uint nShareMode, IntPtr lpSecurity, uint nCreationFlags,
         uint nAttributes, IntPtr lpTemplate);

        public const uint GENERIC_WRITE = 0x40000000;
        public const uint GENERIC_READ = 0x80000000;
        public const uint FILE_SHARE_READ = 0x00000001;
        public const uint FILE_SHARE_WRITE = 0x00000002;
        public const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        [DllImport("hid.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public static extern bool HidD_SetFeature(
            IntPtr handle,
            byte* buffer,
            int bufferLength
        );

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int CloseHandle(IntPtr hFile);

        protected const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Set by SetVisibleCore on the form thread and read by Stop from any thread; it stays null
        /// until the form has been shown.
        /// </summary>
        private static SolmeRia mInstance;
        public static void Start()
        {
            // we can't show a Form unless we run in STA mode, but the console runs MTA...
            Thread thread = new Thread(runForm);
            thread.SetApartmentState(ApartmentState.STA);
            // Background, so this thread does not keep the process alive once the foreground
            // threads exit.
            thread.IsBackground = true;
            thread.Start();
        }
        public static void Stop()
        {
            // we synchronously invoke endForm here on the other thread
            if (mInstance == null)
            {
                // Also thrown if Stop runs before the form thread reaches SetVisibleCore, because
                // Start returns without waiting for it.
                throw new System.InvalidOperationException("Notifier not started");
            }
            // Invoke blocks until endForm has run on the form thread, which owns the window.
            mInstance.Invoke(new MethodInvoker(mInstance.endForm));
        }
        static void runForm()
        {
            Application.Run(new SolmeRia());
        }
        void endForm()
        {
            this.Close();
            // Exit ends the message loop started in runForm, so that thread can finish.
            Application.Exit();
        }

        protected override void SetVisibleCore(bool value)
        {
            // Only the first call creates the handle and registers, since registration needs a
            // valid window handle. Later calls just keep the form hidden.
            if (mInstance == null)
            {
                this.Text = "SolmeRia";
                this.CreateHandle();

                RegisterPowerSettingNotification(
                    this.Handle,
                    ref GUID_MONITOR_POWER_ON,
                    DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            mInstance = this;
            // Forcing false keeps the window hidden whatever Application.Run asks for, while its
            // handle still receives messages.
            value = false;
            base.SetVisibleCore(value);
        }



        static object ShowOutputLock = new object();

        protected override void WndProc(ref Message m)
        {

            // Any exception from the handler is swallowed, so base.WndProc still runs for every
            // message.
            try
            {

                if (m.Msg == WM_POWERBROADCAST)
                {

                    // WParam contains the power event type.
                    OnPowerBroadcast(m.WParam, m.LParam);
                }

            }
            catch (Exception)
            {

            }

            base.WndProc(ref m);
        }

        private static void ShowOutput(String message)
        {

            try
            {

                // Serialises log and console writes from concurrent callers. A failure in either
                // write is dropped.
                lock (ShowOutputLock)
                {
                    StaticTools.Log.ShowLog(message, System.Diagnostics.Process.GetCurrentProcess().SessionId.ToString(), false);
                    Console.WriteLine(message);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Processes the received WM_POWERBROADCAST message and forwards the monitor state to the keyboard.
        /// </summary>
        /// <param name="wParam">The event that occurred.</param>
        /// <param name="lParam">Additional event-dependent data.</param>
        private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
        {

            int nMsg = wParam.ToInt32();
            // Other power broadcast events are ignored.
            if (nMsg == PBT_POWERSETTINGCHANGE)
            {
                POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
                if (ps.PowerSetting == GUID_MONITOR_POWER_ON)
                {
                    // Only a byte equal to 1 is logged as true. The raw byte goes to SendData
                    // unchanged.
                    ShowOutput("GUID_MONITOR_POWER_ON:" + (ps.Data == 1));
                    SendData(ps.Data);
                }
            }

        }

        public void SendData(byte data)
        {

            string expectedHardwareID = "HID\\{00001124-0000-1000-8000-00805f9b34fb}_VID&00020b05_PID&8502&Col03";

            List<StaticTools.HidDeviceInfos.EnumDeviceClass> DeviceList = StaticTools.HidDeviceInfos.GetHIDDeviceList();


            StaticTools.HidDeviceInfos.EnumDeviceClass targetDevice = null;

            foreach (var device in DeviceList)
            {
                // The match is case-insensitive and the first equal entry wins. With no match, the
                // method logs and returns before any handle is opened.
                if (device.HardwareID.ToLowerInvariant() == expectedHardwareID.ToLowerInvariant())
                {
                    targetDevice = device;
                    break;
                }
            }
            if (targetDevice == null)
            {
                ShowOutput("targetDevice don't find");
                return;
            }
            IntPtr pHandle = CreateFile(targetDevice.DevicePath, GENERIC_READ | GENERIC_WRITE,
               FILE_SHARE_WRITE | FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING,
               FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            try
            {
                // -1 is the invalid handle value that CreateFile returns on failure.
                if (pHandle.ToInt32() != -1)
                {

                    // Try the newer keyboard protocol first; fall back to the older one if it fails.
                    byte[] cfgBufferData = new byte[2];
                    // Newer encoding: data 0 gives {14, 1}, and any nonzero data (say 1) gives
                    // {14, 2}.
                    cfgBufferData[0] = 14;
                    if (data == 0)
                    {
                        cfgBufferData[1] = 1;
                    }
                    else
                    {
                        cfgBufferData[1] = 2;
                    }
                    unsafe
                    {
                        bool newversion = false;
                        // fixed pins the array so its address stays valid during the native call.
                        fixed (byte* buffer = cfgBufferData)
                        {
                            if (!HidD_SetFeature(pHandle, buffer, 2))
                            {
                                ShowOutput("HidD_SetFeature new version fail");
                            }
                            else
                            {
                                ShowOutput("HidD_SetFeature new version success");
                                newversion = true;
                            }
                        }
                        // Runs only when the newer send failed. The older encoding keeps 1 for
                        // data 0 but uses 0 for nonzero data, so data 1 gives {14, 0}.
                        if (!newversion)
                        {
                            cfgBufferData = new byte[2];
                            cfgBufferData[0] = 14;
                            if (data == 0)
                            {
                                cfgBufferData[1] = 1;
                            }
                            else
                            {
                                cfgBufferData[1] = 0;
                            }
                            fixed (byte* buffer = cfgBufferData)
                            {
                                if (!HidD_SetFeature(pHandle, buffer, 2))
                                {
                                    ShowOutput("HidD_SetFeature old version fail");
                                }
                                else
                                {
                                    ShowOutput("HidD_SetFeature old version success");
                                }
                            }
                        }
                    }
                }
                else
                {
                    ShowOutput("CreateFile get error");
                }
            }
            finally
            {
                // Runs whether or not the sends succeeded, so the handle from CreateFile is
                // released on each path that reaches the try block.
                CloseHandle(pHandle);
            }
        }
    }
}
