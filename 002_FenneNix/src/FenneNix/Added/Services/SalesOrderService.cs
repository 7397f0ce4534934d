using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    /// <summary>
    /// Sales orders (table tblSalesOrder, tran type 7): load with lines, save with the sub-steps the quote
    /// and purchase order services take, the closed/reopened status from the lines' shipped quantities, the
    /// ship docs made from an order and the promise dates still to fill.
    /// </summary>
    public class SalesOrderService : DataServiceAttributes<SalesOrder>
    {
        public SalesOrderService(SessionInfo session)
            : base(session, "tblSalesOrder", "SOID", RecordTypeEnum.SalesOrder)
        {
            if (DefaultFilters == null)
            {
                DefaultFilters = new List<FilterField>();
            }
            DefaultFilters.Add(new FilterField { IsHidden = true, Operator = FilterOpEnum.ncEqualTo, PropertyName = "TranType", FilterValueArray = ((int)RecordTypeEnum.SalesOrder).ToString(), FieldType = DataTypeEnum.ncInt });
        }

        /// <summary>The order with its lines.</summary>
        public SalesOrder LoadAll(int docNo)
        {
            var order = Load(docNo);
            order.IsNew = false;
            order.AppSession = AppSession;
            // the discount's rate is not saved: read back as DiscountAmount / SubTotalAmount (SalesDoc.SubTotalAmount), which an
            // order saved before its lines has not; it keeps the rate of the discount it names (as SalesDoc.DiscountRef gave it)
            if (order.SubTotalAmount == decimal.Zero && !order.DiscountIsByAmount && !order.DiscountRef.IsNullOrZero())
                order.DiscountRate = new DiscountService(AppSession).GetRate(order.DiscountRef.Id);
            order.LoadItems();
            return order;
        }

        public override SalesOrder Save(SalesOrder data)
        {
            var isNew = data.IsNew;
            var isBatchProcess = false;
            if (DB == null)
                DB = AppSession.GetDBContext();
            else
                isBatchProcess = true;

            data.AppSession = AppSession;
            if (data._shipToHasChanged)
            {
                data.LoadItems();
                SaveMode = SaveModeEnum.Normal;
                data.RecalcItemSalesTaxCodeIfNecessary();
            }

            if (RunSaveSubFunc())
            {
                data.Calculate(DB);
            }

            try
            {
                ConversionsHelper.PrepareDocForSave(data);
                data = base.Save(data);
                data.IsNew = false;   // saved: its lines saved next (SaveRegularSalesOrderLineItem's CalculateAndSave) update it

                if (data._shipToHasChanged)
                {
                    data.UpdateItemSalesTaxCodeIfNecessary(DB);
                    data._shipToHasChanged = false;
                }

                data.UpdateExhcnageRateIfNecessary(DB);
                data.UpdatePromiseDateOrShipToIfNecessary(DB);
                data.UpdateItemsIsClearedIfNecessary(DB);

                if (RunSaveSubFunc())
                {
                    DB.ExecNonQuery(string.Format("EXEC sp_UpdateSOKitGroups {0},{1}", data.DocNo, (int)data.TranType));
                    DB.ExecNonQuery(string.Format("EXEC sp_UpdateSOVariables {0},{1}", data.DocNo, (int)data.TranType));
                    UpdateStatus(data);
                }

                if (!isBatchProcess)
                {
                    data.RunAfterSaveProcs(isNew);
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
                ConversionsHelper.PrepareDocForDisplay(data);
            }
            return data;
        }

        /// <summary>
        /// Closes the order once every line is shipped or cleared (unless it was just reopened by hand), and
        /// puts a closed order whose lines are open again (a ship doc deleted or voided) back to its first
        /// status. Without a status yet the order gets the first status. Other statuses are the user's.
        /// </summary>
        public void UpdateStatus(SalesOrder data, bool updateAfterLinkedDocSaveOrDelete = false)
        {
            var ownDb = DB == null;
            if (ownDb) DB = AppSession.GetDBContext();
            try
            {
                var svc = new DocStatusService(AppSession) { DB = DB };
                var isClosed = false;
                var r = DB.ExecScalar(string.Format(" sp_IsSalesOrderClosed_ELVODEX {0}, {1} ", data.DocNo, (int)data.TranType));
                if (r != null && r != DBNull.Value)
                    isClosed = Convert.ToInt32(r) != 0;

                DocStatus status = null;
                if (isClosed && !data._ForceReopen)
                {
                    if (data.StatusType != StatusTypeEnum.Closed && data.StatusType != StatusTypeEnum.Voided)
                        status = svc.LoadDefault(RecordTypeEnum.SalesOrder, StatusTypeEnum.Closed);
                    data.IsClosed = true;
                }
                else if (data.StatusRef.IsNullOrZero()
                         || (data.StatusType == StatusTypeEnum.Closed && (updateAfterLinkedDocSaveOrDelete || data._ForceReopen)))
                {
                    status = svc.LoadDefault(RecordTypeEnum.SalesOrder);
                    data.IsClosed = false;
                }
                data._ForceReopen = false;

                if (status != null && status.Id != 0)
                {
                    data._statusRef = new EntityRef { Id = status.Id, Name = status.Name };
                    data.StatusType = status.StatusType;
                    UpdateSingle(data.DocNo, status.Id, "StatusRef");
                }
                UpdateSingle(data.DocNo, data.IsClosed, "IsClosed");
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Whether a customer PO number is already on another sales order of the customer: -1 when no number is
        /// given, the number of the first other order that has it, else 0.
        /// </summary>
        public int CheckUniquenessOfCustomerPO(int docNo, int customerId, string customerPo)
        {
            if (string.IsNullOrWhiteSpace(customerPo))
                return -1;
            var ownDb = DB == null;
            if (ownDb) DB = AppSession.GetDBContext();
            try
            {
                var found = DB.ExecScalar(string.Format(
                    "SELECT TOP 1 SOID FROM tblSalesOrder WHERE SOTranTypeID = {0} AND SOCustomerID = {1} AND SOCustomerPO = {2} AND SOID <> {3} ORDER BY SOID",
                    (int)RecordTypeEnum.SalesOrder, customerId, DBFunc.FixString(customerPo.Trim(), false), docNo));
                return found == null || found == DBNull.Value ? 0 : Convert.ToInt32(found);
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>The ship docs that fill lines of the order (their lines link to it), with their lines.</summary>
        public List<ShipDoc> GetSDs(int docNo)
        {
            var ids = new List<int>();
            var ownDb = DB == null;
            if (ownDb) DB = AppSession.GetDBContext();
            try
            {
                using (SqlDataReader rdr = DB.ExecReader(string.Format(
                    "SELECT SDISDID FROM tblShipDocItem WHERE SDISOILSOID = {0} AND SDISOILSOTranTypeID = {1} AND SDISDTranTypeID = {2} GROUP BY SDISDID ORDER BY SDISDID",
                    docNo, (int)RecordTypeEnum.SalesOrder, (int)RecordTypeEnum.ShipDoc)))
                {
                    while (rdr.Read())
                        ids.Add(DBFunc.DBInt32Value(rdr, "SDISDID", 0));
                }
                var sdService = new ShipDocService(AppSession) { DB = DB };
                return ids.Select(id => sdService.LoadAll(id)).ToList();
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>The customer's orders that still have lines to ship (as GetSOsToFill of their numbers); only the given ones when docNos is set.</summary>
        public List<OrderToFill> GetSOsToFill(int customerId, int[] docNos)
        {
            var ids = new List<int>();
            var ownDb = DB == null;
            if (ownDb) DB = AppSession.GetDBContext();
            try
            {
                using (SqlDataReader rdr = DB.ExecReader("SELECT SOID FROM tblSalesOrder WHERE SOTranTypeID = " + (int)RecordTypeEnum.SalesOrder + " AND SOCustomerID = " + customerId))
                {
                    while (rdr.Read()) ids.Add(DBFunc.DBInt32Value(rdr, "SOID", 0));
                }
                return GetSOsToFill(null, docNos == null ? ids.ToArray() : ids.Intersect(docNos).ToArray());
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// For the given orders, one entry per order and promise date that still has lines to ship (not
        /// cleared, shipped less than ordered on that date), earliest promise date first; filters narrow the orders further.
        /// </summary>
        public List<OrderToFill> GetSOsToFill(List<FilterField> filters, int[] docNos)
        {
            var result = new List<OrderToFill>();
            if (docNos == null || docNos.Length == 0)
                return result;

            var orders = docNos.Distinct().ToList();
            if (filters != null && filters.Count > 0)
            {
                var allowed = new HashSet<int>(List(filters).Select(o => o.DocNo));
                orders = orders.Where(allowed.Contains).ToList();
                if (orders.Count == 0)
                    return result;
            }

            var ownDb = DB == null;
            if (ownDb) DB = AppSession.GetDBContext();
            try
            {
                // a line's quantities by promise date (and ship-to) are its tblSalesOrderItemLoc rows, which the orderlineitemdate
                // dates add to and sp_UpdateSOShipped counts shipped, those of a date still standing (DeletePromiseDate deletes the
                // date, tblSalesOrderShipDate, and leaves its rows); a line without them has the order's due date
                string date = "COALESCE(tblSalesOrderItemLoc.SOILSOIDShipDate, tblSalesOrderItem.SOIPromiseDate, tblSalesOrder.SODueDate)";
                string sql = string.Format(
                    " SELECT tblSalesOrder.SOID, tblSalesOrder.SOOrderDate, " + date + " AS PromiseDate " +
                    " FROM tblSalesOrder INNER JOIN tblSalesOrderItem ON tblSalesOrderItem.SOISOID = tblSalesOrder.SOID AND tblSalesOrderItem.SOISOTranTypeID = tblSalesOrder.SOTranTypeID " +
                    " LEFT JOIN tblSalesOrderItemLoc ON tblSalesOrderItemLoc.SOILSOID = tblSalesOrder.SOID AND tblSalesOrderItemLoc.SOILSOTranTypeID = tblSalesOrder.SOTranTypeID AND tblSalesOrderItemLoc.SOILSOIDisplayOrder = tblSalesOrderItem.SOIDisplayOrder " +
                    " AND EXISTS (SELECT 1 FROM tblSalesOrderShipDate D WHERE D.SOIDSOID = tblSalesOrderItemLoc.SOILSOID AND D.SOIDSOTranTypeID = tblSalesOrderItemLoc.SOILSOTranTypeID " +
                    " AND D.SOIDSOIDisplayOrder = tblSalesOrderItemLoc.SOILSOIDisplayOrder AND D.SOIDShipDate = tblSalesOrderItemLoc.SOILSOIDShipDate) " +
                    " WHERE tblSalesOrder.SOTranTypeID = {0} AND tblSalesOrder.SOID IN ({1}) AND ISNULL(tblSalesOrder.SOIsClosed, 0) = 0 " +
                    " AND ISNULL(tblSalesOrderItem.SOIIsCleared, 0) = 0 AND ISNULL(tblSalesOrderItem.SOIIsManuallyCleared, 0) = 0 " +
                    " AND ABS(ISNULL(tblSalesOrderItem.SOIQtyShipped, 0)) < ABS(ISNULL(tblSalesOrderItem.SOIQuantity, 0)) " +
                    " AND (tblSalesOrderItemLoc.SOILCntr IS NULL OR ABS(ISNULL(tblSalesOrderItemLoc.SOILShipped, 0)) < ABS(ISNULL(tblSalesOrderItemLoc.SOILQuantity, 0))) " +
                    " GROUP BY tblSalesOrder.SOID, tblSalesOrder.SOOrderDate, " + date +
                    " ORDER BY PromiseDate, tblSalesOrder.SOID",
                    (int)RecordTypeEnum.SalesOrder, string.Join(",", orders));
                using (SqlDataReader rdr = DB.ExecReader(sql))
                {
                    while (rdr.Read())
                    {
                        result.Add(new OrderToFill
                        {
                            DocNo = DBFunc.DBInt32Value(rdr, "SOID", 0),
                            TranType = RecordTypeEnum.SalesOrder,
                            Date = DBFunc.DBDateValue(rdr, "SOOrderDate", DateTime.MinValue),
                            PromiseDate = DBFunc.DBDateValue(rdr, "PromiseDate", DateTime.MinValue)
                        });
                    }
                }
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(DB);
            }
            return result;
        }
    }
}
