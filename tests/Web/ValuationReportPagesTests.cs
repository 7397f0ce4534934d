using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Through the pages: a value adjustment of stock part of which was moved to another bin and
    /// transferred to another location before it (the amount goes to the stock left, its old value that stock's); the
    /// saved report "Sales Order Details" viewed from the reports list (sales orders, not quotes).</summary>
    [Collection("site")]
    public class ValuationReportPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ValuationReportPagesTests(SiteFixture site)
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
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(page.Location).Body);
                page = Get(path = page.Location);
            }
            string body = page.Body ?? "";
            body = Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's form posting to the action named as a browser posts it: text and hidden fields, checked boxes,
        /// chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            Assert.True(form.Length > 0, "no form " + action + " in " + body);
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

        private JToken Json(string path)
        {
            return JToken.Parse(Get(path).Body);
        }

        /// <summary>An item of the group Parts at cost 0, through item/Add and its edit form.</summary>
        private int NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name, "FullName", name, "Price", "12.5", "SalesTaxCodeRef", "").Body, "/item/Details/");
        }

        /// <summary>A line added through a document's details page (its Add line form, picking the item as its script does).</summary>
        private string AddLine(string controller, int tranType, int doc, int item, params string[] set)
        {
            string page = Open("/" + controller + "/Details/" + doc);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            string answer = Submit(page, "/lineitem/SaveItemToDoc", new[] { "Id", item.ToString() }.Concat(set).ToArray()).Body ?? "";
            Assert.True(answer.Contains("\"Id\":") && !answer.Contains("\"Title\":\"Error\""), answer);
            return answer;
        }

        /// <summary>The cells of the line of a document's lines table (by their columns' properties) naming the item.</summary>
        private static Dictionary<string, string> Line(string page, string item)
        {
            string table = Regex.Match(page, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
            var head = Regex.Matches(table, "<th[^>]*>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).Where(h => h.Length > 0).ToList();
            string row = Regex.Matches(table, "<tr[^>]*>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).First(r => r.Contains(">" + item + "<"));
            var cells = Regex.Matches(row, "<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
            return head.Zip(cells, (h, c) => new { h, c }).ToDictionary(x => x.h, x => x.c);
        }

        /// <summary>A value adjustment with a line of the item, amount 3 at the main location: its line's quantity, old and new value.</summary>
        private decimal[] ValueAdjusted(int item, string name)
        {
            int doc = NewId(Submit(Open("/valueadjustment/Edit/0"), "", "LocationRef", "10").Location, "/valueadjustment/Details/");
            AddLine("valueadjustment", 21, doc, item, "LocationRef", "10", "Amount", "3");
            var line = Line(Open("/valueadjustment/Details/" + doc), name);
            return new[] { "Quantity", "OldValue", "NewValue" }.Select(c => Math.Round(decimal.Parse(line[c], CultureInfo.InvariantCulture), 2)).ToArray();
        }

        [Fact]
        public void ValueAdjustmentAfterStockMovedOutGoesToTheStockLeft()
        {
            // 10 at cost 0 at the main location, 4 of them moved to a new bin there (the bin move page), 3 transferred to another location
            string name = "HE Part " + tag, shelf = "Shelf " + tag;
            int item = NewItem(name);
            AddLine("adjustment", 1, NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/"), item, "Quantity", "10");
            Assert.Contains("\"NewId\":", Submit(Open("/bins/Edit?nameId=10&id=0"), "", "Name", shelf).Body);
            string page = Open(Link(Open("/warehouse"), "/binMove"));
            JToken bins = Json("/binMove/GetMetheBins_From_To?id=10");
            string from = (string)bins["ListFrom"].First(b => (string)b["text"] == "Default")["value"];
            string to = (string)bins["ListTo"].First(b => (string)b["text"] == shelf)["value"];
            Assert.Contains("\"AdjIDs\":[", Submit(page, "/binMove/CreateMoveBin", "items[0].LocationRef.Id", "10", "items[0].ItemRef.Id", item.ToString(), "items[0].FromBinRef.Id", from,
                "items[0].ToBinRef.Id", to, "items[0].LotOrSerialNo", "", "items[0].Quantity", "4", "items[0].Date", DateTime.Today.ToString("yyyy-MM-dd")).Body);
            int annex = NewId(Submit(Open("/location/Edit/0"), "", "Name", "Annex " + tag).Body, "/location/Details/");
            int transfer = NewId(Submit(Open("/transfer/Edit/0"), "", "FromLocationRef", "10", "ToLocationRef", annex.ToString(), "Memo", "Move " + tag).Location, "/transfer/Details/");
            Assert.Contains("\"Quantity\":3", Submit(Open("/transfer/Details/" + transfer), "SaveItemToDoc", "Id", item.ToString(), "Quantity", "3").Body);

            // the 7 left at the main location take the 3 (old value 0, not the moves' shares); a second 3 finds them worth 3
            Assert.Equal(new[] { 7m, 0m, 3m }, ValueAdjusted(item, name));
            Assert.Equal(new[] { 7m, 3m, 6m }, ValueAdjusted(item, name));
        }

        [Fact]
        public void SalesOrderDetailsListsTheSalesOrderNotTheQuote()
        {
            // a quote and a sales order of the customer, a line of 30.xx each
            string name = "VR Cust " + tag, total = "30." + new Random().Next(10, 99);
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "ItemSalesTaxRef", "").Body, "/customer/Details/");
            int item = NewItem("VR Part " + tag);
            var made = new Dictionary<string, int>();
            foreach (var doc in new[] { new { Controller = "quote", Type = 13 }, new { Controller = "salesorder", Type = 7 } })
            {
                made[doc.Controller] = NewId(Submit(Open("/" + doc.Controller + "/AddFromCustomer?custId=" + customer), "", "LocationRef", "10").Location, "/" + doc.Controller + "/Details/");
                AddLine(doc.Controller, doc.Type, made[doc.Controller], item, "Quantity", "1", "Price", total);
            }

            // the report from the reports list: its rows (number, date, total) have the sales order's, not the quote's
            string viewer = Open(Regex.Match(Open("/reports"), "<a href=\"([^\"]*)\"[^>]*>Sales Order Details</a>").Groups[1].Value.Replace("&amp;", "&"));
            var rows = Regex.Matches(Regex.Match(viewer, "<table class=\"list-table report\">([\\s\\S]*?)</table>").Groups[1].Value, "<tr>([\\s\\S]*?)</tr>").Cast<Match>()
                .Select(r => Regex.Matches(r.Groups[1].Value, "<t[hd][^>]*>([^<]*)</t[hd]>").Cast<Match>().Select(c => c.Groups[1].Value).ToList()).ToList();
            Func<string, bool> listed = controller =>
            {
                decimal amount = decimal.Parse(Regex.Match(Open("/" + controller + "/Details/" + made[controller]), "<tr><th>TotalAmount</th><td>([^<]*)</td>").Groups[1].Value, CultureInfo.InvariantCulture), shown;
                return rows.Any(r => r.Count == 3 && r[0] == made[controller].ToString() && decimal.TryParse(r[2], NumberStyles.Any, CultureInfo.InvariantCulture, out shown) && shown == Math.Round(amount, 2, MidpointRounding.AwayFromZero));
            };
            Assert.True(listed("salesorder") && !listed("quote"), string.Join(" | ", rows.Select(r => string.Join(",", r))));
        }
    }
}
