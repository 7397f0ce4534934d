/*
 * Supplies the designer editor tied to the About property. Its EditValue passes the context,
 * provider and current value to the inherited OpenProductPage and returns whatever that call
 * returns.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace nsoftware.InShip
{
	[ComVisible(false)]
	public class AboutFedexaddressTypeEditor : MimeCore.ProductLinkEditor 
	{
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
        { 
            return OpenProductPage(20, context, provider, value);
        }
    }
}
