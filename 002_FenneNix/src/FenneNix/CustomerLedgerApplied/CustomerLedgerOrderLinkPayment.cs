/*
 * Adds payment details (tender type, date, amount) to an order link, each resolved from the
 * Payment row when present and from the tblShipDoc row otherwise. The overridden PrepareForEdit
 * seeds the Payment-side raws so the combined setters target the Payment side. SetForDisplay fills
 * display amounts through CFHelper.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class CustomerLedgerOrderLinkPayment : CustomerLedgerOrderLink, ICustomerLedgerApplied, ICustomerLedgerAppliedRefundAmount
    {
        #region Payment
        [NCExcludeFromSave]
        [Display(ResourceType= typeof(Resources.PropertyNames))]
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
        /// PaymentDate, then SDDate, then today's local date; the setter writes DateRaw only if it
        /// already has a value, otherwise SDDateRaw.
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
        /// AmountRaw, then SDAmountRaw, then 0; the setter writes whichever side the getter would
        /// prefer, defaulting to SDAmountRaw.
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
        #endregion

        public void SetForDisplay(bool aftersave = false)
        {
            CFHelper.GetDisplayAmounts<CustomerLedgerOrderLinkPayment>(this, aftersave);
        }

        /// <summary>
        /// Amount plus AppliedAmount. For example, 100 and -40 give 60, though AppliedAmount's
        /// Range attribute allows only non-negative values on this type.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public decimal Unapplied
        {
            get
            {
                return Amount + AppliedAmount;
            }
        }

        /// <summary>
        /// After the base setup, AmountRaw becomes 0 and DateRaw becomes DateTime.MinValue, so
        /// Amount and Date read and write the Payment side.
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
