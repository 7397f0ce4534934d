/*
 * Holds one record with a transaction type, document number, item, optional line or step id, start
 * date and value, plus an in-memory list of details.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;

namespace FenneNix
{
    public class Wip : IAORecord
    {
        public Wip()
        {
            // Details starts empty so callers can add to it without a null check; it is never
            // loaded or saved with the record.
            Details = new List<WipDetail>();
        }
        public int Id { get; set; }

        public RecordTypeEnum TranType { get; set; }
        public int DocNo { get; set; }

        /// <summary>
        /// A left join from ItemInventory on ItemId fills the item, so a record with no matching
        /// item row still loads.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item, PrimaryDesc= "SalesDesc")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public EntityRef ItemRef { get; set; }

        public int? LineNoOrStepId { get; set; }

        public DateTime MovementStartDate { get; set; }

        public decimal ValueAmount { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public List<WipDetail> Details { get; set; }
    }
}
