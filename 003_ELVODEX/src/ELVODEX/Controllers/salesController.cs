/*
 * Shows the sales dashboard in two steps. Index encrypts the session's tenant, login and AO ids
 * into a key and redirects to IndexC with it, and IndexC loads the dashboard model and renders the
 * Index view. Either action sends an exception to the Notification controller under a session key.
 */
using System;
using System.Web;
using System.Web.Mvc;
using ELVODEX;
using FenneNix;
using static FenneNix.Loggers;
using Resources;
using System.Net.Mail;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace ELVODEX.Controllers
{
    public class salesController : Controller
    {
		public ActionResult Index()
		{
            DashBoardModel model = null;
            Notification notification = null;

            String encData = string.Empty;
            try
            {
                model = new DashBoardModel(MenuConst.SALES);
                // The plain text joins the ids with hyphens, so ids 5, 12 and 3 give "5-12-3"
                // before encryption.
                encData = CryptoHelper.EncryptData($"{model.AppSession.TenantId}-{model.AppSession.LoginId}-{model.AppSession.AOId}", "AES_KEY_PLACEHOLDER");
            }
            catch (Exception ex)
            {
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
            // A failure leaves encData empty, so IndexC is reached only when the key was built.
            if(notification != null)
            {
                return RedirectToAction("Index", "Notification", new { key = SessionHelper.SaveNotificationInSession(notification) });
            }
            return RedirectToAction("IndexC", new { key = encData });
		}

        /// <summary>
        /// The browser keeps each distinct key's page for 60 seconds, so a repeat visit in that
        /// window may skip Load.
        /// </summary>
        [OutputCache(Duration = 60, VaryByParam = "*", Location = System.Web.UI.OutputCacheLocation.Client)]
        public ActionResult IndexC(String key)
		{
            DashBoardModel model = null;
            Notification notification = null;
            try
            {
                model = new DashBoardModel(MenuConst.SALES);
                model.Load();
            }
			catch (Exception ex)
			{
				ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
			}
			if(notification != null)
			{
				return RedirectToAction("Index", "Notification", new { key = SessionHelper.SaveNotificationInSession(notification) });
			}
			return View("Index", model);
		}

	}
}
