
/*
 * Data service for Class records, using table Class, key NCClassID and RecordTypeEnum.Class.
 */
namespace FenneNix
{
    public class ClassService : DataServiceAttributes<Class>
    {
        public ClassService(SessionInfo session) :
           base(session, "Class", "NCClassID", RecordTypeEnum.Class, true)
        {
        }
    }
}
