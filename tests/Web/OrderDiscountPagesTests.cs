using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>An order's discount picked on its details page: the page's script fills the form's rate and sales
    /// tax code from utils/getDiscount, the address the form names, for the discount its select names.</summary>
    [Collection("site")]
    public class OrderDiscountPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);

        public OrderDiscountPagesTests(SiteFixture site)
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

        /// <summary>A setup record saved through its profile editor, its id read back from its list's rows.</summary>
        private string Profile(string type, params string[] set)
        {
            string name = type + " " + tag;
            Submit(Open("/profile/e/" + type), "editor-form", new[] { "Name", name, "FullName", name }.Concat(set).ToArray());
            string rows = site.Post("/lists/getData", Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = type, LayoutType = "Default", Columns = new[] { new { DisplayOrder = 1, PropertyName = "Name" } },
                Sorts = new { Fields = new[] { new { PropertyName = "Name", Direction = "Desc" } } }, Filters = new { FilterLogic = "" }, Pagings = new { RecordsPerPage = 500, PageNumber = 1 } }), cookies).Body;
            return (string)JObject.Parse(rows)["List"].First(r => (string)r["Name"] == name)["Id"];
        }

        [Fact]
        public void PickedDiscountFillsTheFormFromGetDiscount()
        {
            string discount = Profile("Discount", "Rate", "10", "SalesTaxCodeRef", "1", "IncomeAccountRef", Profile("Account", "AccountType", "Income"));
            string name = "Discount Buyer " + tag;
            string customer = Regex.Match(Submit(Open("/customer/Edit/0"), "editor-form", "FullName", name, "Name", name, "CompanyName", name, "DiscountRef", "").Body, "(\\d+)\"?$").Groups[1].Value;
            string order = Regex.Match(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "editor-form", "LocationRef", "10").Location ?? "", "\\d+$").Value;
            string page = Open("/salesorder/Details/" + order);

            // the form names the discount and the address its details come from; the page's script asks it when one is picked
            Match form = Regex.Match(page, "<form [^>]*class=\"order-discount\" data-discount=\"([^\"]*)\">[\\s\\S]*?</form>\\s*<script[^>]*>([\\s\\S]*?)</script>");
            Assert.True(form.Success, page);
            Assert.Contains("<option value=\"" + discount + "\">", form.Value);
            Assert.Contains("$.getJSON(form.data('discount'), { id: this.value }", form.Groups[2].Value);
            JObject answer = JObject.Parse(Get(form.Groups[1].Value + "?id=" + discount).Body);
            Assert.Equal(0.1m, (decimal)answer["Rate"]);   // the form's Rate % 10
            Assert.Equal(1, (int)answer["SalesTaxCodeRef"]["Id"]);
        }
    }
}
