using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A sales order line priced by its customer's price level: sp_GetPrice through
    /// fn_GetPriceLevelPrice_ELVODEX, asked by the order's Add line (lineitem/AddItemToDoc, and lineitem/CostPriceQuery for the
    /// quantity typed), from the rows as the program's row classes and actions store them in tblPriceLevelDetail.</summary>
    [Collection("site")]
    public class PriceLevelPricesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public PriceLevelPricesPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            SiteResponse page = Get(path);
            Assert.True(page.Status == 200 && !(page.Body ?? "").Contains("notification-error"), path + ": " + page.Status + " " + page.Body);
            return page.Body;
        }

        /// <summary>The page's form whose tag matches as a browser posts it (text and hidden fields, checked boxes, chosen
        /// options, else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string page, string formTag, params string[] set)
        {
            string form = Regex.Match(page, "<form [^>]*" + formTag + "[^>]*>[\\s\\S]*?</form>").Value;
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(form, "<input (?:name=\"(__RequestVerificationToken)\" )?type=\"(text|hidden|checkbox)\" (?:name=\"([^\"]+)\" )?(?:id=\"[^\"]*\" )?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[2].Value != "checkbox" || m.Groups[5].Value.Contains("checked")) fields[m.Groups[1].Value + m.Groups[3].Value] = WebUtility.HtmlDecode(m.Groups[4].Value);
            foreach (Match m in Regex.Matches(form, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                fields[m.Groups[1].Value] = (chosen.Success ? chosen : Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"")).Groups[1].Value;
            }
            fields.Remove("");
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            string data = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return site.Post(WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value), data, cookies);
        }

        private static string IdIn(string path)
        {
            return Regex.Match(path ?? "", "/(\\d+)\"?$").Groups[1].Value;
        }

        /// <summary>Rows the page does not make yet, stored as the row classes store them.</summary>
        private void Sql(string sql)
        {
            string config = System.IO.File.ReadAllText(System.IO.Path.Combine(site.Root, "Web.config"));
            using (var db = new FenneNix.DBConn(Regex.Match(config, "name=\"DatabaseConnection\" connectionString=\"([^\"]*)\"").Groups[1].Value))
                db.ExecNonQuery(sql);
        }

        private string NewItem(string name)
        {
            string add = Open("/item/Add");
            return IdIn(Submit(Submit(add, "", "Type", Parts(add)).Body, "editor-form", "Name", name, "Price", "50").Body);
        }

        private static string Parts(string itemAdd)
        {
            return Regex.Match(itemAdd, "<option value=\"(\\d+)\">Parts<").Groups[1].Value;
        }

        /// <summary>A price level saved from its page (profile/e/PriceLevel, posted to profile/s): its id.</summary>
        private string Level(string type, params string[] set)
        {
            string saved = Submit(Open("/profile/e/PriceLevel"), "editor-form", new[] { "Name", type + " " + Guid.NewGuid().ToString("N").Substring(0, 8), "TypeRef", type, "CurrencyRef", "1",
                "StartDate", "1/1/2026", "EndDate", "12/31/2030" }.Concat(set).ToArray()).Body;
            Assert.True((int)JObject.Parse(saved)["NewId"] > 0, saved);
            return (string)JObject.Parse(saved)["NewId"];
        }

        private string Customer(string level)
        {
            string name = "Level " + level + " " + tag;
            return IdIn(Submit(Open("/customer/Edit/0"), "editor-form", "FullName", name, "Name", name, "CompanyName", name, "PriceLevelRef", level).Body);
        }

        /// <summary>A new order's line of the item as its Add line gives it: the item's prefill, the price of a quantity typed
        /// asked of the form's data-price with the keys its script sends, the line saved with that price.</summary>
        private decimal Line(string customer, string item, string quantity)
        {
            string order = IdIn(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "editor-form", "LocationRef", "10").Location);
            Match form = Regex.Match(Open("/salesorder/Details/" + order), "class=\"add-line\" data-prefill=\"([^\"]*)\" data-price=\"([^\"]*)\"\\s+data-customer=\"(\\d+)\" data-currency=\"(\\d+)\"\\s+"
                + "data-exchange=\"([^\"]*)\">[\\s\\S]*?name=\"TranType\" value=\"(\\d+)\"");
            Assert.True(form.Success, "no Add line asking prices");
            string docKeys = "&docNo=" + order + "&tranType=" + form.Groups[6].Value;
            JObject prefill = JObject.Parse(Get(form.Groups[1].Value + "?id=" + item + docKeys + "&parentId=0").Body);
            string price = quantity == "1" ? (string)prefill["Price"] : (string)JObject.Parse(Get(form.Groups[2].Value + "?itemId=" + item + "&qty=" + quantity
                + "&customerOrVendor=" + form.Groups[3].Value + "&convRate=" + prefill["UomConversionRate"] + "&currencyId=" + form.Groups[4].Value
                + "&exchRate=" + form.Groups[5].Value + docKeys).Body)["CostPrice"];
            string line = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + order + "&TranType=" + form.Groups[6].Value + "&Id=" + item + "&Quantity=" + quantity + "&Price=" + price, cookies).Body;
            return (decimal)JObject.Parse(line)["Price"];
        }

        [Fact]
        public void ItemRowsPriceTheLineByTheirLevelsType()
        {
            string bolt = NewItem("Bolt " + tag), group = Parts(Open("/item/Add"));
            string price = Level("40"), markup = Level("50"), addOn = Level("70"), discount = Level("80");
            site.Post("/profile/SaveItemToDetail", "Id=" + bolt + "&ParentId=" + price + "&ParentType=FixedPrice&NewPrice=40", cookies);
            Sql("INSERT INTO tblPriceLevelDetail (PriceLevelID, DetailID, Rate) VALUES (" + markup + ", " + bolt + ", 0.2)");   // PriceLevelDetailItemPercent: 20%
            site.Post("/profile/SaveItemToDetail", "Id=" + bolt + "&ParentId=" + addOn + "&ParentType=FixedPrice&NewPrice=5", cookies);
            site.Post("/profile/SaveGroupItemToDetail", "ParentId=" + discount + "&ItemGroupId=" + group + "&Rate=10", cookies);

            Assert.Equal(40m, Line(Customer(price), bolt, "1"));      // the row's price
            Assert.Equal(60m, Line(Customer(markup), bolt, "1"));     // 20% added
            Assert.Equal(55m, Line(Customer(addOn), bolt, "1"));      // 5 added
            Assert.Equal(45m, Line(Customer(discount), bolt, "1"));   // the item group's 10% taken off
        }

        [Fact]
        public void VolumeBreaksPriceTheItemsGivenTheLevelAfterTheirSave()
        {
            string bolt = NewItem("Volume bolt " + tag), nut = NewItem("Volume nut " + tag), volume = Level("60");
            Sql("INSERT INTO tblPriceLevelDetail (PriceLevelID, DetailID, Rate) VALUES (" + volume + ", 10, 0.2)");   // a break at 10 of 20% off
            Assert.Equal("true", site.Post("/profile/ApplyVolumenDiscount", "listItems=" + bolt + "&priceLevelId=" + volume + "&action=1", cookies).Body);
            Assert.Equal("\"/item/Details/" + bolt + "\"", Submit(Open("/item/Edit/" + bolt), "editor-form").Body);   // saved unchanged

            string customer = Customer("");
            Assert.Equal(40m, Line(customer, bolt, "10"));
            Assert.Equal(50m, Line(customer, bolt, "1"));
            Assert.Equal(50m, Line(customer, nut, "10"));   // not given the level
        }

        [Fact]
        public void GroupsPriceByTheirMemberLevelsInOrder()
        {
            string bolt = NewItem("Group bolt " + tag), off = Level("20", "Rate", "10", "Discount", "-1"), up = Level("30", "Rate", "20", "Discount", "1");
            string lowest = Level("110"), last = Level("110", "FindPriceBy", "3"), stacked = Level("120");
            foreach (string group in new[] { lowest, last, stacked })
                Sql("INSERT INTO tblPriceLevelDetail (PriceLevelID, DetailID, DisplayOrder) VALUES (" + group + ", " + off + ", 0), (" + group + ", " + up + ", 1)");

            Assert.Equal(45m, Line(Customer(lowest), bolt, "1"));    // the lowest of 45 and 60
            Assert.Equal(60m, Line(Customer(last), bolt, "1"));      // the last member's
            Assert.Equal(54m, Line(Customer(stacked), bolt, "1"));   // 10% off, then 20% on
        }
    }
}
