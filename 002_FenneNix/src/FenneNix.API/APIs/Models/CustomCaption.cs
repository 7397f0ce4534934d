/*
 * One caption that replaces a property's label, keyed by record type and property key.
 */
namespace FenneNix
{
    public class CustomCaption : IAORecord
    {
        public int Id { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public string PropertyKey { get; set; }
        public string Caption { get; set; }
    }

}
