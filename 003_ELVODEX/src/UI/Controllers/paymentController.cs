/*
 * Serves the payment screens attached to a sales document: listing its payments, loading and
 * saving a payment edit form, fetching unapplied documents, deleting, voiding and capturing
 * payments, and looking up an amount due or a gateway's default transaction type. Most actions
 * choose a PaymentEditModel record type from the parent transaction type: order links for a
 * customer ledger order, refunds for a customer ledger, and applied payments otherwise. Each
 * action does its work inside try/catch, logs any exception and turns it into a Notification.
 * Partial-view actions then return either the notification view or the requested view, and JSON
 * actions return either the notification or their result. Delete and void read the parent document
 * from session state and write it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX.Controllers
{
    public partial class paymentController : RenderToStringController
    {
        // paymentController is now being used for the entire Sales Transaction -> Payments submenu
        public ActionResult Index()
        {
            // Sends the submenu entry to the generic "fl" action of the lists controller, passing
            // the Payment record type as its integer in string form.
            return RedirectToAction("fl", "lists", new { type = ((int)RecordTypeEnum.Payment).ToString() });
        }

        /// <summary>
        /// Builds the payments child list for parent document docNo. A customer ledger parent gets
        /// refund links through ReturnCreditWrapper, a sales order gets order links, and any other
        /// type gets applied sales-doc links. The two try blocks report errors differently: a
        /// failure in the outer block, while resolving the record type or reading the session
        /// document, is shown as an invalid record type, and a failure while building the list is
        /// shown with its own message.
        /// </summary>
        public PartialViewResult ChildList(int docNo, int tranType)
        {
            INCList ctlList = null;
            Notification errorMessage = null;

            try
            {
                // If tranType cannot be mapped, the outer catch replaces the real error with the
                // invalid-record-type message.
                RecordTypeEnum rt = FenneNix.DataServiceHelper.GetRecordType(tranType);
                // Only the sales-doc branch uses this typed reference; the ledger branch reads the
                // same document again as dynamic.
                IDoc doc = SessionHelper.GetDocFromSessionState(docNo, rt);

                try
                {
                    if (rt == RecordTypeEnum.CustomerLedger)
                    {
                        dynamic dummy = SessionHelper.GetDocFromSessionState(docNo, rt);
                        ReturnCreditWrapper rcw = new ReturnCreditWrapper(SessionHelper.GetSessionInfo());
                        // Because dummy is dynamic, the Load overload is chosen at run time from
                        // the session document's actual type.
                        rcw.Load(dummy);
                        ctlList = new NCListModel<CustomerLedgerAppliedRefundPayment>(RecordTypeEnum.CustomerLedgerAppliedRefundPayment);
                        ctlList.ParentId = docNo;
                        ctlList.ParentType = rt;
                        ctlList.LayoutType = LayoutTypeEnum.FullList;
                        ctlList.LoadListParameters(false);
                        ((NCListModel<CustomerLedgerAppliedRefundPayment>)ctlList).List = rcw.RefundLinks;
                    }
                    else
                    {
                        // The cast to SalesDoc throws for any document that is not a SalesDoc; the
                        // inner catch then reports that exception's own message.
                        SalesDocPayments sdp = new SalesDocPayments(SessionHelper.GetSessionInfo(), (SalesDoc)doc);

                        //establish which list we need
                        if (rt == RecordTypeEnum.SalesOrder)
                            ctlList = ListModelHelper.GetListModel(RecordTypeEnum.CustomerLedgerOrderLinkPayment);
                        else
                            ctlList = ListModelHelper.GetListModel(RecordTypeEnum.CustomerLedgerAppliedPayment);

                        // Type is set to the same record type that was used to pick the list
                        // model, order links for a sales order and applied payments for everything
                        // else.
                        ctlList.Type = (rt == RecordTypeEnum.SalesOrder ? RecordTypeEnum.CustomerLedgerOrderLinkPayment : RecordTypeEnum.CustomerLedgerAppliedPayment);
                        ctlList.ParentId = docNo;
                        ctlList.ParentType = rt;
                        ctlList.LayoutType = LayoutTypeEnum.FullList;
                        // The list is assigned only after list parameters load, and the
                        // SalesDocPayments built here is then stored in session state for later
                        // requests.
                        ctlList.LoadListParameters(false);

                        //set the appropriate list to the ctlList
                        if (rt == RecordTypeEnum.SalesOrder)
                            ((NCListModel<CustomerLedgerOrderLinkPayment>)ctlList).List = sdp.OrderLinks;
                        else
                            ((NCListModel<CustomerLedgerAppliedPayment>)ctlList).List = sdp.SalesDocLinks;

                        //save session to session state
                        SessionHelper.SaveSalesDocPaymentsSessionState(sdp);
                    }

                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    // Layout None lets the notification render inside the partial without page
                    // chrome.
                    errorMessage.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(new Exception(FenneNix.Resources.ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }

            // Any caught error wins over the list, even if ctlList was already partly built.
            if (errorMessage != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = errorMessage });
            else
                return PartialView("~/Views/Shared/_ChildList.cshtml", ctlList);

        }

        /// <summary>
        /// Returns the payment edit dialog. Unlike g, a failure shows only the generic error text,
        /// and the details go to the log alone.
        /// </summary>
        public PartialViewResult Edit(int doc, int tranType, int PaymentId, int pmtType = 660)
        {
            Notification errorMessage = null;
            PaymentEditModel model = null;

            try
            {
                //prepare edit model
                if (tranType == Constants.RecordType.CustomerLedgerOrder)
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerOrderLinkPayment);
                else if (tranType == Constants.RecordType.CustomerLedger)
                { model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerAppliedRefundPayment); }
                else
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerAppliedPayment);

                //set parent record no and type
                model.DocNo = doc;
                // The parent document number and its mapped record type are set on the model
                // before LoadAll runs with PaymentId.
                model.TranType = FenneNix.DataServiceHelper.GetRecordType(tranType);

                //load all
                model.LoadAll(PaymentId);
                // The title is set only after a successful load; a failed load goes to the catch
                // and never reaches this line.
                model.PageTitle = Resources.MiscLabels.Payment;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            //set error messsage if necessary
            if (errorMessage != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = errorMessage });
            else
                return PartialView(model);
        }

        /// <summary>
        /// JSON counterpart of Edit. It picks the model type in the same way and calls LoadData,
        /// then returns only model.Data. PaymentId defaults to 0. On error it returns the
        /// exception's own message instead of a generic one.
        /// </summary>
        public JsonResult g(int doc, int tranType, int PaymentId = 0)
        {
            PaymentEditModel model = null;
            Notification errorMessage = null;

            try
            {
                //prepare edit model
                if (tranType == Constants.RecordType.CustomerLedgerOrder)
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerOrderLinkPayment);
                else if (tranType == Constants.RecordType.CustomerLedger)
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerAppliedRefundPayment);
                else
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerAppliedPayment);

                //set parent doc no and type
                model.DocNo = doc;
                model.TranType = FenneNix.DataServiceHelper.GetRecordType(tranType);

                //load layout
                model.LoadData(PaymentId);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }

            //set error messsage if necessary
            if (errorMessage != null)
                return Json(errorMessage, JsonRequestBehavior.AllowGet);
            else
                return Json(model.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this action, so posted
        /// values that look like markup reach SaveData without raising a validation exception.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult s(FormCollection formCollection)
        {
            PaymentEditModel model = null;
            Notification errorMessage = null;
            int newId = 0;
            try
            {
                // The posted TranType field picks the model type. A missing field gives null,
                // which Convert.ToInt32 turns into 0, so that request falls through to the
                // applied-payment branch. A non-numeric value throws a FormatException, which is
                // caught below.
                int tt = Convert.ToInt32(formCollection["TranType"]);

                //save main model
                if (tt == Constants.RecordType.CustomerLedgerOrder)
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerOrderLinkPayment);
                else if (tt == Constants.RecordType.CustomerLedger)
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerAppliedRefundPayment);
                else
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerAppliedPayment);

                // SaveData's return value becomes the NewId reported to the client.
                newId = model.SaveData(formCollection);

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // Success is also reported as a Notification, built from the RecordUpdated text and
            // carrying the new id. On failure NewId stays unset.
            if (errorMessage == null)
            {
                errorMessage = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                errorMessage.NewId = newId;
            }

            return Json(errorMessage, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the unapplied documents for a payment being edited. The HTML for the rendered
        /// list columns goes in Message and the serialized payment or refund goes in
        /// AdditionalMessage. Only two model types are chosen here, but the loaded Data may still
        /// come back as a Refund.
        /// </summary>
        public JsonResult GetUnappliedDocs(FormCollection form)
        {
            Notification errorMessage = null;
            dynamic clist = null;
            string json = string.Empty;

            PaymentEditModel model = null;

            try
            {
                //figure out what type of payment first
                if (Convert.ToInt32(form["TranType"]) == Constants.RecordType.CustomerLedgerOrder)
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerOrderLinkPayment);
                else
                    model = new PaymentEditModel(RecordTypeEnum.CustomerLedgerAppliedPayment);

                //load all unapplied docs
                model.GetUnappliedDocs(form);
                // The branch follows the record type of the loaded data, not the posted TranType.
                if (model.Data.RecordType == RecordTypeEnum.Refund)
                {
                    //we received Refund
                    Refund r = (Refund)model.Data;

                    clist = new NCListModel<CustomerLedgerAppliedRefundPaymentMultiple>(RecordTypeEnum.CustomerLedgerAppliedRefundPaymentMultiple);
                    // clist is dynamic, so List.AddRange binds at run time against whichever
                    // element type the chosen list model holds.
                    clist.List.AddRange(r.AppliedTo);

                    //convert to collection
                    json = JsonHelper.ToJSON(r);
                }
                else
                {
                    //we received Payment
                    Payment p = (Payment)model.Data;
                    if (p.Focus == PaymentFocusEnum.OrderLinks)
                    {
                        // A payment focused on order links lists order-link sales docs; any other
                        // focus lists applied sales docs.
                        clist = new NCListModel<CustomerLedgerOrderLinkSalesDoc>(RecordTypeEnum.CustomerLedgerOrderLinkSalesDoc);
                        clist.List.AddRange(p.OrderLinks);
                    }
                    else
                    {
                        clist = new NCListModel<CustomerLedgerAppliedSalesDoc>(RecordTypeEnum.CustomerLedgerAppliedSalesDoc);
                        clist.List.AddRange(p.SalesDocLinks);
                    }

                    //convert to collection
                    json = JsonHelper.ToJSON(p);
                }

                //clear the links
                clist.LoadListParameters(false);
                // An empty Links list, set after the list parameters load, leaves the rendered
                // rows without row links.
                clist.Links = new List<LinkInfo>();

                // SaveResult marks success; the check before rendering looks for it, and the catch
                // sets Error so that nothing is rendered.
                errorMessage = new Notification() { Type = NotificationTypeEnum.SaveResult };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // LayoutEnum.None is passed directly here rather than being set afterwards, as the
                // other actions do.
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.None);
                errorMessage.Type = NotificationTypeEnum.Error;
            }

            //output list to html 
            if (errorMessage.Type == NotificationTypeEnum.SaveResult)
            {
                // Rendering goes through the RenderToStringController base, and the HTML travels
                // inside the JSON notification.
                errorMessage.Message = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", clist);
                errorMessage.AdditionalMessage = json;
            }

            return Json(errorMessage, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes a payment, a refund or a ledger link, then refreshes the parent document in
        /// session. pmtType picks the target. For a customer ledger type, the link is deleted by id
        /// through a service chosen from the parent type. A refund is deleted by pmtid through
        /// RefundService. Anything else is deleted by pmtid through PaymentService. Each catch
        /// returns the exception's own message, and only success sets Type to SaveResult.
        /// </summary>
        public JsonResult delete(int type, int id, int pmtid, int pmtType, int docNo, int trantype)
        {
            Notification errorMessage = null;
            AppPageModel pm = null;
            try
            {
                pm = new AppPageModel();
                // rt is the parent's record type; it selects the link service and the session
                // document.
                RecordTypeEnum rt = EnumHelper<RecordTypeEnum>.ParseInt(trantype);

                //check to see if we are deleting an order link
                if (pmtType == Constants.RecordType.CustomerLedger)
                {
                    // An OnAccountPayment parent uses the order-link payment service, and every
                    // other parent uses the applied-payment service. The call is bound
                    // dynamically.
                    dynamic service = DataServiceHelper.GetService(rt == RecordTypeEnum.OnAccountPayment ? RecordTypeEnum.CustomerLedgerOrderLinkPayment : RecordTypeEnum.CustomerLedgerAppliedPayment, pm.AppSession);
                    service.Delete(id);
                }
                else if (pmtType == (int)RecordTypeEnum.Refund)
                {
                    //Deal with Customer Returns here
                    RefundService service = new RefundService(pm.AppSession);
                    service.Delete(pmtid);
                }
                else
                {
                    PaymentService service = new PaymentService(pm.AppSession);
                    service.Delete(pmtid);
                }

                //update doc in session state
                if (pmtType == (int)RecordTypeEnum.Refund)
                {
                    // For refunds the session document is cast to SalesDoc and then to
                    // CustomerReturn, and it is wrapped so the session copy is updated through the
                    // return-credit wrapper.
                    SalesDoc doc = (SalesDoc)SessionHelper.GetDocFromSessionState(docNo, rt);
                    ReturnCreditWrapper rcw = new ReturnCreditWrapper(pm.AppSession);
                    rcw.Load((CustomerReturn)doc);
                    PaymentModelHelper.UpdateDocInSessionState(rcw);
                }
                else
                {
                    // Non-refund deletes refresh the session document from its number, type and
                    // session.
                    PaymentModelHelper.UpdateDocInSessionState(docNo, rt, pm.AppSession);
                }

                //return true
                errorMessage = new Notification() { Message = Resources.UIMsgs.RecordDeleted, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
            }
            catch(ParentComplexEntityException ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
            }
            catch (ProxyOfARecordException ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
            }
            return Json(errorMessage, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Voids the payment when t is 0 and refunds it for any other value. It then recomputes the
        /// parent's PaidAmount from SalesDocPayments and stores the document back in session.
        /// Returns true on success.
        /// </summary>
        public JsonResult voidPayment(int id, int docNo, int tranType, int t)
        {
            Notification errorMessage = null;

            try
            {
                AppPageModel pm = new AppPageModel();
                PaymentService service = new PaymentService(pm.AppSession);

                if(t == 0)
                    service.Void(id);
                else
                    service.RefundPayment(id);

                //update doc in session state - need to get doc in session state, update the paidamount property, and then push back to session state
                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, (RecordTypeEnum)tranType);
                // The amount is computed after the void or refund call, from the session document
                // wrapped in SalesDocPayments.
                decimal amount = new SalesDocPayments(pm.AppSession, ((SalesDoc)doc)).PaidOrRefundAmount;

                //store updated doc to session state
                if (doc is SalesOrder)
                {
                    SalesOrder o = ((SalesOrder)doc);
                    o.PaidAmount = amount;

                    SessionHelper.SaveDocInSessionState(o);
                }
                else
                {
                    // Any document that is not a SalesOrder is treated as a ShipDoc. A cast
                    // failure is caught like any other error, but only after the void or refund
                    // call has already completed.
                    ShipDoc s = ((ShipDoc)doc);
                    s.PaidAmount = amount;

                    SessionHelper.SaveDocInSessionState(s);
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }


            if (errorMessage != null)
                return Json(errorMessage, JsonRequestBehavior.AllowGet);
            else
                return Json(true, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Captures the payment with the given id through PaymentService, returning true or an
        /// error notification.
        /// </summary>
        public JsonResult capturePayment(int id)
        {
            Notification errorMessage = null;

            try
            {
                AppPageModel pm = new AppPageModel();
                PaymentService service = new PaymentService(pm.AppSession);
                service.Capture(id);
            }
            catch(Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }

            if (errorMessage != null)
                return Json(errorMessage, JsonRequestBehavior.AllowGet);
            else
                return Json(true, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the amount due for a payment being entered. A refund takes the
        /// ReturnCreditWrapper amount of the session CustomerReturn. Any other type asks
        /// SalesDocPayments for the due or refundable amount, given pmtId and the payment type.
        /// pmtType is parsed before the try block begins.
        /// </summary>
        public JsonResult getAmountDue(int docNo, int tranType, int pmtId, int pmtType)
        {

            AppPageModel pm = null;
            Notification errorMessage = null;
            // amount stays 0 only on the error path, which returns the notification instead.
            decimal amount = 0M;
            RecordTypeEnum rt = EnumHelper<RecordTypeEnum>.ParseInt(pmtType);
            try
            {
                pm = new AppPageModel();

                dynamic doc = SessionHelper.GetDocFromSessionState(docNo, (RecordTypeEnum)tranType);
                if(rt == RecordTypeEnum.Refund)
                {
                    ReturnCreditWrapper rcw = new ReturnCreditWrapper(pm.AppSession);
                    rcw.Load((CustomerReturn)doc);
                    amount = rcw.Amount;
                }
                else
                {
                    //doc is salesdoc, not salesorder
                    SalesDoc sdoc = (SalesDoc)doc;

                    SalesDocPayments sdp = new SalesDocPayments(pm.AppSession, sdoc);
                    amount = sdp.GetAmountDueOrRefundable(pmtId, rt);
                }

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }

            if (errorMessage != null)
                return Json(errorMessage, JsonRequestBehavior.AllowGet);
            else
                return Json(amount, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the payment gateway with the given id and returns its DefaultTranType as an
        /// integer, or an error notification.
        /// </summary>
        public JsonResult setTransactionTypeUrl(int id)
        {
            Notification errorMessage = null;
            int transType = 0;
            try
            {
                AppPageModel pm = new AppPageModel();
                FenneNix.PaymentGateway e = new PaymentGatewayService(pm.AppSession).Load(id);

                transType = (int)e.DefaultTranType;

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                errorMessage = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                errorMessage.Layout = LayoutEnum.None;
            }

            if (errorMessage != null)
                return Json(errorMessage, JsonRequestBehavior.AllowGet);
            else
                return Json(transType, JsonRequestBehavior.AllowGet);
        }
    }
}
