using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>The purchasing, production and inventory records as a signed-in user makes them in the site: each saved
    /// through its edit form's POST action (the fields its page shows, a few filled in), then its details page and its
    /// edit page opened again and its list's rows (lists/getData) asked, each without an error notice or a server error.</summary>
    [Collection("site")]
    public class InventoryRecordPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public InventoryRecordPagesTests(SiteFixture site)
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

        /// <summary>A page after its redirects (the JSON address an editor's save answers with is followed too); fails
        /// on a notice, the error page or another status, and on the expected text missing.</summary>
        private string Open(string path, string expected = null, SiteResponse page = null)
        {
            string[] asked = path.Split('?');
            page = page ?? site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : page.Body != null && page.Body.StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + to + ": " + Text(Get(to).Body) + Log());
                page = Get(to);
                path = to;
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("<h1>Error</h1>") && !body.Contains("notification-error") && !body.StartsWith("{"),
                path + ": " + page.Status + " " + (body.StartsWith("{") ? body : Text(body)) + Log());
            if (expected != null) Assert.True(body.Contains(expected), path + " shows no " + expected + ": " + Text(body));
            return body;
        }

        /// <summary>The end of the application's log, where the program writes the error behind a notice.</summary>
        private string Log()
        {
            string text = "";
            foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(site.Root, "Temp", "logs"), "ELVODEX-*.log"))
                text += System.IO.File.ReadAllText(file);
            int error = Math.Max(text.LastIndexOf(" ERROR ", StringComparison.Ordinal), text.LastIndexOf("Code: ", StringComparison.Ordinal) - 300);
            return "\n" + (error < 0 ? "" : text.Substring(error, Math.Min(1500, text.Length - error))) + "\n...\n" + text.Substring(Math.Max(0, text.Length - 1500));
        }

        private SiteResponse Get(string path)
        {
            string[] asked = path.Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>The form of a page as a browser posts it: its text and hidden fields, checked boxes and chosen options,
        /// with the given fields set; posted to the form's action.</summary>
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
            string action = System.Net.WebUtility.HtmlDecode(Regex.Match(body, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(action, form.ToString(), cookies);
        }

        private string Rows(string type, string column = "DocNo")
        {
            string rows = site.Post("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=" + column
                + "&Sorts.Fields[0].PropertyName=" + column + "&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=50", cookies).Body ?? "";
            Assert.True(rows.Contains("\"List\":["), type + " rows: " + rows + Log());
            return rows;
        }

        /// <summary>A purchase order's received state in its list's row (FilledStatus: 0 nothing, 1 part, 2 all received).</summary>
        private string Filled(int po)
        {
            return Regex.Match(Rows("PurchaseOrder"), "\"FilledStatus\":(\\d)(?:(?!\"FilledStatus\").)*?\"DocNo\":" + po + ",").Groups[1].Value;
        }

        private static int IdIn(string path)
        {
            return int.Parse(Regex.Match(path, "/(\\d+)$").Groups[1].Value);
        }

        private int NewVendor(string name)
        {
            SiteResponse saved = Submit(Open("/vendor/Edit/0", "name=\"Name\""), "Name", name);
            string details = saved.Body.Trim('"');
            Assert.True(details.StartsWith("/vendor/Details/"), "vendor save: " + saved.Body);
            Assert.Contains(name, Open(details));
            return IdIn(details);
        }

        private int NewItem(string name, string group)
        {
            string add = Open("/item/Add", "name=\"Type\"");
            string edit = Open("/item/Add", null, Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            SiteResponse saved = Submit(edit, "Name", name);
            string details = saved.Body.Trim('"');
            Assert.True(details.StartsWith("/item/Details/"), "item save: " + Text(saved.Body) + Log());
            Assert.Contains(name, Open(details));
            return IdIn(details);
        }

        /// <summary>An item added to a saved document as its line editor does: lineitem/AddItemToDoc gives the line to add
        /// (JSON), lineitem/SaveItemToDoc saves it with the quantity.</summary>
        private void AddLine(int docNo, global::FenneNix.RecordTypeEnum type, int item, string quantity)
        {
            string tranType = ((int)type).ToString();
            string line = site.Get("/lineitem/AddItemToDoc", "id=" + item + "&docNo=" + docNo + "&tranType=" + tranType + "&parentId=0", cookies).Body ?? "";
            var form = new StringBuilder("DocNo=" + docNo + "&TranType=" + tranType + "&Quantity=" + quantity);
            var seen = new HashSet<string> { "DocNo", "TranType", "Quantity" };
            foreach (Match m in Regex.Matches(line, "\"(\\w+)\":(\"[^\"]*\"|[-\\d.]+|true|false)"))
                if (seen.Add(m.Groups[1].Value)) form.Append('&').Append(m.Groups[1].Value).Append('=').Append(Uri.EscapeDataString(m.Groups[2].Value.Trim('"')));
            string saved = site.Post("/lineitem/SaveItemToDoc", form.ToString(), cookies).Body ?? "";
            Assert.True(saved.StartsWith("{") && !saved.Contains("\"Title\":\"Error\""), "line of " + type + ": " + line + " -> " + saved + Log());
        }

        /// <summary>A new document saved through its edit form (the page given), then its details page and edit page opened
        /// and its row found in its list; its number.</summary>
        private int SaveDoc(string controller, string edit, string listType, params string[] set)
        {
            SiteResponse saved = Submit(edit, set);
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/" + controller + "/Details/"), controller + " save: " + saved.Status + " " + saved.Location + " " + Text(saved.Body) + Log());
            int docNo = IdIn(saved.Location);
            Open(saved.Location);
            Open("/" + controller + "/Edit/" + docNo);
            Assert.Contains("\"DocNo\":" + docNo, Rows(listType));
            return docNo;
        }

        [Fact]
        public void VendorReturnSavedShowsAndReopens()
        {
            int vendor = NewVendor("Dock Returns Ltd");
            string add = Open("/vendorreturn/Add", "name=\"VendorRef\"");
            int doc = SaveDoc("vendorreturn", Open("/vendorreturn/Add", "name=\"IsNew\" value=\"true\"", Submit(add, "VendorRef", vendor.ToString())), "VendorReturn");
            Assert.Contains("Dock Returns Ltd", Open("/vendorreturn/Details/" + doc));
            Delete(global::FenneNix.RecordTypeEnum.VendorReturn, doc, "VendorReturn");
        }

        /// <summary>A document deleted by its list's delete link (lists/deleteRecord); it is gone from its list's rows.</summary>
        private void Delete(global::FenneNix.RecordTypeEnum type, int docNo, string listType)
        {
            string answer = site.Get("/lists/deleteRecord", "type=" + (int)type + "&id=" + docNo + "&Paging.PageNumber=1&Paging.RecordsPerPage=50&Paging.TotalRecords=1", cookies).Body ?? "";
            Assert.True(answer.Contains("\"TotalRecords\":"), type + " delete: " + answer + Log());
            Assert.DoesNotContain("\"DocNo\":" + docNo + ",", Rows(listType));
        }

        [Fact]
        public void AdjustmentSavedWithALineShowsAndReopens()
        {
            int item = NewItem("Copper Wire", "Parts");
            int doc = SaveDoc("adjustment", Open("/adjustment/Edit/0", "name=\"IsNew\" value=\"true\""), "Adjustment");
            AddLine(doc, global::FenneNix.RecordTypeEnum.Adjustment, item, "3");
            Open("/adjustment/Details/" + doc, "Copper Wire");
        }

        [Fact]
        public void CountSavedShowsAndReopens()
        {
            SaveDoc("count", Open("/count/Edit/0", "name=\"IsNew\" value=\"true\""), "Count");
        }

        [Fact]
        public void ValueAdjustmentSavedShowsAndReopens()
        {
            SaveDoc("valueadjustment", Open("/valueadjustment/Edit/0", "name=\"IsNew\" value=\"true\""), "ValueAdjustment");
        }

        [Fact]
        public void WorkOrderOfAnAssemblySavedShowsAndReopens()
        {
            int item = NewItem("Gate Assembly", "Assemblies");
            string add = Open("/workorder/Add", "name=\"ItemRef\"");
            int doc = SaveDoc("workorder", Open("/workorder/Add", "name=\"Id\"", Submit(add, "ItemRef", item.ToString())), "WorkOrder");
            Assert.Contains("Gate Assembly", Open("/workorder/Details/" + doc));
        }

        [Fact]
        public void PurchaseOrderSavedShowsItsLineAndReopens()
        {
            int vendor = NewVendor("Harbour Metals");
            int item = NewItem("Steel Plate", "Parts");
            string add = Open("/purchaseorder/Add", "name=\"VendorRef\"");
            SiteResponse saved = Submit(Open("/purchaseorder/Add", "name=\"IsNew\" value=\"true\"", Submit(add, "VendorRef", vendor.ToString())));
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/purchaseorder/Details/"), "PO save: " + saved.Status + " " + Text(saved.Body) + Log());
            int po = IdIn(saved.Location);
            AddLine(po, global::FenneNix.RecordTypeEnum.PurchaseOrder, item, "5");
            Assert.Contains("Steel Plate", Open(saved.Location, "Harbour Metals"));
            Open("/purchaseorder/Edit/" + po, "<td>Steel Plate</td>");
            Assert.Contains("\"DocNo\":" + po, Rows("PurchaseOrder"));
        }

        [Fact]
        public void ReceiverOfThePurchaseOrderTakesItsLineAndReopens()
        {
            int vendor = NewVendor("Pier Fasteners");
            int item = NewItem("Hex Bolt", "Parts");
            string add = Open("/purchaseorder/Add", "name=\"VendorRef\"");
            SiteResponse saved = Submit(Open("/purchaseorder/Add", null, Submit(add, "VendorRef", vendor.ToString())));
            int po = IdIn(saved.Location);
            AddLine(po, global::FenneNix.RecordTypeEnum.PurchaseOrder, item, "7");
            Assert.Equal("/purchaseorder/Details/" + po, Submit(Open("/purchaseorder/Edit/" + po)).Location);

            string receive = Open("/receiver/Add", "name=\"VendorRef\"");
            string edit = Open("/receiver/Add", "name=\"DocNo\"", Submit(receive, "VendorRef", vendor.ToString(), "POs", po.ToString()));
            int doc = SaveDoc("receiver", edit, "Receiver");
            Assert.Contains("Hex Bolt", Open("/receiver/Details/" + doc, "Pier Fasteners"));
            Assert.Equal("2", Filled(po));
            // deleted, the receiver's lines go with it: its purchase order counts nothing received again (sp_UpdatePOShipped)
            Delete(global::FenneNix.RecordTypeEnum.Receiver, doc, "Receiver");
            Assert.Equal("0", Filled(po));
            // a vendor's receivers-and-returns list starts either document of the vendor (receiver/AddFromVendor)
            Open("/receiver/AddFromVendor?vendId=" + vendor + "&type=" + (int)global::FenneNix.RecordTypeEnum.VendorReturn, "name=\"IsNew\" value=\"true\"");
        }

        [Fact]
        public void VendorAndItemSavedShowAndReopen()
        {
            int vendor = NewVendor("Quay Supplies");
            Open("/vendor/Edit/" + vendor, "value=\"Quay Supplies\"");
            Assert.Contains("Quay Supplies", Rows("Vendor", "Id"));

            int item = NewItem("Brass Hinge", "Parts");
            Open("/item/Edit/" + item, "value=\"Brass Hinge\"");
            Assert.Contains("Brass Hinge", Rows("Item", "Id"));
        }
    }
}
