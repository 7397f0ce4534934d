using System;
using System.Text;
using MimeCore;
using nsoftware.InShip;
using Xunit;

namespace Tests.InShip
{
    // Canada Post REST (Canadapostrates, Canadaposttrack) behind the licence gate: the engines talk to a local
    // endpoint set as the account's server.
    public class CanadaPostTests
    {
        private static void Login(PostalServiceClient engine, CarrierServer server)
        {
            engine.GetConfig().SetServer(server.Url);
            engine.GetConfig().SetUserId("apiuser");
            engine.GetConfig().SetPassword("secret");
        }

        [Fact]
        public void Rates_WithoutLicense_AreRefused()
        {
            var rates = new Canadapostrates();
            Assert.Throws<InShipCanadapostratesException>(() => rates.GetRates());
        }

        [Fact]
        public void PriceQuote_PostedWithBasicAuthAndSeveralQuotesParsed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody =
                    "<price-quotes xmlns=\"http://www.canadapost.ca/ws/ship/rate-v3\">" +
                    "<price-quote><service-code>DOM.EP</service-code><service-name>Expedited Parcel</service-name>" +
                    "<price-details><base>10.00</base><due>11.30</due></price-details>" +
                    "<service-standard><expected-transit-time>2</expected-transit-time><expected-delivery-date>2026-12-14</expected-delivery-date></service-standard></price-quote>" +
                    "<price-quote><service-code>DOM.XP</service-code><service-name>Xpresspost</service-name>" +
                    "<price-details><base>15.00</base><due>16.95</due></price-details>" +
                    "<service-standard><expected-transit-time>1</expected-transit-time><expected-delivery-date>2026-12-13</expected-delivery-date></service-standard></price-quote>" +
                    "</price-quotes>";
                var engine = new RateQuoteRequest(null, new object());
                Login(engine, server);
                var sender = new PostalAddress2(); sender.SetPostalCode("K1A0B1");
                var recipient = new PostalAddress2(); recipient.SetPostalCode("M5V3L9"); recipient.SetCountry("CA");
                engine.SetSender(sender);
                engine.SetRecipient(recipient);
                engine.GetResponseText().Add(new ExportRecord(0, "1.5"));

                engine.GetFormattedError();

