// String tokenizer and hash builder of the engine, written from their callers: gateways split response specs and
// paths with the tokenizer, and sign requests / check response hashes (Authorize.Net MD5 hash, tamper-proof seals)
// with the hash builder.
using System;
using System.Security.Cryptography;
using System.Text;

namespace PaymentGateway {
	internal sealed class StringTokenizer {
		private string source = "";
		private string delimiters = ",";
		private int position;

		public StringTokenizer() {
		}

		public StringTokenizer(string source, string delimiters) {
			SetSource(source, delimiters);
		}

		/// <summary>Starts over on a new text and delimiter set.</summary>
		public int SetSource(string text, string separators) {
			source = text ?? "";
			delimiters = string.IsNullOrEmpty(separators) ? "," : separators;
			position = 0;
			return 0;
		}

		/// <summary>Are there more tokens.</summary>
		public bool HasMoreTokens() { return position <= source.Length && source.Length > 0; }

		/// <summary>The next token ("" when there are none left).</summary>
		public string NextToken() {
			if (!HasMoreTokens()) return "";
			int end = source.IndexOfAny(delimiters.ToCharArray(), position);
			if (end < 0) end = source.Length;
			string token = source.Substring(position, end - position);
			position = end + 1;
			return token;
		}

		/// <summary>Number of tokens in the whole text.</summary>
		public int CountTokens() { return source.Length == 0 ? 0 : source.Split(delimiters.ToCharArray()).Length; }
	}

	internal sealed class HashBuilder {
		private readonly StringBuilder text = new StringBuilder();
		private byte[] digest;

		// the data
		public int SetValue(string value) { text.Length = 0; digest = null; text.Append(value); return 0; }
		public int Append(string value) { text.Append(value); return 0; }
		public int Clear() { text.Length = 0; digest = null; return 0; }

		private int Hash(HashAlgorithm algorithm) {
			using (algorithm) digest = algorithm.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
			return 0;
		}

		/// <summary>MD5 of the data.</summary>
		public int HashMd5() { return Hash(MD5.Create()); }
		public int Compute() { return HashMd5(); }
		/// <summary>SHA-1 of the data.</summary>
		public int HashSha1() { return Hash(SHA1.Create()); }
		/// <summary>SHA-256 of the data.</summary>
		public int HashSha256() { return Hash(SHA256.Create()); }

		/// <summary>Replaces the data by the digest in lower-case hex.</summary>
		public int ToHex() {
			if (digest == null) throw new EngineException(560, "No hash was computed.");
			text.Length = 0;
			foreach (byte b in digest) text.Append(b.ToString("x2"));
			return 0;
		}
		/// <summary>Replaces the data by the digest in Base64.</summary>
		public int ToBase64() {
			if (digest == null) throw new EngineException(560, "No hash was computed.");
			text.Length = 0;
			text.Append(Convert.ToBase64String(digest));
			return 0;
		}
		public int Encode() { return ToBase64(); }
		/// <summary>Upper-cases the data.</summary>
		public int ToUpperCase() { string upper = text.ToString().ToUpperInvariant(); text.Length = 0; text.Append(upper); return 0; }

		public string GetResult() { return text.ToString(); }
	}
}
