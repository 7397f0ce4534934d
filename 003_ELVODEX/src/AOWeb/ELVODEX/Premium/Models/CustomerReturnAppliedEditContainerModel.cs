/*
 * Applies a customer return or credit ledger entry against a sales document held in session state.
 * The constructor stores the target document number and type. LoadData reads that document and its
 * payment set from session to fill Data, using order links for sales returns and sales-document
 * links for every other type. SaveData parses the posted form into a new Data, loads a
 * ReturnCreditWrapper for the source ledger entry, finds or creates the matching link, sets its
 * applied amount, saves, and refreshes the session copy.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;

using FenneNix;

namespace ELVODEX
{
    public class CustomerReturnAppliedEditContainerModel : GenericEditorModel<CustomerReturnAppliedEditContainer>
    {

        public int TargetDocNo { get; set; }

        public RecordTypeEnum TargetTranType { get; set; }

        public CustomerReturnAppliedEditContainerModel(int docNo, RecordTypeEnum tranType)
            : base(RecordTypeEnum.CustomerReturnApplied, true)
        {
            TargetTranType = tranType;
            TargetDocNo = docNo;
        }


        public override void LoadData(int id)
        {
            Data = new CustomerReturnAppliedEditContainer();

            // A SalesReturn target gives SalesReturnPayment; any other target type, such as a
            // credit memo, gives CreditMemoPayment, which decides the link collection used below.
            if (TargetTranType == RecordTypeEnum.SalesReturn)
            {
                Data.RecordType = RecordTypeEnum.SalesReturnPayment;
            }
            else
            {
                Data.RecordType = RecordTypeEnum.CreditMemoPayment;
            }

            // The cast requires that the session entry for this number and type is a SalesDoc.
            var salesDoc = (SalesDoc)SessionHelper.GetDocFromSessionState(TargetDocNo, TargetTranType);
            Data.SalesDocExchangeRate = salesDoc.ExchangeRate;

            DataServiceHelper.GetService(TargetTranType, AppSession);
            // When nothing is cached for the document, a new SalesDocPayments is built from it so
            // the totals below can still be read.
            var bwp = SessionHelper.GetSalesDocPaymentsFromSessionState(salesDoc);
            if (bwp == null)
            {
                bwp = new SalesDocPayments(AppSession, salesDoc, null, true, false);
            }

            // An id of 0 means a new application, so only the totals are filled.
            if (id != 0)
            {
                dynamic payment = null;
                if (Data.RecordType == RecordTypeEnum.CreditMemoPayment)
                {
                    // Links are matched on the payment document id, not on the link's own Id,
                    // which is what Data.Id receives below.
                    payment = bwp.SalesDocLinks.Where(c => c.PaymentRef.Id == id).FirstOrDefault();
                    Data.SourceCLId = ((CustomerLedgerAppliedPayment)payment).CustomerLedgerRef.Id;
                    Data.TargerCLId = ((CustomerLedgerAppliedPayment)payment).CustomerLedgerToRef.Id;
                    Data.PaymentExchangeRate = payment.PaymentExchangeRate;
                }
                else
                {
                    payment = bwp.OrderLinks.Where(c => c.PaymentRef.Id == id).FirstOrDefault();
                    Data.SourceCLId = ((CustomerLedgerOrderLinkPayment)payment).CustomerLedgerRef.Id;
                    Data.PaymentExchangeRate = payment.PaymentExchangeRate;
                }

                Data.Id = payment.Id;
                Data.Date = ((DateTime)payment.Date).ToShortDateString();
                Data.DocNo = payment.PaymentRef.Id;
                Data.TranType = payment.PaymentTranType;
                // SaveData stores the applied amount negated, so Abs turns it back into what the
                // user entered: 50 saved as -50 loads as 50.
                Data.Amount = Math.Abs(payment.Amount);
                Data.AppliedAmount = Math.Abs(payment.AppliedAmount);

            }

            Data.TotalAmount = bwp.TotalAmount;
            Data.PaidOrRefundAmount = bwp.PaidOrRefundAmount;
        }

        public override int SaveData(FormCollection formCollection)
        {
            Data = new CustomerReturnAppliedEditContainer();

            FormParsingHelper.ParseFormsCollection(Data, formCollection, null, null);

            var wrapper = new ReturnCreditWrapper(AppSession);
            // The wrapper is loaded for the source ledger entry, so the links searched below
            // belong to that entry.
            wrapper.Load(Data.SourceCLId, null);

            // RecordType here comes from the parsed form, not from TargetTranType.
            if (Data.RecordType == RecordTypeEnum.SalesReturnPayment)
            {
                wrapper.Focus = PaymentFocusEnum.CreditMemo;
                var link = wrapper.OrderLinks.Where(f => f.CustomerLedgerRef.Id == Data.SourceCLId).FirstOrDefault();
                if (link == null)
                {
                    link = new CustomerLedgerOrderLinkSalesDoc();
                    link.PrepareForEdit(RecordTypeEnum.Unspecified);
                    link.CustomerLedgerRef = new EntityRef { Id = Data.SourceCLId };
                    link.PaymentRef = new EntityRef { Id = Data.DocNo };
                    link.DocNo = TargetDocNo;
                    link.TranType = TargetTranType;
                    link.PaymentExchangeRate = Data.PaymentExchangeRate;
                    link.SalesDocExchangeRate = Data.SalesDocExchangeRate;
                    wrapper.OrderLinks.Add(link);
                }

                // This runs for both a found and a new link, so editing an existing application
                // overwrites its amount rather than adding to it.
                link.AppliedAmount = -Data.AppliedAmount;

            }
            else
            {
                wrapper.Focus = PaymentFocusEnum.SalesReturn;
                var link = wrapper.SalesDocLinks.Where(f => f.CustomerLedgerRef.Id == Data.SourceCLId).FirstOrDefault();
                if (link == null)
                {
                    link = new CustomerLedgerAppliedSalesDoc();
                    link.PrepareForEdit(RecordTypeEnum.Unspecified);
                    link.CustomerLedgerRef = new EntityRef { Id = Data.SourceCLId };
                    link.CustomerLedgerToRef = new EntityRef { Id = Data.TargerCLId };
                    link.PaymentRef = new EntityRef { Id = Data.DocNo };
                    link.DocNo = TargetDocNo;
                    link.TranType = TargetTranType;
                    link.OriginatingTranType = TargetTranType; // the document credited, whose paid amount ProcessSalesDocLinks updates
                    link.PaymentExchangeRate = Data.PaymentExchangeRate;
                    link.SalesDocExchangeRate = Data.SalesDocExchangeRate;
                    wrapper.SalesDocLinks.Add(link);
                }

                link.AppliedAmount = -Data.AppliedAmount;

            }

            wrapper.Save(null);

            // Refreshing the session copy lets a later LoadData see the saved link and totals.
            PaymentModelHelper.UpdateDocInSessionState(wrapper);

            // The returned id is the one parsed from the form, not a value assigned by Save.
            return Data.Id;
        }
    }
}
