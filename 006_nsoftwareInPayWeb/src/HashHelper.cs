/*
 * Hashes data by algorithm name through HashFactory; ComputeSha1 returns an empty array instead of
 * throwing, and ComputeHash2 returns null for a null or empty name.
 */
namespace PaymentGateway {
    using System;
    using System.Security.Cryptography;
    
    internal sealed class HashHelper {
        
        public static byte[] ComputeSha1(byte[] data) {
            byte[] result = new byte[0];
            try {
                result = HashHelper.ComputeHash2("sha1", data);
            }
            catch (Exception) {
            }
            return result;
        }
        
        public static byte[] ComputeHash2(string algorithm, byte[] data) {
            if (algorithm == null || algorithm.Length <= 0) {
                return null;
            }
            algorithm = algorithm.ToUpper();
            // Upper-casing first means md5 is caught too; when LicenseChecker.za is set, names
            // starting with MD are refused.
            if (LicenseChecker.za && algorithm.StartsWith("MD")) {
                throw new System.Security.Cryptography.CryptographicException("Hash algorithm \"" + algorithm + "\" is not supported in FIPS compliance mode.");
            }
            return new HashFactory().Create(algorithm).ComputeHash(data);
        }
    }
}
