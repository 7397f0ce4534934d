using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using Tests.Database;
using Xunit;

namespace Tests.DataLayer
{
    /// <summary>FenneNix members the web application calls: a work order's component line and document number resolved
    /// in the database, the session a password reset link opens, the saved layouts a list loads, a customer's orders to fill, report periods and modified-time rounding, the properties a role may not edit.</summary>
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
        public void APasswordResetLinkOpensTheSessionOfItsLogin()
        {
            fx.Session(); // points the DatabaseConnection at the stand-in
            var guid = Guid.NewGuid();
            string email = "reset" + guid.ToString("N").Substring(0, 8) + "@elvodex.local";
            using (var db = fx.Connect())
                db.ExecNonQuery("INSERT INTO [Login] (Email, IsActive, ResetPasswordGuid) VALUES (" + DBFunc.FixString(email) + ", 1, '" + guid + "')");

            Assert.Equal(email, new SessionInfo(guid).UserEmail);
            var ex = Assert.Throws<Exception>(() => new SessionInfo(Guid.NewGuid()));
            Assert.Equal(FenneNix.Resources.ValidationErrors.ResetGuidNotFound, ex.Message);

            // a link sent now opens its login; one sent two days ago no longer does
            email = "sent" + email;
            using (var db = fx.Connect())
                db.ExecNonQuery("INSERT INTO [Login] (Email, IsActive, CreatedDateTime, LastModifiedDateTime) VALUES (" + DBFunc.FixString(email) + ", 1, GETDATE(), GETDATE())");
            var service = new LoginService(new SessionInfo(email));
            Login login = service.GeneratePasswordResetGuid(service.Load(email));
            Assert.Equal(email, new SessionInfo(login.ResetPasswordGuid.Value).UserEmail);
            login.ResetPassTimeStamp = DateTime.UtcNow.AddDays(-2);
            service.Save(login);
            ex = Assert.Throws<Exception>(() => new SessionInfo(login.ResetPasswordGuid.Value));
            Assert.Equal(FenneNix.Resources.ValidationErrors.ResetGuidNotFound, ex.Message);
        }

        [Fact]
        public void AListShowsTheUsersAndTheCompanysSavedLayoutsAndDeletesOnlyOfItsKind()
        {
            var session = fx.Session();
            int me, other, mine, company, child;
            var type = RecordTypeEnum.Vendor; var list = LayoutTypeEnum.CardList;
            using (var db = fx.Connect())
            {
                db.ExecNonQuery("DELETE FROM SavedLayout WHERE RecordType = " + (int)type);
                me = Convert.ToInt32(db.ExecScalar("INSERT INTO [User] (Username) VALUES ('me') SELECT IDENT_CURRENT('User')"));
                other = Convert.ToInt32(db.ExecScalar("INSERT INTO [User] (Username) VALUES ('other') SELECT IDENT_CURRENT('User')"));
                Func<int?, RecordTypeEnum, int> add = (user, parent) => Convert.ToInt32(db.ExecScalar("INSERT INTO SavedLayout (RecordType, LayoutType, ParentType, UserId, LayoutJson) VALUES ("
                    + (int)type + ", " + (int)list + ", " + (int)parent + ", " + DBFunc.FixNonString(user) + ", '{}') SELECT IDENT_CURRENT('SavedLayout')"));
                mine = add(me, RecordTypeEnum.None);
                add(other, RecordTypeEnum.None);
                company = add(null, RecordTypeEnum.None);
                child = add(me, RecordTypeEnum.Item);
            }
            var service = new SavedLayoutService(session);

            Assert.Equal(new[] { mine, company, child }, service.List(me, type, list).Select(l => l.Id).OrderBy(i => i));
            Assert.Equal(new[] { mine, company }, service.List(me, type, list, RecordTypeEnum.None).Select(l => l.Id).OrderBy(i => i));
            Assert.Equal(new[] { child }, service.List(me, type, list, RecordTypeEnum.Item).Select(l => l.Id));

            Assert.Equal(0, service.Delete(mine, (int)type, (int)LayoutTypeEnum.Editor)); // not of that layout type
            Assert.Equal(1, service.Delete(mine, (int)type, (int)list));
            Assert.DoesNotContain(mine, service.List(me, type, list).Select(l => l.Id));
        }

        [Fact]
        public void TheOrdersToFillOfACustomerAreItsOrdersWithLinesToShip()
        {
            var session = fx.Session();
            int so = (int)RecordTypeEnum.SalesOrder, customer = new Random().Next(100000, 900000);
            Func<DBConn, int, decimal, int> order = (db, cust, qtyShipped) =>
            {
                int id = Convert.ToInt32(db.ExecScalar("INSERT INTO tblSalesOrder (SOTranTypeID, SOCustomerID, SOOrderDate, SODueDate) VALUES (" + so + ", " + cust + ", '2026-05-01', '2026-05-10') SELECT IDENT_CURRENT('tblSalesOrder')"));
                db.ExecNonQuery("INSERT INTO tblSalesOrderItem (SOISOID, SOISOTranTypeID, SOIQuantity, SOIQtyShipped) VALUES (" + id + ", " + so + ", 5, " + DBFunc.FixNonString(qtyShipped) + ")");
                return id;
            };
            int open, shipped, others;
            using (var db = fx.Connect())
            {
                open = order(db, customer, 2);
                shipped = order(db, customer, 5);
                others = order(db, customer + 1, 0);
            }
            var service = new SalesOrderService(session);

            Assert.Equal(new[] { open }, service.GetSOsToFill(customer, null).Select(o => o.DocNo));
            Assert.Empty(service.GetSOsToFill(customer, new[] { shipped, others }));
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
