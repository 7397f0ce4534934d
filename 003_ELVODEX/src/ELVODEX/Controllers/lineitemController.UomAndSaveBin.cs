/*
 * Handles two line-item tasks: changing a line's unit of measure, and saving bin, lot or serial
 * fill data for a line. Each action loads the document and line through GetDocAndLineItem, which
 * returns the document at index 0 and the line at index 1, then passes them to a model that does
 * the work. getUomAlternates builds the list of alternate units and renders it to HTML with
 * getHtmltoChangeUOM, while changeUom applies the chosen unit and redirects back to the line edit
 * page. SaveBin validates the posted form, saves the fill data and writes the document back into
 * session state. Caught exceptions are logged and reported to the caller through a Notification.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Linq;

namespace ELVODEX.Controllers
{
    public partial class lineitemController : RenderToStringController
    {
        public JsonResult getUomAlternates(int docNo, int tranType, int lineId)
        {
            Notification notice = null;
            ChangeUomModel Data = null;
            string uomList = string.Empty;
            try
            {
                object[] docAndLn = GetDocAndLineItem(tranType, docNo, lineId);
                RecordTypeEnum type = DataServiceHelper.GetRecordType(tranType);
                dynamic li = docAndLn[1];
                decimal linePrice = 0;
                // The price passed to the model depends on the transaction kind. Sales lines use
                // Price, purchase orders and their returns use StdCost, and every other type uses
                // Cost.
                if (DataServiceHelper.IsSalesTxn(type))
                {
                    linePrice = li.Price;
                }
                else if (type == RecordTypeEnum.PurchaseOrder || type == RecordTypeEnum.PurchaseOrderReturn)
                {
                    linePrice = li.StdCost;
                }
                else//other Purchase Transactions
                {
                    linePrice = li.Cost;
                }
                Data = new ChangeUomModel(li.UomRef.Id, li.ItemRef.Id, linePrice, li.Quantity, li.UomConversionRate);
                Data.LoadAlternates();
                 uomList = getHtmltoChangeUOM(Data.Alternates);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
            }
            // Returning the notice here keeps the final return from reading Data.Alternates when
            // Data was never built.
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
             return Json(new { desc=Data.Alternates, html = uomList }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds a ChangeUomModel from the document, the line, the new unit and its conversion
        /// rate, and ChangeUom applies the change. On success it redirects to Edit with the same
        /// document, line and lineType. On failure it stores the notice in session and redirects to
        /// the notification page with the stored id.
        /// </summary>
        [HttpGet]
        public ActionResult changeUom(int docNo, int tranType, int lineId, int newUom, decimal newConvRate, string lineType)
        {
            Notification notice = null;
            try
            {
                object[] docAndLn = GetDocAndLineItem(tranType, docNo, lineId);
                var cont = new ChangeUomModel((IDoc)docAndLn[0], docAndLn[1], newUom, newConvRate);
                cont.ChangeUom();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
            }
            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            return RedirectToAction("Edit", new { docNo = docNo, tranType = tranType, id = lineId, lineType = lineType });
        }

        /// <summary>
        /// Renders the alternates through the shared list-columns partial, using an NCListModel of
        /// the UomAlternate record type whose List is replaced by the given elements. On an
        /// exception it logs the error and returns an empty string, so the caller gets blank HTML
        /// and no error.
        /// </summary>
        public string getHtmltoChangeUOM(List<UomAlternate> elements)
        {
            var uomList = string.Empty;
            try
            {
                AppPageModel si = new AppPageModel(true, false); 
                SalesOrderService dataService = new SalesOrderService(si.AppSession); 
                NCListModel<UomAlternate> Data = new NCListModel<UomAlternate>(RecordTypeEnum.UomAlternate);
                Data.LoadListParameters(false);
                Data.List = elements;
                uomList = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", Data);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);

                SessionHelper.GetNotification(ex, LayoutEnum.Public).Layout = LayoutEnum.None;
            }
            return uomList;
        }

        /// <summary>
        /// A missing form key reads as null, and Convert turns a null string into 0. So a post
        /// without Quantity gives 0 and is rejected by the zero-quantity check below.
        /// </summary>
        public JsonResult SaveBin(FormCollection formCollection)
        {
            Notification notice = null;
            FillBinEditModel Data = null;
            try
            {
                bool saveLine = false;
                int TranType = Convert.ToInt32(formCollection["TranType"]);
                int DocNo = Convert.ToInt32(formCollection["DocNo"]);
                int lineId = Convert.ToInt32(formCollection["lineItemId"]);
                decimal linequantity = Convert.ToDecimal(formCollection["Quantity"]);
                // The presence of the LotOrSerialNo key alone marks this as a lot or serial save.
                // An empty value is rejected before anything is loaded.
                if (formCollection.AllKeys.Contains("LotOrSerialNo"))
                {
                    saveLine = true;
                    if (string.IsNullOrEmpty(formCollection["LotOrSerialNo"]))
                    {
                        notice = new Notification() { Message = FenneNix.Resources.ValidationErrors.LotOrSerialRequired, Type = NotificationTypeEnum.Error };
                        return Json(notice, JsonRequestBehavior.AllowGet);
                    }
                }
                if (linequantity == decimal.Zero)
                {
                    notice = new Notification() { Message = FenneNix.Resources.ValidationErrors.FillBinLotQuantityIsZero.ToString(), Type = NotificationTypeEnum.Error };
                    return Json(notice, JsonRequestBehavior.AllowGet);
                }
                object[] docAndLn = GetDocAndLineItem(TranType, DocNo, lineId);
                dynamic doc = docAndLn[0];
                dynamic li = (FillLineItem)docAndLn[1];
                // The line's TrackLotOrSerial flag chooses between the FillLot and FillBin record
                // types. SaveData then reads the form itself, and its integer result becomes the
                // notice message.
                Data = new FillBinEditModel(li.TrackLotOrSerial ? RecordTypeEnum.FillLot : RecordTypeEnum.FillBin, li, doc);
                int result = Data.SaveData(formCollection);
                int LodId = 0;
                if (saveLine)
                {
                    FillLotOrSerial fillLot = (FillLotOrSerial)Data.Data;
                    // After the save, the lot is looked up by item id and lot number. Only a
                    // positive Id is returned as lotId; otherwise lotId stays 0.
                    LotOrSerial locLot = new LotOrSerialService(SessionHelper.GetSessionInfo()).Load(fillLot.ItemRef.Id, fillLot.LotOrSerialNo);
                    if (locLot.Id > 0)
                    {
                        LodId = locLot.Id;
                    }
                }

                //if the li is from a trade order, we update LinkedInfo
                if (li is OrderFillLineItem)
                {
                    var ln = (OrderFillLineItem)li;
                    // The link is touched only when LinkedInfo exists and the line's DocNo is
                    // nonzero. Its QuantityFilled is then set to the line's current quantity.
                    if (ln.LinkedInfo != null && ln.DocNo != 0)
                        ln.LinkedInfo.QuantityFilled = ln.Quantity;
                }
                // The document is saved back into session state only after the fill data and any
                // linked quantity have been updated.
                SessionHelper.SaveDocInSessionState(doc);

                // The SaveResult notice carries the save result as Message. Its JSON
                // AdditionalMessage holds the line's updated quantity, the model's fill counter
                // and the lot id.
                notice = new Notification()
                {
                    Message = result.ToString(),
                    AdditionalMessage = JsonHelper.ToJSON<object>(new
                    {
                        countedQunatity = li.Quantity.ToString(),
                        counter = Data.FillBinsLotsCounter.ToString(),
                        lotId = LodId
                    }),
                    Type = NotificationTypeEnum.SaveResult
                };
                
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds the value-adjustment fill-bin model for the document and line, loads it by id and
        /// renders the edit partial. If that fails, it renders the notification partial with the
        /// caught error instead.
        /// </summary>
        public PartialViewResult EditValueAdjustmetFillBin(int id, int lineId, int lineitemrecordtype, int tranType, int docNo)
        {
            Notification notice = null;
            ValueAdjustmentFillBinTargetModel Data = null;
            try
            {
                Data = new ValueAdjustmentFillBinTargetModel(docNo, lineId);
                Data.LoadAll(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }
            return PartialView("EditValueAdjustmentFillBin", Data);
        }
    }
}
