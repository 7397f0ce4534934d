// Stand-in for SQL Server (stubs/SqlServer): T-SQL built-in functions that SQLite lacks, registered on every SQLite
// connection, plus the database's own scalar functions (CREATE FUNCTION), which run through the interpreter.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Functions
    {
        static object N(object v) => v is DBNull ? null : v;
        static string Fmt(DateTime d) => d.ToString(ColType.DateFormat, CultureInfo.InvariantCulture);
        static bool IsNum(object v) => v is long || v is double;

        static object Num(string s)
        {
            s = s.Trim();
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return null;
        }

        static readonly System.Text.RegularExpressions.Regex Canonical = new System.Text.RegularExpressions.Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

        /// <summary>T-SQL '+': adds numbers, joins strings, adds days to a datetime.</summary>
        public static object Add(object a, object b)
        {
            a = N(a); b = N(b);
            if (a == null || b == null) return null;
            if (a is string sa && Canonical.IsMatch(sa) && IsNum(b)) return Fmt(ColType.ToDateTime(sa).AddDays(Convert.ToDouble(b)));
            if (b is string sb && Canonical.IsMatch(sb) && IsNum(a)) return Fmt(ColType.ToDateTime(sb).AddDays(Convert.ToDouble(a)));
            if (a is string && b is string) return (string)a + (string)b;
            if (a is string s1) { var n = Num(s1); if (n == null) return s1 + Convert.ToString(b, CultureInfo.InvariantCulture); a = n; }
            if (b is string s2) { var n = Num(s2); if (n == null) return Convert.ToString(a, CultureInfo.InvariantCulture) + s2; b = n; }
            if (a is long la && b is long lb) return la + lb;
            if (a is byte[] || b is byte[]) return (a as byte[] ?? new byte[0]).Concat(b as byte[] ?? new byte[0]).ToArray();
            return Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture);
        }

        /// <summary>A string compared with a column's value of another type, converted as SQL Server converts it (the string
        /// becomes a number or a datetime), where SQLite's affinity would not (expressions of views and subqueries).</summary>
        public static object As(object v, object like)
        {
            if (v is string s && IsNum(like)) return Num(s) ?? s;
            if (v is string d && like is string t && Canonical.IsMatch(t)) return ColType.NormalizeDateLiteral(d) ?? d;
            return v;
        }

        static DateTime D(object v) => ColType.ToDateTime(v);

        static string Part(object p)
        {
            switch (((string)p).ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                default: throw new SqlError(155, 15, "'" + p + "' is not a recognized datepart option.");
            }
        }

        public static object DateAdd(object part, object n, object d)
        {
            if (N(n) == null || N(d) == null) return null;
            var x = D(d); double k = Convert.ToDouble(n, CultureInfo.InvariantCulture);
            switch (Part(part))
            {
                case "year": x = x.AddYears((int)k); break;
                case "quarter": x = x.AddMonths(3 * (int)k); break;
                case "month": x = x.AddMonths((int)k); break;
                case "week": x = x.AddDays(7 * k); break;
                case "hour": x = x.AddHours(k); break;
                case "minute": x = x.AddMinutes(k); break;
                case "second": x = x.AddSeconds(k); break;
                case "millisecond": x = x.AddMilliseconds(k); break;
                default: x = x.AddDays((int)k); break;
            }
            return Fmt(x);
        }

        public static object DateDiff(object part, object a, object b)
        {
            if (N(a) == null || N(b) == null) return null;
            DateTime x = D(a), y = D(b);
            switch (Part(part))
            {
                case "year": return (long)(y.Year - x.Year);
                case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                case "month": return (long)(y.Year * 12 + y.Month - x.Year * 12 - x.Month);
                case "week": return (long)Math.Floor(((y.Date - x.Date).TotalDays + (int)x.DayOfWeek) / 7.0);
                case "hour": return (Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                case "minute": return (Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                case "second": return (Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                case "millisecond": return (long)(y - x).TotalMilliseconds;
                default: return (long)(y.Date - x.Date).TotalDays;
            }
        }

        static long Trunc(DateTime d, long unit) => d.Ticks - d.Ticks % unit;

        public static object DatePart(object part, object d)
        {
            if (N(d) == null) return null;
            var x = D(d);
            switch (Part(part))
            {
                case "year": return (long)x.Year;
                case "quarter": return (long)((x.Month - 1) / 3 + 1);
                case "month": return (long)x.Month;
                case "dayofyear": return (long)x.DayOfYear;
                case "week": return (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(x, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                case "weekday": return (long)x.DayOfWeek + 1;
                case "hour": return (long)x.Hour;
                case "minute": return (long)x.Minute;
                case "second": return (long)x.Second;
                case "millisecond": return (long)x.Millisecond;
                default: return (long)x.Day;
            }
        }

        public static void Register(Session session, SqliteConnection c, string db)
        {
            c.CreateFunction("getdate", () => Fmt(DateTime.Now));
            c.CreateFunction("sysdatetime", () => Fmt(DateTime.Now));
            c.CreateFunction("getutcdate", () => Fmt(DateTime.UtcNow));
            c.CreateFunction("sysutcdatetime", () => Fmt(DateTime.UtcNow));
            c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
            c.CreateFunction("tsql_add", (object a, object b) => Add(a, b), true);
            c.CreateFunction("tsql_as", (object v, object like) => As(N(v), N(like)), true);
            c.CreateFunction("tsql_cast", (object v, string type) => (ColType.Parse(type) ?? ColType.NVarCharMax).ToStorage(N(v)), true);
            c.CreateFunction("year", (object d) => N(d) == null ? null : (object)(long)D(d).Year, true);
            c.CreateFunction("month", (object d) => N(d) == null ? null : (object)(long)D(d).Month, true);
            c.CreateFunction("day", (object d) => N(d) == null ? null : (object)(long)D(d).Day, true);
            c.CreateFunction("eomonth", (object d) => N(d) == null ? null : (object)Fmt(new DateTime(D(d).Year, D(d).Month, 1).AddMonths(1).AddDays(-1)), true);
            c.CreateFunction("dateadd", (object p, object n, object d) => DateAdd(p, n, d), true);
            c.CreateFunction("datediff", (object p, object a, object b) => DateDiff(p, a, b), true);
            c.CreateFunction("datepart", (object p, object d) => DatePart(p, d), true);
            c.CreateFunction("tsql_len", (object s) => N(s) == null ? null : (object)(long)Convert.ToString(s, CultureInfo.InvariantCulture).TrimEnd(' ').Length, true);
            c.CreateFunction("tsql_left", (object s, long n) => N(s) == null ? null : (object)Sub(Convert.ToString(s, CultureInfo.InvariantCulture), 0, n), true);
            c.CreateFunction("tsql_right", (object s, long n) => { if (N(s) == null) return null; var t = Convert.ToString(s, CultureInfo.InvariantCulture); return Sub(t, Math.Max(0, t.Length - n), n); }, true);
            c.CreateFunction("substring", (object s, long start, long n) => N(s) == null ? null : (object)Sub(Convert.ToString(s, CultureInfo.InvariantCulture), start - 1, n), true);
            c.CreateFunction("charindex", (object find, object s) => N(find) == null || N(s) == null ? null
                : (object)(long)(Convert.ToString(s, CultureInfo.InvariantCulture).IndexOf(Convert.ToString(find, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase) + 1), true);
            c.CreateFunction("isnumeric", (object v) => N(v) == null ? 0L : IsNum(v) ? 1L : Num(Convert.ToString(v, CultureInfo.InvariantCulture)) != null ? 1L : 0L, true);
            c.CreateFunction("ceiling", (double v) => Math.Ceiling(v), true);
            c.CreateFunction("floor", (double v) => Math.Floor(v), true);
            c.CreateFunction("square", (double v) => v * v, true);
            c.CreateFunction("power", (double v, double p) => Math.Pow(v, p), true);
            var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT name FROM __tsql_modules WHERE kind = 'FUNCTION'";
            using (var r = cmd.ExecuteReader())
                while (r.Read()) RegisterUdf(session, c, r.GetString(0), db);
        }

        static string Sub(string s, long start, long n)
        {
            if (n < 0) throw new SqlError(537, 16, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
            long end = Math.Min(s.Length, start + n); start = Math.Max(0, start);
            return end <= start ? "" : s.Substring((int)start, (int)(end - start));
        }

        public static void RegisterUdf(Session session, SqliteConnection c, string name, string db)
        {
            c.CreateFunction(name, (object[] args) => session.CallFunction(db, name, args.Select(N).ToArray()));
        }
    }
}
