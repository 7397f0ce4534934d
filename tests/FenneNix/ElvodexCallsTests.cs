using System;
using System.Collections.Generic;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DataLayer
{
    /// <summary>FenneNix members the web application calls: a work order's component line and document number resolved
    /// in the database, report periods and modified-time rounding, the properties a role may not edit.</summary>
    public class ElvodexCallsTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public ElvodexCallsTests(DatabaseFixture fx) { this.fx = fx; }

        [Fact]
        public void AWorkOrderLineAndDocumentNumberLeadToTheirWorkOrder()
        {
            int docNo = new Random().Next(100000, 900000);
            int woid, wocid;
            using (var db = fx.Connect())
            {
                woid = Convert.ToInt32(db.ExecScalar("INSERT INTO tblWorkOrder (WODocNo, WOTranType) VALUES (" + docNo + ", " + (int)RecordTypeEnum.Disassembly + ") SELECT IDENT_CURRENT('tblWorkOrder')"));
                int wopid = Convert.ToInt32(db.ExecScalar("INSERT INTO tblWOProcess (WOID) VALUES (" + woid + ") SELECT IDENT_CURRENT('tblWOProcess')"));
                wocid = Convert.ToInt32(db.ExecScalar("INSERT INTO tblWOComponent (WOPID) VALUES (" + wopid + ") SELECT IDENT_CURRENT('tblWOComponent')"));
            }
            var session = fx.Session();

            LinkedDocInfo doc = WorkOrderHelper.GetDocNoFromLine(session, wocid);
            Assert.Equal(docNo, doc.DocNo);
            Assert.Equal(RecordTypeEnum.Disassembly, doc.TranType);
            Assert.Throws<Exception>(() => WorkOrderHelper.GetDocNoFromLine(session, wocid + 1000000));

            Assert.Equal(woid, WorkOrderHelper.GetDocId(session, docNo, RecordTypeEnum.Disassembly));
            Assert.Equal(docNo, WorkOrderHelper.GetDocId(session, docNo, RecordTypeEnum.WorkOrder)); // the other type's numbers are its own
        }

        [Fact]
        public void PeriodsBeginOnTheirFirstDayAndTimesRoundUpToTheInterval()
        {
            var d = new DateTime(2026, 8, 19, 15, 30, 0);
            Assert.Equal(new DateTime(2026, 8, 19), DateTimeHelper.GetBeginingOfPeriod(d, DisplayDateIntervalEnum.day));
            Assert.Equal(new DateTime(2026, 8, 1), DateTimeHelper.GetBeginingOfPeriod(d, DisplayDateIntervalEnum.month));
            Assert.Equal(new DateTime(2026, 7, 1), DateTimeHelper.GetBeginingOfPeriod(d, DisplayDateIntervalEnum.quarter));
            Assert.Equal(new DateTime(2026, 1, 1), DateTimeHelper.GetBeginingOfPeriod(d, DisplayDateIntervalEnum.year));
            Assert.Equal(new DateTime(2026, 8, 31), DateTimeHelper.GetBeginingOfPeriod(new DateTime(2026, 8, 1), DisplayDateIntervalEnum.ThisMonthEnd).Date);

            var minute = TimeSpan.FromMinutes(1);
            Assert.Equal(new DateTime(2026, 8, 19, 15, 31, 0), DateTimeHelper.RoundUp(d.AddMilliseconds(1), minute));
            Assert.Equal(d, DateTimeHelper.RoundUp(d, minute));
            Assert.Null(DateTimeHelper.RoundUp(null, minute));
        }

        [Fact]
        public void ARoleExcludesThePropertiesItLacksTheRightOn()
        {
            short view = (short)(1 << (RoleHelper.GetRightsFactor(RoleRightsEnum.View) - 1));
            short edit = (short)(1 << (RoleHelper.GetRightsFactor(RoleRightsEnum.Edit) - 1));
            var items = new RecordTypeException { RecordType = RecordTypeEnum.Item, Factor = (short)(view | edit) };
            items.PropertyExceptions.Add(new PropertyException { PropertyName = "Cost", Factor = view });
            items.PropertyExceptions.Add(new PropertyException { PropertyName = "Price", Factor = (short)(view | edit) });
            var role = new Role { RecordTypeExceptions = new List<RecordTypeException> { items } };

            Assert.Equal(new[] { "Cost" }, role.GetRoleRecordTypeExcludedProperties(RecordTypeEnum.Item, RoleRightsEnum.Edit));
            Assert.Empty(role.GetRoleRecordTypeExcludedProperties(RecordTypeEnum.Item, RoleRightsEnum.View));
            Assert.Empty(role.GetRoleRecordTypeExcludedProperties(RecordTypeEnum.Customer, RoleRightsEnum.Edit));
        }
    }
}
