using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Pages that hid or misnamed what they hold: the Production menu's Production Center
    /// opens the production centers' list, whose New and Edit open the editor with its steps as rows; the customer editor shows
    /// a customer's own fields (the added base AOComplexSyncedEntity gave every complex list an item's Description,
    /// PrefVendorRef and Price) with captions, and an item keeps its price and preferred vendor; the rows piece and the customer
    /// list head their columns with the program's captions (PropertyNames).</summary>
    [Collection("site")]
    public class EditorCaptionsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public EditorCaptionsPagesTests(SiteFixture site)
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
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + page.Location);
                page = site.Get(path = page.Location, "", cookies);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The href of the page's link with that text.</summary>
        private static string Link(string page, string text)
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</a>");
            Assert.True(link.Success, "no link " + text);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The page's form as a browser sends it (text, hidden and checked fields, chosen options), fields set.</summary>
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
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The headers of the rows piece (_EditorRows) of an editor.</summary>
        private static List<string> RowHeaders(string page)
        {
            string rows = Regex.Match(page, "<div class=\"editor-rows\"[\\s\\S]*?</table>").Value;
            return Regex.Matches(rows, "<th data-property=[^>]*>([^<]+)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        [Fact]
        public void ProductionCenterWithTwoStepsMadeFromTheProductionMenuReopensWithThem()
        {
            Assert.True((int)JObject.Parse(Submit(Open("/profile/e/Step/0"), "Name", "Paint " + tag).Body)["NewId"] > 0);   // a second step
            string menu = Regex.Match(Open("/apphome"), "<li menuId=\"5\">[\\s\\S]*?</ul>").Value;   // the Production menu
            string list = Link(menu, "Production Center");
            string editor = Open(Link(Open(list), "New"));
            var steps = new JArray(new[] { "Assembly", "Paint " + tag }.Select(n => new JObject { { "Id", 0 }, { "Name", n }, { "IsActive", true } }));
            JObject saved = JObject.Parse(Submit(editor, "Name", "Line " + tag, "Capacity", "8", "SelectionsJson", steps.ToString()).Body);
            Assert.True((int)saved["NewId"] > 0, saved.ToString());
            string row = Regex.Match(Open(list), "<tr class=\"list-row\"(?:(?!</tr>)[\\s\\S])*?<td>Line " + tag + "</td>[\\s\\S]*?</tr>").Value;
            string reopened = Open(Link(row, "Edit"));
            Assert.Contains("value=\"Line " + tag + "\"", reopened);
            var held = JArray.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(reopened, "name=\"SelectionsJson\" value=\"([^\"]*)\"").Groups[1].Value));
            Assert.Equal(new[] { "Assembly", "Paint " + tag }, held.Select(s => (string)s["Name"]));
        }

        [Fact]
        public void CustomerEditorShowsItsOwnFieldsWithCaptionsAndAnItemKeepsItsPriceAndPreferredVendor()
        {
            string editor = Open("/customer/Edit/0");
            foreach (string alien in new[] { "Price", "PrefVendorRef", "SubLevel", "Description" })
                Assert.DoesNotContain("name=\"" + alien + "\"", editor);
            Assert.Contains("<label for=\"FullName\">Full name</label>", editor);
            Assert.Contains("<label for=\"IsActive\">Is active</label>", editor);
            Assert.Contains(">Full name", Regex.Match(Open("/lists/fl/Customer"), "<th data-property=\"FullName\">[^<]*").Value);

            // an item keeps them: its price as entered, its vendor the preferred one
            string add = Open("/item/Add");
            string item = Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value).Body;
            string details = Submit(item, "Name", "Widget " + tag, "Price", "12.5").Body.Trim('"');
            string vendor = Submit(Open("/vendor/Edit/0"), "Name", "Supplier " + tag).Body.Trim('"');
            Submit(Open(Link(Open(details), "Add vendor")), "VendorRef", Regex.Match(vendor, "\\d+$").Value, "Cost", "2");
            string page = Open(details);
            Assert.Matches("<th data-property=\"Price\">Price</th><td>12[.,]5", page);
            Assert.Contains("<th data-property=\"PrefVendorRef\">Pref vendor ref</th><td>Supplier " + tag + "</td>", page);
        }

        [Fact]
        public void RowsAreHeadedByTheirCaptions()
        {
            Assert.Equal(new[] { "Uom ref", "Conversion", "Is primary", "Purchased as", "Sold as", "Used as", "Produced as", "Shipped as" }, RowHeaders(Open("/profile/e/UOMSet/0")));
            Assert.Equal(new[] { "Member item sales tax ref", "Tax rate" }, RowHeaders(Open("/profile/e/ItemSalesTax/0")));
            Assert.Equal(new[] { "Selection", "Is default" }, RowHeaders(Open("/customfield?type=Customer")));
        }
    }
}
