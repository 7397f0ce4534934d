/*
 * Loads, lists and saves the application of a customer's existing unapplied payments and return
 * credits to one sales document held in session state. The constructor stores the target
 * document's number and type, and every other method uses that pair to read the document back from
 * session, so the document must already be there. LoadData sets the amount to apply.
 * GetUnappliedList fills a list model with the open payments and credits for the document's
 * customer. SaveData parses the submitted JSON entries and keeps only those that are still open.
 * For each one it finds or creates a link on the return credit or payment, lowers the link's
 * applied amount and saves it, then refreshes the session document's paid amount through
 * PaymentModelHelper.
 */
using FenneNix;
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace ELVODEX
{
    public class ApplyExistingPaymentsModel : GenericEditorModel<SalesDocPayments>
    {
        public int TargetDocNo { get; set; }
        public RecordTypeEnum TargetTranType { get; set; }
        public DateTime Date { get; set; }
        public EntityRef CustomerRef { get; set; }

        [UIHint("Amount")]
        public decimal Amount { get; set; }

        [UIHint("Amount")]
        public decimal Applied { get; set; }
        /// <summary>
        /// Derived on each read with no clamping: Amount 100 and Applied 30 give 70, and Applied
        /// 120 gives -20.
        /// </summary>
        public decimal Unapplied
        {
            get { return Amount - Applied; }
        }
        /// <summary>
        /// The base is fixed to the DocPayment record type whatever document type is targeted;
        /// tranType only selects which session document the other methods read.
        /// </summary>
        public ApplyExistingPaymentsModel(int docNo, RecordTypeEnum tranType)
            : base(RecordTypeEnum.DocPayment, false)
        {
            TargetTranType = tranType;
            TargetDocNo = docNo;
        }

        /// <summary>
        /// Builds a new list model on each call, parented to the target document number, and loads
        /// its list parameters before any rows are set.
        /// </summary>
        public void GetListModel()
        {
            ListModel = new NCListModel<CustomerLedgerExistingPayment>(RecordTypeEnum.CustomerLedgerExistingPayment);
            ListModel.LayoutType = LayoutTypeEnum.FullList;
            ListModel.ParentType = RecordTypeEnum.DocPayment;
            ListModel.ParentId = TargetDocNo;
            ListModel.LoadListParameters(false);
        }

        /// <summary>
        /// Newtonsoft skips this property when the model is serialized, so the list model never
        /// appears in the JSON.
        /// </summary>
        [JsonIgnore]
        public INCList ListModel { get; set; }
        /// <summary>
        /// GetListModel must run first so ListModel exists before its rows are assigned.
        /// </summary>
        public void GetUnappliedList()
        {
            GetListModel();

            CustomerLedgerAppliedPaymentService customerLedgerAppliedPaymentService = new CustomerLedgerAppliedPaymentService(AppSession);
            SalesDoc doc = (SalesDoc)SessionHelper.GetDocFromSessionState(TargetDocNo, TargetTranType);
            
            this.UnappliedList = customerLedgerAppliedPaymentService.GetUnapplied(doc);
            
            // The rows are set through reflection on the runtime type's public List property;
            // GetProperty returns null if that type has no such property, and SetValue would then
            // throw a NullReferenceException.
            ListModel.GetType().GetProperty("List").SetValue(ListModel, this.UnappliedList, null);
        }
        /// <summary>
        /// The same list instance is also assigned to ListModel's List property, so changes to its
        /// items show in both.
        /// </summary>
        public List<CustomerLedgerExistingPayment> UnappliedList { get; set; }

        /// <summary>
        /// The id argument is not used; the document comes from session by TargetDocNo and
        /// TargetTranType, and Applied is left unchanged.
        /// </summary>
        public override void LoadData(int id)
        {
            SalesDoc doc = (SalesDoc)SessionHelper.GetDocFromSessionState(TargetDocNo, TargetTranType);

            // A return credit offers its whole total, while any other document offers only what is
            // still open on it.
            if (doc.TranType == RecordTypeEnum.ReturnCredit)
            {
                this.Amount = doc.TotalAmount;
            }
            else
            {
                // Payments already staged in session take precedence; otherwise a new
                // SalesDocPayments is built for the document to get its open amount.
                SalesDocPayments sdp = SessionHelper.GetSalesDocPaymentsFromSessionState(doc) ?? new SalesDocPayments(AppSession, doc);
                this.Amount = sdp.OpenAmount;
            }
            this.Date = doc.Date;
            this.CustomerRef = doc.CustomerRef;
        }
        public string HTML { get; set; }

        /// <summary>
        /// The JSON is expected in the "AEPModel" form field as a list of existing-payment entries,
        /// each carrying the amount to apply in AppliedToDoc.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
            // gets the json submitted
            string json = formCollection["AEPModel"];
            SalesDoc targetDoc = (SalesDoc)SessionHelper.GetDocFromSessionState(this.TargetDocNo, this.TargetTranType);

            List<CustomerLedgerExistingPayment> ledgers = JsonHelper.ToObjectAuto<List<CustomerLedgerExistingPayment>>(json);

            // An empty list saves nothing, but the session document's paid amount is still
            // recomputed below.
            if (ledgers.Count > 0)
            {
                // only payments and credits that are open for this document's customer may be applied
                List<CustomerLedgerExistingPayment> available = new CustomerLedgerAppliedPaymentService(this.AppSession).GetUnapplied(targetDoc) ?? new List<CustomerLedgerExistingPayment>();

                // An entry is kept only if AppliedToDoc is non-zero and an open entry has both the
                // same Id and the same PaymentTranType. For example, {Id 7, ReturnCredit,
                // AppliedToDoc 25} is applied only if Id 7 is open as a return credit, and entries
                // with AppliedToDoc 0 are skipped.
                foreach (CustomerLedgerExistingPayment ledger in ledgers.Where(o => o.AppliedToDoc != 0 && available.Any(a => a.Id == o.Id && a.PaymentTranType == o.PaymentTranType)))
                {
                    // Return credits are changed through their wrapper; every other type is
                    // treated as a payment, found through its customer ledger row.
                    if (ledger.PaymentTranType == RecordTypeEnum.ReturnCredit)
                    {
                        ReturnCreditWrapper wrapper = new ReturnCreditWrapper(this.AppSession);     // load return credit wrapper
                        wrapper.Load(ledger.Id);

                        // Sales orders are linked through order links and every other target type
                        // through sales doc links; Focus is set to match the collection being
                        // changed.
                        if (this.TargetTranType == RecordTypeEnum.SalesOrder)
                        {
                            wrapper.Focus = PaymentFocusEnum.OrderLinks;

                            // An existing link is found by document number and type, so saving
                            // again for the same document adjusts that link and does not add a
                            // second one.
                            CustomerLedgerOrderLinkSalesDoc link = wrapper.OrderLinks.Where(f => f.DocNo == targetDoc.DocNo && f.TranType == targetDoc.TranType).FirstOrDefault();

                            if (link == null)       // if null, create a new link
                            {
                                link = new CustomerLedgerOrderLinkSalesDoc();
                                this.PopuateNewLedger(ledger, link, targetDoc);
                                wrapper.OrderLinks.Add(link);
                            }
                            // Worked case: a new link starts at its default amount, so with
                            // AppliedToDoc 25 it ends at -25, and a later save of 10 for the same
                            // document takes it to -35.
                            if (link != null)
                            {
                                // use the minus here because it's loaded from an accepted payment used to apply to this doc
                                link.AppliedAmount -= ledger.AppliedToDoc;
                            }
                        }
                        else
                        {
                            wrapper.Focus = PaymentFocusEnum.SalesDocs;
                            CustomerLedgerAppliedSalesDoc link = wrapper.SalesDocLinks.Where(f => f.DocNo == targetDoc.DocNo && f.TranType == targetDoc.TranType).FirstOrDefault();

                            if (link == null)       // if null, create a new link
                            {
                                link = new CustomerLedgerAppliedSalesDoc();
                                this.PopuateNewLedger(ledger, link, targetDoc);
                                wrapper.SalesDocLinks.Add(link);
                            }
                            if (link != null)
                            {
                                // use the minus here because it's loaded from an accepted payment used to apply to this doc
                                link.AppliedAmount -= ledger.AppliedToDoc;
                            }
                        }
                        // Each kept entry is saved on its own as the loop reaches it.
                        wrapper.Save();
                    }
                    else    // Credit Payment
                    {
                        // get Accepted Payments from Docs Ledger
                        CustomerLedger cl = new CustomerLedgerService(this.AppSession).Load(ledger.Id);

                        // The ledger row loaded by the entry's Id supplies the payment's DocNo,
                        // and the same service instance loads and later saves that payment.
                        PaymentService service = new PaymentService(this.AppSession);
                        Payment payment = service.Load(cl.DocNo);

                        if (this.TargetTranType == RecordTypeEnum.SalesOrder)
                        {
                            payment.Focus = PaymentFocusEnum.OrderLinks;
                            CustomerLedgerOrderLinkSalesDoc link = payment.OrderLinks.Where(f => f.DocNo == targetDoc.DocNo && f.TranType == targetDoc.TranType).FirstOrDefault();
                            if (link == null)       // if null, create a new link
                            {
                                link = new CustomerLedgerOrderLinkSalesDoc();
                                this.PopuateNewLedger(ledger, link, targetDoc);
                                payment.OrderLinks.Add(link);
                            }
                            if (link != null)
                            {
                                // use the minus here because it's loaded from an accepted payment used to apply to this doc
                                link.AppliedAmount -= ledger.AppliedToDoc;
                            }
                        }
                        else
                        {
                            payment.Focus = PaymentFocusEnum.SalesDocs;
                            CustomerLedgerAppliedSalesDoc link = payment.SalesDocLinks.Where(f => f.DocNo == targetDoc.DocNo && f.TranType == targetDoc.TranType).FirstOrDefault();

                            if (link == null)       // if null, create a new link
                            {
                                link = new CustomerLedgerAppliedSalesDoc();
                                this.PopuateNewLedger(ledger, link, targetDoc);
                                payment.SalesDocLinks.Add(link);
                            }
                            if (link != null)
                            {
                                // use the minus here because it's loaded from an accepted payment used to apply to this doc
                                link.AppliedAmount -= ledger.AppliedToDoc;
                            }
                        }
                        // The payment, with its new or changed link, is saved before the next
                        // entry is handled.
                        service.Save(payment);
                    }
                }
            }
            // once save is done update session doc's paid amount
            PaymentModelHelper.UpdateDocInSessionState(this.TargetDocNo, this.TargetTranType, this.AppSession);

            // Returns 1 however many entries were applied, including none.
            return 1;
        }
        /// <summary>
        /// Additional Method used for Order
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void PopuateNewLedger(CustomerLedgerExistingPayment source, CustomerLedgerOrderLinkSalesDoc target, SalesDoc salesDoc)
        {
            // PrepareForEdit is called on the submitted entry before its PaymentRef and
            // PaymentExchangeRate are copied. The link is keyed to the target document and records
            // both exchange rates, but, unlike the sales doc overload, it gets no
            // CustomerLedgerToRef.
            source.PrepareForEdit(source.PaymentTranType);
            target.CustomerLedgerRef = new EntityRef() { Id = source.Id };
            target.PaymentRef = source.PaymentRef;
            target.DocNo = this.TargetDocNo;
            target.TranType = this.TargetTranType;
            target.PaymentExchangeRate = source.PaymentExchangeRate;
            target.SalesDocExchangeRate = salesDoc.ExchangeRate;
        }
        /// <summary>
        /// Additional Method used for SalesDoc
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void PopuateNewLedger(CustomerLedgerExistingPayment source, CustomerLedgerAppliedSalesDoc target, SalesDoc salesDoc)
        {
            // Loads the target document's own customer ledger row by number and type; its Id
            // becomes CustomerLedgerToRef, so this load runs once for every new sales doc link.
            CustomerLedger cl = new CustomerLedgerService(this.AppSession).Load(this.TargetDocNo, this.TargetTranType);

            source.PrepareForEdit(source.PaymentTranType);
            target.CustomerLedgerRef = new EntityRef() { Id = source.Id };
            target.PaymentRef = source.PaymentRef;
            target.CustomerLedgerToRef = new EntityRef() { Id = cl.Id };
            target.PaymentExchangeRate = source.PaymentExchangeRate;
            target.SalesDocExchangeRate = salesDoc.ExchangeRate;
            target.DocNo = this.TargetDocNo;
            target.TranType = this.TargetTranType;
            // The originating type is set to the same value as the target type.
            target.OriginatingTranType = this.TargetTranType;
        }


    }
}
