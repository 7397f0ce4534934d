using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Choices that hang on another field: an alert's Status ref offers its Record type's
    /// statuses, which its page asks of utils/getDynamicDropDownList; an activity's form posts the kind of the type picked, which
    /// its page asks of activity/GetActiviyType, so that an unchanged save keeps the activity as it was.</summary>
    [Collection("site")]
    public class AlertActivityChoicesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public AlertActivityChoicesPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects (or the address an editor answers); fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : (page.Body ?? "").StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(to).Body);
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's editor form as a browser posts it: text and hidden fields, checked boxes, chosen options (else a
        /// list's first), with the given fields set.</summary>
        private SiteResponse Submit(string page, params string[] set)
        {
            string form = Regex.Match(page, "<form [^>]*editor-form[^>]*>[\\s\\S]*?</form>").Value;
            Assert.False(form == "", "no editor form in " + page);
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(form, "<input (?:name=\"(__RequestVerificationToken)\" )?type=\"(text|hidden|checkbox)\" (?:name=\"([^\"]+)\" )?(?:id=\"[^\"]*\" )?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[2].Value != "checkbox" || m.Groups[5].Value.Contains("checked")) fields[m.Groups[1].Value + m.Groups[3].Value] = WebUtility.HtmlDecode(m.Groups[4].Value);
            foreach (Match m in Regex.Matches(form, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                fields[m.Groups[1].Value] = (chosen.Success ? chosen : Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"")).Groups[1].Value;
            }
            fields.Remove("");
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            string to = WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Link(string page, string href)
        {
            Match link = Regex.Match(page, "<a href=\"(" + href + ")\"");
            Assert.True(link.Success, "no link " + href + " in " + page);
            return WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>A reference picked by name as _RefPicker picks it (lists/autocompleteLookup of its data-record-type): its id.</summary>
        private string Picked(string page, string key, string name)
        {
            string type = Regex.Match(page, "data-for=\"" + key + "\" data-record-type=\"(\\d+)\"").Groups[1].Value;
            JArray found = JArray.Parse(Get("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + type + "&searchTerm=" + Uri.EscapeDataString(name)).Body);
            return (string)found.First(f => (string)f["label"] == name)["value"];
        }

        [Fact]
        public void AlertsStatusRefOffersTheStatusesOfItsRecordType()
        {
            string page = Open(Link(Open("/lists/fl/Alert"), "/profile/e/Alert/0"));
            Assert.Contains("<input type=\"text\" name=\"Name\" id=\"Name\" value=\"\" data-val-required=\"Name is required.\" />", page);   // an empty Name is refused
            Assert.Matches("<select name=\"StatusRef\" id=\"StatusRef\"[^>]*>\\s*</select>", page);   // the editor lists none

            // the page asks the record type's statuses, as it does when Sales order is picked
            Match ask = Regex.Match(page, "\\$\\.getJSON\\('([^']*)', \\{ id: 'DocStatus', typeId: recordType\\.val\\(\\) \\}");
            Assert.True(ask.Success, page);
            JArray statuses = JArray.Parse(Get(ask.Groups[1].Value + "?id=DocStatus&typeId=7").Body);
            string approved = (string)statuses.First(s => (string)s["Text"] == "Approved")["Value"];

            string name = "Approved order " + tag;
            JObject saved = JObject.Parse(Submit(page, "Name", name, "RecordType", "7", "RunAfter", "4", "StatusRef", approved).Body);
            Assert.True((int)saved["NewId"] > 0, saved.ToString());

            // reopened from its row: Sales order, and its status the one the page chooses among the statuses it asks
            string reopened = Open(Link(Open("/lists/fl/Alert"), "/profile/e/Alert/" + saved["NewId"]));
            Assert.Contains("value=\"" + name + "\"", reopened);
            Assert.Contains("<option value=\"7\" selected=\"selected\">Sales order</option>", reopened);
            Assert.Contains("var held = '" + approved + "';", reopened);
        }

        [Fact]
        public void ActivityKeepsItsStateThroughAnUnchangedSave()
        {
            string form = Open(Link(Open("/activity"), "/activity/Edit\\?id=0[^\"]*"));
            Assert.Contains("<input type=\"hidden\" name=\"BaseType\" value=\"2\" />", form);   // opened as a task

            // the type picked by name (Telephone), whose kind the page asks and the form posts
            Match ask = Regex.Match(form, "ask\\.open\\('GET', '([^']*)\\?activityId=' \\+ encodeURIComponent\\(type\\.value\\)\\);");
            Assert.True(ask.Success, form);
            Assert.Contains("kind.value = ask.response.Type;", form);
            string telephone = Picked(form, "TypeRef", "Telephone");
            string kind = (string)JObject.Parse(Get(ask.Groups[1].Value + "?activityId=" + telephone).Body)["Type"];
            Assert.Equal("6", kind);

            string subject = "Call " + tag;
            string details = Open(null, Submit(form, "Subject", subject, "TypeRef", telephone, "BaseType", kind, "StatusRef", Picked(form, "StatusRef", "Open")));
            string id = Regex.Match(details, "/activity/Edit/(\\d+)").Groups[1].Value;
            Func<JObject> saved = () => JObject.Parse(Get("/activity/g?nameId=0&modelType=1050&trantype=0&actType=" + kind + "&id=" + id).Body);
            JObject first = saved();
            Assert.True((bool)first["IsClosed"]);   // a call is logged closed (ActivityBaseHelper), as its page reloads it

            // edited from its page with nothing changed but the subject: its form posts the same kind, and it stays as it was
            string edit = Open(Link(details, "/activity/Edit/" + id));
            Assert.Contains("<input type=\"hidden\" name=\"BaseType\" value=\"" + kind + "\" />", edit);
            Open(null, Submit(edit, "Subject", subject + " b"));
            JObject second = saved();
            Assert.Equal(subject + " b", (string)second["Subject"]);
            foreach (string kept in new[] { "IsClosed", "ClosedDateTime", "StatusRef" })
                Assert.Equal(first[kept].ToString(), second[kept].ToString());
        }
    }
}
