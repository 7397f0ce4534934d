/*
 * Edits sales orders and quotes: it loads one record with its layout and drop-down lists for
 * editing, and it saves a posted form back through the data service for the current record type.
 * LoadAll runs the load steps in the order they depend on: role check, property units, record,
 * display containers, trimming by editability, lookups, then sales rep and location checks.
 * SaveData rebuilds the record from the form, either starting fresh or from the stored copy, notes
 * whether promise date or ship-to changed, and saves on a new connection. Members share state
 * through Data, LookupLists, DisplayContainers, PropertyUnits and the customer id from
 * ApplyCustomer.
 */
using FenneNix;
using FenneNix.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ELVODEX.Resources;

namespace ELVODEX
{
    /// <summary>
    /// One model serves both record types; Type decides the menu, page title, quick links, the
    /// service used and the concrete class Data is cast to.
    /// </summary>
    public class SalesOrderBaseEditorModel : GenericEditorModel<SalesOrderBase>, IEditModelExtention
    {
        public SalesOrderBaseEditorModel(RecordTypeEnum type) 
            : base(type)
        {
            // Every type other than SalesOrder, not only Quote, gets the quote edit menu.
            if (type == RecordTypeEnum.SalesOrder)
            {
                MenuId = MenuConst.SALESORDER_EDIT;
            }
            else
            {
                MenuId = MenuConst.QUOTE_EDIT;
            }
        }

