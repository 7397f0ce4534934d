/*
 * Binds PaymentMethod entities to the PaymentMethod source, keyed by NCPaymentMethodID, through
 * the attribute-driven data service base.
 */
namespace FenneNix
{
    public class PaymentMethodService : DataServiceAttributes<PaymentMethod>
    {
        public PaymentMethodService(SessionInfo session)
            : base(session, "PaymentMethod", "NCPaymentMethodID", RecordTypeEnum.PaymentMethod, true)
        { }
    }
}
