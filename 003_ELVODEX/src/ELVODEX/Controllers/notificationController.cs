/*
 * Shows a notification previously saved in session under a key. The key may arrive under many
 * parameter names. An access-denied notice clears the session and sends the user to login with the
 * notice's source URL. Any other notice is encoded, has its links parsed and is rendered.
 */
namespace ELVODEX.Controllers
{
    using System.Web.Mvc;
    using FenneNix;
    using System;
    using FenneNix.Resources;

    public class notificationController : Controller
    {
        // GET: /notification/

        public ActionResult Index(String id, String key = null, String nid = null, String noticeToken = null, String refId = null, String notificationId = null, String ntf = null, String listType = null, String y = null, String notificationKey = null, String msg = null, String x = null, String token = null, String noteid = null)
        {
            // The first non-null parameter wins, so an empty id stops the chain even when a later
            // one has a value; the check below then falls back to a fixed key.
            id = id ?? key ?? nid ?? noticeToken ?? refId ?? notificationId ?? ntf ?? listType ?? y ?? notificationKey ?? msg ?? x ?? token ?? noteid;
            if (null == id || 0 == id.Length)
                id = "foobar";

            Notification notice = SessionHelper.GetNotificationFromSession(id);
            notice.Layout = LayoutEnum.Public;

            if (ErrorCodeEnum.AccessDenied == notice.ErrorCode)
            {
                SessionHelper.ClearSession();
                return RedirectToAction("login", "account", new { targetPath = notice.SourceUrl });
            }

            if (!SystemVariables.IsSaaS)
            {
                // Outside SaaS mode the session is cleared for these two codes, yet the notice
                // already read is still rendered below.
                if (ErrorCodeEnum.ApiAccessFail == notice.ErrorCode || ErrorCodeEnum.InitFail == notice.ErrorCode)
                {
                    SessionHelper.ClearSession();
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
                // Any exception from ParseLinks is swallowed so the notification page still
                // renders.
                noticeModel.ParseLinks();
            }
            catch
            {
            }

            return View("~/Views/notification/Index.cshtml", noticeModel); // reached as "Notification" too: view folders are case-sensitive under Mono
        }
    }
}
