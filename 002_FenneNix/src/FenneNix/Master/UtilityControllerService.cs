/*
 * Binds UtilityController records to the UtilityController table, with key column Id and no extra
 * members.
 */
namespace FenneNix.Master
{
    public class UtilityControllerService : DataServiceNonFields<UtilityController>
    {
        public UtilityControllerService() : base(null, "UtilityController", "Id", true) { }

    }
}
