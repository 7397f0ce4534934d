/*
 * Holds compile-time string constants: a relative configuration path, platform identifiers, table
 * and field names, and templates for last-sync setting names. Because they are const, their values
 * are copied into calling assemblies at compile time, so changing one means rebuilding those
 * callers.
 */
namespace EcomIntegrator
{
    public static class LocalStrings
    {
        /// <summary>
        /// Relative path with forward slashes; its middle segment repeats the text of
        /// AllOrdersIntegrator as a separate literal, so editing one leaves the other unchanged.
        /// </summary>
        public const string configurationFilename = "CalteZo/All Orders Integrator/Config.xml";
        public const string Fullname = "FullName";
        public const string Name = "Name";

        /// <summary>
        /// Each platform value spells exactly its own identifier, including BVCommereceAED, so
        /// nameof and the value give identical text.
        /// </summary>
        public const string MagentoV2 = "MagentoV2";
        public const string Volusion = "Volusion";
        public const string Magento = "Magento";
        public const string ThreeDCart = "ThreeDCart";
        public const string BVCommereceAED = "BVCommereceAED";
        public const string Bigcommerce = "Bigcommerce";
        public const string Shopify = "Shopify";
        public const string Yahoo = "Yahoo";
        public const string WooCommerce = "WooCommerce";
        public const string Salesforce = "Salesforce";

        public const string ShipDocTable = "tblShipDoc";
        public const string ShipMethod = "ShipMethod";
        public const string PaymentMethod = "PaymentMethod";
        public const string Term = "Term";
        public const string DiscountTable = "ItemDiscount";

        public const string AllOrders = "All Orders";
        public const string AllOrdersIntegrator= "All Orders Integrator";

        /// <summary>
        /// Each template has one {0} placeholder, so string.Format(LastPriceSyncName, "Shopify")
        /// yields "LastShopifyPriceSyncDate"; LastPriceLevelMembershipSyncName produces a
        /// CustomerGroupMembership key.
        /// </summary>
        public const string LastPriceSyncName = "Last{0}PriceSyncDate";
        public const string LastItemSyncName = "Last{0}ItemSyncDate";
        public const string LastOrderStatusSyncName = "Last{0}OrderStatusSyncDate";
        public const string LastIemExportSyncName = "Last{0}ItemExportSyncDate";
        public const string LastCustomerSyncName = "Last{0}CustomerSyncDate";
        public const string LastPriceLevelMembershipSyncName = "Last{0}CustomerGroupMembershipSyncDate";

        public const string AccountsReceivableTermType = "Accounts Receivable (No Cash Payments)";


        public const string ConnectionStrings = "connectionStrings";
        public const string Default = "Default";
        public const string Tax = "Tax";
        public const string CustomerPO = "Customer PO";
        public const string ItemInventory = "ItemInventory";
        public const string NCField = "NCField";
    }
}
