/*
 * Represents an order line made of several selections, and derives most of its values from the
 * Selections list rather than from stored fields. Quantity is the sum of the selections'
 * quantities, Price is their quantity-weighted average, and PriceExt multiplies the two. LineNo,
 * Id, UomRef and SalesTaxCodeRef come from the first selection. Setters on the overridden members
 * write to the base class, but the getters read only Selections, so the derived values always win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    /// <summary>
    /// Order line item which has multiple items (Selection)
    /// </summary>
    public class StyleSalesOrderLineItem : LineItem
    {
        public StyleSalesOrderLineItem()
            : base()
        {
            // Starts with an empty list, so the derived getters return 0 or null instead of
            // failing.
            Selections = new List<StyleSalesOrderSelection>();
        }

        public EntityRef StyleRef { get; set; }

        [UIHint("Quantity")]
        public override decimal Quantity
        {
            // Assigning Quantity sets base.Quantity, which this getter ignores.
            get { return Selections.Select(q => q.Quantity).Sum(); }
            set { base.Quantity = value; }
        }

        public List<StyleSalesOrderSelection> Selections { get; set; }

        public EntityRef UomRef
        {
            get
            {
                var x = Selections.Select(s => s.UomRef);
                if (x.Count() != 0)
                    return x.First();
                return null;
            }
        }

        /// <summary>
        /// With no selections, LineNo and Id both read as 0.
        /// </summary>
        public override short LineNo
        {
            get
            {
                var x = Selections.Select(s => s.LineNo);
                if (x.Count() != 0)
                    return x.First();
                return 0;
            }
            set
            {
                base.LineNo = value;
            }
        }

        public override int Id
        {
            get
            {
                var x = Selections.Select(s => s.Id);
                if (x.Count() != 0)
                    return x.First();
                return 0;
            }
            set
            {
                base.Id = value;
            }
        }

        /// <summary>
        /// Selections of 2 at 10 and 3 at 20 give (20 + 60) / 5 = 16. A total quantity of zero
        /// returns 0 instead of dividing.
        /// </summary>
        [UIHint("Price")]
        public decimal Price
        {
            get
            {
                // Weighted
                decimal qty = Quantity;
                if (qty != 0)
                    return Selections.Select(q => q.Quantity * q.Price).Sum() / qty;
                return 0;
            }
        }

        [UIHint("Amount")]
        public decimal PriceExt
        {
            // Equals the sum of quantity times price over the selections, for example 16 * 5 = 80,
            // up to decimal rounding of Price.
            get { return Price * Quantity; }
        }

        public LineItemSaleTaxCodeRef SalesTaxCodeRef
        {
            get
            {
                var x = Selections.Select(s => s.SalesTaxCodeRef);
                if (x.Count() != 0)
                    return x.First();
                return null;
            }
        }

        /// <summary>
        /// True only for exactly one selection whose IsSingle is set; zero or several selections
        /// give false.
        /// </summary>
        public bool IsSingle
        {
            get
            {
                if (Selections.Count > 1)
                    return false;
                var x = Selections.Select(s => s.IsSingle);
                return ((x.Count() > 0) && x.First());
            }
        }

        public int DocNo { get; set; }

        public RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// Constant table name, excluded from both load and save.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string CustomFieldTable
        {
            get
            {
                return "tblSalesOrderItem";
            }
        }
    }
}
