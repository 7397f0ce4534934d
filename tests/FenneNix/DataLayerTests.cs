using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading;
using FenneNix;
using FenneNix.Master;
using FenneNix.Resources;
using Tests.Database;
using Xunit;

namespace Tests.DataLayer
{
    /// <summary>The data layer's core as the services use it: SQL literals written by DBFunc and read back through the
    /// program's DBConn from the SQL Server stand-in, session cloning, resources behind [Display] and validation
    /// attributes, salted passwords.</summary>
    public class DataLayerTests : IClassFixture<DatabaseFixture>
    {
        readonly DatabaseFixture fx;
        public DataLayerTests(DatabaseFixture fx) { this.fx = fx; }

        public class LocationRow
        {
            public int LocID { get; set; }
            public string LocLocation { get; set; }
        }

        public class MappedLocationRow
        {
            [NCColumn(Name = "LocID")]
            public int Id { get; set; }
            [NCColumn(Name = "LocLocation")]
            public string Name { get; set; }
        }

        [Fact]
        public void LiteralsWrittenByDBFuncComeBackThroughTheTypedReaders()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // decimal comma, day-first dates
            try
            {
                var date = new DateTime(2026, 3, 4, 5, 6, 7);
                string sql = "SELECT " + DBFunc.FixString("O'Brien's") + " AS S, " + DBFunc.FixString("") + " AS E, " + DBFunc.FixString("", false) + " AS K, "
                           + "CAST(" + DBFunc.FixDate(date) + " AS datetime) AS D, " + DBFunc.FixDateN(null) + " AS N, "
                           + DBFunc.FixBool(true) + " AS B, " + DBFunc.FixNonString(1234.5m) + " AS M, " + DBFunc.FixNonString((int?)null) + " AS I";
                using (var db = fx.Connect())
                using (var dr = db.ExecReader(sql))
                {
                    Assert.True(dr.Read());
                    Assert.Equal("O'Brien's", dr.DBStringValue("S"));
                    Assert.Equal("none", dr.DBStringValue("E", "none"));   // empty string written as NULL
                    Assert.Equal("", dr.DBStringValue("K", "none"));       // unless asked to keep it
                    Assert.Equal(date, dr.DBDateValue("D", DateTime.MinValue));
                    Assert.Equal(DateTime.MaxValue, dr.DBDateValue("N", DateTime.MaxValue));
                    Assert.True(dr.DBBoolValue("B"));
                    Assert.Equal(1234.5m, dr.DBDecimalValue("M"));
                    Assert.Equal(-1, dr.DBInt32Value("I", -1));
                    Assert.Null(dr.DBInt32ValueN("I"));
                    Assert.Equal(7, dr.DBInt32Value("NoSuchColumn", 7));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ListBySqlFillsObjectsAndEntityRefsFromColumns()
        {
            using (var db = fx.Connect())
            {
                string name = "Dock 'B' " + Guid.NewGuid().ToString("N").Substring(0, 6);
                int id = Convert.ToInt32(db.ExecScalar("INSERT INTO tblLocations (LocLocation) VALUES (" + DBFunc.FixString(name) + ") SELECT IDENT_CURRENT('tblLocations')"));
                var rows = DBFunc.ListBySql<LocationRow>(db, "SELECT LocID, LocLocation FROM tblLocations WHERE LocID = " + id);
                Assert.Equal(name, rows.Single().LocLocation);
                Assert.Equal(id, rows.Single().LocID);

                using (var dr = db.ExecReader("SELECT LocID, LocLocation, NULL AS Other FROM tblLocations WHERE LocID = " + id))
                {
                    Assert.True(dr.Read());
                    var r = dr.DBEntityRefValue("LocID", "LocLocation", "", "");
                    Assert.Equal(id, r.Id);
                    Assert.Equal(name, r.Name);
                    Assert.Null(dr.DBEntityRefValue("Other", "LocLocation", "", ""));
                }
            }
        }

        [Fact]
        public void ListBySqlFillsAPropertyFromTheColumnItsNCColumnNames()
        {
            using (var db = fx.Connect())
            {
                string name = "Bay " + Guid.NewGuid().ToString("N").Substring(0, 6);
                int id = Convert.ToInt32(db.ExecScalar("INSERT INTO tblLocations (LocLocation) VALUES (" + DBFunc.FixString(name) + ") SELECT IDENT_CURRENT('tblLocations')"));
                var row = DBFunc.ListBySql<MappedLocationRow>(db, "SELECT LocID, LocLocation FROM tblLocations WHERE LocID = " + id).Single();
                Assert.Equal(id, row.Id);
                Assert.Equal(name, row.Name);
            }
        }

        [Fact]
        public void CopyCommonPropertiesClonesASessionForABackgroundJob()
        {
            var session = new SessionInfo(42) { DatabaseName = "Tenant42", UserName = "ann", AOId = 7, LocationFilter = new[] { 1, 3 }, SaveMode = SaveModeEnum.Batch, UserTimeZoneId = "UTC" };
            var clone = ReflectionHelper.CopyCommonProperties(session, new SessionInfo());
            Assert.Equal(42, clone.TenantId);
            Assert.Equal("Tenant42", clone.DatabaseName);
            Assert.Equal("ann", clone.UserName);
            Assert.Equal(7, clone.AOId);
            Assert.Equal(new[] { 1, 3 }, clone.LocationFilter);
            Assert.Equal(SaveModeEnum.Batch, clone.SaveMode);

            // between different types only the properties of the same name and a compatible type are copied
            var entityRef = new EntityRef { Id = 5, Name = "Bin 5", Description = "top shelf" };
            var external = ReflectionHelper.CopyCommonProperties(entityRef, new ExternalRef { Id = "Q-1" });
            Assert.Equal("Q-1", external.Id); // int Id does not go into string Id
        }

        [Fact]
        public void DisplayNamesAndValidationMessagesComeFromTheResources()
        {
            Assert.Equal("Work order", ResourceHelper.GetEnumDisplayValue(RecordTypeEnum.WorkOrder));
            Assert.Equal("Adjustment", ResourceHelper.GetEnumDisplayValue(RecordTypeEnum.Adjustment)); // no [Display]: its name
            Assert.Equal("NoSuchKey", ResourceHelper.GetResourceString("NoSuchKey", typeof(PropertyNames)));

            var tenant = new Tenant { Street = "1 Main St", City = "Springfield", StateCode = "IL", CountryCode = "US", TaxCountryCode = "US", Zip = new string('9', 51) };
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            Assert.False(Validator.TryValidateObject(tenant, new ValidationContext(tenant), results, true));
            var messages = results.Select(r => r.ErrorMessage).ToList();
            Assert.Contains("CompanyName is required.", messages);              // ValidationErrors.Required formats the member
            Assert.Contains("Zip cannot be longer than 50 characters.", messages);

            // layouts and imports caption a property by its name in the [Display] resource (ResourceHelper's convention)
            var display = (DisplayAttribute)typeof(Tenant).GetProperty(nameof(Tenant.CompanyName)).GetCustomAttributes(typeof(DisplayAttribute), true).Single();
            Assert.Equal("Company name", ResourceHelper.GetResourceString(nameof(Tenant.CompanyName), display.ResourceType));
        }

        [Fact]
        public void APasswordVerifiesOnlyWithItsOwnSalt()
        {
            var first = new Password();
            first.GenerateEncrptedPassword("Secret#1");
            var second = new Password();
            second.GenerateEncrptedPassword("Secret#1");

            Assert.Equal(first.EncryptedPassword, new Password().ComputeSaltedHash("Secret#1", first.Salt));
            Assert.NotEqual(first.EncryptedPassword, new Password().ComputeSaltedHash("secret#1", first.Salt));
            Assert.NotEqual(first.Salt, second.Salt);
            Assert.NotEqual(first.EncryptedPassword, second.EncryptedPassword);
        }

        [Fact]
        public void SessionTimesConvertBetweenTheUserAndTheDatabaseServer()
        {
            var session = new SessionInfo { UserTimeZoneId = "America/New_York", ServerUtcOffsetMinutes = 60 };
            var entered = new DateTime(2026, 1, 15, 9, 0, 0);                // 14:00 UTC
            var stored = session.GetSaveDateTime(entered);
            Assert.Equal(new DateTime(2026, 1, 15, 15, 0, 0), stored);        // server runs at UTC+1
            Assert.Equal(entered, session.GetDisplayDateTime(stored));
            Assert.Equal(new DateTime(2026, 7, 15, 15, 0, 0), session.GetSaveDateTime(new DateTime(2026, 7, 15, 10, 0, 0))); // EDT in summer
        }
    }
}
