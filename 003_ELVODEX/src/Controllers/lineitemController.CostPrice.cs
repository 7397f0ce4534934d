/*
 * Works out the quantity and price or cost to show for one line of a document held in session
 * state, and returns them as JSON that may be fetched with GET. The record type picks the branch.
 * Sales types (SHIP, INVC, RTCR) may cap the quantity against a linked document and choose a
 * price. POD runs the quantity through vendor quantity lookups. RCVR may cap the quantity against
 * its linked document. Both values are rounded by decimal-place preferences at the end, and any
 * exception returns a Notification holding the message in place of the result.
 */
using FenneNix;
using System;
using System.Linq;
using System.Web.Mvc;
using FenneNix.Resources;
using static FenneNix.Loggers;

namespace ELVODEX.Controllers
{
    public partial class lineitemController : RenderToStringController
    {
        #region Methods
        #region Cost Price

        public JsonResult CostPriceQueryDoc(
          int tranType,
          int docNo,
          int lineId,
          decimal qty,
          int? dateid,
          int? fbid,
          decimal? pricecost)
        {
            Notification notification = null;
            AppPageModel appPageModel  = null;
            // Quantity starts as qty, so record types the switch does not handle, and RCVR without
            // its preference, send the input quantity back unchanged; CostPrice stays 0 outside
            // the sales branch.
            CostPriceQueryResult costPriceQueryResult = new CostPriceQueryResult()
            {
                Quantity = qty
            };

            try
            {
                // Read as dynamic from preferences with a default of 2; the final Math.Round call
                // binds at runtime on this value.
                dynamic quantityDecimals = SessionHelper.GetPrefValue("QtyDecimal", typeof(int), 2, null);
                // Types that never set this round the price to 2 places.
                int priceDecimals = 2;
                bool hasVolumeDiscount;
                decimal exchangeRate;
                int currencyId;
                dynamic lineItem = null;
                appPageModel = new AppPageModel(true, false);
                RecordTypeEnum recordType = EnumHelper<RecordTypeEnum>.ParseInt(tranType);
                // The document is the copy kept in session, found by number and type, so results
                // reflect unsaved edits on it.
                dynamic docFromSessionState = SessionHelper.GetDocFromSessionState(docNo, recordType);
                switch (recordType)
                {
                    case RecordTypeEnum.SHIP:
                    case RecordTypeEnum.INVC:
                    case RecordTypeEnum.RTCR:
                        priceDecimals = SessionHelper.GetPrefValue("PriceDecimal", typeof(int), 2, null);
                        PriceLevelHelper priceLevelHelper = new PriceLevelHelper(appPageModel.AppSession);
                        int customerId = ((SalesDoc)docFromSessionState).CustomerRef.Id;
                        exchangeRate = ((SalesDoc)docFromSessionState).ExchangeRate;
                        currencyId = ((SalesDoc)docFromSessionState).CurrencyRef != null ? ((SalesDoc)docFromSessionState).CurrencyRef.Id : 0;
                        int itemId;
                        // Shipping documents expose ShipDocLineItems, and the other sales types
                        // are read as sales orders; First throws when no line has lineId, which
                        // ends in the catch below.
                        if (!(docFromSessionState is ShipDocBase))
                        {
                            lineItem = Enumerable.First<SalesOrderLineItem>(Enumerable.Where<SalesOrderLineItem>(((SalesOrderBase)docFromSessionState).GetSalesOrderLineItems(), i => i.Id == lineId));
                            itemId = ((SalesOrderLineItem)lineItem).ItemRef.Id;
                        }
                        else
                        {
                            lineItem = Enumerable.First<ShipDocLineItem>(Enumerable.Where<ShipDocLineItem>(((ShipDocBase)docFromSessionState).GetShipDocLineItems(), i => i.Id == lineId));
                            itemId = ((ShipDocLineItem)lineItem).ItemRef.Id;
                        }
                        decimal conversionRate = lineItem.UomConversionRate;
                        costPriceQueryResult.Quantity = qty;
                        hasVolumeDiscount = priceLevelHelper.ItemHasVolumeDiscount(itemId);
                        if (recordType == RecordTypeEnum.SHIP)
                        {
                            ShipDocLineItem shipDocLineItem = (ShipDocLineItem)lineItem;
                            // A shipping line linked to another document (DocNo not 0) never gets
                            // a volume-discount price and falls back to pricecost or the line
                            // price.
                            if (hasVolumeDiscount && shipDocLineItem.LinkedInfo.DocNo != 0)
                                hasVolumeDiscount = false;
                            if (shipDocLineItem.LinkedInfo.DocNo != 0 && SessionHelper.GetPrefValue("DenyMoreThanOrdered", typeof(bool), false, null))
                            {
                                decimal quantityUnfilled = shipDocLineItem.LinkedInfo.QuantityUnfilled;
                                decimal quantity = shipDocLineItem.Quantity;
                                dynamic service;
                                // With fbid, the line quantity is replaced by the absolute
                                // quantity of that fill record, loaded from the lot/serial service
                                // when the line tracks lots or serials.
                                if (fbid.HasValue)
                                {
                                    service = !shipDocLineItem.TrackLotOrSerial ? DataServiceHelper.GetService(RecordTypeEnum.FILL, appPageModel.AppSession) : DataServiceHelper.GetService(RecordTypeEnum.LOTF, appPageModel.AppSession);
                                    quantity = Math.Abs(service.Load(fbid.Value).Quantity);
                                }
                                // The allowed total is unfilled plus the line's current quantity;
                                // for example, unfilled 5, quantity 3 and qty 10 give 5+3-10 = -2,
                                // so Quantity becomes 10-2 = 8 and a warning is set.
                                if (quantityUnfilled + quantity - qty < 0.0M)
                                {
                                    costPriceQueryResult.Quantity = qty + (quantityUnfilled + quantity - qty);
                                    costPriceQueryResult.Warning = ValidationErrors.FilledGreaterThanOrdered;
                                }
                            }
                        }
                        // Price order: volume-discount price for the UOM-converted saved quantity,
                        // else the caller's pricecost, else the line's stored Price.
                        if (hasVolumeDiscount)
                            costPriceQueryResult.CostPrice = priceLevelHelper.GetPrice(itemId, ConversionsHelper.GetSaveQty(conversionRate, qty), customerId, conversionRate, currencyId, exchangeRate);
                        else if (pricecost.HasValue)
                            costPriceQueryResult.CostPrice = pricecost.Value;
                        else
                            costPriceQueryResult.CostPrice = lineItem.Price;
                        break;
                    case RecordTypeEnum.POD:
                        priceDecimals = SessionHelper.GetPrefValue("CostDecimal", typeof(int), 2, null);
                        int vendorId = ((PurchaseDoc)docFromSessionState).VendorRef.Id;
                        exchangeRate = ((PurchaseDoc)docFromSessionState).ExchangeRate;
                        ItemVendorService itemVendorService = new ItemVendorService(appPageModel.AppSession);
                        lineItem = Enumerable.First<PurchaseOrderLineItem>(Enumerable.Where<PurchaseOrderLineItem>(((PurchaseOrder)docFromSessionState).GetPurchaseOrderLineItems(), i => i.Id == lineId));
                        int purchaseItemId = lineItem.ItemRef.Id;
                        decimal uomConversionRate = lineItem.UomConversionRate;
                        decimal dateQuantity = 0.0M;
                        if (dateid.HasValue)
                        {
                            if (dateid.Value != 0)
                                dateQuantity = Enumerable.FirstOrDefault<PurchaseOrderLineItemDate>(Enumerable.Where<PurchaseOrderLineItemDate>(((PurchaseOrderLineItem)lineItem).Dates, l => l.Id == dateid)).Quantity;
                            qty = lineItem.Quantity - dateQuantity + qty;
                        }
                        // The whole-line quantity goes through the vendor quantity lookup for this
                        // item, vendor and UOM rate.
                        decimal existingVendorQty = itemVendorService.GetVendorQuantity(purchaseItemId, vendorId, qty, uomConversionRate);
                        if (dateid.HasValue && docFromSessionState is PurchaseOrderBase)
                            costPriceQueryResult.Quantity = existingVendorQty - lineItem.Quantity + dateQuantity;
                        else
                            costPriceQueryResult.Quantity = itemVendorService.GetVendorQuantity(purchaseItemId, vendorId, existingVendorQty, uomConversionRate);
                        break;
                    case RecordTypeEnum.RCVR:
                        priceDecimals = SessionHelper.GetPrefValue("CostDecimal", typeof(int), 2, null);
                        // Receiver quantity is checked only when this preference is on; the cap
                        // works as in shipping, but the loaded fill quantity is used as it is,
                        // without Math.Abs.
                        if (SessionHelper.GetPrefValue("DenyReceivingMoreThanOrdered", typeof(bool), false, null))
                        {
                            lineItem = Enumerable.First<ReceiverLineItem>(Enumerable.Where<ReceiverLineItem>(((ReceiverBase)docFromSessionState).GetReceiverLineItems(), i => i.Id == lineId));
                            ReceiverLineItem receiverLineItem = (ReceiverLineItem)lineItem;
                            if (receiverLineItem.LinkedInfo.DocNo != 0)
                            {
                                decimal quantityUnfilled = receiverLineItem.LinkedInfo.QuantityUnfilled;
                                decimal quantity = receiverLineItem.Quantity;
                                dynamic service;
                                if (fbid.HasValue)
                                {
                                    service = !receiverLineItem.TrackLotOrSerial ? DataServiceHelper.GetService(RecordTypeEnum.FILL, appPageModel.AppSession) : DataServiceHelper.GetService(RecordTypeEnum.LOTF, appPageModel.AppSession);
                                    quantity = service.Load(fbid.Value).Quantity;
                                }
                                if (quantityUnfilled + quantity - qty < 0.0M)
                                {
                                    costPriceQueryResult.Quantity = qty + (quantityUnfilled + quantity - qty);
                                    costPriceQueryResult.Warning = ValidationErrors.FilledGreaterThanOrdered;
                                }
                            }
                            break;
                        }
                        break;
                }
                // Math.Round on decimals rounds midpoints to even by default, so 2.345 at 2 places
                // gives 2.34.
                costPriceQueryResult.Quantity = Math.Round(costPriceQueryResult.Quantity, quantityDecimals);
                costPriceQueryResult.CostPrice = Math.Round(costPriceQueryResult.CostPrice, priceDecimals);
            }
            catch (Exception ex)
            {
                // The client gets a Notification with no layout in place of the result object, so
                // the caller has to tell the two JSON shapes apart.
                ApplicationLogger.Error(ex, ex.Message);
                notification = new Notification()
                {
                    Message = ex.Message,
                    Layout = LayoutEnum.None
                };
                return this.Json(notification, JsonRequestBehavior.AllowGet);
            }
            return this.Json(costPriceQueryResult, JsonRequestBehavior.AllowGet);
        }

        #endregion
        #endregion
    }
}
