/*
 * Builds the editor model for one line item of a repair order held in session state: it loads or
 * creates the line, fills drop-down lists, lays out the editor tabs and saves posted form values
 * back through the parent order. LoadAll fixes the call order: LoadData reads the parent order and
 * sets the internal flag, which the repair-type list filter depends on. LoadPropertyUnits must run
 * before LoadDisplayContainers, because the Custom tab is built from PropertyUnits. SaveData
 * re-reads the parent order from session, merges the form into the line, saves it, refreshes
 * reference fields from storage and writes the order back to session.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    public class RepairOrderItemEditModel : GenericEditorModel<RepairOrderLineItem>, IEditModelExtention
    {


        /// <summary>
        /// Cached repair-type list, filled once by LoadRMATypes and then shared by the default
        /// chosen in LoadData and the RMATypeRef drop-down; it stays null until the first load.
        /// </summary>
        List<RMAType> _rMATypes;


        public RepairOrderItemEditModel() : base(RecordTypeEnum.RepairOrderLineItem, false) { }

        /// <summary>
        /// ParentId is the order number used as the session lookup key, and TranType marks the line
        /// as belonging to a repair order.
        /// </summary>
        public RepairOrderItemEditModel(int docNo, int lineId) : base(RecordTypeEnum.RepairOrderLineItem, false)
        {
            ParentId = docNo;
            LineId = lineId;
            TranType = RecordTypeEnum.RepairOrder;
        }

        public int ParentId { get; set; }

        public RecordTypeEnum TranType { get; set; }

        public int LineId { get; set; }

        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Copied from the parent order in LoadData; LoadRMATypes reads it to pick its filter, so
        /// it keeps its default of false until LoadData has run.
        /// </summary>
        bool _isInternal;

        /// <summary>
        /// The order of calls matters: LoadData sets the internal flag before LoadLookupLists fills
        /// the repair-type cache, and PropertyUnits exist before the Custom tab reads them.
        /// </summary>
        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadData(id);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
        }

        public override void LoadData(int id)
        {
            CheckRole(id == 0);

            // The parent order must already be in session under ParentId; its IsInternal value
            // decides both the default bin and which repair types are listed.
            object objDoc = SessionHelper.GetDocFromSessionState(ParentId, RecordTypeEnum.RepairOrder);
            RepairOrder docRepairOrder = (RepairOrder)objDoc;
            _isInternal=docRepairOrder.IsInternal;

            // An id of 0 means a new line, which gets custom fields, the parent link and defaults;
            // any other id looks up the existing line in the order's LineItems.
            if (id == 0)
            {
                Data = new RepairOrderLineItem();

                CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
                Data.CustomFields = customFieldService.SetupCustomFields(Data.CustomFieldTable);

                Data.DocNo = ParentId;
                Data.TranType = RecordTypeEnum.RepairOrder;

                // The default bin applies only to non-internal orders. The "RODefBin" preference
                // must parse as an integer, so a missing or non-numeric value leaves BinRef and
                // LocationRef unset. For example, a value of "12" loads bin 12, and if that bin's
                // Id is nonzero, the line takes the bin and its location.
                if(!_isInternal)
                { 
                    object prefBinValue = new CompanyPrefService(AppSession).GetPrefValue("RODefBin", typeof(string), null);
                    int binId=0;
                    if (prefBinValue != null && int.TryParse(prefBinValue.ToString(), out binId))
                    {
                        Bin bin = new BinService(AppSession).Load(binId);
                        if (bin.Id != 0)
                        {
                            Data.BinRef = new EntityRef() { Id = bin.Id, Name = bin.Name };
                            Data.LocationRef = new EntityRef() { Id = bin.LocationRef.Id, Name = bin.LocationRef.Name };
                        }
                    }
                }

                // The first active repair type becomes the default, and RepairType is set by
                // casting that type's RepairTypeRef.Id to the enum. With an empty list, both
                // fields stay at their defaults.
                LoadRMATypes();
                RMAType rMA_Type = _rMATypes.FirstOrDefault();
                if (rMA_Type != null)
                {
                    Data.RMATypeRef = new EntityRef() { Id = rMA_Type.Id, Name = rMA_Type.Name };
                    Data.RepairType = (RepairTypeEnum)(rMA_Type.RepairTypeRef.Id);
                }
              }
            else
            {
                RepairOrder parentSalesOrder = (RepairOrder)objDoc;
                Data = parentSalesOrder.LineItems.Where(l => l.Id == id).FirstOrDefault();
            }

            // Each id falls back to 0 when its reference is null; BinRef supplies the value passed
            // as the package argument.
            int itemId = 0;
            int locationId = 0;
            int packageId = 0;

            if (Data.ItemRef != null) { itemId = Data.ItemRef.Id; }
            if (Data.LocationRef != null) { locationId = Data.LocationRef.Id; }
            if (Data.BinRef != null) { packageId = Data.BinRef.Id; }

            // The internal flag is passed as an integer: 1 for an internal order, 0 otherwise.
            ROIModelHelper.SetROIVars(docRepairOrder.DocNo, itemId, locationId, packageId, docRepairOrder.IsInternal ? 1 : 0);
        }

        public void LoadDisplayContainers()
        {
            // Produces a single tab set, with display order 2, holding the General, Dates, Notes
            // and Custom tabs; tab Ids are prefixed with the record type name.
            DisplayContainers = new List<DisplayContainer>();

            TabsContainer tabscontainer = new TabsContainer();
            tabscontainer.DisplayOrder = 2;
            tabscontainer.Tabs = new List<ITabContainer>();

            //**GENERAL TAB **********************************
            PropTabContainer tabR = new PropTabContainer();
            tabR.PropertiesContainers = new List<PropertiesContainer>();

            tabR = new PropTabContainer();
            tabR.Id = this.Type.ToString() + "General";
            tabR.DisplayOrder = 1;
            tabR.Caption = Resources.MiscLabels.General;
            tabR.PropertiesContainers = new List<PropertiesContainer>();

            PropertiesContainer containerGencol1 = new PropertiesContainer();
            containerGencol1.DisplayOrder = 1;
            containerGencol1.DisplayUnits = new List<DisplayUnit>();

            // Post-increment gives consecutive rows in one column, so RMATypeRef lands on row 1
            // and WarrantyExpDate, the eleventh property, on row 11.
            int rowIndex = 1;

            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "RMATypeRef" });

            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "ItemRef" });

            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "LocationRef" });
            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "BinRef" });

            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "IsNewLotOrSerialNo" });
            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "LotOrSerialNo" });
            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "LotOrSerialRef" });
            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "Quantity" });

            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "EmployeeRef" });
            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "WarrantyTypeRef" });
            containerGencol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "WarrantyExpDate" });
            tabR.PropertiesContainers.Add(containerGencol1);
            tabscontainer.Tabs.Add(tabR);

            //*DATES TAB*********************************************************


            tabR = new PropTabContainer();
            tabR.Id = this.Type.ToString() + "RepairForCustomer";
            tabR.DisplayOrder = 2;
            tabR.Caption = Resources.MiscLabels.Dates;
            tabR.PropertiesContainers = new List<PropertiesContainer>();


            PropertiesContainer containerDatesRepairForCustomercol1 = new PropertiesContainer();
            containerDatesRepairForCustomercol1.DisplayOrder = 1;
            containerDatesRepairForCustomercol1.DisplayUnits = new List<DisplayUnit>();

            // Rows restart at 1 for each tab, so ReceivedDate is row 1 and ReturnDate row 2.
            rowIndex = 1;//reset to 1;
            containerDatesRepairForCustomercol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "ReceivedDate" });
            containerDatesRepairForCustomercol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = rowIndex++, PropertyName = "ReturnDate" });

            tabR.PropertiesContainers.Add(containerDatesRepairForCustomercol1);
            tabscontainer.Tabs.Add(tabR);

            //*NOTES TAB*********************************************************

            tabR = new PropTabContainer();
            tabR.Id = this.Type.ToString() + "Notes";
            tabR.DisplayOrder = 3;
            tabR.Caption = Resources.MiscLabels.Notes;
            tabR.PropertiesContainers = new List<PropertiesContainer>();

            // Notes uses two containers with vertical orientation, Description on row 1 and
            // TechNote on row 2.
            PropertiesContainer container1Desccol1 = new PropertiesContainer();
           
            container1Desccol1.DisplayUnits = new List<DisplayUnit>();
            container1Desccol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 1, PropertyName = "Description", Orientation = OrientationEnum.Vertical });
           
            tabR.PropertiesContainers.Add(container1Desccol1);

            PropertiesContainer container2ShipNotescol1 = new PropertiesContainer();
            
            container2ShipNotescol1.DisplayUnits = new List<DisplayUnit>();
            container2ShipNotescol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, Row = 2, PropertyName = "TechNote", Orientation = OrientationEnum.Vertical });

            tabR.PropertiesContainers.Add(container2ShipNotescol1);
            tabscontainer.Tabs.Add(tabR);

            //*CUSTOM TAB *********************************************************
            tabR = new PropTabContainer();
            tabR.Id = this.Type.ToString() + "Custom";
            tabR.DisplayOrder = 4;
            tabR.Caption = Resources.MiscLabels.Custom;
            tabR.PropertiesContainers = new List<PropertiesContainer>();

            PropertiesContainer containerCustomcol1 = new PropertiesContainer();
            containerCustomcol1.DisplayUnits = new List<DisplayUnit>();
            rowIndex = 1;//reset to 1;

            // Only property units whose parent is CustomFields get a row here, numbered from 1 in
            // list order. If no such units are loaded, the tab is empty.
            foreach (PropertyUnit propertyUnit in PropertyUnits.Where(x => x.ParentProperty == "CustomFields")) //Only Custom Unit Properties
            {
                containerCustomcol1.DisplayUnits.Add(new DisplayProperty() { Column = 1, ShowLabel = true, Row = rowIndex, PropertyName = propertyUnit.Key });
                rowIndex++;
            }

            tabR.PropertiesContainers.Add(containerCustomcol1);
            tabscontainer.Tabs.Add(tabR);
            DisplayContainers.Add(tabscontainer);
        }


        public override void LoadLookupLists()
        {
            // This single IsActive = 1 filter is reused for locations, items, bins, employees and
            // warranty types.
            List<FilterField> filterFields = new List<FilterField>();

            filterFields.Add(new FilterField() { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            // The service is typed dynamic, so List is bound at runtime and its result is then
            // cast to the concrete list type.
            dynamic serviceLocs = new LocationService(AppSession);
            var locs = (List<Location>)serviceLocs.List(filterFields);
            // The query is deferred: its SelectListItems are created when the lookup is
            // enumerated, from the list already fetched here.
            var locItems = from a in locs
                                select new SelectListItem()
                                {
                                    Value = a.Id.ToString(),
                                    Text = a.Name
                                };
            LookupLists.Add("LocationRef", locItems);

            dynamic serviceItems = new ItemService(AppSession);
            var items = (List<Item>)serviceItems.List(filterFields);
            var itemItems = from a in items
                       select new SelectListItem()
                       {
                           Value = a.Id.ToString(),
                           Text = a.Name
                       };
            LookupLists.Add("ItemRef", itemItems);

            // Status options come from the RepairOrderStatusEnum values rather than a service
            // query.
            var data = EnumHelper<RepairOrderStatusEnum>.GetSelectList();
            LookupLists.Add("Status", data);

            dynamic serviceBins = new BinService(AppSession);
            var bins = (List<Bin>)serviceBins.List(filterFields);
            var binItems = from b in bins
                           select new SelectListItem()
                           {
                               Value = b.Id.ToString(),
                               Text = b.Name
                           };
            LookupLists.Add("BinRef", binItems);

            dynamic serviceContact = new EmployeeOrOtherNameService(AppSession);
            var employeeOrOtherNames= (List<EmployeeOrOtherName>)serviceContact.List(filterFields);
 
            var employeeOrOtherNameItems = from a in employeeOrOtherNames
                                      select new SelectListItem()
                                      {
                                          Value = a.Id.ToString(),
                                          Text = a.Name
                                      };
            LookupLists.Add("EmployeeRef", employeeOrOtherNameItems);

            dynamic serviceWarranty = new WarrantyTypeService(AppSession);
            var warrantyTypes = (List<WarrantyType>)serviceWarranty.List(filterFields);

            var warrantyTypeItems = from w in warrantyTypes
                           select new SelectListItem()
                           {
                               Value = w.Id.ToString(),
                               Text = w.Name
                           };

            LookupLists.Add("WarrantyTypeRef", warrantyTypeItems);


            // Lot and serial records are listed with no filter, and each option's text is the
            // LotOrSerialNo instead of a name.
            dynamic service = new LotOrSerialService(AppSession);
            var LotOrSerials = (List<LotOrSerial>)service.List();
            var LotOrSerialItems = from a in LotOrSerials
                                   select new SelectListItem()
                       {
                           Value = a.Id.ToString(),
                           Text = a.LotOrSerialNo
                       };
            LookupLists.Add("LotOrSerial", LotOrSerialItems);


            // This reuses the cache when LoadData has already filled it for a new line; otherwise
            // it queries now using the current internal flag.
            LoadRMATypes();

            var rMATypeItems = from a in _rMATypes
                                      select new SelectListItem()
                                      {
                                          Value = a.Id.ToString(),
                                          Text = a.Name
                                      };
            LookupLists.Add("RMATypeRef", rMATypeItems);

        }


        /// <summary>
        /// Loads only on the first call. It keeps active types and filters RepairTypeRef.Id against
        /// 1, using equal-to for internal orders and not-equal-to otherwise. Because the result is
        /// cached, a later change to the internal flag does not alter the list.
        /// </summary>
        private void LoadRMATypes()
        {
            if (_rMATypes == null)
            {
                List<FilterField> filterfields = new List<FilterField>();
                filterfields.Add(new FilterField() { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
                filterfields.Add(new FilterField() { PropertyName = "RepairTypeRef.Id", FilterValueArray = string.Format("{0}", 1), Operator = (_isInternal) ? FilterOpEnum.ncEqualTo : FilterOpEnum.ncNotEqualTo, FieldType = DataTypeEnum.ncInt });
                RMATypeService service = new RMATypeService(AppSession);
                _rMATypes= service.List(filterfields);

            }
        }

        /// <summary>
        /// Rebuilds the line from the posted form and saves it through the parent order taken from
        /// session by the posted DocNo. It returns the saved line's Id.
        /// </summary>
        public override int SaveData(FormCollection formCollection)
        {

            int id = Convert.ToInt32(formCollection["Id"]);

            object docObject = SessionHelper.GetDocFromSessionState(Convert.ToInt32(formCollection["DocNo"]), RecordTypeEnum.RepairOrder);
            // The raw svLotSer text is read here and later assigned to LotOrSerialNo, replacing
            // whatever the form parser set for that property.
            string serialsrno = formCollection["svLotSer"].ToString();// Below the Id is not connected with Lot/Ser Name
            // Runs before ParseFormsCollection, which receives CustomFieldDefinitions when it
            // fills custom fields.
            GetCustomFieldSchema();
            RepairOrder repairOrder = (RepairOrder)docObject;


            // As in LoadData, an Id of 0 creates a fresh line with custom fields set up; any other
            // Id edits the matching line already in the order.
            if (id == 0)
            {
                Data = new RepairOrderLineItem();

                CustomFieldDataService customFieldService = new CustomFieldDataService(AppSession);
                Data.CustomFields = customFieldService.SetupCustomFields(Data.CustomFieldTable);
            }
            else
            {

                Data = repairOrder.LineItems.Where(l => l.Id == id).FirstOrDefault();
            }

            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);

            // Properties the current role may not edit are passed to the save as an array; when
            // the role has none, null is passed instead.
            var ExcludeProperties = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);
            string[] excludeProperties = null;
            if (ExcludeProperties != null && ExcludeProperties.Count > 0)
            {
                excludeProperties = ExcludeProperties.ToArray();
            }
            // The order gets the current session before SaveRepairOrderLineItem runs; the line
            // returned by that call replaces Data.
            repairOrder.AppSession = AppSession;
            Data.LotOrSerialNo = serialsrno ;
            Data = repairOrder.SaveRepairOrderLineItem(Data, excludeProperties);
            // For internal repairs, ClosedDate copies ReceivedDate or becomes null, and a missing
            // ReturnDate takes ReceivedDate. For example, a received date with no return date
            // leaves all three dates equal. These changes are applied to the returned object after
            // the save call.
            if (Data.RepairType == RepairTypeEnum.Internal) {
                if(Data.ReceivedDate.HasValue)
                     Data.ClosedDate= new  DateTime? ((DateTime) Data.ReceivedDate);
                else
                    Data.ClosedDate=null;
                if(Data.ReceivedDate.HasValue && !Data.ReturnDate.HasValue)
                      Data.ReturnDate = Data.ReceivedDate;
            }

            // Reloading the saved line by Id supplies the stored location, item, bin, lot/serial
            // references and tracking flag in place of the form-parsed ones.
            RepairOrderLineItem repairOrderLineItem= new RepairOrderLineItemService(AppSession).Load(Data.Id);
            Data.LocationRef = repairOrderLineItem.LocationRef;
            Data.ItemRef = repairOrderLineItem.ItemRef;
            Data.BinRef = repairOrderLineItem.BinRef;
            Data.LotOrSerialRef = repairOrderLineItem.LotOrSerialRef;
            Data.TrackLotOrSerial = repairOrderLineItem.TrackLotOrSerial;
            // The updated order goes back into session so later loads of this line see the saved
            // state.
            SessionHelper.SaveDocInSessionState(repairOrder);
            return Data.Id;
        }

    }
}
