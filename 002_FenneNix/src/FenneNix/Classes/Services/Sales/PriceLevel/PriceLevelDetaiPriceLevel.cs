using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class PriceLevelDetailPriceLevel : PriceLevelDetail
    {
        public PriceLevelDetailPriceLevel()
        {
            PriceLevelRef = new EntityRef();
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "DetailID", PrimaryKey = "PriceLevelID", PrimaryName = "Name", Type = JoinTypeEnum.Inner)]
        public EntityRef PriceLevelRef { get; set; }

        public decimal Rate { get; set; }
        public int DisplayOrder { get; set; }
    }
}
