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
    /// <summary>The designers as a signed-in administrator works them: the report designer and the layout editor, each form
    /// posted as its page renders it, carrying the report or layout the page holds (and, as the page's script does, the one
    /// the previous answer gave back); and a list layout saved for its list.</summary>
    [Collection("site")]
    public class DesignerPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public DesignerPagesTests(SiteFixture site)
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
            return page.Body;
        }

        /// <summary>Each form of a page by its action, as a browser posts it: its hidden and text inputs, its checked boxes and
        /// its selects' selected (else first) options.</summary>
        private static Dictionary<string, Dictionary<string, string>> Forms(string page)
        {
            var forms = new Dictionary<string, Dictionary<string, string>>();
            foreach (Match form in Regex.Matches(page, "<form [^>]*action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>"))
            {
                var fields = new Dictionary<string, string>();
                foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input (?:name=\"([^\"]+)\" type=\"hidden\"|type=\"(?:text|hidden)\" name=\"([^\"]+)\")(?: id=\"[^\"]*\")?(?: value=\"([^\"]*)\")?"
                    + "|<input type=\"checkbox\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"(true)\" checked|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
                {
                    Match option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\" selected");
                    if (!option.Success) option = Regex.Match(f.Groups[7].Value, "<option value=\"([^\"]*)\"");
                    fields[f.Groups[1].Value + f.Groups[2].Value + f.Groups[4].Value + f.Groups[6].Value] = WebUtility.HtmlDecode(f.Groups[3].Value + f.Groups[5].Value + option.Groups[1].Value);
                }
                if (!forms.ContainsKey(form.Groups[1].Value)) forms[form.Groups[1].Value] = fields;
            }
            return forms;
        }

        /// <summary>Posts the page's form of the action with the given fields changed; fails on an error answer.</summary>
        private string Post(Dictionary<string, Dictionary<string, string>> forms, string action, params string[] changes)
        {
            return PostTo(forms, action, action, changes);
        }

        /// <summary>Posts a page's fields (forms[fieldsOf]) to an action, as the page's script does.</summary>
        private string PostTo(Dictionary<string, Dictionary<string, string>> forms, string fieldsOf, string action, params string[] changes)
        {
            var fields = new Dictionary<string, string>(forms[fieldsOf]);
            for (int i = 0; i < changes.Length; i += 2) fields[changes[i]] = changes[i + 1];
            string body = site.Post(action, string.Join("&", fields.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Body;
            Assert.DoesNotContain("\"Title\":\"Error\"", body);
            return body;
        }

        [Fact]
        public void ReportGroupingFilterAndColumnsChangedAndSavedThroughTheDesigner()
        {
            // a sales order of this year, a row of the sales order reports
            string name = "Designed " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string customer = Regex.Match(Post(Forms(Open("/customer/Edit/0")), "/customer/Edit/0", "FullName", name, "Name", name, "CompanyName", name), "/customer/Details/(\\d+)").Groups[1].Value;
            var fields = Forms(Open("/salesorder/AddFromCustomer?custId=" + customer))["/salesorder/Edit"];
            fields["LocationRef"] = "10";
            string order = Regex.Match(site.Post("/salesorder/Edit", string.Join("&", fields.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Location ?? "",
                "/salesorder/Details/(\\d+)").Groups[1].Value;
            Assert.NotEqual("", order);

            // the viewer's Customize link opens the designer of the report viewed
            string designer = Open(Regex.Match(Open("/reports/ViewReport?id=1"), "<div class=\"report-actions\">\\s*<a href=\"([^\"]*)\"").Groups[1].Value);
            var forms = Forms(designer);
            string report = forms["/reports/addColumn"]["model"];
            string amount = (string)JObject.Parse(report)["Columns"].First(c => (string)c["PropertyName"] == "TotalAmount")["Key"];

            report = (string)JObject.Parse(Post(forms, "/reports/addColumn", "model", report, "propertyName", "DocNo", "datasource", "7?"))["Model"];
            report = (string)JObject.Parse(Post(forms, "/reports/deleteColumn", "model", report, "datasource", amount))["Model"];
            report = Post(forms, "/reports/addFilter", "model", report, "propertyName", "CustomerRef", "datasource", "7?");
            report = Post(forms, "/reports/changeType", "model", report, "type", "1");
            string id = Post(forms, "/reports/saveReport", "model", report, "reportId", "0", "newReportName", name);

            string viewed = Open("/reports/ViewReport?id=" + id);
            Assert.Contains("<th>Doc no</th>", viewed);
            Assert.Contains("<td>" + order + "</td>", viewed);
            Assert.DoesNotContain("<th>Total amount</th>", viewed);
            Assert.Contains("Customer ref", Regex.Match(viewed, "<p class=\"report-filter\">[^<]*").Value);
            Assert.Contains("<option value=\"1\" selected>Tabular</option>", Open("/reports/CustomizeReport?reportId=" + id));
        }

        [Fact]
        public void FormLayoutChangedInTheLayoutEditorShownByTheEditPage()
        {
            Assert.Contains("<label for=\"CreditLimit\">", Open("/customer/Edit/0"));
            var index = Forms(Open("/layoutEditor"))["/layoutEditor/Edit"];
            index["recordType"] = "120"; // the customer's form layout, the editor's first choice
            string editor = Open("/layoutEditor/Edit?" + string.Join("&", index.Select(f => f.Key + "=" + f.Value)));
            // the page's script posts the layout it holds (the hidden model) to the actions the page names (data-*)
            Func<string, string> action = name => WebUtility.HtmlDecode(Regex.Match(editor, " data-" + name + "=\"([^\"]*)\"").Groups[1].Value);
            var forms = new Dictionary<string, Dictionary<string, string>> { { "editor", new Dictionary<string, string> {
                { "model", WebUtility.HtmlDecode(Regex.Match(editor, "id=\"layout-model\" name=\"model\" value=\"([^\"]*)\"").Groups[1].Value) } } } };
            try
            {
                // the first field of the first container (the credit limit) taken off the form, the layout saved
                string key = (string)JObject.Parse(forms["editor"]["model"])["DisplayContainers"][0]["Key"];
                string layout = JsonConvert.DeserializeObject<string>(PostTo(forms, "editor", action("remove-unit"), "row", "1", "col", "1", "key", key));
                Assert.Matches("^\\d+$", PostTo(forms, "editor", action("save"), "model", layout));

                string edit = Open("/customer/Edit/0");
                Assert.DoesNotContain("<label for=\"CreditLimit\">", edit);
                Assert.Contains("<input type=\"hidden\" name=\"CreditLimit\"", edit); // kept as the record holds it
            }
            finally
            {
                Open(Regex.Match(editor, "<a class=\"layout-revert\" href=\"([^\"]*)\"").Groups[1].Value);
            }
            Assert.Contains("<label for=\"CreditLimit\">", Open("/customer/Edit/0"));
        }

        [Fact]
        public void SavedListLayoutShowsItsColumns()
        {
            const string layout = "LayoutType=Default&SavedLayoutId=0&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Name&Columns[1].DisplayOrder=2&Columns[1].PropertyName=IsActive"
                + "&Sorts.Fields[0].PropertyName=Name&Sorts.Fields[0].Direction=Desc&Filters.FilterLogic=&Pagings.RecordsPerPage=10&Pagings.PageNumber=1";
            Assert.DoesNotContain("data-property=\"IsActive\"", Open("/lists/fl/Manufacturer")); // the company's layout: the name
            var saved = new List<string>();
            try
            {
                // a list with the company's layout, and one with none seeded
                foreach (string type in new[] { "Manufacturer", "Discount" })
                {
                    saved.Add((string)JObject.Parse(site.Post("/lists/saveLayout", "Type=" + type + "&" + layout, cookies).Body)["SavedLayoutId"]);
                    Assert.Contains("data-property=\"IsActive\"", Open("/lists/fl/" + type));
                }
            }
            finally
            {
                for (int i = 0; i < saved.Count; i++)
                    site.Get("/lists/deleteLayout", "savedLayoutId=" + saved[i] + "&recordType=" + (i == 0 ? 220 : 270) + "&layoutType=0", cookies);
            }
            Assert.DoesNotContain("data-property=\"IsActive\"", Open("/lists/fl/Manufacturer"));
        }
    }
}
