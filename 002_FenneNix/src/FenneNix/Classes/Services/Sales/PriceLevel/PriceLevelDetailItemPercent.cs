/*
 * Item detail row that stores a markup rate and derives the resulting price from either the item's
 * cost or its standard price, as the parent level chooses.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class PriceLevelDetailItemPercent : PriceLevelDetailItem
    {
        public PriceLevelDetailItemPercent()
        {
            UseCostForBase = true;
        }

        [UIHint("Percent")]
        public decimal Rate { get; set; }

        [NCExcludeFromSave]
        [NCJoinFieldExtension(PropertyName = "PriceLevelRef", FieldName = "UseCostForBase")]
        public bool UseCostForBase { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Price")]
        public decimal NewPrice
        {
            get
            {
                // UseCostForBase comes from the parent level's flag through the join and is true
                // before loading. For example, cost 50 with Rate 0.2 gives 50 + 10 = 60.
                decimal basePrice = UseCostForBase ? StdCost : StdPrice;
                return basePrice + (basePrice * Rate);
            }
            set
            {
            }
        }
    }
}
