/*
 * Keeps bytes in one growing array: Write appends at the end while ReadByte consumes from a
 * separate read position, so data can arrive in pieces while a reader drains it; Read is built on
 * ReadByte.
 */
namespace PaymentGateway {
    internal sealed class ByteBufferStream : DataStream {
        internal int position = 0;
        internal byte[] buffer = null;
        
        public ByteBufferStream(byte[] data) {
            buffer = data;
        }
        
        public override void Write(byte[] data) {
            this.Write(data, 0, data.Length);
        }
        
        public override void Write(byte[] data, int offset, int length) {
            int end = buffer.Length;
            // Growth keeps the old bytes and puts new ones after the old end, whatever the read
            // position is; 10 stored bytes plus a 4-byte write give 14 bytes, with the new data
            // starting at index 10.
            if (length > 0) {
                byte[] previous = new byte[buffer.Length];
                Arrays.Copy(buffer, 0, previous, 0, buffer.Length);
                buffer = new byte[length + end];
                Arrays.Copy(previous, 0, buffer, 0, previous.Length);
            }
            
            Arrays.Copy(data, offset, buffer, end, length);
        }
        
        public override int ReadByte() {
            // Once more than 65536 bytes have been consumed, the unread tail moves to a new array
            // and the position restarts at 0, so memory held by read data is released.
            if (this.position > 65536) {
                byte[] remaining = new byte[buffer.Length - this.position];
                Arrays.Copy(buffer, this.position, remaining, 0, (buffer.Length - this.position));
                buffer = remaining;
                this.position = 0;
            }
            
            if (this.position >= buffer.Length) return -1;
            
            return ((int)((buffer[this.position++] & 255)));
        }
        
        public override int Read(byte[] data) {
            return this.Read(data, 0, data.Length);
        }
        
        public override int Read(byte[] data, int offset, int length) {
            int count = 0;
            int value = -1;
            
            for (count = 0; count < length; count++) {
                value = this.ReadByte();
                if (value == -1) {
                    break;
                }
                
                if (data != null) {
                    data[offset + count] = ((byte)(value));
                }
            }
            
            return count;
        }
    }
}
