/*
 * Binds TenantInvoiceItem records to the TenantInvoiceItem table, with key column Id and no extra
 * members.
 */
namespace FenneNix.Master
{
    public class TenantInvoiceItemService : DataServiceNonFields<TenantInvoiceItem>
    {
        public TenantInvoiceItemService() : base(null, "TenantInvoiceItem", "Id", true) { }

    }
}
