using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using AO7Installer;
using Xunit;

namespace Tests.Small
{
    // The installer's database jobs (001): BACKUP DATABASE through FenneNix.DBConn against the SQL Server stand-in
    // (stubs/SqlServer), and the script updater's search for UpdateELVODEX.mdb.
    public class InstallerTests
    {
        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "ELVODEX.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        [Fact]
        public void BackupDatabase_TakesTheNextFreeFileName_AndBacksUpTheCatalogItNames()
        {
            string tmp = Path.Combine(Path.GetTempPath(), "ao7-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            File.WriteAllText(Path.Combine(tmp, "seed.sql"), "CREATE TABLE Item (Id int, Name nvarchar(50));\nINSERT INTO Item VALUES (1, 'Bolt');\n");
            var psi = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port 0 --data \"{1}\" --password secret --load \"ao]7={2}\"",
                Path.Combine(RepoRoot(), "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll"), Path.Combine(tmp, "data"), Path.Combine(tmp, "seed.sql")))
            { UseShellExecute = false, RedirectStandardOutput = true };
            Process server = Process.Start(psi);

            // BackupDatabase checks C:\SQL\AOBackup on its own disk (under Mono a folder "C:\SQL" in the current
            // directory); the stand-in writes C:\SQL\... as /SQL/..., as SQL Server on Linux does.
            string local = Path.Combine("C:\\SQL", "AOBackup");
            bool hadLocal = Directory.Exists("C:\\SQL"), hadServerDir = Directory.Exists("/SQL");
            string written = "/SQL/AOBackup/AODatabaseBackup_1.bak";
            try
            {
                string line;
                while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("listening on 127.0.0.1:")) { }
                Assert.NotNull(line);
                string port = line.Split(':')[1].Split(',')[0];

                Directory.CreateDirectory(local);
                File.WriteAllText(Path.Combine(local, "AODatabaseBackup.bak"), "an earlier backup");
                Directory.CreateDirectory("/SQL/AOBackup");

                Common.BackupDatabase("Data Source=127.0.0.1," + port + ";Initial Catalog=ao]7;User ID=sa;Password=secret;Encrypt=false;Connect Timeout=10");

                Assert.True(File.Exists(written));
                byte[] head = new byte[16];
                using (var f = File.OpenRead(written)) f.Read(head, 0, 16);
                Assert.Equal("SQLite format 3\0", Encoding.ASCII.GetString(head));
                Assert.Contains("Bolt", Encoding.UTF8.GetString(File.ReadAllBytes(written)));
            }
            finally
            {
                System.Data.SqlClient.SqlConnection.ClearAllPools();
                if (!server.HasExited) server.Kill();
                server.WaitForExit(5000);
                File.Delete(written);
                if (!hadServerDir) Directory.Delete("/SQL", true);
                if (!hadLocal) Directory.Delete("C:\\SQL", true);
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void ScriptUpdater_WithoutUpdateMdb_LogsWhereItLookedAndReturnsFalse()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ao7log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var errors = new List<Exception>();
                bool succeeded = false;
                bool result = CommonFunctions.ScriptUpdater(new ZALVARIA.Logger(dir), new Version(7, 0, 0), "Data Source=127.0.0.1;Initial Catalog=x",
                    () => succeeded = true, null, errors.Add);

                Assert.False(result);
                Assert.False(succeeded);
                Assert.Empty(errors);
                Assert.Contains("Unable to find the mdb file at path: ", File.ReadAllText(Path.Combine(dir, "LogFile.txt")));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
