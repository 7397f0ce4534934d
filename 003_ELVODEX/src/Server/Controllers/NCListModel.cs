/*
 * Builds and fills the model behind a paged, filterable list of records of type T, which can be
 * shown as a child list under a parent record. The type constructor checks the role and sets
 * default paging, or the JSON constructor restores a posted state. Then LoadListParameters,
 * LoadSavedLayout or ReloadListParameters applies a saved layout, or falls back to the per-type
 * defaults in SetListType. LoadListData later adds system and parent filters, picks a search field
 * when no layout was loaded, and asks the data service for either every matching row or one page.
 * All these steps change the shared Columns, Filters, Sorts and Pagings in place, and IsLoaded
 * tells later steps whether a saved layout was applied.
 */
using FenneNix;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Filter = FenneNix.Filter;

namespace ELVODEX
{
    public partial class NCListModel<T> : AppPageModel, INCList where T : new()
    {
        List<T> backUp = new List<T>();

        /// <summary>
        /// Sets nothing, so Columns, Filters, Sorts, Pagings and List stay null until assigned, and
        /// the load methods below dereference them.
        /// </summary>
        public NCListModel()
        {

        }

        /// <summary>
        /// The role check runs before any property is set. A denied caller gets an exception and
        /// never a half-built model.
        /// </summary>
        public NCListModel(RecordTypeEnum type)
        {
            //still some pages fails before we get to this line,
            //but still we must check the right all the way though
            //all views to make sure we don't do:
            //NCListModel<TaxAgencyItemRec>(RecordTypeEnum.TaxAgency)
            string checkRoleViewMsg = SessionHelper.GetCheckRoleViewMsg(AppSession.RoleId, type);
            // Any non-empty message from the role check is thrown as is, so the message text
            // becomes the error the page reports.
            if (checkRoleViewMsg.Length > 0)
            {
                throw new Exception(checkRoleViewMsg);
            }

            Type = type;
            Columns = new List<ListColumn>();
            Filters = new Filter();
            Sorts = new Sort();
            // A fresh list starts on page 1 with 10 rows. SetListType may later replace this whole
            // Paging object with a layout's.
            Pagings = new Paging
            {
                PageNumber = 1,
                RecordsPerPage = 10
            };
            LayoutType = LayoutTypeEnum.Default;
            List = new List<T>();
            SearchBy = string.Empty;
            ShowSearchByListInLayoutEditor = true;
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
        }

        /// <summary>
        /// Restores a posted list state. Unlike the type constructor, it does no role check and
        /// leaves List null until LoadListData fills it. Columns, Filters, Sorts and Pagings are
        /// the posted objects themselves.
        /// </summary>
        public NCListModel(NCListJson viewModel)
        {
            Type = viewModel.Type;
            Columns = viewModel.Columns;
            Filters = viewModel.Filters;
            Sorts = viewModel.Sorts;
            Pagings = viewModel.Pagings;
            SavedLayoutId = viewModel.SavedLayoutId;
            LayoutType = viewModel.LayoutType;
            LayoutSubType = viewModel.LayoutSubType;

            // Parent id and type must be restored so that ApplySystemFilters can rebuild the
            // hidden parent filter on every post.
            ParentId = viewModel.ParentId;
            ParentType = viewModel.ParentType;

            SearchBy = viewModel.SearchBy;
            ShowSearchByListInLayoutEditor = true;
            // Lookup lists are not part of the posted state, so they start empty again.
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
        }
        public object Data { get; set; }

        public RecordTypeEnum ChildSelection { get; set; }

        public bool SaveLayout { get; set; }
        public LayoutTypeEnum LayoutType { get; set; }
        public LayoutSubTypeEnum LayoutSubType { get; set; }
        public List<ListColumn> Columns { get; set; }
        public List<T> List { get; set; }

        public List<LineItem> ItemsList { get; set; }

        public Filter Filters { get; set; }
        public Sort Sorts { get; set; }
        public Paging Pagings { get; set; }

        public RecordTypeEnum Type { get; set; }
        /// <summary>
        /// ScriptIgnore keeps this and the two lists below out of JavaScriptSerializer output.
        /// </summary>
        [ScriptIgnore]
        public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
        [ScriptIgnore]
        public List<PropertyUnit> PropertyUnits { get; set; }

