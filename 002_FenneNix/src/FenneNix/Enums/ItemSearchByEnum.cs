/*
 * Fields an item search can match, with NameOrNumber at 0 and the rest counting up implicitly to
 * CustomerPartNo at 5.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum ItemSearchByEnum
    {
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        NameOrNumber = 0,
        /// <summary>
        /// Description and UPC carry no Display attribute.
        /// </summary>
        Description,
        UPC,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        ManufacturerPartNo,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        VendorPartNo,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        CustomerPartNo
    }
}
