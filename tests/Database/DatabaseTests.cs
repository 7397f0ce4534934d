using System;
using System.Collections.Generic;
using FenneNix;
using Xunit;

namespace Tests.Database
{
    /// <summary>The database that ships with FenneNix (002_FenneNix/Database), loaded into the SQL Server stand-in and used
    /// through the program's own DBConn with the batches its services send (database_procedures.txt, database_sql_shapes.txt).</summary>
    public class DatabaseTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public DatabaseTests(DatabaseFixture fx) { this.fx = fx; }

        static int Id(DBConn db, string insert, string table) => Convert.ToInt32(db.ExecScalar(insert + " SELECT IDENT_CURRENT('" + table + "')"));
        static int NextDocNo(DBConn db, string table, string col) => Convert.ToInt32(db.ExecScalar("SELECT ISNULL(Max(" + col + "),0) + 1 FROM " + table));
        static decimal Dec(DBConn db, string sql) => Convert.ToDecimal(db.ExecScalar(sql));

        /// <summary>A new adjustment's header: the document its stock moves belong to (a deleted one's go with it).</summary>
        static int NewAdjustment(DBConn db)
        {
            int adj = NextDocNo(db, "tblAdj", "AdjID");
            db.ExecNonQuery("INSERT INTO tblAdj (AdjID, AdjTranID, AdjLocationID, AdjDate) VALUES (" + adj + ",1,10,GETDATE())");
            return adj;
        }

        static int NewItem(DBConn db, string name, decimal price) =>
            Id(db, "INSERT INTO [ItemInventory] ([FullName],[Name],[SalesDesc],[NCItemTypeID],[NCUnitOfMeasureID],[Price],[PurchaseCost],[IsActive],[SyncQB],[HasLotSer]) VALUES ('"
                   + name + "','" + name + "','" + name + "',101,1," + price + ",4,1,1,0)", "ItemInventory");

        static void Move(DBConn db, int tranType, int docNo, int line, int item, decimal qty) =>
            db.ExecNonQuery("INSERT INTO tblItemLot (ItemLotTxnTypeID, ItemLotSourceID, ItemLotItemID, ItemLotRefNo1, ItemLotRefNo2, ItemLotRefNo3, ItemLotBinID, ItemLotQty, ItemLotCreateDate) VALUES ("
                            + tranType + "," + docNo + "," + item + "," + line + ",0,0,1," + qty + ",GETDATE())");

        [Fact]
        public void AdministratorOfTheReadmeSignsIn()
        {
            using (var db = fx.Connect())
            {
                Assert.Equal("7.1.3", db.ExecScalar("SELECT PreferenceValue FROM CompanyPreference WHERE PreferenceName = 'ELVODEX_Version'"));
                using (var r = db.ExecReader("select top 1 * from Login where email = 'admin@elvodex.local'"))
                {
                    Assert.True(r.Read());
                    Assert.True(Convert.ToBoolean(r["IsActive"]));
                    int salt = Convert.ToInt32(r["PasswordSalt"]);
                    Assert.Equal(r["PasswordEncrypted"], new Password().ComputeSaltedHash("Elvodex#2026", salt));
                    Assert.NotEqual(r["PasswordEncrypted"], new Password().ComputeSaltedHash("elvodex#2026", salt));
                }
                Assert.Equal("admin", db.ExecScalar("SELECT u.Username FROM [User] u INNER JOIN Login l ON l.UnqiueId = u.NCUserID AND l.UserTypeId = 470 INNER JOIN refRole r ON r.Id = u.RoleId WHERE l.Email = 'admin@elvodex.local'"));
                Assert.Equal(1, Convert.ToInt32(db.ExecScalar("SELECT COUNT(*) FROM tblRMAStatus WHERE TranTypeId = 7 AND IsActive = 1 and DisplayOrder = 1")));
            }
            using (var master = fx.Connect("master"))
                Assert.Equal("ELVODEX Sample Company", master.ExecScalar("SELECT Tenant.CompanyName FROM Tenant INNER JOIN TenantLogin ON Tenant.Id = TenantLogin.TenantId INNER JOIN [Login] ON TenantLogin.LoginId = Login.Id WHERE Login.Email = 'admin@elvodex.local' AND TenantLogin.IsActive = 1"));
            using (var keys = fx.Connect("NCKEYS"))
                Assert.Equal(0, Convert.ToInt32(keys.ExecScalar("SELECT COUNT(*) FROM NCKeys")));
        }

