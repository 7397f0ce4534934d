using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.UI;
using MimeCore;
using nsoftware.InShip;

namespace nsoftware.InShip {
	/// <summary>
	///   The Ezrates component is used to request rates from an EasyShip provider.
	/// </summary>
	/// <remarks>
	///   <para>The Ezrates component (Ezrates in .NET, IEzrates in COM) is used for requesting shipping rates from EasyShip providers. Significant effort has been made to simplify the component's request and response dialogs.</para>
	///   <para><b>Basic Usage</b></para>
	///   <para>This section lists common properties and methods used in rating shipments, with brief descriptions and default values. Use the links to view complete descriptions.</para>
    ///   <para><Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_accountez.htm">Account</Link>, <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_apikeyez.htm">APIKey</Link>, and <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_providerez.htm">Provider</Link> define which shipping provider account the request will be sent to. For providers that support multiple sub-accounts (Purolator, ItellaPostCanada), the SubAccount property may also be set before sending the request.</para>
    ///   <para>To specify the sender and recipient addresses, use the <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_recipientaddressez.htm">RecipientAddress</Link> and <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_senderaddressez.htm">SenderAddress</Link> properties.</para> 
    ///   <para><Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_shipmentspecialservicesez.htm">ShipmentSpecialServices</Link> are used to specify that the shipment requires certain types of treatment from the carrier. <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_requestedservicez.htm">RequestedService</Link> can be used to request a particular service type from the provider. It is recommended that this property be left <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_requestedservicez.htm">RequestedService</Link>.stUnspecified, because the most common use of the components is to compare the rates offered by different services. </para>
    ///   <para><Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_totalweightez.htm">TotalWeight</Link> is the weight of the entire shipment. This value should not include the weight of the packaging materials.</para>
    ///   <para><Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_timeoutez.htm">Timeout</Link> and <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_proxyez.htm">Proxy</Link> describe how to connect to the provider's server.</para>
    ///   <para>After the shipment request has been completed, information about the offered services can be viewed in the <Link rel="ms-xhelp:///html/userguide/shipw_ezrates_properties_servicesez.htm">Services</Link> collection.</para>
	/// </remarks>
	/// <example>
	///   <para>The preferred method for setting component properties is in the Microsoft Visual Studio designer. You can click on the component to view the full set of properties; however the basic configuration can be done using the Configuration wizard by right-clicking the component and selecting the Configuration Wizard option.</para>
	///   <para>For details on the wizard please see:</para>
	///   <list type="- ">
	///    <item><Link rel="ms-xhelp:///html/userguide/shipw_currentproviderwizard.htm">Configuring Current Provider Wizard</Link></item>
	///    <item><Link rel="ms-xhelp:///html/userguide/shipw_prefillwizard.htm">Configuring Pre-Filled Information Wizard</Link></item>
	///   </list>
	/// </example>
	[LicenseProviderAttribute(typeof(EzratesExtraValues))]
	[DefaultEvent("OnSSLStatus")]
	public class Ezrates : System.Web.UI.Control, MimeCore.IPaymentErrorNotifier, MimeCore.IComponentEvents {
	private MimeCore.MultiProviderRouter obj;
	private Object syncObj;
	private string rtk;
	private License lob;
	private static readonly Object licenseManagerLock = new Object();
	/// <summary>
	/// Composite format used by Render: {0} is the control's ToString(), {1} its ID and {2} the
	/// descriptive text.
	/// </summary>
	private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
		public delegate void OnErrorHandler(object sender, EzratesErrorEventArgs e);
		private OnErrorHandler errorHandler;
		
		public delegate void OnNotificationHandler(object sender, EzratesNotificationEventArgs e);
		private OnNotificationHandler notificationHandler;
		
		public delegate void OnSSLServerAuthenticationHandler(object sender, EzratesSSLServerAuthenticationEventArgs e);
		private OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;
		
		public delegate void OnSSLStatusHandler(object sender, EzratesSSLStatusEventArgs e);
		private OnSSLStatusHandler sslStatusHandler;
		
		/// <summary>
		/// Kept in a separate method so that a failure to resolve the web assembly is raised when
		/// this method is JIT-compiled, inside the caller's catch, rather than when the caller
		/// itself is compiled.
		/// </summary>
		private static Object GetHttpContextBase() 
		{
			return HttpContext.Current;
		}
		
		
		/// <summary>
		/// Any failure to get at the web context, including one thrown while resolving System.Web,
		/// yields null, so the constructor treats the caller as a non-web host.
		/// </summary>
		private static Object GetHttpContext() 
		{
			try { return GetHttpContextBase(); } catch { return null; }
		}

