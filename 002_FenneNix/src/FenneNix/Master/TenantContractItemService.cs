/*
 * Binds TenantContractItem records to the TenantContractItem table, with key column Id and no
 * extra members.
 */
namespace FenneNix.Master
{
    public class TenantContractItemService : DataServiceNonFields<TenantContractItem>
    {
        public TenantContractItemService() : base(null, "TenantContractItem", "Id", true) { }

    }
}
