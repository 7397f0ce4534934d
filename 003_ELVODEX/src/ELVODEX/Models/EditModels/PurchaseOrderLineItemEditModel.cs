/*
 * Edits one line item of a purchase order held in session state rather than read straight from
 * storage. The constructor records the parent document number, transaction type and line id.
 * LoadAll then loads the line from the session copy, the layout units, the display containers and
 * the unit-of-measure lookup, in that order, and builds the page title. SaveData finds the line by
 * LineId in the session document and applies the posted form values. It puts the quantity on the
 * line's single ship date, saves the whole order through PurchaseOrderService and writes the
 * document back to session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Resources;

namespace ELVODEX
{
    public class PurchaseOrderLineItemEditModel : GenericEditorModel<PurchaseOrderLineItem>, IEditModelExtention, IInlineModelExtention
    {
        public PurchaseOrderLineItemEditModel(RecordTypeEnum tranType, int docNo, int lineId, bool isForJson = false)
            : base(RecordTypeEnum.PurchaseOrderLineItem, isForJson)
        {
            TranType = tranType;
            ParentId = docNo;
            LineId = lineId;
            MenuId = MenuConst.PURCHASEORDERLINE;
            BypassMenuCheck = true;
        }


        public List<DisplayContainer> DisplayContainers { get; set; }

        public int ParentId { get; set; }

        public RecordTypeEnum TranType { get; set; }

        public int LineId { get; set; }

        public string LineType { get { return "PurchaseOrderLineItem"; } }

        public void LoadDisplayContainers()
        {

            DisplayContainers = new List<DisplayContainer>();
            LayoutEditorModel editorModel = new LayoutEditorModel();
            // Replaces the empty list from above, and relies on PropertyUnits and Data already
            // being loaded, which LoadAll does before calling this.
            DisplayContainers = editorModel.GetDisplayContainer(Type, LayoutTypeEnum.Details, PropertyUnits, Data);
        }


        public override void LoadLookupLists()
        {
            dynamic lookupSource = null;

            List<FilterField> filterList;

            filterList = new List<FilterField>();
            // Excludes units of measure whose IsActive equals "0", so only active units appear in
            // the dropdown.
            filterList.Add(new FilterField()
            {
                PropertyName = "IsActive",
                FilterValueArray = "0",
                Operator = FilterOpEnum.ncNotEqualTo
            });

            lookupSource = new UomService(AppSession);
            IEnumerable<SelectListItem> selectList = from a in (List<Uom>)lookupSource.List(filterList)
                                                     select new SelectListItem
                                                     {
                                                         Value = a.Id.ToString(),
                                                         Text = a.Abbreviation
                                                     };

            LookupLists.Add("UomRef", selectList);

        }

        public override void LoadData(int id)
        {
            PurchaseOrder po = SessionHelper.GetDocFromSessionState(ParentId, TranType);

            // FirstOrDefault yields null when no line has this id, and the next line then throws a
            // NullReferenceException.
            Data = (PurchaseOrderLineItem)po.LineItems.FirstOrDefault(i => i.Id == id);
            // Points the line back at its parent document; SaveData later returns this DocNo.
            Data.DocNo = ParentId;
            Data.TranType = TranType;
        }

        public void LoadDataForDependency(int id)
        {
            PurchaseOrder po = SessionHelper.GetDocFromSessionState(ParentId, TranType);

            // Same as LoadData, except it searches GetPurchaseOrderLineItems() instead of
            // LineItems.
            Data = po.GetPurchaseOrderLineItems().FirstOrDefault(i => i.Id == id);
            Data.DocNo = ParentId;
            Data.TranType = TranType;
        }
        public override int SaveData(FormCollection formCollection)
        {
            PurchaseOrder po = (PurchaseOrder)SessionHelper.GetDocFromSessionState(ParentId, TranType);
            po.AppSession = AppSession;

            // Uses the LineId given to the constructor, not an id from the form, and First throws
            // if the session document has no such line.
            Data = (PurchaseOrderLineItem)po.LineItems.First(i => i.Id == LineId);

            GetCustomFieldSchema();
            // Captured before parsing, because parsing overwrites Data.Quantity and the raw form
            // string is needed to detect a change.
            decimal oldQuantity = Data.Quantity;
            string newQtyString = formCollection["Quantity"];

            // IsCleared is left out of form parsing, so a posted value cannot change it here.
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions, new string[] { "IsCleared" });

            decimal newQuantity;
            if (newQtyString != null)
            {

                PurchaseOrderLineItem item = Data;
                bool hasMultipleShipDates = item.HasMultipleShipDates;
                newQuantity = Convert.ToDecimal(newQtyString);

                // Example: an inline edit from 10 to 12 on a line with one ship date is replaced
                // by what GetVendorQuantity returns for 12, the item, the vendor and the line's
                // UomConversionRate. A line with multiple ship dates rejects any inline quantity
                // change.
                if (IsInlineEdit && newQuantity != oldQuantity)
                {
                    if (hasMultipleShipDates)
                    {
                        throw new Exception(ValidationErrors.MultipleShipDates);
                    }

                    ItemVendorService itemVendorService = new ItemVendorService(AppSession);
                    decimal vendorQuantity = itemVendorService.GetVendorQuantity(Data.ItemRef.Id, po.VendorRef.Id, newQuantity, Data.UomConversionRate);
                    newQuantity = vendorQuantity;
                }
                // With a single ship date, that date carries the whole quantity; it is updated
                // even when the edit was not inline. First throws if Dates is empty.
                if (!hasMultipleShipDates)
                {
                    LineItemShipDate d = item.Dates.First();
                    d.Quantity = newQuantity;
                }
            }

            List<string> excludedProps = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);

            // A new line (Id 0) passes null, while an existing line passes the properties this
            // role excludes for editing this record type.
            po.SavePurchaseOrderLineItem(Data, Data.Id == 0 ? null : excludedProps == null ? null : excludedProps.ToArray());

            new PurchaseOrderService(AppSession).Save(po);

            // Stores the updated order back so later edits of this document read the saved state.
            SessionHelper.SaveDocInSessionState(po);

            return Data.DocNo;
        }

        public void LoadAll(int id)
        {
            LoadData(id);
            LoadPropertyUnits(LayoutTypeEnum.Details);
            LoadDisplayContainers();
            LoadLookupLists();

            PageTitle = string.Format(Resources.MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(Type), EnumHelper<RecordTypeEnum>.GetDisplayValue(TranType) + " " + ParentId.ToString());
        }

        public bool IsInlineEdit
        {
            get;
            set;
        }
    }
}
