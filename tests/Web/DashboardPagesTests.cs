using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>The dashboards (sales, purchasing, production and the production center) as the signed-in admin opens them
    /// from the menu: each loads the charts linked to its menu entry (refChartAppMenu) with their data, without an error
    /// notice or a server error.</summary>
    [Collection("site")]
    public class DashboardPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public DashboardPagesTests(SiteFixture site)
        {
            this.site = site;
            SiteResponse form = site.Get("/account/Login");
            cookies = form.Cookies;
            string token = Regex.Match(form.Body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            SiteResponse answer = site.Post("/account/Login", "__RequestVerificationToken=" + Uri.EscapeDataString(token)
                + "&Email=admin%40elvodex.local&Password=Elvodex%232026", cookies);
            Assert.Equal("/apphome", answer.Location);
            if (answer.Cookies != null) cookies += "; " + answer.Cookies;
        }

        [Fact]
        public void EachDashboardOpensWithItsCharts()
        {
            string problems = "";
            foreach (string path in new[] { "/sales", "/purchasing", "/production", "/production/IndexC" })
            {
                SiteResponse page = site.Get(path, "", cookies);
                // a dashboard hands on to its IndexC with a key
                if (page.Status == 302 && page.Location != null && page.Location.IndexOf("/IndexC", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    string[] to = page.Location.Split('?');
                    page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
                }
                string body = page.Body ?? "";
                if (page.Status == 302 && page.Location != null && page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase))
                {
                    string[] to = page.Location.Split('?');
                    body = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies).Body ?? "";
                    problems += path + ": notice " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim() + "\n";
                }
                else if (page.Status != 200 || body.Contains("<h1>Error</h1>"))
                    problems += path + ": " + page.Status + " " + body.Substring(0, Math.Min(300, body.Length)) + "\n";
                else if (!body.Contains("<div class=\"chart\""))
                    problems += path + ": no chart\n";
            }
            Assert.True(problems == "", problems);
        }
    }
}
