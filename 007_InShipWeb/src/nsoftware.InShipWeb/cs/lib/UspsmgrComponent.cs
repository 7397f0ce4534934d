using MimeCore;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace nsoftware.InShip {
/// <summary>   
///   The USPSMgr component validates addresses, manages shipping services, and purchases postage.
/// </summary>
/// <remarks>
///   <para> USPS user must have a commercial account with the U.S. Postal Service allowing the electronic generation of shipping labels.
/// Live transactions will be charged to the provided account.</para>
/// <para>Restrictions on weight, product, size, and value ranges apply when shipping with USPS.
/// Please see the USPS documentation for more details.</para>
/// </remarks>
/// 

[DefaultEvent("OnSSLStatus")]
[LicenseProvider(typeof(UspsmgrExtraValues))]
    public class Uspsmgr : System.Web.UI.Control, IPaymentErrorNotifier, IComponentEvents {
    /// <summary>
    /// Every property and method delegates to this engine instance. The constructor creates it and
    /// Dispose releases it.
    /// </summary>
    private PostageAccount obj;
    private object syncObj;
    private string rtk;
    private License lob;

  #region Constructors

    /// <summary>
    /// Reading HttpContext.Current is kept in its own method so that GetHttpContext can wrap the
    /// whole access in a try block.
    /// </summary>
    static object GetHttpContextBase() {
      return System.Web.HttpContext.Current;
      }

    /// <summary>
    /// Any exception while reading the current request context is treated as "no web request", so
    /// the constructor falls through to the plain LicenseManager.Validate path.
    /// </summary>
    static object GetHttpContext() {
      try {
        return GetHttpContextBase();
        }
      catch {
        return null;
        }
      }

    public Uspsmgr() : this(null,null) {}
    public Uspsmgr(string rtk) : this(null, rtk) { }
    public Uspsmgr(IContainer container) : this(container, null) { }

   /// <summary>
   /// Records that the runtime license check has already run for this instance. Public methods test
   /// it so the check runs at most once after it succeeds.
   /// </summary>
   private bool rtk_pass = false;
   public Uspsmgr(IContainer container, string rtk) {
     // Registering with the container lets the designer dispose this control together with the
     // container.
     if(container != null) {
       container.Add(this);
     } //container.Add
     try {
        // syncObj is always null at this point in a constructor, so every instance gets its own
        // lock object.
        if(syncObj == null) syncObj = new object(); // sync object is one per instance
        this.obj = new PostageAccount(this, syncObj);
       // Z is the same call the Timeout setter uses, so this applies the 60-second default
       // declared on Timeout.
       this.obj.Z(60);
     } catch (EngineException) {
     }
      // The license checks are tried in order and the first that applies wins: no runtime license
      // needed, then an explicit key, then a web request at runtime, then standard validation.
      if(LicenseChecker.v()) {
      this.rtk_pass = true; //if no runtime license required
      } else if(rtk != null) {
          // An explicit key is kept so RuntimeLicense returns it without deriving one.
          this.rtk = rtk;
          LicenseHelper.G(45,typeof(Uspsmgr), rtk);
          this.rtk_pass = true;
     } else if(GetHttpContext() != null &&
               (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)) {
       // The lock on typeof(LicenseManager) serializes this context swap with any other code that
       // locks the same type object.
       System.Type _tp;
       lock (_tp=typeof(LicenseManager)){
         LicenseContext _context = LicenseManager.CurrentContext;
         try{
           // While a web request is running, the current context is temporarily replaced by
           // EmbeddedLicenseContext for this one validation.
           LicenseManager.CurrentContext = new EmbeddedLicenseContext();
           // LockContext stops other code from changing LicenseManager.CurrentContext until it is
           // unlocked with the same key.
           LicenseManager.LockContext( licenseManagerLock );
           // A failure here is swallowed and rtk_pass stays false, so the check is retried on the
           // first public method call instead of failing construction.
           LicenseManager.Validate(typeof(Uspsmgr),this);
         }
         catch(Exception) {}
         finally {
           // The context must be unlocked before it is restored, because setting CurrentContext
           // while it is locked throws InvalidOperationException.
           LicenseManager.UnlockContext( licenseManagerLock );
           LicenseManager.CurrentContext = _context;
         }
       }
     } else {
       // LicenseManager.Validate throws LicenseException when no valid license is found, so
       // construction fails on this path. The returned license is kept so MyDispose can release
       // it.
       lob = LicenseManager.Validate(typeof(Uspsmgr), this);
     }

  } //.ctor

  // Releases the license and all resources used by the engine.
  private void MyDispose() {
    // lob is set to null after disposal so a second Dispose call does not dispose the license
    // again.
    if (lob != null) {
      lob.Dispose();
      lob = null;
    } //lob
    if(obj != null) obj.Dispose();
  } //Dispose
    #endregion




    #region Runtime License

  /// <summary>
  /// This is a private static key, so only this class can unlock the LicenseManager context it
  /// locked.
  /// </summary>
  private static readonly object licenseManagerLock = new object();
           /// <summary>
      /// Runtime license key (derived automatically from the development license).
      /// </summary>
    [Category("USPSMgr")]
    [Browsable(false)]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public string RuntimeLicense {
    get  {
     // A non-empty cached or assigned key is returned as is. Otherwise a key is derived below.
     if (rtk != null && rtk.Length > 0) return rtk;
      else {
           try {
             int _i = 0;
             // A failure to derive the key is ignored. The getter then returns "" and never
             // returns null.
             rtk = LicenseHelper.E(45, typeof(Uspsmgr), ref _i);
          }
          catch (Exception) {}
          return rtk == null ? "": rtk;
        }
    } //get

    set { 
     // Null or empty values are ignored and keep the previous key.
     if (value != null && value.Length > 0)
      rtk = value;
     // "-" clears the key, so the next get derives it again. "-" first passes the check above, and
     // this line then overwrites it with null.
     if (value == "-")
      rtk = null;
    } //set

  } //RuntimeLicense

    #endregion



#region ASP.NET Support

    protected override void Render(System.Web.UI.HtmlTextWriter output) {
      // Output is written only when there is no current HTTP request, as on a design surface.
      // During a real request the control renders nothing.
      if (System.Web.HttpContext.Current == null) {
           output.Write(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>.");
      }
    } //Render

/// <summary>
/// {0} is the control's ToString text shown in bold, {1} is its ID, and {2} is the product text
/// passed by Render.
/// </summary>
private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

  /// <summary>
  ///   Information about the component.
  /// </summary>
    [DefaultValue("Shipping Integrator V5 - www.vendor.example")]
    [Description("Information about the component. Click to visit the product web page.")]
    [ParenthesizePropertyName(true)]
    [Editor(typeof(AboutUspsmgrTypeEditor), typeof(UITypeEditor))]
  public string About {
    // The getter always returns fixed text, and the setter discards any value. This lets designer
    // assignments to About succeed without effect.
    get { return "Shipping Integrator V5 [Build 5512]"; }
    set { }
  } //About

#endregion

#region Events

    private OnErrorHandler OnErrorDelegate;
    /// <summary>   
    ///   Information about errors during data delivery.
    /// </summary>
    /// <remarks>
    ///   The OnError event is fired in case of exceptions in the control's callback methods.
    /// </remarks>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError {
      // Synchronized add and remove lock on this instance, so concurrent subscriptions do not lose
      // handlers.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { OnErrorDelegate += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { OnErrorDelegate -= value; }
    }
    private OnNotificationHandler OnNotificationDelegate;
    /// <summary>   
    ///   Notification returned by the server upon successful request (if applicable).
    /// </summary>
    /// <remarks>
    ///   This event is fired when a notification is returned by the server. 
    /// </remarks>
    [Description("Notification returned by the server upon successful request (if applicable).")]
    public event OnNotificationHandler OnNotification {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { OnNotificationDelegate += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { OnNotificationDelegate -= value; }
    }
    private OnSSLServerAuthenticationHandler OnSSLServerAuthenticationDelegate;
    /// <summary>   
    ///   Fired after the server presents its certificate to the client.
    /// </summary>
    /// <remarks>
    ///   This event is fired after the server presents its certificate to the client. The client can examine the certificate and instruct the component to either accept or reject the certificate.
    /// </remarks>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { OnSSLServerAuthenticationDelegate += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { OnSSLServerAuthenticationDelegate -= value; }
    }
    private OnSSLStatusHandler OnSSLStatusDelegate;
    /// <summary>   
    ///   Shows the progress of the secure connection.
    /// </summary>
    /// <remarks>
    ///   This event is fired to indicate changes in the state of the connection.
    /// </remarks>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { OnSSLStatusDelegate += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { OnSSLStatusDelegate -= value; }
    }
#endregion

      /// <summary>
      /// Gets or sets an object that can be used to synchronize access to this component.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      [Description("Gets or sets an object that can be used to synchronize access to this component.")]
      public object SyncRoot {
          get {
          return obj.y();
          }
          set {
          obj.A(value);
          }
      }

      /// <summary>  This event is fired in case of exceptions in the control's callback methods.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // Nothing is built when no handler is attached. A handler exception is wrapped with code -1
      // and passed to the engine. OnError is not raised again here, because the failing handler is
      // OnError itself.
      if(OnErrorDelegate != null) {
              UspsmgrErrorEventArgs e = new UspsmgrErrorEventArgs();
              e.Charset = this.obj.b();
              e._ErrorCode = errorCode; e._Description = description;
              try {
                OnErrorDelegate(this, e);
              } catch (Exception ex) {
                  EngineException _ex;
                  _ex = new EngineException(ex, -1, "External application error: " + ex.Message);
                  obj.w(_ex);
              }

      }
    } //FireError
      /// <summary>   This event is fired when a notification is returned by the server.  </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotification(string message) {
    // If the OnNotification handler throws, the exception is wrapped with code -1 and reported
    // through OnError first, if attached, and then passed to the engine. The error args built for
    // this report carry no Charset.
    if (OnNotificationDelegate != null) {
      UspsmgrNotificationEventArgs e = new UspsmgrNotificationEventArgs();
      e.Charset = this.obj.b();
      e._Message = message;
      try {
        OnNotificationDelegate(this, e);
                      }
      catch (Exception ex) {
                  EngineException _ex;
                  _ex = new EngineException(ex, -1, "External application error: " + ex.Message);
        if(OnErrorDelegate != null) {
          UspsmgrErrorEventArgs ee = new UspsmgrErrorEventArgs();
          ee._ErrorCode = _ex.v(); ee._Description = _ex.y();
          OnErrorDelegate(this, ee);
                }
        obj.w(_ex);
                      }
                  }
              } //FireNotification
      /// <summary>   This event is fired after the server presents its certificate to the client.  </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    // accept must have at least one element when a handler is attached. Element 0 carries the
    // current decision in, and the handler's choice is returned through it. With no handler
    // attached, accept[0] is left unchanged.
    if (OnSSLServerAuthenticationDelegate != null) {
      UspsmgrSSLServerAuthenticationEventArgs e = new UspsmgrSSLServerAuthenticationEventArgs();
      e.Charset = this.obj.b();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject; e._CertIssuer = certIssuer; e._Status = status; e._Accept = accept[0];
      try {
        OnSSLServerAuthenticationDelegate(this, e);
                      }
      catch (Exception ex) {
                  EngineException _ex;
                  _ex = new EngineException(ex, -1, "External application error: " + ex.Message);
        if(OnErrorDelegate != null) {
          UspsmgrErrorEventArgs ee = new UspsmgrErrorEventArgs();
          ee._ErrorCode = _ex.v(); ee._Description = _ex.y();
          OnErrorDelegate(this, ee);
                }
        obj.w(_ex);
      }
      // The handler's Accept value is written back even when the handler threw, because this runs
      // after the catch block.
      accept[0] = e._Accept;
    }
  } //FireSSLServerAuthentication
      /// <summary>   This event is fired to indicate changes in the state of the connection.  </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
    // Handler exceptions follow the same path as FireNotification: code -1, OnError if attached,
    // then the engine.
    if (OnSSLStatusDelegate != null) {
      UspsmgrSSLStatusEventArgs e = new UspsmgrSSLStatusEventArgs();
      e.Charset = this.obj.b();
      e._Message = message;
      try {
        OnSSLStatusDelegate(this, e);
                      }
      catch (Exception ex) {
                  EngineException _ex;
                  _ex = new EngineException(ex, -1, "External application error: " + ex.Message);
        if(OnErrorDelegate != null) {
          UspsmgrErrorEventArgs ee = new UspsmgrErrorEventArgs();
          ee._ErrorCode = _ex.v(); ee._Description = _ex.y();
          OnErrorDelegate(this, ee);
                }
        obj.w(_ex);
                      }
                  }
              } //FireSSLStatus

