/*
 * Read-only data service for per-location inventory status, read from a query view keyed by Id.
 * Save and Delete throw InvalidOperationException, so writes through this service fail.
 */
using System;

namespace FenneNix
{
    public class InventoryStatusByLocationService : DataServiceAttributes<InventoryStatusByLocation>
    {
        public InventoryStatusByLocationService(SessionInfo session) : base(session, "elvodex_qryInventoryStatusByLocation", "Id", RecordTypeEnum.InventoryStatusByLocation, true)
        {
        
        }

        public override InventoryStatusByLocation Save(InventoryStatusByLocation data)
        {
            throw new InvalidOperationException();
        }

        public override bool Delete(int id)
        {
            throw new InvalidOperationException();
        }

    }
}
