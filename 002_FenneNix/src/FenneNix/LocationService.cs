/*
 * Manages storage locations in tblLocations, keyed by LocID. Save refuses to make a location
 * inactive while it still holds inventory. It writes the row in a transaction it always owns, and
 * gives each new location a default bin in that same transaction. List serves a per-tenant cached
 * list, and both Save and Delete remove that cache entry so the next List reloads from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace FenneNix
{
    public class LocationService : DataServiceAttributes<Location>
    {
        private SessionInfo _session;
        public LocationService(SessionInfo session) :
            base(session, "tblLocations", "LocID", RecordTypeEnum.Location, true)
        {
            _session = session;
        }

        public override Location Save(Location data)
        {
            try
            {
                // Save always takes a new context rather than joining one set by a caller, so it
                // always starts and commits its own transaction.
                this.DB = AppSession.GetDBContext();

                var isCreate = false;
                if (data.Id == 0)
                    isCreate = true;

                var invSvc = new InventoryService(this.AppSession) { DB = this.DB };

                var isOldAvailable = true;
                var invCount = 0;

                if (!isCreate)
                {
                    isOldAvailable = GetIsAvailable(data.Id);
                }

                // Inventory is counted only for an existing location whose availability is
                // changing or which is being saved as inactive. For example, deactivating a
                // location with 3 inventory rows throws before any write.
                if (isOldAvailable != data.IsAvailable || !data.IsActive)
                {
                    if (!isCreate)
                    {
                        invCount = invSvc.GetLocationInventoryCount(data.Id);
                        if (!data.IsActive && invCount > 0)
                            throw new Exception(Resources.ValidationErrors.LocOrBinMadeInactiveWithInventory);
                    }
                }

                this.DB.OpenConnection();
                this.DB.StartTransaction();

                var savedLoc = base.Save(data);

                if (isCreate)
                {
                    // Every new location gets a bin named "Default" that is active, available and
                    // marked default. It is saved inside the same transaction as the location.
                    var bin = new Bin();
                    bin.LocationRef.Id = savedLoc.Id;
                    bin.IsActive = true;
                    bin.IsAvailable = true;
                    bin.IsDefault = true;
                    bin.Name = "Default";
                    var binSvc = new BinService(_session) { DB = this.DB };
                    binSvc.Save(bin);
                }
                if (this.DB.HasTransaction)
                    this.DB.CommitTransaction();

                // The cache is cleared after the commit, so the next List call rebuilds it from
                // saved data.
                FenneNix.CacheManager.RemoveCache(FenneNix.CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.Location, "Locations"));

                return savedLoc;
            }
            catch
            {
                if (this.DB.HasTransaction)
                    this.DB.RollBackTransaction();
                throw;
            }
        }

        private bool GetIsAvailable(int locid)
        {
            this.DB = AppSession.GetDBContext();

            using (DB.Connection)
            {
                // Any non-zero LocAvailable counts as available.
                return Convert.ToInt32(DB.ExecScalar(string.Format("Select top 1 LocAvailable from {0} where {1} = {2}", TableName, IdCol, locid))) != 0;
            }
        }

        public override bool Delete(int id)
        {
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();

            try
            {
                // The system default location cannot be deleted. This check runs before the cache
                // is touched.
                if (id == SystemConsts.DefaultLocation)
                    throw new Exception(Resources.ValidationErrors.CannotDeleteSystemRecord);

                // The cache entry is removed before base.Delete runs, so it is cleared even if the
                // delete then fails.
                FenneNix.CacheManager.RemoveCache(FenneNix.CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.Location, "Locations"));

                return base.Delete(id);
            }
            finally { DBFunc.HandleCloseConnection(DB); }
        }

        public override List<Location> List()
        {
            var key = FenneNix.CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.Location, "Locations");

            // Shares a cache key with Save and Delete. A null result means the list must be loaded
            // from the database and cached.
            var ret = (List<Location>)FenneNix.CacheManager.GetCache(key);

            if (ret == null)
            {
                ret = base.List();
                FenneNix.CacheManager.SetCache(key, ret, 0);
            }

            return ret;
        }
    }
}
