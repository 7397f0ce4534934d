using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>Pages read as this program: the menu's captions (AppMenuLabels by the seed's menu ids), fields labelled
    /// by their captions and composites shown by their members, a document's lines by their list's columns, the sales order list's
    /// columns, and a reference without a lookup list picked by name through lists/autocompleteLookup.</summary>
    [Collection("site")]
    public class ReadablePagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ReadablePagesTests(SiteFixture site)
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

        /// <summary>The page's first form (or the one posting to the action named) as a browser posts it, with the given fields set.</summary>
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
                int at = fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i], set[i + 1]);
                if (at < 0) fields.Add(field); else fields[at] = field;
            }
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewCustomer(string name)
        {
            return NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "CreditLimit", "500", "ItemSalesTaxRef", "",
                "PrimaryContact.FirstName", "Ann", "PrimaryContact.LastName", "Lee", "BillAddress.Addr1", "1 Main St", "BillAddress.City", "Peoria",
                "BillAddress.State", "IL", "BillAddress.Zip", "61602").Body, "/customer/Details/");
        }

        private int NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name, "FullName", name, "Price", "12.5", "SalesTaxCodeRef", "").Body, "/item/Details/");
        }

        /// <summary>A line added through the details page's Add line form; the page after.</summary>
        private string AddLine(string controller, int doc, int item, string quantity, string amount)
        {
            string page = Open("/" + controller + "/Details/" + doc);
            string price = Regex.Match(Regex.Match(page, "<form action=\"/lineitem/SaveItemToDoc\"[\\s\\S]*?</form>").Value, "name=\"(Price|Cost)\"").Groups[1].Value;
            Assert.Contains("\"Id\":", Submit(page, "/lineitem/SaveItemToDoc", "Id", item.ToString(), "Quantity", quantity, price, amount).Body);
            return Open("/" + controller + "/Details/" + doc);
        }

        /// <summary>A reference picked by name as _RefPicker's script does: lists/autocompleteLookup of the picker's record type
        /// answers the records holding what is typed; the one of that name gives the Id posted.</summary>
        private string Pick(string page, string key, string name)
        {
            Match picker = Regex.Match(page, "class=\"ref-picker\" data-for=\"" + key + "\" data-record-type=\"(\\d+)\"");
            Assert.True(picker.Success, key + " has no picker in " + page);
            string answer = Get("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + picker.Groups[1].Value + "&searchTerm=" + Uri.EscapeDataString(name)).Body;
            Match picked = Regex.Match(answer, "\\{\"value\":\"(\\d+)\",\"label\":\"" + Regex.Escape(name) + "\"\\}");
            Assert.True(picked.Success, name + " not offered: " + answer);
            return picked.Groups[1].Value;
        }

        [Fact]
        public void MenuAndTitlesReadTheSeedsCaptions()
        {
            string home = Open("/apphome");
            string menu = Regex.Match(home, "<div id=\"mainmenu\">[\\s\\S]*?</div>").Value;
            string entries = menu.Substring(menu.IndexOf("<ul>") + 4);
            while (Regex.IsMatch(entries, "<ul>((?!<ul>)[\\s\\S])*?</ul>")) entries = Regex.Replace(entries, "<ul>((?!<ul>)[\\s\\S])*?</ul>", "");  // the entries' own lists
            var top = Regex.Matches(entries, "<a[^>]*>([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(new[] { "Home", "Sales", "Purchasing", "Production", "Warehouse", "Reports", "Admin", "Profile" }, top);
            foreach (string entry in new[] { "title=\"Customer\">Customer<", ">Salesorder<", ">Purchaseorder<", ">Item<" }) Assert.Contains(entry, menu);
            Assert.DoesNotContain("Loan", home);
            Assert.Contains("<title>Home - ELVODEX</title>", home);
            string customer = Open("/customer/Details/" + NewCustomer("RP Cust " + tag));
            Assert.Matches("<div id=\"breadcrumb\">[\\s\\S]*?>Sales</a>[\\s\\S]*?Customer Detail", customer);
            Assert.Matches("<title>Salesorder - ELVODEX</title>[\\s\\S]*<div id=\"breadcrumb\">[\\s\\S]*?>Sales</a>[\\s\\S]*?Salesorder", Open("/lists/fl/SalesOrder"));  // a list page
        }

        [Fact]
        public void CustomerDetailsLabelFieldsAndShowTheBillAddressAsItsLines()
        {
            string page = Open("/customer/Details/" + NewCustomer("RP Cust " + tag));
            Assert.Matches("<tr><th data-property=\"CreditLimit\">Credit limit</th><td>500", page);
            Assert.Contains("<tr><th data-property=\"PrimaryContact\">Primary contact</th><td>Ann Lee</td>", page);
            Assert.Contains("<tr><th data-property=\"BillAddress\">Bill address</th><td>1 Main St<br />Peoria, IL 61602</td>", page);
            Assert.DoesNotContain("FenneNix.", page);
            Assert.Contains("<label for=\"CreditLimit\">Credit limit</label>", Open("/customer/Edit/" + NewId(page, "/customer/Edit/")));
        }

        [Fact]
        public void PurchaseOrderLinesShowTheirListsColumns()
        {
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "RP Vendor " + tag).Body, "/vendor/Details/");
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            string lines = Regex.Match(AddLine("purchaseorder", po, NewItem("RP Bolt " + tag), "10", "2.5"), "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
            Assert.Equal(new[] { "Item ref", "Description", "Quantity", "Quantity filled", "Uom ref", "Cost", "Cost ext" }, Regex.Matches(lines, "<th data-property=\"[^\"]*\">([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Matches("<td>RP Bolt " + tag + "</td>\\s*<td></td>\\s*<td>10[.0]*</td>\\s*<td>0[.0]*</td>\\s*<td>[^<]*</td>\\s*<td>2.50*</td>\\s*<td>25.0*</td>", lines);
        }

        [Fact]
        public void SalesOrderListShowsNumberCustomerDateStatusAndTotal()
        {
            string name = "RP Cust " + tag;
            int order = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + NewCustomer(name)), "", "LocationRef", "10").Location, "/salesorder/Details/");
            AddLine("salesorder", order, NewItem("RP Gear " + tag), "2", "20");
            string list = Open(Regex.Match(Open("/apphome"), "href=\"/*(salesorder)\"[^>]*>Salesorder</a>").Groups[1].Value.Insert(0, "/"));
            Assert.Contains("<th data-property=\"CustomerRef.Name\">Customer ref</th>", list);
            string row = Regex.Matches(list, "<tr class=\"list-row\"[\\s\\S]*?</tr>").Cast<Match>().Select(m => m.Value).First(r => r.Contains(">" + order + "<"));
            Assert.True(Regex.IsMatch(row, ">" + order + "</a></td>\\s*<td><a [^>]*>" + name + "</a></td>\\s*<td>\\d+/\\d+/\\d+</td>\\s*<td>[A-Za-z ]+</td>\\s*<td>[1-9][0-9]*\\.[0-9]+</td>"), row);  // number, customer, date, status, total
        }

        [Fact]
        public void AnItemsVendorAndAReceiversVendorArePickedByName()
        {
            string name = "RP Vendor " + tag;
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", name).Body, "/vendor/Details/");
            int item = NewItem("RP Nut " + tag);
            string itemPage = Open("/item/Details/" + item);
            string editor = Open(Regex.Match(itemPage, "<a href=\"(/itemvendor/Edit[^\"]*)\">Add vendor</a>").Groups[1].Value);
            string picked = Pick(editor, "VendorRef", name);
            Assert.Equal(vendor.ToString(), picked);
            Assert.Contains("\"NewId\":", Submit(editor, "", "VendorRef", picked, "VendorPartNo", "RP-" + tag, "Cost", "1.15").Body);
            Assert.Contains("RP-" + tag, Open(Regex.Match(Open("/item/Details/" + item), "href=\"(/itemvendor/ChildList[^\"]*)\"").Groups[1].Value));
            Assert.Equal(vendor.ToString(), Pick(Open("/receiver/Add"), "VendorRef", name));
        }
    }
}
