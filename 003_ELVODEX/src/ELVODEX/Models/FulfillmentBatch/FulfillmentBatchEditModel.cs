/*
 * Builds the editor model for a fulfillment batch record. It lays out the form fields, loads the
 * record and its dropdown lists, and saves the posted form. LoadAll sets up the layout first, then
 * the display containers, then the record, then the lookup lists. SaveData converts the posted
 * JSON id arrays into comma-joined filter strings and removes those keys before generic form
 * parsing. It then refuses a batch that selects no sales orders, saves it, and starts RunAndSave
 * on a background task that uses a copy of the session.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class FulfillmentBatchEditModel : GenericEditorModel<FulfillmentBatch>, IEditModelExtention
    {
		public FulfillmentBatchEditModel() : base(RecordTypeEnum.FulfillmentBatch)
		{
			this.MenuId = MenuConst.FULFILLMENTBATCH_EDIT;
		}
		
		public List<DisplayContainer> DisplayContainers { get; set; }

		/// <summary>
		/// Builds one container laid out as a two-column grid: location and promise date go in
		/// column 1, and the ship-complete flag and order setting go in column 2, each in rows 1
		/// and 2.
		/// </summary>
		public void LoadDisplayContainers()
		{

			PropertiesContainer pc = new PropertiesContainer();
			this.DisplayContainers = new List<DisplayContainer>();

			pc = new PropertiesContainer {DisplayUnits = new List<DisplayUnit>() };
					pc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "LocationRef"});
			pc.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 2, PropertyName = "PromiseDate"});
			pc.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 1, PropertyName = "ShowOrdersThatMustShipComplete"});
			pc.DisplayUnits.Add(new DisplayProperty { Column = 2, Row = 2, PropertyName = "OrderSOsBy"});
			this.DisplayContainers.Add(pc);
		}

        public void LoadAll(int id)

        {
			this.LoadPropertyUnits(LayoutTypeEnum.Tab);
			this.LoadDisplayContainers();
			this.LoadData(id);
			this.LoadLookupLists();

        }

		/// <summary>
		/// An id of 0 leaves Data as a blank new FulfillmentBatch; any other id loads the stored
		/// record through the service for this record type.
		/// </summary>
		public override void LoadData(int id)
		{
			this.Data = new FulfillmentBatch();
			
			if (id != 0)
				this.Data = DataServiceHelper.GetService(this.Type, this.AppSession).Load(id);
		}
        public override void LoadLookupLists()
        {
            //Build generic filter
            List<FilterField> filters = new List<FilterField>();
            // A single IsActive = "1" filter is shared by every service list below, so each
            // dropdown offers only active records.
            filters.Add(new FilterField{ FieldType = DataTypeEnum.ncYesNo,
                FilterValueArray = "1",
                PropertyName = "IsActive"
            
            
            });
            
    var ShipMethodList = new ShipMethodService(this.AppSession).List(filters);
            this.LookupLists.Add("ShipMethodRef", ShipMethodList.Select(s => new SelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name
            }));
    var LocationList = new LocationService(this.AppSession).List(filters);
            var LocationDDL =  LocationList.Select(s => new SelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name
            }).ToList();
            // Only the location list gets an empty first entry, so the user can leave the location
            // unset.
            LocationDDL.Insert(0, new SelectListItem { Text = "", Value = "" });
            this.LookupLists.Add("LocationRef", LocationDDL);
            
            // The order options come from the values of the enum, not from a service.
            var OrderSOsByList = EnumHelper<BatchShipOrderByEnum>.GetSelectList(null);
            LookupLists.Add("OrderSOsBy", OrderSOsByList);
  
    // The customer, item, item group, vendor and class lists are sorted by name; the ship method
    // and location lists keep the order the service returns.
    var CustomerList = new CustomerService(this.AppSession).List(filters);
            this.LookupLists.Add("SpecificCustomer", CustomerList.Select(s => new SelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name
            }).OrderBy(o => o.Text));
    var ItemList = new ItemService(this.AppSession).List(filters);
            this.LookupLists.Add("SpecificItems", ItemList.Select(s => new SelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name
            }).OrderBy(o => o.Text));
    var ItemGroupList = new ItemGroupService(this.AppSession).List(filters);
            this.LookupLists.Add("SpecificItemsGroup", ItemGroupList.Select(s => new SelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name
            }).OrderBy(o => o.Text));
    var VendorList = new VendorService(this.AppSession).List(filters);
            this.LookupLists.Add("SpecificVendor", VendorList.Select(s => new SelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name
            }).OrderBy(o => o.Text));
    var ClassList = new ClassService(this.AppSession).List(filters);
            this.LookupLists.Add("SpecificClass", ClassList.Select(s => new SelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name
            }).OrderBy(o => o.Text));

        }

	public int ParentId { get; set; }

	public override int SaveData(FormCollection formCollection)
	{
		// Data is rebuilt from the posted form rather than loaded, so the saved object holds only
		// what this method and the parser set.
		this.Data = new FulfillmentBatch();

		this.Data.CustomerFilterJson = formCollection["CustomersFilters"];
		this.Data.ItemFiltersJson = formCollection["ItemsFilters"];
		this.Data.ItemGroupFiltersJson = formCollection["ItemGroupFilters"];
		this.Data.VendorFiltersJson = formCollection["VendorFilters"];
		this.Data.ClassFiltersJson = formCollection["ClassFilters"];
		// For example, ItemsFilters "[3,7,12]" becomes ItemFilter "3,7,12"; a missing or empty
		// value gives "".
		this.Data.ItemFilter = !String.IsNullOrEmpty(this.Data.ItemFiltersJson) ? String.Join(",", JsonHelper.ToObjectAuto<List<int>>(this.Data.ItemFiltersJson)) : "";
		this.Data.CustomerFilter = !String.IsNullOrEmpty(this.Data.CustomerFilterJson) ? String.Join(",", JsonHelper.ToObjectAuto<List<int>>(this.Data.CustomerFilterJson)) : "";
		this.Data.ClassFilter = !String.IsNullOrEmpty(this.Data.ClassFiltersJson) ? String.Join(",", JsonHelper.ToObjectAuto<List<int>>(this.Data.ClassFiltersJson)) : "";
		this.Data.VendorFilter = !String.IsNullOrEmpty(this.Data.VendorFiltersJson) ? String.Join(",", JsonHelper.ToObjectAuto<List<int>>(this.Data.VendorFiltersJson)) : "";
		this.Data.ItemGroupFilter = !String.IsNullOrEmpty(this.Data.ItemGroupFiltersJson) ? String.Join(",", JsonHelper.ToObjectAuto<List<int>>(this.Data.ItemGroupFiltersJson)) : "";
		// These JSON keys are removed before parsing, so only the remaining form fields are passed
		// to ParseFormsCollection.
		formCollection.Remove("CustomersFilters");
		formCollection.Remove("ItemsFilters");
		formCollection.Remove("ItemGroupFilters");
		formCollection.Remove("VendorFilters");
		formCollection.Remove("ClassFilters");
		FormParsingHelper.ParseFormsCollection(this.Data, formCollection);
		FulfillmentBatchService service = new FulfillmentBatchService(this.AppSession);
		this.Data.FinishedDateTime = null;
		// If the chosen filters match no sales orders, a UIException is thrown and nothing is
		// saved.
		if (service.GetSalesOrders(this.Data).Count == 0)
		{
			throw new UIException(FenneNix.Resources.ValidationErrors.FulfillmentBatchNoSalesOrders);
		}
		this.Data = service.Save(Data);

		// RunAndSave starts only when Save returned a record with a nonzero Id.
		if (this.Data.Id != 0)
		{
			// The task gets its own copy of the session, and it is not awaited. SaveData returns
			// the Id at once while RunAndSave keeps running, possibly after the request has ended.
			var sessionClone = ReflectionHelper.CopyCommonProperties(this.AppSession, new SessionInfo());
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				var fbService = new FulfillmentBatchService(sessionClone);
				fbService.RunAndSave(this.Data);
			});
		}
		return this.Data.Id;
	}
}
}
