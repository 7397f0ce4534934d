using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>The pages of the tool controllers, worked as a user works them: a bin move picked by names,
    /// a ship doc's package packed and unpacked, a work order step's time entry, a serial line's fill, a BOM component's
    /// style alternate, the e-mail account connected and disconnected, an import's errors list.</summary>
    [Collection("site")]
    public class ToolPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public ToolPagesTests(SiteFixture site)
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

        /// <summary>The fields of the page's form posting to the action named as a browser posts them: text and hidden fields,
        /// checked boxes, chosen options (else a list's first), with the given fields set; its address.</summary>
        private List<KeyValuePair<string, string>> Fields(string body, string action, out string url, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            Assert.True(form.Length > 0, "no form " + action + " in " + body);
            url = System.Net.WebUtility.HtmlDecode(Regex.Match(form, "<form action=\"([^\"]*)\"").Groups[1].Value);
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
            return fields;
        }

        /// <summary>The page's form posting to the action named, posted as a browser posts it with the given fields set.</summary>
        private SiteResponse Submit(string body, string action = "", params string[] set)
        {
            string url;
            var fields = Fields(body, action, out url, set);
            return site.Post(url, string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>The href of the page's first link to the address starting so, HTML-decoded.</summary>
        private static string Link(string page, string start)
        {
            Match link = Regex.Match(page, "<a href=\"(" + Regex.Escape(start) + "[^\"]*)\"");
            Assert.True(link.Success, start + " not linked in " + page);
            return System.Net.WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>The value of the option shown with the text given (its start) in the page's list.</summary>
        private static string Option(string page, string text)
        {
            Match option = Regex.Match(page, "<option value=\"([^\"]*)\"[^>]*>" + Regex.Escape(text));
            Assert.True(option.Success, "no option " + text + " in " + page);
            return option.Groups[1].Value;
        }

        private JToken Json(string path)
        {
            return JToken.Parse(Get(path).Body);
        }

        private int NewId(string body, string path)
        {
            return int.Parse(Regex.Match(body ?? "", path + "(\\d+)").Groups[1].Value);
        }

        private int NewItem(string name, params string[] set)
        {
            return NewItemOf("Parts", name, set);
        }

        private int NewItemOf(string type, string name, params string[] set)
        {
            string add = Open("/item/Add");
            string edit = Open("/item/Add", Submit(add, "", "Type", Regex.Match(add, "<option value=\"(\\d+)\">" + type + "<").Groups[1].Value));
            return NewId(Submit(edit, "", new[] { "Name", name, "FullName", name, "Price", "12.5", "SalesTaxCodeRef", "" }.Concat(set).ToArray()).Body, "/item/Details/");
        }

        /// <summary>A line added through the details page's Add line form.</summary>
        private void AddLine(string controller, int doc, int item, string quantity, string amount = null)
        {
            string page = Open("/" + controller + "/Details/" + doc);
            string price = Regex.Match(Regex.Match(page, "<form action=\"/lineitem/SaveItemToDoc\"[\\s\\S]*?</form>").Value, "name=\"(Price|Cost)\"").Groups[1].Value;
            var set = new List<string> { "Id", item.ToString(), "Quantity", quantity };
            if (amount != null) set.AddRange(new[] { price, amount });
            Assert.Contains("\"Id\":", Submit(page, "/lineitem/SaveItemToDoc", set.ToArray()).Body);
        }

        /// <summary>An adjustment of location 10 (the main one) putting the quantity of the item in, through its pages' forms.</summary>
        private void Adjust(int item, string quantity)
        {
            AddLine("adjustment", NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/"), item, quantity);
        }

        /// <summary>A sales order of a new customer with a line of 2 of each item, shipped: its ship doc's page.</summary>
        private string Shipped(params int[] items)
        {
            string name = "TP Cust " + tag;
            int customer = NewId(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria", "ItemSalesTaxRef", "").Body, "/customer/Details/");
            int order = NewId(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "TP-" + tag, "LocationRef", "10").Location, "/salesorder/Details/");
            foreach (int item in items) AddLine("salesorder", order, item, "2", "5");
            return Open(Link(Open("/salesorder/Details/" + order), "/shipdoc/createFromSO?"));
        }

        /// <summary>The items of a bin with their quantities, as the bin move page lists them (GetMeTheItems).</summary>
        private Dictionary<string, string> InBin(string bin)
        {
            return Json("/binMove/GetMeTheItems?binid=" + bin + "&locationid=10")["ItemList"].ToDictionary(i => (string)i["text"], i => (string)i["qty"]);
        }

        [Fact]
        public void FourOfTenAreMovedBetweenBinsPickedByName()
        {
            string item = "Bolt " + tag, shelf = "Shelf " + tag;
            Adjust(NewItem(item), "10");
            Assert.Contains("\"NewId\":", Submit(Open("/bins/Edit?nameId=10&id=0"), "", "Name", shelf).Body);
            string page = Open(Link(Open("/warehouse"), "/binMove"));
            string location = Option(page, "Main");
            JToken bins = Json("/binMove/GetMetheBins_From_To?id=" + location);
            string from = (string)bins["ListFrom"].First(b => (string)b["text"] == "Default")["value"];
            string to = (string)bins["ListTo"].First(b => (string)b["text"] == shelf)["value"];
            string itemId = (string)Json("/binMove/GetMeTheItems?binid=" + from + "&locationid=" + location)["ItemList"].First(i => (string)i["text"] == item)["value"];
            string moved = Submit(page, "/binMove/CreateMoveBin", "items[0].LocationRef.Id", location, "items[0].ItemRef.Id", itemId, "items[0].FromBinRef.Id", from,
                "items[0].ToBinRef.Id", to, "items[0].LotOrSerialNo", "", "items[0].Quantity", "4", "items[0].Date", DateTime.Today.ToString("yyyy-MM-dd")).Body;
            Assert.Contains("\"AdjIDs\":[", moved);
            string[] expected = { "6.00", "4.00" }, moves = null;
            for (int i = 0; i < 40 && (moves == null || !moves.SequenceEqual(expected)); i++, System.Threading.Thread.Sleep(250))   // each fill's recalculation runs after the save
                moves = new[] { InBin(from), InBin(to) }.Select(b => b.ContainsKey(item) ? b[item] : null).ToArray();
            Assert.Equal(expected, moves);
        }

        [Fact]
        public void AnImportWithNoErrorsShowsItsEmptyErrorsList()
        {
            string url, boundary = "----" + tag, csv = "Name,CompanyName\r\nImp " + tag + ",Imp " + tag + "\r\n";
            var body = new System.Text.StringBuilder();
            foreach (var field in Fields(Open("/import/createJob"), "createJob", out url, "RecordType", "Customer"))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"records.csv\"\r\nContent-Type: text/csv\r\n\r\n" + csv + "\r\n--" + boundary + "--\r\n");
            string job = Regex.Match(site.Post(url, body.ToString(), cookies).Body ?? "", "^\"/import/startImport/(\\d+)\"$").Groups[1].Value;
            Assert.NotEqual("", job);
            string errors = Open("/import/ViewErrors/" + job);
            Assert.Contains("Message", errors);
            Assert.DoesNotContain("<td>", errors);
        }

        [Fact]
        public void TwoOfAShipDocsThreeLinesArePackedThenOneTakenOut()
        {
            var names = new[] { "Oar ", "Net ", "Buoy " }.Select(n => n + tag).ToList();
            var items = names.Select(n => NewItem(n)).ToList();
            items.ForEach(i => Adjust(i, "10"));
            string doc = Regex.Match(Link(Shipped(items.ToArray()), "/package/Edit/0?docno="), "docno=(\\d+)").Groups[1].Value;
            string page = Open(Link(Open("/shipdoc/Details/" + doc), "/package/Edit/0?"));
            var unpacked = JArray.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "id=\"package-unpacked\" value=\"([^\"]*)\"").Groups[1].Value));
            Assert.Equal(names, unpacked.Select(i => (string)i["ItemRef"]["Name"]));
            Assert.Contains("\"NewId\":", Submit(page, "/package/s", "Weight", "3", "Details", new JArray(unpacked.Take(2)).ToString()).Body);
            Func<string> reopened = () => Open(Link(Open("/lists/childList/Package?parentType=4&nameId=" + doc), "/package/Edit?"));
            Func<string, string, IEnumerable<string>> listed = (p, field) => JArray.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(p, field + "\" value=\"([^\"]*)\"").Groups[1].Value)).Select(i => (string)i["ItemRef"]["Name"]);
            page = reopened();
            Assert.Equal(names.Take(2), listed(page, "name=\"Details"));
            Assert.Equal(names.Skip(2), listed(page, "id=\"package-unpacked"));
            var packed = JArray.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "name=\"Details\" value=\"([^\"]*)\"").Groups[1].Value));
            Assert.Contains("\"NewId\":", Submit(page, "/package/s", "Details", new JArray(packed[0]).ToString(), "Deleted", new JArray(packed[1]).ToString()).Body);
            page = reopened();
            Assert.Equal(names.Take(1), listed(page, "name=\"Details"));
            Assert.Equal(new[] { names[1], names[2] }, listed(page, "id=\"package-unpacked").OrderBy(n => names.IndexOf(n)));
        }

        [Fact]
        public void TimeEntryOfTwoAndAHalfHoursIsMadeForAWorkOrderStepAndListed()
        {
            int item = NewItemOf("Assemblies", "Crate " + tag);
            string edit = Open("/workorder/Add", Submit(Open("/workorder/Add"), "", "ItemRef", item.ToString()));
            string order = Open(Submit(edit, "", "QuantityOrdered", "2").Location);
            string tab = Link(order, "/lists/childList/TimeEntry?");
            string page = Open(Link(Open(tab), "/timeentry/Edit/0?"));
            string who = Option(page, "Pat Smith");
            JToken type = Json("/timeentry/getTheEmployeeOrVendorType?id=" + who + "&name=Pat%20Smith");
            string step = Regex.Match(Regex.Match(page, "<select name=\"LineNoOrStepId\">[\\s\\S]*?</select>").Value, "<option value=\"(\\d+)\"[^>]*>1 Assembly<").Groups[1].Value;
            Assert.Contains("\"NewId\":", Submit(page, "/timeentry/s", "EmployeeOrVendorRef", who, "EmployeeOrVendorType", (string)type["RecordType"], "LineNoOrStepId", step,
                "StartDate", "12/11/2026 09:00", "EndDate", "12/11/2026 11:30", "Memo", "Cutting " + tag).Body);
            string row = Regex.Match(Open(tab), "<tr[^>]*>(?:(?!</tr>)[\\s\\S])*Cutting " + tag + "[\\s\\S]*?</tr>").Value;
            Assert.Contains(">Pat Smith<", row);
            Assert.Contains(">2.5<", row);
            Assert.Contains(">" + step + "<", row);
        }

        [Fact]
        public void SerialLineIsFilledWithTwoSerialsPickedByNumber()
        {
            int item = NewItem("Radio " + tag);
            Get("/item/StartTrackLotOrSerial?itemId=" + item + "&enabled=true");
            for (int i = 0; i < 40 && !Get("/item/isTrackLotOrSerial?itemId=" + item).Body.Contains("true"); i++) System.Threading.Thread.Sleep(250);
            int adjustment = NewId(Submit(Open("/adjustment/Edit/0"), "", "LocationRef", "10").Location, "/adjustment/Details/");
            Open("/adjustment/Details/" + adjustment);
            string line = Open((string)Json("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + adjustment + "&tranType=1&parentId=0")["Url"]);
            var serials = Enumerable.Range(1, 4).Select(n => "SN" + n + "-" + tag).ToList();
            foreach (string serial in serials)
                Assert.Contains("\"Type\":1", Submit(Open(Link(line, "/lineitem/EditBin/")), "", "Quantity", "1", "LotOrSerialNo", serial).Body);
            string page = Open(Link(Shipped(item), "/docfilllotorserialForQty?"));
            Func<IEnumerable<string>> filled = () => JObject.Parse((string)Json(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "data-filled=\"([^\"]*)\"").Groups[1].Value))["NCListmodelJson"])["List"].Select(l => (string)l["LotOrSerialNo"]);
            Assert.Equal(serials.Take(2), filled());   // the two the ship doc took when it was made
            foreach (string serial in serials.Skip(2))
            {
                string id = Get("/docfilllotorserialForQty/GetId?itemid=" + item + "&LotOrSerial=" + serial).Body;
                Assert.NotEqual("0", id);
                Assert.Contains("\"Type\":1", Submit(page, "/lineitem/SaveBin", "LotOrSerialNo", serial, "Quantity", "1", "LotOrSerialRef", id).Body);
            }
            Assert.Equal(serials, filled());
        }

        [Fact]
        public void EmailAccountIsConnectedAndDisconnectedFromItsPage()
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mail-" + tag);
            using (var web = new Stubs.Services.WebStandIn(new Uri(site.WebEndpoint).Port, folder, new string[0]))
            {
                web.Start();
                // the OAuth token URL of the integration's data file names the stand-in
                string data = System.IO.Path.Combine(site.Root, "Content", "emailIntEncodedXml.txt");
                System.IO.File.WriteAllText(data, FenneNix.CryptoHelper.EncryptData(Regex.Replace(FenneNix.CryptoHelper.DecryptData(System.IO.File.ReadAllText(data).Trim(), "<encryption-key>"),
                    "http://127.0.0.1:\\d+", site.WebEndpoint), "<encryption-key>"));
                string page = Open("/emailint");
                Assert.Contains("No account is connected", page);
                string url;
                var fields = Fields(page, "/emailInt/ac", out url, "state", Option(page, "Gmail"), "code", "consent-" + tag).Skip(1);
                Assert.Equal("/companypref", Get(url + "?" + string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))).Location);
                page = Open("/emailint");
                Assert.Contains("Your Gmail account is connected", page);
                Assert.Equal("/companypref", Get(Link(page, "/emailInt/Disconnect")).Location);
                Assert.Contains("No account is connected", Open("/emailint"));
                // the account chosen on the page of the user's other sign-in (another browser) connects there, not here
                string other = site.Get("/emailint", "", site.SignIn()).Body;
                fields = Fields(other, "/emailInt/ac", out url, "state", Option(other, "Gmail"), "code", "consent-" + tag).Skip(1);
                Assert.Equal(200, Get(url + "?" + string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))).Status);
                Assert.Contains("No account is connected", Open("/emailint"));
            }
        }

        [Fact]
        public void BomComponentsStyleAlternateIsConfiguredFromItsPage()
        {
            // a style of assemblies with its four variants (as ProductionJobPagesTests makes one), its BOM a component of lining
            var attributes = new[] { new[] { "Color", "Red", "Blue" }, new[] { "Size", "Small", "Large" } }.Select(a => (string)JToken.Parse(site.Post("/profile/s", "recordTypeId=" + (int)FenneNix.RecordTypeEnum.Attributes
                + "&Id=0&IsActive=true&Name=" + a[0] + "%20" + tag + "&SelectionsJson=" + Uri.EscapeDataString(new JArray(a.Skip(1).Select(n => new JObject { { "Name", n }, { "Abbreviation", n.Substring(0, 1) }, { "IsActive", true } })).ToString()), cookies).Body)["NewId"]);
            string add = Open("/style/Add"), style = "Coat " + tag;
            int item = NewId(Submit(add, "", "Data.Name", style, "Data.Price", "20", "Data.Cost", "8", "Data.VariationWithOwnSKU", "true", "Data.ItemGroupRef.Id", Option(add, "Assemblies"), "UsedAttributes", "[" + string.Join(",", attributes) + "]").Location, "/item/Details/");
            var model = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(Open("/style/ChildList?id=" + item), "<textarea name=\"model\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value));
            model["Data"]["Items"] = JArray.Parse((string)JToken.Parse(site.Post("/style/AddAllSelections", "id=" + item, cookies).Body)["AdditionalMessage"]);
            site.Post("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()), cookies);
            int lining = NewItem("Lining " + tag), silk = NewItem("Silk " + tag);
            var boms = (JArray)JToken.Parse(site.Post("/lists/getData", "Type=BOM&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Id&Sorts.Fields[0].PropertyName=Id&Sorts.Fields[0].Direction=Desc&Pagings.PageNumber=1&Pagings.RecordsPerPage=500", cookies).Body)["List"];
            string bom = Link(Open("/lists/fl/BOM"), "/utils/redirectThroughLink/" + boms.First(b => (int)b["ItemRef"]["Id"] == item)["Id"] + "?"), detail = Open(bom);
            Assert.Contains("\"NewId\":", Submit(Open(Link(detail, "/bom/EditBOMComponent/0?")), "", "ItemRef", lining.ToString(), "QuantityPer", "2").Body);
            // its Config link: the style's items, each given Silk at 3 a coat for the first (Red / Small), as the page's script saves them
            string page = Open(Link(Open(bom), "/bomcomponentstylealternate/config/"));
            Assert.Contains(style, page);
            string ask = Regex.Match(page, "data-style=\"(\\d+)\" data-bomcomp=\"(\\d+)\"").Result("ncid=$1&bomcomp=$2&itemid=$1");
            Assert.Equal("true", Get("/bomcomponentstylealternate/CheckIfItemIsStyleGroup?id=" + item).Body);
            Func<string> items = () => (string)Json("/bomcomponentstylealternate/GetHtml?" + ask)["return1"];
            Match row = Regex.Match(items(), "<tr data-matrix=\"(\\d+)\" data-id=\"0\">\\s*<td>Red / Small</td>");
            Assert.True(row.Success, items());
            string saved = new JArray(new JObject { { "Id", 0 }, { "BomCompId", int.Parse(Regex.Match(ask, "bomcomp=(\\d+)").Groups[1].Value) }, { "StyleMatrixId", int.Parse(row.Groups[1].Value) },
                { "AlternateItemRef", new JObject { { "Id", int.Parse(Option(items(), "Silk " + tag)) } } }, { "AlternateQuantityPer", 3 } }).ToString();
            Assert.DoesNotContain("\"Title\"", site.Post("/bomcomponentstylealternate/s", "jsontoSave=" + Uri.EscapeDataString(saved), cookies).Body);
            Assert.Matches("<td>Red / Small</td>\\s*<td><select name=\"AlternateItemRef\">.*<option value=\"" + silk + "\" selected=\"selected\">Silk " + tag + "</option>.*</select></td>\\s*<td><input type=\"text\" name=\"AlternateQuantityPer\" value=\"3", items());
            Assert.Equal(1, Regex.Matches(items(), "selected=\"selected\"").Count);
        }
    }
}
