/*
 * One serial number of an item, with its item id, name, sku, location, bin, availability and a
 * document number.
 */
namespace FenneNix.EcommerceIntegration
{
    public class ItemLotSer
    {
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public string sku { set; get; }
        public string SerialNumber { get; set; }
        public bool IsAvailable { get; set; }
        public int LocationId { get; set; }
        public int BinId { get; set; }
        public string MagentoDocNo { get; set; }

    }
}
