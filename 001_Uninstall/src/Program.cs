/*
 * Starts Installer.exe from this program's own folder with the argument "u" and exits without
 * waiting for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Uninstall
{
    class Program
    {
        static void Main(string[] args)
        {
            RunProcess(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Installer.exe", "u");
        }

        public static Process RunProcess(string fileName,string arguments)
        {
            Process p = null;

            try
            {
                p = new Process();
                p.StartInfo.FileName = fileName;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.UseShellExecute = false;
                // CreateNoWindow only takes effect because UseShellExecute is false.
                p.StartInfo.CreateNoWindow = true;
                p.Start();
            }
            catch (Exception)
            {
            }

            // Start failures are swallowed, so the caller may get an unstarted Process.
            return p;
        }
    }
}
