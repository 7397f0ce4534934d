/*
 * Loads and saves CustomerLedgerAppliedPayment rows in the CustomerLedgerApplied table. It also
 * builds a list of the customer's existing payments that can still be linked to a sales document,
 * using a stored procedure. After a batch list it asks the refund service, on the same DB context,
 * to fill each row's RefundAmount. Save wraps the base save between SetForSave and
 * SetForDisplay(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
namespace FenneNix
{
    public class CustomerLedgerAppliedPaymentService : DataServiceAttributes<CustomerLedgerAppliedPayment>
    {
        public CustomerLedgerAppliedPaymentService(SessionInfo session)
            : base(session, "CustomerLedgerApplied", "ID", RecordTypeEnum.CustomerLedgerAppliedPayment, true) { }

        /// <summary>
        /// The order matters: SetForSave prepares the save amounts before the base writes the row,
        /// and SetForDisplay runs on the object the base returns, not on the one passed in.
        /// </summary>
        public override CustomerLedgerAppliedPayment Save(CustomerLedgerAppliedPayment data)
        {
            data.SetForSave();
            data = base.Save(data);
            data.SetForDisplay(true);
            return data;
        }

        public List<CustomerLedgerExistingPayment> GetUnapplied(SalesDoc doc)
        {
            var result = new List<CustomerLedgerExistingPayment>();

            // Replaces the service's DB context with a new one from the session before the query
            // runs.
            DB = AppSession.GetDBContext();

            //go find all unapplied payments for the customer of sd
            string sqlQuery = string.Format(" EXEC sp_GetPaymentToLinkToDoc_ELVODEX {0},{1}",
                doc.CustomerRef.Id, (int)doc.TranType);

            // The using block disposes DB.Connection once reading ends, so DB's connection is not
            // usable after this method returns.
            using (DB.Connection)
            {
                using (SqlDataReader dr = DB.ExecReader(sqlQuery))
                {
                    while (dr.Read())
                    {
                        // A missing TranType reads as 0 and is cast to RecordTypeEnum unchanged.
                        RecordTypeEnum rt = (RecordTypeEnum)DBFunc.DBInt16Value(dr, "TranType", 0);
                        CustomerLedgerExistingPayment clWork = new CustomerLedgerExistingPayment();
                        // Runs before the setters below because PrepareForEdit decides whether
                        // PaymentRef, PaymentExchangeRate, Amount and Date write to the
                        // Payment-side or tblShipDoc-side backing fields.
                        clWork.PrepareForEdit(rt);
                        clWork.Id = DBFunc.DBInt32Value(dr, "ID", 0);
                        clWork.Amount = DBFunc.DBDecimalValue(dr, "Amount", 0);
                        clWork.PaymentTranType = rt;
                        clWork.PaymentRef = new EntityRef { Id = DBFunc.DBInt32Value(dr, "DocNo", 0) };
                        clWork.Date = DBFunc.DBDateValue(dr, "Date", DateTime.Now.Date);
                        clWork.PaymentExchangeRate = DBFunc.DBDecimalValue(dr, "ExchangeRate", 0);
                        // Negated so the sign matches the convention in
                        // CustomerLedgerAppliedPayment.Unapplied (Amount + AppliedAmount). For
                        // example, Amount 200 with Applied 50 gives AppliedAmount -50 and
                        // Unapplied 150.
                        clWork.AppliedAmount = -DBFunc.DBDecimalValue(dr, "Applied", 0);
                        clWork.SetForDisplay();

                        result.Add(clWork);
                    }
                }
            }

            return result;
        }

        internal override void RunPostListProcedures(List<CustomerLedgerAppliedPayment> list)
        {
            // Only batch mode fills refund amounts; every other mode uses the base post-list step.
            if (SaveMode == SaveModeEnum.Batch)
            {
                CustomerLedgerAppliedRefundPaymentService rService = new CustomerLedgerAppliedRefundPaymentService(AppSession);
                rService.DB = this.DB;

                // Comma-joins each row's CustomerLedgerRef.Id, so every row needs a non-null
                // CustomerLedgerRef. An empty list gives an empty string, and the refund service
                // then returns without changing anything.
                string clIds = string.Join(",", list.Select(cl => cl.CustomerLedgerRef.Id));

                // The refund service shares this service's DB context so its query runs on the
                // same connection.
                rService.GetAndPopulatedRefundAmounts(clIds, list.Cast<ICustomerLedgerAppliedRefundAmount>().ToList());
            }
            else base.RunPostListProcedures(list);
        }
    }
}
