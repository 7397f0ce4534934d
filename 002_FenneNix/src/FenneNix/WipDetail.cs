/*
 * Describes one valuation detail row of a work-in-progress record and gives it a data service over
 * the tblItemLotValuationWipDetail table keyed by Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class WipDetail : IAORecord
    {
        public Int32 Id { get; set; }
        
        public Int32 WipId { get; set; }

        /// <summary>
        /// Left join to ItemInventory, so a detail whose ItemId has no inventory match still loads,
        /// with FullName as the shown name.
        /// </summary>
        [Display(ResourceType = typeof (PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        public Int32? LineNoOrStepId { get; set; }

        public DateTime MovementStartDate { get; set; }

        public decimal Quantity { get; set; }

        public decimal ValueAmount { get; set; }

        public int? InventoryLedgerId { get; set; }
    }

    public class WipDetailService : DataServiceAttributes<WipDetail>
    {
        public WipDetailService(SessionInfo session)
            : base(session, "tblItemLotValuationWipDetail", "Id", RecordTypeEnum.None, true) { }
    }
}
