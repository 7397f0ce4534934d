/*
 * Models one row of the CustomerLedgerApplied table, which links a customer ledger transaction
 * that is paid or refunded to the ledger transaction that records the payment or refund. The
 * record reaches its source document through CustomerLedgerRef in two ways: by a left join to the
 * Payment table and by a left join to tblShipDoc. Paired Raw properties are filled from those
 * joins. Combined properties such as PaymentRef, PaymentTranType and PaymentExchangeRate then read
 * and write whichever side applies, and the private _paymentRef being null or not is the switch.
 * PrepareForEdit turns on the Payment side for a new payment, so it must run before those combined
 * setters are used.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace FenneNix
{
    public class CustomerLedgerApplied : IAORecord
    {
        /// <summary>
        /// Backing store for PaymentRefRaw, and the switch for PaymentRef and PaymentTranType: when
        /// it is null, those properties use the tblShipDoc side (DocRefRaw, CRTranTypeRaw); when it
        /// is set, they use the Payment side.
        /// </summary>
        internal EntityRef _paymentRef;

        /// <summary>
        /// Creates RecordInfo here so a newly built record never holds a null RecordInfo before it
        /// is saved.
        /// </summary>
        public CustomerLedgerApplied()
        {
            RecordInfo = new RecordInfoDetail();
        }

        [NCColumn(Name = "ID")]
        public int Id { get; set; }

        /// <summary>
        /// Virtual so derived link types can override it; GetUnapplied in the payment service
        /// stores it as the negated Applied column.
        /// </summary>
        [NCColumn("AmountApplied")]
        [UIHint("Amount")]
        public virtual decimal AppliedAmount { get; set; }

        /// <summary>
        /// Customer Ledger Transaction which is paid or refunded
        /// </summary>
        [NCJoinField(TableName = "CustomerLedger", ForeignKey = "CustomerLedgerFromID",
            PrimaryKey = "ID", PrimaryName = "ID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.CustomerLedger)]
        public EntityRef CustomerLedgerRef { get; set; }

        /// <summary>
        /// Customer Ledger Transaction which records the payment or refund
        /// </summary>
        [NCJoinField(TableName = "CustomerLedger", ForeignKey = "CustomerLedgerToID",
            PrimaryKey = "ID", PrimaryName = "ID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.CustomerLedger)]
        public EntityRef CustomerLedgerToRef { get; set; }

        [NCRecordInfoColumns(CreatedDate = "DateCreated", ModifiedDate = "DateLastModified",
            CreatedBy="UserCreated", ModifiedBy="UserLastModified")]
        public RecordInfoDetail RecordInfo { get; set; }

        #region Payment/CR

        /// <summary>
        /// Its join matches Payment.ID to the ledger's DocNo, with the ledger's TranType matched
        /// against PaymentTranType, through CustomerLedgerRef. It is a left join, so it stays null
        /// when the ledger row has no Payment, and reads and writes go straight to _paymentRef.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCParedJoinedJoinField(TableName = "Payment",
            ForeignKey = "DocNo", PrimaryKey = "ID", PrimaryName = "ID",
            Type = JoinTypeEnum.Left, SourceForeignKey = "TranType", SourcePrimaryKey = "PaymentTranType",
            RecordType = RecordTypeEnum.Payment, SourceProperty="CustomerLedgerRef")]
        public EntityRef PaymentRefRaw
        {
            get
            {
                return _paymentRef;
            }
            set { _paymentRef = value; }
        }

        /// <summary>
        /// Same left-join shape as PaymentRefRaw but against tblShipDoc (SDID, SDTranType) with
        /// RecordType CustomerReturn; it serves as the fallback source when no Payment row joined.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCParedJoinedJoinField(TableName = "tblShipDoc",
            ForeignKey = "DocNo", PrimaryKey = "SDID", PrimaryName = "SDID",
            Type = JoinTypeEnum.Left,
            SourceForeignKey = "TranType", SourcePrimaryKey = "SDTranType",
            RecordType = RecordTypeEnum.CustomerReturn, SourceProperty = "CustomerLedgerRef")]
        public EntityRef DocRefRaw { get; set; }

        /// <summary>
        /// Returns _paymentRef when present, otherwise DocRefRaw; the setter writes to the same
        /// side the getter reads, so setting it while _paymentRef is null never creates a Payment
        /// link.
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

        /// <summary>
        /// Unlike DocRefRaw, this is an inner join reached through CustomerLedgerToRef, the ledger
        /// row that records the payment or refund, not the one being paid.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCParedJoinedJoinField(TableName = "tblShipDoc",
            ForeignKey = "DocNo", PrimaryKey = "SDID",
            Type = JoinTypeEnum.Inner,
            SourceForeignKey = "TranType", SourcePrimaryKey = "SDTranType",
            SourceProperty = "CustomerLedgerToRef")]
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
        /// Falls back in order: the Payment FXRate, then the tblShipDoc SDFXRate, then 1. For
        /// example, with both raws null it reads 1. The setter writes PaymentExchangeRateRaw only
        /// when it already has a value, so on a fresh object a set lands in CRExchangeRateRaw.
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
        /// Non-nullable, so it reads 0 when no SDFXRate was loaded for DocRef.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "SDFXRate", PropertyName="DocRef")]
        public decimal SalesDocExchangeRate { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "PaymentTranType", PropertyName = "PaymentRefRaw")]
        public RecordTypeEnum PaymentTranTypeRaw { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLayout]
        [NCJoinFieldExtension(FieldName = "SDTranType", PropertyName = "DocRefRaw")]
        public RecordTypeEnum CRTranTypeRaw { get; set; }

        /// <summary>
        /// The TranType column of the Payment join, kept apart from PaymentTranTypeRaw, which holds
        /// PaymentTranType.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinFieldExtension(FieldName = "TranType", PropertyName = "PaymentRefRaw")]
        public RecordTypeEnum OriginatingTranType {get; set; }

        /// <summary>
        /// Chooses CRTranTypeRaw or PaymentTranTypeRaw with the same _paymentRef test as
        /// PaymentRef, so the type and the reference always come from the same side.
        /// </summary>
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
        #endregion

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Amount")]
        public decimal ExchangeGainOrLoss { get; set; }

        /// <summary>
        /// If the payment does not exist, this prepares the values for the save so it can create a new payment
        /// </summary>
        /// <param name="payType"></param>
        public virtual void PrepareForEdit(RecordTypeEnum payType)
        {
            const int initExchangeRate = 1;
            // Only a Payment pay type does anything. It creates an empty EntityRef so _paymentRef
            // is non-null, which routes PaymentRef and PaymentTranType to the Payment side, and
            // sets PaymentExchangeRateRaw to 1 so PaymentExchangeRate routes there too. Any other
            // type leaves the tblShipDoc side in charge.
            if (payType == RecordTypeEnum.Payment)
            {
                PaymentTranTypeRaw = RecordTypeEnum.Payment;
                _paymentRef = new EntityRef();
                PaymentExchangeRateRaw = initExchangeRate;
            }
        }

        #region Refund Link

        /// <summary>
        /// The services call this before base.Save; it hands the whole object to
        /// CFHelper.GetSaveAmounts.
        /// </summary>
        internal void SetForSave()
        {
            CFHelper.GetSaveAmounts<CustomerLedgerApplied>(this);
        }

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
        public bool CanDelete { get
        {
            // True only when both AppliedAmount and RefundAmount are exactly 0; RefundAmount is
            // filled by the refund service after listing, so it reads 0 until then.
            return AppliedAmount == 0 && RefundAmount == 0;
        } }
        #endregion
    }
}
