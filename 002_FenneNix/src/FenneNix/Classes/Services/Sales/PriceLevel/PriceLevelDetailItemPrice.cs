/*
 * Item detail row holding a fixed new price, stored in the Rate column of the detail table.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class PriceLevelDetailItemPrice : PriceLevelDetailItem
    {
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn("Rate")]
        [UIHint("Price")]
        public decimal NewPrice { get; set; }
    }
}
