/*
 * One promise date of a kit line. It holds the ship-to splits for that date and the order links
 * for that date. Its quantity is derived from the ship-tos, and it rolls up into
 * KitSalesOrderLineItem.Quantity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace FenneNix
{
    public class KitSalesOrderLineShipDate : LineItemShipDate
    {

        public  KitSalesOrderLineShipDate():base()
        {
            this.ShipTos = new List<KitSalesOrderLineShipTo>();
            OrderLinkDates = new List<OrderLinkDate>();
        }

        public List<CustomFieldData> CustomFields { get; set; }

        public string CustomFieldTable
        {
            get { return "tblSalesOrderItemDate"; }
        }
        public List<KitSalesOrderLineShipTo> ShipTos { get; set; }

        /// <summary>
        /// Sums the ShipTos quantities and gives 0 when there are none.
        /// </summary>
        [UIHint("Quantity")]
        public override decimal Quantity
        {
            get
            {
                return ShipTos.Select(q => q.Quantity).Sum();
            }
            set
            {
                base.Quantity = value;
            }

        }

        public List<OrderLinkDate> OrderLinkDates { get; set; }

        /// <summary>
        /// Finds a link on all five keys and returns the first one's Id, or 0 when none matches.
        /// PromiseDate is compared with exact DateTime equality, time of day included.
        /// </summary>
        internal int GetOrderLinkIndex(int docNo, RecordTypeEnum tranType, int itemId, short lineNo, DateTime shipDate)
        {                        
            var i = OrderLinkDates.Where(o => o.DocNo == docNo && o.TranType == tranType && o.ItemId == itemId && o.LineNo == lineNo && o.PromiseDate == shipDate);
            if (i.Count() > 0)
                return i.FirstOrDefault().Id;
            return 0;                   
        }

        /// <summary>
        /// Uses the same five-key match as GetOrderLinkIndex and returns null instead of 0 when
        /// nothing matches.
        /// </summary>
        internal OrderLinkDate GetOrderLink(int docNo, RecordTypeEnum tranType, int itemId, short lineNo, DateTime shipDate)
        {
            return OrderLinkDates.Where(o => o.DocNo == docNo && o.TranType == tranType && o.ItemId == itemId && o.LineNo == lineNo && o.PromiseDate == shipDate).FirstOrDefault();
        }

        [NCExcludeFromLayout, NCExcludeFromSave]
        public bool HasMultipleShipTos { get { return ShipTos.Count > 1; } }
                                                       
    }
}
