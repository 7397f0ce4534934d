/*
 * Handles lot-or-serial records: a redirect to the generic list, editor load and save, a detail
 * page, a child-list partial filtered by a parent id, and two JSON endpoints. One endpoint returns
 * a record by id and the other the next sequence number for an item. Every action logs an
 * exception and converts it into a notification. Full-page GET actions store that notification in
 * session and redirect to the notification controller. The POST Edit action and the partial and
 * JSON actions return the notice directly, usually after setting its Layout to None.
 */
namespace ELVODEX.Controllers
{
   
    using FenneNix;
    using System;
    using System.Web.Mvc;
    using Resources;
    using static FenneNix.Loggers;
   

    public class lotorserialController : Controller
    {
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { recType = (Convert.ToInt32(RecordTypeEnum.LotOrSerial)).ToString() });
        }

        [HttpGet]
        public ActionResult Edit(Int32 id = 0)
        {
            LotOrSerialEditModel model = null;
            Notification notice = null;

            try
            {
                model = new LotOrSerialEditModel();
                model.LoadAll(id);

                // The title joins the enum's display value with the loaded lot or serial number,
                // so a null Data after LoadAll fails here and is caught below.
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.LotOrSerial) + " - " + 
                    model.Data.LotOrSerialNo;
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // This Layout is saved with the notice, but notificationController.Index sets
                // Layout back to Public when it reads the notice, so this value does not survive
                // the redirect.
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });

            return View(model);
        }


        [HttpPost]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification notice = null;
            LotOrSerialEditModel model = null;
            try
            {
                model = new LotOrSerialEditModel();
                // SaveData's return value is ignored, so the redirect below depends on the save
                // having filled model.Data.Id.
                model.SaveData(formCollection);
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });

            // model cannot be null here: notice is null only when the try block finished, and that
            // block assigns model first.
            return RedirectToAction("Details", "lotorserial", new { id = model.Data.Id });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notice = null;
            // Zero is rejected up front and sent to the notification page with an invalid-id
            // message.
            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            LotOrSerialDisplayModel model = null;
            try
            {
                model = new LotOrSerialDisplayModel(RecordTypeEnum.LotOrSerial);
                model.LoadAll(id);
                model.PageTitle = FenneNix.Resources.ClassNames.LotOrSerial  + " - " + model.Data.LotOrSerialNo;
                Menu menu = UIHelper.GetMenu(MenuList.MenuOrderEnum.LOTSERDEF);
                // Edit visibility comes from the LOTSERDEF menu entry, with false passed as the
                // second argument.
                model.SetShowEdit(menu, false);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });

            return View(model);
        }

        /// <summary>
        /// nameId is the parent record's id; only lot-or-serial rows under that parent are listed.
        /// </summary>
        public PartialViewResult ChildList(int nameId)
        {
            INCList iListPublic= null;
            RecordTypeEnum rt = RecordTypeEnum.LotOrSerial;
            Notification notice = null;

            try
            {
                iListPublic = ListModelHelper.GetListModel(rt);
                // ParentId and LayoutType are set before LoadListParameters and LoadListData, so
                // both load calls see the parent filter and the child-list layout.
                iListPublic.ParentId = (nameId);
                iListPublic.LayoutType = LayoutTypeEnum.ChildList ; //Do not include RecordType column for child lists
                iListPublic.LoadListParameters(false);
                iListPublic.LoadListData();
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });

            return PartialView("~/Views/Shared/_ChildList.cshtml", iListPublic);
        }

        public JsonResult g(Int32 id = 0)
        {
            LotOrSerial s = null;
            Notification notice = null;

            try
            {
                // AppPageModel is built only to obtain its AppSession for the service; the result
                // itself is not used further.
                AppPageModel appModel = new AppPageModel(true, false);
                LotOrSerialService service = new LotOrSerialService(appModel.AppSession);

                // The default id 0 is passed to Load unchanged, so what comes back for zero
                // depends on the service.
                s = service.Load(id);
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            // Both branches answer with JSON under AllowGet, so the caller must tell a notice from
            // a record by the shape of the payload.
            if (notice != null)
                return Json(notice, JsonRequestBehavior.AllowGet);
            else
                return Json(s, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetNext(Int32 itemid)
        {
            Notification notice = null;
            string lotserno = string.Empty;
            try
            {
                // The service gets its session info directly from SessionHelper, not through an
                // AppPageModel as g does.
                lotserno = new LotOrSerialService(SessionHelper.GetSessionInfo()).GetNextSeqNo(itemid);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
                return Json(notice, JsonRequestBehavior.AllowGet);
            else
                return Json(lotserno, JsonRequestBehavior.AllowGet);
        }
    }
}
