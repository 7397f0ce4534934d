/*
 * Turns the data, modulus and exponent into ns values, compares the data with the modulus through
 * lX, applies A, and then strips PKCS #1 v1.5 style padding from the resulting block, raising
 * error 220 for any layout it rejects.
 */
namespace PaymentGateway {
    using System.Security.Cryptography;
    
    internal sealed class RsaDecryptor {
        
        public static byte[] DecryptRsa(byte[] data, byte[] modulus, byte[] exponent) {
            return RsaDecryptor.DecryptBlock(data, new ns(1, modulus), new ns(1, exponent));
        }
        
        private static byte[] DecryptBlock(byte[] data, ns modulus, ns exponent) {
            int modulusLength = (modulus.u() + 7) / 8;
            ns cipher = new ns(1, data);
            if ((cipher.lX(modulus) != -1)) throw new EngineException(220, "RSA Error: Encrypted data is greater than modulus.");
            
            ns plain = cipher.A(exponent, modulus);
            byte[] block = plain.v();
            // A block of modulusLength - 1 bytes is parsed as padded: a type byte of at most 2,
            // nonzero padding bytes, a zero, then the message; blocks of any other length up to
            // modulusLength - 11 bytes are returned unchanged.
            if ((block.Length != (modulusLength - 1))) {
                if ((block.Length > (modulusLength - 11))) {
                    string message = "RSA Error: Inadequate amount of padding in encrypted message.";
                    if ((block[0] > 2)) {
                        message = "RSA Error: cipher text may not have been created using the public key corresponding to the specified private key data.";
                    }
                    
                    throw new EngineException(220, message);
                }
                
                return block;
            }
            else {
                if ((block[0] > 2)) throw new EngineException(220, "RSA Error: Incorrect encryption-block formatting.");
                
                int separator = 1;
                for (; separator < block.Length && block[separator] != 0; separator++) {
                }
                
                // A zero before index 9 means fewer than eight padding bytes; with a 256-byte
                // modulus, a 255-byte block whose zero sits at index 200 yields 255 - 200 - 1 = 54
                // message bytes.
                if (separator < 9) throw new EngineException(220, "RSA Error: Inadequate amount of padding in encrypted message.");
                
                if ((separator == block.Length)) throw new EngineException(220, "RSA Error: No delimiter between padding and encrypted data found.");
                
                byte[] result = new byte[block.Length - separator - 1];
                sn.n(block, separator + 1, result, 0, result.Length);
                return result;
            }
        }
    }
}
