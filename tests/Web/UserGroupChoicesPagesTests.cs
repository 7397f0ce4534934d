using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A user group's users picked by name (_EditorFields: UserListJson from the editor's UserList), who get
    /// the alerts assigned to the group; a choice named twice in its enum (RunAlertAfterEnum, CostTypeEnum) offered once; a
    /// profile editor's breadcrumb naming no other page.</summary>
    [Collection("site")]
    public class UserGroupChoicesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public UserGroupChoicesPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>A page; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            SiteResponse page = site.Get(path, "", cookies);
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's editor form as a browser posts it (text and hidden fields, checked boxes, chosen options, else a
        /// list's first), with the given fields set; the answer.</summary>
        private string Submit(string page, params string[] set)
        {
            string form = Regex.Match(page, "<form [^>]*editor-form[^>]*>[\\s\\S]*?</form>").Value;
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
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies).Body;
        }

        private static string Select(string page, string key)
        {
            return Regex.Match(page, "<select name=\"" + key + "\"[\\s\\S]*?</select>").Value;
        }

        /// <summary>The value of a select's option, picked by its name.</summary>
        private static string Option(string page, string key, string name)
        {
            Match option = Regex.Match(Select(page, key), "<option value=\"(\\d+)\"[^>]*>" + name + "</option>");
            Assert.True(option.Success, "no " + name + " to pick for " + key + " in " + page);
            return option.Groups[1].Value;
        }

        private static string Pager(string page, string attribute)
        {
            return WebUtility.HtmlDecode(Regex.Match(page, "<div class=\"list-paging\"[^>]*? " + attribute + "=\"([^\"]*)\"").Groups[1].Value);
        }

        [Fact]
        public void UserGroupsUsersArePickedByNameAndGetItsAlerts()
        {
            string page = Open("/profile/e/UserGroup/0");
            Assert.Contains("<select name=\"UserListJson\" id=\"UserListJson\" multiple=\"multiple\">", page);
            Assert.Contains("<input type=\"text\" name=\"Name\" id=\"Name\" value=\"\" data-val-required=\"Name is required.\" />", page);   // refused empty
            string group = (string)JObject.Parse(Submit(page, "Name", "Office " + tag, "UserListJson", Option(page, "UserListJson", "admin")))["NewId"];
            Assert.Matches("<option value=\"38\" selected=\"selected\">admin</option>", Select(Open("/profile/e/UserGroup/" + group), "UserListJson"));

            // an alert on Vendor assigned to the group: saving a vendor gives its user an activity
            string alertPage = Open("/profile/e/Alert/0"), alert = "Vendor added " + tag;
            string alertId = (string)JObject.Parse(Submit(alertPage, "Name", alert, "RecordType", "130", "AssignedToType", "471", "RunAfter", "1", "StatusRef", "",
                "UserGroupRef", Option(alertPage, "UserGroupRef", "Office " + tag)))["NewId"];
            Submit(Open("/vendor/Edit/0"), "Name", "Alerted Supply " + tag);
            Submit(Open("/profile/e/Alert/" + alertId), "IsActive", "false");

            string list = Open("/lists/fl/Activity");
            JObject state = JObject.Parse(Pager(list, "data-list"));
            ((JArray)state["Filters"]["Fields"]).Add(new JObject { ["PropertyName"] = Pager(list, "data-search-by"), ["Operator"] = 12, ["FilterValueArray"] = alert, ["IsSearchBy"] = true, ["IsSaved"] = false });
            string rows = (string)JObject.Parse(site.Post(Pager(list, "data-get-html"), state.ToString(Newtonsoft.Json.Formatting.None), cookies).Body)["HTML"];
            Assert.Matches("Alert subject: " + alert + "</a>[\\s\\S]*?>admin<", rows);
        }

        [Fact]
        public void ChoicesNamedTwiceAreOfferedOnce()
        {
            foreach (string[] choice in new[] { new[] { "Alert", "RunAfter" }, new[] { "ItemGroup", "ItemCostType" } })
            {
                var values = Regex.Matches(Select(Open("/profile/e/" + choice[0] + "/0"), choice[1]), "<option value=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                Assert.True(values.Count > 2 && values.Distinct().Count() == values.Count, choice[1] + ": " + string.Join(",", values));
            }
        }

        [Fact]
        public void ProfileEditorsBreadcrumbNamesNoOtherPage()
        {
            Assert.DoesNotContain("class=\"breadcrumb\"", Open("/profile/e/RMAType/0"));   // its MenuId was Profile Step's
            Assert.DoesNotContain("class=\"breadcrumb\"", Open("/profile/e/SalesRep/0"));  // and Vendor Edit's
        }
    }
}
