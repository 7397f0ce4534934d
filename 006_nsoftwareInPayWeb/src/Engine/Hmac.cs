// Keyed hashing (HMAC, RFC 2104) over any framework hash, written from its caller (the First Data e4 request
// signature): PrepareKey prepares the key for a hash, Compute computes the HMAC of the data with it.
using System;
using System.Security.Cryptography;

namespace PaymentGateway {
	internal static class Hmac {
		private const int BlockSize = 64;

		/// <summary>The key padded (or first hashed) to the hash's block size.</summary>
		public static byte[] PrepareKey(HashAlgorithm hash, byte[] key) {
			byte[] material = key.Length > BlockSize ? hash.ComputeHash(key) : key;
			byte[] block = new byte[BlockSize];
			Array.Copy(material, block, material.Length);
			return block;
		}

		/// <summary>HMAC of the data with a key prepared by PrepareKey.</summary>
		public static byte[] Compute(HashAlgorithm hash, byte[] block, byte[] data) {
			byte[] inner = new byte[BlockSize + data.Length];
			byte[] outerKey = new byte[BlockSize];
			for (int index = 0; index < BlockSize; index++) {
				inner[index] = (byte)(block[index] ^ 0x36);
				outerKey[index] = (byte)(block[index] ^ 0x5c);
			}
			Array.Copy(data, 0, inner, BlockSize, data.Length);
			byte[] innerHash = hash.ComputeHash(inner);
			byte[] outer = new byte[BlockSize + innerHash.Length];
			Array.Copy(outerKey, outer, BlockSize);
			Array.Copy(innerHash, 0, outer, BlockSize, innerHash.Length);
			return hash.ComputeHash(outer);
		}
	}
}
