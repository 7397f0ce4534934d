/*
 * Wraps a MimeCore.AddressValidator2 engine as an ASP.NET control that validates an address. The
 * constructor builds the engine around a private sync object, gives it an empty firm name and a
 * timeout of 60, and then settles licensing. Config, Reset and ValidateAddress apply the runtime
 * key themselves if that has not happened yet. Properties forward to engine getters and setters,
 * wrapping engine objects in public types and turning EngineException into
 * InShipUspsaddressException. The public Fire methods raise the events and pass handler failures
 * back to the engine.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Permissions;




namespace nsoftware.InShip {
	/// <summary>
	///   This control validates a given street address and ZIP code.
	/// </summary>
	[LicenseProvider(typeof(InShip.UspsaddressExtraValues))]
	[DefaultEventAttribute("OnSSLStatus")]
	 public class Uspsaddress: System.Web.UI.Control, MimeCore.IAddressErrorNotifier, MimeCore.IComponentEvents {
		/// <summary>
		/// GetHttpContext wraps this call and maps any exception it throws to null.
		/// </summary>
		private object GetHttpContextBase()
		{
			return System.Web.HttpContext.Current;
		}

		/// <summary>
		/// Returns the current HttpContext, or null when there is no request or reading it throws;
		/// the constructor uses a non-null result to choose its licensing path.
		/// </summary>
		private object GetHttpContext()
		{
			try
			{
				return this.GetHttpContextBase();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Runtime key given to the constructor or cached by RuntimeLicense; null until one is
		/// supplied or fetched.
		/// </summary>
		private string rtk;
		/// <summary>
		/// License returned by LicenseManager.Validate on the non-request path; MyDispose disposes
		/// it and clears the field.
		/// </summary>
		private License lob;

		/// <summary>
		/// Key for LicenseManager.LockContext and UnlockContext; unlocking needs the same object
		/// that locked, so one static instance serves every control.
		/// </summary>
		private static readonly object licenseManagerLock = new object();


		/// <summary>
		/// Every overload chains into the (container, rtk) constructor, passing null for whatever
		/// it leaves out.
		/// </summary>
		public Uspsaddress() : this((System.ComponentModel.IContainer) null, null) {}

		public Uspsaddress(string rtk) : this((IContainer) null, rtk) {}

		public Uspsaddress(IContainer container) : this(container, null) {}
		
		/// <summary>
		/// True once licensing is settled, either because the library is unlocked or because a key
		/// was applied; Config, Reset and ValidateAddress apply rtk and set this flag while it is
		/// still false.
		/// </summary>
		bool rtk_pass = false;
		/// <summary>
		/// Registers with the container if one is given and builds the engine. It then takes one
		/// licensing path: an unlocked library, an explicit key, validation under a swapped context
		/// during a runtime HTTP request, or plain LicenseManager validation.
		/// </summary>
		public Uspsaddress(System.ComponentModel.IContainer container, string rtk) : base() {
			if (container != null)
				container.Add(this);

			// An EngineException while building or configuring the engine is swallowed, so
			// construction still reaches licensing; obj stays null if the engine constructor
			// itself threw.
			try {
				syncObj = new object();
				obj = new MimeCore.AddressValidator2(this, syncObj);		
				obj.SetFirmName("");
				obj.SetTimeout(60);		
			}
			catch (MimeCore.EngineException) {}

			// When the library is already unlocked, no key is applied and lob stays null.
			if (MimeCore.LicenseChecker.IsUnlocked()) {
				rtk_pass = true;
				return;
			}
			
			
			// An explicit key is kept so that RuntimeLicense returns it, and it is applied with
			// the same constant 40 that UspsaddressExtraValues uses.
			if (rtk != null) {
				this.rtk = rtk;
				MimeCore.LicenseHelper.ApplyRuntimeLicense(40, typeof(Uspsaddress), rtk);
				rtk_pass = true;
			}
			else {
				// Taken only inside an HTTP request while LicenseManager reports runtime usage;
				// any other case uses the plain Validate call below.
				if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)
				{
					// Locking on the LicenseManager type keeps concurrent constructors from
					// interleaving their swap and restore of the process-wide CurrentContext.
					lock (typeof(LicenseManager))
					{
						// The current context is saved so the finally block can restore it whether
						// validation succeeds or throws.
						LicenseContext current = System.ComponentModel.LicenseManager.CurrentContext;
						try
						{
							// Validation runs against a MimeCore.EmbeddedLicenseContext, and
							// LockContext blocks other code from replacing CurrentContext until
							// unlocked. The license returned here is not stored, and any exception
							// is swallowed.
							LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
							LicenseManager.LockContext(licenseManagerLock);
							LicenseManager.Validate(typeof(Uspsaddress), this);
						}
						catch (Exception)
						{
						}
						finally
						{
							// Unlocking comes before restoring, because LicenseManager refuses to
							// set CurrentContext while it is locked.
							LicenseManager.UnlockContext(licenseManagerLock);
							LicenseManager.CurrentContext = current;
						}
					}
				}
				else {
					// Validate runs under whatever context is current, and its result is kept in
					// lob so that MyDispose can release it.
					lob = LicenseManager.Validate(typeof(Uspsaddress), this);

				}
			}
		}


		/// <summary>
		/// The null check on obj covers a constructor whose engine creation threw.
		/// </summary>
		private void  MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();		
		}

		/// <summary>
		/// Runtime license key (for redistribution).
		/// </summary>
		[Description("Runtime license key (derived automatically from the development license)."),
		Category("USPSAddress"),
		DefaultValue(""),
		Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content) ]
		public string RuntimeLicense {
			// Returns a cached non-empty key. Otherwise it asks LicenseHelper for one, caches the
			// result and maps null to "". A lookup that fails or returns "" therefore yields ""
			// and is retried on the next read.
			get {
				if (rtk != null && rtk.Length > 0) return rtk;

				try {
					
				int flags = 0;		
				rtk = MimeCore.LicenseHelper.GetRuntimeLicense(40, typeof(Uspsaddress), ref flags);
				}
				catch (Exception) {}		

				return rtk == null ? "" : rtk;
			}

			// Null or empty values leave the key unchanged. "-" is first stored and then cleared
			// by the next line, so setting "-" after "ABC" leaves rtk null and the next get
			// fetches again.
			set { 
				if (value != null && value.Length > 0) rtk = value; 
				if (value == "-") rtk = null;		
			}
		}

		 /// <summary>
		 /// base.Dispose runs in finally, so the control is still disposed when releasing the
		 /// license or the engine throws.
		 /// </summary>
		 public override void Dispose() {
			try {
				MyDispose();
			}
			finally {
				base.Dispose();
			}
		}
		/// <summary>
		/// Format slots: {0} is the control's ToString result, {1} its ID, and {2} the descriptive
		/// text with a link.
		/// </summary>
		private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

		 /// <summary>
		 /// Writes the placeholder box only when there is no current HttpContext; during a request
		 /// the control emits no markup.
		 /// </summary>
		 protected override void Render(System.Web.UI.HtmlTextWriter output) {
			
			if (System.Web.HttpContext.Current == null) {
				output.Write(string.Format(aspxRenderTemplate, this, this.ID, "Shipping Integrator V5 from Sample Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
			}
		}
		/// <summary>
		/// Information about the component. Click to visit the product web page.
		/// </summary>
		
		[Description("Information about the component. Click to visit the product web page."), 
		DefaultValue("Shipping Integrator V5 - www.vendor.example"), 
		ParenthesizePropertyName(true), Editor(typeof(InShip.AboutUspsaddressTypeEditor), typeof(UITypeEditor))]
		public string About {
			// The setter discards whatever is assigned, so reads always return this fixed build
			// string.
			get { return "Shipping Integrator V5 [Build 5512]"; }
			set {}
		}

		/// <summary>Information about errors during data delivery.</summary>
		[
		Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError  ;
		/// <summary>
		/// FireError builds these arguments with the engine's charset, error code and description.
		/// </summary>
		public delegate void OnErrorHandler(object sender, UspsaddressErrorEventArgs e);

		/// <summary>Notification returned by the server upon successful request (if applicable).</summary>
		[
		Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification  ;
		public delegate void OnNotificationHandler(object sender, UspsaddressNotificationEventArgs e);

		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[
		Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication  ;
		public delegate void OnSSLServerAuthenticationHandler(object sender, UspsaddressSSLServerAuthenticationEventArgs e);

		/// <summary>Information about the secure connection progress.</summary>
		[
		Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus  ;
		public delegate void OnSSLStatusHandler(object sender, UspsaddressSSLStatusEventArgs e);

		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component."), 
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public object SyncRoot {
			// Both accessors forward to the engine, which received syncObj when it was created.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}
		

		/// <summary>
		/// Raises OnError only when handlers are attached. A handler exception becomes an
		/// EngineException with code -1 and is reported to the engine, without raising OnError
		/// again for that failure.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				UspsaddressErrorEventArgs args = new UspsaddressErrorEventArgs();
				args.Charset = obj.GetCharset();
				args._ErrorCode = errorCode;
				args._Description = description;
				try {
					this.OnError(this, args);
				} catch (Exception ex) {
					MimeCore.EngineException err = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					obj.ReportError(err);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			// Without handlers the notification is dropped. If a handler throws, the wrapped
			// failure is first raised through OnError when that event has handlers, then reported
			// to the engine with code -1.
			if (this.OnNotification != null) {
				UspsaddressNotificationEventArgs args = new UspsaddressNotificationEventArgs();
				args.Charset = obj.GetCharset();
				args._Message = message;
				try {
					this.OnNotification(this, args);
				} catch (Exception ex) {
					MimeCore.EngineException err = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					if (this.OnError != null) {
						UspsaddressErrorEventArgs ee = new UspsaddressErrorEventArgs();
						ee._ErrorCode = err.GetCode();
						ee._Description = err.GetDescription();
						this.OnError(this, ee);
					}
					obj.ReportError(err);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (this.OnSSLServerAuthentication != null) {
				UspsaddressSSLServerAuthenticationEventArgs args = new UspsaddressSSLServerAuthenticationEventArgs();
				args.Charset = obj.GetCharset();
				args._CertEncodedB = certEncoded;
				args._CertSubject = certSubject;
				args._CertIssuer = certIssuer;
				args._Status = status;
				args._Accept = accept[0];
				try {
					this.OnSSLServerAuthentication(this, args);
				} catch (Exception ex) {
					MimeCore.EngineException err = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					if (this.OnError != null) {
						UspsaddressErrorEventArgs ee = new UspsaddressErrorEventArgs();
						ee._ErrorCode = err.GetCode();
						ee._Description = err.GetDescription();
						this.OnError(this, ee);
					}
					obj.ReportError(err);
				}
				// This runs after the catch, so a value set before a handler threw still reaches
				// the caller.
				accept[0] = args._Accept;
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Handler failures follow the same path as in FireNotification: OnError first, then
			// ReportError.
			if (this.OnSSLStatus != null) {
				UspsaddressSSLStatusEventArgs args = new UspsaddressSSLStatusEventArgs();
				args.Charset = obj.GetCharset();
				args._Message = message;
				try {
					this.OnSSLStatus(this, args);
				} catch (Exception ex) {
					MimeCore.EngineException err = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					if (this.OnError != null) {
						UspsaddressErrorEventArgs ee = new UspsaddressErrorEventArgs();
						ee._ErrorCode = err.GetCode();
						ee._Description = err.GetDescription();
						this.OnError(this, ee);
					}
					obj.ReportError(err);
				}
			}
		}
		
		/*
		Internal Stuff
		*/
		private MimeCore.AddressValidator2 obj;
		/// <summary>
		/// Created in the constructor and passed to the engine together with this control.
		/// </summary>
		private object syncObj;		
	
  		/// <summary>
 		/// Identifies the address to be validated.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("Identifies the address to be validated."),
		DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content) ]
		public AddressDetail Address {
			// Each read wraps the engine's GetCertify result in a new AddressDetail or returns
			// null; the setter unwraps to the engine type and passes null through.
			get {
				try {
					MimeCore.AddressData ret = obj.GetCertify();
					return ret != null ? new AddressDetail(ret) : null;
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetAddress(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
	
		/// <summary>
		/// Follows the designer ShouldSerialize convention: the value is persisted only when the
		/// getter returns non-null, and a throwing getter makes this throw as well.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAddress() {
			return (Address != null);
		}
		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>

		[
		Browsable(true),
		Category("USPSAddress"),
		Description("A set of properties related to firewall access."),
		DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content) ]
		public Firewall Firewall {
			// Same wrap and unwrap pattern as Address, applied to the engine's firewall data.
			get {
				try {
					MimeCore.FirewallData ret = obj.GetFirewall();
					return ret != null ? new Firewall(ret) : null;
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetFirewall(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
	
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return (this.Firewall != null);
		}
		/// <summary>
 		/// Collection of address candidates that meet the search criteria.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("Collection of address candidates that meet the search criteria."),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Visible) ]
		public MatchDetailList Matches {
			// Builds a new MatchDetailList over the engine's GetSettings result on every read;
			// failures surface as the base InShipException.
			get {
				try {
					return new MatchDetailList(obj.GetSettings(), true);
				} catch (MimeCore.EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>
		/// A set of properties related to proxy access.
		/// </summary>

		[
		Browsable(true),
		Category("USPSAddress"),
		Description("A set of properties related to proxy access."),
		DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content) ]
		public Proxy Proxy {
			// Same wrap and unwrap pattern as Address, applied to the engine's proxy entry.
			get {
				try {
					MimeCore.ProxyEntry ret = obj.GetProxy();
					return ret != null ? new Proxy(ret) : null;
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetProxy(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
	
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return (this.Proxy != null);
		}
		/// <summary>
 		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate."),
		Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content) ]
		public Certificate SSLAcceptServerCert {
			// Each read wraps the engine's certificate data in a new Certificate; assigning null
			// passes null to the engine.
			get {
				try {
					MimeCore.CertificateData ret = obj.GetSSLAcceptServerCert();
					return ret != null ? new Certificate(ret) : null;
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
	
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return (this.SSLAcceptServerCert != null);
		}
		/// <summary>
 		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("The certificate to be used during SSL negotiation."),
		Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor)),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content) ]
		public Certificate SSLCert {
			get {
				try {
					MimeCore.CertificateData ret = obj.GetSSLCert();
					return ret != null ? new Certificate(ret) : null;
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetSSLCert(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
	
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return (this.SSLCert != null);
		}
		/// <summary>
 		/// The server certificate for the last established connection.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("The server certificate for the last established connection."),
		ReadOnly(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content) ]
		public Certificate SSLServerCert {
			// Read-only with no setter, and ShouldSerializeSSLServerCert returns false, so the
			// designer never persists it.
			get {
				try {
					MimeCore.CertificateData ret = obj.GetSSLServerCert();
					return ret != null ? new Certificate(ret) : null;
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
	
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}
		/// <summary>
 		/// Login information for USPS.
		/// </summary>

		[
		Browsable(true),
		Category("USPSAddress"),
		Description("Login information for USPS."),
		DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content) ]
		public USPSAccount USPSAccount {
			get {
				try {
					// This read casts the engine to MimeCore.PostageApiClient, while the setter
					// calls SetSettings on the engine directly.
					MimeCore.ShipAddress ret = ((MimeCore.PostageApiClient)obj).GetSettings();
					return ret != null ? new USPSAccount(ret) : null;
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetSettings(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
	
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeUSPSAccount() {
			return (this.USPSAccount != null);
		}
		/// <summary>
 		/// The name of the Firm/Company.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("The name of the Firm/Company."),
		DefaultValue("") ]
		public string Company {
			// Reads come from the engine's GetResponseText, while writes go to SetFirmName, which
			// the constructor seeds with an empty string.
			get {
				try {
					return obj.GetResponseText();
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetFirmName(value);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
		/// <summary>
 		/// Message returned when multiple addresses found.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("Message returned when multiple addresses found."),
		ReadOnly(true),
		DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden),
		DefaultValue("") ]
		public string Notes {
			// Read-only view of the engine's GetRequestText result, hidden from designer
			// serialization.
			get {
				try {
					return obj.GetRequestText();
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}
		/// <summary>
 		/// A timeout for the component.
		/// </summary>
		[
		Browsable(true),
		Category("USPSAddress"),
		Description("A timeout for the component."),
		DefaultValue(60) ]
		public int Timeout {
			get {
				try {
					// The read goes through an ITimeoutSettings cast; the DefaultValue of 60
					// matches what the constructor sets.
					return ((MimeCore.ITimeoutSettings)obj).GetTimeout();
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				} catch (MimeCore.EngineException e) {
					throw new InShipUspsaddressException(e);
				}
			}
		}		

		public string Config(string configurationString) {
			// Applies the stored key on first use when the constructor left licensing unsettled;
			// rtk may still be null at this point.
			if (!rtk_pass) {
				MimeCore.LicenseHelper.ApplyRuntimeLicense(40, typeof(Uspsaddress), rtk);
				rtk_pass = true;
			}
			// "NodeID" is answered by ConfigDefaults without touching the engine. The match is
			// exact and case-sensitive, so any other spelling goes to the engine.
			if (configurationString == "NodeID")
				return MimeCore.ConfigDefaults.GetNodeId();

			try {
				// Every other setting goes to the engine through a MimeCore.LicenseChecker cast.
				return ((MimeCore.LicenseChecker)obj).Config(configurationString);
			} catch (MimeCore.EngineException e) {
				throw new InShipUspsaddressException(e);
			}
		}
		/// <summary>
		/// Resets engine state through ResetState after the same lazy licensing step as Config.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				MimeCore.LicenseHelper.ApplyRuntimeLicense(40, typeof(Uspsaddress), rtk);
				rtk_pass = true;
			}
			try {
				obj.ResetState();
			} catch (MimeCore.EngineException e) {
				throw new InShipUspsaddressException(e);
			}
		}
		/// <summary>
		/// Calls the engine's HasFlagAud after the lazy licensing step, wrapping engine failures in
		/// InShipUspsaddressException.
		/// </summary>
		public void ValidateAddress() {
			if (!rtk_pass) {
				MimeCore.LicenseHelper.ApplyRuntimeLicense(40, typeof(Uspsaddress), rtk);
				rtk_pass = true;
			}
			try {
				obj.HasFlagAud();
			} catch (MimeCore.EngineException e) {
				throw new InShipUspsaddressException(e);
			}
		}
		

	}
}
