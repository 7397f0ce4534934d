using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>Row links of the list pages as the list models make them (NCListModel.LoadLinks): a sync job made by the
    /// list's syncjob/createJob shows its Errors and opens the sync queue of that job (syncjob/viewqueue); a location opens
    /// its details page.</summary>
    [Collection("site")]
    public class LinkTargetsTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public LinkTargetsTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>The page a link leads to after its redirect; fails on a notice, another status or the error page.</summary>
        private string Open(string path, string query, string expectedPath)
        {
            SiteResponse answer = site.Get(path, query, cookies);
            Assert.Equal(302, answer.Status);
            Assert.Equal(expectedPath, answer.Location);
            SiteResponse page = site.Get(expectedPath, "", cookies);
            Assert.Equal(200, page.Status);
            Assert.DoesNotContain("<h1>Error</h1>", page.Body);
            return page.Body;
        }

        /// <summary>The href of a list row's cell (the cell's text after it).</summary>
        private static string RowLink(string list, string text)
        {
            Match link = Regex.Match(list, "<tr class=\"list-row\"[\\s\\S]*?<td><a href=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</a></td>");
            Assert.True(link.Success, list);
            return link.Groups[1].Value.Replace("&amp;", "&");
        }

        [Fact]
        public void ListRowLinksReachTheirPages()
        {
            string jobs = Open("/syncjob/createJob", "", "/lists/fl/SyncJob");
            string id = Regex.Match(jobs, "<tr class=\"list-row\" data-id=\"(\\d+)\">").Groups[1].Value;
            Assert.Contains("/" + id + "\" target=\"_blank\">0</a></td>", jobs); // its Errors
            string[] queue = RowLink(jobs, id).Split('?');
            Assert.Equal("/syncjob/viewqueue", queue[0]);
            Assert.Contains("<table class=\"list-table\">", Open(queue[0], queue[1], "/lists/fl/SyncQueue"));

            string location = RowLink(site.Get("/lists/fl/Location", "", cookies).Body, "Main Warehouse");
            SiteResponse details = site.Get(location, "", cookies);
            Assert.Equal(200, details.Status);
            Assert.Contains("class=\"display-fields\"", details.Body);
        }
    }
}
