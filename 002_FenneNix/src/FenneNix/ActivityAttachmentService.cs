/*
 * Data service that stores ActivityAttachment records in the ActivityAttachment table keyed by Id,
 * using only the base class behaviour.
 */
namespace  FenneNix
 {
	using FenneNix.Resources;
	using System.Data.SqlClient;
	using System.Data.OleDb;
	using NLog;

    public class ActivityAttachmentService : DataServiceAttributes<ActivityAttachment>
    {
        public ActivityAttachmentService(SessionInfo session)
            : base(session, "ActivityAttachment", "Id", RecordTypeEnum.ActivityAttachment, true)
        {}
    }
}