/* Other Public Methods */
  /// <summary>
  ///   Frees all resources associated with the control.
  /// </summary>
  public override void Dispose() {
      // base.Dispose runs in finally, so the control is disposed even if releasing the license or
      // engine throws.
      try {
    this.MyDispose();
      }
      finally {
      base.Dispose();
      }
  } //Dispose

  #region Firewall Type

  /// <summary>
  ///   A set of properties related to firewall access.
  /// </summary>
  /// <subcategory>Configuration</subcategory>
	[Description("A set of properties related to firewall access.")]
     [Category("USPSMgr")] [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public Firewall Firewall {
		get { 
      try {
      // Each read wraps the engine data in a new Firewall object, so two reads return different
      // instances. Null engine data gives null.
      FirewallData _val = obj.Mw();
      return _val == null ? null : new Firewall(_val); 
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex);	}
    }
		set { 
			try {
			// Assigning null passes null to the engine instead of unwrapping.
			obj.Mw( value == null ? null : value.Unwrap() );
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex); }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
     // The designer writes Firewall only when it is non-null. The other ShouldSerialize methods
     // follow the same rule for their properties.
     return Firewall != null;
     }
  #endregion

  #region Proxy Type

  /// <summary>
  ///   A set of properties related to proxy access.
  /// </summary>
  /// <subcategory>Configuration</subcategory>
     [Category("USPSMgr")] [Browsable(true)]
	[Description("A set of properties related to proxy access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public Proxy Proxy {
		get { 
      try {
      ProxyEntry _val = obj.LO();
      return _val == null ? null : new Proxy(_val); 
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex);	}
    }
		set { 
			try {
			obj.Fx( value == null ? null : value.Unwrap() );
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex); }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
     return Proxy != null;
     }
  #endregion

  #region SSL Properties

  /// <summary>
  ///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
  /// </summary>
  /// <remarks>
  ///   <para>The component will accept the server certificate if SSL is enabled, and the certificate supplied to this method is the same as the one the server presents. </para>
  /// <para>The expected value for this property is the base64-encoded representation of the certificate in DER format. </para>
  /// </remarks>
	[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
     [Category("USPSMgr")] [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public Certificate SSLAcceptServerCert {
		get { 
      try {
      CertificateData _val = obj.MT();
      return _val == null ? null : new Certificate(_val); 
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex);	}
    }
		set { 
			try {
			obj.Mj( value == null ? null : value.Unwrap() );
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex); }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return (SSLAcceptServerCert != null);
      }

  /// <summary>
  ///   The certificate to be used during SSL negotiation.
  /// </summary>
  /// <remarks>
  ///   <para>The certificate contained within this property will be used during SSL/TLS negotiations.</para>
  /// <para>Client certificates are a means of leveraging public key infrastructure (PKI) to provide further assertions about the identity of the client to the server. Client certificates are typically used to represent processes, applications, and/or devices instead of user identities. This property allows the component to provide a client certificate (unsolicited) if asked, or even if not asked depending on the server's configuration. </para>
  /// <para>The expected value for this property is the base64-encoded representation of the certificate in DER format. It is also possible to specify a location to obtain the client certificate such as LOCAL MY CURRENTUSER\MyCertificate, and depending on the type of the store additional fields (CertStore, CertStorePassword, or CertSubject) may be necessary to further specify this location. </para>
  /// <para>Note: If a client certificate is specified, and the server requests a Client certificate, the client certificate is not known by the server,  and the connection is broken. If the server does not request a client certificate, the connection is not broken, nor is it an error.  In some SSL based protocols such as HTTPS, once the connection is broken, there is no means to negotiate a new connection, therefore, specifying a client certificate in situations where a client certificate is not requested by the server or is unknown to the server may cause the connection to fail. </para>
  /// <para>Note: Client side authentication is an aspect of connection negotiation that is controlled by the server and client in various ways.  Please examine the documentation for your third party server and client implementations to properly use this configuration item. </para>
  /// </remarks>
	[Description("The certificate to be used during SSL negotiation.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
     [Category("USPSMgr")] [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public Certificate SSLCert {
		get { 
      try {
      CertificateData _val = obj.ME();
      return _val == null ? null : new Certificate(_val); 
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex);	}
    }
		set { 
			try {
			obj.MC( value == null ? null : value.Unwrap() );
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex); }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return (SSLCert != null);
      }

  /// <summary>
  ///   The server certificate for the last established connection.
  /// </summary>
  /// <remarks>
  ///   This is a read-only property that returns the server certificate for the last established connection.  
  /// </remarks>
    [Category("USPSMgr")] [Browsable(true)]
    [ReadOnly(true)]
	[Description("The server certificate for the last established connection.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public Certificate SSLServerCert {
		get { 
      try {
      CertificateData _val = obj.MA();
      return _val == null ? null : new Certificate(_val); 
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex);	}
    }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      // The server certificate only reflects the last connection, so it is never written by the
      // designer.
      return false;
      }

  #endregion

  #region USPSAccount Type

  /// <summary>
  ///   Login information for USPS.
  /// </summary>
  /// <subcategory>USPS</subcategory>
	[Description("Login information for USPS.")]
     [Category("USPSMgr")] [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public USPSAccount USPSAccount {
		get { 
      try {
      // The engine is cast to PostageApiClient to read the account settings, while the setter
      // calls SetSettings on obj directly.
      ShipAddress _val = ((PostageApiClient)obj).GetSettings();
      return _val == null ? null : new USPSAccount(_val); 
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex);	}
    }
		set { 
			try {
			obj.SetSettings( value == null ? null : value.Unwrap() );
			} catch (EngineException ex) { throw new InShipUspsmgrException(ex); }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeUSPSAccount() {
     return USPSAccount != null;
     }
  #endregion

    #region Bridled Properties (Browsable, non-Designer-Serialized)

  /// <summary>
  ///   Remaining postage balance after re-credit in dollars and cents.
  /// </summary>
  /// <remarks>
  ///   This is not supported at Endicia.
  /// </remarks>
     [Category("USPSMgr")] [Browsable(true)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Description("Remaining postage balance after re-credit in dollars and cents.")]
    public string PostageBalance {
      get { 
      try {
        // This value is read-only. The engine's response text is returned on each read, with
        // engine errors translated to InShipUspsmgrException.
        return obj.GetResponseText();
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
    }
    }
  /// <summary>
  ///   A timeout for the component.
  /// </summary>
  /// <remarks>
  ///   A timeout for the component.  Networking operations started by this component will be canceled if they do not 
  ///   complete within the time period specified by this property.  A value of 0 indicates that no timeout period is 
  ///   applied to the component  Note that this is a period of time subject to the capabilities of the OS, Laptop and Server hardware.  The Timeout
  ///   property may not be adequate in some environments.  Timeout values less than 60 seconds are not recommended. 
  /// </remarks>
     [Category("USPSMgr")] [Browsable(true)]
    [DefaultValue(60)]
    [Description("A timeout for the component.")]
    public int Timeout {
      get { 
      try {
        return ((ITimeoutSettings)obj).My();
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
    }
      set {
      try {
        // This is the same call the constructor uses with 60, which matches DefaultValue(60).
        obj.Z(value);
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
    }
    }
    #endregion

	#region Method - ChangePassPhrase

    /// <summary>   
    ///	Changes the client's pass phrase.
    /// </summary>
    /// <remarks>
    ///   This method may be used to change the "client pass phrase" required to access 
    ///   the internal key store data.
    /// </remarks>
    /// <param name="newPassPhrase"> A pass phrase to decrypt the key store. If this value is empty, no
    ///pass phrase will be used during encryption.</param>
    public void ChangePassPhrase (string newPassPhrase) {
    // This is the deferred runtime license check, with rtk possibly null. rtk_pass is set only
    // after G returns, so if G throws, the next call tries again. Each public method begins with
    // this same line.
    if(!this.rtk_pass) { LicenseHelper.G(45,typeof(Uspsmgr),rtk); this.rtk_pass = true; }
      try {
		obj.ChangePassPhrase(newPassPhrase);
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
	} //ChangePassPhrase


	#endregion

	#region Method - Config

    /// <summary>   
    ///	Sets or retrieves a configuration setting.
    /// </summary>
    /// <remarks>
    ///   Sets or retrieves a configuration setting.
    /// </remarks>
    /// <param name="configurationString"> A string containing the configuration settings.</param>
    public string Config (string configurationString) {
    if(!this.rtk_pass) { LicenseHelper.G(45,typeof(Uspsmgr),rtk); this.rtk_pass = true; }
    // "NodeID" is answered before the engine is consulted. The match is exact and case-sensitive,
    // so other spellings go to the engine.
    if(configurationString == "NodeID") return ConfigDefaults.G();
      try {
		return ((LicenseChecker)obj).Lr(configurationString);
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
	} //Config


	#endregion

	#region Method - GetAccountStatus

    /// <summary>   
    ///	Retrieves Information about a customer account.
    /// </summary>
    /// <remarks>
    ///   Retrieves information about a customer account (i.e. Postage Balance).
    /// </remarks>
    public void GetAccountStatus () {
    if(!this.rtk_pass) { LicenseHelper.G(45,typeof(Uspsmgr),rtk); this.rtk_pass = true; }
      try {
		obj.GetRequestText();
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
	} //GetAccountStatus


	#endregion

	#region Method - Recredit

    /// <summary>   
    ///	Charges the specified amount to change the account balance.
    /// </summary>
    /// <remarks>
    ///   <para>Charges the specified amount to change the account balance</para>
    /// <para>USPS works slightly differently than other shipping providers.  Rather than "remembering" the balance left on the account, we need to specify how much to recredit the account by.For example, if the account has 50 credits and we want the end result to be 100 credit, $50 must be in the Amount property when calling this method. </para>
    /// </remarks>
    /// <param name="amount"> Specifies the amount (in dollars and cents) to add to the account.</param>
    public void Recredit (string amount) {
    // amount is the sum to add, not the target balance. With 50 on the account and 100 wanted,
    // pass "50".
    if(!this.rtk_pass) { LicenseHelper.G(45,typeof(Uspsmgr),rtk); this.rtk_pass = true; }
      try {
		obj.RecreditAccount(amount);
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
	} //Recredit


	#endregion

	#region Method - Refund

    /// <summary>   
    ///	Requests a refund for a shipping label or stamp.
    /// </summary>
    /// <remarks>
    ///   Requests a refund for the specified shipping label or stamp.
    /// </remarks>
    /// <returns>
    ///  A boolean value indicating if the label is eligible for a refund (true) or not (false).
    /// </returns>
    /// <param name="id"> The id of the label/stamp.</param>
    /// <param name="idType"> Indicates if the specified id is the label's id or the tracking number. Specify 1 to indicate by tracking number.</param>
    public bool Refund (string id, int idType) {
    if(!this.rtk_pass) { LicenseHelper.G(45,typeof(Uspsmgr),rtk); this.rtk_pass = true; }
      try {
		// idType 1 selects lookup by tracking number, as the parameter documentation states.
		return obj.RequestRefund(id,idType);
      }
      catch (EngineException ex) {
        throw new InShipUspsmgrException(ex);
      }
	} //Refund


	#endregion

#region Event Arg Classes
    public delegate void OnErrorHandler(object sender, UspsmgrErrorEventArgs e);
    public delegate void OnNotificationHandler(object sender, UspsmgrNotificationEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, UspsmgrSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, UspsmgrSSLStatusEventArgs e);
#endregion


	} //Uspsmgr



  sealed class UspsmgrExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context,
      Type type, object instance, bool allowExceptions) {
	    int _i = 0;
      LicenseBlob l = null;

   // Returning null with no context reports that no license is available.
   if(null == context) {
     return null;
   }
    if(context.UsageMode == LicenseUsageMode.Runtime) {
      string s = null;
      // A SecurityException while reading the saved key is treated as no saved key.
      try { s = context.GetSavedLicenseKey(type, null); }
      catch (SecurityException) {}
        if(s != null) {
          // The saved key is passed to the blob as Encoding.Default bytes with a trailing NUL. It
          // is also copied to RuntimeLicense, which assumes instance is a Uspsmgr.
          l = new LicenseBlob(System.Text.Encoding.Default.GetBytes(s + "\0"));
         ((Uspsmgr)instance).RuntimeLicense = s;
        }
        // At runtime with a saved key, that blob is returned and no key is derived.
        if(l != null) return l;
      }
    
    // l is always null here, because a non-null blob has already been returned. This path runs at
    // design time, or at runtime when no key was saved.
    if(l == null) {
      string rtk = null;
      // A derived key is stored in the context so it can be saved with the application. A failure
      // to derive it is ignored, and nothing is saved.
      try { rtk = LicenseHelper.E(45, type, ref _i); } catch (Exception) {}
      if(rtk != null) context.SetSavedLicenseKey(type, rtk);
       }
    // An empty blob is still returned, so validation through this provider is not refused at this
    // point.
    return new LicenseBlob(null);
  } //GetLicense

}//UspsmgrExtraValues

[ComVisible(false)]
public class AboutUspsmgrTypeEditor : ProductLinkEditor {
  public override object EditValue(ITypeDescriptorContext context,
    IServiceProvider provider, object value) {
    return OpenProductPage(45, context, provider, value);
  }
}


#region Exception Type
  /// <summary>   
  ///  The exception that is thrown when an error occurs on the USPSRates component.
  /// </summary>
  /// <remarks>
  ///   The exception that is thrown when an error occurs on the USPSRates component.  InShipUspsratesException inherits from InShipException.
  /// </remarks>
    [Serializable]  
  public class InShipUspsratesException : InShipException {
    public InShipUspsratesException() : base() { }
    public InShipUspsratesException(string msg) : base(msg) { }
    public InShipUspsratesException(string msg, Exception e) : base(msg, e) { }
    /// <summary>
    /// This constructor is required so instances can be deserialized by the serialization
    /// infrastructure.
    /// </summary>
    protected InShipUspsratesException(
      SerializationInfo info, StreamingContext context) : base(info, context) { }
    [SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);
    }
    /// <summary>
    /// This constructor wraps an engine error so its details reach callers through the public
    /// exception type.
    /// </summary>
    internal InShipUspsratesException(EngineException e) : base(e) { }
}  //InShipUspsratesException

#endregion

#region Event Types
/// <summary>   
///  The event args class used by USPSRates.
/// </summary>
/// <remarks>
///   The event args class used by USPSRates.
/// </remarks>

public class UspsratesErrorEventArgs : EventArgs {
  internal string Charset = null;

/// <summary>   
/// The error code supplied by the component.
/// </summary>
/// <remarks>
/// The error code supplied by the component.
/// </remarks>

	public int ErrorCode {
		get { return _ErrorCode; }
	}
internal int _ErrorCode = 0;
/// <summary>   
/// The error description supplied by the component.
/// </summary>
/// <remarks>
/// The error description supplied by the component.
/// </remarks>

	public string Description {
		get { return _Description; }
	}
internal string _Description = null;

} //UspsratesErrorEventArgs

/// <summary>   
///  The event args class used by USPSRates.
/// </summary>
/// <remarks>
///   The event args class used by USPSRates.
/// </remarks>

public class UspsratesNotificationEventArgs : EventArgs {
  internal string Charset = null;

/// <summary>   
/// The message text of the notification.
/// </summary>
/// <remarks>
/// The message text of the notification.
/// </remarks>

	public string Message {
		get { return _Message; }
	}
internal string _Message = null;


} //UspsratesNotificationEventArgs

/// <summary>   
///  The event args class used by USPSRates.
/// </summary>
/// <remarks>
///   The event args class used by USPSRates.
/// </remarks>

public class UspsratesSSLServerAuthenticationEventArgs : EventArgs {
  internal string Charset = null;

/// <summary>   
/// The encoded copy of the server certificate received.
/// </summary>
/// <remarks>
/// The encoded copy of the server certificate received.  This may be absent if only status information is supplied to this event.
/// </remarks>

	public byte[] CertEncodedB {
		get { return _CertEncodedB; }
	}
/// <summary>   
/// The encoded copy of the server certificate received.
/// </summary>
/// <remarks>
/// The encoded copy of the server certificate received.  This may be absent if only status information is supplied to this event.
/// </remarks>

	public string CertEncoded {
		// The text form decodes the same bytes with the event's Charset. It is computed on each
		// read and not cached.
		get { return TextDecoder.x(CertEncodedB, Charset); }
	}
internal byte[] _CertEncodedB = null;
/// <summary>   
/// The subject of the certificate.
/// </summary>
/// <remarks>
/// The subject of the certificate.  This may be absent if only status information is supplied to this event.
/// </remarks>

	public string CertSubject {
		get { return _CertSubject; }
	}
internal string _CertSubject = null;
/// <summary>   
/// The issuer of the certificate.
/// </summary>
/// <remarks>
/// The issuer of the certificate.  This may be absent if only status information is supplied to this event.
/// </remarks>

	public string CertIssuer {
		get { return _CertIssuer; }
	}
internal string _CertIssuer = null;
/// <summary>   
/// A status report on the server certificate.
/// </summary>
/// <remarks>
/// A status report on the server certificate.  Normally this event is fired with a value of "OK" for the status, and the server certificate information preceding it.  If the connection is to fail based on information supplied in the server certificate, this event is fired with the error status prior to firing the error event.
/// This status may also be supplied if the protocol supports sending certificate status in plain text.
/// </remarks>

	public string Status {
		get { return _Status; }
	}
internal string _Status = null;
/// <summary>   
/// By default the Accept parameter is set to false. When set to true, the connection will be accepted as if the server certificate was validated by a CA.
/// </summary>
/// <remarks>
/// By default the Accept parameter is set to false. When set to true, the connection will be accepted as if the server certificate was validated by a CA. This parameter can be used to 'pin' a certificate by setting it to true when a specific certificate is received.
/// </remarks>

	public bool Accept {
		// Accept is the only settable member, because its value is read back by the code that
		// fired the event. The default is false unless the caller passed true.
		get { return _Accept; }
		set { _Accept = value; }
	}
internal bool _Accept = false;
} //UspsratesSSLServerAuthenticationEventArgs

/// <summary>   
///  The event args class used by USPSRates.
/// </summary>
/// <remarks>
///   The event args class used by USPSRates.
/// </remarks>

public class UspsratesSSLStatusEventArgs : EventArgs {
  internal string Charset = null;

/// <summary>   
/// The message text supplied by the component.
/// </summary>
/// <remarks>
/// The message text supplied by the component.
/// </remarks>

	public string Message {
		get { return _Message; }
	}
internal string _Message = null;


} //UspsratesSSLStatusEventArgs

#endregion



}  //InShip
