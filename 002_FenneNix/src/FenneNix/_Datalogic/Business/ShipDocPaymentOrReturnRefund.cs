/*
 * A payment or return refund applied to a ship document. It extends PaymentBase with the applied
 * amount, read from the AmountApplied column, and an exchange gain or loss.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class ShipDocPaymentOrReturnRefund : PaymentBase
    {
        [NCColumn("AmountApplied")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal AppliedAmount { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        public decimal ExchangeGainOrLoss { get; set; }

        /// <summary>
        /// Overridden only to attach attributes that exclude OrderNo from reports and from loading.
        /// </summary>
        [NCReportField(Include = false)]
        [NCExcludeFromLoad]
        public override int OrderNo { get => base.OrderNo; set => base.OrderNo = value; }
    }
}
