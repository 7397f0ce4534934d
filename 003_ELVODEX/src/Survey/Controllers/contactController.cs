/*
 * Handles contact records both as full pages and as child records embedded under a parent name
 * record. Edit and Details load a ContactEditModel or ContactDisplayModel and redirect to the
 * notification page when an error occurs. The child actions (ChildList, childEdit, g, s,
 * deleteRecord) return partial views or JSON and embed any error as a notification inside that
 * response. The nameId parameter carries the parent id into the list's ParentId or the model's
 * CustomerId. Every action catches exceptions, logs them through ApplicationLogger and converts
 * them with SessionHelper.GetNotification.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers {
    public class contactController : Controller {
        /// <summary>
        /// Contacts have no index page of their own; the request goes to the generic list action
        /// with the record type name as its id.
        /// </summary>
        public ActionResult Index() {
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.Contact.ToString() });
        }

        /// <summary>
        /// Renders the contact list for one parent. ParentId and LayoutType are set before
        /// LoadListParameters and LoadListData, so both calls run in the child-list context.
        /// </summary>
        public PartialViewResult ChildList(int nameId) {
            RecordTypeEnum recordType = RecordTypeEnum.Contact;
            INCList list = null;

            Notification notice = null;

            try {
                list = ListModelHelper.GetListModel(recordType);
                list.ParentId = nameId;
                list.LayoutType = LayoutTypeEnum.ChildList;
                list.LoadListParameters(false);
                list.LoadListData();
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                // Clearing Layout lets the notification render as a fragment inside the host page
                // instead of using the public layout.
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) {
                NotificationModel noticeModel = new NotificationModel {Notice = notice};
                return PartialView("~/Views/notification/Index.cshtml", noticeModel);
            }

            return PartialView("~/Views/Shared/_ChildList.cshtml", list);
        }

        /// <summary>
        /// Returns the editor fragment for a contact under a parent. CustomerId is set before
        /// LoadAll, and an id of 0 is passed to LoadAll unchanged.
        /// </summary>
        public PartialViewResult childEdit(int nameId, int id) {
            ContactEditModel model = null;
            Notification notice = null;
            try {              
                model = new ContactEditModel();
                model.CustomerId = nameId;
                model.LoadAll(id);
                model.PageTitle = Resources.MiscLabels.ContactEditor;
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) {
                NotificationModel noticeModel = new NotificationModel {Notice = notice};
                return PartialView("~/Views/notification/Index.cshtml", noticeModel);
            }

            return PartialView(model);
        }

        /// <summary>
        /// Shows the full-page editor. The title joins the record type's display name with
        /// model.Data.Name, so it depends on LoadAll having filled Data.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int id =0) {
            ContactEditModel model = null;
            RecordTypeEnum recordType = RecordTypeEnum.Contact;
            Notification notice = null;
            try {
                model = new ContactEditModel();
                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(recordType) + " - " + model.Data.Name;
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            return View(model);
        }

        /// <summary>
        /// Saves the posted contact and redirects to its Details page. On failure it returns the
        /// notification as a partial view, not as a redirect.
        /// </summary>
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection) {
            Notification notice = null;
            ContactEditModel model = null;

            try {
                model = new ContactEditModel();
                model.SaveData(formCollection);

            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                NotificationModel noticeModel = new NotificationModel { Notice = notice };
                return PartialView("~/Views/notification/Index.cshtml", noticeModel);
            } else {
                // model.Data is read after SaveData has run to get the id for the Details page.
                return RedirectToAction("Details", "contact", new { id = model.Data.Id });
            }    
        }

        [HttpGet]
        public ActionResult Details(int id) {
            Notification notice = null;

            // An id of 0 is rejected with the InvalidId message before anything is loaded.
            if (id == 0) {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
                       
            ContactDisplayModel model = null;
            try {
                model = new ContactDisplayModel(RecordTypeEnum.Contact);
                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Contact) + " - " + model.Data.Name;

                // SetShowEdit receives the menu entry looked up by id 123 together with false, and
                // it runs only after the record has loaded without error.
                Menu m = UIHelper.GetMenu(123);
                model.SetShowEdit(m, false);

            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            return View(model);
        }

        /// <summary>
        /// Returns the contact's data as JSON; an id of 0 goes to LoadData unchanged. On error a
        /// serialized notification is returned in its place, so callers must tell the two shapes
        /// apart.
        /// </summary>
        public JsonResult g(int nameId, int id = 0) {
            ContactEditModel model = null;
            Notification notice = null;
            try {
                model = new ContactEditModel();
                model.CustomerId = nameId;
                model.LoadData(id);
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) {
                return Json(notice, JsonRequestBehavior.AllowGet);
            } else {
                return Json(model.Data, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Saves a contact posted from a child form and always answers with a notification. On
        /// error it is the exception's notification; on success it carries RecordUpdated and a
        /// NewId holding the id returned by SaveData.
        /// </summary>
        [ValidateAntiForgeryToken]
        public JsonResult s(FormCollection formCollection) {
            Notification notice = null;
            int recordId = 0;

            try {
                int recordTypeId = Convert.ToInt32(formCollection["recordTypeId"]);
                // Convert.ToInt32 turns a missing CustomerRef.Id into 0 but throws on non-numeric
                // text, which ends in the error notification.
                int customerId = Convert.ToInt32(formCollection["CustomerRef.Id"]);
               
                ContactEditModel model = new ContactEditModel();
                model.CustomerId = customerId;
                recordId = model.SaveData(formCollection);
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice == null) {
                // The success message is produced through the same exception-to-notification
                // helper that handles errors, with RecordUpdated as its message.
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                notice.NewId = recordId;
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes by id through a service resolved for RecordTypeEnum.Contact and held as dynamic,
        /// so the Delete call is bound only at run time.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult deleteRecord(int nameId, int id) {
            Notification notice = null;
            AppPageModel model = null;
            try {
                model =  new AppPageModel(true, false);
                dynamic service = FenneNix.DataServiceHelper.GetService(RecordTypeEnum.Contact, model.AppSession);
                service.Delete(id);
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordDeleted), LayoutEnum.Public);
                // Only the success path sets Type to SaveResult; the catch blocks below leave Type
                // as GetNotification returned it.
                notice.Type = NotificationTypeEnum.SaveResult;
                notice.Layout = LayoutEnum.None;
            } catch (ParentComplexEntityException pce) {
                ApplicationLogger.Error(pce, pce.Message);
                notice = SessionHelper.GetNotification(pce, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

    }
}
