/*
 * Purchase-order form of OrderLineItemDate; it only adds Id2, a property excluded from both load
 * and save.
 */
namespace FenneNix
{
    public class PurchaseOrderLineItemDate : OrderLineItemDate
    {
        public PurchaseOrderLineItemDate(){
        }
    
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public int Id2 { get; set; }
    }
}
