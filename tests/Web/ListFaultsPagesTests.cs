using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Lists that ended in an error: the stock list the warehouse page links; a repair order's History tab,
    /// the other repair orders of its line's item and serial; a list whose user deleted the last viewed of his saved layouts.</summary>
    [Collection("site")]
    public class ListFaultsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ListFaultsPagesTests(SiteFixture site)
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

        /// <summary>The cells of the row of a list table (its th headers) that names the text; null when none does.</summary>
        private static Dictionary<string, string> Row(string page, string text)
        {
            var head = Regex.Matches(page, "<th data-property=\"([^\"]*)\">[^<]*</th>").Cast<Match>().Select(m => m.Groups[1].Value).Where(h => h.Length > 0).ToList();  // columns by their property
            string row = Regex.Matches(page, "<tr[^>]*>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).FirstOrDefault(r => r.Contains(">" + text + "<"));
            if (row == null) return null;
            var cells = Regex.Matches(row, "<td>(?:<a [^>]*>)?([^<]*)(?:</a>)?</td>").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
            return head.Zip(cells.Skip(cells.Count - head.Count), (h, c) => new { h, c }).ToDictionary(x => x.h, x => x.c);
        }

        private int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name, params string[] set)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return NewId(Submit(edit, "", new[] { "Name", name }.Concat(set).ToArray()).Body, "/item/Details/");
        }

        [Fact]
        public void InventoryListOfTheWarehousePageShowsAnAdjustedItemsStockByBinAndLocation()
        {
            string name = "Stocked " + tag;
            int item = NewItem(name);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Open("/adjustment/Details/" + adjustment);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + adjustment + "&tranType=1&parentId=0");
            site.Post("/lineitem/SaveItemToDoc", "DocNo=" + adjustment + "&TranType=1&Id=" + item + "&Quantity=12&Cost=0&Price=0", cookies);

            string list = Open(Link(Open("/warehouse"), "/lists/fl/Inventory"));
            foreach (string column in new[] { "ItemRef.Name", "BinRef.Name", "LocationRef.Name", "OnHand" })
                Assert.Contains("<th data-property=\"" + column + "\">", list);
            Dictionary<string, string> row = null;
            for (int i = 0; i < 40 && (row == null || row["OnHand"] == "0.0000"); i++, System.Threading.Thread.Sleep(i == 1 ? 0 : 250))
                row = Row(Open(Link(list, "/lists/printList/Inventory")), name);   // the list's Print link: all its rows
            Assert.NotNull(row);
            Assert.Equal(12m, decimal.Parse(row["OnHand"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("Main Warehouse", row["LocationRef.Name"]);
            Assert.NotEqual("", row["BinRef.Name"]);
        }

        /// <summary>A repair order for a new customer with one line of the item and serial number (EditRepairOrderItem's form);
        /// its number and details page.</summary>
        private string NewRepairOrder(int item, string serial, out int ro)
        {
            string name = "History Client " + Guid.NewGuid().ToString("N").Substring(0, 6);
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            string add = Open("/repairorder/Add");
            string edit = Open("/repairorder/Add", site.Post("/repairorder/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Regex.Match(add, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) + "&docNo=0&CustomerRef=" + customer, cookies));
            ro = NewId(Submit(edit, "", "CustomerPO", "RO " + tag).Location, "/repairorder/Details/");
            Open("/repairorder/Details/" + ro);
            Assert.Contains("\"NewId\":", Submit(Open("/repairorder/EditRepairOrderItem?id=0&nameId=" + ro), "", "ItemRef", item.ToString(), "Quantity", "1", "LocationRef", "10", "BinRef", "1", "svLotSer", serial).Body);
            return Open("/repairorder/Details/" + ro);
        }

        [Fact]
        public void RepairOrdersHistoryTabListsTheEarlierRepairOfItsLinesSerial()
        {
            int item = NewItem("Pump " + tag, "TrackLotOrSerial", "true"), earlier, other, later;
            string serial = "SN-" + tag;
            string tab = Open(Link(NewRepairOrder(item, serial, out earlier), "/repairorder/HistoryChildList?"));
            Assert.Contains("<th data-property=\"DocNo\">", tab);
            Assert.DoesNotContain("<tr class=\"list-row\"", tab);   // no earlier repair: an empty tab
            NewRepairOrder(NewItem("Fan " + tag, "TrackLotOrSerial", "true"), serial, out other);   // another item of that serial number
            tab = Open(Link(NewRepairOrder(item, serial, out later), "/repairorder/HistoryChildList?"));
            Assert.NotNull(Row(tab, earlier.ToString()));
            Assert.Null(Row(tab, later.ToString()));
            Assert.Null(Row(tab, other.ToString()));
        }

        [Fact]
        public void ListOpensWithTheSavedLayoutLeftWhenTheLastViewedIsDeleted()
        {
            const string layout = "Type=Discount&LayoutType=Default&SavedLayoutId=0&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Name&Columns[1].DisplayOrder=2&Columns[1].PropertyName=";
            const string rest = "&Sorts.Fields[0].PropertyName=Name&Sorts.Fields[0].Direction=Asc&Filters.FilterLogic=&Pagings.RecordsPerPage=10&Pagings.PageNumber=1";
            var saved = new List<string>();
            try
            {
                foreach (string column in new[] { "Rate", "Description" })
                    saved.Add((string)JObject.Parse(site.Post("/lists/saveLayout", layout + column + rest, cookies).Body)["SavedLayoutId"]);
                Assert.Contains("data-property=\"Description\"", Open("/lists/fl/Discount"));   // the last saved, last viewed
                Assert.Equal("1", site.Get("/lists/deleteLayout", "savedLayoutId=" + saved[1] + "&recordType=270&layoutType=0", cookies).Body);
                saved.RemoveAt(1);
                string list = Open("/lists/fl/Discount");
                Assert.Contains("data-property=\"Rate\"", list);
                Assert.DoesNotContain("data-property=\"Description\"", list);
            }
            finally
            {
                foreach (string id in saved)
                    site.Get("/lists/deleteLayout", "savedLayoutId=" + id + "&recordType=270&layoutType=0", cookies);
            }
        }
    }
}
