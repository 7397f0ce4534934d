// Fedextrack satellites missing from the tree, on the pattern of the other components: the host interface its engine
// (TrackingClient) reports notifications through, the exception, the licence provider (id 24; no key is made or accepted) and the
// identifier types, numbered as CodeTables.ReferenceTypeName reads them (0 tracking number or door tag ... 16 standard MPS).
namespace MimeCore {
  internal interface IComponentHost : IComponentEvents {
    void FireNotification(string message);
  }
}

namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  public enum FedextrackIdentifierTypes {
    fitTrackingNumberOrDoorTag, fitBillOfLading, fitCODReturnTrackingNumber, fitCustomerAuthorizationNumber,
    fitCustomerReference, fitDepartment, fitFreeFormReference, fitGroundShipmentId, fitGroundMPS, fitInvoice,
    fitPartnerCarrierNumber, fitPartNumber, fitPurchaseOrder, fitReturnMaterialsAuthorization, fitTrackingControlNumber,
    fitShipperReference, fitStandardMPS
  }

  [Serializable]
  public class InShipFedextrackException : InShipException {
    public InShipFedextrackException() : base() { }
    public InShipFedextrackException(string msg) : base(msg) { }
    public InShipFedextrackException(string msg, Exception e) : base(msg, e) { }
    protected InShipFedextrackException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipFedextrackException(EngineException e) : base(e) { }
  }

  internal sealed class FedextrackExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int ctxIdx = 0;
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string savedKey = null;
        try { savedKey = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
        if (null != savedKey) {
          ((Fedextrack)instance).RuntimeLicense = savedKey;
          return new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        }
      }
      string licenseKey = null;
      try { licenseKey = LicenseHelper.GetLicensingInfo(24, type, ref ctxIdx); } catch (Exception) { }
      if (null != licenseKey) context.SetSavedLicenseKey(type, licenseKey);
      return new LicenseBlob(null);
    }
  }

  public class AboutFedextrackTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(24, context, provider, value); }
  }
}
