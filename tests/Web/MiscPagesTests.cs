using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>Pages of the seeded administrator: the menu's Shipping Estimator entry, and the pages only the company's
    /// administrator account (SessionInfo.IsMasterAdmin, user id SystemConsts.AdminUserId) may open.</summary>
    [Collection("site")]
    public class MiscPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public MiscPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>The page at the end of the link's redirects; a notice page's text is prefixed "notice".</summary>
        private string Open(string url)
        {
            for (int hops = 0; hops < 4; hops++)
            {
                string[] to = url.Split('?');
                SiteResponse page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
                if (page.Status == 302 && page.Location != null) { url = page.Location; continue; }
                string body = page.Body ?? "";
                if (to[0].StartsWith("/notification", StringComparison.OrdinalIgnoreCase))
                    return "notice " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim();
                return page.Status != 200 || body.Contains("<h1>Error</h1>") ? "error " + page.Status + " " + body : body;
            }
            return "redirect loop at " + url;
        }

        [Fact]
        public void ShippingEstimatorAndTheAdministratorsPagesOpen()
        {
            string menu = site.Get("/apphome", "", cookies).Body;
            string estimator = Regex.Match(menu, "menuId=\"157\"><a href=\"([^\"]*)\"").Groups[1].Value;
            Assert.Contains("<table class=\"list-table\">", Open(estimator)); // the sales orders, whose order the estimator rates

            // roles and users list the seeded administrator; its role opens in the role editor
            Assert.Contains("Administrator", Open("/role"));
            Assert.Contains("admin@elvodex.local", Open("/user"));
            Assert.Contains("<title>Role-Administrator", Open("/role/edit/1"));
            // the custom fields, let in by the administrator account's user id
            Assert.DoesNotMatch("^(notice|error|redirect)", Open("/customfield"));
        }
    }
}
