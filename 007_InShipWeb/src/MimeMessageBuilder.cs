/*
 * Parses a MIME message into parts, or writes parts out as one message, through numbered actions
 * that Execute runs. Parse actions 1, 2 and 6 take the root part's Content as a file name or as
 * raw bytes, or use the stored input stream. SplitParts records each part's headers, start offset
 * and length, and WritePart later reopens the same input to decode one part's body on demand.
 * Write actions 3, 4 and 7 send root headers, boundaries, part headers and bodies to a file, a
 * byte result or the output stream. lastAction tells WritePart how the last parse got its input.
 */
using System;
using System.Text;
using System.IO;
namespace MimeCore {
internal sealed  class MimeMessageBuilder : ClientBase {
  
  // Encoding and decoding stream pair
  private StreamPair  streams = new StreamPair(null, new Object());
  
  // Action currently being performed; 0 when idle
  private int currentAction = 0;
  
  // Last action performed
  private int lastAction = 0;
  
  /// <summary>
  /// BuildPartHeaders generates a boundary from this prefix, followed by text derived from a random
  /// number, when the root has none.
  /// </summary>
  private String boundaryPrefix = "boundary";
  /// <summary>
  /// SplitParts stops collecting parts at this count, and -1 means no limit; SetMaxParts also trims
  /// a list that is already longer.
  /// </summary>
  private int maxParts = 100;
  
  // Flags
  private bool dontQuoteBoundary = false;
  /// <summary>
  /// When true, WriteMessage writes the root headers before the first boundary; otherwise the
  /// output starts with the parts.
  /// </summary>
  private bool includeHeaders = false;
  /// <summary>
  /// Lets SplitParts accept an empty line between a boundary and the next part's header line.
  /// </summary>
  private bool allowBlankLineBeforeHeaders = false;
  
  // Header bytes of the part being parsed
  private byte [] headerBytes = ServiceBase.mj;
  // Input data or input file name
  private byte [] inputData = ServiceBase.mj;
  
  // Total length of all parts, used to update progress
  private long totalLength = 0;
  // last percentage reported
  private int progress = 0;
  
  /// <summary>
  /// When true, BuildPartHeaders writes each header's name and value as they are instead of passing
  /// them through HeaderCodec.E.
  /// </summary>
  private bool dontFoldHeaders = false;
  private bool ignoreInvalidQPEncoding = false;
  /// <summary>
  /// Makes WriteMessage emit ServiceBase.mm before the first boundary.
  /// </summary>
  private bool writeLeadingNewLine = true;
  
  // Path for temporary files
  private String tempFilePath = "";
  
  // Components
  private ItemList parts = new ItemList ();
  /// <summary>
  /// Holds the message-level headers and, for parse actions, the input name or data in Content;
  /// ClearParts replaces it.
  /// </summary>
  private MimePart rootPart = null;
  /// <summary>
  /// Input for action 6; Execute and WritePart leave it open, and WritePart calls Seek on it after
  /// each read.
  /// </summary>
  private ByteStream inputStream = null;
  /// <summary>
  /// Destination for action 7; Execute closes it after writing.
  /// </summary>
  private ByteStream outputStream = null;
  
  // Events
  private ProgressListener listener = null;
  
  /// <summary>
  /// When true, SplitParts rejects a root whose MIME-Version, with comments removed, is not exactly
  /// 1.0.
  /// </summary>
  private bool requireVersionHeader = false;

  private bool autoJapaneseCharset = false;
  /// <summary>
  /// Lets SplitParts keep a last part that has no closing boundary instead of throwing 282.
  /// </summary>
  private bool allowMissingBoundary = false;
  
  private bool sanitizeFilename = false;
  
  public MimeMessageBuilder (Object listener, Object settings) : base (settings){
    
    // Any other listener object is ignored, so header and progress notifications are then dropped.
    if (listener is ProgressListener) {
      this.listener = (ProgressListener) listener;
    }

    // The root part exists from construction, so GetBoundary and SetBoundary work before any
    // action runs.
    this.rootPart = CreatePart ();
  }
  
