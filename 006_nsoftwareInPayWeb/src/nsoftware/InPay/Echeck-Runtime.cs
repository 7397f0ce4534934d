/*
 * An ASP.NET control that exposes electronic-check payment settings and actions as properties and
 * methods, forwarding each one to the single PaymentGatewayClient held in obj. The constructor
 * builds that client around a lock object, seeds its fields with empty or default values, and then
 * runs a license check whose path depends on a supplied runtime key and on whether an HTTP context
 * exists. Accessors and action methods turn EngineException from the client into
 * InPayEcheckException (InPayException for SpecialFields), and action methods first verify the
 * runtime key if no earlier check has passed. The client calls back into the Fire methods, which
 * raise the public events and store handler exceptions as the client's last error.
 */
using System;
using System.Security;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using PaymentGateway;
namespace nsoftware.InPay {
/// <summary>
/// LicenseManager.Validate, called in the constructor, reads this attribute to find the license
/// provider for Echeck.
/// </summary>
[LicenseProviderAttribute (typeof(EcheckExtraValues))]
[DefaultEvent("OnSSLStatus")]
public class Echeck : System.Web.UI.Control, IEcheckComponent, ICertificateHost {
  /// <summary>
  /// Every property and action method delegates to this client; it is created in the constructor
  /// and disposed in MyDispose but not set to null, so members used after Dispose still reach the
  /// disposed client.
  /// </summary>
  private PaymentGatewayClient obj;
  /// <summary>
  /// Passed to the client at construction; setting SyncRoot replaces the client's lock object but
  /// leaves this field unchanged.
  /// </summary>
  private Object syncObj;
  /// <summary>
  /// Runtime key from the constructor argument or the RuntimeLicense property; action methods pass
  /// it to VerifyRuntimeKey while rtk_pass is false.
  /// </summary>
  private String rtk;
  /// <summary>
  /// Holds the license returned by LicenseManager.Validate only in the non-web path of the
  /// constructor; MyDispose disposes and clears it.
  /// </summary>
  private System.ComponentModel.License lob;

  /// <summary>
  /// Handlers receive the code and description that FireError copies into the event arguments.
  /// </summary>
  public delegate void OnErrorHandler(Object sender, EcheckErrorEventArgs e);

  public delegate void OnSSLServerAuthenticationHandler(Object sender, EcheckSSLServerAuthenticationEventArgs e);

  public delegate void OnSSLStatusHandler(Object sender, EcheckSSLStatusEventArgs e);

