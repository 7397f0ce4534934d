using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    /// <summary>Menus, transaction types, static lookup lists and resource texts for the pages.</summary>
    public static class UIHelper
    {
        private const string MenuSessionKey = "AppMenuEntries"; // "AppMenu" holds the menu HTML MainAppMenu renders
        private static readonly ConcurrentDictionary<int, List<TranType>> TranTypesByTenant = new ConcurrentDictionary<int, List<TranType>>();

        #region Menus

        /// <summary>The application menu (table refAppMenu) in display order, kept in the session until ClearMenuCache.</summary>
        public static List<Menu> GetMenu(SessionInfo session)
        {
            if (session == null)
                session = SessionHelper.GetSessionInfo();
            var state = HttpContext.Current == null ? null : HttpContext.Current.Session;
            var menu = state == null ? null : state[MenuSessionKey] as List<Menu>;
            if (menu == null)
            {
                menu = new AppMenuService(session).List().OrderBy(m => m.DisplayOrder).ToList();
                if (state != null)
                    state[MenuSessionKey] = menu;
            }
            return menu;
        }

        /// <summary>One menu entry by id (null when there is none).</summary>
        public static Menu GetMenu(int menuId)
        {
            return GetMenu(SessionHelper.GetSessionInfo()).FirstOrDefault(m => m.Id == menuId);
        }

        /// <summary>Drops the cached menu so that the next page reads it again (after menu entries were switched on or off).</summary>
        public static void ClearMenuCache(SessionInfo session)
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
                HttpContext.Current.Session.Remove(MenuSessionKey);
        }

        /// <summary>The page title of a menu entry: its AppMenuLabels text "C_{id}", else its caption.</summary>
        public static string GetPageTitleFromMenu(int menuId, SessionInfo session)
        {
            Menu menu = GetMenu(session).FirstOrDefault(m => m.Id == menuId);
            return menu == null ? string.Empty : GetResourceString("C_" + menu.Id, typeof(Resources.AppMenuLabels), menu.Caption);
        }

        /// <summary>Whether a menu entry is switched on; whenMissing when the menu has no such entry.</summary>
        public static bool IsMenuActive(int menuId, bool whenMissing)
        {
            Menu menu = GetMenu(menuId);
            return menu == null ? whenMissing : !menu.InActive;
        }

        /// <summary>The details page (menu entry) of a record type: its Details entry, else (a type with an editor only) its
        /// editor; both are marked as detail pages, the editor first in menu order.</summary>
        public static Menu GetDetailsPage(RecordTypeEnum type, SessionInfo session)
        {
            return GetMenu(session).Where(m => m.IsDetailPage && m.RecordTypeId == (short)type)
                .OrderBy(m => (m.Uri ?? "").IndexOf("/Detail", StringComparison.OrdinalIgnoreCase) < 0).FirstOrDefault();
        }

        /// <summary>A record type's module is active unless every menu entry of that type is switched off.</summary>
        public static bool IsModuleActive(RecordTypeEnum type)
        {
            var entries = GetMenu(SessionHelper.GetSessionInfo()).Where(m => m.RecordTypeId == (short)type).ToList();
            return entries.Count == 0 || entries.Any(m => !m.InActive);
        }

        /// <summary>Label design is on when its menu entry (label templates) is switched on.</summary>
        public static bool CheckIfIsLabelActivate()
        {
            return IsMenuActive(MenuConst.LABELTEMPLATE, false);
        }

        /// <summary>A record type is view only (its lists offer no add, edit or delete) when every menu entry of that type
        /// is switched off.</summary>
        public static bool IsViewOnlyEnabled(RecordTypeEnum type)
        {
            return !IsModuleActive(type);
        }

        #endregion

        #region Transaction types

        /// <summary>The transaction types (table refTranType), read once per tenant.</summary>
        public static List<TranType> GetTranTypes(SessionInfo session)
        {
            if (session == null)
                session = SessionHelper.GetSessionInfo();
            return TranTypesByTenant.GetOrAdd(session.TenantId, t => new refTranTypeService(session).List());
        }

        public static TranType GetTranType(RecordTypeEnum type)
        {
            return GetTranTypes(SessionHelper.GetSessionInfo()).FirstOrDefault(t => t.TxnTypeID == (int)type)
                   ?? new TranType { TxnTypeID = (short)type, TxnTypeName = type.ToString() };
        }

        /// <summary>True for record types that are documents (transactions with a DocNo).</summary>
        public static bool IsDocType(RecordTypeEnum type, SessionInfo session)
        {
            return GetTranTypes(session).Any(t => t.TxnTypeID == (int)type && t.IsTxn);
        }

        #endregion

        #region Lists and texts

        /// <summary>
        /// A fixed lookup list for a drop-down: "AccountTypeList" (account types), "LocationList" (locations), else the FenneNix
        /// enum of that name (or name + "Enum": ActivityType, TenderType, TermType, DateMacroEnum, FilterOpEnum …) with its display names.
        /// </summary>
        public static IEnumerable<SelectListItem> GetStaticList(string listName, SessionInfo session)
        {
            switch (listName)
            {
                case "AccountTypeList":
                    return new AccountTypeService(session).List().Where(a => a.Visible).OrderBy(a => a.DisplayOrder)
                        .Select(a => new SelectListItem { Value = a.AccountType, Text = a.AccountType }).ToList();
                case "LocationList":
                    return new LocationService(session).List().OrderBy(l => l.Name)
                        .Select(l => new SelectListItem { Value = l.Id.ToString(), Text = l.Name }).ToList();
                case "TermType": // Term.PayType, stored in column TermType
                    return EnumHelper<TermPayTypeEnum>.GetSelectList(null);
                case "TermDayFromEnum": // due days counted from the invoice date (Standard) or a day of the month (DateDriven)
                    return EnumHelper<TermTypeEnum>.GetSelectList(null);
            }

            Assembly fenneNix = typeof(RecordTypeEnum).Assembly;
            Type enumType = fenneNix.GetType("FenneNix." + listName);
            if (enumType == null || !enumType.IsEnum) // ActivityType, TenderType: classes of that name, the list is their enum's
                enumType = fenneNix.GetType("FenneNix." + listName + "Enum");
            if (enumType == null || !enumType.IsEnum)
                throw new ArgumentException("Unknown list: " + listName, "listName");
            var helper = typeof(EnumHelper<>).MakeGenericType(enumType);
            return (IEnumerable<SelectListItem>)helper.GetMethod("GetSelectList").Invoke(null, new object[] { null });
        }

        /// <summary>The quick (inline) editor of a grid's record type, with its property units loaded.</summary>
        public static IGenericEditor GetLineEditor(RecordTypeEnum type)
        {
            IGenericEditor editor = GenericModelHelper.GetEditorModel(type);
            if (editor == null)
                throw new ArgumentException("No line editor for " + type, "type");
            editor.LoadPropertyUnits(LayoutTypeEnum.Editor);
            return editor;
        }

        /// <summary>Restricts a dependent drop-down's records to the chosen parent (typeId): a document type's statuses,
        /// a location's bins, a base type's activity types.</summary>
        public static void AddParentFiltersForDynamicDropDownList(RecordTypeEnum recordType, int typeId, List<FilterField> filters)
        {
            if (typeId == 0)
                return;
            string parentProperty;
            switch (recordType)
            {
                case RecordTypeEnum.DocStatus:
                    parentProperty = "RecordType";
                    break;
                case RecordTypeEnum.Bin:
                    parentProperty = "LocationRef.Id";
                    break;
                case RecordTypeEnum.ActivityType:
                    parentProperty = "Type";
                    break;
                default:
                    return;
            }
            filters.RemoveAll(f => f.PropertyName == parentProperty);
            filters.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = parentProperty,
                FilterValueArray = typeId.ToString(),
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncInt
            });
        }

        /// <summary>The filter operators that fit a data type (id: its number or name): text compares and matches, numbers
        /// and dates compare and range, yes/no only equals, look-ups equal or list.</summary>
        public static List<SelectListItem> GetFilterOpGrouping(string id)
        {
            int number;
            DataTypeEnum dataType = int.TryParse(id, out number) ? (DataTypeEnum)number : EnumHelper<DataTypeEnum>.Parse(id);
            FilterOpEnum[] ops;
            switch (dataType)
            {
                case DataTypeEnum.ncYesNo:
                case DataTypeEnum.YesNoValue:
                    ops = new[] { FilterOpEnum.ncEqualTo, FilterOpEnum.ncNotEqualTo };
                    break;
                case DataTypeEnum.ncSelect:
                case DataTypeEnum.MultiSelectListValue:
                    ops = new[] { FilterOpEnum.ncEqualTo, FilterOpEnum.ncNotEqualTo, FilterOpEnum.ncIn, FilterOpEnum.ncNotIn, FilterOpEnum.ncIsNull, FilterOpEnum.ncNotIsNull };
                    break;
                case DataTypeEnum.ncDate:
                case DataTypeEnum.ncDatetime:
                case DataTypeEnum.ncInt:
                case DataTypeEnum.ncCost:
                case DataTypeEnum.ncQuantity:
                case DataTypeEnum.ncPrice:
                case DataTypeEnum.ncAmount:
                case DataTypeEnum.ncPercent:
                case DataTypeEnum.CurrencyValue:
                case DataTypeEnum.DateTimeValue:
                case DataTypeEnum.DateValue:
                case DataTypeEnum.DecimalValue:
                case DataTypeEnum.FloatValue:
                case DataTypeEnum.IntegerHugeValue:
                case DataTypeEnum.IntegerValue:
                case DataTypeEnum.PercentValue:
                    ops = new[] { FilterOpEnum.ncEqualTo, FilterOpEnum.ncNotEqualTo, FilterOpEnum.ncGreaterThan, FilterOpEnum.ncGreaterThanOrEqualTo,
                                  FilterOpEnum.ncLessThan, FilterOpEnum.ncLessThanOrEqualTo, FilterOpEnum.ncBetween, FilterOpEnum.ncIsNull, FilterOpEnum.ncNotIsNull };
                    break;
                default:
                    ops = new[] { FilterOpEnum.ncEqualTo, FilterOpEnum.ncNotEqualTo, FilterOpEnum.ncLike, FilterOpEnum.ncNotLike, FilterOpEnum.ncIn,
                                  FilterOpEnum.ncNotIn, FilterOpEnum.ncIsNull, FilterOpEnum.ncNotIsNull };
                    break;
            }
            return ops.Select(o => new SelectListItem { Value = ((int)o).ToString(), Text = EnumHelper<FilterOpEnum>.GetDisplayValue(o) }).ToList();
        }

        /// <summary>The layout editor's options of the columns a list can still show (its property units shown as columns,
        /// PropertyUnit.IncludeInColumns: a reference by its name, not its id, not among its columns).</summary>
        public static MvcHtmlString BuildListAvailableColumnsSelectOptions(INCList list)
        {
            var shown = new HashSet<string>((list.Columns ?? new List<ListColumn>()).Select(c => c.PropertyName));
            return BuildOptions((list.PropertyUnits ?? new List<PropertyUnit>()).Where(u => u.IncludeInColumns && !shown.Contains(u.Key)).OrderBy(u => u.DisplayName)
                .Select(u => BuildOption(u.Key, u.DisplayName, null, false)));
        }

        /// <summary>The layout editor's options of the columns a list shows, in their order.</summary>
        public static MvcHtmlString BuildSelectedColumnsSelectOptions(INCList list)
        {
            var units = list.PropertyUnits ?? new List<PropertyUnit>();
            return BuildOptions((list.Columns ?? new List<ListColumn>()).OrderBy(c => c.DisplayOrder).Select(c =>
            {
                PropertyUnit unit = units.FirstOrDefault(u => u.Key == c.PropertyName);
                return BuildOption(c.PropertyName, unit == null ? c.PropertyName : unit.DisplayName, null, false);
            }));
        }

        /// <summary>The layout editor's options of the properties a list can be filtered on (PropertyUnit.IncludeInFilters: a
        /// reference by its id, not its name), with their data type, which selects the operators, and a reference's record type,
        /// whose records are its values (DropDownSourceType dynamic), the ones filtered on selected.</summary>
        public static MvcHtmlString BuildListFilterSelectOptions(INCList list)
        {
            var filtered = new HashSet<string>(list.Filters == null ? new List<string>() : list.Filters.Fields.Select(f => f.PropertyName));
            return BuildOptions((list.PropertyUnits ?? new List<PropertyUnit>()).Where(u => u.IncludeInFilters).OrderBy(u => u.DisplayName)
                .Select(u => BuildOption(u.Key, u.DisplayName, ((int)u.DateType).ToString(), filtered.Contains(u.Key),
                    u.DropDownSourceType == DropDownTypeSourceEnum.dynamic ? u.DropDownSourceName : null)));
        }

        private static string BuildOption(string value, string text, string dataType, bool selected, string source = null)
        {
            var option = new TagBuilder("option");
            option.MergeAttribute("value", value);
            if (dataType != null)
                option.MergeAttribute("data-type", dataType);
            if (source != null)
                option.MergeAttribute("data-source", source);
            if (selected)
                option.MergeAttribute("selected", "selected");
            option.SetInnerText(text ?? value);
            return option.ToString();
        }

        private static MvcHtmlString BuildOptions(IEnumerable<string> options)
        {
            return MvcHtmlString.Create(string.Concat(options));
        }

        /// <summary>The text of a resource key in a resource class (its static property or ResourceManager), else defaultValue, else the key.</summary>
        public static string GetResourceString(string key, Type resourceType, string defaultValue = null)
        {
            string text = null;
            if (resourceType != null && !string.IsNullOrEmpty(key))
            {
                const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
                try
                {
                    PropertyInfo property = resourceType.GetProperty(key, flags);
                    if (property != null && property.PropertyType == typeof(string))
                        text = (string)property.GetValue(null);
                    else
                    {
                        PropertyInfo manager = resourceType.GetProperty("ResourceManager", flags);
                        if (manager != null)
                            text = ((ResourceManager)manager.GetValue(null)).GetString(key, CultureInfo.CurrentUICulture);
                    }
                }
                catch (Exception)
                {
                    text = null; // resources not loadable (outside the web host): fall back below
                }
            }
            return !string.IsNullOrEmpty(text) ? text : defaultValue ?? key;
        }

        /// <summary>A text of an App_GlobalResources class read by name.</summary>
        public static string GetDynamicResource(string className, string resourceName, string defaultValue)
        {
            return SessionHelper.GetDynamicResource(className, resourceName, defaultValue);
        }

        /// <summary>The URL of the company's logo.</summary>
        public static string GetLogoPath()
        {
            Company company = new CompanyService(SessionHelper.GetSessionInfo()).Load(SystemConsts.CompanyId);
            return company == null ? string.Empty : SessionHelper.GetImagePath(company.CompanyLogo);
        }

        #endregion

        #region Reports and schedules

        public static ReportGrouping GetGrouping(SessionInfo session, int groupId)
        {
            // with its data sources, which the report designer names its tables by (as the report view builds it)
            return new ReportGroupingService(session).BuildDataSources(groupId);
        }

        /// <summary>The last end date a recurrence starting on a date may have (the span ScheduleRecurrence allows per frequency).</summary>
        public static DateTime GetMaxRecurrenceEndDate(ScheduleFrequencyTypeEnum frequencyType, DateTime startDate)
        {
            return new ScheduleRecurrence { FrequencyType = frequencyType, StartDate = startDate }.GetMaxEndDate();
        }

        /// <summary>How a recurrence reads: "Every 2 days", "Every week on Monday, Friday", "Every month on day 5" …, with its end date.</summary>
        public static string GetScheduleRecurrenceCaption(ScheduleRecurrence recurrence)
        {
            var culture = CultureInfo.CurrentCulture;
            int every = Math.Max(1, recurrence.Frequency);
            string caption;
            switch (recurrence.FrequencyType)
            {
                case ScheduleFrequencyTypeEnum.Daily:
                    caption = recurrence.OptionFrequency == ScheduleRecurrence.SCHEDULE_FREQUENCY_DAILY_EACHWEEKDAY
                        ? "Every weekday" : every == 1 ? "Every day" : string.Format("Every {0} days", every);
                    break;
                case ScheduleFrequencyTypeEnum.Weekly:
                    caption = (every == 1 ? "Every week" : string.Format("Every {0} weeks", every))
                        + (recurrence.Weekdays != null && recurrence.Weekdays.Count > 0
                            ? " on " + string.Join(", ", recurrence.Weekdays.Select(d => culture.DateTimeFormat.GetDayName(d))) : string.Empty);
                    break;
                case ScheduleFrequencyTypeEnum.Monthly:
                    caption = (every == 1 ? "Every month" : string.Format("Every {0} months", every))
                        + (recurrence.OptionFrequency == ScheduleRecurrence.SCHEDULE_FREQUENCY_MONTHLY_ONDAYOFMONTHOFEVERYXMONTHS
                            ? " on day " + recurrence.DayOfTheMonth
                            : string.Format(" on the {0} {1}", recurrence.FirstLastOf, recurrence.Weekdays != null && recurrence.Weekdays.Count > 0
                                ? culture.DateTimeFormat.GetDayName(recurrence.Weekdays[0]) : string.Empty));
                    break;
                case ScheduleFrequencyTypeEnum.None:
                    return string.Empty;
                default:
                    caption = string.Format("Every year on {0} {1}", culture.DateTimeFormat.GetMonthName(Math.Max((short)1, recurrence.Month)), recurrence.DayOfTheMonth);
                    break;
            }
            return recurrence.EndDate > recurrence.StartDate
                ? string.Format("{0}, until {1}", caption, recurrence.EndDate.ToString("d", culture)) : caption;
        }

        #endregion
    }
}
