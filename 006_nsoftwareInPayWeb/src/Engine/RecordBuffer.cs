// Fixed-width record buffer used by the field formatter (padded fields) and the Check21 record writer,
// written from its callers.
using System;
using System.Text;

namespace PaymentGateway {
	internal sealed class RecordBuffer {
		private readonly StringBuilder text = new StringBuilder();

		public int GK(char value) { text.Append(value); return 0; }
		public int AppendChar(char value) { return GK(value); }
		public int Append(string value) { text.Append(value); return 0; }
		public int hR(string value) { return Append(value); }
		public int AppendRepeated(char value, int count) { text.Append(value, Math.Max(0, count)); return 0; }
		public int Set(string value) { text.Length = 0; text.Append(value); return 0; }
		public string GetString() { return text.ToString(); }
		public int GetLength() { return text.Length; }
		public int Clear() { text.Length = 0; return 0; }
		public char CharAt(int index) { return text[index]; }
		public bool EndsWith(string value) { return text.ToString().EndsWith(value, StringComparison.Ordinal); }
		public byte[] GetBytes() { return Encoding.GetEncoding("ISO-8859-1").GetBytes(text.ToString()); }
		public byte[] hu() { return GetBytes(); }
		// the buffer as text: set, find, crop, read
		public int hI(string value) { return Set(value); }
		public string hC() { return GetString(); }
		public int GG(string value) { return text.ToString().IndexOf(value ?? "", StringComparison.Ordinal); }
		/// <summary>Crops the buffer to [start, end).</summary>
		public int lX(int start, int end) { string whole = text.ToString(); return Set(whole.Substring(start, Math.Min(end, whole.Length) - start)); }
		/// <summary>Keeps the buffer from <paramref name="start"/> on.</summary>
		public int GM(int start) { string whole = text.ToString(); return Set(start >= whole.Length ? "" : whole.Substring(start)); }
		public int hv() { return GetLength(); }
	}

	/// <summary>Turns a byte payload into text: 0 plain, 1 Base64, 2 hex, 3 URL (form) decoding, the mode used on gateway answers.</summary>
	internal sealed class PayloadEncoder : LicenseChecker {
		private byte[] input = new byte[0];
		private int mode;
		private string output = "";

		public PayloadEncoder(object owner, object context) : base(context) {
		}

		public int dG(byte[] data) { input = data ?? new byte[0]; return 0; }
		public int dn(int value) { mode = value; return 0; }

		/// <summary>Converts the input in the current mode.</summary>
		public int MR() {
			switch (mode) {
				case 0: output = Encoding.UTF8.GetString(input); break;
				case 1: output = Convert.ToBase64String(input); break;
				case 2: output = BitConverter.ToString(input).Replace("-", ""); break;
				case 3: output = System.Web.HttpUtility.UrlDecode(input, Encoding.UTF8); break;
				default: throw new EngineException(901, "Unsupported encoding mode " + mode + ".");
			}
			return 0;
		}

		public string Mj() { return output; }
	}
}
