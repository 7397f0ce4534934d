/*
 * Presents an applied link from the sales-document side, reading date, total, paid amount, number,
 * type and external id from the DocRef join. It derives the open and unapplied balances from those
 * values. SetForDisplay fills display amounts and then copies DocRef's id into DocNo.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace FenneNix
{
    public class CustomerLedgerAppliedSalesDoc : CustomerLedgerApplied, ICustomerLedgerAppliedRefundAmount
    {
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDDate", PropertyName = "DocRef")]
        [UIHint("Date")]
        public DateTime Date { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDAmount", PropertyName = "DocRef")]
        [UIHint("Amount")]
        public decimal TotalAmount { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDPaymentAmount", PropertyName = "DocRef")]
        [UIHint("Amount")]
        public decimal PaidOrRefundAmount { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        public decimal OpenAmount { get
        {
            return TotalAmount - PaidOrRefundAmount;
        } }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        public decimal Unapplied
        {
            get
            {
                // Subtracts AppliedAmount, unlike the payment-side classes, which add it. For
                // example, OpenAmount 300 and AppliedAmount 120 give 180.
                return OpenAmount - AppliedAmount;
            }
        }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDID", PropertyName = "DocRef")]
        public int DocNo { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDTranType", PropertyName = "DocRef")]
        public RecordTypeEnum TranType { get; set; }


        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDQBTxnID", PropertyName = "DocRef")]
        public string ExternalId { get; set; }

        internal void SetForDisplay(bool aftersave = false)
        {
            CFHelper.GetDisplayAmounts<CustomerLedgerAppliedSalesDoc>(this, aftersave);

            // Runs after CFHelper; if DocRef is null or zero, DocNo keeps the value loaded from
            // the SDID join.
            if (!DocRef.IsNullOrZero()) DocNo = DocRef.Id;
        }
    }
}
