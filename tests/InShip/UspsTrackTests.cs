using System;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // USPS tracking (Uspstrack): the licence gate, and behind it the CustomerCarrierHandler engine sending the TrackV2
    // field request and turning the summary and every detail of the reply into track events.
    public class UspsTrackTests
    {
        private static string Event(string tag, string date, string ev, string city) =>
            "<" + tag + "><EventTime>9:10 am</EventTime><EventDate>" + date + "</EventDate><Event>" + ev + "</Event>" +
            "<EventCity>" + city + "</EventCity><EventState>MD</EventState><EventZIPCode>20770</EventZIPCode><Name>J SMITH</Name></" + tag + ">";

        [Fact]
        public void TrackV2_RequestBuiltAndEveryEventParsed()
        {
            Assert.Throws<InShipUspstrackException>(() => new Uspstrack().TrackShipment("9400110200881234567890"));
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<?xml version=\"1.0\"?><TrackResponse><TrackInfo ID=\"9400110200881234567890\">" +
                    Event("TrackSummary", "December 9, 2026", "Delivered", "GREENBELT") +
                    Event("TrackDetail", "December 9, 2026", "Out for Delivery", "GREENBELT") +
                    Event("TrackDetail", "December 8, 2026", "Arrived at Post Office", "LANHAM") +
                    "</TrackInfo></TrackResponse>";
                var engine = new CustomerCarrierHandler(null, new object());
                var account = new ShipAddress();
                account.SetStateProvinceCode(server.Url);
                account.SetPostalCode("USER1");
                engine.SetSettings(account);

                engine.Fv("9400110200881234567890");

                Assert.Equal("TrackV2", server.FormField("API"));
                Assert.Equal("<TrackFieldRequest USERID=\"USER1\"><TrackID ID=\"9400110200881234567890\"></TrackID></TrackFieldRequest>",
                    server.FormField("XML"));
                var events = new TrackDetailList(engine.Fx(), true);
                Assert.Equal(3, events.Count);
                Assert.Equal("Delivered", events[0].Status);
                Assert.Equal("LANHAM", events[2].City);
                Assert.Equal("December 8, 2026", events[2].Date);
                Assert.Equal("J SMITH", engine.FC());

                server.ReplyBody = "<?xml version=\"1.0\"?><TrackResponse><TrackInfo ID=\"1\"><Error><Number>-2147219283</Number>" +
                    "<Description>A status update is not yet available.</Description></Error></TrackInfo></TrackResponse>";
                var error = Assert.Throws<EngineException>(() => engine.Fv("1"));
                Assert.Contains("status update is not yet available", error.GetDescription());
            }
        }
    }
}
