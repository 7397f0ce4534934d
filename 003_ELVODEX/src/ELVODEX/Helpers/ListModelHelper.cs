/*
 * Builds typed NCListModel<T> list models for a RecordTypeEnum, either from the record type alone
 * or from a saved NCListJson, and holds helpers that fill or use such models. Both GetListModel
 * overloads are large switches whose cases mostly only pick the element type; one group of cases
 * also loads a vendor lookup list through VendorService. Other methods build the import-error list
 * from an ImportJob's stored validation JSON, set reminder defaults, and load the shipping-rates
 * layout from LayoutEditorModel. The rest read session state: GetDocAndLineItem takes a
 * session-held document and one of its lines, BuildFilterDisplayText turns a FilterField into
 * readable text with session resource strings, and DeleteRecord checks the role's delete rule
 * before calling the type's data service.
 */
namespace ELVODEX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using FenneNix;
    using Resources;

    /// <summary>
    /// Static methods to get an NCListModel
    /// </summary>
    public static class ListModelHelper
    {
        /// <summary>
        /// Shortcut
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static INCList GetListModel(RecordTypeEnum type)
        {
            // Each case builds a new model over the record class for that type and passes the same
            // enum value to the constructor. Several values share one element type but still hand
            // their own value on, so the model can tell them apart. A value with no case reaches
            // the default branch and throws. To support a new record type, add a case here and, if
            // it should also load from a saved layout, in the NCListJson overload below, whose
            // case list is not the same as this one.
            switch (type)
            {
                case RecordTypeEnum.TimeEntry:
                    return new NCListModel<TimeEntry>(type);
                case RecordTypeEnum.Package:
                    return new NCListModel<Package>(type);
                // PackageItem and FindPackageItem both list FenneNix.PackageItem records; the
                // class is written in full, as on several other lines, so it binds to the FenneNix
                // type by name.
                case RecordTypeEnum.PackageItem:
                case RecordTypeEnum.FindPackageItem:
                    return new NCListModel<FenneNix.PackageItem>(type);
                case RecordTypeEnum.QuoteRFQItem:
                    return new NCListModel<QuoteRFQItem>(type);
                case RecordTypeEnum.ReceiverBase:
                    return new NCListModel<ReceiverBase>(type);
                case RecordTypeEnum.Transfer:
                    return new NCListModel<Transfer>(type);
                case RecordTypeEnum.FillBin:
                    return new NCListModel<FillBin>(type);
                case RecordTypeEnum.ValueAdjustmentFillBinTarget:
                    return new NCListModel<ValueAdjustmentFillBinTarget>(type);
                case RecordTypeEnum.LotOrSerial:
                    return new NCListModel<LotOrSerial>(type);
                case RecordTypeEnum.PaymentBase:
                    return new NCListModel<PaymentBase>(type);
                case RecordTypeEnum.DocFillLotOrSerialCustom:
                    return new NCListModel<DocFillLotOrSerialCustom>(type);
                case RecordTypeEnum.DocFillLotOrSerial:
                    return new NCListModel<DocFillLotOrSerial>(type);
                case RecordTypeEnum.CustomerLedgerOrderLinkPayment:
                    return new NCListModel<CustomerLedgerOrderLinkPayment>(type);
                case RecordTypeEnum.CustomerLedgerAppliedRefundPayment:
                    return new NCListModel<CustomerLedgerAppliedRefundPayment>(type);
                // The write-off ledger entries are listed with the same element type as the refund
                // payments above, but the model receives CustomerLedgerAppliedRefundWriteOff as
                // its type.
                case RecordTypeEnum.CustomerLedgerAppliedRefundWriteOff:
                    return new NCListModel<CustomerLedgerAppliedRefundPayment>(type);
                case RecordTypeEnum.CustomerLedgerAppliedPayment:
                    return new NCListModel<CustomerLedgerAppliedPayment>(type);
                case RecordTypeEnum.CustomerLedgerOrderLinkSalesDoc:
                    return new NCListModel<CustomerLedgerOrderLinkSalesDoc>(type);
                case RecordTypeEnum.CustomerLedgerAppliedSalesDoc:
                    return new NCListModel<CustomerLedgerAppliedSalesDoc>(type);
                case RecordTypeEnum.ShippingRatesEstimatorDetail:
                    return new NCListModel<ShippingRatesEstimatorDetail>(type);
                case RecordTypeEnum.UOMSet:
                    return new NCListModel<UomSet>(type);
                case RecordTypeEnum.BOM:
                    return new NCListModel<BOM>(type);
                case RecordTypeEnum.User:
                    return new NCListModel<User>(type);
                case RecordTypeEnum.Term:
                    return new NCListModel<Term>(type);
                case RecordTypeEnum.ActivityStatus:
                    return new NCListModel<ActivityStatus>(type);
                case RecordTypeEnum.DocStatus:
                    return new NCListModel<DocStatus>(type);
                case RecordTypeEnum.Manufacturer:
                    return new NCListModel<Manufacturer>(type);
                case RecordTypeEnum.UOM: // the units of measure (002's services name them UOM)
                case RecordTypeEnum.Uom:
                    return new NCListModel<Uom>(type);
                case RecordTypeEnum.Account:
                    return new NCListModel<Account>(type);
                case RecordTypeEnum.Step:
                    return new NCListModel<Step>(type);
                case RecordTypeEnum.EmployeeOrOtherName:
                    return new NCListModel<EmployeeOrOtherName>(type);
                case RecordTypeEnum.Vendor:
                    return new NCListModel<Vendor>(type);
                case RecordTypeEnum.Discount:
                    return new NCListModel<Discount>(type);
                case RecordTypeEnum.FOB:
                    return new NCListModel<FOB>(type);
                case RecordTypeEnum.SalesTaxCode:
                    return new NCListModel<SalesTaxCode>(type);
                case RecordTypeEnum.PaymentMethod:
                    return new NCListModel<PaymentMethod>(type);
                case RecordTypeEnum.ItemVendor:
                    return new NCListModel<ItemVendor>(type);
                case RecordTypeEnum.ShipMethod:
                    return new NCListModel<ShipMethod>(type);
                case RecordTypeEnum.PackageType:
                    return new NCListModel<PackageType>(type);
                case RecordTypeEnum.ProblemCode:
                    return new NCListModel<ProblemCode>(type);
                case RecordTypeEnum.WarrantyType:
                    return new NCListModel<WarrantyType>(type);
                case RecordTypeEnum.RMAType:
                    return new NCListModel<RMAType>(type);
                case RecordTypeEnum.Attributes: // the style attributes (002's services name them Attributes)
                case RecordTypeEnum.ItemStyleAttribute:
                    return new NCListModel<StyleAttribute>(type);
                case RecordTypeEnum.SalesRep:
                    return new NCListModel<SalesRep>(type);
                case RecordTypeEnum.PriceLevel:
                    return new NCListModel<PriceLevel>(type);
                case RecordTypeEnum.VendorType:
                    return new NCListModel<VendorType>(type);
                case RecordTypeEnum.Class:
                    return new NCListModel<Class>(type);
                case RecordTypeEnum.CustomerType:
                    return new NCListModel<CustomerType>(type);
                case RecordTypeEnum.LeadStatus:
                    return new NCListModel<LeadStatus>(type);
                case RecordTypeEnum.ItemGroup:
                    return new NCListModel<ItemGroup>(type);
                case RecordTypeEnum.ItemSalesTax:
                    return new NCListModel<ItemSalesTax>(type);
                case RecordTypeEnum.PaymentGateway:
                    return new NCListModel<PaymentGateway>(type);
                case RecordTypeEnum.ProductionCenter:
                    return new NCListModel<ProductionCenter>(type);
                case RecordTypeEnum.ShippingCarrierAccount:
                    return new NCListModel<ShippingCarrierAccount>(type);
                case RecordTypeEnum.CustomFieldDefinition:
                    return new NCListModel<CustomFieldDefinition>(type);
                case RecordTypeEnum.Customer:
                    return new NCListModel<Customer>(type);
                case RecordTypeEnum.Lead:
                    return new NCListModel<Lead>(type);
                case RecordTypeEnum.CustomMessage:
                    return new NCListModel<CustomMessage>(type);
                case RecordTypeEnum.ItemBuyOrSell:
                    return new NCListModel<ItemBuyOrSell>(type);
                case RecordTypeEnum.VendorAddress:
                    return new NCListModel<VendorAddress>(type);
                case RecordTypeEnum.CustomerAddress:
                    return new NCListModel<CustomerAddress>(type);
                case RecordTypeEnum.Contact:
                    return new NCListModel<Contact>(type);
                case RecordTypeEnum.Location:
                    return new NCListModel<Location>(type);
                case RecordTypeEnum.Bin:
                    return new NCListModel<Bin>(type);
                case RecordTypeEnum.Item:
                    return new NCListModel<Item>(type);
                case RecordTypeEnum.Role:
                    return new NCListModel<Role>(type);
                case RecordTypeEnum.ItemCustomer:
                    return new NCListModel<ItemCustomer>(type);
                case RecordTypeEnum.ItemRelation:
                    return new NCListModel<ItemRelation>(type);
                case RecordTypeEnum.Currency:
                    return new NCListModel<Currency>(type);
                case RecordTypeEnum.KitSelection:
                    return new NCListModel<KitSelection>(type);
                case RecordTypeEnum.KitComponent:
                    return new NCListModel<KitComponent>(type);
                case RecordTypeEnum.BOMComponent:
                    return new NCListModel<BOMComponent>(type);
                case RecordTypeEnum.BOMStep:
                    return new NCListModel<BOMStep>(type);
                case RecordTypeEnum.CSVMapping:
                    return new NCListModel<CSVMapping>(type);
                case RecordTypeEnum.ImportJob:
                    return new NCListModel<ImportJob>(type);
                case RecordTypeEnum.Alert:
                    return new NCListModel<Alert>(type);
                case RecordTypeEnum.Quote:
                    return new NCListModel<Quote>(type);
                case RecordTypeEnum.SalesOrder:
                    return new NCListModel<SalesOrder>(type);
                // This model is built over object rather than a record class; only the enum value
                // it receives separates it from other lists.
                case RecordTypeEnum.MarketPlaceOrder:
                    return new NCListModel<object>(type);
                case RecordTypeEnum.QuoteRFQ:
                    return new NCListModel<QuoteRFQ>(type);
                // Receiving shares the purchase order element type here, but the NCListJson
                // overload has a case only for PurchaseOrder, so PurchaseOrderReceiving throws
                // there.
                case RecordTypeEnum.PurchaseOrder:
                case RecordTypeEnum.PurchaseOrderReceiving:
                    return new NCListModel<PurchaseOrder>(type);
                case RecordTypeEnum.PurchaseOrderLineItem:
                    return new NCListModel<PurchaseOrderLineItem>(type);
                case RecordTypeEnum.Attachment:
                    return new NCListModel<FenneNix.Attachment>(type);
                case RecordTypeEnum.WorkOrder:
                    return new NCListModel<WorkOrder>(type);
                case RecordTypeEnum.Disassembly:
                    return new NCListModel<Disassembly>(type);
                case RecordTypeEnum.WorkOrderStep:
                    return new NCListModel<WorkOrderStep>(type);
                case RecordTypeEnum.WorkOrderComponent:
                    return new NCListModel<WorkOrderComponent>(type);
                // Activity, NoteActivity and Reminder produce identical models over Activity and
                // differ only in the enum value passed in.
                case RecordTypeEnum.Activity:
                case RecordTypeEnum.NoteActivity:
                case RecordTypeEnum.Reminder: // the reminders (apphome/reminderList): activities due
                    return new NCListModel<Activity>(type);
                case RecordTypeEnum.ClosedActivity:
                    // Closed activities use the same element type but set HideSideMenu in the
                    // initializer; the NCListJson overload groups ClosedActivity with Activity and
                    // does not set this flag.
                    return new NCListModel<Activity>(type) { HideSideMenu = true };
                case RecordTypeEnum.ItemImage:
                    return new NCListModel<ItemImage>(type);
                case RecordTypeEnum.ShipDoc:
                    return new NCListModel<ShipDoc>(type);
                case RecordTypeEnum.ShipDocBase:
                    return new NCListModel<ShipDocBase>(type);
                case RecordTypeEnum.CustomerReturn:
                    return new NCListModel<CustomerReturn>(type);
                case RecordTypeEnum.ShipDocLineItem:
                    return new NCListModel<ShipDocLineItem>(type);
                case RecordTypeEnum.Receiver:
                    return new NCListModel<Receiver>(type);
                case RecordTypeEnum.VendorReturn:
                    return new NCListModel<VendorReturn>(type);
                case RecordTypeEnum.ReceiverLineItem:
                    return new NCListModel<ReceiverLineItem>(type);
                case RecordTypeEnum.Adjustment:
                    return new NCListModel<Adjustment>(type);
                case RecordTypeEnum.AdjustmentLineItem:
                    return new NCListModel<AdjustmentLineItem>(type);
                case RecordTypeEnum.Count:
                    return new NCListModel<FenneNix.Count>(type);
                case RecordTypeEnum.CountItem:
                    return new NCListModel<FenneNix.CountItem>(type);
                case RecordTypeEnum.Inventory:
                    return new NCListModel<Inventory>(type);
                case RecordTypeEnum.ItemSold:
                    return new NCListModel<ItemSold>(type);
                case RecordTypeEnum.OnOrderDetail:
                    return new NCListModel<OnOrderDetail>(type);
                case RecordTypeEnum.UserGroup:
                    return new NCListModel<UserGroup>(type);
                case RecordTypeEnum.PriceLevelDetailItemPrice:
                    return new NCListModel<PriceLevelDetailItemPrice>(type);
                case RecordTypeEnum.PriceLevelDetailItemPercent:
                    return new NCListModel<PriceLevelDetailItemPercent>(type);
                case RecordTypeEnum.PriceLevelDetailVolume:
                    return new NCListModel<PriceLevelDetailVolume>(type);
                case RecordTypeEnum.PriceLevelDetailItemGroup:
                    return new NCListModel<PriceLevelDetailItemGroup>(type);
                case RecordTypeEnum.PriceLevelDetailPriceLevel:
                    return new NCListModel<PriceLevelDetailPriceLevel>(type);
                case RecordTypeEnum.PriceLevelDetail:
                    return new NCListModel<PriceLevelDetail>(type);
                case RecordTypeEnum.SalesOrderLineItem:
                    return new NCListModel<SalesOrderLineItem>(type);
                case RecordTypeEnum.SalesOrderLineItemShipTo:
                    return new NCListModel<SalesOrderLineItemShipTo>(type);
                case RecordTypeEnum.SalesOrderLineItemShipDate:
                    return new NCListModel<SalesOrderLineItemDate>(type);
                case RecordTypeEnum.EmailTemplate:
                    return new NCListModel<EmailTemplate>(type);
                case RecordTypeEnum.FormTemplate:
                    return new NCListModel<FormTemplate>(type);
                case RecordTypeEnum.LabelTemplate:
                    return new NCListModel<LabelTemplate>(type);
                case RecordTypeEnum.TransferLineItem:
                    return new NCListModel<TransferLineItem>(type);
                case RecordTypeEnum.RepairOrder:
                    return new NCListModel<RepairOrder>(type);
                case RecordTypeEnum.RepairOrderLineItem:
                    return new NCListModel<RepairOrderLineItem>(type);
                case RecordTypeEnum.RepairOrderLineItemBaseList:   // a repair order's items (repairorder/ItemChildList): its lines
                    // The constructor gets RecordTypeEnum.RepairOrderLineItem, not the value that
                    // was matched, so this model reports itself as a plain repair order line list.
                    return new NCListModel<RepairOrderLineItem>(RecordTypeEnum.RepairOrderLineItem);
                case RecordTypeEnum.RepairOrderItemComponent:
                    return new NCListModel<RepairOrderItemComponent>(type);
                case RecordTypeEnum.RepairOrderItemProblemCode:
                    return new NCListModel<RepairOrderItemProblemCode>(type);
                case RecordTypeEnum.RepairOrderItemProblemCodeBaseList:   // a repair order's problem codes (repairorder/CodeChildList): its lines'
                    return new NCListModel<RepairOrderItemProblemCode>(RecordTypeEnum.RepairOrderItemProblemCode);
                case RecordTypeEnum.RepairOrderHistoryBaseList:   // a repair order's history (repairorder/HistoryChildList): the lot or serial history
                    // Both the element type and the enum value differ from the matched case:
                    // RepairOrder records under RecordTypeEnum.RepairHistory. RepairHistory has no
                    // case of its own in this switch, so calling this method with it goes to the
                    // default branch.
                    return new NCListModel<RepairOrder>(RecordTypeEnum.RepairHistory);
                case RecordTypeEnum.RepairOrderInvoice:
                    // Repair order invoices list RepairOrder records but keep RepairOrderInvoice
                    // as the model's type.
                    return new NCListModel<RepairOrder>(type);
                case RecordTypeEnum.OrderSource:
                    return new NCListModel<OrderSource>(type);
                case RecordTypeEnum.ActivityType:
                    return new NCListModel<ActivityType>(type);
                case RecordTypeEnum.ItemTransaction:
                    return new NCListModel<ItemTransaction>(type);
                case RecordTypeEnum.ReportFillAndLotOrSerial:
                    return new NCListModel<ReportFillAndLotOrSerial>(type);
                case RecordTypeEnum.RequiredDetail:
                    return new NCListModel<RequiredDetail>(type);
                case RecordTypeEnum.Dependency:
                    return new NCListModel<Dependency>(type);
                case RecordTypeEnum.ValueAdjustment:
                    return new NCListModel<ValueAdjustment>(type);
                case RecordTypeEnum.ValueAdjustmentLineItem:
                    return new NCListModel<ValueAdjustmentLineItem>(type);
                case RecordTypeEnum.SyncJob:
                    return new NCListModel<FenneNix.Synchronization.SyncJob>(type);
                case RecordTypeEnum.SyncQueue:
                    return new NCListModel<FenneNix.Synchronization.SyncQueue>(type);
                case RecordTypeEnum.BinMoveDetail:
                    return new NCListModel<BinMoveDetail>(type);
                case RecordTypeEnum.ReorderPointByLocation:
                    return new NCListModel<ReorderPointByLocation>(type);
                case RecordTypeEnum.Doc:
                    return new NCListModel<Doc>(type);
                case RecordTypeEnum.ActivityAttachment:
                    return new NCListModel<ActivityAttachment>(type);
                case RecordTypeEnum.ReorderAnalysis:
                    return new NCListModel<ReorderAnalysis>(type);
                // All four reorder-analysis result values share one element type, and each gets
                // the vendor lookup built below before the model is returned.
                case RecordTypeEnum.ReorderAnalysisResultItem:
                case RecordTypeEnum.ReorderAnalysisResultItemOrderingMode:
                case RecordTypeEnum.ReorderAnalysisDetailAssemblyComponent:
                case RecordTypeEnum.ReorderAnalysisResultItemAssembly:
                    NCListModel<ReorderAnalysisResultItem> model = new NCListModel<ReorderAnalysisResultItem>(type);

                    // Add vendor lookup
                    var vendorService = new VendorService(SessionHelper.GetSessionInfo());
                    // A single filter keeps only active vendors: IsActive equal to "1" as a yes/no
                    // field, the same "1" for true that BuildFilterDisplayText reads for ncYesNo
                    // filters.
                    List<FilterField> vendorFilters = new List<FilterField>();
                    vendorFilters.Add(new FilterField
                    {
                        FilterValueArray = "1",
                        PropertyName = "IsActive",
                        Operator = FilterOpEnum.ncEqualTo,
                        FieldType = DataTypeEnum.ncYesNo,
                    });
                    // The service call runs here, but OrderBy and Select are deferred, so sorting
                    // by name and building each SelectListItem (Value is the vendor Id as text,
                    // Text is its Name) happen when the lookup is enumerated.
                    var vendors = vendorService.List(vendorFilters).OrderBy(v => v.Name).Select(a => new System.Web.Mvc.SelectListItem
                    {
                        Value = a.Id.ToString(),
                        Text = a.Name
                    });
                    // The vendors are stored under the key "VendorRef" in the model's LookupLists,
                    // which is why this case builds the model in a local and returns it after,
                    // instead of returning from the constructor call.
                    model.LookupLists.Add("VendorRef", vendors);
                    return model;
                case RecordTypeEnum.FulfillmentBatch:
                    return new NCListModel<FulfillmentBatch>(type);
                case RecordTypeEnum.FulfillmentSOLineFillSOLine:
                    return new NCListModel<FulfillmentSOLineFillSOLine>(type);
                case RecordTypeEnum.RequiredDetailAssociation:
                    return new NCListModel<RequiredDetailAssociation>(type);
                // The exception message is the enum member's name, so for example an unhandled
                // RepairHistory throws NotImplementedException with message "RepairHistory".
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Get a NCListModel, simple form
        /// </summary>
        /// <param name="type"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static INCList GetListModel(RecordTypeEnum type, NCListJson info)
        {
            // Here the type only selects the element type; the constructor receives the
            // NCListJson, not the enum value. Coverage differs from the first overload:
            // PurchaseOrderLineItemDate, FulfillmentSalesOrder and FulfillmentSOLine exist only
            // here, while values such as LabelTemplate, CSVMapping or ShippingRatesEstimatorDetail
            // exist only there, and each missing value throws in the overload that lacks it.
            switch (type)
            {
                case RecordTypeEnum.TimeEntry:
                    return new NCListModel<TimeEntry>(info);
                case RecordTypeEnum.Package:
                    return new NCListModel<Package>(info);
                case RecordTypeEnum.PackageItem:
                case RecordTypeEnum.FindPackageItem:
                    return new NCListModel<FenneNix.PackageItem>(info);
                case RecordTypeEnum.QuoteRFQItem:
                    return new NCListModel<QuoteRFQItem>(info);
                case RecordTypeEnum.CustomerLedgerOrderLinkSalesDoc:
                    return new NCListModel<CustomerLedgerOrderLinkSalesDoc>(info);
                case RecordTypeEnum.CustomerLedgerAppliedSalesDoc:
                    return new NCListModel<CustomerLedgerAppliedSalesDoc>(info);
                case RecordTypeEnum.CustomerLedgerAppliedPayment:
                    return new NCListModel<CustomerLedgerAppliedPayment>(info);
                case RecordTypeEnum.CustomerLedgerOrderLinkPayment:
                    return new NCListModel<CustomerLedgerOrderLinkPayment>(info);
                case RecordTypeEnum.CustomerLedgerAppliedRefundPayment:
                    return new NCListModel<CustomerLedgerAppliedRefundPayment>(info);
                // As in the first overload, write-offs reuse the refund payment element type.
                case RecordTypeEnum.CustomerLedgerAppliedRefundWriteOff:
                    return new NCListModel<CustomerLedgerAppliedRefundPayment>(info);
                case RecordTypeEnum.ReceiverBase:
                    return new NCListModel<ReceiverBase>(info);
                case RecordTypeEnum.Transfer:
                    return new NCListModel<Transfer>(info);
                case RecordTypeEnum.FillBin:
                    return new NCListModel<FillBin>(info);
                case RecordTypeEnum.ValueAdjustmentFillBinTarget:
                    return new NCListModel<ValueAdjustmentFillBinTarget>(info);
                case RecordTypeEnum.DocFillLotOrSerial:
                    return new NCListModel<DocFillLotOrSerial>(info);
                case RecordTypeEnum.BOM:
                    return new NCListModel<BOM>(info);
                case RecordTypeEnum.User:
                    return new NCListModel<User>(info);
                case RecordTypeEnum.Term:
                    return new NCListModel<Term>(info);
                case RecordTypeEnum.ItemBuyOrSell:
                    return new NCListModel<ItemBuyOrSell>(info);
                case RecordTypeEnum.Manufacturer:
                    return new NCListModel<Manufacturer>(info);
                case RecordTypeEnum.UOM: // the units of measure (002's services name them UOM)
                case RecordTypeEnum.Uom:
                    return new NCListModel<Uom>(info);
                case RecordTypeEnum.Account:
                    return new NCListModel<Account>(info);
                case RecordTypeEnum.Step:
                    return new NCListModel<Step>(info);
                case RecordTypeEnum.EmployeeOrOtherName:
                    return new NCListModel<EmployeeOrOtherName>(info);
                case RecordTypeEnum.Discount:
                    return new NCListModel<Discount>(info);
                case RecordTypeEnum.Vendor:
                    return new NCListModel<Vendor>(info);
                case RecordTypeEnum.FOB:
                    return new NCListModel<FOB>(info);
                case RecordTypeEnum.SalesTaxCode:
                    return new NCListModel<SalesTaxCode>(info);
                case RecordTypeEnum.PaymentMethod:
                    return new NCListModel<PaymentMethod>(info);
                case RecordTypeEnum.ShipMethod:
                    return new NCListModel<ShipMethod>(info);
                case RecordTypeEnum.PackageType:
                    return new NCListModel<PackageType>(info);
                case RecordTypeEnum.ProblemCode:
                    return new NCListModel<ProblemCode>(info);
                case RecordTypeEnum.WarrantyType:
                    return new NCListModel<WarrantyType>(info);
                case RecordTypeEnum.RMAType:
                    return new NCListModel<RMAType>(info);
                case RecordTypeEnum.Attributes: // the style attributes (002's services name them Attributes)
                case RecordTypeEnum.ItemStyleAttribute:
                    return new NCListModel<StyleAttribute>(info);
                case RecordTypeEnum.SalesRep:
                    return new NCListModel<SalesRep>(info);
                case RecordTypeEnum.PriceLevel:
                    return new NCListModel<PriceLevel>(info);
                case RecordTypeEnum.VendorType:
                    return new NCListModel<VendorType>(info);
                case RecordTypeEnum.Class:
                    return new NCListModel<Class>(info);
                case RecordTypeEnum.CustomerType:
                    return new NCListModel<CustomerType>(info);
                case RecordTypeEnum.LeadStatus:
                    return new NCListModel<LeadStatus>(info);
                case RecordTypeEnum.ItemGroup:
                    return new NCListModel<ItemGroup>(info);
                case RecordTypeEnum.ItemSalesTax:
                    return new NCListModel<ItemSalesTax>(info);
                case RecordTypeEnum.PaymentGateway:
                    return new NCListModel<PaymentGateway>(info);
                case RecordTypeEnum.ProductionCenter:
                    return new NCListModel<ProductionCenter>(info);
                case RecordTypeEnum.ShippingCarrierAccount:
                    return new NCListModel<ShippingCarrierAccount>(info);
                case RecordTypeEnum.CustomFieldDefinition:
                    return new NCListModel<CustomFieldDefinition>(info);
                case RecordTypeEnum.Customer:
                    return new NCListModel<Customer>(info);
                case RecordTypeEnum.Lead:
                    return new NCListModel<Lead>(info);
                case RecordTypeEnum.CustomMessage:
                    return new NCListModel<CustomMessage>(info);
                case RecordTypeEnum.VendorAddress:
                    return new NCListModel<VendorAddress>(info);
                case RecordTypeEnum.CustomerAddress:
                    return new NCListModel<CustomerAddress>(info);
                case RecordTypeEnum.Contact:
                    return new NCListModel<Contact>(info);
                case RecordTypeEnum.Location:
                    return new NCListModel<Location>(info);
                case RecordTypeEnum.Bin:
                    return new NCListModel<Bin>(info);
                case RecordTypeEnum.Item:
                    return new NCListModel<Item>(info);
                case RecordTypeEnum.Role:
                    return new NCListModel<Role>(info);
                case RecordTypeEnum.ItemCustomer:
                    return new NCListModel<ItemCustomer>(info);
                case RecordTypeEnum.ItemRelation:
                    return new NCListModel<ItemRelation>(info);
                case RecordTypeEnum.KitSelection:
                    return new NCListModel<KitSelection>(info);
                case RecordTypeEnum.KitComponent:
                    return new NCListModel<KitComponent>(info);
                case RecordTypeEnum.BOMStep:
                    return new NCListModel<BOMStep>(info);
                case RecordTypeEnum.BOMComponent:
                    return new NCListModel<BOMComponent>(info);
                case RecordTypeEnum.ImportJob:
                    return new NCListModel<ImportJob>(info);
                case RecordTypeEnum.Alert:
                    return new NCListModel<Alert>(info);
                case RecordTypeEnum.SalesOrder:
                    return new NCListModel<SalesOrder>(info);
                // As above, market place orders get a model over object, here built from the
                // layout info.
                case RecordTypeEnum.MarketPlaceOrder:
                    return new NCListModel<object>(info);
                case RecordTypeEnum.Quote:
                    return new NCListModel<Quote>(info);
                case RecordTypeEnum.QuoteRFQ:
                    return new NCListModel<QuoteRFQ>(info);
                case RecordTypeEnum.PurchaseOrder:
                    return new NCListModel<PurchaseOrder>(info);
                case RecordTypeEnum.PurchaseOrderLineItem:
                    return new NCListModel<PurchaseOrderLineItem>(info);
                case RecordTypeEnum.Attachment:
                    return new NCListModel<FenneNix.Attachment>(info);
                case RecordTypeEnum.WorkOrder:
                    return new NCListModel<WorkOrder>(info);
                case RecordTypeEnum.Disassembly:
                    return new NCListModel<Disassembly>(info);
                case RecordTypeEnum.WorkOrderComponent:
                    return new NCListModel<WorkOrderComponent>(info);
                case RecordTypeEnum.WorkOrderStep:
                    return new NCListModel<WorkOrderStep>(info);
                // ClosedActivity joins Activity and NoteActivity with no HideSideMenu setting, and
                // Reminder has no case here, so it throws.
                case RecordTypeEnum.Activity:
                case RecordTypeEnum.NoteActivity:
                case RecordTypeEnum.ClosedActivity:
                    return new NCListModel<Activity>(info);
                case RecordTypeEnum.ItemVendor:
                    return new NCListModel<ItemVendor>(info);
                case RecordTypeEnum.ItemImage:
                    return new NCListModel<ItemImage>(info);
                case RecordTypeEnum.ShipDoc:
                    return new NCListModel<ShipDoc>(info);
                case RecordTypeEnum.ShipDocBase:
                    return new NCListModel<ShipDocBase>(info);
                case RecordTypeEnum.CustomerReturn:
                    return new NCListModel<CustomerReturn>(info);
                case RecordTypeEnum.ShipDocLineItem:
                    return new NCListModel<ShipDocLineItem>(info);
                case RecordTypeEnum.Receiver:
                    return new NCListModel<Receiver>(info);
                case RecordTypeEnum.ReceiverLineItem:
                    return new NCListModel<ReceiverLineItem>(info);
                case RecordTypeEnum.VendorReturn:
                    return new NCListModel<VendorReturn>(info);
                case RecordTypeEnum.Adjustment:
                    return new NCListModel<Adjustment>(info);
                case RecordTypeEnum.AdjustmentLineItem:
                    return new NCListModel<AdjustmentLineItem>(info);
                case RecordTypeEnum.Count:
                    return new NCListModel<FenneNix.Count>(info);
                case RecordTypeEnum.CountItem:
                    return new NCListModel<FenneNix.CountItem>(info);
                case RecordTypeEnum.Inventory:
                    return new NCListModel<Inventory>(info);
                case RecordTypeEnum.ItemSold:
                    return new NCListModel<ItemSold>(info);
                case RecordTypeEnum.OnOrderDetail:
                    return new NCListModel<OnOrderDetail>(info);
                case RecordTypeEnum.PriceLevelDetailItemGroup:
                    return new NCListModel<PriceLevelDetailItemGroup>(info);
                case RecordTypeEnum.PriceLevelDetailItemPercent:
                    return new NCListModel<PriceLevelDetailItemPercent>(info);
                case RecordTypeEnum.PriceLevelDetailItemPrice:
                    return new NCListModel<PriceLevelDetailItemPrice>(info);
                case RecordTypeEnum.PriceLevelDetailPriceLevel:
                    return new NCListModel<PriceLevelDetailPriceLevel>(info);
                case RecordTypeEnum.PriceLevelDetailVolume:
                    return new NCListModel<PriceLevelDetailVolume>(info);
                case RecordTypeEnum.SalesOrderLineItem:
                    return new NCListModel<SalesOrderLineItem>(info);
                case RecordTypeEnum.SalesOrderLineItemShipTo:
                    return new NCListModel<SalesOrderLineItemShipTo>(info);
                case RecordTypeEnum.SalesOrderLineItemShipDate:
                    return new NCListModel<SalesOrderLineItemDate>(info);
                case RecordTypeEnum.EmailTemplate:
                    return new NCListModel<EmailTemplate>(info);

                case RecordTypeEnum.FormTemplate:
                    return new NCListModel<FormTemplate>(info);
                case RecordTypeEnum.TransferLineItem:
                    return new NCListModel<TransferLineItem>(info);
                case RecordTypeEnum.RepairOrder:
                    return new NCListModel<RepairOrder>(info);
                case RecordTypeEnum.RepairOrderLineItem:
                    return new NCListModel<RepairOrderLineItem>(info);
                case RecordTypeEnum.RepairOrderItemComponent:
                    return new NCListModel<RepairOrderItemComponent>(info);
                case RecordTypeEnum.RepairOrderItemProblemCode:
                    return new NCListModel<RepairOrderItemProblemCode>(info);
                case RecordTypeEnum.RepairOrderInvoice:
                    return new NCListModel<RepairOrder>(info);
                // PurchaseOrderLineItemDate can only be listed through this overload; the
                // type-only overload has no case for it.
                case RecordTypeEnum.PurchaseOrderLineItemDate:
                    return new NCListModel<PurchaseOrderLineItemDate>(info);
                case RecordTypeEnum.ItemTransaction:
                    return new NCListModel<ItemTransaction>(info);
                case RecordTypeEnum.ReportFillAndLotOrSerial:
                    return new NCListModel<ReportFillAndLotOrSerial>(info);
                case RecordTypeEnum.RequiredDetail:
                    return new NCListModel<RequiredDetail>(info);
                case RecordTypeEnum.LotOrSerial:
                    return new NCListModel<FenneNix.LotOrSerial>(info);
                case RecordTypeEnum.PaymentBase:
                    return new NCListModel<PaymentBase>(info);
                case RecordTypeEnum.Dependency:
                    return new NCListModel<Dependency>(info);
                case RecordTypeEnum.ValueAdjustment:
                    return new NCListModel<ValueAdjustment>(info);
                case RecordTypeEnum.ActivityStatus:
                    return new NCListModel<ActivityStatus>(info);
                case RecordTypeEnum.DocStatus:
                    return new NCListModel<DocStatus>(info);
                case RecordTypeEnum.Currency:
                    return new NCListModel<Currency>(info);
                case RecordTypeEnum.UserGroup:
                    return new NCListModel<UserGroup>(info);
                case RecordTypeEnum.UOMSet:
                    return new NCListModel<UomSet>(info);
                case RecordTypeEnum.ActivityType:
                    return new NCListModel<ActivityType>(info);
                case RecordTypeEnum.ValueAdjustmentLineItem:
                    return new NCListModel<ValueAdjustmentLineItem>(info);
                case RecordTypeEnum.SyncJob:
                    return new NCListModel<FenneNix.Synchronization.SyncJob>(info);
                case RecordTypeEnum.SyncQueue:
                    return new NCListModel<FenneNix.Synchronization.SyncQueue>(info);
                case RecordTypeEnum.BinMoveDetail:
                    return new NCListModel<BinMoveDetail>(info);
                case RecordTypeEnum.ReorderPointByLocation:
                    return new NCListModel<ReorderPointByLocation>(info);
                case RecordTypeEnum.Doc:
                    return new NCListModel<Doc>(info);
                case RecordTypeEnum.ReorderAnalysis:
                    return new NCListModel<ReorderAnalysis>(info);
                // These reorder values share the element type as in the first overload, but no
                // vendor lookup is added here, and ReorderAnalysisResultItemOrderingMode has no
                // case, so it throws.
                case RecordTypeEnum.ReorderAnalysisResultItemAssembly:
                case RecordTypeEnum.ReorderAnalysisDetailAssemblyComponent:
                case RecordTypeEnum.ReorderAnalysisResultItem:
                    return new NCListModel<ReorderAnalysisResultItem>(info);
                case RecordTypeEnum.FulfillmentBatch:
                    return new NCListModel<FulfillmentBatch>(info);
                // FulfillmentSalesOrder and FulfillmentSOLine are handled only in this overload.
                case RecordTypeEnum.FulfillmentSalesOrder:
                    return new NCListModel<FulfillmentSalesOrder>(info);
                case RecordTypeEnum.DocFillLotOrSerialCustom:
                    return new NCListModel<DocFillLotOrSerialCustom>(info);
                case RecordTypeEnum.FulfillmentSOLine:
                    return new NCListModel<FulfillmentSOLine>(info);
                // As in the first overload, the enum member's name becomes the exception message.
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Wraps a value in double quotes and doubles any quote inside it, the quoting rule CSV
        /// uses, so commas, quotes and line breaks stay inside one field. For example, the text say
        /// "hi" becomes "say ""hi""" with the outer quotes added.
        /// </summary>
        public static string SanitizePrintValue(string val)
        {
            // The null check lets a null value skip the replace; a value without any quote is only
            // wrapped.
            if (val != null && val.Contains('"'))
            {
                // Each quote character becomes two, so a value holding two quotes gains two more
                // before wrapping.
                val = val.Replace('"'.ToString(), "\"\"");
            }
            // A char plus a string concatenates as text, so a null value yields just the two quote
            // characters, the same as an empty string.
            return '"' + val + '"';
        }

        /// <summary>
        /// Builds a print-layout list of the validation results stored on an import job, with six
        /// fixed columns sorted by record index. The model is over ValidationResult and is not
        /// produced by GetListModel; its list comes from the job's ValidationJson, not a query.
        /// </summary>
        public static INCList GetImportErrorListModel(ImportJob importJob)
        {
            // The record type is cast from -1 rather than taken from a named member, and the model
            // is configured by hand in the steps below.
            NCListModel<ValidationResult> model = new NCListModel<ValidationResult>((RecordTypeEnum)(-1));
            model.Layout = LayoutEnum.Print;
            // Custom field definitions are set to an empty list before BuildPropertyUnits runs, so
            // that call sees no custom fields for this model.
            model.CustomFieldDefinitions = new List<CustomFieldDefinition>();
            model.BuildPropertyUnits();
            // The columns are added with display orders 1 to 6 in this sequence; their property
            // names must match members of ValidationResult.
            model.Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "RecordIndex" });
            model.Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "PropertyName" });
            model.Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "Value" });
            model.Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "Message" });
            model.Columns.Add(new ListColumn { DisplayOrder = 5, PropertyName = "ErrorCode" });
            model.Columns.Add(new ListColumn { DisplayOrder = 6, PropertyName = "Severity" });
            // Results are sorted ascending by RecordIndex, so errors appear in the order of the
            // imported records.
            model.Sorts.Fields.Add(new SortField { PropertyName = "RecordIndex", Direction = SortDirEnum.Asc });
            // An empty Links list gives the rows no links.
            model.Links = new List<LinkInfo>();
            // Only a saved job (Id above zero) with non-empty validation JSON is read; a new job
            // or one without stored results yields an empty list, never null. A null importJob
            // fails here on the Id access.
            if (importJob.Id > 0 && !string.IsNullOrEmpty(importJob.ValidationJson))
            {
                // The stored JSON is deserialized into a list of ValidationResult and becomes the
                // model's rows.
                model.List = JsonHelper.ToObjectMax<List<ValidationResult>>(importJob.ValidationJson);
            }
            else
            {
                model.List = new List<ValidationResult>();
            }
            return model;
        }

        /// <summary>
        /// Returns the document held in session state and a LineItem object (one line of that document)
        /// </summary>
        /// <param name="tranType"></param>
        /// <param name="docNo"></param>
        /// <param name="lineId"></param>
        /// <returns></returns>
        public static object[] GetDocAndLineItem(int tranType, int docNo, int lineId)
        {
            // The incoming int is turned into a RecordTypeEnum, which both selects the session
            // document and chooses the branch below.
            RecordTypeEnum type = EnumHelper<RecordTypeEnum>.ParseInt(tranType);
            // The document is read from session state by its number and type and held as dynamic,
            // so each branch casts it to the class it expects and a wrong class fails at run time
            // with a cast error.
            dynamic doc = SessionHelper.GetDocFromSessionState(docNo, type);
            // Slot 0 always holds the document; slot 1 starts as null and is filled by the branch
            // for the type.
            object[] result = { doc, null };
            // Types without a case, such as PurchaseOrder, return the document with null in slot
            // 1.
            switch (type)
            {
                case RecordTypeEnum.ShipDoc:
                case RecordTypeEnum.CustomerReturn:
                case RecordTypeEnum.SalesOrder:
                case RecordTypeEnum.Quote:
                    // Sales-side types can hold either a shipping document or a sales order, so
                    // the runtime class decides: a ShipDocBase is asked for its editable line,
                    // anything else is treated as a SalesOrderBase.
                    if (doc is ShipDocBase)
                    {
                        result[1] = ((ShipDocBase)doc).GetEditableLineById(lineId);
                    }
                    else
                    {
                        // First throws InvalidOperationException when no line has this id, unlike
                        // the FirstOrDefault calls below, which return null.
                        result[1] = (SalesOrderLineItem)((SalesOrderBase)doc).LineItems.Where(i => i.Id == lineId).First();
                    }
                    break;
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.VendorReturn:
                    // Receivers and vendor returns share ReceiverBase, and the line is found
                    // through its own GetReceiverLineItemByLineId lookup.
                    ReceiverBase recvDoc = (ReceiverBase)doc;
                    ReceiverLineItem recvLine = recvDoc.GetReceiverLineItemByLineId(lineId);
                    result[1] = recvLine;
                    break;
                case RecordTypeEnum.Adjustment:
                    Adjustment adjDoc = (Adjustment)doc;
                    // FirstOrDefault returns null when no line matches, and casting null keeps it
                    // null, so slot 1 is null for an unknown id; the value adjustment and transfer
                    // branches below behave the same.
                    AdjustmentLineItem adjLine = (AdjustmentLineItem)adjDoc.LineItems.FirstOrDefault(i => i.Id == lineId);
                    result[1] = adjLine;
                    break;
                case RecordTypeEnum.ValueAdjustment:
                    ValueAdjustment valAdjDoc = (ValueAdjustment)doc;
                    ValueAdjustmentLineItem valAdjLine = (ValueAdjustmentLineItem)valAdjDoc.LineItems.FirstOrDefault(i => i.Id == lineId);
                    result[1] = valAdjLine;
                    break;
                case RecordTypeEnum.Transfer:
                    Transfer transferDoc = (Transfer)doc;
                    TransferLineItem transferLine = (TransferLineItem)transferDoc.LineItems.FirstOrDefault(i => i.Id == lineId);
                    result[1] = transferLine;
                    break;
                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.Disassembly:
                    WorkOrderBase woDoc = (WorkOrderBase)doc;
                    // For work orders and disassemblies a positive lineId names a component, and
                    // zero or a negative id means the document itself.
                    if (lineId > 0)
                    {
                        // Components of all steps are flattened into one sequence, so the id is
                        // searched across the whole order; null is returned if none matches.
                        var woComponent = woDoc.Steps.SelectMany(i => i.Components).FirstOrDefault(i => i.Id == lineId);
                        result[1] = woComponent;
                    }
                    else
                    {
                        // With no line id, slot 1 holds the same document as slot 0; for example
                        // lineId 0 gives the document in both slots.
                        result[1] = doc;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Sets a reminder list to five rows per page, six columns and newest due date first. It
        /// appends to the model's existing Columns and sort fields, so any already present stay in
        /// place before these.
        /// </summary>
        public static void SetDefaultReminderParameters(INCList model)
        {
            // Five rows per page keeps the reminder list short.
            model.Pagings.RecordsPerPage = 5;
            // Property names with a dot, such as Type.Name and RelatedToEntityRef.Name, name a
            // member of a member of each record.
            model.Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "Type.Name" });
            model.Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "Subject" });
            model.Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "Description" });
            model.Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "RelatedToEntityRef.Name" });
            model.Columns.Add(new ListColumn { DisplayOrder = 5, PropertyName = "DueDate" });
            model.Columns.Add(new ListColumn { DisplayOrder = 6, PropertyName = "Reminder" });
            // A descending sort puts the latest due date at the top of the list.
            model.Sorts.Fields.Add(new SortField { PropertyName = "DueDate", Direction = SortDirEnum.Desc });
        }

        /// <summary>
        /// Loads the stored rate layout into a shipping-rates model built elsewhere, such as by the
        /// type-only GetListModel for ShippingRatesEstimatorDetail, and adds the inline action
        /// link.
        /// </summary>
        public static void InitializeShippingRatesList(NCListModel<ShippingRatesEstimatorDetail> model)
        {
            // LayoutType is set before GetListLayout is called, because the layout is fetched with
            // model.LayoutType; reordering these lines would load the wrong layout.
            model.LayoutType = LayoutTypeEnum.Rate;
            LayoutEditorModel editModel = new LayoutEditorModel();
            // The stored layout is looked up by record type, the Rate layout type and the model's
            // parent type.
            NCListJson jsonInfo = editModel.GetListLayout(RecordTypeEnum.ShippingRatesEstimatorDetail, model.LayoutType, model.ParentType);
            // Columns, sorts and paging are replaced wholesale by the stored layout, dropping
            // anything set on the model before.
            model.Columns = jsonInfo.Columns;
            model.Sorts = jsonInfo.Sorts;
            model.Pagings = jsonInfo.Pagings;
            // Custom field definitions and links are reset to empty lists before the single inline
            // link is added.
            model.CustomFieldDefinitions = new List<CustomFieldDefinition>();
            model.Links = new List<LinkInfo>();
            // The one link is loaded inline and placed inline, tied to the property name
            // "check-for-action".
            model.Links.Add(new LinkInfo { Type = LinkInfoTypeEnum.InlineLoaded, Placement = LinkInfoPlacementEnum.Inline, PropertyName = "check-for-action" });
            // BuildPropertyUnits runs last, after the columns and custom field definitions are in
            // place.
            model.BuildPropertyUnits();
        }

        /// <summary>
        /// Build a text string that relates to the list filter defined
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static string BuildFilterDisplayText(FilterField filter, PropertyUnit unit)
        {
            string result = string.Empty;
            string filterValue = string.Empty;
            // Date handling is used for every ncDate filter, and for ncDatetime unless the
            // operator is ncIsNull or ncNotIsNull; those null tests on a datetime go to the
            // general branch below.
            if (filter.FieldType == DataTypeEnum.ncDate ||
                 (filter.FieldType == DataTypeEnum.ncDatetime && filter.Operator != FilterOpEnum.ncIsNull && filter.Operator != FilterOpEnum.ncNotIsNull))
            {
                // A custom date macro carries explicit dates in FilterValueArray; any other macro
                // is shown by its own name.
                if (filter.DateMacro == DateMacroEnum.custom)
                {
                    // The value is split on commas: "a" gives one element, "a," gives a and an
                    // empty second, ",b" gives an empty first and b, and "a,b" gives both. Only
                    // the first two elements are read, and an element that does not parse as a
                    // date makes Convert.ToDateTime throw.
                    string[] dateArray = filter.FilterValueArray.Split(',');
                    // One date is shown as a greater-than-or-equal filter starting at that date.
                    if (dateArray.Length == 1)
                    {
                        // The resource key is the enum name prefixed by the type name, here
                        // "FilterOpEnum_ncGreaterThanOrEqualTo".
                        filterValue = "FilterOpEnum_" + FilterOpEnum.ncGreaterThanOrEqualTo.ToString();
                        // Placeholders are placed as caption, the IsWord label, the operator text,
                        // the literal "to", then the short date.
                        result = string.Format("{0} {3} {1} to {2}", unit.Caption, SessionHelper.GetDynamicResource("EnumStrings", filterValue, FilterOpEnum.ncGreaterThanOrEqualTo.ToString()), Convert.ToDateTime(dateArray[0]).Date.ToShortDateString(), MiscLabels.IsWord);
                    }
                    else
                    {
                        // An empty first part such as ",b" means only an upper bound, shown as
                        // less-than-or-equal with the second date.
                        if (dateArray[0].Length == 0)
                        {
                            // Concatenating the enum calls its ToString, so this key has the same
                            // form as the explicit ToString above.
                            filterValue = "FilterOpEnum_" + FilterOpEnum.ncLessThanOrEqualTo;
                            result = string.Format("{0} {3} {1} to {2}", unit.Caption, SessionHelper.GetDynamicResource("EnumStrings", filterValue, FilterOpEnum.ncLessThanOrEqualTo.ToString()), Convert.ToDateTime(dateArray[1]).Date.ToShortDateString(), MiscLabels.IsWord);
                        }
                        else if (dateArray[1].Length == 0)
                        {
                            // An empty second part such as "a," means only a lower bound, shown
                            // like the single-date case with the first date.
                            filterValue = "FilterOpEnum_" + FilterOpEnum.ncGreaterThanOrEqualTo;
                            result = string.Format("{0} {3} {1} to {2}", unit.Caption, SessionHelper.GetDynamicResource("EnumStrings", filterValue, FilterOpEnum.ncGreaterThanOrEqualTo.ToString()), Convert.ToDateTime(dateArray[0]).Date.ToShortDateString(), MiscLabels.IsWord);
                        }
                        else
                        {
                            // With both dates present the text reads caption, IsWord, the between
                            // text, the first date, the And label and the second date, all as
                            // short dates.
                            filterValue = "FilterOpEnum_" + FilterOpEnum.ncBetween;
                            result = string.Format("{0} {5} {1} {2} {3} {4}", unit.Caption, SessionHelper.GetDynamicResource("EnumStrings", filterValue, FilterOpEnum.ncBetween.ToString()), Convert.ToDateTime(dateArray[0]).Date.ToShortDateString(), MiscLabels.And, Convert.ToDateTime(dateArray[1]).Date.ToShortDateString(), MiscLabels.IsWord);
                        }
                    }
                }
                else
                {
                    // A named macro is looked up under "DateMacroEnum_" plus its name and shown in
                    // lower case after the caption and IsWord label.
                    filterValue = "DateMacroEnum_" + filter.DateMacro.ToString();
                    result = string.Format("{0} {2} {1}", unit.Caption,
                        SessionHelper.GetDynamicResource("EnumStrings", filterValue, filter.DateMacro.ToString()).ToLower(), MiscLabels.IsWord);
                }
            }
            else
            {
                // In the general branch the resource key always comes from the filter's own
                // operator, for example "FilterOpEnum_ncNotIsNull".
                filterValue = "FilterOpEnum_" + filter.Operator.ToString();
                // Null tests show no value: just the caption, IsWord label and the operator's
                // text.
                if (filter.Operator == FilterOpEnum.ncIsNull || filter.Operator == FilterOpEnum.ncNotIsNull)
                {
                    result = string.Format("{0} {2} {1}", unit.Caption,
                        SessionHelper.GetDynamicResource("EnumStrings", filterValue, FilterOpEnum.ncGreaterThanOrEqualTo.ToString()), MiscLabels.IsWord);
                }
                else if (filter.FieldType == DataTypeEnum.ncYesNo)
                {
                    // For yes/no fields only "1" shows the true text; any other value, including
                    // "0" or an empty string, shows the false text, joined with the EqualsWord
                    // label.
                    result = string.Format("{0} {2} {1}", unit.Caption, filter.FilterValueArray == "1" ? EnumStrings.bool_true.ToLower() : EnumStrings.bool_false.ToLower(), MiscLabels.EqualsWord);
                }
                else if (filter.Operator == FilterOpEnum.ncLike && filter.Operator == FilterOpEnum.ncNotLike)
                {
                    result = string.Format("{0} {3} {1} {2}", unit.Caption,
                        SessionHelper.GetDynamicResource("EnumStrings", filterValue, filter.Operator.ToString()), MiscLabels.Selection.ToLower(), MiscLabels.IsWord);
                }
                else
                {
                    // Percent signs are removed from the value before display, so "%abc%" appears
                    // as abc.
                    string filterStr = filter.FilterValueArray.Replace("%", "");
                    // For enum-backed properties each comma-separated part is turned into the enum
                    // member it names before the parts are joined back.
                    if (unit.IsEnum)
                    {
                        string[] s = filterStr.Split(',');
                        List<string> results = new List<string>();
                        for (int i = 0; i < s.Length; i++)
                        {
                            // The enum type is found by an assembly-qualified name in the FenneNix
                            // assembly built from unit.ParentDataType; if no type is found,
                            // Enum.Parse throws.
                            Type listVal = Type.GetType("FenneNix." + unit.ParentDataType + ",FenneNix");
                            // Enum.Parse accepts a member name or a number, and Convert.ToString
                            // gives the member's name, so a part "2" shows as the name of the
                            // member with value 2 when one is defined.
                            results.Add(Convert.ToString(Enum.Parse(listVal, s[i])));
                        }
                        // The converted names are rejoined with commas and no spaces, replacing
                        // the raw value.
                        filterStr = String.Join(",", results.ToArray());
                    }
                    // The text reads caption, IsWord label, the operator text and the cleaned
                    // value.
                    result = string.Format("{0} {3} {1} {2}", unit.Caption,
                        SessionHelper.GetDynamicResource("EnumStrings", filterValue, FilterOpEnum.ncGreaterThanOrEqualTo.ToString()), filterStr, MiscLabels.IsWord);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes a record by it's ID.  All service names simply Delete().
        /// </summary>
        /// <param name="rType"></param>
        /// <param name="session"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool DeleteRecord(RecordTypeEnum rType, SessionInfo session, int id)
        {
            // The role check runs before any service is resolved; a non-empty message means the
            // role may not delete this record type.
            string msg = SessionHelper.GetCheckRoleDeleteMsg(session.RoleId, rType, session);
            // A non-empty message is thrown as a plain Exception carrying that text, so nothing is
            // deleted.
            if (msg.Length > 0)
            {
                throw new Exception(msg);
            }
            // The data service is resolved per record type and held as dynamic, so Delete is bound
            // at run time and a service without a matching Delete fails only when called.
            dynamic service = DataServiceHelper.GetService(rType, session);
            service.Delete(id);
            // The method returns true once Delete returns; failures arrive as exceptions, never as
            // a false result.
            return true;
        }
    }
}
