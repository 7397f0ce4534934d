/*
 * An MVC controller for reorder analysis records. The page actions load or save a record through
 * ReorderAnalysisEditModel or ReorderAnalysisDetailsModel, and they refuse analyses that have no
 * FinishedDateTime yet. The JSON actions poll for running jobs, list record ids with their types,
 * create work or purchase orders from selected result items, and update item properties. Each
 * action catches exceptions, logs them and turns them into a Notification. Page actions save that
 * Notification in session and redirect to the notification page. Post-style actions return it as a
 * partial view, and JSON actions return it as the payload. IsAnyJobRunning shares the session key
 * "roa_thread_timetoexc" and TagsHelper.Watch, and resets both when no job is running.
 */
using FenneNix;
using static FenneNix.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{   
    public class reorderanalysisController : Controller
    {
        #region Index & Details Actions
        /// <summary>
        /// There is no page of its own here; it redirects to the shared "fl" list action with the
        /// ReorderAnalysis record type.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { recordType = RecordTypeEnum.ReorderAnalysis });
        }

        [HttpGet]
        public ActionResult Edit(int id, int rType = 0)
        {
            Notification n = null;
            ReorderAnalysisEditModel model = null;
            try
            {
                model = new ReorderAnalysisEditModel();
                model.LoadAll(id);
                // Only existing records are checked for completion, so a new record (id 0) skips
                // the check.
                if (id != 0)
                {
                    if (!model.Data.FinishedDateTime.HasValue)
                    {
                        n = SessionHelper.GetNotification(new Exception(global::Resources.UIMsgs.ProcessNotFinished), LayoutEnum.Public);

                        return RedirectToAction("Index", "notification", new { ntf = SessionHelper.SaveNotificationInSession(n) });
                    }
                }

                if (rType != 0)
                {
                    // Only the exact PurchaseOrder value selects purchasing; any other nonzero
                    // rType becomes WorkOrder. With rType 0, the loaded type is kept.
                    if (rType == (int)RecordTypeEnum.PurchaseOrder)
                    {
                        model.Data.RecordType = RecordTypeEnum.PurchaseOrder;
                    }
                    else
                    {
                        model.Data.RecordType = RecordTypeEnum.WorkOrder;
                    }
                }
                // The record name is appended only for saved records. The title then ends with the
                // Purchasing or Production label, so a new purchase analysis gets the
                // ReorderAnalysis display name followed by " Purchasing".
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ReorderAnalysis) + (model.Data.Id == 0 ? "" : " - " + model.Data.Name)
                    + " " + (model.Data.RecordType == RecordTypeEnum.PurchaseOrder ? global::Resources.MiscLabels.Purchasing : global::Resources.MiscLabels.Production);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // Before the shared exit below saves the notification, its layout is changed from
                // Public to None.
                n.Layout = LayoutEnum.None;
            }
            // This is the single exit for errors caught above. The notification is stored in
            // session and only its key is passed as ntf.
            if (n != null) { return RedirectToAction("Index", "notification", new { ntf = SessionHelper.SaveNotificationInSession(n) }); }
            return View(model);

        }

        [HttpPost]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification n = null;

            try
            {
                // If recordTypeId is not numeric, Convert.ToInt32 throws, and the catch turns that
                // into the notification partial.
                var recType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));
                var model = new ReorderAnalysisEditModel();
                // VendorOption is removed before SaveData, so that form field never reaches the
                // save.
                formCollection.Remove("VendorOption");
                model.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.None;
            }
            // Failures come back as a partial notification view instead of a redirect.
            if (n != null) { return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = n }); }

            // On success the user goes to Index, which redirects again to the shared list.
            return RedirectToAction("Index", "reorderanalysis", new { recordType = RecordTypeEnum.ReorderAnalysis });
        }

        [HttpGet]
        public ActionResult Details(int id, int roariType = 0)
        {
            Notification n = null;
            // Id 0 is rejected before anything is loaded. This happens outside the try, so the
            // notification is built directly.
            if (id == 0) { 
                n = SessionHelper.GetNotification(new Exception(global::Resources.UIMsgs.InvalidId), LayoutEnum.Public);     
                return RedirectToAction("Index", "notification", new { ntf = SessionHelper.SaveNotificationInSession(n)});
                
            }
            ReorderAnalysisDetailsModel model = null;
            try
            {
                model = new ReorderAnalysisDetailsModel();
                model.LoadAll(id);
                // An unfinished analysis cannot be viewed and is redirected like the other error
                // cases.
                if (!model.Data.FinishedDateTime.HasValue)
                {
                    n = SessionHelper.GetNotification(new Exception(global::Resources.UIMsgs.ProcessNotFinished), LayoutEnum.Public);

                    return RedirectToAction("Index", "notification", new { ntf = SessionHelper.SaveNotificationInSession(n) });
                }
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ReorderAnalysis) + " - " + model.Data.Id;
                // A roariType of 0 leaves ROARIType as the model set it.
                if (roariType != 0)
                {
                    model.ROARIType = DataServiceHelper.GetRecordType(roariType);
                }
                // An Id of 0 after loading is treated as a deleted record. The thrown exception
                // falls into the catch and becomes the notification.
                if (model.Data.Id == 0)
                {
                    throw new Exception(string.Format(global::Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ReorderAnalysis), id));
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.None;
            }
            if (n != null) { return RedirectToAction("Index", "notification", new { ntf = SessionHelper.SaveNotificationInSession(n) }); }
            return View(model);

        }

        public ActionResult Re_Run(int id)
        {
            Notification n = null;
            // For a nonzero id, the finished check calls Load outside the try, so exceptions from
            // that Load leave the action uncaught. With id 0, the check is skipped.
            if (id != 0)
            {
                var specs = new ReorderAnalysisService(SessionHelper.GetSessionInfo()).Load(id);

                if (!specs.FinishedDateTime.HasValue)
                {
                    n = SessionHelper.GetNotification(new Exception(global::Resources.UIMsgs.ProcessNotFinished), LayoutEnum.Public);

                    return RedirectToAction("Index", "notification", new { ntf = SessionHelper.SaveNotificationInSession(n) });
                }
            }
            try
            {
                var model = new ReorderAnalysisDetailsModel();
                // The details model performs the re-run. On success the user returns to Index.
                model.Re_Run(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                n.Layout = LayoutEnum.None;
            }
            if (n != null) { return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = n }); }

            return RedirectToAction("Index", "reorderanalysis");
        }


        /// <summary>
        /// The client gets either a bool or a Notification from this call. When the result is
        /// false, the stopwatch is stopped and the session key is cleared, which resets the timing
        /// for the next job.
        /// </summary>
        public JsonResult IsAnyJobRunning()
        {
            Notification n = null;            
            bool result = false;
            try
            {
                var model = new ReorderAnalysisDetailsModel();
                result = model.IsAnyJobRunning();
                
                if (!result)
                {
                    if (TagsHelper.Watch != null)
                    {
                        TagsHelper.Watch.Stop();
                    }
                    System.Web.HttpContext.Current.Session["roa_thread_timetoexc"] = null;
                }


            }
            catch (Exception ex)
            {
                // The same cleanup runs on failure, so a failed poll does not leave the watch
                // running or the session value set.
                if (TagsHelper.Watch != null)
                {
                    TagsHelper.Watch.Stop();
                }
                System.Web.HttpContext.Current.Session["roa_thread_timetoexc"] = null;
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (n != null) { return Json(n, JsonRequestBehavior.AllowGet); }

            return Json(result, JsonRequestBehavior.AllowGet);
        }


        public JsonResult GetListOfRecordTypeByNcid()
        {
            Notification n = null;
            List<object> result = null;
            try
            {
                result = new List<object>();
                // Each record becomes an anonymous object holding ReportID and the integer
                // ROAType. If List throws, result is left empty and the notification is returned
                // instead.
                new ReorderAnalysisService(SessionHelper.GetSessionInfo()).List().ForEach(t => result.Add(new { ReportID = t.Id, ROAType = (int)t.RecordType }));              
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (n != null) { return Json(n, JsonRequestBehavior.AllowGet); }
            // The list is first serialized with ToJSONAuto, and that output is then wrapped by
            // Json.
            return Json(result.ToJSONAuto(), JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region Modal Form Actions
        /// <summary>
        /// This returns true only if at least one order was created. A record type other than
        /// WorkOrder or PurchaseOrder matches no case, so count stays 0 and the result is false.
        /// </summary>
        public JsonResult CreateOrders(List<int> list, int id, int rType, bool useSuggestedQty, bool addToExistingDoc, int? locId)
        {
            Notification n = null;
            string ntfID = string.Empty;
            int count = 0;
            try {
                var reorder = new ReorderAnalysisResultItemService(SessionHelper.GetSessionInfo());
                var recordType = DataServiceHelper.GetRecordType(rType);
                switch (recordType)
                {
                    case RecordTypeEnum.WorkOrder: count = reorder.ProcessWorkOrders(id, list.ToArray(), useSuggestedQty, addToExistingDoc).Count; break;
                    // locId is passed only when creating purchase orders; the work-order path
                    // ignores it.
                    case RecordTypeEnum.PurchaseOrder: count = reorder.ProcessPurchaseOrders(id, list.ToArray(), useSuggestedQty, addToExistingDoc, locId).Count; break;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // On error the client receives both the notification and its session key, so it
                // can open the notification page.
                ntfID = SessionHelper.SaveNotificationInSession(n);
            }
            if (n != null) { return Json(new { n, ntfID }, JsonRequestBehavior.AllowGet); }
            return Json(count > 0, JsonRequestBehavior.AllowGet);
        }

        public JsonResult UpdateProperties(List<int> list, int id, List<int> properties)
        {
            Notification n = null;           
            try
            {
                var reordRO = new ReorderAnalysisResultItemService(SessionHelper.GetSessionInfo());
                var enums = EnumHelper<ROPItemPropertiesEnum>.GetValues().ToList();
                var pEnum = new List<ROPItemPropertiesEnum>();
                // Each incoming int is kept only if it equals a defined ROPItemPropertiesEnum
                // value; other ints are dropped without an error. Duplicates are kept, so [3, 3]
                // adds the same property twice if 3 is defined.
                foreach (var item in properties)
                {
                    if (enums.Where(p => (int)p == item).ToList().Count > 0)
                    {
                        var property = enums.Where(p => (int)p == item).FirstOrDefault();
                        pEnum.Add(property);
                    }
                }
                reordRO.UpdateItemProperties(id, list.ToArray(), pEnum.ToArray());
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (n != null) { return Json(n, JsonRequestBehavior.AllowGet); }
            // If no exception occurs, true is returned, even when every property was dropped.
            return Json(true, JsonRequestBehavior.AllowGet);
        }

        #endregion
    }
}
