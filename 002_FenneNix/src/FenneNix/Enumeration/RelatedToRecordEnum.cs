/*
 * Lists the record types that a record can be related to. Each member takes its value from the
 * matching RecordTypeEnum member, so a value casts between the two enums with no lookup.
 */
namespace FenneNix
{
	public enum RelatedToRecordEnum
	{
		Customer = RecordTypeEnum.Customer,
		Lead = RecordTypeEnum.Lead,
		Vendor = RecordTypeEnum.Vendor,
		Adjustment = RecordTypeEnum.Adjustment,
		Receiver = RecordTypeEnum.Receiver,
		WorkOrder = RecordTypeEnum.WorkOrder,
		ShipDoc = RecordTypeEnum.ShipDoc,
		Transfer = RecordTypeEnum.Transfer,
		PurchaseOrder = RecordTypeEnum.PurchaseOrder,
		SalesOrder = RecordTypeEnum.SalesOrder,
		VendorReturn = RecordTypeEnum.VendorReturn,
		Disassembly = RecordTypeEnum.Disassembly,
		CustomerReturn = RecordTypeEnum.CustomerReturn,
		Quote = RecordTypeEnum.Quote,
		RepairOrder = RecordTypeEnum.RepairOrder
	}
}
