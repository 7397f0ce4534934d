using System;
[assembly: System.Reflection.AssemblyTitle("nsoftware.InPayWeb")]
[assembly: System.Reflection.AssemblyProduct("nsoftware.InPayWeb")]
[assembly: System.Reflection.AssemblyVersion("6.0.5512")]
[assembly: System.Reflection.AssemblyFileVersion("6.0.5512")]
namespace nsoftware.InPay {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AboutIchargeTypeEditor : PaymentGateway.TypeEditorBase {
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
            return EditAbout(24, context, provider, value);
        }
    }
    [System.ComponentModel.DefaultEvent("OnSSLStatus")]
    [System.ComponentModel.LicenseProviderAttribute(typeof(IchargeExtraValues))]
    public class Icharge : System.Web.UI.Control, PaymentGateway.EndpointConfig, PaymentGateway.ICertificateHost {
        private PaymentGateway.ErrorForwardingWriter obj;
        private static readonly object licenseManagerLock = new object();
        private object syncObj;
        private string rtk;
        private System.ComponentModel.License lob;
        private OnErrorHandler errorHandlers;
        private OnSSLServerAuthenticationHandler sslServerAuthenticationHandlers;
        private OnSSLStatusHandler sslStatusHandlers;
        private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
        private static object GetHttpContextBase() {
            return System.Web.HttpContext.Current;
        }
        private static object GetHttpContext() {
            try { return GetHttpContextBase(); } catch { return null; }
        }
        public Icharge() : this(null, null) {
        }
        public Icharge(string rtk) : this(null, rtk) {
        }
        public Icharge(System.ComponentModel.IContainer container) : this(container, null) {
        }
        private bool rtk_pass = false;
        public Icharge(System.ComponentModel.IContainer container, string rtk) {
            System.ComponentModel.LicenseContext previousContext;
            if (container != null)
                container.Add(this);
            try {
                syncObj = new object();
                obj = new PaymentGateway.ErrorForwardingWriter(this, syncObj);
                obj.SetAuthCode("");
                obj.SetGatewayCode(0);
                ((PaymentGateway.PaymentGatewayBase)obj).FindNameOnCard("");
                obj.FindRequestValue("");
                obj.FindNameOnCard("");
                obj.FindAuthCode("");
                ((PaymentGateway.PaymentGatewayBase)obj).FindAuthCode("");
                obj.FindCardType("");
                obj.SetTestMode(false);
                obj.SetTimeout(30);
                obj.FindCurrencyCode("");
                obj.FindCurrencyExponent("");
                obj.FindHashSecret("");
            } catch (PaymentGateway.EngineException) { }
            if (PaymentGateway.LicenseChecker.IsLicensed()) {
                rtk_pass = true;
            }
            else
            if (rtk != null) {
                this.rtk = rtk;
                PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk);
                rtk_pass = true;
            }
            else
            if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
                lock (typeof(System.ComponentModel.LicenseManager)) {
                    previousContext = System.ComponentModel.LicenseManager.CurrentContext;
                    try {
                        System.ComponentModel.LicenseManager.CurrentContext = new PaymentGateway.LicenseContextImpl();
                        System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
                        System.ComponentModel.LicenseManager.Validate(typeof(Icharge), this);
                    } catch (Exception) {
                    }
                    finally {
                        System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
                        System.ComponentModel.LicenseManager.CurrentContext = previousContext;
                    }
                }
            }
            else
                lob = System.ComponentModel.LicenseManager.Validate(typeof(Icharge), this);

        }

        private void MyDispose() {
            if (lob != null) {
                lob.Dispose();
                lob = null;
            }
            if (obj != null) obj.Dispose();
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
        [System.ComponentModel.Category("ICharge")]
        public string RuntimeLicense {
            get
            {
                if (rtk != null && rtk.Length > 0) return rtk;
                try {
                    int s = 0;
                    rtk = PaymentGateway.LicenseKeyStore.GetRuntimeKey(24, typeof(Icharge), ref s);
                }
                catch (Exception) { /* ignore */ }
                return rtk == null ? "" : rtk;
            }
            set
            {
                if (value != null && value.Length > 0) rtk = value;
                if (value == "-") rtk = null;
            }
        }

        public override void Dispose() {
            try {
                MyDispose();
            } finally {
                base.Dispose();
            }
        }

        protected override void Render(System.Web.UI.HtmlTextWriter output) {
            if (System.Web.HttpContext.Current == null) {
                output.Write(string.Format(aspxRenderTemplate, new object[] { this, ID, "E-Payment Integrator V6 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>." }));
            }
        }

        [System.ComponentModel.ParenthesizePropertyName(true)]
        [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
        [System.ComponentModel.Editor(typeof(AboutIchargeTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.DefaultValue("E-Payment Integrator V6 - www.vendor.example")]
        public string About {
            get { return "E-Payment Integrator V6 [Build 5512]"; }
            set { return; }
        }

        // --- Events ---
        [System.ComponentModel.Description("Information about errors during data delivery.")]
        public event OnErrorHandler OnError {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { errorHandlers += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { errorHandlers -= value; }
        }
        [System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { sslServerAuthenticationHandlers += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { sslServerAuthenticationHandlers -= value; }
        }
        [System.ComponentModel.Description("Shows the progress of the secure connection.")]
        public event OnSSLStatusHandler OnSSLStatus {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { sslStatusHandlers += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { sslStatusHandlers -= value; }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
        public object SyncRoot {
            get {
                return obj.GetSyncRoot();
            }
            set {
                obj.SetSyncRoot(value);
            }
        }

        // --- Methods ---

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireError(int errorCode, string description) {
            if (errorHandlers != null) {
                IchargeErrorEventArgs errorArgs = new IchargeErrorEventArgs();

                errorArgs.Charset = obj.GetCharset();
                errorArgs._ErrorCode = errorCode;
                errorArgs._Description = description;
                try
                {
                    errorHandlers(this, errorArgs);
                }
                catch (Exception ex)
                {
                    PaymentGateway.EngineException engineError = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
                    obj.ReportError(engineError);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
            if (sslServerAuthenticationHandlers != null) {
                IchargeSSLServerAuthenticationEventArgs authArgs = new IchargeSSLServerAuthenticationEventArgs();

                authArgs.Charset = obj.GetCharset();
                authArgs._CertEncodedB = certEncoded;
                authArgs._CertSubject = certSubject;
                authArgs._CertIssuer = certIssuer;
                authArgs._Status = status;
                authArgs._Accept = accept[0];
                try
                {
                    sslServerAuthenticationHandlers(this, authArgs);
                }
                catch (Exception ex)
                {
                    PaymentGateway.EngineException engineError = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
                    if (errorHandlers != null) {
                        IchargeErrorEventArgs errorArgs = new IchargeErrorEventArgs();

                        errorArgs._ErrorCode = engineError.GetCode();
                        errorArgs._Description = engineError.GetDescription();
                        errorHandlers(this, errorArgs);
                    }
                    obj.ReportError(engineError);
                }
                accept[0] = authArgs._Accept;
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireSSLStatus(string message) {
            if (sslStatusHandlers != null) {
                IchargeSSLStatusEventArgs statusArgs = new IchargeSSLStatusEventArgs();

                statusArgs.Charset = obj.GetCharset();
                statusArgs._Message = message;
                try
                {
                    sslStatusHandlers(this, statusArgs);
                }
                catch (Exception ex)
                {
                    PaymentGateway.EngineException engineError = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
                    if (errorHandlers != null) {
                        IchargeErrorEventArgs errorArgs = new IchargeErrorEventArgs();

                        errorArgs._ErrorCode = engineError.GetCode();
                        errorArgs._Description = engineError.GetDescription();
                        errorHandlers(this, errorArgs);
                    }
                    obj.ReportError(engineError);
                }
            }
        }

        // --- Properties ---

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Contains the customer's credit card information.")]
        public EPCard Card {
            get {
                try {
                    PaymentGateway.CardEntry card = obj.GetTerminalId();
                    return card == null ? null : new EPCard(card);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetCardData(value == null ? null : value.Unwrap());
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeCard() { return !(Card == null); }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Contains the customer's name, address, and other identifying information.")]
        public EPCustomer Customer {
            get {
                try {
                    PaymentGateway.Customer customer = obj.GetRequestPairs();
                    return customer == null ? null : new EPCustomer(customer);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetAddressInfo(value == null ? null : value.Unwrap());
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeCustomer() { return !(Customer == null); }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("A set of properties related to proxy access.")]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public Proxy Proxy {
            get {
                try {
                    PaymentGateway.ProxyData proxy = obj.GetProxy();
                    return proxy == null ? null : new Proxy(proxy);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetProxy(value == null ? null : value.Unwrap());
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeProxy() { return !(Proxy == null); }

        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Description("Contains the response to the authorization.")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public EPResponse Response {
            get {
                try {
                    PaymentGateway.CustomerDataFields response = obj.GetEncodedResponse();
                    return response == null ? null : new EPResponse(response);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeResponse() { return false; }

        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Contains the customer's shipping name, address, and other identifying information.")]
        public EPShipInfo ShippingInfo {
            get {
                try {
                    PaymentGateway.ContactInfo shipInfo = obj.RebuildRequestPairs();
                    return shipInfo == null ? null : new EPShipInfo(shipInfo);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetShippingInfo(value == null ? null : value.Unwrap());
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeShippingInfo() { return !(ShippingInfo == null); }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("A list of additional fields to send in the request.")]
        public EPSpecialFieldList SpecialFields {
            get
            {
                try
                {
                    return new EPSpecialFieldList(((PaymentGateway.PaymentGatewayBase)obj).GetRequestPairs(), false);
                }
                catch (PaymentGateway.EngineException ex)
                {
                    throw new InPayException(ex);
                }
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
        [System.ComponentModel.Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public Certificate SSLAcceptServerCert {
            get {
                try {
                    PaymentGateway.CertificateData cert = obj.GetSSLAcceptServerCert();
                    return cert == null ? null : new Certificate(cert);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetSSLAcceptServerCert(value == null ? null : value.Unwrap());
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLAcceptServerCert() { return !(SSLAcceptServerCert == null); }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
        [System.ComponentModel.Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public Certificate SSLCert {
            get {
                try {
                    PaymentGateway.CertificateData cert = obj.GetSSLCert();
                    return cert == null ? null : new Certificate(cert);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetSSLCert(value == null ? null : value.Unwrap());
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert() { return !(SSLCert == null); }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("The server certificate for the last established connection.")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public Certificate SSLServerCert {
            get {
                try {
                    PaymentGateway.CertificateData cert = obj.GetSSLServerCert();
                    return cert == null ? null : new Certificate(cert);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLServerCert() { return false; }

        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Authorization code from a previous transaction.")]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Browsable(true)]
        public string AuthCode {
            get {
                try {
                    return obj.GetGatewayCode();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetAuthCode(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Gateway to process transactions with.")]
        [System.ComponentModel.DefaultValue(IchargeGateways.gwNoGateway)]
        public IchargeGateways Gateway {
            get {
                try {
                    return (IchargeGateways)((PaymentGateway.PaymentGatewayBase)obj).GetGatewayCode();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetGatewayCode((int)value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Default URL for a specific Gateway .")]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Browsable(true)]
        public string GatewayURL {
            get {
                try {
                    return ((PaymentGateway.PaymentGatewayBase)obj).GetNameOnCard();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    ((PaymentGateway.PaymentGatewayBase)obj).FindNameOnCard(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Merchant-generated invoice number.")]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Browsable(true)]
        public string InvoiceNumber {
            get {
                try {
                    return obj.GetAuthorisationCode();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.FindRequestValue(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("The level 2 aggregate containing the data to be sent in the request.")]
        [System.ComponentModel.DefaultValue("")]
        public string Level2Aggregate {
            get {
                try {
                    return obj.GetCardType();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.FindNameOnCard(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The level 3 aggregate containing the data to be sent in the request.")]
        [System.ComponentModel.DefaultValue("")]
        public string Level3Aggregate {
            get {
                try {
                    return obj.GetFieldCount();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.FindAuthCode(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Merchant's Gateway login.")]
        public string MerchantLogin {
            get {
                try {
                    return ((PaymentGateway.PaymentGatewayBase)obj).GetAuthorisationCode();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    ((PaymentGateway.PaymentGatewayBase)obj).FindAuthCode(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Description("Merchant's Gateway password.")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        public string MerchantPassword {
            get {
                try {
                    return ((PaymentGateway.PaymentGatewayBase)obj).GetCardType();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.FindCardType(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Description("Turns test mode on and off for transactions sent to the current Gateway .")]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Browsable(true)]
        public bool TestMode {
            get {
                try {
                    return obj.GetCurrencyCode();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetTestMode(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.DefaultValue(30)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("A timeout for the component.")]
        public int Timeout {
            get {
                try {
                    return ((PaymentGateway.ITimeoutSettings)obj).GetTimeout();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.SetTimeout(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Purchase amount for an authorization transaction.")]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.DefaultValue("")]
        public string TransactionAmount {
            get {
                try {
                    return obj.GetCurrencyExponent();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.FindCurrencyCode(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Description("Description of goods purchased.")]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Browsable(true)]
        public string TransactionDesc {
            get {
                try {
                    return obj.GetHashSecret();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.FindCurrencyExponent(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        [System.ComponentModel.Description("Merchant-generated transaction Id used for all transactions.")]
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Category("ICharge")]
        [System.ComponentModel.Browsable(true)]
        public string TransactionId {
            get {
                try {
                    return obj.GetMerchantAlias();
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
            set {
                try {
                    obj.FindHashSecret(value);
                } catch (PaymentGateway.EngineException ex) {
                    throw new InPayIchargeException(ex);
                }
            }
        }

        // --- MethodInfos ---
        public void AddSpecialField(string name, string val) {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                ((PaymentGateway.PaymentGatewayBase)obj).AddRequestPair(name, val);
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void AuthOnly() {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.Authorize();
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void AVSOnly() {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.Inquire();
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void Capture(string transactionId, string captureAmount) {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.AddRequestPair(transactionId, captureAmount);
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public string Config(string configurationString) {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            if (configurationString == "NodeID")
                return PaymentGateway.NodeIdProvider.GetNodeId();
            try {
                return obj.ApplyConfig(configurationString);
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void Credit() {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.Capture();
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void Force(string voiceAuthCode) {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.ForceCapture(voiceAuthCode);
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public string GetResponseVar(string name) {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                return obj.GetResponseValue(name);
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void Interrupt() {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.Interrupt();
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void Refund(string transactionId, string refundAmount) {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.Refund(transactionId, refundAmount);
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void Reset() {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.ResetState();
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void ResetSpecialFields() {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.ProcessTransaction();
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void Sale() {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.Sale();
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }
        public void VoidTransaction(string transactionId) {
            if (!rtk_pass) { PaymentGateway.LicenseKeyStore.CheckRuntimeKey(24, typeof(Icharge), rtk); rtk_pass = true; }
            try {
                obj.Void(transactionId);
            } catch (PaymentGateway.EngineException ex) {
                throw new InPayIchargeException(ex);
            }
        }

        public delegate void OnErrorHandler(object sender, IchargeErrorEventArgs e);
        public delegate void OnSSLServerAuthenticationHandler(object sender, IchargeSSLServerAuthenticationEventArgs e);
        public delegate void OnSSLStatusHandler(object sender, IchargeSSLStatusEventArgs e);
    }
    internal sealed class IchargeExtraValues : System.ComponentModel.LicenseProvider
    {
        public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions) {
            int tc = 0;
            PaymentGateway.ByteLicense license = null;

            if (null == context) return null;

            if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
                string savedLicenseKey = null;
                try { savedLicenseKey = context.GetSavedLicenseKey(type, null); }
                catch (System.Security.SecurityException) {}

                if (savedLicenseKey != null) {
                    license = new PaymentGateway.ByteLicense(System.Text.Encoding.Default.GetBytes(savedLicenseKey + "\0"));
                    ((Icharge)instance).RuntimeLicense = savedLicenseKey;
                }
                if (license != null) return license;
            }

            if (license == null) {
                string key = null;
                try { key = PaymentGateway.LicenseKeyStore.GetRuntimeKey(24, type, ref tc); }
                catch (Exception) { /* ignore */ }
                if (key != null) context.SetSavedLicenseKey(type, key);
            }
            return new PaymentGateway.ByteLicense(null);
        }
    }
}
