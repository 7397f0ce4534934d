using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Stubs.Services;
using Xunit;

namespace Tests.Web
{
    /// <summary>A record's details page as a user follows it: its related lists (the layout's tabs, each its controller's
    /// ChildList for the record), the actions started from it (a ship doc, a payment of an order), its printing through a
    /// form template (TemplateProcessor's PDF) and an item's label, previewed and printed to a PrintNode printer.</summary>
    [Collection("site")]
    public class DetailsLinksPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public DetailsLinksPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Token(string page)
        {
            return Regex.Match(page ?? "", "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>The page after its redirects (and the details address an editor's save answers with); fails on a notice,
        /// the error page or another status.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : (page.Body ?? "").StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !path.StartsWith("/notification") && !body.Contains("notification-error") && !body.StartsWith("{\"Title\""),
                path + ": " + page.Status + " " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim());
            return body;
        }

        /// <summary>The address of a page's link (by its id, class or text).</summary>
        private static string Link(string page, string which)
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"[^>]*(?:id=\"" + which + "\"|class=\"" + which + "\")|<a href=\"([^\"]*)\">" + which + "<");
            Assert.True(link.Success, "no link " + which);
            return WebUtility.HtmlDecode(link.Groups[1].Value + link.Groups[2].Value);
        }

        /// <summary>Posts a page's form (by its action) with its fields as rendered, some changed.</summary>
        private SiteResponse Submit(string page, string action, params string[] changes)
        {
            Match form = Regex.Match(page, "<form [^>]*action=\"" + Regex.Escape(action) + "\"[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, "no form " + action);
            var fields = new List<string>();
            foreach (Match f in Regex.Matches(form.Groups[1].Value, "<input (?:type=\"(?:text|hidden)\" )?name=\"([^\"]+)\" (?:type=\"hidden\" )?(?:id=\"[^\"]*\" )?value=\"([^\"]*)\""
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"true\" checked=\"checked\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                // a select posts its selected option, else its first
                Match option = Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\" selected");
                if (!option.Success) option = Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\"");
                fields.Add(f.Groups[1].Value + f.Groups[3].Value + f.Groups[4].Value + "=" + WebUtility.UrlEncode(f.Groups[3].Success ? "true" : WebUtility.HtmlDecode(f.Groups[2].Value + option.Groups[1].Value)));
            }
            for (int i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(p => p.StartsWith(changes[i] + "="));
                fields.Add(changes[i] + "=" + WebUtility.UrlEncode(changes[i + 1]));
            }
            return site.Post(WebUtility.HtmlDecode(action), string.Join("&", fields), cookies);
        }

        private string Saved(SiteResponse saved, string controller)
        {
            string to = saved.Status == 302 ? saved.Location : (saved.Body ?? "").Trim('"');
            Match id = Regex.Match(to ?? "", "^/" + controller + "/Details/(\\d+)$", RegexOptions.IgnoreCase);
            Assert.True(id.Success, saved.Status + " " + to + " " + saved.Body);
            return id.Groups[1].Value;
        }

        private string NewCustomer(string name)
        {
            return Saved(Submit(Open("/customer/Edit/0"), "/customer/Edit/0", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria"), "customer");
        }

        private string NewItem(string name)
        {
            string add = Open("/item/Add");
            SiteResponse edit = site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(add)) + "&Type=" + Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies);
            return Saved(Submit(edit.Body, "/item/Edit", "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "12.5"), "item");
        }

        /// <summary>A line of the item added to a document as its details page does (lineitem/AddItemToDoc, SaveItemToDoc).</summary>
        private void AddLine(string controller, FenneNix.RecordTypeEnum type, string docNo, string item, string quantity)
        {
            Open("/" + controller + "/Details/" + docNo);
            string tran = ((int)type).ToString();
            Assert.DoesNotContain("\"Title\":\"Error\"", site.Get("/lineitem/AddItemToDoc", "id=" + item + "&docNo=" + docNo + "&tranType=" + tran + "&parentId=0", cookies).Body);
            Assert.DoesNotContain("\"Title\":\"Error\"", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + docNo + "&TranType=" + tran + "&Id=" + item + "&Quantity=" + quantity + "&Price=12.5", cookies).Body);
        }

        /// <summary>An order of a new customer, its lines each a new item (quantity given), all items in stock.</summary>
        private string Order(string customer, params string[] lines)
        {
            string adjustment = Saved(Submit(Open("/adjustment/Edit/0"), "/adjustment/Edit/0", "LocationRef", "10"), "adjustment");
            string so = Saved(Submit(Open("/salesorder/AddFromCustomer?custId=" + NewCustomer(customer)), "/salesorder/Edit", "CustomerPO", Unique("PO"), "LocationRef", "10"), "salesorder");
            for (int i = 0; i < lines.Length; i += 2)
            {
                string item = NewItem(lines[i]);
                AddLine("adjustment", FenneNix.RecordTypeEnum.Adjustment, adjustment, item, "10");
                AddLine("salesorder", FenneNix.RecordTypeEnum.SalesOrder, so, item, lines[i + 1]);
            }
            return so;
        }

        [Fact]
        public void CustomersContactsAndAddressesOpenFromItsPage()
        {
            string customer = NewCustomer(Unique("Acme"));
            string contact = Unique("Ann");
            Assert.Contains("\"NewId\":", Submit(Open("/contact/childEdit?nameId=" + customer + "&id=0"), "/contact/s", "Name", contact, "FirstName", "Ann").Body);
            string page = Open("/customer/Details/" + customer);
            Assert.Contains(contact, Open(Link(page, "CustomerContacts")));
            // the addresses: address/ChildList of the customer, as it reads its parent (the list's rows are another test's job)
            Assert.Equal("/address/ChildList?parentType=120&nameId=" + customer, Link(page, "CustomerAddresses"));
            Assert.Equal(200, Get(Link(page, "CustomerAddresses")).Status);
            // the customer's documents: a sales order started from the page is listed on it
            string so = Saved(Submit(Open(Link(page, "New sales order")), "/salesorder/Edit", "LocationRef", "10"), "salesorder");
            Assert.Contains("/salesorder/Details/" + so + "\"", Open(Link(page, "CustomerSalesOrders")));
        }

        [Fact]
        public void OrdersShipDocAndPaymentStartFromItsPage()
        {
            string item = Unique("Gear");
            string so = Order(Unique("Acme"), item, "3");
            string page = Open("/salesorder/Details/" + so);
            string sd = Saved(Get(Link(page, "Create ship doc")), "shipdoc");
            Assert.Contains(item, Open("/shipdoc/Details/" + sd));
            page = Open("/salesorder/Details/" + so);
            Assert.Contains("/shipdoc/Details/" + sd + "\"", Open(Link(page, "SalesOrderShipDocs")));
            Assert.Equal("/payment/Edit?doc=" + so + "&tranType=7&PaymentId=0", Link(page, "Receive payment"));
            Open(Link(page, "SalesOrderPayments"));
        }

        [Fact]
        public void OrderPrintedThroughItsFormTemplateIsAPdfOfItsCustomerLinesAndTotal()
        {
            string customer = Unique("Acme"), gear = Unique("Gear"), cog = Unique("Cog");
            string page = Open("/salesorder/Details/" + Order(customer, gear, "2", cog, "1"));
            SiteResponse pdf = Get(Link(page, "print-pdf"));
            Assert.Equal("application/pdf", pdf.Headers["Content-Type"].Split(';')[0]);
            Assert.StartsWith("%PDF", pdf.Body);
            Assert.Contains("Customer: " + customer, pdf.Body);
            Assert.Contains(gear + " 2.00 12.50 25.00", pdf.Body);
            Assert.Contains(cog + " 1.00 12.50 12.50", pdf.Body);
            Assert.Contains("Total: 37.50", pdf.Body);
        }

        [Fact]
        public void ItemsLabelPreviewedAndPrintedToAPrintNodePrinter()
        {
            string name = Unique("Widget");
            string page = Open("/item/Details/" + NewItem(name));
            Assert.Contains(name.ToUpperInvariant(), Open(Link(page, "label-preview")));
            // the PrintNode stand-in where the site's setting (PrintNodeApiUrl) points
            var api = new Uri(Regex.Match(File.ReadAllText(Path.Combine(site.Root, "Web.config")), "key=\"PrintNodeApiUrl\" value=\"([^\"]*)\"").Groups[1].Value);
            using (var printNode = new WebStandIn(api.Port, Path.GetTempPath(), new[] { "Zebra ZP450" }))
            {
                printNode.Start();
                // the printers the label page lists (the user's PrintNode account, the integrator key naming it by e-mail)
                string printer = Regex.Match(Get("/label/getPrintersFromPrintNode").Body, "Key\\\\\":\\\\\"(\\d+)").Groups[1].Value;
                string job = Submit(page, "/TemplateProcessor/Label", "printerId", printer).Body;
                Assert.Matches("has been created.*\"NewId\":\\d+", job);   // the program's notice, which the page shows
                Assert.Contains(printNode.PrintJobs, j => (string)j["printerId"] == printer && ((string)j["title"]).StartsWith("Item_") && (string)j["contentType"] == "pdf_base64");
            }
        }

        [Fact]
        public void FormTemplateAndLabelSavedFromTheirDesignerPagesAsRendered()
        {
            // a new purchase order form template: the page's JSON fields (the template, its layout) saved and the template reopened
            string saved = Submit(Open("/formTemplate?recordType=6"), "/formTemplate/saveFormConfig").Body;
            string form = Regex.Match(saved, "\"FormId\":(\\d+)").Groups[1].Value;
            Assert.True(form != "" && form != "0", saved);
            string designer = Open("/formTemplate?id=" + form);
            Assert.Contains("name=\"Id\" value=\"" + form + "\"", designer);
            // the styles of the layout it holds, as the page's script asks them (getCss: the layout's FormContainer)
            string layout = WebUtility.HtmlDecode(Regex.Match(designer, "name=\"modelEdit\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.DoesNotContain("\"Title\":\"Error\"", site.Post(Regex.Match(designer, "data-css=\"([^\"]*)\"").Groups[1].Value,
                "formContainer=" + Uri.EscapeDataString(Newtonsoft.Json.Linq.JObject.Parse(layout)["FormContainer"].ToString()), cookies).Body);
            // a new item label on a copy of its sheet, previewed for two items
            saved = Submit(Open("/label?recordType=100"), "/label/saveLabelConfig").Body;
            string label = Regex.Match(saved, "\"Id\":(\\d+)").Groups[1].Value;
            Assert.True(label != "" && label != "0", saved);
            foreach (string item in new[] { NewItem(Unique("Widget")), NewItem(Unique("Widget")) })
                Assert.Contains("\\\"Id\\\":" + label + ",", site.Get("/label/getLabelTemplate", "templateId=" + label + "&recordType=100&recordId=" + item, cookies).Body);
        }
    }
}