/*
 * Reads and allocates stock held in tblItemAvailable, whose rows carry item, location, bin and lot
 * or serial references, through the attribute-driven List of its base class. Lookup methods build
 * hidden FilterField lists and hand them to List; GetAvailable also rescales the results to the
 * caller's unit. Allocate walks the available rows oldest-modified first and spreads a requested
 * quantity over the line's bins and lots, converting to system units for the arithmetic and back
 * to display units for storage. CanShip totals a kit's unfilled quantities per item for one
 * promise date and compares them with shippable stock. The remaining methods run SQL directly
 * through the shared DB context, creating it when it is null and closing the connection
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    public class InventoryService : DataServiceAttributes<Inventory>
    {
        /// <summary>
        /// Binds the service to tblItemAvailable, keyed by IACntr.
        /// </summary>
        public InventoryService(SessionInfo session) : base(session, "tblItemAvailable", "IACntr", RecordTypeEnum.Inventory) { }
        
        /// <summary>
        /// Delete inventory
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public bool Delete(long id)
        {
            // Returns true whenever no exception occurs, even if no row matched the id.
            var cmd = "delete from [" + TableName + "] where " + IdCol + " = " + id;
            
            // DB is created lazily and kept on the service for later calls.
            if (DB == null) DB = AppSession.GetDBContext();
            try
            {

                DB.ExecNonQuery(cmd);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed whether or not the delete fails.
                DBFunc.HandleCloseConnection(DB);

            }

            return true;
        }

        public List<Inventory> GetAvailable(int itemId, int locId, RecordTypeEnum tranType, decimal uomconversion, EntityRef uom)
        {
            // The quantity type names the Inventory column that must exceed zero, e.g. OnHand for
            // a Receiver, so rows holding none of that kind are dropped.
            var qtyType = this.GetQtyTypeEnum(tranType);

            var filterFields = new List<FilterField>();
            filterFields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = itemId.ToString() });
            filterFields.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locId.ToString() });
            filterFields.Add(new FilterField { IsHidden = true, PropertyName = qtyType.ToString(), Operator = FilterOpEnum.ncGreaterThan, FilterValueArray = "0" });

            // Results are rescaled and relabelled to the caller's unit before being returned.
            return TransformAvailable(List(filterFields), uomconversion, uom);
        }

        public List<Inventory> List(int[] itemIds, int locId = 0)
        {
            var filterFields = new List<FilterField>();
            // Ids are joined with commas for an ncIn filter, e.g. {3, 7} becomes "3,7"; a locId of
            // 0 leaves location unfiltered.
            filterFields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = string.Join(",", itemIds), Operator = FilterOpEnum.ncIn });

            if (locId != 0)
            {
                filterFields.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locId.ToString() });
            }

            return List(filterFields);
        }

        public QtyTypeEnum GetQtyTypeEnum(RecordTypeEnum recordType)
        {
            // Adjustments, receivers, transfers, disassemblies and their line types check OnHand;
            // work order components depend on a company preference; every other type checks
            // Available.
            switch (recordType)
            {
                case RecordTypeEnum.Adjustment:
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.Transfer:
                case RecordTypeEnum.Disassembly:
                case RecordTypeEnum.ReceiverLineItem:
                case RecordTypeEnum.AdjustmentLineItem:
                case RecordTypeEnum.TransferLineItem:
                    return QtyTypeEnum.OnHand;

                case RecordTypeEnum.WorkOrderComponent:
                    var ds = new CompanyPrefService(this.AppSession);
                    // All company preferences are listed and read on each call, and the dynamic
                    // result is tested as a bool.
                    dynamic cp = ds.GetPrefValue(ds.List(), "CheckAvailableOnWOPick", typeof(bool));

                    if (cp)
                    {
                        return QtyTypeEnum.Available;
                    }
                    else
                    {
                        return QtyTypeEnum.AvailableAndUnavailable;
                    }
               
            }
            return QtyTypeEnum.Available;
            
        }

        /// <summary>
        /// Attempt to allocate the given quanity from available to the FillLineItem
        /// </summary>
        /// <param name="fi"></param>
        /// <param name="qty">qty in system UOM</param>
        /// <param name="available"></param>
        /// <returns>qty allocated</returns>
        public decimal Allocate(IDoc doc, FillLineItem fi, decimal qty, List<Inventory> available)
        {
            decimal allocated = 0;

            decimal uomconversion = 1;

            // A missing bin list is created so allocations can be appended to it.
            if (fi.Bins == null)
            {
                fi.Bins = new List<FillBin>();
            }

            if (doc is SalesDoc)
            {
                // Only a SalesDoc uses the line's own conversion rate, and its line must then be a
                // ShipDocLineItem; all other documents use 1.
                uomconversion = ((ShipDocLineItem)fi).UomConversionRate;
            }

            // The request is converted to system units, the arithmetic is done there, and each
            // share is converted back to display units when it is added to a bin or lot.
            decimal theqty = ConversionsHelper.GetSaveQty(uomconversion, qty);

            // Stock is consumed oldest ModifiedDate first; rows with nothing available are
            // skipped.
            foreach (var inv in available.OrderBy(o => o.RecordInfo.ModifiedDate))
            {
                
                if (inv.Available > 0)
                {
                    decimal alloc = 0;

                    // Takes the smaller of what remains and what the row offers; e.g. a need of 10
                    // against rows of 4 and 8 takes 4, then 6, and stops.
                    if (theqty > inv.Available)
                    {
                        alloc = inv.Available;
                    }
                    else
                    {
                        alloc = theqty;
                    }

                    theqty -= alloc;
                    allocated += alloc;

                    // Entries are matched on both bin and item, so several inventory rows in the
                    // same bin add into one FillBin.
                    var fillBin = fi.Bins.Where(b => b.BinRef.Id == inv.BinRef.Id && b.ItemRef.Id == inv.ItemRef.Id).FirstOrDefault();

                    if (fillBin == null)
                    {
                        fillBin = new FillBin { ItemRef = inv.ItemRef, BinRef = inv.BinRef };
                        fi.Bins.Add(fillBin);
                    }

                    // For lot-tracked lines the quantity goes on a per-lot entry inside the bin;
                    // otherwise it goes on the bin itself.
                    if (fi.TrackLotOrSerial)
                    {
                        if (fillBin.LotOrSerials == null)
                        {
                            fillBin.LotOrSerials = new List<FillLotOrSerial>();
                        }

                        var fillLot = fillBin.LotOrSerials.FirstOrDefault(i => i.LotOrSerialNo == inv.LotOrSerialNo);

                        if (fillLot == null)
                        {
                            fillLot = new FillLotOrSerial { ItemRef = fillBin.ItemRef, BinRef = fillBin.BinRef, LotOrSerialNo = inv.LotOrSerialNo, LotOrSerialRef = inv.LotOrSerialRef };
                            fillBin.LotOrSerials.Add(fillLot);
                        }

                        fillLot.Quantity += ConversionsHelper.GetDisplayQty(uomconversion, alloc);
                    }
                    else
                    {
                        fillBin.Quantity += ConversionsHelper.GetDisplayQty(uomconversion, alloc);
                    }


                }

                // Stops once the request is met; if stock runs out first, the returned amount is
                // less than requested.
                if (theqty <= 0) break;
            }

            return ConversionsHelper.GetDisplayQty(uomconversion, allocated);
        }

        internal List<Inventory> TransformAvailable(
            List<Inventory> available, 
            decimal uomconversion, 
            EntityRef uom)
        {
            // Rows are changed in place, and the same list is returned.
            foreach (var inv in available)
            {
                // A rate of 1 leaves quantities as stored.
                if (uomconversion != 1)
                {
                    ConversionsHelper.GetInventoryDisplayQuantities(inv, uomconversion);
                }
                
                // Nov2023 we now have system UOM as reference, override default if passed, ie. from SO;
                if (uom.Id != inv.UomRef.Id)
                {
                    // uom is dereferenced, so callers must pass a non-null reference.
                    inv.UomRef = uom;
                }
            }
            return available;
        }

        internal bool CanShip(KitSalesOrderLineItem kit, EntityRef location, DateTime promiseDate)
        {
            // Starts as shippable and is cleared on the first item that falls short; the result is
            // also stored on the kit.
            kit.CanShip = true;
            // Each ship-to link is paired with the kit selection that has the same item and line
            // number, keeping only links at promiseDate with a quantity-tracked item type and an
            // unfilled amount; amounts are converted to system units and summed per item, e.g.
            // unfilled 3 and 2 at rate 1 give 5.
            var totalbyitem = kit.Dates.SelectMany(d => d.ShipTos, (d, st) => new { d, st })
                .SelectMany(a => a.st.OrderLinkShipTos, (a, l) => new { a, l })
                .Join(kit.Selections, a => new { ItemId = a.l.ItemId.ToString(), LineNo = a.l.LineNo }, i => new { ItemId = i.ItemRef.Id.ToString(), LineNo = i.LineNo }, (a, i) => new { a, i })
                .Where(a => a.a.l.PromiseDate == promiseDate && ConversionsHelper.IsTrackQuantityType(a.i.ItemType) && a.a.l.QuantityUnfilled > 0)
                .Select(a => new { a.a.l.ItemId, QuantityUnfilled = ConversionsHelper.GetSaveQty(a.i.UomConversionRate, a.a.l.QuantityUnfilled) })
                .GroupBy(m => m.ItemId)
                .Select(g => new { ItemId = g.Key, QuantityUnfilled = g.Sum(h => h.QuantityUnfilled) });

            if (totalbyitem.Count() > 0)
            {
                // A null or zero location means all locations; shippable stock is summed per
                // location and item.
                var available = List(totalbyitem.Select(i => i.ItemId).ToArray(), location.IsNullOrZero() ? 0 : location.Id)
                    .GroupBy(inv => new { LocationId = inv.LocationRef.Id, ItemId = inv.ItemRef.Id })
                    .Select(g => new Inventory
                    {
                        ItemRef = new EntityRef { Id = g.Key.ItemId },
                        Shippable = g.Sum(j => j.Shippable)
                    });
                foreach (var item in totalbyitem)
                {
                    decimal shippable = 0;
                    var inventory = available.Where(i => i.ItemRef.Id == item.ItemId).FirstOrDefault();
                    // An item with no stock row counts as zero shippable.
                    if (inventory != null) { shippable = inventory.Shippable; }

                    if (shippable < item.QuantityUnfilled)
                    {
                        kit.CanShip = false;
                        break;
                    }
                }
            }
            return kit.CanShip;
        }

        public int GetLocationInventoryCount(int locid)
        {
            // Each count opens a fresh context and disposes its connection when the using block
            // ends.
            DB = this.AppSession.GetDBContext();
            using (DB.Connection)
            {
                // Counts rows whose bin belongs to the location, through the join on tblBin.
                string myexecutestring =
                string.Format("SELECT COUNT(*) AS Exp1 FROM tblItemAvailable INNER JOIN  tblBin ON tblItemAvailable.BinID = tblBin.BinID WHERE  (tblBin.LocID = {0})", locid);

                return Convert.ToInt32(DB.ExecScalar(myexecutestring));
            }
        }

        public int GetBinInventoryCount(int binid)
        {
            DB = this.AppSession.GetDBContext();
            using (DB.Connection)
            {
                string myexecutestring =
                    string.Format("SELECT COUNT(*) AS Exp1 FROM tblItemAvailable WHERE BinID  = {0}", binid);
                return Convert.ToInt32(DB.ExecScalar(myexecutestring));
            }
        }

        internal List<int> GetDocItems(int docNo, RecordTypeEnum tranType)
        {
            var result = new List<int>();

            if (DB == null) DB = AppSession.GetDBContext();
            // GROUP BY returns each item once for the given transaction type and source document.
            var cmd = string.Format("SELECT ItemLotItemID FROM tblItemLot WHERE ItemLotTxnTypeID = {0} AND ItemLotSourceID = {1} GROUP BY ItemLotItemID", (int)tranType, docNo);
            try
            {
                var rdr = DB.ExecReader(cmd);
                while (rdr.Read())
                {
                    result.Add(DBFunc.DBInt32Value(rdr, "ItemLotItemID"));
                }
            }
            finally
            {
                // The connection is closed even if reading fails.
                DBFunc.HandleCloseConnection(DB);
            }
            return result;
        }

        public List<Inventory> List(
            int? itemId,
            int? locId,
            int? binId,
            string lotser
        )
        {
            // Each null argument, or an empty lot string, adds no filter; with all of them absent
            // the list is unfiltered.
            var filterFields = new List<FilterField>();

            if (itemId != null)
            {
                filterFields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = itemId.ToString() });
            }

            if (locId != null)
            {
                filterFields.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locId.ToString() });
            }

            if (binId != null)
            {
                filterFields.Add(new FilterField { IsHidden = true, PropertyName = "BinRef.Id", FilterValueArray = binId.ToString() });
            }

            if (!string.IsNullOrEmpty(lotser))
            {
                filterFields.Add(new FilterField { IsHidden = true, PropertyName = "LotOrSerialNo", FilterValueArray = lotser });
            }

            return List(filterFields);
        }
    }
}
