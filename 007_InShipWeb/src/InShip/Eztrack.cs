/*
 * Wraps one CarrierFallbackRouter, created in the constructor, as an ASP.NET control, and forwards
 * every property and method to it. EngineException from the router is rethrown as
 * InShipEztrackException; TrackEvents is the one member that rethrows it as InShipException. A
 * caller sets Provider, IdentifierType, the ship date range and the account details, then calls
 * TrackShipment and reads the results back through PackageCount, PackageIndex, the Package*
 * properties, TotalWeight and TrackEvents. The router is given the control and a shared lock
 * object, and the public Fire* methods, hidden from editors, raise the four events. Construction
 * runs a license check, which Config, Reset and TrackShipment complete on first use if it was not
 * marked as passed.
 */
namespace nsoftware.InShip {
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Design;
	using MimeCore;
	using System.Web;
	using System.Web.UI;
	using System.Resources;
	using System.Security.Permissions;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	/// <summary>
	/// Component whose state lives entirely in the router; the control adds only licensing, event
	/// dispatch and a design-time render.
	/// </summary>
	[DefaultEvent("OnSSLStatus")]
	[LicenseProviderAttribute(typeof(EztrackExtraValues))]
	public class Eztrack: System.Web.UI.Control, IComponentEvents, IRateErrorNotifier {
		/// <summary>
		/// Token passed to LicenseManager.LockContext and UnlockContext, so only this type can
		/// release the context it locks during validation.
		/// </summary>
		static object licenseManagerLock = new object();
		/// <summary>
		/// Router that holds all tracking state; every property getter and setter below goes
		/// through it.
		/// </summary>
		private CarrierFallbackRouter obj;
		/// <summary>
		/// Lock object handed to the router at construction; SyncRoot later reads or replaces the
		/// router's own value, not this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime key from the constructor or RuntimeLicense; null means none has been supplied or
		/// derived.
		/// </summary>
		private string rtk;
		/// <summary>
		/// License returned by LicenseManager.Validate in the constructor's last branch, released
		/// in MyDispose.
		/// </summary>
		private System.ComponentModel.License lob;

		/// <summary>
		/// Each handler field holds the combined subscribers from the synchronized add and remove
		/// accessors; while it is null the matching Fire method does nothing.
		/// </summary>
		public delegate void OnErrorHandler(object sender, EztrackErrorEventArgs e);
		private OnErrorHandler onErrorHandler;
		public delegate void OnNotificationHandler(object sender, EztrackNotificationEventArgs e);
		private OnNotificationHandler onNotificationHandler;
		public delegate void OnSSLServerAuthenticationHandler(object sender, EztrackSSLServerAuthenticationEventArgs e);
		private OnSSLServerAuthenticationHandler onSSLServerAuthenticationHandler;
		public delegate void OnSSLStatusHandler(object sender, EztrackSSLStatusEventArgs e);
		private OnSSLStatusHandler onSSLStatusHandler;

		/// <summary>
		/// Keeping the HttpContext access in its own method means anything thrown while reaching it
		/// surfaces at the call inside GetHttpContext's try block.
		/// </summary>
		static object GetHttpContextBase() {
			return HttpContext.Current;
		}

		/// <summary>
		/// Returns null both outside a request and when reaching the context throws, so callers
		/// only test for null.
		/// </summary>
		static object GetHttpContext() {
			try {
				return GetHttpContextBase();
			}
			catch {
				return null;
			}
		}

		/// <summary>
		/// The three shorter constructors all pass null for whichever of container and key they
		/// omit.
		/// </summary>
		public Eztrack() : this(null, null) {}

		public Eztrack(string rtk) : this(null, rtk) {}

		public Eztrack(IContainer container) : this(container, null) {}

