using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // UPS freight rates (Upsfreightrates): the licence gate, and behind it the FreightRateClient engine posting the
    // FreightRate v1.0 request and reading each rate line, the alerts and the total charge of the reply.
    public class UpsFreightRatesTests
    {
        private static string Rate(string code, string description, string value) =>
            "<freightRate:Rate><freightRate:Type><freightRate:Code>" + code + "</freightRate:Code><freightRate:Description>" +
            description + "</freightRate:Description></freightRate:Type><freightRate:Factor><freightRate:Value>" + value +
            "</freightRate:Value></freightRate:Factor></freightRate:Rate>";

        [Fact]
        public void FreightRate_RequestBuiltAndRateLinesParsed()
        {
            Assert.Throws<InShipUpsfreightratesException>(() => new Upsfreightrates().GetRates());
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<freightRate:FreightRateResponse xmlns:freightRate=\"http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0\" " +
                    "xmlns:common=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\"><common:Response><common:ResponseStatus>" +
                    "<common:Code>1</common:Code></common:ResponseStatus><common:Alert><common:Code>9369054</common:Code>" +
                    "<common:Description>User is not eligible for contract rates.</common:Description></common:Alert></common:Response>" +
                    Rate("LND_GROSS", "Gross charge", "412.60") + Rate("AFTR_DSCNT", "After discount", "350.25") +
                    "<freightRate:TotalShipmentCharge><freightRate:CurrencyCode>USD</freightRate:CurrencyCode>" +
                    "<freightRate:MonetaryValue>350.25</freightRate:MonetaryValue></freightRate:TotalShipmentCharge>" +
                    "</freightRate:FreightRateResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new FreightRateClient(null, new object());
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetExpires("upsuser");
                account.SetDomain("secret");
                account.SetCookiePath(server.Url + "FreightRate");
                engine.SetCredentials(account);

                engine.GetShipToAddress();

                Assert.Equal("/FreightRate", server.LastPath);
                Assert.Contains("<FreightRateRequest xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0\">", server.LastBody);
                Assert.Contains("<Service>\r\n<Code>308</Code>", server.LastBody);
                Assert.NotNull(System.Xml.Linq.XDocument.Parse(server.LastBody));
                var charges = new ChargeDetailList(((RateRequestBuilder)engine).GetPackages(), false);
                Assert.Equal(2, charges.Count);
                Assert.Equal("LND_GROSS", charges[0].Description);
                Assert.Equal("412.60", charges[0].Name);
                Assert.Equal("350.25", charges[1].Name);
                Assert.Equal("350.25", engine.GetRawPayload());
                Assert.Contains("Code: [9369054]", engine.Config("Warning"));
            }
        }

        [Fact]
        public void Reset_DropsEarlierEmailNotifications()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<freightRate:FreightRateResponse xmlns:freightRate=\"http://www.ups.com/XMLSchema/XOLTWS/FreightRate/v1.0\">" +
                    "</freightRate:FreightRateResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new FreightRateClient(null, new object());
                engine.GetCredentials().Add(new StatusRecord(1, "dock@example.com"));
                engine.Reset();
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetCookiePath(server.Url + "FreightRate");
                engine.SetCredentials(account);

                engine.GetShipToAddress();

                Assert.Equal("/FreightRate", server.LastPath);
                Assert.DoesNotContain("dock@example.com", server.LastBody);
            }
        }

        [Fact]
        public void FreightShip_ResetDropsThePickupOfTheLastShipment()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<freightShip:FreightShipResponse xmlns:freightShip=\"http://www.ups.com/XMLSchema/XOLTWS/FreightShip/v1.0\">" +
                    "<freightShip:ShipmentResults><freightShip:PickupRequestConfirmationNumber>PU42</freightShip:PickupRequestConfirmationNumber>" +
                    "</freightShip:ShipmentResults></freightShip:FreightShipResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new FreightShipment(null, new object());
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetValue("A1B2C3");
                account.SetCookiePath(server.Url + "FreightShip");
                engine.SetCredentials(account);
                var requester = new Address2();
                requester.SetPhone("Dock A");
                engine.SetRequester(requester);
                engine.Config("PickupEarliestTime=0800");
                engine.GetShipToAddress();
                Assert.Contains("<EarliestTimeReady>0800</EarliestTimeReady>", server.LastBody);
                Assert.Equal("PU42", engine.Config("PickupRequestConfirmationNumber"));

                engine.Reset();

                Assert.Equal("", engine.Config("PickupRequestConfirmationNumber"));
                Assert.Equal("", engine.Config("PickupEarliestTime"));
                account.SetValue("A1B2C3");
                account.SetCookiePath(server.Url + "FreightShip");
                engine.GetShipToAddress();
                Assert.DoesNotContain("PickupRequest>", server.LastBody);
            }
        }
    }
}
