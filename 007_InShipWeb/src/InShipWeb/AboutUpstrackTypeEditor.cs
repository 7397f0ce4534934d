/*
 * Property editor whose EditValue hands the context, provider and value to the inherited
 * OpenProductPage with the constant 34 and returns that call's result.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Design;

namespace nsoftware.InShip {
	[ComVisible(false)]
	public class AboutUpstrackTypeEditor : MimeCore.ProductLinkEditor {
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return base.OpenProductPage(34, context, provider, value);
		}
	}
}
