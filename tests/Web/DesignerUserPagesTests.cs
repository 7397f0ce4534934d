using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The layout editor, the form template designer and the label designer as their pages offer them: the record picked
    /// by name from the menu's page, the layout or template the page holds posted to the action its script calls for a change
    /// (the action's address as the page names it), the answer kept and posted with the next change, then saved.</summary>
    [Collection("site")]
    public class DesignerUserPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public DesignerUserPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>The page after its redirects; fails on a server error or an error notice.</summary>
        private string Open(string path)
        {
            SiteResponse page = null;
            for (int i = 0; i < 4; i++, path = page.Location)
            {
                string[] to = WebUtility.HtmlDecode(path).Split('?');
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
                Assert.False(to[0].StartsWith("/notification", StringComparison.OrdinalIgnoreCase), Regex.Replace(page.Body ?? "", "<[^>]*>|\\s+", " "));
                if (page.Status != 302) break;
            }
            Assert.True(page.Status == 200 && !page.Body.Contains("<h1>Error</h1>"), path + ": " + page.Status + " " + page.Body);
            return System.Text.RegularExpressions.Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

        /// <summary>The fields of a page's form of the action, as a browser posts them: its hidden and text inputs, its checked
        /// boxes and its selects' selected (else first) options.</summary>
        private static Dictionary<string, string> Form(string page, string action)
        {
            var fields = new Dictionary<string, string>();
            string form = Regex.Match(page, "<form [^>]*action=\"" + Regex.Escape(action) + "\"[^>]*>([\\s\\S]*?)</form>").Groups[1].Value;
            foreach (Match f in Regex.Matches(form, "<input (?:name=\"([^\"]+)\" type=\"hidden\"|type=\"(?:text|hidden)\" name=\"([^\"]+)\")(?: id=\"[^\"]*\")?(?: value=\"([^\"]*)\")?"
                + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"(true)\" checked|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected");
                if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                fields[f.Groups[1].Value + f.Groups[2].Value + f.Groups[4].Value + f.Groups[6].Value] = WebUtility.HtmlDecode(f.Groups[3].Value + f.Groups[5].Value + option.Groups[1].Value);
            }
            return fields;
        }

        /// <summary>Posts the fields (name, value, ...) to an address, over the given ones; fails on an error notice.</summary>
        private string Post(string path, Dictionary<string, string> form, params string[] fields)
        {
            form = new Dictionary<string, string>(form ?? new Dictionary<string, string>());
            for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
            string body = site.Post(WebUtility.HtmlDecode(path), string.Join("&", form.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", body);
            return body;
        }

        /// <summary>An attribute of the page's first element carrying it.</summary>
        private static string Attr(string page, string name)
        {
            return WebUtility.HtmlDecode(Regex.Match(page, " " + name + "=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>The value of a select's option named by its text.</summary>
        private static string Option(string page, string select, string text)
        {
            string options = Regex.Match(page, "<select name=\"" + select + "\"[^>]*>([\\s\\S]*?)</select>").Groups[1].Value;
            return Regex.Match(options, "<option value=\"([^\"]*)\">" + Regex.Escape(text) + "</option>").Groups[1].Value;
        }

        private string NewCustomer(string name, params string[] fields)
        {
            var form = new List<string> { "FullName", name, "Name", name, "CompanyName", name };
            form.AddRange(fields);
            return Regex.Match(Post("/customer/Edit/0", Form(Open("/customer/Edit/0"), "/customer/Edit/0"), form.ToArray()), "/customer/Details/(\\d+)").Groups[1].Value;
        }

        [Fact]
        public void CustomerDetailsLayoutGetsAPropertyAddedAndATabMovedSavedAndReverted()
        {
            string customer = NewCustomer("Laid out " + Guid.NewGuid().ToString("N").Substring(0, 6), "Website", "www.laidout.test");
            // as laid out by default: the website before the full name, the Ship Doc tab before the Attachments tab
            Func<string, bool> byDefault = page => page.IndexOf("<th>Website</th>") < page.IndexOf("<th>FullName</th>"),
                tabsByDefault = page => page.IndexOf("id=\"CustomerShipDoc\"") < page.IndexOf("id=\"CustomerAttachments\"");
            string details = Open("/customer/Details/" + customer);
            Assert.True(byDefault(details) && tabsByDefault(details));

            // the menu's page: the customer picked by name, its details page's layout
            string index = Open("/layouteditor");
            string editor = Open("/layoutEditor/Edit?recordType=" + Option(index, "recordType", "Customer") + "&layoutType=" + Option(index, "layoutType", "Details page"));
            string model = Attr(editor, "id=\"layout-model\" name=\"model\" value");
            var layout = JObject.Parse(model);
            var container = layout["DisplayContainers"].First(c => c["Tabs"] == null);
            var website = container["DisplayUnits"].First(u => (string)u["PropertyName"] == "Website");
            try
            {
                // the website taken off its container and added to it again (at its end), the Attachments tab moved before Ship Doc
                model = JsonConvert.DeserializeObject<string>(Post(Attr(editor, "data-remove-unit"), null, "model", model, "key", (string)container["Key"], "col", (string)website["Column"], "row", (string)website["Row"]));
                model = JsonConvert.DeserializeObject<string>(Post(Attr(editor, "data-add-unit"), null, "model", model, "key", (string)container["Key"], "col", "1", "propertyName", "Website", "type", "0"));
                var tabs = JObject.Parse(model)["DisplayContainers"].First(c => c["Tabs"] != null);
                var order = tabs["Tabs"].OrderBy(t => (int)t["DisplayOrder"]).Select(t => (string)t["Id"]).ToList();
                int at = order.IndexOf("CustomerAttachments");
                order.Insert(at - 1, "CustomerAttachments");
                order.RemoveAt(at + 1);
                model = JsonConvert.DeserializeObject<string>(Post(Attr(editor, "data-reorder-tab"), null, "model", model, "key", (string)tabs["Key"],
                    "order", JsonConvert.SerializeObject(order.Select((id, i) => new { id = id, order = i + 1 }))));
                Assert.Matches("^\\d+$", Post(Attr(editor, "data-save"), null, "model", model));

                details = Open("/customer/Details/" + customer);
                Assert.False(byDefault(details));
                Assert.False(tabsByDefault(details));
            }
            finally
            {
                Open(Regex.Match(editor, "<a class=\"layout-revert\" href=\"([^\"]*)\"").Groups[1].Value);
            }
            details = Open("/customer/Details/" + customer);
            Assert.True(byDefault(details) && tabsByDefault(details));

            // an item's details layout opens
            Assert.Contains("data-save=", Open("/layoutEditor/Edit?recordType=" + Option(index, "recordType", "Item") + "&layoutType=" + Option(index, "layoutType", "Details page")));
        }

        [Fact]
        public void SalesOrderFormTemplateGetsAFontAColourAndAFieldRemovedSavedAndPrinted()
        {
            // the menu's page: a new template for sales orders, picked by name
            string index = Open("/formtemplate");
            string designer = Open("/formTemplate?recordType=" + Option(index, "recordType", "Sales order"));
            Func<string, string> field = input => Attr(designer, "name=\"" + input + "\" value");
            var layout = JObject.Parse(field("modelEdit"));
            var template = JObject.Parse(field("formtemplate"));
            string name = "Printed " + Guid.NewGuid().ToString("N").Substring(0, 6);
            template["Name"] = name;

            // the item list's description taken off (editProperty answers the changed layout); another font and colour set in it
            var items = layout["Sections"].SelectMany(s => s["SubSections"].Select(u => new { section = s, sub = u }))
                .First(x => x.sub["DisplayUnitsList"].Any(u => (string)u["PropertyName"] == "Description" && (bool)u["IsUsed"]));
            string answer = Post(Attr(designer, "data-edit-property"), null, "modelEdit", layout.ToString(), "propertyUnits", Attr(designer, "class=\"property-units\" value"),
                "sectionType", (string)items.section["Type"], "subsectionType", (string)items.sub["Type"], "recordType", Attr(designer, "data-record-type"),
                "propertyName", "Description", "isChecked", "false");
            layout = JObject.Parse((string)JObject.Parse(answer)["modelEdit"]);
            layout["FormContainer"]["Font"]["Font"] = "Courier New";
            layout["FormContainer"]["Color"] = "#aa3300";
            Assert.Contains("#aa3300", Post(Attr(designer, "data-color"), null, "modelEdit", layout.ToString(), "propertyName", "Color", "css", "tr.editable_color{}", "value", "#aa3300"));
            string save = Regex.Match(designer, "<form id=\"form-designer\" method=\"post\" action=\"([^\"]*)\"").Groups[1].Value;
            Assert.Matches("\"FormId\":[1-9]", Post(save, Form(designer, save), "formtemplate", template.ToString(), "modelEdit", layout.ToString()));

            // a sales order printed through it from its page
            string customer = NewCustomer("Form " + name);
            var form = Form(Open("/salesorder/AddFromCustomer?custId=" + customer), "/salesorder/Edit");
            form["LocationRef"] = "10";
            string order = Regex.Match(site.Post("/salesorder/Edit", string.Join("&", form.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Location ?? "",
                "/salesorder/Details/(\\d+)").Groups[1].Value;
            string details = Open("/salesorder/Details/" + order);
            string printed = Open(Regex.Match(details, "<li>" + name + ":\\s*<a href=\"([^\"]*)\" class=\"print-html\"").Groups[1].Value);
            Assert.Contains(".editable_font{font-family : Courier New}", printed);
            Assert.Contains("tr.editable_color{background : #aa3300}", printed);
            Assert.Contains(">Item ref</label>", printed);
            Assert.DoesNotContain(">Description</label>", printed);
        }

        [Fact]
        public void ItemLabelMadeWithTwoFieldsSavedAndPrinted()
        {
            // the menu's page: a new label for items, picked by name, given the item's name and price as its script adds them
            string designer = Open("/label?recordType=" + Option(Open("/label"), "recordType", "Item"));
            string save = Regex.Match(designer, "<form id=\"label-designer\" method=\"post\" action=\"([^\"]*)\"").Groups[1].Value;
            var fields = Form(designer, save);
            string name = "Two fields " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var template = JObject.Parse(fields["labeltemplate"]);
            var sheet = JObject.Parse(fields["savedlabelsize"]);
            template["Name"] = sheet["Name"] = name;
            var units = new JArray(new[] { "Name", "Price" }.Where(p => designer.Contains("<option value=\"" + p + "\">")).Select((p, i) => JObject.FromObject(new
            {
                Type = 0, PropertyName = p, Caption = p, ShowLabel = true,
                LabelDesign = new { Type = 100, Position = new { X = 5, Y = 5 + 25 * i }, Size = new { Width = 180, Height = 20 }, Font = new { font = "Arial", size = "12px" } }
            })));
            Assert.Equal(2, units.Count);
            units.Add(JObject.FromObject(new { Type = 5, Caption = "Keep dry <indoors>", LabelDesign = new { Type = 100, Position = new { X = 5, Y = 55 }, Size = new { Width = 180, Height = 20 } } }));   // a text of its own
            string label = Regex.Match(Post(save, fields, "labeltemplate", template.ToString(), "savedlabelsize", sheet.ToString(), "modelEdit", units.ToString()), "\"Id\":(\\d+)").Groups[1].Value;
            Assert.Contains("name=\"Id\" value=\"" + label + "\"", Open("/label?id=" + label));

            // an item's label printed through it from the item's page: its name and its price
            string add = Open("/item/Add"), item = "Labelled " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var type = Form(add, "/item/Add");
            type["Type"] = Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value;
            string edit = site.Post("/item/Add", string.Join("&", type.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Body;
            string id = Regex.Match(Post("/item/Edit", Form(edit, "/item/Edit"), "Name", item, "FullName", item, "Price", "12.5"), "/item/Details/(\\d+)").Groups[1].Value;
            string printed = Open(Regex.Match(Open("/item/Details/" + id), "<li>" + name + ":\\s*<a href=\"([^\"]*)\" class=\"label-preview\"").Groups[1].Value);
            Assert.Contains(">" + item.ToUpperInvariant() + "</p>", printed);
            Assert.Contains(">12.5000</p>", printed);
            Assert.Contains(">Keep dry &lt;indoors&gt;</p>", printed);
            Assert.Contains("top:55px; left:5px", printed);   // the text's place: 55 down, 5 across
        }
    }
}
