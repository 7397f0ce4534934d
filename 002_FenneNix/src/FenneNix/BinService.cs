/*
 * Stores bins in tblBin and guards two changes: a default bin cannot be deleted, and a bin cannot
 * be made inactive while the inventory service reports a count for it. Saving a bin as default
 * clears the default flag on the location's other bins, and both methods hand the context to
 * HandleCloseConnection when done.
 */
namespace FenneNix
{
    using FenneNix.Resources;
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Data.OleDb;
    using NLog;

    public class BinService : DataServiceAttributes<Bin>
    {

        public BinService(SessionInfo session)
            : base(session, "tblBin", "BinID", RecordTypeEnum.Bin, true)
        { }

        /// <summary>
        /// Deletes by location id and bin id with direct SQL rather than the base delete, and
        /// returns true once the statement has run, even if no row matched.
        /// </summary>
        public bool Delete(int nameId, int id)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            try
            {
                // Convert.ToBoolean turns a null result into false, so a bin that is not found is
                // not treated as default.
                var isDefault = Convert.ToBoolean(DB.ExecScalar("select IsDefault FROM tblBin WHERE LocID = " + nameId + " AND BinID = " + id));
                if (isDefault)
                {
                    throw new Exception(ValidationErrors.AttemptToDeleteDefault);
                }
                var sql = "DELETE  FROM tblBin WHERE LocID = " + nameId + " AND BinID = " + id;
                DB.ExecNonQuery(sql);

            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return true;
            
        }

        public override Bin Save(Bin data)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            try
            {
                InventoryService invService = new InventoryService(AppSession) { DB = DB };
                bool create = (data.Id == 0);

                bool oldIsAvailable = true;
                int binInvCount = 0;
                // Only an existing bin has a stored availability to compare; a new one keeps the
                // true default and is never counted.
                if (!create)
                {
                    // try not to load      
                    oldIsAvailable = GetIsAvailable(data.Id);
                }
                // Inventory is counted when availability changes or the bin is inactive, but only
                // the inactive case throws, e.g. deactivating a bin with a count of 3 fails before
                // anything is saved.
                if (oldIsAvailable != data.IsAvailable || !data.IsActive)
                {
                    if (!create)
                    {
                        binInvCount = invService.GetBinInventoryCount(data.Id);
                        if (!(data.IsActive) && binInvCount > 0)
                        {
                            throw new Exception(ValidationErrors.LocOrBinMadeInactiveWithInventory);
                        }
                    }
                }

                base.Save(data);
                if (data.IsDefault)
                {
                    // E.g. saving bin 7 as default in location 3 sets IsDefault to 0 on every
                    // other bin in location 3.
                    DB.ExecNonQuery("Update tblBin SET IsDefault=0 WHERE LocID = " + data.LocationRef.Id + " AND BinID <> " + data.Id);
                }

                
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return data;
        }
        /// <summary>
        /// Assigns a fresh context to DB, disposes its connection on return, and reads the stored
        /// IsAvailable flag, where any non-zero value means available.
        /// </summary>
        private bool GetIsAvailable(int binid)
        {
			DB = AppSession.GetDBContext();

			using (DB.Connection)
            {
				DB.OpenConnection();
				return Convert.ToInt32(DB.ExecScalar(string.Format("Select top 1 IsAvailable from {0} where {1} = {2}", TableName, IdCol, binid))) != 0;
			}
        }


    }
}
