using System;
using System.IO;
using System.Web.Hosting;

namespace Tests.Web
{
    /// <summary>Starts the web application in-process once for the tests of the collection "site": a copy of the web
    /// root 003_ELVODEX (bin, Views, Content, Scripts, Global.asax, Web.config) in a temporary folder, with this test
    /// assembly added to its bin so that the host object can live in the application's AppDomain.</summary>
    public sealed class SiteFixture : IDisposable
    {
        public readonly string Root;
        public readonly SiteHost Host;

        public SiteFixture()
        {
            string web = FindWebRoot();
            Root = Path.Combine(Path.GetTempPath(), "elvodex-site-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string dir in new[] { "bin", "Views", "Content", "Scripts" })
                CopyDir(Path.Combine(web, dir), Path.Combine(Root, dir));
            foreach (string dir in new[] { "Imports", "Temp", "Attachments", "ItemImage" })
                Directory.CreateDirectory(Path.Combine(Root, dir));
            File.Copy(Path.Combine(web, "Global.asax"), Path.Combine(Root, "Global.asax"));
            File.Copy(Path.Combine(web, "Web.config"), Path.Combine(Root, "Web.config"));
            string here = Path.GetDirectoryName(typeof(SiteFixture).Assembly.Location);
            foreach (string name in new[] { "Tests.dll", "xunit.core.dll", "xunit.abstractions.dll", "xunit.assert.dll" })
                if (File.Exists(Path.Combine(here, name))) File.Copy(Path.Combine(here, name), Path.Combine(Root, "bin", name), true);
            Host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Root);
        }

        public SiteResponse Get(string path, string query = "", string cookies = null)
        {
            return Host.Send("GET", path, query, null, cookies);
        }

        public SiteResponse Post(string path, string form, string cookies = null)
        {
            return Host.Send("POST", path, "", form, cookies);
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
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