        [Fact]
        public void RecalcAvailAfterAdjustmentGivesTheNewAvailableQuantity()
        {
            using (var db = fx.Connect())
            {
                int item = NewItem(db, "Recalc widget", 10);
                int adj = NewAdjustment(db);
                db.ExecNonQuery("INSERT INTO tblAdjItem (AdjItemAdjID, AdjItemAdjTranID, AdjItemDisplayOrder, AdjItemItemID, AdjItemQuantity) VALUES (" + adj + ",1,1," + item + ",12)");
                Move(db, 1, adj, 1, item, 12);
                InventoryThreadHelper.RecalcAvail(fx.Session());
                string status = "SELECT {0} FROM elvodex_qryInventoryStatusByItem WHERE ItemId = " + item;
                Assert.Equal(12m, Dec(db, string.Format(status, "Available")));

                // a sales order commits 5: no longer available, still on hand
                Move(db, 7, NextDocNo(db, "tblSalesOrder", "SOID"), 1, item, -5);
                InventoryThreadHelper.RecalcAvailWithParam(item, fx.Session());
                Assert.Equal(7m, Dec(db, string.Format(status, "Available")));
                Assert.Equal(5m, Dec(db, string.Format(status, "Committed")));
                Assert.Equal(12m, Dec(db, string.Format(status, "OnHand")));

                // a second adjustment takes 2 out
                Move(db, 1, NewAdjustment(db), 1, item, -2);
                InventoryThreadHelper.RecalcAvailWithParam(item, fx.Session());
                Assert.Equal(5m, Dec(db, string.Format(status, "Available")));
                Assert.Equal(10m, Dec(db, "SELECT Quantity FROM ItemInventory WHERE NCItemInventoryID = " + item));
            }
        }

        [Fact]
        public void PriceLevelPricesComeFromGetItemPrices()
        {
            using (var db = fx.Connect())
            {
                int item = NewItem(db, "Priced widget", 10);
                int level = Id(db, "INSERT INTO tblPriceLevel (Name, PriceLevelTypeID, Rate, IsActive, SyncQB) VALUES ('Wholesale', 40, 0, 1, 1)", "tblPriceLevel");
                db.ExecNonQuery("INSERT INTO tblPriceLevelDetail (PriceLevelID, DetailID, Rate) VALUES (" + level + "," + item + ", 7.5)");

                int onLevel = Id(db, "INSERT INTO Customer (FullName, Name, PriceNameID, IsActive, SyncQB) VALUES ('Level customer','Level customer'," + level + ",1,1)", "Customer");
                int plain = Id(db, "INSERT INTO Customer (FullName, Name, IsActive, SyncQB) VALUES ('Plain customer','Plain customer',1,1)", "Customer");

                var prices = new PriceLevelHelper(fx.Session());
                Assert.Equal(7.5m, prices.GetPrice(level, item, 1m, 1m));                    // sp_GetItemPrices_AOW for the level
                Assert.Equal(15m, prices.GetPrice(level, item, 1m, 2m));                     // a unit of two: the price per base unit times two
                Assert.Equal(3.75m, prices.GetPrice(level, item, 1m, 1m, 0, 2m));            // an exchange rate of two: the level's price converted once
                Assert.Equal(7.5m, prices.GetPrice(item, 1m, onLevel));                      // sp_GetPrice: the customer's level
                Assert.Equal(10m, prices.GetPrice(item, 1m, plain));                         // no level: the standard price
                var list = prices.GetItemPrices(item, 1m, 1m, 0, 1m, onLevel);
                Assert.Equal(new[] { 0, level }, list.ConvertAll(p => p.Id).ToArray());
                Assert.Equal(new[] { 10m, 7.5m }, list.ConvertAll(p => p.Rate).ToArray());
            }
        }

