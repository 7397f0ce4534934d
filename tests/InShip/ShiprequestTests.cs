using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // Shiprequest (generic carrier request + XML reply navigation): the licence gate, and behind it the ParserEventRelay
    // engine sending the parameters with GET, walking the reply by XPath, and turning an ErrorPath match into an error.
    public class ShiprequestTests
    {
        [Fact]
        public void Get_ParametersSentReplyWalkedAndErrorPathRaised()
        {
            using (var server = new CarrierServer())
            {
                Assert.Throws<InShipShiprequestException>(() => new Shiprequest().Get(server.Url + "track"));
                Assert.Equal("", server.LastMethod);

                server.ReplyBody = "<?xml version=\"1.0\"?><Reply><Package><Id>A1</Id></Package><Package><Id>B2</Id>" +
                    "<Status>DELIVERED</Status></Package></Reply>";
                var engine = new ParserEventRelay(null, new object());
                new ShipParamList(engine.ThrowOnError(), false).Add(new ShipParam("ref", "7 8"));
                engine.Get(server.Url + "track");

                Assert.Equal("GET", server.LastMethod);
                Assert.Contains("ref=7", server.LastQuery);
                engine.SetCurrentPath("/Reply/Package[2]");
                Assert.Equal(2, new XMLElementList(engine.GetFollowRedirects(), true).Count);
                engine.SetCurrentPath("/Reply/Package[2]/Status");
                Assert.Equal("DELIVERED", engine.GetSelectedText());

                server.ReplyBody = "<Reply><Error><Description>Invalid tracking number</Description></Error></Reply>";
                engine.SetPendingToken("/Reply/Error/Description");
                var error = Assert.Throws<EngineException>(() => engine.Get(server.Url + "track"));
                Assert.Equal("Invalid tracking number", error.GetDescription());
            }
        }
    }
}
