/*
 * Holds shared ship-document code: an unfiltered service over tblShipDoc, a pairing of a sales
 * order line with its ship-to, static queries for line counts and term-change checks, and a plain
 * struct describing picked order quantities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using FenneNix.Resources;

namespace FenneNix
{
    public class ShipDocBaseService : DataServiceAttributes<ShipDocBase>
    {
        public ShipDocBaseService(SessionInfo session)
            : base(session, "tblShipDoc", "SDID", RecordTypeEnum.ShipDocBase, false)
        {
        }
    }

    /// <summary>
    /// Pairs a sales order line with a ship-to. DocNo and LineNo read through Line, so Line must be
    /// set before they are used.
    /// </summary>
    internal class LineItemShipToCombo
    {
        internal SalesOrderLineItem Line { get; set; }
        internal LineItemShipTo ShipTo { get; set; }
        internal int DocNo
        {
            get { return Line.DocNo; }
        }
        internal short LineNo
        {
            get { return Line.LineNo; }
        }
    }
    internal class ShipDocHelper
    {
        /// <summary>
        /// Counts item rows for one document and transaction type using the caller's DBConn, which
        /// it does not dispose.
        /// </summary>
        internal static int GetLineCount(int docNo, DBConn db, RecordTypeEnum rType)
        {
            string sql = string.Format("SELECT COUNT(*) AS Expr1 FROM tblShipDocItem WHERE SDISDID ={0} AND SDISDTranTypeID = {1}", docNo, (int)rType);
            return Convert.ToInt32(db.ExecScalar(sql)); 

        }
        /// <summary>
        /// Only a move from an accounts-receivable term to a non-AR term is checked, and it is
        /// allowed only when no payments are applied to the document. For example, AR to a prepaid
        /// term with one applied payment returns false, while every other change returns true.
        /// </summary>
        internal static bool CanChangeTerms(int docNo, int oldTermId, int newTermId, SessionInfo session, RecordTypeEnum rType)
        {
            TermService termService = new TermService(session);
            Term oldTerm = termService.Load(oldTermId);
            Term newTerm = termService.Load(newTermId);
            bool canChange = true;
            if (oldTerm.PayType == TermPayTypeEnum.AccountsRec && newTerm.PayType != TermPayTypeEnum.AccountsRec)
                canChange = GetDocPaymentCount(docNo, session, rType) == 0;
            return canChange;
        }
        /// <summary>
        /// Counts CustomerLedgerApplied rows pointing at the document's ledger entry, on its own
        /// connection, which the using block disposes.
        /// </summary>
        internal static int GetDocPaymentCount(int docNo, SessionInfo session, RecordTypeEnum rType)
        {
            DBConn db = session.GetDBContext();
            using (db.Connection)
            {
                string sql = string.Format("SELECT COUNT(*)" +
                    " FROM CustomerLedgerApplied INNER JOIN " +
                    " CustomerLedger ON CustomerLedgerApplied.CustomerLedgerToID = CustomerLedger.ID INNER JOIN" +
                    " CustomerLedger AS CustomerLedger_1 ON CustomerLedgerApplied.CustomerLedgerFromID = CustomerLedger_1.ID" +
                    " WHERE CustomerLedger.DocNo = {0} AND CustomerLedger.TranType = {1}", docNo, (int)rType);
                return Convert.ToInt32(db.ExecScalar(sql));
            }
        }
    }

    public struct SalesOrderStrucFromAOM
    {
        public int DocNo { get; set; }
        public DateTime OrderLastModified { get; set; }
        public string LotOrSerialNo { get; set; }
        public int BinId { get; set; }
        public int ItemId { get; set; }
        public int LineNo { get; set; }
        public double QtyPicked { get; set; }
    }
}
