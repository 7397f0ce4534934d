using System;
using System.Web.Mvc;
using Xunit;

namespace Tests.Web
{
    /// <summary>A controller that exists only in the tests' copy of the site: reaches the global filters.</summary>
    public class webtestController : Controller
    {
        public ActionResult Fail()
        {
            throw new InvalidOperationException("Lost <connection> to the service");
        }

        public ActionResult Plain()
        {
            return Content("plain");
        }

        public ActionResult Config()
        {
            using (var db = new global::FenneNix.DBConn())
            {
                return Content(string.Join("|", global::FenneNix.Properties.Settings.Default.CacheMinutes, global::FenneNix.Properties.Settings.Default.IsSaaS,
                    new global::FenneNix.ConfigHelper().MaxUploadImageSizeInMb, db.ExecScalarString("SELECT CompanyName FROM Company")));
            }
        }

        public ActionResult Log(string marker)
        {
            global::FenneNix.Loggers.ApplicationLogger.Error(new InvalidOperationException("logged " + marker), marker);
            return Content("logged");
        }
    }

    /// <summary>Global.asax starts the application: its routes and global filters, as the running site uses them.</summary>
    [Collection("site")]
    public class StartTests
    {
        private readonly SiteFixture site;

        public StartTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void RoutesGiveTheControllersAndActionsTheLinksName()
        {
            site.Get("/webtest/Plain");

            Assert.Equal(new[] { "Home", "Index" }, site.Host.Route("/").AsSpanOf(2));
            Assert.Equal(new[] { "apphome", "Index" }, site.Host.Route("/apphome").AsSpanOf(2));
            string[] profile = site.Host.Route("/profile/e/Item/5");
            Assert.Equal(new[] { "profile", "e" }, profile.AsSpanOf(2));
            Assert.Contains("rectype=Item", profile);
            Assert.Contains("id=5", profile);
            string[] prefs = site.Host.Route("/companypref/general");
            Assert.Equal(new[] { "companypref", "Index" }, prefs.AsSpanOf(2));
            Assert.Contains("id=general", prefs);
            Assert.Null(site.Host.Route("/WebResource.axd/x"));
        }

        [Fact]
        public void GlobalFiltersDenyFramingAndShowErrorsOnTheErrorPage()
        {
            SiteResponse plain = site.Get("/webtest/Plain");
            Assert.Equal(200, plain.Status);
            Assert.Equal("DENY", plain.Headers["X-Frame-Options"]);

            SiteResponse failed = site.Get("/webtest/Fail");
            Assert.Equal(500, failed.Status);
            Assert.Contains("<h1>Error</h1>", failed.Body);
            Assert.Contains("Lost &lt;connection&gt; to the service", failed.Body);
            Assert.Contains("webtest / Fail", failed.Body);
        }
    }

    [Collection("site")]
    public class LogTests
    {
        private readonly SiteFixture site;

        public LogTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void TheApplicationLoggerWritesWhereWebConfigSays()
        {
            string marker = Guid.NewGuid().ToString("N");
            Assert.Equal(200, site.Get("/webtest/Log", "marker=" + marker).Status);

            string logs = System.IO.Path.Combine(site.Root, "Temp", "logs");
            string text = "";
            foreach (string file in System.IO.Directory.GetFiles(logs, "ELVODEX-*.log"))
                text += System.IO.File.ReadAllText(file);
            Assert.Contains("ERROR ApplicationLogger " + marker, text);
            Assert.Contains("logged " + marker, text);
        }
    }

    /// <summary>Web.config hands the library its settings, the upload limit and the database the pages read.</summary>
    [Collection("site")]
    public class ConfigTests
    {
        private readonly SiteFixture site;

        public ConfigTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void WebConfigGivesTheLibraryItsSettingsAndTheDatabase()
        {
            SiteResponse config = site.Get("/webtest/Config");
            Assert.Equal(200, config.Status);
            Assert.Equal("5|False|5|ELVODEX Sample Company", config.Body);
        }
    }

    internal static class ArrayExtensions
    {
        public static string[] AsSpanOf(this string[] values, int count)
        {
            Assert.NotNull(values);
            var first = new string[count];
            Array.Copy(values, first, count);
            return first;
        }
    }
}
