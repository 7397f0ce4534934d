/*
 * Converts record-type identifiers between the forms the program uses: raw ids and names become
 * enum values, enum values become the class to instantiate, and database table names become record
 * types. GetRecordTypeForTable yields only record types that GetType also handles, so the two can
 * be chained to go from a table name to a class. BuildParameters renders parameter info as SQL
 * declare/set text, GetStandandFilters builds the default list filters, partly from the session,
 * and GetStringLengthProperties picks out properties marked with StringLengthAttribute. Every
 * member here is static and the class declares no fields, so call order does not matter. Both
 * switch mappings throw NotImplementedException for input they do not list.
 */
using FenneNix.EcommerceIntegration;
using FenneNix.Synchronization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text;

namespace FenneNix
{
    public partial class DataServiceHelper
    {
        /// <summary>
        /// Enum.ToObject does not check that the id names a defined member, so an id with no
        /// matching member (say 999) returns (CartTypeEnum)999 instead of throwing; callers that
        /// need a known member must check with Enum.IsDefined themselves.
        /// </summary>
        public static CartTypeEnum GetCartTypeEnum(int id)
        {
            return (CartTypeEnum)Enum.ToObject(typeof(CartTypeEnum), id);
        }

        /// <summary>
        /// Enum.Parse is called without ignoreCase, so the name must match a member's case exactly.
        /// It also accepts a numeric string, and "5" parses to value 5 whether or not a member has
        /// that value. A null string throws ArgumentNullException, and an empty or unknown name
        /// throws ArgumentException.
        /// </summary>
        public static RecordTypeEnum GetRecordType(string type)
        {
            return (RecordTypeEnum)Enum.Parse(typeof(RecordTypeEnum), type);
        }

        /// <summary>
        /// Produces the numeric form of a record type rather than its name, e.g. a member whose
        /// value is 7 becomes "7". GetRecordType accepts numeric strings, so passing this result
        /// back to it returns the same member.
        /// </summary>
        public static string GetRecordTypeNumericString(RecordTypeEnum rType)
        {
            return Convert.ToString((int)rType);
        }

        /// <summary>
        /// Same unchecked conversion as GetCartTypeEnum: an id that no ItemTypeEnum member has
        /// becomes an enum holding that raw number, with no exception.
        /// </summary>
        public static ItemTypeEnum GetItemType(int id)
        {
            return (ItemTypeEnum)Enum.ToObject(typeof(ItemTypeEnum), id);
        }

