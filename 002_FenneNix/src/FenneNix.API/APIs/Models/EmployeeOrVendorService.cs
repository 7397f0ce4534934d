/*
 * Data service listing EmployeeOrVendor rows from the qryrptTimeNames query.
 */
namespace FenneNix
{
    public class EmployeeOrVendorService : DataServiceAttributes<EmployeeOrVendor>
    {
        public EmployeeOrVendorService(SessionInfo session) : base(session, "qryrptTimeNames", "Id", RecordTypeEnum.EmployeeOrVendor, true)
        {

        }
    }
}
