/*
 * Edits one component line of a repair order that lives in session state. Load finds the component
 * among all line items of the session document and records its ParentId, then LoadAll loads Data,
 * fills the property units, builds the tabbed form layout and lookup lists, and sets the page
 * title. LoadData has to run before LoadDisplayContainers, because the layout reads Data.ItemType,
 * Data.TrackLotOrSerial and DisableQuantity. SaveData fetches the document from session again,
 * parses the posted form into the matching component, saves it through the repair order and stores
 * the document back in session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FenneNix;
using System.Web.Mvc;

namespace ELVODEX
{
    public class RepairOrderItemComponentEditModel : GenericEditorModel<RepairOrderItemComponent>, IEditModelExtention
    {
        /// <summary>
        /// DocNo, LineId and TranType stay at their defaults here, so they must be set before Load
        /// or SaveData, which use them to find the session document.
        /// </summary>
        public RepairOrderItemComponentEditModel() : base(RecordTypeEnum.ROMATERIAL) { }

        /// <summary>
        /// The base record type is always ROMATERIAL; tranType only selects the session document
        /// and decides whether the Available tab appears.
        /// </summary>
        public RepairOrderItemComponentEditModel(RecordTypeEnum tranType, int docNo, int lineId) : base(RecordTypeEnum.ROMATERIAL)
        {
            this.DocNo = docNo;
            this.LineId = lineId;
            this.TranType = tranType;
        }

        #region Fields and Props
        public int DocNo { get; set; }
        /// <summary>
        /// Filled by Load from the component and used only in the page title.
        /// </summary>
        public int ParentId { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public int LineId { get; set; }
        /// <summary>
        /// Set by LoadData and read when the Quantity field is laid out.
        /// </summary>
        public bool DisableQuantity { get; set; }
        public List<DisplayContainer> DisplayContainers { get; set; }
        #endregion

        #region Public methods
        public void LoadAll(int id)
        {
            LoadData(id);

            LoadPropertyUnits();
            LoadDisplayContainers();
            LoadLookupLists();
            // The second argument joins the TranType display value, a space and ParentId, so a
            // ParentId of 42 ends in " 42".
            PageTitle = String.Format(Resources.MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type), EnumHelper<RecordTypeEnum>.GetDisplayValue(this.TranType) + ' ' + this.ParentId.ToString());
        }

        public void Load()
        {
            var doc = SessionHelper.GetDocFromSessionState(DocNo, this.TranType);
            // A LineId of 0 loads nothing and leaves Data unset.
            if (LineId != 0)
            {

                // First throws if no component has this Id, and the cast throws if the session
                // document is not a RepairOrder.
                RepairOrderItemComponent lineItem = ((RepairOrder)doc).LineItems.SelectMany(x => x.ComponentItems).First(x => x.Id == LineId);
                this.Type = RecordTypeEnum.ROMATERIAL;
                this.ParentId = lineItem.ParentId;
                LoadAll(lineItem.Id);
            }
        }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();

            // At the top of the form (before tabs)
            var propCont1 = new PropertiesContainer();
            propCont1.DisplayUnits = new List<DisplayUnit>();
            propCont1.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "ItemRef", Link = new LinkInfo { Uri = "~/item/details/#ItemRef.Id#" } });
            this.DisplayContainers.Add(propCont1);

            var tabCont = new TabsContainer() { DisplayOrder = 2 };
            tabCont.Tabs = new List<ITabContainer>();

            var gen = new PropTabContainer { Id = Type.ToString() + "General", DisplayOrder = 1, Caption = Resources.MiscLabels.General };
            var container = new PropertiesContainer();
            container.DisplayUnits = new List<DisplayUnit>();
            container.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "Description" });
            container.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "EstQuantity" });
            // Quantity is read-only when LoadData found bin lines or lot/serial tracking.
            container.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 3, PropertyName = "Quantity", Disabled = this.DisableQuantity });
            container.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 4, PropertyName = "Price" });
            gen.PropertiesContainers.Add(container);
            tabCont.Tabs.Add(gen);

            var custom = new PropTabContainer { Id = Type.ToString() + "Custom", DisplayOrder = 2, Caption = Resources.MiscLabels.Custom };
            custom.PropertiesContainers = new List<PropertiesContainer>();
            var container4 = new PropertiesContainer();
            container4.DisplayUnits = new List<DisplayUnit>();
            int rowCount = 1;
            // Adds one row per custom-field property unit, numbered from 1 in PropertyUnits order;
            // with none, the Custom tab is still added with an empty container.
            foreach (PropertyUnit prop in PropertyUnits.Where(x => x.ParentProperty == "CustomFields"))
            {
                container4.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = rowCount, PropertyName = prop.Key });
                rowCount++;
            }
            custom.PropertiesContainers.Add(container4);
            tabCont.Tabs.Add(custom);

            // Only quantity-tracked item types get a third tab: a lot grid for lot/serial-tracked
            // items, otherwise a bin grid, both at DisplayOrder 3.
            if (ConversionsHelper.IsTrackQuantityType(Data.ItemType))
            {
                if (Data.TrackLotOrSerial)
                {
                    var lot = new PropTabContainer { Id = Type.ToString() + "Lots", DisplayOrder = 3, Caption = Resources.MiscLabels.LotSerialNumbers };
                    var container6 = new PropertiesContainer();
                    container6.DisplayUnits = new List<DisplayUnit>();
                    container6.DisplayUnits.Add(new DisplayGrid { RecordType = RecordTypeEnum.ROMATERIALLOT });
                    lot.PropertiesContainers.Add(container6);
                    tabCont.Tabs.Add(lot);
                }
                else
                {
                    var lot = new PropTabContainer { Id = Type.ToString() + "Bin", DisplayOrder = 3, Caption = Resources.MiscLabels.Bins };
                    var container6 = new PropertiesContainer();
                    container6.DisplayUnits = new List<DisplayUnit>();
                    container6.DisplayUnits.Add(new DisplayGrid { RecordType = RecordTypeEnum.ROMATERIALBIN });
                    lot.PropertiesContainers.Add(container6);
                    tabCont.Tabs.Add(lot);
                }
                // The availability grid appears only when the component is edited within a pick
                // transaction.
                if (this.TranType == RecordTypeEnum.ROPICK)
                {
                    var tab = new PropTabContainer { Id = Type.ToString() + "Available", DisplayOrder = 4, Caption = Resources.MiscLabels.Available };
                    var container5 = new PropertiesContainer();
                    container5.DisplayUnits = new List<DisplayUnit>();
                    container5.DisplayUnits.Add(new DisplayGrid { RecordType = RecordTypeEnum.ROMATERIALAVAILABLE });
                    tab.PropertiesContainers.Add(container5);
                    tabCont.Tabs.Add(tab);
                }
            }

            this.DisplayContainers.Add(tabCont);
        }


        public override void LoadLookupLists()
        {
            // Locations
            var filterLocation = new List<FilterField>();
            // Limits the lookup to records whose IsActive flag equals 1.
            filterLocation.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            var locationList = new LocationService(AppSession).List(filterLocation);

            var locationNameValues = locationList.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            LookupLists.Add("LocationRef", locationNameValues);

            // UOM
            var uomList = new UomService(AppSession).List(filterLocation);

            // UOM options use the same IsActive filter as locations and show the abbreviation as
            // text, keyed by Id.
            var uomNameValues = uomList.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Abbreviation });
            LookupLists.Add("UomRef", uomNameValues);
        }


        public override int SaveData(FormCollection formCollection)
        {
            // The edit applies to the document held in session, which needs the current AppSession
            // before it saves.
            var repairOrder = (RepairOrder)SessionHelper.GetDocFromSessionState(DocNo, this.TranType);
            repairOrder.AppSession = this.AppSession;

            // LineId must match an existing component, otherwise Data is null and the next member
            // access throws.
            Data = repairOrder.LineItems.SelectMany(x => x.ComponentItems).FirstOrDefault(x => x.Id == LineId);
            var service = new CustomFieldDataService(this.AppSession);
            // Runs before CustomFieldDefinitions is read on the next line and during form parsing.
            GetCustomFieldSchema();
            Data.CustomFields = service.SetupCustomFields(Data.CustomFieldTable, this.CustomFieldDefinitions);


            FormParsingHelper.ParseFormsCollection(Data, formCollection, customFieldDefinitions: CustomFieldDefinitions);
            // Falls back to the system default UOM when the form supplied none.
            if (Data.UomRef == null) Data.UomRef = new EntityRef { Id = SystemConsts.DefaultUom };
            // A missing Quantity value converts to 0, while non-numeric text throws a
            // FormatException.
            var uomFactor = Convert.ToDecimal(formCollection["Quantity"]);
            // Data is replaced by the component the repair order returns, so the Id returned below
            // is the saved one.
            Data = repairOrder.SaveRepairOrderItemComponent(Data, null, uomFactor);

            // Writes the changed document back so that later requests read the updated copy.
            SessionHelper.SaveDocInSessionState(repairOrder);

            return Data.Id;
        }

        public override void LoadData(int id)
        {
            // CheckRole is told whether this is a new record, meaning an id of 0.
            CheckRole(id == 0);

            var doc = SessionHelper.GetDocFromSessionState(DocNo, this.TranType);
            // When no component matches, Data stays null and DisableQuantity keeps its current
            // value.
            Data = ((RepairOrder)doc).LineItems.SelectMany(i => i.ComponentItems).FirstOrDefault(i => i.Id == id);

            if (Data != null)
            {
                if (ConversionsHelper.IsTrackQuantityType(Data.ItemType))
                {
                    if (!Data.TrackLotOrSerial)
                    {
                        FillBinService service = new FillBinService(this.AppSession);
                        // Quantity is locked when the bin service counts more than one entry for
                        // this component: a count of 2 disables it, while 0 or 1 leaves it
                        // editable. Lot/serial-tracked items are always locked.
                        DisableQuantity = service.GetListCount(doc, Data) > 1;

                    }
                    else DisableQuantity = true;
                }
            }
        }
        #endregion
    }
}
