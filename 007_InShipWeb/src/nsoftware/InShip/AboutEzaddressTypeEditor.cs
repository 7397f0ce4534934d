using System;
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip {
    /*
     * Type editor for About that will allow the user to click on
     * a bubble to go to the product web page
     */
	[System.Runtime.InteropServices.ComVisible(false)]
	public class AboutEzaddressTypeEditor : ProductLinkEditor {
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, 
			IServiceProvider provider, object value) {
			// Passes 10, the same number Ezaddress gives LicenseHelper, and forwards the designer
			// arguments unchanged.
			return OpenProductPage(10, context, provider, value);
		}

	}
}
