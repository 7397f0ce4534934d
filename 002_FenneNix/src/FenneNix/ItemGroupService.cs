/*
 * Saves, deletes and queries item groups held in tblMakeUseType, keyed by MakeUseTypeID. Save
 * works to keep one default group per ItemType. It refuses to leave a type without a default,
 * clears the flag on the other groups when a group becomes default, and forces Kit and Job groups
 * to sold only. When the CascadeAccounts company preference is on, it also runs a stored procedure
 * for the saved group, all inside one transaction. The other methods are single scalar lookups
 * against the same table or against ItemInventory, whose MakeUseTypeID column links items to a
 * group.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class ItemGroupService : DataServiceAttributes<ItemGroup>
    {
        public ItemGroupService(SessionInfo session)
            : base(session, "tblMakeUseType", "MakeUseTypeID", RecordTypeEnum.ItemGroup, true)
        {
        }

        public override ItemGroup Save(ItemGroup data)
        {
            data.FullName = data.Name;
            var compPrefService = new CompanyPrefService(AppSession);
            bool CascadeAccounts = compPrefService.GetPrefValue("CascadeAccounts", typeof(bool), false);

            DB = AppSession.GetDBContext();
            try
            {
                // Counts the other default groups of the same ItemType, leaving this record out.
                // Example: saving group 7 of type 2 while no other type-2 group is default gives
                // 0, so clearing IsDefault on group 7 is refused below.
                int cnt = Convert.ToInt32(DB.ExecScalar(string.Format(" select count(*) from [{0}] where IsDefault = 1 " +
            " AND {1}={2} and {3}<>{4}", TableName, "ItemType", (int)data.ItemType, IdCol, data.Id)));

                if (!data.IsDefault && cnt == 0)
                {
                    throw new Exception(ValidationErrors.DefaultItemGroup);
                }

                // The check above runs before the transaction opens, so a refused save leaves
                // nothing to roll back.
                DB.OpenConnection();
                DB.StartTransaction();

                if (data.IsDefault)
                {
                    data.IsActive = true;
                    // Clearing the flag on every other group of this ItemType leaves a single
                    // default. It runs in the same transaction as the save, so a failed save
                    // restores the previous default.
                    DB.ExecNonQuery(string.Format("UPDATE {0} SET IsDefault = 0 where {1}={2} and {3}<>{4} ",
                    TableName, "ItemType", (int)data.ItemType, IdCol, data.Id));
                }

                if (data.ItemType == ItemTypeEnum.Kit || data.ItemType == ItemTypeEnum.Job)
                {
                    data.IsSold = true;
                    data.IsPurchased = false;
                    data.IsUsed = false;
                }
                
                // data is replaced by the base result, and the stored procedure below reads its Id
                // and RecordInfo.
                data = base.Save(data);
                if (CascadeAccounts)
                {
                    DB.ExecNonQuery("EXEC sp_propogateitemgroupproperties " + data.Id 
                        + "," + DBFunc.FixString(data.RecordInfo.ModifiedBy, false) 
                        + "," + DBFunc.FixDate(data.RecordInfo.ModifiedDate.Value) 
                        + "," + DBFunc.FixBool(SystemVariables.IsSaaS));
                }
                
                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }

                return data;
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

        public int GetIdByItemType(int typeId)
        {
            int result = 0;
            // Reuses a DB context that is already set. The query returns the Id of a group of this
            // item type that is not hidden from the UI (IsUIHidden = 0).
            if (DB == null) { DB = AppSession.GetDBContext(); }
            try
            {
                string sql = string.Format("SELECT {0} FROM [{1}] WHERE IsUIHidden = {2} AND ItemType = {3}", IdCol, TableName, "0", typeId.ToString());
                result = Convert.ToInt32(DB.ExecScalar(sql));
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
            return result;
        }

        public override bool Delete(int id)
        {    
            // The record is loaded first, so a default group is rejected before any delete is
            // attempted.
            if (Load(id).IsDefault)
                throw new Exception(ValidationErrors.DeleteDefaultItemGroup);
            return base.Delete(id);
        }

        public bool IsInUse(int id)
        {
            DB = AppSession.GetDBContext();
            using (this.DB.Connection)
            {
                return Convert.ToInt32(DB.ExecScalar("Select count(*) from ItemInventory Where MakeUseTypeID =" + id.ToString())) != 0;
            }
        }

        public bool GetIsPurchased(int itemId)
        {
            DB = AppSession.GetDBContext();
            using (this.DB.Connection)
            {
                string query = string.Format(
                    "SELECT TOP 1 tblMakeUseType.IsPurchased FROM ItemInventory INNER JOIN " +
                    " tblMakeUseType ON ItemInventory.MakeUseTypeID = tblMakeUseType.MakeUseTypeID " +
                    " WHERE ItemInventory.NCItemInventoryID = {0}", itemId
                    );

                var res = DB.ExecScalar(query);
                
                // A null scalar means no row matched the item, which reads as not purchased;
                // otherwise the IsPurchased value is compared with 1.
                if (res == null) return false;

                return Convert.ToInt32(res) == 1;
            }
        }

        
    }
}
