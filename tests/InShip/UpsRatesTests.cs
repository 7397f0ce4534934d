using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // UPS rates and time in transit (Upsrates, which 002's ShippingRateEstimator calls): the licence gate, and behind it
    // the ShipmentQuery engine posting the SOAP request to the account's server and reading the reply.
    public class UpsRatesTests
    {
        private const string Soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>";
        private const string SoapEnd = "</soapenv:Body></soapenv:Envelope>";

        [Fact]
        public void GetRatesAndShippingTime_WithoutLicense_AreRefusedBeforeAnyRequest()
        {
            using (var server = new CarrierServer())
            {
                var rates = new Upsrates();
                rates.UPSAccount.Server = server.Url + "Rate";
                Assert.Equal(LicenseHelper.NoLicenseCode, Assert.Throws<InShipUpsratesException>(() => rates.GetRates()).Code);
                Assert.Throws<InShipUpsratesException>(() => rates.GetShippingTime());
                Assert.Equal("", server.LastMethod);
            }
        }

        private static ShipmentQuery NewEngine(CarrierServer server, string service)
        {
            var engine = new ShipmentQuery(null, new object());
            var account = new CookieEntry();
            account.SetName("ACCESSKEY1");
            account.SetExpires("upsuser");
            account.SetDomain("secret");
            account.SetValue("A1B2C3");
            account.SetCookiePath(server.Url + service);
            engine.SetCredentials(account);
            engine.ShipFromAddress.SetCity("Chicago");
            engine.ShipFromAddress.SetState("IL");
            engine.ShipFromAddress.SetZipCode("60601");
            engine.ShipToAddress.SetCity("Beverly Hills");
            engine.ShipToAddress.SetState("CA");
            engine.ShipToAddress.SetZipCode("90210");
            return engine;
        }

        private static string RatedShipment(string code, string transport, string options, string total, string days)
        {
            return "<rate:RatedShipment><rate:Service><rate:Code>" + code + "</rate:Code></rate:Service>" +
                "<rate:TransportationCharges><rate:CurrencyCode>USD</rate:CurrencyCode><rate:MonetaryValue>" + transport + "</rate:MonetaryValue></rate:TransportationCharges>" +
                "<rate:ServiceOptionsCharges><rate:CurrencyCode>USD</rate:CurrencyCode><rate:MonetaryValue>" + options + "</rate:MonetaryValue></rate:ServiceOptionsCharges>" +
                "<rate:TotalCharges><rate:CurrencyCode>USD</rate:CurrencyCode><rate:MonetaryValue>" + total + "</rate:MonetaryValue></rate:TotalCharges>" +
                "<rate:GuaranteedDelivery><rate:BusinessDaysInTransit>" + days + "</rate:BusinessDaysInTransit></rate:GuaranteedDelivery>" +
                "</rate:RatedShipment>";
        }

        [Fact]
        public void Rate_ShopRequestBuiltAndEveryServiceParsed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = Soap + "<rate:RateResponse xmlns:rate=\"http://www.ups.com/XMLSchema/XOLTWS/Rate/v1.1\">" +
                    "<common:Response xmlns:common=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\"><common:ResponseStatus>" +
                    "<common:Code>1</common:Code><common:Description>Success</common:Description></common:ResponseStatus></common:Response>" +
                    RatedShipment("03", "14.10", "0.00", "14.10", "5") + RatedShipment("01", "61.25", "2.50", "63.75", "1") +
                    "</rate:RateResponse>" + SoapEnd;
                var engine = NewEngine(server, "Rate");
                var package = new ExportRecord();
                package.SetDefaultFormat("4.5");
                engine.Packages.Add(package);
                engine.GetDestinationLabel((int)UpsratesCustomerTypes.ctOccasional);   // as 002's estimator sets it

                engine.GetShipToCountry();

                Assert.Equal("POST", server.LastMethod);
                Assert.Equal("/Rate", server.LastPath);
                string request = server.LastBody;
                Assert.Contains("<RateRequest xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/Rate/v1.1\">", request);
                Assert.Contains("<Username>upsuser</Username>", request);
                Assert.Contains("<AccessLicenseNumber>ACCESSKEY1</AccessLicenseNumber>", request);
                Assert.Contains("<RequestOption>Shop</RequestOption>", request);
                Assert.Contains("<CustomerClassification>\r\n<Code>53</Code>", request);
                Assert.Contains("<ShipperNumber>A1B2C3</ShipperNumber>", request);
                Assert.Contains("<PostalCode>90210</PostalCode>", request);
                Assert.Contains("<Weight>4.5</Weight>", request);
                Assert.NotNull(System.Xml.Linq.XDocument.Parse(request));

                var services = new ServiceDetailList(engine.GetPackages(), true);
                Assert.Equal(2, services.Count);
                Assert.Equal("UPS Ground", services[0].ServiceTypeDescription);
                Assert.Equal("14.10", services[0].ListNetCharge);
                Assert.Equal("5", services[0].TransitTime);
                Assert.Equal(UpsRequest.GetServiceName(40), services[1].ServiceTypeDescription);
                Assert.Equal("61.25", services[1].ListBaseCharge);
                Assert.Equal("2.50", services[1].ListTotalSurcharge);
                Assert.Equal("63.75", services[1].ListNetCharge);
            }
        }

        [Fact]
        public void TimeInTransit_RequestBuiltAndArrivalsParsed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = Soap + "<tnt:TimeInTransitResponse xmlns:tnt=\"http://www.ups.com/XMLSchema/XOLTWS/tnt/v1.0\">" +
                    "<common:Response xmlns:common=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\"><common:ResponseStatus>" +
                    "<common:Code>1</common:Code></common:ResponseStatus></common:Response>" +
                    "<tnt:TransitResponse><tnt:PickupDate>20261211</tnt:PickupDate>" +
                    "<tnt:ServiceSummary><tnt:Service><tnt:Code>GND</tnt:Code><tnt:Description>UPS Ground</tnt:Description></tnt:Service>" +
                    "<tnt:GuaranteedIndicator/><tnt:EstimatedArrival><tnt:Arrival><tnt:Date>20261217</tnt:Date><tnt:Time>230000</tnt:Time></tnt:Arrival>" +
                    "<tnt:BusinessDaysInTransit>4</tnt:BusinessDaysInTransit><tnt:DayOfWeek>THU</tnt:DayOfWeek></tnt:EstimatedArrival></tnt:ServiceSummary>" +
                    "<tnt:ServiceSummary><tnt:Service><tnt:Code>1DA</tnt:Code><tnt:Description>UPS Next Day Air</tnt:Description></tnt:Service>" +
                    "<tnt:EstimatedArrival><tnt:Arrival><tnt:Date>20261212</tnt:Date><tnt:Time>103000</tnt:Time></tnt:Arrival>" +
                    "<tnt:BusinessDaysInTransit>1</tnt:BusinessDaysInTransit><tnt:DayOfWeek>FRI</tnt:DayOfWeek></tnt:EstimatedArrival></tnt:ServiceSummary>" +
                    "</tnt:TransitResponse></tnt:TimeInTransitResponse>" + SoapEnd;
                var engine = NewEngine(server, "TimeInTransit");
                engine.SetShipmentWeight("4.5");

                engine.GetShipToPostalCode();

                string request = server.LastBody;
                Assert.Equal("/TimeInTransit", server.LastPath);
                Assert.Contains("<TimeInTransitRequest xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/tnt/v1.0\">", request);
                Assert.Contains("<PostalCode>60601</PostalCode>", request);
                Assert.Contains("<Weight>4.5</Weight>", request);

                var services = new ServiceDetailList(engine.GetPackages(), true);
                Assert.Equal(2, services.Count);
                Assert.Equal("UPS Ground", services[0].ServiceTypeDescription);
                Assert.Equal("20261217", services[0].DeliveryDate);
                Assert.Equal(4, services[0].BusinessDays);
                Assert.Equal("True", services[0].GuaranteedDescription);
                Assert.Equal("UPS Next Day Air", services[1].ServiceTypeDescription);
                Assert.Equal("FRI", services[1].DeliveryDay);
                Assert.Equal("False", services[1].GuaranteedDescription);
            }
        }

        [Fact]
        public void TimeInTransit_CandidateAddressesListed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = Soap + "<tnt:TimeInTransitResponse xmlns:tnt=\"http://www.ups.com/XMLSchema/XOLTWS/tnt/v1.0\">" +
                    "<tnt:CandidateResponse><tnt:ShipToList><tnt:Candidate><tnt:AddressKeyFormat><tnt:PoliticalDivision2>SPRINGFIELD</tnt:PoliticalDivision2>" +
                    "<tnt:PoliticalDivision1>IL</tnt:PoliticalDivision1></tnt:AddressKeyFormat></tnt:Candidate></tnt:ShipToList>" +
                    "</tnt:CandidateResponse></tnt:TimeInTransitResponse>" + SoapEnd;
                var engine = NewEngine(server, "TimeInTransit");

                engine.GetShipToPostalCode();

                Assert.Equal("SPRINGFIELD, IL", engine.GetRawPayload());
            }
        }

        [Fact]
        public void Rate_CarrierFaultBecomesError()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = Soap + "<soapenv:Fault><faultcode>Client</faultcode><faultstring>An exception has been raised as a result of client data.</faultstring>" +
                    "<detail><err:Errors xmlns:err=\"http://www.ups.com/XMLSchema/XOLTWS/Error/v1.1\"><err:ErrorDetail><err:Severity>Hard</err:Severity>" +
                    "<err:PrimaryErrorCode><err:Code>250003</err:Code><err:Description>Invalid Access License number</err:Description></err:PrimaryErrorCode>" +
                    "</err:ErrorDetail></err:Errors></detail></soapenv:Fault>" + SoapEnd;
                var engine = NewEngine(server, "Rate");
                engine.Packages.Add(new ExportRecord());

                var ex = Assert.Throws<EngineException>(() => engine.GetShipToCountry());
                Assert.Equal(527, ex.Code);
                Assert.Contains("[250003] Invalid Access License number", ex.Message);
            }
        }
    }
}
