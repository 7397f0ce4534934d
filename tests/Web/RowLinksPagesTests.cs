using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>List rows, child lists and document lines as a user works them: each row's links as its list model gives them
    /// (edit, delete, run again ...), each child list's New, a document line's editor, bins and delete, a record's e-mail.</summary>
    [Collection("site")]
    public class RowLinksPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public RowLinksPagesTests(SiteFixture site)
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
            string form = Regex.Match(body, "<form [^>]*?action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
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
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form [^>]*?action=\"([^\"]*)\"").Groups[1].Value),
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




        /// <summary>The href of the details page's tab (its id).</summary>
        private static string Tab(string page, string id)
        {
            Match tab = Regex.Match(page, "<a href=\"([^\"]*)\" class=\"child-list\" id=\"" + id + "\"");
            Assert.True(tab.Success, id + " not a tab of " + page);
            return System.Net.WebUtility.HtmlDecode(tab.Groups[1].Value);
        }

        /// <summary>The href of the row link (its kind: edit, delete, re_run ...) of the list row (or document line) that names the text.</summary>
        private static string RowLink(string list, string text, string kind)
        {
            string row = Regex.Matches(list, "<tr[^>]*>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).FirstOrDefault(r => r.Contains(text));
            Assert.True(row != null, text + " not listed in " + list);
            Match link = Regex.Match(row, "<a href=\"([^\"]*)\" class=\"(?:row|line)-link " + kind + "\"");
            Assert.True(link.Success, kind + " not offered by " + row);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The href of the child list's New link.</summary>
        private static string AddLink(string list)
        {
            Match link = Regex.Match(list, "<a href=\"([^\"]*)\" class=\"add\">New");
            Assert.True(link.Success, "no New link in " + list);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private int NewItem(string name)
        {
            return NewItem(name, new string[0]);
        }

        private int NewCustomer(string name)
        {
            return NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
        }

        [Fact]
        public void CustomersContactAndAddressEditedAndAddedFromItsPage()
        {
            int customer = NewCustomer("Row Client " + tag);
            string details = Open("/customer/Details/" + customer);
            // a contact added from the Contacts tab's New, then edited from its row
            string contacts = Tab(details, "CustomerContacts");
            Assert.Contains("updated", Submit(Open(AddLink(Open(contacts))), "", "Name", "Ann " + tag, "FirstName", "Ann").Body);
            Assert.Contains("updated", Submit(Open(RowLink(Open(contacts), "Ann " + tag, "edit")), "", "Name", "Anna " + tag, "Email", "anna@example.test").Body);
            Assert.Contains("anna@example.test", Open(contacts));
            // an address added from the Addresses tab's New, then edited from its row
            string addresses = Tab(details, "CustomerAddresses");
            Assert.Contains("updated", Submit(Open(AddLink(Open(addresses))), "", "Name", "Dock " + tag, "City", "Dallas").Body);
            Assert.Contains("updated", Submit(Open(RowLink(Open(addresses), "Dock " + tag, "edit")), "", "City", "Austin").Body);
            Assert.Equal("Austin", Row(Open(addresses), "Dock " + tag)["City"]);
        }

        [Fact]
        public void ActivityEditedFromTheCustomersActivitiesTab()
        {
            int customer = NewCustomer("Act Client " + tag);
            string activities = Tab(Open("/customer/Details/" + customer), "CustomerActivities");
            Assert.Contains("updated", Submit(Open(AddLink(Open(activities))), "", "Subject", "Call " + tag, "DueDate", DateTime.Now.AddDays(2).ToString("MM/dd/yyyy HH:mm")).Body);
            Assert.Contains("updated", Submit(Open(RowLink(Open(activities), "Call " + tag, "edit")), "", "Subject", "Called " + tag).Body);
            Assert.Contains("Called " + tag, Open(activities));
        }

        /// <summary>The multipart post of the page's form as rendered (its fields, set ones changed) with a file.</summary>
        private SiteResponse Upload(string page, string fileName, string content, params string[] set)
        {
            string form = Regex.Match(page, "<form action=\"[^\"]*\"[\\s\\S]*?</form>").Value, boundary = "----rl" + Guid.NewGuid().ToString("N");
            var body = new System.Text.StringBuilder();
            var fields = Regex.Matches(form, "<input (?:name=\"([^\"]+)\" type=\"hidden\"|type=\"(?:text|hidden)\" name=\"([^\"]+)\"[^>]*?) value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value + m.Groups[2].Value, m => System.Net.WebUtility.HtmlDecode(m.Groups[3].Value));
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            foreach (var f in fields) body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n");
            System.Threading.Thread.Sleep(1100);  // FileValidationUtility refuses a second upload within a second
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value), body.ToString(), cookies);
        }

        [Fact]
        public void BinItemCustomerImageAndRelationEditedFromTheirTabs()
        {
            // a location's bin, added and renamed from the location's Bins tab
            string bins = Tab(Open("/location/Details/10"), "LocationBins");
            Assert.Contains("updated", Submit(Open(AddLink(Open(bins))), "", "Name", "Shelf " + tag).Body);
            Assert.Contains("updated", Submit(Open(RowLink(Open(bins), "Shelf " + tag, "edit")), "", "Name", "Rack " + tag).Body);
            Assert.Contains(">Rack " + tag + "<", Open(bins));
            // an item's customer part number, image and related item, each added from its tab and edited from its row
            int item = NewItem("Sprocket " + tag), other = NewItem("Chain " + tag), customer = NewCustomer("Part Client " + tag);
            string details = Open("/item/Details/" + item);
            string customers = Tab(details, "ItemCustomerAliases");
            Assert.Contains("updated", Submit(Open(AddLink(Open(customers))), "", "CustomerRef", customer.ToString(), "CustomerPartNo", "CPN-" + tag).Body);
            Assert.Contains("updated", Submit(Open(RowLink(Open(customers), "CPN-" + tag, "edit")), "", "CustomerPartNo", "CPN2-" + tag).Body);
            Assert.Contains(">CPN2-" + tag + "<", Open(customers));
            string images = Tab(details, "ItemImages"), file = "sprocket-" + tag + ".txt";
            Assert.Contains("updated", Upload(Open(AddLink(Open(images))), file, "sprocket " + tag).Body);
            Assert.Equal("sprocket " + tag, Get(System.Net.WebUtility.HtmlDecode(Regex.Match(Open(images), "<a href=\"(/itemimage/OpenFile[^\"]*)\">" + file + "<").Groups[1].Value)).Body);   // its name opens the file
            Assert.DoesNotContain("/itemimage/OpenFile", Open(Tab(Open("/item/Details/" + other), "ItemImages")));   // another item's tab lists it not
            Assert.Contains("updated", Submit(Open(RowLink(Open(images), file, "edit")), "", "Name", "front-" + file).Body);
            Assert.Contains(">front-" + file + "<", Open(images));
            string relations = Tab(details, "ItemRelatedItems");
            Assert.Contains("updated", Submit(Open(AddLink(Open(relations))), "", "RelatedItemRef", other.ToString()).Body);
            Assert.Contains("updated", Submit(Open(RowLink(Open(relations), "Chain " + tag, "edit")), "", "Description", "fits " + tag).Body);
            Assert.Equal("fits " + tag, Row(Open(relations), "Chain " + tag)["Description"]);
        }

        /// <summary>A new item with the given quantity put in at the main warehouse by an adjustment's line.</summary>
        private int StockedItem(string name, string quantity)
        {
            int item = NewItem(name);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Open("/adjustment/Details/" + adjustment);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + adjustment + "&tranType=1&parentId=0");
            site.Post("/lineitem/SaveItemToDoc", "DocNo=" + adjustment + "&TranType=1&Id=" + item + "&Quantity=" + quantity + "&Cost=0&Price=0", cookies);
            return item;
        }

        [Fact]
        public void CountLineQuantityChangedFromTheCountsPage()
        {
            string name = "Gasket " + tag;
            StockedItem(name, "10");
            int count = NewId(Submit(Open("/count/Edit/0"), "", "LocationRef", "10").Location, "/count/Details/");
            string items = Tab(Open("/count/Details/" + count), "CountItems");
            Assert.Contains("updated", Submit(Open(RowLink(Open(items), name, "edit")), "", "QuantityCounted", "7").Body);
            Assert.Equal(new[] { "10.0000", "7.0000" }, new[] { Row(Open(items), name)["QuantityInSystem"], Row(Open(items), name)["QuantityCounted"] });
        }

        [Fact]
        public void KitComponentAndSelectionEditedFromItsPage()
        {
            string add = Open("/item/Add");
            int kit = NewId(Submit(Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Kits<").Groups[1].Value)), "", "Name", "Bike " + tag).Body, "/item/Details/");
            int bolt = NewItem("Bolt " + tag);
            string item = Open("/item/Details/" + kit), components = Tab(item, "ItemKitComponents");
            int component = NewId(Submit(Open(AddLink(Open(components))), "", "Name", "Frame " + tag, "Type", "1").Body, "\"NewId\":");
            Assert.Contains("updated", Submit(Open("/kit/EditKitSelection?id=0&nameId=" + component), "", "ItemRef", bolt.ToString(), "QuantityPer", "2").Body);
            // the kit's page: its component renamed and its selection's quantity changed through the editors its lines lead to
            string page = Open(Link(item, "/kit/Detail/"));
            Assert.Contains("updated", Submit(Open(Link(page, "/kit/EditKitComponent/" + component + "?nameId=" + kit)), "", "Name", "Big frame " + tag).Body);
            Assert.Contains("updated", Submit(Open(Link(page, "/kit/EditKitSelection/")), "", "QuantityPer", "3").Body);
            page = Open("/kit/Detail/" + kit);
            Assert.Contains("<td>Big frame " + tag + "</td>", page);
            Assert.Equal("3.0000", Row(Regex.Match(page, "<h3>Selections</h3>[\\s\\S]*?</table>").Value, "Bolt " + tag)["QuantityPer"]);
            // its Edit opens the kit's item editor
            Assert.Contains("value=\"Bike " + tag + "\"", Open(Link(page, "/item/Edit/" + kit)));
        }

        /// <summary>The first lines table of a details page.</summary>
        private static string Lines(string page)
        {
            return Regex.Match(page, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
        }

        /// <summary>A line of the item added to the document as its details page adds one (lineitem/AddItemToDoc, then SaveItemToDoc).</summary>
        private void AddLine(int doc, int tranType, int item, string quantity)
        {
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            Assert.DoesNotContain("\"Title\":\"Error\"", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Price=12.5", cookies).Body);
        }

        [Fact]
        public void SalesOrderLineEditedFilledAndDeletedFromTheOrdersPage()
        {
            int customer = NewCustomer("Line Client " + tag), widget = NewItem("Widget " + tag), spare = NewItem("Spare " + tag);
            int so = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            Open("/salesorder/Details/" + so);
            AddLine(so, 7, widget, "3");
            AddLine(so, 7, spare, "1");
            Func<string> lines = () => Lines(Open("/salesorder/Details/" + so));
            // the widget's line: its editor, quantity 3 -> 5
            Open("/salesorder/Details/", Submit(Open(RowLink(lines(), "Widget " + tag, "edit")), "", "Quantity", "5"));
            Assert.Equal("5", Row(lines(), "Widget " + tag)["Quantity"]);
            // a promise date of the line, listed by its Promise dates and deleted from its row
            string page = Open("/salesorder/Details/" + so), date = DateTime.Today.AddDays(9).ToString("MM/dd/yyyy");
            Assert.Equal(1, (int)Newtonsoft.Json.Linq.JObject.Parse(Submit(Open(Link(page, "/orderlineitemdate/EditPromiseDate/")), "", "PromiseDate", date, "Quantity", "2").Body)["Type"]);
            string dates = Link(lines(), "/orderlineitemdate/ChildList?docNo=" + so);
            Assert.Contains(DateTime.Today.AddDays(9).ToShortDateString(), Open(dates));
            Assert.Contains("\"Type\":1", Get(RowLink(Open(dates), DateTime.Today.AddDays(9).ToShortDateString(), "delete")).Body);   // a save result
            Assert.DoesNotContain(DateTime.Today.AddDays(9).ToShortDateString(), Open(dates));
            // the spare's line deleted
            Assert.Contains("\"TotalRecords\":", Get(RowLink(lines(), "Spare " + tag, "delete")).Body);
            Assert.DoesNotContain("Spare " + tag, lines());
            // the widget's bin filled: an adjustment's line of it, its Add bin (lineitem/EditBin) posted with a new shelf and 10,
            // from which the order's ship doc (its Create ship doc) then ships the 5
            Assert.Contains("updated", Submit(Open("/bins/Edit?nameId=10&id=0"), "", "Name", "Shelf " + tag).Body);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Open("/adjustment/Details/" + adjustment);
            AddLine(adjustment, 1, widget, "0");
            string bin = Open(RowLink(Open("/adjustment/Details/" + adjustment), "Widget " + tag, "edit-bin"));
            string shelf = Regex.Match(Open("/bins/ChildList?nameId=10"), "data-id=\"(\\d+)\">\\s*<td>Shelf " + tag + "<").Groups[1].Value;
            Assert.Contains("countedQunatity\\\":\\\"10\\\"", Submit(bin, "", "BinRef", shelf, "Quantity", "10").Body);
            Assert.Equal("10.0000", Row(Lines(Open("/adjustment/Details/" + adjustment)), "Widget " + tag)["Quantity"]);
            string ship = Open("/shipdoc/Details/", Get(Link(Open("/salesorder/Details/" + so), "/shipdoc/createFromSO?")));
            Assert.Equal("5.0000", Row(Lines(ship), "Widget " + tag)["Quantity"]);
        }

        [Fact]
        public void AttachmentDeletedFromItsRow()
        {
            // a file attached from the customer's Attachments tab's New, deleted from its row
            string attachments = Tab(Open("/customer/Details/" + NewCustomer("File Client " + tag)), "CustomerAttachments"), file = "terms-" + tag + ".txt";
            Assert.Contains("updated", Upload(Open(AddLink(Open(attachments))), file, "terms " + tag).Body);
            Assert.Contains("The record has been deleted.", Get(RowLink(Open(attachments), file, "delete")).Body);
            Assert.DoesNotContain(file, Open(attachments));
        }

        [Fact]
        public void PaymentDeletedFromItsRow()
        {
            // a check of 30 on an order of 3 x 12.50, received through the order's payment form, deleted from its Payments tab's row
            int so = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + NewCustomer("Pay Client " + tag)), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            Open("/salesorder/Details/" + so);
            AddLine(so, 7, NewItem("Crank " + tag), "3");
            string form = Open(Link(Open("/salesorder/Details/" + so), "/payment/Edit?"));
            var links = Newtonsoft.Json.Linq.JArray.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "name=\"sopmtLinks\" value=\"([^\"]*)\"").Groups[1].Value));
            foreach (var orderLink in links) orderLink["AppliedAmount"] = -30;
            Assert.Contains("updated", Submit(form, "/payment/s", "TenderType", "CashCheck", "Amount", "30", "RefNumber", "CHK-" + tag, "sopmtLinks", links.ToString()).Body);
            Func<string> tab = () => Open(Link(Open("/salesorder/Details/" + so), "/payment/ChildList?"));
            Assert.Contains("The record has been deleted.", Get(RowLink(tab(), "CashCheck", "delete")).Body);
            Assert.DoesNotContain("CashCheck", tab());
            string details = Open("/salesorder/Details/" + so);   // the order due in full again
            Assert.Equal(Regex.Match(details, "<tr><th>TotalAmount</th><td>([^<]*)</td>").Groups[1].Value, Regex.Match(details, "<tr><th>BalanceAmount</th><td>([^<]*)</td>").Groups[1].Value);
        }

        [Fact]
        public void ReorderAnalysisRunAgainFromItsRow()
        {
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Rerun Depot " + tag).Body, "/vendor/Details/");
            string name = "Filter " + tag;
            int item = NewItem(name, "ReorderPoint", "12", "ReorderAmount", "5");
            Submit(Open("/itemvendor/Edit?parentType=1&nameId=" + item + "&id=0"), "", "VendorRef", vendor.ToString(), "Cost", "2", "IsDefault", "true");
            Func<string, int> stock = quantity =>
            {
                int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
                Open("/adjustment/Details/" + adjustment);
                AddLine(adjustment, 1, item, quantity);
                return adjustment;
            };
            stock("3");
            Open("/reorderanalysis", Submit(Open("/reorderanalysis/Edit/?id=0&rType=6"), "", "Name", "Rerun " + tag, "VendorRef", vendor.ToString(), "ItemGroupRef", "", "ClassRef", ""));
            Func<string, string> available = expected =>   // the analysis's suggestion of the item once its run (in the background) shows it
            {
                string shown = null;
                for (int i = 0; i < 40 && shown != expected; i++, System.Threading.Thread.Sleep(250))
                {
                    string analysis = "/reorderanalysis/Details/" + Regex.Match(Open("/reorderanalysis"), "/reorderanalysis/Details/(\\d+)\">Rerun " + tag + "<").Groups[1].Value;
                    if (Get(analysis).Status != 200) continue;
                    string items = Open(Link(Open(analysis), "/lists/childList/ReorderAnalysisResultItem?"));
                    shown = items.Contains(">" + name + "<") ? Row(items, name)["Available"] : "";
                }
                return shown;
            };
            Assert.Equal("3", available("3"));
            stock("4");
            Assert.Equal("/reorderanalysis", Get(RowLink(Open("/reorderanalysis"), "Rerun " + tag, "re_run")).Location);
            Assert.Equal("7", available("7"));   // run again, it reads the 4 put in since
        }

        [Fact]
        public void DisassemblysRowOpensItsPage()
        {
            string add = Open("/item/Add");
            int assembly = NewId(Submit(Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Assemblies<").Groups[1].Value)), "", "Name", "Gate " + tag).Body, "/item/Details/");
            SiteResponse saved = Submit(Open("/disassembly/Add", Submit(Open("/disassembly/Add"), "", "ItemRef", assembly.ToString())), "", "QuantityOrdered", "1", "Memo", "Apart " + tag);
            NewId(saved.Location, "/disassembly/Details/");
            string list = Open("/disassembly");
            Match row = Regex.Match(list, "<tr class=\"list-row\"[^>]*>\\s*(<td><input type=\"checkbox\"[^>]*></td>\\s*)?<td><a href=\"([^\"]*)\">(\\d+)</a>");   // the list's first row (its number, after its selection box)
            SiteResponse opened = Get(row.Groups[2].Value);
            Assert.StartsWith("/disassembly/Details", opened.Location);
            Assert.Contains("<tr><th>DocNo</th><td>" + row.Groups[3].Value + "</td></tr>", Open(opened.Location));
        }

        [Fact]
        public void EmailSentFromTheCustomersPage()
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rowmail-" + tag);
            using (var smtp = new Stubs.Services.SmtpStandIn(Stubs.Services.HttpStandIn.FreePort(), folder))
            {
                smtp.Start();
                const string setting = "/profile/e?rectype=EmailSettings&id=0";   // the company's e-mail setting names the stand-in
                Assert.StartsWith("/profile/e/EmailSettings/", Submit(Open(setting), "", "SmtpHost", "127.0.0.1", "SmtpPort", smtp.Port.ToString(), "SmtpPassword", "secret").Location);
                string page = Open("/customer/Details/" + NewCustomer("Mail Client " + tag));
                string dialog = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(Get(Link(page, "/apphome/gSendEmail/")).Body);
                string sent = Submit(dialog, "", "AdditionalTo", "buyer@example.com", "Subject", "Hello " + tag, "Body", "Your terms " + tag).Body;
                Assert.NotEqual("0", (string)Newtonsoft.Json.Linq.JObject.Parse(sent)["NewId"]);
                string eml = null;
                for (int i = 0; i < 100 && eml == null; i++, System.Threading.Thread.Sleep(100))
                    eml = System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder).Select(System.IO.File.ReadAllText).FirstOrDefault(t => t.Contains("Subject: Hello " + tag)) : null;
                Assert.True(eml != null, "no message at the stand-in: " + sent);
                Assert.Contains("Your terms " + tag, eml);
            }
            if (System.IO.Directory.Exists(folder)) System.IO.Directory.Delete(folder, true);
        }
    }
}
