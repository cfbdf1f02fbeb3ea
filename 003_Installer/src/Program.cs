/*
 * Installs or removes a background notification service, a logon task and a toast shortcut, chosen
 * by the first command-line argument. Both paths first delete the saved setting.xml from the
 * folder that SettingFolder resolves and creates. Install registers and starts the service, then
 * builds a scheduled task from an XML template through SetAutoRun. Uninstall stops and unregisters
 * the service, kills two program processes and deletes the task. Most step failures are swallowed
 * so later steps still run, only the task step sets the printed result, and other errors collect
 * in errorMessage.
 */
using StaticTools;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Installer {
    class Program {
        private static string _settingFolder;
        /// <summary>
        /// Resolves the folder once, caches it, and creates it on disk on first use. Example: if
        /// the roaming AppData path contains any character above code 127, such as an accented
        /// letter in the user name, the machine-wide CommonApplicationData folder is used instead.
        /// </summary>
        public static string SettingFolder {
            get {
                if (string.IsNullOrEmpty(_settingFolder)) {
                    bool useCommon = false;
                    string basefolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    for (int i = 0; i < basefolder.Length; i++) {
                        if (System.Convert.ToInt32(basefolder[i]) > 127) {
                            //If not (English + a few special chars must be fine for work)
                            useCommon = true;
                            break;
                        }
                    }
                    if (useCommon) {
                        _settingFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    } else {
                        _settingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    }
                    // The cached path always ends with a backslash, so callers append a bare file
                    // name, as _settingPath does.
                    _settingFolder += "\\ChiKBPowerSetting\\";
                    if (!Directory.Exists(_settingFolder)) {
                        Directory.CreateDirectory(_settingFolder);
                    }
                }
                return _settingFolder;
            }
        }
        /// <summary>
        /// Static initializers run in textual order, so _settingFolder is still null here and the
        /// getter computes and creates the folder when the class is first used.
        /// </summary>
        private static string _settingPath = SettingFolder + "setting.xml";

        static void Main(string[] args) {
            string errorMessage = null;
            bool result = false;
            try {
                // Only an exact, case-sensitive first argument of "u" selects uninstall; no
                // argument or any other value installs.
                bool isUninstall = (args != null && args.Length > 0 && args[0] == "u");
                string mainProgramDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                //===setting remove at first.  If load and remove, will get error.  (fail)
                try {
                    if (File.Exists(_settingPath)) {
                        File.Delete(_settingPath);
                    }
                } catch {
                }
                if (isUninstall == false) {
                    StaticTools.ToastLib.TryCreateToastShortcut();
                    Thread.Sleep(1000);
                    try {
                        // Runs the installer classes in the service executable expected beside
                        // this assembly; any exception is ignored and StartService is still
                        // attempted.
                        ManagedInstallerClass.InstallHelper(new string[] { Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\NotifyStatusService.exe" });
                    } catch {
                    }
                    // Waits up to 10 seconds for the Running state; StartService ignores any
                    // failure or timeout.
                    StartService("NotifyStatusService", 10000);
                    // "TargetPath" is the placeholder in the template that is replaced by the main
                    // program's full path; this call alone decides the install result.
                    result = SetAutoRun(mainProgramDir + "\\BRIVERIADockingPowerManager.exe", "DockingPowerManager.xml", @"TargetPath", "Briveria Chi Docking Power Status", ref errorMessage);
                } else {
                    // The service is stopped, waiting up to 10 seconds, before the "/u" pass
                    // unregisters it.
                    StopService("NotifyStatusService", 10000);
                    try {
                        ManagedInstallerClass.InstallHelper(new string[] { "/u", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\NotifyStatusService.exe" });
                    } catch {
                    }
                    // Process names carry no .exe extension; each match is killed in its own try
                    // so one failure does not stop the rest.
                    var pList = Process.GetProcessesByName("BRIVERIADockingBatterySetting");
                    if (pList != null) {
                        foreach (var p in pList) {
                            try {
                                p.Kill();
                            } catch {
                            }
                        }
                    }
                    pList = Process.GetProcessesByName("BRIVERIADockingPowerManager");
                    if (pList != null) {
                        foreach (var p in pList) {
                            try {
                                p.Kill();
                            } catch {
                            }
                        }
                    }
                    StaticTools.ToastLib.DeleteToastShortcut();
                    // On uninstall only the task deletion sets result; it is true even when no
                    // task of this name existed.
                    result = DeleteTask("Briveria Chi Docking Power Status", ref errorMessage);
                }
            } catch (Exception ex) {
                // errorMessage starts as null; concatenating onto null yields just the new text.
                errorMessage += "Main get error : " + ex.Message;
            }
            Console.WriteLine("result:" + result + "  errorMessage:" + errorMessage);
        }

        public static bool SetAutoRun(string filePath, string taskXMLPath, string keyStr, string taskName, ref string errorMessage) {
            bool result = false;
            // The template is looked up in the current working directory, not the program's
            // folder, so the installer must be started from the folder that holds the XML.
            if (File.Exists(Environment.CurrentDirectory + "\\" + taskXMLPath)) {
                try {
                    string xmlTask;
                    using (StreamReader sReader = new StreamReader(Environment.CurrentDirectory + "\\" + taskXMLPath)) {
                        xmlTask = sReader.ReadToEnd();
                    }
                    // Every occurrence of keyStr is replaced, not just the first.
                    xmlTask = xmlTask.Replace(keyStr, filePath);
                    using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService()) {
                        Microsoft.Win32.TaskScheduler.TaskFolder folder = ts.RootFolder;
                        Microsoft.Win32.TaskScheduler.Task task = null;
                        try {
                            task = folder.Tasks[taskName];
                            if (task != null) {
                                // A running instance is stopped before it is overwritten; lookup
                                // errors are ignored so a missing task still gets registered.
                                task.Stop();
                            }
                        } catch {
                        }
                        // CreateOrUpdate replaces a task of the same name; with InteractiveToken
                        // and no user or password it runs in the logged-on user's session, and Run
                        // starts it at once.
                        task = folder.RegisterTask(taskName, xmlTask, Microsoft.Win32.TaskScheduler.TaskCreation.CreateOrUpdate, null, null, Microsoft.Win32.TaskScheduler.TaskLogonType.InteractiveToken, null);
                        task.Run();
                    }
                    result = true;
                } catch (Exception ex) {
                    errorMessage += "RegisterTask get error : " + ex.Message;
                }
            } else {
                errorMessage += taskXMLPath + " not exist!!";
            }
            return result;
        }
        public static bool DeleteTask(string taskName, ref string errorMessage) {
            bool result = false;
            try {
                using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService()) {
                    Microsoft.Win32.TaskScheduler.TaskFolder folder = ts.RootFolder;
                    Microsoft.Win32.TaskScheduler.Task task = null;
                    try {
                        task = folder.Tasks[taskName];
                        if (task != null) {
                            task.Stop();
                        }
                        // Errors from a missing task or from Stop are swallowed, so result ends
                        // true whenever the TaskService itself could be opened.
                        folder.DeleteTask(taskName);
                    } catch {
                    }
                }
                result = true;
            } catch (Exception ex) {
                errorMessage += "DeleteTask get error : " + ex.Message;
            }
            return result;
        }

        public static void StartService(string serviceName, int timeoutMilliseconds) {
            using (ServiceController service = new ServiceController(serviceName)) {
                try {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                    service.Start();
                    // WaitForStatus throws once the timeout passes; that, and Start failing on a
                    // missing or already running service, are all caught.
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                } catch {
                }
            }
        }

        public static void StopService(string serviceName, int timeoutMilliseconds) {
            try {
                // Unlike StartService, the constructor here is inside the try, so nothing from it
                // can escape StopService.
                using (ServiceController service = new ServiceController(serviceName)) {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
            } catch {
            }
        }
    }
}
