namespace FenneNix
{
   /// <summary>
   /// Line items live in tblPOItem, keyed by POICntr.
   /// </summary>
   public class PurchaseOrderLineItemService : DataServiceAttributes<PurchaseOrderLineItem>
   {
      public PurchaseOrderLineItemService(SessionInfo session)
         : base(session, "tblPOItem", "POICntr", RecordTypeEnum.PurchaseOrderLineItem, true)
      {
      }
   }
}
