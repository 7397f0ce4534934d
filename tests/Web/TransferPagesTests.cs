using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Stock moved between locations by a transfer made through its pages: the transfer list's New link, its form
    /// (from the main location to a second one), its row reopening it, a line added from its details page moving the item,
    /// and a line for more than is on hand refused.</summary>
    [Collection("site")]
    public class TransferPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public TransferPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = System.Net.WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects (also the address an editor's save answers with); fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : (page.Body ?? "").StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(to).Body);
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's first form (or the one posting to the action named) as a browser posts it: text and hidden
        /// fields, checked boxes, chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[5].Value, chosen.Success ? chosen.Groups[1].Value : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]+)\"").Groups[1].Value));
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked"))
                    fields.Add(new KeyValuePair<string, string>(m.Groups[2].Value, System.Net.WebUtility.HtmlDecode(m.Groups[3].Value)));
            }
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                int at = fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i], set[i + 1]);
                if (at < 0) fields.Add(field); else fields[at] = field;
            }
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The href of the page's first link to the address starting so, HTML-decoded.</summary>
        private static string Link(string page, string start)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"");
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        /// <summary>The item's stock on hand at each location (the inventory list), once the background recalculation shows the one expected.</summary>
        private decimal[] OnHand(int item, decimal[] expected, params int[] locations)
        {
            decimal[] now = null;
            for (int i = 0; i < 40 && (now == null || !now.SequenceEqual(expected)); i++)
            {
                if (now != null) System.Threading.Thread.Sleep(250);
                string answer = site.Post("/lists/getData", "Type=Inventory&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Id"
                    + "&Sorts.Fields[0].PropertyName=Id&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=500", cookies).Body ?? "";
                var rows = ((JArray)JObject.Parse(answer)["List"]).Where(r => r["ItemRef"].HasValues && (int)r["ItemRef"]["Id"] == item).ToList();
                now = locations.Select(l => rows.Where(r => (int)r["LocationRef"]["Id"] == l).Sum(r => (decimal)r["OnHand"])).ToArray();
            }
            return now;
        }

        [Fact]
        public void TransferMadeFromItsListMovesStockFromItsDetailsPage()
        {
            string add = Open("/item/Add");
            string name = "Crate " + tag;
            int item = NewId(Submit(Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value)), "", "Name", name).Body, "/item/Details/");
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Open("/adjustment/Details/" + adjustment);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + adjustment + "&tranType=1&parentId=0");
            site.Post("/lineitem/SaveItemToDoc", "DocNo=" + adjustment + "&TranType=1&Id=" + item + "&Quantity=10&Price=0", cookies);   // 10 on hand at the main location
            int annex = NewId(Submit(Open("/location/Edit/0"), "", "Name", "Annex " + tag).Body, "/location/Details/");
            Assert.Equal(new[] { 10m, 0m }, OnHand(item, new[] { 10m, 0m }, 10, annex));

            // a new transfer from the list's New link, main location to the annex, saved and reopened from its list row
            string edit = Open(Regex.Match(Open("/lists/fl/Transfer"), "<a href=\"([^\"]*)\" class=\"add\">New</a>").Groups[1].Value);
            int transfer = NewId(Submit(edit, "", "FromLocationRef", "10", "ToLocationRef", annex.ToString(), "Memo", "Move " + tag).Location, "/transfer/Details/");
            string details = Open(Link(Open("/lists/fl/Transfer"), "/transfer/Details/" + transfer));
            Assert.Contains("<tr><th>ToLocationRef</th><td>Annex " + tag + "</td></tr>", details);

            // its details page's line form: more than on hand refused, then 4 moved
            Assert.Contains("\"Message\":\"Insufficient inventory.\"", Submit(details, "SaveItemToDoc", "Id", item.ToString(), "Quantity", "11").Body);
            Assert.Contains("\"Quantity\":4", Submit(details, "SaveItemToDoc", "Id", item.ToString(), "Quantity", "4").Body);
            Assert.Equal(new[] { 6m, 4m }, OnHand(item, new[] { 6m, 4m }, 10, annex));

            // the line's editor, from the details page: more than the main location holds refused, the stock unchanged
            details = Open("/transfer/Details/" + transfer);
            SiteResponse refused = Submit(Open(Link(details, "/lineitem/Edit?")), "Transferlineitem", "Quantity", "11");
            Assert.Contains("<p class=\"message\">Insufficient inventory.</p>", Get(refused.Location).Body);
            Assert.Equal(new[] { 6m, 4m }, OnHand(item, new[] { 6m, 4m }, 10, annex));

            // the line deleted (lineitem/DeleteLine; no page offers it yet): the 4 back at the main location
            Assert.DoesNotContain("\"Message\"", Get("/lineitem/DeleteLine?docNo=" + transfer + "&tranType=5&lineId=" + Regex.Match(details, "lineId=(\\d+)").Groups[1].Value
                + "&lineType=TransferLineItem&PageNumber=1&RecordsPerPage=50&TotalRecords=1").Body);
            Assert.Equal(new[] { 10m, 0m }, OnHand(item, new[] { 10m, 0m }, 10, annex));
        }
    }
}
