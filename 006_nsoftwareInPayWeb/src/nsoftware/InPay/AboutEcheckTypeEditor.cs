/*
 * Design-time editor whose EditValue shows an about dialog through the inherited ShowAbout,
 * passing 30 and the editing context.
 */
using System;
using PaymentGateway;
namespace nsoftware.InPay {
[System.Runtime.InteropServices.ComVisible(false)]
public class AboutEcheckTypeEditor : TypeEditorBase {
  public override Object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, Object value) {
    return ShowAbout(30, context, provider, value);
  }
}

} // end namespace
