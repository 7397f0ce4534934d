using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DocJobs
{
    /// <summary>Planning and production jobs: reorder analysis over a small set of stocked items; a work order's components
    /// consumed from stock.</summary>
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
                LocationFilter = new List<int> { 10 } });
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

        [Fact]
        public void WorkOrderComponentsAreConsumedFromStock()
        {
            var session = StockTests.Session(fx);
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int product = StockTests.NewPart(fx, session, "Fan-" + tag), motor = StockTests.NewPart(fx, session, "Motor-" + tag);
            StockTests.Receive(fx, session, motor, 10, 4m, DateTime.Today.AddDays(-1));
            int process;
            using (var db = fx.Connect())
            {
                process = Convert.ToInt32(db.ExecScalar("SELECT ISNULL(MAX(ProcessID), 0) + 1 FROM tblProcess"));
                db.ExecNonQuery("INSERT INTO tblProcess (ProcessID, ProcessName, LocationID) VALUES (" + process + ", 'Assemble " + tag + "', 10)");
            }

            // a work order for 3 fans, one step, 2 motors a fan
            var wo = new WorkOrder { AppSession = session, IsNew = true, DocNo = new DocNoHelper(session).GetDocNo(true, 0, RecordTypeEnum.WorkOrder),
                ItemRef = new EntityRef { Id = product }, QuantityOrdered = 3, Date = DateTime.Today, PromiseDate = DateTime.Today.AddDays(3), LocationRef = new EntityRef { Id = 10 } };
            wo.SaveWorkOrder(wo);
            wo = new WorkOrderService(session).LoadByDocNo(wo.DocNo);
            var step = wo.SaveStep(new WorkOrderStep { WOID = wo.Id, StepRef = new EntityRef { Id = process }, LocationRef = new EntityRef { Id = 10 }, UomRef = new EntityRef { Id = 1 }, StepNo = 1 });
            wo = new WorkOrderService(session).LoadByDocNo(wo.DocNo);
            var component = wo.SaveWorkOrderComponent(wo.AddWorkOrderComponent(motor, step.Id, 6));
            InventoryThreadHelper.RecalcAvailWithParam(motor, session);
            Assert.Equal(ErrorCodeEnum.None, wo.AttemptToFill(component, 10, 6));

            wo = new WorkOrderService(session).LoadByDocNo(wo.DocNo, true, true);
            var consumed = wo.Steps.Single().Components.Single();
            Assert.Equal(motor, consumed.ItemRef.Id);
            Assert.Equal(6m, consumed.Quantity);
            Assert.Equal(0m, consumed.QuantityRemaining);
            InventoryThreadHelper.RecalcAvailWithParam(motor, session);
            Assert.Equal(4m, new InventoryService(session).List(new[] { motor }, 10).Sum(i => i.Available));
        }

        [Fact]
        public void BomComponentWithoutUseUnitHasItsItemsUnit()
        {
            var session = StockTests.Session(fx);
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            int product = StockTests.NewPart(fx, session, "Lamp-" + tag), bulb = StockTests.NewPart(fx, session, "Bulb-" + tag);
            using (var db = fx.Connect())
            {
                int bom = Convert.ToInt32(db.ExecScalar("INSERT INTO tblBOM (ItemID) VALUES (" + product + ") SELECT IDENT_CURRENT('tblBOM')"));
                int step = Convert.ToInt32(db.ExecScalar("INSERT INTO tblBOMProcess (BOMID, DisplayOrder) VALUES (" + bom + ", 1) SELECT IDENT_CURRENT('tblBOMProcess')"));
                // two components, so that the second's id is not the bulb's unit (Each, 1)
                db.ExecNonQuery("INSERT INTO tblBOMComponents (BOMProcessID, CompItemID, CompDisplayOrder, QuantityPer) VALUES (" + step + ", " + bulb + ", 1, 2)");
                db.ExecNonQuery("INSERT INTO tblBOMComponents (BOMProcessID, CompItemID, CompDisplayOrder, QuantityPer) VALUES (" + step + ", " + bulb + ", 2, 3)");
            }
            var component = new BOMService(session).LoadAll(product).Steps.Single().Components.Last();
            Assert.Equal(1, component.UomRef.Id);
            Assert.Equal("ea", component.UomRef.Name);
        }
    }
}
