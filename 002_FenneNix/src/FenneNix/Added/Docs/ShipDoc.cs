using System;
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

        [NCColumn("SDAmountPaid")]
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
