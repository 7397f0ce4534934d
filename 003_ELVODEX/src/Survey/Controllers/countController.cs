/*
 * Handles count documents keyed by DocNo. The actions cover a list redirect, full-page edit and
 * details, finalizing and definalizing through CountService, and two JSON endpoints for the page.
 * Page actions log failures, store a notification in session and redirect to the notification
 * controller. JSON actions return the notification object itself in place of the normal payload.
 * Finalize and Definalize redirect back to Details for the same document after the service call.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers {
    public class countController : Controller {
        public ActionResult Index() {
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.Count.ToString() });
        }

        /// <summary>
        /// Loads a count for editing. The title is built from model.Data.DocNo, so for a new count
        /// (id 0) it shows whatever DocNo LoadAll leaves on the data.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int id = 0) {

            Notification notice = null;
            CountEditModel model = null;

            try {
                model = new CountEditModel(RecordTypeEnum.Count);
                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Count) + " - " + model.Data.DocNo;
                    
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
        /// Saves the posted count and redirects to Details using the saved DocNo. A failure returns
        /// the notification partial instead.
        /// </summary>
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection) {
            Notification notice = null;
            CountEditModel model = null;

            try {
                model = new CountEditModel(RecordTypeEnum.Count);
                model.SaveData(formCollection);

            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                NotificationModel noticeModel = new NotificationModel { Notice = notice };
                return PartialView("~/Views/notification/Index.cshtml", noticeModel);
            } else {
                // Details is addressed by DocNo, so the DocNo on the saved data is passed as the
                // route id.
                return RedirectToAction("Details", "count", new { id = model.Data.DocNo });
            }          
        }

        [HttpGet]
        public ActionResult Details(int id) {
            Notification notice = null;
            // An id of 0 is rejected with the InvalidId message before any load.
            if (id == 0) {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            CountDisplayModel model = null;
            try {
                model = new CountDisplayModel(RecordTypeEnum.Count);
                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Count) + " - " + model.Data.DocNo;
                
                // A DocNo of 0 after LoadAll is treated as a deleted record, and throwing sends it
                // to the catch block and the notification redirect. For example, Details(57)
                // returning DocNo 0 produces RecordHasBeenDeleted formatted with the Count display
                // name and 57.
                if (model.Data.DocNo == 0) {
                    throw new Exception(string.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Count), id));
                }

                // Edit visibility is set from menu 106 only after the record is known to exist.
                Menu m = UIHelper.GetMenu(106);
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
        /// The parameter is named DocNo, so model binding needs a DocNo value in the request; an id
        /// route value does not bind to it. On success the user returns to Details for the same
        /// number.
        /// </summary>
        public ActionResult Finalize(int DocNo) {
            Notification notice = null;
            try {
                AppPageModel model =  new AppPageModel();
                CountService service = new CountService(model.AppSession);
                service.Finalize(DocNo);
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            } else {
                return RedirectToAction("details", "count", new { id = DocNo });
            }
        }

        /// <summary>
        /// Loads the Count first and passes the entity to Definalize, whereas Finalize passes only
        /// the document number.
        /// </summary>
        public ActionResult Definalize(int id) {
            Notification notice = null;
            try {
                AppPageModel model =  new AppPageModel();
                CountService service = new CountService(model.AppSession);
                Count count = service.Load(id);
                service.Definalize(count);
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            } else {
                return RedirectToAction("details", "count", new { id = id });
            }
        }

        /// <summary>
        /// Returns the boolean from HasOpenCount for the given count and location ids as JSON. On
        /// error the notification is returned instead, so the caller receives an object rather than
        /// true or false.
        /// </summary>
        public JsonResult CheckForOpenCountsInTheSameLocation(int cntid, int locationid) {
         
            Notification notice = null;
            bool hasCountOpen = false;
            try {
                AppPageModel model = new AppPageModel();

                hasCountOpen = new CountService(model.AppSession).HasOpenCount(cntid, locationid);
    
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null) {
                return Json(notice, JsonRequestBehavior.AllowGet);
            } else {
                return Json(hasCountOpen, JsonRequestBehavior.AllowGet);

            }
        }

        /// <summary>
        /// Changes a count's status in three steps: load the count, replace StatusRef with a
        /// reference that holds only the new status id, then save it.
        /// </summary>
        public JsonResult changeStutus(int docNo, int statusId) {

            FenneNix.SessionInfo session;
            FenneNix.Count count = null;
            FenneNix.CountService service;
            Notification notice = null;
            Boolean reloadItems = false;

            try {
                session = SessionHelper.GetSessionInfo();
                service = new CountService(session);
                count = service.Load(docNo);

                // The loaded entity is given the same session the service was built with before
                // Save runs.
                count.AppSession = session;

                count.StatusRef = new FenneNix.EntityRef {
                    Id = statusId
                };

                service.Save(count);
                // ReloadItems is read after Save, so the client receives whatever value Save left
                // on the entity, together with the count.
                reloadItems = count.ReloadItems;

            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                // Unlike the other actions, this notification is built with LayoutEnum.None
                // directly, because it goes back as JSON.
                notice = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }

            if (notice != null) {
                return Json(notice, JsonRequestBehavior.AllowGet);
            } else {
                return Json(new { count = count, reloadItems = reloadItems }, JsonRequestBehavior.AllowGet);
            }
        }
    }
}
