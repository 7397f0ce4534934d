/*
 * Repair order states 1 to 5; Approved has the highest value, above Closed.
 */
namespace FenneNix
{
	public enum RepairOrderStatusEnum
	{
		New = 1,
		Waiting = 2,
		InProcess = 3,
		Closed = 4,
		Approved = 5
	}
}