  /// <summary>
  /// Stores dontFoldHeaders as given, and IsFoldingHeaders returns that same flag, so true on
  /// either side means BuildPartHeaders skips HeaderCodec.E.
  /// </summary>
  public void SetFoldingHeaders (bool value) {
    this.dontFoldHeaders = value;
  }
  
  
  public bool IsFoldingHeaders () {
    return dontFoldHeaders;
  }

  public bool GetAutoJapaneseCharset () {
    return this.autoJapaneseCharset;
  }
  
  
  public void SetAutoJapaneseCharset (bool value) {
    this.autoJapaneseCharset = value;
  }
  
  public bool GetAllowMissingBoundary () {
    return this.allowMissingBoundary;
  }
  
  
  public void SetAllowMissingBoundary (bool value) {
    this.allowMissingBoundary = value;
  }
  
  public bool GetSanitizeFilename () {
    return this.sanitizeFilename;
  }
  
  public void SetSanitizeFilename (bool value) {
    this.sanitizeFilename = value;
  }
  
// **************************** Property Handlers *************************** 
  
  protected internal override String ProcessOption (ApiCall option) {
    // Each branch returns the current value as text when option.y() holds and otherwise applies
    // the new value; setters fall through to return an empty string, and names not listed go to
    // the base class. DontFoldHeaders and FoldHeaders share one flag, with the second inverted.
    if (option.A ("TempFilePath"))                      { if (option.y()) return GetTempFilePath(); else SetTempFilePath(option.d()); }
    else if (option.A ("MaxParts"))                     { if (option.y()) return "" + GetMaxParts(); else SetMaxParts(option.K()); }
    else if (option.A ("IncludeHeaders"))               { if (option.y()) return "" + includeHeaders; else includeHeaders = option.I(); }
    else if (option.A ("RequireVersionHeader"))         { if (option.y()) return "" + requireVersionHeader; else requireVersionHeader = option.I(); }
    else if (option.A ("DontFoldHeaders"))              { if (option.y()) return "" + IsFoldingHeaders(); else SetFoldingHeaders(option.I()); }
    else if (option.A ("FoldHeaders"))                  { if (option.y()) return "" + !IsFoldingHeaders(); else SetFoldingHeaders(!option.I()); }
    else if (option.A ("DontQuoteBoundary"))            { if (option.y()) return "" + IsQuotingBoundary(); else SetQuotingBoundary(option.I()); }
    else if (option.A ("AllowBlankLineBeforeHeaders"))  { if (option.y()) return "" + AllowsBlankLineBeforeHeaders(); else SetAllowsBlankLineBeforeHeaders(option.I()); }
    else if (option.A ("IgnoreInvalidQPEncoding"))      { if (option.y()) return "" + ignoreInvalidQPEncoding; else ignoreInvalidQPEncoding = option.I(); }              
    else if (option.A ("AutoJapaneseCharset"))          { if (option.y()) return "" + GetAutoJapaneseCharset(); else SetAutoJapaneseCharset(option.I()); }
    else if (option.A ("AllowMissingBoundary"))         { if (option.y()) return "" + GetAllowMissingBoundary(); else SetAllowMissingBoundary(option.I()); }
    else if (option.A ("SanitizeFilename"))             { if (option.y()) return "" + GetSanitizeFilename(); else SetSanitizeFilename(option.I()); }
    else return base.ProcessOption (option);
    
    return "";
  }
  
  
  public void SetMaxParts (int value) {
    this.maxParts = value;
    
    // Trims only when the list already exceeds a real limit, so -1 leaves it untouched; for
    // example, 120 parts and SetMaxParts(100) call parts.A(100).
    if ((parts.H() > value) && (value != -1)) {
      parts.A (value);
    }
    
  }
  
