// Own support types of HttpConnection and the parsers above it (missing from the tree), with the members their callers use:
// byte and text buffers, the tokenizer, header helpers, URL encoding, Digest authentication, gzip/deflate inflation,
// upload sources, and the callback interfaces of the Shiprequest sessions.
namespace MimeCore {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Compression;
  using System.Security.Cryptography;
  using System.Text;

  // text assembled piece by piece (A appends and chains; K the text)
  internal sealed class RequestBuilder {
    private readonly StringBuilder text;
    public RequestBuilder() { text = new StringBuilder(); }
    public RequestBuilder(int capacity) { text = new StringBuilder(capacity); }
    public RequestBuilder A(string value) { text.Append(value); return this; }
    public RequestBuilder A(char value) { text.Append(value); return this; }
    // keeps the first length characters
    public void w(int length) { if (length < text.Length) text.Length = length; }
    public string K() { return text.ToString(); }
    public override string ToString() { return text.ToString(); }
    public int b() { return text.Length; }
  }

  // a growing byte buffer
  internal sealed class ByteBuffer {
    private MemoryStream data = new MemoryStream();
    public void Clear() { data = new MemoryStream(); }
    public ByteBuffer Write(byte[] buffer, int offset, int count) { data.Write(buffer, offset, count); return this; }
    public ByteBuffer Write(byte[] buffer) { return Write(buffer, 0, buffer.Length); }
    public byte[] ToArray() { return data.ToArray(); }
    public string GetText() { return Encoding.GetEncoding("ISO-8859-1").GetString(data.ToArray()); }
  }

  internal sealed class OutputBuffer {
    private MemoryStream data = new MemoryStream();
    public void F(byte[] buffer, int offset, int count) { data.Write(buffer, offset, count); }
    public byte[] A() { return data.ToArray(); }
    public void S() { data = new MemoryStream(); }
  }

  // words of a text, split at white space or at the given delimiters
  internal sealed class Tokenizer {
    private readonly string[] tokens;
    private int next;
    public Tokenizer(string text) : this(text, " \t\r\n") { }
    public Tokenizer(string text, string delimiters) {
      tokens = (text ?? "").Split(delimiters.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
    }
    public bool I() { return next < tokens.Length; }
    public string K() {
      if (next >= tokens.Length) throw new EngineException(151, "No more tokens.");
      return tokens[next++];
    }
  }

  // header and request text <-> bytes (headers are 8-bit text)
  internal static class HeaderCodec {
    private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
    public static byte[] MM(string text) { return Latin1.GetBytes(text ?? ""); }
    public static string MG(byte[] data) { return data == null ? "" : Latin1.GetString(data); }
    public static string H() { return "ISO-8859-1"; }
  }

  // one header field
  internal sealed class HeaderEntry {
    private readonly string name;
    private string value;
    public HeaderEntry(string name, string value) { this.name = name ?? ""; this.value = value ?? ""; }
    public string A() { return name; }
    public string S() { return value; }
    // continuation line of a folded header
    public void ML(string more) { value = value + " " + (more ?? "").Trim(); }
  }

  internal static class MimeHelper {
    public static string EP(string line) { int at = (line ?? "").IndexOf(':'); return at < 0 ? "" : line.Substring(0, at).Trim(); }
    public static string Ew(string line) { int at = (line ?? "").IndexOf(':'); return at < 0 ? (line ?? "").Trim() : line.Substring(at + 1).Trim(); }
    public static HeaderEntry H(ObjectList headers, string name) {
      for (int i = 0; i < headers.H(); i++) {
        HeaderEntry entry = headers.Z(i) as HeaderEntry;
        if (entry != null && string.Equals(entry.A(), name, StringComparison.OrdinalIgnoreCase)) return entry;
      }
      return null;
    }
    // header lines of a request text into the list
    public static void v(ObjectList headers, string text) {
      foreach (string line in (text ?? "").Replace("\r\n", "\n").Split('\n')) {
        if (line.Length == 0) continue;
        if ((line[0] == ' ' || line[0] == '\t') && headers.H() > 0) ((HeaderEntry)headers.d()).ML(line);
        else headers.S(new HeaderEntry(EP(line), Ew(line)));
      }
    }
  }

