using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Hosting;

namespace Tests.Web
{
    /// <summary>Starts the web application in-process once for the tests of the collection "site": a copy of the web
    /// root 003_ELVODEX (bin, Views, Content, Scripts, App_GlobalResources, Global.asax, Web.config) in a temporary folder, with this test
    /// assembly added to its bin so that the host object can live in the application's AppDomain; and the SQL Server
    /// stand-in on a free port with the schema and seed of 002_FenneNix/Database loaded, as deploy/start.sh does,
    /// the copy's Web.config pointing at it.</summary>
    public sealed class SiteFixture : IDisposable
    {
        public readonly string Root;
        public readonly SiteHost Host;
        /// <summary>Where the copy's Web.config has the web-service stand-in (stubs/Services WebStandIn) that a test starts.</summary>
        public readonly string WebEndpoint = "http://127.0.0.1:" + FreePort();
        private readonly Process database;

        public SiteFixture()
        {
            string web = FindWebRoot();
            Root = Path.Combine(Path.GetTempPath(), "elvodex-site-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string dir in new[] { "bin", "Views", "Content", "Scripts", "App_GlobalResources" })
                if (Directory.Exists(Path.Combine(web, dir))) CopyDir(Path.Combine(web, dir), Path.Combine(Root, dir));
            foreach (string dir in new[] { "Imports", "Temp", "Attachments", "ItemImage" })
                Directory.CreateDirectory(Path.Combine(Root, dir));
            File.Copy(Path.Combine(web, "Global.asax"), Path.Combine(Root, "Global.asax"));
            int port = FreePort();
            File.WriteAllText(Path.Combine(Root, "Web.config"), File.ReadAllText(Path.Combine(web, "Web.config"))
                .Replace("Data Source=127.0.0.1,14330;", "Data Source=127.0.0.1," + port + ";").Replace("http://127.0.0.1:19580", WebEndpoint));
            database = StartDatabase(Path.GetDirectoryName(web), port, Path.Combine(Root, "data"));
            try
            {
                string here = Path.GetDirectoryName(typeof(SiteFixture).Assembly.Location);
                foreach (string name in new[] { "Tests.dll", "xunit.core.dll", "xunit.abstractions.dll", "xunit.assert.dll" })
                    if (File.Exists(Path.Combine(here, name))) File.Copy(Path.Combine(here, name), Path.Combine(Root, "bin", name), true);
                Host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Root);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public SiteResponse Get(string path, string query = "", string cookies = null)
        {
            return Host.Send("GET", path, query, null, cookies);
        }

        public SiteResponse Post(string path, string form, string cookies = null)
        {
            return Host.Send("POST", path, "", form, cookies);
        }

        /// <summary>Signs the seeded administrator in through the login form, as a browser does: the session's cookies.</summary>
        public string SignIn()
        {
            SiteResponse form = Get("/account/Login");
            SiteResponse answer = Post("/account/Login", "__RequestVerificationToken=" + Uri.EscapeDataString(System.Text.RegularExpressions.Regex.Match(form.Body,
                "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) + "&Email=admin%40elvodex.local&Password=Elvodex%232026", form.Cookies);
            Xunit.Assert.Equal("/apphome", answer.Location);
            return form.Cookies + (answer.Cookies != null ? "; " + answer.Cookies : "");
        }

        public void Dispose()
        {
            try { database.Kill(); database.WaitForExit(10000); } catch (InvalidOperationException) { }
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process StartDatabase(string repo, int port, string dataDir)
        {
            string dll = Path.Combine(repo, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll");
            if (!File.Exists(dll))
                using (var build = Process.Start(new ProcessStartInfo("dotnet", "build \"" + Path.Combine(repo, "stubs", "SqlServer", "SqlServer.csproj") + "\" -nologo -v:q") { UseShellExecute = false }))
                    build.WaitForExit();
            string password = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Path.Combine(repo, "003_ELVODEX", "Web.config")), "Password=([^;\"]*)").Groups[1].Value;
            var args = new System.Text.StringBuilder("\"" + dll + "\" --port " + port + " --data \"" + dataDir + "\" --password \"" + password + "\"");
            foreach (var db in new[] { new[] { "ELVODEX", "Tenant" }, new[] { "master", "Master" }, new[] { "NCKEYS", "NCKEYS" } })
            {
                string dir = Path.Combine(repo, "002_FenneNix", "Database", db[1]);
                if (!Directory.Exists(dir)) continue;
                string[] scripts = Directory.GetFiles(dir, "*.sql");
                Array.Sort(scripts, StringComparer.Ordinal);
                foreach (string script in scripts) args.Append(" --load ").Append(db[0]).Append("=\"").Append(script).Append('"');
            }
            var process = Process.Start(new ProcessStartInfo("dotnet", args.ToString()) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
            if (line == null)
            {
                process.WaitForExit(10000);
                throw new InvalidOperationException("the SQL Server stand-in did not start");
            }
            new System.Threading.Thread(() => { while (process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
            return process;
        }

        private static string FindWebRoot()
        {
            for (string dir = AppDomain.CurrentDomain.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, "003_ELVODEX", "Global.asax"))) return Path.Combine(dir, "003_ELVODEX");
            throw new DirectoryNotFoundException("003_ELVODEX not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        private static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from)) CopyDir(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    [Xunit.CollectionDefinition("site")]
    public class SiteCollection : Xunit.ICollectionFixture<SiteFixture>
    {
    }
}
