/*
 * A flat record whose properties are bound by NCColumn attributes to differently named source
 * columns. Its display hint uses EntityId, not Id, as the picked value.
 */
namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "EntityId", TextProperty = "Name")]
    public class CustomerOrVendor : IAORecord 
    {

        /// <summary>
        /// Id is skipped when loading, so it keeps its default value after a load.
        /// </summary>
        [NCExcludeFromLoad]
        public int Id { get; set; }

        [NCColumn("TranTypeID")]
        public RecordTypeEnum RecordType { get; set; }
        public string Name { get; set; }

        [NCColumn("NameID")]
        public int EntityId { get; set; }

        [NCColumn("RelatedEntityRefPhone")]
        public string Phone { get; set; }

        [NCColumn("RelatedEntityRefEmail")]
        public string Email { get; set; }
    }
}
