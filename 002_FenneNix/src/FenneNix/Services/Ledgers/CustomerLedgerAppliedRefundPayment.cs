/*
 * Records one application between two customer ledger entries: a refund reached through
 * CustomerLedgerRef, and a target reached through CustomerLedgerToRef, with the amount applied.
 * The target is joined both as a payment and as a customer return ship document, using left joins.
 * The combined properties PaymentRef, PaymentTranType and ExternalId return payment values when
 * _paymentRef is set and document values otherwise. The exchange rate uses the payment rate first,
 * then the return's rate, then 1. CFHelper converts amounts for display and for save.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class CustomerLedgerAppliedRefundPayment : IAORecord
    {
        public CustomerLedgerAppliedRefundPayment()
        {
            RecordInfo = new RecordInfoDetail();
        }
        /// <summary>
        /// Sql Row ID
        /// </summary>
        [NCColumn(Name = "ID")]
        public int Id { get; set; }

        /// <summary>
        /// Stored in the AmountApplied column; validation allows 0 through 100000000.
        /// </summary>
        [NCColumn("AmountApplied")]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0, 100000000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public virtual decimal AppliedAmount { get; set; }

        /// <summary>
        /// Inner join to the ledger entry the refund comes from (CustomerLedgerFromID).
        /// </summary>
        [NCJoinField(TableName = "CustomerLedger", ForeignKey = "CustomerLedgerFromID", PrimaryKey = "ID", PrimaryName = "ID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.CustomerLedger)]
        public EntityRef CustomerLedgerRef { get; set; }

        [NCJoinField(TableName = "CustomerLedger", ForeignKey = "CustomerLedgerToID", PrimaryKey = "ID", PrimaryName = "ID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.CustomerLedger)]
        public EntityRef CustomerLedgerToRef { get; set; }

        [NCRecordInfoColumns(CreatedDate = "DateCreated", ModifiedDate = "DateLastModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        public RecordInfoDetail RecordInfo { get; set; }

        #region Refund


        /// <summary>
        /// Resolved through CustomerLedgerRef's DocNo and TranType, with an inner join, so only
        /// refund rows are loaded.
        /// </summary>
        [NCExcludeFromSave]
        [NCParedJoinedJoinField(TableName = "Payment", ForeignKey = "DocNo", SourceForeignKey = "TranType", SourcePrimaryKey = "PaymentTranType",
            PrimaryKey = "ID", PrimaryName = "ID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Refund, SourceProperty = "CustomerLedgerRef")]
        public EntityRef RefundRef { get; set; }

        #endregion Refund

        #region Payment

        /// <summary>
        /// Whether this field is null decides which join every combined property below reads and
        /// writes.
        /// </summary>
        internal EntityRef _paymentRef;
        
        [NCExcludeFromSave]
        [NCParedJoinedJoinField(TableName = "Payment", ForeignKey = "DocNo", SourceForeignKey = "TranType", SourcePrimaryKey = "PaymentTranType",
            PrimaryKey = "ID", PrimaryName = "ID", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Payment, SourceProperty = "CustomerLedgerToRef")]
        public EntityRef PaymentRefRaw
        {
            get
            {
                return _paymentRef;
            }
            set
            {
                _paymentRef = value;
            }
        }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCParedJoinedJoinField(TableName = "tblShipDoc", ForeignKey = "DocNo", PrimaryName = "SDID", PrimaryKey = "SDID", Type = JoinTypeEnum.Left,
            SourceForeignKey = "TranType", SourcePrimaryKey = "SDTranType", RecordType = RecordTypeEnum.CustomerReturn, SourceProperty = "CustomerLedgerToRef")]
        public EntityRef DocRefRaw { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public EntityRef PaymentRef
        {
            get
            {
                // Falls back to the customer return document when no payment was joined.
                return _paymentRef != null ? _paymentRef : DocRefRaw;
            }
            set
            {
                // The setter chooses its target by whether _paymentRef is already set, not by the
                // value passed in.
                if (_paymentRef == null) DocRefRaw = value;
                else _paymentRef = value;
            }
        }


        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "FXRate", PropertyName = "PaymentRefRaw")]
        public decimal? PaymentExchangeRateRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDFXRate", PropertyName = "DocRefRaw")]
        public decimal? CRExchangeRateRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public decimal PaymentExchangeRate
        {
            get
            {
                // For example, with no payment rate and no return rate the result is 1.
                return PaymentExchangeRateRaw.HasValue ? PaymentExchangeRateRaw.Value : CRExchangeRateRaw.HasValue ? CRExchangeRateRaw.Value : 1m;
            }
            set
            {
                // This setter tests PaymentExchangeRateRaw for a value, not _paymentRef.
                if (PaymentExchangeRateRaw.HasValue) PaymentExchangeRateRaw = value;
                else CRExchangeRateRaw = value;
            }
        }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "FXRate", PropertyName = "RefundRef")]
        public decimal RefundExchangeRate { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "PaymentTranType", PropertyName = "PaymentRefRaw")]
        public RecordTypeEnum PaymentTranTypeRaw { get; set; }


        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDTranType", PropertyName = "DocRefRaw")]
        public RecordTypeEnum CRTranTypeRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public RecordTypeEnum PaymentTranType
        {
            get
            {
                // Picks the payment type when a payment was joined, otherwise the return document
                // type.
                return _paymentRef != null ? PaymentTranTypeRaw : CRTranTypeRaw;
            }
            set
            {
                if (_paymentRef == null) CRTranTypeRaw = value;
                else PaymentTranTypeRaw = value;
            }
        }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "Amount", PropertyName = "RefundRef")]
        public decimal Amount { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "PaymentDate", PropertyName = "RefundRef")]
        public DateTime Date { get; set; }

        #endregion Payment



        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public decimal ExchangeGainOrLoss { get; set; }



        public void SetForDisplay(bool aftersave = false)
        {
            CFHelper.GetDisplayAmounts(this, aftersave);
        }

        public void SetForSave()
        {
            CFHelper.GetSaveAmounts(this);
        }

        #region other stuff

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public virtual decimal Unapplied
        {
            get
            {
                // For example, a refund Amount of -100 with 30 applied leaves 70 unapplied.
                return -Amount - AppliedAmount;
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDQBTxnID", PropertyName = "DocRefRaw")]
        public string SDExternalIdRaw { get; set; }


        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "QBTxnID", PropertyName = "PaymentRefRaw")]
        public string ExternalIdRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCExcludeFromLoad]
        public string ExternalId
        {
            get
            {
                // Selects the QuickBooks id stored on the payment or on the ship document,
                // following the same _paymentRef rule.
                return _paymentRef != null ? ExternalIdRaw : SDExternalIdRaw;
            }
            set
            {
                if (_paymentRef != null) ExternalIdRaw = value;
                else SDExternalIdRaw = value;
            }
        }

        
        public virtual void PrepareForEdit(RecordTypeEnum payType)
        {
            // For a Payment, an empty _paymentRef is set so the combined properties route to
            // payment fields, with type Payment and rate 1; other types change nothing.
            int defFxRate = 1;
            if (payType == RecordTypeEnum.Payment)
            {
                _paymentRef = new EntityRef();
                PaymentTranTypeRaw = RecordTypeEnum.Payment;
                PaymentExchangeRateRaw = defFxRate;
            }
        }

        #endregion other stuff

    }
}
