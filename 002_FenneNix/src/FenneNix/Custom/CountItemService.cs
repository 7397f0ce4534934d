/*
 * Stores count line items in tblCountItem and adds checks before saves and deletes. Save can
 * reject a line that repeats another line's item, bin and lot or serial number within the same
 * count. Delete and IsCountFinalized refuse to proceed once tblAdj holds an adjustment linked to
 * the count. Each check gets a fresh context from the session and runs one scalar query.
 */
namespace FenneNix
{
    public class CountItemService : DataServiceAttributes<CountItem>
    {
        
        public CountItemService(SessionInfo session)
            : base(session, "tblCountItem", "CIID", RecordTypeEnum.CountItem, true)
        {

        }

        public override CountItem Save(CountItem data)
        {
            // The duplicate check runs only when RunSaveSubFunc("") returns true; otherwise the
            // record goes straight to the base save.
            if (RunSaveSubFunc(""))
            {
                IsValid(data);
            }


            return base.Save(data);
        }

        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                // Joins the item to its parent count and then to that count's adjustments; a
                // nonzero count means the count has been posted, so the item is read-only.
                var sqlStr = "SELECT COUNT(*) FROM tblCount INNER JOIN " +
                    " tblCountItem ON tblCount.CntID = tblCountItem.CntICntID INNER JOIN " +
                    " tblAdj ON tblCount.CntID = tblAdj.AdjCntID " + 
                    " WHERE tblCountItem.CIID =" + id;
                if (System.Convert.ToInt32(DB.ExecScalar(sqlStr)) !=0)
                {
                    throw new System.Exception(Resources.ValidationErrors.DocIsReadOnly);
                }
            }
            return base.Delete(id);
        }


        private bool IsValid(CountItem data)
        {
            DB = AppSession.GetDBContext();
            DB.OpenConnection();

            using (DB.Connection)
            {



                // Leaving out the record's own id lets an existing line be saved again without
                // matching itself; DocNo is compared with the count column CntICntID.
                var sqlStr = string.Format("select count(*) from {0} where {1}<>{2} and CntIItemID ={3} and CntIBinID={4} and CntILotSer={5} aND CntICntID={6}",
                                               TableName, IdCol, data.Id, data.ItemRef.Id, data.BinRef.Id, DBFunc.FixString(data.LotOrSerialNo, true),data.DocNo);
                if (System.Convert.ToInt32(DB.ExecScalar(sqlStr)) != 0)
                {

                    throw new System.Exception(Resources.ValidationErrors.DuplicateItem);
                }
                return true;
            }
        }

        public bool IsCountFinalized(int docNo)
        {
            DB = AppSession.GetDBContext();
            DB.OpenConnection();

            using (DB.Connection)
            {
                var sqlStr = string.Format("select top 1 tblAdj.AdjID from tblAdj where tblAdj.AdjCntID = {0}",
                    docNo);
                // ExecScalar returns a value only if some adjustment references this count, and
                // that case throws, so true comes back only when no adjustment exists.
                if (DB.ExecScalar(sqlStr) != null)
                {

                    throw new System.Exception(Resources.ValidationErrors.DocIsReadOnly);
                }
                return true;
            }
        }
    }
}
