// Upsfreightship satellites missing from the tree, on the pattern of the other components: the exception, the licence
// provider (id 36; no key is made or accepted), the four event args, the About editor and the COD payor enum.
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  [Serializable]
  public class InShipUpsfreightshipException : InShipException {
    public InShipUpsfreightshipException() : base() { }
    public InShipUpsfreightshipException(string msg) : base(msg) { }
    public InShipUpsfreightshipException(string msg, Exception e) : base(msg, e) { }
    protected InShipUpsfreightshipException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipUpsfreightshipException(EngineException e) : base(e) { }
  }

  internal sealed class UpsfreightshipExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int ctxIdx = 0;
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string savedKey = null;
        try { savedKey = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
        if (null != savedKey) {
          ((Upsfreightship)instance).RuntimeLicense = savedKey;
          return new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        }
      }
      string licenseKey = null;
      try { licenseKey = LicenseHelper.GetLicensingInfo(36, type, ref ctxIdx); } catch (Exception) { }
      if (null != licenseKey) context.SetSavedLicenseKey(type, licenseKey);
      return new LicenseBlob(null);
    }
  }

  public class UpsfreightshipErrorEventArgs : EventArgs {
    internal string Charset = null;
    public int ErrorCode { get { return _ErrorCode; } }
    internal int _ErrorCode = 0;
    public string Description { get { return _Description; } }
    internal string _Description = null;
  }

  public class UpsfreightshipNotificationEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }

  public class UpsfreightshipSSLServerAuthenticationEventArgs : EventArgs {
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

  public class UpsfreightshipSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }

  public class AboutUpsfreightshipTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(36, context, provider, value); }
  }

  // COD billing option, as Upsfreightrates' (the engine writes 02 collect / 01 prepaid)
  public enum UpsfreightshipCODPayorTypes { fcodptCollect = 0, fcodptPrepaid = 1 }
}

// The enums of the freight documents (DocumentInfo), with the codes the engine writes: document type (label 30, 10,
// 20, 21; 4 is not requested), labels per page (1, 2, 4), print format (01 laser, 02 thermal), print size (4x6, 4x8,
// 8x11 inches).
namespace nsoftware.InShip {
  public enum TFreightDocumentTypes { ftcLabel = 0, ftcType10 = 1, ftcType20 = 2, ftcType21 = 3, ftcNotRequested = 4 }
  public enum TFreightLabelsPerPages { flppOne = 0, flppTwo = 1, flppFour = 2 }
  public enum TFreightPrintFormats { fpfLaser = 0, fpfThermal = 1 }
  public enum TFreightPrintSizes { fpsSize4X6 = 0, fpsSize4X8 = 1, fpsSize8X11 = 2 }
}
