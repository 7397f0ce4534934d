/*
 * Edits one line item of an adjustment document that is kept in session state rather than reloaded
 * from storage on each request. LoadAll finds the line in the session copy, fetches its fill bins
 * (and their lot or serial rows when the item tracks them) through services, decides whether the
 * quantity field is locked, and then builds the layout containers from that data. SaveData reads
 * the same session document again, parses the posted form into the line, hands the posted quantity
 * to the adjustment's own line save, and writes the document back to session. Both paths find the
 * session document by ParentId and TransactionType, which the constructor sets.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace ELVODEX
{
    public class AdjustmentLineItemEditModel : GenericEditorModel<AdjustmentLineItem>, IEditModelExtention, IInlineModelExtention
    {
        /// <summary>
        /// The document number becomes ParentId and, together with transactiontype, locates the
        /// session document. adjustmentlineid is the line SaveData looks up, while LoadData uses
        /// whatever id it is given.
        /// </summary>
        public AdjustmentLineItemEditModel(RecordTypeEnum transactiontype, int documentnumber, int adjustmentlineid, bool isForjason = false)
            : base(RecordTypeEnum.AdjustmentLineItem, isForjason)
        {
            TransactionType = transactiontype;
            ParentId = documentnumber;
            this.AdjustmentLineId = adjustmentlineid;
            BypassMenuCheck = true;
            MenuId = MenuConst.ADJUSTMENTITEMLINE;
        }

        public int AdjustmentLineId
        {
            get;
            set;
        }

        public int ParentId { get; set; }

        public RecordTypeEnum TransactionType
        {
            get;
            set;
        }

        public List<DisplayContainer> DisplayContainers
        {
            get;
            set;
        }


       /// <summary>
       /// Set by LoadData and passed into GetDisplayContainer, so LoadData has to run before
       /// LoadDisplayContainers for it to take effect.
       /// </summary>
       public bool DisableQuantity
        {
            get;
            set;
        }

        #region Methods
        /// <summary>
        /// Relies on Data and PropertyUnits already being loaded. The containers come from the
        /// layout model, and the LayoutEditor then adds the fill-bin structure for Data into those
        /// same containers.
        /// </summary>
        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();

            var mytypes = new LayoutEditorModel();
            DisplayContainers = mytypes.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data, false, false, DisableQuantity);
            LayoutEditor layouteditor = new LayoutEditor(DisplayContainers);
            layouteditor.AddFillBinStructure(Data, 0, false);
        }

        #endregion

        public int FillBinsLotsCounter
        {
            get;
            set;
        }


        #region Overrides
        public override void LoadData(int id)
        {
            var adjustment = SessionHelper.GetDocFromSessionState(this.ParentId, this.TransactionType);
            // If no line has this id, Data is null, so bins are not fetched and DisableQuantity
            // stays false. The session document is still saved back.
            Data = (AdjustmentLineItem)((Adjustment)adjustment).LineItems.FirstOrDefault(i => i.Id == id);

            if (Data != null)
                GetLineItemBins((Adjustment)adjustment);

            // Quantity is locked only for quantity-tracked items, and then either because lots or
            // serials are tracked or because the line is spread over more than one bin. For
            // example, 2 bins gives true and 1 bin gives false. The count uses the bins just
            // fetched by GetLineItemBins.
            if (Data != null && ConversionsHelper.IsTrackQuantityType(Data.ItemType))
            {
                if (!Data.TrackLotOrSerial)
                {
                    DisableQuantity = Data.Bins.Count() > 1;
                }
                else
                {
                    DisableQuantity = true;
                }
            }
            
            SessionHelper.SaveDocInSessionState(adjustment);
        }

        public override void LoadLookupLists()
        {
            var adjustmentfilter = new List<FilterField>();
            // Excludes units whose IsActive value is "0", so only active units of measure reach
            // the UomRef dropdown.
            adjustmentfilter.Add(new FilterField { FieldType = DataTypeEnum.ncYesNo, PropertyName = "IsActive", FilterValueArray = "0", Operator = FilterOpEnum.ncNotEqualTo });

            IEnumerable<SelectListItem> _uoms = (new UomService(AppSession)).List(adjustmentfilter).Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Abbreviation });
            LookupLists.Add("UomRef", _uoms);
        }

        /// <summary>
        /// Order matters: LoadData sets Data and DisableQuantity, property units follow, and only
        /// then can the containers be built. For parent 42, the title ends with the transaction
        /// type's display name followed by " 42".
        /// </summary>
        public void LoadAll(int adjustmentlineitemid)
        {
            this.LoadData(adjustmentlineitemid);
            this.LoadPropertyUnits(LayoutTypeEnum.Details);
            LoadDisplayContainers();
            this.PageTitle = string.Format(Resources.MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type),EnumHelper<RecordTypeEnum>.GetDisplayValue(this.TransactionType)+ " " + this.ParentId.ToString());
        }

        public override int SaveData(FormCollection formCollection)
        {
            var editedDoc = SessionHelper.GetDocFromSessionState(ParentId, TransactionType);

            var adjustment = (Adjustment)editedDoc;
            adjustment.AppSession = AppSession;
            // Uses the AdjustmentLineId given to the constructor, not an argument. If no line
            // matches, Data is null and the dereferences below throw.
            Data = (AdjustmentLineItem)adjustment.LineItems.FirstOrDefault(a => a.Id == AdjustmentLineId);


            //Process Custom Data
            GetCustomFieldSchema();

            // IsLoaded is raised only for the duration of form parsing and cleared right after it.
            Data.IsLoaded = true;
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, null);
            Data.IsLoaded = false;

            Data.DocNo = adjustment.DocNo;
            // Convert.ToDecimal returns 0 for a missing (null) Quantity field and throws
            // FormatException for text that is not a number. Parsing follows the current culture.
            decimal quantity = Convert.ToDecimal(formCollection["Quantity"]);
            adjustment.SaveAdjustmentLineItem(Data, quantity);

            
            SessionHelper.SaveDocInSessionState(adjustment);

            // Returns the adjustment's document number, copied onto the line above, not the line
            // id.
            return Data.DocNo;
        }

        /// <summary>
        /// Bins are matched by document number, transaction type and item, not by line id. Lot or
        /// serial rows come from the same filters and are grouped onto each bin by BinRef.Id. Every
        /// bin gets a new list, so repeated loads do not pile up entries.
        /// </summary>
        private void GetLineItemBins(Adjustment adjustment)
        {
            var _service = new FillBinService(AppSession);
            var filters = new List<FilterField>();

            filters.Add(new FilterField { PropertyName = "DocNo", FilterValueArray = adjustment.DocNo.ToString(), IsHidden = true });
            filters.Add(new FilterField { PropertyName = "TranType", FilterValueArray = ((int)adjustment.TranType).ToString(), IsHidden = true });
            filters.Add(new FilterField { PropertyName = "ItemRef.Id", FilterValueArray = Data.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo, IsHidden = true });

            Data.Bins = _service.List(filters);
            if (Data.TrackLotOrSerial)
            {
                var docLotOrSerials = (new DocFillLotOrSerialService(AppSession)).List(filters);
                foreach (var bin in Data.Bins)
                {
                    bin.LotOrSerials = new List<FillLotOrSerial>();
                    bin.LotOrSerials.AddRange(docLotOrSerials.Where(i => i.BinRef.Id == bin.BinRef.Id).ToList());
                }

            }
        }
        #endregion
        public bool IsInlineEdit
        {
            get;
            set;
        }
    }
}
