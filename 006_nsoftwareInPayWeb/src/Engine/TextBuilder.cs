// The engine's growable text buffer, written from its callers. The engine calls it under two naming layers: short
// names (e, q, X) and readable ones (Append, Set, GetText, Clear, Length, ...); both map to the same buffer.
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
		public int Set(string value) { text.Length = 0; text.Append(value); return 0; }
		public int SetValue(string value) { return Set(value); }
		public int SetText(string value) { return Set(value); }
		/// <summary>Sets the text from bytes (ISO-8859-1, one character per byte).</summary>
		public int SetBytes(byte[] value) { return Set(Encoding.GetEncoding("ISO-8859-1").GetString(value ?? new byte[0])); }
		public string q() { return text.ToString(); }
		public string GetText() { return q(); }
		public string ToText() { return q(); }
		public string Build() { return q(); }
		public int X() { text.Length = 0; return 0; }
		public int Clear() { return X(); }
		public int Length() { return text.Length; }
		public int GetLength() { return Length(); }

		// append
		public int e(string value) { text.Append(value); return 0; }
		public int Append(string value) { return e(value); }
		/// <summary>Appends text with the XML special characters escaped.</summary>
		public int AppendEscaped(string value) { text.Append(System.Security.SecurityElement.Escape(value ?? "")); return 0; }
		public int AppendChar(char value) { text.Append(value); return 0; }
		/// <summary>Appends the first <paramref name="length"/> characters of a string.</summary>
		public int AppendFirst(string value, int length) { text.Append(value ?? "", 0, Math.Min(length, (value ?? "").Length)); return 0; }
		public int AppendNumber(int value) { text.Append(value); return 0; }
		public int AppendNumber(long value) { text.Append(value); return 0; }

		// characters and searching
		/// <summary>The character at <paramref name="index"/>; '\0' past either end (the formatters look one ahead).</summary>
		public char CharAt(int index) { return index < 0 || index >= text.Length ? '\0' : text[index]; }
		public int IndexOf(string value) { return text.ToString().IndexOf(value, StringComparison.Ordinal); }
		public int IndexOf(string value, int start) { return start >= text.Length ? -1 : text.ToString().IndexOf(value, start, StringComparison.Ordinal); }
		public int IndexOfText(string value) { return IndexOf(value); }
		public int IndexOf(char value) { return text.ToString().IndexOf(value); }
		public int IndexOf(char value, int start) { return start >= text.Length ? -1 : text.ToString().IndexOf(value, start); }
		public bool StartsWith(string value) { return text.ToString().StartsWith(value, StringComparison.Ordinal); }
		public int LastIndexOf(string value) { return text.ToString().LastIndexOf(value, StringComparison.Ordinal); }
		/// <summary>Is the text equal to a string (IsEqualTo: exactly, EqualsIgnoreCase: ignoring case).</summary>
		public bool IsEqualTo(string value) { return text.ToString() == value; }
		public bool EqualsIgnoreCase(string value) { return string.Equals(text.ToString(), value, StringComparison.OrdinalIgnoreCase); }
		public bool EndsWith(string value) { return text.ToString().EndsWith(value, StringComparison.Ordinal); }
		public bool Contains(string value) { return IndexOf(value) >= 0; }

		// cutting
		/// <summary>Keeps the first <paramref name="length"/> characters.</summary>
		public int Truncate(int length) { if (length < text.Length) text.Length = Math.Max(0, length); return 0; }
		/// <summary>Removes the first <paramref name="count"/> characters.</summary>
		public int RemoveStart(int count) { text.Remove(0, Math.Min(count, text.Length)); return 0; }
		public string Slice(int start, int end) { return text.ToString(start, Math.Min(end, text.Length) - start); }
		/// <summary>Crops the text to [start, end) and returns it.</summary>
		public string Crop(int start, int end) { Set(Slice(start, end)); return q(); }
		public string SliceFrom(int start) { return text.ToString(start, text.Length - start); }
		public string SubstringFrom(int start) { return SliceFrom(start); }
		public int Trim() { Set(text.ToString().Trim()); return 0; }
		/// <summary>Lower-cases the text.</summary>
		public int ToLower() { Set(text.ToString().ToLowerInvariant()); return 0; }
		/// <summary>Upper-cases the text.</summary>
		public int ToUpper() { Set(text.ToString().ToUpperInvariant()); return 0; }
		public int RemoveLeading(int count) { return RemoveStart(count); }
		public int RemoveUpTo(int count) { return RemoveStart(count); }
		public int CutBefore(int count) { return RemoveStart(count); }
		/// <summary>The last <paramref name="count"/> characters.</summary>
		public string Right(int count) { return text.ToString(Math.Max(0, text.Length - count), Math.Min(count, text.Length)); }
		/// <summary>Number of lines of the text (0 when empty).</summary>
		public int LineCount() { return text.Length == 0 ? 0 : text.ToString().TrimEnd('\r', '\n').Split('\n').Length; }
		/// <summary>Trims and lower-cases the text (for comparing hashes and codes).</summary>
		public int NormalizeText() { Set(text.ToString().Trim().ToLowerInvariant()); return 0; }
		/// <summary>Appends a value URL-encoded (form encoding).</summary>
		public int AppendUrlEncoded(string value) { text.Append(System.Web.HttpUtility.UrlEncode(value ?? "")); return 0; }
		public int CopyFrom(TextBuilder other) { return Set(other.q()); }
		/// <summary>Removes every occurrence of a character.</summary>
		public int RemoveAll(char value) { text.Replace(value.ToString(), ""); return 0; }

		/// <summary>The text read as an integer (leading sign and digits).</summary>
		public int ToInt() { return new PropertyReader().ParseInt(text.ToString().Trim()); }
		public int ToInteger() { return ToInt(); }

		public byte[] GetBytes() { return Encoding.UTF8.GetBytes(text.ToString()); }
		public byte[] ToBytes() { return GetBytes(); }
	}
}
