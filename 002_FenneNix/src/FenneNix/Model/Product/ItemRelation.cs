/*
 * Records that one inventory item is related to another, with a relation type and a description.
 * Both references join ItemInventory by NCItemInventoryID: the primary item through PrimaryItemID
 * and the related item through RelatedItemID. The display hint shows the primary item's name.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "PrimaryItemRef.Name")]
    public class ItemRelation : IAORecord
    {
        #region Properties
        /// <summary>
        /// Only the primary reference is created. RelatedItemRef stays null until it is assigned,
        /// and its Required attribute reports a null value as invalid.
        /// </summary>
        public ItemRelation()
        {
            PrimaryItemRef = new EntityRef();
        }

        [NCColumn(Name = "IdentID")]
        public int Id { get; set; }

        [NCJoinField(TableName = "ItemInventory", ForeignKey = "PrimaryItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public EntityRef PrimaryItemRef { get; set; }

        [NCJoinField(TableName = "ItemInventory", ForeignKey = "RelatedItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public EntityRef RelatedItemRef { get; set; }

        [NCColumn(Name = "RelatedItemTypeID ")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public ItemRelationTypeEnum RelatedItemType { get; set; }
        [UIHint("TextArea")]
        public string Description { get; set; }
        #endregion
    }
}
