using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Stubs.Services;
using Xunit;

namespace Tests.Web
{
    /// <summary>Printed forms, label printing, CSV import and the small answers, as a user works their pages: a sales
    /// order printed through a designed template, an item's label sent to a printer PrintNode does not know, a CSV imported
    /// from its job's page, a line's bin editor and the item list's title.</summary>
    [Collection("site")]
    public class PrintImportAnswersPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public PrintImportAnswersPagesTests(SiteFixture site)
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

        /// <summary>The fields of the page's form posting to the action named as a browser posts them, with the given fields set; its address.</summary>
        private List<KeyValuePair<string, string>> Fields(string body, string action, out string url, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            Assert.True(form.Length > 0, "no form " + action + " in " + body);
            url = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>|<textarea name=\"([^\"]+)\"[^>]*>([^<]*)</textarea>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[5].Value, chosen.Success ? chosen.Groups[1].Value : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]+)\"").Groups[1].Value));
                else if (m.Groups[7].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[7].Value, System.Net.WebUtility.HtmlDecode(m.Groups[8].Value)));
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked"))
                    fields.Add(new KeyValuePair<string, string>(m.Groups[2].Value, System.Net.WebUtility.HtmlDecode(m.Groups[3].Value)));
            }
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                int at = fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i], set[i + 1]);
                if (at < 0) fields.Add(field); else fields[at] = field;
            }
            return fields;
        }

        /// <summary>The page's form posting to the action named, posted as a browser posts it with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string url;
            var fields = Fields(body, action, out url, set);
            return site.Post(url, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The href of the page's first link to the address starting so, HTML-decoded.</summary>
        private static string Link(string page, string start)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"");
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>An attribute of the page's first element carrying it.</summary>
        private static string Attr(string page, string name)
        {
            return System.Net.WebUtility.HtmlDecode(Regex.Match(page, " " + name + "=\"([^\"]*)\"").Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name, "FullName", name, "Price", "12.5", "SalesTaxCodeRef", "").Body, "/item/Details/");
        }

        [Fact]
        public void SalesOrderPrintedThroughADesignedTemplateShowsItsTitleFontColourAndAddress()
        {
            // a sales order template given a title, Courier New and #cc0000 in the designer, saved
            string designer = Open("/formTemplate?recordType=7");
            var layout = JObject.Parse(Attr(designer, "name=\"modelEdit\" value"));
            var template = JObject.Parse(Attr(designer, "name=\"formtemplate\" value"));
            template["Name"] = "HE " + tag;
            layout["FormContainer"]["Title"] = "HE ORDER FORM";
            layout["FormContainer"]["Font"]["Font"] = "Courier New";
            layout["FormContainer"]["Color"] = "#cc0000";
            string saved = site.Post("/formTemplate/saveFormConfig", "Id=0&ModifiedDate=" + System.Net.WebUtility.UrlEncode(Attr(designer, "name=\"ModifiedDate\" value"))
                + "&formtemplate=" + System.Net.WebUtility.UrlEncode(template.ToString()) + "&modelEdit=" + System.Net.WebUtility.UrlEncode(layout.ToString()), cookies).Body;
            Assert.Matches("\"FormId\":[1-9]", saved);

            // an order of a customer at 12 Harbour Road, printed through it from its page
            string name = "HE Cust " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.Addr1", "12 Harbour Road",
                "PrimaryShipAddress.Addr1", "12 Harbour Road", "ItemSalesTaxRef", "").Body, "/customer/Details/");
            int order = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "LocationRef", "10").Location, "/salesorder/Details/");
            string printed = Open(Regex.Match(Open("/salesorder/Details/" + order), "<li>HE " + tag + ":\\s*<a href=\"([^\"]*)\" class=\"print-html\"").Groups[1].Value);
            Assert.Contains("<body class=\"editable_font\">", printed);   // where .editable_font{font-family : Courier New} applies
            Assert.Contains(".editable_font{font-family : Courier New}", printed);
            Assert.Matches("<h1 class=\"formEdit_Title editable_color editable_font\">HE ORDER FORM</h1>", printed);
            Assert.Contains("tr.editable_color{background : #cc0000}", printed);
            Assert.DoesNotContain("th{background", printed);   // the header row's cells show its colour
            Assert.Matches("<b>Addr1</b> 12 Harbour Road", printed);
        }

        [Fact]
        public void ItemLabelSentToAPrinterPrintNodeDoesNotKnowGetsTheProgramsMessage()
        {
            string page = Open("/item/Details/" + NewItem("Label " + tag));
            Assert.Contains("<select name=\"printerId\"></select>", page);   // filled with the user's printers by the page
            var api = new Uri(Regex.Match(File.ReadAllText(Path.Combine(site.Root, "Web.config")), "key=\"PrintNodeApiUrl\" value=\"([^\"]*)\"").Groups[1].Value);
            using (var printNode = new WebStandIn(api.Port, Path.GetTempPath(), new[] { "Zebra ZP450" }))
            {
                printNode.Start();
                var notice = JObject.Parse(Get(Link(page, "/TemplateProcessor/Label?").Replace("/TemplateProcessor/Label?", "/TemplateProcessor/Label?printerId=999&")).Body);
                Assert.Equal("Unable to send the data (400), please contact support", (string)notice["Message"]);
                Assert.Empty(printNode.PrintJobs);
            }
        }

        [Fact]
        public void CsvOfTwoCustomersImportedFromItsJobsPagesWithItsEmptyErrorsPage()
        {
            string url, boundary = "----" + tag, csv = "Name,CompanyName\r\nImp A " + tag + ",A\r\nImp B " + tag + ",B\r\n";
            var body = new System.Text.StringBuilder();
            foreach (var field in Fields(Open("/import/createJob"), "createJob", out url, "RecordType", "Customer"))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"two.csv\"\r\nContent-Type: text/csv\r\n\r\n" + csv + "\r\n--" + boundary + "--\r\n");
            string job = Regex.Match(site.Post(url, body.ToString(), cookies).Body ?? "", "^\"/import/startImport/(\\d+)\"$").Groups[1].Value;
            string page = Open("/import/startImport/" + job);
            // Save mapping and Import come back to the job; Import posts the mapping as filled before it starts
            Assert.Equal(2, Regex.Matches(page, "data-return=\"/import/startImport/" + job + "\"").Count);
            Assert.Matches("^\\d+$", Submit(page, "saveMapping", "name", "Two " + tag).Body);
            Assert.Equal(job, Submit(page, "importData").Body);
            for (int i = 0; i < 60 && !Regex.IsMatch(page, ">IsFinished</th>\\s*<td>True"); i++)
            {
                System.Threading.Thread.Sleep(500);
                page = Open("/import/startImport/" + job);
            }
            Assert.Matches(">Inserts</th>\\s*<td>2<", page);
            // its errors page, linked from the job, in the site's layout with the way back
            string errors = Open(Link(page, "/import/ViewErrors/"));
            Assert.Contains("id=\"mainmenu\"", errors);
            Assert.Contains("href=\"/import/startImport/" + job + "\"", errors);
            Assert.DoesNotContain("<td>", errors);
        }

        [Fact]
        public void LinesAddBinEditorShowsTheBinAndQuantityOnly()
        {
            int item = NewItem("Bin " + tag);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Assert.Contains("\"Id\":", Submit(Open("/adjustment/Details/" + adjustment), "/lineitem/SaveItemToDoc", "Id", item.ToString(), "Quantity", "0").Body);
            string editor = Open(Link(Open("/adjustment/Details/" + adjustment), "/lineitem/EditBin/"));
            Assert.Equal(new[] { "BinRef", "Quantity" }, Regex.Matches(Regex.Match(editor, "<form action=\"/lineitem/SaveBin\"[\\s\\S]*?</form>").Value, "<label for=\"([^\"]+)\">").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
            Assert.Contains("<input type=\"hidden\" name=\"DocNo\" value=\"" + adjustment + "\" />", editor);
        }

        [Fact]
        public void ItemListNamedInItsTitleAndBreadcrumbAndTheSideMenu()
        {
            string list = Open("/item");
            Assert.Matches("<div id=\"breadcrumb\">[^\\n]*Warehouse[^\\n]*Item", list);
            Assert.Contains("<h1>Item</h1>", list);
            Assert.Matches("<div class=\"openlist\">[\\s\\S]*?href=\"/item\"", list);
        }
    }
}
