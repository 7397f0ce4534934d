using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Receiving from a purchase order's page, an item's vendors edited and deleted from its Vendors tab, and a
    /// fulfilment batch's customer filter, through the pages as rendered.</summary>
    [Collection("site")]
    public class ReceivingPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ReceivingPagesTests(SiteFixture site)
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

        /// <summary>The page's first form (or the one posting to the action named) as a browser sends it: text and hidden fields,
        /// checked boxes, chosen options (else a list's first), with the given fields set.</summary>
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
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The href of the page's first link to the address starting so (with the text given), HTML-decoded.</summary>
        private static string Link(string page, string start, string text = null)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + (text == null ? "" : Regex.Escape(text) + "<"));
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private JArray Rows(string type, string column)
        {
            return (JArray)JObject.Parse(site.Post("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=" + column
                + "&Sorts.Fields[0].PropertyName=" + column + "&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=500", cookies).Body)["List"];
        }

        private int NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name).Body, "/item/Details/");
        }

        private int NewVendor(string name)
        {
            return NewId(Submit(Open("/vendor/Edit/0"), "", "Name", name + " " + tag).Body, "/vendor/Details/");
        }

        /// <summary>A line added from the document's details page (lineitem/AddItemToDoc, SaveItemToDoc).</summary>
        private void AddLine(string controller, int tranType, int doc, int item, string quantity, string price)
        {
            Open("/" + controller + "/Details/" + doc);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            Assert.Contains("\"Id\":", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Cost=" + price + "&Price=" + price, cookies).Body);
        }

        private int NewOrder(int vendor, params object[] lines)
        {
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            for (int i = 0; i + 1 < lines.Length; i += 2) AddLine("purchaseorder", 6, po, (int)lines[i], (string)lines[i + 1], "2");
            return po;
        }

        private decimal OnHand(int item)
        {
            return Rows("Inventory", "OnHand").Where(r => r["ItemRef"] != null && r["ItemRef"].Type != JTokenType.Null && (int)r["ItemRef"]["Id"] == item).Sum(r => (decimal)r["OnHand"]);
        }

        [Fact]
        public void PurchaseOrderReceivedFromItsPageGivesAReceiverOfItsLinesAndTheVendorsNewReceiverTheRest()
        {
            int vendor = NewVendor("Dock Supply");
            int first = NewItem("Crate " + tag), second = NewItem("Pallet " + tag), other = NewItem("Strap " + tag);
            int po = NewOrder(vendor, first, "4", second, "6");
            NewOrder(vendor, other, "5");   // another open order of the vendor, not received from this one's page
            string edit = Open(null, Submit(Open("/purchaseorder/Details/" + po), "/receiver/Add"));
            SiteResponse saved = Submit(edit);
            Assert.StartsWith("/receiver/Details/", saved.Location);
            string receiver = Open(saved.Location);
            Assert.Contains("Crate " + tag, receiver);
            Assert.Contains("Pallet " + tag, receiver);
            Assert.DoesNotContain("Strap " + tag, receiver);
            decimal[] now = null;
            for (int i = 0; i < 40 && (now == null || now[0] != 4m || now[1] != 6m); i++, System.Threading.Thread.Sleep(250))   // recalculated after the save
                now = new[] { OnHand(first), OnHand(second), OnHand(other) };
            Assert.Equal(new[] { 4m, 6m, 0m }, now);
            // the vendor's New receiver takes the vendor's open lines: the other order's
            SiteResponse made = Get(Link(Open("/vendor/Details/" + vendor), "/receiver/AddFromVendor", "New receiver"));
            Assert.StartsWith("/receiver/Edit/", made.Location);
            string fromVendor = Open("/receiver/Details/" + NewId(made.Location, "/receiver/Edit/"));
            Assert.Contains("Strap " + tag, fromVendor);
            Assert.DoesNotContain("Crate " + tag, fromVendor);
        }

        [Fact]
        public void ItemVendorsCostEditedAndAnotherDeletedFromTheItemsVendorsTab()
        {
            int item = NewItem("Hinge " + tag);
            string[] vendors = { "HW", "HD" };
            Func<string> tab = () => Open(Link(Open("/item/Details/" + item), "/itemvendor/ChildList"));
            foreach (string vendor in vendors)
                Assert.True((int)JObject.Parse(Submit(Open(Link(tab(), "/itemvendor/Edit", "New")), "", "VendorRef", NewVendor(vendor).ToString(), "VendorPartNo", vendor + " " + tag, "Cost", "2").Body)["NewId"] > 0);
            // the row of the vendor's part number
            Func<string, string> row = vendor => Regex.Match(tab(), "<tr class=\"list-row\"[^>]*>(?:(?!</tr>)[\\s\\S])*" + vendor + " " + tag + "[\\s\\S]*?</tr>").Value;
            Submit(Open(Link(row(vendors[0]), "/itemvendor/Edit")), "", "Cost", "3.75");
            Assert.Matches("<td>3.75[0]*</td>", row(vendors[0]));
            JObject deleted = JObject.Parse(Get(Link(row(vendors[1]), "/lists/deleteRecord")).Body);
            Assert.True(deleted["Message"] == null, deleted.ToString());   // the list's paging, not a refusal
            Assert.Equal("", row(vendors[1]));
            Assert.Contains(vendors[0] + " " + tag, tab());
        }

        [Fact]
        public void BatchMadeForOneCustomerListsOnlyItsApprovedOrders()
        {
            var orders = new Dictionary<string, int>();
            int item = NewItem("Lamp " + tag);
            foreach (string name in new[] { "Batch Cust A " + tag, "Batch Cust B " + tag })
            {
                string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name).Body, "/customer/Details/(\\d+)").Groups[1].Value;
                int order = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "LocationRef", "10").Location, "/salesorder/Details/");
                AddLine("salesorder", 7, order, item, "1", "20");
                Submit(Open("/salesorder/Edit/" + order), "", "StatusRef", "28");   // Approved
                orders[customer] = order;
            }
            string editor = Open("/fulfillmentbatch/Edit/0"), memo = "Batch " + tag;
            string chosen = Regex.Match(Regex.Match(editor, "<select multiple=\"multiple\" data-filter=\"CustomersFilters\">[\\s\\S]*?</select>").Value,
                "<option value=\"(\\d+)\">Batch Cust A " + tag + "<").Groups[1].Value;
            Assert.Contains("<input type=\"hidden\" name=\"CustomersFilters\" value=\"\" />", editor);
            Submit(editor, "", "LocationRef", "10", "PromiseDate", "12/31/2030", "Memo", memo, "CustomersFilters", "[" + chosen + "]");   // as the page's script writes it
            JToken saved = null;   // the batch's job runs in the background and saves the batch with its orders at its end
            for (int i = 0; i < 60 && (saved == null || Get("/fulfillmentbatch/IsAnyJobRunning").Body != "false"); i++)
            {
                if (i > 0) System.Threading.Thread.Sleep(500);
                saved = Rows("FulfillmentBatch", "Memo").FirstOrDefault(b => (string)b["Memo"] == memo);
            }
            int batch = (int)saved["Id"];
            Open("/fulfillmentbatch/Details/" + batch);
            var listed = Rows("FulfillmentSalesOrder", "BatchShipId").Where(o => (int)o["BatchShipId"] == batch).Select(o => (int)o["DocNo"]).ToList();
            Assert.Equal(new[] { orders.Values.First() }, listed);
        }
    }
}
