/*
 * Base for all price level detail rows: it maps the row key to PriceLevelDetailID and joins each
 * row to its parent in tblPriceLevel through PriceLevelID.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class PriceLevelDetail : IAORecord
    {
        [NCColumn(Name = "PriceLevelDetailID")]
        public int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "tblPriceLevel", ForeignKey = "PriceLevelID", PrimaryKey = "PriceLevelID", PrimaryName = "Name", Type = JoinTypeEnum.Inner)]
        public EntityRef PriceLevelRef { get; set; }
    }
}
