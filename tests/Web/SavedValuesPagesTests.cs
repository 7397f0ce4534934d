using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Values the pages save and show: a quote converted to a sales order is stored open with its total,
    /// a work order's Time entries tab lists its own entries, a receiver saved from its editor keeps Is received.</summary>
    [Collection("site")]
    public class SavedValuesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public SavedValuesPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = System.Net.WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects, its fields read by property; fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(page.Location).Body);
                page = Get(path = page.Location);
            }
            string body = Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's form (the one posting to the action named) as a browser posts it, with the given fields set.</summary>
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
                fields.RemoveAll(f => f.Key == set[i]);
                fields.Add(new KeyValuePair<string, string>(set[i], set[i + 1]));
            }
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Link(string page, string start)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"");
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)", RegexOptions.IgnoreCase).Groups[1].Value);
        }

        private static string Field(string page, string property)
        {
            return Regex.Match(page, "<th>" + property + "</th><td>([^<]*)</td>").Groups[1].Value;
        }

        private int NewItem(string name, string group = "Parts")
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name, "Price", "30").Body, "/item/Details/");
        }

        /// <summary>A line added through the details page's Add line form.</summary>
        private void AddLine(string page, int item, string quantity)
        {
            Assert.Contains("\"Id\":", Submit(Open(page), "SaveItemToDoc", "Id", item.ToString(), "Quantity", quantity, "Price", "30", "Cost", "2").Body);
        }

        /// <summary>A document's total in its list's row (lists/getData).</summary>
        private decimal Total(string type, int docNo)
        {
            JArray rows = (JArray)JObject.Parse(site.Post("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=TotalAmount"
                + "&Sorts.Fields[0].PropertyName=DocNo&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=50", cookies).Body)["List"];
            decimal total = (decimal)rows.Single(r => (int)r["DocNo"] == docNo)["TotalAmount"];
            Assert.True(total >= 30m, type + " " + docNo + " total " + total);
            return total;
        }

        [Fact]
        public void QuoteConvertedToASalesOrderIsOpenWithItsTotalStored()
        {
            string client = "Convert Client " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", client, "Name", client).Body, "/customer/Details/");
            int quote = NewId(Submit(Open("/quote/AddFromCustomer?custId=" + customer), "", "CustomerPO", "Q " + tag).Location, "/quote/Details/");
            AddLine("/quote/Details/" + quote, NewItem("Lamp " + tag), "1");
            int order = NewId(Submit(Open("/quote/Details/" + quote), "/quote/ConvertToSalesOrder/" + quote).Location, "/salesorder/details/");
            string page = Open("/salesorder/Details/" + order);
            Assert.Equal("False", Field(page, "IsClosed"));
            Assert.Contains(">Approved</a>", Regex.Match(page, "<div class=\"record-actions status-actions\">[\\s\\S]*?</div>").Value);   // a new order's status links
            Assert.Equal(Total("Quote", quote), Total("SalesOrder", order));   // the line of 30 (taxed as the customer is) in both lists
        }

        [Fact]
        public void TwoWorkOrdersListOnlyTheirOwnTimeEntries()
        {
            int item = NewItem("Crate " + tag, "Assemblies");
            var tabs = new List<string>();
            foreach (string memo in new[] { "Cutting " + tag, "Welding " + tag })
            {
                string edit = Open("/workorder/Add", Submit(Open("/workorder/Add"), "", "ItemRef", item.ToString()));
                string tab = Link(Open(Submit(edit, "", "QuantityOrdered", "2").Location), "/lists/childList/TimeEntry?");
                string entry = Open(Link(Open(tab), "/timeentry/Edit/0?"));
                string who = Regex.Match(entry, "<option value=\"(\\d+)\" data-type=\"(\\d+)\">Pat Smith<").Groups[1].Value;
                string type = Regex.Match(entry, "<option value=\"\\d+\" data-type=\"(\\d+)\">Pat Smith<").Groups[1].Value;
                Assert.Contains("\"NewId\":", Submit(entry, "/timeentry/s", "EmployeeOrVendorRef", who, "EmployeeOrVendorType", type,
                    "StartDate", "12/11/2026 09:00", "EndDate", "12/11/2026 10:00", "Memo", memo).Body);
                tabs.Add(tab);
            }
            Assert.Equal(new[] { "Cutting " + tag, "Welding " + tag }, tabs.Select(tab => string.Join(",", Regex.Matches(Open(tab), "(?:Cutting|Welding) " + tag).Cast<Match>().Select(m => m.Value))));
        }

        [Fact]
        public void ReceivedReceiverSavedFromItsEditorKeepsIsReceived()
        {
            string vendorName = "Dock " + tag;
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", vendorName).Body, "/vendor/Details/");
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            AddLine("/purchaseorder/Details/" + po, NewItem("Bolt " + tag), "3");
            int receiver = NewId(Submit(Open("/purchaseorder/Details/" + po), "/receiver/Add").Location, "/receiver/Edit/");
            Assert.Equal("True", Field(Open("/receiver/Details/" + receiver), "IsReceived"));
            Assert.StartsWith("/receiver/Details/", Submit(Open("/receiver/Edit/" + receiver)).Location);
            Assert.Equal("True", Field(Open("/receiver/Details/" + receiver), "IsReceived"));
        }
    }
}
