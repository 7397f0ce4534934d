using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using FenneNix.Resources;

namespace FenneNix.EcommerceIntegration
{
    public static class Extensions
    {
        public static void Save(this IntegratorConfiguration configuration, string id)
        {
            var fileInfo = ConfigFileFinder.GetConfigFilename(id);
            var fileName = Path.GetDirectoryName(fileInfo);
            if (!Directory.Exists(fileName))
            {
                Directory.CreateDirectory(fileName);
            }
            var serializer = new XmlSerializer(typeof(IntegratorConfiguration));
            using (var filestream = new FileStream(fileInfo,
                FileMode.Create, FileAccess.ReadWrite))
            {
                serializer.Serialize(filestream, configuration);
            }
        }

        public static string SafeSubstring(this string input, int length)
        {
            return input.SafeSubstring(0, length);
        }

        public static string SafeSubstring(this string input, int startIndex, int length)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;
            return input.Length >= startIndex + length ? input.Substring(startIndex, length) : input.Length > startIndex ? input.Substring(startIndex) : string.Empty;
        }

        public static string GetTitle(this Address address, AddressIdentifiers? identifier)
        {
            var title = string.Empty;
            if (address != null && identifier == AddressIdentifiers.StreetAddress)
                return address.AddressLines.FirstOrDefault().ToString();

            return title.SafeSubstring(50);

        }

        public static string GetTitle(this Customer customer, CustomerIdentifiers identifier)
        {
            var title = string.Empty;
            var firstNameLastName = string.Join(" ", string.IsNullOrWhiteSpace(customer.FirstName) ? string.Empty : customer.FirstName.Trim(), string.IsNullOrWhiteSpace(customer.LastName) ? string.Empty : customer.LastName.Trim());
            var lastNameFirstName = string.Join(", ", string.IsNullOrWhiteSpace(customer.LastName) ? string.Empty : customer.LastName.Trim(), string.IsNullOrWhiteSpace(customer.FirstName) ? string.Empty : customer.FirstName.Trim());
            switch (identifier)
            {
                case CustomerIdentifiers.FirstAndLastName:
                    title = firstNameLastName;
                    break;
                case CustomerIdentifiers.CompanyName:
                    title = customer.CompanyName;
                    break;
                default:
                    title = lastNameFirstName;
                    break;
            }
            if (string.IsNullOrWhiteSpace(title) || string.IsNullOrEmpty(title))
                title = customer.CompanyName;
            return title.SafeSubstring(41);
        }
        
        public static IList<string> BubbleUpValuesAndPad(this IList<string> input, int padLength, bool bubbleUp)
        {
            var result = new List<string>(input);
            if (bubbleUp)
            {
                string str = '¶'.ToString();
                input.ToList().ForEach(x => x = (x ?? string.Empty).Trim());
                var concatenated = string.Join(str, input.Select(x => string.IsNullOrWhiteSpace(x) ? string.Empty : x));
                var spitted = new List<string>(concatenated.Split(new[] { str }, StringSplitOptions.RemoveEmptyEntries));
                spitted.ForEach(x => x.SafeSubstring(41));
                result = spitted;
            }

            while (result.Count() < padLength)
                result.Add(string.Empty);

            return result;

        }

        public static string GetAOSalesTax(this ICollection<ItemSalesTaxMapping> mapping, string cartName, string cartState)
        {

            var result = string.Empty;

            if (!mapping.Any(MatchByState(cartState)))
                return result;

            result = mapping.Where(MatchByState(cartState)).FirstOrDefault().AllOrdersItemSalesTax;

            return result;
        }

        private static Func<ItemSalesTaxMapping, bool> MatchByState(string cartState)
        {
            return x => x.CartState == cartState;
        }

        public static string GetTaxState(this Customer customer, AddressType identifier)
        {
            var taxState = string.Empty;
            if (customer == null) return taxState;
            switch (identifier)
            {
                case AddressType.BillingAddress:
                    taxState = (customer.Billing != null ? customer.Billing : new Address()).State;
                    break;
                case AddressType.ShippingAddress:
                    taxState = (customer.Shipping != null ? customer.Shipping : new List<Address>()).FirstOrDefault() != null ? (customer.Shipping != null ? customer.Shipping : new List<Address>()).FirstOrDefault().State : new Address().State;
                    break;
            }


            return taxState;
        }

