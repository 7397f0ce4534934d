/*
 * Assigns and checks document numbers and revision numbers for a set of record types. Each type is
 * mapped to a table, a number column, an optional type column, a revision column, and the two
 * company preferences that hold the next number and its step. GetDocNo decides whether a caller's
 * number is kept or replaced. GetNextDocNo and SetNextDocNo start from the stored preferences and
 * step forward until a count query finds no row with that number. IsNew and IsUniqueDocNo run that
 * same count query. GetVersionNo reads the revision column, and ChangeRevision writes it back one
 * higher.
 */
using System;
using System.Linq;

namespace FenneNix
{
    public class DocNoHelper
    {
        /// <summary>
        /// Session that supplies every database context used here; it is also passed to each
        /// CompanyPrefService.
        /// </summary>
        private SessionInfo _session;

        #region Constructors
        public DocNoHelper(SessionInfo session)
        {
            _session = session;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// For a new document, a zero number means none was given, and a number already held by a
        /// row is also replaced; an existing document keeps docNo unchanged, even zero. Example:
        /// isNew is true and 105 is taken, the stored next number is 100 with step 5, and 100 is
        /// also taken, so 110 is returned.
        /// </summary>
        public int GetDocNo(bool isNew, int docNo, RecordTypeEnum tranType)
        {
            int dNo = 0;
            if (isNew)
            {
                if (docNo == 0)
                    dNo = GetNextDocNo(tranType);
                else if (!IsUniqueDocNo(tranType, docNo))
                    dNo = GetNextDocNo(tranType);
                else
                    dNo = docNo;
            }
            else
                dNo = docNo;

            return dNo;
        }

        #region Private Emthods
        /// <summary>
        /// Reads the stored next number and step but never writes them back, so two calls without
        /// SetNextDocNo in between return the same number.
        /// </summary>
        private int GetNextDocNo(RecordTypeEnum tranType)
        {
            DocNoInfo docNoInfo = GetDocNoInfo(tranType);

            // Access customer doc no and current doc no
            CompanyPrefService cps = new CompanyPrefService(_session);

            int docIncrement = cps.GetPrefValue(docNoInfo.IncrementDocNoName, typeof(int), 1);

            int docNo = cps.GetPrefValue(docNoInfo.NextDocNoName, typeof(int), 1);

            // Keep prompting until a valid Doc is found
            while (!IsUniqueDocNo(tranType, docNo))
                docNo = docNo + docIncrement;

            return docNo;
        }

        /// <summary>
        /// Returns true only when the count is zero. Where the type has a type column, rows are
        /// also filtered by the integer value of tranType. That lets WorkOrder and Disassembly,
        /// which share tblWorkOrder, reuse the same number as long as the type value differs.
        /// </summary>
        public bool IsUniqueDocNo(RecordTypeEnum tranType, int docNo)
        {
            bool isVaild = false;
            DocNoInfo docNoInfo = GetDocNoInfo(tranType);

            // The number and table details are joined straight into the SQL text, so the query
            // only depends on the mapping from GetDocNoInfo.
            string sql = " SELECT Count(*) from " + docNoInfo.TableName + " WHERE " + docNoInfo.DocNoField + "=" + docNo;
            if (docNoInfo.TranTypeField.Length > 0)
                sql = sql + " AND " + docNoInfo.TranTypeField + "=" + ((int)tranType);

            DBConn db = _session.GetDBContext();
            // Disposing the connection after the single scalar query means each call opens its own
            // connection.
            using (db.Connection)
            {
                isVaild = Convert.ToInt32(db.ExecScalar(sql)) == 0;
            }

            return isVaild;
        }

        /// <summary>
        /// Stores the number that should follow docNo once docNo has been used: docNo plus the
        /// step, moved further by the step past any number already held. Example: docNo 200, step
        /// 10, 210 taken, so 220 is saved as the next number.
        /// </summary>
        public void SetNextDocNo(RecordTypeEnum tranType, int docNo)
        {
            DocNoInfo info = GetDocNoInfo(tranType);
            CompanyPref pref;

            // Access customer doc no and current doc no
            CompanyPrefService svc = new CompanyPrefService(_session);

            // Get preferences in one database hit
            var cpr = svc.GetPreferencesFromDB(new string[] { info.NextDocNoName, info.IncrementDocNoName });

            // A missing or empty step preference leaves the step at 1; a non-numeric value makes
            // int.Parse throw before anything is saved.
            var incPref = cpr.Where(p => p.PreferenceName == info.IncrementDocNoName).FirstOrDefault();
            int docIncrement = 1;

            if (incPref != null && string.IsNullOrEmpty(incPref.PreferenceValue) == false)
                docIncrement = int.Parse(incPref.PreferenceValue);

            int nextDocNumber = docNo + docIncrement;

            while (!IsUniqueDocNo(tranType, nextDocNumber))
                nextDocNumber = nextDocNumber + docIncrement;

            var docPref = cpr.Where(p => p.PreferenceName == info.NextDocNoName).FirstOrDefault();
            // When the next-number preference row does not exist yet, a new one is built with only
            // its name set, so Save receives either the loaded row or a fresh one.
            if (docPref != null)
                pref = docPref;
            else
                pref = new CompanyPref() { PreferenceName = info.NextDocNoName };
            pref.PreferenceValue = nextDocNumber.ToString();

            svc.Save(pref);
        }
        #endregion

        #region Get Doc No Info
        /// <summary>
        /// Returns true when no row has the document's number, filtered by its type when the type
        /// has a type column. A connection passed by the caller is used instead of a new one from
        /// the session. Either way it is handed to DBFunc.HandleCloseConnection in the finally
        /// block.
        /// </summary>
        public bool IsNew(IDoc doc, DBConn passdb = null)
        {
            DBConn db;
            if (passdb == null)
            {
                db = _session.GetDBContext();
            }
            else
            {
                db = passdb;
            }

            DocNoInfo docNoInfo = this.GetDocNoInfo(doc.TranType);
            try
            {
                if (String.IsNullOrEmpty(docNoInfo.TranTypeField))
                {
                    return (Convert.ToInt32(db.ExecScalar(String.Format("select count(*) from {0} where {1} = {2}", docNoInfo.TableName, docNoInfo.DocNoField, doc.DocNo))) == 0);
                }
                else
                {
                    return (Convert.ToInt32(db.ExecScalar(String.Format("select count(*) from {0} where {1} = {2} and {3} = {4}", docNoInfo.TableName, docNoInfo.DocNoField, doc.DocNo, docNoInfo.TranTypeField, (int)doc.TranType))) == 0);
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }

        /// <summary>
        /// RevisionField starts as "Revision" and is changed only for SalesOrder and Quote (SORev),
        /// RepairOrder (RORev) and Count (empty). ValueAdjustment, Transfer and Count have an empty
        /// TranTypeField, so their queries filter on number alone. Any type not listed throws.
        /// </summary>
        private DocNoInfo GetDocNoInfo(RecordTypeEnum tranType)
        {
            DocNoInfo returnValue = new DocNoInfo();
            returnValue.RevisionField = "Revision";

            switch (tranType)
            {
                case RecordTypeEnum.WorkOrder:
                    returnValue.NextDocNoName = "NextWO";
                    returnValue.IncrementDocNoName = "NextWOInc";
                    returnValue.TableName = "tblWorkOrder";
                    returnValue.DocNoField = "WODocNo";
                    returnValue.TranTypeField = "WOTranType";
                    break;
                case RecordTypeEnum.ValueAdjustment:
                    returnValue.NextDocNoName = "NextValAdj";
                    returnValue.IncrementDocNoName = "NextValAdjInc";
                    returnValue.TableName = "tblValAdj";
                    returnValue.DocNoField = "ValAdjID"; 
                    returnValue.TranTypeField = ""; 
                    break;
                case RecordTypeEnum.PurchaseOrder:
                    returnValue.NextDocNoName = "NextPO";
                    returnValue.IncrementDocNoName = "NextPOInc";
                    returnValue.TableName = "tblPO";
                    returnValue.DocNoField = "POID";
                    returnValue.TranTypeField = "POTranID";
                    returnValue.RevisionField = "Revision";
                    break;
                // QuoteRFQ uses the same table and columns as PurchaseOrder and differs only in
                // its preference names, so the type column is what separates their rows.
                case RecordTypeEnum.QuoteRFQ:
                    returnValue.NextDocNoName = "NextQuoteRFQ";
                    returnValue.IncrementDocNoName = "NextQuoteRFQInc";
                    returnValue.TableName = "tblPO";
                    returnValue.DocNoField = "POID"; 
                    returnValue.TranTypeField = "POTranID"; 
                    returnValue.RevisionField = "Revision"; 
                    break;
                case RecordTypeEnum.Receiver:
                    returnValue.NextDocNoName = "NextBill"; 
                    returnValue.IncrementDocNoName = "NextBillInc"; 
                    returnValue.TableName = "tblBill"; 
                    returnValue.DocNoField = "BillID"; 
                    returnValue.TranTypeField = "BillTranID"; 
                    break;
                case RecordTypeEnum.Adjustment:
                    returnValue.NextDocNoName = "NextAdj"; 
                    returnValue.IncrementDocNoName = "NextAdjInc";
                    returnValue.TableName = "tblAdj"; 
                    returnValue.DocNoField = "AdjID"; 
                    returnValue.TranTypeField = "AdjTranID"; 
                    break;
                case RecordTypeEnum.Disassembly:
                    returnValue.NextDocNoName = "NextDis"; 
                    returnValue.IncrementDocNoName = "NextDisInc";
                    returnValue.TableName = "tblWorkOrder"; 
                    returnValue.DocNoField = "WODocNo"; 
                    returnValue.TranTypeField = "WOTranType"; 
                    break;
                case RecordTypeEnum.VendorReturn:
                    returnValue.NextDocNoName = "NextCM"; 
                    returnValue.IncrementDocNoName = "NextCMInc"; 
                    returnValue.TableName = "tblBill"; 
                    returnValue.DocNoField = "BillID"; 
                    returnValue.TranTypeField = "BillTranID"; 
                    break;
                case RecordTypeEnum.Transfer:
                    returnValue.NextDocNoName = "NextTxf"; 
                    returnValue.IncrementDocNoName = "NextTxfInc";
                    returnValue.TableName = "tblTransfer"; 
                    returnValue.DocNoField = "TfrID"; 
                    returnValue.TranTypeField = ""; 
                    break;
                case RecordTypeEnum.SalesOrder:
                    returnValue.NextDocNoName = "NextSO"; 
                    returnValue.IncrementDocNoName = "NextSOInc"; 
                    returnValue.TableName = "tblSalesOrder";
                    returnValue.DocNoField = "SOID"; 
                    returnValue.TranTypeField = "SOTranTypeID"; 
                    returnValue.RevisionField = "SORev"; 
                    break;
                case RecordTypeEnum.Quote:
                    returnValue.NextDocNoName = "NextQuote"; 
                    returnValue.IncrementDocNoName = "NextQuoteInc"; 
                    returnValue.TableName = "tblSalesOrder"; 
                    returnValue.DocNoField = "SOID"; 
                    returnValue.TranTypeField = "SOTranTypeID";
                    returnValue.RevisionField = "SORev";
                    break;
                case RecordTypeEnum.ShipDoc:
                    returnValue.NextDocNoName = "NextSD";
                    returnValue.IncrementDocNoName = "NextSDInc";
                    returnValue.TableName = "tblShipDoc"; 
                    returnValue.DocNoField = "SDID"; 
                    returnValue.TranTypeField = "SDTranType";
                    break;
                case RecordTypeEnum.CustomerReturn:
                    returnValue.NextDocNoName = "NextCR"; 
                    returnValue.IncrementDocNoName = "NextCRInc";
                    returnValue.TableName = "tblShipDoc"; 
                    returnValue.DocNoField = "SDID"; 
                    returnValue.TranTypeField = "SDTranType";
                    break;
                case RecordTypeEnum.Count:
                    returnValue.NextDocNoName = "NextCnt"; 
                    returnValue.IncrementDocNoName = "NextCntInc";
                    returnValue.TableName = "tblCount"; 
                    returnValue.DocNoField = "CntID"; 
                    returnValue.TranTypeField = ""; 
                    returnValue.RevisionField = ""; 
                    break;
                case RecordTypeEnum.RepairOrder:
                    returnValue.NextDocNoName = "NextRO"; 
                    returnValue.IncrementDocNoName = "NextROInc"; 
                    returnValue.TableName = "tblRepairOrder"; 
                    returnValue.DocNoField = "ROID"; 
                    returnValue.TranTypeField = "ROTranTypeID"; 
                    returnValue.RevisionField = "RORev"; 
                    break;
                default:
                    throw new Exception("Invalid transaction type provided.");
            }

            return returnValue;
        }
        #endregion

        /// <summary>
        /// Expects an object exposing TranType, DocNo and a settable Revision. It reads the current
        /// revision, treating a null column as 1, adds one, sets obj.Revision and writes the new
        /// value to the row. Example: a null revision is read as 1, so 2 is stored and returned.
        /// When no row matches, nothing is written, obj is left as it was, and 1 is returned.
        /// </summary>
        public short ChangeRevision(dynamic obj)
        {
            short retVal = 1;

            DBConn db = _session.GetDBContext();

            // obj is dynamic, so this call and the field reads on docNoInfo are bound at run time
            // rather than checked at compile time.
            dynamic docNoInfo = this.GetDocNoInfo(obj.TranType);

            using (db.Connection)
            {
                // The connection is opened explicitly so the select and the update below run on
                // the same open connection before the using block disposes it.
                db.OpenConnection();

                if (docNoInfo.TranTypeField != "")
                {
                    dynamic tmpVer = db.ExecScalar(
                        string.Format("select top 1 isnull( {0},1) from {1} where {2} = {3} and {4} = {5}",
                            docNoInfo.RevisionField, docNoInfo.TableName,
                            docNoInfo.DocNoField, (int)obj.DocNo,
                            docNoInfo.TranTypeField, (int)obj.TranType));
                    // The revision is converted to a short, so a stored value above short range
                    // throws here.
                    if (tmpVer != null)
                    {
                        retVal = Convert.ToInt16(tmpVer);
                        retVal++;

                        obj.Revision = retVal;

                        db.ExecNonQuery(
                            string.Format("update {0} SET {1} = {2} where {3} = {4} and {5} = {6}",
                                docNoInfo.TableName,
                                docNoInfo.RevisionField, obj.Revision,
                                docNoInfo.DocNoField, obj.DocNo,
                                docNoInfo.TranTypeField, (int)obj.TranType));
                    }
                }
                else
                {

                    // Same read and write as above for types whose rows are identified by number
                    // alone.
                    dynamic tmpVer = db.ExecScalar(
                        string.Format("select top 1 isnull({0},1) from {1} where {2} = {3}",
                            docNoInfo.RevisionField, docNoInfo.TableName,
                            docNoInfo.DocNoField, (int)obj.DocNo));
                    if (tmpVer != null)
                    {
                        retVal = Convert.ToInt16(tmpVer);
                        retVal++;

                        obj.Revision = retVal;

                        db.ExecNonQuery(
                            string.Format("update {0} SET {1} = {2} where {3} = {4}",
                                docNoInfo.TableName,
                                docNoInfo.RevisionField, obj.Revision,
                                docNoInfo.DocNoField, obj.DocNo));
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the revision of the row with this number and type, with a null revision column
        /// reported as 1.
        /// </summary>
        public int GetVersionNo(int docno, RecordTypeEnum recordType)
        {
            DocNoInfo docNoInfo = this.GetDocNoInfo(recordType);
            int revisionValue = 0;
            DBConn db = _session.GetDBContext();
            try
            {
                string sql = "";
                if (docNoInfo.TranTypeField != "")
                {
                    // The table name is bracketed here, unlike the other queries in this class,
                    // and the type filter uses the integer value of recordType.
                    sql = string.Format("SELECT isnull({0},1) FROM [{1}] WHERE {2} = {3} AND {4} = {5}",
                                                    docNoInfo.RevisionField,
                                                    docNoInfo.TableName,
                                                    docNoInfo.DocNoField, docno,
                                                    docNoInfo.TranTypeField, (int)recordType);
                    revisionValue = Convert.ToInt32(db.ExecScalar(sql));
                }
                else
                {

                    sql = string.Format("SELECT isnull({0},1) FROM [{1}] WHERE {2} = {3}",
                                                    docNoInfo.RevisionField,
                                                    docNoInfo.TableName,
                                                    docNoInfo.DocNoField, docno);
                    revisionValue = Convert.ToInt32(db.ExecScalar(sql));
                }

            }
            catch
            {
                // On any failure an open transaction on this context is rolled back before the
                // exception is rethrown unchanged.
                if (db.HasTransaction)
                {
                    db.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                // The connection is handed to DBFunc.HandleCloseConnection whether the read
                // succeeded or failed.
                DBFunc.HandleCloseConnection(db);
            }

            return revisionValue;
        }
    }
}
#endregion
