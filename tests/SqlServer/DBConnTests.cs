using System;
using FenneNix;
using FenneNix.Resources;
using Xunit;

namespace Tests.SqlServer
{
    /// <summary>FenneNix.DBConn, the data layer's one door to SQL Server, against the SQL Server stand-in with the
    /// batches the generic builders send (database_sql_shapes.txt, sample entity Bin).</summary>
    [Collection("SqlServer")]
    public class DBConnTests
    {
        readonly SqlServerFixture server;
        public DBConnTests(SqlServerFixture server) { this.server = server; }

        DBConn Db() => new DBConn(server.ConnectionString("tenant"));

        static int NewLocation(DBConn db, string name) =>
            Convert.ToInt32(db.ExecScalar("INSERT INTO tblLocations (LocLocation) VALUES (N'" + name + "') SELECT IDENT_CURRENT('tblLocations')"));

        [Fact]
        public void OpensOnMasterAndSwitchesToItsCatalog()
        {
            using (var db = Db())
            {
                Assert.Equal("tenant", db.Connection.Database);
                Assert.Equal("Main", db.ExecScalarString("select top 1 LocLocation from tblLocations order by LocID"));
            }
        }

        [Fact]
        public void TransactionIsCommittedOrRolledBack()
        {
            using (var db = Db())
            using (var other = Db())
            {
                int loc = NewLocation(db, "DbTx");
                db.StartTransaction();
                db.ExecNonQuery("INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", N'DbTx kept')");
                db.CommitTransaction();
                db.StartTransaction();
                db.ExecNonQuery("INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", N'DbTx dropped')");
                Assert.Equal(2, db.ExecScalar("SELECT COUNT(*) FROM tblBin WHERE LocID = " + loc));
                db.RollBackTransaction();
                Assert.Equal(1, other.ExecScalar("SELECT COUNT(*) FROM tblBin WHERE LocID = " + loc));
            }
        }

        [Fact]
        public void InsertReadsItsIdBackWithIdentCurrent()
        {
            using (var db = Db())
            {
                int loc = NewLocation(db, "DbIdent");
                object id = db.ExecScalar(" declare @BinName nvarchar(max)\r\n set @BinName=N'Ident ''A'''\r\nINSERT INTO [tblBin]\r\n ( [LocID]\r\n,[IsActive]\r\n,[BinName]\r\n,[IsDefault]\r\n)\r\n VALUES ( " + loc +
                                          "\r\n,1\r\n,@BinName\r\n,0\r\n)\r\nSELECT IDENT_CURRENT('tblBin')");
                Assert.IsType<decimal>(id);
                Assert.Equal("Ident 'A'", db.ExecScalar("SELECT [tblBin].[BinName] FROM [tblBin] WHERE [tblBin].BinID=" + id));
                Assert.Equal((decimal)id + 1, db.ExecScalar(" INSERT INTO tblBin ( LocID, BinName)\r\n VALUES (" + loc + ",'Ident B')\r\nSELECT @@IDENTITY"));
            }
        }

