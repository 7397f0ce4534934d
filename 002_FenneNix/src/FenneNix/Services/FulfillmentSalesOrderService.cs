/*
 * Turns batch-ship sales orders into shipping documents and works out which bin and lot stock each
 * order line can draw on. Fill creates a ship document for one order and finds or saves a result
 * keyed by that document. It then links the order to the result, and when no unprocessed orders
 * remain it deactivates the batch. The line service loads lines with their fill rows (bin/lot
 * allocations). For orders without a result, it also adds candidate fills from inventory at the
 * batch location, less what other fills in the same open batch already hold. Quantities are
 * converted by each row's UOM conversion rate for display and back again on save. The last service
 * flattens lines and their fills into one row per fill.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    /// <summary>
    /// Reads and updates rows of BatchShipSalesOrders keyed by Id; each row ties one sales order to
    /// a batch through BatchShipId.
    /// </summary>
    public class FulfillmentSalesOrderService : DataServiceAttributes<FulfillmentSalesOrder>
    {

        public FulfillmentSalesOrderService(SessionInfo session) : base(session, "BatchShipSalesOrders", "Id", RecordTypeEnum.FulfillmentSalesOrder, true) { }

        public void Fill(int fsoId)
        {
            // Order header plus its lines and their fill rows are loaded before anything is
            // checked.
            FulfillmentSalesOrder fso = LoadAll(fsoId);
            
            // Excluded orders and orders already linked to a result are skipped, so calling Fill
            // again for a processed order creates no second ship document.
            if(fso.IsExcluded || !fso.BatchResultRef.IsNullOrZero()) { return; }

            FulfillmentBatchService batchService = new FulfillmentBatchService(AppSession);

            FulfillmentBatch batch = batchService.Load(fso.BatchShipId);

            FulfillmentBatchResultService batchResultService = new FulfillmentBatchResultService(AppSession);
            ShipDocService shipDocService = new ShipDocService(AppSession);

            try
            {
                // The ship document is built from the batch and the loaded order; its DocNo and
                // TranType identify the result below.
                ShipDoc sd = shipDocService.CreateFromFulfillmentSO(batch, fso);

                List<FilterField> ff = new List<FilterField>();
                ff.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = sd.DocNo.ToString() });
                ff.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = string.Format("{0}", (int)sd.TranType) });

                // Looks up a result with the same DocNo and TranType; a result with Id 0 means
                // none exists yet.
                FulfillmentBatchResult result = batchResultService.Load(ff);

                // Only ship doc lines linked to a source document (LinkedInfo.DocNo not 0) count.
                // For example, two linked lines with 0 and 2 still unfilled sum to 2, which marks
                // the result SuccessPartial.
                decimal unfilledQty = sd.GetShipDocLineItems().Where(s => s.LinkedInfo.DocNo != 0).Sum(x => x.LinkedInfo.QuantityUnfilled);

                BatchStatusEnum status = BatchStatusEnum.SuccessAll;

                if (unfilledQty > 0) { status = BatchStatusEnum.SuccessPartial; }

                // The computed status is stored only on a newly created result; an existing result
                // keeps the status it already had.
                if (result.Id == 0)
                {
                    result.TranType = sd.TranType;
                    result.DocNo = sd.DocNo;
                    result.BatchStatus = status;
                    result = batchResultService.Save(result);
                }

                // Setting BatchResultRef marks this order as processed, which the count below
                // relies on, so this update must come before the count.
                UpdateSingle(fso.Id, result.Id, "BatchResultRef.Id");
                int anyLeft = 0;
                // DB is created lazily; the using block disposes its connection once the count has
                // run.
                if (DB == null) { DB = AppSession.GetDBContext(); }
                using (DB.Connection)
                {
                    // Counts orders in the same batch that are neither excluded nor linked to a
                    // result yet.
                    anyLeft = Convert.ToInt32(DB.ExecScalar(string.Format("SELECT COUNT(*) AS AnyLeft FROM BatchShipSalesOrders WHERE (BatchResultId IS NULL AND IsExcluded = 0) AND BatchShipId = {0}", fso.BatchShipId)));
                }

                // When every order in the batch is done, the batch is set inactive and stamped
                // with a UTC finish time.
                if(anyLeft == 0) {
                    var stuff = new Dictionary<string, object>();
                    stuff.Add("IsActive", false);
                    stuff.Add("FinishedDateTime", DateTime.UtcNow);
                    batchService.UpdateMultiple(batch.Id, stuff);
                }
               
            }
            catch
            {
                // Exceptions are rethrown unchanged, so anything saved earlier in the try block
                // stays saved.
                throw;
            }
        }
        /// <summary>
        /// Load all of the records into this object. that would include the Lines as well as all of the data records off of those lines.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public FulfillmentSalesOrder LoadAll(int id)
        {
            // Loads the header row first, then the Load(FulfillmentSalesOrder) overload attaches
            // its lines.
            FulfillmentSalesOrder data = Load(id);
            SalesOrderService service = new SalesOrderService(AppSession);
            return Load(data);
        }


        /// <summary>
        /// Load the Lines.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public FulfillmentSalesOrder Load(FulfillmentSalesOrder data)
        {
            // The order is flagged as loaded before its lines are fetched.
            data.IsLoaded = true;

            List<FilterField> ff = new List<FilterField>();
            FulfillmentSOLineService SOLineService = new FulfillmentSOLineService(AppSession);
            // Lines are selected by their parent order id.
            ff.Add(new FilterField() { IsHidden = true, PropertyName = "BatchShipSalesOrdersId", FilterValueArray = data.Id.ToString() });

            data.Lines = SOLineService.List(ff);
            foreach (FulfillmentSOLine line in data.Lines)
            {
                line.IsLoaded = true;
                // Each line gets its fill rows through PopulateFills.
                SOLineService.Load(line);
            }

            return data;

        }
    }

    /// <summary>
    /// Service for the BatchShipSOLines table; each line carries its own UOM conversion rate, which
    /// is used for every quantity conversion on it.
    /// </summary>
    public class FulfillmentSOLineService : DataServiceAttributes<FulfillmentSOLine>
    {

        public FulfillmentSOLineService(SessionInfo session) : base(session, "BatchShipSOLines", "Id", RecordTypeEnum.FulfillmentSOLine, true) { }

        public override FulfillmentSOLine Save(FulfillmentSOLine data)
        {
            // Only QuantityUnfilled is converted back to stored units before saving.
            data.QuantityUnfilled = ConversionsHelper.GetSaveQty(data.UomConversionRate, data.QuantityUnfilled);
            return base.Save(data);
        }

        internal override void ApplyDataConversion(dynamic data)
        {
            FulfillmentSOLine line = (FulfillmentSOLine)data;
            
            // Both unfilled and allocated quantities are converted to display units with the
            // line's own rate.
            line.QuantityUnfilled = ConversionsHelper.GetDisplayQty(line.UomConversionRate, line.QuantityUnfilled);
            line.QuantityAllocated = ConversionsHelper.GetDisplayQty(line.UomConversionRate, line.QuantityAllocated);
        }

        /// <summary>
        /// Load the child records onto this ord record
        /// </summary>
        /// <param name="data"></param>
        internal FulfillmentSOLine Load(FulfillmentSOLine data)
        {

            // Attaches the saved fill rows to the line and returns the same instance.
            PopulateFills(data);
            return data;
        }



        /// <summary>
        /// Empty Fill line should be added iff there are QTY On Hand for item type that wasn't fully consumed by previous Fills.
        /// </summary>
        /// <param name="batchShipSOLineId"></param>
        /// <param name="isLoaded"></param>
        /// <returns></returns>
        public FulfillmentSOLine Load(int batchShipSOLineId,  bool isLoaded)
        {
            // Loads the line, its parent order and its saved fill rows; the saved fills are copied
            // into actualFill, and candidate fills are appended to that list.
            FulfillmentSOLine data = base.Load(batchShipSOLineId);
            FulfillmentSalesOrder batchShip = new FulfillmentSalesOrderService(AppSession).Load(data.BatchShipSalesOrdersId);
            PopulateFills(data);
            List<FulfillmentFillSOLine> actualFill = new List<FulfillmentFillSOLine>();
            actualFill.AddRange(data.FillLines);
            // For an order that already has a result, each fill's Available simply shows what it
            // was allocated.
            if (!batchShip.BatchResultRef.IsNullOrZero())
            {
                foreach (FulfillmentFillSOLine fsol in actualFill)
                {
                    fsol.Available = fsol.QuantityAllocated;
                }
            }
            else
            {

                
               
                int locationId = 0;
                int batchshipId = 0;
                // DB is replaced with a new context here even if one already exists.
                DB = AppSession.GetDBContext();
                using (DB.Connection)
                {
                    // Finds the batch's location and batch id through the line's order; TOP 1
                    // means at most one row, and both ids stay 0 when no row is found.
                    string sqlFrom = " SELECT TOP 1 BatchShipNew.LocationId, BatchShipNew.Id FROM BatchShipSOLines INNER JOIN " +
                                    "   BatchShipSalesOrders ON BatchShipSOLines.BatchShipSalesOrdersId = BatchShipSalesOrders.Id INNER JOIN" +
                                    "   BatchShipNew ON BatchShipSalesOrders.BatchShipId = BatchShipNew.Id" +
                                    "   WHERE BatchShipSOLines.Id = " + batchShipSOLineId;
                    using (SqlDataReader sdr = DB.ExecReader(sqlFrom))
                    {
                        while (sdr.Read())
                        {
                            locationId = DBFunc.DBInt32Value(sdr, "LocationId", 0);
                            batchshipId = DBFunc.DBInt32Value(sdr, "Id", 0);
                        }
                    }
                    
                }
                
                List<FilterField> returnvalues = new List<FilterField>();
                // With no location, no inventory is read and the saved fills keep the Available
                // they were loaded with.
                if (locationId != 0)
                {
                    InventoryService iservice = new InventoryService(AppSession);
                    returnvalues.Add(new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locationId.ToString() });
                    returnvalues.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = data.ItemRef.Id.ToString() });
                    // Inventory rows for this item at the batch location, one per bin and lot.
                    List<Inventory> invlist = iservice.List(returnvalues);
                   
                    Random r = new Random();
                    

                   
                    foreach (Inventory inv in invlist)
                    {
                       
                        // A saved fill matches an inventory row when the bins are equal and the
                        // fill has no lot or the lots are equal; only the first match is used.
                        FulfillmentFillSOLine fsol = actualFill.Where(f => f.BinRef.Id == inv.BinRef.Id && (string.IsNullOrEmpty(f.LotOrSerialNo ) || f.LotOrSerialNo == inv.LotOrSerialNo)).FirstOrDefault();
                        
                        if (fsol != null)
                        {
                            // Running total of quantities held by fills in this open batch up to
                            // and including this fill, for the same bin, item and lot.
                            decimal MyQuantity = GetRunningAvailable(batchshipId, fsol.Id, data.ItemRef.Id, fsol.BinRef.Id, fsol.LotOrSerialNo);
                            // Available is on-hand minus that running total, both in display
                            // units; for example, 10 on hand and 4 already held gives 6.
                            fsol.Available = ConversionsHelper.GetDisplayQty(data.UomConversionRate, inv.Available) - ConversionsHelper.GetDisplayQty(data.UomConversionRate, MyQuantity);
                        }
                        else if (inv.Available > 0)
                        {
                            
                            // Stock with no saved fill becomes a new candidate fill for that bin
                            // and lot, linked to this line.
                            fsol = new FulfillmentFillSOLine
                            {
                                IsNew = true,
                                Available = ConversionsHelper.GetDisplayQty(data.UomConversionRate, inv.Available),
                                BinRef = inv.BinRef,
                                LotOrSerialNo = inv.LotOrSerialNo,
                                LineRef = new EntityRef
                                {
                                    Id = batchShipSOLineId,
                                    Name = batchShipSOLineId.ToString()
                                },
                                UomConversionRate = data.UomConversionRate

                            };

                            // With fill id 0, the running total is taken up to the latest fill in
                            // the batch for this bin, item and lot.
                            decimal MyQuantity = GetRunningAvailable(batchshipId, 0, data.ItemRef.Id, inv.BinRef.Id, inv.LotOrSerialNo);

                            fsol.Available -= ConversionsHelper.GetDisplayQty(data.UomConversionRate, MyQuantity);
                            // Candidate fills get a random temporary id from 0 to 9999 that no row
                            // in actualFill uses yet; a draw of 0 leaves the id at 0, so the loop
                            // draws again.
                            while (fsol.Id == 0)
                            {
                                int newId = r.Next(0, 10000);
                                if (actualFill.Where(i => i.Id == newId).Count() == 0)
                                {
                                    fsol.Id = newId;
                                }
                            }

                            actualFill.Add(fsol);
                        }

                    }
                }

            }
            // FillLines becomes the saved fills plus any candidates added above.
            data.FillLines = actualFill;
            return data;
        }


        /// <summary>
        /// Load FillLines screen.
        /// </summary>
        /// <param name="data"></param>
        internal void PopulateFills(FulfillmentSOLine data)
        {
            // Replaces FillLines with all fill rows whose LineRef.Id is this line's id.
            FulfillmentFillSOLineService fillService = new FulfillmentFillSOLineService(AppSession);
            List<FilterField> ff = new List<FilterField>();
            ff.Add(new FilterField() { IsHidden = true, PropertyName = "LineRef.Id", FilterValueArray = data.Id.ToString() });
            data.FillLines = fillService.List(ff);
        }

        /// <summary>
        /// Gets running available for fill so lne it is possible to display the available Quantity correctly - 
        /// </summary>
        /// <param name="batchId"></param>
        /// <param name="batchFillSoLineId"></param>
        /// <param name="itemId"></param>
        /// <param name="binId"></param>
        /// <param name="lotSer"></param>
        /// <returns></returns>
        private decimal GetRunningAvailable(int batchId, int batchFillSoLineId, int itemId, int binId, string lotSer)
        {
            // Returns the sum of Quantity over fill rows in the given batch for one bin and item,
            // counting only orders without a result. When a lot is given, only that lot is
            // counted. Only fill ids up to batchFillSoLineId are included. The method returns 0
            // when no fill id is found.
            if (DB == null) { DB = AppSession.GetDBContext(); }
            decimal quantity = 0;

            using (DB.Connection)
            {

                // With no fill id, the highest matching fill id in the batch is used as the
                // cut-off.
                if (batchFillSoLineId == 0)
                {
                    //grab the last Fill SO Line that was earlier than this one
                    string sqlFrom = "SELECT top 1  BacthShipFillSOLine.Id " +
                    " FROM BacthShipFillSOLine INNER JOIN " +
                    " BatchShipSOLines ON BacthShipFillSOLine.BacthShipSOLineId = BatchShipSOLines.Id INNER JOIN " +
                    " BatchShipSalesOrders ON BatchShipSOLines.BatchShipSalesOrdersId = BatchShipSalesOrders.Id "  +
                    string.Format(" WHERE BatchShipSalesOrders.BatchShipId = {0} ", batchId) +
                    string.Format(" AND BacthShipFillSOLine.BinId = {0} ", binId) +
                    string.Format(" AND BatchShipSOLines.ItemId = {0} ", itemId) +
                    string.Format(" AND BatchShipSalesOrders.BatchResultId IS NULL ", itemId) +
                    (string.IsNullOrEmpty(lotSer) ? "" : string.Format(" AND BacthShipFillSOLine.LotSer = {0} ", DBFunc.FixString(lotSer, false))) + 
                    " order by BacthShipFillSOLine.Id desc ";
                           
                    // A null scalar means no matching fill, so the id stays 0 and no sum is
                    // queried.
                    object ob = DB.ExecScalar(sqlFrom);
                    if (ob != null) { batchFillSoLineId = Convert.ToInt32(ob); }
                }

                // Ids at or below the cut-off count as earlier fills; for example, cut-off 12 sums
                // fills 5, 9 and 12.
                if (batchFillSoLineId != 0)
                {
                    //sum all allocated quantities equal to or less than this fill line
                    string sqlFrom = " SELECT SUM(BacthShipFillSOLine.Quantity) AS Quantity " +
                                " FROM BacthShipFillSOLine INNER JOIN " +
                                " BatchShipSOLines ON BacthShipFillSOLine.BacthShipSOLineId = BatchShipSOLines.Id INNER JOIN " +
                                " BatchShipSalesOrders ON BatchShipSOLines.BatchShipSalesOrdersId = BatchShipSalesOrders.Id " +
                                string.Format(" WHERE BatchShipSalesOrders.BatchShipId = {0} ", batchId) +
                                string.Format(" AND BacthShipFillSOLine.Id <= {0} ", batchFillSoLineId) +
                                string.Format(" AND BacthShipFillSOLine.BinId = {0} ", binId) +
                                string.Format(" AND BatchShipSOLines.ItemId = {0} ", itemId) +
                                string.Format(" AND  BatchShipSalesOrders.BatchResultId IS NULL ", itemId) +
                                (string.IsNullOrEmpty(lotSer) ? "" : string.Format(" AND BacthShipFillSOLine.LotSer = {0} ", DBFunc.FixString(lotSer, false)));

                    object ob = DB.ExecScalar(sqlFrom);
                    // The sum is returned in stored units; callers convert it for display.
                    if (ob != null) { quantity = Convert.ToDecimal(ob);}
                     
                }
            }

            return quantity;
        }

    }


    /// <summary>
    /// Service for fill rows (BacthShipFillSOLine), which hold a quantity allocated from one bin
    /// and lot to one order line.
    /// </summary>
    public class FulfillmentFillSOLineService : DataServiceAttributes<FulfillmentFillSOLine>
    {

        public FulfillmentFillSOLineService(SessionInfo session) : base(session, "BacthShipFillSOLine", "Id", RecordTypeEnum.FulfillmentFillSOLine, true) { }

        public override FulfillmentFillSOLine Save(FulfillmentFillSOLine data)
        {
            // QuantityAllocated goes back to stored units using the fill's own conversion rate.
            data.QuantityAllocated = ConversionsHelper.GetSaveQty(data.UomConversionRate, data.QuantityAllocated);
            return base.Save(data);
        }

        /// <summary>
        /// Override in subclass to apply data specific conversion.
        /// </summary>
        /// <param name="data"></param>
        internal override void ApplyDataConversion(dynamic data)
        {
            FulfillmentFillSOLine line = (FulfillmentFillSOLine)data;
            // QuantityAllocated is shown in display units using the fill's own rate.
            line.QuantityAllocated = ConversionsHelper.GetDisplayQty(line.UomConversionRate, line.QuantityAllocated);
        }

    }



    public class FulfillmentBatchResultService : DataServiceAttributes<FulfillmentBatchResult>
    {

        /// <summary>
        /// Service for the BatchShipResult table; Fill looks results up by DocNo and TranType.
        /// </summary>
        public FulfillmentBatchResultService(SessionInfo session) : base(session, "BatchShipResult", "Id", RecordTypeEnum.FulfillmentBatchResult, true) { }

    }

    /// <summary>
    /// Builds flat rows that merge each fill with fields from its parent line.
    /// </summary>
    public class FulfillmentSOLineFillSOLineService
    {
        public List<FulfillmentSOLineFillSOLine> GetFulfillmentSOLineFillSOLineServiceObj(List<FulfillmentSOLine> lines)
        {
           
            List<FulfillmentSOLineFillSOLine> returnvalue = new List<FulfillmentSOLineFillSOLine>();
            // One row per fill; a line with no fills produces no row.
            foreach (var item in lines.SelectMany(i => i.FillLines))
            {
                FulfillmentSOLineFillSOLine fsofsoobj = new FulfillmentSOLineFillSOLine();
                // The parent line is found by the fill's LineRef.Id among the lines passed in.
                FulfillmentSOLine lineitem = lines.Where(i => i.Id == item.LineRef.Id).FirstOrDefault();
                // Passing true leaves QuantityAllocated to be taken from the fill instead of the
                // line.
                SetFulfillmentSOLineProps(fsofsoobj, lineitem, true);
                // Fill values are applied last, so Id ends up as the fill's id, not the line's.
                SetFulfillmentFillSoLineProps(fsofsoobj, item);
                returnvalue.Add(fsofsoobj);
            }
            // OrderBy is stable, so fills of the same line keep their original order.
            returnvalue = returnvalue.OrderBy(i => i.LineNo).ToList();
            return returnvalue;
            
        }

        private void SetFulfillmentSOLineProps(FulfillmentSOLineFillSOLine obj, FulfillmentSOLine lineitem, bool hasfilllineitem = false)
        {
            // Copies line fields; QuantityAllocated is copied only when the row has no fill.
            obj.BatchShipSalesOrdersId = lineitem.BatchShipSalesOrdersId;
            obj.Description = lineitem.Description;
            obj.Id = lineitem.Id;
            obj.ItemRef = lineitem.ItemRef;
            obj.LineNo = lineitem.LineNo;
            obj.QuantityUnfilled = lineitem.QuantityUnfilled;
            obj.TrackLotOrSerial = lineitem.TrackLotOrSerial;
            obj.UomConversionRate = lineitem.UomConversionRate;
            obj.UomRef = lineitem.UomRef;
            if (!hasfilllineitem)
            {
                obj.QuantityAllocated = lineitem.QuantityAllocated;
            }
        }

        private void SetFulfillmentFillSoLineProps(FulfillmentSOLineFillSOLine obj, FulfillmentFillSOLine allocation)
        {
            // Overwrites Id and QuantityAllocated with the fill's values.
            obj.Available = allocation.Available;
            obj.BinRef = allocation.BinRef;
            obj.Id = allocation.Id;
            obj.LineRef = allocation.LineRef;
            obj.LotOrSerialNo = allocation.LotOrSerialNo;
            obj.QuantityAllocated = allocation.QuantityAllocated;
            obj.UomConversionRate = allocation.UomConversionRate;
            
        }


    }
}
