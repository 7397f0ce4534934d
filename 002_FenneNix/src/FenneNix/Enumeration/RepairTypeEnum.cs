/*
 * Kinds of repair order, numbered 1 to 5; no member has value zero.
 */
namespace FenneNix
{
	public enum RepairTypeEnum
	{
		Repair = 1,
		ReturnAndRepairForCustomer = 2,
		ReturnAndRepairForStock = 3,
		ReturnAndReplace = 4,
		Internal = 5
	};
}
