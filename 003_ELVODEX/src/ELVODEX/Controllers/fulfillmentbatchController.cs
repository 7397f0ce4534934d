/*
 * Serves the fulfillment batch screens. The Edit and Details pages load a batch model and refuse
 * to open a batch that is still running. A set of JSON endpoints return rendered HTML fragments of
 * sales-order lines and fill lines, mark orders as filled, toggle exclusion, check fill quantities
 * against inventory and poll for running jobs. Most actions share one error pattern: catch the
 * exception, log it, and turn it into a Notification. Page actions store that Notification in the
 * session and redirect to the notification controller with its key, while JSON actions serialize
 * the Notification itself as the response body.
 */
using FenneNix;
using ELVODEX.Resources;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public partial class fulfillmentbatchController : RenderToStringController
    {
        /// <summary>
        /// Sends the user to the shared list action ("fl" on the lists controller), with the
        /// FulfillmentBatch record type as the route id.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new
            {
                id = RecordTypeEnum.FulfillmentBatch
            });
        }

        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            // Both locals start null; a non-null noty after the try blocks is what selects the
            // error redirect over the view.
            FulfillmentBatchEditModel model = null;
            Notification noty = null;

            // The inner catch handles every Exception, so this outer catch runs only if code
            // inside the inner catch itself throws. In that case the reported message is
            // InvalidRecordType, not the original error.
            try
            {
                try
                {

                    model = new FulfillmentBatchEditModel();
                    model.LoadAll(id);
                    // The title is the record type's display name, with " - Id" appended only for
                    // a saved record. For example, Id 42 gives "<name> - 42", while a new record
                    // (Id 0) gives just the name.
                    model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.FulfillmentBatch)
                                  + (model.Data.Id == 0 ? "" : " - " + model.Data.Id);

                    // A new record (id 0) skips the check. An existing batch whose IsRunning flag
                    // is set is not opened for editing; the user is redirected to a
                    // ProcessNotFinished notification instead.
                    if (id != 0 && model.Data.IsRunning)
                    {
                        noty = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.ProcessNotFinished), LayoutEnum.Public);
                        return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(noty) });
                    }
                }
                catch (Exception ex)
                {
                    FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                    noty = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    // The notification is built with the Public layout and then switched to None
                    // before it is saved in the session.
                    noty.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(new Exception(FenneNix.Resources.ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                noty.Layout = LayoutEnum.None;
            }
            if (noty != null)
            {
                return RedirectToAction("Index", "Notification", new { id = SessionHelper.SaveNotificationInSession(noty) });
            }
            return View(model);
        }

        [HttpPost]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification noty = null;
            try
            {
                // Convert.ToInt32 returns 0 when the recordTypeId field is absent. Non-numeric
                // text throws a FormatException, which the catch below reports.
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));

                FulfillmentBatchEditModel model;
                model = new FulfillmentBatchEditModel();
                // SaveData receives the raw form collection and does the whole save. Any exception
                // it raises becomes the notification below.
                model.SaveData(formCollection);

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                noty.Layout = LayoutEnum.None;
            }
            if (noty != null)
            {
                // On failure the notification view is rendered as a partial in the response body
                // rather than reached by redirect, so the posting page receives the error markup
                // directly.
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = noty });
            }
            // Index takes no parameters, so this id route value does not change where the user
            // lands. Index redirects on to the FulfillmentBatch list.
            return RedirectToAction("Index", "fulfillmentbatch", new { id = RecordTypeEnum.FulfillmentSalesOrder });
        }

        public ActionResult Details(int id)
        {
            Notification noty = null;
            // Id 0 is rejected before any loading. This early return sits outside the try, unlike
            // the rest of the action.
            if (id == 0)
            {
                noty = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId),LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(noty) });

            }

            FulfillmentBatchDetailModel model = null;
            try
            {
                model = new FulfillmentBatchDetailModel(RecordTypeEnum.FulfillmentBatch);
                model.LoadAll(id);
                if (id != 0 && model.Data.IsRunning)
                {
                    noty = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.ProcessNotFinished), LayoutEnum.Public);
                    return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(noty) });
                }
                // Unlike Edit, this title comes from the ClassNames resource and always appends
                // the Id.
                model.PageTitle = FenneNix.Resources.ClassNames.FulfillmentBatch + " - " + model.Data.Id;
                UIHelper.GetMenu(222);

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (noty != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(noty) });
            }
            else
            {
                return View(model);
            }
        }

        /// <summary>
        /// Returns the batch's rendered fragments for one id. The anonymous object from
        /// PrepareModelToHTMLConfig is serialized to a JSON string, so htmlres reaches the client
        /// as JSON text nested inside the JSON response. jsonmodel carries the fill-line list
        /// serialized separately.
        /// </summary>
        public JsonResult getHtml(int id)
        {
            Notification noty = null;
            FulfillmentBatchDetailModel model = null;

            string htmlstring = string.Empty;
            string jsonString = string.Empty;
            object result;
            try
            {
                model = new FulfillmentBatchDetailModel(RecordTypeEnum.FulfillmentBatch);
                result = PrepareModelToHTMLConfig(model,id, out jsonString);
                htmlstring = JsonHelper.ToJSONAuto(result);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                // The error response has a different shape (a serialized Notification instead of
                // htmlres/jsonmodel); the caller has to tell the two apart by their fields.
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { htmlres = htmlstring, jsonmodel = jsonString }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Same response shape as getHtml, but htmlres holds only the fill-line fragment (ffline).
        /// </summary>
        public JsonResult getFulfillmentFillSOLineHtml(int id)
        {
            Notification noty = null;
            FulfillmentBatchDetailModel model = null;

            string htmlstring = string.Empty;
            string jsonString = string.Empty;
            object result;
            try
            {
                model = new FulfillmentBatchDetailModel(RecordTypeEnum.FulfillmentBatch);
                // FulfillmentFilSOLineHTML passes id to BuildNCListModel in a different argument
                // position than PrepareModelToHTMLConfig does.
                result = FulfillmentFilSOLineHTML(model, id, out jsonString);
                htmlstring = JsonHelper.ToJSONAuto(result);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { htmlres = htmlstring, jsonmodel = jsonString }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Marks one fulfillment sales order as filled, reloads it to read its result fields, then
        /// looks up an active ShipDoc form template id for the client to use.
        /// </summary>
        public JsonResult markedAsFilled(int fsoid)
        {
            Notification noty = null;
            string htmlstring = string.Empty;
            var responseResult = new FulfillmentSalesOrder();
            int formTemplateid = 0;
            try
            {
                FulfillmentSalesOrderService fulfillmentSalesOrderService = new FulfillmentSalesOrderService(SessionHelper.GetSessionInfo());

                FulfillmentBatchDetailModel ffmodel = new FulfillmentBatchDetailModel(RecordTypeEnum.FulfillmentBatch);
                // Marking happens first. If a later step throws, the order stays marked but the
                // client receives a notification instead of the result fields.
                ffmodel.MarkedAsFilled(fsoid);

                responseResult = fulfillmentSalesOrderService.Load(fsoid);

                FormTemplateService formtemplateSrvc = new FormTemplateService(SessionHelper.GetSessionInfo());
                // Both filters are hidden. Together they select templates with IsActive = 1 and
                // RecordType equal to the numeric ShipDoc value.
                List<FilterField> filters = new List<FilterField>();
                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "IsActive",
                    FilterValueArray = "1",
                    FieldType = DataTypeEnum.ncYesNo
                });
                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "RecordType",
                    FilterValueArray = ((int)RecordTypeEnum.ShipDoc).ToString()
                });
                // FirstOrDefault returns null when no template matches, so reading .Id then throws
                // a NullReferenceException. The catch below turns that into the error response.
                formTemplateid = formtemplateSrvc.List(filters, null, "").FirstOrDefault().Id;

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // The response maps BatchResultRef to "role" and ShipDocNo to "batchresultid". It
                // reports the SalesShipDoc record type, while the template lookup filtered on
                // ShipDoc.
                return Json(new { role = responseResult.BatchResultRef, batchresultid = responseResult.ShipDocNo, formtemplateid = formTemplateid, recordType = (int)FenneNix.RecordTypeEnum.SalesShipDoc }, JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        public JsonResult fillAll(List<int> list)
        {
            Notification noty = null;
            string data = string.Empty;
            try
            {
                // A null list throws at Count and is reported as a notification. An empty list
                // does nothing and returns the empty-string success result.
                if (list.Count > 0)
                {
                    var sess = SessionHelper.GetSessionInfo();
                    FulfillmentSalesOrderService service = new FulfillmentSalesOrderService(sess);
                    // Only the first id is used, to find its BatchShipId. Every order in that
                    // batch is then filled, including orders not in the list. For example, list
                    // [5, 9] loads order 5; if its BatchShipId is 3, each order listed with
                    // BatchShipId 3 gets one Fill call.
                    int firstsoid = list.First();
                    FulfillmentSalesOrder singleFulfillmentSO = service.Load(firstsoid);
                    List<FilterField> ffFilterlist = new List<FilterField>();
                    ffFilterlist.Add(new FilterField()
                    {
                        IsHidden = true,
                        PropertyName = "BatchShipId",
                        FilterValueArray = singleFulfillmentSO.BatchShipId.ToString()
                    });
                    // The orders are filled one at a time. If one Fill throws, the loop stops;
                    // orders already filled stay filled, and the rest are skipped.
                    service.List(ffFilterlist, null, "").ForEach(f => { service.Fill(f.Id); } );
                }
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // On success the body is always the empty string, because data is never
                // reassigned.
                return Json(data, JsonRequestBehavior.AllowGet);
            }
        }



        #region private
        /// <summary>
        /// Builds only the fill-line list model for id, stores it on the model, and returns its
        /// JSON through the out parameter. The list is then rendered with the shared _listColumns
        /// partial and returned under the key ffline.
        /// </summary>
        private object FulfillmentFilSOLineHTML(FulfillmentBatchDetailModel model, int id, out string ffjsonmodel)
        {
            model.fulfillmentFillSOLineModel = model.BuildNCListModel(new FulfillmentFillSOLine().GetType(), 0, 0, id);
            ffjsonmodel = JsonHelper.ToJSONAuto(model.fulfillmentFillSOLineModel.List);
            FulfillmentSODetailsModel fulfilmentSOModel = new FulfillmentSODetailsModel(id);
            model.fulfillmentFillSOLineModel.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model.fulfillmentFillSOLineModel);
            return new
            {
                ffline = model.fulfillmentFillSOLineModel.HTML,
            };
        }

        /// <summary>
        /// Builds both the sales-order-line and fill-line list models for id. The fill-line list is
        /// serialized for the out parameter, and three partials are rendered: two shared column
        /// lists and the order details.
        /// </summary>
        private object PrepareModelToHTMLConfig(FulfillmentBatchDetailModel model,int id, out string ffjsonmodel)
        {
            model.fulfillmentSOLineModel = model.BuildNCListModel(new FulfillmentSOLine().GetType(),0, id);
            model.fulfillmentFillSOLineModel = model.BuildNCListModel(new FulfillmentFillSOLine().GetType(), 0, id);
            ffjsonmodel = JsonHelper.ToJSONAuto(model.fulfillmentFillSOLineModel.List);
            // The sales-order details model uses the same id, and its partial becomes the
            // sodetails entry of the result.
            FulfillmentSODetailsModel fulfilmentSOModel = new FulfillmentSODetailsModel(id);
            model.fulfillmentSOLineModel.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model.fulfillmentSOLineModel);
            model.fulfillmentFillSOLineModel.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model.fulfillmentFillSOLineModel);
            return new
            {
                soline = model.fulfillmentSOLineModel.HTML,
                ffline = model.fulfillmentFillSOLineModel.HTML,
                sodetails = RenderPartialViewToString("~/Views/fulfillmentbatch/_FulfillmentSODetails.cshtml", fulfilmentSOModel)
            };
        }
        #endregion

        /// <summary>
        /// The isexcluded argument is the row's current state, and the model receives its negation,
        /// so each call toggles it. For example, isexcluded = true passes false to SetIsExcluded.
        /// The returned data, built with the caller's paging, is rendered as card-list HTML.
        /// </summary>
        public JsonResult changeexcludedstatus(int ncid, int parentId, bool isexcluded, Paging paging)
        {
            Notification noty = null;
            string result = string.Empty;
            try
            {
                FulfillmentBatchDetailModel model = new FulfillmentBatchDetailModel(RecordTypeEnum.FulfillmentBatchFulfillmentSalesOrder);
                dynamic modeldata = model.SetIsExcluded(ncid, !isexcluded, parentId, paging);
                result = RenderPartialViewToString("~/Views/Shared/_cardListData.cshtml", modeldata);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { htmlres = result }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Checks a proposed fill quantity for one line against inventory. The client's fill lines
        /// come in as JSON and go back as JSON in updatedffline, in whatever state they are after
        /// the check, together with the warning id and the allocated amount.
        /// </summary>
        public JsonResult checkqtyInventory(int ncid, string qty, string filllinesjson, int parentId)
        {
            Notification noty = null;
            bool ifContinue = false;
            List<FulfillmentFillSOLine> ffline = null;
            int wrnid = 0;
            decimal allocated = Convert.ToDecimal(0.00);
            try
            {
                decimal quantityallocated = 0.0M;
                // decimal.TryParse uses the current culture, so whether "1.5" or "1,5" parses
                // depends on the server's culture. Text that fails to parse is reported with the
                // InvalidValue message containing the raw input.
                if (!decimal.TryParse(qty, out quantityallocated))
                {
                    throw new Exception(string.Format(FenneNix.Resources.ValidationErrors.InvalidValue, qty));
                }
                FulfillmentBatchDetailModel model = new FulfillmentBatchDetailModel(RecordTypeEnum.FulfillmentBatch);
                ffline = JsonHelper.ToObjectAuto<List<FulfillmentFillSOLine>>(filllinesjson);
                // The result is returned through two out parameters: wrnid receives the warning id
                // and allocated receives the allocated quantity. Both keep their initial 0 until
                // this call sets them.
                ifContinue = model.CheckQtyForInventory(ncid, quantityallocated, ffline, parentId, out wrnid, out allocated);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new
                {
                    okay = ifContinue,
                    updatedffline = JsonHelper.ToJSONAuto(ffline),
                    warningId = wrnid,
                    allocatedQuantity = allocated
                }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// The response is true when the loaded order's BatchResultRef is null, and false when a
        /// result reference exists.
        /// </summary>
        public JsonResult CheckIfHaveShipDoc(int id)
        {
            Notification noty = null;
            FulfillmentSalesOrder fulfillmentSO = null;
            try
            {
                FulfillmentSalesOrderService service = new FulfillmentSalesOrderService(SessionHelper.GetSessionInfo());
                fulfillmentSO = service.Load(id);

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(fulfillmentSO.BatchResultRef == null, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Polls whether any fulfillment job is running. When none is, the Watch held by TagsHelper
        /// is stopped and the "roa_thread_timetoexc" session entry is cleared.
        /// </summary>
        public JsonResult IsAnyJobRunning()
        {
            Notification noty = null;
            bool ifRunning = false;
            try
            {
                FulfillmentBatchDetailModel model = new FulfillmentBatchDetailModel(RecordTypeEnum.FulfillmentBatch);
                ifRunning = model.IsAnyJobRunning();

                if (!ifRunning)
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

                // The same cleanup runs on failure, so a failed check also stops the Watch and
                // clears the session entry.
                if (TagsHelper.Watch != null)
                {
                    TagsHelper.Watch.Stop();
                }
                System.Web.HttpContext.Current.Session["roa_thread_timetoexc"] = null;
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                // Unlike the other JSON endpoints here, this error notification uses the Public
                // layout.
                noty = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(ifRunning, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult getAfterSaveDetails(int ncid)
        {
            // This initial value fixes the anonymous type, which lets the assignment below
            // compile. The property names, order and types there must match exactly, so
            // QuantityAllocated has to be a decimal and the order Id an int.
            var obj = new { filledstatus = EnumHelper<FilledStatusEnum>.GetDisplayValue(FilledStatusEnum.None), allocatedquantity = Convert.ToDecimal(0), filledstatusId = 0 };
            Notification noty = null;
            try
            {
                var sess = SessionHelper.GetSessionInfo();
                FulfillmentFillSOLineService service = new FulfillmentFillSOLineService(sess);
                FulfillmentSOLineService service1 = new FulfillmentSOLineService(sess);
                FulfillmentSalesOrderService service2 = new FulfillmentSalesOrderService(sess);
                // Follows references upward: the fill line's LineRef.Id gives the sales-order
                // line, and that line's BatchShipSalesOrdersId gives the fulfillment sales order.
                FulfillmentFillSOLine fllinequantitySum = service.Load(ncid);
                FulfillmentSOLine solline = service1.Load(fllinequantitySum.LineRef.Id);
                FulfillmentSalesOrder fullfillSOrder = service2.Load(solline.BatchShipSalesOrdersId);
                // filledstatus is the order's status display text, allocatedquantity comes from
                // the sales-order line, and filledstatusId carries the order's Id rather than a
                // status value.
                obj = new
                {
                    filledstatus = EnumHelper<FilledStatusEnum>.GetDisplayValue(fullfillSOrder.FilledStatus),
                    allocatedquantity = solline.QuantityAllocated,
                    filledstatusId = fullfillSOrder.Id
                };

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                noty = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (noty != null)
            {
                return Json(noty, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(obj, JsonRequestBehavior.AllowGet);
            }
        }

    }
}
