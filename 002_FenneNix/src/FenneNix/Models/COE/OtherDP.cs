using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace FenneNix
{
    public class LinkedDocInfo
    {
        public virtual int DocNo { get; set; }
        
        public virtual RecordTypeEnum TranType { get; set; }
    }

    /// <summary>
    /// Identifies one line of a linked document by the inherited DocNo and TranType plus LineNo.
    /// </summary>
    public class LinkedLineItemInfo : LinkedDocInfo
    {
        public LinkedLineItemInfo() {
            // A new line starts with the current UTC time, so PromiseDate is never left at
            // DateTime.MinValue.
            PromiseDate = DateTime.UtcNow;
        }

        public short LineNo { get; set; }

        /// <summary>
        /// The PromiseDate of the Order being filled
        /// </summary>
        [UIHint("Date")]
        [Display(ResourceType=typeof(Resources.PropertyNames))]
        public DateTime PromiseDate { get; set; }

        /// <summary>
        /// The ShipToId of the Order being filled
        /// </summary>
        [NCExcludeFromLayout]
        public int ShipToId { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType=typeof(Resources.PropertyNames))]
        public decimal QuantityOrdered { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType=typeof(Resources.PropertyNames))]
        public decimal QuantityFilled { get; set; }

        [UIHint("Quantity")]
        [Display(ResourceType=typeof(Resources.PropertyNames))]
        public decimal QuantityUnfilled {
            get {
                // Cleared lines and overfilled lines report zero, never a negative amount. For
                // example, ordered 10 and filled 4 gives 6, filled 12 gives 0, and a cleared line
                // gives 0 whatever was filled.
                return !IsCleared && QuantityFilled <= QuantityOrdered ? QuantityOrdered - QuantityFilled : decimal.Zero;
            }
        }

        public bool IsCleared { get; set; }

        /// <summary>
        /// Indicates if this line was manually closed via the UI, using the Open PO Task
        /// </summary>
        [NCExcludeFromLayout]
        public virtual bool IsManuallyCleared { get; set; }
    }

    public class OrderToFill : LinkedDocInfo
    {
        /// <summary>
        /// The TxnDate of the Order being filled
        /// </summary>
        [UIHint("Date")]
        public virtual DateTime Date { get; set; }

		/// <summary>
        /// The PromiseDate of the Order being filled
        /// </summary>
        [UIHint("Date")]
        public virtual DateTime PromiseDate { get; set; }
    }

    public class OrderToFillResult : OrderToFill
    {
        public int ResultDocNo { get; set; }
        public RecordTypeEnum ResultTranType { get; set; }
        public string Message { get; set; }
    }

    public class DependencyInfo : LinkedDocInfo
    {
        [UIHint("Date")]
        public DateTime PromiseDate { get; set; }
        public int LineNoOrStepId { get; set; }
    }
}
