/*
 * Builds the view model for a label template editor and preview. LoadAll drives the flow: LoadData
 * turns a saved LabelTemplate into a LabelEditModel (available property units, parsed display
 * units and a label size), then it fetches form property units and builds the fixed editor tab
 * layout. The remaining public methods answer editor requests: mapping record types to line-item
 * and detail types, saving a new label size, and producing sample values for preview fields.
 * GetPhonyData tries a chain of sample-object sources, falling back to type-based placeholder
 * strings when each one throws.
 */
using FenneNix;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Helpers;
using Resources;
using System.Web.Mvc;

namespace ELVODEX
{
    /// <summary>
    /// Data (a LabelEditModel) is the state shared by LoadData, PopulateDisplayUnits,
    /// ProcessDisplayUnitsJson and SetDefaultContainer; each one reads or fills parts of it that
    /// the others set up.
    /// </summary>
    public class LabelContainerPreviewModel : GenericEditorModel<LabelEditModel>, IEditModelExtention
    {
        #region Properties
        public RecordTypeEnum PrimaryRecordType { get; set; }

        public bool IsDefault { get; set; }

        public RecordTypeEnum ParentType { get; set; }

        public bool IsforChildListLayoutEditor_LabelEditor { get; set; }
        #endregion
        #region Constructor

        /// <summary>
        /// The base record type is fixed to SavedLabelSize whatever type is passed; type only sets
        /// PrimaryRecordType and ParentType.
        /// </summary>
        public LabelContainerPreviewModel(RecordTypeEnum type = RecordTypeEnum.LabelContainer, bool Isdefault = false, bool forJason = false, bool onlyCustom = false) : base(RecordTypeEnum.SavedLabelSize, forJason)
        {
            this.HideSideMenu = true;
            this.MenuId = MenuConst.LABELTEMPLATE_EDIT;
            // onlyCustom overrides Isdefault: Isdefault true with onlyCustom true gives IsDefault
            // false. LoadData later overwrites this value from its own argument.
            this.IsDefault = Isdefault && !onlyCustom;
            this.PrimaryRecordType = type;
            this.ParentType = this.PrimaryRecordType;
            this.IsforChildListLayoutEditor_LabelEditor = true;         
        }
        #endregion
        public List<DisplayContainer> DisplayContainers { get; set; }

        public int ParentId { get; set; } 

        /// <summary>
        /// The order matters: LoadData must run first to fill Data, and LoadDisplayContainers
        /// builds its tab ids from this.Type.
        /// </summary>
        public void LoadAll(LabelTemplate label, bool isDefault = false)
        {
            this.LoadData(label, isDefault);
            // Replaces the model's PropertyUnits with form-layout units for this.Type;
            // Data.PropertyUnits, built in LoadData from PrimaryRecordType with the full-list
            // layout, is a separate set.
            this.PropertyUnits = SessionHelper.GetPropertyUnits(this.Type, LayoutTypeEnum.Form, null, false, true);
            this.LoadDisplayContainers();

        }
        /// <summary>
        /// Does nothing to Data unless the template type is label, so Data keeps whatever value it
        /// had before for any other template type.
        /// </summary>
        public void LoadData(LabelTemplate label, bool isDefault = false)
        {
            // Fetched before the type check, so this lookup runs for every template, including
            // ones that are then ignored.
            var prop = DataServiceHelper.GetPropertyUnits(this.AppSession, this.PrimaryRecordType, LayoutTypeEnum.FullList, null, false, false);           
            this.IsDefault = isDefault;
           if(label.TemplateType == TemplateTypeEnum.label)
            {
                //load
                this.Data = new LabelEditModel();
                this.Data.Container = new SavedLabelSize();
                this.Data.PropertyUnits = new Dictionary<RecordTypeEnum, List<PropertyUnit>>();
                // The dictionary is keyed by label.RecordType, but PopulateDisplayUnits reads it
                // by PrimaryRecordType, so the two must be equal or that indexer throws
                // KeyNotFoundException.
                this.Data.PropertyUnits.Add(label.RecordType, prop);
                this.PopulateDisplayUnits();
                this.Data.DisplayUnitsHtml = new List<DisplayUnit>();

                // Saved layout JSON means an existing design: units are parsed and its own size
                // record is loaded. Without JSON the template starts on the default container.
                if (!string.IsNullOrEmpty(label.FormContainerJson))
                {
                    // Any failure is logged and swallowed. Steps after the failing one are
                    // skipped, so a parse error leaves Container as the empty SavedLabelSize and
                    // LabelTemplate and RecordType unset, with any units parsed before the error
                    // left in DisplayUnitsHtml.
                    try
                    {
                        ProcessDisplayUnitsJson(label.FormContainerJson, this.Data.DisplayUnitsHtml);
                        SavedLabelSizeService saveServ = new SavedLabelSizeService(this.AppSession);
                        this.Data.Container = saveServ.Load(label.SavedLabelSizeId.Id);
                        this.Data.RecordType = label.RecordType;
                        this.Data.LabelTemplate = label;
                    }
                    catch (Exception ex)
                    {
                        Loggers.ApplicationLogger.Error(ex, ex.Message);
                    }                  
                }
                else
                {
                    this.Data.LabelTemplate = label;
                    this.Data.RecordType = label.RecordType;
                    this.SetDefaultContainer(this.IsDefault);
                }
            }           
        }

