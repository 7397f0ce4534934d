/*
 * Holds one picture or document linked to an inventory item, recording its name, stored path, file
 * identifier, size and hosting flags. It implements IAORecord directly instead of extending
 * AOEntity, so it declares its own Id and RecordInfo.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class ItemImage : IAORecord
    {
        /// <summary>
        /// ItemRef and RecordInfo are created empty here, so callers can set their members without
        /// a null check. IsDefault is set false explicitly, matching the bool default.
        /// </summary>
        public ItemImage()
        {
            ItemRef =new EntityRef();
            RecordInfo = new RecordInfoDetail();
            IsDefault = false;
        }

        [NCColumn("IdentID")]
        public int Id { get; set; }

        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemID", PrimaryKey = "NCItemInventoryID",
       PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef ItemRef { get; set; }

        [NCColumn("PicName")]
        public string Name { get; set; }

        [NCColumn("PicPath")]
        public string PhysicalPath { get; set; }

        public bool IsDoc { get; set; }

        [NCColumn("IsFromWeb")]
        public bool IsWebResource { get; set; }

        public bool IsDefault { get; set; }

        public string FileGuid { get; set; }

       
        public int? PicSize { get; set; }

        [NCRecordInfoColumns(CreatedDate = "DateTimeCreated", ModifiedDate = "TimeModified", CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public RecordInfoDetail RecordInfo { get; set; }

        public bool IsAwsHosted { get; set; }
    }
}
