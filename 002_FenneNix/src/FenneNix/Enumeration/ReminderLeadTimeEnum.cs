/*
 * Reminder lead times whose values are the lead time in minutes. For example, OneHour is 60,
 * OneDay is 24 × 60 = 1440 and OneWeek is 7 × 1440 = 10080, so a value can serve directly as a
 * minute count. Every member points its Display attribute at the EnumNames resources.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum ReminderLeadTimeEnum
	{
		[Display(ResourceType = typeof(Resources.EnumNames))]
		FiveMinutes = 5,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		TenMinutes = 10,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		FifteenMinutes = 15,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		ThirtyMinutes = 30,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		OneHour = 60,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		TwoHours = 120,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		ThreeHours = 180,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		FourHours = 240,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		FiveHours = 300,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		SixHours = 360,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		SevenHours = 420,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		EightHours = 480,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		NineHours = 540,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		TenHours = 600,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		ElevenHours = 660,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		TwelveHours = 720,
		/// <summary>
		/// EighteenHours is 18 × 60 = 1080, which fills the gap between TwelveHours and OneDay.
		/// </summary>
		[Display(ResourceType = typeof(Resources.EnumNames))]
		EighteenHours = 1080,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		OneDay = 1440,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		TwoDays = 2880,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		ThreeDays = 4320,
		/// <summary>
		/// FourDays is 4 × 1440 = 5760; there are no members for five or six days before OneWeek.
		/// </summary>
		[Display(ResourceType = typeof(Resources.EnumNames))]
		FourDays= 5760,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		OneWeek = 10080,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		TwoWeeks = 20160
	}
}
