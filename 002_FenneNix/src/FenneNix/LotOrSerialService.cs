/*
 * Reads, validates and saves lot or serial numbers kept in tblItem_LotSer. CheckForDuplicate uses
 * company preferences to decide whether a lot entered on a transaction is new, already existing,
 * or a duplicate to warn about. GetNextSeqNo reads the last stored number and advances it until
 * Unique finds no clash for the item. Save rejects duplicates and, when a stored lot is renamed,
 * moves the item lot, availability and sub-ledger rows to the new number. The createdDB field
 * holds the context this service opened itself, so Save can tell it apart from a context set from
 * outside.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using System.Transactions;
using FenneNix.Resources;

namespace FenneNix
{
    public class LotOrSerialService : DataServiceAttributes<LotOrSerial>
    {
        /// <summary>
        /// Holds the DB context this service opened. Save compares DB against it by reference: a
        /// match means the context is its own and can be reopened, anything else counts as a
        /// context supplied by the caller.
        /// </summary>
        private object createdDB;
        #region Constructors
        public LotOrSerialService(SessionInfo session)
            : base(session, "tblItem_LotSer", "TableID", RecordTypeEnum.LotOrSerial, true)
        {


        }
        #endregion
        /// <summary>
        /// The item id is written in as an integer, while the lot text goes through
        /// DBFunc.FixString before it is placed in the WHERE clause.
        /// </summary>
        public LotOrSerial Load(int itemId, string lotSer)
        {
            return Load(string.Format(" WHERE ItemID = {0} and LotSer={1} ", itemId, DBFunc.FixString(lotSer)));
        }
        /// <summary>
        /// Returns Existing without touching the database when lotserid is non-zero or the
        /// transaction type does not need a duplicate check.
        /// </summary>
        public LotOrSerialStatusEnum CheckForDuplicate(RecordTypeEnum tranType, bool isCompOrFrom, int itemId, int lotserid, string lotserno, decimal qty)
        {
            LotOrSerialStatusEnum returnStatus = LotOrSerialStatusEnum.Existing;
            CompanyPrefService prefservice = new CompanyPrefService(this.AppSession);
            dynamic setuptolotbydefault = prefservice.GetPrefValue("AllowIntraItemDupSer", typeof(bool), true);
            // Whether the lookup is limited to one item defaults to the AllowIntraItemDupSer
            // preference, which itself defaults to true.
            dynamic getlotbyitem = prefservice.GetPrefValue("GetNextLotOrderByItem", typeof(bool), setuptolotbydefault);
            if (lotserid == 0 && IsCheckDupTranType(tranType, isCompOrFrom, qty, prefservice))
            {
                if (this.DB == null)
                {
                    // Opens a context only when none is set, and records it in createdDB so a
                    // later Save treats it as this service's own.
                    createdDB = this.DB = this.AppSession.GetDBContext();
                }
                string reccount = "SELECT TOP 1 ItemID From tblItem_LotSer " +
                       String.Format(" WHERE  LotSer={0}", DBFunc.FixString(lotserno));
                // Without this filter any item holding the same lot text counts as a match, so the
                // check is company-wide.
                if (getlotbyitem)
                    reccount += String.Format(" AND ItemID ={0}", itemId);
                try
                {
                    var ok = this.DB.ExecScalar(reccount);
                    if (ok == null)
                    {
                        returnStatus = LotOrSerialStatusEnum.New;
                    }
                    else
                    {
                        // A match is rejected with a UIException unless AllowDupLots is on; when
                        // it is on, WarnLotSerDuplicated chooses Duplicate (warn) or Existing
                        // (accept quietly).
                        dynamic allowduplot = prefservice.GetPrefValue("AllowDupLots", typeof(bool), false);
                        if (allowduplot)
                        {
                            dynamic DupMessage = prefservice.GetPrefValue("WarnLotSerDuplicated", typeof(bool), false);
                            if (DupMessage)
                                returnStatus = LotOrSerialStatusEnum.Duplicate;
                            else
                                returnStatus = LotOrSerialStatusEnum.Existing;
                        }
                        else
                        {
                            //Business Logic Errors - Error that our users may see if using our system incorrectly.
                            //Pattern - ERR_ + Short Name
                            throw new UIException(string.Format(ValidationErrors.ERR_DUP_LOTSER, lotserno));
                        }
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Runs on success and on the rethrown UIException alike, so the connection is
                    // released either way.
                    DBFunc.HandleCloseConnection(this.DB);
                }
            }
            return returnStatus;
        }

        private bool IsCheckDupTranType(RecordTypeEnum tranType, bool isCompOrFrom, decimal qty, CompanyPrefService prefservice)
        {
            dynamic blockadjdup = prefservice.GetPrefValue("BlockAdjLotDups", typeof(bool), false);
            // Receivers, customer returns and lot records are always checked. Work orders are
            // checked when isCompOrFrom is false, while disassemblies and transfers are checked
            // when it is true. Adjustments are checked only for a positive qty with
            // BlockAdjLotDups on, so a qty of -5 is never checked. The cast is needed because the
            // dynamic preference makes the whole expression dynamic.
            bool retVal = (bool)(tranType == RecordTypeEnum.Receiver || tranType == RecordTypeEnum.CustomerReturn
                        || tranType == RecordTypeEnum.LotOrSerial || (tranType == RecordTypeEnum.WorkOrder && !isCompOrFrom)
                        || (tranType == RecordTypeEnum.Disassembly && isCompOrFrom)
                        || (tranType == RecordTypeEnum.Adjustment && qty > 0 && blockadjdup)
                        || (tranType == RecordTypeEnum.Transfer && isCompOrFrom));
            return retVal;
        }

        public string GetNextSeqNo(int itemId)
        {
            string lot = String.Empty;
            CompanyPrefService prefservice = new CompanyPrefService(this.AppSession);
            dynamic dbvalue = prefservice.GetPrefValue("AllowIntraItemDupSer", typeof(bool), true);
            dynamic getlotbyitem = prefservice.GetPrefValue("GetNextLotOrderByItem", typeof(bool), dbvalue);
            dynamic getonebytableid = prefservice.GetPrefValue("GetNextLotOrderByTableID", typeof(bool), true);
            // With GetNextLotOrderByTableID on, the last row inserted is the base; otherwise the
            // highest LotSer in text order is used, where "99" sorts above "100".
            string reccount = " SELECT TOP 1 LotSer AS LastString From tblItem_LotSer ";
            if (getlotbyitem)
                reccount += $" where ItemID = {itemId}";
            if (getonebytableid)
                reccount += " ORDER BY TableID DESC ";
            else
                reccount += " ORDER BY LotSer DESC ";

            // Always opens a fresh context, replacing any context already set on DB.
            createdDB = this.DB = this.AppSession.GetDBContext();


            string seqno = "100001";
            using (DB.Connection)
            {
                object nextseqno = DB.ExecScalar(reccount);
                if (nextseqno != null)
                {
                    seqno = Convert.ToString(nextseqno);
                }
                else
                {
                    // When no lot exists yet, "100001" is returned as-is, without the uniqueness
                    // check used below.
                    return seqno;
                }
            }
            var unique = false;
            // Keeps advancing the number until Unique stops throwing. For example, if the last lot
            // is "100005" and the next value is already taken for this item, the loop advances
            // again to the following value.
            while (!unique)
            {
                //AODEV-2124 - Get next number based on last increment.
                seqno = SeqeuntalNumbersHelper.GetNextSequenceNumber(seqno);
                try
                {
                    //AODEV-2124
                    Unique(new LotOrSerial() { ItemRef = new EntityRef { Id = itemId } }, 0, seqno);
                    unique = true;
                    lot = seqno;
                }
                catch (UniqueEntityException)
                {

                }
            }
            return lot;
        }

        /// <summary>
        /// Throws UniqueEntityException when another row for the same item already has the text;
        /// otherwise it returns without effect.
        /// </summary>
        public override void Unique(LotOrSerial data, int id, string dataText = "")
        {
            createdDB = this.DB = this.AppSession.GetDBContext();
            int recordcount = 0;
            // An empty dataText means the record's own LotOrSerialNo is checked.
            if (string.IsNullOrEmpty(dataText))
                dataText = data.LotOrSerialNo;
            using (DB.Connection)
            {
                // TableID <> id leaves out the record's own row, so re-saving an unchanged record
                // does not collide with itself.
                recordcount = Convert.ToInt32(DB.ExecScalar($" select count(*) from tblItem_LotSer where ItemId = {data.ItemRef.Id} and  LotSer = {DBFunc.FixString(dataText)} and TableID <> {id} "));

            }
            if (recordcount != 0)
            {
                //Business Logic Errors - Error that our users may see if using our system incorrectly.
                //Resource - ValidationErrors
                //Pattern - Unique
                throw new UniqueEntityException(String.Format(Resources.ValidationErrors.Unique, Resources.PropertyNames.LotOrSerialNo));
            }
        }

        public override LotOrSerial Save(LotOrSerial data)
        {
            var uselocalconnection = false;
            // A context that was set from outside is kept as-is, and the duplicate check and
            // original lot lookup below are then skipped.
            if (this.DB == null || ReferenceEquals(this.DB, createdDB))
                createdDB = this.DB = this.AppSession.GetDBContext();
            else
                uselocalconnection = true;
            int existcount = 0;
            string strSQL = string.Empty;
            string originallot = string.Empty;
            if (!uselocalconnection)
            {
                using (DB.Connection)
                {
                    strSQL = string.Format(" SELECT count(*)  from {3} where itemid = {0} and LotSer={1} and TableID<>{2}", data.ItemRef.Id, DBFunc.FixString(data.LotOrSerialNo), data.Id, this.TableName);
                    existcount = Convert.ToInt32(DB.ExecScalar(strSQL));
                    // Any other row for this item with the same text blocks the save.
                    if (existcount > 0)
                    {
                        //Data/Validation Errors - Errors that our users may see if problem with data.
                        //Resources - ValidationError
                        //Pattern - PascalCase
                        throw new Exception(ValidationErrors.DuplicateItem);
                    }
                }
                using (DB.Connection)
                {
                    // Reads the stored value for this record. A new record finds no row, which
                    // leaves originallot empty and leads to a plain save.
                    strSQL = string.Format(" SELECT TOP 1 LotSer from {0} where TableID = {1}", this.TableName, data.Id);
                    var originalData = DB.ExecScalar(strSQL);
                    if (originalData != null)
                    {
                        originallot = Convert.ToString(originalData);
                    }
                }
            }
            //if the value is changed we need to create new one and update all the transactions
            try
            {
                // A rename is done by insert and delete. For example, renaming record 15 from
                // "A100" to "A101" inserts a new row and points rows holding "A100" for that item
                // at "A101". Row 15 is then deleted.
                if (!string.IsNullOrEmpty(originallot) && originallot != data.LotOrSerialNo)
                {
                    //create new one
                    int currentId = data.Id;
                    // Clearing the id makes base.Save insert a new row, and currentId keeps the
                    // old row's id for the delete.
                    data.Id = 0;
                    data = base.Save(data);
                    strSQL = string.Format(" UPDATE tblItemLotNumbers SET ILNoNumber = {0} WHERE ILNoItemID={1} AND ILNoNumber={2}", DBFunc.FixString(data.LotOrSerialNo), data.ItemRef.Id, DBFunc.FixString(originallot));
                    DB.ExecNonQuery(strSQL);
                    strSQL = string.Format("UPDATE tblItemAvailable  SET LotSer = {0} WHERE ItemID={1} AND LotSer ={2}", DBFunc.FixString(data.LotOrSerialNo), data.ItemRef.Id, DBFunc.FixString(originallot));
                    DB.ExecNonQuery(strSQL);
                    // tblNCItemSubLedger is updated only when SystemVariables.IsSaaS is false.
                    if (!SystemVariables.IsSaaS)
                    {
                        strSQL = string.Format("UPDATE tblNCItemSubLedger  SET LotSer = {0} WHERE ItemID={1} AND LotSer ={2}", DBFunc.FixString(data.LotOrSerialNo), data.ItemRef.Id, DBFunc.FixString(originallot));
                        DB.ExecNonQuery(strSQL);
                    }
                    // The old row is removed only after every referencing table has been moved to
                    // the new number.
                    Delete(currentId);
                }
                else
                {
                    data = base.Save(data);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Closes the connection whether the save succeeded or threw, including when the
                // context came from the caller.
                DBFunc.HandleCloseConnection(this.DB);
            }
            return data;
        }
    }
}
