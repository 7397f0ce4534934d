/*
 * Combines several ReceiverLineItem selections into one summary row, for example the cells of a
 * style matrix received together. Id, LineNo and UomRef come from the first selection, Quantity is
 * the sum across selections, and Cost is the quantity-weighted average. With no selections the
 * first-item values fall back to 0 or null, and Cost falls back to 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class StyleReceiverLineItem: LineItem
    {
        public StyleReceiverLineItem()
        {
            // Starts with an empty list so the aggregate getters can run before any selection is
            // added.
            Selections = new List<ReceiverLineItem>();
        }

        public override int Id
        {
            get
            {
                var ids = (from s in Selections
                    select s.Id);

                // Returns the first selection's Id, or 0 when the list is empty; the value written
                // by the setter is never read back here.
                return ids.Count() != default(int) ? ids.First() : default(int);
            }
            set
            {
                base.Id = value;
            }
        }

        [UIHint("Quantity")]
        public override decimal Quantity
        {
            get
            {
                // The setter stores into the base, but this getter always recomputes from
                // Selections and ignores that stored value.
                return(Selections.Select(q => q.Quantity).Sum());       
            }
            set
            {
                base.Quantity = value;
            }
        }

        public EntityRef UomRef
        {
            get
            {
                var uoms = (from s in Selections
                    select s.UomRef);

                return uoms.Count() != default(int) ? uoms.First() : null;           
            }
        }

        public override short LineNo
        {
            get
            {
                var ids = (from s in Selections
                    select s.LineNo);

                return ids.Count() != default(int) ? ids.First() : default(short);
            }
            set 
            {
                base.LineNo = value;
            }
        }

        [UIHint("Cost")]
        public decimal Cost
        {
            get
            {
                var qty = Quantity;
                // Selections (qty 2, cost 3) and (qty 1, cost 6) give (6 + 6) / 3 = 4. A total
                // quantity of 0 returns 0 instead of dividing by zero.
                return qty != 0 ? (Selections.Select(q => q.Quantity * q.Cost).Sum())/qty : 0;
            }
        }
        
        [UIHint("Amount")]
        public decimal CostExt
        {
            get
            {
                // Because Cost is a weighted average, this equals the sum of each selection's
                // quantity times cost: 4 × 3 = 12 in the example above.
                return Cost * Quantity;
            }
        }

        public EntityRef StyleRef { get; set; }

        public int DocNo { get; set; }

        public RecordTypeEnum TranType { get; set; }

        public List<ReceiverLineItem> Selections { get; set; }
    }
}
