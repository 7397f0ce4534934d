/*
 * Provides item data access on top of the base service, which is given ItemInventory,
 * NCItemInventoryID and the Item record type. It covers scalar lookups, autocomplete search,
 * deletion, next-name generation, copying, and moving an item to another item group. Most lookups
 * open their own context from AppSession and close it when done. Delete and ChangeGroup use the
 * shared DB field instead: if it is already set, they treat it as a caller's transaction and
 * neither start nor commit one; otherwise they create a context and run their own transaction.
 * GetPrice, GetVariantItemStyleId and CopyFrom also assign DB, so the field stays set after they
 * return.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using FenneNix.Resources;
    using FenneNix.Synchronization;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;

    public class ItemService : DataServiceAttributes<Item>
    {
        #region constructors
        public ItemService(SessionInfo session) : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.Item, true) { }
        #endregion

        /// <summary>
        /// Reads NCItemTypeID and unboxes it straight to the enum, so the scalar must come back as
        /// a boxed int; the finally block closes the connection whether or not the cast succeeds.
        /// </summary>
        public ItemTypeEnum GetItemType(int itemId)
        {
            DBConn dbItem = AppSession.GetDBContext();
            try
            {
                return (ItemTypeEnum)dbItem.ExecScalar("Select NCItemTypeID from ItemInventory WHERE NCItemInventoryID=" + itemId);
            }
            finally
            { DBFunc.HandleCloseConnection(dbItem); }
        }

        /// <summary>
        /// MakeUseTypeID holds the item's group id; GetNextItemNumber filters by group on the same
        /// column.
        /// </summary>
        public int GetItemGroupId(int itemId)
        {
            DBConn dbItem = AppSession.GetDBContext();
            try
            {
                return (int)dbItem.ExecScalar("Select MakeUseTypeID from ItemInventory WHERE NCItemInventoryID=" + itemId);
            }
            finally
            { DBFunc.HandleCloseConnection(dbItem); }
        }

        /// <summary>
        /// Returns autocomplete entries for items containing searchTerm, using a stored procedure
        /// that takes the pattern, the search field, a row limit, an optional vendor or customer,
        /// and the transaction type.
        /// </summary>
        public List<AutoComplete> SearchItem(string searchTerm, ItemSearchByEnum searchBy, int numberOfRecords, int vendorOrCustomer, RecordTypeEnum tranType, bool findSingle = false)
        {
            List<AutoComplete> result = new List<AutoComplete>();
            string query = "EXEC sp_SearchItemID_AOW {0}, {1}, {2}, {3}, {4}";
            // The term is wrapped in % wildcards before FixString quotes it, and a
            // vendorOrCustomer of 0 is sent as SQL null. For example, term ab with searchBy 1, 10
            // rows, no vendor and type 5 gives the arguments %ab%, 1, 10, null, 5.
            query = String.Format(query, DBFunc.FixString("%" + searchTerm + "%"), (int)searchBy, numberOfRecords, vendorOrCustomer == 0 ? "null" : vendorOrCustomer.ToString(), (int)tranType);

            DBConn db = AppSession.GetDBContext();
            using (db.Connection)
            {
                using (SqlDataReader rdr = db.ExecReader(query))
                {
                    while (rdr.Read())
                    {
                        // The label column is named after the searchBy enum member, so each member
                        // used must match a column the procedure returns.
                        string label = DBFunc.DBStringValue(rdr, searchBy.ToString(), "");
                        // With findSingle set, only rows whose label equals searchTerm exactly
                        // (case-sensitive) are kept, and the label is returned instead of the
                        // display name.
                        if (!findSingle || (findSingle && label == searchTerm))
                        {
                            string displayName = DBFunc.DBStringValue(rdr, "DisplayNameOrNumber", "");
                            // Strips a trailing separator, so "A100 - " becomes "A100".
                            if (displayName.EndsWith(" - ", StringComparison.Ordinal))
                            {
                                displayName = displayName.Substring(0, displayName.Length - 3);
                            }
                            // value is the Id column as text, or "0" when the column yields no
                            // value.
                            result.Add(new AutoComplete
                            {
                                value = DBFunc.DBInt32Value(rdr, "Id", 0).ToString(),
                                label = findSingle ? label : displayName
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the procedure gives no bin for this item and location.
        /// </summary>
        public int GetDefaultBinId(int itemId, int locationId)
        {
            DBConn db = AppSession.GetDBContext();
            string query = string.Format("sp_GetDefaultBin {0},{1}", itemId, locationId);
            int result = 0;
            using (db.Connection)
            {
                object binId = db.ExecScalar(query);
                if (binId != null)
                {
                    result = Convert.ToInt32(binId);
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the other lookups, this assigns the shared DB field, which stays set after the
        /// using block disposes its connection.
        /// </summary>
        public decimal GetPrice(int itemId)
        {
            decimal result = 0.0m;
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                // Reads from the base TableName and IdCol and returns 0 when no row comes back.
                object price = DB.ExecScalar(string.Format("select Price from {0} where {1}={2}", TableName, IdCol, itemId));
                if (price != null)
                {
                    result = Convert.ToDecimal(price);
                }
            }

            return result;
        }

        /// <summary>
        /// An item counts as configurable when at least one KitComponent row names it as KitItemID.
        /// </summary>
        public bool IsConfigurable(int itemId)
        {
            DBConn dbItem = AppSession.GetDBContext();
            try
            {
                return Convert.ToInt32(dbItem.ExecScalar("Select count(*) from KitComponent WHERE KitItemID=" + itemId)) != 0;
            }
            finally
            { DBFunc.HandleCloseConnection(dbItem); }
        }

        /// <summary>
        /// Deletes an item and any style matrix it owns, then raises delete alerts in the
        /// background. A DB that is already set means a caller's transaction is joined rather than
        /// started.
        /// </summary>
        public override bool Delete(int id)
        {
            bool isInTrans = false;
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                isInTrans = true;
            }

            // The item is loaded before deletion because the alert task needs its data after the
            // row is gone.
            Item itemToDelete = Load(id);
            int styleId = 0;
            bool result = false;
            try
            {
                // The style lookup runs before this method opens its own transaction; a non-zero
                // StyleID triggers the style matrix cleanup below.
                object objStyleId = DB.ExecScalar(string.Format("select top 1 [StyleID] from tblStyle where StyleItemId = {0}", id));
                if (objStyleId != null)
                {
                    styleId = Convert.ToInt32(objStyleId);
                }
                if (!isInTrans)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }
                if (styleId != 0)
                {
                    DB.ExecNonQuery(string.Format("EXEC sp_DeleteStyleMatrixWhenItemIsDeleted_ELVODEX {0}", id));
                }
                base.Delete(id);
                // Commits only a transaction this method started; a joined transaction is left to
                // its owner.
                if (DB.HasTransaction && !isInTrans)
                {
                    DB.CommitTransaction();
                }
                result = true;
            }
            catch
            {
                // Rolls back only its own transaction and rethrows, so the alert below never runs
                // after a failed delete.
                if (DB.HasTransaction && !isInTrans)
                {
                    DB.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                // HandleCloseConnection is called after success and failure alike, including when
                // DB came from a caller.
                DBFunc.HandleCloseConnection(DB);
            }
            #region PNManaging
            // The alert runs on a separate task with a new SessionInfo filled from AppSession by
            // CopyCommonProperties. Delete returns without waiting for that task, so alert errors
            // do not reach the caller.
            SessionInfo appSessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            Task.Factory.StartNew(() =>
            {
                AlertService alertSvc = new AlertService(appSessionClone);
                alertSvc.ProcessAlert(itemToDelete, RecordType, RunAlertAfterEnum.Delete);
            });
            #endregion
            
            return result;
        }

        /// <summary>
        /// Never returns false: a missing row throws, with a message built from the id and
        /// TableName.
        /// </summary>
        public bool ExistsRecord(int id)
        {
            DBConn db = AppSession.GetDBContext();
            using (db.Connection)
            {
                if (db.ExecScalar("select top 1 * from " + TableName + " where " + IdCol + "=" + id) == null)
                {
                    throw new Exception(string.Format(ValidationErrors.RecordCannotBeFound, id, TableName));
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the StyleItemId of the style whose matrix contains this item. It returns 0 when
        /// the item is in no style matrix or the value does not parse, and it leaves DB assigned.
        /// </summary>
        public int GetVariantItemStyleId(int itemId)
        {
            int styleId = 0;
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                string query = string.Format("SELECT   top 1  tblStyle.StyleItemId " +
" FROM         ItemInventory INNER JOIN " +
" tblStyleMatrix ON ItemInventory.NCItemInventoryID = tblStyleMatrix.ItemID INNER JOIN " +
" tblStyle ON tblStyleMatrix.StyleID = tblStyle.StyleID " +
" WHERE ItemInventory.NCItemInventoryID = {0}", itemId);
                object obj = DB.ExecScalar(query);
                if (obj != null)
                {
                    int.TryParse(obj.ToString(), out styleId);
                }
            }

            return styleId;
        }

        /// <summary>
        /// Applies defaults only to new items (Id 0) whose type tracks quantity.
        /// </summary>
        public void ApplyRules(Item data)
        {
            // new items default
            if (data.Id == 0 && ConversionsHelper.IsTrackQuantityType(data.Type))
            {
                CompanyPrefService companySvc = new CompanyPrefService(AppSession);
                // When NewItemsTrackLots is on, the item is cast to ItemHasQuantity, which assumes
                // every track-quantity type is that class; any other type would throw
                // InvalidCastException.
                if ((bool)companySvc.GetPrefValue("NewItemsTrackLots", typeof(bool), false))
                {
                    ((ItemHasQuantity)data).TrackLotOrSerial = true;
                }
            }
        }

        /// <summary>
        /// A null or empty UPC counts as unique without a query. Otherwise the item's own row is
        /// excluded, so re-saving an item with its existing UPC passes.
        /// </summary>
        public bool IsUPCUnique(int itemId, string UPC)
        {
            bool result = true;
            if (!string.IsNullOrEmpty(UPC))
            {
                DBConn db = AppSession.GetDBContext();
                using (db.Connection)
                {
                    result = Convert.ToInt32(db.ExecScalar(string.Format("SELECT count(*) FROM ItemInventory WHERE NCItemInventoryID <> {0} AND UPC ={1}",
                        itemId, DBFunc.FixString(UPC)))) == 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Proposes the next free item name for a group by incrementing the last name and retrying
        /// until Unique accepts the result.
        /// </summary>
        public string GetNextItemNumber(int itemGroupId)
        {
            try
            {
                string nextItemNumber = string.Empty;
                string lastString = string.Empty;
                DBConn db = AppSession.GetDBContext();
                CompanyPrefService companyPrefService = new CompanyPrefService(AppSession);
                companyPrefService.DB = db;
                // GetNextItemOrderByTableID picks the last item by highest NCItemInventoryID
                // instead of by Name sorted as text; in text order, for example, A9 sorts above
                // A10.
                bool GetNextItemOrderByTableID = (bool)companyPrefService.GetPrefValue("GetNextItemOrderByTableID", typeof(bool), false);
                string queryBuilder = string.Empty;
                using (db.Connection)
                {
                    // Only active items in the given group are considered.
                    queryBuilder += "SELECT TOP 1 [Name] AS LastString From ItemInventory WHERE IsActive <> 0 AND MakeUseTypeID = " + itemGroupId;
                    if (GetNextItemOrderByTableID)
                    {
                        queryBuilder += " ORDER BY NCItemInventoryID DESC ";
                    }
                    else
                    {
                        queryBuilder += " ORDER BY [Name] DESC";
                    }

                    db.OpenConnection();
                    object objResult = db.ExecScalar(queryBuilder);

                    if (objResult != null)
                    {
                        lastString = Convert.ToString(objResult);
                    }
                    else
                    {
                        // With no active item in the group, any item's name is used; since there
                        // is no ORDER BY, it is whichever row the server returns first.
                        objResult = db.ExecScalar("SELECT TOP 1 [Name] AS LastString From ItemInventory");
                        if (objResult != null)
                        {
                            lastString = Convert.ToString(objResult);
                        }
                        else
                        {
                            // 00001 is used only when the fallback also finds nothing, and that
                            // value skips the uniqueness loop.
                            nextItemNumber = "00001";
                        }
                    }
                }

                if (!string.IsNullOrEmpty(lastString))
                {
                    bool valid = false;
                    while (!valid)
                    {
                        string previousString = lastString;
                        lastString = SeqeuntalNumbersHelper.GetNextSequenceNumber(lastString);
                        // Stops with an error if the helper returns its input unchanged, because
                        // the loop would otherwise never end.
                        if (lastString == previousString)
                        {
                            throw new Exception("The next item number could not be generated.");
                        }
                        try
                        {
                            // Unique throws UniqueEntityException when the name is taken; the
                            // catch swallows it, and the next pass increments from the taken name.
                            Unique(new Item(), 0, lastString);
                            valid = true;
                            nextItemNumber = lastString;
                        }
                        catch (UniqueEntityException)
                        {

                        }
                    }
                }

                return nextItemNumber;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the copy procedure from the source item to the target item. It always returns true,
        /// lets failures propagate as exceptions, and leaves DB assigned.
        /// </summary>
        public bool CopyFrom(int source, int target)
        {
            DB = AppSession.GetDBContext();
            try
            {
                string query = string.Format(" exec sp_CopyItemFrom_ELVODEX {0},{1}", source, target);
                DB.ExecNonQuery(query);
            }
            catch
            { throw; }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return true;
        }

        public bool ChangeGroup(int itemId, int oldGroupId, int newGroupId)
        {
            // Nothing changes when the group is the same or the item had no previous group (old id
            // 0).
            if (oldGroupId == newGroupId || oldGroupId == 0)
            {
                return true;
            }

            bool isInTransaction = false;
            ItemGroupService itemGroupService = new ItemGroupService(AppSession);
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            else
            {
                isInTransaction = true;
            }

            // The group service shares DB, so its loads and the updates below use one context.
            itemGroupService.DB = DB;
            ItemGroup newItemGroup = itemGroupService.Load(newGroupId);
            ItemGroup oldItemGroup = itemGroupService.Load(oldGroupId);
            // Type compatibility is checked before any transaction starts; the error message names
            // both types from the EnumNames resources.
            if (!CanChangeType(oldItemGroup.ItemType, newItemGroup.ItemType))
            {
                throw new Exception(string.Format(ValidationErrors.ChangeItemGroupToInvalidType,
                    ReflectionHelper.GetResourceString(oldItemGroup.ItemType.ToString(), typeof(EnumNames)),
                    ReflectionHelper.GetResourceString(newItemGroup.ItemType.ToString(), typeof(EnumNames))));
            }
            try
            {
                if (!isInTransaction)
                {
                    DB.OpenConnection();
                    DB.StartTransaction();
                }
                // Leaving Assembly deletes the item's tblBOM rows. Leaving Part, which
                // CanChangeType allows only toward Assembly, creates the BOM structure.
                if (oldItemGroup.ItemType != newItemGroup.ItemType)
                {
                    if (oldItemGroup.ItemType == ItemTypeEnum.Assembly)
                    {
                        DB.ExecNonQuery("delete from tblBOM where ItemID = " + itemId);
                    }
                    else if (oldItemGroup.ItemType == ItemTypeEnum.Part)
                    {
                        AssemblyItemService assemblySvc = new AssemblyItemService(AppSession);
                        assemblySvc.CreateBomStruture(itemId, DB);
                    }
                }
                // ItemGroupRef and Type are always written; UomRef and UomSetRef are written only
                // when the new group has a non-zero id for them.
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("ItemGroupRef", newGroupId);
                if (newItemGroup.UomRef != null && newItemGroup.UomRef.Id != 0)
                {
                    values.Add("UomRef", newItemGroup.UomRef.Id);
                }
                values.Add("Type", (int)newItemGroup.ItemType);
                if (newItemGroup.UomSetRef != null && newItemGroup.UomSetRef.Id != 0)
                {
                    values.Add("UomSetRef", newItemGroup.UomSetRef.Id);
                }
                CompanyPrefService companyPrefSvc = new CompanyPrefService(AppSession);
                // With CascadeAccounts on, the group's accounts are written to the item: income
                // always; expense for non-inventory, service, other charge and job; asset and COGS
                // for part and assembly. Each is written only when the group has it set.
                if ((bool)companyPrefSvc.GetPrefValue("CascadeAccounts", typeof(bool), false))
                {
                    if (newItemGroup.IncomeAccountRef != null && newItemGroup.IncomeAccountRef.Id != 0)
                    {
                        values.Add("IncomeAccountRef", newItemGroup.IncomeAccountRef.Id);
                    }
                    if (newItemGroup.ItemType == ItemTypeEnum.NonInventoryPart || newItemGroup.ItemType == ItemTypeEnum.Service ||
                        newItemGroup.ItemType == ItemTypeEnum.OtherCharge || newItemGroup.ItemType == ItemTypeEnum.Job)
                    {
                        if (newItemGroup.ExpenseAccountRef != null && newItemGroup.ExpenseAccountRef.Id != 0)
                        {
                            values.Add("ExpenseAccountRef", newItemGroup.ExpenseAccountRef.Id);
                        }
                    }
                    else if (newItemGroup.ItemType == ItemTypeEnum.Part || newItemGroup.ItemType == ItemTypeEnum.Assembly)
                    {
                        if (newItemGroup.AssetAccountRef != null && newItemGroup.AssetAccountRef.Id != 0)
                        {
                            values.Add("AssetAccountRef", newItemGroup.AssetAccountRef.Id);
                        }
                        if (newItemGroup.COGSAccountRef != null && newItemGroup.COGSAccountRef.Id != 0)
                        {
                            values.Add("COGSAccountRef", newItemGroup.COGSAccountRef.Id);
                        }
                    }
                    // The item is loaded and queued for sync before UpdateMultiple runs, so the
                    // queued object holds the values from before the change; this happens only
                    // with CascadeAccounts on.
                    Item item = Load(itemId);
                    SyncQueueService syncQueueSvc = new SyncQueueService(AppSession);
                    syncQueueSvc.DB = DB;
                    syncQueueSvc.AddToSyncQ(RecordTypeEnum.Item, itemId, item);
                }

                if (values.Count > 0)
                {
                    // The update goes through the service for the new type's record type and
                    // shares DB, so it stays in the same transaction.
                    dynamic service = DataServiceHelper.GetService(GetRecordTypeByItemType(newItemGroup.ItemType), AppSession);
                    service.DB = DB;
                    service.UpdateMultiple(itemId, values);
                }
                if (DB.HasTransaction && !isInTransaction)
                {
                    DB.CommitTransaction();
                }

                return true;
            }
            catch
            {
                if (DB.HasTransaction && !isInTransaction)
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
        /// Part and Assembly may switch with each other, as may Service, NonInventoryPart and
        /// OtherCharge. Job and Kit may only stay as they are, and any other type is refused even
        /// when unchanged; for example, Part to Service returns false.
        /// </summary>
        private bool CanChangeType(ItemTypeEnum oldType, ItemTypeEnum newType)
        {
            switch (oldType)
            {
                case ItemTypeEnum.Part:
                case ItemTypeEnum.Assembly:
                    return newType == ItemTypeEnum.Assembly || newType == ItemTypeEnum.Part;
                case ItemTypeEnum.Service:
                case ItemTypeEnum.NonInventoryPart:
                case ItemTypeEnum.OtherCharge:
                    return newType == ItemTypeEnum.NonInventoryPart || newType == ItemTypeEnum.Service || newType == ItemTypeEnum.OtherCharge;
                case ItemTypeEnum.Job:
                case ItemTypeEnum.Kit:
                    return oldType == newType;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps an item type to the record type used to pick its data service; unmapped types give
        /// RecordTypeEnum.None.
        /// </summary>
        public RecordTypeEnum GetRecordTypeByItemType(ItemTypeEnum type)
        {
            switch (type)
            {
                case ItemTypeEnum.Part:
                    return RecordTypeEnum.PartItem;
                case ItemTypeEnum.Assembly:
                    return RecordTypeEnum.AssemblyItem;
                case ItemTypeEnum.Job:
                    return RecordTypeEnum.JobItem;
                case ItemTypeEnum.Kit:
                    return RecordTypeEnum.KitItem;
                case ItemTypeEnum.NonInventoryPart:
                    return RecordTypeEnum.NonPartItem;
                case ItemTypeEnum.OtherCharge:
                    return RecordTypeEnum.OtherChargeItem;
                case ItemTypeEnum.Service:
                    return RecordTypeEnum.ServiceItem;
                default:
                    return RecordTypeEnum.None;
            }
        }

        /// <summary>
        /// On import, a new item that names a group has the loaded group passed to SetItemGroup
        /// before saving; existing items and items without a group are left as they are.
        /// </summary>
        public override void PrepareDataBeforeSaveOnImport(Item data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {
            if (data.Id == 0 && data.ItemGroupRef != null && data.ItemGroupRef.Id != 0)
            {
                ItemGroupService itemGroupSvc = new ItemGroupService(AppSession);
                itemGroupSvc.DB = DB; // pass same DB conn to allow transaction/rolback to work properly
                ItemGroup itemGroup = itemGroupSvc.Load(data.ItemGroupRef.Id);
                data.SetItemGroup(itemGroup);
            }
        }
    }
}
