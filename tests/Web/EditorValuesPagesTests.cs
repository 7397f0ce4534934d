using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>Values an editor shows and saves back: a percent field (FormParsingHelper divides what is posted by
    /// 100), the main location SystemConsts.DefaultLocation names (10, a new step's), a reference the page set by its id.</summary>
    [Collection("site")]
    public class EditorValuesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public EditorValuesPagesTests(SiteFixture site)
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

        /// <summary>The page's first form as a browser sends it (text and hidden fields, checked boxes, chosen options, else a
        /// list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[\\s\\S]*?</form>").Value;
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

        /// <summary>The number in the page's first address starting so (a link, a saved record's page).</summary>
        private static int IdIn(string body, string start)
        {
            Match id = Regex.Match(body ?? "", Regex.Escape(start) + "(\\d+)");
            Assert.True(id.Success, start + " not in " + body);
            return int.Parse(id.Groups[1].Value);
        }

        private int NewVendor(string name)
        {
            return IdIn(Submit(Open("/vendor/Edit/0"), "Name", name).Body, "/vendor/Details/");
        }

        [Fact]
        public void SalesTaxOfFivePercentSavedTwiceUnchangedIsStillFivePercent()
        {
            SiteResponse saved = Submit(Open("/profile/e/ItemSalesTax/0"), "Name", "City Tax " + tag, "TaxRate", "5", "Type", ((int)global::FenneNix.ItemSalesTaxTypeEnum.Single).ToString(), "VendorRef", NewVendor("Tax Office " + tag).ToString());
            int tax = IdIn(saved.Body, "\"NewId\":");
            for (int i = 0; i < 2; i++)
                Submit(Open("/profile/e/ItemSalesTax/" + tax));
            Assert.Contains("name=\"TaxRate\" id=\"TaxRate\" value=\"5\"", Open("/profile/e/ItemSalesTax/" + tax));   // stored as 0.05
        }

        [Fact]
        public void StepMadeWithItsDefaultLocationOnABomGivesAWorkOrderThatSavesAndOpens()
        {
            string editor = Open("/profile/e/Step/0");
            Assert.Contains("<option value=\"10\" selected=\"selected\">Main Warehouse</option>", Regex.Match(editor, "<select name=\"LocationRef\"[\\s\\S]*?</select>").Value);
            int step = IdIn(Submit(editor, "Name", "Weld " + tag).Body, "\"NewId\":");
            string add = Open("/item/Add");
            string item = Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Assemblies<").Groups[1].Value));
            int assembly = IdIn(Submit(item, "Name", "Frame " + tag).Body, "/item/Details/");
            string bom = Open("/bom/Detail/" + IdIn(Open("/item/Details/" + assembly), "/bom/Detail/"));
            Submit(Open(Regex.Match(bom, "href=\"(/bom/EditBOMStep/[^\"]*)\"").Groups[1].Value), "StepRef", step.ToString());   // its one step made the new one
            SiteResponse wo = Submit(Open("/workorder/Add", Submit(Open("/workorder/Add"), "ItemRef", assembly.ToString())), "QuantityOrdered", "2");
            Assert.True(wo.Status == 302 && wo.Location.StartsWith("/workorder/Details/"), wo.Status + " " + wo.Body);
            Assert.Matches("<td>Weld " + tag + "</td>[\\s\\S]*?<td>Main Warehouse</td>", Open(wo.Location));
            Open("/workorder/Edit/" + IdIn(wo.Location, "/workorder/Details/"));
        }

        [Fact]
        public void PurchaseOrderFromItsVendorsPageShowsTheVendorsName()
        {
            string vendor = "Dock Supply " + tag;
            string page = Open("/vendor/Details/" + NewVendor(vendor));
            string editor = Open(Regex.Match(page, "<a href=\"([^\"]*)\">New purchase order<").Groups[1].Value);
            Assert.Matches("<input type=\"text\" id=\"VendorRef\" class=\"ref-picker\"[^>]* value=\"" + vendor + "\"", editor);
        }

        [Fact]
        public void CountAndValueAdjustmentEditedFromTheirEditorsSaveOnTheirOwnPage()
        {
            // SaveData reads the document's number from the form's Id (and drops DocNo)
            foreach (string[] doc in new[] { new[] { "count", "Date", "11/30/2026" }, new[] { "valueadjustment", "Memo", "Revalued " + tag } })
            {
                int no = IdIn(Submit(Open("/" + doc[0] + "/Edit/0")).Location, "/" + doc[0] + "/Details/");
                SiteResponse edited = Submit(Open("/" + doc[0] + "/Edit/" + no), doc[1], doc[2]);
                Assert.StartsWith("/" + doc[0] + "/Details/" + no, edited.Location);
                Assert.Contains("<td>" + doc[2] + "</td>", Open(edited.Location));
            }
        }
    }
}
