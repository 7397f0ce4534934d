namespace FenneNix.Synchronization
{

    public class SyncJobDetailService : DataServiceAttributes<SyncJobDetail>
    {
        public SyncJobDetailService(SessionInfo session)
                                            : base(session, "SyncJobDetail", "Id", RecordTypeEnum.SyncJobDetail, true)
        {
        }

    }
}
