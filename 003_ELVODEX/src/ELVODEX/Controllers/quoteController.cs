/*
 * Serves the quote pages of a sales-document web UI. It loads, adds, edits, clones and converts
 * quotes through SalesOrderBaseDisplayModel and SalesOrderBaseEditorModel, and renders the shared
 * salesorder views. Each action does its work inside a try block. Any exception is logged and
 * turned into a Notification, and a non-null notice sends the user to the notification page by a
 * session id; the two form posts Edit and saveclone instead render the notification partial in
 * place. Successful saves redirect to a Details action with the resulting DocNo. Cloning takes two
 * requests: clone(id) sets TempData for the edit view, and saveclone expects the source number in
 * the posted OriginalSODocNo field.
 */
using FenneNix;
using static FenneNix.Loggers;
using Resources;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class quoteController : RenderToStringController
    {
        // GET: quote
        public ActionResult Index()
        {
            // The quote Index has no page of its own; it redirects to the generic list action and
            // passes the record type's name as the id.
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.Quote.ToString() });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification vNotice = null;
            // An id of 0 is rejected before any model is built: the invalid-id notice is stored in
            // session, and its session id goes to the notification page.
            if (id == 0)
            {
                vNotice = SessionHelper.GetNotification(new Exception(UIMsgs.InvalidId), LayoutEnum.Public);
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            SalesOrderBaseDisplayModel vModel = null;
            try
            {
                vModel = new SalesOrderBaseDisplayModel(RecordTypeEnum.Quote);
                vModel.LoadAll(id);
                // A DocNo of 0 after loading is taken as a deleted or absent quote. Throwing here
                // sends that case through the same catch and notification path as a load failure.
                if (vModel.Data.DocNo == 0) { throw new Exception(string.Format(UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Quote), id)); }
                // The title joins the record type's display value and the document number; for
                // DocNo 1042 it ends in " - 1042".
                vModel.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Quote) + " - " + vModel.Data.DocNo;
                var menu = UIHelper.GetMenu(68);
                // The menu fetched just above is passed to SetShowEdit together with false.
                vModel.SetShowEdit(menu, false);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            // vNotice can only be set in the catch, since the zero-id case has already returned.
            if (vNotice != null)
            {
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            // Quotes reuse the sales-order Details view, and the model's record type is what marks
            // them as quotes.
            return View("~/Views/salesorder/Details.cshtml", vModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        // POST: /quote/Edit/5
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification vNotice = null;
            int recordNo = 0;
            try
            {
                // The record type comes from the posted recordTypeId field, not from a fixed
                // Quote, so this post saves whatever type GetRecordType returns. A non-numeric
                // value throws FormatException and ends up in the catch.
                var recordType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));
                var editorModel = new SalesOrderBaseEditorModel(recordType);
                // SaveData returns the saved record's number, and the final redirect uses it.
                recordNo = editorModel.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (vNotice != null)
            {
                var vModel = new NotificationModel() { Notice = vNotice };
                // On failure the notice is rendered in place as a partial view instead of a
                // redirect to the notification page.
                return PartialView("~/Views/notification/Index.cshtml", vModel);
            }
            // Success always goes to quote Details, whatever record type was posted.
            return RedirectToAction("Details", "quote", new { id = recordNo });
        }

        [HttpGet]
        public ActionResult Add()
        {
            Notification vNotice = null;
            SalesOrderBaseEditorModel vModel = null;
            try
            {
                vModel = new SalesOrderBaseEditorModel(RecordTypeEnum.Quote);
                // CheckRole runs before anything else is built; if it throws, the user lands on
                // the notification page and no view is built.
                vModel.CheckRole(true);
                vModel.DisplayContainers = new List<DisplayContainer>();
                vModel.LoadQuickLinks();
                //add customer header
                var customerContainer = new PropertiesContainer();
                customerContainer.DisplayOrder = 1;
                customerContainer.DisplayUnits = new List<DisplayUnit>();
                customerContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "CustomerRef", ShowLabel = false });
                vModel.DisplayContainers.Add(customerContainer);

                vModel.LoadPropertyUnits(LayoutTypeEnum.SalesOrder);

                // Data starts as an empty Quote. The customer is picked on this form and then
                // posted to Add(int docNo).
                vModel.Data = new Quote();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // Unlike the other GET actions, this notice is switched to layout None after it is
                // created.
                vNotice.Layout = LayoutEnum.None;
            }
            if (vNotice != null)
            {
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            return View("~/Views/salesorder/Add.cshtml", vModel);
        }

        [ValidateAntiForgeryToken]
        public ActionResult Add(int docNo)
        {
            Notification vNotice = null;
            SalesOrderBaseEditorModel vModel = null;
            try
            {
                vModel = new SalesOrderBaseEditorModel(RecordTypeEnum.Quote);
                // The posted CustomerRef must be an integer; otherwise int.Parse throws and the
                // notification path is taken.
                var customerId = int.Parse(Request.Form["CustomerRef"]);
                // The customer is applied before LoadAll, which is the same order AddFromCustomer
                // uses.
                vModel.ApplyCustomer(customerId);
                vModel.LoadAll(docNo);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (vNotice != null)
            {
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            return View("~/Views/salesorder/Edit.cshtml", vModel);
        }

        [HttpGet]
        // GET: /quote/Edit/5
        public ActionResult Edit(int id = 0)
        {
            Notification vNotice = null;
            SalesOrderBaseEditorModel vModel = null;
            try
            {
                vModel = new SalesOrderBaseEditorModel(RecordTypeEnum.Quote);
                vModel.LoadAll(id);
                // Read-only quotes never reach the edit view. The notice maps the "{status}"
                // placeholder to the quote's Details URL.
                if (vModel.Data.IsReadOnly)
                {
                    vNotice = vModel.GetReadOnlyNote();
                    vNotice.Links = new Dictionary<string, string>();
                    vNotice.Links.Add("{status}", Url.Action("Details", "quote", new { id = vModel.Data.DocNo }));
                    var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                    // This return leaves from inside the try, so the notice check after the catch
                    // does not run for read-only quotes.
                    return RedirectToAction("Index", "notification", new { id = vNSID });
                }
                // The title has the same shape as in Details: display value, " - ", DocNo.
                vModel.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Quote) + " - " + vModel.Data.DocNo;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (vNotice != null)
            {
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            return View("~/Views/salesorder/Edit.cshtml", vModel);
        }

        [HttpGet]
        public ActionResult AddFromCustomer(int custId)
        {
            Notification vNotice = null;
            SalesOrderBaseEditorModel vModel = null;
            try
            {
                vModel = new SalesOrderBaseEditorModel(RecordTypeEnum.Quote);
                vModel.ApplyCustomer(custId);
                // LoadAll(0) loads a document with number 0 after the customer from custId has
                // been applied.
                vModel.LoadAll(0);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (vNotice != null)
            {
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            return View("~/Views/salesorder/Edit.cshtml", vModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ConvertToSalesOrder(int id, string customerPO = "")
        {
            Notification vNotice = null;
            int recordNo = 0;
            try
            {
                // The AppPageModel is created here only to supply AppSession to QuoteService; the
                // lead checks below use SessionHelper.GetSessionInfo() instead.
                AppPageModel pageModel = new AppPageModel();
                QuoteService qsvc = new QuoteService(pageModel.AppSession);
                // The quote is read from session state, keyed by id and the Quote record type,
                // instead of being loaded through the service.
                Quote quote = (Quote)SessionHelper.GetDocFromSessionState(id, RecordTypeEnum.Quote);
                //convert lead to customer here
                if (new CustomerOrLeadService(SessionHelper.GetSessionInfo()).IsLead(quote.CustomerRef.Id))
                    new LeadService(SessionHelper.GetSessionInfo()).ConvertToCustomer(quote.CustomerRef.Id);
                
                // A null or empty customerPO leaves the quote's existing purchase order value
                // unchanged.
                if (!string.IsNullOrEmpty(customerPO))
                    quote.CustomerPO = customerPO;
                // Only the DocNo of the sales order returned by ConvertToSalesOrder is kept; it
                // drives the redirect to salesorder details.
                recordNo = qsvc.ConvertToSalesOrder(quote).DocNo;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (vNotice != null)
            {
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            return RedirectToAction("details", "salesorder", new { id = recordNo });
        }
        public ActionResult clone(int id)
        {
            Notification vNotice = null;
            SalesOrderBaseEditorModel vModel = null;
            FenneNix.SessionInfo sessionInfo = SessionHelper.GetSessionInfo();
            var dnh = new DocNoHelper(sessionInfo);
            try
            {
                SalesOrderService sos = new SalesOrderService(sessionInfo);
                vModel = new SalesOrderBaseEditorModel(RecordTypeEnum.Quote);
                vModel.LoadAll(id);
                // The loaded copy gets a number from GetDocNo(true, id, Quote), and its RecordInfo
                // is replaced with a new RecordInfoDetail, so the source's document number and
                // record info do not carry into the editor.
                vModel.Data.DocNo = dnh.GetDocNo(true, id, RecordTypeEnum.Quote);
                vModel.Data.RecordInfo = new RecordInfoDetail();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (vNotice != null)
            {
                var vNSID = SessionHelper.SaveNotificationInSession(vNotice);
                return RedirectToAction("Index", "notification", new { id = vNSID });
            }
            // These TempData entries survive into the next request, so the edit view can tell a
            // clone from an ordinary edit and carry the source number.
            TempData["IsForClone"] = true;
            TempData["OriginalSODocNo"] = id;
            return View("~/Views/salesorder/Edit.cshtml", vModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult saveclone(FormCollection formCollection)
        {
            SalesOrderBaseEditorModel editorModel = new SalesOrderBaseEditorModel(RecordTypeEnum.Invoice);
            Notification vNotice = null;
            int recId = 0;
            var sessionInfo = SessionHelper.GetSessionInfo();
            var qs = new QuoteService(sessionInfo);
            var ds = new DocStatusService(sessionInfo);
            try
            {
                var recordType = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));
                editorModel = new SalesOrderBaseEditorModel(recordType);
                var dis = new FenneNix.DateIntervalInfo(sessionInfo);
                Convert.ToInt32(formCollection["DocNo"]);
                var soDocNo = Convert.ToInt32(formCollection["OriginalSODocNo"]);
                // The source quote is reloaded through QuoteService by its posted number. Values
                // not taken from the form come from this loaded copy, not from the editor.
                var originalSO = qs.LoadAll(soDocNo);
                var newSO = new Quote();
                // Common properties are copied first and the form is parsed afterwards, so posted
                // values override the source's. GetCustomFieldSchema must run before parsing
                // because the parser receives CustomFieldDefinitions.
                ReflectionHelper.CopyCommonProperties(originalSO, newSO);
                editorModel.GetCustomFieldSchema();
                FormParsingHelper.ParseFormsCollection(newSO, formCollection, editorModel.CustomFieldDefinitions, null);
                // The copy gets an empty linked-document reference and is marked new for the save.
                newSO.LinkedDocRef = new LinkedDocInfo();
                newSO.IsNew = true;
                // The source's line items are gathered into a separate list before saving, and
                // that list is handed to CloneService afterwards.
                var lis = new List<LineItem>();
                lis.AddRange(originalSO.LineItems);
                dis.InitializeDates(newSO);
                // The save mode is set to SaveWithChildren before Save is called, and the status
                // reference is set to the default Processing status for quotes.
                qs.SaveMode = FenneNix.SaveModeEnum.SaveWithChildren;
                var defstatus = ds.LoadDefault(RecordTypeEnum.Quote, StatusTypeEnum.Processing); // a new quote's first status
                newSO.StatusRef = new EntityRef() { Id = defstatus.Id };
                recId = qs.Save(newSO).DocNo;
                // IsNew is cleared once Save has returned a DocNo, and only then is CloneService
                // called with the source line items and the session.
                newSO.IsNew = false;
                newSO.CloneService(lis, sessionInfo);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                vNotice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                vNotice.Layout = LayoutEnum.None;
            }
            if (vNotice != null)
            {
                var vModel = new NotificationModel() { Notice = vNotice };
                return PartialView("~/Views/notification/Index.cshtml", vModel);
            }
            // Success redirects to quote Details using the DocNo returned by Save, not the number
            // of the source quote.
            return RedirectToAction("Details", "quote", new { id = recId });
        }
    }
}
