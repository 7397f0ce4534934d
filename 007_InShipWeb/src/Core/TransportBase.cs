// The socket transport under HttpConnection (missing from the tree), written from HttpConnection's and the engines' calls:
// one TCP connection (System.Net.Sockets) to RemoteHost:RemotePort, TLS through SslStream when the SSL start mode is 1
// (the server certificate is shown to the component's SSLServerAuthentication event), an HTTP CONNECT tunnel when a
// firewall of type 1 is set. Received bytes are handed to ReceiveData(): line by line while an end-of-line marker is set,
// else in blocks of at most the expected count. DoEvents (MA) reads what the server sends; u() reads one line directly.
// A local file (LocalFile) can take the received body. NTLM / Negotiate tokens are Windows sign-in: not available here.
namespace MimeCore {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Net.Security;
  using System.Net.Sockets;
  using System.Security.Authentication;
  using System.Security.Cryptography.X509Certificates;
  using System.Text;

  // progress of one direction (0 = upload, 1 = download): total expected bytes
  internal sealed class TransferProgress {
    public long G;
    public int LM(long count) { return G <= 0 ? 0 : (int)Math.Min(100, count * 100 / G); }
  }

  // how received data is handed on: synchronous read in progress, block size expected
  internal sealed class ReceiveLimits {
    public bool Sync;
    public int Limit;
    public void MT(bool value) { Sync = value; }
    public void Mn(int value) { Limit = value; }
  }

  internal class TransportBase : ITimeoutSettings {
    protected internal FirewallData pr = new FirewallData();
    protected internal int aas;                        // HTTP auth scheme
    protected internal ByteSource aan;                 // upload stream
    protected internal string aao = "";               // attached file to upload
    protected internal long aat;                       // bytes uploaded
    protected internal TransferProgress[] aau = new TransferProgress[] { new TransferProgress(), new TransferProgress() };
    protected internal int aav = 80;                   // remote port
    protected internal EngineException mt;         // error pending for the running action
    protected internal bool sg;                        // system proxy lookup throws on error
    protected internal bool qk;                        // close the upload stream when sent
    protected internal ReceiveLimits pk = new ReceiveLimits();
    protected internal bool sf = true;                 // SSL available
    protected internal string sb = "";                // last line read
    protected internal int oi = 1000;                  // milliseconds per timeout unit
    protected internal string pl = "";                // Windows domain of the user
    protected internal string E = "";                 // LocalFile
    protected internal bool bhe;                       // an error of the running action was already reported
    protected internal object runtimeLicense;          // context handed to the parsers
    protected internal object innerConnection;         // connection this one relays for, if any

    private string remoteHost = "";
    private int sslStartMode = 3;                      // 1 = implicit TLS, 3 = none
    private bool acceptData = true;
    private byte[] eol = LicenseChecker.mm;
    private bool lineMode = true;
    private int maxLineLength = 2048;
    private int inBufferSize = 65536, outBufferSize = 65536;
    private bool preferIPv6;
    private string servicePrincipal = "";
    private string localHost = "";
    private bool aborted;
    private TcpClient client;
    private Stream stream;
    private bool remoteClosed;
    private readonly List<byte> received = new List<byte>();
    private FileStream localFile;
    private long bytesSent, bytesReceived;

    public TransportBase(object owner, object context) : base(owner, context) { runtimeLicense = mw; }

    // ---- connection ----
    public void EE(string host) { remoteHost = host ?? ""; }
    public void EL(int port) { aav = port; }
    public new int MI() { return sslStartMode; }
    public void MI(int mode) { sslStartMode = mode; }
    public void Mv(bool ipv6) { preferIPv6 = ipv6; }
    public string MH() { return servicePrincipal; }
    public int MC() { return sslStartMode == 1 ? 1 : 0; }
    public bool EC() { return client != null && !remoteClosed || received.Count > 0 && client != null; }
    public void EC(bool value) { acceptData = value; }
    public bool EO() { return acceptData; }
    public void EO(byte[] value) { eol = value ?? LicenseChecker.mj; }
    public void My(bool value) { lineMode = value; }
    public int Mu() { return maxLineLength; }
    public int Eq() { return inBufferSize; }
    public void EI(int size) { inBufferSize = size; }
    public void EK(int size) { outBufferSize = size; }
    public void EF(bool connected) { if (connected) { if (client == null) EP(); } else Close(); }
    public bool GetConnected() { return EC(); }
    public void SetConnected(bool value) { EF(value); }
    public string GetLocalHost() { return localHost; }
    public void SetLocalHost(string host) { localHost = host ?? ""; }
    public string GetLocalFile() { return Ej(); }
    public void SetLocalFile(string file) { Lq(file); }
    public FirewallData GetFirewall() { return pr; }
    public void SetFirewall(FirewallData value) { pr = value ?? new FirewallData(); }
    // TLS: the server certificate to accept whatever its chain, the client certificate, the certificate the server showed
    private CertificateData sslAcceptServerCert = new CertificateData(), sslCert = new CertificateData(), sslServerCert = new CertificateData();
    public CertificateData GetSslAcceptServerCert() { return sslAcceptServerCert; }
    public void SetSslAcceptServerCert(CertificateData value) { sslAcceptServerCert = value ?? new CertificateData(); }
    public CertificateData GetSslCert() { return sslCert; }
    public void SetSslCert(CertificateData value) { sslCert = value ?? new CertificateData(); }
    public CertificateData GetSslServerCert() { return sslServerCert; }

