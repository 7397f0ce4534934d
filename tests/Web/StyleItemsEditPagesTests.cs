using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A style's items given their own values: the items page (Views/style/_styleItems) shows each editable
    /// column of StyleModel.ColumnDefinitions (Sku, UPC, Price dif, Cost dif, Is active) as a field of its row, and its Save
    /// (Views/style/_edit) posts what was typed in the items of the style's JSON (style/Edit's model), each marked changed.</summary>
    [Collection("site")]
    public class StyleItemsEditPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public StyleItemsEditPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            SiteResponse page = site.Get(path.Split('?')[0], path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "", cookies);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + page.Location);
                page = site.Get((path = page.Location).Split('?')[0], path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "", cookies);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's form posting to the action named, its text, hidden and checked fields with the given ones set.</summary>
        private SiteResponse Submit(string body, string action, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>\\s*<option value=\"([^\"]*)\""))
                if (m.Groups[5].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[5].Value, m.Groups[6].Value));
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked"))
                    fields.Add(new KeyValuePair<string, string>(m.Groups[2].Value, System.Net.WebUtility.HtmlDecode(m.Groups[3].Value)));
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                int at = fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i], set[i + 1]);
                if (at < 0) fields.Add(field); else fields[at] = field;
            }
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
            return site.Post(to, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The style's JSON the items page holds (its form's model).</summary>
        private static JObject Model(string page)
        {
            return JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<textarea name=\"model\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value));
        }

        /// <summary>Each row of the items page by its selections: its fields' values (a check box's checked or not).</summary>
        private static Dictionary<string, string> Rows(string page)
        {
            return Regex.Matches(page, "<tr><td>([^<]*)</td>([\\s\\S]*?)</tr>").Cast<Match>().ToDictionary(r => r.Groups[1].Value,
                r => string.Join(" ", Regex.Matches(r.Groups[2].Value, "<input type=\"(\\w+)\"[^>]*data-property=\"(\\w+)\"([^>]*)>").Cast<Match>()
                    .Select(f => f.Groups[2].Value + "=" + (f.Groups[1].Value == "checkbox" ? f.Groups[3].Value.Contains("checked") + "" : Regex.Match(f.Groups[3].Value, "value=\"([^\"]*)\"").Groups[1].Value))));
        }

        [Fact]
        public void StyleItemsOwnSkuPriceDifferenceAndActiveAreSavedFromTheirRows()
        {
            // a style of own SKUs of Colour (Red, Blue) x Size (S, M), priced 20, its items added and saved
            var attributes = new List<string>();
            foreach (var a in new[] { new[] { "Colour", "Red", "Blue" }, new[] { "Size", "S", "M" } })
            {
                string rows = new JArray(a.Skip(1).Select(n => new JObject { { "Name", n }, { "Abbreviation", n.Substring(0, 1) }, { "IsActive", true } })).ToString();
                attributes.Add((string)JObject.Parse(Submit(Open("/profile/e?rectype=Attributes&id=0"), "profile/s", "Name", a[0] + " " + tag, "SelectionsJson", rows).Body)["NewId"]);
            }
            SiteResponse saved = Submit(Open("/style/Add"), "style/Add", "Data.Name", "Cap " + tag, "Data.Price", "20", "Data.Cost", "8", "UsedAttributes", "[" + string.Join(",", attributes) + "]", "Data.VariationWithOwnSKU", "true");
            string items = Regex.Match(Open(saved.Location ?? ""), "href=\"(/style/ChildList/\\d+)\">Style items<").Groups[1].Value, item = items.Split('/').Last();
            JObject model = Model(Open(items));
            model["Data"]["Items"] = JArray.Parse((string)JObject.Parse(site.Post("/style/AddAllSelections", "id=" + item, cookies).Body)["AdditionalMessage"]);
            site.Post("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()), cookies);

            // the rows' fields, then what was typed in them posted as the page's Save does: Red / M given Sku RM-1 and Price dif 2,
            // Blue / S made inactive
            string page = Open(items);
            Assert.Equal("Sku=Cap " + tag + "-R-M UPC= PriceDif=0.0000 CostDif=0.0000 IsActive=True", Rows(page)["Red / M"]);
            List<string> names = Rows(page).Keys.ToList();
            model = Model(page);
            JToken redM = model["Data"]["Items"][names.IndexOf("Red / M")], blueS = model["Data"]["Items"][names.IndexOf("Blue / S")];
            redM["Sku"] = "RM-1"; redM["PriceDif"] = 2; redM["HasChanges"] = true;
            blueS["IsActive"] = false; blueS["HasChanges"] = true;
            Assert.Contains("RM-1", (string)JObject.Parse(site.Post("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString(Newtonsoft.Json.Formatting.None)), cookies).Body)["Message"]);

            Dictionary<string, string> reopened = Rows(Open(items));
            Assert.Equal("Sku=RM-1 UPC= PriceDif=2.0000 CostDif=0.0000 IsActive=True", reopened["Red / M"]);
            Assert.Equal("Sku=Cap " + tag + "-B-S UPC= PriceDif=0.0000 CostDif=0.0000 IsActive=False", reopened["Blue / S"]);
            string variant = Open("/item/Details/" + (int.Parse(item) + 2));   // Red / M's own item: the style's price + 2
            Assert.Contains("<title>Item Detail - RM-1 - ELVODEX</title>", variant);
            Assert.Contains("<th data-property=\"Price\">Price</th><td>22.0000</td>", variant);
        }

        [Fact]
        public void RefusedStyleItemsSaveIsShownAsANoticeAndLeavesTheRows()
        {
            // a style of own SKUs of Colour (Red, Blue) x Size (S, M) with no abbreviations: its 4 items get the same SKU
            var attributes = new List<string>();
            foreach (var a in new[] { new[] { "Colour", "Red", "Blue" }, new[] { "Size", "S", "M" } })
            {
                string rows = new JArray(a.Skip(1).Select(n => new JObject { { "Name", n }, { "Abbreviation", "" }, { "IsActive", true } })).ToString();
                attributes.Add((string)JObject.Parse(Submit(Open("/profile/e?rectype=Attributes&id=0"), "profile/s", "Name", a[0] + " " + tag, "SelectionsJson", rows).Body)["NewId"]);
            }
            SiteResponse saved = Submit(Open("/style/Add"), "style/Add", "Data.Name", "Hat " + tag, "Data.Price", "20", "Data.Cost", "8", "UsedAttributes", "[" + string.Join(",", attributes) + "]", "Data.VariationWithOwnSKU", "true");
            string items = Regex.Match(Open(saved.Location ?? ""), "href=\"(/style/ChildList/\\d+)\">Style items<").Groups[1].Value, page = Open(items);
            JObject model = Model(page);
            model["Data"]["Items"] = JArray.Parse((string)JObject.Parse(site.Post("/style/AddAllSelections", "id=" + items.Split('/').Last(), cookies).Body)["AdditionalMessage"]);
            JObject refusal = JObject.Parse(site.Post("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()), cookies).Body);
            Assert.Equal("Full name must be unique.", (string)refusal["Message"]);
            Assert.Equal(0, (int)refusal["Type"]);

            // the page's Save shows a refusal (a notice not of Type 1) as pageAnswers.js shows one, and leaves its rows as typed
            Assert.Matches(@"if \(notice\.Type !== 1\) \{ pageNotice\(notice\); return; \}\s*\$\('#styleItems'\)\.html\(notice\.Message\)", page);
            Assert.Contains("window.pageNotice = show;", System.IO.File.ReadAllText(System.IO.Path.Combine(site.Root, "Scripts", "pageAnswers.js")));
        }
    }
}
