/*
 * Backs the edit page for two document kinds, shipping documents and customer returns, chosen by
 * the record type given to the constructor, which also picks the menu entry used for access.
 * LoadAll is the entry point for showing the page: it checks the role, builds or loads the
 * document through LoadData, stores it in session, throws on read-only documents, then fills
 * lookup lists, layout units and display containers in that order. SaveData rebuilds the document
 * from a posted form and saves it through a service resolved from the record type.
 * LoadModelForDetails builds a small one-column popup layout for shipping, discount or item tax
 * fields. _customerId carries a preset customer into a new document, either from ApplyCustomer or
 * from the posted form.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace ELVODEX
{
    /// <summary>
    /// Data is typed as ShipDocBase, but the instances put into it are ShipDoc when Type is ShipDoc
    /// and CustomerReturn otherwise.
    /// </summary>
    public class ShipDocBaseEditorModel : GenericEditorModel<ShipDocBase>, IEditModelExtention
    {
        /// <summary>
        /// Zero means no preset customer; LoadData only attaches a customer to a new document when
        /// this is non-zero.
        /// </summary>
        private int _customerId;

        /// <summary>
        /// Any record type other than ShipDoc gets the customer-return menu id, so the constructor
        /// does not restrict which types are passed in.
        /// </summary>
        public ShipDocBaseEditorModel(RecordTypeEnum type, bool bypassmenucheck = false) : base(type)
        {
            BypassMenuCheck = bypassmenucheck;
            if (type == RecordTypeEnum.ShipDoc)
            {
                MenuId = MenuConst.SHIPDOC_EDIT;
            }
            else
            {
                MenuId = MenuConst.CUSTOMER_RETURN_EDIT;
            }
        }
        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Derived from the loaded document's customer reference, giving 0 when there is no
        /// document or no customer.
        /// </summary>
        public int ParentId
        {
            get
            {
                if (Data != null && Data.CustomerRef != null)
                {
                    return Data.CustomerRef.Id;
                }
                return 0;
            }
            // Assignments are dropped, so the value always follows Data.CustomerRef.
            set
            {
            }
        }

        /// <summary>
        /// Must be called before LoadData to take effect, since only the new-document path of
        /// LoadData reads the stored id.
        /// </summary>
        public void ApplyCustomer(int customerId)
        {
            _customerId = customerId;
        }

        public override void LoadData(int docNo)
        {
            // The instance is created up front for both paths; for an existing document it is
            // replaced by the service result below.
            var doc = DataServiceHelper.GetType(Type);
            if (this.Type == RecordTypeEnum.ShipDoc)
            {
                Data = (ShipDoc)Activator.CreateInstance(doc);
            }
            else
            {
                Data = (CustomerReturn)Activator.CreateInstance(doc);
            };
            this.Data.AppSession = this.AppSession;
            // A document number of 0 is the convention for a new document; any other value is
            // loaded from storage.
            if (docNo == 0)
            {
                this.Data.IsNew = true;
                DocNoHelper dnh = new DocNoHelper(this.AppSession);
                // The number passed in is whatever the freshly created instance holds, so the
                // helper decides the number for a new document.
                this.Data.DocNo = dnh.GetDocNo(this.Data.IsNew, this.Data.DocNo, this.Type);
                DateIntervalInfo helper = new DateIntervalInfo(this.AppSession);
                helper.InitializeDates(this.Data);
                CustomFieldDataService cdfs = new CustomFieldDataService(this.AppSession);
                this.Data.CustomFields = cdfs.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
                if (_customerId != 0)
                {
                    Data.CustomerRef = new EntityRef() { Id = _customerId };
                }
                // The role's hidden-property list is narrowed to names also in
                // SalesDocCustomerLet; for example hidden ["CustomerRef","Memo"] with only
                // CustomerRef in that list leaves ["CustomerRef"]. This list is only built for new
                // documents.
                var rolehiddenproperties = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);
                if (rolehiddenproperties == null)
                {
                    RoleHidenProperties = new List<string>();
                }
                else
                {
                    RoleHidenProperties = rolehiddenproperties.Where(a => CustomerBaseHelper.SalesDocCustomerLet.Contains(a)).ToList();
                }

                CustomerBaseHelper.PopulateSalesRepIfNecessary(this.Data, this.AppSession);
            }
            else
            {
                dynamic service = DataServiceHelper.GetService(Type, AppSession);
                this.Data = service.LoadAll(docNo); // with its lines: the doc kept in session is the one its page's line links (lineitem/EditBin ...) read
            }
            
            // Runs for both new and existing documents, so the session always holds the document
            // that was just built or loaded.
            SessionHelper.SaveDocInSessionState(Data);
        }

        /// <summary>
        /// Excluded from Newtonsoft.Json serialization of the model.
        /// </summary>
        [JsonIgnore]
        public List<string> RoleHidenProperties{ get; set; }
        public void LoadAll(int docNo)
        {
            // The role is checked before anything is loaded, passing true when a new document is
            // being created.
            this.CheckRole(docNo == 0);
            this.LoadData(docNo);

            // The check comes after LoadData, so a read-only document has already been stored in
            // session when this throws.
            if (Data.IsReadOnly)
            {
                throw new Exception(FenneNix.Resources.ValidationErrors.DocIsReadOnly);
            }
            // Order matters: display containers are built from PropertyUnits, which
            // LoadPropertyUnits fills just before.
            this.LoadLookupLists();
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            // A document without a sales rep or location passes 0 to the session filter checks.
            var sr = 0;
            if (Data.SalesRepRef != null)
            {
                sr = Data.SalesRepRef.Id;
            }
            SessionHelper.CheckSalesRepFilter(AppSession, sr);
            var loc = 0;
            if (Data.LocationRef != null)
            {
                loc = Data.LocationRef.Id;
            }
            SessionHelper.CheckLocationFilter(AppSession, loc);
        }

        public void LoadDisplayContainers()
        {
            LayoutEditorModel lem = new LayoutEditorModel();
            DisplayContainers = lem.GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits, Data);

        }

        /// <summary>
        /// Reads Data.CustomerRef, so it must run after LoadData or SaveData has set Data.
        /// </summary>
        public override void LoadLookupLists()
        {
            if (Type == RecordTypeEnum.ShipDoc)
            {
                PageTitle = FenneNix.Resources.ClassNames.ShipDoc;
            }
            else
            {
                PageTitle = FenneNix.Resources.ClassNames.CustomerReturn;
            }

            // One filter list is shared and mutated through the whole method; each service sees
            // whatever filters are in it at the time of its call.
            var filters = new List<FilterField>();
            filters.Add(new FilterField() { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });

            TermService ts = new TermService(this.AppSession);
            var tList = ts.List(filters);
            var tLL = from a in tList
                      select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
            this.LookupLists.Add("TermRef", tLL);

            ShipMethodService sms = new ShipMethodService(this.AppSession);
            var smList = sms.List(filters);
            var smLL = from a in smList
                       select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
            this.LookupLists.Add("ShipMethodRef", smLL);

            SalesRepService srs = new SalesRepService(this.AppSession);
            // For a session sales rep filter of {3, 7} this adds an Id filter with the value
            // "3,7", limiting the list to those reps.
            if (AppSession.SalesRefFilter != null && AppSession.SalesRefFilter.Count() > 0)
            {
                filters.Add(
                    new FilterField()
                    {
                        PropertyName = "Id",
                        Operator = FilterOpEnum.ncIn,
                        FilterValueArray = string.Join(",", AppSession.SalesRefFilter),
                        FieldType = DataTypeEnum.ncInt
                    });
            }
            var sList = srs.List(filters);
            var sLL = from a in sList
                      select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
            this.LookupLists.Add("SalesRepRef", sLL);

            // Drops the sales rep Id filter again so classes, discounts and item sales taxes are
            // filtered on IsActive alone.
            filters.RemoveAll(f => f.PropertyName != "IsActive");
            ClassService cs = new ClassService(this.AppSession);
            var cList = cs.List(filters);
            var cLL = from a in cList
                      select new SelectListItem() { Value = a.Id.ToString(), Text = a.FullName };
            this.LookupLists.Add("ClassRef", cLL);

            DiscountService dcs = new DiscountService(this.AppSession);
            var dcList = dcs.List(filters);
            var dcLL = from a in dcList
                       select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
            this.LookupLists.Add("DiscountRef", dcLL);

            ItemSalesTaxService ists = new ItemSalesTaxService(this.AppSession);
            var istList = ists.List(filters);
            var istLL = from a in istList
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
            this.LookupLists.Add("ItemSalesTaxRef", istLL);

            LocationService locSvc = new LocationService(this.AppSession);
            // Same pattern as sales reps: the session location filter narrows only the location
            // list and is removed again below.
            if (AppSession.LocationFilter != null && AppSession.LocationFilter.Count() > 0)
            {
                filters.Add(
                    new FilterField()
                    {
                        PropertyName = "Id",
                        Operator = FilterOpEnum.ncIn,
                        FilterValueArray = string.Join(",", AppSession.LocationFilter),
                        FieldType = DataTypeEnum.ncInt
                    });
            }
            var locList = locSvc.List(filters);
            var locLL = from a in locList
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
            this.LookupLists.Add("LocationRef", locLL);

            filters.RemoveAll(f => f.PropertyName != "IsActive");
            CurrencyService cSvc = new CurrencyService(this.AppSession);
            var curList = cSvc.List(filters);
            var curLL = from a in curList
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Code };
            this.LookupLists.Add("CurrencyRef", curLL);

            FOBService fobSvc = new FOBService(this.AppSession);
            var fobList = fobSvc.List(filters);
            // FOB entries use the name as both value and text, so the document stores the text
            // rather than an id.
            var fobLL = from a in fobList
                        select new SelectListItem() { Value = a.Name, Text = a.Name };
            this.LookupLists.Add("FOB", fobLL);

            ContactService ConSvc = new ContactService(this.AppSession);
            // The contact list is only added when a customer is set, so the ContactRef key is
            // absent for documents without one.
            if (this.Data.CustomerRef !=null)
            {
                filters.Add(new FilterField() { PropertyName = "CustomerRef.Id", Operator = FilterOpEnum.ncEqualTo, FilterValueArray = this.Data.CustomerRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                var conList = ConSvc.List(filters);
                var conLL = from a in conList
                            select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
                this.LookupLists.Add("ContactRef", conLL);
            }
        }

        /// <summary>
        /// Builds the document from the posted form, saves it and returns its number.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
            int docNo = Convert.ToInt32(formCollection["DocNo"]);
            // A missing form key gives 0 here, because Convert.ToInt32 returns 0 for a null
            // string.
            _customerId = Convert.ToInt32(formCollection["h_customerId"]);
            dynamic service = DataServiceHelper.GetService(Type, AppSession);
            service.SaveMode = SaveModeEnum.UpdateInventory;

            var newDoc = Activator.CreateInstance(DataServiceHelper.GetType(Type));
            DocNoHelper dnh = new DocNoHelper(this.AppSession);
            ((IDoc)newDoc).DocNo = docNo;
            // The helper decides newness from a blank instance holding only the posted number.
            bool isNew = dnh.IsNew((IDoc)newDoc);
            if (isNew)
            {
                if (Type == RecordTypeEnum.ShipDoc)
                {
                    Data = (ShipDoc)newDoc;
                }
                else
                {
                    Data = (CustomerReturn)newDoc;
                }

                // A new document always gets a customer reference, even when the form carried 0.
                Data.CustomerRef = new EntityRef() { Id = _customerId };
            }
            else
            {
                // Uses Load, not LoadAll as LoadData does, before the form values are laid over
                // the stored document.
                Data = service.Load(docNo);
            }

            // Custom fields and AppSession are set up before the form is parsed, so posted custom
            // field values have a place to land.
            GetCustomFieldSchema();
            CustomFieldDataService cdfs = new CustomFieldDataService(this.AppSession);
            Data.CustomFields = cdfs.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            Data.AppSession = AppSession;

            FormParsingHelper.ParseFormsCollection(this.Data, formCollection, CustomFieldDefinitions);
            // The cast fixes the argument's static type, which picks the Save overload through the
            // dynamic call.
            if (Type == RecordTypeEnum.ShipDoc)
            {
                service.Save((ShipDoc)Data);
            }
            else
            {
                service.Save((CustomerReturn)Data);
            }
            // Runs after Save, so the address is copied from the document that was just stored.
            this.Data.SaveAddressToCustomer();
            // The history entry reads as the record type's display name, " - ", then the document
            // number.
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);
            // Returns the number held by Data after Save rather than the number read from the
            // form.
            return Data.DocNo;
        }


        /// <summary>
        /// Builds a popup model for one field group, replacing any lookup lists and containers
        /// already on the model.
        /// </summary>
        public void LoadModelForDetails(string propertyName)
        {
            if (PropertyUnits == null || PropertyUnits.Count == 0)
            {
                LoadPropertyUnits(LayoutTypeEnum.Editor);
            }
            // Clearing first lets this run on a model that already went through LoadLookupLists
            // without mixing old entries in.
            this.LookupLists.Clear();
            if (DisplayContainers != null)
            {
                DisplayContainers.Clear();
            }
            dynamic service = new TermService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField() { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            // Ship method and discount each have their own branch that returns early; any other
            // property name falls through to the item sales tax layout.
            if (propertyName == "ShipMethodRef")
            {
                service = new ShipMethodService(this.AppSession);
                var smList = (List<ShipMethod>)service.List(filters);
                var smLL = from a in smList
                           select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
                this.LookupLists.Add("ShipMethodRef", smLL);

                // Ship and discount groups draw their tax codes from the same service, added under
                // different keys.
                service = new SalesTaxCalcService(this.AppSession);
                var stcList = (List<SalesTaxCode>)service.List(filters);
                var stcLL = from a in stcList
                            select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
                this.LookupLists.Add("ShipSalesTaxCodeRef", stcLL);

                DisplayContainers = new List<DisplayContainer>();
                PropertiesContainer pc = new PropertiesContainer();
                pc.DisplayUnits = new List<DisplayUnit>() {
                        new DisplayProperty()
                        {
                            Column = 1,
                            Row = 1,
                            PropertyName = "ShipMethodRef"
                        },
                        new DisplayProperty()
                        {
                            Column = 1,
                            Row = 2,
                            PropertyName = "ShipSalesTaxCodeRef"
                        },
                        new DisplayProperty()
                        {
                            Column = 1,
                            Row = 3,
                            PropertyName = "ShipAmount"
                        }
                };
                DisplayContainers.Add(pc);
                return;
            }
            // The discount layout has four rows, adding DiscountRate to the amount row.
            if (propertyName == "DiscountRef")
            {
                service = new DiscountService(this.AppSession);
                var smList = (List<Discount>)service.List(filters);
                var smLL = from a in smList
                           select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
                this.LookupLists.Add("DiscountRef", smLL);

                service = new SalesTaxCalcService(this.AppSession);
                var stcList = (List<SalesTaxCode>)service.List(filters);
                var stcLL = from a in stcList
                            select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
                this.LookupLists.Add("DiscountSalesTaxCodeRef", stcLL);

                DisplayContainers = new List<DisplayContainer>();
                PropertiesContainer pc = new PropertiesContainer();
                pc.DisplayUnits = new List<DisplayUnit>() {
                        new DisplayProperty()
                        {
                            Column = 1,
                            Row = 1,
                            PropertyName = "DiscountRef"
                        },
                        new DisplayProperty()
                        {
                            Column = 1,
                            Row = 2,
                            PropertyName = "DiscountSalesTaxCodeRef"
                        },
                        new DisplayProperty()
                        {
                            Column = 1,
                            Row = 3,
                            PropertyName = "DiscountAmount"
                        },
                        new DisplayProperty()
                        {
                            Column = 1,
                            Row = 4,
                            PropertyName = "DiscountRate"
                        }
                };
                DisplayContainers.Add(pc);
                return;
            }
            // Default case for any name other than ShipMethodRef or DiscountRef.
            service = new ItemSalesTaxService(this.AppSession);
            var istList = (List<ItemSalesTax>)service.List(filters);
            var istLL = from a in istList
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
            this.LookupLists.Add("ItemSalesTaxRef", istLL);
            DisplayContainers = new List<DisplayContainer>();
            PropertiesContainer pc1 = new PropertiesContainer();
            // The rate row is marked Disabled, so only the tax reference is editable in this
            // popup.
            pc1.DisplayUnits = new List<DisplayUnit>()
                {
                    new DisplayProperty()
                    {
                        Column = 1,
                        Row = 1,
                        PropertyName = "ItemSalesTaxRef"
                    },
                    new DisplayProperty()
                    {
                        Column = 1,
                        Row = 2,
                        PropertyName = "ItemSalesTaxRate",
                        Disabled = true
                    }
                };
            DisplayContainers.Add(pc1);

        }
        /// <summary>
        /// Both links share DisplayOrder 2, so their relative order rests on how the consumer sorts
        /// equal values.
        /// </summary>
        public void LoadQuickLinks()
        {
            this.QuickLinks = new List<LinkInfo>();
            this.QuickLinks.Add(new LinkInfo() { DisplayOrder = 2, Uri = "~/customer", LinkText = Resources.UIMsgs.SearchCustomers });
            this.QuickLinks.Add(new LinkInfo() { DisplayOrder = 2, Uri = "~/customer/edit/0", LinkText = string.Format(Resources.MiscLabels.NewSomething, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Customer)) });
        }

        /// <summary>
        /// Performs the same role check as creating a new document, and always goes through
        /// ShipDocService whatever Type the model holds.
        /// </summary>
        public List<OrderToFillResult> CreateFromSOs(List<OrderToFill> soFillList)
        {
            this.CheckRole(true);
            var orderFiller = new ShipDocService(this.AppSession);
            return orderFiller.CreateFromSO(soFillList);
        }

        /// <summary>
        /// DefaultValue is metadata only; the property starts false because that is the default for
        /// bool.
        /// </summary>
        [DefaultValue(false)]
        public bool shipDocFromSO { get; set; }
        public int customerID { get; set; }

        public string htmlFROMSO { get; set; }

    }
}