        /// <summary>
        /// Returns what class should be instantiate given the RecordTypeEnum.
        /// </summary>
        public static Type GetType(RecordTypeEnum recordType)
        {
            // Several enum members share one class (for example Item and
            // ItemToApplyVolumeDiscount), so the mapping cannot be reversed. A caller that needs
            // the exact record type later must keep it alongside the instance. Some class names
            // differ from their member names (UOMSet to UomSet, Attributes to StyleAttribute,
            // EmailSettings to EmailSetting), so search by the case label, not by the class name.
            // A new RecordTypeEnum member needs a case here before anything can instantiate it, or
            // the default branch throws.
            switch (recordType)
            {
                case RecordTypeEnum.LayoutItem: // the item a kit wizard adds to a document (KitItemForSaleHelper), as AddItemToDoc
                case RecordTypeEnum.ItemToAdd:
                    return typeof(ItemToAdd);
                case RecordTypeEnum.TimeZone:
                    // Name lookup searches the enclosing FenneNix namespace before the using
                    // directives, so a TimeZone declared there takes precedence over
                    // System.TimeZone. Renaming or removing such a type would silently switch this
                    // case to the System class.
                    return typeof(TimeZone);
                case RecordTypeEnum.Package:
                    return typeof(Package);
                case RecordTypeEnum.PackageItem:
                // Packing and unpacking both build a PackageItem. The class returned does not say
                // which direction was asked for.
                case RecordTypeEnum.UnpackageItem:
                    return typeof(PackageItem);
                case RecordTypeEnum.QuoteRFQItem:
                    return typeof(QuoteRFQItem);
                case RecordTypeEnum.Transfer:
                    return typeof(Transfer);
                case RecordTypeEnum.TransferLineItem:
                    return typeof(TransferLineItem);
                case RecordTypeEnum.ShipDocPaymentOrReturnRefund:
                    return typeof(ShipDocPaymentOrReturnRefund);
                case RecordTypeEnum.UOMSet:
                    // The enum uses UOM in capitals while the classes are spelled Uom, here and
                    // for UOMSetDetail, UOM and UOMAlternate.
                    return typeof(UomSet);
                case RecordTypeEnum.UOMSetDetail:
                    return typeof(UomSetDetail);
                case RecordTypeEnum.User:
                    return typeof(User);
                case RecordTypeEnum.ValidationResult:
                    // System.ComponentModel.DataAnnotations is imported and has its own
                    // ValidationResult. The same namespace-first lookup as TimeZone decides which
                    // one is meant, so a type by this name in FenneNix wins.
                    return typeof(ValidationResult);
                case RecordTypeEnum.ActivityStatus:
                    return typeof(ActivityStatus);
                case RecordTypeEnum.Vendor:
                    return typeof(Vendor);
                case RecordTypeEnum.Account:
                    return typeof(Account);
                case RecordTypeEnum.Currency:
                    return typeof(Currency);
                case RecordTypeEnum.Customer:
                    return typeof(Customer);
                case RecordTypeEnum.Lead:
                    return typeof(Lead);
                case RecordTypeEnum.Manufacturer:
                    return typeof(Manufacturer);
                case RecordTypeEnum.UOM:
                    return typeof(Uom);
                case RecordTypeEnum.EmployeeOrOtherName:
                    return typeof(EmployeeOrOtherName);
                case RecordTypeEnum.Attributes:
                    return typeof(StyleAttribute);
                case RecordTypeEnum.Class:
                    return typeof(Class);
                case RecordTypeEnum.VendorType:
                    return typeof(VendorType);
                case RecordTypeEnum.ItemGroup:
                    return typeof(ItemGroup);
                case RecordTypeEnum.Step:
                    return typeof(Step);
                case RecordTypeEnum.ProblemCode:
                    return typeof(ProblemCode);
                case RecordTypeEnum.WarrantyType:
                    return typeof(WarrantyType);
                case RecordTypeEnum.RMAType:
                    return typeof(RMAType);
                case RecordTypeEnum.Term:
                    return typeof(Term);
                case RecordTypeEnum.FOB:
                    return typeof(FOB);
                case RecordTypeEnum.PaymentBase:
                    return typeof(PaymentBase);
                case RecordTypeEnum.PaymentMethod:
                    return typeof(PaymentMethod);
                case RecordTypeEnum.SalesTaxCode:
                    return typeof(SalesTaxCode);
                case RecordTypeEnum.Discount:
                    return typeof(Discount);
                case RecordTypeEnum.SalesRep:
                    return typeof(SalesRep);
                case RecordTypeEnum.PriceLevel:
                    return typeof(PriceLevel);
                case RecordTypeEnum.CustomerType:
                    return typeof(CustomerType);
                case RecordTypeEnum.LeadStatus:
                    return typeof(LeadStatus);
                case RecordTypeEnum.ItemSalesTax:
                    return typeof(ItemSalesTax);
                case RecordTypeEnum.PaymentGateway:
                    return typeof(PaymentGateway);
                case RecordTypeEnum.CustomMessage:
                    return typeof(CustomMessage);
                case RecordTypeEnum.ShipMethod:
                    return typeof(ShipMethod);
                case RecordTypeEnum.PackageType:
                    return typeof(PackageType);
                case RecordTypeEnum.ShippingCarrierAccount:
                    return typeof(ShippingCarrierAccount);
                case RecordTypeEnum.SalesOrder:
                    return typeof(SalesOrder);
                case RecordTypeEnum.Quote:
                    return typeof(Quote);
                case RecordTypeEnum.QuoteRFQ:
                    return typeof(QuoteRFQ);
                case RecordTypeEnum.ItemBuyOrSell:
                    return typeof(ItemBuyOrSell);
                case RecordTypeEnum.ItemHasQuantity:
                    return typeof(ItemHasQuantity);
                case RecordTypeEnum.VendorAddress:
                    return typeof(VendorAddress);
                case RecordTypeEnum.CustomerAddress:
                    return typeof(CustomerAddress);
                case RecordTypeEnum.Contact:
                    return typeof(Contact);
                case RecordTypeEnum.Location:
                    return typeof(Location);
                case RecordTypeEnum.Bin:
                    return typeof(Bin);
                case RecordTypeEnum.Role:
                    return typeof(Role);
                case RecordTypeEnum.Item:
                // A volume-discount record is instantiated as a plain Item; nothing in the
                // returned type marks the discount purpose.
                case RecordTypeEnum.ItemToApplyVolumeDiscount:
                    return typeof(Item);
                case RecordTypeEnum.PartItem:
                    return typeof(PartItem);
                case RecordTypeEnum.ServiceItem:
                    return typeof(ServiceItem);
                case RecordTypeEnum.JobItem:
                    return typeof(JobItem);
                case RecordTypeEnum.NonPartItem:
                    return typeof(NonPartItem);
                case RecordTypeEnum.AssemblyItem:
                    return typeof(AssemblyItem);
                case RecordTypeEnum.KitItem:
                    return typeof(KitItem);
                case RecordTypeEnum.OtherChargeItem:
                    return typeof(OtherChargeItem);
                case RecordTypeEnum.ItemVendor:
                    return typeof(ItemVendor);
                case RecordTypeEnum.ItemCustomer:
                    return typeof(ItemCustomer);
                case RecordTypeEnum.ItemRelation:
                    return typeof(ItemRelation);
                case RecordTypeEnum.ProductionCenter:
                    return typeof(ProductionCenter);
                case RecordTypeEnum.BOM:
                    return typeof(BOM);
                case RecordTypeEnum.BOMComponent:
                    return typeof(BOMComponent);
                case RecordTypeEnum.BOMStep:
                    return typeof(BOMStep);
                case RecordTypeEnum.ImportJob:
                    return typeof(ImportJob);
                case RecordTypeEnum.PurchaseOrder:
                // OrderToFill shares the PurchaseOrder class, so both record types produce the
                // same object shape.
                case RecordTypeEnum.OrderToFill:
                    return typeof(PurchaseOrder);
                case RecordTypeEnum.SalesOrderLineItemShipDate:
                    // The ShipDate record type maps to SalesOrderLineItemDate, a class name
                    // without "Ship"; its purchase counterpart below keeps matching names.
                    return typeof(SalesOrderLineItemDate);
                case RecordTypeEnum.PurchaseOrderLineItemDate:
                    return typeof(PurchaseOrderLineItemDate);
                case RecordTypeEnum.ReportFillAndLotOrSerial:
                    return typeof(ReportFillAndLotOrSerial);
                case RecordTypeEnum.SalesOrderLineItemShipTo:
                    return typeof(SalesOrderLineItemShipTo);
                case RecordTypeEnum.WorkOrder:
                    return typeof(WorkOrder);
                case RecordTypeEnum.Disassembly:
                    return typeof(Disassembly);
                case RecordTypeEnum.ShipDoc:
                    return typeof(ShipDoc);
                case RecordTypeEnum.CustomerReturn:
                    return typeof(CustomerReturn);
                case RecordTypeEnum.Receiver:
                    return typeof(Receiver);
                case RecordTypeEnum.VendorReturn:
                    return typeof(VendorReturn);
                case RecordTypeEnum.Adjustment:
                    return typeof(Adjustment);
                case RecordTypeEnum.TimeEntry:
                    return typeof(TimeEntry);
                case RecordTypeEnum.Count:
                    return typeof(Count);
                case RecordTypeEnum.CountItem:
                    return typeof(CountItem);
                case RecordTypeEnum.UserGroup:
                    return typeof(UserGroup);
                case RecordTypeEnum.Doc:
                    return typeof(Doc);
                case RecordTypeEnum.PriceLevelDetailItemPrice:
                    return typeof(PriceLevelDetailItemPrice);
                case RecordTypeEnum.PriceLevelDetailItemGroup:
                    return typeof(PriceLevelDetailItemGroup);
                case RecordTypeEnum.PriceLevelDetailItemPercent:
                    return typeof(PriceLevelDetailItemPercent);
                case RecordTypeEnum.PriceLevelDetailPriceLevel:
                    return typeof(PriceLevelDetailPriceLevel);
                case RecordTypeEnum.PriceLevelDetailVolume:
                    return typeof(PriceLevelDetailVolume);
                case RecordTypeEnum.CustomerOrVendor:
                    return typeof(CustomerOrVendor);
                case RecordTypeEnum.Payment:
                    return typeof(Payment);
                case RecordTypeEnum.Refund:
                    return typeof(Refund);
                case RecordTypeEnum.DocStatus:
                    return typeof(DocStatus);
                case RecordTypeEnum.RepairOrder:
                // Repair history is represented with the same RepairOrder class as live repair
                // orders.
                case RecordTypeEnum.RepairHistory:
                    return typeof(RepairOrder);
                case RecordTypeEnum.OrderSource:
                    return typeof(OrderSource);
                case RecordTypeEnum.ActivityType:
                    return typeof(ActivityType);
                case RecordTypeEnum.StyleItem:
                    return typeof(StyleItem);
                case RecordTypeEnum.DocHeader:
                    return typeof(DocHeader);
                case RecordTypeEnum.ValueAdjustment:
                    return typeof(ValueAdjustment);
                case RecordTypeEnum.EcomIntError:
                    return typeof(EcomIntError);
                case RecordTypeEnum.UOMAlternate:
                    return typeof(UomAlternate);
                case RecordTypeEnum.ReorderAnalysisResultItemOrderingMode:
                case RecordTypeEnum.ReorderAnalysisResultItem:
                // All three reorder-analysis variants, including the ordering and
                // recalculate-reorder-point modes, produce one ReorderAnalysisResultItem, so the
                // mode is not recoverable from the type.
                case RecordTypeEnum.ReorderAnalysisResultItemRecalcROPMode:
                    return typeof(ReorderAnalysisResultItem);
                case RecordTypeEnum.ReorderAnalysis:
                    return typeof(ReorderAnalysis);
                case RecordTypeEnum.SyncJobError:
                    return typeof(SyncJobError);
                case RecordTypeEnum.FulfillmentBatch:
                    return typeof(FulfillmentBatch);
                case RecordTypeEnum.FulfillmentSalesOrder:
                    return typeof(FulfillmentSalesOrder);
                case RecordTypeEnum.FulfillmentSOLine:
                    return typeof(FulfillmentSOLine);
                case RecordTypeEnum.FulfillmentFillSOLine:
                    return typeof(FulfillmentFillSOLine);
                case RecordTypeEnum.FulfillmentSOLineFillSOLine:
                    return typeof(FulfillmentSOLineFillSOLine);
                case RecordTypeEnum.ReceiverBase:
                    return typeof(ReceiverBase);
                case RecordTypeEnum.FillBin:
                case RecordTypeEnum.LineItemBin: // a line's bin in its editor (lineitem/EditBin)
                    return typeof(FillBin);
                case RecordTypeEnum.DocFillLotOrSerial:
                case RecordTypeEnum.LineItemLot: // a line's lot or serial in its editor (lineitem/EditBin, SaveBin as FillLot)
                case RecordTypeEnum.FillLot:
                    // DocFillLotOrSerial, LineItemLot and FillLot all map here, while
                    // FillLotOrSerial further down maps to a separate FillLotOrSerial class. Pick
                    // the record type carefully when a lot or serial record is involved.
                    return typeof(DocFillLotOrSerial);
                case RecordTypeEnum.CustomerLedgerOrderLink:
                    return typeof(CustomerLedgerOrderLink);
                case RecordTypeEnum.CustomerLedgerOrderLinkSalesDoc:
                    return typeof(CustomerLedgerOrderLinkSalesDoc);
                case RecordTypeEnum.CustomerLedgerAppliedSalesDoc:
                    return typeof(CustomerLedgerAppliedSalesDoc);
                case RecordTypeEnum.CustomerLedgerApplied:
                case RecordTypeEnum.CustomerLedgerAppliedPayment:
                    // The general CustomerLedgerApplied type is built as the payment variant, the
                    // same as CustomerLedgerAppliedPayment.
                    return typeof(CustomerLedgerAppliedPayment);
                case RecordTypeEnum.CustomerLedgerOrderLinkPayment:
                    return typeof(CustomerLedgerOrderLinkPayment);
                case RecordTypeEnum.CustomerLedgerExistingPayment:
                    return typeof(CustomerLedgerExistingPayment);
                case RecordTypeEnum.CustomerLedgerAppliedRefundPayment:
                case RecordTypeEnum.CustomerLedgerAppliedRefundPaymentMultiple:
                    // A single refund payment and the multiple-refund form share the Multiple
                    // class.
                    return typeof(CustomerLedgerAppliedRefundPaymentMultiple);
                case RecordTypeEnum.ShippingRatesEstimatorDetail:
                    return typeof(ShippingRatesEstimatorDetail);
                case RecordTypeEnum.ItemSold:
                    return typeof(ItemSold);
                case RecordTypeEnum.OnOrderDetail:
                    return typeof(OnOrderDetail);
                case RecordTypeEnum.RequiredDetail:
                    return typeof(RequiredDetail);
                case RecordTypeEnum.RequiredDetailAssociation:
                    return typeof(RequiredDetailAssociation);
                case RecordTypeEnum.KitComponent:
                    return typeof(KitComponent);
                case RecordTypeEnum.KitSelection:
                    return typeof(KitSelection);
                case RecordTypeEnum.SalesOrderLineItem:
                    return typeof(SalesOrderLineItem);
                case RecordTypeEnum.PurchaseOrderLineItem:
                    return typeof(PurchaseOrderLineItem);
                case RecordTypeEnum.Attachment:
                    return typeof(Attachment);
                case RecordTypeEnum.WorkOrderComponent:
                    return typeof(WorkOrderComponent);
                case RecordTypeEnum.WorkOrderStep:
                    return typeof(WorkOrderStep);
                case RecordTypeEnum.Activity:
                case RecordTypeEnum.ActivityHistory:
                case RecordTypeEnum.Reminder:
                    // Activities, their history and reminders all use the Activity class.
                    return typeof(Activity);
                case RecordTypeEnum.Task:
                    // System.Threading.Tasks is not imported, so Task here cannot be the framework
                    // task type without a further using directive.
                    return typeof(Task);
                case RecordTypeEnum.Log:
                    return typeof(Log);
                case RecordTypeEnum.Event:
                    return typeof(Event);
                case RecordTypeEnum.ItemImage:
                    return typeof(ItemImage);
                case RecordTypeEnum.ShipDocLineItem:
                    return typeof(ShipDocLineItem);
                case RecordTypeEnum.ReceiverLineItem:
                    return typeof(ReceiverLineItem);
                case RecordTypeEnum.AdjustmentLineItem:
                    return typeof(AdjustmentLineItem);
                case RecordTypeEnum.Inventory:
                    return typeof(Inventory);
                case RecordTypeEnum.InventoryStatusByItem:
                    return typeof(InventoryStatusByItem);
                case RecordTypeEnum.InventoryStatusByLocation:
                    return typeof(InventoryStatusByLocation);
                case RecordTypeEnum.LotOrSerial:
                    return typeof(LotOrSerial);
                case RecordTypeEnum.EmailTemplate:
                    return typeof(EmailTemplate);
                case RecordTypeEnum.FormTemplate:
                    return typeof(FormTemplate);
                case RecordTypeEnum.SavedReport:
                    return typeof(SavedReport);
                case RecordTypeEnum.FillLotOrSerial:
                    return typeof(FillLotOrSerial);
                case RecordTypeEnum.RepairOrderLineItem:
                    return typeof(RepairOrderLineItem);
                case RecordTypeEnum.RepairOrderItemComponent:
                case RecordTypeEnum.ROMATERIAL: // the repair order component's editor (RepairOrderItemComponentEditModel)
                    return typeof(RepairOrderItemComponent);
                case RecordTypeEnum.RepairOrderItemProblemCode:
                    return typeof(RepairOrderItemProblemCode);
                case RecordTypeEnum.EmailSettings:
                    return typeof(EmailSetting);
                case RecordTypeEnum.ItemTransaction:
                    return typeof(ItemTransaction);
                case RecordTypeEnum.Dependency:
                    return typeof(Dependency);
                case RecordTypeEnum.LinkedPO:
                    return typeof(LinkedPO);
                case RecordTypeEnum.LinkedWO:
                    return typeof(LinkedWO);
                case RecordTypeEnum.EcomIntgrJob:
                    return typeof(EcomIntgrJob);
                case RecordTypeEnum.ShipDocBase:
                    return typeof(ShipDocBase);
                case RecordTypeEnum.ValueAdjustmentLineItem:
                    return typeof(ValueAdjustmentLineItem);
                case RecordTypeEnum.ValueAdjustmentFillBinTarget:
                    return typeof(ValueAdjustmentFillBinTarget);
                case RecordTypeEnum.InventoryLedger:
                    return typeof(InventoryLedger);
                case RecordTypeEnum.Alert:
                    return typeof(Alert);
                case RecordTypeEnum.RepairOrderLineItemLinkedDoc:
                    return typeof(RepairOrderLineItemLinkedDoc);
                case RecordTypeEnum.ActivityAttachment:
                    return typeof(ActivityAttachment);
                case RecordTypeEnum.SyncJob:
                    return typeof(SyncJob);
                case RecordTypeEnum.SyncQueue:
                    return typeof(SyncQueue);
                case RecordTypeEnum.BinMoveDetail:
                    return typeof(BinMoveDetail);
                case RecordTypeEnum.FormEditModel:
                    return typeof(FormEditModel);
                case RecordTypeEnum.FormContainer:
                    return typeof(FormContainer);
                case RecordTypeEnum.ReorderPoint:
                    // The plain ReorderPoint type is instantiated as the per-location class
                    // ReorderPointByLocation.
                    return typeof(ReorderPointByLocation);
                case RecordTypeEnum.Company:
                    return typeof(Company);
                case RecordTypeEnum.KitSelectionShipDoc:
                    // The shipping-document kit selection uses a class named
                    // KitShipDocLineItemSelection rather than one matching the enum name.
                    return typeof(KitShipDocLineItemSelection);
                case RecordTypeEnum.DocFillLotOrSerialCustom:
                case RecordTypeEnum.DocFillLotOrSerialCustomSales: // the lot popup's lists by document (docfilllotorserialForQty)
                case RecordTypeEnum.DocFillLotOrSerialCustomSalesOrder:
                case RecordTypeEnum.StockMemoFillLotSerial:
                case RecordTypeEnum.PurchCreditLotOrSerialCustom:
                    // Five custom lot/serial record types, for sales, sales orders, stock memos
                    // and purchase credits, share DocFillLotOrSerialCustom.
                    return typeof(DocFillLotOrSerialCustom);
                default:
                    // The exception message is the member's name (or its number if it has no
                    // name), which identifies the unmapped type when this surfaces in a log.
                    throw new NotImplementedException(recordType.ToString());
            }
        }

