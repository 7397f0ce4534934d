using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A full list's columns and filters and a saved import mapping, as the pages' scripts ask for them:
    /// the sales order list given its columns and a status filter under it (layoutEditor/getListLayout's choices, the operators
    /// of utils/getFilterOpGrouping, a status among utils/getDynamicDropDownList's, applied and saved by lists/getHtml) and
    /// reopened; a second customer import picking the mapping the first saved (import/getMappings).</summary>
    [Collection("site")]
    public class ListLayoutImportMappingPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ListLayoutImportMappingPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private string Open(string path)
        {
            string[] asked = path.Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 3 && page.Status == 302; i++)
            {
                string[] to = page.Location.Split('?');
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
            }
            Assert.True(page.Status == 200 && !(page.Body ?? "").Contains("class=\"notification"), path + ": " + page.Status + " " + page.Body);
            return page.Body;
        }

        /// <summary>The page's form whose action contains the text posted as a browser posts it (hidden and text fields, the
        /// selected or first option, text areas), with the given fields set.</summary>
        private SiteResponse Submit(string page, string action, params string[] set)
        {
            Match form = Regex.Matches(page, "<form action=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</form>").Cast<Match>().First(m => m.Groups[1].Value.Contains(action));
            var fields = new List<string[]>();
            foreach (Match f in Regex.Matches(form.Groups[2].Value, "<input (?:name=\"([^\"]+)\" type=\"hidden\"|type=\"(?:text|hidden)\" name=\"([^\"]+)\"[^>]*?) value=\"([^\"]*)\""
                + "|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>|<textarea name=\"([^\"]+)\"[^>]*>([^<]*)<|<input type=\"checkbox\" name=\"([^\"]+)\"[^>]*? checked"))
            {
                Match option = Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                fields.Add(new[] { f.Groups[1].Value + f.Groups[2].Value + f.Groups[4].Value + f.Groups[6].Value + f.Groups[8].Value, f.Groups[8].Success ? "true" : WebUtility.HtmlDecode(f.Groups[3].Value
                    + f.Groups[7].Value + (option.Success ? option : Regex.Match(f.Groups[5].Value, "<option value=\"([^\"]*)\"")).Groups[1].Value) });
            }
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                fields.RemoveAll(f => f[0] == set[i]);
                fields.Add(new[] { set[i], set[i + 1] });
            }
            return site.Post(WebUtility.HtmlDecode(form.Groups[1].Value), string.Join("&", fields.Select(f => f[0] + "=" + Uri.EscapeDataString(f[1]))), cookies);
        }

        private static string Attr(string html, string cls, string attribute)
        {
            return WebUtility.HtmlDecode(Regex.Match(html, "class=\"" + cls + "\"[^>]*? " + attribute + "=\"([^\"]*)\"").Groups[1].Value);
        }

        private JObject Html(string list, JObject state)
        {
            return JObject.Parse(site.Post(Attr(list, "list-paging", "data-get-html"), state.ToString(Newtonsoft.Json.Formatting.None), cookies).Body);
        }

        [Fact]
        public void SalesOrderListShowsItsApprovedOrdersInTheColumnsChosenAndAgainWhenReopened()
        {
            string name = "Cols " + tag;
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "/customer/", "FullName", name, "Name", name, "CompanyName", name).Body, "/customer/Details/(\\d+)").Groups[1].Value;
            var orders = Enumerable.Range(0, 4).Select(i => Regex.Match(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "C" + i + tag, "LocationRef", "10").Location ?? "", "/salesorder/Details/(\\d+)").Groups[1].Value).ToList();
            string list = Open("/lists/fl/SalesOrder"), box = Regex.Match(list, "<div class=\"list-layout\"[^>]*>").Value;
            JObject state = JObject.Parse(Attr(list, "list-paging", "data-list"));
            // the list's layout editor: the columns and filters it offers, a status filter's operators and values
            JObject editor = JObject.Parse(site.Get(Attr(box, "list-layout", "data-list-layout"), "id=" + state["Type"] + "&lt=" + state["LayoutType"] + "&pt=" + state["ParentType"], cookies).Body);
            string filters = (string)editor["UIElements"]["FilterSelects"];
            Assert.Contains("data-source=\"DocStatus\" data-type=\"7\" value=\"StatusRef.Id\"", filters);
            Assert.DoesNotContain("value=\"StatusRef.Name\"", filters);
            Assert.Contains("<option value=\"TotalAmount\">Total amount</option>", (string)editor["UIElements"]["SelectedColumns"]);
            Assert.Contains("\"Value\":\"1\"", site.Get(Attr(box, "list-layout", "data-filter-ops"), "id=7", cookies).Body);
            string approved = (string)JArray.Parse(site.Get(Attr(box, "list-layout", "data-values"), "id=DocStatus&typeId=" + state["Type"], cookies).Body).First(s => (string)s["Text"] == "Approved")["Value"];
            foreach (string order in orders.Take(2))
                Submit(Open("/salesorder/Edit/" + order), "/salesorder/", "StatusRef", approved);
            // Apply: the columns and filters chosen, saved as the user's layout, the header row and rows answered
            state["Columns"] = new JArray(new[] { "DocNo", "CustomerRef.Name", "TotalAmount" }.Select((p, i) => new JObject { ["PropertyName"] = p, ["DisplayOrder"] = i + 1 }));
            state["Filters"]["Fields"] = new JArray(new JObject { ["PropertyName"] = "StatusRef.Id", ["FieldType"] = 7, ["Operator"] = 1, ["FilterValueArray"] = approved },
                new JObject { ["PropertyName"] = "CustomerRef.Id", ["FieldType"] = 7, ["Operator"] = 1, ["FilterValueArray"] = customer });
            state["SavedLayoutId"] = 0; state["SaveLayout"] = true; state["LoadTableDiv"] = true;
            JObject shown = Html(list, state);
            int layout = (int)shown["SavedLayoutId"];
            try
            {
                string heads = "<th data-property=\"DocNo\">Doc no</th>\\s*<th data-property=\"CustomerRef.Name\">Customer ref</th>\\s*<th data-property=\"TotalAmount\">Total amount</th>\\s*</tr>";
                Func<string, IEnumerable<string>> rows = html => Regex.Matches(html, "<tr class=\"list-row\" data-id=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(o => o);
                Assert.Matches(heads, (string)shown["HTML"]);
                Assert.Equal(orders.Take(2).OrderBy(o => o), rows((string)shown["AditionalHTML"]));
                string reopened = Open("/lists/fl/SalesOrder");
                Assert.Matches(heads, reopened);
                Assert.Equal(orders.Take(2).OrderBy(o => o), rows(reopened));
                // a filter that matches nothing: an empty list
                state = JObject.Parse(Attr(reopened, "list-paging", "data-list"));
                ((JArray)state["Filters"]["Fields"]).Add(new JObject { ["PropertyName"] = "DocNo", ["FieldType"] = 3, ["Operator"] = 1, ["FilterValueArray"] = "None" + tag });
                state["SaveLayout"] = true; state["LoadTableDiv"] = true;
                JObject none = Html(reopened, state);
                Assert.Equal(0, (int)none["Pagings"]["TotalRecords"]);
                Assert.DoesNotContain("list-row", (string)none["AditionalHTML"]);
            }
            finally
            {
                site.Post(Attr(list, "list-paging", "data-delete-layout"), "savedLayoutId=" + layout + "&recordType=" + state["Type"] + "&layoutType=" + state["LayoutType"], cookies);
            }
        }

        /// <summary>A customer CSV's job (createJob's form with the file), its import page.</summary>
        private string Job(string csv)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N"), token = Regex.Match(Open("/import/createJob"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            var body = new StringBuilder();
            foreach (var field in new[] { new[] { "__RequestVerificationToken", token }, new[] { "RecordType", "Customer" } })
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field[0] + "\"\r\n\r\n" + field[1] + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"clients.csv\"\r\nContent-Type: text/csv\r\n\r\n" + csv + "\r\n--" + boundary + "--\r\n");
            return Open(Regex.Match(site.Post("/import/createJob", body.ToString(), cookies).Body ?? "", "^\"(/import/startImport/\\d+)\"$").Groups[1].Value);
        }

        private string Imported(string page)
        {
            string id = Regex.Match(page, "name=\"Id\" value=\"(\\d+)\"").Groups[1].Value;
            Assert.Equal(id, Submit(page, "importData").Body);
            for (int i = 0; i < 60 && !Regex.Replace(page, "<[^>]*>|\\s+", " ").Contains("IsFinished True"); i++)
            {
                System.Threading.Thread.Sleep(500);
                page = Open("/import/startImport/" + id);
            }
            return Regex.Replace(page, "<[^>]*>|\\s+", " ");
        }

        [Fact]
        public void SecondCustomerImportPicksTheMappingTheFirstSaved()
        {
            string map = "Clients " + tag, mapping = "[{\"ColumnName\":\"Client\",\"PropertyName\":\"Name\"},{\"ColumnName\":\"Firm\",\"PropertyName\":\"CompanyName\"}]";
            string first = Job("Client,Firm\r\nA " + tag + ",A " + tag + "\r\nB " + tag + ",B " + tag + "\r\n");
            Submit(first, "saveMapping", "name", map, "mapping", mapping);
            Assert.Matches("Inserts +2 ", Imported(first));
            string second = Job("Client,Firm\r\nC " + tag + ",C " + tag + "\r\nD " + tag + ",D " + tag + "\r\n");
            Assert.Contains("<textarea name=\"mapping\" id=\"mapping\">[]</textarea>", second);   // nothing mapped by the headers
            // the page's saved mappings (getMappings): the one picked fills the name and mapping, which Import saves first
            string saved = Attr(second, "saved-mappings", "data-mappings");
            JObject picked = JArray.Parse(site.Post(saved, "", cookies).Body).Cast<JObject>().Single(m => (string)m["Name"] == map);
            Submit(second, "saveMapping", "name", (string)picked["Name"], "mapping", (string)picked["MappingJson"]);
            Assert.Matches("Inserts +2 .*Mapping ref +" + map, Imported(second));
            Assert.Single(JArray.Parse(site.Post(saved, "", cookies).Body), m => (string)m["Name"] == map);
        }
    }
}
