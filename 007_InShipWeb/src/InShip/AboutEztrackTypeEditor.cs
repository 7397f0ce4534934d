/*
 * Design-time editor that, when the property is edited, opens a product page through the inherited
 * OpenProductPage, passing 13 along with the editor context, provider and current value.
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
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	[ComVisible(false)]
	public class AboutEztrackTypeEditor: ProductLinkEditor {
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return OpenProductPage(13, context, provider, value);
		}
	}
}
