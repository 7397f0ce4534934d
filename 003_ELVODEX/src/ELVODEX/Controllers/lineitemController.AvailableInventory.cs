    /*
     * Controller actions for line items of a document held in session state. One recomputes a
     * sales-order line price from a margin, markup or discount percentage, two build the list of
     * available inventory for a line, one turns a picked inventory record into a bin or lot on the
     * line, and one opens the bin or lot edit popup. Documents and line items come from session
     * through SessionHelper and GetDocAndLineItem, and SaveFromAvailableInventory writes the
     * changed document back. Each public action catches any exception, logs it and returns a
     * notification, as JSON or as the notification partial view, instead of its normal result.
     */
    using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Dynamic;

using Newtonsoft.Json;
using FenneNix;


namespace ELVODEX.Controllers
{
    public partial class lineitemController : RenderToStringController
    {

        /// <summary>
        /// Sets one percentage property on a sales-order line and returns the line's Price as read
        /// afterwards. The caller sends a whole-number percentage, so 15 becomes 0.15M before it is
        /// set. On any failure the JSON body is a Notification carrying the exception message
        /// instead of a number.
        /// </summary>
        public JsonResult ChangeSOLinePercentage(int tranType, int docNo,int lineId, String prop, decimal percent)
        {
            Notification notification = null;
            decimal price = 0;

            try
            {
                var appPage = new AppPageModel(true,false);               
                var recordType = EnumHelper<RecordTypeEnum>.ParseInt(tranType);

                // Element [1] from GetDocAndLineItem is the line item; if that line is not a
                // SalesOrderLineItem the cast throws and is reported as a notification.
                var os = (SalesOrderLineItem)GetDocAndLineItem(tranType, docNo, lineId)[1];
                // IsLoaded is true only while the property is written and Price is read, and is
                // set back to false afterwards on the success path.
                os.IsLoaded = true;
                percent /= 100M;
                //Since all have the same property name
                if (prop != "MarginPercent" && prop != "MarkupPercent" && prop != "DiscountPercent")
                    throw new Exception(string.Format(FenneNix.Resources.ValidationErrors.InvalidValue, prop));
                // The check above limits prop to the three names, so this reflection call writes
                // one of those properties with the scaled decimal.
                os.GetType().GetProperty(prop).SetValue(os, percent, null);
                price = os.Price;
                os.IsLoaded = false;
              
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);

                notification = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(price, JsonRequestBehavior.AllowGet);

        }

        #region  GetModel