  // URL percent-encoding of bytes; characters marked with H(c, true) are kept as they are
  internal sealed class UrlEncoder : IDisposable {
    private readonly HashSet<char> kept = new HashSet<char>();
    private int mode = 3;
    private byte[] input = new byte[0];
    private byte[] output = new byte[0];
    private readonly object context;
    public UrlEncoder(object owner, object context) { this.context = context; }
    public void EZ(int value) { mode = value; }
    public void H(char c, bool keep) { if (keep) kept.Add(c); else kept.Remove(c); }
    public void EP(byte[] data) { input = data ?? new byte[0]; }
    public void ET() {
      StringBuilder text = new StringBuilder();
      foreach (byte b in input) {
        char c = (char)b;
        bool plain = b < 128 && (char.IsLetterOrDigit(c) || "-_.~".IndexOf(c) >= 0 || kept.Contains(c));
        if (plain) text.Append(c);
        else if (c == ' ' && mode == 2) text.Append('+');
        else text.Append('%').Append(b.ToString("X2"));
      }
      output = Encoding.ASCII.GetBytes(text.ToString());
    }
    public byte[] EA() { return output; }
    public void Dispose() { input = output = new byte[0]; }
  }

  // HTTP Digest authentication (RFC 2617, MD5, qop auth)
  internal sealed class DigestAuthenticator {
    private string realm = "", nonce = "", opaque = "", qop = "", algorithm = "";
    private string user = "", password = "";
    private string header = "";
    private int nonceCount;
    public void ET() { realm = nonce = opaque = qop = algorithm = header = ""; nonceCount = 0; }
    public void ES(string challenge) {
      ET();
      string text = challenge ?? "";
      int at = text.IndexOf(' ');
      text = at < 0 ? "" : text.Substring(at + 1);
      foreach (string part in SplitParams(text)) {
        int eq = part.IndexOf('=');
        if (eq < 0) continue;
        string name = part.Substring(0, eq).Trim().ToLowerInvariant();
        string value = part.Substring(eq + 1).Trim().Trim('"');
        switch (name) {
          case "realm": realm = value; break;
          case "nonce": nonce = value; break;
          case "opaque": opaque = value; break;
          case "qop": qop = value.Split(',')[0].Trim(); break;
          case "algorithm": algorithm = value; break;
        }
      }
    }
    private static IEnumerable<string> SplitParams(string text) {
      bool quoted = false; int start = 0;
      for (int i = 0; i < text.Length; i++) {
        if (text[i] == '"') quoted = !quoted;
        else if (text[i] == ',' && !quoted) { yield return text.Substring(start, i - start); start = i + 1; }
      }
      if (start < text.Length) yield return text.Substring(start);
    }
    public void v(string user, string password) { this.user = user ?? ""; this.password = password ?? ""; }
    public void u(string method, string uri, byte[] body) {
      string ha1 = Md5(user + ":" + realm + ":" + password);
      string ha2 = Md5(method + ":" + uri);
      string cnonce = Guid.NewGuid().ToString("N").Substring(0, 16);
      string nc = (++nonceCount).ToString("x8");
      string response = qop.Length > 0 ? Md5(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + ha2) : Md5(ha1 + ":" + nonce + ":" + ha2);
      StringBuilder h = new StringBuilder("Digest username=\"" + user + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + uri + "\", response=\"" + response + "\"");
      if (algorithm.Length > 0) h.Append(", algorithm=" + algorithm);
      if (opaque.Length > 0) h.Append(", opaque=\"" + opaque + "\"");
      if (qop.Length > 0) h.Append(", qop=" + qop + ", nc=" + nc + ", cnonce=\"" + cnonce + "\"");
      header = h.ToString();
    }
    public string EA() { return header; }
    private static string Md5(string text) {
      using (MD5 md5 = MD5.Create()) {
        StringBuilder hex = new StringBuilder();
        foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text))) hex.Append(b.ToString("x2"));
        return hex.ToString();
      }
    }
  }

  // deflate decompression fed block by block: v() gives compressed bytes, y() takes what inflates, EA() what is left
  internal sealed class InflateStream {
    private readonly MemoryStream compressed = new MemoryStream();
    private byte[] inflated = new byte[0];
    private int taken;
    private bool zlibChecked;
    public void v(byte[] data, int offset, int count) {
      compressed.Write(data, offset, count);
      byte[] all = compressed.ToArray();
      int start = 0;
      if (!zlibChecked && all.Length >= 2) {
        zlibChecked = true;
      }
      if (all.Length >= 2 && (all[0] & 0x0F) == 8 && ((all[0] << 8) | all[1]) % 31 == 0) start = 2;   // zlib wrapper
      try {
        using (DeflateStream inflater = new DeflateStream(new MemoryStream(all, start, all.Length - start), CompressionMode.Decompress)) {
          MemoryStream output = new MemoryStream();
          byte[] buffer = new byte[8192];
          int read;
          try { while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, read); }
          catch (InvalidDataException) { }
          byte[] now = output.ToArray();
          if (now.Length > inflated.Length) inflated = now;
        }
      }
      catch (InvalidDataException ex) { throw new EngineException(ex, 102, "Invalid compressed data: " + ex.Message); }
    }
    public int y(byte[] buffer, int offset, int count) {
      int n = Math.Min(count, inflated.Length - taken);
      Array.Copy(inflated, taken, buffer, offset, n);
      taken += n;
      return n;
    }
    public int EA() { return inflated.Length - taken; }
  }

  // upload sources: a stream with L = read and n = close
  internal class ByteSource : Stream {
    protected Stream inner;
    public ByteSource(Stream inner) { this.inner = inner; }
    public int L(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
    public void n() { inner.Close(); }
    public void w(byte[] data) { if (data != null) inner.Write(data, 0, data.Length); }
    public override bool CanRead { get { return inner.CanRead; } }
    public override bool CanSeek { get { return inner.CanSeek; } }
    public override bool CanWrite { get { return inner.CanWrite; } }
    public override long Length { get { return inner.Length; } }
    public override long Position { get { return inner.Position; } set { inner.Position = value; } }
    public override void Flush() { inner.Flush(); }
    public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
    public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
    public override void SetLength(long value) { inner.SetLength(value); }
    public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
    protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
  }
  internal sealed class ByteArrayStream : ByteSource {
    public ByteArrayStream(byte[] data) : base(new MemoryStream(data ?? new byte[0], false)) { }
  }
  // a file opened for reading
  internal sealed class MemorySource : ByteSource {
    public MemorySource(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) { }
  }
  // a file to write: opened (created or replaced) for writing; FileContent(path).d() tells whether it exists
  internal sealed class FileWriter : ByteSource {
    public FileWriter(string path) : base(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)) { }
  }
  internal sealed class FileContent {
    private readonly string path;
    public FileContent(string path) { this.path = path; }
    public bool d() { return File.Exists(path); }
  }
  internal sealed class ReadBufferedStream : ByteSource {
    public ReadBufferedStream(Stream source) : base(new BufferedStream(source, 65536)) { }
  }

  // base of the code tables: compression kinds of a reply (Deflate, None, Gzip)
  internal class ClientBase {
    protected internal static int Deflate, None, Gzip;
  }

  // Windows integrated sign-in (NTLM / SPNEGO) is not rebuilt: this stand-in refuses every token request
  internal sealed class WindowsSecurityContext {
    private int sslMode;
    private bool keepContext;
    public WindowsSecurityContext(bool server, bool mutual, bool delegation) { keepContext = delegation; }
    public void SetSslMode(int sslMode) { this.sslMode = sslMode; }
    public void SetKeepContext(bool value) { keepContext = value; }
    public byte[] GetToken(string package, string user, string domain, string password, string target, byte[] token, object context) {
      throw new EngineException(160, package + " sign-in is not available: no Windows security provider.");
    }
    public byte[] Decrypt(byte[] data, int offset, bool[] secure) {
      throw new EngineException(160, "SPNEGO sign-in is not available: no Windows security provider.");
    }
    // a Negotiate token that needs no further round trip
    public static bool IsNegotiateComplete(string token) { return string.IsNullOrEmpty(token); }
  }

  // an element of a parsed document as the Shiprequest component lists it
  internal sealed class XmlElementNode {
    public readonly string Namespace, Name, Prefix, Path;
    public readonly ObjectList Attributes, Children;
    public readonly int StartOffset, EndOffset;
    private string text = "";
    public XmlElementNode(XmlElementNode parent, string ns, string name, string prefix, string path, ObjectList attributes, ObjectList children, int start, int end) {
      Namespace = ns ?? ""; Name = name ?? ""; Prefix = prefix ?? ""; Path = path ?? ""; Attributes = attributes; Children = children; StartOffset = start; EndOffset = end;
    }
    public void SetText(string value) { text = value ?? ""; }
    public string GetText() { return text; }
  }

  // one "name=value" field of a header value such as Set-Cookie ("a=b; Path=/; Secure")
  internal sealed class HeaderField {
    private readonly string name, value;
    public HeaderField(string name, string value) { this.name = name; this.value = value; }
    public string A() { return name; }
    public string S() { return value; }
    public static ObjectList MM(string text) {
      ObjectList fields = new ObjectList();
      foreach (string part in (text ?? "").Split(';')) {
        string p = part.Trim();
        if (p.Length == 0) continue;
        int eq = p.IndexOf('=');
        fields.Add(eq < 0 ? new HeaderField(p, "") : new HeaderField(p.Substring(0, eq).Trim(), p.Substring(eq + 1).Trim().Trim('"')));
      }
      return fields;
    }
    // the value of the field called name ("" when there is none)
    public static string C(ObjectList fields, string name) {
      for (int i = 1; i < fields.H(); i++) { HeaderField f = (HeaderField)fields.Z(i); if (string.Equals(f.name, name, StringComparison.OrdinalIgnoreCase)) return f.value; }
      return "";
    }
    // is there a field called name
    public static bool x(ObjectList fields, string name) {
      for (int i = 1; i < fields.H(); i++) if (string.Equals(((HeaderField)fields.Z(i)).name, name, StringComparison.OrdinalIgnoreCase)) return true;
      return false;
    }
  }

  // the component above a FilingSession (Shiprequest): HTTP and XML parser events
  internal interface FilingHost {
    void FireError(int code, string description);
    void FireConnected(string address, int port, string status);
    void FireRedirect(string location, bool[] accept);
    void FireLog(int level, string message);
    void FireHeader(string field, string value);
    void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
    void FireTransfer(int direction, string text);
    void FireStatus(string version, int code, string description);
    void FireBytes(byte[] data);
    void FireStatusMessage(string text);
    void FireEndElement(string ns, string element, string qualifiedName, bool isEmpty);
    void FireWarning(string text);
    void FireEvalEntity(string entity, string[] value);
    void FireLine(string text);
    void FireErrorText(string text);
    void FireFailure(string text);
    void FireSpecialSection(string sectionId, string text);
    void FireStartElement(string ns, string element, string qualifiedName, bool isEmpty);
    void FireStartPrefixMapping(string prefix, string uri);
  }

  // the component above a ParserEventRelay: the same events under the names of the XML parser's SAX events
  internal interface ParserEventSource {
    void FireConnected(int code, string description);
    void FireConnectionStatus(string frame, int statusCode, string description);
    void FireRedirect(string location, bool[] cancel);
    void FireDisconnected(int code, string description);
    void FireHeader(string field, string value);
    void FireError(int code, string description);
    void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
    void FireStatus(string frame, int statusCode, string description);
    void FireCharacters(byte[] data);
    void FireComment(string text);
    void FireEndElement(string uri, string localName, string name, bool isEmptyTag);
    void FireEndPrefixMapping(string prefix);
    void FireEvalEntity(string name, string[] replacementText);
    void FireIgnorableWhitespace(string whitespace);
    void FireMeta(string rawHtml);
    void FirePI(string target);
    void FireSpecialSection(string name, string baseUri);
    void FireStartElement(string uri, string localName, string name, bool isEmptyTag);
    void FireStartPrefixMapping(string prefix, string uri);
    void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
    void FireSSLStatus(string message);
  }

  // what the XML / JSON parsers report to the session that feeds them
  internal interface IParserCallbacks {
    void OnStartElement(string ns, string element, string qualifiedName, bool isEmpty);
    void OnEndElement(string ns, string element, string qualifiedName, bool isEmpty);
    void OnStartPrefixMapping(string prefix, string uri);
    void OnEvalEntity(string entity, string[] value);
    void OnSpecialSection(string sectionId, string text);
    void OnStatus(string text);
    void OnWarning(string text);
    void OnError(string text);
    void OnFailure(string text);
  }

  // the HTTP client of the Canada Post calls that go past the XML base (another name of HttpConnection)
  internal sealed class RequestContext : HttpConnection {
    public RequestContext(object owner, object context) : base(owner, context) { }
  }
}
