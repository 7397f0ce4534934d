using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using RecordType = FenneNix.RecordTypeEnum;

namespace Tests.Web
{
    /// <summary>The sales side as a signed-in user works it: each record made through its edit form (the fields the page
    /// shows, posted back as a browser does, some filled in), then its details and edit pages opened again without an
    /// error notice, and its list (lists/getData) showing it.</summary>
    [Collection("site")]
    public class SalesRecordPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SalesRecordPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Unique(string prefix)
        {
            return prefix + (prefix.EndsWith("-") ? "" : " ") + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>The id in the details address a record's edit action answers with (JSON), else what it answered.</summary>
        private static string SavedId(SiteResponse saved, string controller)
        {
            string id = Regex.Match(saved.Body ?? "", "^\"/" + controller + "/Details/(\\d+)\"$").Groups[1].Value;
            Assert.True(saved.Status == 200 && id != "", saved.Status + " " + saved.Body);
            return id;
        }

        private static string Token(string page)
        {
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>The page after its redirects; fails on a server error or an error notice.</summary>
        private string Open(string path)
        {
            string[] asked = path.Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 3 && page.Status == 302 && page.Location != null; i++)
            {
                string[] to = page.Location.Split('?');
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("class=\"notification notification-error") && !body.Contains("An error occurred while processing your request"),
                path + ": " + page.Status + " " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim());
            return body;
        }

        /// <summary>Opens the edit page, posts its form back as a browser does (text and hidden fields, checked boxes,
        /// selected options) with the given fields changed, and gives the answer.</summary>
        private SiteResponse Save(string editPath, params string[] changes)
        {
            return Submit(editPath, Open(editPath), changes);
        }

        private SiteResponse Submit(string editPath, string page, params string[] changes)
        {
            Match form = Regex.Match(page, "<form action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, editPath + ": no form");
            var fields = new List<string>();
            foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\"|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\""
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"true\" checked=\"checked\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                // a select posts its selected option, else its first
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                string name = f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value + f.Groups[6].Value;
                fields.Add(name + "=" + Uri.EscapeDataString(f.Groups[5].Success ? "true" : WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value)));
            }
            for (int i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(p => p.StartsWith(changes[i] + "="));
                fields.Add(changes[i] + "=" + Uri.EscapeDataString(changes[i + 1]));
            }
            return site.Post(form.Groups[1].Value, string.Join("&", fields), cookies);
        }

        private string Rows(string type, string column)
        {
            return site.Post("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=" + column
                + "&Sorts.Fields[0].PropertyName=" + column + "&Pagings.PageNumber=1&Pagings.RecordsPerPage=1000", cookies).Body ?? "";
        }