                Assert.Equal("POST", server.LastMethod);
                Assert.Equal("/rs/ship/price", server.LastPath);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("apiuser:secret")), server.LastAuthorization);
                Assert.Contains("application/vnd.cpc.ship.rate+xml", server.LastAccept);
                Assert.Contains("<weight>1.5</weight>", server.LastBody);
                Assert.Contains("<origin-postal-code>K1A0B1</origin-postal-code>", server.LastBody);

                var quotes = new ServiceDetailList(engine.GetRequestText(), true);
                Assert.Equal(2, quotes.Count);
                Assert.Equal("Expedited Parcel", quotes[0].ServiceTypeDescription);
                Assert.Equal("11.30", quotes[0].AccountNetCharge);
                Assert.Equal("Xpresspost", quotes[1].ServiceTypeDescription);
                Assert.Equal("2026-12-13", quotes[1].DeliveryDate);
            }
        }

        [Fact]
        public void TrackingDetail_SeveralEventsParsed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody =
                    "<tracking-detail xmlns=\"http://www.canadapost.ca/ws/track\"><pin>1371134583769923</pin>" +
                    "<expected-delivery-date>2026-12-12</expected-delivery-date><significant-events>" +
                    "<occurrence><event-date>2026-12-11</event-date><event-time>09:15:00</event-time><event-description>Item delivered</event-description><event-site>OTTAWA</event-site><event-province>ON</event-province><signatory-name>J SMITH</signatory-name></occurrence>" +
                    "<occurrence><event-date>2026-12-10</event-date><event-time>18:02:00</event-time><event-description>Item processed</event-description><event-site>MISSISSAUGA</event-site><event-province>ON</event-province></occurrence>" +
                    "<occurrence><event-date>2026-12-10</event-date><event-time>08:00:00</event-time><event-description>Item accepted</event-description><event-site>TORONTO</event-site><event-province>ON</event-province></occurrence>" +
                    "</significant-events></tracking-detail>";
                var engine = new TrackingRequest(null, new object());
                Login(engine, server);

                engine.PrepareTrackingRequest("1371134583769923");

                Assert.Equal("GET", server.LastMethod);
                Assert.Equal("/vis/track/pin/1371134583769923/detail", server.LastPath);
                Assert.Equal("1371134583769923", engine.GetPin());
                Assert.Equal("J SMITH", engine.GetSignatoryName());
                var events = engine.GetEvents();
                Assert.Equal(3, events.Count());
                var first = new CanadaPostTrackDetail((TrackingEvent)events.Get(0));
                var last = new CanadaPostTrackDetail((TrackingEvent)events.Get(2));
                Assert.Equal("Item delivered", first.Description);
                Assert.Equal("OTTAWA", first.City);
                Assert.Equal("2026-12-10", last.Date);
                Assert.Equal("Item accepted", last.Description);
            }
        }

        [Fact]
        public void ReferenceTracking_SendsShipperCustomerNumber()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<tracking-summary xmlns=\"http://www.canadapost.ca/ws/track\"></tracking-summary>";
                var engine = new TrackingRequest(null, new object());
                Login(engine, server);
                engine.SetTrackingMode(2);
                engine.ExecuteGet("0001234567");   // ShipperAccountNumber

                engine.PrepareTrackingRequest("REF-88");

                Assert.Equal("/vis/track/ref/summary", server.LastPath);
                Assert.Contains("customerNumber=0001234567", server.LastQuery);
            }
        }

        [Fact]
        public void FindLocations_ByPostalCode_OfficesParsed()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody =
                    "<post-office-list xmlns=\"http://www.canadapost.ca/ws/postoffice\">" +
                    "<post-office><address><city>OTTAWA</city><latitude>45.4215</latitude><longitude>-75.6972</longitude>" +
                    "<postal-code>K1P5A1</postal-code><province>ON</province><office-address>59 SPARKS ST</office-address></address>" +
                    "<distance>0.42</distance><location>SPARKS STREET PO</location><name>OTTAWA STN B</name><office-id>0000102024</office-id>" +
                    "<bilingual-designation>true</bilingual-designation></post-office>" +
                    "<post-office><address><city>OTTAWA</city><latitude>45.4190</latitude><longitude>-75.7010</longitude>" +
                    "<postal-code>K1R7X7</postal-code><province>ON</province><office-address>400 ALBERT ST</office-address></address>" +
                    "<distance>1.10</distance><location>ALBERT ST PO</location><name>OTTAWA STN D</name><office-id>0000102030</office-id>" +
                    "<bilingual-designation>false</bilingual-designation></post-office></post-office-list>";
                var engine = new PostOfficeLocator(null, new object());
                Login(engine, server);
                engine.GetTickCount().SetPostalCode("K1A0B1");

                engine.GetResponseText();

                Assert.Equal("/rs/postoffice", server.LastPath);
                Assert.Contains("postalCode=K1A0B1", server.LastQuery);
                Assert.Contains("application/vnd.cpc.postoffice+xml", server.LastAccept);
                var offices = new CanadaPostLocationDetailList(engine.GetConfig(), true);
                Assert.Equal(2, offices.Count);
                Assert.Equal("OTTAWA STN B", offices[0].Name);
                Assert.Equal("59 SPARKS ST", offices[0].OfficeAddress);
                Assert.Equal("45.4215, -75.6972", offices[0].Coordinates);
                Assert.True(offices[0].BilingualDesignation);
                Assert.Equal("1.10", offices[1].Distance);
                Assert.False(offices[1].BilingualDesignation);
            }
        }

        [Fact]
        public void FindLocations_ByCoordinates_SendsWholeLatitude()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<post-office-list xmlns=\"http://www.canadapost.ca/ws/postoffice\"></post-office-list>";
                var engine = new PostOfficeLocator(null, new object());
                Login(engine, server);
                engine.SetUsername("45.4215,-75.6972");

                engine.GetResponseText();

                Assert.Contains("&latitude=45.4215&longitude=-75.6972", server.LastQuery);
            }
        }

        [Fact]
        public void ErrorMessages_BecomeEngineError()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyStatus = 404;
                server.ReplyBody = "<messages xmlns=\"http://www.canadapost.ca/ws/messages\"><message><code>004</code>" +
                                   "<description>No Pin History</description></message></messages>";
                var engine = new TrackingRequest(null, new object());
                Login(engine, server);
                var ex = Assert.Throws<EngineException>(() => engine.PrepareTrackingRequest("123"));
                Assert.Equal(527, ex.GetCode());
                Assert.Equal("004: No Pin History", ex.GetMessage());
            }
        }

        [Fact]
        public void PriceQuote_OptionPricesCountAsSurcharges()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody =
                    "<price-quotes xmlns=\"http://www.canadapost.ca/ws/ship/rate-v3\">" +
                    "<price-quote><service-code>DOM.EP</service-code><service-name>Expedited Parcel</service-name>" +
                    "<price-details><base>10.00</base><due>13.55</due><options>" +
                    "<option><option-code>SO</option-code><option-price>1.50</option-price></option>" +
                    "<option><option-code>COV</option-code><option-price>0.75</option-price></option></options></price-details></price-quote>" +
                    "</price-quotes>";
                var engine = new RateQuoteRequest(null, new object());
                Login(engine, server);
                var sender = new PostalAddress2(); sender.SetPostalCode("K1A0B1");
                var recipient = new PostalAddress2(); recipient.SetPostalCode("M5V3L9"); recipient.SetCountry("CA");
                engine.SetSender(sender);
                engine.SetRecipient(recipient);
                engine.GetResponseText().Add(new ExportRecord(0, "1.5"));

                engine.GetFormattedError();

                var quotes = new ServiceDetailList(engine.GetRequestText(), true);
                Assert.Equal("2.25", quotes[0].AccountTotalSurcharge);
            }
        }
    }
}
