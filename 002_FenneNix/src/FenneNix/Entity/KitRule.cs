/*
 * Links a kit component to a Pre-component through four join references, two to KitComponent
 * records and two to ItemInventory items, with a DisplayOrder for ordering.
 */
namespace FenneNix
{
    public class KitRule : IAORecord
    {

        [NCColumn("CntrID")]
        public int Id { get; set; }

        /// <summary>
        /// With no constructor, each EntityRef here is null until assigned or loaded.
        /// </summary>
        [NCJoinField(TableName = "KitComponent", ForeignKey = "KitComponentID", PrimaryKey = "KitComponentID", PrimaryName = "ComponentName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.KitComponent)]
        public EntityRef ComponentEntityRef { get; set; }
        
        [NCJoinField(TableName = "KitComponent", ForeignKey = "PreComponentID", PrimaryKey = "KitComponentID", PrimaryName = "ComponentName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.KitComponent)]
        public EntityRef PreComponentEntityRef { get; set; }
        
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "KitComponentItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ComponentItemEntityRef { get; set; }

        [NCJoinField(TableName = "ItemInventory", ForeignKey = "PreComponentItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef PreComponentItemEntityRef { get; set; }

        public short DisplayOrder { get; set; }
    }
}
