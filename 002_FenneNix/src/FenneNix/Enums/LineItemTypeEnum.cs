/*
 * Line item kinds numbered 1 to 14, so an unset value of 0 names no member.
 */
namespace FenneNix
{
    public enum LineItemTypeEnum
    {
        ShipDocLineItem = 1,
        PurchaseOrderLineItem = 2,
        TransferLineItem = 3,
        ReceiverLineItem = 4,
        AdjustmentLineItem = 5,
        RepairOrderLineItem = 6,
        RegularSalesOrderLineItem = 7,
        /// <summary>
        /// Work orders have three separate kinds: finished good at 8, component at 9 and step at
        /// 14.
        /// </summary>
        WorkOrderFinishedGood = 8,
        WorkOrderComponent = 9,
        ValueAdjustmetLineItem = 10,
        Item = 11,
        ItemionizeOperation = 12,
        RepairOrderItemComponent = 13,
        WorkOrderStep = 14
    }
}
