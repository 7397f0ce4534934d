/*
 * Data service for other-charge items kept in the ItemInventory table, keyed by NCItemInventoryID.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

using FenneNix.Resources;

namespace FenneNix
{
    public class OtherChargeItemService : DataServiceAttributes<OtherChargeItem>
    {

        public OtherChargeItemService(SessionInfo session)
            : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.OtherChargeItem, true)
        { }

        public override void PrepareDataBeforeSaveOnImport(OtherChargeItem data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            // Only the item reaches the item service. The CSV row and maps are dropped, and the
            // same DB object is shared.
            new ItemService(AppSession) { DB = this.DB }.PrepareDataBeforeSaveOnImport(data);
        }
    }

}
