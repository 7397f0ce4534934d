/*
 * Adds order links to a ship-to. A link is looked up by document, line, date and address, and the
 * caller gets either the link or its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace FenneNix
{
    public class KitSalesOrderLineShipTo : LineItemShipTo
    {
        public KitSalesOrderLineShipTo() : base()
        {
            OrderLinkShipTos = new List<OrderLinkShipTo>();
        }
        public List<OrderLinkShipTo> OrderLinkShipTos { get; set; }

        /// <summary>
        /// Gives the Id of the link that GetOrderLink finds, or 0 when there is none.
        /// </summary>
        internal int GetOrderLinkIndex(int docNo, RecordTypeEnum tranType, int itemId, short lineNo, DateTime shipDate, int addressId)
        {
            var ret = GetOrderLink(docNo, tranType, itemId, lineNo, shipDate, addressId);
            if (ret != null)
                return ret.Id;                
            return 0;
        }

        /// <summary>
        /// Matches all six keys, AddressId included, and returns the first match or null.
        /// </summary>
        internal OrderLinkShipTo GetOrderLink(int docNo, RecordTypeEnum tranType, int itemId, short lineNo, DateTime shipDate, int addressId)
        {
            var ret = OrderLinkShipTos.Where(o => o.DocNo == docNo && o.TranType == tranType && o.ItemId == itemId && o.LineNo == lineNo && o.PromiseDate == shipDate && o.AddressId == addressId);
            if (ret.Count() > 0)
                return ret.FirstOrDefault();
            return null;                                        
        }
    }
}
