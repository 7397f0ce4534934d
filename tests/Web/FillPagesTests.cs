using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Stock filled as a user fills it: a lot item's lots entered on an adjustment line and shipped from them,
    /// a fulfilment batch's order marked as filled from the batch's page.</summary>
    [Collection("site")]
    public class FillPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public FillPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Token(string page)
        {
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private string Open(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            Assert.True(page.Status == 200 && !page.Body.Contains("notification-error") && !page.Body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + page.Body);
            return System.Text.RegularExpressions.Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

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

        private static string Saved(SiteResponse saved, string details)
        {
            Assert.True(saved.Status == 302 && saved.Location.StartsWith(details, StringComparison.OrdinalIgnoreCase), saved.Status + " " + saved.Location + " " + saved.Body);
            return saved.Location.Substring(details.Length);
        }

        private static string Link(string page, string text)
        {
            return Regex.Match(page, "<a href=\"([^\"]*)\">" + text + "</a>").Groups[1].Value;
        }

        private string NewItem()
        {
            string add = Open("/item/Add");
            string name = "Fill " + tag + Guid.NewGuid().ToString("N").Substring(0, 4);
            return Regex.Match(Submit(site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(add)) + "&Type=" + Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies).Body,
                "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "12.5").Body, "(\\d+)").Value;
        }

        private string NewOrder(string customer, string item, string quantity)
        {
            string order = Saved(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "LocationRef", "10"), "/salesorder/Details/");
            Open("/salesorder/Details/" + order);
            Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + order + "&tranType=7&parentId=0");
            site.Post("/lineitem/SaveItemToDoc", "DocNo=" + order + "&TranType=7&Id=" + item + "&Quantity=" + quantity + "&Price=9", cookies);
            return order;
        }

        private string NewCustomer()
        {
            string name = "Fill Cust " + tag;
            return Regex.Match(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body, "(\\d+)").Value;
        }

        /// <summary>A line of the item on a new adjustment, opened in its editor as AddItemToDoc leads there.</summary>
        private string AdjustmentLine(string item, string quantity)
        {
            string adjustment = Saved(Submit(Open("/adjustment/Edit/0"), "LocationRef", "10"), "/adjustment/Details/");
            Open("/adjustment/Details/" + adjustment);
            string added = Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + adjustment + "&tranType=1&parentId=0");
            if (quantity == null) return Open((string)JObject.Parse(added)["Url"]);
            site.Post("/lineitem/SaveItemToDoc", "DocNo=" + adjustment + "&TranType=1&Id=" + item + "&Quantity=" + quantity + "&Price=0", cookies);
            return adjustment;
        }

        [Fact]
        public void LotItemStockedWithItsLotShipsFromIt()
        {
            string item = NewItem();
            Open("/item/StartTrackLotOrSerial?itemId=" + item + "&enabled=true");
            for (int i = 0; i < 40 && !Open("/item/isTrackLotOrSerial?itemId=" + item).Contains("true"); i++) System.Threading.Thread.Sleep(250);
            string lot = "LOT-" + tag;
            string entered = Submit(Open(Link(AdjustmentLine(item, null), "Add lot or serial number")), "Quantity", "5", "LotOrSerialNo", lot).Body;
            Assert.Contains("\"countedQunatity\\\":\\\"5\\\"", entered);

            string ship = Saved(site.Get("/shipdoc/createFromSO", "docNo=" + NewOrder(NewCustomer(), item, "2"), cookies), "/shipdoc/Details/");
            string lots = Open(Link(Open("/shipdoc/Details/" + ship), "Lots of line 1"));   // the line's lots page, which lists what its docFillLotOrSerialCustom answers
            var filled = JObject.Parse((string)JObject.Parse(Open(System.Net.WebUtility.HtmlDecode(Regex.Match(lots, "data-filled=\"([^\"]*)\"").Groups[1].Value)))["NCListmodelJson"])["List"];
            Assert.Equal(lot, (string)filled.Single()["LotOrSerialNo"]);
            Assert.Equal(2m, (decimal)filled.Single()["Quantity"]);
        }

        [Fact]
        public void BatchOrderMarkedAsFilledFromTheBatchPage()
        {
            string item = NewItem();
            AdjustmentLine(item, "10");
            string customer = NewCustomer();
            string order = NewOrder(customer, item, "2");
            Saved(Submit(Open("/salesorder/Edit/" + order), "StatusRef", "28"), "/salesorder/Details/");  // Approved
            string memo = "Fill batch " + tag;
            Submit(Open("/fulfillmentbatch/Edit/0"), "LocationRef", "10", "PromiseDate", "12/31/2030", "Memo", memo, "CustomersFilters", "[" + customer + "]");
            JToken batch = null;   // the batch's job runs in the background and saves the batch with its orders at its end
            for (int i = 0; i < 60 && (batch == null || Open("/fulfillmentbatch/IsAnyJobRunning") != "false"); i++)
            {
                if (i > 0) System.Threading.Thread.Sleep(500);
                string list = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = "FulfillmentBatch", LayoutType = "Default",
                    Columns = new[] { new { DisplayOrder = 1, PropertyName = "Memo" } }, Sorts = new { Fields = new[] { new { PropertyName = "Id", Direction = "Desc" } } },
                    Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 50, PageNumber = 1 } }), cookies).Body;
                batch = JObject.Parse(list)["List"].FirstOrDefault(b => (string)b["Memo"] == memo);
            }
            Assert.NotNull(batch);

            var marked = JObject.Parse(Open(Link(Open("/fulfillmentbatch/Details/" + batch["Id"]), "Mark order " + order + " as filled")));
            Assert.True((int)marked["batchresultid"] > 0, marked.ToString());
            Assert.Matches("<th>Quantity</th>\\s*<th>QuantityFilled</th>[\\s\\S]*<td>2[.0]*</td>\\s*<td>2[.0]*</td>", Regex.Match(Open("/salesorder/Details/" + order), "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value);  // quantity, filled
        }
    }
}
