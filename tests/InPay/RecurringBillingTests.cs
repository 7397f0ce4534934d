using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using nsoftware.InPay;
using PaymentGateway;
using Stubs.Services;
using Tests.InShip;
using Xunit;

namespace Tests.InPay {
	// Recurring billing through the Recurringbilling engine (GatewayRequest), behind the licence check, against an
	// ARB-style XML stand-in: create, cancel, and a declined schedule; a LinkPoint order over SSL.
	public class RecurringBillingTests {
		private static GatewayRequest Engine(string url, string amount, int gateway = (int)RecurringbillingGateways.gwAuthorizeNet) {
			GatewayRequest engine = new GatewayRequest(null, new object());
			engine.SetGatewayCode(gateway);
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

		// LinkPoint: the order XML over SSL to the URL's host and port (a gateway here with the FTP stand-in's
		// certificate; on a given port, the URL names none), one answer, then the connection closed; returns the
		// order the gateway got
		private static string SendToLinkPoint(GatewayRequest engine, string answer, int port = 0) {
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			string order = null;
			Thread gateway = new Thread(() => {
				try {
					using (TcpClient client = listener.AcceptTcpClient())
					using (SslStream ssl = new SslStream(client.GetStream())) {
						ssl.AuthenticateAsServer(FtpStandIn.TestCertificate(), false, System.Security.Authentication.SslProtocols.Tls12, false);
						StringBuilder text = new StringBuilder();
						byte[] chunk = new byte[4096];
						int read;
						while (!text.ToString().Contains("</order>") && (read = ssl.Read(chunk, 0, chunk.Length)) > 0)
							text.Append(Encoding.UTF8.GetString(chunk, 0, read));
						order = text.ToString();
						byte[] bytes = Encoding.UTF8.GetBytes(answer);
						ssl.Write(bytes, 0, bytes.Length);
					}
				}
				catch (SocketException) { } catch (IOException) { } catch (System.Security.Authentication.AuthenticationException) { }
			}) { IsBackground = true };
			gateway.Start();
			((PaymentGatewayBase)engine).FindNameOnCard("https://127.0.0.1" + (port == 0 ? ":" + ((IPEndPoint)listener.LocalEndpoint).Port : ""));
			engine.MM(new Certificate("*").Unwrap());
			try { engine.SubmitCapture(); }
			finally { listener.Stop(); gateway.Join(5000); }
			return order;
		}

		[Fact]
		public void A_linkpoint_order_goes_to_the_host_and_port_of_its_url_with_its_shipping_address() {
			GatewayRequest engine = Engine("", "9.99", (int)RecurringbillingGateways.gwLinkPoint);
			ContactInfo shipTo = new ContactInfo();
			shipTo.SetName("Jane Doe");
			shipTo.SetAddress("2 Dock Rd");
			shipTo.SetCity("Portland");
			engine.SetRecurring(shipTo);
			string order = SendToLinkPoint(engine, "<r_approved>APPROVED</r_approved><r_error></r_error>");
			Assert.Contains("<chargetotal>9.99</chargetotal>", order);
			Assert.True(engine.Check().IsApproved());
			System.Xml.XmlDocument sent = new System.Xml.XmlDocument();
			sent.LoadXml(order);
			Assert.Equal("Jane Doe2 Dock RdPortland", sent.SelectSingleNode("/order/shipping")?.InnerText);
			Assert.Null(sent.SelectSingleNode("/order/city"));
		}

		[Fact]
		public void A_linkpoint_url_without_a_port_goes_to_the_default_port() {
			GatewayRequest engine = Engine("", "9.99", (int)RecurringbillingGateways.gwLinkPoint);
			string order = SendToLinkPoint(engine, "<r_approved>APPROVED</r_approved><r_error></r_error>", 1129);
			Assert.Contains("<chargetotal>9.99</chargetotal>", order);
			Assert.True(engine.Check().IsApproved());
		}

		[Fact]
		public void A_catalog_profile_sends_no_placeholder_fields() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<interface_driver/>";
				GatewayRequest engine = Engine(gateway.Url, "9.99", 31);
				ContactInfo shipTo = new ContactInfo();
				shipTo.SetName("Jane Doe");
				shipTo.SetAddress("2 Dock Rd");
				engine.SetRecurring(shipTo);
				engine.SubmitCapture();
				System.Xml.XmlDocument sent = new System.Xml.XmlDocument();
				sent.LoadXml(gateway.LastBody);
				Assert.Equal("2 Dock Rd", sent.SelectSingleNode("//inputs/shipaddr1")?.InnerText);
				Assert.Empty(sent.GetElementsByTagName("NULL"));
			}
		}

		[Fact]
		public void An_order_form_carries_a_customer_name_with_an_ampersand_as_its_text() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<EngineDocList/>";
				GatewayRequest engine = Engine(gateway.Url, "999", 21);
				Customer customer = new Customer();
				customer.SetFirstName("Jones & Sons");
				customer.SetAddress("1 Main St");
				engine.SetBillingInfo(customer);
				engine.SubmitCapture();
				System.Xml.XmlDocument sent = new System.Xml.XmlDocument();
				sent.LoadXml(gateway.LastBody);
				Assert.Equal("Jones & Sons", sent.SelectSingleNode("//BillTo/Location/Address/FirstName").InnerText);
			}
		}

		[Fact]
		public void A_stored_card_request_gives_its_credentials_their_namespace() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<Envelope><Body><Reply><Result/></Reply></Body></Envelope>";
				GatewayRequest engine = Engine(gateway.Url, "9.99", 88);
				engine.SubmitCapture();
				System.Xml.XmlDocument sent = new System.Xml.XmlDocument();
				sent.LoadXml(gateway.LastBody);
				System.Xml.XmlNode user = sent.GetElementsByTagName("UserName")[0];
				Assert.Equal("http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions", user.NamespaceURI);
				Assert.Equal("merchant", user.InnerText);
			}
		}

		[Fact]
		public void A_cim_shipping_address_read_back_keeps_its_id() {
			using (CarrierServer gateway = new CarrierServer()) {
				gateway.ReplyBody = "<getCustomerShippingAddressResponse><messages><resultCode>Ok</resultCode></messages>"
					+ "<address><firstName>Jane</firstName><lastName>Doe</lastName><city>Portland</city><customerAddressId>900</customerAddressId></address>"
					+ "</getCustomerShippingAddressResponse>";
				GatewayRequest engine = Engine(gateway.Url, "9.99", 85);
				engine.Config("AuthNetCIMRequestType=2");
				engine.Config("AuthNetCIMShippingAddressId=900");
				engine.SetVoidReference("500");
				Assert.Equal("getCustomerShippingAddressRequest", new System.Xml.XmlDocument { InnerXml = gateway.LastBody }.DocumentElement.LocalName);
				Assert.Equal("900", engine.Config("AuthNetCIMShippingAddressId"));
			}
		}
	}
}
