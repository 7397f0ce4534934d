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
    /// <summary>Lists and CRM pages as a signed-in user reaches them: a customer's Activities and Attachments tabs (its own
    /// records only), a file attached from an event's page and listed by its tab, a saved report opened from the reports
    /// page, a sync job started from its list's New link, the sales order list's New link opening the new-order page, and a form
    /// template's colour in its styles and a printed order.</summary>
    [Collection("site")]
    public class ListsCrmPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public ListsCrmPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>The page after its redirects; fails on a notice, a server error or the error page.</summary>
        private string Open(string path)
        {
            SiteResponse page = null;
            for (int i = 0; i < 4; i++, path = page.Location)
            {
                string[] to = WebUtility.HtmlDecode(path).Split('?');
                Assert.False(to[0].StartsWith("/notification", StringComparison.OrdinalIgnoreCase), Regex.Replace(page?.Body ?? "", "<[^>]*>|\\s+", " "));
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
                if (page.Status != 302) break;
            }
            Assert.True(page.Status == 200 && !page.Body.Contains("<h1>Error</h1>") && !page.Body.Contains("class=\"notification notification-error"), path + ": " + page.Status + " " + page.Body);
            return page.Body;
        }

        /// <summary>The href of the page's link with the given text (or id).</summary>
        private static string Link(string page, string textOrId)
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"[^>]*(?:id=\"" + Regex.Escape(textOrId) + "\"[^>]*>|>" + Regex.Escape(textOrId) + "</a>)");
            Assert.True(link.Success, "no link " + textOrId);
            return WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The fields of the page's form of the action (else its first form) as a browser posts them: hidden and text
        /// inputs, checked boxes, selects' selected (else first) options; then the given changes.</summary>
        private static List<KeyValuePair<string, string>> Fields(string page, ref string action, params string[] changes)
        {
            Match form = Regex.Match(page, "<form [^>]*action=\"(" + (action == null ? "[^\"]*" : Regex.Escape(action)) + ")\"[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, "no form " + action);
            action = WebUtility.HtmlDecode(form.Groups[1].Value);
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input (?:name=\"([^\"]+)\" type=\"hidden\"|type=\"(?:text|hidden)\" name=\"([^\"]+)\")(?: id=\"[^\"]*\")?(?: value=\"([^\"]*)\")?"
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"(true)\" checked|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                fields.Add(new KeyValuePair<string, string>(f.Groups[1].Value + f.Groups[2].Value + f.Groups[4].Value + f.Groups[6].Value,
                    WebUtility.HtmlDecode(f.Groups[3].Value + f.Groups[5].Value + option.Groups[1].Value)));
            }
            for (int i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(p => p.Key == changes[i]);
                fields.Add(new KeyValuePair<string, string>(changes[i], changes[i + 1]));
            }
            return fields;
        }

        private string Submit(string page, string action, params string[] changes)
        {
            var fields = Fields(page, ref action, changes);
            SiteResponse answer = site.Post(action, string.Join("&", fields.Select(p => p.Key + "=" + WebUtility.UrlEncode(p.Value))), cookies);
            Assert.True(answer.Status == 200 || answer.Status == 302, action + ": " + answer.Status + " " + answer.Body);
            return answer.Status == 302 ? answer.Location : answer.Body;
        }

        /// <summary>The page's form posted with a file in its input "file", as a browser uploads it: the record saved.</summary>
        private int Upload(string page, string fileName)
        {
            string action = null, boundary = "----lcp" + Guid.NewGuid().ToString("N");
            var body = new StringBuilder();
            foreach (var p in Fields(page, ref action))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.Key + "\"\r\n\r\n" + p.Value + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n" + fileName + "\r\n--" + boundary + "--\r\n");
            System.Threading.Thread.Sleep(1100);  // FileValidationUtility refuses a second upload within a second
            return NewId(site.Post(action, body.ToString(), cookies).Body);
        }

        private static int NewId(string answer)
        {
            int id = (int?)JObject.Parse(answer)["NewId"] ?? 0;
            Assert.True(id > 0, answer);
            return id;
        }

        private string NewCustomer()
        {
            string name = Unique("Lists");
            string id = Regex.Match(Submit(Open("/customer/Edit/0"), null, "FullName", name, "Name", name, "CompanyName", name), "/customer/Details/(\\d+)").Groups[1].Value;
            Assert.NotEqual("", id);
            return id;
        }

        /// <summary>An activity of the customer, saved through the customer's activity form (activity/childEdit): its id.</summary>
        private int NewActivity(string customer, int actType, string subject)
        {
            return NewId(Submit(Open("/activity/childEdit?nameId=" + customer + "&id=0&tranType=120&actType=" + actType + "&modelType=1050"), null,
                "Subject", subject, "DueDate", "12/20/2026 10:00", "EndDate", "12/20/2026 11:00"));
        }

        [Fact]
        public void CustomersActivitiesTabListsItsOwnActivities()
        {
            string mine = NewCustomer(), other = NewCustomer(), call = Unique("Call"), foreign = Unique("Call");
            NewActivity(mine, 2, call);
            NewActivity(other, 2, foreign);
            string tab = Open(Link(Open("/customer/Details/" + mine), "CustomerActivities"));
            Assert.Contains(call, tab);
            Assert.DoesNotContain(foreign, tab);
        }

        [Fact]
        public void CustomersAttachmentsTabListsItsOwnFiles()
        {
            string mine = NewCustomer(), other = NewCustomer(), tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            Upload(Open("/attachment/Edit?nameId=" + mine + "&id=0&trantype=120"), "mine-" + tag + ".txt");
            Upload(Open("/attachment/Edit?nameId=" + other + "&id=0&trantype=120"), "other-" + tag + ".txt");
            string tab = Open(Link(Open("/customer/Details/" + mine), "CustomerAttachments"));
            Assert.Contains("mine-" + tag, tab);
            Assert.DoesNotContain("other-" + tag, tab);
        }

        [Fact]
        public void EventsFileAttachedFromItsPageListedByItsTab()
        {
            string file = "event-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt";
            string details = "/activity/Details/" + NewActivity(NewCustomer(), 1, Unique("Event")) + "?actType=1";
            Upload(Open(Link(Open(details), "Attach a file")), file);
            Assert.Contains(file, Open(Link(Open(details), "ActivityActivityAttachment")));
        }

        [Fact]
        public void SavedReportOpenedFromTheReportsPage()
        {
            string name = Unique("Saved report"), designer = Open("/reports/CustomizeReport?reportId=1");
            string id = Submit(designer, "/reports/saveReport", "reportId", "0", "newReportName", name);
            Assert.Matches("^\\d+$", id);
            Assert.Contains("reportId=" + id + "&", Link(Open(Link(Open("/reports"), name)), "Customize"));
        }

        [Fact]
        public void SyncJobStartedFromItsListsNewLink()
        {
            string config = System.IO.File.ReadAllText(System.IO.Path.Combine(site.Root, "Web.config"));
            using (var db = new FenneNix.DBConn(Regex.Match(config, "name=\"DatabaseConnection\" connectionString=\"([^\"]*)\"").Groups[1].Value))
            {
                db.ExecNonQuery("UPDATE SyncJob SET IsFinished = 1");   // a job of another test would refuse a new one
                int last = Convert.ToInt32(db.ExecScalar("SELECT ISNULL(MAX(Id), 0) FROM SyncJob"));
                string link = Link(Open("/lists/fl/SyncJob"), "New");
                Assert.Equal("/syncjob/createJob", link);
                Assert.Equal("/lists/fl/SyncJob", site.Get(link, "", cookies).Location);
                Assert.Equal(1, Convert.ToInt32(db.ExecScalar("SELECT COUNT(*) FROM SyncJob WHERE IsFinished = 0 AND Id > " + last)));
            }
        }

        [Fact]
        public void SalesOrdersListsNewLinkOpensTheNewOrderPage()
        {
            string link = Link(Open("/lists/fl/SalesOrder"), "New");   // the full list's link, not a customer's AddFromCustomer
            Assert.Equal("/salesorder/Add", link);
            Assert.Contains("<form action=\"/salesorder/Add\"", Open(link));
        }

        [Fact]
        public void FormTemplatesColourInItsStylesAndAPrintedOrder()
        {
            string designer = Open("/formTemplate?recordType=7"), action = "/formTemplate/saveFormConfig";
            var fields = Fields(designer, ref action).ToDictionary(p => p.Key, p => p.Value);
            JObject template = JObject.Parse(fields["formtemplate"]), layout = JObject.Parse(fields["modelEdit"]);
            template["Name"] = Unique("Coloured");
            layout["FormContainer"]["Color"] = "#1a2b3c";
            string form = Regex.Match(Submit(designer, action, "formtemplate", template.ToString(), "modelEdit", layout.ToString()), "\"FormId\":(\\d+)").Groups[1].Value;
            Assert.NotEqual("", form);
            // the styles of the reopened layout, as the page's script asks them (getCss: the layout's FormContainer)
            designer = Open("/formTemplate?id=" + form);
            string saved = WebUtility.HtmlDecode(Regex.Match(designer, "name=\"modelEdit\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.Contains("tr.editable_color{background : #1a2b3c}", site.Post(Regex.Match(designer, "data-css=\"([^\"]*)\"").Groups[1].Value,
                "formContainer=" + Uri.EscapeDataString(JObject.Parse(saved)["FormContainer"].ToString()), cookies).Body);

            string customer = NewCustomer();
            string order = Regex.Match(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), null, "LocationRef", "10"), "/salesorder/Details/(\\d+)").Groups[1].Value;
            Assert.NotEqual("", order);
            Assert.Contains("tr.editable_color{background : #1a2b3c}", Open("/TemplateProcessor?templateId=" + form + "&recordType=7&recordId=" + order));
        }
    }
}
