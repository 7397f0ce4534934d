/*
 * Detail row that applies a rate, allowed from -100 to 100, to an item group joined from
 * tblMakeUseType through DetailID; the constructor gives it an empty group reference.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "ItemGroupRef.Id")]
    public class PriceLevelDetailItemGroup : PriceLevelDetail
    {
        public PriceLevelDetailItemGroup()
        {
            ItemGroupRef = new EntityRef();
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblMakeUseType", ForeignKey = "DetailID", PrimaryKey = "MakeUseTypeID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner)]
        public EntityRef ItemGroupRef { get; set; }

        [UIHint("Percent")]
        [Range(-100, 100, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public decimal Rate { get; set; }
    }
}
