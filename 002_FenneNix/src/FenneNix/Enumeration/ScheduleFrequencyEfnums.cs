/*
 * Holds two schedule enums: how often a schedule repeats, from None through Yearly with Display
 * resources, and a first-to-last position within a month.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum ScheduleFrequencyTypeEnum
	{
		[Display(ResourceType = typeof(Resources.EnumNames))]
		None = 0,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		Daily = 1,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		Monthly = 2,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		Weekly = 3,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		Yearly = 4
	}

	/// <summary>
	/// Positions 1 to 4 count upward, and Last follows them as 5.
	/// </summary>
	public enum ScheduleFrequencyFirstToLastOfMonthEnum
	{
		First = 1,
		Second = 2,
		Third = 3,
		Forth = 4,
		Last = 5
	}
}
