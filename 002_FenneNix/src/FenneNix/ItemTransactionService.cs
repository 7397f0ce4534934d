/*
 * Data service for ItemTransaction records, read through the elvodex_qryItemTransactionList query
 * and keyed by Id.
 */
namespace FenneNix
{
    public class ItemTransactionService : DataServiceAttributes<ItemTransaction>
    {
        public ItemTransactionService(SessionInfo session)
            : base(session, "elvodex_qryItemTransactionList", "Id", RecordTypeEnum.ItemTransaction, true)
        {
        }
    }
}