        [ScriptIgnore]
        public List<LinkInfo> Links { get; set; }

        public string AditionalHTML { get; set; }

        public string HTML { get; set; }

        public bool GetLastLine { get; set; }

        /// <summary>
        /// Set to true once a saved layout is applied, and unconditionally by ReloadListParameters.
        /// It is passed to ApplySystemFiltersToList and stops LoadListData from overwriting
        /// SearchBy.
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// The order matters here: filter cleanup, then system and parent filters, then the search
        /// field, and only then the query, so the query sees every filter added before it.
        /// </summary>
        public virtual void LoadListData()
        {

            // An IsActive filter whose value is "2" is taken out before querying. Only the first
            // such match is removed.
            IEnumerable<FilterField> subFilter = Filters.Fields.Where(f => f.PropertyName == "IsActive" && f.FilterValueArray == "2");
            if (subFilter.Count() > 0)
            {
                FilterField holdFilter = subFilter.First();
                Filters.Fields.Remove(holdFilter);
            }

            // Runs after the removal above, so filters it adds are not removed by it.
            ApplySystemFilters();
            if (!IsLoaded)
            {
                // A saved layout already supplies SearchBy through DeserializeLayout, so the
                // default is only worked out when no layout was loaded.
                SetDefaultSearchBy();
            }

            // For print, the query gets only the filter fields, so sorts and paging are ignored
            // and all matching rows come back. Other layouts get one page in the saved sort order.
            var svc = DataServiceHelper.GetService(Type, AppSession);
            if (Layout == LayoutEnum.Print)
            {
                List = svc.List(Filters.Fields); // load with no page filters for all of the lines
            }
            else
            {
                // A page number of 0, for example from a posted model, is turned into 1 before
                // paging, so the first page is fetched.
                if (Pagings.PageNumber == 0)
                {
                    Pagings.PageNumber = 1;
                }
                List = svc.PagedList(Filters, Sorts, Pagings);
            }
        }

