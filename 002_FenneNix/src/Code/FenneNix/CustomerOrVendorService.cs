/*
 * Data service for CustomerOrVendor records. It reads from qryNames keyed on Id, and all of its
 * behavior comes from DataServiceAttributes.
 */
namespace FenneNix
{
    public class CustomerOrVendorService : DataServiceAttributes<CustomerOrVendor>
    {
        public CustomerOrVendorService(SessionInfo session) : base(session, "qryNames", "Id", RecordTypeEnum.CustomerOrVendor, true) { }
    }
}
