/*
 * Numbers the utility kinds 1 to 4, with Billing set apart at 100.
 */
namespace FenneNix.Master
{
	public enum UtilityEnum
	{
		StandardJobMaster = 1,
		ReRecordJobMaster = 2,
		AoServices = 3,
		Scheduler = 4,
		Billing = 100
	}
}
