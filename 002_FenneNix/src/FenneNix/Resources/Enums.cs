using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FenneNix
{
    public enum ChartSourceEnum
    {
        SalesOrders,
        NetSales,
        Purchases,
        NetReceiving,
        Inventory,
        WorkOrders,
        Activity
    }

    public enum ActivityTypeEnum
    {
        Event = 1,
        Task = 2,
        Email = 3,
        Log = 4,
        Note = 5,
        Telephone = 6
    }

    public enum AddCostTypeEnum
    {
        Cost,
        Volume,
        Weight,
        Quantity,
        // utilsController.AddCost's choice 0 (and its default): no allocation named, ValueAdjustmentService's default (Weight)
        AddOnly
    }

    public enum AddressTypeEnum
    {
        [EnumMember]
        BillTo = 50,
        [EnumMember]
        ShipTo = 60
    }

    public enum AppTypeEnum
    {
        None,
        Website,
        Accounting,
        Shipping,
        Cart,
        CRM,
        EDI,
        Integration
    }

    public enum CartTypeEnum
    {
        [Display(ResourceType = typeof(Resources.EnumNames))]
        Magento = 2,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        ThreeDCart = 4,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        Bigcommerce = 5,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        Shopify = 6,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        WooCommerce = 7,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        Volusion = 8,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        Yahoo = 9,
    }

    public enum AddressType
    {
        [Display(ResourceType = typeof(Resources.EnumNames))]
        BillingAddress,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        ShippingAddress
    }

    public enum AddressIdentifiers
    {
        [Display(ResourceType = typeof(Resources.EnumNames))]
        StreetAddress,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        FirstAddressLine
    }

    public enum CustomerIdentifiers
    {
        [Display(ResourceType = typeof(Resources.EnumNames))]
        FirstAndLastName = 0,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        CompanyName = 1,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        FirstName3AndLastName4 = 2
    }

    public enum BatchShipOrderByEnum
    {
        OrderNo,
        OrderDate,
        PromiseDate,
    }

    public enum AllowShipPartialEnum
    {
        UsePreferenceValue,
        Allow,
        MustShipComplete,
    }

    public enum AVReqEnum
    {
        BillingAddressAndZip,
        BillingOnly,
        ZipOnly,
        Either,
        Neither,
    }

    public enum BatchStatusEnum
    {
        NotProcessed,
        SuccessAll,
        SuccessPartial,
        FailedNoInventory,
        FailedNoPayment,
        FailedOther
    }

    internal enum ClearStususConditionEnum
    {
        None,
        Voided,
        Reopened
    }

    public enum ActiveStatusEnum
    {
        InActive = 0,
        Active = 1,
        Both = 2,
    }

    public enum ColumnsEnum
    {
        Name = 1,
    }

    public enum CompanyPrefEnum
    {
        General = 45,
        Inventory = 46,
        Purchasing = 47,
        SalesOrders = 48,
        WorkOrders = 49,
        Shipping = 50,
        DocNumbers = 51,
        Reports = 52,
        Lot = 53,
        Payment = 54,
        RepairOrders = 55,
    }

    public enum CacheDataEnum
    {
        System = 0,

        Tenant = 1,

        Both = 2,
    }

    public enum ChartTypeEnum
    {
        Pie,
        Bar,
        Doughnut
    }

    public enum ChartGroupByEnum
    {
        Date,
        Item,
        Customer,
        Vendor,
        Location,
        ActivityType
    }

    public enum ChartUnitEnum
    {
        Amount,
        Quantity,
        Count
    }

    public enum ColumnSummaryTypeEnum
    {
        None = 0,
        Count = 1,
        Sum = 2,
        Avg = 3,
        Min = 4,
        Max = 5
    }

    public enum CostTypeEnum
    {
        [Display(ResourceType = typeof(Resources.EnumNames))]
        CostAsEntered = 0,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        DefaultVendorCost,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        SumOfBomCosts,
        RollupCost = 1,
        StdCost = 2
    }

    [Serializable]
    public enum DataTypeEnum
    {
        ncString = 1,
        ncDate,
        ncInt,
        ncCost,
        ncYesNo,
        ncQuantity,
        ncSelect,
        ncPrice,
        ncAmount,
        ncDatetime,
        ncMemo,
        ncImage,
        ncPassword,
        ncEmail,
        ncPercent,
        ncUrl,
        CurrencyValue,
        DateTimeValue,
        DateValue,
        DecimalValue,
        EmailValue,
        FloatValue,
        ImageValue,
        IntegerHugeValue,
        IntegerValue,
        MultiSelectListValue,
        NameValue,
        PasswordValue,
        PercentValue,
        TextValue,
        UrlValue,
        YesNoValue,
        EntityRef = 2,
        Money = 3,
        PriceLevel = 4,
        Special = 5,
        Time = 6,
        Uint = 7,
        VariableCosting = 8,
        VariableCurrency = 9,
        VariableDate = 10,
        VariableDateTime = 11,
        VariableEmail = 12,
        VariableImage = 13,
        VariableInteger = 14,
        VariableMultilineString = 15,
        VariableNumber = 16,
        VariablePopList = 17,
        VariablePriceLevel = 18,
        VariableString = 19,
        VariableTaxRate = 20,
        VariableTel = 21,
        VariableUrl = 22,
        VariableYesNo = 23
    }

    public enum DateMacroEnum
    {
        all,
        today,
        week,
        weektodate,
        month,
        monthdodate,
        quarter,
        quartertodate,
        year,
        yeartodate,
        yesterday,
        lastweek,
        lastweektodate,
        lastmonth,
        lastmonthtodate,
        lastquarter,
        lastquartertodate,
        lastyear,
        lastyeartodate,
        nextweek,
        next4weeks,
        nextmonth,
        nextquarter,
        nextyear,
        [Display(ResourceType = typeof(Resources.EnumNames))]
        trailing12months,
        custom,
        Between = custom, // "start,end", ",end" or "start" (Filter.BuildFilter reads them for custom)
        EarlierThan = 27,
        SpecificDate = 28
    }
}
