/*
 * Turns a record-type enum value into a newly built data-service object bound to the caller's
 * session, and converts raw integers into several of the program's enum types. GetService is one
 * large switch in which each case builds a new service on every call, so nothing is cached or
 * shared between callers except the session that is passed in. Many record types share one service
 * class, four return null, and any value without a case ends in NotImplementedException. The
 * integer converters never check their input, so an integer that names no member still becomes an
 * enum value, and GetService then has no case for it. GetRecordTypesForComplexObject expands one
 * composite record type into the ordered list of types to handle for an import layout.
 */
using System;
using FenneNix.Services;

namespace FenneNix
{
    public partial class DataServiceHelper
    {
        /// <summary>
        /// Returns a new service for the given record type. The return type is dynamic, so callers
        /// invoke members without a shared compile-time interface, and a member a particular
        /// service lacks fails only at run time. The session is passed unchanged to every
        /// constructor and is never read here. Callers must handle three outcomes: an instance,
        /// null for the four types listed first, or NotImplementedException for any value without a
        /// case.
        /// </summary>
        public static dynamic GetService(RecordTypeEnum type, SessionInfo session)
        {
            // Every case returns, so control leaves the switch only for values with no case. There
            // is no default label, so a new enum member added without a case here throws at the
            // end of the method.
            switch (type)
            {
                // These four types resolve to no service. The caller receives null rather than an
                // exception, so code that calls a member on the result must check for null first.
                case RecordTypeEnum.SyncJobError:
                case RecordTypeEnum.EcomIntError:
                case RecordTypeEnum.ValidationResult:
                case RecordTypeEnum.ShippingRatesEstimatorDetail:
                    return null;

                // TimeZone is the only case that sets IsMaster. The object initializer sets it to
                // false right after the constructor runs, so the constructor's own value is
                // overwritten.
                case RecordTypeEnum.TimeZone:
                    return new TimeZoneService(session) { IsMaster = false };
                case RecordTypeEnum.Package:
                    return new PackageService(session);
                // Stacked labels share one service class. The constructor receives only the
                // session, so the returned object cannot tell whether PackageItem or UnpackageItem
                // was requested, and any change to PackageItemService affects both.
                case RecordTypeEnum.PackageItem:
                case RecordTypeEnum.UnpackageItem:
                    return new PackageItemService(session);
                case RecordTypeEnum.QuoteRFQItem:
                    return new QuoteRFQItemService(session);
                case RecordTypeEnum.Transfer:
                    return new TransferService(session);
                case RecordTypeEnum.UOMSet:
                    return new UomSetService(session);
                case RecordTypeEnum.UOMSetDetail:
                    return new UomSetDetailService(session);
                case RecordTypeEnum.ItemHasQuantity:
                    return new ItemHasQuantityService(session);
                case RecordTypeEnum.User:
                    return new UserService(session);
                case RecordTypeEnum.SalesOrder:
                    return new SalesOrderService(session);
                case RecordTypeEnum.Quote:
                    return new QuoteService(session);
                case RecordTypeEnum.QuoteRFQ:
                    return new QuoteRFQService(session);
                case RecordTypeEnum.Term:
                    return new TermService(session);
                case RecordTypeEnum.ActivityStatus:
                    return new ActivityStatusService(session);
                case RecordTypeEnum.PurchaseOrder:
                    return new PurchaseOrderService(session);
                case RecordTypeEnum.Manufacturer:
                    return new ManufacturerService(session);
                case RecordTypeEnum.UOM:
                    return new UomService(session);
                case RecordTypeEnum.Account:
                    return new AccountService(session);
                case RecordTypeEnum.Step:
                    return new StepService(session);
                case RecordTypeEnum.EmployeeOrOtherName:
                    return new EmployeeOrOtherNameService(session);
                case RecordTypeEnum.Discount:
                    return new DiscountService(session);
                case RecordTypeEnum.Vendor:
                    return new VendorService(session);
                case RecordTypeEnum.FOB:
                    return new FOBService(session);
                // Some record types map to a service whose name differs from the type's, such as
                // SalesTaxCode to SalesTaxCalcService, and Attributes to StyleAttributeService
                // further down. A search by record-type name will miss these mappings.
                case RecordTypeEnum.SalesTaxCode:
                    return new SalesTaxCalcService(session);
                case RecordTypeEnum.Currency:
                    return new CurrencyService(session);
                case RecordTypeEnum.PaymentMethod:
                    return new PaymentMethodService(session);
                case RecordTypeEnum.ShipMethod:
                    return new ShipMethodService(session);
                case RecordTypeEnum.PackageType:
                    return new PackageTypeService(session);
                case RecordTypeEnum.ProblemCode:
                    return new ProblemCodeService(session);
                case RecordTypeEnum.WarrantyType:
                    return new WarrantyTypeService(session);
                case RecordTypeEnum.RMAType:
                    return new RMATypeService(session);
                case RecordTypeEnum.CustomerOrVendor:
                    return new CustomerOrVendorService(session);
                case RecordTypeEnum.SalesRep:
                    return new SalesRepService(session);
                case RecordTypeEnum.PriceLevel:
                    return new PriceLevelService(session);
                case RecordTypeEnum.VendorType:
                    return new VendorTypeService(session);
                case RecordTypeEnum.Attributes:
                    return new StyleAttributeService(session);
                case RecordTypeEnum.Class:
                    return new ClassService(session);
                case RecordTypeEnum.CustomerType:
                    return new CustomerTypeService(session);
                case RecordTypeEnum.LeadStatus:
                    return new LeadStatusService(session);
                case RecordTypeEnum.ItemGroup:
                    return new ItemGroupService(session);
                case RecordTypeEnum.ItemSalesTax:
                    return new ItemSalesTaxService(session);
                case RecordTypeEnum.PaymentGateway:
                    return new PaymentGatewayService(session);
                case RecordTypeEnum.ShippingCarrierAccount:
                    return new ShippingCarrierAccountService(session);
                case RecordTypeEnum.ProductionCenter:
                    return new ProductionCenterService(session);
                case RecordTypeEnum.CustomField:
                    return new CustomFieldDataService(session);
                case RecordTypeEnum.Lead:
                    return new LeadService(session);
                case RecordTypeEnum.Customer:
                    return new CustomerService(session);
                case RecordTypeEnum.CustomMessage:
                    return new CustomMessageService(session);
                // Item, LayoutItem and ItemToAdd all get an ItemService built only from the
                // session. Any behaviour that must differ between these three types cannot depend
                // on which one was passed here.
                case RecordTypeEnum.Item:
                case RecordTypeEnum.LayoutItem: // the item a kit wizard adds to a document (KitItemForSaleHelper), as AddItemToDoc
                case RecordTypeEnum.ItemToAdd:
                    return new ItemService(session);
                case RecordTypeEnum.ItemBuyOrSell:
                    return new ItemBuyOrSellService(session);
                case RecordTypeEnum.VendorAddress:
                    return new VendorAddressService(session);
                case RecordTypeEnum.CustomerAddress:
                    return new CustomerAddressService(session);
                case RecordTypeEnum.Contact:
                    return new ContactService(session);
                case RecordTypeEnum.Location:
                    return new LocationService(session);
                case RecordTypeEnum.Bin:
                    return new BinService(session);
                case RecordTypeEnum.PartItem:
                    return new PartItemService(session);
                case RecordTypeEnum.NonPartItem:
                    return new NonPartItemService(session);
                case RecordTypeEnum.ServiceItem:
                    return new ServiceItemService(session);
                case RecordTypeEnum.JobItem:
                    return new JobItemService(session);
                case RecordTypeEnum.AssemblyItem:
                    return new AssemblyItemService(session);
                case RecordTypeEnum.KitItem:
                    return new KitItemService(session);
                case RecordTypeEnum.OtherChargeItem:
                    return new OtherChargeItemService(session);
                case RecordTypeEnum.ItemVendor:
                    return new ItemVendorService(session);
                case RecordTypeEnum.ItemCustomer:
                    return new ItemCustomerService(session);
                case RecordTypeEnum.ItemRelation:
                    return new ItemRelationService(session);
                case RecordTypeEnum.BOM:
                    return new BOMService(session);
                case RecordTypeEnum.BOMComponent:
                    return new BOMComponentService(session);
                case RecordTypeEnum.BOMStep:
                    return new BOMStepService(session);
                case RecordTypeEnum.ImportJob:
                    return new ImportJobService(session);
                case RecordTypeEnum.CSVMapping:
                    return new CSVMappingService(session);
                case RecordTypeEnum.WorkOrder:
                    return new WorkOrderService(session);
                case RecordTypeEnum.Disassembly:
                    return new DisassemblyService(session);
                case RecordTypeEnum.ShipDoc:
                    return new ShipDocService(session);
                case RecordTypeEnum.CustomerReturn:
                    return new CustomerReturnService(session);
                case RecordTypeEnum.Receiver:
                    return new ReceiverService(session);
                case RecordTypeEnum.VendorReturn:
                    return new VendorReturnService(session);
                case RecordTypeEnum.Adjustment:
                    return new AdjustmentService(session);
                case RecordTypeEnum.Count:
                    return new CountService(session);
                case RecordTypeEnum.CountItem:
                    return new CountItemService(session);
                case RecordTypeEnum.PaymentBase:
                    return new PaymentBaseService(session);
                // Types without a dedicated service class get the generic
                // DataServiceAttributes<T>. It is configured with a table or query name, a key
                // column name, the record type repeated explicitly and a boolean flag. This case
                // reads tblSalesOrderItemLoc keyed on SOILCntr.
                case RecordTypeEnum.SalesOrderLineItemShipTo:
                    return new DataServiceAttributes<SalesOrderLineItemShipTo>(session, "tblSalesOrderItemLoc", "SOILCntr", RecordTypeEnum.SalesOrderLineItemShipTo, true);
                // tblSalesOrderShipDate keyed on SOIDCntr is also named by the
                // PurchaseOrderLineItemDate case further down, with a different model type and
                // record type. A change to this table's columns therefore affects both models.
                case RecordTypeEnum.SalesOrderLineItemShipDate:
                    return new DataServiceAttributes<SalesOrderLineItemDate>(session, "tblSalesOrderShipDate", "SOIDCntr", RecordTypeEnum.SalesOrderLineItemShipDate, true);
                case RecordTypeEnum.UserGroup:
                    return new UserGroupService(session);
                case RecordTypeEnum.PriceLevelDetailItemPrice:
                    return new PriceLevelDetailItemPriceService(session);
                case RecordTypeEnum.PriceLevelDetailItemPercent:
                    return new PriceLevelDetailItemPercentService(session);
                case RecordTypeEnum.PriceLevelDetailVolume:
                    return new PriceLevelDetailVolumeService(session);
                case RecordTypeEnum.PriceLevelDetailItemGroup:
                    return new PriceLevelDetailItemGroupService(session);
                case RecordTypeEnum.PriceLevelDetailPriceLevel:
                    return new PriceLevelDetailPriceLevelService(session);
                case RecordTypeEnum.Payment:
                    return new PaymentService(session);
                case RecordTypeEnum.Refund:
                    return new RefundService(session);
                case RecordTypeEnum.DocStatus:
                    return new DocStatusService(session);
                case RecordTypeEnum.RepairOrder:
                    return new RepairOrderService(session);
                case RecordTypeEnum.OrderSource:
                    return new OrderSourceService(session);
                case RecordTypeEnum.ActivityType:
                    return new ActivityTypeService(session);
                case RecordTypeEnum.StyleItem:
                    return new StyleItemService(session);
                case RecordTypeEnum.DocHeader:
                    return new DocHeaderService(session);
                case RecordTypeEnum.ValueAdjustment:
                    return new ValueAdjustmentService(session);
                // UOMAlternate returns the same UomSetDetailService class as UOMSetDetail, so both
                // types share that class's query and save behaviour.
                case RecordTypeEnum.UOMAlternate:
                    return new UomSetDetailService(session);
                case RecordTypeEnum.ReorderAnalysis:
                    return new ReorderAnalysisService(session);
                // Three reorder-analysis result variants share one service class, so any per-mode
                // handling cannot come from this factory.
                case RecordTypeEnum.ReorderAnalysisResultItemOrderingMode:
                case RecordTypeEnum.ReorderAnalysisResultItem:
                case RecordTypeEnum.ReorderAnalysisResultItemRecalcROPMode:
                    return new ReorderAnalysisResultItemService(session);
                case RecordTypeEnum.FulfillmentBatch:
                    return new FulfillmentBatchService(session);
                case RecordTypeEnum.FulfillmentSalesOrder:
                    return new FulfillmentSalesOrderService(session);
                case RecordTypeEnum.FulfillmentFillSOLine:
                    return new FulfillmentFillSOLineService(session);
                case RecordTypeEnum.FulfillmentSOLine:
                    return new FulfillmentSOLineService(session);
                // FulfillmentSOLineFillSOLine returns the same FulfillmentSOLineService as the
                // case above. It is written as a separate case but behaves exactly as a stacked
                // label would.
                case RecordTypeEnum.FulfillmentSOLineFillSOLine:
                    return new FulfillmentSOLineService(session);
                case RecordTypeEnum.ShipDocPaymentOrReturnRefund:
                    return new ShipDocPaymentOrReturnRefundService(session);
                case RecordTypeEnum.TimeEntry:
                    return new TimeEntryService(session);
                case RecordTypeEnum.ReceiverBase:
                    return new ReceiverBaseService(session);
                case RecordTypeEnum.TransferLineItem:
                    return new TransferLineItemService(session);
                case RecordTypeEnum.FillBin:
                case RecordTypeEnum.LineItemBin: // a line's bin in its editor (lineitem/EditBin)
                    return new FillBinService(session);
                case RecordTypeEnum.DocFillLotOrSerial:
                case RecordTypeEnum.LineItemLot: // a line's lot or serial in its editor (lineitem/EditBin), saved as FillLot (lineitem/SaveBin)
                case RecordTypeEnum.FillLot:
                    return new DocFillLotOrSerialService(session);
                case RecordTypeEnum.CustomerLedgerOrderLinkSalesDoc:
                    return new CustomerLedgerOrderLinkSalesDocService(session);
                case RecordTypeEnum.CustomerLedgerAppliedSalesDoc:
                    return new CustomerLedgerAppliedSalesDocService(session);
                // Both payment-link types get CustomerLedgerOrderLinkPaymentService with SaveMode
                // set to Batch after construction. Whatever save mode the constructor sets is
                // overwritten for both.
                case RecordTypeEnum.CustomerLedgerOrderLinkPayment:
                case RecordTypeEnum.CustomerLedgerExistingPayment:
                    return new CustomerLedgerOrderLinkPaymentService(session) { SaveMode = SaveModeEnum.Batch };
                case RecordTypeEnum.CustomerLedgerAppliedRefundPayment:
                case RecordTypeEnum.CustomerLedgerAppliedRefundPaymentMultiple:
                    return new CustomerLedgerAppliedRefundPaymentService(session);
                // The same service class is returned with different settings depending on the
                // type. CustomerLedgerAppliedPayment gets SaveMode Batch, while
                // CustomerLedgerApplied and CustomerLedgerOrderLink in the next case keep the
                // constructor's save mode. Moving a label from one of these cases to the other
                // changes the save mode that type's service runs with.
                case RecordTypeEnum.CustomerLedgerAppliedPayment:
                    return new CustomerLedgerAppliedPaymentService(session) { SaveMode = SaveModeEnum.Batch }; ;
                case RecordTypeEnum.CustomerLedgerApplied:
                case RecordTypeEnum.CustomerLedgerOrderLink:
                    return new CustomerLedgerAppliedPaymentService(session);
                case RecordTypeEnum.SavedReport:
                    return new SavedReportService(session);
                // OrderToFill is served by PurchaseOrderService, the same class as PurchaseOrder,
                // so both record types share that class's behaviour.
                case RecordTypeEnum.OrderToFill:
                    return new PurchaseOrderService(session);
                case RecordTypeEnum.PurchaseOrderLineItem:
                    return new PurchaseOrderLineItemService(session);
                case RecordTypeEnum.Doc:
                    return new DocService(session);
                case RecordTypeEnum.Role:
                    return new Services.RoleService(session);
                case RecordTypeEnum.KitComponent:
                    return new KitComponentService(session);
                case RecordTypeEnum.KitSelection:
                    return new KitSelectionService(session);
                case RecordTypeEnum.Attachment:
                    return new AttachmentService(session);
                case RecordTypeEnum.WorkOrderComponent:
                    return new WorkOrderComponentService(session);
                case RecordTypeEnum.WorkOrderStep:
                    return new WorkOrderStepService(session);
                // Activity, ActivityHistory and Reminder all receive an ActivityService built from
                // the session alone.
                case RecordTypeEnum.Activity:
                case RecordTypeEnum.ActivityHistory:
                case RecordTypeEnum.Reminder:
                    return new ActivityService(session);
                case RecordTypeEnum.Task:
                    return new TaskService(session);
                case RecordTypeEnum.Log:
                    return new LogService(session);
                case RecordTypeEnum.Event:
                    return new EventService(session);
                case RecordTypeEnum.ItemImage:
                    return new ItemImageService(session);
                case RecordTypeEnum.ShipDocLineItem:
                    return new ShipDocLineItemService(session);
                case RecordTypeEnum.ReceiverLineItem:
                    return new ReceiverLineItemService(session);
                // BinMoveDetail returns AdjustmentService, the same class as Adjustment, and not
                // AdjustmentLineItemService.
                case RecordTypeEnum.BinMoveDetail:
                    return new AdjustmentService(session);
                case RecordTypeEnum.AdjustmentLineItem:
                    return new AdjustmentLineItemService(session);
                case RecordTypeEnum.Inventory:
                    return new InventoryService(session);
                case RecordTypeEnum.InventoryStatusByItem:
                    return new InventoryStatusByItemService(session);
                case RecordTypeEnum.InventoryStatusByLocation:
                    return new InventoryStatusByLocationService(session);
                case RecordTypeEnum.LotOrSerial:
                    return new LotOrSerialService(session);
                // SalesOrderLineItem uses the generic service over tblSalesOrderItem keyed on
                // SOICntr. It is also the first of the two types GetRecordTypesForComplexObject
                // returns for a SalesOrderWithLineItem import.
                case RecordTypeEnum.SalesOrderLineItem:
                    return new DataServiceAttributes<SalesOrderLineItem>(session, "tblSalesOrderItem", "SOICntr", RecordTypeEnum.SalesOrderLineItem, true);
                // This case names the same table and key as the SalesOrderLineItemShipDate case,
                // but binds them to PurchaseOrderLineItemDate and its own record type.
                case RecordTypeEnum.PurchaseOrderLineItemDate:
                    return new DataServiceAttributes<PurchaseOrderLineItemDate>(session, "tblSalesOrderShipDate", "SOIDCntr", RecordTypeEnum.PurchaseOrderLineItemDate, true);
                // ItemSold is read through the generic service from elvodex_qryItemsSold keyed on
                // Id, with the flag set to true like the sales-order cases.
                case RecordTypeEnum.ItemSold:
                    return new DataServiceAttributes<ItemSold>(session, "elvodex_qryItemsSold", "Id", RecordTypeEnum.ItemSold, true);
                case RecordTypeEnum.OnOrderDetail:
                    return new OnOrderDetailService(session);
                case RecordTypeEnum.RequiredDetail:
                    return new RequiredDetailService(session);
                case RecordTypeEnum.RequiredDetailAssociation:
                    return new RequiredDetailAssociationService(session);
                case RecordTypeEnum.EmailTemplate:
                    return new EmailTemplateService(session);
                // The template, its edit model and its container all resolve to
                // FormTemplateService.
                case RecordTypeEnum.FormTemplate:
                case RecordTypeEnum.FormEditModel:
                case RecordTypeEnum.FormContainer:
                    return new FormTemplateService(session);
                case RecordTypeEnum.FillLotOrSerial:
                case RecordTypeEnum.TempFillBin: // a lot or serial fill checked against stock (FillLineItem.VerifyQuantity: a fill not a FillBin)
                    return new FillLotOrSerialService(session);
                case RecordTypeEnum.RepairOrderLineItem:
                    return new RepairOrderLineItemService(session);
                case RecordTypeEnum.RepairOrderItemComponent:
                case RecordTypeEnum.ROMATERIAL: // the repair order component's editor (RepairOrderItemComponentEditModel)
                    return new RepairOrderItemComponentService(session);
                case RecordTypeEnum.RepairOrderItemProblemCode:
                    return new RepairOrderItemProblemCodeService(session);
                // RepairHistory returns RepairOrderService, the same class as RepairOrder.
                case RecordTypeEnum.RepairHistory:
                    return new RepairOrderService(session);
                case RecordTypeEnum.ReportFillAndLotOrSerial:
                    return new ReportFillAndLotOrSerialService(session);
                case RecordTypeEnum.EmailSettings:
                    return new EmailSettingService(session);
                case RecordTypeEnum.ItemTransaction:
                    return new ItemTransactionService(session);
                // Dependency, LinkedPO and LinkedWO share DependencyService, so the service cannot
                // tell which of the three link kinds was requested.
                case RecordTypeEnum.Dependency:
                case RecordTypeEnum.LinkedPO:
                case RecordTypeEnum.LinkedWO:
                    return new DependencyService(session);
                case RecordTypeEnum.ValueAdjustmentLineItem:
                    return new ValueAdjustmentLineItemService(session);
                // ValueAdjustmentFillBinTarget over tblItemLotValuation keyed on Id, and
                // ShipDocBase below, are the only generic services built with the final flag
                // false. Every other DataServiceAttributes case in this switch passes true.
                case RecordTypeEnum.ValueAdjustmentFillBinTarget:
                    return new DataServiceAttributes<ValueAdjustmentFillBinTarget>(session, "tblItemLotValuation", "Id", RecordTypeEnum.ValueAdjustmentFillBinTarget, false);
                case RecordTypeEnum.EcomIntgrJob:
                    return new EcommerceIntegration.EcomIntgrJobService(session);
                // ShipDocBase uses the generic service over tblShipDoc keyed on SDID, while
                // ShipDoc earlier in the switch gets the dedicated ShipDocService.
                case RecordTypeEnum.ShipDocBase:
                    return new DataServiceAttributes<ShipDocBase>(session, "tblShipDoc", "SDID", RecordTypeEnum.ShipDocBase, false);
                case RecordTypeEnum.InventoryLedger:
                    return new InventoryLedgerService(session);
                case RecordTypeEnum.Alert:
                    return new AlertService(session);
                case RecordTypeEnum.RepairOrderLineItemLinkedDoc:
                    return new RepairOrderLineItemLinkedDocService(session);
                case RecordTypeEnum.ActivityAttachment:
                    return new ActivityAttachmentService(session);
                case RecordTypeEnum.SyncJob:
                    return new Synchronization.SyncJobService(session);
                case RecordTypeEnum.SyncQueue:
                    return new Synchronization.SyncQueueService(session);

                // ReorderPoint is served by ReorderPointByLocationService, whose class name
                // differs from the record type's.
                case RecordTypeEnum.ReorderPoint:
                    return new ReorderPointByLocationService(session);
                case RecordTypeEnum.Company:
                    return new CompanyService(session);
                case RecordTypeEnum.SyncObject:
                    return new Synchronization.SyncObjectService(session);
                // KitSelectionShipDoc reuses KitSelectionService, the same class returned for
                // KitSelection.
                case RecordTypeEnum.KitSelectionShipDoc:
                    return new KitSelectionService(session);
                // These five lot or serial lookup types share DocFillLotOrSerialCustomService.
                // That is a different class from DocFillLotOrSerialService, which serves
                // DocFillLotOrSerial, LineItemLot and FillLot.
                case RecordTypeEnum.DocFillLotOrSerialCustom:
                case RecordTypeEnum.DocFillLotOrSerialCustomSales: // the lot popup's lists by document (docfilllotorserialForQty)
                case RecordTypeEnum.DocFillLotOrSerialCustomSalesOrder:
                case RecordTypeEnum.StockMemoFillLotSerial:
                case RecordTypeEnum.PurchCreditLotOrSerialCustom:
                    return new DocFillLotOrSerialCustomService(session);
            }
            // This line is reached only when no case matched. The message comes from the enum's
            // ToString, which gives a member's name for a defined value and just the digits
            // otherwise. For example, if 9999 names no member, GetService(GetRecordType(9999),
            // session) throws with the message "9999".
            throw new NotImplementedException(type.ToString());
        }

