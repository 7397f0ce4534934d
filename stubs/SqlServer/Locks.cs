// Stand-in for SQL Server (stubs/SqlServer): write locks per table over SQLite's one writer per database.
// SQL Server locks the rows a transaction writes; another connection writing other rows goes on. SQLite lets one
// connection of a file write at a time, so an open transaction between two requests would hold every other writer up.
// Here a transaction locks the tables it writes (until it ends); another session's write to one of those waits (up to
// 30 s, then 1222 as SQL Server's lock timeout). A write to another table parks the idle transaction that holds
// SQLite's lock: its changes are taken as a changeset (SQLite's session extension), rolled back, and applied again when
// the transaction next runs a statement (its identities stay taken meanwhile, as SQL Server does not give them back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using SQLitePCL;

namespace SqlServerStandIn
{
    static class NativeSession
    {
        const string Lib = "e_sqlite3";
        public const int ObjConfigRowid = 2, ChangesetAbort = 2;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int TableFilter(IntPtr ctx, IntPtr table);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int Conflict(IntPtr ctx, int reason, IntPtr iter);
        [DllImport(Lib)] public static extern int sqlite3session_create(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string schema, out IntPtr session);
        [DllImport(Lib)] public static extern int sqlite3session_object_config(IntPtr session, int op, ref int value);
        [DllImport(Lib)] public static extern void sqlite3session_table_filter(IntPtr session, TableFilter filter, IntPtr ctx);
        [DllImport(Lib)] public static extern int sqlite3session_attach(IntPtr session, [MarshalAs(UnmanagedType.LPUTF8Str)] string table);
        [DllImport(Lib)] public static extern int sqlite3session_changeset(IntPtr session, out int size, out IntPtr changeset);
        [DllImport(Lib)] public static extern void sqlite3session_delete(IntPtr session);
        [DllImport(Lib)] public static extern int sqlite3changeset_apply(IntPtr db, int size, byte[] changeset, IntPtr filter, Conflict conflict, IntPtr ctx);
        [DllImport(Lib)] public static extern void sqlite3_set_last_insert_rowid(IntPtr db, long rowid);
        [DllImport(Lib)] public static extern void sqlite3_free(IntPtr p);
        // SQLite's own tables (sqlite_sequence) are not part of a transaction's changes
        public static readonly TableFilter UserTables = (ctx, table) => Marshal.PtrToStringUTF8(table).StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase) ? 0 : 1;
        public static readonly Conflict Abort = (ctx, reason, iter) => ChangesetAbort;
    }

    public sealed partial class Session
    {
        /// <summary>Held while the session carries out a request (Tds.cs): a session is parked only between requests.</summary>
        public readonly object Gate = new object();

        static IntPtr Ptr(DbHandle h) => h.Conn.Handle.DangerousGetHandle();

        List<DbHandle> Writers(string db)
        {
            string key = db.ToLowerInvariant();
            if (!Server.Writers.TryGetValue(key, out var list)) Server.Writers[key] = list = new List<DbHandle>();
            return list;
        }

        /// <summary>The transaction's first write to a database: SQLite's write lock, and its changes recorded.</summary>
        void BeginWrite(DbHandle h)
        {
            Exec(h, "BEGIN IMMEDIATE");
            h.InTran = true;
            StartRecording(h);
            lock (Server.Writers) { var list = Writers(h.Name); if (!list.Contains(h)) list.Add(h); }
        }

        void StartRecording(DbHandle h)
        {
            NativeSession.sqlite3session_create(Ptr(h), "main", out h.Changes);
            int on = 1;
            NativeSession.sqlite3session_object_config(h.Changes, NativeSession.ObjConfigRowid, ref on);
            NativeSession.sqlite3session_table_filter(h.Changes, NativeSession.UserTables, IntPtr.Zero);
            NativeSession.sqlite3session_attach(h.Changes, null);
        }

        void StopRecording(DbHandle h)
        {
            if (h.Changes != IntPtr.Zero) NativeSession.sqlite3session_delete(h.Changes);
            h.Changes = IntPtr.Zero;
        }

        /// <summary>The transaction ended (committed, rolled back, connection closed): its table locks go.</summary>
        void EndWrites()
        {
            foreach (var h in dbs.Values)
            {
                StopRecording(h);
                h.Parked = null; h.Applied.Clear(); h.Tables.Clear(); h.Whole = false;
                lock (Server.Writers) Writers(h.Name).Remove(h);
            }
        }

        /// <summary>Waits while another session's transaction holds the table.</summary>
        void WaitForTable(DbHandle h, string table)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                lock (Server.Writers) if (!Writers(h.Name).Any(x => x.Owner != this && x.Tables.Contains(table))) return;
                if (DateTime.UtcNow > until) throw new SqlError(1222, 16, "Lock request time out period exceeded.");
                Thread.Sleep(20);
            }
        }

        /// <summary>Parks the transaction of another session that holds SQLite's write lock on the database, once that
        /// session is between requests (a transaction that cannot be parked is waited for in SQLite, as before).</summary>
        void MakeRoom(string db)
        {
            var until = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < until)
            {
                DbHandle w;
                lock (Server.Writers) w = Writers(db).FirstOrDefault(x => x.Owner != this && x.InTran);
                if (w == null) return;
                if (!Monitor.TryEnter(w.Owner.Gate, 50)) continue;
                try { if (w.InTran) { w.Owner.Park(w); return; } }
                finally { Monitor.Exit(w.Owner.Gate); }
            }
        }

        void Park(DbHandle h)
        {
            if (!h.InTran || h.Whole || h.Changes == IntPtr.Zero || savepoints.Count > 0) return;
            if ((long)Run(h, "SELECT count(*) FROM sqlite_temp_master WHERE type = 'table'", null).Rows[0][0] > 0) return;   // #temp rows are not recorded
            if (NativeSession.sqlite3session_changeset(h.Changes, out int size, out IntPtr data) != raw.SQLITE_OK) return;
            var changes = new byte[size];
            if (size > 0) Marshal.Copy(data, changes, 0, size);
            NativeSession.sqlite3_free(data);
            var seqs = Run(h, "SELECT name, seq FROM sqlite_sequence", null).Rows.Where(r => h.Tables.Contains((string)r[0])).ToList();
            h.ParkedRowid = raw.sqlite3_last_insert_rowid(h.Conn.Handle);
            StopRecording(h);
            Exec(h, "ROLLBACK");
            h.InTran = false;
            h.Parked = h.Applied.Concat(new[] { changes }).ToList();
            if (Trace) Console.Error.WriteLine("-- parked [" + h.Name + "] " + string.Join(", ", h.Tables) + ": " + size + " bytes of changes");
            foreach (var r in seqs)
                Run(h, "UPDATE sqlite_sequence SET seq = max(seq, @s) WHERE name = @n", new Dictionary<string, object> { ["@s"] = r[1], ["@n"] = r[0] });
        }

        /// <summary>The parked transaction takes SQLite's write lock again and its changes are applied anew (not recorded
        /// again: they are kept in Applied for the next park).</summary>
        void Resume(DbHandle h)
        {
            MakeRoom(h.Name);
            Exec(h, "BEGIN IMMEDIATE");
            h.InTran = true;
            var parked = h.Parked;
            h.Parked = null;
            foreach (var changes in parked)
                if (NativeSession.sqlite3changeset_apply(Ptr(h), changes.Length, changes, IntPtr.Zero, NativeSession.Abort, IntPtr.Zero) != raw.SQLITE_OK)
                {
                    RollbackAll();
                    throw new SqlError(1205, 13, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.");
                }
            h.Applied = parked;
            if (Trace) Console.Error.WriteLine("-- resumed [" + h.Name + "] " + string.Join(", ", h.Tables));
            NativeSession.sqlite3_set_last_insert_rowid(Ptr(h), h.ParkedRowid);
            StartRecording(h);
        }
    }
}
