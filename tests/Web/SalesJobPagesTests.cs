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
    /// <summary>The sales jobs as a signed-in user works them through the pages: quote lines, packages, fulfilment
    /// batches, payments, discount and tax, clones, batch status changes, promise dates and a return's refund and credit.
    /// Forms are posted as rendered (enums as the numbers Views/Shared/_EditorFields posts), JSON where a page's script
    /// posts JSON.</summary>
    [Collection("site")]
    public class SalesJobPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SalesJobPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 6); }

        private static string Token(string page)
        {
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private string Open(string path)
        {
            string[] asked = path.Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 3 && page.Status == 302 && page.Location != null; i++)
            {
                string[] to = page.Location.Split('?');
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
            }
            Assert.True(page.Status == 200 && !(page.Body ?? "").Contains("notification-error") && !(page.Body ?? "").Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + page.Body);
            return System.Text.RegularExpressions.Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

        /// <summary>The page's form, posted as a browser does, with the given fields changed; its fields by name.</summary>
        private SiteResponse Submit(string page, params string[] changes)
        {
            Match form = Regex.Match(page, "<form action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, "no form: " + page);
            var fields = Fields(form.Groups[2].Value);
            for (int i = 0; i < changes.Length; i += 2) fields[changes[i]] = changes[i + 1];
            return site.Post(form.Groups[1].Value, string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static Dictionary<string, string> Fields(string form)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match f in Regex.Matches(form, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\"|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\""
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"true\" checked=\"checked\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                fields[f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value + f.Groups[6].Value] =
                    f.Groups[5].Success ? "true" : WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value);
            }
            return fields;
        }

        private static string Saved(SiteResponse saved, string details)
        {
            Assert.True(saved.Status == 302 && saved.Location.StartsWith(details, StringComparison.OrdinalIgnoreCase), saved.Status + " " + saved.Location + " " + saved.Body);
            return saved.Location.Substring(details.Length);
        }

        private static string Text(string page)
        {
            return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<script[\\s\\S]*?</script>", ""), "<[^>]*>", " ")), "\\s+", " ");
        }

        /// <summary>A shown value of a details page (property name, then its value), as a number.</summary>
        private static decimal Value(string page, string name)
        {
            return decimal.Parse(Regex.Match(Text(page), "\\b" + name + " (-?[0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>A list's rows (lists/getData as the list page posts it) with the given column.</summary>
        private JToken Rows(string type, string column)
        {
            return JObject.Parse(Json("/lists/getData", new { Type = type, LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = column } },
                Sorts = new { Fields = new[] { new { PropertyName = column, Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 500, PageNumber = 1 } }))["List"];
        }

        private string NewCustomer(params string[] changes)
        {
            string name = Unique("SJ Cust ");
            string page = Open("/customer/Edit/0");
            SiteResponse saved = Submit(page, new[] { "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria" }.Concat(changes).ToArray());
            return Regex.Match(saved.Body ?? "", "^\"/customer/Details/(\\d+)\"$").Groups[1].Value;
        }

        private string NewItem(params string[] changes)
        {
            string add = Open("/item/Add"), name = Unique("SJ Item ");
            SiteResponse edit = site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(add)) + "&Type=" + Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies);
            SiteResponse saved = Submit(edit.Body, new[] { "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "12.5" }.Concat(changes).ToArray());
            return Regex.Match(saved.Body ?? "", "^\"/item/Details/(\\d+)\"$").Groups[1].Value;
        }

        private string NewOrder(string customer, string controller = "salesorder")
        {
            return Saved(Submit(Open("/" + controller + "/AddFromCustomer?custId=" + customer), "CustomerPO", Unique("SJ-"), "LocationRef", "10"), "/" + controller + "/Details/");
        }

        /// <summary>A line added from the document's details page (lineitem/AddItemToDoc, SaveItemToDoc); its id.</summary>
        private string AddLine(string controller, int tranType, string doc, string item, string quantity, string price)
        {
            Open("/" + controller + "/Details/" + doc);
            Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            string line = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Price=" + price, cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", line);
            return (string)JObject.Parse(line)["Id"];
        }

        private void Stock(string item, string quantity)
        {
            AddLine("adjustment", 1, Saved(Submit(Open("/adjustment/Edit/0"), "LocationRef", "10"), "/adjustment/Details/"), item, quantity, "0");
        }

        private string ShipDoc(string order)
        {
            return Saved(site.Get("/shipdoc/createFromSO", "docNo=" + order, cookies), "/shipdoc/Details/");
        }

        private decimal Due(string order)
        {
            return decimal.Parse(Open("/payment/getAmountDue?docNo=" + order + "&tranType=7&pmtId=0&pmtType=660").Trim('"'), CultureInfo.InvariantCulture);
        }

        private string Json(string path, object body)
        {
            string answer = site.Post(path, Newtonsoft.Json.JsonConvert.SerializeObject(body), cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", answer);
            return answer;
        }

        [Fact]
        public void QuoteWithTwoLinesConvertsToAnOrderCarryingThem()
        {
            string quote = NewOrder(NewCustomer(), "quote");
            AddLine("quote", 13, quote, NewItem(), "2", "10");
            AddLine("quote", 13, quote, NewItem(), "6", "1.5");
            string details = Open("/quote/Details/" + quote);
            Assert.Equal(29m, Value(details, "TotalAmount"));
            string order = Saved(site.Post("/quote/ConvertToSalesOrder/" + quote, "__RequestVerificationToken=" + Uri.EscapeDataString(Token(details)), cookies), "/salesorder/details/");
            string page = Open("/salesorder/Details/" + order);
            Assert.Equal(29m, Value(page, "TotalAmount"));
            Assert.Contains("<td>20.0000</td>", page);
            Assert.Contains("<td>9.0000</td>", page);
        }

        [Fact]
        public void ShipDocGetsTwoPackagesAndItsDialogOpens()
        {
            string item = NewItem(), order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, item, "3", "20");
            Stock(item, "5");
            string doc = ShipDoc(order);
            foreach (string weight in new[] { "4.5", "2" })
            {
                Open("/shipdoc/Details/" + doc);
                Assert.Contains("updated", Submit(Open("/package/Edit?docno=" + doc + "&id=0&trantype=4"), "Weight", weight, "TrackingNo", Unique("TRK-")).Body);
            }
            Assert.Equal(2m, Value(Open("/shipdoc/Details/" + doc), "TotalPackages"));
            Assert.Contains("\"PackageNo\":3", Open("/package/g?id=0&docno=" + doc + "&trantype=4"));
        }

        [Fact]
        public void FulfilmentBatchOfTwoApprovedOrdersFilledFromStock()
        {
            string customer = NewCustomer(), item = NewItem(), memo = Unique("SJ batch ");
            Stock(item, "10");
            var orders = new[] { "2", "1" }.Select(quantity =>
            {
                string order = NewOrder(customer);
                AddLine("salesorder", 7, order, item, quantity, "20");
                Saved(Submit(Open("/salesorder/Edit/" + order), "StatusRef", "28"), "/salesorder/Details/");  // Approved
                return order;
            }).ToList();
            Submit(Open("/fulfillmentbatch/Edit/0"), "LocationRef", "10", "PromiseDate", "12/31/2030", "Memo", memo, "CustomersFilters", "[" + customer + "]");
            JToken batch = null;   // the batch's job runs in the background and saves the batch with its orders at its end
            for (int i = 0; i < 60 && (batch == null || Open("/fulfillmentbatch/IsAnyJobRunning") != "false"); i++)
            {
                if (i > 0) System.Threading.Thread.Sleep(500);
                batch = Rows("FulfillmentBatch", "Memo").FirstOrDefault(b => (string)b["Memo"] == memo);
            }
            Open("/fulfillmentbatch/Details/" + batch["Id"]);
            var filled = Rows("FulfillmentSalesOrder", "BatchShipId").Where(o => (int)o["BatchShipId"] == (int)batch["Id"]).Select(o => (int)o["Id"]).ToList();
            Assert.Equal(2, filled.Count);
            Json("/fulfillmentbatch/fillAll", new { list = filled });
            foreach (string order in orders)
                Assert.Matches("<th>Quantity</th>\\s*<th>QuantityFilled</th>[\\s\\S]*<td>(\\d+)[.0]*</td>\\s*<td>\\1[.0]*</td>", Regex.Match(Open("/salesorder/Details/" + order), "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value);  // quantity, filled
        }

        [Fact]
        public void PaymentLowersTheOrdersAmountDue()
        {
            string order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, NewItem(), "3", "20");
            AddLine("salesorder", 7, order, NewItem(), "10", "2.25");
            Assert.Equal(82.5m, Due(order));
            string page = Open("/payment/Edit?doc=" + order + "&tranType=7&PaymentId=0");
            // the order's link applied with the amount entered, as the page's script does on submit
            var links = JArray.Parse(Fields(page)["sopmtLinks"]);
            links[0]["AppliedAmount"] = -30m;
            Assert.Contains("updated", Submit(page, "TenderType", "CashCheck", "Amount", "30", "RecordType", "660", "TranType", "7", "sopmtLinks", links.ToString()).Body);
            Assert.Equal(52.5m, Due(order));
        }

        [Fact]
        public void DiscountAndSalesTaxGiveTheOrdersTotal()
        {
            string account = Unique("SJ Income "), discount = Unique("SJ Ten ");
            Submit(Open("/profile/e/Account"), "Name", account, "FullName", account, "AccountType", "Income");
            string accountId = (string)Rows("Account", "Name").First(a => (string)a["Name"] == account)["Id"];
            Submit(Open("/profile/e/Discount"), "Name", discount, "FullName", discount, "Rate", "10", "IncomeAccountRef", accountId);
            string discountId = (string)Rows("Discount", "Name").First(d => (string)d["Name"] == discount)["Id"];
            string order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, NewItem("SalesTaxCodeRef", "1"), "2", "50");  // the seeded taxable code
            Open("/salesorder/Details/" + order);
            Assert.Equal("1", site.Post("/salesorder/UpdateDiscount", "TranType=7&DocNo=" + order + "&DiscountRef=" + discountId + "&DiscountRate=10&DiscountAmount=0&byAmount=false&DiscountSalesTaxCodeRef=", cookies).Body.Trim());
            Assert.Equal("1", site.Post("/salesorder/UpdateItemSalesTax", "TranType=7&DocNo=" + order + "&ItemSalesTaxRef=1", cookies).Body.Trim());  // State Tax 6.25%
            Assert.Equal(6.25m, Value(Open("/salesorder/Details/" + order), "TaxAmount"));
            Assert.Equal(96.25m, (decimal)Rows("SalesOrder", "TotalAmount").First(o => (string)o["DocNo"] == order)["TotalAmount"]);  // 100 - 10 + 6.25, as saved
        }

        [Fact]
        public void OrderAndQuoteClonedWithTheirLines()
        {
            string customer = NewCustomer();
            foreach (var kind in new[] { new { Controller = "salesorder", Tran = 7 }, new { Controller = "quote", Tran = 13 } })
            {
                string doc = NewOrder(customer, kind.Controller);
                AddLine(kind.Controller, kind.Tran, doc, NewItem(), "2", "10");
                AddLine(kind.Controller, kind.Tran, doc, NewItem(), "1", "5");
                string clone = Saved(Submit(Open("/" + kind.Controller + "/clone/" + doc), "CustomerPO", Unique("SJ-CL-")), "/" + kind.Controller + "/Details/");
                Assert.NotEqual(doc, clone);
                Assert.Equal(25m, Value(Open("/" + kind.Controller + "/Details/" + clone), "TotalAmount"));
            }
        }

        [Fact]
        public void BatchStatusChangeApplies()
        {
            string order = NewOrder(NewCustomer());
            AddLine("salesorder", 7, order, NewItem(), "1", "20");
            Open("/salesorder/Details/" + order);
            Json("/lists/performBatchAction", new { ncid = int.Parse(order), recordType = 7, keyValues = new { StatusRef = "28" }, batchAction = 1 });
            Assert.Contains("StatusRef Approved", Text(Open("/salesorder/Details/" + order)));
        }

        [Fact]
        public void PromiseDateGivenTwiceIsRefused()
        {
            string order = NewOrder(NewCustomer());
            string line = AddLine("salesorder", 7, order, NewItem(), "3", "20");
            Open("/salesorder/Details/" + order);
            string page = Open("/orderlineitemdate/EditPromiseDate?nameId=" + line + "&id=0&tranType=1000");
            Assert.Matches("^[0-9.]+$", (string)JObject.Parse(Submit(page, "PromiseDate", "12/20/2030", "Quantity", "1", "TranType", "7").Body)["Message"]);  // the line's quantity
            Assert.Contains(FenneNix.Resources.ValidationErrors.DuplicatePromiseDate, Submit(page, "PromiseDate", "12/20/2030", "Quantity", "1", "TranType", "7").Body);
        }

        [Fact]
        public void ReturnRefundedAndItsCreditAppliedToAnotherOrder()
        {
            string customer = NewCustomer("TermRef", "2"), item = NewItem();  // Paid in Advance: the documents carry their money
            string order = NewOrder(customer);
            AddLine("salesorder", 7, order, item, "3", "20");
            Stock(item, "5");
            string ret = Saved(site.Get("/shipdoc/returnFromSD", "id=" + ShipDoc(order), cookies), "/customerreturn/Details/");
            string other = NewOrder(customer);
            AddLine("salesorder", 7, other, item, "2", "20");
            Open("/payment/ChildList?docNo=" + other + "&tranType=7");  // the order's payments, as its details page lists them
            Assert.Contains("updated", Submit(Open("/payment/applyExistingPayments?docno=" + other + "&trantype=7")).Body);  // the return's credit
            Assert.Equal(0m, Due(other));
            string page = Open("/payment/Edit?doc=" + ret + "&tranType=10&PaymentId=0&pmtType=661");
            var links = JArray.Parse(Fields(page)["sopmtLinks"]);
            links[0]["AppliedToDoc"] = 5m;  // as the page's script applies the amount entered
            Assert.Contains("updated", Submit(page, "TenderType", "CashCheck", "Amount", "5", "RecordType", "670", "TranType", "10", "sopmtLinks", links.ToString()).Body);
            Assert.Equal(5m, Value(Open("/customerreturn/Details/" + ret), "RefundAmount"));
        }
    }
}
