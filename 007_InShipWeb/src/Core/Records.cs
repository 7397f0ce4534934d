// Own engine records and base types missing from the tree, with the members their callers use.
namespace MimeCore {
  using System;

  // base of the cloneable engine records (ProxyEntry, Cookie, DomNode ...)
  internal abstract class MimeEntity : ICloneable {
    public abstract object Clone();
  }

  // firewall / tunnel settings used for the connection (type 0 = none, 1 = tunnel, 2 = SOCKS4, 3 = SOCKS5)
  internal sealed class FirewallData : ICloneable {
    public int FirewallType;
    public string Host = "";
    public int Port;
    public string User = "";
    public string Password = "";
    public bool AutoDetect;
    public string TunnelPath = "";
    public bool Connecting;                      // the tunnel is being opened
    public object Clone() { return MemberwiseClone(); }
    public int Z() { return FirewallType; }
    public void Mx(int type) { FirewallType = type; }
    public string S() { return Host; }
    public void ME(string host) { Host = host ?? ""; }
    public bool ME() { return AutoDetect; }
    public int w() { return Port; }
    public void MF(int port) { Port = port; }
    public string MG() { return User; }
    public void MC(string user) { User = user ?? ""; }
    public string P() { return Password; }
    public void ML(string password) { Password = password ?? ""; }
    public void Mu(string path) { TunnelPath = path ?? ""; }
    public bool MM() { return Connecting; }
  }

  // a certificate as the engine keeps it: encoded form, subject, and where it came from
  internal sealed class CertificateData : ICloneable {
    public byte[] Encoded = new byte[0];
    public string Subject = "";
    public string Store = "";
    public int StoreType;
    public string StorePassword = "";
    public CertificateData() { }
    public CertificateData(byte[] encoded) {
      Encoded = encoded ?? new byte[0];
      if (Encoded.Length > 0) {
        try { Subject = new System.Security.Cryptography.X509Certificates.X509Certificate2(Encoded).Subject; } catch (Exception) { }
      }
    }
    public object Clone() { CertificateData c = (CertificateData)MemberwiseClone(); c.Encoded = (byte[])Encoded.Clone(); return c; }
  }

  // argument records of IShipmentService
  internal sealed class NotificationArgs { public int Code; public string Message = ""; }
  internal sealed class PackageInfo { public string Weight = ""; public int PackagingType; }
}

namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;

  /// <summary>Firewall settings of a component connection.</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class Firewall : ICloneable {
    private MimeCore.FirewallData obj;
    public Firewall() { obj = new MimeCore.FirewallData(); }
    public Firewall(int firewallType, string host, int port, string user, string password) : this() {
      obj.FirewallType = firewallType; obj.Host = host ?? ""; obj.Port = port; obj.User = user ?? ""; obj.Password = password ?? "";
    }
    internal Firewall(MimeCore.FirewallData data) { obj = data ?? new MimeCore.FirewallData(); }
    internal MimeCore.FirewallData Unwrap() { return obj; }
    public int FirewallType { get { return obj.FirewallType; } set { obj.FirewallType = value; } }
    public string Host { get { return obj.Host; } set { obj.Host = value ?? ""; } }
    public int Port { get { return obj.Port; } set { obj.Port = value; } }
    public string User { get { return obj.User; } set { obj.User = value ?? ""; } }
    public string Password { get { return obj.Password; } set { obj.Password = value ?? ""; } }
    public bool AutoDetect { get { return obj.AutoDetect; } set { obj.AutoDetect = value; } }
    public object Clone() { return new Firewall((MimeCore.FirewallData)obj.Clone()); }
  }

  /// <summary>HTTP proxy settings of a component connection.</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class Proxy : ICloneable {
    private MimeCore.ProxyEntry obj;
    public Proxy() { obj = new MimeCore.ProxyEntry(); }
    public Proxy(string server, int port) { obj = new MimeCore.ProxyEntry(server, port); }
    public Proxy(string server, int port, string user, string password) { obj = new MimeCore.ProxyEntry(server, port, user, password); }
    internal Proxy(MimeCore.ProxyEntry entry) { obj = entry ?? new MimeCore.ProxyEntry(); }
    internal MimeCore.ProxyEntry Unwrap() { return obj; }
    public string Server { get { return obj.GetHost(); } set { obj.SetHost(value); } }
    public int Port { get { return obj.GetPort(); } set { obj.SetPort(value); } }
    public string User { get { return obj.GetUserName(); } set { obj.SetUserName(value); } }
    public string Password { get { return obj.GetPassword(); } set { obj.SetPassword(value); } }
    public object Clone() { return new Proxy((MimeCore.ProxyEntry)obj.Clone()); }
  }

  /// <summary>An X.509 certificate (SSL client, server and accepted server certificates).</summary>
  public class Certificate : ICloneable {
    private MimeCore.CertificateData obj;
    public Certificate() { obj = new MimeCore.CertificateData(); }
    public Certificate(byte[] encoded) { obj = new MimeCore.CertificateData(encoded); }
    internal Certificate(MimeCore.CertificateData data) { obj = data ?? new MimeCore.CertificateData(); }
    internal MimeCore.CertificateData Unwrap() { return obj; }
    public byte[] Encoded { get { return obj.Encoded; } }
    public string Subject { get { return obj.Subject; } }
    public object Clone() { return new Certificate((MimeCore.CertificateData)obj.Clone()); }
  }
}
