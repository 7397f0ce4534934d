using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>An item's page shows its stats (ItemDisplayModel's DisplayWidgetItemStats, ItemStats) and its stock on its
    /// Inventory tab, a kit's page neither nor the tabs ItemDisplayModel hides for kits, and the Vendors tab names each vendor.</summary>
    [Collection("site")]
    public class ItemStockPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ItemStockPagesTests(SiteFixture site)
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
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The page's first form (or the one posting to the action named) as a browser sends it, with the given fields set.</summary>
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

        /// <summary>The href of the page's first link to the address starting so (with the text given), HTML-decoded.</summary>
        private static string Link(string page, string start, string text = null)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + (text == null ? "" : Regex.Escape(text) + "<"));
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name, string group = "Parts")
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + group + "<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name).Body, "/item/Details/");
        }

        private int NewVendor(string name)
        {
            return NewId(Submit(Open("/vendor/Edit/0"), "", "Name", name + " " + tag).Body, "/vendor/Details/");
        }

        /// <summary>A line added from the document's details page (lineitem/AddItemToDoc, SaveItemToDoc).</summary>
        private void AddLine(int doc, int item, string quantity)
        {
            Open("/purchaseorder/Details/" + doc);
            Get("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=6&parentId=0");
            Assert.Contains("\"Id\":", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=6&Id=" + item + "&Quantity=" + quantity + "&Cost=2&Price=2", cookies).Body);
        }

        /// <summary>The figure the item's page shows in its stats under the property (none when it shows no stats).</summary>
        private string Stat(string page, string property)
        {
            return Regex.Match(page, "<div data-property=\"" + property + "\"><label>[^<]*</label> <span>([^<]*)</span>").Groups[1].Value;
        }

        [Fact]
        public void PartReceivedFromItsPurchaseOrderShowsItsStatsAndItsStockOnItsInventoryTab()
        {
            int crate = NewItem("Crate " + tag), pallet = NewItem("Pallet " + tag);
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", NewVendor("Dock Supply").ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            AddLine(po, crate, "4");
            AddLine(po, pallet, "6");
            string before = Open("/item/Details/" + crate);
            Assert.Matches("^4(\\.0+)?$", Stat(before, "OnOrder"));
            Assert.Matches("^0(\\.0+)?$", Stat(before, "Available"));
            SiteResponse saved = Submit(Open(null, Submit(Open("/purchaseorder/Details/" + po), "/receiver/Add")));
            Assert.StartsWith("/receiver/Details/", saved.Location);
            string after = null;
            for (int i = 0; i < 40 && (after == null || !Regex.IsMatch(Stat(after, "Available"), "^4(\\.0+)?$")); i++, System.Threading.Thread.Sleep(250))   // recalculated after the save
                after = Open("/item/Details/" + crate);
            Assert.Matches("^4(\\.0+)?$", Stat(after, "Available"));
            Assert.Matches("^0(\\.0+)?$", Stat(after, "OnOrder"));
            string tab = Open(Link(after, "/lists/childList/Inventory"));
            Assert.Matches("<td>Main Warehouse</td>(\\s*<td>[^<]*</td>){2}\\s*<td>4(\\.0+)?</td>", tab);   // location, bin, lot, on hand
        }

        [Fact]
        public void LotTrackedPartKeepsItsTrackingThroughAnEditOfItsPage()
        {
            // tracking is turned on by the item's own action (which moves its stock into lots), not by its editor's box
            int item = NewItem("Drum " + tag);
            Get("/item/StartTrackLotOrSerial?itemId=" + item + "&enabled=true");
            for (int i = 0; i < 40 && !Get("/item/isTrackLotOrSerial?itemId=" + item).Body.Contains("true"); i++) System.Threading.Thread.Sleep(250);
            string edit = Open("/item/Edit/" + item).Replace("name=\"TrackLotOrSerial\" id=\"TrackLotOrSerial\" value=\"true\" checked=\"checked\"", "name=\"TrackLotOrSerial\" id=\"TrackLotOrSerial\" value=\"true\"");
            Assert.Contains("/item/Details/" + item, Submit(edit, "", "Name", "Drum renamed " + tag).Body);
            Assert.Contains(">Drum renamed " + tag + "<", Open("/item/Details/" + item));
            Assert.Contains("true", Get("/item/isTrackLotOrSerial?itemId=" + item).Body);
        }

        [Fact]
        public void KitPageShowsNoStatsNorTheTabsItsModelHidesForKits()
        {
            string kit = Open("/item/Details/" + NewItem("Kit " + tag, "Kits"));
            Assert.Contains("id=\"ItemKitComponents\"", kit);
            Assert.DoesNotContain("class=\"item-stats\"", kit);
            foreach (string hidden in new[] { "ItemInventory", "ItemVendors", "ItemRelatedItems", "ItemCustomerAliases" })
                Assert.DoesNotContain("id=\"" + hidden + "\"", kit);
            Assert.Contains("id=\"ItemInventory\"", Open("/item/Details/" + NewItem("Bolt " + tag)));   // a part's has its stock
        }

        [Fact]
        public void ItemWithTwoVendorsListsEachByNameOnItsVendorsTab()
        {
            int item = NewItem("Hinge " + tag);
            string[] vendors = { "North Hardware", "South Hardware" };
            foreach (string vendor in vendors)
                Submit(Open(Link(Open("/item/Details/" + item), "/itemvendor/Edit", "Add vendor")), "", "VendorRef", NewVendor(vendor).ToString(), "VendorPartNo", vendor.Substring(0, 1) + tag, "Cost", "2");
            string tab = Open(Link(Open("/item/Details/" + item), "/itemvendor/ChildList"));
            var rows = Regex.Matches(tab, "<tr class=\"list-row\"[\\s\\S]*?</tr>").Cast<Match>().Select(r => r.Value).ToList();
            Assert.Equal(2, rows.Count);
            for (int i = 0; i < 2; i++)
                Assert.Matches(">" + vendors[i] + " " + tag + "</a></td>\\s*<td>" + vendors[i].Substring(0, 1) + tag + "</td>", rows[i]);
            Assert.DoesNotContain("Hinge " + tag, tab);
        }
    }
}
