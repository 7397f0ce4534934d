using System.Collections.Generic;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.Standins
{
    // The report designer's seeded definitions (refReportGrouping / refReportSource / refReportSourceGrouping): the
    // Sales Orders grouping gives its two data sources, and a report over orders joined to their lines runs.
    public class ReportDefinitionTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public ReportDefinitionTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void SalesOrdersGrouping_ReportOverOrdersAndTheirLines_Runs()
        {
            using (var db = fx.Connect())
            {
                int so = System.Convert.ToInt32(db.ExecScalar("INSERT INTO tblSalesOrder (SOTranTypeID, SOOrderDate) VALUES (7, GETDATE()) SELECT IDENT_CURRENT('tblSalesOrder')"));
                db.ExecNonQuery("INSERT INTO tblSalesOrderItem (SOISOTranTypeID, SOISOID, SOIDisplayOrder, SOIDescription) VALUES (7, " + so + ", 1, 'Widget'), (7, " + so + ", 2, 'Gadget')");

                // the first CacheManager use reloads the configuration under Mono, dropping the fixture's DatabaseConnection: take it first
                try { new CompanyPrefService(fx.Session()).GetPrefValue("QtyDecimal", typeof(int), 2); } catch (System.NullReferenceException) { }
                var session = fx.Session();
                var grouping = new ReportGroupingService(session).BuildDataSources(1);
                Assert.Equal("Sales Orders", grouping.Name);
                var orders = grouping.DataSources.First(d => d.SourceId == 1);
                var lines = grouping.DataSources.First(d => d.SourceId == 2);
                Assert.Equal("tblSalesOrder", orders.TableName);
                Assert.Equal("tblSalesOrderItem", lines.TableName);

                var report = new NCReport(session, grouping);
                report.DataSources.Add(new ReportDataSourceRef { SourceKey = orders.Key });
                report.DataSources.Add(new ReportDataSourceRef { SourceKey = lines.Key, JoinKey = lines.Joins.Keys.First() });
                report.Columns.Add(new ReportColumn { ReportDataSourceKey = orders.Key + "?", PropertyName = "SOID" });
                report.Columns.Add(new ReportColumn { ReportDataSourceKey = lines.Key + "?" + lines.Joins.Keys.First(), PropertyName = "SOIDescription" });
                report.Filters.Fields.Add(new FilterField { ReportDataSourceKey = orders.Key + "?", PropertyName = "SOID", FilterValueArray = so.ToString() });

                var found = new List<string>();
                using (var reader = report.RunReport(db))
                    while (reader.Read()) found.Add(reader.GetValue(1).ToString());
                Assert.Equal(new[] { "Gadget", "Widget" }, found.OrderBy(s => s).ToArray());
            }
        }

        [Fact]
        public void OrdersReportSortedByCustomerNotShown_Runs()
        {
            using (var db = fx.Connect())
            {
                int customer = System.Convert.ToInt32(db.ExecScalar("INSERT INTO Customer (FullName, Name) VALUES ('Acme', 'Acme') SELECT IDENT_CURRENT('Customer')"));
                int so = System.Convert.ToInt32(db.ExecScalar("INSERT INTO tblSalesOrder (SOTranTypeID, SOOrderDate, SOCustomerID) VALUES (7, GETDATE(), " + customer + ") SELECT IDENT_CURRENT('tblSalesOrder')"));
                try { new CompanyPrefService(fx.Session()).GetPrefValue("QtyDecimal", typeof(int), 2); } catch (System.NullReferenceException) { }
                var session = fx.Session();
                var grouping = new ReportGroupingService(session).BuildDataSources(1);
                var orders = grouping.DataSources.First(d => d.SourceId == 1);

                var report = new NCReport(session, grouping);
                report.DataSources.Add(new ReportDataSourceRef { SourceKey = orders.Key });
                report.Columns.Add(new ReportColumn { ReportDataSourceKey = orders.Key + "?", PropertyName = "SOID" });
                report.Filters.Fields.Add(new FilterField { ReportDataSourceKey = orders.Key + "?", PropertyName = "SOID", FilterValueArray = so.ToString() });
                report.Sorts.Fields.Add(new SortField { ReportDataSourceKey = orders.Key + "?", PropertyName = "CustomerRef" });

                var found = new List<string>();
                using (var reader = report.RunReport(db))
                    while (reader.Read()) found.Add(reader.GetValue(0).ToString());
                Assert.Equal(new[] { so.ToString() }, found.ToArray());
            }
        }

        [Fact]
        public void PivotReportFilteredByCustomerWithNoOrdersYet_RunsEmpty()
        {
            using (var db = fx.Connect())
            {
                // a customer without orders: no pivot values, so the report runs without PIVOT, which the stand-in lacks
                string name = "Pivot " + System.Guid.NewGuid().ToString("N").Substring(0, 8);
                db.ExecNonQuery("INSERT INTO Customer (FullName, Name) VALUES ('" + name + "', '" + name + "')");
                try { new CompanyPrefService(fx.Session()).GetPrefValue("QtyDecimal", typeof(int), 2); } catch (System.NullReferenceException) { }
                var session = fx.Session();
                var grouping = new ReportGroupingService(session).BuildDataSources(1);
                var orders = grouping.DataSources.First(d => d.SourceId == 1);

                var report = new NCReport(session, grouping) { RenderType = ReportRenderTypeEnum.Pivot };
                report.DataSources.Add(new ReportDataSourceRef { SourceKey = orders.Key });
                report.Columns.Add(new ReportColumn { ReportDataSourceKey = orders.Key + "?", PropertyName = "SOID", PivotColumn = PivotColumnEnum.Row });
                report.Columns.Add(new ReportColumn { ReportDataSourceKey = orders.Key + "?", PropertyName = "SOTranTypeID", PivotColumn = PivotColumnEnum.Pivot });
                report.Columns.Add(new ReportColumn { ReportDataSourceKey = orders.Key + "?", PropertyName = "SOID", PivotColumn = PivotColumnEnum.Data, SummaryType = ColumnSummaryTypeEnum.Count });
                report.Filters.Fields.Add(new FilterField { ReportDataSourceKey = orders.Key + "?", PropertyName = "CustomerRef", FilterValueArray = name });

                int rows = 0;
                using (var reader = report.RunReport(db))
                    while (reader.Read()) rows++;
                Assert.Empty(report.PivotCols);
                Assert.Equal(0, rows);
            }
        }

        [Fact]
        public void GroupingWhoseSourceNamesNoTypes_IsListedWithTheOthers()
        {
            int grouping;
            using (var db = fx.Connect())
            {
                int source = System.Convert.ToInt32(db.ExecScalar("SELECT MAX(Id) + 1 FROM refReportSource"));
                db.ExecNonQuery("INSERT INTO refReportSource (Id, Name, IncludedTypes, PointerSQL) VALUES (" + source + ", 'Notes', '', '')");
                grouping = System.Convert.ToInt32(db.ExecScalar("INSERT INTO refReportGrouping (Name, DisplayOrder, RoleGroup, IsActive) VALUES ('Notes', 99, 'Sales', 1) SELECT IDENT_CURRENT('refReportGrouping')"));
                db.ExecNonQuery("INSERT INTO refReportSourceGrouping (ReportGroupingId, ReportSourceId, JoinToSourceId, RunOrder, JoinType) VALUES (" + grouping + ", " + source + ", 0, 1, 0)");
            }
            try { new CompanyPrefService(fx.Session()).GetPrefValue("QtyDecimal", typeof(int), 2); } catch (System.NullReferenceException) { }
            var types = new ReportGroupingService(fx.Session()).GetPrimaryTypes();
            Assert.Empty(types.Single(t => t.ReportGroupingId == grouping).PrimaryTypes);
            Assert.Equal(RecordTypeEnum.SalesOrder, types.Single(t => t.ReportGroupingId == 1).PrimaryTypes.Single());
        }
    }
}
