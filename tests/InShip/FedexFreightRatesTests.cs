using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // FedEx freight rates (Fedexfreightrates): the licence gate, and behind it the RateRequestHandler engine refusing a
    // non-freight service before any request, then posting the freight RateRequest and reading the rated service.
    public class FedexFreightRatesTests
    {
        [Fact]
        public void FreightRate_ServiceCheckedRequestBuiltAndReplyParsed()
        {
            Assert.Throws<InShipFedexfreightratesException>(() => new Fedexfreightrates().GetRates());
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v10:RateReply xmlns:v10=\"http://fedex.com/ws/rate/v10\"><v10:HighestSeverity>SUCCESS</v10:HighestSeverity>" +
                    "<v10:Notifications><v10:Severity>SUCCESS</v10:Severity><v10:Code>0</v10:Code><v10:Message>OK</v10:Message></v10:Notifications>" +
                    "<v10:RateReplyDetails><v10:ServiceType>FEDEX_1_DAY_FREIGHT</v10:ServiceType><v10:RatedShipmentDetails><v10:ShipmentRateDetail>" +
                    "<v10:RateType>PAYOR_ACCOUNT_SHIPMENT</v10:RateType><v10:TotalNetCharge><v10:Currency>USD</v10:Currency>" +
                    "<v10:Amount>412.75</v10:Amount></v10:TotalNetCharge></v10:ShipmentRateDetail></v10:RatedShipmentDetails></v10:RateReplyDetails>" +
                    "</v10:RateReply></soapenv:Body></soapenv:Envelope>";
                var engine = new RateRequestHandler(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.packages.Add(new ExportRecord());

                Assert.Equal(528, Assert.Throws<EngineException>(() => engine.GetAlternateKey()).GetCode());
                Assert.Equal("", server.LastMethod);

                engine.ShipmentMode = 17;
                engine.GetAlternateKey();

                Assert.Contains("<ServiceType>FEDEX_1_DAY_FREIGHT</ServiceType>", server.LastBody);
                Assert.Contains("RateRequest", server.LastBody);
                var services = new ServiceDetailList(engine.RateReplies, true);
                Assert.Equal(1, services.Count);
                Assert.Equal("412.75", services[0].AccountNetCharge);
            }
        }

        [Fact]
        public void FreightRate_PayorMadeWithAccountNumberSendsIt()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v10:RateReply xmlns:v10=\"http://fedex.com/ws/rate/v10\"><v10:HighestSeverity>SUCCESS</v10:HighestSeverity>" +
                    "<v10:RateReplyDetails><v10:ServiceType>FEDEX_1_DAY_FREIGHT</v10:ServiceType></v10:RateReplyDetails>" +
                    "</v10:RateReply></soapenv:Body></soapenv:Envelope>";
                var engine = new RateRequestHandler(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.packages.Add(new ExportRecord());
                engine.ShipmentMode = 17;
                var payor = new PayorDetail((int)TPayorTypes.ptSender, "630081440", "US");
                engine.SetPayor(payor.Unwrap());

                engine.GetAlternateKey();

                Assert.Equal("630081440", payor.AccountNumber);
                Assert.Equal("", payor.Name);
                Assert.Contains("<AccountNumber>630081440</AccountNumber>", server.LastBody);
            }
        }

        [Fact]
        public void FreightRate_BillingStreetLinesSentInOrderWithTheAlternateBillingStreet()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v10:RateReply xmlns:v10=\"http://fedex.com/ws/rate/v10\"><v10:HighestSeverity>SUCCESS</v10:HighestSeverity>" +
                    "<v10:RateReplyDetails><v10:ServiceType>FEDEX_FREIGHT_PRIORITY</v10:ServiceType></v10:RateReplyDetails>" +
                    "</v10:RateReply></soapenv:Body></soapenv:Envelope>";
                var engine = new RateRequestHandler(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.packages.Add(new ExportRecord());
                engine.ShipmentMode = 30;
                var info = new FreightShipmentDetail { AccountNumber = "510087020", BillingAddress1 = "1 Main St", BillingAddress2 = "Suite 5",
                    AlternateBillingAccountNumber = "510087021", AlternateBillingStreetAddress = "9 Side Rd" };
                engine.SetAccountInfo(info.Unwrap());

                engine.GetAlternateKey();

                Assert.Equal("1 Main St", info.BillingAddress1);
                Assert.Contains("<StreetLines>1 Main St</StreetLines>\r\n<StreetLines>Suite 5</StreetLines>", server.LastBody);
                Assert.Contains("<StreetLines>9 Side Rd</StreetLines>", server.LastBody);
            }
        }

        [Fact]
        public void ShipmentInfoClonedAndChangedLeavesTheOriginal()   // Fedexfreightrates.ShipmentInfo
        {
            var info = new FreightShipmentDetail { AccountNumber = "510087020", BillingPersonName = "Ann", BillingCity = "Memphis" };
            var copy = (FreightShipmentDetail)info.Clone();
            copy.AccountNumber = "510087021";
            copy.BillingPersonName = "Marc";
            copy.BillingCity = "Chicago";

            Assert.Equal("510087020", info.AccountNumber);
            Assert.Equal("Ann", info.BillingPersonName);
            Assert.Equal("Memphis", info.BillingCity);
            Assert.Equal("510087021", copy.AccountNumber);
            Assert.Equal("Marc", copy.BillingPersonName);
            Assert.Equal("Chicago", copy.BillingCity);
        }
    }
}
