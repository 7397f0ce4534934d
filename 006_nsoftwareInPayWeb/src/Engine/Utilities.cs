// Static byte/string helpers and the clock of the engine, written from their callers.
using System;
using System.Text;

namespace PaymentGateway {
	internal static class ByteArrayCopier {
		private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

		/// <summary>Bytes as text, one character per byte.</summary>
		public static string lC(byte[] data) { return data == null ? "" : Latin1.GetString(data); }
		/// <summary>A copy of <paramref name="count"/> bytes from <paramref name="offset"/>.</summary>
		public static byte[] M(byte[] data, int offset, int count) {
			byte[] part = new byte[count];
			Array.Copy(data, offset, part, 0, count);
			return part;
		}

		/// <summary>Base64 encoding of bytes, as bytes.</summary>
		public static byte[] lM(byte[] data) { return Latin1.GetBytes(Convert.ToBase64String(data ?? new byte[0])); }
		/// <summary>Response bytes as text (UTF-8).</summary>
		public static string lX(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		/// <summary>Text as bytes, one byte per character.</summary>
		public static byte[] lf(string text) { return Latin1.GetBytes(text ?? ""); }
		/// <summary>Do two strings match, ignoring case.</summary>
		public static bool I(string left, string right) { return string.Equals(left, right, StringComparison.OrdinalIgnoreCase); }
		public static bool EqualsIgnoreCase(string left, string right) { return I(left, right); }

		/// <summary>Converts text in a mode: 9 decodes XML/HTML character entities.</summary>
		public static string G(int mode, string text) {
			if (mode == 9) return System.Net.WebUtility.HtmlDecode(text ?? "");
			throw new EngineException(901, "Unsupported text conversion " + mode + ".");
		}

		/// <summary>The characters of <paramref name="text"/> from start up to (not including) end.</summary>
		public static string X(string text, int start, int end) { return text.Substring(start, Math.Min(end, text.Length) - start); }
	}

	/// <summary>A moment in local time (and, made with new, a source of random session ids) with its parts, and its "yyyyMMddHHmmss" stamp.</summary>
	internal sealed class SessionIdGenerator {
		private readonly DateTime moment;

		private SessionIdGenerator(DateTime moment) {
			this.moment = moment;
		}

		private Random random;

		public SessionIdGenerator() : this(DateTime.Now) {
		}

		/// <summary>Seeds the random source.</summary>
		public int hM() { random = new Random(Guid.NewGuid().GetHashCode()); return 0; }
		public int Seed() { return hM(); }
		/// <summary>A random session id: the prefix and 16 hex digits.</summary>
		public string dZ(string prefix) {
			if (random == null) hM();
			byte[] bytes = new byte[8];
			random.NextBytes(bytes);
			return (prefix ?? "") + BitConverter.ToString(bytes).Replace("-", "");
		}
		public string Next(string prefix) { return dZ(prefix); }

		/// <summary>Now.</summary>
		public static SessionIdGenerator hl() { return new SessionIdGenerator(DateTime.Now); }

		public int hb() { return moment.Year; }
		public int hn() { return moment.Month; }
		public int hd() { return moment.Day; }
		public int hh() { return moment.Hour; }
		public int hG() { return moment.Minute; }
		public int hs() { return moment.Second; }

		/// <summary>The stamp; a non-empty argument is a custom .NET date format.</summary>
		public string hK(string format) { return moment.ToString(string.IsNullOrEmpty(format) ? "yyyyMMddHHmmss" : format); }
	}
}
