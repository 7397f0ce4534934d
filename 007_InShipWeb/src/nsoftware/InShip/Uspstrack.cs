/*
 * ASP.NET control that tracks a shipment by passing its properties and calls to an inner
 * CustomerCarrierHandler engine. The constructor creates the engine and then settles licensing
 * through a checker, a supplied runtime key, or LicenseManager with UspstrackExtraValues.
 * Properties wrap engine data in public types and rethrow EngineException as
 * InShipUspstrackException. The Fire methods fill event argument objects, run subscribers, and
 * pass any handler exception to the engine's w method.
 */
namespace nsoftware.InShip {
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using MimeCore;
[LicenseProvider(typeof(UspstrackExtraValues))]
[DefaultEvent("OnSSLStatus")]
public class Uspstrack : System.Web.UI.Control, ITrackErrorNotifier, IComponentEvents {
  /// <summary>
  /// Static key given to LicenseManager.LockContext and UnlockContext, so no other code can replace
  /// the global context while it is swapped.
  /// </summary>
  private static readonly object licenseManagerLock = new object();
  /// <summary>
  /// Engine that holds the settings and does the work; it gets this control and syncObj when it is
  /// created.
  /// </summary>
  private CustomerCarrierHandler obj;
  private object syncObj;
  /// <summary>
  /// Runtime license key, set by the constructor argument, the RuntimeLicense setter, or the getter
  /// when it derives one.
  /// </summary>
  private string rtk;
  /// <summary>
  /// License returned by LicenseManager.Validate outside a web request; MyDispose releases it.
  /// </summary>
  private License lob;
  /// <summary>
  /// Format for Render: {0} is the control's ToString text, {1} its ID and {2} the product text.
  /// </summary>
  private static string aspxRenderTemplate =
    "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
  private static object GetHttpContextBase() {
    return HttpContext.Current;
  }
  /// <summary>
  /// Returns null instead of throwing if reading HttpContext.Current fails.
  /// </summary>
  private static object GetHttpContext() {
    try {
      return GetHttpContextBase();
    } catch {
      return null;
    }
  }
  