  public int GetMaxParts () {
    return this.maxParts;
  }

  
  public void ClearParts () {
    parts.Clear ();
    // A fresh root drops the old boundary, headers and content, so callers that still need Content
    // must restore it afterwards, as Execute does.
    rootPart = CreatePart ();
  }
  
  public void SetTempFilePath (String value) {
    tempFilePath = StringCodec.S (value);
  }
  
  
  public String GetTempFilePath () {
    return tempFilePath;
  }
  
  
  public String GetBoundary (){
    return rootPart.GetBoundary();
  }
  
  public void SetBoundary (String value) {
    rootPart.SetBoundary (value);
  }
  
  
  public byte [] GetContent () {
    // After a parse from a file (1) or from data (2), the root's content is produced by decoding
    // the root's recorded range of the input through WritePart; after any other action the stored
    // Content is returned as it is. A ServiceException yields ServiceBase.mj instead of
    // propagating.
    if (!((lastAction == 2) || (lastAction == 1))) {
      return rootPart.Content;
    }
    try {
      WritePart(rootPart, false);
      return rootPart.Content;
    }
    catch (ServiceException) {
      return ServiceBase.mj;
    }
  }
  
  
  public String GetCurrentPartText (){
    return rootPart.GetHeaderText();
  }
  
  
  /// <summary>
  /// Returns dontQuoteBoundary, the flag that the DontQuoteBoundary option reads and writes.
  /// </summary>
  public bool IsQuotingBoundary () {
    return dontQuoteBoundary;
  }
  
  public void SetQuotingBoundary (bool value) {
    dontQuoteBoundary = value;
  }
  
  
  public bool AllowsBlankLineBeforeHeaders () {
    return allowBlankLineBeforeHeaders;
  }
  
  public void SetAllowsBlankLineBeforeHeaders (bool value) {
    allowBlankLineBeforeHeaders = value;
  }
  