        #region Lookup Lists
        /// <summary>
        /// All lookups share one filter list that grows and is trimmed between blocks, so the order
        /// of the blocks matters. Each service.List call runs as soon as its query is built, so
        /// later changes to filterList do not reach lists already fetched. Items use the entity Id
        /// as value and Name as text, except ClassRef (FullName as text) and FOB.
        /// </summary>
        public override void LoadLookupLists()
        {
            if (Type == RecordTypeEnum.SalesOrder)
            {
                PageTitle = ClassNames.SalesOrder;
            }
            else
            {
                PageTitle = ClassNames.Quote;
            }

            List<FilterField> filterList = new List<FilterField>();
            // Restricts every lookup to active records: yes/no field IsActive equal to "1".
            FilterField activeFilter = new FilterField()
            {
                FilterValueArray = "1",
                PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            };

            filterList.Add(activeFilter);

            {
                dynamic service = new TermService(AppSession);
                var r = from a in (List<Term>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("TermRef", r);
            }

            {
                dynamic service = new ShipMethodService(AppSession);
                var r = from a in (List<ShipMethod>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("ShipMethodRef", r);
            }

            {
                dynamic service = new SalesRepService(AppSession);

                // When the session restricts sales reps, their ids are joined for an ncLike filter
                // on Id, e.g. ids 3 and 7 give "3,7". With no restriction, all active reps are
                // listed.
                if (AppSession.SalesRefFilter != null && AppSession.SalesRefFilter.Count() > 0)
                {
                    FilterField salesRepFilter = new FilterField()
                    {
                        PropertyName = "Id",
                        Operator = FilterOpEnum.ncLike,
                        FilterValueArray = string.Join(",", AppSession.SalesRefFilter),
                        FieldType = DataTypeEnum.ncInt,
                        IsHidden = true
                    };

                    filterList.Add(salesRepFilter);
                }

                var r = from a in (List<SalesRep>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("SalesRepRef", r);
            }

            // Drops the sales rep filter and keeps only the active filter, so classes, discounts,
            // item sales taxes and currencies are not limited to the rep ids.
            filterList.RemoveAll(f => f.PropertyName != "IsActive");
            {
                dynamic service = new ClassService(AppSession);
                var r = from a in (List<Class>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.FullName };

                this.LookupLists.Add("ClassRef", r);
            }

            {
                dynamic service = new DiscountService(AppSession);
                var r = from a in (List<Discount>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("DiscountRef", r);
            }

            {
                dynamic service = new ItemSalesTaxService(AppSession);
                var r = from a in (List<ItemSalesTax>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("ItemSalesTaxRef", r);
            }

            {
                dynamic service = new CurrencyService(AppSession);
                var r = from a in (List<Currency>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("CurrencyRef", r);
            }

            {
                dynamic service = new LocationService(AppSession);

                // Same pattern as the sales rep block: session location ids, e.g. 2 and 5 as
                // "2,5", limit the location list.
                if (AppSession.LocationFilter != null && AppSession.LocationFilter.Count() > 0)
                {
                    FilterField locationRefFilter = new FilterField()
                    {
                        PropertyName = "Id",
                        Operator = FilterOpEnum.ncLike,
                        FilterValueArray = string.Join(",", AppSession.LocationFilter),
                        FieldType = DataTypeEnum.ncInt,
                    };

                    filterList.Add(locationRefFilter);
                }

                var r = from a in (List<Location>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("LocationRef", r);
            }

            // Removes the location filter again so FOB and contact lists see only the active
            // filter.
            filterList.RemoveAll(f => f.PropertyName != "IsActive");
            {
                dynamic service = new FOBService(AppSession);

                var r = from a in (List<FOB>)service.List(filterList)
                        select new SelectListItem() { Value = a.Name, Text = a.Name };

                this.LookupLists.Add("FOB", r);
            }

            {
                dynamic service = new ContactService(AppSession);

                // Reads Data, so the record must be loaded before this method runs. Without a
                // customer no ContactRef entry is added at all, so code reading LookupLists must
                // allow for its absence.
                if (null != Data.CustomerRef)
                {
                    FilterField customerFilter = new FilterField()
                    {
                        PropertyName = "CustomerRef.Id",
                        Operator = FilterOpEnum.ncEqualTo,
                        FilterValueArray = Data.CustomerRef.Id.ToString(),
                        FieldType = DataTypeEnum.ncInt,
                        IsHidden = true
                    };

                    filterList.Add(customerFilter);

                    var r = from a in (List<Contact>)service.List(filterList)
                            select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                    this.LookupLists.Add("ContactRef", r);
                }
            }
        }

        #endregion //Lookup Lists

        #region Details

        /// <summary>
        /// Builds the lookups and a single one-column layout for one detail pop-up chosen by
        /// propertyName: "ShipMethodRef", "DiscountRef", or anything else (null included), which
        /// falls through to item sales tax. Property units load only when none exist yet; lookups
        /// and containers are cleared first so earlier entries cannot collide with the keys added
        /// here.
        /// </summary>
        public void LoadModelForDetails(string propertyName)
        {
            if (this.PropertyUnits == null || this.PropertyUnits.Count == 0)
            {
                this.LoadPropertyUnits(LayoutTypeEnum.Details);
            }

            LookupLists.Clear();
            if (DisplayContainers != null)
                DisplayContainers.Clear();
            // This TermService is never queried; every branch replaces it before calling List.
            dynamic service = new TermService(AppSession);
            List<FilterField> filterList = new List<FilterField>();
            FilterField activeFilter = new FilterField()
            {
                FilterValueArray = "1",
                PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo,
                FieldType = DataTypeEnum.ncYesNo
            };

            filterList.Add(activeFilter);
            if (propertyName == "ShipMethodRef")
            {
                service = new ShipMethodService(AppSession);
                var r = from a in (List<ShipMethod>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("ShipMethodRef", r);

                // The shipping tax code list comes from the same active-only filter as the ship
                // methods.
                service = new SalesTaxCalcService(AppSession);
                r = from a in (List<SalesTaxCode>)service.List(filterList)
                    select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("ShipSalesTaxCodeRef", r);

                DisplayContainers = new List<DisplayContainer>();
                PropertiesContainer propertiesContainer1 = new PropertiesContainer();
                propertiesContainer1.DisplayUnits = new List<DisplayUnit>();

                // Rows 1 to 3 place ship method, its tax code and the amount top to bottom in
                // column 1.
                propertiesContainer1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 1,
                    PropertyName = "ShipMethodRef"
                });

                propertiesContainer1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 2,
                    PropertyName = "ShipSalesTaxCodeRef"
                });

                propertiesContainer1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 3,
                    PropertyName = "ShipAmount"
                });

                DisplayContainers.Add(propertiesContainer1);
            }
            else if (propertyName == "DiscountRef")
            {
                service = new DiscountService(AppSession);
                var r = from a in (List<Discount>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };
                this.LookupLists.Add("DiscountRef", r);

                service = new SalesTaxCalcService(AppSession);
                r = from a in (List<SalesTaxCode>)service.List(filterList)
                    select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("DiscountSalesTaxCodeRef", r);

                DisplayContainers = new List<DisplayContainer>();
                PropertiesContainer propertiesContainer1 = new PropertiesContainer();
                propertiesContainer1.DisplayUnits = new List<DisplayUnit>();

                // Rows 1 to 4 stack discount, tax code, amount and rate in column 1.
                propertiesContainer1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 1,
                    PropertyName = "DiscountRef"
                });

                propertiesContainer1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 2,
                    PropertyName = "DiscountSalesTaxCodeRef"
                });

