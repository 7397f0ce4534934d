using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Tests.SqlServer
{
    /// <summary>The data layer's batches (database_sql_shapes.txt) sent through Mono's System.Data.SqlClient to the
    /// SQL Server stand-in (stubs/SqlServer), which the fixture starts on a free 127.0.0.1 port.</summary>
    public class SqlServerStandInTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture server;
        public SqlServerStandInTests(SqlServerFixture server) { this.server = server; }

        /// <summary>A location of the test's own, so tests can share the database.</summary>
        static int NewLocation(SqlConnection c, string name) =>
            Convert.ToInt32(SqlServerFixture.Scalar(c, "INSERT INTO tblLocations (LocLocation) VALUES ('" + name + "') SELECT IDENT_CURRENT('tblLocations')"));

        [Fact]
        public void LoginGoesToMasterAndUseSwitchesDatabase()
        {
            using (var c = server.Open())
            {
                Assert.Equal("tenant", c.Database);
                Assert.IsType<int>(SqlServerFixture.Scalar(c, "SELECT COUNT(*) FROM [tblLocations]"));
                Assert.Equal("Main", SqlServerFixture.Scalar(c, "USE master; USE [TENANT]; SELECT TOP 1 LocLocation FROM TBLLOCATIONS WHERE loclocation = 'MAIN'"));
                var e = Assert.Throws<SqlException>(() => SqlServerFixture.NonQuery(c, "USE [];"));
                Assert.Equal(102, e.Number);
            }
            var bad = new SqlConnection(server.ConnectionString("master").Replace("secret", "wrong"));
            Assert.Equal(18456, Assert.Throws<SqlException>(() => bad.Open()).Number);
        }

        [Fact]
        public void TransactionCommitsAndRollsBack()
        {
            using (var c = server.Open())
            using (var other = server.Open())
            {
                int loc = NewLocation(c, "Tx");
                var t = c.BeginTransaction();
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'Tx kept')", t);
                t.Commit();
                t = c.BeginTransaction();
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'Tx dropped')", t);
                Assert.Equal(2, SqlServerFixture.Scalar(c, "SELECT COUNT(*) FROM tblBin WHERE LocID = " + loc, t));
                t.Rollback();
                Assert.Equal(1, SqlServerFixture.Scalar(other, "SELECT COUNT(*) FROM tblBin WHERE LocID = " + loc));
            }
        }

        [Fact]
        public void FailedStatementLeavesTheTransactionOpen()
        {
            using (var c = server.Open())
            {
                int loc = NewLocation(c, "TxFail");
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
        public void InsertReadsItsIdBackWithIdentCurrent()
        {
            using (var c = server.Open())
            {
                int loc = NewLocation(c, "Ident");
                object id = SqlServerFixture.Scalar(c, " declare @BinName nvarchar(max)\r\n set @BinName='Ident ''A'''\r\nINSERT INTO [tblBin]\r\n ( [LocID]\r\n,[IsActive]\r\n,[BinName]\r\n)\r\n VALUES ( " + loc +
                                                      "\r\n,1\r\n,@BinName\r\n)\r\nSELECT IDENT_CURRENT('tblBin')");
                Assert.IsType<decimal>(id);
                Assert.Equal("Ident 'A'", SqlServerFixture.Scalar(c, "SELECT [tblBin].[BinName] FROM [tblBin] WHERE [tblBin].BinID=" + id));
                Assert.Equal((decimal)id + 1, SqlServerFixture.Scalar(c, "INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'Ident B')\r\nSELECT @@IDENTITY"));
            }
        }

        [Fact]
        public void PagedListReturnsCountThenPage()
        {
            using (var c = server.Open())
            {
                int loc = NewLocation(c, "Paged");
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName, IsActive) VALUES (" + loc + ", 'Pg Shelf 1', 1), (" + loc + ", 'Pg Shelf 3', 1), (" + loc + ", 'Pg Rack', 1), (" + loc + ", 'Pg Shelf 2', 0), (" + loc + ", 'Pg Shelf 4', 1)");
                string sql = " Declare @ftblBinbName nvarchar(max)\n Set @ftblBinbName = '%pg sHELF%'\nSET NOCOUNT ON\nDECLARE @RecsPerPage int, @Page int, @FirstRec int, @LastRec int\nSET @Page =2\nSET @RecsPerPage =2\n" +
                    " DECLARE @TempTable table (ID bigint IDENTITY, TableId bigint)\nINSERT INTO @TempTable (TableId)\nSELECT [tblBin].BinID FROM [tblBin] LEFT OUTER JOIN [tblLocations] AS tblLocations_LocID ON [tblBin].LocID=tblLocations_LocID.LocID\n" +
                    " WHERE [tblBin].BinName LIKE @ftblBinbName AND [tblBin].IsActive <>0 AND [tblBin].LocID = " + loc + "\n ORDER BY [tblBin].BinName Desc\n" +
                    "SET @FirstRec = (@Page - 1) * @RecsPerPage\nSET @LastRec = (@Page * @RecsPerPage + 1)\n SELECT count (*) as TotalRecords FROM @TempTable\n" +
                    " SELECT\n[tblLocations_LocID].LocID AS LocID_LocID\n,[tblLocations_LocID].LocLocation AS LocID_LocLocation\n,[tblBin].[BinID]\n,[tblBin].[BinName]\n,[tblBin].IsActive\n FROM [tblBin]\n LEFT OUTER\n JOIN\n[tblLocations]  AS tblLocations_LocID\n ON [tblBin].LocID=tblLocations_LocID.LocID\n" +
                    " INNER JOIN @TempTable T ON T.TableId =[tblBin].BinID\n WHERE T.ID > @FirstRec AND T.ID < @LastRec  ORDER BY T.ID";
                using (var cmd = new SqlCommand(sql, c))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(3, (int)r["TotalRecords"]);
                    Assert.True(r.NextResult());
                    Assert.True(r.Read());
                    Assert.Equal("Pg Shelf 1", r["BinName"]);
                    Assert.Equal("Paged", r["LocID_LocLocation"]);
                    Assert.True((bool)r["IsActive"]);
                    Assert.False(r.Read());
                }
            }
        }

        [Fact]
        public void UpdateFromJoinChangesOnlyTheJoinedRows()
        {
            using (var c = server.Open())
            {
                int a = NewLocation(c, "UpdA"), b = NewLocation(c, "UpdB");
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName, Qty) VALUES (" + a + ", 'Upd 1', 1), (" + b + ", 'Upd 2', 2)");
                int n = SqlServerFixture.NonQuery(c, "UPDATE tblBin SET Qty = tblBin.Qty + 10, BinName = tblLocations.LocLocation + ':' + BinName FROM tblLocations INNER JOIN tblBin ON tblBin.LocID = tblLocations.LocID WHERE tblLocations.LocID = " + b);
                Assert.Equal(1, n);
                Assert.Equal(1.00m, SqlServerFixture.Scalar(c, "SELECT Qty FROM tblBin WHERE BinName = 'Upd 1'"));
                Assert.Equal(12.00m, SqlServerFixture.Scalar(c, "SELECT Qty FROM tblBin WHERE BinName = 'UpdB:Upd 2'"));
                Assert.Equal(1, SqlServerFixture.NonQuery(c, "DELETE tblBin FROM tblBin INNER JOIN tblLocations L ON L.LocID = tblBin.LocID WHERE L.LocLocation = 'UpdA'"));
                Assert.Equal(1, SqlServerFixture.Scalar(c, "SELECT COUNT(*) FROM tblBin WHERE LocID IN (" + a + "," + b + ")"));
            }
        }

        [Fact]
        public void DuplicateKeyRaises2627AndTooLongText8152()
        {
            using (var c = server.Open())
            {
                int loc = NewLocation(c, "Dup");
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'Dup 1')");
                Assert.Equal(2627, Assert.Throws<SqlException>(() => SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'DUP 1')")).Number);
                Assert.Equal(8152, Assert.Throws<SqlException>(() => SqlServerFixture.NonQuery(c, "UPDATE tblBin SET BinName = '" + new string('x', 51) + "' WHERE LocID = " + loc)).Number);
            }
        }

        [Fact]
        public void ExecRunsAProcedureWithItsParameters()
        {
            using (var c = server.Open())
            {
                int loc = NewLocation(c, "Proc");
                SqlServerFixture.NonQuery(c, "INSERT INTO tblBin (LocID, BinName, IsActive) VALUES (" + loc + ", 'Proc off', 0), (" + loc + ", 'Proc on', 1)");
                int off = Convert.ToInt32(SqlServerFixture.Scalar(c, "SELECT BinID FROM tblBin WHERE BinName = 'Proc off'"));
                Assert.Equal(off + 1, SqlServerFixture.Scalar(c, "exec sp_GetDefaultBin 12," + loc));
                Assert.Equal(off, SqlServerFixture.Scalar(c, "EXEC sp_GetDefaultBin @LocID = " + loc + ", @ItemID = 3, @OnlyActive = 0"));
                using (var cmd = new SqlCommand("DECLARE @n int EXEC @n = sp_GetDefaultBin 5, " + loc + " SELECT @n", c))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read()); Assert.Equal(5, r["ItemID"]);
                    Assert.True(r.NextResult()); Assert.True(r.Read()); Assert.Equal(1, r[0]);
                }
                Assert.Equal(201, Assert.Throws<SqlException>(() => SqlServerFixture.Scalar(c, "exec sp_GetDefaultBin 12")).Number);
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
