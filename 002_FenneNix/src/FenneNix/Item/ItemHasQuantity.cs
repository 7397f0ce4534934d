/*
 * Extends the buy-or-sell item with fields for stocked items: manufacturer and part number, UPC,
 * maximum quantity, COGS and asset accounts, default bin, lot or serial tracking, and warranty
 * type. Like its base, it only holds data, and its mapping and validation come from attributes.
 * ItemService.ApplyRules casts to this type to set TrackLotOrSerial on new items.
 */
namespace FenneNix
{
    using FenneNix.Resources;
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ItemHasQuantity : ItemBuyOrSell
    {
        public ItemHasQuantity() { }

        public ItemHasQuantity(SessionInfo session) : base(session) { }

        /// <summary>
        /// The MftgPartNumber column backs this property under a different name.
        /// </summary>
        [NCColumn(Name = "MftgPartNumber")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string ManufacturerPartNo { get; set; }

        /// <summary>
        /// Unlike its neighbours, this property has no attributes; ItemService.IsUPCUnique checks
        /// the UPC column against other items.
        /// </summary>
        public string UPC { get; set; }

        [NCJoinField(TableName = "Manufacturers", ForeignKey = "ManID", PrimaryKey = "ManufacturerID", PrimaryName = "Manufacturer", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Manufacturer)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ManufacturerRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal? MaxQty { get; set; }

        /// <summary>
        /// COGS and asset accounts join to Account the same way as IncomeAccountRef and carry the
        /// same pair of required rules. ItemService.ChangeGroup fills both from the new group for
        /// Part and Assembly when CascadeAccounts is on.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "COGSAccountRef", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Account)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef COGSAccountRef { get; set; }

        [NCJoinField(TableName = "Account", ForeignKey = "AssetAccountRef", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Account)]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef AssetAccountRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblBin", ForeignKey = "BinID", PrimaryKey = "BinID", PrimaryName = "BinName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Bin)]
        public EntityRef BinRef { get; set; }

        /// <summary>
        /// Stored in HasLotSer; ItemService.ApplyRules sets it to true for new items when the
        /// NewItemsTrackLots preference is on.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "HasLotSer")]
        public bool TrackLotOrSerial { get; set; }

        [NCJoinField(TableName = "tblWarrantyType", ForeignKey = "WarrantyTypeID", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.WarrantyType)]
        [Display(ResourceType = typeof(PropertyNames))]
        public virtual EntityRef WarrantyTypeRef { get; set; }
    }
}