                propertiesContainer1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 3,
                    PropertyName = "DiscountAmount"
                });

                propertiesContainer1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 4,
                    PropertyName = "DiscountRate"
                });

                DisplayContainers.Add(propertiesContainer1);
            }
            else
            {
                service = new ItemSalesTaxService(AppSession);
                var r = from a in (List<ItemSalesTax>)service.List(filterList)
                        select new SelectListItem() { Value = a.Id.ToString(), Text = a.Name };

                this.LookupLists.Add("ItemSalesTaxRef", r);

                DisplayContainers = new List<DisplayContainer>();
                PropertiesContainer propertiesContainer = new PropertiesContainer();
                propertiesContainer.DisplayUnits = new List<DisplayUnit>();

                propertiesContainer.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 1,
                    PropertyName = "ItemSalesTaxRef"
                });
                // The rate is shown but disabled, so it is display only here.
                propertiesContainer.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 2,
                    PropertyName = "ItemSalesTaxRate",
                    Disabled = true
                });

                DisplayContainers.Add(propertiesContainer);
            }
        }

        #endregion //Details

        /// <summary>
        /// Rebuilds the link list on each call. Quotes get lead links with DisplayOrder 1 and a
        /// rule after them; customer links use DisplayOrder 2. Links are added in the order
        /// customer search, lead search, new customer, new lead and are not sorted here.
        /// </summary>
        public void LoadQuickLinks()
        {
            QuickLinks = new List<LinkInfo>();

            QuickLinks.Add(new LinkInfo()
            {
                DisplayOrder = 2,
                Uri = "~/customer",
                LinkText = UIMsgs.SearchCustomers
            });


            if (Type == RecordTypeEnum.Quote)
            {
                QuickLinks.Add(new LinkInfo()
                {
                    DisplayOrder = 1,
                    Uri = "~/lead",
                    LinkText = UIMsgs.SearchLeads,
                    HRAfter = true
                });
            }

            // Links to customer edit with id 0, the value this model's LoadData also treats as a
            // new record.
            QuickLinks.Add(new LinkInfo()
            {
                DisplayOrder = 2,
                Uri = "~/customer/edit/0",
                LinkText = string.Format(MiscLabels.NewSomething,
                                         EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Customer))
            });


            if (Type == RecordTypeEnum.Quote)
            {
                QuickLinks.Add(new LinkInfo()
                {
                    DisplayOrder = 1,
                    Uri = "~/lead/edit/0",
                    LinkText = string.Format(MiscLabels.NewSomething,
                                             EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Lead)),
                    HRAfter = true
                });
            }
           
        }

        /// <summary>
        /// Excluded from Json.NET serialization. Within this class it is set only when LoadData
        /// creates a new record.
        /// </summary>
        [JsonIgnore]
        public List<string> RoleHidenProperties { get; set; }

        #region Data 

        /// <summary>
        /// Rebuilds Data from the posted form and saves it, returning the saved DocNo. A missing
        /// DocNo field converts to 0; a non-numeric one throws.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {
            int docNo = Convert.ToInt32(formCollection["DocNo"]);
            dynamic service = DataServiceHelper.GetService(Type, AppSession);
            // Created with the parameterless constructor, unlike LoadData, which passes
            // AppSession.
            dynamic newData = Activator.CreateInstance(DataServiceHelper.GetType(Type));
            DocNoHelper helper = new DocNoHelper(AppSession);

            // Is this a new Sales Order or Quote?
            newData.DocNo = docNo;
            // The doc number decides the path: a new number starts from a blank object, an
            // existing one loads the stored record so unposted fields keep their values.
            bool isNewData = helper.IsNew(newData);
            DateTime? oldPromiseDate = null;
            int? oldShipToRefId = null;
            if (isNewData)
            {
                if (Type == RecordTypeEnum.SalesOrder)
                {
                    Data = (SalesOrder)newData;
                }
                else
                {
                    Data = (Quote)newData;
                }

                // Guarantees the customer and both addresses exist before form parsing writes into
                // them; new addresses are named "Primary".
                Data.CustomerRef = Data.CustomerRef ?? new EntityRef();
                Data.BillAddress = Data.BillAddress ?? new CustomerAddress() { Name = "Primary" };
                Data.ShipAddress = Data.ShipAddress ?? new CustomerAddress() { Name = "Primary" };

                var statusService = new DocStatusService(AppSession);
                // New records start in the default status for this record type, copying its id,
                // name and status type.
                var defaultStatus = statusService.LoadDefault(Type);
                Data.StatusRef = new EntityRef() { Id = defaultStatus.Id, Name = defaultStatus.Name };
                Data.StatusType = defaultStatus.StatusType;
            }
            else
            {
                Data = service.Load(docNo);
                oldPromiseDate = Data.PromiseDate;
                // Keeps the stored promise date and ship-to id so changes can be detected after
                // parsing.
                oldShipToRefId = null != Data.ShipToRef ? Data.ShipToRef.Id : (int?)null;
            }

            // Custom Fields - always call CustomFieldDataService.SetupCustomFields, (normal customFields.Count == 0).
            // Never populate customFields.Count and not null is for getting combo options
            GetCustomFieldSchema();
            // Uses the definitions GetCustomFieldSchema has just loaded.
            var cfService = new CustomFieldDataService(AppSession);
            Data.CustomFields = cfService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions);

            // AppSession must be populated after the data object!
            Data.AppSession = AppSession;

            // Property units include the custom field definitions so the parser and layout know
            // those fields.
            PropertyUnits = SessionHelper.GetPropertyUnits(Type, LayoutTypeEnum.Details, CustomFieldDefinitions);

            List<string> yesNoProperties = new List<string>();
            List<string> dataProperties = new List<string>();

            // Comma-separated names of checkbox properties, e.g. "A,B" gives two entries, handed
            // to the parser as yes/no fields.
            string yesnoPropertyNames = formCollection["nccheckboxprops"];

            if (!string.IsNullOrEmpty(yesnoPropertyNames))
            {
                yesNoProperties.AddRange(yesnoPropertyNames.Split(',').ToList());
            }

            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, yesNoProperties.ToArray());

            // After parsing, an old value is cleared when it equals the new one, so SetHasChanged
            // only gets values that changed. Example: stored ship-to 12, form keeps 12, so null is
            // passed; form picks 15, so 12 is passed. Clearing ship-to leaves 12 and counts as a
            // change. New records pass both as null.
            if (oldPromiseDate.HasValue && oldPromiseDate.Value == Data.PromiseDate)
            {
                oldPromiseDate = null;
            }

            if (oldShipToRefId.HasValue && null != Data.ShipToRef && oldShipToRefId.Value == Data.ShipToRef.Id)
            {
                oldShipToRefId = null;
            }

            Data.SetHasChanged(oldPromiseDate, oldShipToRefId);

            // Both settings are applied to the service before Save.
            service.SaveMode = SaveModeEnum.UseNewConnection;
            // In theory, some occasion we want save either Sales Order or Quote to other type.
            //  they don't have associate list and can not run these without share connection.
            
            service.ShareConnection(null);

            // The cast gives the argument a compile-time type, which the dynamic call uses to pick
            // the Save overload; it throws if Data's class does not match Type.
            if (Type == RecordTypeEnum.SalesOrder)
            {
                Data = service.Save((SalesOrder)Data);
            }
            else
            {
                Data = service.Save((Quote)Data);
            }

            // Runs on the object returned by Save, not the one parsed from the form.
            Data.SaveAddressToCustomer();

            // Adds a history entry labelled with the type's display name and number, e.g. DocNo
            // 1005 gives "<type> - 1005".
            SessionHelper.SaveRecordHistory(AppSession, Type, Data.DocNo,
                                            EnumHelper<RecordTypeEnum>.GetDisplayValue(Type) + " - " + Data.DocNo);

            return Data.DocNo;
        }

        /// <summary>
        /// DocNo 0 builds a new record with defaults; any other number replaces the fresh instance
        /// with the stored record from the type's service.
        /// </summary>
        public override void LoadData(int docNo)
        {
            dynamic newData = Activator.CreateInstance(DataServiceHelper.GetType(Type), new[] { AppSession });
            if (Type == RecordTypeEnum.SalesOrder)
            {
                Data = (SalesOrder)newData;
            }
            else
            {
                Data = (Quote)newData;
            }
            
            Data.AppSession = AppSession;
            if (docNo == 0)
            {
                Data.IsNew = true;
                DocNoHelper helper = new DocNoHelper(AppSession);
                // With IsNew true the helper supplies the doc number for the new record.
                Data.DocNo = helper.GetDocNo(Data.IsNew, Data.DocNo, Type);
                DateIntervalInfo dateHelper = new DateIntervalInfo(AppSession);
                dateHelper.InitializeDates(Data);

                // Custom Fields - always call CustomFieldDataService.SetupCustomFields, (normal customFields.Count == 0).
                // Never populate customFields.Count and not null is for getting combo options
                var cfService = new CustomFieldDataService(AppSession);
                Data.CustomFields = cfService.SetupCustomFields(Data.CustomFieldTable, CustomFieldDefinitions);

                // Set by ApplyCustomer before this call; only the Id is filled, and 0 means no
                // customer.
                if (_customerId != 0)
                    Data.CustomerRef = new EntityRef() { Id = this._customerId };

                // Load RoleColumnInfo to filter properties detail 
                var roleExcludedProperties = SessionHelper.GetRoleRecordTypeExcludedProperties(
                        AppSession.RoleId, Type, RoleRightsEnum.Restricted);

                if (null == roleExcludedProperties)
                {
                    this.RoleHidenProperties = new List<string>();
                }
                else
                {
                    this.RoleHidenProperties = roleExcludedProperties.Where(a => CustomerBaseHelper.SalesDocCustomerLet.Contains(a)).ToList();
                }

                CustomerBaseHelper.PopulateSalesRepIfNecessary(Data, AppSession);

                // Returns early so a new record never reaches the service load below.
                return;
            }

            dynamic service = DataServiceHelper.GetService(Type, AppSession);
            Data = service.Load(docNo);
        }

        /// <summary>
        /// Must run after LoadDisplayContainers, since it removes units from those containers.
        /// Index 0 of the returned array is promise date editability, index 1 ship-to; a false
        /// entry removes that field from the layout.
        /// </summary>
        public void AdjustDisplayContainerLoadDataPartTwo()
        {
            // A record loaded in LoadData is not given AppSession there, so it is set here before
            // the editability call.
            Data.AppSession = AppSession;
            LayoutEditor helper = new LayoutEditor(DisplayContainers);
            bool[] editability = Data.GetEditabilityOfPromiseDateAndShipTo();
            if (!editability[0])
            {
                helper.RemoveDisplayUnit("PromiseDate");
            }

            if (!editability[1])
            {
                helper.RemoveDisplayUnit("ShipToRef");
            }
        }

        /// <summary>
        /// Replaced by LoadDisplayContainers and by LoadModelForDetails.
        /// </summary>
        public List<DisplayContainer> DisplayContainers { get; set; }

       public void LoadDisplayContainers()
        {
            // Builds the layout from PropertyUnits and Data, so both must be loaded before this
            // call.
            LayoutEditorModel helper = new LayoutEditorModel();
            DisplayContainers = helper.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
            
        }

        /// <summary>
        /// Customer to preset on a new record; 0 means none.
        /// </summary>
        private int _customerId;

        public void ApplyCustomer(int customerId)
        {
            this._customerId = customerId;
        }

        /// <summary>
        /// Lookups load after the record because the contact list depends on Data.CustomerRef;
        /// docNo 0 tells CheckRole a new record is being created.
        /// </summary>
        public void LoadAll(int docNo)
        {
            CheckRole(docNo == 0);
            this.LoadPropertyUnits(LayoutTypeEnum.Details);
            LoadData(docNo);
            LoadDisplayContainers();
            AdjustDisplayContainerLoadDataPartTwo();
            LoadLookupLists();
            // check the sr is one of avaiable ones if docNo is not 0
            int salesRefId = 0;

            // A record with no sales rep is checked as rep 0.
            if (Data.SalesRepRef != null)
            {
                salesRefId = Data.SalesRepRef.Id;
            }

            // Existing records have their rep and location checked against the session filters.
            // New records default to the first allowed location, e.g. filter 4, 9 gives location
            // 4; this happens after the lookups are built.
            if (docNo != 0)
            {
                SessionHelper.CheckSalesRepFilter(AppSession, salesRefId);

                int locationId = 0;
                if (Data.LocationRef != null)
                {
                    locationId = Data.LocationRef.Id;
                }
                SessionHelper.CheckLocationFilter(AppSession, locationId);
            }
            else
            {
                if (AppSession.LocationFilter != null && AppSession.LocationFilter.Count() != 0)
                {
                    Data.LocationRef = new EntityRef() { Id = AppSession.LocationFilter[0] };
                }
            }

        }

        /// <summary>
        /// Returns the customer id, or 0 when there is no record or customer; assigned values are
        /// discarded.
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
            set { }
        }

        #endregion //Data

        /// <summary>
        /// Builds the read-only notice from type name, doc number and status name; Data.StatusRef
        /// must not be null.
        /// </summary>
        public Notification GetReadOnlyNote()
        {
            Notification note = new Notification()
            {
                Message = string.Format(
                    UIMsgs.ChangeStatus_ReadOnly,
                    EnumHelper<RecordTypeEnum>.GetDisplayValue(Type),
                    Data.DocNo,
                    Data.StatusRef.Name
                    )
            };

            // Brackets become braces only after string.Format, so the braces never act as format
            // placeholders; brackets in the status name are converted too.
            note.Message = note.Message.Replace("[", "{").Replace("]", "}");

            return note;
        }
    }
}
