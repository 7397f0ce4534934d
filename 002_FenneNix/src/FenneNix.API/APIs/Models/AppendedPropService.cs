/*
 * Data service for AppendedProp rows in the AppendedProp table, keyed by Id.
 */
namespace FenneNix
{
    public class AppendedPropService : DataServiceAttributes<AppendedProp>
    {
        public AppendedPropService(SessionInfo session) : base(session, "AppendedProp", "Id", RecordTypeEnum.None, true)
        {
        }
    }
}
