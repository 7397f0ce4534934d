using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Runtime.CompilerServices;
using MimeCore;

namespace nsoftware.InShip {
#region Event Args
/// <summary>
/// Values are filled through the public underscore fields by the Fire methods. Charset is copied
/// from the engine when the event is raised.
/// </summary>
public class FedextrackErrorEventArgs : EventArgs {
  public string Charset { get; set; }
  public int _ErrorCode;
  ///<summary>
  ///The error code.
  ///</summary>
  public int ErrorCode {
    get {
return _ErrorCode;
    }
  }
  
  public string _Description;
  ///<summary>
  ///The error description.
  ///</summary>
  public string Description {
    get {
return _Description;
    }
  }
  
}

public class FedextrackNotificationEventArgs : EventArgs {
  public string Charset { get; set; }
  public string _Message;
  ///<summary>
  ///The notification returned by the server.
  ///</summary>
  public string Message {
    get {
return _Message;
    }
  }
  
}

public class FedextrackSSLServerAuthenticationEventArgs : EventArgs {
  public string Charset { get; set; }
  public byte[] _CertEncodedB;
  ///<summary>
  ///The certificate as a byte array in DER format.
  ///</summary>
  public byte[] CertEncodedB {
    get {
return _CertEncodedB;
    }
  }
  
  public string _CertSubject;
  ///<summary>
  ///The subject of the certificate presented by the server.
  ///</summary>
  public string CertSubject {
    get {
return _CertSubject;
    }
  }
  
  public string _CertIssuer;
  ///<summary>
  ///The issuer of the certificate.
  ///</summary>
  public string CertIssuer {
    get {
return _CertIssuer;
    }
  }
  
  public string _Status;
  ///<summary>
  ///A message describing the status of the certificate.
  ///</summary>
  public string Status {
    get {
return _Status;
    }
  }
  
  /// <summary>
  /// Accept has only a getter, so a handler rejects the certificate by setting this public field to
  /// false. FireSSLServerAuthentication copies this field back to the caller.
  /// </summary>
  public bool _Accept;
  ///<summary>
  ///A flag indicating that the certificate was accepted or rejected by the component.
  ///</summary>
  ///<remarks>
  ///This parameter is set to true by the component if the certificate is considered valid (i.e. if the Status is "OK").
  ///The application may reset this flag to false to instruct the component to reject the certificate.
  ///
  ///</remarks>
  public bool Accept {
    get {
return _Accept;
    }
  }
  
}

public class FedextrackSSLStatusEventArgs : EventArgs {
  public string Charset { get; set; }
  public string _Message;
  ///<summary>
  ///The status message from the secure provider.
  ///</summary>
  public string Message {
    get {
return _Message;
    }
  }
  
}
#endregion

///<summary>
///The Fedextrack component allows for tracking single or multi-piece shipments.
///</summary>
///<remarks>
///The FedexTrack component allows for tracking single and multi-piece FedEx shipments. The component is designed to enable 
///applications to query for shipment information on existing shipments in a variety of ways.  Shipment information can be 
///searched for based on ship date and shipper's account number, the tracking number of the shipment, or other FedEx identifiers 
///(such as door tags, invoices, and purchase orders) that can be searched for and returned as needed.
///
///The component can also be used to receive email notifications of delivery and exception notifications.
///
///FedExTrack also has the ability to fax proofs of delivery.
///</remarks>
[DefaultEvent("OnSSLStatus")][LicenseProvider(typeof(nsoftware.InShip.FedextrackExtraValues))]
public class Fedextrack : System.Web.UI.Control, MimeCore.IComponentHost, MimeCore.IComponentEvents
{
  // Private member variables
  private MimeCore.TrackingClient obj;
  private object syncObj;
  private string rtk;
  private System.ComponentModel.License lob;
  private OnErrorHandler onError;
  private OnNotificationHandler onNotification;
  private OnSSLServerAuthenticationHandler onSSLServerAuthentication;
  private OnSSLStatusHandler onSSLStatus;
  private static readonly object licenseManagerLock = new object();
  private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

  public delegate void OnErrorHandler(object sender, FedextrackErrorEventArgs e);
  public delegate void OnNotificationHandler(object sender, FedextrackNotificationEventArgs e);
  public delegate void OnSSLServerAuthenticationHandler(object sender, FedextrackSSLServerAuthenticationEventArgs e);
  public delegate void OnSSLStatusHandler(object sender, FedextrackSSLStatusEventArgs e);
  
