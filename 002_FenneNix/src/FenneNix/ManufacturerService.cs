/*
 * Data service for Manufacturer records, bound to the Manufacturers table with ManufacturerID as
 * key.
 */
namespace FenneNix
{

    public class ManufacturerService : DataServiceAttributes<Manufacturer>
    {
        public ManufacturerService(SessionInfo session)
            : base(session, "Manufacturers", "ManufacturerID", RecordTypeEnum.Manufacturer, true)
        {
        }
    }
}
