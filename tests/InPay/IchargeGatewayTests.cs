using nsoftware.InPay;
using PaymentGateway;
using Xunit;

namespace Tests.InPay {
	// Card payments through the Icharge engine (ErrorForwardingWriter over GatewayRequestBuilder), behind the
	// licence check, against gateway stand-ins on 127.0.0.1.
	public class IchargeGatewayTests {
		private static ErrorForwardingWriter Engine(int gateway, string url) {
			ErrorForwardingWriter engine = new ErrorForwardingWriter(null, new object());
			engine.SetGatewayCode(gateway);
			((PaymentGatewayBase)engine).FindNameOnCard(url);
			((PaymentGatewayBase)engine).FindAuthCode("merchant");
			engine.FindCardType("secret");
			engine.SetCardData(new CardEntry("4111111111111111", 12, 30));
			return engine;
		}

		[Fact]
		public void Icharge_without_key_refuses_before_any_request() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				Icharge charge = new Icharge();
				charge.Gateway = IchargeGateways.gwAuthorizeNet;
				charge.GatewayURL = gateway.Url;
				charge.TransactionAmount = "10.00";
				Assert.Throws<InPayIchargeException>(() => charge.Sale());
				Assert.Throws<InPayIchargeException>(() => charge.Refund("1000", "1.00"));
				Assert.Equal(0, gateway.Requests);
			}
		}

		[Fact]
		public void AuthorizeNet_sale_is_approved_and_read() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				ErrorForwardingWriter engine = Engine(1, gateway.Url);
				engine.FindCurrencyCode("10.00");
				engine.Sale();
				Assert.Equal("4111111111111111", gateway.LastRequest["x_card_num"]);
				Assert.Equal("AUTH_CAPTURE", gateway.LastRequest["x_type"]);
				Assert.Equal("10.00", gateway.LastRequest["x_amount"]);
				CustomerDataFields response = engine.GetEncodedResponse();
				Assert.True(response.IsApproved());
				Assert.Equal("1000", response.GetTransactionId());
				Assert.Equal("A1000", response.GetAuthCode());
			}
		}
	}
}
