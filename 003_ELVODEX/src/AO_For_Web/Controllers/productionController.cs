/*
 * Builds a dashboard page in two steps. Index creates a dashboard model, encrypts the session's
 * tenant, login and AO identifiers into a key, and redirects to IndexC with it. IndexC builds and
 * loads a fresh model and renders the Index view. On an exception, either action stores a
 * notification in session and redirects to the Notification controller instead.
 */
using FenneNix;
using static FenneNix.Loggers;
using System;
using System.Web.Mvc;
using System.Web.UI;

namespace ELVODEX.Controllers
{
    public class productionController : Controller
    {       
        public ActionResult Index()
        {
            DashBoardModel dashboardmodel = null;
            Notification notif = null;
            string key = string.Empty;

            try
            {
                dashboardmodel = new DashBoardModel(5);
                key = CryptoHelper.EncryptData($"{dashboardmodel.AppSession.TenantId}-{dashboardmodel.AppSession.LoginId}-{dashboardmodel.AppSession.AOId}", "ENCRYPTION_KEY_PLACEHOLDER");

            }
            catch (Exception ex)
            {
                notif = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notif.Layout = LayoutEnum.None;
            }
            // notif is set only in the catch block, so this redirect happens only when building
            // the model or the key threw.
            if (notif != null)
            {
                return RedirectToAction("Index", "Notification", new { key = SessionHelper.SaveNotificationInSession(notif) });
            }
            return RedirectToAction("IndexC", new { key});
        }

        /// <summary>
        /// The 60-second client cache varies by every query parameter, so each distinct key from
        /// Index gets its own cached copy, although the action never reads the key.
        /// </summary>
        [OutputCache(Duration = 60, VaryByParam = "*", Location = OutputCacheLocation.Client)]
        public ActionResult IndexC(string key )
        {
            DashBoardModel dashboardmodel = null;
            Notification notif = null;
           

            try
            {
                
                dashboardmodel = new DashBoardModel(5);

                dashboardmodel.Load();
                
                
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notif = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notif.Layout = LayoutEnum.None;
            }
            if (notif != null)
            {
                return RedirectToAction("Index", "Notification", new { key = SessionHelper.SaveNotificationInSession(notif) });
            }
            return View("Index", dashboardmodel);
        }
    }
}
