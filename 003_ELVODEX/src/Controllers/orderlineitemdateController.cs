/*
 * Serves the dates attached to purchase and sales order line items, both as lists and as single
 * records. ChildList and ReloadPromisesDates build a child list model and fill it through
 * LoadListOfPromiseDates, using the order document already held in session state. GetPromiseDate
 * and EditPromiseDate load the parent line through a data service and fill an
 * OrderLineItemDateModel. SavePromiseDate passes posted form fields to SaveDataSpecial, and
 * deletePromiseDate changes the session document and stores it back. Every action logs a failure
 * and returns a Notification in place of its normal result, either as JSON or through the
 * notification partial view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Routing;
using System.Data;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.UI;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class orderlineitemdateController : RenderToStringController
    {
        /// <summary>
        /// docNo and tranType locate the order document in session state, and lineId picks the line
        /// whose dates are listed. SalesOrder and QuoteSales use the sales ship-date types; every
        /// other record type falls through to the purchase-order date types.
        /// </summary>
        public PartialViewResult ChildList(int docNo, int tranType, int lineId, string lineType = "")
        {
            INCList model = null;
            Notification notification = null;
            // A failure in this outer block is reported with the generic InvalidRecordType
            // message, so the original message only reaches the log. This covers record-type
            // lookup, the session lookup and model construction.
            try
            {
                RecordTypeEnum type = DataServiceHelper.GetRecordType(tranType);
                IDoc document = SessionHelper.GetDocFromSessionState(docNo, type);
                if (type == RecordTypeEnum.SalesOrder || type == RecordTypeEnum.QuoteSales)
                {
                    model = new NCListModel<FenneNix.SalesOrderLineItemDate>(RecordTypeEnum.SalesOrderLineItemShipDate);
                    model.ParentType = RecordTypeEnum.SalesOrderLineItem;
                    
                }
                else
                {
                    model = new NCListModel<FenneNix.PurchaseOrderLineItemDate>(RecordTypeEnum.PurchaseOrderLineItemDate);
                    model.ParentType = RecordTypeEnum.PurchaseOrderLineItem;
                }

                // Failures after the model exists keep their own exception message in the
                // notification, unlike the outer catch.
                try
                {
                    // The list is parented to the line item, but its rows come from the session
                    // document's line.Dates and not from a query made by the list model.
                    model.ParentId = lineId;
                    model.LayoutType = LayoutTypeEnum.ChildList;
                   
                    model.LoadListParameters(false);
                    LoadListOfPromiseDates(type, document, lineId, model);
                   
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    // The notification is requested with the Public layout and then reset to None.
                    // The JSON actions below pass None directly.
                    notification.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(new Exception(FenneNix.Resources.ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }

            // When either catch ran, the notification view replaces the list, and the model may be
            // null or only partly filled.
            if (notification != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notification });
            }

            return PartialView("~/Views/Shared/_ChildList.cshtml",model);
        }

        /// <summary>
        /// Here TranType is the order's record type, not the line's. Only the PurchaseOrder value
        /// selects purchase-order dates, and any other value takes the sales branch.
        /// </summary>
        public JsonResult SavePromiseDate(FormCollection formCollection)
        {
            Notification notification = null;

            dynamic dateModel = null;
            RecordTypeEnum type;
            try
            {
                // When the field is absent, Convert.ToInt32 receives a null string and yields 0,
                // which is then compared against PurchaseOrder like any other value.
                if (Convert.ToInt32(formCollection["TranType"]) == (int)RecordTypeEnum.PurchaseOrder)
                {
                    dateModel = new OrderLineItemDateModel(RecordTypeEnum.PurchaseOrderLineItemDate);
                    type = RecordTypeEnum.PurchaseOrderLineItemDate;
                }
                else
                {
                    dateModel = new OrderLineItemDateModel(RecordTypeEnum.SalesOrderLineItemShipDate);
                    type = RecordTypeEnum.SalesOrderLineItemShipDate;
                }

           
                // SaveDataSpecial returns an indexable result. Element 0 becomes the message and
                // element 1 the new record id. If element 1 cannot be converted to an int, the
                // exception is caught below.
                var result = SaveDataSpecial(dateModel, formCollection, type);
                Notification msg = new Notification();
                msg.Message = result[0].ToString();
                msg.NewId = Convert.ToInt32(result[1]);
                msg.Type = NotificationTypeEnum.SaveResult;
                notification = msg;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
                // Success and failure both come back as a Notification. AllowGet lets this JSON be
                // returned to GET requests.
                return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// nameId is the parent line item's id, loaded through the service for the line's record
        /// type, and trantype is that line type. id selects the date row within the line and
        /// defaults to 0.
        /// </summary>
        public JsonResult GetPromiseDate(int nameId, int trantype, int id = 0, int subLayoutType = 0)
        {
            Notification notification = null;
            dynamic dateModel = null;
            try
            {
                RecordTypeEnum type = DataServiceHelper.GetRecordType(trantype);
                var service = DataServiceHelper.GetService(type, SessionHelper.GetSessionInfo());
                var model = service.Load(nameId);

                // Only PurchaseOrderLineItem selects purchase dates, so every other line type,
                // sales or not, is treated as a sales ship date.
                if (type == RecordTypeEnum.PurchaseOrderLineItem)
                {
                    dateModel = new OrderLineItemDateModel(RecordTypeEnum.PurchaseOrderLineItemDate);
                    dateModel.LoadData(id, model, RecordTypeEnum.PurchaseOrderLineItemDate);
  
                }
                else
                {
                    dateModel = new OrderLineItemDateModel(RecordTypeEnum.SalesOrderLineItemShipDate);
                    dateModel.LoadData(id, model, RecordTypeEnum.SalesOrderLineItemShipDate);
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            // On success only dateModel.Data is serialized, not the whole model.
            return Json(dateModel.Data, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Loads the same data the same way as GetPromiseDate but renders the edit partial. Any
        /// change to the branching should be made in both actions.
        /// </summary>
        [HttpGet]
        public PartialViewResult EditPromiseDate(int id, int nameId, int trantype, int subLayoutType = 0)
        {
            Notification notification = null;
            dynamic dateModel = null;
            try
            {
                RecordTypeEnum type = DataServiceHelper.GetRecordType(trantype);
                var service = DataServiceHelper.GetService(type, SessionHelper.GetSessionInfo());
                var model = service.Load(nameId);
                if (type == RecordTypeEnum.PurchaseOrderLineItem)
                {
                    dateModel = new OrderLineItemDateModel(RecordTypeEnum.PurchaseOrderLineItemDate);
                    dateModel.LoadData(id, model, RecordTypeEnum.PurchaseOrderLineItemDate);   
                }
                else
                {
                    dateModel = new OrderLineItemDateModel(RecordTypeEnum.SalesOrderLineItemShipDate);
                    dateModel.LoadData(id, model, RecordTypeEnum.SalesOrderLineItemShipDate);
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notification });
            }

            return PartialView("~/Views/orderlineitemdate/EditOrderItemDate.cshtml", dateModel);
        }

        /// <summary>
        /// info is posted back by the client list and holds the list type, parent type and parent
        /// line id. The model is rebuilt from it, and then the rows are refilled from session
        /// state.
        /// </summary>
        public JsonResult ReloadPromisesDates(NCListJson info)
        {
            INCList model = null;
            Notification notification = null;
            try
            {
                model = ListModelHelper.GetListModel(info.Type, info);
                model.LayoutType = LayoutTypeEnum.ChildList;
                model.LoadListParameters(false);

                if (info.ParentType == RecordTypeEnum.PurchaseOrderLineItem)
                {
                    // The line is loaded from its service only to learn DocNo and TranType. The
                    // dates themselves are read from the session copy of the order, so unsaved
                    // changes there are what the list shows.
                    PurchaseOrderLineItemService service = new PurchaseOrderLineItemService(SessionHelper.GetSessionInfo());
                    var line = service.Load(info.ParentId);
                    // The cast throws if the session document is not a PurchaseOrder. The
                    // exception is caught below and returned as a notification.
                    var document = (PurchaseOrder)SessionHelper.GetDocFromSessionState(line.DocNo,line.TranType);
                    LoadListOfPromiseDates(document.TranType, document, info.ParentId, model);
                }
                else
                {
                    // Any parent type other than PurchaseOrderLineItem is loaded through the
                    // RegularSalesOrderLineItem service.
                    var service = DataServiceHelper.GetService(RecordTypeEnum.RegularSalesOrderLineItem, SessionHelper.GetSessionInfo());
                    var line = service.Load(info.ParentId);
                    var document = (SalesOrderBase)SessionHelper.GetDocFromSessionState(line.DocNo, line.TranType);
                    LoadListOfPromiseDates(document.TranType, document, info.ParentId, model);
                    
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // The column markup is rendered after the list is filled, so the client gets data
                // and HTML together in one JSON response.
                model.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", model);
                return Json(model, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Finds the line by id in the document and points the model's List at that line's Dates.
        /// If no line matches, the model is left unchanged.
        /// </summary>
        private void LoadListOfPromiseDates(RecordTypeEnum transactiontype, IDoc document, int lineitemid, INCList model)
        {
            if (transactiontype == RecordTypeEnum.PurchaseOrder)
            {
                PurchaseOrder order = (PurchaseOrder)document;
                PurchaseOrderLineItem line = (PurchaseOrderLineItem)order.LineItems.FirstOrDefault(i=>i.Id==lineitemid);
                if (line != null)
                {
                    // List is assigned by reflection on the model's runtime type. That type must
                    // have a public property named List that can accept line.Dates, or this call
                    // throws.
                    model.GetType().GetProperty("List").SetValue(model, line.Dates, null);

                    // ToList only forces the lambda to run, and its result is discarded. The
                    // purpose is the assignments: each date gets the line's IsCleared flag plus
                    // the order's DocNo and TranType.
                    var temp = line.Dates.Select(c => { c.IsCleared = line.IsCleared; c.DocNo = order.DocNo; c.TranType = order.TranType; return c; }).ToList();
                }
            }
            else
            {
                SalesOrderBase order = (SalesOrderBase)document;
                RegularSalesOrderLineItem line = (RegularSalesOrderLineItem)order.LineItems.FirstOrDefault(i => i.Id == lineitemid);
                if (line != null)
                {
                    model.GetType().GetProperty("List").SetValue(model,line.Dates,null);
                    // Unlike the purchase branch, DocNo and TranType are copied from the line
                    // rather than from the order.
                    var temp = line.Dates.Select(c => { c.IsCleared = line.IsCleared; c.DocNo = line.DocNo; c.TranType = line.TranType; return c; }).ToList();
                }
            }
        }

        /// <summary>
        /// parentId is the line id and id is the date id, while docNo and tranType locate the order
        /// in session state. On success, Message carries the decimal result of DeletePromiseDate
        /// and NewId carries the number of dates left on the line.
        /// </summary>
        public JsonResult deletePromiseDate(int parentId, int id, int docNo, int tranType)
        {
            decimal result = 0;
            Notification notification = null;
            AppPageModel pageModel = null;
            try
            {
                int countPromiseDates = 0;
                
                pageModel = new AppPageModel(true, false);

                var temp = SessionHelper.GetDocFromSessionState(docNo, (RecordTypeEnum)tranType);
                if (temp is PurchaseOrder)
                {
                   
                    PurchaseOrder order = (PurchaseOrder)temp;
                    // The order receives the AppSession of a freshly built page model before
                    // DeletePromiseDate runs.
                    order.AppSession = pageModel.AppSession;
                    PurchaseOrderLineItem line = (PurchaseOrderLineItem)order.LineItems.Where(l => l.Id == parentId).FirstOrDefault();
                    result = order.DeletePromiseDate(line, id);
                    // The count is read after the delete, so it reflects the remaining dates. For
                    // example, deleting one of three dates returns 2.
                    countPromiseDates = line.Dates.Count;                 
                }
                else
                {
                    
                    SalesOrderBase order = (SalesOrderBase)temp;
                    order.AppSession = pageModel.AppSession;
                    RegularSalesOrderLineItem line = (RegularSalesOrderLineItem)order.LineItems.Where(l => l.Id == parentId).FirstOrDefault();
                    result = order.DeletePromiseDate(line, id);
                    countPromiseDates = line.Dates.Count;
                            
                }

                // The changed document is written back so that later ChildList or
                // ReloadPromisesDates calls read it. No write-back happens when an exception is
                // thrown above.
                SessionHelper.SaveDocInSessionState(temp);

                notification = new Notification() { Message = result.ToString(), NewId = countPromiseDates, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            catch (ParentComplexEntityException ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            catch (ProxyOfARecordException ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
        }
    }
}
