/*
 * Defines a component line that sits under a repair order line. Its attributes map the inherited
 * FillLineItem members and its own members onto the ROIC columns of tblRepairOrderItemComponent,
 * and they join the item, unit of measure and sales tax code tables. An estimated quantity and an
 * actual quantity are kept side by side, and both are priced at the same per-unit rate. The cost
 * and price extension properties are worked out in memory from those stored values and are neither
 * saved nor loaded. Two of them carry report formulas that compute the same products in SQL.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Id")]
    public class RepairOrderItemComponent : FillLineItem
    {
        public RepairOrderItemComponent() : base()
        {
            // New components start with an estimate of one unit; AddRepairOrderComponent in the
            // service overwrites this with its qty argument.
            this.EstQuantity = 1;
            // SalesTaxCodeRef is marked Required, so a new component starts with an instance
            // rather than null.
            this.SalesTaxCodeRef = new LineItemSaleTaxCodeRef();

        }

        /// <summary>
        /// The override only attaches the ROICID column and display metadata; reads and writes go
        /// straight to the base property.
        /// </summary>
        [NCColumn(Name = "ROICID")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override int Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        /// <summary>
        /// A constant name that the service passes to SetupCustomFields and ObjectCopyCustomFields;
        /// because it is fixed, it is excluded from load and save.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override string CustomFieldTable
        {
            get
            {
                return "tblRepairOrderItemComponent";
            }
        }

        /// <summary>
        /// Id of the owning repair order line; RepairOrderItemComponentService.Load uses it to
        /// fetch that line and copy its DocNo.
        /// </summary>
        [NCColumn(Name = "ROICROIID")]
        [NCExcludeFromLayout]
        public int ParentId { get; set; }

        /// <summary>
        /// Item name comes from ItemInventory.FullName through a left join on ROICItemID.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "ROICItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public override EntityRef ItemRef { get; set; }


        /// <summary>
        /// Stored as ROICDisplayOrder; AddRepairOrderComponent sets it to the passed lineNo plus
        /// one.
        /// </summary>
        [NCColumn(Name = "ROICDisplayOrder")]
        [NCExcludeFromLayout]
        public override short LineNo
        {
            get
            {
                return base.LineNo;
            }
            set
            {
                base.LineNo = value;
            }
        }

        [NCColumn(Name = "ROICDescription")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(4000, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public override string Description
        {
            get
            {
                return base.Description;
            }
            set
            {
                base.Description = value;
            }
        }

        /// <summary>
        /// Planned quantity in ROICEstQty, kept apart from the actual Quantity in ROICActQty; the
        /// range rejects negative values.
        /// </summary>
        [NCColumn(Name = "ROICEstQty")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal EstQuantity { get; set; }


        [NCColumn(Name = "ROICActQty")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public override decimal Quantity
        {
            get
            {
                return base.Quantity;
            }
            set
            {
                base.Quantity = value;
            }
        }

        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "ROICUOM", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.UOM)]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef UomRef
        {
            get;
            set;
        }

        /// <summary>
        /// Per-unit rate in ROICRate, used by both PriceExt and EstPriceExt.
        /// </summary>
        [UIHint("Amount")]
        [NCColumn(Name = "ROICRate")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal Price { get; set; }

        /// <summary>
        /// Read from the joined item's PurchaseCost through ItemRef and never written back.
        /// </summary>
        [NCJoinFieldExtension(FieldName = "PurchaseCost", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Cost")]
        public decimal StdCost { get; set; }

        [UIHint("Cost")]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal StdCostExt
        {
            get
            {
                // Cost of the actual quantity, for example StdCost 2.50 × Quantity 4 = 10.00.
                return this.StdCost * this.Quantity;
            }
        }
        [UIHint("Amount")]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReportField(Include = true, Formula = "{TA}.ROICActQty *  {TA}.ROICRate")]
        public decimal PriceExt
        {
            get
            {
                // Uses the actual Quantity; the report formula multiplies ROICActQty by ROICRate
                // to give the same figure in SQL.
                return this.Price * this.Quantity;
            }
        }

        [UIHint("Amount")]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCReportField(Include = true, Formula = "{TA}.ROICEstQty *  {TA}.ROICRate")]
        public decimal EstPriceExt
        {
            get
            {
                // Uses the estimate, so a fresh component with Price 12 and the default
                // EstQuantity of 1 gives 12.
                return this.Price * this.EstQuantity;
            }
        }

        /// <summary>
        /// Joined by a left join to SalesTaxCode on ROICSalesTaxCode.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "ROICSalesTaxCode", PrimaryKey = "NCSalesTaxCodeID", PrimaryName = "Name", PrefixForLineItemSaleTaxCodeRef = "ROIC", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesTaxCode)]
        public LineItemSaleTaxCodeRef SalesTaxCodeRef { get; set; }

        /// <summary>
        /// Overridden only to exclude ValueAmount from load and save for this entity.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal ValueAmount
        {
            get
            {
                return base.ValueAmount;
            }
            set
            {
                base.ValueAmount = value;
            }
        }
    }
}
