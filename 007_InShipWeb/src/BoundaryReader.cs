using System;
using System.IO;
namespace MimeCore {
//  This implementation performs buffered multi-byte read-aheads when it can.
//  It checks for the presence of a terminating delimiter when it does this.
//  It keeps track of where the first (if any) terminating delimiter is found.
//  If the user of this object requests bytes up to or beyond the discovered 
//  terminating delimiter, the data just before the beginning of the delimiter
//  is returned, then -2, and subsequent calls return bytes just after
//  the delimiter.
  internal sealed  class BoundaryReader : ByteStream {
    private ByteStream source;
    private byte[] delimiter;
    
    private bool moreInput = true; // whether the source can still supply data
    
    // Buffered read-ahead state
    private int bufferSize = 20000; // capacity of the buffer
    private int totalRead = 0; // total bytes read from the source
    private int readIndex = 0; // index of data the user is going to read next
    /// <summary>
    /// Starts one past the buffer capacity, matching the "none found" value FindDelimiter uses
    /// (dataEnd + 1), so readIndex cannot equal it before the first search.
    /// </summary>
    private int delimiterIndex = 20001; // index of first occurrence of delimiter (if any)
    /// <summary>
    /// Zero makes the first ReadByte hit readIndex == checkLimit, so the buffer is filled before
    /// any data is returned.
    /// </summary>
    private int checkLimit = 0; // index up to which the buffer has been checked for a delimiter
    private int dataEnd = 0; // end of the valid data in the buffer
    private byte[] buffer = new byte[20000]; // the buffer
    
    internal IOException pendingError = null;
    
    private bool atDelimiter = false;
    // only accept delimiters followed by a dash, line end, space or tab
    private bool requireDelimiterEnd = false;
    
    internal BoundaryReader (ByteStream source, byte[] delimiter) {
      this.source = source;
      this.delimiter = delimiter;
    }
    
    
    // Finds the next delimiter location from the current read position;
    // sets checkLimit and delimiterIndex
    private void FindDelimiter () {
      
      // a delimiter may start in the last delimiter length - 1 bytes of the
      // data and not be complete yet, so only the data before that counts
      // as checked
      checkLimit = dataEnd - delimiter.Length+1;
      
      // search for the next delimiter starting at readIndex, the index
      // of the data the user has not read yet
      int index = readIndex;
      do {
        index = ByteBuilder.E (buffer, delimiter, index, dataEnd);
        
        // only find 'full' boundary strings: followed by - eol space tab
        if (requireDelimiterEnd && index != -1 && (buffer.Length > index+delimiter.Length) &&
            !(buffer[index+delimiter.Length] == '-' || buffer[index+delimiter.Length] == '\r' ||
              buffer[index+delimiter.Length] == '\n' || buffer[index+delimiter.Length] == ' ' ||
              buffer[index+delimiter.Length] == '\t')) {
          // Skip the rejected match and search again after it.
          index = index + delimiter.Length;
          continue;
        }
        break;
      }
      while (true);
      
      
      // dataEnd + 1 lies beyond any index readIndex reaches, so "not found" never equals
      // readIndex.
      delimiterIndex = index != -1 ? index : dataEnd+1;
      return;
    }
    
    public void SetRequireDelimiterEnd(bool value) {
      this.requireDelimiterEnd = value;
    }
    
    internal void SetDelimiter (byte[] value) {
      atDelimiter = false;
      this.delimiter = value;
      // Fewer unread bytes than the new delimiter's length cannot hold a full match, so refill
      // first.
      if (readIndex + value.Length > dataEnd) {
        // moves part of buffer that's already been consumed to front of buffer to maximize
        // space available for the part that's not been searched yet, then reads more
        Refill();
      }
      // The previous delimiterIndex and checkLimit refer to the old delimiter and must be
      // recomputed.
      FindDelimiter();
    }
    
    // Move the unconsumed part of the buffer to its beginning to maximize
    // space at the end, move the data end accordingly, then read more
    // input from the source
    private void Refill () {
      // number of unread bytes in the buffer
      int remaining = dataEnd - readIndex;
      // move the unread part of the buffer to the beginning of the array
      System.Array.Copy(buffer, readIndex, buffer, 0, remaining);
      // adjust points of interest into array to reflect shifting data
      checkLimit -= readIndex;
      readIndex = 0;
      try {
        // read in the rest of the array
        int count = source.Read (buffer, remaining, bufferSize - remaining);
        
        // if no bytes were read, the source is exhausted
        if (!(moreInput = count != -1)) 
          count = 0;
        
        dataEnd = remaining + count;
        
        // totalRead keeps track of how many total bytes have been read
        totalRead += count;
      }
      catch (IOException ex) {
        // The error is kept and rethrown by the next ReadByte or Read call.
        pendingError = ex;
      }
    }
    
    // Copy the unconsumed part of the buffer to a new buffer of the given size,
    // then read more input from the source
    private void Grow (int size) {
      
      // number of unread bytes in the buffer
      int remaining = dataEnd - readIndex;
      
      // checkLimit and delimiterIndex still refer to the old array after this; callers run
      // FindDelimiter right after.
      byte[] oldBuffer = buffer;
      // get a new byte array that's big enough to hold what needs to be held
      buffer = new byte[bufferSize = size];
      
      // move any unread bytes from the old array to new array
      System.Array.Copy(oldBuffer, readIndex, buffer, 0, remaining);
      
      // next byte to read location in new array starts at 0
      readIndex = 0;
      try {
        // do the read
        int count = this.source.Read(buffer, remaining, size - remaining);
        
        if (!(moreInput = count != -1)) 
          count = 0;
        dataEnd = remaining + count;
        // update our absolute position in the source
        totalRead += count;
      }
      catch (IOException ex) {
        pendingError = ex;
      }
    }
    