        /// <summary>
        /// The switch compares ordinal and case-sensitive, so "TBLPO" does not match "tblPO". A
        /// null name falls through to default and throws. Most names carry the tbl prefix, but
        /// Vendor, Customer, Activity, Contact, ItemInventory, SalesRep and ItemCustomer must be
        /// passed bare. Some tables map to differently named types: tblBill to Receiver,
        /// tblAddresses to CustomerAddress, ItemInventory to Item and tblShipDocPkgs to Package.
        /// Every record type returned has a case in GetType.
        /// </summary>
        internal static RecordTypeEnum GetRecordTypeForTable(string tableName)
        {
            switch (tableName)
            {
                case "tblPO":
                    return RecordTypeEnum.PurchaseOrder;
                case "tblValAdjItem":
                    return RecordTypeEnum.ValueAdjustmentLineItem;
                case "tblRepairOrder":
                    return RecordTypeEnum.RepairOrder;
                case "tblRepairOrderItemComponent":
                    return RecordTypeEnum.RepairOrderItemComponent;
                case "tblMRO":
                    // The four tblMRO/tblMRS table names throw the same NotImplementedException as
                    // an unknown name, so a caller cannot tell them apart by exception type, only
                    // by the message holding the table name.
                    throw new NotImplementedException(tableName);
                case "tblMROItem":
                    throw new NotImplementedException(tableName);
                case "tblMRS":
                    throw new NotImplementedException(tableName);
                case "tblMRSItem":
                    throw new NotImplementedException(tableName);
                case "tblPOItem":
                    return RecordTypeEnum.PurchaseOrderLineItem;
                case "tblValAdj":
                    return RecordTypeEnum.ValueAdjustment;
                case "tblShipDoc":
                    return RecordTypeEnum.ShipDoc;
                case "tblShipDocItem":
                    return RecordTypeEnum.ShipDocLineItem;
                case "tblShipDocPkgs":
                    return RecordTypeEnum.Package;
                case "tblShipDocPkgItems":
                    return RecordTypeEnum.PackageItem;
                case "Vendor":
                    return RecordTypeEnum.Vendor;
                case "tblVendorAddresses":
                    return RecordTypeEnum.VendorAddress;
                case "tblTransferItem":
                    return RecordTypeEnum.TransferLineItem;
                case "tblTransfer":
                    return RecordTypeEnum.Transfer;
                case "tblItem_LotSer":
                    return RecordTypeEnum.LotOrSerial;
                case "tblSalesOrder":
                    return RecordTypeEnum.SalesOrder;
                case "tblSalesOrderItem":
                    return RecordTypeEnum.SalesOrderLineItem;
                case "tblSalesOrderShipDate":
                    return RecordTypeEnum.SalesOrderLineItemShipDate;
                case "Customer":
                    return RecordTypeEnum.Customer;
                case "tblAddresses":
                    return RecordTypeEnum.CustomerAddress;
                case "tblWorkOrder":
                    return RecordTypeEnum.WorkOrder;
                case "tblWOComponent":
                    return RecordTypeEnum.WorkOrderComponent;
                case "tblBillItem":
                    return RecordTypeEnum.ReceiverLineItem;
                case "tblBill":
                    return RecordTypeEnum.Receiver;
                case "tblAdjItem":
                    return RecordTypeEnum.AdjustmentLineItem;
                case "tblAdj":
                    return RecordTypeEnum.Adjustment;
                case "Activity":
                    return RecordTypeEnum.Activity;
                case "Contact":
                    return RecordTypeEnum.Contact;
                case "ItemInventory":
                    return RecordTypeEnum.Item;
                case "tblLocations":
                    return RecordTypeEnum.Location;
                case "tblRepairOrderItem":
                    return RecordTypeEnum.RepairOrderLineItem;
                case "SalesRep":
                    return RecordTypeEnum.SalesRep;
                case "ItemCustomer":
                    return RecordTypeEnum.ItemCustomer;
                case "tblRepairOrderItemProblemCode":
                    return RecordTypeEnum.RepairOrderItemProblemCode;
                default:
                    throw new NotImplementedException(tableName);
            }
        }

