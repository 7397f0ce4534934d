/*
 * Data service for quantity-tracked items, bound to the ItemInventory table keyed by
 * NCItemInventoryID. Besides the base data-service behaviour, it reads and writes item settings
 * straight through the session's database context: the preferred vendor, the default bin for a
 * location, the lot/serial tracking flag and the purchase unit-of-measure factor.
 * ToggleTrackLotOrSerial is the heavy path. It compares the stored flag with the requested one and
 * rewrites the lot tables, valuation links or ledger to match before it stores the new flag. Each
 * method closes its connection, either with a using block or with DBFunc.HandleCloseConnection.
 */
using FenneNix;
using System;
using System.Data;
using System.Linq;

namespace FenneNix
{
    public class ItemHasQuantityService : DataServiceAttributes<ItemHasQuantity>
    {
        public ItemHasQuantityService(SessionInfo session)
            : base(session, "ItemInventory", "NCItemInventoryID", RecordTypeEnum.Item, true)
        {
        }

        public void UpdatePrefferedVendor(int itemId, int vendorId)
        {
            // Delegates to the base UpdateSingle, giving the item id, the new value and the
            // PrefVendorRef column to write.
            UpdateSingle(itemId, vendorId, "PrefVendorRef");
        }

        /// <summary>
        /// Runs sp_GetDefaultBin for the item and location and returns its scalar result as an int.
        /// Only a null result maps to 0, so 0 means no default bin was found.
        /// </summary>
        public int GetDefaultBinId(int itemId, int locationId)
        {
            var DB = AppSession.GetDBContext();
            var sp = $"sp_GetDefaultBin {itemId},{locationId}";

            int binId = 0;
            using (DB.Connection)
            {
                var oQuantity = DB.ExecScalar(sp);
                if (oQuantity != null)
                {
                    binId = Convert.ToInt32(oQuantity);
                }
            }

            return binId;
        }