  public ItemList GetParts () {
    return parts;
  }
  
  
  public MimePart GetPart (int index) {
    // Valid indexes run from 0 to parts.H() - 1; any other index throws 202.
    if ((index < 0) || (index >= parts.H ())) {
      throw new ServiceException (202, "MIMEPart index was outside the bounds of the array.");
    }
    return (MimePart) parts.Z (index);
  }
  
  
  /// <summary>
  /// Decodes one part's body from the input of the last parse. The input is reopened according to
  /// lastAction and limited to the part's StartOffset and CachedLength, then passed through the
  /// decoder chosen by the part's encoding index into a temporary file or an in-memory buffer. The
  /// result becomes the part's text (the file path) or its Content.
  /// </summary>
  public void WritePart (MimePart part, bool toFile) {
    ByteStream input = null;
    // Holds inputStream.I() from before reading, so the finally block can pass the difference of
    // I() values to Seek.
    int position = 0;
    try {
      bool closeInput = true;
      switch (this.lastAction) {
        case 1:
          try {
            input = new ReadBufferedStream (new MemorySource (StringCodec.Mv (this.inputData)));
          }
          catch (IOException ex) {
            throw new ServiceException (303, "Could not open file \"" + StringCodec.Mv(this.rootPart.Content) + "\".");
          }
          break;
        case 2: 
          input = new ByteArrayStream (this.inputData);
          break;
        case 6:
          input = this.inputStream;
          try {
            position = this.inputStream.I();
          }
          catch (IOException ex) {
          }
          // The caller's stream must stay usable for later parts, so LengthLimitedStream gets
          // closeSource false.
          closeInput = false;
          break;
      }
      // LengthLimitedStream seeks to StartOffset and stops after CachedLength bytes; for example,
      // a part at offset 400 with length 250 yields input bytes 400 to 649.
      this.streams.wc = new LengthLimitedStream (input, part.StartOffset, part.CachedLength, closeInput);
      FileChecker tempFile = null;
      if (toFile) {
        try {
          tempFile = FileChecker.A (this.tempFilePath);
          this.streams.wd = new WriteBufferedStream (new FileWriter (tempFile));
        }
        catch (IOException ex) {
          throw new ServiceException (306, "Could not create temporary file.");
        }
      }
      else {
        this.streams.wd = new ResultBuffer ();
      }
      try {
        // Encoding indexes 1 and 2 use the StreamPair's own routines, with 1 honoring
        // ignoreInvalidQPEncoding; any other index copies bytes unchanged in 64 KB chunks until
        // ReadBuffer returns 0 or less.
        switch (part.GetEncodingIndex ()) {
          case (1):
            this.streams.LH (this.ignoreInvalidQPEncoding);
            break;
          case (2):
            this.streams.Lr ();
            break;
          default:
            byte [] buffer = new byte [64 * 1024];
            int count;
            while ((count = this.streams.wc.ReadBuffer (buffer)) > 0) {
              this.streams.wd.F (buffer, 0, count);
            }
            break;
        }
      }
      catch (IOException ex) {
        throw new ServiceException (304, "Could not write to file.");
      }
      if (toFile) {
        part.SetTextContent (tempFile.n());
      } 
      else {
        part.Content = ((ResultBuffer) this.streams.wd).A();
      }
    }
    finally {
      // In action 6 the reader wraps the caller's stream, so it is left open and the stream is
      // repositioned by Seek instead.
      if (this.streams.wc != null && this.lastAction != 6) {
        try {
          this.streams.wc.Close ();
        }
        catch (IOException ex) {
        }
      }
      if (this.streams.wd != null) {
        try {
          this.streams.wd.Close ();
        }
        catch (IOException ex) {
        }
      }
      if (this.lastAction == 6) {
        if (inputStream != null) {
          try {
            this.inputStream.Seek (this.inputStream.I() - position);
          }
          catch (IOException ex) {
          }
        }
      }
      // Clearing both sides leaves the shared pair empty for the next WritePart or
      // CopyPartContent.
      this.streams.wc = null;
      this.streams.wd = null;
    }
  }
  
  
  public int GetPartLength (int index) {
    return GetPart(index).GetContentSize();
  }
  