        internal static string BuildParameters(List<SQLParameterInfo> sqlParameters)
        {
            StringBuilder Parameters = new StringBuilder();
            if (sqlParameters != null && sqlParameters.Count > 0)
            {
                foreach (SQLParameterInfo pInfo in sqlParameters)
                {
                    // Every parameter is declared as nvarchar(max) whatever its value. The
                    // assignment is written into each list element, so the caller's objects hold
                    // this type after the call.
                    pInfo.ParameterType = "nvarchar(max)";
                    Parameters.AppendLine(string.Format(" Declare {0} {1} ", pInfo.ParameterName, pInfo.ParameterType));
                    Parameters.AppendLine(string.Format(" Set {0} = {1} ", pInfo.ParameterName, pInfo.ParameterValue));
                }
            }
            return Parameters.ToString();
        }

        /// <summary>
        /// Starts every list except CustomerOrVendor, TimeZone and LotOrSerial with an IsActive = 1
        /// filter. Only the User, Location and SalesRep cases read session, so a null session is
        /// tolerated for other types but throws for those three. The session restrictions are added
        /// only when the matching session list is non-null and non-empty. An empty list means the
        /// type is not restricted at all, not that nothing matches.
        /// </summary>
        public static List<FilterField> GetStandandFilters(RecordTypeEnum type, SessionInfo session)
        {
            List<FilterField> filters = new List<FilterField>();

            switch (type)
            {
                case RecordTypeEnum.User:
                    // Unlike the default branch, this IsActive filter is not set hidden here, and
                    // the same holds for Location and SalesRep. Only the extra Id restriction is
                    // marked hidden.
                    filters.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" });
                    // Restricts users to the ids in session.UserGroup plus session.AOId, which is
                    // appended so it is always in the allowed set. For example, UserGroup {3, 5}
                    // with AOId 9 gives FilterValueArray "3,5,9". This is the only filter here
                    // that also sets FieldName, to NCUserID.
                    if (session.UserGroup != null && session.UserGroup.Count() > 0)
                    {
                        filters.Add(new FilterField()
                        {
                            IsHidden = true,
                            FieldName = "NCUserID",
                            PropertyName = "Id",
                            Operator = FilterOpEnum.ncIn,
                            FilterValueArray = string.Join(",", session.UserGroup) + "," + session.AOId.ToString(),
                            FieldType = DataTypeEnum.ncString
                        });
                    }
                    break;
                case RecordTypeEnum.Location:
                    filters.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" });
                    // Limits locations to session.LocationFilter, joined with commas; {2, 4} gives
                    // "2,4" with no extra id appended.
                    if (session.LocationFilter != null && session.LocationFilter.Count() > 0)
                    {
                        filters.Add(new FilterField()
                        {
                            IsHidden = true,
                            PropertyName = "Id",
                            Operator = FilterOpEnum.ncIn,
                            FilterValueArray = string.Join(",", session.LocationFilter),
                            FieldType = DataTypeEnum.ncString
                        });
                    }
                    break;
                case RecordTypeEnum.SalesRep:
                    filters.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "1" });
                    // The same in-list restriction as locations, taken from
                    // session.SalesRefFilter.
                    if (session.SalesRefFilter != null && session.SalesRefFilter.Count() > 0)
                    {
                        filters.Add(new FilterField()
                        {
                            IsHidden = true,
                            PropertyName = "Id",
                            Operator = FilterOpEnum.ncIn,
                            FilterValueArray = string.Join(",", session.SalesRefFilter),
                            FieldType = DataTypeEnum.ncString
                        });
                    }
                    break;
                // These types receive exactly the same single hidden IsActive filter as the
                // default branch. Removing a type from this list does not change its result.
                case RecordTypeEnum.Vendor:
                case RecordTypeEnum.UOM:
                case RecordTypeEnum.Currency:
                case RecordTypeEnum.Term:
                case RecordTypeEnum.Manufacturer:
                case RecordTypeEnum.Step:
                case RecordTypeEnum.Discount:
                case RecordTypeEnum.VendorType:
                case RecordTypeEnum.Account:
                case RecordTypeEnum.EmployeeOrOtherName:
                case RecordTypeEnum.Role:
                    filters.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });
                    break;
                // These three types return an empty list, so their queries apply no standard
                // filter, not even IsActive.
                case RecordTypeEnum.CustomerOrVendor:
                    break;
                case RecordTypeEnum.TimeZone:
                    break;
                case RecordTypeEnum.LotOrSerial:
                    break;
                default:
                    // Any record type not listed above, including ones added to the enum later,
                    // gets the hidden IsActive = 1 filter by default.
                    filters.Add(new FilterField() { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });
                    break;
            }
            return filters;
        }

        /// <summary>
        /// Uses the runtime type of data, so a derived object's own properties are included.
        /// GetType and GetProperties run at once, and a null data throws NullReferenceException
        /// before anything is returned. The attribute check inside Where is deferred and runs again
        /// on each enumeration of the result. Which properties are scanned depends on the flags
        /// from ReflectionHelper.GetFlags(false).
        /// </summary>
        public static IEnumerable<PropertyInfo> GetStringLengthProperties(object data)
        {
            return data.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(
                p => p.GetCustomAttributes(typeof(StringLengthAttribute), true).Count() > 0
            );
        }
    }
}
