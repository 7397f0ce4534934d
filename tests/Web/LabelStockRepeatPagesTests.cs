using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The label designer's stock and repeat, as Scripts/label.js works the page: a stock defined
    /// on it (label/addTemplate) and loaded (label/getTemplateConfigUrl) as the sheet the save sends; the countable properties
    /// (label/getOnlyCountableProps) of those it offers, one kept as the label's PropertyToRepeat; the label printed from an item's page.</summary>
    [Collection("site")]
    public class LabelStockRepeatPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public LabelStockRepeatPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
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

        private string Post(string path, IEnumerable<KeyValuePair<string, string>> fields)
        {
            string body = site.Post(WebUtility.HtmlDecode(path), string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", body);
            return body;
        }

        private static string Attr(string page, string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(page, " " + name + "=\"([^\"]*)\"").Groups[1].Value);
        }

        private static string Hidden(string page, string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(page, "<input type=\"hidden\" name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>A new item label from the menu's page, saved as label.js sends it (its name printed), changed by the caller; its id.</summary>
        private string SaveNewLabel(Action<string, JObject> change, Func<string, string> sheet)
        {
            string options = Regex.Match(Open("/label"), "<select name=\"recordType\">([\\s\\S]*?)</select>").Groups[1].Value;
            string page = Open("/label?recordType=" + Regex.Match(options, "<option value=\"(\\d+)\">Item</option>").Groups[1].Value);
            var template = JObject.Parse(Hidden(page, "labeltemplate"));
            template["Name"] = "Label " + tag;
            change(page, template);
            string units = "[{\"Type\":0,\"PropertyName\":\"Name\",\"Caption\":\"Name\",\"ShowLabel\":true,\"LabelDesign\":{\"Type\":100,\"Position\":{\"X\":5,\"Y\":5},\"Size\":{\"Width\":180,\"Height\":20},\"Font\":{\"font\":\"Arial\",\"size\":\"12px\"}}}]";
            string saved = Post(Regex.Match(page, "<form id=\"label-designer\" method=\"post\" action=\"([^\"]*)\"").Groups[1].Value, new Dictionary<string, string> {
                { "Id", "0" }, { "labeltemplate", template.ToString() }, { "ModifiedDate", Hidden(page, "ModifiedDate") }, { "modelEdit", units },
                { "savedlabelsize", sheet(page) } });
            return Regex.Match(saved, "\"Id\":(\\d+)").Groups[1].Value;
        }

        /// <summary>The fields of a page's form of the action as a browser posts them (hidden and text inputs, selects' chosen option).</summary>
        private static Dictionary<string, string> Form(string page, string action)
        {
            var fields = new Dictionary<string, string>();
            string form = Regex.Match(page, "<form [^>]*action=\"" + Regex.Escape(action) + "\"[^>]*>([\\s\\S]*?)</form>").Groups[1].Value;
            foreach (Match f in Regex.Matches(form, "<input (?:name=\"([^\"]+)\" type=\"hidden\"|type=\"(?:text|hidden)\" name=\"([^\"]+)\")(?: id=\"[^\"]*\")?(?: value=\"([^\"]*)\")?|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\" selected");
                if (!option.Success) option = Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\"");
                fields[f.Groups[1].Value + f.Groups[2].Value + f.Groups[4].Value] = WebUtility.HtmlDecode(f.Groups[3].Value + option.Groups[1].Value);
            }
            return fields;
        }

        /// <summary>The label printed from the page of a new part of that price.</summary>
        private string PrintedForItem(string label, string price)
        {
            string add = Open("/item/Add");
            var type = Form(add, "/item/Add");
            type["Type"] = Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value;
            var fields = Form(Post("/item/Add", type), "/item/Edit");
            fields["Name"] = fields["FullName"] = "Labelled " + tag;
            fields["Price"] = price;
            string id = Regex.Match(Post("/item/Edit", fields), "/item/Details/(\\d+)").Groups[1].Value;
            return Open(Regex.Match(Open("/item/Details/" + id), "<a href=\"([^\"]*templateId=" + label + "&amp;[^\"]*)\" class=\"label-preview\"").Groups[1].Value);
        }

        [Fact]
        public void LabelOnAStockDefinedOnTheDesignerPrintsThirtyToAPage()
        {
            string stock = null;
            string label = SaveNewLabel((page, template) =>
            {
                // the New stock fields posted to addTemplate, the stock picked loaded through getTemplateConfigUrl
                var sheet = new Dictionary<string, string> { { "Name", "Letter 3 x 10 " + tag }, { "PageWidth", "8.5" }, { "PageHeight", "11" }, { "LeftMargin", "0.19" },
                    { "TopMargin", "0.5" }, { "Rows", "10" }, { "Columns", "3" }, { "LabelWidth", "2.625" }, { "LabelHeight", "1" }, { "HorizantalPitch", "0.125" }, { "VerticalPitch", "0" } };
                Assert.Equal(sheet.Keys.OrderBy(k => k), Regex.Matches(Regex.Match(page, "<fieldset class=\"label-new-stock\">[\\s\\S]*?</fieldset>").Value, "name=\"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(k => k));
                stock = (string)JObject.Parse(Post(Attr(page, "data-add-stock"), sheet))["id"];
                template["SavedLabelSizeId"] = new JObject { { "Id", int.Parse(stock) } };
            }, page => (string)JObject.Parse(Open(Attr(page, "data-stock") + "?id=" + stock))["container"]);

            string reopened = Open("/label?id=" + label);
            Assert.Contains("<option value=\"" + stock + "\" selected>Letter 3 x 10 " + tag + "</option>", reopened);
            Assert.Contains("(10 x 3 labels)", reopened);
            string printed = PrintedForItem(label, "1");
            Assert.Equal(30, Regex.Matches(printed, "<div class=\"label\"").Count);
            Assert.Single(Regex.Matches(printed, ">LABELLED " + tag.ToUpperInvariant() + "</p>"));
        }

        [Fact]
        public void LabelRepeatedByACountablePropertyPrintsOncePerUnit()
        {
            string label = SaveNewLabel((page, template) =>
            {
                // the properties the page offers, of which getOnlyCountableProps keeps the numbers
                var offered = new Dictionary<string, string> { { "rType", Attr(page, "data-record-type") } };
                var options = Regex.Matches(Regex.Match(page, "<select class=\"label-property\">[\\s\\S]*?</select>").Value, "<option value=\"([^\"]*)\">([^<]*)<").Cast<Match>().ToList();
                for (int i = 0; i < options.Count; i++) { offered["du[" + i + "].Value"] = options[i].Groups[1].Value; offered["du[" + i + "].Text"] = options[i].Groups[2].Value; }
                var countable = JArray.Parse((string)JToken.Parse(Post(Attr(page, "data-countable"), offered))).Select(o => (string)o["Value"]).ToList();
                Assert.Contains("Price", countable);
                Assert.DoesNotContain("Name", countable);
                template["RepeatBasedOnProp"] = true;
                template["PropertyToRepeat"] = "Price";
            }, page => Hidden(page, "savedlabelsize"));

            Assert.Matches("class=\"label-repeat\" checked />[\\s\\S]*data-value=\"Price\"", Open("/label?id=" + label));
            Assert.Equal(3, Regex.Matches(PrintedForItem(label, "3"), ">LABELLED " + tag.ToUpperInvariant() + "</p>").Count);
        }
    }
}
