using System.IO;
namespace MimeCore {
// this stream is designed to be wrapped around another (source) stream
// to read data out of the middle of it, starting at a given offset
// and limited to a given length;
// it is used to select only the contained data of a mime part
  internal sealed  class LengthLimitedStream : ByteStream {
    
    private ByteStream source;
    private long remaining;
    private IOException pendingError = null;
    private bool closeSource = true;
    
    internal LengthLimitedStream (ByteStream source, long offset, long length, bool closeSource) {
      this.source = source;
      try {
        // A Seek result different from offset leaves a pending error that the first read throws.
        if (source.Seek (offset) != offset) {
          this.pendingError = new IOException ();
        }
      }
      catch (IOException ex) {
        this.pendingError = ex;
      }
      // -1 means no length limit; see ReadByte.
      this.remaining = length;
      this.closeSource = closeSource;
    }
    
    // reads byte by byte so that the length limit applies
    public override int Read (byte[] buffer, int offset, int count) {
      int read, value;
      // clip to the size of the buffer
      if ((offset + count) > buffer.Length) {
        count = buffer.Length - offset;
      }
      
      // read up to the number requested
      for (read = 0; read < count; read++) {
        value = ReadByte();
        // quit early if there aren't any - instead of returning -1 since we've already read some
        if (value == -1)
          break;
        buffer[offset++] = (byte) value;
      }
      
      // Returns 0 rather than -1 when nothing was read, so callers must loop on a positive count.
      return read;
    }
    
    // overrides the basic ReadByte in order to support offsets and extract lengths
    public override int ReadByte () {
      if (this.pendingError != null) {
        throw this.pendingError;
      }
      // base case 1: read to end of stream
      if (remaining == -1) {
        return source.ReadByte();
      }
      
      // base case 2: we've reached the specified length
      // no matter what
      if (remaining > 0) {
        remaining--;
        return source.ReadByte();
      }
      return -1;
    }
    public override void Close () {
      // With closeSource false the wrapped stream stays open for its owner.
      if (closeSource)
      {
        this.source.Close();
      }
    }
  }
}
