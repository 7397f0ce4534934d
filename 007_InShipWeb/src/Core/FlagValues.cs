// The XML-over-HTTP base of the carrier engines (missing from the tree; its callers know it as FlagValues, and the
// USPS engines as ServiceBase, see below). It posts the request document to the account's server URL, keeps the reply
// (text, bytes, parsed document in `avi`), reads values from it by path, and holds the connection settings
// (timeout, proxy, firewall, SSL certificates, SSLEnabledProtocols). Also holds the special-service bit values.
// HTTP goes through System.Net.HttpWebRequest.
namespace MimeCore {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Net;
  using System.Text;

  internal class FlagValues : ITimeoutSettings {
    // special-service bits (the order the USPS engine lists them in)
    public const long G = 1L << 0, M = 1L << 1, aud = 1L << 2, L = 1L << 3, F = 1L << 4, x = 1L << 5, C = 1L << 6, O = 1L << 7,
      u = 1L << 8, aue = 1L << 9, auf = 1L << 10, aug = 1L << 11, auh = 1L << 12, aui = 1L << 13, auj = 1L << 14, auk = 1L << 15,
      aum = 1L << 16, aun = 1L << 17, auo = 1L << 18, aup = 1L << 19, auq = 1L << 20, aur = 1L << 21, aus = 1L << 22, aut = 1L << 23,
      auu = 1L << 24, auv = 1L << 25, auw = 1L << 26, aux = 1L << 27, auy = 1L << 28, auz = 1L << 29, ava = 1L << 30, avb = 1L << 31,
      avc = 1L << 32, avd = 1L << 33, ave = 1L << 34, avf = 1L << 35, avg = 1L << 36, avh = 1L << 37, MH = 1L << 38,
      aul = 1L << 39, Md = 1L << 40,
      // UPS shipment options
      Mb = 1L << 41, MI = 1L << 42, MK = 1L << 43, CarbonNeutral = 1L << 44, Mn = 1L << 45, DropoffAtFacility = 1L << 46,
      // Canada Post options
      CollectOnDelivery = 1L << 47, ReturnShipment = 1L << 48, HoldForPickup = 1L << 49, DoNotSafeDrop = 1L << 50;
    // the UPS label engine's names of two of them: print return label (auw, as the international engine tests it) and
    // exchange forward (Mn, written as ExchangeForwardIndicator)
    public const long PrintReturnLabel = auw, ExchangeForward = Mn;

    protected internal HttpSession avi;          // the reply document
    protected internal bool avk = true;          // Overwrite files
    protected internal object mt;                // router owning this engine (Ez* components); null when a component owns it

    private byte[] postData = new byte[0];
    private string contentType = "";
    private byte[] sentRequest = new byte[0];
    private byte[] response = new byte[0];
    private long rangeStart;
    private int statusCode;
    private bool keepAlive;
    private string userAgent = "Shipping Integrator V5 [Build 5512]";
    private int sslEnabledProtocols = 4032;
    private string accept = "";
    private string user = "", password = "";
    private int authScheme;                      // 0 = Basic
    private int followRedirects = 1;             // 0 = never, otherwise follow
    private List<string> extraHeaders = new List<string>();
    private string statusLine = "";
    private FirewallData firewall = new FirewallData();
    private ProxyEntry proxy = new ProxyEntry();
    private CertificateData sslAcceptServerCert = new CertificateData();
    private CertificateData sslCert = new CertificateData();
    private CertificateData sslServerCert = new CertificateData();

    public FlagValues(object owner, object context) : base(owner, context) {
      avi = new HttpSession(null, mw);
    }

    public HttpSession XmlNavigator { get { return avi; } }
    // case-insensitive compare (0 = equal)
    public int CompareText(string a, string b) { return string.Compare(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase); }
    public HttpSession TraceLog { get { return avi; } }

