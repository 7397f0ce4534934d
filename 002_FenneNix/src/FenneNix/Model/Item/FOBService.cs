/*
 * Binds FOB records to the FOB table, keyed by FOBID, with no extra behavior.
 */
namespace FenneNix
{
    public class FOBService : DataServiceAttributes<FOB>
    {
        #region Constructors
        public FOBService(SessionInfo session) : base(session, "FOB", "FOBID", RecordTypeEnum.FOB, true) { }
        #endregion
    }
}
