/*
 * Provides three separate tools: TripleDES encryption of strings with a passphrase and Base64
 * text, a fixed-key RC4-style cipher emitting two hex digits per character, and a SHA-256 hex
 * digest. Each encrypt and decrypt pair must share key derivation and text encoding for a round
 * trip to work.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using FenneNix;
namespace FenneNix
{
    public class CryptoHelper
	{

		#region 3DES
		/// <summary>
		/// The key is SHA-1 of the passphrase resized to KeySize/8 bytes, and the IV comes from
		/// hashing the empty string. Because the IV is fixed, equal plaintext and key always give
		/// equal output. The text is encoded as UTF-16, and DecryptData must decode it the same
		/// way.
		/// </summary>
		public static string EncryptData(String plaintext, String key)
        {
            var des = new TripleDESCryptoServiceProvider();
            des.Key = TruncateHash(key, des.KeySize / 8);
            des.IV = TruncateHash("", des.BlockSize / 8);
            var EncryptedBytes = System.Text.Encoding.Unicode.GetBytes(plaintext);

            var m = new MemoryStream();
            var encstream = new CryptoStream(m, des.CreateEncryptor(), CryptoStreamMode.Write);
            encstream.Write(EncryptedBytes, 0, EncryptedBytes.Length);
            // This writes the final padded block; reading m before this call would lose it.
            encstream.FlushFinalBlock();


            return Convert.ToBase64String(m.ToArray());
			
        }

        public static String DecryptData(string encryptedtext, String key)
        {
            var des = new TripleDESCryptoServiceProvider();

            des.Key = TruncateHash(key, des.KeySize / 8);
            des.IV = TruncateHash("", des.BlockSize / 8);

			// Base64 '+' can reach this method as a space, for example after URL query decoding,
			// so spaces are turned back into '+' before parsing.
			encryptedtext = encryptedtext.Replace(" ", "+"); //fix for encrypt and decrypt using different methods
            var _EncryptedBytes = Convert.FromBase64String(encryptedtext);
            var m = new System.IO.MemoryStream();
            var encstream = new CryptoStream(m, des.CreateDecryptor(), CryptoStreamMode.Write);

            encstream.Write(_EncryptedBytes, 0, _EncryptedBytes.Length);
            encstream.FlushFinalBlock();


            return System.Text.Encoding.Unicode.GetString(m.ToArray());
        }


        /// <summary>
        /// SHA-1 yields 20 bytes, and Array.Resize cuts or zero-pads them. A 24-byte 3DES key gets
        /// 4 zero bytes appended, while an 8-byte IV keeps the first 8 hash bytes.
        /// </summary>
        private static byte[] TruncateHash(string key, int length)
        {
            var sha1 = new SHA1CryptoServiceProvider();

            var keyBytes = System.Text.Encoding.Unicode.GetBytes(key);
            var hash = sha1.ComputeHash(keyBytes);


            System.Array.Resize(ref hash, length);
            return hash;
        }
		#endregion


		public static string EncryptAOData(string toEncrypt)
		{
			return ToHexDump(CryptRC4(toEncrypt, "RC4_KEY_PLACEHOLDER"));
		}

		/// <summary>
		/// The same keystream is XORed again, so the hex is decoded to characters and passed
		/// through CryptRC4 to restore the text.
		/// </summary>
		public static string DecryptAOData(string toDecrypt)
		{
			return CryptRC4(FromHexDump(toDecrypt), "RC4_KEY_PLACEHOLDER");
		}

		private static string BinaryToHex(byte[] ba)
		{
			var hex = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		private static byte[] StringToByteArray(string hex)
		{
			return Enumerable.Range(0, hex.Length)
				 .Where(x => x % 2 == 0)
				 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
				 .ToArray();
		}

		private static string CryptRC4(string sText, string sKey)
		{
			string CryptRC4 = null;

			Byte[] sBox = new Byte[256];
			Byte[] Key = new Byte[256];

			int Index1 = 0;
			int Index2 = 0;
			// Each key byte repeats the key cyclically, e.g. a 3-character key fills positions
			// 0,1,2,0,1,2 and so on. An empty key throws DivideByZeroException at the modulo.
			for (int i = 0; i < 256; i++) //We're only working on this 256 elements array!
			{
				sBox[i] = Convert.ToByte(i);

				char kchar = Convert.ToChar(StringExtensions.Mid(sKey, i % sKey.Length, 1));

				Key[i] = Convert.ToByte(StringExtensions.Asc(kchar));
			}
			Index2 = 0;
			//Here we scramble the array for reasons beyond my understanding
			for (Index1 = 0; Index1 < 256; Index1++)
			{
				// This permutes sBox using the key, and the output stage depends on that order.
				Index2 = (Index2 + sBox[Index1] + Key[Index1]) % 256;

				Byte swapByte = sBox[Index1]; //Swap value
				sBox[Index1] = sBox[Index2]; //First value to the random location resulted from our calculation moments earlier
				sBox[Index2] = swapByte;
			}
			Index1 = 0;
			Index2 = 0;
			// Each character advances both indices, swaps, and XORs with
			// sBox[(sBox[Index1]+sBox[Index2])%256]. Empty text leaves the result null.
			for (int i = 0; i < sText.Length; i++) //A little message decrypting could be nice about about now, don't you think?
			{
				Index1 = (Index1 + 1) % 256; //This is a great algo! No clue what it does, though, 
				Index2 = (Index2 + sBox[Index1]) % 256; // but it needs the scrambling performed above.

				//You know, swap them or something!
				Byte swapByte = sBox[Index1];
				sBox[Index1] = sBox[Index2];
				sBox[Index2] = swapByte;

				char cchar = Convert.ToChar(StringExtensions.Mid(sText, i, 1));
				int asmCcy = pvCryptXor(sBox[((Convert.ToInt64(sBox[Index1]) + sBox[Index2]) % 256)], StringExtensions.Asc(cchar));
				CryptRC4 += StringExtensions.Chr(asmCcy);
			}
			return CryptRC4;
		}

		//XORs an integer with another integer.
		private static int pvCryptXor(int LI, int lJ)
		{
			var pvCryptXor = default(int);

			//--- if both same then its 0 (excluded as validation verification)
			if (LI == lJ)
			{
				// Equal inputs return the value itself, e.g. 65 and 65 give 65, not 0. Both
				// directions hit this same case, so the round trip still holds.
				pvCryptXor = lJ;
				//--- else just XOR with simple subtraction
			}
			else
			{
				pvCryptXor = LI ^ lJ;
			}

			return pvCryptXor;
		}

		private static string ToHexDump(string sText)
		{
			string ToHexDump = null;

			int asmCcy = 0;
			// Every character adds exactly two hex digits to the output, and empty input returns
			// null.
			for (int i = 0; i < sText.Length; i++)
			{
				char cchar = Convert.ToChar(StringExtensions.Mid(sText, i, 1));
				asmCcy = StringExtensions.Asc(cchar);
				string Formatted = "0" + StringExtensions.Hex(asmCcy);
				ToHexDump += StringExtensions.Right(Formatted, 2);
			}
			return ToHexDump;
		}

		private static string FromHexDump(string sText)
		{
			string FromHexDump = null;
			int i = 0;

			// Reads the hex two digits at a time, giving one character per pair.
			for (i = 0; i < sText.Length; i += 2)
			{
				Byte asmCcy = Convert.ToByte(StringExtensions.Mid(sText, i, 2), 16);
				FromHexDump += StringExtensions.Chr(Convert.ToInt32(asmCcy));
			}
			return FromHexDump;
		}

		/// <summary>
		/// The text is hashed as UTF-8 and the result is 64 lowercase hex characters.
		/// </summary>
		public static string GetHashSHA256(string text)
		{
			SHA256Managed hashString = new SHA256Managed();
			StringBuilder sb = new StringBuilder();
			byte[] hash = hashString.ComputeHash(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));
			foreach (byte x in hash)
			{
				sb.Append(x.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