  private static object GetHttpContextBase()
  {
    return HttpContext.Current;
  }
  
  private static object GetHttpContext()
  {
    // Any exception from reaching HttpContext is treated as "no web context", and the constructor
    // then falls to the plain LicenseManager path.
    try
    {
      return GetHttpContextBase();
    }
    catch
    {
      return null;
    }
  }
  
  public Fedextrack() : this((IContainer)null, null)
  {
  }
  
  public Fedextrack(string rtk) : this((IContainer)null, rtk)
  {
  }
  
  public Fedextrack(IContainer container) : this(container, null)
  {
  }
  
  /// <summary>
  /// This is set once a license check has succeeded, so later method calls skip ValidateKey. The
  /// web-runtime and LicenseManager branches of the constructor leave it false, so the first method
  /// call still validates with rtk, which may be null there.
  /// </summary>
  private bool rtk_pass = false;
  /// <summary>
  /// The container is added before anything else, so the component is registered even if a license
  /// check below throws.
  /// </summary>
  public Fedextrack(IContainer container, string rtk)
  {
    if (container != null) {
      container.Add(this);
    }
    // This swallows any EngineException from the initial defaults below, so a failed step skips
    // the remaining defaults but still lets the license checks run.
    try {
      syncObj = new object();
      // The engine shares syncObj as its lock. SyncRoot reads and replaces that lock through the
      // engine, not through this field.
      this.obj = new MimeCore.TrackingClient(this, this.syncObj);
      // These calls use the same setters as IdentifierType, PackageIndex, ShipDate, ShipDateEnd,
      // ShipDateStart, ShipperAccountNumber and Timeout. Keep them in step with those properties'
      // DefaultValue attributes, which the designer compares against to decide what to serialize.
      this.obj.CountryName(0);
      this.obj.SetTrackDetailIndex(0);
      this.obj.SetShipDate("");
      this.obj.SetShipDateRangeEnd("");
      this.obj.SetShipDateRangeBegin("");
      this.obj.WeightUnitCode("");
      // This must match the [DefaultValue(60)] on Timeout.
      this.obj.SetTimeout(60);
    }
    catch (MimeCore.EngineException ex) {}
    // An installed license wins, and any rtk passed in is then not stored.
    if (MimeCore.LicenseChecker.IsLicensed())
    {
      rtk_pass = true;
    }
    else
    {
      // An explicit key is validated at once and kept so RuntimeLicense returns it without
      // deriving a new one.
      if (rtk != null) {
        this.rtk = rtk;
        MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
        rtk_pass = true;
      } else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        // Locking on the LicenseManager type serializes the swap of the process-wide
        // CurrentContext between threads that construct this control at the same time.
        lock (typeof(System.ComponentModel.LicenseManager)) {
          System.ComponentModel.LicenseContext tempContext = System.ComponentModel.LicenseManager.CurrentContext;
          try {
            System.ComponentModel.LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
            // LockContext uses the shared static key so no other code can replace CurrentContext
            // while the embedded context is in place. It must be released with the same key.
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.Validate(typeof(nsoftware.InShip.Fedextrack), this);
          } catch (System.Exception) {
          }
          finally {
            // Unlock and restore run in finally so a failed Validate never leaves the process-wide
            // context swapped or locked.
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = tempContext;
          }
        }
      } else {
        // Outside a web request, or at design time, LicenseManager.Validate throws
        // LicenseException when no license is granted, so the constructor fails here. The returned
        // license is held in lob until MyDispose.
        lob = System.ComponentModel.LicenseManager.Validate(typeof(nsoftware.InShip.Fedextrack), this);
      }
    }
  }
  
  /// <summary>
  /// lob is nulled after disposal so a second Dispose skips it. obj is not nulled, so a second
  /// Dispose calls obj.Dispose again.
  /// </summary>
  private void MyDispose()
  {
    if (lob != null) {
      lob.Dispose();
      lob = null;
    }
    if (obj != null) obj.Dispose();
  }

