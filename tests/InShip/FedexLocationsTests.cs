using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // FedEx drop-off locations (Fedexaddress.FindLocations): the licence gate, and behind it the LocationSearchClient
    // engine posting the SearchLocationsRequest and reading each location (id, company, address, type, attributes) of
    // the reply, with the carrier of each.
    public class FedexLocationsTests
    {
        private static string Location(string id, string company, string city, string type, string attribute, string carrier) =>
            "<v1:AddressToLocationRelationships><v1:MatchedAddress><v1:City>Memphis</v1:City></v1:MatchedAddress>" +
            "<v1:DistanceAndLocationDetails><v1:LocationDetail><v1:LocationId>" + id + "</v1:LocationId>" +
            "<v1:LocationContactAndAddress><v1:Contact><v1:CompanyName>" + company + "</v1:CompanyName></v1:Contact>" +
            "<v1:Address><v1:StreetLines>10 Union Ave</v1:StreetLines><v1:City>" + city + "</v1:City>" +
            "<v1:StateOrProvinceCode>TN</v1:StateOrProvinceCode><v1:PostalCode>38103</v1:PostalCode><v1:CountryCode>US</v1:CountryCode>" +
            "</v1:Address></v1:LocationContactAndAddress><v1:LocationType>" + type + "</v1:LocationType>" +
            "<v1:Attributes>" + attribute + "</v1:Attributes><v1:CarrierDetails><v1:Carrier>" + carrier + "</v1:Carrier></v1:CarrierDetails>" +
            "</v1:LocationDetail></v1:DistanceAndLocationDetails>" +
            "</v1:AddressToLocationRelationships>";

        [Fact]
        public void FindLocations_RequestBuiltAndEveryLocationParsed()
        {
            Assert.Throws<InShipFedexaddressException>(() => new Fedexaddress().FindLocations());
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v1:SearchLocationsReply xmlns:v1=\"http://fedex.com/ws/gsai/v1\"><v1:HighestSeverity>SUCCESS</v1:HighestSeverity>" +
                    "<v1:Notifications><v1:Severity>SUCCESS</v1:Severity><v1:Code>0</v1:Code><v1:Message>Success</v1:Message></v1:Notifications>" +
                    "<v1:TotalResultsAvailable>2</v1:TotalResultsAvailable>" +
                    Location("MEMA", "FedEx Office Print &amp; Ship Center", "Memphis", "FEDEX_OFFICE", "ACCEPTS_CASH", "FDXE") +
                    Location("MEMS", "FedEx Ship Center", "Germantown", "FEDEX_AUTHORIZED_SHIP_CENTER", "ALREADY_OPEN", "FDXG") +
                    "</v1:SearchLocationsReply></soapenv:Body></soapenv:Envelope>";
                var engine = new LocationSearchClient(null, new object());
                ((FedExShipRequest)engine).SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.SetAddressInfo(new AddressDetail { City = "Memphis", State = "TN", ZipCode = "38103", CountryCode = "US" }.Unwrap());

                engine.GetNotificationText();

                Assert.Contains("xmlns=\"http://fedex.com/ws/gsai/v1\"", server.LastBody);
                Assert.Contains("<SearchLocationsRequest>", server.LastBody);
                Assert.Contains("<LocationsSearchCriterion>ADDRESS</LocationsSearchCriterion>", server.LastBody);
                Assert.Contains("<PostalCode>38103</PostalCode>", server.LastBody);
                var locations = new LocationDetailList(engine.GetClientAccount(), false);
                Assert.Equal(2, locations.Count);
                Assert.Equal("MEMA", locations[0].Id);
                Assert.Equal("FedEx Office Print & Ship Center", locations[0].CompanyName);
                Assert.Equal(FedExLocationTypes.fltOffice, locations[0].Type);
                Assert.Equal("Germantown", locations[1].City);
                Assert.Equal(FedExLocationTypes.fltAuthorizedShipCenter, locations[1].Type);
                Assert.Equal(CarrierTypes.lctFDXE, locations[0].CarrierType);
                Assert.Equal(CarrierTypes.lctFDXG, locations[1].CarrierType);
                Assert.NotEqual(locations[0].Attributes, locations[1].Attributes);
                Assert.NotEqual(0, locations[0].Attributes);
            }
        }

        [Fact]
        public void FindLocations_ClonedLocationChangedLeavesTheOriginal()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<v1:SearchLocationsReply xmlns:v1=\"http://fedex.com/ws/gsai/v1\"><v1:HighestSeverity>SUCCESS</v1:HighestSeverity>" +
                    "<v1:Notifications><v1:Severity>SUCCESS</v1:Severity><v1:Code>0</v1:Code><v1:Message>Success</v1:Message></v1:Notifications>" +
                    "<v1:TotalResultsAvailable>1</v1:TotalResultsAvailable>" +
                    Location("MEMA", "FedEx Ship Center", "Memphis", "FEDEX_OFFICE", "ACCEPTS_CASH", "FDXE").Replace("</v1:Carrier>",
                        "</v1:Carrier><v1:NormalLatestDropOffDetails><v1:DayOfWeek>MON</v1:DayOfWeek><v1:Time>17:00:00</v1:Time></v1:NormalLatestDropOffDetails>" +
                        "<v1:NormalLatestDropOffDetails><v1:DayOfWeek>TUE</v1:DayOfWeek><v1:Time>18:00:00</v1:Time></v1:NormalLatestDropOffDetails>") +
                    "</v1:SearchLocationsReply></soapenv:Body></soapenv:Envelope>";
                var engine = new LocationSearchClient(null, new object());
                ((FedExShipRequest)engine).SetClientAccount(CarrierServer.FedexAccount(server.Url + "web-services"));
                engine.SetAddressInfo(new AddressDetail { City = "Memphis", State = "TN", ZipCode = "38103", CountryCode = "US" }.Unwrap());

                engine.GetNotificationText();

                var location = new LocationDetailList(engine.GetClientAccount(), false)[0];
                Assert.Equal(2, location.CarrierNormalLatestDropoffCount);
                Assert.Equal(1, location.CarrierNormalLatestDropoffIndex);
                var copy = (LocationDetail)location.Clone();
                copy.CarrierNormalLatestDropoffIndex = 0;
                Assert.Equal(0, copy.CarrierNormalLatestDropoffIndex);
                Assert.Equal(1, location.CarrierNormalLatestDropoffIndex);
            }
        }
    }
}
