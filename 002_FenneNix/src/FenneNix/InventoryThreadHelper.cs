/*
 * Runs stored procedures that recalculate item availability, for given item ids or for all items,
 * on a database context taken from the session. Both paths skip the work on SaaS systems (the
 * per-item path only when the session is not recording), log exceptions without rethrowing, and
 * close the connection in finally.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    public class InventoryThreadHelper
    {
        public static void RecalcAvailWithParam(int itemId, SessionInfo session)
        {
            // Wraps the id in a one-element array so it follows the list overload's path.
            RecalcAvailWithParam(session, new int[] {itemId});
        }

        public static void RecalcAvailWithParam(SessionInfo session, int[] itemIds)
        {
            if (DoLedger(session)) return;
            var db = session.GetDBContext();
            try
            {
                // Ids become one comma-separated string, e.g. {3, 17} gives "3,17", sent as a
                // single quoted argument.
                var ids = string.Join(",", itemIds);
                var stmt = " EXEC sp_RecalcAvailWithParam '" + ids + "'";
                db.ExecNonQuery(stmt);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        public static void RecalcAvail(SessionInfo session)
        {
            if (SystemVariables.IsSaaS) return;
            var db = session.GetDBContext();
            try
            {
                var stmt = " EXEC sp_RecalcAvail ";
                db.ExecNonQuery(stmt);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        public static bool DoLedger(SessionInfo session)
        {
            // True here means the per-item recalculation is skipped.
            return SystemVariables.IsSaaS && !session.IsRecording;
        }
    }
}
