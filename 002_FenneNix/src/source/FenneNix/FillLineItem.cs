/*
 * Loads, fills, copies and saves the bin allocations (FillBin) and their lot/serial entries for an
 * inventory line item. A bin belongs to a line when it matches the line's item id and three
 * reference integers, Ref1, Ref2 and Ref3. Transfer lines keep two sets: Bins, stored under Ref1
 * -1, and ToBins, stored under Ref1 1. Bins either come from lists the caller has already loaded
 * (PopulateLineItemFillBin) or from the database through hidden FillBinService filters
 * (GetAndPopulateFillBin), which then fetches lots per bin. SaveFillBin signs a bin quantity and
 * converts it to storage units, can merge it into an existing row, saves it, and then rolls the
 * bin totals back into the line's quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using nsoftware.InShip;
using Newtonsoft.Json;
using NLog;
using System.Data;

namespace FenneNix
{
    public partial class FillLineItem : LineItem
    {
        /// <summary>
        /// Hands out matching entries from the preloaded fblist and fblotlist to this line, scaling
        /// each quantity by factor and converting it for display. The matched objects are changed
        /// in place and added by reference, so they are shared with the caller's lists, and a
        /// second call would scale them again.
        /// </summary>
        internal void PopulateLineItemFillBin(List<FillBin> fblist, List<FillLotOrSerial> fblotlist, decimal factor = 1, dynamic secondaryParent = null)
        {
            // Lines whose item type does not track quantity get no bins at all.
            if (ConversionsHelper.IsTrackQuantityType(ItemType))
            {
                int ref1 = 0;
                int ref2 = 0;
                int ref3 = 0;

                // The reference triple is chosen by context. An order fill line uses its linked
                // document number, transaction type and line number. A work order step parent
                // gives the step id and this line's Id. A repair order parent gives the parent's
                // and this line's line numbers. In every other case the refs stay 0, and Ref3 is 0
                // except for order fill lines.
                if (this is OrderFillLineItem)
                {
                    var olifInfo = ((OrderFillLineItem)this).LinkedInfo;
                    ref1 = olifInfo.DocNo;
                    ref2 = (int)olifInfo.TranType;
                    ref3 = LineNo;
                }
                else if (secondaryParent != null)
                {
                    //workorder
                    if (secondaryParent is WorkOrderStep)
                    {
                        // secondaryParent is dynamic, so StepRef.Id is resolved at run time.
                        ref1 = secondaryParent.StepRef.Id;
                        ref2 = Id;
                    }
                    else if (secondaryParent is RepairOrderLineItem)
                    {
                        ref1 = ((RepairOrderLineItem)secondaryParent).LineNo;
                        ref2 = LineNo;
                    }
                }


                // Existing Bins are kept and new matches are appended to them.
                if (this.Bins == null) { this.Bins = new List<FillBin>(); }
                List<FillBin> tobins = null;
                // Transfer lines take two passes: pass 0 fills ToBins and pass 1 fills Bins.
                int toBinCount = 1;
                if (this is TransferLineItem)
                {
                    toBinCount = 2;
                }
                for (int x = 0; x < toBinCount; x++)
                {
                    if (this is TransferLineItem && x == 0)
                    {
                        // The receiving side of a transfer is stored with Ref1 = 1.
                        ref1 = 1;
                        TransferLineItem tlineitem = (TransferLineItem)this;
                        if (tlineitem.ToBins == null) { tlineitem.ToBins = new List<FillBin>(); }

                        tobins = ((TransferLineItem)this).ToBins;
                    }
                    else if (this is TransferLineItem)
                    {
                        ref1 = -1;
                        // The sending side overrides the caller's factor with -1, so a stored 5 is
                        // passed on as -5 before the display conversion.
                        factor = -1;
                        tobins = this.Bins;
                    }
                    else
                    {
                        tobins = this.Bins;
                    }

                    // Where is deferred, so the loop below and AddRange each enumerate it again.
                    // They find the same items because changing Quantity does not affect the
                    // match.
                    var tobinsfiltered = fblist.Where(f => f.ItemRef.Id == this.ItemRef.Id && f.Ref1 == ref1 && f.Ref2 == ref2 && f.Ref3 == ref3);
                    foreach (var f in tobinsfiltered)
                    {
                        f.Quantity = ConversionsHelper.GetDisplayQty(1, f.Quantity * factor);
                    }
                    tobins.AddRange(tobinsfiltered);

                    // Lots are matched with the same refs plus the bin id. They are attached to
                    // every bin in the target list.
                    if (TrackLotOrSerial)
                    {
                        foreach (var bin in tobins)
                        {
                            var tolotcosfiltered = fblotlist.Where(f => f.ItemRef.Id == this.ItemRef.Id && f.Ref1 == ref1 && f.Ref2 == ref2 && f.Ref3 == ref3 && f.BinRef.Id == bin.BinRef.Id);
                            foreach (var f in tolotcosfiltered)
                            {
                                f.Quantity = ConversionsHelper.GetDisplayQty(1, f.Quantity * factor);
                            }
                            bin.LotOrSerials.AddRange(tolotcosfiltered);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Maps this line's record type to a QtyTypeEnum. A qtyTypeOverride other than -1 replaces
        /// that mapping. The method then reads the property of inv whose name equals the enum
        /// member's name.
        /// </summary>
        private decimal GetInventoryQuantity(IDoc doc, Inventory inv, SessionInfo session, int qtyTypeOverride = -1)
        {
            var isvc = new InventoryService(session);
            QtyTypeEnum doctype = isvc.GetQtyTypeEnum(GetRecordTypeFromLine(doc));
            if (qtyTypeOverride != -1)
            {
                doctype = (QtyTypeEnum)qtyTypeOverride;
            }

            return DataServiceHelper.GetNestedPropertyValue(inv, doctype.ToString());
        }

        /// <summary>
        /// ShipDoc maps to ShipDocLineItem. WorkOrder maps to WorkOrderComponent for component
        /// lines and to WorkOrder otherwise. Every other transaction type falls back to
        /// AdjustmentLineItem.
        /// </summary>
        private RecordTypeEnum GetRecordTypeFromLine(IDoc doc)
        {
            switch (doc.TranType)
            {
                case RecordTypeEnum.ShipDoc:
                    return RecordTypeEnum.ShipDocLineItem;
                case RecordTypeEnum.WorkOrder:
                    if (this is WorkOrderComponent)
                    {
                        return RecordTypeEnum.WorkOrderComponent;
                    }
                    else
                    {
                        return RecordTypeEnum.WorkOrder;
                    }
                default:
                    return RecordTypeEnum.AdjustmentLineItem;
            }
        }

        /// <summary>
        /// Replaces fillBin.LotOrSerials with the stored entries matching all of the bin's keys:
        /// document, transaction type, item, the three refs and the bin. It uses the caller's
        /// connection. When lots are not tracked, the bin is left untouched.
        /// </summary>
        internal void GetAndPopulateFillLotOrSerials(SessionInfo session, FillBin fillBin, DBConn db)
        {
            var fls = new List<FilterField>();
            var fcsrv = new FillLotOrSerialService(session);
            fcsrv.DB = db;

            if (TrackLotOrSerial)
            {
                fls.Clear();
                fls.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "DocNo",
                    FilterValueArray = fillBin.DocNo.ToString()
                });
                fls.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "TranType",
                    FilterValueArray = string.Format("{0}", (int)fillBin.TranType)
                });
                fls.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "ItemRef.Id",
                    FilterValueArray = fillBin.ItemRef.Id.ToString()
                });
                fls.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "Ref1",
                    FilterValueArray = fillBin.Ref1.ToString()
                });
                fls.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "Ref2",
                    FilterValueArray = fillBin.Ref2.ToString()
                });
                fls.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "Ref3",
                    FilterValueArray = fillBin.Ref3.ToString()
                });
                fls.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "BinRef.Id",
                    FilterValueArray = fillBin.BinRef.Id.ToString()
                });
                fillBin.LotOrSerials = fcsrv.List(fls, null);
                fcsrv.PrepareListForDisplay(fillBin.LotOrSerials);
            }
        }

        /// <summary>
        /// Replaces Bins (and ToBins for transfers) with rows queried for this document, item and
        /// ref triple. Anything already loaded is discarded. Without a db argument, it uses the
        /// session's context.
        /// </summary>
        internal void GetAndPopulateFillBin(IDoc doc, int ref1, int ref2, int ref3, SessionInfo session, DBConn db = null)
        {
            if (db == null)
            {
                db = session.GetDBContext();
            }

            // Whatever Ref1 the caller passes, a transfer's Bins always query the sending side,
            // -1.
            if (this is TransferLineItem)
            {
                ref1 = -1;
            }

            var fls = new List<FilterField>();
            var fbsrv = new FillBinService(session);
            fbsrv.DB = db;

            fls.Clear();
            fls.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "DocNo",
                FilterValueArray = doc.DocNo.ToString()
            });
            fls.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "TranType",
                FilterValueArray = string.Format("{0}", (int)doc.TranType)
            });
            fls.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ItemRef.Id",
                FilterValueArray = this.ItemRef.Id.ToString()
            });
            fls.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Ref1",
                FilterValueArray = ref1.ToString()
            });
            fls.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Ref2",
                FilterValueArray = ref2.ToString()
            });
            fls.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Ref3",
                FilterValueArray = ref3.ToString()
            });
            var tempfls =new List<FilterField>();
            tempfls.AddRange(fls);
            this.Bins = fbsrv.List(fls, null);
            fbsrv.PrepareListForDisplay(this.Bins);

            if (this.TrackLotOrSerial)
            {
                foreach (var bin in Bins)
                {
                    GetAndPopulateFillLotOrSerials(session, bin, db);
                }
            }

            if (this is TransferLineItem)
            {
                // A Ref1 filter was always added above, so FirstOrDefault finds it. Setting it to
                // 1 switches the query to the receiving side.
                tempfls.Where(f => f.PropertyName == "Ref1").FirstOrDefault().FilterValueArray = "1";

                var tli = (TransferLineItem)this;
                tli.ToBins = fbsrv.List(tempfls, null);
                fbsrv.PrepareListForDisplay(tli.ToBins);

                if (this.TrackLotOrSerial)
                {
                    foreach (var bin in tli.ToBins)
                    {
                        GetAndPopulateFillLotOrSerials(session, bin, db);
                    }
                }
            }
        }

        /// <summary>
        /// Returns new FillBin objects with their properties copied from ToBins (transfer with
        /// toBins) or from Bins (all other cases). When lots are tracked, each lot is copied into a
        /// new list of new objects, so editing the copies does not touch the originals' lot lists.
        /// The result is an empty list for lines that don't track quantity or when the source list
        /// is null.
        /// </summary>
        internal List<FillBin> DeepCloneFillBins(bool toBins = false)
        {
            var list = new List<FillBin>();

            if (ConversionsHelper.IsTrackQuantityType(this.ItemType))
            {
                // The non-short-circuit & evaluates both operands. A non-transfer line called with
                // toBins true still copies Bins.
                if (this is TransferLineItem & toBins)
                {
                    var tli = (TransferLineItem)this;

                    if (tli.ToBins != null)
                    {
                        foreach (var fb in tli.ToBins)
                        {
                            var clone = new FillBin();
                            ReflectionHelper.CopyCommonProperties<FillBin, FillBin>(fb, clone);
                            list.Add(clone);

                            if (TrackLotOrSerial && fb.LotOrSerials != null)
                            {
                                clone.LotOrSerials = new List<FillLotOrSerial>();
                                foreach (var lot in fb.LotOrSerials)
                                {
                                    var lotclone = new FillLotOrSerial();
                                    ReflectionHelper.CopyCommonProperties<FillLotOrSerial, FillLotOrSerial>(lot, lotclone);
                                    clone.LotOrSerials.Add(lotclone);
                                }
                            }
                        }
                    }
                }
                else if (this.Bins != null)
                {
                    foreach (var fb in this.Bins)
                    {
                        var clone = new FillBin();
                        ReflectionHelper.CopyCommonProperties<FillBin, FillBin>(fb, clone);
                        list.Add(clone);

                        if (TrackLotOrSerial && fb.LotOrSerials != null)
                        {
                            clone.LotOrSerials = new List<FillLotOrSerial>();
                            foreach (var lot in fb.LotOrSerials)
                            {
                                var lotclone = new FillLotOrSerial();
                                ReflectionHelper.CopyCommonProperties<FillLotOrSerial, FillLotOrSerial>(lot, lotclone);
                                clone.LotOrSerials.Add(lotclone);
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The order of steps matters. First the bin quantity is signed and converted to save
        /// units, then it is optionally merged into an existing row, then saved. Only after the
        /// save is the line quantity recomputed from the rollup of every bin sharing this item,
        /// document and refs. That total is written to the line's row and mirrored onto this
        /// object.
        /// </summary>
        internal FillBin SaveFillBin(SessionInfo session, DBConn db, IDoc doc, FillBin fb, string[] excludedProperties = null, bool populateStruc = false, bool uniquenessChecked = true)
        {
            var recType = GetRecordType(doc);

            FillBinService svc = new FillBinService(session);
            svc.ExcludeProperties = excludedProperties;

            // With populateStruc set, the service fills the bin's structural fields from the
            // document and this line.
            if (populateStruc){
                svc.PopulateStructure(doc, this, fb);
            }

            // The line's service is chosen by record type and resolved dynamically. It shares db
            // with the bin service, so both writes go through one connection.
            dynamic lineSvc = DataServiceHelper.GetService(recType, session);
            lineSvc.DB = db;
            svc.DB = db;

            if (recType == RecordTypeEnum.WorkOrderComponent)
            {
                //work orders track fill bin entries by step and component, but components belong to steps, 
                //so we need to get the step from the workorder first
                var workOrder = (WorkOrderBase)doc;
                workOrder.GetStep((WorkOrderComponent)this); 
            }

            // A bin counts as a component when it is the source side or belongs to a work order
            // component. This flag picks the sign factors used below.
            bool isComponent = GetIsComponent(doc.TranType, fb.IsFrom || this is WorkOrderComponent);
            decimal oldQuantity = fb.Quantity;

            // Only adjustments keep the sign of the incoming quantity. For example, -4 gives -4 /
            // 4 = -1, and 0 gives 1, which avoids dividing by zero. Other types take their sign
            // only from the conversion factor.
            decimal qtyFactor = 1;
            if (this.TranType == RecordTypeEnum.Adjustment)
            {
                qtyFactor = oldQuantity == 0 ? 1 : (oldQuantity / Math.Abs(oldQuantity));
            }

            // The absolute quantity is signed twice. For example, an adjustment of -4 with a bin
            // factor of 1 becomes 1 * 4 * -1 = -4.
            fb.Quantity = ConversionsHelper.GetFillBinFactor(doc.TranType, isComponent) * Math.Abs(fb.Quantity) * qtyFactor;

            //get uom convert rate
            fb.Quantity = ConversionsHelper.GetSaveQty(UomConversionRate, fb.Quantity);


            // Callers that have not checked uniqueness pass false. The bin may then be merged into
            // an existing row with the same keys.
            if (!uniquenessChecked)
            {
                //if uniquess not checked, load the first bin and insert these quantities
                fb = CheckForDuplicateAndConsolidate(fb, svc);
            }

            try
            {
                svc.Save(fb);

                //after save the quantity is updated in the database and the invobj will need updated as well
                //but because we are error checking as we go, we coulnd't do it until after save because the incomming
                //quantity could be invalid

                //yeah we need the rollup
                decimal newQuantity = svc.GetFillLineItemRollup(fb.ItemRef.Id, doc.TranType, doc.DocNo, fb.Ref1, fb.Ref2, fb.Ref3);
                // The rollup total is made positive and signed with the line factor and the
                // adjustment sign. It is then written to the line row's Quantity field for
                // this.Id.
                decimal itemFactor = ConversionsHelper.GetFillItemLineFactor(doc.TranType, isComponent) * Math.Abs(newQuantity) * qtyFactor;

                lineSvc.UpdateSingle(this.Id, itemFactor, "Quantity");
                // The bin returned to the caller is corrected and converted back to display units.
                // This does not change the saved row.
                fb.Quantity = ConversionsHelper.FixFillBinQuantity(fb, fb.TranType, isComponent);

                fb.Quantity = ConversionsHelper.GetDisplayQty(UomConversionRate, fb.Quantity);

                //the item line may similarly need converted
                decimal itemLineDisplayQty = ConversionsHelper.GetDisplayQty(UomConversionRate, newQuantity);

                // Updates the in-memory line from the same rollup, in display units and signed
                // with the bin factor, so it matches the database without a reload.
                this.SetInternalQuantity(itemLineDisplayQty * ConversionsHelper.GetFillBinFactor(doc.TranType, isComponent), true);
            }
            catch
            {
                throw;
            }

            return fb;
        }

        /// <summary>
        /// Only unsaved bins (Id 0) are looked up, by the full key including the bin. When a match
        /// exists, the incoming bin takes its Id so the save updates that row. The existing stored
        /// quantity, passed through GetSaveQty, is added to the incoming quantity, which is already
        /// in save units.
        /// </summary>
        internal FillBin CheckForDuplicateAndConsolidate(FillBin fb, FillBinService fbservice)
        {
            if (fb.Id == 0)
            {
                var existingFB = fbservice.Load(fb.ItemRef.Id, fb.TranType, fb.DocNo, fb.Ref1, fb.Ref2, fb.Ref3, fb.BinRef.Id);
                if (existingFB != null && existingFB.Id != 0)
                {
                    fb.Id = existingFB.Id;
                    fb.Quantity = fb.Quantity + ConversionsHelper.GetSaveQty(UomConversionRate, existingFB.Quantity);
                }
            }
            return fb;
        }

    }
}
