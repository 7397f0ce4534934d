/*
 * Builds a StyleDoc for one style item in the context of a transaction. It loads the style by its
 * item id and takes the unit of measure from a purchase or sale view of the item. It then loads
 * the style's matrix rows and converts cost or price into the transaction's unit and currency.
 * Finally it attaches the style's attributes. The inherited single-id Load and Save throw, so only
 * the extended Load can be used.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using Newtonsoft.Json;
    using FenneNix.Resources;

    public class StyleDocService : DataServiceAttributes<StyleDoc>
    {
        public StyleDocService(SessionInfo session) : base(session, "tblStyle", "StyleID", RecordTypeEnum.Style, true)
        {
        }

        public StyleDoc Load(int itemId, decimal qty, int customerOrVendorId, RecordTypeEnum tranType, int currencyId = 0, decimal exchRate = 1, bool IsNew = false)
        {
            // The style is found by the inventory item it is linked to, not by StyleID.
            StyleDoc style = Load(" where StyleItemID = " + itemId);

            // Purchase orders take the item's purchase unit and conversion rate. Every other type,
            // including receivers and vendor returns, takes the sale unit.
            if (tranType == RecordTypeEnum.PurchaseOrder)
            {
                var proxyStyleItem = new ItemForPurchase(AppSession, customerOrVendorId, exchRate, SystemConsts.DefaultLocation, qty);
                proxyStyleItem.Load(itemId);
                style.UomConversionRate = (decimal)proxyStyleItem.PurchaseUomConversionRate;
                style.UomRef = proxyStyleItem.PurchaseUomRef;
            }
            else
            {
                var proxyStyleItem = new RegularItemForSale(AppSession, customerOrVendorId, exchRate, currencyId);
                proxyStyleItem.Load(itemId);
                style.UomConversionRate = (decimal)proxyStyleItem.SaleUomConversionRate;
                style.UomRef = proxyStyleItem.SaleUomRef;
            }


            var service = new DataServiceAttributes<StyleItemDoc>(AppSession, "tblStyleMatrix", "StyleMatrixID", RecordTypeEnum.StyleItem, true);
            // The matrix service shares this service's DB, so its query runs on the same context.
            service.DB = DB;
            style.Items = service.List(service.BuildLoadSQL(new StyleItemDoc()) + " where tblStyleMatrix.StyleID = " + style.Id);

            // For new lines, inactive variations are dropped. If none are left, the method throws
            // StyleHasNoItems.
            if (IsNew)
            {
                style.Items = style.Items.Where(x => x.IsActive).ToList();

                if (style.Items.Count == 0)
                {
                    throw new Exception(ValidationErrors.StyleHasNoItems);
                }
            }

            // Purchase-side types convert only costs, for the style and for each item; prices are
            // left as stored.
            if (tranType == RecordTypeEnum.PurchaseOrder || tranType == RecordTypeEnum.Receiver || tranType == RecordTypeEnum.VendorReturn)
            {
                style.Cost = ConversionsHelper.GetDisplayAmount(style.UomConversionRate, style.Cost, exchRate);
                foreach (StyleItemDoc item in style.Items)
                {
                    item.Cost = ConversionsHelper.GetDisplayAmount(style.UomConversionRate, (decimal)item.Cost, exchRate);
                }
            }
            else
            {
                var proxyStyleUomHelper = new PriceLevelHelper(AppSession);
                var priceLevelHelper = new PriceLevelHelper(AppSession);

                style.Price = priceLevelHelper.GetPrice(itemId, qty, customerOrVendorId,
                    style.UomConversionRate, currencyId, exchRate);

                style.StdPrice = ConversionsHelper.GetDisplayAmount(style.UomConversionRate, style.StdPrice, exchRate);

                // The ratio of the price-level price to the standard price is applied to every
                // item price. For example, StdPrice 20 and Price 15 give 0.75, so an item price of
                // 24 becomes 18 before unit and currency conversion. The ratio stays 1 when either
                // price is zero.
                decimal exchRateForStyleItems = 1;
                if (style.StdPrice != 0 && style.Price != 0) 
                    exchRateForStyleItems = style.Price / style.StdPrice;

                foreach (StyleItemDoc item in style.Items)
                {
                    item.Price = ConversionsHelper.GetDisplayAmount(style.UomConversionRate, (decimal)item.Price * exchRateForStyleItems,
                        exchRate);
                }
            }

            var svc = new StyleAttributeService(AppSession);
            style.Attributes = svc.LoadByStyleId(style.Id, true);



            return style;
        }

        /// <summary>
        /// Throws, so the single-id load path cannot be used for StyleDoc.
        /// </summary>
        public override StyleDoc Load(int id)
        {
            throw new Exception("This load method has been overriden");
        }

        public override StyleDoc Save(StyleDoc data)
        {
            throw new Exception("This load method has been overriden");
        }
    }
}
