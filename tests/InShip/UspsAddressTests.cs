using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // USPS address validation (Uspsaddress): the licence gate, and behind it the AddressValidator2 engine sending the
    // Verify request and reading the corrected address (or the carrier's error) from the reply.
    public class UspsAddressTests
    {
        private static AddressValidator2 NewEngine(CarrierServer server)
        {
            var engine = new AddressValidator2(null, new object());
            var account = new ShipAddress();
            account.SetStateProvinceCode(server.Url);
            account.SetPostalCode("USER1");
            engine.SetSettings(account);
            engine.GetCertify().SetAddress2("6406 ivy ln");
            engine.GetCertify().SetCity("greenbelt");
            engine.GetCertify().SetState("MD");
            return engine;
        }

        [Fact]
        public void Verify_RequestBuiltAndCorrectedAddressParsed()
        {
            Assert.Throws<InShipUspsaddressException>(() => new Uspsaddress().ValidateAddress());
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><AddressValidateResponse><Address ID=\"0\"><Address2>6406 IVY LN</Address2>" +
                    "<City>GREENBELT</City><State>MD</State><Zip5>20770</Zip5><Zip4>1441</Zip4></Address></AddressValidateResponse>";
                var engine = NewEngine(server);
                engine.HasFlagAud();

                Assert.Equal("Verify", server.FormField("API"));
                Assert.Contains("<AddressValidateRequest USERID=\"USER1\"", server.FormField("XML"));
                Assert.Contains("<Address2>6406 ivy ln</Address2>", server.FormField("XML"));
                var match = (AddressRecord)engine.GetSettings().Z(0);
                Assert.Equal("6406 IVY LN", match.GetLine1());
                Assert.Equal("GREENBELT", match.GetCity());
                Assert.Equal("20770-1441", match.GetCode());

                server.ReplyBody = "<?xml version=\"1.0\"?><AddressValidateResponse><Address ID=\"0\"><Error><Number>-2147219401</Number>" +
                    "<Description>Address Not Found.</Description></Error></Address></AddressValidateResponse>";
                var error = Assert.Throws<EngineException>(() => NewEngine(server).HasFlagAud());
                Assert.Contains("Address Not Found.", error.GetDescription());
            }
        }
    }
}
