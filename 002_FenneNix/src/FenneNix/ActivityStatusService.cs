/*
 * Adds a guard to deleting activity statuses: a status flagged IsSystemDefined cannot be removed,
 * and any other status goes through the base delete.
 */
using System;
using System.Linq;
using FenneNix.Resources;
using System.Data.SqlClient;
using NLog;

namespace FenneNix
{
    public class ActivityStatusService : DataServiceAttributes<ActivityStatus>
    {
        public ActivityStatusService(SessionInfo session)
            : base(session, "ActivityStatus", "Id", RecordTypeEnum.ActivityStatus, true)
        { }

        public override bool Delete(int id)
        {
            // A context a caller has already set is reused, otherwise one is fetched from the
            // session; the finally block hands it to HandleCloseConnection either way.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            try
            {
                // if system record they cannot delete it at all
                var isSystem = DB.ExecScalar($"select top 1 IsSystemDefined from {TableName} where {IdCol} = {id}");
                // A null result means no row matched the id, so the base delete still runs; any
                // non-zero flag throws before anything is deleted.
                if (isSystem != null && Convert.ToInt32(isSystem) != 0)
                {
                    throw new Exception(ValidationErrors.CannotDeleteSystemRecord);
                }
                return base.Delete(id);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

        }


    }
}
