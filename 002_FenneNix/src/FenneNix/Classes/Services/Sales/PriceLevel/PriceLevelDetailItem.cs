/*
 * Detail row whose DetailID holds an item, joined to ItemInventory for its full name. The item's
 * sales description, standard price and purchase cost come in through the same join for display
 * and price math, and they are never written back.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "ItemRef.Id")]
    public class PriceLevelDetailItem : PriceLevelDetail
    {
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "DetailID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", PrimaryDesc = "SalesDesc", Type = JoinTypeEnum.Inner)]
        public EntityRef ItemRef { get; set; }

        [NCExcludeFromSave]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "SalesDesc")]
        public string Description { get; set; }

        /// <summary>
        /// Base price for PriceLevelDetailItemPercent.NewPrice and for the standard-price category
        /// of fixed-price adjustments.
        /// </summary>
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "Price")]
        [UIHint("Price")]
        public decimal StdPrice { get; set; }

        [NCExcludeFromSave]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "PurchaseCost")]
        [UIHint("Cost")]
        public decimal StdCost { get; set; }
    }
}
