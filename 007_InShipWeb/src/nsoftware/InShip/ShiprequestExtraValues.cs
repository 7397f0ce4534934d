/*
 * At runtime, a key saved in the license context is wrapped in a license blob and copied onto the
 * Shiprequest control. Otherwise a key from a helper is saved to the context and an empty blob is
 * returned.
 */
using System;
using System.Security;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;

namespace nsoftware.InShip {
internal sealed class ShiprequestExtraValues : LicenseProvider {
  public override License GetLicense(LicenseContext context, Type type, Object instance, bool allowExceptions) {
    int r = 0;
    MimeCore.LicenseBlob licFile = null;
    // A null context yields no license at all, not even an empty blob.
    if (null == context) return null;
    if (context.UsageMode == LicenseUsageMode.Runtime) {
      String key = null;
      // A security failure is swallowed, so the key stays null and the fallback path runs.
      try { key = context.GetSavedLicenseKey(type, null); }
      catch (SecurityException) { }
      if (key != null) {
        // The key gets a trailing null character before conversion with the system default
        // encoding.
        licFile = new MimeCore.LicenseBlob(Encoding.Default.GetBytes(key + "\0"));
        // The cast is unchecked, so the instance must be a Shiprequest.
        Shiprequest ctrl = (Shiprequest) instance;
        ctrl.RuntimeLicense = key;
      }
      if (licFile != null) return licFile;
    }
    if (licFile == null) {
      String key = null;
      try { key = MimeCore.LicenseHelper.E(50, type, ref r); }
      catch (Exception) { }
      if (key != null) context.SetSavedLicenseKey(type, key);
    }
    // This is reached at design time or when no saved key exists.
    return new MimeCore.LicenseBlob(null);
  }
}
[System.Runtime.InteropServices.ComVisible(false)]
public class AboutShiprequestTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return base.OpenProductPage(50, context, provider, value); }
}
}
