using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The answers of the pages' forms and links as the app layout's script (Scripts/pageAnswers.js) follows them in a
    /// browser: an editor's string opens that page, a saved notice returns to the record, a refusal stays; a status link acts in
    /// place; a child editor opened as a page has the app layout; the notice page's Back link and the breadcrumb's image.</summary>
    [Collection("site")]
    public class BrowserAnswersPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public BrowserAnswersPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = System.Net.WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects; fails on an error.</summary>
        private string Open(string path)
        {
            SiteResponse page = Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++) page = Get(path = page.Location);
            Assert.True(page.Status == 200 && !(page.Body ?? "").Contains("notification-error"), path + ": " + page.Status + " " + page.Body);
            return System.Text.RegularExpressions.Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

        /// <summary>The page's first form.editor-form as a browser posts it: its text and hidden fields, checked boxes, chosen
        /// options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            string form = Regex.Match(body, "<form [^>]*?class=\"editor-form\"[\\s\\S]*?</form>").Value;
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[5].Value, (chosen.Success ? chosen : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\"")).Groups[1].Value));
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked"))
                    fields.Add(new KeyValuePair<string, string>(m.Groups[2].Value, System.Net.WebUtility.HtmlDecode(m.Groups[3].Value)));
            }
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                int at = fields.FindIndex(f => f.Key == set[i]);
                if (at < 0) fields.Add(new KeyValuePair<string, string>(set[i], set[i + 1])); else fields[at] = new KeyValuePair<string, string>(set[i], set[i + 1]);
            }
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form [^>]*?action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Href(string page, string pattern)
        {
            Match link = Regex.Match(page, pattern);
            Assert.True(link.Success, pattern + " not in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The script the app layout includes and the program's saved messages it names (data-saved).</summary>
        private string[] SavedMessages(string page)
        {
            Match script = Regex.Match(page, "<script type=\"text/javascript\" src=\"/Scripts/pageAnswers.js\" data-saved=\"([^\"]*)\"");
            Assert.True(script.Success, "no answer script in " + page);
            Assert.Contains("$(document).on('submit', 'form.editor-form'", File.ReadAllText(Path.Combine(site.Root, "Scripts", "pageAnswers.js")));
            return System.Net.WebUtility.HtmlDecode(script.Groups[1].Value).Split('|');
        }

        [Fact]
        public void ContactSavedFromTheCustomersTabAnswersTheProgramsNotice()
        {
            // a new customer's editor answers its details page's address: the page the script opens
            string name = "Answer Client " + tag, editor = Open("/customer/Edit/0");
            string details = (string)JToken.Parse(Submit(editor, "FullName", name, "Name", name).Body);
            Assert.StartsWith("/customer/Details/", details);
            // its Contacts tab's New opens the contact editor as a page of the app layout (the menu, the answer script)
            string contacts = Href(Open(details), "<a href=\"([^\"]*)\" class=\"child-list\" id=\"CustomerContacts\"");
            string contact = Open(Href(Open(contacts), "<a href=\"([^\"]*)\" class=\"add\">New"));
            Assert.Contains("<div id=\"mainmenu\">", contact);
            string[] saved = SavedMessages(contact);
            // its save answers the program's notice, a save by the script's rule: the user goes back to the customer, whose tab lists it
            JObject notice = JObject.Parse(Submit(contact, "Name", "Ann " + tag, "FirstName", "Ann").Body);
            Assert.Contains((string)notice["Message"], saved);
            Assert.True((int)notice["NewId"] > 0, notice.ToString());
            Assert.Contains(">Ann " + tag + "<", Open(contacts));
            // a second customer of the same name: the program's refusal, no saved message, shown on the editor
            JObject refusal = JObject.Parse(Submit(editor, "FullName", name, "Name", name).Body);
            Assert.DoesNotContain((string)refusal["Message"], saved);
            Assert.Equal(0, (int)refusal["NewId"]);
        }

        [Fact]
        public void StatusLinkIsCalledInPlaceAndTheOrderShowsItsStatus()
        {
            string name = "Status Client " + tag;
            string customer = (string)JToken.Parse(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name).Body);
            SiteResponse added = Submit(Open("/salesorder/AddFromCustomer?custId=" + customer.Split('/').Last()), "CustomerPO", "PO " + tag, "LocationRef", "10");
            string order = added.Location;
            Assert.StartsWith("/salesorder/Details/", order);
            // the status link carries the class the script calls in place (a.change-status), and answers JSON, no page
            string page = Open(order);
            Assert.Contains("'a.change-status", File.ReadAllText(Path.Combine(site.Root, "Scripts", "pageAnswers.js")));
            string answer = Get(Href(page, "<a href=\"([^\"]*)\" class=\"change-status\">Approved</a>")).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", answer);
            Assert.StartsWith("{", answer);
            // the order's page, reloaded, shows it
            Assert.Matches("<th>StatusRef</th>\\s*<td>Approved</td>", Open(order));
        }

        [Fact]
        public void NoticesBackLinkStaysOnTheHostAndTheBreadcrumbsImageIsThere()
        {
            SiteResponse moved = Get("/contact/Details/0");
            Assert.StartsWith("/notification", moved.Location);
            string notice = Get(moved.Location).Body;
            string back = Href(notice, "<a href=\"([^\"]*)\">Back</a>");
            Assert.StartsWith("/contact/Details/0", back);
            string src = Href(Open("/customer/Edit/0"), "<img alt=\"Arrow\" src=\"([^\"]*)\"");
            Assert.True(File.Exists(Path.Combine(site.Root, src.TrimStart('/').Replace("content/", "Content/"))), src);
        }
    }
}
