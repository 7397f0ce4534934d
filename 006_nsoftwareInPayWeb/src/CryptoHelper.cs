/*
 * Thin static wrappers that CryptoProcessor calls: AppendIntBytes is called with the block length
 * when an IV is missing, the Encode and Decode pair serves the encodeData path, and CanWriteFile
 * backs the output-file overwrite check.
 */
namespace PaymentGateway {
    using System.Security.Cryptography;
    
    internal sealed class CryptoHelper {
        
        public static void AppendIntBytes(TextBuilder builder, int length) {
            builder.W(GetBatchCount.X(length));
        }
        
        public static bool CanWriteFile(string path) {
            return new ImageFile(path).u();
        }
        
        public static void EncodeBytesInto(byte[] data, int length, TextBuilder output) {
            output.e(ByteArrayCopier.lX(ByteArrayCopier.n(8, data, true)));
        }
        
        public static void DecodeBytesInto(byte[] data, int offset, int length, TextBuilder output) {
            output.W(ByteArrayCopier.d(8, data, offset, length));
        }
    }
}
