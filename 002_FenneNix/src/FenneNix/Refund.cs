/*
 * Models a refund record whose applied total is derived from the payments it is applied to, a list
 * the constructor starts empty. The constructor does not set CreditCard, so it stays null until
 * assigned.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    public class Refund : PaymentBase
    {
        public Refund() : base()
        {
            RecordType = RecordTypeEnum.Refund;
            AppliedTo = new List<CustomerLedgerAppliedRefundPaymentMultiple>();
        }

        [NCExcludeFromSave, NCExcludeFromLoad]
        public CreditCardInfo CreditCard { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public decimal AppliedAmount
        {
            get
            {
                // The sign is flipped as in Payment, so applied links summing to -50 report 50.
                return -AppliedTo.Select(o => o).Sum(s => s.AppliedAmount);
            }
            set { }
        }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public List<CustomerLedgerAppliedRefundPaymentMultiple> AppliedTo { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public bool CanProcess { get { return true; } }
    }
}
