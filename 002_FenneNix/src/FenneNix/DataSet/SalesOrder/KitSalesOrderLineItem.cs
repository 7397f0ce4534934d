/*
 * A kit line on a sales order, with its chosen component Selections and its Dates, each date
 * holding its own ship-tos. The kit's Quantity is the sum of the quantities on its dates, and each
 * date's quantity is the sum over its ship-tos. Price, StdCost and StdPrice add up the component
 * totals and divide them by that kit quantity.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    public class KitSalesOrderLineItem : LineItem
    {
        /// <summary>
        /// Both lists start empty, so the sums in Price and Quantity work on a new line and give 0.
        /// CanShip starts as true.
        /// </summary>
        public KitSalesOrderLineItem()
        {
            Selections = new List<KitSalesOrderSelection>();
            Dates = new List<KitSalesOrderLineShipDate>();
            CanShip = true;
        }
                

        public List<KitSalesOrderSelection> Selections { get; set; }
		public List<KitSalesOrderLineShipDate> Dates { get; set; }
        public EntityRef UomRef { get; set; }
        public int KitGroupId { get; set; }


        /// <summary>
        /// The per-kit price is the sum of the selections' PriceExt divided by the kit quantity.
        /// For example, 30 + 20 over 5 kits gives 10. With a quantity of zero the price is 0 and no
        /// division is done.
        /// </summary>
        [UIHint("Price")]
        public decimal Price 
        { 
            get 
            {
                decimal ret = 0;
                foreach (var item in Selections)
                {
                    ret += item.PriceExt;
                }
                return Quantity == 0 ? 0 : ret / Quantity;
            } 
        }

        /// <summary>
        /// Each component's StdCost is weighted by its own Quantity, and the total is divided by
        /// the kit quantity. For example, a cost of 2 × 10 units over 5 kits gives 4.
        /// </summary>
        [UIHint("Cost")]
        public decimal StdCost
        {
            get
            {
                decimal ret = 0;
                foreach (var item in Selections)
                {
                    ret += (item.StdCost * item.Quantity);
                }
                return Quantity == 0 ? 0 : ret / Quantity;
                }
        }

        [UIHint("Price")]
        public decimal StdPrice
        {
            get
            {
                decimal ret = 0;
                foreach (var item in Selections)
                {
                    ret += (item.StdPrice * item.Quantity);
                }
                return Quantity == 0 ? 0 : ret / Quantity;
            }
        }

        /// <summary>
        /// Reads the sum of Dates' quantities, which in turn sum their ShipTos. An item with no
        /// dates has a quantity of 0.
        /// </summary>
        [UIHint("Quantity")]
        public override decimal Quantity
        {
            get
            {
                return Dates.Select(q => q.Quantity).Sum();
            }
            set
            {
                base.Quantity = value;
            }

        }

        [UIHint("Image")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public string ImageFile { get; set; }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        public bool HasMultipleShipDates { get { return Dates.Count > 1; } }

        /// <summary>
        /// Equal to the summed selection PriceExt when Quantity is nonzero. Decimal division in
        /// Price can make it differ in the last digits.
        /// </summary>
        [UIHint("Amount")]
        public decimal PriceExt
        {
            get
            {
                return Price * Quantity;
            }
            protected set
            {

            }
        }

        [NCExcludeFromLayout, NCExcludeFromSave, NCExcludeFromLoad]
        internal bool CanShip { get; set; }
    }
}
