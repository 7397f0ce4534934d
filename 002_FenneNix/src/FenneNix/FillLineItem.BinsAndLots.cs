/*
 * Adds inventory to a fill line's bins or lot/serial records, and loads them back for display.
 * SaveBinOrLotFromAvailableInventory loads one inventory record and sizes an increment from the
 * "IncrementByOne" preference and the kind of line. It then finds or creates the matching fill
 * bin, or the lot/serial record when the line tracks lots, adds the increment, and saves it.
 * GetBinAndLotOrSerialStructureForDisplay fills Bins and attaches each bin's lots by bin id.
 * Smaller helpers give a bin count, the component flag used for the fill factor, and the stored
 * quantity.
 */
using FenneNix.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    public partial class FillLineItem : LineItem
    {
        /// <summary>
        /// Adds the available quantity of the given inventory record to the matching fill bin or lot/serial of this line,
        /// limited by the "IncrementByOne" company preference
        /// </summary>
        /// <param name="session"></param>
        /// <param name="doc"></param>
        /// <param name="inventoryId"></param>
        public void SaveBinOrLotFromAvailableInventory(SessionInfo session, IDoc doc, int inventoryId)
        {
            var inventoryService = new InventoryService(session);
            var companyPref = new CompanyPrefService(session);
            var item = inventoryService.Load(inventoryId);
            // A loaded record with Id 0 is treated as no inventory to draw from.
            if (item.Id == 0) throw new UIException(ValidationErrors.InsufficientInventory);

            // The preference is read as an int with a default of 2 and cast straight to the enum.
            var prefVal = (GetAvailableIncrementPrefEnum)companyPref.GetPrefValue("IncrementByOne", typeof(int), 2);
            // The conversion runs only when the line's unit conversion rate is not 1.
            if (UomConversionRate != 1) ConversionsHelper.GetInventoryDisplayQuantities(item, UomConversionRate);
            var quantityAvailable = GetInventoryQuantity(doc, item, session, -1);
            // By default the whole available quantity is taken.
            decimal quantityRequired = quantityAvailable;
            // Order lines under an Ordered preference take the unfilled quantity of their linked
            // document. Unlinked order lines fall back to 1 only under OrderedOrOne; under
            // OrderedOrAll they keep the full available quantity.
            if (this is OrderFillLineItem && (prefVal == GetAvailableIncrementPrefEnum.OrderedOrAll || prefVal == GetAvailableIncrementPrefEnum.OrderedOrOne))
            {
                var i = (OrderFillLineItem)this;
                if (i.LinkedInfo.DocNo != 0) quantityRequired = i.LinkedInfo.QuantityUnfilled;
                else if (prefVal == GetAvailableIncrementPrefEnum.OrderedOrOne) quantityRequired = 1;
            }
            else if (this is WorkOrderComponent && (prefVal == GetAvailableIncrementPrefEnum.OrderedOrAll || prefVal == GetAvailableIncrementPrefEnum.OrderedOrOne))
            {
                // Work order components take their remaining quantity, with no check for a link.
                quantityRequired = ((WorkOrderComponent)this).QuantityRemaining;
            }
            else if (prefVal == GetAvailableIncrementPrefEnum.One || prefVal == GetAvailableIncrementPrefEnum.OrderedOrOne)
            {
                quantityRequired = 1;
            }
            // The increment is the smaller of required and available; for example, 5 required with
            // 3 available gives 3.
            decimal increment = 0;
            if (quantityRequired > quantityAvailable) increment = quantityAvailable;
            else increment = quantityRequired;
            // Zero means either nothing is available or nothing remains to fill.
            if (increment == 0) throw new UIException(ValidationErrors.AlreadyFilled);
            // This temporary bin only carries the bin's Ref1 to Ref3 values for the lookup
            // filters.
            var bin = new FillBinBase { BinRef = item.BinRef };
            var fillBinService = new FillBinService(session);
            fillBinService.PopulateStructure(doc, this, bin);

            //-- First we see if there's an existing Bin-
            var filters = fillBinService.GetFilters(doc.TranType, doc.DocNo, ItemRef.Id, bin.Ref1, bin.Ref2, bin.Ref3, bin.BinRef.Id);
            // For transfers the isFrom flag is true, so any line counts as a component.
            var isComp = GetIsComponent(doc.TranType, doc.TranType == RecordTypeEnum.Transfer);
            var fromFactor = ConversionsHelper.GetFillBinFactor(doc.TranType, isComp);
            if (TrackLotOrSerial)
            {
                var docFillLotOrSerialService = new DocFillLotOrSerialService(session);
                // This extra filter narrows the shared bin filters to the lot or serial number of
                // the loaded inventory.
                filters.Add(new FilterField { IsHidden = true, PropertyName = "LotOrSerialNo", FilterValueArray = item.LotOrSerialNo });
                var lot = docFillLotOrSerialService.Load(filters);
                if (lot == null || lot.Id == 0)
                {
                    lot = new DocFillLotOrSerial
                    {
                        ItemRef = ItemRef,
                        BinRef = item.BinRef,
                        LotOrSerialNo = item.LotOrSerialNo,
                        LotOrSerialRef = item.LotOrSerialRef,
                        Quantity = increment
                    };
                }
                else
                {
                    // The stored quantity is converted to display units and scaled by the fill
                    // factor before the increment is added. With a factor of 1, a stored 4 plus an
                    // increment of 3 gives 7.
                    lot.Quantity = ConversionsHelper.GetDisplayQty(UomConversionRate, lot.Quantity) * fromFactor;
                    lot.Quantity += increment;
                }
                SaveFillLotOrSerial(session, doc, lot);
            }
            else
            {
                // Without lot tracking, the bin lookup uses the filters without a lot number.
                var fillBin = fillBinService.Load(filters);

                if (fillBin == null || fillBin.Id == 0)
                {
                    fillBin = new FillBin
                    {
                        ItemRef = ItemRef,
                        BinRef = item.BinRef,
                        Quantity = increment
                    };
                }
                else
                {
                    fillBin.Quantity = ConversionsHelper.GetDisplayQty(UomConversionRate, fillBin.Quantity) * fromFactor;
                    fillBin.Quantity += increment;
                }
                SaveFillBin(session, doc, fillBin);
            }
        }

        /// <summary>
        /// Loads the fill bins of this line, and their lots or serials when tracked, for display
        /// </summary>
        /// <param name="session"></param>
        /// <param name="docNo"></param>
        /// <param name="tranType"></param>
        public void GetBinAndLotOrSerialStructureForDisplay(SessionInfo session, int docNo, RecordTypeEnum tranType)
        {
            var service = new FillBinService(session);
            var filters = new List<FilterField>();
            // The filters match on document, transaction type and item; the same list is reused to
            // query lots.
            filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = docNo.ToString() });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)tranType).ToString() });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = ItemRef.Id.ToString(), Operator = FilterOpEnum.ncEqualTo });
            Bins = service.List(filters);
            if (TrackLotOrSerial)
            {
                var docFillLotOrSerialService = new DocFillLotOrSerialService(session);
                List<DocFillLotOrSerial> lots = docFillLotOrSerialService.List(filters);
                foreach (var bin in Bins)
                {
                    bin.LotOrSerials = new List<FillLotOrSerial>();
                    // Lots are grouped by matching bin id, so a bin with no lots gets an empty
                    // list.
                    bin.LotOrSerials.AddRange(lots.Where(i => i.BinRef.Id == bin.BinRef.Id).ToList());
                }
            }
            ConversionsHelper.FixFillLineQuantities(this, tranType, false);
        }

        /// <summary>
        /// Untracked lines ask the service for the count, while tracked lines return a fixed value
        /// without any query.
        /// </summary>
        public int GetLineItemBinsOrLotsCount(IDoc doc, SessionInfo sessionInfo)
        {
            int c = 0;
            if (!TrackLotOrSerial)
            {
                var fillBinService = new FillBinService(sessionInfo);
                c = fillBinService.GetListCount(doc, this);
            }
            else
            {
                c = 2;
            }
            return c;
        }

        public bool GetIsComponent(RecordTypeEnum tranType, bool isFrom)
        {
            // This is true for work order components, or whenever isFrom is set.
            return this is WorkOrderComponent | isFrom;
        }

        /// <summary>
        /// Sets the backing quantity. Order lines also update their filled quantity unless
        /// andSetQtyFilled is false.
        /// </summary>
        internal void SetInternalQuantity(decimal qty, bool andSetQtyFilled = true)
        {
            if (this is OrderFillLineItem)
            {
                var o = (OrderFillLineItem)this;
                if (andSetQtyFilled) o.SetQuantityFilled(qty);
            }
            _quantity = qty;
        }
    }
}
