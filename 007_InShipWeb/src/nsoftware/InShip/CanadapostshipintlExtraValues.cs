namespace nsoftware.InShip {
	using System;
	using System.ComponentModel;
	using System.Security;
	using System.Text;
	using Microsoft.Win32;

	/// <summary>
	/// LicenseManager calls GetLicense on this provider when it validates the licensed type.
	/// </summary>
	internal sealed class CanadapostshipintlExtraValues : LicenseProvider {
		#region Implementation of the LicenseProvider interface
		/// <summary>
		/// Creates, or returns a cached, license instance.
		/// </summary>
		/// <param name="context">The buyer's context.</param>
		/// <param name="type">The type of object to license.</param>
		/// <param name="instance">An object to be cast into an instance of the object in <paramref name="type"/>; or <see langword="null"/>.</param>
		/// <param name="allowExceptions">Whether to raise an exception on invalid license.</param>
		/// <returns>A License object.</returns>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			int status = 0;
			MimeCore.LicenseBlob license = null; // our license object
			string licenseKey;
	 		// Returns null without throwing, even when allowExceptions is true.
	 		// LicenseManager.Validate then treats the type as unlicensed.
	 		if (context == null) {
	 			// NULL context (not advised but should be handled)
	 			return null;
	 		}
	 		// Runtime usage mode - LicenseManager.Validate() was called, or a non-VS app
 			if (context.UsageMode == LicenseUsageMode.Runtime) {
	 			licenseKey = null;
	 			// Find saved key in context or resource
	 			try {
	 				// A SecurityException is ignored, so callers without permission fall through
	 				// to the development-key path below.
	 				licenseKey = context.GetSavedLicenseKey(type, null);
	 			} 
				catch (SecurityException)	{
 				}
	 			if (licenseKey != null) {
 					// convert to byte array with null terminator for use in license object
		 			license = new MimeCore.LicenseBlob(Encoding.Default.GetBytes(licenseKey + "\0"));
	 		
 					// Make sure our instance of the component has the license string
		 			Canadapostshipintl comp = (Canadapostshipintl)instance;
				
					comp.RuntimeLicense = licenseKey;
		 		}	
				
				if (license != null) {
		 			return license;
		 		}
			}
 			if (license == null) {
				// First time in designer for this machine, or first in this AppDomain.
	 			// Get development license and translate to .NET license.
 	 			licenseKey = null;
				try {  
 					// Any failure leaves licenseKey null, so nothing is saved into the context.
 					licenseKey = MimeCore.LicenseHelper.GetLicenseKey(17, type, ref status);
				}
				catch (Exception) {}
	 			// call licenseContext.SetSavedLicenseKey to enable Runtime license saving functionality
	 			// Save key in context (and therefore in form or user control resources file)
 				if (licenseKey!=null) {
					// In a design-time context this stores the key, and a later runtime
					// GetSavedLicenseKey finds it.
					context.SetSavedLicenseKey(type, licenseKey);
				}
			}
 	 		// Reached in design mode or when no key was saved. The blob is non-null, so Validate
 	 		// does not throw for this provider.
 	 		return new MimeCore.LicenseBlob(null);
		}
		#endregion
	}
}
