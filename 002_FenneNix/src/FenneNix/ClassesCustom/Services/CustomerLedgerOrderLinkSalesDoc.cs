using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>
    /// This is a special class for bringing back the original sales doc data along with the link info, 
    /// since this is a source --> payment(s) / refund(s) relationship (a customer ledger object
    /// can be both a source and a payment / refund... but only if it had applied amounts to both,
    /// and neither the source family or the payment / refund family can ever apply to each other)
    /// </summary>
    public class CustomerLedgerOrderLinkSalesDoc : CustomerLedgerOrderLink, ICustomerLedgerAppliedRefundAmount
    { 
        //these columns are bought back locally from the original doc, which is why we need the join specifications
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SOOrderDate", PropertyName = "DocRef")]
        [UIHint("Date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Loaded through the DocRef join from the sales doc and never saved.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SOAmount", PropertyName = "DocRef")]
        [UIHint("Amount")]
        public decimal TotalAmount { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SOPaymentAmount", PropertyName = "DocRef")]
        [UIHint("Amount")]
        public decimal PaidOrRefundAmount { get; set; }

        /// <summary>
        /// RefundAmount is subtracted only for non-refund links. E.g. total 500, paid 200, refund
        /// 50 gives 250 for a payment and 300 for a refund.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        public decimal OpenAmount => TotalAmount - PaidOrRefundAmount - (PaymentTranType != RecordTypeEnum.Refund ? RefundAmount : 0);
        
        /// <summary>
        /// AppliedAmount is added for payments and subtracted for refunds. E.g. open 250 with 100
        /// applied gives 350 or 150.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        public decimal Unapplied => OpenAmount + (PaymentTranType != RecordTypeEnum.Refund ? AppliedAmount : -AppliedAmount);

        public void SetForDisplay(bool aftersave = false)
        {
            CFHelper.GetDisplayAmounts(this, aftersave);
        }

    }
}
