/*
 * Ship method destination regions 1 to 3; only INTL has a Display resource.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum ShipMethodDestinationsEnum
	{
		US = 1,
		CA = 2,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		INTL = 3
	}
}
