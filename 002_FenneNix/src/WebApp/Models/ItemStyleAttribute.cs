/*
 * Data service for ItemStyleAttribute rows in tblStyleAttributes, keyed by Id, with base behaviour
 * only.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace FenneNix
{
    public class ItemStyleAttributeService : DataServiceAttributes<ItemStyleAttribute>
    {
        public ItemStyleAttributeService(SessionInfo session) : base(session, "tblStyleAttributes", "Id", RecordTypeEnum.ItemStyleAttribute, true) { }
    }
}
