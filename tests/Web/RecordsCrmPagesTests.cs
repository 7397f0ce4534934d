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
    /// <summary>Records, their child lists and the CRM pages as a signed-in user works them: contacts deleted, addresses, kits,
    /// bins, lots, item customers, reminders, the calendar, recurring events, the home page and CSV imports, each through the
    /// page's own form (posted as rendered, some fields filled in) or the call its page makes.</summary>
    [Collection("site")]
    public class RecordsCrmPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public RecordsCrmPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        private static string Field(string page, string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(page, "name=\"" + Regex.Escape(name) + "\" (?:type=\"hidden\" |id=\"[^\"]*\" )?value=\"([^\"]*)\"").Groups[1].Value);
        }

        private static string Text(string html)
        {
            return Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html ?? "", "<[^>]*>", " ")), "\\s+", " ");
        }

        /// <summary>The page after its redirects; fails on a server error or an error notice.</summary>
        private string Open(string path)
        {
            string[] asked = path.Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 3 && page.Status == 302 && page.Location != null; i++)
            {
                string[] to = page.Location.Split('?');
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("class=\"notification") && !body.Contains("An error occurred while processing your request"),
                path + ": " + page.Status + " " + Text(Regex.Match(body, "<body[\\s\\S]*|^[\\s\\S]{0,400}").Value));
            return body;
        }

        /// <summary>The fields of the page's form whose action contains the given text, as a browser posts them (text, hidden
        /// and file-less fields, checked boxes, the selected or first option, text areas), with the given fields changed.</summary>
        private List<KeyValuePair<string, string>> Form(string page, string action, out string url, params string[] changes)
        {
            Match form = Regex.Matches(page, "<form action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>").Cast<Match>().First(m => m.Groups[1].Value.Contains(action));
            url = form.Groups[1].Value;
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\"|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\""
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"true\" checked=\"checked\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>|<textarea name=\"([^\"]+)\"[^>]*>([^<]*)</textarea>"))
            {
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                fields.Add(new KeyValuePair<string, string>(f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value + f.Groups[6].Value + f.Groups[8].Value,
                    f.Groups[5].Success ? "true" : WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value + f.Groups[9].Value)));
            }
            for (int i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(p => p.Key == changes[i]);
                fields.Add(new KeyValuePair<string, string>(changes[i], changes[i + 1]));
            }
            return fields;
        }

        private SiteResponse Submit(string page, string action, params string[] changes)
        {
            string url;
            var fields = Form(page, action, out url, changes);
            return site.Post(url, string.Join("&", fields.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))), cookies);
        }

        private string NewCustomer(string name)
        {
            SiteResponse saved = Submit(Open("/customer/Edit/0"), "/customer/", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria");
            return Regex.Match(saved.Body ?? "", "/customer/Details/(\\d+)").Groups[1].Value;
        }

        /// <summary>An item of the given group (item/Add, then its edit form as rendered).</summary>
        private string NewItem(string name, string group)
        {
            string add = Open("/item/Add");
            SiteResponse edit = Submit(add, "/item/", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value);
            SiteResponse saved = Submit(edit.Body, "/item/", "Name", name, "FullName", name, "Price", "12.5");
            return Regex.Match(saved.Body ?? "", "^\"/item/Details/(\\d+)\"$").Groups[1].Value;
        }

        private string Json(SiteResponse answer, string key)
        {
            return (string)JObject.Parse(answer.Body)[key];
        }

        /// <summary>An event (activity/s, as the activity editor posts it) on the calendar of the signed-in user.</summary>
        private string NewEvent(string subject, DateTime due, params string[] more)
        {
            string form = "BaseType=1&ModelType=1050&ParentId=0&ParentType=0&recordTypeId=1050&IsNew=true&nccheckboxprops=IsAlarmed,IsRecurring,IsAllDay,IsClosed"
                + "&AssignedToRef=38&TypeRef=1&Id=0&Subject=" + Uri.EscapeDataString(subject) + "&DueDate=" + Uri.EscapeDataString(due.ToString("MM/dd/yyyy HH:mm"))
                + "&EndDate=" + Uri.EscapeDataString(due.AddHours(1).ToString("MM/dd/yyyy HH:mm"));
            for (int i = 0; i < more.Length; i += 2) form += "&" + more[i] + "=" + Uri.EscapeDataString(more[i + 1]);
            string id = Json(site.Post("/activity/s", form, cookies), "NewId");
            Assert.NotEqual("0", id);
            return id;
        }

        private string Calendar(DateTime from, DateTime to)
        {
            return site.Get("/apphome/GetCalendarData", "startDate=" + from.ToString("yyyy-MM-dd") + "&endDate=" + to.ToString("yyyy-MM-dd"), cookies).Body;
        }

        [Fact]
        public void ContactDeletedFromItsCustomer()
        {
            string customer = NewCustomer(Unique("Acme"));
            string name = Unique("Ann");
            SiteResponse saved = Submit(Open("/contact/childEdit?nameId=" + customer + "&id=0"), "/contact/", "Name", name, "FirstName", "Ann");
            string id = Regex.Match(saved.Body ?? "", "\"NewId\":(\\d+)").Groups[1].Value;   // contact/s: the saved notice and the new id
            Assert.Contains(name, Open("/contact/ChildList?nameId=" + customer));
            string token = Field(Open("/contact/childEdit?nameId=" + customer + "&id=" + id), "__RequestVerificationToken");
            Assert.Equal("The record has been deleted.", Json(site.Post("/contact/deleteRecord", "__RequestVerificationToken=" + Uri.EscapeDataString(token) + "&nameId=" + customer + "&id=" + id, cookies), "Message"));
            Assert.DoesNotContain(name, Open("/contact/ChildList?nameId=" + customer));
        }

        [Fact]
        public void ContactLookupWithARequisitionParentOffersItsCustomersContacts()
        {
            string customer = NewCustomer(Unique("Acme"));
            string name = Unique("Ann");
            Submit(Open("/contact/childEdit?nameId=" + customer + "&id=0"), "/contact/", "Name", name, "FirstName", "Ann");
            // contacts looked up by name with a requisition as the parent and its customer as nameId (lists/autocompleteLookup)
            string offered = site.Get("/lists/autocompleteLookup", "recordsPerPage=10&recordType=" + (int)FenneNix.RecordTypeEnum.Contact + "&parentType="
                + (int)FenneNix.RecordTypeEnum.Requisition + "&nameId=" + customer + "&searchTerm=" + Uri.EscapeDataString(name), cookies).Body;
            Assert.Equal(name, (string)JArray.Parse(offered).Single()["label"]);
        }

        [Fact]
        public void CustomerGetsASecondAddressAndListsBoth()
        {
            var docks = new List<string>();
            var customers = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                customers.Add(NewCustomer(Unique("Acme")));
                docks.Add(Unique("Dock"));
                SiteResponse saved = Submit(Open("/address/Edit?parentType=120&nameId=" + customers[i] + "&id=0"), "/address/", "Name", docks[i], "Addr1", "9 Dock Rd", "City", "Dallas");
                Assert.Equal("The record has been updated.", Json(saved, "Message"));
                Assert.NotEqual("0", Json(saved, "NewId"));
            }
            string list = Text(Open("/address/ChildList?parentType=120&nameId=" + customers[0]));
            Assert.Contains(docks[0] + " 9 Dock Rd Dallas", list);
            Assert.Contains("Primary", list);
            Assert.DoesNotContain(docks[1], list);  // the list of one customer's addresses
        }

        [Fact]
        public void KitOpensThenListsItsTwoComponents()
        {
            string kit = NewItem(Unique("Kit"), "Kits");
            Open("/item/Details/" + kit);  // a kit with no components yet opens
            string bolt = Unique("Bolt"), nut = Unique("Nut");
            var components = new List<string>();
            foreach (var part in new[] { new[] { "Frame", NewItem(bolt, "Parts") }, new[] { "Wheels", NewItem(nut, "Parts") } })
            {
                string component = Json(Submit(Open("/kit/EditKitComponent?id=0&nameId=" + kit), "/kit/", "Name", part[0], "Type", "1"), "NewId");
                Assert.NotEqual("0", component);
                Assert.NotEqual("0", Json(Submit(Open("/kit/EditKitSelection?id=0&nameId=" + component), "/kit/", "ItemRef", part[1], "QuantityPer", "2"), "NewId"));
                components.Add(component);
            }
            string details = Text(Open("/item/Details/" + kit));
            Assert.Contains(bolt, details);
            Assert.Contains(nut, details);
            string list = Text(Open("/kit/ChildList?parentType=210&nameId=" + kit));
            Assert.True(list.IndexOf("Frame", StringComparison.Ordinal) >= 0 && list.IndexOf("Frame", StringComparison.Ordinal) < list.IndexOf("Wheels", StringComparison.Ordinal), list);
            // a rule of no earlier component is refused with the record it looked for
            string rule = site.Post("/kit/SaveRules", "componentId=" + components[1] + "&preCompId=0&preCompItemId=0&compItemIds=" + kit, cookies).Body;
            Assert.Contains("Record cannot be found: " + components[1] + "/0/0, KitVariableRule.", rule);
        }

        [Fact]
        public void BinListOfALocationSortedByName()
        {
            string zeta = Unique("Z-bin"), alpha = Unique("A-bin");
            foreach (string bin in new[] { zeta, alpha })
                Assert.Equal("The record has been updated.", Json(Submit(Open("/bins/Edit?nameId=10&id=0"), "/bins/", "Name", bin), "Message"));
            string list = Text(Open("/bins/ChildList?nameId=10"));
            Assert.True(list.IndexOf(alpha, StringComparison.Ordinal) >= 0 && list.IndexOf(alpha, StringComparison.Ordinal) < list.IndexOf(zeta, StringComparison.Ordinal), list);
        }

        [Fact]
        public void LotOfAnItemSavedWithItsItemAndListed()
        {
            string item = NewItem(Unique("Nut"), "Parts"), lot = Unique("LOT");
            SiteResponse saved = Submit(Open("/lotorserial/Edit/0"), "/lotorserial/", "LotOrSerialNo", lot, "ItemRef", item);
            Assert.Equal(item, Field(Open(saved.Location.Replace("Details", "Edit")), "ItemRef"));
            Assert.Contains(lot, Open("/lotorserial/ChildList?nameId=" + item));
        }

        [Fact]
        public void ItemCustomerListsThePartNumber()
        {
            string item = NewItem(Unique("Bolt"), "Parts"), customer = NewCustomer(Unique("Acme")), part = Unique("CPN");
            Assert.Equal("The record has been updated.", Json(Submit(Open("/itemcustomer/Edit?nameId=" + item + "&id=0"), "/itemcustomer/",
                "CustomerRef", customer, "CustomerPartNo", part, "ItemRef.Id", item), "Message"));
            Assert.Contains(part, Open("/itemcustomer/ChildList?nameId=" + item));
        }

        [Fact]
        public void ChildListsOfActivitiesOpen()
        {
            string customer = NewCustomer(Unique("Acme"));
            string subject = Unique("Call back");
            NewEvent(subject, DateTime.Now.AddDays(2), "RelatedToEntityType", "Customer", "RelatedToEntityRef", customer);
            Assert.Contains(subject, Open("/activity/ChildList?parentType=120&nameId=" + customer + "&rType=Activity"));
            Open("/activity/CRMCenter");
            Assert.Contains("Telephone", Open("/lists/fl/ActivityType"));
        }

        [Fact]
        public void RemindersListWhatIsDue()
        {
            string due = Unique("Due"), later = Unique("Later");
            NewEvent(due, DateTime.Now.AddHours(1), "IsAlarmed", "true", "ReminderDateTime", DateTime.Now.AddMinutes(-5).ToString("MM/dd/yyyy HH:mm"));
            NewEvent(later, DateTime.Now.AddDays(3), "IsAlarmed", "true", "ReminderDateTime", DateTime.Now.AddDays(2).ToString("MM/dd/yyyy HH:mm"));
            string reminders = site.Get("/apphome/reminderList", "", cookies).Body;
            Assert.Contains("\"Subject\":\"" + due + "\"", reminders);
            Assert.DoesNotContain(later, reminders);
        }

        [Fact]
        public void CalendarWindowShowsItsTwoEvents()
        {
            string one = Unique("Visit"), two = Unique("Demo"), outside = Unique("Fair");
            DateTime start = DateTime.Today.AddDays(40);
            NewEvent(one, start.AddDays(1).AddHours(9));
            NewEvent(two, start.AddDays(3).AddHours(14));
            NewEvent(outside, start.AddDays(20).AddHours(9));
            string window = Calendar(start, start.AddDays(7));
            Assert.Contains(one, window);
            Assert.Contains(two, window);
            Assert.DoesNotContain(outside, window);
            Assert.Contains(two, site.Get("/apphome/GetScheduleData", "startDate=" + start.ToString("yyyy-MM-dd") + "&endDate=" + start.AddDays(7).ToString("yyyy-MM-dd"), cookies).Body);
        }

        [Fact]
        public void DailySeriesShownAndDeleted()
        {
            string series = Unique("Standup");
            DateTime first = DateTime.Today.AddDays(50);
            string master = NewEvent(series, first.AddHours(9), "IsRecurring", "true", "RecurrenceSettings.FrequencyType", "1", "RecurrenceSettings.OptionFrequency", "1",
                "RecurrenceSettings.Frequency", "1", "RecurrenceSettings.StartDate", first.ToString("MM/dd/yyyy"), "RecurrenceSettings.EndDate", first.AddDays(2).ToString("MM/dd/yyyy"));
            Assert.Equal(3, Regex.Matches(Calendar(first, first.AddDays(7)), Regex.Escape(series)).Count);
            Assert.Equal("\"success\"", site.Get("/activity/deleteSeries", "masterId=" + master, cookies).Body);
            Assert.DoesNotContain(series, Calendar(first, first.AddDays(7)));
        }

        [Fact]
        public void WeeklySeriesStopsAtItsEndDate()
        {
            // Fridays until the Tuesday of the third week: the last Friday falls after the end date
            DateTime sunday = DateTime.Today.AddDays(7 - (int)DateTime.Today.DayOfWeek);
            var weekly = new FenneNix.ScheduleRecurrence { FrequencyType = FenneNix.ScheduleFrequencyTypeEnum.Weekly, Weekdays = { DayOfWeek.Friday }, StartDate = sunday, EndDate = sunday.AddDays(16) };
            List<DateTime> dates = weekly.GetRecurringDates(sunday);
            Assert.NotEmpty(dates);
            Assert.All(dates, d => Assert.True(d <= weekly.EndDate, d.ToString("d")));
        }

        [Fact]
        public void HomeCountsOpenActivitiesAndLinksTheTerms()
        {
            NewEvent(Unique("Open"), DateTime.Now.AddDays(4));
            Assert.NotEqual("0", Regex.Match(Open("/apphome"), "<span class=\"open-activities\">(\\d+)</span>").Groups[1].Value);
            SiteResponse beta = site.Get("/home/BetaAgreement", "", cookies);
            Assert.Equal("/home/TermsOfUse", beta.Location);
            Assert.Equal(302, site.Get("/home/TermsOfUse", "", cookies).Status);
        }

        /// <summary>The CSV imported through the import pages: createJob's form with the file, startImport's mapping form
        /// (its mapping, or the one given) and its import form; the job page once the import has finished.</summary>
        private string Import(string recordType, string csv, string mapping = null)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N"), url;
            var body = new StringBuilder();
            foreach (var field in Form(Open("/import/createJob"), "createJob", out url, "RecordType", recordType))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"records.csv\"\r\nContent-Type: text/csv\r\n\r\n" + csv + "\r\n--" + boundary + "--\r\n");
            string job = Regex.Match(site.Post(url, body.ToString(), cookies).Body ?? "", "^\"/import/startImport/(\\d+)\"$").Groups[1].Value;
            Assert.NotEqual("", job);
            string page = Open("/import/startImport/" + job);
            Assert.Matches("^\\d+$", Submit(page, "saveMapping", "name", Unique("map"), "mapping", mapping ?? Form(page, "saveMapping", out url).First(f => f.Key == "mapping").Value).Body);
            Assert.Equal(job, Submit(page, "importData").Body);
            for (int i = 0; i < 60 && !Text(page).Contains("IsFinished True"); i++)
            {
                System.Threading.Thread.Sleep(500);
                page = Open("/import/startImport/" + job);
            }
            return Text(page);
        }

        [Fact]
        public void CsvOfTwoCustomersImportedAndItsBadRowShown()
        {
            string a = Unique("Imp A"), b = Unique("Imp B");
            string job = Import("Customer", "Name,CompanyName,City\r\n" + a + "," + a + ",Peoria\r\n" + b + "," + b + ",Macomb\r\n" + a + "," + a + ",Joliet\r\n");
            Assert.Contains("Inserts 2", job);
            Assert.Contains("Errors 1", job);
            Assert.Contains("Full name must be unique.", job);
            string list = site.Post("/lists/getData", "Type=Customer&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Name"
                + "&Sorts.Fields[0].PropertyName=Id&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=50", cookies).Body;
            Assert.Contains(a, list);
            Assert.Contains(b, list);
        }

        [Fact]
        public void CsvOfTwoItemsImported()
        {
            string a = Unique("Imp Bolt"), b = Unique("Imp Nut");
            string job = Import("Item", "Name,Price,Uom,Group,Type\r\n" + a + ",3.5,ea,Parts,Part\r\n" + b + ",4.5,ea,Parts,Part\r\n",
                "[{\"ColumnName\":\"Name\",\"PropertyName\":\"Name\"},{\"ColumnName\":\"Price\",\"PropertyName\":\"Price\"},{\"ColumnName\":\"Uom\",\"PropertyName\":\"UomRef\"},"
                + "{\"ColumnName\":\"Group\",\"PropertyName\":\"ItemGroupRef\"},{\"ColumnName\":\"Type\",\"PropertyName\":\"Type\"}]");
            Assert.Contains("Inserts 2", job);
            Assert.Contains("Errors 0", job);
        }
    }
}
