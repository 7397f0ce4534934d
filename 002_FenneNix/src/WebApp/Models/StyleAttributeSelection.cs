/*
 * Data service for StyleAttributeSelection rows in tblAttributeSelection, keyed by AttrSelID.
 * StyleAttributeService uses it for inserts, updates, deletes and lists.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class StyleAttributeSelectionService : DataServiceAttributes<StyleAttributeSelection>
    {
        public StyleAttributeSelectionService(SessionInfo session) : base(session, "tblAttributeSelection", "AttrSelID", RecordTypeEnum.Attributes, true) { }
    }
}
