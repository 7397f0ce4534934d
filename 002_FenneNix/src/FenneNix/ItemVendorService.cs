/*
 * Stores the links between inventory items and their vendors in the ItemVendor table, keyed by
 * IVCntr, and keeps the default vendor for each item in step with the item record. Save and Delete
 * both use the service's DB context. If that context is already set, they treat it as the caller's
 * transaction and leave commit and rollback to the caller. Otherwise they create a context, open
 * it, and own the transaction. When a link becomes default or a default link is deleted, the
 * item's preferred vendor is updated, and Save may also update its standard cost.
 */
using System;
using System.Data.SqlClient;

namespace FenneNix
{
    public class ItemVendorService : DataServiceAttributes<ItemVendor>
    {
        public ItemVendorService(SessionInfo session) :
                base(session, "ItemVendor", "IVCntr", RecordTypeEnum.ItemVendor, true)
        {
        }

        /// <summary>
        /// Validation and the lookups of preferences, vendor and currency all run before the
        /// transaction starts. A duplicate throws before anything is written.
        /// </summary>
        public override ItemVendor Save(ItemVendor data)
        {
            // True when the caller supplied DB. In that case this method never commits or rolls
            // back, so the caller's unit of work stays whole.
            var isinTransaction = false;
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            else
                isinTransaction = true;
            ItemVendor savedVendor = null;
            try
            {
                var compPrefSvc = new CompanyPrefService(this.AppSession) { DB = this.DB };
                var usePurchUOM = compPrefSvc.UsePurchUOMCosts;
                var stdInHome = compPrefSvc.StandardCostInHomeCurrency;

                if (this.IsDuplicate(data.Id, data.ItemRef.Id, data.VendorRef.Id))
                    throw new Exception(Resources.ValidationErrors.DuplicateItem);

                // If no other link for this item is flagged default, this one becomes default and
                // active. For example, the first vendor added to an item is always made its
                // default. Excluding IVCntr = data.Id lets a resave of the current default keep
                // its flag.
                if (Convert.ToInt32(this.DB.ExecScalar(string.Format("select count(*) from {0} where NCItemInventoryID = {1} and IsDefault <> 0 and  IVCntr <> {2} ", TableName, data.ItemRef.Id, data.Id))) == 0)
                {
                    data.IsDefault = true;
                    data.IsActive = true;
                }

                var vendorData = new VendorService(this.AppSession).Load(data.VendorRef.Id);

                // The exchange rate stays 1 when the vendor has no currency or when standard cost
                // is kept in home currency. Otherwise it is the vendor currency's ExchangeRate.
                var exRate = decimal.One;
                if (!vendorData.CurrencyRef.IsNullOrZero() && !stdInHome)
                    exRate = new CurrencyService(this.AppSession).Load(vendorData.CurrencyRef.Id).ExchangeRate;

                if (!isinTransaction)
                {
                    this.DB.OpenConnection();
                    this.DB.StartTransaction();
                }

                // Everything from here on runs inside the transaction, so the item updates below
                // commit or roll back together with this row.
                savedVendor = base.Save(data);
                if (savedVendor.IsDefault && savedVendor.ItemRef != null && savedVendor.VendorRef != null)
                {

                    var ItemSvc = new ItemHasQuantityService(this.AppSession);
                    ItemSvc.DB = this.DB;
                    var item = ItemSvc.Load(savedVendor.ItemRef.Id);

                    if (item.Id > 0)
                    {
                        // Only an item that actually loads (Id > 0) gets its preferred vendor set
                        // to this link's vendor.
                        ItemSvc.UpdatePrefferedVendor(item.Id, savedVendor.VendorRef.Id);
                    }

                    var ig = new ItemGroupService(this.AppSession) { DB = this.DB }.Load(item.ItemGroupRef.Id);

                    // Only item groups costed by default vendor cost take their standard cost from
                    // this link.
                    if (ig.ItemCostType == CostTypeEnum.DefaultVendorCost)
                    {
                        var convRate = decimal.One;

                        if (usePurchUOM)
                            convRate = ItemSvc.GetPurchaseAsUOMConvRate(savedVendor.ItemRef.Id);

                        // The purchase price is converted into the item's cost in stock units. For
                        // example, Cost 120 with a purchase unit conversion rate of 12 and an
                        // exchange rate of 2 gives StdCost 120 / 12 / 2 = 5. The conversion rate
                        // stays 1 unless purchase-UOM costs are enabled.
                        ItemSvc.UpdateSingle(item.Id, data.Cost / convRate / exRate, "StdCost");
                        ItemSvc.DB.ExecNonQuery(" exec sp_RecalcDep " + item.Id);
                    }

                    // This runs after the base save so the saved row's Id is known. It leaves this
                    // link as the only default for the item.
                    var query = string.Format(" update {0} set IsDefault = 0 where NCItemInventoryID = {1} and  IVCntr <> {2}", TableName, savedVendor.ItemRef.Id, savedVendor.Id);
                    this.DB.ExecNonQuery(query);
                }

                if (this.DB.HasTransaction && !isinTransaction)
                    this.DB.CommitTransaction();
                return savedVendor;
            }
            catch
            {
                // Rolls back only a transaction this method started, then rethrows the original
                // exception.
                if (this.DB.HasTransaction && !isinTransaction)
                    this.DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }
        }

