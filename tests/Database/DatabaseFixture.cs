using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using FenneNix;

namespace Tests.Database
{
    /// <summary>Starts the SQL Server stand-in with stubs/SqlServer/start.sh on a free 127.0.0.1 port and a new data folder,
    /// so the database that ships with FenneNix (002_FenneNix/Database) is loaded: ELVODEX (tenant), master and NCKEYS.
    /// Stops it and removes the folder at the end.</summary>
    public sealed class DatabaseFixture : IDisposable
    {
        public readonly int Port;
        readonly string dataDir;
        readonly Process process;

        public DatabaseFixture()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELVODEX.sln"))) dir = dir.Parent;
            string root = dir.FullName;
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start(); Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            dataDir = Path.Combine(Path.GetTempPath(), "elvodexdb-" + Guid.NewGuid().ToString("N"));
            // the README's start command: every script of 002_FenneNix/Database into the tenant database, master and NCKEYS
            var psi = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs/SqlServer/start.sh") + "\" " + Port + " \"" + dataDir + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["SQL_PASSWORD"] = "secret";
            psi.EnvironmentVariables["SQL_TENANT"] = "ELVODEX";
            process = Process.Start(psi);
            var errors = new System.Text.StringBuilder();
            new System.Threading.Thread(() => { string e; while ((e = process.StandardError.ReadLine()) != null) lock (errors) errors.AppendLine(e); }) { IsBackground = true }.Start();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
            if (line == null) { process.WaitForExit(); throw new Exception("the SQL Server stand-in did not start: " + errors); }
            new System.Threading.Thread(() => { while (process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
        }

        /// <summary>The program's own connection wrapper, on the given database (DBConn logs in to master and sends USE [db]).</summary>
        public DBConn Connect(string database = "ELVODEX")
        {
            return new DBConn("Data Source=127.0.0.1," + Port + ";Initial Catalog=" + database + ";User ID=sa;Password=secret;Encrypt=false;Connect Timeout=10");
        }

        /// <summary>A session whose GetDBContext reaches the tenant database: the DatabaseConnection connection string
        /// (read from the configuration as the web application reads it from Web.config) is pointed at this server.</summary>
        public SessionInfo Session()
        {
            var all = ConfigurationManager.ConnectionStrings;
            foreach (var field in new[] { "bReadOnly", "_bReadOnly", "readOnly" })
            {
                var f = typeof(ConfigurationElementCollection).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)
                        ?? typeof(ConfigurationElement).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
                if (f != null) f.SetValue(all, false);
            }
            all.Remove("DatabaseConnection");
            all.Add(new ConnectionStringSettings("DatabaseConnection",
                "Data Source=127.0.0.1," + Port + ";Initial Catalog=ELVODEX;User ID=sa;Password=secret;Encrypt=false;Connect Timeout=10", "System.Data.SqlClient"));
            return new SessionInfo("admin@elvodex.local");
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
