/*
 * Counts the bytes that pass through a wrapped stream and has the owning MimeMessageBuilder report
 * a percentage between startPercent and endPercent, with the call made under syncRoot.
 */
using System;
namespace MimeCore {
// Wraps a source stream and reports read progress to the owning builder
// as a percentage between a start and an end value.
  internal sealed  class ProgressStream : ByteStream {
    private ByteStream source;
    private long length;
    private int startPercent;
    private int endPercent;
    private long step;
    private long bytesRead = 0;
    private long lastReported = 0;
    private Object syncRoot;
    private MimeMessageBuilder owner;
    internal ProgressStream (ByteStream source, long length, int startPercent, int endPercent, MimeMessageBuilder owner, Object syncRoot) {
      this.source = source;
      this.length = length;
      this.startPercent = startPercent;
      this.endPercent = endPercent;
      this.owner = owner;
      this.syncRoot = syncRoot;
      
      // step is the number of bytes between reports; for example, length 5000 over 0 to 100 gives
      // 50, and an empty or reversed range uses 1000000.
      this.step = endPercent > startPercent ? this.length / (endPercent - startPercent) : 1000000;
    }
    private void Advance (int count) {
      this.bytesRead += count;
      if (this.bytesRead - this.lastReported > this.step) {
        lock (this.syncRoot) {
          // The percentage scales the bytes read into the range; for example, 2600 of 5000 over 0
          // to 100 reports 52. A zero length reports nothing but still updates lastReported.
          if (this.length != 0) this.owner.NotifyPartComplete (this.startPercent + (int)(this.bytesRead * (this.endPercent - this.startPercent) / this.length));
          this.lastReported = this.bytesRead;
        }
      }
    }
    public override int ReadByte () {
      int result = this.source.ReadByte();
      Advance (1);
      return result;
    }
    public override int ReadBuffer (byte [] buffer) {
      int result = this.source.ReadBuffer (buffer);
      Advance (result);
      return result;
    }
    public override int Read (byte [] buffer, int offset, int count) {
      int result = this.source.Read (buffer, offset, count);
      Advance (result);
      return result;
    }
    public override long Seek (long offset) {
      long result = this.source.Seek(offset);
      this.bytesRead += offset;
      return result;
    }
    public override void Close () {
      this.source.Close();
    }
  }
}
