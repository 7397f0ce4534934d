/*
 * Payment gateway kinds with fixed, gapped values; None is 0 but declared last.
 */
namespace FenneNix
{
    public enum PaymentGatewayTypeEnum
    {
        AuthorizeNet = 1,
        PayflowPro = 6,
        USAePay = 7,

        QuickbooksMerchantServices = 61,
        BluePay = 67,
        None = 0
    }
}
