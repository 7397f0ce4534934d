using System;

namespace FenneNix
{
    /// <summary>Look-ups on work orders and disassemblies (tblWorkOrder) that services need before loading one.</summary>
    public static class WorkOrderHelper
    {
        /// <summary>The document number (WODocNo) of the work order with row id WOID = id; work orders load by DocNo.</summary>
        public static LinkedDocInfo GetDocNo(SessionInfo session, int id)
        {
            DBConn db = session.GetDBContext();
            try
            {
                object r = db.ExecScalar("SELECT WODocNo FROM tblWorkOrder WHERE WOID = " + DBFunc.FixNonString(id));
                return new LinkedDocInfo { DocNo = (r == null || r == DBNull.Value) ? id : Convert.ToInt32(r) };
            }
            finally
            {
                db.HandleCloseConnection();
            }
        }

        /// <summary>The row id (WOID) of the work order or disassembly with the document number; the number itself when none has it.</summary>
        public static int GetDocId(SessionInfo session, int docNo, RecordTypeEnum tranType)
        {
            DBConn db = session.GetDBContext();
            try
            {
                object r = db.ExecScalar("SELECT WOID FROM tblWorkOrder WHERE WODocNo = " + DBFunc.FixNonString(docNo) + " AND WOTranType = " + (int)tranType);
                return (r == null || r == DBNull.Value) ? docNo : Convert.ToInt32(r);
            }
            finally
            {
                db.HandleCloseConnection();
            }
        }

        /// <summary>The document (number and tran type) of a work order's component line (WOCID), through its step.</summary>
        public static LinkedDocInfo GetDocNoFromLine(SessionInfo session, int lineId)
        {
            DBConn db = session.GetDBContext();
            try
            {
                using (var dr = db.ExecReader("SELECT w.WODocNo, w.WOTranType FROM tblWOComponent c INNER JOIN tblWOProcess p ON p.WOPID = c.WOPID"
                    + " INNER JOIN tblWorkOrder w ON w.WOID = p.WOID WHERE c.WOCID = " + DBFunc.FixNonString(lineId)))
                {
                    if (!dr.Read()) { throw new Exception(string.Format(Resources.ValidationErrors.RecordCannotBeFound, RecordTypeEnum.WorkOrderComponent, lineId)); }
                    return new LinkedDocInfo { DocNo = Convert.ToInt32(dr[0]), TranType = (RecordTypeEnum)Convert.ToInt32(dr[1]) };
                }
            }
            finally
            {
                db.HandleCloseConnection();
            }
        }

        /// <summary>A step without a status gets the default status of its status type for the document type.</summary>
        public static void UpdateStepStatusIfNecessary(WorkOrderStep step, SessionInfo session, RecordTypeEnum tranType)
        {
            if (step.StatusRef != null) { return; }
            DocStatus status = new DocStatusService(session).LoadDefault(tranType, step.WOPStatus);
            if (status == null) { return; }
            step.StatusRef = new EntityRef() { Id = status.Id, Name = status.Name };
            step.StatusType = status.StatusType;
        }
    }
}
