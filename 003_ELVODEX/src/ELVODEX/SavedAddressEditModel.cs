using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    /// <summary>
    /// Edit model for one address record that is either a customer address or a vendor address,
    /// chosen by Type; each load, save and layout step branches on that value and works through the
    /// shared Data, PropertyUnits, LookupLists and CustomFieldDefinitions held by the base model.
    /// </summary>
    public class SavedAddressEditModel : GenericEditorModel<SavedAddress>, IEditModelExtention
    {

        /// <summary>
        /// Type is handed to the base model together with a fixed false flag; every later branch
        /// reads Type rather than the concrete class of Data.
        /// </summary>
        public SavedAddressEditModel (RecordTypeEnum type) : base(type, false) { }

        /// <summary>
        /// Id of the owning customer or vendor; it is the first key passed to the service's Load
        /// and becomes the Id of CustomerRef or VendorRef on a new record.
        /// </summary>
        public int NameId { get; set; }

        /// <summary>
        /// Stays null until LoadDisplayContainers assigns it.
        /// </summary>
        public List<DisplayContainer> DisplayContainers { get; set; }


        /// <summary>
        /// A nonzero id loads an existing address, and zero builds a blank one tied to NameId with
        /// its custom fields prepared.
        /// </summary>
        public override void LoadData(int id)
        {
            dynamic ds;
            // The service is dynamic, so Load and TableName are bound at run time against
            // whichever service the helper returns for Type.
            ds = DataServiceHelper.GetService(Type, AppSession);
            
            // The early return means custom field setup below runs only for new records; a loaded
            // record keeps whatever CustomFields the service filled in.
            if (id != 0)
            {
                Data = ds.Load(NameId, id);

                return;
            }

            //we're not loading, we must be creating a new one
            if (Type == RecordTypeEnum.CustomerAddress)
            {
                //New Customer
                Data = new CustomerAddress();
                var customerAddress = (CustomerAddress)Data;

                // Links the new address to its owner before any form data exists, so the view can
                // show it.
                customerAddress.CustomerRef = new EntityRef() { Id = NameId };

                // A new customer address starts with the tax settings of the customer loaded by
                // NameId, so the user only changes them when they differ.
                var cache = new CustomerOrLeadService(AppSession).Load(NameId);

                customerAddress.ItemSalesTaxRef = cache.ItemSalesTaxRef;
                customerAddress.SalesTaxCodeRef = cache.SalesTaxCodeRef;

            }
            else
            {
                //New Vendor
                Data = new VendorAddress();
                var vendorAddress = (VendorAddress)Data;

                vendorAddress.VendorRef = new EntityRef() { Id = NameId };
            }

            // ds.TableName selects which custom field definitions apply to the new record.
            CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
            Data.CustomFields = customFieldService.SetupCustomFields(ds.TableName, CustomFieldDefinitions);
        }


        #region IEditModelExtention Members

        /// <summary>
        /// Exposes NameId under the extension interface's name; both read and write the same field.
        /// </summary>
        public int ParentId
        {
            get
            {
                return NameId;
            }
            set
            {
                NameId = value;
            }
        }

        #endregion


        /// <summary>
        /// Builds a fresh record from the posted form rather than loading the stored one, so which
        /// fields the save writes is controlled through ExcludeProperties below; returns the Id of
        /// the saved record.
        /// </summary>
        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {

            dynamic ds = null;

            // Must run first because CustomFieldDefinitions is read by SetupCustomFields,
            // ParseFormsCollection and GetPropertyUnits below.
            GetCustomFieldSchema();

            if (Type == RecordTypeEnum.CustomerAddress)
            {
                Data = new CustomerAddress();
                ds = new CustomerAddressService(AppSession);
            }
            else
            {
                Data = new VendorAddress();
                ds = new VendorAddressService(AppSession);
            }
          

            CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
            Data.CustomFields = customFieldService.SetupCustomFields(ds.TableName, CustomFieldDefinitions);
            
            //Add nocontract checbox properties to form collection
            string[] nonCheckProperties = null;
            // A comma-separated list of property names; for example "IsPrimary,IsActive" yields
            // two entries, and a missing or empty value leaves the list empty.
            string nccheckboxs = formCollection["nccheckboxprops"];
            List<string> boxList = new List<string>();
            if (!string.IsNullOrEmpty(nccheckboxs))
            {
                boxList.AddRange(nccheckboxs.Split(',').ToList());
            }

            // The box list is passed so those named properties are handled as checkboxes when the
            // form is copied into Data.
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, boxList.ToArray());
            

            #region Load the property units - note that we need this for the validation step
            // DetermineMissingProperties below compares these units with the form, so they must be
            // loaded before that step.
            PropertyUnits = SessionHelper.GetPropertyUnits(Type, LayoutTypeEnum.Editor, CustomFieldDefinitions, false, false);
            #endregion

            #region Verify that all properties that should be there are
            // Excluded names are the properties the role may not edit plus the properties absent
            // from the posted form; duplicates are not removed.
            List<string> excludedProperties = new List<string>();
            var excProps = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);
            if (excProps != null)
                excludedProperties.AddRange(excProps);
            // CustomerRef is filtered out of the combined list next, so it is always written even
            // when the form does not post it.
            excludedProperties.AddRange(FormParsingHelper.DetermineMissingProperties(PropertyUnits, formCollection, boxList));

            //remove customerref we don't want it to override this (it's set in view)
            nonCheckProperties = excludedProperties.Where(f => f != "CustomerRef").ToArray();
            #endregion

            // The service receives the names that the save must leave out.
            ds.ExcludeProperties = nonCheckProperties;

            //Save - dynamic object can keep the correct typing
            if (Type == RecordTypeEnum.CustomerAddress)
                Data = ds.Save((CustomerAddress)Data);
            else
                Data = ds.Save((VendorAddress)Data);

            // Data now holds the record returned by Save, so its Id is the stored one.
            return Data.Id;

        }

        /// <summary>
        /// Only customer addresses get lookup lists; vendor addresses leave LookupLists unchanged.
        /// </summary>
        public override void LoadLookupLists()
        {
            if (Type == RecordTypeEnum.CustomerAddress)
            {
                #region Setup Locations
                // Filter keeps active rows only: IsActive equal to "1" as a yes/no field.
                var locs = new FilterField();
                locs.FilterValueArray = "1";
                locs.PropertyName = "IsActive";
                locs.Operator = FilterOpEnum.ncEqualTo;
                locs.FieldType = DataTypeEnum.ncYesNo;

                var searchFilters = new List<FilterField>();
                searchFilters.Add(locs);

                var locationLookup = new LocationService(AppSession).List(searchFilters);

                IEnumerable<SelectListItem> lookupSelectList = locationLookup.Select(a => new SelectListItem
                {
                    Value = a.Id.ToString(),
                    Text = a.Name

                });
                // Each key matches the PropertyName of a display row in the Other tab, which is
                // how the view pairs a dropdown with its field.
                LookupLists.Add("LocationRef", lookupSelectList);
                #endregion

                #region Setup ItemSalesTaxList
                var itemSalesTaxService = new ItemSalesTaxService(AppSession);
                // The same IsActive filter list is reused for the tax services.
                var itemSalesTax = itemSalesTaxService.List(searchFilters);

                IEnumerable<SelectListItem> chxSelectList = itemSalesTax.Select(a => new SelectListItem
                {
                    Value = a.Id.ToString(),
                    Text = a.Name
                });

                LookupLists.Add("ItemSalesTaxRef", chxSelectList);
                #endregion

                #region Setup SalesTaxCodeList
                var salesTaxCodeService = new SalesTaxCalcService(AppSession);
                var salesTaxCodeList = salesTaxCodeService.List(searchFilters);

                IEnumerable<SelectListItem> taxCodeSelectList = salesTaxCodeList.Select(a => new SelectListItem
                {
                    Value = a.Id.ToString(),
                    Text = a.Name
                });

                LookupLists.Add("SalesTaxCodeRef", taxCodeSelectList);
                #endregion
            }
        }

        /// <summary>
        /// Customer and vendor addresses take their layout from LayoutEditorModel; any other Type
        /// gets the fixed layout built below.
        /// </summary>
        public void LoadDisplayContainers()
        {
            if (Type == RecordTypeEnum.CustomerAddress || Type == RecordTypeEnum.VendorAddress)
            {
                var les = new LayoutEditorModel();
                // Uses the current PropertyUnits and Data, so both should be loaded before this
                // call.
                DisplayContainers = les.GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits, Data);
                return;
            }

            DisplayContainers = new List<DisplayContainer>();

            #region Init

            // Header container with Name, IsPrimary and IsActive in one row across columns 1 to 3.
            var propContainer = new PropertiesContainer();
            propContainer.DisplayOrder = 1;

            propContainer.DisplayUnits = new List<DisplayUnit>();
            propContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "Name" });
            propContainer.DisplayUnits.Add(new DisplayProperty() { Column = 2, Row = 1, PropertyName = "IsPrimary" });
            propContainer.DisplayUnits.Add(new DisplayProperty() { Column = 3, Row = 1, PropertyName = "IsActive" });

            DisplayContainers.Add(propContainer);


            // DisplayOrder 2 places the tabs after the header container.
            TabsContainer tabsContainer = new TabsContainer();
            tabsContainer.DisplayOrder = 2;
            tabsContainer.Tabs = new List<ITabContainer>();

            #region Address
            //Information Tab
            var propertiesTab1 = new PropTabContainer();
            propertiesTab1.PropertiesContainers = new List<PropertiesContainer>();

            // Tab Ids are Type's enum name plus a suffix, so each record type gets distinct tab
            // Ids.
            propertiesTab1 = new PropTabContainer() { Id = Type.ToString() + "Address", DisplayOrder = 1, Caption = Resources.MiscLabels.Address };

            var propertiesContainer = new PropertiesContainer();
            propertiesContainer.DisplayUnits = new List<DisplayUnit>();
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "Addr1" });
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 2, PropertyName = "Addr2" });
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 3, PropertyName = "Addr3" });
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 4, PropertyName = "Addr4" });

            // City, State and Zip show labels inline; row 5 is left unused.
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 6, PropertyName = "City", ShowLabel = true, IsInline = true });
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 7, PropertyName = "State", ShowLabel = true, IsInline = true });
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 8, PropertyName = "Zip", ShowLabel = true, IsInline = true });
            propertiesContainer.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 9, PropertyName = "Country" });
            

            propertiesTab1.PropertiesContainers.Add(propertiesContainer); //adds to propertiesTab1
            tabsContainer.Tabs.Add(propertiesTab1);  //adds to tabsContainer


            #endregion

            #region Other
            //Information Tab
            var propertiesTab2 = new PropTabContainer();
            propertiesTab2.PropertiesContainers = new List<PropertiesContainer>();

            propertiesTab2 = new PropTabContainer() { Id = Type.ToString() + "Other", DisplayOrder = 2, Caption = Resources.MiscLabels.Other };

            var propertiesContainer2 = new PropertiesContainer();
            propertiesContainer2.DisplayUnits = new List<DisplayUnit>();
            propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "Contact" });
            propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 2, PropertyName = "AltContact" });
            propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 3, PropertyName = "Phone" });
            propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 4, PropertyName = "AltPhone" });
            propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 5, PropertyName = "Fax" });
            propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 6, PropertyName = "Email" });
            
            // Website and the tax and location dropdowns appear only for customer addresses,
            // matching the lists LoadLookupLists fills.
            if(Type == RecordTypeEnum.CustomerAddress)
            {
                propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 7, PropertyName = "Website" });
                propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 8, PropertyName = "SalesTaxCodeRef" });
                propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 9, PropertyName = "ItemSalesTaxRef" });
                propertiesContainer2.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 10, PropertyName = "LocationRef" });
            }

            propertiesTab2.PropertiesContainers.Add(propertiesContainer2); //adds to propertiesTab2

            tabsContainer.Tabs.Add(propertiesTab2);  //adds to tabsContainer
            #endregion



            #region Custom

            var propertiesTab3 = new PropTabContainer();
            propertiesTab3 = new PropTabContainer() { Id = Type.ToString() + "Custom", DisplayOrder = 3, Caption = Resources.MiscLabels.Custom };

            PropertiesContainer propertiesContainer3 = new PropertiesContainer();
            propertiesContainer3.DisplayUnits = new List<DisplayUnit>();

            // Custom fields fill rows from 1 in PropertyUnits order; three custom fields give rows
            // 1, 2 and 3.
            int count3 = 1;

            // Only units whose parent is CustomFields are listed, each by its Key.
            foreach (PropertyUnit pu in PropertyUnits.Where(x => x.ParentProperty == "CustomFields"))
            {

                propertiesContainer3.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = count3, PropertyName = pu.Key });

                count3++;
            }

            propertiesTab3.PropertiesContainers.Add(propertiesContainer3);

            tabsContainer.Tabs.Add(propertiesTab3);
            #endregion
            #endregion
            DisplayContainers.Add(tabsContainer);
        }   
        /// <summary>
        /// Runs role check, lookup lists, property units, display containers and data load in that
        /// order; display containers are built before LoadData replaces Data.
        /// </summary>
        public void LoadAll(int id)
        {
            // The flag is true when id is zero, i.e. a new record.
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadData(id);
        }

        /// <summary>
        /// Replaces Data with the primary address of the given owner and record type, without
        /// touching the layout or lookup lists.
        /// </summary>
        public void LoadPrimaryAddress(int nameId, RecordTypeEnum recordType)
        {
            AddressService addressService = new AddressService(AppSession);
            Data = addressService.LoadPrimary(nameId, recordType);
        }


    }
}
