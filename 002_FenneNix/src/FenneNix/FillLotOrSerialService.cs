/*
 * Data service over tblItemLotNumbers for lot or serial rows tied to a fill bin. A bin group is
 * identified by item, transaction type, source document, three references and bin, which together
 * make up the shared filter string. GetFillBinRollup sums a group's quantities,
 * GetCountOfFillLotOrSerial counts its rows, and IsUniqueFillLotOrSerial checks that a lot number
 * appears only once within it, each by formatting that filter into raw SQL. List instead builds
 * hidden property filters and hands them to the base List. The first two close the connection in
 * finally; the uniqueness check opens a context only when none is set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FenneNix
{
    public class FillLotOrSerialService : DataServiceAttributes<FillLotOrSerial>
    {
        /// <summary>
        /// The seven placeholders are, in order: item, transaction type as an int, source document,
        /// Ref1, Ref2, Ref3 and bin. Values are formatted straight into the SQL text.
        /// </summary>
        private const string _filterString = @" WHERE ILNoItemID={0} AND ILNoTxnTypeID={1} AND ILNoSourceID={2} AND ILNoRefNo1={3} AND ILNoRefNo2={4} AND ILNoRefNo3={5} AND ILNoBinID={6} ";

        public FillLotOrSerialService(SessionInfo session)
            : base(session, "tblItemLotNumbers", "ILNoID", RecordTypeEnum.FillLotOrSerial, true)
        { }

        /// <summary>
        /// Obtains the aggregated quantity for a bin group.
        /// </summary>
        internal decimal GetFillBinRollup(int itemId, RecordTypeEnum tranType, int docNo, int ref1, int ref2, int ref3, int binId)
        {
            decimal quantity = 0.0m;
            try
            {
                StringBuilder buildSQL = new StringBuilder();
                // Grouping on all seven filter columns leaves at most one row, the group's total.
                // A null scalar leaves the sum at 0.
                buildSQL.AppendLine(@"SELECT SUM(ILNoQuantity) AS SumQty FROM tblItemLotNumbers ");
                buildSQL.AppendLine(String.Format(_filterString, itemId, (int)tranType, docNo, ref1, ref2, ref3, binId));
                buildSQL.AppendLine(@" GROUP BY ILNoItemID, ILNoTxnTypeID, ILNoSourceID, ILNoRefNo1, ILNoRefNo2, ILNoRefNo3, ILNoBinID");
                object result = DB.ExecScalar(buildSQL.ToString());
                if (result != null)
                    quantity = Convert.ToDecimal(result);
            }
            catch
            {
                throw;
            }
            finally
            {
                // The connection is handed to DBFunc for closing even when the query throws.
                DBFunc.HandleCloseConnection(DB);
            }
            return quantity;
        }

        public int GetCountOfFillLotOrSerial(int itemId, RecordTypeEnum tranType, int docNo, int ref1, int ref2, int ref3, int binId)
        {
            // Counts every row in the bin group, whatever its lot number. With no GROUP BY,
            // COUNT(*) still returns 0 for an empty group.
            int count = 0;
            try
            {
                StringBuilder buildSQL = new StringBuilder();
                buildSQL.AppendLine(@"SELECT  count(*) FROM tblItemLotNumbers");
                buildSQL.AppendLine(String.Format(_filterString, itemId, (int)tranType, docNo, ref1, ref2, ref3, binId));
                count = Convert.ToInt32(DB.ExecScalar(buildSQL.ToString()));
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return count;
        }

        /// <summary>
        /// Populates the LotOrSerial instance.
        /// </summary>
        internal FillLotOrSerial PopulateStructure(IDoc document, FillLineItem filelineitem, FillLotOrSerial filllotorserial)
        {
            // Returns the same instance it was given, after FillBinService.PopulateStructure has
            // worked on it with the document and line.
            FillBinService srv = new FillBinService(AppSession);
            srv.PopulateStructure(document, filelineitem, filllotorserial);
            return filllotorserial;
        }

        /// <summary>
        /// Prepare the lots for json serialization so it can be displayed in the UI accordingly.
        /// </summary>
        public void PrepareListForDisplay(List<FillLotOrSerial> lots)
        {
            // A row is on the from side when it is a transfer flagged IsFrom, or a work order or
            // disassembly row with a nonzero Ref1. FixFillBinQuantity uses this to rewrite
            // Quantity.
            lots.ForEach(i => {
                bool isTransferFrom = ((i.TranType == RecordTypeEnum.Transfer && i.IsFrom)
                                         || (i.TranType == RecordTypeEnum.WorkOrder || i.TranType == RecordTypeEnum.Disassembly) && i.Ref1 != 0);
                i.Quantity = ConversionsHelper.FixFillBinQuantity(i, i.TranType, isTransferFrom);
            });
        }

        /// <summary>
        /// Returns the fill lot or serial(s) that match the Fill Bin.
        /// </summary>
        public List<FillLotOrSerial> List(RecordTypeEnum tranType, int docNo, int? itemId = null, int? ref1 = null, int? ref2 = null, int? ref3 = null, int? binId = null, string lotNo = null)
        {
            // TranType and DocNo are always filtered. Each optional argument adds a hidden filter
            // only when supplied, so a null widens the match. Example: List(tranType, 42, binId:
            // 7) matches every item and reference of document 42 in bin 7.
            List<FilterField> filterList = new List<FilterField>();
            filterList.Add(new FilterField() { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)tranType).ToString() });
            filterList.Add(new FilterField() { IsHidden = true, PropertyName = "DocNo", FilterValueArray = docNo.ToString() });
            if (itemId != null)
            {
                filterList.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = itemId.ToString() });
            }
            if (ref1 != null)
            {
                filterList.Add(new FilterField() { IsHidden = true, PropertyName = "Ref1", FilterValueArray = ref1.ToString() });
            }
            if (ref2 != null)
            {
                filterList.Add(new FilterField() { IsHidden = true, PropertyName = "Ref2", FilterValueArray = ref2.ToString() });
            }
            if (ref3 != null)
            {
                filterList.Add(new FilterField() { IsHidden = true, PropertyName = "Ref3", FilterValueArray = ref3.ToString() });
            }
            if (binId != null)
            {
                filterList.Add(new FilterField() { IsHidden = true, PropertyName = "BinRef.Id", FilterValueArray = binId.ToString() });
            }
            // An empty lot number is treated like null and adds no filter.
            if (!string.IsNullOrEmpty(lotNo))
            {
                filterList.Add(new FilterField() { IsHidden = true, PropertyName = "LotOrSerialNo", FilterValueArray = lotNo });
            }

            return List(filterList, null, string.Empty);
        }
        
        /// <summary>
        ///  Checks if the FillLotOrSerial has unique key
        /// </summary>
        /// <param name="itemId"> FilLLineItem ItemId </param>
        /// <param name="tranType">type of the transaction which the filllineitem is built against</param>
        /// <param name="docNo">Id of the document which the filllineitem is built against</param>
        /// <param name="ref1">Refference One</param>
        /// <param name="ref2">Refference Two</param>
        /// <param name="ref3">Refference Three</param>
        /// <param name="binId">Bin Id</param>
        /// <param name="lotNo">LotOrSerial Number</param>
        /// <param name="id">LotOrSerial Id</param>
        /// <returns>True if no other lotorserial has same item id, record type, doc no, ref1,ref2,ref3, bin and lot or serial number</returns>
        internal bool IsUniqueFillLotOrSerial(int itemId, RecordTypeEnum tranType, int docNo, 
                                              int ref1, int ref2, int ref3, int binId, string lotNo, int id)
        {
            // Counts rows in the same bin group with the same lot number, leaving out the record
            // itself when id is nonzero. Editing a saved row therefore does not collide with its
            // own stored value. The method returns true only when no other row matches.
            int count = 0;
            System.Text.StringBuilder _sql = new StringBuilder();
            _sql.AppendLine("SELECT COUNT(*) FROM " + TableName);
            _sql.AppendLine(String.Format(_filterString, itemId, (int)tranType, docNo, ref1, ref2, ref3, binId));
            // A null lot number is compared as an empty string. Single quotes are doubled so the
            // literal stays intact: AB'1 becomes 'AB''1'.
            _sql.AppendLine(" AND ILNoNumber = '" + (lotNo ?? string.Empty).Replace("'", "''") + "'");
            // An id of 0 adds no exclusion, so every matching row counts, as fits a record that is
            // not yet saved.
            if (id != 0)
            {
                _sql.AppendLine(" AND ILNoID <> " + id);
            }
            // A context is opened from the session only when none is set, and this method does not
            // close it.
            if (this.DB == null)
                this.DB = AppSession.GetDBContext();
            object resultAsObject = DB.ExecScalar(_sql.ToString());

            if (resultAsObject != null)
            {
                count = Convert.ToInt32(resultAsObject);
            }

            // A null scalar is treated as a count of 0, which reports the lot number as unique.
            return (count == 0);
        }
    }
}
