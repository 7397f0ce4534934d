/*
 * Exposes a FedEx registration and subscription engine as an ASP.NET server control. The
 * constructor creates the CspRegistrationRequest engine, passing it this control and a sync
 * object, then settles licensing by one of four routes. rtk_pass records whether a later method
 * call still has to run LicenseHelper.G. Properties forward to the engine, wrapping its data
 * objects in public types and turning EngineException into InShipFedexmgrException. The public
 * Fire methods raise the four events and send handler exceptions back into the engine. Callers set
 * the account, address, contact and connection properties, then call RegisterCSPUser or Subscribe;
 * Dispose releases the license and the engine.
 */
using MimeCore;
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.InShip {
  /// <summary>
  /// Works like FedexfreightshipExtraValues but casts to Fedexmgr and uses 25 for the key lookup.
  /// Fedexmgr names it in its LicenseProvider attribute, so LicenseManager.Validate in the
  /// constructor calls GetLicense.
  /// </summary>
  internal sealed class FedexmgrExtraValues : LicenseProvider {
    /// <summary>
    /// A null context yields null. At runtime a saved key becomes the returned blob and is copied
    /// into the control's RuntimeLicense. Otherwise a freshly looked-up key is saved to the context
    /// and an empty blob is returned.
    /// </summary>
    public override global::System.ComponentModel.License GetLicense(global::System.ComponentModel.LicenseContext context, global::System.Type type, object instance, bool allowExceptions) {
      int licres = 0;
      LicenseBlob lic_o = null;

      if(null == context) {
        return null;
      }

      if(context.UsageMode == global::System.ComponentModel.LicenseUsageMode.Runtime) {
        string k = null;
        try {
          k = context.GetSavedLicenseKey(type, null);
        } catch (global::System.Security.SecurityException) {
        }
        if(k != null) {
          // Appending "\0" makes the default-code-page bytes end in a zero byte.
          lic_o = new LicenseBlob(global::System.Text.Encoding.Default.GetBytes(k + "\0"));
          Fedexmgr c = (Fedexmgr) instance;
          c.RuntimeLicense = k;
        }

        if(lic_o != null) {
          return lic_o;
        }
      }

      if(lic_o == null) {
        string user_k = null;
        try {
          // Exceptions here are swallowed. A null key means nothing is saved, but a non-null empty
          // blob is still returned, so Validate does not fail on this path.
          user_k = LicenseHelper.E(25, type, ref licres);
        } catch (global::System.Exception) { }

        if(user_k != null) {
          context.SetSavedLicenseKey(type, user_k);
        }
      }

      return new LicenseBlob(null);
    }
  }

  [ComVisible(false)]
  public class AboutFedexmgrTypeEditor : ProductLinkEditor {
    /// <summary>
    /// Calls OpenProductPage with the same 25 this file's license calls use and returns its result
    /// unchanged.
    /// </summary>
    public override object EditValue(global::System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) {
      return OpenProductPage(25, context, provider, value);
    }
  }



  /// <summary>
  /// Has the same shape as the event-argument classes in Fedexfreightship.cs; the Fire methods
  /// below fill the internal fields before handlers run.
  /// </summary>
  public class FedexmgrErrorEventArgs : EventArgs {
    internal String Charset = null;

    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    internal int _ErrorCode = 0;

    public string Description {
      get {
        return _Description;
      }
    }
    internal string _Description = null;

    public FedexmgrErrorEventArgs() {
    }
  }

  public class FedexmgrNotificationEventArgs : EventArgs {
    internal String Charset = null;

    public string Message {
      get {
        return _Message;
      }
    }
    internal string _Message = null;

    public FedexmgrNotificationEventArgs() {
    }
  }

  

  public class FedexmgrSSLServerAuthenticationEventArgs : EventArgs {
    internal String Charset = null;

    public byte[] CertEncodedB {
      get {
        return _CertEncodedB;
      }
    }
    internal byte[] _CertEncodedB = null;

    /// <summary>
    /// Computed from CertEncodedB and Charset on each read, so it follows the charset the firing
    /// method copied from the engine.
    /// </summary>
    public string CertEncoded {
        get {
          return TextDecoder.x(CertEncodedB, Charset);
        }
    }

    public string CertSubject {
      get {
        return _CertSubject;
      }
    }
    internal string _CertSubject = null;

    public string CertIssuer {
      get {
        return _CertIssuer;
      }
    }
    internal string _CertIssuer = null;

    public string Status {
      get {
        return _Status;
      }
    }
    internal string _Status = null;

    /// <summary>
    /// Starts from the caller's accept[0] and is copied back into it after the handlers return.
    /// </summary>
    public bool Accept {
      get {
        return _Accept;
      }
      set {
        _Accept = value;
      }
    }
    internal bool _Accept = false;

    public FedexmgrSSLServerAuthenticationEventArgs() {
    }
  }

  public class FedexmgrSSLStatusEventArgs : EventArgs {
    internal String Charset = null;

    public string Message {
      get {
        return _Message;
      }
    }
    internal string _Message = null;

    public FedexmgrSSLStatusEventArgs() {
    }
  }

  /// <summary>
  /// OnSSLStatus is the event a designer opens by default. The LicenseProvider attribute makes
  /// LicenseManager.Validate on this type use FedexmgrExtraValues.
  /// </summary>
  [DefaultEvent("OnSSLStatus")]
  [LicenseProvider(typeof(FedexmgrExtraValues))]
  public class Fedexmgr : System.Web.UI.Control, IShipErrorNotifier, IComponentEvents {
    
    /// <summary>
    /// Private token passed to LicenseManager.LockContext and UnlockContext; unlocking needs the
    /// same object that did the locking.
    /// </summary>
    private static readonly object licenseManagerLock = new object();
    /// <summary>
    /// The placeholders take the control's string form, its ID and a product line; Render uses this
    /// only at design time.
    /// </summary>
    private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
    private static object GetHttpContextBase() {
      return System.Web.HttpContext.Current;
    }
    /// <summary>
    /// Turns any exception from reading HttpContext.Current into null, so the constructor can check
    /// for a web request without failing outside ASP.NET.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return GetHttpContextBase();
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Releases the license kept from LicenseManager.Validate and clears it, so a second call skips
    /// it; obj is disposed but stays assigned.
    /// </summary>
    private void MyDispose() {
      if(lob != null) {
        lob.Dispose();
        lob = null;
      }
      if(obj != null) obj.Dispose();
    }

    /// <summary>
    /// False until licensing has run LicenseHelper.G or passed a check. Config, RegisterCSPUser and
    /// Subscribe test it, and on first use call G with rtk and set it.
    /// </summary>
    private bool rtk_pass = false;
    public Fedexmgr() : this(null, null) {
    }

    public Fedexmgr(string rtk) : this(null, rtk) {
    }

    public Fedexmgr(global::System.ComponentModel.IContainer container) : this(container, null) {
    }

    /// <summary>
    /// Every other constructor ends up here, passing null for whichever of container and rtk it
    /// lacks.
    /// </summary>
    public Fedexmgr(global::System.ComponentModel.IContainer container, string rtk) {
      if(container != null) {
        // Being in the container lets the container dispose this control along with its other
        // components.
        container.Add(this);
      }

      // An EngineException while creating the engine is swallowed, so the licensing below still
      // runs.
      try {
        syncObj = new object();
        obj = new CspRegistrationRequest(this, syncObj);
        // Applies 60 through the same call the Timeout setter uses, matching Timeout's
        // DefaultValue.
        obj.Z(60);
      } catch (EngineException) {}

      // Licensing tries four routes in order and stops at the first that applies:
      // LicenseChecker.v(), an explicit key, a runtime web request, then plain validation.
      // Example: when v() is false, new Fedexmgr("abc") stores "abc", calls LicenseHelper.G(25,
      // typeof(Fedexmgr), "abc") and sets rtk_pass, so later method calls skip G.
      if(LicenseChecker.v()) {
        rtk_pass = true;
      } else if(rtk != null) {
        this.rtk = rtk;
        LicenseHelper.G(25, typeof(Fedexmgr), rtk);
        rtk_pass = true;
      } else if(GetHttpContext() != null && (global::System.ComponentModel.LicenseManager.CurrentContext.UsageMode == global::System.ComponentModel.LicenseUsageMode.Runtime)) {
        // Locking on the LicenseManager type makes threads in this process that lock the same way
        // take turns with the context swap.
        lock(typeof(global::System.ComponentModel.LicenseManager)) {
          global::System.ComponentModel.LicenseContext prevContext = global::System.ComponentModel.LicenseManager.CurrentContext;
          try {
            // Validation runs against a temporary EmbeddedLicenseContext instead of the web host's
            // context. The resulting license is discarded, and every exception is ignored.
            global::System.ComponentModel.LicenseManager.CurrentContext = new EmbeddedLicenseContext();
            // Locks CurrentContext so no other code can replace it while Validate runs.
            global::System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            global::System.ComponentModel.LicenseManager.Validate(typeof(Fedexmgr), this);
          } catch (global::System.Exception) {
          } finally {
            // Unlocking has to come before restoring prevContext, because setting CurrentContext
            // while it is locked throws InvalidOperationException.
            global::System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            global::System.ComponentModel.LicenseManager.CurrentContext = prevContext;
          }
        }
      } else {
        // Validate is not guarded on this route. If no license is granted, its LicenseException
        // escapes the constructor; a granted license is kept in lob for MyDispose.
        lob = global::System.ComponentModel.LicenseManager.Validate(typeof(Fedexmgr), this);
      }
    }

    /// <summary>
    /// The finally makes base.Dispose run even when releasing the license or the engine throws.
    /// </summary>
    public override void Dispose() {
      try {
        MyDispose();
      }
      finally {
        base.Dispose();
      }
    }

    protected override void Render(System.Web.UI.HtmlTextWriter output) {
      // HttpContext.Current is null outside a request, which is taken as design time; at runtime
      // the control writes no markup.
      if(System.Web.HttpContext.Current == null) {  // design time
        output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from /n software - <a href='http://www.nsoftware.com/'>www.nsoftware.com</a>."));
      }
    }

    #region BEGIN PROPERTIES

    /// <summary>
    /// Identifies the FedEx shipping service type(s) that the caller has been registered to use.
    /// </summary>
    [Description("Identifies the FedEx shipping service type(s) that the caller has been registered to use.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [Category("FedExMgr")]
    public string RegisteredServices {
      get {
        try {
          // Read-only. An engine failure comes out as InShipFedexmgrException, as in each property
          // and method below.
          return obj.GetAlternateKey();
        } catch (EngineException ex) {
          throw new InShipFedexmgrException(ex);
        }
      }
    }

    [Description("Information about the component. Click to visit the product web page.")]
    [ParenthesizePropertyName(true)]
    [Editor(typeof(AboutFedexmgrTypeEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
    [DefaultValue("Shipping Integrator V5 - www.nsoftware.com")]
    public string About {
      // Returns a constant build string. The setter discards its value and only lets the designer
      // show and persist the property.
      get { return "Shipping Integrator V5 [Build 5512]"; }
      set { }
    }

    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    [Browsable(true)]
    [Category("FedExMgr")]
    public int Timeout {
      get {
        try {
          // Read through the engine's ITimeoutSettings view, while the setter writes to the engine
          // directly.
          return ((ITimeoutSettings)obj).My();
        } catch (EngineException ex) {
          throw new InShipFedexmgrException(ex);
        }
      }
      set {
        try {
          obj.Z(value);
        } catch (EngineException ex) {
          throw new InShipFedexmgrException(ex);
        }
      }
    }


    /// <summary>
    /// Runtime license key (derived automatically from the development license).
    /// </summary>
    [Description("Runtime license key (derived automatically from the development license).")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    [DefaultValue("")]
    [Category("FedExMgr")]
    public string RuntimeLicense {
      get {
        // A non-empty stored key skips the lookup.
        if(rtk != null && rtk.Length > 0) return rtk;
        try {
          int r = 0;
          // The looked-up key is cached in rtk. If the lookup throws, rtk keeps its old value and
          // the exception is ignored.
          rtk = LicenseHelper.E(25, typeof(Fedexmgr), ref r);
        } catch (Exception) {
        }
        // Never returns null: a missing key reads as "".
        return (rtk == null) ? "" : rtk;
      }
      set {
        // Null or empty values are ignored, so they cannot clear a key. Example: "-" passes this
        // test and is stored, then the next line replaces it with null, so the next read looks the
        // key up again.
        if(value != null && value.Length > 0) rtk = value;
        if(value == "-") rtk = null;
      }
    }
    private string rtk;

    /// <summary>
    /// Created in the constructor and handed to the engine; SyncRoot reads and writes through the
    /// engine, not this field.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      get {
        return obj.y();
      }
      set {
        obj.A(value);
      }
    }

    /// <summary>
    /// The engine behind every property, method and event charset; it stays null only if its
    /// creation threw.
    /// </summary>
    private CspRegistrationRequest obj;
    /// <summary>
    /// Holds the license from the plain Validate route and is null on every other route.
    /// </summary>
    private System.ComponentModel.License lob;

    #endregion
    #region BEGIN EVENT DECLARATIONS

    public delegate void OnErrorHandler(object sender, FedexmgrErrorEventArgs e);
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    public delegate void OnNotificationHandler(object sender, FedexmgrNotificationEventArgs e);
    [Description("Notification returned by the server upon successful request (if applicable).")]
    public event OnNotificationHandler OnNotification;

    public delegate void OnSSLServerAuthenticationHandler(object sender, FedexmgrSSLServerAuthenticationEventArgs e);
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    public delegate void OnSSLStatusHandler(object sender, FedexmgrSSLStatusEventArgs e);
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;

    /// <summary>
    /// This method fires the OnError event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // No event-args object is built when no handler is attached.
      if(OnError != null) {
        FedexmgrErrorEventArgs e = new FedexmgrErrorEventArgs();
        e.Charset = obj.b();
        e._ErrorCode = errorCode;
        e._Description = description;
        
        try {
          OnError(this, e);
        } catch (Exception _exception) {
          // A handler exception is wrapped with code -1 and the "External application error: "
          // prefix, then passed to obj.w. OnError is not raised again here, so a throwing error
          // handler cannot recurse.
          EngineException _ex = new EngineException(_exception,-1, "External application error: " + _exception.Message);
          obj.w(_ex);
        }
      }
    }

    /// <summary>
    /// This method fires the OnNotification event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotification(string message) {
      if(OnNotification != null) {
        FedexmgrNotificationEventArgs e = new FedexmgrNotificationEventArgs();
        e.Charset = obj.b();
        e._Message = message;
        
        try {
          OnNotification(this, e);
        } catch (Exception _exception) {
          EngineException _ex = new EngineException(_exception,-1, "External application error: " + _exception.Message);
          // Before the wrapped exception goes to obj.w, OnError is raised with the code and
          // description taken from it; that args object gets no Charset.
          if(OnError != null) {
            FedexmgrErrorEventArgs _e = new FedexmgrErrorEventArgs();
            _e._ErrorCode = _ex.v();
            _e._Description = _ex.y();
            OnError(this, _e);
          }
          obj.w(_ex);
        }
      }
    }

    /// <summary>
    /// This method fires the OnSSLServerAuthentication event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      // accept must hold at least one element when a handler is attached; with no handler it is
      // left untouched.
      if(OnSSLServerAuthentication != null) {
        FedexmgrSSLServerAuthenticationEventArgs e = new FedexmgrSSLServerAuthenticationEventArgs();
        e.Charset = obj.b();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        
        try {
          OnSSLServerAuthentication(this, e);
        } catch (Exception _exception) {
          EngineException _ex = new EngineException(_exception,-1, "External application error: " + _exception.Message);
          if(OnError != null) {
            FedexmgrErrorEventArgs _e = new FedexmgrErrorEventArgs();
            _e._ErrorCode = _ex.v();
            _e._Description = _ex.y();
            OnError(this, _e);
          }
          obj.w(_ex);
        }
        // Runs after the catch as well, so a handler that set Accept and then threw still has its
        // choice copied out. Example: with accept = {false} and a handler that sets Accept = true,
        // accept[0] ends true.
        accept[0] = e._Accept;
      }
    }

    /// <summary>
    /// This method fires the OnSSLStatus event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      // Uses the same guard, wrapping and OnError relay as FireNotification.
      if(OnSSLStatus != null) {
        FedexmgrSSLStatusEventArgs e = new FedexmgrSSLStatusEventArgs();
        e.Charset = obj.b();
        e._Message = message;
        
        try {
          OnSSLStatus(this, e);
        } catch (Exception _exception) {
          EngineException _ex = new EngineException(_exception,-1, "External application error: " + _exception.Message);
          if(OnError != null) {
            FedexmgrErrorEventArgs _e = new FedexmgrErrorEventArgs();
            _e._ErrorCode = _ex.v();
            _e._Description = _ex.y();
            OnError(this, _e);
          }
          obj.w(_ex);
        }
      }
    }

    #endregion

    #region "FedExAccount endpoint"
    [Description("Login information for FedEx.")]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public FedExAccount FedExAccount {
        get {
            try {
                // Reads the account through the engine's FedExShipRequest view. Each read builds a
                // new FedExAccount around the engine record, and a null record reads as null.
                ShipmentRecord instance = ((FedExShipRequest)obj).GetClientAccount();
                return instance != null ? new FedExAccount(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
        set {
            try {
                // A null value goes to the engine as null; otherwise the wrapper's Unwrap result
                // is stored.
                obj.SetClientAccount(value != null ? value.Unwrap() : null);
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    /// <summary>
    /// Designer serialization writes FedExAccount only when this returns true. It calls the getter,
    /// so an engine failure here throws InShipFedexmgrException.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFedExAccount() {
        return this.FedExAccount != null;
    }
    #endregion

    #region "Firewall endpoint"
    [Description("A set of properties related to firewall access.")]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Firewall Firewall {
        get {
            try {
                // Follows the FedExAccount get/set pattern: null maps to null, and values cross
                // over through Unwrap.
                FirewallData instance = obj.Mw();
                return instance != null ? new Firewall(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
        set {
            try {
                obj.Mw(value != null ? value.Unwrap() : null);
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
        return this.Firewall != null;
    }
    #endregion

    #region "Proxy endpoint"
    [Description("A set of properties related to proxy access.")]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Proxy Proxy {
        get {
            try {
                // The getter reads through LO and the setter writes through Fx; both map null to
                // null as above.
                ProxyEntry instance = obj.LO();
                return instance != null ? new Proxy(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
        set {
            try {
                obj.Fx(value != null ? value.Unwrap() : null);
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
        return this.Proxy != null;
    }
    #endregion

    #region "SenderAddress endpoint"
    [Description("Identifies the subscriber's address associated with the FedEx account.")]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public AddressDetail SenderAddress {
        get {
            try {
                // Wraps the engine's AddressData in a new AddressDetail on each read.
                AddressData instance = obj.IsCertify();
                return instance != null ? new AddressDetail(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
        set {
            try {
                obj.SetAddress(value != null ? value.Unwrap() : null);
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSenderAddress() {
        return (SenderAddress != null);
    }
    #endregion

    #region "SenderContact endpoint"
    [Description("Identifies the subscriber's contact info.")]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public ContactDetail SenderContact {
        get {
            try {
                // Wraps the Address2 that the engine's GetClientAccount returns in a new
                // ContactDetail; a null result reads as null.
                Address2 instance = obj.GetClientAccount();
                return instance != null ? new ContactDetail(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
        set {
            try {
                obj.SetContact(value != null ? value.Unwrap() : null);
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSenderContact() {
        return (SenderContact != null);
    }
    #endregion

    #region "SSLAcceptServerCert endpoint"
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Certificate SSLAcceptServerCert {
        get {
            try {
                // SSLAcceptServerCert and SSLCert follow the same pattern, with each read
                // returning a new Certificate wrapper.
                CertificateData instance = obj.MT();
                return instance != null ? new Certificate(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
        set {
            try {
                obj.Mj(value != null ? value.Unwrap() : null);
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
        return (SSLAcceptServerCert != null);
    }
    #endregion

    #region "SSLCert endpoint"
    [Description("The certificate to be used during SSL negotiation.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Certificate SSLCert {
        get {
            try {
                CertificateData instance = obj.ME();
                return instance != null ? new Certificate(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
        set {
            try {
                obj.MC(value != null ? value.Unwrap() : null);
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
        return (SSLCert != null);
    }
    #endregion

    #region "SSLServerCert endpoint"
    [Description("The server certificate for the last established connection.")]
    [ReadOnly(true)]
    [Browsable(true)]
    [Category("FedExMgr")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Certificate SSLServerCert {
        // Read-only with no setter; ShouldSerializeSSLServerCert returns false, so the designer
        // never writes it.
        get {
            try {
                CertificateData instance = obj.MA();
                return instance != null ? new Certificate(instance) : null;
            } catch (EngineException ex) {
                throw new InShipFedexmgrException(ex);
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
        return false;
    }
    #endregion

    #region "Methods"
    public string Config(string configurationString) {
      // The deferred license step. If the constructor did not finish licensing, the first call
      // runs LicenseHelper.G with the current rtk, which may be null, and later calls skip it.
      if (!rtk_pass) {
        LicenseHelper.G(25, typeof(Fedexmgr), rtk);
        rtk_pass = true;
      }
      // "NodeID" is answered from ConfigDefaults.G() without reaching the engine. The match is
      // exact and case-sensitive, so "nodeid" goes to obj.Lr.
      if ((configurationString == "NodeID"))
      {
          return ConfigDefaults.G();
      }

      try {
        return obj.Lr(configurationString);
      } catch (EngineException ex) {
        throw new InShipFedexmgrException(ex);
      }
    }

    public void RegisterCSPUser() {
      if (!rtk_pass) {
        LicenseHelper.G(25, typeof(Fedexmgr), rtk);
        rtk_pass = true;
      }
      try {
        // After the license step, hands the work to the engine's GetResponseXml.
        obj.GetResponseXml();
      } catch (EngineException ex) {
        throw new InShipFedexmgrException(ex);
      }
    }

    public void Subscribe() {
      if (!rtk_pass) {
        LicenseHelper.G(25, typeof(Fedexmgr), rtk);
        rtk_pass = true;
      }
      try {
        // Uses the same license step and exception conversion as RegisterCSPUser, but calls the
        // engine's GetRequestXml.
        obj.GetRequestXml();
      } catch (EngineException ex) {
        throw new InShipFedexmgrException(ex);
      }
    }

    #endregion

  }
}
