using System;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DataJobs
{
    /// <summary>Items and sales orders on the shipped schema, through the program's own services: a part item saved with
    /// Item.Save and listed by ItemService filtered and paged; a sales order saved by SalesOrderService with two lines added
    /// the way the order page adds them (AddRegularSalesOrderLineItem + SaveRegularSalesOrderLineItem).</summary>
    public class ItemAndOrderTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public ItemAndOrderTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void PartItemsAreSavedAndListedFilteredAndPaged()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int group;
            using (var db = fx.Connect())
                group = Convert.ToInt32(db.ExecScalar("INSERT INTO tblMakeUseType (MakeUseTypeName, ItemType) VALUES ('Parts " + tag + "', " + (int)ItemTypeEnum.Part + ") SELECT IDENT_CURRENT('tblMakeUseType')"));
            // the first CacheManager use reloads the configuration under Mono, dropping the fixture's DatabaseConnection: take it first
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var session = fx.Session();
            foreach (var d in new[] { "Bolt", "Nut", "Washer" })
            {
                var item = new PartItem(session) { FullName = d + "-" + tag, Description = d + " " + tag, UomRef = new EntityRef { Id = 1 }, ItemGroupRef = new EntityRef { Id = group }, Price = 2.5m };
                item.Save(ItemTypeEnum.Part);
                Assert.True(item.Id > 0);
            }
            var filter = new Filter();
            filter.Fields.Add(new FilterField { PropertyName = "ItemGroupRef.Id", FilterValueArray = group.ToString(), FieldType = DataTypeEnum.ncInt });
            var sort = new Sort();
            sort.Fields.Add(new SortField { PropertyName = "Description" });
            var paging = new Paging { PageNumber = 2, RecordsPerPage = 2 };
            var page = new ItemService(fx.Session()).PagedList(filter, sort, paging);
            Assert.Equal(3, paging.TotalRecords);
            Assert.Equal(new[] { "Washer " + tag }, page.Select(i => i.Description).ToArray());
        }
    
        [Fact]
        public void SalesOrderIsSavedWithTwoLines()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int group, customer, shipTo;
            using (var db = fx.Connect())
            {
                group = Convert.ToInt32(db.ExecScalar("INSERT INTO tblMakeUseType (MakeUseTypeName, ItemType) VALUES ('Sold " + tag + "', " + (int)ItemTypeEnum.Part + ") SELECT IDENT_CURRENT('tblMakeUseType')"));
                customer = Convert.ToInt32(db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Buyer " + tag + "', 'Buyer " + tag + "') SELECT IDENT_CURRENT('Customer')"));
                shipTo = Convert.ToInt32(db.ExecScalar("INSERT INTO tblAddresses (AddTitle, AddSourceID, AddAddr1, AddCity) VALUES ('Ship to', " + customer + ", '1 Main St', 'Springfield') SELECT IDENT_CURRENT('tblAddresses')"));
            }
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var session = fx.Session();
            var items = new[] { "Gear", "Shaft" }.Select(d =>
            {
                var item = new PartItem(session) { FullName = d + "-" + tag, Description = d, UomRef = new EntityRef { Id = 1 }, ItemGroupRef = new EntityRef { Id = group }, Price = 4m };
                item.Save(ItemTypeEnum.Part);
                return item.Id;
            }).ToArray();

            var order = new SalesOrderService(session).Save(new SalesOrder(session) { IsNew = true, CustomerRef = new EntityRef { Id = customer }, ShipToRef = new EntityRef { Id = shipTo }, Date = DateTime.Today, PromiseDate = DateTime.Today.AddDays(7), LocationRef = new EntityRef { Id = 10 } });
            Assert.True(order.DocNo > 0);
            order = new SalesOrderService(session).LoadAll(order.DocNo);   // the order page adds lines to the saved order
            order.SaveRegularSalesOrderLineItem(order.AddRegularSalesOrderLineItem(items[0], 2, 3m));
            order.SaveRegularSalesOrderLineItem(order.AddRegularSalesOrderLineItem(items[1], 5));

            var loaded = new SalesOrderService(fx.Session()).LoadAll(order.DocNo);
            Assert.Equal(customer, loaded.CustomerRef.Id);
            Assert.Equal(2, loaded.LineItems.Count);
            var lines = loaded.LineItems.OfType<RegularSalesOrderLineItem>().OrderBy(l => l.ItemRef.Id).ToArray();
            Assert.Equal(items, lines.Select(l => l.ItemRef.Id).ToArray());
            Assert.Equal(new[] { 2m, 5m }, lines.Select(l => l.Quantity).ToArray());
            Assert.Equal(new[] { 3m, 4m }, lines.Select(l => l.Price).ToArray());
        }

        [Fact]
        public void SalesOrderSavedFromACopyOlderThanAnotherUsersSaveTwoHoursLaterIsRefused()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int customer, shipTo;
            using (var db = fx.Connect())
            {
                customer = Convert.ToInt32(db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Buyer " + tag + "', 'Buyer " + tag + "') SELECT IDENT_CURRENT('Customer')"));
                shipTo = Convert.ToInt32(db.ExecScalar("INSERT INTO tblAddresses (AddTitle, AddSourceID, AddAddr1, AddCity) VALUES ('Ship to', " + customer + ", '1 Main St', 'Springfield') SELECT IDENT_CURRENT('tblAddresses')"));
            }
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var session = fx.Session();
            var order = new SalesOrderService(session).Save(new SalesOrder(session) { IsNew = true, CustomerRef = new EntityRef { Id = customer }, ShipToRef = new EntityRef { Id = shipTo }, Date = DateTime.Today, PromiseDate = DateTime.Today.AddDays(7), LocationRef = new EntityRef { Id = 10 } });
            using (var db = fx.Connect())   // another user saves the order two hours (and half a minute) later
                db.ExecNonQuery("UPDATE tblSalesOrder SET SOLastModified = DATEADD(second, 7230, SOLastModified) WHERE SOID = " + order.DocNo + " AND SOTranTypeID = 7");
            Assert.Equal(FenneNix.Resources.ValidationErrors.Concurrency, Assert.Throws<Exception>(() => new SalesOrderService(session).Save(order)).Message);   // the copy saved before it
        }
    }
}
