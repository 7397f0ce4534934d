using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using RecordType = FenneNix.RecordTypeEnum;

namespace Tests.Web
{
    /// <summary>Inventory documents with lines as a signed-in user works them in the site: a count of the stock at a
    /// location, counted and finished (its adjustment made), and a value adjustment of an item in stock.</summary>
    [Collection("site")]
    public class InventoryLinesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public InventoryLinesPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Token(string body)
        {
            return Regex.Match(body ?? "", "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string Text(string body)
        {
            return Regex.Replace(Regex.Match(body ?? "", "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim();
        }

        /// <summary>The application log's lines about the error code a notice shows.</summary>
        private string Log(string notice)
        {
            string code = Regex.Match(notice ?? "", "Critical error: (\\d+)").Groups[1].Value, text = "";
            foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(site.Root, "Temp", "logs"), "ELVODEX-*.log"))
                text += System.IO.File.ReadAllText(file);
            int at = code == "" ? -1 : text.IndexOf("Code: " + code, StringComparison.Ordinal);
            return at < 0 ? "" : text.Substring(Math.Max(0, at - 1500), Math.Min(3000, text.Length - Math.Max(0, at - 1500)));
        }

        private SiteResponse Get(string path)
        {
            string[] asked = path.Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects; fails on a notice, the error page or another status.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + page.Location + ": " + Text(Get(page.Location).Body) + Log("Critical error: 0"));
                page = Get(path = page.Location);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("<h1>Error</h1>") && !body.Contains("notification-error"), path + ": " + page.Status + " " + Text(body));
            return body;
        }

