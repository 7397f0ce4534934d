/*
 * Design-time editor for the About property: editing it in a property grid always returns a fixed
 * text, and the modal edit style shows an ellipsis button.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Web.UI.Design;
using System.ComponentModel.Design;
using System.Web.UI;

namespace nsoftware.InShip {
	public class AboutUpsshipTypeEditor : UITypeEditor {
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return "Shipping Integrator V5 - www.vendor.example";
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}
	}
}