        /// <summary>
        /// Inventory items and item-group items search on the item name, and sales orders and
        /// fulfilment orders on DocNo. Other types need property units: they take the first filter
        /// marked IsSearchBy, or failing that the Key of the first text property unit. With no
        /// property units, SearchBy is left as it was.
        /// </summary>
        protected void SetDefaultSearchBy()
        {
            if (this.Type == RecordTypeEnum.ItemInventory || this.Type == RecordTypeEnum.PriceLevelItemGroupItemGroup)
            {
                this.SearchBy = "ItemRef.Name";
            }
            else if (this.Type == RecordTypeEnum.SalesOrder || this.Type == RecordTypeEnum.FulfillmentSalesOrder)
            {
                this.SearchBy = "DocNo";
            }
            else if (this.PropertyUnits != null && this.PropertyUnits.Count > 0)
            {
                //SearchBy should not be empty but, if it does, we will default it to something when loading the list.
                IEnumerable<FilterField> subFilter = this.Filters.Fields.Where(f => f.IsSearchBy);

                // When several filters are marked IsSearchBy, the first one in list order wins.
                if (subFilter.Count() > 0)
                { //Should always have one
                    this.SearchBy = subFilter.FirstOrDefault().PropertyName;
                }
                else
                {
                    if (this.PropertyUnits == null || this.PropertyUnits.Any() == false)
                    {
                        throw new Exception("No property units defined");
                    }

                    // If no property unit is a text property, SearchBy keeps its current value.
                    PropertyUnit propUnit = this.PropertyUnits.Where(f => f.IsTextProperty == true).FirstOrDefault();
                    if (propUnit != null)
                    {
                        this.SearchBy = propUnit.Key;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the layout editor's system filters first, then ties a child list to its parent.
        /// The parent property comes from the type's ChildOfProperty hint, or failing that from the
        /// type-specific fallbacks below, each tried only while nothing earlier matched. Every
        /// hidden filter is added only when no filter on the same property exists yet, so repeated
        /// calls do not stack duplicates.
        /// </summary>
        protected void ApplySystemFilters()
        {
            LayoutEditorModel m = new LayoutEditorModel();
            m.ApplySystemFiltersToList(this, this.IsLoaded);

            // a child list (ParentId) lists its parent's records: those whose property naming their parent (NCDisplayHint.ChildOfProperty) is it
            NCDisplayHint hint = DataServiceHelper.GetNCDisplayHint(new T());
            // Example: a hint of "ItemRef" on a property of type EntityRef gives "ItemRef.Id". A
            // property of any other type, or a name T lacks (GetProperty returns null), keeps the
            // name as is.
            string parentProperty = hint == null || string.IsNullOrEmpty(hint.ChildOfProperty) ? null
                : hint.ChildOfProperty + (typeof(T).GetProperty(hint.ChildOfProperty)?.PropertyType == typeof(EntityRef) ? ".Id" : "");
            // an item's vendors and a vendor's items share one list (itemvendor/ChildList, not of the child-list layout): by the parent it is given
            if (parentProperty == null && typeof(T) == typeof(ItemVendor))
                parentProperty = ParentType == RecordTypeEnum.VendorNameEntity ? "VendorRef.Id" : "ItemRef.Id";
            // a ship doc's packages (its Package tab), a repair order's lines (repairorder/ItemChildList, a pop-up list), a count's lines
            // (countitem/ChildList) and a document's time entries (a work order's Time entries tab, of its type): by the document's number (DocNo)
            if (parentProperty == null && (typeof(T) == typeof(Package) || typeof(T) == typeof(RepairOrderLineItem) || typeof(T) == typeof(CountItem) || typeof(T) == typeof(TimeEntry)))
                parentProperty = "DocNo";
            // Time entries are also narrowed to the parent's record type, stored as the integer
            // value of ParentType. This does not depend on the parentProperty chain and is skipped
            // for top-level lists (ParentId 0).
            if (ParentId != 0 && typeof(T) == typeof(TimeEntry) && !Filters.Fields.Any(f => f.PropertyName == "TranType"))
                Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)ParentType).ToString(), FieldType = DataTypeEnum.ncInt });
            // a fulfilment batch's orders (its details page): by the batch (BatchShipId); an order's lines there: by the order
            if (parentProperty == null && typeof(T) == typeof(FulfillmentSalesOrder))
                parentProperty = "BatchShipId";
            // A fulfilment order line is tied to the batch's sales-order row id, not to the batch
            // itself.
            if (parentProperty == null && typeof(T) == typeof(FulfillmentSOLine))
                parentProperty = "BatchShipSalesOrdersId";
            // an item's images, customers' part numbers and related items (their ChildList): by the item
            if (parentProperty == null && (typeof(T) == typeof(ItemImage) || typeof(T) == typeof(ItemCustomer)))
                parentProperty = "ItemRef.Id";
            if (parentProperty == null && typeof(T) == typeof(ItemRelation))
                parentProperty = "PrimaryItemRef.Id";
            // an item's stock by location and bin (its Inventory tab, parent Item): by the item
            if (parentProperty == null && typeof(T) == typeof(Inventory) && ParentType == RecordTypeEnum.Item)
                parentProperty = "ItemRef.Id";
            // a price level's rows (profile/GetPriceLevelDetails): by the level
            if (parentProperty == null && typeof(PriceLevelDetail).IsAssignableFrom(typeof(T)))
                parentProperty = "PriceLevelRef.Id";
            // Example: ParentId 42 with parentProperty "DocNo" adds a hidden integer filter DocNo
            // = "42". With ParentId 0, nothing is added, so the list shows unrelated records.
            if (ParentId != 0 && parentProperty != null && !Filters.Fields.Any(f => f.PropertyName == parentProperty))
                Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = parentProperty, FilterValueArray = ParentId.ToString(), FieldType = DataTypeEnum.ncInt });
            // a repair order's problem codes (repairorder/CodeChildList, a pop-up list): those of its lines (ParentId, the line's ROIID)
            if (ParentId != 0 && typeof(T) == typeof(RepairOrderItemProblemCode) && !Filters.Fields.Any(f => f.PropertyName == "ParentId"))
                Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "ParentId", Operator = FilterOpEnum.ncIn, InSelectStatement = "SELECT ROIID FROM tblRepairOrderItem WHERE ROIROID = " + ParentId });
            // a repair order's history (repairorder/HistoryChildList, a pop-up list): the other repair orders of its lines' items and lot or serial numbers
            if (ParentId != 0 && Type == RecordTypeEnum.RepairHistory && !Filters.Fields.Any(f => f.PropertyName == "DocNo"))
                Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, InSelectStatement = string.Join(" UNION ", new RepairOrderLineItemService(AppSession)
                    .List(new List<FilterField> { new FilterField { IsHidden = true, FieldName = "ROIROID", FilterValueArray = ParentId.ToString() } }).Select(l => l.Id).DefaultIfEmpty(0)
                    .Select(line => SystemConsts.INSELECT_REPAIRORDER_HISTORY.Replace("{!filter}", line.ToString()))) });
        }

        /// <summary>
        /// Appends a Name column at position 1, an ascending Name sort and an IsActive filter with
        /// value "1". Because it appends, Columns, Sorts and Filters must already exist, as after
        /// the type constructor.
        /// </summary>
        private void SetDefaultParameters()
        {
            this.Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "Name" });
            this.Sorts.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Asc });
            this.Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncSelect, FilterValueArray = "1" });
        }

        /// <summary>
        /// Adds all filter predefined in filter getter
        /// </summary>
        /// <param name="filter"></param>
        public void ParsePassedFilter(string filter)
        {
            // The text is parsed to a FilterConstEnum, and its predefined fields are merged in. An
            // unparsable name or any other exception is swallowed, leaving Filters as merged up to
            // that point.
            try
            {
                FilterConstEnum filterConstEnum = EnumHelper<FilterConstEnum>.Parse(filter);

                foreach (FilterField fld in FilterConst.GetConstsFilters(filterConstEnum))
                {
                    if (Filters.Fields.Where(f => f.PropertyName == fld.PropertyName).Count() == 0)
                    {
                        Filters.Fields.Add(fld);
                    }
                    else
                    {
                        // Only the first filter with that property name is replaced. The new field
                        // goes to the end, so the order of the filter list changes.
                        FilterField fldToRemove = Filters.Fields.Where(f => f.PropertyName == fld.PropertyName).First();
                        Filters.Fields.Remove(fldToRemove);
                        Filters.Fields.Add(fld);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Zero means a top-level list, and ApplySystemFilters then adds no parent filter.
        /// </summary>
        public int ParentId { get; set; }

        public RecordTypeEnum ParentType { get; set; }

        /// <summary>
        /// Saved layouts are looked up by account, record type, layout type and parent type. The
        /// last viewed one wins, else the first. With none, SetListType builds defaults. Custom
        /// fields and property units load in both cases, while the menu and links load only when
        /// modelOnly is false.
        /// </summary>
        public void LoadListParameters(bool modelOnly)
        {

            SavedLayoutService slSvc = new SavedLayoutService(this.AppSession);
            List<SavedLayout> layouts = slSvc.List(AppSession.AOId, this.Type, this.LayoutType, this.ParentType);
            // A task summary always uses the built-in defaults, even when saved layouts exist.
            if (layouts.Count == 0 || (this.Type == RecordTypeEnum.Task && LayoutType == LayoutTypeEnum.Summary))
            { //sets the list type
                SetListType();
            }
            else
            {
                //always load the last viewed
                SavedLayout layout = layouts.Where(l => l.IsLastViewed == true).FirstOrDefault() ?? layouts.First();
                this.DeserializeLayout(layout);
                this.IsLoaded = true;
            }

            // These run after the layout is chosen, on both branches.
            GetCustomFieldSchema();
            BuildPropertyUnits();


            if (!modelOnly)
            {
                SetMenu();
                LoadLinks();
            }
        }

        /// <summary>
        /// Replaces Columns, Sorts and Pagings with the deserialised layout's, and Filters too
        /// unless replaceFilters is false. SearchBy and SavedLayoutId also change, so the model
        /// reflects that layout afterwards.
        /// </summary>
        private void DeserializeLayout(SavedLayout layout, int pageNum = 1, bool replaceFilters = true)
        {
            NCListJson nclj = JsonHelper.ToObject<NCListJson>(layout.LayoutJson);
            this.Columns = nclj.Columns;
            if (replaceFilters)
            {
                this.Filters = nclj.Filters;
            }
            this.Sorts = nclj.Sorts;
            this.Pagings = nclj.Pagings;

            // The saved page number is not kept. For example, ReloadListParameters passes the
            // current page 3, so the layout's page size is used but page 3 stays.
            this.Pagings.PageNumber = pageNum;
            this.SearchBy = nclj.SearchBy;
            this.SavedLayoutId = layout.Id;
        }

        /// <summary>
        /// Loads one layout by id. A result with Id 0 is treated as not found, and the built-in
        /// defaults are used instead.
        /// </summary>
        public void LoadSavedLayout(int id, bool modelOnly)
        {
            SavedLayoutService slSvc = new SavedLayoutService(this.AppSession);
            SavedLayout layout = slSvc.Load(id);
            if (layout.Id == 0)
            {
                SetListType();
            }
            else
            {
                this.IsLoaded = true;
                DeserializeLayout(layout);
            }

            GetCustomFieldSchema();
            BuildPropertyUnits();


            if (!modelOnly)
            {
                SetMenu();
                LoadLinks();
            }
        }

        /// <summary>
        /// Re-applies the last viewed layout but keeps the current filters and page number. Unlike
        /// LoadListParameters, it calls LoadLinks but never SetMenu.
        /// </summary>
        public void ReloadListParameters()
        {

            SavedLayoutService slSvc = new SavedLayoutService(this.AppSession);
            List<SavedLayout> layouts = slSvc.List(this.AppSession.AOId, this.Type, this.LayoutType, this.ParentType);
            if (layouts.Count != 0 && this.Type != RecordTypeEnum.TemplateList) // doing a special case: templates were not loading correctly when client created one with the same name as the system. ASD-609
            {
                //always load the last viewed
                SavedLayout layout = layouts.Where(l => l.IsLastViewed == true).FirstOrDefault() ?? layouts.First();
                this.DeserializeLayout(layout, pageNum: this.Pagings.PageNumber, replaceFilters: false);
            }
            // This is set even when no layout was applied, so LoadListData will not default
            // SearchBy after a reload.
            this.IsLoaded = true;

            GetCustomFieldSchema();
            BuildPropertyUnits();


            LoadLinks();
        }

        /// <summary>
        /// Starts at 10 rows per page. colNum numbers the DisplayOrder of columns added in this
        /// call. Most cases append to the current Columns and Sorts, but the large shared group
        /// replaces Columns, Sorts and Pagings with the layout editor's list layout.
        /// </summary>
        private void SetListType()
        {
            this.Pagings.RecordsPerPage = 10;
            int colNum = 1;

            switch (this.Type)
            {
                case RecordTypeEnum.FulfillmentSalesOrder: // the fulfilment batch's sales orders, their lines and fills (002's record types)
                    SetDefaultFulfillmentSalesOrder();
                    break;
                case RecordTypeEnum.FulfillmentSOLine:
                    SetDefaultFulfillmentSOLine();
                    break;
                case RecordTypeEnum.FulfillmentFillSOLine:
                    SetDefaultFulfillmentFillSOLine();
                    break;
                case RecordTypeEnum.FulfillmentOrderSalesOrderLineFillSalesOrderLine:
                    SetDefaultFulfillmentSOLineFillSOLine();
                    break;
                case RecordTypeEnum.DocFillLotOrSerialCustom: // the lots or serials filled on a document line (docfilllotorserialForQty)
                case RecordTypeEnum.DocFillLotOrSerialCustomSales:
                case RecordTypeEnum.DocFillLotOrSerialCustomSalesOrder:
                case RecordTypeEnum.StockMemoFillLotSerial:
                case RecordTypeEnum.PurchCreditLotOrSerialCustom:
                    SetDefaultDocFillLotOrSerial();
                    break;
                case RecordTypeEnum.User:
                    SetDefaultUserParameters();
                    break;
                // Customers, vendors and employees, and any type not listed, all get the FullName
                // defaults from SetAccountParameters.
                case RecordTypeEnum.Customer:
                    SetAccountParameters();
                    break;
                case RecordTypeEnum.Vendor:
                case RecordTypeEnum.Employee:
                    SetAccountParameters();
                    break;
                case RecordTypeEnum.CompanyAddress:
                case RecordTypeEnum.AccountAddress:
                    SetDefaultAddressParameters();
                    break;
                case RecordTypeEnum.Location:
                    SetDefaultLocationParameters();
                    break;
                case RecordTypeEnum.Item:
                    SetDefaultItemParameters();
                    break;
                case RecordTypeEnum.Role:
                    SetDefaultRoleParameters();
                    break;
                case RecordTypeEnum.ItemVendor:
                    SetDefaultItemVendorParameters();
                    break;
                case RecordTypeEnum.ItemCustomer:
                    SetDefaultItemCustomerParameters();
                    break;
                case RecordTypeEnum.ItemRelation:
                    SetDefaultItemRelationParameters();
                    break;
                case RecordTypeEnum.ImportJob:
                    SetDefaultImportJobParameters();
                    break;
                case RecordTypeEnum.Alerts:
                    SetDefaultAlertParameters();
                    break;
                case RecordTypeEnum.PurchaseOrderLineItem:
                    SetDefaultPurchaseOrderLineParameters();
                    break;
                case RecordTypeEnum.Attachment:
                    SetDefaultAttachmentParameters();
                    break;
                case RecordTypeEnum.ValueAdjustmentLineItem:
                    SetDefaultValueAdjustmentLineItem();
                    break;
                case RecordTypeEnum.Reminder:
                    ListModelHelper.SetDefaultReminderParameters(this);
                    break;
                case RecordTypeEnum.ItemImage:
                    SetDefaultItemImage();
                    break;
                case RecordTypeEnum.ShipDocLineItem:
                    SetDefaultShipDocLineItem();
                    break;
                case RecordTypeEnum.ReceiverLineItem:
                    SetDefaultReceiverLineItem();
                    break;
                case RecordTypeEnum.AdjustmentLineItem:
                    SetDefaultAdjustmentLineItem();
                    break;
                case RecordTypeEnum.OrderToFillPointSetting:
                    SetDefaultOrderToFill();
                    break;
                case RecordTypeEnum.UOMConv:
                    SetDefaultUOMAlternate();
                    break;
                case RecordTypeEnum.ActivityAttachment:
                    SetDefaultActivityAttachemnt();
                    break;
                case RecordTypeEnum.BinMoveLine:
                    SetDefaultBinMoveParameters();
                    break;
                case RecordTypeEnum.ReorderPointByLocation:
                    SetDefaultReorderPointByLocation();
                    break;
                case RecordTypeEnum.FulfillmentOrderBatchShipment:
                    SetDefaultFulfillmentBatchShip();
                    break;

                case RecordTypeEnum.BrokerCommissionType:
                case RecordTypeEnum.Broker:
                case RecordTypeEnum.BusinessRuleDefinition:
                case RecordTypeEnum.Category:
                case RecordTypeEnum.Carrier:
                case RecordTypeEnum.CreditCard:
                case RecordTypeEnum.CustomerClass:
                case RecordTypeEnum.CategoryGroup:
                case RecordTypeEnum.GLCode:
                case RecordTypeEnum.InvMemoType:
                case RecordTypeEnum.BankAccount:
                case RecordTypeEnum.Currency:
                case RecordTypeEnum.Finish:
                case RecordTypeEnum.IntellisenseSetting:
                case RecordTypeEnum.ItemImageType:
                case RecordTypeEnum.ItemGroup:
                case RecordTypeEnum.Interface:
                case RecordTypeEnum.Job:
                case RecordTypeEnum.JournalCode:
                case RecordTypeEnum.LaborClass:
                case RecordTypeEnum.LeadTimeLookup:
                case RecordTypeEnum.Message:
                case RecordTypeEnum.OrderSource:
                case RecordTypeEnum.ImportSourceExportSchema:
                case RecordTypeEnum.ImportSourceSchema:
                case RecordTypeEnum.ImportSource:
                case RecordTypeEnum.ImportControl:
                case RecordTypeEnum.ExportSchemaCrossRef:
                case RecordTypeEnum.Pricelevel:
                case RecordTypeEnum.ProductLine:
                case RecordTypeEnum.QuickEntryCharge:
                case RecordTypeEnum.Remote_shopping_cart_SAM:
                case RecordTypeEnum.ReportDefinition:
                case RecordTypeEnum.SalesRep:
                case RecordTypeEnum.ShipCode:
                case RecordTypeEnum.ShortageResolution:
                case RecordTypeEnum.PrintSet:
                case RecordTypeEnum.PrintOptions:
                case RecordTypeEnum.TackOn:
                case RecordTypeEnum.TaxAgency:
                case RecordTypeEnum.TaxCode:
                case RecordTypeEnum.TrackingLabelCode:
                case RecordTypeEnum.ValListType:
                case RecordTypeEnum.UOM:
                case RecordTypeEnum.Vendor1099Code:
                case RecordTypeEnum.Vendorprst:
                case RecordTypeEnum.BinCode:
                case RecordTypeEnum.JobType:
                case RecordTypeEnum.PaymentMethod:
                case RecordTypeEnum.POType:
                case RecordTypeEnum.SOType:
                case RecordTypeEnum.ShipVia:
                case RecordTypeEnum.Terms:
                case RecordTypeEnum.BinLocation:
                case RecordTypeEnum.TemplateList:
                case RecordTypeEnum.Task:
                case RecordTypeEnum.ItemInventory:
                case RecordTypeEnum.SalesOrder:
                case RecordTypeEnum.PurchaseOrder:
                case RecordTypeEnum.Quote:
                case RecordTypeEnum.Invoice:
                case RecordTypeEnum.Payment:
                case RecordTypeEnum.CreditMemo:
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.ShipDoc:
                case RecordTypeEnum.Adjustment:
                case RecordTypeEnum.ValueAdjustment:
                case RecordTypeEnum.BinMove:
                case RecordTypeEnum.Activity:
                case RecordTypeEnum.Contact:
                case RecordTypeEnum.Lead:
                case RecordTypeEnum.Opportunity:
                case RecordTypeEnum.Project:
                case RecordTypeEnum.Kit:
                case RecordTypeEnum.Log:
                case RecordTypeEnum.Workflow:
                  // Filters are left as they are; only columns, sorts and paging come from the
                  // layout editor, including its page size in place of the 10 set above.
                  var objGrid = new LayoutEditorModel();
                  var layout = objGrid.GetListLayout(this.Type, LayoutType, ParentType, LayoutSubType, ParentId);
                  this.Columns = layout.Columns;
                  this.Sorts = layout.Sorts;
                  this.Pagings =  layout.Pagings;
                  break;
                case RecordTypeEnum.PriceLevelItem:
                case RecordTypeEnum.PriceLevelDetailItemPrice:
                    {
                        this.Pagings.RecordsPerPage = 10;
                        // colNum++ gives these columns DisplayOrder 1 to 5 in order, with only
                        // NewPrice editable, and the rows are sorted by Id.
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "ItemRef.Name" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "Description" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "StdPrice" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "StdCost" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "NewPrice", IsEditable = true });
                        this.Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
                        break;
                    }
                case RecordTypeEnum.PriceLevelItemGroupItemEdit:
                case RecordTypeEnum.PriceLevelDetailItemPercent:
                    {
                        this.Pagings.RecordsPerPage = 10;
                        // The same as the price-level item case, but with Rate inserted at 5,
                        // pushing NewPrice to 6; both are editable.
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "ItemRef.Name" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "Description" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "StdPrice" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "StdCost" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "Rate", IsEditable = true });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "NewPrice", IsEditable = true });
                        this.Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
                        break;
                    }
                case RecordTypeEnum.PriceLevelItemGroupItem:
                case RecordTypeEnum.PriceLevelDetailPriceLevel:
                    {
                        // Only a sort is added here, so the columns are whatever Columns already
                        // held.
                        this.Sorts.Fields.Add(new SortField { PropertyName = "DisplayOrder", Direction = SortDirEnum.Asc });
                        break;
                    }
                case RecordTypeEnum.PriceLevelItemEdit:
                case RecordTypeEnum.PriceLevelDetailVolume:
                    {
                        this.Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
                        break;
                    }
                case RecordTypeEnum.PriceLevelItemGroup:
                case RecordTypeEnum.PriceLevelDetailItemGroup:
                    {
                        this.Pagings.RecordsPerPage = 10;
                        // An item-group level shows the group name at 1 and an editable Rate at 2.
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "ItemGroupRef.Name" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "Rate", IsEditable = true });
                        this.Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
                        break;
                    }
                case RecordTypeEnum.PriceLevelItemGroupItemGroup:
                    {
                        this.Pagings.RecordsPerPage = 10;
                        // Columns 1 to 5, none editable, with the rows sorted by Id.
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "ItemRef.Name" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "Description" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "Cost" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "Price" });
                        this.Columns.Add(new ListColumn { DisplayOrder = colNum++, PropertyName = "UomRef.Name" });
                        this.Sorts.Fields.Add(new SortField { PropertyName = "Id", Direction = SortDirEnum.Asc });
                        break;
                    }
              
                case RecordTypeEnum.RunPriceChangeNotificationQueue:
                    {
                        SetDefaultOrderSourceParameters();
                        break;
                    }
                case RecordTypeEnum.PriceChangeRequest:
                    {
                        SetDefaultEcomIntgrJobParameters();
                        break;
                    }
                case RecordTypeEnum.SyncJob:
                    {
                        SetDefaultSyncJobParameters();
                        break;
                    }
                case RecordTypeEnum.SyncJobQueue:
                    {
                        SetDefaultSyncQueueParameters();
                        break;
                    }
                default:
                    // Price history listed under PricelevelItemsWithoutGroup gets its own
                    // price-level layout. Every other unlisted type falls back to the account
                    // defaults.
                    if (this.ParentType == RecordTypeEnum.PricelevelItemsWithoutGroup && this.Type == RecordTypeEnum.ItemPriceHistory)
                    {
                        SetPriceLevelItemList();
                        break;
                    }
                    else
                    {
                        SetAccountParameters();
                        break;
                    }
            }
        }

        public int SavedLayoutId { get; set; }

        /// <summary>
        /// Appends a FullName column at position 1, an ascending FullName sort and an IsActive
        /// filter with value "1". Each call appends again, so calling it twice duplicates all
        /// three.
        /// </summary>
        private void SetAccountParameters()
        {
            this.Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "FullName" });
            this.Sorts.Fields.Add(new SortField { PropertyName = "FullName", Direction = SortDirEnum.Asc });
            this.Filters.Fields.Add(new FilterField { PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncSelect, FilterValueArray = "1" });
        }

        /// <summary>
        /// Profile lists show 100 rows per page and use only these built-in defaults, without
        /// looking at saved layouts. Accounts, customers, vendors and employees sort by FullName,
        /// bin locations use their own defaults, and the rest use the Name defaults.
        /// </summary>
        public void LoadProfileListParameters()
        {
            this.Pagings.RecordsPerPage = 100;

            switch (this.Type)
            {
                case RecordTypeEnum.Account:
                    SetAccountParameters();
                    break;
                case RecordTypeEnum.Customer:
                    SetAccountParameters();
                    break;
                case RecordTypeEnum.Vendor:
                case RecordTypeEnum.Employee:
                    SetAccountParameters();
                    break;
                case RecordTypeEnum.BinLocation:
                    SetDefaultBinParameters();
                    break;
                default:
                    SetDefaultParameters();
                    break;
            }
        }

        /// <summary>
        /// Shows the location name plus editable reorder point, reorder amount and maximum
        /// quantity, sorted by location name, 10 rows per page.
        /// </summary>
        private void SetDefaultReorderPointByLocation()
        {
            this.Pagings.RecordsPerPage = 10;
            this.Columns.Add(new ListColumn { DisplayOrder = 1, PropertyName = "LocationRef.Name" });
            this.Columns.Add(new ListColumn { DisplayOrder = 2, PropertyName = "ReorderPoint", IsEditable = true });
            this.Columns.Add(new ListColumn { DisplayOrder = 3, PropertyName = "ReorderAmount", IsEditable = true });
            this.Columns.Add(new ListColumn { DisplayOrder = 4, PropertyName = "MaxQty", IsEditable = true });
            this.Sorts.Fields.Add(new SortField { PropertyName = "LocationRef.Name", Direction = SortDirEnum.Asc });
        }
    }

}
