/*
 * Saves and loads time entries stored in tblAssignProcessTime and keyed by APTCounter. Save first
 * converts the start and end dates to save form. When the system is not SaaS and the entry has a
 * nonzero LineNoOrStepId, it looks for a tblAssignProcess row matching the transaction type,
 * document number and line. If no row is found, it inserts one inside the same transaction as the
 * base save. ApplyDataConversion turns the dates back into display form unless
 * IgnoreDataConversion is set.
 */
using FenneNix;
using FenneNix.Resources;
using System;

namespace FenneNix
{
    public class TimeEntryService : DataServiceAttributes<TimeEntry>
    {
        public TimeEntryService(SessionInfo session) : base(session, "tblAssignProcessTime", "APTCounter", RecordTypeEnum.TimeEntry, true)
        {
        }

        public override TimeEntry Save(TimeEntry data)
        {
            // Each save takes a fresh DB context, and the finally block closes its connection.
            DB = AppSession.GetDBContext();
            // The dates on the passed object are changed in place before anything else runs, and
            // they stay changed even if the save fails.
            ConvertDatesToDB(data);
            // A value of -1 means no insert is needed; 0 means the lookup ran and found nothing;
            // any other value is the APCounter that was found.
            int isBlank = -1;
            string sql = string.Empty;
            try
            {
                if (!SystemVariables.IsSaaS)
                {
                    if (data.LineNoOrStepId.HasValue)
                    {
                        if (data.LineNoOrStepId.Value != 0)
                        {
                            isBlank = 0;
                            sql = string.Format("SELECT top 1 [APCounter] FROM [tblAssignProcess] where [APTranTypeID]={0} and [APDocNo] = {1} and [APLineNo]={2}"
                            , (int)data.TranType, data.DocNo, data.LineNoOrStepId.Value);

                            // This lookup runs before OpenConnection and StartTransaction, so it
                            // happens outside the transaction.
                            var id = DB.ExecScalar(sql);
                            if (id != null)
                            {
                                isBlank = Convert.ToInt32(id);
                            }
                        }
                    }
                }
                DB.OpenConnection();
                // The transaction wraps both the optional insert and base.Save, so they commit or
                // roll back together.
                DB.StartTransaction();

                // The insert happens only when the lookup returned no row; the created and
                // modified times both come from the server clock.
                if (isBlank == 0)
                {
                    sql = string.Format("INSERT INTO [tblAssignProcess] "
                          + "   ([APTranTypeID] ,[APDocNo] ,[APLineNo] ,[APDateTimeCreated],[APDateTimeModified]) "
                          + " VALUES ( {0},{1},{2},{3},{4} )", (int)data.TranType, data.DocNo,
                          data.LineNoOrStepId.Value, DBFunc.FixDate(AppSession.GetServerDateTime()),
                          DBFunc.FixDate(AppSession.GetServerDateTime())
                          );

                    DB.ExecNonQuery(sql);
                }

                data = base.Save(data);
                DB.CommitTransaction();

                return data;
            }
            catch
            {
                // On any failure the transaction is rolled back and the original exception is
                // rethrown unchanged.
                DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public override TimeEntry Load(int id)
        {
            return base.Load(id);
        }

        internal override void ApplyDataConversion(object data)
        {
            if (IgnoreDataConversion)
                return;
            // The cast assumes the object passed in is a TimeEntry.
            ConvertDatesToDisplay((TimeEntry)data);
        }

        private void ConvertDatesToDB(TimeEntry data)
        {
            data.StartDate = AppSession.GetSaveDateTime(data.StartDate);
            data.EndDate = AppSession.GetSaveDateTime(data.EndDate);
        }

        private void ConvertDatesToDisplay(TimeEntry data)
        {
            data.StartDate = AppSession.GetDisplayDateTime(data.StartDate);
            data.EndDate = AppSession.GetDisplayDateTime(data.EndDate);
        }
    }
}
