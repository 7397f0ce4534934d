/*
 * Exposes an address-validation component as an ASP.NET control. Most of its data properties and
 * operations are forwarded to a ProviderRouter held in obj, which turns engine data into public
 * wrapper types and turns MimeCore.EngineException into InShipEzaddressException. The constructor
 * builds the router with a shared lock object, an initial mode and a 60-second timeout, then
 * settles licensing by one of four paths. If that did not happen, Config, Reset and
 * ValidateAddress register the key on first use. The router calls back into the Fire methods,
 * which fill the event args classes declared here and return handler failures through
 * ReportException. EzaddressExtraValues is the LicenseProvider that LicenseManager.Validate
 * consults for this type.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Text;
using MimeCore;

namespace nsoftware.InShip {
/// <summary>
/// Carries an error code and description to OnError handlers. The public getters only read internal
/// fields set by the Fire methods, so handlers cannot change them.
/// </summary>
public class EzaddressErrorEventArgs : EventArgs {
  public int ErrorCode { get { return _ErrorCode; } }
  public string Description { get { return _Description; } }

  /// <summary>
  /// FireError copies Charset from the router. It stays null when the other Fire methods build
  /// these args to report a handler failure.
  /// </summary>
  internal string Charset = null;
  internal int _ErrorCode = 0;
  internal string _Description = null;

  public EzaddressErrorEventArgs() {}
}

// Notification event args class.
public class EzaddressNotificationEventArgs : EventArgs {
  public string Message { get { return _Message; } }

  internal string Charset = null;
  internal string _Message = null;

  public EzaddressNotificationEventArgs() {}
}

// SSLServerAuthentication event args class.
public class EzaddressSSLServerAuthenticationEventArgs : EventArgs {
  public byte[] CertEncodedB { get { return _CertEncodedB; } }
  /// <summary>
  /// Decodes the raw certificate bytes with the charset the router reported when the event fired,
  /// and does so again on every read.
  /// </summary>
  public string CertEncoded { get {return TextDecoder.Decode(CertEncodedB, Charset); } }
  public string CertSubject { get { return _CertSubject; } }
  public string CertIssuer { get { return _CertIssuer; } }
  public string Status { get { return _Status; } }
  /// <summary>
  /// Accept is the only writable member. FireSSLServerAuthentication seeds it from the caller's
  /// flag and copies the handler's final value back.
  /// </summary>
  public bool Accept { get { return _Accept; } set { _Accept = value; } }

  internal string Charset = null;
  internal byte[] _CertEncodedB = null;
  internal string _CertSubject = null;
  internal string _CertIssuer = null;
  internal string _Status = null;
  internal bool _Accept = false;

  public EzaddressSSLServerAuthenticationEventArgs() {}
}

// SSLStatus event args class.
public class EzaddressSSLStatusEventArgs : EventArgs {
  public string Message { get { return _Message; } }

  internal string Charset = null;
  internal string _Message = null;

  public EzaddressSSLStatusEventArgs() {}
}

[LicenseProvider(typeof(EzaddressExtraValues))]
[DefaultEvent("OnSSLStatus")]
public class Ezaddress : System.Web.UI.Control, IInsuranceErrorNotifier, IComponentEvents {
  /// <summary>
  /// The engine object behind the data properties and operations. It is created once in the
  /// constructor and disposed in MyDispose.
  /// </summary>
  private ProviderRouter obj;

  //variables to facilitate lock

  private Object syncObj;

  private static object GetHttpContextBase() {
    return System.Web.HttpContext.Current;
  }

  /// <summary>
  /// Any exception thrown while reading the current request counts as having no context. The
  /// constructor uses a null result to choose the non-web license path.
  /// </summary>
  private static object GetHttpContext() {
    try {
      return GetHttpContextBase();
    }
    catch {
      return null;
    }
  }

  /// <summary>
  /// The convenience constructors chain to the two-argument one, passing null for whatever the
  /// caller did not supply.
  /// </summary>
  public Ezaddress() : this(null, null) {  }

  public Ezaddress(string rtk) : this(null, rtk) {  }

  public Ezaddress(System.ComponentModel.IContainer container) : this(container, null) {  }

  /// <summary>
  /// Set once licensing is settled, either in the constructor or by the first call to Config, Reset
  /// or ValidateAddress, so registration is not repeated.
  /// </summary>
  private bool rtk_pass = false;

  // VS.NET will call this constructor if it is present.
  public Ezaddress(System.ComponentModel.IContainer container, string rtk) {
    if (container != null)
      container.Add(this);
    try {
      //init the objects
      syncObj = new Object();
      // The same syncObj is handed to the router, and SyncRoot reads and replaces it through the
      // router.
      obj = new ProviderRouter(this, syncObj);
      obj.SetMode(0);
      // This 60 matches the DefaultValue declared on Timeout, so the designer does not persist an
      // unchanged timeout.
      obj.SetTimeout(60);
    }
    catch (MimeCore.EngineException ex) {}

    // License resolution takes the first branch that applies: a runtime that is already licensed,
    // then an explicit key, then a design-time or non-web context, and finally validation inside a
    // running web request.
    if (LicenseChecker.IsRuntimeLicensed()) {
      rtk_pass = true;
    }
    else if (rtk != null) {
      this.rtk = rtk;
      LicenseHelper.Register(10, typeof(Ezaddress), rtk);
      rtk_pass = true;
    }
    else if (GetHttpContext() == null || LicenseManager.CurrentContext.UsageMode != LicenseUsageMode.Runtime) {
      // CurrentContext is process-wide, so the swap is serialized on the LicenseManager type and
      // the context is locked for the duration of Validate. The finally block unlocks it and
      // restores the previous context even when Validate throws; the empty catch absorbs that
      // exception.
      lock (typeof(LicenseManager)) {
        LicenseContext licenseContext = LicenseManager.CurrentContext;
        try {
          LicenseManager.CurrentContext = new EmbeddedLicenseContext();
          LicenseManager.LockContext(licenseManagerLock);
          LicenseManager.Validate(typeof(Ezaddress), this);
        }
        catch(System.Exception ex1) {
        }
        finally {
          LicenseManager.UnlockContext(licenseManagerLock);
          LicenseManager.CurrentContext = licenseContext;
        }
      }
    }
    else {
      // Inside a running web request the License returned by Validate is kept in lob so that
      // MyDispose can release it. A failed validation escapes the constructor as an exception.
      lob = LicenseManager.Validate(typeof(Ezaddress), this);
    }
  }

  private System.ComponentModel.License lob = null;

  /// <summary>
  /// Disposes the retained license once and clears it, then disposes the router. Dispose calls this
  /// before the base control's Dispose.
  /// </summary>
  private void MyDispose() {
    if (lob != null) {
       lob.Dispose();
       lob = null;
    }
    if (obj != null) obj.Dispose();
  }

  /// <summary>
  /// Static, so every instance uses the same key when it locks LicenseManager's context.
  /// </summary>
  private static readonly object licenseManagerLock = new object();

  private string rtk = null;

  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("Runtime license key (derived automatically from the development license).")]
  [Category("EzAddress")]
  [DefaultValue("")]
  public string RuntimeLicense {
    // Returns the cached key when it is non-empty. Otherwise it asks LicenseHelper.Load for a
    // saved key and caches whatever comes back in rtk. Errors from that lookup are swallowed, and
    // a missing key is reported as an empty string.
    get { 
      if (rtk != null && rtk.Length > 0) return rtk;
      // If not found, search for the saved licensekey file in the codebase.
      try {
        int ret_code_wgtd = 0;
        rtk = LicenseHelper.Load(10, typeof(Ezaddress), ref ret_code_wgtd);
      }
      catch (Exception ex) {}
      return rtk == null ? "" : rtk;
    }
    // Null and empty values are ignored and the current key is kept. Assigning "-" first stores
    // "-" and then resets rtk to null, so the next read searches again.
    set {
      if (value != null && value.Length > 0) rtk = value;
      if (value == "-") rtk = null;
    }
  }

  public override void Dispose() {
    // The finally block ensures base.Dispose runs even if disposing the license or the router
    // throws.
    try { MyDispose(); } finally{ base.Dispose(); }
  }

  /// <summary>
  /// {0} receives the control itself, {1} its ID and {2} the product line that Render supplies.
  /// </summary>
  static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

  protected override void Render (System.Web.UI.HtmlTextWriter output) {
     // Only output HTML while design-time. Otherwise this component is not
     // really intended to output HTML, although it can be used to do so.

     if (System.Web.HttpContext.Current == null) {
       // Passing this as {0} puts the control's ToString result before its ID in the rendered box.
       output.Write (String.Format (aspxRenderTemplate, this, 
           ID, "Shipping Integrator V5 from Example Components - <a href='http://www.components.example/'>www.components.example</a>." ));
     }
  }


  // Summary
  // Information about the component. Click to visit the product web page.    
  [Editor(typeof(AboutEzaddressTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
  [ParenthesizePropertyName(true)]
  [Description("Information about the component. Click to visit the product web page.")]
  [DefaultValue("Shipping Integrator V5 - www.components.example")]  
  public string About {
    // Always returns a fixed build string; assigned values are accepted and discarded.
    get {
        return "Shipping Integrator V5 [Build 5512]";
    }
    set { }
  }


  // Summary
  // Information about errors during data delivery.    
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  public delegate void OnErrorHandler(object sender, EzaddressErrorEventArgs e);

  // Summary
  // Notification returned by the server upon successful request (if applicable).    
  [Description("Notification returned by the server upon successful request (if applicable).")]
  public event OnNotificationHandler OnNotification;
  public delegate void OnNotificationHandler(object sender, EzaddressNotificationEventArgs e);

  // Summary
  // Fired after the server presents its certificate to the client.    
  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  public delegate void OnSSLServerAuthenticationHandler(object sender, EzaddressSSLServerAuthenticationEventArgs e);

  // Summary
  // Shows the progress of the secure connection.    
  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  public delegate void OnSSLStatusHandler(object sender, EzaddressSSLStatusEventArgs e);
  
 
  // Summary
  // Gets or sets an object that can be used to synchronize access to this component.    
   
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot {
    // Both accessors delegate to the router. Until it is replaced, the root is the syncObj created
    // in the constructor.
    get { return obj.GetSyncRoot(); }
    set { obj.SetSyncRoot(value); }
  }


  // This is used by the runtime to deliver events.
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    // Nothing is built when no handler is attached. An exception from the handler is wrapped as an
    // EngineException with code -1 and passed to the router's ReportException instead of
    // propagating. Unlike the other Fire methods, this one does not raise OnError again.
    if (OnError != null) {
      EzaddressErrorEventArgs e = new EzaddressErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      } catch (Exception ex) {
        MimeCore.EngineException ie = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
        obj.ReportException(ie);
      }
    }
  }

  // This is used by the runtime to deliver events.
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireNotification(string message) {
    // If the handler throws, OnError handlers first receive the wrapped exception's code and
    // description, and then the exception goes to the router's ReportException. Both SSL events
    // follow the same pattern.
    if (OnNotification != null) {
      EzaddressNotificationEventArgs e = new EzaddressNotificationEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
      try {
        OnNotification(this, e);
      } catch (Exception ex) {
        MimeCore.EngineException ie = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
        if (OnError != null) {
          EzaddressErrorEventArgs e_err = new EzaddressErrorEventArgs();
          e_err._ErrorCode = ie.GetCode();
          e_err._Description = ie.GetDescription();
          OnError(this, e_err);
        }
        obj.ReportException(ie);
      }
    }
  }

  // This is used by the runtime to deliver events.
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    // accept is a one-element in/out flag, so the array needs at least one element. Its first
    // element seeds Accept, and the handler's choice is written back after the handler runs, even
    // after a reported handler exception. With no handler attached the flag is left unchanged.
    if (OnSSLServerAuthentication != null) {
      EzaddressSSLServerAuthenticationEventArgs e = new EzaddressSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      } catch (Exception ex) {
        MimeCore.EngineException ie = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
        if (OnError != null) {
          EzaddressErrorEventArgs e_err = new EzaddressErrorEventArgs();
          e_err._ErrorCode = ie.GetCode();
          e_err._Description = ie.GetDescription();
          OnError(this, e_err);
        }
        obj.ReportException(ie);
      }
      accept[0] = e._Accept;
    }
  }

  // This is used by the runtime to deliver events.
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null) {
      EzaddressSSLStatusEventArgs e = new EzaddressSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
      try {
        OnSSLStatus(this, e);
      } catch (Exception ex) {
        MimeCore.EngineException ie = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
        if (OnError != null) {
          EzaddressErrorEventArgs e_err = new EzaddressErrorEventArgs();
          e_err._ErrorCode = ie.GetCode();
          e_err._Description = ie.GetDescription();
          OnError(this, e_err);
        }
        obj.ReportException(ie);
      }
    }
  }

  
  // Summary
  // Login information for the specified Provider .    
   
  [Description("Login information for the specified Provider .")]
  [Category("EzAddress")]
  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public EzAccount Account {
    // Each read wraps the router's current form data in a new EzAccount, or returns null when the
    // router has none. A write passes the unwrapped data, or null. Engine errors in either
    // direction are rethrown as InShipEzaddressException.
    get {
      try {
        MimeCore.FormData retVal = obj.GetFormData();
        return retVal == null ? null : new EzAccount(retVal); }
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      try { obj.SetFormData(value == null ? null : value.Unwrap()); }
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  /// <summary>
  /// The designer persists Account only when it is non-null. The check goes through the getter, so
  /// it builds a wrapper each time.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeAccount() {
    return (this.Account != null);
  }

  
  // Summary
  // Identifies the address to be validated.    
   
  [Browsable(true)]
  [Description("Identifies the address to be validated.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Category("EzAddress")]
  public AddressDetail Address {
    // Same wrapping pattern as Account, over the router's record data.
    get {
      try {
        MimeCore.AddressData retVal = obj.GetRecord();
        return retVal == null ? null : new AddressDetail(retVal); }
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      try { obj.SetRecord(value == null ? null : value.Unwrap()); }
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeAddress() {
    return (this.Address != null);
  }

  
  // Summary
  // A set of properties related to firewall access.    
   
  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("A set of properties related to firewall access.")]
  [Category("EzAddress")]
  public Firewall Firewall {
    // Same wrapping pattern, over the router's request data.
    get {
      try {
        MimeCore.FirewallData retVal = obj.GetRequest();
        return retVal == null ? null : new Firewall(retVal); }
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      try { obj.SetRequest(value == null ? null : value.Unwrap()); }
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() {
    return (this.Firewall != null);
  }

  
  // Summary
  // Collection of address candidates that meet the search criteria.    
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  [Category("EzAddress")]
  [Browsable(true)]
  [Description("Collection of address candidates that meet the search criteria.")]
  public MatchDetailList Matches {
    // Read-only. Every access creates a new MatchDetailList over the router's response, and engine
    // errors surface as the base InShipException.
    get {
      try { return new MatchDetailList(obj.GetResponse(), true); }
      catch(MimeCore.EngineException ex) { throw new InShipException(ex); }
    }
  }

  
  // Summary
  // A set of properties related to proxy access.    
   
  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("A set of properties related to proxy access.")]
  [Category("EzAddress")]
  public Proxy Proxy {
    // Same wrapping pattern, over the router's options data.
    get {
      try {
        MimeCore.ProxyEntry retVal = obj.GetOptions();
        return retVal == null ? null : new Proxy(retVal); }
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      try { obj.SetOptions(value == null ? null : value.Unwrap()); }
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeProxy() {
    return (this.Proxy != null);
  }

  
  // Summary
  // Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.    
   
  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Category("EzAddress")]
  [Editor(typeof(CertificateUITypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  public Certificate SSLAcceptServerCert {
    // Same wrapping pattern, stored through the router's Charges accessors.
    get {
      try {
        MimeCore.CertificateData retVal = obj.GetCharges();
        return retVal == null ? null : new Certificate(retVal); }
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      try { obj.SetCharges(value == null ? null : value.Unwrap()); }
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() {
    return (this.SSLAcceptServerCert != null);
  }

  
  // Summary
  // The certificate to be used during SSL negotiation.    
   
  [Browsable(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Editor(typeof(CertificateUITypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
  [Category("EzAddress")]
  [Description("The certificate to be used during SSL negotiation.")]
  public Certificate SSLCert {
    // Same wrapping pattern, stored through the router's Surcharges accessors.
    get {
      try {
        MimeCore.CertificateData retVal = obj.GetSurcharges();
        return retVal == null ? null : new Certificate(retVal); }
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      try { obj.SetSurcharges(value == null ? null : value.Unwrap()); }
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {
    return (this.SSLCert != null);
  }

  
  // Summary
  // The server certificate for the last established connection.    
   
  [Browsable(true)]
  [ReadOnly(true)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Category("EzAddress")]
  [Description("The server certificate for the last established connection.")]
  public Certificate SSLServerCert {
    // Read-only wrapper over the router's Taxes accessor. ShouldSerializeSSLServerCert returns
    // false, so the designer never persists it.
    get {
      try {
        MimeCore.CertificateData retVal = obj.GetTaxes();
        return retVal == null ? null : new Certificate(retVal); }
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() {
    return false;
  }

  
  // Summary
  // Which provider to use.    
   
  [Browsable(true)]
  [DefaultValue(EzaddressProviders.pFedEx)]
  [Category("EzAddress")]
  [Description("Which provider to use.")]
  public EzaddressProviders Provider {
    // The router stores the provider as an int. The getter casts it to EzaddressProviders without
    // checking that it names a defined member, and the setter passes the enum's numeric value.
    get {
      try { return (EzaddressProviders) obj.GetMode(); }
      
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      try { obj.SetMode((int) value); }
      
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }
  
  
  // Summary
  // A timeout for the component.    
   
  [Browsable(true)]
  [DefaultValue(60)]
  [Description("A timeout for the component.")]
  [Category("EzAddress")]
  public int Timeout {
    get {
      try { return obj.GetTimeout(); }
      
      catch(MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
    set {
      // Passed straight to the router; the constructor starts it at 60.
      try { obj.SetTimeout(value); }
      
      catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
    }
  }

  
  // Summary
  // Sets or retrieves a configuration setting.    
  public string Config(string configurationString) {
    // Registers the key on the first call if the constructor did not settle licensing; rtk may
    // still be null at this point.
    if (!rtk_pass) {
      LicenseHelper.Register(10, typeof(Ezaddress), rtk);
      rtk_pass = true;
    }
    // NodeID is answered locally by ConfigDefaults and never reaches the router; every other
    // string goes to the router's Config.
    if (configurationString == "NodeID") return ConfigDefaults.GetNodeId();
    try { return obj.Config(configurationString); }
    catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
  }

  // Summary
  // Clears the component of any shipment-specific information.    
  public void Reset() {
    // Same one-time registration as Config, then the router clears its state.
    if (!rtk_pass) {
      LicenseHelper.Register(10, typeof(Ezaddress), rtk);
      rtk_pass = true;
    }
    try { obj.Reset(); }
    catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
  }

  // Summary
  // Validates the specified address.    
  public void ValidateAddress() {
    // Same one-time registration, then the router performs the validation; engine failures become
    // InShipEzaddressException.
    if (!rtk_pass) {
      LicenseHelper.Register(10, typeof(Ezaddress), rtk);
      rtk_pass = true;
    }
    try { obj.ValidateAddress(); }
    catch (MimeCore.EngineException ex) { throw new InShipEzaddressException(ex); }
  }
}

 //License variables
internal sealed class EzaddressExtraValues : LicenseProvider {
  /// <summary>
  /// LicenseManager calls this when it validates Ezaddress. A null context yields null; in every
  /// other case a LicenseBlob is returned.
  /// </summary>
  public override License GetLicense(LicenseContext context, Type type, Object instance, bool allowExceptions) {
    int retCode = 0;
    LicenseBlob res = null;
    if (null == context) return null;

    // At runtime a key saved in the license context takes precedence. Its bytes in the system
    // default encoding, followed by a zero byte, become the license, and the key is also copied
    // into the instance's RuntimeLicense. That cast requires the instance to be an Ezaddress.
    if (context.UsageMode == LicenseUsageMode.Runtime) {
      string savedKey = null;
      try {
        savedKey = context.GetSavedLicenseKey(type, null);
      }
      catch(System.Security.SecurityException e) {
      }
      if (savedKey != null) {
        res = new LicenseBlob(System.Text.Encoding.Default.GetBytes(savedKey + "\0"));
        ((Ezaddress)instance).RuntimeLicense = savedKey;
      }
      if (res != null) {
        return res;
      }
    }
    // When no saved runtime key was found, the key is loaded through LicenseHelper and, if
    // present, handed to the context's SetSavedLicenseKey.
    if (res == null) {
      string key = null;
      try {
        key = LicenseHelper.Load(10, type, ref retCode);
      }
      catch(Exception e) {
      }
      if (key != null) {
        context.SetSavedLicenseKey(type, key);
      }
    }
    // The license returned on this path carries no key bytes.
    return new LicenseBlob(null);
  }
}

}
