/*
 * Serves the AJAX endpoints for bins under a location: an embedded child list, an edit form
 * partial, JSON load and save of one bin, and delete. Each action does its work inside a try
 * block. On any exception it logs the error, turns it into a Notification through SessionHelper,
 * and returns that notification in place of the normal result: as the notification partial for
 * HTML actions, or as JSON for data actions. nameId is the parent location id throughout: it
 * becomes the list's ParentId, the edit model's LocationId and the first argument to the service's
 * Delete.
 */
using FenneNix;

using ELVODEX.Resources;

using Microsoft.CSharp.RuntimeBinder;

using System;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Holds no fields, so every request builds its own models and services.
    /// </summary>
    public class binsController : Controller
    {
        #region ajax
        /// <summary>
        /// callable by /controller/ChildList/ - Web UI Only.
        /// </summary>
        /// <returns>point to a partial view with a NCListModel'RecordType'</returns>
        public PartialViewResult ChildList(Int32 nameId)
        {
            // Stays null when loading fails; the notice check below then picks the notification
            // partial, so a null list is never rendered.
            INCList modelList = null;
            var recordType = RecordTypeEnum.Bin;
            Notification notice = null;
            try
            {
                // The Bin list model is resolved first, and ParentId and LayoutType are set on it
                // before the two load calls run.
                modelList = ListModelHelper.GetListModel(recordType);
                modelList.ParentId = nameId;
                modelList.LayoutType = LayoutTypeEnum.Embedded;

                modelList.LoadListParameters(false);
                modelList.LoadListData();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                // The notice is marked with no layout because it is returned inside a partial
                // view, not a full page.
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            return PartialView("~/Views/Shared/_ChildList.cshtml", modelList);
        }

        /// <summary>
        /// Returns the bin edit form as a partial view named after this action; LocationId is taken
        /// from nameId before LoadAll(id) runs, and the page title is set only after loading
        /// succeeds.
        /// </summary>
        public PartialViewResult Edit(int nameId, int id)
        {
            BinEditModel Model = null;
            Notification notice = null;
            try
            {
                Model = new BinEditModel();
                Model.LocationId = nameId;
                Model.LoadAll(id);

                Model.PageTitle = Resources.MiscLabels.Bins;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            return base.PartialView(Model);
        }

        /// <summary>
        /// Returns only Model.Data as JSON; id defaults to 0 when the request omits it, and that
        /// value is passed to LoadData. Unlike Edit, it calls LoadData rather than LoadAll and sets
        /// no page title.
        /// </summary>
        public JsonResult g(int nameId, Int32 id = 0)
        {
            BinEditModel Model = null;
            Notification notice = null;
            try
            {
                Model = new BinEditModel();
                Model.LocationId = nameId;
                Model.LoadData(id);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);
            return base.Json(Model.Data, JsonRequestBehavior.AllowGet);
        }

        public JsonResult s(FormCollection formCollection)
        {
            Notification notice = null;
            int id = 0;
            try
            {
                var recordTypeId = Convert.ToInt32(formCollection["recordTypeId"]);
                // The parent location comes from the LocationRef.Id field; Convert.ToInt32 gives 0
                // for a missing field and throws a FormatException for non-numeric text, which the
                // catch turns into the error notice.
                var nameId = Convert.ToInt32(formCollection["LocationRef.Id"]);
                BinEditModel Model = new BinEditModel() { LocationId = nameId };
                id = Model.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
            }

            // A null notice means SaveData did not throw, so a success notice is built by passing
            // UIMsgs.RecordUpdated through GetNotification as an exception message, and NewId
            // carries the returned id, for example 57 after saving bin 57.
            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.RecordUpdated));
                notice.NewId = id;
            }

            return base.Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes bin id under location nameId through the generic data service for
        /// RecordTypeEnum.Bin, using the session of a fresh AppPageModel. Success and failure both
        /// return a no-layout notification; the success one has type SaveResult and the
        /// RecordDeleted text.
        /// </summary>
        public JsonResult deleteRecord(int nameId, int id)
        {
            Notification notice = null;
            AppPageModel m = null;

            try
            {
                m = new AppPageModel(true, false);

                var service = FenneNix.DataServiceHelper.GetService(RecordTypeEnum.Bin, m.AppSession);
                service.Delete(nameId, id);

                notice = SessionHelper.GetNotification(new Exception(UIMsgs.RecordDeleted));
                notice.Type = NotificationTypeEnum.SaveResult;
                notice.Layout = LayoutEnum.None;

            }
            catch (ParentComplexEntityException ex)
            {
                // ParentComplexEntityException is caught ahead of the general handler but handled
                // the same way.
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            return base.Json(notice, JsonRequestBehavior.AllowGet);
        }

        #endregion
    }
}
