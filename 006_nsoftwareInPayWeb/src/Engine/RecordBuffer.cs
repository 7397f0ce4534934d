// Fixed-width record buffer used by the field formatter (padded fields) and the Check21 record writer,
// written from its callers.
using System;
using System.Text;

namespace PaymentGateway {
	internal sealed class RecordBuffer {
		private readonly StringBuilder text = new StringBuilder();

		public int AppendChar(char value) { text.Append(value); return 0; }
		public int Append(string value) { text.Append(value); return 0; }
		public int AppendRepeated(char value, int count) { text.Append(value, Math.Max(0, count)); return 0; }
		public int Set(string value) { text.Length = 0; text.Append(value); return 0; }
		public string GetString() { return text.ToString(); }
		public int GetLength() { return text.Length; }
		public int Clear() { text.Length = 0; return 0; }
		public char CharAt(int index) { return text[index]; }
		public bool EndsWith(string value) { return text.ToString().EndsWith(value, StringComparison.Ordinal); }
		public byte[] GetBytes() { return Encoding.GetEncoding("ISO-8859-1").GetBytes(text.ToString()); }
		// the buffer as text: set, find, crop, read
		public int IndexOf(string value) { return text.ToString().IndexOf(value ?? "", StringComparison.Ordinal); }
		/// <summary>Crops the buffer to [start, end).</summary>
		public int Crop(int start, int end) { string whole = text.ToString(); return Set(whole.Substring(start, Math.Min(end, whole.Length) - start)); }
		/// <summary>Keeps the buffer from <paramref name="start"/> on.</summary>
		public int RemoveStart(int start) { string whole = text.ToString(); return Set(start >= whole.Length ? "" : whole.Substring(start)); }
		// binary content (the X9.37 output): each byte is held as the ISO-8859-1 character of its value, so GetBytes returns it
		public int AppendRepeated(int count, char value) { return AppendRepeated(value, count); }
		public int AppendByte(byte value) { text.Append((char)value); return 0; }
		public int AppendBytes(byte[] data) { return AppendBytes(data, data.Length); }
		public int AppendBytes(byte[] data, int count) { for (int index = 0; index < count; index++) text.Append((char)data[index]); return 0; }
		public int SetBytes(byte[] data) { text.Length = 0; return AppendBytes(data); }
		/// <summary>Appends the first <paramref name="count"/> characters of <paramref name="value"/>.</summary>
		public int AppendChars(string value, int count) { text.Append(value, 0, Math.Min(count, value.Length)); return 0; }
		public int AppendInt(int value) { text.Append(value); return 0; }

		private static readonly string ebcdicFrom = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";
		private static readonly byte[] ebcdicTo = {
			0x40, 0x5A, 0x7F, 0x7B, 0x5B, 0x6C, 0x50, 0x7D, 0x4D, 0x5D, 0x5C, 0x4E, 0x6B, 0x60, 0x4B, 0x61,
			0xF0, 0xF1, 0xF2, 0xF3, 0xF4, 0xF5, 0xF6, 0xF7, 0xF8, 0xF9, 0x7A, 0x5E, 0x4C, 0x7E, 0x6E, 0x6F,
			0x7C, 0xC1, 0xC2, 0xC3, 0xC4, 0xC5, 0xC6, 0xC7, 0xC8, 0xC9, 0xD1, 0xD2, 0xD3, 0xD4, 0xD5, 0xD6,
			0xD7, 0xD8, 0xD9, 0xE2, 0xE3, 0xE4, 0xE5, 0xE6, 0xE7, 0xE8, 0xE9, 0xBA, 0xE0, 0xBB, 0xB0, 0x6D,
			0x79, 0x81, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x91, 0x92, 0x93, 0x94, 0x95, 0x96,
			0x97, 0x98, 0x99, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7, 0xA8, 0xA9, 0xC0, 0x4F, 0xD0, 0xA1 };
		/// <summary>The EBCDIC (code page 037) byte of a printable ASCII character; 0 for any other.</summary>
		public static byte ToEbcdic(char value) { int index = ebcdicFrom.IndexOf(value); return index < 0 ? (byte)0 : ebcdicTo[index]; }
	}

	/// <summary>Turns a byte payload into text: 0 plain, 1 Base64, 2 hex, 3 URL (form) decoding, the mode used on gateway answers.</summary>
	internal sealed class PayloadEncoder : LicenseChecker {
		private byte[] input = new byte[0];
		private int mode;
		private string output = "";

		public PayloadEncoder(object owner, object context) : base(context) {
		}

		public int SetInput(byte[] data) { input = data ?? new byte[0]; return 0; }
		public int SetMode(int value) { mode = value; return 0; }

		/// <summary>Converts the input in the current mode.</summary>
		public int ConvertInput() {
			switch (mode) {
				case 0: output = Encoding.UTF8.GetString(input); break;
				case 1: output = Convert.ToBase64String(input); break;
				case 2: output = BitConverter.ToString(input).Replace("-", ""); break;
				case 3: output = System.Web.HttpUtility.UrlDecode(input, Encoding.UTF8); break;
				default: throw new EngineException(901, "Unsupported encoding mode " + mode + ".");
			}
			return 0;
		}

		public string GetOutput() { return output; }
	}
}