        /// <summary>
        /// Appends to the given list without clearing it, keeping the JSON array order. Each
        /// element is re-encoded on its own and decoded into the concrete class its Type selects: 0
        /// DisplayProperty, 5 DisplayLabel, 7 DisplayImage, 8 DisplayBarCode.
        /// </summary>
        public void ProcessDisplayUnitsJson(string json, List<DisplayUnit> list)
        {
            var rawUnits = Json.Decode(json);
            foreach (var item in rawUnits)
            {
                var type = item.Type;
                // Elements with no Type member are dropped, as are Type 6 and any value with no
                // case below.
                if (type != null)
                {
                    switch (type)
                    {
                        case 0:
                            list.Add(Json.Decode<DisplayProperty>(Json.Encode(item)));
                            break;
                        case 5:
                            list.Add(Json.Decode<DisplayLabel>(Json.Encode(item)));
                            break;
                        case 6:
                            continue;
                        case 7:
                            //image
                            var img = Json.Decode<DisplayImage>(Json.Encode(item));
                            list.Add(img);
                            break;
                        case 8:
                            list.Add(Json.Decode<DisplayBarCode>(Json.Encode(item)));
                            break;
                        default:
                            continue;
                    }
                }
            }
        }
        #region Default Container
        /// <summary>
        /// The IsDefault argument is not read; the container always comes from record id 1.
        /// </summary>
        public void SetDefaultContainer(bool IsDefault=false)
        { 
            var uService = new SavedLabelSizeService(this.AppSession);
            //default
            var labelTemp = uService.Load(1);
            this.Data.Container = labelTemp;
        }
        #endregion
        #region Load DisplayContainer
        /// <summary>
        /// Rebuilds DisplayContainers from scratch, giving two entries in order: a tab set, then a
        /// bottom container.
        /// </summary>
        public void LoadDisplayContainers()
        {
            this.DisplayContainers = new List<DisplayContainer>();

            // TopContainer is built here but never added to DisplayContainers.
            var TopContainer = new PropertiesContainer
            {
                DisplayOrder = 1,
                DisplayUnits = new List<DisplayUnit>()
            };
            var tab = new TabsContainer { DisplayOrder = 1, Tabs = new List<ITabContainer>() };
            PropTabContainer tabControl = new PropTabContainer();
            // Tab ids are the record type name plus a suffix, so each of the three tabs gets an id
            // unique within the set.
            tabControl = new PropTabContainer { Id = this.Type.ToString() + "General", DisplayOrder = 1, Caption = MiscLabels.General, IsVisible = true };
            tabControl.PropertiesContainers = new List<PropertiesContainer>();
            var gc = new PropertiesContainer();
            gc.DisplayUnits = new List<DisplayUnit>();
            // All seven General fields sit in column 1, rows 1 to 7, left-oriented; only
            // Description sets a size (50).
            gc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "Name", Orientation = OrientationEnum.Left });
            gc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "RecordType", Orientation = OrientationEnum.Left });
            gc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 3, PropertyName = "IncludeLineItems", Orientation = OrientationEnum.Left });
            gc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 4, PropertyName = "IncludeLineItemDetails", Orientation = OrientationEnum.Left });
            gc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 5, PropertyName = "Description", Orientation = OrientationEnum.Left, Size = 50 });
            gc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 6, PropertyName = "IsActive", Orientation = OrientationEnum.Left });
            gc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 7, PropertyName = "IsDefault", Orientation = OrientationEnum.Left });           
            
            tabControl.PropertiesContainers.Add(gc);
            tab.Tabs.Add(tabControl);
        
            tabControl = new PropTabContainer { Id = this.Type.ToString() + "Design", DisplayOrder = 2, Caption = MiscLabels.Design, IsVisible = true };
            tabControl.PropertiesContainers = new List<PropertiesContainer>();
            // Unlike the Data tab below, this container's DisplayUnits list is left unset.
            var dc = new PropertiesContainer();            
            tabControl.PropertiesContainers.Add(dc);
            tab.Tabs.Add(tabControl);
            tabControl = new PropTabContainer { Id = this.Type.ToString() + "Data", DisplayOrder = 3, Caption = MiscLabels.Data, IsVisible = true };
            tabControl.PropertiesContainers = new List<PropertiesContainer>();            
            var dc1 = new PropertiesContainer();
            dc1.DisplayUnits = new List<DisplayUnit>();           
            tabControl.PropertiesContainers.Add(dc1);           
            tab.Tabs.Add(tabControl);                         
            this.DisplayContainers.Add(tab);
            var BottomContainer = new PropertiesContainer
            {
                DisplayOrder = 2,
                DisplayUnits = new List<DisplayUnit>()
            };
            // The post-increment gives TemplateText row 1 and leaves the counter at 2 for any unit
            // added after it.
            int tabControlRow = 1;
            BottomContainer.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = tabControlRow++, PropertyName = "TemplateText", Orientation = OrientationEnum.Left });
            DisplayContainers.Add(BottomContainer);
        }
        #endregion

        /// <summary>
        /// Creates a new service per call and returns whatever Load gives for the id.
        /// </summary>
        public SavedLabelSize GetLabelById(int id)
        {
            return new SavedLabelSizeService(this.AppSession).Load(id);
        }

        /// <summary>
        /// Mutates and saves the caller's object. Any existing RecordInfo is replaced, so creator
        /// and modifier are both the session user. Created and modified times come from two
        /// separate UtcNow reads and may differ by a few ticks.
        /// </summary>
        public SavedLabelSize SaveNewTemplateLabelSize(SavedLabelSize label)
        {
            label.RecordInfo = new RecordInfoDetail();
            label.RecordInfo.CreatedBy = this.AppSession.UserName;
            label.RecordInfo.CreatedDate = DateTime.UtcNow;
            label.RecordInfo.ModifiedDate = DateTime.UtcNow;
            label.RecordInfo.ModifiedBy = this.AppSession.UserName;
            var uService = new SavedLabelSizeService(this.AppSession);
            // Active and system flags are forced off and the unit is set to inches, whatever
            // values came in.
            label.IsActive = false;
            label.IsSystem = false;
            label.LabelUOM = "in";
            return uService.Save(label);
        }
        /// <summary>
        /// Rebuilds Data.DisplayUnits: one DisplayProperty per eligible property unit, then one
        /// composite per address group appended after them. Needs Data.PropertyUnits to hold an
        /// entry for PrimaryRecordType.
        /// </summary>
        public void PopulateDisplayUnits()
        {
            // The blank instance is only used to look up resource-based property labels for the
            // captions below.
            var obj = Activator.CreateInstance(DataServiceHelper.GetType(this.PrimaryRecordType));
            this.Data.DisplayUnits = new List<DisplayUnit>();

            var i = 1;
            // Units are sorted by Caption first, so the numbering below follows caption order. For
            // captions A, B, C where B is an entity ref whose child is not Name, B is skipped, A
            // gets 1 and C gets 2.
            foreach (var p in this.Data.PropertyUnits[PrimaryRecordType].OrderBy(o => o.Caption))
            {
                // From an entity reference only its Name child is kept, which leaves one unit per
                // referenced entity.
                var skip = p.IsEntityRef && p.ChildProperty != "Name";
                if (p.ChildProperty == "UpdateCustomerRecord") { skip = true; }

                if (!skip)
                {
                    var lookUp = p.Key;
                    // An entity ref's label is looked up under its parent property, since the key
                    // names the child path.
                    if (p.IsEntityRef) { lookUp = p.ParentProperty; }
                    var dispProp = new DisplayProperty
                    {
                        PropertyName = p.Key,
                        Required = p.IsRequired,
                        Caption = string.IsNullOrEmpty(p.CustomCaption)
                                ? p.IsCustomField ? p.DisplayName : DataServiceHelper.GetPropertyLabel(obj, lookUp)
                                : p.CustomCaption
                    };
                    // Caption precedence is CustomCaption, then DisplayName for custom fields,
                    // then the resource label; DisplayName also covers an empty resource label.
                    if (string.IsNullOrEmpty(dispProp.Caption))
                    {
                        dispProp.Caption = p.DisplayName;
                    }
                    dispProp.DisplayOrderToFormEdit = i++;
                    this.Data.DisplayUnits.Add(dispProp);
                }
            }

            //process groups of address property types
            var groups = this.Data.PropertyUnits[PrimaryRecordType]
                .Where(p => !p.IsExcludeFromSave
                        && !p.IsReadOnly
                        && (p.ParentDataType == "Address"
                        || p.ParentDataType == "CustomerAddress"
                        || p.ParentDataType == "PhysicalAddress"
                        || p.ParentDataType == "VendorAddress"))
                .GroupBy(p => p.ParentProperty);
            // Properties of any of the four address parent types are grouped by ParentProperty, so
            // all fields of one address become a single bold composite captioned from the
            // PropertyNames resources. Excluded-from-save and read-only fields are left out of the
            // grouping.
            foreach (var g in groups)
            {
                var cd = new DisplayComposite { PropertyName = g.Key };
                cd.Caption = ReflectionHelper.GetResourceString(g.Key, typeof(FenneNix.Resources.PropertyNames));
                cd.DisplayAs = "PhysicalAddress";
                cd.LabelTag = TagEnum.Bold;
                this.Data.DisplayUnits.Add(cd);
            }
        }

        /// <summary>
        /// Returns the line-item record type as an int, or 0 when the type is not a transaction,
        /// has no line type listed, or is one of the types mapped explicitly to 0 (SalesReceipt,
        /// Quote, CustomerCredit). FxToken shares SalesInvoice's line type.
        /// </summary>
        public int GetLineItemRecordType(RecordTypeEnum recordType)
        {
            if (UIHelper.GetTranType(recordType).IsTxn)
            {
                switch (recordType)
                {
                    case RecordTypeEnum.FxToken:
                    case RecordTypeEnum.SalesInvoice:
                        return (int)RecordTypeEnum.SalesInvoiceLine;
                    case RecordTypeEnum.SalesOrder:
                        return (int)RecordTypeEnum.SalesOrderLineItem;
                    case RecordTypeEnum.ItemAssembly:
                        return (int)RecordTypeEnum.ItemAssemblyLine;
                    case RecordTypeEnum.VendorBill:
                        return (int)RecordTypeEnum.VendorBillLine;
                    case RecordTypeEnum.PurchaseOrder:
                        return (int)RecordTypeEnum.PurchaseOrderLineItem;
                    case RecordTypeEnum.OpenBalance:
                        return (int)RecordTypeEnum.OpenBalanceLine;
                    case RecordTypeEnum.JournalEntry:
                        return (int)RecordTypeEnum.JournalEntryLine;
                    case RecordTypeEnum.ReceiveItem:
                        return (int)RecordTypeEnum.ReceiveItemLine;
                    case RecordTypeEnum.SalesReceipt:
                    case RecordTypeEnum.Quote:
                    case RecordTypeEnum.CustomerCredit:
                        return 0;
                    case RecordTypeEnum.Adjustment:
                        return (int)RecordTypeEnum.InventoryAdjustmentLine;
                    default:
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps the record type to its allowed detail options, as enum value to select-list text.
        /// Non-transaction and unlisted types get a new empty dictionary, so the result is never
        /// null.
        /// </summary>
        public Dictionary<int, string> GetLineItemDetailRecordType(RecordTypeEnum recordType)
        {
            var parent = UIHelper.GetTranType(recordType);
            Dictionary<int, string> dict_res = null; 
            if (parent.IsTxn)
            {

                var all = EnumHelper<DisplayDetailsLineItemsEnum>.GetSelectList().ToList();
                switch (recordType)
                {
                    case RecordTypeEnum.SalesInvoice:
                    case RecordTypeEnum.SalesOrder:
                    case RecordTypeEnum.FxToken:
                        // The match compares the select item's string Value with the enum's int
                        // text, so it relies on the select list storing values as plain integers.
                        var t1 = all.Where(l => l.Value == ((int)DisplayDetailsLineItemsEnum.ShipDateDistribution).ToString()).Select(l => new SelectListItem { Value = l.Value, Text = l.Text });
                        return new Dictionary<int, string> { { Convert.ToInt32(t1.FirstOrDefault().Value), t1.FirstOrDefault().Text } };
                    case RecordTypeEnum.PurchaseOrder:
                    case RecordTypeEnum.ItemAssembly:
                    case RecordTypeEnum.OpenBalance:
                    case RecordTypeEnum.SalesReceipt:
                    case RecordTypeEnum.Quote:
                    case RecordTypeEnum.CustomerCredit:
                        var t2 = all.Where(l => l.Value == ((int)DisplayDetailsLineItemsEnum.CustomField).ToString()).Select(l => new SelectListItem { Value = l.Value, Text = l.Text });
                        return new Dictionary<int, string> { { Convert.ToInt32(t2.FirstOrDefault().Value), t2.FirstOrDefault().Text } };
                    case RecordTypeEnum.VendorBill:
                        var t3 = all.Where(l => l.Value == ((int)DisplayDetailsLineItemsEnum.CustomField).ToString()).Select(l => new SelectListItem { Value = l.Value, Text = l.Text });
                        return new Dictionary<int, string> { { Convert.ToInt32(t3.FirstOrDefault().Value), t3.FirstOrDefault().Text } };
                    case RecordTypeEnum.Adjustment:
                        // Adjustment is the only case that can return two entries, serial/lot
                        // number and non-inventory, in select-list order.
                        IEnumerable<SelectListItem> t4 = all.Where(l => l.Value == ((int)DisplayDetailsLineItemsEnum.SerialOrLotNumber).ToString() || l.Value == ((int)DisplayDetailsLineItemsEnum.NonInventory).ToString()).Select(l => new SelectListItem { Value = l.Value, Text = l.Text });
                        dict_res = new Dictionary<int, string>();
                        t4.ToList().ForEach(d => dict_res.Add(Convert.ToInt32(d.Value), d.Text));
                        return dict_res;
                    default:
                        break;
                }
            }
            return new Dictionary<int, string>();

        }
        /// <summary>
        /// True only when some select-list Value matches the argument exactly as a string; " 3" or
        /// null gives false when the list holds "3".
        /// </summary>
        public bool IsDetailLineItem(string lineitemdetail)
        {
            var l_temp = EnumHelper<DisplayDetailsLineItemsEnum>.GetSelectList().Where(d => d.Value == lineitemdetail).FirstOrDefault();
            if (l_temp != null)
                return true;
            
            return false;
        
        }
        /// <summary>
        /// Returns a sample string for propertyname. lineitemdetail picks the source: a detail enum
        /// when it matches a detail option, otherwise a record type. A sample object is then found
        /// by the try chain below, and the named property is read from it. An empty string means
        /// nothing matched.
        /// </summary>
        public string GetPhonyData(RecordTypeEnum recType, string propertyname, string lineitemdetail = null)
        {
            dynamic item = null;
            dynamic val = null;
            if (this.IsDetailLineItem(lineitemdetail))
            {
                val = DataServiceHelper.GetDisplayDetailsLineItemsEnum(Convert.ToInt32(lineitemdetail));
            }
            else
            {
                val = DataServiceHelper.GetRecordType(Convert.ToInt32(lineitemdetail));
            }
            // These two record types are given a real company record and the current user record
            // as samples instead of a generic object.
            if (val is RecordTypeEnum && val == RecordTypeEnum.PriceAdjustments)
            {
                item = new CompanyService(this.AppSession).List().FirstOrDefault();
            }
            else if (val is RecordTypeEnum && val == RecordTypeEnum.PriceAdjustmentLines)
            {
                item = new UserService(this.AppSession).Load(this.AppSession.AOId);
            }
            else
            {
                try
                {
                    item = GenericModelHelper.GetGenericObject(DataServiceHelper.GetType(val), this.AppSession);
                    // A generic object with DocNo 0 counts as having no sample data, so a line
                    // item is tried next. If that also has Id or DocNo 0, the property-unit list
                    // for the record type is used instead. Contacts skip this check.
                    if (!(item is Contact) && item.DocNo == 0)
                    {
                        item = GenericModelHelper.GetGenericLineItme(val, this.AppSession);
                        if (item.Id == 0 || item.DocNo == 0)
                        {
                            item = GenericModelHelper.GetPropertyUnitsListToDetailsLineItemOtions(val, recType);
                        }
                    }
                }
                catch (Exception)
                {
                    // Runs when the first attempt throws, for example when val has no mapped type
                    // or the object lacks DocNo. It repeats the line-item step directly.
                    try
                    {
                        item = GenericModelHelper.GetGenericLineItme(val, this.AppSession);
                        if (item.Id == 0 || item.DocNo == 0)
                        {
                            item = GenericModelHelper.GetPropertyUnitsListToDetailsLineItemOtions(val, recType);
                        }
                    }
                    catch (Exception)
                    {
                        // Last resort: build a blank detail object and return a placeholder chosen
                        // by the property's CLR type. recType picks the candidate parent, child
                        // and child-line types; val then picks which of them is built.
                        dynamic this_type = null, detail_item = null, obj_parent = null, obj_child = null, object_child_type = null;
                        FenneNix.CustomFieldDataService cs = new CustomFieldDataService(this.AppSession);
                        switch (recType)
                        {
                            case RecordTypeEnum.SalesInvoice:
                            case RecordTypeEnum.FxToken:
                                obj_parent = RecordTypeEnum.ShipDateDistribution;
                                obj_child = RecordTypeEnum.SerialLotNo;
                                break;
                            case RecordTypeEnum.SalesOrder:
                                obj_parent = RecordTypeEnum.SalesOrderShipDate;
                                break;
                            case RecordTypeEnum.ItemAssembly:
                            case RecordTypeEnum.VendorBill:
                                obj_child = RecordTypeEnum.SerialLotNo; 
                                object_child_type = RecordTypeEnum.TransferLineItem;
                                break;
                            default:
                                object_child_type = RecordTypeEnum.TransferLineItem;
                                break;
                        }
                        if (val != null)
                        {
                            if (val is DisplayDetailsLineItemsEnum)
                            {
                                // For example, SalesOrder with ShipDateDistribution builds a
                                // SalesOrderShipDate whose custom fields are set up from
                                // tblSalesOrderShipDate.
                                switch ((DisplayDetailsLineItemsEnum)val)
                                {
                                    case DisplayDetailsLineItemsEnum.ShipDateDistribution:
                                        this_type = DataServiceHelper.GetType(obj_parent);
                                        detail_item = System.Activator.CreateInstance(this_type);
                                        detail_item.CustomFields = cs.SetupCustomFields("tblSalesOrderShipDate", null, false);
                                        break;
                                    case DisplayDetailsLineItemsEnum.LotNumber:
                                        this_type = DataServiceHelper.GetType(obj_child);
                                        detail_item = System.Activator.CreateInstance(this_type);
                                        break;
                                    case DisplayDetailsLineItemsEnum.CustomField:
                                    case DisplayDetailsLineItemsEnum.SerialOrLotNumber:
                                    case DisplayDetailsLineItemsEnum.NonInventory:
                                        this_type = DataServiceHelper.GetType(object_child_type);
                                        detail_item = System.Activator.CreateInstance(this_type);
                                        detail_item.CustomFields = cs.SetupCustomFields("tblItemLotNumbers", null, false);
                                        break;
                                    default: break;
                                }
                            }
                        }
                        // Only the segment before the first dot is looked up on the detail object,
                        // so "Qty.Value" checks Qty.
                        var caption = propertyname.Split(new char[] { '.' })[0];
                        System.Reflection.PropertyInfo prop = detail_item == null ? null : detail_item.GetType().GetProperty(caption);
                        if (prop != null)
                        {
                            if (caption == "CustomField")
                            {
                                // Checked before the type tests, so a property named CustomField
                                // always yields this fixed text.
                                return "CustomeField";
                            }
                            // Exact type matches only: nullable ints, decimals, bools and dates
                            // fall through to the final default.
                            if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(decimal))
                            {
                                return "12345";
                            }
                            else if (prop.PropertyType == typeof(string) || prop.PropertyType == typeof(EntityRef))
                            {
                                return "Preview";
                            }
                            else if (prop.PropertyType == typeof(bool))
                            {
                                return "boolean";
                            }
                            else if (prop.PropertyType == typeof(DateTime))
                            {
                                // Today's date in the current culture's short format.
                                return DateTime.Now.ToShortDateString();
                            }
                            else
                            {
                                return "123456789";
                            }

                        }
                    }

                }
            }
            // Reached when the chain produced an object, or when the last resort found no matching
            // property. In the second case item holds whatever an earlier attempt assigned before
            // throwing.
            var get_str = string.Empty;

            if (item != null) {
                var string_list = propertyname.Split(new char[] { '.' });

                // For the property-unit list the elements are scanned; for any other object its
                // reflected properties are scanned. The first non-empty value wins.
                if (item is System.Collections.Generic.List<DisplayProperty>)
                {
                    foreach (var item_temp in item) {
                        get_str = GetPhonyDataStringFromProp(item, item_temp, propertyname, string_list);
                        if (!string.IsNullOrEmpty(get_str))
                        {return get_str;
                        }  
                    }
                }
                else
                {
                    foreach (var prop_temp in item.GetType().GetProperties())
                    {
                        get_str= GetPhonyDataStringFromProp(item, prop_temp, propertyname, string_list);
                        if (!string.IsNullOrEmpty(get_str))
                        { return get_str;
                        }
                    
                    }

                }

            }

            return string.Empty;
        }
        /// <summary>
        /// Matches item's Name against the path. A two-part path such as "Customer.Name" reads
        /// Customer from obj and then its Name property; parts after the second are ignored. A
        /// one-part path reads the matching property directly.
        /// </summary>
        private string GetPhonyDataStringFromProp(object obj, dynamic item,
            string propertyname, string[] props)
        {
            if (props.Length > 1)
            {
               if  (item.Name == props[0])
                {
                   var value = item.GetValue(obj, null);
                    // A null first-level value gives an empty string, so the caller goes on to the
                    // next candidate.
                    if (value == null) return string.Empty;
                    var valueType = value.GetType();
                    var properties = valueType.GetProperties();
                    foreach (var _temp_obj in properties)
                    {
                        if (_temp_obj.Name == props[1])
                        {
                            // Convert.ToString turns a null property value into an empty string,
                            // so the caller carries on scanning.
                            return Convert.ToString(_temp_obj.GetValue(value, null));
                        }

                    }
                   
                }
               // A multi-part path never falls through to the single-name comparison below.
               return string.Empty;
            }
           if(item.Name == propertyname)
            {
                var value = item.GetValue(obj, null);
                return Convert.ToString(value);
            }
            return string.Empty;
        }


    }

}
