using System.Threading.Tasks;
using System.Collections.Generic;

namespace FenneNix
{
    public class NonPartItemService : DataServiceAttributes<NonPartItem>
    {   
        public NonPartItemService(SessionInfo session)
            : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.NonPartItem, true) { }

        /// <summary>
        /// Prepare data before Import. It calls generic ItemService PrepareDataBeforeSaveOnImport method.
        /// </summary>
        /// <param name="data"></param>
        public override void PrepareDataBeforeSaveOnImport(NonPartItem data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            // Delegates to ItemService on this service's DB. The CSV arguments are not passed on.
            new ItemService(this.AppSession){DB = this.DB}.PrepareDataBeforeSaveOnImport(data); 
        }

        /// <summary>
        /// Save the item to the database, then process the created or modified alerts in the background.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override NonPartItem Save(NonPartItem data)
        {
            // Read before saving, so it reflects whether the record came in with no id.
            var isAlertCreate = data.Id == 0;
            data = base.Save(data);

            // The background task gets its own SessionInfo, filled from this session's common
            // properties, rather than sharing AppSession.
            var sess2 = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());
            // Not awaited, so Save returns before alerts run and the caller never sees alert
            // failures.
            Task.Factory.StartNew(() =>
            {
                var svc = new AlertService(sess2);
                var RunAlertOn = isAlertCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                svc.ProcessAlert<NonPartItem>(data, RecordType, RunAlertOn);
            });

            return data;
        }

    }

}
