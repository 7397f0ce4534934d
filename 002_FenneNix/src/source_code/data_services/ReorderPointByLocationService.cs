/*
 * Saves one item's reorder settings for one location by finding the row that matches both IDs. It
 * then updates, deletes or inserts that row, depending on whether the row exists and whether any
 * of the three values is set.
 */
using System;

namespace FenneNix
{
    public class ReorderPointByLocationService : DataServiceAttributes<ReorderPointByLocation>
    {
        public ReorderPointByLocationService(SessionInfo session)
            : base(session, "ItemLocationReorderPoints", "ItemID", RecordTypeEnum.ReorderPoint, true)
        {
        }

        public int SaveReorderPoint(ReorderPointByLocation obj)
        {
            var db = AppSession.GetDBContext();

            try
            {
                var ID = db.ExecScalar($"SELECT ID FROM [{TableName}] WHERE ItemID = {obj.ItemRef.Id} and LocationID = {obj.LocationRef.Id}");
                // A missing row gives a null scalar, which Convert.ToInt32 turns into 0, so this
                // branch runs only for an existing row.
                if (Convert.ToInt32(ID) > 0)
                {
                    // If any value is non-null, all three columns are written, with null stored
                    // for the unset ones; if all three are null, the row is deleted instead.
                    if (obj.MaxQty != null || obj.ReorderAmount != null || obj.ReorderPoint != null)
                        db.ExecNonQuery($"UPDATE [{TableName}] SET ReorderPoint = {(obj.ReorderPoint == null ? "null" : obj.ReorderPoint.ToString())} , ReorderAmount = {(obj.ReorderAmount == null ? "null" : obj.ReorderAmount.ToString())} , MaxQuantity = {(obj.MaxQty == null ? "null" : obj.MaxQty.ToString())} WHERE ID = {ID}");
                    else
                        db.ExecNonQuery($"DELETE FROM [{TableName}]  WHERE ID = {ID}");
                }
                else
                {
                    // With no row and all values null, nothing is written and the method returns
                    // 0.
                    if (Convert.ToInt32(ID) == 0 && (obj.MaxQty != null || obj.ReorderAmount != null || obj.ReorderPoint != null))
                        ID = (int)db.ExecScalar($"INSERT INTO [{TableName}] (ItemID,LocationID,ReorderPoint,ReorderAmount,MaxQuantity) OUTPUT Inserted.ID VALUES ({obj.ItemRef.Id},{obj.LocationRef.Id},{(obj.ReorderPoint == null ? "null" : obj.ReorderPoint.ToString())},{(obj.ReorderAmount == null ? "null" : obj.ReorderAmount.ToString())},{(obj.MaxQty == null ? "null" : obj.MaxQty.ToString())})");
                }

                // After a delete, the removed row's ID is still returned.
                return Convert.ToInt32(ID);
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e);
                // The error is logged, then rethrown to the caller; the finally block closes the
                // connection either way.
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }
    }
}