        /// <summary>The form of a page as a browser posts it (text and hidden fields, checked boxes, chosen options), with
        /// the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            var fields = new Dictionary<string, string> { { "__RequestVerificationToken", Token(body) } };
            foreach (Match m in Regex.Matches(body, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked")) fields[m.Groups[2].Value] = System.Net.WebUtility.HtmlDecode(m.Groups[3].Value);
            foreach (Match m in Regex.Matches(body, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                fields[m.Groups[1].Value] = chosen.Success ? chosen.Groups[1].Value : Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]+)\"").Groups[1].Value;
            }
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            var form = new StringBuilder();
            foreach (var f in fields) form.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value)).Append('&');
            string action = System.Net.WebUtility.HtmlDecode(Regex.Match(body, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(action, form.ToString(), cookies);
        }

        /// <summary>A document saved through its edit form: its number (from the details page it goes to).</summary>
        private int SaveDoc(string controller, params string[] set)
        {
            SiteResponse saved = Submit(Open("/" + controller + "/Edit/0"), set);
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/" + controller + "/Details/"), controller + " save: " + saved.Status + " " + saved.Location + " " + Text(saved.Body));
            return int.Parse(saved.Location.Substring(controller.Length + 10));
        }

        /// <summary>An item of the group Parts (item/Add, then its edit form), with some stock at the main warehouse put
        /// in by an adjustment with a line (lineitem/AddItemToDoc, then SaveItemToDoc).</summary>
        private int StockedItem(string name, string quantity, string cost = "0")
        {
            string add = Open("/item/Add");
            SiteResponse saved = Submit(Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value)), "Name", name, "StdCost", cost);
            int item = int.Parse(Regex.Match(saved.Body ?? "", "^\"/item/Details/(\\d+)\"$").Groups[1].Value);
            int doc = SaveDoc("adjustment", "LocationRef", "10");
            Open("/adjustment/Details/" + doc);
            string tran = ((int)RecordType.Adjustment).ToString();
            Assert.DoesNotContain("\"Title\":\"Error\"", Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tran + "&parentId=0").Body);
            string line = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tran + "&Id=" + item + "&Quantity=" + quantity, cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", line);
            return item;
        }

        [Fact]
        public void CountOfTheStockCountedAndFinishedMakesItsAdjustment()
        {
            string name = "Cable Reel " + Guid.NewGuid().ToString("N").Substring(0, 6);
            int item = StockedItem(name, "10");
            int count = SaveDoc("count", "LocationRef", "10");
            Open("/count/Details/" + count);
            string lines = site.Post("/lists/getData", "Type=" + (int)RecordType.CountItem + "&ParentId=" + count + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=ItemRef.Name"
                + "&Columns[1].DisplayOrder=2&Columns[1].PropertyName=Id&Sorts.Fields[0].PropertyName=Id&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=50", cookies).Body ?? "";
            Assert.True(lines.Contains(name), lines + Log(lines));
            // counted: 7 of the 10 in the system (its editor loads the line (countitem/g) and posts it back (countitem/s))
            // the line's own Id (the innermost object holding the name is its ItemRef, whose Id is the item's)
            string id = (string)Newtonsoft.Json.Linq.JObject.Parse(lines)["List"].First(r => (string)r["ItemRef"]["Name"] == name)["Id"];
            string line = Get("/countitem/g?nameId=" + count + "&id=" + id).Body ?? "";
            var form = new StringBuilder("QuantityCounted=7&DocNo=" + count + "&Id=" + id);
            foreach (string entity in new[] { "ItemRef", "BinRef", "UomRef" })
                form.Append("&" + entity + "=" + Regex.Match(line, "\"" + entity + "\":\\{\"Id\":(\\d+)").Groups[1].Value);
            string saved = site.Post("/countitem/s", form.ToString(), cookies).Body ?? "";
            Assert.True(saved.Contains("\"NewId\":" + id), line + " -> " + saved + Log(saved));
            Assert.Contains("\"QuantityCounted\":7", Get("/countitem/g?nameId=" + count + "&id=" + id).Body);
            // finished from its page (count/Finalize): closed, with an adjustment of the 3 short
            string finished = Open("/count/Details/" + count, Get("/count/Finalize?DocNo=" + count));
            string adjustment = Regex.Match(finished, "<th>AdjustmentDocNo</th><td>(\\d+)</td>").Groups[1].Value;
            Assert.True(adjustment != "", Text(finished));
            string made = Open("/adjustment/Details/" + adjustment);
            Assert.Contains(name, made);
            Assert.Contains("-3", made);
        }

        /// <summary>A line of +20.00 added to a value adjustment as its page does (lineitem/AddItemToDoc, SaveItemToDoc
        /// with the amount), with IsSaaS off as shipped: the stock's valuation layer (its adjustment's 4 at the item's cost
        /// 1.50, kept by sp_RecalcAvailWithParam) takes it; the document's line shows the item's value before and after,
        /// and deleted (lineitem/DeleteLine) the line takes the change back.</summary>
        [Fact]
        public void ValueAdjustmentLineOfAnItemInStockChangesItsValue()
        {
            string name = "Pump Seal " + Guid.NewGuid().ToString("N").Substring(0, 6);
            int item = StockedItem(name, "4", "1.5");
            int doc = SaveDoc("valueadjustment", "LocationRef", "10");
            Open("/valueadjustment/Details/" + doc);
            string tran = ((int)RecordType.ValueAdjustment).ToString();
            string added = Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tran + "&parentId=0").Body ?? "";
            Assert.True(added.Contains("\"FullName\":\"" + name + "\"") && added.Contains("\"TransactionType\":" + tran), added);
            string line = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tran + "&Id=" + item + "&Amount=20&LocationRef=10", cookies).Body ?? "";
            Assert.True(line.Contains("\"Amount\":20") && !line.Contains("\"Title\":\"Error\""), line + Log(line));
            string shown = Text(Open("/valueadjustment/Details/" + doc));
            Assert.Matches(name + "\\s.*?\\s6(\\.0+)?\\s+20\\.0000\\s+26\\.0000", shown);   // the line of 20.00: its value 6.00 before, 26.00 after   // the line of 20.00: its value 6.00 before, 26.00 after
            string id = Regex.Match(line, "^\\{\"Id\":(\\d+)").Groups[1].Value;
            Assert.DoesNotContain("\"Title\":\"Error\"", Get("/lineitem/DeleteLine?lineId=" + id + "&tranType=" + tran + "&docNo=" + doc).Body);
            Assert.DoesNotContain(name, Regex.Match(Open("/valueadjustment/Details/" + doc), "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value);   // its lines (the Add line form lists the item)
        }
    }
}
