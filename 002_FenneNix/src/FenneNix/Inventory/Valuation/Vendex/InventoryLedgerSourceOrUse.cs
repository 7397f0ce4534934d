/*
 * Holds a record tying a source id to a use id with a quantity and amount, and a data service that
 * maps it onto a table keyed by Id.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class InventoryLedgerSourceOrUse : IAORecord
    {
        public int Id { get; set; }

        public int SourceId { get; set; }

        public int UseId { get; set; }

        public decimal Quantity { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Found lives only in memory, because these attributes leave it out of both saving and
        /// loading.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public bool Found { get; set; }

    }

    public class InventoryLedgerSourceOrUseService : DataServiceAttributes<InventoryLedgerSourceOrUse>
    {
        public InventoryLedgerSourceOrUseService(SessionInfo session)
            : base(session, "tblItemLotValutionSourceUse", "Id", RecordTypeEnum.None, true)
        {
        }
    }
}
