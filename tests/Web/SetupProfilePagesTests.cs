using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Setup records made from the site: the Profile page's lists, their New and row links into the generic editor
    /// (profile/e, saved through profile/s back to its list), the records then offered where they are taken; a reorder
    /// analysis's lead time written to its part's vendor.</summary>
    [Collection("site")]
    public class SetupProfilePagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public SetupProfilePagesTests(SiteFixture site)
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

        /// <summary>The page's first form (or the one posting to the action named) as a browser sends it: text and hidden fields,
        /// checked boxes, chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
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
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The href of the page's first link to the address starting so (with the text given), HTML-decoded.</summary>
        private static string Link(string page, string start, string text = null)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + (text == null ? "" : Regex.Escape(text) + "<"));
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        [Fact]
        public void TermAndShipMethodMadeAndEditedFromTheProfilePageAreOfferedInTheCustomerEditor()
        {
            foreach (string[] profile in new[] { new[] { "Terms", "Term", "TermRef", "StdDueDays", "30" }, new[] { "Ship Methods", "ShipMethod", "ShipMethodRef", "Price", "5" } })
            {
                string listLink = Link(Open("/profile"), "/lists/fl/", profile[0]);
                string editor = Open(Link(Open(listLink), "/profile/e/" + profile[1] + "/0", "New"));
                Assert.Contains("class=\"editor-form\" data-return=\"" + listLink + "\"", editor);   // the save returns to the list
                JObject saved = JObject.Parse(Submit(editor, "", "Name", profile[1] + " " + tag, profile[3], profile[4]).Body);
                int id = (int)saved["NewId"];
                Assert.True(id > 0, saved.ToString());
                string edited = profile[1] + " edited " + tag;
                string row = "/profile/e/" + profile[1] + "/" + id;   // the row's Edit link
                Assert.Contains("<a href=\"" + row + "\"", Open(listLink));
                Assert.Equal(id, (int)JObject.Parse(Submit(Open(row), "", "Name", edited).Body)["NewId"]);
                Assert.Contains("<td>" + edited + "</td>", Open(listLink));
                string offered = Regex.Match(Open("/customer/Edit/0"), "<select name=\"" + profile[2] + "\"[\\s\\S]*?</select>").Value;
                Assert.Contains("<option value=\"" + id + "\">" + edited + "</option>", offered);
            }
        }

        [Fact]
        public void ReorderAnalysisWritesItsLeadTimeToThePartsVendor()
        {
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Seal Supply " + tag).Body, "/vendor/Details/");
            string add = Open("/item/Add"), name = "Seal " + tag;
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            int item = NewId(Submit(edit, "", "Name", name, "ReorderPoint", "12", "ReorderAmount", "5").Body, "/item/Details/");
            string vendorEditor = "/itemvendor/Edit?parentType=1&nameId=" + item + "&id=";
            int itemVendor = (int)JObject.Parse(Submit(Open(vendorEditor + "0"), "", "VendorRef", vendor.ToString(), "Cost", "2", "IsDefault", "true", "Leadtime", "9").Body)["NewId"];
            SiteResponse saved = Submit(Open("/reorderanalysis/Edit/?id=0&rType=6"), "", "Name", "Lead " + tag, "VendorRef", vendor.ToString(), "ItemGroupRef", "", "ClassRef", "");
            int analysis = NewId(Regex.Match(Open("/reorderanalysis", saved), "/reorderanalysis/Details/\\d+\">Lead " + tag + "<").Value, "/reorderanalysis/Details/");
            for (int i = 0; i < 40 && Get("/reorderanalysis/Details/" + analysis).Status != 200; i++) System.Threading.Thread.Sleep(250);   // run in the background
            string form = Regex.Match(Open("/reorderanalysis/Details/" + analysis), "<form action=\"/reorderanalysis/UpdateProperties\"[\\s\\S]*?</form>").Value;
            string leadtime = Regex.Match(form, "<td>" + name + "</td>\\s*<td>([^<]*)</td>").Groups[1].Value;
            Assert.Equal("9", leadtime);   // the vendor's
            Submit(Open(vendorEditor + itemVendor), "", "Leadtime", "20");   // changed since
            Assert.Equal("true", Submit(form, "", "properties", "0").Body);   // the lead time ticked
            Assert.Contains("name=\"Leadtime\" id=\"Leadtime\" value=\"9\"", Open(vendorEditor + itemVendor));
        }
    }
}
