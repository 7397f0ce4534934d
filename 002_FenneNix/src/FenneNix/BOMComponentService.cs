/*
 * Manages BOM components in tblBOMComponents, each tied to a step through BOMProcessID. Save looks
 * up the finished good that owns the step and rejects a component that is that item or whose
 * sub-item tree contains it. It takes the item's UseFactor as conversion rate, blocks duplicate
 * items on a step and puts new components last. It then saves a converted quantity and reruns the
 * cost procedure in one transaction. Delete clears sales order configs and kit selections that
 * point at the component, removes it, reruns costing and closes the gap in CompDisplayOrder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using System.Transactions;



namespace FenneNix
{
    public class BOMComponentService : DataServiceAttributes<BOMComponent>
    {
        public BOMComponentService(SessionInfo session)
            : base(session, "tblBOMComponents", "BOMComponentID", RecordTypeEnum.BOMComponent, true)
        {
            this.ExcludeProperties = new string[] {"PurchaseDesc", "CostPer" };

        }

        /// <summary>
        /// Finds a component on the same step with the same item but a different id. Passing 0 as
        /// bomcomponentId matches any such component.
        /// </summary>
        public BOMComponent Load(int stepId, int itemId, int bomcomponentId)
        {
            return Load(" WHERE BOMProcessID = " + stepId + " AND CompItemID = " + itemId + " AND BOMComponentID <> " + bomcomponentId);
        }

        /// <summary>
        /// Gets quantity per item from database
        /// </summary>
        /// <param name="bomComponentId"></param>
        /// <returns></returns>
        public decimal GetQuantityPer(int bomComponentId)
        {
            
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            
            decimal qtyPer = 0;
            try
            {
                // Convert.ToDecimal turns a null result into 0.
                string sql = string.Format("Select QuantityPer from {0} Where {1} = {2} ", TableName, IdCol, bomComponentId);
                qtyPer = Convert.ToDecimal(DB.ExecScalar(sql));
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }

            return qtyPer;
        }
        
        /// <summary>
        /// Sets up the default new Line for a new BOMComponent, calculates the extended cost and then executes the base service's save method.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override BOMComponent Save(BOMComponent data)
        {
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();

            int itemId = 0; //fg id
            using (DB.Connection)
            {
                // Finds the finished-good item of the BOM that owns this step; itemId stays 0 when
                // no row matches.
                string sql = @"SELECT tblBOM.ItemID FROM tblBOM INNER JOIN tblBOMProcess ON tblBOM.BOMID = tblBOMProcess.BOMID WHERE (tblBOMProcess.BOMProcessID = " + data.BOMStepId + ")";
                object o = DB.ExecScalar(sql);
                if (o != null)
                {
                    itemId = Convert.ToInt32(o);
                }
            }

            if (data.ItemRef != null && data.ItemRef.Id == itemId)
            {
                throw new Exception(ValidationErrors.SameComponentAsFinishedGood);

            }

            // Walks down from the component's item; if the finished good appears anywhere below
            // it, the BOM would contain itself.
            if (IsCircularRef(data.ItemRef.Id, itemId))
            {
                throw new Exception(ValidationErrors.CircularReferenceComponent);

            }

            using (DB.Connection)
            {
                // Only items with a use unit of measure supply a rate; otherwise the component
                // keeps its own, which defaults to 1.
                object o = DB.ExecScalar("select top 1 UseFactor from ItemInventory where NOT UseUOMID is Null and NCItemInventoryID =" + data.ItemRef.Id);
                if (o != null)
                {
                    data.UomConversionRate = Convert.ToDecimal(o);
                }

                if (data.Id == 0)
                {
                    object tc = DB.ExecScalar(string.Format("select count(*) from tblBOMComponents where BOMProcessID = {0} and CompItemID={1}", data.BOMStepId, data.ItemRef.Id));
                    if (Convert.ToInt32(tc) > 0)
                    {
                        throw new Exception(ValidationErrors.DuplicateItem);
                    }
                    // New components go last: a step with four components gives order 5.
                    data.DisplayOrder = Convert.ToInt16(DB.ExecScalar(string.Format("select count(*) + 1 from tblBOMComponents where BOMProcessID = {0}", data.BOMStepId)));
                }
            }

            // Quantity is converted for storage with the rate before saving. The finally applies
            // GetDisplayQty with the same rate, so the returned object, even after a failure,
            // holds the display quantity.
            data.QuantityPer = ConversionsHelper.GetSaveQty(data.UomConversionRate, data.QuantityPer);

            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                data = base.Save(data);

                // The cost procedure receives the step id as its second argument.
                DB.ExecNonQuery("EXEC sp_Update_BOMCost_AOW NULL, " + data.BOMStepId);

                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }
            }
            catch
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                data.QuantityPer = ConversionsHelper.GetDisplayQty(data.UomConversionRate, data.QuantityPer);
                DBFunc.HandleCloseConnection(DB);
            }
            return data;
        }

        public override bool Delete(int id)
        {
            int bomProcessId = 0;
            DB = AppSession.GetDBContext();
            short displayOrder = 0;
            using (DB.Connection)
            {
                // If the id has no row, bomProcessId stays 0 and the not-found error is raised
                // below.
                using (SqlDataReader dr = DB.ExecReader("SELECT BOMProcessID, CompDisplayOrder  FROM tblBOMComponents where BOMComponentID=" + id))
                {
                    while (dr.Read())
                    {
                        bomProcessId = DBFunc.DBInt32Value(dr, "BOMProcessID");
                        displayOrder = DBFunc.DBInt16Value(dr, "CompDisplayOrder");
                    }
                }
            }

            if (bomProcessId == 0)
            {
                throw new Exception(string.Format(ValidationErrors.IdCannotBeFound, id));
            }

            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                // Removes sales order BOM config rows pointing at this component before the
                // component row itself.
                string sql = "DELETE tblSalesOrderItemBOMConfig FROM tblSalesOrderItemBOMConfig INNER JOIN " +
                           " tblBOMComponents ON tblSalesOrderItemBOMConfig.BOMCompID = tblBOMComponents.BOMComponentID " +
                           " where tblBOMComponents.BOMComponentID="+ id;

                DB.ExecNonQuery(sql);

                sql = "";
                // First tries to delete the kit selections. If that fails, the query built in the
                // catch detaches them instead by clearing BOMCompID and setting IsActive to 0.
                try
                {
                    DB.ExecNonQuery("delete from KitSelection where BOMCompID=" + id.ToString());
                }
                catch
                {
                    //it has reference in other table
                    sql = "UPDATE KitSelection set BOMCompID = null, IsActive = 0" +
                   " FROM tblBOMComponents INNER JOIN " +
                   " KitSelection ON tblBOMComponents.BOMComponentID = KitSelection.BOMCompID " +
                   " where tblBOMComponents.BOMComponentID= " + id;
                }

                if (sql.Length > 0)
                {
                    DB.ExecNonQuery(sql);
                }

                base.Delete(id);
               

                DB.ExecNonQuery("EXEC sp_Update_BOMCost_AOW NULL, " + bomProcessId);

                // Moves later components on the step up by one. Removing order 3 from 1 to 4 turns
                // 4 into 3.
                DB.ExecNonQuery(string.Format("UPDATE tblBOMComponents SET" +
                    " CompDisplayOrder = case when CompDisplayOrder > {0} then CompDisplayOrder-1 else CompDisplayOrder end where BOMProcessID = {1}",
                    displayOrder, bomProcessId));

                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }

                return true;
            }
            catch
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

        }

        /// <summary>
        /// checks for circular reference BOM component
        /// </summary>
        bool IsCircularRef(int id, int assemblyItemId)
        {
            // Depth-first search that stops at the first match. If item A has sub-item B and B
            // lists the assembly item, the result is true.
            bool rval = false;
            List<int> subitems = GetSubItemsIDs(id);
            foreach (int subId in subitems)
            {
                if (subId == assemblyItemId)
                {
                    rval = true;
                    break;
                }
                rval = IsCircularRef(subId, assemblyItemId);
                if (rval)
                {
                    break;
                }
            }
            return rval;
        }

        /// <summary>
        /// Returns a list of ids for assemblyItems and bom components
        /// </summary>
        List<int> GetSubItemsIDs(int itemId)
        {
            List<int> itemids = new List<int>();
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();

            try
            {
                // Only the first column of each returned row is read. Ids of 0 or below are
                // dropped.
                string sql = string.Format("exec sp_GetSubItemIDs {0}", itemId);
                using (SqlDataReader dr = DB.ExecReader(sql))
                {
                    while (dr.Read())
                    {
                        int subitemid = Convert.ToInt32(dr[0]);
                        if (subitemid > 0)
                        {
                            itemids.Add(subitemid);
                        }
                    }
                }               
            }
            catch { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }
            return itemids;
        }

        /// <summary>
        /// gets the itmetype for bom component
        /// </summary>
        /// <param name="bomCompId"></param>
        /// <returns></returns>
        public ItemTypeEnum GetItemType(int bomCompId)
        {
            // Loads the component, then asks ItemService for the type of its item.
            BOMComponent comp = this.Load(bomCompId);
            ItemService itemService = new ItemService(AppSession);
            return itemService.GetItemType(comp.ItemRef.Id);
            
        }
    }
}
