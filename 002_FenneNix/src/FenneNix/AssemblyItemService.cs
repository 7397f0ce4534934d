/*
 * Saves assembly items into the ItemInventory table and, for a newly inserted item, builds its
 * starting bill of materials in the same transaction. Save owns the connection and transaction
 * only when no context was set beforehand; a caller that set DB keeps control of both. After the
 * data is stored, alert processing runs on a background task with a copied session, marked Create
 * or Modify by whether the item arrived without an Id.
 */
namespace FenneNix
{
    using FenneNix.Resources;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using NLog;
    using System.Threading.Tasks;

    public class AssemblyItemService : DataServiceAttributes<AssemblyItem>
    {
        SessionInfo _session;

        public AssemblyItemService(SessionInfo session) :
            base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.AssemblyItem, true)
        {
            _session = session;
        }
        public override AssemblyItem Save(AssemblyItem data)
        {
            int id = data.Id;
            AssemblyItem savedItem = null;
            // Becomes true when a caller already supplied DB, and then this method neither opens
            // the connection nor starts, commits or rolls back a transaction.
            bool dbIsOpen = false;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                dbIsOpen = true;
            }

            // check whether this is a new save or update, it will be used for task to run alert
            bool isCreate = (data.Id == 0);

            try
            {
                if (!dbIsOpen)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();

                }
                savedItem = base.Save(data);
                // id was captured before base.Save, so it still holds the incoming value; 0 means
                // an insert, and only then is the BOM created.
                if (id == 0) // if it is insert
                {
                    CreateBomStruture(savedItem.Id, DB);
                }

                if (DB.HasTransaction && !dbIsOpen)
                    DB.CommitTransaction();
            }
            catch
            {
                if (DB.HasTransaction && !dbIsOpen)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            // The alert task can run after this method returns, so it is given its own copy of the
            // session properties rather than AppSession itself.
            SessionInfo sessiondClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
            Task.Factory.StartNew(() =>
            {
                AlertService alertService = new AlertService(sessiondClone);
                RunAlertAfterEnum alertType = (isCreate) ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                alertService.ProcessAlert<AssemblyItem>(savedItem, this.RecordType, alertType);
            });

            return savedItem;

        }

        /// <summary>
        /// Creates one BOM for the item and one first step on it, through the passed connection so
        /// both join the caller's transaction: the default step, TimeToComplete 1 in the unit the
        /// Load filter selects, display order 1.
        /// </summary>
        internal void CreateBomStruture(int itemid, DBConn db)
        {
            BOMService bomService = new BOMService(_session);
            bomService.DB = db;
            BOM bom = new BOM()
            {
                ItemRef = new EntityRef { Id = itemid }
            };

            bom = bomService.Save(bom);

            // get unit of measure hrs
            Uom uomHr = new UomService(AppSession) { DB = db }.Load(" where tblUnitOfMeasure.UOMIsDateTime = 60 ");

            // assign bom step name

            BOMStep bomStep = new BOMStep()
            {
                BOMId = bom.Id,
                StepRef = new EntityRef {Id = SystemConsts.DefaultBOMStep},
                UomRef = new EntityRef {Id = uomHr.Id},
                TimeToComplete = 1,
                DisplayOrder = 1
                
            };
            var bomStepService = new BOMStepService(AppSession) {DB = db};
            bomStepService.Save(bomStep);
        }

        /// <summary>
        /// Ignores the CSV arguments and applies ItemService's import preparation on the shared
        /// context.
        /// </summary>
        public override void PrepareDataBeforeSaveOnImport(AssemblyItem data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            ItemService itemService = new ItemService(AppSession) { DB = DB };
            itemService.PrepareDataBeforeSaveOnImport(data);
        }
    }
}
