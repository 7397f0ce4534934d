using System;
using System.Text.RegularExpressions;
using Tests.Web;
using Xunit;

namespace Tests.ELVODEX
{
    /// <summary>The controllers as the running site joins them (Global.asax, session, model binding, the SQL Server
    /// stand-in with the shipped schema and seed): the sign-in, the notification page, a location saved by its edit form
    /// and shown by its details page, a profile list's editor saved,
    /// loaded again and listed by lists/getData.</summary>
    [Collection("site")]
    public class ControllerJobTests
    {
        private readonly SiteFixture site;

        public ControllerJobTests(SiteFixture site)
        {
            this.site = site;
        }

        private static string Query(string location)
        {
            return location.Contains("?") ? location.Substring(location.IndexOf('?') + 1) : "";
        }

        private static string Path(string location)
        {
            return location.Split('?')[0];
        }

        /// <summary>Posts the sign-in form with its anti-forgery token; the answer and the cookies of the session.</summary>
        private SiteResponse SignIn(string password, out string cookies)
        {
            SiteResponse form = site.Get("/account/Login");
            string token = Regex.Match(form.Body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            cookies = form.Cookies;
            SiteResponse answer = site.Post("/account/Login", "__RequestVerificationToken=" + Uri.EscapeDataString(token)
                + "&Email=admin%40elvodex.local&Password=" + Uri.EscapeDataString(password), cookies);
            if (answer.Cookies != null) cookies += "; " + answer.Cookies;
            return answer;
        }

        [Fact]
        public void SignInChecksThePasswordAndOpensTheSession()
        {
            string cookies;
            SiteResponse refused = SignIn("not the password", out cookies);
            Assert.Equal(302, refused.Status);
            Assert.Equal("/notification", Path(refused.Location));
            SiteResponse notice = site.Get(Path(refused.Location), Query(refused.Location), cookies);
            Assert.Contains("class=\"notification notification-error\"", notice.Body);
            Assert.Contains(global::FenneNix.Resources.ValidationErrors.InvalidLoginMessage, notice.Body);
            // the refused sign-in left no user in the session
            Assert.Contains("\"Message\":\"" + global::FenneNix.Resources.ValidationErrors.LoginRequired + "\"", site.Get("/lists/getData", "Type=Term", cookies).Body);

            SiteResponse accepted = SignIn("Elvodex#2026", out cookies);
            Assert.Equal(302, accepted.Status);
            Assert.Equal("/apphome", accepted.Location);
            SiteResponse home = site.Get("/apphome", "", cookies);
            Assert.Equal(200, home.Status);
            Assert.Contains("<span class=\"user\">Admin User</span>", home.Body);
            Assert.Contains("<div id=\"mainmenu\"><ul><li menuId=", home.Body);
            string editor = site.Get("/profile/g", "type=" + (int)global::FenneNix.RecordTypeEnum.Term + "&id=0", cookies).Body;
            Assert.Contains("\"PayType\":", editor);
            Assert.DoesNotContain("ErrorCode", editor);
        }

        [Fact]
        public void AccessDeniedNoticeSendsToTheSignIn()
        {
            SiteResponse page = site.Get("/apphome");
            Assert.Equal(302, page.Status);
            Assert.Equal("/notification", Path(page.Location));
            SiteResponse notice = site.Get(Path(page.Location), Query(page.Location), page.Cookies);
            Assert.Equal(302, notice.Status);
            Assert.StartsWith("/account/Login", notice.Location, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void LocationEditFormSavesAndTheDetailsPageShowsIt()
        {
            string cookies;
            SignIn("Elvodex#2026", out cookies);
            Assert.Contains("<title>Location - Main Warehouse - ELVODEX</title>", site.Get("/location/Details/10", "", cookies).Body);

            string form = site.Get("/location/Edit/0", "", cookies).Body;
            Assert.Contains("<input type=\"text\" name=\"Name\" id=\"Name\" value=\"\" data-val-required=\"Name is required.\" />", form);   // required
            string name = "Dock " + Guid.NewGuid().ToString("N").Substring(0, 6);
            SiteResponse saved = site.Post("/location/Edit/0", "recordTypeId=150&nccheckboxprops=IsActive%2CIsAvailable&Id=0&ParentId=0&Name="
                + Uri.EscapeDataString(name) + "&City=Springfield&IsActive=true&IsAvailable=true", cookies);
            string details = Regex.Match(saved.Body, "^\"(/location/Details/\\d+)\"$").Groups[1].Value;
            Assert.NotEqual("", details);
            string page = site.Get(details, "", cookies).Body;
            Assert.Contains("<title>Location - " + name + " - ELVODEX</title>", page);
            Assert.Contains("Springfield", page);
        }

        [Fact]
        public void ProfileEditorSavesAndTheListAndEditorShowTheRecord()
        {
            string cookies;
            SignIn("Elvodex#2026", out cookies);
            string name = "Net 45 " + Guid.NewGuid().ToString("N").Substring(0, 6);
            int term = (int)global::FenneNix.RecordTypeEnum.Term;
            string saved = site.Post("/profile/s", "recordTypeId=" + term + "&Id=0&Name=" + Uri.EscapeDataString(name) + "&StdDueDays=45&IsActive=true", cookies).Body;
            Assert.Contains("\"Message\":\"The record has been updated.\"", saved);
            int id = int.Parse(Regex.Match(saved, "\"NewId\":(\\d+)").Groups[1].Value);
            Assert.True(id > 0);

            string loaded = site.Get("/profile/g", "type=" + term + "&id=" + id, cookies).Body;
            Assert.Contains("\"Id\":" + id + ",", loaded);
            Assert.Contains("\"Name\":\"" + name + "\"", loaded);
            Assert.Contains("\"StdDueDays\":45", loaded);

            string list = site.Post("/lists/getData", "Type=Term&Filters.FilterLogic=&Sorts.Fields[0].PropertyName=Name&Pagings.PageNumber=1&Pagings.RecordsPerPage=50", cookies).Body;
            Assert.Contains("\"Name\":\"" + name + "\"", list);
        }
    }
}