  /// <summary>
  /// Reads headers and boundaries from a source of the given length and records, for the root and
  /// each part, its headers plus a byte range (StartOffset, CachedLength) measured from the
  /// reader's position. Progress from 0 to 100 is reported through the ProgressStream wrapper.
  /// </summary>
  internal void SplitParts (ByteStream source, long length) {
    ProgressStream progressStream = new ProgressStream (source, length, 0, 100, this, this.mw);
    BoundaryReader reader = new BoundaryReader (progressStream, ServiceBase.F);
    
    // When Execute produced no header bytes from the current part text, the root headers come from
    // the input itself: everything up to the first ServiceBase.F delimiter, with ServiceBase.mm
    // appended.
    if (headerBytes.Length == 0) {
      ByteBuilder builder = new ByteBuilder ();
      builder.S (reader.ReadAllBytes());
      builder.MG (ServiceBase.mm);
      headerBytes = builder.y();
    }
    
    ReadPartHeaders (rootPart);
    
    if (requireVersionHeader) {  // checking whether the message declares its MIME version
      ItemList headers = rootPart.GetHeaders ();
      String mimeVersion = "";
      int j;
      for (j = 0; j < headers.H(); j++) {
        HeaderField header = (HeaderField)headers.w(j);
        if (header.MF ("MIME-Version")) {
          mimeVersion = header.S();
          // Parenthesized comments are removed before the comparison, so "1.0 (note)" becomes
          // "1.0" and passes, while "1.1" throws 281.
          mimeVersion = PatternReplacer.E (mimeVersion, @"(\([^\)]*\))", "").Trim();  // get rid of any comments
          break;
        }
      }
      if (!mimeVersion.Equals ("1.0")) {
        throw new ServiceException(281, "Unknown MIME Version.");
      }
    }
    
    // This is the position after the headers; in a message without a boundary, everything from
    // here up to length is the root's single part.
    rootPart.StartOffset = reader.GetPosition();
    if (this.GetBoundary().Length == 0) {
      // For example, with length 1000 and headers ending at 120, CachedLength is 880 and the root
      // is the only entry in parts.
      rootPart.CachedLength = length - rootPart.StartOffset;
      parts.Add (rootPart);
    }
    else {
      reader.SetRequireDelimiterEnd(true);
      reader.SetDelimiter(StringCodec.Md("--" + this.GetBoundary()));
      // Reading up to the first delimiter discards the text before it; the reader stops just past
      // "--" plus the boundary.
      reader.ReadAllText(HeaderCodec);  // throw away end-of-line
      // For example, boundary "abc" gives a 5-byte delimiter; with the body starting at 100 and
      // the reader at 160 after the delimiter, the root's range is 160 - 100 - 5 = 55 bytes, the
      // text before the delimiter.
      rootPart.CachedLength = reader.GetPosition() - rootPart.StartOffset - (this.GetBoundary().Length + 2);
      String boundary = "--" + this.GetBoundary();
      int boundaryLength = boundary.Length + 2;
      // Each pass reads the rest of a boundary line; a line starting with "--" marks the closing
      // boundary and ends the loop, which otherwise runs until maxParts parts are collected.
      do {
        reader.SetRequireDelimiterEnd(false);
        reader.SetDelimiter(ServiceBase.F);
        byte [] line = reader.ReadAllBytes();
        // An empty first line is skipped and the next line is read; if that line is non-empty and
        // starts with neither "--" nor ServiceBase.mm, ServiceBase.mm is prepended so the checks
        // below treat it like a line read directly.
        if (line.Length == 0 && this.AllowsBlankLineBeforeHeaders()) {
          line = reader.ReadAllBytes();
          if (line.Length > 0 && !ByteBuilder.C(line,StringCodec.Md("--"))) {
            if (!ByteBuilder.C(line,ServiceBase.mm)) {
              ByteBuilder prefixed = new ByteBuilder (ServiceBase.mm);
              prefixed.MG (line);
              line = prefixed.y();
            }
          }
        }
        if (ByteBuilder.C(line,StringCodec.Md("--"))) {
          break;
        }
        MimePart part = CreateChildPart ();
        
// redo skipped line
        if (ByteBuilder.C(line, ServiceBase.mm)) {
          // When the line read after the boundary begins with ServiceBase.mm, it is reused, minus
          // its first two bytes and with ServiceBase.mm appended, as the header bytes
          // ReadPartHeaders parses; otherwise the header bytes are reset.
          ByteBuilder builder = new ByteBuilder ();
          builder.E (line, 2, line.Length-2);
          builder.MG (ServiceBase.mm);
          headerBytes = builder.y();
        }
        else {
          headerBytes = ServiceBase.mj;
        }
        ReadPartHeaders (part);

        // The part's body starts at the reader's position after its headers.
        part.StartOffset = reader.GetPosition();
        reader.SetRequireDelimiterEnd(true);
        // Part bodies end at a full delimiter: "--" plus the boundary, followed by a dash, line
        // end, space or tab, which SetRequireDelimiterEnd(true) makes the reader require.
        reader.SetDelimiter (StringCodec.Mb (boundary));
        if (!reader.ReadUntilBoundary()) {
          if (this.GetAllowMissingBoundary ()) {
            // Without a closing boundary the part runs to where the reader stopped, and parsing
            // ends.
            part.CachedLength = reader.GetPosition() - part.StartOffset;
            AddPart (part);
            break;
          }
          else {
            throw new ServiceException (282, "No MIME-boundary found.");
          }
        }
        else {
          // boundaryLength excludes the delimiter and the two bytes before it; for example,
          // boundary "abc" gives "--abc" and boundaryLength 7, so a body starting at 200 with the
          // reader at 307 gets length 100.
          part.CachedLength = reader.GetPosition() - part.StartOffset - boundaryLength;
          AddPart(part);
        }
      }
      while (this.maxParts == -1 || parts.H() < this.maxParts);
    }
    
    try {
      // Seek receives the negated count of bytes the reader pulled from the source; an IOException
      // here becomes a ServiceException.
      source.Seek (-reader.GetTotalRead());
    }
    catch (IOException ex) {
      throw new ServiceException ((System.Exception)ex);
    }
    
  }

  
  protected internal MimePart CreatePart () {
    return new MimePart (false, this);
  }
  
