/*
 * Detail row that ties a price level to another price level through DetailID, with a rate and a
 * display order; the constructor gives it an empty reference so the join field is never null.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class PriceLevelDetailPriceLevel : PriceLevelDetail
    {
        public PriceLevelDetailPriceLevel()
        {
            DetailPriceLevelRef = new EntityRef();
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "DetailID", PrimaryKey = "PriceLevelID", PrimaryName = "Name", Type = JoinTypeEnum.Inner)]
        public EntityRef DetailPriceLevelRef { get; set; }

        public decimal Rate { get; set; }
        public int DisplayOrder { get; set; }
    }
}
