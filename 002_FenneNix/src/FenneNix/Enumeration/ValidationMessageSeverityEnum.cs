/*
 * Validation message severities: Critical as 1 and Warning as 2; no member is zero.
 */
namespace FenneNix
{
	public enum ValidationMessageSeverityEnum
	{
		Critical = 1,
		Warning = 2
	}
}
