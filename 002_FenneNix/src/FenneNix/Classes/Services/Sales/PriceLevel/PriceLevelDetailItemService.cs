/*
 * Stores item detail rows and checks whether an item is already attached to a price level.
 */
using System;

namespace FenneNix
{
    public class PriceLevelDetailItemService : DataServiceAttributes<PriceLevelDetailItem>
    {
        public PriceLevelDetailItemService(SessionInfo session)
            :base(session, "tblPriceLevelDetail", "PriceLevelDetailID", RecordTypeEnum.PriceLevelDetail, true)
        {

        }

        public bool IsItemUsed(int itemId, int priceLevelId)
        {
            // A caller may set DB beforehand so the check runs on its own context, as
            // AddMultipleIds does; otherwise a fresh context is taken.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            string sql = string.Format("select count(*) from [{0}] where PriceLevelID = {1} and DetailID = {2}", TableName, priceLevelId.ToString(), itemId.ToString());
            try
            {
                if (Convert.ToInt32(DB.ExecScalar(sql)) == 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // A failed query is logged, and the method then falls through to report the item
                // as used.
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
