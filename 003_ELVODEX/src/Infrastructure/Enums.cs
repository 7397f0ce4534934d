// Enums the web application's files use and no file declares; members are the ones the callers name.
namespace ELVODEX
{
    /// <summary>Which layout a page renders in (Views/Shared/_Layout{Public,App,Print}.cshtml; None = no layout, for partials).</summary>
    public enum LayoutEnum { None = 0, Public = 1, App = 2, Print = 3 }

    public enum NotificationTypeEnum { Error = 0, SaveResult = 1 }

    /// <summary>Home task list modes; stored as int in the "ah_alm" cookie.</summary>
    public enum ActivityListModeEnum { Today = 0, Tomorrow = 1, Overdue = 2, TodayPlusOverdue = 3, Next7Days = 4, Next7DaysPlusOverdue = 5, ThisMonth = 6 }

    public enum GlobalizeJsFileEnum { DatePicker, TimePicker, Calendar }

    public enum JavaScriptSourceEnum { File, Inline }

    public enum FilterConstEnum { OrdersPlacedToday, OrdersDueToday, OrdersDueThisWeek, OrdersPastDue, UnshippedShipDocs, UninvoicedShipDocs, LinkedPO, LinkedWO }

    public enum EditNavTypeEnum
    {
        Terms, Manufacturers, UOMSets, UserGroups, Currencies, UOMs, Accounts, Steps, Employees, Discounts, FOBs, PaymentMethods, SalesTaxCodes,
        ShipMethods, PackageTypes, ProblemCodes, WarrantyTypes, RMATypes, Attributes, SalesReps, PriceLevels, VendorTypes, Classes, CustomerTypes,
        ItemGroups, LeadStatuses, ItemSalesTaxes, Alerts
    }

    public enum MenuEnum { NONE, SELECTCOMPANY, PROJECTS, Receivers, WorkOrderBase, Vendor_Returns, MYACCOUNT }

    public enum MenuIdEnum { RunReport, Reports, WorkOrderComponent, ValueAdjustment, Users }

    public enum SendEmailEmailFieldTypeEnum { Contact, CC, BCC, AdditionalTo }

    public enum ApplicationMenuIdEnum { ReorderAnalysis = 215, FulfillmentBatch = 221 } // the menu ids (MenuConst.REORDERANALYSIS, FULFILLMENTBATCH)

    public enum AccountTypesEnum { AccountsReceivable, AccountsPayable }

    public enum AppMenuEnum { Role }

    public enum AppPageEnum { Quotes, CompaniesPersons }

    public enum MenuTypeEnum { SalesOrder, Quote }

    public enum BatchActionEnum { ChangeSatus }

    public enum FillBinSubLayoutEnum { WorkOrderLineOperation }

    public enum MenusEnum { FullItem }

    public enum FormTemplateTypeEnum { CustomerAdvice }

    public enum StatusEnum { Completed }

    public enum BaseTypeEnum { Activity }

    public enum EntityPriceTypeEnum { Customer }

    public enum ActivityTypePostToEnum { Contact }
}
