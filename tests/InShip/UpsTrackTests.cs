using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // UPS tracking (Upstrack): behind the licence gate, the TrackingService engine posts the SOAP TrackRequest and turns
    // every activity of the package into a track event.
    public class UpsTrackTests
    {
        private static string Activity(string city, string code, string status, string date, string time)
        {
            return "<trk:Activity><trk:ActivityLocation><trk:Address><trk:City>" + city + "</trk:City><trk:CountryCode>US</trk:CountryCode>" +
                "</trk:Address></trk:ActivityLocation><trk:Status><trk:Type>I</trk:Type><trk:Description>" + status + "</trk:Description>" +
                "<trk:Code>" + code + "</trk:Code></trk:Status><trk:Date>" + date + "</trk:Date><trk:Time>" + time + "</trk:Time></trk:Activity>";
        }

        [Fact]
        public void Track_RequestBuiltAndEveryActivityParsed()
        {
            Assert.Throws<InShipUpstrackException>(() => new Upstrack().TrackShipment("1Z12345E0205271688"));
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<trk:TrackResponse xmlns:trk=\"http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0\">" +
                    "<common:Response xmlns:common=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\"><common:ResponseStatus>" +
                    "<common:Code>1</common:Code><common:Description>Success</common:Description></common:ResponseStatus></common:Response>" +
                    "<trk:Shipment><trk:InquiryNumber><trk:Value>1Z12345E0205271688</trk:Value></trk:InquiryNumber>" +
                    "<trk:Service><trk:Description>UPS GROUND</trk:Description></trk:Service>" +
                    "<trk:Package><trk:TrackingNumber>1Z12345E0205271688</trk:TrackingNumber>" +
                    Activity("ATLANTA", "KB", "DELIVERED", "20261209", "141500") +
                    Activity("DORAVILLE", "OT", "OUT FOR DELIVERY", "20261209", "081000") +
                    Activity("CHICAGO", "OR", "ORIGIN SCAN", "20261207", "193000") +
                    "</trk:Package></trk:Shipment></trk:TrackResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new TrackingService(null, new object());
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetExpires("upsuser");
                account.SetDomain("secret");
                account.SetCookiePath(server.Url + "Track");
                engine.SetCredentials(account);

                engine.GetServiceCode("1Z12345E0205271688");

                Assert.Contains("<InquiryNumber>1Z12345E0205271688</InquiryNumber>", server.LastBody);
                Assert.Contains("<TrackRequest xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0\">", server.LastBody);
                var events = new TrackDetailList(engine.GetPackages(), true);
                Assert.Equal(3, events.Count);
                Assert.Equal("DELIVERED", events[0].Status);
                Assert.Equal("ATLANTA", events[0].City);
                Assert.Equal("ORIGIN SCAN", events[2].Status);
                Assert.Equal("CHICAGO", events[2].City);
                Assert.Equal("UPS GROUND", engine.GetShipFromCity());
            }
        }

        [Fact]
        public void Track_EachPackageKeepsItsOwnSigner()
        {
            using (var server = new CarrierServer())
            {
                Func<string, string, string> package = (number, signer) => "<trk:Package><trk:TrackingNumber>" + number + "</trk:TrackingNumber>" +
                    "<trk:Activity><trk:ActivityLocation><trk:SignedForByName>" + signer + "</trk:SignedForByName></trk:ActivityLocation>" +
                    "<trk:Status><trk:Description>DELIVERED</trk:Description><trk:Code>KB</trk:Code></trk:Status></trk:Activity></trk:Package>";
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<trk:TrackResponse xmlns:trk=\"http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0\"><trk:Shipment>" +
                    package("1Z12345E0205271688", "SMITH") + package("1Z12345E0205271699", "JONES") +
                    "</trk:Shipment></trk:TrackResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new TrackingService(null, new object());
                var account = new CookieEntry();
                account.SetCookiePath(server.Url + "Track");
                engine.SetCredentials(account);

                engine.GetServiceCode("1Z12345E0205271688");
                engine.GetTypeLabel(1);

                Assert.Equal("1Z12345E0205271699", engine.GetShipToPostalCode());
                Assert.Equal("JONES", engine.GetShipToName());
            }
        }

        // tracks a shipment whose reply has its shipper address (type 01) before its ship-to address (type 02)
        private static TrackingService TrackTwoAddresses(CarrierServer server)
        {
            Func<string, string, string> address = (code, city) => "<trk:ShipmentAddress><trk:Type><trk:Code>" + code + "</trk:Code>" +
                "<trk:Description>ADDRESS</trk:Description></trk:Type><trk:Address><trk:City>" + city + "</trk:City></trk:Address></trk:ShipmentAddress>";
            server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                "<trk:TrackResponse xmlns:trk=\"http://www.ups.com/XMLSchema/XOLTWS/Track/v2.0\"><trk:Response/><trk:Shipment>" +
                "<trk:InquiryNumber><trk:Value>1Z12345E0205271688</trk:Value></trk:InquiryNumber>" +
                address("01", "CHICAGO") + address("02", "ATLANTA") +
                "<trk:Package><trk:TrackingNumber>1Z12345E0205271688</trk:TrackingNumber>" + Activity("ATLANTA", "KB", "DELIVERED", "20261209", "141500") +
                "</trk:Package></trk:Shipment></trk:TrackResponse></soapenv:Body></soapenv:Envelope>";
            var engine = new TrackingService(null, new object());
            var account = new CookieEntry();
            account.SetCookiePath(server.Url + "Track");
            engine.SetCredentials(account);
            engine.GetServiceCode("1Z12345E0205271688");
            return engine;
        }

        [Fact]
        public void Track_ShipToAddressFoundAfterTheShipperAddress()
        {
            using (var server = new CarrierServer())
            {
                var engine = TrackTwoAddresses(server);
                Assert.Equal(3, engine.FindResponseIndex("/Envelope/Body/TrackResponse/Shipment[1]", "ShipmentAddress", "02"));
            }
        }

        [Fact]
        public void Track_FindIndexFindsTheShipToAddressAfterTheShipperAddress()
        {
            using (var server = new CarrierServer())
            {
                var engine = TrackTwoAddresses(server);
                engine.XmlNavigator.LT("/Envelope/Body/TrackResponse");
                Assert.Equal(3, engine.FindIndex(2, "ShipmentAddress", "02"));
            }
        }
    }
}
