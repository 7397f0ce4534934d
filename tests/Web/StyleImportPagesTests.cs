using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Pages that showed what they hold: a style's items page names each item by its selections under the
    /// style's title (Views/style/_edit, _styleItems, as StyleModel.ColumnDefinitions lays them out), a style of own SKUs its
    /// variants' own items (StyleTypeEnum); an import job reopens from its row of the import list (AppListModel's ImportJob links).</summary>
    [Collection("site")]
    public class StyleImportPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public StyleImportPagesTests(SiteFixture site)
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

        /// <summary>The page's form posting to the action named, its fields as a browser sends them (text, hidden, checked boxes)
        /// with the given ones set, as form fields or (a file given) a multipart body.</summary>
        private SiteResponse Submit(string body, string action, string file, params string[] set)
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
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value), b = "----" + tag;
            return site.Post(to, file == null ? string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))
                : string.Concat(fields.Select(f => "--" + b + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n"))
                    + "--" + b + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + tag + ".csv\"\r\nContent-Type: text/csv\r\n\r\n" + file + "\r\n--" + b + "--\r\n", cookies);
        }

        /// <summary>The first cell of each row of the style's items.</summary>
        private static List<string> Items(string html)
        {
            return Regex.Matches(html, "<tr><td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>A style of HB Colour (Red, Blue) and HB Size (S, M), its attributes made through their editor, made through
        /// style/Add with the given fields; its items page, from its item's Style items link.</summary>
        private string NewStyle(string style, params string[] set)
        {
            var attributes = new List<string>();
            foreach (var a in new[] { new[] { "HB Colour", "Red", "Blue" }, new[] { "HB Size", "S", "M" } })
            {
                string rows = new JArray(a.Skip(1).Select(n => new JObject { { "Name", n }, { "Abbreviation", n.Substring(0, 1) }, { "IsActive", true } })).ToString();
                attributes.Add((string)JObject.Parse(Submit(Open("/profile/e?rectype=Attributes&id=0"), "profile/s", null, "Name", a[0] + " " + tag, "SelectionsJson", rows).Body)["NewId"]);
            }
            SiteResponse saved = Submit(Open("/style/Add"), "style/Add", null, new[] { "Data.Name", style, "Data.Price", "20", "Data.Cost", "8", "UsedAttributes", "[" + string.Join(",", attributes) + "]" }.Concat(set).ToArray());
            return Regex.Match(Open(saved.Location ?? ""), "href=\"(/style/ChildList/\\d+)\">Style items<").Groups[1].Value;
        }

        /// <summary>Every combination added (style/AddAllSelections), then saved with the style the page holds, as its script posts
        /// them (style/Edit); the two answers' items.</summary>
        private string[] AddAllAndSave(string items, string page)
        {
            JObject added = JObject.Parse(site.Post("/style/AddAllSelections", "id=" + items.Split('/').Last(), cookies).Body);
            JObject model = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<textarea name=\"model\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value));
            model["Data"]["Items"] = JArray.Parse((string)added["AdditionalMessage"]);
            return new[] { (string)added["Message"], (string)JObject.Parse(site.Post("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()), cookies).Body)["Message"] };
        }

        [Fact]
        public void StyleItemsPageNamesEachItemByItsSelectionsUnderTheStylesTitle()
        {
            string style = "Shirt " + tag, items = NewStyle(style);
            string page = Open(items);
            Assert.Contains("<title>Style items - " + style + " - ELVODEX</title>", page);
            Assert.DoesNotContain("ItemLinkOption", Regex.Replace(page, "<textarea[\\s\\S]*?</textarea>", ""));
            Assert.DoesNotContain("ColumnDefinitions", Regex.Replace(page, "<textarea[\\s\\S]*?</textarea>", ""));
            string[] named = { "Red / S", "Red / M", "Blue / S", "Blue / M" };
            foreach (string answer in AddAllAndSave(items, page))
                Assert.Equal(named, Items(answer));
            Assert.Equal(named, Items(Open(items)));
        }

        [Fact]
        public void StyleOfEachVariantItsOwnSkuKeepsTheVariantsItemsOfTheirOwn()
        {
            // StyleModel saves such a style as VariationWithOwnSKU, which StyleService makes an item of each variant for (MultipleItem)
            string style = "Coat " + tag, items = NewStyle(style, "Data.VariationWithOwnSKU", "true");
            AddAllAndSave(items, Open(items));
            string page = Open(items);   // the SKUs as read back: the names of the items the variants point at
            Assert.Contains("<th data-property=\"Sku\">", page);
            Assert.Equal(new[] { "R-S", "R-M", "B-S", "B-M" }.Select(s => style + "-" + s), Regex.Matches(page, "data-property=\"Sku\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void StylesPriceEditedFromItsItemsEditorKeepsEachVariantsDifference()
        {
            // StyleService.UpdateStyle: SaveStyleItems adds each variant's difference to the style's new cost and price
            string items = NewStyle("Vest " + tag, "Data.VariationWithOwnSKU", "true"), item = items.Split('/').Last();
            AddAllAndSave(items, Open(items));
            Assert.Equal("\"/item/Details/" + item + "\"", Submit(Open("/item/Edit/" + item), "item/Edit/" + item, null, "Price", "25", "StdCost", "10").Body);
            Assert.Equal(Enumerable.Repeat("0.0000 0.0000", 4), Regex.Matches(Open(items), "data-property=\"PriceDif\" value=\"([^\"]*)\"[^<]*</td>\\s*<td>\\s*<input type=\"number\" step=\"any\" data-property=\"CostDif\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
            string variant = Open("/item/Details/" + (int.Parse(item) + 1));   // the first variant's own item, made after the style's
            Assert.Contains("<title>Item Detail - Vest " + tag + "-R-S - ELVODEX</title>", variant);
            Assert.Contains("<th data-property=\"Price\">Price</th><td>25.0000</td>", variant);
        }

        [Fact]
        public void ImportJobLeftHalfDoneReopensFromItsRowOfTheImportList()
        {
            string answer = Submit(Open("/import/createJob"), "createJob", "Name,CompanyName\r\nHalf " + tag + ",H\r\n", "RecordType", "Customer").Body ?? "";
            string job = Regex.Match(answer, "^\"/import/startImport/(\\d+)\"$").Groups[1].Value;
            Assert.True(job != "", answer);
            // the list as its search asks for it (lists/getHtml): the job's row opens the job by its file's name
            string list = Open("/import");
            JObject state = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(list, "<div class=\"list-paging\" data-list=\"([^\"]*)\"").Groups[1].Value));
            ((JArray)state["Filters"]["Fields"]).Add(new JObject { ["PropertyName"] = "FileName", ["Operator"] = 12, ["FilterValueArray"] = tag, ["IsSearchBy"] = true, ["IsSaved"] = false });
            string rows = (string)JObject.Parse(site.Post("/lists/getHtml", state.ToString(Newtonsoft.Json.Formatting.None), cookies).Body)["HTML"];
            Assert.Contains("<a href=\"/import/startImport/" + job + "\">" + tag + "</a>", rows);
            Assert.Matches("data-property=\"FileName\">[^<]*</th><td>" + tag + "</td>", Open("/import/startImport/" + job));
        }
    }
}
