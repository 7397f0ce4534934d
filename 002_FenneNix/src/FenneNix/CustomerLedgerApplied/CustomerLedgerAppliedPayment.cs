/*
 * Extends the applied-link record with payment details (tender type, date, amount, external id)
 * joined from either the Payment row or the tblShipDoc row. Each detail has a Payment Raw and a
 * tblShipDoc Raw property, and a combined property prefers the Payment value and falls back to the
 * tblShipDoc one. The overridden PrepareForEdit fills in the Payment-side raws so that the
 * combined setters write to the Payment side for a new payment. SetForDisplay is meant to run
 * after load or save to fill display amounts.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace FenneNix
{
    public class CustomerLedgerAppliedPayment : CustomerLedgerApplied, ICustomerLedgerApplied, ICustomerLedgerAppliedRefundAmount
    {
        #region Payment
        
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "PaymentType", PropertyName = "PaymentRefRaw")]
        public TenderTypeEnum TenderType { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "PaymentDate", PropertyName = "PaymentRefRaw")]
        public DateTime? DateRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDDate", PropertyName = "DocRefRaw")]
        public DateTime? SDDateRaw { get; set; }

        /// <summary>
        /// Prefers PaymentDate, then SDDate, then today's local date; the setter writes DateRaw
        /// only if it already has a value, otherwise SDDateRaw.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Date")]
        public DateTime Date { get
        {
            if (DateRaw.HasValue) return DateRaw.Value;
            if (SDDateRaw.HasValue) return SDDateRaw.Value;
            return DateTime.Now.Date;
        }
            set
            {
                if (DateRaw.HasValue) DateRaw = value;
                else SDDateRaw = value;
            } }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "Amount", PropertyName = "PaymentRefRaw")]
        public decimal? AmountRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDAmount", PropertyName = "DocRefRaw")]
        public decimal? SDAmountRaw { get; set; }

        /// <summary>
        /// Prefers the Payment Amount, then SDAmount, then 0. For example, AmountRaw null and
        /// SDAmountRaw 75 reads 75; setting 80 then updates SDAmountRaw.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        public decimal Amount
        {
            get
            {
                if (AmountRaw.HasValue) return AmountRaw.Value;
                if (SDAmountRaw.HasValue) return SDAmountRaw.Value;
                return 0;
            }
            set 
            {
                if (AmountRaw.HasValue) AmountRaw = value;
                else SDAmountRaw = value;
            }
        }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDID", PropertyName = "DocRef")]
        public int DocNo { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDTranType", PropertyName = "DocRef")]
        public RecordTypeEnum TranType { get; set; }

        #endregion

        /// <summary>
        /// Virtual; passes this object and the aftersave flag to CFHelper.GetDisplayAmounts; the
        /// services call it with true after base.Save.
        /// </summary>
        public virtual void SetForDisplay(bool aftersave = false)
        {
            CFHelper.GetDisplayAmounts<CustomerLedgerAppliedPayment>(this, aftersave);
        }

        /// <summary>
        /// Amount plus AppliedAmount, because applied amounts on this link are held as negatives.
        /// For example, Amount 100 and AppliedAmount -40 gives 60.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public virtual decimal Unapplied
        {
            get
            {
                return Amount + AppliedAmount;
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDQBTxnID",
            PropertyName = "DocRefRaw")]
        public string SDExternalIdRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "QBTxnID",
            PropertyName = "PaymentRefRaw")]
        public string ExternalIdRaw { get; set; }

        /// <summary>
        /// Chooses its side by AmountRaw.HasValue, not by ExternalIdRaw, so the id follows
        /// whichever side supplies Amount.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        public string ExternalId
        {
            get
            {
                if (AmountRaw.HasValue) return ExternalIdRaw;
                return SDExternalIdRaw;
            }
            set
            {
                if (AmountRaw.HasValue) ExternalIdRaw = value;
                else SDExternalIdRaw = value;
            }
        }

        /// <summary>
        /// After the base sets up the Payment reference, this sets AmountRaw to 0 and DateRaw to
        /// DateTime.MinValue. Making them non-null routes Amount, Date and ExternalId to the
        /// Payment side; until a date is set, Date reads MinValue rather than today.
        /// </summary>
        public override void PrepareForEdit(RecordTypeEnum payType)
        {
            base.PrepareForEdit(payType);
            if (payType == RecordTypeEnum.Payment)
            {
                AmountRaw = 0;
                DateRaw = default(DateTime);
            }
        }
    }
}
