// Fedexfreightrates satellites missing from the tree, on the pattern of Fedexrates: the licence provider (id 26; no key is
// made or accepted), the About editor, and the enums numbered as ShipEnumLabels (MimeCore.cs) turns them into FedEx codes
// (PaymentMethodName, PickupTypeName, FormatAccountType, RecourseName, ConditionName, ContactRoleName).
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  public enum FedexfreightratesCODTypes { codtAny = 0, codtCash = 1, codtGuaranteedFunds = 2, codtCompanyCheck = 3, codtPersonalCheck = 4 }
  public enum FedexfreightratesDropoffTypes { dtRegularPickup = 0, dtRequestCourier = 1, dtDropBox = 2, dtBusinessServiceCenter = 3, dtStation = 4 }
  public enum FedexfreightratesRateTypes { rtList = 0, rtAccount = 1, rtPreferred = 2 }
  public enum TCollectTermsTypes { fctStandard = 0, fctNonRecourseShipperSigned = 1 }
  public enum TLiabilityCoverageTypes { lctNew = 0, lctUsedOrReconditioned = 1 }
  public enum TFreightShipmentRoles { fsrShipper = 0, fsrConsignee = 1 }

  internal sealed class FedexfreightratesExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int ctxIdx = 0;
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime) {
        string savedKey = null;
        try { savedKey = context.GetSavedLicenseKey(type, null); } catch (System.Security.SecurityException) { }
        if (null != savedKey) {
          ((Fedexfreightrates)instance).RuntimeLicense = savedKey;
          return new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        }
      }
      string licenseKey = null;
      try { licenseKey = LicenseHelper.GetLicensingInfo(26, type, ref ctxIdx); } catch (Exception) { }
      if (null != licenseKey) context.SetSavedLicenseKey(type, licenseKey);
      return new LicenseBlob(null);
    }
  }

  public class AboutFedexfreightratesTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(26, context, provider, value); }
  }
}
