using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>What the document actions do, reached through the pages: lines added from a document's details
    /// page, an order's lines changed together, its ship method from the estimator, its payments voided, refunded and applied,
    /// a line's bin filled from the available inventory, a ship doc of one promise date, a return from a ship doc, a
    /// fulfilment batch's orders excluded and filled.</summary>
    [Collection("site")]
    public class DocumentActionsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public DocumentActionsPagesTests(SiteFixture site)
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
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(page.Location).Body + Log());
                page = Get(path = page.Location);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body + Log());
            return body;
        }

        /// <summary>The end of the application's log, where the program writes the error behind a notice.</summary>
        private string Log()
        {
            string text = string.Concat(System.IO.Directory.GetFiles(System.IO.Path.Combine(site.Root, "Temp", "logs"), "ELVODEX-*.log").Select(System.IO.File.ReadAllText));
            int error = text.LastIndexOf(" ERROR ", StringComparison.Ordinal);
            return "\n" + (error < 0 ? "" : text.Substring(error, Math.Min(2000, text.Length - error)));
        }

        /// <summary>The page's first form (or the one posting to the action named) as a browser posts it: text and hidden
        /// fields, checked boxes, chosen options (else a list's first), with the given fields set ("+name": one more, as a
        /// further box ticked).</summary>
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
                int at = set[i].StartsWith("+") ? -1 : fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i].TrimStart('+'), set[i + 1]);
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

        /// <summary>The rows of a list table, each by its th headers.</summary>
        private static List<Dictionary<string, string>> Rows(string page)
        {
            var head = Regex.Matches(page, "<th[^>]*>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            return Regex.Matches(page, "<tr class=\"list-row\"[^>]*>([\\s\\S]*?)</tr>").Cast<Match>()
                .Select(r => Regex.Matches(r.Value, "<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList())
                .Select(cells => head.Zip(cells, (h, c) => new { h, c }).ToDictionary(x => x.h, x => x.c)).ToList();
        }

        /// <summary>A shown value of a details page (its th, then its td), as a number.</summary>
        private static decimal Value(string page, string name)
        {
            return decimal.Parse(Regex.Match(page, "<tr><th>" + name + "</th><td>([^<]*)</td>").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        private static string Lines(string page)
        {
            return Regex.Match(page, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
        }

        private int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name, params string[] set)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return NewId(Submit(edit, "", new[] { "Name", name, "FullName", name, "Price", "12.5", "SalesTaxCodeRef", "" }.Concat(set).ToArray()).Body, "/item/Details/");
        }

        private int NewCustomer()
        {
            string name = "DA Cust " + Guid.NewGuid().ToString("N").Substring(0, 6);
            return NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria", "ItemSalesTaxRef", "", "DiscountRef", "").Body, "/customer/Details/");
        }

        /// <summary>A new sales order (or quote) of the customer, made through its page's form; its number.</summary>
        private int NewOrder(int customer, string controller = "salesorder")
        {
            return NewId(Submit(Open("/" + controller + "/AddFromCustomer?custId=" + customer), "", "CustomerPO", "DA-" + Guid.NewGuid().ToString("N").Substring(0, 6), "LocationRef", "10").Location, "/" + controller + "/Details/");
        }

        /// <summary>A line added through the details page's Add line form; the page after.</summary>
        private string AddLine(string controller, int doc, int item, string quantity, string amount = null)
        {
            string page = Open("/" + controller + "/Details/" + doc);
            string price = Regex.Match(Regex.Match(page, "<form action=\"/lineitem/SaveItemToDoc\"[\\s\\S]*?</form>").Value, "name=\"(Price|Cost)\"").Groups[1].Value;
            var set = new List<string> { "Id", item.ToString(), "Quantity", quantity };
            if (amount != null) set.AddRange(new[] { price, amount });
            Assert.Contains("\"Id\":", Submit(page, "/lineitem/SaveItemToDoc", set.ToArray()).Body);
            return Open("/" + controller + "/Details/" + doc);
        }

        [Fact]
        public void DocumentsGetTheirLinesFromTheirDetailsPagesAddLineForm()
        {
            int gear = NewItem("Gear " + tag), cog = NewItem("Cog " + tag), customer = NewCustomer();
            foreach (string controller in new[] { "salesorder", "quote" })
            {
                int order = NewOrder(customer, controller);
                AddLine(controller, order, gear, "3", "20");
                string page = AddLine(controller, order, cog, "4", "2.50");
                Assert.Equal(70m, Value(page, "TotalAmount"));
                Assert.Equal(4m, decimal.Parse(Row(Lines(page), "Cog " + tag)["Quantity"]));
            }
            string vendor = "DA Vendor " + tag;
            int vendorId = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", vendor).Body, "/vendor/Details/");
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendorId.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            AddLine("purchaseorder", po, gear, "8", "1.50");
            string poPage = AddLine("purchaseorder", po, cog, "2", "4");
            Assert.Equal(20m, Value(poPage, "TotalAmount"));
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            AddLine("adjustment", adjustment, gear, "10");
            string adjusted = AddLine("adjustment", adjustment, cog, "6");
            Assert.Equal(new[] { 10m, 6m }, new[] { decimal.Parse(Row(Lines(adjusted), "Gear " + tag)["Quantity"]), decimal.Parse(Row(Lines(adjusted), "Cog " + tag)["Quantity"]) });
        }

        [Fact]
        public void TwoLinesOfAnOrderGetOneDescriptionThroughTheBatchAction()
        {
            int order = NewOrder(NewCustomer());
            var items = new[] { "Bolt ", "Nut ", "Washer " }.Select(n => n + tag).ToList();
            string page = null;
            foreach (string item in items) page = AddLine("salesorder", order, NewItem(item), "1", "5");
            Func<string, string> line = item => Regex.Match(page, "<input type=\"checkbox\" name=\"lineIds\" value=\"(\\d+)\" /> \\d+ " + item + "<").Groups[1].Value;
            Assert.Contains("<option value=\"Description\">", page);
            Assert.Equal("true", Submit(page, "/salesorder/applyBatchActionsToItems", "+lineIds", line(items[0]), "+lineIds", line(items[2]), "propertyName", "Description", "value", "Boxed " + tag).Body);
            string lines = Lines(Open("/salesorder/Details/" + order));
            Assert.Equal(new[] { "Boxed " + tag, "Boxed " + tag }, new[] { Row(lines, items[0])["Description"], Row(lines, items[2])["Description"] });
            Assert.NotEqual("Boxed " + tag, Row(lines, items[1])["Description"]);
        }

        /// <summary>The ship method and amount chosen in the estimate of the document's page (its UpdateShipMethod form).</summary>
        private string ShipBy(string details, string controller, int doc, string amount)
        {
            string form = Regex.Match(details, "<form action=\"/" + controller + "/UpdateShipMethod\"[\\s\\S]*?</form>").Value;
            string ground = Regex.Match(form, "<option value=\"(\\d+)\"[^>]*>UPS Ground<").Groups[1].Value;
            Assert.Equal("1", Submit(details, "/" + controller + "/UpdateShipMethod", "ShipMethodRef", ground, "ShipAmount", amount).Body);
            return Open("/" + controller + "/Details/" + doc);
        }

        [Fact]
        public void ShipMethodAndAmountChosenInTheEstimateLandOnTheOrderAndTheRepairOrder()
        {
            int customer = NewCustomer(), order = NewOrder(customer);
            AddLine("salesorder", order, NewItem("Crate " + tag), "3", "20");
            string details = ShipBy(AddLine("salesorder", order, NewItem("Strap " + tag), "4", "2.50"), "salesorder", order, "7.50");
            Assert.Contains("<tr><th>ShipMethodRef</th><td>UPS Ground</td></tr>", details);
            Assert.Equal(new[] { 7.5m, 77.5m }, new[] { Value(details, "ShipAmount"), Value(details, "TotalAmount") });
            string add = Open("/repairorder/Add");
            string edit = Open("/repairorder/Add", site.Post("/repairorder/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Regex.Match(add, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) + "&docNo=0&CustomerRef=" + customer, cookies));
            int ro = NewId(Submit(edit, "", "CustomerPO", "RO " + tag).Location, "/repairorder/Details/");
            string repair = ShipBy(Open("/repairorder/Details/" + ro), "repairorder", ro, "12");
            Assert.Contains("<tr><th>ShipMethodRef</th><td>UPS Ground</td></tr>", repair);
            Assert.Equal(12m, Value(repair, "TotalAmount"));   // no lines: the shipping alone
        }

        /// <summary>A check of the amount received through the order's Receive payment form, applied to the order's link as
        /// the page's script does on submit (at most what is due).</summary>
        private void Pay(int order, decimal amount)
        {
            string page = Open(Link(Open("/salesorder/Details/" + order), "/payment/Edit?"));
            var links = Newtonsoft.Json.Linq.JArray.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "name=\"sopmtLinks\" value=\"([^\"]*)\"").Groups[1].Value));
            decimal left = amount;
            foreach (var link in links) { decimal applied = Math.Min(left, Math.Abs((decimal)link["AppliedAmount"])); link["AppliedAmount"] = -applied; left -= applied; }
            Assert.Contains("updated", Submit(page, "/payment/s", "TenderType", "CashCheck", "Amount", amount.ToString(CultureInfo.InvariantCulture), "RefNumber", "CHK-" + tag, "sopmtLinks", links.ToString()).Body);
        }

        [Fact]
        public void CheckPaymentListedOnTheOrdersPaymentsTabIsVoidedOrRefundedThere()
        {
            int order = NewOrder(NewCustomer());
            AddLine("salesorder", order, NewItem("Hinge " + tag), "3", "20");
            AddLine("salesorder", order, NewItem("Latch " + tag), "4", "2.50");
            Pay(order, 30m);
            string details = Open("/salesorder/Details/" + order);
            Assert.Equal(40m, Value(details, "BalanceAmount"));
            string tab = Open(Link(details, "/payment/ChildList?"));
            Assert.Equal("-30", Rows(tab).Single(r => r["Amount"] == "30" && r["TenderType"] == "CashCheck")["AppliedAmount"]);
            Func<string, string, SiteResponse> act = (page, t) => Submit(Regex.Matches(page, "<form action=\"/payment/voidPayment\"[\\s\\S]*?</form>").Cast<Match>().First(f => f.Value.Contains("name=\"t\" value=\"" + t + "\"")).Value, "/payment/voidPayment");
            Assert.Equal("true", act(tab, "0").Body);
            details = Open("/salesorder/Details/" + order);
            Assert.Equal(new[] { 0m, 70m }, new[] { Value(details, "PaidAmount"), Value(details, "BalanceAmount") });
            Assert.DoesNotContain("CashCheck", Open(Link(details, "/payment/ChildList?")));   // voided: applied to nothing
            Pay(order, 70m);
            Pay(order, 20m);   // paid over the total by 20
            tab = Open(Link(Open("/salesorder/Details/" + order), "/payment/ChildList?"));
            string over = Regex.Matches(tab, "<li>[\\s\\S]*?</li>").Cast<Match>().Select(m => m.Value).Single(li => li.Contains(" 20:"));
            Assert.Equal("true", act(over, "1").Body);
            details = Open("/salesorder/Details/" + order);
            tab = Open(Link(details, "/payment/ChildList?"));
            Assert.Equal(20m, Math.Abs(decimal.Parse(Rows(tab).Single(r => r["Amount"] == "20")["RefundAmount"], CultureInfo.InvariantCulture)));
            Assert.Equal(new[] { 70m, 0m }, new[] { Value(details, "PaidAmount"), Value(details, "BalanceAmount") });
        }

        [Fact]
        public void OpenPaymentAppliedFromTheOrdersPage()
        {
            int customer = NewCustomer(), paid = NewOrder(customer), other = NewOrder(customer);
            AddLine("salesorder", paid, NewItem("Pulley " + tag), "3", "20");
            Pay(paid, 70m);   // 60 due: 10 left open
            string details = AddLine("salesorder", other, NewItem("Belt " + tag), "2", "20");
            Assert.Contains("updated", Submit(Open(Link(details, "/payment/applyExistingPayments?")), "/payment/saep").Body);
            details = Open("/salesorder/Details/" + other);
            Assert.Equal(new[] { 10m, 30m }, new[] { Value(details, "PaidAmount"), Value(details, "BalanceAmount") });
        }

        [Fact]
        public void ShipDocLineFilledFromTheAvailableInventoryList()
        {
            int item = NewItem("Spool " + tag), order = NewOrder(NewCustomer());
            AddLine("adjustment", NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/"), item, "2");
            AddLine("salesorder", order, item, "3", "9");
            int doc = NewId(Get("/shipdoc/createFromSO?docNo=" + order).Location, "/shipdoc/Details/");   // 2 of the 3 ordered: what is at hand
            AddLine("adjustment", NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/"), item, "5");
            string line = Regex.Match(Regex.Matches(Lines(Open("/shipdoc/Details/" + doc)), "<tr>[\\s\\S]*?</tr>").Cast<Match>().First(r => r.Value.Contains(">Spool " + tag + "<")).Value, "lineId=(\\d+)").Groups[1].Value;  // the line's own links name it
            string editor = Open("/lineitem/Edit?docNo=" + doc + "&tranType=4&lineId=" + line + "&lineType=ShipDocLineItem");   // the line's editor
            string available = Open(Link(editor, "/lineitem/GetAvailableInventory/"));
            Assert.Equal("5", Row(available, "Default")["Available"]);
            Assert.Contains("\"Type\":1", Submit(available, "/lineitem/SaveFromAvailableInventory").Body);
            Assert.Equal(3m, decimal.Parse(Row(Lines(Open("/shipdoc/Details/" + doc)), "Spool " + tag)["Quantity"], CultureInfo.InvariantCulture));   // the order's third from the bin
            Assert.Equal("4", Row(Open(Link(editor, "/lineitem/GetAvailableInventory/")), "Default")["Available"]);
        }

        [Fact]
        public void ShipDocMadeForOneDateGroupOfATwoDateOrder()
        {
            int order = NewOrder(NewCustomer()), early = NewItem("Anchor " + tag), late = NewItem("Buoy " + tag);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            AddLine("adjustment", adjustment, early, "5");
            AddLine("adjustment", adjustment, late, "5");
            AddLine("salesorder", order, early, "3", "20");
            string details = AddLine("salesorder", order, late, "4", "2.50");
            // 2 more of the second line promised on a date of their own (the order's page: its line's promise dates)
            Submit(Open(Regex.Match(details, "<a href=\"([^\"]*)\">Promise dates of line 2<").Groups[1].Value), "", "PromiseDate", "01/15/2031", "Quantity", "2");
            string groups = Open(Link(Open("/salesorder/Details/" + order), "/shipdoc/createFromSO?"));
            var offered = Regex.Matches(groups, "<input type=\"checkbox\" class=\"group\" value=\"([^\"]*)\" />\\s*Sales order \\d+, promised ([^<]*)<").Cast<Match>().ToList();
            Assert.Equal(2, offered.Count);
            string late2031 = System.Net.WebUtility.HtmlDecode(offered.Single(m => m.Groups[2].Value.EndsWith("2031")).Groups[1].Value);
            string doc = Open("", Submit(groups, "/shipdoc/createShipDocFromSO", "json", "[" + late2031 + "]"));
            Assert.Equal(5m, Value(doc, "TotalAmount"));   // 2 x 2.50: the line's 2 of that date alone
            Assert.DoesNotContain("Anchor " + tag, Lines(doc));
        }
    
        [Fact]
        public void CustomerReturnMadeFromAShipDoc()
        {
            int order = NewOrder(NewCustomer()), oar = NewItem("Oar " + tag), net = NewItem("Net " + tag);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            AddLine("adjustment", adjustment, oar, "5");
            AddLine("adjustment", adjustment, net, "5");
            AddLine("salesorder", order, oar, "3", "20");
            AddLine("salesorder", order, net, "4", "2.50");
            string shipped = Open(Link(Open("/salesorder/Details/" + order), "/shipdoc/createFromSO?"));
            Submit(Open(Link(shipped, "/package/Edit/")), "", "Weight", "4.5", "TrackingNo", "TRK-" + tag);
            shipped = Open(Regex.Match(Link(shipped, "/shipdoc/Edit/"), "^/shipdoc/Edit/\\d+").Value.Replace("Edit", "Details"));
            string returned = Open(Link(shipped, "/shipdoc/returnFromSD/"));
            Assert.Equal(new[] { 3m, 4m }, new[] { "Oar ", "Net " }.Select(n => decimal.Parse(Row(Lines(returned), n + tag)["Quantity"], CultureInfo.InvariantCulture)));
            Assert.Equal(70m, Value(returned, "TotalAmount"));
        }
    
        /// <summary>A fulfilment batch of the customer's approved orders made through its form, once its job has run; its id.</summary>
        private int NewBatch(int customer)
        {
            string memo = "DA batch " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Submit(Open("/fulfillmentbatch/Edit/0"), "", "LocationRef", "10", "PromiseDate", "12/31/2030", "Memo", memo, "CustomersFilters", "[" + customer + "]");
            Newtonsoft.Json.Linq.JToken batch = null;   // the batch's job runs in the background and saves the batch with its orders at its end
            for (int i = 0; i < 60 && (batch == null || Get("/fulfillmentbatch/IsAnyJobRunning").Body != "false"); i++)
            {
                if (i > 0) System.Threading.Thread.Sleep(500);
                string list = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = "FulfillmentBatch", LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = "Memo" } },
                    Sorts = new { Fields = new[] { new { PropertyName = "Id", Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 50, PageNumber = 1 } }), cookies).Body;
                batch = Newtonsoft.Json.Linq.JObject.Parse(list)["List"].FirstOrDefault(b => (string)b["Memo"] == memo);
            }
            return (int)batch["Id"];
        }

        [Fact]
        public void FulfilmentBatchListsItsOwnOrdersExcludesOneAndFillsTheRest()
        {
            int item = NewItem("Crank " + tag), customer = NewCustomer(), other = NewCustomer();
            AddLine("adjustment", NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/"), item, "10");
            var orders = new[] { customer, customer, other }.Select(c =>
            {
                int order = NewOrder(c);
                AddLine("salesorder", order, item, "2", "20");
                Open("/salesorder/Details/" + order, Submit(Open("/salesorder/Edit/" + order), "", "StatusRef", "28"));   // Approved
                return order;
            }).ToList();
            NewBatch(other);
            int batch = NewBatch(customer);
            Func<string> details = () => Open("/fulfillmentbatch/Details/" + batch);
            Func<int, string> listed = order => Regex.Match(details(), "<li>Sales order " + order + "( \\(excluded\\))?:[\\s\\S]*?</li>").Value;
            Assert.Equal(new[] { orders[0], orders[1] }, Regex.Matches(details(), "<li>Sales order (\\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).OrderBy(o => o));
            Assert.Contains("\"htmlres\"", Submit(listed(orders[0]), "/fulfillmentbatch/changeexcludedstatus").Body);
            Assert.Contains("(excluded)", listed(orders[0]));
            Assert.DoesNotContain("\"Title\"", Submit(details(), "/fulfillmentbatch/fillAll").Body);
            Func<int, int> shipDocs = order => Regex.Matches(Open(Link(Open("/salesorder/Details/" + order), "/lists/childList/ShipDoc?")), "<tr class=\"list-row\"").Count;
            Assert.Equal(new[] { 0, 1, 0 }, orders.Select(shipDocs));   // the excluded order and the other batch's left unfilled
        }
    }
}
