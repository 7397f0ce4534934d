using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Data.SqlClient;
using FenneNix;

namespace Tests.Database
{
    /// <summary>Starts the SQL Server stand-in (stubs/SqlServer) on a free 127.0.0.1 port with a new data folder and the
    /// database that ships with FenneNix (002_FenneNix/Database) loaded: ELVODEX (tenant), ELVODEX_Master and NCKEYS.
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
            string root = dir.FullName, db = Path.Combine(root, "002_FenneNix", "Database");
            string exe = Path.Combine(root, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll");
            if (!File.Exists(exe))
                using (var b = Process.Start(new ProcessStartInfo("dotnet", "build \"" + Path.Combine(root, "stubs/SqlServer/SqlServer.csproj") + "\" -nologo -v:q") { UseShellExecute = false }))
                    b.WaitForExit();
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start(); Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            dataDir = Path.Combine(Path.GetTempPath(), "elvodexdb-" + Guid.NewGuid().ToString("N"));
            string loads = "";
            foreach (var f in new[] { "Tenant/01_tables.sql", "Tenant/02_seed.sql", "Tenant/03_functions.sql", "Tenant/04_views.sql", "Tenant/05_procedures.sql" })
                loads += " --load ELVODEX=\"" + Path.Combine(db, f) + "\"";
            loads += " --load ELVODEX_Master=\"" + Path.Combine(db, "Master/01_tables.sql") + "\" --load ELVODEX_Master=\"" + Path.Combine(db, "Master/02_seed.sql") + "\"";
            loads += " --load NCKEYS=\"" + Path.Combine(db, "NCKEYS/01_tables.sql") + "\"";
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + exe + "\" --port " + Port + " --data \"" + dataDir + "\" --password secret" + loads)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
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

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
