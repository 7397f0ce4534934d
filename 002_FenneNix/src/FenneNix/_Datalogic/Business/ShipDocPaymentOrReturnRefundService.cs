/*
 * Serves ShipDocPaymentOrReturnRefund records from the elvodex_qryShipDocPaymentOrReturnRefund
 * source, keyed by ID.
 */
namespace FenneNix
{
    public class ShipDocPaymentOrReturnRefundService : DataServiceAttributes<ShipDocPaymentOrReturnRefund>
    {
        public ShipDocPaymentOrReturnRefundService(SessionInfo session)
            : base(session, "elvodex_qryShipDocPaymentOrReturnRefund", "ID", RecordTypeEnum.ShipDocPaymentOrReturnRefund, true)
        {}
    }
}
