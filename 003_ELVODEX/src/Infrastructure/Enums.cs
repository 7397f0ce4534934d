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

    // a profile editor's MenuId (GenericEditorModel), numbered past the refAppMenu ids (MenuConst) so that it names no menu entry
    // (the breadcrumb of an RMA type, 17, named Profile Step's); the Profile page reads the members in their order
    public enum EditNavTypeEnum
    {
        Terms = 1000, Manufacturers, UOMSets, UserGroups, Currencies, UOMs, Accounts, Steps, Employees, Discounts, FOBs, PaymentMethods, SalesTaxCodes,
        ShipMethods, PackageTypes, ProblemCodes, WarrantyTypes, RMATypes, Attributes, SalesReps, PriceLevels, VendorTypes, Classes, CustomerTypes,
        ItemGroups, LeadStatuses, ItemSalesTaxes, Alerts
    }

    // Menu ids are refAppMenu ids (ELVODEX.MenuConst); SELECTCOMPANY, PROJECTS and MYACCOUNT have no entry there.
    public enum MenuEnum { NONE = 0, SELECTCOMPANY = -1, PROJECTS = -2, Receivers = 96, WorkOrderBase = 82, Vendor_Returns = 99, MYACCOUNT = -3 }

    public enum MenuIdEnum { RunReport = 165, Reports = 7, WorkOrderComponent = 161, ValueAdjustment = 199, Users = 89 }

    public enum SendEmailEmailFieldTypeEnum { Contact, CC, BCC, AdditionalTo }

    /// <summary>Menu ids passed as int (UIHelper.IsMenuActive).</summary>
    public static class ApplicationMenuIdEnum
    {
        public const int ReorderAnalysis = 215;
        public const int FulfillmentBatch = 221;
    }

    public enum AccountTypesEnum { AccountsReceivable, AccountsPayable }

    public enum AppMenuEnum { Role = 71 }

    public enum AppPageEnum { Quotes = 67, CompaniesPersons = 51 }

    public enum MenuTypeEnum { SalesOrder = 74, Quote = 69 }

    public enum BatchActionEnum { ChangeSatus = 1 } // lists/performBatchAction's batchAction: 0, an action not given, changes nothing

    public enum FillBinSubLayoutEnum { WorkOrderLineOperation }

    public enum MenusEnum { FullItem = 58 }

    public enum FormTemplateTypeEnum { CustomerAdvice }

    public enum StatusEnum { Completed }

    public enum BaseTypeEnum { Activity }

    public enum EntityPriceTypeEnum { Customer }

    /// <summary>The kind of activity (ActivityTypeEnum) an alert posts on its record: a task (the alert editor offers the
    /// activity types of this kind).</summary>
    public enum ActivityTypePostToEnum { Contact = FenneNix.ActivityTypeEnum.Task }
}
