/*
 * Wraps a rate-request engine, MimeCore.RateRequestBuilder2, as an ASP.NET server control. The
 * constructor builds the engine, passes it this component and a private lock object, seeds its
 * request fields with defaults, and chooses how licensing is checked. Most public properties
 * translate between the engine's raw data and wrapper classes or enums, and convert
 * MimeCore.EngineException into the component's exception types. Config, GetRates and Reset finish
 * any deferred license check before they reach the engine. The Fire methods package event data
 * into the args classes below and invoke attached handlers, while FedexratesExtraValues supplies
 * licenses to LicenseManager.Validate and stores the saved key back on the instance.
 */
namespace nsoftware.InShip {
  using System;
  using System.Text;
  using System.Web.UI;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;
  using System.Security.Permissions;
  using MimeCore;

  /// <summary>
  /// The LicenseProvider attribute is what makes LicenseManager.Validate(typeof(Fedexrates), this)
  /// in the constructor call FedexratesExtraValues.GetLicense for this type.
  /// </summary>
  [System.ComponentModel.LicenseProviderAttribute(typeof(FedexratesExtraValues))] 
  [System.ComponentModel.DefaultEvent("OnSSLStatus")]
  public class Fedexrates : System.Web.UI.Control 
, MimeCore.IRateErrorNotifier
, MimeCore.IComponentEvents
{
    /// <summary>
    /// A single static key shared by all instances, passed to LicenseManager.LockContext and
    /// UnlockContext so the temporary license context cannot be replaced while Validate runs.
    /// </summary>
    private static readonly Object licenseManagerLock = new Object(); 
    /// <summary>
    /// The engine behind almost every property and method here. It stays null if the
    /// RateRequestBuilder2 constructor throws, which is why MyDispose tests it.
    /// </summary>
    private MimeCore.RateRequestBuilder2 obj;
    /// <summary>
    /// Created once per instance and handed to the engine's constructor. Nothing else in this class
    /// reads it afterwards.
    /// </summary>
    private Object syncObj;
    /// <summary>
    /// Runtime license key. It is filled from the constructor argument, from the RuntimeLicense
    /// setter (which GetLicense also calls), or lazily by the RuntimeLicense getter.
    /// </summary>
    private string rtk;       
    /// <summary>
    /// License returned by LicenseManager.Validate on the non-web path. It is released in
    /// MyDispose.
    /// </summary>
    private System.ComponentModel.License lob;
    /// <summary>
    /// Format string used only by Render. {0} receives the component, {1} its ID and {2} a fixed
    /// text.
    /// </summary>
    private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

    /// <summary>
    /// Backing delegates for the four events. They are null until a handler is added, and each Fire
    /// method tests them for null before doing any work.
    /// </summary>
    private OnErrorHandler onErrorHandler;
    private OnNotificationHandler onNotificationHandler;
    private OnSSLServerAuthenticationHandler onSSLServerAuthenticationHandler;
    private OnSSLStatusHandler onSSLStatusHandler;

    /// <summary>
    /// True once a license check has succeeded. Config, GetRates and Reset test it so that
    /// LicenseHelper.G runs at most once after a success.
    /// </summary>
    private bool rtk_pass = false;


    
    /// <summary>
    /// Reads HttpContext.Current, which is null outside a web request.
    /// </summary>
    private static object GetHttpContextBase() { return System.Web.HttpContext.Current; }
    
    /// <summary>
    /// Any exception raised while reading the current context is turned into null, so the
    /// constructor then takes the plain LicenseManager.Validate path.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return GetHttpContextBase();
      } catch {
        return null;
      }
    }

    /// <summary>
    /// The shorter constructors all forward here with null for the container and/or the runtime
    /// key.
    /// </summary>
    public Fedexrates() : this(null, null) { }
    public Fedexrates(string rtk) : this(null, rtk) { }

    public Fedexrates(System.ComponentModel.IContainer container) : this(container, null) { }
    /// <summary>
    /// When a container is supplied, the component is added to it, so disposing that container also
    /// disposes this component.
    /// </summary>
    public Fedexrates(System.ComponentModel.IContainer container, string rtk) {
      if (null != container) {
        container.Add(this);
      }
      try {
        syncObj = new Object();
        // Each seed call uses the same engine setter that a property setter below uses, and each
        // seed value matches that property's DefaultValue attribute. For example,
        // SetDeclaredValue("0.00") backs InsuredValue, Z(60) backs Timeout and
        // SetApiVersion("1.0") backs TotalWeight. An EngineException during seeding is swallowed,
        // so construction still completes.
        obj = new MimeCore.RateRequestBuilder2(this, syncObj);obj.CountryCodeValue("");
obj.ServiceName(0);
obj.ReferenceTypeName(0);
obj.SetHomeDeliveryDate("");
obj.SetPhoneNumber("");
obj.SpecialServiceName(0);
obj.SetDeclaredValue("0.00");
obj.SetWeightUnits(0);
obj.PaymentTypeName(0);
obj.SetShipDate("");
obj.AddSpecialServiceFlag(0L);
obj.Z(60);
obj.SetApiVersion("1.0");
      } catch (MimeCore.EngineException) {
      }

      // Three license paths. If LicenseChecker.v() is true, or a key was passed in and
      // LicenseHelper.G accepts it, rtk_pass is set now. Otherwise LicenseManager is used and
      // rtk_pass stays false, so the first Config, GetRates or Reset call runs LicenseHelper.G
      // with whatever rtk holds by then.
      if (MimeCore.LicenseChecker.v()) {
        rtk_pass = true;
      } else if (null != rtk) {
        this.rtk = rtk;
        MimeCore.LicenseHelper.G(21, typeof(Fedexrates), rtk);
        rtk_pass = true;
      } else {
        // Inside a web request at run time, validation goes through an EmbeddedLicenseContext
        // instead of the current context. Any failure on this path is swallowed, so the check is
        // left to the deferred LicenseHelper.G call.
        if (null != GetHttpContext() && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
          // Locking on the LicenseManager type serializes the swap of the process-wide
          // CurrentContext across threads and instances.
          lock (typeof(System.ComponentModel.LicenseManager)) {
            System.ComponentModel.LicenseContext prev = System.ComponentModel.LicenseManager.CurrentContext;
            try {
              // The context must be replaced before LockContext. Once the context is locked,
              // LicenseManager rejects changes to CurrentContext until UnlockContext is called
              // with the same key.
              System.ComponentModel.LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
              System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
              System.ComponentModel.LicenseManager.Validate(typeof(Fedexrates), this);
            }
            catch (System.Exception) {
            }
            finally {
              // Unlocking comes before restoring prev because assigning CurrentContext while it is
              // locked would throw.
              System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
              System.ComponentModel.LicenseManager.CurrentContext = prev;
            }
          }
        } else {
          // Outside a web request, Validate throws LicenseException if no license is granted, so
          // construction fails. A granted license is kept in lob.
          lob = System.ComponentModel.LicenseManager.Validate(typeof(Fedexrates), this);
        }
      }
    }    
  
    /// <summary>
    /// lob is set to null after disposal so a second call does not dispose it again.
    /// </summary>
    private void MyDispose() {
      if (null != lob) {
        lob.Dispose();
        lob = null;
      }
      // The null check covers an engine that was never created because its constructor threw.
      if (null != obj) obj.Dispose();
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Category("FedExRates")]
    [DefaultValue("")]
    public string RuntimeLicense {
      // Returns a cached non-empty key when there is one. Otherwise it asks LicenseHelper.E for a
      // key, caches the result in rtk, and ignores any exception from that call.
      get { 
        if ((null != rtk) && (rtk.Length > 0)) return rtk;
        try {
          int status = 0;
          rtk = MimeCore.LicenseHelper.E(21, typeof(Fedexrates), ref status);
        } catch (Exception) {
        }
        // The getter never returns null: a missing key becomes "".
        return null != rtk ? rtk : "";
      }
      set { 
        // Null or empty values are ignored, so they cannot erase a key. The value "-" is first
        // stored and then replaced with null by the next line, which clears the key; a later get
        // will then try LicenseHelper.E again.
        if ((null != value) && (value.Length > 0)) rtk = value;
        if (value == "-") rtk = null;
      }
    }

    /// <summary>
    /// MyDispose runs inside try so that Control.Dispose in the finally block still runs if
    /// releasing the license or the engine throws.
    /// </summary>
    public override void Dispose() { 
      try {
        MyDispose();
      } finally {
        base.Dispose();
      }

    }

    /// <summary>
    /// Writes the template only when there is no current HttpContext. During a real request the
    /// control renders nothing.
    /// </summary>
    protected override void Render(HtmlTextWriter output) {
      if (System.Web.HttpContext.Current == null) {
          output.Write(String.Format(aspxRenderTemplate, this, ID,
                "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
      }
    }

    [DefaultValue("Shipping Integrator V5 - www.vendor.example")]
    [Editor(typeof(AboutFedexratesTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("Information about the component. Click to visit the product web page.")]
    [ParenthesizePropertyName(true)]
    public string About {
      // The setter discards every value, so the getter always returns this constant string.
      get { return "Shipping Integrator V5 [Build 5512]"; }
      set { }
    }

    /// <summary>
    /// Each add and remove is marked Synchronized, so it holds the instance lock while
    /// Delegate.Combine or Delegate.Remove builds the new invocation list. This keeps concurrent
    /// subscriptions from losing one another. The same pattern is used for all four events.
    /// </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { onErrorHandler = (OnErrorHandler)Delegate.Combine(onErrorHandler, value); }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { onErrorHandler = (OnErrorHandler)Delegate.Remove(onErrorHandler, value); }
    }

    [Description("Notification returned by the server upon successful request (if applicable).")]
    public event OnNotificationHandler OnNotification {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { onNotificationHandler = (OnNotificationHandler)Delegate.Combine(onNotificationHandler, value); }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { onNotificationHandler = (OnNotificationHandler)Delegate.Remove(onNotificationHandler, value); }
    }

    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { onSSLServerAuthenticationHandler = (OnSSLServerAuthenticationHandler)Delegate.Combine(onSSLServerAuthenticationHandler, value); }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { onSSLServerAuthenticationHandler = (OnSSLServerAuthenticationHandler)Delegate.Remove(onSSLServerAuthenticationHandler, value); }
    }

    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { onSSLStatusHandler = (OnSSLStatusHandler)Delegate.Combine(onSSLStatusHandler, value); }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { onSSLStatusHandler = (OnSSLStatusHandler)Delegate.Remove(onSSLStatusHandler, value); }
    }
    /// <summary>
    /// Both accessors go straight to the engine (y to read, A to write). The component keeps no
    /// copy of the value.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public Object SyncRoot {
      get { return obj.y(); }
      set { obj.A(value); }
    }
    /// <summary>
    /// Does nothing unless an OnError handler is attached. A handler exception is wrapped in an
    /// EngineException with code -1 and a message prefixed "External application error: ", then
    /// passed to obj.w. OnError is not raised again here, unlike in the other Fire methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description ) {
      if (null != onErrorHandler) {
        FedexratesErrorEventArgs e = new FedexratesErrorEventArgs(); 
        // Charset is read from the engine each time an event fires.
        e.Charset = obj.b();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          onErrorHandler.Invoke(this, e);
        } catch (Exception e1) {
          MimeCore.EngineException e2 = new MimeCore.EngineException(e1, -1, "External application error: " + e1.Message);
          obj.w(e2);
        }
              }
    }    
    /// <summary>
    /// When the notification handler throws, the wrapped exception is first reported through
    /// OnError if a handler is attached, using the code and text read back from the
    /// EngineException, and is then passed to obj.w.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotification(string message ) {
      if (null != onNotificationHandler) {
        FedexratesNotificationEventArgs e = new FedexratesNotificationEventArgs(); 
        e.Charset = obj.b();
        e._Message = message;
        try {
          onNotificationHandler.Invoke(this, e);
        } catch (Exception e1) {
          MimeCore.EngineException e2 = new MimeCore.EngineException(e1, -1, "External application error: " + e1.Message);
          if (null != onErrorHandler) {
            FedexratesErrorEventArgs e3 = new FedexratesErrorEventArgs();
            e3._ErrorCode = e2.v();
            e3._Description = e2.y();
            onErrorHandler.Invoke(this, e3);
          }
          obj.w(e2);
        }
      }    
    }    
    /// <summary>
    /// accept is an in/out parameter and must have at least one element when a handler is attached.
    /// Its first element seeds e.Accept and receives the handler's decision. For example, if the
    /// engine passes {false} and the handler sets e.Accept = true, accept[0] becomes true. With no
    /// handler attached, accept is left untouched.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept ) {
      if (null != onSSLServerAuthenticationHandler) {
        FedexratesSSLServerAuthenticationEventArgs e = new FedexratesSSLServerAuthenticationEventArgs(); 
        e.Charset = obj.b();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          onSSLServerAuthenticationHandler.Invoke(this, e);
        } catch (Exception e1) {
          MimeCore.EngineException e2 = new MimeCore.EngineException(e1, -1, "External application error: " + e1.Message);
          if (null != onErrorHandler) {
            FedexratesErrorEventArgs e3 = new FedexratesErrorEventArgs();
            e3._ErrorCode = e2.v();
            e3._Description = e2.y();
            onErrorHandler.Invoke(this, e3);
          }
          obj.w(e2);
        }
        // The write-back happens after the try/catch, so a handler that changed Accept before
        // throwing still has its value copied out. This only holds if obj.w returns normally.
        accept[0] = e._Accept;
              }
    }    
    /// <summary>
    /// Follows the same handler-exception path as FireNotification: OnError first, then obj.w.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message ) {
      if (null != onSSLStatusHandler) {
        FedexratesSSLStatusEventArgs e = new FedexratesSSLStatusEventArgs(); 
        e.Charset = obj.b();
        e._Message = message;
        try {
          onSSLStatusHandler.Invoke(this, e);
        } catch (Exception e1) {
          MimeCore.EngineException e2 = new MimeCore.EngineException(e1, -1, "External application error: " + e1.Message);
          if (null != onErrorHandler) {
            FedexratesErrorEventArgs e3 = new FedexratesErrorEventArgs();
            e3._ErrorCode = e2.v();
            e3._Description = e2.y();
            onErrorHandler.Invoke(this, e3);
          }
          obj.w(e2);
        }
              }
    }

      /// <summary>
      /// Like the other object-valued properties, this builds a new wrapper around the engine's
      /// record on every get, or returns null. The setter unwraps the value or passes null through,
      /// and EngineException is rethrown as InShipFedexratesException. Casting obj to
      /// FedExShipRequest binds the call to the member as declared on that type.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Category("FedExRates")]
      [Browsable(true)]
      [Description("Login information for FedEx.")]
      public FedExAccount FedExAccount {
        get {
          try {
            MimeCore.ShipmentRecord ret = ((MimeCore.FedExShipRequest)obj).GetClientAccount();
            return (null == ret) ? null : new FedExAccount(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetClientAccount((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      /// <summary>
      /// The designer calls ShouldSerialize methods by name to decide whether to persist a
      /// property. This one returns true only while the getter yields a non-null wrapper. The other
      /// ShouldSerialize methods below follow the same rule.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeFedExAccount() {
        return (FedExAccount != (FedExAccount)null);
      }

      [Category("FedExRates")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Browsable(true)]
      [Description("A set of properties related to firewall access.")]
      public Firewall Firewall {
        get {
          try {
            MimeCore.FirewallData ret = obj.Mw();
            return (null == ret) ? null : new Firewall(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.Mw((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeFirewall() {
        return (Firewall != (Firewall)null);
      }

      /// <summary>
      /// The getter reads obj.GetServerUrl, while the setter writes through SetFreightGuarantee.
      /// </summary>
      [Browsable(true)]
      [Category("FedExRates")]
      [Description("Identifies the freight guarantee details.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public FreightGuaranteeDetail FreightGuarantee {
        get {
          try {
            MimeCore.TrackingOption ret = obj.GetServerUrl();
            return (null == ret) ? null : new FreightGuaranteeDetail(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetFreightGuarantee((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeFreightGuarantee() {
        return (FreightGuarantee != (FreightGuaranteeDetail)null);
      }

      /// <summary>
      /// This property is read-only: each get wraps the engine's package list in a new
      /// PackageDetailList. Here EngineException is rethrown as InShipException rather than
      /// InShipFedexratesException.
      /// </summary>
      [Browsable(false)]
      [Category("FedExRates")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Description("A collection of packages contained in the shipment.")]
      public PackageDetailList Packages {
        get {
          try {
            return new PackageDetailList(((MimeCore.FedExShipRequest)obj).GetPackages(), false);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipException(e);
          }
        }
      }
      [Category("FedExRates")]
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Description("A set of properties related to proxy access.")]
      public Proxy Proxy {
        get {
          try {
            MimeCore.ProxyEntry ret = obj.LO();
            return (null == ret) ? null : new Proxy(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.Fx((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeProxy() {
        return (Proxy != (Proxy)null);
      }

      /// <summary>
      /// The getter reads through the RateReplyXmlWriter view of obj and the setter writes with
      /// SetRecipient. Which member runs depends on that cast.
      /// </summary>
      [Browsable(true)]
      [Category("FedExRates")]
      [Description("Identifies the recipient's address.")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public AddressDetail RecipientAddress {
        get {
          try {
            MimeCore.AddressData ret = ((MimeCore.RateReplyXmlWriter)obj).IsCertify();
            return (null == ret) ? null : new AddressDetail(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetRecipient((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeRecipientAddress() {
        return (RecipientAddress != (AddressDetail)null);
      }

      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Category("FedExRates")]
      [Description("Identifies the sender's address.")]
      public AddressDetail SenderAddress {
        get {
          try {
            MimeCore.AddressData ret = obj.GetCurrencyCode();
            return (null == ret) ? null : new AddressDetail(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetSender((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSenderAddress() {
        return (SenderAddress != (AddressDetail)null);
      }

      /// <summary>
      /// This property is read-only. Each get wraps the list from the RateReplyXmlWriter view of
      /// obj in a new ServiceDetailList, and EngineException becomes InShipException.
      /// </summary>
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [Category("FedExRates")]
      [Description("Collection of available services returned for the shipment being rated.")]
      public ServiceDetailList Services {
        get {
          try {
            return new ServiceDetailList(((MimeCore.RateReplyXmlWriter)obj).GetClientAccount(), true);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipException(e);
          }
        }
      }
      [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Category("FedExRates")]
      [Browsable(true)]
      [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
      public Certificate SSLAcceptServerCert {
        get {
          try {
            MimeCore.CertificateData ret = obj.MT();
            return (null == ret) ? null : new Certificate(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.Mj((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLAcceptServerCert() {
        return (SSLAcceptServerCert != (Certificate)null);
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Category("FedExRates")]
      [Browsable(true)]
      [Description("The certificate to be used during SSL negotiation.")]
      [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
      public Certificate SSLCert {
        get {
          try {
            MimeCore.CertificateData ret = obj.ME();
            return (null == ret) ? null : new Certificate(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.MC((value != null) ? value.Unwrap() : null);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLCert() {
        return (SSLCert != (Certificate)null);
      }

      /// <summary>
      /// This property is read-only, and its ShouldSerialize method always returns false, so the
      /// designer never persists it.
      /// </summary>
      [Category("FedExRates")]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Description("The server certificate for the last established connection.")]
      [ReadOnly(true)]
      [Browsable(true)]
      public Certificate SSLServerCert {
        get {
          try {
            MimeCore.CertificateData ret = obj.MA();
            return (null == ret) ? null : new Certificate(ret);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLServerCert() {
        return false;
      }

      /// <summary>
      /// Each get returns the engine's string as is; this getter reads GetAlternatePassword and the
      /// setter writes CountryCodeValue. The constructor seeds this pair with "".
      /// </summary>
      [Browsable(true)]
      [DefaultValue("")]
      [Category("FedExRates")]
      [Description("The total amount to be collected on delivery.")]
      public string CODTotalAmount {
        get {
          try {
            return obj.GetAlternatePassword();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.CountryCodeValue(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      /// <summary>
      /// Enum properties cast to and from the engine's int with no range check, so an int that
      /// matches no named member still comes back as that enum type. The constructor seeds this
      /// pair with ServiceName(0).
      /// </summary>
      [Browsable(true)]
      [Category("FedExRates")]
      [Description("COD type.")]
      [DefaultValue(FedexratesCODTypes.codtAny)]
      public FedexratesCODTypes CODType {
        get {
          try {
            return (FedexratesCODTypes)obj.GetAlternateProductId();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.ServiceName((int)value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [Browsable(true)]
      [Description("Identifies the method by which the package is to be tendered to FedEx.")]
      [Category("FedExRates")]
      [DefaultValue(FedexratesDropoffTypes.ddtRegularPickup)]
      public FedexratesDropoffTypes DropoffType {
        get {
          try {
            return (FedexratesDropoffTypes)obj.GetResponseXml();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.ReferenceTypeName((int)value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [DefaultValue("")]
      [Category("FedExRates")]
      [Browsable(true)]
      [Description("Date for Ground Home Delivery service.")]
      public string HomeDeliveryDate {
        get {
          try {
            return obj.GetShipDate();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetHomeDeliveryDate(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [Browsable(true)]
      [DefaultValue("")]
      [Category("FedExRates")]
      [Description("The phone number of the delivery location.")]
      public string HomeDeliveryPhone {
        get {
          try {
            return obj.GetShipTime();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetPhoneNumber(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [Browsable(true)]
      [Category("FedExRates")]
      [DefaultValue(FedexratesHomeDeliveryTypes.hdtAppointment)]
      [Description("The type of Home Delivery Premium service being requested.")]
      public FedexratesHomeDeliveryTypes HomeDeliveryType {
        get {
          try {
            return (FedexratesHomeDeliveryTypes)obj.GetLengthUnit();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SpecialServiceName((int)value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [Category("FedExRates")]
      [Description("The total amount of insurance requested for the shipment being rated.")]
      [DefaultValue("0.00")]
      [Browsable(true)]
      public string InsuredValue {
        get {
          try {
            return obj.GetApiVersion();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetDeclaredValue(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [Category("FedExRates")]
      [Browsable(true)]
      [DefaultValue(FedexratesRateTypes.rtList)]
      [Description("Indicates the type of rates to be returned.")]
      public FedexratesRateTypes RateType {
        get {
          try {
            return (FedexratesRateTypes)obj.GetWeightUnit();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetWeightUnits((int)value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      [Browsable(true)]
      [Category("FedExRates")]
      [Description("Service type for which the shipping rate is requested.")]
      [DefaultValue(ServiceTypes.stUnspecified)]
      public ServiceTypes RequestedService {
        get {
          try {
            return (ServiceTypes)obj.GetVolumeUnit();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.PaymentTypeName((int)value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      /// <summary>
      /// The getter reads GetShipDate through the FedExShipRequest view of obj, whereas
      /// HomeDeliveryDate calls GetShipDate on obj directly. The cast decides which member runs.
      /// </summary>
      [Category("FedExRates")]
      [Description("The date on which the package will be shipped.")]
      [Browsable(true)]
      [DefaultValue("")]
      public string ShipDate {
        get {
          try {
            return ((MimeCore.FedExShipRequest)obj).GetShipDate();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetShipDate(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      /// <summary>
      /// The value is passed to AddSpecialServiceFlag as a whole long. The constructor seeds it
      /// with 0L.
      /// </summary>
      [Browsable(true)]
      [Category("FedExRates")]
      [Description("Contains the collection of special services offered by FedEx.")]
      [DefaultValue(0L)]
      public long ShipmentSpecialServices {
        get {
          try {
            return ((MimeCore.FedExShipRequest)obj).GetSpecialServiceFlags();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.AddSpecialServiceFlag(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      /// <summary>
      /// The getter reads through the ITimeoutSettings view of obj and the setter calls obj.Z. The
      /// constructor seeds this pair with Z(60), matching DefaultValue(60).
      /// </summary>
      [Browsable(true)]
      [DefaultValue(60)]
      [Category("FedExRates")]
      [Description("A timeout for the component.")]
      public int Timeout {
        get {
          try {
            return ((MimeCore.ITimeoutSettings)obj).My();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.Z(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }
      /// <summary>
      /// Reads through the FedExShipRequest view of obj and writes with SetApiVersion. The
      /// constructor seeds the value "1.0".
      /// </summary>
      [Browsable(true)]
      [Description("The total weight of all the pieces in this shipment.")]
      [DefaultValue("1.0")]
      [Category("FedExRates")]
      public string TotalWeight {
        get {
          try {
            return ((MimeCore.FedExShipRequest)obj).GetApiVersion();
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
        set {
          try {
            obj.SetApiVersion(value);
          }
          catch (MimeCore.EngineException e) {
            throw new InShipFedexratesException(e);
          }
        }
      }

      /// <summary>
      /// Runs the deferred license check if rtk_pass is still false. If LicenseHelper.G throws, the
      /// exception escapes unwrapped and the check repeats on the next call. Any other setting name
      /// goes to obj.Lr, and an EngineException from it becomes InShipFedexratesException.
      /// </summary>
      public string Config(string configurationString) {
        if (!rtk_pass) {
          MimeCore.LicenseHelper.G(21, typeof(Fedexrates), rtk);
          rtk_pass = true;
        }
        // This exact, case-sensitive match is answered by ConfigDefaults.G without reaching the
        // engine.
        if (configurationString == "NodeID") return ConfigDefaults.G();
        try {
          return obj.Lr(configurationString); 
        } catch (MimeCore.EngineException e) {
          throw new InShipFedexratesException(e);
        }
      }
    
      /// <summary>
      /// Applies the same one-time license gate as Config, then calls obj.IsCertify. The method
      /// returns nothing; any EngineException is rethrown as InShipFedexratesException.
      /// </summary>
      public void GetRates() {
        if (!rtk_pass) {
          MimeCore.LicenseHelper.G(21, typeof(Fedexrates), rtk);
          rtk_pass = true;
        }
        try {
          obj.IsCertify(); 
        } catch (MimeCore.EngineException e) {
          throw new InShipFedexratesException(e);
        }
      }

      /// <summary>
      /// Applies the same license gate, then calls obj.ResetRequest.
      /// </summary>
      public void Reset() {
        if (!rtk_pass) {
          MimeCore.LicenseHelper.G(21, typeof(Fedexrates), rtk);
          rtk_pass = true;
        }
        try {
          obj.ResetRequest(); 
        } catch (MimeCore.EngineException e) {
          throw new InShipFedexratesException(e);
        }
      }

    /// <summary>
    /// These delegate types are nested in Fedexrates, so outside the class they are named
    /// Fedexrates.OnErrorHandler and so on.
    /// </summary>
    public delegate void OnErrorHandler (object sender, FedexratesErrorEventArgs e);
    public delegate void OnNotificationHandler (object sender, FedexratesNotificationEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler (object sender, FedexratesSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler (object sender, FedexratesSSLStatusEventArgs e);

  }
  #region FedexratesErrorEventArgs

  
  /// <summary>
  /// The Fire methods fill the internal fields directly. The public setters let handlers change
  /// values, but among all the args classes only the server-authentication Accept value is read
  /// back.
  /// </summary>
  public class FedexratesErrorEventArgs : EventArgs {
    internal int _ErrorCode;
    
    internal string _Description;
    private string _Charset;
    public string Charset { get { return _Charset; } set { _Charset = value; } }
    public int ErrorCode { get { return _ErrorCode; } set { _ErrorCode = value; } }
    public string Description { get { return _Description; }  set { _Description = value; } }
  }

  #endregion
  #region FedexratesNotificationEventArgs

  
  /// <summary>
  /// FireNotification fills Message and Charset before raising the event.
  /// </summary>
  public class FedexratesNotificationEventArgs : EventArgs {
    internal string _Message;
    private string _Charset;
    public string Charset { get { return _Charset; } set { _Charset = value; } }
    public string Message { get { return _Message; }  set { _Message = value; } }
  }

  #endregion
  #region FedexratesSSLServerAuthenticationEventArgs

  
  /// <summary>
  /// FireSSLServerAuthentication fills every field. After the handler returns, only _Accept is
  /// copied back to the caller's array.
  /// </summary>
  public class FedexratesSSLServerAuthenticationEventArgs : EventArgs {
    internal byte[] _CertEncodedB;
    
    internal string _CertSubject;
    
    internal string _CertIssuer;
    
    internal string _Status;
    
    internal bool _Accept;
    private string _Charset;
    public string Charset { get { return _Charset; } set { _Charset = value; } }
    public byte[] CertEncodedB { get { return _CertEncodedB; } set { _CertEncodedB = value; } }
    public string CertSubject { get { return _CertSubject; }  set { _CertSubject = value; } }
    public string CertIssuer { get { return _CertIssuer; }  set { _CertIssuer = value; } }
    public string Status { get { return _Status; }  set { _Status = value; } }
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
  }

  #endregion
  #region FedexratesSSLStatusEventArgs

  
  /// <summary>
  /// FireSSLStatus fills Message and Charset before raising the event.
  /// </summary>
  public class FedexratesSSLStatusEventArgs : EventArgs {
    internal string _Message;
    private string _Charset;
    public string Charset { get { return _Charset; } set { _Charset = value; } }
    public string Message { get { return _Message; }  set { _Message = value; } }
  }

  #endregion

  
  /// <summary>
  /// This provider is attached to Fedexrates through LicenseProviderAttribute.
  /// LicenseManager.Validate calls GetLicense with the component instance.
  /// </summary>
  internal sealed class FedexratesExtraValues : System.ComponentModel.LicenseProvider {
    /// <summary>
    /// Returns null only when no context is given. Otherwise it returns a LicenseBlob: built from
    /// the saved key at run time when one exists, or from null in every other case.
    /// </summary>
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions) {
      int status = 0;
      MimeCore.LicenseBlob lob = null;
      if (null == context) {
        return null;
      }
      // At run time, a key saved in the context is preferred over deriving one.
      if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        string runtimeLicense = null;
        try {
          // A SecurityException while reading the saved key is ignored and treated as no key.
          runtimeLicense = context.GetSavedLicenseKey(type, null);
        } catch (System.Security.SecurityException) {
        }
        
        if (null != runtimeLicense) {
          // The key is encoded with Encoding.Default and a trailing '\0' is appended before the
          // bytes go to LicenseBlob. A key "K" therefore becomes its encoded bytes followed by one
          // zero byte.
          lob = new MimeCore.LicenseBlob(System.Text.Encoding.Default.GetBytes(runtimeLicense + '\0'));
          Fedexrates c = (Fedexrates)instance;
          // The cast assumes the instance is a Fedexrates. Setting RuntimeLicense stores the key
          // in rtk, which the deferred LicenseHelper.G checks then use.
          c.RuntimeLicense = runtimeLicense;
        }
        if (lob != null) return lob;
      }
      // Reached at design time, or at run time when no key was saved.
      if (lob == null) {
        string str = null;
        try {
          // Any exception from LicenseHelper.E leaves str null, so nothing is saved.
          str = MimeCore.LicenseHelper.E(21, type, ref status);
        } catch (Exception) {
        }
        // A derived key is handed to the context through SetSavedLicenseKey, so a design-time
        // context can persist it for later GetSavedLicenseKey calls at run time.
        if (null != str) {
          context.SetSavedLicenseKey(type, str);
        }
      }
      // The blob built from null is returned whether or not a key was found or saved.
      return new MimeCore.LicenseBlob(null);
    }
  }

}
