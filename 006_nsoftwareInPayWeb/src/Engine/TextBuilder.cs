// The engine's growable text buffer, written from its callers. The engine calls it under two naming layers: short
// names (e, p, q, X, C, ...) and readable ones (Append, Set, GetText, Clear, Length, ...); both map to the same buffer.
using System;
using System.Text;

namespace PaymentGateway {
	internal sealed class TextBuilder {
		private StringBuilder text = new StringBuilder();

		public TextBuilder() {
		}

		public TextBuilder(string value) {
			text.Append(value);
		}

		public override string ToString() { return text.ToString(); }

		// set / get / clear / length
		public int p(string value) { text.Length = 0; text.Append(value); return 0; }
		public int Set(string value) { return p(value); }
		public int SetValue(string value) { return p(value); }
		public int SetText(string value) { return p(value); }
		public int j(string value) { return p(value); }
		/// <summary>Sets the text from bytes (ISO-8859-1, one character per byte).</summary>
		public int j(byte[] value) { return p(Encoding.GetEncoding("ISO-8859-1").GetString(value ?? new byte[0])); }
		public string q() { return text.ToString(); }
		public string q(int start, int end) { return Slice(start, end); }
		public string GetText() { return q(); }
		public string ToText() { return q(); }
		public string Build() { return q(); }
		public int X() { text.Length = 0; return 0; }
		public int Clear() { return X(); }
		public int C() { return text.Length; }
		public int Length() { return C(); }
		public int GetLength() { return C(); }

		// append
		public int e(string value) { text.Append(value); return 0; }
		public int Append(string value) { return e(value); }
		/// <summary>Appends text with the XML special characters escaped.</summary>
		public int lf(string value) { text.Append(System.Security.SecurityElement.Escape(value ?? "")); return 0; }
		public int AppendEscaped(string value) { return lf(value); }
		public int I(char value) { text.Append(value); return 0; }
		public int AppendChar(char value) { return I(value); }
		/// <summary>Appends the first <paramref name="length"/> characters of a string.</summary>
		public int d(string value, int length) { text.Append(value ?? "", 0, Math.Min(length, (value ?? "").Length)); return 0; }
		public int y(int value) { text.Append(value); return 0; }
		public int AppendNumber(int value) { return y(value); }
		public int R(long value) { text.Append(value); return 0; }

		// characters and searching
		/// <summary>The character at <paramref name="index"/>; '\0' past either end (the formatters look one ahead).</summary>
		public char lC(int index) { return index < 0 || index >= text.Length ? '\0' : text[index]; }
		public char CharAt(int index) { return lC(index); }
		public int lG(string value) { return text.ToString().IndexOf(value, StringComparison.Ordinal); }
		public int IndexOf(string value) { return lG(value); }
		public int IndexOf(string value, int start) { return start >= text.Length ? -1 : text.ToString().IndexOf(value, start, StringComparison.Ordinal); }
		public int IndexOfText(string value) { return lG(value); }
		public int IndexOf(char value) { return text.ToString().IndexOf(value); }
		public int IndexOf(char value, int start) { return start >= text.Length ? -1 : text.ToString().IndexOf(value, start); }
		public int ln(char value) { return text.ToString().IndexOf(value); }
		public int s(string value, int start) { return IndexOf(value, start); }
		public bool lh(string value) { return text.ToString().StartsWith(value, StringComparison.Ordinal); }
		public bool StartsWith(string value) { return lh(value); }
		/// <summary>Index of a character at or after <paramref name="start"/>.</summary>
		public int b(char value, int start) { return start >= text.Length ? -1 : text.ToString().IndexOf(value, start); }
		public int LastIndexOf(string value) { return text.ToString().LastIndexOf(value, StringComparison.Ordinal); }
		public int ls(string value) { return LastIndexOf(value); }
		/// <summary>Is the text equal to a string (ll: exactly, lM: ignoring case).</summary>
		public bool ll(string value) { return text.ToString() == value; }
		public bool IsEqualTo(string value) { return ll(value); }
		public bool lM(string value) { return string.Equals(text.ToString(), value, StringComparison.OrdinalIgnoreCase); }
		public bool ld(string value) { return EndsWith(value); }
		public bool EndsWith(string value) { return text.ToString().EndsWith(value, StringComparison.Ordinal); }
		public bool Contains(string value) { return lG(value) >= 0; }

		// cutting
		/// <summary>Keeps the first <paramref name="length"/> characters.</summary>
		public int lu(int length) { if (length < text.Length) text.Length = Math.Max(0, length); return 0; }
		/// <summary>Removes the first <paramref name="count"/> characters.</summary>
		public int lv(int count) { text.Remove(0, Math.Min(count, text.Length)); return 0; }
		public int RemoveStart(int count) { return lv(count); }
		/// <summary>Keeps the text from <paramref name="start"/> on.</summary>
		public int lK(int start) { return lv(start); }
		public string Slice(int start, int end) { return text.ToString(start, Math.Min(end, text.Length) - start); }
		/// <summary>Crops the text to [start, end) and returns it.</summary>
		public string n(int start, int end) { p(Slice(start, end)); return q(); }
		public string Crop(int start, int end) { return n(start, end); }
		public string SliceFrom(int start) { return text.ToString(start, text.Length - start); }
		public string SubstringFrom(int start) { return SliceFrom(start); }
		public string lX(int start) { return SliceFrom(start); }
		public int Trim() { p(text.ToString().Trim()); return 0; }
		public int v() { return Trim(); }
		public int y() { return Trim(); }
		/// <summary>Lower-cases the text.</summary>
		public int t() { p(text.ToString().ToLowerInvariant()); return 0; }
		public int ToLower() { return t(); }
		/// <summary>Upper-cases the text.</summary>
		public int f() { p(text.ToString().ToUpperInvariant()); return 0; }
		public int RemoveLeading(int count) { return lv(count); }
		public int RemoveUpTo(int count) { return lv(count); }
		public int CutBefore(int count) { return lv(count); }
		public int RemoveAll(char value) { return lq(value); }
		/// <summary>The last <paramref name="count"/> characters.</summary>
		public string Right(int count) { return text.ToString(Math.Max(0, text.Length - count), Math.Min(count, text.Length)); }
		/// <summary>Number of lines of the text (0 when empty).</summary>
		public int LineCount() { return text.Length == 0 ? 0 : text.ToString().TrimEnd('\r', '\n').Split('\n').Length; }
		/// <summary>Trims and lower-cases the text (for comparing hashes and codes).</summary>
		public int NormalizeText() { p(text.ToString().Trim().ToLowerInvariant()); return 0; }
		/// <summary>Appends a value URL-encoded (form encoding).</summary>
		public int lt(string value) { text.Append(System.Web.HttpUtility.UrlEncode(value ?? "")); return 0; }
		public int u() { return Trim(); }
		public int lb(TextBuilder other) { return p(other.q()); }
		public bool lo(string value) { return Contains(value); }
		/// <summary>Removes every occurrence of a character.</summary>
		public int lq(char value) { text.Replace(value.ToString(), ""); return 0; }

		/// <summary>The text read as an integer (leading sign and digits).</summary>
		public int e() { return new PropertyReader().ParseInt(text.ToString().Trim()); }
		public int ToInt() { return e(); }
		public int ToInteger() { return e(); }

		public byte[] A() { return Encoding.UTF8.GetBytes(text.ToString()); }
		public byte[] GetBytes() { return A(); }
		public byte[] ToBytes() { return A(); }
	}
}
