using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>Parts of a record their page left out: a shipping quote's package (the estimate of
    /// Views/shippingrates/_Estimate posting the package type, dimensions, weight and number of packages GetRates reads,
    /// filled from GetPackageDetails), and a style's variant rows linked to an existing item (Views/style/_styleItems,
    /// style/ValidateBeforeApplyAssociateItem, then style/Edit) or, for a style with no attributes, none.</summary>
    [Collection("site")]
    public class PackageVariantPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public PackageVariantPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>A page after its redirects; fails on a notice or an error.</summary>
        private string Open(string path)
        {
            SiteResponse page = site.Get(path.Split('?')[0], path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "", cookies);
            for (int i = 0; i < 4 && page.Status == 302; i++)
            {
                Assert.False(page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase), path + " -> " + page.Location);
                page = site.Get((path = page.Location).Split('?')[0], path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "", cookies);
            }
            string body = page.Body ?? "";
            Assert.True(page.Status == 200 && !body.Contains("notification-error") && !body.Contains("\"Title\":\"Error\""), path + ": " + page.Status + " " + body);
            return body;
        }

        /// <summary>The fields of the page's form posting to the action named as a browser posts them (text and hidden fields,
        /// checked boxes, a list's chosen option, else its first), with the given ones set.</summary>
        private static List<KeyValuePair<string, string>> Fields(string body, string action, params string[] set)
        {
            string form = Regex.Match(body, "<form action=\"[^\"]*" + action + "\"[\\s\\S]*?</form>").Value;
            var fields = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("__RequestVerificationToken", Regex.Match(body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value) };
            foreach (Match m in Regex.Matches(form, "<input type=\"(text|hidden|checkbox)\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"([^>]*)>|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match chosen = Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (m.Groups[5].Success)
                    fields.Add(new KeyValuePair<string, string>(m.Groups[5].Value, (chosen.Success ? chosen : Regex.Match(m.Groups[6].Value, "<option value=\"([^\"]*)\"")).Groups[1].Value));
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

        private SiteResponse Submit(string body, string action, params string[] set)
        {
            string to = System.Net.WebUtility.HtmlDecode(Regex.Match(body, "<form action=\"([^\"]*" + action + ")\"").Groups[1].Value);
            return site.Post(to, string.Join("&", Fields(body, action, set).Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        /// <summary>A record picked by name as _RefPicker picks it (lists/autocompleteLookup of its data-record-type): its id.</summary>
        private string Pick(string page, string name)
        {
            string type = Regex.Match(page, "class=\"ref-picker\" data-for=\"id\" data-record-type=\"(\\d+)\"").Groups[1].Value;
            return (string)JArray.Parse(Open("/lists/autocompleteLookup?recordsPerPage=10&recordType=" + type + "&searchTerm=" + Uri.EscapeDataString(name))).First(a => (string)a["label"] == name)["value"];
        }

        /// <summary>What GetRates asks the carrier with: the form posted, parsed into the estimator as GetRates parses it.</summary>
        private static FenneNix.ShippingRateEstimator Asked(List<KeyValuePair<string, string>> posted)
        {
            var form = new System.Web.Mvc.FormCollection();
            posted.Where(f => f.Key != "shippingCarrierAccount").ToList().ForEach(f => form.Add(f.Key, f.Value));
            var estimator = new FenneNix.ShippingRateEstimator();
            global::ELVODEX.FormParsingHelper.ParseFormsCollection(estimator, form, new List<FenneNix.CustomFieldDefinition>(), null);
            return estimator;
        }

        [Fact]
        public void QuoteForTwoPackagesOfAPickedTypeAsksTheCarrierWithThemAndMeetsItsLicenceRefusal()
        {
            // a package type of 12 x 10 x 8 and 10 lb, an open order of a customer
            string crate = (string)JObject.Parse(Submit(Open("/profile/e?rectype=PackageType&id=0"), "profile/s", "Name", "Crate " + tag, "Length", "12", "Width", "10", "Height", "8", "Weight", "10").Body)["NewId"];
            string name = "Est " + tag;
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "", "FullName", name, "Name", name, "CompanyName", name, "BillAddress.City", "Peoria", "PrimaryShipAddress.City", "Peoria", "ItemSalesTaxRef", "", "DiscountRef", "").Body, @"/customer/Details/(\d+)").Groups[1].Value;
            string order = Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "", "CustomerPO", "EST-" + tag, "LocationRef", "10").Location;

            // the estimate as rendered: one package of the defaults; the type picked fills its package from GetPackageDetails
            string page = Open(order), form = Regex.Match(page, "<form action=\"/shippingrates/GetRates\"[\\s\\S]*?</form>").Value;
            string ups = Regex.Match(form, "<option value=\"(\\d+)\">UPS<").Groups[1].Value;
            Assert.Contains("<option value=\"" + crate + "\">Crate " + tag + "</option>", form);
            JObject type = JObject.Parse(Open(Regex.Match(form, "data-details=\"([^\"]+)\"").Groups[1].Value + "?id=" + crate));
            var posted = Fields(page, "/shippingrates/GetRates", "shippingCarrierAccount", ups, "PackageTypeRef", crate, "Length", (string)type["Length"], "Width", (string)type["Width"],
                "Height", (string)type["Height"], "Weight", (string)type["Weight"], "NumPackages", "2");
            FenneNix.ShippingRateEstimator asked = Asked(posted), byDefault = Asked(Fields(page, "/shippingrates/GetRates"));
            Assert.Equal(new object[] { 1, null, 1m }, new object[] { byDefault.NumPackages, byDefault.PackageTypeRef, byDefault.Weight });
            Assert.Equal(new object[] { 2, int.Parse(crate), 12m, 10m, 8m, 10m }, new object[] { asked.NumPackages, asked.PackageTypeRef.Id, asked.Length, asked.Width, asked.Height, asked.Weight });

            // posted as the page posts it, the carrier's component still refuses without its licence, shown as the notice
            SiteResponse rated = site.Post("/shippingrates/GetRates", string.Join("&", posted.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))), cookies);
            Assert.StartsWith("Error getting. UPS : No valid runtime license for Upsrates", (string)JObject.Parse(rated.Body)["Message"]);
        }

        [Fact]
        public void ExistingItemLinkedToAVariantRowIsShownThereAndAStyleWithoutAttributesOpensEmpty()
        {
            // a style of own SKUs of Colour (Red, Blue), its items added and saved; an item of its own
            string rows = new JArray(new[] { "Red", "Blue" }.Select(n => new JObject { { "Name", n }, { "Abbreviation", n.Substring(0, 1) }, { "IsActive", true } })).ToString();
            string colour = (string)JObject.Parse(Submit(Open("/profile/e?rectype=Attributes&id=0"), "profile/s", "Name", "Colour " + tag, "SelectionsJson", rows).Body)["NewId"];
            Func<string, string> style = attributes => Regex.Match(Open(Submit(Open("/style/Add"), "style/Add", "Data.Name", "Tee " + attributes + tag, "Data.Price", "20", "UsedAttributes", attributes, "Data.VariationWithOwnSKU", "true").Location),
                "href=\"(/style/ChildList/\\d+)\">Style items<").Groups[1].Value;
            string items = style("[" + colour + "]");
            JObject model = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(Open(items), "<textarea name=\"model\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value));
            model["Data"]["Items"] = JArray.Parse((string)JObject.Parse(site.Post("/style/AddAllSelections", "id=" + items.Split('/').Last(), cookies).Body)["AdditionalMessage"]);
            site.Post("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()), cookies);
            string add = Open("/item/Add"), loose = "Loose " + tag;
            Submit(Submit(add, "/item/Add", "Type", Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value).Body, "", "Name", loose, "FullName", loose, "Price", "12.5", "SalesTaxCodeRef", "");

            // the page's link form: Blue's row, the item picked by name, checked by ValidateBeforeApplyAssociateItem; put in the
            // row as the page's script does and saved
            string page = Open(items);
            model = JObject.Parse(System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<textarea name=\"model\"[^>]*>([\\s\\S]*?)</textarea>").Groups[1].Value));
            string link = Regex.Match(page, "<form action=\"([^\"]+)\" class=\"style-associate\"").Groups[1].Value;
            List<string> variants = Regex.Matches(Regex.Match(page, "<select name=\"ncid\">[\\s\\S]*?</select>").Value, "<option value=\"\\d+\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToList();
            Func<string, JObject> check = row => JObject.Parse(site.Get(link, string.Join("&", Fields(page, link, "ncid", (string)model["Data"]["Items"][variants.IndexOf(row)]["Id"], "id", Pick(page, loose))
                .Skip(1).Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))), cookies).Body);
            JObject answer = check("Blue");
            JToken blue = model["Data"]["Items"][variants.IndexOf("Blue")];
            blue["ItemRef"] = answer; blue["Sku"] = answer["Name"]; blue["HasChanges"] = true;
            Assert.Contains(loose, (string)JObject.Parse(site.Post("/style/Edit", "model=" + Uri.EscapeDataString(model.ToString()), cookies).Body)["Message"]);
            Assert.Matches("<tr><td>Blue</td>\\s*<td>\\s*<input type=\"text\" data-property=\"Sku\" value=\"" + loose + "\"", Open(items));

            // linked, it is refused for another row; a style with no attributes opens its items page, with no rows
            Assert.Equal(FenneNix.Resources.ValidationErrors.AttemptToAssociateSytleItemFailed, (string)check("Red")["Message"]);
            Assert.DoesNotContain("<tr><td>", Open(style("[]")));
        }
    }
}
