/*
 * Shows one Windows toast about battery state from a hidden window, then closes itself. The
 * constructor reads a battery percentage and a charging flag from the command line, and these two
 * fields drive both the localized message from GetToastContent and the image file from
 * GetImagePath. ShowToast fills a text-and-image template, hooks three handlers and shows it with
 * a three-second expiry. The activated and dismissed handlers close the window, the activated one
 * first launching a settings program. The failed handler retries the toast until _counter runs
 * out, and each close is marshalled onto the window's dispatcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using StaticTools;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace LowBatteryNotify
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Percentage to show, also used for choosing the image and the message.
        /// </summary>
        private int batteryValue;
        /// <summary>
        /// 1 means charging and 0 means on battery; any other value selects the
        /// plugged-in-not-charging text and the 100_76 image.
        /// </summary>
        private int chargingByte;
        private string _toastTitle = "Chi Keyboard Power";
        /// <summary>
        /// Retry budget for ToastFailed: 10 means at most ten re-shows before the window closes.
        /// </summary>
        private int _counter = 10;

        public MainWindow()
        {
            InitializeComponent();
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so the values are the first two user arguments; a
            // non-numeric one makes int.Parse throw out of the constructor.
            if (args.Length >= 3)
            {
                batteryValue = int.Parse(args[1]);
                chargingByte = int.Parse(args[2]);
            }
            else
            {
                // With no arguments, 9 and 0 give the low-battery image and the m_Battery_10 text
                // showing 9%.
                batteryValue = 9;
                chargingByte = 0;
            }
            // Shortcut creation is attempted before the first toast is shown; a false result is
            // logged, an exception is swallowed, and the toast is shown either way.
            try
            {
                bool created = ToastLib.TryCreateToastShortcut();
                if (!created)
                {
                    Log.ShowLog("LowBatteryNotify TryCreateToastShortcut get error", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
            }
            catch (Exception)
            {
            }
            ShowToast(_toastTitle, GetToastContent(), GetImagePath());
            // The window stays hidden and only closes through the toast's activated, dismissed or
            // failed handlers, or once the constructor ends if the toast could not be shown.
            Visibility = Visibility.Hidden;
        }

        private string GetImagePath()
        {
            string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string imageName;
            if (chargingByte == 1)
            {
                // The cut-off is strict: 10% while charging still picks the under_10 image.
                imageName = batteryValue > 10 ? "toast_charging_in_general.png" : "toast_charging_under_10.png";
            }
            else if (chargingByte == 0)
            {
                // Bands run from the top, so 60 fails >75, passes >50 and yields toast_75_51.png;
                // 10 and below fall through to toast_low_battery.png.
                if (batteryValue > 75)
                    imageName = "toast_100_76.png";
                else if (batteryValue > 50)
                    imageName = "toast_75_51.png";
                else if (batteryValue > 25)
                    imageName = "toast_50_26.png";
                else if (batteryValue > 10)
                    imageName = "toast_25_11.png";
                else
                    imageName = "toast_low_battery.png";
            }
            else
            {
                imageName = "toast_100_76.png";
            }
            // Images are expected beside the entry assembly, not in the working directory.
            return folder + "\\" + imageName;
        }

        private string GetToastContent()
        {
            string content;
            if (chargingByte == 1)
            {
                // The resource marks the number's spot with a bare percent sign; "%" and the
                // full-width "％" are each replaced, so 42 turns "%" into "42%".
                content = Application.Current.Resources["m_Charging"] as string;
                content = content.Replace("%", batteryValue + "%");
                content = content.Replace("％", batteryValue + "％");
            }
            else if (chargingByte == 0)
            {
                if (batteryValue > 10)
                {
                    content = Application.Current.Resources["m_Battery_Remaining"] as string;
                    content = content.Replace("%", batteryValue + "%");
                    content = content.Replace("％", batteryValue + "％");
                }
                else if (batteryValue > 3)
                {
                    // This text carries a literal 10; each spacing and order of number and sign is
                    // rewritten, so with 7 "10%" becomes "7%" and "%10" becomes "%7".
                    content = Application.Current.Resources["m_Battery_10"] as string;
                    content = content.Replace("10%", batteryValue + "%");
                    content = content.Replace("10 %", batteryValue + " %");
                    content = content.Replace("10％", batteryValue + "％");
                    content = content.Replace("%10", "%" + batteryValue);
                }
                else
                {
                    // Covers 3 and below, including 0 and negatives, by rewriting the literal 3
                    // the same way.
                    content = Application.Current.Resources["m_Battery_3"] as string;
                    content = content.Replace("3%", batteryValue + "%");
                    content = content.Replace("3 %", batteryValue + " %");
                    content = content.Replace("3％", batteryValue + "％");
                    content = content.Replace("%3", "%" + batteryValue);
                }
            }
            else
            {
                content = Application.Current.Resources["m_PluginNotCharging"] as string;
                content = content.Replace("%", batteryValue + "%");
                content = content.Replace("％", batteryValue + "％");
            }
            return content;
        }

        public void ShowToast(string toastTitle, string str, string imagePath)
        {
            try
            {
                // This template has one text element and one image element, so index 0 addresses
                // each.
                XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText01);
                XmlNodeList textNodes = toastXml.GetElementsByTagName("text");
                textNodes[0].AppendChild(toastXml.CreateTextNode(str));
                // The image source must be a URI, so the local path is prefixed with the file
                // scheme.
                imagePath = "file:///" + imagePath;
                XmlNodeList imageNodes = toastXml.GetElementsByTagName("image");
                imageNodes[0].Attributes.GetNamedItem("src").NodeValue = imagePath;
                ToastNotification toast = new ToastNotification(toastXml);
                toast.Activated += ToastActivated;
                toast.Dismissed += ToastDismissed;
                toast.Failed += ToastFailed;
                // After three seconds the notification is no longer shown, which bounds how long
                // the process waits for an event.
                toast.ExpirationTime = new DateTimeOffset(DateTime.Now.AddSeconds(3));
                // The notifier uses the app id from ToastLib, the same class that created the
                // shortcut in the constructor.
                ToastNotificationManager.CreateToastNotifier(ToastLib.APP_ID).Show(toast);
                Log.ShowLog("TransformNotifier ShowToast end", Process.GetCurrentProcess().SessionId.ToString(), false);
            }
            catch (Exception ex)
            {
                // Toast events and failures may arrive on a thread other than the window's, so
                // logging and Close are marshalled to the dispatcher; they are queued, as a failure
                // in the constructor must not close the window before the constructor ends.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Log.ShowLog("ShowToast get error: " + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
                    Close();
                }));
            }
        }

        private void ToastActivated(ToastNotification sender, object e)
        {
            try
            {
                // The settings program is started from the folder of the entry assembly; if it is
                // missing, the catch below logs and still closes.
                Process.Start(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\BRIVERIADockingBatterySetting.exe");
                // Invoke blocks the toast callback thread until the window has closed on its own
                // thread.
                Dispatcher.Invoke(new Action(() => Close()));
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Log.ShowLog("ToastActivated get error: " + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
                    Close();
                }));
            }
        }

        private void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs e)
        {
            try
            {
                Log.ShowLog("ToastDismissed", Process.GetCurrentProcess().SessionId.ToString(), false);
                // Each log and the close run on the dispatcher one after another, so the close
                // follows both messages.
                Dispatcher.Invoke(new Action(() =>
                {
                    Log.ShowLog("ToastDismissed : " + e.ToString(), Process.GetCurrentProcess().SessionId.ToString(), false);
                }));
                Dispatcher.Invoke(new Action(() =>
                {
                    Log.ShowLog("ToastDismissed 1 ", Process.GetCurrentProcess().SessionId.ToString(), false);
                    Close();
                }));
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Log.ShowLog("ToastDismissed get error: " + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
                    Close();
                }));
            }
        }

        private void ToastFailed(ToastNotification sender, ToastFailedEventArgs e)
        {
            try
            {
                Log.ShowLog("ToastFailed e:" + e.ToString(), Process.GetCurrentProcess().SessionId.ToString(), false);
                // Post-decrement compares before subtracting: values 10 through 1 allow a retry,
                // and the eleventh failure sees 0 and closes.
                if (_counter-- > 0)
                {
                    // The short pause runs on the event's thread, not the window's, and precedes a
                    // fresh toast that gets its own handlers.
                    Thread.Sleep(200);
                    ShowToast(_toastTitle, GetToastContent(), GetImagePath());
                }
                else
                {
                    Dispatcher.Invoke(new Action(() => Close()));
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Log.ShowLog("ToastFailed get error: " + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
                    Close();
                }));
            }
        }
    }
}