		/// <summary>
		/// True once licensing is settled; in the web-runtime and final constructor branches it
		/// stays false, so the first Config, Reset or TrackShipment call validates rtk, which may
		/// still be null there.
		/// </summary>
		bool rtk_pass = false;
		public Eztrack(IContainer container, string rtk)
		{
			System.ComponentModel.LicenseContext ctx;

			// The control joins the container before any setup, even if the router setup or the
			// license check later fails.
			if (container != null) { container.Add(this); }
			try {
				// Seeds the router with the values the DefaultValue attributes declare: mode 0 for
				// Provider, status 0 for PackageIndex, empty texts behind ShipDateEnd,
				// ShipDateStart and ShipperAccountNumber, and 60 for Timeout.
				syncObj = new object();
				obj = new CarrierFallbackRouter(this, syncObj);
				obj.SetTypeCode(0);
				obj.SetStatusValue(0);
				obj.SwitchMode(0);
				obj.SetReferenceText("");
				obj.SetDimensionsText("");
				obj.SetPackageText("");
				obj.SetTimeout(60);
			}
			catch (EngineException ex) { }
			// Licensing is tried in order: a license already found by LicenseChecker, then an
			// explicit key, then the web runtime path, then standard LicenseManager validation.
			if (LicenseChecker.IsLicensed()) {
				rtk_pass = true;
			} else if (null != rtk) {
				this.rtk = rtk;
				// The same 13 is passed to every LicenseHelper call in this class.
				LicenseHelper.ValidateRuntimeKey(13, typeof(Eztrack), rtk);
				rtk_pass = true;
			} else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				lock(typeof(System.ComponentModel.LicenseManager)) {
					ctx = System.ComponentModel.LicenseManager.CurrentContext;
					try {
						System.ComponentModel.LicenseManager.CurrentContext = new EmbeddedLicenseContext();
						System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
						// Any exception from validation is swallowed and its result discarded, so
						// lob stays null on this path.
						System.ComponentModel.LicenseManager.Validate(typeof(Eztrack), this);
					} catch(Exception ee) { }
					finally {
						// The finally block unlocks first and then restores the saved context,
						// whether or not validation succeeded.
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.CurrentContext = ctx;
					}
				}
			} else {
				// LicenseManager.Validate throws LicenseException when no valid license is found,
				// which makes construction fail on this path.
				lob = System.ComponentModel.LicenseManager.Validate(typeof(Eztrack), this);
			}
		}

