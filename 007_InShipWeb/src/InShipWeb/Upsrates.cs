/*
 * Exposes a shipping rate engine as an ASP.NET control: every property, method and event delegates
 * to one MimeCore.ShipmentQuery instance that the constructor creates and Dispose releases. The
 * constructor also decides how licensing is checked. When that check is left pending, Config,
 * GetRates, GetShippingTime and Reset each validate the runtime key before doing any work.
 * Property accessors wrap engine data in InShip types and convert engine failures into InShip
 * exceptions. The engine reports progress, notifications and certificate checks back through the
 * Fire methods, which raise the public events; an exception thrown by a handler is wrapped and
 * reported back to the engine rather than passed to the caller.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
namespace nsoftware.InShip {
/// <summary>The UPSRates component allows a shipping calculator to be implemented.</summary>
///<remarks>
///The following is an overview of the properties and methods:<br>
///<table>
///  <tr>
///    <th>Properties</th>
///    <th>Methods</th>
///    <th>Events</th>
///  </tr>
///  <tr valign="top">
///    <td>
///      <nobr><a href="Upsrates.htm#AccountAddress">AccountAddress</a></nobr><br>
///      <nobr><a href="Upsrates.htm#CODTotalAmount">CODTotalAmount</a></nobr><br>
///      <nobr><a href="Upsrates.htm#CODType">CODType</a></nobr><br>
///      <nobr>CustomerType</nobr><br>
///      <nobr>Disclaimer</nobr><br>
///      <nobr>DutyType</nobr><br>
///      <nobr><a href="Upsrates.htm#Firewall">Firewall</a></nobr><br>
///      <nobr><a href="Upsrates.htm#PackageServiceIndex">PackageServiceIndex</a></nobr><br>
///      <nobr><a href="Upsrates.htm#PickupType">PickupType</a></nobr><br>
///      <nobr><a href="Upsrates.htm#Packages">Packages</a></nobr><br>
///      <nobr><a href="Upsrates.htm#Proxy">Proxy</a></nobr><br>
///      <nobr><a href="Upsrates.htm#RecipientAddress">RecipientAddress</a></nobr><br>
///      <nobr><a href="Upsrates.htm#RecipientCandidateAggregate">RecipientCandidateAggregate</a></nobr><br>
///      <nobr>RequestedService</nobr><br>
///      <nobr><a href="Upsrates.htm#SenderAddress">SenderAddress</a></nobr><br>
///      <nobr><a href="Upsrates.htm#SenderCandidateAggregate">SenderCandidateAggregate</a></nobr><br>
///      <nobr><a href="Upsrates.htm#Services">Services</a></nobr><br>
///      <nobr><a href="Upsrates.htm#ShipDate">ShipDate</a></nobr><br>
///      <nobr>ShipmentSpecialServices</nobr><br>
///      <nobr><a href="Upsrates.htm#SSLAcceptServerCert">SSLAcceptServerCert</a></nobr><br>
///      <nobr><a href="Upsrates.htm#SSLCert">SSLCert</a></nobr><br>
///      <nobr><a href="Upsrates.htm#SSLServerCert">SSLServerCert</a></nobr><br>
///      <nobr><a href="Upsrates.htm#Timeout">Timeout</a></nobr><br>
///      <nobr><a href="Upsrates.htm#TotalValue">TotalValue</a></nobr><br>
///      <nobr><a href="Upsrates.htm#TotalWeight">TotalWeight</a></nobr><br>
///      <nobr><a href="Upsrates.htm#UPSAccount">UPSAccount</a></nobr><br>
///    </td>
///    <td valign="top">
///      <nobr><a href="Upsrates.htm#Config">Config</a></nobr><br>
///      <nobr><a href="Upsrates.htm#GetRates">GetRates</a></nobr><br>
///      <nobr><a href="Upsrates.htm#GetShippingTime">GetShippingTime</a></nobr><br>
///      <nobr><a href="Upsrates.htm#Reset">Reset</a></nobr><br>
///    </td>
///    <td valign="top">
///      <nobr><a href="Upsrates.htm#OnError">OnError</a></nobr><br>
///      <nobr><a href="Upsrates.htm#OnNotification">OnNotification</a></nobr><br>
///      <nobr><a href="Upsrates.htm#OnSSLServerAuthentication">OnSSLServerAuthentication</a></nobr><br>
///      <nobr><a href="Upsrates.htm#OnSSLStatus">OnSSLStatus</a></nobr><br>
///    </td>
///  </tr>
///</table>
///</remarks>
[LicenseProviderAttribute(typeof(InShip.UpsratesExtraValues))]
[DefaultEvent("OnSSLStatus")]
public class Upsrates : System.Web.UI.Control, MimeCore.IRateErrorNotifier, MimeCore.IComponentEvents {
/// <summary>Create a new instance of the Upsrates class.</summary>
 public Upsrates() : this(null, null) { }
/// <summary>Create a new instance of the Upsrates class.</summary>
 public Upsrates(string rtk) : this(null, rtk) { }
/// <summary>Create a new instance of the Upsrates class.</summary>
 public Upsrates(System.ComponentModel.IContainer container) : this(container, null) { }
/// <summary>
/// Static, so every instance uses the same lock object for the LockContext and UnlockContext pair
/// during web-path validation; UnlockContext has to receive the object that was given to
/// LockContext.
/// </summary>
private static readonly object licenseManagerLock = new object();
/// <summary>
/// True once licensing is settled. It stays false only when the constructor takes the web path, and
/// the first gated public method then validates the key.
/// </summary>
private bool rtk_pass = false;
/// <summary>
/// Primary constructor; the three overloads above pass null for whichever argument they omit. The
/// engine is created before licensing is checked, so properties work even if the later license
/// branches do nothing.
/// </summary>
public Upsrates(System.ComponentModel.IContainer container, string rtk) {
 // Registering with a container lets the container dispose this control together with its other
 // components.
 if (container != null) {
  container.Add(this);
 }
 try {
  // The same sync object is stored here and handed to the engine, which is where SyncRoot later
  // reads and replaces it.
  syncObj = new object();
  obj = new MimeCore.ShipmentQuery(this, syncObj);
  obj.SetCodAmount("");
  obj.SetCodFundsCode(0);
  obj.GetDestinationLabel(0);
  obj.GetPackageLabel(0);
  obj.SetPickupType(0);
  obj.GetRegionLabel(0);
  obj.SetPickupDate("");
  obj.AddSpecialService(0L);
  // The timeout of 60, invoice value "0.00" and weight "1.0" set here match the DefaultValue
  // attributes on Timeout, TotalValue and TotalWeight. The designer leaves out values equal to
  // those defaults, so both places must change together.
  obj.SetTimeout(60);
  obj.SetInvoiceValue("0.00");
  obj.SetShipmentWeight("1.0");
 }
 catch (MimeCore.EngineException) {
 }
 // Three outcomes: an installed license passes at once, an explicit runtime key is validated at
 // once, and otherwise the check depends on whether the code runs under a live web request.
 if (MimeCore.LicenseChecker.IsLicensed()) {
  rtk_pass = true;
 } else {
  // An empty string still counts as a key here and goes to ValidateRuntimeKey; only null falls
  // through to the LicenseManager paths.
  if (rtk != null) {
   this.rtk = rtk;
   MimeCore.LicenseHelper.ValidateRuntimeKey(31, typeof(Upsrates), rtk);
   rtk_pass = true;
  } else {
   // Web path, used only when an HTTP context exists and LicenseManager reports runtime use.
   // rtk_pass is not set here, so the first gated method call still runs ValidateRuntimeKey.
   if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
    // Locking the LicenseManager type makes concurrent constructions take turns, because
    // CurrentContext is process-wide and each one swaps it temporarily.
    lock (typeof(System.ComponentModel.LicenseManager)) {
      System.ComponentModel.LicenseContext prevContext = System.ComponentModel.LicenseManager.CurrentContext;
      try {
       // Validation runs against the embedded context in place of the default one; any exception
       // it throws is swallowed below, which leaves the deferred key check to decide.
       System.ComponentModel.LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
       System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
       System.ComponentModel.LicenseManager.Validate(typeof(Upsrates), this);
      } catch (Exception) {
      } finally {
       // Runs even when validation throws. The context is unlocked first and the previous context
       // restored, so other components validating later see the original LicenseManager state.
       System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
       System.ComponentModel.LicenseManager.CurrentContext = prevContext;
      }
    }
   } else {
    // Design-time or non-web path: a failed Validate throws out of the constructor. A returned
    // License is kept in lob so that MyDispose can release it.
    lob = System.ComponentModel.LicenseManager.Validate(typeof(nsoftware.InShip.Upsrates), this);
   }
  }
 }
}
/// <summary>
/// Releases the license before the engine. lob is set to null so a repeated call does not dispose
/// it twice.
/// </summary>
private void MyDispose() {
 if (lob != null) {
  lob.Dispose();
  lob = null;
 }
 if (obj != null) obj.Dispose();
}

/// <summary>Runtime license key (derived automatically from the development license).</summary>
[Browsable(false), DefaultValue(""), Category("UPSRates"), Description("Runtime license key (derived automatically from the development license).")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public string RuntimeLicense {
  get {
    // A null or empty key is derived on demand from the development license; if that fails, the
    // exception is swallowed and the key stays unset.
    if (rtk == null || rtk.Length <= 0) {
      try {
        int st = 0;
        rtk = MimeCore.LicenseHelper.GetRuntimeKey(31, typeof(Upsrates), ref st);
      } catch (Exception) {
      }
    }
    // Never returns null; callers get "" when no key could be set or derived.
    return (rtk == null ? "" : rtk);
  }
  set {
    // Null or "" is ignored and keeps the current key. For example, setting "" after "ABC" still
    // leaves "ABC".
    if (value != null && value.Length > 0) rtk = value;
    // "-" clears the key: the line above first stores "-" because it is non-empty, and this line
    // then replaces it with null. The next getter call will try to derive a key again.
    if (value == "-") rtk = null;
  }
}

/// <summary>
/// base.Dispose sits in finally so the control itself is disposed even if releasing the license or
/// engine throws.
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
 // Markup is written only when there is no current HTTP context, as on a design surface; during a
 // live request the control renders nothing.
 if (System.Web.HttpContext.Current == null) {
  output.Write(String.Format(aspxRenderTemplate, this, this.ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
 }
}
/// <summary>
/// Format slots: {0} is the control's ToString text, {1} its ID and {2} the product line passed in
/// by Render; the text after the first slash is HTML and is emitted as is.
/// </summary>
private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;" +
    "background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow " +
    "buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

/// <summary>
/// Any exception while reading the context becomes null, so the constructor falls back to the
/// non-web license path instead of failing.
/// </summary>
private static object GetHttpContext() {
 try {
  return GetHttpContextBase();
 }
 catch {
  return null;
 }
}

private static object GetHttpContextBase() {
 return System.Web.HttpContext.Current;
}

[DefaultValue("Shipping Integrator V5 - www.vendor.example"), Description("Information about the component. Click to visit the product web page."), ParenthesizePropertyName(true)]
[Editor(typeof(InShip.AboutUpsratesTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
public string About {
 // The getter always returns a constant build string and the setter discards its value, so the
 // property exists only to be shown and opened in the designer editor.
 get {
  return "Shipping Integrator V5 [Build 5512]";
 }
 set {
 }
}
/// <summary>
/// Handler delegates are stored in the private fields at the end of the class; the Fire methods
/// invoke those fields directly.
/// </summary>
public delegate void OnErrorHandler(object sender, UpsratesErrorEventArgs e);

/// <summary>Information about errors during data delivery.</summary>
[Description("Information about errors during data delivery.")]
public event OnErrorHandler OnError {
 // Synchronized on an instance accessor locks the whole instance, so concurrent subscribe and
 // unsubscribe calls do not lose each other's combined delegate; the same holds for the three
 // events below.
 [MethodImpl(MethodImplOptions.Synchronized)]
 add { errorHandler += value; }
 [MethodImpl(MethodImplOptions.Synchronized)]
 remove { errorHandler -= value; }
}

public delegate void OnNotificationHandler(object sender, UpsratesNotificationEventArgs e);

/// <summary>Notification returned by the server upon successful request (if applicable).</summary>
[Description("Notification returned by the server upon successful request (if applicable).")]
public event OnNotificationHandler OnNotification {
 [MethodImpl(MethodImplOptions.Synchronized)]
 add { notificationHandler += value; }
 [MethodImpl(MethodImplOptions.Synchronized)]
 remove { notificationHandler -= value; }
}

public delegate void OnSSLServerAuthenticationHandler(object sender, UpsratesSSLServerAuthenticationEventArgs e);

/// <summary>Fired after the server presents its certificate to the client.</summary>
[Description("Fired after the server presents its certificate to the client.")]
public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
 [MethodImpl(MethodImplOptions.Synchronized)]
 add { sslServerAuthenticationHandler += value; }
 [MethodImpl(MethodImplOptions.Synchronized)]
 remove { sslServerAuthenticationHandler -= value; }
}

public delegate void OnSSLStatusHandler(object sender, UpsratesSSLStatusEventArgs e);

/// <summary>Shows the progress of the secure connection.</summary>
[Description("Shows the progress of the secure connection.")]
public event OnSSLStatusHandler OnSSLStatus {
 [MethodImpl(MethodImplOptions.Synchronized)]
 add { sslStatusHandler += value; }
 [MethodImpl(MethodImplOptions.Synchronized)]
 remove { sslStatusHandler -= value; }
}

/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
[Browsable(false)]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Description("Gets or sets an object that can be used to synchronize access to this component.")]
public object SyncRoot {
 get {
  return obj.GetSyncRoot();
 }
 set {
  obj.SetSyncRoot(value);
 }
}
// helper functions called by events
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireError(int errorCode, string description) {
 // Raised by engine code. With no subscriber it returns at once and no event args are built.
 if (errorHandler != null) {
  UpsratesErrorEventArgs e = new UpsratesErrorEventArgs();
  // The engine's charset is copied into the args, presumably for the event args to use when
  // converting text.
  e.Charset = obj.GetCharset();
  e._ErrorCode = errorCode;
  e._Description = description;
  // A handler exception is wrapped with code -1 and a prefixed message and handed to ReportError.
  // It is not sent back to OnError, since the failing handler is the OnError handler itself.
  try {
   errorHandler(this, e);
  } catch (Exception ex) {
   MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
   obj.ReportError(exception);
  }
 }
}
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireNotification(string message) {
 // Same shape as FireError, but a handler failure is first raised through OnError, if subscribed,
 // and then reported to the engine.
 if (notificationHandler != null) {
  UpsratesNotificationEventArgs e = new UpsratesNotificationEventArgs();
  e.Charset = obj.GetCharset();
  e._Message = message;
  try {
   notificationHandler(this, e);
  } catch (Exception ex) {
   // Example: a handler throwing "boom" produces code -1 with the description "External
   // application error: boom", and OnError receives exactly that pair.
   MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
   if (errorHandler != null) {
    nsoftware.InShip.UpsratesErrorEventArgs e2 = new nsoftware.InShip.UpsratesErrorEventArgs();
    e2._ErrorCode = exception.GetErrorCode();
    e2._Description = exception.GetDescription();
    errorHandler(this, e2);
   }
   // Reported after OnError has run, so subscribers learn of the failure before the engine acts on
   // it.
   obj.ReportError(exception);
  }
 }
}
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
 // accept is a one-element array used as an in/out flag: the engine's initial verdict goes into
 // the args and the handler's final verdict is written back.
 if (sslServerAuthenticationHandler != null) {
  UpsratesSSLServerAuthenticationEventArgs e = new UpsratesSSLServerAuthenticationEventArgs();
  e.Charset = obj.GetCharset();
  e._CertEncodedB = certEncoded;
  e._CertSubject = certSubject;
  e._CertIssuer = certIssuer;
  e._Status = status;
  // Only index 0 is read or written. A null or empty array would throw here, but only when a
  // handler is subscribed.
  e._Accept = accept[0];
  try {
   sslServerAuthenticationHandler(this, e);
  } catch (Exception ex) {
   MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
   if (errorHandler != null) {
    nsoftware.InShip.UpsratesErrorEventArgs e2 = new nsoftware.InShip.UpsratesErrorEventArgs();
    e2._ErrorCode = exception.GetErrorCode();
    e2._Description = exception.GetDescription();
    errorHandler(this, e2);
   }
   obj.ReportError(exception);
  }
  // Runs after the try, even if the handler threw, so a verdict set before the exception still
  // reaches the engine. Example: the engine passes {false}, the handler sets Accept true and
  // returns, and accept[0] becomes true.
  accept[0] = e._Accept;
 }
}
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLStatus(string message) {
 // Same wrapping and reporting pattern as FireNotification, used for each SSL progress message.
 if (sslStatusHandler != null) {
  UpsratesSSLStatusEventArgs e = new UpsratesSSLStatusEventArgs();
  e.Charset = obj.GetCharset();
  e._Message = message;
  try {
   sslStatusHandler(this, e);
  } catch (Exception ex) {
   MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
   if (errorHandler != null) {
    nsoftware.InShip.UpsratesErrorEventArgs e2 = new nsoftware.InShip.UpsratesErrorEventArgs();
    e2._ErrorCode = exception.GetErrorCode();
    e2._Description = exception.GetDescription();
    errorHandler(this, e2);
   }
   obj.ReportError(exception);
  }
 }
}

/// <summary>Identifies the UPS account holder's address, if different from the sender's address.</summary>
[Browsable(true), Category("UPSRates"), Description("Identifies the UPS account holder's address, if different from the sender's address.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.AddressDetail AccountAddress {
  // Each get builds a new AddressDetail around the engine's data, and a null from the engine stays
  // null. Comparing two results by reference therefore never shows them equal.
  get {
    try {
      MimeCore.AddressData retVal__ = ((MimeCore.UpsRequest) obj).GetBillToAddress();
      // The wrapper is built from the engine's own data object, so later edits through it may
      // reach the engine; that depends on the wrapper, which is not defined in this file.
      return (retVal__ != null) ? new nsoftware.InShip.AddressDetail(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  // Setting null passes null straight to the engine. Any other value is unwrapped to its engine
  // representation first.
  set {
    try {
      // Engine failures become InShipUpsratesException, so callers catch one InShip type instead
      // of MimeCore internals. Every property below follows this pattern.
      obj.SetBillToAddress((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
/// <summary>
/// The designer serializes this property only when it is non-null; the other ShouldSerialize
/// methods follow the same rule.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeAccountAddress() { return (this.AccountAddress != null); }

/// <summary>A set of properties related to firewall access.</summary>
[Browsable(true), Category("UPSRates"), Description("A set of properties related to firewall access.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.Firewall Firewall {
  get {
    try {
      MimeCore.FirewallData retVal__ = obj.GetFirewall();
      return (retVal__ != null) ? new nsoftware.InShip.Firewall(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetFirewall((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeFirewall() { return (this.Firewall != null); }

/// <summary>A collection of packages contained in the shipment.</summary>
[Browsable(false), Category("UPSRates"), Description("A collection of packages contained in the shipment.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.PackageDetailList Packages {
  get {
    try {
      // Builds a new list over the engine's package data on each get. There is no setter, so
      // packages are changed through the returned list.
      return new nsoftware.InShip.PackageDetailList(((MimeCore.UpsRequest) obj).GetPackages(), false);
    }
    catch(MimeCore.EngineException ex__) {
      // Unlike the other properties, this one and Services throw the general InShipException, so
      // callers who catch only InShipUpsratesException will miss these failures.
      throw (new nsoftware.InShip.InShipException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>A set of properties related to proxy access.</summary>
[Browsable(true), Category("UPSRates"), Description("A set of properties related to proxy access.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.Proxy Proxy {
  get {
    try {
      MimeCore.ProxyEntry retVal__ = obj.GetProxy();
      return (retVal__ != null) ? new nsoftware.InShip.Proxy(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetProxy((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeProxy() { return (this.Proxy != null); }

/// <summary>Identifies the recipient's address.</summary>
[Browsable(true), Category("UPSRates"), Description("Identifies the recipient's address.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.AddressDetail RecipientAddress {
  get {
    try {
      MimeCore.AddressData retVal__ = ((MimeCore.UpsRequest) obj).GetShipToAddress();
      return (retVal__ != null) ? new nsoftware.InShip.AddressDetail(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetShipToAddress((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeRecipientAddress() { return (this.RecipientAddress != null); }

/// <summary>Identifies the sender's address from which the shipment is originating.</summary>
[Browsable(true), Category("UPSRates"), Description("Identifies the sender's address from which the shipment is originating.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.AddressDetail SenderAddress {
  get {
    try {
      MimeCore.AddressData retVal__ = ((MimeCore.UpsRequest) obj).GetShipFromAddress();
      return (retVal__ != null) ? new nsoftware.InShip.AddressDetail(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetShipFromAddress((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSenderAddress() { return (this.SenderAddress != null); }

/// <summary>Collection of available services returned.</summary>
[Browsable(true), Category("UPSRates"), Description("Collection of available services returned.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
public nsoftware.InShip.ServiceDetailList Services {
  get {
    try {
      // Services reads the same engine source as Packages, but passes true instead of false when
      // building its list.
      return new nsoftware.InShip.ServiceDetailList(obj.GetPackages(), true);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
[Browsable(true), Category("UPSRates"), Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
[Editor(typeof(InShip.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.Certificate SSLAcceptServerCert {
  get {
    try {
      MimeCore.CertificateData retVal__ = obj.GetSSLAcceptServerCert();
      return (retVal__ != null) ? new nsoftware.InShip.Certificate(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetSSLAcceptServerCert((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLAcceptServerCert() { return (this.SSLAcceptServerCert != null); }

/// <summary>The certificate to be used during SSL negotiation.</summary>
[Browsable(true), Category("UPSRates"), Description("The certificate to be used during SSL negotiation.")]
[Editor(typeof(InShip.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.Certificate SSLCert {
  get {
    try {
      MimeCore.CertificateData retVal__ = obj.GetSSLCert();
      return (retVal__ != null) ? new nsoftware.InShip.Certificate(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetSSLCert((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLCert() { return (this.SSLCert != null); }

/// <summary>The server certificate for the last established connection.</summary>
[Browsable(true), Category("UPSRates"), Description("The server certificate for the last established connection.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), ReadOnly(true)]
public nsoftware.InShip.Certificate SSLServerCert {
  get {
    try {
      MimeCore.CertificateData retVal__ = obj.GetSSLServerCert();
      return (retVal__ != null) ? new nsoftware.InShip.Certificate(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
/// <summary>
/// Always false: this certificate describes the last connection, so the designer never writes it
/// out.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLServerCert() { return false; }

/// <summary>Login information for UPS.</summary>
[Browsable(true), Category("UPSRates"), Description("Login information for UPS.")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public nsoftware.InShip.UPSAccount UPSAccount {
  get {
    try {
      MimeCore.CookieEntry retVal__ = ((MimeCore.UpsRequest) obj).GetCredentials();
      return (retVal__ != null) ? new nsoftware.InShip.UPSAccount(retVal__) : null;
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetCredentials((value != null) ? value.Unwrap() : null);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeUPSAccount() { return (this.UPSAccount != null); }

/// <summary>The total amount to be collected on shipment level.</summary>
[Browsable(true), DefaultValue(""), Category("UPSRates"), Description("The total amount to be collected on shipment level.")]
public string CODTotalAmount {
  get {
    try {
      return ((MimeCore.UpsRequest) obj).GetCodAmount();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetCodAmount(value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
/// <summary>The code that indicates the type of funds that will be used for the COD payment.</summary>
[Browsable(true), DefaultValue(InShip.UpsratesCODTypes.codtsCash), Category("UPSRates"), Description("The code that indicates the type of funds that will be used for the COD payment.")]
public nsoftware.InShip.UpsratesCODTypes CODType {
  get {
    try {
      // The engine's integer is cast without a range check, so an unknown code appears as an
      // undeclared enum value instead of failing.
      return (nsoftware.InShip.UpsratesCODTypes) (((MimeCore.UpsRequest) obj).GetCodFundsCode());
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      // The setter sends the enum's underlying integer; codtsCash, the designer default, lines up
      // with the 0 set in the constructor.
      obj.SetCodFundsCode((Int32) value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Customer classification code.</summary>
[DefaultValue(InShip.UpsratesCustomerTypes.ctShipperNumber), Category("UPSRates"), Description("Customer classification code."), Browsable(true)]
public nsoftware.InShip.UpsratesCustomerTypes CustomerType {
  get {
    try {
      return (nsoftware.InShip.UpsratesCustomerTypes) (obj.GetBillToAddress());
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.GetDestinationLabel((Int32) value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Disclaimer text.</summary>
[DefaultValue(""), Category("UPSRates"), Description("Disclaimer text."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(true), ReadOnly(true)]
public string Disclaimer {
  get {
    try {
      return obj.GetShipFromAddress();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Auto duty type applicable for requests outside the US.</summary>
[ReadOnly(true), DefaultValue("Dutiable"), Category("UPSRates"), Description("Auto duty type applicable for requests outside the US."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(true)]
public string DutyType {
  get {
    try {
      return obj.GetShipToAddress();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>The service index in the list of available services returned.</summary>
[Browsable(true), Category("UPSRates"), DefaultValue(0), Description("The service index in the list of available services returned.")]
public int PackageServiceIndex {
  get {
    try {
      return obj.IsCertified();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.GetPackageLabel(value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Pickup type used for the shipment that rate is requested for.</summary>
[Browsable(true), DefaultValue(InShip.UpsratesPickupTypes.ptDailyPickup), Category("UPSRates"), Description("Pickup type used for the shipment that rate is requested for.")]
public nsoftware.InShip.UpsratesPickupTypes PickupType {
  get {
    try {
      // Same unchecked cast as CODType; the constructor's SetPickupType(0) is what ptDailyPickup
      // as the designer default relies on.
      return (nsoftware.InShip.UpsratesPickupTypes) (((MimeCore.UpsRequest) obj).GetPickupType());
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetPickupType((Int32) value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>String representing the list of destination address candidates (if any).</summary>
[Category("UPSRates"), DefaultValue(""), Description("String representing the list of destination address candidates (if any)."), Browsable(true), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public string RecipientCandidateAggregate {
  get {
    try {
      return obj.GetRawPayload();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Service type for which the shipping rate is requested.</summary>
[DefaultValue(InShip.ServiceTypes.stUnspecified), Category("UPSRates"), Description("Service type for which the shipping rate is requested."), Browsable(true)]
public nsoftware.InShip.ServiceTypes RequestedService {
  get {
    try {
      return (nsoftware.InShip.ServiceTypes) (obj.GetCodFundsCode());
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.GetRegionLabel((Int32) value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>String representing the list of origin address candidates (if any).</summary>
[Category("UPSRates"), DefaultValue(""), Description("String representing the list of origin address candidates (if any)."), Browsable(true), ReadOnly(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public string SenderCandidateAggregate {
  get {
    try {
      return obj.GetCurrencyCode();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>The date the user requests UPS to pickup the package from the origin.</summary>
[Browsable(true), Category("UPSRates"), DefaultValue(""), Description("The date the user requests UPS to pickup the package from the origin.")]
public string ShipDate {
  get {
    try {
      return obj.GetRequestXml();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetPickupDate(value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Contains the collection of special services offered by UPS on shipment level.</summary>
[Category("UPSRates"), DefaultValue(0L), Description("Contains the collection of special services offered by UPS on shipment level."), Browsable(true)]
public long ShipmentSpecialServices {
  get {
    try {
      return obj.GetSpecialServices();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.AddSpecialService(value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>A timeout for the component.</summary>
[Category("UPSRates"), Browsable(true), Description("A timeout for the component."), DefaultValue(60)]
public int Timeout {
  get {
    try {
      // Read through the ITimeoutSettings view of the engine. The value is assigned through
      // SetTimeout, and its default of 60 comes from the constructor.
      return ((MimeCore.ITimeoutSettings) obj).GetTimeout();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetTimeout(value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Monetary value of shipment contents.</summary>
[Browsable(true), Category("UPSRates"), Description("Monetary value of shipment contents."), DefaultValue("0.00")]
public string TotalValue {
  get {
    try {
      return obj.GetPickupType();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetInvoiceValue(value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}

/// <summary>Total shipment's weight.</summary>
[DefaultValue("1.0"), Category("UPSRates"), Description("Total shipment's weight."), Browsable(true)]
public string TotalWeight {
  get {
    try {
      return obj.GetShipToName();
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
  set {
    try {
      obj.SetShipmentWeight(value);
    }
    catch(MimeCore.EngineException ex__) {
      throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
    }
  }
}
/// <summary>Set, view and use config values.</summary>
public string Config(string configurationString) {
 // License gate shared by Config, GetRates, GetShippingTime and Reset. If ValidateRuntimeKey
 // throws, rtk_pass stays false and the next call validates again; once it succeeds, later calls
 // skip the check.
 if (!rtk_pass) {
  MimeCore.LicenseHelper.ValidateRuntimeKey(31, typeof(Upsrates), rtk);
  rtk_pass = true;
 }
 // Exact, case-sensitive match: "NodeID" is answered locally and never reaches the engine, while
 // "nodeid" goes on to the engine.
 if (configurationString == "NodeID") {
  return MimeCore.ConfigDefaults.GetNodeId();
 }
 try {
 // Any other string goes to the engine, and its returned text is passed back unchanged.
 return obj.Config(configurationString);
 }
 catch(MimeCore.EngineException ex__) {
  throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
 }
}
/// <summary>Processes a shipping request for UPS.</summary>
public void GetRates() {
 if (!rtk_pass) {
  MimeCore.LicenseHelper.ValidateRuntimeKey(31, typeof(Upsrates), rtk);
  rtk_pass = true;
 }
 try {
 // Runs the engine call inside the license gate; engine failures reach the caller as
 // InShipUpsratesException and nothing is returned directly.
 obj.GetShipToCountry();
 }
 catch(MimeCore.EngineException ex__) {
  throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
 }
}
/// <summary>Processes a shipping request for UPS.</summary>
public void GetShippingTime() {
 if (!rtk_pass) {
  MimeCore.LicenseHelper.ValidateRuntimeKey(31, typeof(Upsrates), rtk);
  rtk_pass = true;
 }
 try {
 // Same gate and exception wrapping as GetRates; results are left in the engine state instead of
 // being returned.
 obj.GetShipToPostalCode();
 }
 catch(MimeCore.EngineException ex__) {
  throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
 }
}
/// <summary>Resets the component to its initial state.</summary>
public void Reset() {
 if (!rtk_pass) {
  MimeCore.LicenseHelper.ValidateRuntimeKey(31, typeof(Upsrates), rtk);
  rtk_pass = true;
 }
 try {
 // Resets engine state only; event subscriptions, the runtime key and rtk_pass are fields of this
 // class and keep their values.
 obj.Reset();
 }
 catch(MimeCore.EngineException ex__) {
  throw (new nsoftware.InShip.InShipUpsratesException((MimeCore.EngineException) ex__));
 }
}

/// <summary>
/// The single engine behind every member of the class, created in the constructor and disposed by
/// MyDispose.
/// </summary>
private MimeCore.ShipmentQuery obj;
/// <summary>
/// The sync object created in the constructor and handed to the engine; SyncRoot reads and replaces
/// it through the engine, not through this field.
/// </summary>
private object syncObj;
/// <summary>
/// Runtime key, either from the constructor or from RuntimeLicense; it is what the deferred license
/// check validates.
/// </summary>
private string rtk;
/// <summary>
/// Set only on the non-web LicenseManager path; null otherwise.
/// </summary>
private System.ComponentModel.License lob;

/// <summary>
/// Stays null until someone subscribes; every Fire method checks its field for null before building
/// event args.
/// </summary>
Upsrates.OnErrorHandler errorHandler;
Upsrates.OnNotificationHandler notificationHandler;
Upsrates.OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;
Upsrates.OnSSLStatusHandler sslStatusHandler;
} // Upsrates
} // InShip
