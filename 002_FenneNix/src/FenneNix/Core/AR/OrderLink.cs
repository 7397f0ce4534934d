/*
 * Lightweight keys that link an order line by id, document, transaction type, item and line
 * number. Subclasses extend them first with a promise date, then with a ship-to address and
 * quantities.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class OrderLink
    {
        public int Id { get; set; }
        public int DocNo { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public int ItemId { get; set; }
        public short LineNo { get; set; }
    }

    public class OrderLinkDate : OrderLink
    {
        public DateTime PromiseDate { get; set; }
    }

    public class OrderLinkShipTo : OrderLinkDate
    {
        public int AddressId { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal QuantityUnfilled
        {
            get {                
                // There is no cleared check here. Quantity 5 with QuantityFilled 7 gives 0, and 5
                // with 3 gives 2.
                if (this.QuantityFilled > this.Quantity)
                    return 0;

                return this.Quantity - this.QuantityFilled;
            } 
        }
            
    }

}
