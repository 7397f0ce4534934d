/*
 * Models a row that links a customer ledger transaction to a sales order, with the same Payment or
 * tblShipDoc dual-source pattern as CustomerLedgerApplied. CustomerLedgerRef reaches the Payment
 * row and the tblShipDoc row through left joins. Combined properties pick the side by whether
 * _paymentRef is null, or, for the exchange rate, by which raw rate has a value. DocRef, by
 * contrast, joins tblSalesOrder on this row's own DocNo and TranType. PrepareForEdit switches a
 * new link to the Payment side and must run before the combined setters. SetForSave is public
 * here, unlike in CustomerLedgerApplied.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class CustomerLedgerOrderLink : IAORecord
    {
        /// <summary>
        /// Backing store for PaymentRefRaw; its being null routes PaymentRef and PaymentTranType to
        /// the tblShipDoc side.
        /// </summary>
        internal EntityRef _paymentRef;

        public CustomerLedgerOrderLink()
        {
            RecordInfo = new RecordInfoDetail();
        }

        [NCColumn(Name = "ID")]
        public int Id { get; set; }

        /// <summary>
        /// Joined on the CustomerLedgerID column, a single ledger link, unlike the From/To pair in
        /// CustomerLedgerApplied.
        /// </summary>
        [NCJoinField(TableName = "CustomerLedger", ForeignKey = "CustomerLedgerID",
            PrimaryKey = "ID", PrimaryName = "ID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.CustomerLedger)]
        public EntityRef CustomerLedgerRef { get; set; }

        /// <summary>
        /// Plain properties with no join attribute; DocRef's join matches SOID and SOTranTypeID
        /// against them.
        /// </summary>
        public int DocNo { get; set; }

        public RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// The Range attribute limits it to non-negative values, and it is not virtual, unlike
        /// AppliedAmount in CustomerLedgerApplied.
        /// </summary>
        [NCColumn("AmountApplied")]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0d, double.MaxValue,
            ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public decimal AppliedAmount { get; set; }

        [NCRecordInfoColumns(CreatedDate = "DateCreated", ModifiedDate = "DateLastModified",
            CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        public RecordInfoDetail RecordInfo { get; set; }

        #region Payment/CR

        /// <summary>
        /// Left join from CustomerLedgerRef to Payment.ID on DocNo with TranType matched against
        /// PaymentTranType; it is null when no Payment row joins.
        /// </summary>
        [NCExcludeFromSave]
        [NCParedJoinedJoinField(TableName = "Payment",
            ForeignKey = "DocNo", PrimaryKey = "ID", PrimaryName = "ID", SourceForeignKey = "TranType", SourcePrimaryKey = "PaymentTranType",
            Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Payment,
            SourceProperty="CustomerLedgerRef")]
        public EntityRef PaymentRefRaw
        {
            get
            {
                return _paymentRef;
            }
            set { _paymentRef = value; }
        }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCParedJoinedJoinField(TableName = "tblShipDoc",
            ForeignKey = "DocNo", PrimaryKey = "SDID", PrimaryName = "SDID",
            Type = JoinTypeEnum.Left,
            SourceForeignKey = "TranType", SourcePrimaryKey = "SDTranType",
            RecordType = RecordTypeEnum.CustomerReturn, SourceProperty = "CustomerLedgerRef")]
        public EntityRef DocRefRaw { get; set; }


        /// <summary>
        /// Returns _paymentRef when present, else DocRefRaw; the setter writes to the same side the
        /// getter reads.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public EntityRef PaymentRef
        {
            get
            {
                if (_paymentRef == null) return DocRefRaw;
                return _paymentRef;
            }
            set
            {
                if (_paymentRef == null) DocRefRaw = value;
                else _paymentRef = value;
            }
        }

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
                if (_paymentRef == null) return CRTranTypeRaw;
                return PaymentTranTypeRaw;
            }
            set
            {
                if (_paymentRef == null) CRTranTypeRaw = value;
                else PaymentTranTypeRaw = value;
            }
        }

        /// <summary>
        /// An inner join to tblSalesOrder, matched on SOID and SOTranTypeID against this row's
        /// DocNo and TranType.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCParedJoinField(TableName = "tblSalesOrder",
            ForeignKey = "DocNo", PrimaryKey = "SOID",
            Type = JoinTypeEnum.Inner,
            SourceForeignKey = "TranType", SourcePrimaryKey = "SOTranTypeID")]
        public EntityRef DocRef { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "FXRate", PropertyName = "PaymentRefRaw")]
        public decimal? PaymentExchangeRateRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDFXRate", PropertyName = "DocRefRaw")]
        public decimal? CRExchangeRateRaw { get; set; }

        /// <summary>
        /// Falls back in order: Payment FXRate, then tblShipDoc SDFXRate, then 1; a set on a fresh
        /// object lands in CRExchangeRateRaw.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public decimal PaymentExchangeRate
        {
            get
            {
                if (PaymentExchangeRateRaw.HasValue) return PaymentExchangeRateRaw.Value;
                if (CRExchangeRateRaw.HasValue) return CRExchangeRateRaw.Value;
                return 1;
            }
            set
            {
                if (PaymentExchangeRateRaw.HasValue) PaymentExchangeRateRaw = value;
                else CRExchangeRateRaw = value;
            }
        }

        /// <summary>
        /// Reads SOFXRate from the sales-order join; it is 0 when not loaded.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SOFXRate", PropertyName = "DocRef")]
        public decimal SalesDocExchangeRate { get; set; }

        /// <summary>
        /// The TranType column from the Payment join.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "TranType", PropertyName = "PaymentRefRaw")]
        public RecordTypeEnum OriginatingTranType { get; set; }

        #endregion

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public decimal ExchangeGainOrLoss { get; set; }

        /// <summary>
        /// Hands this object to CFHelper.GetSaveAmounts before persistence.
        /// </summary>
        public void SetForSave()
        {
            CFHelper.GetSaveAmounts<CustomerLedgerOrderLink>(this);
        }

        /// <summary>
        /// If the payment does not exist, this prepares the values for the save so it can create a new payment
        /// </summary>
        /// <param name="payType"></param>
        public virtual void PrepareForEdit(RecordTypeEnum payType)
        {
            // For the Payment type only, creates an empty _paymentRef and sets the Payment-side
            // type and an exchange rate of 1, so the combined properties route to the Payment
            // side.
            if (payType == RecordTypeEnum.Payment)
            {
                const int initExchangeRate = 1;
                PaymentTranTypeRaw = RecordTypeEnum.Payment;
                _paymentRef = new EntityRef();
                PaymentExchangeRateRaw = initExchangeRate;
            }
        }

        #region Refund Link

        /// <summary>
        /// Display. How much of this is refunded to other credit memos?
        /// </summary>
        [UIHint("Amount")]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public decimal RefundAmount { get; set; }


        /// <summary>
        /// Whether this payment is refunded or not
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public bool CanDelete
        {
            get
            {
                // True only when both the applied and refund amounts are 0.
                return AppliedAmount == 0 && RefundAmount == 0;
            }
        }
        #endregion
    }
}
