using System;
using System.IO;
using System.Linq;
using System.Threading;
using FenneNix;
using FenneNix.Master;
using Stubs.Services;
using Xunit;

namespace Tests.Services
{
    [CollectionDefinition("AppSettings", DisableParallelization = true)]
    public class AppSettingsCollection { }

    // The mail, printing and billing jobs of 002 FenneNix, each through its stand-in on a free 127.0.0.1 port
    // (alone, as they set appSettings).
    [Collection("AppSettings")]
    public class MailPrintBillingTests
    {
        [Fact]
        public void Email_SentThroughEmailSender_IsReadBackFromTheSmtpStandIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "smtp-" + Guid.NewGuid().ToString("N"));
            using (var smtp = new SmtpStandIn(HttpStandIn.FreePort(), folder))
            {
                smtp.Start();
                // (Mono's SmtpClient refuses default credentials, so the settings give a user the stand-in accepts)
                // the system mail settings (the EmailForwarder setting of Web.config) name the stand-in as SMTP host and port
                FenneNix.Properties.Settings.Default["EmailForwarder"] = "SMTPserver=127.0.0.1;SMTPPort=" + smtp.Port + ";SMTPEnableSsl=false;SMPTUserName=orders;SMPTPassword=secret;DefaultFromEmail=orders@example.com;DefaultFromDisplay=Orders";
                System.Web.HttpRuntime.Cache.Remove("SystemEmailInfo");
                new EmailSender().Send("buyer@example.com", "Order SO-1001 shipped", "Your order has shipped.");

                string eml = null;
                for (int i = 0; i < 100 && eml == null; i++) { Thread.Sleep(100); eml = Directory.GetFiles(folder, "*.eml").FirstOrDefault(); }
                Assert.NotNull(eml);
                string text = File.ReadAllText(eml);
                Assert.Contains("X-Envelope-From: orders@example.com", text);
                Assert.Contains("X-Envelope-To: buyer@example.com", text);
                Assert.Contains("Subject: Order SO-1001 shipped", text);
                Assert.Contains("Your order has shipped.", text);
            }
            Directory.Delete(folder, true);
        }

        /// <summary>Sets an appSetting as the application's config file would: Mono's client configuration builds AppSettings
        /// anew from the loaded section at each read, so the entry goes into that section; a configuration system that keeps
        /// one collection gets it there.</summary>
        internal static void SetAppSetting(string name, string value)
        {
            const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
            var system = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", Any).GetValue(null);
            var property = system.GetType().GetProperty("Configuration", Any);
            var config = property == null ? null : (System.Configuration.Configuration)property.GetValue(system);
            if (config != null)
            {
                config.AppSettings.Settings.Remove(name);
                config.AppSettings.Settings.Add(name, value);
            }
            var all = System.Configuration.ConfigurationManager.AppSettings;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetField("_readOnly", Any).SetValue(all, false);
            all[name] = value;
            Assert.True(value == System.Configuration.ConfigurationManager.AppSettings[name], system.GetType() + " does not keep " + name);
        }

        [Fact]
        public void PrinterList_ComesFromPrintNode_ForThisMachinesComputer()
        {
            using (var web = new WebStandIn(HttpStandIn.FreePort(), Path.GetTempPath(), new[] { "Zebra ZP450", "HP LaserJet" }))
            {
                web.Start();
                SetAppSetting("PrintNodeApiUrl", web.Endpoint);
                var printers = new PrintNodeHelper { api_key_production = "tenant-17-key" }.GetPrintersList();
                Assert.Equal(new[] { "Zebra ZP450", "HP LaserJet" }, printers.Select(p => p.Value).ToArray());
            }
        }

        [Fact]
        public void LabelPrintJob_AsksForThePaperThatFitsTheLabelBest()
        {
            using (var web = new WebStandIn(HttpStandIn.FreePort(), Path.GetTempPath(), new[] { "Zebra ZP450" }))
            {
                web.Start();
                SetAppSetting("PrintNodeApiUrl", web.Endpoint);
                var helper = new PrintNodeHelper { api_key_production = "tenant-17-key" };
                int printer = int.Parse(helper.GetPrintersList().Single().Key);
                // an 8 x 10 in label: Letter leaves 0.5 x 1 in of it, A4 0.27 x 1.69 in; 4 x 6 in is too small
                var label = new LabelEditModel { Container = new SavedLabelSize { PageWidth = 8, PageHeight = 10, UnitOfMeasurement = UnitOfMeasurementEnum.Inch } };
                dynamic record = new System.Dynamic.ExpandoObject();
                record.DocNo = 1001;
                helper.PrintJobs(printer, "Address", new System.Collections.Generic.KeyValuePair<string, object>("ShipDoc", record), label, "JVBERi0xLjQK");
                Assert.Equal("Letter", (string)web.PrintJobs.Single()["options"]["paper"]);
            }
        }

        [Fact]
        public void RateEstimate_ForUpsFedExAndUsps_StopsAtTheCarrierComponentsLicenceCheck()
        {
            // no runtime licence key is set (NsoftRTL) and none may be made: each carrier's rate component refuses before any request
            var components = new System.Collections.Generic.Dictionary<ShippingCarrierType, string> { { ShippingCarrierType.AO_UPS, "Upsrates" }, { ShippingCarrierType.AO_Fedex, "Fedexrates" }, { ShippingCarrierType.AO_USPS, "Uspsrates" } };
            foreach (var carrier in components.Keys)
            {
                var estimator = new ShippingRateEstimator
                {
                    FromZip = "10001", FromState = "NY", FromCountry = "US", ToZip = "94105", ToState = "CA", ToCountry = "US",
                    Weight = 5, Length = 10, Width = 8, Height = 6, NumPackages = 1, WeightMeasure = "LBS",
                    shippingCarrierAccount = new ShippingCarrierAccount { Name = carrier.ToString(), DeliveryServices = "", ShippingCarrierRef = new EntityRef { Id = (int)carrier, Name = carrier.ToString() } }
                };
                var e = Assert.Throws<Exception>(() => estimator.CalculateRate(null));
                Assert.StartsWith(FenneNix.Resources.ValidationErrors.ErrorGetting + " " + carrier + " : ", e.Message);
                Assert.Equal("nsoftware.InShip", e.InnerException.GetType().Namespace);
                Assert.StartsWith("No valid runtime license for " + components[carrier], e.InnerException.Message);
            }
        }

        [Fact]
        public void TenantBilling_ChargeThroughAuthorizeNet_IsAnsweredUnpaid()
        {
            using (var web = new WebStandIn(HttpStandIn.FreePort(), Path.GetTempPath(), new string[0]))
            {
                web.Start();
                SetAppSetting("AuthorizeNetProductionUrl", web.Endpoint);
                SetAppSetting("AuthorizeNetSandboxUrl", web.Endpoint);
                var contract = new TenantContract { TenantId = 17, CardXXXX = "4111111111111111", CardExpMonth = 12, CardExpYear = 2030, CVVData = "123", CardFirstName = "Ann", CardLastName = "Lee", CardAddress = "1 Main St", CardZip = "10001" };
                // the charge CreateStubPayment makes when a tenant subscribes (InitiateRecurringBilling); no test here marks it paid
                var charge = typeof(TenantContractService).GetMethod("ProcessPayment", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => charge.Invoke(new TenantContractService(), new object[] { contract, 49.95m }));
                Assert.Equal("Error: E00027  The transaction was unsuccessful.", e.InnerException.Message);
            }
        }
    }
}
