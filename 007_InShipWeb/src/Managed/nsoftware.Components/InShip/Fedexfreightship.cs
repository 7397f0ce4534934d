/*
 * Wraps a freight-shipping engine (FreightShipEngine) in an ASP.NET server control. The
 * constructor creates the engine, gives it starting values and settles licensing. After that,
 * nearly every public property and method forwards to control_ and turns EngineException into a
 * public exception type. Compound values are wrapped in public detail classes on read and passed
 * back with Unwrap on write, and each list is wrapped anew on every read. Engine notifications
 * come back through the public Fire methods, which build event arguments, invoke the delegates
 * held here and route handler failures back into the engine. The constructor and every method
 * share the licensing state in rtk_pass and rtk.
 */
namespace nsoftware.InShip {
	using System;
	using System.Web.UI;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Runtime.CompilerServices;
	using MimeCore;
	using nsoftware.InShip;

	/// <summary>
	/// Web control that creates and manages FedEx freight shipments.
	/// </summary>
	[LicenseProvider(typeof(FedexfreightshipExtraValues))][DefaultEvent("OnSSLStatus")]
	public class Fedexfreightship : System.Web.UI.Control, ICustomsErrorNotifier, IComponentEvents {

		/// <summary>
		/// Composite-format template for the placeholder box that Render writes: {0} is the control
		/// itself through its ToString, {1} is its ID and {2} is a trailing line of text. The
		/// inline styles use system colours, so the box takes the look of a button face on any
		/// theme.
		/// </summary>
		private const string aspxRenderTemplate =
			"<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

		/// <summary>
		/// Static token passed to both LicenseManager.LockContext and LicenseManager.UnlockContext.
		/// The same object must be given to both calls, so it is shared by all instances and never
		/// replaced.
		/// </summary>
		private static readonly Object licenseManagerLock = new Object();

		/// <summary>
		/// The engine that holds all request state. Every property and method of this control reads
		/// or writes through it, and the constructor hands it this control together with the shared
		/// lock object.
		/// </summary>
		private FreightShipEngine control_;
		/// <summary>
		/// Created in the constructor and handed to the engine. The SyncRoot setter replaces the
		/// engine's object only and does not update this field.
		/// </summary>
		private object syncRoot_;
		/// <summary>
		/// Runtime key from the constructor or from RuntimeLicense, or null when none was given.
		/// The deferred license check in each public method validates this value.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Set only in the constructor branch that calls LicenseManager.Validate directly.
		/// MyDispose disposes it and then clears it.
		/// </summary>
		private License license_;

		/// <summary>
		/// Returns HttpContext.Current typed as a plain object, which is null outside an ASP.NET
		/// request.
		/// </summary>
		private static Object GetHttpContextBase() {
			System.Web.HttpContext httpContext;
			httpContext = System.Web.HttpContext.Current;
			return httpContext;
		}

		
		/// <summary>
		/// Any exception raised while reading the context is swallowed and reported as null. The
		/// constructor then treats the call as not being inside a web request, which can send
		/// licensing to its last branch.
		/// </summary>
		private static Object GetHttpContext() {
			try{
				return GetHttpContextBase();
			} catch(Exception) {
				return null;
			}
		}

		/// <summary>Creates an instance of the Fedexfreightship component.
		/// </summary>
		public Fedexfreightship() : this(null, null) {
		}

		/// <summary>Creates an instance of the Fedexfreightship component with the given runtime license.
		/// </summary>
		public Fedexfreightship(string rtk) : this(null, rtk) {
		}

		/// <summary>Creates an instance of the Fedexfreightship component and adds it to the given container.
		/// </summary>
		public Fedexfreightship(IContainer container) : this(container, null) {
		}

