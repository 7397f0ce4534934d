/*
 * Reads and saves kit items, which are rows of the ItemInventory table. Every list query from this
 * service carries a hidden Type filter. GetPrice asks a stored procedure for a kit item's price.
 * Import preparation is handed to ItemService. Save defers to the base service, then starts alert
 * processing on a background task and returns without waiting for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace FenneNix
{
    public class KitItemService : DataServiceAttributes<KitItem>
    {
        public KitItemService(SessionInfo session)
            : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.KitItem, true)
        {
            // The base constructor may leave DefaultFilters null, so the list is created first.
            // The hidden filter is then appended, which limits every listing from this service to
            // rows whose Type equals that value.
            if (DefaultFilters == null)
                DefaultFilters = new List<FilterField>();
            DefaultFilters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Type",
                FilterValueArray = 70.ToString()
            });
        }

        public decimal GetPrice(int itemId)
        {
            decimal price = 0;
            // A fresh context is taken on every call, and the using block disposes its connection
            // when the lookup finishes.
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                string sqlStatement = "EXEC sp_GetKitItemPrice_AOW " + itemId;
                object result = DB.ExecScalar(sqlStatement);
                // If the procedure yields no value or DBNull, the price stays 0. Callers therefore
                // cannot tell a missing price from a zero price.
                if (result != null && !Convert.IsDBNull(result))
                    price = Convert.ToDecimal(result);
            }
            return price;
        }

        public override void PrepareDataBeforeSaveOnImport(KitItem data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            ItemService itemservice = new ItemService(this.AppSession);
            // The item service gets this service's DB, so import preparation runs on the same
            // connection and any transaction already open on it.
            itemservice.DB = DB;
            itemservice.PrepareDataBeforeSaveOnImport(data);
        }

        // Overriding functionality in order to add Alerts
        public override KitItem Save(KitItem data)
        {
            // This must be read before base.Save, because a new record has Id 0 only until it is
            // saved.
            bool isCreate = data.Id == 0;
            data = base.Save(data);

            // The background task gets its own SessionInfo, filled with the properties the two
            // instances share. Exceptions raised in the task are not observed by Save.
            SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(this.AppSession, new SessionInfo());
            Task.Factory.StartNew(() =>
            {
                AlertService alertService = new AlertService(sessionClone);
                var runAlertAfter = isCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                alertService.ProcessAlert<KitItem>(data, RecordType, runAlertAfter);
            });

            return data;
        }
    }
}
