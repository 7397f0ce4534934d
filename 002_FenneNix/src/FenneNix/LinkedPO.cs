/*
 * Models a purchase order linked as a dependency, carrying vendor, cost, part identifiers,
 * location, conversion rate and a status that decides whether it can still be edited. Join
 * attributes tell the data layer which tables to join to fill the vendor, purchase order and item
 * group references. Validation attributes enforce required fields and non-negative amounts. A new
 * instance starts with a conversion rate of 1 and Processing status.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class LinkedPO : Dependency
    {
        public LinkedPO()
        { 
            // Starts at 1 instead of the decimal default of 0.
            UomConversionRate = 1;
            this.StatusType = StatusTypeEnum.Processing;
        }

        /// <summary>
        /// Reference to the Vendor against which this is created.
        /// </summary>
        [NCJoinField(TableName = "Vendor", ForeignKey = "PrefVendorRef", PrimaryKey = "NCVendorID", PrimaryName = "Name",
              Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public EntityRef VendorRef { get; set; }

        /// <summary>
        /// Required, and must lie between 0 and int.MaxValue; the UI renders it with the quantity
        /// hint.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Range(0, (double)int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [UIHint("Quantity")]
        public decimal Cost { get; set; }

        public decimal StdCost { get; set; }
        
        [Display(ResourceType = typeof(PropertyNames))]
        public string Description { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string ManufacturerPartNo { get; set; }

        public string UPC { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string VendorPartNo { get; set; }

        /// <summary>
        /// Reference to the purchase order that created this requirement. 
        /// </summary>
        [NCJoinField(TableName = "tlbPO", ForeignKey = "POID", PrimaryKey = "NCVendorID", PrimaryName = "DocNo",
              Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PurchaseOrder)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef PORef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsDropShip { get; set; }

        /// <summary>
        /// Reference to the location where this PO will be consumed by the downstream source.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef LocationRef { get; set; }

        /// <summary>
        /// Custom field values travel with the object but are left out of form layouts.
        /// </summary>
        [NCExcludeFromLayout]
        public List<CustomFieldData> CustomFields { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public decimal UomConversionRate { get; set; }

        /// <summary>
        /// Nullable, so a linked purchase order may have no expected arrival date.
        /// </summary>
        [UIHint("Date")]
        public DateTime? ETA { get; set; }

        /// <summary>
        /// Uses an inner join on tblMakeUseType, unlike the left joins used for the vendor and
        /// purchase order references.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblMakeUseType", ForeignKey = "MakeUseTypeID", PrimaryKey = "MakeUseTypeID",
        PrimaryName = "MakeUseTypeName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.ItemGroup)]
        public EntityRef ItemGroupRef { get; set; }

        public bool IsNew { get; set; }
        /// <summary>
        /// Overrides the base quantity to add validation: it is required and must be at least 0,
        /// and its range message is keyed to QuantityRequired.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [CustomRange(Minimum = 0, PropertyName = "QuantityRequired")] 
        public override decimal Quantity { get => base.Quantity; set => base.Quantity = value; }
        public StatusTypeEnum StatusType { get; set; }

        public int? StyleMatrixId { get; set; }

        #region Computed Values
        /// <summary>
        /// A new record is always editable. A saved one becomes read-only once its status compares
        /// at or above Received in the enum's underlying values, so any status valued below
        /// Received stays editable.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (IsNew) return false;
                return StatusType >= StatusTypeEnum.Received;
            }
        }
        #endregion
    }
}
