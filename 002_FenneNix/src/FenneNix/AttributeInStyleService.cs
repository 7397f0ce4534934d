/*
 * Data service for AttributeInStyle records, bound to table tblStyleAttributes and keyed by its Id
 * column.
 */
using System.Web;

namespace FenneNix
{
    public class AttributeInStyleService : DataServiceAttributes<AttributeInStyle>
    {
        public AttributeInStyleService(SessionInfo session)
            : base(session, "tblStyleAttributes", "Id", RecordTypeEnum.None, true)
        {
        }
    }
}
