using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Sales money as a signed-in user ends it through the pages: a payment on an order that has a ship doc, the ship
    /// doc's Package tab, the order's discount (its customer's, or picked on the order's page), item sales tax and its lines'
    /// promise dates from the order's page, and what a return whose credit went to an invoice still offers to refund.</summary>
    [Collection("site")]
    public class SalesMoneyPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SalesMoneyPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 6); }

        private string Open(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            Assert.True(page.Status == 200 && !page.Body.Contains("notification-error") && !page.Body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + page.Body);
            return System.Text.RegularExpressions.Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

        /// <summary>The page's form (the first, or the one of the given class), posted as a browser does with the given fields changed.</summary>
        private SiteResponse Submit(string page, string formClass, params string[] changes)
        {
            Match form = Regex.Match(page, "<form action=\"([^\"]*)\"[^>]*" + (formClass == null ? "" : "class=\"" + formClass + "\"") + "[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, "no form " + formClass + ": " + page);
            var fields = Fields(form.Groups[2].Value);
            for (int i = 0; i < changes.Length; i += 2) fields[changes[i]] = changes[i + 1];
            return site.Post(form.Groups[1].Value, string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static Dictionary<string, string> Fields(string form)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match f in Regex.Matches(form, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\"|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\""
                + "|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[6].Value, "<option value=\"([^\"]*)\"");
                fields[f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value] = WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value);
            }
            return fields;
        }

        private static string Saved(SiteResponse saved, string details)
        {
            Assert.True(saved.Status == 302 && saved.Location.StartsWith(details, StringComparison.OrdinalIgnoreCase), saved.Status + " " + saved.Location + " " + saved.Body);
            return saved.Location.Substring(details.Length);
        }

        private static string Link(string page, string text)
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"[^>]*>" + text + "</a>");
            Assert.True(link.Success, "no link " + text);
            return link.Groups[1].Value;
        }

        /// <summary>A shown value of a details page (property name, then its value), as a number.</summary>
        private static decimal Value(string page, string name)
        {
            string text = Regex.Replace(Regex.Replace(page, "<[^>]*>", " "), "\\s+", " ");
            return decimal.Parse(Regex.Match(text, "\\b" + name + " (-?[0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        private string NewCustomer(params string[] changes)
        {
            string name = Unique("SM Cust ");
            SiteResponse saved = Submit(Open("/customer/Edit/0"), null, new[] { "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria" }.Concat(changes).ToArray());
            return Regex.Match(saved.Body ?? "", "^\"/customer/Details/(\\d+)\"$").Groups[1].Value;
        }

        private string NewItem(params string[] changes)
        {
            string add = Open("/item/Add"), name = Unique("SM Item ");
            string token = Regex.Match(add, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            SiteResponse edit = site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(token) + "&Type=" + Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies);
            SiteResponse saved = Submit(edit.Body, null, new[] { "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "12.5" }.Concat(changes).ToArray());
            return Regex.Match(saved.Body ?? "", "^\"/item/Details/(\\d+)\"$").Groups[1].Value;
        }

        private string NewOrder(string customer)
        {
            return Saved(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), null, "CustomerPO", Unique("SM-"), "LocationRef", "10"), "/salesorder/Details/");
        }

        /// <summary>A line added from the document's details page (lineitem/AddItemToDoc, SaveItemToDoc).</summary>
        private void AddLine(string controller, int tranType, string doc, string item, string quantity, string price)
        {
            Open("/" + controller + "/Details/" + doc);
            Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            Assert.DoesNotContain("\"Title\":\"Error\"", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Price=" + price, cookies).Body);
        }

        private void Stock(string item, string quantity)
        {
            AddLine("adjustment", 1, Saved(Submit(Open("/adjustment/Edit/0"), null, "LocationRef", "10"), "/adjustment/Details/"), item, quantity, "0");
        }

        private string ShipDoc(string order)
        {
            return Saved(site.Get("/shipdoc/createFromSO", "docNo=" + order, cookies), "/shipdoc/Details/");
        }

        /// <summary>The id of the record of the given type and name, as its list (lists/getData) gives it.</summary>
        private string IdOf(string type, string name)
        {
            string list = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = type, LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = "Name" } },
                Sorts = new { Fields = new[] { new { PropertyName = "Name", Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 500, PageNumber = 1 } }), cookies).Body;
            return (string)JObject.Parse(list)["List"].First(r => (string)r["Name"] == name)["Id"];
        }

        /// <summary>A discount of 10% made on its setup page (with an income account made on its own); its id.</summary>
        private string TenPercentDiscount()
        {
            string account = Unique("SM Income "), discount = Unique("SM Ten ");
            Submit(Open("/profile/e/Account"), null, "Name", account, "FullName", account, "AccountType", "Income");
            Submit(Open("/profile/e/Discount"), null, "Name", discount, "FullName", discount, "Rate", "10", "IncomeAccountRef", IdOf("Account", account));
            return IdOf("Discount", discount);
        }

        [Fact]
        public void CheckPaymentOnAnOrderThatHasAShipDoc()
        {
            string item = NewItem(), order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, item, "3", "20");
            AddLine("salesorder", 7, order, NewItem(), "10", "2.25");
            Stock(item, "5");
            ShipDoc(order);
            string page = Open(Link(Open("/salesorder/Details/" + order), "Receive payment"));
            var links = JArray.Parse(Fields(page)["sopmtLinks"]);
            links[0]["AppliedAmount"] = -30m;  // the amount entered applied to the order's link, as the page's script does on submit
            Assert.Contains("updated", Submit(page, "editor-form payment-form", "TenderType", "CashCheck", "Amount", "30", "sopmtLinks", links.ToString()).Body);
            string details = Open("/salesorder/Details/" + order);
            Assert.Equal(30m, Value(details, "PaidAmount"));
            Assert.Equal(52.5m, Value(details, "BalanceAmount"));
        }

        [Fact]
        public void ShipDocsPackageTabListsItsPackages()
        {
            string item = NewItem(), order = NewOrder(NewCustomer()), tracking = Unique("SM-TRK-");
            AddLine("salesorder", 7, order, item, "3", "20");
            Stock(item, "5");
            string doc = ShipDoc(order);
            Assert.Contains("updated", Submit(Open(Link(Open("/shipdoc/Details/" + doc), "Add package")), null, "Weight", "4.5", "TrackingNo", tracking).Body);
            string tab = Regex.Match(Open("/shipdoc/Details/" + doc), "<a href=\"([^\"]*)\" class=\"child-list\" id=\"ShipDocPackage\"").Groups[1].Value;
            Assert.Contains(tracking, Open(tab));
            Assert.DoesNotContain(tracking, Open(Regex.Replace(tab, "nameId=\\d+", "nameId=" + (int.Parse(doc) + 1000))));  // another ship doc's tab
        }

        [Fact]
        public void CustomersDiscountTakenByLinesAddedAfterTheOrderIsSaved()
        {
            string order = NewOrder(NewCustomer("DiscountRef", TenPercentDiscount()));
            AddLine("salesorder", 7, order, NewItem(), "3", "20");
            AddLine("salesorder", 7, order, NewItem(), "4", "2.50");
            string details = Open("/salesorder/Details/" + order);
            Assert.Equal(7m, Value(details, "DiscountAmount"));
            Assert.Equal(63m, Value(details, "TotalAmount"));
        }

        [Fact]
        public void DiscountPickedOnTheOrdersPage()
        {
            string discount = TenPercentDiscount(), order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, NewItem(), "3", "20");
            AddLine("salesorder", 7, order, NewItem(), "4", "2.50");
            Assert.Equal("1", Submit(Open("/salesorder/Details/" + order), "order-discount", "DiscountRef", discount, "DiscountRate", "10").Body.Trim());
            string details = Open("/salesorder/Details/" + order);
            Assert.Equal(7m, Value(details, "DiscountAmount"));
            Assert.Equal(63m, Value(details, "TotalAmount"));
        }

        [Fact]
        public void ItemSalesTaxPickedOnTheOrdersPage()
        {
            string order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, NewItem("SalesTaxCodeRef", "1"), "2", "50");  // the seeded taxable code
            Assert.Equal("1", Submit(Open("/salesorder/Details/" + order), "order-sales-tax", "ItemSalesTaxRef", "1").Body.Trim());  // State Tax 6.25%
            string details = Open("/salesorder/Details/" + order);
            Assert.Equal(6.25m, Value(details, "TaxAmount"));
            Assert.Equal(106.25m, Value(details, "TotalAmount"));
        }

        [Fact]
        public void PromiseDatesOfALineFromTheOrdersPage()
        {
            string order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, NewItem(), "3", "20");
            string page = Open(Link(Open("/salesorder/Details/" + order), "Promise dates of line 1"));
            Submit(page, null, "PromiseDate", "12/20/2030", "Quantity", "4");
            Assert.Equal(9m, decimal.Parse((string)JObject.Parse(Submit(page, null, "PromiseDate", "01/15/2031", "Quantity", "2").Body)["Message"], CultureInfo.InvariantCulture));  // the line's quantity: its 3 on the order's date, 4 and 2
            Assert.Contains(FenneNix.Resources.ValidationErrors.DuplicatePromiseDate, Submit(page, null, "PromiseDate", "12/20/2030", "Quantity", "1").Body);
            Assert.Equal("9", Regex.Match(Open("/salesorder/Details/" + order), "class=\"list-table line-items\">[\\s\\S]*?<tr>\\s*<td>[^<]*</td>\\s*<td>[^<]*</td>\\s*<td>([^<]*)</td>").Groups[1].Value);  // its quantity (after item and description)
        }

        [Fact]
        public void ReturnCreditAppliedToAnInvoiceIsNoLongerOfferedForRefund()
        {
            string customer = NewCustomer("TermRef", "2"), item = NewItem();  // Paid in Advance: the documents carry their money
            Stock(item, "20");
            string order = NewOrder(customer);
            AddLine("salesorder", 7, order, item, "7", "10");
            string ret = Saved(site.Get("/shipdoc/returnFromSD", "id=" + ShipDoc(order), cookies), "/customerreturn/Details/");  // 70
            string invoiceOrder = NewOrder(customer);
            AddLine("salesorder", 7, invoiceOrder, item, "4", "10");
            string invoice = ShipDoc(invoiceOrder);  // 40
            Assert.Contains("updated", Submit(Open(Link(Open("/shipdoc/Details/" + invoice), "Apply a customer return credit")), null, "AppliedAmount", "25").Body);
            Assert.Equal(15m, Value(Open("/shipdoc/Details/" + invoice), "BalanceAmount"));
            Assert.Equal("45.0000", Fields(Open(Link(Open("/customerreturn/Details/" + ret), "Refund")))["Amount"]);
        }
    }
}
