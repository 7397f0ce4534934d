using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Requests for quotes of a quote or sales order through its RFQ tab: a vendor's request saved from the tab's New link,
    /// listed and reopened, its selected line's cost and price written back to the document's line, another vendor's selection
    /// deselecting the first's.</summary>
    [Collection("site")]
    public class RfqPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public RfqPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Text(string body)
        {
            return Regex.Replace(Regex.Match(body ?? "", "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : (page.Body ?? "").StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Text(Get(to).Body));
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            body = System.Text.RegularExpressions.Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\"") && !body.Contains("<h1>Error</h1>"), path + ": " + page.Status + " " + Text(body));
            return body;
        }

        /// <summary>The page's form as a browser posts it (text and hidden fields, checked boxes, chosen options, else a list's
        /// first), with the given fields set, posted to its action (a GET form: the page it asks for).</summary>
        private SiteResponse Submit(string body, params string[] set)
        {
            var fields = new Dictionary<string, string> { { "__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value } };
            foreach (Match m in Regex.Matches(body, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>"))
                if (m.Groups[1].Value != "checkbox" || m.Groups[4].Value.Contains("checked")) fields[m.Groups[2].Value] = WebUtility.HtmlDecode(m.Groups[3].Value);
            foreach (Match m in Regex.Matches(body, "<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                Match first = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]+)\"");
                if (chosen.Success || first.Success) fields[m.Groups[1].Value] = chosen.Success ? chosen.Groups[1].Value : first.Groups[1].Value;
            }
            for (int i = 0; i + 1 < set.Length; i += 2) fields[set[i]] = set[i + 1];
            if (!body.Contains("method=\"post\"")) fields.Remove("__RequestVerificationToken");
            string form = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            Match action = Regex.Match(body, "<form action=\"([^\"]*)\"( method=\"get\")?");
            string to = WebUtility.HtmlDecode(action.Groups[1].Value);
            return action.Groups[2].Success ? Get(to + "?" + form) : site.Post(to, form, cookies);
        }

        /// <summary>The address of the page's first link whose address matches.</summary>
        private static string Link(string page, string href)
        {
            Match link = Regex.Match(page, "<a href=\"(" + href + ")\"");
            Assert.True(link.Success, "no link " + href + " in " + Text(page));
            return WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static int IdIn(string path)
        {
            return int.Parse(Regex.Match(path ?? "", "/(\\d+)\"?$").Groups[1].Value);
        }

        private int NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return IdIn(Submit(edit, "Name", name).Body);
        }

        private int NewVendor(string name, params int[] items)
        {
            int vendor = IdIn(Submit(Open("/vendor/Edit/0"), "Name", name).Body);
            foreach (int item in items)   // the item page's Add vendor form
                Assert.Contains("updated", Submit(Open(Link(Open("/item/Details/" + item), "/itemvendor/Edit[^\"]*")), "VendorRef", vendor.ToString(), "Cost", "4").Body);
            return vendor;
        }

        /// <summary>An item added to a saved document as its line editor does (lineitem/AddItemToDoc, SaveItemToDoc).</summary>
        private int AddLine(string controller, int tranType, int doc, int item, string quantity, string price)
        {
            Open("/" + controller + "/Details/" + doc);
            Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            string saved = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Price=" + price, cookies).Body ?? "";
            Assert.True(saved.StartsWith("{") && !saved.Contains("\"Title\":\"Error\""), saved);
            return (int)JObject.Parse(saved)["Id"];
        }

        /// <summary>The number in a form's text field.</summary>
        private static decimal Value(string page, string name)
        {
            return decimal.Parse(Regex.Match(page, "<input type=\"text\" name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The document's RFQ tab as its details page links it.</summary>
        private string Tab(string controller, int doc)
        {
            return Open(Link(Open("/" + controller + "/Details/" + doc), "/lists/childList[^\"]*QuoteRFQ[^\"]*"));
        }

        /// <summary>A request's lines as its form gives them (ListItems).</summary>
        private static JArray Lines(string editor)
        {
            return JArray.Parse(WebUtility.HtmlDecode(Regex.Match(editor, "name=\"ListItems\" value=\"([^\"]*)\"").Groups[1].Value));
        }

        /// <summary>A request's form posted as its page's script posts it: the line of the item (ListItems) included or not, at
        /// the cost and price entered, selected or not.</summary>
        private SiteResponse SaveRequest(string editor, string item, bool included, string cost, string price, bool selected)
        {
            JArray lines = Lines(editor);
            JObject line = lines.Cast<JObject>().Single(l => (string)l["ItemRef"]["Name"] == item);
            line["IsIncluded"] = included;
            line["IsSelected"] = selected;
            line["Cost"] = decimal.Parse(cost);
            line["Price"] = decimal.Parse(price);
            foreach (JObject l in lines) l.Remove("MarginPercent");
            return Submit(editor, "ListItems", lines.ToString(Newtonsoft.Json.Formatting.None));
        }

        [Theory]
        [InlineData("quote", 13)]
        [InlineData("salesorder", 7)]
        public void RequestForQuotesSelectedLineCostsTheDocumentsLine(string controller, int tranType)
        {
            string a = "Bolt " + tag, b = "Nut " + tag;
            int itemA = NewItem(a), itemB = NewItem(b);
            int v1 = NewVendor("Ace Supply " + tag, itemA, itemB), v2 = NewVendor("Best Supply " + tag, itemA);
            string name = "RFQ Buyer " + tag;
            int customer = IdIn(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria").Body);
            int doc = IdIn(Submit(Open("/" + controller + "/AddFromCustomer?custId=" + customer), "CustomerPO", "R" + tag, "LocationRef", "10").Location);
            int lineOfA = AddLine(controller, tranType, doc, itemA, "5", "10");
            AddLine(controller, tranType, doc, itemB, "2", "20");

            string chooser = Open(Link(Tab(controller, doc), "/quoterfq/Edit\\?transId=" + doc + "[^\"]*"));
            string editor = Open(null, Submit(chooser, "VendorRef", v1.ToString()));
            Assert.Contains(">" + b + "<", editor);
            Open(null, SaveRequest(editor, a, true, "3.00", "12.50", true));

            string tab = Tab(controller, doc);
            Assert.Contains("Ace Supply " + tag, tab);
            string first = Link(tab, "/quoterfq/Edit\\?docno=" + doc + "&amp;id=\\d+&amp;trantype=" + tranType);
            JToken lineA = Lines(Open(first)).Single(l => (string)l["ItemRef"]["Name"] == a);
            Assert.Equal(new object[] { true, true, 3m }, new object[] { (bool)lineA["IsIncluded"], (bool)lineA["IsSelected"], (decimal)lineA["Cost"] });
            string line = Open("/lineitem/Edit?docNo=" + doc + "&tranType=" + tranType + "&lineId=" + lineOfA + "&lineType=RegularSalesOrderLineItem");
            Assert.Equal(new[] { 3m, 12.5m }, new[] { Value(line, "StdCost"), Value(line, "Price") });   // the document's line A

            string second = Open(null, Submit(Open(Link(Tab(controller, doc), "/quoterfq/Edit\\?transId=" + doc + "[^\"]*")), "VendorRef", v2.ToString()));
            Open(null, SaveRequest(second, a, true, "2.75", "11", true));
            lineA = Lines(Open(first)).Single(l => (string)l["ItemRef"]["Name"] == a);   // deselected on the first vendor's request
            Assert.Equal(new object[] { true, false }, new object[] { (bool)lineA["IsIncluded"], (bool)lineA["IsSelected"] });
        }
    }
}
