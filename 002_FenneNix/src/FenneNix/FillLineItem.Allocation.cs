/*
 * Builds the bin and lot/serial breakdown of a fill line item and gathers the inventory rows it
 * can draw from. GetInventory collects candidate Inventory rows for an item, first from ledger
 * stacks tied to a linked or dependency document (only in SaaS or debug mode), then from the
 * general inventory list. For adjustments it also removes ledger movements recorded since a given
 * date. Allocate then consumes such a list in date order and fills Bins, merging into existing
 * FillBin and FillLotOrSerial entries. AddBinsToLineItem instead puts the whole quantity into the
 * default bin.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public partial class FillLineItem : LineItem
    {





        

        
        /// <summary>
        /// Takes up to qty from the available rows, adds it to Bins (or to lot/serial entries when
        /// tracked) and returns the amount placed; for example 10 requested from rows holding 6 and
        /// 8 places 6 then 4 and returns 10, while rows holding 3 and 4 return 7.
        /// </summary>
        internal decimal Allocate(IDoc doc, decimal qty, List<Inventory> available,SessionInfo session)
        {
            decimal ret = 0;
            if (Bins==null)
            {
                Bins = new List<FillBin>();
            }

            // For adjustments the sign is flipped, so a negative adjustment quantity becomes a
            // positive amount to allocate. A positive one leaves remqty at or below zero, which
            // skips the loop and returns 0.
            bool isAdj = doc.TranType == RecordTypeEnum.Adjustment;
            decimal remqty = qty;
            remqty = remqty * (isAdj ? -1 : 1);
            if (remqty > 0)
            {
                // Rows are taken oldest first: by expiration date when lots or serials are
                // tracked, otherwise by the record's modified date.
                IEnumerable<Inventory> allBins = available.AsEnumerable().OrderBy(o=>TrackLotOrSerial?o.ExpirationDate:o.RecordInfo.ModifiedDate); // FIFO
                foreach (Inventory inv in allBins)
                {
                    decimal qtyAv = GetInventoryQuantity(doc, inv, session, -1);
                    // Rows with zero or negative quantity are skipped and never touch Bins.
                    if (qtyAv > 0 ) // Pending refund if negative
                    {
                        
                        decimal allocQty;
                        // allocQty is the smaller of what is still needed and what this row holds,
                        // so remqty never goes below zero here.
                        if (remqty > qtyAv)
                        {
                            allocQty = qtyAv;
                        }
                        else
                        {
                            allocQty = remqty;                            
                        }
                        remqty = remqty - allocQty;
                        ret += allocQty;

                        if (allocQty >= 0)
                        {
                            // Bins are keyed by bin id plus item id, so repeated calls or several
                            // rows in the same bin accumulate into one FillBin.
                            FillBin newbin = Bins.Where(b => b.BinRef.Id == inv.BinRef.Id
                            && b.ItemRef.Id == inv.ItemRef.Id)
                                    .FirstOrDefault();                                
                                            
                            if(newbin==null)
                            {
                                newbin = new FillBin()
                                {
                                    ItemRef = inv.ItemRef,
                                    BinRef = inv.BinRef,
                                };
                                Bins.Add(newbin);
                            }
                            // With lot/serial tracking only the lot entry's Quantity grows; the
                            // parent FillBin's own Quantity is left unchanged.
                            if (TrackLotOrSerial)
                            {
                                if (newbin.LotOrSerials == null)
                                {
                                    newbin.LotOrSerials = new List<FillLotOrSerial>();
                                }

                                // Lot entries are matched by lot/serial number within the bin, so
                                // two rows with the same number in one bin merge.
                                FillLotOrSerial newlotbin = newbin.LotOrSerials.Where(i =>
                                    i.LotOrSerialNo == inv.LotOrSerialNo).FirstOrDefault();

                                if (newlotbin == null)
                                {
                                    newlotbin = new FillLotOrSerial()
                                    {
                                        ItemRef = newbin.ItemRef,
                                        BinRef = newbin.BinRef,
                                        LotOrSerialNo = inv.LotOrSerialNo,
                                        LotOrSerialRef = inv.LotOrSerialRef,
                                    };
                                    newbin.LotOrSerials.Add(newlotbin);
                                }
                                // The sign is restored, so adjustment bins hold negative
                                // quantities matching the original negative request.
                                newlotbin.Quantity += (allocQty * (isAdj ? -1 : 1));

                            }
                            else
                            {
                                newbin.Quantity += (allocQty * (isAdj ? -1 :1));

                            }


                        }
                    }
                    // Stops once the request is satisfied, leaving later rows untouched.
                    if (remqty <= 0 )
                        break;

                }
            }
            // The result can be less than qty when the rows hold too little; callers compare it
            // with the request.
            return ret;
        }

        /// <summary>
        /// Adds one FillBin holding the full display quantity in the line's default bin, negated
        /// when isQtyAdjustment is set.
        /// </summary>
        internal void AddBinsToLineItem(decimal displayquantity, bool isFrom = false,
            bool isQtyAdjustment=false)
        {
            int DefBinId = DefaultBinId;
            // The receiving side of a transfer line (isFrom false) goes to the transfer's default
            // destination bin; the sending side uses DefaultBinId.
            if (!isFrom && this is TransferLineItem)
            {
                DefBinId = ((TransferLineItem)this).DefaultToBinId;
            }

            FillBin bin = new FillBin()
            {
                BinRef = new EntityRef() { Id = DefBinId },
                Quantity = displayquantity * (isQtyAdjustment ? -1 : 1),
                ItemRef = ItemRef,
                IsFrom = isFrom
            };
            // Any bins added earlier are kept and the new bin is appended, except for work order
            // components below.
            if(Bins==null)
            {
                Bins = new List<FillBin>();
            }
            Bins.Add(bin);
            // A work order component ends up with exactly this one bin, because Bins is replaced
            // by a fresh list and any earlier entries are dropped.
            if(this is WorkOrderComponent)
            {
                Bins = new List<FillBin>();
                Bins.Add(bin);
            }
        }

        /// <summary>
        /// Returns inventory rows for the item at the location, with source-linked bins first,
        /// followed by any other rows not already present. For adjustments, movements since
        /// fromDate are removed, and all quantities are converted to the line's unit when its rate
        /// is not 1.
        /// </summary>
        internal List<Inventory> GetInventory(SessionInfo session, DBConn db,RecordTypeEnum tranType,
            int? itemId, int? locId, int? binId, string lotser,DateTime fromDate)
        {
            
            InventoryService invser = new InventoryService(session);
            invser.DB = db;
            InventoryLedgerService invdser = new InventoryLedgerService(session);
            invdser.DB = db;
            List<InventoryLedger> invs = new List<InventoryLedger>();

            
            List<Inventory> listing = new List<Inventory>();

            // Ledger stacks from linked documents are read only in SaaS or debug mode; otherwise
            // invs stays empty and only the general listing is used.
            if(SystemVariables.IsSaaS || SystemVariables.IsDebug)
            {
                if(tranType==RecordTypeEnum.CustomerReturn)
                {
                    // A customer return line must be an OrderFillLineItem, since the cast throws
                    // otherwise. Its stack is read from the linked document line when a DocNo is
                    // set. itemId.Value throws when itemId is null.
                    OrderFillLineItem linfo=(OrderFillLineItem)this;
                    if(linfo.LinkedInfo!=null && linfo.LinkedInfo.DocNo!=0)
                    {
                        invs.AddRange(invdser.GetStack(itemId.Value, "", null,
                            linfo.LinkedInfo.DocNo, 
                            linfo.LinkedInfo.TranType,
                            null,null,linfo.LinkedInfo.LineNo,true,true));
                    }

                }
                else if((tranType==RecordTypeEnum.WorkOrder && this is WorkOrderComponent) ||
                        this is ShipDocLineItem
                        )
                {
                    DependencyAllocationService dalser = new DependencyAllocationService(session);
                    dalser.DB = db;
                    DependencyService dser = new DependencyService(session);
                    dser.DB = db;

                    // The allocation is looked up under the shipping-document record type unless
                    // this is a work order component on a work order.
                    RecordTypeEnum ltranType = RecordTypeEnum.ShipDocLineItem;
                    if(tranType==RecordTypeEnum.WorkOrder && this is WorkOrderComponent)
                    {
                        ltranType = RecordTypeEnum.WorkOrderComponent;
                    }
                    DependencyAllocation dal = dalser.Load(this.Id, ltranType);
                    if(dal!=null && dal.Id!=0)
                    {
                        // Of the dependency's allocations, only those from work orders and
                        // receivers provide source stacks.
                        IEnumerable<DependencyAllocation> dals=dser.Load(dal.DependencyId)
                            .Allocations.Where(t => 
                            t.TranType == RecordTypeEnum.WorkOrder ||
                            t.TranType==RecordTypeEnum.Receiver);
                        foreach(DependencyAllocation al in dals)
                        {
                            
                            // Receivers pass LineNoOrStepId in the line-number argument position,
                            // while work orders pass it two positions earlier.
                            if(al.TranType==RecordTypeEnum.Receiver)
                            {
                                    invs.AddRange(invdser.GetStack(itemId.Value, "", null, al.DocNo, al.TranType, null, null,
                                    al.LineNoOrStepId, true, true));
                            }
                            else
                            {
                                invs.AddRange(invdser.GetStack(itemId.Value, "", null, al.DocNo, al.TranType, 
                                    al.LineNoOrStepId, null, null, true, true));
                            }

                        }
                    }
                }
            }
            
            
            // Each distinct item, bin and lot/serial combination from the stacks is listed once at
            // locId, so those rows lead the list.
            if (invs.Count>0)
            {
                var grps=invs.GroupBy(s => new { ItemId = s.ItemRef.Id, BinId = s.BinRef.Id, LotSer = s.LotOrSerialNo})
                    .Select(g => new { g.Key.ItemId, g.Key.BinId, g.Key.LotSer, Count = g.Count() });
                foreach (var g in grps)
                {
                    listing.AddRange(invser.List(g.ItemId,locId,g.BinId, g.LotSer));
                }
            }
            // The general listing is appended, skipping any row whose Id is already present, so
            // nothing appears twice.
            listing.AddRange(invser.List( itemId, locId, binId, lotser).Where(i=>!listing.Select(x=>x.Id).Contains(i.Id)));

            // Adjustments remove the movements recorded since fromDate from the matching listed
            // rows.
            if (tranType==RecordTypeEnum.Adjustment)
            {
                CompanyPrefService prefser = new CompanyPrefService(session);
                LocationService locser = new LocationService(session);
                locser.DB = db;
                BinService binser = new BinService(session);
                binser.DB = db;

                List<FilterField> filters = new List<FilterField>();
                // Both preferences default to true; they are passed to ComputeDeterminedQuantity
                // to decide how RMA and in-transit stock count toward availability.
                dynamic rma = prefser.GetPrefValue("RMA_In_Avail", typeof(bool),true);
                dynamic intran = prefser.GetPrefValue("InTran_In_Avail", typeof(bool), true);
                    Location lc = locser.Load((int)locId);
                // Ledger movements for this item, lot/serial and bin at the location from fromDate
                // on, with no end date.
                List<InventoryLedger> ledgerEntries = invdser.GetStackMovementDetail(ItemRef.Id,lotser,binId, fromDate,null , locId);
                    if (ledgerEntries.Count()>0)
                        {
                            // Bins are fetched with an ncIn filter on Id against the comma-joined
                            // bin ids of the movements. Their locations are then fetched the same
                            // way using the bins' location ids.
                            filters.Add(new FilterField() { IsHidden = true,PropertyName = "Id",
                                Operator=FilterOpEnum.ncIn,
                                FilterValueArray=string.Join(",",ledgerEntries.Select(i=>i.BinRef.Id))});
                            List<Bin> bins = binser.List(filters);
                            filters.Clear();

                            filters.Add(new FilterField()
                            {
                                IsHidden = true,
                                PropertyName = "Id",
                                Operator = FilterOpEnum.ncIn,
                                FilterValueArray = string.Join(",", bins.Select(i => i.LocationRef.Id))
                            });
                            List<Location> allow = locser.List(filters);
                            // Each movement is joined to its bin and location and grouped by item,
                            // bin, lot/serial and combined availability (location and bin both
                            // available). Each group's quantity fields are summed into one
                            // Inventory.
                            IEnumerable<Inventory> moves = ledgerEntries.Join(bins,s=>s.BinRef.Id,b=>b.Id,
                                (s,b)=>new { s,b}).Join(allow,a=>a.b.LocationRef.Id,l=>l.Id,
                                (a,l)=>new {a,l})
                                .GroupBy(x=>new {x.a.s.ItemRef,x.a.s.BinRef,x.a.s.LotOrSerialNo,Available=x.l.IsAvailable && x.a.b.IsAvailable},
                                    x=>x.a.s)
                                .Select(g => new Inventory { ItemRef = g.Key.ItemRef, BinRef = g.Key.BinRef, LotOrSerialNo = g.Key.LotOrSerialNo,
                                    NetMovement = g.Sum(s => s.Quantity),  
                                    InTransit = g.Sum(s => s.InTransit),
                                    InProduction = g.Sum(s => s.InProduction),
                                    PendingReturn = g.Sum(s => s.PendingReturn),
                                    Committed = g.Sum(s => s.Committed),
                                    Allocated = g.Sum(s => s.Allocated),
                                    IsAvailable =g.Key.Available});

                        foreach(Inventory x in moves)
                        {
                            // Derived quantities such as Available, Owned and OnHand are computed
                            // for the summed movement before they are subtracted.
                            x.ComputeDeterminedQuantity(rma ,intran);
                            // Movements with no listed row for the same bin, item and lot/serial
                            // are ignored.
                            Inventory y = listing.Where(l => l.BinRef.Id == x.BinRef.Id
                                && l.ItemRef.Id == x.ItemRef.Id
                                && l.LotOrSerialNo == x.LotOrSerialNo).FirstOrDefault();
                            if(y!=null)
                            {
                                // Every quantity field of the listed row is reduced by the
                                // matching summed movement, for example OnHand 50 minus a movement
                                // of 12 gives 38.
                                y.NetMovement = y.NetMovement + (-(x.NetMovement));
                                y.InTransit = y.InTransit + (-(x.InTransit));
                                y.InProduction = y.InProduction + (-(x.InProduction));
                                y.PendingReturn = y.PendingReturn + (-(x.PendingReturn));
                                y.Committed = y.Committed + (-(x.Committed));
                                y.Allocated = y.Allocated + (-(x.Allocated));
                                y.Available = y.Available + (-(x.Available));
                                y.Unavailable = y.Unavailable + (-(x.Unavailable));
                                y.Owned = y.Owned + (-(x.Owned));
                                y.Shippable = y.Shippable + (-(x.Shippable));
                                y.OnHand = y.OnHand + (-(x.OnHand));

                            }
                        
                        
                        }
                        }
            }
            // Rates other than 1 convert every row, including the adjusted ones, to display
            // quantities in the line's unit.
            if(UomConversionRate!=1)
            {
                foreach(Inventory inv in listing)
                {
                    ConversionsHelper.GetInventoryDisplayQuantities(inv, UomConversionRate);
                }
            }
            return listing;
        }
    }
}
