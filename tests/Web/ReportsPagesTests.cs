using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The reports pages as a signed-in administrator works them: a saved report viewed from the list, exported and
    /// its row's details opened from the viewer; a report of sales orders made in the designer (its forms posted as rendered,
    /// carrying the report the previous answer gave back, as the page's script does), previewed, saved, listed, viewed,
    /// customized and saved again; and a report deleted from the list.</summary>
    [Collection("site")]
    public class ReportsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public ReportsPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>The page after its redirects; fails on a notice, a server error or the error page.</summary>
        private string Open(string path)
        {
            SiteResponse page = null;
            for (int i = 0; i < 4; i++, path = page.Location)
            {
                string[] to = WebUtility.HtmlDecode(path).Split('?');
                Assert.False(to[0].StartsWith("/notification", StringComparison.OrdinalIgnoreCase), Regex.Replace(page?.Body ?? "", "<[^>]*>|\\s+", " "));
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
                if (page.Status != 302) break;
            }
            Assert.True(page.Status == 200 && !page.Body.Contains("<h1>Error</h1>"), path + ": " + page.Status + " " + page.Body);
            return page.Body;
        }

        /// <summary>The href of the page's (or its part's) link with the given text.</summary>
        private static string Link(string page, string text)
        {
            Match link = Regex.Match(page, "<a href=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</a>");
            Assert.True(link.Success, "no link " + text);
            return WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The fields of the page's first form of the action holding the field named: its hidden and text inputs and
        /// its selects' selected (else first) options.</summary>
        private static Dictionary<string, string> Form(string page, string action, string field = "model")
        {
            foreach (Match form in Regex.Matches(page, "<form [^>]*action=\"" + Regex.Escape(action) + "\"[^>]*>([\\s\\S]*?)</form>"))
            {
                var fields = new Dictionary<string, string>();
                foreach (Match f in Regex.Matches(form.Groups[1].Value, "<input (?:name=\"([^\"]+)\" type=\"hidden\"|type=\"(?:text|hidden)\" name=\"([^\"]+)\")(?: id=\"[^\"]*\")?(?: value=\"([^\"]*)\")?"
                    + "|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
                {
                    Match option = Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\" selected");
                    if (!option.Success) option = Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\"");
                    fields[f.Groups[1].Value + f.Groups[2].Value + f.Groups[4].Value] = WebUtility.HtmlDecode(f.Groups[3].Value + option.Groups[1].Value);
                }
                if (fields.ContainsKey(field)) return fields;
            }
            throw new Exception("no form " + action + " with " + field);
        }

        /// <summary>The form posted with the report and the given fields; the answer, failing on a notice.</summary>
        private string Post(Dictionary<string, string> form, string action, JObject report, params string[] changes)
        {
            var fields = new Dictionary<string, string>(form) { ["model"] = report.ToString(Newtonsoft.Json.Formatting.None) };
            for (int i = 0; i < changes.Length; i += 2) fields[changes[i]] = changes[i + 1];
            string body = site.Post(action, string.Join("&", fields.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Body;
            Assert.DoesNotContain("\"Message\":", body);
            return body;
        }

        /// <summary>A designer action as the page's script calls it: the report it answers (AddRemoveColumnsResults.Model or the report).</summary>
        private JObject Act(string designer, string action, JObject report, params string[] changes)
        {
            JObject answer = JObject.Parse(Post(Form(designer, action), action, report, changes));
            return answer["Model"] != null ? JObject.Parse((string)answer["Model"]) : answer;
        }

        /// <summary>The value of the option of a select of the page by its text: a table of the grouping, or a column of its table
        /// (the designer's list of the grouping's columns the script offers for the table chosen).</summary>
        private static string Option(string page, string text, string source = null)
        {
            Match option = Regex.Match(page, "<option value=\"([^\"]*)\"" + (source == null ? "" : " data-source=\"" + source + "\"[^>]*") + ">" + Regex.Escape(text) + "</option>");
            Assert.True(option.Success, "no option " + text);
            return WebUtility.HtmlDecode(option.Groups[1].Value);
        }

        /// <summary>A sales order of a new customer, made through their pages' forms: the customer's name and the order's number.</summary>
        private string[] NewOrder()
        {
            string name = "Report customer " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var fields = Form(Open("/customer/Edit/0"), "/customer/Edit/0", "Name");
            fields["FullName"] = fields["Name"] = fields["CompanyName"] = name;
            string customer = Regex.Match(site.Post("/customer/Edit/0", string.Join("&", fields.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Body,
                "/customer/Details/(\\d+)").Groups[1].Value;
            fields = Form(Open("/salesorder/AddFromCustomer?custId=" + customer), "/salesorder/Edit", "LocationRef");
            fields["LocationRef"] = "10";
            string order = Regex.Match(site.Post("/salesorder/Edit", string.Join("&", fields.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))), cookies).Location ?? "",
                "/salesorder/Details/(\\d+)").Groups[1].Value;
            Assert.NotEqual("", order);
            return new[] { name, order };
        }

        /// <summary>The viewer's rows, each its cells' text joined by commas.</summary>
        private static List<string> Rows(string viewer)
        {
            return Regex.Matches(Regex.Match(viewer, "<table class=\"list-table report\">([\\s\\S]*?)</table>").Groups[1].Value, "<tr>([\\s\\S]*?)</tr>").Cast<Match>()
                .Select(r => string.Join(",", Regex.Matches(r.Groups[1].Value, "<t[hd][^>]*>([^<]*)</t[hd]>").Cast<Match>().Select(c => c.Groups[1].Value)
                    .Where(c => c != ""))).ToList();
        }

        [Fact]
        public void SavedReportViewedFromTheListAndExportedToCsv()
        {
            string order = NewOrder()[1];
            string viewer = Open(Link(Open("/reports"), "Sales Order Details"));
            var rows = Rows(viewer);
            Assert.Contains(rows, r => r.StartsWith(order + ","));

            SiteResponse csv = site.Get(Link(viewer, "Export to CSV"), "", cookies);
            Assert.Equal(200, csv.Status);
            var lines = csv.Body.Replace("\"", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd(',')).ToList();
            Assert.Equal(rows, lines);
        }

        [Fact]
        public void SummaryRowsDetailsOpenedFromTheViewer()
        {
            string order = NewOrder()[1];
            string viewer = Open(Link(Open("/reports"), "Sales Orders by Month"));
            Assert.Contains(">Details</a>", viewer);
            // the script's post of the row's Details: its grouped cells' keys and values, the details report and the report viewed
            Match view = Regex.Match(viewer, "<div class=\"report-view\" data-details=\"([^\"]*)\" data-view=\"([^\"]*)\" data-id=\"([^\"]*)\"");
            var filters = new JArray(Regex.Matches(viewer, "<td data-key=\"([^\"]*)\" data-value=\"([^\"]*)\">").Cast<Match>()
                .Where(c => DateTime.Parse(WebUtility.HtmlDecode(c.Groups[2].Value)).Month == DateTime.Today.Month)
                .Select(c => new JObject { ["Key"] = c.Groups[1].Value, ["FilterValueArray"] = WebUtility.HtmlDecode(c.Groups[2].Value) }).First());
            string model = WebUtility.HtmlDecode(Regex.Match(viewer, "<input type=\"hidden\" name=\"model\" value=\"([^\"]*)\"").Groups[1].Value);
            string key = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(site.Post(view.Groups[1].Value, "newFilters=" + WebUtility.UrlEncode(filters.ToString())
                + "&detailsreportid=" + view.Groups[3].Value + "&model=" + WebUtility.UrlEncode(model), cookies).Body);

            Assert.Contains(Rows(Open(view.Groups[2].Value + "?key=" + key)), r => r.StartsWith(order + ","));
        }

        [Fact]
        public void SalesOrderReportDesignedSavedListedViewedAndCustomized()
        {
            string[] mine = NewOrder(), other = NewOrder();
            string name = "Designed " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string designer = Open(Link(Open(Link(Open("/reports"), "New report")), "Sales Orders"));
            var report = JObject.Parse(Form(designer, "/reports/addTable")["model"]);

            string orders = Option(designer, "Sales order"), customers = Option(designer, "Customer");
            report = Act(designer, "/reports/addTable", report, "datasource", orders);
            report = Act(designer, "/reports/addTable", report, "datasource", customers);
            string orderTable = (string)report["DataSources"][0]["Key"], customerTable = (string)report["DataSources"][1]["Key"];
            report = Act(designer, "/reports/addFilter", report, "datasource", customerTable, "propertyName", Option(designer, "Name", customers));
            report["Filters"]["Fields"][0]["Operator"] = int.Parse(Option(designer, "Nc equal to"));   // as the filter's choices set it
            report["Filters"]["Fields"][0]["FilterValueArray"] = mine[0];
            report = Act(designer, "/reports/addColumn", report, "datasource", orderTable, "propertyName", Option(designer, "Doc no", orders));
            report = Act(designer, "/reports/addColumn", report, "datasource", orderTable, "propertyName", Option(designer, "Total amount", orders));
            report = Act(designer, "/reports/addSort", report, "datasource", orderTable, "propertyName", Option(designer, "Date", orders));

            Assert.Equal("true", Post(Form(designer, "/reports/preview"), "/reports/preview", report));
            Assert.Equal(new[] { "Doc no,Total amount", mine[1] + ",0.00" }, Rows(Open("/reports/ViewReport?key=" + (string)report["Identifier"][2])));
            Assert.Matches("^\\d+$", Post(Form(designer, "/reports/saveReport", "newReportName"), "/reports/saveReport", report, "newReportName", name));

            string list = Open("/reports");
            Assert.Equal(new[] { "Doc no,Total amount", mine[1] + ",0.00" }, Rows(Open(Link(list, name))));
            Assert.DoesNotContain(other[1] + ",0.00", Rows(Open(Link(list, name))));

            // customized from its row of the list: the total taken off, saved again
            string row = Regex.Match(list, "<tr>(?:(?!</tr>)[\\s\\S])*>" + name + "</a>[\\s\\S]*?</tr>").Value;
            designer = Open(Link(row, "Customize"));
            report = JObject.Parse(Form(designer, "/reports/deleteColumn")["model"]);
            string total = (string)report["Columns"].First(c => (string)c["PropertyName"] == "TotalAmount")["Key"];
            report = Act(designer, "/reports/deleteColumn", report, "datasource", total);
            var save = Form(designer, "/reports/saveReport");
            Assert.NotEqual("0", save["reportId"]);
            Post(save, "/reports/saveReport", report);
            Assert.Equal(new[] { "Doc no", mine[1] }, Rows(Open(Link(Open("/reports"), name))));
        }

        [Fact]
        public void ReportDeletedFromTheList()
        {
            string name = "Deleted " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string designer = Open(Link(Open("/reports"), "Customize"));
            var saveAs = Form(designer, "/reports/saveReport", "newReportName");
            Post(saveAs, "/reports/saveReport", JObject.Parse(saveAs["model"]), "newReportName", name);

            string list = Open("/reports");
            string row = Regex.Match(list, "<tr>(?:(?!</tr>)[\\s\\S])*>" + name + "</a>[\\s\\S]*?</tr>").Value;
            Assert.DoesNotContain(">" + name + "</a>", Open(Link(row, "Delete")));
        }
    }
}
