using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The parts of a record its page left out: a fulfilment batch's order lines with the bins
    /// they fill from (getFulfillmentFillSOLineHtml) and their quantity changed before the fill (checkqtyInventory); a kit's
    /// selection's quantity changed in "Add a kit" (changeSelectionPriceQty), kept on the order's line.</summary>
    [Collection("site")]
    public class BatchKitLinesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public BatchKitLinesPagesTests(SiteFixture site)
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
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(page.Location).Body);
                page = Get(path = page.Location);
            }
            string body = Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // columns read by their property
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's first form posting to the action named, as a browser posts it (text and hidden fields, checked
        /// boxes, a textarea, each list's chosen or first option), with the given fields set.</summary>
        private SiteResponse Submit(string body, string action, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            Assert.True(form.Length > 0, "no form " + action + " in " + body);
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>|<textarea name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</textarea>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success) fields.Add(new KeyValuePair<string, string>(m.Groups[5].Value, chosen.Success ? chosen.Groups[1].Value : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]+)\"").Groups[1].Value));
                else if (m.Groups[7].Success) fields.Add(new KeyValuePair<string, string>(m.Groups[7].Value, System.Net.WebUtility.HtmlDecode(m.Groups[8].Value)));
                else if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked")) fields.Add(new KeyValuePair<string, string>(m.Groups[2].Value, System.Net.WebUtility.HtmlDecode(m.Groups[3].Value)));
            }
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                fields.RemoveAll(f => f.Key == set[i]);
                fields.Add(new KeyValuePair<string, string>(set[i], set[i + 1]));
            }
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Link(string page, string start)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"");
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name, string group = "Parts", string price = "12.5")
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name, "FullName", name, "Price", price, "SalesTaxCodeRef", "").Body, "/item/Details/");
        }

        /// <summary>A new sales order of a new customer (or of the one given), made through its pages' forms; its number.</summary>
        private int NewOrder(ref int customer)
        {
            string name = "BK Cust " + tag;
            if (customer == 0) customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria", "ItemSalesTaxRef", "", "DiscountRef", "").Body, "/customer/Details/");
            return NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "BK-" + Guid.NewGuid().ToString("N").Substring(0, 6), "LocationRef", "10").Location, "/salesorder/Details/");
        }

        /// <summary>A line added through the details page's Add line form.</summary>
        private void AddLine(string controller, int doc, int item, string quantity, string price = null)
        {
            var set = new List<string> { "Id", item.ToString(), "Quantity", quantity };
            if (price != null) set.AddRange(new[] { "Price", price });
            Assert.Contains("\"Id\":", Submit(Open("/" + controller + "/Details/" + doc), "/lineitem/SaveItemToDoc", set.ToArray()).Body);
        }

        private static string Lines(string page)
        {
            return Regex.Match(page, "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
        }

        [Fact]
        public void BatchLineShowsItsBinAndFillsTheQuantitySetBeforeTheFill()
        {
            int bolt = NewItem("Bolt " + tag), nut = NewItem("Nut " + tag), customer = 0;
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            AddLine("adjustment", adjustment, bolt, "5");
            AddLine("adjustment", adjustment, nut, "1");
            int[] orders = { NewOrder(ref customer), NewOrder(ref customer) };
            AddLine("salesorder", orders[0], bolt, "5", "20");
            AddLine("salesorder", orders[1], nut, "1", "20");
            foreach (int o in orders) Open("/salesorder/Details/" + o, Submit(Open("/salesorder/Edit/" + o), "", "StatusRef", "28"));   // Approved
            string memo = "BK batch " + tag;
            Submit(Open("/fulfillmentbatch/Edit/0"), "", "LocationRef", "10", "PromiseDate", "12/31/2030", "Memo", memo, "CustomersFilters", "[" + customer + "]");
            string batch = "";   // the batch is saved by its job in the background
            for (int i = 0; i < 60 && (batch == "" || Get("/fulfillmentbatch/IsAnyJobRunning").Body != "false"); i++)
            {
                if (i > 0) System.Threading.Thread.Sleep(500);
                string list = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = "FulfillmentBatch", LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = "Memo" } },
                    Sorts = new { Fields = new[] { new { PropertyName = "Id", Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 50, PageNumber = 1 } }), cookies).Body;
                batch = (string)JObject.Parse(list)["List"].Where(b => (string)b["Memo"] == memo).Select(b => b["Id"]).FirstOrDefault() ?? "";
            }
            string details = Open("/fulfillmentbatch/Details/" + batch);

            // each order lists its own line, whose fill rows the page asks as its script does
            Func<int, string> order = o => Regex.Match(details, "<li>Sales order " + o + ":[\\s\\S]*?</li>").Value;
            Assert.Equal(new[] { "Bolt " + tag, "Nut " + tag }, orders.Select(o => Regex.Matches(order(o), "<caption>Line \\d+, ([^:]*):").Cast<Match>().Single().Groups[1].Value));
            Match table = Regex.Match(order(orders[0]), "data-line=\"(\\d+)\" data-rows=\"([^\"]*)\"\\s*data-change=\"([^\"]*)\"");
            JObject rows = JObject.Parse(Open(System.Net.WebUtility.HtmlDecode(table.Groups[2].Value)));
            Match row = Regex.Match((string)JObject.Parse((string)rows["htmlres"])["ffline"], "data-id=\"(\\d+)\">\\s*<td>([^<]*)</td>\\s*<td>[^<]*</td>\\s*<td>([^<]*)</td>");
            Assert.Equal(new[] { "Default", "5" }, new[] { row.Groups[2].Value, row.Groups[3].Value });   // the bin the adjustment stocked
            Func<string, string> fill = qty => site.Post(System.Net.WebUtility.HtmlDecode(table.Groups[3].Value), "ncid=" + row.Groups[1].Value + "&qty=" + qty
                + "&filllinesjson=" + Uri.EscapeDataString((string)rows["jsonmodel"]) + "&parentId=" + table.Groups[1].Value, cookies).Body;
            Assert.Equal("Insufficient inventory.", (string)JObject.Parse(fill("99"))["Message"]);
            Assert.True((bool)JObject.Parse(fill("3"))["okay"]);

            Assert.DoesNotContain("\"Title\"", Submit(Open("/fulfillmentbatch/Details/" + batch), "/fulfillmentbatch/fillAll").Body);
            string shipped = Lines(Open("/salesorder/Details/" + orders[0]));
            var head = Regex.Matches(shipped, "<th>([^<]*)</th>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            var cells = Regex.Matches(Regex.Match(shipped, "<tr[^>]*>(?:(?!</tr>)[\\s\\S])*Bolt " + tag + "[\\s\\S]*?</tr>").Value, "<td[^>]*>([\\s\\S]*?)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(new[] { 5m, 3m }, new[] { "Quantity", "QuantityFilled" }.Select(h => decimal.Parse(cells[head.IndexOf(h)], CultureInfo.InvariantCulture)));   // 2 left open
        }

        [Fact]
        public void KitAddedWithAComponentsQuantityChangedKeepsItAndItsPriceOnTheLine()
        {
            int kit = NewItem("Chair " + tag, "Kits"), customer = 0;
            Assert.Contains("updated", Submit(Open(Link(Open(Link(Open("/item/Details/" + kit), "/kit/ChildList?parentType=210")), "/kit/EditKitComponent/")), "", "Name", "Seat", "Type", "2").Body);
            string list = Regex.Match(Open("/kit/Detail/" + kit), "<h3>Selections of Seat</h3>[\\s\\S]*?</div>").Value;
            Assert.Contains("updated", Submit(Open(Link(list, "/kit/EditKitSelection/0?")), "", "ItemRef", NewItem("Cushion " + tag, "Parts", "7.5").ToString(), "QuantityPer", "1", "IsDefault", "true").Body);
            int so = NewOrder(ref customer);
            string wizard = Open("/kitwizard/doc", Submit(Open("/salesorder/Details/" + so), "kitwizard/doc", "itemId", kit.ToString()));

            // the cushion's quantity typed as 2: its box names the selection in the kit's JSON, which the script posts to the form's data-change
            Match box = Regex.Match(wizard, "class=\"selection-value\" data-property=\"(QuantityPer)\" data-component=\"(\\d+)\" data-selection=\"(\\d+)\"");
            JObject kitJson = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(wizard, "<textarea name=\"json\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value));
            kitJson["Components"][int.Parse(box.Groups[2].Value)]["Selections"][int.Parse(box.Groups[3].Value)][box.Groups[1].Value] = "2";
            string change = Regex.Match(wizard, "data-change=\"([^\"]*)\"").Groups[1].Value;
            string priced = (string)JToken.Parse(Submit(wizard.Replace("<form action=\"/kitwizard/save\"", "<form action=\"" + change + "\""), change, "json", kitJson.ToString()).Body);
            Assert.Equal(15m, (decimal)JObject.Parse(priced)["Price"]);   // 2 x 7.50
            Assert.StartsWith("\"{", Submit(wizard, "/kitwizard/save", "json", priced).Body);

            string lines = Lines(Open("/salesorder/Details/" + so));
            Assert.Matches("<td>15(\\.0+)?</td>", Regex.Match(lines, "<tr[^>]*>(?:(?!</tr>)[\\s\\S])*?<td>Chair " + tag + "</td>").Value);
            string reopened = Open(Get(Link(lines, "/lineitem/Edit?")).Location);
            Assert.Equal(2m, decimal.Parse(Regex.Match(reopened, "data-property=\"QuantityPer\"[^>]*value=\"([^\"]*)\"").Groups[1].Value, CultureInfo.InvariantCulture));
        }
    }
}
