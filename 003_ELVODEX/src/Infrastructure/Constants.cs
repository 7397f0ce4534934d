using FenneNix;

namespace ELVODEX
{
    /// <summary>Transaction type numbers the payment screens compare the posted tranType (int) with.</summary>
    public static class Constants
    {
        public static class RecordType
        {
            /// <summary>Payments linked to an order.</summary>
            public const int CustomerLedgerOrder = (int)RecordTypeEnum.CustomerLedgerOrderLink;

            /// <summary>Payments applied to sales documents in the customer ledger.</summary>
            public const int CustomerLedger = (int)RecordTypeEnum.CustomerLedger;
        }
    }
}
