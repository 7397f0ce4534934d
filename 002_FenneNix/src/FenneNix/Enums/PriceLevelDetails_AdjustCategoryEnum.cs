/*
 * Adjustment categories for price level details: StandardPrice 0, Cost 1 and CurrentCustomPrice 2,
 * each with a Display attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum PriceLevelDetailsAdjustCategoryEnum
    {
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        StandardPrice = 0,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Cost = 1,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        CurrentCustomPrice = 2
    }
}
