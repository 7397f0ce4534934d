/*
 * Links supply lines (purchase order line dates and work orders) to demand lines (sales order
 * lines and work order steps) through Dependency rows keyed by item, document, line or step, and
 * promise date. The Prepare methods gather a document's existing dependencies, add entries for
 * unfilled purchased or assembly demand and fill in vendor, cost, unit and date data for editing.
 * The Create methods take the edited entries back, create or update POs and WOs, and save or
 * delete the Dependency rows. Allocation and association methods later rebalance or split those
 * quantities. Methods that open the shared DB context close it through
 * DBFunc.HandleCloseConnection.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

#endregion

namespace FenneNix
{
    /// <summary>
    /// Persists Dependency rows through the members it inherits from DataServiceAttributes (Load,
    /// List, Save, Delete and the DB context) and drives the sales order, purchase order and work
    /// order services around them.
    /// </summary>
    public class DependencyService : DataServiceAttributes<Dependency>
    {
        /// <summary>
        /// Binds the base service to the tblDependency table with DepID as key and the Dependency
        /// record type; the session becomes AppSession, which every other service created in this
        /// class receives.
        /// </summary>
        public DependencyService(SessionInfo session)
            : base(session, "tblDependency", "DepID", RecordTypeEnum.Dependency, true)
        {
        }
        #region purchase order

        /// <summary>
        /// Builds the editable PO link list for a sales order or work order and returns only
        /// entries whose source type is PurchaseOrder; FinalizeLinkedPO stamps that type on every
        /// entry it processes, so the filter mainly guards the returned list.
        /// </summary>
        public List<LinkedPO> PrepareLinkedPOs(LinkedDocInfo target)
        {
            Random random = new Random();
            List<LinkedPO> entries;
            // Only SalesOrder is tested, so any other target type, not just WorkOrder, goes to the
            // work order builder.
            if (target.TranType == RecordTypeEnum.SalesOrder)
            {
                entries = PrepareLinkedPOsFromSalesOrder(target.DocNo);
            }
            else
            {
                entries = PrepareLinkedPOsFromWorkOrder(target.DocNo);
            }

            // New entries arrive with Id 0; each gets a distinct nonzero temporary Id within this
            // list so rows can be told apart before any DepID exists, while existing entries keep
            // their stored DepID.
            foreach (LinkedPO e in entries.Where(n => n.IsNew == true))
            {
                while (e.Id == 0)
                {
                    // A draw of 0 is never accepted: the entry itself still has Id 0, so the count
                    // below is at least 1 and the loop draws again. Ids already held by stored
                    // dependencies are also skipped.
                    int newId = random.Next(0, 10000);
                    if (entries.Where(i => i.Id == newId).Count() == 0)
                    {
                        e.Id = newId;
                    }
                }
            }

            // Entries whose source is a work order are dropped here, although they took part in
            // building the list.
            return
                entries.Where(
                    r => r.SourceInfo.TranType == RecordTypeEnum.PurchaseOrder).ToList();
        }

        /// <summary>
        /// Same flow as PrepareLinkedPOs for work order links: pick the sales order or work order
        /// builder, give new entries temporary Ids, and return only entries whose source type is
        /// WorkOrder, the type FinalizeLinkedWO stamps.
        /// </summary>
        public List<LinkedWO> PrepareLinkedWOs(LinkedDocInfo target)
        {
            Random random = new Random();
            List<LinkedWO> entries;
            if (target.TranType == RecordTypeEnum.SalesOrder)
            {
                entries = PrepareLinkedWOsFromSalesOrder(target.DocNo);
            }
            else
            {
                entries = PrepareLinkedWOsFromWorkOrder(target.DocNo);
            }

            // Temporary Ids fall in 1 to 9999 and are unique in the list; a 0 draw is rejected
            // because the entry being assigned still holds Id 0.
            foreach (LinkedWO e in entries.Where(n => n.IsNew == true))
            {
                while (e.Id == 0)
                {
                    int newId = random.Next(0, 10000);
                    if (entries.Where(i => i.Id == newId).Count() == 0)
                    {
                        e.Id = newId;
                    }
                }
            }

            return
                entries.Where(
                    r => r.SourceInfo.TranType == RecordTypeEnum.WorkOrder).ToList();
        }

        /// <summary>
        /// Create or update all POs and LinePos, as well as the associated Dependency records.
        /// LineItems will be requery to handle and derivative DateJoints that the user makes while editing.
        /// Dependency branches with Qty=0 will be deleted.
        /// DependencyAllocations (records of Sales Order Line Date and Dependency Line Quantity filling) will
        /// be reconciled when their (target) Demand or (source) demand record is changed.
        /// </summary>
        /// <param name="userEditedLinks"></param>
        /// <returns>Created or modified POs</returns>
        public List<PurchaseOrder> CreateLinkedPOs(List<LinkedPO> userEditedLinks)
        {
            // POs touched in this call, whether loaded or created; it doubles as a cache so later
            // entries for the same document reuse the same object instead of reloading it.
            List<PurchaseOrder> results = new List<PurchaseOrder>();

            // Dependencies to save after all PO lines are written; toDelete collects those whose
            // quantity ended at zero.
            List<Dependency> dependencies = new List<Dependency>();
            List<Dependency> toDelete = new List<Dependency>();

            SalesOrderService soService = new SalesOrderService(this.AppSession);
            PurchaseOrderService poService = new PurchaseOrderService(this.AppSession);
            DocNoHelper dnHelper = new DocNoHelper(this.AppSession);
            // Sales orders loaded for drop-ship entries, cached so each order is read once per
            // call.
            List<SalesOrder> stdItemSoList = new List<SalesOrder>();
            // Entries without a vendor are dropped. Sorting puts the same vendor and location
            // together (a null or zero location sorts as the default location), drop-ship entries
            // first, then target document, item, line and date, so lines are added to each PO in
            // that order.
            var grouped =
                userEditedLinks.Where(v=>v.VendorRef!=null).OrderBy(v => v.VendorRef.Id)
                .ThenBy(loc => loc.LocationRef.IsNullOrZero() ? SystemConsts.DefaultLocation : loc.LocationRef.Id)
                .ThenByDescending(dr => dr.IsDropShip)
                .ThenBy(d => d.TargetInfo.TranType).ThenBy(d => d.TargetInfo.DocNo)
                .ThenBy(l => l.ItemRef.Id).ThenBy(l => l.TargetInfo.LineNoOrStepId)
                .ThenBy(p => p.TargetInfo.PromiseDate)
                .ToList();
            var details = grouped;
            PurchaseOrder rec = null;
            foreach (var entry in details)
            {
                // A new entry with zero quantity creates nothing. An existing entry with zero
                // quantity goes on, so its Dependency gets quantity 0 and is deleted at the end.
                if (entry.IsNew == true && entry.Quantity == 0)
                {
                    continue;
                }

                // Reuse a PO already in results whose DocNo matches the entry's current source
                // document.
                rec = results.Where(p => p.DocNo == entry.SourceInfo.DocNo).FirstOrDefault();

                // An existing link already names its PO in SourceInfo, so that PO is loaded with
                // all its lines.
                if (entry.IsNew == false && rec == null)
                {
                    rec = poService.LoadAll(entry.SourceInfo.DocNo);
                    results.Add(rec);
                }
                else if (rec == null)
                {
                    // A new entry where the user picked an existing PO: that PO is loaded and new
                    // lines are added to it.
                    if (entry.PORef!=null&&entry.PORef.Id!=0)
                    {
                        rec = poService.LoadAll(entry.PORef.Id);
                        results.Add(rec);
                    }
                    else if (entry.IsDropShip && entry.TargetInfo.TranType == RecordTypeEnum.SalesOrder)
                    {
                        SalesOrder SO = stdItemSoList.Where(s => s.DocNo == entry.TargetInfo.DocNo).FirstOrDefault();
                        if (SO == null)
                        {
                            SO = soService.Load(entry.TargetInfo.DocNo);
                            stdItemSoList.Add(SO);
                        }

                        // The PO location follows the sales order's location, or
                        // SystemConsts.DefaultLocation when the order has none.
                        int locId = SystemConsts.DefaultLocation;

                        if (!SO.LocationRef.IsNullOrZero())
                        {
                            locId = SO.LocationRef.Id;
                        }

                        rec =
                            results.Where(
                                p =>
                                p.VendorRef.Id == entry.VendorRef.Id && p.DropShipCustomerPO == SO.CustomerPO
                                && p.DropShipAddressRef == SO.ShipToRef && p.DropShipCustomerRef.Id == SO.CustomerRef.Id
                                && p.LocationRef.Id == locId)
                                .FirstOrDefault();

                        if (rec == null)
                        {
                            // A new drop-ship PO: dates initialized, next PO doc number taken,
                            // drop-ship customer, address and customer PO copied from the sales
                            // order, then inserted before any line is added.
                            rec = new PurchaseOrder();
                            new DateIntervalInfo(AppSession).InitializeDates(rec);

                            rec.DocNo = dnHelper.GetDocNo(true, 0, RecordTypeEnum.PurchaseOrder);
                            rec.AppSession = AppSession;
                            rec.VendorRef = entry.VendorRef;

                            rec.DropShipCustomerRef = SO.CustomerRef;
                            rec.DropShipAddressRef = SO.ShipToRef;
                            rec.DropShipCustomerPO = SO.CustomerPO;
                            rec.DropShipAddress = SO.ShipAddress;

                            rec.LocationRef = new EntityRef { Id = locId };

                            rec.IsNew = true;
                            poService.Save(rec);
                            // Marked not new after the insert so later saves in this call update
                            // the stored PO.
                            rec.IsNew = false;
                            results.Add(rec);
                        }
                    }
                    else
                    {
                        // Standard purchase: reuse a PO created in this call for the same vendor
                        // and location, otherwise insert a new one with the next doc number.
                        rec =
                            results.Where(
                                p => p.VendorRef.Id == entry.VendorRef.Id && p.LocationRef.Id == entry.LocationRef.Id)
                                .FirstOrDefault();
                        if (rec == null)
                        {
                            rec = new PurchaseOrder();
                            new DateIntervalInfo(AppSession).InitializeDates(rec);

                            rec.IsNew = true;
                            rec.DocNo = dnHelper.GetDocNo(rec.IsNew, rec.DocNo, RecordTypeEnum.PurchaseOrder);
                            rec.AppSession = AppSession;
                            rec.VendorRef = entry.VendorRef;
                            rec.LocationRef = entry.LocationRef;
                            poService.Save(rec);
                            rec.IsNew = false;
                            results.Add(rec);
                        }
                    }
                }

                // Only POs below Approved get line and dependency changes. An entry on an approved
                // PO adds no Dependency to the list, so its stored link stays as it was.
                if (rec.StatusType < StatusTypeEnum.Approved)
                {
                    rec.AppSession = AppSession;
                    // Finds the PO line for this item. A new entry aimed at a chosen existing PO
                    // takes the first line with the item; otherwise the line number must equal the
                    // entry's source line. The result is dynamic because it may be a style
                    // selection or a plain line.
                    dynamic item = rec.GetPurchaseOrderLineItems().Where(l => l.ItemRef.Id == entry.ItemRef.Id&&(!entry.PORef.IsNullOrZero() && entry.IsNew || l.LineNo==entry.SourceInfo.LineNoOrStepId)).FirstOrDefault();

                    // No matching line: a new one is created, a style selection when the entry
                    // carries a StyleMatrixId, else a plain line, filled with item, quantity and
                    // cost, then saved.
                    if (item ==null)
                    {
                        var style = entry.StyleMatrixId;
                        item = style!=null?  new StylePurchaseOrderSelection {StyleMatrixId= entry.StyleMatrixId.Value}:new PurchaseOrderLineItem();

                        rec.PopulatePurchaseOrderLine((PurchaseOrderLineItem)item, entry.ItemRef.Id, entry.Quantity, entry.Cost);

                        // Custom fields gathered from the sales order line are copied onto the new
                        // PO line's own custom field table.
                        if (entry.CustomFields != null)
                        {
                            CustomFieldDataService cfService = new CustomFieldDataService(this.AppSession);

                            cfService.ObjectCopyCustomFields(entry.CustomFields, item.CustomFields, "tblSalesOrderItem", item.CustomFieldTable);
                        }
                        rec.LineItems.Add(item);
                        rec.SavePurchaseOrderLineItem(item);

                        // The dependency takes its promise date from the first date of the line
                        // just saved.
                        PurchaseOrderLineItemDate POID = ((PurchaseOrderLineItem)item).Dates.FirstOrDefault();

                        // Common properties are copied from the edited entry; new entries reset Id
                        // to 0 so Save inserts a row instead of updating one keyed by the
                        // temporary Id.
                        Dependency dep = new Dependency();
                        ReflectionHelper.CopyCommonProperties(entry, dep);

                        if (entry.IsNew)
                        {
                            dep.Id = 0;
                        }

                        dep.SourceInfo.DocNo = rec.DocNo;
                        dep.SourceInfo.TranType = rec.TranType;
                        dep.SourceInfo.LineNoOrStepId = ((PurchaseOrderLineItem)item).LineNo;
                        dep.SourceInfo.PromiseDate = POID.PromiseDate;
                        // Entry quantities are in display units; GetSaveQty converts them with the
                        // entry's conversion rate to the scale stored on Dependency rows.
                        dep.Quantity = ConversionsHelper.GetSaveQty(entry.UomConversionRate,entry.Quantity);

                        dependencies.Add(dep);
                    }
                    else
                    {
                        // Line exists: an existing link is reloaded from the database (with its
                        // allocations) so its old quantity is known; a new one is built from the
                        // entry.
                        Dependency dep = null;
                        if (!entry.IsNew)
                        {
                            dep = Load(entry.Id);
                        }
                        else
                        {
                            dep = new Dependency();
                            ReflectionHelper.CopyCommonProperties(entry, dep);
                            dep.Id = 0;
                        }

                        dependencies.Add(dep);

                        PurchaseOrderLineItem pLine = (PurchaseOrderLineItem)item;
                        // The line date to adjust: a new entry on a chosen PO takes the line's
                        // first date, otherwise the date whose promise date equals the entry's
                        // source date.
                        PurchaseOrderLineItemDate po =
                            pLine.Dates.Where(
                                d => (!entry.PORef.IsNullOrZero() && entry.IsNew) || d.PromiseDate == entry.SourceInfo.PromiseDate).FirstOrDefault();

                        if (po != null)
                        {
                            // The date quantity swaps the link's old share for the new one.
                            // Example: date quantity 10, stored link shown as 4, user enters 6,
                            // giving 10 - 4 + 6 = 12. New links have no old share, so the 6 is
                            // simply added.
                            decimal orgAmt = 0;
                            if (dep.Id != 0)
                            {
                                orgAmt = ConversionsHelper.GetDisplayQty(pLine.UomConversionRate, dep.Quantity);
                            }

                            po.Quantity = po.Quantity - orgAmt + entry.Quantity;

                            rec.SavePurchaseOrderLineItemDate(po, pLine, null);
                            dep.Quantity = ConversionsHelper.GetSaveQty(entry.UomConversionRate,entry.Quantity);
                        }
                        else
                        {
                            //This line item records are created by system, created so that the PO item can be linked
                            po = new PurchaseOrderLineItemDate();
                            po.DocNo = rec.DocNo;
                            po.TranType = rec.TranType;
                            po.PromiseDate = rec.PromiseDate;
                            po.LineNo = pLine.LineNo;
                            po.Quantity = entry.Quantity;
                            pLine.Dates.Add(po);

                            rec.SavePurchaseOrderLineItemDate(po, pLine, null);
                        }

                        // The dependency now points at the PO, line and date actually used, which
                        // may differ from what the entry held when a new PO or line was made.
                        dep.SourceInfo.DocNo = rec.DocNo;
                        dep.SourceInfo.TranType = rec.TranType;
                        dep.SourceInfo.LineNoOrStepId = pLine.LineNo;
                        dep.SourceInfo.PromiseDate = po.PromiseDate;
                        dep.Quantity = ConversionsHelper.GetSaveQty(entry.UomConversionRate,entry.Quantity);

                    }
                }
            }

            // Each modifiable PO is saved once, after all its lines and dates have been written.
            foreach (var rr in results.Where(s=>s.StatusType<StatusTypeEnum.Approved))
            {
                rr.IsNew = false;
                poService.Save(rr);
            }

            // Every collected dependency is saved first; those left at quantity 0 are then deleted
            // by Id in a second pass.
            foreach (Dependency d in dependencies)
            {
                Save(d);
                if (d.Quantity == 0)
                {
                    toDelete.Add(d);
                }
            }

            foreach (Dependency dd in toDelete)
            {
                Delete(dd.Id);
            }

            // Ids include the deleted ones; they match no rows in the cost update, so only
            // surviving links copy PO cost onto their demand lines.
            List<int> depids = dependencies.Select(d => d.Id).ToList();
            UpdateDepCostSQL(depids);
            return results;
        }


        /// <summary>
        /// Create or update all WOs, as well as the associated Dependency records.
        /// Dependency branches with Qty=0 will be deleted.
        /// DependencyAllocations (records of Sales Order Line Date and Dependency Line Quantity filling) will
        /// be reconciled when their (target) Demand or (source) demand record is changed.
        /// </summary>
        /// <param name="userEditedLinks"></param>
        /// <returns>Created or modified WOs</returns>
        public List<WorkOrder> CreateLinkedWOs(List<LinkedWO> userEditedLinks)
        {
            // Same overall flow as CreateLinkedPOs, but each entry maps to one whole work order
            // rather than a line on a shared document, and there is no approval check.
            List<WorkOrder> results = new List<WorkOrder>();

            List<Dependency> dependencies = new List<Dependency>();
            List<Dependency> toDelete = new List<Dependency>();

            List<SalesOrder> stdItemSoList = new List<SalesOrder>();
            //load WOs that are already linked to Sales Order, modify for assoc.
            //calc required quantity for new or existing WO
            WorkOrderService woService = new WorkOrderService(this.AppSession);
            // Sorted by item, then target document, line and promise date; unlike the PO path,
            // entries without a vendor are not filtered out.
            var grouped = userEditedLinks
                .OrderBy(v => v.ItemRef.Id).ThenBy(d => d.TargetInfo.TranType).ThenBy(d => d.TargetInfo.DocNo)
                .ThenBy(l => l.TargetInfo.LineNoOrStepId).ThenBy(p => p.TargetInfo.PromiseDate).ToList();

            WorkOrder rec = null;

            foreach (var entry in grouped)
            {
                // New zero-quantity entries are skipped; existing ones go on so their link drops
                // to zero and is deleted.
                if (entry.IsNew == true && entry.Quantity == 0)
                {
                    continue;
                }

                rec = results.Where(p => p.DocNo == entry.SourceInfo.DocNo).FirstOrDefault();

                // Existing link: its WO is loaded by the source document number and cached in
                // results.
                if (entry.IsNew == false && rec == null)
                {
                    rec = woService.LoadByDocNo(entry.SourceInfo.DocNo, false, false);
                    results.Add(rec);
                }
                else if (rec == null)
                {
                    // New link to a WO the user picked: the entry's quantity is added to
                    // QuantityOrdered and the WO is saved at once.
                    if (!entry.WORef.IsNullOrZero())
                    {
                        rec = woService.LoadByDocNo(entry.WORef.Id, false, false);
                        rec.AppSession = this.AppSession;
                        rec.QuantityOrdered = rec.QuantityOrdered + entry.Quantity;

                        rec.SaveWorkOrder(rec, null);

                        results.Add(rec);
                    }
                    else
                    {
                        // New link with no WO chosen: a WO for the item is built with the entry's
                        // ETA as promise date and the entry quantity as quantity ordered, then
                        // LoadBomAndSave receives the entry to load the bill of materials and
                        // save.
                        rec = new WorkOrder
                        {
                            ItemRef = new EntityRef { Id = entry.ItemRef.Id }
                        };
                        new DateIntervalInfo(AppSession).InitializeDates(rec);
                        rec.PromiseDate = entry.ETA;
                        rec.AppSession = AppSession;
                        rec.QuantityOrdered = entry.Quantity;
                        rec.LoadBomAndSave(entry);
                        results.Add(rec);
                    }
                }
                // Existing links are reloaded for their stored quantity; new ones are copied from
                // the entry with Id reset to 0 so Save inserts.
                Dependency dep = null;
                if (!entry.IsNew)
                {
                    dep = Load(entry.Id);
                }
                else
                {
                    dep = new Dependency();
                    ReflectionHelper.CopyCommonProperties(entry, dep);
                    dep.Id = 0;
                }

                // Only existing links adjust QuantityOrdered here, swapping the old quantity for
                // the new. Example: ordered 10, old link 4, new 7 gives 13. If the result is 0
                // (ordered 4, link 4, new 0) it is held at 1.
                if (dep.Id != 0)
                {
                    decimal orgAmt = 0;
                    if (dep.Id != 0)
                    {
                        orgAmt = dep.Quantity;
                    }

                    rec.QuantityOrdered = rec.QuantityOrdered - orgAmt + entry.Quantity;
                    if (rec.QuantityOrdered == 0)
                    {
                        rec.QuantityOrdered = 1;
                    }
                    rec.AppSession = this.AppSession;
                    rec.SaveWorkOrder(rec, null);
                }

                // A WO acts as one source line: step 1 at the WO's promise date. The quantity is
                // stored as entered, with no unit conversion as on the PO path.
                dep.SourceInfo.DocNo = rec.DocNo;
                dep.SourceInfo.TranType = rec.TranType;
                dep.SourceInfo.LineNoOrStepId = 1;
                dep.SourceInfo.PromiseDate = rec.PromiseDate;
                dep.Quantity = entry.Quantity;
                dependencies.Add(dep);
            }

            // Save all links, then delete those whose quantity is zero; unlike the PO path, no
            // cost update follows.
            foreach (Dependency d in dependencies)
            {
                Save(d);
                if (d.Quantity == 0)
                {
                    toDelete.Add(d);
                }
            }

            foreach (Dependency dd in toDelete)
            {
                Delete(dd.Id);
            }

            return results;
        }

        /// <summary>
        /// Copies POICostPer from the PO line each given dependency points to into the standard
        /// cost of the linked sales order line and of the linked work order component. An empty
        /// list runs nothing.
        /// </summary>
        internal void UpdateDepCostSQL(List<int> depids)
        {
            string sql;
            if (depids.Count > 0)
            {
                // A DB context set by the caller is reused; otherwise one is created and opened
                // here. Either way it goes to HandleCloseConnection when done.
                if (DB == null)
                {
                    DB = AppSession.GetDBContext();
                    DB.OpenConnection();
                }
                try
                {
                    // Sales order side: the dependency joins its PO line on PO id, tran type,
                    // sequence number and item, and its sales order line on order id, tran type,
                    // item and display order matched to the target line number.
                    sql = "UPDATE tblSalesOrderItem "
                          + " SET SOIStdCost = tblPOItem.POICostPer "
                          + " FROM tblDependency INNER JOIN "
                          + " tblPOItem ON tblDependency.SourceID = tblPOItem.POIPOID AND tblDependency.SourceTranType = tblPOItem.POITranID AND "
                          + " tblDependency.SourceLineNo = tblPOItem.POISeqNo AND tblDependency.DepItemID = tblPOItem.POIItemID INNER JOIN "
                          + " tblSalesOrderItem ON tblDependency.TargetID = tblSalesOrderItem.SOISOID AND tblDependency.TargetTranType = tblSalesOrderItem.SOISOTranTypeID AND "
                          + " tblDependency.DepItemID = tblSalesOrderItem.SOIItemID AND tblDependency.TargetLineNo = tblSalesOrderItem.SOIDisplayOrder "
                          + " WHERE tblDependency.DepID IN (" + string.Join(",", depids) + ")";

                    DB.ExecNonQuery(sql);

                    // Work order side: the dependency's target doc number and tran type match the
                    // work order, its target line number matches the process id of a step, and the
                    // step's component must be the same item as the PO line.
                    sql = "UPDATE tblWOComponent SET tblWOComponent.WOCStandardCost= tblPOItem.POICostPer "
                          + " FROM tblWorkOrder INNER JOIN "
                          + " tblWOProcess ON tblWorkOrder.WOID = tblWOProcess.WOID INNER JOIN "
                          + " tblWOComponent ON tblWOProcess.WOPID = tblWOComponent.WOPID INNER JOIN "
                          + " tblDependency ON tblWorkOrder.WODocNo = tblDependency.TargetID AND tblWorkOrder.WOTranType = tblDependency.TargetTranType AND "
                          + " tblWOProcess.WOProcessID = tblDependency.TargetLineNo AND tblWOComponent.WOCItemID = tblDependency.DepItemID INNER JOIN "
                          + " tblPOItem ON tblDependency.DepItemID = tblPOItem.POIItemID AND tblDependency.SourceID = tblPOItem.POIPOID AND "
                          + " tblDependency.SourceTranType = tblPOItem.POITranID AND tblDependency.SourceLineNo = tblPOItem.POISeqNo "
                          + " WHERE tblDependency.DepID IN (" + string.Join(",", depids) + ")";

                    DB.ExecNonQuery(sql);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    DBFunc.HandleCloseConnection(DB);
                }
            }
        }

        #endregion

        #region Prepare Linked PO and WO

        /// <summary>
        /// Build a list of LinkPO for a SO/RFQ for all of their kit lines.
        /// </summary>
        /// <returns></returns>
        private List<LinkedPO> PrepareLinkedPOsFromSalesOrder(int docNo)
        {
            // Existing dependencies targeting this sales order are loaded first and turned into
            // LinkedPO entries whatever their source type, so matching lines below update those
            // entries rather than adding duplicates.
            List<LinkedPO> results = new List<LinkedPO>();
            ItemGroupService itemGroupService = new ItemGroupService(AppSession);

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.DocNo", FilterValueArray = string.Format("{0}", docNo) });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.SalesOrder) });

            List<Dependency> depentries = this.List(filters, null, "");
            filters.Clear();
            foreach (Dependency depe in depentries)
            {
                LinkedPO ln = new LinkedPO();
                ReflectionHelper.CopyCommonProperties(depe, ln);
                results.Add(ln);

            }
            // The full order is loaded so every line type can be walked for purchased items.
            SalesOrderService soService = new SalesOrderService(this.AppSession);
            SalesOrder SO = soService.LoadAll(docNo);

            foreach (LineItem line in SO.LineItems)
            {
                // Plain lines add one entry per line date when the item is purchased.
                if (line is RegularSalesOrderLineItem)
                {
                    //Check for purchased items that are already linked
                    RegularSalesOrderLineItem reg = (RegularSalesOrderLineItem)line;

                    if (itemGroupService.GetIsPurchased(reg.ItemRef.Id))
                    {
                        LoadFromRegularSalesOrderLineItem(reg, results);
                    }
                }
                else if (line is ConfigBOMSalesOrderLineItem)
                {
                    //Check for purchased items that are already linked,if the kit is assembly list it?
                    ConfigBOMSalesOrderLineItem cbLine = (ConfigBOMSalesOrderLineItem)line;

                    //the kit itself is not purchase item
                    if (itemGroupService.GetIsPurchased(cbLine.ItemRef.Id))
                    {
                        LoadFromRegularSalesOrderLineItem(cbLine, results);
                    }
                    //sub items on the kit
                    foreach (ConfigBOMKitSelection selItem in cbLine.UnlinkedSelections)
                    {
                        if (itemGroupService.GetIsPurchased(selItem.ItemRef.Id))
                        {
                            LoadFromRegularSalesOrderLineItem(selItem, results);
                        }
                    }
                }
                else if (line is StyleSalesOrderLineItem)
                {
                    //sub items on the kit
                    StyleSalesOrderLineItem style = (StyleSalesOrderLineItem)line;
                    foreach (StyleSalesOrderSelection selItem in style.Selections)
                    {
                        if (itemGroupService.GetIsPurchased(style.ItemRef.Id))
                        {
                            LoadFromRegularSalesOrderLineItem(selItem, results);
                        }
                    }
                }
                else
                {
                    KitSalesOrderLineItem kit = (KitSalesOrderLineItem)line;

                    //Make list of component sales order line item ids, no si is actual dependency.
                    var dates = from d in kit.Dates
                                from st in d.ShipTos
                                from l in st.OrderLinkShipTos
                                group l by new { l.LineNo, l.ItemId, PromistDate = l.PromiseDate } into newGroup
                                select newGroup;

                    //Check components that are already linked
                    foreach (var itm in from i in kit.Selections
                                        where itemGroupService.GetIsPurchased(i.ItemRef.Id)
                                        join d in dates on i.LineNo equals d.Key.LineNo
                                        select new { d.Key.ItemId, d.Key.LineNo, PromiseDate = d.Key.PromistDate, QuantityUnfilled = d.Sum(z => z.QuantityUnfilled), i.UomConversionRate })
                    {
                        LinkedPO entry = results.Where(l => l.TargetInfo.DocNo == SO.DocNo && l.TargetInfo.TranType == SO.TranType && l.TargetInfo.LineNoOrStepId == itm.LineNo && l.TargetInfo.PromiseDate == itm.PromiseDate && l.ItemRef.Id == itm.ItemId).FirstOrDefault();
                        if (entry == null)
                        {
                            entry = new LinkedPO
                            {
                                IsNew = true,
                                ItemRef = new EntityRef { Id = itm.ItemId },
                                TargetInfo = new DependencyInfo { DocNo = SO.DocNo, TranType = SO.TranType, LineNoOrStepId = itm.LineNo, PromiseDate = itm.PromiseDate }
                            };
                            results.Add(entry);
                        }

                        entry.QuantityRequired = ConversionsHelper.GetSaveQty(itm.UomConversionRate,itm.QuantityUnfilled);
                    }
                }
            }

            // Drops entries not sourced from a PO whose required quantity is already met. Example:
            // required 5, linked 5 gives 0, so removed. New entries still hold quantity 0, so they
            // stay only while some demand is unfilled; PO-sourced links always stay.
            results.RemoveAll(w => w.SourceInfo.TranType != RecordTypeEnum.PurchaseOrder && w.QuantityRequired - w.Quantity <= 0);
            // Fills vendor, cost, unit and date data; it throws when the list is empty and may
            // append split entries.
            LoadLinkedPOInfo(SO, results);

            return results;
        }

        /// <summary>
        /// Mirror of the PO builder for work order links: lines and selections qualify when their
        /// item type is Assembly rather than purchased, and existing dependencies on the order are
        /// carried in as LinkedWO entries.
        /// </summary>
        private List<LinkedWO> PrepareLinkedWOsFromSalesOrder(int docNo)
        {
            List<LinkedWO> results = new List<LinkedWO>();
            ItemGroupService itemGroupService = new ItemGroupService(AppSession);

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.DocNo", FilterValueArray = string.Format("{0}", docNo) });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.SalesOrder) });

            List<Dependency> depentries = this.List(filters, null, "");
            filters.Clear();
            foreach (Dependency depe in depentries)
            {
                LinkedWO ln = new LinkedWO();
                ReflectionHelper.CopyCommonProperties(depe, ln);
                results.Add(ln);

            }
            SalesOrderService soService = new SalesOrderService(this.AppSession);
            SalesOrder SO = soService.LoadAll(docNo);

            foreach (LineItem line in SO.LineItems)
            {
                if (line is RegularSalesOrderLineItem)
                {
                    //Check for purchased items that are already linked
                    RegularSalesOrderLineItem reg = (RegularSalesOrderLineItem)line;
                    if (reg.ItemType == ItemTypeEnum.Assembly)
                    {
                        LoadFromRegularSalesOrderLineItem(reg, results);
                    }
                }
                else if (line is ConfigBOMSalesOrderLineItem)
                {
                    //Check for purchased items that are already linked,if the kit is assembly list it?
                    ConfigBOMSalesOrderLineItem cbLine = (ConfigBOMSalesOrderLineItem)line;

                    //the kit itself is not purchase item
                    if (cbLine.ItemType == ItemTypeEnum.Assembly)
                    {
                        LoadFromRegularSalesOrderLineItem(cbLine, results);
                    }
                    //sub items on the kit
                    foreach (ConfigBOMKitSelection selItem in cbLine.UnlinkedSelections)
                    {
                        if (selItem.ItemType == ItemTypeEnum.Assembly)
                        {
                            LoadFromRegularSalesOrderLineItem(selItem, results);
                        }
                    }
                }
                else if (line is StyleSalesOrderLineItem)
                {
                    //sub items on the kit
                    StyleSalesOrderLineItem style = (StyleSalesOrderLineItem)line;
                    // Unlike the PO builder, each style selection is tested on its own item type.
                    foreach (StyleSalesOrderSelection selItem in style.Selections)
                    {
                        if (selItem.ItemType == ItemTypeEnum.Assembly)
                        {
                            LoadFromRegularSalesOrderLineItem(selItem, results);
                        }
                    }
                }
                else
                {
                    KitSalesOrderLineItem kit = (KitSalesOrderLineItem)line;

                    //Make list of component sales order line item ids, no si is actual dependency.
                    var dates = from d in kit.Dates
                                from st in d.ShipTos
                                from l in st.OrderLinkShipTos
                                group l by new { l.LineNo, l.ItemId, PromistDate = l.PromiseDate } into newGroup
                                select newGroup;

                    //Check components that are already linked
                    foreach (var itm in from i in kit.Selections
                                        where i.ItemType == ItemTypeEnum.Assembly
                                        join d in dates on i.LineNo equals d.Key.LineNo
                                        select new { d.Key.ItemId, d.Key.LineNo, PromiseDate = d.Key.PromistDate, QuantityUnfilled = d.Sum(z => z.QuantityUnfilled), i.UomConversionRate })
                    {
                        LinkedWO entry = results.Where(l => l.TargetInfo.DocNo == SO.DocNo && l.TargetInfo.TranType == SO.TranType && l.TargetInfo.LineNoOrStepId == itm.LineNo && l.TargetInfo.PromiseDate == itm.PromiseDate && l.ItemRef.Id == itm.ItemId).FirstOrDefault();
                        if (entry == null)
                        {
                            entry = new LinkedWO
                            {
                                IsNew = true,
                                ItemRef = new EntityRef { Id = itm.ItemId },
                                TargetInfo = new DependencyInfo { DocNo = SO.DocNo, TranType = SO.TranType, LineNoOrStepId = itm.LineNo, PromiseDate = itm.PromiseDate }
                            };
                            results.Add(entry);
                        }

                        entry.QuantityRequired = ConversionsHelper.GetSaveQty(itm.UomConversionRate, itm.QuantityUnfilled);
                    }
                }
            }

            // Keeps WO-sourced links and any entry whose demand is not yet met, then fills in WO
            // details.
            results.RemoveAll(w => w.SourceInfo.TranType != RecordTypeEnum.WorkOrder && w.QuantityRequired - w.Quantity <= 0);
            LoadLinkedWOInfo(SO, results);

            return results;
        }

        /// <summary>
        /// Work order variant: every purchased component on every step is a demand keyed by the
        /// step id as line and the WO's promise date, with the component's remaining quantity as
        /// required.
        /// </summary>
        private List<LinkedPO> PrepareLinkedPOsFromWorkOrder(int docNo)
        {
            List<LinkedPO> results = new List<LinkedPO>();
            ItemGroupService itemGroupService = new ItemGroupService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.DocNo", FilterValueArray = string.Format("{0}", docNo) });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.WorkOrder) });

            List<Dependency> depentries = this.List(filters, null, "");
            filters.Clear();
            foreach (Dependency depe in depentries)
            {
                LinkedPO ln = new LinkedPO();
                ReflectionHelper.CopyCommonProperties(depe, ln);
                results.Add(ln);

            }
            WorkOrderService woService = new WorkOrderService(this.AppSession);
            WorkOrder WO = woService.LoadByDocNo(docNo, false, false);

            foreach (WorkOrderStep step in WO.Steps)
            {
                foreach (WorkOrderComponent comp in step.Components)
                {
                    // Components with nothing remaining still get an entry here; the removal below
                    // drops them when they are not PO-sourced.
                    if (itemGroupService.GetIsPurchased(comp.ItemRef.Id))
                    {
                        LinkedPO entry = results.Where(l => l.TargetInfo.DocNo == WO.DocNo && l.TargetInfo.TranType == WO.TranType && l.TargetInfo.LineNoOrStepId == step.StepRef.Id && l.TargetInfo.PromiseDate == WO.PromiseDate && l.ItemRef.Id == comp.ItemRef.Id).FirstOrDefault();
                        if (entry == null)
                        {
                            entry = new LinkedPO
                            {
                                IsNew = true,
                                ItemRef = comp.ItemRef,
                                TargetInfo = new DependencyInfo { DocNo = WO.DocNo, TranType = WO.TranType, LineNoOrStepId = step.StepRef.Id, PromiseDate = WO.PromiseDate }
                            };
                            results.Add(entry);
                        }

                        entry.QuantityRequired = ConversionsHelper.GetSaveQty(comp.UomConversionRate, comp.QuantityRemaining);
                    }
                }
            }

            results.RemoveAll(w => w.SourceInfo.TranType != RecordTypeEnum.PurchaseOrder && w.QuantityRequired - w.Quantity <= 0);
            // Work order steps supply the location for new entries inside LoadLinkedPOInfo, so the
            // WO is passed along.
            LoadLinkedPOInfo(WO, results);

            return results;
        }

        /// <summary>
        /// Work order variant for assembly components: only components with a positive remaining
        /// quantity and item type Assembly become demands, keyed by step id and the WO's promise
        /// date.
        /// </summary>
        private List<LinkedWO> PrepareLinkedWOsFromWorkOrder(int docNo)
        {
            List<LinkedWO> results = new List<LinkedWO>();
            ItemGroupService itemGroupService = new ItemGroupService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.DocNo", FilterValueArray = string.Format("{0}", docNo) });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TargetInfo.TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.WorkOrder) });

            List<Dependency> depentries = this.List(filters, null, "");
            filters.Clear();
            foreach (Dependency depe in depentries)
            {
                LinkedWO ln = new LinkedWO();
                ReflectionHelper.CopyCommonProperties(depe, ln);
                results.Add(ln);
            }
            WorkOrderService woService = new WorkOrderService(this.AppSession);
            WorkOrder WO = woService.LoadByDocNo(docNo, false, false);

            foreach (WorkOrderStep step in WO.Steps)
            {
                foreach (WorkOrderComponent comp in step.Components)
                {
                    if (comp.QuantityRemaining > 0 && comp.ItemType == ItemTypeEnum.Assembly)
                    {
                        LinkedWO entry = results.Where(l => l.TargetInfo.DocNo == WO.DocNo && l.TargetInfo.TranType == WO.TranType && l.TargetInfo.LineNoOrStepId == step.StepRef.Id && l.TargetInfo.PromiseDate == WO.PromiseDate && l.ItemRef.Id == comp.ItemRef.Id).FirstOrDefault();
                        if (entry == null)
                        {
                            entry = new LinkedWO
                            {
                                IsNew = true,
                                ItemRef = comp.ItemRef,
                                TargetInfo = new DependencyInfo { DocNo = WO.DocNo, TranType = WO.TranType, LineNoOrStepId = step.StepRef.Id, PromiseDate = WO.PromiseDate }
                            };
                            results.Add(entry);
                        }

                        entry.QuantityRequired = ConversionsHelper.GetSaveQty(comp.UomConversionRate, comp.QuantityRemaining);
                    }
                }
            }

            results.RemoveAll(w => w.SourceInfo.TranType != RecordTypeEnum.WorkOrder && w.QuantityRequired - w.Quantity <= 0);
            LoadLinkedWOInfo(WO, results);

            return results;
        }

        /// <summary>
        /// Adds or updates one LinkedPO per date of a sales order line, keyed by document, tran
        /// type, line number, promise date and item; config BOM and style selections come in
        /// through this signature too.
        /// </summary>
        private void LoadFromRegularSalesOrderLineItem(RegularSalesOrderLineItem reg, List<LinkedPO> results)
        {
            foreach (var SOID in reg.Dates)
            {
                LinkedPO entry = results.Where(l => l.TargetInfo.DocNo == reg.DocNo && l.TargetInfo.TranType == reg.TranType && l.TargetInfo.LineNoOrStepId == reg.LineNo && l.TargetInfo.PromiseDate == SOID.PromiseDate && l.ItemRef.Id == reg.ItemRef.Id).FirstOrDefault();
                // New entries carry the line's custom fields so CreateLinkedPOs can copy them onto
                // a new PO line.
                if (entry == null)
                {
                    entry = new LinkedPO
                    {
                        IsNew = true,
                        ItemRef = reg.ItemRef,
                        TargetInfo = new DependencyInfo { DocNo = reg.DocNo, TranType = reg.TranType, LineNoOrStepId = reg.LineNo, PromiseDate = SOID.PromiseDate },
                        CustomFields = reg.CustomFields
                    };
                    results.Add(entry);
                }

                // Description and required quantity are refreshed even on entries that came from
                // stored dependencies; the date's unfilled quantity is converted with the line's
                // rate.
                entry.Description = reg.Description;
                entry.QuantityRequired = ConversionsHelper.GetSaveQty(reg.UomConversionRate, SOID.QuantityUnfilled);
            }
        }

        /// <summary>
        /// Work order counterpart: one LinkedWO per line date, flagging new entries made from
        /// configured BOM lines through IsConfigBOM.
        /// </summary>
        private void LoadFromRegularSalesOrderLineItem(RegularSalesOrderLineItem reg, List<LinkedWO> results)
        {
            foreach (var SOID in reg.Dates)
            {
                LinkedWO entry = results.Where(l => l.TargetInfo.DocNo == reg.DocNo && l.TargetInfo.TranType == reg.TranType && l.TargetInfo.LineNoOrStepId == reg.LineNo && l.TargetInfo.PromiseDate == SOID.PromiseDate && l.ItemRef.Id == reg.ItemRef.Id).FirstOrDefault();
                if (entry == null)
                {
                    entry = new LinkedWO
                    {
                        IsNew = true,
                        ItemRef = reg.ItemRef,
                        TargetInfo = new DependencyInfo { DocNo = reg.DocNo, TranType = reg.TranType, LineNoOrStepId = reg.LineNo, PromiseDate = SOID.PromiseDate },
                        IsConfigBOM = reg is ConfigBOMSalesOrderLineItem
                    };
                    results.Add(entry);
                }

                entry.QuantityRequired = ConversionsHelper.GetSaveQty(reg.UomConversionRate, SOID.QuantityUnfilled);
            }
        }

        /// <summary>
        /// Enriches each PO link entry for editing: linked entries take their data from the PO and
        /// PO line, new ones from location, item, quote/RFQ and vendor records. Every entry is
        /// finalized into display units, and split-off entries are appended at the end.
        /// </summary>
        private void LoadLinkedPOInfo(IDoc doc, List<LinkedPO> results)
        {
            List<Location> locs = new LocationService(AppSession).List();
            QuoteRFQItemService rfqItemService = new QuoteRFQItemService(AppSession);

            IEnumerable<int> itemIds = results.Select(l => l.ItemRef.Id);
            // With no entries there is nothing to look up, so the resource message
            // NoItemsToFillDepency is thrown.
            if (itemIds.Count() == 0)
            {
                throw new Exception(FenneNix.Resources.ValidationErrors.NoItemsToFillDepency);
            }
            List<FilterField> filters = new List<FilterField>();
            // prepare item table select param.
            ItemForPurchaseService service = new ItemForPurchaseService(AppSession);
            // Purchase data for all items comes from one query using an IN filter over the
            // collected item ids; item-vendor rows are fetched the same way.
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Id",
                Operator = FilterOpEnum.ncIn,
                FilterValueArray = String.Join(",", itemIds)
            });

            List<ItemForPurchase> items = service.List(filters);

            ItemVendorService itemVendorService = new ItemVendorService(AppSession);
            filters.Clear();
            filters.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "ItemRef.Id",
                Operator = FilterOpEnum.ncIn,
                FilterValueArray = string.Join(",", itemIds)
            });
            List<ItemVendor> itemVendors = itemVendorService.List(filters);

            PurchaseOrderService poService = new PurchaseOrderService(AppSession);
            PurchaseOrderLineItemService poiService = new PurchaseOrderLineItemService(AppSession);
            // POs already loaded for linked entries are cached here so each PO is read once.
            List<PurchaseOrder> pos = new List<PurchaseOrder>();
            // Split-off entries are gathered apart and added after the loop, since adding to a
            // List while enumerating it with foreach throws InvalidOperationException.
            List<LinkedPO> drops = new List<LinkedPO>();
            foreach (LinkedPO dep in results)
            {
                //Get more information.
                ItemForPurchase item = items.Where(i => i.Id == dep.ItemRef.Id).FirstOrDefault();

                // if if it is a purchased item with PO
                if (dep.Id != 0)
                {
                    PurchaseOrder po = pos.Where(p => p.DocNo == dep.SourceInfo.DocNo).FirstOrDefault();
                    if (po == null)
                    {
                        po = poService.Load(dep.SourceInfo.DocNo);
                        pos.Add(po);
                    }
                    dep.PORef = new EntityRef { Id = po.DocNo, Name = po.DocNo.ToString() };
                    dep.VendorRef = po.VendorRef;
                    dep.LocationRef = po.LocationRef;
                    dep.IsDropShip = po.IsDropShip;
                    dep.StatusType = po.StatusType;

                    filters.Clear();
                    // The PO line is found by line number, item, tran type and doc number of the
                    // link's source; its rate, cost, unit, vendor part and description are copied,
                    // and the PO promise date becomes the ETA.
                    filters.Add(new FilterField
                    {
                        IsHidden = true,
                        PropertyName = "LineNo",
                        FilterValueArray = string.Format("{0}", dep.SourceInfo.LineNoOrStepId)
                    });
                    filters.Add(new FilterField
                    {
                        IsHidden = true,
                        PropertyName = "ItemRef.Id",
                        FilterValueArray = string.Format("{0}", dep.ItemRef.Id)
                    });
                    filters.Add(new FilterField
                    {
                        IsHidden = true,
                        PropertyName = "TranType",
                        FilterValueArray = string.Format("{0}", (int)dep.SourceInfo.TranType)
                    });
                    filters.Add(new FilterField
                    {
                        IsHidden = true,
                        PropertyName = "DocNo",
                        FilterValueArray = string.Format("{0}", dep.SourceInfo.DocNo)
                    });
                    PurchaseOrderLineItem poli = poiService.Load(filters);

                    dep.UomConversionRate = poli.UomConversionRate;
                    dep.Quantity = dep.Quantity;

                    dep.Cost = poli.Cost;
                    dep.ETA = po.PromiseDate;
                    dep.UomRef = poli.UomRef;
                    dep.VendorPartNo = poli.VendorPartNo;
                    dep.Description = poli.Description;

                    dep.IsNew = false;
                    // For read-only links or links sourced from a work order, the row shows only
                    // what the link covers and any extra demand is split into a new entry.
                    // Example: demand 10, link 6: this row shows 6 and a new entry needs 4.
                    if (dep.IsReadOnly || dep.SourceInfo.TranType == RecordTypeEnum.WorkOrder)
                    {
                        decimal demandQty = dep.QuantityRequired;
                        dep.QuantityRequired = dep.Quantity;
                        if (demandQty > dep.QuantityRequired)
                        {
                            // The split entry has no source, no PO, no allocations, Id 0 and
                            // quantity 0, so it is a new, unfilled suggestion with Processing
                            // status.
                            LinkedPO newFePO = new LinkedPO();
                            ReflectionHelper.CopyCommonProperties(dep, newFePO);

                            newFePO.SourceInfo = new DependencyInfo();
                            newFePO.StatusType = StatusTypeEnum.Processing;
                            newFePO.Allocations = new List<DependencyAllocation>();
                            newFePO.IsNew = true;
                            newFePO.Id = 0;
                            newFePO.PORef = null;
                            newFePO.QuantityRequired = demandQty - dep.QuantityRequired;
                            newFePO.Quantity = 0;

                            FinalizeLinkedPO(newFePO, item);
                            drops.Add(newFePO);
                        }
                    }
                }
                else
                {
                    // Unlinked entry: its location comes from the sales order, or from the
                    // matching work order step, else from the default location in the location
                    // list.
                    dep.ItemRef.Name = item.FullName;

                    EntityRef entLoc = null;
                    if (doc is SalesOrder)
                    {
                        entLoc = ((SalesOrder)doc).LocationRef;
                    }
                    else
                    {
                        WorkOrderStep WOStep = ((WorkOrder)doc).Steps.Where(s => s.StepRef.Id == dep.TargetInfo.LineNoOrStepId).FirstOrDefault();
                        if (WOStep != null)
                        {
                            entLoc = WOStep.LocationRef;
                        }
                    }
                    if (entLoc == null)
                    {
                        Location def = locs.Where(l => l.Id == SystemConsts.DefaultLocation).FirstOrDefault();
                        entLoc = new EntityRef(){Id=def.Id,Name = def.Name};
                    }
                    dep.LocationRef = entLoc;

                    // A purchase unit on the item replaces the stock unit, along with its
                    // conversion rate.
                    if (item.PurchaseUomRef != null)
                    {
                        dep.UomRef = item.PurchaseUomRef;
                        dep.UomConversionRate = item.PurchaseUomConversionRate.Value;
                    }
                    else
                    {
                        dep.UomRef = item.UomRef;
                    }
                    bool stdfound = false;
                    // On sales orders a quote/RFQ line marked selected decides cost and vendor
                    // first.
                    if (doc is SalesOrder)
                    {
                        //user selects the line items vendor from quote/rfq.
                        List<QuoteRFQItem> rfqItems = rfqItemService.List(dep);
                        QuoteRFQItem selected = rfqItems.Where(r => r.IsSelected == true).FirstOrDefault();
                        if (selected != null)
                        {
                            stdfound = true;

                            // The selected quote cost is converted to display scale with the
                            // entry's rate.
                            dep.Cost = ConversionsHelper.GetDisplayAmount(dep.UomConversionRate, selected.Cost, 1);

                            ItemVendor itemVendor =
                            itemVendors.Where(
                                iv => iv.ItemRef.Id == dep.ItemRef.Id && iv.VendorRef.Id == selected.RFQVendorID).FirstOrDefault();

                            if (itemVendor != null)
                            {
                                dep.VendorPartNo = itemVendor.VendorPartNo;

                                // ETA is the user's current date plus the vendor lead time in
                                // days; without a lead time the ETA is left as it was.
                                if (itemVendor.Leadtime != null)
                                {
                                    dep.ETA = AppSession.GetUserCurrentDateTime().Date.AddDays((int)itemVendor.Leadtime);
                                }
                                dep.VendorRef = itemVendor.VendorRef;
                                dep.UPC = itemVendor.VendorUPC;
                            }
                        }
                    }
                    // not quote/rfq provided, look for preferred vendor
                    if (stdfound == false)
                    {
                        if (item.PrefVendorRef != null && item.PrefVendorRef.Id != 0)
                        {
                            ItemVendor itemVendor =
                            itemVendors.Where(
                                iv => iv.ItemRef.Id == dep.ItemRef.Id && iv.VendorRef.Id == item.PrefVendorRef.Id).FirstOrDefault();

                            if (itemVendor != null)
                            {
                                dep.VendorPartNo = itemVendor.VendorPartNo;
                                dep.Cost = itemVendor.Cost;

                                if (itemVendor.Leadtime != null)
                                {
                                    dep.ETA = AppSession.GetUserCurrentDateTime().Date.AddDays((int)itemVendor.Leadtime);
                                }
                                dep.VendorRef = itemVendor.VendorRef;
                                dep.UPC = itemVendor.VendorUPC;
                            }
                        }
                        else
                        {
                            dep.Cost = item.Cost;
                        }
                    }
                }

                // Every entry, linked or new, goes through FinalizeLinkedPO once, which converts
                // its quantities to display scale.
                FinalizeLinkedPO(dep, item);
            }

            results.AddRange(drops);
        }

        /// <summary>
        /// Work order counterpart of LoadLinkedPOInfo: linked entries take status, ETA, unit and
        /// description from their WO, new ones from the assembly item, and split entries are
        /// appended after the loop.
        /// </summary>
        private void LoadLinkedWOInfo(IDoc doc, List<LinkedWO> results)
        {
            IEnumerable<int> itemIds = results.Select(l => l.ItemRef.Id);
            // An empty list throws the same resource message as the PO path.
            if (itemIds.Count() == 0)
            {
                throw new Exception(FenneNix.Resources.ValidationErrors.NoItemsToFillDepency);
            }
            List<FilterField> filters = new List<FilterField>();
            // prepare item table select param.
            AssemblyItemService service = new AssemblyItemService(AppSession);
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Id",
                Operator = FilterOpEnum.ncIn,
                FilterValueArray = String.Join(",", itemIds)
            });

            List<AssemblyItem> items = service.List(filters);
            WorkOrderService woService = new WorkOrderService(AppSession);
            List<WorkOrder> wos = new List<WorkOrder>();
            List<LinkedWO> drops = new List<LinkedWO>();
            foreach (LinkedWO dep in results)
            {
                //Get more information.
                AssemblyItem item = items.Where(i => i.Id == dep.ItemRef.Id).FirstOrDefault();

                if (dep.Id != 0)
                {
                    // Work orders are cached by doc number so each is loaded once.
                    WorkOrder wo = wos.Where(p => p.DocNo == dep.SourceInfo.DocNo).FirstOrDefault();
                    if (wo == null)
                    {
                        wo = woService.LoadByDocNo(dep.SourceInfo.DocNo, false, false);
                        wos.Add(wo);
                    }
                    dep.WORef = new EntityRef { Id = wo.DocNo, Name = wo.DocNo.ToString() };
                    dep.StatusType = wo.StatusType;


                    dep.Quantity = dep.Quantity;

                    dep.ETA = wo.PromiseDate;
                    dep.UomRef = wo.UomRef;
                    dep.Description = wo.Description;

                    dep.IsNew = false;
                    // Read-only links and links sourced from a PO show only what they cover;
                    // remaining demand becomes a new entry with Waiting status, no WO and quantity
                    // 0. Example: demand 8, link 5 gives a new entry for 3.
                    if (dep.IsReadOnly || dep.SourceInfo.TranType == RecordTypeEnum.PurchaseOrder)
                    {
                        decimal demandQty = dep.QuantityRequired;
                        dep.QuantityRequired = dep.Quantity;
                        if (demandQty > dep.QuantityRequired)
                        {
                            LinkedWO newFePO = new LinkedWO();
                            ReflectionHelper.CopyCommonProperties(dep, newFePO);

                            newFePO.SourceInfo = new DependencyInfo();
                            newFePO.StatusType = StatusTypeEnum.Waiting;
                            newFePO.Allocations = new List<DependencyAllocation>();
                            newFePO.IsNew = true;
                            newFePO.Id = 0;
                            newFePO.WORef = null;
                            newFePO.QuantityRequired = demandQty - dep.QuantityRequired;
                            newFePO.Quantity = 0;

                            FinalizeLinkedWO(newFePO, item);
                            drops.Add(newFePO);
                        }
                    }
                }
                else
                {
                    // Unlinked entries take name, description and unit from the assembly item.
                    dep.ItemRef.Name = item.FullName;

                    dep.Description = item.Description;
                    dep.UomRef = item.UomRef;
                }

                FinalizeLinkedWO(dep, item);
            }

            results.AddRange(drops);
        }

        /// <summary>
        /// Final step for each PO link entry: copies item group, UPC, manufacturer part and style
        /// matrix from the item, converts required and linked quantities to display scale, and
        /// marks the source type as PurchaseOrder.
        /// </summary>
        private void FinalizeLinkedPO(LinkedPO dep, ItemForPurchase item)
        {
            CompanyPrefService service = new CompanyPrefService(AppSession);
            bool usePOforCost = service.UsePurchUOMCosts;
            dep.ItemGroupRef = item.ItemGroupRef;
            // The item's UPC is written last, so it is the UPC the entry ends with.
            dep.UPC = item.UPC;
            dep.ManufacturerPartNo = item.ManufacturerPartNo;
            dep.StyleMatrixId = item.StyleMatrixId;
            dep.QuantityRequired = ConversionsHelper.GetDisplayQty(dep.UomConversionRate, dep.QuantityRequired);
            // Cost is converted to display scale only when the company preference UsePurchUOMCosts
            // is off; standard cost is always converted from the item cost.
            if (!usePOforCost)
            {
                dep.Cost = ConversionsHelper.GetDisplayAmount(dep.UomConversionRate, dep.Cost, 1);
            }
            dep.Quantity = ConversionsHelper.GetDisplayQty(dep.UomConversionRate, dep.Quantity);
            dep.StdCost = ConversionsHelper.GetDisplayAmount(dep.UomConversionRate, item.Cost, 1);
            dep.SourceInfo.TranType = RecordTypeEnum.PurchaseOrder;
        }

        /// <summary>
        /// Final step for each WO link entry: sets item group and make time (0 when unset) and
        /// marks the source type as WorkOrder.
        /// </summary>
        private void FinalizeLinkedWO(LinkedWO dep, AssemblyItem item)
        {
            dep.ItemGroupRef = item.ItemGroupRef;
            dep.QuantityRequired = dep.QuantityRequired;
            dep.SourceInfo.TranType = RecordTypeEnum.WorkOrder;
            dep.MakeTime = item.MakeTime.HasValue ? item.MakeTime.Value : 0;

            if (dep.IsNew)
            {
                dep.ETA = AppSession.GetUserCurrentDateTime().Date.AddDays(Convert.ToDouble(item.MakeTime));
            }
        }

        #endregion

        #region Basic Operation

        /// <summary>
        /// Loads by DepID and attaches the dependency's allocation rows, which CreateLinkedPOs and
        /// CreateLinkedWOs rely on when they reload existing links.
        /// </summary>
        public override Dependency Load(int id)
        {
            Dependency dep = base.Load(id);

            AppendAllocations(dep);

            return dep;
        }

        /// <summary>
        /// Loads the dependency for one item at one line date, on the source side when isSource is
        /// true, else the target side.
        /// </summary>
        public Dependency Load(int itemId, DependencyInfo info, bool isSource)
        {
            List<FilterField> filters = new List<FilterField>();
            string tranTypeFieldName, docNoFieldName, lineNoOrStepFieldName, promiseDateFieldName;
            // Column names come from the side prefix: with isSource false the filters use
            // TargetID, TargetTranType, TargetLineNo and TargetDate.
            string pr = isSource == true ? "Source" : "Target";

            tranTypeFieldName = string.Format("{0}TranType", pr);
            docNoFieldName = string.Format("{0}ID", pr);
            lineNoOrStepFieldName = string.Format("{0}LineNo", pr);
            promiseDateFieldName = string.Format("{0}Date", pr);

            filters.Add(new FilterField { IsHidden = true, FieldName = docNoFieldName, FilterValueArray = info.DocNo.ToString() });
            filters.Add(new FilterField { IsHidden = true, FieldName = tranTypeFieldName, FilterValueArray = string.Format("{0}", (int)info.TranType) });
            filters.Add(new FilterField { IsHidden = true, FieldName = lineNoOrStepFieldName, FilterValueArray = string.Format("{0}", info.LineNoOrStepId) });
            // Only the date part of the promise date is passed for the date column.
            filters.Add(new FilterField { IsHidden = true, FieldName = promiseDateFieldName, FieldType = DataTypeEnum.ncDatetime, DontAddTimePadding = true, FilterValueArray = string.Format("{0}", info.PromiseDate.Date) });
            filters.Add(new FilterField { IsHidden = true, FieldName = "DepItemID", FilterValueArray = string.Format("{0}", itemId) });

            Dependency dep = this.Load(filters);

            // Allocations are fetched only when a row was found, so a result with Id 0 keeps its
            // default list.
            if (dep.Id != 0)
            {
                AppendAllocations(dep);
            }
            return dep;

        }

        /// <summary>
        /// Same side-prefixed filters as the single Load, but returns every matching dependency
        /// with its allocations; this is how the allocation and association methods gather every
        /// link on one line date.
        /// </summary>
        public List<Dependency> List(int itemId, DependencyInfo info, bool isSource)
        {
            List<FilterField> filters = new List<FilterField>();
            string tranTypeFieldName, docNoFieldName, lineNoOrStepFieldName, promiseDateFieldName;
            string pr = isSource == true ? "Source" : "Target";

            tranTypeFieldName = string.Format("{0}TranType", pr);
            docNoFieldName = string.Format("{0}ID", pr);
            lineNoOrStepFieldName = string.Format("{0}LineNo", pr);
            promiseDateFieldName = string.Format("{0}Date", pr);

            filters.Add(new FilterField { IsHidden = true, FieldName = docNoFieldName, FilterValueArray = info.DocNo.ToString() });
            filters.Add(new FilterField { IsHidden = true, FieldName = tranTypeFieldName, FilterValueArray = string.Format("{0}", (int)info.TranType) });
            filters.Add(new FilterField { IsHidden = true, FieldName = lineNoOrStepFieldName, FilterValueArray = string.Format("{0}", info.LineNoOrStepId) });
            filters.Add(new FilterField { IsHidden = true, FieldName = promiseDateFieldName, FieldType = DataTypeEnum.ncDatetime, DontAddTimePadding = true, FilterValueArray = string.Format("{0}", info.PromiseDate.Date) });
            filters.Add(new FilterField { IsHidden = true, FieldName = "DepItemID", FilterValueArray = string.Format("{0}", itemId) });

            List<Dependency> results = this.List(filters);
            foreach (Dependency fepo in results)
            {
                AppendAllocations(fepo);
            }

            return results;
        }

        /// <summary>
        /// Deletes every dependency for the item on one source or target line date with raw SQL,
        /// and returns true once the statement runs.
        /// </summary>
        internal bool Delete(int itemId, DependencyInfo info, bool isSource)
        {
            bool bHaveDb = false;
            string tranTypeFieldName, docNoFieldName, lineNoOrStepFieldName, promiseDateFieldName;
            string pr = isSource == true ? "Source" : "Target";

            tranTypeFieldName = string.Format("{0}TranType", pr);
            docNoFieldName = string.Format("{0}ID", pr);
            lineNoOrStepFieldName = string.Format("{0}LineNo", pr);
            promiseDateFieldName = string.Format("{0}Date", pr);

            // A DB context set by the caller is used and left open; one created here is closed in
            // finally.
            if (this.DB == null)
            {
                this.DB = this.AppSession.GetDBContext();
            }
            else
            {
                bHaveDb = true;
            }

            // The date is formatted through DBFunc.FixDate before it goes into the statement; the
            // other values are written in as numbers.
            string sql = string.Format(" DELETE FROM tblDependency WHERE {0}={1} AND {2}={3} AND {4}={5} AND {6}={7} and DepItemID={8}",
                                          docNoFieldName, info.DocNo,
                                          tranTypeFieldName, (int)info.TranType,
                                          lineNoOrStepFieldName, info.LineNoOrStepId,
                                          promiseDateFieldName, DBFunc.FixDate(info.PromiseDate),
                                          itemId
                                          );
            try
            {
                this.DB.ExecNonQuery(sql);

                return true;
            }
            finally
            {
                if (!bHaveDb)
                {
                    DBFunc.HandleCloseConnection(DB);
                }
            }
        }

        /// <summary>
        /// The allocation service shares this service's DB context, so the lookup runs on the same
        /// connection.
        /// </summary>
        private void AppendAllocations(Dependency dep)
        {
            DependencyAllocationService allocService = new DependencyAllocationService(AppSession);
            allocService.DB = this.DB;

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "DependencyId", FilterValueArray = dep.Id.ToString() });
            dep.Allocations = allocService.List(filters);
        }

        #endregion

        #region Automatic Allocation

        /// <summary>
        /// Entry point for a changed source quantity, such as a PO line date; trims the links
        /// drawing on it.
        /// </summary>
        internal void HandleSourceQuantityChanged(Dependency source)
        {
            HandleQuantityChanged(source, true);
        }

        /// <summary>
        /// Entry point for a changed target quantity, such as a sales order line date.
        /// </summary>
        internal void HandleTargetQuantityChanged(Dependency target)
        {
            HandleQuantityChanged(target, false);
        }

        /// <summary>
        /// Caps the links on one line date so their total fits the changed quantity, handing it out
        /// by the links' target promise dates, earliest first; links cut to zero are deleted and
        /// the rest are saved with reconciled allocations.
        /// </summary>
        private void HandleQuantityChanged(Dependency sourceOrTarget, bool isSource)
        {
            if (this.DB == null)
            {
                this.DB = this.AppSession.GetDBContext();
            }

            try
            {
                DependencyInfo info = null;
                if (isSource)
                {
                    info = sourceOrTarget.SourceInfo;
                }
                else
                {
                    info = sourceOrTarget.TargetInfo;
                }
                // All dependencies for the item that share this dependency's line date on the
                // chosen side.
                List<Dependency> deps = this.List(sourceOrTarget.ItemRef.Id, info, isSource);

                decimal totalAvailable = deps.Sum(q => q.Quantity);
                // The absolute value is used, so a negative changed quantity trims by its size.
                decimal totalThisRun = Math.Abs(sourceOrTarget.Quantity);

                // A source that still covers all its links needs no change: links 5 and 4 against
                // a source of 9 or more return here.
                if(isSource && totalThisRun >=totalAvailable)
                {
                    return;
                }

                // For a target, a link total at or above the target quantity also returns here.
                if(!isSource && totalAvailable >=totalThisRun)
                {
                    return;
                }

                decimal leftToAllocate = totalThisRun;

                // Earliest target date is filled first. Example: links 5, 4 and 3 against a source
                // of 7 become 5, 2 and 0.
                foreach (var sod in deps.OrderBy(d => d.TargetInfo.PromiseDate))
                {
                    //allocate first Sales order line.
                    decimal expectedQty = sod.Quantity;
                    if (sod.Quantity > leftToAllocate)
                    {
                        expectedQty = leftToAllocate;
                    }

                    sod.Quantity = expectedQty;
                    leftToAllocate = leftToAllocate - expectedQty;
                }


                DependencyAllocationService depAllocService = new DependencyAllocationService(this.AppSession);
                depAllocService.DB = this.DB;

                foreach (var sod in deps.OrderBy(d => d.TargetInfo.PromiseDate))
                {
                    // Allocations are reconciled to each link's new quantity before it is saved or
                    // deleted, and then saved as a batch.
                    sod.ReconcileAllocations();
                    if (sod.Quantity == 0)
                    {
                        this.Delete(sod.Id);
                    }
                    else
                    {
                        this.Save(sod);
                    }

                    depAllocService.SaveBatch(sod.Allocations);
                }

                // Source changes may move PO lines, so demand-side standard costs are refreshed
                // from them.
                if(isSource)
                {
                    UpdateDepCostSQL(deps.Select(d => d.Id).ToList());
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Spreads a filled quantity from one fill line (identified by fillLineId and rType) over
        /// the links sharing the dependency's source line date, earliest target date first. The
        /// lookup uses SourceInfo while isSource picks the column prefix.
        /// </summary>
        internal void HandleQuantityFilledChanged(Dependency sourceOrTarget, RecordTypeEnum rType, int fillLineId, bool isSource = false)
        {
            if (this.DB == null)
            {
                this.DB = this.AppSession.GetDBContext();
            }

            try
            {
                DependencyInfo info = null;
                info = sourceOrTarget.SourceInfo;

                DependencyAllocationService depAllocService = new DependencyAllocationService(this.AppSession);
                depAllocService.DB = this.DB;

                // Ids of links that already had an allocation for this fill line; only the others
                // get new allocation rows later.
                List<int> evaled = new List<int>();
                List<Dependency> deps = this.List(sourceOrTarget.ItemRef.Id, info, isSource);
                decimal leftToAllocate = Math.Abs(sourceOrTarget.Quantity);
                foreach (var fepos in deps.OrderBy(z=>z.TargetInfo.PromiseDate))
                {
                    // Existing allocations for this fill line receive everything still left,
                    // reduced by how far the link is overfilled. Example: 8 left, link quantity 5,
                    // filled 7: diff -2 gives allocation 6, leaving 2.
                    foreach (var depalloc in fepos.Allocations.Where(d => d.TableId == fillLineId && d.RecordType == rType))
                    {
                        Dependency f = deps.Where(d => d.Id == depalloc.DependencyId).FirstOrDefault();

                        decimal allocateThis = leftToAllocate;
                        depalloc.QuantityAllocated = allocateThis;

                        // if quantityfilled is less than the actual
                        decimal actualFilled = f.QuantitySourceFilled;
                        if (!isSource)
                        {
                            actualFilled = f.QuantityTargetFilled;
                        }
                        decimal diff = f.Quantity - actualFilled;
                        if (diff < 0)
                        {
                            depalloc.QuantityAllocated += diff;
                        }

                        evaled.Add(f.Id);
                        depAllocService.Save(depalloc);

                        leftToAllocate = leftToAllocate - depalloc.QuantityAllocated;
                    }
                }

                // Anything left goes into new allocation rows on links not touched yet, using the
                // same overfill reduction.
                if (leftToAllocate > 0)
                {
                    foreach (var f in deps.Where(d => !evaled.Contains(d.Id)))
                    {
                        DependencyAllocation depalloc = new DependencyAllocation
                        {
                            TableId = fillLineId,
                            DependencyId = f.Id,
                            RecordType = rType
                        };
                        f.Allocations.Add(depalloc);
                        decimal allocateThis = leftToAllocate;

                        depalloc.QuantityAllocated = allocateThis;

                        // if quantityfilled is less than the actual
                        decimal actualFilled = f.QuantitySourceFilled;
                        if (!isSource)
                        {
                            actualFilled = f.QuantityTargetFilled;
                        }
                        decimal diff = f.Quantity - actualFilled;
                        if (diff < 0)
                        {
                            depalloc.QuantityAllocated += diff;
                        }
                        depAllocService.Save(depalloc);
                        leftToAllocate = leftToAllocate - depalloc.QuantityAllocated;
                    }
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
        /// <summary>
        /// Finds the dependency targeting this line date and, when its source is a purchase order,
        /// asks the PO service whether that PO is drop-ship; any other source returns false.
        /// </summary>
        public bool IsSourceDropShip(int itemId,DependencyInfo targetInfo)
        {
            Dependency dep = Load(itemId, targetInfo, false);
            if (dep.SourceInfo.TranType == RecordTypeEnum.PurchaseOrder)
            {
                PurchaseOrderService poService = new PurchaseOrderService(AppSession);
                return poService.IsDropShip(dep.SourceInfo.DocNo);
            }
            return false;
        }
        #endregion

        #region PO Associate/Disassociate

        /// <summary>
        /// Prepares association candidates for one PO line date: works out its open quantity, then
        /// fills outstanding demands for the item in the order the requirement service lists them.
        /// Quantities are worked in save scale and returned in display units.
        /// </summary>
        public List<RequiredDetailAssociation> GetRequiredDetailAssociations(PurchaseOrderLineItem POI, DateTime promiseDate, ref decimal displayOpenQty)
        {
            decimal rate = POI.UomConversionRate;

            // The date must equal promiseDate exactly, time included.
            PurchaseOrderLineItemDate POID = POI.Dates.Where(p => p.PromiseDate == promiseDate).FirstOrDefault();

            //retrieve all dependency for this PO date
            List<Dependency> allSourceDeps = this.List(POID.ItemRef.Id, new DependencyInfo { TranType = POID.TranType, DocNo = POID.DocNo, LineNoOrStepId = POID.LineNo, PromiseDate = POID.PromiseDate }, true);

            //compute the PO's remain balance.
            CompanyPrefService cpref = new CompanyPrefService(AppSession);
            // Rounding places come from the QtyDecimal company preference, 2 when unset.
            dynamic roundPlaces = cpref.GetPrefValue("QtyDecimal", typeof(int), 2);
            var pus = allSourceDeps.Sum(q => q.Quantity);
            // Open quantity is the date's unfilled quantity in save scale minus what its links
            // already take. Example: unfilled 10, links 3 and 2, gives 5.
            decimal POOpenQty = Math.Round(ConversionsHelper.GetSaveQty(rate, POID.QuantityUnfilled)-pus, roundPlaces);

            // Nothing left to give raises a UIException for the user.
            if (POOpenQty <= 0)
            {
                throw new UIException(FenneNix.Resources.ValidationErrors.POQuantityNotEnoughForAdditionalDeps);
            }

            // The caller gets the open quantity in display units through the ref parameter.
            displayOpenQty = Math.Round(ConversionsHelper.GetDisplayQty(rate, POOpenQty), roundPlaces);

            //get the list of available records proceesingase on priority - sales order line grouped by date.  
            //Top - SO Date ONLY
            //Next - SO Date and Stock Level
            //Next - Stock Level Only and pending SO's
            RequiredDetailAssociationService reqService = new RequiredDetailAssociationService(AppSession);

            // Requirements are filtered by item only; the order of the returned list sets who is
            // filled first.
            List<FilterField> single = new List<FilterField>();

            single.Add(new FilterField()
            {
                IsHidden = true,
                FieldType = DataTypeEnum.ncInt,
                PropertyName = "ItemRef.Id",
                FilterValueArray = POID.ItemRef.Id.ToString()
            });

            List<RequiredDetailAssociation> results = reqService.List(single);

            decimal leftToGive = POOpenQty;
            foreach (RequiredDetailAssociation item in results)
            {

                DateTime pdate = item.PromiseDate;
                // Work order demands are keyed by step id, all others by line number.
                int lineno = item.TranType == RecordTypeEnum.WorkOrder ? item.StepId : item.LineNo;
                int docNo = item.DocNo;
                RecordTypeEnum trantype = item.TranType;
               

                List<Dependency> allTargetDep = this.List(POID.ItemRef.Id, new DependencyInfo { TranType = item.TranType, DocNo = item.DocNo, LineNoOrStepId = lineno, PromiseDate = item.PromiseDate }, false);

                // Coverage for a demand counts this date's own links to it plus links from every
                // other source; the filter keeps other sources out of the first group so this date
                // is not counted twice.
                List<Dependency> fromOtherSources =
                    allTargetDep.Where(
                        d => !(d.SourceInfo.DocNo == POI.DocNo && d.SourceInfo.TranType == POI.TranType
                             && d.SourceInfo.LineNoOrStepId == POI.LineNo && d.SourceInfo.PromiseDate == POID.PromiseDate)).ToList();

                List<Dependency> fromCurrent =
                    allSourceDeps.Where(
                        d =>
                        d.TargetInfo.DocNo == docNo && d.TargetInfo.TranType == trantype &&
                        d.TargetInfo.LineNoOrStepId == lineno && d.TargetInfo.PromiseDate == pdate).ToList();

                fromCurrent.AddRange(fromOtherSources);

                item.QuantityPreviouslyAssociated = fromCurrent.Sum(d => d.Quantity);

                // Each demand gets its uncovered part capped by what remains. Example: open 10,
                // demands 6 (2 covered), 8 (none), 5: they get 4, 6 and 0, and the remainder goes
                // 10, 6, 0.
                decimal leftToAssoc = item.Quantity - item.QuantityPreviouslyAssociated;
                if (leftToAssoc > 0)
                {
                    if (leftToAssoc > leftToGive)
                    {
                        leftToAssoc = leftToGive;
                    }
                }
                else
                {
                    leftToAssoc = 0;
                }

                item.QuantityAssociated = leftToAssoc;
                leftToGive -= leftToAssoc;
                if (leftToGive < 0)
                {
                    leftToGive = 0;
                }

                // Figures are converted to display units with the PO line's rate and rounded for
                // the user.
                item.Quantity = Math.Round(ConversionsHelper.GetDisplayQty(rate, item.Quantity), roundPlaces);
                item.QuantityAssociated = Math.Round(ConversionsHelper.GetDisplayQty(rate, item.QuantityAssociated), roundPlaces);
                item.QuantityPreviouslyAssociated = Math.Round(ConversionsHelper.GetDisplayQty(rate, item.QuantityPreviouslyAssociated), roundPlaces);
            }
            // Demands already fully covered are removed; if none remain the same UIException is
            // raised.
            results.RemoveAll(q => q.Quantity - q.QuantityPreviouslyAssociated <= 0);

            if (results.Count == 0)
            {
                throw new UIException(FenneNix.Resources.ValidationErrors.POQuantityNotEnoughForAdditionalDeps);
            }

            return results;
        }

        /// <summary>
        /// Takes a list of incomplete 'RequiredDetailAssociation' and an existing poi date to create or update dependencies.
        /// For RequiredDetailAssociation, the SourceQty and targetQty are not required.  However, the keys to identify its targets is.
        /// This also is associating in a way relevant to the user who will see the PO before and after they do the operation.  That is,
        /// the source PO record already exists, on the other hand, we are dealing with demands (SO or WO), many of which don't exist yet
        /// physically.  Dependency records are also simply not presented to the user.  
        /// This method cannot update the PO items for the target system.  State of the targets remain unknown after this call.
        /// </summary>
        /// <param name="required"></param>
        /// <param name="poi"></param>
        /// <param name="promiseDate"></param>
        /// <returns></returns>
        public List<Dependency> AssociatedRequiredDetail(List<RequiredDetailAssociation> required, PurchaseOrderLineItem POI, DateTime promiseDate)
        {
            // The line date is matched by exact promise date, and its existing links are loaded so
            // each demand can update its link instead of adding a second one.
            PurchaseOrderLineItemDate POID = POI.Dates.Where(p => p.PromiseDate == promiseDate).FirstOrDefault();

            decimal rate = POI.UomConversionRate;

            List<Dependency> newDeps = new List<Dependency>();
            List<Dependency> newAllocation = this.List(POID.ItemRef.Id, new DependencyInfo { TranType = POID.TranType, DocNo = POID.DocNo, LineNoOrStepId = POID.LineNo, PromiseDate = POID.PromiseDate }, true);

            foreach (RequiredDetailAssociation demand in required)
            {
                DateTime pdate = demand.PromiseDate;
                int lineno = demand.TranType == RecordTypeEnum.WorkOrder ? demand.StepId : demand.LineNo;
                int docNo = demand.DocNo;
                RecordTypeEnum trantype = demand.TranType;


                // An existing link from this date to the demand's document, type, line or step and
                // date is reused; otherwise a new one is built pointing from this date to the
                // demand.
                Dependency dep = newAllocation.Where(d => d.TargetInfo.DocNo == docNo && d.TargetInfo.TranType == trantype && d.TargetInfo.LineNoOrStepId == lineno && d.TargetInfo.PromiseDate == pdate).FirstOrDefault();

                if (dep == null)
                {
                    dep = new Dependency
                    {
                        SourceInfo = new DependencyInfo { TranType = POID.TranType, DocNo = POID.DocNo, LineNoOrStepId = POID.LineNo, PromiseDate = POID.PromiseDate },
                        TargetInfo = new DependencyInfo { TranType = trantype, DocNo = docNo, LineNoOrStepId = lineno, PromiseDate = pdate },

                        ItemRef = POID.ItemRef
                    };
                }
                // The associated quantity is converted to save scale with the PO line's rate and
                // added to what the link already held.
                dep.Quantity = ConversionsHelper.GetSaveQty(POI.UomConversionRate, demand.QuantityAssociated) + dep.Quantity;

                // A total of zero deletes a stored link and never saves a new one; other totals
                // are saved and returned.
                if (dep.Quantity == 0)
                {
                    if (dep.Id != 0)
                    {
                        this.Delete(dep.Id);
                    }
                }
                else
                {
                    this.Save(dep);

                    newDeps.Add(dep);
                }
            }
            // Demand lines of saved links copy their new PO line cost.
            this.UpdateDepCostSQL(newDeps.Select(l => l.Id).ToList());

            return newDeps;
        }

        /// <summary>
        /// Work order variant: the WO is the source at step 1 and its promise date, and the open
        /// quantity is quantity ordered minus the WO's Quantity minus linked quantity, in one unit
        /// scale with no conversion.
        /// </summary>
        public List<RequiredDetailAssociation> GetRequiredDetailAssociations(WorkOrder WO, ref decimal displayOpenQty)
        {
            //retrieve all dependency for this WO
            List<Dependency> allSourceDeps = this.List(WO.ItemRef.Id, new DependencyInfo { TranType = WO.TranType, DocNo = WO.DocNo, LineNoOrStepId = 1, PromiseDate = WO.PromiseDate }, true);

            CompanyPrefService cpref = new CompanyPrefService(AppSession);
            dynamic roundPlaces = cpref.GetPrefValue("QtyDecimal", typeof(int), 2);
            var pus = allSourceDeps.Sum(q => q.Quantity);
            // Example: ordered 20, Quantity 5, links 8 and 4 give 20 - 5 - 12 = 3 open.
            decimal POOpenQty = Math.Round(WO.QuantityOrdered - WO.Quantity - pus, roundPlaces);

            if (POOpenQty <= 0)
            {
                throw new UIException(FenneNix.Resources.ValidationErrors.WOQuantityNotEnoughForAdditionalDeps);
            }

            displayOpenQty = POOpenQty;

            //get the list of available records proceesingase on priority - sales order line grouped by date.  
            //Top - SO Date ONLY
            //Next - SO Date and Stock Level
            //Next - Stock Level Only and pending SO's
            RequiredDetailAssociationService reqService = new RequiredDetailAssociationService(AppSession);

            List<FilterField> single = new List<FilterField>();

            single.Add(new FilterField()
            {
                IsHidden = true,
                FieldType = DataTypeEnum.ncInt,
                PropertyName = "ItemRef.Id",
                FilterValueArray = WO.ItemRef.Id.ToString()
            });

            List<RequiredDetailAssociation> results = reqService.List(single);

            // Demands are filled in list order exactly as in the PO variant, and the figures are
            // only rounded.
            decimal leftToGive = POOpenQty;
            foreach (RequiredDetailAssociation item in results)
            {

                DateTime pdate = item.PromiseDate;
                int lineno = item.TranType == RecordTypeEnum.WorkOrder ? item.StepId : item.LineNo;
                int docNo = item.DocNo;
                RecordTypeEnum trantype = item.TranType;

                List<Dependency> allTargetDep = this.List(WO.ItemRef.Id, new DependencyInfo { TranType = item.TranType, DocNo = item.DocNo, LineNoOrStepId = lineno, PromiseDate = item.PromiseDate }, false);

                List<Dependency> fromOtherSources =
                    allTargetDep.Where(
                        d => !(d.SourceInfo.DocNo == WO.DocNo && d.SourceInfo.TranType == WO.TranType
                             && d.SourceInfo.LineNoOrStepId == 1 && d.SourceInfo.PromiseDate == WO.PromiseDate)).ToList();

                List<Dependency> fromCurrent =
                    allSourceDeps.Where(
                        d =>
                        d.TargetInfo.DocNo == docNo && d.TargetInfo.TranType == trantype &&
                        d.TargetInfo.LineNoOrStepId == lineno && d.TargetInfo.PromiseDate == pdate).ToList();

                fromCurrent.AddRange(fromOtherSources);

                item.QuantityPreviouslyAssociated = fromCurrent.Sum(d => d.Quantity);

                decimal leftToAssoc = item.Quantity - item.QuantityPreviouslyAssociated;
                if (leftToAssoc > 0)
                {
                    if (leftToAssoc > leftToGive)
                    {
                        leftToAssoc = leftToGive;
                    }
                }
                else
                {
                    leftToAssoc = 0;
                }

                item.QuantityAssociated = leftToAssoc;
                leftToGive -= leftToAssoc;
                if (leftToGive < 0)
                {
                    leftToGive = 0;
                }

                item.Quantity = Math.Round(item.Quantity, roundPlaces);
                item.QuantityAssociated = Math.Round(item.QuantityAssociated, roundPlaces);
                item.QuantityPreviouslyAssociated = Math.Round(item.QuantityPreviouslyAssociated, roundPlaces);

            }
            results.RemoveAll(q => q.Quantity - q.QuantityPreviouslyAssociated <= 0);

            if (results.Count == 0)
            {
                throw new UIException(FenneNix.Resources.ValidationErrors.WOQuantityNotEnoughForAdditionalDeps);
            }

            return results;
        }
        /// <summary>
        /// Takes a list of incomplete 'RequiredDetailAssociation' and an existing WO to create or update dependencies.
        /// For RequiredDetailAssociation, the SourceQty and targetQty are not required.  However, the keys to identify its targets is.
        /// This also is associating in a way relevant to the user who will see the PO before and after they do the operation.  That is,
        /// the source WO record already exists, on the other hand, we are dealing with demands (SO or WO), many of which don't exist yet
        /// physically.  Dependency records are also simply not presented to the user.  
        /// This method cannot update the PO items for the target system.  State of the targets remain unknown after this call.
        /// </summary>
        /// <param name="required"></param>
        /// <param name="WO"></param>
        /// <returns></returns>
        public List<Dependency> AssociatedRequiredDetail(List<RequiredDetailAssociation> required, WorkOrder WO)
        {
            // Work order variant of the association step: links run from the WO at step 1 and its
            // promise date, quantities are added as given, and no cost update follows.
            List<Dependency> newDeps = new List<Dependency>();
            List<Dependency> poAllocation = this.List(WO.ItemRef.Id, new DependencyInfo { TranType = WO.TranType, DocNo = WO.DocNo, LineNoOrStepId = 1, PromiseDate = WO.PromiseDate }, true);

            foreach (RequiredDetailAssociation demand in required)
            {
                DateTime pdate = demand.PromiseDate;
                int lineno = demand.TranType == RecordTypeEnum.WorkOrder ? demand.StepId : demand.LineNo;
                int docNo = demand.DocNo;
                RecordTypeEnum trantype = demand.TranType;


                // Reuses the WO's existing link to the same demand document, type, line or step
                // and date when there is one.
                Dependency dep = poAllocation
                          .Where(d =>
                                 d.TargetInfo.DocNo == docNo && d.TargetInfo.TranType == trantype &&
                                 d.TargetInfo.LineNoOrStepId == lineno && d.TargetInfo.PromiseDate == pdate).FirstOrDefault();

                if (dep == null)
                {
                    dep = new Dependency
                    {
                        SourceInfo = new DependencyInfo { TranType = WO.TranType, DocNo = WO.DocNo, LineNoOrStepId = 1, PromiseDate = WO.PromiseDate },
                        TargetInfo = new DependencyInfo { TranType = trantype, DocNo = docNo, LineNoOrStepId = lineno, PromiseDate = pdate },

                        ItemRef = WO.ItemRef
                    };
                }

                // The associated quantity is added directly; a zero total deletes a stored link
                // and other totals are saved.
                dep.Quantity = demand.QuantityAssociated + dep.Quantity;

                if (dep.Quantity == 0)
                {
                    if (dep.Id != 0)
                    {
                        this.Delete(dep.Id);
                    }
                }
                else
                {
                    this.Save(dep);
                    newDeps.Add(dep);
                }
            }

            return newDeps;
        }

        #endregion PO Disassociate/Associate
    }
}
