/*
 * Maps a row that links a BOM component and a style matrix entry to an alternate item and its
 * quantity per unit.
 */
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class BOMComponentStyleAlternate:IAORecord
    {
        public int Id { get; set; }

        [NCExcludeFromLayout]
        public int BomCompId { get; set; }

        [NCExcludeFromLayout]
        public int StyleMatrixId { get; set; }

        /// <summary>
        /// The item reference is read through a left join on ItemInventory with FullName as its
        /// display name, so a row whose item is missing is still returned.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "AltItemId", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public EntityRef AlternateItemRef { get; set; }//Compoent Alt Item Ref

        /// <summary>
        /// Quantities below 0.1 fail validation.
        /// </summary>
        [NCColumn(Name = "AltQtyPer")]
        [Range(0.1, double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName ="Range")]
        [UIHint("Quantity")]
        public decimal AlternateQuantityPer { get; set; }

    }
}
