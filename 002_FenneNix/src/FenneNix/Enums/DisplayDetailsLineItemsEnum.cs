using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum DisplayDetailsLineItemsEnum
    {
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        PromiseDate        =       1001,
        Style              =       2002,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Kit_Config         =       3003,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        DocFillLotOrSerial = 			4004,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        FillBin =                               5005,
		[Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
		FromFillBin =                   6006,
		[Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
		ToFillBin =                     7007,
    }
}
