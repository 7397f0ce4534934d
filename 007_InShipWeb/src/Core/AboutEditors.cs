// Design-time "About" editors of the components that lack one in the tree (same one-liner as the others).
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;

  public class AboutFedexratesTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(21, context, provider, value); }
  }
  public class AboutUpsratesTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(31, context, provider, value); }
  }
  public class AboutUspsratesTypeEditor : MimeCore.ProductLinkEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(41, context, provider, value); }
  }
}
