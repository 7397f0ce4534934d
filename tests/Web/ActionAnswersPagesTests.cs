using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Actions that answer JSON stay on their page: an order's Apply discount and Apply sales tax
    /// forms and an item's Track lot or serial numbers link are named by Scripts/pageAnswers.js, which calls them in place and
    /// reloads the page, showing the result; a quote's RFQ editor opens, and reopens, in the site's layout.</summary>
    [Collection("site")]
    public class ActionAnswersPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ActionAnswersPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        /// <summary>A page after its redirects (or the address an editor answers); fails on a notice or an error.</summary>
        private string Open(string path, SiteResponse page = null)
        {
            page = page ?? Get(path);
            for (int i = 0; i < 4; i++)
            {
                string to = page.Status == 302 ? page.Location : (page.Body ?? "").StartsWith("\"/") ? page.Body.Trim('"') : null;
                if (to == null) break;
                Assert.False(to.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + Get(to).Body);
                page = Get(path = to);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return Regex.Replace(body, "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields read by their property
        }

        /// <summary>The page's form (the first, else the one whose tag matches) as a browser posts it: text and hidden fields,
        /// checked boxes, chosen options (else a list's first), with the given fields set; a GET form asks for its page.</summary>
        private SiteResponse Submit(string page, string formTag, params string[] set)
        {
            string form = Regex.Match(page, "<form [^>]*" + formTag + "[^>]*>[\\s\\S]*?</form>").Value;
            Assert.False(form == "", formTag + " not in " + page);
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
            Match action = Regex.Match(form, "<form action=\"([^\"]*)\"( method=\"get\")?");
            string to = WebUtility.HtmlDecode(action.Groups[1].Value);
            return action.Groups[2].Success ? Get(to + "?" + data) : site.Post(to, data, cookies);
        }

        private static string Link(string page, string href)
        {
            Match link = Regex.Match(page, "<a href=\"(" + href + ")\"");
            Assert.True(link.Success, "no link " + href + " in " + page);
            return WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        private static string IdIn(string path)
        {
            return Regex.Match(path ?? "", "/(\\d+)\"?$").Groups[1].Value;
        }

        private string NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return IdIn(Submit(edit, "editor-form", "Name", name, "Price", "50", "SalesTaxCodeRef", "1").Body);
        }

        private string NewDocument(string controller)
        {
            string name = "Action Buyer " + tag;
            string customer = IdIn(Submit(Open("/customer/Edit/0"), "editor-form", "FullName", name, "Name", name, "CompanyName", name).Body);
            return IdIn(Submit(Open("/" + controller + "/AddFromCustomer?custId=" + customer), "editor-form", "CustomerPO", "A" + tag, "LocationRef", "10").Location);
        }

        /// <summary>An item added to a saved document as its Add line form does (lineitem/SaveItemToDoc).</summary>
        private string AddLine(string controller, int tranType, string doc, string item, string quantity, string price)
        {
            Open("/" + controller + "/Details/" + doc);
            string saved = site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Price=" + price, cookies).Body ?? "";
            Assert.True(saved.StartsWith("{") && !saved.Contains("\"Title\":\"Error\""), saved);
            return (string)JObject.Parse(saved)["Id"];
        }

        /// <summary>A setup record saved through its profile editor, its id read back from the discount form's choices or the
        /// lists' rows.</summary>
        private string Profile(string type, params string[] set)
        {
            string name = type + " " + tag;
            Submit(Open("/profile/e/" + type), "editor-form", new[] { "Name", name, "FullName", name }.Concat(set).ToArray());
            string rows = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = type, LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = "Name" } },
                Sorts = new { Fields = new[] { new { PropertyName = "Name", Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 500, PageNumber = 1 } }), cookies).Body;
            return (string)JObject.Parse(rows)["List"].First(r => (string)r["Name"] == name)["Id"];
        }

        [Fact]
        public void DiscountSalesTaxAndLotTrackingAnswerOnTheirPage()
        {
            string script = File.ReadAllText(Path.Combine(site.Root, "Scripts", "pageAnswers.js"));
            Assert.Contains("form.order-discount, form.order-sales-tax", script);   // the order's forms, posted in place
            Assert.Contains("a.json-action", script);
            Assert.Contains("data('check')", script);

            // the item's link is called in place: it answers its job's key, which its data-check action answers true for while the job runs
            string item = NewItem("Track Bolt " + tag), page = Open("/item/Details/" + item);
            Assert.Contains("<th>TrackLotOrSerial</th><td>False</td>", page);
            Match track = Regex.Match(page, "<a href=\"(/item/StartTrackLotOrSerial[^\"]*)\" class=\"json-action\" data-check=\"([^\"]*)\">Track lot or serial numbers</a>");
            Assert.True(track.Success, page);
            string key = (string)JToken.Parse(Get(track.Groups[1].Value).Body);
            for (int i = 0; i < 40 && Get(track.Groups[2].Value + "?key=" + key).Body != "false"; i++) Thread.Sleep(250);
            // the job puts its key in the cache only once its task starts, so a check before that already answers false
            for (int i = 0; i < 40 && !(page = Open("/item/Details/" + item)).Contains("<th>TrackLotOrSerial</th><td>True</td>"); i++) Thread.Sleep(250);
            Assert.Contains("<th>TrackLotOrSerial</th><td>True</td>", page);   // the page reloaded

            // the order's forms are posted in place, answer 1, and the order's page reloaded shows the discount and tax
            string discount = Profile("Discount", "Rate", "10", "IncomeAccountRef", Profile("Account", "AccountType", "Income"));
            string order = NewDocument("salesorder");
            AddLine("salesorder", 7, order, item, "2", "50");
            Assert.Equal("1", Submit(Open("/salesorder/Details/" + order), "class=\"order-discount\"", "DiscountRef", discount, "DiscountRate", "10").Body);
            Assert.Equal("1", Submit(Open("/salesorder/Details/" + order), "class=\"order-sales-tax\"", "ItemSalesTaxRef", "1").Body);
            page = Open("/salesorder/Details/" + order);
            Assert.Matches("<th>DiscountAmount</th><td>10\\.0*</td>", page);
            Assert.Matches("<th>TotalAmount</th><td>96\\.250*</td>", page);   // 100 - 10 + 6.25
        }

        [Fact]
        public void QuotesRequestForQuotesOpensInTheSitesLayout()
        {
            string item = NewItem("RFQ Bolt " + tag);
            string vendor = IdIn(Submit(Open("/vendor/Edit/0"), "editor-form", "Name", "RFQ Supply " + tag).Body);
            Assert.Contains("updated", Submit(Open(Link(Open("/item/Details/" + item), "/itemvendor/Edit[^\"]*")), "editor-form", "VendorRef", vendor, "Cost", "4").Body);
            string quote = NewDocument("quote"), line = AddLine("quote", 13, quote, item, "5", "10");
            Func<string> tab = () => Open(Link(Open("/quote/Details/" + quote), "/lists/childList[^\"]*QuoteRFQ[^\"]*"));

            // both steps of a new request, and the request reopened, are pages of the app's layout: its menu and the answer script
            string chooser = Open(Link(tab(), "/quoterfq/Edit\\?transId=" + quote + "[^\"]*"));
            string editor = Open(null, Submit(chooser, "", "VendorRef", vendor));
            foreach (string step in new[] { chooser, editor }) { Assert.Contains("<div id=\"mainmenu\">", step); Assert.Contains("/Scripts/pageAnswers.js", step); }

            // saved as its page's script posts it (the line included and selected at cost 3): the quote's line costs 3
            JArray lines = JArray.Parse(WebUtility.HtmlDecode(Regex.Match(editor, "name=\"ListItems\" value=\"([^\"]*)\"").Groups[1].Value));
            foreach (JObject l in lines) { l["IsIncluded"] = true; l["IsSelected"] = true; l["Cost"] = 3m; l["Price"] = 12.5m; l.Remove("MarginPercent"); }
            SiteResponse saved = Submit(editor, "editor-form", "ListItems", lines.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("/quote/Details/" + quote, saved.Location);
            string reopened = Open(Link(tab(), "/quoterfq/Edit\\?docno=" + quote + "&amp;id=\\d+&amp;trantype=13"));
            Assert.Contains("<div id=\"mainmenu\">", reopened);
            Assert.Equal(3m, (decimal)JArray.Parse(WebUtility.HtmlDecode(Regex.Match(reopened, "name=\"ListItems\" value=\"([^\"]*)\"").Groups[1].Value))[0]["Cost"]);
            string edit = Open("/lineitem/Edit?docNo=" + quote + "&tranType=13&lineId=" + line + "&lineType=RegularSalesOrderLineItem");
            Assert.Matches("name=\"StdCost\" id=\"StdCost\" value=\"3\\.0*\"", edit);
        }
    }
}