		public Ezrates() : this(null, null) {}
		public Ezrates(string rtk) : this(null, rtk) {}
		public Ezrates(System.ComponentModel.IContainer container) : this(container, null) {}
		private bool rtk_pass = false;
		/// <summary>
		/// Setup order: register with the container, build the router with its starting values,
		/// then settle licensing. rtk_pass records whether the runtime key still has to be checked;
		/// when it stays false, Config, GetRates and Reset validate it on first use.
		/// </summary>
		public Ezrates(System.ComponentModel.IContainer container, string rtk) {
			if (container != null) {
				container.Add(this);
			}
			try {
				// The same syncObj is handed to the router, which uses it to guard component
				// access until SyncRoot replaces it.
				syncObj = new Object();
				this.obj = new MultiProviderRouter(this, syncObj);
				// The starting values for Timeout (60), TotalWeight ("1.0") and
				// ShipmentSpecialServices (0) match their DefaultValue attributes, so the designer
				// sees them as unchanged and does not serialize them.
				obj.SetMode(0);
				obj.SetSequence(0);
				obj.SetAmount(0L);
				obj.SetTimeout(60);
				obj.SetLabelText("1.0");
			} catch (MimeCore.EngineException) {
			}
			// Licensing takes one of four routes: packaged (no key needed), an explicit runtime
			// key, a web page at run time, or the standard LicenseManager check.
			if (MimeCore.LicenseChecker.IsPackaged()) { // if we are under control of the package we don't need a key
				rtk_pass = true;
			} else {
				if (rtk != null) {
					this.rtk = rtk;
					// rtk_pass is set only once this call returns, so a key that fails validation
					// leaves it false.
					MimeCore.LicenseHelper.ValidateRuntimeKey(11, typeof(Ezrates), rtk);
					rtk_pass = true;
				} else {
					// Within a web page at run time, validation runs against an embedded license
					// context instead of the process-wide one.
					if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) // web page
					{
						// Locking on typeof(LicenseManager) serializes the swap of the shared
						// CurrentContext across every instance that goes down this path.
						lock(typeof(LicenseManager)) {
							LicenseContext currlc = LicenseManager.CurrentContext;
							try {
								// The new context is set before LockContext, because
								// CurrentContext cannot be assigned while the context is locked.
								LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
								LicenseManager.LockContext(licenseManagerLock);
								// The returned license is not kept here, so lob stays null and
								// MyDispose has nothing to release on this path. Exceptions are
								// swallowed, leaving rtk_pass false so the key is checked on first
								// use.
								LicenseManager.Validate(typeof(Ezrates), this);
							}
							catch(System.Exception) {
							}
							finally {
								// Unlock must come before restoring the previous context, because
								// LicenseManager refuses to change CurrentContext while it is
								// locked. Swapping these two lines would throw from the finally
								// block.
								LicenseManager.UnlockContext(licenseManagerLock);
								LicenseManager.CurrentContext = currlc;
							}
						}
					} else {
						// LicenseManager.Validate throws LicenseException when no valid license is
						// granted, so construction fails here. The license is kept so it can be
						// disposed with the component.
						lob = LicenseManager.Validate(typeof(Ezrates), this);
					}
				}
			}
		}
		
