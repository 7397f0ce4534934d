/*
 * Edits one receiver line item that lives inside a parent document cached in session state, keyed
 * by ParentId and TranType. LoadAll loads the line from that document, reloading the document from
 * its data service when the cached copy has no line items, and decides whether quantity stays
 * editable. It then builds layout containers and dropdown lists. SaveData re-reads the same
 * session document, can reject over-receiving against the linked order, parses the posted form
 * into the line, saves it through the document and writes the document back to session.
 */
using FenneNix;
using re = FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;

namespace ELVODEX
{
    /// <summary>
    /// LineItem Edit Model for Receivers
    /// </summary>
    public class ReceiverLineItemEditModel :
        GenericEditorModel<ReceiverLineItem>,
        IEditModelExtention,
        IInlineModelExtention
    {
        /// <summary>
        /// The editor's own record type is always ReceiverLineItem; tranType and docNo identify the
        /// parent document, and lineId is the line SaveData updates.
        /// </summary>
        public ReceiverLineItemEditModel(RecordTypeEnum tranType, int docNo, int lineId, bool isForJson = false) : 
            base(RecordTypeEnum.ReceiverLineItem, isForJson)
        {
            TranType = tranType;
            ParentId = docNo;
            LineId = lineId;

            MenuId = (int)MenuEnum.Receivers;
            BypassMenuCheck = true;
        }

        #region Properties
        public int LineId { get; set; }
        public int ParentId { get; set; }
        public RecordTypeEnum TranType { get; set; }
        public List<DisplayContainer> DisplayContainers { get; set; }

        public bool DisableQuantity { get; set; }
        public int FillBinsLotsCounter { get; set; }
        #endregion

        #region IEditModelExtention Implementation
        public string LineType
        {
            get { return "ReceiverLineItem"; }
        }

        public void LoadDisplayContainers()
        {
            DisplayContainers = new List<DisplayContainer>();
            var layoutModel = new LayoutEditorModel();
            // Depends on PropertyUnits and Data being loaded first, which is why LoadAll runs
            // LoadData and LoadPropertyUnits before this.
            DisplayContainers = layoutModel.GetDisplayContainer(Type, LayoutTypeEnum.Editor, PropertyUnits,
                Data, false, false, DisableQuantity);
            var layoutHelper = new LayoutEditor(DisplayContainers);
            layoutHelper.AddFillBinStructure(Data, 0, false);
        }

        public override void LoadLookupLists()
        {
            IEnumerable<System.Web.Mvc.SelectListItem> dropDownList;
            dynamic service;
            // One IsActive = 1 filter is shared by all three services, so each dropdown lists only
            // active records.
            var filters = new List<FilterField>
            {
                new FilterField
                {
                    FilterValueArray = "1",
                    PropertyName = "IsActive",
                    Operator = FilterOpEnum.ncEqualTo,
                    FieldType = DataTypeEnum.ncYesNo
                }
            };

            service = new UomService(AppSession);
            // The service is dynamic, so the result is cast to the concrete list type before
            // Select can run.
            dropDownList = ((List<Uom>)service.List(filters)).Select(a =>
                new System.Web.Mvc.SelectListItem { Value = a.Id.ToString(), Text = a.Abbreviation });
            LookupLists.Add("UomRef", dropDownList);
        

            service = new SalesTaxCalcService(AppSession);
            dropDownList = ((List<SalesTaxCode>)service.List(filters)).Select(a =>
                new System.Web.Mvc.SelectListItem {Value = a.Id.ToString(), Text = a.Name});
            LookupLists.Add("SalesTaxCodeRef", dropDownList);

            service = new ClassService(AppSession);
            dropDownList = ((List<Class>)service.List(filters)).Select(a =>
                new System.Web.Mvc.SelectListItem { Value = a.Id.ToString(), Text = a.Name });
            LookupLists.Add("ClassRef", dropDownList);
        }

        public override void LoadData(int id)
        {
            var doc = SessionHelper.GetDocFromSessionState(ParentId, TranType);
            var tr = (ReceiverBase)doc;
            // A null or empty line list in the session copy triggers a full reload of the parent
            // document from its data service.
            if (tr.LineItems == null || (tr.LineItems != null && tr.LineItems.Count == 0)) //load PO line items
            {
                var service = DataServiceHelper.GetService(TranType, AppSession);
                doc = service.LoadAll(ParentId);
            }
            Data = ((ReceiverBase)doc).GetReceiverLineItemByLineId(id);

            // Only quantity-tracked item types can lock quantity. A lot or serial tracked line is
            // always locked; otherwise a line spread over two bins gives binCount 2 > 1 and is
            // locked, while one bin leaves it editable.
            if (ConversionsHelper.IsTrackQuantityType(Data.ItemType))
            {
                if (!Data.TrackLotOrSerial)
                {
                    var service = new ReceiverLineItemService(AppSession);
                    var binCount = service.GetLineItemBinCount(id);
                    DisableQuantity = (binCount > 1);
                }
                else
                {
                    DisableQuantity = true;
                }
            }
            
            // Writes back the possibly reloaded document so SaveData later finds the same line
            // items in session.
            SessionHelper.SaveDocInSessionState(doc); 
        }

        private void GetLineItemBins(ReceiverBase tr)
        {
            Data.GetBinAndLotOrSerialStructureForDisplay(AppSession, tr.DocNo, tr.TranType);
        }

        /// <summary>
        /// Order matters: data, then property units, then layout containers, then lookups.
        /// </summary>
        public void LoadAll(int id)
        {
            LoadData(id);
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadDisplayContainers();
            LoadLookupLists();
            PageTitle = string.Format(Resources.MiscLabels.LineItemEditFor, Resources.MiscLabels.LineItem,
                EnumHelper<RecordTypeEnum>.GetDisplayValue(TranType) + " " + ParentId);
        }

        public override int SaveData(System.Web.Mvc.FormCollection formCollection)
        {
            // Uses the LineId set in the constructor, not an id argument.
            ReceiverBase doc = SessionHelper.GetDocFromSessionState(ParentId, TranType);
            doc.AppSession = AppSession;
            Data = doc.GetReceiverLineItemByLineId(LineId);
            GetCustomFieldSchema();
            
            bool deny = SessionHelper.GetPrefValue("DenyReceivingMoreThanOrdered", typeof(bool), false);
            // A blank Quantity becomes null and skips the over-fill check; non-numeric text makes
            // Convert.ToDecimal throw.
            decimal? qty = string.IsNullOrEmpty(formCollection["Quantity"]) ? (decimal?)null : System.Convert.ToDecimal(formCollection["Quantity"]);

            if(deny && IsInlineEdit && qty.HasValue && Data.LinkedInfo != null && Data.LinkedInfo.DocNo != 0) 
            {  
                //Check to see if over filling
                decimal openQty = Data.LinkedInfo.QuantityUnfilled;

                decimal origQty = Data.Quantity;
                // Example: 5 unfilled, original 3, new 10 gives 5 + 3 - 10 = -2, so it throws; new
                // 8 gives 0 and passes.
                if (openQty + origQty - qty.Value < 0)
                    throw new Exception(re.ValidationErrors.FilledGreaterThanOrdered);
            }

            Data.IsLoaded = true;
            FormParsingHelper.ParseFormsCollection(Data, formCollection, CustomFieldDefinitions);
            Data.IsLoaded = false;

            // Set after parsing, so the parent's DocNo and TranType replace any values parsed from
            // the form.
            Data.DocNo = doc.DocNo;
            Data.TranType = doc.TranType;
            var excludedProps = SessionHelper.GetRoleRecordTypeExcludedProperties(AppSession.RoleId, Type, RoleRightsEnum.Edit);

            // Properties excluded for the role's Edit right are passed as an array, or null when
            // none are defined.
            doc.SaveReceiverLineItem(Data, qty, null, excludedProps == null ? null : excludedProps.ToArray());
            if (Data.LinkedInfo != null && Data.DocNo != 0)
            {
                // Mirrors the saved quantity into the linked line's filled quantity on the session
                // document.
                Data.LinkedInfo.QuantityFilled = Data.Quantity;
            }
            SessionHelper.SaveDocInSessionState(doc);
            
            return Data.DocNo;
        }

        public bool IsInlineEdit { get; set; }
        #endregion
    }
}
