using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>CRM and admin actions reached from their pages, each page's form posted as rendered: a lead converted from its
    /// page, a role cloned from its page, due reminders snoozed and dismissed from the home page, the CRM center opened from the
    /// activities, a custom field deleted from its page, an import job and its mapping deleted from the import page, and two
    /// sales orders' status changed from their list.</summary>
    [Collection("site")]
    public class CrmAdminPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public CrmAdminPagesTests(SiteFixture site)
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

        /// <summary>The fields of the page's first form posting to the action named, as a browser posts them: text and hidden
        /// fields, checked boxes, chosen options (else a list's first), with the given fields set; its address.</summary>
        private List<KeyValuePair<string, string>> Fields(string body, string action, out string url, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            Assert.True(form.Length > 0, "no form posting to " + action + " in " + body);
            url = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            var fields = new List<KeyValuePair<string, string>>();
            Match token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"");
            if (token.Success) fields.Add(new KeyValuePair<string, string>("__RequestVerificationToken", token.Groups[1].Value));
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"
                + "|<textarea name=\"([^\"]+)\"[^>]*>([^<]*)</textarea>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[7].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[7].Value, System.Net.WebUtility.HtmlDecode(m.Groups[8].Value)));
                else if (m.Groups[5].Success)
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
            return fields;
        }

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

        private static int NewId(string body, string path)
        {
            Match id = Regex.Match(body ?? "", path + "(\\d+)");
            Assert.True(id.Success, path + " not in " + body);
            return int.Parse(id.Groups[1].Value);
        }

        private static string Message(SiteResponse answer)
        {
            return (string)JObject.Parse(answer.Body)["Message"];
        }

        /// <summary>A task saved on the activity editor (its own form), due tomorrow, with its alarm as given; its id.</summary>
        private int NewTask(string subject, bool alarmDue = false)
        {
            var set = new List<string> { "Subject", subject, "DueDate", DateTime.Now.AddDays(1).ToString("MM/dd/yyyy") + " 9:00 AM" };
            if (alarmDue) set.AddRange(new[] { "IsAlarmed", "true", "ReminderDateTime", DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy") + " 8:00 AM" });
            return NewId(Submit(Open("/activity/Edit?actType=2"), "", set.ToArray()).Body, "activity/Details/");
        }

        [Fact]
        public void LeadConvertedFromItsPageOpensAsACustomer()
        {
            string name = "Lead " + tag;
            int lead = NewId(Submit(Open("/lead/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name).Body, "/lead/Details/");
            SiteResponse converted = Submit(Open("/lead/Details/" + lead), "ConvertToCustomer/" + lead);
            Assert.Equal("\"/customer/Details/" + lead + "\"", converted.Body);
            Assert.Contains("<h1>Customer - " + name + "</h1>", Open(JToken.Parse(converted.Body).ToString()));
        }

        [Fact]
        public void RoleClonedFromItsPageIsSavedAsANewRoleAndTheAdministratorsIsRefused()
        {
            string name = "Role " + tag;
            Assert.Equal("\"\"", Submit(Open("/role/edit"), "", "Name", name, "IsCustom", "true", "RecordTypeExceptions[0].RecordType", "120", "RecordTypeExceptions[0].Factor", "3").Body);
            string id = Regex.Match(Open("/role"), "redirectThroughLink/(\\d+)\\?type=800\">" + name + "<").Groups[1].Value;
            string clone = Open(Link(Open("/role/edit/" + id), "/role/Clone/"));
            Assert.Contains("name=\"Name\" id=\"Name\" value=\"" + name + "Clone\"", clone);
            Assert.Equal("\"\"", Submit(clone, "role/Edit").Body);
            string roles = Open("/role");
            Assert.Matches("redirectThroughLink/(\\d+)\\?type=800\">" + name + "Clone<", roles);
            Assert.NotEqual(id, Regex.Match(roles, "redirectThroughLink/(\\d+)\\?type=800\">" + name + "Clone<").Groups[1].Value);
            Assert.Contains("name=\"RecordTypeExceptions[0].Factor\" value=\"3\"", Open("/role/edit/" + Regex.Match(roles, "redirectThroughLink/(\\d+)\\?type=800\">" + name + "Clone<").Groups[1].Value));
            SiteResponse refused = Get(Link(Open("/role/edit/1"), "/role/Clone/"));
            Assert.Contains("Cannot clone admin", Get(refused.Location).Body);
        }

        [Fact]
        public void DueRemindersSnoozedAndDismissedFromTheHomePage()
        {
            string first = "Remind one " + tag, second = "Remind two " + tag;
            int one = NewTask(first, true), two = NewTask(second, true);
            string home = Open("/apphome");
            // the reminders as the home page loads them into its form, each row given a box named ids with the row's id
            string reminders = (string)JObject.Parse(Get("/apphome/reminderList").Body)["HTML"];
            Func<string, string> rowId = subject => Regex.Match(reminders, "<tr class=\"list-row\" data-id=\"(\\d+)\">(?:(?!</tr>)[\\s\\S])*>" + subject + "<").Groups[1].Value;
            Assert.Equal(new[] { one.ToString(), two.ToString() }, new[] { rowId(first), rowId(second) });
            DateTime before = DateTime.Now;
            Assert.Equal("The record has been updated.", Message(Submit(home, "reminderAction", "ids", rowId(first), "snooze", "true", "snoozeMinutes", "15")));
            Assert.Equal("The record has been updated.", Message(Submit(home, "reminderAction", "ids", rowId(second), "snooze", "false")));
            JObject snoozed = JObject.Parse(Get("/activity/g?nameId=0&modelType=1050&trantype=0&actType=2&id=" + one).Body);
            JObject dismissed = JObject.Parse(Get("/activity/g?nameId=0&modelType=1050&trantype=0&actType=2&id=" + two).Body);
            DateTime at = ((DateTime)snoozed["ReminderDateTime"]).ToLocalTime();
            Assert.True(at > before.AddMinutes(14) && at < DateTime.Now.AddMinutes(16) && (bool)snoozed["IsAlarmed"], snoozed.ToString());
            Assert.False((bool)dismissed["IsAlarmed"]);
            reminders = Get("/apphome/reminderList").Body;
            Assert.DoesNotContain(first, reminders);
            Assert.DoesNotContain(second, reminders);
        }

        [Fact]
        public void CrmCenterOpensFromTheActivitiesAndListsTheOpenOnes()
        {
            string name = "CRM " + tag, open = "Open call " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name).Body, "/customer/Details/");
            // the customer's activity form (activity/childEdit), due later than any other so that it leads the list
            NewId(Submit(Open("/activity/childEdit?nameId=" + customer + "&id=0&tranType=120&actType=2&modelType=1050"), "", "Subject", open,
                "DueDate", DateTime.Now.AddYears(5).ToString("MM/dd/yyyy") + " 10:00").Body, "\"NewId\":");
            string center = Open(Link(Open("/activity"), "/activity/CRMCenter"));
            Assert.Contains(">" + open + "</a>", center);
            Assert.Contains("/utils/redirectThroughLink/" + customer + "?type=120\">Customer: " + name + "</a>", center);   // the first's record
            Assert.DoesNotContain("<h3>GetGuid</h3>", center);
        }

        [Fact]
        public void CustomFieldDeletedFromItsPage()
        {
            string caption = "Region " + tag;
            int id = (int)JObject.Parse(Submit(Open("/customfield?type=Customer"), "customfield/save", "Caption", caption).Body)["Id"];
            string page = Open(Link(Open("/customfield?type=Customer"), "/customfield/Index/" + id + "?"));
            Assert.Equal("The record has been deleted.", Message(Submit(page, "customfield/delete/" + id)));
            Assert.DoesNotContain(caption, Open("/customfield?type=Customer"));
        }

        [Fact]
        public void ImportJobAndItsMappingDeletedFromTheImportPage()
        {
            string boundary = "----" + Guid.NewGuid().ToString("N"), url, name = "Imp " + tag;
            var body = new System.Text.StringBuilder();
            foreach (var field in Fields(Open("/import/createJob"), "createJob", out url, "RecordType", "120"))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"records.csv\"\r\nContent-Type: text/csv\r\n\r\n"
                + "Name,CompanyName\r\n" + name + "," + name + "\r\n--" + boundary + "--\r\n");
            int job = NewId(site.Post(url, body.ToString(), cookies).Body, "/import/startImport/");
            string map = "map " + tag;
            int mapping = int.Parse(Submit(Open("/import/startImport/" + job), "saveMapping", "name", map).Body);
            string page = Open("/import/startImport/" + job);
            Assert.Contains("name=\"id\" value=\"" + mapping + "\"", page);
            Assert.Equal("true", Submit(page, "deleteImportMapping").Body);
            page = Open("/import/startImport/" + job);
            Assert.DoesNotContain("deleteImportMapping", page);
            SiteResponse deleted = Submit(page, "deleteImport");
            Assert.Equal("/import", deleted.Location);
            Assert.DoesNotContain("/import/startImport/" + job + "\"", Open("/import", deleted));
        }

        [Fact]
        public void TwoSalesOrdersChangeStatusFromTheirList()
        {
            string name = "Batch " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "/customer/Details/");
            var orders = Enumerable.Range(0, 2).Select(i => NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "B" + i + tag, "LocationRef", "10").Location, "/salesorder/Details/")).ToList();
            string list = Open("/salesorder");
            string url, approved = Regex.Match(list, "<option value=\"(\\d+)\">Approved<").Groups[1].Value;
            // the page's script: one JSON call a ticked row, its box's value the ncid, the key values' fields as keyValues
            foreach (int order in orders)
            {
                Assert.Contains("<input type=\"checkbox\" name=\"ncid\" value=\"" + order + "\" />", list);
                var fields = Fields(list, "performBatchAction", out url, "StatusRef", approved).ToDictionary(f => f.Key, f => f.Value);
                string answer = site.Post(url, new JObject { { "ncid", order }, { "recordType", int.Parse(fields["recordType"]) }, { "batchAction", int.Parse(fields["batchAction"]) },
                    { "keyValues", new JObject { { "StatusRef", fields["StatusRef"] } } } }.ToString(), cookies).Body;
                Assert.Equal("The record has been updated.", (string)JObject.Parse(answer)["Message"]);
            }
            foreach (int order in orders)
                Assert.Contains("<tr><th>StatusRef</th><td>Approved</td></tr>", Open("/salesorder/Details/" + order));
        }
    }
}