  protected internal MimePart CreateChildPart () {
    return new MimePart (false, this);
  }
  
  
  /// <summary>
  /// Returns a part's header block, with each header followed by \r\n. For the root it first makes
  /// sure there is a boundary, a multipart/mixed content type and a MIME-Version 1.0 header at
  /// index 0.
  /// </summary>
  private String BuildPartHeaders (MimePart part) {
    TextBuffer2 text = new TextBuffer2();
    
    if (part == rootPart) {
      if (GetBoundary().Length == 0) {
        SetBoundary (this.boundaryPrefix + StringCodec.My (StringCodec.r (1, StringCodec.MA (random.Next()))));
      }
      
      if (part.GetContentType().Equals ("")) {
        part.SetContentType ("multipart/mixed");
      }
    }
    
    ItemList headers = part.GetHeaders();
    if (part == rootPart) {
// top level gets MIME-Version header
      ItemList rootHeaders = part.GetHeaders();
      if (!HeaderParser.y (rootHeaders, "MIME-Version")) {
        rootHeaders.F (new HeaderField ("MIME-Version", "1.0"), 0);
      }
    }
    
    for (int i = 0; i < headers.H(); i++) {
      HeaderField header = (HeaderField) headers.w (i);
      String name = header.A() + ": ";
      if (!dontFoldHeaders) {
        // The name, including ": ", is passed to HeaderCodec.E along with the value and width 70.
        text.A (HeaderCodec.E (name, header.S(), 70));
      }
      else {
        text.A (name + header.S());
      }
      text.A ("\r\n");
    }
    return text.K();
  }
  
  
  private void ReadPartHeaders (MimePart part) {
    // Parses the current headerBytes rather than anything stored in the part, so callers must set
    // headerBytes first.
    String headerText = HeaderCodec.MG (headerBytes);
    ItemList headers = new ItemList();
    HeaderParser.v (headers, headerText);
    
    for (int i = 0; i < headers.H(); i++) {
      HeaderField header = (HeaderField) headers.w (i);
      header.ME (HeaderCodec.w (header.S()));
    }
    // The listener gets the index the part will have once added, which is the current count, or -1
    // for the root; for example, with 3 parts collected the next part's headers report 3.
    int end = parts.H();
    if (part == rootPart) {
      end = -1;
    }
    for (int i = 0; i < headers.H(); i++) {
      HeaderField header = (HeaderField) headers.w (i);
      NotifyHeader (end, header.A(), StringCodec.Md (header.S()));
    }
    part.ParseHeadersCore (headers, true, part == rootPart);
  }
  
  // Copy from input location to output location buffer by buffer until end of 
// input
  private void CopyPart (ByteStream output, int index) {
    CopyPartContent (output, GetPart(index));
  }
  