        /// <summary>
        /// The table name is bracketed so the column names are qualified in the where clause passed
        /// to the base Load.
        /// </summary>
        public ItemVendor Load(int itemId, int vendorId)
        {
            var tname = '[' + TableName + ']';
            return Load(string.Format("where " + tname + ".NCItemInventoryID = {0} and " + tname + ".NCVendorID = {1}", itemId, vendorId));
        }

        /// <summary>
        /// A new default is chosen before the delete and applied after it. Both steps share one
        /// transaction.
        /// </summary>
        public override bool Delete(int id)
        {
            var isinTransaction = false;
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            else
                isinTransaction = true;
            try
            {
                var item = Load(id);
                int defCntrId = 0;

                if (item.IsDefault)
                {

                    // Picks any other link for the same item to inherit the default flag. The
                    // query has no ORDER BY, so which one is picked is not fixed. When no row
                    // comes back, defCntrId stays 0.
                    var result = this.DB.ExecScalar(string.Format("select top 1 IVCntr from {0}  where NCItemInventoryID = {1} and  IVCntr <> {2} ", TableName, item.ItemRef.Id, item.Id));
                    if (result != null)
                        defCntrId = Convert.ToInt32(result);
                }

                if (!isinTransaction)
                {
                    this.DB.OpenConnection();
                    this.DB.StartTransaction();
                }
                var sql = string.Empty;
                base.Delete(id);
                if (defCntrId != 0)
                {
                    sql = string.Format("update {0} set IsDefault = 1 where IVCntr = {1}", TableName, defCntrId);
                    // The promoted link's vendor is copied into ItemInventory.PrefVendorRef
                    // through a join on the item id.
                    sql += string.Format("; UPDATE ItemInventory SET PrefVendorRef = ItemVendor.NCVendorID FROM  ItemVendor INNER JOIN  ItemInventory ON ItemVendor.NCItemInventoryID = ItemInventory.NCItemInventoryID WHERE ItemVendor.IVCntr = {0}", defCntrId);
                }
                else if (item.IsDefault)
                {
                    // The deleted link was the item's only default and no other link exists, so
                    // the item keeps no preferred vendor.
                    sql = string.Format(" UPDATE ItemInventory SET PrefVendorRef = null where NCItemInventoryID = {0} ", item.ItemRef.Id);
                }

                // sql stays empty when the deleted link was not the default, so only the row
                // itself is removed.
                if (!string.IsNullOrEmpty(sql))
                    this.DB.ExecNonQuery(sql);

                if (this.DB.HasTransaction && !isinTransaction)
                    this.DB.CommitTransaction();
                return true;
            }
            catch
            {
                if (this.DB.HasTransaction && !isinTransaction)
                    this.DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(this.DB);
            }

        }

        public bool IsDuplicate(int itemvendorid, int itemid, int vendorId)
        {
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            try
            {
                // Another row with the same item and vendor counts as a duplicate. Excluding
                // itemvendorid lets an existing row be resaved; a new row passes 0.
                var sqlQuery = string.Format(" SELECT COUNT(IVCntr) AS Expr1 FROM ItemVendor WHERE NCItemInventoryID ={0} AND NCVendorID = {1} AND IVCntr <> {2}", itemid, vendorId, itemvendorid);
                return Convert.ToInt32(this.DB.ExecScalar(sqlQuery)) != 0;
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(DB); }
        }

        public int GetVendorCount(int itemId)
        {
            if (this.DB == null)
                this.DB = this.AppSession.GetDBContext();
            // Disposing DB.Connection closes the connection once the count is read.
            using (DB.Connection)
            {
                var sqlQuery = string.Format(" SELECT COUNT(IVCntr) AS Expr1 FROM ItemVendor WHERE NCItemInventoryID ={0} ", itemId);
                return Convert.ToInt32(this.DB.ExecScalar(sqlQuery));
            }
        }

        public decimal GetVendorQuantity(int itemId, int vendorId, decimal newquantity, decimal convrate)
        {
            var itemVendor = Load(itemId, vendorId);
            return GetVendorQuantity(itemVendor, newquantity, convrate);
        }

        public decimal GetVendorQuantity(ItemVendor itemVendor, decimal newquantity, decimal convrate)
        {
            return ConversionsHelper.GetVendorQuantity(itemVendor, newquantity, convrate);
        }

        public override bool GetIsDefaultOrPrimary(int id, int parentId = 0)
        {
            // Always replaces DB with a fresh context, dropping any context the caller set.
            // parentId is matched against the item id.
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                return Convert.ToBoolean(DB.ExecScalar(String.Format("select top 1 IsDefault from {0} where {1}={2} and [NCItemInventoryID]={3}", TableName, IdCol, id, parentId)));
            }
        }

        public override void Unique(ItemVendor data, int id, string dataText = "")
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                // Counts other rows with the same vendor and item. Any match throws, and the
                // message names the item-vendor pair.
                var count = Convert.ToInt32(DB.ExecScalar(String.Format("select count(*) from {0} where {1}<>{2} and NCVendorID={3} and NCItemInventoryID={4}", TableName, IdCol, id, data.VendorRef.Id, data.ItemRef.Id)));
                if (count > 0)
                    throw new UniqueEntityException(String.Format(Resources.ValidationErrors.Unique, String.Format("{0}-{1}", Resources.PropertyNames.ItemRef, Resources.PropertyNames.VendorRef)));
            }
        }
    }
}
