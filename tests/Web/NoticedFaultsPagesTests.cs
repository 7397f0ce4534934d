using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Faults noticed along other jobs, each worked as a user reaches it from the pages: a discount deleted from
    /// its list, an order line deleted, an order's discount and tax on its details page, the vendor list, an item's vendors,
    /// the company on a printed form and a style's group.</summary>
    [Collection("site")]
    public class NoticedFaultsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public NoticedFaultsPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 6); }

        private SiteResponse Get(string path)
        {
            string[] asked = path.Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>The page after its redirects; fails on a server error or an error notice.</summary>
        private string Open(string path)
        {
            SiteResponse page = Get(path);
            for (int i = 0; i < 3 && page.Status == 302 && page.Location != null; i++) page = Get(page.Location);
            Assert.True(page.Status == 200 && !(page.Body ?? "").Contains("notification-error") && !(page.Body ?? "").Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + page.Body);
            return System.Text.RegularExpressions.Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

        /// <summary>The page's first form posted as a browser does (text and hidden fields, checked boxes, selected options), with the given fields changed.</summary>
        private SiteResponse Submit(string page, params string[] changes)
        {
            Match form = Regex.Match(page, "<form action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, "no form: " + page);
            var fields = new System.Collections.Generic.Dictionary<string, string>();
            foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\"|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\""
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"true\" checked=\"checked\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                fields[f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value + f.Groups[6].Value] =
                    f.Groups[5].Success ? "true" : WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value);
            }
            for (int i = 0; i < changes.Length; i += 2) fields[changes[i]] = changes[i + 1];
            return site.Post(WebUtility.HtmlDecode(form.Groups[1].Value), string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Text(string page)
        {
            return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<script[\\s\\S]*?</script>", ""), "<[^>]*>", " ")), "\\s+", " ");
        }

        /// <summary>A list's rows (lists/getData as the list page posts it) with the given column.</summary>
        private JArray Rows(string type, string column)
        {
            string body = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = type, LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = column } },
                Sorts = new { Fields = new[] { new { PropertyName = column, Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 500, PageNumber = 1 } }), cookies).Body;
            return (JArray)JObject.Parse(body)["List"];
        }

        private string NewItem(params string[] changes)
        {
            string add = Open("/item/Add"), name = Unique("NF Item ");
            SiteResponse edit = site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Regex.Match(add, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value)
                + "&Type=" + Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies);
            SiteResponse saved = Submit(edit.Body, new[] { "Type", "10", "Name", name, "FullName", name, "Price", "12.5" }.Concat(changes).ToArray());
            return Regex.Match(saved.Body ?? "", "^\"/item/Details/(\\d+)\"$").Groups[1].Value;
        }

        private string NewOrder()
        {
            string name = Unique("NF Cust ");
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body ?? "",
                "^\"/customer/Details/(\\d+)\"$").Groups[1].Value;
            SiteResponse saved = Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "CustomerPO", Unique("NF-"), "LocationRef", "10");
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/salesorder/Details/"), saved.Status + " " + saved.Body);
            return saved.Location.Substring("/salesorder/Details/".Length);
        }

        private string AddLine(string order, string item, string quantity, string price)
        {
            Open("/salesorder/Details/" + order);
            Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + order + "&tranType=7&parentId=0");
            return (string)JObject.Parse(site.Post("/lineitem/SaveItemToDoc", "DocNo=" + order + "&TranType=7&Id=" + item + "&Quantity=" + quantity + "&Price=" + price, cookies).Body)["Id"];
        }

        private decimal Saved(string order, string column)
        {
            return (decimal)Rows("SalesOrder", column).First(o => (string)o["DocNo"] == order)[column];
        }

        /// <summary>A setup record through its profile editor; its id read back from its list.</summary>
        private string Profile(string type, params string[] changes)
        {
            string name = Unique("NF " + type + " ");
            Submit(Open("/profile/e/" + type), new[] { "Name", name, "FullName", name }.Concat(changes).ToArray());
            return (string)Rows(type, "Name").First(r => (string)r["Name"] == name)["Id"];
        }

        [Fact]
        public void DiscountDeletedFromItsList()
        {
            string discount = Profile("Discount", "Rate", "10", "IncomeAccountRef", Profile("Account", "AccountType", "Income"));
            string answer = Get("/lists/deleteRecord?type=270&id=" + discount + "&Paging.PageNumber=1&Paging.RecordsPerPage=50&Paging.TotalRecords=1").Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", answer);
            Assert.DoesNotContain(Rows("Discount", "Name"), r => (string)r["Id"] == discount);
        }

        [Fact]
        public void DeletedOrderLineLeavesTheOtherLineItsQuantity()
        {
            string order = NewOrder();
            string first = AddLine(order, NewItem(), "3", "20");
            AddLine(order, NewItem(), "2", "5");
            Assert.DoesNotContain("\"Title\":\"Error\"", Get("/lineitem/DeleteLine?docNo=" + order + "&tranType=7&lineId=" + first + "&lineType=RegularSalesOrderLineItem&PageNumber=1&RecordsPerPage=50&TotalRecords=2").Body);
            Assert.Equal(10m, Saved(order, "TotalAmount"));  // the other line's 2 x 5 (the deleted line's splits went with it)
            Assert.Contains("10.0000", Regex.Match(Text(Open("/salesorder/Details/" + order)), "TotalAmount [0-9.]+").Value);
        }

        [Fact]
        public void OrdersDetailsPageShowsItsSavedTotalWithDiscountAndTax()
        {
            string discount = Profile("Discount", "Rate", "10", "IncomeAccountRef", Profile("Account", "AccountType", "Income"));
            string order = NewOrder();
            AddLine(order, NewItem("SalesTaxCodeRef", "1"), "2", "50");
            Open("/salesorder/Details/" + order);
            site.Post("/salesorder/UpdateDiscount", "TranType=7&DocNo=" + order + "&DiscountRef=" + discount + "&DiscountRate=10&DiscountAmount=0&byAmount=false&DiscountSalesTaxCodeRef=", cookies);
            site.Post("/salesorder/UpdateItemSalesTax", "TranType=7&DocNo=" + order + "&ItemSalesTaxRef=1", cookies);
            string total = Regex.Match(Text(Open("/salesorder/Details/" + order)), "TotalAmount ([0-9.]+)").Groups[1].Value;
            Assert.Equal(96.25m, decimal.Parse(total, CultureInfo.InvariantCulture));  // 100 - 10 + 6.25, as saved
            Assert.Equal(96.25m, Saved(order, "TotalAmount"));
        }

        [Fact]
        public void VendorListOpensFromThePurchasingPage()
        {
            string vendor = Unique("NF Vendor ");
            Submit(Open("/vendor/Edit/0"), "Name", vendor);
            Assert.Contains("href=\"/vendor\"", Open("/purchasing"));
            Assert.Contains(vendor, Open("/vendor"));
        }

        [Fact]
        public void ItemsVendorsTabListsOnlyTheItemsVendors()
        {
            SiteResponse saved = Submit(Open("/vendor/Edit/0"), "Name", Unique("NF Vendor "));
            string vendor = Regex.Match(saved.Body ?? "", "/vendor/Details/(\\d+)").Groups[1].Value;
            string bolt = NewItem(), nut = NewItem(), boltNo = Unique("VP-B"), nutNo = Unique("VP-N");
            Submit(Open("/itemvendor/Edit?parentType=101&nameId=" + bolt + "&id=0"), "VendorRef", vendor, "VendorPartNo", boltNo, "Cost", "1.15");
            Submit(Open("/itemvendor/Edit?parentType=101&nameId=" + nut + "&id=0"), "VendorRef", vendor, "VendorPartNo", nutNo, "Cost", "0.12");
            string tab = WebUtility.HtmlDecode(Regex.Match(Open("/item/Details/" + bolt), "href=\"(/itemvendor/ChildList[^\"]*)\"").Groups[1].Value);
            string list = Open(tab);
            Assert.Contains(boltNo, list);
            Assert.DoesNotContain(nutNo, list);
            Assert.Contains(nutNo, Open("/itemvendor/ChildList?nameId=" + vendor));  // the vendor's items: both
        }

        [Fact]
        public void PrintedOrderShowsTheCompanysName()
        {
            string order = NewOrder();
            string preview = WebUtility.HtmlDecode(Regex.Match(Open("/salesorder/Details/" + order), "href=\"(/TemplateProcessor\\?[^\"]*)\"").Groups[1].Value);
            Assert.Contains("<h1>ELVODEX Sample Company</h1>", Open(preview));
        }

        [Fact]
        public void StyleEditorOffersThePartsGroup()
        {
            Assert.Matches("<select name=\"Data.ItemGroupRef.Id\"[^>]*>\\s*<option value=\"2\">Parts</option>", Open("/style/Add"));
        }
    }
}
