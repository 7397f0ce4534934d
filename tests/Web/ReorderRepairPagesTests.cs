using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>Reorder analyses and repair orders ended from their details pages: an analysis's suggestion at the first
    /// commit's quantity ordered through the page's own CreateOrders form; a repair order's Items tab and its lines' editor;
    /// its line's customer return recording the item received, after which the order closes; its replacement sales order made
    /// once; the received item returned to its vendor or written off; its lines' problem codes on its tab.</summary>
    [Collection("site")]
    public class ReorderRepairPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ReorderRepairPagesTests(SiteFixture site)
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

        /// <summary>The cells of the row of a list table (its th headers) that names the text.</summary>
        private static Dictionary<string, string> Row(string page, string text)
        {
            var head = Regex.Matches(page, "<th[^>]*>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).Where(h => h.Length > 0).ToList();
            string row = Regex.Matches(page, "<tr[^>]*>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).First(r => r.Contains(">" + text + "<"));
            var cells = Regex.Matches(row, "<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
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
        public void ReorderAnalysisDetailsOrdersItsSuggestionAtTheReorderAmount()
        {
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Reorder Depot " + tag).Body, "/vendor/Details/");
            string name = "Valve " + tag;
            int item = NewItem(name, "ReorderPoint", "12", "ReorderAmount", "5");
            Submit(Open("/itemvendor/Edit?parentType=1&nameId=" + item + "&id=0"), "", "VendorRef", vendor.ToString(), "Cost", "3.50", "IsDefault", "true");
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Open("/adjustment/Details/" + adjustment);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + adjustment + "&tranType=1&parentId=0");
            site.Post("/lineitem/SaveItemToDoc", "DocNo=" + adjustment + "&TranType=1&Id=" + item + "&Quantity=3&Cost=0&Price=0", cookies);   // 3 on hand
            SiteResponse saved = Submit(Open("/reorderanalysis/Edit/?id=0&rType=6"), "", "Name", "Low " + tag, "VendorRef", vendor.ToString(), "ItemGroupRef", "", "ClassRef", "");
            int analysis = int.Parse(Regex.Match(Open("/reorderanalysis", saved), "/reorderanalysis/Details/(\\d+)\">Low " + tag + "<").Groups[1].Value);
            for (int i = 0; i < 40 && Get("/reorderanalysis/Details/" + analysis).Status != 200; i++) System.Threading.Thread.Sleep(250);   // run in the background
            string details = Open("/reorderanalysis/Details/" + analysis);
            // its Items tab lists the suggestion: SuggestedOrderQuantity and the prefilled OrderQuantity the reorder amount (no maximum)
            Dictionary<string, string> listed = Row(Open(Link(details, "/lists/childList/ReorderAnalysisResultItem?")), name);
            Assert.Equal(new[] { "3", "12", "5", "5" }, new[] { listed["Available"], listed["ReorderPoint"], listed["SuggestedOrderQuantity"], listed["OrderQuantity"] });
            Assert.Equal("true", Submit(details, "CreateOrders").Body);
            string po = Open("/purchaseorder/Details/" + Row(Open(Link(details, "/lists/childList/ReorderAnalysisResultItemOrderingMode?")), name)["DocNo"]);
            Assert.Contains("<tr><th>VendorRef</th><td>Reorder Depot " + tag + "</td></tr>", po);
            Dictionary<string, string> line = Row(Regex.Match(po, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value, name);
            Assert.Equal(new[] { 5m, 3.5m }, new[] { decimal.Parse(line["Quantity"]), decimal.Parse(line["Cost"]) });
        }

        /// <summary>A repair order for a new customer with one line (EditRepairOrderItem's form: a new item, quantity 1, the
        /// seeded RMA type Return, the lot or serial number given); its details page.</summary>
        private string NewRepairOrder(out int ro, out string item, string serial = "", params string[] itemFields)
        {
            string name = "Repair Client " + Guid.NewGuid().ToString("N").Substring(0, 6);
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            string add = Open("/repairorder/Add");
            string edit = Open("/repairorder/Add", site.Post("/repairorder/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Regex.Match(add, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) + "&docNo=0&CustomerRef=" + customer, cookies));
            ro = NewId(Submit(edit, "", "CustomerPO", "RO " + tag).Location, "/repairorder/Details/");
            Open("/repairorder/Details/" + ro);
            item = "Pump " + name.Substring(14);
            itemId = NewItem(item, itemFields);
            Assert.Contains("\"NewId\":", Submit(Open("/repairorder/EditRepairOrderItem?id=0&nameId=" + ro), "", "ItemRef", itemId.ToString(), "Quantity", "1", "LocationRef", "10", "BinRef", "1", "svLotSer", serial).Body);
            return Open("/repairorder/Details/" + ro);
        }

        private int itemId;   // the item of the last NewRepairOrder

        /// <summary>The repair order approved through its editor's status (the details page's edit link); its details page.</summary>
        private string Approved(string details, int ro)
        {
            string edit = Open(Link(details, "/repairorder/Edit/"));
            return Open("/repairorder/Details/" + ro, Submit(edit, "", "StatusRef", Regex.Match(edit, "<option value=\"(\\d+)\"[^>]*>Approved<").Groups[1].Value));
        }

        [Fact]
        public void RepairOrderItemsTabListsItsLineWhoseEditorOpensFromTheDetailsPage()
        {
            int ro;
            string item, details = NewRepairOrder(out ro, out item);
            Assert.Equal("1.0000", Row(Open(Link(details, "/repairorder/ItemChildList?")), item)["Quantity"]);
            string editor = Open(Link(details, "/repairorder/EditRepairOrderItem/"));
            Assert.Contains("name=\"ReceivedDate\"", editor);
            Assert.Contains("<form action=\"/repairorder/SaveRepairOrderItem\"", editor);
        }

        [Fact]
        public void RepairOrderLinesCustomerReturnRecordsTheItemReceivedAndTheOrderCloses()
        {
            int ro = 0;
            string item = null, details = null;
            Func<string, SiteResponse> status = name => { string edit = Open(Link(details, "/repairorder/Edit/")); return Submit(edit, "", "StatusRef", Regex.Match(edit, "<option value=\"(\\d+)\"[^>]*>" + name + "<").Groups[1].Value); };
            for (int i = 0; i < 2; i++)   // the second return numbered among the returns, not as the next sales order (the first's number)
            {
                details = NewRepairOrder(out ro, out item);
                details = Open("/repairorder/Details/" + ro, status("Approved"));
                Assert.Contains("has been created", Get(Link(details, "/repairorder/createlinkedDoc?trantype=10")).Body);
            }
            details = Open("/repairorder/Details/" + ro);
            Assert.NotEqual("", Row(Open(Link(details, "/repairorder/ItemChildList?")), item)["ReceivedDate"]);
            string line = Regex.Match(Link(details, "/repairorder/EditRepairOrderItem/"), "(\\d+)\\?").Groups[1].Value;
            Assert.Contains("\"RecordType\":10}", Get("/repairorder/GetRepairOrderItem?withLinks=true&nameId=" + ro + "&id=" + line).Body);   // the return linked to its line
            Open("/repairorder/Details/" + ro, status("Closed"));
            Assert.Contains("<tr><th>StatusRef</th><td>Closed</td></tr>", Open("/repairorder/Details/" + ro));
        }

        [Fact]
        public void RepairOrderLinesReplacementSalesOrderIsMadeOnce()
        {
            int ro;
            string item, details = Approved(NewRepairOrder(out ro, out item), ro);
            string made = Get(Link(details, "/repairorder/createlinkedDoc?trantype=7")).Body;
            string order = Open("/salesorder/Details/" + Regex.Match(made, "Sales order (\\d+) has been created").Groups[1].Value);
            Assert.Equal("1", Row(Regex.Match(order, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value, item)["Quantity"]);
            string memo = Regex.Match(order, "<tr><th>Memo</th><td>([^<]*)</td>").Groups[1].Value;
            string list = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = "SalesOrder", LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = "Memo" } },
                Sorts = new { Fields = new[] { new { PropertyName = "DocNo", Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 500, PageNumber = 1 } }), cookies).Body;
            Assert.Single(Newtonsoft.Json.Linq.JObject.Parse(list)["List"], r => (string)r["Memo"] == memo);   // one order of the repair order
        }

        [Fact]
        public void RepairOrderLinesReceivedItemGoesBackToItsVendorOrIsWrittenOff()
        {
            string account = "RO COGS " + tag, vendor = "RO Vendor " + tag;
            int cogs = NewId(Submit(Open("/profile/e/Account"), "", "Name", account, "FullName", account, "AccountType", "CostOfGoodsSold").Body, "\"NewId\":");
            int vendorId = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", vendor).Body, "/vendor/Details/");
            // a vendor return (its line the unit returned, as its fills read), then two write-offs in turn (the unit out; the second numbered among the adjustments, not as the next vendor return)
            foreach (var made in new[] { new[] { "8", "Vendor return", "/vendorreturn/Details/", "1.0000" }, new[] { "5517", "WriteOff", "/adjustment/Details/", "-1.0000" }, new[] { "5517", "WriteOff", "/adjustment/Details/", "-1.0000" } })
            {
                int ro;
                string item, details = NewRepairOrder(out ro, out item, "SN-" + Guid.NewGuid().ToString("N").Substring(0, 6), "TrackLotOrSerial", "true", "COGSAccountRef", cogs.ToString());
                Submit(Open("/itemvendor/Edit?parentType=1&nameId=" + itemId + "&id=0"), "", "VendorRef", vendorId.ToString(), "Cost", "7.25", "IsDefault", "true");
                details = Approved(details, ro);
                Assert.Contains("has been created", Get(Link(details, "/repairorder/createlinkedDoc?trantype=10")).Body);   // received
                string message = Get(Link(details, "/repairorder/createlinkedDoc?trantype=" + made[0])).Body;
                Assert.Matches(made[1] + " \\d+ has been created", message);
                string doc = Open(made[2] + Regex.Match(message, made[1] + " (\\d+) has been created").Groups[1].Value);
                Assert.Equal(made[3], Row(Regex.Match(doc, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value, item)["Quantity"]);
            }
        }

        [Fact]
        public void RepairOrderProblemCodesTabListsItsLinesCodes()
        {
            int ro;
            string item, details = NewRepairOrder(out ro, out item);
            string code = Open(Link(details, "/repairorder/EditRepairOrderItemProblemCode/"));
            Assert.Contains("The record has been updated", Submit(code, "", "ProblemCodeRef", "1", "Description", "Seal cracked " + tag).Body);
            Assert.Equal("Seal cracked " + tag, Row(Open(Link(details, "/repairorder/CodeChildList?")), "Seal cracked " + tag)["Description"]);
            Assert.DoesNotContain(">Seal cracked " + tag + "<", Open(Link(NewRepairOrder(out ro, out item), "/repairorder/CodeChildList?")));   // another order's tab: not its codes
        }
    }
}
