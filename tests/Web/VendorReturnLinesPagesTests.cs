using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A vendor return gets its lines from its page's Add line (lineitem/SaveItemToDoc, as an
    /// adjustment's), which takes the part out of stock, and a bin added to its line is listed on its page.</summary>
    [Collection("site")]
    public class VendorReturnLinesPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public VendorReturnLinesPagesTests(SiteFixture site)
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

        /// <summary>The page's first form (or the one posting to the action named) as a browser posts it: text and hidden
        /// fields, checked boxes, chosen options (else a list's first), with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string form = Regex.Match(body, "<form [^>]*?action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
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
                Assert.True(Regex.IsMatch(form, "name=\"" + Regex.Escape(set[i]) + "\""), set[i] + " not a field of " + form);
                int at = fields.FindIndex(f => f.Key == set[i]);
                var field = new KeyValuePair<string, string>(set[i], set[i + 1]);
                if (at < 0) fields.Add(field); else fields[at] = field;
            }
            return site.Post(System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form [^>]*?action=\"([^\"]*)\"").Groups[1].Value),
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The href of the first link to the address starting so (and showing the text given), HTML-decoded.</summary>
        private static string Link(string page, string start, string text = "")
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"[^>]*>" + Regex.Escape(text));
            Assert.True(link.Success, start + " " + text + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The row of the document page's lines table that names the item.</summary>
        private string Line(string doc, string item)
        {
            string lines = Regex.Match(Open(doc), "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
            string row = Regex.Matches(lines, "<tr[^>]*>[\\s\\S]*?</tr>").Cast<Match>().Select(m => m.Value).FirstOrDefault(r => r.Contains(">" + item + "<"));
            Assert.True(row != null, item + " not listed in " + lines);
            return row;
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        /// <summary>The item's stock on hand (the inventory list), once the background recalculation shows the one expected.</summary>
        private decimal OnHand(int item, decimal expected)
        {
            decimal onHand = 0;
            for (int i = 0; i < 40 && onHand != expected; i++, System.Threading.Thread.Sleep(i == 1 ? 0 : 250))
            {
                string answer = site.Post("/lists/getData", "Type=Inventory&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Id"
                    + "&Sorts.Fields[0].PropertyName=Id&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=500", cookies).Body ?? "";
                Assert.True(answer.Contains("\"List\":["), answer);
                onHand = ((JArray)JObject.Parse(answer)["List"]).Where(r => r["ItemRef"].HasValues && (int)r["ItemRef"]["Id"] == item).Sum(r => (decimal)r["OnHand"]);
            }
            return onHand;
        }

        [Fact]
        public void VendorReturnFromTheVendorsPageGetsALineOutOfStockAndItsAddedBinListed()
        {
            string gear = "Gear " + tag, shelf = "Shelf " + tag;
            Assert.Contains("updated", Submit(Open("/bins/Edit?nameId=10&id=0"), "", "Name", shelf).Body);
            string shelfId = Regex.Match(Open("/bins/ChildList?nameId=10"), "data-id=\"(\\d+)\">\\s*<td>" + shelf + "<").Groups[1].Value;
            string add = Open("/item/Add");
            int item = NewId(Submit(Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value)), "", "Name", gear).Body, "/item/Details/");
            string vendor = "/vendor/Details/" + NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Depot " + tag).Body, "/vendor/Details/");
            // received from the vendor: 5 through a PO's receiver (its Default bin), 2 more into the shelf from the line's Add bin
            int po = NewId(Submit(Open(Link(Open(vendor), "/purchaseorder/AddFromVendor")), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            Assert.Contains("\"Id\":", Submit(Open("/purchaseorder/Details/" + po), "/lineitem/SaveItemToDoc", "Id", item.ToString(), "Quantity", "5", "Cost", "2").Body);
            string receiver = Submit(Open(null, Submit(Open("/purchaseorder/Details/" + po), "/receiver/Add"))).Location;
            Assert.StartsWith("/receiver/Details/", receiver);
            Submit(Open(Link(Line(receiver, gear), "/lineitem/EditBin/")), "", "BinRef", shelfId, "Quantity", "2");
            Assert.Equal(7m, OnHand(item, 7m));
            // a vendor return from the vendor's page takes a line of 1 from its page's Add line, out of stock
            string ret = Submit(Open(Link(Open(vendor), "/receiver/AddFromVendor", "New vendor return")), "", "LocationRef", "10").Location;
            Assert.StartsWith("/vendorreturn/Details/", ret);
            Assert.Contains("\"Id\":", Submit(Open(ret), "/lineitem/SaveItemToDoc", "Id", item.ToString(), "Quantity", "1").Body);
            Assert.Contains("<td>1.0000</td>", Line(ret, gear));
            Assert.Equal(6m, OnHand(item, 6m));
            // a bin added to its line is listed on its page
            Submit(Open(Link(Line(ret, gear), "/lineitem/EditBin/")), "", "BinRef", shelfId, "Quantity", "1");
            Assert.Contains("Delete bin " + shelf, Line(ret, gear));
            Assert.Equal(5m, OnHand(item, 5m));
        }
    }
}
