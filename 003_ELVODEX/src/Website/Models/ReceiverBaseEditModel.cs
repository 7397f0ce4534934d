/*
 * Edit-page model shared by receiver and vendor-return documents. The record type given to the
 * constructor picks the menu, page title, concrete data class and service. LoadAll runs a page
 * load in order: role check, LoadData (which builds a new document or loads an existing one into
 * session), lookup lists, property units, then display containers built from those units and the
 * data. SaveData rebuilds or reloads the document from posted form fields, saves it through the
 * type's service and returns its DocNo. LoadModelForDetails swaps in a fixed charges layout, and
 * ReceiveFromPOs passes order lines to the receiver service.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class ReceiverBaseEditModel : GenericEditorModel<ReceiverBase>, IEditModelExtention
    {
        /// <summary>
        /// Any type other than Receiver gets the vendor-return edit menu.
        /// </summary>
        public ReceiverBaseEditModel(RecordTypeEnum type) : base(type, false)
        {
            if (type == RecordTypeEnum.Receiver)
                MenuId = MenuConst.RECEIVER_EDIT;
            else
                MenuId = MenuConst.VENDORRETURN_EDIT;
        }

        public List<DisplayContainer> DisplayContainers { get; set; }



        /// <summary>
        /// Vendor id of the loaded document, or 0 when there is no data or no vendor; the setter
        /// discards assigned values. LoadLookupLists uses it to filter bill addresses.
        /// </summary>
        public int ParentId
        {
            get
            {
                if (this.Data != null && Data.VendorRef != null)
                    return Data.VendorRef.Id;
                return 0;
            }
            set { }
        }

        /// <summary>
        /// Every list is filtered to active records and keyed by the property name it serves. The
        /// one filters list is shared across all calls, and the vendor filter is appended to it at
        /// the end. That step must stay last, or earlier lists would also be restricted to the
        /// vendor.
        /// </summary>
        public override void LoadLookupLists()
        {


            if (Type != RecordTypeEnum.Receiver)
                PageTitle = FenneNix.Resources.ClassNames.VendorReturn;
            else
                PageTitle = FenneNix.Resources.ClassNames.Receiver;

            var filters = new List<FilterField>
            {
                new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo }
            };

            dynamic service;

            service = new TermService(AppSession);
            var displayValues = ((List<Term>)service.List(filters)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("TermRef", displayValues);


            service = new ShipMethodService(AppSession);
            displayValues = ((List<ShipMethod>)service.List(filters)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("ShipMethodRef", displayValues);


            service = new ClassService(AppSession);
            displayValues = ((List<Class>)service.List(filters)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("ClassRef", displayValues);


            service = new LocationService(AppSession);
            displayValues = ((List<Location>)service.List(filters)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("LocationRef", displayValues);


            service = new CurrencyService(AppSession);
            // Currencies show their Code as the text, unlike the other lists, which show Name.
            displayValues = ((List<Currency>)service.List(filters)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Code });
            this.LookupLists.Add("CurrencyRef", displayValues);

            service = new VendorAddressService(AppSession);
            // With no vendor, ParentId is 0, so the address list is filtered on vendor id 0.
            filters.Add(new FilterField { FilterValueArray = ParentId.ToString(), PropertyName = "VendorRef.Id", Operator = FilterOpEnum.ncEqualTo });
            displayValues = ((List<VendorAddress>)service.List(filters)).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("BillAddressRef", displayValues);
        }

        /// <summary>
        /// Depends on PropertyUnits and Data already being loaded, which is why LoadAll calls it
        /// last.
        /// </summary>
        public void LoadDisplayContainers()
        {
            this.DisplayContainers = new List<DisplayContainer>();
            var layoutEditorModel = new LayoutEditorModel();
            this.DisplayContainers = layoutEditorModel.GetDisplayContainer(Type, LayoutTypeEnum.Editor, this.PropertyUnits, this.Data);
        }
        public int AddedVendorId
        {
            get;
            set;
        }

        /// <summary>
        /// A docNo of 0 means a new document throughout this model.
        /// </summary>
        public void LoadAll(int docNo)
        {
            CheckRole(docNo == 0);

            LoadData(docNo);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();

            // A document without a location passes 0 to the location filter check.
            int locationId = 0;
            if (Data.LocationRef != null)
                locationId = Data.LocationRef.Id;

            SessionHelper.CheckLocationFilter(AppSession, locationId);
        }

        /// <summary>
        /// Kept out of Json.NET serialization of the model. LoadData sets it only on the
        /// new-document path.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public List<String> RoleHidenProperties { get; set; }

        public override void LoadData(int docNo)
        {
            CheckRole(docNo == 0);

            // The type returned here is instantiated by reflection, and it must match the Receiver
            // or VendorReturn cast chosen below.
            object dataService = DataServiceHelper.GetType(Type);
            if (Type == RecordTypeEnum.Receiver)
                Data = (Receiver)Activator.CreateInstance(dataService as Type);
            else
                Data = (VendorReturn)Activator.CreateInstance(dataService as Type);
            Data.AppSession = AppSession;
            if (docNo == 0)
            {
                Data.IsNew = true;

                // Pre-fills the vendor when a vendor id was supplied before loading.
                if (AddedVendorId != 0)
                {
                    Data.VendorRef = new EntityRef { Id = AddedVendorId };
                }

                DocNoHelper docNoHelper = new DocNoHelper(AppSession);
                Data.DocNo = docNoHelper.GetDocNo(Data.IsNew, Data.DocNo, Type);

                DateIntervalInfo dateIntervalInfo = new DateIntervalInfo(AppSession);
                dateIntervalInfo.InitializeDates(Data);

                CustomFieldDataService customFieldDataService = new CustomFieldDataService(AppSession);
                Data.CustomFields = customFieldDataService.SetupCustomFields(Data.CustomFieldTable, this.CustomFieldDefinitions);

                // Keeps only the view-excluded properties for this role that also appear in
                // VendorHelper.PurchaseDocVendorLet. A null result gives an empty list.
                var excluded = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.View);

                if (excluded == null)
                    this.RoleHidenProperties = new List<string>();
                else
                    this.RoleHidenProperties = excluded.Where(a => VendorHelper.PurchaseDocVendorLet.Contains(a)).ToList();

            }
            else
            {
                dynamic service = DataServiceHelper.GetService(Type, AppSession);
                Data = service.LoadAll(docNo, true); // as its page loads it: the doc kept in session is the one its line links read

                // The exception is thrown before the session save, so a read-only document is
                // never stored as the session document.
                if (Data.IsReadOnly)
                    throw new Exception(ValidationErrors.DocIsReadOnly);
            }

            // Both paths end here, so the session holds either the fresh document or the loaded
            // one.
            SessionHelper.SaveDocInSessionState(Data);
        }

        public override int SaveData(FormCollection formCollection)
        {
            dynamic service = DataServiceHelper.GetService(Type, AppSession);
            // The service is set to UpdateOnly for both new and existing documents.
            service.SaveMode = SaveModeEnum.UpdateOnly;

            // Convert.ToBoolean returns false for a missing (null) field, so a form without IsNew
            // takes the existing-document path.
            bool isNew = Convert.ToBoolean(formCollection["IsNew"]);
            if (isNew)
            {
                dynamic dataService = DataServiceHelper.GetType(Type);
                if (Type == RecordTypeEnum.Receiver)
                    Data = (Receiver)Activator.CreateInstance(dataService as Type);
                else
                    Data = (VendorReturn)Activator.CreateInstance(dataService as Type);

                // New documents start with the type's default status, copying its id, name and
                // status type.
                DocStatus defaultDocStatus = new DocStatusService(AppSession).LoadDefault(Type);
                Data.StatusRef = new EntityRef { Id = defaultDocStatus.Id, Name = defaultDocStatus.Name };
                Data.StatusType = defaultDocStatus.StatusType;
            }
            else
            {
                int docNo = Convert.ToInt32(formCollection["DocNo"]);
                Data = service.Load(docNo);
                Data.AppSession = AppSession;

                // On existing documents, the totals and charge amounts are handed to the service
                // as excluded properties.
                List<string> exc = new List<string>() { "TotalAmount", "ChargesShippingAmount", "ChargesInsuranceAmount", "ChargesDutyAmount", "ChargesOtherAmount", "TotalChargesAmount" };
                service.ExcludeProperties = exc.ToArray<string>();
            }

            // Ensures an Address object exists before the form fields are parsed into the
            // document.
            Data.BillAddress = Data.BillAddress ?? new Address();

            // Order matters: the schema supplies CustomFieldDefinitions, which are needed to set
            // up the custom fields and then to parse the form.
            GetCustomFieldSchema();

            CustomFieldDataService customFieldDataService = new CustomFieldDataService(AppSession);
            Data.CustomFields = customFieldDataService.SetupCustomFields(Data.CustomFieldTable, this.CustomFieldDefinitions);

            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            service.ShareConnection(null);

            if (Type == RecordTypeEnum.Receiver)
                service.Save((Receiver)Data);
            else
                service.Save((VendorReturn)Data);

            // The history label is the type's display name plus the number; for example, DocNo
            // 1042 gives "<display name> - 1042".
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<FenneNix.RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo.ToString());

            return Data.DocNo;
        }

        /// <summary>
        /// Adds two links: vendor search first, then a new-vendor link whose text names the Ven
        /// record type.
        /// </summary>
        public void LoadQuickLinks()
        {
            this.QuickLinks = new List<LinkInfo>();
            this.QuickLinks.Add(new LinkInfo { DisplayOrder = 1, Uri = "~/vendor", LinkText = Resources.UIMsgs.SearchVendors });
            this.QuickLinks.Add(new LinkInfo { DisplayOrder = 2, Uri = "~/vendor/edit/0", LinkText = string.Format(Resources.MiscLabels.NewSomething, EnumHelper<FenneNix.RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Ven)) });
        }

        /// <summary>
        /// Reloads property units only when missing. It clears lookups and containers, so only the
        /// charges layout remains afterwards. Any propertyName other than "Charges" leaves
        /// containers empty, or null if they were null. A null propertyName throws at Equals.
        /// </summary>
        public void LoadModelForDetails(string propertyName)
        {
            if (this.PropertyUnits == null || this.PropertyUnits.Count == 0)
                LoadPropertyUnits(LayoutTypeEnum.Editor);

            this.LookupLists.Clear();

            if (this.DisplayContainers != null)
                this.DisplayContainers.Clear();

            if (propertyName.Equals("Charges"))
            {
                this.DisplayContainers = new List<DisplayContainer>();

                // One column, with the four charge amounts in rows 1 to 4.
                var displayContainer = new PropertiesContainer();
                displayContainer.DisplayUnits = new List<DisplayUnit>();
                displayContainer.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "ChargesShippingAmount" });
                displayContainer.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "ChargesInsuranceAmount" });
                displayContainer.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 3, PropertyName = "ChargesDutyAmount" });
                displayContainer.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 4, PropertyName = "ChargesOtherAmount" });

                this.DisplayContainers.Add(displayContainer);
            }

        }
        public Receiver ReceiveFromPOs(List<OrderToFill> poReceiveList)
        {
            // Uses the same role check as creating a new document, since docNo == 0 passes true
            // elsewhere.
            CheckRole(true);

            ReceiverService receiverService = new ReceiverService(AppSession);
            return receiverService.ReceiveFromPOs(poReceiveList);
        }

        public string htmlFROMPO { get; set; }


        /// <summary>
        /// DefaultValue is only metadata for serializers and designers; the property starts false
        /// because bool defaults to false.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool receiverFromPO { get; set; }

        public int VendorId
        {
            get;
            set;
        }
    }
}
