using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A profile list's rows keep their Edit link past its first page: the rows lists/getHtml draws for
    /// another page or a search (Scripts/ncList.js, from the state _listPaging renders under the list) open their record in the
    /// generic editor, as the first page's rows do.</summary>
    [Collection("site")]
    public class ProfileRowsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ProfileRowsPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(page.Location).Body);
                page = Get(path = page.Location);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's editor form as a browser sends it: text and hidden fields, checked boxes, chosen options (else a
        /// list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*\"[^>]*class=\"editor-form\"[\\s\\S]*?</form>").Value;
            var fields = new Dictionary<string, string> { { "__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value } };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success)
                    fields[m.Groups[5].Value] = (chosen.Success ? chosen : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]+)\"")).Groups[1].Value;
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked"))
                    fields[m.Groups[2].Value] = WebUtility.HtmlDecode(m.Groups[3].Value);
            }
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            return site.Post(WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>An attribute of the list's paging block (_listPaging), HTML-decoded.</summary>
        private static string Pager(string page, string attribute)
        {
            Match found = Regex.Match(page, "<div class=\"list-paging\"[^>]*? " + attribute + "=\"([^\"]*)\"");
            Assert.True(found.Success, "no " + attribute + " under the list");
            return WebUtility.HtmlDecode(found.Groups[1].Value);
        }

        /// <summary>The rows getHtml draws for the list's state, as its script asks for them.</summary>
        private string Rows(string page, JObject state)
        {
            string answer = site.Post(Pager(page, "data-get-html"), state.ToString(Newtonsoft.Json.Formatting.None), cookies).Body;
            Assert.True(answer.Contains("\"HTML\""), answer);
            return (string)JObject.Parse(answer)["HTML"];
        }

        /// <summary>The editor a row's Edit link opens (each row has one): the record's Id and Name there.</summary>
        private string[] Edited(string rows, string id)
        {
            Assert.Equal(Regex.Matches(rows, "<tr class=\"list-row\"").Count, Regex.Matches(rows, "class=\"row-link edit\">Edit</a>").Count);
            Match row = Regex.Match(rows, "<tr class=\"list-row\" data-id=\"" + id + "\">[\\s\\S]*?<a href=\"([^\"]*)\" class=\"row-link edit\">Edit</a>");
            Assert.True(row.Success, "no Edit for row " + id + " in " + rows);
            string editor = Open(row.Groups[1].Value);
            return new[] { "Id", "Name" }.Select(f => WebUtility.HtmlDecode(Regex.Match(editor, "name=\"" + f + "\" id=\"" + f + "\"[^>]*? value=\"([^\"]*)\"").Groups[1].Value)).ToArray();
        }

        [Fact]
        public void DocumentStatusesOnTheLastPageAndFoundBySearchOpenFromTheirRowsEdit()
        {
            string listLink = "/lists/fl/DocStatus", name = "HE DocStatus " + tag;
            string editor = Open(WebUtility.HtmlDecode(Regex.Match(Open(listLink), "<a href=\"([^\"]*)\" class=\"add\">New</a>").Groups[1].Value));
            int id = (int)JObject.Parse(Submit(editor, "Name", name).Body)["NewId"];
            string list = Open(listLink);

            // Next to the last page: its last row opens its own record
            JObject state = JObject.Parse(Pager(list, "data-list"));
            state["Pagings"]["PageNumber"] = (int)Math.Ceiling((double)state["Pagings"]["TotalRecords"] / (int)state["Pagings"]["RecordsPerPage"]);
            Assert.True((int)state["Pagings"]["PageNumber"] > 1, list);
            string rows = Rows(list, state);
            Match last = Regex.Matches(rows, "<tr class=\"list-row\" data-id=\"(\\d+)\">\\s*<td>([^<]*)</td>").Cast<Match>().Last();
            Assert.Equal(new[] { last.Groups[1].Value, last.Groups[2].Value.Trim() }, Edited(rows, last.Groups[1].Value));

            // the new status searched by name
            state = JObject.Parse(Pager(list, "data-list"));
            ((JArray)state["Filters"]["Fields"]).Add(new JObject { ["PropertyName"] = Pager(list, "data-search-by"), ["Operator"] = 12, ["FilterValueArray"] = name, ["IsSearchBy"] = true, ["IsSaved"] = false });
            Assert.Equal(new[] { id.ToString(), name }, Edited(Rows(list, state), id.ToString()));
        }
    }
}
