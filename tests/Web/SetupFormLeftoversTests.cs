using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Setup and editor pages as a signed-in user works them, each page's own form posted as rendered: a company
    /// preference section with a preference cleared, the repair order editor's status, and a tab added in the layout
    /// editor, saved, shown again and given a container.</summary>
    [Collection("site")]
    public class SetupFormLeftoversTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SetupFormLeftoversTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Token(string page)
        {
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>The page after its redirects; fails on a server error or an error notice.</summary>
        private string Open(string path)
        {
            string[] asked = path.Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 3 && page.Status == 302 && page.Location != null; i++) page = site.Get(page.Location, "", cookies);
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("class=\"notification notification-error") && !body.Contains("An error occurred while processing your request"),
                path + ": " + page.Status + " " + Regex.Replace(body, "<[^>]*>|\\s+", " ").Trim());
            return body;
        }

        /// <summary>The page's first form as a browser posts it (text and hidden fields, checked boxes, selected options), with
        /// the given fields changed.</summary>
        private SiteResponse Submit(string page, params string[] changes)
        {
            Match form = Regex.Match(page, "<form action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>");
            Assert.True(form.Success, "no form");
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
            return site.Post(WebUtility.HtmlDecode(form.Groups[1].Value), string.Join("&", fields.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))), cookies);
        }

        [Fact]
        public void CompanyPreferenceSectionSavedWithAPreferenceLeftBlank()
        {
            string shown = Regex.Match(Open("/companypref/activity"), "id=\"ActivityDueDateDaysToAdd\" value=\"([^\"]*)\"").Groups[1].Value;
            Assert.Contains("class=\"message\">The record has been updated", Submit(Open("/companypref/activity"), "ActivityDueDateDaysToAdd", "").Body);
            Assert.Contains("class=\"message\">The record has been updated", Submit(Open("/companypref/activity"), "ActivityDueDateDaysToAdd", shown).Body);
        }

        [Fact]
        public void RepairOrderEditorOffersTheRepairOrderStatuses()
        {
            string name = "Ro " + Guid.NewGuid().ToString("N").Substring(0, 6);
            SiteResponse customer = Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria");
            string customerId = Regex.Match(customer.Body ?? "", "^\"/customer/Details/(\\d+)\"$").Groups[1].Value;
            SiteResponse editor = site.Post("/repairorder/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(Open("/repairorder/Add")))
                + "&docNo=0&CustomerRef=" + customerId, cookies);
            string statuses = Regex.Match(editor.Body ?? "", "<select name=\"StatusRef\"[^>]*>([\\s\\S]*?)</select>").Groups[1].Value;
            Assert.Matches("<option value=\"\\d+\" selected=\"selected\">Processing</option>", statuses);
            Assert.Contains(">Closed</option>", statuses);
            SiteResponse saved = Submit(editor.Body, "CustomerPO", name);
            Assert.True(saved.Status == 302 && saved.Location.StartsWith("/repairorder/Details/"), saved.Status + " " + saved.Body);
            Assert.Contains("<tr><th>StatusRef</th><td>Processing</td>", Open(saved.Location));
        }

        [Fact]
        public void LayoutEditorTabAddedSavedShownAndGivenAContainer()
        {
            string page = Open("/layoutEditor/Edit?recordType=120&layoutType=4"), caption = "Tab" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // the page's script posts the layout it holds (the hidden model) to the actions the page names (data-*)
            Func<string, string, string, string> post = (action, layout, more) => site.Post(Regex.Match(page, " data-" + action + "=\"([^\"]*)\"").Groups[1].Value,
                "model=" + WebUtility.UrlEncode(layout) + more, cookies).Body;
            Func<string> model = () => WebUtility.HtmlDecode(Regex.Match(page, "name=\"model\" value=\"([^\"]*)\"").Groups[1].Value);
            string tabs = (string)JObject.Parse(model())["DisplayContainers"].First(c => c["Tabs"] != null)["Key"];
            JObject added = JObject.Parse(post("add-tab", model(), "&isvisible=true&customcaption=" + caption + "&key=" + tabs));
            Assert.True(added["editor"] != null, added.ToString());
            Assert.Matches("^\\d+$", post("save", (string)added["editor"], ""));

            page = Open("/layoutEditor/Edit?recordType=120&layoutType=4");
            var tab = JObject.Parse(model())["DisplayContainers"].First(c => c["Tabs"] != null)["Tabs"].FirstOrDefault(t => (string)t["Caption"] == caption);
            Assert.NotNull(tab);
            JObject container = JObject.Parse(post("add-container", model(), "&col=2&key=" + tab["Key"]));
            Assert.True(container["container"] != null, container.ToString());
            site.Get("/layoutEditor/revertDefault", "recordType=120&layoutType=4", cookies);
        }
    }
}
