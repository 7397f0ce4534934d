using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class DocStatusService : DataServiceAttributes<DocStatus>
    {

        #region Constructors
        /// <summary>
        /// Statuses for every document type share tblRMAStatus and are separated by TranTypeId.
        /// </summary>
        public DocStatusService(SessionInfo session) : base(session, "tblRMAStatus", "ID", RecordTypeEnum.DocStatus, true) { }
        #endregion

        #region Methods

        /// <summary>
        /// The default status is the active one with DisplayOrder 1 for the given record type.
        /// </summary>
        public DocStatus LoadDefault(RecordTypeEnum rType)
        {
            string filter = " where TranTypeId = " + (int)rType + "and IsActive=1 and  DisplayOrder = 1";

            return this.Load(filter);
        }

        /// <summary>
        /// Gets the Doc Statuses for the given Transaction Type
        /// </summary>
        /// <param name="rType">The single doctype for which statuses are needed</param>
        /// <returns></returns>
        public List<DocStatus> GetStatuses(RecordTypeEnum rType)
        {
            //The system statuses such as Closed and payment pending could only be shown if already applicable, 
            //Hence the is disabled flag turned on if its the first time instance on creating new doc type entry
            List<FilterField> filter = new List<FilterField>();
            // Only the record type is filtered here.
            filter.Add(new FilterField() { PropertyName = "RecordType", Operator = FilterOpEnum.ncEqualTo, FilterValueArray = ((int)rType).ToString() });
            List<StatusTypeEnum> systemStatuses = GetSystemStatus(rType);
            List<DocStatus> statuses = List(filter);

            foreach (DocStatus status in statuses)
            {
                // A status is disabled when its type is a system type for rType. For example, a
                // SalesOrder marks CreditHold, PaymentPending and Closed.
                if (systemStatuses.Where(s => s == status.StatusType).Count() != 0) status.IsDisabled = true;
            }

            return statuses;
        }

        /// <summary>
        /// Picks the first active status of the given type by display order. Returns null when none
        /// matches.
        /// </summary>
        public DocStatus LoadDefault(RecordTypeEnum rType, StatusTypeEnum statusType)
        {
            string sql = " SELECT TOP 1  *  " +
                         " FROM  tblRMAStatus " +
                         " WHERE TranTypeId = " + (int)rType + " AND StatusTypeId = " + (int)statusType + " and IsActive = 1 order by displayorder";

            return List(sql).FirstOrDefault();
        }


        /// <summary>
        /// Work orders and disassemblies close into History, and every other type closes into
        /// Closed. Returns null when no active status of that type exists.
        /// </summary>
        public DocStatus GetClosingStatus(RecordTypeEnum rType)
        {
            StatusTypeEnum status = StatusTypeEnum.Closed;

            if (rType == RecordTypeEnum.WorkOrder || rType == RecordTypeEnum.Disassembly)
                status = StatusTypeEnum.History;

            string sql = " SELECT TOP 1  *  " +
                         " FROM  tblRMAStatus " +
                         " WHERE TranTypeId = " + (int)rType + " AND StatusTypeId = " + (int)status + " and IsActive = 1 order by displayorder";

            return List(sql).FirstOrDefault();

        }

        /// <summary>
        /// The reopen target depends on the type. WorkOrder and Disassembly use InProduction,
        /// VendorReturn uses Approved, ShipDoc uses Picked, CustomerReturn uses PendingReturn, and
        /// the rest use Processing.
        /// </summary>
        public DocStatus GetReopenedStatus(RecordTypeEnum rType)
        {
            StatusTypeEnum status = StatusTypeEnum.Processing;

            if (rType == RecordTypeEnum.WorkOrder || rType == RecordTypeEnum.Disassembly)
                status = StatusTypeEnum.InProduction;
            else if (rType == RecordTypeEnum.VendorReturn)
                status = StatusTypeEnum.Approved;
            else if (rType == RecordTypeEnum.ShipDoc)
                status = StatusTypeEnum.Picked;
            else if (rType == RecordTypeEnum.CustomerReturn)
                status = StatusTypeEnum.PendingReturn;
            
            string sql = " SELECT TOP 1  *  " +
                         " FROM  tblRMAStatus " +
                         " WHERE TranTypeId = " + (int)rType + " AND StatusTypeId = " + (int)status + " and IsActive = 1 order by displayorder";

            return List(sql).FirstOrDefault();
        }


        #endregion

        #region Helper Methods
        /// <summary>
        /// This returns the list of StatusType enums that are system and hence expected to be disabled in UI.
        /// More maybe added on specific requirement , for eg SalesOrder has two system statuses and  Quote has only one system type 
        /// </summary>
        /// <param name="rType"></param>
        /// <returns></returns>
        internal List<StatusTypeEnum> GetSystemStatus(RecordTypeEnum rType)
        {
            // Types with no case, or with an empty case, have no system statuses. PurchaseOrder
            // and Count share Closed.
            List<StatusTypeEnum> sysTypes = new List<StatusTypeEnum>();
            switch (rType)
            {
                case RecordTypeEnum.SalesOrder:
                    sysTypes.Add(StatusTypeEnum.CreditHold);
                    sysTypes.Add(StatusTypeEnum.PaymentPending);
                    sysTypes.Add(StatusTypeEnum.Closed);
                    break;
                case RecordTypeEnum.Quote:
                    sysTypes.Add(StatusTypeEnum.ClosedWon);
                    break;
                case RecordTypeEnum.ShipDoc:
                    sysTypes.Add(StatusTypeEnum.PaymentPending);
                    break;
                case RecordTypeEnum.WorkOrder:
                    break;
                case RecordTypeEnum.Transfer:
                    break;
                case RecordTypeEnum.PurchaseOrder:
                case RecordTypeEnum.Count:
                    sysTypes.Add(StatusTypeEnum.Closed);
                    break;
                case RecordTypeEnum.VendorReturn:
                    break;
                case RecordTypeEnum.Disassembly:
                    break;
                case RecordTypeEnum.CustomerReturn:
                    break;
            }
            return sysTypes;
        }

        /// <summary>
        /// The record type is stamped on every status before saving, so callers need not set it on
        /// each item.
        /// </summary>
        public List<DocStatus> SaveStatuses(List<DocStatus> statuses, RecordTypeEnum recordType)
        {
            foreach(DocStatus status in statuses)
            {
                status.RecordType = recordType;
                Save(status);
            }
            return statuses;
        }

        /// <summary>
        /// Removes the status based on the converted status list to support back the List<string> to List<int>
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="recordTypeId"></param>
        public void RemoveStatusesByExclusion(List<int> ids, int recordTypeId)
        {
            if (DB == null) DB = AppSession.GetDBContext();
            try
            {
                // Deletes every status of the record type whose ID is not in ids, so ids is the
                // list to keep.
                string sql = $"DELETE FROM [{TableName}] WHERE TranTypeId = {recordTypeId} AND ID NOT IN (";
                sql += string.Join(",", ids) + ")";

                DB.OpenConnection();
                DB.ExecNonQuery(sql);
            }
            catch
            {
                // An open transaction is rolled back before rethrowing, so the failed delete
                // leaves nothing pending on it.
                if (DB.HasTransaction)
                    DB.RollBackTransaction();

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
        /// <summary>
        /// This supports the feature of deleting/removing statuses to cater the delete of status if the pointed document is existing
        /// </summary>
        /// <param name="oldId"></param>
        /// <param name="alternativeId"></param>
        /// <param name="tranTypeId"></param>
        public void UpdateWithAlternative(int oldId, int alternativeId, int tranTypeId)
        {
            if (DB == null) DB = AppSession.GetDBContext();
            try
            {
                // Only tblSalesOrder rows are moved to the alternative status. Rows must match
                // both the old status and the transaction type.
                string sql = $"UPDATE [{"tblSalesOrder"}] SET DocStatusId = {alternativeId} WHERE DocStatusId = {oldId} AND SOTranTypeID = {tranTypeId}";
                DB.OpenConnection();
                DB.ExecNonQuery(sql);
            }
            catch
            {
                if (DB.HasTransaction)
                    DB.RollBackTransaction();

                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
        #endregion 
    }
}
