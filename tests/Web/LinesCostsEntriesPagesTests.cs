using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Lines, added costs, repair components, time entries and contacts entered from their pages as rendered: an order's
    /// Add line keeping what was typed over the item's defaults, a receiver's Add cost answering through the page, a repair
    /// order line's Add component, a work order's time entry (its steps, a vendor sharing an employee's id), a vendor's tabs.</summary>
    [Collection("site")]
    public class LinesCostsEntriesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public LinesCostsEntriesPagesTests(SiteFixture site)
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
            string body = Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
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

        /// <summary>The href of the page's first link to the address starting so (and showing the text given), HTML-decoded.</summary>
        private static string Link(string page, string start, string text = "")
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + Regex.Escape(text));
            Assert.True(link.Success, start + " " + text + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The cells of the row of a details page's first line table that names the text, by column.</summary>
        private static Dictionary<string, string> Line(string page, string text)
        {
            string table = Regex.Match(page, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
            var head = Regex.Matches(table, "<th>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            string row = Regex.Matches(table, "<tr[^>]*>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).First(r => r.Contains(">" + text + "<"));
            return head.Zip(Regex.Matches(row, "<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value.Trim()), (h, c) => new { h, c }).ToDictionary(x => x.h, x => x.c);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name, string group = "Parts")
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name).Body, "/item/Details/");
        }

        private int NewVendor(string name)
        {
            return NewId(Submit(Open("/vendor/Edit/0"), "", "Name", name).Body, "/vendor/Details/");
        }

        private int NewPurchaseOrder(int vendor)
        {
            return NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
        }

        [Fact]
        public void OrderLinesTypedRightAfterTheItemIsPickedHoldWhatWasTyped()
        {
            string name = "Gear " + tag, client = "Typed Client " + tag;
            int item = NewItem(name);
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", client, "Name", client).Body, "/customer/Details/");
            int order = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            int po = NewPurchaseOrder(NewVendor("Gear Depot " + tag));
            foreach (var doc in new[] { new { No = order, Page = "/salesorder/Details/", Type = 7, Amount = "Price" }, new { No = po, Page = "/purchaseorder/Details/", Type = 6, Amount = "Cost" } })
            {
                string page = Open(doc.Page + doc.No);
                // the item's defaults (Quantity 1) answer after the user has typed: the form's script fills only the fields not typed in
                Assert.Contains("\"Quantity\":1", Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc.No + "&tranType=" + doc.Type + "&parentId=0").Body);
                Assert.Contains(".filter(function () { return !$(this).data('typed'); }).val(data[name])", Regex.Match(page, "<form action=\"[^\"]*SaveItemToDoc\"[\\s\\S]*?</script>").Value);
                Assert.Contains("\"Id\":", Submit(page, "SaveItemToDoc", "Id", item.ToString(), "Quantity", "3", doc.Amount, "7").Body);
                var line = Line(Open(doc.Page + doc.No), name);
                Assert.Equal(new[] { 3m, 7m }, new[] { decimal.Parse(line["Quantity"]), decimal.Parse(line[doc.Amount]) });
            }
        }

        [Fact]
        public void CostAllocatedToValueOpensItsValueAdjustmentAndARefusalStaysOnTheReceiver()
        {
            string name = "Crate " + tag, account = "Freight In " + tag;
            int vendor = NewVendor("Freight Co " + tag), po = NewPurchaseOrder(vendor);
            Assert.Contains("\"Id\":", Submit(Open("/purchaseorder/Details/" + po), "SaveItemToDoc", "Id", NewItem(name).ToString(), "Quantity", "4", "Cost", "2").Body);
            int receiver = NewId(Submit(Open("/receiver/Add"), "", "VendorRef", vendor.ToString(), "POs", po.ToString()).Location, "/receiver/Edit/");
            int freight = (int)JObject.Parse(Submit(Open("/profile/e/Account"), "", "Name", account, "FullName", account, "AccountType", "CostOfGoodsSold").Body)["NewId"];
            string page = Open("/receiver/Details/" + receiver);
            // the form's script opens the value adjustment the answer names, else shows the program's message on the receiver
            string script = Regex.Match(page, "<form action=\"[^\"]*AddCost\"[\\s\\S]*?</script>").Value;
            Assert.Contains("if (data && data.AdditionalMessage) { window.location = data.AdditionalMessage; } else { out.text(data && data.Message); }", script);
            JObject made = JObject.Parse(Submit(page, "AddCost", "amount", "10", "account", freight.ToString(), "allocateRef", "1").Body);
            Assert.Equal(10m, decimal.Parse(Line(Open((string)made["AdditionalMessage"]), name)["Amount"]));
            // Add only: allocated by ValueAdjustmentService's default, by weight, which the item has none of
            JObject refused = JObject.Parse(Submit(page, "AddCost", "amount", "10", "account", freight.ToString(), "allocateRef", "0").Body);
            Assert.Equal("Add cost failed due to no lines.", (string)refused["Message"]);
            Assert.Null((string)refused["AdditionalMessage"]);
        }

        [Fact]
        public void RepairOrderLineGetsAComponentFromTheRepairOrdersPageEditedFromThere()
        {
            string name = "Repair Client " + tag, seal = "Seal " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            int ro = NewId(Submit(Open("/repairorder/Add", Submit(Open("/repairorder/Add"), "", "CustomerRef", customer.ToString())), "", "CustomerPO", "RO " + tag).Location, "/repairorder/Details/");
            string items = Open(Link(Open("/repairorder/Details/" + ro), "/repairorder/ItemChildList?"));
            Assert.Contains("\"NewId\":", Submit(Open(Link(items, "/repairorder/EditRepairOrderItem", "New")), "", "ItemRef", NewItem("Pump " + tag).ToString(), "Quantity", "1", "LocationRef", "10").Body);
            string page = Open("/repairorder/Details/" + ro);
            int line = NewId(Link(page, "/repairorder/EditRepairOrderItem/"), "/repairorder/EditRepairOrderItem/");
            // the line's Add component form: the line as ParentId, the item's defaults asked with the line as parentId
            Assert.Contains("<input type=\"hidden\" name=\"ParentId\" value=\"" + line + "\" />", page);
            Assert.Contains("parentId: form.find('[name=ParentId]').val()", page);
            int item = NewItem(seal);
            Assert.Contains("\"EstQuantity\":1", Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + ro + "&tranType=640&parentId=" + line).Body);
            Assert.Contains("\"EstQuantity\":2", Submit(page, "SaveItemToDoc", "Id", item.ToString(), "EstQuantity", "2").Body);
            string editor = Open(Link(Open("/repairorder/Details/" + ro), "/repairorder/EditRepairItemComponent?", "Edit component " + seal));
            Assert.Contains("/repairorder/Details/" + ro, Submit(editor, "", "Description", "Lip seal " + tag).Location ?? "");
        }

        [Fact]
        public void WorkOrdersTimeEntryListsItsOwnStepsAndSavesTheVendorSharingAnEmployeesId()
        {
            int item = NewItem("Cradle " + tag, "Assemblies");
            // a disassembly first: work orders and disassemblies share the row ids (WOID) their steps name, not their numbers
            Submit(Open("/disassembly/Add", Submit(Open("/disassembly/Add"), "", "ItemRef", item.ToString())), "", "QuantityOrdered", "2");
            string order = Open(Submit(Open("/workorder/Add", Submit(Open("/workorder/Add"), "", "ItemRef", item.ToString())), "", "QuantityOrdered", "2").Location);
            string tab = Link(order, "/lists/childList/TimeEntry?");
            Func<string> editor = () => Open(Link(Open(tab), "/timeentry/Edit/0?"));
            string page = editor();
            Func<string, string, string, IEnumerable<string>> ids = (html, within, id) => Regex.Matches(Regex.Match(html, within).Value, id).Cast<Match>().Select(m => m.Groups[1].Value);
            var steps = ids(order, "<h3>Steps</h3>\\s*<table[\\s\\S]*?</table>", "<tr>\\s*<td>(\\d+)</td>").ToList();
            Assert.NotEmpty(steps);
            Assert.Equal(steps, ids(page, "<select name=\"LineNoOrStepId\">[\\s\\S]*?</select>", "<option value=\"(\\d+)\""));
            // a vendor of the id of the employee Pat Smith (each option carries its record type, which the pick posts)
            string pat = Regex.Match(page, "<option value=\"(\\d+)\"[^>]*>Pat Smith<").Groups[1].Value;
            string vendorOption = "<option value=\"" + pat + "\" data-type=\"130\"[^>]*>([^<]*)<";
            for (int i = 0; i < 10 && !Regex.IsMatch(page, vendorOption); i++, page = editor()) NewVendor("Time Vendor " + tag + i);
            string vendor = Regex.Match(page, vendorOption).Groups[1].Value;
            Assert.Contains("getAttribute('data-type')", page);
            Assert.Contains("\"NewId\":", Submit(page, "/timeentry/s", "EmployeeOrVendorRef", pat, "EmployeeOrVendorType", "130", "LineNoOrStepId", steps[0],
                "StartDate", "12/11/2026 09:00", "EndDate", "12/11/2026 10:00", "Memo", "Sanding " + tag).Body);
            string row = Regex.Match(Open(tab), "<tr[^>]*>(?:(?!</tr>)[\\s\\S])*Sanding " + tag + "[\\s\\S]*?</tr>").Value;
            Assert.Contains(">" + vendor + "<", row);
            // reopened, the vendor alone is the one chosen
            string reopened = Open(Link(row, "/timeentry/Edit?"));
            Assert.Equal(new[] { vendor }, ids(reopened, "<select name=\"EmployeeOrVendorRef\">[\\s\\S]*?</select>", "<option [^>]*selected=selected>([^<]*)<"));
        }

        [Fact]
        public void VendorsPageHasNoTabOfACustomersContacts()
        {
            string name = "Tab Client " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name).Body, "/customer/Details/");
            Assert.Contains("/contact/ChildList?nameId=" + customer + "\"", Open("/customer/Details/" + customer));
            // contact/ChildList lists the customer of the id it is given: a vendor's page has no such tab
            string vendor = Open("/vendor/Details/" + NewVendor("Tab Vendor " + tag));
            Assert.Contains("class=\"detail-tabs\"", vendor);
            Assert.DoesNotContain("/contact/ChildList", vendor);
        }
    }
}
