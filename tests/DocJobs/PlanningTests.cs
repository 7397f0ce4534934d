using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DocJobs
{
    /// <summary>Planning jobs: reorder analysis over a small set of stocked items.</summary>
    public class PlanningTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public PlanningTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void ReorderAnalysisListsTheItemsBelowTheirReorderPoint()
        {
            var session = StockTests.Session(fx);
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int low = StockTests.NewPart(fx, session, "Fuse-" + tag), enough = StockTests.NewPart(fx, session, "Cable-" + tag);
            using (var db = fx.Connect())
            {
                db.ExecNonQuery("UPDATE ItemInventory SET ReorderPoint = 10, ReorderAmount = 20 WHERE NCItemInventoryID = " + low);
                db.ExecNonQuery("UPDATE ItemInventory SET ReorderPoint = 2, ReorderAmount = 5 WHERE NCItemInventoryID = " + enough);
            }
            StockTests.Receive(fx, session, low, 3, 1m, DateTime.Today.AddDays(-1));
            StockTests.Receive(fx, session, enough, 5, 1m, DateTime.Today.AddDays(-1));

            var service = new ReorderAnalysisService(session);
            var roa = service.Save(new ReorderAnalysis { Name = "Low stock " + tag, RecordType = RecordTypeEnum.PurchaseOrder, ShowItemWhenOption = ShowItemWhenOptionEnum.ReorderPoint,
                LocationFilter = new List<int> { 1 } });
            var result = service.Run(roa.Id);

            var rows = new ReorderAnalysisResultItemService(session).List(new List<FilterField> { new FilterField { IsHidden = true, PropertyName = "ROIRId", FilterValueArray = result.Id.ToString(), FieldType = DataTypeEnum.ncInt } });
            var row = rows.Single();
            Assert.Equal(low, row.ItemRef.Id);
            Assert.Equal(3m, row.Available);
            Assert.Equal(10m, row.ReorderPoint);
            Assert.True(row.IsBelowReorderPoint);
            Assert.Equal(20m, row.SuggestedOrderQuantity);
            Assert.NotNull(service.Load(roa.Id).FinishedDateTime);
        }
    }
}
