// Stand-in for SQL Server (stubs/SqlServer): the TDS 7.4 side. One TdsConnection per client socket:
// PRELOGIN (encryption not supported, so no TLS), LOGIN7 with SQL authentication, SQL batches, transaction-manager
// requests, the reset-connection flag and attention; TokenWriter encodes the response tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class Column
    {
        public string Name;
        public ColType Type;
    }

    /// <summary>Writes the tokens of one response message.</summary>
    public sealed class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        long lastDone = -1;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS

        public TokenWriter() { w = new BinaryWriter(ms, Encoding.Unicode); }

        public byte[] ToArray()
        {
            if (lastDone < 0) Done(0xFD, 0, 0, 0);
            var a = ms.ToArray();
            a[lastDone + 1] &= 0xFE;      // the last DONE carries no DONE_MORE
            return a;
        }

        void BVarchar(string s) { s = s ?? ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        void UsVarchar(string s) { s = s ?? ""; w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        byte[] Build(Action<BinaryWriter> body)
        {
            var m = new MemoryStream(); var b = new BinaryWriter(m, Encoding.Unicode); body(b); b.Flush(); return m.ToArray();
        }
        static void BV(BinaryWriter b, string s) { s = s ?? ""; b.Write((byte)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            var body = Build(b => { b.Write(type); BV(b, newValue); BV(b, oldValue); });
            w.Write((byte)0xE3); w.Write((ushort)body.Length); w.Write(body);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            var body = Build(b => { b.Write(type); b.Write((byte)newValue.Length); b.Write(newValue); b.Write((byte)oldValue.Length); b.Write(oldValue); });
            w.Write((byte)0xE3); w.Write((ushort)body.Length); w.Write(body);
        }

        public void LoginAck()
        {
            var body = Build(b => { b.Write((byte)1); b.Write(new byte[] { 0x74, 0, 0, 4 }); BV(b, "Microsoft SQL Server"); b.Write(new byte[] { 15, 0, 0x07, 0xD0 }); });
            w.Write((byte)0xAD); w.Write((ushort)body.Length); w.Write(body);
        }

        public void Message(bool error, int number, byte cls, string text, string proc = "", int line = 1, byte state = 1)
        {
            var body = Build(b => {
                b.Write(number); b.Write(state); b.Write(cls);
                b.Write((ushort)text.Length); b.Write(Encoding.Unicode.GetBytes(text));
                BV(b, "SQLSTANDIN"); BV(b, proc); b.Write(line);
            });
            w.Write((byte)(error ? 0xAA : 0xAB)); w.Write((ushort)body.Length); w.Write(body);
        }

        public const ushort More = 0x01, Error = 0x02, Count = 0x10, Attn = 0x20;
        public void Done(byte token, ushort status, ushort cmd, long rows)
        {
            lastDone = ms.Position;
            w.Write(token); w.Write((ushort)(status | More)); w.Write(cmd); w.Write(rows);
        }

        public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

        public void ColMetadata(IList<Column> cols)
        {
            w.Write((byte)0x81); w.Write((ushort)cols.Count);
            foreach (var c in cols)
            {
                w.Write(0u); w.Write((ushort)0x0009);
                TypeInfo(c.Type);
                BVarchar(c.Name);
            }
        }

        void TypeInfo(ColType t)
        {
                switch (t.Kind)
                {
                    case Kind.Int: w.Write((byte)0x26); w.Write((byte)t.Size); break;
                    case Kind.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                    case Kind.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write(t.Precision); w.Write(t.Scale); break;
                    case Kind.Float: w.Write((byte)0x6D); w.Write((byte)t.Size); break;
                    case Kind.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                    case Kind.DateTime2: w.Write((byte)0x2A); w.Write(t.Scale); break;
                    case Kind.Guid: w.Write((byte)0x24); w.Write((byte)16); break;
                    case Kind.NVarChar: w.Write((byte)0xE7); w.Write((ushort)(t.Size < 0 ? 0xFFFF : t.Size * 2)); w.Write(Collation); break;
                    case Kind.VarBinary: w.Write((byte)0xA5); w.Write((ushort)(t.Size < 0 ? 0xFFFF : t.Size)); break;
                }
        }

        public void Row(IList<Column> cols, object[] values)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, values[i]);
        }

        void Value(ColType t, object value)
        {
                object v = t.ToWire(value);
                switch (t.Kind)
                {
                    case Kind.Int:
                        if (v == null) { w.Write((byte)0); break; }
                        w.Write((byte)t.Size);
                        long l = (long)v;
                        if (t.Size == 1) w.Write((byte)l); else if (t.Size == 2) w.Write((short)l); else if (t.Size == 4) w.Write((int)l); else w.Write(l);
                        break;
                    case Kind.Bit:
                        if (v == null) { w.Write((byte)0); break; }
                        w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); break;
                    case Kind.Decimal:
                        {
                            if (v == null) { w.Write((byte)0); break; }
                            decimal d = (decimal)v;
                            var big = new BigInteger(Math.Abs(d) * Pow10(t.Scale));
                            var bytes = new byte[16];
                            var raw = big.ToByteArray();
                            Array.Copy(raw, bytes, Math.Min(raw.Length, 16));
                            w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(bytes);
                            break;
                        }
                    case Kind.Float:
                        if (v == null) { w.Write((byte)0); break; }
                        w.Write((byte)t.Size); if (t.Size == 4) w.Write((float)(double)v); else w.Write((double)v); break;
                    case Kind.DateTime:
                        {
                            if (v == null) { w.Write((byte)0); break; }
                            var dt = (DateTime)v;
                            int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
                            long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                            if (ticks >= 25920000) { days++; ticks = 0; }
                            w.Write((byte)8); w.Write(days); w.Write((uint)ticks); break;
                        }
                    case Kind.DateTime2:
                        {
                            // DATETIME2N: the time in units of 10^-scale s (3 to 5 bytes), then days since 0001-01-01 (3 bytes)
                            if (v == null) { w.Write((byte)0); break; }
                            var dt = (DateTime)v;
                            int timeLen = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
                            long units = dt.TimeOfDay.Ticks / (long)Pow10(7 - t.Scale);
                            int days = (int)(dt.Date - DateTime.MinValue).TotalDays;
                            w.Write((byte)(timeLen + 3));
                            for (int b = 0; b < timeLen; b++) w.Write((byte)(units >> (8 * b)));
                            for (int b = 0; b < 3; b++) w.Write((byte)(days >> (8 * b)));
                            break;
                        }
                    case Kind.Guid:
                        if (v == null) { w.Write((byte)0); break; }
                        w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); break;
                    case Kind.NVarChar:
                    case Kind.VarBinary:
                        {
                            byte[] data = v == null ? null : t.Kind == Kind.NVarChar ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                            if (t.Size >= 0)
                            {
                                if (data == null) w.Write((ushort)0xFFFF); else { w.Write((ushort)data.Length); w.Write(data); }
                            }
                            else if (data == null) w.Write(ulong.MaxValue);
                            else
                            {
                                w.Write((ulong)data.Length);
                                if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                                w.Write(0);
                            }
                            break;
                        }
                }
        }

        static decimal Pow10(int n) { decimal r = 1; while (n-- > 0) r *= 10; return r; }

        /// <summary>COLMETADATA and the ROWs; every value is converted first, so a value that does not convert
        /// raises its error before any token of the result set is written.</summary>
        public void ResultSet(IList<Column> cols, IList<object[]> rows)
        {
            var wire = new List<object[]>(rows.Count);
            foreach (var r in rows)
            {
                var x = new object[cols.Count];
                for (int i = 0; i < cols.Count; i++) x[i] = cols[i].Type.ToWire(r[i]);
                wire.Add(x);
            }
            ColMetadata(cols);
            foreach (var r in wire) Row(cols, r);
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    public sealed class TdsConnection
    {
        readonly TcpClient client;
        readonly Stream s;
        readonly Server server;
        Session session;
        int packetSize = 4096;
        volatile bool busy;
        byte packetId;

        public TdsConnection(TcpClient client, Server server)
        {
            this.client = client; this.server = server; s = client.GetStream();
        }

        bool ReadFull(byte[] buf, int n)
        {
            int got = 0;
            while (got < n) { int r = s.Read(buf, got, n - got); if (r <= 0) return false; got += r; }
            return true;
        }

        /// <summary>One message: its type, the status of its first packet and the joined payload; null at end of stream.</summary>
        Tuple<byte, byte, byte[]> ReadMessage()
        {
            var ms = new MemoryStream(); var h = new byte[8]; byte type = 0, firstStatus = 0; bool first = true;
            while (true)
            {
                if (!ReadFull(h, 8)) return null;
                int len = (h[2] << 8) | h[3];
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                if (first) { type = h[0]; firstStatus = h[1]; first = false; }
                ms.Write(body, 0, body.Length);
                if ((h[1] & 0x01) != 0) break;
            }
            return Tuple.Create(type, firstStatus, ms.ToArray());
        }

        void Send(byte type, byte[] payload)
        {
            int max = packetSize - 8, off = 0;
            do
            {
                int n = Math.Min(max, payload.Length - off);
                bool last = off + n >= payload.Length;
                var h = new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, packetId++, 0 };
                s.Write(h, 0, 8); s.Write(payload, off, n);
                off += n;
            } while (off < payload.Length);
            s.Flush();
        }

        public void Run()
        {
            try
            {
                using (client)
                {
                    // a reader thread queues the requests, so that an attention can interrupt the one being carried out
                    var queue = new System.Collections.Concurrent.BlockingCollection<Tuple<byte, byte, byte[]>>();
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            Tuple<byte, byte, byte[]> r;
                            while ((r = ReadMessage()) != null)
                            {
                                if (r.Item1 == 0x06 && busy) session?.Interrupt();
                                if (Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1") Console.Error.WriteLine("message 0x" + r.Item1.ToString("X2") + (busy ? " while busy" : ""));
                                queue.Add(r);
                            }
                        }
                        catch (IOException) { }
                        catch (ObjectDisposedException) { }
                        finally { queue.CompleteAdding(); }
                    }) { IsBackground = true }.Start();
                    foreach (var m in queue.GetConsumingEnumerable())
                    lock (session?.Gate ?? queue)   // a session is parked (Locks.cs) only between its requests
                    {
                        switch (m.Item1)
                        {
                            case 0x12: PreLogin(); break;
                            case 0x10: if (!Login(m.Item3)) return; break;
                            case 0x01: Batch(m.Item2, m.Item3); break;
                            case 0x0E: TransactionRequest(m.Item2, m.Item3); break;
                            case 0x06: { session?.ClearInterrupt(); var w = new TokenWriter(); w.Done(0xFD, TokenWriter.Attn, 0, 0); Send(0x04, w.ToArray()); break; }
                            default:
                                {
                                    var w = new TokenWriter();
                                    w.Message(true, 50000, 16, "The SQL Server stand-in takes SQL batches only (message type 0x" + m.Item1.ToString("X2") + ").");
                                    w.Done(0xFD, TokenWriter.Error, 0, 0); Send(0x04, w.ToArray()); break;
                                }
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("connection failed: " + e); }
            finally { if (session != null) lock (session.Gate) session.Close(); }
        }

        void PreLogin()
        {
            // options: VERSION, ENCRYPTION (ENCRYPT_NOT_SUP), INSTOPT, THREADID, MARS; terminator
            var opts = new List<Tuple<byte, byte[]>> {
                Tuple.Create((byte)0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
                Tuple.Create((byte)1, new byte[] { 2 }),
                Tuple.Create((byte)2, new byte[] { 0 }),
                Tuple.Create((byte)3, new byte[0]),
                Tuple.Create((byte)4, new byte[] { 0 }),
            };
            var ms = new MemoryStream();
            int offset = opts.Count * 5 + 1;
            foreach (var o in opts)
            {
                ms.WriteByte(o.Item1); ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte((byte)(o.Item2.Length >> 8)); ms.WriteByte((byte)o.Item2.Length);
                offset += o.Item2.Length;
            }
            ms.WriteByte(0xFF);
            foreach (var o in opts) ms.Write(o.Item2, 0, o.Item2.Length);
            Send(0x04, ms.ToArray());
        }

        static string Str(byte[] p, int at)
        {
            int off = BitConverter.ToUInt16(p, at), len = BitConverter.ToUInt16(p, at + 2);
            return len == 0 ? "" : Encoding.Unicode.GetString(p, off, len * 2);
        }

        bool Login(byte[] p)
        {
            int requested = BitConverter.ToInt32(p, 8);
            string user = Str(p, 40), db = Str(p, 68);
            int pwOff = BitConverter.ToUInt16(p, 44), pwLen = BitConverter.ToUInt16(p, 46) * 2;
            var pw = new byte[pwLen];
            for (int i = 0; i < pwLen; i++) { byte b = (byte)(p[pwOff + i] ^ 0xA5); pw[i] = (byte)((b << 4) | (b >> 4)); }
            string password = Encoding.Unicode.GetString(pw);
            var w = new TokenWriter();
            if (!server.CheckLogin(user, password))
            {
                w.Message(true, 18456, 14, "Login failed for user '" + user + "'.");
                w.Done(0xFD, TokenWriter.Error, 0, 0); Send(0x04, w.ToArray()); return false;
            }
            if (db == "") db = "master";
            if (!server.Exists(db))
            {
                w.Message(true, 4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
                w.Message(true, 18456, 14, "Login failed for user '" + user + "'.");
                w.Done(0xFD, TokenWriter.Error, 0, 0); Send(0x04, w.ToArray()); return false;
            }
            session = new Session(server, db);
            w.EnvChange(1, db, "master");
            w.Message(false, 5701, 0, "Changed database context to '" + db + "'.");
            w.EnvChangeBytes(7, TokenWriter.Collation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            w.LoginAck();
            int size = requested <= 0 ? 4096 : Math.Max(512, Math.Min(32767, requested));
            w.EnvChange(4, size.ToString(), "4096");
            w.Done(0xFD, 0, 0, 0);
            Send(0x04, w.ToArray());
            packetSize = size;
            return true;
        }

        static int SkipAllHeaders(byte[] p)
        {
            if (p.Length < 4) return 0;
            int total = BitConverter.ToInt32(p, 0);
            return total >= 4 && total <= p.Length && total < 4096 ? total : 0;
        }

        void Batch(byte status, byte[] p)
        {
            if ((status & 0x18) != 0) session.Reset((status & 0x10) == 0);
            int off = SkipAllHeaders(p);
            string sql = Encoding.Unicode.GetString(p, off, p.Length - off);
            var w = new TokenWriter();
            busy = true;
            try { session.ExecuteBatch(sql, w); }
            finally { busy = false; }
            if (!session.Interrupted) Send(0x04, w.ToArray());   // else the attention's DONE answers it
        }

        void TransactionRequest(byte status, byte[] p)
        {
            if ((status & 0x18) != 0) session.Reset((status & 0x10) == 0);
            int off = SkipAllHeaders(p);
            int type = BitConverter.ToUInt16(p, off); off += 2;
            string name = "";
            var w = new TokenWriter();
            try
            {
                switch (type)
                {
                    case 5: // TM_BEGIN_XACT: isolation level, name
                        off++;
                        if (off < p.Length) name = Encoding.Unicode.GetString(p, off + 1, p[off] * 2);
                        session.BeginTransaction(w);
                        break;
                    case 7: // TM_COMMIT_XACT
                    case 8: // TM_ROLLBACK_XACT
                        if (off < p.Length) { name = Encoding.Unicode.GetString(p, off + 1, p[off] * 2); off += 1 + p[off] * 2; }
                        bool beginNew = off < p.Length && (p[off] & 1) != 0;
                        if (type == 7) session.CommitTransaction(w); else session.RollbackTransaction(w, name);
                        if (beginNew) session.BeginTransaction(w);
                        break;
                    case 9: // TM_SAVE_XACT
                        if (off < p.Length) name = Encoding.Unicode.GetString(p, off + 1, p[off] * 2);
                        session.SaveTransaction(name);
                        break;
                    default:
                        throw new SqlError(50000, 16, "Transaction request " + type + " is not supported by the SQL Server stand-in.");
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (SqlError e)
            {
                w.Message(true, e.Number, e.Class, e.Message);
                w.Done(0xFD, TokenWriter.Error, 0, 0);
            }
            Send(0x04, w.ToArray());
        }
    }
}