  /// <summary>
  /// Runtime license key derived from the development license.
  /// </summary>
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Browsable(false)]
  [Category("FedExTrack")]
  [Description("Runtime license key (derived automatically from the development license).")]
  [DefaultValue("")]
  public string RuntimeLicense {
    get {
      // A cached non-empty key is returned as is. Only an empty or null key triggers derivation.
      if (rtk != null && rtk.Length > 0) return rtk;
      try
      {
        int len = 0;
        // If derivation throws, the exception is swallowed and the getter returns "" rather than
        // null, so callers never see null.
        rtk = MimeCore.LicenseHelper.GetRuntimeKey(24, typeof(nsoftware.InShip.Fedextrack), ref len);
      }
      catch (System.Exception ex) { }
      return (rtk == null) ? "" : rtk;
    }
    // A null or empty value is ignored and keeps the current key. "-" is the only way to clear it.
    // For example, setting "-" first stores "-" and then resets it to null, so the next get
    // derives a key again.
    set {
      if (value != null && value.Length > 0) rtk = value;
      if (value == "-") rtk = null;
    }
  }
  


  /// <summary>
  /// base.Dispose runs in finally so the control is released even if disposing the engine or
  /// license throws.
  /// </summary>
  public override void Dispose()
  {
    try
    {
      MyDispose();
    }
    finally
    {
      base.Dispose();
    }
  }

  protected override void Render(HtmlTextWriter output)
  {
    // The placeholder is drawn only when there is no HttpContext, which is the design surface.
    // During a request the control renders nothing.
    if (HttpContext.Current == null) {
      // The arguments fill the template as {0} = this (its ToString), {1} = ID, and {2} = the
      // fixed product text.
      output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
    }
  }

  [Editor(typeof(AboutFedextrackTypeEditor), typeof(UITypeEditor))]
  [DefaultValue("Shipping Integrator V5 - www.vendor.example")]
  [ParenthesizePropertyName(true)]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About {
    get { return "Shipping Integrator V5 [Build 5512]"; }
    // The empty setter lets the designer assign the property without effect. The getter always
    // returns the fixed build string.
    set { }
  }

#region Event Declarations
///<summary>
///Information about errors during data delivery.
///</summary>
[Description("Information about errors during data delivery.")]
public event OnErrorHandler OnError{
  // Synchronized on an instance accessor locks the Fedextrack instance, so adding and removing
  // handlers on different threads do not lose updates.
  [MethodImpl(MethodImplOptions.Synchronized)]
  add { onError += value; }
  [MethodImpl(MethodImplOptions.Synchronized)]
  remove { onError -= value; }
}

///<summary>
///Notification returned by the server upon successful request (if applicable).
///</summary>
[Description("Notification returned by the server upon successful request (if applicable).")]
public event OnNotificationHandler OnNotification{
  [MethodImpl(MethodImplOptions.Synchronized)]
  add { onNotification += value; }
  [MethodImpl(MethodImplOptions.Synchronized)]
  remove { onNotification -= value; }
}

///<summary>
///Fired after the server presents its certificate to the client.
///</summary>
[Description("Fired after the server presents its certificate to the client.")]
public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication{
  [MethodImpl(MethodImplOptions.Synchronized)]
  add { onSSLServerAuthentication += value; }
  [MethodImpl(MethodImplOptions.Synchronized)]
  remove { onSSLServerAuthentication -= value; }
}

///<summary>
///Shows the progress of the secure connection.
///</summary>
///<remarks>
///The event is fired for informational and logging purposes only.
///It contains the latest message from the secure channel provider, including the security level and strength.
///An example might read "TLS1.0 secure connection with TLS_RSA_RC4_128_MD5 (128 bits)".
///</remarks>
[Description("Shows the progress of the secure connection.")]
public event OnSSLStatusHandler OnSSLStatus{
  [MethodImpl(MethodImplOptions.Synchronized)]
  add { onSSLStatus += value; }
  [MethodImpl(MethodImplOptions.Synchronized)]
  remove { onSSLStatus -= value; }
}
#endregion

  [Browsable(false)]
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public object SyncRoot {
    get {
      return obj.GetSyncRoot();
    }
    set {
      obj.SetSyncRoot (value);
    }
  }


