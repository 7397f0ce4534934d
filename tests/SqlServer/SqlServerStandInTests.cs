using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Tests.SqlServer
{
    /// <summary>What Mono's System.Data.SqlClient sees of the SQL Server stand-in (stubs/SqlServer) beyond DBConn's
    /// calls: login, statement errors inside a transaction, procedure return values, BACKUP.</summary>
    [Collection("SqlServer")]
    public class SqlServerStandInTests
    {
        readonly SqlServerFixture server;
        public SqlServerStandInTests(SqlServerFixture server) { this.server = server; }

        [Fact]
        public void LoginGoesToMasterAndUseSwitchesDatabase()
        {
            using (var c = server.Open())
            {
                Assert.Equal("tenant", c.Database);
                Assert.IsType<int>(SqlServerFixture.Scalar(c, "SELECT COUNT(*) FROM [tblLocations]"));
                Assert.Equal("Main", SqlServerFixture.Scalar(c, "USE master; USE [TENANT]; SELECT TOP 1 LocLocation FROM TBLLOCATIONS WHERE loclocation = N'MAIN'"));
                Assert.Equal(102, Assert.Throws<SqlException>(() => SqlServerFixture.NonQuery(c, "USE [];")).Number);
                Assert.Equal(911, Assert.Throws<SqlException>(() => SqlServerFixture.NonQuery(c, "USE [nosuchdb];")).Number);
            }
            var bad = new SqlConnection(server.ConnectionString("master").Replace("secret", "wrong"));
            Assert.Equal(18456, Assert.Throws<SqlException>(() => bad.Open()).Number);
        }

        [Fact]
        public void FailedStatementLeavesTheTransactionOpen()
        {
            using (var c = server.Open())
            {
                int loc = SqlServerFixture.NewLocation(c, "TxFail");
                var t = c.BeginTransaction();
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'TxFail 1')", t);
                var e = Assert.Throws<SqlException>(() => SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName) VALUES (999999, 'TxFail 2')", t));
                Assert.Equal(547, e.Number);
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'TxFail 3')", t);
                t.Commit();
                Assert.Equal(2, SqlServerFixture.Scalar(c, "SELECT COUNT(*) FROM tblBin WHERE LocID = " + loc));
            }
        }

        [Fact]
        public void ExecPassesNamedAndDefaultParametersAndReturnsStatus()
        {
            using (var c = server.Open())
            {
                int loc = SqlServerFixture.NewLocation(c, "ProcRaw");
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName, IsActive) VALUES (" + loc + ", 'ProcRaw off', 0), (" + loc + ", 'ProcRaw on', 1)");
                int off = Convert.ToInt32(SqlServerFixture.Scalar(c, "SELECT BinID FROM tblBin WHERE BinName = 'ProcRaw off'"));
                Assert.Equal(off, SqlServerFixture.Scalar(c, "EXEC sp_GetDefaultBin @LocID = " + loc + ", @ItemID = 3, @OnlyActive = 0"));
                using (var cmd = new SqlCommand("DECLARE @n int EXEC @n = sp_GetDefaultBin 5, " + loc + " SELECT @n", c))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read()); Assert.Equal(5, r["ItemID"]);
                    Assert.True(r.NextResult()); Assert.True(r.Read()); Assert.Equal(1, r[0]);
                }
                Assert.Equal(201, Assert.Throws<SqlException>(() => SqlServerFixture.Scalar(c, "exec sp_GetDefaultBin 12")).Number);
                Assert.Equal(2812, Assert.Throws<SqlException>(() => SqlServerFixture.Scalar(c, "exec sp_NoSuchProc 12")).Number);
            }
        }

        [Fact]
        public void BackupDatabaseWritesACopy()
        {
            using (var c = server.Open())
            {
                string path = Path.Combine(server.DataDir, "backup.bak");
                SqlServerFixture.NonQuery(c, "BACKUP DATABASE [tenant] TO DISK='" + path + "'");
                Assert.True(new FileInfo(path).Length > 0);
                Assert.Equal(3201, Assert.Throws<SqlException>(() => SqlServerFixture.NonQuery(c, "BACKUP DATABASE [tenant] TO DISK='C:\\NoSuchDir\\x.bak'")).Number);
            }
        }
    }
}
