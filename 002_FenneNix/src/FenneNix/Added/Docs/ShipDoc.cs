using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>A ship doc (tblShipDoc, tran type 4): the goods of sales order lines filled from stock and
    /// shipped, the payment taken for them, and the status that follows from both.</summary>
    public class ShipDoc : ShipDocBase
    {
        public ShipDoc()
        {
            TranType = RecordTypeEnum.ShipDoc;
        }

        public ShipDoc(SessionInfo session) : base(session, RecordTypeEnum.ShipDoc)
        {
        }

        /// <summary>The goods have left (the ship check box).</summary>
        [NCColumn("SDIsShipped")]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsShipped { get; set; }

        [NCColumn("SDNumOfPackages")]
        [Display(ResourceType = typeof(PropertyNames))]
        public int TotalPackages { get; set; }

        [NCColumn("SDShipDocRef")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string TrackingNo { get; set; }

        /// <summary>How the customer pays for the shipment (kept by the payment, not saved with the ship doc).</summary>
        [NCJoinField(TableName = "PaymentMethod", ForeignKey = "SDPaymentMethodID", PrimaryKey = "NCPaymentMethodID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PaymentMethod)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef PaymentMethodRef { get; set; }

        [NCColumn("SDPaymentAmount")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [UIHint("NegativeAmount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal PaidAmount { get; set; }

        [NCExcludeFromSave, NCExcludeFromLoad]
        [NCReadOnly]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal BalanceAmount
        {
            get { return TotalAmount - PaidAmount; }
        }

        /// <summary>The style of a sales order style line, with the quantities and prices of its selections, for the style wizard.</summary>
        public StyleDoc GetStyle(StyleSalesOrderLineItem line)
        {
            var style = new StyleDocService(AppSession).Load(line.ItemRef.Id, line.Quantity, CustomerRef.Id, RecordTypeEnum.ShipDoc,
                CurrencyRef == null ? 0 : CurrencyRef.Id, ExchangeRate);
            style.LineId = line.Id;
            style.IsSingle = line.IsSingle;
            foreach (StyleSalesOrderSelection sel in line.Selections)
            {
                var item = style.Items.FirstOrDefault(s => s.Id == sel.StyleMatrixId);
                if (item != null)
                {
                    item.Price = sel.Price;
                    item.Quantity = sel.Quantity;
                }
            }
            return style;
        }

        /// <summary>Terms that want the order paid by the time it ships, and it is not paid in full.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        internal bool IsPaymentPending
        {
            get
            {
                bool payBeforeShipping = TermType == TermPayTypeEnum.PaidInFullUponOrdering
                                         || TermType == TermPayTypeEnum.PaidInFullUponShipping
                                         || TermType == TermPayTypeEnum.PaymentUponOrderingPaidInFullUponShipping;
                return payBeforeShipping && Math.Round(BalanceAmount, 2) != decimal.Zero;
            }
        }
    }
}
