using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Production and inventory actions offered by their pages, worked through the links and forms as rendered: a BOM's
    /// steps, components, phantom flag and pricing; a kit's rules and the kit wizard applying them; status changes and revisions;
    /// an added cost on a receiver; a value adjustment's entries; a reorder analysis's values written to its items; units.</summary>
    [Collection("site")]
    public class ProductionInventoryPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ProductionInventoryPagesTests(SiteFixture site)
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

        /// <summary>The page's first form (or the one posting to the action named) as a browser sends it (by its method): text and
        /// hidden fields, checked boxes, chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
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
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            string sent = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return Regex.IsMatch(form, "^<form[^>]*method=\"get\"") ? Get(to + "?" + sent) : site.Post(to, sent, cookies);
        }

        /// <summary>The href of the page's first link to the address starting so, HTML-decoded.</summary>
        private static string Link(string page, string start, string text = null)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + (text == null ? "" : Regex.Escape(text) + "<"));
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        /// <summary>The NewId of a notice a form's save answered with.</summary>
        private static int Saved(SiteResponse answer)
        {
            int id = (int)JToken.Parse(answer.Body)["NewId"];
            Assert.True(id > 0, answer.Body);
            return id;
        }

        private int NewItem(string name, string group = "Parts", params string[] set)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return NewId(Submit(edit, "", new[] { "Name", name }.Concat(set).ToArray()).Body, "/item/Details/");
        }

        [Fact]
        public void BomOpensFromItsListAndItemListsAndAddsItsStepsAndComponentsIsMadePhantomAndPriced()
        {
            string name = "Cabinet " + tag;
            int assembly = NewItem(name, "Assemblies"), part = NewItem("Door " + tag, "Parts", "StdCost", "3");
            string bomPage = Link(Open("/item/Details/" + assembly), "/bom/Detail/");
            string page = Open(Link(Open("/lists/fl/BOM"), "/utils/redirectThroughLink/" + NewId(bomPage, "/bom/Detail/") + "?"));   // its list row
            Assert.Contains("<tr><th>ItemRef</th><td>" + name + "</td></tr>", page);
            Assert.DoesNotContain("class=\"edit\"", page);
            // a step of its own (profile/e, rectype Step) added through the page's step editor, then a component through its
            string stepName = "Varnish " + tag;
            Saved(Submit(Open("/profile/e?rectype=Step&id=0"), "", "Name", stepName, "LocationRef", "10"));
            string stepEditor = Open(Link(page, "/bom/EditBOMStep/", "Add step"));
            Saved(Submit(stepEditor, "", "StepRef", Regex.Match(stepEditor, "<option value=\"(\\d+)\">" + stepName + "<").Groups[1].Value, "TimeToComplete", "2"));
            page = Open(bomPage);
            Assert.Contains("<h3>" + stepName + "</h3>", page);
            Saved(Submit(Open(Link(page, "/bom/EditBOMComponent/", "Add component")), "", "ItemRef", part.ToString(), "QuantityPer", "2"));
            page = Open(bomPage);
            Assert.Matches("<td>Door " + tag + "</td><td>2[.0]*</td>", page);
            Assert.Contains("Edit component", page);
            Assert.DoesNotContain("/bomcomponentstylealternate/config", page);   // an assembly's BOM: no style alternates to configure
            Assert.Contains("\"Type\":", Submit(page, "UpdatePhantom", "isPhantom", "true").Body);
            Assert.Contains("<tr><th>IsPhantom</th><td>True</td></tr>", Open(bomPage));
            JToken priced = JToken.Parse(Submit(Open(bomPage), "UpdateItemPricing", "value", "100", "type", "MarkupPercent").Body);
            Assert.Equal(new[] { 6m, 12m }, new[] { (decimal)priced["Cost"], (decimal)priced["Price"] });
            JToken read = JToken.Parse(Get(Link(Open(bomPage), "/bom/RefreshBOM/")).Body);
            Assert.Equal(new object[] { true, 12m }, new object[] { (bool)read["IsPhantom"], (decimal)read["Price"] });
        }

        /// <summary>A kit of two components picked one way each (Variable): Frame (Walnut, the default, or Oak), then Finish
        /// (Gloss or Matte), through the component and selection editors (a selection by its component's New on the kit page); its id and its selections' items.</summary>
        private int NewKit(out Dictionary<string, int> items)
        {
            int kit = NewItem("Desk " + tag, "Kits");
            items = new Dictionary<string, int>();
            foreach (string[] component in new[] { new[] { "Frame", "Walnut", "Oak" }, new[] { "Finish", "Gloss", "Matte" } })
            {
                int id = Saved(Submit(Open("/kit/EditKitComponent?id=0&nameId=" + kit), "", "Name", component[0], "Type", "2", "ItemRef", kit.ToString()));
                for (int i = 1; i < 3; i++)
                {
                    items[component[i]] = NewItem(component[i] + " " + tag);
                    string selections = Regex.Match(Open("/kit/Detail/" + kit), "<h3>Selections of " + component[0] + "</h3>[\\s\\S]*?</div>").Value;   // the component's New on the kit page
                    Saved(Submit(Open(Link(selections, "/kit/EditKitSelection/0?nameId=" + id)), "", "ItemRef", items[component[i]].ToString(), "QuantityPer", "1", "KitComponentRef", id.ToString(), "IsDefault", i == 1 ? "true" : "false"));
                }
            }
            return kit;
        }

        /// <summary>The kit page's rule form for what Finish offers once the Frame's item is the one named.</summary>
        private static string RuleForm(string page, string frame)
        {
            return Regex.Match(page, "<form action=\"/kit/SaveRules\"(?:(?!</form>)[\\s\\S])*?When Frame is " + frame + "[\\s\\S]*?</form>").Value;
        }

        /// <summary>The kit's rules saved from its page: Walnut offers both finishes, Oak only Matte.</summary>
        private string SaveRules(int kit, Dictionary<string, int> items)
        {
            string page = Open("/kit/Detail/" + kit);
            Assert.Equal(items["Matte"], (int)JArray.Parse(Submit(RuleForm(page, "Oak " + tag), "", "compItemIds", items["Matte"].ToString()).Body).Single()["ComponentItemEntityRef"]["Id"]);
            string both = RuleForm(page, "Walnut " + tag).Replace("name=\"compItemIds\" value=\"" + items["Gloss"] + "\"", "name=\"compItemIds\" value=\"" + items["Gloss"] + "\" checked=\"checked\"")
                .Replace("name=\"compItemIds\" value=\"" + items["Matte"] + "\"", "name=\"compItemIds\" value=\"" + items["Matte"] + "\" checked=\"checked\"");
            Assert.Equal(2, JArray.Parse(Submit(both).Body).Count);   // both boxes ticked
            return Open("/kit/Detail/" + kit);
        }

        [Fact]
        public void KitRuleSavedAndDeletedFromTheKitPage()
        {
            Dictionary<string, int> items;
            int kit = NewKit(out items);
            string page = SaveRules(kit, items);
            string oak = RuleForm(page, "Oak " + tag);
            Assert.Matches("value=\"" + items["Matte"] + "\" checked=\"checked\"", oak);
            Assert.DoesNotMatch("value=\"" + items["Gloss"] + "\" checked=\"checked\"", oak);
            Assert.Contains("\"Type\":", Get(Link(oak, "/kit/DeleteRules")).Body);
            oak = RuleForm(Open("/kit/Detail/" + kit), "Oak " + tag);
            Assert.DoesNotContain("checked", oak);
            Assert.DoesNotContain("/kit/DeleteRules", oak);
            Assert.Contains("/kit/DeleteRules", RuleForm(Open("/kit/Detail/" + kit), "Walnut " + tag));
        }

        [Fact]
        public void AssemblysKitComponentWhoseSelectionIsNotOnItsBomChangedToYesNo()
        {
            int assembly = NewItem("Stool " + tag, "Assemblies"), leg = NewItem("Leg " + tag);
            int id = Saved(Submit(Open("/kit/EditKitComponent?id=0&nameId=" + assembly), "", "Name", "Legs", "Type", "2", "ItemRef", assembly.ToString()));
            Saved(Submit(Open("/kit/EditKitSelection/0?nameId=" + id), "", "ItemRef", leg.ToString(), "QuantityPer", "4", "KitComponentRef", id.ToString(), "IsDefault", "true"));
            Saved(Submit(Open("/kit/EditKitComponent/" + id + "?nameId=" + assembly), "", "Type", "3"));   // Yes/No
            Assert.Contains("<option value=\"3\" selected=\"selected\"", Open("/kit/EditKitComponent/" + id + "?nameId=" + assembly));
        }

        /// <summary>A new sales order of a new customer (customer/Edit, salesorder/AddFromCustomer); its details page.</summary>
        private string NewSalesOrder(out int so)
        {
            string name = "Studio " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            so = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            return Open("/salesorder/Details/" + so);
        }

        /// <summary>The wizard's form as its script posts it to an action: its fields, the kit's JSON given.</summary>
        private SiteResponse WizardPost(string wizard, string action, string json)
        {
            return Submit(wizard.Replace(Regex.Match(wizard, "<form action=\"[^\"]*\" class=\"kit-wizard\"").Value, "<form action=\"" + action + "\" class=\"kit-wizard\""), "", "json", json);
        }

        [Fact]
        public void KitWizardReachedFromASalesOrderAppliesTheKitsRule()
        {
            Dictionary<string, int> items;
            int kit = NewKit(out items), so;
            SaveRules(kit, items);
            string wizard = Open("/kitwizard/doc", Submit(NewSalesOrder(out so), "kitwizard/doc", "itemId", kit.ToString()));
            // Oak picked, as the page's script does: the kit's JSON naming the component and selection ticked, to makeSelection
            Match oak = Regex.Match(wizard, "data-component-id=\"(\\d+)\" data-selection-id=\"(\\d+)\"[^>]*/> Oak " + tag);
            JObject picked = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(wizard, "<textarea name=\"json\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value));
            picked["ActiveKitComponentId"] = int.Parse(oak.Groups[1].Value);
            picked["ActiveKitSelectionId"] = int.Parse(oak.Groups[2].Value);
            string kitJson = JToken.Parse(WizardPost(wizard, Regex.Match(wizard, "data-select=\"([^\"]*)\"").Groups[1].Value, picked.ToString()).Body).ToString();
            Func<string, JToken> selection = item => JObject.Parse(kitJson)["Components"].SelectMany(c => c["Selections"]).First(x => (int)x["ItemRef"]["Id"] == items[item]);
            Assert.Equal(new[] { true, false, false, true, true }, new[] { (bool)selection("Oak")["IsSelected"], (bool)selection("Walnut")["IsSelected"], (bool)selection("Gloss")["IsVisible"], (bool)selection("Matte")["IsVisible"], (bool)selection("Matte")["IsSelected"] });
            Assert.StartsWith("\"{", WizardPost(wizard, "/kitwizard/save", kitJson).Body);
            // the order's kit line reopened (its line editor leads to the wizard): Oak and Matte, not Gloss
            string line = Regex.Match(Open("/salesorder/Details/" + so), "<td>(\\d+)</td>\\s*<td>\\d+</td>\\s*<td>Desk " + tag + "</td>").Groups[1].Value;
            string reopened = Open(Get("/lineitem/Edit?docNo=" + so + "&tranType=7&lineId=" + line + "&lineType=KitSalesOrderLineItem").Location);
            Assert.Equal(new[] { "Oak " + tag, "Matte " + tag }, Regex.Matches(reopened, "checked=\"checked\" /> ([^<]*)</label>").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray());
        }

        /// <summary>A line of the item added to the document (lineitem/AddItemToDoc, SaveItemToDoc, as its details page's script
        /// posts them); the document's details page.</summary>
        private string AddLine(int tranType, int doc, int item, string quantity, string cost = "0")
        {
            string controller = ((global::FenneNix.RecordTypeEnum)tranType).ToString().ToLower();
            Open("/" + controller + "/Details/" + doc);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            Assert.Contains("\"Id\":", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Cost=" + cost + "&Price=0", cookies).Body);
            return Open("/" + controller + "/Details/" + doc);
        }

        private static string Field(string page, string name)
        {
            return Regex.Match(page, "<tr><th>" + name + "</th><td>([^<]*)</td></tr>").Groups[1].Value;
        }

        [Fact]
        public void CountAndAdjustmentChangeStatusAndAPurchaseOrderItsRevisionFromTheirPages()
        {
            // a count's Closed is the program's (its finishing): a status of the company's own for counts, made through its editor
            string recount = "Recount " + tag, editor = Open("/profile/e?rectype=DocStatus&id=0");
            Func<string, string, string> option = (select, text) => Regex.Match(Regex.Match(editor, "<select name=\"" + select + "\"[\\s\\S]*?</select>").Value, "<option value=\"([^\"]*)\"[^>]*>" + text + "<").Groups[1].Value;
            Saved(Submit(editor, "", "Name", recount, "RecordType", option("RecordType", "Count"), "StatusType", option("StatusType", "Processing"), "DisplayOrder", "3"));
            foreach (string[] doc in new[] { new[] { "count", recount }, new[] { "adjustment", "Closed" } })
            {
                int no = NewId(Submit(Open("/" + doc[0] + "/Edit/0"), "", "LocationRef", "10").Location, "/" + doc[0] + "/Details/");
                string page = Open("/" + doc[0] + "/Details/" + no);
                if (doc[0] == "adjustment") page = AddLine(1, no, NewItem("Shim " + tag), "3");   // an adjustment closes with its lines
                Assert.Equal("Processing", Field(page, "StatusRef"));
                Assert.DoesNotContain("\"Title\":\"Error\"", Get(Link(page, "/" + (doc[0] == "count" ? "count" : "utils") + "/changeStutus", doc[1])).Body);
                Assert.Equal(doc[1], Field(Open("/" + doc[0] + "/Details/" + no), "StatusRef"));
            }
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Revisions " + tag).Body, "/vendor/Details/");
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            string order = Open("/purchaseorder/Details/" + po);
            Assert.Equal("1", Field(order, "Revision"));
            Get(Link(order, "/utils/ChangeRevision", "New revision (now 1)"));
            Assert.Equal("2", Field(Open("/purchaseorder/Details/" + po), "Revision"));
        }

        /// <summary>The cells of the row of an item in a details page's line table, by column.</summary>
        private static Dictionary<string, string> Line(string page, string item)
        {
            string table = Regex.Match(page, "<table class=\"list-table line-items\">([\\s\\S]*?)</table>").Groups[1].Value;
            var head = Regex.Matches(table, "<th>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            string row = Regex.Matches(table, "<tr>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).First(r => r.Contains(">" + item + "<"));
            return head.Zip(Regex.Matches(row, "<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value), (h, c) => new { h, c }).ToDictionary(x => x.h, x => x.c);
        }

        /// <summary>A receiver of a new vendor's purchase order of 4 of the first item and 6 of the second (receiver/Add of the PO).</summary>
        private int NewReceiver(out string first, out string second)
        {
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Freight Co " + tag).Body, "/vendor/Details/");
            first = "Crate " + tag;
            second = "Pallet " + tag;
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            AddLine(6, po, NewItem(first), "4", "2");
            AddLine(6, po, NewItem(second), "6", "3");
            return NewId(Submit(Open("/receiver/Add"), "", "VendorRef", vendor.ToString(), "POs", po.ToString()).Location, "/receiver/Edit/");
        }

        [Fact]
        public void CostAddedToAReceiverByQuantityIsSharedByItsLines()
        {
            string first, second;
            int receiver = NewReceiver(out first, out second);
            string account = "Freight In " + tag;
            int freight = Saved(Submit(Open("/profile/e/Account"), "", "Name", account, "FullName", account, "AccountType", "CostOfGoodsSold"));
            string page = Open("/receiver/Details/" + receiver);
            Assert.Contains("<option value=\"2\">Allocate to quantity</option>", page);
            string answer = Submit(page, "AddCost", "amount", "10", "account", freight.ToString(), "allocateRef", "2").Body;
            string adjustment = Open((string)JObject.Parse(answer)["AdditionalMessage"]);   // the value adjustment made
            Assert.Equal(new[] { 4m, 6m }, new[] { decimal.Parse(Line(adjustment, first)["Amount"]), decimal.Parse(Line(adjustment, second)["Amount"]) });
        }

        [Fact]
        public void CostAddedToAReceiverByQuantityCountsEveryLineOfAnItem()
        {
            string crate = "Crate " + tag, pallet = "Pallet " + tag;
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Freight Co " + tag).Body, "/vendor/Details/"), item = NewItem(crate);
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            AddLine(6, po, item, "3", "2");
            AddLine(6, po, item, "2", "2");   // the crate on two lines
            AddLine(6, po, NewItem(pallet), "5", "3");
            int receiver = NewId(Submit(Open("/receiver/Add"), "", "VendorRef", vendor.ToString(), "POs", po.ToString()).Location, "/receiver/Edit/");
            int freight = Saved(Submit(Open("/profile/e/Account"), "", "Name", "Freight In " + tag, "FullName", "Freight In " + tag, "AccountType", "CostOfGoodsSold"));
            string answer = Submit(Open("/receiver/Details/" + receiver), "AddCost", "amount", "10", "account", freight.ToString(), "allocateRef", "2").Body;
            string adjustment = Open((string)JObject.Parse(answer)["AdditionalMessage"]);
            Assert.Equal(new[] { 5m, 5m }, new[] { decimal.Parse(Line(adjustment, crate)["Amount"]), decimal.Parse(Line(adjustment, pallet)["Amount"]) });   // all 10 allocated
        }

        [Fact]
        public void ValueAdjustmentEntrySavedAndEditedFromItsPageLeavesItsLineTheAmount()
        {
            string name = "Valve Body " + tag;
            int item = NewItem(name, "Parts", "StdCost", "1.5");
            foreach (string quantity in new[] { "4", "6" })   // two stock sources
                AddLine(1, NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/"), item, quantity, "1.5");
            int doc = NewId(Submit(Open("/valueadjustment/Edit/0"), "", "LocationRef", "10").Location, "/valueadjustment/Details/");
            Open("/valueadjustment/Details/" + doc);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=21&parentId=0");
            Assert.Contains("\"Amount\":0", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=21&Id=" + item + "&Amount=0&LocationRef=10", cookies).Body);
            // an entry of 5 through the editor its page leads to (the script keeps NewValue = OldValue + Amount): shared by the two sources
            string editor = Open(Link(Open("/valueadjustment/Details/" + doc), "/lineitem/EditValueAdjustmetFillBin", "Add entry"));
            Assert.Contains("\"Type\":1,", Submit(editor, "", "Amount", "5", "NewValue", "5").Body);
            string page = Open("/valueadjustment/Details/" + doc);
            Assert.Equal("5.0000", Line(page, name)["Amount"]);
            // each share edited through its editor (the first 2 -> 3, the second 3 -> 2; NewValue kept with it): the line stays 5
            string[] edits = Regex.Matches(page, "<span>[^<]*</span>\\s*<a href=\"([^\"]*)\">Edit entry<").Cast<Match>().Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
            Assert.Equal(2, edits.Length);
            for (int e = 0; e < 2; e++)
            {
                string entry = Open(edits[e]), amount = e == 0 ? "3" : "2";
                decimal old = decimal.Parse(Regex.Match(entry, "name=\"OldValue\" id=\"OldValue\" value=\"([^\"]*)\"").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                Assert.DoesNotContain("\"Title\":\"Error\",\"Message\":\"", Submit(entry, "", "Amount", amount, "NewValue", (old + decimal.Parse(amount)).ToString(System.Globalization.CultureInfo.InvariantCulture)).Body);
            }
            page = Open("/valueadjustment/Details/" + doc);
            Assert.Equal("5.0000", Line(page, name)["Amount"]);
            Assert.Matches("<span>3.0000</span>[\\s\\S]*<span>2.0000</span>", page);
            // the first share deleted through its Delete entry form (posted with the page's token): the other one stays
            Assert.Contains("\"Type\":1,", Submit(page, "deleteEntry").Body);
            page = Open("/valueadjustment/Details/" + doc);
            Assert.Equal(new[] { "2.0000" }, Regex.Matches(page, "<span>([^<]*)</span>\\s*<a href=\"[^\"]*\">Edit entry<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
        }

        [Fact]
        public void ReorderAnalysisWritesItsReorderPointsToItsItems()
        {
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Gasket Supply " + tag).Body, "/vendor/Details/");
            string name = "Gasket " + tag;
            int item = NewItem(name, "Parts", "ReorderPoint", "12", "ReorderAmount", "5");
            Submit(Open("/itemvendor/Edit?parentType=1&nameId=" + item + "&id=0"), "", "VendorRef", vendor.ToString(), "Cost", "2", "IsDefault", "true");
            AddLine(1, NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/"), item, "3");
            SiteResponse saved = Submit(Open("/reorderanalysis/Edit/?id=0&rType=6"), "", "Name", "Points " + tag, "VendorRef", vendor.ToString(), "ItemGroupRef", "", "ClassRef", "");
            int analysis = NewId(Regex.Match(Open("/reorderanalysis", saved), "/reorderanalysis/Details/\\d+\">Points " + tag + "<").Value, "/reorderanalysis/Details/");
            for (int i = 0; i < 40 && Get("/reorderanalysis/Details/" + analysis).Status != 200; i++) System.Threading.Thread.Sleep(250);   // run in the background
            string form = Regex.Match(Open("/reorderanalysis/Details/" + analysis), "<form action=\"/reorderanalysis/UpdateProperties\"[\\s\\S]*?</form>").Value;
            string computed = Regex.Match(form, "<td>" + name + "</td>\\s*<td>[^<]*</td><td>([^<]*)</td>").Groups[1].Value;
            Assert.NotEqual("12", computed);   // no usage yet: the point its usage implies
            Assert.Equal("true", Submit(form, "", "properties", "1").Body);   // the reorder point ticked
            Assert.Equal(decimal.Parse(computed), decimal.Parse(Field(Open("/item/Details/" + item), "ReorderPoint")));
        }

        [Fact]
        public void UnitOfMeasureMadeFromTheItemPageAndOneWithoutAbbreviationToldSo()
        {
            string unit = Link(Open("/item/Details/" + NewItem("Rope " + tag)), "/profile/UOM", "New unit of measure");
            string abbreviation = "c" + tag.Substring(0, 4);
            Saved(Submit(Open(unit), "", "Name", "Coil " + tag, "Abbreviation", abbreviation));
            string list = Open("/lists/fl/UOM");
            Assert.Contains("<td>Coil " + tag + "</td>", list);
            Assert.Equal(unit, Link(list, "/profile/UOM", "New"));   // the list's New link leads to the same editor
            JObject refused = JObject.Parse(Submit(Open(unit), "", "Name", "Spool " + tag).Body);   // no abbreviation
            Assert.Equal(new object[] { 0, "Abbreviation is required." }, new object[] { (int)refused["NewId"], (string)refused["Message"] });
            Assert.DoesNotContain("<td>Spool " + tag + "</td>", Open("/lists/fl/UOM"));
        }
    }
}
