/*
 * Builds the editor model for a repair order: it fills dropdown lists from several entity
 * services, loads an existing record or prepares a new one, and describes the page layout as
 * ordered containers of display properties. LoadAll drives the editor page and calls the role
 * check, the lookups, the property units, the data and then the layout in that order, because the
 * layout reads Data and IsInternal, which LoadData sets. SaveData rebuilds the record from a
 * posted form, saves it and returns its document number. LoadModelForDetails replaces the lookups
 * and layout with a smaller set of discount fields.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class RepairOrderBaseEditModel : GenericEditorModel<RepairOrder>, IEditModelExtention
    {
        /// <summary>
        /// The record type goes to the base model and is later read back as Type. The menu id is
        /// set here and set again in LoadLookupLists.
        /// </summary>
        public RepairOrderBaseEditModel(RecordTypeEnum type)
            : base(type, false)
        {
            MenuId = MenuConst.REPAIRORDER_EDIT;
        }

        /// <summary>
        /// Derived from the loaded record's customer, or 0 when there is no record or no customer.
        /// The setter discards its value, so assigning ParentId changes nothing.
        /// </summary>
        public int ParentId
        {
            get
            {
                if (Data != null && Data.CustomerRef != null)
                    return Data.CustomerRef.Id;

                return 0;
            }
            set
            {
                // noop
            }
        }

        /// <summary>
        /// Stays null until LoadDisplayContainers or LoadModelForDetails builds it.
        /// </summary>
        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// When true, the layout leaves out the customer, ship-to, ship method, terms and sales rep
        /// fields. LoadData copies it from an existing record; for a new record it stays false
        /// unless a caller sets it.
        /// </summary>
        public bool IsInternal;

        public override void LoadLookupLists()
        {
            PageTitle = FenneNix.Resources.ClassNames.RepairOrder;
            MenuId = MenuConst.REPAIRORDER_EDIT;

            // One filter, IsActive equal to "1" as a yes/no value, is built once and passed to
            // every List call below, so each dropdown offers only active entries.
            var filters = new List<FilterField>();
            filters.Add(new FilterField {
                FilterValueArray = "1",
                PropertyName = nameof(Term.IsActive),
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            });

            // Declared dynamic so one variable can hold each service type in turn. List is bound
            // at run time, and each cast to List<T> throws if a service returns another type. The
            // list is fetched right away, but the projection to SelectListItem runs only when the
            // view enumerates it.
            dynamic service = new TermService(AppSession);
            var selectList =
                from a in (List<Term>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            // Each list is stored under the name of the reference property it fills.
            LookupLists.Add("TermRef", selectList);

            service = new ShipMethodService(AppSession);
            selectList =
                from a in (List<ShipMethod>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("ShipMethodRef", selectList);

            service = new ClassService(AppSession);
            selectList =
                from a in (List<Class>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("ClassRef", selectList);

            service = new SalesRepService(AppSession);
            selectList =
                from a in (List<SalesRep>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("SalesRepRef", selectList);

            service = new CustomerService(AppSession);
            selectList =
                from a in (List<Customer>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("CustomerRef", selectList);

            service = new DiscountService(AppSession);
            selectList =
                from a in (List<Discount>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("DiscountRef", selectList);

            // Statuses are not filtered by IsActive; GetStatuses returns those for this record
            // type.
            service = new DocStatusService(AppSession);
            selectList =
                from a in (List<DocStatus>)service.GetStatuses(Type)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("StatusRef", selectList);

            service = new PriceLevelService(AppSession);
            selectList =
                from a in (List<PriceLevel>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("PriceLevelRef", selectList);

            service = new ItemSalesTaxService(AppSession);
            selectList =
                from a in (List<ItemSalesTax>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("ItemSalesTaxRef", selectList);
        }

        public void LoadDisplayContainers()
        {
            // Each call starts a new list, so any earlier layout is dropped.
            DisplayContainers = new List<DisplayContainer>();

            PropertiesContainer pc = new PropertiesContainer { DisplayUnits = new List<DisplayUnit>() };

            // The counter closes the gaps left by hidden fields. An external order gets
            // CustomerRef 1, DocNo 2, Date 3, ShipToRef 4 and ShipMethodRef 5; an internal one
            // gets DocNo 1 and Date 2.
            var column = 1;

            if (!IsInternal)
            {
                // The link template holds the customer id property between # marks.
                var prop = new DisplayProperty
                {
                    Column = column++,
                    Row = 1,
                    PropertyName = nameof(RepairOrder.CustomerRef),
                    ShowLabel = true,
                    Link = new LinkInfo
                    {
                        Uri = "~/customer/CustomerOrLead/#CustomerRef.Id#"
                    }
                };

                pc.DisplayUnits.Add(prop);
            }

            // The document number can be edited only on a new record. Data must already be loaded,
            // because IsNew is read from it here.
            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = column++,
                Row = 1,
                PropertyName = nameof(RepairOrder.DocNo),
                Disabled = !Data.IsNew
            });

            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = column++,
                Row = 1,
                PropertyName = nameof(RepairOrder.Date)
            });

            if (!IsInternal)
            {
                pc.DisplayUnits.Add(new DisplayProperty
                {
                    Column = column++,
                    Row = 1,
                    PropertyName = nameof(RepairOrder.ShipToRef)
                });

                pc.DisplayUnits.Add(new DisplayProperty
                {
                    Column = column++,
                    Row = 1,
                    PropertyName = nameof(RepairOrder.ShipMethodRef)
                });
            }

            DisplayContainers.Add(pc);

            pc = new PropertiesContainer { DisplayUnits = new List<DisplayUnit>() };

            // The second row numbers its columns again from 1. External: TermRef 1, SalesRepRef 2,
            // ClassRef 3, EstCompletionDate 4. Internal: ClassRef 1, EstCompletionDate 2.
            column = 1;
            if (!IsInternal)
            {
                pc.DisplayUnits.Add(new DisplayProperty
                {
                    Column = column++,
                    Row = 1,
                    PropertyName = nameof(RepairOrder.TermRef),
                    Orientation = OrientationEnum.Vertical
                });

                pc.DisplayUnits.Add(new DisplayProperty
                {
                    Column = column++,
                    Row = 1,
                    PropertyName = nameof(RepairOrder.SalesRepRef),
                    Orientation = OrientationEnum.Vertical
                });
            }

            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = column++,
                Row = 1,
                PropertyName = nameof(RepairOrder.ClassRef),
                Orientation = OrientationEnum.Vertical
            });

            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = column++,
                Row = 1,
                PropertyName = nameof(RepairOrder.EstCompletionDate),
                Orientation = OrientationEnum.Vertical
            });

            DisplayContainers.Add(pc);

            // A tab container holding a single tab for custom fields. The tab id is the record
            // type followed by "CustomField".
            var tc = new TabsContainer { DisplayOrder = 2, Tabs = new List<ITabContainer>() };

            PropTabContainer ptc = new PropTabContainer
            {
                Id = Type + "CustomField",
                DisplayOrder = 2,
                Caption = Resources.MiscLabels.Custom
            };

            ptc.PropertiesContainers = new List<PropertiesContainer>();

            pc = new PropertiesContainer { DisplayUnits = new List<DisplayUnit>() };

            // Custom fields are stacked in column 1, one row each, starting at row 1 in
            // PropertyUnits order. They come from the units loaded by LoadPropertyUnits. With no
            // custom fields, the tab holds an empty container.
            var row = 1;

            foreach (PropertyUnit propUnit in PropertyUnits.Where(x => x.ParentProperty == "CustomFields"))
            {
                pc.DisplayUnits.Add(new DisplayProperty
                {
                    Column = 1,
                    Row = row,
                    PropertyName = propUnit.Key
                });

                row++;
            }

            ptc.PropertiesContainers.Add(pc);

            tc.Tabs.Add(ptc);

            DisplayContainers.Add(tc);
        }

        public override void LoadData(int id)
        {
            // A blank record is always created first. For an existing id it is replaced by the
            // loaded record below, so the default status is set only on new records.
            Data = new RepairOrder();
            if (id == 0) // the status a new repair order starts in, offered selected in its editor (SaveData's default)
            {
                // The default status is used without a null check, so a record type with no
                // default status throws here.
                DocStatus status = new DocStatusService(AppSession).LoadDefault(Type);
                Data.StatusRef = new EntityRef { Id = status.Id, Name = status.Name };
            }

            // Only a new record keeps this assignment; for an existing id, Data is replaced below.
            Data.AppSession = AppSession;

            RepairOrderService ds = new RepairOrderService(AppSession);

            if (id == 0)
            {
                Data.IsNew = true;

                DocNoHelper docNoHelper = new DocNoHelper(AppSession);

                // A new record gets a document number from the helper for this record type.
                Data.DocNo = docNoHelper.GetDocNo(Data.IsNew, Data.DocNo, this.Type);
                new DateIntervalInfo(AppSession).InitializeDates(Data);

                CustomFieldDataService cfds = new CustomFieldDataService(AppSession);
                // Custom fields are created from CustomFieldDefinitions, which must be filled
                // before this runs.
                Data.CustomFields = cfds.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            }
            else
            {
                Data = ds.LoadAll(id, false);
                // Copied here so that LoadDisplayContainers, which LoadAll calls next, hides the
                // customer-facing fields of an internal order.
                IsInternal = Data.IsInternal;
            }
        }

        /// <summary>
        /// The argument is used as the record id, and 0 means a new record. CheckRole is told
        /// whether a new record is being created.
        /// </summary>
        public void LoadAll(int docNo)
        {
            CheckRole(docNo == 0);

            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(docNo);
            LoadDisplayContainers();

            // The sales rep filter is checked only for existing records, and with 0 when the order
            // has no sales rep.
            var salesRepId = 0;
            if (Data.SalesRepRef != null)
            {
                salesRepId = Data.SalesRepRef.Id;
            }

            if (docNo != 0)
            {
                SessionHelper.CheckSalesRepFilter(AppSession, salesRepId);
            }

            // A new record gets the menu's title. An existing one gets the title plus " - " and
            // its number, for example "<title> - 1042".
            this.PageTitle = Data.IsNew ? UIHelper.GetPageTitleFromMenu(this.MenuId, AppSession) : UIHelper.GetPageTitleFromMenu(this.MenuId, AppSession) + " - " + Data.DocNo;
        }

        /// <summary>
        /// Two fixed links: the customer search, and a new customer editor opened with id 0.
        /// </summary>
        public void LoadQuickLinks()
        {
            this.QuickLinks = new List<LinkInfo>();
            this.QuickLinks.Add(new LinkInfo { DisplayOrder = 1, Uri = "~/customer", LinkText = Resources.UIMsgs.SearchCustomers });
            this.QuickLinks.Add(new LinkInfo { DisplayOrder = 2, Uri = "~/customer/edit/0", LinkText = string.Format(Resources.MiscLabels.NewSomething, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Customer)) });
        }

        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {
            RepairOrderService ds = new RepairOrderService(AppSession);
            // Whether the record is new is read from the posted form, not from Data.
            // Convert.ToBoolean returns false when the field is missing.
            bool isNew = Convert.ToBoolean(formCollection["IsNew"]);

            ds.SaveMode = SaveModeEnum.SaveAs;

            if (isNew)
            {
                // The class mapped to this record type is created and cast to RepairOrder. The
                // cast throws if the mapped class does not derive from RepairOrder.
                Data = (RepairOrder)Activator.CreateInstance(DataServiceHelper.GetType(this.Type));
                // Makes sure CustomerRef holds an object before the form values are written into
                // the record.
                Data.CustomerRef = Data.CustomerRef ?? new EntityRef();

                DocStatus status;
                var statuses = new DocStatusService(AppSession);
                status = statuses.LoadDefault(Type);

                Data.StatusRef = new EntityRef { Id = status.Id, Name = status.Name };
                // Unlike LoadData, this also copies the status type onto the new record.
                Data.StatusType = status.StatusType;
            }
            else
            {
                // The id comes from the DocNo field. When that is 0 or missing (Convert.ToInt32
                // returns 0 for null), it falls back to HiddenId; text that is not a number
                // throws.
                int docNo = Convert.ToInt32(formCollection["DocNo"]);
                if (docNo == 0)
                    docNo = Convert.ToInt32(formCollection["HiddenId"]);

                Data = ds.LoadAll(docNo);
                ds.ShareConnection(null);
            }

            // The schema must be loaded first, because SetupCustomFields reads
            // CustomFieldDefinitions.
            GetCustomFieldSchema();
            CustomFieldDataService cfds = new CustomFieldDataService(AppSession);
            Data.CustomFields = cfds.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions, false);
            Data.AppSession = this.AppSession;

            // Posted values are applied after the defaults and the loaded data, so the form's
            // values win.
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            // The exclusions for the Create right apply to new and existing records alike. With
            // none, ExcludeProperties is left unchanged.
            List<string> roleExclusions = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Create);

            if (roleExclusions != null && roleExclusions.Count > 0)
            {
                ds.ExcludeProperties = roleExclusions.ToArray();
            }

            // Data becomes the record returned by Save, and its number is what goes into the
            // history and back to the caller.
            Data = ds.Save(Data);

            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);

            return Data.DocNo;
        }

        public void LoadModelForDetails()
        {
            // Property units are loaded only when missing, so a model that already went through
            // LoadAll keeps them.
            if (PropertyUnits == null || PropertyUnits.Count == 0)
            {
                LoadPropertyUnits(LayoutTypeEnum.Editor);
            }
            var filters = new List<FilterField>();

            // Earlier lookups and layout are removed, so only the two discount lists and the
            // discount layout remain.
            LookupLists.Clear();
            if (DisplayContainers != null)
            {
                DisplayContainers.Clear();
            }

            filters.Add(new FilterField
            {
                FilterValueArray = "1",
                PropertyName = nameof(Term.IsActive),
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            });

            dynamic service = new DiscountService(AppSession);
            var selectList =
                from a in (List<Discount>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("DiscountRef", selectList);

            // The sales tax list reuses the same active-only filter.
            service = new SalesTaxCalcService(AppSession);
            selectList =
                from a in (List<SalesTaxCode>)service.List(filters)
                select new SelectListItem { Value = a.Id.ToString(), Text = a.Name };

            LookupLists.Add("DiscountSalesTaxCodeRef", selectList);

            // One container with four discount fields in column 1, rows 1 to 4.
            DisplayContainers = new List<DisplayContainer>();

            PropertiesContainer pc = new PropertiesContainer { DisplayUnits = new List<DisplayUnit>() };

            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 1,
                PropertyName = "DiscountRef"
            });

            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 2,
                PropertyName = "DiscountSalesTaxCodeRef"
            });

            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 3,
                PropertyName = "DiscountAmount"
            });

            pc.DisplayUnits.Add(new DisplayProperty
            {
                Column = 1,
                Row = 4,
                PropertyName = "DiscountRate"
            });
            DisplayContainers.Add(pc);

        }
    }
}
