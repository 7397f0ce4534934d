using System;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DataJobs
{
    /// <summary>A card payment through GatewayTransactionService.ProcessPayment: the Icharge component's licence check
    /// stays in force, so the charge is refused and the saved transaction is not approved.</summary>
    public class PaymentTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public PaymentTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void CardChargeIsRefusedBehindTheLicenceCheck()
        {
            int gateway;
            using (var db = fx.Connect())
                gateway = Convert.ToInt32(db.ExecScalar("INSERT INTO Gateways (Nickname, GatewayID, Username, Password, EmulatorURL) VALUES ('Cards', 1, 'login', 'pw', 'http://127.0.0.1:9/') SELECT IDENT_CURRENT('Gateways')"));
            var payment = new Payment { PaymentGatewayRef = new EntityRef { Id = gateway }, Amount = 12.5m, ExchangeRate = 1, RefNumber = "INV-1",
                CreditCard = new CreditCardInfo { CreditCardNo = "4111111111111111", ExpMonth = 12, ExpYear = 2030, CreditCardName = "Pat Buyer" } };
            var tran = new GatewayTransactionService(fx.Session()).ProcessPayment(payment);
            Assert.False(tran.ResponseApproved);
            Assert.False(string.IsNullOrEmpty(tran.ResponseText));
            Assert.True(tran.Id > 0);
            Assert.EndsWith("1111", tran.CardNumberMasked);
        }
    }
}