        public static string GetAOShipMethodNameFromMapping(this ValueMappingOptions mapping, string cartMethod, string cartName, string defaultMethod)
        {

            var result = string.Empty;

            if (!mapping.ShippingMapping.Any(MatchByCartMethod(cartMethod)))
                return defaultMethod;

            result = mapping.ShippingMapping.Where(MatchByCartMethod(cartMethod)).FirstOrDefault().AllOrdersShippingMethod;

            return result;
        }

        private static Func<ShippingMapping, bool> MatchByCartMethod(string cartMethod)
        {
            return x => string.Compare(x.CartShippingMethodID, cartMethod, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static ShippingMapping GetCartShipMethodMapping(this ValueMappingOptions mapping, string AOMethod)
        {
            var result = new ShippingMapping();
            if (!mapping.ShippingMapping.Any(MatchByShippingMethod(AOMethod)))
                return null;

            result = mapping.ShippingMapping.Where(MatchByShippingMethod(AOMethod)).FirstOrDefault();

            return result;
        }
        private static Func<ShippingMapping, bool> MatchByShippingMethod(string AOMethod)
        {
            return x => string.Compare(x.AllOrdersShippingMethod, AOMethod, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static string GetInformation(this Item item)
        {
            return string.Format(" item name [{0}] with description [{1}], quantity [{2}] and price [{3}] ", item.Name, item.Description, item.Quantity, item.Price);
        }

        public static PaymentMapping GetAOPaymentMapping(this ICollection<PaymentMapping> mapping, string cartMethodID, string cartName, string defaultMethod, string defaultTerms)
        {
            return mapping.Any(MatchByCartPaymentMethod(cartMethodID)) ?
                mapping.Where(MatchByCartPaymentMethod(cartMethodID)).First() :
                new PaymentMapping() { AllOrdersPaymentMethod = defaultMethod, AllOrdersTerms = defaultTerms };
        }

        private static Func<PaymentMapping, bool> MatchByCartPaymentMethod(string cartMethodID)
        {
            return x => x.CartPaymentMethod == cartMethodID;
        }
    }

    public class IntegratorConfiguration
    {
        [XmlAttribute]
        public string Version = new Version(1, 0, 0, 3).ToString();
        public AllOrdersOptions AOOptions { get; set; }
        public WebServiceOptions WSOptions { get; set; }
        public WebServiceValueOptions WSValueOptions { get; set; }
        public DatabaseMappingOptions DBMappingOptions { get; set; }
        public ValueMappingOptions ValueOptions { get; set; }
        public DefaultOptions DefaultOptions { get; set; }
        public ScheduleOptions ScheduleOptions { get; set; }
        public HiddenOptions HiddenOptions { get; set; }

        public IntegratorConfiguration()
        {
            AOOptions = new AllOrdersOptions();
            WSOptions = new WebServiceOptions();

            WSValueOptions = new WebServiceValueOptions();
            DBMappingOptions = new DatabaseMappingOptions();

            ValueOptions = new ValueMappingOptions();

            DefaultOptions = new DefaultOptions();

            ScheduleOptions = new ScheduleOptions();



        }
    }

    public class AllOrdersOptions
    {
        public string AOUser { get; set; }
        public string AOPassword { get; set; }
        public string Cartname { get; set; }
        public string CompanyFile { get; set; }
        public string ImportSalesOrdersStatus { get; set; }
        public Collection<Operations> Operations { get; set; }

        public DateTime ImportSalesOrdersFrom { get; set; }

        public DateTime ImportSalesOrdersTo { get; set; }

        public DateTime LastItemSyncDateForThisCart { get; set; }

        public DateTime LastOrderStatusSyncDateForThisCart { get; set; }

        public DateTime LastItemExportSyncDateForThisCart { get; set; }

        public DateTime LastCustomerSyncDateForThisCart { get; set; }

        public DateTime LastPriceSyncDateForThisCart { get; set; }

        public DateTime LastCustomerGroupMembershipSyncDateForThisCart { get; set; }

        public bool ImportSOAsShipDoc { get; set; }

        public bool CreateMissingItems { get; set; }

        public bool LastNameFirst { get; set; }

        public bool AlwaysUniqueCust { get; set; }
        public string NewStatusForImportedSalesOrders { get; set; }

        public string SelbeRelImportSalesOrdersStatus { get; set; }

        public string SelbeRelNewStatusForImportedSalesOrders { get; set; }


        public bool SelbeRelImportTransactionDetails { get; set; }

        public bool PaymentMethodOverride { get; set; }
        public string ForeignCustomerType { get; set; }
        public string DomesticCountry { get; set; }

        public bool CustomerTypeIntoClass { get; set; }

        public bool CustomerTermsIntoPaymentMethod { get; set; }

        public bool IncludeBlankCompanyNameInAddresses { get; set; }

        public AllOrdersOptions()
        {
            Operations = new Collection<Operations>();
        }
        public string txtYhPath { get; set; }

        public bool IsConnectionTested { get; set; }
    }

    public class WebServiceOptions
    {
        public string webAddress { get; set; }

        public string webUser { get; set; }

        public string webPassword { get; set; }

        public string webUserKey { get; set; }

        public string webStoreId { get; set; }

        public string storeUrl { get; set; }

        public bool UseAdvancedAPI { get; set; }

        public bool IsMagentoV2x { get; set; }

    }

    public class HiddenOptions
    {
        public bool SalesIgniterMagePlugin { get; set; }

        public string SalesIgniterUnavailableLocation { get; set; }

        public string SalesIgniterUnavailableBin { get; set; }

        public string SalesIgniterConsignmentLocation { get; set; }

        public string SalesIgniterConsignmentBin { get; set; }

        public string SalesIgniterAdjustmentAccount { get; set; }

        public string SalesIgniterConsignmentAdjustmentAccount { get; set; }

        public string SalesIgniterIsConsignmentAdjustmentField { get; set; }

        public bool SalesIgniterConsignmentAdjustmentNCOnly { get; set; }

        public string SalesIgniterSalesOrderItemSerCust { get; set; }

        public string SalesIgniterSalesOrderItemCust { get; set; }

        public string SalesIgniterSalesOrderMaintenanceItem { get; set; }

        public string InventoryLocationFilter { get; set; }

        public string SalesIgniterDefaultWeight { get; set; }

        public string SalesIgniterAdjustmentItemOrderId { get; set; }

        public Collection<SalesIgniterProxyItem> SalesIgniterProxyItem { get; set; }

        public bool MageOptionInName { get; set; }


        public string GiftCardPaymentMethod { get; set; }

        public HiddenOptions()
        {
            SalesIgniterProxyItem = new Collection<SalesIgniterProxyItem>();
        }
    }

    public class SalesIgniterProxyItem
    {
        public string AllOrdersItemName { get; set; }

        public string CartProductType { get; set; }

        public string CartGroupId { get; set; }
    }

    public class DatabaseMappingOptions
    {
        public ShipDocMappingOptions ShipDocOptions { get; set; }
        public SalesOrderMappingOptions SOOptions { get; set; }
        public ItemExportMappingOptions ItemExportOptions { get; set; }

        public DatabaseMappingOptions()
        {
            ShipDocOptions = new ShipDocMappingOptions();
            SOOptions = new SalesOrderMappingOptions();
            ItemExportOptions = new ItemExportMappingOptions();
        }

    }
    public class ShipDocMappingOptions
    {
        public string CustomCartIsShipped { get; set; }

    }
    public class ItemExportMappingOptions
    {
        public string CustomItemDoNotExport { get; set; }

        public string CustomCategoryField { get; set; }

        public string CustomSubCategoryField { get; set; }

        public string CustomItemCartId { get; set; }

    }
    public class SalesOrderMappingOptions
    {
        public string OrderSource { get; set; }

        public string OrderNumber { get; set; }

        public string OrderName { get; set; }

        public string CustomCartSOIID { get; set; }
        public string CustomCartSOIItemID { get; set; }

        public string CartItemName { get; set; }

    }
    public class ValueMappingOptions
    {
        public Collection<CartMapping> CartMapping { get; set; }

        public Collection<ShippingMapping> ShippingMapping { get; set; }

        public Collection<PaymentMapping> PaymentMapping { get; set; }

        public Collection<PriceLevelMapping> PriceLevelMapping { get; set; }

        public Collection<PriceLevelMembershipMapping> PriceLevelMembershipMapping { get; set; }

        public Collection<PriceLevelMembershipExpirationMapping> PriceLevelMembershipExpirationMapping { get; set; }

        public Collection<ItemSalesTaxMapping> ItemSalesTaxMapping { get; set; }

        public Collection<SpecificLocation> SpecificLocation { get; set; }

        public ValueMappingOptions()
        {
            CartMapping = new Collection<CartMapping>();
            ShippingMapping = new Collection<ShippingMapping>();
            PaymentMapping = new Collection<PaymentMapping>();
            PriceLevelMapping = new Collection<PriceLevelMapping>();
            PriceLevelMembershipMapping = new Collection<PriceLevelMembershipMapping>();
            PriceLevelMembershipExpirationMapping = new Collection<PriceLevelMembershipExpirationMapping>();
            ItemSalesTaxMapping = new Collection<ItemSalesTaxMapping>();
            SpecificLocation = new Collection<SpecificLocation>();
        }
    }

    public class CartMapping
    {
        public string cartwebAddress { get; set; }

        public string cartwebUser { get; set; }

        public string cartwebPassword { get; set; }

        public string cartwebUserKey { get; set; }

        public string cartstoreUrl { get; set; }

        public string cartwebName { get; set; }


    }

    public class ShippingMapping
    {
        public string AllOrdersShippingMethod { get; set; }

        public string CartShippingMethodID { get; set; }

        public string CartShippingCarrier { get; set; }
    }

    public class SpecificLocation
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
    public class PaymentMapping
    {
        public string AllOrdersPaymentMethod { get; set; }

        public string AllOrdersTerms { get; set; }
        public string CartPaymentMethod { get; set; }
    }

    public class PriceLevelMapping
    {

        public string AllOrdersPriceLevelId { get; set; }

        public string AllOrdersPriceLevel { get; set; }

        public string CartGroupId { get; set; }


    }

    public class PriceLevelMembershipMapping
    {
        public string AllOrdersCustomerCustomField { get; set; }

        public string MagentoCustomAttribute { get; set; }


    }

    public class PriceLevelMembershipExpirationMapping
    {
        public string AllOrdersCustomerCustomField { get; set; }

        public string MagentoCustomAttribute { get; set; }
    }

    public class ItemSalesTaxMapping
    {
        public string AllOrdersItemSalesTax { get; set; }

        public string CartState { get; set; }
    }

    public class DefaultOptions
    {
        public string Discount { get; set; }
        public string NoItemSalesTax { get; set; }
        public string SalesTaxCode { get; set; }

        public string ItemSalesTaxCode { get; set; }

        public string NoSalesTaxCode { get; set; }
        public string CustomerType { get; set; }

        public string SalesRepresentative { get; set; }

        public ImportSOAsTypes ImportSalesOrdersAs { get; set; }

        public string PaymentMethod { get; set; }

        public string Terms { get; set; }

        public string ShippingMethod { get; set; }

        public string NoCustomerProxy { get; set; }

        public string CustomerTaxProxy { get; set; }

        public string CustomerNoTaxProxy { get; set; }

        public CustomerIdentifiers CustomerIdentifier { get; set; }

        public AddressIdentifiers AddressIdentifier { get; set; }

        public AddressType CustomerTaxAddress { get; set; }
        
        public bool ShiftUpAddressLines { get; set; }

        public decimal? OnHoldThreshold { get; set; }
 
        public bool ImportPayment { get; set; }

        public bool AddShippingCostAsLineItem { get; set; }

        public string ShippingCostItemName { get; set; }

        public bool MapPaymentMethodToCCType { get; set; }


        public bool ExportItemPhotos { get; set; }

        public string YhXmlPath { get; set; }
    }

    public class WebServiceValueOptions
    {
        public string QuantityFieldName { get; set; }

        public string TrackingNumberFieldName { get; set; }

        public string OrderNumberFieldName { get; set; }

        public string OrderStatusFieldName { get; set; }

    }

    public class ShippingLines
    {
        public string id { get; set; }
        public string method_id { get; set; }

        public string method_title { get; set; }
        public string total { get; set; }
    }


}
