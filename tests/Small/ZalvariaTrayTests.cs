using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZALVARIA;

namespace Tests.Small
{
    /// <summary>An X display for Mono's WinForms: the one DISPLAY names, else an Xvfb of its own (stopped afterwards).</summary>
    public sealed class XvfbFixture : IDisposable
    {
        private readonly Process _xvfb;

        public XvfbFixture()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 800x600x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + _xvfb.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            if (_xvfb == null) return;
            _xvfb.Kill();
            _xvfb.WaitForExit(5000);
        }
    }

    // The tray connector's window and tray menu.
    public class ZalvariaTrayTests : IClassFixture<XvfbFixture>, IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zalvaria-tray-" + Guid.NewGuid().ToString("N")) + "/";

        public ZalvariaTrayTests()
        {
            Directory.CreateDirectory(_dir);
            Common.ConfigPath = _dir;
            Common.QBConfig = new Config();
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TrayClearLog_EmptiesLogFileAndTheWindowsLog()
        {
            new Logger(_dir).LogLine("Settings saved");
            Common.MainForm = new frmMain();
            try
            {
                TextBox log = Common.MainForm.Controls.OfType<TextBox>().Single(t => t.Multiline);
                Assert.Contains("Settings saved", log.Text);

                new ZALVARIA.ContextMenu().Create().Items.Cast<ToolStripItem>().Single(i => i.Text == "Clear Log").PerformClick();

                Assert.Equal("", File.ReadAllText(Path.Combine(_dir, "LogFile.txt")));
                Assert.Equal("", log.Text);
            }
            finally { Common.MainForm.Dispose(); }
        }
    }
}
