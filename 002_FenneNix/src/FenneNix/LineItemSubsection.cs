/*
 * A form subsection that also records which line-item record type it shows.
 */
namespace FenneNix
{
    public class LineItemSubsection : FormSubSection
    {
        public RecordTypeEnum LineItemType { get; set; }
        public LineItemSubsection()
        {
        }
    }
}