        [Fact]
        public void PagedListReadsTheCountThenThePage()
        {
            using (var db = Db())
            {
                int loc = NewLocation(db, "DbPaged");
                db.ExecNonQuery("INSERT INTO tblBin (LocID, BinName, IsActive) VALUES (" + loc + ", 'Pg Shelf 1', 1), (" + loc + ", 'Pg Shelf 3', 1), (" + loc + ", 'Pg Rack', 1), (" + loc + ", 'Pg Shelf 2', 0), (" + loc + ", 'Pg Shelf 4', 1)");
                string sql = " Declare @ftblBinbName nvarchar(max)\n Set @ftblBinbName = '%pg sHELF%'\nSET NOCOUNT ON\nDECLARE @RecsPerPage int, @Page int, @FirstRec int, @LastRec int\nSET @Page =2\nSET @RecsPerPage =2\n" +
                    " DECLARE @TempTable table (ID bigint IDENTITY, TableId bigint)\nINSERT INTO @TempTable (TableId)\nSELECT [tblBin].BinID FROM [tblBin] LEFT OUTER JOIN [tblLocations] AS tblLocations_LocID ON [tblBin].LocID=tblLocations_LocID.LocID\n" +
                    " WHERE [tblBin].BinName LIKE @ftblBinbName AND [tblBin].IsActive <>0 AND [tblBin].LocID = " + loc + "\n ORDER BY [tblBin].BinName Desc\n" +
                    "SET @FirstRec = (@Page - 1) * @RecsPerPage\nSET @LastRec = (@Page * @RecsPerPage + 1)\n SELECT count (*) as TotalRecords FROM @TempTable\n" +
                    " SELECT\n[tblLocations_LocID].LocID AS LocID_LocID\n,[tblLocations_LocID].LocLocation AS LocID_LocLocation\n,[tblBin].[BinID]\n,[tblBin].[BinName]\n,[tblBin].IsActive\n FROM [tblBin]\n LEFT OUTER\n JOIN\n[tblLocations]  AS tblLocations_LocID\n ON [tblBin].LocID=tblLocations_LocID.LocID\n" +
                    " INNER JOIN @TempTable T ON T.TableId =[tblBin].BinID\n WHERE T.ID > @FirstRec AND T.ID < @LastRec  ORDER BY T.ID";
                using (var r = db.ExecReader(sql))
                {
                    Assert.True(r.Read());
                    Assert.Equal(3, (int)r["TotalRecords"]);
                    Assert.True(r.NextResult());
                    Assert.True(r.Read());
                    Assert.Equal("Pg Shelf 1", r["BinName"]);
                    Assert.Equal("DbPaged", r["LocID_LocLocation"]);
                    Assert.True((bool)r["IsActive"]);
                    Assert.False(r.Read());
                }
            }
        }

        [Fact]
        public void UpdateAndDeleteFromJoinTouchOnlyTheJoinedRows()
        {
            using (var db = Db())
            {
                int a = NewLocation(db, "UpdA"), b = NewLocation(db, "UpdB");
                db.ExecNonQuery("INSERT INTO tblBin (LocID, BinName, Qty) VALUES (" + a + ", 'Upd 1', 1), (" + b + ", 'Upd 2', 2)");
                Assert.Equal(1, db.ExecNonQuery("UPDATE tblBin SET Qty = tblBin.Qty + 10, BinName = tblLocations.LocLocation + ':' + BinName FROM tblLocations INNER JOIN tblBin ON tblBin.LocID = tblLocations.LocID WHERE tblLocations.LocID = " + b));
                Assert.Equal(1.00m, db.ExecScalar("SELECT Qty FROM tblBin WHERE BinName = 'Upd 1'"));
                Assert.Equal(12.00m, db.ExecScalar("SELECT Qty FROM tblBin WHERE BinName = 'UpdB:Upd 2'"));
                Assert.Equal(1, db.ExecNonQuery("DELETE tblBin FROM tblBin INNER JOIN tblLocations L ON L.LocID = tblBin.LocID WHERE L.LocLocation = 'UpdA'"));
                Assert.Equal(1, db.ExecScalar("SELECT COUNT(*) FROM tblBin WHERE LocID IN (" + a + "," + b + ")"));
            }
        }

        [Fact]
        public void DuplicateKeyAndTruncationBecomeUIExceptions()
        {
            using (var db = Db())
            {
                int loc = NewLocation(db, "DbDup");
                db.ExecNonQuery("INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'DbDup 1')");
                Assert.Equal(ValidationErrors.DuplicateItem, Assert.Throws<UIException>(() => db.ExecNonQuery("INSERT INTO tblBin (LocID, BinName) VALUES (" + loc + ", 'DBDUP 1')")).Message);
                Assert.Equal(ValidationErrors.SQLTruncatedError, Assert.Throws<UIException>(() => db.ExecNonQuery("UPDATE tblBin SET BinName = '" + new string('x', 51) + "' WHERE LocID = " + loc)).Message);
            }
        }

        [Fact]
        public void ExecRunsAProcedureWithItsArguments()
        {
            using (var db = Db())
            {
                int loc = NewLocation(db, "DbProc");
                db.ExecNonQuery("INSERT INTO tblBin (LocID, BinName, IsActive) VALUES (" + loc + ", 'DbProc off', 0), (" + loc + ", 'DbProc on', 1)");
                Assert.Equal(db.ExecScalar("SELECT BinID FROM tblBin WHERE BinName = 'DbProc on'"), db.ExecScalar(string.Format("exec sp_GetDefaultBin {0},{1}", 12, loc)));
            }
        }
    }
}
