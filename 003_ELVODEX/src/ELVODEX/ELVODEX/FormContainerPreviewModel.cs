/*
 * Builds a sample line item for a form preview. The record type is mapped to its line-item class,
 * and an instance is created through that class's parameterless constructor. A switch then fills
 * the instance with fixed placeholder values for each kind it lists. Quote RFQ items also get one
 * preview custom field for each stored definition of their table. After the switch, any item class
 * that exposes CustomFields, CustomFieldTable and TranType has its custom-field list rebuilt from
 * the schema of the table behind its TranType, then filled with defaults. A record type the switch
 * does not list comes back with its constructor values plus that custom-field step.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        /// <summary>
        /// Returns the item as object, so callers handle every line-item class the same way. Both
        /// custom-field paths reach their data services through AppSession.
        /// </summary>
        public object GetGenericLineItme(RecordTypeEnum type)
        {
            // Each case below casts o to one specific class, so it relies on this mapping
            // returning that class for the record type it handles.
            Type t = DataServiceHelper.GetType(type);

            // Activator.CreateInstance needs a public parameterless constructor on t. Any property
            // not assigned below keeps the value that constructor gives it.
            object o = Activator.CreateInstance(t);
            // Each case writes fixed sample values. Where a property is assigned twice in a case,
            // the later assignment is the one the item keeps.
            switch (type)
            {
                // Sales order lines carry pricing fields (Price, PriceExt, StdPrice, margin,
                // markup and discount), which the purchase order case does not set.
                case RecordTypeEnum.tblSalesOrderDetail:
                    var sales_order = o as SalesOrderLineItem;
                    sales_order.Id = 1;
                    sales_order.LineNo = 1;
                    sales_order.Description = "Example of Description";
                    sales_order.Price = 1.00m;
                    sales_order.PriceExt = 1.00m;
                    sales_order.UomConversionRate = 1.00m;
                    sales_order.IsCleared = true;
                    sales_order.IsManuallyCleared = true;
                    sales_order.LineInstructions = "Some instruction";
                    sales_order.StdCost = 1.00m;
                    sales_order.StdPrice = 1.00m;
                    sales_order.CustomerPartNo = "12345PART#";
                    sales_order.Weight = 1.00m;
                    sales_order.ImageFile = "Image File";
                    sales_order.Quantity = 1.00m;
                    sales_order.MarginPercent = 1.00m;
                    sales_order.MarkupPercent = 1.00m;
                    sales_order.DiscountPercent = 1.00m;
                    sales_order.ItemType = ItemTypeEnum.MasterItemOptions;
                    sales_order.ItemRef = new EntityRef() { Name = "Hammer" };
                    sales_order.SalesTaxCodeRef = new LineItemSaleTaxCodeRef() { Name = "Taxes Code" };
                    sales_order.UomRef = new EntityRef() { Name = "EA" };
                    // TranType is the value the custom-field step after the switch reads to find
                    // the table whose schema applies.
                    sales_order.TranType = RecordTypeEnum.tblSalesOrderDetail;
                    break;
                case RecordTypeEnum.tblPurchaseOrderDetail:
                    var purchase_order = o as PurchaseOrderLineItem;
                    purchase_order.Id = 1;
                    purchase_order.LineNo = 1;
                    purchase_order.Description = "Example of Description";
                    purchase_order.UomConversionRate = 1.00m;
                    purchase_order.IsCleared = true;
                    purchase_order.IsManuallyCleared = true;
                    purchase_order.LineInstructions = "Some instruction";
                    purchase_order.ImageFile = "Image File";
                    purchase_order.Quantity = 1.00m;
                    purchase_order.ItemType = ItemTypeEnum.MasterItemOptions;
                    purchase_order.ItemRef = new EntityRef() { Name = "Hammer" };
                    purchase_order.UomRef = new EntityRef() { Name = "EA" };
                    purchase_order.TranType = RecordTypeEnum.tblPurchaseOrderDetail;
                    break;
                // Receiver lines get a LinkedInfo block, so the preview can show linked-document
                // figures such as document number, quantities ordered and filled, and promise
                // date.
                case RecordTypeEnum.ReceiverLineItem:
                    var receiver = o as ReceiverLineItem;
                    receiver.Id = 1;
                    receiver.LineNo = 1;
                    receiver.Description = "Example of Description";
                    receiver.UomConversionRate = 1.00m;
                    receiver.LineInstructions = "Some instruction";
                    receiver.ClassRef = new EntityRef() { Name = "The class", Description = "The class" };
                    receiver.ImageFile = "Image File";
                    receiver.Quantity = 1.00m;
                    // PromiseDate is computed from DateTime.Now on each call, so the preview
                    // always shows a date one day after the server's local time.
                    receiver.LinkedInfo = new LinkedLineItemInfo() { DocNo = 1, IsCleared = true, IsManuallyCleared = true, LineNo = 1, PromiseDate = DateTime.Now.AddDays(1), QuantityFilled = 1.00m, QuantityOrdered = 1.00m, ShipToId = 1, TranType = RecordTypeEnum.ReceiverLineItem };
                    receiver.ItemType = ItemTypeEnum.MasterItemOptions;
                    receiver.ItemRef = new EntityRef() { Name = "Hammer" };
                    receiver.UomRef = new EntityRef() { Name = "EA" };
                    receiver.ImageFile = "This is an image";
                    receiver.VendorPartNo = "#VENDORPARTNUMBER123456";
                    receiver.StdCost = 1.00m;
                    receiver.StyleRef = new EntityRef() { Name = "Style", Description = "Style" };
                    receiver.StyleSku = "None";
                    receiver.TrackLotOrSerial = true;
                    receiver.Volume = 1.00m;
                    receiver.Weight = 1.00m;
                    receiver.TranType = RecordTypeEnum.ReceiverLineItem;
                    break;
                // Shipping lines take the receiver-style fields plus Price, SalesTaxCodeRef and
                // CustomerPartNo.
                case RecordTypeEnum.tblShipDocDetail:
                    var shipping = o as ShipDocLineItem;
                    shipping.Id = 1;
                    shipping.LineNo = 1;
                    shipping.Description = "Example of Description";
                    shipping.UomConversionRate = 1.00m;
                    shipping.LineInstructions = "Some instruction";
                    shipping.ClassRef = new EntityRef() { Name = "The class", Description = "The class" };
                    shipping.ImageFile = "Image File";
                    shipping.Quantity = 1.00m;
                    shipping.LinkedInfo = new LinkedLineItemInfo() { DocNo = 1, IsCleared = true, IsManuallyCleared = true, LineNo = 1, PromiseDate = DateTime.Now.AddDays(1), QuantityFilled = 1.00m, QuantityOrdered = 1.00m, ShipToId = 1, TranType = RecordTypeEnum.ReceiverLineItem };
                    shipping.ItemType = ItemTypeEnum.MasterItemOptions;
                    shipping.ItemRef = new EntityRef() { Name = "Hammer" };
                    shipping.UomRef = new EntityRef() { Name = "EA" };
                    shipping.ImageFile = "This is an image";
                    shipping.StdCost = 1.00m;
                    shipping.StyleRef = new EntityRef() { Name = "Style", Description = "Style" };
                    shipping.StyleSku = "None";
                    shipping.TrackLotOrSerial = true;
                    shipping.Volume = 1.00m;
                    shipping.Weight = 1.00m;
                    shipping.Price = 1.00m;
                    shipping.SalesTaxCodeRef = new LineItemSaleTaxCodeRef() { Name = "Taxes Code" };
                    shipping.CustomerPartNo = "#CUSTOMERPARTNUMBER1234";
                    shipping.TranType = RecordTypeEnum.tblShipDocDetail;
                    break;
                // Work order components add assembly fields such as QuantityPer, QuantityRequired,
                // AvgCost, ProxyRef and WOPID on top of the common line fields.
                case RecordTypeEnum.tblMDAssembly:
                    var wo_component = o as WorkOrderComponent;
                    wo_component.Id = 1;
                    wo_component.LineNo = 1;
                    wo_component.Description = "Example of Description";
                    wo_component.UomConversionRate = 1.00m;
                    wo_component.LineInstructions = "Some instruction";
                    wo_component.ClassRef = new EntityRef() { Name = "The class", Description = "The class" };
                    wo_component.ImageFile = "Image File";
                    wo_component.Quantity = 1.00m;
                    wo_component.ItemType = ItemTypeEnum.MasterItemOptions;
                    wo_component.ItemRef = new EntityRef() { Name = "Hammer" };
                    wo_component.UomRef = new EntityRef() { Name = "EA" };
                    wo_component.ImageFile = "This is an image";
                    wo_component.StdCost = 1.00m;
                    // Several properties here are set twice, and the later values stand. StdCost
                    // ends at 5, UomConversionRate at 5, Volume and Weight at 1.00, ClassRef at
                    // the Id 1 "EA" reference and UomRef at the "UOM" reference.
                    wo_component.AvgCost = 20;
                    wo_component.ClassRef = new EntityRef() { Id = 1, Name = "EA", Description = "EA" };
                    wo_component.DefaultBinId = 1;
                    wo_component.IsOneTime = true;
                    wo_component.ProxyRef = new EntityRef() { Id = 1, Description = "Proxy", Name = "Proxy" };
                    wo_component.QuantityPer = 30;
                    wo_component.QuantityRequired = 15;
                    wo_component.StdCost = 5;
                    wo_component.TrackLotOrSerial = true;
                    wo_component.TranType = RecordTypeEnum.tblMDAssembly;
                    wo_component.UomConversionRate = 5;
                    wo_component.UomRef = new EntityRef() { Id = 1, Name = "UOM", Description = "UOM" };
                    wo_component.ValueAmount = 10;
                    wo_component.Volume = 50;
                    wo_component.Weight = 60;
                    wo_component.WOPID = 1;
                    wo_component.Volume = 1.00m;
                    wo_component.Weight = 1.00m;
                    wo_component.TranType = RecordTypeEnum.tblMDAssembly;
                    break;
                // Adjustment lines add account references (asset, COGS, expense), Cost and DocNo
                // on top of the inventory fields.
                case RecordTypeEnum.tblAdjustmentItem:
                    var adjustment = o as AdjustmentLineItem;
                    adjustment.Id = 1;
                    adjustment.LineNo = 1;
                    adjustment.Description = "Example of Description";
                    adjustment.UomConversionRate = 1.00m;
                    adjustment.ImageFile = "Image File";
                    adjustment.Quantity = 1.00m;
                    adjustment.ItemType = ItemTypeEnum.MasterItemOptions;
                    adjustment.ItemRef = new EntityRef() { Name = "Hammer" };
                    adjustment.UomRef = new EntityRef() { Name = "EA" };
                    adjustment.ImageFile = "This is an image";
                    adjustment.StdCost = 1.00m;
                    // As in the work order case, the repeated assignments leave StdCost at 5,
                    // UomConversionRate at 5 and Volume and Weight at 1.00.
                    adjustment.DefaultBinId = 1;
                    adjustment.ProxyRef = new EntityRef() { Id = 1, Description = "Proxy", Name = "Proxy" };
                    adjustment.StdCost = 5;
                    adjustment.TrackLotOrSerial = true;
                    // TranType is reassigned at the end of this case, so the item leaves with
                    // tblAdjustmentItem, and that is the value the custom-field step reads.
                    adjustment.TranType = RecordTypeEnum.tblMDAssembly;
                    adjustment.UomConversionRate = 5;
                    adjustment.UomRef = new EntityRef() { Id = 1, Name = "UOM", Description = "UOM" };
                    adjustment.ValueAmount = 10;
                    adjustment.Volume = 50;
                    adjustment.Weight = 60;
                    adjustment.Volume = 1.00m;
                    adjustment.Weight = 1.00m;
                    adjustment.AssetAccountRef = new EntityRef() { Id = 1, Name = "Asset", Description = "Asset" };
                    adjustment.COGSAccountRef = new EntityRef() { Id = 1, Description = "COGS", Name = "COGS" };
                    adjustment.Cost = 10;
                    adjustment.DocNo = 1;
                    adjustment.ExpenseAccountRef = new EntityRef() { Id = 1, Name = "Expense", Description = "Expense" };
                    adjustment.TranType = RecordTypeEnum.tblAdjustmentItem;
                    break;
                case RecordTypeEnum.tblValueAdjustmentItem:
                    var valueadjustment = o as ValueAdjustmentLineItem;
                    valueadjustment.Id = 1;
                    valueadjustment.LineNo = 1;
                    valueadjustment.Description = "Example of Description";
                    valueadjustment.UomConversionRate = 1.00m;
                    valueadjustment.ImageFile = "Image File";
                    valueadjustment.Quantity = 1.00m;
                    valueadjustment.ItemType = ItemTypeEnum.MasterItemOptions;
                    valueadjustment.ItemRef = new EntityRef() { Name = "Hammer" };
                    valueadjustment.UomRef = new EntityRef() { Name = "EA" };
                    valueadjustment.ImageFile = "This is an image";
                    valueadjustment.StdCost = 1.00m;
                    valueadjustment.DefaultBinId = 1;
                    valueadjustment.ProxyRef = new EntityRef() { Id = 1, Description = "Proxy", Name = "Proxy" };
                    valueadjustment.StdCost = 5;
                    valueadjustment.TrackLotOrSerial = true;
                    // TranType is reassigned at the end of this case, so tblValueAdjustmentItem is
                    // the value that reaches the custom-field step.
                    valueadjustment.TranType = RecordTypeEnum.tblMDAssembly;
                    valueadjustment.UomConversionRate = 5;
                    valueadjustment.UomRef = new EntityRef() { Id = 1, Name = "UOM", Description = "UOM" };
                    valueadjustment.ValueAmount = 10;
                    valueadjustment.Volume = 50;
                    valueadjustment.Weight = 60;
                    valueadjustment.Volume = 1.00m;
                    valueadjustment.Weight = 1.00m;
                    valueadjustment.AssetAccountRef = new EntityRef() { Id = 1, Name = "Asset", Description = "Asset" };
                    valueadjustment.COGSAccountRef = new EntityRef() { Id = 1, Description = "COGS", Name = "COGS" };
                    valueadjustment.DocNo = 1;
                    valueadjustment.ExpenseAccountRef = new EntityRef() { Id = 1, Name = "Expense", Description = "Expense" };
                    valueadjustment.TranType = RecordTypeEnum.tblValueAdjustmentItem;
                    break;
                case RecordTypeEnum.tblTransferItem:
                    var transfer = o as TransferLineItem;
                    transfer.Id = 1;
                    transfer.LineNo = 1;
                    transfer.Description = "Example of Description";
                    transfer.UomConversionRate = 1.00m;
                    transfer.ImageFile = "Image File";
                    transfer.Quantity = 1.00m;
                    transfer.ItemType = ItemTypeEnum.MasterItemOptions;
                    transfer.ItemRef = new EntityRef() { Name = "Hammer" };
                    transfer.UomRef = new EntityRef() { Name = "EA" };
                    transfer.ImageFile = "This is an image";
                    transfer.StdCost = 1.00m;
                    transfer.DefaultBinId = 1;
                    transfer.ProxyRef = new EntityRef() { Id = 1, Description = "Proxy", Name = "Proxy" };
                    transfer.StdCost = 5;
                    transfer.TrackLotOrSerial = true;
                    // The final assignment at the end of the case leaves TranType as
                    // tblTransferItem.
                    transfer.TranType = RecordTypeEnum.tblMDAssembly;
                    transfer.UomConversionRate = 5;
                    transfer.UomRef = new EntityRef() { Id = 1, Name = "UOM", Description = "UOM" };
                    transfer.ValueAmount = 10;
                    transfer.Volume = 50;
                    transfer.Weight = 60;
                    transfer.Volume = 1.00m;
                    transfer.Weight = 1.00m;
                    transfer.AssetAccountRef = new EntityRef() { Id = 1, Name = "Asset", Description = "Asset" };
                    transfer.COGSAccountRef = new EntityRef() { Id = 1, Description = "COGS", Name = "COGS" };
                    transfer.DocNo = 1;
                    transfer.ExpenseAccountRef = new EntityRef() { Id = 1, Name = "Expense", Description = "Expense" };
                    transfer.TranType = RecordTypeEnum.tblTransferItem;
                    break;
                // This case assigns no TranType. It builds CustomFields directly from the stored
                // definitions of its table.
                case RecordTypeEnum.tblSalesOrderItemRFQ:
                    var sales_order_rfq = o as QuoteRFQItem;
                    sales_order_rfq.Id = 1;
                    sales_order_rfq.LineNo = 1;
                    sales_order_rfq.Description = "Example of Description";
                    sales_order_rfq.Price = 1.00m;
                    sales_order_rfq.UomConversionRate = 1.00m;
                    sales_order_rfq.Quantity = 1.00m;
                    sales_order_rfq.MarginPercent = 1.00m;
                    sales_order_rfq.ItemRef = new EntityRef() { Name = "Hammer" };
                    sales_order_rfq.UomRef = new EntityRef() { Name = "EA" };
                    sales_order_rfq.Cost = 10;
                    sales_order_rfq.POID = 10;
                    sales_order_rfq.RFQSOID = 1;
                    sales_order_rfq.RFQSOItemDispOrder = 1;
                    sales_order_rfq.RFQSOTranID = 1;
                    sales_order_rfq.RFQVendorID = 1;
                    sales_order_rfq.SOIIndex = 1;
                    // This reassignment leaves UomConversionRate at 10, and the next line replaces
                    // the "EA" UomRef with the Id 1 "UOM" reference.
                    sales_order_rfq.UomConversionRate = 10;
                    sales_order_rfq.UomRef = new EntityRef() { Id = 1, Name = "UOM", Description = "UOM" };

                    // The two filters keep only definitions whose TableName equals the string
                    // "tblSalesOrderItemRFQ" (produced by nameof) and whose Caption is not null. A
                    // definition with no caption gets no preview field.
                    var filters = new List<FilterField>();
                    filters.Add(new FilterField {PropertyName = "TableName", FilterValueArray = nameof(RecordTypeEnum.tblSalesOrderItemRFQ)});
                    filters.Add(new FilterField {PropertyName = "Caption", Operator = FilterOpEnum.ncNotIsNull });
                    // Sorting by Id fixes the order of the preview fields, whatever order the
                    // service returns them in.
                    List<CustomFieldDefinition> cfd = new CustomFieldDataService(AppSession).List(filters)
                        .OrderBy(f => f.Id).ToList();
                    // The list is created before the null check, so the item carries an empty,
                    // non-null list when no definitions are found.
                    sales_order_rfq.CustomFields = new List<CustomFieldData>();
                    if (cfd != null)
                    {
                        foreach (CustomFieldDefinition field in cfd)
                        {
                            // Each definition's own Id is used as the sample value. Definitions
                            // with Ids 3 and 7 and captions "Notes" and "Ref" yield "Notes(only
                            // for preview)" with 3 and "Ref(only for preview)" with 7, with no
                            // space before the parenthesis.
                            sales_order_rfq.CustomFields.Add(new CustomFieldData
                            {
                                Caption = field.Caption +"(only for preview)",
                                Name = field.Name,
                                Value = field.Id
                            });
                        }
                    }
                    break;                
                // The braces give this case its own scope for the local num.
                case RecordTypeEnum.tblFillSOLine:
                    {
                        // This is an explicit cast, so if the mapped class differs, an
                        // InvalidCastException is thrown here.
                        FulfillmentSOLineFillSOLine fillSoLineFillSoLine = (FulfillmentSOLineFillSOLine)o;
                        fillSoLineFillSoLine.Id = 1;
                        fillSoLineFillSoLine.UomConversionRate = 1;
                        fillSoLineFillSoLine.Description = "Preview";
                        fillSoLineFillSoLine.ItemRef = new EntityRef()
                        {
                            Name = "SHOES"
                        };
                        fillSoLineFillSoLine.LineNo = 1;
                        // One value feeds both quantities, so the preview shows 2.0 unfilled and
                        // 2.0 allocated.
                        decimal num = 2.0M;
                        fillSoLineFillSoLine.QuantityUnfilled = num;
                        fillSoLineFillSoLine.QuantityAllocated = num;
                        // Setting TrackLotOrSerial to true lets the preview show lot or serial
                        // tracking on the fill line, next to the "A-1" bin reference set below.
                        fillSoLineFillSoLine.TrackLotOrSerial = true;
                        fillSoLineFillSoLine.UomConversionRate = 1;
                        fillSoLineFillSoLine.UomRef = new EntityRef()
                        {
                            Name = "NC"
                        };
                        fillSoLineFillSoLine.BinRef = new EntityRef()
                        {
                            Name = "A-1"
                        };
                        break;
                    }
            }
            // The generic custom-field step runs only when the class has all three properties. The
            // check uses reflection on t because o is typed as object.
            if ((t.GetProperty("CustomFields") != null) && (t.GetProperty("CustomFieldTable") != null) && (t.GetProperty("TranType") != null))
            {
                // dynamic is needed because o is typed as object. A TranType still at the enum's
                // zero value means no table is known, so the step is skipped.
                dynamic recordType = ((dynamic)o).TranType;
                if (recordType != default(RecordTypeEnum))
                {
                    // The data service for that record type supplies TableName, the table whose
                    // custom-field schema is loaded next.
                    dynamic dataService = DataServiceHelper.GetService(recordType, this.AppSession);
                    CustomFieldDataService service = new CustomFieldDataService(this.AppSession);
                    // The schema loaded here is combined with the item's own CustomFieldTable to
                    // build a new CustomFields list. That list replaces any list set in the
                    // switch, and the same schema then drives FillCustomFieldsWithDefaultValues on
                    // it.
                    dynamic customFieldTable = service.LoadCustomFieldSchema(false, dataService.TableName);
                    ((dynamic)o).CustomFields = service.SetupCustomFields(((dynamic)o).CustomFieldTable, customFieldTable);
                    this.FillCustomFieldsWithDefaultValues(customFieldTable, ((dynamic)o).CustomFields);
                }
            }
            // The item is returned even when no case matched and the custom-field step was
            // skipped.
            return o;
        }
    }
}
