/*
 * Fields a price level detail search can use, valued 0 to 4.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum PriceLevelDetailSearchByEnum
    {
        /// <summary>
        /// Every member has an explicit value and a Display attribute naming the EnumNames resource
        /// type, so reordering lines keeps each number.
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Name = 0,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Description = 1,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        ItemGroupRef = 2,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        PrefVendorRef = 3,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        ClassRef = 4
    }
}
