/*
 * Edits one component line of a work order whose document is kept in session state. DocNo and
 * TranType from the constructor locate that document for both loading and saving. LoadAll finds
 * the component by id, fills lookup lists and property units, and then builds display containers
 * that reflect whether quantity may be edited. SaveData finds the line by LineId, applies custom
 * fields and posted form values, and saves it through the work order before storing the document
 * back in session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX
{
    public class WorkOrderComponentEditModel : GenericEditorModel<WorkOrderComponent>, IEditModelExtention, IInlineModelExtention
    {
        /// <summary>
        /// The base always receives the WorkOrderComponent record type, so tranType is used only to
        /// find the parent document in session.
        /// </summary>
        public WorkOrderComponentEditModel(RecordTypeEnum tranType, int docNo, int lineId, bool isForJson = false) : base(RecordTypeEnum.WorkOrderComponent, isForJson)
        {
            TranType = tranType;
            DocNo = docNo;
            LineId = lineId;
            BypassMenuCheck = true;  // since the user has WO edit authority, they have the ability to edit "sub-children" like SOComponent, PO Component etc.
            MenuId = (int)MenuIdEnum.WorkOrderComponent;
        }

        public RecordTypeEnum TranType { get; set; }

        public int DocNo { get; set; }

        public int ParentId { get; set; }

        public int LineId { get; set; }

        public int StepId { get; set; }

        public bool DisableQuantity { get; set; }

        public List<DisplayContainer> DisplayContainers { get; set; }

        public string LineType {
            get { return "WorkOrderComponent"; }
        }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            LayoutEditorModel editModel = new LayoutEditorModel();
            // DisableQuantity is passed to the layout, so LoadData must run first for the quantity
            // field to be locked correctly.
            DisplayContainers = editModel.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data, false, false, DisableQuantity);
        }

        
        /// <summary>
        /// The one active-only filter is reused for locations, units of measure and classes, and
        /// each list uses the record Id as its value.
        /// </summary>
        public override void LoadLookupLists()
        {
            //Location
            var filter = new List<FilterField>() { new FilterField() { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo } };
            dynamic service = new LocationService(AppSession);
            var locations = (List<Location>)service.List(filter);
            var items = locations.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });
            LookupLists.Add("LocationRef", items);

            //Uom
            service = new UomService(AppSession);
            var uoms = (List<Uom>)service.List(filter);
            items = uoms.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Abbreviation });
            LookupLists.Add("UomRef", items);

            //Class
            service = new ClassService(AppSession);
            var classes = (List<Class>)service.List(filter);

            items = classes.Select(a => new SelectListItem() { Value = a.Id.ToString(), Text = a.Name });
            LookupLists.Add("ClassRef", items);

        }

        /// <summary>
        /// The order matters because LoadData sets Data and DisableQuantity, which the display
        /// containers read.
        /// </summary>
        public void LoadAll(int id)
        {
            LoadData(id);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Details);
            LoadDisplayContainers();
        }

        public override void LoadData(int id)
        {
            var wo = SessionHelper.GetDocFromSessionState(DocNo, TranType);
            // Components from every step are flattened and the first one with a matching id is
            // taken; if none matches, Data stays null, the later blocks are skipped and StepId
            // becomes 0.
            Data = ((WorkOrderBase)wo).Steps.SelectMany(i => i.Components).FirstOrDefault(i => i.Id == id);

            if (Data != null)
            {
                Data.DocNo = DocNo;
                Data.TranType = TranType;
            }

            // For quantity-tracked items without lot or serial tracking, quantity is locked once
            // any fill bin exists for this document and line.
            if (Data != null && ConversionsHelper.IsTrackQuantityType(Data.ItemType))
            {
                if (!Data.TrackLotOrSerial)
                {
                    FillBinService binService = new FillBinService(AppSession);
                    DisableQuantity = binService.GetListCount(wo, Data) > 0;
                }
                else
                    DisableQuantity = true; // Disable quantity. Quantity will be set when in the Lot/Serial screen

            }

            ParentId = DocNo; // For LineItem
            StepId = Data != null ? Data.WOPID : 0; // For LineItem


        }

        public override int SaveData(FormCollection formCollection)
        {
            var wo = (WorkOrderBase)SessionHelper.GetDocFromSessionState(DocNo,TranType);
            wo.AppSession = AppSession;
            // The line is found by the constructor's LineId rather than by an id argument, and
            // First throws InvalidOperationException when no component matches.
            var lines = wo.Steps.SelectMany(x => x.Components.Where(y => y.Id == LineId)).ToList();
            Data = lines.First();
            var customFieldService = new CustomFieldDataService(AppSession);

            //apply customfield's from the services collection - for this lineitem type
            GetCustomFieldSchema();
            Data.CustomFields = customFieldService.SetupCustomFields("tblWOComponent", CustomFieldDefinitions, false);

            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, null);
            if (Data.UomRef == null)
            {
                Data.UomRef = new EntityRef() { Id = SystemConsts.DefaultUom };
            }

            // Quantity is read straight from the form and passed separately; a missing value
            // converts to 0, and non-numeric text throws FormatException.
            var qty = Convert.ToDecimal(formCollection["Quantity"]);
            // The saved component replaces Data, so the returned Id comes from what the work order
            // stored.
            Data = wo.SaveWorkOrderComponent(Data, null, qty, null);

            // Storing the document back in session lets later loads of this document see the saved
            // line.
            SessionHelper.SaveDocInSessionState(wo);

            return Data.Id;

        }

        /// <summary>
        /// Fills Data.Bins with the fill bins that match this document's number, transaction type
        /// and item, and attaches lots to each bin when the item is lot or serial tracked.
        /// </summary>
        private void GetLineItemBins(WorkOrder wo)
        {
            FillBinService fillBinService = new FillBinService(AppSession);

            var filter = new List<FilterField>();
            filter.Add(new FilterField() { PropertyName = "DocNo", FilterValueArray = wo.DocNo.ToString() });
            filter.Add(new FilterField() { PropertyName = "TranType", FilterValueArray = ((int)wo.TranType).ToString() });
            filter.Add(new FilterField() { PropertyName = "ItemRef.Id", FilterValueArray = Data.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo });

            Data.Bins = fillBinService.List(filter, null, "");
            foreach (var bin in Data.Bins)
            {
                // Each quantity is first converted to display units with the line's conversion
                // rate and then multiplied by the fill-bin factor.
                bin.Quantity = ConversionsHelper.GetDisplayQty(Data.UomConversionRate, bin.Quantity);
                bin.Quantity = bin.Quantity * ConversionsHelper.GetFillBinFactor(RecordTypeEnum.SalesActivity, true);
            }

            if (Data.TrackLotOrSerial)
            {
                DocFillLotOrSerialService lotService = new DocFillLotOrSerialService(AppSession);
                var lots = lotService.List(filter, null, ""); // We should just have entries that match the Doc and DocTran of our item (in case more than one select item in the grid).
                foreach (var bin in Data.Bins) // Get a list of lots that match the given bin for this record
                {
                    bin.LotOrSerials = new List<FillLotOrSerial>();
                    // Lots are matched to bins by BinRef.Id, and every bin gets a new list even
                    // when no lot matches it.
                    bin.LotOrSerials.AddRange(lots.Where(i => i.BinRef.Id == bin.BinRef.Id).ToList());
                }
            }
        }

        public bool IsInlineEdit { get; set; }
    }
}
