using nsoftware.InPay;
using PaymentGateway;
using Stubs.Services;
using Xunit;

namespace Tests.InPay {
	// eCheck debit through the Echeck engine (PaymentGatewayClient) against an AIM gateway stand-in, behind the
	// licence check: the request is built from the gateway's field table, posted, and the delimited answer parsed.
	public class EcheckGatewayTests {
		private static PaymentGatewayClient Debit(AimGatewayStandIn gateway, string routing, string amount) {
			PaymentGatewayClient client = new PaymentGatewayClient(null, new object());
			client.SetGatewayCode((int)EcheckGateways.gwAuthorizeNet);
			((PaymentGatewayBase)client).FindNameOnCard(gateway.Url);
			((PaymentGatewayBase)client).FindAuthCode("merchant");
			((PaymentGatewayBase)client).FindCardType("secret");
			client.SetAccountInfo(new BankAccount(routing, "000123456789", 0, 0, "First Bank", "Jane Doe"));
			client.FindTerminalId(amount);
			client.SubmitSale();
			return client;
		}

		[Fact]
		public void Echeck_without_key_refuses_before_any_request() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				Echeck echeck = new Echeck();
				echeck.Gateway = EcheckGateways.gwAuthorizeNet;
				echeck.GatewayURL = gateway.Url;
				echeck.TransactionAmount = "10.00";
				Assert.Throws<InPayEcheckException>(() => echeck.Authorize());
				Assert.Equal(0, gateway.Requests);
			}
		}

		[Fact]
		public void An_approved_debit_sends_the_bank_fields_and_reads_the_answer() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				CustomerDataFields response = Debit(gateway, "011000015", "10.00").GetResponseValues();
				Assert.Equal("011000015", gateway.LastRequest["x_bank_aba_code"]);
				Assert.Equal("000123456789", gateway.LastRequest["x_bank_acct_num"]);
				Assert.Equal("Jane Doe", gateway.LastRequest["x_bank_acct_name"]);
				Assert.Equal("CHECKING", gateway.LastRequest["x_bank_acct_type"]);
				Assert.Equal("ECHECK", gateway.LastRequest["x_Method"]);
				Assert.Equal("AUTH_CAPTURE", gateway.LastRequest["x_type"]);
				Assert.True(response.IsApproved());
				Assert.Equal("1", response.GetResultCode());
				Assert.Equal("This transaction has been approved.", response.GetResponseText());
				Assert.Equal("1000", response.GetTransactionId());
				Assert.Equal("A1000", response.GetAuthCode());
			}
		}

		[Fact]
		public void A_declined_debit_is_not_approved_and_keeps_the_reason() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				CustomerDataFields response = Debit(gateway, "011000015", "5000.00").GetResponseValues();
				Assert.False(response.IsApproved());
				Assert.Equal("2", response.GetResultCode());
				Assert.Equal("This transaction has been declined.", response.GetResponseText());
			}
		}

		[Fact]
		public void A_malformed_request_is_rejected_before_it_is_sent() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				EngineException amount = Assert.Throws<EngineException>(() => Debit(gateway, "011000015", "1000"));
				Assert.Equal(511, amount.GetCode());
				PaymentGatewayClient client = new PaymentGatewayClient(null, new object());
				Assert.Equal(510, Assert.Throws<EngineException>(() => client.SubmitSale()).GetCode());
				Assert.Equal(0, gateway.Requests);
			}
		}

		[Fact]
		public void A_qbms_debit_sends_its_client_time_as_date_T_time() {
			using (CardGatewayStandIn gateway = new CardGatewayStandIn(CardGatewayStandIn.Format.Qbms)) {
				PaymentGatewayClient client = new PaymentGatewayClient(null, new object());
				client.SetGatewayCode(61);
				((PaymentGatewayBase)client).FindNameOnCard(gateway.Url);
				((PaymentGatewayBase)client).FindAuthCode("merchant");
				((PaymentGatewayBase)client).FindCardType("secret");
				client.SetAccountInfo(new BankAccount("011000015", "000123456789", 0, 0, "First Bank", "Jane Doe"));
				client.GetResponseValue("T-77");
				client.FindTerminalId("25.00");
				client.SubmitSale();
				Assert.Matches(@"<ClientDateTime>\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}</ClientDateTime>", gateway.LastBody);
			}
		}
	
		[Fact]
		public void A_sterling_debit_the_gateway_fails_without_an_error_page_throws() {
			using (Tests.InShip.CarrierServer gateway = new Tests.InShip.CarrierServer()) {
				gateway.ReplyStatus = 503;
				PaymentGatewayClient client = new PaymentGatewayClient(null, new object());
				client.SetGatewayCode(45);
				((PaymentGatewayBase)client).FindNameOnCard(gateway.Url);
				((PaymentGatewayBase)client).FindAuthCode("merchant");
				client.SetAccountInfo(new BankAccount("011000015", "000123456789", 0, 0, "First Bank", "Jane Doe"));
				client.GetResponseValue("ORDER-1");
				client.FindTerminalId("25.00");
				Assert.Throws<EngineException>(() => client.SubmitSale());
			}
		}

		[Theory]
		[InlineData(6, CardGatewayStandIn.Format.PayflowPro, "V5000")]
		[InlineData(7, CardGatewayStandIn.Format.USAePay, "5000")]
		[InlineData(67, CardGatewayStandIn.Format.BluePay, "5000")]
		public void Other_program_gateways_debit_and_decline(int code, CardGatewayStandIn.Format format, string approvedId) {
			using (CardGatewayStandIn gateway = new CardGatewayStandIn(format)) {
				PaymentGatewayClient client = new PaymentGatewayClient(null, new object());
				client.SetGatewayCode(code);
				((PaymentGatewayBase)client).FindNameOnCard(gateway.Url);
				((PaymentGatewayBase)client).FindAuthCode("merchant");
				((PaymentGatewayBase)client).FindCardType("secret");
				client.SetAccountInfo(new BankAccount("011000015", "000123456789", 0, 0, "First Bank", "Jane Doe"));
				client.FindTerminalId("25.00");
				client.SubmitSale();
				Assert.Contains("011000015", gateway.LastBody);
				Assert.True(client.GetResponseValues().IsApproved());
				Assert.Equal(approvedId, client.GetResponseValues().GetTransactionId());
				client.FindTerminalId("2500.00");
				client.SubmitSale();
				Assert.False(client.GetResponseValues().IsApproved());
			}
		}
}
}
