using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Records edited with their rows: the generic editor (profile/e) and the custom field editor lay out a
    /// record's rows (_EditorRows) and post them as SelectionsJson, as GenericEditorModel.SaveData reads them back; the rows
    /// are posted here as the page's script (Scripts/editorRows.js) builds them, each the row type's new row (data-new) with
    /// its columns set.</summary>
    [Collection("site")]
    public class EditorRowsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public EditorRowsPagesTests(SiteFixture site)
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
        private string Open(string path)
        {
            SiteResponse page = Get(path);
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

        /// <summary>A row as the page adds it: the row type's new row (data-new) with the values entered.</summary>
        private static JObject NewRow(string page, JObject values)
        {
            var row = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<div class=\"editor-rows\" data-new=\"([^\"]*)\"").Groups[1].Value));
            row.Merge(values);
            return row;
        }

        /// <summary>The rows the page holds (its SelectionsJson).</summary>
        private static JArray Rows(string page)
        {
            return JArray.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<input type=\"hidden\" name=\"SelectionsJson\" value=\"([^\"]*)\"").Groups[1].Value));
        }

        [Fact]
        public void UnitOfMeasureSetSavedWithItsDetailReopensWithItAndLosesItRemoved()
        {
            string editor = Open("/profile/e/UOMSet/0");
            // the detail's unit picked by name (lists/autocompleteLookup of the units), its quantity; its link to the set is the save's
            Assert.Matches("<th data-property=\"UomRef\" data-kind=\"ref\"\\s+data-record-type=\"" + (int)FenneNix.RecordTypeEnum.UOM + "\"", editor);
            Assert.Contains("<th data-property=\"Conversion\" data-kind=\"number\"", editor);
            Assert.DoesNotContain("data-property=\"UomSetId\"", editor);
            JToken hour = JArray.Parse(Get("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + (int)FenneNix.RecordTypeEnum.UOM + "&searchTerm=Hour").Body).First(u => (string)u["label"] == "Hour");
            string rows = new JArray(NewRow(editor, new JObject { { "UomRef", new JObject { { "Id", (int)hour["value"] }, { "Name", "Hour" } } }, { "Conversion", 12 } })).ToString();
            JObject saved = JObject.Parse(Submit(editor, "", "Name", "Box " + tag, "SelectionsJson", rows).Body);
            int id = (int)saved["NewId"];
            Assert.True(id > 0, saved.ToString());
            string reopened = Open("/profile/e/UOMSet/" + id);
            JToken detail = Rows(reopened).Single();
            Assert.True((int)detail["Id"] > 0 && (int)detail["UomRef"]["Id"] == (int)hour["value"] && (decimal)detail["Conversion"] == 12m, detail.ToString());
            // the row removed on the page: the set saved without it
            Submit(reopened, "", "SelectionsJson", "[]");
            Assert.Empty(Rows(Open("/profile/e/UOMSet/" + id)));
        }

        [Fact]
        public void CustomFieldsDropDownChoicesFromItsEditorAreOfferedInTheCustomerEditor()
        {
            Open("/customer/Edit/0");   // the custom fields read once (CustomFieldDataService.Load of a field finds none before)
            string editor = Open("/customfield?type=Customer");
            string dropDown = Regex.Match(editor, "<option value=\"(\\d+)\">ncSelect<").Groups[1].Value;
            string rows = new JArray(new[] { "Gold", "Silver" }.Select(n => NewRow(editor, new JObject { { "SelectionName", n + " " + tag } }))).ToString();
            JObject field = JObject.Parse(Submit(editor, "customfield/save", "Caption", "Tier " + tag, "DataType", dropDown, "SelectionsJson", rows).Body);
            string offered = Regex.Match(Open("/customer/Edit/0"), "<select name=\"CustomField\\." + field["Name"] + "\"[\\s\\S]*?</select>").Value;
            Assert.Contains(">Gold " + tag + "</option>", offered);
            Assert.Contains(">Silver " + tag + "</option>", offered);
            // its editor shows them again (a save posts the rows it holds)
            string reopened = Open("/customfield/Index/" + field["Id"] + "?type=Customer");
            Assert.Equal(new[] { "Gold " + tag, "Silver " + tag }, Rows(reopened).Select(r => (string)r["SelectionName"]));
            Submit(reopened, "customfield/delete/" + field["Id"]);   // the table's field freed
        }
    }
}