        /// <summary>
        /// Switches lot/serial tracking for an item on or off, doing work only when the stored
        /// state differs from the requested one. It returns true whenever it completes. Any
        /// database error is rethrown after the connection is closed.
        /// </summary>
        public bool ToggleTrackLotOrSerial(int itemId, bool enabled)
        {
            // An id of 0 skips all database work and still returns true.
            if (itemId != 0)
            {
                // Assigns the class-level DB member rather than a local, so
                // GetPurchaseAsUOMConvRate can later reuse this context because it is not null.
                DB = AppSession.GetDBContext();
                string sp = string.Empty;
                System.Text.StringBuilder _command = new System.Text.StringBuilder();
                try
                {
                    using (DB.Connection)
                    {
                        // ABS turns a stored -1 into 1, so both 1 and -1 read as enabled.
                        var oQuantity = DB.ExecScalar($"Select ABS(haslotser) from iteminventory where nciteminventoryid ={itemId}");
                        var currentEnabled = Convert.ToInt32(oQuantity.ToString()) == 1;
                        
                        // When the item is already in the requested state, nothing is written and
                        // the flag update below is skipped as well.
                        if (currentEnabled != enabled)
                        {
                            DB.OpenConnection();

                            if (enabled == true)
                            {
                                // Every existing lot row is tagged with one random number from 0
                                // to 999999, passed through DBFunc.FixString before it is placed
                                // in the SQL.
                                var suffix = new Random().Next(1000000).ToString();
                                // Inserts the lot/serial row only if none already exists for this
                                // item and number.
                                _command.AppendLine("if (SELECT count(*) from  [tblItem_LotSer] where itemid={0} and lotser={1}) = 0");
                                _command.AppendLine(" INSERT tblItem_LotSer (ItemID, LotSer,Expiry, DateTimeModified)");
                                _command.AppendLine(" VALUES ({0},{1},getdate(),getdate())");
                                sp = string.Format(_command.ToString(), itemId, DBFunc.FixString(suffix, false));
                                DB.ExecNonQuery(sp);

                                _command.Clear();
                                // Copies each tblItemLot row for the item into tblItemLotNumbers,
                                // carrying the source, references, bin and quantity over and
                                // stamping the new number. ItemLotCreateDate fills both the create
                                // date and the create time columns.
                                _command.AppendLine("INSERT INTO tblItemLotNumbers(ILNoItemID, ILNoTxnTypeID, ILNoSourceID, ILNoRefNo1,ILNoRefNo2, ILNoRefNo3, ILNoBinID, ILNoNumber,ILNoQuantity, ILNoCreateDate,ILNoCreateTime) ");
                                _command.AppendLine("SELECT ItemLotItemID,ItemLotTxnTypeID, ItemLotSourceID,ItemLotRefNo1,ItemLotRefNo2,ItemLotRefNo3,ItemLotBinID, {1} ");
                                _command.AppendLine(", ItemLotQty, ItemLotCreateDate, ItemLotCreateDate  From tblItemLot ");
                                _command.AppendLine(" WHERE ItemLotItemID = {0}");
                                sp = string.Format(_command.ToString(), itemId, DBFunc.FixString(suffix, false));
                                DB.ExecNonQuery(sp);



                                sp = $" update tblItemAvailable set LotSer = {DBFunc.FixString(suffix, false)} where ItemId = {itemId} ";
                                DB.ExecNonQuery(sp);

                                // The SaaS branch moves valuation rows from record type 1120,
                                // keyed by ItemLotID, to 1130, keyed by the new ILNoID. It pairs
                                // the rows on all seven matching columns and on the number just
                                // inserted. For that reason it must run after the copy above.
                                if (SystemVariables.IsSaaS)
                                {
                                    sp = string.Format(@" update tblItemLotValuation set TableId = S.NewTableId, RecordType = S.NewRecordType "
                                            + @" from tblItemLotValuation T inner join ( "
                                            + @" SELECT tblItemLotNumbers.ILNoID  as NewTableId, 1130 as NewRecordType, tblItemLot.ItemLotID as OldTableId,  1120 As OldRecordType "
                                            + @" FROM tblItemLot INNER JOIN "
                                            + @" tblItemLotNumbers ON tblItemLot.ItemLotItemID = tblItemLotNumbers.ILNoItemID AND tblItemLot.ItemLotTxnTypeID = tblItemLotNumbers.ILNoTxnTypeID AND "
                                            + @" tblItemLot.ItemLotSourceID = tblItemLotNumbers.ILNoSourceID AND tblItemLot.ItemLotRefNo1 = tblItemLotNumbers.ILNoRefNo1 AND "
                                             + @" tblItemLot.ItemLotRefNo2 = tblItemLotNumbers.ILNoRefNo2 AND tblItemLot.ItemLotRefNo3 = tblItemLotNumbers.ILNoRefNo3 AND "
                                            + @" tblItemLot.ItemLotBinID = tblItemLotNumbers.ILNoBinID INNER JOIN "
                                            + @" tblItemLotValuation ON tblItemLot.ItemLotID = tblItemLotValuation.TableId "
                                            + @" WHERE tblItemLot.ItemLotItemID = {0} AND tblItemLotValuation.RecordType = 1120 AND [ILNoNumber] = {1} "
                                            + @" ) S on T.TableId = OldTableId  and T.RecordType = OldRecordType ", itemId, DBFunc.FixString(suffix, false));
                                    DB.ExecNonQuery(sp);
                                }
                                else
                                {
                                    // The other branch stamps the new number on every sub-ledger
                                    // row of the item instead.
                                    sp = string.Format("UPDATE [tblNCItemSubLedger] set [LotSer] = {1}  WHERE ItemID={0}", itemId, DBFunc.FixString(suffix, false));
                                    DB.ExecNonQuery(sp);
                                }
                            }
                            else
                            {
                                _command.Clear();
                                if (SystemVariables.IsSaaS)
                                {
                                    // This reverses the enabling mapping, pointing 1130 rows back
                                    // at the matching ItemLotID as 1120. It joins through
                                    // tblItemLotNumbers, so it has to run before those rows are
                                    // deleted further down.
                                    sp = string.Format(@" update tblItemLotValuation set TableId = S.NewTableId, RecordType = S.NewRecordType " 
                                            + @" from tblItemLotValuation T inner join ( "
                                            + @" SELECT tblItemLot.ItemLotID as NewTableId, 1120 as NewRecordType, tblItemLotNumbers.ILNoID as OldTableId,  1130 As OldRecordType"
                                            + @" FROM tblItemLot INNER JOIN "
                                            + @" tblItemLotNumbers ON tblItemLot.ItemLotItemID = tblItemLotNumbers.ILNoItemID AND tblItemLot.ItemLotTxnTypeID = tblItemLotNumbers.ILNoTxnTypeID AND "
                                            + @" tblItemLot.ItemLotSourceID = tblItemLotNumbers.ILNoSourceID AND tblItemLot.ItemLotRefNo1 = tblItemLotNumbers.ILNoRefNo1 AND "
                                             + @" tblItemLot.ItemLotRefNo2 = tblItemLotNumbers.ILNoRefNo2 AND tblItemLot.ItemLotRefNo3 = tblItemLotNumbers.ILNoRefNo3 AND "
                                            + @" tblItemLot.ItemLotBinID = tblItemLotNumbers.ILNoBinID INNER JOIN "
                                            + @" tblItemLotValuation ON tblItemLotNumbers.ILNoID = tblItemLotValuation.TableId "
                                            + @" WHERE  tblItemLotNumbers.ILNoItemID  = {0} AND tblItemLotValuation.RecordType = 1130 "
                                            + @" ) S on T.TableId = OldTableId  and T.RecordType = OldRecordType ", itemId);
                                    DB.ExecNonQuery(sp);
                                }
                                else
                                {
                                    // Collects every transaction that has ledger rows for this
                                    // item, ordered by date and then by transaction id.
                                    _command.AppendLine(" SELECT tblNCTransactions.DocNo, tblNCTransactions.TranType, tblNCTransactions.ProcessID, tblNCTransactions.NCTxnID  ");
                                    _command.AppendLine(" FROM  tblNCTransactions INNER JOIN tblNCLedger ON tblNCTransactions.NCTxnID = tblNCLedger.TxnID ");
                                    _command.AppendLine(" WHERE tblNCLedger.ItemID = {0}");
                                    _command.AppendLine(" GROUP BY TxnDate,tblNCTransactions.DocNo, tblNCTransactions.TranType, tblNCTransactions.ProcessID, tblNCTransactions.NCTxnID ");
                                    _command.AppendLine(" ORDER BY tblNCTransactions.TxnDate, tblNCTransactions.NCTxnID");
                                    var dtResult = DB.GetDataSet(string.Format(_command.ToString(), itemId)).Tables[0];
                                    // The ids are joined into an IN list. For example, rows with
                                    // NCTxnID 5 and 9 give "5,9", which deletes their ledger rows.
                                    // When no transaction is found, both the delete and the replay
                                    // are skipped.
                                    var txnIds = string.Join(",", dtResult.AsEnumerable().Select(r => r["NCTxnID"]).ToArray());
                                    if (!string.IsNullOrEmpty(txnIds))
                                    {
                                        sp = $" delete tblNCLedger WHERE  TxnID IN ({txnIds})";
                                        DB.ExecNonQuery(sp);
                                        foreach (DataRow dr in dtResult.Rows)
                                        {
                                            // A DBNull ProcessID is sent as the literal NULL to
                                            // the procedure.
                                            var procId = "NULL";
                                            if (!Convert.IsDBNull(dr["ProcessID"]))
                                            {
                                                procId = dr["ProcessID"].ToString();
                                            }
                                            // Each deleted transaction is re-recorded through
                                            // sp_RecordTransaction in the date order chosen above,
                                            // which rebuilds its ledger rows.
                                            sp = $"exec sp_RecordTransaction {dr["DocNo"]}, {dr["TranType"]}, {procId}";
                                            DB.ExecNonQuery(sp);
                                        }
                                    }
                                }

                                // The lot-number and lot/serial rows for the item are removed, and
                                // then availability is recalculated for it.
                                sp = $" delete tblItemLotNumbers where ILNoItemID =  {itemId}";
                                DB.ExecNonQuery(sp);
                                sp = $" delete tblItem_LotSer where ItemID =  {itemId}";
                                DB.ExecNonQuery(sp);
                                sp = "  EXEC sp_RecalcAvailWithParam '" + itemId + "'";
                                DB.ExecNonQuery(sp);
                            }
                            // The flag is written last, as 1 or 0, and only on the path where the
                            // state actually changed.
                            sp = $" update iteminventory set haslotser={(enabled ? 1 : 0)} where nciteminventoryid=   {itemId}";
                            DB.ExecNonQuery(sp);
                        }

                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Closes the connection whether the steps succeeded or threw.
                    DBFunc.HandleCloseConnection(DB);
                }
            }
            return true;

        }

        /// <summary>
        /// Reads the stored tracking flag, treating 1 or -1 as enabled. A null result, such as when
        /// no row is found, gives false.
        /// </summary>
        public bool IsTrackLotOrSerial(int itemId)
        {
            var DB = AppSession.GetDBContext();
            string sp = $" select top 1 ABS(haslotser) from iteminventory where nciteminventoryid =" + itemId;

            bool enabled = false;
            using (DB.Connection)
            {
                var oQuantity = DB.ExecScalar(sp);
                if (oQuantity != null)
                {
                    enabled = Convert.ToInt32(oQuantity) == 1;
                }
            }

            return enabled;
        }

        /// <summary>
        /// This function is used to get ConvRate
        /// </summary>
        public decimal GetPurchaseAsUOMConvRate(int itmId)
        {
            // Reuses the DB member when it is already set, for example by ToggleTrackLotOrSerial,
            // and creates a context only when it is null.
            if (DB == null)
                DB = AppSession.GetDBContext();

            try
            {
                // A null PurchaseFactor reads as 1. If the query yields null, Convert.ToDecimal
                // returns 0. The connection is closed in the finally block even though the value
                // is returned from inside the try.
                return Convert.ToDecimal(DB.ExecScalar(" SELECT top 1  ISNULL(PurchaseFactor,1) FROM   ItemInventory WHERE NCItemInventoryID = " + itmId));
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
    }
}
