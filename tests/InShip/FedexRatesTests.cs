using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // FedEx rates (Fedexrates, which 002's ShippingRateEstimator calls): the licence gate, and behind it the
    // RateRequestBuilder2 engine posting the SOAP RateRequest to the account's server and reading every rated service.
    public class FedexRatesTests
    {
        [Fact]
        public void GetRates_WithoutLicense_IsRefusedBeforeAnyRequest()
        {
            using (var server = new CarrierServer())
            {
                var rates = new Fedexrates();
                rates.FedExAccount.Server = server.Url + "web-services";
                Assert.Equal(LicenseHelper.NoLicenseCode, Assert.Throws<InShipFedexratesException>(() => rates.GetRates()).Code);
                Assert.Equal("", server.LastMethod);
            }
        }

        [Fact]
        public void FedExAccountClonedAndChangedLeavesTheOriginal()   // Fedexrates.FedExAccount
        {
            var account = new FedExAccount { AccountNumber = "510087000", MeterNumber = "118000000", Server = "https://ws.fedex.com/web-services" };
            var copy = (FedExAccount)account.Clone();
            copy.AccountNumber = "510087001";
            copy.MeterNumber = "118000001";
            copy.Server = "https://wsbeta.fedex.com/web-services";

            Assert.Equal("510087000", account.AccountNumber);
            Assert.Equal("118000000", account.MeterNumber);
            Assert.Equal("https://ws.fedex.com/web-services", account.Server);
            Assert.Equal("510087001", copy.AccountNumber);
            Assert.Equal("https://wsbeta.fedex.com/web-services", copy.Server);
        }

        private static string Detail(string service, string baseCharge, string surcharges, string net)
        {
            return "<v10:RateReplyDetails><v10:ServiceType>" + service + "</v10:ServiceType><v10:PackagingType>YOUR_PACKAGING</v10:PackagingType>" +
                "<v10:DeliveryDayOfWeek>TUE</v10:DeliveryDayOfWeek><v10:TransitTime>TWO_DAYS</v10:TransitTime>" +
                "<v10:RatedShipmentDetails><v10:ShipmentRateDetail><v10:RateType>PAYOR_ACCOUNT_SHIPMENT</v10:RateType>" +
                "<v10:TotalBaseCharge><v10:Currency>USD</v10:Currency><v10:Amount>" + baseCharge + "</v10:Amount></v10:TotalBaseCharge>" +
                "<v10:TotalSurcharges><v10:Currency>USD</v10:Currency><v10:Amount>" + surcharges + "</v10:Amount></v10:TotalSurcharges>" +
                "<v10:TotalNetCharge><v10:Currency>USD</v10:Currency><v10:Amount>" + net + "</v10:Amount></v10:TotalNetCharge>" +
                "</v10:ShipmentRateDetail></v10:RatedShipmentDetails></v10:RateReplyDetails>";
        }

        [Fact]
        public void Rate_RequestBuiltAndEveryServiceParsed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v10:RateReply xmlns:v10=\"http://fedex.com/ws/rate/v10\"><v10:HighestSeverity>SUCCESS</v10:HighestSeverity>" +
                    "<v10:Notifications><v10:Severity>SUCCESS</v10:Severity><v10:Source>crs</v10:Source><v10:Code>0</v10:Code>" +
                    "<v10:Message>Request was successfully processed.</v10:Message></v10:Notifications>" +
                    Detail("FEDEX_GROUND", "9.80", "1.20", "11.00") + Detail("PRIORITY_OVERNIGHT", "48.10", "5.40", "53.50") +
                    "</v10:RateReply></soapenv:Body></soapenv:Envelope>";
                var engine = new RateRequestBuilder2(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.SetApiVersion("3.0");
                engine.packages.Add(new ExportRecord());

                engine.IsCertify();

                string request = server.LastBody;
                Assert.Equal("/web-services", server.LastPath);
                Assert.Contains("<Key>DEVKEY1</Key>", request);
                Assert.Contains("<AccountNumber>510087000</AccountNumber>", request);
                Assert.Contains("<MeterNumber>118000000</MeterNumber>", request);
                Assert.Contains("RateRequest", request);
                Assert.Contains("<TotalWeight>\r\n<Units>LB</Units>\r\n<Value>3.0</Value>", request);

                var services = new ServiceDetailList(engine.RateReplies, true);
                Assert.Equal(2, services.Count);
                Assert.Equal("FEDEX_GROUND", services[0].ServiceTypeDescription);
                Assert.Equal("11.00", services[0].AccountNetCharge);
                Assert.Equal("PRIORITY_OVERNIGHT", services[1].ServiceTypeDescription);
                Assert.Equal("48.10", services[1].AccountBaseCharge);
                Assert.Equal("53.50", services[1].AccountNetCharge);
            }
        }

        [Fact]
        public void Rate_ServiceTypeReadFromTheServiceName()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v10:RateReply xmlns:v10=\"http://fedex.com/ws/rate/v10\"><v10:HighestSeverity>SUCCESS</v10:HighestSeverity>" +
                    Detail("FEDEX_GROUND", "9.80", "1.20", "11.00") + Detail("SMART_POST", "6.10", "0.40", "6.50") +
                    "</v10:RateReply></soapenv:Body></soapenv:Envelope>";
                var engine = new RateRequestBuilder2(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.packages.Add(new ExportRecord());

                engine.IsCertify();

                var services = new ServiceDetailList(engine.RateReplies, true);
                Assert.Equal(ServiceTypes.stFedExGround, services[0].ServiceType);
                Assert.Equal(ServiceTypes.stFedExSmartPost, services[1].ServiceType);
            }
        }

        [Fact]
        public void Rate_ServerErrorWithoutFaultDetailIsAnError()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyStatus = 500;
                foreach (string body in new[] { "", "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>Internal error</faultstring></soapenv:Fault>" +
                    "</soapenv:Body></soapenv:Envelope>" })
                {
                    server.ReplyBody = body;
                    var engine = new RateRequestBuilder2(null, new object());
                    engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                    engine.packages.Add(new ExportRecord());

                    Assert.Equal(151, Assert.Throws<EngineException>(() => engine.IsCertify()).Code);
                    Assert.Equal(body, ((FedExShipRequest)engine).GetResponseXml());
                }
            }
        }

        [Fact]
        public void Rate_DryIceTotalKeepsTheGramsPlace()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v10:RateReply xmlns:v10=\"http://fedex.com/ws/rate/v10\"><v10:HighestSeverity>SUCCESS</v10:HighestSeverity>" +
                    Detail("FEDEX_GROUND", "9.80", "1.20", "11.00") + "</v10:RateReply></soapenv:Body></soapenv:Envelope>";
                var engine = new RateRequestBuilder2(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.AddSpecialServiceFlag(FlagValues.O);
                foreach (string dryIce in new[] { "0.5", "0.55" })
                {
                    var package = new ExportRecord();
                    package.SetReportHash(dryIce);
                    engine.packages.Add(package);
                }

                engine.IsCertify();

                Assert.Contains("<PackageCount>2</PackageCount>\r\n<TotalWeight>\r\n<Units>KG</Units>\r\n<Value>1.050</Value>", server.LastBody);
            }
        }
    }
}
