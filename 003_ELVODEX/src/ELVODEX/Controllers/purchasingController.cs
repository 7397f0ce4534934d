/*
 * Opens the purchasing dashboard in two steps. Index builds a DashBoardModel(4) for its session
 * ids, encrypts them into a key and redirects to IndexC with that key. IndexC builds and loads the
 * dashboard and renders the Index view. In both actions a failure becomes a session-stored notice
 * shown by the notification controller.
 */
#region

using System;
using System.Web.Mvc;
using System.Web.UI;
using FenneNix;
using static FenneNix.Loggers;

#endregion

namespace ELVODEX.Controllers
{
    public class purchasingController : Controller
    {
        public ActionResult Index()
        {
            DashBoardModel model = null;
            Notification notice = null;
            var key = string.Empty;
            try
            {
                model = new DashBoardModel(4);
                // The key joins tenant, login and AO ids with hyphens before encryption, so each
                // user gets a different IndexC URL.
                key = CryptoHelper.EncryptData(string.Format("{0}-{1}-{2}", model.AppSession.TenantId, model.AppSession.LoginId, model.AppSession.AOId), "poo");
            }
            catch (Exception ex)
            {
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) return RedirectToAction("Index", "Notification", new {key = SessionHelper.SaveNotificationInSession(notice)});
            return RedirectToAction("IndexC", new { key });
        }

        /// <summary>
        /// Output is cached on the client for 60 seconds and varies by every parameter, so each
        /// distinct key gets its own cache entry.
        /// </summary>
        [OutputCache(Duration = 60, VaryByParam = "*", Location = OutputCacheLocation.Client)]
        public ActionResult IndexC(string key)
        {
            DashBoardModel model = null;
            Notification notice = null;
            try
            {
                model = new DashBoardModel(4);
                model.Load();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) return RedirectToAction("Index", "Notification", new { key = SessionHelper.SaveNotificationInSession(notice) });

            return View("Index", model);
        }
    }
}
