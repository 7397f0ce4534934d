/*
 * Stores the lines of a reorder analysis result and turns selected lines into purchase orders,
 * work orders or updates to the records they came from. Quantities and cost are converted between
 * storage and display units by each line's UomConversionRate: ApplyDataConversion converts to
 * display units, and SaveConversions converts back before Save. UpdateItemProperties writes
 * computed reorder values onto the item, its per-location reorder point or its vendor record.
 * ProcessPurchaseOrders and ProcessWorkOrders take lines not yet linked to a document, attach each
 * to a new or existing order and stamp it with that order's DocNo, TranType and line. When the
 * analysis shows items by requirement, they also spread the ordered quantity over the demand rows
 * that GetRequiredDetails reads from a stored procedure, saving the shares as dependency records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace FenneNix
{
    /// <summary>
    /// Data service for ReorderAnalysisResultItem rows keyed by Id; on top of the base load, list
    /// and update calls it overrides the base data conversion hook and adds the order-creation
    /// routines below.
    /// </summary>
    public class ReorderAnalysisResultItemService : DataServiceAttributes<ReorderAnalysisResultItem>
    {
        /// <summary>
        /// Company preference read once in the constructor; when it is set, ApplyDataConversion
        /// leaves OrderIncrementRaw and MinOrderRaw in their stored units. A preference change made
        /// after this service is built is not seen by it.
        /// </summary>
        bool _usePurchUOMCosts;
        public ReorderAnalysisResultItemService(SessionInfo session)
            : base(session, "ReorderAnalysisResultItem", "Id", RecordTypeEnum.ReorderAnalysisResultItem, true)
        {
            CompanyPrefService cpService = new CompanyPrefService(session);
            _usePurchUOMCosts = cpService.UsePurchUOMCosts;
        }

        public override ReorderAnalysisResultItem Load(int id)
        {
            return base.Load(id:id);
        }

        /// <summary>
        /// Lists ReorderAnalysisResult rows whose ReorderAnalysisRef.Id is ROAId, sorted by Id
        /// descending, and returns the first Id, so the run with the highest Id wins. Returns 0
        /// when the analysis has no result rows, which callers have to treat as no run.
        /// </summary>
        public int GetRunId(int ROAId)
        {
            List<FilterField> filters = new List<FilterField>();
            ReorderAnalysisResultService rtSvc = new ReorderAnalysisResultService(AppSession);

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ReorderAnalysisRef.Id",
                FilterValueArray = ROAId.ToString()
            });
            Sort sort = new Sort();
            sort.Fields.Add(new SortField() { PropertyName = "Id", Direction = SortDirEnum.Desc });

            var rt = rtSvc.List(filters, sort).FirstOrDefault();
            if (rt != null)
            {
                return rt.Id;
            }
            return 0;
        }

        /// <summary>
        /// Finds the result line that a document line points to by matching DocNo, the numeric
        /// value of tranType and LineNoId, the three fields that ProcessPurchaseOrders and
        /// ProcessWorkOrders write onto a line once it has been ordered.
        /// </summary>
        public ReorderAnalysisResultItem Load(int docNo, RecordTypeEnum tranType, int lineNoId)
        {
            List<FilterField> filters = new List<FilterField>();

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "DocNo",
                FilterValueArray = docNo.ToString()
            });
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "TranType",
                FilterValueArray = string.Format("{0}", (int)tranType)
            });
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "LineNoId",
                FilterValueArray = string.Format("{0}", lineNoId)
            });

            return Load(filters: filters);

        }

        /// <summary>
        /// Converts the item's quantities and cost to storage units in place, saves it through the
        /// base service, then runs a direct update that clears the TranType column of the saved
        /// row, so a row written by Save carries no TranType. The order routines set TranType later
        /// through UpdateMultiple. The object handed in is left in storage units after the call.
        /// </summary>
        public override ReorderAnalysisResultItem Save(ReorderAnalysisResultItem data)
        {
            SaveConversions(data);

            data = base.Save(data);

            // The update targets data.Id taken from the object that base.Save returned.
            using (DB.Connection)
            {
                DB.ExecNonQuery(string.Format(" update {0} set TranType = null where {1} = {2}",
                    TableName, IdCol, data.Id));
            }
            return data;
        }

        /// <summary>
        /// Turns stored quantities and cost into display units using the line's UomConversionRate.
        /// A rate of 0, or IgnoreDataConversion being set, leaves every field as stored. Cost goes
        /// through GetDisplayAmount with an extra argument of 1 and the quantities through
        /// GetDisplayQty. SaveConversions applies the matching save calls to the same ten fields,
        /// so the two lists have to stay in step.
        /// </summary>
        internal override void ApplyDataConversion(object data)
        {
            ReorderAnalysisResultItem item = (ReorderAnalysisResultItem)data;
            if (IgnoreDataConversion || item.UomConversionRate == 0)
                return;

            item.Available = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.Available);
            item.OnOrder = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.OnOrder);
            item.Required = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.Required);
            item.ReorderAmount = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.ReorderAmount);
            item.ReorderPoint = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.ReorderPoint);
            item.MaxQty = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.MaxQty);
            item.HistoricalUsage = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.HistoricalUsage);
            item.AvgDailyUsage = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.AvgDailyUsage);
            item.Cost = ConversionsHelper.GetDisplayAmount(item.UomConversionRate, item.Cost, 1);
            item.OrderQuantity = ConversionsHelper.GetDisplayQty(item.UomConversionRate, item.OrderQuantity);

            // Order increment and minimum order are converted only when purchase-unit costs are
            // off. Convert.ToInt32 rounds a fractional display quantity to the nearest whole
            // number, with halves going to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
            if (!_usePurchUOMCosts)
            {
                if (item.OrderIncrementRaw.HasValue)
                    item.OrderIncrementRaw = Convert.ToInt32(ConversionsHelper.GetDisplayQty(item.UomConversionRate,
                        item.OrderIncrementRaw.Value));
                if (item.MinOrderRaw.HasValue)
                    item.MinOrderRaw = Convert.ToInt32(ConversionsHelper.GetDisplayQty(item.UomConversionRate,
                        item.MinOrderRaw.Value));
            }
        }
        /// <summary>
        /// Reverse of ApplyDataConversion, run by Save before the base save: each of the same ten
        /// fields goes through the save form of the helper, so a line loaded in display units is
        /// written back in storage units. The same guard on a zero rate and on IgnoreDataConversion
        /// applies, so such lines are saved unchanged.
        /// </summary>
        private void SaveConversions(ReorderAnalysisResultItem item)
        {
            if (IgnoreDataConversion || item.UomConversionRate == 0)
                return;

            item.Available = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.Available);
            item.OnOrder = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.OnOrder);
            item.Required = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.Required);
            item.ReorderAmount = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.ReorderAmount);
            item.ReorderPoint = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.ReorderPoint);
            item.MaxQty = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.MaxQty);
            item.HistoricalUsage = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.HistoricalUsage);
            item.AvgDailyUsage = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.AvgDailyUsage);
            item.Cost = ConversionsHelper.GetSaveAmount(item.UomConversionRate, item.Cost, 1);
            item.OrderQuantity = ConversionsHelper.GetSaveQty(item.UomConversionRate, item.OrderQuantity);
        }

        /// <summary>
        /// Copies values from the selected result lines (ncIds) back onto their source records, for
        /// each line and each requested property. Every property is routed to one of three
        /// dictionaries: the item record, the reorder point by location record for the analysis
        /// location, or the item vendor record for the line's vendor. Each non-empty dictionary is
        /// then written with one UpdateMultiple call, so a line can cause up to three updates. The
        /// dictionaries are cleared at the start of each line and reused.
        /// </summary>
        public void UpdateItemProperties(int ROAId, int[] ncIds, ROPItemPropertiesEnum[] properties)
        {
            ReorderAnalysisService roaService = new ReorderAnalysisService(AppSession);
            ReorderAnalysis roa = roaService.Load(ROAId);
            List<FilterField> filters = new List<FilterField>();

            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Id",
                Operator = FilterOpEnum.ncIn,
                FilterValueArray = String.Join(",", ncIds)
            });

            List<ReorderAnalysisResultItem> resultItems = List(filters);

            int locationId = 0;

            // A location is used only when the analysis works by reorder point and has a location
            // filter, and then the first id in that filter is taken. While locationId is 0,
            // nothing goes to the per-location record.
            if (roa.ShowItemWhenOption == ShowItemWhenOptionEnum.ReorderPoint && roa.LocationFilter.Count > 0)
            {
                locationId = roa.LocationFilter.First();
            }

            //Item Service
            ItemService itemService = new ItemService(AppSession);
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            Dictionary<string, object> rpLocData = new Dictionary<string, object>();
            Dictionary<string, object> itemVendorData = new Dictionary<string, object>();

            foreach (ReorderAnalysisResultItem item in resultItems)
            {
                itemData.Clear();
                rpLocData.Clear();
                itemVendorData.Clear();

                //ItemDataCollect based on selected answer
                string propName = string.Empty;
                object propValue = null;
                // propName starts as the enum name, so the enum names have to match property names
                // on the target records. Assemblies store lead time as MakeTime and reorder point
                // as BuildPoint instead. Listing the same property twice makes Dictionary.Add
                // throw on that line.
                foreach (ROPItemPropertiesEnum p in properties)
                {
                    //get prop name of the prop we are updating
                    propName = p.ToString();
                    switch (p)
                    {
                        case ROPItemPropertiesEnum.Leadtime:
                            propValue = item.Leadtime;
                            if (item.ItemType == ItemTypeEnum.Assembly)
                                propName = "MakeTime";
                            break;
                        case ROPItemPropertiesEnum.Cost:
                            propValue = item.Cost;
                            break;
                        // MaxQty and ReorderPoint take the computed values, not the line's stored
                        // MaxQty and ReorderPoint fields.
                        case ROPItemPropertiesEnum.MaxQty:
                            propValue = item.MaxQtyComputed;
                            break;
                        case ROPItemPropertiesEnum.ReorderPoint:
                            propValue = item.ReorderPointComputed;
                            if (item.ItemType == ItemTypeEnum.Assembly)
                                propName = "BuildPoint";
                            break;
                    }

                    // Routing, checked in order: for a part with an analysis location, MaxQty and
                    // ReorderPoint go to the per-location record; for a part, Cost and Leadtime go
                    // to the item vendor record whether or not there is a location; everything
                    // else goes to the item record. That includes every property of an assembly
                    // and a part's MaxQty or ReorderPoint when there is no location. Example: a
                    // part with locationId 7 and properties Cost and MaxQty yields itemVendorData
                    // holding Cost, rpLocData holding MaxQty, and no item update.
                    if (locationId != 0 && p != ROPItemPropertiesEnum.Cost && p != ROPItemPropertiesEnum.Leadtime && item.ItemType == ItemTypeEnum.Part)
                    {
                        rpLocData.Add(propName, propValue);
                    }
                    else if (item.ItemType == ItemTypeEnum.Part && (p == ROPItemPropertiesEnum.Cost || p == ROPItemPropertiesEnum.Leadtime)) // a part's lead time is its vendor's (ItemVendor.Leadtime)
                    {
                        itemVendorData.Add(propName, propValue);
                    }
                    else
                    {
                        itemData.Add(propName, propValue);
                    }
                }

                // Item updates are stamped with the session user and the user's current time. They
                // go through whatever service DataServiceHelper returns for the record type that
                // matches the line's item type.
                if (itemData.Count > 0)
                {
                    itemData.Add("RecordInfo.ModifiedBy", AppSession.UserName);
                    itemData.Add("RecordInfo.ModifiedDate", AppSession.GetUserCurrentDateTime());
                    dynamic svc = DataServiceHelper.GetService(itemService.GetRecordTypeByItemType(item.ItemType),
                        AppSession);
                    svc.UpdateMultiple(item.ItemRef.Id, itemData);
                }

                //RPLOC
                if (rpLocData.Count > 0)
                {
                    ReorderPointByLocationService rpLocService = new ReorderPointByLocationService(AppSession);
                    filters.Clear();
                    filters.Add(new FilterField()
                    {
                        IsHidden = true,
                        PropertyName = "LocationRef.Id",
                        FilterValueArray = locationId.ToString()
                    });
                    filters.Add(new FilterField()
                    {
                        IsHidden = true,
                        PropertyName = "ItemRef.Id",
                        FilterValueArray = item.ItemRef.Id.ToString()
                    });
                    // Looks up this item's reorder point record at the analysis location. An ID of
                    // 0 is taken to mean that none exists, so one is created and saved first,
                    // giving the update below a row to write to.
                    var rpLoc = rpLocService.Load(filters:filters);
                    if (rpLoc.ID == 0)
                    {
                        rpLoc.ItemRef = item.ItemRef;
                        rpLoc.LocationRef = new EntityRef() {Id = locationId};
                        rpLoc = rpLocService.Save(rpLoc);
                    }
                    rpLocService.UpdateMultiple(rpLoc.ID, rpLocData);
                }

                //ItemVendor (Cost)
                if (itemVendorData.Count > 0 && !item.VendorRef.IsNullOrZero())
                {
                    //get previous 
                    ItemVendorService itemVendorService = new ItemVendorService(AppSession);
                    // Vendor values are written only when the line has a vendor, so for a part
                    // without one any chosen Cost or Leadtime is dropped. The filters list from
                    // the selection query is reused and cleared first.
                    filters.Clear();
                    filters.Add(new FilterField()
                    {
                        IsHidden = true,
                        PropertyName = "VendorRef.Id",
                        FilterValueArray = item.VendorRef.Id.ToString()
                    });
                    filters.Add(new FilterField()
                    {
                        IsHidden = true,
                        PropertyName = "ItemRef.Id",
                        FilterValueArray = item.ItemRef.Id.ToString()
                    });
                    var itemVendor = itemVendorService.Load(filters: filters);
                    // A missing item vendor record is created with the line's item, vendor and
                    // cost and saved, and UpdateMultiple then writes the chosen values onto it.
                    if (itemVendor.Id == 0)
                    {
                        itemVendor.ItemRef = item.ItemRef;
                        itemVendor.VendorRef = item.VendorRef;
                        itemVendor.Cost = item.Cost;//will be saved in the update
                        itemVendor = itemVendorService.Save(itemVendor);
                    }
                    itemVendorService.UpdateMultiple(itemVendor.Id, itemVendorData);
                }
            }
        }

        /// <summary>
        /// Creates or extends purchase orders for the selected result lines and returns every order
        /// it touched. Only lines in ncIds that have a vendor, a Cost above 0 and no DocNo yet are
        /// taken, so lines already ordered are skipped on a repeat call. Each order is kept in
        /// processedPOs and found again by vendor and location, so all lines for one vendor in a
        /// call land on the same order. Dependency ids saved along the way have their costs
        /// refreshed in one call at the end.
        /// </summary>
        public List<PurchaseOrder> ProcessPurchaseOrders(int ROAId, int[] ncIds, bool useSuggestedQty, bool addToExistingPO, int? locId)
        {
            PurchaseOrderService poService = new PurchaseOrderService(AppSession);
            DocNoHelper dnhlpr = new DocNoHelper(AppSession);
            DependencyService depService = new DependencyService(AppSession);
            List<int> depUpdate = new List<int>();
            List<PurchaseOrder> processedPOs = new List<PurchaseOrder>();

            ReorderAnalysis ROA = new ReorderAnalysisService(AppSession).Load(ROAId);

            List<FilterField> filters = new List<FilterField>();
            PurchaseOrder po = null;

            filters.Add(new FilterField() { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncIn, FilterValueArray = String.Join(",", ncIds) });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "VendorRef.Id", Operator = FilterOpEnum.ncNotIsNull });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "Cost", Operator = FilterOpEnum.ncGreaterThan, FilterValueArray = "0" });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIsNull });
            List<ReorderAnalysisResultItem> resultsItems = List(filters);

            // Order location, by precedence: the explicit locId; otherwise the first analysis
            // location when the analysis works by reorder point and has a location filter;
            // otherwise SystemConsts.DefaultLocation. The one location is used for every order in
            // the call.
            int polocId = 0;

            if (locId.HasValue)
            {
                polocId = locId.Value;
            }
            else if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.ReorderPoint && ROA.LocationFilter.Count > 0)
            {
                polocId = ROA.LocationFilter.First();
            }
            else
            {
                polocId = SystemConsts.DefaultLocation;
            }

            foreach (ReorderAnalysisResultItem item in resultsItems.OrderBy(i => i.VendorRef.Id))
            {
                // With useSuggestedQty, the suggested quantity replaces OrderQuantity and is
                // stored on the line at once, before the positive check. A line whose quantity
                // ends up 0 or less gets no order and no DocNo, so it stays selectable later.
                if (useSuggestedQty)
                {
                    item.OrderQuantity = item.SuggestedOrderQuantity;
                    UpdateSingle(item.Id, item.OrderQuantity, "OrderQuantity");
                }

                if (item.OrderQuantity > 0)
                {
                    //PO Section
                    po = processedPOs.Where(p => p.VendorRef.Id == item.VendorRef.Id && p.LocationRef.Id == polocId).FirstOrDefault();

                    // No order yet for this vendor in this call. With addToExistingPO, the newest
                    // order by Date for the same vendor and location whose StatusType is below 400
                    // is loaded in full and reused. If that option is off or nothing matches, a
                    // new order is made.
                    if (po == null)
                    {
                        if (addToExistingPO)
                        {
                            //get most recent PO for the same vendor that's not closed/invoiced/void
                            filters.Clear();
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "VendorRef.Id", FilterValueArray = item.VendorRef.Id.ToString() });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = polocId.ToString() });
                            filters.Add(new FilterField() { IsHidden = true, PropertyName = "StatusType", Operator = FilterOpEnum.ncLessThan, FilterValueArray = 400.ToString() });
                            Sort sort = new Sort();
                            sort.Fields.Add(new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc });
                            List<PurchaseOrder> pos = poService.List(filters, sort);
                            if (pos.Count != 0)//exists, use that
                            {
                                //load the complete PO for the processed POs
                                po = poService.LoadAll(pos.First().DocNo);
                                processedPOs.Add(po);
                            }
                        }
                        if (po == null)//did not get from existing POs or none exist
                        {
                            // A new order gets its dates from DateIntervalInfo and a promise date
                            // equal to its date plus the lead time, in days, of the line that
                            // created it. Its document number is taken before the save. IsNew is
                            // true only for this first Save and false for the later line saves on
                            // the order.
                            po = new PurchaseOrder();
                            DateIntervalInfo dInfo = new DateIntervalInfo(AppSession);
                            dInfo.InitializeDates(po);
                            po.PromiseDate = po.Date.AddDays(item.Leadtime);
                            po.DocNo = dnhlpr.GetDocNo(true, 0, RecordTypeEnum.PurchaseOrder);
                            po.AppSession = AppSession;
                            po.VendorRef = item.VendorRef;
                            po.LocationRef = new EntityRef() { Id = polocId };
                            po.IsNew = true;
                            poService.Save(po);
                            po.IsNew = false;
                            processedPOs.Add(po);
                        }
                    }
                    //polocId is the id of the location specifed in the Reorder Proposal Report Design
                    PurchaseOrderLineItem poLineItem = po.GetPurchaseOrderLineItems().Where(l => l.ItemRef.Id == item.ItemRef.Id).FirstOrDefault();
                    // When the item is already on the order, this line's quantity is added to the
                    // first date entry of that order line. Otherwise a new order line is added,
                    // carrying the result line's conversion rate and cost, and its first date
                    // entry gets the quantity. Example: an order line already holding 10 plus a
                    // result line ordering 5 ends at 15.
                    bool newLineItem = false;
                    if (poLineItem == null)
                    {
                        newLineItem = true;
                        poLineItem = po.AddPurchaseOrderLineItem(item.ItemRef.Id, 1);
                        poLineItem.UomConversionRate = item.UomConversionRate;
                        poLineItem.Cost = item.Cost;
                    }

                    var poLid = poLineItem.Dates.FirstOrDefault();
                    if (newLineItem)
                    {
                        poLid.Quantity = item.OrderQuantity;
                    }
                    else
                    {
                        poLid.Quantity += item.OrderQuantity;
                    }

                    // The object returned by the save supplies the Id and LineNo used for the
                    // stamp and the dependencies below.
                    poLineItem = po.SavePurchaseOrderLineItem(poLineItem);

                    //update item fields
                    Dictionary<string, object> itemData = new Dictionary<string, object>();
                    // Stamps the result line with the order it went to. The DocNo written here is
                    // what the DocNo-is-null selection filter checks, which keeps the line out of
                    // later runs. DocQuantity is stored in storage units using the order line's
                    // conversion rate.
                    itemData.Add("DocNo", po.DocNo);
                    itemData.Add("TranType", (int)po.TranType);
                    itemData.Add("LineNoId", poLineItem.Id);
                    itemData.Add("DocQuantity", ConversionsHelper.GetSaveQty(poLineItem.UomConversionRate, item.OrderQuantity));
                    UpdateMultiple(item.Id, itemData);

                    //do this only is ShowItems when == Required
                    if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.Required)
                    {
                        // Dependencies are built only when the analysis shows items by
                        // requirement. The quantity to hand out starts at the order line's full
                        // quantity, minus what existing dependencies for this order, line, promise
                        // date and item already hold, converted to display units. It is then
                        // handed to the demand rows in the order GetRequiredDetails returned them,
                        // each row getting at most its own required quantity.
                        List<Dependency> potentialDeps = GetRequiredDetails(ROA, item.ItemRef.Id, poLineItem.UomConversionRate);

                        decimal dirtyQuantity = poLineItem.Quantity;
                        filters.Clear();
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceID", FilterValueArray = po.DocNo.ToString() });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceTranType", FilterValueArray = string.Format("{0}", (int)po.TranType) });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceLineNo", FilterValueArray = string.Format("{0}", poLineItem.LineNo) });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceDate", FilterValueArray = string.Format("{0}", poLid.PromiseDate.Date) });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "DepItemID", FilterValueArray = string.Format("{0}", item.ItemRef.Id) });
                        List<Dependency> existingDeps = depService.List(filters);

                        dirtyQuantity -= ConversionsHelper.GetDisplayQty(poLineItem.UomConversionRate,
                            existingDeps.Sum(d => d.Quantity));

                        // Example: an order line of 10 with existing dependencies holding 3 leaves
                        // 7. Demands of 5 and 4 then receive 5 and 2, the remaining quantity
                        // reaches 0 and the loop stops.
                        foreach (Dependency potDep in potentialDeps)
                        {
                            if (dirtyQuantity <= 0)
                                break;

                            decimal dQty = dirtyQuantity;
                            if (potDep.Quantity < dQty)
                                dQty = potDep.Quantity;

                            if (dQty > 0)
                            {
                                //create dep
                                Dependency dep = existingDeps.Where(d => d.TargetInfo.DocNo == potDep.TargetInfo.DocNo
                                                                         && d.TargetInfo.TranType ==
                                                                         potDep.TargetInfo.TranType
                                                                         && d.TargetInfo.LineNoOrStepId ==
                                                                         potDep.TargetInfo.LineNoOrStepId
                                                                         && d.TargetInfo.PromiseDate ==
                                                                         potDep.TargetInfo.PromiseDate)
                                    .FirstOrDefault();

                                // A dependency that already links this order line to the same
                                // target document, line and promise date is topped up rather than
                                // duplicated. Otherwise a new one links the order line, as source,
                                // to the demand, as target. The increase is stored in storage
                                // units even though dQty is in display units.
                                if (dep == null)
                                {
                                    dep = new Dependency()
                                    {
                                        ItemRef = item.ItemRef,
                                        TargetInfo = potDep.TargetInfo,
                                        SourceInfo = new DependencyInfo()
                                        {
                                            DocNo = po.DocNo,
                                            TranType = po.TranType,
                                            LineNoOrStepId = poLineItem.LineNo,
                                            PromiseDate = poLid.PromiseDate.Date
                                        }
                                    };
                                }

                                dep.Quantity += ConversionsHelper.GetSaveQty(poLineItem.UomConversionRate, dQty);
                                dep = depService.Save(dep);
                                // Ids collected here go to UpdateDepCostSQL once, after every line
                                // has been handled.
                                depUpdate.Add(dep.Id);
                                dirtyQuantity -= dQty;
                            }
                        }
                    }
                }
            }

            depService.UpdateDepCostSQL(depUpdate);

            return processedPOs;
        }

        /// <summary>
        /// Makes or extends work orders for the selected result lines and returns each one it
        /// touched. Only lines in ncIds with no DocNo are taken; there is no vendor or cost filter.
        /// Unlike the purchase path, wo is reset for each line and not cached, so each line either
        /// grows the newest open work order for its item or gets a new work order of its own.
        /// </summary>
        public List<WorkOrder> ProcessWorkOrders(int ROAId, int[] ncIds, bool useSuggestedQty, bool addToExistingWO)
        {
            List<WorkOrder> processedWOs = new List<WorkOrder>();
            WorkOrderService woService = new WorkOrderService(AppSession);
            DocNoHelper dnhlpr = new DocNoHelper(AppSession);
            DependencyService depService = new DependencyService(AppSession);
            ReorderAnalysis ROA = new ReorderAnalysisService(AppSession).Load(ROAId);
            List<FilterField> filters = new List<FilterField>();
            WorkOrder wo = null;

            filters.Add(new FilterField() { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncIn, FilterValueArray = String.Join(",", ncIds) });
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIsNull });
            List<ReorderAnalysisResultItem> resultsItems = List(filters);

            foreach (ReorderAnalysisResultItem item in resultsItems.OrderBy(i => i.ItemRef.Id))
            {
                wo = null;
                if (useSuggestedQty)
                {
                    item.OrderQuantity = item.SuggestedOrderQuantity;
                    UpdateSingle(item.Id, item.OrderQuantity, "OrderQuantity");
                }

                if (item.OrderQuantity > 0)
                {
                    //WO Section
                    if (addToExistingWO)
                    {
                        //get most recent WO for the same item that's not completed/void
                        filters.Clear();
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = item.ItemRef.Id.ToString() });
                        // Reuses the newest work order by Date for the same item whose StatusType
                        // is below 5. The line's quantity is added to QuantityOrdered and the
                        // order is saved at once.
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "StatusType", Operator = FilterOpEnum.ncLessThan, FilterValueArray = 5.ToString() });
                        Sort sort = new Sort();
                        sort.Fields.Add(new SortField() { PropertyName = "Date", Direction = SortDirEnum.Desc });
                        List<WorkOrder> wos = woService.List(filters, sort);
                        if (wos.Count != 0)//exists, use that
                        {
                            wo = woService.LoadByDocNo(wos.First().DocNo);
                            //expand
                            wo.QuantityOrdered += item.OrderQuantity;
                            wo.SaveWorkOrder(wo);
                            processedWOs.Add(wo);
                        }
                    }
                    // New work order for the item, with dates from DateIntervalInfo and a promise
                    // date equal to its date plus the line's lead time in days. AppSession is
                    // assigned before LoadBomAndSave runs.
                    if (wo == null)//did not get from existing WOs or none exist
                    {
                        wo = new WorkOrder
                        {
                            ItemRef = new EntityRef() { Id = item.ItemRef.Id },
                            QuantityOrdered = item.OrderQuantity
                        };
                        DateIntervalInfo dInfo = new DateIntervalInfo(AppSession);
                        dInfo.InitializeDates(wo);
                        wo.PromiseDate = wo.Date.AddDays(item.Leadtime);
                        wo.AppSession = AppSession;
                        wo.LoadBomAndSave();
                        processedWOs.Add(wo);
                    }

                    //update item fields
                    Dictionary<string, object> itemData = new Dictionary<string, object>();
                    // The work order is treated as a single line, so LineNoId is 1 and DocQuantity
                    // is the ordered quantity with no unit conversion.
                    itemData.Add("DocNo", wo.DocNo);
                    itemData.Add("TranType", (int)wo.TranType);
                    itemData.Add("LineNoId", 1);
                    itemData.Add("DocQuantity", item.OrderQuantity);
                    UpdateMultiple(item.Id, itemData);

                    //do this only is ShowItems when == Required
                    if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.Required)
                    {
                        // Same allocation as the purchase path, but with a rate of 1 and no
                        // quantity conversion. The starting quantity is the work order's whole
                        // QuantityOrdered, so for an extended order it includes what the order
                        // held before, less what existing dependencies from it already cover.
                        List<Dependency> potentialDeps = GetRequiredDetails(ROA, item.ItemRef.Id, 1);

                        decimal dirtyQuantity = wo.QuantityOrdered;
                        filters.Clear();
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceID", FilterValueArray = wo.DocNo.ToString() });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceTranType", FilterValueArray = string.Format("{0}", (int)wo.TranType) });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceLineNo", FilterValueArray = string.Format("{0}", 1) });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "SourceDate", FilterValueArray = string.Format("{0}", wo.PromiseDate.Date) });
                        filters.Add(new FilterField() { IsHidden = true, FieldName = "DepItemID", FilterValueArray = string.Format("{0}", item.ItemRef.Id) });
                        List<Dependency> existingDeps = depService.List(filters);

                        dirtyQuantity -= existingDeps.Sum(d => d.Quantity);

                        foreach (Dependency potDep in potentialDeps)
                        {
                            if (dirtyQuantity <= 0)
                                break;

                            decimal dQty = dirtyQuantity;
                            if (potDep.Quantity < dQty)
                                dQty = potDep.Quantity;

                            if (dQty > 0)
                            {
                                Dependency dep = existingDeps.Where(d => d.TargetInfo.DocNo == potDep.TargetInfo.DocNo
                                                                         && d.TargetInfo.TranType == potDep.TargetInfo.TranType
                                                                         && d.TargetInfo.LineNoOrStepId == potDep.TargetInfo.LineNoOrStepId
                                                                         && d.TargetInfo.PromiseDate == potDep.TargetInfo.PromiseDate)
                                    .FirstOrDefault();

                                if (dep == null)
                                {
                                    dep = new Dependency()
                                    {
                                        ItemRef = item.ItemRef,
                                        TargetInfo = potDep.TargetInfo,
                                        SourceInfo = new DependencyInfo()
                                        {
                                            DocNo = wo.DocNo,
                                            TranType = wo.TranType,
                                            LineNoOrStepId = 1,
                                            PromiseDate = wo.PromiseDate.Date
                                        }
                                    };
                                }

                                dep.Quantity += dQty;
                                depService.Save(dep);
                                dirtyQuantity -= dQty;
                            }
                        }
                    }
                }
            }
            return processedWOs;

         }

        /// <summary>
        /// Reads the open demand for one item over the analysis horizon from a stored procedure and
        /// returns it as unsaved Dependency objects, in the row order the procedure returns;
        /// callers fill the demands in that order. Each row's Required value is converted to
        /// display units with convRate. The row's target document, transaction type, line and ship
        /// date become the TargetInfo.
        /// </summary>
        private List<Dependency> GetRequiredDetails(ReorderAnalysis ROA, int itemId, decimal convRate)
        {
            List<Dependency> details = new List<Dependency>();
            DateTime fromDate = AppSession.GetUserCurrentDateTime().Date;
            DateTime toDate = fromDate.AddMonths(ROA.NumberOfPeriods);
            // The horizon starts at midnight today in the user's time and spans NumberOfPeriods
            // intervals; month, and any interval type not listed, keep the month default. Example:
            // 3 periods of week add 21 days, and 2 quarters add 6 months.
            switch (ROA.IntervalType)
            {
                case DisplayDateIntervalEnum.day:
                    toDate = fromDate.AddDays(ROA.NumberOfPeriods);
                    break;
                case DisplayDateIntervalEnum.week:
                    toDate = fromDate.AddDays(ROA.NumberOfPeriods * 7);
                    break;
                case DisplayDateIntervalEnum.quarter:
                    toDate = fromDate.AddMonths(ROA.NumberOfPeriods * 3);
                    break;
                case DisplayDateIntervalEnum.year:
                    toDate = fromDate.AddYears(ROA.NumberOfPeriods);
                    break;
            }

            int iid = itemId;
            // The end passed to the procedure is one minute before the midnight that follows
            // toDate, so demand falling anywhere on the last day is included.
            string dt = DBFunc.FixDate(toDate.AddDays(1).AddMinutes(-1));

            // Without a location filter the literal null goes to the procedure. Otherwise the
            // location ids, joined by commas, are passed through FixString.
            string locIDs = "null";
            if (ROA.LocationFilter.Count > 0)
            {
                locIDs = DBFunc.FixString(String.Join(",", ROA.LocationFilter), false);
            }

            // The using blocks dispose the reader and the connection once all rows have been read.
            var db = AppSession.GetDBContext();
            using (db.Connection)
            {
                using (SqlDataReader reader =
                        db.ExecReader(string.Format("exec sp_GetRequiredDetailsByItem_ELVODEX {0}, {1}, {2}", iid, dt, locIDs)))
                {
                    while (reader.Read())
                    {
                        // TargetShipDate is read with fromDate passed as the third argument to
                        // DBDateValue.
                        details.Add(new Dependency()
                        {
                            ItemRef = new EntityRef() { Id = itemId },
                            Quantity = ConversionsHelper.GetDisplayQty(convRate, DBFunc.DBDecimalValue(reader, "Required")),
                            TargetInfo = new DependencyInfo()
                            {
                                DocNo = DBFunc.DBInt32Value(reader, "TargetDocNo"),
                                TranType = (RecordTypeEnum)DBFunc.DBInt32Value(reader, "TargetTranType"),
                                LineNoOrStepId = DBFunc.DBInt32Value(reader, "TargetLineNo"),
                                PromiseDate = DBFunc.DBDateValue(reader, "TargetShipDate", fromDate),
                            }
                        });
                    }
                }
            }

            return details;
        }
    }
}
