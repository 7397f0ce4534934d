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
		public int AppendRepeated(char value, int count) { text.Append(value, Math.Max(0, count)); return 0; }
		public int Set(string value) { text.Length = 0; text.Append(value); return 0; }
		public string GetString() { return text.ToString(); }
		public int GetLength() { return text.Length; }
		public int Clear() { text.Length = 0; return 0; }
		public char CharAt(int index) { return text[index]; }
		public bool EndsWith(string value) { return text.ToString().EndsWith(value, StringComparison.Ordinal); }
		public byte[] GetBytes() { return Encoding.GetEncoding("ISO-8859-1").GetBytes(text.ToString()); }
	}

	/// <summary>Encodes a byte payload into text; mode 3 is URL (form) encoding, the mode the formatter asks for.</summary>
	internal sealed class PayloadEncoder : LicenseChecker {
		private byte[] input = new byte[0];
		private int mode;
		private string output = "";

		public PayloadEncoder(object owner, object context) : base(context) {
		}

		public int dG(byte[] data) { input = data ?? new byte[0]; return 0; }
		public int dn(int value) { mode = value; return 0; }

		/// <summary>Encodes the input in the current mode.</summary>
		public int MR() {
			switch (mode) {
				case 0: output = Encoding.UTF8.GetString(input); break;
				case 1: output = Convert.ToBase64String(input); break;
				case 2: output = BitConverter.ToString(input).Replace("-", ""); break;
				case 3: output = System.Web.HttpUtility.UrlEncode(input); break;
				default: throw new EngineException(901, "Unsupported encoding mode " + mode + ".");
			}
			return 0;
		}

		public string Mj() { return output; }
	}
}
