// Design-time "About" editor shared by the components' About properties (AboutXxxTypeEditor derive from it).
// It shows the product line and returns the value unchanged; nothing here touches licensing.
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace PaymentGateway {
	public class TypeEditorBase : UITypeEditor {
		private static readonly string[] products = {
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
			"Level2", "Level3", "", "ICharge", "", "", "Recurringbilling", "", "", "Echeck", "", "", "Check21"
		};

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		internal object EditAbout(int productId, ITypeDescriptorContext context, IServiceProvider provider, object value) {
			string name = productId >= 0 && productId < products.Length && products[productId].Length > 0 ? products[productId] : "component " + productId;
			System.Windows.Forms.MessageBox.Show("E-Payment Integrator V6 [Build 5512]\r\n" + name, "About " + name);
			return value;
		}

		internal object r(int productId, ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return EditAbout(productId, context, provider, value);
		}

		internal object ShowAbout(int productId, ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return EditAbout(productId, context, provider, value);
		}
	}
}
