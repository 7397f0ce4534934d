/*
 * Describes one vendor source for an inventory item: the item and vendor being linked, the
 * vendor's part number, UPC and cost, and ordering limits (minimum quantity, increment and lead
 * time). Both references are inner joins, to ItemInventory by NCItemInventoryID and to Vendor by
 * NCVendorID. Validation comes from the DataAnnotations attributes on each property.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class ItemVendor : AOEntity
    {
        #region Properties
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout, NCExcludeFromRole]
        public override bool IsActive { get => base.IsActive; set => base.IsActive = value; }

        [NCExcludeFromSave]
        [NCRecordInfoColumns]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        /// <summary>
        /// Both references are created up front, so Required on ItemRef and VendorRef fails only
        /// when a caller sets one of them to null. IsActive starts as true.
        /// </summary>
        public ItemVendor()
        {
            ItemRef = new EntityRef();
            VendorRef = new EntityRef();
            IsActive = true;
        }

        /// <summary>
        /// Unlike the other overrides, this Id keeps its own backing field instead of forwarding to
        /// base.Id. It maps to the IVCntr column.
        /// </summary>
        [NCColumn(Name = "IVCntr")]
        public override int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "NCItemInventoryID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        [NCJoinField(TableName = "Vendor", ForeignKey = "NCVendorID", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Vendor)]
        public EntityRef VendorRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        public string VendorPartNo { get; set; }

        /// <summary>
        /// The range is given as doubles, so Cost is valid from 0 up to 2147483647, and any
        /// negative cost fails.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(0d, int.MaxValue, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
        public decimal Cost { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
        public string VendorUPC { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsDefault { get; set; }

        /// <summary>
        /// RangeAttribute treats null as valid, so an empty MinOrder passes while 0 fails. The same
        /// holds for OrderIncrement below.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(1, int.MaxValue, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
        public int? MinOrder { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(1, int.MaxValue, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
        public int? OrderIncrement { get; set; }

        /// <summary>
        /// A lead time, when one is given, must be from 1 to 1000. Null passes.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Range(1, 1000, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Range")]
        public int? Leadtime { get; set; }
        #endregion
    }
}