    public override int ReadByte () {
      if (pendingError != null) throw pendingError;
      // byte-by-byte read

      // when we can't look ahead anymore, we can simply read out the
      // remaining bytes in the array
      if (!moreInput && readIndex != delimiterIndex) {
        return (readIndex >= dataEnd) ? -1 : buffer[readIndex++];
      }
      
      // delimiterIndex is the index of the first occurrence of the delimiter
      if (readIndex == delimiterIndex) {
        // advance to the end of the delimiter
        readIndex += delimiter.Length;
        // start looking for the next delimiter after the current one
        FindDelimiter();
        atDelimiter = true;
        // -2 signals the delimiter; the reader now sits just after it.
        return -2;
      }
      // The next byte may begin a delimiter whose tail is not buffered yet.
      if (readIndex == checkLimit) {
        // we're about to go beyond where we've checked for a terminating delimiter
        Refill();
        
        // keep track of the first occurrence of the terminating delimiter
        FindDelimiter();
        // Re-evaluate with the refreshed state; if the source ran dry, the no-more-input branch
        // handles it.
        return ReadByte();
      }
      
      return buffer[readIndex++];
    }
    
    public override int Read (byte [] target, int offset, int count) {
      if (pendingError != null) throw pendingError;
      int copied;
      if (!moreInput && readIndex != delimiterIndex) {
        // Never copy past a delimiter that lies within the buffered data.
        int limit = delimiterIndex < dataEnd ? delimiterIndex : dataEnd;
        // if the user wants to read more than we have, we'll just give them as much as we have
        copied = count < (limit - readIndex) ? count : (limit - readIndex);
        // return -1 only if we have nothing left
        if (copied == 0) return -1;
        
        System.Array.Copy(this.buffer, readIndex, target, offset, copied);
        readIndex += copied;
        return copied;
      }
      if (readIndex == delimiterIndex) {
        readIndex += delimiter.Length;
        FindDelimiter();
        atDelimiter = true;
        return -2;
      }
      
      if (readIndex + count >= delimiterIndex && delimiterIndex < dataEnd) {
        // if we're going to look past the delimiter but we already know where it is in the buffer, just return 
        // whatever is in the buffer up to that point
        copied = (delimiterIndex-readIndex); System.Array.Copy(this.buffer, readIndex, target, offset, copied); readIndex = delimiterIndex;
        return copied;
      }
      // Here the unread bytes are fewer than count + delimiter length, so the new array holds them
      // all. Example: count 30000 and a 6-byte delimiter give a 30006-byte array.
      if (readIndex + count + delimiter.Length> dataEnd) {
        // we're going to read within delimiter length bytes of the end of the buffer, which is what we use
        // to detect the delimiter.  this call will expand the buffer
        Grow(count+delimiter.Length);
        FindDelimiter();
        return Read (target, offset, count);
      }
      if (readIndex + count > checkLimit) { 
        // we're going to read past the point we've checked for the delimiter
        Refill();
        
        FindDelimiter();
        return Read (target, offset, count);
      }
      // if no delimiter is found in the range, we can just return 
      // the requested data to the user
      System.Array.Copy(this.buffer, readIndex, target, offset, count); readIndex += count;
      return count;
    }
    
    // reads the data up to the next delimiter and converts it to a string
    internal String ReadAllText (TextDecoder decoder) {
      byte[] chunk = new byte[20000];
      ByteBuilder builder = new ByteBuilder ();
      try {
        int count;
        // The loop ends on the first negative count: -2 at the delimiter, which is then consumed,
        // or -1 at the end of input.
        while ((count = ReadBuffer (chunk)) >= 0)
          builder.F(chunk, 0, count);
        return decoder.MG (builder.y());
      }
      catch (IOException ex) {
        throw new ServiceException ((System.Exception)ex);
      }
    }
    
    internal byte[] ReadAllBytes () {
      ByteBuilder builder = new ByteBuilder ();
      byte[] chunk = new byte[20000];
      try {
        int count;
        while ((count = ReadBuffer (chunk)) >= 0)
          builder.F(chunk, 0, count);
      }
      catch (IOException ex) {
        throw new ServiceException ((System.Exception)ex);
      }
      return builder.y();
    }
    internal long GetPosition () {
      // Offset of the next unread byte, counted from where this reader began: 20000 read, dataEnd
      // 20000 and readIndex 150 give 19850.
      return totalRead - (dataEnd - readIndex);
    }
    internal long GetTotalRead () {
      return totalRead;
    }

    // true if the terminating delimiter was discovered,
    // false if the input ended first
    internal bool ReadUntilBoundary () {
      byte[] temp = new byte[20000];
      int bytesRead;
      try {
        // read to the delimiter or the end of the input
        while ((bytesRead = ReadBuffer(temp)) >= 0);
      }
      catch (IOException ex) {
        // The original exception is replaced by code 305.
        throw new ServiceException(305, "Could not read file.");
      }
      
      return (bytesRead == -2); // let the caller know if a delimiter was discovered    
    }
    public override void Close() {
      this.source.Close();
    }
  }
}
