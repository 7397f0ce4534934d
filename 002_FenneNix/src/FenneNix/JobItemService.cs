/*
 * Saves job items, which are stored as rows of the ItemInventory table keyed by NCItemInventoryID.
 * Import preparation is handed off to ItemService. Save writes the row and, for a new job item,
 * builds its BOM structure through AssemblyItemService on the same DB. It then runs alert
 * processing on a background task and returns the saved item without waiting for that task.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace FenneNix
{
    public class JobItemService : DataServiceAttributes<JobItem>
    {
        private SessionInfo _session;

        public JobItemService(SessionInfo session) :
                base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.JobItem, true)
        {
            _session = session;
        }

        public override void PrepareDataBeforeSaveOnImport(JobItem data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            var itmSvc = new ItemService(this.AppSession) { DB = this.DB };
            itmSvc.PrepareDataBeforeSaveOnImport(data);
        }

        public override JobItem Save(JobItem data)
        {
            var id = data.Id;
            JobItem savedItem = null;
            // Both values are captured before base.Save, which decide whether to create a BOM and
            // which alert event to raise.
            var isCreate = data.Id == 0;
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            try
            {
                savedItem = base.Save(data);
                if (id == 0)
                {
                    var assmItemSvc = new AssemblyItemService(this.AppSession) { DB = this.DB };
                    assmItemSvc.CreateBomStruture(savedItem.Id, DB);
                }
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(this.DB); }
            // The background task gets a property copy of the session, so it does not work on the
            // caller's live session object.
            var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            // The task is not awaited or observed. Any failure inside alert processing does not
            // reach the caller of Save.
            Task.Factory.StartNew(() =>
            {
                var AlertSvc = new AlertService(sessionClone);
                var runAlertAfter = isCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                AlertSvc.ProcessAlert(savedItem, this.RecordType, runAlertAfter);
            });
            return savedItem;
        }

    }
    

}
