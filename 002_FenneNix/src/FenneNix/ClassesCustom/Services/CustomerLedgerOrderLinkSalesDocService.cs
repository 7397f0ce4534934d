using NLog;
using System.Web;

namespace FenneNix
{
    /// <summary>
    /// This is similar to the customer ledger order link payment service class, with some important differences...
    /// </summary>
    public class CustomerLedgerOrderLinkSalesDocService : DataServiceAttributes<CustomerLedgerOrderLinkSalesDoc>
    { 
        /// <summary>
        /// Uses the same CustomerLedgerOrderLink table as the payment service, with a different
        /// record type.
        /// </summary>
        public CustomerLedgerOrderLinkSalesDocService(SessionInfo session) :
            base(session, "CustomerLedgerOrderLink", "ID", RecordTypeEnum.CustomerLedgerOrderLinkSalesDoc, true)
        {
        }

        /// <summary>
        /// Same order as the payment service: prepare for save, save, then return display values.
        /// </summary>
        public override CustomerLedgerOrderLinkSalesDoc Save(CustomerLedgerOrderLinkSalesDoc data)
        {
            data.SetForSave();
            data = base.Save(data);
            data.SetForDisplay(true);
            return data;
        }
    }
}
