using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DataJobs
{
    /// <summary>DataServiceAttributes&lt;T&gt; as the program uses it for a simple entity: BinService inserts, loads,
    /// updates a bin and lists the bins of one location filtered, sorted and paged.</summary>
    public class BinServiceTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public BinServiceTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void BinIsInsertedLoadedUpdatedAndPaged()
        {
            int loc;
            using (var db = fx.Connect())
                loc = Convert.ToInt32(db.ExecScalar("INSERT INTO tblLocations (LocLocation) VALUES ('Bins " + Guid.NewGuid().ToString("N").Substring(0, 6) + "') SELECT IDENT_CURRENT('tblLocations')"));
            var ids = new List<int>();
            foreach (var name in new[] { "C-3", "A-1", "B-'2'" })
                ids.Add(new BinService(fx.Session()).Save(new Bin { Name = name, LocationRef = new EntityRef { Id = loc } }).Id);
            Assert.All(ids, id => Assert.True(id > 0));
            var bin = new BinService(fx.Session()).Load(ids[2]);
            Assert.Equal("B-'2'", bin.Name);
            Assert.Equal(loc, bin.LocationRef.Id);
            bin.Name = "B-2"; bin.IsAvailable = false;
            new BinService(fx.Session()).Save(bin);
            bin = new BinService(fx.Session()).Load(ids[2]);
            Assert.Equal("B-2", bin.Name);
            Assert.False(bin.IsAvailable);

            var filter = new Filter();
            filter.Fields.Add(new FilterField { PropertyName = "LocationRef.Id", FilterValueArray = loc.ToString(), Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncInt });
            var sort = new Sort();
            sort.Fields.Add(new SortField { PropertyName = "Name", Direction = SortDirEnum.Desc });
            var paging = new Paging { PageNumber = 1, RecordsPerPage = 2 };
            var page1 = new BinService(fx.Session()).PagedList(filter, sort, paging);
            Assert.Equal(new[] { "C-3", "B-2" }, page1.Select(b => b.Name).ToArray());
            Assert.Equal(3, paging.TotalRecords);
            paging.PageNumber = 2;
            Assert.Equal(new[] { "A-1" }, new BinService(fx.Session()).PagedList(filter, sort, paging).Select(b => b.Name).ToArray());
        }
    }
}
