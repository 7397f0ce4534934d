using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // USPS rate quotes (Uspsrates, the component 002's ShippingRateEstimator uses): the licence gate, and behind it the
    // RateClient engine building the RateV4 request and reading the carrier's reply.
    public class UspsRatesTests
    {
        [Fact]
        public void GetRates_WithoutLicense_IsRefusedBeforeAnyRequest()
        {
            using (var server = new CarrierServer())
            {
                var rates = new Uspsrates();
                rates.RuntimeLicense = "ANY-KEY-IS-NOT-A-LICENSE";
                rates.USPSAccount.Server = server.Url;
                var ex = Assert.Throws<InShipUspsratesException>(() => rates.GetRates());
                Assert.Equal(LicenseHelper.NoLicenseCode, ex.Code);
                Assert.Equal("", server.LastMethod);
                Assert.Throws<InShipUspsratesException>(() => new Uspsrates("ANY-KEY"));
            }
        }

        private static RateClient NewEngine(CarrierServer server)
        {
            var engine = new RateClient(null, new object());
            engine.GetSettings().Clear();
            engine.GetSettings().Add(new ExportRecord(31, "2 lbs 8 oz"));
            var account = new ShipAddress();
            account.SetStateProvinceCode(server.Url);
            account.SetPostalCode("USER1");
            engine.SetSettings(account);
            engine.GetRequestText().SetZipCode("20770");
            engine.GetResponseText().SetZipCode("90210");
            return engine;
        }

        [Fact]
        public void RateV4_RequestBuiltAndServicesParsed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody =
                    "<?xml version=\"1.0\"?><RateV4Response><Package ID=\"0\"><ZipOrigination>20770</ZipOrigination>" +
                    "<ZipDestination>90210</ZipDestination><Pounds>2</Pounds><Ounces>8</Ounces><Zone>8</Zone>" +
                    "<Postage CLASSID=\"1\"><MailService>Priority Mail 2-Day</MailService><Rate>12.40</Rate></Postage>" +
                    "<Postage CLASSID=\"3\"><MailService>Priority Mail Express 1-Day</MailService><Rate>44.50</Rate></Postage>" +
                    "</Package></RateV4Response>";
                var engine = NewEngine(server);
                engine.Config("SSLEnabledProtocols=4032");
                engine.SubmitRateRequest();

                Assert.Equal("4032", engine.Config("SSLEnabledProtocols"));
                Assert.Contains("<RateV4Response>", engine.Config("RawResponse"));
                Assert.Equal("RateV4", server.FormField("API"));
                string xml = server.FormField("XML");
                Assert.Contains("<RateV4Request USERID=\"USER1\"", xml);
                Assert.Contains("<ZipOrigination>20770</ZipOrigination>", xml);
                Assert.Contains("<ZipDestination>90210</ZipDestination>", xml);
                Assert.Contains("<Pounds>2</Pounds>", xml);
                Assert.Contains("<Ounces>8</Ounces>", xml);

                var services = new ServiceDetailList(engine.GetCertify(), true);
                Assert.Equal(2, services.Count);
                Assert.Equal("Priority Mail 2-Day", services[0].ServiceTypeDescription);
                Assert.Equal("12.40", services[0].ListNetCharge);
                Assert.Equal("Priority Mail Express 1-Day", services[1].ServiceTypeDescription);
                Assert.Equal("44.50", services[1].ListNetCharge);
            }
        }

        [Fact]
        public void PriorityMailDeliveryTime_RequestedAndDaysRead()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><PriorityMailResponse><OriginZip>20770</OriginZip>" +
                                   "<DestinationZip>90210</DestinationZip><Days>3</Days></PriorityMailResponse>";
                var engine = NewEngine(server);
                engine.SetServiceType(72);
                engine.BuildDomesticCommitmentRequest();

                Assert.Equal("PriorityMail", server.FormField("API"));
                Assert.Contains("<OriginZip>20770</OriginZip>", server.FormField("XML"));
                Assert.Contains("<DestinationZip>90210</DestinationZip>", server.FormField("XML"));
                Assert.Equal("3", engine.HasFlagAud());
            }
        }

        [Fact]
        public void ErrorReply_BecomesEngineError()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><Error><Number>80040B1A</Number>" +
                                   "<Description>Authorization failure.</Description></Error>";
                var engine = NewEngine(server);
                var ex = Assert.Throws<EngineException>(() => engine.SubmitRateRequest());
                Assert.Equal(527, ex.GetCode());
                Assert.Contains("Authorization failure.", ex.GetMessage());
            }
        }
    }
}