		/// <summary>Creates an instance of the Fedexfreightship component with the given container and runtime license.
		/// </summary>
		public Fedexfreightship(IContainer container, string rtk) {
			// Registration happens before engine setup and licensing, so the control is already in
			// the container if either of those later throws.
			if (container != null) {
				container.Add(this);
			}
			// Gives the engine the control's initial values. The string and numeric ones match the
			// DefaultValue attributes on the matching properties, for example InsuredValue "0.00",
			// TotalCustomsValue "0.00" and Timeout 60. This matters because designer serialization
			// skips a property whose value equals its DefaultValue, so changing one side without
			// the other changes what gets saved. An EngineException from any setter is swallowed:
			// construction continues, but every setter after the failing one is skipped.
			try {
				syncRoot_ = new object();
				control_ = new FreightShipEngine(this, syncRoot_);
				control_.SetBrokerType(0);
				control_.SetCarrierType(1);
				control_.SetCODLabelFile("");
				control_.SetCODTotalAmount("");
				control_.SetCODType(0);
				control_.SetCompanyCloseTime("");
				control_.SetDropoffType(0);
				control_.SetHoldAtLocationPhone("");
				control_.SetInsuredValue("0.00");
				control_.SetControlledExportType(0);
				control_.SetEntryNumber("");
				control_.SetForeignTradeZoneCode("");
				control_.SetLicenseNumberExpiration("");
				control_.SetLabelImageType(0);
				control_.SetLocation("");
				control_.SetPackageLocation(0);
				control_.SetPickupPaymentType(0);
				control_.SetRequestedETDDocuments(0);
				((FedExShipRequest)control_).SetShipDate("");
				control_.AddSpecialServiceFlag(0L);
				control_.SetTimeout(60);
				control_.SetTotalCustomsValue("0.00");
				control_.SetApiVersion("1.0");
				control_.SetTrailerSize(0);
				control_.SetTruckType(0);
			} catch(EngineException) {
			}

			// Licensing takes the first branch that applies. A passing LicenseChecker, or an
			// explicit runtime key that validates, marks the instance as licensed at once. The
			// web-request branch validates through an embedded license context but never sets
			// rtk_pass. Every other case goes through LicenseManager.Validate and keeps the
			// License it returns.
			if (LicenseChecker.Check()) {
				rtk_pass = true;
			} else if (rtk != null) {
				// Stored before validation, so RuntimeLicense reports it and later deferred checks
				// use it. If Validate throws, the exception leaves the constructor before rtk_pass
				// is set.
				this.rtk = rtk;
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			} else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				// LicenseManager.CurrentContext is process-wide, so swapping it is serialized by
				// locking on the LicenseManager type. Without the lock, two controls built at the
				// same time on different threads could restore each other's saved context.
				lock (typeof(LicenseManager)) {
					// The previous context is captured so the finally block can put it back
					// whatever happens during validation.
					LicenseContext savedContext = LicenseManager.CurrentContext;
					try {
						try {
							// An EmbeddedLicenseContext is swapped in for the duration of the
							// check, and LockContext stops other code from replacing it while
							// Validate runs.
							LicenseManager.CurrentContext = new EmbeddedLicenseContext();
							LicenseManager.LockContext(licenseManagerLock);
							// Any failure here, including a LicenseException, is swallowed.
							// rtk_pass stays false, so the first public method call performs the
							// check with rtk, which is null in this branch.
							LicenseManager.Validate(typeof(Fedexfreightship), this);
						} catch(Exception) {
						}
					} finally {
						// Unlocking must come before restoring, because LicenseManager refuses to
						// change CurrentContext while the context is locked. Swapping these two
						// lines would throw from the finally block and leave the embedded context
						// in place.
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = savedContext;
					}
				}
			} else {
				// LicenseManager.Validate throws LicenseException when it finds no valid license,
				// so in this branch an unlicensed construction fails outright. The returned
				// License is kept so MyDispose can release it.
				license_ = LicenseManager.Validate(typeof(Fedexfreightship), this);
			}
		}

		/// <summary>
		/// Releases the license first and clears the field, so a repeated call does not dispose
		/// that license twice. The engine is disposed afterwards.
		/// </summary>
		private void MyDispose() {
			if (license_ != null) {
				license_.Dispose();
				license_ = null;
			}
			if (control_ != null) control_.Dispose();
		}

		/// <summary>Information about the component.
		/// </summary>
		[Editor(typeof(AboutFedexfreightshipTypeEditor), typeof(UITypeEditor))]
		[Description("Information about the component. Click to visit the product web page.")]
		[ParenthesizePropertyName(true)]
		[DefaultValue("Shipping Integrator V5 - www.vendor.example")]
		public string About {
			// Returns a fixed product string no matter what was assigned.
			get {
				return "Shipping Integrator V5 [Build 5512]";
			}
			// The setter is empty: assignments, including ones replayed from saved markup, are
			// accepted and discarded, so the value never changes.
			set {
			}
		}

