/*
 * Holds a shipment update for an order: tracking number, status, memo, ship method, sales order
 * id, ship date as text and ship document number. Items is an untyped list that the empty
 * constructor leaves null.
 */
using System.Collections.Generic;

namespace FenneNix.EcommerceIntegration 
{
    public class EcommerceIntgrShippment
    {
        public string TrackingNO { get; set; }
        public string OrderNumber { get; set; }
        public string StatusType { get; set; }
        public string Memo { get; set; }
        public EntityRef ShippMethodRef { get; set; }

        public string SalesOrderID { get; set; }

        public string ShipDate { get; set; }

        public int ShipDocNo { get; set; }

        public List<object> Items { get; set; }

        public EcommerceIntgrShippment()
        {

        }
    }
}