        /// <summary>Where a document's edit form sent the browser: the details page it redirects to, else what it showed.</summary>
        private string Saved(SiteResponse saved, string details)
        {
            bool notice = saved.Status == 302 && saved.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase);
            Assert.True(saved.Status == 302 && saved.Location.StartsWith(details, StringComparison.OrdinalIgnoreCase), saved.Status + " " + saved.Location + " "
                + Regex.Replace(Regex.Match(notice ? Notice(saved) : saved.Body ?? "", "<(?:body|div)[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim());
            return saved.Location.Substring(details.Length);
        }

        private string NewCustomer(string name)
        {
            return SavedId(Save("/customer/Edit/0", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria"), "customer");
        }

        private string NewSalesOrder(string customer, string po)
        {
            return Saved(Save("/salesorder/AddFromCustomer?custId=" + customer, "CustomerPO", po, "LocationRef", "10"), "/salesorder/Details/");
        }

        /// <summary>An item of the group Parts, as item/Add and its edit form make it.</summary>
        private string NewItem(string name)
        {
            SiteResponse edit = site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(Open("/item/Add"))) + "&Type="
                + Regex.Match(Open("/item/Add"), "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies);
            // Type: the item type itemController.Edit reads (posted by the item form)
            return SavedId(Submit("/item/Edit", edit.Body, "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "12.5"), "item");
        }

        /// <summary>A line of the item added to a document as its details page does (lineitem/AddItemToDoc, then SaveItemToDoc).</summary>
        private string AddLine(string controller, RecordType type, string docNo, string item, string quantity)
        {
            Open("/" + controller + "/Details/" + docNo);
            string tran = ((int)type).ToString();
            string added = site.Get("/lineitem/AddItemToDoc", "id=" + item + "&docNo=" + docNo + "&tranType=" + tran + "&parentId=0", cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", added);
            string line = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + docNo + "&TranType=" + tran + "&Id=" + item + "&Quantity=" + quantity + "&Price=12.5", cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", line);
            return (string)Newtonsoft.Json.Linq.JObject.Parse(line)["Id"];  // the line's own Id, not a reference's
        }

        /// <summary>Stock of the item at hand: an inventory adjustment of the main warehouse.</summary>
        private void Stock(string item, string quantity)
        {
            string adjustment = Saved(Save("/adjustment/Edit/0", "LocationRef", "10"), "/adjustment/Details/");
            AddLine("adjustment", RecordType.Adjustment, adjustment, item, quantity);
        }

        /// <summary>The notice a redirect leads to.</summary>
        private string Notice(SiteResponse redirect)
        {
            Assert.True(redirect.Status == 302 && redirect.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), redirect.Status + " " + redirect.Location);
            string[] to = redirect.Location.Split('?');
            return site.Get(to[0], to.Length > 1 ? to[1] : "", cookies).Body;
        }

        [Fact]
        public void CustomerSavedAndReopened()
        {
            string name = Unique("Acme");
            string id = NewCustomer(name);
            Assert.Contains(name, Open("/customer/Details/" + id));
            Assert.Contains(name, Open("/customer/Edit/" + id));
            Assert.Contains(name, Rows("Customer", "FullName"));
        }

        [Fact]
        public void LeadAndContactOfACustomerSavedAndReopened()
        {
            string name = Unique("Lead");
            string lead = SavedId(Save("/lead/Edit/0", "FullName", name, "Name", name, "CompanyName", name), "lead");
            Assert.Contains(name, Open("/lead/Details/" + lead));
            Assert.Contains(name, Open("/lead/Edit/" + lead));
            Assert.Contains(name, Rows("Lead", "FullName"));
            Assert.DoesNotContain(name, Rows("Customer", "FullName"));
            SiteResponse won = site.Post("/lead/ConvertToCustomer/" + lead, "__RequestVerificationToken=" + Uri.EscapeDataString(Token(Open("/lead/Edit/" + lead))), cookies);
            Assert.Contains(name, Open("/customer/Details/" + SavedId(won, "customer")));
            Assert.Contains(name, Rows("Customer", "FullName"));

            string customer = NewCustomer(Unique("Acme"));
            string contact = Unique("Ann");
            SiteResponse saved = Submit("/contact/childEdit", Open("/contact/childEdit?nameId=" + customer + "&id=0"), "Name", contact, "FirstName", "Ann");
            string id = Regex.Match(saved.Body ?? "", "\"NewId\":(\\d+)").Groups[1].Value;   // contact/s: the saved notice and the new id
            Assert.True(id.Length > 0 && id != "0", saved.Status + " " + saved.Body);
            Assert.Contains(contact, Open("/contact/Details/" + id));
            Assert.Contains(contact, Open("/contact/Edit/" + id));
            Assert.Contains(contact, Rows("Contact", "Name"));
        }

        [Fact]
        public void SalesOrderFromACustomerSavedAndReopened()
        {
            string customer = NewCustomer(Unique("Acme"));
            string po = Unique("PO-");
            string so = NewSalesOrder(customer, po);
            string item = Unique("Widget");
            string line = AddLine("salesorder", RecordType.SalesOrder, so, NewItem(item), "3");
            // its quantity changed in the grid (lineitem/editRow): 5 at 12.50
            Assert.Equal(line, site.Post("/lineitem/editRow", "RecordType=7&doctran=" + so + "-7&Id=" + line + "&Quantity=5&Price=12.5", cookies).Body);
            Assert.Contains("<td>62.5000</td>", Open("/salesorder/Details/" + so));
            Assert.Contains(item, Open("/salesorder/Details/" + so));
            Assert.Contains(po, Open("/salesorder/Details/" + so));
            Assert.Contains(po, Open("/salesorder/Edit/" + so));
            Assert.Contains(po, Rows("SalesOrder", "CustomerPO"));
        }

        [Fact]
        public void QuoteFromACustomerSavedAndReopened()
        {
            string customer = NewCustomer(Unique("Acme"));
            string po = Unique("Q-");
            string quote = Saved(Save("/quote/AddFromCustomer?custId=" + customer, "CustomerPO", po), "/quote/Details/");
            Assert.Contains(po, Open("/quote/Details/" + quote));
            Assert.Contains(po, Open("/quote/Edit/" + quote));
            Assert.Contains(po, Rows("Quote", "CustomerPO"));
            // converted to a sales order from its details page
            string token = Token(Open("/quote/Details/" + quote));
            string so = Saved(site.Post("/quote/ConvertToSalesOrder/" + quote, "__RequestVerificationToken=" + Uri.EscapeDataString(token), cookies), "/salesorder/details/");
            Assert.Contains(po, Open("/salesorder/Details/" + so));
        }

        [Fact]
        public void ShipDocFromASalesOrderSavedAndReopened()
        {
            string customer = NewCustomer(Unique("Acme"));
            string so = NewSalesOrder(customer, Unique("PO-"));
            string item = Unique("Widget"), id = NewItem(item);
            AddLine("salesorder", RecordType.SalesOrder, so, id, "3");
            // nothing at hand to fill the order: the ship doc made is deleted again and the program says so
            Assert.Contains(FenneNix.Resources.ValidationErrors.SDCreateFromSONothing, Notice(site.Get("/shipdoc/createFromSO", "docNo=" + so, cookies)));
            Stock(id, "10");
            string sd = Saved(site.Get("/shipdoc/createFromSO", "docNo=" + so, cookies), "/shipdoc/Details/");
            Assert.Equal(1, Regex.Matches(Open("/shipdoc/Details/" + sd), ">" + item + "<").Count); // its one line, none left by the first try
            string note = Unique("Dock");
            Assert.Equal(sd, Saved(Save("/shipdoc/Edit/" + sd, "InternalNotes", note), "/shipdoc/Details/"));
            Assert.Contains(note, Open("/shipdoc/Edit/" + sd));
            Assert.Contains(note, Open("/shipdoc/Details/" + sd));
            Assert.Contains("\"DocNo\":" + sd, Rows("ShipDoc", "DocNo"));
            // returned from its details page (which holds the ship doc with its lines for the next action)
            string cr = Saved(site.Get("/shipdoc/returnFromSD", "id=" + sd, cookies), "/customerreturn/Details/");
            Assert.Contains(item, Open("/customerreturn/Details/" + cr));
        }

        [Fact]
        public void CustomerReturnSavedAndReopened()
        {
            string customer = NewCustomer(Unique("Acme"));
            string note = Unique("Back");
            SiteResponse edit = site.Post("/customerreturn/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(Open("/customerreturn/Add"))) + "&docNo=0&CustomerRef=" + customer, cookies);
            string cr = Saved(Submit("/customerreturn/Add", edit.Body, "InternalNotes", note, "LocationRef", "10"), "/customerreturn/Details/");
            string item = Unique("Widget");
            AddLine("customerreturn", RecordType.CustomerReturn, cr, NewItem(item), "1");
            Assert.Contains(item, Open("/customerreturn/Details/" + cr));
            Assert.Contains(note, Open("/customerreturn/Details/" + cr));
            Assert.Contains(note, Open("/customerreturn/Edit/" + cr));
            Assert.Contains("\"DocNo\":" + cr, Rows("CustomerReturn", "DocNo"));
        }
    }
}
