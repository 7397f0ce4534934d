/*
 * ItemShipment holds one shipped order line, with id, quantity and item id all kept as strings.
 * Shipment groups such lines under a customer PO, tracking number and status.
 */
using System.Collections.Generic;

namespace FenneNix.EcommerceIntegration
{
    public class ItemShipment
    {
        public string SOIID { get; set; }
        public string SOIQty { get; set; }
        public string SOIItemID { get; set; }
        public string CustomerPO { get; set; }
        public string TrackingNumber { get; set; }
    }

    public class Shipment
    {
        public string CustomerPO { get; set; }
        public string TrackingNumber { get; set; }
        public IEnumerable<ItemShipment> Items { get; set; }
        public string Status { get; set; }
    }
}
