using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>The setup lists (EditNavTypeEnum: terms, manufacturers, UOM sets … alerts) as a signed-in user opens them in the
    /// running site: the full list (lists/fl) and the profile list (lists/ProfileList), the rows as the list page asks
    /// lists/getData for them, and the generic editor (profile/e, its JSON profile/g) of a new record and of a listed one,
    /// each without an error notice or a server error.</summary>
    [Collection("site")]
    public class SetupListPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SetupListPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>What is wrong with a page ("" when it opened): a redirect to a notice (with the notice's text), another
        /// status, the error page, an error in the JSON, or the text it should show missing.</summary>
        private string Check(string what, SiteResponse page, string expected)
        {
            string body = page.Body ?? "";
            if (page.Status == 302 && page.Location != null && page.Location.StartsWith("/notification", StringComparison.OrdinalIgnoreCase))
            {
                string[] to = page.Location.Split('?');
                body = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies).Body ?? "";
                return what + ": notice " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim() + "\n";
            }
            if (page.Status != 200 || body.Contains("<h1>Error</h1>") || body.StartsWith("{\"Title\":\"Error\""))
                return what + ": " + page.Status + " " + body.Substring(0, Math.Min(300, body.Length)) + "\n";
            return body.Contains(expected) ? "" : what + ": no " + expected + "\n";
        }

        [Fact]
        public void EachSetupListAndItsEditorOpen()
        {
            // record types as the list and editor helpers name them (UOM: units of measure, EmployeeOrOtherName: employees,
            // Attributes: style attributes)
            var types = new[] { "Term", "Manufacturer", "UOMSet", "UserGroup", "Currency", "UOM", "Account", "Step", "EmployeeOrOtherName",
                "Discount", "FOB", "PaymentMethod", "SalesTaxCode", "ShipMethod", "PackageType", "ProblemCode", "WarrantyType", "RMAType",
                "Attributes", "SalesRep", "PriceLevel", "VendorType", "Class", "CustomerType", "ItemGroup", "LeadStatus", "ItemSalesTax", "Alert" };
            string problems = "";
            var unlisted = new List<string>();
            foreach (string type in types)
            {
                int recordType = (int)Enum.Parse(typeof(global::FenneNix.RecordTypeEnum), type);
                string editorOf = "name=\"recordTypeId\" value=\"" + recordType + "\"";
                problems += Check("profile/e/" + type, site.Get("/profile/e/" + type, "", cookies), editorOf);
                problems += Check("profile/g " + type, site.Get("/profile/g", "type=" + recordType + "&id=0", cookies), "\"Id\":0");
                problems += Check("lists/ProfileList/" + type, site.Get("/lists/ProfileList/" + type, "", cookies), "<table class=\"list-table\">");
                SiteResponse list = site.Get("/lists/fl/" + type, "", cookies);
                problems += Check("lists/fl/" + type, list, "<table class=\"list-table\">");
                string column = Regex.Match(list.Body ?? "", "<th data-property=\"([^\"]*)\"").Groups[1].Value;
                SiteResponse data = site.Post("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName="
                    + column + "&Sorts.Fields[0].PropertyName=" + column + "&Pagings.PageNumber=1&Pagings.RecordsPerPage=10", cookies);
                problems += Check("lists/getData " + type, data, "\"List\":[");

                // a listed record opens in its editor with its fields filled in
                Match row = Regex.Match(list.Body ?? "", "<tr class=\"list-row\" data-id=\"(\\d+)\"");
                if (!row.Success)
                {
                    unlisted.Add(type);
                    continue;
                }
                problems += Check("profile/e/" + type + "/" + row.Groups[1].Value, site.Get("/profile/e/" + type + "/" + row.Groups[1].Value, "", cookies),
                    "name=\"Id\" id=\"Id\" value=\"" + row.Groups[1].Value + "\"");
            }
            Assert.True(problems == "", problems);
            // the seed holds no account, discount, style attribute, price level or alert (other tests of the site may add some)
            Assert.Subset(new HashSet<string> { "Account", "Discount", "Attributes", "PriceLevel", "Alert" }, new HashSet<string>(unlisted));
        }
    }
}
