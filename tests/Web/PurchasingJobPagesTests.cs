using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using RecordType = FenneNix.RecordTypeEnum;

namespace Tests.Web
{
    /// <summary>Purchasing and inventory jobs as a signed-in user does them in the site, each through its page's action:
    /// a purchase order received in part and its receiver's lines edited and deleted, a count finished (after a mistake)
    /// and taken back, a reorder analysis and the order it makes, a purchase order cloned, a sales order's linked POs.</summary>
    [Collection("site")]
    public class PurchasingJobPagesTests
    {
        private readonly SiteFixture site;
        private string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public PurchasingJobPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }


        private static string Token(string body)
        {
            return Regex.Match(body ?? "", "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string Text(string body)
        {
            return Regex.Replace(Regex.Match(body ?? "", "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = path.Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects (also the address an editor's save answers with); fails on a notice.</summary>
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
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + Text(body) + body.Substring(0, Math.Min(300, body.Length)));
            return body;
        }

        /// <summary>A page's form as a browser posts it (text and hidden fields, checked boxes, chosen options, else a list's
        /// first entry), with the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            var fields = new Dictionary<string, string> { { "__RequestVerificationToken", Token(body) } };
            foreach (Match m in Regex.Matches(body, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked")) fields[m.Groups[2].Value] = System.Net.WebUtility.HtmlDecode(m.Groups[3].Value);
            foreach (Match m in Regex.Matches(body, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                fields[m.Groups[1].Value] = chosen.Success ? chosen.Groups[1].Value : Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]+)\"").Groups[1].Value;
            }
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            var form = new StringBuilder();
            foreach (var f in fields) form.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value)).Append('&');
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(body, "<form action=\"([^\"]*)\"").Groups[1].Value), form.ToString(), cookies);
        }

        private static int IdIn(string path)
        {
            return int.Parse(Regex.Match(path ?? "", "/(\\d+)\"?$").Groups[1].Value);
        }

        private int NewVendor(string name)
        {
            return IdIn(Submit(Open("/vendor/Edit/0"), "Name", name).Body);
        }

        /// <summary>An item of the group Parts (item/Add, then its edit form with the fields given).</summary>
        private int NewItem(string name, params string[] set)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return IdIn(Submit(edit, new[] { "Name", name }.Concat(set).ToArray()).Body);
        }

        /// <summary>An item added to a saved document as its line editor does (lineitem/AddItemToDoc, SaveItemToDoc).</summary>
        private void AddLine(int docNo, RecordType type, int item, string quantity, string cost = "0")
        {
            string query = "DocNo=" + docNo + "&TranType=" + (int)type + "&Id=" + item + "&Quantity=" + quantity;
            Assert.DoesNotContain("\"Title\":\"Error\"", Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + docNo + "&tranType=" + (int)type + "&parentId=0").Body);
            string saved = site.Post("/lineitem/SaveItemToDoc", query + "&Cost=" + cost + "&Price=" + cost, cookies).Body ?? "";
            Assert.True(saved.StartsWith("{") && !saved.Contains("\"Title\":\"Error\""), query + " -> " + saved);
        }

        private int SaveDoc(string controller, params string[] set)
        {
            SiteResponse saved = Submit(Open("/" + controller + "/Edit/0"), set);
            Assert.True(saved.Status == 302, controller + ": " + Text(saved.Body));
            return Opened(saved.Location);
        }

        /// <summary>The number of a document saved, whose page the browser goes on to.</summary>
        private int Opened(string details)
        {
            Open(details);
            return IdIn(details);
        }

        private int Stock(int item, string quantity)
        {
            int adjustment = SaveDoc("adjustment", "LocationRef", "10");
            AddLine(adjustment, RecordType.Adjustment, item, quantity);
            return adjustment;
        }

        /// <summary>A purchase order of the vendor with lines (item, quantity, cost ...) made through its pages.</summary>
        private int NewPO(int vendor, params object[] lines)
        {
            string add = Open("/purchaseorder/Add");
            string details = Submit(Open("/purchaseorder/Add", Submit(add, "VendorRef", vendor.ToString())), "LocationRef", "10").Location;
            int po = Opened(details);
            for (int i = 0; i + 2 < lines.Length; i += 3) AddLine(po, RecordType.PurchaseOrder, (int)lines[i], (string)lines[i + 1], (string)lines[i + 2]);
            return po;
        }

        /// <summary>The cell of a column in the row of an item in a details page's line table.</summary>
        private string Cell(string page, string item, string column)
        {
            string table = Regex.Match(page, "<table class=\"list-table line-items\">([\\s\\S]*?)</table>").Groups[1].Value;
            var head = Regex.Matches(table, "<th>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            string row = Regex.Matches(table, "<tr>([\\s\\S]*?)</tr>").Cast<Match>().Select(m => m.Value).FirstOrDefault(r => r.Contains(">" + item + "<"));
            Assert.True(row != null, item + " not in " + Text(table));
            if (head.IndexOf(column) < 0)  // a line's number and what its list leaves out (QuantityFilled): its own editor's
            {
                string editor = site.Get(System.Net.WebUtility.HtmlDecode(Regex.Match(row, "href=\"([^\"?]*)").Groups[1].Value), System.Net.WebUtility.HtmlDecode(Regex.Match(row, "href=\"[^\"?]*\\?([^\"]*)\"").Groups[1].Value), cookies).Body;
                return column == "Id" ? Regex.Match(row, "lineId=(\\d+)").Groups[1].Value : Regex.Match(editor, "id=\"" + column + "\" value=\"(\\d*)").Groups[1].Value;
            }
            return System.Net.WebUtility.HtmlDecode(Regex.Matches(row, "<td>([^<]*)</td>")[head.IndexOf(column)].Groups[1].Value);
        }

        private static string Field(string page, string name)
        {
            return Regex.Match(page, "<tr><th>" + name + "</th><td>([^<]*)</td>").Groups[1].Value;
        }

        /// <summary>The rows of a list (lists/getData) of the type and parent given, newest first.</summary>
        private JArray Rows(string query, string key = "Id")
        {
            string answer = site.Post("/lists/getData", query + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=" + key
                + "&Sorts.Fields[0].PropertyName=" + key + "&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=500", cookies).Body ?? "";
            Assert.True(answer.Contains("\"List\":["), query + ": " + answer);
            return (JArray)JObject.Parse(answer)["List"];
        }

        private static JToken Of(JArray rows, int item)
        {
            return rows.First(r => r["ItemRef"].HasValues && (int)r["ItemRef"]["Id"] == item);
        }

        /// <summary>The item's stock on hand (the inventory list), once the background recalculation shows the one expected.</summary>
        private decimal OnHand(int item, decimal expected)
        {
            decimal onHand = 0;
            for (int i = 0; i < 40 && (onHand = Rows("Type=Inventory").Where(r => r["ItemRef"].HasValues && (int)r["ItemRef"]["Id"] == item).Sum(r => (decimal)r["OnHand"])) != expected; i++)
                System.Threading.Thread.Sleep(250);
            return onHand;
        }

        /// <summary>A PO of 10 bolts and 4 nuts and its receiver made from the receiver page (receiver/Add with the PO).</summary>
        private int[] Received(out int bolt, out int nut)
        {
            int vendor = NewVendor("Bay Fasteners " + tag);
            bolt = NewItem("Bolt " + tag);
            nut = NewItem("Nut " + tag);
            int po = NewPO(vendor, bolt, "10", "2.5", nut, "4", "1.25");
            SiteResponse made = Submit(Open("/receiver/Add"), "VendorRef", vendor.ToString(), "POs", po.ToString());
            Assert.StartsWith("/receiver/Edit/", made.Location);
            return new[] { po, IdIn(made.Location) };
        }

        [Fact]
        public void PurchaseOrderReceivedInPartShowsWhatIsOpenAndOnHand()
        {
            int bolt, nut;
            int[] docs = Received(out bolt, out nut);
            string receiver = Open("/receiver/Details/" + docs[1]);
            Assert.Equal(2, Regex.Matches(receiver, "<td>(Bolt|Nut) " + tag + "</td>").Count);
            Assert.Equal("30.0000", Field(receiver, "TotalAmount"));
            // 6 of the 10 bolts came: the bolt line's quantity changed in its editor (lineitem/Edit), its form posted as rendered
            string editor = Open("/lineitem/Edit?docNo=" + docs[1] + "&tranType=2&lineId=" + Cell(receiver, "Bolt " + tag, "Id") + "&lineType=ReceiverLineItem");
            Open("/receiver/Details/" + docs[1], Submit(editor, "Quantity", "6"));
            string po = Open("/purchaseorder/Details/" + docs[0]);
            Assert.Equal("6", Cell(po, "Bolt " + tag, "QuantityFilled"));
            Assert.Equal("4", Cell(po, "Nut " + tag, "QuantityFilled"));
            Assert.Equal("", Cell(po, "Bolt " + tag, "VendorPartNo"));
            Assert.Equal(6m, OnHand(bolt, 6m));
            Assert.Equal(4m, OnHand(nut, 4m));
        }

        [Fact]
        public void ReceiverLineAndReceiverDeletedTakeTheirStockBack()
        {
            int bolt, nut;
            int[] docs = Received(out bolt, out nut);
            string receiver = Open("/receiver/Details/" + docs[1]);
            cookies = site.SignIn();   // a new session: the receiver is loaded again, not found in the session
            string answer = Get("/lineitem/DeleteLine?lineId=" + Cell(receiver, "Nut " + tag, "Id") + "&tranType=2&docNo=" + docs[1]).Body ?? "";
            Assert.True(answer.Contains("\"TotalRecords\"") && !answer.Contains("\"Message\""), answer);
            Assert.DoesNotContain("Nut " + tag, Open("/receiver/Details/" + docs[1]));
            Assert.Equal("0", Cell(Open("/purchaseorder/Details/" + docs[0]), "Nut " + tag, "QuantityFilled"));
            Assert.Equal(0m, OnHand(nut, 0m));
            Assert.Equal(10m, OnHand(bolt, 10m));
            // the receiver deleted from its order (purchaseorder/DeleteReceiver)
            answer = site.Post("/purchaseorder/DeleteReceiver", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(Open("/purchaseorder/Edit/" + docs[0])))
                + "&type=2&id=" + docs[1] + "&purchaseDocNo=" + docs[0], cookies).Body ?? "";
            Assert.Contains("\"Type\":" + (int)global::ELVODEX.NotificationTypeEnum.SaveResult + ",", answer);   // the notice that it is deleted
            Assert.Equal("0", Cell(Open("/purchaseorder/Details/" + docs[0]), "Bolt " + tag, "QuantityFilled"));
            Assert.Equal(0m, OnHand(bolt, 0m));
        }

        [Fact]
        public void CountFinishedAfterAMistakeNamesItsAdjustmentAndIsTakenBack()
        {
            int washer = NewItem("Washer " + tag, "StdCost", "2");
            Stock(washer, "12");
            int count = SaveDoc("count", "LocationRef", "10");
            Open("/count/Details/" + count);
            // finished with nothing counted: refused, and no adjustment is left behind
            Assert.StartsWith("/notification", Get("/count/Finalize?DocNo=" + count).Location);
            Assert.Equal("", Field(Open("/count/Details/" + count), "AdjustmentDocNo"));
            string id = (string)Of(Rows("Type=" + (int)RecordType.CountItem + "&ParentId=" + count), washer)["Id"];
            string line = Get("/countitem/g?nameId=" + count + "&id=" + id).Body ?? "";
            var form = new StringBuilder("QuantityCounted=9&DocNo=" + count + "&Id=" + id);
            foreach (string entity in new[] { "ItemRef", "BinRef", "UomRef" })
                form.Append("&" + entity + "=" + Regex.Match(line, "\"" + entity + "\":\\{\"Id\":(\\d+)").Groups[1].Value);
            Assert.Contains("\"NewId\":" + id, site.Post("/countitem/s", form.ToString(), cookies).Body);
            string adjustment = Field(Open("/count/Details/" + count, Get("/count/Finalize?DocNo=" + count)), "AdjustmentDocNo");
            string made = Open("/adjustment/Details/" + adjustment);
            Assert.Equal("-3.0000", Cell(made, "Washer " + tag, "Quantity"));
            Assert.Equal(9m, OnHand(washer, 9m));
            // taken back (count/Definalize): its adjustment goes, and the stock with it
            Assert.Equal("", Field(Open("/count/Definalize/" + count), "AdjustmentDocNo"));
            Assert.StartsWith("/notification", Get("/adjustment/Details/" + adjustment).Location);
            Assert.Equal(12m, OnHand(washer, 12m));
        }

        [Fact]
        public void ReorderAnalysisListsAnItemBelowItsReorderPointAndMakesItsOrder()
        {
            int vendor = NewVendor("Reorder Supply " + tag);
            int item = NewItem("Gasket " + tag, "ReorderPoint", "10", "ReorderAmount", "5");
            Assert.Contains("updated", Submit(Open("/itemvendor/Edit?parentType=1&nameId=" + item + "&id=0"), "VendorRef", vendor.ToString(), "Cost", "3", "IsDefault", "true").Body);
            Stock(item, "4");
            // the list's Purchasing link: reorderanalysis/Edit with rType 6, the form posted as rendered
            SiteResponse saved = Submit(Open("/reorderanalysis/Edit/?id=0&rType=6"), "Name", "Low stock " + tag, "VendorRef", vendor.ToString(), "ItemGroupRef", "", "ClassRef", "");
            Assert.True(saved.Status == 302, Text(saved.Body));
            int analysis = (int)Rows("Type=ReorderAnalysis").First(r => (string)r["Name"] == "Low stock " + tag)["Id"];
            for (int i = 0; i < 40 && Get("/reorderanalysis/Details/" + analysis).Status != 200; i++) System.Threading.Thread.Sleep(250);
            Assert.Equal("PurchaseOrder", Field(Open("/reorderanalysis/Details/" + analysis), "RecordType"));
            JArray suggested = Rows("Type=ReorderAnalysisResultItem&LayoutType=ChildList&ParentType=ReorderAnalysis&ParentId=" + analysis);
            Assert.Single(suggested);   // its own run's items only
            JToken row = Of(suggested, item);
            Assert.Equal(new[] { 4m, 10m, 5m }, new[] { (decimal)row["Available"], (decimal)row["ReorderPoint"], (decimal)row["OrderQuantity"] });   // the reorder amount (no maximum)
            Assert.Equal("true", Get("/reorderanalysis/CreateOrders?list=" + row["Id"] + "&id=" + analysis + "&rType=6&useSuggestedQty=false&addToExistingDoc=false&locId=10").Body);
            int made = (int)Rows("Type=PurchaseOrder", "DocNo").First(r => (int)r["VendorRef"]["Id"] == vendor)["DocNo"];
            string po = Open("/purchaseorder/Details/" + made);
            Assert.Equal("5", Cell(po, "Gasket " + tag, "Quantity"));
            Assert.Equal("3.0000", Cell(po, "Gasket " + tag, "Cost"));
        }

        [Fact]
        public void PurchaseOrderClonedWithItsLines()
        {
            int po = NewPO(NewVendor("Clone Metals " + tag), NewItem("Rod " + tag), "8", "1.5", NewItem("Tube " + tag), "2", "4");
            string clone = Open("/purchaseorder/clone/" + po);
            Assert.Contains("action=\"/purchaseorder/saveclone\"", clone);
            SiteResponse saved = Submit(clone);
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/purchaseorder/Details/"), Text(saved.Body));
            Assert.NotEqual(po, IdIn(saved.Location));
            string copy = Open(saved.Location);
            Assert.Equal("8", Cell(copy, "Rod " + tag, "Quantity"));
            Assert.Equal("2", Cell(copy, "Tube " + tag, "Quantity"));
            Assert.Equal("Open", Field(copy, "StatusRef"));
        }

        [Fact]
        public void SalesOrdersLinkedPurchaseOrderIsMade()
        {
            int vendor = NewVendor("Link Parts " + tag);
            int item = NewItem("Valve " + tag);
            Submit(Open("/itemvendor/Edit?parentType=1&nameId=" + item + "&id=0"), "VendorRef", vendor.ToString(), "Cost", "4", "IsDefault", "true");
            string name = "Link Buyer " + tag;
            int customer = IdIn(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body);
            string order = Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "CustomerPO", "L" + tag, "LocationRef", "10").Location;
            int so = Opened(order);
            AddLine(so, RecordType.SalesOrder, item, "3", "9");
            string made = Open("/purchaseorder/CreateLinkedPOs?recordType=7&docNos=" + so);
            Assert.Contains("<option value=\"" + vendor + "\" selected=\"selected\">", made);
            string po = Open("/purchaseorder/Details/" + Regex.Match(made, "name=\"DocNo\" id=\"DocNo\" value=\"(\\d+)\"").Groups[1].Value);
            Assert.Equal("3", Cell(po, "Valve " + tag, "Quantity"));
            Assert.Equal("4.0000", Cell(po, "Valve " + tag, "Cost"));
        }
    }
}
