using System.Linq;
using MimeCore;
using nsoftware.InShip;
using Stubs.Services;
using Xunit;

namespace Tests.Standins
{
    // Tracking and address validation through 007's carrier engines behind their licence checks (Upstrack, Upsaddress,
    // Fedextrack, Uspstrack, Uspsaddress), answered by the carrier stand-in of stubs/ from the number or address sent.
    public class CarrierTrackAddressTests
    {
        private static CookieEntry UpsAccount(CarrierStandIn carriers, string service)
        {
            var account = new CookieEntry();
            account.SetName("ACCESSKEY1");
            account.SetExpires("upsuser");
            account.SetDomain("secret");
            account.SetCookiePath(carriers.Endpoint + "/ups/" + service);
            return account;
        }

        private static ShipAddress UspsAccount(CarrierStandIn carriers)
        {
            var account = new ShipAddress();
            account.SetStateProvinceCode(carriers.Endpoint + "/usps/ShippingAPI.dll");
            account.SetPostalCode("USER1");
            return account;
        }

        private static string[] Events(ObjectList events)
        {
            return new TrackDetailList(events, true).Select(e => e.Status + " @ " + e.City).ToArray();
        }

        [Fact]
        public void UpsTrack()
        {
            using (var carriers = new CarrierStandIn(HttpStandIn.FreePort()))
            {
                carriers.Start();
                var ups = new TrackingService(null, new object());
                ups.SetCredentials(UpsAccount(carriers, "Track"));

                // 1Z, shipper 999AA1, service 01 (Next Day Air), check digit 4: picked up in Chicago, delivered next day in Newark
                ups.GetServiceCode("1Z999AA10123456784");
                Assert.Equal(new[] { "DELIVERED @ NEWARK", "OUT FOR DELIVERY @ NEWARK", "ARRIVAL SCAN @ NEWARK", "DEPARTURE SCAN @ CHICAGO", "PICKUP SCAN @ CHICAGO" },
                    Events(ups.GetPackages()));
                Assert.Equal("UPS NEXT DAY AIR", ups.GetShipFromCity());
                var unknown = Assert.Throws<EngineException>(() => ups.GetServiceCode("1Z999AA10123456785"));
                Assert.Contains("Invalid tracking number", unknown.GetDescription());
            }
        }

        [Fact]
        public void FedexTrack()
        {
            using (var carriers = new CarrierStandIn(HttpStandIn.FreePort()))
            {
                carriers.Start();
                var fedex = new TrackingClient(null, new object());
                fedex.SetClientAccount(Tests.InShip.CarrierServer.FedexAccount(carriers.Endpoint + "/fedex/web-services"));
                // FedEx Express, 12 digits (mod 11 check digit 2): delivered; FedEx Ground, 15 digits: picked up yesterday, in transit
                fedex.TrackPackage("123456789012");
                Assert.Equal(new[] { "Delivered @ DALLAS", "On FedEx vehicle for delivery @ DALLAS", "Arrived at FedEx location @ DALLAS",
                    "Departed FedEx location @ ONTARIO", "Picked up @ ONTARIO" }, Events(fedex.IsCertify()));
                fedex.TrackPackage("612999988200061");
                Assert.Equal(new[] { "Departed FedEx location @ ATLANTA", "Picked up @ ATLANTA" }, Events(fedex.IsCertify()));
                var unknown = Assert.Throws<EngineException>(() => fedex.TrackPackage("123456789013"));
                Assert.Contains("tracking number cannot be found", unknown.GetDescription());
            }
        }

        [Fact]
        public void UspsTrack()
        {
            using (var carriers = new CarrierStandIn(HttpStandIn.FreePort()))
            {
                carriers.Start();
                var usps = new CustomerCarrierHandler(null, new object());
                usps.SetSettings(UspsAccount(carriers));
                // 22-digit IMpb with mod 10 check digit 6: Priority Mail, accepted in Ontario CA, delivered in Dallas
                usps.Fv("9400110200881234567896");
                Assert.Equal(new[] { "Delivered, In/At Mailbox @ DALLAS", "Out for Delivery @ DALLAS", "Arrived at USPS Regional Facility @ DALLAS",
                    "Departed USPS Regional Facility @ ONTARIO", "Accepted at USPS Origin Facility @ ONTARIO" }, Events(usps.Fx()));
                var unknown = Assert.Throws<EngineException>(() => usps.Fv("9400110200881234567890"));
                Assert.Contains("could not locate the tracking information", unknown.GetDescription());
            }
        }

        [Fact]
        public void UpsAddressValidate()
        {
            using (var carriers = new CarrierStandIn(HttpStandIn.FreePort()))
            {
                carriers.Start();
                var ups = new AddressValidator(null, new object());
                ups.SetCredentials(UpsAccount(carriers, "XAV"));
                var address = new AddressData();
                address.SetAddress1("suite 200");
                address.SetAddress2("100 north main street");
                address.SetCity("atlanta");
                address.SetState("ga");
                address.SetZipCode("30303");
                ups.SetRequest(address);
                ups.GetRawPayload();

                // the address as sent, normalised, with the ZIP+4 of its block
                var match = new MatchDetailList(ups.GetPackages(), true).Single();
                Assert.Equal("Valid Street Address", match.Quality);
                Assert.Equal(new[] { "100 N MAIN ST", "STE 200", "ATLANTA", "GA", "30303-1335" }, new[] { match.Address1, match.Address2, match.City, match.State, match.ZipCode });

                address.SetZipCode("");
                var error = Assert.Throws<EngineException>(() => ups.GetRawPayload());
                Assert.Contains("Missing or invalid Postal Code", error.GetDescription());
                address.SetZipCode("30303");
                address.SetAddress2("main street");
                Assert.Throws<EngineException>(() => ups.GetRawPayload());
            }
        }

        [Fact]
        public void UspsAddressVerify()
        {
            using (var carriers = new CarrierStandIn(HttpStandIn.FreePort()))
            {
                carriers.Start();
                var usps = new AddressValidator2(null, new object());
                usps.SetSettings(UspsAccount(carriers));
                usps.GetCertify().SetAddress2("6406 ivy lane.");
                usps.GetCertify().SetCity("greenbelt");
                usps.GetCertify().SetState("md");
                usps.GetCertify().SetZipCode("20770");
                usps.HasFlagAud();

                var match = (AddressRecord)usps.GetSettings().Z(0);
                Assert.Equal(new[] { "6406 IVY LN", "GREENBELT", "MD", "20770-9271" }, new[] { match.GetLine1(), match.GetCity(), match.GetNotes(), match.GetCode() });
                usps.GetCertify().SetCity("");
                var error = Assert.Throws<EngineException>(() => usps.HasFlagAud());
                Assert.Contains("Invalid City.", error.GetDescription());
            }
        }
    }
}
