using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The form template designer's settings that printing honours, set as its page's script sets them (the actions
    /// at the addresses the page names, their answers kept in the layout), saved and printed from a sales order's page: the
    /// details under each line, the order of the fields, a line filter and a custom message.</summary>
    [Collection("site")]
    public class FormTemplateDesignPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public FormTemplateDesignPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private string Open(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            Assert.True(page.Status == 200 && !page.Body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + page.Body);
            return page.Body;
        }

        /// <summary>Posts the fields (name, value, ...) to an address; fails on an error notice.</summary>
        private string Post(string path, params string[] fields)
        {
            var form = new List<string>();
            for (int i = 0; i < fields.Length; i += 2) form.Add(fields[i] + "=" + WebUtility.UrlEncode(fields[i + 1]));
            SiteResponse answer = site.Post(path, string.Join("&", form), cookies);
            Assert.True(answer.Status == 200 && !answer.Body.Contains("\"Title\":\"Error\""), path + ": " + answer.Status + " " + answer.Body);
            return answer.Body;
        }

        /// <summary>The page's first form posted as rendered (its hidden and text inputs, its selects' selected or first options), with the changes.</summary>
        private SiteResponse Submit(string page, params string[] changes)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match f in Regex.Matches(Regex.Match(page, "<form [\\s\\S]*?</form>").Value, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\""
                + "|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[6].Value, "<option value=\"([^\"]*)\"");
                fields[f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value] = WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value);
            }
            for (int i = 0; i < changes.Length; i += 2) fields[changes[i]] = changes[i + 1];
            return site.Post(Regex.Match(page, "<form action=\"([^\"]*)\"").Groups[1].Value, string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Attr(string page, string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(page, " " + name + "=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>A new sales order template from the menu's page: the designer and the layout it holds.</summary>
        private string Designer(out JObject layout)
        {
            string index = Open("/formtemplate");
            string options = Regex.Match(index, "<select name=\"recordType\">([\\s\\S]*?)</select>").Groups[1].Value;
            string designer = Open("/formTemplate?recordType=" + Regex.Match(options, "<option value=\"(\\d+)\">Sales order<").Groups[1].Value);
            layout = JObject.Parse(Attr(designer, "name=\"modelEdit\" value"));
            return designer;
        }

        /// <summary>The layout saved as the page saves it; then an order with a line of each item printed through it from its page.</summary>
        private string SaveAndPrint(string designer, JObject layout, params string[] items)
        {
            var template = JObject.Parse(Attr(designer, "name=\"formtemplate\" value"));
            template["Name"] = "Designed " + tag;
            string save = Regex.Match(designer, "<form id=\"form-designer\" method=\"post\" action=\"([^\"]*)\"").Groups[1].Value;
            Assert.Matches("\"FormId\":[1-9]", Post(save, "Id", "0", "formtemplate", template.ToString(), "ModifiedDate", Attr(designer, "name=\"ModifiedDate\" value"), "modelEdit", layout.ToString()));
            string name = "Designed " + tag;
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name).Body, "/customer/Details/(\\d+)").Groups[1].Value;
            string order = Regex.Match(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "LocationRef", "10").Location ?? "", "/salesorder/Details/(\\d+)").Groups[1].Value;
            Open("/salesorder/Details/" + order);
            foreach (string item in items)
            {
                Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + order + "&tranType=7&parentId=0");
                Post("/lineitem/SaveItemToDoc", "DocNo", order, "TranType", "7", "Id", item, "Quantity", "2", "Price", "9");
            }
            return Open(Regex.Match(Open("/salesorder/Details/" + order), "<li>Designed " + tag + ":\\s*<a href=\"([^\"]*)\" class=\"print-html\"").Groups[1].Value);
        }

        private string NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value).Body;
            return Regex.Match(Submit(edit, "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "12.5").Body, "(\\d+)").Value;
        }

        /// <summary>A subsection's used fields with the named one moved first, numbered as the page numbers them, the layout
        /// then posted to reorderPropertiesToPreview as the page posts it; its answer.</summary>
        private JObject MoveFirst(string designer, JObject layout, string property)
        {
            var section = layout["Sections"].First(s => s["SubSections"].Any(u => u["DisplayUnitsList"].Any(p => (string)p["PropertyName"] == property)));
            var units = (JArray)section["SubSections"].First(u => u["DisplayUnitsList"].Any(p => (string)p["PropertyName"] == property))["DisplayUnitsList"];
            Func<JToken, bool> isProperty = p => ((string)p["$type"]).StartsWith("FenneNix.DisplayProperty,");
            var moved = units.First(p => (string)p["PropertyName"] == property);
            moved.Remove();
            units.Insert(units.IndexOf(units.First(p => isProperty(p) && (bool)p["IsUsed"])), moved);
            int order = 1;
            foreach (var p in units.Where(isProperty)) p["Row"] = p["DisplayOrderToFormEdit"] = order++;
            string answer = Post(Attr(designer, "data-reorder"), "modelEdit", layout.ToString(), "propertyUnits", Attr(designer, "class=\"property-units\" value"),
                "sectionType", (string)section["Type"], "recordType", Attr(designer, "data-record-type"));
            return JObject.Parse((string)JObject.Parse(answer)["modelEdit"]);
        }

        [Fact]
        public void LotDetailsUnderEachLinePrintInTheOrderSet()
        {
            string designer = Designer(out JObject layout);
            string lots = Regex.Match(designer, "<option value=\"(\\d+)\">LotSerialNumber</option>").Groups[1].Value;
            var details = JObject.Parse(Post(Attr(designer, "data-details"), "rType", Attr(designer, "data-record-type"), "detailOption", layout["DetailsOption"].ToString(),
                "modelEdit", layout.ToString(), "detailType", lots, "isOnLoadPage", "false"))["dOp"];
            details = JObject.Parse(Post(Attr(designer, "data-details-use"), "dOptions", details.ToString(), "propertyname", "ExpirationDate", "val", "true", "rType", Attr(designer, "data-record-type")))["dOp"];
            var order = details["DisplayUnits"].Select(u => (string)u["PropertyName"]).OrderBy(p => p != "ExpirationDate").Select(p => new { propertyname = p });
            details["DisplayUnits"] = JObject.Parse(Post(Attr(designer, "data-details-order"), "neworder", JArray.FromObject(order).ToString(), "dOptions", details.ToString(),
                "rType", Attr(designer, "data-record-type")))["properties"];
            layout["DetailsOption"] = details;

            string item = NewItem("Lots " + tag);
            Open("/item/StartTrackLotOrSerial?itemId=" + item + "&enabled=true");
            for (int i = 0; i < 40 && !Open("/item/isTrackLotOrSerial?itemId=" + item).Contains("true"); i++) System.Threading.Thread.Sleep(250);
            string printed = SaveAndPrint(designer, layout, item);
            Assert.Matches("Expiration date</label>\\s*</td>\\s*<td>\\s*<label[^>]*>Lot or serial no</label>", printed);
        }

        [Fact]
        public void HeaderFieldAndLineColumnMovedPrintInTheirNewOrder()
        {
            string designer = Designer(out JObject layout);
            layout = MoveFirst(designer, MoveFirst(designer, layout, "Company.City"), "ItemRef.Name");
            string printed = SaveAndPrint(designer, layout, NewItem("Moved " + tag));
            Assert.True(printed.IndexOf("<b>City</b>") < printed.IndexOf("<b>Company name</b>"));
            Assert.True(printed.IndexOf(">Item ref</label>") < printed.IndexOf(">Line no</label>"));
        }

        [Fact]
        public void LineFilterPrintsOnlyTheMatchingLinesAndIsKept()
        {
            string designer = Designer(out JObject layout);
            var filter = new JObject { ["Filters"] = new JObject { ["Fields"] = new JArray(new JObject { ["PropertyName"] = "ItemRef.Name", ["Operator"] = 12, ["FilterValueArray"] = "Kept " + tag }), ["FilterLogic"] = "" } };
            layout = JObject.Parse((string)JObject.Parse(Post(Attr(designer, "data-filters"), "info", filter.ToString(), "modelEdit", layout.ToString()))["modelEdit"]);
            string printed = SaveAndPrint(designer, layout, NewItem("Kept " + tag), NewItem("Left " + tag));
            Assert.Contains("Kept " + tag, printed);
            Assert.DoesNotContain("Left " + tag, printed);
            string template = Regex.Match(Open("/formtemplate"), "<option value=\"(\\d+)\" >Designed " + tag).Groups[1].Value;
            Assert.Contains("Kept " + tag, Attr(Open("/formTemplate?id=" + template), "name=\"modelEdit\" value"));
        }

        [Fact]
        public void CustomMessageWrittenIsKeptAndPrinted()
        {
            string designer = Designer(out JObject layout);
            string encoded = (string)JObject.Parse(Post(Attr(designer, "data-encode"), "message", "HB thanks"))["encodedString"];
            layout["Sections"].First(s => (int)s["Type"] == (int)FenneNix.FormSectionEnum.Footer)["CustomMessageFooter"] = encoded;
            Assert.Contains(">HB thanks</h6>", SaveAndPrint(designer, layout));
            string template = Regex.Match(Open("/formtemplate"), "<option value=\"(\\d+)\" >Designed " + tag).Groups[1].Value;
            var reopened = JObject.Parse(Attr(Open("/formTemplate?id=" + template), "name=\"modelEdit\" value"));
            string kept = (string)reopened["Sections"].First(s => (int)s["Type"] == (int)FenneNix.FormSectionEnum.Footer)["CustomMessageFooter"];
            Assert.Equal("HB thanks", (string)JObject.Parse(Post(Attr(designer, "data-decode"), "message", kept))["decodedString"]);
        }

        [Fact]
        public void LogoPlacedRightIsPinnedRightAndCenteredIsCentered()
        {
            string designer = Designer(out JObject layout);
            string css = (string)JToken.Parse(Post(Attr(designer, "data-css"), "formContainer", layout["FormContainer"].ToString()));
            Func<FenneNix.PositionEnum, string> placed = p => (string)JToken.Parse(Post(Attr(designer, "data-logo"), "modelEdit", layout.ToString(), "propertyName", "Placement",
                "css", css, "value", ((int)p).ToString()));
            Assert.EndsWith(".editable_logo{left: auto}.editable_logo{right: 0}", placed(FenneNix.PositionEnum.Right));
            Assert.EndsWith(".editable_logo{right: 40%; left :40%}", placed(FenneNix.PositionEnum.Center));
        }
    }
}
