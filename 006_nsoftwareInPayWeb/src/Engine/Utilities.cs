// Static byte/string helpers and the clock of the engine, written from their callers.
using System;
using System.Text;

namespace PaymentGateway {
	internal static class ByteArrayCopier {
		private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

		/// <summary>Bytes as text, one character per byte.</summary>
		public static string ToLatin1String(byte[] data) { return data == null ? "" : Latin1.GetString(data); }
		/// <summary>A copy of <paramref name="count"/> bytes from <paramref name="offset"/>.</summary>
		public static byte[] CopyRange(byte[] data, int offset, int count) {
			byte[] part = new byte[count];
			Array.Copy(data, offset, part, 0, count);
			return part;
		}

		/// <summary>Base64 encoding of bytes, as bytes.</summary>
		public static byte[] ToBase64Bytes(byte[] data) { return Latin1.GetBytes(Convert.ToBase64String(data ?? new byte[0])); }
		/// <summary>Response bytes as text (UTF-8).</summary>
		public static string ToUtf8String(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		/// <summary>Text as bytes, one byte per character.</summary>
		public static byte[] ToLatin1Bytes(string text) { return Latin1.GetBytes(text ?? ""); }
		/// <summary>Do two strings match, ignoring case.</summary>
		public static bool EqualsIgnoreCase(string left, string right) { return string.Equals(left, right, StringComparison.OrdinalIgnoreCase); }

		/// <summary>Converts text in a mode: 9 decodes XML/HTML character entities.</summary>
		public static string G(int mode, string text) {
			if (mode == 9) return System.Net.WebUtility.HtmlDecode(text ?? "");
			throw new EngineException(901, "Unsupported text conversion " + mode + ".");
		}

		/// <summary>The characters of <paramref name="text"/> from start up to (not including) end.</summary>
		public static string Slice(string text, int start, int end) { return text.Substring(start, Math.Min(end, text.Length) - start); }

		// string helpers of the FTP engine
		public static string SliceFrom(string text, int start) { return start >= text.Length ? "" : text.Substring(start); }
		public static bool IsNullOrEmpty(string text) { return string.IsNullOrEmpty(text); }
		/// <summary>Text as ASCII bytes.</summary>
		public static byte[] ToAsciiBytes(string text) { return Encoding.ASCII.GetBytes(text ?? ""); }
		public static string Join(string[] parts, string separator) { return string.Join(separator, parts); }
		public static string JoinWith(string separator, string[] parts) { return string.Join(separator, parts); }
		public static string JoinRange(string separator, string[] parts, int start, int count) { return string.Join(separator, parts, start, count); }
		public static bool Contains(string[] items, string value) { return Array.IndexOf(items, value) >= 0; }
		/// <summary>Splits at a separator; empty input gives no parts.</summary>
		public static string[] Split(string text, string separator) { return SplitEx(text, separator, true, false); }
		/// <summary>Splits at a separator, trimming the parts when asked and keeping empty ones when asked.</summary>
		public static string[] SplitEx(string text, string separator, bool trim, bool keepEmpty) {
			if (string.IsNullOrEmpty(text)) return new string[0];
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			foreach (string part in text.Split(new string[] { separator }, StringSplitOptions.None)) {
				string value = trim ? part.Trim() : part;
				if (keepEmpty || value.Length > 0) parts.Add(value);
			}
			return parts.ToArray();
		}
		/// <summary>Splits at a separator, keeping empty parts.</summary>
		public static string[] Tokenize(string text, string separator, bool trim) { return SplitEx(text, separator, trim, true); }
		public static string[] t(string text, string separator) { return (text ?? "").Split(new string[] { separator }, StringSplitOptions.None); }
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
		public int Seed() { random = new Random(Guid.NewGuid().GetHashCode()); return 0; }
		/// <summary>A random session id: the prefix and 16 hex digits.</summary>
		public string Next(string prefix) {
			if (random == null) Seed();
			byte[] bytes = new byte[8];
			random.NextBytes(bytes);
			return (prefix ?? "") + BitConverter.ToString(bytes).Replace("-", "");
		}

		/// <summary>Now.</summary>
		public static SessionIdGenerator Now() { return new SessionIdGenerator(DateTime.Now); }
		/// <summary>A deadline <paramref name="milliseconds"/> after this moment.</summary>
		public SessionIdGenerator SetDeadline(int milliseconds) { return new SessionIdGenerator(moment.AddMilliseconds(milliseconds)); }
		/// <summary>A deadline <paramref name="seconds"/> after this moment.</summary>
		public SessionIdGenerator SetDeadlineSeconds(int seconds) { return SetDeadline(seconds * 1000); }
		/// <summary>Milliseconds from <paramref name="now"/> to this moment (negative once passed).</summary>
		public long Remaining(SessionIdGenerator now) { return (long)(moment - now.moment).TotalMilliseconds; }
		public int hd(SessionIdGenerator now) { return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Remaining(now))); }

		public int Year() { return moment.Year; }
		public int Month() { return moment.Month; }
		public int Day() { return moment.Day; }
		public int Hour() { return moment.Hour; }
		public int Minute() { return moment.Minute; }
		public int Second() { return moment.Second; }

		/// <summary>The stamp; a non-empty argument is a custom .NET date format.</summary>
		public string Stamp(string format) { return moment.ToString(string.IsNullOrEmpty(format) ? "yyyyMMddHHmmss" : format); }
	}
}
