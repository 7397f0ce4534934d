/*
 * Serves three JSON endpoints for line-item editing. CostPriceQuery picks its calculation by
 * transaction type and rounds the results to decimal places taken from session preferences.
 * QtyOrderedQuery converts a reorder-analysis quantity into a vendor quantity. getItemPrices
 * renders an item-price partial view to an HTML string. On an exception, CostPriceQuery and
 * getItemPrices log it and return a Notification instead of their normal payload, while
 * QtyOrderedQuery logs it and still returns its result object.
 */
using System;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using System.Web.UI;
using System.Web.UI.WebControls;
using FenneNix.Services;

namespace ELVODEX.Controllers
{
    public partial class lineitemController
    {
        public JsonResult CostPriceQuery(int itemId, decimal qty, int customerOrVendor, decimal convRate,
           int currencyId, decimal exchRate, int docNo, int tranType)
        {
            AppPageModel appModelInfo = null;
            CostPriceQueryResult results = new CostPriceQueryResult { Quantity = qty };
            try
            {
                // Quantity decimal places from preferences, defaulting to 2; it is used to round
                // the quantity after the switch.
                dynamic d = SessionHelper.GetPrefValue("QtyDecimal", typeof(int), 2);
                int decimalPlaces = 2;
                appModelInfo = new AppPageModel(true, false);
                // Transaction types not listed below fall through unchanged: the quantity stays as
                // passed in and CostPrice keeps its default before rounding.
                switch (EnumHelper<RecordTypeEnum>.ParseInt(tranType))
                {
                    case RecordTypeEnum.Invoice:
                    case RecordTypeEnum.Quote:
                    case RecordTypeEnum.SalesDelivery:
                    case RecordTypeEnum.SalesOrder:
                        // Sales documents round the price to the price-decimal preference and
                        // treat customerOrVendor as the customer.
                        decimalPlaces = SessionHelper.GetPrefValue("PriceDecimal", typeof(int), 2);
                        PriceLevelHelper priceHelper = new PriceLevelHelper(appModelInfo.AppSession);
                        results.Quantity = qty;
                        // The price is looked up with the quantity converted through convRate by
                        // GetSaveQty.
                        results.CostPrice = priceHelper.GetPrice(itemId, ConversionsHelper.GetSaveQty(convRate, qty), customerOrVendor, convRate, currencyId, exchRate);
                        break;
                    // For purchase orders customerOrVendor is the vendor; only the quantity is
                    // recalculated, and CostPrice is left unset here.
                    case RecordTypeEnum.PurchaseOrder:
                        decimalPlaces = SessionHelper.GetPrefValue("CostDecimal", typeof(int), 2);
                        ItemVendorService service = new ItemVendorService(appModelInfo.AppSession);
                        results.Quantity = service.GetVendorQuantity(itemId, customerOrVendor, qty, convRate);
                        break;

                }
                // Math.Round on decimal defaults to banker's rounding, so with 2 places 3.456
                // becomes 3.46 but 2.345 becomes 2.34.
                results.Quantity = Math.Round(results.Quantity, d);
                results.CostPrice = Math.Round(results.CostPrice, decimalPlaces);
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                // The Notification replaces the results payload, so the client must handle either
                // shape.
                Notification n = new Notification() { Message = exc.Message, Layout = LayoutEnum.None };
                return Json(n, JsonRequestBehavior.AllowGet);
            }
            return Json(results, JsonRequestBehavior.AllowGet);
        }
        public JsonResult QtyOrderedQuery(int roariid, decimal qty)
        {
            ReorderAnalysisResultItem data = null;
            ReorderAnalysisResultItem item = null;
            try
            {
                SessionInfo info = SessionHelper.GetSessionInfo();
                ReorderAnalysisResultItemService _Service = new ReorderAnalysisResultItemService(info);
                // Loads the reorder-analysis row by id to get its item, vendor and conversion
                // rate.
                item = _Service.Load(roariid);
                // Without a vendor, the order quantity stays exactly as requested.
                data = new ReorderAnalysisResultItem { OrderQuantity = qty };
                // With a vendor, the quantity is converted using the row's item, vendor and UOM
                // conversion rate, not values from the request.
                if (!item.VendorRef.IsNullOrZero())
                {
                    ItemVendorService service = new ItemVendorService(info);

                    int itemId = item.ItemRef.Id;
                    int vendorId = item.VendorRef.Id;
                    decimal conv = item.UomConversionRate;
                    data.OrderQuantity = service.GetVendorQuantity(itemId, vendorId, qty, conv);

                }
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                Notification n = new Notification() { Message = exc.Message, Layout = LayoutEnum.None };
            }
            // data may be null if loading failed; Account2Quantity always echoes the input qty
            // unchanged.
            var result = new
            {
                data = data,
                Account2Quantity = qty
            };

            return Json(result, JsonRequestBehavior.AllowGet);
        }
        public JsonResult getItemPrices(int itemId, decimal qty, decimal convRate,
            int currencyId, decimal exchRate, int docNo, int tranType)
        {
            Notification n = null;
            string content = "";
            try
            {
                // The document is taken from session state by number and type and supplies the
                // customer used for pricing.
                SalesOrderBase doc = SessionHelper.GetDocFromSessionState(docNo, EnumHelper<RecordTypeEnum>.ParseInt(tranType));
                AppPageModel appModelInfo = new AppPageModel(true, false);

                DisplayItemPrices prices = new DisplayItemPrices
                {
                    IsDynamic = true,
                    ItemRef = new EntityRef { Id = itemId },
                    ExchangeRate = exchRate,
                    CurrencyRef = new EntityRef { Id = currencyId },
                    Quantity = qty,
                    UomConversionRate = convRate,
                    CustomerRef = doc.CustomerRef

                };

                // The partial view is rendered on the server and sent back as a JSON string of
                // HTML.
                content = RenderPartialViewToString("~/Views/Shared/_itemPrices.cshtml", prices);
            }
            catch (Exception exc)
            {
                Loggers.ApplicationLogger.Error(exc, exc.Message);
                n = new Notification { Message = exc.Message, Layout = LayoutEnum.None };
            }
            // n is set only in the catch block, so a non-null value means the rendering failed.
            if (n != null)
            {
                return Json(n, JsonRequestBehavior.AllowGet);
            }
            return Json(content, JsonRequestBehavior.AllowGet);
        }


    }

}
