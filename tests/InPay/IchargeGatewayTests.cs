using nsoftware.InPay;
using PaymentGateway;
using Stubs.Services;
using Tests.InShip;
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
	
		[Fact]
		public void AuthorizeNet_decline_refund_and_void_are_built_and_read() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				ErrorForwardingWriter engine = Engine(1, gateway.Url);
				engine.FindCurrencyCode("5000.00");
				engine.Sale();
				Assert.False(engine.GetEncodedResponse().IsApproved());
				Assert.Equal("This transaction has been declined.", engine.GetEncodedResponse().GetResponseText());

				engine.Refund("2149186848", "1.00");
				Assert.Equal("CREDIT", gateway.LastRequest["x_type"]);
				Assert.Equal("2149186848", gateway.LastRequest["x_trans_id"]);
				Assert.Equal("1.00", gateway.LastRequest["x_amount"]);
				Assert.True(engine.GetEncodedResponse().IsApproved());

				engine.Void("2149186848");
				Assert.Equal("VOID", gateway.LastRequest["x_type"]);
				Assert.Equal("2149186848", gateway.LastRequest["x_trans_id"]);
			}
		}

		[Fact]
		public void A_user_id_setting_is_kept_and_not_sent_as_an_original_transaction_id() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				ErrorForwardingWriter engine = Engine(1, gateway.Url);
				engine.Config("UserId=merchant7");
				Assert.Equal("merchant7", engine.Config("UserId"));
				engine.FindCurrencyCode("10.00");
				engine.Sale();
				Assert.Null(gateway.LastRequest["x_trans_id"]);
			}
		}

		[Fact]
		public void AuthorizeNet_sale_sends_the_apple_pay_data_it_was_given() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				ErrorForwardingWriter engine = Engine(1, gateway.Url);
				engine.Config("ApplePayData=eyJkYXRhIjoiQUJDIn0=");
				Assert.Equal("eyJkYXRhIjoiQUJDIn0=", engine.Config("ApplePayData"));
				engine.FindCurrencyCode("10.00");
				engine.Sale();
				Assert.Equal("eyJkYXRhIjoiQUJDIn0=", gateway.LastRequest["x_opaque_data_value"]);
				Assert.Equal("COMMON.APPLE.INAPP.PAYMENT", gateway.LastRequest["x_opaque_data_descriptor"]);
			}
		}

		[Fact]
		public void A_malformed_card_request_is_rejected_before_it_is_sent() {
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				ErrorForwardingWriter engine = Engine(1, gateway.Url);
				engine.FindCurrencyCode("1000");
				Assert.Equal(511, Assert.Throws<EngineException>(() => engine.Sale()).GetCode());
				ErrorForwardingWriter noGateway = new ErrorForwardingWriter(null, new object());
				Assert.Equal(510, Assert.Throws<EngineException>(() => noGateway.Sale()).GetCode());
				Assert.Equal(0, gateway.Requests);
			}
		}

		[Theory]
		[InlineData(6, CardGatewayStandIn.Format.PayflowPro, "V5000", "V5001")]
		[InlineData(7, CardGatewayStandIn.Format.USAePay, "5000", "5001")]
		[InlineData(61, CardGatewayStandIn.Format.Qbms, "Q5000", "Q5001")]
		[InlineData(67, CardGatewayStandIn.Format.BluePay, "5000", "5001")]
		public void Other_program_gateways_approve_and_decline(int code, CardGatewayStandIn.Format format, string approvedId, string declinedId) {
			using (CardGatewayStandIn gateway = new CardGatewayStandIn(format)) {
				ErrorForwardingWriter engine = Engine(code, gateway.Url);
				engine.FindHashSecret("T-77");
				engine.FindCurrencyCode("25.00");
				engine.Sale();
				Assert.Contains("4111111111111111", gateway.LastBody);
				Assert.True(engine.GetEncodedResponse().IsApproved());
				Assert.Equal(approvedId, engine.GetEncodedResponse().GetTransactionId());
				engine.FindCurrencyCode("2500.00");
				engine.Sale();
				Assert.False(engine.GetEncodedResponse().IsApproved());
				Assert.Equal(declinedId, engine.GetEncodedResponse().GetTransactionId());
			}
		}

		[Fact]
		public void A_qbms_sale_sends_its_client_date_time_in_xml_form() {
			using (CardGatewayStandIn gateway = new CardGatewayStandIn(CardGatewayStandIn.Format.Qbms)) {
				ErrorForwardingWriter engine = Engine(61, gateway.Url);
				engine.FindHashSecret("T-77");
				engine.FindCurrencyCode("25.00");
				engine.Sale();
				Assert.Matches(@"<ClientDateTime>\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d</ClientDateTime>", gateway.LastBody);
			}
		}

		[Fact]
		public void A_cybersource_sale_sends_its_eci_as_the_commerce_indicator() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<soap:Envelope><soap:Body><nvpReply>decision=ACCEPT\nreasonCode=100</nvpReply></soap:Body></soap:Envelope>";
				ErrorForwardingWriter engine = Engine(37, gateway.Url);
				engine.SetEci("vbv");
				engine.FindCurrencyCode("10.00");
				engine.Sale();
				Assert.Contains("ccAuthService_commerceIndicator=vbv", gateway.LastBody);
			}
		}

		[Fact]
		public void A_level2_aggregate_goes_into_the_card_request() {
			Level2Data level2 = new Level2Data(null, new object());
			level2.SetPONumber("PO-77");
			level2.SetTaxAmount("0.80");
			level2.SetDutyAmount("1.25");
			level2.SetTaxExempt(2);
			using (AimGatewayStandIn gateway = new AimGatewayStandIn()) {
				ErrorForwardingWriter engine = Engine(1, gateway.Url);
				engine.FindNameOnCard(level2.ToXml());
				engine.FindCurrencyCode("10.80");
				engine.Sale();
				Assert.Equal("PO-77", gateway.LastRequest["x_po_num"]);
				Assert.Equal("0.80", gateway.LastRequest["x_tax"]);
				Assert.Equal("1.25", gateway.LastRequest["x_duty"]);
				Assert.Equal("FALSE", gateway.LastRequest["x_tax_exempt"]);
			}
		}

		[Fact]
		public void A_global_iris_sale_sends_its_3d_secure_values_only_when_set() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<response><result>00</result></response>";
				ErrorForwardingWriter engine = Engine(79, gateway.Url);
				CardEntry card = new CardEntry("4111111111111111", 12, 30);
				card.SetEntryDataSource(2);
				engine.SetCardData(card);
				engine.FindRequestValue("1234");
				engine.FindCurrencyCode("1000");
				engine.Sale();
				Assert.DoesNotContain("<mpi>", gateway.LastBody);
				engine.SetCavv("AAACAgSRBklmQCFgMpEGAAAAAAA=");
				engine.SetXid("Y2FyZGluYWxjb21tZXJjZWF1dGg=");
				engine.SetEci("5");
				engine.Sale();
				Assert.Contains("<mpi><cavv>AAACAgSRBklmQCFgMpEGAAAAAAA=</cavv><xid>Y2FyZGluYWxjb21tZXJjZWF1dGg=</xid><eci>5</eci></mpi>", gateway.LastBody);
			}
		}

		[Fact]
		public void A_sterling_sale_lists_its_level3_line_items() {
			Level3Payload level3 = new Level3Payload(null, new object());
			CustomerRecord item = new CustomerRecord();
			item.hp("Widget");
			item.SetCount(3);
			item.Gh("2.00");
			item.Gd("6.00");
			level3.GetItems().Add(item);
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<GATEWAYRESPONSE/>";
				ErrorForwardingWriter engine = Engine(45, gateway.Url);
				engine.FindHashSecret("ORDER-1");
				engine.FindAuthCode(level3.BuildXml());
				engine.FindCurrencyCode("6.00");
				engine.Sale();
				System.Xml.XmlDocument sent = new System.Xml.XmlDocument();
				sent.LoadXml(gateway.LastBody);
				System.Xml.XmlNode products = sent.GetElementsByTagName("LEVEL3PRODUCTS")[0];
				Assert.Equal("LEVEL3", products.ParentNode.Name);
				Assert.Equal("Widget", ((System.Xml.XmlElement)products).GetElementsByTagName("ITEMNAME")[0].InnerText);
			}
		}

		[Fact]
		public void A_sterling_sale_the_gateway_fails_without_an_error_page_throws() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyStatus = 503;
				ErrorForwardingWriter engine = Engine(45, gateway.Url);
				engine.FindHashSecret("ORDER-1");
				engine.FindCurrencyCode("6.00");
				Assert.Throws<EngineException>(() => engine.Sale());
			}
		}

		[Fact]
		public void A_gift_card_balance_inquiry_is_sent_by_sale() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<TransactionResult><Transaction_Approved>true</Transaction_Approved><TransarmorToken/><CurrentBalance>25.00</CurrentBalance></TransactionResult>";
				ErrorForwardingWriter engine = Engine(13, gateway.Url);
				Customer customer = new Customer();
				customer.SetFullName("Jane Doe");
				engine.SetAddressInfo(customer);
				engine.Config("HashSecret=secret");
				engine.Config("FDMSProcessGiftCard=True");
				engine.Config("FDMSGiftCardTransactionType=2");
				engine.FindCurrencyCode("10.00");
				engine.Sale();
				System.Xml.XmlDocument sent = new System.Xml.XmlDocument();
				sent.LoadXml(gateway.LastBody);
				Assert.Equal("86", sent.SelectSingleNode("/Transaction/Transaction_Type").InnerText);
				Assert.Equal("Gift", sent.SelectSingleNode("/Transaction/CardType").InnerText);
			}
		}
}
}
