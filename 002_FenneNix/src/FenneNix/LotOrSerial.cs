/*
 * Models a lot or serial number attached to an inventory item, stored in the columns TableID,
 * LotSer and Expiry. The item reference is resolved by an inner join on ItemInventory for its full
 * name and sales description. The constructor sets today's date as the expiry, an empty
 * description and a new record-info object, and custom fields are tied to a fixed table name.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

#endregion

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "LotOrSerialNo")]
    public class LotOrSerial : IAORecord
    {
        public LotOrSerial()
        {
            // DateTime.Now.Date drops the time of day, so the default expiry is local midnight
            // today.
            this.ExpirationDate = DateTime.Now.Date;
            this.Description = string.Empty;
            this.RecordInfo = new RecordInfoDetail();
        }

        [NCColumn("TableID")]
        [NCReadOnly]
        public int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCReadOnly]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item, PrimaryDesc = "SalesDesc")]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCColumn("LotSer")]
        public string LotOrSerialNo { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [UIHint("Date")]
        [NCColumn("Expiry")]
        public DateTime ExpirationDate { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("TextArea")]
        public virtual string Description { get; set; }

        /// <summary>
        /// List of Custom fields of this item lotOrSerial
        /// </summary>

        public virtual List<CustomFieldData> CustomFields { get; set; }

        /// <summary>
        /// ReadOnly
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string CustomFieldTable
        {
            // Returns the fixed name tblItem_LotSer; there is no setter, and the property is kept
            // out of save and load.
            get
            {
                return "tblItem_" + "LotSer";
            }
        }

        /// <summary>
        /// Only the modification timestamp is mapped, to DateTimeModified.
        /// </summary>
        [NCReadOnly]
        [NCRecordInfoColumns(ModifiedDate = "DateTimeModified")]
        public RecordInfoDetail RecordInfo { get; set; }
    }
}
