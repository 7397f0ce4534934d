/*
 * A name row for either an employee or a vendor. NameTypeID says which one it is, and NameID holds
 * the entity's id. Id is not loaded.
 */
namespace FenneNix
{
    [NCDisplayHint(ValueProperty ="EntityId", TextProperty ="Name")]
    public class EmployeeOrVendor : IAORecord
    {
        [NCExcludeFromLoad]
        public int Id { get; set; }


        [NCColumn("NameTypeID")]
        public RecordTypeEnum RecordType { get; set; }
        public string Name { get; set; }

        [NCColumn("NameID")]
        public int EntityId { get; set; }


    }
}