    // ---- request ----
    public void Fr(TextBuffer body) { postData = Encoding.UTF8.GetBytes(body == null ? "" : body.q()); }
    public void Fr(string body) { postData = Encoding.UTF8.GetBytes(body ?? ""); }
    public void Fr(byte[] body) { postData = body ?? new byte[0]; }
    public void SetContentType(string value) { Fq(value); }
    public void SetAccept(string value) { accept = value ?? ""; }
    public void Fn(string value) { SetAccept(value); }
    // HTTP authentication: scheme (0 = Basic), user, password
    public void FK(int scheme) { authScheme = scheme; }
    public void FE(int scheme) { FK(scheme); }
    public void Fd(string value) { user = value ?? ""; }
    public void Fb(string value) { password = value ?? ""; }
    public string LK() { return user; }
    public string Ln() { return password; }
    // an extra request header line "Name: value"
    public void FS(string headerLine) { if (!string.IsNullOrEmpty(headerLine)) extraHeaders.Add(headerLine); }
    public void FZ(int mode) { followRedirects = mode; }
    // status line of the last reply ("HTTP/1.1 200 OK") and its code
    public string LP() { return statusLine; }
    public string LA(string line) { string[] p = (line ?? "").Split(' '); return p.Length > 1 ? p[1] : ""; }
    // lets time pass while waiting for a retry
    public void Mj() { System.Threading.Thread.Sleep(10); }
    public void SetPostData(byte[] data) { postData = data ?? new byte[0]; }
    public void Fq(string value) { contentType = value ?? ""; }
    public void xG(long offset) { rangeStart = offset; response = new byte[0]; statusCode = 0; }
    public void EF(bool value) { keepAlive = value; }
    // clears what the last request left (post data, reply, content type)
    public void EA() { postData = new byte[0]; response = new byte[0]; sentRequest = new byte[0]; contentType = ""; statusCode = 0; rangeStart = 0; }
    public void ES() { EA(); }
    public byte[] Lu() { return sentRequest; }
    public int GetStatusCode() { return statusCode; }

    // POST the post data to url
    public void EZ(string url) { Send("POST", url, postData); }
    // GET url
    public void Ew(string url) { Send("GET", url, null); }

    // the reply
    public string FM() { return TextHelper.BytesToString(response); }
    public byte[] Fv() { return response; }

