/*
 * Models a payment record whose applied and unapplied totals are computed on demand from in-memory
 * link lists, not stored. The constructor sets the record type and starts every list empty. Focus
 * chooses which list counts: order links when it is Payments, sales-document links otherwise.
 * CanProcess checks the gateway transactions inherited from the base type.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    public class Payment : PaymentBase
    {
        public Payment() : base()
        {
            // The lists start empty rather than null, so the Sum calls in AppliedAmount return
            // zero instead of throwing.
            RecordType = RecordTypeEnum.Payment;
            OrderLinks = new List<CustomerLedgerOrderLinkSalesDoc>();
            SalesDocLinks = new List<CustomerLedgerAppliedSalesDoc>();
            CreditCard = new CreditCardInfo();
            RefundLinks = new List<CustomerLedgerAppliedRefundPayment>();
        }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public CreditCardInfo CreditCard { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public PaymentFocusEnum Focus { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public List<CustomerLedgerOrderLinkSalesDoc> OrderLinks { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public List<CustomerLedgerAppliedSalesDoc> SalesDocLinks { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public List<CustomerLedgerAppliedRefundPayment> RefundLinks { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public decimal AppliedAmount
        {
            get
            {
                decimal total = 0;
                // The link sum is negated, so links totalling -30 give an applied amount of 30.
                if (Focus == PaymentFocusEnum.Payments)
                    total = -OrderLinks.Select(o => o).Sum(s => s.AppliedAmount);
                else
                    total = -SalesDocLinks.Select(o => o).Sum(s => s.AppliedAmount);
                return total;
            }
            // Assignments are ignored, and the value is always recomputed from the links.
            set { }
        }

        /// <summary>
        /// With Amount 100 and an applied amount of 30, this gives 70.
        /// </summary>
        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal UnappliedAmount { get { return Amount - AppliedAmount; } }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public bool CanProcess
        {
            get
            {
                // Processing is refused only when an active gateway transaction exists and already
                // has a nonzero Id.
                if (GatewayTransactions != null && GatewayTransactions.Count > 0)
                {
                    GatewayTransaction activeTran = GetActiveGatewayTransaction();
                    if (activeTran == null)
                        return true;
                    else
                        return activeTran.Id == 0;
                }
                return true;
            }
        }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public bool WasRefunded { get; set; }
    }
}
