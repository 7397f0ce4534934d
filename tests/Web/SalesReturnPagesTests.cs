using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Web
{
    /// <summary>A customer return's refund and credit as a user reaches them: the refund from the return's details page, the
    /// credit from the page of the invoice it is applied to, their forms posted as rendered.</summary>
    [Collection("site")]
    public class SalesReturnPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public SalesReturnPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        private static string Token(string page)
        {
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private SiteResponse Get(string path)
        {
            string[] asked = WebUtility.HtmlDecode(path).Split('?');
            return site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
        }

        private string Open(string path)
        {
            SiteResponse page = Get(path);
            Assert.True(page.Status == 200 && !page.Body.Contains("notification-error"), path + ": " + page.Status + " " + page.Body);
            return System.Text.RegularExpressions.Regex.Replace(page.Body ?? "", "<th data-property=\"([^\"]*)\">[^<]*</th>", "<th>$1</th>");  // fields and columns read by their property, not their caption
        }

        private static Dictionary<string, string> Fields(string page)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match f in Regex.Matches(Regex.Match(page, "<form [\\s\\S]*?</form>").Value, "<input name=\"(__RequestVerificationToken)\" type=\"hidden\" value=\"([^\"]*)\""
                + "|<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\"|<select name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                Match option = Regex.Match(f.Groups[6].Value, "<option value=\"([^\"]*)\" selected=\"selected\"");
                if (!option.Success) option = Regex.Match(f.Groups[6].Value, "<option value=\"([^\"]*)\"");
                fields[f.Groups[1].Value + f.Groups[3].Value + f.Groups[5].Value] = WebUtility.HtmlDecode(f.Groups[2].Value + f.Groups[4].Value + option.Groups[1].Value);
            }
            return fields;
        }

        private SiteResponse Submit(string page, params string[] changes)
        {
            var fields = Fields(page);
            for (int i = 0; i < changes.Length; i += 2) fields[changes[i]] = changes[i + 1];
            return site.Post(Regex.Match(page, "<form action=\"([^\"]*)\"").Groups[1].Value, string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))), cookies);
        }

        private static string Saved(SiteResponse saved, string details)
        {
            Assert.True(saved.Status == 302 && saved.Location.StartsWith(details, StringComparison.OrdinalIgnoreCase), saved.Status + " " + saved.Location + " " + saved.Body);
            return saved.Location.Substring(details.Length);
        }

        private string Link(string page, string text)
        {
            return Regex.Match(page, "<a href=\"([^\"]*)\">" + text + "</a>").Groups[1].Value;
        }

        private string AddLine(string controller, int tranType, string doc, string item, string quantity, string price)
        {
            Open("/" + controller + "/Details/" + doc);
            Open("/lineitem/AddItemToDoc?id=" + item + "&docNo=" + doc + "&tranType=" + tranType + "&parentId=0");
            return site.Post("/lineitem/SaveItemToDoc", "DocNo=" + doc + "&TranType=" + tranType + "&Id=" + item + "&Quantity=" + quantity + "&Price=" + price, cookies).Body;
        }

        private string Return(out string customer, out string item)
        {
            string name = "SR " + Guid.NewGuid().ToString("N").Substring(0, 6);
            customer = Regex.Match(Submit(Open("/customer/Edit/0"), "FullName", name, "Name", name, "CompanyName", name, "TermRef", "2").Body, "(\\d+)").Value;  // Paid in Advance
            string add = Open("/item/Add");
            item = Regex.Match(Submit(site.Post("/item/Add", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(add)) + "&Type=" + Regex.Match(add, "<option value=\"(\\d+)\">Parts<").Groups[1].Value, cookies).Body,
                "Type", ((int)FenneNix.ItemTypeEnum.Part).ToString(), "Name", name, "FullName", name, "Price", "12.5").Body, "(\\d+)").Value;
            AddLine("adjustment", 1, Saved(Submit(Open("/adjustment/Edit/0"), "LocationRef", "10"), "/adjustment/Details/"), item, "5", "0");
            return Saved(site.Get("/shipdoc/returnFromSD", "id=" + Shipped(customer, item, "3"), cookies), "/customerreturn/Details/");
        }

        private string Shipped(string customer, string item, string quantity)
        {
            string order = Saved(Submit(Open("/salesorder/AddFromCustomer?custId=" + customer), "LocationRef", "10"), "/salesorder/Details/");
            AddLine("salesorder", 7, order, item, quantity, "20");
            return Saved(site.Get("/shipdoc/createFromSO", "docNo=" + order, cookies), "/shipdoc/Details/");
        }

        private static string Text(string page)
        {
            return Regex.Replace(Regex.Replace(page, "<[^>]*>", " "), "\\s+", " ");
        }

        [Fact]
        public void ReturnRefundedFromItsDetailsPage()
        {
            string ret = Return(out string customer, out string item);
            string refund = Open(Link(Open("/customerreturn/Details/" + ret), "Refund"));
            Assert.Contains("Input string was not in a correct format.", Submit(refund, "TenderType", "2", "Amount", "abc").Body);
            var links = JArray.Parse(Fields(refund)["sopmtLinks"]);
            links[0]["AppliedToDoc"] = 5m;  // as the page's script applies the amount entered
            Assert.Contains("updated", Submit(refund, "TenderType", "2", "Amount", "5", "sopmtLinks", links.ToString()).Body);
            Assert.Contains("RefundAmount 5.0000", Text(Open("/customerreturn/Details/" + ret)));
        }

        [Fact]
        public void ReturnCreditAppliedToAnInvoiceLowersItsBalance()
        {
            string ret = Return(out string customer, out string item);
            string invoice = Shipped(customer, item, "2");  // 40.00
            string page = Open(Link(Open("/shipdoc/Details/" + invoice), "Apply a customer return credit"));
            Assert.Equal(ret, Fields(page)["DocNo"]);  // the customer's return offered as the credit applied
            Assert.Contains("updated", Submit(page, "AppliedAmount", "25").Body);
            string paid = Text(Open("/shipdoc/Details/" + invoice));
            Assert.Contains("PaidAmount 25.0000", paid);
            Assert.Contains("BalanceAmount 15.0000", paid);
        }
    }
}
