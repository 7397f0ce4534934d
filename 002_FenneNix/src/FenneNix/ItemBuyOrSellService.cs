/*
 * Data service for ItemBuyOrSell records, bound to the ItemInventory table keyed by
 * NCItemInventoryID.
 */
using FenneNix;

namespace FenneNix
{
    public class ItemBuyOrSellService : DataServiceAttributes<ItemBuyOrSell>
    {
        public ItemBuyOrSellService(SessionInfo session)
            : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.ItemBuyOrSell, true)
        {
        }

    }
}
