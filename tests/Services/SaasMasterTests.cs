using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using FenneNix.Master;
using Newtonsoft.Json.Linq;
using Stubs.Services;
using Tests.Database;
using Xunit;

namespace Tests.Services
{
    // The SaaS master jobs of 002 FenneNix (Master, Service/Master) as library calls on the shipped master database.
    [Collection("AppSettings")]
    public class SaasMasterTests : IClassFixture<DatabaseFixture>
    {
        public SaasMasterTests(DatabaseFixture fx)
        {
            FenneNix.Properties.Settings.Default["MasterContr"] = "Data Source=127.0.0.1," + fx.Port + ";Initial Catalog=master;User ID=sa;Password=secret;Encrypt=false;Connect Timeout=10";
        }

        [Fact]
        public void Tenant_SavedWithItsFields_LoadsBack()
        {
            var guid = Guid.NewGuid();
            int id = new TenantService().Save(new Tenant { TenantGuid = guid, CompanyName = "Acme Tools", Street = "5 Elm St", Floor = "2", City = "Chicago",
                StateCode = "IL", CountryCode = "US", TaxCountryCode = "US", Zip = "60601", IsActive = true, DateTimeCreated = DateTime.UtcNow,
                DateTimeModified = DateTime.UtcNow, TrialStartDate = new DateTime(2026, 3, 2), TimeZoneId = 6, OLD_CustomerID = 77 }).Id;

            var t = new TenantService().Load(id);
            Assert.Equal(new object[] { guid, "Acme Tools", "5 Elm St", "IL", "US", new DateTime(2026, 3, 2), (short?)6, (int?)77 },
                new object[] { t.TenantGuid, t.CompanyName, t.Street, t.StateCode, t.CountryCode, t.TrialStartDate, t.TimeZoneId, t.OLD_CustomerID });
        }

        [Fact]
        public void GrowsumoReferral_PostsOneJsonBody()
        {
            using (var web = new WebStandIn(HttpStandIn.FreePort(), System.IO.Path.GetTempPath(), new string[0]))
            {
                web.Start();
                MailPrintBillingTests.SetAppSetting("GrowsumoApiUrl", web.Endpoint);
                new PendingSignupService().Save(new PendingSignup { SignupGuid = Guid.NewGuid(), Email = "ref@signup.test", TenantId = 1, Referrer = "growsumo", DatetimeSent = DateTime.UtcNow });

                typeof(TenantContractService).GetMethod("GrowSumoTransaction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new TenantContractService(), new object[] { 1, 85m, 7 });
                for (int i = 0; i < 100 && web.Referrals.Count == 0; i++) Thread.Sleep(100);

                string referral = web.Referrals.Single();
                Assert.StartsWith("ref_signup_test ", referral);
                var body = JObject.Parse(referral.Substring(referral.IndexOf(' ') + 1));
                Assert.Equal(8500, (int)body["amount"]);
            }
        }

        [Fact]
        public void PaymentAppliedToOpenInvoices_MarksTheInvoicePaid()
        {
            var open = new TenantInvoiceService().Save(new TenantInvoice { TenantId = 1, Date = DateTime.UtcNow.Date, TotalAmount = 43.20m, TaxAmount = 3.20m,
                Items = new List<TenantInvoiceItem> { new TenantInvoiceItem { ItemId = 1, Quantity = 2, Price = 20m, TaxRate = 0.08m } } });

            decimal subtotal = new TenantPaymentService().ApplyPaymentToOpenInvoices(new TenantPayment { TenantId = 1, Date = DateTime.UtcNow.Date, Amount = 43.20m, CheckNo = "1001" });

            Assert.Equal(40.00m, subtotal);
            Assert.Equal(43.20m, new TenantInvoiceService().Load(open.Id).PaidAmount);
            Assert.Empty(new TenantInvoiceService().GetOpenInvoice(1));
        }

        [Fact]
        public void ContractStartedOnTodaysDay_IsBilledToday()
        {
            // the billing run bills from the day after its last run up to today, today included
            var today = DateTime.UtcNow.Date;
            var contract = (TenantContract)typeof(TenantContractService).GetMethod("InternalSave", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new TenantContractService(), new object[] { new TenantContract { TenantId = 4242, StartDate = new DateTime(2025, 1, today.Day), IsConfirmed = true } });

            var billable = (List<TenantContract>)typeof(TenantContractService).GetMethod("GetBillableContracts", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new TenantContractService(), new object[] { today, today });
            Assert.Contains(billable, c => c.Id == contract.Id);
        }
    }
}
