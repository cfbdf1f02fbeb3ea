// Stand-in of the TaskScheduler package (Microsoft.Win32.TaskScheduler), which drives Windows' Task
// Scheduler through COM, so that the Installer runs under Mono. It holds only the members the Installer
// calls, and keeps each registered task as an XML file in one folder, TaskScheduler under the local
// application data folder, so that a later run (the uninstall) sees it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskCreation
    {
        CreateOrUpdate = 6
    }

    public enum TaskLogonType
    {
        InteractiveToken = 3
    }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder
        {
            get
            {
                return new TaskFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler"));
            }
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        private string _folder;

        internal TaskFolder(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The registered tasks by name; a name that is not registered throws KeyNotFoundException.
        /// </summary>
        public IDictionary<string, Task> Tasks
        {
            get
            {
                Dictionary<string, Task> tasks = new Dictionary<string, Task>();
                foreach (string file in Directory.GetFiles(_folder, "*.xml"))
                {
                    tasks[Path.GetFileNameWithoutExtension(file)] = new Task(file);
                }
                return tasks;
            }
        }

        /// <summary>
        /// Registers the task, replacing one of the same name. XML that does not parse is refused
        /// with an XmlException.
        /// </summary>
        public Task RegisterTask(string path, string xmlText, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlText);
            string file = Path.Combine(_folder, path + ".xml");
            doc.Save(file);
            return new Task(file);
        }

        public void DeleteTask(string name)
        {
            File.Delete(Path.Combine(_folder, name + ".xml"));
        }
    }

    public class Task
    {
        private string _file;

        internal Task(string file)
        {
            _file = file;
        }

        /// <summary>
        /// The program of the task's Exec action.
        /// </summary>
        private string Command
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(_file);
                return doc.GetElementsByTagName("Command")[0].InnerText;
            }
        }

        /// <summary>
        /// Starts the task's program; like the scheduler, a program that cannot start is not the
        /// caller's error.
        /// </summary>
        public void Run()
        {
            try
            {
                Process.Start(Command);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ends the running instances of the task's program.
        /// </summary>
        public void Stop()
        {
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Command.Replace('\\', Path.DirectorySeparatorChar))))
            {
                try
                {
                    p.Kill();
                }
                catch
                {
                }
            }
        }
    }
}
