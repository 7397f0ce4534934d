using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Data.SqlClient;
using Xunit;

namespace Tests.SqlServer
{
    /// <summary>The README's start of the SQL Server stand-in: stubs/SqlServer/start.sh loads the shipped schema and seed
    /// (002_FenneNix/Database) into a new data folder and serves them with the login of 003_ELVODEX/Web.config.</summary>
    public class StartScriptTests
    {
        [Fact]
        public void StartScriptServesTheShippedDatabases()
        {
            string root = SqlServerFixture.RepoRoot();
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            string data = Path.Combine(Path.GetTempPath(), "sqlstandin-start-" + Guid.NewGuid().ToString("N"));
            var p = Process.Start(new ProcessStartInfo("bash", "stubs/SqlServer/start.sh " + port + " \"" + data + "\"")
            { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            try
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
                if (line == null) throw new Exception("start.sh did not start the stand-in: " + p.StandardError.ReadToEnd());
                string config = File.ReadAllText(Path.Combine(root, "003_ELVODEX/Web.config"));
                string password = System.Text.RegularExpressions.Regex.Match(config, "name=\"DatabaseConnection\"[^>]*Password=([^;\"]*)").Groups[1].Value;
                using (var c = new SqlConnection("Data Source=127.0.0.1," + port + ";Initial Catalog=master;User ID=sa;Password=" + password + ";Encrypt=false;Connect Timeout=10"))
                {
                    c.Open();
                    Assert.IsType<int>(SqlServerFixture.Scalar(c, "SELECT COUNT(*) FROM Tenant"));
                    using (var cmd = new SqlCommand("USE [ELVODEX];", c)) cmd.ExecuteNonQuery();
                    Assert.True((int)SqlServerFixture.Scalar(c, "SELECT COUNT(*) FROM CompanyPreference") > 0);
                    Assert.IsType<int>(SqlServerFixture.Scalar(c, "USE NCKEYS; SELECT COUNT(*) FROM NCKeys"));
                }
            }
            finally
            {
                SqlConnection.ClearAllPools();
                if (!p.HasExited) { p.Kill(); p.WaitForExit(5000); }
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }
    }
}
