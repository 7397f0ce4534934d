/*
 * Rounding steps stored as 0 to 4, each carrying its real step in NCComplexEnumValue; for example,
 * PointZeroOne holds 0.01 and Hundredths holds 100. Code that needs the step must read the
 * attribute, because the integer value is only a position.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum RoundToNearestEnum
	{
		[Display(ResourceType = typeof(Resources.EnumNames))]
		[NCComplexEnumValue(ComplexValue = 0.01)]
		PointZeroOne = 0,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		[NCComplexEnumValue(ComplexValue = 0.1)]
		PointOne = 1,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		[NCComplexEnumValue(ComplexValue = 1)]
		Ones = 2,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		[NCComplexEnumValue(ComplexValue = 10)]
		Tenths = 3,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		[NCComplexEnumValue(ComplexValue = 100)]
		Hundredths = 4
	}
}
