using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// Base of the customer money documents stored in table Payment: payments, refunds and the payments or
    /// refunds shown on a ship doc or customer return. RecordType (PaymentTranType) tells them apart.
    /// </summary>
    public class PaymentBase : AOSyncedEntity
    {
        public PaymentBase()
        {
            ExchangeRate = decimal.One;
            Date = DateTime.Today;
            GatewayTransactions = new List<GatewayTransaction>();
        }

        [NCColumn(Name = "ID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        [NCRecordInfoColumns(CreatedDate = "DateTimeCreated", ModifiedDate = "DateTimeModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        [NCReadOnly]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCColumn(Name = "PaymentTranType")]
        [NCReadOnly]
        public RecordTypeEnum RecordType { get; set; }

        [NCJoinField(TableName = "Customer", ForeignKey = "CustomerID", PrimaryKey = "NCCustomerID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Customer)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef CustomerRef { get; set; }

        [NCColumn(Name = "PaymentDate")]
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime Date { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal Amount { get; set; }

        [NCJoinField(TableName = "PaymentMethod", ForeignKey = "PaymentMethod", PrimaryKey = "NCPaymentMethodID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PaymentMethod)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef PaymentMethodRef { get; set; }

        /// <summary>Card or cash/check: the payment type of the payment method.</summary>
        [NCColumn(Name = "PaymentType")]
        public TenderTypeEnum TenderType { get; set; }

        [NCColumn(Name = "RefNo")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string RefNumber { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Memo { get; set; }

        [NCJoinField(TableName = "Account", ForeignKey = "DepositToAccountID", PrimaryKey = "NCAccountID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef AccountRef { get; set; }

        [NCJoinField(TableName = "Currency", ForeignKey = "CurrencyID", PrimaryKey = "NCCurrencyID",
            PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Currency)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef CurrencyRef { get; set; }

        [NCColumn(Name = "FXRate")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal ExchangeRate { get; set; }

        /// <summary>The document the money is for (a refund's customer return, a payment's ship doc).</summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public int DocNo { get; set; }

        public RecordTypeEnum TranType { get; set; }

        /// <summary>The sales order behind the document.</summary>
        [NCExcludeFromSave]
        public virtual int OrderNo { get; set; }

        /// <summary>The card gateway a card payment is charged through.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public EntityRef PaymentGatewayRef { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public List<GatewayTransaction> GatewayTransactions { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public virtual bool IsReadOnly { get; set; }

        /// <summary>
        /// The card transaction that holds the money now: the last approved authorize, sale, capture or force
        /// that no later approved void or credit points back to; an unsaved empty one (Id 0) when there is none.
        /// </summary>
        public GatewayTransaction GetActiveGatewayTransaction()
        {
            if (GatewayTransactions == null)
                return new GatewayTransaction();
            var approved = GatewayTransactions.Where(t => t.ResponseApproved).ToList();
            var reversed = new HashSet<string>(approved
                .Where(t => t.RequestType == GatewayTranTypeEnum.Void || t.RequestType == GatewayTranTypeEnum.Credit)
                .Select(t => t.PreviousTransactionId)
                .Where(id => !string.IsNullOrEmpty(id)));
            return approved
                .Where(t => t.RequestType == GatewayTranTypeEnum.Authorize || t.RequestType == GatewayTranTypeEnum.Sale
                            || t.RequestType == GatewayTranTypeEnum.Capture || t.RequestType == GatewayTranTypeEnum.Force)
                .Where(t => !reversed.Contains(t.ResponseTransactionId))
                .LastOrDefault() ?? new GatewayTransaction();
        }
    }
}
