using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.SqlServer
{
    /// <summary>The SQL FenneNix's list generators build (DataServiceAttributes.PagedList / List with FilterField.BuildFilter),
    /// run by the SQL Server stand-in on the shipped schema: a batch of DECLARE/SET parameters, a table variable with an
    /// IDENTITY filled by INSERT ... SELECT ... ORDER BY, filters and sorts on a joined field's alias
    /// ([tblMakeUseType_MakeUseTypeID].MakeUseTypeName), LIKE and = compared without regard to case, FilterLogic's OR,
    /// IN, a count result set, then the page joined back to the table variable.</summary>
    public class GeneratedSqlTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public GeneratedSqlTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void ItemsListedByJoinedFieldFilterSortedAndPaged()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int alpha, beta;
            using (var db = fx.Connect())
            {
                alpha = Convert.ToInt32(db.ExecScalar("INSERT INTO tblMakeUseType (MakeUseTypeName, ItemType) VALUES ('Alpha " + tag + "', " + (int)ItemTypeEnum.Part + ") SELECT IDENT_CURRENT('tblMakeUseType')"));
                beta = Convert.ToInt32(db.ExecScalar("INSERT INTO tblMakeUseType (MakeUseTypeName, ItemType) VALUES ('Beta " + tag + "', " + (int)ItemTypeEnum.Part + ") SELECT IDENT_CURRENT('tblMakeUseType')"));
            }
            // the first CacheManager use reloads the configuration under Mono, dropping the fixture's DatabaseConnection: take it first
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var session = fx.Session();
            foreach (var d in new[] { Tuple.Create("Bolt", alpha), Tuple.Create("Washer", beta), Tuple.Create("Nut", beta) })
                new PartItem(session) { FullName = d.Item1 + "-" + tag, Description = d.Item1 + " " + tag, UomRef = new EntityRef { Id = 1 }, ItemGroupRef = new EntityRef { Id = d.Item2 }, Price = 1m }.Save(ItemTypeEnum.Part);

            // group name LIKE (other case), newest group name first, then description: Beta's Nut, Washer | Alpha's Bolt
            Func<int, string[]> page = n =>
            {
                var filter = new Filter();
                filter.Fields.Add(new FilterField { PropertyName = "ItemGroupRef.Name", FilterValueArray = tag.ToUpperInvariant(), Operator = FilterOpEnum.ncLike });
                var sort = new Sort();
                sort.Fields.Add(new SortField { PropertyName = "ItemGroupRef.Name", Direction = SortDirEnum.Desc });
                sort.Fields.Add(new SortField { PropertyName = "Description", Direction = SortDirEnum.Asc });
                var paging = new Paging { PageNumber = n, RecordsPerPage = 2 };
                var items = new ItemService(fx.Session()).PagedList(filter, sort, paging);
                Assert.Equal(3, paging.TotalRecords);
                return items.Select(i => i.Description).ToArray();
            };
            Assert.Equal(new[] { "Nut " + tag, "Washer " + tag }, page(1));
            Assert.Equal(new[] { "Bolt " + tag }, page(2));

            // joined name = (other case) OR description IN (...), in FilterLogic's form, sorted on the joined name
            var filters = new List<FilterField>
            {
                new FilterField { PropertyName = "ItemGroupRef.Name", FilterValueArray = "ALPHA " + tag },
                new FilterField { PropertyName = "Description", FilterValueArray = "Nut " + tag + ",Nothing", Operator = FilterOpEnum.ncIn },
            };
            var byName = new Sort();
            byName.Fields.Add(new SortField { PropertyName = "ItemGroupRef.Name", Direction = SortDirEnum.Asc });
            var list = new ItemService(fx.Session()).List(filters, byName, "({0} OR {1})");
            Assert.Equal(new[] { "Bolt " + tag, "Nut " + tag }, list.Select(i => i.Description).ToArray());
            Assert.Equal(new[] { alpha, beta }, list.Select(i => i.ItemGroupRef.Id).ToArray());

            // a view's computed column (qryNames.TranTypeID, a constant of each UNION ALL branch) against the filter's nvarchar
            // parameter and quoted IN values: SQL Server converts them to the column's int
            using (var db = fx.Connect())
                db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Buyer " + tag + "', 'Buyer " + tag + "') INSERT INTO Vendor (Name) VALUES ('Buyer " + tag + " Supply')");
            var names = new CustomerOrVendorService(fx.Session()).List(new List<FilterField>
            {
                new FilterField { PropertyName = "RecordType", FilterValueArray = ((int)RecordTypeEnum.Customer).ToString() },
                new FilterField { PropertyName = "RecordType", FilterValueArray = "120,999", Operator = FilterOpEnum.ncIn },   // IN ('120','999')
                new FilterField { PropertyName = "Name", FilterValueArray = "buyer " + tag, Operator = FilterOpEnum.ncLike },
            });
            Assert.Equal(new[] { "Buyer " + tag }, names.Select(n => n.Name).ToArray());
        }

        [Fact]
        public void ShipDocsListedInFilterLogicsFormLeaveOutTheCustomerReturns()
        {
            // tblShipDoc holds ship docs and customer returns: ShipDocService's default filter (TranType) stays beside FilterLogic
            int no = 900000 + new Random().Next(99999);
            using (var db = fx.Connect())
            {
                int customer = Convert.ToInt32(db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Shipper " + no + "', 'Shipper " + no + "') SELECT IDENT_CURRENT('Customer')"));
                int shipTo = Convert.ToInt32(db.ExecScalar("INSERT INTO tblAddresses (AddSourceID, AddTitle) VALUES (" + customer + ", 'Primary') SELECT IDENT_CURRENT('tblAddresses')"));
                foreach (var d in new[] { Tuple.Create(no, RecordTypeEnum.ShipDoc), Tuple.Create(no + 1, RecordTypeEnum.CustomerReturn) })
                    db.ExecNonQuery("INSERT INTO tblShipDoc (SDID, SDTranType, SDCustomerID, SDShipToID) VALUES (" + d.Item1 + ", " + (int)d.Item2 + ", " + customer + ", " + shipTo + ")");
            }
            var filters = new List<FilterField>
            {
                new FilterField { PropertyName = "DocNo", FilterValueArray = no + "," + (no + 1), Operator = FilterOpEnum.ncIn },
                new FilterField { PropertyName = "Memo", FilterValueArray = "Nothing " + no },
            };
            try { new CompanyPrefService(fx.Session()).GetPrefValue("UpdateKitPrice", typeof(bool), false); } catch (NullReferenceException) { }
            var list = new ShipDocService(fx.Session()).List(filters, null, "({0} OR {1})");
            Assert.Equal(new[] { no }, list.Select(d => d.DocNo).ToArray());
        }
    }
}
