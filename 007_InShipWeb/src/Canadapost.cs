/*
 * Wraps a MimeCore.RateQuoteRequest engine as an ASP.NET control that requests Canada Post
 * shipping rates. Each public property and method forwards to that engine and rethrows its
 * EngineException as an InShipCanadapostratesException, or as a plain InShipException for Packages
 * and Services. The constructor builds and seeds the engine, then settles licensing along one of
 * four paths, with CanadapostratesExtraValues supplying the license when LicenseManager validates.
 * Config, GetRates and Reset finish a deferred license step on first use. The Fire methods raise
 * the four events and hand handler exceptions to the engine, and the second namespace block holds
 * an About editor, an exception type and event-argument classes for a Canadapostship component.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using MimeCore;
namespace nsoftware.InShip {
[DefaultEvent("OnSSLStatus")]
[LicenseProvider(typeof(CanadapostratesExtraValues))]
public class Canadapostrates : System.Web.UI.Control, MimeCore.IServiceErrorNotifier, MimeCore.IComponentEvents {
/// <summary>
/// Holds all request state; created once in the constructor and shared by every property and
/// method, so property reads and writes and GetRates all act on the same request.
/// </summary>
private MimeCore.RateQuoteRequest obj = null;
/// <summary>
/// Handed to the engine at construction; the SyncRoot property goes through the engine rather than
/// reading this field.
/// </summary>
private object syncObj = null;
/// <summary>
/// Private token for LockContext and UnlockContext, so only this class can unlock the license
/// context it swaps in.
/// </summary>
private static readonly object licenseManagerLock = new object();
/// <summary>
/// Set only by the plain LicenseManager.Validate path of the constructor and released in MyDispose;
/// stays null on the other paths.
/// </summary>
private System.ComponentModel.License lob = null;
private OnErrorHandler errorHandler;
private OnNotificationHandler notificationHandler;
private OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;
private OnSSLStatusHandler sslStatusHandler;
/// <summary>
/// Format for the design-time box drawn by Render: {0} is the control itself through its ToString,
/// {1} its ID, {2} a product notice.
/// </summary>
static private string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
private static object GetHttpContextBase()
{
return System.Web.HttpContext.Current;
}
/// <summary>
/// Any exception while reading HttpContext.Current becomes null, so the constructor then falls
/// through to the plain LicenseManager.Validate path.
/// </summary>
private static object GetHttpContext()
{
try {
return GetHttpContextBase();
}
catch (Exception) {
return null;
}
}
/// <summary>
/// The three shorter constructors all chain to the (container, rtk) constructor, passing null for
/// whatever they omit.
/// </summary>
public Canadapostrates() : this(null, null)
{
}
public Canadapostrates(string rtk) : this(null, rtk)
{
}
public Canadapostrates(System.ComponentModel.IContainer container) : this(container, null)
{
}
/// <summary>
/// Once true, licensing is settled; Config, GetRates and Reset test it and, while false, first call
/// LicenseHelper.G with the stored rtk and then set it.
/// </summary>
private bool rtk_pass = false;
public Canadapostrates(System.ComponentModel.IContainer container, string rtk) : base()
{
// Registering with a container lets disposing the container dispose this control too.
if (container != null) {
container.Add(this);
}
// Seeds the engine with service type 0, ship date "", special services 0 and 60 through the same
// calls the RequestedService, ShipDate, ShipmentSpecialServices and Timeout setters make, in line
// with their DefaultValue attributes; an EngineException here is swallowed so construction still
// succeeds.
try {
syncObj = new object();
obj = new MimeCore.RateQuoteRequest(this, syncObj);
obj.SetServiceType(0);
obj.SetLanguage("");
((MimeCore.PostalServiceClient)obj).SetTickCount(0L);
obj.Z(60);
} catch (MimeCore.EngineException) {
}
// Licensing is checked in order: the LicenseChecker.v() test, then an explicit rtk, then, inside a
// web request at runtime, validation under an embedded license context, and otherwise an ordinary
// Validate whose license is kept in lob.
if (MimeCore.LicenseChecker.v()) {
rtk_pass = true;
}
else if (rtk != null) {
// Storing the key lets RuntimeLicense and the deferred checks in Config, GetRates and Reset reuse
// it.
this.rtk = rtk;
MimeCore.LicenseHelper.G(15, typeof(Canadapostrates), rtk);
rtk_pass = true;
}
else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
// Locking the LicenseManager type serializes threads that swap the process-wide CurrentContext,
// and LockContext keeps other code from replacing it while Validate runs.
lock (typeof(System.ComponentModel.LicenseManager)) {
System.ComponentModel.LicenseContext bnOldContext = System.ComponentModel.LicenseManager.CurrentContext;
try {
System.ComponentModel.LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
// The returned license is not kept and any failure is ignored, so this path never throws for
// licensing and leaves rtk_pass false until the first Config, GetRates or Reset.
System.ComponentModel.LicenseManager.Validate(typeof(Canadapostrates), this);
} catch (Exception) {
// ignore the exception
} finally {
// The finally block unlocks and restores the previous context even when Validate throws, so later
// validations elsewhere see the context they had before.
System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
System.ComponentModel.LicenseManager.CurrentContext = bnOldContext;
}
}
}
else {
lob = System.ComponentModel.LicenseManager.Validate(typeof(Canadapostrates), this);
}
}
private string rtk = null;
/// <summary>
/// Releases the license before the engine; reached only through Dispose.
/// </summary>
private void MyDispose()
{
if (lob != null) {
lob.Dispose();
lob = null; 
}
if (obj != null)
obj.Dispose();
}
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Category("CanadaPostRates")]
[DefaultValue("")]
[Browsable(false)]
[Description("Runtime license key (derived automatically from the development license).")]
public string RuntimeLicense {
get {
// With no key set, one is fetched from LicenseHelper.E and cached in rtk; any exception is
// swallowed, so the getter returns "" instead of throwing.
if (rtk == null || rtk.Length <= 0)
try {
     int bnPid = 0;
     rtk = MimeCore.LicenseHelper.E(15, typeof(Canadapostrates), ref bnPid);
} catch (Exception) {
     // ignore the exception
}
         return rtk == null ? "" : rtk;
}
set {
// Null or empty values leave the key unchanged. "-" clears it: it passes the length test and is
// stored first, then the second test sets rtk to null, so the next get fetches a key again.
if (value != null && value.Length > 0)
rtk = value;
if (value == "-")
rtk = null;
}
}
public override void Dispose()
{
// The finally block makes sure the base Control is disposed even if releasing the license or the
// engine throws.
try {
    MyDispose();
}
finally {
    base.Dispose();
}
}
protected override void Render(System.Web.UI.HtmlTextWriter output)
{
// The box is drawn only when there is no current HttpContext, as in a designer; during a real
// request nothing at all is written, so the control adds no markup to the page.
if (System.Web.HttpContext.Current == null) {
   output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Components - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
   return;
}
}
[Description("Information about the component. Click to visit the product web page.")]
[DefaultValue("Shipping Integrator V5 - www.vendor.example")]
[ParenthesizePropertyName(true)]
[Editor(typeof(nsoftware.InShip.AboutCanadapostratesTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
public string About {
// Fixed text; the setter discards any value, so the property appears in the designer without being
// changeable.
get { return "Shipping Integrator V5 [Build 5512]"; }
set {  }
}
public delegate void OnErrorHandler(object sender, CanadapostratesErrorEventArgs e);
[Description("Information about errors during data delivery.")]
public event OnErrorHandler OnError {
// Synchronized add and remove lock on this instance, so concurrent subscribe and unsubscribe calls
// cannot lose a handler; the same holds for the other three events.
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
add {
errorHandler += value;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
remove {
errorHandler -= value;
}
}

public delegate void OnNotificationHandler(object sender, CanadapostratesNotificationEventArgs e);
[Description("Notification returned by the server upon successful request (if applicable).")]
public event OnNotificationHandler OnNotification {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
add {
notificationHandler += value;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
remove {
notificationHandler -= value;
}
}

public delegate void OnSSLServerAuthenticationHandler(object sender, CanadapostratesSSLServerAuthenticationEventArgs e);
[Description("Fired after the server presents its certificate to the client.")]
public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
add {
sslServerAuthenticationHandler += value;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
remove {
sslServerAuthenticationHandler -= value;
}
}

public delegate void OnSSLStatusHandler(object sender, CanadapostratesSSLStatusEventArgs e);
[Description("Shows the progress of the secure connection.")]
public event OnSSLStatusHandler OnSSLStatus {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
add {
sslStatusHandler += value;
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
remove {
sslStatusHandler -= value;
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireError(int errorCode, string description)
{
if (errorHandler != null) {
            CanadapostratesErrorEventArgs e = new CanadapostratesErrorEventArgs();
e.Charset = obj.b();
e._ErrorCode = errorCode;
e._Description = description;
try {
errorHandler(this, e);
} catch (Exception ex) {
MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
obj.w(exception);
}
}
}

[EditorBrowsable(EditorBrowsableState.Never)]
public void FireNotification(string message)
{
if (notificationHandler != null) {
            CanadapostratesNotificationEventArgs e = new CanadapostratesNotificationEventArgs();
e.Charset = obj.b();
e._Message = message;
try {
notificationHandler(this, e);
} catch (Exception ex) {
MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
if (errorHandler != null) {
            CanadapostratesErrorEventArgs e2 = new CanadapostratesErrorEventArgs();
e2._ErrorCode = exception.v();
e2._Description = exception.y();
errorHandler(this, e2);
}
obj.w(exception);
}
}
}

[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
{
if (sslServerAuthenticationHandler != null) {
            CanadapostratesSSLServerAuthenticationEventArgs e = new CanadapostratesSSLServerAuthenticationEventArgs();
e.Charset = obj.b();
e._CertEncodedB = certEncoded;
e._CertSubject = certSubject;
e._CertIssuer = certIssuer;
e._Status = status;
e._Accept = accept[0];
try {
sslServerAuthenticationHandler(this, e);
} catch (Exception ex) {
MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
if (errorHandler != null) {
            CanadapostratesErrorEventArgs e2 = new CanadapostratesErrorEventArgs();
e2._ErrorCode = exception.v();
e2._Description = exception.y();
errorHandler(this, e2);
}
obj.w(exception);
}
// Runs even after a handler exception has been routed, so a handler that set Accept before failing
// still has its answer used.
accept[0]= e._Accept;
}
}

[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLStatus(string message)
{
if (sslStatusHandler != null) {
            CanadapostratesSSLStatusEventArgs e = new CanadapostratesSSLStatusEventArgs();
e.Charset = obj.b();
e._Message = message;
try {
sslStatusHandler(this, e);
} catch (Exception ex) {
MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
if (errorHandler != null) {
            CanadapostratesErrorEventArgs e2 = new CanadapostratesErrorEventArgs();
e2._ErrorCode = exception.v();
e2._Description = exception.y();
errorHandler(this, e2);
}
obj.w(exception);
}
}
}

[Description("Gets or sets an object that can be used to synchronize access to this component.")]
[Browsable(false)]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public object SyncRoot {
get { return obj.y(); }
set { obj.A(value); }
}
[Description("Login information for Canada Post.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
public CanadaPostAccount CanadaPostAccount {
get {
try {
MimeCore.CanadaPostAccountData ret = ((MimeCore.PostalServiceClient)obj).GetConfig();
return ret == null ? null : new CanadaPostAccount(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.SetConfig(value == null ? null : value.Unwrap());
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeCanadaPostAccount()
{
return !(this.CanadaPostAccount == null);
}
[Description("A set of properties related to firewall access.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
public Firewall Firewall {
get {
try {
MimeCore.FirewallData ret = obj.Mw();
return ret == null ? null : new Firewall(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.Mw(value == null ? null : value.Unwrap());
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeFirewall()
{
return !(this.Firewall == null);
}
[Description("A collection of packages contained in the shipment.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(false)]
public PackageDetailList Packages {
get {
try {
return new PackageDetailList(obj.GetResponseText(), false);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipException(ex);
}
}
}
[Description("A set of properties related to proxy access.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
public Proxy Proxy {
get {
try {
MimeCore.ProxyEntry ret = obj.LO();
return ret == null ? null : new Proxy(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.Fx(value == null ? null : value.Unwrap());
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeProxy()
{
return !(this.Proxy == null);
}
[Description("Identifies the recipient's address.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
public CanadaPostAddressDetail RecipientAddress {
get {
try {
MimeCore.PostalAddress2 ret = obj.GetConfig();
return ret == null ? null : new CanadaPostAddressDetail(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.SetRecipient(value == null ? null : value.Unwrap());
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeRecipientAddress()
{
return !(RecipientAddress == null);
}
[Description("Identifies the sender's address.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
public CanadaPostAddressDetail SenderAddress {
get {
try {
MimeCore.PostalAddress2 ret = obj.GetTickCount();
return ret == null ? null : new CanadaPostAddressDetail(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.SetSender(value == null ? null : value.Unwrap());
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSenderAddress()
{
return !(SenderAddress == null);
}
[Description("Collection of available services returned for the shipment being rated.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
[Browsable(false)]
public ServiceDetailList Services {
get {
try {
return new ServiceDetailList(obj.GetRequestText(), true);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipException(ex);
}
}
}
[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Editor(typeof(nsoftware.InShip.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
[Browsable(true)]
public Certificate SSLAcceptServerCert {
get {
try {
MimeCore.CertificateData ret = obj.MT();
return ret == null ? null : new Certificate(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.Mj(value == null ? null : value.Unwrap());
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLAcceptServerCert()
{
return !(SSLAcceptServerCert == null);
}
[Description("The certificate to be used during SSL negotiation.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Editor(typeof(nsoftware.InShip.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
[Browsable(true)]
public Certificate SSLCert {
get {
try {
MimeCore.CertificateData ret = obj.ME();
return ret == null ? null : new Certificate(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.MC(value == null ? null : value.Unwrap());
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLCert()
{
return !(SSLCert == null);
}
[Description("The server certificate for the last established connection.")]
[Category("CanadaPostRates")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Browsable(true)]
[ReadOnly(true)]
public Certificate SSLServerCert {
get {
try {
MimeCore.CertificateData ret = obj.MA();
return ret == null ? null : new Certificate(ret);
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLServerCert()
{
return false;
}
[Description("Service type for which the shipping rate is requested.")]
[Category("CanadaPostRates")]
[DefaultValue(ServiceTypes.stUnspecified)]
[Browsable(true)]
public ServiceTypes RequestedService {
get {
try {
return (ServiceTypes) obj.GetLanguage();
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.SetServiceType((int) value);
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[Description("The date on which the package will be tendered.")]
[Category("CanadaPostRates")]
[DefaultValue("")]
[Browsable(true)]
public string ShipDate {
get {
try {
return ((MimeCore.PostalServiceClient)obj).GetLanguage();
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.SetLanguage(value);
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[Description("Contains the collection of special services offered.")]
[Category("CanadaPostRates")]
[DefaultValue(0L)]
[Browsable(true)]
public long ShipmentSpecialServices {
get {
try {
return ((MimeCore.PostalServiceClient)obj).GetTickCount();
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
((MimeCore.PostalServiceClient)obj).SetTickCount(value);
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}
[Description("A timeout for the component.")]
[Category("CanadaPostRates")]
[DefaultValue(60)]
[Browsable(true)]
public int Timeout {
get {
try {
return ((MimeCore.ITimeoutSettings)obj).My();
}
catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
set {
try {
obj.Z(value);
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
}

/// <summary>
/// The exact key "NodeID" is answered by MimeCore.ConfigDefaults.G() without touching the engine;
/// any other string, including differently cased ones, goes to obj.Lr.
/// </summary>
public string Config(string configurationString)
{
if (!(rtk_pass)) { MimeCore.LicenseHelper.G(15, typeof(Canadapostrates), rtk); rtk_pass = true; }
if (configurationString == "NodeID") {
return MimeCore.ConfigDefaults.G();
}
try {
return obj.Lr(configurationString);
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
/// <summary>
/// After the deferred license step, the work is done by obj.GetFormattedError(), with engine errors
/// rethrown as InShipCanadapostratesException.
/// </summary>
public void GetRates()
{
if (!(rtk_pass)) { MimeCore.LicenseHelper.G(15, typeof(Canadapostrates), rtk); rtk_pass = true; }
try {
obj.GetFormattedError();
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}
/// <summary>
/// After the deferred license step, hands the reset to the engine's Reset.
/// </summary>
public void Reset()
{
if (!(rtk_pass)) { MimeCore.LicenseHelper.G(15, typeof(Canadapostrates), rtk); rtk_pass = true; }
try {
obj.Reset();
} catch (MimeCore.EngineException ex) {
throw new nsoftware.InShip.InShipCanadapostratesException(ex);
}
}

} // end of Canadapostrates
/// <summary>
/// License provider named by the LicenseProvider attribute on Canadapostrates.
/// </summary>
internal sealed class CanadapostratesExtraValues : System.ComponentModel.LicenseProvider {
/// <summary>
/// A null context yields no license. At runtime a key saved in the context becomes a LicenseBlob of
/// its Default-encoding bytes plus a trailing NUL and is also copied into the component's
/// RuntimeLicense. Otherwise, design time included, a key from LicenseHelper.E is saved into the
/// context and an empty LicenseBlob is returned, so a non-null license comes back whenever the
/// context is not null.
/// </summary>
public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions) {
int bnPid = 0;

MimeCore.LicenseBlob savedLicense = null;
if (null == context)
return null;
if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
string bnLicensekey = null;
try {
// A SecurityException from a restricted context is treated as if no key had been saved.
bnLicensekey = context.GetSavedLicenseKey(type, null);
} catch (System.Security.SecurityException) {
}
if (bnLicensekey != null) {
savedLicense = new MimeCore.LicenseBlob(System.Text.Encoding.Default.GetBytes(bnLicensekey + "\0"));
// instance is cast directly, so this provider expects to be asked only for Canadapostrates
// instances.
nsoftware.InShip.Canadapostrates component = (nsoftware.InShip.Canadapostrates)instance;
component.RuntimeLicense = bnLicensekey;
}
if (savedLicense != null) {
return savedLicense;

}
}
// Always true at this point, because a non-null savedLicense has already been returned.
if (savedLicense == null)
{
string bnLicenseKey = null;
     try {
          bnLicenseKey = MimeCore.LicenseHelper.E(15, type, ref bnPid);
     } catch (Exception) {
     }
     if (bnLicenseKey != null) {
          // Saving the key lets a later runtime lookup through GetSavedLicenseKey in the same
          // context find it.
          context.SetSavedLicenseKey(type, bnLicenseKey);
     }
}
return new MimeCore.LicenseBlob(null);
}
} // end of CanadapostratesExtraValues
} // end of namespace nsoftware.InShip
namespace nsoftware.InShip {
[System.Runtime.InteropServices.ComVisible(false)]
public class AboutCanadapostratesTypeEditor : MimeCore.ProductLinkEditor {
public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
return OpenProductPage(15, context, provider, value);
}

} // end of AboutCanadapostratesTypeEditor
[Serializable()]
public class InShipCanadapostshipException : nsoftware.InShip.InShipException {
public InShipCanadapostshipException() {}
public InShipCanadapostshipException(string msg) : base(msg) {}
public InShipCanadapostshipException(string msg, System.Exception e) : base(msg, e) {}
protected InShipCanadapostshipException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) {}
/// <summary>
/// Adds nothing to the base serialization, but callers must hold the serialization formatter
/// permission.
/// </summary>
[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
base.GetObjectData(info, context);
}
/// <summary>
/// Internal path for wrapping an engine error, matching how the Canadapostrates members wrap
/// theirs.
/// </summary>
internal InShipCanadapostshipException(MimeCore.EngineException e) : base(e) { }

} // end of InShipCanadapostshipException
/// <summary>
/// Filled through the internal fields and exposed read-only to handlers.
/// </summary>
public class CanadapostshipErrorEventArgs : System.EventArgs {
internal string Charset = null;
internal int _ErrorCode = 0;
public int ErrorCode { get { return _ErrorCode; } }
internal string _Description = null;
public string Description { get { return _Description; } }

} // end of CanadapostshipErrorEventArgs
public class CanadapostshipNotificationEventArgs : System.EventArgs {
internal string Charset = null;
internal string _Message = null;
public string Message { get { return _Message; } }

} // end of CanadapostshipNotificationEventArgs
/// <summary>
/// Accept is the only writable member, so a handler's decision flows back through it; CertEncoded
/// decodes CertEncodedB with Charset on every read.
/// </summary>
public class CanadapostshipSSLServerAuthenticationEventArgs : System.EventArgs {
internal string Charset = null;
internal byte[] _CertEncodedB = null;
public byte[] CertEncodedB { get { return _CertEncodedB; } }
public string CertEncoded { get { return MimeCore.TextDecoder.x(CertEncodedB, Charset); } }
internal string _CertSubject = null;
public string CertSubject { get { return _CertSubject; } }
internal string _CertIssuer = null;
public string CertIssuer { get { return _CertIssuer; } }
internal string _Status = null;
public string Status { get { return _Status; } }
internal bool _Accept = false;
public bool Accept { get { return _Accept; } set { _Accept = value; } }

} // end of CanadapostshipSSLServerAuthenticationEventArgs
public class CanadapostshipSSLStatusEventArgs : System.EventArgs {
internal string Charset = null;
internal string _Message = null;
public string Message { get { return _Message; } }

} // end of CanadapostshipSSLStatusEventArgs
} // end of namespace nsoftware.InShip
