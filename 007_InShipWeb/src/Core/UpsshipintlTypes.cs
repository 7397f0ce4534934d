// Upsshipintl satellites missing from the tree, on the pattern of Upsship: the exception, the licence provider
// (id 33; no key is made or accepted), the four event args and the About editor.
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  [Serializable]
  public class InShipUpsshipintlException : InShipException {
    public InShipUpsshipintlException() : base() { }
    public InShipUpsshipintlException(string msg) : base(msg) { }
    public InShipUpsshipintlException(string msg, Exception e) : base(msg, e) { }
    protected InShipUpsshipintlException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipUpsshipintlException(EngineException e) : base(e) { }
  }

  internal sealed class UpsshipintlExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int ctxIdx = 0;
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string savedKey = null;
        try { savedKey = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
        if (null != savedKey) {
          ((Upsshipintl)instance).RuntimeLicense = savedKey;
          return new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        }
      }
      string licenseKey = null;
      try { licenseKey = LicenseHelper.GetLicensingInfo(33, type, ref ctxIdx); } catch (Exception) { }
      if (null != licenseKey) context.SetSavedLicenseKey(type, licenseKey);
      return new LicenseBlob(null);
    }
  }

  public class UpsshipintlErrorEventArgs : EventArgs {
    internal string Charset = null;
    public int ErrorCode { get { return _ErrorCode; } }
    internal int _ErrorCode = 0;
    public string Description { get { return _Description; } }
    internal string _Description = null;
  }

  public class UpsshipintlNotificationEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }

  public class UpsshipintlSSLServerAuthenticationEventArgs : EventArgs {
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

  public class UpsshipintlSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }

  public class AboutUpsshipintlTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(33, context, provider, value); }
  }
}

// The export licence record (SED / Form 7525-V data) under the names the international label engine and the public
// SEDDetail use, on the fields SEDDetail's constructors fill (point of origin = control number, shipper tax id = entry
// number, entry number = licence code, licence number = importer, licence date = exporter, ECCN = licence number).
namespace MimeCore {
  internal sealed partial class LicenseDetails {
    public string Fu() { return ControlNumber(); }
    public void Fb(string value) { SetControlNumber(value); }
    public string Fr() { return EntryNumber(); }
    public void FI(string value) { SetEntryNumber(value); }
    public string Fq() { return TransportMethod(); }
    public void FK(string value) { SetTransportMethod(value); }
    public void Fu(string value) { SetLicenseNumber(value); }
    public void Fr(string value) { SetLicenseCode(value); }
    public void Fq(int value) { SetExceptionCode(value); }
    public void Fv(bool value) { SetLicensed(value); }
    public void Fy(int value) { SetInBondCode(value); }
    public void FH(string value) { SetExporter(value); }
    public void Fd(string value) { SetImporter(value); }
    public void Fv() { Reset(); }
  }
}
