using nsoftware.InPay;
using PaymentGateway;
using Stubs.Services;
using Xunit;

namespace Tests.Standins
{
    // A card sale refunded and voided on each gateway 002 names besides Authorize.Net, through the Icharge engine behind its
    // licence check: the follow-up request names the sale's transaction in the gateway's own field, and one naming a
    // transaction the gateway never approved is declined.
    public class CardFollowUpTests
    {
        [Theory]
        [InlineData(6, CardGatewayStandIn.Format.PayflowPro)]
        [InlineData(7, CardGatewayStandIn.Format.USAePay)]
        [InlineData(61, CardGatewayStandIn.Format.Qbms)]
        [InlineData(67, CardGatewayStandIn.Format.BluePay)]
        public void Sale_IsRefundedAndVoided_UnknownTransactionDeclined(int code, CardGatewayStandIn.Format format)
        {
            using (var gateway = new CardGatewayStandIn(format))
            {
                var engine = new ErrorForwardingWriter(null, new object());
                engine.SetGatewayCode(code);
                ((PaymentGatewayBase)engine).FindNameOnCard(gateway.Url);
                ((PaymentGatewayBase)engine).FindAuthCode("merchant");
                engine.FindCardType("secret");
                engine.SetCardData(new CardEntry("4111111111111111", 12, 30));
                engine.FindHashSecret("T-77");  // the request id QBMS and PayflowPro require
                engine.FindCurrencyCode("40.00");
                engine.Sale();
                string sale = engine.GetEncodedResponse().GetTransactionId();
                Assert.True(engine.GetEncodedResponse().IsApproved());

                engine.Refund(sale, "15.00");
                Assert.Contains(sale, gateway.LastBody);
                Assert.True(engine.GetEncodedResponse().IsApproved());
                engine.Void(sale);
                Assert.True(engine.GetEncodedResponse().IsApproved());
                engine.Refund("9" + sale, "15.00");
                Assert.False(engine.GetEncodedResponse().IsApproved());
            }
        }
    }
}
