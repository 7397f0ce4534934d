/*
 * Volume break row: the starting quantity is stored in DetailID and the rate in Rate, while the
 * upper bound To is only filled in when listing.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class PriceLevelDetailVolume : PriceLevelDetail
    {

        [NCColumn(Name = "DetailID")]
        public int FromQuantity { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string To { get; set; }

        [NCColumn("Rate")]
        [UIHint("Percent")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Rate { get; set; }
    }
}
