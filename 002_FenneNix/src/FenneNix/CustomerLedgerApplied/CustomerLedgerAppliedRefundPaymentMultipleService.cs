/*
 * Configures the data service for CustomerLedgerAppliedRefundPaymentMultiple on the
 * CustomerLedgerApplied table, keyed by ID, with no extra behaviour.
 */
namespace FenneNix
{
    public class CustomerLedgerAppliedRefundPaymentMultipleService : DataServiceAttributes<CustomerLedgerAppliedRefundPaymentMultiple>
    {
        public CustomerLedgerAppliedRefundPaymentMultipleService(SessionInfo session)
            : base(session, "CustomerLedgerApplied", "ID", RecordTypeEnum.CustomerLedgerAppliedRefundPaymentMultiple, true) { }
    }
}
