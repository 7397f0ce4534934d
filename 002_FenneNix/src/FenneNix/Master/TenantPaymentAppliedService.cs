/*
 * Binds TenantPaymentApplied records to the TenantPaymentApplied table, with key column Id and no
 * extra members.
 */
namespace FenneNix.Master
{
    public class TenantPaymentAppliedService : DataServiceNonFields<TenantPaymentApplied>
    {
        public TenantPaymentAppliedService() : base(null, "TenantPaymentApplied", "Id", true) { }

    }
}
