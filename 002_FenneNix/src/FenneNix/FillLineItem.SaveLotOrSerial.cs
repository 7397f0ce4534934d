/*
 * Saves the lot or serial allocations of a fill line item and keeps the quantities above them in
 * step: a lot row is stored, then its fill bin's quantity is reset from the lot rollup, then the
 * line item's quantity from the bin rollup. On the way in, quantities are multiplied by a
 * transaction-type factor and converted with the UOM rate to stored units. On the way out, they go
 * back to display units. Every service in one save gets the caller's DBConn. ChangeLocation maps
 * filled bins onto bins of a new location by name and merges bins that land together into the
 * first one, then re-saves its lots through SaveFillLotOrSerial. The private helpers choose record
 * types and run document-specific validation, recalculation, after-save and dependency steps based
 * on the runtime type of the document and of this line.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Linq;

namespace FenneNix
{

    public partial class FillLineItem : LineItem
    {
        #region "Methods"

        /// <summary>
        /// Takes fBinLot in display units and returns it, or the consolidated object, with Quantity
        /// back in display units. Along the way it writes the lot master, fill bin, fill lot row
        /// and line item quantity. When uniquenessChecked is false, a new row that matches an
        /// existing one is merged into it before saving.
        /// </summary>
        internal DocFillLotOrSerial SaveFillLotOrSerial(SessionInfo session, DBConn db,
            IDoc doc, DocFillLotOrSerial fBinLot, string[] excludedProperties = null,
            bool populateStruc = false, bool uniquenessChecked = true)
        {
            // The service is chosen by GetRecordType and is only used at the end to write the line
            // item's Quantity.
            var service = DataServiceHelper.GetService(GetRecordType(doc), session);

            FillBinService fBinService = new FillBinService(session);

            FillLotOrSerialService fBinlotService = new FillLotOrSerialService(session);

            LotOrSerialService lotService = new LotOrSerialService(session);

            // Each service gets the caller's db so every load and save here runs on that one
            // connection.
            service.DB = db;

            fBinService.DB = db;
            fBinlotService.DB = db;
            lotService.DB = db;

            // check to see if fillBinLot was modified... if not then just retrieve current one...
            bool Dirty = fBinLot.IsDirty;

            // Dirty was read before this call, so whether the lot master is re-saved below depends
            // on the state the caller passed in.
            if (populateStruc)
            {
                fBinlotService.PopulateStructure(doc, this, fBinLot);
            }

            // isComponent selects which sign factors ConversionsHelper applies for this
            // transaction type.
            bool isComponent = (GetIsComponent(doc.TranType, fBinLot.IsFrom));

            decimal originalquantity = fBinLot.Quantity;

            decimal factor = 1;

            if (TranType == RecordTypeEnum.Adjustment && originalquantity != 0)
            {
                factor = (originalquantity) / (Math.Abs(originalquantity));
            }


            // The bin factor for the transaction type is applied first, then the value is
            // converted to stored units with UomConversionRate. Consolidation and rollups below
            // all work in these stored units.
            fBinLot.Quantity = ConversionsHelper.GetFillBinFactor(doc.TranType, isComponent) * fBinLot.Quantity;

            fBinLot.Quantity = ConversionsHelper.GetSaveQty(UomConversionRate, fBinLot.Quantity);

            if (uniquenessChecked == false)
            {
                fBinLot = CheckForDuplicateAndConsolidate(fBinLot, fBinlotService);
            }

            FillBin fillBin = null;

            try
            {
                LotOrSerial foundLot = null;

                decimal rollupItemLineQty;

                // Without a lot reference, the lot master is found by item id plus lot or serial
                // number; otherwise it is loaded by the referenced id.
                if (fBinLot.LotOrSerialRef == null || fBinLot.LotOrSerialRef.Id == 0)
                {
                    List<FilterField> lotFilterFields = new List<FilterField>();

                    lotFilterFields.Add(new FilterField
                    { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = this.ItemRef.Id.ToString() });

                    lotFilterFields.Add(new FilterField
                    { IsHidden = true, PropertyName = "LotOrSerialNo", FilterValueArray = fBinLot.LotOrSerialNo });

                    foundLot = lotService.Load(lotFilterFields);
                }
                else
                {
                    fBinlotService.Load(fBinLot.LotOrSerialRef.Id);
                    foundLot = lotService.Load(fBinLot.LotOrSerialRef.Id);
                }

                // The non-short-circuit | evaluates both sides. The lot master is written when it
                // was not found (Id 0) or when the caller's row was dirty, and it takes its custom
                // fields, expiration, item and number from fBinLot.
                if (foundLot.Id == 0 | Dirty)
                {
                    foundLot.CustomFields = fBinLot.CustomFields;
                    foundLot.ExpirationDate = fBinLot.ExpirationDate;
                    foundLot.ItemRef = fBinLot.ItemRef;
                    foundLot.LotOrSerialNo = fBinLot.LotOrSerialNo;

                    lotService.Save(foundLot);
                }

                var binqty = default(Decimal);

                // The fill bin is keyed by item, transaction type, document number, the three refs
                // and the bin. If none exists, one is created with this lot's stored quantity.
                fillBin = fBinService.Load(fBinLot.ItemRef.Id, doc.TranType, doc.DocNo, fBinLot.Ref1, fBinLot.Ref2, fBinLot.Ref3, fBinLot.BinRef.Id);

                if (fillBin.Id == 0)
                {
                    fillBin = fBinService.PopulateStructure(doc, this, fBinLot.BinRef.Id, fBinLot.Quantity, true);
                    fBinService.Save(fillBin);
                }

                // The lot row is saved before the rollup so that the bin total includes it.
                fBinlotService.Save(fBinLot);

                binqty = fBinlotService.GetFillBinRollup(fBinLot.ItemRef.Id, doc.TranType, doc.DocNo, fBinLot.Ref1, fBinLot.Ref2, fBinLot.Ref3, fBinLot.BinRef.Id);

                // The bin's Quantity is overwritten with the sum of its lot rows rather than
                // incremented.
                fBinService.UpdateSingle(fillBin.Id, binqty, "Quantity");

                rollupItemLineQty = fBinService.GetFillLineItemRollup(fillBin.ItemRef.Id, doc.TranType, doc.DocNo, fBinLot.Ref1, fBinLot.Ref2, fBinLot.Ref3);

                // The absolute line rollup is given the line factor and the adjustment sign. For
                // an adjustment entered as -5 with a rollup of -8, the result is 8 × line factor ×
                // -1.
                decimal exQty = Math.Abs(rollupItemLineQty) * ConversionsHelper.GetFillItemLineFactor(doc.TranType, isComponent) * factor;

                //update itemline qty
                service.UpdateSingle(Id, exQty, "Quantity");

                // These convert the saved row back to display units for the caller and set the
                // line's in-memory quantity from the rollup, so it matches what was written.
                fBinLot.Quantity = ConversionsHelper.FixFillBinQuantity(fBinLot, doc.TranType, isComponent);

                fBinLot.Quantity = ConversionsHelper.GetDisplayQty(UomConversionRate, fBinLot.Quantity);

                SetInternalQuantity(ConversionsHelper.GetDisplayQty(UomConversionRate, rollupItemLineQty) * ConversionsHelper.GetFillBinFactor(doc.TranType, isComponent), true);

            }
            catch
            {
                throw;
            }

            return fBinLot;


        }


        /// <summary>
        /// Only unsaved rows (Id 0) are checked. A stored row with the same transaction, document,
        /// item, refs, bin and lot number is looked up. If one is found, fb takes its Id, so the
        /// next save updates that row, and its quantity, passed through GetSaveQty, is added to
        /// fb's. For example, a new 3 plus an existing 2 gives one row with the combined amount.
        /// </summary>
        internal DocFillLotOrSerial CheckForDuplicateAndConsolidate(DocFillLotOrSerial fb, FillLotOrSerialService fbservice)
        {
            if (fb.Id == 0) // only worry if this is new
            {

                FillLotOrSerial matched = fbservice.List(fb.TranType, fb.DocNo,
                                                new int?(fb.ItemRef.Id),
                                                new int?(fb.Ref1),
                                                new int?(fb.Ref2),
                                                new int?(fb.Ref3),
                                                new int?(fb.BinRef.Id),
                                                fb.LotOrSerialNo).FirstOrDefault();

                if (matched != null && matched.Id != 0)
                {
                    fb.Id = matched.Id;

                    fb.Quantity += ConversionsHelper.GetSaveQty(UomConversionRate, matched.Quantity);
                }
            }


            return fb;
        }

        /// <summary>
        /// Maps the document's transaction type to the record type of its line. For work orders and
        /// disassemblies the runtime type of this line decides the result. Any transaction type not
        /// listed falls through to ReceiverLineItem.
        /// </summary>
        private RecordTypeEnum GetRecordType(IDoc doc)
        {
            switch (doc.TranType)
            {
                case RecordTypeEnum.ShipDoc:
                case RecordTypeEnum.CustomerReturn:
                    return RecordTypeEnum.ShipDocLineItem;
                case RecordTypeEnum.Transfer:
                    return RecordTypeEnum.TransferLineItem;
                case RecordTypeEnum.Adjustment:
                    return RecordTypeEnum.AdjustmentLineItem;
                case RecordTypeEnum.RepairOrder:
                    return RecordTypeEnum.RepairOrderItemComponent;
                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.Disassembly:
                    if (this is Disassembly)
                    {
                        return RecordTypeEnum.Disassembly;
                    }
                    else if (this is WorkOrder)
                    {
                        return RecordTypeEnum.WorkOrder;
                    }
                    else
                    {
                        return RecordTypeEnum.WorkOrderComponent;
                    }
            }
            return RecordTypeEnum.ReceiverLineItem;
        }

        /// <summary>
        /// Nothing is checked when SuppressValidation is set. fb is used as dynamic, so its
        /// Quantity and the VerifyQuantity overload are resolved at runtime from fb's actual type.
        /// </summary>
        private void VerififyQuantityIfNecessary(IDoc doc, DBConn db, SessionInfo session, Object fb, RecordTypeEnum rType)
        {
            if (SuppressValidation) return;

            var filbinqty = ((dynamic)fb).Quantity;

            // Despite its name, isWoOrDisassembly is also true for any ShipDoc.
            var isWoOrDisassembly = ((rType == RecordTypeEnum.WorkOrderComponent && doc is WorkOrder) || rType == RecordTypeEnum.Disassembly || doc is ShipDoc);

            // Adjustments are verified only when the quantity is negative; vendor returns are
            // always verified.
            var mustVerify = isWoOrDisassembly || (doc is Adjustment && filbinqty < 0) || doc is VendorReturn;

            if (mustVerify)
                VerifyQuantity(session, doc, (dynamic)fb, db);
        }

        /// <summary>
        /// Recalculates and saves the parent document through its base type, setting AppSession
        /// first. A work order is only handled when this line is a WorkOrderComponent, and then the
        /// step's status and the order's status are updated. Other document types do nothing.
        /// </summary>
        private void CalculateAndSaveIfNecessary(SessionInfo session, DBConn db, IDoc doc)
        {
            if (doc is Receiver || doc is VendorReturn)
            {
                ReceiverBase tempDoc = (ReceiverBase)doc;
                tempDoc.AppSession = session;
                tempDoc.CalculateAndSave(db);
            }
            else if (doc is ShipDoc || doc is CustomerReturn)
            {
                ShipDocBase tempDoc = (ShipDocBase)doc;
                tempDoc.AppSession = session;
                tempDoc.CalculateAndSave(db);
            }
            else if (doc is WorkOrder && this is WorkOrderComponent)
            {
                WorkOrder tempDoc = (WorkOrder)doc;
                tempDoc.AppSession = session;
                var step = tempDoc.GetStep((WorkOrderComponent)this);
                tempDoc.UpdateStepStatusAfterAllocation(step, db);
                tempDoc.UpdateWorkOrderStatusInDB(db, true);
            }
            else if (doc is RepairOrder)
            {
                RepairOrder tempDoc = (RepairOrder)doc;
                tempDoc.AppSession = session;
                tempDoc.CalculateAndSave(db);
            }
        }

        /// <summary>
        /// Runs the document's after-save procedures with false. Document types not listed,
        /// including RepairOrder, are skipped.
        /// </summary>
        private void RunAfterSaveProcs(SessionInfo session, IDoc doc)
        {
            if (doc is Receiver || doc is VendorReturn)
            {
                ReceiverBase tempDoc = (ReceiverBase)doc;
                tempDoc.AppSession = session;
                tempDoc.RunAfterSaveProcs(false);
            }
            else if (doc is ShipDoc || doc is CustomerReturn)
            {
                ShipDocBase tempDoc = (ShipDocBase)doc;
                tempDoc.AppSession = session;
                tempDoc.RunAfterSaveProcs(false);
            }
            else if ((doc is WorkOrder || doc is Disassembly))
            {
                WorkOrderBase tempDoc = (WorkOrderBase)doc;
                tempDoc.AppSession = session;
                tempDoc.RunAfterSaveProcs(false);
            }
            else if (doc is Transfer)
            {
                Transfer tempDoc = (Transfer)doc;
                tempDoc.AppSession = session;
                tempDoc.RunAfterSaveProcs(false);
            }
            else if (doc is Adjustment)
            {
                Adjustment tempDoc = (Adjustment)doc;
                tempDoc.AppSession = session;
                tempDoc.RunAfterSaveProcs(false);
            }
        }

        /// <summary>
        /// For a work order component with a resolved step, reports the filled quantity in stored
        /// units against that step. For a line whose record type is WorkOrder, this line is the
        /// work order itself, and the ordered quantity is reported as source quantity on step 1.
        /// </summary>
        private void UpdateDependencyIfNecessary(IDoc doc, DBConn db, SessionInfo session, RecordTypeEnum rType)
        {
            WorkOrderStep wos = null;
            WorkOrderBase wo = null;

            if (rType == RecordTypeEnum.WorkOrderComponent)
            {
                wo = (WorkOrderBase)doc;
                wos = wo.GetStep((WorkOrderComponent)this);
            }
            else if (rType == RecordTypeEnum.WorkOrder)
            {
                // The cast throws if this line is not a WorkOrder.
                wo = (WorkOrder)this;
            }

            // If GetStep returns null for a component, wos stays null and no dependency is
            // updated.
            if (this is WorkOrderComponent && wos != null && wo != null)
            {
                DependencyService ds = new DependencyService(session);
                ds.DB = db;
                Dependency dp = new Dependency
                {
                    ItemRef = this.ItemRef,
                    Quantity = ConversionsHelper.GetSaveQty(this.UomConversionRate, this.Quantity),

                    SourceInfo = new DependencyInfo
                    {
                        DocNo = wo.DocNo,
                        TranType = wo.TranType,
                        LineNoOrStepId = wos.StepRef.Id,
                        PromiseDate = wo.PromiseDate
                    }
                };
                ds.HandleQuantityFilledChanged(dp, RecordTypeEnum.WorkOrderComponent, this.Id, false);
            }
            else if (rType == RecordTypeEnum.WorkOrder)
            {
                DependencyService ds = new DependencyService(session);
                ds.DB = db;
                Dependency dp = new Dependency
                {
                    ItemRef = this.ItemRef,
                    SourceInfo = new DependencyInfo
                    {
                        DocNo = wo.DocNo,
                        LineNoOrStepId = 1,
                        PromiseDate = wo.PromiseDate,
                        TranType = wo.TranType
                    },
                    Quantity = wo.QuantityOrdered
                };

                ds.HandleSourceQuantityChanged(dp);
            }
        }

        internal void ChangeLocation(DBConn db, SessionInfo session, int locId, IDoc doc, BinService binservice, ItemService itemservice, List<Bin> binlist)
        {

            // The item's default bin at the new location is the fallback whenever no bin in
            // binlist has the same name as the current bin.
            int defBinId = itemservice.GetDefaultBinId(ItemRef.Id, locId);

            // A line with no bins falls to the else branch and returns there.
            if (Bins.Count == 1) // just change the bin for single filled bin
            {
                FillBin fillBinToChange = Bins.FirstOrDefault();

                Bin matchedBin =
                    binlist.Where(
                        b => b.Name == fillBinToChange.BinRef.Name).FirstOrDefault();

                if (matchedBin != null)
                {
                    fillBinToChange.BinRef.Id = matchedBin.Id;
                }
                else
                {
                    fillBinToChange.BinRef.Id = defBinId;
                }

                // Non-source lines are verified against the new bin before saving. If verification
                // or the save throws, the fill bin is deleted and dropped from Bins, and the
                // exception goes no further. Source lines are saved without verification.
                if (this.IsSource == false)
                {
                    try
                    {

                        VerifyQuantity(session, doc, fillBinToChange, 0, "", 0, db, -1);

                        SaveFillBin(session, db, doc, fillBinToChange, null, true);

                        //job done... everything saved
                        if (this.TrackLotOrSerial)
                        {
                            // Lots are repointed in memory only after the bin save succeeds.
                            foreach (var lot in fillBinToChange.LotOrSerials)
                            {
                                lot.BinRef = fillBinToChange.BinRef;
                            }
                        }
                    }
                    catch
                    {
                        DeleteFillBin(session, doc, fillBinToChange.Id, db);

                        Bins.Remove(fillBinToChange);
                    }
                }
                else
                {
                    SaveFillBin(session, db, doc, fillBinToChange, null, true);

                    if (this.TrackLotOrSerial)
                    {
                        foreach (var lot in fillBinToChange.LotOrSerials)
                        {
                            lot.BinRef = fillBinToChange.BinRef;
                        }
                    }
                }

            }
            else // there are more than 1 fillbin.. just change the master fillbin and consolidate others if bins merge
            {
                // The first bin acts as the master that other bins merge into.
                FillBin FBMaster = Bins.FirstOrDefault();

                if (FBMaster == null)
                {
                    return;
                }

                Bin matchedBin =
                    binlist.Where(
                        b => b.Name == FBMaster.BinRef.Name).FirstOrDefault();

                if (matchedBin != null)
                {
                    FBMaster.BinRef.Id = matchedBin.Id;
                }
                else
                {
                    FBMaster.BinRef.Id = defBinId;
                }


                // The loop runs over a copy because bins are removed from Bins inside it.
                foreach (var fb in Bins.ToList())
                {
                    if (fb.Id != FBMaster.Id)
                    {
                        Bin fbMatchedBin =
                            binlist.Where(
                                b => b.Name == fb.BinRef.Name).FirstOrDefault();

                        if (fbMatchedBin != null)
                        {
                            fb.BinRef.Id = fbMatchedBin.Id;
                        }
                        else
                        {
                            fb.BinRef.Id = defBinId;
                        }

                        // Two bins mapping to the same new bin are merged. For example, master 4
                        // plus another bin's 6 becomes master 10, and the other bin is deleted.
                        if (fb.BinRef.Id == FBMaster.BinRef.Id)
                        {
                            FBMaster.Quantity += fb.Quantity;

                            if (this.TrackLotOrSerial)
                            {
                                foreach (FillLotOrSerial lot in fb.LotOrSerials)
                                {
                                    lot.BinRef = FBMaster.BinRef;
                                    // Resetting Id to 0 makes the moved lots new rows when the
                                    // master's lots are saved below.
                                    lot.Id = 0;
                                    FBMaster.LotOrSerials.Add(lot);
                                }
                                fb.LotOrSerials.Clear();
                            }
                            else
                            {
                                // For non-tracked lines the bin is emptied before deletion, since
                                // its quantity now lives on the master.
                                fb.Quantity = 0;
                            }
                            DeleteFillBin(session, doc, fb.Id, db);

                            Bins.Remove(fb);
                        }
                        else
                        {
                            SaveFillBin(session, db, doc, fb, null, true);

                            if (this.TrackLotOrSerial)
                            {
                                foreach (FillLotOrSerial lot in fb.LotOrSerials)
                                {
                                    lot.BinRef = fb.BinRef;
                                }
                            }
                        }
                    }
                }
                  

                // The master is saved after all merges so its saved quantity includes merged
                // amounts.
                SaveFillBin(session, db, doc, FBMaster, null, true);

                if (this.TrackLotOrSerial)
                {
                    foreach (var lot in FBMaster.LotOrSerials)
                    {
                        DocFillLotOrSerial dls = new DocFillLotOrSerial();

                        // Each master lot is copied into a DocFillLotOrSerial and saved with
                        // structure population. The default uniquenessChecked skips consolidation,
                        // so each save reruns the bin and line rollups. The new or existing id is
                        // copied back onto the in-memory lot.
                        ReflectionHelper.CopyCommonProperties<FillLotOrSerial, DocFillLotOrSerial>(lot, dls);

                        SaveFillLotOrSerial(session, db, doc, dls, null, true);

                        lot.Id = dls.Id;
                    }
                }
            }
        }
        #endregion
    }
}
