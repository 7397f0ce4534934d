/*
 * Provides the data service for ServiceItem records in ItemInventory. Import preparation is handed
 * to ItemService, which runs on this service's DB context. After every save, alert processing for
 * the create or modify event is started on a background task.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class ServiceItemService : DataServiceAttributes<ServiceItem>
    {
        public ServiceItemService(SessionInfo session) : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.ServiceItem, true) { }

        public override void PrepareDataBeforeSaveOnImport(ServiceItem data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            // Sharing DB lets the preparation use the same context as this import.
            var service = new ItemService(AppSession)
            {
                DB = DB
            };
            // The CSV row and column maps are not passed on. Only the record itself is prepared.
            service.PrepareDataBeforeSaveOnImport(data, null, null, null);
        }

        public override ServiceItem Save(ServiceItem data)
        {
            // Captured before saving, because data is replaced by base.Save's result on the next
            // line.
            var isCreate = data.Id == 0;

            data = base.Save(data);

            // The alert task gets its own copy of the session's common properties instead of the
            // request's SessionInfo.
            var sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            // Started without waiting, so Save returns before the alerts have been processed.
            var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var alertService = new AlertService(sessionClone);
                alertService.ProcessAlert(data, RecordType, isCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify);
            });

            return data;
        }

    }
}
