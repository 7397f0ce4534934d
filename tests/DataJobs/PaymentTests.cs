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

        [Fact]
        public void RefundAppliedToACustomerReturnGivesTheReturnsExternalId()
        {
            string txn = "TX-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int sd, applied;
            using (var db = fx.Connect())
            {
                sd = Convert.ToInt32(db.ExecScalar("SELECT ISNULL(MAX(SDID), 0) + 1 FROM tblShipDoc"));
                db.ExecNonQuery("INSERT INTO tblShipDoc (SDID, SDTranType, SDDate, SDFXRate, SDTargetTranType, SDQBTxnID) VALUES (" + sd + ", 10, GETDATE(), 1, 5, '" + txn + "')");
                int refund = Convert.ToInt32(db.ExecScalar("INSERT INTO Payment (PaymentTranType, Amount, FXRate) VALUES (670, -20, 1) SELECT IDENT_CURRENT('Payment')"));
                int from = Convert.ToInt32(db.ExecScalar("INSERT INTO CustomerLedger (DocNo, TranType, Amount) VALUES (" + refund + ", 670, -20) SELECT IDENT_CURRENT('CustomerLedger')"));
                int to = Convert.ToInt32(db.ExecScalar("INSERT INTO CustomerLedger (DocNo, TranType, Amount) VALUES (" + sd + ", 10, 20) SELECT IDENT_CURRENT('CustomerLedger')"));
                applied = Convert.ToInt32(db.ExecScalar("INSERT INTO CustomerLedgerApplied (AmountApplied, CustomerLedgerFromID, CustomerLedgerToID) VALUES (20, " + from + ", " + to + ") SELECT IDENT_CURRENT('CustomerLedgerApplied')"));
            }
            var session = fx.Session();
            Assert.Equal(txn, new CustomerLedgerAppliedRefundPaymentService(session).Load(applied).ExternalId);
            Assert.Equal(txn, new PaymentService(session).GetDocExternalTxnId(sd, RecordTypeEnum.CustomerReturn));
        }
    }
}
