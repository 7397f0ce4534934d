// Upsfreightrates satellites missing from the tree (the tree's UpsfreightratesExtraValues in UpsfreightratesEventArgs.cs is
// no LicenseProvider and stays out with that file): the licence provider (id 35; no key is made or accepted), the About
// editor and the enums, with the codes the engine writes (service 308/309, COD billing 02 collect / 01 prepaid, COD
// funds as Upsfreightship's).
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  internal sealed class UpsfreightratesExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int ctxIdx = 0;
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string savedKey = null;
        try { savedKey = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
        if (null != savedKey) {
          ((Upsfreightrates)instance).RuntimeLicense = savedKey;
          return new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        }
      }
      string licenseKey = null;
      try { licenseKey = LicenseHelper.GetLicensingInfo(35, type, ref ctxIdx); } catch (Exception) { }
      if (null != licenseKey) context.SetSavedLicenseKey(type, licenseKey);
      return new LicenseBlob(null);
    }
  }

  public class AboutUpsfreightratesTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(35, context, provider, value); }
  }

  public enum UpsfreightratesRequestedServices { stUPSFreight = 0, stUPSFreightGuaranteed = 1 }
  public enum UpsfreightratesCODPayorTypes { fcodptCollect = 0, fcodptPrepaid = 1 }
  public enum UpsfreightratesCODTypes { fcodtsCertifiedCheck = 0, fcodtsCash = 1, fcodtsCompanyCheck = 2 }
}
