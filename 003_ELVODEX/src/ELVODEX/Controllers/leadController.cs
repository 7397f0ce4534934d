/*
 * Serves lead records in an MVC app. Index hands off to a shared list action, and the Details and
 * Edit pages render the customer views from models typed as Lead. The POST, g, s and
 * ConvertToCustomer actions answer with JSON. Every action that does work catches any exception,
 * logs it and wraps it in a Notification. The page actions store it in session and redirect to the
 * notification page, while the JSON actions return it in the response body.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Pairs a sort position with an id string.
    /// </summary>
    public struct tabsOrder
    {
        public int order { get; set; }
        public string id { get; set; }
    }
    public class leadController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            // The list action receives the enum member's name ("Lead") as its id, so leads use the
            // generic list page.
            return RedirectToAction("fl", "lists", new { id = FenneNix.RecordTypeEnum.Lead.ToString()});
        }

        // GET: Details
        [HttpGet]
        public ActionResult Details(int id, bool isForCRMCeneter=false)
        {
            Notification notification = null;
            // An id of 0 is rejected before any service call, and the saved notification's session
            // key travels in the redirect as nId.
            if (id == 0)
            {
                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { nId = SessionHelper.SaveNotificationInSession(notification) });
            }

            CustomerBaseDisplayModel model = null;
            try
            {
                // IsLead is always called, but the redirect happens only when the record is not a
                // lead and the flag is false. For example, id 5 that is not a lead goes to
                // customer Details, unless isForCRMCeneter is true, in which case it loads with a
                // Lead model.
                if (!(new FenneNix.CustomerOrLeadService(SessionHelper.GetSessionInfo()).IsLead(id)) && !isForCRMCeneter) 
                {
                    return RedirectToAction("Details", "customer", new { id = id });
                }

                model = new CustomerBaseDisplayModel(RecordTypeEnum.Lead);
                model.IsForCRMCenter = isForCRMCeneter;
                model.LoadAll(id);
                model.PageTitle = ClassNames.Lead + " - " + model.Data.FullName;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The notification is built with the Public layout, then its Layout is overridden
                // to None.
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { nId = SessionHelper.SaveNotificationInSession(notification) });
            }

            // Leads reuse the customer view, and the RecordTypeEnum.Lead passed to the model
            // carries the difference.
            return View("~/Views/customer/Details.cshtml", model);
        }

        // GET: Edit
        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            Notification notification = null;
            CustomerBaseEditorModel model = null;

            try
            {
                // An id of 0 skips the lead check and goes straight to LoadAll(0), and any nonzero
                // id that is not a lead moves to the customer editor.
                if (id != 0 && !(new FenneNix.CustomerOrLeadService(SessionHelper.GetSessionInfo()).IsLead(id))) 
                {
                    return RedirectToAction("Edit", "customer", new { id = id });
                }

                model = new CustomerBaseEditorModel(RecordTypeEnum.Lead);
                model.LoadAll(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { nId = SessionHelper.SaveNotificationInSession(notification) });
            }

            return View("~/Views/customer/Edit.cshtml", model);
        }

        // POST: Edit
        [HttpPost]
        [ValidateAntiForgeryToken] 
        public ActionResult Edit(int id, FormCollection form)
        {
            Notification notification = null;
            try
            {
                CustomerBaseEditorModel model = new CustomerBaseEditorModel(RecordTypeEnum.Lead);
                // The id argument is replaced by the value SaveData returns, so the Details URL
                // sent back points at the saved record.
                id = model.SaveData(form);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            if (notification != null)
            {
                // On failure the notification is both kept in session and returned, so the client
                // receives either a notification object or, on success, a URL string.
                SessionHelper.SaveNotificationInSession(notification);
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(Url.Action("Details", new { id = id }), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the loaded record's Data as JSON, or a notification with no layout if loading
        /// throws.
        /// </summary>
        public JsonResult g(int id) 
        {
            CustomerBaseEditorModel model = null;
            Notification notification = null;
            try
            {
                model = new CustomerBaseEditorModel(RecordTypeEnum.Lead);
                model.LoadData(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }

        // save from inline editing
        [ValidateAntiForgeryToken]
        public JsonResult s(FormCollection formCollection)
        {
            Notification notification = null;
            int id = 0;

            try
            {
                CustomerBaseEditorModel model = new CustomerBaseEditorModel(RecordTypeEnum.Lead);
                id = model.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // This action always returns a notification. On success it is built from an exception
            // carrying the RecordUpdated message, and NewId is set to the id SaveData returned.
            if (notification == null)
            {
                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                notification.NewId = id;
            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ConvertToCustomer(int id)
        {
            Notification notification = null;
            try
            {
                new LeadService(SessionHelper.GetSessionInfo()).ConvertToCustomer(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            // On success the client gets the customer Details URL for the same id.
            return Json(Url.Action("Details", "customer", new { id = id }));
        }
    }
}
