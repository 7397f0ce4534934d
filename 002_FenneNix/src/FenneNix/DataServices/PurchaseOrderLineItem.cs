/*
 * Describes one purchase order line item, tied to database columns through attributes. Many
 * overrides exist only to attach column names and layout, save and load flags, and they pass
 * storage through to the base class. Quantity and QuantityFilled are not read from their stored
 * values. They are totals over the per-date entries in Dates, and CostExt, QuantityIsEditable and
 * HasMultipleShipDates are also computed from Dates. Dates must therefore hold the item's date
 * entries before any of these are read.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace FenneNix
{
   public class PurchaseOrderLineItem : OrderLineItem
   {
      /// <summary>
      /// Starting Dates as an empty list lets the computed members give 0 or false on a new item
      /// instead of throwing. Assigning null to Dates later would make all of them throw.
      /// </summary>
      public PurchaseOrderLineItem()
      {
         Dates = new List<PurchaseOrderLineItemDate>();
      }

      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [NCColumn("POICntr")]
      public override int Id
      {
         get { return base.Id; }
         set { base.Id = value; }
      }

      [NCExcludeFromLayout]
      [NCColumn("POIPOID")]
      public override int DocNo
      {
         get { return base.DocNo; }
         set { base.DocNo = value; }
      }

      [NCExcludeFromLayout]
      [NCColumn("POITranID")]
      public override RecordTypeEnum TranType
      {
         get { return base.TranType; }
         set { base.TranType = value; }
      }

      [NCColumn("POICostPer")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [UIHint("Cost")]
      public virtual decimal Cost { get; set; }

      /// <summary>
      /// The report formula multiplies the stored POIQuantity and POICostPer columns. The getter
      /// instead uses the Quantity summed from Dates.
      /// </summary>
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [NCReportField(Include = true, Formula = "{TA}.POIQuantity *  {TA}.POICostPer")]
      [UIHint("Amount")]
      [NCExcludeFromSave]
      [NCExcludeFromLoad]
      public decimal CostExt
      {
         // For example, Cost 2.50 with date quantities 4 and 6 gives 2.50 × 10 = 25.00. The setter
         // discards any value, so CostExt always follows Cost and Dates.
         get { return Cost * Quantity; }
         protected set
         {
         }
      }

      [NCExcludeFromLoad]
      [NCExcludeFromSave]
      public override string CustomFieldTable
      {
         // Names the same table that PurchaseOrderLineItemService uses as its base table.
         get { return "tblPOItem"; }
      }

      [NCColumn("POIVendorPartNo")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      public string VendorPartNo { get; set; }

      /// <summary>
      /// Excluded from load and save, so this mapping never fills or stores the list.
      /// </summary>
      [NCExcludeFromLoad]
      [NCExcludeFromSave]
      [NCExcludeFromLayout]
      public virtual List<PurchaseOrderLineItemDate> Dates { get; set; }

      [NCColumn("POIQuantity")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [UIHint("Quantity")]
      [NCExcludeFromSave]
      [NCReportField(Include = true)]
      [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.overrideattributes)]
      public override decimal Quantity
      {
         // Ignores base.Quantity and adds up the date entries. Entries of 3 and 5 give 8, and an
         // empty list gives 0. The setter writes base.Quantity, but this getter never reads it
         // back.
         get
         {
            decimal foo = 0;
            foreach (PurchaseOrderLineItemDate date in Dates)
            {
               foo += date.Quantity;
            }

            return foo;
         }
         set { base.Quantity = value; }
      }

      [NCColumn("POIQtyShipped")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [UIHint("Quantity")]
      [NCExcludeFromSave]
      public override decimal QuantityFilled
      {
         // Adds up QuantityFilled from the date entries in the same way. The internal setter
         // discards what it is given.
         get
         {
            decimal foo = 0;
            foreach (PurchaseOrderLineItemDate date in Dates)
            {
               foo += date.QuantityFilled;
            }

            return foo;
         }
         internal set { }

      }

      [NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "POIUOMID", PrimaryKey = "UOMID",
          PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner,
          RecordType = RecordTypeEnum.UOM)]
      [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.exclude)]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      public override EntityRef UomRef
      {
         get { return base.UomRef; }
         set { base.UomRef = value; }
      }

      [NCJoinField(TableName = "ItemInventory", ForeignKey = "POIItemID", PrimaryKey = "NCItemInventoryID",
         PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
      [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.exclude)]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      public override EntityRef ItemRef
      {
         get { return base.ItemRef; }
         set { base.ItemRef = value; }
      }

      [NCColumn("POIConversionRate")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [NCReadOnly]
      public override decimal UomConversionRate
      {
         get { return base.UomConversionRate; }
         set { base.UomConversionRate = value; }
      }

      [NCColumn("POIComment")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [UIHint("TextArea")]
      public override string LineInstructions
      {
         get { return base.LineInstructions; }
         set { base.LineInstructions = value; }
      }

      [NCColumn("POIDescription")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      [UIHint("TextArea")]
      public override string Description
      {
         get { return base.Description; }
         set { base.Description = value; }
      }

      [NCColumn("POISeqNo")]
      [NCInlineEditDirective(Directive = InlineEditDirectiveEnum.exclude)]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      public override short LineNo
      {
         get { return base.LineNo; }
         set { base.LineNo = value; }
      }

      [NCColumn("POIIsManuallyCleared")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      public override bool IsManuallyCleared
      {
         get { return base.IsManuallyCleared; }
         set { base.IsManuallyCleared = value; }
      }

      [NCColumn("POIIsCleared")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      public override bool IsCleared
      {
         get { return base.IsCleared; }
         set { base.IsCleared = value; }
      }

      /// <summary>
      /// True only when there is exactly one date entry. Zero entries, or two or more, make it
      /// false.
      /// </summary>
      [NCExcludeFromLayout]
      [NCExcludeFromSave]
      [NCExcludeFromLoad]
      public override bool QuantityIsEditable => Dates.Count == 1;

      /// <summary>
      /// Filled from the ImageFile field of the join declared on ItemRef, and never saved.
      /// </summary>
      [NCExcludeFromSave]
      [NCJoinFieldExtension(PropertyName = "ItemRef", FieldName = "ImageFile")]
      [NCExcludeFromRole()]
      [UIHint("Image")]
      [Display(ResourceType = typeof(Resources.PropertyNames))]
      public string ImageFile { get; set; }

      /// <summary>
      /// True for two or more date entries. JsonIgnore keeps it out of JSON output.
      /// </summary>
      [NCExcludeFromSave]
      [NCExcludeFromLoad]
      [NCExcludeFromLayout]
      [JsonIgnore]
      public bool HasMultipleShipDates => Dates.Count > 1;
   }


}
