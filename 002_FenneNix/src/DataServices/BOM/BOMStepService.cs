/*
 * Manages BOM steps stored in tblBOMProcess on top of the shared attribute-driven data service.
 * Delete first checks that the step's BOM keeps at least one other step and reads the step's
 * display order. It then, in one transaction, deletes the row, closes the gap in the order of the
 * remaining steps and reruns sp_Update_BOMCost_AOW for the BOM. Save rejects a second step with
 * the same process on the same BOM, puts new steps last and reruns the cost procedure for the
 * saved step.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using FenneNix.Resources;
using FenneNix.Synchronization;
using System.Transactions;

namespace FenneNix
{
    public class BOMStepService : DataServiceAttributes<BOMStep>
    {
        public BOMStepService(SessionInfo session)
            : base(session, "tblBOMProcess", "BOMProcessID", RecordTypeEnum.BOMStep, true) { }

        public override bool Delete(int id)
        {
            int bomId = 0;
            int bomProcessCount = 0;
            DB = AppSession.GetDBContext();
            short displayOrder = 0;
            using (DB.Connection)
            {
                // Counts every step of the BOM that owns the given step, but only when that step
                // is active. Step 7 on BOM 3 with three steps yields one row (3, 3); an inactive
                // or unknown id yields no rows, so both values stay 0.
                string sql = "SELECT BOMID, COUNT(BOMProcessID) as TheCount " +
                        " FROM tblBOMProcess WHERE BOMID in (SELECT BOMID FROM tblBOMProcess WHERE IsActive =1 and BOMProcessID =" + id +
                        " ) GROUP BY BOMID";
                using (SqlDataReader dr = DB.ExecReader(sql))
                {
                    while (dr.Read())
                    {
                        bomId = DBFunc.DBInt32Value(dr, "BOMID");
                        bomProcessCount = DBFunc.DBInt32Value(dr, "TheCount");
                    }
                }

                // A count of 0, from an inactive or unknown step, also ends here with the one-step
                // message instead of the not-found message.
                if (bomProcessCount <= 1)
                {
                    throw new Exception(ValidationErrors.MustHasOneStep);
                }

                object o = DB.ExecScalar("SELECT top 1  DisplayOrder  FROM tblBOMProcess WHERE  BOMProcessID =" + id);
                if (o != null)
                {
                    displayOrder = Convert.ToInt16(o);
                }
                else
                {
                    throw new Exception(string.Format(ValidationErrors.IdCannotBeFound, id));
                }
            }

            try
            {
                DB.OpenConnection();
                DB.StartTransaction();
                base.Delete(id);

                // Moves later steps up by one. Removing order 2 from orders 1, 2, 3 turns 3 into
                // 2, leaving 1, 2.
                DB.ExecNonQuery(string.Format("UPDATE tblBOMProcess SET " +
                    " DisplayOrder = case when DisplayOrder > {0} then DisplayOrder-1 else DisplayOrder end where BOMID= {1}",
                    displayOrder, bomId));

                // The BOM id goes in the first argument here, while Save passes the step id in the
                // second.
                DB.ExecNonQuery(string.Format("EXEC sp_Update_BOMCost_AOW {0},null", bomId));

                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }
                return true;
            }
            catch
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override BOMStep Save(BOMStep data)
        {
            bool hasConnection = false;
            // A context the caller already holds is reused and left open; only a context created
            // here is closed in the finally.
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            else
                hasConnection = true;
            try
            {
                if (data.Id == 0)
                {
                    object tc = DB.ExecScalar(string.Format("select count(*) from tblBOMProcess where BOMID = {0} and ProcessID={1}", data.BOMId, data.StepRef.Id));
                    if (Convert.ToInt32(tc) > 0)
                    {
                        throw new Exception(ValidationErrors.DuplicateItem);
                    }
                    // Places a new step after the existing ones; a BOM with two steps gives order
                    // 3.
                    data.DisplayOrder = Convert.ToInt16(DB.ExecScalar(string.Format("select count(*) + 1 from tblBOMProcess where BOMID = {0}", data.BOMId)));
                }
                data = base.Save(data);
                DB.ExecNonQuery("EXEC sp_Update_BOMCost_AOW NULL, " + data.Id);
                return data;
            }
            finally
            {
                if (!hasConnection)
                {
                    DBFunc.HandleCloseConnection(DB);
                }
            }
        }
    }
}
