/*
 * Table-backed data service for ShippingCarrier rows keyed by ID.
 */
namespace FenneNix
{
   public class ShippingCarrierService : DataServiceNonFields<ShippingCarrier>
    {
        public ShippingCarrierService(SessionInfo session) : base(session, "ShippingCarrier", "ID") { }
    }
}
