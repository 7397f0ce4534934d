using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The CRM and setup pages as a signed-in user works them: each page's own form posted as rendered (its
    /// fields and their values as the action parses them, some filled in), then the saved record read back: activities
    /// and a time entry on their parent, attached files downloaded as sent, a custom field defined and filled in, a
    /// profile record, company preference sections and a sales order line's editor.</summary>
    [Collection("site")]
    public class CrmFormPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public CrmFormPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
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

        /// <summary>The page after its redirects; fails on a server error or an error notice.</summary>
        private string Open(string path)
        {
            SiteResponse page = Get(path);
            for (int i = 0; i < 3 && page.Status == 302 && page.Location != null; i++) page = Get(page.Location);
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("class=\"notification notification-error") && !body.Contains("An error occurred while processing your request"),
                path + ": " + page.Status + " " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim());
            return body;
        }

        /// <summary>The page's first form as a browser posts it (text and hidden fields, checked boxes, selected options),
        /// with the given fields changed: its action and fields.</summary>
        private static List<KeyValuePair<string, string>> Fields(string page, out string action, params string[] changes)
        {
            Match form = Regex.Match(page, "<form action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, "no form");
            action = WebUtility.HtmlDecode(form.Groups[1].Value);
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\"|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\""
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"true\" checked=\"checked\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                fields.Add(new KeyValuePair<string, string>(f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value + f.Groups[6].Value,
                    f.Groups[5].Success ? "true" : WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value)));
            }
            for (int i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(p => p.Key == changes[i]);
                fields.Add(new KeyValuePair<string, string>(changes[i], changes[i + 1]));
            }
            return fields;
        }

        private SiteResponse Submit(string page, params string[] changes)
        {
            string action;
            var fields = Fields(page, out action, changes);
            return site.Post(action, string.Join("&", fields.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))), cookies);
        }

        /// <summary>The form posted with a file in its input "file", as a browser uploads it (multipart/form-data).</summary>
        private SiteResponse Upload(string page, string fileName, string content)
        {
            Assert.Contains("<input type=\"file\" name=\"file\"", page);
            string action, boundary = "----crm" + Guid.NewGuid().ToString("N");
            var body = new StringBuilder();
            foreach (var p in Fields(page, out action))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.Key + "\"\r\n\r\n" + p.Value + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n");
            System.Threading.Thread.Sleep(1100);  // FileValidationUtility refuses a second upload within a second
            return site.Post(action, body.ToString(), cookies);
        }

        private static JObject Json(SiteResponse answer)
        {
            Assert.True(answer.Status == 200 && answer.Body.StartsWith("{"), answer.Status + " " + answer.Body);
            return JObject.Parse(answer.Body);
        }

        private static int NewId(SiteResponse answer)
        {
            int id = (int)Json(answer)["NewId"];
            Assert.True(id > 0, answer.Body);
            return id;
        }

        private string NewCustomer()
        {
            string name = Unique("Crm");
            SiteResponse saved = Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria");
            string id = Regex.Match(saved.Body ?? "", "^\"/customer/Details/(\\d+)\"$").Groups[1].Value;
            Assert.True(id != "", saved.Status + " " + saved.Body);
            return id;
        }

        /// <summary>An item of the group Parts, as item/Add and its edit form make it.</summary>
        private string NewItem(string name)
        {
            SiteResponse group = site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Fields(Open("/item/Add"), out _).First().Value)
                + "&Type=" + Regex.Match(Open("/item/Add"), "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies);
            string id = Regex.Match(Submit(group.Body, "Name", name, "FullName", name, "Price", "12.5").Body ?? "", "/item/Details/(\\d+)").Groups[1].Value;
            Assert.True(id != "", name);
            return id;
        }

        [Fact]
        public void ActivitiesSavedThroughTheCustomersFormAndTheEditPageOnTheCustomer()
        {
            string customer = NewCustomer(), call = Unique("Call"), note = Unique("Note");
            // childEdit posts ParentType as the number activity/s parses, BaseType/ModelType, and no Invitees.* to set
            int id = NewId(Submit(Open("/activity/childEdit?nameId=" + customer + "&id=0&tranType=120&actType=2&modelType=1050"), "Subject", call));
            JObject saved = Json(Get("/activity/g?nameId=" + customer + "&modelType=1050&trantype=120&actType=2&id=" + id));
            Assert.Equal(call, (string)saved["Subject"]);
            Assert.Equal(customer, (string)saved["RelatedToEntityRef"]["Id"]);

            SiteResponse edited = Submit(Open("/activity/Edit?id=0&actType=5"), "Subject", note, "RelatedToEntityType", "120", "RelatedToEntityRef", customer);
            string noteId = Regex.Match(edited.Body ?? "", "^\"/activity/Details/(\\d+)").Groups[1].Value;
            Assert.True(noteId != "", edited.Body);
            saved = Json(Get("/activity/g?nameId=0&modelType=1050&trantype=0&actType=5&id=" + noteId));
            Assert.Equal(note, (string)saved["Subject"]);
            Assert.Equal(customer, (string)saved["RelatedToEntityRef"]["Id"]);

            // the record an activity relates to, made in its dialog: a lead is saved as a lead (lead/s)
            string lead = Unique("Lead");
            NewId(Submit(Open("/activity/CustomerLeadEditDialog?isLead=true"), "Name", lead, "FullName", lead, "CompanyName", lead));
            Assert.Contains(lead, site.Post("/lists/getData", "Type=Lead&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=FullName"
                + "&Sorts.Fields[0].PropertyName=FullName&Pagings.PageNumber=1&Pagings.RecordsPerPage=500", cookies).Body);
        }

        [Fact]
        public void TimeEntrySavedThroughItsFormOnTheWorkOrder()
        {
            string memo = Unique("Time");
            // the form posts the work order's type (TranType) as the number timeentry/s parses
            int id = NewId(Submit(Open("/timeentry/Edit?docNo=1&id=0&trantype=3"), "Memo", memo, "StartDate", "12/11/2026 09:00", "EndDate", "12/11/2026 11:30"));
            JObject saved = Json(Get("/timeentry/g?id=" + id));
            Assert.Equal(memo, (string)saved["Memo"]);
            Assert.Equal(2.5m, (decimal)saved["Hours"]);
            Assert.Equal(3, (int)saved["TranType"]);
            Assert.Equal(1, (int)saved["DocNo"]);
        }

        [Fact]
        public void FileAttachedThroughItsFormDownloadsAsSent()
        {
            string customer = NewCustomer();
            string content = new string(Enumerable.Range(1, 127).Select(c => (char)c).ToArray()) + Guid.NewGuid();
            int id = NewId(Upload(Open("/attachment/Edit?nameId=" + customer + "&id=0&trantype=120"), "notes.bin", content));
            JObject saved = Json(Get("/attachment/GetData?nameId=" + customer + "&trantype=120&id=" + id));
            Assert.Equal(120, (int)saved["RecordType"]);
            Assert.Equal(content.Length, (int)saved["Size"]);
            SiteResponse file = Get("/attachment/OpenFile?fileGuid=" + saved["FileGuid"]);
            Assert.Equal(200, file.Status);
            Assert.Equal(content, file.Body);
        }

        [Fact]
        public void AnEventsFilesListedInItsPopupAndDeleted()
        {
            string customer = NewCustomer(), tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            string eventForm = Open("/activity/childEdit?nameId=" + customer + "&id=0&tranType=120&actType=1&modelType=1050");
            int first = NewId(Submit(eventForm, "Subject", "Event A " + tag, "DueDate", "12/20/2026 10:00", "EndDate", "12/20/2026 11:00"));
            int other = NewId(Submit(eventForm, "Subject", "Event B " + tag, "DueDate", "12/21/2026 10:00", "EndDate", "12/21/2026 11:00"));
            var files = new List<int>();
            foreach (string name in new[] { "a-", "b-" })
                files.Add(NewId(Upload(Open("/attachment/Edit?nameId=" + first + "&id=0&trantype=1050"), name + tag + ".txt", "file " + name)));
            NewId(Upload(Open("/attachment/Edit?nameId=" + other + "&id=0&trantype=1050"), "c-" + tag + ".txt", "file c"));

            string popup = Get("/activity/GetActivityAttachmentPopHTML?parentType=1050&nameId=" + first + "&rType=1050").Body;
            Assert.Contains("a-" + tag, popup);
            Assert.Contains("b-" + tag, popup);
            Assert.DoesNotContain("c-" + tag, popup);

            // its file and folder removed (FileManagement.DeleteFileAndFolder, a path with '/')
            Assert.Equal(1, (int)Json(Get("/attachment/deleteRecord?id=" + files[0]))["Type"]);
            popup = Get("/activity/GetActivityAttachmentPopHTML?parentType=1050&nameId=" + first + "&rType=1050").Body;
            Assert.DoesNotContain("a-" + tag, popup);
            Assert.Contains("b-" + tag, popup);
        }

        [Fact]
        public void CustomFieldDefinedOnItsPageAndFilledInOnACustomer()
        {
            string caption = Unique("Region"), customer = NewCustomer();
            // /customfield shows the table's next free field; save answers the field defined
            JObject field = Json(Submit(Open("/customfield?type=Customer"), "Caption", caption));
            Assert.Equal(caption, (string)field["Caption"]);
            string key = "CustomField." + field["Name"];
            Assert.Contains(caption, Get("/customfield/getCFList?tbl=Customer").Body);

            string edit = Open("/customer/Edit/" + customer);
            Assert.Contains("name=\"" + key + "\"", edit);
            Assert.Equal(200, Submit(edit, key, "North Ridge").Status);
            Assert.Contains("name=\"" + key + "\" id=\"" + key + "\" value=\"North Ridge\"", Open("/customer/Edit/" + customer));
        }

        [Fact]
        public void ProfileRecordSavedThroughItsEditorReopensSaved()
        {
            string name = Unique("Maker");
            // opened as profile/e?rectype=…, its form posts to profile/s (a profile list's record), whose notice names the new record
            int saved = (int)Json(Submit(Open("/profile/e?rectype=Manufacturer&id=0"), "Name", name))["NewId"];
            Assert.True(saved > 0);
            Assert.Contains("name=\"Name\" id=\"Name\" value=\"" + name + "\"", Open("/profile/e/Manufacturer/" + saved));
        }

        [Fact]
        public void RoleReopensWithItsRightsAndKeepsThemWhenSavedAsShown()
        {
            string name = Unique("Role");
            Assert.Equal("\"\"", Submit(Open("/role/edit"), "Name", name, "IsCustom", "true", "RecordTypeExceptions[0].RecordType", "120",
                "RecordTypeExceptions[0].Factor", "3", "RecordTypeExceptions[1].RecordType", "100", "RecordTypeExceptions[1].Factor", "1").Body);
            string id = Regex.Match(Open("/role"), "redirectThroughLink/(\\d+)\\?type=800\">" + name + "<").Groups[1].Value;
            string page = Open("/role/edit/" + id);
            Assert.Contains("name=\"RecordTypeExceptions[1].Factor\" value=\"1\"", page);
            Assert.Equal("\"\"", Submit(page, "Description", "edited", "RecordTypeExceptions[0].Factor", "31").Body);
            page = Open("/role/edit/" + id);
            Assert.Contains("name=\"RecordTypeExceptions[0].Factor\" value=\"31\"", page);
            Assert.Contains("name=\"RecordTypeExceptions[1].RecordType\" value=\"100\"", page);
        }

        [Fact]
        public void CompanyPreferenceSectionsSavedAsShown()
        {
            string page = Submit(Open("/companypref/activity"), "EnableCalendarEvents", "0").Body;
            Assert.Contains("class=\"message\">The record has been updated", page);
            Assert.Contains("id=\"EnableCalendarEvents\" value=\"0\"", page);
            Submit(Open("/companypref/activity"), "EnableCalendarEvents", "1");

            // a section of the menu with its preferences, every one shown with a value, saved as shown
            string accounting = Open("/companypref/accounting");
            Assert.Contains("id=\"QBVer\" value=\"US\"", accounting);
            Assert.Contains("class=\"message\">The record has been updated", Submit(accounting).Body);
        }

        [Fact]
        public void WorkOrderRoutingPreferenceSavedInItsOwnSection()
        {
            Assert.Contains("id=\"WORoutingScanBins\" value=\"1\"", Submit(Open("/companypref/worouting"), "WORoutingScanBins", "1").Body);
        }

        [Fact]
        public void ItemCloneTakesTheVendorsAndAnImageItsItem()
        {
            string item = NewItem(Unique("Bolt")), vendor = Unique("Supplier"), partNo = Unique("VP");
            SiteResponse saved = Submit(Open("/vendor/Edit/0"), "Name", vendor);
            string vendorId = Regex.Match(saved.Body ?? "", "/vendor/Details/(\\d+)").Groups[1].Value;
            Assert.True(vendorId != "", saved.Body);
            NewId(Submit(Open("/itemvendor/Edit?parentType=101&nameId=" + item + "&id=0"), "VendorRef", vendorId, "VendorPartNo", partNo, "Cost", "1.15"));

            // the clone page posts the item it copies (CopyFromId): the new item gets its vendors' part numbers and costs
            string clone = Regex.Match(Submit(Open("/item/clone/" + item), "Name", Unique("Clone"), "FullName", Unique("Clone")).Body ?? "", "/item/Details/(\\d+)").Groups[1].Value;
            Assert.True(clone != "" && clone != item);
            Assert.Contains(partNo, site.Post("/lists/getData", "Type=ItemVendor&Filters.FilterLogic=&Filters.Fields[0].PropertyName=ItemRef.Id&Filters.Fields[0].FilterValueArray=" + clone
                + "&Filters.Fields[0].FieldType=ncInt&Columns[0].DisplayOrder=1&Columns[0].PropertyName=VendorPartNo&Sorts.Fields[0].PropertyName=VendorPartNo&Pagings.PageNumber=1&Pagings.RecordsPerPage=50", cookies).Body);

            // an image uploaded on the item's image form is the item's (ItemRef.Id)
            int image = NewId(Upload(Open("/itemimage/Edit?nameId=" + item + "&id=0"), "bolt.txt", "bolt " + Guid.NewGuid()));
            Assert.Equal(item, (string)Json(Get("/itemimage/g?nameId=" + item + "&id=" + image))["ItemRef"]["Id"]);
        }

        [Fact]
        public void SalesOrderLineEditedOnItsPage()
        {
            // lineitem/Edit renders a line under its type's name: each line editor it asks for stands there
            foreach (string type in new[] { "SalesOrderLineItem", "PurchaseOrderLineItem", "ShipDocLineItem", "ReceiverLineItem", "TransferLineItem", "AdjustmentLineItem", "ValueAdjustmentLineItem" })
                Assert.Null(site.Host.Compile("~/Views/lineitem/" + type.ToLower() + ".cshtml"));

            string customer = NewCustomer(), itemId = NewItem(Unique("Widget")), description = Unique("Blue");
            SiteResponse order = Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "CustomerPO", Unique("PO"), "LocationRef", "10");
            string so = Regex.Match(order.Location ?? "", "/salesorder/Details/(\\d+)").Groups[1].Value;
            Open("/salesorder/Details/" + so);
            Get("/lineitem/AddItemToDoc?id=" + itemId + "&docNo=" + so + "&tranType=7&parentId=0");
            string line = (string)Json(site.Post("/lineitem/SaveItemToDoc", "DocNo=" + so + "&TranType=7&Id=" + itemId + "&Quantity=4&Price=12.5", cookies))["Id"];

            string editor = "/lineitem/Edit?docNo=" + so + "&tranType=7&lineId=" + line + "&lineType=RegularSalesOrderLineItem";
            SiteResponse saved = Submit(Open(editor), "Description", description);
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/salesorder/details/" + so, StringComparison.OrdinalIgnoreCase), saved.Status + " " + saved.Location);
            Assert.Contains("value=\"" + description + "\"", Open(editor));
        }
    }
}
