// Stand-in for SQL Server (stubs/SqlServer): the server's databases (one SQLite file each in the data folder) and a
// client session: its current database, its transaction, its SQLite connections and the calls into SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>An error carried to the client as an ERROR token with SQL Server's number.</summary>
    public sealed class SqlError : Exception
    {
        public readonly int Number; public readonly byte Class;
        public SqlError(int number, byte cls, string message) : base(message) { Number = number; Class = cls; Last = this; }
        /// <summary>The thread's newest error: one raised inside a function SQLite called comes back as SQLite's message.</summary>
        [ThreadStatic] public static SqlError Last;
        /// <summary>Errors SQL Server raises at compile time end the batch; the others end only the statement.</summary>
        public bool AbortsBatch => Number == 102 || Number == 208 || Number == 207 || Number == 209 || Number == 137 || Number == 195 || Number == 2812 || Number == 911 || Number == 156;
    }

    public sealed class Server
    {
        public readonly string DataDir;
        readonly string user, password;

        public Server(string dataDir, string user, string password)
        {
            DataDir = Path.GetFullPath(dataDir); this.user = user; this.password = password;
            Directory.CreateDirectory(DataDir);
            if (!Exists("master")) Create("master");
        }

        /// <summary>Per database (lower-case name): the handles of the transactions that have written to it, holding
        /// SQLite's write lock or parked (Locks.cs).</summary>
        public readonly Dictionary<string, List<DbHandle>> Writers = new Dictionary<string, List<DbHandle>>();

        public bool CheckLogin(string u, string p) => string.Equals(u, user, StringComparison.OrdinalIgnoreCase) && (password == null || p == password);

        public string PathOf(string db) => PathOf(DataDir, db);
        public static string PathOf(string dir, string db) => Path.Combine(Path.GetFullPath(dir), db.ToLowerInvariant() + ".sqlite");
        public bool Exists(string db) => db != "" && db.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(PathOf(db));

        public void Create(string db)
        {
            if (db == "" || db.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new SqlError(102, 15, "Incorrect database name '" + db + "'.");
            if (Exists(db)) throw new SqlError(1801, 16, "Database '" + db + "' already exists. Choose a different database name.");
            using (var c = new SqliteConnection("Data Source=" + PathOf(db)))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __tsql_modules(name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, definition TEXT);" +
                                  "CREATE TABLE IF NOT EXISTS __tsql_anchor(id INTEGER PRIMARY KEY AUTOINCREMENT);";
                cmd.ExecuteNonQuery();
            }
        }

        public void Drop(string db)
        {
            if (!Exists(db)) throw new SqlError(3701, 11, "Cannot drop the database '" + db + "', because it does not exist or you do not have permission.");
            SqliteConnection.ClearAllPools();
            foreach (var suffix in new[] { "", "-wal", "-shm" }) File.Delete(PathOf(db) + suffix);
        }
    }

    /// <summary>Rows and metadata of one statement run on SQLite.</summary>
    public sealed class QueryResult
    {
        public string[] Names = new string[0];
        public string[] DeclTypes = new string[0];
        public List<object[]> Rows = new List<object[]>();
        public int Changes;
    }

    public sealed class DbHandle
    {
        public string Name;
        public SqliteConnection Conn;
        public bool InTran;
        public Session Owner;
        public IntPtr Changes;                                   // sqlite3_session recording the transaction's rows
        public List<byte[]> Parked, Applied = new List<byte[]>(); // its changesets while parked / applied again at resume
        public long ParkedRowid;
        public readonly HashSet<string> Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);   // tables written
        public bool Whole;                                       // a write of no known table (DDL): never parked
    }

    public sealed partial class Session
    {
        public readonly Server Server;
        readonly string loginDb;
        public string CurrentDb;
        readonly Dictionary<string, DbHandle> dbs = new Dictionary<string, DbHandle>(StringComparer.OrdinalIgnoreCase);
        bool inTran;
        long tranId;
        static long tranSeq;
        public long LastRowCount;
        public int LastError;

        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";

        public Session(Server server, string db) { Server = server; loginDb = db; CurrentDb = db; }

        /// <summary>The SQLite connection of a database. Inside a transaction the write lock is taken at the first
        /// statement that writes (write = true); reads before it see committed data, as under READ COMMITTED. A write
        /// names its table where known: another transaction's lock on that table is waited for, one on other tables is
        /// not (Locks.cs).</summary>
        public DbHandle Db(string name = null, bool write = false, string table = null)
        {
            name = name ?? CurrentDb;
            if (!dbs.TryGetValue(name, out var h))
            {
                if (!Server.Exists(name)) throw new SqlError(911, 16, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
                var c = new SqliteConnection("Data Source=" + Server.PathOf(name) + ";Pooling=False");
                c.Open();
                raw.sqlite3_busy_timeout(c.Handle, 30000);
                h = new DbHandle { Name = name, Conn = c, Owner = this };
                lock (dbs) dbs[name] = h;
                Exec(h, "PRAGMA foreign_keys=ON");
                Exec(h, "PRAGMA case_sensitive_like=OFF");
                Functions.Register(this, c, name);
            }
            if (h.Parked != null) Resume(h);
            if (write)
            {
                if (table != null && table.StartsWith("#")) table = null;
                if (table != null) { WaitForTable(h, table); MakeRoom(h.Name); }
                if (inTran && !h.InTran) BeginWrite(h);
                if (h.InTran) { if (table == null) h.Whole = true; else h.Tables.Add(table); }
            }
            return h;
        }

        volatile bool interrupted;
        public bool Interrupted => interrupted;

        /// <summary>Attention from the client: stops the running statement (called from the connection's reader thread).</summary>
        public void Interrupt()
        {
            interrupted = true;
            lock (dbs) foreach (var h in dbs.Values) raw.sqlite3_interrupt(h.Conn.Handle);
        }

        public void ClearInterrupt() { interrupted = false; }

        public void Close()
        {
            EndWrites();
            foreach (var h in dbs.Values) { try { h.Conn.Dispose(); } catch { } }
            dbs.Clear();
        }

        /// <summary>sp_reset_connection: back to the login database, no variables, open transaction rolled back.</summary>
        public void Reset(bool rollback)
        {
            if (rollback && inTran) RollbackAll();
            CurrentDb = loginDb; NoCount = false;
            foreach (var h in dbs.Values)   // the session's #temp tables go with it
                foreach (var row in Run(h, "SELECT name FROM sqlite_temp_master WHERE type = 'table'", null).Rows)
                    Exec(h, "DROP TABLE IF EXISTS temp.[" + ((string)row[0]).Replace("]", "]]") + "]");
        }

        byte[] TranBytes() => BitConverter.GetBytes(tranId);

        public void BeginTransaction(TokenWriter w)
        {
            if (inTran) { tranCount++; return; }
            inTran = true; tranCount = 1; tranId = System.Threading.Interlocked.Increment(ref tranSeq);
            w?.EnvChangeBytes(8, TranBytes(), new byte[0]);
        }

        int tranCount;
        public int TranCount => inTran ? tranCount : 0;

        public void CommitTransaction(TokenWriter w)
        {
            if (!inTran) throw new SqlError(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--tranCount > 0) return;
            foreach (var h in dbs.Values.Where(x => x.Parked != null).ToList()) Resume(h);
            foreach (var h in dbs.Values.Where(x => x.InTran)) { Exec(h, "COMMIT"); h.InTran = false; }
            EndWrites();
            inTran = false;
            w?.EnvChangeBytes(9, new byte[0], TranBytes());
        }

        public void RollbackTransaction(TokenWriter w, string savepoint)
        {
            if (!inTran) throw new SqlError(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (!string.IsNullOrEmpty(savepoint) && savepoints.Contains(savepoint))
            {
                foreach (var h in dbs.Values.Where(x => x.InTran)) Exec(h, "ROLLBACK TO \"" + savepoint.Replace("\"", "") + "\"");
                return;
            }
            RollbackAll();
            w?.EnvChangeBytes(10, new byte[0], TranBytes());
        }

        readonly HashSet<string> savepoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public void SaveTransaction(string name)
        {
            if (!inTran) throw new SqlError(628, 16, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
            foreach (var h in dbs.Values) { if (h.Parked != null) Resume(h); if (!h.InTran) BeginWrite(h); Exec(h, "SAVEPOINT \"" + name.Replace("\"", "") + "\""); }
            savepoints.Add(name);
        }

        void RollbackAll()
        {
            foreach (var h in dbs.Values.Where(x => x.InTran)) { try { Exec(h, "ROLLBACK"); } catch (SqlError) { } h.InTran = false; }
            EndWrites();
            inTran = false; tranCount = 0; savepoints.Clear();
        }

        public void Exec(DbHandle h, string sql) => Run(h, sql, null);

        /// <summary>Runs one SQLite statement with the session's variables bound as its @parameters.</summary>
        public QueryResult Run(DbHandle h, string sql, IDictionary<string, object> parameters)
        {
            var db = h.Conn.Handle;
            if (Trace) Console.Error.WriteLine("[" + h.Name + "] " + sql);
            int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt);
            if (rc != raw.SQLITE_OK) throw MapError(db, rc, sql);
            var res = new QueryResult();
            try
            {
                int np = raw.sqlite3_bind_parameter_count(stmt);
                for (int i = 1; i <= np; i++)
                {
                    string pn = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                    object v = null;
                    if (pn == null || parameters == null || !parameters.TryGetValue(pn.ToLowerInvariant(), out v))
                        throw new SqlError(137, 15, "Must declare the scalar variable \"" + pn + "\".");
                    switch (v)
                    {
                        case null: raw.sqlite3_bind_null(stmt, i); break;
                        case long l: raw.sqlite3_bind_int64(stmt, i, l); break;
                        case int n: raw.sqlite3_bind_int64(stmt, i, n); break;
                        case bool b: raw.sqlite3_bind_int64(stmt, i, b ? 1 : 0); break;
                        case double d: raw.sqlite3_bind_double(stmt, i, d); break;
                        case decimal m: raw.sqlite3_bind_double(stmt, i, (double)m); break;
                        case byte[] bytes: raw.sqlite3_bind_blob(stmt, i, bytes); break;
                        case DateTime dt: raw.sqlite3_bind_text(stmt, i, dt.ToString(ColType.DateFormat, CultureInfo.InvariantCulture)); break;
                        default: raw.sqlite3_bind_text(stmt, i, Convert.ToString(v, CultureInfo.InvariantCulture)); break;
                    }
                }
                int n0 = raw.sqlite3_column_count(stmt);
                res.Names = new string[n0]; res.DeclTypes = new string[n0];
                for (int i = 0; i < n0; i++)
                {
                    res.Names[i] = raw.sqlite3_column_name(stmt, i).utf8_to_string();
                    res.DeclTypes[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
                }
                while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                {
                    var row = new object[n0];
                    for (int i = 0; i < n0; i++)
                    {
                        switch (raw.sqlite3_column_type(stmt, i))
                        {
                            case raw.SQLITE_INTEGER: row[i] = raw.sqlite3_column_int64(stmt, i); break;
                            case raw.SQLITE_FLOAT: row[i] = raw.sqlite3_column_double(stmt, i); break;
                            case raw.SQLITE_TEXT: row[i] = raw.sqlite3_column_text(stmt, i).utf8_to_string(); break;
                            case raw.SQLITE_BLOB: row[i] = raw.sqlite3_column_blob(stmt, i).ToArray(); break;
                            default: row[i] = null; break;
                        }
                    }
                    res.Rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE) throw MapError(db, rc, sql);
                res.Changes = raw.sqlite3_changes(db);
            }
            finally { raw.sqlite3_finalize(stmt); }
            return res;
        }

        static SqlError MapError(sqlite3 db, int rc, string sql)
        {
            int ext = raw.sqlite3_extended_errcode(db);
            string msg = raw.sqlite3_errmsg(db).utf8_to_string() ?? ("SQLite error " + rc);
            if (SqlError.Last != null && msg == SqlError.Last.Message) return SqlError.Last;
            string obj = msg.Contains(':') ? msg.Substring(msg.IndexOf(':') + 1).Trim() : "";
            switch (ext)
            {
                case 1555: // SQLITE_CONSTRAINT_PRIMARYKEY
                case 2067: // SQLITE_CONSTRAINT_UNIQUE
                    {
                        string table = obj.Contains('.') ? obj.Substring(0, obj.IndexOf('.')) : obj;
                        return new SqlError(2627, 14, "Violation of " + (ext == 1555 ? "PRIMARY KEY" : "UNIQUE KEY") + " constraint '" + (ext == 1555 ? "PK_" : "UQ_") + table +
                            "'. Cannot insert duplicate key in object 'dbo." + table + "'. (" + obj + ")");
                    }
                case 787: // SQLITE_CONSTRAINT_FOREIGNKEY
                    return new SqlError(547, 16, "The statement conflicted with a FOREIGN KEY constraint. The statement has been terminated.");
                case 1299: // SQLITE_CONSTRAINT_NOTNULL
                    return new SqlError(515, 16, "Cannot insert the value NULL into column '" + obj + "'; column does not allow nulls. The statement has been terminated.");
                case 275: // SQLITE_CONSTRAINT_CHECK
                    if (obj.StartsWith("__len_")) return new SqlError(8152, 16, "String or binary data would be truncated. The statement has been terminated.");
                    return new SqlError(547, 16, "The statement conflicted with the CHECK constraint \"" + obj + "\". The statement has been terminated.");
            }
            if (rc == raw.SQLITE_BUSY || rc == raw.SQLITE_LOCKED) return new SqlError(1222, 16, "Lock request time out period exceeded.");
            if (msg.StartsWith("no such table:")) return new SqlError(208, 16, "Invalid object name '" + obj + "'.");
            if (msg.StartsWith("no such column:")) return new SqlError(207, 16, "Invalid column name '" + obj.Substring(obj.LastIndexOf('.') + 1) + "'.");   // SQL Server names the column alone
            if (msg.StartsWith("ambiguous column name:")) return new SqlError(209, 16, "Ambiguous column name '" + obj.Substring(obj.LastIndexOf('.') + 1) + "'.");
            if (msg.StartsWith("no such function:")) return new SqlError(195, 15, "'" + obj + "' is not a recognized built-in function name.");
            if (msg.Contains("already exists")) return new SqlError(2714, 16, "There is already an object named '" + msg + "' in the database.");
            if (msg.Contains("syntax error")) return new SqlError(102, 15, "Incorrect syntax: " + msg + " [" + sql + "]");
            return new SqlError(50000, 16, msg + " [" + sql + "]");
        }
    }
}
