using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace FenneNix
{
    /// <summary>
    /// This is a service class specific to customer LEDGER order LINK payment rows
    /// recall that the basic tables are customer ledgers, customer ledger links and customer ledgerapp payments...
    /// basically, the customer ledger order link payments represents payments / refunds to an order.  
    /// 
    /// NOTE HEAVILY THAT THE ENTRY MUST ALWAYS BE READ FROM THE CUSTOMERLEDGER.ID - CUSTOMERLEDGERORDERLINK.ID!!!
    /// </summary>
    public class CustomerLedgerOrderLinkPaymentService : DataServiceAttributes<CustomerLedgerOrderLinkPayment>
    {
        public CustomerLedgerOrderLinkPaymentService(SessionInfo session) :
            base(session, "CustomerLedgerOrderLink", "ID", RecordTypeEnum.CustomerLedgerOrderLinkPayment, true)
        {
        }

        /// <summary>
        /// SetForSave runs before the base save so the values are stored in save form.
        /// SetForDisplay(true) then puts the returned object back in display form.
        /// </summary>
        public override CustomerLedgerOrderLinkPayment Save(CustomerLedgerOrderLinkPayment data)
        {
            data.SetForSave();
            data = base.Save(data);
            data.SetForDisplay(true);
            return data;
        }

        /// <summary>
        /// This method is overloaded for the special scenario when we're pulling customer ledger order link
        /// payments in the batch / import format, in which case we will quickly populate the associated return amounts.
        /// </summary>
        /// <param name="list"></param>
        internal override void RunPostListProcedures(List<CustomerLedgerOrderLinkPayment> list)
        {
            // In batch mode, refund amounts for the whole list are filled in one bulk call, and
            // the base post-list processing is skipped.
            if (SaveMode == SaveModeEnum.Batch)
            {
                // Shares this service's DB, so the refund lookup runs on the same database object.
                var rs = new CustomerLedgerAppliedRefundPaymentService(AppSession) { DB = this.DB };
                // The ids are comma-joined, e.g. "12,15,20". A repeated ledger appears in the list
                // more than once.
                var bulkIds = string.Join(",", list.Select(cl => cl.CustomerLedgerRef.Id));
                // Cast throws if any item does not implement ICustomerLedgerAppliedRefundAmount.
                rs.GetAndPopulatedRefundAmounts(bulkIds, list.Cast<ICustomerLedgerAppliedRefundAmount>().ToList());
            }
            else
                base.RunPostListProcedures(list);
        }
    }
}