    // connect to the remote host (through the firewall tunnel when one is set), TLS when asked
    public void EP() {
      Close();
      aborted = false;
      remoteClosed = false;
      received.Clear();
      bool tunnel = pr != null && pr.Z() != 0 && pr.S().Length > 0;
      string host = tunnel ? pr.S() : remoteHost;
      int port = tunnel ? pr.w() : aav;
      if (host.Length == 0) throw new EngineException(103, "No remote host specified.");
      int timeoutMs = Math.Max(1, GetTimeout()) * oi;
      try {
        client = new TcpClient(preferIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
        if (localHost.Length > 0) client.Client.Bind(new System.Net.IPEndPoint(System.Net.Dns.GetHostAddresses(localHost)[0], 0));
        IAsyncResult pending = client.BeginConnect(host, port, null, null);
        if (!pending.AsyncWaitHandle.WaitOne(timeoutMs)) { Close(); throw new EngineException(301, "Timeout while connecting to " + host + "."); }
        client.EndConnect(pending);
        client.ReceiveBufferSize = inBufferSize;
        client.SendBufferSize = outBufferSize;
        client.NoDelay = true;
        stream = client.GetStream();
        stream.ReadTimeout = timeoutMs;
        stream.WriteTimeout = timeoutMs;
        if (tunnel) OpenTunnel();
        RaiseConnected(remoteHost, 0, "OK", "");
        if (sslStartMode == 1) StartTls();
      }
      catch (SocketException ex) { Close(); throw new EngineException(ex, 100 + (ex.ErrorCode % 100 + 100) % 100, "Cannot connect to " + host + ":" + port + ": " + ex.Message); }
      catch (IOException ex) { Close(); throw new EngineException(ex, 101, "Connection to " + host + " failed: " + ex.Message); }
    }

    private void OpenTunnel() {
      pr.Connecting = true;
      try {
        string target = remoteHost + ":" + aav;
        StringBuilder request = new StringBuilder("CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n");
        if (pr.MG().Length > 0) request.Append("Proxy-Authorization: Basic " + TextHelper.Encode(1, pr.MG() + ":" + pr.P()) + "\r\n");
        request.Append("\r\n");
        WriteRaw(Encoding.ASCII.GetBytes(request.ToString()), 0, request.Length);
        string status = ReadLine();
        while (ReadLine().Length > 0) { }
        string[] parts = status.Split(' ');
        if (parts.Length < 2 || !parts[1].StartsWith("2")) { Close(); throw new EngineException(118, "Firewall error: " + status); }
      }
      finally { pr.Connecting = false; }
    }

    private void StartTls() {
      SslStream tls = new SslStream(stream, false, ValidateServerCertificate);
      try {
        X509CertificateCollection own = sslCert.Encoded.Length == 0 ? null : new X509CertificateCollection(new X509Certificate[] { new X509Certificate2(sslCert.Encoded) });
        tls.AuthenticateAsClient(remoteHost, own, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
      }
      catch (AuthenticationException ex) { Close(); throw new EngineException(ex, 270, "SSL handshake failed: " + ex.Message); }
      stream = tls;
      FireSSLStatus("SSL negotiated with " + tls.SslProtocol);
    }

    private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) {
      bool[] accept = new bool[] { errors == SslPolicyErrors.None };
      if (certificate != null) {
        sslServerCert = new CertificateData(certificate.GetRawCertData());
        if (sslAcceptServerCert.Encoded.Length > 0) accept[0] = accept[0] || System.Linq.Enumerable.SequenceEqual(sslAcceptServerCert.Encoded, sslServerCert.Encoded);
        FireSSLServerAuthentication(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer,
          errors == SslPolicyErrors.None ? "OK" : errors.ToString(), accept);
      }
      return accept[0];
    }

    // close the connection
    public void r(bool graceful, bool notify) {
      if (graceful && stream != null) { try { stream.Flush(); } catch (IOException) { } }
      Close();
    }
    private void Close() {
      if (stream != null) { try { stream.Close(); } catch (IOException) { } }
      if (client != null) client.Close();
      stream = null;
      client = null;
      remoteClosed = true;
    }
    public override void Release(bool disposing) { Close(); LG(); base.Release(disposing); }
    public virtual void Abort() { aborted = true; Close(); }
    public void Ex(bool holdBack) { if (client != null) client.NoDelay = !holdBack; if (!holdBack) Mr(); }
    public void Mr() { if (stream != null) { try { stream.Flush(); } catch (IOException) { } } }

    // ---- sending ----
    public void I(byte[] data, int mode) { L(data, 0, data.Length, mode); }
    public void I(string text, int mode) { I(HeaderCodec.MM(text), mode); }
    public void L(byte[] data, int offset, int count, int mode) {
      if (stream == null) throw new EngineException(107, "Not connected.");
      WriteRaw(data, offset, count);
      bytesSent += count;
      if (mode == 2) { aat += count; q(0, aat, data, offset, count); }
      else RaiseBytes(0, TextHelper.CopyRange(data, offset, count));
    }
    private void WriteRaw(byte[] data, int offset, int count) {
      try { stream.Write(data, offset, count); }
      catch (IOException ex) { Close(); throw new EngineException(ex, 102, "Cannot send data: " + ex.Message); }
    }
    public void q(int direction, long count, byte[] data, int offset, int length) { RaiseData(direction, count, TextHelper.CopyRange(data, offset, length)); }
    // bytes still to come from the upload stream or attached file
    public long EZ() {
      if (aan != null) return aan.CanSeek ? aan.Length - aan.Position : 0;
      if (aao != null && aao.Length > 0 && File.Exists(aao)) return new FileInfo(aao).Length;
      return 0;
    }

    // ---- receiving ----
    private bool Fill() {
      if (stream == null || remoteClosed && client == null) return false;
      byte[] buffer = new byte[Math.Max(4096, Math.Min(inBufferSize, 65536))];
      int read;
      try { read = stream.Read(buffer, 0, buffer.Length); }
      catch (IOException ex) {
        if (aborted) throw new EngineException(ex, 302, "Interrupted.");
        Close();
        throw new EngineException(ex, 301, "Timeout or connection error while receiving: " + ex.Message);
      }
      catch (ObjectDisposedException) { Close(); return false; }
      if (read <= 0) { Close(); return false; }
      bytesReceived += read;
      for (int i = 0; i < read; i++) received.Add(buffer[i]);
      return true;
    }

    private int IndexOf(byte[] marker) {
      for (int i = 0; i + marker.Length <= received.Count; i++) {
        int k = 0;
        while (k < marker.Length && received[i + k] == marker[k]) k++;
        if (k == marker.Length) return i;
      }
      return -1;
    }
    private byte[] Take(int count, int skip) {
      byte[] data = received.GetRange(0, count).ToArray();
      received.RemoveRange(0, count + skip);
      return data;
    }

    // one line (without its end marker) read directly from the connection
    private string ReadLine() {
      int at;
      while ((at = IndexOf(LicenseChecker.mm)) < 0) {
        if (received.Count > maxLineLength) { at = received.Count; break; }
        if (!Fill()) { at = received.Count; break; }
      }
      bool marked = at + 2 <= received.Count && IndexOf(LicenseChecker.mm) == at;
      return Encoding.GetEncoding("ISO-8859-1").GetString(Take(at, marked ? 2 : 0));
    }
    public string u(int mode, int maxLength) {
      if (received.Count == 0 && stream == null) throw new EngineException(107, "Not connected.");
      sb = ReadLine();
      if (sb.Length > maxLength) sb = sb.Substring(0, maxLength);
      return sb;
    }

    // DoEvents: hands what has arrived to ReceiveData, reading from the connection when nothing is waiting
    public override void MA() {
      if (!acceptData) { base.MA(); return; }
      if (!Dispatch()) {
        if (!Fill()) {
          if (received.Count > 0 && acceptData) { ReceiveData(Take(received.Count, 0), eol.Length > 0); }
          return;
        }
        Dispatch();
      }
    }
    private bool Dispatch() {
      bool any = false;
      while (acceptData && received.Count > 0) {
        if (eol.Length > 0) {
          int at = IndexOf(eol);
          if (at < 0) {
            if (received.Count <= maxLineLength) break;
            at = received.Count;
            ReceiveData(Take(at, 0), true);
          }
          else ReceiveData(Take(at, eol.Length), true);
        }
        else {
          int count = pk.Limit > 0 ? Math.Min(pk.Limit, received.Count) : Math.Min(inBufferSize, received.Count);
          ReceiveData(Take(count, 0), false);
        }
        any = true;
      }
      return any;
    }
    public virtual void ReceiveData(byte[] data, bool lineMode) {
      received.InsertRange(0, data);
      if (lineMode) received.InsertRange(data.Length, eol);
      acceptData = false;
    }

    public string GetAttachedFile() { return aao; }
    public void SetAttachedFile(string file) { aao = file ?? ""; }

    // ---- the local file that takes the received body ----
    public string Ej() { return E; }
    public void Lq(string file) { E = file ?? ""; }
    public bool Ew() { return E != null && E.Length > 0; }
    public void LH(long offset) {
      LG();
      try {
        localFile = new FileStream(E, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
        localFile.Seek(offset, SeekOrigin.Begin);
      }
      catch (IOException ex) { throw new EngineException(ex, 118, "Cannot open LocalFile: " + ex.Message); }
      catch (UnauthorizedAccessException ex) { throw new EngineException(ex, 118, "Cannot open LocalFile: " + ex.Message); }
    }
    public void C(byte[] data, int offset, int count, byte[] trailer) {
      if (localFile == null) LH(0);
      try {
        localFile.Write(data, offset, count);
        if (trailer != null && trailer.Length > 0) localFile.Write(trailer, 0, trailer.Length);
      }
      catch (IOException ex) { throw new EngineException(ex, 118, "Cannot write LocalFile: " + ex.Message); }
    }
    public void LG() { if (localFile != null) { localFile.Close(); localFile = null; } }

    // ---- errors of the running action ----
    public void ES() { aat = 0; aau[0].G = 0; aau[1].G = 0; mt = null; bhe = false; }
    public new void w(EngineException error) {
      if (error == null) { mt = null; return; }
      if (mt == null) mt = error;
      bhe = true;
      RaiseError(error.v(), error.y());
    }
    public void K() { EngineException error = mt; if (error != null) { mt = null; throw error; } }
    // NTLM / Negotiate tokens come from Windows sign-in, which this build does not have
    public string u(string mechanism, string user, string password, string host, string challenge) {
      throw new EngineException(160, mechanism + " authentication is not available: no Windows security provider.");
    }
    // header lines as sent: each ends with CRLF
    public static string Ly(string headers) {
      if (string.IsNullOrEmpty(headers)) return "";
      string text = headers.Replace("\r\n", "\n").Replace("\n", "\r\n");
      return text.EndsWith("\r\n") ? text : text + "\r\n";
    }

    // ---- events (HttpConnection and the sessions above report them to their component) ----
    public virtual void RaiseError(int code, string message) { ReportError(code, message); }
    public virtual void RaiseConnected(string text, int code, string description, string detail) { System.Diagnostics.Trace.WriteLine("connected " + text + ": " + description); }
    public virtual void RaiseLog(int level, string message) { System.Diagnostics.Trace.WriteLine(message); }
    public virtual void RaiseState(int direction) { System.Diagnostics.Trace.WriteLine((direction == 0 ? "sending" : "receiving") + " started"); }
    public virtual void RaiseData(int direction, long count, byte[] data) { aau[direction & 1].G = Math.Max(aau[direction & 1].G, count); }
    public virtual void RaiseBytes(int direction, byte[] data) { RaiseData(direction, direction == 0 ? bytesSent : bytesReceived, data); }
    public virtual void RaiseCode(int direction) { System.Diagnostics.Trace.WriteLine((direction == 0 ? "sent" : "received") + " " + (direction == 0 ? bytesSent : bytesReceived) + " bytes"); }
    public virtual void Append(int code, string message) { System.Diagnostics.Trace.WriteLine(code + ": " + message); }
    public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      IComponentEvents sink = owner as IComponentEvents;
      if (sink != null) sink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }
    public virtual void FireSSLStatus(string message) {
      IComponentEvents sink = owner as IComponentEvents;
      if (sink != null) sink.FireSSLStatus(message);
    }

    // ---- settings ----
    protected internal override string ResolveValue(FieldReader option) { return GetSetting(option); }
    protected internal virtual string GetSetting(FieldReader setting) {
      if (setting.A("KerberosSPN")) { if (setting.y()) return servicePrincipal; servicePrincipal = setting.d(); return ""; }
      if (setting.A("LocalHost")) { if (setting.y()) return localHost; localHost = setting.d(); return ""; }
      if (setting.A("MaxLineLength")) { if (setting.y()) return maxLineLength.ToString(CultureInfo.InvariantCulture); maxLineLength = setting.K(); return ""; }
      if (setting.A("InBufferSize")) { if (setting.y()) return inBufferSize.ToString(CultureInfo.InvariantCulture); EI(setting.K()); return ""; }
      if (setting.A("OutBufferSize")) { if (setting.y()) return outBufferSize.ToString(CultureInfo.InvariantCulture); EK(setting.K()); return ""; }
      return base.ResolveValue(setting);
    }
  }
}
