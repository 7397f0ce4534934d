using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>An activity made from the Activity list's New, related to no record: on the Activity list and in the
    /// CRM center, as their searches find it (lists/getHtml, Scripts/ncList.js), and its link there opens it.</summary>
    [Collection("site")]
    public class ActivityListPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ActivityListPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = System.Net.WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            SiteResponse page = Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(page.Location).Body);
                page = Get(path = page.Location);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's first form as a browser posts it (text and hidden fields, checked boxes, chosen options), with the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*\"[\\s\\S]*?</form>").Value;
            var fields = new Dictionary<string, string> { ["__RequestVerificationToken"] = Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success)
                    fields[m.Groups[5].Value] = (chosen.Success ? chosen : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]+)\"")).Groups[1].Value;
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked"))
                    fields[m.Groups[2].Value] = System.Net.WebUtility.HtmlDecode(m.Groups[3].Value);
            }
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Link(string page, string start)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"");
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static string Pager(string page, string attribute)
        {
            return System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<div class=\"list-paging\"[^>]*? " + attribute + "=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>The list's rows as its Search asks getHtml for them.</summary>
        private string Searched(string page, string term)
        {
            JObject state = JObject.Parse(Pager(page, "data-list"));
            ((JArray)state["Filters"]["Fields"]).Add(new JObject { ["PropertyName"] = Pager(page, "data-search-by"), ["Operator"] = 12, ["FilterValueArray"] = term, ["IsSearchBy"] = true, ["IsSaved"] = false });
            string answer = site.Post(Pager(page, "data-get-html"), state.ToString(Newtonsoft.Json.Formatting.None), cookies).Body;
            Assert.True(answer.Contains("\"HTML\""), answer);
            return (string)JObject.Parse(answer)["HTML"];
        }

        [Fact]
        public void ActivityMadeFromTheListsNewIsOnTheListAndInTheCrmCenter()
        {
            string subject = "Loose call " + tag, list = Open("/activity");
            string saved = Submit(Open(Link(list, "/activity/Edit?id=0")), "Subject", subject).Body;
            string id = Regex.Match(saved, "activity/Details/(\\d+)").Groups[1].Value;
            Assert.True(id != "", saved);
            Assert.Contains(">" + subject + "</a>", Searched(Open("/activity"), subject));
            string center = Searched(Open(Link(list, "/activity/CRMCenter")), subject);
            Assert.Contains("<title>Task - " + subject, Open(Link(center, "/activity/Details/?id=" + id)));
        }
    }
}
