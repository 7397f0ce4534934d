/*
 * Fixes the algorithm code to 0, which CryptoProcessor.InitializeAlgorithm maps to the name aes.
 */
namespace PaymentGateway {
    using System.Security.Cryptography;
    using System.Windows.Forms;
    
    internal sealed class DefaultCryptoProcessor : CryptoProcessor {
        
        public DefaultCryptoProcessor(object listener, object owner) :
                base(listener, owner, 0) {
        }
    }
}
