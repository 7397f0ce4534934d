/*
 * A controller behind the popup for choosing lots or serials on a document line. `GetModel` maps
 * the document's record type to the list type that drives `DocFillLotOrSerialPopUpDisplayModel`,
 * then loads that model. `docFillLotOrSerialCustom` renders the whole popup and also returns the
 * list model as JSON. `getHtml` rebuilds the list from posted filters, keeps one row and renders
 * its columns. `GetId` looks up a lot or serial by item and text. Errors are logged and returned
 * as a JSON `Notification` in place of the data.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Linq.Expressions;

using FenneNix.Resources;
using static FenneNix.Loggers;
using ELVODEX.Controllers;
using System.Web;
using System.Web.Script.Serialization;

namespace ELVODEX.Controllers
{
    public class docfilllotorserialForQtyController : RenderToStringController
    {
        public ActionResult Index()
        {
            return View();
        }

        #region server side search

        /// <summary>
        /// Record types not handled by the switch leave `listtype` as `RecordTypeEnum.Null`, and
        /// the model is still built with that value. Note the argument order: `LoadAll` takes
        /// `ncid` first, while this method takes it last.
        /// </summary>
        private DocFillLotOrSerialPopUpDisplayModel GetModel(int docno, int recordtype,int ncid)
        {
            var transactiontype = DataServiceHelper.GetRecordType(recordtype);
            var listtype = RecordTypeEnum.Null;
            switch (transactiontype)
            {
                case RecordTypeEnum.Invoice:
                case RecordTypeEnum.ShipDoc: // the invoice a ship doc is
                    listtype = RecordTypeEnum.DocFillLotOrSerialCustomSales;
                    break;
                case RecordTypeEnum.SalesOrder:
                case RecordTypeEnum.CustomerQuote:
                    listtype = RecordTypeEnum.DocFillLotOrSerialCustomSalesOrder;
                    break;
                case RecordTypeEnum.PurchQuote:
                case RecordTypeEnum.PurchaseOrder:
                case RecordTypeEnum.Receiver: // the purchase a receiver receives
                case RecordTypeEnum.Adjustment: // the service's own list, whose PrepareListForDisplay serves inventory documents' lots
                    listtype = RecordTypeEnum.DocFillLotOrSerialCustom;
                    break;
                case RecordTypeEnum.StockMemo:
                    listtype = RecordTypeEnum.StockMemoFillLotSerial;
                    break;
                case RecordTypeEnum.VendCred:
                case RecordTypeEnum.CustCred:
                    listtype = RecordTypeEnum.PurchCreditLotOrSerialCustom;
                    break;

            }
            DocFillLotOrSerialPopUpDisplayModel model = new DocFillLotOrSerialPopUpDisplayModel(listtype);
            model.LoadAll(ncid,docno, recordtype);
            return model;
        }

     

        /// <summary>
        /// Gets the id for the exact match getid popup
        /// </summary>
        public JsonResult GetId(int itemid, string LotOrSerial) {
            Notification notification = null;
            int id = 0;
            try
            {
                    // The result stays 0 unless the loaded record has a positive `Id`. The client
                    // therefore receives 0 for "no exact match".
                    var exactmatch = new LotOrSerialService(SessionHelper.GetSessionInfo()).Load(itemid, LotOrSerial);
                    if (exactmatch.Id > 0)
                    {
                        id = exactmatch.Id;
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLogger.Error(ex, ex.Message);
                    notification = SessionHelper.GetNotification(ex, LayoutEnum.None);

                }

                if (notification != null)
                {
                    return Json(notification, JsonRequestBehavior.AllowGet);
                }
                return Json(id, JsonRequestBehavior.AllowGet);
            }

        #endregion;

        /// <summary>
        /// Gets the docfilllotorserialcustom
        /// </summary>
        public JsonResult docFillLotOrSerialCustom(int docno, int recordtype, int ncid)
        {
            Notification notification = null;
            string html = string.Empty;
            DocFillLotOrSerialPopUpDisplayModel model = null;
            string ncListModeljson = string.Empty;
            try
            {
                // The list model is serialized to JSON separately from the rendered popup HTML,
                // and both are returned together in one object.
                model =  GetModel(docno, recordtype,ncid);
                ncListModeljson = JsonHelper.ToJSON(model.NCListModel);
                html = RenderPartialViewToString("~/Views/Shared/_lineitemDocFillLotSerialpopup.cshtml", model);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.None);

            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(new { Html = html, NCListmodelJson = ncListModeljson }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        ///  Custom docfilllot or serials 
        /// 
        ///     IF THE NCLIST FILL CHANGES THEN THESE DOC FILLS SHOULD ALSO CHANGE
        /// </summary>
        public JsonResult getHtml(NCListJson info)
        {
            Notification notification = null;

            DocFillLotOrSerialPopUpDisplayModel m = null;
            try
            {
                try
                {
                    // Each value is found by filter name. If one of the `LineId`, `Id`, `DocNo` or
                    // `TranType` filters is missing, `FirstOrDefault` yields null and reading
                    // `FilterValueArray` throws. The inner catch reports that with the exception's
                    // own message.
                    var LineId = Convert.ToInt32(info.Filters.Fields.Where(f => f.PropertyName == "LineId").FirstOrDefault().FilterValueArray);
                    var NCId = Convert.ToInt32(info.Filters.Fields.Where(f => f.PropertyName == "Id").FirstOrDefault().FilterValueArray);
                    var DocNo = Convert.ToInt32(info.Filters.Fields.Where(f => f.PropertyName == "DocNo").FirstOrDefault().FilterValueArray);
                    var TranType = Convert.ToInt32(info.Filters.Fields.Where(f => f.PropertyName == "TranType").FirstOrDefault().FilterValueArray);

                    // The `LineId` filter value is passed in the `ncid` position.
                    m = GetModel(DocNo, TranType,LineId);
                    
                        // The cast expects a `DocFillLotOrSerialCustom` list. Because it sits
                        // inside the inner try, a failed cast is reported by the inner handler.
                        // The outer `InvalidRecordType` message covers only failures raised inside
                        // that inner catch.
                        var ncmodel = (NCListModel<DocFillLotOrSerialCustom>)m.NCListModel;
                        // Keeps only rows whose `Id` equals `NCId`. For example, rows with Ids 5,
                        // 7 and 9 and an `NCId` of 7 leave a single row.
                        ncmodel.List = ncmodel.List.Where(f => f.Id == NCId).ToList();
                    
                    
                    }
               
                catch (Exception ex)
                {
                    ApplicationLogger.Error(ex, ex.Message);
                    notification = new Notification { Message = ex.Message, Layout = LayoutEnum.None };


                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification { Message = FenneNix.Resources.ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet); 
            }
           
            // The columns partial is rendered into the model's `HTML` property, so the client gets
            // the markup and the list data in one JSON object.
            m.NCListModel.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", m.NCListModel);
            return Json(m.NCListModel, JsonRequestBehavior.AllowGet);
        }
    }
}
