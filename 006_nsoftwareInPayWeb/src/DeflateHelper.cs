/*
 * Wraps a zlib Deflater and Inflater that persist across calls: Compress writes each piece and
 * sync-flushes it so the returned bytes can be sent at once, while SetInput queues compressed
 * bytes in a ByteBufferStream that the Inflater reads, and Decompress drains everything decodable
 * so far. Both sides are created lazily on first use.
 */
namespace PaymentGateway {
    internal sealed class DeflateHelper {
        private System.IO.MemoryStream outputStream = null;
        private ByteBufferStream inputBuffer = null;
        private Deflater deflater = null;
        private Inflater inflater = null;
        /// <summary>
        /// Applied only when the Deflater is created, so SetCompressionLevel affects only calls
        /// made before the first Compress.
        /// </summary>
        private int compressionLevel = 4;
        
        public DeflateHelper() {
        }
        
        public byte[] Compress(byte[] data, int offset, int length) {
            try {
                if (this.outputStream == null) {
                    this.outputStream = new System.IO.MemoryStream();
                    deflater = new Deflater(this.outputStream);
                    deflater.SetZlib(true);
                    deflater.SetLevel(compressionLevel);
                }
                
                deflater.Write(data, offset, length);
                deflater.SyncFlush();
                // The stream holds just this call's flushed output; truncating it afterwards keeps
                // later calls from returning the same bytes again.
                byte[] result = this.outputStream.ToArray();
                this.outputStream.SetLength(0);
                return result;
            }
            catch (System.IO.IOException ex) {
                throw new EngineException(ex);
            }
        }
        
        public byte[] Decompress(byte[] data, int offset, int length) {
            this.SetInput(data, offset, length);
            // Output is gathered in 2000-byte chunks until a read returns 0 or less.
            byte[] chunk = new byte[2000];
            ByteBuilder result = new ByteBuilder();
            int read;
            while ((read = this.ReadInflated(chunk, 0, chunk.Length)) > 0) {
                result.h(chunk, 0, read);
            }
            return result.X();
        }
        
        public void SetInput(byte[] data, int offset, int length) {
            try {
                // The first call seeds the buffer with a copy of the given range; later calls
                // append to the same buffer for the same Inflater, which runs in partial mode.
                if (inputBuffer == null) {
                    inputBuffer = new ByteBufferStream(ByteArrayCopier.CopyRange(data, offset, length));
                    inflater = new Inflater(inputBuffer);
                    inflater.SetPartial(true);
                    inflater.SetZlib(true);
                }
                else {
                    inputBuffer.Write(data, offset, length);
                }
            }
            catch (System.IO.IOException ex) {
                throw new EngineException(ex);
            }
        }
        
        public int ReadInflated(byte[] data, int offset, int length) {
            try {
                return inflater.Read(data, offset, length);
            }
            catch (System.IO.IOException ex) {
                throw new EngineException(ex);
            }
        }
        
        public void FlushAndClose() {
            try {
                if (deflater != null) {
                    deflater.Flush();
                }
                
                if (inflater != null) {
                    inflater.Flush();
                }
            }
            catch (System.IO.IOException ex) {
                throw new EngineException(ex);
            }
        }
        public void SetCompressionLevel(int level) {
            compressionLevel = level;
        }
    }
}
