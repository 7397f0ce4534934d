using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>A customer return (tblShipDoc, tran type 10): goods of a ship doc coming back into stock and
    /// the refund owed for them.</summary>
    public class CustomerReturn : ShipDocBase
    {
        public CustomerReturn()
        {
            TranType = RecordTypeEnum.CustomerReturn;
        }

        public CustomerReturn(SessionInfo session) : base(session, RecordTypeEnum.CustomerReturn)
        {
        }

        /// <summary>The goods are back (the returned check box).</summary>
        [NCColumn("SDIsShipped")]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsReturned { get; set; }

        [NCColumn("SDPaymentAmount")]
        [NCReadOnly]
        [NCExcludeFromImport]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal RefundAmount { get; set; }

        /// <summary>What is still to be refunded.</summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        [NCReadOnly]
        [UIHint("Amount")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal BalanceAmount
        {
            get { return TotalAmount - RefundAmount; }
        }
    }
}