#region Event Wrappers
/// <summary>
/// An exception from an OnError handler is only passed to ReportException and is not raised again
/// as OnError, so a faulty error handler cannot loop back into itself.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireError(int errorCode, string description)
{
  if (onError != null) {
    FedextrackErrorEventArgs e = new FedextrackErrorEventArgs();
    e.Charset = obj.GetCharset();
    e._ErrorCode = errorCode;
    e._Description = description;
    try {
      onError(this, e);
    } catch (Exception ex) {
      MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
      obj.ReportException(exception);
    }
  }
}

/// <summary>
/// An exception from an OnNotification handler is first raised as OnError and then passed to
/// ReportException. The Charset of that OnError argument is not set.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireNotification(string message)
{
  if (onNotification != null) {
    FedextrackNotificationEventArgs e = new FedextrackNotificationEventArgs();
    e.Charset = obj.GetCharset();
    e._Message = message;
    try {
      onNotification(this, e);
    } catch (Exception ex) {
      MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
      if (onError != null) {
        FedextrackErrorEventArgs errorev = new FedextrackErrorEventArgs();
        errorev._ErrorCode = exception.GetCode();
        errorev._Description = exception.GetMessageText();
        onError(this, errorev);
      }
      obj.ReportException(exception);
    }
  }
}

/// <summary>
/// accept is a one-element array used as an in/out flag. accept[0] seeds e._Accept and is written
/// back after the handlers run, even when a handler throws, so a change made before the throw is
/// kept. With no subscriber accept[0] is left untouched. A null or empty array throws before any
/// handler runs.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
{
  if (onSSLServerAuthentication != null) {
    FedextrackSSLServerAuthenticationEventArgs e = new FedextrackSSLServerAuthenticationEventArgs();
    e.Charset = obj.GetCharset();
    e._CertEncodedB = certEncoded;
    e._CertSubject = certSubject;
    e._CertIssuer = certIssuer;
    e._Status = status;
    e._Accept = accept[0];
    try {
      onSSLServerAuthentication(this, e);
    } catch (Exception ex) {
      MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
      if (onError != null) {
        FedextrackErrorEventArgs errorev = new FedextrackErrorEventArgs();
        errorev._ErrorCode = exception.GetCode();
        errorev._Description = exception.GetMessageText();
        onError(this, errorev);
      }
      obj.ReportException(exception);
    }
    accept[0] = e._Accept;
  }
}

/// <summary>
/// This uses the same handler-exception routing as FireNotification: OnError first, then
/// ReportException.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLStatus(string message)
{
  if (onSSLStatus != null) {
    FedextrackSSLStatusEventArgs e = new FedextrackSSLStatusEventArgs();
    e.Charset = obj.GetCharset();
    e._Message = message;
    try {
      onSSLStatus(this, e);
    } catch (Exception ex) {
      MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
      if (onError != null) {
        FedextrackErrorEventArgs errorev = new FedextrackErrorEventArgs();
        errorev._ErrorCode = exception.GetCode();
        errorev._Description = exception.GetMessageText();
        onError(this, errorev);
      }
      obj.ReportException(exception);
    }
  }
}

#endregion

