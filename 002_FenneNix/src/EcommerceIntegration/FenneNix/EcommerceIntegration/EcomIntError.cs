/*
 * Carries one integration error for an order or document. A new instance defaults to Critical
 * severity and the SalesOrder record type, so callers set only what differs.
 */
namespace FenneNix.EcommerceIntegration
{
    public class EcomIntError
    {
        public EcomIntError()
        {
            this.Severity = FenneNix.ValidationMessageSeverityEnum.Critical;
            this.TranType = RecordTypeEnum.SalesOrder;
        }
        public string OrderNumber { get; set; }
        public string Message { get; set; }
        public  ValidationMessageSeverityEnum Severity { get; set; }

        public int DocNo { get; set; }
        public RecordTypeEnum TranType { get; set; }
        
    }
}
