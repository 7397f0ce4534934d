// Strongly typed access to App_GlobalResources/{UIMsgs,MiscLabels,EmailMsgs,CompanyPrefs}.resx, in the form of the two designer classes present
// (AppMenuLabels, EnumStrings): ASP.NET compiles App_GlobalResources into the assembly "App_GlobalResources".
namespace Resources
{
    /// <summary>The assembly holding the resources: ASP.NET's compiled App_GlobalResources in the web host, else this
    /// assembly, which embeds the same .resx files (for tests and other hosts).</summary>
    internal static class ResourceAssembly
    {
        private static global::System.Reflection.Assembly value;

        internal static global::System.Reflection.Assembly Value
        {
            get
            {
                if (value == null)
                {
                    try { value = global::System.Reflection.Assembly.Load("App_GlobalResources"); }
                    catch (global::System.IO.IOException) { value = typeof(ResourceAssembly).Assembly; }
                }
                return value;
            }
        }
    }

    internal class UIMsgs
    {
        private static global::System.Resources.ResourceManager resourceMan;
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Resources.UIMsgs", ResourceAssembly.Value)); }
        }
        internal static string AccountingIntegrationPropertiesRestriction { get { return ResourceManager.GetString("AccountingIntegrationPropertiesRestriction", Culture); } }
        internal static string ApplyMargin { get { return ResourceManager.GetString("ApplyMargin", Culture); } }
        internal static string CannotCloneAdmin { get { return ResourceManager.GetString("CannotCloneAdmin", Culture); } }
        internal static string CannotEditDeleteAnotherUsersReport { get { return ResourceManager.GetString("CannotEditDeleteAnotherUsersReport", Culture); } }
        internal static string CannotResetPassword { get { return ResourceManager.GetString("CannotResetPassword", Culture); } }
        internal static string ChangeStatus_ReadOnly { get { return ResourceManager.GetString("ChangeStatus_ReadOnly", Culture); } }
        internal static string Clone { get { return ResourceManager.GetString("Clone", Culture); } }
        internal static string CloneDescription { get { return ResourceManager.GetString("CloneDescription", Culture); } }
        internal static string Config { get { return ResourceManager.GetString("Config", Culture); } }
        internal static string ConfirmConverToSalesOrder { get { return ResourceManager.GetString("ConfirmConverToSalesOrder", Culture); } }
        internal static string ConfirmConverToSalesOrderWithLead { get { return ResourceManager.GetString("ConfirmConverToSalesOrderWithLead", Culture); } }
        internal static string ConfirmDeletion { get { return ResourceManager.GetString("ConfirmDeletion", Culture); } }
        internal static string ConvertToCustomer { get { return ResourceManager.GetString("ConvertToCustomer", Culture); } }
        internal static string CopyBillingAddress { get { return ResourceManager.GetString("CopyBillingAddress", Culture); } }
        internal static string CreateCustomerReturn { get { return ResourceManager.GetString("CreateCustomerReturn", Culture); } }
        internal static string CreateLinkedPO_NoItemsSelected { get { return ResourceManager.GetString("CreateLinkedPO_NoItemsSelected", Culture); } }
        internal static string CreateLinkedWO_NoItemsSelected { get { return ResourceManager.GetString("CreateLinkedWO_NoItemsSelected", Culture); } }
        internal static string CreateShipDoc { get { return ResourceManager.GetString("CreateShipDoc", Culture); } }
        internal static string CreateVendorReturn { get { return ResourceManager.GetString("CreateVendorReturn", Culture); } }
        internal static string CurentFilter_None { get { return ResourceManager.GetString("CurentFilter_None", Culture); } }
        internal static string CurrentFilter { get { return ResourceManager.GetString("CurrentFilter", Culture); } }
        internal static string DeleteRecord { get { return ResourceManager.GetString("DeleteRecord", Culture); } }
        internal static string DoNotRepeatProp { get { return ResourceManager.GetString("DoNotRepeatProp", Culture); } }
        internal static string DoYouWantToContinue { get { return ResourceManager.GetString("DoYouWantToContinue", Culture); } }
        internal static string DoYouWantToDisassociateStyleMatrixItem { get { return ResourceManager.GetString("DoYouWantToDisassociateStyleMatrixItem", Culture); } }
        internal static string DragIntoTheBox { get { return ResourceManager.GetString("DragIntoTheBox", Culture); } }
        internal static string DupLotSerWarning { get { return ResourceManager.GetString("DupLotSerWarning", Culture); } }
        internal static string DuplicateItem { get { return ResourceManager.GetString("DuplicateItem", Culture); } }
        internal static string EditRecord { get { return ResourceManager.GetString("EditRecord", Culture); } }
        internal static string EmailIntgRetryConnect { get { return ResourceManager.GetString("EmailIntgRetryConnect", Culture); } }
        internal static string EnableUOMSets { get { return ResourceManager.GetString("EnableUOMSets", Culture); } }
        internal static string EnterNewReportName { get { return ResourceManager.GetString("EnterNewReportName", Culture); } }
        internal static string FinalizeCountNotDelete { get { return ResourceManager.GetString("FinalizeCountNotDelete", Culture); } }
        internal static string FollowEmailInstructionsResetPassword { get { return ResourceManager.GetString("FollowEmailInstructionsResetPassword", Culture); } }
        internal static string ForgotPassword { get { return ResourceManager.GetString("ForgotPassword", Culture); } }
        internal static string GenericError { get { return ResourceManager.GetString("GenericError", Culture); } }
        internal static string InvalidId { get { return ResourceManager.GetString("InvalidId", Culture); } }
        internal static string InvalidPasswords { get { return ResourceManager.GetString("InvalidPasswords", Culture); } }
        internal static string KitNotReady { get { return ResourceManager.GetString("KitNotReady", Culture); } }
        internal static string Login { get { return ResourceManager.GetString("Login", Culture); } }
        internal static string NameCannotBeBlank { get { return ResourceManager.GetString("NameCannotBeBlank", Culture); } }
        internal static string NoAdjCreated { get { return ResourceManager.GetString("NoAdjCreated", Culture); } }
        internal static string NoOpenActivities { get { return ResourceManager.GetString("NoOpenActivities", Culture); } }
        internal static string NoQuantity { get { return ResourceManager.GetString("NoQuantity", Culture); } }
        internal static string NoStyleSelection { get { return ResourceManager.GetString("NoStyleSelection", Culture); } }
        internal static string NotAvailableForDelete { get { return ResourceManager.GetString("NotAvailableForDelete", Culture); } }
        internal static string OrdersDueThisWeek { get { return ResourceManager.GetString("OrdersDueThisWeek", Culture); } }
        internal static string OrdersDueToday { get { return ResourceManager.GetString("OrdersDueToday", Culture); } }
        internal static string OrdersPastDues { get { return ResourceManager.GetString("OrdersPastDues", Culture); } }
        internal static string OrdersPlacedToday { get { return ResourceManager.GetString("OrdersPlacedToday", Culture); } }
        internal static string Overdue { get { return ResourceManager.GetString("Overdue", Culture); } }
        internal static string ProcessNotFinished { get { return ResourceManager.GetString("ProcessNotFinished", Culture); } }
        internal static string QuotesPlacedToday { get { return ResourceManager.GetString("QuotesPlacedToday", Culture); } }
        internal static string ReRun { get { return ResourceManager.GetString("ReRun", Culture); } }
        internal static string RecordDeleted { get { return ResourceManager.GetString("RecordDeleted", Culture); } }
        internal static string RecordHasBeenCreated { get { return ResourceManager.GetString("RecordHasBeenCreated", Culture); } }
        internal static string RecordHasBeenDeleted { get { return ResourceManager.GetString("RecordHasBeenDeleted", Culture); } }
        internal static string RecordUpdated { get { return ResourceManager.GetString("RecordUpdated", Culture); } }
        internal static string ReorderAnalysis { get { return ResourceManager.GetString("ReorderAnalysis", Culture); } }
        internal static string ReportSortAlreadyAdded { get { return ResourceManager.GetString("ReportSortAlreadyAdded", Culture); } }
        internal static string RequiredPropertiesMissing { get { return ResourceManager.GetString("RequiredPropertiesMissing", Culture); } }
        internal static string RequiresRecalcAvail { get { return ResourceManager.GetString("RequiresRecalcAvail", Culture); } }
        internal static string ResetPassword { get { return ResourceManager.GetString("ResetPassword", Culture); } }
        internal static string ResetPasswordEmail { get { return ResourceManager.GetString("ResetPasswordEmail", Culture); } }
        internal static string RevertDefaultMsg { get { return ResourceManager.GetString("RevertDefaultMsg", Culture); } }
        internal static string SOFillResultFail { get { return ResourceManager.GetString("SOFillResultFail", Culture); } }
        internal static string SOFillResultSuccess { get { return ResourceManager.GetString("SOFillResultSuccess", Culture); } }
        internal static string SavePriceLevelBeforeAddingItems { get { return ResourceManager.GetString("SavePriceLevelBeforeAddingItems", Culture); } }
        internal static string SeachVA { get { return ResourceManager.GetString("SeachVA", Culture); } }
        internal static string SearchAdjustements { get { return ResourceManager.GetString("SearchAdjustements", Culture); } }
        internal static string SearchBillOfMaterials { get { return ResourceManager.GetString("SearchBillOfMaterials", Culture); } }
        internal static string SearchCounts { get { return ResourceManager.GetString("SearchCounts", Culture); } }
        internal static string SearchCustomers { get { return ResourceManager.GetString("SearchCustomers", Culture); } }
        internal static string SearchInventory { get { return ResourceManager.GetString("SearchInventory", Culture); } }
        internal static string SearchItems { get { return ResourceManager.GetString("SearchItems", Culture); } }
        internal static string SearchLeads { get { return ResourceManager.GetString("SearchLeads", Culture); } }
        internal static string SearchTransfer { get { return ResourceManager.GetString("SearchTransfer", Culture); } }
        internal static string SearchVendors { get { return ResourceManager.GetString("SearchVendors", Culture); } }
        internal static string ToggleCustomerOnHold { get { return ResourceManager.GetString("ToggleCustomerOnHold", Culture); } }
        internal static string UnexpectedError { get { return ResourceManager.GetString("UnexpectedError", Culture); } }
        internal static string UninvoicedShipDocs { get { return ResourceManager.GetString("UninvoicedShipDocs", Culture); } }
        internal static string UnshippedShipDocs { get { return ResourceManager.GetString("UnshippedShipDocs", Culture); } }
        internal static string WrongAccountType { get { return ResourceManager.GetString("WrongAccountType", Culture); } }
    }

    internal class MiscLabels
    {
        private static global::System.Resources.ResourceManager resourceMan;
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Resources.MiscLabels", ResourceAssembly.Value)); }
        }
        internal static string AIMHasSecret { get { return ResourceManager.GetString("AIMHasSecret", Culture); } }
        internal static string AccountID { get { return ResourceManager.GetString("AccountID", Culture); } }
        internal static string ActivityAttachment { get { return ResourceManager.GetString("ActivityAttachment", Culture); } }
        internal static string AddEditAttachment { get { return ResourceManager.GetString("AddEditAttachment", Culture); } }
        internal static string AddEditItemImage { get { return ResourceManager.GetString("AddEditItemImage", Culture); } }
        internal static string AddToOpenDoc { get { return ResourceManager.GetString("AddToOpenDoc", Culture); } }
        internal static string Address { get { return ResourceManager.GetString("Address", Culture); } }
        internal static string AddressEditor { get { return ResourceManager.GetString("AddressEditor", Culture); } }
        internal static string Adjustment_Info { get { return ResourceManager.GetString("Adjustment_Info", Culture); } }
        internal static string All { get { return ResourceManager.GetString("All", Culture); } }
        internal static string Allocate { get { return ResourceManager.GetString("Allocate", Culture); } }
        internal static string And { get { return ResourceManager.GetString("And", Culture); } }
        internal static string ApplyCredit { get { return ResourceManager.GetString("ApplyCredit", Culture); } }
        internal static string Arrow { get { return ResourceManager.GetString("Arrow", Culture); } }
        internal static string Associate { get { return ResourceManager.GetString("Associate", Culture); } }
        internal static string AssociateRequired { get { return ResourceManager.GetString("AssociateRequired", Culture); } }
        internal static string Available { get { return ResourceManager.GetString("Available", Culture); } }
        internal static string BILLTO { get { return ResourceManager.GetString("BILLTO", Culture); } }
        internal static string BOMComponentEditor { get { return ResourceManager.GetString("BOMComponentEditor", Culture); } }
        internal static string BOMStepEditor { get { return ResourceManager.GetString("BOMStepEditor", Culture); } }
        internal static string BetaAgreement { get { return ResourceManager.GetString("BetaAgreement", Culture); } }
        internal static string Bill_Info { get { return ResourceManager.GetString("Bill_Info", Culture); } }
        internal static string Bins { get { return ResourceManager.GetString("Bins", Culture); } }
        internal static string CONTACTFORMEDIT { get { return ResourceManager.GetString("CONTACTFORMEDIT", Culture); } }
        internal static string ChangeStatus { get { return ResourceManager.GetString("ChangeStatus", Culture); } }
        internal static string ConnectionTicket { get { return ResourceManager.GetString("ConnectionTicket", Culture); } }
        internal static string ContactEditor { get { return ResourceManager.GetString("ContactEditor", Culture); } }
        internal static string CountItems { get { return ResourceManager.GetString("CountItems", Culture); } }
        internal static string CreateOrders { get { return ResourceManager.GetString("CreateOrders", Culture); } }
        internal static string Custom { get { return ResourceManager.GetString("Custom", Culture); } }
        internal static string CustomerAliases { get { return ResourceManager.GetString("CustomerAliases", Culture); } }
        internal static string Data { get { return ResourceManager.GetString("Data", Culture); } }
        internal static string Dates { get { return ResourceManager.GetString("Dates", Culture); } }
        internal static string Default { get { return ResourceManager.GetString("Default", Culture); } }
        internal static string DemandOptions { get { return ResourceManager.GetString("DemandOptions", Culture); } }
        internal static string Design { get { return ResourceManager.GetString("Design", Culture); } }
        internal static string Dismiss { get { return ResourceManager.GetString("Dismiss", Culture); } }
        internal static string DismissAll { get { return ResourceManager.GetString("DismissAll", Culture); } }
        internal static string Email { get { return ResourceManager.GetString("Email", Culture); } }
        internal static string EmulatorURL { get { return ResourceManager.GetString("EmulatorURL", Culture); } }
        internal static string Entries { get { return ResourceManager.GetString("Entries", Culture); } }
        internal static string EqualsWord { get { return ResourceManager.GetString("EqualsWord", Culture); } }
        internal static string Error { get { return ResourceManager.GetString("Error", Culture); } }
        internal static string FROM_ { get { return ResourceManager.GetString("FROM_", Culture); } }
        internal static string False { get { return ResourceManager.GetString("False", Culture); } }
        internal static string Filter { get { return ResourceManager.GetString("Filter", Culture); } }
        internal static string From_Info { get { return ResourceManager.GetString("From_Info", Culture); } }
        internal static string General { get { return ResourceManager.GetString("General", Culture); } }
        internal static string GeneralSubTitle { get { return ResourceManager.GetString("GeneralSubTitle", Culture); } }
        internal static string HistoricalDB { get { return ResourceManager.GetString("HistoricalDB", Culture); } }
        internal static string InActive { get { return ResourceManager.GetString("InActive", Culture); } }
        internal static string InvalidPageRequest { get { return ResourceManager.GetString("InvalidPageRequest", Culture); } }
        internal static string Invitees { get { return ResourceManager.GetString("Invitees", Culture); } }
        internal static string IsWord { get { return ResourceManager.GetString("IsWord", Culture); } }
        internal static string ItemEditor { get { return ResourceManager.GetString("ItemEditor", Culture); } }
        internal static string ItemFilters { get { return ResourceManager.GetString("ItemFilters", Culture); } }
        internal static string ItemRelation { get { return ResourceManager.GetString("ItemRelation", Culture); } }
        internal static string Items { get { return ResourceManager.GetString("Items", Culture); } }
        internal static string KitSelectionEditor { get { return ResourceManager.GetString("KitSelectionEditor", Culture); } }
        internal static string LeadTime { get { return ResourceManager.GetString("LeadTime", Culture); } }
        internal static string LeadTimeOption { get { return ResourceManager.GetString("LeadTimeOption", Culture); } }
        internal static string LineItem { get { return ResourceManager.GetString("LineItem", Culture); } }
        internal static string LineItemEditFor { get { return ResourceManager.GetString("LineItemEditFor", Culture); } }
        internal static string LocationsFilters { get { return ResourceManager.GetString("LocationsFilters", Culture); } }
        internal static string LotSerialNumbers { get { return ResourceManager.GetString("LotSerialNumbers", Culture); } }
        internal static string MaxQty { get { return ResourceManager.GetString("MaxQty", Culture); } }
        internal static string MerchantLogin { get { return ResourceManager.GetString("MerchantLogin", Culture); } }
        internal static string Mutliple { get { return ResourceManager.GetString("Mutliple", Culture); } }
        internal static string Name { get { return ResourceManager.GetString("Name", Culture); } }
        internal static string NewReport { get { return ResourceManager.GetString("NewReport", Culture); } }
        internal static string NewSomething { get { return ResourceManager.GetString("NewSomething", Culture); } }
        internal static string NoSomething { get { return ResourceManager.GetString("NoSomething", Culture); } }
        internal static string NoValidJoins { get { return ResourceManager.GetString("NoValidJoins", Culture); } }
        internal static string NotApplicable { get { return ResourceManager.GetString("NotApplicable", Culture); } }
        internal static string Notes { get { return ResourceManager.GetString("Notes", Culture); } }
        internal static string Or { get { return ResourceManager.GetString("Or", Culture); } }
        internal static string Other { get { return ResourceManager.GetString("Other", Culture); } }
        internal static string Packages { get { return ResourceManager.GetString("Packages", Culture); } }
        internal static string Partner { get { return ResourceManager.GetString("Partner", Culture); } }
        internal static string Payment { get { return ResourceManager.GetString("Payment", Culture); } }
        internal static string PivotDataColumnRequired { get { return ResourceManager.GetString("PivotDataColumnRequired", Culture); } }
        internal static string PivotPivotColumnRequired { get { return ResourceManager.GetString("PivotPivotColumnRequired", Culture); } }
        internal static string PivotRowColumnRequired { get { return ResourceManager.GetString("PivotRowColumnRequired", Culture); } }
        internal static string Production { get { return ResourceManager.GetString("Production", Culture); } }
        internal static string ProfileLists { get { return ResourceManager.GetString("ProfileLists", Culture); } }
        internal static string Purchasing { get { return ResourceManager.GetString("Purchasing", Culture); } }
        internal static string Quantity { get { return ResourceManager.GetString("Quantity", Culture); } }
        internal static string ROAAll { get { return ResourceManager.GetString("ROAAll", Culture); } }
        internal static string RecalculateROP { get { return ResourceManager.GetString("RecalculateROP", Culture); } }
        internal static string Record { get { return ResourceManager.GetString("Record", Culture); } }
        internal static string Registration { get { return ResourceManager.GetString("Registration", Culture); } }
        internal static string ReorderPoint { get { return ResourceManager.GetString("ReorderPoint", Culture); } }
        internal static string Results { get { return ResourceManager.GetString("Results", Culture); } }
        internal static string SHIPTO { get { return ResourceManager.GetString("SHIPTO", Culture); } }
        internal static string Sales { get { return ResourceManager.GetString("Sales", Culture); } }
        internal static string SaveMapping { get { return ResourceManager.GetString("SaveMapping", Culture); } }
        internal static string SecretKey { get { return ResourceManager.GetString("SecretKey", Culture); } }
        internal static string Selection { get { return ResourceManager.GetString("Selection", Culture); } }
        internal static string SetPassword { get { return ResourceManager.GetString("SetPassword", Culture); } }
        internal static string Ship_Info { get { return ResourceManager.GetString("Ship_Info", Culture); } }
        internal static string ShowItemsWhenOption { get { return ResourceManager.GetString("ShowItemsWhenOption", Culture); } }
        internal static string Snooze { get { return ResourceManager.GetString("Snooze", Culture); } }
        internal static string Sort { get { return ResourceManager.GetString("Sort", Culture); } }
        internal static string SourceKey { get { return ResourceManager.GetString("SourceKey", Culture); } }
        internal static string StartOrdering { get { return ResourceManager.GetString("StartOrdering", Culture); } }
        internal static string StepEditor { get { return ResourceManager.GetString("StepEditor", Culture); } }
        internal static string TO_ { get { return ResourceManager.GetString("TO_", Culture); } }
        internal static string TimeEntries { get { return ResourceManager.GetString("TimeEntries", Culture); } }
        internal static string TimeHorizon { get { return ResourceManager.GetString("TimeHorizon", Culture); } }
        internal static string ToBins { get { return ResourceManager.GetString("ToBins", Culture); } }
        internal static string ToLotSerialNumbers { get { return ResourceManager.GetString("ToLotSerialNumbers", Culture); } }
        internal static string To_Info { get { return ResourceManager.GetString("To_Info", Culture); } }
        internal static string Total { get { return ResourceManager.GetString("Total", Culture); } }
        internal static string TransactionKey { get { return ResourceManager.GetString("TransactionKey", Culture); } }
        internal static string True { get { return ResourceManager.GetString("True", Culture); } }
        internal static string VendorItems { get { return ResourceManager.GetString("VendorItems", Culture); } }
        internal static string Vendors { get { return ResourceManager.GetString("Vendors", Culture); } }
        internal static string VideoAvailable { get { return ResourceManager.GetString("VideoAvailable", Culture); } }
        internal static string Warehouse { get { return ResourceManager.GetString("Warehouse", Culture); } }
        internal static string batchactionIncludeNon { get { return ResourceManager.GetString("batchactionIncludeNon", Culture); } }
        internal static string batchactionIncludeall { get { return ResourceManager.GetString("batchactionIncludeall", Culture); } }
        internal static string batchactionSelectAll { get { return ResourceManager.GetString("batchactionSelectAll", Culture); } }
        internal static string batchactionSelectNon { get { return ResourceManager.GetString("batchactionSelectNon", Culture); } }
        internal static string getMessageForMissingQtyItem { get { return ResourceManager.GetString("getMessageForMissingQtyItem", Culture); } }
        internal static string getMessageForMissingSuggestedQtyItem { get { return ResourceManager.GetString("getMessageForMissingSuggestedQtyItem", Culture); } }
        internal static string getMessageForMissingVendorInItem { get { return ResourceManager.GetString("getMessageForMissingVendorInItem", Culture); } }
    }

    internal class EmailMsgs
    {
        private static global::System.Resources.ResourceManager resourceMan;
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Resources.EmailMsgs", ResourceAssembly.Value)); }
        }
        internal static string ImportFinishedBody { get { return ResourceManager.GetString("ImportFinishedBody", Culture); } }
        internal static string ImportFinishedSubject { get { return ResourceManager.GetString("ImportFinishedSubject", Culture); } }
        internal static string ResetPasswordBody { get { return ResourceManager.GetString("ResetPasswordBody", Culture); } }
        internal static string ResetPasswordSubject { get { return ResourceManager.GetString("ResetPasswordSubject", Culture); } }
    }

    internal class CompanyPrefs
    {
        private static global::System.Resources.ResourceManager resourceMan;
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Resources.CompanyPrefs", ResourceAssembly.Value)); }
        }
        internal static string TurningOffCurrencies { get { return ResourceManager.GetString("TurningOffCurrencies", Culture); } }
    }
}

namespace ELVODEX.Resources
{
    // Inside namespace ELVODEX, "Resources.X" binds here: the same classes under the second spelling the code uses.
    internal class UIMsgs : global::Resources.UIMsgs { }
    internal class MiscLabels : global::Resources.MiscLabels { }
    internal class EmailMsgs : global::Resources.EmailMsgs { }
    internal class AppMenuLabels : global::Resources.AppMenuLabels { }
    internal class EnumStrings : global::Resources.EnumStrings { }
    internal class CompanyPrefs : global::Resources.CompanyPrefs { }
}
