using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A sales rep made from Profile > Sales Reps > New: SalesRepService.Save names the rep after the
    /// record it links (listTypeID its type, uniqueId its id), which the form has the user pick by name from the employees
    /// (_RefPicker), the pick filling the initials from profile/GetInitialOfEmployee; the rep is offered as a customer's Sales rep.</summary>
    [Collection("site")]
    public class SalesRepPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SalesRepPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            string[] asked = System.Net.WebUtility.HtmlDecode(path).Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + site.Get(page.Location, "", cookies).Body);
                page = site.Get(path = page.Location, "", cookies);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's first form as a browser sends it (text and hidden fields, checked boxes), with the given fields set.</summary>
        private string Submit(string body, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[\\s\\S]*?</form>").Value;
            var fields = new Dictionary<string, string> { { "__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value } };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked")) fields[m.Groups[2].Value] = System.Net.WebUtility.HtmlDecode(m.Groups[3].Value);
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies).Body;
        }

        private static string Link(string page, string text)
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</a>");
            Assert.True(link.Success, "no link " + text);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        [Fact]
        public void SalesRepLinkedToAnEmployeePickedByNameIsNamedAfterHimAndOfferedToCustomers()
        {
            string editor = Open(Link(Open(Link(Open("/profile"), "Sales Reps")), "New"));
            Assert.Contains("<input type=\"hidden\" name=\"uniqueId\" value=\"\" data-val-required=\"Name is required.\" />", editor);   // refused while none is picked

            // the picker's lookup offers the employee by name; picking him asks the form's initials action
            Match picker = Regex.Match(editor, "data-initials=\"([^\"]*)\">\\s*<label for=\"uniqueId\">Name</label>[\\s\\S]*?id=\"uniqueId\" class=\"ref-picker\" data-for=\"uniqueId\" data-record-type=\"(\\d+)\"");
            Assert.True(picker.Success, editor);
            string pat = (string)JArray.Parse(Open("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + picker.Groups[2].Value + "&searchTerm=Pat")).Single(o => (string)o["label"] == "Pat Smith")["value"];
            string initials = (string)JToken.Parse((string)JToken.Parse(site.Post(picker.Groups[1].Value, "name=Pat%20Smith", cookies).Body));
            Assert.Equal("PS", initials);

            string saved = Submit(editor, "uniqueId", pat, "Initials", initials);
            int rep = (int)JObject.Parse(saved)["NewId"];
            Assert.True(rep > 0, saved);
            string reopened = Open("/profile/e/SalesRep/" + rep);
            Assert.Matches("id=\"uniqueId\" class=\"ref-picker\"[^>]* value=\"Pat Smith\"", reopened);
            Assert.Contains("name=\"Initials\" id=\"Initials\" value=\"PS\"", reopened);
            Assert.Contains("<option value=\"" + rep + "\">Pat Smith</option>", Open("/customer/Edit/0"));
        }
    }
}
