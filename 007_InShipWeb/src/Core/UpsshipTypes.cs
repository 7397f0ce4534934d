// Upsship satellites missing from the tree, on the pattern of the other components: the exception, the licence provider
// (id 32; no key is made or accepted) and the four event args.
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  [Serializable]
  public class InShipUpsshipException : InShipException {
    public InShipUpsshipException() : base() { }
    public InShipUpsshipException(string msg) : base(msg) { }
    public InShipUpsshipException(string msg, Exception e) : base(msg, e) { }
    protected InShipUpsshipException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipUpsshipException(EngineException e) : base(e) { }
  }

  internal sealed class UpsshipExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int ctxIdx = 0;
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string savedKey = null;
        try { savedKey = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
        if (null != savedKey) {
          ((Upsship)instance).RuntimeLicense = savedKey;
          return new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        }
      }
      string licenseKey = null;
      try { licenseKey = LicenseHelper.GetLicensingInfo(32, type, ref ctxIdx); } catch (Exception) { }
      if (null != licenseKey) context.SetSavedLicenseKey(type, licenseKey);
      return new LicenseBlob(null);
    }
  }

  public class UpsshipErrorEventArgs : EventArgs {
    internal string Charset = null;
    public int ErrorCode { get { return _ErrorCode; } }
    internal int _ErrorCode = 0;
    public string Description { get { return _Description; } }
    internal string _Description = null;
  }

  public class UpsshipNotificationEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }

  public class UpsshipSSLServerAuthenticationEventArgs : EventArgs {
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

  public class UpsshipSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }
}

// The UPS credential record under the names the label engines (ShipmentClient, ShipmentRequestWriter) use, on the
// fields UPSAccount shows.
namespace MimeCore {
  internal sealed partial class CookieEntry {
    public string GetAccessKey() { return GetName(); }
    public string GetUserId() { return GetExpires(); }
    public string GetPassword() { return GetDomain(); }
    public string GetAccountNumber() { return GetValue(); }
    public string FL() { return GetValue(); }
    public string GetServerUrl() { return GetCookiePath(); }
    public void SetServerUrl(string value) { SetCookiePath(value); }
  }
}
