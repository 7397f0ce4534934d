using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Web
{
    /// <summary>Pages of the menu that open one record or a list whose system filter names another type: the contact list
    /// (its rows as the page asks lists/getData), details pages of a record that does not exist (a contact shows an empty page,
    /// a purchase order the program's "has been deleted" notice, a work order its page with the status
    /// a new one starts in) and the report designer opened without a report (the
    /// program's "Id cannot be found" notice) and with a saved report (its tables named by the grouping's data sources), each without a server error or an error notice; and the item group list,
    /// whose system filter hides the UI-hidden style group.</summary>
    [Collection("site")]
    public class DetailsPagesTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public DetailsPagesTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn();
        }

        /// <summary>The page after its redirects, "" when it shows the expected text, else what it showed.</summary>
        private string Check(string path, string expected)
        {
            string[] asked = path.Split('?');
            SiteResponse page = site.Get(asked[0], asked.Length > 1 ? asked[1] : "", cookies);
            for (int i = 0; i < 3 && page.Status == 302 && page.Location != null; i++)
            {
                string[] to = page.Location.Split('?');
                page = site.Get(to[0], to.Length > 1 ? to[1] : "", cookies);
            }
            string body = page.Body ?? "";
            if (page.Status == 200 && body.Contains(expected) && !body.Contains("An error occurred while processing your request")) return "";
            return path + ": " + page.Status + " " + Regex.Replace(Regex.Match(body, "<body[\\s\\S]*").Value, "<[^>]*>|\\s+", " ").Trim() + "\n";
        }

        private string Rows(string type)
        {
            return site.Post("/lists/getData", "Type=" + type + "&Filters.FilterLogic=&Columns[0].DisplayOrder=1&Columns[0].PropertyName=Name"
                + "&Sorts.Fields[0].PropertyName=Name&Pagings.PageNumber=1&Pagings.RecordsPerPage=10", cookies).Body ?? "";
        }

        [Fact]
        public void MenuPagesOfOneRecordOrAFilteredListOpen()
        {
            string problems = Check("/contact", "<table class=\"list-table\">")
                + Check("/contact/Details/1", "class=\"display-fields\"")
                + Check("/purchaseorder/Details/1", "Purchase order 1 has been deleted.")
                + Check("/workorder/Details/1", "class=\"display-fields\"")
                + Check("/reports/CustomizeReport", "Id cannot be found")
                + Check("/reports/CustomizeReport?reportId=1", "name=\"reportId\"");
            string contacts = Rows("Contact");
            if (!contacts.Contains("\"List\":[")) problems += "lists/getData Contact: " + contacts + "\n";
            Assert.True(problems == "", problems);

            string groups = Rows("ItemGroup");
            Assert.Contains("\"Name\":\"Parts\"", groups);
            Assert.DoesNotContain("\"Name\":\"Style\"", groups);
        }
    }
}
