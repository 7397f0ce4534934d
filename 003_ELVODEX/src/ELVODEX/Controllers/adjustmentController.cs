/*
 * Handles adjustment records: the index sends users to the shared list, the GET edit shows a
 * loaded adjustment, the POST edit saves a form and moves on to its details page, and details
 * displays one adjustment. Errors on the full-page actions are stored in the session, then shown
 * by redirecting to the notification page with the returned key. The POST edit instead returns the
 * notification partial directly.
 */
using FenneNix;
using System;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class adjustmentController : Controller
    {
        public ActionResult Index()
        {
            // Passes the enum name as a string, so the list route receives the text of the record
            // type rather than its number.
            return RedirectToAction("fl", "lists", new { recordType = RecordTypeEnum.Adjustment.ToString() });
        }

        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            Notification notice = null;
            AdjustmentBaseEditModel model = null;

            try
            {
                model = new AdjustmentBaseEditModel(RecordTypeEnum.Adjustment);

                model.LoadAll(id);
                // The title joins the adjustment's display name and the loaded document number;
                // for example, a DocNo of 42 gives the display name followed by " - 42".
                model.PageTitle = model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Adjustment) + " - " + model.Data.DocNo;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { notificationKey = SessionHelper.SaveNotificationInSession(notice) });
            }

            return View(model);
        }

        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification notice = null;
            AdjustmentBaseEditModel model = null;

            try
            {
                model = new AdjustmentBaseEditModel(RecordTypeEnum.Adjustment);
                model.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            // The saved DocNo is passed as the id for Details, which loads the adjustment with it.
            return RedirectToAction("Details", "adjustment", new { id = model.Data.DocNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notice = null;

            // An id of 0 is refused before any loading, using the invalid id message.
            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { notificationKey = SessionHelper.SaveNotificationInSession(notice) });
            }

            AdjustmentBaseDisplayModel model = null;

            try
            {
                model = new AdjustmentBaseDisplayModel(RecordTypeEnum.Adjustment);

                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Adjustment) + " - " + model.Data.DocNo;

                // A DocNo of 0 after loading is treated as a removed record: the history entry for
                // this id is deleted, and the thrown exception becomes the notice shown by the
                // redirect below.
                if (model.Data.DocNo == 0)
                {
                    new RecordHistoryService(model.AppSession).Delete(RecordTypeEnum.Adjustment, id);
                    throw new Exception(string.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Adjustment), id));
                }

                var menu = UIHelper.GetMenu(103);
                model.SetShowEdit(menu, false);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { notificationKey = SessionHelper.SaveNotificationInSession(notice) });
            }

            return View(model);
        }
    }
}
