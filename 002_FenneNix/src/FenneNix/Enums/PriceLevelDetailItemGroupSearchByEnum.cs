/*
 * A single search field, Name at 0, marked with a Display attribute naming the EnumNames resource
 * type.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum PriceLevelDetailItemGroupSearchByEnum
    {
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Name = 0,
    }
}