        /// <summary>
        /// Maps a line-type name to the edit model for that kind of line, built from transaction
        /// type, document number and line id. The four ship-document names share
        /// ShipDocLineItemEditModel, and RepairOrderLineItem is built without a transaction type.
        /// Any name not listed, including null, falls through to SalesOrderLineItemEditModel.
        /// </summary>
        private Object GetModel(int docNo, int tranType,int lineId, String lineType)
        {

            switch (lineType)
            {            
                case "TransferLineItem":
                    return new TransferLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                case "ReceiverLineItem":
                    return new ReceiverLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                case "ShipDocLineItem":
                case "KitShipDocLineItemSelection":
                case "ConfigBomShipDocLineItem":
                case "ConfigBOMShipDocSelection":
                    return new ShipDocLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                case "PurchaseOrderLineItem":
                    return new PurchaseOrderLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
               case "AdjustmentLineItem":
                    return new AdjustmentLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                case "RepairOrderLineItem":
                    return new RepairOrderItemEditModel(docNo, lineId);
                case "ValueAdjustmentLineItem":
                    return new ValueAdjustmentLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                case "RepairOrderItemComponent":
                    return new RepairOrderItemComponentEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                case "WorkOrderComponent":
                    return new WorkOrderComponentEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);              
                default:
                    return new SalesOrderLineItemEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);

            }

        }
        /// <summary>
        /// Chooses the model from the document's own TranType, while the tranType argument is what
        /// each model is built with. Receiver and Return share one model, as do Invoice and Credit.
        /// Issue gives a problem-code model, and every other type gives a sales-order line model.
        /// </summary>
        private Object GetModel(RecordTypeEnum tranType, int lineId, IDoc doc)
        {

            switch (doc.TranType)
            {
                case RecordTypeEnum.Transfer:
                    return new TransferLineItemEditModel(tranType, doc.DocNo, lineId);                 
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.Return:
                    return new ReceiverLineItemEditModel(tranType, doc.DocNo, lineId);
                case RecordTypeEnum.Invoice:
                case RecordTypeEnum.Credit:
                    return new ShipDocLineItemEditModel(tranType, doc.DocNo, lineId);
                case RecordTypeEnum.PurchaseOrder:
                    return new PurchaseOrderLineItemEditModel(tranType, doc.DocNo, lineId);
                case RecordTypeEnum.Adjustment:
                    return new AdjustmentLineItemEditModel(tranType, doc.DocNo, lineId);
                case RecordTypeEnum.RepairOrder:
                   return new RepairOrderItemEditModel(doc.DocNo, lineId);
                case RecordTypeEnum.Issue:
                   return new RepairOrderItemProblemCodeEditModel(tranType, doc.DocNo, lineId);
                default:
                    //SO,BOFS,BOQ,Q,BOEST
                    return new SalesOrderLineItemEditModel(tranType, doc.DocNo, lineId);

            }

        }



        /// <summary>
        /// Only ShipDocLineItem and WorkOrderComponent have their own record types; every other
        /// name, for example AdjustmentLineItem, gives RecordTypeEnum.LineItem.
        /// </summary>
        private RecordTypeEnum GetLineItemRecordType(String lineType)
        {

            switch (lineType)
            {            
                case "ShipDocLineItem":
                    return RecordTypeEnum.ShipDocLineItem;
                case "WorkOrderComponent":
                    return RecordTypeEnum.WorkOrderComponent;
                default:
                    return RecordTypeEnum.LineItem;
            }

        }

        #endregion



        #region NewInventoryList

        /// <summary>
        /// Rebuilds the available-inventory list for a client list request. The parent record is
        /// loaded through the service for info.ParentType, and its DocNo and TranType locate the
        /// session copy of the document used to build the rows.
        /// </summary>
        public JsonResult ReloadAvailableInventory(NCListJson info)
        {

            INCList listModel = null;
            Notification notif = null;

            try
            {

                IDoc doc = null;


                listModel = ListModelHelper.GetListModel(info.Type, info);
                //Get Document Object to get filters or to check if its fixed
                dynamic parentView = DataServiceHelper.GetService(info.ParentType, SessionHelper.GetSessionInfo()).Load(info.ParentId);
                doc = (IDoc)SessionHelper.GetDocFromSessionState(parentView.DocNo, parentView.TranType);
                // The cast assumes info.Type yields an inventory list model; any other list type
                // throws and is reported.
                NCListModel<Inventory> castListModel = ((NCListModel<Inventory>)listModel);
                castListModel.List = GetAvailableForDisplay(doc, info.ParentId, info.ParentType, parentView);
                listModel.ReloadListParameters();

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notif = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            // Returning here matters: after a failure listModel may still be null, and the
            // rendering below runs outside the try block.
            if (notif != null)
            {
                return Json(notif, JsonRequestBehavior.AllowGet);
            }

            // The header and column partials are rendered to strings and carried in the same JSON
            // object as the list.
            listModel.HTML = RenderPartialViewToString("~/Views/Shared/_listHeaders.cshtml", listModel);
            listModel.AditionalHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", listModel);

            return Json(listModel, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Returns the first rendering of the available-inventory lookup list for a line, using the
        /// document held in session under docNo and the record type derived from tranType.
        /// </summary>
        public PartialViewResult GetAvailableInventory(int id, int recordType, int docNo, int tranType)
        {
            NCListModel<Inventory> listModel = null;
            Notification notif = null;

            try
            {

                RecordTypeEnum tt = DataServiceHelper.GetRecordType(tranType);
                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, tt);
                listModel = new NCListModel<Inventory>(RecordTypeEnum.Inventory); // Inventory (1110), whose service and type it has, not Inventories (5144), which has no service



                // A document missing from session becomes an InvalidOperationException, so the
                // caller gets the notification view rather than an empty list.
                if (doc != null)
                {
                    RecordTypeEnum rt = EnumHelper<RecordTypeEnum>.ParseInt(recordType);
                    listModel.ParentType = rt;
                    listModel.ParentId = id;
                    listModel.LayoutType = LayoutTypeEnum.LookUp;

                    listModel.LoadListParameters(false);

                    // Unlike the reload action, this call passes no loaded parent record to
                    // GetAvailableForDisplay.
                    listModel.List = GetAvailableForDisplay(doc, id, rt);
                }
                else
                {
                    throw new InvalidOperationException();
                }

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);

                notif = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notif != null)
            {
                var model = new NotificationModel() { Notice = notif };
                return PartialView("~/Views/notification/Index.cshtml", model);
            }

            return PartialView("~/Views/Shared/_ChildList.cshtml", listModel);

        }

        #endregion

        /// <summary>
        /// Turns the inventory record id picked from the list into a bin or lot on the line. The
        /// reply is a SaveResult notification whose AdditionalMessage is JSON holding the line's
        /// quantity and its bin or lot count. Failures produce a notification with the exception
        /// message instead.
        /// </summary>
        public JsonResult SaveFromAvailableInventory(int id, int docNo, int tranType, int lineId)
        {

            Notification notification = null;
            AppPageModel appPage = null;

            try
            {
                appPage = new AppPageModel(true, false);
                Object[] docItem = GetDocAndLineItem(tranType, docNo, lineId);
                IDoc doc = (IDoc)docItem[0];
                FillLineItem item = (FillLineItem)docItem[1];

                //Create/Update line item bin from Inventory
                item.SaveBinOrLotFromAvailableInventory(appPage.AppSession, doc, id);

                // Counted after the save call, so the reply reflects the line as it stands once
                // that call returns.
                int lineItemBinsCount = item.GetLineItemBinsOrLotsCount(doc, appPage.AppSession);

                // Reached only when the save and the count both succeed; if either throws, the
                // document is not written back.
                SessionHelper.SaveDocInSessionState(docItem[0]);

                // For example, a quantity of 5 with two bins gives the strings "5" and "2".
                cb<string, string> result = new cb<string, string>(item.Quantity.ToString(), lineItemBinsCount.ToString());

                string jsonResult = JsonHelper.ToJSON<object>(result);

                notification = new Notification() { Type = NotificationTypeEnum.SaveResult, AdditionalMessage = jsonResult };

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);

                notification = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };

            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }
        #region Edit Bins

        /// <summary>
        /// Opens the bin or lot edit popup for one line: a nonzero id loads an existing bin or lot,
        /// and id 0 starts a new one.
        /// </summary>
        public PartialViewResult EditBin(int id, int lineId, int lineitemrecordtype, int tranType, int docNo)
        {
            Notification notif = null;
            FillBinEditModel model = null;

            try
            {
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(lineitemrecordtype);

                // With no document number there is nothing to look up, so the action returns null
                // instead of a view.
                if (docNo == 0)
                    return null;

                Object[] docItem = GetDocAndLineItem(tranType, docNo, lineId);
                FillLineItem lineItem = (FillLineItem)docItem[1];

                // Lines that track lots or serials edit LineItemLot records and all other lines
                // edit LineItemBin records. The line and its document are passed to the model.
                if (lineItem.TrackLotOrSerial)
                    model = new FillBinEditModel(RecordTypeEnum.LineItemLot, lineItem, docItem[0]);
                else
                    model = new FillBinEditModel(RecordTypeEnum.LineItemBin, lineItem, docItem[0]);

                // Property units for the single-edit popup layout are loaded before LoadData fills
                // the record.
                model.LoadPropertyUnits(LayoutTypeEnum.SingleEditPopup);

                model.LoadData(id);
                if (id == 0)
                    //For new bins set the itemRef in the model
                    model.Data.ItemRef = lineItem.ItemRef;

            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);

                notif = SessionHelper.GetNotification(ex, LayoutEnum.None);

            }

            if (notif != null)
            {
                var m = new NotificationModel() { Notice = notif };
                return PartialView("~/Views/notification/Index.cshtml", m);
            }


            return PartialView("~/Views/lineitem/EditBin.cshtml", model);
        }
        #endregion
    }
}
