// Stand-in for SQL Server (stubs/SqlServer): T-SQL column types, how they go on the wire, and value conversion
// between SQLite storage (long, double, string, byte[], null) and SQL Server's types.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public enum Kind { Int, Bit, Decimal, Float, DateTime, DateTime2, NVarChar, Guid, VarBinary }

    public sealed class ColType
    {
        public Kind Kind;
        public int Size;          // Int: 1/2/4/8 bytes; Float: 4/8; NVarChar chars / VarBinary bytes, -1 = max
        public byte Precision, Scale;

        public static readonly ColType Int = new ColType { Kind = Kind.Int, Size = 4 };
        public static readonly ColType BigInt = new ColType { Kind = Kind.Int, Size = 8 };
        public static readonly ColType Bit = new ColType { Kind = Kind.Bit, Size = 1 };
        public static readonly ColType Float = new ColType { Kind = Kind.Float, Size = 8 };
        public static readonly ColType DateTime = new ColType { Kind = Kind.DateTime, Size = 8 };
        public static readonly ColType NVarCharMax = new ColType { Kind = Kind.NVarChar, Size = -1 };
        public static readonly ColType Guid = new ColType { Kind = Kind.Guid, Size = 16 };
        public static readonly ColType VarBinaryMax = new ColType { Kind = Kind.VarBinary, Size = -1 };
        public static readonly ColType Numeric38 = new ColType { Kind = Kind.Decimal, Precision = 38, Scale = 0 };

        static readonly Regex TypeRx = new Regex(@"^\s*(?:\[?dbo\]?\.)?\[?([A-Za-z_0-9]+)\]?\s*(?:\(\s*(-?\d+|max)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.IgnoreCase);

        /// <summary>Reads a T-SQL type name ("nvarchar(50)", "decimal(18, 2)", "INTEGER", "int" ...); null when unknown.</summary>
        public static ColType Parse(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            var m = TypeRx.Match(name);
            if (!m.Success) return null;
            string b = m.Groups[1].Value.ToLowerInvariant(), a1 = m.Groups[2].Value.ToLowerInvariant(), a2 = m.Groups[3].Value;
            int len = a1 == "" ? 0 : a1 == "max" ? -1 : int.Parse(a1, CultureInfo.InvariantCulture);
            switch (b)
            {
                case "int": case "integer": return Int;
                case "bigint": return BigInt;
                case "smallint": return new ColType { Kind = Kind.Int, Size = 2 };
                case "tinyint": return new ColType { Kind = Kind.Int, Size = 1 };
                case "bit": case "boolean": return Bit;
                case "decimal": case "numeric": case "dec":
                    {
                        byte p = (byte)(len > 0 ? Math.Min(len, 38) : 18);
                        return new ColType { Kind = Kind.Decimal, Precision = p, Scale = (byte)(a2 == "" ? 0 : int.Parse(a2, CultureInfo.InvariantCulture)) };
                    }
                case "money": return new ColType { Kind = Kind.Decimal, Precision = 19, Scale = 4 };
                case "smallmoney": return new ColType { Kind = Kind.Decimal, Precision = 10, Scale = 4 };
                case "float": case "double": return Float;
                case "real": return new ColType { Kind = Kind.Float, Size = 4 };
                case "datetime": case "smalldatetime": case "date": case "time": case "datetimeoffset": return DateTime;
                case "datetime2": return new ColType { Kind = Kind.DateTime2, Scale = (byte)(a1 == "" ? 7 : Math.Min(len, 7)) };   // 0001-01-01 to 9999-12-31
                case "nvarchar": case "varchar": case "nchar": case "char": case "sysname": case "xml":
                    return new ColType { Kind = Kind.NVarChar, Size = len == 0 ? (b.EndsWith("char") && a1 == "" ? 1 : 4000) : len > 4000 ? -1 : len };
                case "text": case "ntext": case "clob": return NVarCharMax;
                case "uniqueidentifier": return Guid;
                case "varbinary": case "binary": case "image": case "blob": case "timestamp": case "rowversion":
                    return new ColType { Kind = Kind.VarBinary, Size = len == 0 ? (b == "image" || b == "blob" ? -1 : 8000) : len > 8000 ? -1 : len };
            }
            return null;
        }

        /// <summary>The type SQLite's storage class of a value stands for when nothing else is known.</summary>
        public static ColType OfValue(object v)
        {
            switch (v)
            {
                case long l: return l >= int.MinValue && l <= int.MaxValue ? Int : BigInt;
                case double _: return Float;
                case byte[] _: return VarBinaryMax;
                case null: return null;
                default: return NVarCharMax;
            }
        }

        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly string[] DateFormats = {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "M/d/yyyy", "M/d/yyyy h:mm:ss tt", "M/d/yyyy h:mm tt", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss.FFF",
            "M/d/yyyy hh:mm:ss tt", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "MMM d yyyy h:mmtt", "d MMM yyyy", "MMM d yyyy" };
        static readonly Regex DateLike = new Regex(@"^(\d{4}-\d{1,2}-\d{1,2}([ T]\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?)?|\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d{2}(:\d{2}(\.\d+)?)?( ?[AaPp][Mm])?)?|\d{4}/\d{1,2}/\d{1,2}( \d{1,2}:\d{2}(:\d{2})?)?)$");

        public static bool TryParseDate(string s, out System.DateTime d)
        {
            s = s.Trim();
            return System.DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)
                || System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        /// <summary>A string literal written as a date is kept in the one sortable text form datetime columns hold.</summary>
        public static string NormalizeDateLiteral(string s)
        {
            if (s.Length < 8 || s.Length > 30 || !DateLike.IsMatch(s.Trim())) return null;
            return TryParseDate(s, out var d) ? d.ToString(DateFormat, CultureInfo.InvariantCulture) : null;
        }

        static decimal ToDecimal(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (decimal)d;
                case decimal m: return m;
                case bool b: return b ? 1 : 0;
                case string s: return decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                default: return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            }
        }

        static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)Math.Truncate(d);
                case bool b: return b ? 1 : 0;
                case string s:
                    s = s.Trim();
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r)) return r;
                    if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var m)) return (long)decimal.Truncate(m);
                    throw new SqlError(245, 16, "Conversion failed when converting the nvarchar value '" + s + "' to data type int.");
                default: return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Converts a value to this type in SQLite's storage form (long, double, string, byte[] or null).</summary>
        public object ToStorage(object v)
        {
            if (v == null || v is DBNull) return null;
            switch (Kind)
            {
                case Kind.Int: return ToLong(v);
                case Kind.Bit:
                    if (v is string bs)
                    {
                        bs = bs.Trim();
                        if (bs.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                        if (bs.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                    }
                    return ToDecimal(v) != 0 ? 1L : 0L;
                case Kind.Decimal: return (double)Math.Round(ToDecimal(v), Scale, MidpointRounding.AwayFromZero);
                case Kind.Float: return v is string fs ? double.Parse(fs, CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case Kind.DateTime:
                case Kind.DateTime2:
                    {
                        var d = ToDateTime(v);
                        return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                    }
                case Kind.Guid:
                    return v is byte[] gb && gb.Length == 16 ? new System.Guid(gb).ToString().ToUpperInvariant() : System.Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture)).ToString().ToUpperInvariant();
                case Kind.VarBinary:
                    return v is byte[] ? v : v is string vs ? System.Text.Encoding.Unicode.GetBytes(vs) : BitConverter.GetBytes(Convert.ToInt64(v));
                default:
                    {
                        string s = v is double dd ? dd.ToString("0.############", CultureInfo.InvariantCulture)
                                 : v is byte[] bb ? System.Text.Encoding.Unicode.GetString(bb)
                                 : Convert.ToString(v, CultureInfo.InvariantCulture);
                        return Size > 0 && s.Length > Size ? s.Substring(0, Size) : s;
                    }
            }
        }

        public static System.DateTime ToDateTime(object v)
        {
            switch (v)
            {
                case System.DateTime d: return d;
                case string s:
                    if (TryParseDate(s, out var r)) return r;
                    throw new SqlError(241, 16, "Conversion failed when converting date and/or time from character string.");
                case long l: return new System.DateTime(1900, 1, 1).AddDays(l);
                case double x: return new System.DateTime(1900, 1, 1).AddDays(x);
                default: return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Converts a stored value to the CLR value the wire writer sends for this type.</summary>
        public object ToWire(object v)
        {
            if (v == null || v is DBNull) return null;
            switch (Kind)
            {
                case Kind.Int: return ToLong(v);
                case Kind.Bit: return (long)ToStorage(v) != 0;
                case Kind.Decimal: return Math.Round(ToDecimal(v), Scale, MidpointRounding.AwayFromZero);
                case Kind.Float: return v is string fs ? double.Parse(fs, CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case Kind.DateTime: case Kind.DateTime2: return ToDateTime(v);
                case Kind.Guid: return v is byte[] gb ? new System.Guid(gb) : System.Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture));
                case Kind.VarBinary: return v is byte[] ? v : ToStorage(v);
                default: return ToStorage(v);
            }
        }
    }
}
