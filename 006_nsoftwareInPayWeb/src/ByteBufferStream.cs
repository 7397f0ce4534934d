namespace PaymentGateway {
    internal sealed class ByteBufferStream : DataStream {
        internal int position = 0;
        internal byte[] buffer = null;
        
        public ByteBufferStream(byte[] data) {
            buffer = data;
        }
        
        public override void Z(byte[] data) {
            this.h(data, 0, data.Length);
        }
        
        public override void h(byte[] data, int offset, int length) {
            int end = buffer.Length;
            if (length > 0) {
                byte[] previous = new byte[buffer.Length];
                sn.n(buffer, 0, previous, 0, buffer.Length);
                buffer = new byte[length + end];
                sn.n(previous, 0, buffer, 0, previous.Length);
            }
            
            sn.n(data, offset, buffer, end, length);
        }
        
        public override int t() {
            if (this.position > 65536) {
                byte[] remaining = new byte[buffer.Length - this.position];
                sn.n(buffer, this.position, remaining, 0, (buffer.Length - this.position));
                buffer = remaining;
                this.position = 0;
            }
            
            if (this.position >= buffer.Length) return -1;
            
            return ((int)((buffer[this.position++] & 255)));
        }
        
        public override int I(byte[] data) {
            return this.d(data, 0, data.Length);
        }
        
        public override int d(byte[] data, int offset, int length) {
            int count = 0;
            int value = -1;
            
            for (count = 0; count < length; count++) {
                value = this.t();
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
