/*
 * Maps an inventory adjustment line onto the tblAdjItem columns through attributes. It reuses
 * FillLineItem's storage for id, item, quantity, unit and description, and adds a per-unit cost.
 * Once the record is loaded, Cost keeps its previous value, so CostIsDirty reports a changed cost
 * until a caller clears it. CostExt is computed from Cost and Quantity and is neither loaded nor
 * saved. AdjustmentLineItemService binds the type to tblAdjItem, keyed by AdjItemID.
 */
using System;
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class AdjustmentLineItem : FillLineItem
    {
        /// <summary>
        /// The override only passes through to the base value, so that the adjustment table's
        /// column name and the read-only marker can be attached.
        /// </summary>
        [NCColumn(Name = "AdjItemID")]
        [NCReadOnly]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        [NCColumn("AdjItemAdjID")]
        [NCExcludeFromLayout]
        public override int DocNo { get; set; }

        [NCColumn("AdjItemAdjTranID")]
        [NCExcludeFromLayout]
        public override RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// The item is resolved by an inner join from AdjItemItemID to ItemInventory, which shows
        /// FullName and uses ListID as the external id; the property is kept out of inline editing.
        /// </summary>
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "AdjItemItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", ExternalIdCol = "ListID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.exclude)]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef ItemRef
        {
            get { return base.ItemRef; }
            set { base.ItemRef = value; }
        }

        [NCColumn(Name = "AdjItemDisplayOrder")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override short LineNo { get; set; }

        /// <summary>
        /// The range spans every double, so negative quantities also pass validation.
        /// </summary>
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
        [Range(Double.MinValue, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCColumn(Name = "AdjItemQuantity")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Quantity")]
        public override decimal Quantity
        {
            get { return base.Quantity; }
            set { base.Quantity = value; }
        }

        /// <summary>
        /// Backing value for the per-unit cost stored in AdjItemCostPer.
        /// </summary>
        private decimal _cost;
        [NCColumn(Name = "AdjItemCostPer")]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Cost")]
        public decimal Cost
        {
            get
            {
                return _cost;
            }
            set
            {
                // The old value is captured only once IsLoaded is true and the value actually
                // differs, so the initial load never marks the cost dirty; e.g. loaded 5, set 7
                // gives _oldCost 5, then set 9 gives _oldCost 7.
                if(this.IsLoaded && value != _cost)
                {
                    _oldCost = _cost;
                }
                _cost = value;
            }
        }

        /// <summary>
        /// Null means the cost has not changed since load or since CostIsDirty was last set to
        /// false.
        /// </summary>
        private decimal? _oldCost = null;
        /// <summary>
        /// Example: Cost 2.50 and Quantity 4 give 10.00; the empty protected setter discards any
        /// assigned value.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCReadOnly]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        public decimal CostExt { get { return this.Cost * this.Quantity; } protected set { } }

        /// <summary>
        /// Setting true does nothing; only false resets it, so the cost can become dirty only
        /// through the Cost setter.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        internal bool CostIsDirty
        {
            get
            {
                return _oldCost != null;
            }
            set
            {
                if(!value)
                {
                    _oldCost = null;
                }
            }
        }

        /// <summary>
        /// The unit comes from a second-level join, from the ItemRef row's NCUnitOfMeasureID to
        /// tblUnitOfMeasure, which is why it is read-only and not saved.
        /// </summary>
        [NCJoinedJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "NCUnitOfMeasureID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM, SourceProperty = "ItemRef")]
        [NCExcludeFromSave]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef UomRef
        {
            get
            {
                return base.UomRef;
            }
            set
            {
                base.UomRef = value;
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override string CustomFieldTable
        {
            // Names tblAdjItem as the table that holds this line's custom fields.
            get { return "tblAdjItem"; }
        }

        /// <summary>
        /// The text is filled from the joined item's SalesDesc and is never written back.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "SalesDesc")]
        [NCExcludeFromSave]
        [UIHint("TextArea")]
        public override string Description 
        {
            get { return base.Description; }
            set { base.Description = value; }
        }
    }

    public class AdjustmentLineItemService : DataServiceAttributes<AdjustmentLineItem>
    {
        /// <summary>
        /// Binds the generic data service to tblAdjItem, its AdjItemID key and the
        /// AdjustmentLineItem record type.
        /// </summary>
        public AdjustmentLineItemService(SessionInfo session) : 
            base(session, "tblAdjItem", "AdjItemID", RecordTypeEnum.AdjustmentLineItem)
        { }
    }
}
