using System.Threading.Tasks;
using System.Collections.Generic;

namespace FenneNix
{
    public class PartItemService : DataServiceAttributes<PartItem>
    {   
        public PartItemService(SessionInfo session)
            : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.PartItem, true) { }

        /// <summary>
        /// Prepare data before Import. It calls generic ItemService PrepareDataBeforeSaveOnImport method.
        /// </summary>
        /// <param name="data"></param>
        public override void PrepareDataBeforeSaveOnImport(PartItem data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            // Delegates to ItemService on this service's DB. The CSV arguments are not passed on.
            new ItemService(this.AppSession){DB = this.DB}.PrepareDataBeforeSaveOnImport(data); 
        }

        /// <summary>
        /// Save the item to the database, then process the created or modified alerts in the background.
        /// </summary>
        /// <param name="data">The item record.</param>
        /// <returns>The item that was saved.</returns>
        public override PartItem Save(PartItem data)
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
                svc.ProcessAlert<PartItem>(data, this.RecordType, RunAlertOn);
            });

            return data;
        }

    }

}