		/// <summary>Occurs when information about errors during data delivery is available.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			// MethodImplOptions.Synchronized on an instance accessor locks the instance.
			// Concurrent subscribe and unsubscribe calls therefore cannot lose an update to the
			// combined delegate in on_error_delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				on_error_delegate += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				on_error_delegate -= value;
			}
		}

		/// <summary>Notification returned by the server upon successful request (if applicable).
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification {
			// Uses the same instance lock as OnError, applied to on_notification_delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				on_notification_delegate += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				on_notification_delegate -= value;
			}
		}

		/// <summary>Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			// Uses the same instance-locked add and remove as the other events, over
			// on_ssl_server_authentication_delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				on_ssl_server_authentication_delegate += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				on_ssl_server_authentication_delegate -= value;
			}
		}

		/// <summary>Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			// Uses the same instance-locked add and remove, over on_ssl_status_delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				on_ssl_status_delegate += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				on_ssl_status_delegate -= value;
			}
		}

		/// <summary>
		/// Hidden from property grids and never serialized, because a lock object has no meaningful
		/// saved form.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description ("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get { 
				return control_.GetSyncRoot();
			}
			set { 
				// Replaces the engine's object only; syncRoot_ keeps the object created in the
				// constructor.
				control_.SetSyncRoot(value);
			}
		}

		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLAcceptServerCert {
			// Read path shared by the object-valued properties. A new public wrapper (here a
			// Certificate) is built around the engine's data object on each read, and an absent
			// value stays null instead of becoming an empty wrapper.
			get {
				try {
					CertificateData ret = control_.GetSSLAcceptServerCert();
					return ret != null ? new Certificate(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			// Write path shared by the object-valued properties. A null value reaches the engine
			// as null; otherwise Unwrap hands over the underlying data object. Engine errors
			// become InShipFedexfreightshipException.
			set {
				try {
					control_.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		/// <summary>
		/// The designer calls this through the ShouldSerialize naming convention, and the
		/// certificate is saved only when one is set. Because the check goes through the getter, an
		/// engine error surfaces as an exception during serialization.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return this.SSLAcceptServerCert != null;
		}	
	
		/// <summary>The certificate to be used during SSL negotiation.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLCert {
			get {
				try {
					CertificateData ret = control_.GetSSLCert();
					return ret != null ? new Certificate(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetSSLCert(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return this.SSLCert != null;
		}	
	
		/// <summary>The server certificate for the last established connection.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert {
			// There is no setter, so only the engine supplies this value.
			get {
				try {
					CertificateData ret = control_.GetSSLServerCert();
					return ret != null ? new Certificate(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		/// <summary>
		/// Always returns false, so the server certificate is never written into saved markup, even
		/// when one is present.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}	

		/// <summary>Identifies the person the pickup was approved by.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the person the pickup was approved by.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ContactDetail ApprovedBy {
			get {
				try {
					// The engine stores contacts as Address2 objects, and each read builds a new
					// ContactDetail around the one it returns.
					Address2 ret = control_.GetApprovedBy();
					return ret != null ? new ContactDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetApprovedBy(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeApprovedBy() {
			return this.ApprovedBy != null;
		}	
	
		/// <summary>Identifies the broker's address.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the broker's address.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail BrokerAddress {
			get {
				try {
					// The getter reads the broker address through the HandlerBase cast, while the
					// setter calls the engine member directly.
					AddressData ret = ((HandlerBase)control_).GetBrokerAddress();
					return ret != null ? new AddressDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetBrokerAddress(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeBrokerAddress() {
			return this.BrokerAddress != null;
		}	
	
		/// <summary>Identifies the broker's contact info.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the broker's contact info.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ContactDetail BrokerContact {
			get {
				try {
					Address2 ret = ((HandlerBase)control_).GetBrokerContact();
					return ret != null ? new ContactDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetBrokerContact(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeBrokerContact() {
			return this.BrokerContact != null;
		}	
	
		/// <summary>Contains the collection of commercial Invoice (CI) details.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Contains the collection of commercial Invoice (CI) details.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public CommercialInvoiceDetail CommercialInvoice {
			get {
				try {
					// The engine holds the commercial invoice as a RateQuote object, which
					// CommercialInvoiceDetail wraps.
					RateQuote ret = control_.GetCommercialInvoice();
					return ret != null ? new CommercialInvoiceDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetCommercialInvoice(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCommercialInvoice() {
			return this.CommercialInvoice != null;
		}	
	
		/// <summary>Collection of commodity line items in the fright shipment.
		/// </summary>
		[Browsable(false)]
		[Category("FedExFreightShip")]
		[Description("Collection of commodity line items in the fright shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public FreightCommodityDetailList Commodities {
			// Collections have no setter. A new FreightCommodityDetailList is built around the
			// engine's collection on every read. Errors here surface as the general
			// InShipException rather than the component-specific type that the scalar properties
			// throw.
			get {
				try {
					return new FreightCommodityDetailList(control_.GetCommodities(), false);
				} catch(EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>Identifies how payment of duties for the shipment will be made.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies how payment of duties for the shipment will be made.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PayorDetail DutiesPayor {
			get {
				try {
					// DutiesPayor and Payor both use the engine's PostalAddress type, wrapped as
					// PayorDetail.
					PostalAddress ret = control_.GetDutiesPayor();
					return ret != null ? new PayorDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetDutiesPayor(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeDutiesPayor() {
			return this.DutiesPayor != null;
		}	
	
		/// <summary>Login information for FedEx.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Login information for FedEx.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public FedExAccount FedExAccount {
			get {
				try {
					// The account is read through the FedExShipRequest cast of the engine, which
					// holds it as a ShipmentRecord.
					ShipmentRecord ret = ((FedExShipRequest)control_).GetClientAccount();
					return ret != null ? new FedExAccount(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetClientAccount(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFedExAccount() {
			return this.FedExAccount != null;
		}	
	
		/// <summary>A set of properties related to firewall access.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("A set of properties related to firewall access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Firewall Firewall {
			get {
				try {
					FirewallData ret = control_.GetFirewall();
					return ret != null ? new Firewall(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetFirewall(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}	
	
		/// <summary>Identifies the freight guarantee details.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the freight guarantee details.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public FreightGuaranteeDetail FreightGuarantee {
			get {
				try {
					// FreightGuaranteeDetail wraps the engine's TrackingOption object.
					TrackingOption ret = control_.GetFreightGuarantee();
					return ret != null ? new FreightGuaranteeDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetFreightGuarantee(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFreightGuarantee() {
			return this.FreightGuarantee != null;
		}	
	
		/// <summary>Identifies the FedEx location where you want to have your shipment held for pickup.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the FedEx location where you want to have your shipment held for pickup.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail HoldAtLocation {
			get {
				try {
					AddressData ret = control_.GetHoldAtLocation();
					return ret != null ? new AddressDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetHoldAtLocation(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeHoldAtLocation() {
			return this.HoldAtLocation != null;
		}	
	
		/// <summary>The contact information for shipment when the Hold At Location service is used.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The contact information for shipment when the Hold At Location service is used.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ContactDetail HoldAtLocationContact {
			get {
				try {
					Address2 ret = control_.GetHoldAtLocationContact();
					return ret != null ? new ContactDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetHoldAtLocationContact(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeHoldAtLocationContact() {
			return this.HoldAtLocationContact != null;
		}	
	
		/// <summary>Collection of recipients to get notified.
		/// </summary>
		[Browsable(false)]
		[Category("FedExFreightShip")]
		[Description("Collection of recipients to get notified.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public NotifyDetailList Notify {
			get {
				try {
					// Uses the same per-read wrapping as Commodities, over the engine's
					// notification list; failures surface as InShipException.
					return new NotifyDetailList(((HandlerBase)control_).GetNotify(), false);
				} catch(EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>A collection of packages contained in the shipment.
		/// </summary>
		[Browsable(false)]
		[Category("FedExFreightShip")]
		[Description("A collection of packages contained in the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PackageDetailList Packages {
			get {
				try {
					// Uses the same per-read wrapping, over the engine's package list reached
					// through HandlerBase.
					return new PackageDetailList(((HandlerBase)control_).GetPackageList(), false);
				} catch(EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>Identifies the payor of transportation charges for the requested shipment.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the payor of transportation charges for the requested shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PayorDetail Payor {
			get {
				try {
					PostalAddress ret = ((HandlerBase)control_).GetPayor();
					return ret != null ? new PayorDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetPayor(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializePayor() {
			return this.Payor != null;
		}	
	
		/// <summary>A set of properties related to proxy access.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("A set of properties related to proxy access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Proxy Proxy {
			get {
				try {
					ProxyEntry ret = control_.GetProxy();
					return ret != null ? new Proxy(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetProxy(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return this.Proxy != null;
		}	
	
		/// <summary>Identifies the recipient's address.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the recipient's address.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail RecipientAddress {
			get {
				try {
					AddressData ret = ((HandlerBase)control_).GetRecipientAddress();
					return ret != null ? new AddressDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetRecipientAddress(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return this.RecipientAddress != null;
		}	
	
		/// <summary>Identifies the recipient's contact info.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the recipient's contact info.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ContactDetail RecipientContact {
			get {
				try {
					Address2 ret = ((HandlerBase)control_).GetRecipientContact();
					return ret != null ? new ContactDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetRecipientContact(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientContact() {
			return this.RecipientContact != null;
		}	
	
		/// <summary>Identifies the return address to be printed on the label.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the return address to be printed on the label.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail ReturnAddress {
			get {
				try {
					AddressData ret = ((HandlerBase)control_).GetReturnAddress();
					return ret != null ? new AddressDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetReturnAddress(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReturnAddress() {
			return this.ReturnAddress != null;
		}	
	
		/// <summary>Identifies the return contact info to be printed on the label.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the return contact info to be printed on the label.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ContactDetail ReturnContact {
			get {
				try {
					Address2 ret = ((HandlerBase)control_).GetReturnContact();
					return ret != null ? new ContactDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetReturnContact(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReturnContact() {
			return this.ReturnContact != null;
		}	
	
		/// <summary>Identifies the sender's address.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the sender's address.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail SenderAddress {
			get {
				try {
					AddressData ret = ((HandlerBase)control_).GetSenderAddress();
					return ret != null ? new AddressDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetSenderAddress(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {
			return this.SenderAddress != null;
		}	
	
		/// <summary>Identifies the sender's contact info.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the sender's contact info.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ContactDetail SenderContact {
			get {
				try {
					Address2 ret = ((HandlerBase)control_).GetSenderContact();
					return ret != null ? new ContactDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetSenderContact(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderContact() {
			return this.SenderContact != null;
		}	
	
		/// <summary>The shipment info for the freight shipment.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The shipment info for the freight shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public FreightShipmentDetail ShipmentInfo {
			get {
				try {
					// The engine keeps the shipment information as a TrackingRecord, which
					// FreightShipmentDetail wraps.
					TrackingRecord ret = control_.GetShipmentInfo();
					return ret != null ? new FreightShipmentDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetShipmentInfo(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeShipmentInfo() {
			return this.ShipmentInfo != null;
		}	

		/// <summary>Identifies the person who submitted the pickup request.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the person who submitted the pickup request.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ContactDetail SubmittedBy {
			get {
				try {
					Address2 ret = control_.GetSubmittedBy();
					return ret != null ? new ContactDetail(ret) : null;
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetSubmittedBy(value != null ? value.Unwrap() : null);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSubmittedBy() {
			return this.SubmittedBy != null;
		}	
	
		/// <summary>Collection of documents to be uploaded to FedEx.
		/// </summary>
		[Browsable(false)]
		[Category("FedExFreightShip")]
		[Description("Collection of documents to be uploaded to FedEx.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UploadDocumentDetailList UploadDocumentDetails {
			get {
				try {
					// Uses the same per-read wrapping as the other collections, with failures
					// surfacing as InShipException.
					return new UploadDocumentDetailList(((HandlerBase)control_).GetUploadDocumentDetails(), false);
				} catch(EngineException e) {
					throw new InShipException(e);
				}
			}
		}

		/// <summary>Identifies the type of brokerage.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the type of brokerage.")]
		[DefaultValue(FedexfreightshipBrokerTypes.btUnassigned)]
		public FedexfreightshipBrokerTypes BrokerType {
			// Enum properties cast straight between the public enum and the engine's int, with no
			// range check. An engine value with no matching enum member comes back as an undefined
			// enum value, and the setter passes any cast int on to the engine.
			get {
				try {
					return (FedexfreightshipBrokerTypes) control_.GetBrokerType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetBrokerType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The carrier type.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The carrier type.")]
		[DefaultValue(FedexfreightshipCarrierTypes.ctFDXE)]
		public FedexfreightshipCarrierTypes CarrierType {
			get {
				try {
					return (FedexfreightshipCarrierTypes) control_.GetCarrierType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetCarrierType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The label that is returned.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The label that is returned.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string CODLabel {
			// Read-only output: it has no setter, is hidden from serialization and is supplied
			// only by the engine.
			get {
				try {
					return control_.GetCODLabel();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The file the COD label should be written to.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The file the COD label should be written to.")]
		[DefaultValue("")]
		public string CODLabelFile {
			get {
				try {
					return control_.GetCODLabelFile();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetCODLabelFile(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The total amount to be collected on delivery.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The total amount to be collected on delivery.")]
		[DefaultValue("")]
		public string CODTotalAmount {
			// Amounts are kept as strings and passed to the engine without parsing. This one
			// starts as an empty string rather than "0.00", matching its DefaultValue.
			get {
				try {
					return control_.GetCODTotalAmount();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetCODTotalAmount(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Contains the tracking number for the COD return shipment.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Contains the tracking number for the COD return shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string CODTrackingNumber {
			get {
				try {
					// Read-only engine output, handled the same way as CODLabel.
					return control_.GetCODTrackingNumber();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>COD type.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("COD type.")]
		[DefaultValue(FedexfreightshipCODTypes.codtAny)]
		public FedexfreightshipCODTypes CODType {
			get {
				try {
					return (FedexfreightshipCODTypes) control_.GetCODType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetCODType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The time your company closes.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The time your company closes.")]
		[DefaultValue("")]
		public string CompanyCloseTime {
			get {
				try {
					return control_.GetCompanyCloseTime();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetCompanyCloseTime(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Date on which shipment is expected to be delivered.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Date on which shipment is expected to be delivered.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string DeliveryDate {
			get {
				try {
					// Read-only engine output with no setter.
					return control_.GetDeliveryDate();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Identifies the method by which the package is to be tendered to FedEx.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Identifies the method by which the package is to be tendered to FedEx.")]
		[DefaultValue(FedexfreightshipDropoffTypes.dtRegularPickup)]
		public FedexfreightshipDropoffTypes DropoffType {
			get {
				try {
					return (FedexfreightshipDropoffTypes) control_.GetDropoffType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetDropoffType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Phone number of the FedEx location where the shipment will be hold at.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Phone number of the FedEx location where the shipment will be hold at.")]
		[DefaultValue("")]
		public string HoldAtLocationPhone {
			get {
				try {
					return control_.GetHoldAtLocationPhone();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetHoldAtLocationPhone(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Total insured amount.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Total insured amount.")]
		[DefaultValue("0.00")]
		public string InsuredValue {
			get {
				try {
					// Starts as "0.00" from the constructor, matching the DefaultValue above it.
					return control_.GetInsuredValue();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetInsuredValue(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The controlled export type.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The controlled export type.")]
		[DefaultValue(FedexfreightshipIntlExportControlledExportTypes.cetDEA036)]
		public FedexfreightshipIntlExportControlledExportTypes IntlExportControlledExportType {
			get {
				try {
					// The public name carries an IntlExport prefix but the engine accessor uses
					// the plain name. The entry number, foreign trade zone code and license
					// expiration properties below follow the same pattern.
					return (FedexfreightshipIntlExportControlledExportTypes) control_.GetControlledExportType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetControlledExportType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The entry number for the controlled export.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The entry number for the controlled export.")]
		[DefaultValue("")]
		public string IntlExportEntryNumber {
			get {
				try {
					return control_.GetEntryNumber();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetEntryNumber(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The foreign trade zone code.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The foreign trade zone code.")]
		[DefaultValue("")]
		public string IntlExportForeignTradeZoneCode {
			get {
				try {
					return control_.GetForeignTradeZoneCode();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetForeignTradeZoneCode(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The license or permit number expiration date.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The license or permit number expiration date.")]
		[DefaultValue("")]
		public string IntlExportLicenseNumberExpiration {
			get {
				try {
					return control_.GetLicenseNumberExpiration();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetLicenseNumberExpiration(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Type of image or printer commands the label is to be formatted in.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Type of image or printer commands the label is to be formatted in.")]
		[DefaultValue(FedexfreightshipLabelImageTypes.fitPDF)]
		public FedexfreightshipLabelImageTypes LabelImageType {
			get {
				try {
					return (FedexfreightshipLabelImageTypes) control_.GetLabelImageType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetLabelImageType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The FedEx location identifier that received the express dispatch request.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The FedEx location identifier that received the express dispatch request.")]
		[DefaultValue("")]
		public string Location {
			get {
				try {
					return control_.GetLocation();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetLocation(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Tracking number assigned to the whole MPS shipment.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Tracking number assigned to the whole MPS shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string MasterTrackingNumber {
			get {
				try {
					// Read-only engine output, hidden from serialization.
					return control_.GetMasterTrackingNumber();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The location of pickup.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The location of pickup.")]
		[DefaultValue(FedexfreightshipPackageLocations.plNone)]
		public FedexfreightshipPackageLocations PackageLocation {
			get {
				try {
					return (FedexfreightshipPackageLocations) control_.GetPackageLocation();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetPackageLocation((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The payment type for the pickup.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The payment type for the pickup.")]
		[DefaultValue(FedexfreightshipPickupPaymentTypes.pptSender)]
		public FedexfreightshipPickupPaymentTypes PickupPaymentType {
			get {
				try {
					return (FedexfreightshipPickupPaymentTypes) control_.GetPickupPaymentType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetPickupPaymentType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Specifies which document type to request from FedEx as an Electronic Trade Document.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Specifies which document type to request from FedEx as an Electronic Trade Document.")]
		[DefaultValue(0)]
		public int RequestedETDDocuments {
			get {
				try {
					// A plain int rather than an enum. The constructor starts it at 0, matching
					// DefaultValue(0).
					return control_.GetRequestedETDDocuments();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetRequestedETDDocuments(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Identifies the FedEx domestic service to use in a ship request.
		/// </summary>
		[Browsable(false)]
		[Category("FedExFreightShip")]
		[Description("Identifies the FedEx domestic service to use in a ship request.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(ServiceTypes.stUnspecified)]
		public ServiceTypes ServiceType {
			get {
				try {
					// Hidden from both the grid and serialization. Unlike most settable
					// properties, the constructor gives it no initial value.
					return (ServiceTypes) control_.GetServiceType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetServiceType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The date on which the package will be tendered to FedEx.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The date on which the package will be tendered to FedEx.")]
		[DefaultValue("")]
		public string ShipDate {
			get {
				try {
					// Read and written through the FedExShipRequest cast of the engine, the same
					// one the constructor uses to set the date to an empty string.
					return ((FedExShipRequest)control_).GetShipDate();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					((FedExShipRequest)control_).SetShipDate(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Contains the collection of special services offered by FedEx.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Contains the collection of special services offered by FedEx.")]
		[DefaultValue(0L)]
		public long ShipmentSpecialServices {
			get {
				try {
					return ((FedExShipRequest)control_).GetSpecialServiceFlags();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.AddSpecialServiceFlag(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>A timeout for the component.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					// Read through the ITimeoutSettings cast of the engine. It starts at 60
					// because of the constructor.
					return ((ITimeoutSettings)control_).GetTimeout();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetTimeout(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Total customs value for the shipment.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Total customs value for the shipment.")]
		[DefaultValue("0.00")]
		public string TotalCustomsValue {
			get {
				try {
					// Starts as "0.00", matching its DefaultValue.
					return control_.GetTotalCustomsValue();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetTotalCustomsValue(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The total net charge applied to the whole shipment (specific to the AccountNumber ).
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The total net charge applied to the whole shipment (specific to the AccountNumber ).")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string TotalNetCharge {
			get {
				try {
					// Read-only engine output, hidden from serialization.
					return control_.GetTotalNetCharge();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Total shipment weight.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("Total shipment weight.")]
		[DefaultValue("1.0")]
		public string TotalWeight {
			get {
				try {
					return ((FedExShipRequest)control_).GetApiVersion();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetApiVersion(value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The trailer size.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The trailer size.")]
		[DefaultValue(FedexfreightshipTrailerSizes.ts28FT)]
		public FedexfreightshipTrailerSizes TrailerSize {
			get {
				try {
					return (FedexfreightshipTrailerSizes) control_.GetTrailerSize();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetTrailerSize((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Expected number of days in transit from pickup to delivery.
		/// </summary>
		[Browsable(false)]
		[Category("FedExFreightShip")]
		[Description("Expected number of days in transit from pickup to delivery.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string TransitTime {
			get {
				try {
					// Read-only engine output that is also hidden from the property grid.
					return control_.GetTransitTime();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>The type of truck.
		/// </summary>
		[Browsable(true)]
		[Category("FedExFreightShip")]
		[Description("The type of truck.")]
		[DefaultValue(FedexfreightshipTruckTypes.ttDropTrailerAgreement)]
		public FedexfreightshipTruckTypes TruckType {
			get {
				try {
					return (FedexfreightshipTruckTypes) control_.GetTruckType();
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
			set {
				try {
					control_.SetTruckType((int) value);
				} catch(EngineException e) {
					throw new InShipFedexfreightshipException(e);
				}
			}
		}

		/// <summary>Cancels the package specified in the TrackingNumber property.
		/// </summary>
		public void CancelPackage(string trackingNumber, int trackingIdType) {
			// Deferred license check shared by every method. It runs only while rtk_pass is false
			// and validates the stored rtk, which may be null. On success rtk_pass becomes true so
			// later calls skip the check; if Validate throws, the flag stays false and the next
			// call tries again.
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			// Engine failures are rethrown as InShipFedexfreightshipException, so methods and
			// scalar properties present one exception type.
			try {
				control_.CancelPackage(trackingNumber, trackingIdType);
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Cancels a pickup request.
		/// </summary>
		public string CancelPickup(string confirmationNumber, string reason) {
			// Same one-time license check as CancelPackage.
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Returns the string the engine produces for the cancellation.
				return control_.CancelPickup(confirmationNumber, reason);
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Cancels a shipment.
		/// </summary>
		public void CancelShipment(string masterTrackingNumber, int trackingIdType) {
			// Same one-time license check, followed by forwarding to the engine.
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				control_.CancelShipment(masterTrackingNumber, trackingIdType);
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			// "NodeID" is answered locally from ConfigDefaults, without reaching the engine or its
			// error translation. The match is exact and case-sensitive, so "nodeid" goes to the
			// engine like any other setting.
			if (configurationString == ("NodeID")) {
				return ConfigDefaults.GetNodeId();
			}
			try {
				// Every other configuration string goes to the engine unchanged.
				return control_.Config(configurationString);
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Captures the CSP build version and password.
		/// </summary>
		public void CSPVersionCapture() {
			// Same one-time license check before forwarding.
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				control_.CSPVersionCapture();
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Returns the specified package label.
		/// </summary>
		public void GetPackageLabel(int index) {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// No range check happens here; the index is passed to the engine as given.
				control_.GetPackageLabel(index);
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Returns the shipment label(s) for the labels available, detected or configured.
		/// </summary>
		public void GetShipmentLabels() {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Forwards to the engine after the license check; no result is returned here.
				control_.GetShipmentLabels();
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Checks for pickup availability.
		/// </summary>
		public void PickupAvailability() {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Forwards to the engine after the license check; any outcome is held by the
				// engine rather than returned.
				control_.PickupAvailability();
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Sends a reprint request for the documents associated with a previously shipped shipment and is passed in as a Master Tracking number.
		/// </summary>
		public void ReprintDocuments() {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Forwards to the engine after the license check.
				control_.ReprintDocuments();
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Resets the state of the component.
		/// </summary>
		/// <remarks>
		/// This method resets the component to its initial state.
		/// </remarks>
		public void Reset() {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Resets through the engine's ResetRequest only. This control's own state, meaning
				// event subscribers, rtk, rtk_pass and the license object, is left as it is.
				control_.ResetRequest();
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Schedules a pickup request.
		/// </summary>
		public string SchedulePickup() {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Returns the engine's result string for the scheduled pickup.
				return control_.SchedulePickup();
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}

		/// <summary>Sends an upload request to FedEx.
		/// </summary>
		public void UploadDocuments() {
			if (rtk_pass == false) {
				LicenseHelper.Validate(27, typeof(Fedexfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Forwards to the engine after the license check.
				control_.UploadDocuments();
			} catch(EngineException e) {
				throw new InShipFedexfreightshipException(e);
			}
		}


		/// <summary>
		/// Starts false and becomes true after the first successful validation, either in the
		/// constructor or in a method's deferred check. Nothing in this class sets it back to
		/// false.
		/// </summary>
		private bool rtk_pass = false;

		/// <summary>
		/// Hidden from the property grid but still serialized by the designer as content.
		/// </summary>
		[Category("FedExFreightShip")]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string RuntimeLicense {
			get {
				// A missing or empty key is derived on demand through LicenseHelper. The out value
				// it reports is ignored, and any exception is swallowed, so the getter never
				// throws and returns an empty string when derivation fails.
				if ((rtk == null) || (rtk.Length <= 0)) {
					try {
						int tmp0_out = 0; rtk = LicenseHelper.GetRuntimeKey(27, typeof(Fedexfreightship), ref tmp0_out);
					}
					catch (System.Exception) {
					}
				}
				// Null becomes "", so callers never receive null.
				return (rtk == null) ? "" : rtk;
			}
			set {
				// Null or empty assignments are ignored and the current key is kept.
				if ((value != null) && (value.Length > 0)) {
					rtk = value;
				}
				// Assigning "-" clears the key: the check above has already stored "-", and this
				// one replaces it with null, so the next read derives a key again. Changing the
				// key does not reset rtk_pass, so an instance that is already licensed is not
				// checked again.
				if (value == "-") {
					rtk = null;
				}
			}
		}

		/// <summary>Releases the resources of the Fedexfreightship component.
		/// </summary>
		public override void Dispose() {
			// base.Dispose runs in finally, so the Control's own cleanup happens even when
			// releasing the license or the engine throws.
			try {
				MyDispose();
			} finally {
				base.Dispose();
			}
		}

		protected override void Render(HtmlTextWriter output) {
			// Writes the placeholder only when there is no current HTTP request; during a real
			// request the control writes nothing.
			if (System.Web.HttpContext.Current == null) {
				output.Write(string.Format(aspxRenderTemplate, this, this.ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
			}
		}

		/// <summary>Event type for the <see cref="Fedexfreightship.OnError"/> event.</summary>
		public delegate void OnErrorHandler(object sender, FedexfreightshipErrorEventArgs e);

		/// <summary>Event type for the <see cref="Fedexfreightship.OnNotification"/> event.</summary>
		public delegate void OnNotificationHandler(object sender, FedexfreightshipNotificationEventArgs e);

		/// <summary>Event type for the <see cref="Fedexfreightship.OnSSLServerAuthentication"/> event.</summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, FedexfreightshipSSLServerAuthenticationEventArgs e);

		/// <summary>Event type for the <see cref="Fedexfreightship.OnSSLStatus"/> event.</summary>
		public delegate void OnSSLStatusHandler(object sender, FedexfreightshipSSLStatusEventArgs e);

		/// <summary>
		/// Subscriber lists behind the four events. Null means no subscribers, and each Fire method
		/// checks for that before building arguments.
		/// </summary>
		private OnErrorHandler on_error_delegate;
		private OnNotificationHandler on_notification_delegate;
		private OnSSLServerAuthenticationHandler on_ssl_server_authentication_delegate;
		private OnSSLStatusHandler on_ssl_status_delegate;

		/// <summary>Fires the <see cref="Fedexfreightship.OnError"/> event.</summary>
		/// <remarks>Refer to the <see cref="Fedexfreightship.OnError"/> event for information on when this event fires and how to use it.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// With no subscriber the call does nothing and no argument object is created.
			if (on_error_delegate != null) {
				FedexfreightshipErrorEventArgs e_args = new FedexfreightshipErrorEventArgs();
				// The engine's current charset is copied onto the arguments.
				e_args.Charset = control_.GetCharset();
				e_args._ErrorCode = errorCode;
				e_args._Description = description;
				try {
					on_error_delegate(this, e_args);
				} catch (System.Exception e_inner) {
					// A handler's exception is wrapped with code -1 and the message prefix, then
					// handed to the engine's ThrowCoreException. Unlike the other Fire methods,
					// this one does not raise OnError again for the failure, which would re-enter
					// the same handler.
					EngineException e = new EngineException(e_inner, -1, "External application error: " + e_inner.Message);
					control_.ThrowCoreException(e);
				}
			}
		}

		/// <summary>Fires the <see cref="Fedexfreightship.OnNotification"/> event.</summary>
		/// <remarks>Refer to the <see cref="Fedexfreightship.OnNotification"/> event for information on when this event fires and how to use it.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			// Builds the arguments only when someone is subscribed.
			if (on_notification_delegate != null) {
				FedexfreightshipNotificationEventArgs e_args = new FedexfreightshipNotificationEventArgs();
				e_args.Charset = control_.GetCharset();
				e_args._Message = message;
				try {
					on_notification_delegate(this, e_args);
				} catch (System.Exception e_inner) {
					// A failing notification handler is reported in two places. First OnError
					// fires with the wrapped code and description, if it has a subscriber; then
					// the exception goes to the engine through ThrowCoreException.
					EngineException e = new EngineException(e_inner, -1, "External application error: " + e_inner.Message);
					if (on_error_delegate != null) {
						FedexfreightshipErrorEventArgs e_v = new FedexfreightshipErrorEventArgs();
						e_v._ErrorCode = e.GetErrorCode();
						e_v._Description = e.GetDescription();
						// If the OnError handler throws here, that exception escapes directly and
						// ThrowCoreException is not reached.
						on_error_delegate(this, e_v);
					}
					control_.ThrowCoreException(e);
				}
			}
		}

		/// <summary>Fires the <see cref="Fedexfreightship.OnSSLServerAuthentication"/> event.</summary>
		/// <remarks>Refer to the <see cref="Fedexfreightship.OnSSLServerAuthentication"/> event for information on when this event fires and how to use it.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (on_ssl_server_authentication_delegate != null) {
				FedexfreightshipSSLServerAuthenticationEventArgs e_args = new FedexfreightshipSSLServerAuthenticationEventArgs();
				e_args.Charset = control_.GetCharset();
				e_args._CertEncodedB = certEncoded;
				e_args._CertSubject = certSubject;
				e_args._CertIssuer = certIssuer;
				e_args._Status = status;
				// accept is a one-element in/out array and must hold at least one element. Its
				// incoming value seeds the Accept flag the handler sees.
				e_args._Accept = accept[0];
				try {
					on_ssl_server_authentication_delegate(this, e_args);
				} catch (System.Exception e_inner) {
					EngineException e = new EngineException(e_inner, -1, "External application error: " + e_inner.Message);
					if (on_error_delegate != null) {
						FedexfreightshipErrorEventArgs e_v = new FedexfreightshipErrorEventArgs();
						e_v._ErrorCode = e.GetErrorCode();
						e_v._Description = e.GetDescription();
						on_error_delegate(this, e_v);
					}
					control_.ThrowCoreException(e);
				}
				// Copies the handler's decision back to the caller. Example: the engine passes
				// {false}, the handler sets Accept to true, and accept[0] becomes true. If the
				// handler throws, this copy happens only if ThrowCoreException returns instead of
				// throwing. With no subscriber, accept is left untouched.
				accept[0] = e_args._Accept;
			}
		}

		/// <summary>Fires the <see cref="Fedexfreightship.OnSSLStatus"/> event.</summary>
		/// <remarks>Refer to the <see cref="Fedexfreightship.OnSSLStatus"/> event for information on when this event fires and how to use it.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (on_ssl_status_delegate != null) {
				FedexfreightshipSSLStatusEventArgs e_args = new FedexfreightshipSSLStatusEventArgs();
				e_args.Charset = control_.GetCharset();
				e_args._Message = message;
				try {
					on_ssl_status_delegate(this, e_args);
				} catch (System.Exception e_inner) {
					// Handler failures are routed as in FireNotification: OnError first when it
					// has a subscriber, then ThrowCoreException.
					EngineException e = new EngineException(e_inner, -1, "External application error: " + e_inner.Message);
					if (on_error_delegate != null) {
						FedexfreightshipErrorEventArgs e_v = new FedexfreightshipErrorEventArgs();
						e_v._ErrorCode = e.GetErrorCode();
						e_v._Description = e.GetDescription();
						on_error_delegate(this, e_v);
					}
					control_.ThrowCoreException(e);
				}
			}
		}
	}
}
