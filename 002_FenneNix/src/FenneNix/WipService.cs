/*
 * Keeps a work-in-progress valuation record for a work order, disassembly or repair order line,
 * with detail rows that each point at one inventory ledger entry, and moves that accumulated value
 * back onto ledger entries. Loading reads the header first and then its details through a
 * WipDetailService. The update methods insert or update the detail for one ledger entry and
 * recompute the header value as the negated sum of all details. UpdateWip then spreads that value
 * over output entries by quantity, and UpdateDisassembly spreads the dismantled value over
 * components by standard-cost weight. Helper services are given this service's DB, so they run on
 * the same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Xml.Serialization;

namespace FenneNix
{
    /// <summary>
    /// Data service for WIP headers, with details, steps and ledger revaluation built on top of the
    /// base load and save.
    /// </summary>
    public class WipService : DataServiceAttributes<Wip>
    {
        /// <summary>
        /// Binds the service to the header table and its "Id" key column.
        /// </summary>
        public WipService(SessionInfo session) : base(session, "tblItemLotValuationWip", "Id", RecordTypeEnum.None, true) { }
        /// <summary>
        /// Loads the header by key, then loads the details whose WipId equals the header's Id and
        /// attaches them to the header.
        /// </summary>
        public override Wip Load(int id)
        {
            Wip item = base.Load(id);
            WipDetailService ds = new WipDetailService(this.AppSession);
            ds.DB = this.DB;
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "WipId", FilterValueArray = item.Id.ToString() });
            item.Details = ds.List(filters, null);
            return item;
        }
        /// <summary>
        /// Removes header rows that match DocNo and TranType, narrowed to one line or step when
        /// lineorstepid is given. The statement only touches the header table.
        /// </summary>
        public bool Delete(int docNo, RecordTypeEnum tranType, int? lineorstepid = null)
        {
            // Opens a context when none is attached, so Delete works on a fresh service.
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();

            try
            {
                String sql = String.Format(" delete from tblItemLotValuationWip where DocNo = {0} and TranType = {1}", docNo, (int)tranType);
                if (lineorstepid != null)
                    sql += String.Format(" and [LineNoOrStepId] = {0}", lineorstepid.Value);
                this.DB.ExecNonQuery(sql);
                return true;
            }
            finally
            {
                // Runs on both success and exception, so the connection is handled even if the
                // delete throws. True is returned whenever no exception occurs.
                DBFunc.HandleCloseConnection(DB);
            }
        }
        /// <summary>
        /// Looks up the header for a document, and for one line or step when lineorstepid is given.
        /// A null lineorstepid adds no line filter at all.
        /// </summary>
        public Wip Load(int docNo, RecordTypeEnum tranType, int? lineorstepid)
        {
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = docNo.ToString() });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = String.Format("{0}", (int)tranType) });
            if (lineorstepid != null)
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "LineNoOrStepId", FilterValueArray = lineorstepid.Value.ToString() });
            Wip item = this.Load(filters);
            // An Id of 0 means no header matched. Details are only read for a found header, and
            // callers use the same Id check to decide whether to create one.
            if (item.Id != 0)
            {
                WipDetailService ds = new WipDetailService(this.AppSession);
                ds.DB = this.DB;
                // The header filters are cleared first; otherwise DocNo and TranType would also be
                // applied to the detail query.
                filters.Clear();
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "WipId", FilterValueArray = item.Id.ToString() });
                item.Details = ds.List(filters, null);
            }
            return item;
        }
        /// <summary>
        /// Creates a header for a whole work order with no line or step. It returns the saved
        /// entity, whose Id later calls depend on.
        /// </summary>
        public Wip Create(WorkOrderBase doc)
        {
            Wip item = new Wip() { DocNo = doc.DocNo, TranType = doc.TranType, MovementStartDate = doc.Date, ItemRef = doc.ItemRef };
            return this.Save(item);
        }
        /// <summary>
        /// Creates one header per repair order line. Setting LineNoOrStepId to the line number lets
        /// CloseRepairOrderItem find it again by line.
        /// </summary>
        public Wip Create(RepairOrder doc, RepairOrderLineItem ROI)
        {
            Wip item = new Wip()
            {
                DocNo = doc.DocNo,
                TranType = doc.TranType,
                MovementStartDate = doc.Date,
                ItemRef = ROI.ItemRef,
                LineNoOrStepId = ROI.LineNo
            };
            return this.Save(item);
        }
        #region RequireUpdateWip
        /// <summary>
        /// A ledger entry with TranType WorkOrder or Disassembly and Ref1 == 0 is treated as the
        /// finished output. Any other entry is recorded as a detail. When afterDelete is true, no
        /// detail is written, but the header is still recomputed and the value redistributed.
        /// </summary>
        public void UpdateWip(IDoc doc, Wip wip, InventoryLedger ledger, bool afterDelete = false)
        {
            WipDetailService dds = new WipDetailService(this.AppSession);
            dds.DB = this.DB;
            if (!((ledger.TranType == RecordTypeEnum.WorkOrder || ledger.TranType == RecordTypeEnum.Disassembly) && ledger.Ref1 == 0) && !afterDelete)
            {
                // Matches by ledger Id, so repeated calls for the same entry update its detail
                // instead of adding a duplicate.
                WipDetail dtl = wip.Details.Where(l => l.InventoryLedgerId == ledger.Id).FirstOrDefault();
                if (dtl == null)
                {
                    dtl = new WipDetail();
                    dtl.InventoryLedgerId = ledger.Id;
                    dtl.WipId = wip.Id;
                    wip.Details.Add(dtl);
                }
                dtl.MovementStartDate = ledger.MovementStartDate;
                dtl.ValueAmount      = ledger.ValueAmount;
                dtl.Quantity = ledger.Quantity;
                dds.Save(dtl);
            }
            // Consumed components carry negative values, so negating the sum gives a positive WIP.
            // For example, details of -30 and -20 give a WIP value of 50.
            wip.ValueAmount = -wip.Details.Sum(v => v.ValueAmount);
            this.Save(wip);            
            InventoryLedgerService lds = new InventoryLedgerService(this.AppSession);
            lds.DB = this.DB;
            // The cast requires doc to be a WorkOrder instance; any other IDoc throws
            // InvalidCastException here.
            var tWorkOrder = (WorkOrder)doc;

            if ((ledger.TranType == RecordTypeEnum.WorkOrder || ledger.TranType == RecordTypeEnum.Disassembly) && ledger.Ref1 == 0)
            {
                // Takes the output's share of the WIP by quantity, and uses 0 instead of dividing
                // by a zero work order quantity. For example, WIP 50, order quantity 10 and ledger
                // quantity -4 give 50 * |-4/10| = 20.
                if (tWorkOrder.Quantity == 0)
                    ledger.ValueAmount = 0;
                else
                    ledger.ValueAmount = wip.ValueAmount * Math.Abs(ledger.Quantity / tWorkOrder.Quantity);
                lds.Save(ledger);
                lds.UpdateValueAmounts(ledger);
            }
            else
            {
                // When a component changed, every entry GetStack returns for this document is
                // revalued by the same quantity ratio against the current WIP total.
                foreach (InventoryLedger component in lds.GetStack(null, "", null, doc.DocNo, doc.TranType, 0, null, null, false, false))
                {

                    component.ValueAmount = tWorkOrder.Quantity == 0 ? 0 : wip.ValueAmount * Math.Abs(component.Quantity / tWorkOrder.Quantity);
                    lds.Save(component);
                    lds.UpdateValueAmounts(component);
                }
            }
        }
        /// <summary>
        /// Variant for disassembly documents. Detail rows get only date and quantity here, and
        /// value is distributed from the dismantled item to the components. Returns the stack of
        /// ledger entries with their new values.
        /// </summary>
        public List<InventoryLedger> UpdateDisassembly(IDoc doc, Wip wip, InventoryLedger ledger, bool afterDelete=false)
        {
            try
            {
                WipDetailService dds = new WipDetailService(this.AppSession);
                dds.DB = this.DB;		
                if(!(ledger.TranType==RecordTypeEnum.Disassembly && ledger.Ref1==0) && !afterDelete)
                {
                    WipDetail dtl = wip.Details.Where(l => l.InventoryLedgerId == ledger.Id).FirstOrDefault();
                    if (dtl == null)
                    {
                        dtl = new WipDetail();
                        dtl.InventoryLedgerId = ledger.Id;
                        dtl.WipId = wip.Id;
                        wip.Details.Add(dtl);
                    }
                    dtl.MovementStartDate = ledger.MovementStartDate;
                    dtl.Quantity=ledger.Quantity;
                    dds.Save(dtl);
                }
                InventoryLedgerService lds = new InventoryLedgerService(this.AppSession);
                lds.DB = this.DB;
                // The dismantled source entry (Ref1 == 0) sets the WIP value in memory. The header
                // is not saved by this method.
                if (ledger.TranType==RecordTypeEnum.Disassembly && ledger.Ref1==0)
                    wip.ValueAmount =ledger.ValueAmount;
                List<InventoryLedger> components = lds.GetStack(null, "", null, doc.DocNo, doc.TranType, null, null, null, false, false);
                // The Ref1 == 0 entries are the dismantled item; their negated value is the amount
                // to spread. For example, a source entry of -100 gives 100.
                var totalDismantled = -components.Where(s => s.Ref1==0).Select(s => s.ValueAmount).Sum();
                if (totalDismantled != 0)
                {
                    // Holds whatever part of totalDismantled has not been handed out yet, so the
                    // last component can absorb rounding.
                    decimal toEvenOut = totalDismantled;
                    bool stdcostusage = false;
                    if (components.Count() != 0)
                    {
                        Disassembly disDoc = (Disassembly)doc;
                        // Planned total is the sum of quantity times standard cost. Components are
                        // matched to disassembly steps by item Id, and by step Id against the
                        // ledger entry's Ref1.
                        decimal totalPlanned = disDoc.Steps.SelectMany(s => s.Components, (s, c) => new { s, c }).Join(components.Where(x => x.Ref1 != 0), x => new { x.c.ItemRef.Id, StepRef = x.s.StepRef.Id }, y => new { y.ItemRef.Id, StepRef = y.Ref1 }, (x, y) => y.Quantity * x.c.StdCost).Sum();
                        // If every matched standard cost is zero, quantities are used as weights
                        // instead, and stdcostusage makes each unit weigh 1 below.
                        if (totalPlanned == 0)
                        {
                            totalPlanned = disDoc.Steps.SelectMany(s => s.Components, (s, c) => new { s, c }).Join(components.Where(x => x.Ref1 != 0), x => new { x.c.ItemRef.Id, StepRef = x.s.StepRef.Id }, y => new { y.ItemRef.Id, StepRef = y.Ref1 }, (x, y) => y.Quantity).Sum();
                            stdcostusage = true;
                        }
                        if (totalPlanned != 0)
                        {
                            // Only components that also have a WIP detail row take part. Each gets
                            // its quantity and weight.
                            var joinList = disDoc.Steps.SelectMany(s => s.Components, (s, c) => new { s, c }).Join(components, x => new { x.c.ItemRef.Id, StepRef = x.s.StepRef.Id }, y => new { y.ItemRef.Id, StepRef = y.Ref1 }, (x, y) => new { x, y }).Join(wip.Details.Where(z => z.InventoryLedgerId != null), x => x.y.Id, d => d.InventoryLedgerId.Value, (x, d) => new
                            {
                                x.y.Id,
                                CompQty = x.y.Quantity,
                                StdCost = stdcostusage == true ? 1 : x.x.c.StdCost
                            });
                            // Counting toward lcnt marks the last component, which receives the
                            // leftover so the shares add up exactly to totalDismantled.
                            int cnt = 0;
                            int lcnt = joinList.Count();
                            foreach (var comp in joinList)
                            {
                                // For example, 100 to spread and a planned total of 80 give a
                                // component of quantity 2 at cost 10 the amount 100 * (20 / 80) =
                                // 25.
                                decimal newamt = totalDismantled * ((comp.CompQty * comp.StdCost) / totalPlanned);
                                toEvenOut = toEvenOut - newamt;
                                cnt = cnt + 1;
                                if (cnt == lcnt)
                                {
                                    if (toEvenOut != 0)
                                        newamt = newamt + toEvenOut;
                                }
                                // Writes only the ValueAmount column for that row, then mirrors
                                // the value into the in-memory entry so the returned list matches.
                                lds.UpdateSingle(comp.Id, newamt, "ValueAmount");
                                var getledger = components.Where(s => s.Id == comp.Id).FirstOrDefault();
                                if (getledger != null)
                                {
                                    getledger.ValueAmount = newamt;
                                    lds.UpdateValueAmounts(getledger);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With nothing to spread, all component entries (Ref1 != 0) are set to 0 in a
                    // single update. The loop below then zeroes every entry in the list in memory,
                    // including the Ref1 == 0 ones.
                    var getledgerids = components.Where(s => s.Ref1 != 0).Select(s => s.Id).ToArray();
                    int countrow = getledgerids.Count();
                    if (countrow != 0)
                    {
                        String up = " update tblItemLotValuation set ValueAmount=0 where id in (" + String.Join(",", getledgerids) + ")";
                        this.DB.ExecNonQuery(up);
                        foreach (InventoryLedger component in components)
                        {
                            component.ValueAmount = 0;
                            lds.UpdateValueAmounts(component);
                        }
                    }
                }
                return components;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
        #endregion

        /// <summary>
        /// Makes sure a WIP header exists for the document, creating one when the lookup returns Id
        /// 0. It then records the step's date and quantity.
        /// </summary>
        public void UpdateWipStep(WorkOrderBase doc, WorkOrderStep step, int oldBin, decimal qty)
        {
            Wip wip = this.Load(doc.DocNo, doc.TranType,null);
            if (wip.Id == 0)
            {
                wip = this.Create(doc);
            }
            WipStepService wipStepService = new WipStepService(this.AppSession);
            WipStep p = wipStepService.Load(wip.Id,step.Id);
            // A new step record gets its bin, step and header links. An existing one keeps them
            // and only has its date and quantity replaced.
            if (p.Id == 0)
            {
                p.BinId = oldBin;
                p.WOPId = step.Id;
                p.ValWipId = wip.Id;
            }
            // The step must have a StartDateTime; reading Value on a null one throws
            // InvalidOperationException.
            p.MovementDate = step.StartDateTime.Value;
            p.Quantity = qty;
            wipStepService.Save(p);
        }
        /// <summary>
        /// Same detail upsert and header recompute as UpdateWip, but nothing is redistributed to
        /// ledger entries.
        /// </summary>
        public void UpdateWipRepairOrder(RepairOrderLineItem ROI, Wip wip, InventoryLedger ledger, bool afterDelete = false)
        {
            WipDetailService dds = new WipDetailService(this.AppSession);
            dds.DB = this.DB;
            if (!afterDelete)
            {
                WipDetail dtl = wip.Details.Where(l => l.InventoryLedgerId == ledger.Id).FirstOrDefault();
                if (dtl == null)
                {
                    dtl = new WipDetail();
                    dtl.InventoryLedgerId = ledger.Id;
                    dtl.WipId = wip.Id;
                    wip.Details.Add(dtl);
                }
                dtl.MovementStartDate = ledger.MovementStartDate;
                dtl.ValueAmount = ledger.ValueAmount;
                dtl.Quantity = ledger.Quantity;                
                dds.Save(dtl);
            }
            wip.ValueAmount = -wip.Details.Sum(v => v.ValueAmount);
            this.Save(wip);
        }
        /// <summary>
        /// On closing a repair line, the line's WIP value is posted as a value adjustment onto the
        /// repaired item's base ledger entry. The method stops right after the status update for
        /// customer return-and-repair lines.
        /// </summary>
        public void CloseRepairOrderItem(RepairOrder RO,RepairOrderLineItem ROI)
        {
            var ledgerService = new InventoryLedgerService(this.AppSession);
            ledgerService.UpdateStatus(RO, ROI,false);
            if (ROI.RepairType==RepairTypeEnum.ReturnAndRepairForCustomer)
                return;
            Wip wip = this.Load(RO.DocNo, RO.TranType, ROI.LineNo);
            // The shared DB is assigned after UpdateStatus has already run, so that call uses the
            // service's own context.
            ledgerService.DB = this.DB;
            List<FilterField> filters = new List<FilterField>();
            InventoryLedger bledger = null;
            // Internal orders look up the base entry by item, lot or serial, and bin. External
            // orders narrow that lookup to the linked document when one exists.
            if (RO.IsInternal)
            {
                bledger = ledgerService.GetStack(ROI.ItemRef.Id, ROI.LotOrSerialNo, ROI.BinRef.Id).FirstOrDefault();
            }
            else
            {
                filters.Clear();
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "RecordType", FilterValueArray = String.Format("{0}", (int)RecordTypeEnum.RepairOrderLineItem) });
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "RepairOrderLineRef.Id", FilterValueArray = ROI.Id.ToString() });
                var IROLD = new RepairOrderLineItemLinkedDocService(this.AppSession);
                IROLD.DB = this.DB;
                var RD = IROLD.List(filters, null).FirstOrDefault();
                if (RD == null)
                {
                    bledger = ledgerService.GetStack(ROI.ItemRef.Id, ROI.LotOrSerialNo, ROI.BinRef.Id).FirstOrDefault();
                }
                else
                    bledger = ledgerService.GetStack(ROI.ItemRef.Id, ROI.LotOrSerialNo, ROI.BinRef.Id, RD.DocNo, RD.RecordType).FirstOrDefault();
            }
            if (bledger != null)
            {
                FillLotOrSerialService fillSvc = new FillLotOrSerialService(this.AppSession);
                // Resolves a service for the base entry's record type. It is used later to load
                // the source record behind bledger.TableId.
                dynamic ts = DataServiceHelper.GetService(bledger.RecordType, this.AppSession);
                FillBinService bService = new FillBinService(this.AppSession);
                ts.DB = this.DB;                
                var ledgersrc = new InventoryLedgerSourceOrUseService(this.AppSession);
                ledgersrc.DB = this.DB;                
                filters.Clear();
                FillBinBase fillbin = null;
                InventoryLedger ledger = null;
                InventoryLedgerSourceOrUse InvSourceOrUse=null;
                // The fill record type follows the base entry: a lot or serial fill, or a bin
                // fill, for this repair order, item, line and bin.
                if (bledger.RecordType == RecordTypeEnum.FillLotOrSerial)
                {
                    fillbin = fillSvc.List(RecordTypeEnum.RepairOrder, RO.DocNo, ROI.ItemRef.Id, ROI.LineNo, 0, 0, ROI.BinRef.Id, ROI.LotOrSerialNo).FirstOrDefault();
                }
                else
                    fillbin = bService.List(RecordTypeEnum.RepairOrder, RO.DocNo, ROI.ItemRef.Id, ROI.LineNo,0,0, ROI.BinRef.Id).FirstOrDefault();
                
                // With no fill on record, a zero-quantity bin fill is saved for the line. For lot
                // or serial items, it is copied into a FillLotOrSerial with Id reset to 0, so the
                // save inserts a new row that the adjustment's TableId then points to.
                if (fillbin == null)
                {
                    FillBin cFill = new FillBin()
                    {
                        ItemRef = ROI.ItemRef,
                        DocNo = RO.DocNo,
                        TranType = RO.TranType,
                        Quantity = 0,
                        RecordType = RecordTypeEnum.FillBin,
                        Ref1 = ROI.LineNo,
                        Ref2 = 0,
                        Ref3 = 0,
                        Date = RO.Date,
                        BinRef = ROI.BinRef
                    };
                    int TblId=0;
                    bService.DB = this.DB;
                    cFill = bService.Save(cFill);
                    TblId = cFill.Id;
                    if (bledger.RecordType == RecordTypeEnum.FillLotOrSerial)
                    {
                        FillLotOrSerial cFill1 = new FillLotOrSerial();                        
                        ReflectionHelper.CopyCommonProperties<FillBin, FillLotOrSerial>(cFill, cFill1);
                        cFill1.LotOrSerialNo = ROI.LotOrSerialNo;
                        cFill1.LotOrSerialRef = ROI.LotOrSerialRef;
                        cFill1.Id = 0;
                        fillSvc.DB = this.DB;
                        cFill1 = fillSvc.Save(cFill1);
                        TblId = cFill1.Id;
                    }
                    ledger= new InventoryLedger()
                    {
                        IsValueAdj = true,
                        TableId = TblId,
                        RecordType = bledger.RecordType,
                        MovementStartDate = ROI.ReceivedDate ?? RO.Date,
                        PostingDate = ROI.ClosedDate,                        
                    };
                }
                else
                {
                    filters.Clear();
                    filters.Add(new FilterField() { IsHidden = true, PropertyName = "RecordType", FilterValueArray = String.Format("{0}", (int)fillbin.RecordType) });
                    filters.Add(new FilterField() { IsHidden = true, PropertyName = "TableId", FilterValueArray = fillbin.Id.ToString() });
                    // An existing fill reuses its ledger entry, found by RecordType and TableId,
                    // and creates a new one when none is found.
                    ledger = ledgerService.Load(filters);
                    if (ledger.Id == 0)
                    {
                        ledger = new InventoryLedger()
                        {                            
                            IsValueAdj = true,
                            TableId = fillbin.Id,
                            RecordType = bledger.RecordType,
                            MovementStartDate = ROI.ReceivedDate ?? RO.Date,
                            PostingDate = ROI.ClosedDate
                        };
                    }

                    filters.Clear();
                    // Finds the source-or-use link whose SourceId is this adjustment entry, so it
                    // can be updated instead of duplicated.
                    filters.Add(new FilterField() { IsHidden = true, PropertyName = "SourceId", FilterValueArray = ledger.Id.ToString() });  
                     InvSourceOrUse = ledgersrc.Load(filters);

                }
     
                var beledger = ts.Load(bledger.TableId);
                // The adjustment carries the whole WIP value of the repair line.
                ledger.ValueAmount = wip.ValueAmount;
                ledgerService.Save(ledger);

                if (InvSourceOrUse == null || InvSourceOrUse.Id == 0)
                {
                    InvSourceOrUse = new InventoryLedgerSourceOrUse();
                }
                // Links the adjustment as the source and the base entry as the use, with quantity
                // 0 and an amount equal to the adjustment value.
                InvSourceOrUse.SourceId = ledger.Id;
                InvSourceOrUse.UseId = bledger.Id;
                InvSourceOrUse.Quantity = 0;
                InvSourceOrUse.Amount = ledger.ValueAmount;
                ledgersrc.Save(InvSourceOrUse);
                // Drops adjustments that carry the base entry's own TableId and RecordType, then
                // adds the current one. The loaded source record must be a FillBinBase for the
                // cast below.
                bledger.ValueAdjustments.RemoveAll(r => r.TableId == bledger.TableId && r.RecordType == bledger.RecordType);

                bledger.ValueAdjustments.Add(ledger);
                ledgerService.ReactToSourceInsertOrUpdate(bledger, (FillBinBase)beledger, false);              
            }
        }
    }
}