        /// <summary>
        /// Converts a stored integer to RecordTypeEnum. Enum.ToObject does not check that the value
        /// is defined, so any int succeeds. An undefined value passes through silently and, if
        /// given to GetService, reaches the throw at its end.
        /// </summary>
        public static RecordTypeEnum GetRecordType(int id)
        {
            return (RecordTypeEnum)Enum.ToObject(typeof(RecordTypeEnum), id);
        }

        /// <summary>
        /// This is the same unchecked conversion as GetRecordType, for form sections. An integer
        /// that names no member returns a FormSectionEnum holding that number instead of failing,
        /// so a switch on the result needs a default branch.
        /// </summary>
        public static FormSectionEnum GetFormSection(int id)
        {
            return (FormSectionEnum)Enum.ToObject(typeof(FormSectionEnum), id);
        }

        /// <summary>
        /// This is an unchecked integer-to-OrientationEnum conversion. Undefined inputs come back
        /// as unnamed enum values rather than errors.
        /// </summary>
        public static OrientationEnum GetOrientationEnum(int id)
        {
            return (OrientationEnum)Enum.ToObject(typeof(OrientationEnum), id);
        }

        /// <summary>
        /// This is an unchecked conversion to FormSubSectionEnum, with the same behaviour for
        /// undefined inputs as the other converters.
        /// </summary>
        public static FormSubSectionEnum GetFormSubSectionEnum(int id)
        {
            return (FormSubSectionEnum)Enum.ToObject(typeof(FormSubSectionEnum), id);
        }

