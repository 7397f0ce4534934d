/*
 * Binds UtilityHealth records to the UtilityHealth table, with key column Id and no extra members.
 */
namespace FenneNix.Master
{
    public class UtilityHealthService : DataServiceNonFields<UtilityHealth>
    {
        public UtilityHealthService() : base(null, "UtilityHealth", "Id", true) { }

    }
}
