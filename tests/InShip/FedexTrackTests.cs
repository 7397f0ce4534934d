using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // FedEx tracking (Fedextrack): the licence gate, and behind it the TrackingClient engine posting the SOAP TrackRequest
    // and turning every scan event of the reply into a track event.
    public class FedexTrackTests
    {
        private static string Scan(string stamp, string desc, string city) =>
            "<v6:Events><v6:Timestamp>" + stamp + "</v6:Timestamp><v6:EventType>XX</v6:EventType><v6:EventDescription>" + desc +
            "</v6:EventDescription><v6:Address><v6:City>" + city + "</v6:City><v6:StateOrProvinceCode>TN</v6:StateOrProvinceCode>" +
            "<v6:CountryCode>US</v6:CountryCode></v6:Address></v6:Events>";

        [Fact]
        public void Track_RequestBuiltAndEveryEventParsed()
        {
            Assert.Throws<InShipFedextrackException>(() => new Fedextrack().TrackShipment("123456789012"));
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v6:TrackReply xmlns:v6=\"http://fedex.com/ws/track/v6\"><v6:HighestSeverity>SUCCESS</v6:HighestSeverity>" +
                    "<v6:Notifications><v6:Severity>SUCCESS</v6:Severity><v6:Source>trck</v6:Source><v6:Code>0</v6:Code>" +
                    "<v6:Message>Request was successfully processed.</v6:Message></v6:Notifications>" +
                    "<v6:TrackDetails><v6:TrackingNumber>123456789012</v6:TrackingNumber><v6:CarrierCode>FDXE</v6:CarrierCode>" +
                    "<v6:PackageCount>1</v6:PackageCount>" +
                    Scan("2026-12-09T10:12:00-05:00", "Delivered", "MEMPHIS") +
                    Scan("2026-12-09T07:40:00-05:00", "On FedEx vehicle for delivery", "MEMPHIS") +
                    Scan("2026-12-08T18:05:00-05:00", "Picked up", "NASHVILLE") +
                    "</v6:TrackDetails></v6:TrackReply></soapenv:Body></soapenv:Envelope>";
                var engine = new TrackingClient(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));

                engine.TrackPackage("123456789012");

                Assert.Contains("<Value>123456789012</Value>", server.LastBody);
                Assert.Contains("<Type>TRACKING_NUMBER_OR_DOORTAG</Type>", server.LastBody);
                Assert.Contains("http://fedex.com/ws/track/v6", server.LastBody);
                var events = new TrackDetailList(engine.IsCertify(), true);
                Assert.Equal(3, events.Count);
                Assert.Equal("Delivered", events[0].Status);
                Assert.Equal("2026-12-09", events[0].Date);
                Assert.Equal("NASHVILLE", events[2].City);
                Assert.Equal(1, engine.GetResponseXml());
            }
        }

        [Fact]
        public void Track_WithoutSoap_RequestIsWellFormedInItsNamespace()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<TrackReply xmlns=\"http://fedex.com/ws/track/v6\"><HighestSeverity>SUCCESS</HighestSeverity>" +
                    "<TrackDetails><TrackingNumber>123456789012</TrackingNumber>" + Scan("2026-12-09T10:12:00-05:00", "Delivered", "MEMPHIS").Replace("v6:", "") +
                    "</TrackDetails></TrackReply>";
                var engine = new TrackingClient(null, new object());
                engine.SetClientAccount(CarrierServer.FedexAccount(server.Url + "xml"));
                engine.Config("UseSOAP=false");

                engine.TrackPackage("123456789012");

                var request = System.Xml.Linq.XDocument.Parse(server.LastBody);
                Assert.Equal("{http://fedex.com/ws/track/v6}TrackRequest", request.Root.Name.ToString());
            }
        }
    }
}
