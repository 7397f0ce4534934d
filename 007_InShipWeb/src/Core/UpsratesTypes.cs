// Upsrates satellites missing from the tree, on the pattern of the other components (Uspsrates): the UPSAccount wrapper
// over the engine's credential record, the licence provider (id 31; no key is made or accepted), the exception and the
// four event args.
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  /// <summary>Login information for UPS (access key, user id, password, account number, server URL).</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class UPSAccount : ICloneable {
    private CookieEntry obj;
    public UPSAccount() { obj = new CookieEntry(); }
    internal UPSAccount(CookieEntry obj) { this.obj = obj; }
    internal CookieEntry Unwrap() { return obj; }
    [DefaultValue("")] public string AccessKey { get { return obj.GetName(); } set { obj.SetName(value); } }
    [DefaultValue("")] public string UserId { get { return obj.GetExpires(); } set { obj.SetExpires(value); } }
    [DefaultValue("")] public string Password { get { return obj.GetDomain(); } set { obj.SetDomain(value); } }
    [DefaultValue("")] public string AccountNumber { get { return obj.GetValue(); } set { obj.SetValue(value); } }
    [DefaultValue("")] public string Server { get { return obj.GetCookiePath(); } set { obj.SetCookiePath(value); } }
    public object Clone() { return new UPSAccount((CookieEntry)obj.Clone()); }
  }

  internal sealed class UpsratesExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int ctxIdx = 0;
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string savedKey = null;
        try { savedKey = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
        if (null != savedKey) {
          ((Upsrates)instance).RuntimeLicense = savedKey;
          return new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        }
      }
      string licenseKey = null;
      try { licenseKey = LicenseHelper.GetLicensingInfo(31, type, ref ctxIdx); } catch (Exception) { }
      if (null != licenseKey) context.SetSavedLicenseKey(type, licenseKey);
      return new LicenseBlob(null);
    }
  }

  [Serializable]
  public class InShipUpsratesException : InShipException {
    public InShipUpsratesException() : base() { }
    public InShipUpsratesException(string msg) : base(msg) { }
    public InShipUpsratesException(string msg, Exception e) : base(msg, e) { }
    protected InShipUpsratesException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipUpsratesException(EngineException e) : base(e) { }
  }

  public class UpsratesErrorEventArgs : EventArgs {
    internal string Charset = null;
    public int ErrorCode { get { return _ErrorCode; } }
    internal int _ErrorCode = 0;
    public string Description { get { return _Description; } }
    internal string _Description = null;
  }

  public class UpsratesNotificationEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }

  public class UpsratesSSLServerAuthenticationEventArgs : EventArgs {
    internal string Charset = null;
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    public string CertEncoded { get { return TextDecoder.x(CertEncodedB, Charset); } }
    internal byte[] _CertEncodedB = null;
    public string CertSubject { get { return _CertSubject; } }
    internal string _CertSubject = null;
    public string CertIssuer { get { return _CertIssuer; } }
    internal string _CertIssuer = null;
    public string Status { get { return _Status; } }
    internal string _Status = null;
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
    internal bool _Accept = false;
  }

  public class UpsratesSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }
}