  // used by write
  private void CopyPartContent (ByteStream output, MimePart part) {
    ByteStream input = null;
    try {
      // The body source is chosen in this order: an attached content source, then the part's text
      // used as a file name, then its Content bytes.
      if (part.GetContentSource() != null) {
        input = part.GetContentSource();
      }
      else if (part.GetText().Length > 0) {
        try {
          input = new ReadBufferedStream (new MemorySource (part.GetText()));
        }
        catch (IOException ex) {
          throw new ServiceException (4, "Could not open file \"" + part.GetText() + "\" for read.");
        }
      }
      else {
        input = new ByteArrayStream (part.Content);
      }
      int partLength = part.GetContentSize();
      // Each part's share of the 0 to 100 range is proportional to its size; for example, parts of
      // 300 and 700 bytes give totalLength 1001 and shares 29 and 69 after truncation.
      int share = (int)(partLength * 100 / totalLength);
      this.streams.wc = new ProgressStream (input, partLength, this.progress, this.progress + share, this, this.mw);
      this.streams.wd = output;
      this.progress += share;
      try {
        // Encoding indexes 1 and 2 use the pair's own routines; any other index copies bytes
        // unchanged.
        switch (part.GetEncodingIndex()) {
          case (1):
            this.streams.LT();
            break;
          case (2):
            this.streams.Lu();
            break;
          default:
            byte [] buffer = new byte [20000];
            int count;
            while ((count = this.streams.wc.ReadBuffer (buffer)) > 0) {
              this.streams.wd.F (buffer, 0, count);
            }
            break;
        }
      }
      catch (IOException ex) {
        throw new ServiceException (304, "Could not write to file.");
      }
    }
    finally {
      // Only the input side is closed here; Execute closes the output after WriteMessage returns.
      if (this.streams.wc != null) {
        try {
          this.streams.wc.Close ();
        }
        catch (IOException ex) {
        }
      }
      this.streams.wc = null;
      this.streams.wd = null;
    }
  }
  
  private static void WriteBytes (ByteStream output, byte [] data) {
    WriteBytes (output, data, 0, data.Length);
  }
  
  /// <summary>
  /// Any exception while writing becomes ServiceException 304, which wraps the original.
  /// </summary>
  private static void WriteBytes (ByteStream output, byte [] data, int offset, int count) {
    try {
      output.F (data, offset, count);
    }
    catch (Exception ex) {
      throw new ServiceException (ex, 304, "Could not write to file.");
    }
  }
  
  // Top-level write method
  private void WriteMessage (ByteStream output) {
    byte[] boundary;
    int i;
    MimePart part;
    // Root headers are always built, because that also sets the boundary used below, but they are
    // written only when includeHeaders is set.
    String headerText = this.BuildPartHeaders (rootPart);
    if (includeHeaders) {
      WriteBytes (output, StringCodec.Mb (headerText));
    }
    
    // When there are no parts, nothing follows the headers.
    if (parts.H() > 0) {
      if (writeLeadingNewLine) {
        WriteBytes (output, ServiceBase.mm);
      }
      
      boundary = StringCodec.Mb ("--" + this.GetBoundary());
      WriteBytes (output, boundary);
      
// used by CopyPartContent to update transfer progress
      progress = 0;
      // Starting at 1 keeps CopyPartContent's division defined even when every part is empty.
      totalLength = 1;
      for (i = 0; i < parts.H(); i++) {
        totalLength += this.GetPartLength (i);
      }
      for (i = 0; i < parts.H(); i++) {
        part = GetPart (i);
        // Each part is written as separator, headers, separator, body, separator, boundary; the
        // last boundary then gets "--\r\n" to close the message.
        WriteBytes (output, ServiceBase.mm);
        WriteBytes (output, StringCodec.Mb (this.BuildPartHeaders (part)));
        WriteBytes (output, ServiceBase.mm);
        CopyPart (output, i);
        WriteBytes (output, ServiceBase.mm);
        WriteBytes (output, boundary);
      }
      WriteBytes (output, StringCodec.Mb ("--\r\n"));
    }
  }
  
