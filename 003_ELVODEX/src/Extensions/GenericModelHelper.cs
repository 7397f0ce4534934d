/*
 * Chooses the editor model for a record type, lists the properties an accounting integration locks
 * on a synced record, and builds preview documents and line items filled with fixed sample values.
 * HandleExcludedDueToAccountingInt writes the locked names onto a data service and returns a
 * message naming them. GetGenericObject and GetGenericLineItme create an instance by reflection
 * and fill it per concrete type. They then load the custom-field schema for its TranType and let
 * FillCustomFieldsWithDefaultValues give every field a sample value.
 * GetPropertyUnitsListToDetailsLineItemOtions lists detail-layout properties through
 * GetNonPrimaryDisplayUnits, and no state is kept, so calls need no order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FenneNix;
using FenneNix.Synchronization;
using System.Web.UI.WebControls;
using ELVODEX.Resources;

namespace ELVODEX
{
    /// <summary>
    /// Every member is static and there are no fields, so nothing carries over between calls; each
    /// builder returns a fresh object.
    /// </summary>
    public class GenericModelHelper
    {
        /// <summary>
        /// Returns a new editor model on each call, chosen by a switch on the record type. Most
        /// cases wrap the matching entity class in GenericEditorModel&lt;T&gt; and pass the same
        /// enum value on. A few return a dedicated model class, two return null, and any value not
        /// listed throws NotImplementedException, so callers must handle both null and the
        /// exception.
        /// </summary>
        public static IGenericEditor GetEditorModel(RecordTypeEnum type)
        {
            // Each case returns at once, so no case falls into the next; where several enum values
            // share one return they are stacked labels over it.
            switch (type)
            {
                case RecordTypeEnum.SavedReport:
                    return new GenericEditorModel<SavedReport>(RecordTypeEnum.SavedReport);

                // Both line-item kinds return null instead of a model; a caller that dereferences
                // the result without a null check fails for these two values.
                case RecordTypeEnum.AdjustmentLineItem:
                case RecordTypeEnum.ValueAdjustmentLineItem:
                    return null;

                case RecordTypeEnum.DocStatus:
                    return new GenericEditorModel<DocStatus>(RecordTypeEnum.DocStatus);

                // Uom is backed by the UomSet class here, while Uom2 and UOM further down are
                // backed by Uom and UOMSet also uses UomSet, so two enum values share each of
                // these classes.
                case RecordTypeEnum.Uom:
                    return new GenericEditorModel<UomSet>(RecordTypeEnum.Uom);

                case RecordTypeEnum.Bin:
                    return new GenericEditorModel<Bin>(RecordTypeEnum.Bin);

                case RecordTypeEnum.Count:
                    return new GenericEditorModel<Count>(RecordTypeEnum.Count);

                case RecordTypeEnum.CountItem:
                    return new GenericEditorModel<CountItem>(RecordTypeEnum.CountItem);

                case RecordTypeEnum.Adjustment:
                    return new GenericEditorModel<Adjustment>(RecordTypeEnum.Adjustment);

                // The enum value carries a Base suffix but the model is typed on
                // AdjustmentLineItem; the enum passed to the constructor is the Base value, not
                // AdjustmentLineItem.
                case RecordTypeEnum.AdjustmentLineItemBase:
                    return new GenericEditorModel<AdjustmentLineItem>(RecordTypeEnum.AdjustmentLineItemBase);

                case RecordTypeEnum.ItemImage:
                    return new GenericEditorModel<ItemImage>(RecordTypeEnum.ItemImage);

                case RecordTypeEnum.Bom:
                    return new GenericEditorModel<BOM>(RecordTypeEnum.Bom);

                case RecordTypeEnum.ShipDocLineItem:
                    return new GenericEditorModel<ShipDocLineItem>(RecordTypeEnum.ShipDocLineItem);

                // The document line types ShipDoc, SalesOrder, Receiver and PurchaseOrder each get
                // a generic model; GetGenericLineItme builds preview samples for the same four.
                case RecordTypeEnum.SalesOrderLineItem:
                    return new GenericEditorModel<SalesOrderLineItem>(RecordTypeEnum.SalesOrderLineItem);

                case RecordTypeEnum.ReceiverLineItem:
                    return new GenericEditorModel<ReceiverLineItem>(RecordTypeEnum.ReceiverLineItem);

                case RecordTypeEnum.PurchaseOrderLineItem:
                    return new GenericEditorModel<PurchaseOrderLineItem>(RecordTypeEnum.PurchaseOrderLineItem);

                // WorkOrder, its steps and components, and Disassembly below each get their own
                // model; GetGenericObject fills sample WorkOrder and Disassembly documents with
                // the same field set.
                case RecordTypeEnum.WorkOrder:
                    return new GenericEditorModel<WorkOrder>(RecordTypeEnum.WorkOrder);

                case RecordTypeEnum.WorkOrderStep:
                    return new GenericEditorModel<WorkOrderStep>(RecordTypeEnum.WorkOrderStep);

                case RecordTypeEnum.WorkOrderComponent:
                    return new GenericEditorModel<WorkOrderComponent>(RecordTypeEnum.WorkOrderComponent);

                case RecordTypeEnum.Disassembly:
                    return new GenericEditorModel<Disassembly>(RecordTypeEnum.Disassembly);

                case RecordTypeEnum.ItemSold:
                    return new GenericEditorModel<ItemSold>(RecordTypeEnum.ItemSold);

                case RecordTypeEnum.Inventory:
                    return new GenericEditorModel<Inventory>(RecordTypeEnum.Inventory);

                case RecordTypeEnum.Attachment:
                    return new GenericEditorModel<Attachment>(RecordTypeEnum.Attachment);

                case RecordTypeEnum.Activity:
                    return new GenericEditorModel<Activity>(RecordTypeEnum.Activity);

                case RecordTypeEnum.Task:
                    return new GenericEditorModel<Task>(RecordTypeEnum.Task);

                // LogEntry is edited through the Log class, so the enum name and the entity class
                // differ here.
                case RecordTypeEnum.LogEntry:
                    return new GenericEditorModel<Log>(RecordTypeEnum.LogEntry);

                case RecordTypeEnum.Event:
                    return new GenericEditorModel<Event>(RecordTypeEnum.Event);

                case RecordTypeEnum.ActivityStatus:
                    return new GenericEditorModel<ActivityStatus>(RecordTypeEnum.ActivityStatus);

                case RecordTypeEnum.PurchaseOrder:
                    return new GenericEditorModel<PurchaseOrder>(RecordTypeEnum.PurchaseOrder);

                case RecordTypeEnum.Term:
                    return new GenericEditorModel<Term>(RecordTypeEnum.Term);

                case RecordTypeEnum.Manufacturer:
                    return new GenericEditorModel<Manufacturer>(RecordTypeEnum.Manufacturer);

                // Uom2 maps to the Uom class, as does UOM further down; the model still receives
                // the enum value it was chosen by.
                case RecordTypeEnum.Uom2:
                    return new GenericEditorModel<Uom>(RecordTypeEnum.Uom2);

                case RecordTypeEnum.Account:
                    return new GenericEditorModel<Account>(RecordTypeEnum.Account);

                case RecordTypeEnum.Step:
                    return new GenericEditorModel<Step>(RecordTypeEnum.Step);

                case RecordTypeEnum.EmployeeOrOtherName:
                    return new GenericEditorModel<EmployeeOrOtherName>(RecordTypeEnum.EmployeeOrOtherName);

                case RecordTypeEnum.Discount:
                    return new GenericEditorModel<Discount>(RecordTypeEnum.Discount);

                case RecordTypeEnum.FOB:
                    return new GenericEditorModel<FOB>(RecordTypeEnum.FOB);

                case RecordTypeEnum.SalesTaxCode:
                    return new GenericEditorModel<SalesTaxCode>(RecordTypeEnum.SalesTaxCode);

                case RecordTypeEnum.PaymentMethod:
                    return new GenericEditorModel<PaymentMethod>(RecordTypeEnum.PaymentMethod);

                case RecordTypeEnum.ShipMethod:
                    return new GenericEditorModel<ShipMethod>(RecordTypeEnum.ShipMethod);

                case RecordTypeEnum.PackageType:
                    return new GenericEditorModel<PackageType>(RecordTypeEnum.PackageType);

                case RecordTypeEnum.ProblemCode:
                    return new GenericEditorModel<ProblemCode>(RecordTypeEnum.ProblemCode);

                case RecordTypeEnum.WarrantyType:
                    return new GenericEditorModel<WarrantyType>(RecordTypeEnum.WarrantyType);

                case RecordTypeEnum.RMAType:
                    return new GenericEditorModel<RMAType>(RecordTypeEnum.RMAType);

                // StyleAttribute backs two enum values, this one and Attributes further down; each
                // model receives its own enum value, so they differ only in the record type they
                // carry.
                case RecordTypeEnum.ItemStyleAttribute:
                    return new GenericEditorModel<StyleAttribute>(RecordTypeEnum.ItemStyleAttribute);

                case RecordTypeEnum.SalesRep:
                    return new GenericEditorModel<SalesRep>(RecordTypeEnum.SalesRep);

                case RecordTypeEnum.PriceLevel:
                    return new GenericEditorModel<PriceLevel>(RecordTypeEnum.PriceLevel);

                case RecordTypeEnum.VendorType:
                    return new GenericEditorModel<VendorType>(RecordTypeEnum.VendorType);

                case RecordTypeEnum.Class:
                    return new GenericEditorModel<Class>(RecordTypeEnum.Class);

                case RecordTypeEnum.ItemGroup:
                    return new GenericEditorModel<ItemGroup>(RecordTypeEnum.ItemGroup);

                case RecordTypeEnum.LeadStatus:
                    return new GenericEditorModel<LeadStatus>(RecordTypeEnum.LeadStatus);

                case RecordTypeEnum.CustomerType:
                    return new GenericEditorModel<CustomerType>(RecordTypeEnum.CustomerType);

                case RecordTypeEnum.ItemSalesTax:
                    return new GenericEditorModel<ItemSalesTax>(RecordTypeEnum.ItemSalesTax);

                // The generic argument is written with its namespace, which selects the
                // PaymentGateway type from that namespace whatever else of that name the using
                // directives bring into scope.
                case RecordTypeEnum.PaymentGateway:
                    return new GenericEditorModel<FenneNix.PaymentGateway>(RecordTypeEnum.PaymentGateway);

                case RecordTypeEnum.ProductionCenter:
                    return new GenericEditorModel<ProductionCenter>(RecordTypeEnum.ProductionCenter);

                case RecordTypeEnum.ShippingCarrierAccount:
                    return new GenericEditorModel<ShippingCarrierAccount>(RecordTypeEnum.ShippingCarrierAccount);

                case RecordTypeEnum.CustomFieldDefinition:
                    return new GenericEditorModel<CustomFieldDefinition>(RecordTypeEnum.CustomFieldDefinition);

                case RecordTypeEnum.CustomMessage:
                    return new GenericEditorModel<CustomMessage>(RecordTypeEnum.CustomMessage);

                case RecordTypeEnum.EmailTemplate:
                    return new GenericEditorModel<EmailTemplate>(RecordTypeEnum.EmailTemplate);

                // EmailSettings does not use the generic model; its dedicated class is built
                // without a record-type argument.
                case RecordTypeEnum.EmailSettings:
                    return new EmailSettingEditModel();

                case RecordTypeEnum.Customer:
                    return new GenericEditorModel<Customer>(RecordTypeEnum.Customer);

                case RecordTypeEnum.Lead:
                    return new GenericEditorModel<Lead>(RecordTypeEnum.Lead);

                case RecordTypeEnum.Vendor:
                    return new GenericEditorModel<Vendor>(RecordTypeEnum.Vendor);

                case RecordTypeEnum.VendorAddress:
                    return new GenericEditorModel<VendorAddress>(RecordTypeEnum.VendorAddress);

                // AddressLinkEntity is edited as a CustomerAddress, so the record type and the
                // entity class have different names.
                case RecordTypeEnum.AddressLinkEntity:
                    return new GenericEditorModel<CustomerAddress>(RecordTypeEnum.AddressLinkEntity);

                case RecordTypeEnum.Contact:
                    return new GenericEditorModel<Contact>(RecordTypeEnum.Contact);

                case RecordTypeEnum.Location:
                    return new GenericEditorModel<Location>(RecordTypeEnum.Location);

                // Item and each item subtype below get separate models typed on the subtype, so
                // the editor works on the concrete class rather than on Item.
                case RecordTypeEnum.Item:
                    return new GenericEditorModel<Item>(RecordTypeEnum.Item);

                case RecordTypeEnum.PartItem:
                    return new GenericEditorModel<PartItem>(RecordTypeEnum.PartItem);

                case RecordTypeEnum.ServiceItem:
                    return new GenericEditorModel<ServiceItem>(RecordTypeEnum.ServiceItem);

                case RecordTypeEnum.AssemblyItem:
                    return new GenericEditorModel<AssemblyItem>(RecordTypeEnum.AssemblyItem);

                case RecordTypeEnum.NonPartItem:
                    return new GenericEditorModel<NonPartItem>(RecordTypeEnum.NonPartItem);

                case RecordTypeEnum.OtherChargeItem:
                    return new GenericEditorModel<OtherChargeItem>(RecordTypeEnum.OtherChargeItem);

                case RecordTypeEnum.JobItem:
                    return new GenericEditorModel<JobItem>(RecordTypeEnum.JobItem);

                case RecordTypeEnum.KitItem:
                    return new GenericEditorModel<KitItem>(RecordTypeEnum.KitItem);

                case RecordTypeEnum.ItemVendor:
                    return new GenericEditorModel<ItemVendor>(RecordTypeEnum.ItemVendor);

                case RecordTypeEnum.ItemRelation:
                    return new GenericEditorModel<ItemRelation>(RecordTypeEnum.ItemRelation);

                // SnTItem is edited through the ItemCustomer class.
                case RecordTypeEnum.SnTItem:
                    return new GenericEditorModel<ItemCustomer>(RecordTypeEnum.SnTItem);

                case RecordTypeEnum.Currency:
                    return new GenericEditorModel<Currency>(RecordTypeEnum.Currency);

                case RecordTypeEnum.ImportJob:
                    return new GenericEditorModel<ImportJob>(RecordTypeEnum.ImportJob);

                case RecordTypeEnum.Quote:
                    return new GenericEditorModel<Quote>(RecordTypeEnum.Quote);

                case RecordTypeEnum.SalesOrder:
                    return new GenericEditorModel<SalesOrder>(RecordTypeEnum.SalesOrder);

                case RecordTypeEnum.User:
                    return new GenericEditorModel<User>(RecordTypeEnum.User);

                case RecordTypeEnum.ShipDoc:
                    return new GenericEditorModel<ShipDoc>(RecordTypeEnum.ShipDoc);

                case RecordTypeEnum.CustomerReturn:
                    return new GenericEditorModel<CustomerReturn>(RecordTypeEnum.CustomerReturn);

                case RecordTypeEnum.Receiver:
                    return new GenericEditorModel<Receiver>(RecordTypeEnum.Receiver);

                case RecordTypeEnum.VendorReturn:
                    return new GenericEditorModel<VendorReturn>(RecordTypeEnum.VendorReturn);

                case RecordTypeEnum.UserGroup:
                    return new GenericEditorModel<UserGroup>(RecordTypeEnum.UserGroup);

                case RecordTypeEnum.UOM:
                    return new GenericEditorModel<Uom>(RecordTypeEnum.UOM);

                case RecordTypeEnum.UOMSet:
                    return new GenericEditorModel<UomSet>(RecordTypeEnum.UOMSet);

                case RecordTypeEnum.Attributes:
                    return new GenericEditorModel<StyleAttribute>(RecordTypeEnum.Attributes);

                case RecordTypeEnum.Alert:
                    return new GenericEditorModel<Alert>(RecordTypeEnum.Alert);

                // Each of the four price-level detail kinds has its own model class and enum
                // value.
                case RecordTypeEnum.PriceLevelDetailPriceLevel:
                    return new GenericEditorModel<PriceLevelDetailPriceLevel>(RecordTypeEnum.PriceLevelDetailPriceLevel);

                case RecordTypeEnum.PriceLevelDetailItemPercent:
                    return new GenericEditorModel<PriceLevelDetailItemPercent>(RecordTypeEnum.PriceLevelDetailItemPercent);

                case RecordTypeEnum.PriceLevelDetailItemPrice:
                    return new GenericEditorModel<PriceLevelDetailItemPrice>(RecordTypeEnum.PriceLevelDetailItemPrice);

                case RecordTypeEnum.PriceLevelDetailItemGroup:
                    return new GenericEditorModel<PriceLevelDetailItemGroup>(RecordTypeEnum.PriceLevelDetailItemGroup);

                case RecordTypeEnum.Payment:
                    return new GenericEditorModel<Payment>(RecordTypeEnum.Payment);

                case RecordTypeEnum.DocFillLotOrSerial:
                    return new GenericEditorModel<DocFillLotOrSerial>(RecordTypeEnum.DocFillLotOrSerial);

                case RecordTypeEnum.FillBin:
                    return new GenericEditorModel<FillBin>(RecordTypeEnum.FillBin);

                case RecordTypeEnum.FillLotOrSerial:
                    return new GenericEditorModel<FillLotOrSerial>(RecordTypeEnum.FillLotOrSerial);

                case RecordTypeEnum.TransferLineItem:
                    return new GenericEditorModel<TransferLineItem>(RecordTypeEnum.TransferLineItem);

                case RecordTypeEnum.ActivityType:
                    return new GenericEditorModel<ActivityType>(RecordTypeEnum.ActivityType);

                case RecordTypeEnum.LotOrSerial:
                    return new GenericEditorModel<LotOrSerial>(RecordTypeEnum.LotOrSerial);

                case RecordTypeEnum.ValueAdjustment:
                    return new GenericEditorModel<ValueAdjustment>(RecordTypeEnum.ValueAdjustment);

                case RecordTypeEnum.QuotePurchase:
                    return new GenericEditorModel<ValueAdjustment>(RecordTypeEnum.QuotePurchase);

                case RecordTypeEnum.ValueAdjustmentFillBinTarget:
                    return new GenericEditorModel<ValueAdjustmentFillBinTarget>(RecordTypeEnum.ValueAdjustmentFillBinTarget);

                case RecordTypeEnum.BOMStep:
                    return new GenericEditorModel<BOMStep>(RecordTypeEnum.BOMStep);

                case RecordTypeEnum.BOMComponent:
                    return new GenericEditorModel<BOMComponent>(RecordTypeEnum.BOMComponent);

                // RepairOrderLineItem gets its own model class with no record-type argument, while
                // RepairOrder just below uses the generic model.
                case RecordTypeEnum.RepairOrderLineItem:
                    return new RepairOrderItemEditModel();

                case RecordTypeEnum.RepairOrder:
                    return new GenericEditorModel<RepairOrder>(RecordTypeEnum.RepairOrder);

                case RecordTypeEnum.KitComponent:
                    return new GenericEditorModel<KitComponent>(RecordTypeEnum.KitComponent);

                case RecordTypeEnum.KitSelection:
                    return new GenericEditorModel<KitSelection>(RecordTypeEnum.KitSelection);

                case RecordTypeEnum.ReorderPointByLocation:
                    return new GenericEditorModel<ReorderPointByLocation>(RecordTypeEnum.ReorderPointByLocation);

                // Three enum values fall through to one model, and the model always receives
                // ReorderAnalysisResultItem, so a caller passing ReorderAnalysis or
                // ReorderAnalysisDetail gets back a model whose record type differs from the one
                // it asked for.
                case RecordTypeEnum.ReorderAnalysis:
                case RecordTypeEnum.ReorderAnalysisResultItem:
                case RecordTypeEnum.ReorderAnalysisDetail:
                    return new GenericEditorModel<ReorderAnalysisResultItem>(RecordTypeEnum.ReorderAnalysisResultItem);

                case RecordTypeEnum.FulfillmentFillSOLine:
                    return new GenericEditorModel<FulfillmentFillSOLine>(RecordTypeEnum.FulfillmentFillSOLine);

                // CustomFillLotOrSerial is edited as DocFillLotOrSerialCustom.
                case RecordTypeEnum.CustomFillLotOrSerial:
                    return new GenericEditorModel<DocFillLotOrSerialCustom>(RecordTypeEnum.CustomFillLotOrSerial);

                case RecordTypeEnum.RequiredDetailAssociation:
                    return new GenericEditorModel<RequiredDetailAssociation>(RecordTypeEnum.RequiredDetailAssociation);

                // Any enum value without a case reaches this throw; adding a record type that
                // needs an editor requires a case here, or callers get NotImplementedException.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds the exclusion list for an editor and the warning text that goes with it. record
        /// and service are dynamic, so member access on them is bound at run time: service must
        /// expose RecordType and a settable ExcludeProperties, and record an Id. Returns an empty
        /// string when nothing restricted has a display name, or when the record fails the
        /// conditions below.
        /// </summary>
        public static string HandleExcludedDueToAccountingInt(SessionInfo session, dynamic record, dynamic service)
        {
            // Collects display names, one per line, for restricted properties that have a matching
            // editor property unit.
            var toRet = string.Empty;
            List<string> excludedDueToAccounting = new List<string>();

            // Applies only to a record that implements IAORecord, has a non-zero Id and is an
            // AOSyncedEntity. The && chain stops at the first false test, so record.Id is read
            // only after the IAORecord check passes. Records failing any test leave
            // service.ExcludeProperties as it was.
            if (record is IAORecord && record.Id != 0 && record is AOSyncedEntity)
            {
                // IntegrationRef is excluded for every qualifying record, even when no accounting
                // settings exist or they restrict nothing.
                excludedDueToAccounting.Add("IntegrationRef");
                AccountingIntegrationContainer accounting = session.GetAccountingSettings();

                // Without accounting settings only IntegrationRef ends up excluded and no message
                // text is built.
                if (accounting != null)
                {
                    // Restrictions are fetched for the service's record type; the result is then
                    // used as a list of property keys, through Count and enumeration.
                    dynamic propRestrictions = accounting.GetPropertyRestrictions(service.RecordType);
                    if (propRestrictions.Count > 0)
                    {
                        // Editor-layout property units supply the captions for the message; the
                        // cast requires the call to return a List<PropertyUnit>.
                        List<PropertyUnit> propUnits = (List<PropertyUnit>)SessionHelper.GetPropertyUnits(service.RecordType, LayoutTypeEnum.Editor, null);
                        // Every restricted key is excluded, whether or not it gets a display name
                        // below.
                        excludedDueToAccounting.AddRange(propRestrictions);
                        foreach (dynamic entry in propRestrictions)
                        {
                            // Takes the first unit whose Key equals the restricted key; a key with
                            // no unit is still excluded but left out of the message. Example:
                            // restrictions Memo and Date with only Memo present as a unit give the
                            // exclusion list IntegrationRef, Memo, Date and a message body holding
                            // only Memo's display name followed by a newline.
                            var propName = propUnits.Where(p => p.Key == entry).FirstOrDefault();
                            if (propName != null)
                                toRet += propName.DisplayName + Environment.NewLine;
                        }
                    }
                }

                // Assigns a new array, replacing whatever ExcludeProperties held before, so this
                // list is the whole exclusion set for the service.
                service.ExcludeProperties = excludedDueToAccounting.ToArray();
            }

            // The collected names become the single format argument of the resource text, with a
            // newline put in front so the message starts on a line of its own.
            if (!string.IsNullOrEmpty(toRet))
                toRet = string.Format(Environment.NewLine + UIMsgs.AccountingIntegrationPropertiesRestriction, toRet);

            return toRet;
        }

        /// <summary>
        /// Builds an unsaved sample instance of objType for previews. Activator.CreateInstance
        /// creates it, so objType needs a public parameterless constructor. An if/else chain tests
        /// the instance against concrete document types and fills only the first match; a type
        /// matching none keeps its constructor values. Afterwards custom fields are set up for any
        /// type exposing both CustomFields and CustomFieldTable. The session supplies the creator
        /// name and the services used for custom fields.
        /// </summary>
        public static dynamic GetGenericObject(Type objType, SessionInfo AppSession)
        {
            // Read only by the Transfer branch, where it becomes TotalWeight, giving 20.
            int qty = 20;
            // Declared dynamic so the custom-field block at the end can reach TranType,
            // CustomFields and CustomFieldTable without a cast.
            dynamic response = Activator.CreateInstance(objType);

            // A type test also matches derived types and the chain stops at the first hit, so a
            // type deriving from one tested earlier would be filled by that earlier branch; a new
            // branch for such a type must go above its base.
            if (response is SalesOrder)
            {
                SalesOrder salesOrder = (SalesOrder)response;

                // RecordInfo is replaced with a new detail so the sample has creation and
                // modification times of now; its CreatedBy is overwritten further down with the
                // session user name.
                salesOrder.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                salesOrder.DocNo = 123;
                salesOrder.Date = DateTime.Now;

                // Reference fields are EntityRef values built inline with Id 1; nothing here looks
                // them up, so the preview shows these literal names whether or not such records
                // exist.
                salesOrder.TermRef = new EntityRef
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };

                // Dates are relative to the current time, so the promise date is always one day
                // after the document date.
                salesOrder.PromiseDate = DateTime.Now.AddDays(1);

                salesOrder.SalesRepRef = new EntityRef
                {
                    Name = "Tom Brady",
                    Id = 1,
                    Description = "this is a sale rep"
                };

                salesOrder.FOB = "WH";

                salesOrder.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                salesOrder.Revision = 1;
                // Replaces the creator literal set in RecordInfo above, so the preview shows the
                // logged-in user as creator.
                salesOrder.RecordInfo.CreatedBy = AppSession.UserName;
                salesOrder.Memo = "Sample Memo";
                // Amounts are fixed literals, not derived from one another or from line items;
                // changing one leaves the others as they are.
                salesOrder.ShipAmount = 1.00M;
                salesOrder.SubTotalAmount = 100.00M;
                salesOrder.DiscountAmount = 10.00M;
                salesOrder.PaidAmount = 90.00M;

                // The address is filled in place without being created, so this relies on the
                // SalesOrder constructor providing a non-null BillAddress; otherwise this line
                // throws NullReferenceException. The purchase-order branch creates its addresses
                // instead.
                salesOrder.BillAddress.Addr1 = "Barber Inc.";
                salesOrder.BillAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.BillAddress.City = "Linden";
                salesOrder.BillAddress.State = "AL";
                salesOrder.BillAddress.Zip = "36748";
                salesOrder.BillAddress.Addr3 = "C45";
                salesOrder.BillAddress.Addr4 = "6th floor";
                salesOrder.BillAddress.AltContact = "J.D Jhones";
                salesOrder.BillAddress.AltPhone = "444 444 4444";
                salesOrder.BillAddress.Contact = "J.P Fines";
                salesOrder.BillAddress.Country = "US";
                // Addresses on sales documents carry their own customer, sales tax, location and
                // tax code references, each with Id 1.
                salesOrder.BillAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "Barber Inc.",
                    Description = "NC"
                };
                salesOrder.BillAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.BillAddress.Fax = "555-010-0001";
                salesOrder.BillAddress.Id = 1;
                salesOrder.BillAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.BillAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.BillAddress.Name = "NC";
                salesOrder.BillAddress.Phone = "555-010-0001";
                salesOrder.BillAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                salesOrder.BillAddress.Website = "www.sample.example";

                // ShipAddress is likewise filled in place and depends on the constructor having
                // created it.
                salesOrder.ShipAddress.Addr1 = "Barber Inc.";
                salesOrder.ShipAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.ShipAddress.City = "Linden";
                salesOrder.ShipAddress.State = "AL";
                salesOrder.ShipAddress.Zip = "36748";
                salesOrder.ShipAddress.Addr3 = "C45";
                salesOrder.ShipAddress.Addr4 = "6th floor";
                salesOrder.ShipAddress.AltContact = "J.D Jhones";
                salesOrder.ShipAddress.AltPhone = "444 444 4444";
                salesOrder.ShipAddress.Contact = "J.P Fines";
                salesOrder.ShipAddress.Country = "US";
                salesOrder.ShipAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                salesOrder.ShipAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.ShipAddress.Fax = "111 111 1111";
                salesOrder.ShipAddress.Id = 1;
                salesOrder.ShipAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.ShipAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.ShipAddress.Name = "NC";
                salesOrder.ShipAddress.Phone = "111 111 1111";
                salesOrder.ShipAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax",
                    Name = "Tax Code"
                };
                salesOrder.ShipAddress.Website = "www.sample.example";

                salesOrder.ClassRef = new EntityRef
                {
                    Id = 1,
                    Name = "Retail",
                    Description = "EA"
                };
                salesOrder.ContactRef = new EntityRef
                {
                    Id = 1,
                    Description = "My first Contact",
                    Name = "James Jones"
                };
                salesOrder.CurrencyRef = new EntityRef
                {
                    Id = 1,
                    Description = "Currency",
                    Name = "USD"
                };
                salesOrder.CustomerPO = "123NC";
                // CustomerRef and CustomerPO close the sales-order sample; no line items are added
                // here, since GetGenericLineItme builds those on its own.
                salesOrder.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Description = "My customer",
                    Name = "Barber Inc."
                };
            }
            else if (response is PurchaseOrder)
            {
                // The purchase-order sample has no sales rep, amounts or customer; it holds term,
                // location, dates, memo and two addresses.
                PurchaseOrder purchaseOrder = (PurchaseOrder)response;

                purchaseOrder.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                // Document number, date and revision use the same literals as the sales-order
                // sample.
                purchaseOrder.DocNo = 123;
                purchaseOrder.Date = DateTime.Now;

                purchaseOrder.TermRef = new EntityRef
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };

                purchaseOrder.PromiseDate = DateTime.Now.AddDays(1);
                purchaseOrder.FOB = "WH";
                purchaseOrder.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                purchaseOrder.Revision = 1;
                purchaseOrder.RecordInfo.CreatedBy = AppSession.UserName;
                purchaseOrder.Memo = "Sample memo";

                // A new Address is assigned before filling, so this branch does not depend on the
                // PurchaseOrder constructor and discards any address object it made. These
                // addresses get only contact fields, no entity references.
                purchaseOrder.BillAddress = new Address();
                purchaseOrder.BillAddress.Addr1 = "Willow Supplies LLC";
                purchaseOrder.BillAddress.Addr2 = "101 Willow Greene Drive";
                purchaseOrder.BillAddress.City = "Linden";
                purchaseOrder.BillAddress.State = "AL";
                purchaseOrder.BillAddress.Zip = "36748";
                purchaseOrder.BillAddress.Addr3 = "C45";
                purchaseOrder.BillAddress.Addr4 = "6th floor";
                purchaseOrder.BillAddress.AltContact = "J.D Jhones";
                purchaseOrder.BillAddress.AltPhone = "444 444 4444";
                purchaseOrder.BillAddress.Contact = "J.P Fines";
                purchaseOrder.BillAddress.Country = "US";
                purchaseOrder.BillAddress.Email = "previeweamil@donotreplay.com";
                purchaseOrder.BillAddress.Fax = "111 111 1111";
                purchaseOrder.BillAddress.Phone = "111 111 1111";

                // The ship address is created fresh as well and filled with values differing from
                // the bill address.
                purchaseOrder.ShipAddress = new Address();
                purchaseOrder.ShipAddress.Addr1 = "Fargo Products Inc.";
                purchaseOrder.ShipAddress.Addr2 = "1 Main St";
                purchaseOrder.ShipAddress.City = "Linden";
                purchaseOrder.ShipAddress.State = "AL";
                purchaseOrder.ShipAddress.Zip = "36748";
                purchaseOrder.ShipAddress.Addr3 = "Paul Smith";
                purchaseOrder.ShipAddress.Addr4 = "6th floor";
                purchaseOrder.ShipAddress.AltContact = "J.D Jones";
                purchaseOrder.ShipAddress.AltPhone = "444 444 4444";
                purchaseOrder.ShipAddress.Contact = "J.P Fines";
                purchaseOrder.ShipAddress.Country = "US";
                purchaseOrder.ShipAddress.Email = "previeweamil@donotreplay.com";
                purchaseOrder.ShipAddress.Fax = "111 111 1111";
                purchaseOrder.ShipAddress.Phone = "111 111 1111";
            }
            else if (response is VendorReturn)
            {
                // Vendor returns get only a bill address, created fresh, and no ship address,
                // sales rep or amounts.
                VendorReturn vendorReturn = (VendorReturn)response;

                vendorReturn.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                vendorReturn.DocNo = 123;
                vendorReturn.Date = DateTime.Now;

                vendorReturn.TermRef = new EntityRef
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };

                vendorReturn.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                vendorReturn.Revision = 1;
                vendorReturn.RecordInfo.CreatedBy = AppSession.UserName;
                vendorReturn.Memo = "This is a memo";

                // Created before filling, as in the purchase-order branch, so no constructor
                // default is needed.
                vendorReturn.BillAddress = new Address();

                vendorReturn.BillAddress.Addr1 = "Peter Pan LLC";
                vendorReturn.BillAddress.Addr2 = "101 Willow Greene Drive";
                vendorReturn.BillAddress.City = "Linden";
                vendorReturn.BillAddress.State = "AL";
                vendorReturn.BillAddress.Zip = "36748";
                vendorReturn.BillAddress.Addr3 = "C45";
                vendorReturn.BillAddress.Addr4 = "6th floor";
                vendorReturn.BillAddress.AltContact = "J.D Jhones";
                vendorReturn.BillAddress.AltPhone = "444 444 4444";
                vendorReturn.BillAddress.Contact = "J.P Fines";
                vendorReturn.BillAddress.Country = "US";
                vendorReturn.BillAddress.Email = "previeweamil@donotreplay.com";
                vendorReturn.BillAddress.Fax = "111 111 1111";
                vendorReturn.BillAddress.Phone = "111 111 1111";

            }
            else if (response is Receiver)
            {
                // Receivers are filled like vendor returns: term, location, memo and a freshly
                // created bill address only.
                Receiver receiver = (Receiver)response;

                receiver.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                receiver.DocNo = 123;
                receiver.Date = DateTime.Now;

                receiver.TermRef = new EntityRef
                {
                    Name = "Net 30s",
                    Id = 1,
                    Description = "this is a term"
                };

                receiver.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                receiver.Revision = 1;
                receiver.RecordInfo.CreatedBy = AppSession.UserName;
                receiver.Memo = "This is a memo";

                receiver.BillAddress = new Address();

                receiver.BillAddress.Addr1 = "Jimmy Hendrix Experience Inc";
                receiver.BillAddress.Addr2 = "101 Willow Greene Drive";
                receiver.BillAddress.City = "Linden";
                receiver.BillAddress.State = "AL";
                receiver.BillAddress.Zip = "36748";
                receiver.BillAddress.Addr3 = "C45";
                receiver.BillAddress.Addr4 = "6th floor";
                receiver.BillAddress.AltContact = "J.D Jhones";
                receiver.BillAddress.AltPhone = "444 444 4444";
                receiver.BillAddress.Contact = "J.P Fines";
                receiver.BillAddress.Country = "US";
                receiver.BillAddress.Email = "previeweamil@donotreplay.com";
                receiver.BillAddress.Fax = "111 111 1111";
                receiver.BillAddress.Phone = "111 111 1111";

            }
            else if (response is CustomerReturn)
            {
                // The variable is named salesOrder but holds a CustomerReturn; the block repeats
                // the sales-order sample with RefundAmount in place of PaidAmount and a ContactRef
                // at the end.
                CustomerReturn salesOrder = (CustomerReturn)response;

                salesOrder.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                salesOrder.DocNo = 123;
                salesOrder.Date = DateTime.Now;

                salesOrder.TermRef = new EntityRef
                {
                    Name = "Example of terms",
                    Id = 1,
                    Description = "this is a term"
                };

                salesOrder.SalesRepRef = new EntityRef
                {
                    Name = "Cam Wake",
                    Id = 1,
                    Description = "this is a sale rep"
                };

                salesOrder.FOB = "WH";

                salesOrder.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                salesOrder.Revision = 1;
                salesOrder.RecordInfo.CreatedBy = AppSession.UserName;
                salesOrder.Memo = "This is a memo";
                // All four amounts in this branch are 1.00, each set directly.
                salesOrder.ShipAmount = 1.00M;
                salesOrder.SubTotalAmount = 1.00M;
                salesOrder.DiscountAmount = 1.00M;
                salesOrder.RefundAmount = 1.00M;

                // BillAddress and ShipAddress are filled in place, so the CustomerReturn
                // constructor must create both.
                salesOrder.BillAddress.Addr1 = "Long Trian Inc.";
                salesOrder.BillAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.BillAddress.City = "Linden";
                salesOrder.BillAddress.State = "AL";
                salesOrder.BillAddress.Zip = "36748";
                salesOrder.BillAddress.Addr3 = "C45";
                salesOrder.BillAddress.Addr4 = "6th floor";
                salesOrder.BillAddress.AltContact = "J.D Jhones";
                salesOrder.BillAddress.AltPhone = "444 444 4444";
                salesOrder.BillAddress.Contact = "J.P Fines";
                salesOrder.BillAddress.Country = "US";
                salesOrder.BillAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                salesOrder.BillAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.BillAddress.Fax = "111 111 1111";
                salesOrder.BillAddress.Id = 1;
                salesOrder.BillAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.BillAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.BillAddress.Name = "NC";
                salesOrder.BillAddress.Phone = "111 111 1111";
                salesOrder.BillAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                salesOrder.BillAddress.Website = "www.sample.example";

                salesOrder.ShipAddress.Addr1 = "24 Carrots LLC";
                salesOrder.ShipAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.ShipAddress.City = "Linden";
                salesOrder.ShipAddress.State = "AL";
                salesOrder.ShipAddress.Zip = "36748";
                salesOrder.ShipAddress.Addr3 = "C45";
                salesOrder.ShipAddress.Addr4 = "6th floor";
                salesOrder.ShipAddress.AltContact = "J.D Jhones";
                salesOrder.ShipAddress.AltPhone = "444 444 4444";
                salesOrder.ShipAddress.Contact = "J.P Fines";
                salesOrder.ShipAddress.Country = "US";
                salesOrder.ShipAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                salesOrder.ShipAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.ShipAddress.Fax = "111 111 1111";
                salesOrder.ShipAddress.Id = 1;
                salesOrder.ShipAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.ShipAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.ShipAddress.Name = "NC";
                salesOrder.ShipAddress.Phone = "111 111 1111";
                salesOrder.ShipAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                salesOrder.ShipAddress.Website = "www.sample.example";

                salesOrder.ContactRef = new EntityRef
                {
                    Name = "Bruno Mars",
                    Id = 1,
                    Description = "this is a Contact"
                };
            }
            else if (response is Quote)
            {
                // Quote follows the sales-order pattern without a paid or refund amount; its
                // addresses are also filled in place and need the constructor to create them.
                Quote salesOrder = (Quote)response;

                salesOrder.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                salesOrder.DocNo = 123;
                salesOrder.Date = DateTime.Now;

                salesOrder.TermRef = new EntityRef
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };

                salesOrder.PromiseDate = DateTime.Now.AddDays(1);

                salesOrder.SalesRepRef = new EntityRef
                {
                    Name = "Josh Berman",
                    Id = 1,
                    Description = "this is a sale rep"
                };

                salesOrder.FOB = "WH";

                salesOrder.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                salesOrder.Revision = 1;
                salesOrder.RecordInfo.CreatedBy = AppSession.UserName;
                salesOrder.Memo = "This is a memo";
                salesOrder.ShipAmount = 1.00M;
                salesOrder.SubTotalAmount = 1.00M;
                salesOrder.DiscountAmount = 1.00M;

                salesOrder.BillAddress.Addr1 = "IBM Corp";
                salesOrder.BillAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.BillAddress.City = "Linden";
                salesOrder.BillAddress.State = "AL";
                salesOrder.BillAddress.Zip = "36748";
                salesOrder.BillAddress.Addr3 = "C45";
                salesOrder.BillAddress.Addr4 = "6th floor";
                salesOrder.BillAddress.AltContact = "J.D Jhones";
                salesOrder.BillAddress.AltPhone = "444 444 4444";
                salesOrder.BillAddress.Contact = "J.P Fines";
                salesOrder.BillAddress.Country = "US";
                salesOrder.BillAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                salesOrder.BillAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.BillAddress.Fax = "111 111 1111";
                salesOrder.BillAddress.Id = 1;
                salesOrder.BillAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.BillAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.BillAddress.Name = "NC";
                salesOrder.BillAddress.Phone = "111 111 1111";
                salesOrder.BillAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                salesOrder.BillAddress.Website = "www.sample.example";

                salesOrder.ShipAddress.Addr1 = "IBM Corp";
                salesOrder.ShipAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.ShipAddress.City = "Linden";
                salesOrder.ShipAddress.State = "AL";
                salesOrder.ShipAddress.Zip = "36748";
                salesOrder.ShipAddress.Addr3 = "C45";
                salesOrder.ShipAddress.Addr4 = "6th floor";
                salesOrder.ShipAddress.AltContact = "J.D Jhones";
                salesOrder.ShipAddress.AltPhone = "444 444 4444";
                salesOrder.ShipAddress.Contact = "J.P Fines";
                salesOrder.ShipAddress.Country = "US";
                salesOrder.ShipAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                salesOrder.ShipAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.ShipAddress.Fax = "111 111 1111";
                salesOrder.ShipAddress.Id = 1;
                salesOrder.ShipAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.ShipAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.ShipAddress.Name = "NC";
                salesOrder.ShipAddress.Phone = "111 111 1111";
                salesOrder.ShipAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                salesOrder.ShipAddress.Website = "www.sample.example";

                salesOrder.ContactRef = new EntityRef
                {
                    Name = "Your favorite contact",
                    Id = 1,
                    Description = "this is a Contact"
                };
            }
            else if (response is QuoteRFQ)
            {
                // QuoteRFQ is filled like a purchase order plus currency, ship method, status and
                // vendor references; its bill address is created fresh and it has no ship address.
                var salesOrder = (QuoteRFQ)response;

                salesOrder.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "John Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "John Doe",
                    ModifiedDate = DateTime.Now
                };

                salesOrder.DocNo = 123;
                salesOrder.Date = DateTime.Now;

                salesOrder.TermRef = new EntityRef
                {
                    Name = "Net 30",
                    Id = 1,
                    Description = "this is a term"
                };

                salesOrder.PromiseDate = DateTime.Now.AddDays(1);
                salesOrder.FOB = "WH";

                salesOrder.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                salesOrder.Revision = 1;
                salesOrder.RecordInfo.CreatedBy = AppSession.UserName;
                salesOrder.Memo = "This is a memo";

                salesOrder.BillAddress = new Address();
                salesOrder.BillAddress.Addr1 = "Forgetmenot Inc.";
                salesOrder.BillAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.BillAddress.City = "Linden";
                salesOrder.BillAddress.State = "AL";
                salesOrder.BillAddress.Zip = "36748";
                salesOrder.BillAddress.Addr3 = "C45";
                salesOrder.BillAddress.Addr4 = "6th floor";
                salesOrder.BillAddress.AltContact = "J.D Jhones";
                salesOrder.BillAddress.AltPhone = "444 444 4444";
                salesOrder.BillAddress.Contact = "J.P Fines";
                salesOrder.BillAddress.Country = "US";
                salesOrder.BillAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.BillAddress.Fax = "111 111 1111";
                salesOrder.BillAddress.Phone = "111 111 1111";

                salesOrder.CurrencyRef = new EntityRef
                {
                    Id = 1,
                    Name = "Currency",
                    Description = "Currency"
                };
                // Convert.ToDecimal turns the double literal into a decimal of value 10.
                salesOrder.ExchangeRate = Convert.ToDecimal(10.00);
                salesOrder.ShipMethodRef = new EntityRef
                {
                    Id = 1,
                    Description = "USPS",
                    Name = "USPS"
                };
                salesOrder.StatusRef = new EntityRef
                {
                    Id = 1,
                    Name = "Processing",
                    Description = "Processing"
                };
                // TranType set here is what the custom-field block at the end reads to pick a data
                // service, when QuoteRFQ has the custom-field properties.
                salesOrder.StatusType = StatusTypeEnum.Open;
                salesOrder.TotalAmount = Convert.ToDecimal(10);
                salesOrder.TranType = RecordTypeEnum.QuotePurchase;
                salesOrder.VendorRef = new EntityRef
                {
                    Id = 1,
                    Description = "NC",
                    Name = "NC"
                };
            }
            else if (response is ShipDoc)
            {
                // ShipDoc repeats the sales-order sample with all four amounts at 1.00, a payment
                // method reference and a contact; both addresses are filled in place and need the
                // constructor to create them.
                var salesOrder = (ShipDoc)response;

                salesOrder.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                salesOrder.DocNo = 123;
                salesOrder.Date = DateTime.Now;

                salesOrder.TermRef = new EntityRef
                {
                    Name = "DOC",
                    Id = 1,
                    Description = "this is a term"
                };

                salesOrder.SalesRepRef = new EntityRef
                {
                    Name = "Donald Trump",
                    Id = 1,
                    Description = "this is a sale rep"
                };

                salesOrder.FOB = "FOB";

                salesOrder.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                salesOrder.Revision = 1;
                salesOrder.RecordInfo.CreatedBy = AppSession.UserName;
                salesOrder.Memo = "This is a memo";
                salesOrder.ShipAmount = 1.00M;
                salesOrder.SubTotalAmount = 1.00M;
                salesOrder.DiscountAmount = 1.00M;
                salesOrder.PaidAmount = 1.00M;

                salesOrder.BillAddress.Addr1 = "Troy Hourses Inc.";
                salesOrder.BillAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.BillAddress.City = "Linden";
                salesOrder.BillAddress.State = "AL";
                salesOrder.BillAddress.Zip = "36748";
                salesOrder.BillAddress.Addr3 = "C45";
                salesOrder.BillAddress.Addr4 = "6th floor";
                salesOrder.BillAddress.AltContact = "J.D Jhones";
                salesOrder.BillAddress.AltPhone = "444 444 4444";
                salesOrder.BillAddress.Contact = "J.P Fines";
                salesOrder.BillAddress.Country = "US";
                salesOrder.BillAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                salesOrder.BillAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.BillAddress.Fax = "111 111 1111";
                salesOrder.BillAddress.Id = 1;
                salesOrder.BillAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.BillAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.BillAddress.Name = "NC";
                salesOrder.BillAddress.Phone = "111 111 1111";
                salesOrder.BillAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                salesOrder.BillAddress.Website = "www.sample.example";

                salesOrder.ShipAddress.Addr1 = "Troy Hourses Inc.";
                salesOrder.ShipAddress.Addr2 = "101 Willow Greene Drive";
                salesOrder.ShipAddress.City = "Linden";
                salesOrder.ShipAddress.State = "AL";
                salesOrder.ShipAddress.Zip = "36748";
                salesOrder.ShipAddress.Addr3 = "C45";
                salesOrder.ShipAddress.Addr4 = "6th floor";
                salesOrder.ShipAddress.AltContact = "J.D Jhones";
                salesOrder.ShipAddress.AltPhone = "444 444 4444";
                salesOrder.ShipAddress.Contact = "J.P Fines";
                salesOrder.ShipAddress.Country = "US";
                salesOrder.ShipAddress.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "NC",
                    Description = "NC"
                };
                salesOrder.ShipAddress.Email = "previeweamil@donotreplay.com";
                salesOrder.ShipAddress.Fax = "111 111 1111";
                salesOrder.ShipAddress.Id = 1;
                salesOrder.ShipAddress.ItemSalesTaxRef = new EntityRef
                {
                    Id = 1,
                    Name = "DADE",
                    Description = "DADE"
                };
                salesOrder.ShipAddress.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                salesOrder.ShipAddress.Name = "NC";
                salesOrder.ShipAddress.Phone = "111 111 1111";
                salesOrder.ShipAddress.SalesTaxCodeRef = new EntityRef
                {
                    Id = 1,
                    Description = "Tax Code",
                    Name = "Tax Code"
                };
                salesOrder.ShipAddress.Website = "www.sample.example";

                // This reference has Id 0 and no description, unlike the other references in this
                // branch, which use Id 1.
                salesOrder.PaymentMethodRef = new EntityRef
                {
                    Id = 0,
                    Name = "Credit Card"
                };
                salesOrder.ContactRef = new EntityRef
                {
                    Name = "Mary Quitecontrary",
                    Id = 1,
                    Description = "this is a Contact"
                };
            }
            else if (response is WorkOrder)
            {
                // WorkOrder gets the largest field set of any branch: accounts, current step,
                // item, unit, quantities, costs and flags, all literals with nothing computed from
                // anything else.
                var worderbase = (WorkOrder)response;

                worderbase.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                worderbase.DocNo = 123;
                worderbase.Date = DateTime.Now;

                worderbase.LocationRef = new EntityRef
                {
                    Name = "HQ",
                    Id = 1,
                    Description = "this is a location"
                };

                worderbase.Revision = 1;
                worderbase.RecordInfo.CreatedBy = AppSession.UserName;
                worderbase.Memo = "This is a memo";
                worderbase.ClassRef = new EntityRef
                {
                    Id = 1,
                    Name = "EA",
                    Description = "EA"
                };
                // ClosedDate falls one day after now and PromiseDate two days after, so in the
                // sample the closing date precedes the promise date.
                worderbase.ClosedDate = DateTime.Now.AddDays(1);
                worderbase.COGSAccountRef = new EntityRef
                {
                    Id = 1,
                    Description = "Account",
                    Name = "Account"
                };
                worderbase.CurrentStepRef = new EntityRef
                {
                    Id = 1,
                    Name = "Step 1",
                    Description = "Step 1"
                };
                // DefaultBinId is a plain integer id, not an EntityRef.
                worderbase.DefaultBinId = 1;
                worderbase.Description = "This is a work order";
                worderbase.ExpenseAccountRef = new EntityRef
                {
                    Id = 1,
                    Description = "Expense account",
                    Name = "Expense account"
                };
                worderbase.Id = 1;
                worderbase.ImageFile = "Img";
                worderbase.Instructions = "Instructions to complete this WO";
                // IntegrationRef is a DocExternalRef whose ids are strings, unlike the integer Ids
                // of EntityRef.
                worderbase.IntegrationRef = new DocExternalRef
                {
                    Id = "1",
                    EditSequence = "Sequence",
                    JEId = "JE",
                    RefNo = "1"
                };
                // The sample is marked closed, new and read-only at once; no code in this class
                // reads these flags.
                worderbase.IsClosed = true;
                worderbase.IsNew = true;
                worderbase.IsReadOnly = true;
                worderbase.ItemRef = new EntityRef
                {
                    Id = 1,
                    Name = "T-shirt",
                    Description = "T-shirt"
                };
                worderbase.ItemType = ItemTypeEnum.Assembly;
                worderbase.LineNo = 1;
                worderbase.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                worderbase.PostingDate = DateTime.Now;
                worderbase.PromiseDate = DateTime.Now.AddDays(2);
                worderbase.ProxyRef = new EntityRef
                {
                    Id = 1,
                    Description = "Proxy",
                    Name = "Proxy"
                };
                // Quantity 24 and QuantityOrdered 10 are set independently; neither is derived
                // from the other.
                worderbase.Quantity = Convert.ToDecimal(24);
                worderbase.QuantityOrdered = Convert.ToDecimal(10);
                worderbase.RecordInfo.CreatedBy = AppSession.UserName;
                worderbase.Revision = 1;
                worderbase.StatusRef = new EntityRef
                {
                    Id = 1,
                    Name = "Ready",
                    Description = "Processing"
                };
                worderbase.StatusType = StatusTypeEnum.Open;
                worderbase.StdCost = Convert.ToDecimal(2);
                worderbase.TrackLotOrSerial = true;
                // This TranType is what the custom-field block below passes to
                // DataServiceHelper.GetService, so the schema is looked up through the WorkOrder
                // data service.
                worderbase.TranType = RecordTypeEnum.WorkOrder;
                worderbase.UomConversionRate = Convert.ToDecimal(5);
                worderbase.UomRef = new EntityRef
                {
                    Id = 1,
                    Description = "EA",
                    Name = "EA"
                };
                worderbase.ValueAmount = Convert.ToDecimal(25);
                worderbase.Volume = Convert.ToDecimal(10);
                worderbase.Weight = Convert.ToDecimal(30);
                worderbase.WOStatus = StatusTypeEnum.Open;
            }
            else if (response is Adjustment)
            {
                // Adjustment gets status, class, account, location, integration reference and a
                // single Address, which is filled in place at the end and so needs the constructor
                // to create it.
                var adjustment = (Adjustment)response;
                adjustment.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                adjustment.DocNo = 123;
                adjustment.Date = DateTime.Now;
                adjustment.Revision = 1;
                adjustment.StatusRef = new EntityRef
                {
                    Id = 1,
                    Name = "Processing",
                    Description = "Processing"
                };
                adjustment.RecordInfo.CreatedBy = AppSession.UserName;
                adjustment.Memo = "This is a memo";
                adjustment.ClassRef = new EntityRef
                {
                    Id = 1,
                    Name = "EA",
                    Description = "EA"
                };

                adjustment.ClosedDate = DateTime.Now.AddDays(1);
                adjustment.IntegrationRef = new DocExternalRef
                {
                    Id = "1",
                    EditSequence = "Sequence",
                    JEId = "JE",
                    RefNo = "1"
                };
                adjustment.IsNew = true;
                adjustment.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                adjustment.StatusType = StatusTypeEnum.Open;
                adjustment.TranType = RecordTypeEnum.WorkOrder;
                adjustment.AccountRef = new EntityRef
                {
                    Id = 1,
                    Description = "Account",
                    Name = "Account"
                };
                adjustment.CountDocNo = 1;
                adjustment.IntegrationRef = new DocExternalRef
                {
                    Id = "1",
                    EditSequence = "Sequence",
                    JEId = "JE",
                    RefNo = "1"
                };
                adjustment.IsReadOnly = true;
                // PostingDate is one day after the document date.
                adjustment.PostingDate = DateTime.Now.AddDays(1);
                adjustment.TranType = RecordTypeEnum.Adjustment;
                adjustment.Address.Addr1 = "Main St LLC";
                adjustment.Address.Addr2 = "101 Willow Greene Drive";
                adjustment.Address.City = "Linden";
                adjustment.Address.State = "AL";
                adjustment.Address.Zip = "36748";
                adjustment.Address.Addr3 = "Att: Harold";
            }
            else if (response is ValueAdjustment)
            {
                // ValueAdjustment mirrors the adjustment sample without an address and adds a
                // linked document reference and vendor fields.
                var piviAdjustment = (ValueAdjustment)response;
                piviAdjustment.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                piviAdjustment.DocNo = 123;
                piviAdjustment.Date = DateTime.Now;
                piviAdjustment.Revision = 1;
                piviAdjustment.StatusRef = new EntityRef
                {
                    Id = 1,
                    Name = "Processing",
                    Description = "Processing"
                };
                piviAdjustment.RecordInfo.CreatedBy = AppSession.UserName;
                piviAdjustment.Memo = "This is a memo";
                piviAdjustment.ClassRef = new EntityRef
                {
                    Id = 1,
                    Name = "EA",
                    Description = "EA"
                };

                piviAdjustment.ClosedDate = DateTime.Now.AddDays(1);
                piviAdjustment.IntegrationRef = new DocExternalRef
                {
                    Id = "1",
                    EditSequence = "Sequence",
                    JEId = "JE",
                    RefNo = "1"
                };
                piviAdjustment.IsNew = true;
                piviAdjustment.StatusType = StatusTypeEnum.Open;
                piviAdjustment.AccountRef = new EntityRef
                {
                    Id = 1,
                    Description = "Account",
                    Name = "Account"
                };
                piviAdjustment.IntegrationRef = new DocExternalRef
                {
                    Id = "1",
                    EditSequence = "Sequence",
                    JEId = "JE",
                    RefNo = "1"
                };
                piviAdjustment.IsReadOnly = true;
                piviAdjustment.PostingDate = DateTime.Now.AddDays(1);
                piviAdjustment.TranType = RecordTypeEnum.ValueAdjustment;
                // LinkedDocRef points at Adjustment document 1, a number not tied to any sample
                // built here.
                piviAdjustment.LinkedDocRef = new LinkedDocInfo
                {
                    DocNo = 1,
                    TranType = RecordTypeEnum.Adjustment
                };
                piviAdjustment.VendorRef = new EntityRef
                {
                    Id = 1,
                    Description = "NC",
                    Name = "NC"
                };
                piviAdjustment.VendorRefNo = "1234321";
            }
            else if (response is Transfer)
            {
                // Transfer gets from and to locations, shipping details and two address blocks
                // holding only street, city, state and zip lines.
                var transfer = (Transfer)response;
                transfer.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                transfer.DocNo = 123;
                transfer.Date = DateTime.Now;
                transfer.Revision = 1;
                transfer.StatusRef = new EntityRef
                {
                    Id = 1,
                    Name = "Processing",
                    Description = "Processing"
                };
                transfer.RecordInfo.CreatedBy = AppSession.UserName;
                transfer.Memo = "This is a memo";

                // ClosedDate and PostingDate both fall one day after the document date.
                transfer.ClosedDate = DateTime.Now.AddDays(1);
                transfer.IsNew = true;
                transfer.StatusType = StatusTypeEnum.Open;
                transfer.TranType = RecordTypeEnum.WorkOrder;
                transfer.IsReadOnly = true;
                transfer.PostingDate = DateTime.Now.AddDays(1);
                // From and to locations both carry Id 1 with different names; nothing here checks
                // that they differ.
                transfer.FromLocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                transfer.ToLocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "AL",
                    Description = "AL"
                };
                transfer.ShipMethodRef = new EntityRef
                {
                    Id = 1,
                    Description = "USPS",
                    Name = "USPS"
                };
                transfer.IsReceived = true;
                // TotalPackages and TotalWeight both come out as 20, the second through qty.
                transfer.TotalPackages = 20;
                transfer.TotalWeight = qty;
                transfer.TrackingNo = "NC2017";
                // Both transfer addresses are PhysicalAddress objects created here, so the branch
                // does not depend on the Transfer constructor.
                transfer.FromAddress = new PhysicalAddress();
                transfer.FromAddress.Addr1 = "Warehouse 1";
                transfer.FromAddress.Addr2 = "101 Willow Greene Drive";
                transfer.FromAddress.City = "Linden";
                transfer.FromAddress.State = "AL";
                transfer.FromAddress.Zip = "36748";
                transfer.FromAddress.Addr3 = "C45";
                transfer.FromAddress.Addr4 = "6th floor";
                transfer.ToAddress = new PhysicalAddress();
                transfer.ToAddress.Addr1 = "Warehouse 2";
                transfer.ToAddress.Addr2 = "101 Willow Greene Drive";
                transfer.ToAddress.City = "Linden";
                transfer.ToAddress.State = "AL";
                transfer.ToAddress.Zip = "36748";
                transfer.ToAddress.Addr3 = "C45";
                transfer.ToAddress.Addr4 = "6th floor";
                transfer.TranType = RecordTypeEnum.Adjustment;
            }
            else if (response is Disassembly)
            {
                // Disassembly receives the same field set as the WorkOrder branch, with its own
                // instruction text, location name and status name.
                var discWOPrev = (Disassembly)response;
                discWOPrev.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };

                discWOPrev.DocNo = 123;
                discWOPrev.Date = DateTime.Now;

                discWOPrev.LocationRef = new EntityRef
                {
                    Name = "The Location",
                    Id = 1,
                    Description = "this is a location"
                };

                discWOPrev.Revision = 1;
                discWOPrev.RecordInfo.CreatedBy = AppSession.UserName;
                discWOPrev.Memo = "This is a memo";
                discWOPrev.ClassRef = new EntityRef
                {
                    Id = 1,
                    Name = "EA",
                    Description = "EA"
                };
                discWOPrev.ClosedDate = DateTime.Now.AddDays(1);
                discWOPrev.COGSAccountRef = new EntityRef
                {
                    Id = 1,
                    Description = "Account",
                    Name = "Account"
                };
                discWOPrev.CurrentStepRef = new EntityRef
                {
                    Id = 1,
                    Name = "Step 1",
                    Description = "Step 1"
                };
                discWOPrev.DefaultBinId = 1;
                discWOPrev.Description = "This is a work order";
                discWOPrev.ExpenseAccountRef = new EntityRef
                {
                    Id = 1,
                    Description = "Expense account",
                    Name = "Expense account"
                };
                discWOPrev.Id = 1;
                discWOPrev.ImageFile = "Img";
                discWOPrev.Instructions = "Instructions to Disassembly";
                discWOPrev.IntegrationRef = new DocExternalRef
                {
                    Id = "1",
                    EditSequence = "Sequence",
                    JEId = "JE",
                    RefNo = "1"
                };
                discWOPrev.IsClosed = true;
                discWOPrev.IsNew = true;
                discWOPrev.IsReadOnly = true;
                discWOPrev.ItemRef = new EntityRef
                {
                    Id = 1,
                    Name = "T-shirt",
                    Description = "T-shirt"
                };
                discWOPrev.ItemType = ItemTypeEnum.Assembly;
                discWOPrev.LineNo = 1;
                discWOPrev.LocationRef = new EntityRef
                {
                    Id = 1,
                    Name = "FL",
                    Description = "FL"
                };
                discWOPrev.PostingDate = DateTime.Now;
                discWOPrev.PromiseDate = DateTime.Now.AddDays(2);
                discWOPrev.ProxyRef = new EntityRef
                {
                    Id = 1,
                    Description = "Proxy",
                    Name = "Proxy"
                };
                discWOPrev.Quantity = Convert.ToDecimal(24);
                discWOPrev.QuantityOrdered = Convert.ToDecimal(10);
                discWOPrev.RecordInfo.CreatedBy = AppSession.UserName;
                discWOPrev.Revision = 1;
                discWOPrev.StatusRef = new EntityRef
                {
                    Id = 1,
                    Name = "Processing",
                    Description = "Processing"
                };
                discWOPrev.StatusType = StatusTypeEnum.Open;
                discWOPrev.StdCost = Convert.ToDecimal(2);
                discWOPrev.TrackLotOrSerial = true;
                discWOPrev.TranType = RecordTypeEnum.WorkOrder;
                discWOPrev.UomConversionRate = Convert.ToDecimal(5);
                discWOPrev.UomRef = new EntityRef
                {
                    Id = 1,
                    Description = "UOM",
                    Name = "UOM"
                };
                discWOPrev.ValueAmount = Convert.ToDecimal(25);
                discWOPrev.Volume = Convert.ToDecimal(10);
                discWOPrev.Weight = Convert.ToDecimal(30);
                discWOPrev.WOStatus = StatusTypeEnum.Open;
            }
            else if (response is FulfillmentSalesOrder)
            {
                // The fulfillment sample is small: customer, document number, type, id, two dates
                // and a fresh ship address; it gets no RecordInfo and no session user.
                var fulfillment = (FulfillmentSalesOrder)response;
                // CustomerRef uses Id 0 here, unlike the Id 1 used elsewhere.
                fulfillment.CustomerRef = new EntityRef { Id = 0, Name = "IBM Corp." };
                fulfillment.DocNo = 1;
                fulfillment.TranType = RecordTypeEnum.SalesOrder;
                fulfillment.Id = 1;
                // Formatting the current time as a short date and parsing it back with the same
                // culture's format drops the time of day, so OrderDate is today at midnight; a
                // current time of 14:35 yields 00:00 of the same day.
                fulfillment.OrderDate = Convert.ToDateTime(DateTime.Now.ToShortDateString(), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                // The same round trip applied to tomorrow gives midnight of the next day.
                fulfillment.PromiseDate = Convert.ToDateTime(DateTime.Now.AddDays(1).ToShortDateString(), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                fulfillment.ShipAddress = new Address();
                fulfillment.ShipAddress.Addr1 = "IBM Corp";
                fulfillment.ShipAddress.Addr2 = "101 Willow Greene Drive";
                fulfillment.ShipAddress.City = "Linden";
                fulfillment.ShipAddress.State = "AL";
                fulfillment.ShipAddress.Zip = "36748";
                fulfillment.ShipAddress.Addr3 = "C45";
                fulfillment.ShipAddress.Addr4 = "6th floor";
                fulfillment.ShipAddress.AltContact = "J.D. Jones";
                fulfillment.ShipAddress.AltPhone = "444 444 4444";
                fulfillment.ShipAddress.Contact = "J.P Fines";
                fulfillment.ShipAddress.Country = "US";
            }
            else if (response is Contact)
            {
                // Contact gets a full address, several references, name parts, phone numbers and
                // its own RecordInfo.
                var obj = (Contact)response;
                // The contact address is created fresh with every field set, including the two
                // boolean flags, both false.
                obj.Address = new Address()
                {
                    Addr1 = "1395 Rive Lane...",
                    Addr2 = "Apt2",
                    Addr3 = "Denver,CO",
                    Addr4 = "",
                    AltContact = "John D. Doe",
                    AltPhone = "123-456-7890",
                    City = "Hollywood",
                    Contact = "Contact Address",
                    Country = "USA",
                    Email = "addresscontactdonotreplay@not.com",
                    Fax = "123-456-7890",
                    IsForTxn = false,
                    Phone = "098-765-4321",
                    State = "FL",
                    UpdateCustomerRecord = false,
                    Zip = "01293"
                };
                obj.AddressRef = new EntityRef
                {
                    Id = 1,
                    Name = "1395 Hickory Lane..."
                };
                obj.AltPhone = "555-010-0002";
                obj.CustomerRef = new EntityRef
                {
                    Id = 1,
                    Name = "Amazon.com Inc"
                };
                obj.Email = "somebody@donotwrite.com";
                obj.Fax = "555-010-0002";
                obj.FirstName = "Dorothy";
                obj.Id = 1;
                obj.LastName = "Schultz";
                obj.MiddleName = "Lucy";
                // The escape is a non-breaking space, so the two parts of the display name stay on
                // one line when the text wraps.
                obj.Name = "Dorothy\u00A0Lucy";
                obj.Note = "A note to remember something";
                obj.Phone = "555-010-0002";
                obj.Position = "Procurement Clerk";
                obj.SalesRepRef = new EntityRef
                {
                    Id = 1,
                    Name = "Sales Representative"
                };
                obj.Salutation = "Hi, my name is Dorothy";
                // Contact sets RecordInfo last and, unlike the document branches, keeps the
                // literal creator instead of the session user.
                obj.RecordInfo = new RecordInfoDetail()
                {
                    CreatedBy = "Jhon Doe",
                    CreatedDate = DateTime.Now,
                    ModifiedBy = "Jane Doe",
                    ModifiedDate = DateTime.Now
                };
            }
            // Custom fields are set up for any instance, filled above or not, whose type has
            // public CustomFields and CustomFieldTable properties; GetProperty matches the names
            // case-sensitively. response.TranType is read without a property check, so such a type
            // must also expose TranType or the dynamic call fails at run time.
            if (objType.GetProperty("CustomFields") != null && objType.GetProperty("CustomFieldTable") != null)
            {
                // The data service found for TranType supplies TableName, which selects whose
                // custom-field schema is loaded; a branch that sets no TranType leaves whatever
                // value the constructor gave.
                dynamic dataServHelper = DataServiceHelper.GetService(response.TranType, AppSession);
                var custFieldsDataServ = new CustomFieldDataService(AppSession);
                dynamic custFieldTable = custFieldsDataServ.LoadCustomFieldSchema(false, dataServHelper.TableName);
                // Combines the instance's CustomFieldTable with the loaded definitions into the
                // CustomFields list handed to the call below.
                response.CustomFields = custFieldsDataServ.SetupCustomFields(response.CustomFieldTable, custFieldTable);
                // Add caption saying "(only for preview)"
                FillCustomFieldsWithDefaultValues(custFieldTable, response.CustomFields);
            }
            // The caller receives the object as dynamic; nothing here saves it.
            return response;
        }

        /// <summary>
        /// Builds a sample line item for a line record type. DataServiceHelper.GetType maps the
        /// enum to a class and Activator.CreateInstance creates it, so that class needs a public
        /// parameterless constructor. Each case's cast then requires the mapped class to be, or
        /// derive from, the type named in the case, or an InvalidCastException follows. Types
        /// without a case come back with constructor values, and custom fields are set up
        /// afterwards.
        /// </summary>
        public static dynamic GetGenericLineItme(RecordTypeEnum type, SessionInfo AppSession)
        {
            Type objType = DataServiceHelper.GetType(type);
            dynamic lineItem = Activator.CreateInstance(objType);

            switch (type)
            {
                case RecordTypeEnum.SalesOrderLineItem:
                    // Sales line: prices, costs, margins and percentages are all 1.00 and set
                    // independently; references carry only a Name, so their Id stays at its
                    // default.
                    SalesOrderLineItem saleLinItem = (SalesOrderLineItem)lineItem;
                    saleLinItem.DocNo = 123;
                    saleLinItem.Id = 1;
                    saleLinItem.LineNo = 1;
                    saleLinItem.Description = "Example of Description";
                    saleLinItem.Price = 1.00M;
                    saleLinItem.PriceExt = 1.00M;
                    saleLinItem.UomConversionRate = 1.00M;
                    // IsCleared and IsManuallyCleared are both true in the sales, purchase and
                    // linked-line samples.
                    saleLinItem.IsCleared = true;
                    saleLinItem.IsManuallyCleared = true;
                    saleLinItem.LineInstructions = "Some instruction";
                    saleLinItem.StdCost = 1.00M;
                    saleLinItem.StdPrice = 1.00M;
                    saleLinItem.CustomerPartNo = "12345PART#";
                    saleLinItem.Weight = 1.00M;
                    saleLinItem.ImageFile = "Image File";
                    saleLinItem.Quantity = 1.00M;
                    saleLinItem.MarginPercent = 1.00M;
                    saleLinItem.MarkupPercent = 1.00M;
                    saleLinItem.DiscountPercent = 1.00M;
                    saleLinItem.ItemType = ItemTypeEnum.Part;

                    saleLinItem.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    // The tax reference is a LineItemSaleTaxCodeRef, not an EntityRef.
                    saleLinItem.SalesTaxCodeRef = new LineItemSaleTaxCodeRef
                    {
                        Name = "Taxes Code"
                    };
                    saleLinItem.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };

                    // This TranType is what the custom-field block below passes to
                    // DataServiceHelper.GetService.
                    saleLinItem.TranType = RecordTypeEnum.SalesOrderLineItem;

                    break;
                case RecordTypeEnum.PurchaseOrderLineItem:
                    // Purchase line: no price or tax code, only quantity, conversion rate, flags
                    // and item and unit names.
                    PurchaseOrderLineItem purLinitem = (PurchaseOrderLineItem)lineItem;
                    purLinitem.DocNo = 123;
                    purLinitem.Id = 1;
                    purLinitem.LineNo = 1;
                    purLinitem.Description = "Example of Description";
                    purLinitem.UomConversionRate = 1.00M;
                    purLinitem.IsCleared = true;
                    purLinitem.IsManuallyCleared = true;
                    purLinitem.LineInstructions = "Some instruction";
                    purLinitem.ImageFile = "Image File";
                    purLinitem.Quantity = 1.00M;
                    purLinitem.ItemType = ItemTypeEnum.Part;

                    purLinitem.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    purLinitem.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    purLinitem.TranType = RecordTypeEnum.PurchaseOrderLineItem;
                    break;
                case RecordTypeEnum.ReceiverLineItem:
                    // Receiver line adds a class, a linked-line record, vendor part number, style
                    // and tracking fields.
                    ReceiverLineItem rcvLineItem = (ReceiverLineItem)lineItem;
                    rcvLineItem.DocNo = 123;
                    rcvLineItem.Id = 1;
                    rcvLineItem.LineNo = 1;
                    rcvLineItem.Description = "Example of Description";
                    rcvLineItem.UomConversionRate = 1.00M;
                    rcvLineItem.LineInstructions = "Some instruction";
                    rcvLineItem.ClassRef = new EntityRef
                    {
                        Name = "The class",
                        Description = "The class"
                    };
                    rcvLineItem.ImageFile = "Image File";
                    rcvLineItem.Quantity = 1.00M;
                    // QuantityFilled equals QuantityOrdered, 1 of 1, so the linked line reads as
                    // completely filled.
                    rcvLineItem.LinkedInfo = new LinkedLineItemInfo
                    {
                        DocNo = 1,
                        IsCleared = true,
                        IsManuallyCleared = true,
                        LineNo = 1,
                        PromiseDate = DateTime.Now.AddDays(1),
                        QuantityFilled = 1.00M,
                        QuantityOrdered = 1.00M,
                        ShipToId = 1,
                        TranType = RecordTypeEnum.ReceiverLineItem
                    };
                    rcvLineItem.ItemType = ItemTypeEnum.Part;

                    rcvLineItem.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    rcvLineItem.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    rcvLineItem.ImageFile = "This is an image";
                    rcvLineItem.VendorPartNo = "#VENDORPARTNUMBER123456";
                    rcvLineItem.StdCost = 1.00M;
                    rcvLineItem.StyleRef = new EntityRef
                    {
                        Name = "Style",
                        Description = "Style"
                    };
                    rcvLineItem.StyleSku = "None";
                    rcvLineItem.TrackLotOrSerial = true;
                    rcvLineItem.Volume = 1.00M;
                    rcvLineItem.Weight = 1.00M;

                    rcvLineItem.TranType = RecordTypeEnum.ReceiverLineItem;
                    break;
                case RecordTypeEnum.ShipDocLineItem:
                    // Ship-document line: the receiver-line field set plus price, tax code and
                    // customer part number, with its own TranType at the end.
                    ShipDocLineItem shpDocLineItem = (ShipDocLineItem)lineItem;
                    shpDocLineItem.DocNo = 123;
                    shpDocLineItem.Id = 1;
                    shpDocLineItem.LineNo = 1;
                    shpDocLineItem.Description = "Example of Description";
                    shpDocLineItem.UomConversionRate = 1.00M;
                    shpDocLineItem.LineInstructions = "Some instruction";
                    shpDocLineItem.ClassRef = new EntityRef
                    {
                        Name = "The class",
                        Description = "The class"
                    };
                    shpDocLineItem.ImageFile = "Image File";
                    shpDocLineItem.Quantity = 1.00M;
                    shpDocLineItem.LinkedInfo = new LinkedLineItemInfo
                    {
                        DocNo = 1,
                        IsCleared = true,
                        IsManuallyCleared = true,
                        LineNo = 1,
                        PromiseDate = DateTime.Now.AddDays(1),
                        QuantityFilled = 1.00M,
                        QuantityOrdered = 1.00M,
                        ShipToId = 1,
                        TranType = RecordTypeEnum.ReceiverLineItem
                    };
                    shpDocLineItem.ItemType = ItemTypeEnum.Part;

                    shpDocLineItem.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    shpDocLineItem.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    shpDocLineItem.ImageFile = "This is an image";
                    shpDocLineItem.StdCost = 1.00M;
                    shpDocLineItem.StyleRef = new EntityRef
                    {
                        Name = "Style",
                        Description = "Style"
                    };
                    shpDocLineItem.StyleSku = "None";
                    shpDocLineItem.TrackLotOrSerial = true;
                    shpDocLineItem.Volume = 1.00M;
                    shpDocLineItem.Weight = 1.00M;
                    shpDocLineItem.Price = 1.00M;
                    shpDocLineItem.SalesTaxCodeRef = new LineItemSaleTaxCodeRef
                    {
                        Name = "Taxes Code"
                    };
                    shpDocLineItem.CustomerPartNo = "#CUSTOMERPARTNUMBER1234";

                    shpDocLineItem.TranType = RecordTypeEnum.ShipDocLineItem;
                    break;
                case RecordTypeEnum.WorkOrderComponent:
                    // Work-order component adds average cost, per-unit and required quantities, a
                    // one-time flag, a proxy reference and a WOPID.
                    WorkOrderComponent wkOrderComponent = (WorkOrderComponent)lineItem;
                    wkOrderComponent.DocNo = 123;
                    wkOrderComponent.Id = 1;
                    wkOrderComponent.LineNo = 1;
                    wkOrderComponent.Description = "Example of Description";
                    wkOrderComponent.UomConversionRate = 1.00M;
                    wkOrderComponent.LineInstructions = "Some instruction";
                    wkOrderComponent.ClassRef = new EntityRef
                    {
                        Name = "The class",
                        Description = "The class"
                    };
                    wkOrderComponent.ImageFile = "Image File";
                    wkOrderComponent.Quantity = 1.00M;
                    wkOrderComponent.ItemType = ItemTypeEnum.Part;

                    wkOrderComponent.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    wkOrderComponent.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    wkOrderComponent.ImageFile = "This is an image";
                    wkOrderComponent.StdCost = 1.00M;
                    wkOrderComponent.AvgCost = Convert.ToDecimal(20);
                    wkOrderComponent.ClassRef = new EntityRef
                    {
                        Id = 1,
                        Name = "EA",
                        Description = "EA"
                    };
                    wkOrderComponent.DefaultBinId = 1;
                    wkOrderComponent.IsOneTime = true;
                    wkOrderComponent.ProxyRef = new EntityRef
                    {
                        Id = 1,
                        Description = "Proxy",
                        Name = "Proxy"
                    };
                    // QuantityPer 30 and QuantityRequired 15 are literals; neither is computed
                    // from the other or from a parent quantity.
                    wkOrderComponent.QuantityPer = Convert.ToDecimal(30);
                    wkOrderComponent.QuantityRequired = Convert.ToDecimal(15);
                    wkOrderComponent.StdCost = Convert.ToDecimal(5);
                    wkOrderComponent.TrackLotOrSerial = true;
                    wkOrderComponent.TranType = RecordTypeEnum.WorkOrderComponent;
                    wkOrderComponent.UomConversionRate = Convert.ToDecimal(5);
                    wkOrderComponent.UomRef = new EntityRef
                    {
                        Id = 1,
                        Name = "UOM",
                        Description = "UOM"
                    };
                    wkOrderComponent.ValueAmount = Convert.ToDecimal(10);
                    wkOrderComponent.Volume = Convert.ToDecimal(50);
                    wkOrderComponent.Weight = Convert.ToDecimal(60);
                    wkOrderComponent.WOPID = 1;

                    wkOrderComponent.Volume = 1.00M;
                    wkOrderComponent.Weight = 1.00M;

                    wkOrderComponent.TranType = RecordTypeEnum.WorkOrderComponent;
                    break;
                // This case casts to AdjustmentLineItem, so the class mapped for
                // AdjustmentLineItemBase must be that type or derive from it. The sample adds
                // asset, COGS and expense account references and a Cost of 10.
                case RecordTypeEnum.AdjustmentLineItemBase:
                    var adjItem = (AdjustmentLineItem)lineItem;
                    adjItem.DocNo = 123;
                    adjItem.Id = 1;
                    adjItem.LineNo = 1;
                    adjItem.Description = "Example of Description";
                    adjItem.UomConversionRate = 1.00M;
                    adjItem.ImageFile = "Image File";
                    adjItem.Quantity = 1.00M;
                    adjItem.ItemType = ItemTypeEnum.Part;

                    adjItem.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    adjItem.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    adjItem.ImageFile = "This is an image";
                    adjItem.StdCost = 1.00M;
                    adjItem.DefaultBinId = 1;
                    adjItem.ProxyRef = new EntityRef
                    {
                        Id = 1,
                        Description = "Proxy",
                        Name = "Proxy"
                    };
                    adjItem.StdCost = Convert.ToDecimal(5);
                    adjItem.TrackLotOrSerial = true;
                    adjItem.TranType = RecordTypeEnum.WorkOrderComponent;
                    adjItem.UomConversionRate = Convert.ToDecimal(5);
                    adjItem.UomRef = new EntityRef
                    {
                        Id = 1,
                        Name = "UOM",
                        Description = "UOM"
                    };
                    adjItem.ValueAmount = Convert.ToDecimal(10);
                    adjItem.Volume = Convert.ToDecimal(50);
                    adjItem.Weight = Convert.ToDecimal(60);
                    adjItem.Volume = 1.00M;
                    adjItem.Weight = 1.00M;
                    adjItem.AssetAccountRef = new EntityRef
                    {
                        Id = 1,
                        Name = "Asset",
                        Description = "Asset"
                    };
                    adjItem.COGSAccountRef = new EntityRef
                    {
                        Id = 1,
                        Description = "COGS",
                        Name = "COGS"
                    };
                    adjItem.Cost = Convert.ToDecimal(10);
                    adjItem.DocNo = 1;
                    adjItem.ExpenseAccountRef = new EntityRef
                    {
                        Id = 1,
                        Name = "Expense",
                        Description = "Expense"
                    };
                    // The TranType left on the item is AdjustmentLineItemBase, the value the
                    // custom-field block reads.
                    adjItem.TranType = RecordTypeEnum.AdjustmentLineItemBase;
                    break;
                // Value-adjustment line: the adjustment-line field set without Cost, cast to
                // ValueAdjustmentLineItem, ending with ValueAdjustmentLineItemBase as its
                // TranType.
                case RecordTypeEnum.ValueAdjustmentLineItemBase:
                    var lItem = (ValueAdjustmentLineItem)lineItem;
                    lItem.DocNo = 123;
                    lItem.Id = 1;
                    lItem.LineNo = 1;
                    lItem.Description = "Example of Description";
                    lItem.UomConversionRate = 1.00M;
                    lItem.ImageFile = "Image File";
                    lItem.Quantity = 1.00M;
                    lItem.ItemType = ItemTypeEnum.Part;

                    lItem.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    lItem.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    lItem.ImageFile = "This is an image";
                    lItem.StdCost = 1.00M;
                    lItem.DefaultBinId = 1;
                    lItem.ProxyRef = new EntityRef
                    {
                        Id = 1,
                        Description = "Proxy",
                        Name = "Proxy"
                    };
                    lItem.StdCost = Convert.ToDecimal(5);
                    lItem.TrackLotOrSerial = true;
                    lItem.TranType = RecordTypeEnum.WorkOrderComponent;
                    lItem.UomConversionRate = Convert.ToDecimal(5);
                    lItem.UomRef = new EntityRef
                    {
                        Id = 1,
                        Name = "UOM",
                        Description = "UOM"
                    };
                    lItem.ValueAmount = Convert.ToDecimal(10);
                    lItem.Volume = Convert.ToDecimal(50);
                    lItem.Weight = Convert.ToDecimal(60);
                    lItem.Volume = 1.00M;
                    lItem.Weight = 1.00M;
                    lItem.AssetAccountRef = new EntityRef
                    {
                        Id = 1,
                        Name = "Asset",
                        Description = "Asset"
                    };
                    lItem.COGSAccountRef = new EntityRef
                    {
                        Id = 1,
                        Description = "COGS",
                        Name = "COGS"
                    };
                    lItem.DocNo = 1;
                    lItem.ExpenseAccountRef = new EntityRef
                    {
                        Id = 1,
                        Name = "Expense",
                        Description = "Expense"
                    };
                    lItem.TranType = RecordTypeEnum.ValueAdjustmentLineItemBase;
                    break;
                // Transfer line: the same field set as the value-adjustment line, cast to
                // TransferLineItem, ending with TransferLineItem as its TranType.
                case RecordTypeEnum.TransferLineItem:
                    var transferLineItm = (TransferLineItem)lineItem;
                    transferLineItm.DocNo = 123;
                    transferLineItm.Id = 1;
                    transferLineItm.LineNo = 1;
                    transferLineItm.Description = "Example of Description";
                    transferLineItm.UomConversionRate = 1.00M;
                    transferLineItm.ImageFile = "Image File";
                    transferLineItm.Quantity = 1.00M;
                    transferLineItm.ItemType = ItemTypeEnum.Part;

                    transferLineItm.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    transferLineItm.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    transferLineItm.ImageFile = "This is an image";
                    transferLineItm.StdCost = 1.00M;
                    transferLineItm.DefaultBinId = 1;
                    transferLineItm.ProxyRef = new EntityRef
                    {
                        Id = 1,
                        Description = "Proxy",
                        Name = "Proxy"
                    };
                    transferLineItm.StdCost = Convert.ToDecimal(5);
                    transferLineItm.TrackLotOrSerial = true;
                    transferLineItm.TranType = RecordTypeEnum.WorkOrderComponent;
                    transferLineItm.UomConversionRate = Convert.ToDecimal(5);
                    transferLineItm.UomRef = new EntityRef
                    {
                        Id = 1,
                        Name = "UOM",
                        Description = "UOM"
                    };
                    transferLineItm.ValueAmount = Convert.ToDecimal(10);
                    transferLineItm.Volume = Convert.ToDecimal(50);
                    transferLineItm.Weight = Convert.ToDecimal(60);
                    transferLineItm.Volume = 1.00M;
                    transferLineItm.Weight = 1.00M;
                    transferLineItm.AssetAccountRef = new EntityRef
                    {
                        Id = 1,
                        Name = "Asset",
                        Description = "Asset"
                    };
                    transferLineItm.COGSAccountRef = new EntityRef
                    {
                        Id = 1,
                        Description = "COGS",
                        Name = "COGS"
                    };
                    transferLineItm.DocNo = 1;
                    transferLineItm.ExpenseAccountRef = new EntityRef
                    {
                        Id = 1,
                        Name = "Expense",
                        Description = "Expense"
                    };
                    transferLineItm.TranType = RecordTypeEnum.TransferLineItem;
                    break;
                // RFQ line item: price, margin and cost plus RFQ and purchase-order ids, all
                // literals. Custom fields are built here from definitions rather than from a
                // schema. The generic block below replaces this list when the class has
                // CustomFields, CustomFieldTable and TranType, and its TranType is not MemoTran.
                case RecordTypeEnum.QuotePurchaseItem:
                    QuoteRFQItem quote = (QuoteRFQItem)lineItem;
                    quote.Id = 1;
                    quote.LineNo = 1;
                    quote.Description = "Example of Description";
                    quote.Price = 1.00M;
                    quote.UomConversionRate = 1.00M;
                    quote.Quantity = 1.00M;
                    quote.MarginPercent = 1.00M;
                    quote.ItemRef = new EntityRef
                    {
                        Name = "Hammer"
                    };
                    quote.UomRef = new EntityRef
                    {
                        Name = "EA"
                    };
                    quote.Cost = Convert.ToDecimal(10);
                    quote.POID = 10;
                    quote.RFQSOID = 1;
                    quote.RFQSOItemDispOrder = 1;
                    quote.RFQSOTranID = 1;
                    quote.RFQVendorID = 1;
                    quote.SOIIndex = 1;
                    quote.UomConversionRate = Convert.ToDecimal(10);
                    quote.UomRef = new EntityRef
                    {
                        Id = 1,
                        Name = "UOM",
                        Description = "UOM"
                    };
                    // The filters select definitions whose TableName matches the literal and whose
                    // Caption is not null; ordering by Id then fixes the field order in the
                    // preview.
                    var fils = new List<FilterField>();
                    fils.Add(new FilterField { PropertyName = "TableName", FilterValueArray = "tblSalesOrderItemRFQ" });
                    fils.Add(new FilterField { PropertyName = "Caption", Operator = FilterOpEnum.ncNotIsNull });
                    List<CustomFieldDefinition> custFieldDefs = new CustomFieldDataService(AppSession).List(fils, null, "").OrderBy((CustomFieldDefinition o) => o.Id).ToList();
                    // A new list replaces any CustomFields the constructor set, so only the
                    // definitions found here appear.
                    quote.CustomFields = new List<CustomFieldData>();
                    if (custFieldDefs != null)
                        foreach (CustomFieldDefinition custFieldDef in custFieldDefs)
                        {
                            // Each caption gets the preview marker appended with no space before
                            // it, and Value holds the definition's Id rather than a sample value.
                            quote.CustomFields.Add(new CustomFieldData() { Caption = custFieldDef.Caption + "(only for preview)", Name = custFieldDef.Name, Value = custFieldDef.Id });
                        }
                    break;
                case RecordTypeEnum.FulfillmentSOLineFillSOLine:
                    // Fill line: one unit of conversion, an item, unit and bin name, lot or serial
                    // tracking on, and no TranType set.
                    FulfillmentSOLineFillSOLine sOLineFillSOLine = (FulfillmentSOLineFillSOLine)lineItem;
                    sOLineFillSOLine.Id = 1;
                    sOLineFillSOLine.UomConversionRate = Decimal.One;
                    sOLineFillSOLine.Description = "Preview";
                    sOLineFillSOLine.ItemRef = new EntityRef { Name = "SHOES" };
                    sOLineFillSOLine.LineNo = 1;
                    // One local feeds both quantities, so unfilled and allocated stay equal at 2
                    // if the number is changed.
                    decimal qToFill = 2.0M;
                    sOLineFillSOLine.QuantityUnfilled = qToFill;
                    sOLineFillSOLine.QuantityAllocated = qToFill;
                    sOLineFillSOLine.TrackLotOrSerial = true;
                    sOLineFillSOLine.UomConversionRate = Decimal.One;
                    sOLineFillSOLine.UomRef = new EntityRef { Name = "NC" };
                    sOLineFillSOLine.BinRef = new EntityRef { Name = "A-1" };
                    break;
                // Other line types skip sample values but still pass through the custom-field
                // block.
                default:
                    break;
            }

            // All three properties must exist, checked by name with reflection, before TranType
            // and the custom-field properties are touched through dynamic binding.
            if (objType.GetProperty("CustomFields") != null
                && objType.GetProperty("CustomFieldTable") != null
                && objType.GetProperty("TranType") != null)
            {
                // Read through dynamic, so the comparison below is bound at run time against the
                // enum value.
                dynamic cusProps = lineItem.TranType;
                // MemoTran lines get no custom fields; every other TranType goes on to the
                // data-service lookup, including whatever default is left by cases that never set
                // TranType.
                if (cusProps != RecordTypeEnum.MemoTran)
                {
                    // The service's TableName chooses which custom-field schema is loaded.
                    dynamic dataServHelper = DataServiceHelper.GetService(cusProps, AppSession);
                    var custFieldsDataServ = new CustomFieldDataService(AppSession);
                    dynamic custFieldTable = custFieldsDataServ.LoadCustomFieldSchema(false, dataServHelper.TableName);
                    lineItem.CustomFields = custFieldsDataServ.SetupCustomFields(lineItem.CustomFieldTable, custFieldTable);
                    FillCustomFieldsWithDefaultValues(custFieldTable, lineItem.CustomFields);
                }
            }

            return lineItem;
        }

        /// <summary>
        /// Gives every field a sample value in place and returns nothing. Each field is matched to
        /// its definition by Name, and the definition's DataType picks a display string. A field
        /// with no definition gets DefaultValue, and a definition of an unlisted type gets DEFAULT.
        /// Both lists must be non-null. Calling it twice on the same list appends the marker twice.
        /// </summary>
        private static void FillCustomFieldsWithDefaultValues(List<CustomFieldDefinition> custFieldDefs, List<CustomFieldData> customFields)
        {
            customFields.ForEach(x =>
            {
                // Add caption saying "(only for preview)"
                x.Caption += " (only for preview)";

                // A linear search per field, so n fields against m definitions cost up to n times
                // m comparisons; duplicate names resolve to the earliest definition.
                CustomFieldDefinition custFieldDef = custFieldDefs.Where(y => y.Name == x.Name).FirstOrDefault();
                if (custFieldDef != null)
                {
                    // Values are strings for every type, including numbers and yes/no, so they
                    // render as given without formatting. A field whose definition is
                    // VariableInteger gets 5, and one with caption Color now reads Color (only for
                    // preview).
                    switch (custFieldDef.DataType)
                    {
                        // All three money-like types share one sample string.
                        case DataTypeEnum.VariableCosting:
                        case DataTypeEnum.VariableCurrency:
                        case DataTypeEnum.VariablePriceLevel:
                            x.Value = "$10";
                            break;
                        case DataTypeEnum.VariableDate:
                            x.Value = "1/1/2000";
                            break;
                        case DataTypeEnum.VariableDateTime:
                            x.Value = "1/1/2000 12:00:00";
                            break;
                        case DataTypeEnum.VariableEmail:
                            x.Value = "support@sample.example";
                            break;
                        case DataTypeEnum.VariableImage:
                            x.Value = "[IMAGE]";
                            break;
                        case DataTypeEnum.VariableInteger:
                        case DataTypeEnum.VariableNumber:
                            x.Value = "5";
                            break;
                        case DataTypeEnum.VariablePopList:
                            x.Value = "[SELECTED DEFAULT]";
                            break;
                        case DataTypeEnum.VariableString:
                        case DataTypeEnum.VariableMultilineString:
                            x.Value = "Default";
                            break;
                        case DataTypeEnum.VariableTel:
                            // Phone fields show a run of asterisks instead of a number.
                            x.Value = "********";
                            break;
                        case DataTypeEnum.VariableTaxRate:
                            x.Value = "5%";
                            break;
                        case DataTypeEnum.VariableUrl:
                            x.Value = "https://www.sample.example";
                            break;
                        case DataTypeEnum.VariableYesNo:
                            x.Value = "Yes";
                            break;
                        // A definition whose DataType has no case gets DEFAULT, distinct from the
                        // DefaultValue used when no definition matches, so the two situations look
                        // different in a preview.
                        default:
                            x.Value = "DEFAULT";
                            break;
                    }
                }
                else
                    x.Value = "DefaultValue";
            });
        }

        /// <summary>
        /// Returns the properties a detail-line option can display, as DisplayProperty entries with
        /// bare keys and no record-type prefix. The option, and for SalesOrderItems also the
        /// primary record type, selects which record type's detail layout is read. Any other option
        /// or primary type returns the empty list created first, never null.
        /// </summary>
        public static List<DisplayProperty> GetPropertyUnitsListToDetailsLineItemOtions(DisplayDetailsLineItemsEnum detailOption, RecordTypeEnum PrimaryRecordType, string[] savedProps = null)
        {
            var dispProperties = new List<DisplayProperty>();
            switch (detailOption)
            {
                case DisplayDetailsLineItemsEnum.SalesOrderItems:
                    {
                        // Sales orders and quotes list QuoteRFQItem properties, purchase orders
                        // list PurchaseOrderLineItemRFQ properties, and any other primary type
                        // leaves the list empty.
                        switch (PrimaryRecordType)
                        {
                            case RecordTypeEnum.SalesOrder:
                            case RecordTypeEnum.Quote:
                                dispProperties = GetNonPrimaryDisplayUnits(RecordTypeEnum.QuoteRFQItem, false);
                                break;
                            case RecordTypeEnum.PurchaseOrder:
                                dispProperties = GetNonPrimaryDisplayUnits(RecordTypeEnum.PurchaseOrderLineItemRFQ, false);
                                break;
                        }
                        break;
                    }
                case DisplayDetailsLineItemsEnum.Kit_Config:
                    dispProperties = GetNonPrimaryDisplayUnits(RecordTypeEnum.KitSelection, false);
                    break;
                // The four fill options share one property list, taken from DocFillLotOrSerial.
                case DisplayDetailsLineItemsEnum.SoToFilFoToFilFoToFilWoToFillFill:
                case DisplayDetailsLineItemsEnum.RoToFillFill:
                case DisplayDetailsLineItemsEnum.CntToFillFill:
                case DisplayDetailsLineItemsEnum.PoToSoToFoToWoToSdToAdjToCustRetFill:
                    dispProperties = GetNonPrimaryDisplayUnits(RecordTypeEnum.DocFillLotOrSerial, false);
                    break;
            }

            // dispProperties starts as an empty list and is only replaced by query results, so the
            // caller never gets null.
            return dispProperties;
        }

        /// <summary>
        /// Lists the detail-layout property units of a record type as DisplayProperty entries
        /// sorted by caption. Three keys are dropped, and entity references are kept only through
        /// their Name child, so each reference appears once. PropertyName is the key, or the enum
        /// name, a dot and the key when appendRecordType is true; a key Qty under
        /// DocFillLotOrSerial would become DocFillLotOrSerial.Qty. Every call in this class passes
        /// false.
        /// </summary>
        private static List<DisplayProperty> GetNonPrimaryDisplayUnits(RecordTypeEnum recordType, bool appendRecordType = true)
        {
            // The counter is captured by the Select lambda and advances only as ToList pulls items
            // through, after sorting and filtering, so numbers run 1, 2, 3 over the kept items in
            // caption order. Captions Qty, Bin, Lot sort to Bin, Lot, Qty and get 1, 2, 3; a unit
            // removed by a Where never takes a number.
            int displayOrder = 1;

            // GetPropertyUnits is called with the Details layout here, unlike the Editor layout
            // used for the accounting message.
            return SessionHelper.GetPropertyUnits(recordType, LayoutTypeEnum.Details)
                .OrderBy(c => c.Caption)
                .Where(d => d.Key != "NCCompanyID")
                .Where(d => d.Key != "SyncQB")
                .Where(d => d.Key != "CompanyLogo")
                .Where(d => d.IsEntityRef == false || d.ChildProperty == "Name")
                .Select(d => new DisplayProperty
                {
                    PropertyName = (appendRecordType == false ? "" : recordType + ".") + d.Key,
                    Required = d.IsRequired,
                    Caption = d.Caption,
                    DisplayOrderToFormEdit = displayOrder++
                })
                .OfType<DisplayProperty>()
                .ToList();
        }
    }
}
