/*
 * Serves the items of a count document as child records. It provides a filtered list partial, an
 * editor partial, JSON load and save endpoints, and a lookup of whether an item tracks lots or
 * serial numbers. The parent count's DocNo arrives as nameId, or as the DocNo form field, and is
 * set as the model's ParentId. Errors are logged and returned as layout-free notifications, either
 * as partial views or as JSON depending on the action.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers {
    public class countitemController : Controller {

        /// <summary>
        /// Lists the items of one count. Parent id and layout type are set before the parameter and
        /// data loads, so both run in the child-list context.
        /// </summary>
        public PartialViewResult ChildList(int nameId) {
            RecordTypeEnum recordType = RecordTypeEnum.CountItem;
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
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) {
                NotificationModel noticeModel = new NotificationModel { Notice = notice };
                return PartialView("~/Views/notification/Index.cshtml", noticeModel);
            }

            return PartialView("~/Views/Shared/_ChildList.cshtml", list);
        }


        public PartialViewResult Edit(int nameId, int id) {
            CountItemEditModel model = null;
            Notification notice = null;
            try {              
                model = new CountItemEditModel();
                model.ParentId = nameId;
                model.LoadAll(id);
                // A new item (id 0) gets the parent DocNo copied onto its data after LoadAll, so
                // the editor starts with its count filled in.
                if (id == 0) {
                    model.Data.DocNo = nameId;
                }
                model.PageTitle = Resources.MiscLabels.CountItems;
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) {
                NotificationModel noticeModel = new NotificationModel { Notice = notice };
                return PartialView("~/Views/notification/Index.cshtml", noticeModel);
            }

            return PartialView(model);
        }

        public JsonResult g(int nameId, int id = 0) {
            CountItemEditModel model = null;
            Notification notice = null;
            try {
                model = new CountItemEditModel();
                model.ParentId = nameId;
                model.LoadData(id);
                // As in Edit, a new item carries the parent DocNo in the returned JSON; an
                // existing item keeps the DocNo it was loaded with.
                if (id == 0) {
                    model.Data.DocNo = nameId;
                }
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
        /// Saves an item posted from the editor. A successful save answers with a RecordUpdated
        /// notification whose NewId is the id returned by SaveData; a failure answers with the
        /// exception's notification.
        /// </summary>
        public JsonResult s(FormCollection formCollection) {
            Notification notice = null;
            int recordId = 0;

            try {
                // The DocNo form field identifies the parent count. Convert.ToInt32 maps a missing
                // field to 0 and throws on non-numeric text.
                int ReceivementDocNo = Convert.ToInt32(formCollection["DocNo"]);

                CountItemEditModel model = new CountItemEditModel();
                model.ParentId = ReceivementDocNo;
                recordId = model.SaveData(formCollection);
            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice == null) {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                notice.NewId = recordId;
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the ItemHasQuantity record by id and returns its TrackLotOrSerial flag wrapped as
        /// an object with that one property. On error a layout-free notification is returned
        /// instead.
        /// </summary>
        public JsonResult CheckIfHaveLotOrSerialNumber(int id) {
            Notification notice = null;
            bool result = false;
            try {
                AppPageModel model = new AppPageModel(true, false);

                ItemHasQuantity item = new ItemHasQuantityService(model.AppSession).Load(id);
                result = item.TrackLotOrSerial;

            } catch (Exception exc) {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) {
                return Json(notice, JsonRequestBehavior.AllowGet);
            } else {
                return Json( new {TrackLotOrSerial = result} , JsonRequestBehavior.AllowGet);
            }
        }
    }
}
