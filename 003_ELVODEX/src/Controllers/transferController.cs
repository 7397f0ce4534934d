using FenneNix;
using System;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    /// <summary>The transfer pages the transfer list links (AppListModel: transfer/Edit, transfer/Details), as adjustmentController's.</summary>
    public class transferController : Controller
    {
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { recordType = RecordTypeEnum.Transfer.ToString() });
        }

        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            Notification notice = null;
            TransferEditModel model = null;

            try
            {
                model = new TransferEditModel();
                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Transfer) + " - " + model.Data.DocNo;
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
            TransferEditModel model = null;

            try
            {
                model = new TransferEditModel();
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

            return RedirectToAction("Details", "transfer", new { id = model.Data.DocNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notice = null;

            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { notificationKey = SessionHelper.SaveNotificationInSession(notice) });
            }

            TransferDisplayModel model = null;

            try
            {
                model = new TransferDisplayModel();
                model.LoadAll(id);
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Transfer) + " - " + model.Data.DocNo;

                if (model.Data.DocNo == 0)
                {
                    new RecordHistoryService(model.AppSession).Delete(RecordTypeEnum.Transfer, id);
                    throw new Exception(string.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Transfer), id));
                }

                model.SetShowEdit(UIHelper.GetMenu(MenuConst.TRANSFER_EDIT), false);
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
