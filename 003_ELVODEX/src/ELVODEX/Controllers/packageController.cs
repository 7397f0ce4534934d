/*
 * Serves the package editor for a shipping document and returns most results as JSON. Edit and g
 * load a PackageModel tied to a parent document number and record type, and s saves posted form
 * fields through the same model. The list actions turn a JSON array of package items into an HTML
 * table by rendering the shared _listColumns partial, so the client gets back markup rather than
 * data. In Edit, s, g and deleteRecord, exceptions are logged and turned into a Notification that
 * is returned in place of the normal result. After a successful delete, deleteRecord updates the
 * ShipDoc held in session state with the remaining package count.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using FenneNix;
using static FenneNix.Loggers;
using Newtonsoft.Json;
using System.Web.Util;
using System.Dynamic;

namespace ELVODEX.Controllers
{
    public class packageController : RenderToStringController
    {
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// ParentId and ParentType are set before LoadAll(id) runs. When id is 0, the loaded Data
        /// is stamped with docno and the mapped record type, so a new package is tied to its parent
        /// document. If any step throws, the notification partial is returned instead of the edit
        /// view.
        /// </summary>
        public PartialViewResult Edit(int docno, int id = 0, int trantype = 0)
        {
            PackageModel m = null;
            Notification n = null;

            try
            {
                m = new PackageModel();
                m.ParentId = docno;
                m.ParentType = DataServiceHelper.GetRecordType(trantype);
                m.LoadAll(id);
                if(id == 0)
                {
                    m.Data.DocNo = docno;
                    m.Data.TranType = m.ParentType;
                }
                m.PageTitle = Resources.MiscLabels.Packages;
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                n = SessionHelper.GetNotification(e, LayoutEnum.Public);
                // The notification is rendered as a partial here, so the Public layout requested
                // above is replaced with None.
                n.Layout = LayoutEnum.None;
            }

            if (n != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = n });
            }

            return PartialView(m);
        }

        /// <summary>
        /// The model saves the posted form fields. On success, the "record updated" text is passed
        /// to GetNotification as an Exception message, and NewId carries the id returned by
        /// SaveAll. On failure, n describes the error and NewId is not set.
        /// </summary>
        public JsonResult s(FormCollection formCollection)
        {
            Notification n = null;
            int newId = 0;

            try
            {
                var m = new PackageModel();
                newId = m.SaveAll(formCollection);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                n = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (n == null)
            {
                n = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                n.NewId = newId;
            }

            return Json(n, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the same way as Edit, but a new package (id 0) also gets its PackageNo from
        /// GetSeqNo, converted to int. It then renders two tables onto the model: UnpackagedItems
        /// as an UnpackageItem list and Data.Details as a Package list. The whole model is
        /// serialized, HTML included. On error the JSON is a Notification instead, so the caller
        /// receives one of two shapes.
        /// </summary>
        public JsonResult g(int id = 0, int docno = 0, int trantype = 0)
        {
            PackageModel m = null;
            Notification n = null;

            try
            {
                m = new PackageModel();
                m.ParentId = docno;
                m.ParentType = DataServiceHelper.GetRecordType(trantype);
                m.LoadAll(id);
                if (id == 0)
                {
                    m.Data.DocNo = docno;
                    m.Data.TranType = m.ParentType;
                    m.Data.PackageNo = Convert.ToInt32(m.GetSeqNo(docno, trantype));
                }

                //generate - html code to display table genericpackageitem
                var unpackagedpckModel = new NCListModel<PackageItem>(RecordTypeEnum.UnpackageItem);
                // Links is set to an empty list after LoadListParameters, so the rendered table
                // gets no LinkInfo entries from this action.
                unpackagedpckModel.LoadListParameters(false);
                unpackagedpckModel.Links = new List<LinkInfo>();
                unpackagedpckModel.List = m.UnpackagedItems;
                m.UnpackagedHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", unpackagedpckModel);

                var packagedpckModel = new NCListModel<PackageItem>(RecordTypeEnum.Package);
                packagedpckModel.LoadListParameters(false);
                packagedpckModel.Links = new List<LinkInfo>();
                packagedpckModel.List = m.Data.Details;
                m.PackagedHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", packagedpckModel);

            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                n = SessionHelper.GetNotification(e, LayoutEnum.Public);
                n.Layout = LayoutEnum.None;
            }

            if (n != null)
            {
                return Json(n, JsonRequestBehavior.AllowGet);
            }

            return Json(m, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deserializes the list JSON into PackageItem objects and renders them as a Package-type
        /// table. Only the HTML string is returned, not the model.
        /// </summary>
        public JsonResult getNewLine(PackageItem pckItem, string list)
        {
            var model = new PackageModel();
            List<PackageItem> items = new List<PackageItem>();
            List<PackageItem> newlist = JsonHelper.ToObject<List<PackageItem>>(list); 

            //generate - html code to display table genericpackageitem
            var pckModel = new NCListModel<PackageItem>(RecordTypeEnum.Package);
            pckModel.LoadListParameters(false);
            pckModel.Links = new List<LinkInfo>();
            pckModel.List = new List<PackageItem>();
            newlist.ForEach(x => pckModel.List.Add(x));
            model.PackagedHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", pckModel);

            return Json(model.PackagedHTML, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same flow as getNewLine, but the items are rendered as an UnpackageItem table and the
        /// returned string is the unpackaged HTML.
        /// </summary>
        public JsonResult removeLine(PackageItem pckItem, string list)
        {
            var model = new PackageModel();
            List<PackageItem> items = new List<PackageItem>();
            List<PackageItem> newlist = JsonHelper.ToObject<List<PackageItem>>(list);

            //generate - html code to display table genericpackageitem
            var pckModel = new NCListModel<PackageItem>(RecordTypeEnum.UnpackageItem);
            pckModel.LoadListParameters(false);
            pckModel.Links = new List<LinkInfo>();
            pckModel.List = new List<PackageItem>();
            newlist.ForEach(x => pckModel.List.Add(x));
            model.UnpackagedHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", pckModel);

            return Json(model.UnpackagedHTML, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes false so the list is rendered as an UnpackageItem table.
        /// </summary>
        public JsonResult getNewUnpackedItemsTable(string list)
        {
            return Json(PrepareModelToHTMLConfig(false, list), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Passes true so the list is rendered as a Package table.
        /// </summary>
        public JsonResult getNewPackedItemsTable(string list)
        {
            return Json(PrepareModelToHTMLConfig(true, list), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The flag selects both the record type and the model property that holds the HTML. true
        /// gives RecordTypeEnum.Package and PackagedHTML, and false gives UnpackageItem and
        /// UnpackagedHTML. Either way the same partial renders it and only the string leaves the
        /// method.
        /// </summary>
        private string PrepareModelToHTMLConfig(bool packagedORunpackaged, string list)
        {
            PackageModel model = new PackageModel();
            List<PackageItem> newlist = JsonHelper.ToObject<List<PackageItem>>(list);
            var genericpackageitemModel = new NCListModel<PackageItem>(packagedORunpackaged ? RecordTypeEnum.Package : RecordTypeEnum.UnpackageItem);
            genericpackageitemModel.LoadListParameters(false);
            genericpackageitemModel.Links = new List<LinkInfo>();
            genericpackageitemModel.List = new List<PackageItem>();
            newlist.ForEach(x => genericpackageitemModel.List.Add(x));
            if (!packagedORunpackaged) //unpackaged
            {
                model.UnpackagedHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", genericpackageitemModel);
                return model.UnpackagedHTML;
            }

            model.PackagedHTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", genericpackageitemModel);
            return model.PackagedHTML;     
        }
        
        /// <summary>
        /// Returns whatever GetUCC yields on a freshly built PackageModel, serialized as JSON.
        /// </summary>
        public JsonResult getucc()
        {
            var m = new PackageModel();            
            return Json(m.GetUCC(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The parent document in session is refreshed only when Delete returns true. The "record
        /// deleted" notification is still built when Delete returns false. The parentType integer
        /// is parsed directly into RecordTypeEnum for the session lookup, and the session entry is
        /// cast to ShipDoc.
        /// </summary>
        public JsonResult deleteRecord(int parentType, int parentId, int id)
        {
            Notification n = null;

            try
            {
                
                var m = new AppPageModel(true, false);
                var recType = DataServiceHelper.GetRecordType(parentType);
                
                PackageService svc = new PackageService(m.AppSession);
                if (svc.Delete(id))
                {
                    ShipDoc doc = (ShipDoc)SessionHelper.GetDocFromSessionState(parentId, EnumHelper<RecordTypeEnum>.ParseInt(parentType));
                    // The package count is re-read from the service after the delete rather than
                    // decremented locally. For example, deleting one of two packages sets
                    // TotalPackages to 1. Deleting the last one sets it to 0 and clears
                    // TrackingNo.
                    int packageCount = svc.GetPackageCount(doc.DocNo, doc.TranType); 
                    doc.TotalPackages = packageCount;
                    if(packageCount == 0)
                    {
                        doc.TrackingNo = string.Empty;
                    }                   
                    // The changed document is written back so that later reads from session state
                    // see the new total and tracking number.
                    SessionHelper.SaveDocInSessionState(doc);                    
                }

                n = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordDeleted), LayoutEnum.Public);
                // Marks the notification as a save result and clears its layout, matching the
                // error path below.
                n.Type = NotificationTypeEnum.SaveResult;
                n.Layout = LayoutEnum.None;
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                n = SessionHelper.GetNotification(e, LayoutEnum.Public);
                n.Layout = LayoutEnum.None;
            }

            return Json(n, JsonRequestBehavior.AllowGet);
        }
    }
}
