/*
 * Editor model for a vendor record. It fills lookup lists for vendor type, terms, currency and
 * payables account. It saves by parsing the posted form into a new Vendor, making sure a primary
 * billing address is present, and for an existing vendor building a list of properties to exclude
 * from the save. After the save it queues the vendor for synchronization when it has no proxy,
 * then records history. LoadAll has to load Data and PropertyUnits before LoadDisplayContainers,
 * because the layout is built from both.
 */
using FenneNix;
using ELVODEX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class VendorEditorModel : GenericEditorModel<Vendor>, IEditModelExtention
    {
        public VendorEditorModel() : base(RecordTypeEnum.Vendor, false)
        {
            MenuId = MenuConst.VENDOR_EDIT;
        }

        public override void LoadLookupLists()
        {
            // LoadAll replaces this title later with one taken from the menu.
            this.PageTitle = FenneNix.Resources.ClassNames.Vendor;

            VendorTypeService vtSvc  = new VendorTypeService(this.AppSession);
            // One filter list (IsActive equals 1) is reused for vendor types, terms and
            // currencies, then extended with an AccountType filter before the account query, so
            // accounts must match both conditions.
            var vendorTypeFilter = new List<FilterField>()
            {
                new FilterField()
                {
                    FilterValueArray = "1",
                    PropertyName = "IsActive",
                    Operator = FilterOpEnum.ncEqualTo,
                    FieldType = DataTypeEnum.ncYesNo
                }
            };
            var vendorTypes = from vt in vtSvc.List(vendorTypeFilter) select new SelectListItem() { Value = vt.Id.ToString(), Text = vt.FullName };
            this.LookupLists.Add("TypeRef", vendorTypes);

            TermService termSvc = new TermService(this.AppSession);
            var terms = from vt in termSvc.List(vendorTypeFilter) select new SelectListItem() { Value = vt.Id.ToString(), Text = vt.Name };
            this.LookupLists.Add("TermRef", terms);

            CurrencyService currSvc = new CurrencyService(this.AppSession);
            var currency = from vt in currSvc.List(vendorTypeFilter) select new SelectListItem() { Value = vt.Id.ToString(), Text = vt.Code };
            this.LookupLists.Add("CurrencyRef", currency);

            vendorTypeFilter.Add(new FilterField()
            {
                FilterValueArray = "AccountsPayable",
                PropertyName = "AccountType",
                Operator = FilterOpEnum.ncLike,
                FieldType = DataTypeEnum.ncString
            });

            AccountService glService = new AccountService(this.AppSession);
            AccountTypeService atSvc = new AccountTypeService(this.AppSession);
            // Maps account type id to its display name; ToDictionary throws if two entries share
            // an NCAccountTypeID.
            var accountTypes = atSvc.List().ToDictionary(i => i.NCAccountTypeID, i => i.AccountType);

            // Accounts are sorted by AccountType and labelled as "FullName [TypeName]" when the
            // type id is in the map, or as the bare FullName otherwise.
            var accounts = from acct in glService.List(vendorTypeFilter) orderby acct.AccountType select
                            new SelectListItem() { Value = acct.Id.ToString(), Text = (acct.FullName) + (accountTypes.ContainsKey(acct.AccountType)? " [" + accountTypes[acct.AccountType] + "]" : "") };
            this.LookupLists.Add("APAccountRef", accounts);
        }

        public override int SaveData(FormCollection formCollection)
        {
            // Data is rebuilt from scratch each save, so the vendor's Id, and with it the
            // new-or-existing choice below, comes only from the parsed form.
            this.Data = new Vendor();
            this.GetCustomFieldSchema();

            CustomFieldDataService cfService = new CustomFieldDataService(AppSession);
            this.Data.CustomFields = cfService.SetupCustomFields("Vendor", this.CustomFieldDefinitions);

            String[] excludeProps = null;

            // Comma-separated names of the checkbox fields; they are passed both to the form
            // parser and to DetermineMissingProperties.
            var nccheckboxprops = formCollection["nccheckboxprops"];
            List<string> checkboxProps = new List<String>();
            if (!String.IsNullOrEmpty(nccheckboxprops))
            {
                checkboxProps.AddRange(nccheckboxprops.Split(',').ToList<string>());
            }

            FormParsingHelper.ParseFormsCollection(this.Data, formCollection, this.CustomFieldDefinitions, checkboxProps.ToArray());
            if (Data.BillAddresses == null)
            {
                Data.BillAddresses = new List<VendorAddress>();
            }
            // A new vendor gets a placeholder address named "Primary" marked as primary; an
            // existing vendor instead gets its stored primary address loaded from the address
            // service.
            if (this.Data.Id == 0)
            {
                Data.BillAddresses.Add(new VendorAddress() { Name = "Primary", IsPrimary = true });
            }
            else
            {
                AddressService addrSvc = new AddressService(AppSession);
                ContactService contactSvc = new ContactService(AppSession);

                Data.BillAddresses.Add((VendorAddress)addrSvc.LoadPrimary(Data.Id, RecordTypeEnum.Vendor));

                PropertyUnits = SessionHelper.GetPropertyUnits(Type, LayoutTypeEnum.Editor, CustomFieldDefinitions);

                // The exclusion list always holds IntegrationRef, then adds any properties the
                // role may not edit, then adds editor properties absent from the posted form; it
                // is handed to the service as ExcludeProperties.
                List<string> skipPropertyList = new List<string>();
                skipPropertyList.Add("IntegrationRef");
                var skipList = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, this.Type, RoleRightsEnum.Edit);
                if (skipList != null)
                {
                    skipPropertyList.AddRange(skipList);
                }
                skipPropertyList.AddRange(FormParsingHelper.DetermineMissingProperties(PropertyUnits, formCollection, checkboxProps));
                excludeProps = skipPropertyList.ToArray();
            }

            // PrimaryBillAddress takes the common properties of the first address in
            // BillAddresses, which may be one parsed from the form rather than the one added
            // above.
            Data.PrimaryBillAddress.CopyCommonProperties(Data.BillAddresses.FirstOrDefault());

            VendorService svc = new VendorService(this.AppSession);
            svc.ExcludeProperties = excludeProps;
            
            svc.ShareConnection(null);
            svc.Save(this.Data);


            // The sync queue entry is added only when HasProxy is false.
            if (!this.Data.HasProxy)
            {
                FenneNix.Synchronization.SyncQueueService syncQsvc = new FenneNix.Synchronization.SyncQueueService(this.AppSession);
                syncQsvc.AddToSyncQ(RecordTypeEnum.Vendor, this.Data.Id, this.Data);
            }

            SessionHelper.SaveRecordHistory(AppSession, Type, Data.Id, Data.Name);

            return Data.Id;
        }

        public override void LoadData(int id)
        {
            // After the base load, a new record (id 0) gets its custom fields set up under the
            // "Vendor" table name.
            base.LoadData(id);
            if (id == 0)
            {
                CustomFieldDataService cfService = new CustomFieldDataService(AppSession);
                Data.CustomFields = cfService.SetupCustomFields("Vendor", CustomFieldDefinitions);
            }
        }

        public List<DisplayContainer> DisplayContainers { get; set; }

        public void LoadDisplayContainers()
        {
            LayoutEditorModel layoutModel = new LayoutEditorModel();
            DisplayContainers = layoutModel.GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits, Data);
            LayoutEditor layout = new LayoutEditor(DisplayContainers);
            // The ProxyRef unit is removed from the layout whenever the vendor's IntegrationRef
            // has a non-empty Id.
            if (!String.IsNullOrEmpty(Data.IntegrationRef.Id))   layout.RemoveDisplayUnit("ProxyRef");
        }

        /// <summary>
        /// Loads all necessary models
        /// </summary>
        /// <param name="id"></param>
        public void LoadAll(int id)
        {
            // Passes true when creating a new vendor (id 0) and false when editing an existing
            // one.
            this.CheckRole(id == 0);
            this.LoadData(id);
            this.LoadLookupLists();
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadDisplayContainers();
            // With a name, the title becomes "<menu title> - <vendor name>"; without one it is the
            // menu title alone.
            if (!String.IsNullOrEmpty(Data.Name))
            {
                PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession) + " - " + Data.Name;
            }
            else
            {
                PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession);
            }
        }

        /// <summary>
        /// ParentId always reads 0, and values assigned to it are discarded.
        /// </summary>
        public int ParentId
        {
            set
            {

            }
            get
            {
                return 0;
            }
        }
    }
}
