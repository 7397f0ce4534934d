using MimeCore;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Security.Permissions;

namespace nsoftware.InShip {
	/// <summary>
	///   The Fedexfreightrates component retrieves rates for freight shipments from FedEx.
	/// </summary>
    [LicenseProvider(typeof(FedexfreightratesExtraValues))]
    [DefaultEvent("OnSSLStatus")]
	public class Fedexfreightrates : System.Web.UI.Control, IManifestErrorNotifier, IComponentEvents {
	    private RateRequestHandler		obj;
	    private object	syncObj;
	    private string	rtk;
	    private License	lob = null;

	    private static readonly object licenseManagerLock = new object();
	    private bool rtk_pass = false;
	    static object GetHttpContextBase() { return System.Web.HttpContext.Current; }
	    static object GetHttpContext() { try { return GetHttpContextBase(); } catch { return null; } }

	    private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;" +
	            "font:messagebox;color:buttontext;background-color:buttonface;" +
	            "border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;" +
	            "white-space:nowrap;'>" +
	            "<b>{0}</b> - {1}<br>{2}</div>";

	    public delegate void OnErrorHandler(object sender, FedexfreightratesErrorEventArgs e);
	    public delegate void OnNotificationHandler(object sender, FedexfreightratesNotificationEventArgs e);
	    public delegate void OnSSLServerAuthenticationHandler(object sender, FedexfreightratesSSLServerAuthenticationEventArgs e);
	    public delegate void OnSSLStatusHandler(object sender, FedexfreightratesSSLStatusEventArgs e);
	    private OnErrorHandler				onErrorHandler;
		private OnNotificationHandler		onNotificationHandler;
		private OnSSLServerAuthenticationHandler		onSSLServerAuthenticationHandler;
		private OnSSLStatusHandler		onSSLStatusHandler;

		/// <summary>
		///   Creates a new instance (the Visual Basic constructor).
		/// </summary>
		public Fedexfreightrates() : this(null, null) {

		}

		/// <summary>
		///   Creates a new instance (the Visual Basic constructor).
		/// </summary>
		public Fedexfreightrates(string rtk) : this(null, rtk) {

		}

		/// <summary>
		///   Creates a new instance (the Visual Basic constructor).
		/// </summary>
		public Fedexfreightrates(IContainer container) : this(container, null) {

		}

