/*
 * Maps ship methods to the ShipMethod table through column, join and validation attributes, and
 * provides a service keyed by NCShipMethodID for loading and saving them. Several properties are
 * values read through the inventory item joined by ItemRef, and they are not written back.
 */
using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;
using System;
using FenneNix.Resources;

namespace FenneNix
{
    /// <summary>
    /// Lists and pickers show Name as text and use Id as the value.
    /// </summary>
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class ShipMethod : AOSimpleSyncedEntity
    {
        [NCColumn(Name = "Name")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }
        [NCColumn(Name = "NCShipMethodID")]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified")]
        public override RecordInfoDetail RecordInfo
        {
            get
            {
                return base.RecordInfo;
            }
            set
            {
                base.RecordInfo = value;
            }
        }

        /// <summary>
        /// Price must be zero or more. ShippingEstimatorMarkup below is a percent limited to 0
        /// through 100.
        /// </summary>
        [Range(0, Double.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Price { get; set; }

        [NCColumn(Name = "ShippingEstimatorMarkup")]
        [Range(0, 100, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        [UIHint("Percent")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal ShippingEstimatorMarkup { get; set; }
        /// <summary>
        /// ItemRef links to an ItemInventory record through the ItemID column, with ListID as the
        /// external id. The left join keeps ship methods that have no item.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left
            , ExternalIdCol = "ListID")]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ItemRef { get; set; }

        /// <summary>
        /// ProxyRef and SalesTaxCodeRef are reached through the item joined by ItemRef and are
        /// excluded from saving, so changes to them are not written.
        /// </summary>
        [NCExcludeFromSave]
        [NCJoinedJoinField(TableName = "ItemInventory", SourceProperty = "ItemRef", ForeignKey = "NCItemInventoryID",
            ExternalIdCol = "ListID", PrimaryKey = "Proxy",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ProxyRef { get; set; }
        
        [NCExcludeFromSave]
        [NCJoinedJoinField(TableName="SalesTaxCode",ForeignKey="SalesTaxCodeRef",PrimaryKey="NCSalesTaxCodeID",PrimaryName="Name",Type=JoinTypeEnum.Left,RecordType=RecordTypeEnum.SalesTaxCode,SourceProperty="ItemRef",
            PrimaryDesc="ListID")]
        public EntityRef SalesTaxCodeRef { get; set; }

        [NCColumn(Name = "ShippingEstimatorAssignRateToDoc")]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool ShippingEstimatorAssignRateToDoc { get; set; }

        /// <summary>
        /// Links the method to a carrier estimator service row, showing its ServiceName.
        /// </summary>
        [NCColumn(Name = "ShippingEstimatorServiceID")]
        [NCJoinField(TableName = "ShippingCarrierEstimatorServices", ForeignKey = "ShippingEstimatorServiceID",
                PrimaryKey = "ID", PrimaryName = "ServiceName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ShippingCarrierEstimatorServiceRef { get; set; }

        [NCColumn(Name = "ShippingEstimatorDestinationType")]
        [Display(ResourceType = typeof(PropertyNames))]
        public String ShippingEstimatorDestinationType { get; set; }

        /// <summary>
        /// Both values come from columns of the item joined through ItemRef. They are left out of
        /// layouts, saving and JSON output.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "SalesAccountRef")]
        [JsonIgnore]
        public int ItemIncomeAccountId { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "NCItemTypeID")]
        [JsonIgnore]
        public ItemTypeEnum ItemType { get; set; }

      
    }

    /// <summary>
    /// Service over the ShipMethod table keyed by NCShipMethodID.
    /// </summary>
    public class ShipMethodService : DataServiceAttributes<ShipMethod>
    {
        public ShipMethodService(SessionInfo session)
            : base(session, "ShipMethod", "NCShipMethodID", RecordTypeEnum.ShipMethod, true)
        {
        }
    }

}
