/*
 * Backs a generic editor page for many simple record kinds, with T as the record class and Type as
 * the RecordTypeEnum that chooses every type-specific branch. LoadLookupLists sets PageTitle,
 * MenuId, dropdown sources and Messages for the chosen type. LoadData then either creates a blank
 * T or loads a stored one through the service from DataServiceHelper.GetService. SaveData and
 * UpdateData turn a posted FormCollection back into Data and save it; SaveData also queues the
 * record for sync. CustomFieldDefinitions is shared state that GetCustomFieldSchema fills, and it
 * must be filled before any step that sets up or parses custom fields.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.Security;
using Newtonsoft.Json;
using FenneNix.Synchronization;
using FenneNix.Resources;
using Resources;
using System.Xml.Serialization;

namespace ELVODEX
{
    public class GenericEditorModel<T> : AppPageModel, IGenericEditor where T : new()
    {
        /// <summary>
        /// The second base argument is false only for LibraryQuery. Because of the int casts it is
        /// a plain numeric comparison of the two enum values.
        /// </summary>
        public GenericEditorModel(RecordTypeEnum type, bool forJson = false) : base(
              forJson, (int)type != (int)RecordTypeEnum.LibraryQuery)
        {
            // Created here so every case in LoadLookupLists can call Add without a null check.
            // Dictionary.Add throws ArgumentException on a duplicate key, so calling
            // LoadLookupLists twice on one instance throws.
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
            Type = type;
        }

        /// <summary>
        /// The record being edited. LoadData, SaveData and UpdateData replace it, and
        /// ValidateUnique creates a blank one when it is null.
        /// </summary>
        public T Data { get; set; }
        /// <summary>
        /// Keyed by the property name the editor binds a dropdown to, such as "ARAccountRef".
        /// Several values are deferred LINQ projections, so they are re-evaluated each time the
        /// view enumerates them.
        /// </summary>
        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }
        public RecordTypeEnum Type { get; set; }
        /// <summary>
        /// Filled by LoadData for loaded records that are not SavedTemplateBase. On save, the
        /// matching form key "SelectionsJson" carries child rows back as JSON.
        /// </summary>
        public string SelectionsJson { get; set; }

        /// <summary>
        /// A single switch on Type. Each case sets the page title and menu id and adds the lists
        /// its editor needs. A type with no case, or an empty case like WorkOrderStep, leaves
        /// LookupLists empty and PageTitle and MenuId untouched. Keys must be unique within one
        /// call.
        /// </summary>
        public virtual void LoadLookupLists()
        {

            // Shared by the Term and Discount cases. PaymentMethod creates its own AccountService
            // instead.
            var acSrv = new AccountService(AppSession);
            switch (Type)
            {
                #region Term
                case RecordTypeEnum.Term:
                    PageTitle = ClassNames.Term;
                    IEnumerable<SelectListItem> PayTypes = UIHelper.GetStaticList("TermType", AppSession);
                    LookupLists.Add("PayType", PayTypes);
                    IEnumerable<SelectListItem> DueDateDaysPrefs = UIHelper.GetStaticList("TermDayFromEnum", AppSession);
                    LookupLists.Add("DueDateDaysPref", DueDateDaysPrefs);
                    MenuId = (int)EditNavTypeEnum.Terms;
                    // Two filters combined: AccountType in the comma-separated set of payable and
                    // receivable types, and IsActive equal to 1. One query then serves both
                    // dropdowns.
                    var arApplicableAccts2 = new List<FilterField>()
                    {
                        new FilterField()
                        {
                            FilterValueArray = "AccountsPayable,AccountsReceivable",
                            PropertyName = "AccountType",
                            Operator = FilterOpEnum.ncIn,
                            FieldType = DataTypeEnum.ncString

                        },
                        new FilterField()
                        {
                            FilterValueArray = "1",
                            PropertyName = "IsActive",
                            Operator = FilterOpEnum.ncEqualTo,
                            FieldType = DataTypeEnum.ncYesNo
                        }
                    };
                    // Fetched once and then split in memory by AccountType, so the two lists below
                    // come from the same result.
                    var arAccounts = acSrv.List(arApplicableAccts2);
                    // Label is an optional "number-" prefix plus FullName. AccountNumber "1200"
                    // and FullName "Receivables" give "1200-Receivables". An empty number gives
                    // just "Receivables". Value is the account Id as a string.
                    var ARAccounts = arAccounts.Where(a => a.AccountType == AccountTypesEnum.AccountsReceivable.ToString())
                        .Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = (string.IsNullOrEmpty(a.AccountNumber) ? "" : string.Format("{0}-", a.AccountNumber)) + a.FullName });

                    // Same label rule as the receivable list, kept to accounts whose AccountType
                    // equals the AccountsPayable enum name.
                    var APAccounts = arAccounts.Where(a => a.AccountType == AccountTypesEnum.AccountsPayable.ToString())
                            .Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = (string.IsNullOrEmpty(a.AccountNumber) ? "" : string.Format("{0}-", a.AccountNumber)) + a.FullName });

                    LookupLists.Add("ARAccountRef", ARAccounts);
                    LookupLists.Add("APAccountRef", APAccounts);
                    break;
                #endregion Term

                #region Activity Status
                case RecordTypeEnum.ActivityStatus:
                    PageTitle = ClassNames.ActivityStatus;
                    MenuId = 81;
                    break;
                #endregion

                #region Manufacturer
                case RecordTypeEnum.Manufacturer:
                    PageTitle = ClassNames.Manufacturer;
                    MenuId = (int)EditNavTypeEnum.Manufacturers;
                    break;
                #endregion

                #region UomSet
                case RecordTypeEnum.UOMSet:
                    PageTitle = ClassNames.UOMSet;
                    MenuId = (int)EditNavTypeEnum.UOMSets;
                    break;
                #endregion

                #region User Group
                case RecordTypeEnum.UserGroup:
                    PageTitle = ClassNames.UserGroup;
                    MenuId = (int)EditNavTypeEnum.UserGroups;
                    // Only active users are offered as group members. ToList below materialises
                    // the projection immediately instead of leaving it deferred.
                    var userlist = new List<FilterField>();
                    userlist.Add(new FilterField()
                    {
                        FilterValueArray = "1",
                        PropertyName = "IsActive",
                        Operator = FilterOpEnum.ncEqualTo,
                        FieldType = DataTypeEnum.ncYesNo
                    });
                    var Users = new UserService(AppSession).List(userlist);
                    var UserList = Users.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name }).ToList();
                    LookupLists.Add("UserList", UserList);
                    break;
                #endregion

                #region Currency
                case RecordTypeEnum.Currency:
                    PageTitle = ClassNames.Currency;
                    MenuId = (int)EditNavTypeEnum.Currencies;
                    break;
                #endregion

                #region Uom
                case RecordTypeEnum.Uom:
                    PageTitle = ClassNames.UOM;
                    MenuId = (int)EditNavTypeEnum.UOMs;
                    break;

                #endregion
                   

                #region Account
                case RecordTypeEnum.Account:
                    PageTitle = ClassNames.Account;
                    MenuId = (int)EditNavTypeEnum.Accounts;
                    var accountTypes = UIHelper.GetStaticList("AccountTypeList", AppSession);
                    // These entries carry localized validation texts from the ValidationErrors
                    // resources under a Title key, so the account editor can look each message up
                    // by that key.
                    Messages.Add(new Notification() { Title = "ParentType", Message = ValidationErrors.ParentType });
                    Messages.Add(new Notification() { Title = "NoParent", Message = ValidationErrors.NoParent });
                    Messages.Add(new Notification() { Title = "ParentChildSame", Message = ValidationErrors.ParentChildSame });
                    Messages.Add(new Notification() { Title = "NoAccountType", Message = ValidationErrors.NoAccountType });
                    LookupLists.Add("AccountType", accountTypes);
                    break;
                #endregion

                #region Step
                case RecordTypeEnum.Step:
                    PageTitle = ClassNames.Step;
                    MenuId = (int)EditNavTypeEnum.Steps;
                    // The step editor's location choices come from the static list named
                    // "LocationList", stored under the same key.
                    var locAssignment = UIHelper.GetStaticList("LocationList", AppSession);
                    LookupLists.Add("LocationList", locAssignment);
                    break;
                #endregion

                #region Employee
                case RecordTypeEnum.Employee:
                    MenuId = (int)EditNavTypeEnum.Employees;
                    PageTitle = ClassNames.Employee;
                    // Two filters: IsActive equal to 1 and Type in a one-value set. The value is
                    // the integer of ItemTypeEnum.Assembly written as a string, so only active
                    // assembly items are returned.
                    var fltrs = new List<FilterField>();
                    fltrs.Add(new FilterField()
                    {
                        FilterValueArray = "1",
                        PropertyName = "IsActive",
                        Operator = FilterOpEnum.ncEqualTo,
                        FieldType = DataTypeEnum.ncYesNo
                    });
                  
                    fltrs.Add(new FilterField()
                    {
                        FilterValueArray = Convert.ToString(Convert.ToInt32(ItemTypeEnum.Assembly)),
                        PropertyName = "Type",
                        Operator = FilterOpEnum.ncIn,
                        FieldType = DataTypeEnum.ncString
                    });
                    var items = new ItemService(AppSession).List(fltrs);
                    // The list is stored under "ItemInventoryList" even though it holds only the
                    // assembly items selected above.
                    var ItemAssemblies = items.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });
                    LookupLists.Add("ItemInventoryList", ItemAssemblies);
                    break;
                #endregion

                #region Discount
                case RecordTypeEnum.Discount:
                    MenuId = (int)EditNavTypeEnum.Discounts;
                    PageTitle = ClassNames.Discount;
                    var salesTaxSrv = new SalesTaxCalcService(AppSession);
                    var accountTypeSrv = new AccountTypeService(AppSession);
                   
                    // Account types are read so each account label can show its type's display
                    // name.
                    var accttypes = accountTypeSrv.List();
                    // Maps NCAccountTypeID to the display AccountType. ToDictionary throws if two
                    // types share an NCAccountTypeID.
                    var acctTypeDict = accttypes.ToDictionary(key => key.NCAccountTypeID, val => val.AccountType);
                    var accounts = acSrv.List();
                    var salestaxcodes = salesTaxSrv.List();
                    // Accounts are ordered by their AccountType code. The label appends " [name]"
                    // when that code is in the dictionary. The lookup is case-sensitive here,
                    // unlike the ItemGroup case. Number "4000", FullName "Sales" and a dictionary
                    // entry "Income" give "4000-Sales [Income]".
                    var Accounts = accounts.OrderBy(a => a.AccountType).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = (string.IsNullOrEmpty(a.AccountNumber) ? "" : string.Format("{0}-", a.AccountNumber)) + a.FullName + (acctTypeDict.ContainsKey(a.AccountType) ? " [" + acctTypeDict[a.AccountType] + "]" : "") });

                    // Sales tax codes are shown by Name with the Id as value.
                    var SalesTaxCodes = salestaxcodes.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

                    LookupLists.Add("Accounts", Accounts);
                    LookupLists.Add("SalesTaxCodes", SalesTaxCodes);
                    break;
                #endregion
                case RecordTypeEnum.FOB:
                    MenuId = (int)EditNavTypeEnum.FOBs;
                    PageTitle = ClassNames.FOB;
                    break;

                #region PaymentMethod
                case RecordTypeEnum.PaymentMethod:
                    MenuId = (int)EditNavTypeEnum.PaymentMethods;
                    PageTitle = ClassNames.PaymentMethod;
                    // Tender types come from the static list "TenderType".
                    IEnumerable<SelectListItem> TenderTypes = UIHelper.GetStaticList("TenderType", AppSession);
                    LookupLists.Add("TenderType", TenderTypes);
                    // Only IsActive filters this query; the account-type split is done in memory
                    // below.
                    var arAcc = new List<FilterField>()
                    {
                        new FilterField()
                        {
                            FilterValueArray = "1",
                            PropertyName = "IsActive",
                            Operator = FilterOpEnum.ncEqualTo,
                            FieldType = DataTypeEnum.ncYesNo
                        }
                    };
                    var Acconts = new AccountService(AppSession).List(arAcc);
                    // Receivable accounts fill ARAccountRef with the same "number-FullName" label
                    // used elsewhere.
                    var AccountES = Acconts.Where(a => a.AccountType == AccountTypesEnum.AccountsReceivable.ToString())
                        .Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = (string.IsNullOrEmpty(a.AccountNumber) ? "" : string.Format("{0}-", a.AccountNumber)) + a.FullName });
                    // The second list keeps accounts whose AccountType is exactly "Bank" or whose
                    // FullName is exactly "Undeposited Funds". Both comparisons are ordinal and
                    // case-sensitive. The list is stored under APAccountRef.
                    var APAccountEs = Acconts.Where(a => a.AccountType == "Bank" || a.FullName == "Undeposited Funds")
                            .Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = (string.IsNullOrEmpty(a.AccountNumber) ? "" : string.Format("{0}-", a.AccountNumber)) + a.FullName });

                    LookupLists.Add("ARAccountRef", AccountES);
                    LookupLists.Add("APAccountRef", APAccountEs);
                    break;
                #endregion

                #region SalesTaxCode
                case RecordTypeEnum.SalesTaxCode:
                    MenuId = (int)EditNavTypeEnum.SalesTaxCodes;
                    PageTitle = ClassNames.SalesTaxCode;
                    break;
                #endregion

                #region Ship Method
                case RecordTypeEnum.ShipMethod:
                    MenuId = (int)EditNavTypeEnum.ShipMethods;
                    PageTitle = ClassNames.ShipMethod;
                    // Active items whose Type is the integer of ItemTypeEnum.Service, given as a
                    // one-value ncIn set.
                    var shipItems = new List<FilterField>()
                    {
                        new FilterField()
                        {
                            FilterValueArray = "1",
                            PropertyName = "IsActive",
                            Operator = FilterOpEnum.ncEqualTo,
                            FieldType = DataTypeEnum.ncYesNo
                        },
                        new FilterField()
                        {
                            FilterValueArray = Convert.ToString(Convert.ToInt32(ItemTypeEnum.Service)),
                            PropertyName = "Type",
                            Operator = FilterOpEnum.ncIn,
                            FieldType = DataTypeEnum.ncString
                        }

                    };
                    var Items = new ItemService(AppSession).List(shipItems);
                    // These service items feed the ItemRef dropdown.
                    var ShippItems = Items.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });
                    LookupLists.Add("ItemRef", ShippItems);
                    var SE = new ShippingCarrierEstimatorServicesService(AppSession);
                    var filters = new List<FilterField>();
                    filters.Add(new FilterField()
                    {
                        FilterValueArray = "1",
                        PropertyName = "IsActive",
                        Operator = FilterOpEnum.ncEqualTo,
                        FieldType = DataTypeEnum.ncYesNo
                    });
                    // Estimator services are listed without arguments. Each one is shown by
                    // ServiceName with its ID as value.
                    var estimatorServices = SE.List();
                    var services = estimatorServices.Select(a => new SelectListItem() { Value = a.ID.ToString(), Text = a.ServiceName });
                    LookupLists.Add("ShippingCarrierEstimatorServiceRef", services);
                    var destinations = new List<SelectListItem>();
                    // Both Value and Text are the enum entry's Text, so the field stores the
                    // destination name rather than its number.
                    destinations = EnumHelper<ShipMethodDestinationsEnum>.GetSelectList().Select(a => new SelectListItem() { Value = a.Text, Text = a.Text }).ToList();
                    LookupLists.Add("ShippingEstimatorDestinationType", destinations);
                    break;
                #endregion

                #region PackageType
                case RecordTypeEnum.PackageType:
                    MenuId = (int)EditNavTypeEnum.PackageTypes;
                    PageTitle = ClassNames.PackageType;
                    break;
                #endregion

                #region ProblemCode
                case RecordTypeEnum.ProblemCode:
                    MenuId = (int)EditNavTypeEnum.ProblemCodes;
                    PageTitle = ClassNames.ProblemCode;
                    break;
                #endregion


                #region WarrantyType
                case RecordTypeEnum.WarrantyType:
                    MenuId = (int)EditNavTypeEnum.WarrantyTypes;
                    PageTitle = ClassNames.WarrantyType;
                    break;
                #endregion

                #region RMA Type
                case RecordTypeEnum.RMAType:
                    MenuId = (int)EditNavTypeEnum.RMATypes;
                    PageTitle = ClassNames.RMAType;
                    // Repair types are sorted by Name before projection. Each one is shown by Name
                    // with its ID as value.
                    var repairTypes = new RepairTypeService(AppSession).List().OrderBy(r => r.Name);
                    LookupLists.Add("RepairTypeID", repairTypes.Select(r => new SelectListItem() { Text = r.Name, Value = r.ID.ToString() }));
                    break;
                #endregion
                case RecordTypeEnum.Attributes:
                    MenuId = (int)EditNavTypeEnum.Attributes;
                    PageTitle = ClassNames.Attribute;
                    break;
                #region Sales Reps
                case RecordTypeEnum.SalesRep:
                    MenuId = (int)EditNavTypeEnum.SalesReps;
                    PageTitle = ClassNames.SalesRep;
                    // Loads CustomFieldDefinitions now, so a later LoadData for a new SalesRep can
                    // set up its custom fields from them.
                    GetCustomFieldSchema();
                    break;
                #endregion
                #region Price Levels
                case RecordTypeEnum.PriceLevel:
                    MenuId = (int)EditNavTypeEnum.PriceLevels;
                    PageTitle = ClassNames.PriceLevel;
                    // One filter list is reused and changed in place for three queries. Each
                    // service List call runs before the next change, so changing the order of
                    // these statements changes which filters each query receives.
                    var cs = new CurrencyService(AppSession);
                    var currFilters = new List<FilterField>();
                    currFilters.Add(new FilterField()
                    {
                        FilterValueArray = "1",
                        PropertyName = "IsActive",
                        Operator = FilterOpEnum.ncEqualTo,
                        FieldType = DataTypeEnum.ncYesNo
                    });
                    // Only active currencies are listed. ToList materialises the result at once.
                    // The key string is used exactly as written.
                    var currs = cs.List(currFilters);
                    var currss = currs.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name }).ToList();
                    LookupLists.Add("CurrenyRef", currss);

                    var plts = new PriceLevelTypeService(AppSession);
                    // Clears TableName on the shared IsActive filter before the list is passed to
                    // the price-level-type service.
                    currFilters.FirstOrDefault().TableName = string.Empty;
                    // Adds "IsVendorPrice not equal to 1", so vendor price types are left out of
                    // the Types list.
                    currFilters.Add(new FilterField()
                    {
                        FilterValueArray = "1",
                        FieldName = "IsVendorPrice",
                        PropertyName = "IsVendorPrice",
                        Operator = FilterOpEnum.ncNotEqualTo,
                        FieldType = DataTypeEnum.ncYesNo
                    });
                    // Label combines name and description; a type named "Retail" with description
                    // "Standard" shows as "Retail - Standard". plts.List runs here, before the
                    // filter list is trimmed below.
                    var ptys = plts.List(currFilters).Select(a => new SelectListItem() { Text = string.Format("{0} - {1}", a.PriceLevelTypeName, a.Description), Value = a.PriceLevelTypeID.ToString() });
                    LookupLists.Add("Types", ptys);
                    // Drops every filter but IsActive, leaving the list as it was for the currency
                    // query.
                    currFilters.RemoveAll(f => f.PropertyName != "IsActive");
                    // Only active price levels whose TypeRef Id equals the Cost enum value become
                    // base price list choices.
                    var aa = new PriceLevelService(AppSession).List(currFilters).Where(x => x.TypeRef.Id == (int)PriceLevelTypeEnum.Cost)
                        .Select(p => new SelectListItem() { Text = p.Name, Value = p.Id.ToString() });

                    LookupLists.Add("BasePriceList", aa);
                    break;
                #endregion
                #region PriceLevelSingle

                // This case sets neither PageTitle nor MenuId.
                case RecordTypeEnum.PriceLevelSingle:
                    var pricelevelsingleservice = new PriceLevelService(AppSession);
                    // Lists all price levels and filters in memory to active ones of the Cost
                    // type.
                    var priceLevels = pricelevelsingleservice.List().Where(x => x.IsActive && x.TypeRef.Id == (int)PriceLevelTypeEnum.Cost)
                        .Select(p => new SelectListItem() { Text = p.Name, Value = p.Id.ToString() });

                    LookupLists.Add("PriceLevelList", priceLevels);

                    break;
                #endregion
                #region Vendor Type
                case RecordTypeEnum.VendorType:
                    MenuId = (int)EditNavTypeEnum.VendorTypes;
                    PageTitle = ClassNames.VendorType;
                    break;
                #endregion

                #region Customer Classes
                case RecordTypeEnum.Class:
                    MenuId = (int)EditNavTypeEnum.Classes;
                    PageTitle = ClassNames.Class;
                    break;
                #endregion

                case RecordTypeEnum.CustomerType:
                    MenuId = (int)EditNavTypeEnum.CustomerTypes;
                    PageTitle = ClassNames.CustomerType;
                    var cpls = new PriceLevelService(AppSession);
                    // Sorted by Name, then kept when active and when TypeRef Id is one of the ids
                    // in priceTypeArray.
                    var priceLevelss = cpls.List().OrderBy(a => a.Name).Where(x => x.IsActive && priceTypeArray.Contains(x.TypeRef.Id))
                        .Select(p => new SelectListItem() { Text = p.Name, Value = p.Id.ToString() }).ToList();

                    LookupLists.Add("PriceLevel", priceLevelss);
                    break;

                #region Item Group
                case RecordTypeEnum.ItemGroup:
                    MenuId = (int)EditNavTypeEnum.ItemGroups;
                    PageTitle = ClassNames.ItemGroup;

                    // currFilters is declared in the PriceLevel section. A switch block is one
                    // scope, so this section assigns the variable rather than declaring it. The
                    // same IsActive-only list is then passed to the account, unit and unit-set
                    // queries.
                    currFilters = new List<FilterField>()
                    {
                        new FilterField()
                        {
                            FilterValueArray = "1",
                            PropertyName = "IsActive",
                            Operator = FilterOpEnum.ncEqualTo,
                            FieldType = DataTypeEnum.ncYesNo
                        }
                    };

                    var accountTypeService = new AccountTypeService(AppSession);
                    // Keys are lower-cased, and the lookup below lower-cases AccountType too, so
                    // matching here ignores case. ToDictionary throws if two ids differ only by
                    // case.
                    var accountTypes2 = accountTypeService.List().ToDictionary(key => key.NCAccountTypeID.ToLower(), val => val.AccountType);
                  
                    var AccountList = new AccountService(AppSession).List(currFilters);
                    // Each ItemGroup list starts with a blank entry so the field can be left
                    // unset. For ItemCostType this matches RemoveBlankEnumKeys, which drops an
                    // empty posted value.
                    var accounts2 = new List<SelectListItem>() { new SelectListItem() { Text = "", Value = "" } };
                    // Same "number-FullName [type]" label as the Discount case, ordered by the
                    // account type code.
                    accounts2.AddRange(AccountList.OrderBy(a => a.AccountType).Select(a => new SelectListItem() { Text = (string.IsNullOrEmpty(a.AccountNumber) ? "" : string.Format("{0}-", a.AccountNumber)) + a.FullName + (accountTypes2.ContainsKey(a.AccountType.ToLower()) ? " [" + accountTypes2[a.AccountType.ToLower()] + "]" : ""), Value = a.Id.ToString() }).ToList());
                    var unitList = new UomService(AppSession).List(currFilters);
                    var units = new List<SelectListItem>() { new SelectListItem() { Text = "", Value = "" } };
                    units.AddRange(unitList.Select(uom => new SelectListItem() { Text = uom.Name, Value = uom.Id.ToString() }).ToList());

                    var types2 = new List<SelectListItem>() { new SelectListItem() { Text = "", Value = "" } };
                    // Item types come straight from the enum's select list, after the blank entry.
                    types2.AddRange(EnumHelper<ItemTypeEnum>.GetSelectList());

                    var Ctypes = new List<SelectListItem>() { new SelectListItem() { Text = "", Value = "" } };
                    // Cost types likewise, after the blank entry.
                    Ctypes.AddRange(EnumHelper<CostTypeEnum>.GetSelectList());
                    LookupLists.Add("ItemType", types2);
                    LookupLists.Add("ItemCostType", Ctypes);

                    LookupLists.Add("Accounts", accounts2);
                    LookupLists.Add("UomRef", units);
                    // Unit sets use the same active-only filter list as the accounts and units.
                    var uomSetList = new UomSetService(AppSession).List(currFilters);
                    var uomSets2 = new List<SelectListItem>() { new SelectListItem() { Text = "", Value = "" } };
                    uomSets2.AddRange(uomSetList.Select(uomSet => new SelectListItem() { Text = uomSet.Name, Value = uomSet.Id.ToString() }));
                    LookupLists.Add("UomSetRef", uomSets2);
                    break;
                #endregion

                #region LeadStatus
                case RecordTypeEnum.LeadStatus:
                    MenuId = (int)EditNavTypeEnum.LeadStatuses;
                    PageTitle = ClassNames.LeadStatus;
                    break;
                #endregion

                #region WorkOrder
                case RecordTypeEnum.WorkOrder:
                    MenuId = MenuConst.WORKORDER_EDIT;
                    PageTitle = ClassNames.WorkOrder;
                    // All classes are listed without a filter and projected to Id and Name.
                    var classes = new ClassService(AppSession).List();
                    var work = new List<SelectListItem>();
                    work.AddRange( classes.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name }));
                    LookupLists.Add("ClassRef", work);
                    break;
                #endregion

                #region Disassembly
                case RecordTypeEnum.Disassembly:
                    MenuId = MenuConst.DISASSEMBLY_EDIT;
                    PageTitle = ClassNames.Disassembly;
                    // Same unfiltered class list as the WorkOrder case.
                    var classesD = new ClassService(AppSession).List();
                    var workd = new List<SelectListItem>();
                    workd.AddRange(classesD.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name }));
                    LookupLists.Add("ClassRef", workd);
                    break;
                #endregion

                #region Item Sales Tax
                case RecordTypeEnum.ItemSalesTax:
                    MenuId = (int)EditNavTypeEnum.ItemSalesTaxes;
                    PageTitle = ClassNames.ItemSalesTax;
                    var vss = new VendorService(AppSession);
                    var vendors = vss.List();
                    // Vendors are sorted by Name and filtered in memory to active ones.
                    var sellerVendors = vendors.OrderBy(v => v.Name).Where(v=> v.IsActive).Select(v => new SelectListItem() { Text = v.Name, Value = v.Id.ToString() });
                    LookupLists.Add("VendorsRef", sellerVendors);
                    var currFilter = new List<FilterField>();
                    // The member choices are active item sales taxes of the Group type.
                    currFilter.Add(new FilterField() { PropertyName = "IsActive", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo});
                    // This filter sets no Operator, so it uses FilterField's default operator.
                    currFilter.Add(new FilterField() { PropertyName = "Type", FilterValueArray = ((int)ItemSalesTaxTypeEnum.Group).ToString() });
                    var item = new ItemSalesTaxService(AppSession);
                    var member = item.List(currFilter);
                    var members = member.Select(m => new SelectListItem() { Text = m.Name, Value = m.Id.ToString() });
                    LookupLists.Add("MemberItemSalesTaxRef", members);
                    // The Type dropdown is the full ItemSalesTaxTypeEnum select list.
                    LookupLists.Add("Type", EnumHelper<ItemSalesTaxTypeEnum>.GetSelectList());
                    break;
                #endregion

                #region Gateway
                case RecordTypeEnum.PaymentGateway:
                    MenuId = 39;
                    PageTitle = ClassNames.PaymentGateway;
                    // Gateways are sorted by their Gateway name and shown with their ID as value.
                    var gatewayTypes = new GatewayService(AppSession).List().OrderBy(x => x.Gateway);
                    LookupLists.Add("GatewayType", gatewayTypes.Select(a => new SelectListItem() { Text = a.Gateway, Value = a.ID.ToString() }));
                    // Only the enum entries whose Value is "1" or "3" are offered. The key holds a
                    // dot, matching a nested property path.
                    LookupLists.Add("CreditCard.GatewayRequestType", EnumHelper<GatewayTranTypeEnum>.GetSelectList().Where(g=>g.Value == "1" || g.Value == "3"));
                    // Each Notification carries a localized field label under a Title key, so the
                    // gateway editor can look labels up by key.
                    Messages.Add(new Notification() { Title = "Username", Message = PropertyNames.Username });
                    Messages.Add(new Notification() { Title = "Password", Message = PropertyNames.Password });
                    Messages.Add(new Notification() { Title = "MerchantLogin", Message = MiscLabels.MerchantLogin });
                    Messages.Add(new Notification() { Title = "TransactionKey", Message = MiscLabels.TransactionKey });
                    Messages.Add(new Notification() { Title = "AIMHasSecret", Message = MiscLabels.AIMHasSecret });
                    Messages.Add(new Notification() { Title = "EmulatorURL", Message = MiscLabels.EmulatorURL });
                    Messages.Add(new Notification() { Title = "SourceKey", Message = MiscLabels.SourceKey });
                    Messages.Add(new Notification() { Title = "ConnectionTicket", Message = MiscLabels.ConnectionTicket });
                    Messages.Add(new Notification() { Title = "Partner", Message = MiscLabels.Partner });
                    Messages.Add(new Notification() { Title = "AccountID", Message = MiscLabels.AccountID });
                    Messages.Add(new Notification() { Title = "SecretKey", Message = MiscLabels.SecretKey });
                    break;

                #endregion

                #region Shipping Carrier
                case RecordTypeEnum.ShippingCarrierAccount:
                    MenuId = 141;
                    PageTitle = ClassNames.ShippingCarrierAccount;
                    var carriers = new ShippingCarrierService(AppSession).List().OrderBy(x => x.Name);
                    // Carriers are sorted by Name and shown with their ID as value.
                    LookupLists.Add("Carrier", carriers.Select(c => new SelectListItem() { Text = c.Name, Value = c.ID.ToString() }));
                    break;
                #endregion

                #region ProductionCenter
                case RecordTypeEnum.ProductionCenter:
                    MenuId = MenuConst.PRODUCTION_CENTER;
                    PageTitle = ClassNames.ProductionCenter;
                    var pcs = new ProductionCenterService(AppSession);
                    var pcss = new ProductionCenterStepService(AppSession);
                    var steps = new StepService(AppSession);
                    break;
                #endregion

                case RecordTypeEnum.CustomMessage:
                    MenuId = 46;
                    PageTitle = ClassNames.CustomMessage;
                    break;

                #region Import
                case RecordTypeEnum.Import:
                    // A fixed set of importable record types. Each Value is the integer of its
                    // RecordTypeEnum member as a string, which the role filter below converts
                    // back.
                    IEnumerable<SelectListItem> recordType = new List<SelectListItem>() { new SelectListItem() { Text = ClassNames.Customer, Value = ((int)RecordTypeEnum.Customer).ToString() },
                        new SelectListItem() { Text = ClassNames.Lead, Value = ((int)RecordTypeEnum.Lead).ToString() },
                        new SelectListItem() { Text = ClassNames.Vendor, Value = ((int)RecordTypeEnum.Vendor).ToString() },
                        new SelectListItem() { Text = ClassNames.Contact, Value = ((int)RecordTypeEnum.Contact).ToString() },
                        new SelectListItem() { Text = ClassNames.Task, Value = ((int)RecordTypeEnum.Task).ToString() },
                        new SelectListItem() { Text = ClassNames.Log, Value = ((int)RecordTypeEnum.Log).ToString() },
                        new SelectListItem() { Text = ClassNames.Event, Value = ((int)RecordTypeEnum.Event).ToString() },
                        new SelectListItem() { Text = ClassNames.CustomerAddress, Value = ((int)RecordTypeEnum.CustomerAddress).ToString() },
                        new SelectListItem() { Text = ClassNames.VendorAddress, Value = ((int)RecordTypeEnum.VendorAddress).ToString() },
                        new SelectListItem() { Text = ClassNames.ItemVendor, Value = ((int)RecordTypeEnum.ItemVendor).ToString() },
                        new SelectListItem() { Text = ClassNames.ItemCustomer, Value = ((int)RecordTypeEnum.ItemCustomer).ToString() },
                        new SelectListItem() { Text = ClassNames.Location, Value = ((int)RecordTypeEnum.Location).ToString() },
                        new SelectListItem() { Text = ClassNames.Bin, Value = ((int)RecordTypeEnum.Bin).ToString() },
                        new SelectListItem() { Text = ClassNames.PartItem, Value = ((int)RecordTypeEnum.PartItem).ToString() },
                        new SelectListItem() { Text = ClassNames.NonPartItem, Value = ((int)RecordTypeEnum.NonPartItem).ToString() },
                        new SelectListItem() { Text = ClassNames.AssemblyItem, Value = ((int)RecordTypeEnum.AssemblyItem).ToString() },
                        new SelectListItem() { Text = ClassNames.JobItem, Value = ((int)RecordTypeEnum.JobItem).ToString() },
                        new SelectListItem() { Text = ClassNames.ServiceItem, Value = ((int)RecordTypeEnum.ServiceItem).ToString() },
                        new SelectListItem() { Text = ClassNames.OtherChargeItem, Value = ((int)RecordTypeEnum.OtherChargeItem).ToString() },
                        new SelectListItem() { Text = ClassNames.KitItem, Value = ((int)RecordTypeEnum.KitItem).ToString() },
                        new SelectListItem() { Text = ClassNames.KitComponent, Value = ((int)RecordTypeEnum.KitComponent).ToString() },
                        new SelectListItem() { Text = ClassNames.KitSelection, Value = ((int)RecordTypeEnum.KitSelection).ToString() },
                        new SelectListItem() { Text = ClassNames.BOM, Value = ((int)RecordTypeEnum.BOM).ToString() },
                        new SelectListItem() { Text = ClassNames.BOMStep, Value = ((int)RecordTypeEnum.BOMStep).ToString() },
                        new SelectListItem() { Text = ClassNames.BOMComponent, Value = ((int)RecordTypeEnum.BOMComponent).ToString() },

                        new SelectListItem() { Text = ClassNames.SalesOrder, Value = ((int)RecordTypeEnum.SalesOrder).ToString() },
                        new SelectListItem() { Text = ClassNames.Quote, Value = ((int)RecordTypeEnum.Quote).ToString() },

                        new SelectListItem() { Text = ClassNames.SalesOrderLineItem, Value = ((int)RecordTypeEnum.SalesOrderLineItem).ToString() },
                        new SelectListItem() { Text = ClassNames.CountItem, Value = ((int)RecordTypeEnum.CountItem).ToString() },
                    };
                    // Role of the current session, used to hide types the user may not view.
                    var checkRole = SessionHelper.GetRole(AppSession.RoleId, AppSession);
                    // A type stays only if the role has the View right on the role type that
                    // GetRecordTypeEnumForRole maps it to. The Where is deferred, so the role
                    // check runs when the list is enumerated.
                    LookupLists.Add("RecordType", recordType.Where(z => checkRole.GetHasRight(DataServiceHelper.GetRecordTypeEnumForRole((RecordTypeEnum)Convert.ToInt16(z.Value)), RoleRightsEnum.View)));

                    
                    // MappingRef starts as an empty list.
                    LookupLists.Add("MappingRef", new List<SelectListItem>());

                    break;
                #endregion

                case RecordTypeEnum.ActivityType:
                    #region ActivityType
                    PageTitle = ClassNames.ActivityType;
                    MenuId = MenuConst.PROFILE_ACTIVITYTYPE;
                    // Activity types come from the static list "ActivityType".
                    IEnumerable<SelectListItem> ActivityTypes = UIHelper.GetStaticList("ActivityType", AppSession);
                    LookupLists.Add("ActivityType", ActivityTypes);
                    break;
                #endregion

                #region Alert
                case RecordTypeEnum.Alert:
                    PageTitle = ClassNames.Alert;
                    MenuId = (int)EditNavTypeEnum.Alerts;
                    // The full RecordTypeEnum select list, narrowed below.
                    IEnumerable<SelectListItem> recordTypes = EnumHelper<RecordTypeEnum>.GetSelectList();
                    // Record type ids offered for alerts in every session.
                    var alertRecordTypes = new int[] { 13, 7, 120, 500, 100, 130, 6, 2, 4, 10, 1, 22, 21 };
                    // A type is kept if its id is in the fixed set, or if it is WorkOrder or
                    // Disassembly and production is enabled. Without production those two are
                    // hidden.
                    LookupLists.Add("RecordType", recordTypes.Where(r => alertRecordTypes.Contains(Convert.ToInt32(r.Value))
                        || ((Convert.ToInt32(r.Value) == (int)RecordTypeEnum.WorkOrder || Convert.ToInt32(r.Value) == (int)RecordTypeEnum.Disassembly) && SessionHelper.IsProductionEnabled()))
                        .Select(r => new SelectListItem() { Value = r.Value, Text = r.Text }));

                    IEnumerable<SelectListItem> relatedTos = EnumHelper<RelatedToRecordEnum>.GetSelectList();
                    LookupLists.Add("RelatedTo", relatedTos.Select(r => new SelectListItem() { Value = r.Value, Text = r.Text }));

                    IEnumerable<SelectListItem> runAfters = EnumHelper<RunAlertAfterEnum>.GetSelectList();
                    // Every run-after option is offered except the one whose Text is "Execute".
                    runAfters = runAfters.Where(ra => ra.Text != "Execute");
                    LookupLists.Add("RunAfter", runAfters.Select(r => new SelectListItem() { Value = r.Value, Text = r.Text }));

                    var activityTypesS = new ActivityTypeService(AppSession);
                    var activities = new List<FilterField>();
                    activities.Add(new FilterField() { PropertyName = "IsActive", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo });

                    // Active activity types whose Type is the Contact post-to value.
                    activities.Add(new FilterField() { PropertyName = "Type", FilterValueArray = ((int)ActivityTypePostToEnum.Contact).ToString(), Operator=FilterOpEnum.ncIn });
                    var ats = activityTypesS.List(activities);
                    LookupLists.Add("ActivityTypeRef", ats.Select(r => new SelectListItem() { Text = r.Name, Value = r.Id.ToString() }));

                    // A single IsActive filter list, shared by the user group and user queries
                    // below.
                    var activities2 = new List<FilterField>();
                    activities2.Add(new FilterField() { PropertyName = "IsActive", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo });
                    var ugService = new UserGroupService(AppSession);
                    // Groups are ordered by Id, not by name.
                    var userGroups = ugService.List(activities2).OrderBy(x=> x.Id);
                    LookupLists.Add("UserGroupRef", userGroups.Select(r => new SelectListItem() { Text = r.Name, Value = r.Id.ToString() }));

                    var uService = new UserService(AppSession);
                    // Users are ordered by Id as well.
                    var users = uService.List(activities2).OrderBy(x => x.Id);
                    LookupLists.Add("UserRef", users.Select(r => new SelectListItem() { Text = r.Name, Value = r.Id.ToString() }));

                    IEnumerable<SelectListItem> assignedToTypes = EnumHelper<RecordTypeEnum>.GetSelectList();
                    // Alerts can be assigned only to a User or a UserGroup.
                    assignedToTypes = assignedToTypes.Where(r => Convert.ToInt32(r.Value) == (int)RecordTypeEnum.User || Convert.ToInt32(r.Value) == (int)RecordTypeEnum.UserGroup);
                    LookupLists.Add("AssignedToType", assignedToTypes.Select(r => new SelectListItem() { Text = r.Text, Value = r.Value }));
                    // StatusRef starts as an empty list.
                    LookupLists.Add("StatusRef", new List<SelectListItem>());
                    break;
                #endregion

                case RecordTypeEnum.WorkOrderStep:
                    break;
            }
        }

        /// <summary>
        /// TypeRef ids allowed in the CustomerType price level list. The array is static, so all
        /// instances share it.
        /// </summary>
        private static int[] priceTypeArray = new int[] { 20, 30, 40, 80, 100, 110, 120 };

        /// <summary>
        /// Runs the role check first, so a refused user gets an exception before anything is
        /// created or loaded. Id 0 means a new record; any other id is loaded through the type's
        /// service.
        /// </summary>
        public virtual void LoadData(int id)
        {
            CheckRole(id == 0);

            if (id == 0)
            {
                // A new record starts from T's parameterless constructor, which the new()
                // constraint guarantees.
                Data = new T();
                if (Type == RecordTypeEnum.SalesRep)
                {
                    // The cast goes through object because T is generic. It throws
                    // InvalidCastException if this model's T is not SalesRep.
                    var salesRep = ((SalesRep)((object)Data));
                    var service1 = new CustomFieldDataService(AppSession);
                    // Uses CustomFieldDefinitions as already loaded. For SalesRep, LoadLookupLists
                    // fills it; otherwise LoadPropertyUnits or GetCustomFieldSchema must run
                    // before this.
                    salesRep.CustomFields = service1.SetupCustomFields("SalesRep", CustomFieldDefinitions);

                }
                else if (Type == RecordTypeEnum.Item_LotSer)
                {
                    // Same pattern for lot and serial records. The definitions must already be
                    // loaded, because this method does not load them.
                    var lot = ((LotOrSerial)((object)Data));
                    var service1 = new CustomFieldDataService(AppSession);
                    // Custom fields for lot and serial records are set up under the
                    // "tblItem_LotSer" key.
                    lot.CustomFields = service1.SetupCustomFields("tblItem_LotSer", CustomFieldDefinitions);
                }
            }
            else
            {
                var srvc = DataServiceHelper.GetService(Type, AppSession);
                // The service is chosen from Type alone, so T must match the class that service
                // returns.
                Data = srvc.Load(id);

                if (!(Data is SavedTemplateBase))
                {
                    // Only records that are not SavedTemplateBase get their child selections
                    // serialized for the page.
                    SelectionsJson = srvc.LoadSelectionsJson(Data);
                }
            }
        }

        /// <summary>
        /// Forwards a one-field update to the type's service. It does nothing when the type has no
        /// service.
        /// </summary>
        public virtual void UpdateSingle(int id, string noteValue, string propertyName)
        {
            var srvc = DataServiceHelper.GetService(Type, AppSession);
            if (srvc != null)
            {
                srvc.UpdateSingle(id, noteValue, propertyName);
            }
        }

        /// <summary>
        /// Loads the stored record whose id is in the form, overlays the posted values and saves
        /// it. It returns the record Id, or the SaveReorderPoint result on the special path.
        /// </summary>
        public virtual int UpdateData(FormCollection formCollection)
        {
            var srvc = DataServiceHelper.GetService(Type, AppSession);
            if (srvc != null)
            {
                // Refreshes CustomFieldDefinitions from the type's table. The parse call below
                // passes null instead of these definitions.
                GetCustomFieldSchema();
                // The id field's form key is the ValueProperty from a blank T's display hint.
                // Convert.ToInt32 turns a missing (null) value into 0 and throws FormatException
                // on non-numeric text.
                Data = srvc.Load(Convert.ToInt32(formCollection[DataServiceHelper.GetNCDisplayHint(new T()).ValueProperty]));
                // Changes the loaded object in place with the posted values.
                FormParsingHelper.ParseAndUpdateWithFormCollection(Data, formCollection, null);
                // A missing RecordType key is treated as "0". Only the exact value "3067" takes
                // the SaveReorderPoint path.
                if ((formCollection["RecordType"] ?? "0") == "3067")
                {
                    // On this path the service's return value is returned, and neither Save nor
                    // the final Id read runs.
                    return srvc.SaveReorderPoint(Data);
                }
                srvc.Save(Data);
            }
            // Reads Id through IAORecord; T must implement it for this cast to work.
            return ((IAORecord)((object)Data)).Id;
        }

        /// <summary>
        /// Builds a new record from the form, chooses a save service by Type, saves it and queues
        /// it for sync. It returns the record's Id after saving.
        /// </summary>
        public virtual int SaveData(FormCollection formCollection)

        {
            // Always starts from a blank T. Any Id in the result comes from the posted form.
            Data = new T();
            if (Type == RecordTypeEnum.SalesRep)
            {
                // SalesRep loads the custom field schema here, because the parse below needs
                // CustomFieldDefinitions to map the posted custom values.
                GetCustomFieldSchema();
                var salesRep = ((SalesRep)((object)Data));
                var service1 = new CustomFieldDataService(AppSession);
                salesRep.CustomFields = service1.SetupCustomFields("SalesRep", CustomFieldDefinitions);
            }
            // Must run before parsing, so an empty ItemCostType is never passed to the parser.
            formCollection = RemoveBlankEnumKeys(formCollection);
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);
            // Same object as Data, typed for the Id read at the end.
            IAORecord record = Data as IAORecord;
            // Declared dynamic, so Save and RecordType are bound at run time. A service lacking
            // either member fails only when the call runs.
            dynamic service = null;
            switch (Type)
            {
                case RecordTypeEnum.Term:
                    TermService terService = new TermService(AppSession);
                    var ter = Data as Term;
                    // A term keeps only one scheme. Standard terms clear the day-of-month fields,
                    // and every other type clears the standard day counts, so fields left over
                    // from the other scheme are not saved.
                    if (ter.Type == TermTypeEnum.Standard)
                    {
                        ter.DayOfMonthDue = null;
                        ter.DiscountDayOfMonth = null;
                        ter.DueNextMonthDays = null;
                    }
                    else
                    {
                        ter.StdDiscountDays = null;
                        ter.StdDueDays = null;
                    }

                    service = terService;
                    break;
                case RecordTypeEnum.EmployeeOrName:
                    // The as cast gives null for a different T, in which case the name is left as
                    // parsed.
                    var empName = Data as EmployeeOrOtherName;
                    if (empName != null)
                    {
                        // The display Name is built from the parts. First "F", empty middle and
                        // last "L" give "F L"; with middle "M" the result is "F M L".
                        if (string.IsNullOrEmpty(empName.MiddleName))
                        {
                            empName.Name = string.Format("{0} {1}", empName.FirstName, empName.LastName);
                        }
                        else
                        {
                            empName.Name = string.Format("{0} {1} {2}", empName.FirstName, empName.MiddleName, empName.LastName);
                        }
                    }
                    service = new EmployeeOrOtherNameService(AppSession);
                    break;
                case RecordTypeEnum.Attributes:
                    service = new StyleAttributeService(AppSession);
                    // When the form posts SelectionsJson, the child rows are replaced with the
                    // deserialized list; otherwise they stay as parsed. The cases below follow the
                    // same pattern for their own child collections.
                    if (formCollection.AllKeys.Contains("SelectionsJson"))
                    {
                        (Data as StyleAttribute).Selections = JsonConvert.DeserializeObject<List<StyleAttributeSelection>>(formCollection["SelectionsJson"]);
                    }
                    break;
                case RecordTypeEnum.PriceLevel:
                    service = new PriceLevelService(AppSession);
                    // Volume price details come from the JSON list when it is posted.
                    if (formCollection.AllKeys.Contains("SelectionsJson"))
                    {
                        (Data as PriceLevel).PriceLevelDetailVolume = JsonConvert.DeserializeObject<List<PriceLevelDetailVolume>>(formCollection["SelectionsJson"]);
                    }
                    break;
                case RecordTypeEnum.ItemSalesTax:
                    service = new ItemSalesTaxService(AppSession);
                    // Group members are deserialized from SelectionsJson.
                    if (formCollection.AllKeys.Contains("SelectionsJson"))
                    {
                        (Data as ItemSalesTax).Members = JsonConvert.DeserializeObject<List<ItemSalesTaxGroupMember>>(formCollection["SelectionsJson"]);
                    }
                    break;
                case RecordTypeEnum.UOMSet:
                    service = new UomSetService(AppSession);
                    // Unit-set detail rows are deserialized from SelectionsJson.
                    if (formCollection.AllKeys.Contains("SelectionsJson"))
                    {
                        (Data as UomSet).Details = JsonConvert.DeserializeObject<List<UomSetDetail>>(formCollection["SelectionsJson"]);
                    }
                    break;
                case RecordTypeEnum.ProductionCenter:
                    service = new ProductionCenterService(AppSession);
                    // Steps of the production center are deserialized from SelectionsJson.
                    if (formCollection.AllKeys.Contains("SelectionsJson"))
                    {
                        (Data as ProductionCenter).Steps = JsonConvert.DeserializeObject<List<Step>>(formCollection["SelectionsJson"]);
                    }
                    break;
                case RecordTypeEnum.CustomField_Def:
                    service = new CustomFieldDataService(AppSession);
                    // Selection values of a custom field definition are deserialized from
                    // SelectionsJson.
                    if (formCollection.AllKeys.Contains("SelectionsJson"))
                    {
                        (Data as CustomFieldDefinition).Selections = JsonConvert.DeserializeObject<List<CustomFieldSelection>>(formCollection["SelectionsJson"]);
                    }
                    break;
                // The cases below create a specific service instead of using DataServiceHelper's
                // default for the type.
                case RecordTypeEnum.KitSelection:
                    service = new KitSelectionService(AppSession);
                    break;
                case RecordTypeEnum.KitComponent:
                    service = new KitComponentService(AppSession);
                    break;
                case RecordTypeEnum.BOMComponent:
                    service = new BOMComponentService(AppSession);
                    break;
                case RecordTypeEnum.BOMStep:
                    service = new BOMStepService(AppSession);
                    break;
                case RecordTypeEnum.Import:
                    service = new ImportJobService(AppSession);
                    break;
                case RecordTypeEnum.Attachment:
                    service = new AttachmentService(AppSession);
                    break;
                case RecordTypeEnum.WorkOrderStep:
                    service = new WorkOrderStepService(AppSession);
                    break;
                case RecordTypeEnum.User:
                    service = new UserService(AppSession);
                    break;
                case RecordTypeEnum.UserGroup:
                    service = new UserGroupService(AppSession);
                    break;
                case RecordTypeEnum.PriceLevelSingle:
                    // PriceLevelSingle saves through the detail price level service, not
                    // PriceLevelService.
                    service = new PriceLevelDetailPriceLevelService(AppSession);
                    break;

                case RecordTypeEnum.LeadStatus:
                    service = new LeadStatusService(AppSession);
                    break;
                case RecordTypeEnum.ReorderAnalysis:
                    service = new ReorderAnalysisService(AppSession);
                    break;
                default:
                    // Every other type uses the service that DataServiceHelper maps to it. That
                    // may be null, which skips saving.
                    service = DataServiceHelper.GetService(Type, AppSession);
                    break;
            }

            if (service != null)
            {
                // SpecialMessage is set from the accounting integration check before the save,
                // using the same record and service.
                SpecialMessage = GenericModelHelper.HandleExcludedDueToAccountingInt(AppSession, Data, service);
                IAORecord dt = Data as IAORecord;
                // Read before Save, which may change Id, so the sync queue learns whether this
                // save was an insert.
                bool newEntity = (dt.Id == 0);
                service.Save(Data);
                var synQueueSrvc = new SyncQueueService(AppSession);
                // Queues the saved record for sync, passing the service's RecordType and the
                // insert flag.
                synQueueSrvc.HandleAddToSyncQueue(Data, service.RecordType, newEntity);
            }
            // Returns the Id as it stands after Save, or as parsed when no service was found.
            return record.Id;
        }


        public void AddTypeSpecificFiles()
        {

        }

        /// <summary>
        /// ScriptIgnore keeps this property out of JavaScriptSerializer output. The next two
        /// properties use it the same way.
        /// </summary>
        [ScriptIgnore]
        public string SpecialMessage { get; set; }
        [ScriptIgnore]
        public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
        [ScriptIgnore]
        public List<PropertyUnit> PropertyUnits { get; set; }
        /// <summary>
        /// Loads the custom field schema and then the property units for the requested layout,
        /// which defaults to Editor. GetUnit depends on this having run.
        /// </summary>
        public virtual void LoadPropertyUnits(LayoutTypeEnum layoutType = LayoutTypeEnum.Editor)
        {
            GetCustomFieldSchema();
            PropertyUnits = SessionHelper.GetPropertyUnits(Type, layoutType, CustomFieldDefinitions);
        }

        /// <summary>
        /// Looks up the type's service only to get its TableName, then loads that table's custom
        /// field schema into CustomFieldDefinitions. Type must have a service from
        /// DataServiceHelper.
        /// </summary>
        public void GetCustomFieldSchema()
        {
            var srvc = DataServiceHelper.GetService(Type, AppSession);
            
            var srvc1 = new CustomFieldDataService(AppSession);

            CustomFieldDefinitions = srvc1.LoadCustomFieldSchema(false, srvc.TableName);
        }

        /// <summary>
        /// The service's Unique check always gets an object: Data, or a blank T when Data is null.
        /// The id and text are passed through unchanged.
        /// </summary>
        public void ValidateUnique(string textData, int id)
        {
            var srvc = DataServiceHelper.GetService(Type, AppSession); ;
            if (Data == null)
            {
                var type = DataServiceHelper.GetType(Type);
                Data = new T();
            }
            srvc.Unique(Data, id, textData);
        }

        /// <summary>
        /// Changes and returns the same collection. Only ItemGroup is affected, and a blank or
        /// missing ItemCostType key is removed.
        /// </summary>
        private FormCollection RemoveBlankEnumKeys(FormCollection formCollection)
        {
            if (Type == RecordTypeEnum.ItemGroup && string.IsNullOrEmpty(formCollection["ItemCostType"]))
            {
                formCollection.Remove("ItemCostType");
            }

            return formCollection;
        }

        /// <summary>
        /// Returns the first unit whose Key equals the name, or null if none does. PropertyUnits
        /// must be loaded first.
        /// </summary>
        public PropertyUnit GetUnit(string propertyName)
        {
            return PropertyUnits.Where(p => p.Key == propertyName).FirstOrDefault();
        }

        /// <summary>
        /// An empty message means the role may add (new record) or edit this type. Any other text
        /// is thrown as the exception's message.
        /// </summary>
        public void CheckRole(Boolean isNewRecord)
        {
            String checkMsg = SessionHelper.GetCheckRoleAddOrEditMsg(AppSession.RoleId, isNewRecord, this.Type);

            if (checkMsg.Length > 0)
                throw new Exception(checkMsg);
        }

    }
}
