/*
 * Read-only data service for per-item inventory status, read from a query view keyed by ItemId.
 * Save and Delete are overridden to throw InvalidOperationException, so writes through this
 * service fail.
 */
using System;

namespace FenneNix
{
    public class InventoryStatusByItemService : DataServiceAttributes<InventoryStatusByItem>
    {
        public InventoryStatusByItemService(SessionInfo session) : base(session, "elvodex_qryInventoryStatusByItem", "ItemId", RecordTypeEnum.InventoryStatusByItem, true)
        {
        
        }

        public override InventoryStatusByItem Save(InventoryStatusByItem data)
        {
            throw new InvalidOperationException();
        }

        public override bool Delete(int id)
        {
            throw new InvalidOperationException();
        }

    }
}
