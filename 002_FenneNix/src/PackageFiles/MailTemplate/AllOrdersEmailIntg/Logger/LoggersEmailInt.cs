/*
 * Appends local-time, timestamped lines to a log in a fixed subfolder of the roaming
 * application-data folder, creating the folder and file first if they are missing. Each call opens
 * and closes the file, so no writer stays open between calls.
 */
using System;
using System.IO;

namespace FenneNix
{
    public class LoggersEmailInt
    {
        const string LOGFILENAME = "EmailIntgLog.txt";

        public static void LogInfo(string msg)
        {
            Directory.CreateDirectory(CreatePath());

            var logFile = CreatePath() + LOGFILENAME;

            CreateLog(logFile);

            using (StreamWriter w = File.AppendText(logFile))
            {
                w.WriteLine($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} : {msg}");
            }
        }

        static void CreateLog(string logFile)
        {
            if (!File.Exists(logFile))
            {
                using (File.Create(logFile)) { }
            }
        }

        static string CreatePath()
        {
            // The separators come from the literal itself, and its trailing backslash lets LogInfo
            // add the file name by plain concatenation.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalteZo\\AllOrdersEmailIntg\\");
        }
    }
}
