/*
 * Layout kinds with explicit values from 0 to 54. Default and Embedded reuse existing values, so a
 * switch on this enum cannot have separate cases for them. Converting those values to text may
 * yield either name.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum LayoutTypeEnum
    {

        FullList = 0,
        SideList = 1,
        SearchResults = 2,
        /// <summary>
        /// Details and Editor are the only members here with a Display attribute.
        /// </summary>
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Details = 3,
        [Display(ResourceType = typeof(FenneNix.Resources.EnumNames))]
        Editor = 4,
        Report = 5,
        ChildList = 6,
        Roles = 7,
        DocItems = 8,
        CardList = 9,
        DashBoardList = 10,
        Import = 11,
        BlockLayoutAddItemConfig = 12,
        Calendar = 13,
        CustomerTransaction = 14,
        /// <summary>
        /// Default is an alias of FullList, value 0. No member holds 15, so the series jumps from
        /// CustomerTransaction at 14 to Default1 at 16.
        /// </summary>
        Default = FullList, // the list page's own layout (NCListModel's default): the full list
        Default1 = 16,
        DocData = 17,
        /// <summary>
        /// Embedded is an alias of ChildList, value 6. No member holds 18, and the next member,
        /// EmbededForm, is 19.
        /// </summary>
        Embedded = ChildList, // a record's child list embedded in its page (bom, bins ChildList): filtered by its parent as a child list
        EmbededForm = 19,
        FieldsA = 20,
        Form = 21,
        FormList = 22,
        FulFillmentSOLineList = 23,
        FulFillmentSOListSummary = 24,
        GoogleMailCalendar = 25,
        GridInlineActivitiesAll = 26,
        Input = 27,
        Inquiry = 28,
        JSGrid = 29,
        LayoutSetup = 30,
        LookUp = 31,
        Lookups = 32,
        Minimal = 33,
        MobileEditor = 34,
        Native = 35,
        NavigationMenus = 36,
        PopUp = 37,
        PopupProperties = 38,
        Preview = 39,
        Printed = 40,
        Rate = 41,
        SalesOrder = 42,
        ShipDoc = 43,
        SingleEditPopup = 44,
        SingleForm = 45,
        Small = 46,
        Summary = 47,
        SummaryLine = 48,
        Tab = 49,
        TaskCalendar = 50,
        TopNav = 51,
        TowColumn = 52,
        TreeViewFromLineSales = 53,
        VendorNewDisplay = 54
    }
}
