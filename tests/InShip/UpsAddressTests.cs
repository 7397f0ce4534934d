using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // UPS street-level address validation (Upsaddress): behind the licence gate, the AddressValidator engine posts the
    // XAV request and lists every candidate address of the reply.
    public class UpsAddressTests
    {
        private static string Candidate(string line, string city, string state, string zip5, string zip4)
        {
            return "<xav:Candidate><xav:AddressClassification><xav:Code>1</xav:Code><xav:Description>Commercial</xav:Description></xav:AddressClassification>" +
                "<xav:AddressKeyFormat><xav:AddressLine>" + line + "</xav:AddressLine><xav:PoliticalDivision2>" + city + "</xav:PoliticalDivision2>" +
                "<xav:PoliticalDivision1>" + state + "</xav:PoliticalDivision1><xav:PostcodePrimaryLow>" + zip5 + "</xav:PostcodePrimaryLow>" +
                "<xav:PostcodeExtendedLow>" + zip4 + "</xav:PostcodeExtendedLow><xav:CountryCode>US</xav:CountryCode></xav:AddressKeyFormat></xav:Candidate>";
        }

        [Fact]
        public void Validate_RequestBuiltAndCandidatesListed()
        {
            Assert.Throws<InShipUpsaddressException>(() => new Upsaddress().ValidateAddress());
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    "<xav:XAVResponse xmlns:xav=\"http://www.ups.com/XMLSchema/XOLTWS/xav/v1.0\">" +
                    "<common:Response xmlns:common=\"http://www.ups.com/XMLSchema/XOLTWS/Common/v1.0\"><common:ResponseStatus>" +
                    "<common:Code>1</common:Code></common:ResponseStatus></common:Response><xav:AmbiguousAddressIndicator/>" +
                    Candidate("100 MAIN ST", "ATLANTA", "GA", "30303", "1234") + Candidate("100 MAIN ST NE", "ATLANTA", "GA", "30308", "2201") +
                    "</xav:XAVResponse></soapenv:Body></soapenv:Envelope>";
                var engine = new AddressValidator(null, new object());
                var account = new CookieEntry();
                account.SetName("ACCESSKEY1");
                account.SetCookiePath(server.Url + "XAV");
                engine.SetCredentials(account);
                var address = new AddressData();
                address.SetAddress1("SUITE 200");
                address.SetAddress2("100 MAIN ST");
                address.SetCity("ATLANTA");
                address.SetState("GA");
                address.SetZipCode("30303");
                engine.SetRequest(address);

                engine.GetRawPayload();

                Assert.Contains("<PoliticalDivision2>ATLANTA</PoliticalDivision2>", server.LastBody);
                Assert.Contains("<AddressLine>100 MAIN ST</AddressLine>", server.LastBody);
                var matches = new MatchDetailList(engine.GetPackages(), true);
                Assert.Equal(2, matches.Count);
                Assert.Equal("Ambiguous Street Address", matches[0].Quality);
                Assert.Equal("ATLANTA", matches[0].City);
                Assert.Equal("30303-1234", matches[0].ZipCode);
                Assert.Equal("30308-2201", matches[1].ZipCode);
            }
        }
    }
}
