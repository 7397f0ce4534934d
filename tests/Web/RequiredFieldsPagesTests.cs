using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using FenneNix.Resources;
using Xunit;

namespace Tests.Web
{
    /// <summary>The fields the program requires ([Required]: PropertyUnit.IsRequired) carry its required mark
    /// (TagsHelper.AddRequiredAttribute's data-val-required, ValidationErrors.Required), which Scripts/pageAnswers.js holds an
    /// empty one's form back on: an activity's Assigned to (the picker's posted id, empty when cleared or matching nothing), a
    /// discount's Income account and the Add line quantity; a user's role is chosen by name from its editor's Role list.</summary>
    [Collection("site")]
    public class RequiredFieldsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public RequiredFieldsPagesTests(SiteFixture site)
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

        /// <summary>The page's form (the first, else the one whose tag matches) as a browser posts it: text and hidden fields,
        /// checked boxes, chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string page, string formTag, params string[] set)
        {
            string form = Regex.Match(page, "<form [^>]*" + formTag + "[^>]*>[\\s\\S]*?</form>").Value;
            Assert.False(form == "", formTag + " not in " + page);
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
            string data = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return site.Post(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value, data, cookies);
        }

        private static string IdIn(string path)
        {
            return Regex.Match(path ?? "", "/(\\d+)\"?$").Groups[1].Value;
        }

        private static string Required(string label)
        {
            return "data-val-required=\"" + string.Format(ValidationErrors.Required, label) + "\"";
        }

        [Fact]
        public void RequiredFieldsCarryTheRequiredMessage()
        {
            Assert.Contains("[data-val-required]", File.ReadAllText(Path.Combine(site.Root, "Scripts", "pageAnswers.js")));

            // the activity's assignee: the id its picker posts (emptied when cleared or typed to no name) is required; its description is not
            string activity = Open("/activity/Edit?id=0&actType=2");
            Assert.Contains("<input type=\"hidden\" name=\"AssignedToRef\" value=\"38\" " + Required("Assigned to ref") + " />", activity);
            Assert.Contains("name=\"Description\" id=\"Description\" value=\"\" />", activity);

            // the discount's income account
            Assert.Contains("<input type=\"hidden\" name=\"IncomeAccountRef\" value=\"\" " + Required("Income account ref") + " />", Open("/profile/e/Discount/0"));

            // the quantity of a document's Add line
            string name = "Required Buyer " + tag;
            string customer = IdIn(Submit(Open("/customer/Edit/0"), "editor-form", "FullName", name, "Name", name, "CompanyName", name).Body);
            string order = IdIn(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "editor-form", "LocationRef", "10").Location);
            Assert.Contains("name=\"Quantity\" value=\"1\" " + Required("Quantity"), Open("/salesorder/Details/" + order));
        }

        /// <summary>Only shown: a save of the administrator names its login by the user's Name (UserBaseEditModel.SaveData),
        /// which other tests of this site read as "Admin User".</summary>
        [Fact]
        public void UsersRoleIsChosenByName()
        {
            Assert.Matches("<select name=\"RoleRef\" id=\"RoleRef\"[^>]*>\\s*<option value=\"1\" selected=\"selected\">Administrator</option>", Open("/user/Edit/38"));
        }
    }
}
