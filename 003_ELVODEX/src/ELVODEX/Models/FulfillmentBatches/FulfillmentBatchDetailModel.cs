/*
 * Backs a fulfillment batch detail screen by loading a batch and building three linked lists: the
 * batch's sales orders, the lines of one sales order, and the fill lines of one sales order line.
 * BuildNCListModel builds all three, choosing a branch by the type passed in. When no explicit
 * parent is given, it takes the parent from the first item of the list above. The fields hold
 * these lists between calls, so the sales order list must exist before line lists are built from
 * it. CheckQtyForInventory checks a new allocated quantity, then saves, deletes or skips the fill
 * line and saves the whole sales order, while LoadAll adds the first order's detail model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenneNix;
using FenneNix.Resources;
namespace ELVODEX
{
    public class FulfillmentBatchDetailModel : NCDisplayModel<FulfillmentBatch>
    {
        public NCListModel<FulfillmentSalesOrder> fulfillmentSaleOrderModel;
        public NCListModel<FulfillmentFillSOLine> fulfillmentFillSOLineModel;
        public NCListModel<FulfillmentSOLine> fulfillmentSOLineModel;
        public FulfillmentSODetailsModel fulfillmentSODetailsModel;

        public FulfillmentBatchDetailModel(RecordTypeEnum type)
            : base(type)
        {
            MenuId = MenuConst.FULFILLMENTBATCH_DETAILS;
            HideSideMenu = true;
        }

        /// <summary>
        /// The order of these calls matters: the line branch reads fulfillmentSaleOrderModel and
        /// the fill line branch reads fulfillmentSOLineModel.List, so each list must be built
        /// before the next one.
        /// </summary>
        public override void LoadData(int id)
        {
            FulfillmentBatchService fbService = new FulfillmentBatchService(AppSession);
            this.Data = fbService.Load(id);
            fulfillmentSaleOrderModel = BuildNCListModel(new FulfillmentSalesOrder().GetType(), id);
            fulfillmentSOLineModel = BuildNCListModel(new FulfillmentSOLine().GetType(), id);
            fulfillmentFillSOLineModel = BuildNCListModel(new FulfillmentFillSOLine().GetType(), id);
            
        }

        /// <summary>
        /// The type is matched with typeof, and any type other than the first two falls into the
        /// fill line branch. ncid is a sales order id used for load more, and
        /// paretnIdFulfillmentFillSOLine is a sales order line id.
        /// </summary>
        public dynamic BuildNCListModel(dynamic type, int id, int ncid = 0, int paretnIdFulfillmentFillSOLine = 0,Paging paging = null)
        {
            dynamic model = null;

            if (type == typeof(FulfillmentSalesOrder))
            {
                model = new NCListModel<FulfillmentSalesOrder>(RecordTypeEnum.FulfillmentSalesOrder);
                model.LayoutType = LayoutTypeEnum.FulFillmentSOListSummary;
                model.ParentId = id;
            }
            else if (type == typeof(FulfillmentSOLine))
            {
                if(ncid > 0)
                {
                    //For When User Load More
                    model = new NCListModel<FulfillmentSOLine>(RecordTypeEnum.FulfillmentSOLine);
                    model.LayoutType = LayoutTypeEnum.FulFillmentSOLineList;
                    model.ParentId = ncid;
                }
                else
                {
                    //We need to do this to make sure Sales Order Line load on every clikc it doesnt depnds on JSON completly
                    if (fulfillmentSaleOrderModel != null && fulfillmentSaleOrderModel.List.Count > 0)
                    {
                        model = new NCListModel<FulfillmentSOLine>(RecordTypeEnum.FulfillmentSOLine);
                        model.LayoutType = LayoutTypeEnum.FulFillmentSOLineList;
                        // The lines shown are those of the first sales order in the list, so
                        // orders 7 and 9 would give the lines of order 7.
                        model.ParentId = fulfillmentSaleOrderModel.List.FirstOrDefault().Id;
                    }
                    else
                    {
                        model = new NCListModel<FulfillmentSOLine>(RecordTypeEnum.FulfillmentSOLine);
                        model.LayoutType = LayoutTypeEnum.FulFillmentSOLineList;
                        model.ParentId = 0; //Dont Load Anything
                    }
                }     
            }
            else
            {
                // This branch returns early with fill lines taken from the loaded sales order
                // line, so the shared paging and LoadListData steps below never run for it.
                model = new NCListModel<FulfillmentFillSOLine>(RecordTypeEnum.FulfillmentFillSOLine);
                model.LayoutType = LayoutTypeEnum.FulFillmentSOLineList;
                model.LoadListParameters(false);
                int loadId = 0;
                if(paretnIdFulfillmentFillSOLine > 0)
                {
                    model.ParentId = paretnIdFulfillmentFillSOLine;
                    loadId = paretnIdFulfillmentFillSOLine;
                }
                else 
                {
                    // Only ParentId is set here, and loadId stays 0, so the block below still
                    // looks up a sales order line by itself.
                    model.ParentId = fulfillmentSOLineModel.List.Count == 0 ? 0 : fulfillmentSOLineModel.List.FirstOrDefault().Id;
                }
                if(loadId == 0)
                {
                    NCListModel<FulfillmentSOLine> tempModel = null;
                    if(id != 0) //From Home Page call
                    {
                        // A nonzero id comes from the home page, and the recursive call picks the
                        // first line of the first sales order already loaded.
                        tempModel = BuildNCListModel(new FulfillmentSOLine().GetType(), id, 0);
                    }
                    else //From Sales Order Line
                    {
                        tempModel = BuildNCListModel(new FulfillmentSOLine().GetType(), 0, ncid);
                    }
                
                    // If no line is found, loadId stays 0 and the service is asked to load id 0.
                    if(tempModel.List.Count > 0)
                        loadId = tempModel.List[0].Id;
                }

                FulfillmentSOLineService fsoLineService = new FulfillmentSOLineService(AppSession);
                FulfillmentSOLine temp = fsoLineService.Load(loadId,true);
                model.List.AddRange(temp.FillLines);
                return model;
            }
        
            // This is the shared tail for the sales order and line branches: paging replaces the
            // default only when a caller passes one.
            model.LoadListParameters(false);

            if (paging != null)
                model.Pagings = paging;

            model.LoadListData();
            return model;
        }

        public void MarkedAsFilled(int fsoid)
        {
            FulfillmentSalesOrderService fsService = new FulfillmentSalesOrderService(this.AppSession);
            fsService.Fill(fsoid);
        }

        public dynamic SetIsExcluded(int ncid, bool isexcluded,int parentid, Paging paging)
        {
            FulfillmentBatchService fbService = new FulfillmentBatchService(AppSession);
            fbService.SetIsExcluded(ncid, isexcluded);
            // The sales order list is rebuilt for the batch with the caller's paging, so the user
            // stays on the same page after the flag changes.
            return BuildNCListModel(typeof(FulfillmentSalesOrder), parentid, 0, 0, paging);
        }

        /// <summary>
        /// Works out the fill line's new availability as Available plus the old allocation minus
        /// the new entry, and returns it through available. With Available 5, old 3 and new 6 the
        /// result is 2, which is accepted; with new 10 it would be -2, which is rejected. newid is
        /// set only when a new fill line is first saved.
        /// </summary>
        public bool CheckQtyForInventory(int id,decimal newentryqty, List<FulfillmentFillSOLine> filllines,int parentId,out int newid,out decimal available)
        {
            available = 0.00m;
            newid = 0;
            FulfillmentFillSOLineService ffsoLineService = new FulfillmentFillSOLineService(AppSession);
            FulfillmentSOLineService fsoLineService = new FulfillmentSOLineService(AppSession);
            FulfillmentSOLine temp = fsoLineService.Load(parentId);

            FulfillmentSalesOrderService fsService = new FulfillmentSalesOrderService(AppSession);
            FulfillmentSalesOrder fsOrder = fsService.LoadAll(temp.BatchShipSalesOrdersId);
            FulfillmentSOLine fsLine = fsOrder.Lines.Where(f => f.Id == temp.Id).FirstOrDefault();
            // IsLoaded is set on the order and line while they are edited and saved, and it is
            // cleared again after the save below.
            fsOrder.IsLoaded = true;
            fsLine.IsLoaded = true;
            // The caller's list replaces the line's fill lines, so the caller's edits are what
            // gets saved with the order.
            fsLine.FillLines = filllines;
            FulfillmentFillSOLine fsFillLine = fsLine.FillLines.Where(ff => ff.Id == id).FirstOrDefault();
            decimal oldentryQty = fsFillLine.QuantityAllocated;
            available = (fsFillLine.Available + fsFillLine.QuantityAllocated) - newentryqty;
            fsFillLine.QuantityAllocated = newentryqty;

            // A zero entry with no stock and nothing allocated returns at once, with nothing
            // saved.
            if (newentryqty == 0 && fsFillLine.Available == 0 && fsFillLine.QuantityAllocated == 0)
                return true;

            if (available < 0)
            {
                // Before each throw, available and the fill line's allocation are put back so the
                // caller sees the values from before the attempt.
                available = fsFillLine.Available;
                fsFillLine.QuantityAllocated = oldentryQty;
                throw new Exception(ValidationErrors.InsufficientInventory);
            }

            if(fsLine.QuantityAllocated > fsLine.QuantityUnfilled)
            {
                available = fsFillLine.Available;
                fsFillLine.QuantityAllocated = oldentryQty;
                throw new Exception(FenneNix.Resources.ValidationErrors.FulFillmentAllocatedGreaterThanOpen);
            }


            // Four cases by IsNew and the new quantity: a new line with quantity is inserted (Id
            // reset to 0), a new line with zero is skipped, an existing line set to zero is
            // deleted, and an existing line with quantity is updated.
            if (fsFillLine.IsNew && newentryqty > 0)
            {
                fsFillLine.IsNew = false;
                fsFillLine.Id = 0;
                fsFillLine = ffsoLineService.Save(fsFillLine);
                newid = fsFillLine.Id;
            }
            else if (fsFillLine.IsNew && newentryqty == 0)
            {
                return true;
            }
            else if(!fsFillLine.IsNew && newentryqty == 0)
            {
                ffsoLineService.Delete(fsFillLine.Id);
                // The deleted line is marked new so that a later nonzero entry inserts it again.
                fsFillLine.IsNew = true;
            }
            else if (!fsFillLine.IsNew && newentryqty > 0)
            {
                fsFillLine = ffsoLineService.Save(fsFillLine);
            }
            fsFillLine.Available = available;
            // The whole sales order is saved, with its lines and the edited fill lines attached.
            fsService.Save(fsOrder);
            fsOrder.IsLoaded = false;
            fsLine.IsLoaded = false;
            return true;
        }

        public bool IsAnyJobRunning()
        {
            FulfillmentBatchService fsService = new FulfillmentBatchService(this.AppSession);
            return fsService.IsAnyJobInProgress();
        }

        public void LoadAll(int id)
        {
            // PrepareModel runs before LoadData, and a batch with no sales orders raises
            // UIException before any detail model is built.
            PrepareModel();
            this.LoadData(id);
            if (this.fulfillmentSaleOrderModel.List.Count == 0)
            {
                throw new UIException(ValidationErrors.FulfillmentBatchNoSalesOrders);
            }
            
            this.fulfillmentSODetailsModel = new FulfillmentSODetailsModel(this.fulfillmentSaleOrderModel.List.FirstOrDefault().Id);
            FormTemplateService ftService = new FormTemplateService(this.AppSession);
            // The hidden filters limit templates to active ones whose record type is fulfillment
            // sales order.
            List<FilterField> ffList = new List<FilterField>() {
                new FilterField() { PropertyName = "IsActive", FilterValueArray = 1.ToString(), FieldType = DataTypeEnum.ncInt, IsHidden = true },
                new FilterField() { PropertyName = "RecordType", FilterValueArray = ((int)RecordTypeEnum.FulfillmentSalesOrder).ToString(), IsHidden = true }
            };
       

            this.fulfillmentSODetailsModel.Templates = ftService.List(ffList, null, "");
            // The history entry is labelled with the display name of Type and the batch ship id,
            // for example "<name> - 42".
            SessionHelper.SaveRecordHistory(this.AppSession, this.Type, this.fulfillmentSODetailsModel.Data.BatchShipId, EnumHelper<RecordTypeEnum>.GetDisplayValue(this.Type) + " - " + this.fulfillmentSODetailsModel.Data.BatchShipId);

        }
    }
}
