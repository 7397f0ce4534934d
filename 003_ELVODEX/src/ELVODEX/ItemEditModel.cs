/*
 * Backs the edit page for one inventory item. The constructor picks the concrete record type from
 * the item kind and registers the duplicate-UPC preference and two front-end notifications.
 * LoadAll runs in a fixed order: role check, lookup lists, property units, data, then the display
 * layout, which reads the loaded Data. SaveData builds a fresh instance of the same concrete class
 * and fills it from the posted form. It then saves it either through the style service or through
 * Data.Save, and records history. The model's state is kept in _itemType, Type and Data, and every
 * load and save step reads it.
 */
using FenneNix;
using FenneNix.Resources;
using FenneNix.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>
    /// Type and _itemType must agree, because LoadData and SaveData cast the instance created from
    /// Type according to _itemType.
    /// </summary>
    public class ItemEditModel : GenericEditorModel<Item>, IEditModelExtention
    {
        /// <summary>
        /// Set only by the item-type constructor; the parameterless constructor leaves it at the
        /// enum's zero value.
        /// </summary>
        private ItemTypeEnum _itemType;

        /// <summary> Creates a new instance of the ItemEditModel, initializing everything accordingly </summary>
        public ItemEditModel(ItemTypeEnum itemType)
            : base(RecordTypeEnum.Item, false)
        {
            MenuId = (int)MenusEnum.FullItem;
            _itemType = itemType;

            // There is no default case, so an item type not listed here keeps the base
            // RecordTypeEnum.Item passed to the base constructor.
            switch (_itemType)
            {
                case ItemTypeEnum.Part: Type = RecordTypeEnum.PartItem; break;
                case ItemTypeEnum.Service: Type = RecordTypeEnum.ServiceItem; break;
                case ItemTypeEnum.Job: Type = RecordTypeEnum.JobItem; break;
                case ItemTypeEnum.NonInventoryPart: Type = RecordTypeEnum.NonPartItem; break;
                case ItemTypeEnum.Kit: Type = RecordTypeEnum.KitItem; break;
                case ItemTypeEnum.OtherCharge: Type = RecordTypeEnum.OtherChargeItem; break;
                case ItemTypeEnum.Assembly: Type = RecordTypeEnum.AssemblyItem; break;
            }

            // If several preferences share the name, FirstOrDefault takes the first; when none
            // exists, a new one is made so Preferences always holds an AllowDuplicateUPCs entry,
            // with "0" when no value is set.
            CompanyPref pref = SessionHelper.GetPreferences(AppSession).Where(p => p.PreferenceName == "AllowDuplicateUPCs").FirstOrDefault();

            if (pref == null)
                pref = new CompanyPref { PreferenceName = "AllowDuplicateUPCs" };

            if (string.IsNullOrEmpty(pref.PreferenceValue))
                pref.PreferenceValue = "0";

            /*
             * The usage of this notification is currently within the front-end only, hard-coded to title "AllowDuplicateUPCs"
            */
            Messages.Add(new Notification() { Title = "AllowDuplicateUPCs", Message = ValidationErrors.AllowDuplicateUPCs });
            // Notification titles act as keys the page looks up, so they must stay exactly as
            // written.
            Messages.Add(new Notification() { Title = "ProxyRefRequired", Message = ValidationErrors.ProxyRefRequired });

            /** Have to mimick matching IEditModelExtention to other editors **/
            Preferences.Add(pref);
        }

        /// <summary>
        /// Does none of the setup above: MenuId, Preferences and Messages stay untouched and Type
        /// remains RecordTypeEnum.Item.
        /// </summary>
        public ItemEditModel() : base(RecordTypeEnum.Item, false) { }

        /// <summary> Loads necessary lookup lists </summary>
        public override void LoadLookupLists()
        {
            // Declared dynamic so each region can reassign a different service class; List is
            // resolved at run time, and the cast to List<T> throws if a service returns another
            // type.
            dynamic service;
            IEnumerable<SelectListItem> items;
            // Limits every lookup to active records (IsActive equal to "1"); the same list is
            // extended with a price-level filter later, so it must stay last.
            List<FilterField> filterFields = new List<FilterField>() 
            { 
                new FilterField() { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo }
            };

            // Not going to make AccountTypeService for the account types, so create
            // dictionary for lookup
            AccountTypeService atlds = new AccountTypeService(AppSession);
            // All are shown lower case in here, so use ToLower on the AccountType coming back here
            Dictionary<string, string> accountTypes = atlds.List().ToDictionary(i => i.NCAccountTypeID.ToLower(), i => i.AccountType);

            #region Accounts

            service = new AccountService(AppSession);
            // Accounts are sorted by account type, and each label is "Number-FullName [TypeName]".
            // For example, number "4000", name "Sales", type mapped to "Income" gives "4000-Sales
            // [Income]". With no number, only "Sales [Income]" is shown, and the bracket is left
            // out when the type has no match. Both sides are lower-cased, so the type match
            // ignores case; ToDictionary above throws if two type IDs differ only by case.
            items = ((List<Account>)service.List(filterFields)).OrderBy(a => a.AccountType).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = (string.IsNullOrEmpty(a.AccountNumber) ? "" : string.Format("{0}-", a.AccountNumber)) + a.FullName +
                (accountTypes.ContainsKey(a.AccountType.ToLower()) ? " [" + accountTypes[a.AccountType.ToLower()] + "]" : "") });

            // The same deferred Select result backs all four account lookups, so the projection
            // runs again each time one of them is enumerated.
            LookupLists.Add("COGSAccountRef", items);
            LookupLists.Add("AssetAccountRef", items);
            LookupLists.Add("ExpenseAccountRef", items);
            LookupLists.Add("IncomeAccountRef", items);

            #endregion

            #region Uom

            service = new UomService(AppSession);
            items = ((List<Uom>)service.List(filterFields)).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("UomRef", items);

            #endregion

            #region Salestaxcode

            service = new SalesTaxCalcService(AppSession);
            items = ((List<SalesTaxCode>)service.List(filterFields)).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("SalesTaxCodeRef", items);

            #endregion

            #region Class

            service = new ClassService(AppSession);
            items = ((List<Class>)service.List(filterFields)).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("ClassRef", items);

            #endregion

            #region Manufacturer

            service = new ManufacturerService(AppSession);
            items = ((List<Manufacturer>)service.List(filterFields)).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("ManufacturerRef", items);

            #endregion

            #region UomSet

            service = new UomSetService(AppSession);
            items = ((List<UomSet>)service.List(filterFields)).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("UomSetRef", items);

            #endregion

            #region WarranteeType

            service = new WarrantyTypeService(AppSession);
            items = ((List<WarrantyType>)service.List(filterFields)).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("WarrantyTypeRef", items);

            #endregion

            #region Pricelevel

            service = new PriceLevelService(AppSession);

            // Appended only now so the earlier lists, whose List calls have already run, are not
            // narrowed; it restricts price levels to the item kind.
            filterFields.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "EntityPriceType",
                FilterValueArray = ((int)PriceLevelTypeEnum.Item).ToString()
            });

            items = ((List<PriceLevel>)service.List(filterFields)).Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });

            LookupLists.Add("PriceLevelRef", items);

            #endregion
        }

        /// <summary> Saves posted data back to the database </summary>
        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {
            // The concrete class comes from Type, so it matches what the item-type constructor
            // selected.
            object o = Activator.CreateInstance(DataServiceHelper.GetType(Type)); // Create instance instead of calling query, so we can set defaults when Id is 0

            // Unlike LoadData there is no default case, so an unlisted item type leaves Data as it
            // was before this call.
            switch (_itemType)
            {
                case ItemTypeEnum.Part: Data = (PartItem)o; break;
                case ItemTypeEnum.Service: Data = (ServiceItem)o; break;
                case ItemTypeEnum.Job: Data = (JobItem)o; break;
                case ItemTypeEnum.NonInventoryPart: Data = (NonPartItem)o; break;
                case ItemTypeEnum.OtherCharge: Data = (OtherChargeItem)o; break;
                case ItemTypeEnum.Kit: Data = (KitItem)o; break;
                case ItemTypeEnum.Assembly: Data = (AssemblyItem)o; break;
            }

            GetCustomFieldSchema(); // We have to get schema before saving, that way we don't try to save the FieldRefs themselves
            CustomFieldDataService cfds = new CustomFieldDataService(AppSession);

            string[] excludeProperties = null;
            // Kits exclude only ImageFile. Other types also skip IntegrationRef, and existing
            // records additionally skip TrackLotOrSerial, so that flag can be set only when the
            // item is created. A missing form Id converts to 0 and counts as new; a non-numeric
            // one throws.
            if (Data.Type != ItemTypeEnum.Kit)
            {
                if (Convert.ToInt32(formCollection["Id"]) == 0) // Data is parsed from the form below: its Id is still 0 here
                {
                    excludeProperties = new string[] { "IntegrationRef", "ImageFile" };
                }
                else
                {
                    excludeProperties = new string[] { "IntegrationRef", "ImageFile", "TrackLotOrSerial" };
                }
            }
            else
            {
                excludeProperties = new string[] { "ImageFile" };
            }

            // Custom fields are built before parsing so the parser has slots to fill from the
            // form.
            Data.CustomFields = cfds.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            // Items in the style group are saved through StyleService instead, which skips
            // Data.Save and CopyFrom; the cast throws if Data is not an ItemBuyOrSell.
            if (Data.ItemGroupRef.Id == SystemConsts.StyleItemGroupId)
            {
                StyleService service = new StyleService(AppSession);
                service.UpdateStyle((ItemBuyOrSell)Data);
            }
            else
            {
                Data.AppSession = AppSession;
                Data.Save(_itemType, excludeProperties);

                // Runs after Save because the copy target is the Id the save produced, which is
                // still 0 beforehand for a new item.
                if (CopyFromId != 0)
                {
                    ItemService service = new ItemService(AppSession);
                    service.CopyFrom(CopyFromId, Data.Id);
                }
            }

            // Recorded on both save paths, using the final Id and name.
            SessionHelper.SaveRecordHistory(AppSession, RecordTypeEnum.Item, Data.Id, Data.FullName);
            return Data.Id;
        }

        #region Proxy is required

        /// <summary>
        /// Set to true only in LoadDisplayContainers, when accounting settings exist, inventory is
        /// not synced and the item type tracks quantity; nothing here sets it back to false.
        /// </summary>
        public bool ProxyIsRequired { get; private set; }

        #endregion

        /// <summary> Loads data into the model. Pass in 0 to load new instance of data. </summary>
        public override void LoadData(int id)
        {
            ItemService itemService = new ItemService(AppSession);
            int styleId = 0;

            if (id != 0)
            {
                // A non-zero result means the item belongs to a style.
                styleId = itemService.GetVariantItemStyleId(id);
            }

            // Create instance instead of calling query, so we can set defaults when Id is 0
            object o = Activator.CreateInstance(DataServiceHelper.GetType(Type));

            switch (_itemType)
            {
                case ItemTypeEnum.Part: Data = (PartItem)o; break;
                case ItemTypeEnum.Service: Data = (ServiceItem)o; break;
                case ItemTypeEnum.Job: Data = (JobItem)o; break;
                case ItemTypeEnum.NonInventoryPart: Data = (NonPartItem)o; break;
                case ItemTypeEnum.OtherCharge: Data = (OtherChargeItem)o; break;
                case ItemTypeEnum.Kit: Data = (KitItem)o; break;
                case ItemTypeEnum.Assembly: Data = (AssemblyItem)o; break;
                // Any other item type is loaded as a plain Item.
                default: Data = (Item)o; break;
            }

            Data.AppSession = AppSession;

            // New records get custom-field slots and default values from ApplyRules instead of a
            // database load.
            if (id == 0)
            {
                CustomFieldDataService cfds = new CustomFieldDataService(AppSession);
                Data.CustomFields = cfds.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);

                ItemService service = new ItemService(AppSession);
                service.ApplyRules(Data);
            }
            else
            {
                // A variant loads its style record instead of itself. For example, id 42 with
                // style 10 loads record 10; a style id of 0, or one equal to 42, loads 42.
                if (styleId != 0 && styleId != id)
                {
                    id = styleId;
                }

                Data.Load(id);
            }

            // Uses MenuId, which only the item-type constructor sets.
            PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession) + " - " + Data.Name;
        }

        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Needs Data loaded first, because it casts Data and reads its Id and IntegrationRef. It
        /// builds the input layout, then removes or disables display units by item type and by
        /// preferences.
        /// </summary>
        public void LoadDisplayContainers()
        {
            AccountingIntegrationContainer acctgSettings = AppSession.GetAccountingSettings();
            // Both preferences default to false when unset.
            bool allowEditToGroupDefaults = SessionHelper.GetPrefValue("AllowEditGroup", typeof(bool), false);
            bool useUOMSets = SessionHelper.GetPrefValue("EnableUOMSets", typeof(bool), false);

            DisplayContainers = new List<DisplayContainer>();

            LayoutEditorModel le = new LayoutEditorModel();

            ItemStruct itemParams = new ItemStruct() { acctgSettings = acctgSettings, allowEditToGroupDefaults = allowEditToGroupDefaults, useUOMSets = useUOMSets, _itemType = this._itemType };

            // Replaces the empty list assigned above with the layout for this record type.
            DisplayContainers = le.GetDisplayContainer(DataServiceHelper.GetRecordTypeEnumForRole(Type), LayoutTypeEnum.Input, PropertyUnits, Data, false, helperObject: itemParams);

            LayoutEditor lEdit = new LayoutEditor(DisplayContainers);

            // Kits, and setups without UOM sets, keep the single UomRef; otherwise only UomSetRef
            // remains. Either one is disabled unless group defaults may be edited.
            if (itemParams._itemType == ItemTypeEnum.Kit || (itemParams.useUOMSets == false))
            {
                lEdit.RemoveDisplayUnit("UomSetRef");
                lEdit.ToggleDisableDisplayUnit("UomRef", !itemParams.allowEditToGroupDefaults);
            }
            else if (itemParams.useUOMSets == true)
            {
                lEdit.RemoveDisplayUnit("UomRef");
                lEdit.ToggleDisableDisplayUnit("UomSetRef", !itemParams.allowEditToGroupDefaults);
            }

            // The proxy field appears only when accounting settings exist and inventory is not
            // synced to accounting.
            if ((acctgSettings == null) || ((acctgSettings != null) && (AppSession.SyncInventoryToAccounting)))
            {
                lEdit.RemoveDisplayUnit("ProxyRef");
            }

            // Under those same conditions, quantity-tracking types must have a proxy, which is the
            // ProxyRefRequired notification's case.
            if (acctgSettings != null && !AppSession.SyncInventoryToAccounting && ConversionsHelper.IsTrackQuantityType(_itemType))
            {
                ProxyIsRequired = true;
            }

            // Kits lose pricing, cost, income, tax, expense and class fields; every other type
            // keeps IncomeAccountRef but can lock it.
            if (itemParams._itemType == ItemTypeEnum.Kit)
            {
                lEdit.RemoveDisplayUnit("Price");
                lEdit.RemoveDisplayUnit("StdCost");
                lEdit.RemoveDisplayUnit("IncomeAccountRef");
                lEdit.RemoveDisplayUnit("SalesTaxCodeRef");
                lEdit.RemoveDisplayUnit("ExpenseAccountRef");
                lEdit.RemoveDisplayUnit("ClassRef");
            }
            else
            {
                lEdit.ToggleDisableDisplayUnit("IncomeAccountRef", !itemParams.allowEditToGroupDefaults);
            }

            // Only parts and assemblies can be marked as having a weight. Assemblies
            // take on the characteristics (weight, volume) of its members
            if (itemParams._itemType != ItemTypeEnum.Part && itemParams._itemType != ItemTypeEnum.Assembly && itemParams._itemType != ItemTypeEnum.NonInventoryPart)
            {
                lEdit.RemoveDisplayUnit("Weight");
                lEdit.RemoveDisplayUnit("Volume");
            }

            // Types without quantity tracking drop inventory accounts, bins and lot/serial fields
            // and keep the expense account; tracking types do the opposite.
            if (!ConversionsHelper.IsTrackQuantityType(itemParams._itemType))
            {
                lEdit.RemoveDisplayUnit("COGSAccountRef");
                lEdit.RemoveDisplayUnit("AssetAccountRef");
                lEdit.RemoveDisplayUnit("BinRef");
                lEdit.RemoveDisplayUnit("MaxQty");
                lEdit.RemoveDisplayUnit("TrackLotOrSerial");
                lEdit.RemoveDisplayUnit("WarrantyTypeRef");
                lEdit.ToggleDisableDisplayUnit("ExpenseAccountRef", !itemParams.allowEditToGroupDefaults);
            }
            else
            {
                // Safe to cast only because IsTrackQuantityType accepted this type; a mismatching
                // class would throw here.
                ItemHasQuantity item = (ItemHasQuantity)Data;

                // New items keep the warranty field because TrackLotOrSerial can still be set on
                // creation, matching the save exclusion for existing records.
                if (Data.Id != 0 && !item.TrackLotOrSerial)
                {
                    lEdit.RemoveDisplayUnit("WarrantyTypeRef");
                }
                lEdit.RemoveDisplayUnit("ExpenseAccountRef");
                lEdit.ToggleDisableDisplayUnit("COGSAccountRef", !itemParams.allowEditToGroupDefaults);
                lEdit.ToggleDisableDisplayUnit("AssetAccountRef", !itemParams.allowEditToGroupDefaults);
            }

            // The purchasing tab stays visible only for parts, assemblies, services and
            // non-inventory parts.
            if (itemParams._itemType != ItemTypeEnum.Part && itemParams._itemType != ItemTypeEnum.Assembly && itemParams._itemType != ItemTypeEnum.Service && itemParams._itemType != ItemTypeEnum.NonInventoryPart)
            {
                lEdit.HideTab("ItemPurchasing");
            }

            #region StdCost

            bool stdCost = false;

            // Checked before ItemBuyOrSell so an assembly is judged by the rollup rule. StdCost is
            // disabled when an assembly uses RollupCost or a buy/sell item uses StdCost.
            if (Data is AssemblyItem)
            {
                stdCost = ((AssemblyItem)Data).CostType == CostTypeEnum.RollupCost;
            }
            else if (Data is ItemBuyOrSell)
            {
                stdCost = ((ItemBuyOrSell)Data).CostType == CostTypeEnum.StdCost;
            }

            lEdit.ToggleDisableDisplayUnit("StdCost", stdCost);

            #endregion

            // Reorder fields apply to parts only; build fields apply to assemblies only.
            if (itemParams._itemType != ItemTypeEnum.Part)
            {
                lEdit.RemoveDisplayUnit("ReorderPoint");
                lEdit.RemoveDisplayUnit("ReorderAmount");
            }

            if (itemParams._itemType != ItemTypeEnum.Assembly)
            {
                lEdit.RemoveDisplayUnit("BuildPoint");
                lEdit.RemoveDisplayUnit("BuildAmount");
                lEdit.RemoveDisplayUnit("MakeTime");
            }

            if (itemParams._itemType != ItemTypeEnum.Part && itemParams._itemType != ItemTypeEnum.Assembly && itemParams._itemType != ItemTypeEnum.NonInventoryPart)
            {
                lEdit.RemoveDisplayUnit("ManufacturerRef");
                lEdit.RemoveDisplayUnit("ManufacturerPartNo");
                lEdit.RemoveDisplayUnit("UPC");
            }

            // An item already linked to an integration record also drops the proxy field, whatever
            // the settings.
            if (!string.IsNullOrEmpty(Data.IntegrationRef.Id))
            {
                lEdit.RemoveDisplayUnit("ProxyRef");
            }
        }

        /// <summary>
        /// Read by SaveData after a regular, non-style save; 0 means no copy.
        /// </summary>
        public int CopyFromId { get; set; }

        public void LoadAll(int id)
        {
            // A zero id is checked as a create, any other id as an edit.
            CheckRole(id == 0);

            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Input);
            // Must come before LoadDisplayContainers, which reads Data.
            LoadData(id);

            LoadDisplayContainers();
        }

        #region IEditModelExtention

        /// <summary>
        /// Always returns 0, and the setter discards any value, so items never report a parent.
        /// </summary>
        public int ParentId
        {
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }
        #endregion
    }
}
