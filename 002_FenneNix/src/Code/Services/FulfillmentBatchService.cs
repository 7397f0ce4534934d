/*
 * Builds fulfillment batches. It selects approved, open sales orders for a location and promise
 * date, turns them into batch order and line records, allocates on-hand stock to each line by bin
 * and lot, and stores the result. Run calls GetSalesOrders, then PopulateBatchSalesOrders,
 * PopulateBatchSOLines and Allocate in that order, and each step reads what the step before it
 * added to batch.SalesOrders. RunAndSave and SetIsExcluded set the batch's IsRunning flag before
 * the work and clear it in a finally block, and IsAnyJobInProgress reads that flag. SaveAll writes
 * the header and all child records through one shared database context inside a single
 * transaction.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FenneNix
{
    /// <summary>
    /// Data service for batch headers stored in the BatchShipNew table, the same table the
    /// order-selection query joins against to find orders already in a batch.
    /// </summary>
    public class FulfillmentBatchService : DataServiceAttributes<FulfillmentBatch>
    {
        /// <summary>
        /// Binds the service to the BatchShipNew table with Id as its key and the FulfillmentBatch
        /// record type.
        /// </summary>
        public FulfillmentBatchService(SessionInfo session)
            : base(session, "BatchShipNew", "Id", RecordTypeEnum.FulfillmentBatch, true)
        {
        }

        /// <summary>
        /// Only delegates to the base save. SaveAll calls it after assigning this service's DB, so
        /// the header is written inside SaveAll's transaction.
        /// </summary>
        public override FulfillmentBatch Save(FulfillmentBatch data)
        {
            return base.Save(data);
        }

        /// <summary>
        /// Returns true when at least one stored batch has IsRunning set. RunAndSave and
        /// SetIsExcluded set that flag while they work and clear it in their finally blocks.
        /// </summary>
        public bool IsAnyJobInProgress()
        {
            List<FilterField> filters = new List<FilterField>();
            // Matches only batches whose IsRunning column equals 1.
            filters.Add(new FilterField { IsHidden = true, FilterValueArray = "1", PropertyName = "IsRunning" });

            if (!List(filters).Any())
                return false;

            return true;

        }

        /// <summary>
        /// Finds the sales orders a batch should cover. The filters are built in a fixed order, and
        /// the placeholder {n} in the sql string stands for the n-th filter in the list. Every
        /// optional filter is appended to the list and to the sql string together, so positions and
        /// placeholders stay aligned. Each returned order has its items loaded before it is
        /// returned.
        /// </summary>
        public List<SalesOrder> GetSalesOrders(FulfillmentBatch batch)
        {
            SalesOrderService service = new SalesOrderService(AppSession);

            List<FilterField> filters = new List<FilterField>();
            // Filters 0 and 1 are joined by OR in the sql string. An order matches if it is for
            // the batch's location or has no location at all.
            filters.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = batch.LocationRef.Id.ToString() });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", Operator = FilterOpEnum.ncIsNull });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.SalesOrder) });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "IsApproved", FilterValueArray = "1" });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "IsClosed", FilterValueArray = "0" });
            // The value has an empty part before the comma and the batch promise date after it,
            // with a custom date macro on a date field.
            filters.Add(new FilterField { IsHidden = true, PropertyName = "PromiseDate", FieldType = DataTypeEnum.ncDate, DateMacro = DateMacroEnum.custom, FilterValueArray = string.Format(",{0}", batch.PromiseDate.ToString()) });
            // Selects document numbers already held by an active batch whose saved promise date is
            // on or before this batch's date. Filter 6 then uses this to keep such orders out of
            // the new batch.
            string isInBatch = string.Format("SELECT BatchShipSalesOrders.SODocNo " +
                        " FROM  BatchShipNew INNER JOIN " +
                                     " BatchShipSalesOrders ON BatchShipNew.Id = BatchShipSalesOrders.BatchShipId " +
                        " WHERE BatchShipNew.IsActive = 1 AND BatchShipSalesOrders.PromiseDate <= {0} ", DBFunc.FixDate(batch.PromiseDate));
            filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncNotIn, InSelectStatement = isInBatch });
            // Covers the seven fixed filters, indices 0 to 6. For example, with a ship method and
            // an item filter set, the string gains " AND {7}" and then " AND ({8})", and i ends at
            // 9.
            string sql = "({0} OR {1}) AND {2} AND {3} AND {4} AND ({5}) AND ({6}) ";
            int i = 7;
            // A null or zero ship method means all ship methods, so no filter is added for it.
            if (!batch.ShipMethodRef.IsNullOrZero())
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "ShipMethodRef.Id", FilterValueArray = batch.ShipMethodRef.Id.ToString() });
                sql = sql + " AND {" + i.ToString() + "}";
                i++;
            }
            if (!string.IsNullOrEmpty(batch.CustomerFilter)) // this is just to filter it so it'll be faster
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = batch.CustomerFilter });
                sql = sql + " AND {" + i.ToString() + "}";
                i++;
            }

            if (!string.IsNullOrEmpty(batch.ItemFilter))
            {
                // Keeps only orders that have at least one sales-order line whose item id is in
                // the cleaned item list.
                filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, InSelectStatement = string.Format("SELECT SOISOID FROM tblSalesOrderItem WHERE SOISOTranTypeID = {0} AND SOIItemID IN ({1})", (int)RecordTypeEnum.SalesOrder, SanitizeIdList(batch.ItemFilter)) });
                sql = sql + " AND ({" + i.ToString() + "})";
                i++;
            }
            if (!string.IsNullOrEmpty(batch.ClassFilter))
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, InSelectStatement = string.Format("SELECT SOISOID FROM tblSalesOrderItem  INNER JOIN ItemInventory ON tblSalesOrderItem.SOIItemID = ItemInventory.NCItemInventoryID WHERE tblSalesOrderItem.SOISOTranTypeID = {0} AND ItemInventory.DefaultClassId IN ({1})", (int)RecordTypeEnum.SalesOrder, string.Join(",", SanitizeIdList(batch.ClassFilter))) });
                sql = sql + " AND ({" + i.ToString() + "})";
                i++;
            }
            if (!string.IsNullOrEmpty(batch.ItemGroupFilter))
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, InSelectStatement = string.Format("SELECT SOISOID FROM tblSalesOrderItem  INNER JOIN ItemInventory ON tblSalesOrderItem.SOIItemID = ItemInventory.NCItemInventoryID WHERE tblSalesOrderItem.SOISOTranTypeID = {0} AND ItemInventory.MakeUseTypeID IN ({1})", (int)RecordTypeEnum.SalesOrder, string.Join(",", SanitizeIdList(batch.ItemGroupFilter))) });
                sql = sql + " AND ({" + i.ToString() + "})";
                i++;
            }
            // Keeps orders that contain an item supplied by one of the listed vendors, matched
            // through the ItemVendor table.
            if (batch.VendorFilter != null && !string.IsNullOrEmpty(batch.VendorFilter))
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, InSelectStatement = string.Format("SELECT SOISOID FROM tblSalesOrderItem  INNER JOIN ItemVendor ON tblSalesOrderItem.SOIItemID = ItemVendor.NCItemInventoryID WHERE tblSalesOrderItem.SOISOTranTypeID = {0} AND ItemVendor.NCVendorID IN ({1})", (int)RecordTypeEnum.SalesOrder, SanitizeIdList(batch.VendorFilter)) });
                sql = sql + " AND ({" + i.ToString() + "})";
                i++;
            }

            Sort sort = new Sort();
            string sortfield = "Date";
            // Orders are sorted by Date unless the batch asks for order number or promise date.
            // This order later decides which orders Allocate handles first.
            if (batch.OrderSOsBy == BatchShipOrderByEnum.OrderNo)
                sortfield = "DocNo";
            else if (batch.OrderSOsBy == BatchShipOrderByEnum.PromiseDate)
                sortfield = "PromiseDate";

            sort.Fields.Add(new SortField { PropertyName = sortfield });
            // The third argument passes the composed boolean expression that combines the filters
            // above.
            var soList = service.List(filters, sort, sql);

            // Each order gets the current session before LoadItems, and later steps read the
            // loaded lines.
            foreach (SalesOrder so in soList)
            {
                so.AppSession = AppSession;
                so.LoadItems();
            }

            return soList;
        }

        /// <summary>
        /// Keeps only the comma-separated parts that parse as integers, trimmed, so the result can
        /// go straight into a SQL IN list. For example, "3, x ,7" becomes "3,7" and "abc" becomes
        /// "NULL". IN (NULL) matches no rows, so an all-invalid filter selects nothing instead of
        /// producing an empty IN (). Callers pass it only non-empty strings.
        /// </summary>
        private static string SanitizeIdList(string ids)
        {
            int parsed;
            string result = string.Join(",", ids.Split(',').Select(p => p.Trim()).Where(p => int.TryParse(p, out parsed)));
            return result.Length == 0 ? "NULL" : result;
        }

        /// <summary>
        /// Adds one FulfillmentSalesOrder to batch.SalesOrders for each OrderToFill returned for
        /// the selected document numbers. A document number returned twice gives two entries. Each
        /// entry takes its promise date from the OrderToFill and its customer, ship-to and
        /// partial-shipping flag from the matching sales order.
        /// </summary>
        private void PopulateBatchSalesOrders(FulfillmentBatch batch, List<SalesOrder> salesOrders)
        {
            SalesOrderService salesorderService = new SalesOrderService(AppSession);
            // Sends only the document numbers of the selected orders, with null as the first
            // argument.
            var fofill = salesorderService.GetSOsToFill(null, salesOrders.Select(s => s.DocNo).ToArray());
            foreach (OrderToFill toFill in fofill)
            {
                SalesOrder so = salesOrders.Where(s => s.DocNo == toFill.DocNo).FirstOrDefault();
                batch.SalesOrders.Add(new FulfillmentSalesOrder
                {
                    DocNo = so.DocNo,
                    TranType = so.TranType,
                    PromiseDate = toFill.PromiseDate,
                    FilledStatus = FilledStatusEnum.None,
                    CustomerRef = so.CustomerRef,
                    ShipToRef = so.ShipToRef,
                    BatchShipId = batch.Id,
                    IsLoaded = true,
                    AllowShipPartial = so.AllowShipPartial,
                });
            }
        }

        /// <summary>
        /// Fills the Lines of every batch order from the sales order's item and ship-to
        /// combinations at the batch location. When any item, class, item-group or vendor filter is
        /// set, lines are limited to the items those filters allow. Lines whose item is sourced by
        /// drop ship are left out.
        /// </summary>
        private void PopulateBatchSOLines(FulfillmentBatch batch, List<SalesOrder> salesOrders)
        {
            DependencyService dependencyService = new DependencyService(AppSession);
            // Set when any of the four line-level filters is non-empty, so the allowed item ids
            // are queried once for the whole batch and not once per order.
            var includesfilters = false;
            if (batch.ItemFilter != null && !string.IsNullOrEmpty(batch.ItemFilter))
                includesfilters = true;

            if (batch.ClassFilter != null && !string.IsNullOrEmpty(batch.ClassFilter))
                includesfilters = true;

            if (batch.ItemGroupFilter != null && !string.IsNullOrEmpty(batch.ItemGroupFilter))
                includesfilters = true;

            if (batch.VendorFilter != null && !string.IsNullOrEmpty(batch.VendorFilter))
                includesfilters = true;

            var itemIds = new List<int>();

            if (includesfilters)
            {
                itemIds = GetItemIdFilters(batch, salesOrders);
            }
            foreach (FulfillmentSalesOrder bso in batch.SalesOrders)
            {
                SalesOrder salesOrder = salesOrders.Where(s => s.DocNo == bso.DocNo).FirstOrDefault();
                salesOrder.AppSession = AppSession;
                // Built from the batch entry's promise date, so each entry only takes the item and
                // ship-to combinations for its own promise date.
                OrderToFill otf = new OrderToFill { Date = salesOrder.Date, PromiseDate = bso.PromiseDate, DocNo = salesOrder.DocNo, TranType = salesOrder.TranType };
                var soItemShipTos = salesOrder.GetItemShipToCombos(otf, batch.LocationRef);

                if (includesfilters)
                {
                    // Inner join on item id keeps only combinations whose item is in itemIds.
                    // GetItemIdFilters returns distinct ids, so no combination is duplicated.
                    soItemShipTos = soItemShipTos.Join(itemIds, soi => soi.Line.ItemRef.Id, i => i, (soi, i) => soi).ToList();
                }

                foreach (LineItemShipToCombo soItemShipTo in soItemShipTos)
                {
                    // The dependency check is keyed by document, line number and ship-to promise
                    // date, so the same item can be kept on one line and skipped on another.
                    if (!dependencyService.IsSourceDropShip(soItemShipTo.Line.ItemRef.Id, new DependencyInfo { DocNo = soItemShipTo.DocNo, LineNoOrStepId = soItemShipTo.LineNo, PromiseDate = soItemShipTo.ShipTo.PromiseDate, TranType = RecordTypeEnum.SalesOrder }))
                    {
                        bso.Lines.Add(new FulfillmentSOLine
                        {
                            ItemRef = soItemShipTo.Line.ItemRef,
                            LineNo = soItemShipTo.LineNo,
                            QuantityUnfilled = soItemShipTo.ShipTo.QuantityUnfilled,
                            UomConversionRate = soItemShipTo.Line.UomConversionRate,
                            UomRef = soItemShipTo.Line.UomRef,
                            IsLoaded = true,
                        });
                    }
                }
            }
        }


        /// <summary>
        /// Returns the distinct item ids on the batch's selected sales-order lines that pass every
        /// filter set on the batch. PopulateBatchSOLines uses the result to trim each order's
        /// lines.
        /// </summary>
        private List<int> GetItemIdFilters(FulfillmentBatch batch, List<SalesOrder> salesOrders)
        {
            // Obtained as a dynamic service, so the List result is cast to
            // List<SalesOrderLineItem> below.
            dynamic soLineService = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, AppSession);
            List<FilterField> filters = new List<FilterField>();
            // Limits the search to lines of the orders GetSalesOrders already chose.
            filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, FilterValueArray = String.Join(",", salesOrders.Select(so => so.DocNo)) });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.SalesOrder) });
            if (!string.IsNullOrEmpty(batch.ItemFilter))
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", batch.ItemFilter) });
            }

            if (!string.IsNullOrEmpty(batch.ClassFilter))
            {
                filters.Add(new FilterField
                {
                    IsHidden = true,
                    PropertyName = "ItemRef.Id",
                    Operator = FilterOpEnum.ncIn,
                    InSelectStatement = string.Format("SELECT tblSalesOrderItem.SOIItemID FROM tblSalesOrderItem  INNER JOIN ItemInventory ON tblSalesOrderItem.SOIItemID = ItemInventory.NCItemInventoryID WHERE ItemInventory.DefaultClassId IN ({0})", SanitizeIdList(batch.ClassFilter))
                });
            }
            if (!string.IsNullOrEmpty(batch.ItemGroupFilter))
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", Operator = FilterOpEnum.ncIn, InSelectStatement = string.Format("SELECT tblSalesOrderItem.SOIItemID FROM tblSalesOrderItem  INNER JOIN ItemInventory ON tblSalesOrderItem.SOIItemID = ItemInventory.NCItemInventoryID WHERE ItemInventory.MakeUseTypeID IN ({0})", SanitizeIdList(batch.ItemGroupFilter)) });
            }
            if (!string.IsNullOrEmpty(batch.VendorFilter))
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", Operator = FilterOpEnum.ncIn, InSelectStatement = string.Format("SELECT tblSalesOrderItem.SOIItemID  FROM tblSalesOrderItem  INNER JOIN ItemVendor ON tblSalesOrderItem.SOIItemID = ItemVendor.NCItemInventoryID WHERE ItemVendor.NCVendorID IN ({0})", SanitizeIdList(batch.VendorFilter)) });
            }

            // Grouping by item id gives each item once, whatever number of lines it appears on.
            return (from i in ((List<SalesOrderLineItem>)soLineService.List(filters))
                    group i by i.ItemRef.Id into g
                    select g.Key).ToList();
        }

        /// <summary>
        /// Sets QuantityAllocated on the fill lines of every batch line, for batch orders that do
        /// not yet have a batch result. Each allocation is recorded in onhands, which is passed to
        /// every later AttemptToFill call. So stock taken by earlier lines in batch.SalesOrders is
        /// carried into the calls for later ones.
        /// </summary>
        private void Allocate(FulfillmentBatch batch, List<SalesOrder> salesOrders)
        {
            // Keyed by item, bin and, for tracked lots or serials, lot or serial number. Available
            // is reduced by every quantity allocated during this pass.
            List<Inventory> onhands = new List<Inventory>();

            // Stops when no batch order has any line, so there is nothing to allocate.
            if (batch.SalesOrders.SelectMany(s => s.Lines).Count() == 0)
            {
                return;
            }
            // Orders that already have a batch result are skipped and keep their existing fill
            // lines.
            foreach (FulfillmentSalesOrder bso in batch.SalesOrders.Where(s => s.BatchResultRef.IsNullOrZero()))
            {
                SalesOrder salesOrder = salesOrders.Where(d => d.DocNo == bso.DocNo).FirstOrDefault();
                List<SalesOrderLineItem> lineItems = salesOrder.GetSalesOrderLineItems();
                // An unsaved ship document with only the type and date set, used as the document
                // context for AttemptToFill.
                ShipDoc bogusSD = new ShipDoc { TranType = RecordTypeEnum.ShipDoc, Date = salesOrder.Date, };

                foreach (FulfillmentSOLine bsol in bso.Lines)
                {
                    // Allocation starts at zero for every fill line, so excluded orders end with
                    // all quantities at zero. SaveAll then deletes stored fill lines with zero
                    // quantity.
                    foreach (FulfillmentFillSOLine fill in bsol.FillLines) // clear out old fill lines
                    {
                        fill.QuantityAllocated = Decimal.Zero;
                    }
                    if (!bso.IsExcluded)
                    {
                        // make a bogus SDI to use its logic
                        SalesOrderLineItem soli = lineItems.Where(s => s.LineNo == bsol.LineNo).First();
                        ShipDocLineItem bogusSDI = new ShipDocLineItem();
                        // Copies the properties the two line types share, so the ship-document
                        // line carries the sales line's item, UOM and tracking settings into
                        // AttemptToFill.
                        ReflectionHelper.CopyCommonProperties<SalesOrderLineItem, ShipDocLineItem>(soli, bogusSDI);
                        if (soli.ItemType.IsTrackQuantityType())
                        {
                            // Requests the line's unfilled quantity at the batch location, given
                            // only the onhands records for this item.
                            bogusSDI.AttemptToFill(AppSession, bogusSD, batch.LocationRef.Id, bsol.QuantityUnfilled, false, true, onhands.Where(i => i.ItemRef.Id == bogusSDI.ItemRef.Id));
                            if (bogusSDI.Bins != null)
                            {
                                if (bogusSDI.TrackLotOrSerial)
                                {
                                    // Each lot or serial taken from each bin becomes a fill
                                    // candidate, with the quantity converted for display by the
                                    // line's UOM conversion rate.
                                    foreach (FulfillmentFillSOLine lotfill in bogusSDI.Bins.SelectMany(b => b.LotOrSerials).Select(lt => new FulfillmentFillSOLine { QuantityAllocated = bsol.UomConversionRate.GetDisplayQty(lt.Quantity), BinRef = lt.BinRef, LotOrSerialNo = lt.LotOrSerialNo, UomConversionRate = bsol.UomConversionRate }))
                                    {
                                        // A fill line for the same bin and lot is updated in place
                                        // and not duplicated, so rerunning keeps the stored fill
                                        // line and its Id.
                                        FulfillmentFillSOLine existingfill = bsol.FillLines.Where(f => f.BinRef.Id == lotfill.BinRef.Id && f.LotOrSerialNo == lotfill.LotOrSerialNo).FirstOrDefault();
                                        if (existingfill != null)
                                        {
                                            existingfill.QuantityAllocated = lotfill.QuantityAllocated;
                                        }
                                        else
                                        {
                                            bsol.FillLines.Add(lotfill);
                                        }

                                        Inventory inv = onhands.Where(i => i.ItemRef.Id == bogusSDI.ItemRef.Id && i.BinRef.Id == lotfill.BinRef.Id && i.LotOrSerialNo == lotfill.LotOrSerialNo).FirstOrDefault();
                                        if (inv == null)
                                        {
                                            inv = new Inventory { BinRef = lotfill.BinRef, ItemRef = bogusSDI.ItemRef, LotOrSerialNo = lotfill.LotOrSerialNo };
                                            onhands.Add(inv);
                                        }
                                        // Records what this line took from the bin and lot, so
                                        // later lines for the same item see it in onhands.
                                        inv.Available -= lotfill.QuantityAllocated;
                                    }
                                }
                                else
                                {
                                    // Same process as the lot branch, but fill lines and onhands
                                    // records are matched by bin only.
                                    foreach (FulfillmentFillSOLine binfill in bogusSDI.Bins.Select(b => new FulfillmentFillSOLine { QuantityAllocated = bsol.UomConversionRate.GetDisplayQty(b.Quantity), BinRef = b.BinRef, UomConversionRate = bsol.UomConversionRate }))
                                    {
                                        FulfillmentFillSOLine existingfill = bsol.FillLines.Where(f => f.BinRef.Id == binfill.BinRef.Id).FirstOrDefault();
                                        if (existingfill != null)
                                        {
                                            existingfill.QuantityAllocated = binfill.QuantityAllocated;
                                        }
                                        else
                                        {
                                            bsol.FillLines.Add(binfill);
                                        }
                                        Inventory inv = onhands.Where(i => i.ItemRef.Id == bogusSDI.ItemRef.Id && i.BinRef.Id == binfill.BinRef.Id).FirstOrDefault();
                                        if (inv == null)
                                        {
                                            inv = new Inventory { BinRef = binfill.BinRef, ItemRef = bogusSDI.ItemRef };
                                            onhands.Add(inv);
                                        }
                                        inv.Available -= binfill.QuantityAllocated;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An item that does not track quantity is filled entirely by one fill
                            // line with no bin. An existing fill line is reused, and otherwise one
                            // is added.
                            FulfillmentFillSOLine fill = bsol.FillLines.FirstOrDefault();
                            if (fill != null)
                            {
                                fill.QuantityAllocated = bsol.QuantityUnfilled;
                            }
                            else
                            {
                                bsol.FillLines.Add(new FulfillmentFillSOLine { QuantityAllocated = bsol.QuantityUnfilled, UomConversionRate = bsol.UomConversionRate });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a batch in memory without saving it. It throws a UIException when no sales order
        /// qualifies, before any batch entries are created. The three steps must stay in this
        /// order, because lines are built from the batch orders and allocation works on those
        /// lines.
        /// </summary>
        public FulfillmentBatch Run(FulfillmentBatch batch)
        {
            List<SalesOrder> salesOrders = GetSalesOrders(batch);

           if (salesOrders.Count == 0)
            {
                throw new UIException(ValidationErrors.FulfillmentBatchNoSalesOrders);
            }
            PopulateBatchSalesOrders(batch, salesOrders);
            PopulateBatchSOLines(batch, salesOrders);

            Allocate(batch, salesOrders);
           
            return batch;
        }

        /// <summary>
        /// Adds only the batch order entries for the matching sales orders, with no lines and no
        /// allocation.
        /// </summary>
        public void PopulateFulfillmentSalesOrderPublic(FulfillmentBatch batch)
        {
            PopulateBatchSalesOrders(batch, GetSalesOrders(batch));
        }

        /// <summary>
        /// Sets or clears the excluded flag on one batch order, then reallocates and saves that
        /// order together with related orders. The related orders are later ones in the same batch
        /// that have no result yet and share at least one item with it. These are the orders whose
        /// allocation can change when this order's stock is released or taken back.
        /// </summary>
        public FulfillmentBatch SetIsExcluded(int fulfillmentSalesOrderId, bool excluded)
        {
            FulfillmentSalesOrderService service = new FulfillmentSalesOrderService(AppSession);
            FulfillmentSalesOrder fso = service.Load(fulfillmentSalesOrderId);

            // An order that already has a batch result is read-only and cannot be changed.
            if (!(fso.BatchResultRef.IsNullOrZero()))
                throw new UIException(ValidationErrors.DocIsReadOnly);

            FulfillmentBatch batch = Load(fso.BatchShipId);
            fso.IsExcluded = excluded;
            batch.SalesOrders.Add(fso);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "BatchResultRef.Id", Operator = FilterOpEnum.ncIsNull });
            // Returns the ids of orders in the same batch with a higher Id than this one that have
            // a line for any item this order's lines contain.
            String sql = string.Format("SELECT BatchShipSalesOrders.Id " +
                        " FROM BatchShipSalesOrders INNER JOIN " +
                                     " BatchShipSOLines ON BatchShipSalesOrders.Id = BatchShipSOLines.BatchShipSalesOrdersId " +
                        " WHERE BatchShipSalesOrders.Id > {0} AND BatchShipSalesOrders.BatchShipId = {1} AND BatchShipSOLines.ItemId IN " +
                               "   (SELECT BatchShipSOLines.ItemId FROM   BatchShipSOLines WHERE  BatchShipSOLines.BatchShipSalesOrdersId = {0})" +
                        " GROUP BY BatchShipSalesOrders.Id ", fso.Id, fso.BatchShipId);
            filters.Add(new FilterField { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncIn, InSelectStatement = sql });
            batch.SalesOrders.AddRange(service.List(filters));
            // Each order is fully loaded, so Allocate sees its lines and existing fill lines.
            foreach (FulfillmentSalesOrder bso in batch.SalesOrders)
            {
                service.Load(bso);
            }
            // IsRunning stays set in the database while allocating and saving, and the finally
            // block clears it even when an exception is thrown.
            try
            {
                UpdateSingle(batch.Id, true, "IsRunning");
                // Reloads only the sales orders whose document numbers are in the batch.
                var salesOrders = GetSalesOrders(batch.SalesOrders);
                Allocate(batch, salesOrders);
                SaveAll(batch);
            }
            finally
            {
                UpdateSingle(batch.Id, false, "IsRunning");
            }
            return batch;
        }


        /// <summary>
        /// Loads the sales orders with the given document numbers and the SalesOrder type, with
        /// their items. Unlike the batch-based overload, it applies no location, approval or date
        /// filter.
        /// </summary>
        private List<SalesOrder> GetSalesOrders(List<FulfillmentSalesOrder> fsos)
        {
            SalesOrderService service = new SalesOrderService(AppSession);

            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)RecordTypeEnum.SalesOrder) });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", fsos.Select(s => s.DocNo.ToString())) });

            var soList = service.List(filters);

            foreach (SalesOrder so in soList)
            {
                so.AppSession = AppSession;
                so.LoadItems();
            }

            return soList;
        }


        /// <summary>
        /// Runs the batch and saves it as a rerun, so rows already stored for the batch's orders
        /// are replaced. IsRunning is cleared and FinishedDateTime is set in the finally block
        /// whether or not the run succeeds.
        /// </summary>
        public FulfillmentBatch RunAndSave(FulfillmentBatch batch)
        {
            batch.IsRunning = true;
            // A new batch has no row yet, so it is saved with IsRunning already true by SaveAll.
            // The finally block then clears the flag on the new row.
            if (batch.Id != 0)
            {
                UpdateSingle(batch.Id, true, "IsRunning");
            }
            try
            {
                batch = Run(batch);
                batch = SaveAll(batch, true);
                return batch;
            }
            finally
            {
                UpdateSingle(batch.Id, false, "IsRunning");
                UpdateSingle(batch.Id, DateTime.Now, "FinishedDateTime");
            }
        }

        /// <summary>
        /// Writes the header, orders, lines and fill lines in one transaction. All services share
        /// the DB context created here, and on any exception the whole write is rolled back and the
        /// exception is rethrown.
        /// </summary>
        private FulfillmentBatch SaveAll(FulfillmentBatch batch, bool isRerun = false)
        {
            // Assigned to this service's own DB as well, so the Save call below uses the same
            // connection and transaction as the child services.
            DB = AppSession.GetDBContext();

            FulfillmentSalesOrderService fsoService = new FulfillmentSalesOrderService(AppSession);
            fsoService.DB = DB;
            FulfillmentSOLineService solService = new FulfillmentSOLineService(AppSession);
            solService.DB = DB;
            FulfillmentFillSOLineService fillService = new FulfillmentFillSOLineService(AppSession);
            fillService.DB = DB;

            try
            {
                List<int> deletedFSO = new List<int>();
                DB.OpenConnection();
                DB.StartTransaction();

                // On a rerun of a stored batch, its BatchShipSalesOrders rows are deleted before
                // the fresh results are written.
                if (isRerun && batch.Id != 0)
                {
                    DB.ExecNonQuery(" delete from BatchShipSalesOrders where BatchShipId=" + batch.Id.ToString());
                }
                // Saved first so a new batch has an Id to store on every order below.
                batch = Save(batch);
                foreach (FulfillmentSalesOrder fso in batch.SalesOrders)
                {
                    fso.BatchShipId = batch.Id;

                    // An order is written only if it still has unfilled quantity. It must also
                    // qualify by one of three rules: the batch shows orders that must ship
                    // complete, the order allows partial shipping, or its filled status is All.
                    // Example: an order with partial shipping off, status None and that batch
                    // setting off is deleted if stored, and otherwise skipped. A skipped order
                    // with Id 0 is neither written nor removed from the list.
                    if (fso.Lines.Sum(a => a.QuantityUnfilled) > decimal.Zero && (batch.ShowOrdersThatMustShipComplete || fso.AllowShipPartial || fso.FilledStatus == FilledStatusEnum.All))
                    {
                        FulfillmentSalesOrder result = fsoService.Save(fso);

                        foreach (FulfillmentSOLine line in result.Lines)
                        {
                            line.BatchShipSalesOrdersId = result.Id;
                            // Lines with nothing unfilled are not written, and a stored copy of
                            // such a line is deleted.
                            if (line.QuantityUnfilled > decimal.Zero)
                            {
                                FulfillmentSOLine solResult = solService.Save(line); 
                                foreach (FulfillmentFillSOLine fill in solResult.FillLines)
                                {
                                    fill.LineRef = new EntityRef { Id = solResult.Id };
                                    // A stored fill line whose allocation dropped to zero is
                                    // deleted. Every other fill line is saved with the reference
                                    // to its parent line.
                                    if (fill.QuantityAllocated == decimal.Zero && fill.Id != 0)
                                    {
                                        fillService.Delete(fill.Id);
                                    }
                                    else
                                    {
                                        fillService.Save(fill);
                                    }
                                }
                            }
                            else
                            {
                                //need to delete this line and the none containing fill line item created by allocate
                                if (line.Id != 0)
                                    solService.Delete(line.Id);
                            }
                        }
                    }
                    else
                    {
                        // delete fso and contained contained children - that wont be filled up because shipping partials is not allowed
                        if (fso.Id != 0)
                        {
                            fsoService.Delete(fso.Id);
                            deletedFSO.Add(fso.Id);
                        }
                    }
                }
                // Deleted orders leave the in-memory list only after the commit succeeds, so a
                // rollback leaves the list unchanged.
                DB.CommitTransaction();
                batch.SalesOrders.RemoveAll(s => deletedFSO.Contains(s.Id));
                return batch;
            }
            catch
            {
                // Undoes every delete and save made in this call before the exception is rethrown.
                // The connection is still closed in the finally block.
                DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
    }
}
