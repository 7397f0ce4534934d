/*
 * Models one sales-order or quote line mapped to SOI-prefixed columns. Most overrides simply pass
 * through to the base property and exist to attach column, validation and display attributes.
 * PriceExt, MarginPercent, MarkupPercent and DiscountPercent are computed from Price, Quantity,
 * StdCost and StdPrice, and each of their setters rewrites Price. The three percentage setters act
 * only while IsLoaded is true. DocNo, TranType, CustomerRef and CustomerPO carry display orders 1
 * to 4 and import overrides. The display hint names CustomerRef and CustomerPO as alternate
 * import-required properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(ByPassNameUniquenessCheck = true, RequiresIdForUpdate = true, ValueProperty = "Id", TextProperty = "LineNo", 
                   IsLineItem = true, AlternateRecordTypesToCheckForRequired = new RecordTypeEnum[]{RecordTypeEnum.SalesOrder, RecordTypeEnum.Quote},
                   AlternateImportRequiredProperties = new string[]{"CustomerRef", "CustomerPO"})]
    public class SalesOrderLineItem : OrderLineItem
    {
        // Backing field for Price; the derived setters below all write through the Price property,
        // not to this field directly.
        private decimal _price;

        public SalesOrderLineItem()
        {
            // Starts with an empty tax-code reference, so SalesTaxCodeRef is not null on a newly
            // constructed line.
            SalesTaxCodeRef = new LineItemSaleTaxCodeRef();
        }

        [NCColumn("SOICntr")]
        [NCReadOnly]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        [NCExcludeFromLayout]

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
                  ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [NCColumn("SOISOID")]
        [NCImportIncludeOverride]
        [NCDisplayOrder(Order = 1)]
        public override int DocNo
        {
            get { return base.DocNo; }
            set { base.DocNo = value; }
        }

        [NCExcludeFromLayout]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
                  ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [NCColumn("SOISOTranTypeID")]
        [NCImportIncludeOverride]
        [NCDisplayOrder(Order = 2)]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override RecordTypeEnum TranType
        {
            get { return base.TranType; }
            set { base.TranType = value; }
        }

        [NCInlineEditDirective(InlineEditDirectiveEnum.exclude)]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required",
                  ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "SOIItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", 
                      Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]

        public override EntityRef ItemRef
        {
            get { return base.ItemRef; }
            set { base.ItemRef = value; }
        }
		
        [NCColumn("SOIDisplayOrder")]
        [NCReadOnly]
        [NCExcludeFromImport]
  	
        [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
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

        [NCColumn("SOIDescription")]
        [UIHint("TextArea")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override string Description { get { return base.Description; } set { base.Description = value; } }

        // The lower bound lets negative prices down to -100000000 pass validation.
        [Range(-100000000, Double.MaxValue, ErrorMessageResourceName = "Range",
               ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [UIHint("Price")]
        [NCColumn("SOIPrice")]
        public virtual decimal Price { get { return _price; } set { _price = value; } }

        [UIHint("Amount")]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCReadOnly]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [NCReportField( Include=true, Formula="{TA}.SOIQuantity *  {TA}.SOIPrice")]
        public decimal PriceExt
        {
            get
            {
                return Price * Quantity;
            }
            set
            {
                // Setting the extended amount back-solves the unit price: 50 with Quantity 4 gives
                // Price 12.5. With Quantity 0 the assignment is ignored, which avoids dividing by
                // zero.
                if(Quantity != 0)
                {
                    this.Price = value / Quantity;
                }
            }
        }

	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(TableName = "SalesTaxCode", ForeignKey="SOISalesTaxCode", PrimaryKey = "NCSalesTaxCodeID", PrimaryName = "Name", PrefixForLineItemSaleTaxCodeRef = "SOI",
                      Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SalesTaxCode)]
        public LineItemSaleTaxCodeRef SalesTaxCodeRef{ get; set; }

        [NCExcludeFromImport]
        [NCInlineEditDirective(InlineEditDirectiveEnum.exclude)]
        [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey="SOIUOMID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure",
                      Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.UOM)]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override EntityRef UomRef { get { return base.UomRef; } set { base.UomRef = value; } }

        [NCColumn("SOIConversionRate")]
        [NCReadOnly]
        [NCExcludeFromImport]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override decimal UomConversionRate { get { return base.UomConversionRate; } set { base.UomConversionRate = value; } }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCReadOnly]
        [UIHint("Quantity")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public decimal Available { get; set; }

        [NCColumn("SOIIsCleared")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override bool IsCleared { get { return base.IsCleared; } set { base.IsCleared = value; } }

        [NCColumn("SOIIsManuallyCleared")]
        [NCExcludeFromImport]
        [NCReadOnly]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override bool IsManuallyCleared { get { return base.IsManuallyCleared; } set { base.IsManuallyCleared = value; } }

        [NCColumn("SOIComment")]
        [UIHint("TextArea")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public override string LineInstructions { get { return base.LineInstructions; } set { base.LineInstructions = value; } }

        [NCColumn("SOIStdCost")]
        [UIHint("Cost")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public decimal StdCost { get; set; }

        [NCColumn("SOIAvgCost")]
        [NCExcludeFromImport]
        [UIHint("Cost")]
        [NCExcludeFromLayout]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [NCExcludeFromRole]
        [NCReportField(Include = false)]
        public decimal AvgCost { get; set; }
        
        [NCColumn("SOIStdPrice")]
        [UIHint("Price")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public decimal StdPrice { get; set; }

        [NCColumn("SOICustomerNum")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public string CustomerPartNo { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public override string CustomFieldTable { get { return "tblSalesOrderItem"; } }

        [NCExcludeFromSave]
        [NCReadOnly]
        [NCExcludeFromImport]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "Weight")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public decimal Weight { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromRole]
        [NCReadOnly]
        [NCExcludeFromImport]
        [UIHint("Image")]
        [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "ImageFile")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public string ImageFile { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCReadOnly]
        [NCExcludeFromImport]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        public decimal WeightExt { get { return ConversionsHelper.GetSaveQty(this.UomConversionRate, this.Quantity) * this.Weight; } }

        [NCColumn("SOIQuantity")]
        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [Range(0, Double.MaxValue, ErrorMessageResourceName = "Range",
               ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        [NCInlineEditDirective(InlineEditDirectiveEnum.overrideattributes)]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [NCReportField(Include = true)]
        public override decimal Quantity { get { return base.Quantity; } 
            set {
                base.Quantity = value; 
            }
        }

        [NCColumn("SOIQtyShipped")]
        [UIHint("Quantity")]
        [NCReportField(Include = true)]
        [NCExcludeFromImport]
        [NCReadOnly]
        [NCExcludeFromSave]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public override decimal QuantityFilled { get { return base.QuantityFilled; } internal set { base.QuantityFilled = value; } }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCReadOnly]
        [UIHint("Percent")]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [Range(-100000000, Int32.MaxValue, ErrorMessageResourceName = "Range",
               ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal MarginPercent 
        { 
            get {
                if (this.Price <= 0)
                    return 0;
                return Math.Round((this.Price - this.StdCost) / this.Price, 2);
            }
            set {
                // Inverts the margin formula: StdCost 75 with value 0.25 gives Price 75 / 0.75 =
                // 100. The setter does nothing when the line is not loaded or when value is 1,
                // since 1 - value would then be zero.
                if (this.IsLoaded && value != 1)
                    this.Price = this.StdCost / (1 - value);
            } 
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Percent")]
        [NCReadOnly]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [Range(-100000000, Int32.MaxValue, ErrorMessageResourceName = "Range",
               ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal MarkupPercent 
        { 
            get {
                if (this.StdCost <= 0)
                    return 0;
                return Math.Round((this.Price - this.StdCost)/this.StdCost, 2);
            }
            set {
                // Computes Price = (1 + value) * StdCost, so StdCost 80 with value 0.25 gives 100.
                // The setter does nothing unless the line is loaded, StdCost is positive and the
                // current Price is not negative.
                if (this.IsLoaded && this.StdCost > 0 && this.Price >= 0)
                    this.Price = (1 + value) * this.StdCost;
            } 
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Percent")]
        [NCReadOnly]
	    [Display(ResourceType= typeof(FenneNix.Resources.PropertyNames))]
        [Range(0, 100, ErrorMessageResourceName = "Range",
               ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public decimal DiscountPercent 
        { 
            get {
                if (this.StdPrice <= 0)
                    return 0;
                return Math.Round((this.StdPrice - this.Price) / this.StdPrice, 2);
            }
            set {
                // Computes Price = (1 - value) * StdPrice, so StdPrice 200 with value 0.25 gives
                // 150. It applies only when IsLoaded is true and does not check StdPrice.
                if (this.IsLoaded)
                    this.Price = (1 -  value) * this.StdPrice;
            } 
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        [JsonIgnore]
        public bool IsLoaded { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCImportIncludeOverride]
        [NCDisplayOrder(Order = 3)]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCJoinField(
            TableName = "Customer",
            ForeignKey = "SOCustomerID",
            PrimaryKey = "NCCustomerID",
            PrimaryName = "FullName",
            Type = JoinTypeEnum.Inner,
            RecordType = RecordTypeEnum.Customer)]
        public EntityRef CustomerRef { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        [NCImportIncludeOverride]
        [NCColumn(Name = "SOCustomerPO")]
        [NCDisplayOrder(Order = 4)]
        [StringLength(25, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public string CustomerPO { get; set; }
    }
}
