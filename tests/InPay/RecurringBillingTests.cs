using nsoftware.InPay;
using PaymentGateway;
using Stubs.Services;
using Xunit;

namespace Tests.InPay {
	// Recurring billing through the Recurringbilling engine (GatewayRequest), behind the licence check, against an
	// ARB-style XML stand-in: create, cancel, and a declined schedule.
	public class RecurringBillingTests {
		private static GatewayRequest Engine(string url, string amount) {
			GatewayRequest engine = new GatewayRequest(null, new object());
			engine.SetGatewayCode((int)RecurringbillingGateways.gwAuthorizeNet);
			((PaymentGatewayBase)engine).FindNameOnCard(url);
			((PaymentGatewayBase)engine).FindAuthCode("merchant");
			engine.FindCardType("secret");
			engine.SetConnection(new CardEntry("4111111111111111", 12, 30));
			BillingAddress schedule = new BillingAddress();
			schedule.SetStartDate("01/01/2027");
			schedule.SetFrequency("1");
			schedule.SetFrequencyUnit("Months");
			schedule.SetAmount(amount);
			schedule.SetFirst(12);
			engine.SetCard(schedule);
			return engine;
		}

		[Fact]
		public void Recurringbilling_without_key_refuses() {
			Recurringbilling billing = new Recurringbilling();
			billing.Gateway = RecurringbillingGateways.gwAuthorizeNet;
			Assert.Throws<InPayRecurringbillingException>(() => billing.CreateSubscription());
			Assert.Throws<InPayRecurringbillingException>(() => billing.CancelSubscription("7000"));
		}

		[Fact]
		public void A_subscription_is_created_then_cancelled() {
			using (ArbGatewayStandIn gateway = new ArbGatewayStandIn()) {
				GatewayRequest engine = Engine(gateway.Url, "9.99");
				engine.SubmitCapture();
				Assert.Equal("ARBCreateSubscriptionRequest", gateway.LastRequest.DocumentElement.LocalName);
				Assert.Equal("9.99", gateway.LastRequest.GetElementsByTagName("amount")[0].InnerText);
				Assert.Equal("2027-01-01", gateway.LastRequest.GetElementsByTagName("startDate")[0].InnerText);
				CustomerFields response = engine.Check();
				Assert.True(response.IsApproved());
				Assert.Equal("7000", engine.GetResponseValue("/[1]/subscriptionId"));

				engine.SetInvoiceNumber2("7000");
				Assert.Equal("ARBCancelSubscriptionRequest", gateway.LastRequest.DocumentElement.LocalName);
				Assert.True(engine.Check().IsApproved());
				engine.SetInvoiceNumber2("7000");
				Assert.False(engine.Check().IsApproved());
			}
		}

		[Fact]
		public void A_declined_schedule_is_not_approved() {
			using (ArbGatewayStandIn gateway = new ArbGatewayStandIn()) {
				GatewayRequest engine = Engine(gateway.Url, "5000.00");
				engine.SubmitCapture();
				Assert.False(engine.Check().IsApproved());
			}
		}
	}
}
