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
