using System;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DataJobs
{
    /// <summary>Items and sales orders on the shipped schema, through the program's own services: a part item saved with
    /// Item.Save and listed by ItemService filtered and paged.</summary>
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
    }
}