		private void MyDispose() {
			// lob is cleared after disposal so a repeated Dispose does not release it twice. obj
			// is not cleared, so every Dispose call reaches obj.Dispose again.
			if (lob != null) { lob.Dispose(); lob = null; }
			if (obj != null)
				obj.Dispose();
		}
		
		
		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[Category("EzRates")]
		[DefaultValue("")]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public string RuntimeLicense { 
			// The key is derived lazily on first read and cached in rtk. Failures are swallowed,
			// and the getter returns "" rather than null, for example when no development license
			// is present.
			get {
				if (rtk == null || rtk.Length <= 0) {
					try {
						int n = 0;
						rtk = LicenseHelper.GetRuntimeKey(11, typeof(Ezrates), ref n);
					} catch (Exception) {
					}
					return rtk == null ? "" : rtk;
				} else return rtk;
			}
			set {
				// Null or empty values are ignored, so an existing key cannot be cleared with "".
				// The value "-" is the only way to clear it: it is first stored, then immediately
				// replaced by null.
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}
		
		/// <summary>
		/// Cleans up the underlying component.
		/// </summary>
		public override void Dispose()
		{
			// The finally block makes sure the Control base is disposed even if releasing the
			// license or the router throws.
			try {
				MyDispose();
			} finally {
				base.Dispose();
			}
		}

		/// <summary>
		/// Renders the component to an HtmlTextWriter (used by ASP.NET).
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			// Output is written only when there is no HTTP context, as on a designer surface. In a
			// live request the control renders nothing.
			if (HttpContext.Current == null) {
				output.Write(String.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
			}
		}
		
		/* Information about the component. Returns the version string. */
		[Description("Information about the component. Click to visit the product web page."),
		ParenthesizePropertyName(true),
		Editor(typeof(AboutEzratesTypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
		DefaultValue("Shipping Integrator V5 - www.vendor.example")
		]
		public string About { get { return "Shipping Integrator V5 [Build 5512]"; } set {} }
		

		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		/// <remarks>
		///   The event is fired in the event of an error when the component is performing 
		///   a certain task.  Information is provided about the error.
		/// </remarks>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			// Synchronized add and remove lock on this instance, so concurrent subscribers cannot
			// lose each other's delegates. The same applies to the other three events.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { errorHandler += value; } 
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { errorHandler -= value; }
		}
		
		/// <summary>
		///   Notification returned by the server upon successful request (if applicable).
		/// </summary>
		/// <remarks>
		///   If an EasyShip provider returns notification of the completed 
		///   shipment or query, it is passed through this event.  
		///   This event can fire mutliple times in a request returning multiple messages.
		/// </remarks>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { notificationHandler += value; } 
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { notificationHandler -= value; }
		}
		
		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		/// <remarks>
		///   This event is fired when the client receives the server's certificate as
		///   a result of a connection (SSL handshake) being made.  
		///   This gives the client the opportunity to analyze and decide whether the server should 
		///   be trusted or not.  At minimum, the Accept parameter should be set to reflect this 
		///   decision.  In particular, the Status parameter outlines the client's original decision
		///   based on how the certificate was perceived by the WinSock layer.  Any value other than
		///   the string "OK" constitutes an error and/or indicates that the server's certificate could
		///   not be verified.  
		///   
		///   The Accept parameter is by default set to true if the certificate was validated.  It should
		///   be set only if:
		///   
		///   - The server certificate could not be verified (i.e. if the Status is not "OK"), or
		///   - The site-specific server certificate should be used in place of the server-generated
		///   cert.  
		///   
		///   In this case, the programmer should verify that the information in the server certificate
		///   matches the expected information about the server.  For example, the programmer might
		///   validate the server name and hostname of the certificate.
		///   
		///   Otherwise, the value of the Accept parameter should not be changed.
		/// </remarks>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { sslServerAuthenticationHandler += value; } 
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { sslServerAuthenticationHandler -= value; }
		}
		
		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		/// <remarks>
		///   This is a very simple event that exists to notify the application about the progress
		///   of the SSL handshake as it progresses.  The Message parameter holds a description of 
		///   what is going on at the time.
		///   
		///   TLS-PSK messages:
		///   "Ciphersuite is TLS_PSK_WITH_AES_128_CBC_SHA"
		///   "Handshake started"
		///   "Client Hello sent"
		///   "Sever Hello received"
		///   "Handshake finished : Encrypted link established"
		/// </remarks>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { sslStatusHandler += value; } 
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { sslStatusHandler -= value; }
		}

		
		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		/// <remarks>
		/// If SyncRoot is not null, it will be used to guard access to various component methods, even outside the component.
		/// </remarks>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			// With no subscriber, nothing is raised and errorCode is dropped. A handler that
			// throws is passed to the router's ReportError rather than back into OnError, which
			// would call the failing handler again.
			if (errorHandler != null) {
				EzratesErrorEventArgs e = new EzratesErrorEventArgs();
				e.Charset = obj.GetCharset(); e._ErrorCode = errorCode; e._Description = description;
				try {
					errorHandler(this, e);
				} catch (Exception _ex) {
					MimeCore.EngineException ex = new MimeCore.EngineException(_ex, -1, "External application error: " + _ex.Message);
					obj.ReportError(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message)
		{
			// A handler exception is first raised through OnError, if anyone subscribes, and is
			// then reported to the router. The two SSL Fire methods follow the same pattern.
			if (notificationHandler != null) {
				EzratesNotificationEventArgs e = new EzratesNotificationEventArgs();
				e.Charset = obj.GetCharset(); e._Message = message;
				try {
					notificationHandler(this, e);
				} catch (Exception _ex) {
					MimeCore.EngineException ex = new MimeCore.EngineException(_ex, -1, "External application error: " + _ex.Message);
					if (errorHandler != null) {
						EzratesErrorEventArgs err = new EzratesErrorEventArgs();
						err._ErrorCode = ex.GetCode(); err._Description = ex.GetDescription();
						errorHandler(this, err);
					}
					obj.ReportError(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			// accept is a one-element array that serves as an in/out flag: the engine's verdict is
			// read from accept[0] and the handler's decision is written back. It must be non-null
			// with at least one element. With no handler, it is left exactly as the engine set it.
			if (sslServerAuthenticationHandler != null) {
				EzratesSSLServerAuthenticationEventArgs e = new EzratesSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset(); e._CertEncodedB = certEncoded; e._CertSubject = certSubject; e._CertIssuer = certIssuer; e._Status = status; e._Accept = accept[0];
				try {
					sslServerAuthenticationHandler(this, e);
				} catch (Exception _ex) {
					MimeCore.EngineException ex = new MimeCore.EngineException(_ex, -1, "External application error: " + _ex.Message);
					if (errorHandler != null) {
						EzratesErrorEventArgs err = new EzratesErrorEventArgs();
						err._ErrorCode = ex.GetCode(); err._Description = ex.GetDescription();
						errorHandler(this, err);
					}
					obj.ReportError(ex);
				}
				// The write-back happens even after a handler exception, so an Accept value
				// changed before the throw still takes effect.
				accept[0] = e._Accept;
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
			if (sslStatusHandler != null) {
				EzratesSSLStatusEventArgs e = new EzratesSSLStatusEventArgs();
				e.Charset = obj.GetCharset(); e._Message = message;
				try {
					sslStatusHandler(this, e);
				} catch (Exception _ex) {
					MimeCore.EngineException ex = new MimeCore.EngineException(_ex, -1, "External application error: " + _ex.Message);
					if (errorHandler != null) {
						EzratesErrorEventArgs err = new EzratesErrorEventArgs();
						err._ErrorCode = ex.GetCode(); err._Description = ex.GetDescription();
						errorHandler(this, err);
					}
					obj.ReportError(ex);
				}
			}
		}

		/// <summary>Login information for the specified Provider .</summary>
		/// <example>
		///   The preferred method for setting component properties is in the Microsoft Visual Studio designer. You can click on the component to view the full set of properties; however the basic configuration can be done using the Configuration wizard by right-clicking the component and selecting the Configuration Wizard option.
		///   
		///   For details on the wizard please see Configuring Current Provider Wizard.
		/// </example>
        [Category("EzRates")]
        [Description("Login information for the specified Provider .")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public EzAccount Account {
			get{
				try {
					// Each get wraps the router's current data in a new EzAccount. Setting null
					// passes null through to the router. Engine failures surface as
					// InShipEzratesException, as in the other wrapped properties.
					MimeCore.FormData retVal = this.obj.GetFormData();
					return retVal == null ? null :new EzAccount(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set{
				try {
					obj.SetFormData(value == null ? null :value.Unwrap());
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccount() {
			// Calls the getter, so the property is serialized whenever the router holds non-null
			// data, and serialization can throw InShipEzratesException.
			return !(Account == null);
		}

		/// <summary>A set of properties related to firewall access.</summary>
		/// <remarks>
        /// .NET: Firewall type: <see cref="nsoftware.InShip.FireWallTypes">FireWallTypes</see><BR/>
        /// COM: Firewall type: <Link rel="78493577-4DB1-4c34-970E-C1F81BE604E7">fwType</Link>
		/// </remarks>
        [Category("EzRates")]
        [Description("A set of properties related to firewall access.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Firewall Firewall {
			get{
				try {
					MimeCore.FirewallData retVal = this.obj.GetRequest();
					return retVal == null ? null :new Firewall(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set{
				try {
					obj.SetRequest(value == null ? null :value.Unwrap());
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return !(this.Firewall == null);
		}

		/// <summary>A collection of packages contained in the shipment.</summary>
		/// <example>
        /// .NET:
        ///   <code>
		/// int idx;
		/// ezrates1.Packages.Add();
		/// idx = ezrates1.Packages.Count - 1;
		/// ezrates1.Packages[idx].Length = 50;
		/// ezrates1.Packages[idx].Weight = 2.0;
		/// ezrates1.Packages[idx].Height = 4;
		/// ezrates1.Packages[idx].Width = 4;
        ///   </code>
        /// COM:
        ///   <code>
		/// long idx;
		/// obj.putAt(-1, 0, _P(_NSObjects.CID_Package()._Create(), DISPID_GET));
		/// idx = obj.getAt(-1).getCount() - 1;
		/// obj.getNS_Package(idx).putLength(50);
		/// obj.getNS_Package(idx).putWeight(2.0);
		/// obj.getNS_Package(idx).putHeight(4);
		/// obj.getNS_Package(idx).putWidth(4);
        ///   </code>
		/// </example>
        [Category("EzRates")]
        [Description("A collection of packages contained in the shipment.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PackageDetailList Packages {
			get{
				try {
					// No setter: callers change packages through the returned list. Failures
					// surface as the base InShipException, not the Ezrates-specific type. The same
					// holds for Services.
					return new PackageDetailList(this.obj.GetResponse(), false);
				} catch(MimeCore.EngineException _ex) {
					throw new InShipException(_ex);
				}
			}
		}

		/// <summary>A set of properties related to proxy access.</summary>
		/// <remarks>
        /// .NET: Proxy type: <see cref="nsoftware.InShip.ProxyAuthSchemes">ProxyAuthSchemes</see><BR/>
        /// COM: Proxy type: <Link rel="0D1EE677-3AD6-44C5-BFD7-88F3B41008BC">prxyuType</Link>
		/// </remarks>
        [Category("EzRates")]
        [Description("A set of properties related to proxy access.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Proxy Proxy {
			get{
				try {
					MimeCore.ProxyEntry retVal = this.obj.GetOptions();
					return retVal == null ? null :new Proxy(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set{
				try {
					obj.SetOptions(value == null ? null :value.Unwrap());
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return !(this.Proxy == null);
		}

		/// <summary>Identifies the recipient's address.</summary>
		/// <example>
		///   <code>
		/// EasyShip1.RecipientAddress.Name = "John Doe";
		/// EasyShip1.RecipientAddress.StreetAddress = "123 S Main St.";
		/// EasyShip1.RecipientAddress.City = "Austin";
		/// EasyShip1.RecipientAddress.StateProvince = "TX";
		/// EasyShip1.RecipientAddress.PostalCode = "72701";
		/// EasyShip1.RecipientAddress.CountryCode = "US";
		///   </code>
		/// </example>
        [Category("EzRates")]
        [Description("Identifies the recipient's address.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail RecipientAddress {
			get{
				try {
					MimeCore.AddressData retVal = this.obj.GetRecord();
					return retVal == null ? null :new AddressDetail(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set{
				try {
					obj.SetRecord(value == null ? null :value.Unwrap());
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return !(RecipientAddress == null);
		}

		/// <summary>Identifies the sender's address.</summary>
		/// <example>
		///   <code>
		/// EasyShip1.SenderAddress.Name = "Jane Smith";
		/// EasyShip1.SenderAddress.StreetAddress = "607 N Washington";
		/// EasyShip1.SenderAddress.City = "Austin";
		/// EasyShip1.SenderAddress.StateProvince = "TX";
		/// EasyShip1.SenderAddress.PostalCode = "78701";
		/// EasyShip1.SenderAddress.CountryCode = "US";
		///   </code>
		/// </example>
        [Category("EzRates")]
        [Description("Identifies the sender's address.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail SenderAddress {
			get{
				try {
					MimeCore.AddressData retVal = this.obj.GetSecondaryRecord();
					return retVal == null ? null :new AddressDetail(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set{
				try {
					obj.SetSecondaryRecord(value == null ? null :value.Unwrap());
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {
			return !(SenderAddress == null);
		}

		/// <summary>Collection of available services returned for the shipment being rated.</summary>
		/// <example>
        /// .NET:
		///   <code>
		/// if (services.Count > 0) {
		///	 // The first service in the list will usually be the cheapest
		///	 service = services[0];
		///	 textLog.Text += "Total Estimated Cost: " + service.TotalCost + "\r\n";
		///   textLog.Text += "Estimated Transit Time: " + service.TransitTimeMin + "\r\n";
		///	 textLog.Text += "Carrier ID: " + service.CarrierID + "\r\n";
		/// }
		///   </code>
        /// COM:
        ///   <code>
		///if (services.Count > 0){
		/// // The first service in the list will usually be the cheapest
		/// service = services.Item(0);
		/// textLog.Text = textLog.Text + "Total Estimated Cost: " + service.TotalCost + vbCrLf;
		/// textLog.Text = textLog.Text + "Estimated Transit Time: " + service.TransitTimeMin + vbCrLf;
		/// textLog.Text = textLog.Text + "Carrier ID: " + service.CarrierID + vbCrLf;
		///} 
        ///   </code>
		/// </example>
        [Category("EzRates")]
        [Description("Collection of available services returned for the shipment being rated.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ServiceDetailList Services {
			get{
				try {
					// Built fresh on every read from the router's current details, so it reflects
					// the last completed GetRates call.
					return new ServiceDetailList(this.obj.GetDetails(), true);
				} catch(MimeCore.EngineException _ex) {
					throw new InShipException(_ex);
				}
			}
		}

		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		/// <remarks>
        /// .NET: Type: <see cref="nsoftware.InShip.Certificate">Certificate</see>, a <see cref="System.ComponentModel.TypeConverter">TypeConverter</see> is available for converting from <see cref="System.String">String</see>.
        ///
        ///   COM: Type: <Link rel="BCCB9887-A226-44e7-8033-AEAEAF4B3386">Certificate</Link>.
		/// 
		///   This property is optional and is useful when SSL negotiation requires a client SSL certificate.
		/// </remarks>
        [Category("EzRates")]
        [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLAcceptServerCert {
			get{
				try {
					MimeCore.CertificateData retVal = this.obj.GetCharges();
					return retVal == null ? null :new Certificate(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set{
				try {
					obj.SetCharges(value == null ? null :value.Unwrap());
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return !(SSLAcceptServerCert == null);
		}

		/// <summary>The certificate to be used during SSL negotiation.</summary>
		/// <remarks>
        /// .NET: Type: <see cref="nsoftware.InShip.Certificate">Certificate</see>, a <see cref="System.ComponentModel.TypeConverter">TypeConverter</see> is available for converting from <see cref="System.String">String</see>.
        ///
        ///   COM: Type: <Link rel="BCCB9887-A226-44e7-8033-AEAEAF4B3386">Certificate</Link>.
		/// 
		///   This property is optional and is used when the server requests a client certificate.
		/// </remarks>
        [Category("EzRates")]
        [Description("The certificate to be used during SSL negotiation.")]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLCert {
			get{
				try {
					MimeCore.CertificateData retVal = this.obj.GetSurcharges();
					return retVal == null ? null :new Certificate(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set{
				try {
					obj.SetSurcharges(value == null ? null :value.Unwrap());
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return !(SSLCert == null);
		}

		/// <summary>The server certificate for the last established connection.</summary>
		/// <remarks>
        /// .NET: Type: <see cref="nsoftware.InShip.Certificate">Certificate</see>
        ///   COM: Type: <Link rel="BCCB9887-A226-44e7-8033-AEAEAF4B3386">Certificate</Link>.
		/// 
		///   This property is read-only.
		/// </remarks>
        [Category("EzRates")]
        [Description("The server certificate for the last established connection.")]
		[Browsable(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert {
			get{
				try {
					MimeCore.CertificateData retVal = this.obj.GetTaxes();
					return retVal == null ? null :new Certificate(retVal);

				} catch(MimeCore.EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			// Always false: the server certificate is read-only and comes from the last
			// connection, so it is never written into designer code.
			return false;
		}

		/// <summary>Which provider to use.</summary>
		/// <remarks>
		///   The provider chooses which EasyShip service this 
		///   component will interface with.  
		/// </remarks>
        /// <example>
        /// .NET:
        ///   <code>
       	/// myship.Provider = EzratesProviders.pFedExTest;  // Use the FedEx Test Server Service
        ///   </code>
        /// COM:
        ///   <code>
        /// myship.setProvider(PROVIDER_FEDEX_TEST); // Use the FedEx Test Server Service
		///   </code>
        /// </example>
        [Category("EzRates")]
        [Description("Which provider to use.")]
		[Browsable(true)]
		[DefaultValue(EzratesProviders.pFedEx)]
		public EzratesProviders Provider {
			get {
				try {
					// A plain cast of the router's integer: a value outside EzratesProviders comes
					// back as an undefined enum value rather than an error.
					return (EzratesProviders) this.obj.GetMode();
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set {
				try {
					obj.SetMode((Int32) value);
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}

		/// <summary>Service type for which the shipping rate is requested.</summary>
		/// <remarks>
        /// .NET: Service type: <see cref="nsoftware.InShip.ServiceTypes">ServiceTypes</see><BR/>
        /// COM: Service type: <Link rel="CF0241E9-FC7A-442D-84FF-63706BC56D51">srvcType</Link>
		/// </remarks>
        [Category("EzRates")]
        [Description("Service type for which the shipping rate is requested.")]
		[Browsable(true)]
		[DefaultValue(ServiceTypes.stUnspecified)]
		public ServiceTypes RequestedService {
			get {
				try {
					return (ServiceTypes) this.obj.GetSequence();
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set {
				try {
					obj.SetSequence((Int32) value);
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}

		/// <summary>Contains the collection of special services offered.</summary>
		/// <remarks>
        /// .NET: Special service types: <see cref="nsoftware.InShip.FedExSpecialServiceTypes">FedExSpecialServiceTypes</see>, <see cref="nsoftware.InShip.UPSSpecialServiceTypes">UPSSpecialServiceTypes</see><BR/>
        /// COM: Special service types: <Link rel="BA85DC71-EAB9-4D15-8F4F-54826BC3E339">spcSvcTypes</Link>
		/// </remarks>
		/// <example> 
        /// .NET:
        ///   <code>
		/// myrates.ShipmentSpecialServices = (int)FedExSpecialServiceTypes.ssCOD | (int)FedExSpecialServiceTypes.ssHomeDelivery;
        ///   </code>
        /// COM:
        ///   <code> 
		/// myrates.setShipmentSpecialServices((int)spcSvcTypes.ssCOD | (int)spcSvcTypes.ssHomeDelivery); 
		///   </code>   
		/// </example>
        [Category("EzRates")]
        [Description("Contains the collection of special services offered.")]
		[Browsable(true)]
		[DefaultValue((long)0)]
		public long ShipmentSpecialServices {
			// A bit mask, not a single value: flags from the special-service enums are OR-ed
			// together, so 0 means no special services.
			get {
				try {
					return obj.GetAmount();
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set {
				try {
					obj.SetAmount(value);
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}

		/// <summary>A timeout for the component.</summary>
		/// <remarks>
		///   This property includes a timeout for the component.
		///   If the component does not receive a response from the server within the specified
		///   timeout, then it will throw an exception.  
		///   This property accepts a value in seconds.  
		///   If the property is set to 0, the component will wait until the connection
		///   completes (succeeds or fails).  
		///   If the property is non-zero (and non-negative) the component will wait or perform actions 
		///   for that many seconds.  For example, if Timeout is set to 10, the
		///   component will throw an exception (timeout expired) after ten seconds of inactivity.  
		///   If the property is set to a negative value, the component will return immediately (non-blocking).
		/// </remarks>
		/// <example> 
		/// Set the component to wait for one minute before timing out.
		///   <code>
        /// .NET
		/// Ezrates1.Timeout = 60;
        ///   </code>
        /// COM
		/// <code>
		/// EZRATESLib.EzShip Ezratess1 = new EZRATESLib.EzShip();
		///  Ezrates1.Timeout = 60;
        /// </code>
		/// </example>
        [Category("EzRates")]
        [Description("A timeout for the component.")]
		[Browsable(true)]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					return this.obj.GetTimeout();
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}

		/// <summary>Total shipment's weight.</summary>
        [Category("EzRates")]
        [Description("Total shipment's weight.")]
		[Browsable(true)]
		[DefaultValue("1.0")]
		public string TotalWeight {
			get {
				try {
					return this.obj.GetLabelText();
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
			set {
				try {
					obj.SetLabelText(value);
				} catch(EngineException _ex) {
					throw new InShipEzratesException(_ex);
				}
			}
		}
		
		/* Methods */

		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			// The deferred runtime-key check also runs here, before any configuration is read or
			// written. rtk can still be null at this point.
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(11, typeof(Ezrates), rtk);
				rtk_pass = true;
			}
			// An exact, case-sensitive match on "NodeID" is answered locally without going through
			// the router. Any other string, including "nodeid", goes to the router.
			if (configurationString == "NodeID") {
				return MimeCore.ConfigDefaults.GetNodeId();
			} else {

			try {
				return obj.Config(configurationString);
			} catch(MimeCore.EngineException _ex) {
				throw new InShipEzratesException(_ex);
			}

			}
		}

		/// <summary>Establishes a secure (SSL/HPPT) connection with the provider's server, authenticates the client, and sends the request.</summary>
		/// <remarks>Use this method to send a request to the provider's server for rate information on a shipment.
		/// Before calling this method, set the appropriate shipping information (such as recipient and sender addresses
		/// and total weight). <para>If the request fails, the exception will describe the cause of the failure. Otherwise the services available to ship this
		/// shipment will be available in the <see cref="Services">Services</see> collection.</para>
		/// </remarks>

		public void GetRates() {
			// The deferred key check is done once: after it passes, later calls skip it.
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(11, typeof(Ezrates), rtk);
				rtk_pass = true;
			}
			try {
				obj.SendRequest();
			} catch(MimeCore.EngineException _ex) {
				throw new InShipEzratesException(_ex);
			}
		}

		/// <summary>Resets the component state.</summary>
		public void Reset() {
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(11, typeof(Ezrates), rtk);
				rtk_pass = true;
			}
			try {
				obj.Reset();
			} catch(MimeCore.EngineException _ex) {
				throw new InShipEzratesException(_ex);
			}
		}
	}
	
	/// <summary>
	/// License provider named by the attribute on Ezrates. LicenseManager calls it both at design
	/// time, to record a key, and at run time, to read that key back.
	/// </summary>
	internal sealed class EzratesExtraValues : LicenseProvider {
		public override License GetLicense(LicenseContext context, Type type, Object instance, bool allowExceptions) {
			int tries = 0;
			MimeCore.LicenseBlob retval = null;
			// A null context yields no license, which makes LicenseManager.Validate fail.
			if (null == context) {
				return null;
			}

            if (context.UsageMode == LicenseUsageMode.Runtime) {
				string userKey = null;
				// Reading the saved key can raise SecurityException under restricted trust. That
				// is treated as "no saved key".
				try {userKey = context.GetSavedLicenseKey(type, null);}
				catch (System.Security.SecurityException) {}
				if (userKey != null) {
					// The key is encoded with the system ANSI code page, and a trailing NUL
					// terminator is appended to the bytes. The key is also pushed into the
					// component so that later checks use it.
					retval = new MimeCore.LicenseBlob(System.Text.Encoding.Default.GetBytes(userKey+"\0"));
					// The instance is cast unchecked, so this provider must only be applied to
					// Ezrates.
					Ezrates component = (Ezrates) instance;
					component.RuntimeLicense = userKey;
				}
				// Run time with a saved key ends here. All other cases fall through and try to
				// derive a key instead.
				if (retval != null) {
					return retval;
				}
			}
			if (retval == null) {
				string key = null;
				try {
					key = LicenseHelper.GetRuntimeKey(11, type, ref tries);
				} catch (Exception)
				{}
				// When a key can be derived, it is stored in the context. At design time this is
				// how it gets embedded in the compiled license resources for later run-time reads.
				if (key != null)
					context.SetSavedLicenseKey(type, key);
			}
			// A non-null blob is returned even when no key was found, so Validate does not throw
			// on this path.
			return new MimeCore.LicenseBlob(null);
		}
	}
}

namespace nsoftware.InShip {
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class AboutEzratesTypeEditor : MimeCore.ProductLinkEditor {
		/// <summary>
		/// Invoked from the About property's ellipsis button in the property grid.
		/// </summary>
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return OpenProductPage(11, context, provider, value);
		}
	}
}

namespace nsoftware.InShip {
	using System;
	
	/// <summary>
	/// Exception type for the Ezship component, mirroring InShipEzratesException.
	/// </summary>
	[Serializable()]
	public class InShipEzshipException : InShipException {
		public InShipEzshipException() {}
		public InShipEzshipException(string msg) : base(msg) {}
		
		public InShipEzshipException(string msg, Exception e) : base(msg, e) {}
		
		/// <summary>
		/// Required for a [Serializable] exception so it can be rebuilt when crossing serialization
		/// boundaries.
		/// </summary>
		protected InShipEzshipException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		
		/// <summary>
		/// The permission demand guards serialization of the exception's state. Only base data is
		/// written because no fields are added here.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
		    base.GetObjectData(info, context);
		}
		
		/// <summary>
		/// Internal so that only library code can wrap an engine error.
		/// </summary>
		internal InShipEzshipException(MimeCore.EngineException _ex) : base(_ex) {}
	}
}
namespace nsoftware.InShip {
	public class EzshipErrorEventArgs : EventArgs {
		
		/// <summary>
		/// The internal fields are filled by the component's Fire methods before the event is
		/// raised. Subscribers get read-only access to them.
		/// </summary>
		internal string Charset = null;
		internal int _ErrorCode = 0;
		internal string _Description = null;

		public int ErrorCode { get { return _ErrorCode; } }

		public string Description { get { return _Description; } }

		
		
	}
}
namespace nsoftware.InShip {
	public class EzshipNotificationEventArgs : EventArgs {
		
		internal string Charset = null;
		internal string _Message = null;

		public string Message { get { return _Message; } }

		
		
	}
}
namespace nsoftware.InShip {
	public class EzshipSSLServerAuthenticationEventArgs : EventArgs {
		
		internal string Charset = null;
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		internal bool _Accept = false;

		public byte[] CertEncodedB { get { return _CertEncodedB; } }

		/// <summary>
		/// Decodes the raw certificate bytes on every read, using the charset recorded when the
		/// event was raised.
		/// </summary>
		public string CertEncoded { get { return MimeCore.TextDecoder.Decode(this.CertEncodedB, this.Charset); } }

		public string CertSubject { get { return _CertSubject; } }

		public string CertIssuer { get { return _CertIssuer; } }

		public string Status { get { return _Status; } }

		/// <summary>
		/// The only writable member: the value a handler sets here is what the component copies
		/// back after the event.
		/// </summary>
		public bool Accept { 
			get { return _Accept; } 
			set { _Accept = value; } 
		}

		
		
	}
}
namespace nsoftware.InShip {
	public class EzshipSSLStatusEventArgs : EventArgs {
		
		internal string Charset = null;
		internal string _Message = null;

		public string Message { get { return _Message; } }

		
		
	}
}
