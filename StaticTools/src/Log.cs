using System;
using System.IO;

namespace StaticTools
{
    public static class Log
    {
        private static object LogLock = new object();

        /// <summary>
        /// Appends one line (time, session id, message) to ChiKBPowerSetting.log in the temp folder, and
        /// writes it to the console too when showConsole is true. A failed write is swallowed.
        /// </summary>
        public static void ShowLog(string message, string sessionId, bool showConsole)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + sessionId + "] " + message;
            try
            {
                lock (LogLock)
                {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "ChiKBPowerSetting.log"), line + Environment.NewLine);
                }
            }
            catch
            {
            }
            if (showConsole)
            {
                Console.WriteLine(line);
            }
        }
    }
}
