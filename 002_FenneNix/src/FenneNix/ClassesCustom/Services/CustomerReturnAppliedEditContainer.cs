/*
 * Holds one editable application of an amount from one customer ledger entry to another as flat
 * fields. The open, unapplied and maximum-applicable amounts are recomputed from those fields on
 * every read.
 */
using NLog;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class CustomerReturnAppliedEditContainer : IAORecord
    {
        public int Id { get; set; }
        public int SourceCLId { get; set; }
        public int TargerCLId { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public string Date { get; set; }
        [UIHint("Amount")]
        public decimal Amount { get; set; }
        [UIHint("Amount")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0d, double.MaxValue, ErrorMessageResourceType =typeof(Resources.ValidationErrors) , ErrorMessageResourceName = "Range")]
        public decimal AppliedAmount { get; set; }
        [UIHint("Amount")]
        public decimal PaidOrRefundAmount { get; set; }
        [UIHint("Amount")]
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// AppliedAmount is added back, so the open amount includes what this row already applies.
        /// </summary>
        [UIHint("Amount")]
        public decimal OpenAmount => TotalAmount - PaidOrRefundAmount + AppliedAmount;
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Unapplied => Amount - AppliedAmount;

        /// <summary>
        /// Unapplied + AppliedAmount equals Amount, so this returns the smaller of Amount and
        /// OpenAmount. For example, Amount 100, TotalAmount 80, PaidOrRefundAmount 50 and
        /// AppliedAmount 20 give OpenAmount 50, so it returns 50.
        /// </summary>
        public decimal MaxCanApply
        {
            get
            {
                var a = Unapplied + AppliedAmount;
                var o = OpenAmount;
                return a > o ? o : a;
            }
        }
        
        public int DocNo { get; set; }
        public RecordTypeEnum TranType { get; set; } //the actual record type of the sales doc
        public decimal PaymentExchangeRate { get; set; }
        public decimal SalesDocExchangeRate { get; set; }
    }
}
