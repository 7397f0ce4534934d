/*
 * Supplies Echeck licenses: at runtime a saved key from the context is stored on the Echeck
 * instance and returned as a ByteLicense; otherwise a key from LicenseKeyStore is saved into the
 * context and an empty ByteLicense is returned.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Drawing.Design;
using System.Web;
using PaymentGateway;
namespace nsoftware.InPay {
internal sealed class EcheckExtraValues : LicenseProvider {
  public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
    int fc = 0;
    ByteLicense lic = null;
    if (null == context)
    {
      return null;
    }
    if (context.UsageMode == LicenseUsageMode.Runtime)
    {
      String rtk = null;
      try { rtk = context.GetSavedLicenseKey(type, null); } catch (SecurityException) {}
      if(rtk != null) {
        lic = new ByteLicense(System.Text.Encoding.Default.GetBytes(rtk + "\0"));
        // The cast throws if instance is not an Echeck, and a null instance fails on the next
        // line's assignment.
        Echeck ctl = (Echeck) instance;
        ctl.RuntimeLicense = rtk;
      }
      if (lic != null) return lic;
    }
    if(lic == null) {
      String rtkn = null;
      try {
        rtkn = LicenseKeyStore.GetRuntimeKey(30, type, ref fc);
      } catch (Exception) {
      }
      if(rtkn != null) {
        context.SetSavedLicenseKey(type, rtkn);
      }
    }
    return new ByteLicense(null);
  }
}

} // end namespace
