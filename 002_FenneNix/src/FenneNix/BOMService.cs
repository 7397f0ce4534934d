/*
 * Serves bill-of-materials data for assembly items, built on the generic data service for tblBOM.
 * LoadAll turns the flat rows of one stored procedure into a BOM whose Steps each hold their
 * Components, and LoadAllByBomCompId first finds the item owning a component and then calls
 * LoadAll. UpdatePricing derives a sales price from the assembly item's standard cost and hands
 * the item to the sync queue. The methods share the inherited DB context: some keep an existing
 * one and others replace it, and the connection-scoped blocks dispose its connection when they
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Data;
using FenneNix.Synchronization;
using FenneNix.Resources;
using System.Transactions;

namespace FenneNix
{
    public class BOMService : DataServiceAttributes<BOM>
    {
        /// <summary>
        /// Passes the BOM table, its key column and the BOM record type to the base service, along
        /// with a flag whose meaning is set by the base class.
        /// </summary>
        public BOMService(SessionInfo session)
            : base(session, "tblBOM", "BOMID", RecordTypeEnum.BOM, true) { }

        /// <summary>
        /// Loads the BOM information for the supplied item id.
        /// </summary>
        /// <param name="itemId">The unique identifier of the item. This must be an assembly item.</param>
        /// <returns></returns>
        public BOM LoadByItemId(int itemId)
        {

            // Builds a WHERE clause by joining the integer id into the text and lets the base Load
            // run it, so the result is whatever Load returns for that filter.
            return Load(" WHERE tblBOM.ItemID = " + itemId);

        }

        /// <summary>
        /// Loads the BOM information for the supplied item id.
        /// </summary>
        /// <param name="itemId">The unique identifier of the item. This must be an assembly item.</param>
        /// <returns></returns>
        public BOM LoadAll(int itemId)
        {
            // The result starts with an empty Steps list, so a BOM with no rows is returned with
            // default header values and no steps, not null.
            BOM rval = new BOM();
            rval.Steps = new List<BOMStep>();
            bool loadedBom = false;

            int currentBomStepId = 0;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            // The using block disposes the connection when reading ends, even though DB stays
            // assigned for later calls.
            using (DB.Connection)
            {
                using (SqlDataReader dr = DB.ExecReader("exec sp_LoadBOM_ELVODEX " + itemId))
                {
                    BOMStep step = null;

                    while (dr.Read())
                    {
                        // Every row repeats the BOM header columns, so they are read from the
                        // first row only.
                        if (!loadedBom)
                        {
                            rval.Id = DBFunc.DBInt32Value(dr, "BOMID");
                            rval.ItemRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "ItemID"), Name = DBFunc.DBStringValue(dr, "FGName") };
                            rval.Instructions = DBFunc.DBStringValue(dr, "BOMInstructions");
                            rval.Cost = DBFunc.DBDecimalValue(dr, "SumOfCosts");
                            rval.IsPhantom = DBFunc.DBBoolValue(dr, "IsPhantom");
                            rval.IsByPercentage = DBFunc.DBBoolValue(dr, "QtyIsPercentage");
                            rval.Description = DBFunc.DBStringValue(dr, "SalesDesc");
                            rval.Price = DBFunc.DBDecimalValue(dr, "Price");

                            loadedBom = true;
                        }

                        // Rows without a BOMProcessID add only header data and produce no step or
                        // component.
                        if (!Convert.IsDBNull(dr["BOMProcessID"]))
                        {
                            // Rows for one step must arrive next to each other. A new BOMStep is
                            // opened each time the process id differs from the previous row, so
                            // the same id appearing again after another id would create a second
                            // step.
                            if (currentBomStepId != DBFunc.DBInt32Value(dr, "BOMProcessID"))
                            {
                                step = new BOMStep();
                                step.Id = DBFunc.DBInt32Value(dr, "BOMProcessID");
                                step.BOMId = rval.Id;
                                step.StepRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "ProcessID"), Description = DBFunc.DBStringValue(dr, "ProcessDescription"), Name = DBFunc.DBStringValue(dr, "ProcessName") };
                                step.TimeToComplete = DBFunc.DBDecimalValue(dr, "TimeToComplete");
                                step.UomRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "TimeUOMID"), Name = DBFunc.DBStringValue(dr, "StepUOM") };
                                step.DisplayOrder = DBFunc.DBInt16Value(dr, "DisplayOrder");
                                step.Components = new List<BOMComponent>();
                                step.LocationRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "LocationID"), Name = DBFunc.DBStringValue(dr, "LocLocation") };
                                step.IsActive = DBFunc.DBBoolValue(dr, "ProcIsActive");
                                currentBomStepId = step.Id;
                                rval.Steps.Add(step);
                            }

                            // Each row describes one component of the current step. Cost, quantity
                            // and unit start in the item's default unit, with a conversion rate of
                            // 1.
                            BOMComponent comp = new BOMComponent()
                            {
                                Id = DBFunc.DBInt32Value(dr, "BOMComponentID"),
                                BOMStepId = step.Id,
                                ItemRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "CompItemID"), Description = DBFunc.DBStringValue(dr, "CompDescription"), Name = DBFunc.DBStringValue(dr, "CompName") },
                                DisplayOrder = DBFunc.DBInt16Value(dr, "CompDisplayOrder"),
                                IsCosted = DBFunc.DBBoolValue(dr, "IsCosted"),
                                IsOneTime = DBFunc.DBBoolValue(dr, "IsOneTime"),
                                StdCost = DBFunc.DBDecimalValue(dr, "CostPer"),
                                QuantityPer = DBFunc.DBDecimalValue(dr, "QuantityPer"),
                                LineInstructions = DBFunc.DBStringValue(dr, "CompDescription"),
                                Description = DBFunc.DBStringValue(dr, "CompPurchaseDesc"),
                                UomConversionRate = 1,
                                UomRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "CompDefaultUOMID"), Name = DBFunc.DBStringValue(dr, "DefUOM") },
                                ItemType = (ItemTypeEnum)DBFunc.DBInt32Value(dr, "NCItemTypeID"),
                                KitComponentRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "KitComponentID"), Name = DBFunc.DBStringValue(dr, "ComponentName") },
                                KitSelectionRef = new EntityRef() { Id = DBFunc.DBInt32Value(dr, "KitSelectionID") },
                                KitComponentType = (KitCompTypeEnum)DBFunc.DBInt32Value(dr, "ComponentType"),
                                 IsActive = DBFunc.DBBoolValue(dr, "CompIsActive")
                            };

                            // When the component has a use unit with a nonzero factor, cost and
                            // quantity are converted for display in that unit and the unit
                            // reference is replaced. A zero factor keeps the default unit and the
                            // rate of 1.
                            if (!Convert.IsDBNull(dr["UseUOMID"]))
                            {
                                decimal useFactor = DBFunc.DBDecimalValue(dr, "UseFactor");
                                if (useFactor != 0)
                                {
                                    comp.UomConversionRate = useFactor;
                                    comp.StdCost = ConversionsHelper.GetDisplayAmount(useFactor, comp.StdCost, 1M);
                                    comp.QuantityPer = ConversionsHelper.GetDisplayQty(useFactor, comp.QuantityPer);

                                    comp.UomRef.Id = DBFunc.DBInt32Value(dr, "UseUOMID");
                                    comp.UomRef.Name = DBFunc.DBStringValue(dr, "UseUOM");
                                }
                            }

                            step.Components.Add(comp);
                        }
                    }
                }
            }

            return rval;
        }

        /// <summary>
        /// Updates the standard sales price of the assembly item based on its cost and the supplied margin/markup amount
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public ItemBuyOrSell UpdatePricing(int id, decimal value, string type)
        {
            AssemblyItemService itemService = new AssemblyItemService(this.AppSession);
            AssemblyItem item = itemService.Load(id);
            if (item.Id > 0)
            {

                // Any type other than the three named ones uses value as the price directly.
                decimal price = value;
                if (type.Equals("MarginAmount"))
                {
                    // Fixed margin: with cost 60 and value 15, price = 75.
                    price = item.StdCost + value;
                }
                else if (type.Equals("MarginPercent"))
                {
                    // A 100 percent margin would divide by zero in the formula below, so the price
                    // is set to 0 instead.
                    if (value == 100)
                    {
                        price = 0;
                    }
                    else
                    {
                        // Same as cost / (1 - value/100). Example: cost 60 and value 40 give -60 /
                        // (0.4 - 1) = 100, a margin of 40 on 100.
                        price = -item.StdCost / ((value / 100) - 1);
                    }
                }
                else if (type.Equals("MarkupPercent"))
                {
                    // Markup is added on top of cost: cost 60 and value 50 give 60 * 1.5 = 90.
                    price = item.StdCost * ((value / 100) + 1);
                }

                item.Price = price;
                // The new price is only set on the returned object here. It is queued for sync
                // only when the item has no proxy.
                if (!item.HasProxy)
                {

                    SyncQueueService syncService = new SyncQueueService(this.AppSession);
                    syncService.AddToSyncQ(RecordTypeEnum.AssemblyItem, item.Id, item);

                }
            }
            else
            {
                // Load is expected to return an item whose Id is not positive when nothing
                // matches, and that case is turned into a validation error.
                throw new Exception(ValidationErrors.IdCannotBeFound);
            }
            return item;
        }

        /// <summary>
        /// gets the cost of all active components in the bom
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public decimal GetSumOfComponentsCost(int itemId)
        {
            decimal sumOfCost = new decimal();
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                DB.OpenConnection();
                // Reads the SumOfCosts value stored on the BOM row instead of adding up the
                // component rows. If no row exists, ExecScalar gives null and the method returns
                // 0.
                object val = DB.ExecScalar(string.Format("select top 1 SumOfCosts from {0} where ItemID ={1}", TableName, itemId));

                if (val != null)
                {
                    sumOfCost = Convert.ToDecimal(val);
                }
            }
            return sumOfCost;
        }

        internal BOM LoadAllByBomCompId(int bomcompid)
        {

            // hasConn records whether a DB context was already present, so the finally block
            // closes the connection only when this method created the context.
            bool hasConn = false;
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            else
                hasConn = true;
            try
            {
                // Walks from the component through its process step to the owning BOM to find the
                // assembly item id.
                string sql = string.Format("SELECT top 1 tblBOM.ItemID FROM tblBOMComponents INNER JOIN " +
             "tblBOMProcess ON tblBOMComponents.BOMProcessID = tblBOMProcess.BOMProcessID INNER JOIN " +
             "tblBOM ON tblBOMProcess.BOMID = tblBOM.BOMID WHERE (tblBOMComponents.BOMComponentID = {0})", bomcompid);
                // If no row matches, ExecScalar yields null, Convert.ToInt32 turns that into 0,
                // and LoadAll is then run for item 0.
                int itemid = Convert.ToInt32(this.DB.ExecScalar(sql));
                return LoadAll(itemid);
            }
            catch { throw; }
            finally
            {
                if (!hasConn)
                    DBFunc.HandleCloseConnection(this.DB);
            }

        }


        /// <summary>
        /// Determines if the specified item (by ID) is a Style Master
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public bool IsStyleMaster(int itemId)
        {
            //Check the ItemType for the specified itemId
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                DB.OpenConnection();
                // Looks up the item's MakeUseTypeID and compares it with the style group constant.
                // A missing item reads as 0 before the comparison.
                return (Convert.ToInt32( DB.ExecScalar("select top 1 MakeUseTypeID from ItemInventory where [NCItemInventoryID] = " + itemId)) == SystemConsts.StyleItemGroupId);
            }
        }
    }
}
