/*
 * Issues licenses for Fedexaddress through its LicenseProvider attribute. At runtime, a key saved
 * in the context becomes a LicenseBlob and is pushed into the instance's RuntimeLicense. Otherwise
 * a design-time key, when available, is saved into the context and an empty LicenseBlob is
 * returned.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Security;
using System.Security.Permissions;
using MimeCore;

namespace nsoftware.InShip
{
	sealed class FedexaddressExtraValues : LicenseProvider
	{
		public override License GetLicense (LicenseContext context, Type type, Object instance, bool allowExceptions)
		{
			int k = 0;
			MimeCore.LicenseBlob l = null;
			
			// Returning null makes LicenseManager.Validate throw LicenseException.
			if (null == context)
			{
				return null;
			}
			
			// Do NOT use the isDesignMode method because it requires that component be opened in design view.
			if (context.UsageMode == LicenseUsageMode.Runtime)
			{
				String key = null;
				try {key = context.GetSavedLicenseKey(type, null);} catch (SecurityException) {}
				if (key != null)
				{
					l = new MimeCore.LicenseBlob(System.Text.Encoding.Default.GetBytes(key + "\0"));
					((Fedexaddress)instance).RuntimeLicense = key;
				}
				
				if (l != null)
				{
					return l;
				}
			}
			
			if (l == null)
			{
				String key = null;
				try
				{
					key = MimeCore.LicenseHelper.GetDesignTimeKey(20, type, ref k);
				}
				catch (Exception)
				{
				}
				
				if (key != null)
				{
					context.SetSavedLicenseKey(type, key);
				}
			}
			
			return new MimeCore.LicenseBlob(null);
		}
	}
}
