// Hash algorithm factory used by HashHelper: d(name) gives the framework implementation of a named hash.
using System.Security.Cryptography;

namespace PaymentGateway {
	internal sealed class dq {
		public HashAlgorithm d(string algorithm) {
			HashAlgorithm hash = HashAlgorithm.Create(algorithm.Replace("-", ""));
			if (hash == null) throw new CryptographicException("Unknown hash algorithm \"" + algorithm + "\".");
			return hash;
		}
	}
}