		/// <summary>
		/// Disposes and clears the license first, then disposes the router if it was created.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
		}

		[Category("EzTrack")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue("")]
		[Description("Runtime license key (derived automatically from the development license).")]
		[Browsable(false)]
		public string RuntimeLicense {
			get {
				// A non-empty stored key is returned as is; otherwise a key is derived from the
				// development license and cached in rtk.
				if ((null != rtk) && (rtk.Length > 0)) return rtk;
				else {
					try {
						int lic_type = 0;
						rtk = LicenseHelper.GetRuntimeKey(13, typeof(Eztrack), ref lic_type);
					}
					catch (Exception ex) { }
					return (null != rtk) ? rtk : "";
				}
			}
			set
			{
				// Null or empty input leaves the current key unchanged; for "-" the first test
				// stores it and the second clears rtk to null.
				if ((null != value) && (value.Length > 0)) rtk = value;
				if ("-" == value) rtk = null;
			}
		}

		public override void Dispose() {
			try {
				MyDispose();
			} finally {
				base.Dispose();
			}
		}

		/// <summary>
		/// Placeholders: {0} is the control itself, {1} its ID, {2} the descriptive text.
		/// </summary>
		static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
		protected override void Render(HtmlTextWriter output) {
			// Output is written only when no HttpContext exists, as in a designer preview; during
			// a real request the control renders nothing.
			if (HttpContext.Current == null) {
				output.Write(string.Format(aspxRenderTemplate, this, this.ID, "Shipping Integrator V5 from Example Components - <a href='http://www.components.example/'>www.components.example</a>."));
			}
		}

		[DefaultValue("Shipping Integrator V5 - www.components.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		[ParenthesizePropertyName(true)]
		[Editor(typeof(AboutEztrackTypeEditor), typeof(UITypeEditor))]
		public string About {
			get {
				// Fixed text; the empty setter lets the designer show the property as editable
				// while nothing is stored.
				return "Shipping Integrator V5 [Build 5512]";
			}
			set {}
		}

		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
			// calls cannot lose a handler; Combine and Remove accept a null field.
			[MethodImpl(MethodImplOptions.Synchronized)] add { onErrorHandler = (OnErrorHandler)MulticastDelegate.Combine(onErrorHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onErrorHandler = (OnErrorHandler)MulticastDelegate.Remove(onErrorHandler, value); }
		}

		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification {
			[MethodImpl(MethodImplOptions.Synchronized)] add { onNotificationHandler = (OnNotificationHandler)MulticastDelegate.Combine(onNotificationHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onNotificationHandler = (OnNotificationHandler)MulticastDelegate.Remove(onNotificationHandler, value); }
		}

		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			[MethodImpl(MethodImplOptions.Synchronized)] add { onSSLServerAuthenticationHandler = (OnSSLServerAuthenticationHandler)MulticastDelegate.Combine(onSSLServerAuthenticationHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onSSLServerAuthenticationHandler = (OnSSLServerAuthenticationHandler)MulticastDelegate.Remove(onSSLServerAuthenticationHandler, value); }
		}

		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			[MethodImpl(MethodImplOptions.Synchronized)] add { onSSLStatusHandler = (OnSSLStatusHandler)MulticastDelegate.Combine(onSSLStatusHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onSSLStatusHandler = (OnSSLStatusHandler)MulticastDelegate.Remove(onSSLStatusHandler, value); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get {
				return obj.GetSyncRoot();
			}
			set {
				obj.SetSyncRoot(value);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (onErrorHandler != null) {
				EztrackErrorEventArgs e = new EztrackErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					onErrorHandler(this, e);
				}
				catch (Exception ex) {
					EngineException exr = new EngineException(ex, -1, "External application error: "+ex.Message);
					obj.ReportError(exr);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			if (onNotificationHandler != null) {
				EztrackNotificationEventArgs e = new EztrackNotificationEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					onNotificationHandler(this, e);
				}
				catch (Exception ex) {
					EngineException exr = new EngineException(ex, -1, "External application error: "+ex.Message);
					if (onErrorHandler != null) {
						EztrackErrorEventArgs xe = new EztrackErrorEventArgs();
						xe._ErrorCode = exr.GetCode();
						xe._Description = exr.GetDescription();
						onErrorHandler(this, xe);
					}
					obj.ReportError(exr);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (onSSLServerAuthenticationHandler != null) {
				EztrackSSLServerAuthenticationEventArgs e = new EztrackSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					onSSLServerAuthenticationHandler(this, e);
				}
				catch (Exception ex) {
					EngineException exr = new EngineException(ex, -1, "External application error: "+ex.Message);
					if (onErrorHandler != null) {
						EztrackErrorEventArgs xe = new EztrackErrorEventArgs();
						xe._ErrorCode = exr.GetCode();
						xe._Description = exr.GetDescription();
						onErrorHandler(this, xe);
					}
					obj.ReportError(exr);
				}
				accept[0] = e._Accept;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (onSSLStatusHandler != null) {
				EztrackSSLStatusEventArgs e = new EztrackSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					onSSLStatusHandler(this, e);
				}
				catch (Exception ex) {
					EngineException exr = new EngineException(ex, -1, "External application error: "+ex.Message);
					if (onErrorHandler != null) {
						EztrackErrorEventArgs xe = new EztrackErrorEventArgs();
						xe._ErrorCode = exr.GetCode();
						xe._Description = exr.GetDescription();
						onErrorHandler(this, xe);
					}
					obj.ReportError(exr);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Login information for the specified Provider .")]
		[Category("EzTrack")]
		public EzAccount Account {
			get {
				try {
					FormData ret = obj.GetOptions();
					return (ret != null) ? new EzAccount(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetOptions((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccount() {
			return !(Account == null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("A set of properties related to firewall access.")]
		[Category("EzTrack")]
		public Firewall Firewall {
			get {
				try {
					FirewallData ret = obj.GetPayload();
					return (ret != null) ? new Firewall(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetPayload((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return !(this.Firewall == null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("A set of properties related to proxy access.")]
		[Category("EzTrack")]
		public Proxy Proxy {
			get {
				try {
					ProxyEntry ret = obj.GetAddressContext();
					return (ret != null) ? new Proxy(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetCredentials((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return !(this.Proxy == null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the recipient's address  to which the shipment is destined.")]
		[Category("EzTrack")]
		public AddressDetail RecipientAddress {
			get {
				try {
					AddressData ret = obj.GetSenderAddress();
					return (ret != null) ? new AddressDetail(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetSenderAddress((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return !(RecipientAddress == null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the sender's address from which the shipment is originating.")]
		[Category("EzTrack")]
		[ReadOnly(true)]
		public AddressDetail SenderAddress {
			get {
				try {
					AddressData ret = obj.GetReturnAddress();
					return (ret != null) ? new AddressDetail(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {
			return false;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("EzTrack")]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					CertificateData ret = obj.GetPackageDetails();
					return (ret != null) ? new Certificate(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetPackageDetails((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return !(SSLAcceptServerCert == null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Category("EzTrack")]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public Certificate SSLCert {
			get {
				try {
					CertificateData ret = obj.GetShipDate();
					return (ret != null) ? new Certificate(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetShipDate((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return !(SSLCert == null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("The server certificate for the last established connection.")]
		[Category("EzTrack")]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			get {
				try {
					CertificateData ret = obj.GetDimensions();
					return (ret != null) ? new Certificate(ret) : null;
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Description("Collection of tracking details for all scanning events that occur during the shipping process of the package at PackageIndex .")]
		[Category("EzTrack")]
		public TrackDetailList TrackEvents {
			get {
				try {
					return new TrackDetailList(obj.GetSelectionItems(), true);
				}
				catch (EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}

		[Browsable(true)]
		[Description("Type of shipment identifier by which the shipment is to be tracked.")]
		[Category("EzTrack")]
		[DefaultValue(EztrackIdentifierTypes.itFedExTrackingNumberOrDoorTag)]
		public EztrackIdentifierTypes IdentifierType {
			get {
				try {
					return (EztrackIdentifierTypes)obj.GetOperationCode();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetTypeCode((int)value);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Description("The number of packages returned for a given tracking number or any other shipment identifier.")]
		[Category("EzTrack")]
		[ReadOnly(true)]
		[DefaultValue(0)]
		public int PackageCount {
			get {
				try {
					return obj.GetFlagValue();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(true)]
		[Description("The package index in a shipment being tracked.")]
		[Category("EzTrack")]
		[DefaultValue(0)]
		public int PackageIndex {
			get {
				try {
					return obj.GetStatusValue();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetStatusValue(value);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Description("References (other than tracking number) assigned to the package at PackageIndex by either  shipper or customer.")]
		[Category("EzTrack")]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string PackageReferences {
			get {
				try {
					return obj.GetLabelText();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Description("Signature of person who signed for package at PackageIndex .")]
		[Category("EzTrack")]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string PackageSignedBy {
			get {
				try {
					return obj.GetCredentials();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Description("Package's tracking number corresponding to the PackageIndex .")]
		[Category("EzTrack")]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string PackageTrackingNumber {
			get {
				try {
					return obj.GetCarrierText();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Description("Weight of the package at PackageIndex .")]
		[Category("EzTrack")]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string PackageWeight {
			get {
				try {
					return obj.GetRecipientText();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(true)]
		[Description("Which provider to use.")]
		[Category("EzTrack")]
		[DefaultValue(EztrackProviders.pFedEx)]
		public EztrackProviders Provider {
			get {
				try {
					return (EztrackProviders)obj.GetMode();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SwitchMode((int)value);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(false)]
		[Category("EzTrack")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The date on which the package was tendered.")]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string ShipDate {
			get {
				try {
					return obj.GetReferenceText();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(true)]
		[Description("End of ship date range used to narrow search.")]
		[Category("EzTrack")]
		[DefaultValue("")]
		public string ShipDateEnd {
			get {
				try {
					return obj.GetDateRangeEnd();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetReferenceText(value);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(true)]
		[Description("Start of ship date range used to narrow search.")]
		[Category("EzTrack")]
		[DefaultValue("")]
		public string ShipDateStart {
			get {
				try {
					return obj.GetDimensionsText();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetDimensionsText(value);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(true)]
		[Description("Account number associated with shipment.")]
		[Category("EzTrack")]
		[DefaultValue("")]
		public string ShipperAccountNumber {
			get {
				try {
					return obj.GetPackageText();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetPackageText(value);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(true)]
		[Description("A timeout for the component.")]
		[Category("EzTrack")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					return obj.GetTimeout();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		[Browsable(true)]
		[ReadOnly(true)]
		[Description("Total shipment weight.")]
		[Category("EzTrack")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string TotalWeight {
			get {
				try {
					return obj.GetTotalWeight();
				}
				catch (EngineException ex) {
					throw new InShipEztrackException(ex);
				}
			}
		}

		public string Config(string configurationString) {
			// Completes a deferred license check: validates rtk once, then marks it passed so
			// later calls skip this.
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(13, typeof(Eztrack), rtk);
				rtk_pass = true;
			}
			// "NodeID", matched exactly and case-sensitively, is answered from ConfigDefaults
			// without asking the router; every other string is forwarded.
			if ("NodeID" == configurationString) {
				return ConfigDefaults.GetNodeId();
			}
			try {
				return obj.Config(configurationString);
			}
			catch (EngineException ex) {
				throw new InShipEztrackException(ex);
			}
		}

		/// <summary>
		/// Runs the deferred license check, then asks the router to initialize its state.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(13, typeof(Eztrack), rtk);
				rtk_pass = true;
			}
			try {
				obj.Initialize();
			}
			catch (EngineException ex) {
				throw new InShipEztrackException(ex);
			}
		}

		/// <summary>
		/// Runs the deferred license check, then hands idValue to the router's StartOperation;
		/// after it returns, results are read through the Package* properties and TrackEvents.
		/// </summary>
		public void TrackShipment(string idValue) {
			if (!rtk_pass) {
				LicenseHelper.ValidateRuntimeKey(13, typeof(Eztrack), rtk);
				rtk_pass = true;
			}
			try {
				obj.StartOperation(idValue);
			}
			catch (EngineException ex) {
				throw new InShipEztrackException(ex);
			}
		}
	}
}
