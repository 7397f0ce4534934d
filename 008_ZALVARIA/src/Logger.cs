/*
 * Writes timestamped lines to a log file in the given directory, creating the file empty in the
 * constructor if it is missing. Appending and clearing share one lock per Logger instance, so
 * their writes don't interleave within that instance. The availability check and the path getter
 * take no lock.
 */
using System;
using System.IO;

namespace ZALVARIA
{
    public class Logger
    {
        private string m_Path { get; set; }
        private string m_LogFileName = "LogFile.txt";
        private object lockObj = new object();

        public Logger(string saveDirectory)
        {
            m_Path = saveDirectory;
            if (!File.Exists(Path.Combine(m_Path, m_LogFileName)))
            {
                using (File.Create(Path.Combine(m_Path, m_LogFileName)))
                {
                }
            }
        }


        public void LogLine(string message)
        {
            lock (lockObj)
            {
                try
                {
                    // Each call opens, appends and closes the file, so nothing stays held between
                    // lines. Any write failure, such as a locked file, is swallowed and that
                    // message is lost.
                    using (StreamWriter s = File.AppendText(Path.Combine(m_Path, m_LogFileName)))
                    {
                        s.WriteLine(string.Format("[{0}] \t {1}", DateTime.UtcNow, message));
                    }
                }
                catch
                {
                    // nothing to do
                }
            }
        }

        internal void ClearLog()
        {
            lock (lockObj)
            {
                File.WriteAllText(Path.Combine(m_Path, m_LogFileName), string.Empty);
            }
        }

        internal bool IsLogFileAvailable()
        {
            try
            {
                using (File.OpenWrite(Path.Combine(m_Path, m_LogFileName)))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        internal string GetLogFilePath()
        {
            return Path.Combine(m_Path, m_LogFileName);
        }
    }
}
