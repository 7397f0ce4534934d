using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A reference whose choices its editor gives under its join (_EditorFields' JoinList) is picked by name:
    /// an RMA type's repair type (the list RepairTypeID, its column), an item group's sale and purchase units (UomRef's list,
    /// the same table).</summary>
    [Collection("site")]
    public class JoinedChoicesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public JoinedChoicesPagesTests(SiteFixture site)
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
        /// list's first), with the given fields set; the id of the record saved.</summary>
        private string Save(string page, params string[] set)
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
            JObject saved = JObject.Parse(site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies).Body);
            Assert.True((int)saved["NewId"] > 0, saved.ToString());
            return (string)saved["NewId"];
        }

        /// <summary>The value of a select's option, picked by its name.</summary>
        private static string Option(string page, string key, string name)
        {
            Match option = Regex.Match(Regex.Match(page, "<select name=\"" + key + "\"[\\s\\S]*?</select>").Value, "<option value=\"(\\d+)\">" + name + "</option>");
            Assert.True(option.Success, "no " + name + " to pick for " + key + " in " + page);
            return option.Groups[1].Value;
        }

        private static string Chosen(string page, string key)
        {
            return Regex.Match(Regex.Match(page, "<select name=\"" + key + "\"[\\s\\S]*?</select>").Value, "selected=\"selected\">([^<]*)<").Groups[1].Value;
        }

        [Fact]
        public void RmaTypesRepairTypeIsPickedByName()
        {
            string page = Open("/profile/e/RMAType/0");
            // unpicked, its required mark refuses a Name alone
            Assert.Matches("<select name=\"RepairTypeRef\" id=\"RepairTypeRef\" data-val-required=\"Repair type ref is required.\">\\s*<option value=\"\"></option>", page);

            string id = Save(page, "Name", "Rework " + tag, "RepairTypeRef", Option(page, "RepairTypeRef", "Return and repair for stock"));
            Assert.Equal("Return and repair for stock", Chosen(Open("/profile/e/RMAType/" + id), "RepairTypeRef"));
        }

        [Fact]
        public void ItemGroupsUnitsArePickedByName()
        {
            string account = Save(Open("/profile/e/Account/0"), "FullName", "Sales " + tag, "Name", "Sales " + tag, "AccountType", "Income");
            string page = Open("/profile/e/ItemGroup/0");
            string id = Save(page, "Name", "Bulk " + tag, "ShortName", "B" + tag, "ItemType", "10", "UomRef", Option(page, "UomRef", "Each"),
                "IncomeAccountRef", account, "COGSAccountRef", account, "AssetAccountRef", account, "SaleUomRef", Option(page, "SaleUomRef", "Hour"),
                "PurchaseUomRef", Option(page, "PurchaseUomRef", "Each"), "SaleUomConversionRate", "1", "PurchaseUomConversionRate", "1", "UseUomConversionRate", "1");

            string reopened = Open("/profile/e/ItemGroup/" + id);
            Assert.Equal("Hour", Chosen(reopened, "SaleUomRef"));
            Assert.Equal("Each", Chosen(reopened, "PurchaseUomRef"));
        }
    }
}
