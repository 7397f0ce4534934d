/*
 * Supplies licenses for Uspsaddress, following the same flow as UpstrackExtraValues but with the
 * constant 40. A saved runtime key is copied into the instance. Otherwise a key found through
 * LicenseHelper is saved into the context and an empty LicenseBlob is returned. Null comes back
 * only for a null context.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace nsoftware.InShip {
	internal sealed class UspsaddressExtraValues : LicenseProvider {
		

		[PermissionSet(SecurityAction.Demand, Unrestricted = true)]
		public override License GetLicense(LicenseContext context, Type type, object instance, 
			bool allowExceptions) {
			License license = null;

			if (null == context) {
				return null;
			}

			if (LicenseUsageMode.Runtime == context.UsageMode) {
				string key = null;
				try {
					key = context.GetSavedLicenseKey(type, null);
				} catch (System.Security.SecurityException) {
				        // Can happen when running custom security, no problem.
				}
				if (key != null) {
					// The key is encoded with Encoding.Default and given a trailing NUL, so a key
					// "AB" becomes three bytes.
					license = new MimeCore.LicenseBlob(System.Text.Encoding.Default.GetBytes(key+"\0"));
					Uspsaddress c = (Uspsaddress)instance;
					c.RuntimeLicense = key;
					return license;
				}
			}
			
			if (null == license) {
				string key = null;
				int flags = 0;
				try {
					key = MimeCore.LicenseHelper.GetRuntimeLicense(40, type, ref flags);
				} catch (System.Exception) {
				        // ignore
				}
				if (key != null) {
					context.SetSavedLicenseKey(type, key);
				}
			}
			return new MimeCore.LicenseBlob(null);
		}
		
	}
}
