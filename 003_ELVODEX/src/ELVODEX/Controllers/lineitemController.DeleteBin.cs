/*
 * Removes one bin or lot/serial fill entry from a line of a document kept in session state, saves
 * the document back, and returns a JSON notification with the line's quantity and its bins-or-lots
 * count. The record type from lineType picks how the line item is found; tranType and docNo pick
 * the document. TrackLotOrSerial decides whether a lot/serial or a bin entry is deleted. Any
 * failure is logged and becomes an error notification, so the caller always gets JSON. Two private
 * helpers build a redirect to the Edit action and fetch a document with its line.
 */
using FenneNix;
using System.Linq;
using System.Web.Mvc;


using System;

namespace ELVODEX.Controllers
{
    public partial class lineitemController : RenderToStringController
    {
        public JsonResult DeleteBin(int id, int lineId, int tranType, int docNo, int lineType, int subLayoutType = 0)
        {
            Notification notification = null;
            dynamic lineItem = null;
            try
            {
                // lineType gives the kind of line, while tranType, parsed separately, gives the
                // document kind used for the session lookup.
                RecordTypeEnum recordType = DataServiceHelper.GetRecordType(lineType);

                SessionInfo session = SessionHelper.GetSessionInfo();
                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, EnumHelper<RecordTypeEnum>.ParseInt(tranType));

                if (recordType == RecordTypeEnum.WorkOrderRequirement)
                {
                    // Components of every step are flattened and the first with a matching Id is
                    // taken; if none matches, lineItem stays null and the later dynamic member
                    // access throws into the catch.
                    lineItem = ((WorkOrderBase)doc).Steps.SelectMany(i => i.Components).Where(z => z.Id == lineId).FirstOrDefault();
                }
                else if (recordType == RecordTypeEnum.RepairOrderRequirement)
                {
                    lineItem = ((RepairOrder)doc).LineItems.SelectMany(i => i.ComponentItems.Where(x => x.Id == lineId)).FirstOrDefault();
                }
                else if (recordType == RecordTypeEnum.Receiver)
                {
                    LineItem i1 = ((ReceiverBase)doc).LineItems.Where(i => i.Id == lineId).FirstOrDefault();
                    // Both lookups use lineId, so for style receiver lines the selection must
                    // share the Id of its parent line.
                    if (i1 is StyleReceiverLineItem)
                        lineItem = ((StyleReceiverLineItem)i1).Selections.Where(i => i.Id == lineId).FirstOrDefault();
                    else
                        lineItem = (ReceiverLineItem)i1;
                }
                else if (recordType == RecordTypeEnum.ShipDoc)
                {
                    LineItem i2 = ((ShipDocBase)doc).LineItems.Where(i => i.Id == lineId).FirstOrDefault();
                    if (i2 is StyleShipDocLineItem)
                        lineItem = ((StyleShipDocLineItem)i2).Selections.Where(i => i.Id == lineId).FirstOrDefault();
                    else if (i2 is KitShipDocLineItem)
                        lineItem = ((KitShipDocLineItem)i2).Selections.Where(i => i.Id == lineId).FirstOrDefault();
                    else
                        lineItem = (ShipDocLineItem)i2;
                }
                else if (recordType == RecordTypeEnum.Adjustment)
                {
                    lineItem = (AdjustmentLineItem)((Adjustment)doc).LineItems.Where(i => i.Id == lineId).FirstOrDefault();
                }
                else if (recordType == RecordTypeEnum.Transfer)
                {
                    lineItem = (TransferLineItem)((Transfer)doc).LineItems.Where(i => i.Id == lineId).FirstOrDefault();
                }
                else if (recordType == RecordTypeEnum.WorkOrder)
                {
                    // For work orders and disassemblies the document itself acts as the line item.
                    lineItem = ((WorkOrder)doc);
                }
                else if (recordType == RecordTypeEnum.Disassembly)
                {
                    lineItem = ((Disassembly)doc);
                }

                // The session is attached only for the delete step and cleared before the document
                // is saved back.
                doc.AppSession = session;
                if (lineItem.TrackLotOrSerial)
                {
                    // This list holds every record type resolved above except Transfer, so a
                    // Transfer line goes to the document's own DeleteFillLotOrSerial.
                    if (recordType == RecordTypeEnum.WorkOrderRequirement || recordType == RecordTypeEnum.RepairOrderRequirement || recordType == RecordTypeEnum.Receiver || recordType == RecordTypeEnum.ShipDoc || recordType == RecordTypeEnum.Adjustment || recordType == RecordTypeEnum.WorkOrder || recordType == RecordTypeEnum.Disassembly)
                    {
                        // Each listed line type must derive from FillLineItem; if one does not,
                        // the cast throws and the catch reports it.
                        FillLineItem reqFillItem = (FillLineItem)lineItem;
                        reqFillItem.DeleteFillLotOrSerial(session, doc, id);
                    }
                    else
                    {
                        doc.DeleteFillLotOrSerial(lineItem, id);
                    }
                }

                else
                {
                    // The same split as above, but for bin entries: Transfer uses the document's
                    // DeleteFillBin.
                    if (recordType == RecordTypeEnum.WorkOrderRequirement || recordType == RecordTypeEnum.RepairOrderRequirement || recordType == RecordTypeEnum.Receiver || recordType == RecordTypeEnum.ShipDoc || recordType == RecordTypeEnum.Adjustment || recordType == RecordTypeEnum.WorkOrder || recordType == RecordTypeEnum.Disassembly)
                    {
                        FillLineItem reqFillItem = (FillLineItem)lineItem;
                        reqFillItem.DeleteFillBin(session, doc, id);
                    }
                    else
                    {
                        doc.DeleteFillBin(lineItem, id);
                    }
                }
                doc.AppSession = null;

                SessionHelper.SaveDocInSessionState(doc);

                // The count is taken after the delete and save, so it reflects the entry just
                // removed.
                dynamic quantityRequired = lineItem.GetLineItemBinsOrLotsCount(doc, session);
                dynamic quantity = lineItem.Quantity;

                // Both numbers are sent as strings inside AdditionalMessage rather than as
                // separate notification fields.
                string strBinsOrLotsInfo = JsonHelper.ToJSON<object>(new
                {
                    Quantity = quantity.ToString(),
                    QuantityRequired = quantityRequired.ToString()
                });

                notification = new Notification
                {
                    Type = NotificationTypeEnum.SaveResult,
                    AdditionalMessage = strBinsOrLotsInfo
                };
            }
            catch (Exception e)
            {

                FenneNix.Loggers.ApplicationLogger.Error(e, e.Message);
                // The exception is turned into a notification, so the response is still JSON.
                notification = SessionHelper.GetNotification(e);
            }
            return Json(notification, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Builds the Edit URL from the given numbers with route values docNo, tranType, lineId and
        /// lineType, and flags it with the string isredirect.
        /// </summary>
        private JsonResult GetRedirectUrl(int documentNumber, int transactionType, int lineitemid, string lineitemtype)
        {
            return Json(new { Url = Url.Action("Edit", new { docNo = documentNumber, tranType = transactionType, lineId = lineitemid, lineType = lineitemtype }), IsRedirect = "isredirect" }, JsonRequestBehavior.AllowGet); // the names lineitem/Edit reads; answered to AddItemToDoc's GET too
        }

        /// <summary>
        /// Returns what ListsHelper gives for the document and line, unchanged.
        /// </summary>
        private object[] GetDocAndLineItem(int tranType, int docNo, int lineId)
        {
            return ListsHelper.GetDocAndLineItem(tranType, docNo, lineId);
        }

    }
}
