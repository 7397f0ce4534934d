using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A receiver line lists what it holds, its bins on the receiver's page (each with its Delete bin)
    /// and its lots on its lots page (docfilllotorserialForQty), as an adjustment line does; a lot line's lots are deleted
    /// from their links; a document's line links still work after its header editor was opened (and the user came back).</summary>
    [Collection("site")]
    public class ReceiverLineBinsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ReceiverLineBinsPagesTests(SiteFixture site)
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

        /// <summary>The row of the receiver page's lines table that names the item.</summary>
        private string Line(string receiver, string item)
        {
            string lines = Regex.Match(Open(receiver), "<table class=\"list-table line-items\">[\\s\\S]*?</table>").Value;
            string row = Regex.Matches(lines, "<tr[^>]*>[\\s\\S]*?</tr>").Cast<Match>().Select(m => m.Value).FirstOrDefault(r => r.Contains(">" + item + "<"));
            Assert.True(row != null, item + " not listed in " + lines);
            return row;
        }

        private static int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value));
            return NewId(Submit(edit, "", "Name", name).Body, "/item/Details/");
        }

        private int NewLotItem(string name)
        {
            int item = NewItem(name);
            Get(Link(Open("/item/Details/" + item), "/item/StartTrackLotOrSerial"));
            for (int i = 0; i < 40 && !Get("/item/isTrackLotOrSerial?itemId=" + item).Body.Contains("true"); i++) System.Threading.Thread.Sleep(250);
            return item;
        }

        /// <summary>A lot added to the document's lot line from its editor (lineitem/EditBin), listed on the line's lots page.</summary>
        private void AddLot(string doc, string item, string lot)
        {
            string editor = Open(Link(Line(doc, item), "/lineitem/Edit?"));
            Assert.Contains("\"Type\":1", Submit(Open(Link(editor, "/lineitem/EditBin/")), "", "LotOrSerialNo", lot, "Quantity", "3").Body);
            string filled = Get(Regex.Match(Open(Link(editor, "/docfilllotorserialForQty?")), "data-filled=\"([^\"]*)\"").Groups[1].Value).Body;
            var lots = JObject.Parse((string)JObject.Parse(filled)["NCListmodelJson"] ?? "{}")["List"];
            Assert.True(lots != null && lots.Any(l => (string)l["LotOrSerialNo"] == lot && (decimal)l["Quantity"] == 3m), filled);
        }

        /// <summary>The line's link (to the address starting so, showing the text) followed after the document's header editor
        /// was opened (its page's links then read the document it kept); a save result.</summary>
        private string AfterEditor(string doc, string item, string start, string text = "")
        {
            string link = Link(Line(doc, item), start, text);
            Open(doc.Replace("/Details/", "/Edit/"));
            return Get(link).Body;
        }

        [Fact]
        public void ReceiverLinesBinAndLotListedOnTheLineAndItsLotsPageAndTheBinDeleted()
        {
            string bolt = "Bolt " + tag, resin = "Resin " + tag, shelf = "Shelf " + tag, lot = "L-" + tag;
            int plain = NewItem(bolt), tracked = NewLotItem(resin);
            Assert.Contains("updated", Submit(Open("/bins/Edit?nameId=10&id=0"), "", "Name", shelf).Body);
            int vendor = NewId(Submit(Open("/vendor/Edit/0"), "", "Name", "Depot " + tag).Body, "/vendor/Details/");
            int po = NewId(Submit(Open("/purchaseorder/Add", Submit(Open("/purchaseorder/Add"), "", "VendorRef", vendor.ToString())), "", "LocationRef", "10").Location, "/purchaseorder/Details/");
            foreach (int item in new[] { plain, tracked })
                Assert.Contains("\"Id\":", Submit(Open("/purchaseorder/Details/" + po), "/lineitem/SaveItemToDoc", "Id", item.ToString(), "Quantity", "5").Body);
            string receiver = Submit(Open(null, Submit(Open("/purchaseorder/Details/" + po), "/receiver/Add"))).Location;
            Assert.StartsWith("/receiver/Details/", receiver);
            // a bin added to the plain line is listed on it with its Delete bin, which deletes it
            string shelfId = Regex.Match(Open("/bins/ChildList?nameId=10"), "data-id=\"(\\d+)\">\\s*<td>" + shelf + "<").Groups[1].Value;
            Assert.Contains("countedQunatity\\\":\\\"7", Submit(AfterEditor(receiver, bolt, "/lineitem/EditBin/"), "", "BinRef", shelfId, "Quantity", "2").Body);
            Assert.Contains("\"Type\":1", Get(Link(Line(receiver, bolt), "/lineitem/DeleteBin/", "Delete bin " + shelf)).Body);
            Assert.DoesNotContain("Delete bin " + shelf, Line(receiver, bolt));
            // a lot added from the lot line's editor is listed on the line's lots page, and on the line with its Delete lot, which deletes it
            AddLot(receiver, resin, lot);
            Assert.Contains("\"Type\":1", Get(Link(Line(receiver, resin), "/lineitem/DeleteBin/", "Delete lot " + lot)).Body);
            Assert.DoesNotContain("Delete lot " + lot, Line(receiver, resin));
        }

        [Fact]
        public void AdjustmentLotListedOnItsLotsPageAndDeletedFromItsLinkAndItsHeaderSaved()
        {
            string resin = "Resin " + tag, lot = "L-" + tag;
            int tracked = NewLotItem(resin);
            string adjustment = Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location;
            Assert.Contains("\"Id\":", Submit(Open(adjustment), "/lineitem/SaveItemToDoc", "Id", tracked.ToString(), "Quantity", "0").Body);
            AddLot(adjustment, resin, lot);
            // its header edited and saved lands on its page, the memo and the line's lot kept
            Assert.Equal(adjustment, Submit(Open(adjustment.Replace("/Details/", "/Edit/")), "", "Memo", "Memo " + tag).Location);
            Assert.Contains("Memo " + tag, Open(adjustment));
            Assert.Contains("Delete lot " + lot, Line(adjustment, resin));
            Assert.Contains("\"Type\":1", AfterEditor(adjustment, resin, "/lineitem/DeleteBin/", "Delete lot " + lot));
            Assert.DoesNotContain("Delete lot " + lot, Line(adjustment, resin));
        }

        [Fact]
        public void ShipDocAndItsReturnListTheirLinesBinsAndAnEditedQuantityReachesTheOrder()
        {
            string widget = "Widget " + tag;
            int item = NewItem(widget), customer = NewId(Submit(Open("/customer/Edit/0"), "", "Name", "Acme " + tag).Body, "/customer/Details/");
            string adjustment = Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location;
            Assert.Contains("\"Id\":", Submit(Open(adjustment), "/lineitem/SaveItemToDoc", "Id", item.ToString(), "Quantity", "10").Body);
            string so = Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "PO " + tag, "LocationRef", "10").Location;
            Assert.Contains("\"Id\":", Submit(Open(so), "/lineitem/SaveItemToDoc", "Id", item.ToString(), "Quantity", "3", "Price", "5").Body);
            string shipDoc = Get(Link(Open(so), "/shipdoc/createFromSO")).Location;
            Assert.StartsWith("/shipdoc/Details/", shipDoc);
            // the line filled from the Default bin lists it; its quantity edited in its editor is the order's filled
            Assert.Contains("Delete bin Default", Line(shipDoc, widget));
            Open(null, Submit(Open(Link(Line(shipDoc, widget), "/lineitem/Edit?")), "", "Quantity", "2"));
            Assert.Contains("<td>3</td>  <td>2</td>", Line(so, widget));
            // the return made from the ship doc lists its line's bin, whose Delete bin deletes it
            string ret = Get(Link(Open(shipDoc), "/shipdoc/returnFromSD")).Location;
            Assert.Contains("\"Type\":1", Get(Link(Line(ret, widget), "/lineitem/DeleteBin/", "Delete bin Default")).Body);
            Assert.DoesNotContain("Delete bin Default", Line(ret, widget));
        }

        [Fact]
        public void CustomerReturnLinesAddBinOpensAfterItsEditor()
        {
            string widget = "Widget " + tag, add = Open("/customerreturn/Add");
            int item = NewItem(widget), customer = NewId(Submit(Open("/customer/Edit/0"), "", "Name", "Acme " + tag).Body, "/customer/Details/");
            string token = Regex.Match(add, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            string ret = Submit(Open(null, site.Post("/customerreturn/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(token) + "&docNo=0&CustomerRef=" + customer, cookies)), "", "LocationRef", "10").Location;
            Assert.StartsWith("/customerreturn/Details/", ret);
            Open(ret);
            Assert.Contains("\"Id\":", site.Post("/lineitem/SaveItemToDoc", "DocNo=" + ret.Substring(24) + "&TranType=10&Id=" + item + "&Quantity=1&Price=5", cookies).Body);
            Assert.Contains("action=\"/lineitem/SaveBin\"", AfterEditor(ret, widget, "/lineitem/EditBin/"));   // the bin form, not 'Object reference not set'
        }
    }
}
