namespace ELVODEX.Controllers
{
    using System.Web.Mvc;
    using FenneNix;
    using System;
    using FenneNix.Resources;

    public class notificationController : Controller
    {
        // GET: /notification/

        public ActionResult Index(String id)
        {
            if (null == id || 0 == id.Length)
                id = "foobar";

            Notification notice = SessionHelper.GetNotificationFromSession(id);
            notice.Layout = LayoutEnum.Public;

            if (ErrorCodeEnum.AccessDenied == notice.ErrorCode)
            {
                SessionHelper.ClearSession();
                return RedirectToAction("login", "account", new { returnUrl = notice.SourceUrl });
            }

            if (!SystemVariables.IsSaaS)
            {
                if (ErrorCodeEnum.ApiAccessFail == notice.ErrorCode || ErrorCodeEnum.InitFail == notice.ErrorCode)
                {
                    SessionHelper.ClearSession();
                    return RedirectToAction("licensekey", "ao6start");
                }
            }

            notice.EncodeSpecialChar();
            NotificationModel noticeModel = new NotificationModel { 
                Notice = notice,
                Layout = notice.Layout, 
                PageTitle = notice.Title
            };

            try
            {
                noticeModel.ParseLinks();
            }
            catch
            {
            }

            return View(noticeModel);
        }
    }
}
