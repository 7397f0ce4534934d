/*
 * Base for a line's promise date and quantity, whose quantity is always editable unless a subclass
 * overrides that.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public abstract class LineItemShipDate
    {
        public virtual DateTime PromiseDate { get; set; }

        public virtual decimal Quantity { get; set; }
        
        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public virtual bool QuantityIsEditable 
        { 
            get { return true; } 
        }
    }
}