  /// <summary>
  /// Kept as a separate method so that GetHttpContext can catch any exception raised while reading
  /// HttpContext.Current.
  /// </summary>
  private static Object GetHttpContextBase()
  {
    return System.Web.HttpContext.Current;
  }
  /// <summary>
  /// Returns null both when there is no current request and when reading the context throws, so the
  /// constructor treats the two cases alike.
  /// </summary>
  private static Object GetHttpContext()
  {
    try
    {
      return GetHttpContextBase();
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// All constructors chain to the two-argument one; a null container skips registration and a null
  /// key selects the LicenseManager paths.
  /// </summary>
  public Echeck() : this(null, null) { }
  public Echeck(String rtk) : this(null, rtk) { }
  public Echeck(System.ComponentModel.IContainer container) : this(container, null) { }
  /// <summary>
  /// Becomes true once a check passes or is skipped; action methods call VerifyRuntimeKey only
  /// while it is false.
  /// </summary>
  private bool rtk_pass = false;
  public Echeck(System.ComponentModel.IContainer container, String rtk) {
    // Registering with the container lets the container dispose this component along with its
    // other members.
    if(container != null) container.Add(this);
    // Seeds the client with empty strings, gateway and payment type 0, test mode off and a timeout
    // of 30, matching the Timeout and TestMode DefaultValue attributes below.
    try {
      syncObj = new Object();
      obj = new PaymentGatewayClient(this, syncObj);
      obj.SetCheckNumber("");
      obj.SetCompanyName("");
      obj.SetGatewayCode(0);
      ((PaymentGatewayBase)obj).FindNameOnCard("");
      obj.FindNameOnCard("");
      obj.FindCurrencyCode("");
      obj.FindAuthCode("");
      obj.FindCardType("");
      ((PaymentGatewayBase)obj).FindAuthCode("");
      ((PaymentGatewayBase)obj).FindCardType("");
      obj.SetPaymentType(0);
      obj.FindHashSecret("");
      obj.SetTestMode(false);
      obj.setTimeout(30);
      obj.FindTerminalId("");
      obj.TryGetResponseValue("");
      obj.GetResponseValue("");
    } catch (EngineException e) { }
    // When checks are disabled, the constructor marks the key as passed and returns without any
    // validation.
    if (LicenseChecker.IsLicenseCheckDisabled()) { rtk_pass = true; return; }
    // With an explicit key, a failed VerifyRuntimeKey throws out of the constructor; only success
    // reaches the line that sets rtk_pass.
    if(rtk != null) {
      this.rtk = rtk;
      LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk);
      rtk_pass = true;
      return;
    }
    // Inside a web request at runtime, validation runs under a temporary LicenseContextImpl
    // instead of the current context.
    if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)
    {
      System.Type ty;
      // LicenseManager.CurrentContext is process-wide, so holding this monitor across the swap,
      // validate and restore stops concurrent constructors from interleaving their context
      // changes.
      System.Threading.Monitor.Enter(ty = typeof(System.ComponentModel.LicenseManager));
      try
      {
      System.ComponentModel.LicenseContext savedLicenseContext = System.ComponentModel.LicenseManager.CurrentContext;
      try
      {
        System.ComponentModel.LicenseManager.CurrentContext = new LicenseContextImpl();
        // LockContext blocks other code from setting CurrentContext until UnlockContext is called
        // with the same lock object.
        System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
        // The returned license is not kept and any exception is swallowed, so this path never
        // fails construction and leaves rtk_pass false; action methods then verify the key on
        // first use.
        System.ComponentModel.LicenseManager.Validate(typeof(Echeck), this);
      } catch (Exception) {
      }
      finally {
        // Unlocking has to come before restoring, because LicenseManager refuses to set
        // CurrentContext while the context is locked.
        System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
        System.ComponentModel.LicenseManager.CurrentContext = savedLicenseContext;
      }
      } finally {
        System.Threading.Monitor.Exit(ty);
      }
    }
    else
    {
      // Outside a web request or at design time, a failed validation throws out of the
      // constructor, and rtk_pass stays false here as well.
      lob = System.ComponentModel.LicenseManager.Validate(typeof(Echeck), this);
    }
  }
  /// <summary>
  /// Releases the license before the client; both steps run from Dispose.
  /// </summary>
  void MyDispose() {
    if (lob != null) {
      lob.Dispose();
      lob = null;
    }
    if (obj != null) obj.Dispose();
  }
  [DefaultValue("")]
  [Browsable(false)]
  [Description("Runtime license key (derived automatically from the development license).")]
  [System.ComponentModel.Category("ECheck")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public String RuntimeLicense {
    get {
      // A non-empty cached key is returned at once; otherwise one is fetched from LicenseKeyStore
      // and cached, with any failure ignored and an empty string returned when nothing was
      // obtained.
      if(rtk != null && rtk.Length > 0) return rtk;
      try {
        // Passed by reference to GetRuntimeKey; its value afterward is not read.
        int fc = 0;
        rtk = LicenseKeyStore.GetRuntimeKey(30,typeof(Echeck), ref fc);
      } catch (Exception) {
      }
      return rtk != null ? rtk : "";
    }
    set {
      // Null or empty values leave the key as it is; "-" is non-empty, so it is stored first and
      // then cleared to null by the next line.
      if(value != null && value.Length > 0) rtk = value;
      if("-" == value) rtk = null;
    }
  }
/// <summary>
/// Shared by all instances as the key for LockContext and UnlockContext, which must receive the
/// same object to pair up.
/// </summary>
private static readonly Object licenseManagerLock = new Object();
  /// <summary>
  /// Format slots are {0} the control's ToString text, {1} its ID and {2} a fixed product line
  /// supplied by Render.
  /// </summary>
  private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
  /// <summary>
  /// base.Dispose runs even when MyDispose throws.
  /// </summary>
  public override void Dispose() {
    try {
      MyDispose();
    } finally {
      base.Dispose();
    }
  }

  /// <summary>
  /// Writes the template only when HttpContext.Current is null, such as when rendered outside a
  /// request; during a real request the control writes nothing.
  /// </summary>
  protected override void Render(HtmlTextWriter output) {
    if (HttpContext.Current == null) {
      output.Write(string.Format(aspxRenderTemplate, this, ID, "E-Payment Integrator V6 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
    }
  }

  [Description("Information about the component. Click to visit the product web page.")]
  [Editor(typeof(AboutEcheckTypeEditor), typeof(UITypeEditor))]
  [ParenthesizePropertyName(true)]
  [DefaultValue("E-Payment Integrator V6 - www.vendor.example")]
  public string About {
    // Always returns a fixed string, and the setter ignores its value, so assigning About has no
    // effect.
    get { return "E-Payment Integrator V6 [Build 5512]"; }
    set {}
  }


    [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;


    [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;


    [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;


  [Browsable(false)]
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public Object SyncRoot { 
    // Reads and replaces the lock object inside the client, which may differ from syncObj after a
    // set.
    get {
      return obj.getSyncObject();
    }
    set {
      obj.setSyncObject(value);
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, String description) {
    if (OnError != null) {
      EcheckErrorEventArgs e = new EcheckErrorEventArgs();
      e.Charset = obj.getCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      } catch (Exception ex) {
        EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
        obj.setLastError(ex2);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
    if (OnSSLServerAuthentication != null) {
      EcheckSSLServerAuthenticationEventArgs e = new EcheckSSLServerAuthenticationEventArgs();
      e.Charset = obj.getCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      } catch (Exception ex) {
        EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
        // A handler exception is first reported through OnError, whose arguments have no Charset
        // set here, then stored as the client's last error; an exception from that OnError handler
        // is not caught here.
        if (OnError != null) {
          EcheckErrorEventArgs err = new EcheckErrorEventArgs();
          err._ErrorCode = ex2.getCode();
          err._Description = ex2.getMessage();
          OnError(this, err);
        }
        obj.setLastError(ex2);
      }
      // Runs after the try/catch, so the handler's Accept value is copied back even when the
      // handler threw.
      accept[0] = e._Accept;
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(String message) {
    if (OnSSLStatus != null) {
      EcheckSSLStatusEventArgs e = new EcheckSSLStatusEventArgs();
      e.Charset = obj.getCharset();
      e._Message = message;
      try {
        OnSSLStatus(this, e);
      } catch (Exception ex) {
        EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
        if (OnError != null) {
          EcheckErrorEventArgs err = new EcheckErrorEventArgs();
          err._ErrorCode = ex2.getCode();
          err._Description = ex2.getMessage();
          OnError(this, err);
        }
        obj.setLastError(ex2);
      }
    }
  }

  [System.ComponentModel.Category("ECheck")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Browsable(false)]
  [Description("Bank account and routing information for an electronic check transaction.")]
  public EPBank Bank {
    // Each read wraps the client's current BankAccount in a new EPBank, so changes made through a
    // returned wrapper depend on how EPBank holds its data; null passes through as null.
    get {
      try {
        BankAccount ret = obj.GetAccountInfo();
        return ret != null ? new EPBank(ret) : null;
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    // Unwraps the EPBank for the client, and assigning null clears the client's account info.
    set { 
      try {
        obj.SetAccountInfo(value != null ? value.Unwrap() : null);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }
  /// <summary>
  /// The designer finds this method by name and persists Bank only when the getter returns a value.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeBank() { return Bank != null; }

  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [System.ComponentModel.Category("ECheck")]
  [Description("Contains the customer's name, address, and other identifying information.")]
  public EPCustomer Customer {
    // Same wrap and unwrap pattern as Bank, using the client's Customer data.
    get {
      try {
        PaymentGateway.Customer ret = obj.GetCardInfo();
        return ret != null ? new EPCustomer(ret) : null;
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.SetCardInfo(value != null ? value.Unwrap() : null);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeCustomer() { return Customer != null; }

  [Description("A set of properties related to proxy access.")]
  [System.ComponentModel.Category("ECheck")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Browsable(true)]
  public Proxy Proxy {
    // Unlike Bank and Customer, this one is visible in the designer and serialized as content when
    // not null.
    get {
      try {
        ProxyData ret = obj.getProxy();
        return ret != null ? new Proxy(ret) : null;
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.setProxy(value != null ? value.Unwrap() : null);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeProxy() { return this.Proxy != null; }

  [System.ComponentModel.Category("ECheck")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  [Description("Contains the response to the authorization.")]
  [ReadOnly(true)]
  [Browsable(false)]
  public EPResponse Response {
    // Read-only view of the client's response fields, built fresh on each read and never
    // persisted, since ShouldSerializeResponse returns false.
    get {
      try {
        CustomerDataFields ret = obj.GetResponseValues();
        return ret != null ? new EPResponse(ret) : null;
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeResponse() { return false; }

  [Browsable(false)]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [System.ComponentModel.Category("ECheck")]
  [Description("A list of additional fields to send in the request.")]
  public EPSpecialFieldList SpecialFields {
    // Builds a new list over the base class's request pairs on each read, and errors surface as
    // InPayException instead of InPayEcheckException.
    get {
      try {
        return new EPSpecialFieldList(((PaymentGatewayBase)obj).GetRequestPairs(), false);
      } catch(EngineException e) {
        throw new InPayException(e);
      }
    }
  }

  [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  [System.ComponentModel.Category("ECheck")]
  [Browsable(true)]
  public Certificate SSLAcceptServerCert {
    // The certificate returned here is a new wrapper on each read; setting null passes null
    // through to the client.
    get {
      try {
        CertificateData ret = obj.getSSLAcceptServerCert();
        return ret != null ? new Certificate(ret) : null;
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.setSSLAcceptServerCert(value != null ? value.Unwrap() : null);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

  [System.ComponentModel.Category("ECheck")]
  [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
  [Description("The certificate to be used during SSL negotiation.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Browsable(true)]
  public Certificate SSLCert {
    get {
      try {
        CertificateData ret = obj.getSSLCert();
        return ret != null ? new Certificate(ret) : null;
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.setSSLCert(value != null ? value.Unwrap() : null);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() { return SSLCert != null; }

  [Description("The server certificate for the last established connection.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Browsable(true)]
  [System.ComponentModel.Category("ECheck")]
  [ReadOnly(true)]
  public Certificate SSLServerCert {
    // Read-only; reflects the certificate the client recorded for its last connection and is never
    // serialized.
    get {
      try {
        CertificateData ret = obj.getSSLServerCert();
        return ret != null ? new Certificate(ret) : null;
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() { return false; }

  [System.ComponentModel.Category("ECheck")]
  [Browsable(true)]
  [Description("Indicates the check number to use for a transaction.")]
  [DefaultValue("")]
  public string CheckNumber {
    // Reads through GetGatewayCode and writes through SetCheckNumber; the two client calls
    // together decide what this property exposes.
    get {
      try {
        return obj.GetGatewayCode();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.SetCheckNumber(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [System.ComponentModel.Category("ECheck")]
  [Description("The Company Name.")]
  [Browsable(true)]
  [DefaultValue("")]
  public string CompanyName {
    // Reads through GetNameOnCard and writes through SetCompanyName.
    get {
      try {
        return obj.GetNameOnCard();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.SetCompanyName(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [DefaultValue(EcheckGateways.gwNoGateway)]
  [System.ComponentModel.Category("ECheck")]
  [Description("Gateway to process transactions with.")]
  [Browsable(true)]
  public EcheckGateways Gateway {
    // The cast from int does not check range, so an int from the client that matches no
    // EcheckGateways member comes back as an unnamed enum value.
    get {
      try {
        return (EcheckGateways)obj.GetCardType();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.SetGatewayCode((int)value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [DefaultValue("")]
  [System.ComponentModel.Category("ECheck")]
  [Browsable(true)]
  [Description("Default URL for a specific Gateway .")]
  public string GatewayURL {
    get {
      try {
        return ((PaymentGatewayBase)obj).GetNameOnCard();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        ((PaymentGatewayBase)obj).FindNameOnCard(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [Browsable(true)]
  [System.ComponentModel.Category("ECheck")]
  [Description("Merchant-generated invoice number.")]
  [DefaultValue("")]
  public string InvoiceNumber {
    get {
      try {
        return obj.GetFieldCount();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.FindNameOnCard(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [DefaultValue("")]
  [System.ComponentModel.Category("ECheck")]
  [Browsable(true)]
  [Description("Customer's Date of Birth as indicated on his driver's license.")]
  public string LicenseDOB {
    get {
      try {
        return obj.GetHashSecret();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.FindCurrencyCode(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [Browsable(true)]
  [DefaultValue("")]
  [Description("Customer's drivers license number.")]
  [System.ComponentModel.Category("ECheck")]
  public string LicenseNumber {
    get {
      try {
        return obj.GetCurrencyCode();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.FindAuthCode(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [Browsable(true)]
  [System.ComponentModel.Category("ECheck")]
  [Description("State in which customer's drivers license was issued.")]
  [DefaultValue("")]
  public string LicenseState {
    get {
      try {
        return obj.GetCurrencyExponent();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.FindCardType(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [System.ComponentModel.Category("ECheck")]
  [Description("Merchant's Gateway login.")]
  [DefaultValue("")]
  [Browsable(true)]
  public string MerchantLogin {
    get {
      try {
        return ((PaymentGatewayBase)obj).GetAuthorisationCode();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        ((PaymentGatewayBase)obj).FindAuthCode(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [DefaultValue("")]
  [Description("Merchant's Gateway password.")]
  [System.ComponentModel.Category("ECheck")]
  [Browsable(true)]
  public string MerchantPassword {
    get {
      try {
        return ((PaymentGatewayBase)obj).GetCardType();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        ((PaymentGatewayBase)obj).FindCardType(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [System.ComponentModel.Category("ECheck")]
  [Browsable(true)]
  [Description("The type of check payment request (commonly referred to as SEC Code).")]
  [DefaultValue(EcheckPaymentTypes.ptWEB)]
  public EcheckPaymentTypes PaymentType {
    get {
      try {
        return (EcheckPaymentTypes)obj.GetMerchantAlias();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.SetPaymentType((int)value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [Browsable(true)]
  [System.ComponentModel.Category("ECheck")]
  [Description("Company's Tax Id or a Customer's Social Security Number.")]
  [DefaultValue("")]
  public string TaxId {
    get {
      try {
        return obj.GetTerminalId();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.FindHashSecret(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [Browsable(true)]
  [DefaultValue(false)]
  [Description("Turns test mode on and off for transactions sent to the current Gateway .")]
  [System.ComponentModel.Category("ECheck")]
  public bool TestMode {
    get {
      try {
        return obj.GetRequestPairs();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.SetTestMode(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [Browsable(true)]
  [DefaultValue(30)]
  [System.ComponentModel.Category("ECheck")]
  [Description("A timeout for the component.")]
  public int Timeout {
    get {
      try {
        return ((ITimeoutSettings)obj).getTimeout();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.setTimeout(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [System.ComponentModel.Category("ECheck")]
  [Browsable(true)]
  [Description("Purchase amount for an authorization or retry transaction. Not used for reversals.")]
  [DefaultValue("")]
  public string TransactionAmount {
    get {
      try {
        return obj.GetEncodedResponse();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.FindTerminalId(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [Browsable(true)]
  [Description("Description of goods purchased.")]
  [DefaultValue("")]
  [System.ComponentModel.Category("ECheck")]
  public string TransactionDesc {
    get {
      try {
        return obj.RebuildRequestPairs();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.TryGetResponseValue(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  [DefaultValue("")]
  [Browsable(true)]
  [Description("Merchant-generated transaction Id used for all transactions.")]
  [System.ComponentModel.Category("ECheck")]
  public string TransactionId {
    get {
      try {
        return obj.GetTransactionId();
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
    set { 
      try {
        obj.GetResponseValue(value);
      } catch (EngineException e) {
        throw new InPayEcheckException(e);
      }
    }
  }

  /// <summary>
  /// Adds a name and value pair through the base class's AddRequestPair.
  /// </summary>
  public void AddSpecialField(string name, string val)  {
    // If verification throws, the exception escapes and rtk_pass stays false, so the next action
    // method tries again; after one success, later calls skip the check.
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
      ((PaymentGatewayBase)obj).AddRequestPair(name, val);
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  /// <summary>
  /// Sends the transaction through the client's SubmitSale, using the field values set through the
  /// properties above.
  /// </summary>
  public void Authorize()  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
      obj.SubmitSale();
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  public string Config(string configurationString)  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    // The exact, case-sensitive string "NodeID" is answered locally by NodeIdProvider without
    // reaching the client, but only after the license check has passed.
    if (configurationString == "NodeID") { return NodeIdProvider.GetNodeId(); }
    try {
        return obj.config(configurationString);
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  /// <summary>
  /// Passes the transaction id and amount to the client's AddRequestPair, the uncast form of the
  /// call that AddSpecialField makes through the base class.
  /// </summary>
  public void Credit(string transactionId, string creditAmount)  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
      obj.AddRequestPair(transactionId, creditAmount);
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  public string GetResponseVar(string name)  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
        // Looks up one named value through the base class's GetResponseValue.
        return ((PaymentGatewayBase)obj).GetResponseValue(name);
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  public void Interrupt()  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
      // Forwards to the client's interrupt, subject to the same license check as the other
      // actions.
      obj.interrupt();
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  public void Reset()  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
      // Clears the client's state through ResetState; special fields have their own reset in
      // ResetSpecialFields.
      obj.ResetState();
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  public void ResetSpecialFields()  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
      // Clears the extra request fields held by the client.
      obj.ResetSpecialFields();
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

  public void VoidTransaction(string transactionId)  {
    if (!rtk_pass) { LicenseKeyStore.VerifyRuntimeKey(30, typeof(Echeck), rtk); rtk_pass = true; }
    try {
      // Sends the given transaction id to the client's SubmitVoid.
      obj.SubmitVoid(transactionId);
    }
    catch (EngineException e) {
      throw new InPayEcheckException(e);
    }
  }

}

} // end namespace