		/// <summary>
		///   Creates a new instance (the Visual Basic constructor).
		/// </summary>
		public Fedexfreightrates(IContainer container, string rtk) {
 			// The component joins the container before any handler setup or license check, so it
 			// is already registered if the constructor throws later.
 			if (container != null) container.Add(this);

		    // An EngineException from any of these setup calls is swallowed, and the component is
		    // still built with whatever defaults were applied before the failure.
		    try {
			    syncObj = new object();
			    obj = new RateRequestHandler(this, syncObj);

			    // Each call here is the one a public property setter uses, and its value matches
			    // that property's DefaultValue attribute. For example, SetDeclaredValue("0.00")
			    // matches InsuredValue, SetTimeout(60) matches Timeout, and SetApiVersion("1.0")
			    // matches TotalWeight. The designer omits a property whose value equals its
			    // DefaultValue, so changing one side without the other makes serialization wrong.
			    obj.CountryCodeValue("");
			    obj.ServiceName(0);
			    obj.ReferenceTypeName(0);
			    obj.SetDeclaredValue("0.00");
			    obj.SetWeightUnits(0);
			    obj.PaymentTypeName(0);
			    obj.SetShipDate("");
			    obj.AddSpecialServiceFlag(0L);
			    obj.SetTimeout(60);
			    obj.SetApiVersion("1.0");

			} catch (EngineException) {
			}


			// At design time every license check is skipped and rtk_pass is set, so the methods
			// below never validate a key for this instance.
			if	(LicenseChecker.IsDesignTime()) {
				rtk_pass = true;

			} else if (rtk != null) {
				// The key is stored before it is validated, so RuntimeLicense returns it even when
				// ValidateRuntimeKey throws and the constructor fails.
				this.rtk = rtk;
				LicenseHelper.ValidateRuntimeKey(26, typeof(Fedexfreightrates), rtk);
				rtk_pass = true;

			} else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				// The process-wide LicenseManager.CurrentContext is swapped for an
				// EmbeddedLicenseContext during validation, so the lock keeps concurrent
				// constructors from swapping or restoring it at the same time. The order inside
				// matters: the context is set before LockContext and restored only after
				// UnlockContext, because LicenseManager refuses to change CurrentContext while it
				// is locked.
				lock(typeof(LicenseManager)) {
					LicenseContext savedContext = LicenseManager.CurrentContext;

					try {
						LicenseManager.CurrentContext = new EmbeddedLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);

						LicenseManager.Validate(typeof(Fedexfreightrates),this);
					} catch(Exception) {}
					finally {
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = savedContext;
					}
				}
			} else {
				// Outside design time and without a key or HttpContext, a missing license throws
				// from the constructor. The returned License is held in lob until MyDispose
				// releases it.
				lob = LicenseManager.Validate(typeof(Fedexfreightrates),this);
			}

		}

		/// <summary>
		/// lob is cleared after disposal, so a second call skips releasing the license again.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
            if (obj != null)
			    obj.Dispose();
		}

		/// <summary>
		///   Gets or sets the run-time license key for the component.
		/// </summary>
		/// <remarks>
		///   Set this property to the run-time license key for this component. Setting it to "-" clears the key.
		/// </remarks>
		[Browsable (false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[Category("FedExFreightRates")]
		public string RuntimeLicense { 
			get { 
				// A non-empty cached key is returned as it is. Otherwise a key is derived and
				// cached, and an empty result is derived again on the next read.
				if (rtk != null && rtk.Length > 0) return rtk;
				else {
					try {
							int ci = 0;
							rtk = LicenseHelper.GetRuntimeKey(26, typeof(Fedexfreightrates), ref ci);
					} catch (Exception) {
					}
					
					return (rtk == null ? "" : rtk);
				}
			}
			set {
				// A null or empty value leaves the current key unchanged. "-" is stored first and
				// then cleared to null, so the next read derives the key again.
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		/// Releases resources before the component gets destroyed.
		/// </summary>
		public override void Dispose() {

			// base.Dispose runs even when releasing the license or the handler throws.
			try { MyDispose(); }
			finally { base.Dispose(); }
		}

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // The component renders nothing while a request is running. Only the designer, where
            // there is no HttpContext, gets the placeholder box. In the template, {0} is this
            // component's ToString(), {1} is its ID and {2} is the product text.
            if (System.Web.HttpContext.Current == null) // design time
            {
                output.Write(String.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from /n software - <a href='http://www.nsoftware.com/'>www.nsoftware.com</a>."));
            }
        }

			/// <summary>
		///   Information about the component. Click to visit the product web page.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("Shipping Integrator V5 - www.nsoftware.com")]
		[ParenthesizePropertyName(true)]
		[Editor(typeof(AboutFedexfreightratesTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string About {
			get { return "Shipping Integrator V5 [Build 5512]";
			}
			// The setter ignores its value on purpose, so the About editor can show the text
			// without changing state.
			set {}
		}


		/// <summary>
		///   Fired when information is available about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
		 // Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe calls
		 // cannot lose a handler from the delegate chain.
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 add { onErrorHandler += value; }
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 remove { onErrorHandler -= value; }
		}

		/// <summary>
		///   Fires upon receipt of a notification message.
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification {
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 add { onNotificationHandler += value; }
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 remove { onNotificationHandler -= value; }
		}

		/// <summary>
		///   Fired after the server presents its certificate to the client for authentication.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 add { onSSLServerAuthenticationHandler += value; }
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 remove { onSSLServerAuthenticationHandler -= value; }
		}

		/// <summary>
		///   Fired when secure connection progress messages are available.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 add { onSSLStatusHandler += value; }
		 [MethodImpl(MethodImplOptions.Synchronized)]
		 remove { onSSLStatusHandler -= value; }
		}


		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[Browsable(false)]
		public object SyncRoot {
		 // The constructor hands syncObj to the handler, so this starts as that object until a
		 // caller replaces it.
		 get { return obj.GetSyncRoot(); }
		 set { obj.SetSyncRoot(value); }
		}

		/// <summary>
		///  Raise the OnError event (for debugging)
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (onErrorHandler != null) {
				FedexfreightratesErrorEventArgs e = new FedexfreightratesErrorEventArgs();
				e.Charset = obj.GetCharset();
							e._ErrorCode = errorCode;
			e._Description = description;
			// When an OnError handler throws, the failure goes only to ReportError and is not
			// raised as another OnError, which would re-enter this same handler.
			try { onErrorHandler(this, e); }
				catch(Exception ex) {
					// Code -1 marks a failure thrown by application code in an event handler, not
					// by the engine.
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
					obj.ReportError(fd);
				}
			}
		}

		/// <summary>
		///  Raise the OnNotification event (for debugging)
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			if (onNotificationHandler != null) {
				FedexfreightratesNotificationEventArgs e = new FedexfreightratesNotificationEventArgs();
				e.Charset = obj.GetCharset();
							e._Message = message;
			try { onNotificationHandler(this, e); }
				catch(Exception ex) {
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
                    // A failing handler is first surfaced through OnError and then reported. If
                    // OnError itself throws here, the exception escapes this catch and ReportError
                    // is not reached.
                    if (onErrorHandler != null)
                    {
						FedexfreightratesErrorEventArgs e2 = new FedexfreightratesErrorEventArgs();
						e2._ErrorCode = fd.GetCode();
						e2._Description = fd.GetDescription();
						onErrorHandler(this, e2);
					}
					obj.ReportError(fd);
				}
			}
		}

		/// <summary>
		///  Raise the OnSSLServerAuthentication event (for debugging)
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (onSSLServerAuthenticationHandler != null) {
				FedexfreightratesSSLServerAuthenticationEventArgs e = new FedexfreightratesSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
							e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			// accept works as an in/out parameter of at least one element. Only accept[0] is read,
			// and only when a handler is attached.
			e._Accept = accept[0];
			try { onSSLServerAuthenticationHandler(this, e); }
				catch(Exception ex) {
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
                    if (onErrorHandler != null)
                    {
						FedexfreightratesErrorEventArgs e2 = new FedexfreightratesErrorEventArgs();
						e2._ErrorCode = fd.GetCode();
						e2._Description = fd.GetDescription();
						onErrorHandler(this, e2);
					}
					obj.ReportError(fd);
				}
						// The handler's choice is copied back even when the handler threw, so a
						// value it set before failing still takes effect.
						accept[0] = e._Accept;
			}
		}

		/// <summary>
		///  Raise the OnSSLStatus event (for debugging)
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (onSSLStatusHandler != null) {
				FedexfreightratesSSLStatusEventArgs e = new FedexfreightratesSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
							e._Message = message;
			try { onSSLStatusHandler(this, e); }
				catch(Exception ex) {
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
                    if (onErrorHandler != null)
                    {
						FedexfreightratesErrorEventArgs e2 = new FedexfreightratesErrorEventArgs();
						e2._ErrorCode = fd.GetCode();
						e2._Description = fd.GetDescription();
						onErrorHandler(this, e2);
					}
					obj.ReportError(fd);
				}
			}
		}

		/// <summary>
		///   Collection of commodity line items in the freight shipment.
		/// </summary>
		/// <remarks>
		///   Accepts a collection of FreightCommodityDetail.
		/// </remarks>
		[Browsable (false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Collection of commodity line items in the fright shipment.")]
		[Category("FedExFreightRates")]
		public FreightCommodityDetailList Commodities { 
			get {
			// Each read builds a new list wrapper. Collection getters throw InShipException,
			// whereas the other properties throw InShipFedexfreightratesException, so code
			// catching only the latter misses these.
			try	{ return new FreightCommodityDetailList(obj.GetCurrencyCode(), false); }
			catch (EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Login information for FedEx.
		/// </summary>
		/// <remarks>
		///   Use this config to enter the component's FedEx account information.
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Login information for FedEx.")]
		[Category("FedExFreightRates")]
		public FedExAccount FedExAccount { 
			get {
				try {
					ShipmentRecord v = ((FedExShipRequest)obj).GetClientAccount();
					// A null from the handler becomes null here, and the setter passes null
					// through to clear the value.
					return v == null ? null : new FedExAccount(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetClientAccount(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		/// <summary>
		/// The designer finds ShouldSerializeX by name through reflection. Renaming the property
		/// without renaming this method silently changes what gets serialized.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFedExAccount() { return this.FedExAccount != null; }

		/// <summary>
		///   A set of properties related to firewall access.
		/// </summary>
		/// <remarks>
		///
		/// The properties of Firewall are used to configure the firewall the component will connect through.
		///
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
		[Category("FedExFreightRates")]
		public Firewall Firewall { 
			get {
				try {
					FirewallData v = obj.GetFirewall();
					return v == null ? null : new Firewall(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetFirewall(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		/// <summary>
		///   Identifies the freight guarantee details.
		/// </summary>
		/// <remarks>
		///
		///   The Freight Guarantee Detail is used to specify the time by which the freight is guaranteed to be delivered.
		///
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the freight guarantee details.")]
		[Category("FedExFreightRates")]
		public FreightGuaranteeDetail FreightGuarantee { 
			get {
				try {
					TrackingOption v = obj.GetClientAccount();
					return v == null ? null : new FreightGuaranteeDetail(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetOptions(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFreightGuarantee() { return FreightGuarantee != null; }

		/// <summary>
		///   A collection of packages contained in the shipment.
		/// </summary>
		/// <remarks>
		///   Accepts a collection of PackageDetail.
		/// </remarks>
		[Browsable (false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A collection of packages contained in the shipment.")]
		[Category("FedExFreightRates")]
		public PackageDetailList Packages { 
			get {
			// A new wrapper is built on every read, like Commodities.
			try	{ return new PackageDetailList(((FedExShipRequest)obj).GetPackages(), false); }
			catch (EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   Identifies the payor of transportation charges for the requested shipment.
		/// </summary>
		/// <remarks>
		///   This configuration setting is used to specify the payment details of the payor of the subject shipment including
		///   FedEx account number and country information.
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the payor of transportation charges for the requested shipment.")]
		[Category("FedExFreightRates")]
		public PayorDetail Payor { 
			get {
				try {
					PostalAddress v = ((RateReplyXmlWriter)obj).GetAlternateKey();
					return v == null ? null : new PayorDetail(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetPayor(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializePayor() { return Payor != null; }

		/// <summary>
		///   A set of properties related to proxy access.
		/// </summary>
		/// <remarks>
		///
		///   The properties of this type are used to configure the proxy the component will connect through. The server firewall
		///   or proxy can be configured with username/password authentication.
		///
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to proxy access.")]
		[Category("FedExFreightRates")]
		public Proxy Proxy { 
			get {
				try {
					ProxyEntry v = obj.GetProxy();
					return v == null ? null : new Proxy(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetProxy(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }

		/// <summary>
		///   Identifies the recipient's address.
		/// </summary>
		/// <remarks>
		///   This configuration setting identifies the address of the recipient.
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the recipient's address.")]
		[Category("FedExFreightRates")]
		public AddressDetail RecipientAddress { 
			get {
				try {
					AddressData v = ((RateReplyXmlWriter)obj).IsCertify();
					return v == null ? null : new AddressDetail(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetRecipient(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() { return RecipientAddress != null; }

		/// <summary>
		///   Identifies the sender's address.
		/// </summary>
		/// <remarks>
		///   This configuration setting identifies the address of the sender.
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the sender's address.")]
		[Category("FedExFreightRates")]
		public AddressDetail SenderAddress { 
			get {
				try {
					AddressData v = ((RateReplyXmlWriter)obj).GetCurrencyCode();
					return v == null ? null : new AddressDetail(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetSender(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() { return SenderAddress != null; }

		/// <summary>
		///   Collection of available services returned for the shipment being rated.
		/// </summary>
		/// <remarks>
		///   Accepts a collection of ServiceDetail.<br />
		///
		///   This type is used to represent the service being returned. It is specific to this shipping method.
		///
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Collection of available services returned for the shipment being rated.")]
		[Category("FedExFreightRates")]
		public ServiceDetailList Services { 
			get {
			// Unlike Commodities and Packages, this list is built with true.
			try	{ return new ServiceDetailList(((RateReplyXmlWriter)obj).GetClientAccount(), true); }
			catch (EngineException e) { throw new InShipException(e); }
			}
		}

		/// <summary>
		///   The shipment info for the freight shipment.
		/// </summary>
		/// <remarks>
		///
		///   The Freight Shipment Detail is used to specify the kind of packaging used for the package, ID type
		///   of the FedEx account being used, options for the status of the shipment, etc.
		///
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The shipment info for the freight shipment.")]
		[Category("FedExFreightRates")]
		public FreightShipmentDetail ShipmentInfo { 
			get {
				try {
					TrackingRecord v = obj.IsCertify();
					return v == null ? null : new FreightShipmentDetail(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetAccountInfo(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeShipmentInfo() { return ShipmentInfo != null; }

		/// <summary>
		///   Instructs the component to unconditionally accept the server certificate that matches
		///   the supplied certificate.
		/// </summary>
		/// <remarks>
		///
		///   This configuration setting accepts an object of type Certificate which contains a parsed
		///   accepted certificate.  This certificate is unconditionally accepted.
		///
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("FedExFreightRates")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLAcceptServerCert { 
			get {
				try {
					CertificateData v = obj.GetSslAcceptServerCert();
					return v == null ? null : new Certificate(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetSslAcceptServerCert(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>
		///   The certificate to be used during SSL negotiation.
		/// </summary>
		/// <remarks>
		///   This configuration setting represents an object of type Certificate.  This object
		///   specifies the certificate used to authenticate the client before the server.
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Category("FedExFreightRates")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLCert { 
			get {
				try {
					CertificateData v = obj.GetSslCert();
					return v == null ? null : new Certificate(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetSslCert(value == null ? null : value.Unwrap()); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>
		///   The server certificate for the last established connection.
		/// </summary>
		/// <remarks>
		///   This configuration setting represents an object of type Certificate.  After a
		///   connection is established, this object will contain the certificate presented by the
		///   server.
		/// </remarks>
		[Browsable (true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly (true)]
		[Category("FedExFreightRates")]
		public Certificate SSLServerCert { 
			get {
				try {
					CertificateData v = obj.GetSslServerCert();
					return v == null ? null : new Certificate(v);
				} catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}
		/// <summary>
		/// The certificate exists only after a connection, so it is never written into designer
		/// code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>
		///   The total amount to be collected on delivery.
		/// </summary>
		/// <remarks>
		///   This is the amount to be collected upon delivery.  This is used ONLY if the cod type
		///   is set to codtCash (Cash).
		/// </remarks>
		[Browsable (true)]
		[Description("The total amount to be collected on delivery.")]
		[DefaultValue("")]
		[Category("FedExFreightRates")]
		public string CODTotalAmount { 
			get {
				try { return obj.GetAlternatePassword(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.CountryCodeValue(value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   COD type.
		/// </summary>
		/// <remarks>
		///
		/// Use this property to choose the type of COD you want to apply. Available options are Any, Cash, and Guaranteed Funds.
		///
		/// </remarks>
		[Browsable (true)]
		[Description("COD type.")]
		[DefaultValue(FedexfreightratesCODTypes.codtAny)]
		[Category("FedExFreightRates")]
		public FedexfreightratesCODTypes CODType { 
			get {
				try { return (FedexfreightratesCODTypes) obj.GetAlternateProductId(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.ServiceName((int) value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   Identifies the method by which the package is to be tendered to FedEx.
		/// </summary>
		/// <remarks>
		///
		///   This configuration setting is used to specify the FedEx drop-off type.
		///
		/// </remarks>
		[Browsable (true)]
		[Description("Identifies the method by which the package is to be tendered to FedEx.")]
		[DefaultValue(FedexfreightratesDropoffTypes.dtRegularPickup)]
		[Category("FedExFreightRates")]
		public FedexfreightratesDropoffTypes DropoffType { 
			get {
				try { return (FedexfreightratesDropoffTypes) obj.GetResponseXml(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.ReferenceTypeName((int) value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   The total amount of insurance requested for the shipment being rated.
		/// </summary>
		/// <remarks>
		///   This is the total insured value for the shipment being rated.
		/// </remarks>
		[Browsable (true)]
		[Description("The total amount of insurance requested for the shipment being rated.")]
		[DefaultValue("0.00")]
		[Category("FedExFreightRates")]
		public string InsuredValue { 
			get {
				try { return obj.GetApiVersion(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetDeclaredValue(value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   Indicates the type of rates to be returned.
		/// </summary>
		/// <remarks>
		///   This configuration setting indicates the type of rates to be returned by
		///   FedEx for the shipment being rated.
		/// </remarks>
		[Browsable (true)]
		[Description("Indicates the type of rates to be returned.")]
		[DefaultValue(FedexfreightratesRateTypes.rtList)]
		[Category("FedExFreightRates")]
		public FedexfreightratesRateTypes RateType { 
			get {
				try { return (FedexfreightratesRateTypes) obj.GetWeightUnit(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetWeightUnits((int) value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   Service type for which the shipping rate is requested.
		/// </summary>
		/// <remarks>
		///   This is the type of service for your request.  It can be economy, expedited, overnight or
		///   a specialized service (COD, insurance, signature release, or signature).
		/// </remarks>
		[Browsable (true)]
		[Description("Service type for which the shipping rate is requested.")]
		[DefaultValue(ServiceTypes.stUnspecified)]
		[Category("FedExFreightRates")]
		public ServiceTypes RequestedService { 
			get {
				try { return (ServiceTypes) obj.GetVolumeUnit(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				// unchecked keeps the cast from throwing in a checked build if the enum value does
				// not fit in an int.
				try { obj.PaymentTypeName(unchecked((int) value)); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   The date on which the package will be shipped.
		/// </summary>
		/// <remarks>
		///   This configuration setting shows the date on which the goods to ship will be available
		///   for pickup at the specified location.
		/// </remarks>
		[Browsable (true)]
		[Description("The date on which the package will be shipped.")]
		[DefaultValue("")]
		[Category("FedExFreightRates")]
		public string ShipDate { 
			get {
				try { return ((FedExShipRequest)obj).GetShipDate(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetShipDate(value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   Contains the collection of special services offered by FedEx.
		/// </summary>
		/// <remarks>
		///
		///   This charge is a bitmap which contains the collection of special services offered by FedEx.
		///   This option is bitmap-based to reflect the fact that several special services may be
		///   requested during the same shipment.
		///
		/// </remarks>
		[Browsable (true)]
		[Description("Contains the collection of special services offered by FedEx.")]
		[DefaultValue(0L)]
		[Category("FedExFreightRates")]
		public long ShipmentSpecialServices { 
			get {
				try { return ((FedExShipRequest)obj).GetSpecialServiceFlags(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.AddSpecialServiceFlag(value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   A timeout for the component.
		/// </summary>
		[Browsable (true)]
		[Description("A timeout for the component.")]
		[Category("FedExFreightRates")]
		[DefaultValue(60)]
		public int Timeout { 
			get {
				try { return ((ITimeoutSettings)obj).GetTimeout(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetTimeout(value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   The total weight of all the pieces in this shipment.
		/// </summary>
		/// <remarks>
		///   This configuration setting indicates the total weight of all the pieces in this shipment.
		/// </remarks>
		[Browsable (true)]
		[Description("The total weight of all the pieces in this shipment.")]
		[Category("FedExFreightRates")]
		[DefaultValue("1.0")]
		public string TotalWeight { 
			get {
				try { return ((FedExShipRequest)obj).GetApiVersion(); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
			set {
				try { obj.SetApiVersion(value); }
				catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
			}
		}

		/// <summary>
		///   Sets or retrieves a component configuration setting.
		/// </summary>
		/// <remarks>
		///   Config is a generic mechanism for setting or retrieving configuration information in the component.
		///   <br /><br />
		///   For example, a configuration setting named "MySetting" may be set as follows:<br />
		///   <code>  object.Config("MySetting=56");</code><br />
		///   In most programming languages, however, it is possible to set properties on the component directly, which is much easier.
		/// </remarks>
		public string Config(string configurationString) {
			// Validation runs lazily and only until it first succeeds. rtk may still be null here.
			// A throw leaves rtk_pass false, so every later call validates again.
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(26, typeof(Fedexfreightrates), rtk);
				rtk_pass = true;
			}

			// Only the exact, case-sensitive string "NodeID" is answered locally. Any other
			// string, including "NodeID=x", goes to the handler.
			if (configurationString == "NodeID") {
				return ConfigDefaults.GetNodeId();
			}

			// The whole string is passed through unchanged. Per the remarks, "name=value" sets a
			// setting and a bare name reads it.
			try { return obj.Config(configurationString); }
			catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
		}

		/// <summary>
		///   Retrieves a list of available rates.
		/// </summary>
		public void GetRates() {
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(26, typeof(Fedexfreightrates), rtk);
				rtk_pass = true;
			}

			// The rate request runs here, and its results are read back through Services
			// afterwards.
			try { obj.GetAlternateKey(); }
			catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
		}

		/// <summary>
		///   Resets the component
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(26, typeof(Fedexfreightrates), rtk);
				rtk_pass = true;
			}

			try { obj.ResetRequest(); }
			catch (EngineException e) { throw new InShipFedexfreightratesException(e); }
		}
	}
}