#region Properties
///<summary>
///Login information for FedEx.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[Description("Login information for FedEx.")]
public FedExAccount FedExAccount  {
  get {
    try {
      // The getter returns a new wrapper on each call, or null when the engine has none. An
      // InvalidCastException from this cast is not an EngineException and passes through
      // unwrapped.
      MimeCore.ShipmentRecord ret = ((MimeCore.FedExShipRequest)obj).GetClientAccount();
      return (ret == null) ? (FedExAccount)null : new FedExAccount(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      // A null value reaches the engine as null instead of being rejected here.
      obj.SetClientAccount(value != null ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeFedExAccount() 
{ 
  // The designer calls this, so it runs the getter. An engine error therefore surfaces as
  // InShipFedextrackException during serialization.
  return FedExAccount != null;
}

///<summary>
///A set of properties related to firewall access.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[Description("A set of properties related to firewall access.")]
public Firewall Firewall  {
  get {
    try {
      MimeCore.FirewallData ret = obj.GetFirewall();
      return (ret == null) ? (Firewall)null : new Firewall(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetFirewall(value != null ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeFirewall() 
{ 
  return Firewall != null;
}

///<summary>
///Collection of recipients to get notified.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(false)]
[Category("FedExTrack")]
[Description("Collection of recipients to get notified.")]
public NotifyDetailList Notify  {
  get {
    try {
      // A new list is built on every access. Engine errors here are wrapped as InShipException,
      // not InShipFedextrackException, so a catch for the latter alone misses them.
      return new NotifyDetailList(obj.GetClientAccount(), false);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipException(ex);
    }
  }
}

///<summary>
///A set of properties related to proxy access.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[Description("A set of properties related to proxy access.")]
public Proxy Proxy  {
  get {
    try {
      MimeCore.ProxyEntry ret = obj.GetProxy();
      return (ret == null) ? (Proxy)null : new Proxy(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetProxy(value != null ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeProxy() 
{ 
  return Proxy != null;
}

///<summary>
///Identifies the recipient's address  to which the shipment is destined.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[Description("Identifies the recipient's address  to which the shipment is destined.")]
public AddressDetail RecipientAddress  {
  get {
    try {
      MimeCore.AddressData ret = obj.GetCurrencyCode();
      return (ret == null) ? (AddressDetail)null : new AddressDetail(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetDestinationAddress(value != null ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeRecipientAddress() 
{ 
  return RecipientAddress != null;
}

///<summary>
///Identifies the sender's address.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Identifies the sender's address.")]
public AddressDetail SenderAddress  {
  get {
    try {
      MimeCore.AddressData ret = obj.GetServerUrl();
      return (ret == null) ? (AddressDetail)null : new AddressDetail(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSenderAddress() 
{ 
  // SenderAddress is read-only, so it is never written by the designer.
  return false;
}

///<summary>
///Identifies the sender that requests an email notification or SPOD (via fax).
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[Description("Identifies the sender that requests an email notification or SPOD (via fax).")]
public ContactDetail SenderContact  {
  get {
    try {
      MimeCore.Address2 ret = obj.GetAlternateKey();
      return (ret == null) ? (ContactDetail)null : new ContactDetail(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetSender(value != null ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSenderContact() 
{ 
  return SenderContact != null;
}

///<summary>
///Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
///</summary>
[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
public Certificate SSLAcceptServerCert  {
  get {
    try {
      MimeCore.CertificateData ret = obj.GetSSLAcceptServerCert();
      return (ret == null) ? (Certificate)null : new Certificate(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLAcceptServerCert() 
{ 
  return SSLAcceptServerCert != null;
}

///<summary>
///The certificate to be used during SSL negotiation.
///</summary>
[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[Description("The certificate to be used during SSL negotiation.")]
public Certificate SSLCert  {
  get {
    try {
      MimeCore.CertificateData ret = obj.GetSSLCert();
      return (ret == null) ? (Certificate)null : new Certificate(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetSSLCert(value != null ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLCert() 
{ 
  return SSLCert != null;
}

///<summary>
///The server certificate for the last established connection.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("The server certificate for the last established connection.")]
public Certificate SSLServerCert  {
  get {
    try {
      MimeCore.CertificateData ret = obj.GetSSLServerCert();
      return (ret == null) ? (Certificate)null : new Certificate(ret);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLServerCert() 
{ 
  // SSLServerCert is read-only and describes only the last connection, so it is never serialized.
  return false;
}

///<summary>
///Collection of tracking details for all scanning events that occur during the shipping process of the package at PackageIndex
///.
///</summary>
///<remarks>
///When passed to the TrackShipment method the response event scanning details for all packages.  
///When using this method, it is safer to examine the TrackEvents.Count to determine the number of scan events at PackageIndex, 
///rather than to use the PackageCount property.
///
///The first returned event is the most recent, and last event is the date of shipping.
///</remarks>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
[Browsable(false)]
[Category("FedExTrack")]
[Description("Collection of tracking details for all scanning events that occur during the shipping process of the package at Packag" +
"eIndex .")]
public TrackDetailList TrackEvents  {
  get {
    try {
      // This builds a new list on every access and wraps engine errors as InShipException, as
      // Notify does.
      return new TrackDetailList(obj.IsCertify(), true);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipException(ex);
    }
  }
}

///<summary>
///FedEx carrier code description used for shipment.
///</summary>
///<remarks>
///The carrier code is a two letter code used to represent the FedEx service types. For guaranteed service types, this will be two 
///numeric characters.
///</remarks>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("FedEx carrier code description used for shipment.")]
[DefaultValue("")]
public string CarrierCodeDescription  {
  get {
    try {
      return obj.GetAlternatePassword();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Estimated package pickup date for shipments that haven't been picked up yet.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Estimated package pickup date for shipments that haven't been picked up yet.")]
[DefaultValue("")]
public string EstimatedPickupDate  {
  get {
    try {
      return obj.GetAlternateProductId();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Type of shipment identifier by which the shipment is to be tracked.
///</summary>
[Browsable(true)]
[Category("FedExTrack")]
[Description("Type of shipment identifier by which the shipment is to be tracked.")]
[DefaultValue(FedextrackIdentifierTypes.fitTrackingNumberOrDoorTag)]
public FedextrackIdentifierTypes IdentifierType  {
  get {
    try {
      // Casting an int to an enum never fails in C#, so a code with no matching member comes back
      // as a bare number rather than an exception.
      return (FedextrackIdentifierTypes) obj.GetRequestXml();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      // The enum value goes to the engine as its underlying int. The constructor sets 0 through
      // this same call.
      obj.CountryName((int) value);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}

///<summary>
///The number of packages returned for a given tracking number or any other shipment identifier.
///</summary>
///<remarks>
///Tracking by tracking number or any other identifier will usually return information on only 1 package in the given shipment, 
///but some shipment identifiers (such as door tags) can return multiple packages at one time.
///
///Currently, the maximum number of packages allowed per return is 99.  If the number of packages queried is greater than 99, only 
///the first 99 packages are processed.
///</remarks>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("The number of packages returned for a given tracking number or any other shipment identifier.")]
[DefaultValue(1)]
public int PackageCount  {
  get {
    try {
      return obj.GetResponseXml();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Actual date when the package at PackageIndex was delivered at destination (if applicable).
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Actual date when the package at PackageIndex was delivered at destination (if applicable).")]
[DefaultValue("")]
public string PackageDeliveryDate  {
  get {
    try {
      return obj.GetNotificationText();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Projected delivery date for the package at PackageIndex based on the ship date, service and destination address.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Projected delivery date for the package at PackageIndex based on the ship date, service and destination address.")]
[DefaultValue("")]
public string PackageDeliveryEstimate  {
  get {
    try {
      return obj.GetPackageCount();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Relative location at which package at PackageIndex was left (if package delivered).
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Relative location at which package at PackageIndex was left (if package delivered).")]
[DefaultValue("")]
public string PackageDeliveryLocation  {
  get {
    try {
      return obj.GetDryIceWeight();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Delivery status description of the package at PackageIndex .
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Delivery status description of the package at PackageIndex .")]
[DefaultValue("")]
public string PackageDeliveryStatus  {
  get {
    try {
      return obj.GetSpecialServiceFlags();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///The package index in a shipment being tracked.
///</summary>
[Browsable(true)]
[Category("FedExTrack")]
[Description("The package index in a shipment being tracked.")]
[DefaultValue(0)]
public int PackageIndex  {
  get {
    try {
      return obj.GetShipDate();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetTrackDetailIndex(value);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}

///<summary>
///Description of packaging type of the package at PackageIndex .
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Description of packaging type of the package at PackageIndex .")]
[DefaultValue("")]
public string PackagePackagingType  {
  get {
    try {
      return obj.GetPackages();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///References (other than tracking number) assigned to the package at PackageIndex by either shipper or customer.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("References (other than tracking number) assigned to the package at PackageIndex by either shipper or customer.")]
[DefaultValue("")]
public string PackageReferences  {
  get {
    try {
      return obj.ValidateRequest();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///String describing the service type used to ship the package at PackageIndex being tracked.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("String describing the service type used to ship the package at PackageIndex being tracked.")]
[DefaultValue("")]
public string PackageServiceTypeDescription  {
  get {
    try {
      return obj.CountDryIcePackages();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Signature of person who signed for package at PackageIndex .
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Signature of person who signed for package at PackageIndex .")]
[DefaultValue("")]
public string PackageSignedBy  {
  get {
    try {
      return obj.GetDeliverySignatureName();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Tracking number for the package at PackageIndex .
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Tracking number for the package at PackageIndex .")]
[DefaultValue("")]
public string PackageTrackingNumber  {
  get {
    try {
      return obj.GetTrackingNumber();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///Weight of the package at PackageIndex .
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Weight of the package at PackageIndex .")]
[DefaultValue("")]
public string PackageWeight  {
  get {
    try {
      return obj.GetPackageWeight();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

///<summary>
///The date on which the package was tendered to FedEx.
///</summary>
[Browsable(true)]
[Category("FedExTrack")]
[Description("The date on which the package was tendered to FedEx.")]
[DefaultValue("")]
public string ShipDate  {
  get {
    try {
      return ((MimeCore.FedExShipRequest)obj).GetShipDate();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetShipDate(value);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}

///<summary>
///End of ship date range used to narrow search.
///</summary>
[Browsable(true)]
[Category("FedExTrack")]
[Description("End of ship date range used to narrow search.")]
[DefaultValue("")]
public string ShipDateEnd  {
  get {
    try {
      return obj.GetShipTime();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetShipDateRangeEnd(value);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}

///<summary>
///Start of ship date range used to narrow search.
///</summary>
[Browsable(true)]
[Category("FedExTrack")]
[Description("Start of ship date range used to narrow search.")]
[DefaultValue("")]
public string ShipDateStart  {
  get {
    try {
      return obj.GetLengthUnit();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetShipDateRangeBegin(value);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}

///<summary>
///Account number associated with shipment.
///</summary>
[Browsable(true)]
[Category("FedExTrack")]
[Description("Account number associated with shipment.")]
[DefaultValue("")]
public string ShipperAccountNumber  {
  get {
    try {
      return obj.GetApiVersion();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.WeightUnitCode(value);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}

///<summary>
///A timeout for the component.
///</summary>
[Browsable(true)]
[Category("FedExTrack")]
[Description("A timeout for the component.")]
[DefaultValue(60)]
public int Timeout  {
  get {
    try {
      // The cast must succeed for the getter to work. An InvalidCastException is not wrapped like
      // the engine errors.
      return ((MimeCore.ITimeoutSettings)obj).GetTimeout();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
  set {
    try {
      obj.SetTimeout(value);
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
}

///<summary>
///Total shipment weight.
///</summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(true)]
[Category("FedExTrack")]
[ReadOnly(true)]
[Description("Total shipment weight.")]
[DefaultValue("")]
public string TotalWeight  {
  get {
    try {
      return ((MimeCore.FedExShipRequest)obj).GetApiVersion();
    }
    catch(MimeCore.EngineException ex) {
      throw new InShipFedextrackException(ex);
    }
  }
  
}

#endregion

#region Methods

///<summary>
///Specifies configuration data for the provider and other special configuration options.
///</summary>
///<remarks>
///This method may be called at any time in order to configure the component.
///The parameter <i>configurationString</i> is the string which will be used to configure the component. 
///The syntax for this value where "Parameter=Value" or "@input_file" if the value is being read from a file.
///For example, the following two lines are valid values for configurationString:
///        CODEPAGE=UTF8
///        @c:\inshipdd\carrier.txt
///Unicode is supported in the value of <i>configurationString</i>, but the parameters and values must be in ANSI-range 
///characters.  
///</remarks>
public string Config(string configurationString)
{
  // This is a one-time license check shared by every method. If ValidateKey throws, rtk_pass stays
  // false and the next call validates again. Once it succeeds, later calls skip it.
  if (!rtk_pass)
  {
    MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
    rtk_pass = true;
  }
  // An exact, case-sensitive match on "NodeID" is answered locally without the engine or any
  // parsing. Any other spelling goes to the engine.
  if (configurationString == "NodeID")
  {
    return MimeCore.ConfigDefaults.GetNodeId();
  }
  try {
    // The engine returns the value for a query and handles "Parameter=Value" or "@file" input. Its
    // errors are rethrown as InShipFedextrackException.
    return obj.Config(configurationString);
  }
  catch(MimeCore.EngineException ex) {
    throw new InShipFedextrackException(ex);
  }
}

///<summary>
///Requests fax proof of delivery.
///</summary>
///<remarks>
///This method is used to request fax proof of delivery for a given shipment identified by its tracking number.
///Same account and invoice ID and security code presented when issuing the Track() request are needed.
///
///The call for fax returns the PODConfirmationNumber to the caller.
///
///This functionally is not available for all service types.  See the FedEx Shipping Integrator Developer's Guide for details.
///</remarks>
public string FaxProofOfDelivery(string trackingNumber)
{
  // This uses the same one-time license check as Config.
  if (!rtk_pass)
  {
    MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
    rtk_pass = true;
  }
  try {
    // The returned string is handed back to the caller unchanged. Engine failures become
    // InShipFedextrackException.
    return obj.RequestFaxConfirmationNumber(trackingNumber);
  }
  catch(MimeCore.EngineException ex) {
    throw new InShipFedextrackException(ex);
  }
}

///<summary>
///Gets fax proof of delivery.
///</summary>
///<remarks>
///This method is used to get fax proof of delivery for a given shipment identified by its tracking number.
///Same account and invoice ID and security code presented when issuing the Track() request are needed. The fax will be returned
///in a byte array.
///
///The fax is returned in TIFF format and can be saved by simply writing the byte array to a file. Irfanview, MSPAINT, and 
///Modified Paint.NET support this format.
///</remarks>
public byte[] GetProofOfDelivery(string trackingNumber)
{
  if (!rtk_pass)
  {
    MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
    rtk_pass = true;
  }
  try {
    return obj.FreightClassCode(trackingNumber);
  }
  catch(MimeCore.EngineException ex) {
    throw new InShipFedextrackException(ex);
  }
}

///<summary>
///Requests an email notification.
///</summary>
///<remarks>
///This method is use to request email notification about a given shipment identified by its tracking number.
///Same account and invoice ID and security code presented when issuing the Track() request are needed.
///
///Determination of when notification will be sent is done with the component's Notify property.  There may also be problems 
///with service types (the email notification may not function if used in conjunction with a FedEx Ground service type).  In 
///addition, to the Notify property, the recipient must also be set.
///</remarks>
public void RequestEmailNotification(string trackingNumber)
{
  if (!rtk_pass)
  {
    MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
    rtk_pass = true;
  }
  try {
    obj.RequestTrackNotification(trackingNumber);
  }
  catch(MimeCore.EngineException ex) {
    throw new InShipFedextrackException(ex);
  }
}

///<summary>
///Resets the component's state.
///</summary>
///<remarks>
///This method will reset all of the component's properties to their default values, thus placing it into a state in which it 
///can perform a new Track request.
///</remarks>
public void Reset()
{
  if (!rtk_pass)
  {
    MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
    rtk_pass = true;
  }
  try {
    obj.ResetRequest();
  }
  catch(MimeCore.EngineException ex) {
    throw new InShipFedextrackException(ex);
  }
}

///<summary>
///Saves the proof of delivery to a filename.
///</summary>
///<remarks>
///This methods is used to request fax proof of delivery for a given shipment identified by its tracking number.
///Same account and invoice ID and security code presented when issuing the Track() request are needed. The fax will returned to 
///the caller and saved to filename given.
///
///The fax is returned in TIFF format and can be saved by simply writing the byte array to a file. Irfanview, MSPAINT, and 
///Modified Paint.NET support this format.
///</remarks>
public void SaveProofOfDelivery(string trackingNumber, string filename)
{
  if (!rtk_pass)
  {
    MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
    rtk_pass = true;
  }
  try {
    obj.SaveSignatureLetter(trackingNumber, filename);
  }
  catch(MimeCore.EngineException ex) {
    throw new InShipFedextrackException(ex);
  }
}

///<summary>
///Tracks a shipment based on tracking number or other shipment identifier.
///</summary>
///<remarks>
///This method is used to track single or multi-piece shipments. When the type of identifier is not known, use the value, 
///fitUnknown. If the nature of the identifier is known, the actual type of the identifier should be passed.
///Query errors will result in an exception being thrown.
///</remarks>
public void TrackShipment(string idValue)
{
  if (!rtk_pass)
  {
    MimeCore.LicenseHelper.ValidateKey(24, typeof(nsoftware.InShip.Fedextrack), rtk);
    rtk_pass = true;
  }
  try {
    // Query errors from the engine come back as InShipFedextrackException. Results are then read
    // through the read-only Package properties and TrackEvents.
    obj.TrackPackage(idValue);
  }
  catch(MimeCore.EngineException ex) {
    throw new InShipFedextrackException(ex);
  }
}

#endregion

}
}
