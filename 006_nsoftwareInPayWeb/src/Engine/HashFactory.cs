// Hash algorithm factory used by HashHelper: Create(name) gives the framework implementation of a named hash.
using System.Security.Cryptography;

namespace PaymentGateway {
	internal sealed class HashFactory {
		public HashAlgorithm Create(string algorithm) {
			HashAlgorithm hash = HashAlgorithm.Create(algorithm.Replace("-", ""));
			if (hash == null) throw new CryptographicException("Unknown hash algorithm \"" + algorithm + "\".");
			return hash;
		}
	}
}
