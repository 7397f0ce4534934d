/*
 * Data service for Doc rows read from a docs query, keyed by Id.
 */
namespace FenneNix
{
    public class DocService : DataServiceAttributes<Doc>
    {
        public DocService(SessionInfo session) : base(session, "elvodex_qryDocs", "Id", RecordTypeEnum.Doc, true)
        { }
    }
}
