/*
 * Provides a server control that validates addresses through UPS, plus the pieces it depends on: a
 * license provider, a designer link editor, a dedicated exception type and the event-argument
 * classes. The control forwards properties and methods to a MimeCore.AddressValidator engine
 * created in its constructor. Engine failures become InShipUpsaddressException, or InShipException
 * for Matches. The engine raises events by calling the public Fire methods, which stamp the engine
 * charset onto the args and send subscriber failures to OnError and then to the engine.
 * UpsaddressExtraValues supplies licenses to LicenseManager, and each method rechecks the runtime
 * key until rtk_pass is set.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;

namespace nsoftware.InShip {
/// <summary>
/// The LicenseProvider named on Upsaddress. LicenseManager.Validate calls it from the control's
/// constructor.
/// </summary>
internal sealed class UpsaddressExtraValues : LicenseProvider {
  /// <summary>
  /// At run time, a saved key becomes the license and is also pushed into the control's
  /// RuntimeLicense. Otherwise a key is derived and saved in the context, and an empty LicenseBlob
  /// is returned.
  /// </summary>
  public override License GetLicense(LicenseContext context, Type type, Object instance, bool allowExceptions) {
    int r = 0;
    MimeCore.LicenseBlob licFile = null;
    // A null context yields no license, and LicenseManager.Validate reports that as a failed
    // license check.
    if (null == context) return null;
    if (context.UsageMode == LicenseUsageMode.Runtime) {
      String key = null;
      // A SecurityException while reading the saved key is ignored and treated the same as having
      // no key.
      try { key = context.GetSavedLicenseKey(type, null); }
      catch (SecurityException) { }
      if (key != null) {
        // The blob is built from the key's bytes in Encoding.Default, followed by a trailing NUL
        // character.
        licFile = new MimeCore.LicenseBlob(Encoding.Default.GetBytes(key + "\0"));
        // instance is cast to Upsaddress, so this provider expects only that control. Another type
        // would throw InvalidCastException, and a null instance would throw when RuntimeLicense is
        // set.
        Upsaddress ctrl = (Upsaddress) instance;
        ctrl.RuntimeLicense = key;
      }
      if (licFile != null) return licFile;
    }
    // Reached at design time, or at run time when no key was saved. licFile is always null here,
    // because the run-time branch returns as soon as it sets licFile.
    if (licFile == null) {
      String key = null;
      // Any failure while deriving the key is ignored, and only a non-null key is written into the
      // context.
      try { key = MimeCore.LicenseHelper.E(30, type, ref r); }
      catch (Exception) { }
      if (key != null) context.SetSavedLicenseKey(type, key);
    }
    // Returns a non-null blob even when no key was found, so LicenseManager does not treat this
    // path as a failed license.
    return new MimeCore.LicenseBlob(null);
  }
}
[System.Runtime.InteropServices.ComVisible(false)]
public class AboutUpsaddressTypeEditor : MimeCore.ProductLinkEditor {
    /// <summary>
    /// Opens the product page from the designer, using the same numeric argument the license calls
    /// use.
    /// </summary>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return base.OpenProductPage(30, context, provider, value); }
}
/// <summary>The exception that is thrown when an InShip Upsaddress component error occurs.</summary>
[Serializable] public class InShipUpsaddressException : InShipException {
  public InShipUpsaddressException() : base() { }
  public InShipUpsaddressException(String msg) : base(msg) { }
  public InShipUpsaddressException(String msg, Exception e) : base(msg, e) { }
  protected InShipUpsaddressException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Demands serialization-formatter permission and otherwise adds nothing to the base
  /// serialization.
  /// </summary>
  [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); }
  /// <summary>
  /// Used by the control to rethrow engine failures while keeping the engine's error details
  /// through the base class.
  /// </summary>
  internal InShipUpsaddressException(MimeCore.EngineException e) : base(e) {}
}

/// <summary>
/// Subscribers can only read these values; the control fills the internal fields before raising
/// OnError.
/// </summary>
public class UpsaddressErrorEventArgs : EventArgs {
    /// <summary>Returns the error code.</summary>
    public int ErrorCode { get { return _ErrorCode; } }
    /// <summary>Returns a textual description of the error.</summary>
    public String Description { get { return _Description; } }
    #region Implementation

    /// <summary>
    /// FireError sets this. Args built inside another Fire method's catch block leave it null.
    /// </summary>
    internal String Charset = null;
    internal int _ErrorCode = 0;
    internal String _Description = null;
    #endregion
}
/// <summary>
/// Carries one message string from the engine to OnNotification subscribers.
/// </summary>
public class UpsaddressNotificationEventArgs : EventArgs {
    /// <summary>The message sent by the server.</summary>
    public String Message { get { return _Message; } }
    #region Implementation

    internal String Charset = null;
    internal String _Message = null;
    #endregion
}
public class UpsaddressSSLServerAuthenticationEventArgs : EventArgs {
    /// <summary>Returns the server certificate.</summary>
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    /// <summary>A string representing the server certificate.</summary>
    public String CertEncoded { get { return MimeCore.TextDecoder.x(CertEncodedB, Charset); } }
    /// <summary>The complete subject of the certificate.</summary>
    public String CertSubject { get { return _CertSubject; } }
    /// <summary>The complete issuer of the certificate.</summary>
    public String CertIssuer { get { return _CertIssuer; } }
    /// <summary>The status message sent by the server.</summary>
    public String Status { get { return _Status; } }
    /// <summary>Instructs the component to accept or reject the server certificate.</summary>
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
    #region Implementation

    /// <summary>
    /// CertEncoded uses this charset to turn CertEncodedB into text.
    /// </summary>
    internal String Charset = null;
    internal byte[] _CertEncodedB = null;
    internal String _CertSubject = null;
    internal String _CertIssuer = null;
    internal String _Status = null;
    /// <summary>
    /// Seeded from accept[0] and copied back after the handlers run. This is the only value a
    /// handler can change.
    /// </summary>
    internal bool _Accept = false;
    #endregion
}
public class UpsaddressSSLStatusEventArgs : EventArgs {
    /// <summary>The message sent by the host.</summary>
    public String Message { get { return _Message; } }
    #region Implementation

    internal String Charset = null;
    internal String _Message = null;
    #endregion
}
/// <summary>A web (ASPX) component that can perform address validations via UPS.</summary>
[LicenseProvider(typeof(UpsaddressExtraValues))]
[DefaultEvent("OnSSLStatus")]
public class Upsaddress : Control, MimeCore.IAddressErrorNotifier, MimeCore.IComponentEvents {
  /// <summary>
  /// The engine behind every property and method. If its setup throws EngineException, the
  /// constructor swallows the exception, so obj can be null or only partly configured.
  /// </summary>
  private MimeCore.AddressValidator obj;
  /// <summary>
  /// Lock object handed to the engine at construction. SyncRoot reads and replaces the engine's
  /// copy, not this field.
  /// </summary>
  private Object syncObj;
  /// <summary>
  /// Static token for LockContext and UnlockContext while the constructor has swapped the license
  /// context.
  /// </summary>
  private static readonly Object licenseManagerLock = new Object();
  #region Web specific
  private static Object GetHttpContextBase() {
    return HttpContext.Current;
  }

  /// <summary>
  /// Turns any failure to reach HttpContext.Current into null, so the constructor treats that case
  /// as being outside a web request.
  /// </summary>
  private static Object GetHttpContext() {
    try { return GetHttpContextBase(); }
    catch { return null; }
  }

  #endregion
  /// <summary>Creates a new instance of Upsaddress.</summary>
  public Upsaddress() : this(null, null) { }
  /// <summary>Creates a new instance of Upsaddress and sets the runtime license.</summary>
  public Upsaddress(String rtk) : this(null, rtk) { }
  /// <summary>Creates a new instance of Upsaddress.</summary>
  public Upsaddress(System.ComponentModel.IContainer container) : this(container, null) { }

  /// <summary>
  /// Holds the runtime key from the constructor or RuntimeLicense. It is passed to LicenseHelper.G
  /// while rtk_pass is false.
  /// </summary>
  private String rtk;
  /// <summary>
  /// Set once a license check passes. Methods validate rtk and set it only if that call returns
  /// normally.
  /// </summary>
  private bool rtk_pass = false;
  /// <summary>
  /// Holds the License from the final LicenseManager.Validate branch only. MyDispose disposes it.
  /// </summary>
  private System.ComponentModel.License lob;
  /// <summary>Creates a new instance of Upsaddress and sets the runtime license.</summary>
  public Upsaddress(System.ComponentModel.IContainer container, String rtk) {
    // Adding the control to a container lets that container dispose it.
    if (container != null) container.Add(this);
    try {
      syncObj = new object();
      obj = new MimeCore.AddressValidator(this, syncObj);
      // The empty request text matches Aggregate's DefaultValue(""). The 60 passed to Z matches
      // Timeout's DefaultValue(60), since Timeout's setter also calls Z.
      obj.SetRequestText(
"");
      obj.Z(
60);

    } catch(MimeCore.EngineException) {}

    // The license order is: an already-licensed environment, then an explicit key, then an
    // embedded context inside a live web request at run time, and finally plain
    // LicenseManager.Validate, whose License is kept in lob. Only the first two branches set
    // rtk_pass.
    if (MimeCore.LicenseChecker.v()) rtk_pass = true;
    else if (rtk != null) {
      // Stored before validation, so the key stays set even if G throws out of the constructor.
      this.rtk = rtk;
      MimeCore.LicenseHelper.G(30, typeof(Upsaddress), rtk);
      rtk_pass = true;
    }
    else if (GetHttpContext() != null && (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)) {
        // CurrentContext is process-wide, so concurrent constructions must not interleave their
        // context swaps.
        lock (typeof(LicenseManager)) {
        LicenseContext oldContext = LicenseManager.CurrentContext;
        try
        {
          LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
          LicenseManager.LockContext(licenseManagerLock);
          // Any exception here is swallowed and rtk_pass stays false. The first method call then
          // validates with rtk, which is still null on this path.
          LicenseManager.Validate(typeof(Upsaddress), this);
        }
        catch (Exception) {}
        finally
        {
          // Unlocked before the original context is restored, because a locked context cannot be
          // replaced.
          LicenseManager.UnlockContext(licenseManagerLock);
          LicenseManager.CurrentContext = oldContext;
        }
      }
    }
    else lob = LicenseManager.Validate(typeof(Upsaddress), this);
  }

  /// <summary>
  /// Disposes the license and clears it, then disposes the engine, which stays assigned.
  /// </summary>
  private void MyDispose() {
    if (lob != null) { lob.Dispose(); lob = null; }
    if (obj != null) obj.Dispose();
  }
  /// <summary>Sets the runtime license.</summary>
  [Browsable(false),Category("UPSAddress"),DefaultValue(""),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense { 
    // Returns the cached key when it is non-empty. Otherwise it derives one, caches it, and
    // returns "" if derivation threw or gave null.
    get { if (!(this.rtk == null || this.rtk.Length <= 0)) return this.rtk; try { int r = 0; this.rtk = MimeCore.LicenseHelper.E(30, typeof(Upsaddress), ref r); } catch (Exception) {} return this.rtk == null ? "" : this.rtk; }
    // Empty or null values are ignored. "-" is first stored and then cleared to null, which makes
    // it the only way to reset the key.
    set { if (value != null && value.Length > 0) this.rtk = value; if (value == "-") this.rtk = null; }
  }
  /// <summary>Releases all unmanaged resources.</summary>
  public override void Dispose() { try { MyDispose(); } finally { base.Dispose(); } }

  /// <summary>
  /// Writes the info box only when there is no HttpContext, as on a design surface. Live requests
  /// render nothing.
  /// </summary>
  protected override void Render(HtmlTextWriter output) {
      if (HttpContext.Current == null)
        output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from /n software - <a href='http://www.nsoftware.com/'>www.nsoftware.com</a>."));
  }

  /// <summary>
  /// Fixed text: the getter returns a constant and the setter discards its input.
  /// </summary>
  [DefaultValue("Shipping Integrator V5 - www.nsoftware.com")][Description("Information about the component. Click to visit the product web page.")][ParenthesizePropertyName(true)]
  [Editor(typeof(AboutUpsaddressTypeEditor), typeof(UITypeEditor))]
  public string About { get { return "Shipping Integrator V5 [Build 5512]";}  set { /* do nothing */ } }
  ///<summary>Information about errors during data delivery.</summary>
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  /// <summary>Delegate to use with the OnError event.</summary>
  public delegate void OnErrorHandler (Object sender, UpsaddressErrorEventArgs e);
  ///<summary>Notification returned by the server upon successful request (if applicable).</summary>
  [Description("Notification returned by the server upon successful request (if applicable).")]
  public event OnNotificationHandler OnNotification;
  /// <summary>Delegate to use with the OnNotification event.</summary>
  public delegate void OnNotificationHandler (Object sender, UpsaddressNotificationEventArgs e);
  ///<summary>Fired after the server presents its certificate to the client.</summary>
  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  /// <summary>Delegate to use with the OnSSLServerAuthentication event.</summary>
  public delegate void OnSSLServerAuthenticationHandler (Object sender, UpsaddressSSLServerAuthenticationEventArgs e);
  ///<summary>Shows the progress of the secure connection.</summary>
  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  /// <summary>Delegate to use with the OnSSLStatus event.</summary>
  public delegate void OnSSLStatusHandler (Object sender, UpsaddressSSLStatusEventArgs e);
  /**
   * Gets or sets an object that can be used to synchronize access to this component.
   * The default value of this attribute is the object that was used to initialize the component.
   */
  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot { get {return obj.y(); } set {obj.A(value); } }
  [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireError(int errorCode,String description) {
    // With no subscribers, nothing is allocated.
    if (OnError != null) {
      UpsaddressErrorEventArgs e = new UpsaddressErrorEventArgs();
      e.Charset = obj.b();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        // A handler exception is wrapped with code -1 and passed to obj.w. It is not sent back to
        // OnError, which avoids calling the same handler again.
        OnError(this, e);
      }      catch (Exception e2) {
        MimeCore.EngineException ex = new MimeCore.EngineException(e2, -1, "External application error: " + e2.Message);
        obj.w(ex);
      }
    }
  }
  [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireNotification(String message) {
    // With no subscribers the message is dropped.
    if (OnNotification != null) {
      UpsaddressNotificationEventArgs e = new UpsaddressNotificationEventArgs();
      e.Charset = obj.b();
      e._Message = message;
      try {
        OnNotification(this, e);
      }      catch (Exception e2) {
        // The wrap uses code -1 and the "External application error: " prefix. OnError subscribers
        // receive ex.v() and ex.y() as code and description, with Charset left null, and then
        // obj.w receives the exception. An exception thrown by an OnError handler escapes before
        // obj.w runs.
        MimeCore.EngineException ex = new MimeCore.EngineException(e2, -1, "External application error: " + e2.Message);
        if (OnError != null) {
          UpsaddressErrorEventArgs e3 = new UpsaddressErrorEventArgs();
          e3._ErrorCode = ex.v();
          e3._Description = ex.y();
          OnError(this, e3);
        }
        obj.w(ex);
      }
    }
  }
  [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded,String certSubject,String certIssuer,String status,bool[] accept) {
    // accept is a one-element in/out array, and accept[0] seeds e.Accept. With no subscribers it
    // keeps the engine's own value, and an empty array would throw.
    if (OnSSLServerAuthentication != null) {
      UpsaddressSSLServerAuthenticationEventArgs e = new UpsaddressSSLServerAuthenticationEventArgs();
      e.Charset = obj.b();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      }      catch (Exception e2) {
        MimeCore.EngineException ex = new MimeCore.EngineException(e2, -1, "External application error: " + e2.Message);
        if (OnError != null) {
          UpsaddressErrorEventArgs e3 = new UpsaddressErrorEventArgs();
          e3._ErrorCode = ex.v();
          e3._Description = ex.y();
          OnError(this, e3);
        }
        obj.w(ex);
      }
      // The handler's Accept choice is copied back even if the handler threw, so the engine sees
      // the final decision.
      accept[0] = e._Accept;
    }
  }
  [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireSSLStatus(String message) {
    // Same pattern as FireNotification, for progress messages.
    if (OnSSLStatus != null) {
      UpsaddressSSLStatusEventArgs e = new UpsaddressSSLStatusEventArgs();
      e.Charset = obj.b();
      e._Message = message;
      try {
        OnSSLStatus(this, e);
      }      catch (Exception e2) {
        MimeCore.EngineException ex = new MimeCore.EngineException(e2, -1, "External application error: " + e2.Message);
        if (OnError != null) {
          UpsaddressErrorEventArgs e3 = new UpsaddressErrorEventArgs();
          e3._ErrorCode = ex.v();
          e3._Description = ex.y();
          OnError(this, e3);
        }
        obj.w(ex);
      }
    }
  }
#region Properties
///<summary>Identifies the address to be validated.</summary>
[Browsable(true),Category("UPSAddress"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Description("Identifies the address to be validated.")]
public AddressDetail Address {
  get {
    try {
      MimeCore.AddressData ret = obj.GetShipFromAddress();
      // A new AddressDetail wraps each read, or null is returned when the engine has no address.
      return ret != null ? new AddressDetail(ret) : null;
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
  set {
    try { obj.SetRequest(value != null ? value.Unwrap() : null); }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
}
/// <summary>
/// Asks the designer to serialize only while an address is present.
/// </summary>
[EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  private bool ShouldSerializeAddress() { return (this.Address != null); }

///<summary>A set of properties related to firewall access.</summary>
[Browsable(true),Category("UPSAddress"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Description("A set of properties related to firewall access.")]
public Firewall Firewall {
  get {
    try {
      MimeCore.FirewallData ret = obj.Mw();
      // A new Firewall wrapper is created per read. In the setter, a null value is forwarded as
      // null.
      return ret != null ? new Firewall(ret) : null;
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
  set {
    try { obj.Mw(value != null ? value.Unwrap() : null); }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
}
[EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  private bool ShouldSerializeFirewall() { return !(this.Firewall == null); }

///<summary>Collection of address candidates that meet the search criteria.</summary>
[Browsable(true),Category("UPSAddress"),DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
[Description("Collection of address candidates that meet the search criteria.")]
public MatchDetailList Matches {
  get {
    try {
      // Builds a new list on each read and wraps errors in the general InShipException.
      return new MatchDetailList(obj.GetPackages(), true);
    }
    catch(MimeCore.EngineException e) { throw new InShipException(e); }
  }
}

///<summary>A set of properties related to proxy access.</summary>
[Browsable(true),Category("UPSAddress"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Description("A set of properties related to proxy access.")]
public Proxy Proxy {
  get {
    try {
      MimeCore.ProxyEntry ret = obj.LO();
      // Same wrapping as Firewall, for proxy settings.
      return ret != null ? new Proxy(ret) : null;
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
  set {
    try { obj.Fx(value != null ? value.Unwrap() : null); }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
}
[EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  private bool ShouldSerializeProxy() { return !(this.Proxy == null); }


        /// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
        [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
        [Browsable(true),Category("UPSAddress"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
        public Certificate SSLAcceptServerCert { get {
          try {
            // Same wrapping as Firewall, for the accepted server certificate.
            MimeCore.CertificateData ret = obj.MT();
            return ret != null ? new Certificate(ret) : null;
          }
          catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
        }
        set {
          try { obj.Mj(value != null ? value.Unwrap() : null); }
          catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
        } }
       [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  private bool ShouldSerializeSSLAcceptServerCert() { return !(this.SSLAcceptServerCert == null); }
        /// <summary>The certificate to be used during SSL negotiation.</summary>
        [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
        [Browsable(true),Category("UPSAddress"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("The certificate to be used during SSL negotiation.")]
        public Certificate SSLCert { get {
          try {
            // Same wrapping as Firewall, for the client certificate.
            MimeCore.CertificateData ret = obj.ME();
            return ret != null ? new Certificate(ret) : null;
          }
          catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
        }
        set {
          try { obj.MC(value != null ? value.Unwrap() : null); }
          catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
        } }
       [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  private bool ShouldSerializeSSLCert() { return !(this.SSLCert == null); }

///<summary>The server certificate for the last established connection.</summary>
[Browsable(true),Category("UPSAddress"),ReadOnly(true),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Description("The server certificate for the last established connection.")]
public Certificate SSLServerCert {
  get {
    try {
      // Read-only. It wraps the certificate the engine kept from the last connection.
      MimeCore.CertificateData ret = obj.MA();
      return ret != null ? new Certificate(ret) : null;
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
}
/// <summary>
/// Always false, so the last server certificate is never written into markup.
/// </summary>
[EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  private bool ShouldSerializeSSLServerCert() { return false; }

///<summary>Login information for UPS.</summary>
[Browsable(true),Category("UPSAddress"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Description("Login information for UPS.")]
public UPSAccount UPSAccount {
  get {
    try {
      // obj is cast to MimeCore.UpsRequest here. If the engine were not of that type, the cast
      // would throw InvalidCastException, which is not converted.
      MimeCore.CookieEntry ret = ((MimeCore.UpsRequest)obj).GetCredentials();
      return ret != null ? new UPSAccount(ret) : null;
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
  set {
    try { obj.SetCredentials(value != null ? value.Unwrap() : null); }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
}
[EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  private bool ShouldSerializeUPSAccount() { return !(this.UPSAccount == null); }

///<summary>String representing the list of address candidates (if any).</summary>
[Browsable(true),Category("UPSAddress"),DefaultValue("")]
[Description("String representing the list of address candidates (if any).")]
public String Aggregate {
  get {
    try {
      return obj.GetShipToAddress();
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
  set {
    try { 
// Uses the same setter the constructor calls with "".
obj.SetRequestText(value);
 }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
}

///<summary>A timeout for the component.</summary>
[Browsable(true),Category("UPSAddress"),DefaultValue(60)]
[Description("A timeout for the component.")]
public int Timeout {
  get {
    try {
      // Read through ITimeoutSettings. The setter passes the value to Z, the same call the
      // constructor makes with 60.
      return ((MimeCore.ITimeoutSettings)obj).My();
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
  set {
    try { 
obj.Z(value);
 }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
}


#endregion
#region Methods

  public String Config(String configurationString) {
    // License gate: validate once, and set rtk_pass only if G returns normally.
    if (rtk_pass == false) { MimeCore.LicenseHelper.G(30, typeof(Upsaddress), rtk); rtk_pass = true; }
    // An exact "NodeID" match is answered without reaching the engine. All other strings go to the
    // engine and its result is returned.
    if (configurationString == "NodeID") return MimeCore.ConfigDefaults.G();
    try {
      return obj.Lr(configurationString);
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }

  public void Reset() {
    if (rtk_pass == false) { MimeCore.LicenseHelper.G(30, typeof(Upsaddress), rtk); rtk_pass = true; }
    try {
      // Resets only the engine; rtk, rtk_pass and lob keep their values.
      obj.Reset();
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }

  public void ValidateAddress() {
    if (rtk_pass == false) { MimeCore.LicenseHelper.G(30, typeof(Upsaddress), rtk); rtk_pass = true; }
    try {
      // After the license gate, the engine does the validation work, and its EngineException is
      // rethrown as InShipUpsaddressException.
      obj.GetRawPayload();
    }
    catch(MimeCore.EngineException e) { throw new InShipUpsaddressException(e); }
  }
#endregion
  #region Web specific
  /// <summary>
  /// Inline-block box in system colors. It shows {0} in bold, then " - " and {1}, a line break, and
  /// {2}.
  /// </summary>
  private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
  #endregion
}
}
