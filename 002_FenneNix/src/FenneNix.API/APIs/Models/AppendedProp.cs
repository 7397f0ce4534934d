/*
 * Describes one property shown beside a parent property in a record type's layout, with label
 * visibility, orientation and display order.
 */
namespace FenneNix
{
    public class AppendedProp : IAORecord
    {
        public int Id { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public string ParentProperty { get; set; }
        public string AppendedProperty { get; set; }
        public bool ShowLabel { get; set; }
        public OrientationEnum Orientation { get; set; }
        public short DisplayOrder { get; set; }
    }
}
