using System;
using System.Collections.Generic;
using System.Web.Mvc;
using ELVODEX;
using Xunit;

namespace Tests.Web
{
    /// <summary>Renders views of the site with the program's own page models, through the site's Razor engine
    /// (only in the tests' copy of the site).</summary>
    public class webviewController : Controller
    {
        public ActionResult Login(string target)
        {
            return PartialView("~/Views/account/Login.cshtml", new LoginModel { PageTitle = "Login", TargetRedirectUrl = target });
        }

        public ActionResult Notice()
        {
            var notice = new Notification { Title = "Saved", Message = "Order {42} was saved & sent", Type = NotificationTypeEnum.SaveResult };
            notice.Links.Add("{42}", "/salesorder/Details/42");
            var model = new NotificationModel { Notice = notice, PageTitle = notice.Title };
            model.ParseLinks();
            return PartialView("~/Views/notification/Index.cshtml", model);
        }
    }

    [Collection("site")]
    public class ViewTests
    {
        private readonly SiteFixture site;

        public ViewTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void LoginFormPostsTheFieldsAccountLoginReads()
        {
            SiteResponse page = site.Get("/webview/Login", "target=%2Flists%2Ffl%2FItem");
            Assert.Equal(200, page.Status);
            Assert.Contains("<form action=\"/account/Login\" id=\"loginForm\" method=\"post\">", page.Body);
            Assert.Contains("name=\"__RequestVerificationToken\"", page.Body);
            Assert.Contains("name=\"Email\"", page.Body);
            Assert.Contains("name=\"Password\"", page.Body);
            Assert.Contains("<input type=\"hidden\" name=\"TargetUrl\" value=\"/lists/fl/Item\" />", page.Body);
            Assert.Contains("href=\"/account/ForgotPassword\"", page.Body);
        }

        [Fact]
        public void NoticeShowsItsTitleAndMessageWithTheLinksParsedIn()
        {
            SiteResponse page = site.Get("/webview/Notice");
            Assert.Equal(200, page.Status);
            Assert.Contains("class=\"notification notification-saveresult\"", page.Body);
            Assert.Contains("<h2>Saved</h2>", page.Body);
            Assert.Contains("Order <a href=\"/salesorder/Details/42\">42</a> was saved & sent", page.Body);
        }
    }
}
