using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A document line's quantity, bins and components, a kit's selections and a value adjustment's lines, reached
    /// from their pages: the line editor's Quantity, each kit component's selection list on the kit page, an adjustment
    /// line's filled bins with their Delete bin, a repair order line's component editor, a value adjustment's Add line, and
    /// a purchase order line deleted and added again.</summary>
    [Collection("site")]
    public class LineEditPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public LineEditPagesTests(SiteFixture site)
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
            return System.Text.RegularExpressions.Regex.Replace(body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

        /// <summary>The page's first form (or the one posting to the action named) as a browser posts it: text and hidden
        /// fields, checked boxes, chosen options (else a list's first), with the given fields, each one the form renders, set.</summary>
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
                Assert.True(Regex.IsMatch(form, "name=\"" + Regex.Escape(set[i]) + "\""), set[i] + " not a field of " + form);
                int at = fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i], set[i + 1]);
                if (at < 0) fields.Add(field); else fields[at] = field;
            }
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form [^>]*?action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The href of the page's first link to the address starting so (and showing the text given), HTML-decoded.</summary>
        private static string Link(string page, string start, string text = "")
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + Regex.Escape(text));
            Assert.True(link.Success, start + " " + text + " not linked in " + page);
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

        /// <summary>The first lines table of a details page.</summary>
        private static string Lines(string page)
        {
            return Regex.Match(page, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
        }

        /// <summary>The href of the line link (its kind: edit, delete, edit-bin, delete-bin) of the line that names the text.</summary>
        private static string LineLink(string lines, string text, string kind)
        {
            string row = Regex.Matches(lines, "<tr[^>]*>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).FirstOrDefault(r => r.Contains(text));
            Assert.True(row != null, text + " not listed in " + lines);
            Match link = Regex.Match(row, "<a href=\"([^\"]*)\" class=\"line-link " + kind + "\"");
            Assert.True(link.Success, kind + " not offered by " + row);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static string Field(string page, string name)
        {
            return Regex.Match(page, "<tr><th>" + name + "</th><td>([^<]*)</td></tr>").Groups[1].Value;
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

        /// <summary>A line added from the details page's Add line form (lineitem/SaveItemToDoc), its fields set.</summary>
        private void AddLine(string details, params string[] set)
        {
            string answer = Submit(details, "/lineitem/SaveItemToDoc", set).Body ?? "";
            Assert.True(answer.Contains("\"Id\":") && !answer.Contains("\"Title\":\"Error\""), answer);
        }

        [Fact]
        public void OrderLinesQuantityChangedFromItsEditor()
        {
            string name = "Client " + tag, widget = "Widget " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            int item = NewItem(widget);
            int so = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Depot " + tag).Body, "/vendor/Details/");
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            foreach (var doc in new[] { new { page = "/salesorder/Details/" + so, amount = "Price" }, new { page = "/purchaseorder/Details/" + po, amount = "Cost" } })
            {
                AddLine(Open(doc.page), "Id", item.ToString(), "Quantity", "3", doc.amount, "12.5");
                decimal total = decimal.Parse(Field(Open(doc.page), "TotalAmount"));   // the order's total (with its tax) of 3
                string editor = Open(LineLink(Lines(Open(doc.page)), widget, "edit"));
                Assert.Matches("<input type=\"text\" name=\"Quantity\" id=\"Quantity\" value=\"3[.0]*\" />", editor);
                string answer = Submit(editor, "", "Quantity", "5").Body ?? "";
                Assert.DoesNotContain("\"Title\":\"Error\"", answer);
                string page = Open(doc.page);
                Assert.Equal(5m, decimal.Parse(Row(Lines(page), widget)["Quantity"]));
                Assert.Equal(Math.Round(total * 5 / 3, 1), Math.Round(decimal.Parse(Field(page, "TotalAmount")), 1));
            }
        }

        [Fact]
        public void OrderLinesUnitChangedIsSaved()
        {
            string name = "Client " + tag, widget = "Widget " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            int so = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            AddLine(Open("/salesorder/Details/" + so), "Id", NewItem(widget).ToString(), "Quantity", "3", "Price", "12.5");
            string edit = LineLink(Lines(Open("/salesorder/Details/" + so)), widget, "edit");
            // lineitem/changeUom to the seeded Hour (2), then the order read again in a new session, from the database
            Assert.StartsWith("/lineitem/Edit/", Get(edit.Replace("/lineitem/Edit?", "/lineitem/changeUom?") + "&newUom=2&newConvRate=1").Location);
            string page = Regex.Replace(site.Get("/salesorder/Details/" + so, "", site.SignIn()).Body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");
            Assert.Equal("hr", Row(Lines(page), widget)["UomRef.Name"]);
        }

        [Fact]
        public void KitComponentsGetTheirSelectionsFromTheKitPage()
        {
            int kit = NewItem("Desk " + tag, "Kits");
            string components = Link(Open("/item/Details/" + kit), "/kit/ChildList?parentType=210");
            var items = new Dictionary<string, int>();
            foreach (string[] component in new[] { new[] { "Frame", "Walnut", "Oak" }, new[] { "Finish", "Gloss", "Matte" } })
            {
                string editor = Open(Link(Open(components), "/kit/EditKitComponent/"));
                Assert.Contains("updated", Submit(editor, "", "Name", component[0], "Type", "2").Body);
                for (int i = 1; i < 3; i++)
                {
                    items[component[i]] = NewItem(component[i] + " " + tag);
                    string page = Open("/kit/Detail/" + kit);
                    string list = Regex.Match(page, "<h3>Selections of " + component[0] + "</h3>[\\s\\S]*?</div>").Value;
                    Assert.Contains("updated", Submit(Open(Link(list, "/kit/EditKitSelection/0?", "New")), "", "ItemRef", items[component[i]].ToString(), "QuantityPer", "1").Body);
                }
            }
            string kitPage = Open("/kit/Detail/" + kit);
            string selections = Regex.Match(kitPage, "<h3>Selections</h3>[\\s\\S]*?</table>").Value;
            Assert.Equal(4, items.Keys.Count(k => selections.Contains("<td>" + k + " " + tag + "</td>")));
            // a rule between them: once the frame is Oak, the finish offers Matte alone
            string oak = Regex.Match(kitPage, "<form action=\"/kit/SaveRules\"(?:(?!</form>)[\\s\\S])*?When Frame is Oak " + tag + "[\\s\\S]*?</form>").Value;
            Assert.Equal(items["Matte"], (int)JArray.Parse(Submit(oak, "", "compItemIds", items["Matte"].ToString()).Body).Single()["ComponentItemEntityRef"]["Id"]);
        }

        [Fact]
        public void OrderWithARegularLineAndAKitFromTheWizardOpens()
        {
            string name = "Kit Client " + tag, widget = "Widget " + tag, chair = "Chair " + tag;
            int kit = NewItem(chair, "Kits");
            Assert.Contains("updated", Submit(Open(Link(Open(Link(Open("/item/Details/" + kit), "/kit/ChildList?parentType=210")), "/kit/EditKitComponent/")), "", "Name", "Seat", "Type", "2").Body);
            string list = Regex.Match(Open("/kit/Detail/" + kit), "<h3>Selections of Seat</h3>[\\s\\S]*?</div>").Value;
            Assert.Contains("updated", Submit(Open(Link(list, "/kit/EditKitSelection/0?", "New")), "", "ItemRef", NewItem("Cushion " + tag).ToString(), "QuantityPer", "1", "IsDefault", "true").Body);
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            int so = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            AddLine(Open("/salesorder/Details/" + so), "Id", NewItem(widget).ToString(), "Quantity", "2", "Price", "3");
            string wizard = Open("/kitwizard/doc", Submit(Open("/salesorder/Details/" + so), "kitwizard/doc", "itemId", kit.ToString()));
            string json = System.Net.WebUtility.HtmlDecode(Regex.Match(wizard, "<textarea name=\"json\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value);
            Assert.StartsWith("\"{", Submit(wizard, "/kitwizard/save", "json", json).Body);
            string lines = Lines(Open("/salesorder/Details/" + so));
            Assert.Contains("<td>" + widget + "</td>", lines);
            Assert.Contains("<td>" + chair + "</td>", lines);
        }

        [Fact]
        public void AdjustmentLinesBinListedAndDeletedFromItsPage()
        {
            string widget = "Widget " + tag, shelf = "Shelf " + tag;
            int item = NewItem(widget);
            Assert.Contains("updated", Submit(Open("/bins/Edit?nameId=10&id=0"), "", "Name", shelf).Body);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Func<string> lines = () => Lines(Open("/adjustment/Details/" + adjustment));
            AddLine(Open("/adjustment/Details/" + adjustment), "Id", item.ToString(), "Quantity", "0");
            string bin = Open(LineLink(lines(), widget, "edit-bin"));
            string shelfId = Regex.Match(Open("/bins/ChildList?nameId=10"), "data-id=\"(\\d+)\">\\s*<td>" + shelf + "<").Groups[1].Value;
            Assert.Contains("countedQunatity\\\":\\\"10\\\"", Submit(bin, "", "BinRef", shelfId, "Quantity", "10").Body);
            Assert.Contains("Delete bin " + shelf, lines());
            Assert.Contains("\"Type\":1", Get(LineLink(lines(), widget, "delete-bin")).Body);   // a save result
            Assert.DoesNotContain("Delete bin " + shelf, lines());
            Assert.Equal(0m, decimal.Parse(Row(lines(), widget)["Quantity"]));
        }

        [Fact]
        public void RepairOrderLinesComponentEditedFromItsPage()
        {
            string name = "Repair Client " + tag, seal = "Seal " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            string add = Open("/repairorder/Add");
            int ro = NewId(Submit(Open("/repairorder/Add", Submit(add, "", "CustomerRef", customer.ToString())), "", "CustomerPO", "RO " + tag).Location, "/repairorder/Details/");
            string items = Open(Link(Open("/repairorder/Details/" + ro), "/repairorder/ItemChildList?"));
            Assert.Contains("\"NewId\":", Submit(Open(Link(items, "/repairorder/EditRepairOrderItem", "New")), "", "ItemRef", NewItem("Pump " + tag).ToString(), "Quantity", "1", "LocationRef", "10").Body);
            int line = NewId(Link(Open("/repairorder/Details/" + ro), "/repairorder/EditRepairOrderItem/"), "/repairorder/EditRepairOrderItem/");
            // a component of the line, an item in stock (lineitem/AddItemToDoc with the line as parent, SaveItemToDoc), as the tries add one
            int item = NewItem(seal);
            int stock = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            AddLine(Open("/adjustment/Details/" + stock), "Id", item.ToString(), "Quantity", "5");
            Open("/repairorder/Details/" + ro);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + ro + "&tranType=640&parentId=" + line);
            string saved = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + ro + "&TranType=640&Id=" + item + "&Quantity=2&EstQuantity=2&Price=4&ParentId=" + line, cookies).Body;
            Assert.True(saved.Contains("\"EstQuantity\":2") && Open("/repairorder/Details/" + ro).Contains("Edit component"), line + saved);
            string editor = Open(Link(Open("/repairorder/Details/" + ro), "/repairorder/EditRepairItemComponent?", "Edit component " + seal));
            Assert.Contains("/repairorder/Details/" + ro, Submit(editor, "", "Description", "Lip seal " + tag).Location ?? "");
            Assert.Contains("value=\"Lip seal " + tag + "\"", Open(Link(Open("/repairorder/Details/" + ro), "/repairorder/EditRepairItemComponent?", "Edit component " + seal)));
        }

        [Fact]
        public void ValueAdjustmentGetsALineFromItsPage()
        {
            string pump = "Pump Seal " + tag;
            int item = NewItem(pump);
            int stock = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            AddLine(Open("/adjustment/Details/" + stock), "Id", item.ToString(), "Quantity", "4");
            int doc = NewId(Submit(Open("/valueadjustment/Edit/0")).Location, "/valueadjustment/Details/");
            string page = Open("/valueadjustment/Details/" + doc);
            AddLine(page, "Id", item.ToString(), "Amount", "20", "LocationRef", "10");
            Assert.Equal(20m, decimal.Parse(Row(Lines(Open("/valueadjustment/Details/" + doc)), pump)["Amount"]));
        }

        [Fact]
        public void PurchaseOrderLineDeletedAndAddedAgainHoldsTheQuantityTyped()
        {
            string nut = "Nut " + tag;
            int item = NewItem(nut);
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Nut Depot " + tag).Body, "/vendor/Details/");
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            Func<string> page = () => Open("/purchaseorder/Details/" + po);
            AddLine(page(), "Id", item.ToString(), "Quantity", "6", "Cost", "2");
            Assert.Contains("\"TotalRecords\":", Get(LineLink(Lines(page()), nut, "delete")).Body);
            Assert.DoesNotContain(nut, Lines(page()));
            AddLine(page(), "Id", item.ToString(), "Quantity", "6", "Cost", "2");
            Assert.Equal(6m, decimal.Parse(Row(Lines(page()), nut)["Quantity"]));
            // its receiver (receiver/Add of the vendor: its open order lines): one line of 6
            SiteResponse made = Submit(Open("/receiver/Add"), "", "VendorRef", vendor.ToString());
            string receiver = Open("/receiver/Details/" + NewId(made.Location, "/receiver/Edit/"));
            Assert.Single(Regex.Matches(receiver, "<td>" + nut + "</td>").Cast<Match>());
            Assert.Equal(6m, decimal.Parse(Row(Lines(receiver), nut)["Quantity"]));
        }
    }
}
