using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    /// <summary>
    /// The inventory ledger (table tblItemLotValuation): one row for every fill bin or lot/serial fill
    /// (RecordType 1120 tblItemLot / 1130 tblItemLotNumbers, TableId = its id) a document posts. A row with a
    /// positive quantity is a source (stock added at a cost), a negative one a use. Uses are costed first in,
    /// first out: each use takes the oldest sources of the item (the same lot or serial when it has one) that
    /// still have a balance, and every portion taken is a row of tblItemLotValutionSourceUse (SourceId, UseId,
    /// negative quantity and amount). Value adjustments are links with quantity 0 to the source they change.
    /// Whenever a row of an item changes, the item's stack is worked out again from the oldest movement on.
    /// </summary>
    public class InventoryLedgerService : DataServiceAttributes<InventoryLedger>
    {
        private const string SourceUseTable = "tblItemLotValutionSourceUse";

        public InventoryLedgerService(SessionInfo session)
            : base(session, "tblItemLotValuation", "Id", RecordTypeEnum.InventoryLedger, true)
        {
        }

        /// <summary>Set while a document is re-recorded as a whole (its rows are replaced, not merged).</summary>
        public bool IsRerecord { get; set; }

        #region posting

        /// <summary>Posts one fill bin or lot/serial fill of a document line: inserts or updates its ledger row
        /// at the document's date and the line's cost, then costs the item's stack again.</summary>
        public void Record(IDoc doc, FillLineItem line, FillBinBase fill)
        {
            var db = OwnDb();
            try
            {
                RecordTypeEnum rType = FillRecordType(fill);
                var movement = LoadFillMovement(db, rType, fill.Id);
                if (movement == null)
                {
                    DeleteRow(db, rType, fill.Id);
                }
                else
                {
                    var ledger = LoadRows(db, string.Format(" V.RecordType = {0} AND V.TableId = {1}", (int)rType, fill.Id)).FirstOrDefault()
                                 ?? new InventoryLedger { RecordType = rType, TableId = fill.Id };
                    ledger.Quantity = movement.Quantity;
                    ledger.IsSource = movement.Quantity > 0;
                    ledger.MovementStartDate = doc.Date;
                    if (ledger.IsSource)
                    {
                        ledger.ValueAmount = Math.Round(movement.Quantity * GetUnitCost(db, doc, line), 5);
                        ledger.IsCosted = true;
                    }
                    SaveRow(db, ledger);
                }
                Restack(db, movement == null ? line.ItemRef.Id : movement.ItemRef.Id);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Takes one fill of a document line out of the ledger and costs the item's stack again.</summary>
        public void Delete(IDoc doc, FillLineItem line, FillBinBase fill)
        {
            var db = OwnDb();
            try
            {
                DeleteRow(db, FillRecordType(fill), fill.Id);
                Restack(db, line.ItemRef.Id);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Posts every fill of every line of a loaded document (with its fill bins) again.</summary>
        public void RecordAll(IDoc doc)
        {
            foreach (var line in GetLines(doc))
            {
                if (line.Bins == null) continue;
                foreach (var bin in line.Bins)
                {
                    if (line.TrackLotOrSerial && bin.LotOrSerials != null)
                    {
                        foreach (var lot in bin.LotOrSerials)
                            Record(doc, line, lot);
                    }
                    else
                    {
                        Record(doc, line, bin);
                    }
                }
            }
        }

        /// <summary>Brings the ledger rows of a document (or of one of its lines or steps) in line with its fills
        /// as they are now: rows of fills that are gone (any document's) are removed, the others posted again.</summary>
        public void UpdateStatus(IDoc doc, object lineOrStep = null, bool recost = true)
        {
            var db = OwnDb();
            try
            {
                var items = new HashSet<int>();
                string where = string.Format(" COALESCE(L.ItemLotTxnTypeID, N.ILNoTxnTypeID) = {0} AND COALESCE(L.ItemLotSourceID, N.ILNoSourceID) = {1}", (int)doc.TranType, doc.DocNo);
                int? lineRef = LineReference(lineOrStep);
                if (lineRef.HasValue)
                    where += string.Format(" AND (COALESCE(L.ItemLotRefNo1, N.ILNoRefNo1) = {0} OR COALESCE(L.ItemLotRefNo3, N.ILNoRefNo3) = {0})", lineRef.Value);
                // a row whose fill is gone no longer names its document: every such row is taken, as sp_RecalcValuationWithParam_ELVODEX takes them
                where = " (" + where + ") OR (V.RecordType IN (1120, 1130) AND L.ItemLotID IS NULL AND N.ILNoID IS NULL)";
                foreach (var row in LoadRows(db, where))
                {
                    var movement = LoadFillMovement(db, row.RecordType, row.TableId);
                    items.Add(row.ItemRef.Id);
                    if (movement == null)
                    {
                        DeleteRow(db, row.RecordType, row.TableId);
                        continue;
                    }
                    row.MovementStartDate = doc.Date;
                    if (row.Quantity != movement.Quantity)
                    {
                        decimal unit = row.Quantity == 0 ? 0 : row.ValueAmount / row.Quantity;
                        row.Quantity = movement.Quantity;
                        row.IsSource = movement.Quantity > 0;
                        if (row.IsSource) row.ValueAmount = Math.Round(movement.Quantity * unit, 5);
                    }
                    SaveRow(db, row);
                }
                if (recost)
                    foreach (var item in items) Restack(db, item);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Moves the start of a document's movements to its (changed) date and costs the items again.</summary>
        public void UpdateMovementStartDateOnly(IDoc doc)
        {
            var db = OwnDb();
            try
            {
                var rows = LoadRowsOfDoc(db, doc);
                foreach (var row in rows)
                {
                    row.MovementStartDate = doc.Date;
                    SaveRow(db, row);
                }
                foreach (var item in rows.Select(r => r.ItemRef.Id).Distinct())
                    Restack(db, item);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Ends a posting document's movements at its closing date (open again: no end).</summary>
        public void UpdateMovementEndDateOnly(IDoc doc)
        {
            DateTime? end = doc is IPostingDoc ? ((IPostingDoc)doc).ClosedDate : null;
            var db = OwnDb();
            try
            {
                foreach (var row in LoadRowsOfDoc(db, doc))
                {
                    row.MovementEndDate = end;
                    SaveRow(db, row);
                }
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Moves the finished goods a work order put in WIP to the bin of the step's new location.</summary>
        public void MoveFGAfterStepChangeLocation(IDoc doc, int binId)
        {
            var db = OwnDb();
            try
            {
                db.ExecNonQuery(string.Format("UPDATE tblItemLot SET ItemLotBinID = {0} WHERE ItemLotTxnTypeID = {1} AND ItemLotSourceID = {2} AND ItemLotQty > 0", binId, (int)doc.TranType, doc.DocNo));
                db.ExecNonQuery(string.Format("UPDATE tblItemLotNumbers SET ILNoBinID = {0} WHERE ILNoTxnTypeID = {1} AND ILNoSourceID = {2} AND ILNoQuantity > 0", binId, (int)doc.TranType, doc.DocNo));
            }
            finally
            {
                CloseOwnDb(db);
            }
            UpdateStatus(doc);
        }

        /// <summary>Puts the cost of a non-inventory component (no bins) into the WIP of a work or repair order:
        /// a use row of the line's record type at quantity times the component's cost.</summary>
        public void AddNonInventoryToWip(IDoc doc, FillLineItem component, int? stepOrLine)
        {
            var db = OwnDb();
            try
            {
                RecordTypeEnum rType = LineRecordType(component);
                var row = LoadRows(db, string.Format(" V.RecordType = {0} AND V.TableId = {1}", (int)rType, component.Id)).FirstOrDefault()
                          ?? new InventoryLedger { RecordType = rType, TableId = component.Id };
                decimal qty = ConversionsHelper.GetSaveQty(component.UomConversionRate == 0 ? 1 : component.UomConversionRate, component.Quantity);
                row.Quantity = -Math.Abs(qty);
                row.IsSource = false;
                row.IsCosted = true;
                row.MovementStartDate = doc.Date;
                row.InProductionDate = doc.Date;
                row.ValueAmount = Math.Round(row.Quantity * GetUnitCost(db, doc, component), 5);
                SaveRow(db, row);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Takes a non-inventory component's cost out of WIP again.</summary>
        public void RemoveNonInventoryFromWip(IDoc doc, FillLineItem component, int? stepOrLine)
        {
            var db = OwnDb();
            try
            {
                DeleteRow(db, LineRecordType(component), component.Id);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>A repair order line opened again: its rows are posted again from its fills.</summary>
        public void ReopenRepairOrderItem(IDoc doc, LineItem line)
        {
            UpdateStatus(doc, line, true);
        }

        /// <summary>A source's quantity or value changed outside a posting (WIP, value adjustment): recost its item.</summary>
        public void ReactToSourceInsertOrUpdate(InventoryLedger source, FillBinBase fill, bool isDelete)
        {
            var db = OwnDb();
            try
            {
                if (isDelete)
                    DeleteRow(db, source.RecordType, source.TableId);
                int itemId = source.ItemRef != null && source.ItemRef.Id != 0 ? source.ItemRef.Id : fill.ItemRef.Id;
                Restack(db, itemId);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>A value adjustment changed the value of one fill: recost the item of that fill.</summary>
        public void ReactToValueAdjustmentFillBinTarget(ValueAdjustmentFillBinTarget target)
        {
            var db = OwnDb();
            try
            {
                var row = LoadRows(db, string.Format(" V.RecordType = {0} AND V.TableId = {1}", (int)target.RecordType, target.TableId)).FirstOrDefault();
                int itemId = row != null ? row.ItemRef.Id : (target.ItemRef == null ? 0 : target.ItemRef.Id);
                if (itemId != 0)
                    Restack(db, itemId);
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Stores a ledger row (value adjustment or WIP row written by its caller).</summary>
        public override InventoryLedger Save(InventoryLedger data)
        {
            var db = OwnDb();
            try
            {
                SaveRow(db, data);
                return data;
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>Writes a row's value amount.</summary>
        public void UpdateValueAmounts(InventoryLedger ledger)
        {
            var db = OwnDb();
            try
            {
                db.ExecNonQuery(string.Format(CultureInfo.InvariantCulture, "UPDATE tblItemLotValuation SET ValueAmount = {0} WHERE Id = {1}", ledger.ValueAmount, ledger.Id));
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        #endregion

        #region stacks

        /// <summary>
        /// Ledger rows of an item (or of all items when itemId is null), narrowed by lot/serial, bin, document and
        /// its references; with loadUses each source carries the portions taken from it, with
        /// loadValueAdjustments the value adjustments made to it. Oldest first.
        /// </summary>
        public List<InventoryLedger> GetStack(int? itemId, string lotOrSerialNo, int? binId, int? docNo = null, RecordTypeEnum? tranType = null,
            int? ref1 = null, int? ref2 = null, int? ref3 = null, bool loadUses = false, bool loadValueAdjustments = false)
        {
            var db = OwnDb();
            try
            {
                var where = new List<string> { " ISNULL(V.IsValueAdj, 0) = 0" };
                if (itemId.HasValue) where.Add(" COALESCE(L.ItemLotItemID, N.ILNoItemID) = " + itemId.Value);
                if (!string.IsNullOrEmpty(lotOrSerialNo)) where.Add(" N.ILNoNumber = " + DBFunc.FixString(lotOrSerialNo, false));
                if (binId.HasValue) where.Add(" COALESCE(L.ItemLotBinID, N.ILNoBinID) = " + binId.Value);
                if (docNo.HasValue) where.Add(" COALESCE(L.ItemLotSourceID, N.ILNoSourceID) = " + docNo.Value);
                if (tranType.HasValue) where.Add(" COALESCE(L.ItemLotTxnTypeID, N.ILNoTxnTypeID) = " + (int)tranType.Value);
                if (ref1.HasValue) where.Add(" COALESCE(L.ItemLotRefNo1, N.ILNoRefNo1) = " + ref1.Value);
                if (ref2.HasValue) where.Add(" COALESCE(L.ItemLotRefNo2, N.ILNoRefNo2) = " + ref2.Value);
                if (ref3.HasValue) where.Add(" COALESCE(L.ItemLotRefNo3, N.ILNoRefNo3) = " + ref3.Value);
                var rows = LoadRows(db, string.Join(" AND", where));
                if (loadUses || loadValueAdjustments)
                    AttachLinks(db, rows, loadUses, loadValueAdjustments);
                return rows;
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>The movements of an item that were in stock on a date (started, not ended) in a bin or location.</summary>
        public List<InventoryLedger> GetStackMovementDetail(int itemId, string lotOrSerialNo, int? binId, DateTime onDate, DateTime? toDate, int? locId)
        {
            var db = OwnDb();
            try
            {
                var where = new List<string>
                {
                    " COALESCE(L.ItemLotItemID, N.ILNoItemID) = " + itemId,
                    " ISNULL(V.IsValueAdj, 0) = 0",
                    " V.MovementStartDate <= " + DBFunc.FixDate(onDate),
                    " (V.MovementEndDate IS NULL OR V.MovementEndDate > " + DBFunc.FixDate(toDate ?? onDate) + ")"
                };
                if (!string.IsNullOrEmpty(lotOrSerialNo)) where.Add(" N.ILNoNumber = " + DBFunc.FixString(lotOrSerialNo, false));
                if (binId.HasValue && binId.Value != 0) where.Add(" COALESCE(L.ItemLotBinID, N.ILNoBinID) = " + binId.Value);
                if (locId.HasValue && locId.Value != 0) where.Add(" B.LocID = " + locId.Value);
                return LoadRows(db, string.Join(" AND", where));
            }
            finally
            {
                CloseOwnDb(db);
            }
        }

        /// <summary>
        /// Costs the item's stack again: every use, oldest first, takes the oldest sources with a balance (same
        /// lot/serial when it has one), at each source's unit cost then (the value left over the quantity left).
        /// A value adjustment changes the value left of its source when it is made (its own row's date, then its
        /// id): the uses before it take none of its amount. A use finding no stock is costed at the last unit cost
        /// taken and left uncosted. A source that a use of the same document and line feeds (a transfer or move)
        /// is costed right after that use and takes its unit cost.
        /// </summary>
        internal void Restack(DBConn db, int itemId)
        {
            if (itemId == 0) return;
            var rows = LoadRows(db, string.Format(" COALESCE(L.ItemLotItemID, N.ILNoItemID) = {0} AND ISNULL(V.IsValueAdj, 0) = 0", itemId));
            if (rows.Count == 0) return;

            var ids = string.Join(",", rows.Select(r => r.Id));
            var adjustments = new List<ValueChange>();
            using (SqlDataReader rdr = db.ExecReader(string.Format("SELECT A.UseId, A.SourceId, A.Amount, V.MovementStartDate FROM {0} A LEFT JOIN tblItemLotValuation V ON V.Id = A.SourceId WHERE A.Quantity = 0 AND A.UseId IN ({1})", SourceUseTable, ids)))
            {
                while (rdr.Read())
                    adjustments.Add(new ValueChange
                    {
                        SourceId = DBFunc.DBInt32Value(rdr, "UseId", 0),
                        AdjustmentId = DBFunc.DBInt32Value(rdr, "SourceId", 0),
                        Amount = DBFunc.DBDecimalValue(rdr, "Amount"),
                        Date = DBFunc.DBDateValue(rdr, "MovementStartDate", DateTime.MinValue)
                    });
            }
            db.ExecNonQuery(string.Format("DELETE FROM {0} WHERE Quantity <> 0 AND (UseId IN ({1}) OR SourceId IN ({1}))", SourceUseTable, ids));

            var balance = new Dictionary<int, decimal>();
            var worth = new Dictionary<int, decimal>();
            decimal lastUnitCost = 0;
            // a source that a use of its document and line feeds comes among the uses of its date, right after that use
            // (a transfer's to side carries its from side's Ref1 negated)
            Func<InventoryLedger, InventoryLedger, bool> feeds = (u, s) => u.Quantity < 0 && u.TranType == s.TranType && u.DocNo == s.DocNo
                                                                          && u.Ref1 == (s.TranType == RecordTypeEnum.Transfer ? -s.Ref1 : s.Ref1) && u.Ref2 == s.Ref2 && u.Ref3 == s.Ref3;
            Func<InventoryLedger, InventoryLedger> fedBy = s => s.Quantity > 0 ? rows.FirstOrDefault(u => feeds(u, s)) : null;
            var ordered = rows.OrderBy(r => r.MovementStartDate).ThenBy(r => r.Quantity > 0 && fedBy(r) == null ? 0 : 1).ThenBy(r => (fedBy(r) ?? r).Id).ThenBy(r => r.Quantity > 0 ? 1 : 0).ToList();
            foreach (var row in ordered)
            {
                if (row.Quantity > 0)
                {
                    var feeder = ordered.FirstOrDefault(u => feeds(u, row) && u.IsCosted);
                    if (feeder != null && feeder.Quantity != 0)
                    {
                        row.ValueAmount = Math.Round(row.Quantity * (feeder.ValueAmount / feeder.Quantity), 5);
                        SaveRow(db, row);
                    }
                    balance[row.Id] = row.Quantity;
                    worth[row.Id] = row.ValueAmount;
                    continue;
                }

                // the value adjustments made before this use add their amounts to what is left of their sources
                foreach (var change in adjustments.Where(a => balance.ContainsKey(a.SourceId) && (a.Date < row.MovementStartDate
                                                              || (a.Date == row.MovementStartDate && a.AdjustmentId < row.Id))).ToList())
                {
                    worth[change.SourceId] += change.Amount;
                    adjustments.Remove(change);
                }
                decimal need = -row.Quantity;
                decimal value = 0;
                var sources = ordered.Where(s => s.Quantity > 0 && balance.ContainsKey(s.Id) && balance[s.Id] > 0
                                                 && (string.IsNullOrEmpty(row.LotOrSerialNo) || s.LotOrSerialNo == row.LotOrSerialNo))
                                     .OrderBy(s => s.AgingDate ?? s.MovementStartDate).ThenBy(s => s.Id).ToList();
                foreach (var source in sources)
                {
                    if (need <= 0) break;
                    decimal take = Math.Min(need, balance[source.Id]);
                    decimal unitCost = worth[source.Id] / balance[source.Id];
                    decimal amount = Math.Round(take * unitCost, 5);
                    db.ExecNonQuery(string.Format(CultureInfo.InvariantCulture,
                        "INSERT INTO {0} (SourceId, UseId, Quantity, Amount) VALUES ({1}, {2}, {3}, {4})", SourceUseTable, source.Id, row.Id, -take, -amount));
                    balance[source.Id] -= take;
                    worth[source.Id] -= amount;
                    need -= take;
                    value += amount;
                    lastUnitCost = unitCost;
                }
                row.IsCosted = need == 0;
                if (need > 0)
                    value += Math.Round(need * lastUnitCost, 5);
                row.ValueAmount = -value;
                SaveRow(db, row);
            }
        }

        #endregion

        #region helpers

        private DBConn OwnDb()
        {
            if (DB == null)
                DB = AppSession.GetDBContext();
            return DB;
        }

        private void CloseOwnDb(DBConn db)
        {
            DBFunc.HandleCloseConnection(db);
        }

        private static RecordTypeEnum FillRecordType(FillBinBase fill)
        {
            return fill is FillLotOrSerial ? RecordTypeEnum.FillLotOrSerial : RecordTypeEnum.FillBin;
        }

        private static RecordTypeEnum LineRecordType(LineItem line)
        {
            RecordTypeEnum rType;
            return Enum.TryParse(line.GetType().Name, out rType) ? rType : RecordTypeEnum.LineItem;
        }

        private static int? LineReference(object lineOrStep)
        {
            if (lineOrStep == null) return null;
            if (lineOrStep is LineItem) return ((LineItem)lineOrStep).LineNo;
            if (lineOrStep is IAORecord) return ((IAORecord)lineOrStep).Id;
            return null;
        }

        /// <summary>The lines of a loaded document that post fills (LineItems, or Components of the steps).</summary>
        private static IEnumerable<FillLineItem> GetLines(IDoc doc)
        {
            var prop = doc.GetType().GetProperty("LineItems", BindingFlags.Public | BindingFlags.Instance);
            var lines = prop == null ? null : prop.GetValue(doc, null) as System.Collections.IEnumerable;
            if (lines == null) yield break;
            foreach (var line in lines)
            {
                if (line is FillLineItem)
                    yield return (FillLineItem)line;
            }
        }

        /// <summary>
        /// Unit cost of what a line adds, in home currency per stored (base) unit: a customer return takes the
        /// cost its linked ship doc line was shipped at; otherwise the line's Cost (else its standard cost).
        /// </summary>
        private decimal GetUnitCost(DBConn db, IDoc doc, FillLineItem line)
        {
            var ofl = line as OrderFillLineItem;
            if (doc.TranType == RecordTypeEnum.CustomerReturn && ofl != null && ofl.LinkedInfo != null && ofl.LinkedInfo.DocNo != 0)
            {
                var shipped = LoadRows(db, string.Format(" COALESCE(L.ItemLotItemID, N.ILNoItemID) = {0} AND COALESCE(L.ItemLotSourceID, N.ILNoSourceID) = {1} AND COALESCE(L.ItemLotTxnTypeID, N.ILNoTxnTypeID) = {2} AND V.Quantity < 0",
                    line.ItemRef.Id, ofl.LinkedInfo.DocNo, (int)ofl.LinkedInfo.TranType));
                decimal q = shipped.Sum(s => s.Quantity);
                if (q != 0)
                    return shipped.Sum(s => s.ValueAmount) / q;
            }

            decimal cost;
            var costProp = line.GetType().GetProperty("Cost", BindingFlags.Public | BindingFlags.Instance);
            if (costProp != null && costProp.PropertyType == typeof(decimal))
                cost = (decimal)costProp.GetValue(line, null);
            else
                cost = line.StdCost;

            var fxProp = doc.GetType().GetProperty("ExchangeRate", BindingFlags.Public | BindingFlags.Instance);
            if (fxProp != null && fxProp.PropertyType == typeof(decimal))
                cost = ConversionsHelper.GetSaveFX(cost, (decimal)fxProp.GetValue(doc, null));

            decimal rate = line.UomConversionRate == 0 ? 1 : line.UomConversionRate;
            return cost / rate;
        }

        /// <summary>A value adjustment's change to a source: its amount, and its own ledger row's id and date.</summary>
        private class ValueChange
        {
            public int SourceId;
            public int AdjustmentId;
            public decimal Amount;
            public DateTime Date;
        }

        private class FillMovement
        {
            public decimal Quantity;
            public EntityRef ItemRef;
        }

        /// <summary>The stored (signed, base unit) quantity of a fill; null when the fill is gone.</summary>
        private static FillMovement LoadFillMovement(DBConn db, RecordTypeEnum rType, int id)
        {
            string sql = rType == RecordTypeEnum.FillLotOrSerial
                ? "SELECT ILNoQuantity AS Qty, ILNoItemID AS ItemId FROM tblItemLotNumbers WHERE ILNoID = " + id
                : "SELECT ItemLotQty AS Qty, ItemLotItemID AS ItemId FROM tblItemLot WHERE ItemLotID = " + id;
            using (SqlDataReader rdr = db.ExecReader(sql))
            {
                if (!rdr.Read()) return null;
                return new FillMovement
                {
                    Quantity = DBFunc.DBDecimalValue(rdr, "Qty"),
                    ItemRef = new EntityRef { Id = DBFunc.DBInt32Value(rdr, "ItemId", 0) }
                };
            }
        }

        private List<InventoryLedger> LoadRowsOfDoc(DBConn db, IDoc doc)
        {
            return LoadRows(db, string.Format(" COALESCE(L.ItemLotTxnTypeID, N.ILNoTxnTypeID) = {0} AND COALESCE(L.ItemLotSourceID, N.ILNoSourceID) = {1}", (int)doc.TranType, doc.DocNo));
        }

        /// <summary>Ledger rows with what their fill says: document, item, references, bin, location, lot/serial.</summary>
        private static List<InventoryLedger> LoadRows(DBConn db, string where)
        {
            string sql =
                "SELECT V.Id, V.RecordType, V.TableId, V.Quantity, V.ValueAmount, V.MovementStartDate, V.MovementEndDate, V.PostingDate, V.AgingDate, V.InProductionDate, " +
                " V.IsSource, V.IsConsumed, V.IsCosted, V.IsValueAdj, V.IsBinOrLocMove, " +
                " COALESCE(L.ItemLotTxnTypeID, N.ILNoTxnTypeID) AS TranType, COALESCE(L.ItemLotSourceID, N.ILNoSourceID) AS DocNo, " +
                " COALESCE(L.ItemLotItemID, N.ILNoItemID) AS ItemId, COALESCE(L.ItemLotRefNo1, N.ILNoRefNo1) AS Ref1, " +
                " COALESCE(L.ItemLotRefNo2, N.ILNoRefNo2) AS Ref2, COALESCE(L.ItemLotRefNo3, N.ILNoRefNo3) AS Ref3, " +
                " COALESCE(L.ItemLotBinID, N.ILNoBinID) AS BinId, B.LocID, N.ILNoNumber AS LotOrSerialNo " +
                " FROM tblItemLotValuation V " +
                " LEFT JOIN tblItemLot L ON V.RecordType = 1120 AND L.ItemLotID = V.TableId " +
                " LEFT JOIN tblItemLotNumbers N ON V.RecordType = 1130 AND N.ILNoID = V.TableId " +
                " LEFT JOIN tblBin B ON B.BinID = COALESCE(L.ItemLotBinID, N.ILNoBinID) " +
                " WHERE " + where + " ORDER BY V.MovementStartDate, V.Id";
            var rows = new List<InventoryLedger>();
            using (SqlDataReader rdr = db.ExecReader(sql))
            {
                while (rdr.Read())
                {
                    var row = new InventoryLedger
                    {
                        Id = DBFunc.DBInt32Value(rdr, "Id", 0),
                        RecordType = (RecordTypeEnum)DBFunc.DBInt32Value(rdr, "RecordType", 0),
                        TableId = DBFunc.DBInt32Value(rdr, "TableId", 0),
                        MovementStartDate = DBFunc.DBDateValue(rdr, "MovementStartDate", DateTime.MinValue),
                        MovementEndDate = NullableDate(rdr, "MovementEndDate"),
                        PostingDate = NullableDate(rdr, "PostingDate"),
                        AgingDate = NullableDate(rdr, "AgingDate"),
                        InProductionDate = NullableDate(rdr, "InProductionDate"),
                        IsSource = DBFunc.DBBoolValue(rdr, "IsSource", false),
                        IsConsumed = DBFunc.DBBoolValue(rdr, "IsConsumed", false),
                        IsCosted = DBFunc.DBBoolValue(rdr, "IsCosted", false),
                        IsValueAdj = DBFunc.DBBoolValue(rdr, "IsValueAdj", false),
                        IsBinOrLocMove = DBFunc.DBBoolValue(rdr, "IsBinOrLocMove", false),
                        TranType = (RecordTypeEnum)DBFunc.DBInt32Value(rdr, "TranType", 0),
                        DocNo = DBFunc.DBInt32Value(rdr, "DocNo", 0),
                        ItemRef = new EntityRef { Id = DBFunc.DBInt32Value(rdr, "ItemId", 0) },
                        Ref1 = DBFunc.DBInt32Value(rdr, "Ref1", 0),
                        Ref2 = DBFunc.DBInt32Value(rdr, "Ref2", 0),
                        Ref3 = DBFunc.DBInt32Value(rdr, "Ref3", 0),
                        BinRef = new EntityRef { Id = DBFunc.DBInt32Value(rdr, "BinId", 0) },
                        LocationRef = new EntityRef { Id = DBFunc.DBInt32Value(rdr, "LocID", 0) },
                        LotOrSerialNo = DBFunc.DBStringValue(rdr, "LotOrSerialNo", "")
                    };
                    row.Quantity = DBFunc.DBDecimalValue(rdr, "Quantity");
                    row.ValueAmount = DBFunc.DBDecimalValue(rdr, "ValueAmount");
                    row.IsLoaded = true;
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static DateTime? NullableDate(SqlDataReader rdr, string column)
        {
            int i = rdr.GetOrdinal(column);
            return rdr.IsDBNull(i) ? (DateTime?)null : rdr.GetDateTime(i);
        }

        /// <summary>Fills Uses (the portions taken from a source) and ValueAdjustments (links of quantity 0).</summary>
        private static void AttachLinks(DBConn db, List<InventoryLedger> rows, bool uses, bool adjustments)
        {
            var sources = rows.Where(r => r.Quantity > 0).ToDictionary(r => r.Id);
            if (sources.Count == 0) return;
            string ids = string.Join(",", sources.Keys);
            using (SqlDataReader rdr = db.ExecReader(string.Format(
                "SELECT Id, SourceId, UseId, Quantity, Amount FROM {0} WHERE SourceId IN ({1}) OR (Quantity = 0 AND UseId IN ({1}))", SourceUseTable, ids)))
            {
                while (rdr.Read())
                {
                    decimal qty = DBFunc.DBDecimalValue(rdr, "Quantity");
                    int sourceId = DBFunc.DBInt32Value(rdr, "SourceId", 0);
                    int useId = DBFunc.DBInt32Value(rdr, "UseId", 0);
                    var link = new InventoryLedger { Id = useId, TableId = DBFunc.DBInt32Value(rdr, "Id", 0) };
                    link.Quantity = qty;
                    link.ValueAmount = DBFunc.DBDecimalValue(rdr, "Amount");
                    if (qty != 0 && uses && sources.ContainsKey(sourceId))
                        sources[sourceId].Uses.Add(link);
                    else if (qty == 0 && adjustments && sources.ContainsKey(useId))
                    {
                        link.Id = sourceId;
                        link.IsValueAdj = true;
                        sources[useId].ValueAdjustments.Add(link);
                    }
                }
            }
        }

        private static void SaveRow(DBConn db, InventoryLedger row)
        {
            string values = string.Format(CultureInfo.InvariantCulture,
                "RecordType = {0}, TableId = {1}, Quantity = {2}, ValueAmount = {3}, MovementStartDate = {4}, MovementEndDate = {5}, " +
                "PostingDate = {6}, AgingDate = {7}, InProductionDate = {8}, IsSource = {9}, IsConsumed = {10}, IsCosted = {11}, IsValueAdj = {12}, IsBinOrLocMove = {13}",
                (int)row.RecordType, row.TableId, row.Quantity, row.ValueAmount, DateOrNull(row.MovementStartDate), DateOrNull(row.MovementEndDate),
                DateOrNull(row.PostingDate), DateOrNull(row.AgingDate), DateOrNull(row.InProductionDate),
                DBFunc.FixBool(row.IsSource), DBFunc.FixBool(row.IsConsumed), DBFunc.FixBool(row.IsCosted), DBFunc.FixBool(row.IsValueAdj), DBFunc.FixBool(row.IsBinOrLocMove));
            if (row.Id != 0)
            {
                db.ExecNonQuery("UPDATE tblItemLotValuation SET " + values + " WHERE Id = " + row.Id);
                return;
            }
            string sql = string.Format(CultureInfo.InvariantCulture,
                "INSERT INTO tblItemLotValuation (RecordType, TableId, Quantity, ValueAmount, MovementStartDate, MovementEndDate, PostingDate, AgingDate, InProductionDate, IsSource, IsConsumed, IsCosted, IsValueAdj, IsBinOrLocMove) " +
                "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}); SELECT SCOPE_IDENTITY()",
                (int)row.RecordType, row.TableId, row.Quantity, row.ValueAmount, DateOrNull(row.MovementStartDate), DateOrNull(row.MovementEndDate),
                DateOrNull(row.PostingDate), DateOrNull(row.AgingDate), DateOrNull(row.InProductionDate),
                DBFunc.FixBool(row.IsSource), DBFunc.FixBool(row.IsConsumed), DBFunc.FixBool(row.IsCosted), DBFunc.FixBool(row.IsValueAdj), DBFunc.FixBool(row.IsBinOrLocMove));
            row.Id = Convert.ToInt32(db.ExecScalar(sql));
        }

        private static string DateOrNull(DateTime? d)
        {
            return d.HasValue && d.Value != DateTime.MinValue ? DBFunc.FixDate(d.Value) : "NULL";
        }

        private static void DeleteRow(DBConn db, RecordTypeEnum rType, int tableId)
        {
            db.ExecNonQuery(string.Format("DELETE FROM {0} WHERE UseId IN (SELECT Id FROM tblItemLotValuation WHERE RecordType = {1} AND TableId = {2}) OR SourceId IN (SELECT Id FROM tblItemLotValuation WHERE RecordType = {1} AND TableId = {2})",
                SourceUseTable, (int)rType, tableId));
            db.ExecNonQuery(string.Format("DELETE FROM tblItemLotValuation WHERE RecordType = {0} AND TableId = {1}", (int)rType, tableId));
        }

        #endregion
    }
}
