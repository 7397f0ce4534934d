/*
 * Edits one line item of a transfer document kept in session state. LoadAll runs LoadData,
 * LoadPropertyUnits and LoadDisplayContainers in that order and then sets the page title. SaveData
 * reloads the parent transfer, copies the posted form values onto the line, and saves the line
 * through the parent with the posted quantity. Both the load and save paths find the parent by
 * ParentId and TranType and write it back to session once they are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using Resources;

namespace ELVODEX
{
    public class TransferLineItemEditModel : GenericEditorModel<TransferLineItem>, IEditModelExtention, IInlineModelExtention
    {
        #region Constructor
        public TransferLineItemEditModel(RecordTypeEnum tranType, int docNo, int lineId, bool isForJson = false)
            : base(RecordTypeEnum.TransferLineItem, isForJson)
        {
            TranType = tranType;
            ParentId = docNo;
            LineId = lineId;
            MenuId = MenuConst.TRANSFERITEMLINE;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This property is the Id of the line item of the parent
        /// </summary>
        public int LineId { get; set; }


        /// <summary>
        /// THIS IS THE PARENT ID
        /// </summary>
        public int ParentId { get; set; }

        public RecordTypeEnum TranType { get; set; }

        public List<DisplayContainer> DisplayContainers { get; set; }

        /// <summary>
        /// Set by LoadData and passed to GetDisplayContainer, so LoadData must run before
        /// LoadDisplayContainers for the quantity field to be locked.
        /// </summary>
        public bool DisableQuantity { get; set; }
        #endregion

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();

            LayoutEditorModel lem = new LayoutEditorModel();
            
            // Replaces the empty list assigned above with the DocItems layout built from the
            // loaded line and its property units.
            DisplayContainers = lem.GetDisplayContainer(Type, LayoutTypeEnum.DocItems, PropertyUnits, Data, false, false, DisableQuantity);

            // Here we call the appropriate method to get the inline display containers of
            // the type we want to edit

            LayoutEditor le = new LayoutEditor(DisplayContainers);
            le.AddFillBinStructure(Data, 0, false);
        }

        /// <summary>
        /// Here we add the LoadData override which will retrieve the tran line item from the
        /// parent document held in session state given the Id
        /// </summary>
        /// <param name="id"></param>
        public override void LoadData(int id)
        {
            // Load transfer
            dynamic parentTransfer = SessionHelper.GetDocFromSessionState(ParentId, TranType);
            // Looks the line up by the id argument, whereas SaveData uses LineId; callers should
            // pass the same value.
            Data = (TransferLineItem)(((Transfer)parentTransfer).LineItems).FirstOrDefault(i => i.Id == id);

            // Only quantity-tracked item types can lock quantity. A line tracking lots or serials
            // is always locked. Otherwise it is locked when it spans more than one bin or lot: a
            // count of 2 locks it, a count of 1 leaves it editable.
            if (ConversionsHelper.IsTrackQuantityType(Data.ItemType))
            {
                if (!Data.TrackLotOrSerial)
                DisableQuantity = (Data.GetLineItemBinsOrLotsCount(parentTransfer, AppSession) > 1);
                else
                { DisableQuantity = true; }


            }
            // Writes the parent transfer back into session state after the line has been read from
            // it.
            SessionHelper.SaveDocInSessionState(parentTransfer);
        }

        /// <summary>
        /// Lists fill bins for this transfer's DocNo, the Transfer record type and this line's
        /// item. Rows with Ref1 of -1 become Bins and rows with Ref1 of 1 become ToBins, each
        /// ordered by Id.
        /// </summary>
        void GetLineItemBinsAndLots(Transfer tr)
        {
            FillBinService binService = new FillBinService(AppSession);
            var filters = new List<FilterField>();
            filters.Add(new FilterField() { PropertyName = "DocNo", FilterValueArray = tr.DocNo.ToString() });
            filters.Add(new FilterField() { PropertyName = "TranType", FilterValueArray = ((int)RecordTypeEnum.Transfer).ToString() });            
            filters.Add(new FilterField() { PropertyName = "ItemRef.Id", FilterValueArray = Data.ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo });
            var fillBins = binService.List(filters);
            Data.Bins = fillBins.Where(i => i.Ref1 == -1).OrderBy(i => i.Id).ToList();
            Data.ToBins = fillBins.Where(i => i.Ref1 == 1).OrderBy(i => i.Id).ToList();

            if (Data.TrackLotOrSerial)
            {
                DocFillLotOrSerialService dfLotService = new DocFillLotOrSerialService(AppSession);
                var lotOrSerials = dfLotService.List(filters);

                // Lot or serial records are fetched with the same filters and attached to every
                // listed fill bin whose BinRef.Id matches.
                foreach (var bin in fillBins)
                {
                    bin.LotOrSerials = new List<FillLotOrSerial>();
                    bin.LotOrSerials.AddRange(lotOrSerials.Where(i => i.BinRef.Id == bin.BinRef.Id).ToList());
                }
            }
        }


        /// <summary>
        /// Order matters: the display containers need the loaded line, its DisableQuantity flag and
        /// the property units.
        /// </summary>
        public void LoadAll(int id)
        {
            LoadData(id);
            LoadPropertyUnits(LayoutTypeEnum.DocItems);
            LoadDisplayContainers();
            PageTitle = string.Format(MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type), EnumHelper<RecordTypeEnum>.GetDisplayValue(TranType) + " " + ParentId.ToString());
        }

        #region override
        public override int SaveData(FormCollection formCollection)
        {
            #region Custom Field Parsing
            Transfer tr = (Transfer)SessionHelper.GetDocFromSessionState(ParentId, TranType);
            tr.AppSession = AppSession;
            // First throws if no line in the session transfer has LineId.
            Data = (TransferLineItem)tr.LineItems.Where(i => i.Id == LineId).First();
            GetCustomFieldSchema();
            FormParsingHelper.ParseFormsCollection(Data, formCollection, this.CustomFieldDefinitions);
            #endregion

            //Before Save
            Data.DocNo = tr.DocNo;
            // The quantity is read from the raw form and passed separately to
            // SaveTransferLineItem; a missing Quantity key converts to 0.
            decimal quantity = Convert.ToDecimal(formCollection["Quantity"]);
            tr.SaveTransferLineItem(Data, quantity);
            SessionHelper.SaveDocInSessionState(tr);
            // Returns the parent document number, not the line id.
            return Data.DocNo;
        }
        #endregion

        #region override
        public override void LoadLookupLists()
        {
            IEnumerable<SelectListItem> ddlItems;

            dynamic obj = null;

            #region UomRef
            // The active-only filter is reused for the item list below, so both dropdowns list
            // only records whose IsActive equals 1.
            List<FilterField> filter = new List<FilterField>();
            filter.Add(new FilterField() { FilterValueArray = "1", PropertyName = "IsActive",
                Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            obj = new UomService(AppSession);
            ddlItems = (from uom in (List<Uom>)obj.List(filter) select new SelectListItem() { Value = uom.Id.ToString(), Text = uom.Abbreviation });
            LookupLists.Add("UomRef", ddlItems);
            #endregion

            #region ItemRef
            obj = new ItemService(AppSession);
            ddlItems = (from item in (List<Item>)obj.List(filter) select new SelectListItem() { Value = item.Id.ToString(), Text = item.Name });
            LookupLists.Add("ItemRef", ddlItems);
            #endregion
        }
        #endregion

        public bool IsInlineEdit { get; set; }
    }
}
