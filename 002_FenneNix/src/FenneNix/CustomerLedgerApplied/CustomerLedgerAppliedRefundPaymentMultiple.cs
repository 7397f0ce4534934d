/*
 * Adds a per-document applied amount to a refund-payment link and takes it off the unapplied
 * balance.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace FenneNix
{
    public class CustomerLedgerAppliedRefundPaymentMultiple : CustomerLedgerAppliedRefundPayment
    {
        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Range(0, 100000000,
            ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public decimal AppliedToDoc { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override decimal Unapplied
        {
            get
            {
                // Subtracts AppliedToDoc from the base Unapplied. For example, a base of 60 with
                // AppliedToDoc 25 gives 35; the Range attribute limits AppliedToDoc to 0 through
                // 100,000,000.
                return base.Unapplied - AppliedToDoc;
            }
        }
    }
}
