/*
 * Serves the purchase order pages. Index sends the user to the shared list, and the other actions
 * build a PurchaseOrderBaseEditModel or PurchaseOrderBaseDisplayModel, load it by document number
 * and render the Edit, Details or related views. Each action wraps its work in try/catch, logs any
 * exception and turns it into a Notification. Page actions save that notice in session and
 * redirect to the notification controller, while form posts return it as JSON or as a partial
 * view. Successful saves (the Edit post and saveclone) redirect to Details with the document
 * number the save produced.
 */
#region

using System;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;
using Resources;

#endregion

namespace ELVODEX.Controllers
{
    public class purchaseorderController : Controller
    {
        public ActionResult Index()
        {
            // The list page is keyed by the enum member's name, so the key here is
            // "PurchaseOrder".
            return RedirectToAction("fl", "lists", new { key = RecordTypeEnum.PurchaseOrder.ToString() });
        }

        [HttpGet]
        public ActionResult Add()
        {
            Notification notice = null;
            PurchaseOrderBaseEditModel model = null;

            try
            {
                model = new PurchaseOrderBaseEditModel(RecordTypeEnum.PurchaseOrder);
                // CheckRole(true) runs before any loading, so an exception it throws skips all the
                // setup below and lands in the catch.
                model.CheckRole(true);

                // The Add page shows one properties container holding only the VendorRef field,
                // unlabelled, at row 1, column 1; the posted vendor is then read by Add(int
                // docNo).
                model.DisplayContainers = new System.Collections.Generic.List<DisplayContainer>
                {
                    new PropertiesContainer
                    {
                        DisplayOrder = 1,
                        DisplayUnits = new System.Collections.Generic.List<DisplayUnit>
                        {
                            new DisplayProperty
                            {
                                Column = 1, Row = 1, PropertyName = "VendorRef", ShowLabel = false
                            }
                        }
                    }
                };
                model.LoadQuickLinks();
                model.LoadPropertyUnits(LayoutTypeEnum.TowColumn);
                // An empty PurchaseOrder gives the view a Data object to bind against.
                model.Data = new PurchaseOrder();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // GetNotification is asked for the Public layout, then the notice's Layout is
                // overridden with None.
                notice.Layout = LayoutEnum.None;
            }

            // The notice travels through session: SaveNotificationInSession returns a key, and the
            // notification Index action is given that key.
            if (notice != null) return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notice) });

            return View(model);
        }

        [ValidateAntiForgeryToken]
        public ActionResult Add(int docNo)
        {
            Notification notice = null;
            PurchaseOrderBaseEditModel model = null;

            try
            {
                // The vendor is read from the posted VendorRef field; a missing or non-numeric
                // value makes int.Parse throw, and that becomes a JSON notice. AddedVendorId is
                // set before LoadAll, the same order AddFromVendor uses.
                model = new PurchaseOrderBaseEditModel(RecordTypeEnum.PurchaseOrder) {AddedVendorId = int.Parse(Request.Form["VendorRef"])};
                model.LoadAll(docNo);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // On failure this action returns the notice as JSON rather than redirecting.
            if (notice != null) return Json(notice, JsonRequestBehavior.AllowGet);

            return View("Edit", model);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification notice = null;
            PurchaseOrderBaseEditModel model = null;

            try
            {
                model = new PurchaseOrderBaseEditModel(RecordTypeEnum.PurchaseOrder);
                model.LoadAll(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null) return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notice) });

            return View(model);
        }

        [HttpPost][ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification notice = null;
            var poNo = 0;
            try
            {
                // The record type comes from the posted recordTypeId, so this save path serves
                // whichever type the form names; Convert.ToInt32 turns a missing (null) field into
                // 0.
                var rtype = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));
                var editModel = new PurchaseOrderBaseEditModel(rtype);
                // SaveData returns the saved document's number, which is used in the redirect to
                // Details.
                poNo = editModel.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // On failure a partial notification view is returned in place of the redirect.
            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel {Notice = notice});
            
            return RedirectToAction("Details", "purchaseorder", new { id = poNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notice = null;
            // An id of 0 is rejected with InvalidId before anything is loaded.
            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new {key = SessionHelper.SaveNotificationInSession(notice)});
            }
            PurchaseOrderBaseDisplayModel displayModel = null;
            try
            {
                displayModel = new PurchaseOrderBaseDisplayModel();
                displayModel.LoadAll(id);
                // For DocNo 1005 the title is the enum's display value followed by " - 1005".
                displayModel.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.PurchaseOrder) + " - " + displayModel.Data.DocNo;
                // A load that leaves DocNo at 0 is treated as a deleted record; the message is
                // formatted with the type's display name and the requested id.
                if (displayModel.Data.DocNo == 0)
                {
                    throw new Exception(string.Format(UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.PurchaseOrder), id));
                }

                var menu = UIHelper.GetMenu(76);
                // SetShowEdit runs only after the deleted-record check has passed.
                displayModel.SetShowEdit(menu, false);
            }
             
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The Layout override matches the one in the Add page.
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null) return RedirectToAction("Index", "notification", new {key = SessionHelper.SaveNotificationInSession(notice)});

            return View(displayModel);
        }


        [HttpGet]
        public ActionResult AddFromVendor(int vendId)
        {
            Notification notice = null;
            PurchaseOrderBaseEditModel model = null;

            try
            {
                model = new PurchaseOrderBaseEditModel(RecordTypeEnum.PurchaseOrder) { AddedVendorId = vendId };   // the vendor named before LoadAll loads its pay-to addresses (BillAddressRef), as Add does
                model.LoadAll(0);
                // VendorRef is assigned after LoadAll(0), so it lands on the Data object that call
                // produced.
                model.Data.VendorRef = new EntityRef { Id = vendId };
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null) return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notice) });

            // The view is named by full path because this action's name differs from the Edit
            // view's.
            return View("~/Views/purchaseorder/Edit.cshtml", model);
        }

        [HttpPost][ValidateAntiForgeryToken]
        public JsonResult DeleteReceiver(int type, int id, int purchaseDocNo)
        {
            // Deletes the record of the given type, reloads purchase order purchaseDocNo and saves
            // that reloaded document in session state.
            Notification notice = null;

            AppPageModel model = null;
            try
            {
                // The AppPageModel is used here only to supply AppSession to the delete and to the
                // service.
                model = new AppPageModel(true, false);
                var rType = DataServiceHelper.GetRecordType(type);
                ListModelHelper.DeleteRecord(rType, model.AppSession, id);

                dynamic service = DataServiceHelper.GetService(RecordTypeEnum.PurchaseOrder, model.AppSession); // the order the receiver filled
                dynamic doc = service.LoadAll(purchaseDocNo);
                SessionHelper.SaveDocInSessionState(doc);
                // Success and failure both return a Notification as JSON: success carries
                // RecordDeleted with the SaveResult type, and failure carries the raw exception
                // message.
                notice = new Notification { Message = UIMsgs.RecordDeleted, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = new Notification { Message = ex.Message, Layout = LayoutEnum.None };
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        public ActionResult CreateLinkedPOs(int recordType, int[] docNos)
        {
            Notification notice = null;
            PurchaseOrderBaseEditModel model = null;

            try
            {
                model = new PurchaseOrderBaseEditModel(RecordTypeEnum.PurchaseOrder);
                // the documents' purchased lines linked to POs (DependencyModel prepares the links, a new one ordering what
                // its line still needs; DependencyService makes the POs); the first PO made opens in its editor
                var dependencies = new DependencyModel();
                var links = new System.Collections.Generic.List<LinkedPO>();
                // Links from every docNo are gathered into one list, so lines from several
                // documents go to a single CreateLinkedPOs call.
                foreach (int docNo in docNos)
                {
                    dependencies.PrepareLinkedPOs(docNo, DataServiceHelper.GetRecordType(recordType));
                    foreach (var link in dependencies.LinkedPOs)
                    {
                        // A new link is given the quantity its line requires (QuantityRequired 5
                        // gives Quantity 5), while existing links keep their quantity.
                        if (link.IsNew)
                            link.Quantity = link.QuantityRequired;
                        links.Add(link);
                    }
                }
                var made = new DependencyService(model.AppSession).CreateLinkedPOs(links);
                // If no PO was made, a UIException with the NoItemsSelected message is shown on
                // the notification page.
                if (made.Count == 0)
                    throw new UIException(UIMsgs.CreateLinkedPO_NoItemsSelected);
                // Only the first PO made is loaded into the editor; any others are created but not
                // opened.
                model.LoadAll(made[0].DocNo);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null) return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notice) });

            // With no view name given, MVC renders the view named after this action.
            return View(model);
        }

        /// <summary>
        /// Loads order id into the editor with a new DocNo from DocNoHelper and an empty
        /// RecordInfo, so the copy is shown as unsaved; nothing is stored here.
        /// </summary>
        public ActionResult clone(int id)
        {
            Notification notice = null;
            PurchaseOrderBaseEditModel model = null;
            var session = SessionHelper.GetSessionInfo();
            var docNoHelper = new DocNoHelper(session);
            try
            {
                var svc = new SalesOrderService(session);

                model = new PurchaseOrderBaseEditModel(RecordTypeEnum.PurchaseOrder);
                model.LoadAll(id);
                model.Data.DocNo = docNoHelper.GetDocNo(true, id, RecordTypeEnum.PurchaseOrder);
                // A fresh RecordInfoDetail keeps the source's record info off the copy.
                model.Data.RecordInfo = new RecordInfoDetail();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null) return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notice) });
            // The TempData entries are set only on the success path, after the notice check, for
            // the Edit view to read.
            TempData["IsForClone"] = true;
            TempData["OriginalSODocNo"] = id;
            return View("~/Views/purchaseorder/Edit.cshtml", model);
        }


        [HttpPost][ValidateAntiForgeryToken]
        public ActionResult saveclone(FormCollection formCollection)
        {
            var model = new PurchaseOrderBaseEditModel(RecordTypeEnum.PurchaseOrder);
            Notification notice = null;

            var  newSONo = 0;
            var sessionInfo = SessionHelper.GetSessionInfo();
            var sOSvc = new PurchaseOrderService(sessionInfo);
            var docStatusProvider = new DocStatusService(sessionInfo);
            try
            {
                var rType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));
                model = new PurchaseOrderBaseEditModel(rType);
                var dateHelpr = new DateIntervalInfo(sessionInfo);
                var docNo = Convert.ToInt32(formCollection["DocNo"]);

                var originalSoDocNo = Convert.ToInt32(formCollection["OriginalSODocNo"]);

                // The source order is reloaded from the service by its number, not rebuilt from
                // posted data.
                var srcSO = sOSvc.LoadAll(originalSoDocNo);

                var newSO = new PurchaseOrder();
                // Common properties are copied first and the form is parsed afterwards, so posted
                // values overwrite the copied ones.
                ReflectionHelper.CopyCommonProperties(srcSO, newSO);

                // The custom field schema is loaded first, so CustomFieldDefinitions is filled
                // before ParseFormsCollection uses it.
                model.GetCustomFieldSchema();
                FormParsingHelper.ParseFormsCollection(newSO, formCollection,
                    model.CustomFieldDefinitions, null);
                // IsNew is true for the save and set back to false before CloneService receives
                // the document.
                newSO.IsNew = true;
                // The source's line items are copied into a separate list and handed to
                // CloneService only after the header has been saved and has a number.
                var originalItems = new System.Collections.Generic.List<LineItem>();
                originalItems.AddRange(srcSO.LineItems);


                dateHelpr.InitializeDates(newSO);
                sOSvc.SaveMode = SaveModeEnum.Normal;

                // The status is the purchase order's default status for
                // StatusTypeEnum.Unspecified, not the source's status.
                var tmpStatus = docStatusProvider.LoadDefault(RecordTypeEnum.PurchaseOrder, StatusTypeEnum.Unspecified);

                newSO.StatusRef = new EntityRef { Id = tmpStatus.Id };
                newSONo = sOSvc.Save(newSO).DocNo;
                newSO.IsNew = false;

                DataServiceHelperExtenstions.CloneService(newSO, originalItems, sessionInfo);
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            return RedirectToAction("Details", "purchaseorder", new { id = newSONo });
        }
    }
}
