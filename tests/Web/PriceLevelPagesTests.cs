using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Price levels made from Profile > Price Levels > New: the type picked by name, the rate kept
    /// as a discount or a markup, a volume level's breaks kept as its form's rows (SelectionsJson), and the level's rows edited
    /// below its fields through the forms profile/GetPriceLevelDetails gives for its type; a customer given the level is priced
    /// by it on a sales order's Add line (lineitem/AddItemToDoc; SaveItemToDoc with no price for a quantity). Each level is made
    /// active alone and set inactive after.</summary>
    [Collection("site")]
    public class PriceLevelPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public PriceLevelPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            SiteResponse page = Get(path);
            for (int i = 0; i < 4 && page.Status == 302; i++) page = Get(path = page.Location);
            Assert.True(page.Status == 200 && !path.StartsWith("/notification") && !(page.Body ?? "").Contains("notification-error"), path + ": " + page.Body);
            return page.Body;
        }

        /// <summary>The page's form whose tag matches, as a browser posts it (text and hidden fields, checked boxes, chosen
        /// options, else a list's first), with the given fields set; its answer.</summary>
        private SiteResponse Submit(string page, string formTag, params string[] set)
        {
            string form = Regex.Match(page, "<form [^>]*" + formTag + "[^>]*>[\\s\\S]*?</form>").Value;
            Assert.True(form.Length > 0, "no form " + formTag + ": " + page);
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match m in Regex.Matches(form, "<input (?:name=\"(__RequestVerificationToken)\" )?type=\"(text|hidden|checkbox)\" (?:name=\"([^\"]+)\" )?(?:id=\"[^\"]*\" )?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[2].Value != "checkbox" || m.Groups[5].Value.Contains("checked")) fields.Add(new KeyValuePair<string, string>(m.Groups[1].Value + m.Groups[3].Value, WebUtility.HtmlDecode(m.Groups[4].Value)));
            foreach (Match m in Regex.Matches(form, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                fields.Add(new KeyValuePair<string, string>(m.Groups[1].Value, (chosen.Success ? chosen : Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"")).Groups[1].Value));
            }
            for (int i = 0; i + 1 < set.Length; i += 2)
            {
                fields.RemoveAll(f => f.Key == set[i]);
                fields.Add(new KeyValuePair<string, string>(set[i], set[i + 1]));
            }
            string data = string.Join("&", fields.Where(f => f.Key != "").Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return site.Post(WebUtility.HtmlDecode(Regex.Match(form, "action=\"([^\"]*)\"").Groups[1].Value), data, cookies);
        }

        /// <summary>The id a picker by name (_RefPicker: lists/autocompleteLookup) gives for the record so named.</summary>
        private string Pick(FenneNix.RecordTypeEnum type, string name)
        {
            return (string)JArray.Parse(Open("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + (int)type + "&searchTerm=" + Uri.EscapeDataString(name))).First(o => (string)o["label"] == name)["value"];
        }

        private string Bolt()
        {
            string name = "Bolt " + tag, add = Open("/item/Add");
            string edit = site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Regex.Match(add, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value)
                + "&Type=" + Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies).Body;
            Submit(edit, "editor-form", "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "50");
            return Pick(FenneNix.RecordTypeEnum.Item, name);
        }

        /// <summary>The level's editor (Profile > Price Levels > its Edit, or New).</summary>
        private string Editor(string level = null)
        {
            string list = Open(Regex.Match(Open("/profile"), "<a href=\"([^\"]*)\"[^>]*>Price Levels</a>").Groups[1].Value);
            return Open(level == null ? Regex.Match(list, "<a href=\"([^\"]*)\"[^>]*>New</a>").Groups[1].Value : "/profile/e/PriceLevel/" + level);
        }

        /// <summary>A new level of the type picked by name, saved from its page (the dates the page asks); its id.</summary>
        private string Level(string type, params string[] set)
        {
            string editor = Editor();
            string typeId = Regex.Match(editor, "<option value=\"(\\d+)\"[^>]*>" + type + " - ").Groups[1].Value;
            string saved = Submit(editor, "editor-form", new[] { "Name", type + " " + tag, "TypeRef", typeId, "CurrencyRef", Pick(FenneNix.RecordTypeEnum.Currency, "US Dollar"),
                "StartDate", "1/1/2026", "EndDate", "12/31/2099" }.Concat(set).ToArray()).Body;
            Assert.True((int)JObject.Parse(saved)["NewId"] > 0, saved);
            return (string)JObject.Parse(saved)["NewId"];
        }

        /// <summary>The level's rows as its page loads them below its fields (its div's data-rows, for the type it has).</summary>
        private string Rows(string level)
        {
            string editor = Editor(level);
            Match rows = Regex.Match(editor, "class=\"price-level-rows\" data-rows=\"([^\"]*)\" data-parent=\"" + level + "\"");
            Assert.True(rows.Success, editor);
            return Open(rows.Groups[1].Value + "?type=" + Regex.Match(editor, "<option value=\"(\\d+)\" selected=\"selected\">[^<]* - ").Groups[1].Value + "&parentId=" + level);
        }

        private void Inactive(string level)
        {
            Submit(Editor(level), "editor-form", "IsActive", "false");
        }

        /// <summary>The price a new sales order line of the item gets for a new customer given the level (none: no level): the
        /// Add line's prefill (lineitem/AddItemToDoc), or a line of the quantity saved with no price (SaveItemToDoc).</summary>
        private decimal Price(string level, string item, int quantity = 1)
        {
            string name = "Buyer " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "editor-form", "FullName", name, "Name", name, "CompanyName", name, "PriceLevelRef", level ?? "").Body, "(\\d+)\"?$").Groups[1].Value;
            string order = Regex.Match(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "editor-form", "LocationRef", "10").Location ?? "", "\\d+$").Value;
            string line = quantity == 1 ? Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + order + "&tranType=7&parentId=0").Body
                : site.Post("/lineitem/SaveItemToDoc", "DocNo=" + order + "&TranType=7&Id=" + item + "&Quantity=" + quantity + "&Price=", cookies).Body;
            return (decimal)JObject.Parse(line).SelectToken("$..Price");
        }

        /// <summary>An item added to the level by name and its row's price or percent saved (lists/editRow), as its page does.</summary>
        private void Row(string level, string item, string property, string value)
        {
            Submit(Rows(level), "SaveItemsToDetail", "ids", item);
            Submit(Rows(level), "editRow", property, value);
        }

        [Fact]
        public void CompanyWideLevelOfTenOffReopensSoAndPricesALine()
        {
            string bolt = Bolt(), level = Level("Company Wide", "Rate", "10");
            try
            {
                string editor = Editor(level);
                Assert.Contains("<option value=\"10\" selected=\"selected\">Company Wide - ", editor);
                Assert.Contains("name=\"Rate\" id=\"Rate\" value=\"10\"", editor);
                Assert.Contains("<option value=\"-1\" selected=\"selected\">Discount</option>", editor);
                Assert.Equal(45m, Price(null, bolt));
            }
            finally { Inactive(level); }
        }

        [Fact]
        public void CustomerItemPriceRowAddedAndSetPricesTheCustomersLine()
        {
            string bolt = Bolt(), level = Level("Customer Item Price");
            try
            {
                Submit(Rows(level), "SaveItemsToDetail", "ids", bolt);
                Assert.Contains("name=\"NewPrice\" value=\"50.00\"", Rows(level));   // a price row starts at the item's price
                Submit(Rows(level), "editRow", "NewPrice", "40");
                Assert.Equal(40m, Price(level, bolt));
                Assert.Matches("<td>Bolt " + tag + "</td>[\\s\\S]*?name=\"NewPrice\" value=\"40.00\"", Rows(level));
            }
            finally { Inactive(level); }
        }

        [Fact]
        public void ItemMarkupRowOfTwentyPercentPricesSixty()
        {
            string bolt = Bolt(), level = Level("Item Markup");
            try
            {
                Submit(Rows(level), "SaveItemsToDetail", "ids", bolt);
                Assert.Contains("name=\"Rate\" value=\"0\"", Rows(level));   // a percent row starts at none, not the item's price (5000%)
                Submit(Rows(level), "editRow", "Rate", "20");
                Assert.Contains("name=\"Rate\" value=\"20\"", Rows(level));
                Assert.Equal(60m, Price(level, bolt));
            }
            finally { Inactive(level); }
        }

        [Fact]
        public void CustomerItemDiscountOfTheItemsGroupPricesFortyFive()
        {
            string bolt = Bolt(), level = Level("Customer Item Discount"), rows = Rows(level);
            string parts = Pick(FenneNix.RecordTypeEnum.ItemGroup, "Parts"), check = WebUtility.HtmlDecode(Regex.Match(rows, "data-check=\"([^\"]*)\"").Groups[1].Value) + "?id=" + parts + "&parentId=" + level;
            try
            {
                Assert.DoesNotContain("\"Title\":\"Error\"", Get(check).Body);   // the form's script asks it first
                Submit(rows, "price-level-group-add", "ItemGroupId", parts, "Rate", "10");
                Assert.Contains("This group has already been added.", Get(check).Body);
                Assert.Matches("<td>Parts</td>[\\s\\S]*?name=\"Rate\" value=\"10\"", Rows(level));
                Assert.Equal(45m, Price(level, bolt));
            }
            finally { Inactive(level); }
        }

        [Fact]
        public void VolumeBreakAddedAndAppliedStaysThroughUnchangedSavesAndPricesTenAtForty()
        {
            // the break as the form's rows post it (Scripts/editorRows.js: the row type's new row, its From quantity and Rate typed)
            string bolt = Bolt(), level = Level("Volume Discount", "SelectionsJson", "[{\"Id\":0,\"PriceLevelRef\":null,\"FromQuantity\":10,\"To\":null,\"Rate\":20}]");
            try
            {
                Submit(Rows(level), "ApplyVolumenDiscount", "listItems", bolt);
                string breaks = Regex.Match(Editor(level), "name=\"SelectionsJson\" value=\"([^\"]*)\"").Groups[1].Value;
                Assert.Matches("&quot;FromQuantity&quot;:10,.*&quot;Rate&quot;:20[.0]*[,}]", breaks);
                Submit(Editor(level), "editor-form");
                Submit(Open("/item/Edit/" + bolt), "editor-form");
                Assert.Equal(breaks, Regex.Match(Editor(level), "name=\"SelectionsJson\" value=\"([^\"]*)\"").Groups[1].Value);
                Assert.Equal(40m, Price(null, bolt, 10));
                Assert.Equal(50m, Price(null, bolt));
            }
            finally { Inactive(level); }
        }

        [Fact]
        public void PricingGroupMembersAddedAndReorderedPriceItsCustomer()
        {
            string bolt = Bolt(), price = Level("Customer Item Price"), markup = Level("Item Markup"), group = Level("Customer Pricing Group");
            try
            {
                Row(price, bolt, "NewPrice", "40");
                Row(markup, bolt, "Rate", "20");
                Submit(Rows(group), "SavePriceDetailPriceLevel", "DetailPriceLevelRef", price);
                Submit(Rows(group), "SavePriceDetailPriceLevel", "DetailPriceLevelRef", markup);
                Assert.Matches("Customer Item Price " + tag + "</td>[\\s\\S]*Item Markup " + tag + "</td>", Rows(group));
                Submit(Rows(group), "ReorderPriceLevels");   // the second moved up
                Assert.Matches("Item Markup " + tag + "</td>[\\s\\S]*Customer Item Price " + tag + "</td>", Rows(group));
                Assert.Equal(40m, Price(group, bolt));   // the lowest of its members' (FindPriceBy LowestPrice)
            }
            finally { foreach (string level in new[] { price, markup, group }) Inactive(level); }
        }

        [Fact]
        public void AdjustingACustomerItemPriceLevelUpTenPercentRaisesFortyToFortyFour()
        {
            string bolt = Bolt(), level = Level("Customer Item Price");
            try
            {
                Row(level, bolt, "NewPrice", "40");
                // its data as the page's script keeps it from the form's fields: up by 10% of the row's own price
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(new { PriceLevelId = int.Parse(level), ApplyToAllDetails = true, AdjustRate = 10, AdjustRateType = "high",
                    AdjustCategory = (int)FenneNix.PriceLevelDetailsAdjustCategoryEnum.CurrentCustomPrice });
                Assert.Contains("\"Title\":\"Success\"", Submit(Rows(level), "price-level-adjust", "data", data).Body);
                Assert.Contains("name=\"NewPrice\" value=\"44.00\"", Rows(level));
            }
            finally { Inactive(level); }
        }

        [Fact]
        public void ItemAddedBeforeTheLevelIsSavedAndAnEmptyNameAreRefused()
        {
            string bolt = Bolt(), editor = Editor();
            Match rows = Regex.Match(editor, "class=\"price-level-rows\" data-rows=\"([^\"]*)\" data-parent=\"0\"");
            string type = Regex.Match(editor, "<option value=\"(\\d+)\"[^>]*>Customer Item Price - ").Groups[1].Value;
            Assert.Contains("Save price level before adding items", Submit(Open(rows.Groups[1].Value + "?type=" + type + "&parentId=0"), "SaveItemsToDetail", "ids", bolt).Body);
            Assert.Contains("name=\"Name\" id=\"Name\" value=\"\" data-val-required=\"Name is required.\"", editor);
            Assert.Contains("\"NewId\":0", Submit(editor, "editor-form", "TypeRef", type, "CurrencyRef", "1").Body);
        }
    }
}
