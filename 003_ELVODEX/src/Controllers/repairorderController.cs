/*
 * Handles the web pages and AJAX calls for repair orders: adding, editing and showing an order,
 * editing its line items, problem codes and item components, and running follow-up actions on a
 * line. Full-page actions build an edit or display model and call LoadAll or SaveData. When a step
 * throws, they log the error, turn it into a Notification, store that in session and redirect to
 * the notification controller. AJAX actions return JSON or partial views, and report a failure by
 * returning the notification itself. Details stores the loaded order through
 * SessionHelper.SaveDocInSessionState. UpdateShipMethod, deleteRepairOrderItem, allocate,
 * createlinkedDoc, getWarrantyTypeAndDate and getDocHtml fetch a document from session state by
 * doc number and record type. Those that change it write it back, so they depend on an earlier
 * call having stored that document.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using RazorEngine;
using RazorEngine.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Derives from RenderToStringController, which provides the RenderPartialViewToString call
    /// that getDocHtml uses to build list HTML inside a JSON reply.
    /// </summary>
    public class repairorderController : RenderToStringController
    {

        public ActionResult Index()
        {
            // Has no page of its own and sends the browser to the "fl" action of the lists
            // controller. The id is the enum name, so RecordTypeEnum.RepairOrder becomes
            // "RepairOrder".
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.RepairOrder.ToString() });
        }

        /// <summary>
        /// First step of creating an order: shows a small editor that asks only for the customer.
        /// The full editor comes from the posted Add(int docNo).
        /// </summary>
        [HttpGet]
        public ActionResult Add()
        {
            Notification notice = null;
            RepairOrderBaseEditModel model = null;

            try
            {
                model = new RepairOrderBaseEditModel(RecordTypeEnum.RepairOrder);
                // Runs before any layout is built. If any step in this block throws, the catch
                // below turns it into a notification and the model is never rendered.
                model.CheckRole(true);
                model.DisplayContainers = new List<DisplayContainer>();
                // A single properties container with one cell at column 1, row 1 holds the
                // customer reference, with its label hidden. This layout is what limits the first
                // step to picking a customer.
                model.DisplayContainers.Add(
                    new PropertiesContainer()
                    {
                        DisplayOrder = 1,
                        DisplayUnits = new List<DisplayUnit>()
                        {
                            new DisplayProperty(){ Column =1, Row = 1, PropertyName = nameof(RepairOrder.CustomerRef), ShowLabel = false,},
                        },
                    }
                );
                model.LoadQuickLinks();
                model.LoadPropertyUnits(LayoutTypeEnum.Editor);
                // Data is set after the layout and quick links are loaded, so the view receives an
                // empty RepairOrder to bind the customer field to.
                model.Data = new RepairOrder();
            }
            catch (Exception exc)
            {
                // Failure handling used across the controller: log the exception, convert it to a
                // Notification, and set Layout to None.
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                // The notification is saved in session under an id, and the notification
                // controller reads it back by that id. The half-built model is dropped.
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            return View(model);
        }

        /// <summary>
        /// Second step of creating an order: loads the editor for docNo using the choices made in
        /// the first step, and renders it with the Edit view.
        /// </summary>
        [ValidateAntiForgeryToken]
        public ActionResult Add(int docNo)
        {
            Notification notice = null;
            RepairOrderBaseEditModel model = null;

            try
            {
                string isInternal = Request.Form["IsInternal"];
                // Per the HTML form standard, a checked checkbox with no value attribute posts
                // "on", and an unchecked one posts nothing. A missing field (null) therefore means
                // not internal.
                bool _isInternal = (isInternal != null && isInternal == "on");

                model = new RepairOrderBaseEditModel(RecordTypeEnum.RepairOrder);
                // The flag is set before LoadAll runs, so anything LoadAll reads from IsInternal
                // sees the posted value.
                model.IsInternal = _isInternal;
                model.LoadAll(docNo);

                // Only external orders need a customer. For internal ones, CustomerRef is left as
                // LoadAll set it.
                if (!_isInternal)
                {
                    // int.Parse throws if the field is missing or not numeric. The catch turns
                    // that into a notification, so an external order cannot go on without a
                    // customer id.
                    int customerId = int.Parse(Request.Form[nameof(SalesDoc.CustomerRef)]);
                    var customer = new CustomerOrLeadService(SessionHelper.GetSessionInfo()).Load(customerId);
                    // A lead must be converted to a customer before it can get a repair order.
                    // Throwing here reuses the common notification path with the ConvertToCustomer
                    // message.
                    if (customer.IsLead)
                    {
                        throw new Exception(Resources.UIMsgs.ConvertToCustomer);
                    }

                    // Only the id is set on the reference, from the posted value that the lookup
                    // above just checked.
                    model.Data.CustomerRef = new EntityRef() { Id = customerId };
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            return View("Edit", model);
        }

        /// <summary>
        /// Opens the editor for an existing order. Unlike Add, it skips CheckRole and the
        /// customer-only layout and relies on LoadAll alone.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification notice = null;
            RepairOrderBaseEditModel model = null;

            try
            {
                model = new RepairOrderBaseEditModel(RecordTypeEnum.RepairOrder);
                model.LoadAll(id);

            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }

            return View(model);
        }

        /// <summary>
        /// Saves the editor form and opens the saved order's Details page.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification notice = null;
            int docNo = 0;

            try
            {
                // The record type comes from a hidden field. Convert.ToInt32 turns a missing
                // (null) value into 0 instead of throwing, so a missing field reaches
                // GetRecordType as 0.
                var recordType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));
                RepairOrderBaseEditModel model = new RepairOrderBaseEditModel(recordType);
                // SaveData returns the doc number that the redirect below uses. On failure docNo
                // stays 0, but that path returns early.
                docNo = model.SaveData(formCollection);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
            {
                // Unlike the GET actions, a failed save returns the notification view as a partial
                // in the same response instead of redirecting.
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return RedirectToAction("Details", "repairorder", new { id = docNo });
        }

        /// <summary>
        /// Shows an order read-only, and stores it in session for the AJAX actions that act on it
        /// afterwards.
        /// </summary>
        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notice = null;
            // Id 0 is rejected before any loading, with the same redirect-to-notification path the
            // catch uses.
            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId));
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            RepairOrderBaseDisplayModel model = null;

            try
            {
                model = new RepairOrderBaseDisplayModel();
                model.LoadAll(id);
                // This session copy is the one later calls read through GetDocFromSessionState and
                // then change.
                SessionHelper.SaveDocInSessionState(model.Data);
                // The title is the record type's display name, " - ", then the doc number, e.g.
                // DocNo 57 gives "<display name> - 57".
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.RepairOrder) + " - " + model.Data.DocNo;

                // A load that returns DocNo 0 is reported as a deleted record, with the type's
                // display name and the requested id placed in the message.
                if (model.Data.DocNo == 0)
                {
                    throw new Exception(string.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.RepairOrder), id));
                }
                // SetShowEdit is given the menu fetched with this fixed id, together with false.
                Menu menu = UIHelper.GetMenu(181);
                model.SetShowEdit(menu, false);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            return View(model);
        }

        /// <summary>
        /// Each of these three wrappers fixes the child record type passed to ChildList: line
        /// items, problem codes and history.
        /// </summary>
        public PartialViewResult ItemChildList(int parentType, int nameId)
        {
            return ChildList(parentType, nameId, RecordTypeEnum.RepairOrderLineItemBaseList);
        }
        public PartialViewResult CodeChildList(int parentType, int nameId)
        {
            return ChildList(parentType, nameId, RecordTypeEnum.RepairOrderItemProblemCodeBaseList);
        }

        public PartialViewResult HistoryChildList(int parentType, int nameId)
        {
            return ChildList(parentType, nameId, RecordTypeEnum.RepairOrderHistoryBaseList);
        }

        /// <summary>
        /// Returns a pop-up list of child records of type rType that belong to parent nameId,
        /// rendered with the shared child-list partial.
        /// </summary>
        public PartialViewResult ChildList(int parentType, int nameId, RecordTypeEnum rType)
        {
            INCList list = null;
            Notification notice = null;
            try
            {
                // This is the only call outside the inner try. If it throws, the outer catch
                // reports InvalidRecordType in place of the original message.
                var pType = DataServiceHelper.GetRecordType(parentType);
                try
                {
                    list = ListModelHelper.GetListModel(rType);
                    list.ParentId = nameId;
                    list.LayoutType = LayoutTypeEnum.PopUp;
                    // List parameters are loaded before LoadListData, which fetches the rows.
                    list.LoadListParameters(false);
                    list.LoadListData();
                }
                catch (Exception exc)
                {
                    // Failures while building or loading the list keep their own message, unlike
                    // the outer catch.
                    ApplicationLogger.Error(exc, exc.Message);

                    notice = SessionHelper.GetNotification(exc);
                    notice.Layout = LayoutEnum.None;
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType));
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
            { return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice }); }

            return PartialView("~/Views/Shared/_ChildList.cshtml", list);
        }

        /// <summary>
        /// Applies a change to the shipping fields of the order held in session, recalculates it,
        /// saves it, and returns JSON 1 on success or the notification on failure.
        /// </summary>
        public JsonResult UpdateShipMethod(FormCollection formCollection)
        {
            Notification notice = null;
            AppPageModel pageModel = null;

            try
            {
                pageModel = new AppPageModel(true, false);
                int tranType = Convert.ToInt32(formCollection["TranType"]);
                int docNo = Convert.ToInt32(formCollection[nameof(RepairOrder.DocNo)]);
                // An empty or missing field defaults to 0 instead of failing the conversion. The
                // same applies to the ship amount below.
                var shipMethodId = !string.IsNullOrEmpty(formCollection[nameof(RepairOrder.ShipMethodRef)]) ? 
                    Convert.ToInt32(formCollection[nameof(RepairOrder.ShipMethodRef)]) : 0;

                // Convert.ToDecimal parses with the server's current culture.
                decimal shipEst = !string.IsNullOrEmpty(formCollection[nameof(RepairOrder.ShipAmount)]) ? 
                    Convert.ToDecimal(formCollection[nameof(RepairOrder.ShipAmount)]) : 0;

                // A shipping estimate needs a ship method. Example: ShipAmount "12.50" with an
                // empty ShipMethodRef gives shipEst 12.50 and shipMethodId 0, which throws.
                if (shipEst > 0 && shipMethodId == 0)
                {
                    throw new Exception(ValidationErrors.ShippingEstimatorRequiredShipMethod);
                }

                RecordTypeEnum rType = DataServiceHelper.GetRecordType(tranType);
                var sessDoc = SessionHelper.GetDocFromSessionState(docNo, rType);
                // The session document gets the current request's AppSession before it is changed
                // and saved.
                sessDoc.AppSession = pageModel.AppSession;
                // Posted fields are copied onto the session document, then Calculate runs, so the
                // save uses recalculated values.
                FormParsingHelper.ParseAndUpdateWithFormCollection(sessDoc, formCollection, null);
                sessDoc.Calculate();
                var service = DataServiceHelper.GetService(rType, pageModel.AppSession);
                service.Save(sessDoc);
                // After the save, the changed document is written back to session so later calls
                // see it.
                SessionHelper.SaveDocInSessionState(sessDoc);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(1, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the line-item editor as a partial. nameId is the parent passed with the item id
        /// to the model constructor.
        /// </summary>
        public PartialViewResult EditRepairOrderItem(int id, int nameId)
        {
            RepairOrderItemEditModel model = null;
            Notification notice = null;

            try
            {
                model = new RepairOrderItemEditModel(nameId, id);
                model.LoadAll(id);
                model.PageTitle = Resources.MiscLabels.ItemEditor;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
                // This action returns the notification partial from inside the catch, without a
                // separate check after it.
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }
            return PartialView(model);
        }

        /// <summary>
        /// Returns a line item's data as JSON for the client editor. Linked documents are added
        /// only when asked for.
        /// </summary>
        public JsonResult GetRepairOrderItem(int nameId, int id = 0, bool withLinks = false)
        {
            RepairOrderItemEditModel model = null;
            Notification notice = null;
            try
            {
                model = new RepairOrderItemEditModel(nameId, id);
                model.LoadData(id);
                // Linked documents are listed only when withLinks is true and id is not 0. With
                // the default id of 0, the list is skipped.
                if (withLinks && id != 0)
                {
                    var linkedDocService = new RepairOrderLineItemLinkedDocService(model.AppSession);
                    model.Data.LinkedDocs = linkedDocService.List(id);
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a line item and always returns a notification, whether the save worked or failed.
        /// </summary>
        public JsonResult SaveRepairOrderItem(FormCollection formCollection)
        {
            Notification notice = null;
            int newId = 0;

            try
            {
                var model = new RepairOrderItemEditModel();
                newId = model.SaveData(formCollection);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice == null)
            {
                // A success is reported through the same notification type, built from the
                // RecordUpdated message and carrying the new id. The failure notice does not get
                // NewId set.
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated));
                notice.NewId = newId;
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the problem-code editor as a partial, loaded with id 0.
        /// </summary>
        public PartialViewResult EditRepairOrderItemProblemCode(int id, int nameId)
        {
            RepairOrderItemProblemCodeEditModel model = null;
            Notification notice = null;

            try
            {
                model = new RepairOrderItemProblemCodeEditModel();
                model.LoadAll(0);
                model.PageTitle = Resources.MiscLabels.ItemEditor;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }
            return PartialView(model);
        }

        public JsonResult GetRepairOrderItemProblemCode(int nameId, int id = 0)
        {
            RepairOrderItemProblemCodeEditModel model = null;
            Notification notice = null;
            try
            {
                model = new RepairOrderItemProblemCodeEditModel();
                // The parent id is set on the model before loading and again on Data afterwards,
                // so the returned record always carries nameId.
                model.ParentId = nameId;
                model.LoadData(id);
                model.Data.ParentId = nameId;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a problem code and, like SaveRepairOrderItem, always returns a notification, with
        /// NewId set on success.
        /// </summary>
        public JsonResult SaveRepairOrderItemProblemCode(FormCollection formCollection)
        {
            Notification notice = null;
            int newId = 0;

            try
            {
                var model = new RepairOrderItemProblemCodeEditModel();
                newId = model.SaveData(formCollection);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated));
                notice.NewId = newId;
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns one page of a session document's line items as a JSON list model whose HTML
        /// property holds the rendered table or columns.
        /// </summary>
        public JsonResult getDocHtml(NCListJson info)
        {
            Notification notice = null;
            // dynamic is used because ListModelHelper may return different list model types.
            // Members such as Pagings, ItemsList and HTML are resolved at run time.
            dynamic list = null;
            try
            {
                try
                {
                    list = ListModelHelper.GetListModel(info.Type, info);
                    list.ReloadListParameters();
                    // The parent document comes from session by ParentId and ParentType, not from
                    // storage, so unsaved changes held in session show in the page.
                    var sessDoc = SessionHelper.GetDocFromSessionState(info.ParentId, info.ParentType);
                    var service = DataServiceHelper.GetService(info.ParentType, SessionHelper.GetSessionInfo());
                    list.Pagings = info.Pagings;

                    if (info.GetLastLine)
                    {
                        // This runs before the page fetch below, so any change it makes to the
                        // paging applies to that fetch.
                        service.UpdatePagingForLastLine(sessDoc, info.Pagings, info.Filters);
                    }

                    // The service result is cast to IEnumerable<LineItem>. A result of any other
                    // type throws here and becomes the inner catch's notification.
                    list.ItemsList = ((IEnumerable<LineItem>)service.GetListWithPaging(sessDoc, info.Pagings, info.Filters)).ToList();
                    list.ParentId = info.ParentId;
                    list.ParentType = info.ParentType;
                }
                catch (Exception exc)
                {
                    ApplicationLogger.Error(exc, exc.Message);
                    // Here the notification is built directly from the exception message, not
                    // through SessionHelper.GetNotification.
                    notice = new Notification() { Message = exc.Message, Layout = LayoutEnum.None };
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = new Notification() { Message = ValidationErrors.InvalidRecordType, Layout = LayoutEnum.None };
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            // LoadTableDiv picks the full table partial. Otherwise only the column partial is
            // rendered into HTML.
            if (info.LoadTableDiv)
            {
                list.HTML = RenderPartialViewToString("~/Views/Shared/_listTable.cshtml", list);
            }
            else
            {
                list.HTML = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", list);
            }
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Opens the editor for a line item's components on a repair order.
        /// </summary>
        public ActionResult EditRepairItemComponent(int tranType, int docNo, int lineId, int itemId)
        {
            Notification notice = null;
            // The request is rejected only when both lineId and itemId are 0.
            if (lineId == 0 && itemId == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId));
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            RepairOrderItemComponentEditModel model = null;

            try
            {
                model = new RepairOrderItemComponentEditModel(EnumHelper<RecordTypeEnum>.ParseInt(tranType), docNo, lineId);
                model.LoadAll(lineId);
                // The second format argument joins the order type's display name, a space and the
                // doc number, e.g. DocNo 57 gives "<display name> 57".
                model.PageTitle = string.Format(Resources.MiscLabels.LineItemEditFor,
                                         EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.RepairOrderLineItem),
                                         EnumHelper<RecordTypeEnum>.GetDisplayValue(model.TranType)
                                             + " " + model.DocNo.ToString());

            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            }
            return View(model);
        }

        /// <summary>
        /// Saves the component editor and opens the order's Details page.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditRepairItemComponent(FormCollection formCollection)
        {
            Notification notice = null;
            int docNo = 0;

            try
            {
                // Missing fields convert to 0 through Convert.ToInt32. The line id is read from
                // the form field "Id".
                var _docNo = Convert.ToInt32(formCollection["docNo"]);
                var tranType = EnumHelper<RecordTypeEnum>.ParseInt(Convert.ToInt32(formCollection["tranType"]));
                var lineId = Convert.ToInt32(formCollection["Id"]);
                RepairOrderItemComponentEditModel model = new RepairOrderItemComponentEditModel(tranType, _docNo, lineId);
                model.SaveData(formCollection);
                // docNo is set only after SaveData returns, and the redirect uses it only when no
                // notification was raised.
                docNo = _docNo;

            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return RedirectToAction("Details", "repairorder", new { id = docNo });
        }

        /// <summary>
        /// Returns a problem code's description for the given id, or the notification if loading
        /// fails.
        /// </summary>
        public JsonResult GetProblemCodeDescription(int codeId)
        {
            Notification notice = null;
            string description = "";
            try
            {
                description = new ProblemCodeService(SessionHelper.GetSessionInfo()).Load(codeId).Description;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(description, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes a line from the order held in session and writes the order back to session. No
        /// service save is called here.
        /// </summary>
        public JsonResult deleteRepairOrderItem(int id, int docNo, int tranType)
        {
            Notification notice = null;
            AppPageModel pageModel = null;
            try
            {
                pageModel = new AppPageModel(true, false);
                // The cast throws if the session document for that doc number and type is not a
                // RepairOrder. The catch reports that with the exception's message.
                var sessDoc = (RepairOrder)SessionHelper.GetDocFromSessionState(docNo, EnumHelper<RecordTypeEnum>.ParseInt(tranType));
                sessDoc.AppSession = pageModel.AppSession;
                sessDoc.DeleteRepairOrderLineItem(id);
                SessionHelper.SaveDocInSessionState(sessDoc);
                // Success and failure both return a notification. The success one has Type
                // SaveResult and the failure one leaves Type unset.
                notice = new Notification() { Message = Resources.UIMsgs.RecordDeleted, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = new Notification() { Message = exc.Message, Layout = LayoutEnum.None };
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the RMA type with the given id as JSON, or the notification if loading fails.
        /// </summary>
        public JsonResult getRepairType(int id)
        {
            Notification notice = null;
            RMAType repairType = null;

            try
            {
                var pageModel = new AppPageModel(true, false);
                repairType = new RMATypeService(pageModel.AppSession).Load(id);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(repairType, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes the values to ROIModelHelper.SetROIVars and returns 1 if it does not throw.
        /// </summary>
        [HttpGet]
        public JsonResult setROIVars(int docNo, int itemId, int locId, int binId, int isInternal)
        {
            Notification notice = null;
            int result = 0;
            try
            {
                ROIModelHelper.SetROIVars(docNo, itemId, locId, binId, isInternal);
                result = 1;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns a warranty type id and date for an item and lot/serial number, using the
        /// customer of the order held in session.
        /// </summary>
        [HttpGet]
        public JsonResult getWarrantyTypeAndDate(int docNo, int itemId, string lotSer)
        {
            Notification notice = null;
            FillLotOrSerial fill = null;
            try
            {
                var lineItemService = new RepairOrderLineItemService(new AppPageModel(true, false).AppSession);
                // as yields null when the session document is not a RepairOrder. Reading
                // IsInternal on null then throws, and the catch reports it.
                var sessDoc = SessionHelper.GetDocFromSessionState(docNo, RecordTypeEnum.RepairOrder) as RepairOrder;
                // Internal orders have no customer to look up, so fill stays null and the reply is
                // JSON null.
                if (!sessDoc.IsInternal)
                {
                    fill = lineItemService.GetWarrantyTypeAndDate(sessDoc.CustomerRef.Id, itemId, lotSer);
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            if (fill == null)
            {
                return Json(null, JsonRequestBehavior.AllowGet);
            }

            // ToShortDateString formats with the server's current culture, so the date text
            // depends on that setting.
            return Json(new { warrantyTypeId = fill.WarrantyTypeRef, warrantyDate = fill.Date.ToShortDateString() }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Runs Allocate for one line of the order held in session, stores the order back, and
        /// returns Allocate's bool result.
        /// </summary>
        public JsonResult allocate(int docNo, int tranType, int roiId)
        {
            Notification notice = null;
            bool result = false;
            try
            {
                var pageModel = new AppPageModel(true, false);

                RecordTypeEnum _rType = DataServiceHelper.GetRecordType(tranType);
                var _sessDoc = SessionHelper.GetDocFromSessionState(docNo, _rType) as RepairOrder;
                _sessDoc.AppSession = pageModel.AppSession;
                // The order in session is changed by Allocate and then saved back to session.
                result = _sessDoc.Allocate(roiId, true);
                SessionHelper.SaveDocInSessionState(_sessDoc);

            }
            catch (Exception exc)
            {
                notice = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Creates a follow-up document from one line of the order held in session. trantype picks
        /// the kind of document, and the reply is a message with the new doc number.
        /// </summary>
        public JsonResult createlinkedDoc(int trantype, int docNo, int roiId)
        {
            Notification notice = null;
            string result = string.Empty;
            try
            {
                // roiId 0 creates nothing and returns the RecordDeleted message as the result.
                if (roiId != 0)
                {
                    IDoc createDoc = null;

                    var pageModel = new AppPageModel(true, false);
                    var sessDoc = SessionHelper.GetDocFromSessionState(docNo, RecordTypeEnum.RepairOrder) as RepairOrder;
                    var roservice = new RepairOrderService(pageModel.AppSession);
                    var rType = EnumHelper<RecordTypeEnum>.ParseInt(trantype);
                    // Four record types are handled: SalesOrder makes a replacement sales order,
                    // and VendorReturn, CustomerReturn and WriteOff call their matching service
                    // methods. Any other type throws NotSupportedException, which returns a
                    // notification.
                    switch (rType)
                    {
                        case RecordTypeEnum.SalesOrder:
                            createDoc = roservice.CreateReplacementSalesOrder(sessDoc, roiId);
                            break;

                        case RecordTypeEnum.VendorReturn:
                            createDoc = roservice.IssueVendorReturn(sessDoc, roiId);
                            break;

                        case RecordTypeEnum.CustomerReturn:
                            createDoc = roservice.IssueCustomerReturn(sessDoc, roiId);
                            break;

                        case RecordTypeEnum.WriteOff:
                            createDoc = roservice.WriteOff(sessDoc, roiId);
                            break;

                        default:
                            throw new NotSupportedException();
                    }
                    pageModel = new AppPageModel(true, false);
                    // Each service call receives sessDoc, so the order is written back to session
                    // after the document is created.
                    SessionHelper.SaveDocInSessionState(sessDoc);
                    // If the service returns null, result stays an empty string and that is what
                    // the JSON carries.
                    if (createDoc != null)
                    {

                        // The message holds the created type's display name and the new document's
                        // doc number.
                        result = string.Format(Resources.UIMsgs.RecordHasBeenCreated, EnumHelper<RecordTypeEnum>.GetDisplayValue(rType), createDoc.DocNo);
                    }
                }
                else
                {
                    result = ValidationErrors.RecordDeleted;
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }
    }
}
