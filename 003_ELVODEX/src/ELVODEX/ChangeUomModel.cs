/*
 * Changes a document line's unit of measure, and lists the other units in an item's unit set. The
 * first constructor sets up LoadAlternates with the item, current unit, quantity, price and rate.
 * The second sets up ChangeUom with the document, line, new unit and rate. ChangeUom sets the new
 * unit on the line and writes the unit id and rate through a service chosen by line type. It then
 * stores the document in session state.
 */
using FenneNix;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ELVODEX
{
    public class ChangeUomModel : AppPageModel
    {
        private int _uomid;
        private int _itemid;
        private decimal _pricecost;
        private decimal _qty;
        private decimal _convrate;
        private dynamic _line;
        private IDoc _doc;

        /// <summary>
        /// Leaves _doc and _line null; only the fields LoadAlternates reads are set.
        /// </summary>
        public ChangeUomModel(int uomid, int itemid, decimal pricecost, decimal qty, decimal convrate)
        {
            _uomid = uomid;
            _itemid = itemid;
            _pricecost = pricecost;
            _qty = qty;
            _convrate = convrate;
        }

        /// <summary>
        /// Leaves _itemid, _qty and _pricecost at zero.
        /// </summary>
        public ChangeUomModel(IDoc doc, dynamic line, int newUomid, decimal convrate)
        {
            _doc = doc;
            _line = line;
            _uomid = newUomid;
            _convrate = convrate;
        }

        

        public LineItem ChangeUom()
        {
            var UomService = new UomService(AppSession);
            var s = UomService.Load(_uomid);

            // The unit and rate change between PrepareLineForSave and PrepareLineForDisplay, so
            // the first helper sees the old unit and the second the new one.
            ConversionsHelper.PrepareLineForSave(_line, _doc);

            _line.UomRef.Id = s.Id;
            _line.UomRef.Name = s.Abbreviation;
            _line.UomRef.Description = s.Name;
            _line.UomConversionRate = _convrate;

            ConversionsHelper.PrepareLineForDisplay(_line, _doc);


            dynamic svc = null;
            // Only these two fields, keyed by property name, are written to storage; other
            // in-memory changes to the line are not.
            Dictionary<string, dynamic> fieldsToSave = new Dictionary<string, dynamic>();
            fieldsToSave.Add("UomRef", s.Id);
            fieldsToSave.Add("UomConversionRate", _convrate);

            // Any line type not matched here falls through to the purchase order line service.
            if (_line is RegularSalesOrderLineItem)
            {
                svc = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
            }
            else if (_line is ShipDocLineItem)
            {
                svc = new ShipDocLineItemService(AppSession);
            }
            else if (_line is WorkOrderComponent)
            {
                svc = new WorkOrderComponentService(AppSession);
            }
            else if (_line is ReceiverLineItem)
            {
                svc = new ReceiverLineItemService(AppSession);
            }
            else
            {
                svc = new PurchaseOrderLineItemService(AppSession);
            }

            // Every branch assigns svc, so this is false only if GetService returns null; then
            // neither the update nor the session save runs.
            if (svc != null)
            {
                svc.UpdateMultiple(_line.Id, fieldsToSave);
                SessionHelper.SaveDocInSessionState(_doc);
            }

            LineItem updatedLine = _line;
            return updatedLine;
        }

        public List<UomAlternate> Alternates { get; set; }

        public void LoadAlternates()
        {
            ItemBuyOrSell i = new ItemBuyOrSell();
            i.AppSession = AppSession;
            i.Load(_itemid);

            var usds = new UomSetDetailService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField() { PropertyName = "UomSetId", 
                FilterValueArray = i.UomSetRef.Id.ToString() });

            var uoms = usds.List(filters, null, "");

            // For example, a set holding units 1, 2 and 3 with _uomid 2 yields alternates for 1
            // and 3.
            var uomalts = uoms.Where(u => u.UomRef.Id != _uomid);
            Alternates = new List<UomAlternate>();
            foreach (UomSetDetail usd in uomalts)
            {
                // Each alternate starts with the current quantity, price and rate, then takes
                // matching-named properties from the set detail.
                UomAlternate alt = new UomAlternate(_qty, _pricecost, _convrate);
                ReflectionHelper.CopyCommonProperties(usd, alt);
                Alternates.Add(alt);
            }
            
    }

        public string UomAlternateHTML { get; set; }



     }

}
