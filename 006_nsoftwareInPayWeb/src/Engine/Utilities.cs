// Static byte/string helpers and the clock of the engine, written from their callers.
using System;
using System.Text;

namespace PaymentGateway {
	internal static class ByteArrayCopier {
		private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

		/// <summary>Bytes as text, one character per byte.</summary>
		public static string lC(byte[] data) { return data == null ? "" : Latin1.GetString(data); }
		/// <summary>Response bytes as text (UTF-8).</summary>
		public static string lX(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		/// <summary>Text as bytes, one byte per character.</summary>
		public static byte[] lf(string text) { return Latin1.GetBytes(text ?? ""); }
		/// <summary>The characters of <paramref name="text"/> from start up to (not including) end.</summary>
		public static string X(string text, int start, int end) { return text.Substring(start, Math.Min(end, text.Length) - start); }
	}

	/// <summary>A moment in local time with its parts, and its "yyyyMMddHHmmss" stamp.</summary>
	internal sealed class SessionIdGenerator {
		private readonly DateTime moment;

		private SessionIdGenerator(DateTime moment) {
			this.moment = moment;
		}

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
