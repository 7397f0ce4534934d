/*
 * Stores item group detail rows and checks whether a given row still links a group to a price
 * level.
 */
using System;

namespace FenneNix
{
    public class PriceLevelDetailItemGroupService : DataServiceAttributes<PriceLevelDetailItemGroup>
    {

        public PriceLevelDetailItemGroupService(SessionInfo session)
        :base(session, "tblPriceLevelDetail", "PriceLevelDetailID", RecordTypeEnum.PriceLevelDetailItemGroup, true) 
        {

        }

        public bool IsGroupUsed(int itemId, int priceLevelId, int id)
        {
            // A caller may set DB beforehand to share its context; otherwise a new one is taken.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            // Matches the level, the group id passed as itemId and the row's own
            // PriceLevelDetailID, so it reports whether that exact row exists with those values.
            string sql = string.Format("select count(*) from [{0}] where PriceLevelID = {1} and DetailID = {2} and PriceLevelDetailID = {3}", TableName, priceLevelId.ToString(), itemId.ToString(), id.ToString());
            try
            {
                if (Convert.ToInt32(DB.ExecScalar(sql)) == 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // A failed query is logged, and the method then reports the group as used.
                string msg = string.Format("Error for query - {0}: {1}", sql, e.Message);
                Loggers.ApplicationLogger.Error(e, msg);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return true;
        }
    }
}
