/*
 * Keeps three boolean settings (low battery alarm, first run, tray icon) in an XML file inside a
 * data folder that is chosen and created on first use. The constructor loads the file, and if
 * loading fails it writes the defaults straight away. Each property setter rewrites the whole file
 * whenever its value actually changes.
 */
using System;
using System.IO;
using System.Xml;
namespace SettingManager
{
    public class SettingManager
    {
        private static string _settingFolder;
        public static string SettingFolder
        {
            get
            {
                // The folder is computed once and then cached, so later reads skip the lookup and
                // the directory check.
                if (string.IsNullOrEmpty(_settingFolder))
                {
                    bool useCommon = false;
                    string basefolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Any character above 127 in the per-user path makes the code use the common
                    // folder instead; for example, a path with 'é' (233) in the user name switches
                    // it.
                    for (int i = 0; i < basefolder.Length; i++)
                    {
                        if (Convert.ToInt32(basefolder[i]) > 127)
                        {
                            useCommon = true;
                            break;
                        }
                    }
                    _settingFolder = useCommon ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // The trailing backslash lets a file name be appended directly, as the
                    // settings path below does.
                    _settingFolder += @"\ChiKBPowerSetting\";
                    if (!Directory.Exists(_settingFolder))
                    {
                        Directory.CreateDirectory(_settingFolder);
                    }
                }
                return _settingFolder;
            }
        }
        /// <summary>
        /// This static initializer runs when the class is first used, so reading SettingFolder here
        /// is what creates the folder.
        /// </summary>
        private static string _settingPath =  SettingFolder + "setting.xml";
        private bool _lowBatteryAlarm;
        public bool LowBatteryAlarm
        {
            get
            {
                return _lowBatteryAlarm;
            }
            set
            {
                // Saving only on a real change means assigning the current value again does no
                // disk write.
                if (_lowBatteryAlarm != value)
                {
                    _lowBatteryAlarm = value;
                    SaveSetting();
                }
            }
        }
        private bool _showTrayIcon;
       
        public bool ShowTrayIcon
        {
            get
            {
                return _showTrayIcon;
            }
            set
            {
                if (_showTrayIcon != value)
                {
                    _showTrayIcon = value;
                    SaveSetting();
                }
            }
        }
    
        private bool _firstRun;
        public bool FirstRun
        {
            get
            {
                return _firstRun;
            }
            set
            {
                if (_firstRun != value)
                {
                    _firstRun = value;
                    SaveSetting();
                }
            }
        }

        public SettingManager()
        {
            // A false result covers both a missing file and a file that failed to parse; either
            // way the defaults replace the file.
            if (!LoadSetting())
            {
                InitialSetting();
            }
        }

        private void InitialSetting()
        {
            _lowBatteryAlarm = true;
            _firstRun = true;
            _showTrayIcon = false;
            SaveSetting();
        }

        public bool LoadSetting()
        {
            bool read = false;
            try
            {
                if (File.Exists(_settingPath))
                {
                    XmlDocument xmldoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    xmldoc.XmlResolver = null;
                    xmldoc.Load(_settingPath);
                    XmlNode lowbatterynode = xmldoc.SelectSingleNode("/DockingPowerSetting/LowBatteryAlarm");
                    // A missing node or text other than True or False throws here, and the empty
                    // catch turns that into false; any fields parsed before the failure keep their
                    // new values.
                    _lowBatteryAlarm = Boolean.Parse(lowbatterynode.InnerText);
                    XmlNode firstrunnode = xmldoc.SelectSingleNode("/DockingPowerSetting/FirstRun");
                    _firstRun =Boolean.Parse(firstrunnode.InnerText);
                    XmlNode showtrayiconnode= xmldoc.SelectSingleNode("/DockingPowerSetting/ShowTrayIcon");
                    _showTrayIcon = Boolean.Parse(showtrayiconnode.InnerText);
                    read = true;
                }
            }
            catch{}
            return read;
        }

        private void SaveSetting()
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlElement root = xmldoc.CreateElement("DockingPowerSetting");
            //first run
            XmlElement firstrun = xmldoc.CreateElement("FirstRun");
            // bool.ToString writes True or False, which Boolean.Parse reads back; the reader finds
            // elements by path, so their order does not matter.
            firstrun.InnerText = _firstRun.ToString();
            root.AppendChild(firstrun);
            //lowbatteryalarm
            XmlElement lowbatteryalarm = xmldoc.CreateElement("LowBatteryAlarm");
            lowbatteryalarm.InnerText = _lowBatteryAlarm.ToString();
            root.AppendChild(lowbatteryalarm);
            //show tray icon
            XmlElement showtrayicon = xmldoc.CreateElement("ShowTrayIcon");
            showtrayicon.InnerText = _showTrayIcon.ToString();
            root.AppendChild(showtrayicon);
            //save
            xmldoc.AppendChild(root);
            // The file is overwritten in full, and any write error is passed on to the setter or
            // constructor that called this.
            xmldoc.Save(_settingPath);
        }
    }
}
