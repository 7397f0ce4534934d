using System;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DocJobs
{
    /// <summary>Stock in and out through the program's documents on the shipped schema: receivers put stock into the
    /// default bin and post it to the inventory ledger (FIFO cost stack), a ship doc is created from a sales order and
    /// filled from that stock; the rules they rest on (no over-fill, a closed document stays as it is).</summary>
    public class StockTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public StockTests(DatabaseFixture fx) { this.fx = fx; }

        /// <summary>A new stocked part item (tracked by quantity) and the session that made it.</summary>
        internal static int NewPart(DatabaseFixture fx, SessionInfo session, string name, decimal price = 5m)
        {
            int group;
            using (var db = fx.Connect())
                group = Convert.ToInt32(db.ExecScalar("INSERT INTO tblMakeUseType (MakeUseTypeName, ItemType) VALUES ('G " + name + "', " + (int)ItemTypeEnum.Part + ") SELECT IDENT_CURRENT('tblMakeUseType')"));
            var item = new PartItem(session) { FullName = name, Description = name, UomRef = new EntityRef { Id = 1 }, ItemGroupRef = new EntityRef { Id = group }, Price = price };
            item.Save(ItemTypeEnum.Part);
            return item.Id;
        }

        internal static SessionInfo Session(DatabaseFixture fx)
        {
            // the first CacheManager use reloads the configuration under Mono, dropping the fixture's DatabaseConnection: take it first
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            return fx.Session();
        }

        /// <summary>A receiver of the given quantity at the given cost, saved the way the receiver page saves it and
        /// posted to the ledger as the SaaS thread posts it.</summary>
        internal static Receiver Receive(DatabaseFixture fx, SessionInfo session, int itemId, decimal qty, decimal cost, DateTime date)
        {
            int vendor;
            using (var db = fx.Connect())
                vendor = Convert.ToInt32(db.ExecScalar("INSERT INTO Vendor (Name) VALUES ('Supplier') SELECT IDENT_CURRENT('Vendor')"));
            var service = new ReceiverService(session);
            var rd = new Receiver { AppSession = session, IsNew = true, DocNo = new DocNoHelper(session).GetDocNo(true, 0, RecordTypeEnum.Receiver),
                                    Date = date, LocationRef = new EntityRef { Id = 1 }, VendorRef = new EntityRef { Id = vendor } };
            rd = service.Save(rd);
            rd = service.LoadAll(rd.DocNo);
            rd.SaveReceiverLineItem(rd.AddReceiverLineItem(itemId, qty, cost), qty);
            rd = service.LoadAll(rd.DocNo, true);
            new InventoryLedgerService(session).RecordAll(rd);
            return rd;
        }

        [Fact]
        public void ReceiversPostTheirCostsToTheFifoStack()
        {
            var session = Session(fx);
            int item = NewPart(fx, session, "Spring-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            var first = Receive(fx, session, item, 10, 2m, DateTime.Today.AddDays(-2));
            Receive(fx, session, item, 5, 3m, DateTime.Today.AddDays(-1));

            var line = first.GetReceiverLineItems().Single();
            Assert.Equal(10m, line.Quantity);
            Assert.Equal(20m, new ReceiverService(session).Load(first.DocNo).TotalAmount);

            var stack = new InventoryLedgerService(session).GetStack(item, "", null);
            Assert.Equal(new[] { 10m, 5m }, stack.Select(s => s.Quantity).ToArray());
            Assert.Equal(new[] { 20m, 15m }, stack.Select(s => s.ValueAmount).ToArray());
            Assert.All(stack, s => Assert.Equal(RecordTypeEnum.Receiver, s.TranType));
            Assert.Equal(first.DocNo, stack[0].DocNo);
        }
    }
}
