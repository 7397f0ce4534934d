using System;
using System.Collections.Generic;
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
                                    Date = date, LocationRef = new EntityRef { Id = 10 }, VendorRef = new EntityRef { Id = vendor } };
            rd = service.Save(rd);
            rd = service.LoadAll(rd.DocNo);
            rd.SaveReceiverLineItem(rd.AddReceiverLineItem(itemId, qty, cost), qty);
            InventoryThreadHelper.RecalcAvailWithParam(itemId, session);   // what the save's thread does, here before the next step
            rd = service.LoadAll(rd.DocNo, true);
            new InventoryLedgerService(session).RecordAll(rd);
            return rd;
        }

        /// <summary>A saved sales order of one line for a new customer, as the order page makes it.</summary>
        internal static SalesOrder Order(DatabaseFixture fx, SessionInfo session, int itemId, decimal qty, decimal price)
        {
            int customer, shipTo;
            using (var db = fx.Connect())
            {
                customer = Convert.ToInt32(db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Buyer', 'Buyer') SELECT IDENT_CURRENT('Customer')"));
                shipTo = Convert.ToInt32(db.ExecScalar("INSERT INTO tblAddresses (AddTitle, AddSourceID, AddAddr1, AddCity) VALUES ('Ship to', " + customer + ", '1 Main St', 'Springfield') SELECT IDENT_CURRENT('tblAddresses')"));
            }
            var order = new SalesOrderService(session).Save(new SalesOrder(session) { IsNew = true, CustomerRef = new EntityRef { Id = customer }, ShipToRef = new EntityRef { Id = shipTo },
                Date = DateTime.Today, PromiseDate = DateTime.Today.AddDays(7), LocationRef = new EntityRef { Id = 10 } });
            order = new SalesOrderService(session).LoadAll(order.DocNo);
            order.SaveRegularSalesOrderLineItem(order.AddRegularSalesOrderLineItem(itemId, qty, price));
            return new SalesOrderService(session).LoadAll(order.DocNo);
        }

        static ShipDoc ShipFromOrder(SessionInfo session, SalesOrder order)
        {
            var result = new ShipDocService(session).CreateFromSO(new List<OrderToFill> { new OrderToFill { DocNo = order.DocNo, TranType = RecordTypeEnum.SalesOrder, PromiseDate = order.PromiseDate } }).Single();
            Assert.True(string.IsNullOrEmpty(result.Message), result.Message);
            return new ShipDocService(session).LoadAll(result.ResultDocNo, true);
        }

        [Fact]
        public void FillBeyondTheStockIsRefused()
        {
            var session = Session(fx);
            int item = NewPart(fx, session, "Hose-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Receive(fx, session, item, 5, 2m, DateTime.Today.AddDays(-1));
            var order = Order(fx, session, item, 8, 9m);

            var sd = ShipFromOrder(session, order);
            var line = sd.GetShipDocLineItems().Single();
            Assert.Equal(5m, line.Quantity);                       // what the bins hold, not what was ordered
            InventoryThreadHelper.RecalcAvailWithParam(item, session);
            Assert.Equal(ErrorCodeEnum.ZeroInventory, sd.AttemptFill(line, 3));
            Assert.Equal(5m, new ShipDocService(session).LoadAll(sd.DocNo, true).GetShipDocLineItems().Single().Bins.Sum(b => b.Quantity));
            Assert.False(new SalesOrderService(session).LoadAll(order.DocNo).IsReadOnly);
        }

        [Fact]
        public void AFullyShippedOrderIsClosedAndNoLongerEditable()
        {
            var session = Session(fx);
            int item = NewPart(fx, session, "Pump-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Receive(fx, session, item, 5, 2m, DateTime.Today.AddDays(-1));
            var order = Order(fx, session, item, 5, 9m);
            ShipFromOrder(session, order);

            order = new SalesOrderService(session).LoadAll(order.DocNo);
            Assert.True(order.IsClosed);
            Assert.True(order.IsReadOnly);
            var e = Assert.ThrowsAny<Exception>(() => order.DeleteLine(order.LineItems[0].Id));
            Assert.Equal(FenneNix.Resources.ValidationErrors.SOIsReadOnly, e.Message);
        }

        [Fact]
        public void ShipDocIsCreatedFromTheSalesOrderAndFilledFirstInFirstOut()
        {
            var session = Session(fx);
            int item = NewPart(fx, session, "Valve-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Receive(fx, session, item, 10, 2m, DateTime.Today.AddDays(-2));
            Receive(fx, session, item, 5, 3m, DateTime.Today.AddDays(-1));
            var order = Order(fx, session, item, 12, 9m);

            var result = new ShipDocService(session).CreateFromSO(new List<OrderToFill> { new OrderToFill { DocNo = order.DocNo, TranType = RecordTypeEnum.SalesOrder, PromiseDate = order.PromiseDate } }).Single();
            Assert.True(string.IsNullOrEmpty(result.Message), result.Message);
            Assert.Equal(RecordTypeEnum.ShipDoc, result.ResultTranType);

            var sd = new ShipDocService(session).LoadAll(result.ResultDocNo, true);
            Assert.Equal(order.CustomerRef.Id, sd.CustomerRef.Id);
            var line = sd.GetShipDocLineItems().Single();
            Assert.Equal(12m, line.Quantity);
            Assert.Equal(order.DocNo, line.LinkedInfo.DocNo);
            Assert.Equal(12m, line.Bins.Sum(b => b.Quantity));
            Assert.Equal(108m, sd.SubTotalAmount);

            // the shipment's use takes the older receipt first: 10 at 2 and 2 at 3
            new InventoryLedgerService(session).RecordAll(sd);
            var use = new InventoryLedgerService(session).GetStack(item, "", null, sd.DocNo, RecordTypeEnum.ShipDoc).Single();
            Assert.Equal(-12m, use.Quantity);
            Assert.Equal(-26m, use.ValueAmount);
            Assert.True(use.IsCosted);
            var sources = new InventoryLedgerService(session).GetStack(item, "", null, null, RecordTypeEnum.Receiver, loadUses: true);
            Assert.Equal(new[] { -10m, -2m }, sources.Select(s => s.Uses.Sum(u => u.Quantity)).ToArray());
        }

        [Fact]
        public void ShipDocFillDeletedLeavesTheLedgerOnUpdateStatus()
        {
            var session = Session(fx);
            int item = NewPart(fx, session, "Cable-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Receive(fx, session, item, 4, 2m, DateTime.Today.AddDays(-1));
            var sd = ShipFromOrder(session, Order(fx, session, item, 4, 9m));
            new InventoryLedgerService(session).RecordAll(sd);

            var line = sd.GetShipDocLineItems().Single();
            DBConn db = session.GetDBContext();
            try { line.DeleteFillBin(session, sd, line.Bins.Single().Id, db); }   // as a location change drops a fill, the ledger left to UpdateStatus
            finally { DBFunc.HandleCloseConnection(db); }
            new InventoryLedgerService(session).UpdateStatus(sd);

            Assert.Empty(new InventoryLedgerService(session).GetStack(item, "", null, null, RecordTypeEnum.Receiver, loadUses: true).Single().Uses);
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

        [Fact]
        public void StockMovedBetweenBinsTakesTheCostItsMoveTookWhenAnOlderReceiptIsDatedBeforeIt()
        {
            var session = Session(fx);
            int item = NewPart(fx, session, "Chain-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            int shelf;
            using (var db = fx.Connect())
                shelf = Convert.ToInt32(db.ExecScalar("INSERT INTO tblBin (BinName, LocID, IsActive, IsDefault, IsAvailable) VALUES ('Shelf " + item + "', 10, 1, 0, 1) SELECT IDENT_CURRENT('tblBin')"));
            var first = Receive(fx, session, item, 10, 2m, DateTime.Today.AddDays(-2));
            var second = Receive(fx, session, item, 5, 3m, DateTime.Today.AddDays(-1));
            int move = new AdjustmentService(session).MoveBins(new List<BinMoveDetail> { new BinMoveDetail { LocationRef = new EntityRef { Id = 10 }, ItemRef = new EntityRef { Id = item },
                FromBinRef = new EntityRef { Id = first.GetReceiverLineItems().Single().Bins.Single().BinRef.Id }, ToBinRef = new EntityRef { Id = shelf },
                LotOrSerialNo = "", Quantity = 4, Date = DateTime.Today } }).Single();
            InventoryThreadHelper.RecalcAvailWithParam(item, session);
            new InventoryLedgerService(session).RecordAll(new AdjustmentService(session).LoadAll(move, true));

            // the second receipt dated before the first: the move takes 4 of it at 3, and the shelf's 4 are worth what it took
            second.Date = DateTime.Today.AddDays(-3);
            new ReceiverService(session).Save(second);
            new InventoryLedgerService(session).UpdateMovementStartDateOnly(second);   // what the save's date change posts with IsSaaS on
            var moved = new InventoryLedgerService(session).GetStack(item, "", null, move, RecordTypeEnum.Adjustment);
            Assert.Equal(-12m, moved.Single(r => r.Quantity < 0).ValueAmount);
            Assert.Equal(12m, moved.Single(r => r.Quantity > 0).ValueAmount);
        }

        [Fact]
        public void StockTransferredToAnotherLocationTakesTheCostItLeftWith()
        {
            var session = Session(fx);
            int item = NewPart(fx, session, "Wheel-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Receive(fx, session, item, 10, 2m, DateTime.Today.AddDays(-1));
            int annex = new LocationService(session).Save(new Location { Name = "Annex " + item, IsActive = true }).Id;
            var service = new TransferService(session);
            var transfer = service.Save(new Transfer { IsNew = true, DocNo = new DocNoHelper(session).GetDocNo(true, 0, RecordTypeEnum.Transfer), Date = DateTime.Today,
                FromLocationRef = new EntityRef { Id = 10 }, ToLocationRef = new EntityRef { Id = annex } });
            transfer = service.LoadAll(transfer.DocNo);
            transfer.AppSession = session;
            transfer.SaveTransferLineItem(transfer.AddTransferLineItem(item), 4);
            InventoryThreadHelper.RecalcAvailWithParam(item, session);
            transfer = service.LoadAll(transfer.DocNo, true);
            var line = (TransferLineItem)transfer.LineItems.Single();
            var ledger = new InventoryLedgerService(session);
            ledger.RecordAll(transfer);
            foreach (var bin in line.ToBins)
                ledger.Record(transfer, line, bin);   // the to side, as the transfer's fill thread posts it with IsSaaS on

            // the 4 leave the main location at the receipt's 2 and arrive in the annex worth what they took
            var moved = new InventoryLedgerService(session).GetStack(item, "", null, transfer.DocNo, RecordTypeEnum.Transfer);
            Assert.Equal(-8m, moved.Single(r => r.Quantity < 0).ValueAmount);
            Assert.Equal(8m, moved.Single(r => r.Quantity > 0).ValueAmount);
        }

        [Fact]
        public void ShipDocLineDeletedLeavesTheNextLineItsFills()
        {
            var session = Session(fx);
            int belt = NewPart(fx, session, "Belt-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            int gear = NewPart(fx, session, "Gear-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Receive(fx, session, belt, 2, 2m, DateTime.Today.AddDays(-1));
            Receive(fx, session, gear, 3, 2m, DateTime.Today.AddDays(-1));
            var order = Order(fx, session, belt, 2, 9m);
            order.SaveRegularSalesOrderLineItem(order.AddRegularSalesOrderLineItem(gear, 3, 9m));

            var sd = ShipFromOrder(session, new SalesOrderService(session).LoadAll(order.DocNo));
            Assert.True(sd.DeleteLine(sd.GetShipDocLineItems().Single(l => l.ItemRef.Id == belt).Id));
            var line = new ShipDocService(session).LoadAll(sd.DocNo, true).GetShipDocLineItems().Single();
            Assert.Equal(1, line.LineNo);
            Assert.Equal(3m, line.Bins.Sum(b => b.Quantity));   // the gear line, now line 1, keeps its fills
        }

        [Fact]
        public void ShipDocCreatedFromTheSalesOrderTakesItsCustomFieldValue()
        {
            var session = Session(fx);
            const string fields = "UPDATE refCustomFields SET QBField = {0} WHERE NCField = 'NCCustom1' AND NCTable IN ('tblSalesOrder', 'tblShipDoc')";
            string cached = CacheManager.ConstructKey(session.TenantId, RecordTypeEnum.None, "CustomFields");
            using (var db = fx.Connect())
                db.ExecNonQuery(string.Format(fields, "'Dock'"));   // a custom field of the same caption on orders and ship docs
            CacheManager.RemoveCache(cached);
            try
            {
                int item = NewPart(fx, session, "Crate-" + Guid.NewGuid().ToString("N").Substring(0, 6));
                Receive(fx, session, item, 3, 2m, DateTime.Today.AddDays(-1));
                var order = Order(fx, session, item, 3, 9m);
                using (var db = fx.Connect())
                    db.ExecNonQuery("UPDATE tblSalesOrder SET NCCustom1 = 'Dock 4' WHERE SOID = " + order.DocNo);

                var sd = ShipFromOrder(session, order);
                Assert.Equal("Dock 4", sd.CustomFields.Single(c => c.Caption == "Dock").Value);
            }
            finally
            {
                using (var db = fx.Connect())
                    db.ExecNonQuery(string.Format(fields, "NULL"));
                CacheManager.RemoveCache(cached);
            }
        }
    }
}
