/*
 * Defines a shipping-document line item and the service that stores it in tblShipDocItem under the
 * key SDICntr. ShipDocLineItem extends OrderFillLineItem, binding each property to an SDI-prefixed
 * column or a joined lookup table through attributes, and links each line back to its sales-order
 * line through LinkedInfo. PriceExt and BinsErrorCode are excluded from save and load, so they
 * exist only on the object. ShipDocLineItemService inherits its load and save behaviour from
 * DataServiceAttributes and sends line deletion elsewhere, opening its own Delete only behind an
 * explicit flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class ShipDocLineItem : OrderFillLineItem
    {

        #region Constructors
        public ShipDocLineItem()
        {
            // Both reference objects are created here so a new line never holds null for them,
            // which also lets the Required check on SalesTaxCodeRef pass.
            LinkedInfo = new LinkedLineItemInfo();
            SalesTaxCodeRef = new LineItemSaleTaxCodeRef();            
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Excluded from layout but still bound to SDISDID, so the parent document number is stored
        /// on every line without being shown.
        /// </summary>
        [NCExcludeFromLayout]   
        [NCColumn("SDISDID")]
        public override int DocNo { get; set; }

        [NCExcludeFromLayout]   
        [NCColumn("SDISDTranTypeID")]
        public override RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// The override exists only to attach the SDICntr column and read-only marker; the value
        /// itself lives in the base class.
        /// </summary>
        [NCColumn(Name = "SDICntr")]
        [NCReadOnly]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        /// <summary>
        /// The line's item is resolved through an inner join on ItemInventory, keyed by
        /// SDISOILItemID and displayed by FullName.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCInlineEditDirective(InlineEditDirectiveEnum.exclude)]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "SDISOILItemID",
            PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName",
            ExternalIdCol = "ListID", Type = JoinTypeEnum.Inner,
            RecordType = RecordTypeEnum.Item)]
        public override EntityRef ItemRef
        {
            get { return base.ItemRef; }
            set { base.ItemRef = value; }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDIDisplayOrder")]
        [NCReadOnly]
        public override short LineNo { get; set; }

        /// <summary>
        /// The Range overload takes int bounds, so a price must be from 0 to 2147483647; negative
        /// prices fail validation.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Price")]
        [NCColumn(Name = "SDIPrice")]
        [Range(0, 2147483647, ErrorMessageResourceType = typeof (ValidationErrors),
            ErrorMessageResourceName = "Range")]
        public decimal Price { get; set; }

        /// <summary>
        /// Computed on every read, never stored: Price 2.50 with Quantity 4 gives 10.00, and the
        /// report formula computes the same product from SDIPrice and SDIQuantity.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Amount")]
        [NCReportField(Include = true, Formula = "{TA}.SDIPrice *  {TA}.SDIQuantity")]
        [NCExcludeFromSave]
        [NCReadOnly]
        [NCExcludeFromLoad]
        public decimal PriceExt
        {
            get
            {
                return Price * Quantity;
            }
            // The setter is empty, so anything that assigns PriceExt, such as a binder that needs
            // a setter, changes nothing.
            protected set
            {
            }
        }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDIDescription")]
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
        /// Same 0 to 2147483647 bound as Price, so a shipped quantity can't be negative.
        /// </summary>
        [UIHint("Quantity")]        
        [NCColumn(Name = "SDIQuantity")]
        [Range(0, 2147483647, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
        [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
        [Display(ResourceType = typeof(PropertyNames))]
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

        /// <summary>
        /// UOM and conversion rate are read-only here, so a line keeps the unit it was created
        /// with.
        /// </summary>
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "SDIUOMID",
            PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure",
            Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override EntityRef UomRef { get; set; }

        [NCColumn("SDIConversionRate")]
        [NCReadOnly]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal UomConversionRate { get; set; }

        /// <summary>
        /// The Left join with the SDI prefix allows a missing tax-code row when loading, while
        /// Required still demands an object, which the constructor always supplies.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "SDISalesTaxCode",
            PrimaryKey = "NCSalesTaxCodeID", PrimaryName = "Name", ExternalIdCol = "ListID",
            Type = JoinTypeEnum.Left, PrefixForLineItemSaleTaxCodeRef = "SDI")]
        [Display(ResourceType = typeof(PropertyNames))]
        public LineItemSaleTaxCodeRef SalesTaxCodeRef { get; set; }

        /// <summary>
        /// Returns the same table name that the service passes to its base constructor, so custom
        /// fields are kept with the line rows.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override string CustomFieldTable
        {
            get
            {
                return "tblShipDocItem";
            }
        }

        [UIHint("Cost")]
        [NCColumn("SDIStdCost")]
        [Display(ResourceType = typeof(PropertyNames))]
        public override decimal StdCost { get; set; }

        /// <summary>
        /// Stored in SDICost but hidden from layout and role handling, so it travels with the
        /// record without being shown.
        /// </summary>
        [UIHint("Cost")]
        [NCColumn("SDICost")]
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        public decimal AvgCost { get; set; }

        [UIHint("Price")]
        [NCColumn("SDIStdPrice")]
        [Display(ResourceType = typeof(PropertyNames))]
        public decimal StdPrice { get; set; }

        [NCColumn("SDICustomerNum")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string CustomerPartNo { get; set; }

        // this is the record id of the SalesOrder.. 
        [NCReadOnly]
        [NCDocLineItemRef(TranType = "SDISOILSOTranTypeID", DocNo = "SDISOILSOID",
            PromiseDate = "SDISOILShipDate", LineNo = "SDISOILDisplayOrder", ShipToId = "SDIAddSeqNo")]
        public override LinkedLineItemInfo LinkedInfo
        {
            get { return base.LinkedInfo; }
            set { base.LinkedInfo = value; }
        }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Class", ForeignKey = "SDIClass",
        PrimaryKey = "NCClassID", PrimaryName = "FullName", ExternalIdCol = "ListID",
        Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Class)]
        public override EntityRef ClassRef
        {
            get { return base.ClassRef; }
            set { base.ClassRef = value; }
        }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCColumn(Name = "SDIComment")]
        public override string LineInstructions
        {
            get { return base.LineInstructions; }
            set { base.LineInstructions = value; }
        }

        /// <summary>
        /// Excluded from layout, save and load, so it holds an error state only on this instance
        /// and starts at the enum's default on each load.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public ErrorCodeEnum BinsErrorCode { get; set; }

        #region StyleMatrix Fields

        // This is the identity of the record.. and not the actual matrix EntityRef.
        // To simulate is as such, we add the StyleRef as readonly, and the StyleSku to be editable at the order line        
        // This is the opid/row/col of the matrix cell clicked. See IndividualMatrixCellData.cs
        [NCExcludeFromLayout]
        [NCJoinField(TableName = "tblStyleMatrix", ForeignKey = "SDIMatrixID", PrimaryKey = "StyleMatrixID",
            PrimaryName = "StyleMatrixID", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.StyleItem)]
        [NCReportField(Include = false)]
        public EntityRef StyleMatrixRef { get; set; }

        /// <summary>
        /// Excluded from save, so it is filled only by joining tblStyle through the StyleMatrixRef
        /// value.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromSave]
        [NCReadOnly]        
        //We can still synthesize this property based on the RecordInfo of the TableDefinition from the child record (StyleItem)   
        [NCJoinedJoinField(TableName = "tblStyle", ForeignKey = "StyleID", PrimaryKey = "StyleID", 
            PrimaryName = "StyleName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Style,
            SourceProperty="StyleMatrixRef")]
        public EntityRef StyleRef { get; set; }

        /// <summary>
        /// Unlike StyleRef, this is a plain bound column and can be edited on the line.
        /// </summary>
        [NCColumn("StyleSKU")]
        [Display(ResourceType = typeof(PropertyNames))]
        public string StyleSku { get; set; }

        #endregion
        #endregion
    }

    /// <summary>
    /// Provides persistence for ShipDocLineItem rows, with SDICntr as the key that matches the Id
    /// column.
    /// </summary>
    public class ShipDocLineItemService : DataServiceAttributes<ShipDocLineItem>
    {
        #region Constructors
        public ShipDocLineItemService(SessionInfo session) : base(session, "tblShipDocItem", "SDICntr",
            RecordTypeEnum.ShipDocLineItem, true)
        {
        }

        /// <summary>
        /// Every call throws, so the shared delete path can't remove a single line; callers are
        /// pointed to ShipDocBase.DeleteLine.
        /// </summary>
        public override bool Delete(int id)
        {
            throw new NotImplementedException("Use ShipDocBase.DeleteLine");
        }

        /// <summary>
        /// Used internally AdjustItemQty only
        /// </summary>
        public bool Delete(int id, bool allowDelete = false)
        {
            // Only an explicit true reaches the base delete. A call with just an id binds to the
            // override above, because C# prefers the overload that needs no default argument, so
            // Delete(5) throws.
            if (allowDelete)
            {
                return base.Delete(id);
            }

            throw new NotImplementedException("Use ShipDocBase.DeleteLine");
        }

        #endregion
    }

}
