/*
 * Serves the web pages and AJAX endpoints for shipping documents. It covers listing, creating,
 * editing, viewing and turning a shipping document into a customer return, plus building shipping
 * documents from sales orders that are waiting to be filled. Most actions build a
 * ShipDocBaseEditorModel or ShipDocBaseDisplayModel and call its loaders or a service inside
 * try/catch. Failures are logged and turned into a Notification that is saved in session; the user
 * is then redirected to the notification page with its id. AJAX endpoints return the Notification
 * as JSON instead, with Layout set to None. The sales-order flow runs through getHtml or fromSO,
 * which render the fillable orders as HTML, then through createShipDocFromSO, which receives the
 * user's selection as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class shipdocController : RenderToStringController
    {
        /// <summary>
        /// Sends the user to the generic list action of the lists controller, using the record
        /// type's name as the list id.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.ShipDoc.ToString() });
        }

        [HttpGet]
        public ActionResult Add()
        {
            Notification msg = null;
            ShipDocBaseEditorModel m = null;
            try
            {
                m = new ShipDocBaseEditorModel(RecordTypeEnum.ShipDoc, false);
                m.CheckRole(true);
                m.LoadQuickLinks();

                // Replaces any layout containers with this one container, so only the caption and
                // the customer field are laid out before LoadPropertyUnits runs.
                m.DisplayContainers = new List<DisplayContainer>();

                PropertiesContainer detail2 = new PropertiesContainer { DisplayOrder = 1 };
                detail2.DisplayUnits = new List<DisplayUnit>();
                detail2.DisplayUnits.Add(new DisplayLabel { Column = 1, Row = 1, Caption = Resources.UIMsgs.CreateShipDoc });
                detail2.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "CustomerRef", ShowLabel = false });
                m.DisplayContainers.Add(detail2);

                m.LoadPropertyUnits(LayoutTypeEnum.ShipDoc);

                // Gives the view an empty ShipDoc to bind against.
                m.Data = new ShipDoc();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            return View(m);
        }

        [ValidateAntiForgeryToken]
        public ActionResult Add(int docNo)
        {
            Notification msg = null;
            ShipDocBaseEditorModel m = null;
            try
            {
                m = new ShipDocBaseEditorModel(RecordTypeEnum.ShipDoc, false);
                // int.Parse throws if CustomerRef is missing or not numeric. The catch below then
                // turns that into a notification redirect.
                int customerId = int.Parse(Request.Form["CustomerRef"]);
                ShipDocService svc = new ShipDocService(SessionHelper.GetSessionInfo());
                // The customer is applied before LoadAll runs.
                m.ApplyCustomer(customerId);

                m.LoadAll(docNo);
                // The title reads as the record type's display name, a dash and the document
                // number, for example "<display name> - 1042".
                m.PageTitle = m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ShipDoc) + " - " + m.Data.DocNo.ToString();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            return View("Edit", m);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification msg = null;
            ShipDocBaseEditorModel m = null;
            try
            {
                m = new ShipDocBaseEditorModel(RecordTypeEnum.ShipDoc, false);

                m.LoadAll(id);
                m.PageTitle = m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ShipDoc) + " - " + m.Data.DocNo.ToString();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            return View(m);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification msg = null;
            int docNo = 0;
            try
            {
                // The record type comes from the form's recordTypeId field, not a fixed ShipDoc.
                // This lets the same save path serve any record type this editor model is built
                // for. A missing or non-numeric value makes Convert throw, which is handled as a
                // notification.
                var rid = System.Convert.ToInt32(formCollection["recordTypeId"]);
                var rt = DataServiceHelper.GetRecordType(rid);
                ShipDocBaseEditorModel m = new ShipDocBaseEditorModel(rt, false);
                docNo = m.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // On failure the notification view is returned as a partial, not a redirect, so the
            // requesting page receives the message markup directly.
            if (msg != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = msg });

            return RedirectToAction("Details", "shipdoc", new { id = docNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification msg = null;
            // An id of 0 is rejected before anything is loaded. Here the Notification is passed as
            // route values instead of being stored in session as the other actions do.
            if (id == 0)
            {
                msg = new Notification { Message = Resources.UIMsgs.InvalidId };
                return RedirectToAction("Index", "notification", msg);
            }

            ShipDocBaseDisplayModel m = null;
            try
            {
                m = new ShipDocBaseDisplayModel(RecordTypeEnum.ShipDoc);

                m.LoadAll(id);
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ShipDoc) + " - " + m.Data.DocNo.ToString();

                // A document that still has DocNo 0 after loading is reported as deleted. The
                // message names the record type and the requested id.
                if (m.Data.DocNo == 0)
                    throw new Exception(string.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.ShipDoc), id));

                // The menu returned by UIHelper for this entry is handed to SetShowEdit, which
                // governs whether the Edit control appears.
                Menu editMenu = UIHelper.GetMenu(91);
                m.SetShowEdit(editMenu, false);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            return View(m);
        }

        [HttpGet]
        public ActionResult AddFromCustomer(int custId)
        {
            Notification msg = null;
            ShipDocBaseEditorModel m = null;
            try
            {
                m = new ShipDocBaseEditorModel(RecordTypeEnum.ShipDoc, false);
                m.LoadAll(0);
                m.Data.CustomerRef = new EntityRef() { Id = custId };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            return View("Edit", m);
        }

        public ActionResult createFromSO(int docNo)
        {
            ShipDocBaseEditorModel m = null;
            Notification msg = null;
            List<OrderToFillResult> fillResults = null;
            try
            {
                m = new ShipDocBaseEditorModel(RecordTypeEnum.ShipDoc, false);

                SalesOrderService salesOrderSvc = new SalesOrderService(m.AppSession);
                // GetSOsToFill is filtered by document number only; the null leaves the customer
                // filter unset.
                List<OrderToFill> salesOrders = salesOrderSvc.GetSOsToFill(null, new int[] { docNo });

                // When the order yields more than one fillable entry, the user is sent to
                // AddFROMSO to choose among them. This return happens inside the try, so no
                // notification is built.
                if (salesOrders.Count > 1)
                    return RedirectToAction("AddFROMSO", "shipdoc", new { docno = docNo });

                // No fillable entries counts as an error and is reported through the catch.
                if (salesOrders.Count == 0)
                    throw new Exception(FenneNix.Resources.ValidationErrors.NoLineToFill);

                fillResults = m.CreateFromSOs(salesOrders);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            // A null or empty result list gets a generic "nothing to fill" notification.
            if (fillResults == null || fillResults.Count == 0)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(new Notification { Message = FenneNix.Resources.ValidationErrors.NoItemsToFill }) });

            // A single successful result goes straight to the new document. A single failed result
            // falls through to the summary below.
            if (fillResults.Count == 1 && fillResults.FirstOrDefault().ResultDocNo != 0)
                return RedirectToAction("Details", "shipdoc", new { id = fillResults.FirstOrDefault().ResultDocNo });

            // Builds one line per result: a success line with the new document number, or a
            // failure line with the service's message. Both lines include the source order number
            // and promise date. For example, results with ResultDocNo 55 and 0 give one success
            // line and one failure line.
            var sb = new System.Text.StringBuilder();
            foreach (var result in fillResults)
            {
                if (result.ResultDocNo != 0)
                    sb.AppendLine(string.Format(Resources.UIMsgs.SOFillResultSuccess, result.ResultDocNo, result.DocNo, result.PromiseDate.ToShortDateString()));
                else
                    sb.AppendLine(string.Format(Resources.UIMsgs.SOFillResultFail, result.Message, result.DocNo, result.PromiseDate.ToShortDateString()));
            }
            return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(new Notification { Message = sb.ToString(), Title = Resources.MiscLabels.Results }) });
        }

        public ActionResult returnFromSD(int id)
        {
            Notification msg = null;
            int crId = 0;
            try
            {
                // The model is built for CustomerReturn, so CheckRole tests the caller's rights on
                // returns, not on shipping documents.
                ShipDocBaseEditorModel m = new ShipDocBaseEditorModel(RecordTypeEnum.CustomerReturn, false);
                m.CheckRole(true);
                CustomerReturnService crSvc = new CustomerReturnService(m.AppSession);
                // The shipping document is taken from session state under this id, not loaded from
                // the database.
                var sd = (ShipDoc)SessionHelper.GetDocFromSessionState(id, RecordTypeEnum.ShipDoc);
                crId = crSvc.Return(sd).DocNo;
            }
            catch (UIException uiex)
            {
                msg = SessionHelper.GetNotification(uiex, LayoutEnum.Public);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            return RedirectToAction("Details", "customerreturn", new { id = crId });
        }

        public JsonResult getHtml(int customerid)
        {
            Notification msg = null;
            string result = string.Empty;


            try
            {
                AppPageModel m = new AppPageModel(true, false);
                SalesOrderService salesOrderSvc = new SalesOrderService(m.AppSession);
                NCListModel<OrderToFill> em = new NCListModel<OrderToFill>(RecordTypeEnum.OrderToFill);
                em.LoadListParameters(false);
                // Only the customer filter is set here; the document-number filter is null.
                em.List = salesOrderSvc.GetSOsToFill(customerid, null);
                result = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", em);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                msg.Layout = LayoutEnum.None;
            }


            // Callers receive either a serialized Notification object or a plain HTML string, and
            // must tell them apart.
            if (msg != null)
                return Json(msg, JsonRequestBehavior.AllowGet);

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        public ActionResult createShipDocFromSO(string json)
        {
            Notification msg = null;
            List<OrderToFillResult> results = null;
            List<OrderToFill> ss;
            try
            {
                // The display model built for SalesOrder is used only to obtain AppSession for the
                // service.
                AppPageModel m = new ShipDocBaseDisplayModel(RecordTypeEnum.SalesOrder);
                ShipDocService sds = new ShipDocService(m.AppSession);


                // A malformed json string makes this conversion throw, which is reported as a
                // notification.
                ss = json.ToObject<List<OrderToFill>>();

                results = sds.CreateFromSO(ss);

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            // The results are handled exactly as in createFromSO: nothing to fill, a single
            // success redirect, or a summary of every result.
            if (results == null || results.Count == 0)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(new Notification { Message = FenneNix.Resources.ValidationErrors.NoItemsToFill }) });

            if (results.Count == 1 && results.FirstOrDefault().ResultDocNo != 0)
                return RedirectToAction("Details", "shipdoc", new { id = results.FirstOrDefault().ResultDocNo });

            var sb = new System.Text.StringBuilder();
            foreach (var result in results)
            {
                if (result.ResultDocNo != 0)
                    sb.AppendLine(string.Format(Resources.UIMsgs.SOFillResultSuccess, result.ResultDocNo, result.DocNo, result.PromiseDate.ToShortDateString()));
                else
                    sb.AppendLine(string.Format(Resources.UIMsgs.SOFillResultFail, result.Message, result.DocNo, result.PromiseDate.ToShortDateString()));
            }
            return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(new Notification { Message = sb.ToString(), Title = Resources.MiscLabels.Results }) });
        }


        public ActionResult AddFROMSO(int docno)
        {
            Notification msg = null;
            ShipDocBaseEditorModel m = null;
            try
            {
                m = new ShipDocBaseEditorModel(RecordTypeEnum.ShipDoc, false);

                m.DisplayContainers = new List<DisplayContainer>();

                PropertiesContainer detail2 = new PropertiesContainer { DisplayOrder = 1 };
                detail2.DisplayUnits = new List<DisplayUnit>();
                // The customer field is the only unit here, at row 1 and without the caption label
                // that Add shows.
                detail2.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "CustomerRef", ShowLabel = false });
                m.DisplayContainers.Add(detail2);

                m.LoadQuickLinks();
                m.LoadPropertyUnits(LayoutTypeEnum.ShipDoc);
                m.Data = new ShipDoc();
                // The sales order number arrives as docno and is stored in customerID, with
                // shipDocFromSO set. The Add view receives both.
                m.shipDocFromSO = true;
                m.customerID = docno;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                msg.Layout = LayoutEnum.None;
            }

            if (msg != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(msg) });

            return View("Add", m);
        }

        public JsonResult fromSO(int docno)
        {
            Notification msg = null;
            ShipDocBaseEditorModel m = null;
            AutoComplete ac = null;

            try
            {

                m = new ShipDocBaseEditorModel(RecordTypeEnum.ShipDoc, false);
                SalesOrderService salesOrderSvc = new SalesOrderService(m.AppSession);
                List<OrderToFill> salesOrders = salesOrderSvc.GetSOsToFill(null, new int[] { docno });
                NCListModel<OrderToFill> em = new NCListModel<OrderToFill>(RecordTypeEnum.OrderToFill);
                em.LoadListParameters(false);
                em.List = salesOrders;
                // The list HTML is kept on the model only so it can be placed into the JSON reply
                // below.
                m.htmlFROMSO = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", em);

                // The dynamic result exposes Name and Id, which become the autocomplete label and
                // value.
                var custiden = GetCustomerIdandName(docno, m.AppSession);

                ac = new AutoComplete
                {
                    label = custiden.Name,
                    value = custiden.Id.ToString()
                };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                msg = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                msg.Layout = LayoutEnum.None;
            }


            if (msg != null)
                return Json(msg, JsonRequestBehavior.AllowGet);

            // On success the reply is an object with html and actx members. On failure it is the
            // Notification, with Layout set to None.
            return Json(new { html = m.htmlFROMSO, actx = ac }, JsonRequestBehavior.AllowGet);
        }

        private dynamic GetCustomerIdandName(int docnoSO, SessionInfo _session)
        {
            DBConn dbConn = _session.GetDBContext();
            string name = string.Empty;
            int customerid = 0;

            using (dbConn.Connection)
            {
                // Both values placed into the SQL text are integers, the order number and the
                // constant 7.
                string sql = string.Format(
                    "SELECT top 1 Customer.NCCustomerID, Customer.FullName FROM tblSalesOrder " +
                    "INNER JOIN Customer ON tblSalesOrder.SOCustomerID = Customer.NCCustomerID " +
                    "WHERE tblSalesOrder.SOID = {0} AND tblSalesOrder.SOTranTypeID = {1} ",
                    docnoSO, 7);

                using (dbConn.Connection)
                {

                    using (SqlDataReader r = dbConn.ExecReader(sql))
                    {
                        // TOP 1 limits the loop to at most one row. When no row matches, the
                        // defaults remain, so the result is Name "" and Id 0.
                        while (r.Read())
                        {
                            customerid = DBFunc.DBInt32Value(r, "NCCustomerID", 0);
                            name = DBFunc.DBStringValue(r, "FullName", "");
                        }
                    }
                }
            }

            // Returns an anonymous object; the caller reads Name and Id through dynamic binding.
            return new { Name = name, Id = customerid };
        }
    }
}
