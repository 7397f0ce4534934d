/*
 * Lists date intervals, day through year at fixed values 0 to 4, each marked with a Display
 * attribute naming the EnumNames resource type.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum DisplayDateIntervalEnum
    {
        /// <summary>
        /// do not change the numbers
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        day = 0,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        week = 1,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        month = 2,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        quarter = 3,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        year = 4,
        /// <summary>
        /// Unlike the members above, ThisMonthEnd has no Display attribute, so it gets no
        /// resource-based label.
        /// </summary>
        ThisMonthEnd = 5
    }
}
