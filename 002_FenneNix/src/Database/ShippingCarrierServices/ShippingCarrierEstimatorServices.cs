/*
 * Plain record of a carrier service: ID, owning carrier ID, name, active flag.
 */
namespace FenneNix
{
    public class ShippingCarrierEstimatorServices
    {
        public int ID { get; set; }
        public int CarrierID { get; set; }
        public string ServiceName { get; set; }
        public bool IsActive { get; set; }
    }
}
