/*
 * Binds custom messages to tblNote rows keyed by Id through the shared data service, keeping the
 * given session.
 */
using System.Data.SqlClient;
using FenneNix.Resources;
namespace FenneNix
{
    public class CustomMessageService : DataServiceAttributes<CustomMessage>
    {

         private SessionInfo _session;
        public CustomMessageService(SessionInfo session)
            : base(session, "tblNote", "Id", RecordTypeEnum.CustomMessage, true)
        {
            this._session = session;
        }
    }
}
