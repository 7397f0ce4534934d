/*
 * Handles customer records: it sends the index to the shared list page, shows and edits a
 * customer, and exposes JSON calls for loading, saving, customer types, document line items and
 * open-document checks. Because an id may belong to a lead, the page actions first ask
 * CustomerOrLeadService and send leads to the lead controller. Pages build a
 * CustomerBaseDisplayModel or CustomerBaseEditorModel for RecordTypeEnum.CustomerWithInvoice, load
 * it and render a view. Failures are logged, wrapped in a Notification, and then either redirected
 * through a session token or returned as JSON. The two small classes at the end are the JSON
 * shapes exchanged with the client.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using static FenneNix.Loggers;
using FenneNix.Resources;

namespace ELVODEX.Controllers
{
    public class customerController : Controller
    {
        /// <summary>
        /// This page has no view of its own. The lists controller shows customers, selected by the
        /// record type's name.
        /// </summary>
        [HttpGet]
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { recordType = RecordTypeEnum.Customer.ToString() });
        }
        // Display Details
        [HttpGet]
        public ActionResult Details(int id,bool isForCRMCeneter=false)
        {
            // isForCRMCeneter keeps a lead id on this customer page instead of redirecting, and it
            // is copied onto the model. An id of 0 is rejected before any service call and
            // reported through the notification page.
            Notification notice = null;

            if (id == 0)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }

            CustomerBaseDisplayModel model = null;

            try
            {
                CustomerOrLeadService svr = new CustomerOrLeadService(SessionHelper.GetSessionInfo());
                // A lead id is sent to the lead controller's Details unless the CRM-center flag is
                // set.
                if (svr.IsLead(id) && !isForCRMCeneter)
                    return RedirectToAction("Details", "lead", new { id = id });

                model = new CustomerBaseDisplayModel(RecordTypeEnum.CustomerWithInvoice);
                model.IsForCRMCenter = isForCRMCeneter;
                model.LoadAll(id);
                
                // The title joins the customer class name with the loaded FullName, so it depends
                // on LoadAll having filled Data first.
                model.PageTitle = ClassNames.Customer + " - " + model.Data.FullName;

                Menu menu = UIHelper.GetMenu((int)AppPageEnum.CompaniesPersons);
                // Whether the edit action is shown is taken from the CompaniesPersons menu entry.
                model.SetShowEdit(menu, false);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }
            
            return View(model);
        }

        /// <summary>
        /// When id is 0 the lead lookup is skipped and 0 is passed straight to LoadAll. A non-zero
        /// id that belongs to a lead is redirected to the lead editor.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int id = 0)
        {
            Notification notice = null;
            CustomerBaseEditorModel model = null;
            try
            {
                if (id != 0)
                {
                    CustomerOrLeadService svr = new CustomerOrLeadService(SessionHelper.GetSessionInfo());
                    if (svr.IsLead(id))
                        return RedirectToAction("Edit", "lead", new { id = id });
                }

                model = new CustomerBaseEditorModel(RecordTypeEnum.CustomerWithInvoice);
                model.LoadAll(id);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }
            
            return View(model);
        }

        /// <summary>
        /// The route id is overwritten by the id that SaveData returns, so the Details URL points
        /// at the saved record. The reply is JSON either way: the URL string on success, or the
        /// notice on failure, which is also saved in session.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(int id, FormCollection form)
        {
            Notification notice = null;

            try
            {
                CustomerBaseEditorModel model = new CustomerBaseEditorModel(RecordTypeEnum.CustomerWithInvoice);
                id = model.SaveData(form);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
            {
                SessionHelper.SaveNotificationInSession(notice);
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(Url.Action("Details", new { id = id }), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Redirect-only dispatcher: it asks the service whether id is a lead and sends the browser
        /// to either the lead Details page or this controller's Details page.
        /// </summary>
        public ActionResult CustomerOrLead(int id)
        {
            Notification notice = null;
            bool isLead = false;

            try
            {
                AppPageModel m = new AppPageModel();
                CustomerOrLeadService svr = new CustomerOrLeadService(m.AppSession);

                isLead = svr.IsLead(id);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            if (notice != null)
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });

            if (isLead)
                return RedirectToAction("Details", "lead", new { id = id });
            else
                return RedirectToAction("Details", new { id = id });
        }

        /// <summary>
        /// Returns only the editor model's Data as JSON. The error notice is built with
        /// LayoutEnum.None directly rather than being adjusted afterwards.
        /// </summary>
        public JsonResult g(int id)
        {
            CustomerBaseEditorModel model = null;
            Notification notice = null;

            try
            {
                model = new CustomerBaseEditorModel(RecordTypeEnum.CustomerWithInvoice);
                model.LoadData(id);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.None);
            }

            if (notice != null)
                return Json(notice, JsonRequestBehavior.AllowGet);

            return Json(model.Data, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Always replies with a notice. On success it carries the RecordUpdated message and a
        /// NewId set to the id that SaveData returned, so the caller learns the id of a record it
        /// has just created.
        /// </summary>
        [ValidateAntiForgeryToken]
        public JsonResult s(FormCollection formCollection)
        {
            Notification notice = null;
            int customerCompanyId = 0;
            try
            {
                CustomerBaseEditorModel model = new CustomerBaseEditorModel(RecordTypeEnum.CustomerWithInvoice);
                customerCompanyId = model.SaveData(formCollection);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }
            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                notice.NewId = customerCompanyId;
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// A load that finds nothing yields a CustomerType with Id 0, which is turned into an
        /// IdCannotBeFound error naming the requested id. Errors in this action go straight into
        /// the notice without being logged.
        /// </summary>
        public JsonResult getCustomerType(int id)
        {
            Notification notice = null;
            CustomerType model = null;

            try
            {
                AppPageModel m = new AppPageModel(true, false);

                CustomerTypeService svr = new CustomerTypeService(m.AppSession);
                model = svr.Load(id);

                if (model.Id == 0)
                    throw new Exception(string.Format(ValidationErrors.IdCannotBeFound, id));
            }
            catch (Exception exc)
            {
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
                return Json(notice, JsonRequestBehavior.AllowGet);

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes the selected item ids, the document number and the record type mapped from
        /// trantype to the model's getItemList, then echoes the posted data back instead of the
        /// notice.
        /// </summary>
        [HttpPost]
        public JsonResult GetListItems(DocInfoJson data)
        {
            Notification notice = null;
            try
            {
                CustomerBaseDisplayModel model = new CustomerBaseDisplayModel(RecordTypeEnum.CustomerWithInvoice);
                model.getItemList(data.selectedItems, Convert.ToInt32(data.docno), DataServiceHelper.GetRecordType(Convert.ToInt32(data.trantype)));
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }
            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
            }
            // trantype is rewritten from its numeric string to the name of the mapped
            // RecordTypeEnum member. This conversion runs outside the try, so a trantype that is
            // not an integer throws out of the action.
            data.trantype = DataServiceHelper.GetRecordType(Convert.ToInt32(data.trantype)).ToString();
            return Json(data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Parses data as an int for model.CheckSession, which returns a count and hands back a
        /// quote and a sales order through out parameters. The reply is those three values wrapped
        /// in DocStructInfo. If anything throws, sl stays null and the JSON body is null.
        /// </summary>
        public JsonResult CheckSession(string data)
        {
            Notification notice = null;
            DocStructInfo sl= null;
			int _moreThanOneOpenDoc = 0;

			
            try
            {
                CustomerBaseDisplayModel model = new CustomerBaseDisplayModel(RecordTypeEnum.CustomerWithInvoice);
                IDoc myQuote = null;
                IDoc mySalesOrder = null;
				
				_moreThanOneOpenDoc = model.CheckSession(Convert.ToInt32(data), out myQuote, out mySalesOrder);
			    sl = new DocStructInfo { moreThanOneOpenDoc = _moreThanOneOpenDoc , quote = myQuote, salesOrder = mySalesOrder };
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }
            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
            }
            return Json(sl, JsonRequestBehavior.AllowGet);
        }
    }

    /// <summary>
    /// JSON shape returned by CheckSession: the model's count in moreThanOneOpenDoc, plus the quote
    /// and sales order the model handed back.
    /// </summary>
    class DocStructInfo 
{
        public IDoc quote { get; set; }
        public IDoc salesOrder { get; set; }
        public int moreThanOneOpenDoc { get; set; }
}
    
    /// <summary>
    /// Body that the model binder fills for GetListItems. docno and trantype arrive as strings and
    /// are converted with Convert.ToInt32, so they must hold integers.
    /// </summary>
    public class DocInfoJson
    {
        public string docno { get; set; }
        public string trantype { get; set; }
        public List<int> selectedItems { get; set; }

    }
}