        [Fact]
        public void SalesOrderOfTwoLinesIsShippedFilledAndClosed()
        {
            using (var db = fx.Connect())
            {
                int a = NewItem(db, "SO widget", 10), b = NewItem(db, "SO gadget", 20);
                int so = NextDocNo(db, "tblSalesOrder", "SOID");
                db.ExecNonQuery("INSERT INTO tblSalesOrder (SOID, SOTranTypeID, SOCustomerID, SOOrderDate, SOShipFromID) VALUES (" + so + ",7,1,GETDATE(),10)");
                db.ExecNonQuery("INSERT INTO tblSalesOrderItem (SOISOID, SOISOTranTypeID, SOIDisplayOrder, SOIItemID, SOIQuantity, SOIPrice, SOIConversionRate, SOIIsTaxable) VALUES ("
                                + so + ",7,1," + a + ",4,10,1,0)");
                db.ExecNonQuery("INSERT INTO tblSalesOrderItem (SOISOID, SOISOTranTypeID, SOIDisplayOrder, SOIItemID, SOIQuantity, SOIPrice, SOIConversionRate, SOIIsTaxable) VALUES ("
                                + so + ",7,2," + b + ",6,20,1,0)");
                db.ExecNonQuery("EXEC sp_UpdateSOVariables " + so + ",7");
                Assert.Equal(160m, Dec(db, "SELECT SOAmount FROM tblSalesOrder WHERE SOID = " + so + " AND SOTranTypeID = 7"));

                int sd = NextDocNo(db, "tblShipDoc", "SDID");
                db.ExecNonQuery("INSERT INTO tblShipDoc (SDID, SDTranType, SDCustomerID, SDDate) VALUES (" + sd + ",4,1,GETDATE())");
                string line = "INSERT INTO tblShipDocItem (SDISDID, SDISDTranTypeID, SDIDisplayOrder, SDISOILItemID, SDISOILSOID, SDISOILSOTranTypeID, SDISOILDisplayOrder, SDIQuantity) VALUES (" + sd + ",4,{0},{1}," + so + ",7,{2},{3})";
                db.ExecNonQuery(string.Format(line, 1, a, 1, 4));
                db.ExecNonQuery(string.Format(line, 2, b, 2, 2));
                db.ExecNonQuery(string.Format("exec sp_UpdateSOShipped {0}, {1}", "'" + so + "'", 7));
                Assert.Equal(4m, Dec(db, "SELECT SOIQtyShipped FROM tblSalesOrderItem WHERE SOISOID = " + so + " AND SOIDisplayOrder = 1"));
                Assert.True(Convert.ToBoolean(db.ExecScalar("SELECT SOIIsCleared FROM tblSalesOrderItem WHERE SOISOID = " + so + " AND SOIDisplayOrder = 1")));
                Assert.Equal(2m, Dec(db, "SELECT SOIQtyShipped FROM tblSalesOrderItem WHERE SOISOID = " + so + " AND SOIDisplayOrder = 2"));
                Assert.Equal(1, Convert.ToInt32(db.ExecScalar(string.Format("EXEC sp_GetFilledStatus_AOW {0},{1}", so, 7))));
                Assert.Equal(0, Convert.ToInt32(db.ExecScalar(string.Format(" sp_IsSalesOrderClosed_ELVODEX {0}, {1} ", so, 7))));

                db.ExecNonQuery(string.Format(line, 3, b, 2, 4));
                db.ExecNonQuery(string.Format("exec sp_UpdateSOShipped {0}, {1}", "'" + so + "'", 7));
                Assert.Equal(2, Convert.ToInt32(db.ExecScalar(string.Format("EXEC sp_GetFilledStatus_AOW {0},{1}", so, 7))));
                Assert.Equal(1, Convert.ToInt32(db.ExecScalar(string.Format(" sp_IsSalesOrderClosed_ELVODEX {0}, {1} ", so, 7))));
            }
        }

        [Fact]
        public void CustomFieldLoadsByItsIdWhenNoFieldIsCachedYet()
        {
            // the first CacheManager use reloads the configuration under Mono (PageServicesTests): take it first
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            SessionInfo session = fx.Session();
            CacheManager.RemoveCache(CacheManager.ConstructKey(session.TenantId, RecordTypeEnum.None, "CustomFields"));
            Assert.Equal("NCCustom1", new CustomFieldDataService(session).Load(16).Name);
        }

        [Fact]
        public void CarrierAccountSavedWithAServiceRemovedLeavesItInactive()
        {
            int ground, express;
            using (var db = fx.Connect())
            {
                ground = Id(db, "INSERT INTO ShippingCarrierEstimatorServices (CarrierID, ServiceName, IsActive) VALUES (4, 'Ground', 0)", "ShippingCarrierEstimatorServices");
                express = Id(db, "INSERT INTO ShippingCarrierEstimatorServices (CarrierID, ServiceName, IsActive) VALUES (4, 'Express', 0)", "ShippingCarrierEstimatorServices");
            }
            var service = new ShippingCarrierAccountService(fx.Session());
            var account = service.Save(new ShippingCarrierAccount { Name = "Canada Post", ShippingCarrierRef = new EntityRef { Id = 4 }, DeliveryServices = ground + "," + express });
            account.DeliveryServices = ground.ToString();   // Express taken out of the selection
            service.Save(account);
            using (var db = fx.Connect())
            {
                Assert.True(Convert.ToBoolean(db.ExecScalar("SELECT IsActive FROM ShippingCarrierEstimatorServices WHERE ID = " + ground)));
                Assert.False(Convert.ToBoolean(db.ExecScalar("SELECT IsActive FROM ShippingCarrierEstimatorServices WHERE ID = " + express)));
            }
        }

