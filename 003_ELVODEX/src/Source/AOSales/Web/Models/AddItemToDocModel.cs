/*
 * Builds an item line for a document kept in session state and adds it to that document. The
 * constructor loads property units and, for some transaction types, lookup data. Add(id, qty) then
 * loads the item in the form its transaction type needs and fills Data with quantity, unit
 * conversion, price and cost, rounded to preference decimals. Save reads Data, so it relies on
 * Data being set first, normally by Add. It adds the line through the method for TranType, records
 * LineItemType and any fill ErrorCode, and writes the document back to session state.
 */
using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Web.Mvc;

using FenneNix;
using System.IO;

namespace ELVODEX
{
    public class AddItemToDocModel : AppPageModel
    {
        /// <summary>
        /// Backing field for ErrorCode; it keeps the enum's default until a fill attempt in Save
        /// assigns it.
        /// </summary>
        private ErrorCodeEnum _errorCode;

        /// <summary>
        /// PropertyUnits is filled for every transaction type. Only value adjustments get
        /// LookupLists, and only sales orders and quotes get ItemPricesWidget; for other types both
        /// stay null.
        /// </summary>
        public AddItemToDocModel(int docNo, RecordTypeEnum tranType)
        {
            #region Improve load time
            //Load property units 
            PropertyUnits = SessionHelper.GetPropertyUnits(RecordTypeEnum.ItemVariant, LayoutTypeEnum.Editor, null, false, false);
            #endregion
            DocNo = docNo;
            TranType = tranType;
            FillLotOrSerialIsRequired = false;
            //for location ref for value adjustment
            if (tranType == RecordTypeEnum.ValueAdjustment)
            {
                LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
                // A single filter on IsActive with value "1" limits the location lookup to the
                // locations that LocationService.List returns for that filter.
                List<FilterField> filterList = new List<FilterField>();
                filterList.Add(new FilterField()
                {
                    FilterValueArray = "1",
                    PropertyName = "IsActive"
                });
                var loc = new LocationService(AppSession);
                // Each location becomes a select item whose Value is the Id as a string and whose
                // Text is the Name, stored under the "LocationRef" key.
                var locationList = loc.List(filterList).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });
                LookupLists.Add("LocationRef", locationList);
            }
            else
            if (tranType == RecordTypeEnum.SalesOrder || tranType == RecordTypeEnum.Quote)
            {
                SalesOrderBase doc = SessionHelper.GetDocFromSessionState(DocNo, TranType);
                ItemPricesWidget = new DisplayItemPrices();
            }
        }
        public int DocNo { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public FenneNix.ItemToAdd Data { get; set; }
        public LineItemTypeEnum LineItemType { get; set; }
        public int ParentId { get; set; }
        public bool FillLotOrSerialIsRequired { get; set; }
        /// <summary>
        /// Maps LineItemType to a record type, for example Item to ShipDocLineItem. Save sets
        /// LineItemType after it creates a line, so reading Type afterwards reflects the kind of
        /// line made.
        /// </summary>
        public RecordTypeEnum Type
        {
            get
            {
                switch (LineItemType)
                {
                    case LineItemTypeEnum.AdjustmentLineItem:
                        return RecordTypeEnum.AdjustmentLineItem;
                    case LineItemTypeEnum.PurchaseOrderLineItem:
                        return RecordTypeEnum.PurchaseOrderLineItem;
                    case LineItemTypeEnum.ReceiverLineItem:
                        return RecordTypeEnum.PurchaseReceivingLineItem;
                    case LineItemTypeEnum.RepairOrderItemComponent:
                        return RecordTypeEnum.RepairOrderItemComponent;
                    case LineItemTypeEnum.Item:
                        return RecordTypeEnum.ShipDocLineItem;
                    case LineItemTypeEnum.TransferLineItem:
                        return RecordTypeEnum.TransferLineItem;
                    case LineItemTypeEnum.ItemionizeOperation:
                        return RecordTypeEnum.ItemionizerLi;
                    case LineItemTypeEnum.WorkOrderComponent:
                        return RecordTypeEnum.WorkOrderComponent;
                    // Work order steps depend on TranType: a plain WorkOrder gives WorkOrder, and
                    // any other transaction type gives WorkOrderPlus.
                    case LineItemTypeEnum.WorkOrderStep:
                        if (TranType == RecordTypeEnum.WorkOrder)
                            return RecordTypeEnum.WorkOrder;
                        else
                            return RecordTypeEnum.WorkOrderPlus;
                    // Any LineItemType not listed, including the value left when Save creates no
                    // line, falls back to the generic LineItem.
                    default:
                        return RecordTypeEnum.LineItem;

                }

            }
        }
        public ErrorCodeEnum ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
        /// <summary>
        /// With id 0 the role check and item loading are both skipped, and Data holds only
        /// MinQuantity 0 and TransactionType. A non-zero id runs the role check first, then loads
        /// by TranType, then rounds.
        /// </summary>
        public void Add(int id, decimal? qty = null)
        {
            if (id != 0)
            {
                string errString = SessionHelper.GetCheckRoleAddOrEditMsg(AppSession.RoleId, false, TranType);
                // A non-empty message from the role check aborts the call by throwing, before Data
                // is replaced.
                if (errString.Length > 0)
                    throw new Exception(errString);
            }
            // MinQuantity starts at 0, so only the adjustment branch below opens Data to negative
            // quantities.
            Data = new ItemToAdd() { MinQuantity = 0 };

            Data.TransactionType = TranType;
            if (id != 0)
            {
                switch (TranType)
                {
                    case RecordTypeEnum.PurchaseOrder:
                    case RecordTypeEnum.VendorReturn:
                    case RecordTypeEnum.Receiver:
                        var purchasedoc = (PurchaseDoc)SessionHelper.GetDocFromSessionState(DocNo, TranType);
                        // When qty is null the purchase item is built with a quantity of 1, and
                        // Data.Quantity is then taken from the loaded item.
                        var Item = new ItemForPurchase(AppSession, purchasedoc.VendorRef.Id, purchasedoc.ExchangeRate, purchasedoc.LocationRef.Id, qty ?? 1);
                        Item.AppSession = AppSession;
                        Item.Load(id);
                        Data.Quantity = Item.Quantity;
                        // A missing purchase unit conversion rate is treated as 1, so quantities
                        // stay in the item's base unit.
                        Data.UomConversionRate = (Item.PurchaseUomConversionRate == null ? 1 : (decimal)Item.PurchaseUomConversionRate);

                        Data.UomRef = Item.PurchaseUomRef;

                        ReflectionHelper.CopyCommonProperties(Item, Data);
                        FillLotOrSerialIsRequired = false;
                        break;
                    case RecordTypeEnum.Adjustment:
                    case RecordTypeEnum.WorkOrderPlus:
                    case RecordTypeEnum.ValueAdjustment:
                    case RecordTypeEnum.Transfer:
                    case RecordTypeEnum.WorkOrder:
                        if (TranType == RecordTypeEnum.Adjustment)
                            Data.MinQuantity = -1 * Double.MaxValue;
                        var itemHasQty = new ItemHasQuantity();
                        itemHasQty.AppSession = AppSession;
                        itemHasQty.Load(id);
                        // A null qty defaults to 1. Cost starts from the item's standard cost and
                        // is rounded with the other values further down.
                        if (qty != null)
                            Data.Quantity = (decimal)qty;
                        else
                            Data.Quantity = 1;
                        Data.Cost = itemHasQty.StdCost;
                        ReflectionHelper.CopyCommonProperties(itemHasQty, Data);
                        // Lot or serial entry is required exactly when the loaded item tracks lots
                        // or serials.
                        FillLotOrSerialIsRequired = itemHasQty.TrackLotOrSerial;
                        break;
                    case RecordTypeEnum.ShipDoc:
                    case RecordTypeEnum.CustomerReturn:
                    case RecordTypeEnum.SalesOrder:
                    case RecordTypeEnum.Quote:
                    case RecordTypeEnum.RepairOrder:
                        SalesDoc salesdoc = (SalesDoc)SessionHelper.GetDocFromSessionState(DocNo, TranType);
                        // A missing currency or customer reference leaves the matching id at 0
                        // instead of failing on the null.
                        int pricelistId = 0;
                        if (salesdoc.CurrencyRef != null)
                            pricelistId = salesdoc.CurrencyRef.Id;
                        int custId = 0;
                        if (salesdoc.CustomerRef!=null)
                            custId = salesdoc.CustomerRef.Id;
                        var item = new RegularItemForSale(AppSession, custId, salesdoc.ExchangeRate, pricelistId, 0, TranType == RecordTypeEnum.RepairOrder);
                        item.Load(id);
                        item.IsLoaded = true;

                        // Repair orders ignore qty and set an estimated quantity of 1 on Data.
                        // Other sales types put qty, or 1, on the item, since Data.Quantity is not
                        // set directly in this branch.
                        if (TranType == RecordTypeEnum.RepairOrder)
                            Data.EstQuantity = 1;
                        else if (qty != null)
                            item.Quantity = (decimal)qty;
                        else
                            item.Quantity = 1;
                        // Only ship documents and customer returns ask for lots or serials;
                        // orders, quotes and repair orders leave the flag false.
                        if (TranType == RecordTypeEnum.ShipDoc || TranType == RecordTypeEnum.CustomerReturn)
                            FillLotOrSerialIsRequired = item.TrackLotOrSerial;
                        // As for purchases, a null sale unit conversion rate is treated as 1.
                        Data.UomConversionRate = (item.SaleUomConversionRate == null ? 1 : (decimal)item.SaleUomConversionRate);

                        Data.UomRef = item.SaleUomRef;

                        ReflectionHelper.CopyCommonProperties(item, Data);

                        break;
                    default:
                        throw new NotSupportedException();

                }

                // Price is rounded only when present, to the PriceDecimal preference (default 2).
                // Math.Round on decimals rounds midpoints to even, so 2.125 becomes 2.12 and
                // 12.3456 becomes 12.35.
                if (Data.Price != null)
                {
                    object decimalprice = SessionHelper.GetPrefValue("PriceDecimal", typeof(int), 2);
                    Data.Price = Math.Round((decimal)Data.Price, (int)decimalprice);
                }

                object decimalcost = SessionHelper.GetPrefValue("CostDecimal", typeof(int), 2);
                Data.Cost = Math.Round(Data.Cost, (int)decimalcost);
                // Amount is always rounded to 2 places, whatever the preferences say.
                if (Data.Amount != null)
                    Data.Amount = Math.Round((decimal)Data.Amount, 2);
                // Quantity and EstQuantity share the QtyDecimal preference (default 2), so 1.005
                // becomes 1.00 under midpoint-to-even.
                object decimalqty = SessionHelper.GetPrefValue("QtyDecimal", typeof(int), 2);
                Data.Quantity = Math.Round(Data.Quantity, (int)decimalqty);
                Data.EstQuantity = Math.Round(Data.EstQuantity, (int)decimalqty);
            }
        }
        /// <summary>
        /// Gets the document from session state, adds and saves a line built from Data through the
        /// method for TranType, and stores the document back. Returns the created line, or null
        /// when a repair or work order has no parent matching Data.ParentId.
        /// </summary>
        public LineItem Save()
        {
            LineItem li = null;
            // The document is dynamic, so the Add and Save calls made on doc itself are bound at
            // run time by the actual document type.
            dynamic doc = SessionHelper.GetDocFromSessionState(DocNo, TranType);

            switch (TranType)
            {
                case RecordTypeEnum.ShipDoc:
                case RecordTypeEnum.CustomerReturn:
                    ShipDocBase SOdoc = (ShipDocBase)doc;
                    SOdoc.AppSession = AppSession;
                    li = SOdoc.AddShipDocLineItem(Data.Id, Data.Quantity, Data.Price);
                    ShipDocLineItem sosdli = (ShipDocLineItem)li;
                    SOdoc.SaveShipDocLineItem(sosdli);
                    LineItemType = LineItemTypeEnum.Item;
                    dynamic shipDocService = DataServiceHelper.GetService(SOdoc.TranType, AppSession);
                    // The fill result is kept in ErrorCode, and the document is then saved through
                    // the service returned for its own TranType, cast to the matching concrete
                    // type.
                    ErrorCode = SOdoc.AttemptFill(sosdli, Data.Quantity);
                    if (SOdoc.TranType == RecordTypeEnum.ShipDoc)
                    {
                        shipDocService.Save((ShipDoc)doc);
                    }
                    else
                    {
                        shipDocService.Save((CustomerReturn)doc);
                    }
                    break;
                case RecordTypeEnum.SalesOrder:
                case RecordTypeEnum.Quote:
                    doc.AppSession = AppSession;
                    li = doc.AddRegularSalesOrderLineItem(Data.Id, Data.Quantity, Data.Price);
                    doc.SaveRegularSalesOrderLineItem((RegularSalesOrderLineItem)li);
                    break;
                case RecordTypeEnum.RepairOrder:
                    RepairOrder repairOrder = (RepairOrder)doc;
                    // The component is added only when a line item with Data.ParentId exists.
                    // Otherwise li stays null and LineItemType is left unchanged.
                    if (repairOrder.LineItems.FirstOrDefault(i => i.Id == Data.ParentId) != null)
                    {
                        var repairOrderItemCompService = new RepairOrderItemComponentService(AppSession);
                        repairOrder.AppSession = AppSession;
                        // Repair order components use EstQuantity, which Add sets to 1, rather
                        // than Data.Quantity.
                        RepairOrderItemComponent c = repairOrder.AddRepairOrderItemComponent(Data.Id, Data.ParentId, Data.EstQuantity);
                        c = repairOrder.SaveRepairOrderItemComponent(c);
                        LineItemType = LineItemTypeEnum.RepairOrderItemComponent;
                        li = c;
                    }
                    break;
                case RecordTypeEnum.PurchaseOrder:
                    doc.AppSession = AppSession;
                    li = doc.AddPurchaseOrderLineItem(Data.Id, Data.Quantity, Data.Cost);
                    doc.SavePurchaseOrderLineItem((PurchaseOrderLineItem)li);
                    LineItemType = LineItemTypeEnum.PurchaseOrderLineItem;
                    // Purchase orders are saved through their service but make no fill attempt, so
                    // ErrorCode keeps its earlier value.
                    dynamic purchaseOrderSvc = DataServiceHelper.GetService(doc.TranType, AppSession);
                    purchaseOrderSvc.Save((PurchaseOrder)doc);
                    break;
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.VendorReturn:
                    doc.AppSession = AppSession;
                    li = doc.AddReceiverLineItem(Data.Id, Data.Quantity, Data.Cost);
                    doc.SaveReceiverLineItem((ReceiverLineItem)li);
                    ReceiverBase RBdoc = (ReceiverBase)doc;
                    // Receivers and vendor returns try to fill the new line with the full quantity
                    // and record the result before saving through the service for the document's
                    // type.
                    ErrorCode = RBdoc.AttemptFill((ReceiverLineItem)li, Data.Quantity);
                    LineItemType = LineItemTypeEnum.ReceiverLineItem;
                    dynamic receiverSvc = DataServiceHelper.GetService(RBdoc.TranType, AppSession);
                    if (RBdoc.TranType == RecordTypeEnum.Receiver)
                    {
                        receiverSvc.Save((Receiver)doc);
                    }
                    else
                    {
                        receiverSvc.Save((VendorReturn)doc);
                    }
                    break;
                case RecordTypeEnum.Adjustment:
                    doc.AppSession = AppSession;
                    Adjustment adj = (Adjustment)doc;
                    li = adj.AddAdjustmentLineItem(Data.Id);
                    // Only a positive quantity is passed to SaveAdjustmentLineItem, and zero or
                    // negative passes null. A negative quantity, for example -3, is then filled
                    // with -3 and its result is kept in ErrorCode.
                    decimal? qty = null;
                    if (Data.Quantity > 0)
                        qty = Data.Quantity;
                    adj.SaveAdjustmentLineItem((AdjustmentLineItem)li, qty);
                    if (Data.Quantity < 0)
                    {
                        ErrorCode = adj.AttemptFill((AdjustmentLineItem)li, Data.Quantity);
                    }
                    LineItemType = LineItemTypeEnum.AdjustmentLineItem;
                    break;
                case RecordTypeEnum.Transfer:
                    Transfer tr = (Transfer)doc;
                    tr.AppSession = AppSession;
                    li = tr.AddTransferLineItem(Data.Id);
                    // Transfers pass the quantity straight to the save call and make no fill
                    // attempt.
                    tr.SaveTransferLineItem((TransferLineItem)li, Data.Quantity);
                    LineItemType = LineItemTypeEnum.TransferLineItem;
                    break;
                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.WorkOrderPlus:
                    WorkOrderBase repairOrder1 = (WorkOrderBase)doc;
                    // The component must belong to an existing step, whose location is used for
                    // the fill attempt. With no matching step nothing is added and null is
                    // returned.
                    WorkOrderStep workOrderStep = repairOrder1.Steps.FirstOrDefault(i => i.Id == Data.ParentId);
                    if (workOrderStep != null)
                    {
                        repairOrder1.AppSession = AppSession;
                        WorkOrderComponent component = repairOrder1.AddWorkOrderComponent(Data.Id, Data.ParentId, Data.Quantity);
                        repairOrder1.SaveWorkOrderComponent(component);
                        ErrorCode = repairOrder1.AttemptToFill(component, workOrderStep.LocationRef.Id, Data.Quantity);
                        LineItemType = LineItemTypeEnum.WorkOrderComponent;
                        li = component;
                    }
                    break;
                case RecordTypeEnum.ValueAdjustment:
                    doc.AppSession = AppSession;
                    ValueAdjustment valueAdj = (ValueAdjustment)doc;
                    int? locationId = null;
                    string lotOrSerialsNo = null;
                    // A location id of 0 and an empty lot or serial string are both passed as
                    // null, meaning none given.
                    if (Data.LocationRef != null && Data.LocationRef.Id != 0)
                        locationId = Data.LocationRef.Id;
                    if (!string.IsNullOrEmpty(Data.LotOrSerialNo))
                    {
                        lotOrSerialsNo = Data.LotOrSerialNo;
                    }
                    // Value adjustment lines take Data.Amount rather than a quantity and are not
                    // saved separately here. ItemionizeOperation makes Type report ItemionizerLi.
                    li = valueAdj.AddLineItem(Data.Id, Data.Amount, locationId, lotOrSerialsNo, null);
                    
                    LineItemType = LineItemTypeEnum.ItemionizeOperation;
                    break;
                default:
                    throw new NotSupportedException();

            }
            // The session reference is cleared before the document goes back into session state,
            // and each branch sets it again after the next retrieval. This also runs when no line
            // was created.
            doc.AppSession = null;
            SessionHelper.SaveDocInSessionState(doc);
            return li;
        }
        /// <summary>
        /// Filled only by the constructor for value adjustments, keyed by field name; the
        /// "LocationRef" entry lists active locations.
        /// </summary>
        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }
        /// <summary>
        /// Created only for sales orders and quotes; null for every other transaction type.
        /// </summary>
        public DisplayItemPrices ItemPricesWidget { get; set; }
        public List<PropertyUnit> PropertyUnits { get; set; }
    }
}