        /// <summary>
        /// Expands a record type into the ordered list of types to work with under a layout. Only
        /// the Import layout combined with SalesOrderWithLineItem is expanded. Every other
        /// combination, including SalesOrderWithLineItem under any other layout, gets a one-element
        /// array holding rType unchanged.
        /// </summary>
        public static RecordTypeEnum[] GetRecordTypesForComplexObject(RecordTypeEnum rType, LayoutTypeEnum layout)
        {
            // Both conditions must hold, so the Import layout with any other record type falls
            // through to the single-element result.
            if (layout == LayoutTypeEnum.Import && rType == RecordTypeEnum.SalesOrderWithLineItem)
            {
                // The line-item type comes before the header type, so code that walks this array
                // handles SalesOrderLineItem first and SalesOrder second. SalesOrderWithLineItem
                // itself is not included.
                return new[] { RecordTypeEnum.SalesOrderLineItem, RecordTypeEnum.SalesOrder };
            }
            // A new array is returned on each call, so callers can modify the result without
            // affecting other callers.
            return new[] { rType };
        }

        /// <summary>
        /// This is an unchecked conversion to DisplayDetailsLineItemsEnum, and any int is accepted.
        /// </summary>
        public static DisplayDetailsLineItemsEnum GetDisplayDetailsLineItemsEnum(int id)
        {
            return (DisplayDetailsLineItemsEnum)Enum.ToObject(typeof(DisplayDetailsLineItemsEnum), id);
        }

        /// <summary>
        /// This is an unchecked conversion of a stored logo size to SizeEnum. Undefined numbers
        /// pass through as unnamed values.
        /// </summary>
        public static SizeEnum GetFormLogoSizeEnum(int id)
        {
            return (SizeEnum)Enum.ToObject(typeof(SizeEnum), id);
        }

        /// <summary>
        /// This is an unchecked conversion of a stored logo position to PositionEnum, with the same
        /// handling of undefined numbers as the other converters.
        /// </summary>
        public static PositionEnum GetFormLogoPositionEnum(int id)
        {
            return (PositionEnum)Enum.ToObject(typeof(PositionEnum), id);
        }
    }
}
