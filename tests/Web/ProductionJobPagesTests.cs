using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Production jobs as a signed-in user works them through the pages: an assembly's BOM steps and components,
    /// a work order produced and a disassembly, each moving stock; a repair order approved, allocated and closed.</summary>
    [Collection("site")]
    public class ProductionJobPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public ProductionJobPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Token(string body)
        {
            return Regex.Match(body ?? "", "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        private SiteResponse Get(string path)
        {
            string[] asked = path.Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects (and the address an editor's save answers with); fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : page.Body != null && page.Body.StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Text(Get(to).Body));
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("<h1>Error</h1>"), path + ": " + page.Status + " " + Text(body));
            return body;
        }

        private static string Text(string body)
        {
            return Regex.Replace(Regex.Match(body ?? "", "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim();
        }

        /// <summary>A JSON action's answer; fails on the program's notice of an error.</summary>
        private JToken Json(string path, string form = null)
        {
            string[] asked = path.Split('?');
            string body = (form == null ? site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies) : site.Post(path, form, cookies)).Body ?? "";
            Assert.False(body.Contains("\"Title\":\"Error\"") && !body.Contains("\"Type\":1,"), path + ": " + body);   // a notice other than a save's result
            return JToken.Parse(body);
        }

        /// <summary>The page's form as a browser posts it, in its order (text and hidden fields, checked boxes, chosen options,
        /// else a list's first), with the given fields set, posted to its action.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Token(body)) };
            foreach (Match m in Regex.Matches(body, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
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
            string form = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(body, "<form action=\"([^\"]*)\"").Groups[1].Value), form, cookies);
        }

        private JArray Rows(string type, string column = "Id", string parent = "")
        {
            return (JArray)Json("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=" + column
                + "&Sorts.Fields[0].PropertyName=" + column + "&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=500" + parent)["List"];
        }

        private int Status(string name, int tranType)
        {
            return (int)Rows("DocStatus", "Name").First(r => (string)r["Name"] == name && (int)r["RecordType"] == tranType)["Id"];
        }

        private int NewItem(string name, string group = "Parts")
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return int.Parse(Regex.Match(Submit(edit, "Name", name).Body ?? "", "/item/Details/(\\d+)").Groups[1].Value);
        }

        private void AddLine(string controller, int tran, int doc, int item, string quantity, string parent = "0")
        {
            Open("/" + controller + "/Details/" + doc);
            Json("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tran + "&parentId=" + parent);
            Json("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tran + "&Id=" + item + "&Quantity=" + quantity + "&EstQuantity=" + quantity + "&Price=4&ParentId=" + parent);
        }

        private void Stock(int item, string quantity)
        {
            SiteResponse saved = Submit(Open("/adjustment/Edit/0"), "LocationRef", "10");
            AddLine("adjustment", 1, int.Parse(Regex.Match(saved.Location ?? "", "(\\d+)$").Value), item, quantity);
        }

        /// <summary>The on-hand quantities of the items once the inventory's recalculation (run after the save) shows the ones expected.</summary>
        private decimal[] OnHand(decimal[] expected, params int[] items)
        {
            decimal[] now = null;
            for (int i = 0; i < 40 && (now == null || !now.SequenceEqual(expected)); i++)
            {
                if (now != null) System.Threading.Thread.Sleep(250);
                JArray rows = Rows("Inventory");
                now = items.Select(it => rows.Where(r => r["ItemRef"] != null && r["ItemRef"].Type != JTokenType.Null && (int)r["ItemRef"]["Id"] == it).Sum(r => (decimal)r["OnHand"])).ToArray();
            }
            return now;
        }

        /// <summary>A new assembly whose BOM's own step (Assembly, at the main warehouse, in hours) takes 2 of the first part and
        /// 3 of the second, added through the step's component form; the parts in stock (10 and 20).</summary>
        private int[] AssemblyOfTwoParts()
        {
            int assembly = NewItem(Unique("Gate"), "Assemblies"), part1 = NewItem(Unique("Hinge")), part2 = NewItem(Unique("Bolt"));
            int bom = (int)Rows("BOM").First(r => (int)r["ItemRef"]["Id"] == assembly)["Id"];
            string steps = Open("/bom/ChildList?parentType=5026&nameId=" + bom);
            Assert.Single(Regex.Matches(steps, "data-id="));
            Assert.Matches("<td>Assembly</td>\\s*<td>1.0000</td>\\s*<td>hr</td>\\s*<td>Main Warehouse</td>", steps);
            int step = int.Parse(Regex.Match(steps, "data-id=\"(\\d+)\"").Groups[1].Value);
            string component = Open("/bom/EditBOMComponent?id=0&nameId=" + step);
            foreach (var c in new[] { new[] { part1, 2 }, new[] { part2, 3 } })
                NewId(Submit(component, "ItemRef", c[0].ToString(), "QuantityPer", c[1].ToString()));
            Stock(part1, "10");
            Stock(part2, "20");
            return new[] { assembly, part1, part2 };
        }

        /// <summary>The id of the record a form's save action answered with (a notice whose NewId is the record's).</summary>
        private static int NewId(SiteResponse answer)
        {
            int id = (int)JToken.Parse(answer.Body)["NewId"];
            Assert.True(id > 0, answer.Body);
            return id;
        }

        /// <summary>A work order or disassembly saved through Add and its edit form, opened by its own number; its number.</summary>
        private int NewWorkOrder(string controller, int item, string quantity)
        {
            string edit = Open("/" + controller + "/Add", Submit(Open("/" + controller + "/Add"), "ItemRef", item.ToString()));
            SiteResponse saved = Submit(edit, "QuantityOrdered", quantity);
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/" + controller + "/Details/"), controller + ": " + saved.Status + " " + Text(saved.Body));
            Open(saved.Location);
            return int.Parse(Regex.Match(saved.Location, "(\\d+)$").Value);
        }

        [Fact]
        public void BomStepSavedThroughItsFormBelongsToTheBomAndIsListed()
        {
            int[] items = AssemblyOfTwoParts();
            int bom = (int)Rows("BOM").First(r => (int)r["ItemRef"]["Id"] == items[0])["Id"];
            string stepName = Unique("Paint");
            int own = NewId(site.Post("/profile/s", "recordTypeId=" + (int)global::FenneNix.RecordTypeEnum.Step + "&Id=0&Name=" + Uri.EscapeDataString(stepName) + "&LocationRef=10&IsActive=true", cookies));
            string editor = Open("/bom/EditBOMStep?id=0&nameId=" + bom);
            Assert.Matches("<select name=\"UomRef\"[^>]*>[\\s\\S]*<option value=\"\\d+\" selected=\"selected\">Hour</option>", editor);
            int step = NewId(Submit(editor, "StepRef", own.ToString(), "TimeToComplete", "2"));
            JToken read = Json("/bom/g?nameId=" + bom + "&id=" + step);
            Assert.Equal(new object[] { step, bom, 2m, "Main Warehouse" }, new object[] { (int)read["Id"], (int)read["BOMId"], (decimal)read["TimeToComplete"], (string)read["LocationRef"]["Name"] });
            Assert.Equal(2, Regex.Matches(Open("/bom/ChildList?parentType=5026&nameId=" + bom), "data-id=").Count);
            Assert.Contains(stepName, Open("/bom/ChildList?parentType=5026&nameId=" + bom));
        }

        [Fact]
        public void BomPricedByMarkupOnWhatItsComponentsCost()
        {
            int assembly = NewItem(Unique("Crate"), "Assemblies"), part = NewItem(Unique("Plank"));
            Open("/item/Details/" + part, Submit(Open("/item/Edit/" + part), "StdCost", "2.5"));
            int bom = (int)Rows("BOM").First(r => (int)r["ItemRef"]["Id"] == assembly)["Id"];
            int step = int.Parse(Regex.Match(Open("/bom/ChildList?parentType=5026&nameId=" + bom), "data-id=\"(\\d+)\"").Groups[1].Value);
            NewId(Submit(Open("/bom/EditBOMComponent?id=0&nameId=" + step), "ItemRef", part.ToString(), "QuantityPer", "2"));
            JToken priced = Json("/bom/UpdateItemPricing?id=" + assembly + "&value=100&type=MarkupPercent");
            Assert.Equal(new[] { 5m, 10m }, new[] { (decimal)priced["Cost"], (decimal)priced["Price"] });
            JToken refreshed = Json("/bom/RefreshBOM?id=" + bom);
            Assert.Equal(new[] { 5m, 10m, 1m }, new[] { (decimal)refreshed["Cost"], (decimal)refreshed["Price"], (decimal)refreshed["MarkupPercent"] });
        }

        [Fact]
        public void WorkOrderForThreeProducedConsumesItsComponentsAndRaisesTheAssembly()
        {
            int[] items = AssemblyOfTwoParts();
            int wo = NewWorkOrder("workorder", items[0], "3");
            Assert.Equal(2, Rows("WorkOrderComponent").Count(r => (int)r["ItemRef"]["Id"] == items[1] || (int)r["ItemRef"]["Id"] == items[2]));
            int step = (int)Json("/workorder/allocate?docNo=" + wo + "&tranType=3&stepId=0")["currentStepId"];
            Open("/workorder/Details/" + wo, Submit(Open("/workorder/Edit/" + wo), "Quantity", "3"));   // the quantity produced
            Json("/workorder/changeStatus?docNo=" + wo + "&tranType=3&statusId=" + Status("Finished", 3) + "&stepId=" + step + "&statusTypeId=7");
            Assert.Equal(new[] { 3m, 4m, 11m }, OnHand(new[] { 3m, 4m, 11m }, items));
        }

        [Fact]
        public void DisassemblyOfOnePutsTheComponentsBack()
        {
            int[] items = AssemblyOfTwoParts();
            Stock(items[0], "2");
            int di = NewWorkOrder("disassembly", items[0], "1");
            Open("/disassembly/Details/" + di, Submit(Open("/disassembly/Edit/" + di), "Quantity", "1"));   // the assembly taken apart
            Json("/workorder/changeStatus?docNo=" + di + "&tranType=9&statusId=" + Status("Finished", 9) + "&stepId=0&statusTypeId=7");
            Assert.Equal(new[] { 1m, 12m, 23m }, OnHand(new[] { 1m, 12m, 23m }, items));
            Assert.Contains("name=\"QuantityOrdered\" id=\"QuantityOrdered\" value=\"1.0000\"", Open("/disassembly/Edit/" + di));   // as ordered, not with its direction
        }

        [Fact]
        public void DisassemblyLineDeletedFromItsList()
        {
            int[] items = AssemblyOfTwoParts();
            int di = NewWorkOrder("disassembly", items[0], "1");
            Func<int[]> lines = () => Rows("WorkOrderComponent").Where(r => (int)r["ItemRef"]["Id"] == items[1] || (int)r["ItemRef"]["Id"] == items[2]).Select(r => (int)r["Id"]).ToArray();
            Assert.Equal(2, lines().Length);
            Assert.Contains("\"TotalRecords\":1", Get("/lineitem/DeleteLine?docNo=" + di + "&tranType=9&lineId=" + lines().Min() + "&lineType=WorkOrderComponent&Paging.PageNumber=1&Paging.RecordsPerPage=10&Paging.TotalRecords=2").Body);
            Assert.Single(lines());
        }

        [Fact]
        public void RepairOrderApprovedAllocatedMakesItsReplacementOrderAndClosesOnceTheItemIsReceived()
        {
            string name = Unique("Repairs");
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body ?? "", "/customer/Details/(\\d+)").Groups[1].Value;
            string add = Open("/repairorder/Add");
            string edit = Open("/repairorder/Add", site.Post("/repairorder/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(add)) + "&docNo=0&CustomerRef=" + customer, cookies));
            SiteResponse saved = Submit(edit, "CustomerPO", Unique("RO"));   // its status as offered: the one a new order starts in
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/repairorder/Details/"), saved.Status + " " + Text(saved.Body));
            int ro = int.Parse(Regex.Match(saved.Location, "(\\d+)$").Value);
            Open("/repairorder/Details/" + ro);
            int line = NewId(Submit(Open("/repairorder/EditRepairOrderItem?id=0&nameId=" + ro),
                "ItemRef", NewItem(Unique("Pump")).ToString(), "Quantity", "1", "LocationRef", "10", "BinRef", "1"));
            int seal = NewItem(Unique("Seal")), gasket = NewItem(Unique("Gasket"));
            Stock(seal, "5");
            Stock(gasket, "5");
            AddLine("repairorder", 640, ro, seal, "2", line.ToString());
            AddLine("repairorder", 640, ro, gasket, "3", line.ToString());
            Open("/repairorder/Details/" + ro, Submit(Open("/repairorder/Edit/" + ro), "StatusRef", Status("Approved", 640).ToString()));
            Assert.Equal("true", Get("/repairorder/allocate?docNo=" + ro + "&tranType=640&roiId=" + line).Body);
            Assert.Contains("has been created", (string)Json("/repairorder/createlinkedDoc?trantype=7&docNo=" + ro + "&roiId=" + line));
            Assert.Contains("notification", Submit(Open("/repairorder/Edit/" + ro), "StatusRef", Status("Closed", 640).ToString()).Body);   // not received yet
            Open("/repairorder/Details/" + ro);   // the customer's pump received, on its line
            NewId(Submit(Open("/repairorder/EditRepairOrderItem?id=" + line + "&nameId=" + ro), "ReceivedDate", DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture)));
            Open("/repairorder/Details/" + ro, Submit(Open("/repairorder/Edit/" + ro), "StatusRef", Status("Closed", 640).ToString()));
            Assert.Equal("Closed", (string)Rows("RepairOrder", "DocNo").First(r => (int)r["DocNo"] == ro)["StatusRef"]["Name"]);
        }

        /// <summary>A style of two attributes of two selections each (Color: Red, Blue; Size: Small, Large), each variant its own SKU,
        /// through style/Add (the attributes ticked, as the page's script writes them); its item.</summary>
        private string NewStyle()
        {
            var attributes = new List<int>();
            foreach (var a in new[] { new[] { "Color", "Red", "R", "Blue", "B" }, new[] { "Size", "Small", "S", "Large", "L" } })
                attributes.Add(NewId(site.Post("/profile/s", "recordTypeId=" + (int)global::FenneNix.RecordTypeEnum.Attributes + "&Id=0&IsActive=true&Name=" + Uri.EscapeDataString(Unique(a[0]))
                    + "&SelectionsJson=" + Uri.EscapeDataString("[{\"Name\":\"" + a[1] + "\",\"Abbreviation\":\"" + a[2] + "\",\"IsActive\":true},{\"Name\":\"" + a[3] + "\",\"Abbreviation\":\"" + a[4] + "\",\"IsActive\":true}]"), cookies)));
            SiteResponse saved = Submit(Open("/style/Add"), "Data.Name", Unique("Shirt"), "Data.Price", "20", "Data.Cost", "8", "Data.VariationWithOwnSKU", "true", "UsedAttributes", "[" + string.Join(",", attributes) + "]");
            string item = Regex.Match(saved.Location ?? "", "^/item/Details/(\\d+)$").Groups[1].Value;
            Assert.True(item != "", saved.Status + " " + saved.Location + " " + Text(saved.Body));
            return item;
        }

        /// <summary>The JSON a page holds for its script in a hidden text area.</summary>
        private static string HeldText(string page, string name)
        {
            return System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<textarea name=\"" + name + "\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value);
        }

        private static JObject Held(string page, string name)
        {
            return JObject.Parse(HeldText(page, name));
        }

        [Fact]
        public void StyleOfTwoAttributesMakesItsFourVariants()
        {
            Assert.Contains("<form", Open("/profile/e?rectype=Attributes&id=0"));
            string item = NewStyle();
            // the style's items page: every combination added, then saved with the style the page holds
            JObject model = Held(Open("/style/ChildList?id=" + item), "model");
            model["Data"]["Items"] = JArray.Parse((string)Json("/style/AddAllSelections", "id=" + item)["AdditionalMessage"]);
            JArray variants = JArray.Parse((string)Json("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()))["AdditionalMessage"]);
            Assert.Equal(4, variants.Count(v => (int)v["Id"] > 0));
            Assert.Equal(4, variants.Select(v => (string)v["Sku"]).Distinct().Count());
            Assert.Equal(4, Held(Open("/style/ChildList?id=" + item), "model")["Data"]["Items"].Count());
        }

        /// <summary>A new sales order of a new customer; its number.</summary>
        private string NewSalesOrder()
        {
            string name = Unique("Outfitters");
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body ?? "", "/customer/Details/(\\d+)").Groups[1].Value;
            string so = Regex.Match(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "CustomerPO", Unique("PO"), "LocationRef", "10").Location ?? "", "/salesorder/Details/(\\d+)$").Groups[1].Value;
            Open("/salesorder/Details/" + so);
            return so;
        }

        /// <summary>The wizard a line of the order leads to from its line editor (lineitem/Edit), opened: the order's one line.</summary>
        private string WizardOfTheLine(string so, string lineType)
        {
            int line = Rows("SalesOrderLineItem").Where(r => (int)r["DocNo"] == int.Parse(so) && (int)r["TranType"] == 7).Min(r => (int)r["Id"]);
            Open("/salesorder/Details/" + so);
            SiteResponse edit = Get("/lineitem/Edit?docNo=" + so + "&tranType=7&lineId=" + line + "&lineType=" + lineType);
            Assert.True(edit.Status == 302, lineType + ": " + edit.Status + " " + Text(edit.Body));
            return Open(edit.Location);
        }

        [Fact]
        public void StyleAndKitWizardsAddTheirLinesToAnOrderAndReopenFromThem()
        {
            string style = NewStyle();
            JObject model = Held(Open("/style/ChildList?id=" + style), "model");
            model["Data"]["Items"] = JArray.Parse((string)Json("/style/AddAllSelections", "id=" + style)["AdditionalMessage"]);
            Json("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()));
            string so = NewSalesOrder();
            // a style added to the order opens its wizard: a quantity of each variant (the page's script writes them; the server lays out the matrix)
            Assert.Equal("style", (string)JObject.Parse(Get("/lineitem/AddItemToDoc?id=" + style + "&docNo=" + so + "&tranType=7&parentId=0").Body)["Message"]);
            string wizard = Open("/stylewizard/doc?tranType=7&docNo=" + so + "&lineId=0&itemId=" + style);
            JObject picked = Held(wizard, "model");
            foreach (JToken variant in picked["Data"]["Items"]) variant["Quantity"] = 2;
            picked["Matrix"] = null;
            Json("/stylewizard/save", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(wizard)) + "&model=" + Uri.EscapeDataString(picked.ToString()));
            Assert.Equal(4, Regex.Matches(WizardOfTheLine(so, "StyleSalesOrderLineItem"), "class=\"style-quantity\" data-index=\"\\d\" value=\"2").Count);

            string kit = NewItem(Unique("Bundle"), "Kits").ToString();
            string component = NewId(Submit(Open("/kit/EditKitComponent?id=0&nameId=" + kit), "Name", "Color", "ItemRef", kit)).ToString();
            foreach (string colour in new[] { "Red", "Blue" })
                NewId(Submit(Open("/kit/EditKitSelection?id=0&nameId=" + component), "ItemRef", NewItem(Unique(colour)).ToString(), "QuantityPer", "1", "KitComponentRef", component));
            so = NewSalesOrder();
            // a kit added to the order opens its wizard: its selections, the kit saved as the page's script writes it
            Assert.Equal("kit", (string)JObject.Parse(Get("/lineitem/AddItemToDoc?id=" + kit + "&docNo=" + so + "&tranType=7&parentId=0").Body)["Message"]);
            string kitWizard = Open("/kitwizard/doc?tranType=7&docNo=" + so + "&lineId=0&itemId=" + kit);
            string kitSaved = Submit(kitWizard, "json", HeldText(kitWizard, "json")).Body ?? "";
            Assert.True(kitSaved.StartsWith("\"{"), kitSaved);   // the kit saved, as JSON
            Assert.Equal(2, Regex.Matches(WizardOfTheLine(so, "KitSalesOrderLineItem"), "class=\"kit-selection\"").Count);
        }
    }
}
