using System.Linq;
using MimeCore;
using nsoftware.InShip;
using Stubs.Services;
using Xunit;

namespace Tests.Standins
{
    // The rate estimate ShippingRateEstimator asks of UPS, FedEx and USPS for one shipment (Chicago 60601 to Beverly Hills
    // 90210, one 4.5 lb package), through each carrier component's engine behind its licence check, answered by the
    // carrier stand-in of stubs/ (the company preferences UPSAPIServer, FedExAPIServer, USPSAPIServer name it).
    public class CarrierRateTests
    {
        [Fact]
        public void RateEstimate_ForOneShipment_FromUpsFedExAndUsps()
        {
            using (var carriers = new CarrierStandIn(HttpStandIn.FreePort()))
            {
                carriers.Start();

                var ups = new ShipmentQuery(null, new object());
                var upsAccount = new CookieEntry();
                upsAccount.SetName("ACCESSKEY1");
                upsAccount.SetExpires("upsuser");
                upsAccount.SetDomain("secret");
                upsAccount.SetValue("A1B2C3");
                upsAccount.SetCookiePath(carriers.Endpoint + "/ups/Rate");
                ups.SetCredentials(upsAccount);
                ups.ShipFromAddress.SetZipCode("60601");
                ups.ShipToAddress.SetZipCode("90210");
                var package = new ExportRecord();
                package.SetDefaultFormat("4.5");
                ups.Packages.Add(package);
                ups.GetShipToCountry();
                var upsRates = new ServiceDetailList(ups.GetPackages(), true);

                var fedex = new RateRequestBuilder2(null, new object());
                fedex.SetClientAccount(Tests.InShip.CarrierServer.FedexAccount(carriers.Endpoint + "/fedex/web-services"));
                fedex.SetApiVersion("4.5");
                fedex.packages.Add(new ExportRecord());
                fedex.IsCertify();
                var fedexRates = new ServiceDetailList(fedex.RateReplies, true);

                var usps = new RateClient(null, new object());
                usps.GetSettings().Clear();
                usps.GetSettings().Add(new ExportRecord(31, "4 lbs 8 oz"));
                var uspsAccount = new ShipAddress();
                uspsAccount.SetStateProvinceCode(carriers.Endpoint + "/usps/ShippingAPI.dll");
                uspsAccount.SetPostalCode("USER1");
                usps.SetSettings(uspsAccount);
                usps.GetRequestText().SetZipCode("60601");
                usps.GetResponseText().SetZipCode("90210");
                usps.SubmitRateRequest();
                var uspsRates = new ServiceDetailList(usps.GetCertify(), true);

                // each carrier's services for the 4.5 lb package (billed as 5 lb), the charge rising with the speed of the service
                Assert.Equal(new[] { "UPS Ground", "UPS 3-Day Select®", "UPS 2nd Day Air®", "UPS Next Day Air®" }, upsRates.Select(r => r.ServiceTypeDescription).ToArray());
                Assert.Equal(new[] { "14.31", "23.98", "34.07", "57.13" }, upsRates.Select(r => r.ListNetCharge).ToArray());
                Assert.Equal(new[] { "FEDEX_GROUND", "FEDEX_2_DAY", "STANDARD_OVERNIGHT", "PRIORITY_OVERNIGHT" }, fedexRates.Select(r => r.ServiceTypeDescription).ToArray());
                Assert.Equal(new[] { "15.75", "37.94", "59.64", "69.94" }, fedexRates.Select(r => r.AccountNetCharge).ToArray());
                Assert.Equal(new[] { "Priority Mail 2-Day", "Priority Mail Express 1-Day", "USPS Retail Ground" }, uspsRates.Select(r => r.ServiceTypeDescription).ToArray());
                Assert.Equal(new[] { "13.12", "44.12", "11.56" }, uspsRates.Select(r => r.ListNetCharge).ToArray());
            }
        }
    }
}
