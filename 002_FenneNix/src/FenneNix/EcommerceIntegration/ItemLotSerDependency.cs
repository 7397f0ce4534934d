/*
 * Links an item's serial number to an order by their ids.
 */
namespace FenneNix.EcommerceIntegration
{
    public class ItemLotSerDependency
    {
        public int ItemId { get; set; }
        public string SerialNumber { get; set; }
        public int OrderId { get; set; }
    }
}