        [Fact]
        public void ListPagingProcedureGetsTheFiltersAsItsWhere()
        {
            using (var db = fx.Connect())
            {
                NewItem(db, "Filtered lamp", 10);
                NewItem(db, "Other lamp", 10);
                // a list's paging procedure as NCList.Display calls it (sp_List<Name>Paging): @Where narrows its rows
                db.ExecNonQuery("CREATE PROCEDURE [dbo].[sp_ListLampsPaging] @Where nvarchar(max), @OrderBy nvarchar(255), @sortDir nvarchar(10), @pageNumber int, @recordsPerPage int AS BEGIN "
                    + "DECLARE @sql nvarchar(max); SET @sql = 'SELECT FullName FROM ItemInventory'; IF @Where <> '' SET @sql = @sql + ' WHERE ' + @Where; EXEC (@sql); END");
            }
            var names = new List<string>();
#pragma warning disable 612
            var list = new NCList { AppSession = fx.Session(), Name = "Lamps" };
#pragma warning restore 612
            using (var r = list.Display(new List<FilterField> { new FilterField { FieldName = "FullName", FilterValueArray = "Filtered lamp" } }, "FullName", 1, 10))
                while (r.Read()) names.Add(Convert.ToString(r["FullName"]));
            Assert.Equal(new[] { "Filtered lamp" }, names);
        }

        [Fact]
        public void TimeBasedItemsComeFromListService()
        {
            int hours, service, part;
            using (var db = fx.Connect())
            {
                hours = Id(db, "INSERT INTO tblUnitOfMeasure (UOMMeasure, UOMShort, UOMActive, UOMIsDateTime, IsActive) VALUES ('Hour','hr',1,1,1)", "tblUnitOfMeasure");
                service = Id(db, "INSERT INTO ItemInventory (FullName, Name, NCItemTypeID, NCUnitOfMeasureID, IsActive, SyncQB) VALUES ('Labour','Labour',105," + hours + ",1,1)", "ItemInventory");
                part = NewItem(db, "Timeless widget", 10);
            }
            var names = new Dictionary<int, string>();
            using (var r = new ListService(fx.Session()).GetList("listfortimebaseditems"))
                while (r.Read()) names[Convert.ToInt32(r["Name"])] = Convert.ToString(r["Desc"]);
            Assert.Equal("Labour", names[service]);
            Assert.False(names.ContainsKey(part));
        }

        [Fact]
        public void InventoryStatusViewReadsAsAPagedList()
        {
            using (var db = fx.Connect())
            {
                var items = new List<int>();
                for (int i = 1; i <= 3; i++)
                {
                    int item = NewItem(db, "Paged widget " + i, 10);
                    Move(db, 1, NewAdjustment(db), 1, item, i * 10);
                    items.Add(item);
                }
                db.ExecNonQuery(" EXEC sp_RecalcAvailWithParam '" + string.Join(",", items) + "'");
                // the batch DataServiceAttributes<T>.PagedList sends (database_sql_shapes.txt, section 3), page 2 of 2 rows
                string sql = "SET NOCOUNT ON\r\nDECLARE @RecsPerPage int, @Page int, @FirstRec int, @LastRec int\r\nSET @Page =2\r\nSET @RecsPerPage =2\r\n"
                    + " DECLARE @TempTable table (ID bigint IDENTITY, TableId bigint)\r\nINSERT INTO @TempTable (TableId)\r\n"
                    + "SELECT [elvodex_qryInventoryStatusByItem].ItemId FROM [elvodex_qryInventoryStatusByItem] WHERE [elvodex_qryInventoryStatusByItem].ItemId IN (" + string.Join(",", items) + ")"
                    + " ORDER BY [elvodex_qryInventoryStatusByItem].Available Desc\r\n"
                    + "SET @FirstRec = (@Page - 1) * @RecsPerPage\r\nSET @LastRec = (@Page * @RecsPerPage + 1)\r\n"
                    + " SELECT count (*) as TotalRecords FROM @TempTable\r\n"
                    + " SELECT [elvodex_qryInventoryStatusByItem].ItemId, [elvodex_qryInventoryStatusByItem].Available, [elvodex_qryInventoryStatusByItem].OnHand FROM [elvodex_qryInventoryStatusByItem]"
                    + " INNER JOIN @TempTable T ON T.TableId =[elvodex_qryInventoryStatusByItem].ItemId WHERE T.ID > @FirstRec AND T.ID < @LastRec  ORDER BY T.ID";
                using (var r = db.ExecReader(sql))
                {
                    Assert.True(r.Read());
                    Assert.Equal(3, Convert.ToInt32(r["TotalRecords"]));
                    Assert.True(r.NextResult());
                    Assert.True(r.Read());
                    Assert.Equal(items[0], Convert.ToInt32(r["ItemId"]));
                    Assert.Equal(10m, Convert.ToDecimal(r["Available"]));
                    Assert.False(r.Read());
                }
            }
        }
    }
}
