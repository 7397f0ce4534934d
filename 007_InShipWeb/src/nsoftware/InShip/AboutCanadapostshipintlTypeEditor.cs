/*
 * Designer editor for the About property that opens a product page through the base editor,
 * passing the page number 17.
 */
namespace nsoftware.InShip {
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;


	[ComVisible(false)]
	public class AboutCanadapostshipintlTypeEditor : MimeCore.ProductLinkEditor {
		#region Overrides of UITypeEditor

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return OpenProductPage(17, context, provider, value);
		}
		#endregion
	}
}
