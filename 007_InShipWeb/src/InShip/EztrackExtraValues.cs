/*
 * Supplies component-model licenses: at runtime a saved key is copied onto the Eztrack instance
 * and returned wrapped; when none is found, a key from LicenseHelper is saved into the context and
 * an empty blob is returned.
 */
namespace nsoftware.InShip {
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Design;
	using MimeCore;
	using System.Web;
	using System.Web.UI;
	using System.Resources;
	using System.Security.Permissions;
	using System.Text;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	internal sealed class EztrackExtraValues : LicenseProvider {
		public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			int lic_type = 0;
			LicenseBlob lic = null;
			string lic_key = null;
			// Without a context there is nowhere to read or save a key, so no license is returned.
			if (null == context) {
				return null;
			}
			if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				lic_key = null;
				try {
					lic_key = context.GetSavedLicenseKey(type, null);
				} catch (System.Security.SecurityException) { }
				if (lic_key != null) {
					// The key is encoded with the default encoding, with a trailing null byte,
					// before wrapping.
					lic = new LicenseBlob(System.Text.Encoding.Default.GetBytes(lic_key+"\0" ));
					Eztrack ctl = (Eztrack)instance;
					ctl.RuntimeLicense = lic_key;
				}
				if (lic != null) {
					return lic;
				}
			}
			if (lic == null) {
				lic_key = null;
				try {
					lic_key = LicenseHelper.GetRuntimeKey(13, type, ref lic_type);
				}
				catch (Exception ex) { }
				if (lic_key != null) {
					context.SetSavedLicenseKey(type, lic_key);
				}
			}
			return new LicenseBlob(null);
		}
	}
}
