using System;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Tests.Web;
using Xunit;

namespace Tests.WebPages
{
    /// <summary>Reads and writes the site's database from inside the running site (only in the tests' copy of the site).</summary>
    public class webdbController : Controller
    {
        public ActionResult Scalar(string sql)
        {
            using (var db = new global::FenneNix.DBConn())
                return Content(db.ExecScalarString(sql));
        }
    }

    /// <summary>Pages as the running site serves them to a signed-in user: the controller the routes name, its page
    /// model loaded from the SQL Server stand-in, the view rendered by Razor inside the App layout; a form posted to an
    /// edit action and the record it saved; a notice passed on under another name than id.</summary>
    [Collection("site")]
    public class PageTests
    {
        private readonly SiteFixture site;
        private readonly string cookies;

        public PageTests(SiteFixture site)
        {
            this.site = site;
            SiteResponse form = site.Get("/account/Login");
            cookies = form.Cookies;
            SiteResponse answer = site.Post("/account/Login", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(form.Body))
                + "&Email=admin%40elvodex.local&Password=Elvodex%232026", cookies);
            Assert.Equal("/apphome", answer.Location);
            if (answer.Cookies != null) cookies += "; " + answer.Cookies;
        }

        private static string Token(string page)
        {
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private SiteResponse Get(string path, string query = "")
        {
            return site.Get(path, query, cookies);
        }

        private string Scalar(string sql)
        {
            return Get("/webdb/Scalar", "sql=" + Uri.EscapeDataString(sql)).Body;
        }

        /// <summary>Follows a redirect to the notification page and gives the page.</summary>
        private string Notice(SiteResponse redirect)
        {
            Assert.Equal(302, redirect.Status);
            string[] to = redirect.Location.Split('?');
            Assert.Equal("/notification", to[0], StringComparer.OrdinalIgnoreCase);
            SiteResponse page = Get(to[0], to.Length > 1 ? to[1] : "");
            Assert.Equal(200, page.Status);
            return page.Body;
        }

        [Fact]
        public void ListPageShowsTheRowsOfItsTypeInTheAppLayout()
        {
            SiteResponse page = Get("/lists/fl/Location");
            Assert.Equal(200, page.Status);
            Assert.Contains("<span class=\"user\">Admin User</span>", page.Body);
            Assert.Matches("<div id=\"mainmenu\"><ul><li menuId=", page.Body);
            Assert.Contains("<table class=\"list-table\">", page.Body);
            Assert.Contains("Main Warehouse", page.Body);
            Assert.Contains("href=\"/lists/exportListToCSV/Location\"", page.Body);
        }

        private string NewCustomer(string name)
        {
            return Scalar("INSERT INTO Customer (FullName, Name, CompanyName) VALUES ('" + name + "', '" + name + "', '" + name + "') SELECT IDENT_CURRENT('Customer')");
        }

        [Fact]
        public void DetailsPageShowsTheLoadedRecord()
        {
            string name = "Acme " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string id = NewCustomer(name);
            SiteResponse page = Get("/customer/Details/" + id);
            Assert.Equal(200, page.Status);
            Assert.Contains("<h1>Customer - " + name + "</h1>", page.Body);
            Assert.Contains("<tr><th data-property=\"CompanyName\">Company name</th><td>" + name + "</td></tr>", page.Body);
            Assert.Contains("<a href=\"/customer/Edit/" + id + "\" class=\"edit\">Edit</a>", page.Body);
        }

        /// <summary>A sales order of a new customer shipping to one of its addresses (the order's load joins both).</summary>
        private string NewSalesOrder(string customerPO)
        {
            string customer = NewCustomer("Acme Tools");
            string address = Scalar("INSERT INTO tblAddresses (AddTitle, AddSourceID, AddAddr1, AddCity, AddIsActive) VALUES ('Dock', " + customer + ", '9 Quay Road', 'Peoria', 1) SELECT IDENT_CURRENT('tblAddresses')");
            return Scalar("INSERT INTO tblSalesOrder (SOTranTypeID, SOCustomerID, SOShipToID, SOCustomerPO, SOOrderDate, SODueDate) VALUES ("
                + (int)global::FenneNix.RecordTypeEnum.SalesOrder + ", " + customer + ", " + address + ", '" + customerPO + "', '2026-05-01', '2026-05-10') SELECT IDENT_CURRENT('tblSalesOrder')");
        }

        [Fact]
        public void DocumentEditPageShowsTheOrderAndSavesTheFieldsItPostsBack()
        {
            string so = NewSalesOrder("PO-77");
            SiteResponse page = Get("/salesorder/Edit/" + so);
            Assert.Equal(200, page.Status);
            Assert.Contains("<h1>Sales order - " + so + "</h1>", page.Body);
            Assert.Contains("<form action=\"/salesorder/Edit/" + so + "\"", page.Body);
            Assert.Contains("<input type=\"hidden\" name=\"recordTypeId\" value=\"" + (int)global::FenneNix.RecordTypeEnum.SalesOrder + "\" />", page.Body);
            Assert.Contains("name=\"CustomerPO\" id=\"CustomerPO\" value=\"PO-77\"", page.Body);
            Assert.Contains("name=\"Date\" id=\"Date\" value=\"5/1/2026\"", page.Body);
            Assert.Contains("<option value=\"10\">Main Warehouse</option>", page.Body);

            // the form as a browser posts it: its text and hidden fields, two of them changed
            var form = new System.Text.StringBuilder("__RequestVerificationToken=" + Uri.EscapeDataString(Token(page.Body)));
            foreach (Match field in Regex.Matches(page.Body, "<input type=\"(?:text|hidden)\" name=\"([^\"]+)\" (?:id=\"[^\"]*\" )?value=\"([^\"]*)\""))
            {
                string name = field.Groups[1].Value, value = field.Groups[2].Value;
                if (name == "CustomerPO") value = "PO-88";
                if (name == "InternalNotes") value = "Rush";
                form.Append('&').Append(name).Append('=').Append(Uri.EscapeDataString(value));
            }
            SiteResponse saved = site.Post("/salesorder/Edit/" + so, form.ToString(), cookies);
            Assert.Equal(302, saved.Status);
            Assert.Equal("/salesorder/Details/" + so, saved.Location);
            Assert.Equal("PO-88|Rush|Peoria", Scalar("SELECT ISNULL(SOCustomerPO, '-') + '|' + ISNULL(SOInternalNotes, '-') + '|' + ISNULL(SOShipAddCity, '-') FROM tblSalesOrder WHERE SOID = " + so));
        }

        [Fact]
        public void EditFormPostedSavesTheRecordItsFieldsName()
        {
            SiteResponse edit = Get("/location/Edit/0");
            Assert.Equal(200, edit.Status);
            Assert.Contains("<form action=\"/location/Edit/0\"", edit.Body);
            Assert.Contains("name=\"Name\"", edit.Body);
            Assert.Contains("name=\"City\"", edit.Body);
            string name = "Dock " + Guid.NewGuid().ToString("N").Substring(0, 6);
            SiteResponse saved = site.Post("/location/Edit/0", "__RequestVerificationToken=" + Uri.EscapeDataString(Token(edit.Body))
                + "&recordTypeId=150&nccheckboxprops=IsActive%2CIsAvailable&Id=0&ParentId=0&Name=" + Uri.EscapeDataString(name)
                + "&City=Peoria&State=IL&IsActive=true", cookies);
            Assert.Equal(200, saved.Status);
            string id = Regex.Match(saved.Body, "^\"/location/Details/(\\d+)\"$").Groups[1].Value;
            Assert.NotEqual("", id);
            Assert.Equal(name + "|Peoria|1|0", Scalar("SELECT LocLocation + '|' + LocCity + '|' + CAST(LocActive AS nvarchar) + '|' + CAST(LocAvailable AS nvarchar) FROM tblLocations WHERE LocID = " + id));
        }

        [Fact]
        public void ANoticePassedUnderAnotherNameReachesTheNotificationPage()
        {
            SiteResponse unknown = Get("/lists/fl/NoSuchList");
            Assert.Contains("key=", unknown.Location);
            Assert.Contains(global::FenneNix.Resources.ValidationErrors.InvalidRecordType, Notice(unknown));
        }
    }
}