  public void ExecuteAction (int action) {
    this.Execute (action);
  }

  
//*********************** Internal Logic **********************
  
// this is the generic interface
  private void Execute (int action) {

    // Only the busy check and the claim are made under the lock on mw; currentAction is released
    // in finally, so an action that fails still frees the builder.
    lock (mw) {
      if (this.currentAction != 0) {
        throw new ServiceException (284, "Busy performing current action.");
      }
      this.currentAction = action;
    }
    
    ByteStream input = null;
    ByteStream output = null;
    try {
      switch (action) {
        case (1): // FromFileToFile
          // Content holds the input, and ClearParts replaces rootPart, so the input is saved in
          // inputData, put back afterwards, and used later by WritePart to reopen the input.
          this.inputData = this.rootPart.Content;
          // Header bytes come from the current root header text, encoded with HeaderCodec.y() when
          // that value is non-empty.
          if (HeaderCodec.y().Length > 0) {
            this.headerBytes = StringCodec.w (this.GetCurrentPartText(), HeaderCodec.y ());
          }
          else {
            this.headerBytes = StringCodec.Md (this.GetCurrentPartText());
          }
          String temp = StringCodec.Mv (this.inputData);
          input = new ReadBufferedStream (new MemorySource (temp));
          this.ClearParts();
          this.rootPart.Content = this.inputData;
          SplitParts (input, new FileChecker(temp).I());
          break;
          
        case (2): // FromFileToData
          this.inputData = this.rootPart.Content;
          if (HeaderCodec.y().Length > 0) {
            this.headerBytes = StringCodec.w (this.GetCurrentPartText(), HeaderCodec.y ());
          }
          else {
            this.headerBytes = StringCodec.Md (this.GetCurrentPartText());
          }
          input = new ByteArrayStream (this.rootPart.Content);
          this.ClearParts();
          this.rootPart.Content = this.inputData;
          SplitParts (input, this.inputData.Length);
          break;
          
        case (6): // FromStreamToFile
          this.inputData = this.rootPart.Content;
          if (HeaderCodec.y().Length > 0) {
            this.headerBytes = StringCodec.w (this.GetCurrentPartText(), HeaderCodec.y ());
          }
          else {
            this.headerBytes = StringCodec.Md (this.GetCurrentPartText());
          }
          input = this.inputStream;
          this.ClearParts();
          this.rootPart.Content = this.inputData;
          // The stored stream supplies its own I() value as the length and stays open afterwards,
          // because WritePart reads from it again.
          SplitParts (input, input.I());
          break;
          
        case (3): // FromDataToFile
          output = new WriteBufferedStream (new FileWriter (StringCodec.Mv (this.rootPart.Content)));
          this.WriteMessage (output);
          break;
          
        case (4): // FromDataToData
          output = new ResultBuffer ();
          this.WriteMessage (output);
          this.rootPart.Content = ((ResultBuffer) output).A();
          break;
          
        case (7): // FromDataToStream
          output = this.outputStream;
          this.WriteMessage (output);
          break;
          
        case (5): // Clear
          this.ClearParts ();
          break;
      }
    }
    catch (IOException ex) {
      throw new ServiceException (303, "Could not open file.");
    }
    finally {
      // Action 6's stream is kept open for later WritePart calls; the output is closed for every
      // write action, including action 7's stream.
      if (input != null && action != 6) {
        try {
          input.Close ();
        }
        catch (IOException ex) {
        }
      }
      if (output != null) {
        try {
          output.Close ();
        }
        catch (IOException ex) {
        }
      }
      
      input = null;
      output = null;
      
      // Recording the action lets GetContent and WritePart know how the last parse read its input.
      this.lastAction = action;
      this.currentAction = 0;
    }
  }

  
  

  /// <summary>
  /// Without a ProgressListener, both notification methods do nothing.
  /// </summary>
  public void NotifyHeader (int partIndex, String name, byte [] value) {
    if (this.listener != null) {
      this.listener.G (partIndex, name, value);
    }
  }

  public void NotifyPartComplete (int percent)
  {
    if (this.listener != null) {
      this.listener.G (percent);
    }
  }
  

  public void AddPart (MimePart part) {
    this.parts.Add (part);
  }
  

  /// <summary>
  /// A single generator is shared by all instances for building boundaries.
  /// </summary>
  private static Random random = new System.Random ();

}
}
