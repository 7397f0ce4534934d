using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A work order put in production from its page's status links and then finished, a purchase order started from
    /// its vendor's page, a vendor added to an item from the item's page and used for a sales order's purchase orders.</summary>
    [Collection("site")]
    public class ProductionVendorPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ProductionVendorPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Text(string body)
        {
            return Regex.Replace(Regex.Match(body ?? "", "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects (and the address an editor's save answers with); fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : (page.Body ?? "").StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Text(Get(to).Body));
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\"") && !body.Contains("<h1>Error</h1>"), path + ": " + page.Status + " " + Text(body));
            return body;
        }

        /// <summary>The page's form as a browser posts it (text and hidden fields, checked boxes, chosen options, else a list's
        /// first), with the given fields set, posted to its action.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            var fields = new Dictionary<string, string> { { "__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value } };
            foreach (Match m in Regex.Matches(body, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked")) fields[m.Groups[2].Value] = WebUtility.HtmlDecode(m.Groups[3].Value);
            foreach (Match m in Regex.Matches(body, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                Match first = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]+)\"");
                if (chosen.Success || first.Success) fields[m.Groups[1].Value] = chosen.Success ? chosen.Groups[1].Value : first.Groups[1].Value;
            }
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            string form = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return site.Post(WebUtility.HtmlDecode(Regex.Match(body, "<form action=\"([^\"]*)\"").Groups[1].Value), form, cookies);
        }

        /// <summary>The address of the page's link named so.</summary>
        private static string Link(string page, string name, string cls = "")
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"" + cls + ">" + Regex.Escape(name) + "<");
            Assert.True(link.Success, "no link " + name);
            return WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static string Field(string page, string name)
        {
            return Regex.Match(page, "<tr><th>" + name + "</th><td>([^<]*)</td>").Groups[1].Value;
        }

        private static int IdIn(string path)
        {
            return int.Parse(Regex.Match(path ?? "", "/(\\d+)\"?$").Groups[1].Value);
        }

        private JArray Rows(string type, string key = "Id")
        {
            string answer = site.Post("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=" + key
                + "&Sorts.Fields[0].PropertyName=" + key + "&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=500", cookies).Body ?? "";
            Assert.True(answer.Contains("\"List\":["), type + ": " + answer);
            return (JArray)JObject.Parse(answer)["List"];
        }

        /// <summary>A column of the inventory rows of each item, once the recalculation run after a change shows the ones expected.</summary>
        private decimal[] Stock(string column, decimal[] expected, params int[] items)
        {
            decimal[] now = null;
            for (int i = 0; i < 40 && (now == null || !now.SequenceEqual(expected)); i++)
            {
                if (now != null) System.Threading.Thread.Sleep(250);
                JArray rows = Rows("Inventory");
                now = items.Select(it => rows.Where(r => r["ItemRef"].HasValues && (int)r["ItemRef"]["Id"] == it).Sum(r => (decimal)r[column])).ToArray();
            }
            return now;
        }

        private int NewItem(string name, string group = "Parts")
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return IdIn(Submit(edit, "Name", name).Body);
        }

        private int NewVendor(string name)
        {
            return IdIn(Submit(Open("/vendor/Edit/0"), "Name", name).Body);
        }

        /// <summary>An item added to a saved document as its line editor does (lineitem/AddItemToDoc, SaveItemToDoc).</summary>
        private void AddLine(string controller, int tranType, int doc, int item, string quantity, string cost = "0")
        {
            Open("/" + controller + "/Details/" + doc);
            Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            string saved = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Price=" + cost + "&Cost=" + cost, cookies).Body ?? "";
            Assert.True(saved.StartsWith("{") && !saved.Contains("\"Title\":\"Error\""), saved);
        }

        /// <summary>The cell of a column in the row of an item in a details page's line table.</summary>
        private string Cell(string page, string item, string column)
        {
            string table = Regex.Match(page, "<table class=\"list-table line-items\">([\\s\\S]*?)</table>").Groups[1].Value;
            var head = Regex.Matches(table, "<th>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            string row = Regex.Matches(table, "<tr>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).FirstOrDefault(r => r.Contains(">" + item + "<"));
            Assert.True(row != null, item + " not in " + Text(table));
            if (head.IndexOf(column) < 0)  // what the line's list leaves out (QuantityFilled): its own editor's
            {
                string editor = site.Get(WebUtility.HtmlDecode(Regex.Match(row, "href=\"([^\"?]*)").Groups[1].Value), WebUtility.HtmlDecode(Regex.Match(row, "href=\"[^\"?]*\\?([^\"]*)\"").Groups[1].Value), cookies).Body;
                return Regex.Match(editor, "id=\"" + column + "\" value=\"(\\d*)").Groups[1].Value;
            }
            return WebUtility.HtmlDecode(Regex.Matches(row, "<td>([^<]*)</td>")[head.IndexOf(column)].Groups[1].Value);
        }

        /// <summary>The id of the record a form's save action answered with (a notice whose NewId is the record's).</summary>
        private static int NewId(SiteResponse answer)
        {
            int id = (int)JToken.Parse(answer.Body)["NewId"];
            Assert.True(id > 0, answer.Body);
            return id;
        }

        /// <summary>The work order's status link of its details page followed (workorder/changeStatus), its details page after.</summary>
        private string ChangeStatus(int wo, string status)
        {
            string answer = Get(Link(Open("/workorder/Details/" + wo), status, " class=\"change-status\"")).Body ?? "";
            Assert.True(answer.Contains("currentStepId"), status + ": " + answer);
            return Open("/workorder/Details/" + wo);
        }

        [Fact]
        public void TwoStepWorkOrderInProductionStaysOpenAllocatedUntilFinished()
        {
            int assembly = NewItem("Frame " + tag, "Assemblies"), part1 = NewItem("Rail " + tag), part2 = NewItem("Clip " + tag);
            int bom = (int)Rows("BOM").First(r => (int)r["ItemRef"]["Id"] == assembly)["Id"];
            Submit(Open("/profile/e?rectype=Step&id=0"), "Name", "Weld " + tag, "LocationRef", "10");   // a second step, after Assembly
            string stepEditor = Open("/bom/EditBOMStep?id=0&nameId=" + bom);
            int step = NewId(Submit(stepEditor, "StepRef", Regex.Match(stepEditor, "<option value=\"(\\d+)\">Weld " + tag + "<").Groups[1].Value, "TimeToComplete", "1"));
            string component = Open("/bom/EditBOMComponent?id=0&nameId=" + step);
            NewId(Submit(component, "ItemRef", part1.ToString(), "QuantityPer", "2"));
            NewId(Submit(component, "ItemRef", part2.ToString(), "QuantityPer", "3"));
            Assert.Equal(2, Regex.Matches(Open("/bom/ChildList?parentType=5026&nameId=" + bom), "data-id=").Count);
            int adjustment = IdIn(Submit(Open("/adjustment/Edit/0"), "LocationRef", "10").Location);
            AddLine("adjustment", 1, adjustment, part1, "10");
            AddLine("adjustment", 1, adjustment, part2, "20");
            Assert.Equal(new[] { 0m, 10m, 20m }, Stock("OnHand", new[] { 0m, 10m, 20m }, assembly, part1, part2));

            SiteResponse saved = Submit(Open("/workorder/Add", Submit(Open("/workorder/Add"), "ItemRef", assembly.ToString())), "QuantityOrdered", "3");
            int wo = IdIn(saved.Location);
            Assert.Contains("currentStepId", Get(Link(Open("/workorder/Details/" + wo), "Allocate", " class=\"json-action\"")).Body);
            Assert.Equal("Ready", Field(ChangeStatus(wo, "Ready"), "StatusRef"));
            string inProduction = ChangeStatus(wo, "In Production");
            Assert.Equal(new[] { "In Production", "False" }, new[] { Field(inProduction, "StatusRef"), Field(inProduction, "IsClosed") });
            Assert.Equal(new[] { 6m, 9m }, Stock("Allocated", new[] { 6m, 9m }, part1, part2));   // still allocated, not taken
            Assert.Equal(new[] { 0m, 10m, 20m }, Stock("OnHand", new[] { 0m, 10m, 20m }, assembly, part1, part2));

            Open("/workorder/Details/" + wo, Submit(Open("/workorder/Edit/" + wo), "Quantity", "3"));   // the quantity produced
            Assert.Equal("True", Field(ChangeStatus(wo, "Finished"), "IsClosed"));
            Assert.Equal(new[] { 3m, 4m, 11m }, Stock("OnHand", new[] { 3m, 4m, 11m }, assembly, part1, part2));
        }

        [Fact]
        public void PurchaseOrderStartedFromItsVendorsPageOpensIsListedAndReceives()
        {
            int vendor = NewVendor("Harbor Supply " + tag), item = NewItem("Pin " + tag);
            string editor = Open(Link(Open("/vendor/Details/" + vendor), "New purchase order"));
            Assert.Matches("<select name=\"BillAddressRef\"[^>]*>\\s*<option value=\"\\d+\">", editor);   // the vendor's pay-to address
            string details = Submit(editor, "LocationRef", "10").Location;
            int po = IdIn(details);
            Assert.Contains("Harbor Supply " + tag, Open(details));
            Assert.Contains(Rows("PurchaseOrder", "DocNo"), r => (int)r["DocNo"] == po);
            AddLine("purchaseorder", 6, po, item, "5", "2");
            SiteResponse received = Submit(Open("/receiver/Add"), "VendorRef", vendor.ToString(), "POs", po.ToString());
            Assert.Contains("Pin " + tag, Open("/receiver/Details/" + IdIn(received.Location)));
            Assert.Equal("5", Cell(Open(details), "Pin " + tag, "QuantityFilled"));
        }

        [Fact]
        public void VendorAddedOnTheItemsPageIsUsedForASalesOrdersPurchaseOrders()
        {
            int vendor = NewVendor("Valley Parts " + tag), item = NewItem("Spring " + tag);
            string added = Submit(Open(Link(Open("/item/Details/" + item), "Add vendor")), "VendorRef", vendor.ToString(), "VendorPartNo", "VP" + tag, "Cost", "4", "IsDefault", "true").Body;
            Assert.Contains("updated", added);
            string tab = WebUtility.HtmlDecode(Regex.Match(Open("/item/Details/" + item), "href=\"(/itemvendor/ChildList[^\"]*)\"").Groups[1].Value);
            Assert.Contains("VP" + tag, Open(tab));
            string name = "Valley Buyer " + tag;
            int customer = IdIn(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body);
            int so = IdIn(Submit(Open(Link(Open("/customer/Details/" + customer), "New sales order")), "CustomerPO", "V" + tag, "LocationRef", "10").Location);
            AddLine("salesorder", 7, so, item, "3", "9");
            string made = Open(Link(Open("/salesorder/Details/" + so), "Create purchase orders"));
            Assert.Contains("<option value=\"" + vendor + "\" selected=\"selected\">", made);
            string po = Open("/purchaseorder/Details/" + Regex.Match(made, "name=\"DocNo\" id=\"DocNo\" value=\"(\\d+)\"").Groups[1].Value);
            Assert.Equal(new[] { "3", "4.0000" }, new[] { Cell(po, "Spring " + tag, "Quantity"), Cell(po, "Spring " + tag, "Cost") });
        }
    }
}
