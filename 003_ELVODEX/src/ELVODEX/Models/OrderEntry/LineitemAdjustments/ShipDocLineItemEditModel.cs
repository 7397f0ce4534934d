/*
 * Edits one line item of a shipping document kept in session state. LoadAll loads the line from
 * the session copy of the parent document, then builds property units, layout containers and
 * lookup lists, in that order, and sets a page title. SaveData fetches the same session document
 * again and, for inline edits, checks the new quantity against what is still unfilled. It then
 * parses the form into the line, fixes the tax code name and may reprice the line, saves it
 * through the document and writes the document back to session. ParentId and TranType key every
 * session lookup, so the constructor must set them before either path runs.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.SessionState;

namespace ELVODEX
{
    public class ShipDocLineItemEditModel : GenericEditorModel<ShipDocLineItem>, IEditModelExtention, IInlineModelExtention
    {
        /// <summary>
        /// docNo becomes ParentId and lineId becomes LineId, which SaveData uses to find the line;
        /// tranType is the parent document's type, while the model's own record type is always
        /// ShipDocLineItem.
        /// </summary>
        public ShipDocLineItemEditModel(RecordTypeEnum tranType, int docNo, int lineId, bool isForJson = false)
            : base(RecordTypeEnum.ShipDocLineItem, isForJson)
        {
            this.TranType = tranType;
            this.ParentId = docNo;
            this.LineId = lineId;
            this.BypassMenuCheck = true;
            this.MenuId = MenuConst.SHIPDOCITEMLINE;
        }


        // From form
        public int LineId { get; set; }
        public int ParentId { get; set; }

        public RecordTypeEnum TranType { get; set; }
        public List<DisplayContainer> DisplayContainers { get; set; }
        public bool DisableQuantity { get; set; }
        public int FillBinsLotsCounter { get; set; }

        public string LineType
        {
            get { return "ShipDocLineItem"; }
        }

        public void LoadDisplayContainers()
        {
            this.DisplayContainers = new List<DisplayContainer>();
            LayoutEditorModel layoutModel = new LayoutEditorModel();
            // The containers depend on PropertyUnits, Data and DisableQuantity, so LoadData and
            // LoadPropertyUnits must run before this, as LoadAll does.
            this.DisplayContainers = layoutModel.GetDisplayContainer(this.Type, LayoutTypeEnum.Editor, this.PropertyUnits, this.Data, false, false, this.DisableQuantity);
            LayoutEditor lay = new LayoutEditor(this.DisplayContainers);
            lay.AddFillBinStructure(this.Data);
        }

        public override void LoadLookupLists()
        {
            List<FilterField> filter = new List<FilterField>();
            // Each lookup list below holds only records whose IsActive field equals 1.
            filter.Add(new FilterField { FilterValueArray = "1", PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            object service = null;

            // Access object values from JS by "UomRef[id].name"
            service = new UomService(this.AppSession);
            // The service is called through dynamic, so List is resolved at run time and its
            // result cast to the concrete list type.
            IEnumerable<SelectListItem> uomList = (from Uom a in (List<Uom>)((dynamic)service).List(filter) select new SelectListItem { Value = a.Id.ToString(), Text = a.Abbreviation });
            this.LookupLists.Add("UomRef", uomList);

            // Access object values from JS by "SalesTaxCodeRef[id].name"
            service = new SalesTaxCalcService(this.AppSession);
            IEnumerable<SelectListItem> salesTaxCodes = (from SalesTaxCode a in (List<SalesTaxCode>)((dynamic)service).List(filter) select new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("SalesTaxCodeRef", salesTaxCodes);

            service = new ClassService(this.AppSession);
            IEnumerable<SelectListItem> classes = (from Class a in (List<Class>)((dynamic)service).List(filter) select new SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            this.LookupLists.Add("ClassRef", classes);
        }

        public override void LoadData(int id)
        {
            // The document is fetched from session and saved back at the end of the method.
            var sd = (ShipDocBase)SessionHelper.GetDocFromSessionState(this.ParentId, this.TranType);
            this.Data = sd.GetEditableLineById(id);

            // For quantity-tracked items, quantity editing is locked for lot or serial lines, or
            // when the fill bin count exceeds one; a count of 2 locks it, while 0 or 1 leaves it
            // editable.
            if (ConversionsHelper.IsTrackQuantityType(this.Data.ItemType))
            {
                if (this.Data.TrackLotOrSerial == false)
                {
                    FillBinService binService = new FillBinService(this.AppSession);
                    this.DisableQuantity = binService.GetListCount(sd, this.Data) > 1;
                }
                else
                {
                    DisableQuantity = true;
                }
            }

            SessionHelper.SaveDocInSessionState(sd);
        }

        private void GetLineItemBinsAndLots(ShipDocBase sd)
        {
            this.Data.GetBinAndLotOrSerialStructureForDisplay(this.AppSession, sd.DocNo, sd.TranType);
        }

        public void LoadAll(int id)
        {
            this.LoadData(id);
            this.LoadPropertyUnits(LayoutTypeEnum.Editor);
            this.LoadDisplayContainers();
            this.LoadLookupLists();

            // The title is filled with the model type's display name and the parent type's display
            // name followed by a space and ParentId.
            this.PageTitle = string.Format(Resources.MiscLabels.LineItemEditFor, EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type), EnumHelper<RecordTypeEnum>.GetDisplayValue(this.TranType) + " " + this.ParentId.ToString());
        }

        public bool IsInlineEdit { get; set; }

        public override int SaveData(FormCollection formCollection)
        {
            var sd = (ShipDocBase)SessionHelper.GetDocFromSessionState(this.ParentId, this.TranType);
            sd.AppSession = this.AppSession;

            // First throws if the session document has no line with LineId.
            this.Data = sd.GetShipDocLineItems().Where(i => i.Id == this.LineId).First();

            // Captured before form parsing overwrites Quantity, so a quantity change can be
            // detected for repricing.
            decimal origQty = Data.Quantity;
            GetCustomFieldSchema();

            bool denyMoreThanOrdered = SessionHelper.GetPrefValue("DenyMoreThanOrdered", typeof(bool), false);
            // A missing or empty Quantity field gives null, meaning no quantity was posted;
            // non-numeric text makes Convert.ToDecimal throw.
            decimal? newQty = string.IsNullOrEmpty(formCollection["Quantity"]) ? (decimal?)null : Convert.ToDecimal(formCollection["Quantity"]);
            if (this.Data.LinkedInfo.DocNo != 0 && denyMoreThanOrdered && this.IsInlineEdit && newQty.HasValue)
            {
                decimal checkQty = this.Data.LinkedInfo.QuantityUnfilled;
                decimal oldQty = this.Data.Quantity;
                // The line's current quantity is added back because it already counts as filled:
                // unfilled 3, current 5, new 9 gives -1 and throws, while new 8 gives 0 and
                // passes.
                if (checkQty + oldQty - newQty.Value < 0)
                {
                    throw new Exception(FenneNix.Resources.ValidationErrors.FilledGreaterThanOrdered);
                }
            }

            // Keep old Tax Code values so we know if they need updated later
            int oldTaxCodeRefId = 0;
            string oldTaxCodeName = string.Empty;
            if (!this.Data.SalesTaxCodeRef.IsNullOrZero())
            {
                oldTaxCodeRefId = this.Data.SalesTaxCodeRef.Id;
                oldTaxCodeName = this.Data.SalesTaxCodeRef.Name;
            }

            // Parsing can replace SalesTaxCodeRef, which is why the old id and name were kept
            // above.
            FormParsingHelper.ParseFormsCollection(this.Data, formCollection, this.CustomFieldDefinitions);

            Data.DocNo = sd.DocNo;
            Data.TranType = sd.TranType;

            if (this.IsInlineEdit)
            {
                // A zero or missing new id leaves an empty reference, a changed id loads the name
                // from the tax service, and an unchanged nonzero id restores the saved name.
                int newTaxCodeId = 0;
                if (!this.Data.SalesTaxCodeRef.IsNullOrZero())
                {
                    newTaxCodeId = this.Data.SalesTaxCodeRef.Id;
                }
                if (newTaxCodeId == 0)
                {
                    this.Data.SalesTaxCodeRef = new LineItemSaleTaxCodeRef();
                }
                else if (oldTaxCodeRefId != newTaxCodeId)
                {
                    this.Data.SalesTaxCodeRef.Name = (new SalesTaxCalcService(this.AppSession).Load(newTaxCodeId)).Name;
                }
                else if (oldTaxCodeRefId != 0)
                {
                    this.Data.SalesTaxCodeRef.Name = oldTaxCodeName;
                }

                // Repricing applies only to sales order lines whose quantity changed, that are not
                // linked to another document, and whose item has a volume discount.
                if (newQty.HasValue && origQty != newQty.Value && sd.TranType == RecordTypeEnum.SalesOrder)
                {
                    if (this.Data.LinkedInfo == null || this.Data.LinkedInfo.DocNo == 0)
                    {
                        PriceLevelHelper plh = new PriceLevelHelper(this.AppSession);
                        if (plh.ItemHasVolumeDiscount(this.Data.ItemRef.Id))
                        {
                            int currId = 0;
                            if (!sd.CurrencyRef.IsNullOrZero()) 
                            {
                                currId = sd.CurrencyRef.Id;
                            }

                            // The quantity is converted with the UOM conversion rate before
                            // pricing; the currency id is 0 when the document has no currency.
                            decimal newPrice = plh.GetPrice(this.Data.ItemRef.Id, ConversionsHelper.GetSaveQty(this.Data.UomConversionRate, newQty.Value), sd.CustomerRef.Id, this.Data.UomConversionRate, currId, sd.ExchangeRate);
                            this.Data.Price = newPrice;
                        }
                    }
                }
            }

            // newQty is passed separately, so the document also gets the posted quantity, or null
            // when none was posted.
            sd.SaveShipDocLineItem(this.Data, newQty);

            if (this.Data.LinkedInfo != null && this.Data.DocNo != 0)
            {
                // Mirrors the saved quantity into the linked info.
                Data.LinkedInfo.QuantityFilled = Data.Quantity;
            }

            SessionHelper.SaveDocInSessionState(sd);

            // Returns the parent document number, set from sd.DocNo above.
            return this.Data.DocNo;
        }
    }
}
