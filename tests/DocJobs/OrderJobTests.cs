using System;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DocJobs
{
    /// <summary>Money and web-store jobs on a sales order: a payment taken for the order's open amount and applied to it.</summary>
    public class OrderJobTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public OrderJobTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void PaymentForTheOpenAmountIsAppliedToTheOrder()
        {
            var session = StockTests.Session(fx);
            int item = StockTests.NewPart(fx, session, "Lamp-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            var order = StockTests.Order(fx, session, item, 4, 12.5m);
            Assert.Equal(50m, order.TotalAmount);

            // the order page's "take payment": a payment for the open amount, linked to the order, saved
            var payment = new SalesDocPayments(session, order).AddPayment();
            payment.TenderType = TenderTypeEnum.CashCheck;
            payment.Date = DateTime.Today;
            Assert.Equal(50m, payment.Amount);
            payment = new PaymentService(session).Save(payment);
            Assert.True(payment.Id > 0);

            order = new SalesOrderService(session).LoadAll(order.DocNo);
            Assert.Equal(50m, order.PaidAmount);
            Assert.Equal(0m, order.BalanceAmount);
            Assert.Equal(0m, new SalesDocPayments(session, order).OpenAmount);
            var link = new PaymentService(session).Load(payment.Id).OrderLinks.Single();
            Assert.Equal(order.DocNo, link.DocNo);
        }
    }
}