  public Uspstrack() : this((System.ComponentModel.IContainer)null, (string)null) {}
  public Uspstrack(string rtk) : this((System.ComponentModel.IContainer)null, rtk) { }
  public Uspstrack(System.ComponentModel.IContainer container) : this(container, (string)null) { }
  /// <summary>
  /// Becomes true once licensing is settled, either in the constructor or on the first call to
  /// Config, Reset or TrackShipment.
  /// </summary>
  private bool rtk_pass = false;
  public Uspstrack(System.ComponentModel.IContainer container, string rtk) {
  
    // Adding the control to a container lets the container dispose it.
    if (container != null) container.Add(this);
    // An EngineException from engine setup is swallowed, so construction goes on to the license
    // checks.
    try {
      syncObj = new object();
      obj = new CustomerCarrierHandler(this, syncObj);
      // These are the same setters used by PostageProvider, RequestType and Timeout. The control
      // therefore starts at provider 0, request type 0 and timeout 60, which matches the declared
      // Timeout default.
      obj.SetPostageProvider(0);
      obj.Fr(0);
      obj.Z(60);
    }
    catch(EngineException) {}
    // Licensing is tried in order: checker, explicit key, validation inside a web request at
    // runtime, then plain validation. The web path ignores failures and leaves rtk_pass false, so
    // licensing is retried on the first method call.
    if (LicenseChecker.v()) rtk_pass = true;
    else if (rtk != null) {
      this.rtk = rtk;
      LicenseHelper.G(44,typeof(Uspstrack),rtk);
      rtk_pass = true;
          } else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
        // The lock keeps concurrent constructions from swapping the global CurrentContext at the
        // same time.
        lock (typeof(LicenseManager)) {
          LicenseContext savedContext = LicenseManager.CurrentContext;
          try {
            LicenseManager.CurrentContext = new EmbeddedLicenseContext();
            LicenseManager.LockContext(licenseManagerLock);
            LicenseManager.Validate(typeof(Uspstrack), this);
          } catch {}
          finally {
            // Runs in finally, so the context is always unlocked and restored. Unlocking must come
            // first, because a locked context cannot be reassigned.
            LicenseManager.UnlockContext(licenseManagerLock);
            LicenseManager.CurrentContext = savedContext;
          }
        }
      } else {
        // Any exception from Validate here propagates out of the constructor.
        lob = LicenseManager.Validate(typeof(Uspstrack), this);
      }
    
  }
  /// <summary>
  /// Releases the stored license and the engine; Dispose calls it.
  /// </summary>
  private void MyDispose() {
    if (lob != null) { lob.Dispose(); lob = null; }
    if (obj != null) obj.Dispose();
  }
     [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
   [Category("USPSTrack")]
     [Browsable(false)]
   [DefaultValue("")]
   [Description("Runtime license key (derived automatically from the development license).")]
     public string RuntimeLicense {
     get {
       // Without a stored key, the getter asks LicenseHelper for one and caches it. A failure
       // returns an empty string, and because null is not cached, the next read tries again.
       if (!(rtk == null || rtk.Length <= 0)) return rtk;
       else {
       try {
         int retcode = 0;
         rtk = LicenseHelper.E(44, typeof(Uspstrack), ref retcode);
       }
       catch(Exception) {}
       return rtk==null?"":rtk;
       }
     }
       set {
       // A null or empty value is ignored and the current key is kept. The value "-" is first
       // stored and then cleared, so the next read derives a key again.
       if (value != null && value.Length > 0) rtk = value;
       if (value == "-") rtk = null;
       }
   }

  public override void Dispose() {
    // The finally block makes base Control cleanup run even if MyDispose throws.
    try { MyDispose(); } finally { base.Dispose(); }
  }

    protected override void Render(HtmlTextWriter output) {
      // The box is written only when there is no current HTTP context; during a request the
      // control renders nothing.
      if (HttpContext.Current == null)
      {
        output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
      }
    }

  [DefaultValue("Shipping Integrator V5 - www.vendor.example")]
  [ParenthesizePropertyName(true)]
  [Editor(typeof(AboutUspstrackTypeEditor),typeof(UITypeEditor))]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About {
    // The getter returns fixed text and the setter discards input. The attached editor opens the
    // product page.
    get { return "Shipping Integrator V5 [Build 5512]"; }
    set {}
  }

  [Description("Information about errors during data delivery.")]
  public event Uspstrack.OnErrorHandler OnError;
  public delegate void OnErrorHandler(object sender, UspstrackErrorEventArgs e);

  [Description("Notification returned by the server upon successful request (if applicable).")]
  public event Uspstrack.OnNotificationHandler OnNotification;
  public delegate void OnNotificationHandler(object sender, UspstrackNotificationEventArgs e);

  [Description("Fired after the server presents its certificate to the client.")]
  public event Uspstrack.OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  public delegate void OnSSLServerAuthenticationHandler(object sender, UspstrackSSLServerAuthenticationEventArgs e);

  [Description("Shows the progress of the secure connection.")]
  public event Uspstrack.OnSSLStatusHandler OnSSLStatus;
  public delegate void OnSSLStatusHandler(object sender, UspstrackSSLStatusEventArgs e);
  
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot { get { return obj.y(); } set { obj.A(value); } }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      UspstrackErrorEventArgs e = new UspstrackErrorEventArgs();
      e.Charset = obj.b();
      e._ErrorCode = errorCode;
      e._Description = description;
      try { OnError(this, e); } catch(Exception ex) { EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message); obj.w(exc); }
    }
  }
  
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireNotification(string message) {
    if (OnNotification != null) {
      UspstrackNotificationEventArgs e = new UspstrackNotificationEventArgs();
      e.Charset = obj.b();
      e._Message = message;
      // If a handler throws, the wrapped error is first reported through OnError with the code and
      // text read back from the wrapper, and then passed to w.
      try { OnNotification(this, e); } catch(Exception ex) { EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message); if (OnError != null) { UspstrackErrorEventArgs errorEvent = new UspstrackErrorEventArgs(); errorEvent._ErrorCode = exc.v(); errorEvent._Description = exc.y(); OnError(this, errorEvent); } obj.w(exc); }
    }
  }
  
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if (OnSSLServerAuthentication != null) {
      UspstrackSSLServerAuthenticationEventArgs e = new UspstrackSSLServerAuthenticationEventArgs();
      e.Charset = obj.b();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try { OnSSLServerAuthentication(this, e); } catch(Exception ex) { EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message); if (OnError != null) { UspstrackErrorEventArgs errorEvent = new UspstrackErrorEventArgs(); errorEvent._ErrorCode = exc.v(); errorEvent._Description = exc.y(); OnError(this, errorEvent); } obj.w(exc); }
      // Runs after the catch block, so an Accept value set before a handler threw is still copied
      // back, unless w throws.
      accept[0] = e._Accept;
    }
  }
  
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null) {
      UspstrackSSLStatusEventArgs e = new UspstrackSSLStatusEventArgs();
      e.Charset = obj.b();
      e._Message = message;
      try { OnSSLStatus(this, e); } catch(Exception ex) { EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message); if (OnError != null) { UspstrackErrorEventArgs errorEvent = new UspstrackErrorEventArgs(); errorEvent._ErrorCode = exc.v(); errorEvent._Description = exc.y(); OnError(this, errorEvent); } obj.w(exc); }
    }
  }
  
  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Category("USPSTrack")]
  [Description("A set of properties related to firewall access.")]
  public Firewall Firewall {
    // Each read wraps the engine's current data in a new Firewall; a null from the engine gives
    // null.
    get {
      try {
        FirewallData val = obj.Mw();
        return val == null ? null : new Firewall(val);
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try {
        // A null value is sent to the engine as null rather than as an empty wrapper.
        obj.Mw(value == null ? null : value.Unwrap());
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() {
    return Firewall == null ? false : true;
  }

  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Category("USPSTrack")]
  [Description("A set of properties related to proxy access.")]
  public Proxy Proxy {
    get {
      try {
        ProxyEntry val = obj.LO();
        return val == null ? null : new Proxy(val);
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try {
        obj.Fx(value == null ? null : value.Unwrap());
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeProxy() {
    return Proxy == null ? false : true;
  }

  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
  [Category("USPSTrack")]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  public Certificate SSLAcceptServerCert {
    get {
      try {
        CertificateData val = obj.MT();
        return val == null ? null : new Certificate(val);
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try {
        obj.Mj(value == null ? null : value.Unwrap());
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() {
    return SSLAcceptServerCert == null ? false : true;
  }

  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
  [Category("USPSTrack")]
  [Description("The certificate to be used during SSL negotiation.")]
  public Certificate SSLCert {
    get {
      try {
        CertificateData val = obj.ME();
        return val == null ? null : new Certificate(val);
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try {
        obj.MC(value == null ? null : value.Unwrap());
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {
    return SSLCert == null ? false : true;
  }

  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Category("USPSTrack")]
  [Description("The server certificate for the last established connection.")]
  [ReadOnly(true)]
  public Certificate SSLServerCert {
    get {
      try {
        CertificateData val = obj.MA();
        return val == null ? null : new Certificate(val);
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() {
    // Always false because the property is read-only and reflects only the last connection.
    return false;
  }

  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  [Category("USPSTrack")]
  [Description("The tracking events returned for a given TrackingNumber .")]
  public TrackDetailList TrackEvents {
    get {
      // Builds a new TrackDetailList on each read. Unlike the other properties, errors here become
      // plain InShipException.
      try { return new TrackDetailList(obj.Fx(), true); }
      catch(EngineException e) { throw new InShipException(e);}
    }
  }

  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Category("USPSTrack")]
  [Description("Login information for USPS.")]
  public USPSAccount USPSAccount {
    get {
      try {
        // Read through the PostageApiClient view of the engine, while the setter calls SetSettings
        // on the handler directly.
        ShipAddress val = ((PostageApiClient)obj).GetSettings();
        return val == null ? null : new USPSAccount(val);
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try {
        obj.SetSettings(value == null ? null : value.Unwrap());
      }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeUSPSAccount() {
    return USPSAccount == null ? false : true;
  }

  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Category("USPSTrack")]
  [DefaultValue("")]
  [Description("Signature of person who signed for package.")]
  [ReadOnly(true)]
  public string PackageSignedBy {
    get {
      try { return obj.FC(); }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }

  [Browsable(true)]
  [DefaultValue(UspstrackPostageProviders.ppNone)]
  [Category("USPSTrack")]
  [Description("The postage provider to use.")]
  public UspstrackPostageProviders PostageProvider {
    get {
      // The engine's integer is cast straight to the enum, so a value with no named member comes
      // back unnamed.
      try { return (UspstrackPostageProviders)((PostageApiClient)obj).GetPostageProvider(); }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try { obj.SetPostageProvider((int)value); }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }

  [Browsable(true)]
  [DefaultValue(UspstrackRequestTypes.rtDetail)]
  [Category("USPSTrack")]
  [Description("The type of tracking request.")]
  public UspstrackRequestTypes RequestType {
    get {
      try { return (UspstrackRequestTypes)obj.FO(); }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try { obj.Fr((int)value); }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }

  [Browsable(true)]
  [DefaultValue(60)]
  [Category("USPSTrack")]
  [Description("A timeout for the component.")]
  public int Timeout {
    get {
      // Read through ITimeoutSettings.My and written through Z, the same setter the constructor
      // uses to start at 60.
      try { return ((ITimeoutSettings)obj).My(); }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
    set {
      try { obj.Z(value); }
      catch(EngineException e) { throw new InShipUspstrackException(e);}
    }
  }

  public string Config(string configurationString) {
    // Registers rtk the first time if the constructor did not settle licensing; Reset and
    // TrackShipment begin with the same guard.
    if (!rtk_pass) { LicenseHelper.G(44,typeof(Uspstrack),rtk); rtk_pass=true; }
    // "NodeID" is answered by ConfigDefaults without reaching the engine; all other strings go to
    // Lr on the LicenseChecker view.
    if (configurationString == "NodeID") {
      return ConfigDefaults.G();
    }
    try { return ((LicenseChecker)obj).Lr(configurationString); }
    catch(EngineException e) { throw new InShipUspstrackException(e);}
  }

  public void Reset() {
    if (!rtk_pass) { LicenseHelper.G(44,typeof(Uspstrack),rtk); rtk_pass=true; }
    try { obj.ResetState(); }
    catch(EngineException e) { throw new InShipUspstrackException(e);}
  }

  public void TrackShipment(string trackingNumber) {
    if (!rtk_pass) { LicenseHelper.G(44,typeof(Uspstrack),rtk); rtk_pass=true; }
    // Passes the number to the engine's Fv; engine errors come out as InShipUspstrackException.
    try { obj.Fv(trackingNumber); }
    catch(EngineException e) { throw new InShipUspstrackException(e);}
  }

}
}
