using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Data.SqlClient;

namespace Tests.SqlServer
{
    [Xunit.CollectionDefinition("SqlServer")]
    public class SqlServerCollection : Xunit.ICollectionFixture<SqlServerFixture> { }

    /// <summary>Starts the SQL Server stand-in (stubs/SqlServer) on a free 127.0.0.1 port with a new data folder
    /// and the test schema loaded into database "tenant"; stops it and removes the folder at the end.</summary>
    public sealed class SqlServerFixture : IDisposable
    {
        public readonly int Port;
        public readonly string DataDir;
        readonly Process process;

        public static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELVODEX.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        public SqlServerFixture()
        {
            string root = RepoRoot();
            string dll = Path.Combine(root, "stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll");
            if (!File.Exists(dll))
                Run("dotnet", "build \"" + Path.Combine(root, "stubs/SqlServer/SqlServer.csproj") + "\" -nologo -v:q");
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start(); Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            DataDir = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            var psi = new ProcessStartInfo("dotnet", "\"" + dll + "\" --port " + Port + " --data \"" + DataDir + "\" --password secret --load tenant=\"" +
                                           Path.Combine(root, "tests/SqlServer/schema.sql") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            process = Process.Start(psi);
            var errors = new System.Text.StringBuilder();
            Drain(process.StandardError, errors);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
            if (line == null) { process.WaitForExit(); throw new Exception("the SQL Server stand-in did not start: " + errors); }
            Drain(process.StandardOutput, null);
        }

        static void Drain(StreamReader r, System.Text.StringBuilder into)
        {
            new System.Threading.Thread(() => { string l; while ((l = r.ReadLine()) != null) if (into != null) lock (into) into.AppendLine(l); }) { IsBackground = true }.Start();
        }

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false })) p.WaitForExit();
        }

        public string ConnectionString(string db) =>
            "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + db + ";User ID=sa;Password=secret;Encrypt=false;Connect Timeout=10";

        /// <summary>An open connection to master switched to the tenant database the way DBConn does it.</summary>
        public SqlConnection Open(string db = "tenant")
        {
            var c = new SqlConnection(ConnectionString("master"));
            c.Open();
            using (var cmd = new SqlCommand("USE [" + db + "];", c)) cmd.ExecuteNonQuery();
            return c;
        }

        /// <summary>A location of the test's own, so tests can share the database.</summary>
        public static int NewLocation(SqlConnection c, string name) =>
            Convert.ToInt32(Scalar(c, "INSERT INTO tblLocations (LocLocation) VALUES ('" + name + "') SELECT IDENT_CURRENT('tblLocations')"));

        public static object Scalar(SqlConnection c, string sql, SqlTransaction t = null)
        {
            using (var cmd = new SqlCommand(sql, c, t)) return cmd.ExecuteScalar();
        }

        public static int NonQuery(SqlConnection c, string sql, SqlTransaction t = null)
        {
            using (var cmd = new SqlCommand(sql, c, t)) return cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
