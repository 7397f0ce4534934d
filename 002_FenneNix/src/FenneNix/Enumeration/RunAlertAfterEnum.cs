/*
 * Alert triggers; RecordAdd and RecordUpdate are aliases with the same values as Create and
 * Modify.
 */
namespace FenneNix
{
	public enum RunAlertAfterEnum
	{
		Create = 1,
		Modify = 2,
		Delete = 3,
		ChangeStatus = 4,
		Execute = 5,
		RecordAdd = Create,
		RecordUpdate = Modify

	}
}