    protected internal void Send(string method, string url, byte[] body) {
      if (string.IsNullOrEmpty(url)) throw new EngineException(593, "You must specify the Server URL.");
      HttpWebRequest req;
      try { req = (HttpWebRequest)WebRequest.Create(url); }
      catch (Exception ex) { throw new EngineException(ex, 118, "Invalid URL: " + url); }
      ApplySecurityProtocols();
      req.Method = method;
      req.Timeout = GetTimeout() > 0 ? GetTimeout() * 1000 : System.Threading.Timeout.Infinite;
      req.ReadWriteTimeout = req.Timeout;
      req.UserAgent = userAgent;
      req.KeepAlive = keepAlive;
      req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
      req.AllowAutoRedirect = followRedirects != 0;
      if (accept.Length > 0) req.Accept = accept;
      if (user.Length > 0 && authScheme == 0)
        req.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
      foreach (string h in extraHeaders) {
        int c = h.IndexOf(':');
        if (c > 0) req.Headers[h.Substring(0, c).Trim()] = h.Substring(c + 1).Trim();
      }
      if (rangeStart > 0) req.AddRange(rangeStart);
      if (proxy != null && proxy.GetHost().Length > 0) {
        WebProxy wp = new WebProxy(proxy.GetHost(), proxy.GetPort());
        if (proxy.GetUserName().Length > 0) wp.Credentials = new NetworkCredential(proxy.GetUserName(), proxy.GetPassword());
        req.Proxy = wp;
      }
      if (sslCert != null && sslCert.Encoded.Length > 0) {
        try { req.ClientCertificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(sslCert.Encoded, sslCert.StorePassword)); }
        catch (Exception ex) { throw new EngineException(ex, 280, "Cannot load the SSL client certificate: " + ex.Message); }
      }
      sentRequest = body ?? new byte[0];
      response = new byte[0];
      try {
        if (body != null) {
          req.ContentType = contentType.Length > 0 ? contentType : "text/xml; charset=utf-8";
          req.ContentLength = body.Length;
          using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
        }
        using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse()) {
          statusCode = (int)resp.StatusCode;
          statusLine = "HTTP/" + resp.ProtocolVersion + " " + statusCode + " " + resp.StatusDescription;
          response = ReadAll(resp);
        }
      } catch (WebException ex) {
        HttpWebResponse resp = ex.Response as HttpWebResponse;
        if (resp == null) throw new EngineException(ex, 151, "HTTP transport error: " + ex.Message);
        using (resp) {
          statusCode = (int)resp.StatusCode;
          statusLine = "HTTP/" + resp.ProtocolVersion + " " + statusCode + " " + resp.StatusDescription;
          response = ReadAll(resp);
          throw new EngineException(ex, 151, "HTTP protocol error. " + statusCode + " " + resp.StatusDescription + ".");
        }
      }
    }

    private static byte[] ReadAll(HttpWebResponse resp) {
      using (Stream s = resp.GetResponseStream())
      using (MemoryStream ms = new MemoryStream()) {
        if (s != null) s.CopyTo(ms);
        return ms.ToArray();
      }
    }

    // SSLEnabledProtocols bit mask (0x30 SSL3, 0xC0 TLS1.0, 0x300 TLS1.1, 0xC00 TLS1.2)
    private void ApplySecurityProtocols() {
      SecurityProtocolType p = 0;
      if ((sslEnabledProtocols & 0x30) != 0) p |= SecurityProtocolType.Ssl3;
      if ((sslEnabledProtocols & 0xC0) != 0) p |= SecurityProtocolType.Tls;
      if ((sslEnabledProtocols & 0x300) != 0) p |= SecurityProtocolType.Tls11;
      if ((sslEnabledProtocols & 0xC00) != 0) p |= SecurityProtocolType.Tls12;
      if (p != 0) {
        try { ServicePointManager.SecurityProtocol = p; } catch (NotSupportedException) { }
      }
    }

    // ---- reading the reply by path ----
    // value at path, moving the cursor there ("" and the cursor unchanged when the path is not in the reply)
    public string Fv(string path) { if (!avi.LK(path)) return ""; avi.LT(path); return avi.Lb(); }
    // value at basePath + path, "" when it is not there
    public string MO(string basePath, string path) { return Value(avi, Join(basePath, path)); }
    // value of path below basePath indexed (index+1): the (index+1)-th child when basePath ends in "/", else the
    // (index+1)-th element of that name ("…/Rate" -> "…/Rate[2]")
    public string S(string basePath, int index, string path) { return MO((basePath ?? "") + "[" + (index + 1) + "]", path); }
    // the number there
    public int b(string basePath, int index, string path) { return FF(S(basePath, index, path)); }
    // value of the position-th (1-based) child of basePath
    public string MG(string basePath, int position) { return MO(Join(basePath, "[" + position + "]"), ""); }
    // value of child (detail+1) of path below the (index+1)-th child of basePath
    public string T(string basePath, int index, string path, int detail) {
      return MO(Join(Join(Join(basePath, "[" + (index + 1) + "]"), path), "[" + (detail + 1) + "]"), "");
    }
    // value of path below child (detail+1) of child (index+1) of basePath
    public string j(string basePath, int index, int detail, string path) {
      return MO(Join(Join(basePath, "[" + (index + 1) + "]"), "[" + (detail + 1) + "]"), path);
    }
    // appends the XML of the (index+1)-th child of basePath
    public void j(string basePath, TextBuffer target, int index) {
      string p = Join(basePath, "[" + (index + 1) + "]");
      if (index < 0 || !avi.LK(p)) return;
      avi.LT(p);
      target.Append(avi.GetSelectedSource());
    }
    // appends the XML of child (detail) of child (index) of basePath (1-based positions)
    public void I(string basePath, TextBuffer target, int index, int detail) {
      string p = Join(Join(basePath, "[" + index + "]"), "[" + detail + "]");
      if (index <= 0 || detail <= 0 || !avi.LK(p)) return;
      avi.LT(p);
      target.Append(avi.GetSelectedSource());
    }
    // the Candidate elements below basePath, one a line, each as its values joined with ", "
    public void MF(string basePath, TextBuffer target) {
      string listPath = basePath.TrimEnd('/');
      int count = Count(avi, listPath, "Candidate");
      for (int i = 1; i <= count; i++) {
        avi.LT(Join(listPath, "Candidate[" + i + "]"));
        System.Xml.XmlNode node = avi.GetSelectedNode();
        List<string> values = new List<string>();
        foreach (System.Xml.XmlNode leaf in node.SelectNodes(".//*[not(*)]")) if (leaf.InnerText.Trim().Length > 0) values.Add(leaf.InnerText.Trim());
        if (i > 1) target.Append("\r\n");
        target.Append(string.Join(", ", values.ToArray()));
      }
    }
    // the number in a text, rounded to decimals places (0 when it is none)
    public double Z(string value, int decimals) {
      double d;
      if (!double.TryParse((value ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return 0d;
      return Math.Round(d, decimals);
    }
    // a decimal number in thousandths ("2.5" -> 2500), and back into text
    public int Fq(TextBuffer number) { double d; double.TryParse(number.q().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d); return (int)Math.Round(d * 1000); }
    public void ML(int thousandths, TextBuffer target) { target.SetText((thousandths / 1000.0).ToString("0.###", CultureInfo.InvariantCulture)); }
    public void ME(int thousandths, TextBuffer target) { ML(thousandths, target); }
    // sets a text field
    public void w(TextBuffer field, string value) { field.SetText(value); }
    // value of path below child (detail+1) of child (index+1) of basePath (as j)
    public string K(string basePath, int index, int detail, string path) { return j(basePath, index, detail, path); }
    // value of path below child (item+1) of child (detail+1) of child (index+1) of basePath
    public string r(string basePath, int index, int detail, int item, string path) {
      return MO(Join(Join(Join(basePath, "[" + (index + 1) + "]"), "[" + (detail + 1) + "]"), "[" + (item + 1) + "]"), path);
    }
    // number of children called name below the parentPosition-th child of basePath
    public int K(string basePath, string name, int parentPosition) { return Count(avi, Join(basePath, "[" + parentPosition + "]"), name); }
    // number of children called name below basePath
    public int MM(string basePath, string name) { return Count(avi, basePath, name); }
    // position among all children of basePath of the k-th child called name (0 when there is none)
    public int T(string basePath, string name, int k) { return Position(avi, basePath, name, k); }
    // the same below the parentPosition-th child of basePath
    public int d(string basePath, int parentPosition, string name, int k) { return Position(avi, Join(basePath, "[" + parentPosition + "]"), name, k); }

    // the same helpers on another parsed document
    public int n(HttpSession doc, string basePath, string name) { return Count(doc, basePath, name); }
    public int H(HttpSession doc, string basePath, string name, int k) { return Position(doc, basePath, name, k); }
    // the number at path below the (index+1)-th child of basePath
    public int v(HttpSession doc, string basePath, int index, string path) { return FF(Value(doc, Join(Join(basePath, "[" + (index + 1) + "]"), path))); }
    public int y(HttpSession doc, string basePath, string name, int parentPosition) { return Count(doc, Join(basePath, "[" + parentPosition + "]"), name); }
    public int q(HttpSession doc, string basePath, int parentPosition, string name, int k) { return Position(doc, Join(basePath, "[" + parentPosition + "]"), name, k); }
    public string q(HttpSession doc, string basePath, int index, int detail) {
      return Value(doc, Join(Join(basePath, "[" + (index + 1) + "]"), "[" + (detail + 1) + "]"));
    }

    private static string Value(HttpSession doc, string path) {
      if (!doc.LK(path)) return "";
      doc.LT(path);
      return doc.Lb();
    }

    private static int Count(HttpSession doc, string basePath, string name) {
      int n = 0;
      while (doc.LK(Join(basePath, name + "[" + (n + 1) + "]"))) n++;
      return n;
    }

    private static int Position(HttpSession doc, string basePath, string name, int k) {
      if (k <= 0 || !doc.LK(basePath)) return 0;
      doc.LT(basePath);
      int count = doc.LH();
      int seen = 0;
      for (int i = 1; i <= count; i++) {
        doc.LT(Join(basePath, "[" + i + "]"));
        if (doc.Lr() == name || doc.Lq() == name) {
          seen++;
          if (seen == k) return i;
        }
      }
      return 0;
    }

    public HttpSession navigator { get { return avi; } }
    // value at a path whose "%i" is the (0-based) index written 1-based
    public string MC(string path, int index) { return GetIndexedValue(path, index); }
    // writes content (its bytes) to fileName; an existing file is replaced only when Overwrite (avk) is on
    public void Mv(string fileName, TextBuffer content) {
      if (string.IsNullOrEmpty(fileName)) return;
      if (File.Exists(fileName) && !avk) throw new EngineException(301, "File exists and Overwrite is off: " + fileName);
      try { File.WriteAllBytes(fileName, content == null ? new byte[0] : content.GetBytes()); }
      catch (IOException ex) { throw new EngineException(ex, 302, "Cannot write " + fileName + ": " + ex.Message); }
      catch (UnauthorizedAccessException ex) { throw new EngineException(ex, 302, "Cannot write " + fileName + ": " + ex.Message); }
    }
    public int Len(string s) { return s == null ? 0 : s.Length; }
    // the UPS label engine's names of the helpers above
    public int GetLength(string s) { return Lv(s); }
    public double ParseDouble(string value, int decimals) { return Z(value, decimals); }
    public string ReadValue(string path) { return GetXmlValue(path); }
    public string ReadPathValue(string basePath, string path) { return MO(basePath, path); }
    public string ReadIndexedValue(string basePath, int index, string path) { return S(basePath, index, path); }
    public int FindElementIndex(string basePath, string name, int k) { return T(basePath, name, k); }
    public void SaveToFile(string fileName, TextBuffer content) { Mv(fileName, content); }
    public bool Overwrite { get { return avk; } set { avk = value; } }
    // the package tracking number(s) a void request names, as given (trimmed)
    public void BuildTrackingNumbers(TextBuffer target, string trackingNumbers) { target.SetText((trackingNumbers ?? "").Trim()); }
    // value at path ("" when it is not there)
    public string GetXmlValue(string path) { return MO(path, ""); }
    // value at a path whose "%i" is the (0-based) index written 1-based
    public string GetIndexedValue(string path, int index) {
      int i = (path ?? "").IndexOf("%i", StringComparison.Ordinal);
      return GetXmlValue(i < 0 ? path : path.Substring(0, i) + (index + 1) + path.Substring(i + 2));
    }
    public int CountElements(string basePath, string name) { return MM(basePath, name); }
    // path of the n-th (1-based) child of basePath
    public void BuildIndexedPath(string basePath, TextBuffer result, int n) { result.SetText(Join(basePath, "[" + n + "]")); }

    protected internal static string Join(string a, string b) {
      a = a ?? ""; b = b ?? "";
      if (a.Length == 0) return b;
      if (b.Length == 0) return a;
      if (a.EndsWith("/")) return b.StartsWith("/") ? a + b.Substring(1) : a + b;
      return b.StartsWith("/") ? a + b : a + "/" + b;
    }

    // ---- connection settings ----
    public FirewallData Mw() { return firewall; }
    public void Mw(FirewallData value) { firewall = value ?? new FirewallData(); }
    public FirewallData GetFirewall() { return Mw(); }
    public void SetFirewall(FirewallData value) { Mw(value); }
    public ProxyEntry LO() { return proxy; }
    public void Fx(ProxyEntry value) { proxy = value ?? new ProxyEntry(); }
    public ProxyEntry GetProxy() { return LO(); }
    public void SetProxy(ProxyEntry value) { Fx(value); }
    public CertificateData MT() { return sslAcceptServerCert; }
    public void Mj(CertificateData value) { sslAcceptServerCert = value ?? new CertificateData(); }
    public CertificateData GetSSLAcceptServerCert() { return MT(); }
    public void SetSSLAcceptServerCert(CertificateData value) { Mj(value); }
    public CertificateData GetSslAcceptServerCert() { return MT(); }
    public void SetSslAcceptServerCert(CertificateData value) { Mj(value); }
    public CertificateData ME() { return sslCert; }
    public void MC(CertificateData value) { sslCert = value ?? new CertificateData(); }
    public CertificateData GetSSLCert() { return ME(); }
    public void SetSSLCert(CertificateData value) { MC(value); }
    public CertificateData GetSslCert() { return ME(); }
    public void SetSslCert(CertificateData value) { MC(value); }
    public CertificateData MA() { return sslServerCert; }
    public CertificateData GetSSLServerCert() { return MA(); }
    public CertificateData GetSslServerCert() { return MA(); }
    // the accessor names the freight rate and Canada Post components call
    public FirewallData get_FirewallPdk() { return Mw(); }
    public void set_FirewallPdk(FirewallData value) { Mw(value); }
    public FirewallData get_Firewall() { return Mw(); }
    public void set_Firewall(FirewallData value) { Mw(value); }
    public ProxyEntry get_ProxyPdk() { return LO(); }
    public void set_ProxyPdk(ProxyEntry value) { Fx(value); }
    public ProxyEntry get_Proxy() { return LO(); }
    public void set_Proxy(ProxyEntry value) { Fx(value); }
    public CertificateData get_SSLAcceptServerCertM() { return MT(); }
    public void set_SSLAcceptServerCertM(CertificateData value) { Mj(value); }
    public CertificateData get_SSLAcceptServerCert() { return MT(); }
    public void set_SSLAcceptServerCert(CertificateData value) { Mj(value); }
    public CertificateData get_SSLCert() { return ME(); }
    public void set_SSLCert(CertificateData value) { MC(value); }
    public CertificateData get_SSLServerCertM() { return MA(); }
    public CertificateData get_SSLServerCert() { return MA(); }

    // ---- Config ----
    protected internal override string GetOptionValue(FieldReader option) { return ProcessRequest(option); }

    protected internal virtual string ProcessRequest(FieldReader option) { return Resolve(option); }

    protected internal virtual string Resolve(FieldReader option) { return ProcessOption(option); }

    protected internal virtual string ProcessOption(FieldReader option) {
      if (option.A("SSLEnabledProtocols")) {
        if (option.y()) return sslEnabledProtocols.ToString(CultureInfo.InvariantCulture);
        sslEnabledProtocols = option.K();
        return "";
      }
      if (option.A("UserAgent")) {
        if (option.y()) return userAgent;
        userAgent = option.d();
        return "";
      }
      if (option.A("KeepAlive")) {
        if (option.y()) return keepAlive ? "True" : "False";
        keepAlive = option.I();
        return "";
      }
      return base.GetOptionValue(option);
    }
  }

  // The USPS engines' name for the same base (form-field web APIs): I(name, value) adds a form field, Lr(url) posts the
  // fields, Lb(0) clears them; the text helpers of LicenseChecker are reached by casting, as the callers do.
  internal class ServiceBase : FlagValues {
    private List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

    public ServiceBase(object owner, object context) : base(owner, context) { }

    // keeps the first count form fields
    public void Lb(int count) { if (count < fields.Count) fields.RemoveRange(count, fields.Count - count); }
    public new void I(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value ?? "")); }
    // posts the form fields to url
    public new void Lr(string url) {
      StringBuilder sb = new StringBuilder();
      foreach (KeyValuePair<string, string> f in fields) {
        if (sb.Length > 0) sb.Append('&');
        sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
      }
      Fq("application/x-www-form-urlencoded");
      Send("POST", url, Encoding.UTF8.GetBytes(sb.ToString()));
    }
    // ends the exchange: keepAlive keeps the connection, keepFields keeps the form fields for another request
    public void r(bool keepAliveAfter, bool keepFields) {
      EF(keepAliveAfter);
      if (!keepFields) fields.Clear();
    }
  }
}
