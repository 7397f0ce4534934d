/*
 * Handles inline work on document lines and returns JSON to the client. One action saves an
 * inline-edited line by building the edit model that matches the posted record type. Another
 * checks whether a lot or serial number on a line is already in use. A private helper finds the
 * item, location and unit of measure that apply to a shipping or work-order line and asks the
 * inventory service what stock is available there. On failure, both actions log the exception
 * where needed and return a Notification instead of their normal result.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using FenneNix.Services;
using ELVODEX.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.Script.Serialization;



namespace ELVODEX.Controllers
{
    public partial class lineitemController : RenderToStringController
    {

        /// <summary>
        /// Resolves item, location, conversion rate and unit of measure from the document type. For
        /// any type other than ShipDoc, Production or RepairOrder, it calls GetAvailable with item
        /// 0, location 0, rate 1 and a null unit of measure.
        /// </summary>
        private List<FenneNix.Inventory> GetAvailableForDisplay(IDoc doc, int id, RecordTypeEnum lineRecordType, FillLineItem fi = null)
        {
            if (doc == null)
            {
                throw new InvalidOperationException();
            }


            int locationId = 0, itemId = 0;
            decimal uomConversionRate = 1;
            EntityRef uom = null;

            if (doc.TranType == RecordTypeEnum.ShipDoc)
            {
                ShipDocBase sd = (ShipDocBase)doc;
                // A line the caller already holds is used as is; otherwise the line is looked up
                // by id on the shipping document.
                FillLineItem knownfi = fi == null ? sd.GetEditableLineById(id) : fi;
                uomConversionRate = knownfi.UomConversionRate;
                uom = knownfi.UomRef;
                locationId = sd.LocationRef.Id;
                itemId = knownfi.ItemRef.Id;
            }
            else if (doc.TranType == RecordTypeEnum.Production || doc.TranType == RecordTypeEnum.RepairOrder)
            {
                WorkOrderBase wo = (WorkOrderBase)doc;
                // An id equal to the work order's own id means the work order's finished item. In
                // that case the conversion rate stays 1.
                if (wo.Id == id)
                {
                    itemId = wo.ItemRef.Id;
                    locationId = wo.LocationRef.Id;
                    uom = wo.UomRef;
                }
                else
                {
                    //search for line & parent step
                    var line = wo.Steps.SelectMany(i => i.Components).Where(w => w.Id == id).FirstOrDefault();
                    // For a component, the location comes from the step that owns it, not from the
                    // work order.
                    var step = wo.GetStep(line);
                    itemId = line.ItemRef.Id;
                    locationId = step.LocationRef.Id;
                    uomConversionRate = line.UomConversionRate;
                    uom = line.UomRef;
                }
            }

            return new InventoryService(SessionHelper.GetSessionInfo()).GetAvailable(itemId, locationId, doc.TranType, uomConversionRate, uom);

        }



        public JsonResult editRow(FormCollection formCollection)
        {
            dynamic EntityToEdit = null;
            Notification n = null;
            int result = 0;

            try
            {
                string str = formCollection["RecordType"];
                // A missing or empty RecordType skips all work, and the client gets 0.
                if (str != null && str.ToString().Length > 0)
                {
                    RecordTypeEnum lineRecordType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["RecordType"]));


                    // The doctran field is "docNum-type"; for example, "1045-12" gives document
                    // 1045 and a parent type parsed from 12.
                    var dt = formCollection["doctran"].Split('-');
                    int docNum = Convert.ToInt32(dt[0]);
                    RecordTypeEnum parentRecordType = EnumHelper<RecordTypeEnum>.ParseInt(Convert.ToInt32(dt[1]));

                    int lineItemID = Convert.ToInt32(formCollection["Id"]);
                    // Each supported line type gets its own edit model with IsInlineEdit set. Any
                    // other type throws NotSupportedException, which the outer handler reports
                    // with the generic InvalidRecordType message.
                    switch (lineRecordType)
                    {
                        case RecordTypeEnum.SalesOrder:
                            EntityToEdit = new SalesOrderLineItemEditModel(parentRecordType, docNum, lineItemID, false);
                            EntityToEdit.IsInlineEdit = true;
                            break;
                        case RecordTypeEnum.PurchaseOrder:
                            EntityToEdit = new PurchaseOrderLineItemEditModel(parentRecordType, docNum, lineItemID, false);
                            EntityToEdit.IsInlineEdit = true;
                            break;
                        case RecordTypeEnum.Adjustment:
                            EntityToEdit = new AdjustmentLineItemEditModel(parentRecordType, docNum, lineItemID, false);
                            EntityToEdit.IsInlineEdit = true;
                            break;
                        case RecordTypeEnum.Receiver:
                            EntityToEdit = new ReceiverLineItemEditModel(parentRecordType, docNum, lineItemID, false);
                            EntityToEdit.IsInlineEdit = true;
                            break;
                        case RecordTypeEnum.ShipDoc:
                            EntityToEdit = new ShipDocLineItemEditModel(parentRecordType, docNum, lineItemID, false);
                            EntityToEdit.IsInlineEdit = true;
                            break;
                        case RecordTypeEnum.Transfer:
                            EntityToEdit = new TransferLineItemEditModel(parentRecordType, docNum, lineItemID, false);
                            EntityToEdit.IsInlineEdit = true;
                            break;
                        case RecordTypeEnum.WorkOrderComponent:
                            EntityToEdit = new WorkOrderComponentEditModel(parentRecordType, docNum, lineItemID, false);
                            EntityToEdit.IsInlineEdit = true;
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    // This inner handler keeps save errors apart from parse errors. A save error
                    // returns its own message with the Public layout, while parsing or type errors
                    // fall to the outer handler.
                    try
                    {
                        result = SaveData(EntityToEdit, formCollection);
                        // The client receives the edited line's id, not the value SaveData
                        // returned.
                        result = lineItemID;
                    }
                    catch (Exception e)
                    {
                        ApplicationLogger.Error(e, e.Message);
                        n = new Notification() { Message = e.Message, Layout = LayoutEnum.Public };
                    }

                }

            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                n = new Notification() { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            // The response is either a Notification or the integer result, so the client must tell
            // the two shapes apart.
            if (n != null)
                return Json(n, JsonRequestBehavior.AllowGet);
            else
                return Json((result), JsonRequestBehavior.AllowGet);

        }

        //when user updates a lot or serial number on a line, check whether it is already in use
        public JsonResult checkDuplicateTxnLotSer(int id, int lineId, int tranType, int docNo, string lotSer, decimal qty, bool isFrom)
        {
            // NewId 0 tells the client no duplicate was found. NewId 1, with a warning text, flags
            // a duplicate.
            Notification n = new Notification() { NewId = 0 };

            try
            {
                AppPageModel page = new AppPageModel(true, false);
                // Element 1 of the returned pair is the line item whose item id is checked.
                var doctran = GetDocAndLineItem(tranType, docNo, lineId);
                // Because && binds tighter than ||, this is isFrom OR (a component line on a
                // Production document). Such components are checked as the from side even when
                // isFrom is false.
                bool isFromOrWip = isFrom || doctran[1] is WorkOrderComponent && EnumHelper<RecordTypeEnum>.ParseInt(tranType) == RecordTypeEnum.Production;
                var itemId = ((LineItem)doctran[1]).ItemRef.Id;

                var result = new LotOrSerialService(page.AppSession).CheckForDuplicate(EnumHelper<RecordTypeEnum>.ParseInt(tranType), isFromOrWip, itemId, id, lotSer, qty);
                if (result == LotOrSerialStatusEnum.Duplicate)
                {
                    n = new Notification()
                    {
                        NewId = 1,
                        AdditionalMessage = string.Format(UIMsgs.DupLotSerWarning, lotSer)
                    };
                }
               
            }
            catch (Exception ex)
            {
                // UIExceptions are shown to the user without being logged, while all other
                // exceptions are logged first.
                if (!(ex is UIException))
                {
                    ApplicationLogger.Error(ex, ex.Message);
                }

                n = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The notification is built for the Public layout, then switched to None for this
                // JSON reply.
                n.Layout = LayoutEnum.None;
            }

            return Json((n), JsonRequestBehavior.AllowGet);

        }
    }
}
