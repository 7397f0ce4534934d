/*
 * Data service for DocHeader rows from a names-on-transaction-headers query, keyed by Id.
 */
namespace FenneNix
{
    public class DocHeaderService : DataServiceAttributes<DocHeader>
    {
        public DocHeaderService(SessionInfo session) : base(session, "elvodex_qryNamesOnTransactionHeaders", "Id", RecordTypeEnum.DocHeader, true)
        { }
    }
}
