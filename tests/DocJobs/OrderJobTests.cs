using System;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DocJobs
{
    /// <summary>Money and web-store jobs: a payment taken for a sales order's open amount and applied to it; a web-store cart
    /// started for a customer, finalized to its total and checked out to a sales order.</summary>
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
        [Fact]
        public void CartIsStartedForTheCustomerFinalizedToItsTotalAndCheckedOutToASalesOrder()
        {
            var session = StockTests.Session(fx);
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int bulb = StockTests.NewPart(fx, session, "Bulb-" + tag, 2.5m), cord = StockTests.NewPart(fx, session, "Cord-" + tag, 7m);
            int customer;
            using (var db = fx.Connect())
            {
                customer = Convert.ToInt32(db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Shopper " + tag + "', 'Shopper') SELECT IDENT_CURRENT('Customer')"));
                db.ExecNonQuery("INSERT INTO tblAddresses (AddTitle, AddSourceID, AddAddr1, AddCity, AddIsActive, AddDefault) VALUES ('Home', " + customer + ", '1 Elm St', 'Peoria', 1, 1)");
            }

            var service = new CartService(session);
            var cart = service.StartCart(customer);
            Assert.True(cart.CartId > 0);
            Assert.Equal("Shopper " + tag, cart.CustomerName);
            Assert.Contains(service.GetActiveCarts(), c => c.CartId == cart.CartId && c.CustomerId == customer);

            // the store adds the lines at the customer's prices, lists them, and finalizes the cart
            cart = new CartItemService(session).AddRegularItemsToCart(cart, new System.Collections.Generic.List<CartItem>
            {
                new CartItem { ItemId = bulb, Quantity = 4 },
                new CartItem { ItemId = cord, Quantity = 1 }
            });
            var items = new CartItemService(session).GetItemsForDisplay(cart.CartId);
            Assert.Equal(new[] { 10m, 7m }, items.OrderBy(i => i.ItemId).Select(i => i.PriceExt).ToArray());
            cart = service.FinalizeCart(cart, items);
            Assert.Equal(0m, cart.DiscountAmount);
            Assert.Equal(0m, cart.EstimatedSalesTax);
            Assert.Equal(17m, cart.Amount);

            // checkout: the cart becomes a sales order with its lines, and the cart is no longer active
            var order = (SalesOrder)new SalesOrder(session) { Date = DateTime.Today, PromiseDate = DateTime.Today }.CreateSalesOrderFromCart(cart);
            order = new SalesOrderService(session).LoadAll(order.DocNo);
            Assert.Equal(customer, order.CustomerRef.Id);
            Assert.Equal(new[] { 4m, 1m }, order.LineItems.OrderBy(l => l.ItemRef.Id).Select(l => l.Quantity).ToArray());
            Assert.Equal(new[] { 2.5m, 7m }, order.LineItems.Cast<SalesOrderLineItem>().OrderBy(l => l.ItemRef.Id).Select(l => l.Price).ToArray());
            Assert.DoesNotContain(service.GetActiveCarts(), c => c.CartId == cart.CartId);
        }
    }
}
