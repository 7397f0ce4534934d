/*
 * Data service for Currency records, keyed by NCCurrencyID.
 */
namespace FenneNix {
    public class CurrencyService : DataServiceAttributes<Currency> {
        public CurrencyService(SessionInfo session) : base(session, "Currency", "NCCurrencyID", RecordTypeEnum.Currency, true) { }
    }
}
