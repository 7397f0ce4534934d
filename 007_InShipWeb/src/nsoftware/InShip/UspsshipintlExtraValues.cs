/*
 * License provider and About editor for the Uspsshipintl component. At runtime, GetLicense first
 * looks for a license key saved in the context; if one is found, it copies the key into the
 * component's RuntimeLicense and returns a blob made from it. Otherwise it asks LicenseHelper for
 * a key, saves any result into the context, and returns an empty blob.
 */
namespace nsoftware.InShip {
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using MimeCore;
internal sealed class UspsshipintlExtraValues : LicenseProvider {
  public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
    int retcode = 0;
    LicenseBlob lic = null;
    if (null == context)
      return null;
    if (context.UsageMode == LicenseUsageMode.Runtime) {
      string lk = null;
      try {
        lk = context.GetSavedLicenseKey(type, null);
      }
      catch (SecurityException) {}
      if (null != lk) {
        // The key is encoded with the system default code page, with a NUL character appended.
        lic = new LicenseBlob(Encoding.Default.GetBytes(lk + "" + '\0'));
        Uspsshipintl c = (Uspsshipintl)instance;
        c.RuntimeLicense = lk;
      }
      if (null != lic)
        return lic;
    }
    if (null == lic) {
      string key = null;
      try {
        key = LicenseHelper.E(43,type,ref retcode);
      }
      catch(Exception) {}
      if (null != key)
        context.SetSavedLicenseKey(type, key);
    }
    return new LicenseBlob(null);
  }
}
[ComVisible(false)]
public class AboutUspsshipintlTypeEditor : ProductLinkEditor {
  public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
    return OpenProductPage(43, context, provider, value);
  }
}
}
