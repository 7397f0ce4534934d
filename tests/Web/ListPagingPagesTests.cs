using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Lists paged, sorted, searched and kept as a saved layout, as the list's script (Scripts/ncList.js) does it
    /// from the state and addresses the page renders under the list (Views/Shared/_listPaging): lists/getHtml for a page, a sort
    /// and a search, saveLayout and deleteLayout; the CRM center's activities; the home page's reminders by reminderList's pages.</summary>
    [Collection("site")]
    public class ListPagingPagesTests
    {
        private static readonly string customers = "Pg" + Guid.NewGuid().ToString("N").Substring(0, 6);
        private static bool made;
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ListPagingPagesTests(SiteFixture site)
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
            return body;
        }

        /// <summary>The page's first form as a browser posts it (text and hidden fields, checked boxes, chosen options), with the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*\"[\\s\\S]*?</form>").Value;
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
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>An attribute of the list's paging block (_listPaging), HTML-decoded.</summary>
        private static string Pager(string page, string attribute)
        {
            Match found = Regex.Match(page, "<div class=\"list-paging\"[^>]*? " + attribute + "=\"([^\"]*)\"");
            Assert.True(found.Success, "no " + attribute + " under the list");
            return System.Net.WebUtility.HtmlDecode(found.Groups[1].Value);
        }

        /// <summary>The list's state as the page renders it for its script.</summary>
        private static JObject State(string page)
        {
            return JObject.Parse(Pager(page, "data-list"));
        }

        /// <summary>The list as the script asks getHtml for it: the state, at a page, sorted or searched, saved when asked.</summary>
        private JObject Html(string page, JObject state)
        {
            string answer = site.Post(Pager(page, "data-get-html"), state.ToString(Newtonsoft.Json.Formatting.None), cookies).Body;
            Assert.True(answer.Contains("\"HTML\""), answer);
            return JObject.Parse(answer);
        }

        private static JObject Search(string page, JObject state, string term)
        {
            ((JArray)state["Filters"]["Fields"]).Add(new JObject { ["PropertyName"] = Pager(page, "data-search-by"), ["Operator"] = 12, ["FilterValueArray"] = term, ["IsSearchBy"] = true, ["IsSaved"] = false });
            return state;
        }

        private static JObject Sort(JObject state, string property, int direction)
        {
            state["Sorts"] = new JObject { ["Fields"] = new JArray { new JObject { ["PropertyName"] = property, ["Direction"] = direction } } };
            return state;
        }

        /// <summary>The first cell's text of each row of a list's rows.</summary>
        private static List<string> Rows(string rows)
        {
            return Regex.Matches(rows, "<tr class=\"list-row\"[^>]*>\\s*<td>(?:<a [^>]*>)?([^<]*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
        }

        /// <summary>The 12 customers of the check, made once through the customer's edit form.</summary>
        private string Customers()
        {
            lock (customers)
            {
                for (int i = 1; !made && i <= 12; i++)
                {
                    string name = customers + " " + i.ToString("00");
                    Assert.Matches("^\"/customer/Details/\\d+\"$", Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name).Body);
                }
                made = true;
            }
            return Open("/lists/fl/Customer");
        }

        [Fact]
        public void TwelveCustomersShowTenThenTheOtherTwoOnTheNextPage()
        {
            string list = Customers();
            JObject first = Html(list, Search(list, State(list), customers));
            Assert.Equal(10, Rows((string)first["HTML"]).Count);
            Assert.Equal(2, (int)first["Pagings"]["NumberOfPages"]);
            JObject state = Search(list, State(list), customers);
            state["Pagings"]["PageNumber"] = 2;
            JObject next = Html(list, state);
            Assert.Equal(new[] { customers + " 11", customers + " 12" }, Rows((string)next["HTML"]));
            Assert.Equal(12, (int)next["Pagings"]["TotalRecords"]);
        }

        [Fact]
        public void SortByNameReversesAndASearchListsOneCustomerAlone()
        {
            string list = Customers();
            List<string> ascending = Rows((string)Html(list, Sort(Search(list, State(list), customers), "FullName", 1))["HTML"]);
            List<string> descending = Rows((string)Html(list, Sort(Search(list, State(list), customers), "FullName", 2))["HTML"]);
            Assert.Equal(customers + " 01", ascending[0]);
            Assert.Equal(customers + " 12", descending[0]);
            Assert.Equal(new[] { customers + " 07" }, Rows((string)Html(list, Search(list, State(list), customers + " 07"))["HTML"]));
            Assert.Contains(customers + " 07", site.Post(Pager(list, "data-filter-text"), Search(list, State(list), customers + " 07").ToString(), cookies).Body);
        }

        [Fact]
        public void ListSortedAndSavedReopensSortedAndASecondLayoutDeletedLeavesTheFirst()
        {
            string list = Customers();
            var saved = new List<int>();
            try
            {
                Assert.Equal(0, (int)State(list)["SavedLayoutId"]);
                JObject sorted = Html(list, Sort(State(list), "FullName", 2));   // the script sorts, then saves the list as shown
                JObject state = State(list);
                state["Sorts"] = sorted["Sorts"];
                saved.Add((int)JObject.Parse(site.Post(Pager(list, "data-save-layout"), state.ToString(), cookies).Body)["SavedLayoutId"]);
                string reopened = Open("/lists/fl/Customer");
                Assert.Equal(saved[0], (int)State(reopened)["SavedLayoutId"]);
                Assert.Equal(2, (int)State(reopened)["Sorts"]["Fields"][0]["Direction"]);
                Assert.Equal("true", Pager(reopened, "data-own-layout"));
                JObject second = State(reopened);
                second["SavedLayoutId"] = 0;   // the script saves the list shown as a new layout of the user's
                saved.Add((int)JObject.Parse(site.Post(Pager(reopened, "data-save-layout"), second.ToString(), cookies).Body)["SavedLayoutId"]);
                Assert.Equal(saved[1], (int)State(Open("/lists/fl/Customer"))["SavedLayoutId"]);
                Assert.Equal("1", site.Post(Pager(reopened, "data-delete-layout"), "{\"savedLayoutId\":" + saved[1] + ",\"recordType\":120,\"layoutType\":0}", cookies).Body);
                saved.RemoveAt(1);
                JObject left = State(Open("/lists/fl/Customer"));
                Assert.Equal(saved[0], (int)left["SavedLayoutId"]);
                Assert.Equal(2, (int)left["Sorts"]["Fields"][0]["Direction"]);
            }
            finally
            {
                foreach (int id in saved)
                    site.Get("/lists/deleteLayout", "savedLayoutId=" + id + "&recordType=120&layoutType=0", cookies);
            }
        }

        [Fact]
        public void ReorderAnalysisSavedFromItsListsNewIsFoundOnItsPages()
        {
            string list = "";
            for (int i = 1; i <= 11; i++)   // named to sort after the others (the list's Name Desc), the last past the first page
            {
                list = Open("/reorderanalysis", Submit(Open(Regex.Match(Open("/reorderanalysis"), "<a href=\"(/reorderanalysis/Edit/[^\"]*)\" class=\"add\"").Groups[1].Value),
                    "Name", "Aa " + tag + " " + i.ToString("00"), "ItemGroupRef", "", "ClassRef", ""));
                for (int w = 0; w < 60 && Get("/reorderanalysis/IsAnyJobRunning").Body != "false"; w++) System.Threading.Thread.Sleep(500);   // run in the background
            }
            string name = "Aa " + tag + " 01";
            Assert.DoesNotContain(">" + name + "<", list);
            JObject state = State(list);
            bool found = false;
            for (int page = 1; !found && page <= (int)state["Pagings"]["TotalRecords"] / 10 + 1; page++)
            {
                state["Pagings"]["PageNumber"] = page;
                found = Rows((string)Html(list, state)["HTML"]).Contains(name);
            }
            Assert.True(found, name + " on none of the list's pages");
        }

        [Fact]
        public void CrmCenterShowsItsOpenActivitiesPastTheFirstPage()
        {
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "FullName", "Crm " + tag, "Name", "Crm " + tag, "CompanyName", "Crm " + tag).Body, "\\d+").Value;
            for (int i = 1; i <= 11; i++)
                NewEvent("Crm " + tag + " " + i.ToString("00"), DateTime.Now.AddDays(30 + i), "RelatedToEntityType", "Customer", "RelatedToEntityRef", customer);
            NewEvent("Loose " + tag, DateTime.Now.AddDays(60));   // related to no record: the CRM center's too
            string center = Open("/activity/CRMCenter");
            JObject state = State(center);
            int total = (int)state["Pagings"]["TotalRecords"];
            var rows = new List<string>();
            for (int page = 1; page <= (total + 9) / 10; page++)
            {
                state["Pagings"]["PageNumber"] = page;
                JObject shown = Html(center, state);
                Assert.Equal(total, (int)shown["Pagings"]["TotalRecords"]);
                rows.AddRange(Regex.Matches((string)shown["HTML"], "(Crm|Loose) " + tag + "[ 0-9]*").Cast<Match>().Select(m => m.Value.Trim()));
            }
            Assert.True(total > 10);
            Assert.Equal(Enumerable.Range(1, 11).Select(i => "Crm " + tag + " " + i.ToString("00")).Concat(new[] { "Loose " + tag }).ToList(), rows.Distinct().OrderBy(r => r).ToList());
        }

        [Fact]
        public void AReminderPastTheFifthIsSnoozedFromTheHomePage()
        {
            var ids = new List<string>();
            try
            {
                for (int i = 1; i <= 6; i++)   // the sixth due first: after the other five (the reminders' DueDate Desc)
                    ids.Add(NewEvent("Remind " + tag + " " + i, DateTime.Now.AddMinutes(60 * (7 - i) + 30), "IsAlarmed", "true", "ReminderDateTime", DateTime.Now.AddMinutes(-5).ToString("MM/dd/yyyy HH:mm")));
                string home = Open("/apphome");
                Assert.Contains("class=\"reminder-pages\"", home);
                string answer = site.Get("/apphome/reminderList", "", cookies).Body;
                Assert.True(answer.Contains("\"Pagings\""), answer);
                JObject first = JObject.Parse(answer);
                int pages = (int)first["Pagings"]["NumberOfPages"];
                Assert.True(pages > 1 && (int)first["Pagings"]["RecordsPerPage"] == 5);
                Assert.DoesNotContain("Remind " + tag + " 6", (string)first["HTML"]);
                Assert.Contains(Enumerable.Range(2, pages - 1), page => site.Get("/apphome/reminderList", "paging.PageNumber=" + page + "&paging.RecordsPerPage=5&paging.TotalRecords="
                    + first["Pagings"]["TotalRecords"], cookies).Body.Contains("Remind " + tag + " 6"));
                Assert.Contains("The record has been updated.", Submit(home, "ids", ids[5], "snooze", "true", "snoozeMinutes", "15").Body);
                for (int page = 1; page <= pages; page++)
                    Assert.DoesNotContain("Remind " + tag + " 6", site.Get("/apphome/reminderList", "paging.PageNumber=" + page + "&paging.RecordsPerPage=5&paging.TotalRecords="
                        + first["Pagings"]["TotalRecords"], cookies).Body);
            }
            finally
            {
                site.Post("/apphome/reminderAction", "dismisAll=false&snooze=false&snoozeMinutes=15&" + string.Join("&", ids.Select(id => "ids=" + id)), cookies);   // the others' reminders first again
            }
        }

        private string NewEvent(string subject, DateTime due, params string[] more)
        {
            string form = "BaseType=1&ModelType=1050&ParentId=0&ParentType=0&recordTypeId=1050&IsNew=true&nccheckboxprops=IsAlarmed,IsRecurring,IsAllDay,IsClosed"
                + "&AssignedToRef=38&TypeRef=1&Id=0&Subject=" + Uri.EscapeDataString(subject) + "&DueDate=" + Uri.EscapeDataString(due.ToString("MM/dd/yyyy HH:mm"))
                + "&EndDate=" + Uri.EscapeDataString(due.AddHours(1).ToString("MM/dd/yyyy HH:mm"));
            for (int i = 0; i < more.Length; i += 2) form += "&" + more[i] + "=" + Uri.EscapeDataString(more[i + 1]);
            string id = (string)JObject.Parse(site.Post("/activity/s", form, cookies).Body)["NewId"];
            Assert.NotEqual("0", id);
            return id;
        }
    }
}
