/*
 * Conditions for showing an item, from Always at 0 to Deficiency at 3, each with a Display
 * resource; Always is the default value.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	public enum ShowItemWhenOptionEnum
	{
		[Display(ResourceType = typeof(Resources.EnumNames))]
		Always = 0,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		ReorderPoint = 1,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		Required = 2,
		[Display(ResourceType = typeof(Resources.EnumNames))]
		Deficiency = 3
	}
}
