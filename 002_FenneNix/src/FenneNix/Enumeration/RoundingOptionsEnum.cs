/*
 * Rounding modes; only NoRounding carries the Display and NCComplexEnumValue attributes, its
 * complex value being 0.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum RoundingOptionsEnum
	{
		[Display(ResourceType = typeof(Resources.EnumNames))]
		[NCComplexEnumValue(ComplexValue = 0)]
		NoRounding = 0,
		Nearest = 1,
		Up = 2,
		Down = 3
	}
}
