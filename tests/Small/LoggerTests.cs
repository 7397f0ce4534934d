using System;
using System.IO;
using Xunit;

namespace Tests.Small
{
    // ZALVARIA.Logger is the log that the tray program and the installer write: one line per call, UTC-stamped.
    public class LoggerTests
    {
        [Fact]
        public void LogLine_AppendsStampedLinesToLogFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var logger = new ZALVARIA.Logger(dir);
                logger.LogLine("first");
                logger.LogLine("second");
                var lines = File.ReadAllLines(Path.Combine(dir, "LogFile.txt"));
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("\t first", lines[0]);
                Assert.StartsWith("[", lines[1]);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
