using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Web.UI;

namespace nsoftware.InShip
{
	/// <summary>
	///   The Upstrack control allows developers to track UPS shipments.
	/// </summary>
	/// <remarks>
	///   <para>The Upstrack control allows developers to track UPS shipments. Given a Shipment ID or Reference Number used to uniquely identify a shipment by the shipper or customer, information about the status of the shipment can be obtained.</para>
	///   
	///   <para>The TrackEvents property may contain one or more instances of TrackDetail, depending on the kind and number of events that have occurred over the course of the shipping process. Each instance of TrackDetail provides a detailed description of a particular event. For the purposes of discussion, the "current event" refers to the event represented by the event at the current index into TrackEvents. The following properties reflect the attributes of the current event: PackageIndex, PackageMessage, and PackageSignedBy.</para>
	/// </remarks>
	[System.ComponentModel.DefaultEvent("OnSSLStatus")]
	[System.ComponentModel.LicenseProvider(typeof(UpstrackExtraValues))]
	public class Upstrack : System.Web.UI.Control, MimeCore.ITrackErrorNotifier, MimeCore.IComponentEvents
	{
		MimeCore.TrackingService obj
;
		object syncObj;
		private string rtk;
		
		private License lob;
		
		static object/*HttpContextBase*/ GetHttpContextBase ()
		{
			return System.Web.HttpContext.Current;
		}
		
		static object/*HttpContext*/ GetHttpContext ()
		{
			
			// Any exception while reading HttpContext.Current is treated as having no context,
			// which sends the constructor down the plain LicenseManager.Validate path.
			try {
				return GetHttpContextBase ();
			} catch {
				return null;
			}
		}
		public Upstrack () : this((IContainer)null, (string)null)
		{}
		
		public Upstrack (String rtk) : this((IContainer)null, rtk)
		{}
		
		public Upstrack (IContainer container) : this(container, (string)null)
		{}
		
		private bool rtk_pass = false;
		
		public Upstrack (IContainer container, String rtk)
		{
			// Registering with the container happens first, so the container can dispose the
			// control even if a later step throws.
			if (container != null)
				container.Add (this);

			// An EngineException during setup is swallowed. If the TrackingService constructor is
			// what throws, obj stays null, every property and method that uses obj then throws
			// NullReferenceException, and MyDispose skips it.
			try{
				syncObj = new object();
				// The component passes itself to the engine along with syncObj. This class
				// implements the notifier and event interfaces, so the Fire methods below can be
				// reached from the engine.
				obj = new MimeCore.TrackingService(this, syncObj);
				// These calls go through the same engine members as the setters for
				// IdentifierType, PackageIndex, ShipDateEnd, ShipDateStart, ShipperAccountNumber
				// and Timeout. The 60 passed to Z matches Timeout's DefaultValue(60).
				obj.GetRegionLabel(0);
obj.GetTypeLabel(0);
				obj.SetEndDate("");
				obj.SetBeginDate("");
				obj.SetShipperNumber("");
				obj.Z(60);
			}catch (MimeCore.EngineException) {
			}

			// When v() returns true, the key and LicenseManager steps below are skipped and the
			// instance counts as already checked.
			if (MimeCore.LicenseChecker.v()) {
				rtk_pass = true;
			}else{

			// An explicit runtime key is stored for RuntimeLicense, registered through G, and
			// marks the instance as checked. No LicenseManager validation runs on this path.
			if (rtk != null) {
					this.rtk = rtk;
					MimeCore.LicenseHelper.G (34, typeof(Upstrack), rtk);
					rtk_pass = true;
				}else{

				if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {

					// In a web request at runtime, validation runs against
					// MimeCore.EmbeddedLicenseContext and not the current context. Locking on
					// typeof(LicenseManager) and calling LockContext keeps other threads and other
					// code from changing CurrentContext while it is swapped. The finally block
					// always unlocks and restores the previous context, even when Validate throws.
					lock (typeof(System.ComponentModel.LicenseManager)){
						LicenseContext old = LicenseManager.CurrentContext;
						try{
							LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext ();
							LicenseManager.LockContext (licenseManagerLock);
							LicenseManager.Validate(typeof(Upstrack), this);
						}catch (Exception) {
						}finally{
							LicenseManager.UnlockContext (licenseManagerLock);
							LicenseManager.CurrentContext = old;
						}
					}
				}else{
					// Outside a web request, or at design time, LicenseManager.Validate throws
					// LicenseException when no valid license is found, and the constructor fails.
					// The returned License is kept in lob so MyDispose can release it.
					lob = LicenseManager.Validate(typeof(Upstrack), this);
				}
			}
			}
		}

		/// <summary>
		/// lob is set to null after disposal, so a second Dispose does not release the license
		/// twice. obj is not cleared, so obj.Dispose runs again on each call.
		/// </summary>
		private void MyDispose ()
		{
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null)
				obj.Dispose();
		}
		
		/// <summary>
		///   Runtime license key (derived automatically from the development license).
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string RuntimeLicense {
			// A non-empty cached key is returned as is. Otherwise it is derived once through E,
			// and the result is cached in rtk for later reads. The stat output is ignored and
			// failures are swallowed, so the getter returns "" and never throws.
			get {
				if (rtk != null && rtk.Length > 0)
					return rtk;
				try {
					int stat = 0;
					rtk = MimeCore.LicenseHelper.E(34, typeof(Upstrack), ref stat);
				} catch (Exception) {}
				return (rtk == null ? "" : rtk);
			}
			// A null or empty value leaves the key unchanged. "-" is first stored and then cleared
			// to null, so the next read derives the key again. For example, setting "" keeps the
			// old key, while setting "-" forgets it.
			set {
				if (value != null && value.Length > 0)
					rtk = value;
				if (value == "-")
					rtk = null;
			}
		}
		
		/// <summary>
		///   Disposes of the component, releasing resources back to the system.
		/// </summary>
		public override void Dispose()
		{
			// base.Dispose runs even when releasing the license or the engine throws.
			try {
				MyDispose();
			} finally{
				base.Dispose();
			}
		}

        protected override void Render(HtmlTextWriter output)
        {
            // Output is written only when there is no HttpContext, which is the designer case. At
            // runtime the control renders nothing.
            if (System.Web.HttpContext.Current == null) // running in visual editor (blocked during runtime)
            {
				output.Write(String.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
            }
        }
		
		#region Events
		
		#region OnError
		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, UpstrackErrorEventArgs e);
		#endregion

		#region OnNotification

		/// <summary>
		///   Notification returned by the server upon successful request (if applicable).
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification;
		public delegate void OnNotificationHandler(object sender, UpstrackNotificationEventArgs e);
		#endregion


		#region OnSSLServerAuthentication
		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, UpstrackSSLServerAuthenticationEventArgs e);
		#endregion

		#region OnSSLStatus

		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, UpstrackSSLStatusEventArgs e);
		#endregion


		#region Custom Editor Support
		
		/// <summary>
		///   Information about the component. Click to visit the product web page.
		/// </summary>
		[ParenthesizePropertyName(true)]
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("Shipping Integrator V5 - www.vendor.example")]
		[Editor(typeof(AboutUpstrackTypeEditor), typeof(UITypeEditor))]
		public string About {
			get { return "Shipping Integrator V5 [Build 5512]"; }
			// The value is ignored. The setter exists only so the designer can show the About
			// editor.
			set {}
		}
		#endregion
		#endregion

		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
			// Both the getter and setter go to the engine. The getter does not return syncObj
			// directly, and a value that is set replaces what the engine uses.
			get {return obj.y();}
			set {obj.A(value);}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// Charset is taken from the engine on every raise. An exception from a handler is
			// wrapped with code -1 and handed to obj.w, not rethrown here. OnError is not raised
			// again for its own failure.
			if (OnError != null) {
				UpstrackErrorEventArgs e = new UpstrackErrorEventArgs();
e.Charset = obj.b();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (Exception ex) {
					MimeCore.EngineException runtimeException_ = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					obj.w(runtimeException_);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(String message) {
			if (OnNotification != null) {
				UpstrackNotificationEventArgs e = new UpstrackNotificationEventArgs();
e.Charset = obj.b();
				
				e._Message = message;
				try {
					OnNotification(this, e);
				} catch (Exception ex) {
					MimeCore.EngineException runtimeException_ = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
		// A handler failure is also reported through OnError with the wrapped code and description
		// before it goes to obj.w. An exception thrown by OnError at this point is not caught, so
		// obj.w is then not reached.
		if (OnError != null) {
						UpstrackErrorEventArgs e_ = new UpstrackErrorEventArgs();
						e_._ErrorCode = runtimeException_.v();
						e_._Description = runtimeException_.y();
						OnError(this, e_);
					}
					obj.w(runtimeException_);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				UpstrackSSLServerAuthenticationEventArgs e = new UpstrackSSLServerAuthenticationEventArgs();
e.Charset = obj.b();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				} catch (Exception ex) {
					MimeCore.EngineException runtimeException_ = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
		if (OnError != null) {
						UpstrackErrorEventArgs e_ = new UpstrackErrorEventArgs();
						e_._ErrorCode = runtimeException_.v();
						e_._Description = runtimeException_.y();
						OnError(this, e_);
					}
					obj.w(runtimeException_);
				}
				// Whatever value the handlers left in Accept is written back.
				accept[0] = e._Accept;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(String message) {
			if (OnSSLStatus != null) {
				UpstrackSSLStatusEventArgs e = new UpstrackSSLStatusEventArgs();
e.Charset = obj.b();
				
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (Exception ex) {
					MimeCore.EngineException runtimeException_ = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
		if (OnError != null) {
						UpstrackErrorEventArgs e_ = new UpstrackErrorEventArgs();
						e_._ErrorCode = runtimeException_.v();
						e_._Description = runtimeException_.y();
						OnError(this, e_);
					}
					obj.w(runtimeException_);
				}
			}
		}
		/// <summary>
		///   A set of properties related to firewall access.
		/// </summary>
		[Browsable(true)]
		[Category("UPSTrack")]
		[Description("A set of properties related to firewall access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Firewall Firewall {
			get {
				try {
					// Each read wraps the engine data in a new Firewall, so two reads return
					// different objects. Null from the engine gives null.
					MimeCore.FirewallData val = obj.Mw();
					return (val == null) ? null : new Firewall(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.Mw(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return !(this.Firewall == null);
		}
		/// <summary>
		///   A set of properties related to proxy access.
		/// </summary>
		[Browsable(true)]
		[Category("UPSTrack")]
		[Description("A set of properties related to proxy access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Proxy Proxy {
			get {
				try {
					MimeCore.ProxyEntry val = obj.LO();
					return (val == null) ? null : new Proxy(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.Fx(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return !(this.Proxy == null);
		}
		/// <summary>
		///   Identifies the recipient's address.
		/// </summary>
		[Browsable(true)]
		[Category("UPSTrack")]
		[Description("Identifies the recipient's address.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail RecipientAddress {
			get {
				try {
					MimeCore.AddressData val = ((MimeCore.UpsRequest)(obj)).GetShipToAddress();
					return (val == null) ? null : new AddressDetail(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.SetShipToAddress(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return !(RecipientAddress == null);
		}
		/// <summary>
		///   Identifies the sender's address from which the shipment is originating.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[Category("UPSTrack")]
		[Description("Identifies the sender's address from which the shipment is originating.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AddressDetail SenderAddress {
			get {
				try {
					MimeCore.AddressData val = ((MimeCore.UpsRequest)(obj)).GetShipFromAddress();
					return (val == null) ? null : new AddressDetail(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress () {
			return false;
		}

		/// <summary>
		///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Browsable(true)]
		[Category("UPSTrack")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					MimeCore.CertificateData val = obj.MT();
					return (val == null) ? null : new Certificate(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.Mj(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return !(SSLAcceptServerCert == null);
		}
		/// <summary>
		///   The certificate to be used during SSL negotiation.
		/// </summary>
		[Browsable(true)]
		[Category("UPSTrack")]
		[Description("The certificate to be used during SSL negotiation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public Certificate SSLCert {
			get {
				try {
					MimeCore.CertificateData val = obj.ME();
					return (val == null) ? null : new Certificate(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.MC(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return !(SSLCert == null);
		}
		/// <summary>
		///   The server certificate for the last established connection.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[Category("UPSTrack")]
		[Description("The server certificate for the last established connection.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert {
			get {
				try {
					MimeCore.CertificateData val = obj.MA();
					return (val == null) ? null : new Certificate(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert () {
			return false;
		}

		/// <summary>
		///   Collection of tracking details for all scanning events that occur during the shipping process (corresponding to the <c>PackageIndex</c>).
		/// </summary>
		[Browsable(false)]
		[Category("UPSTrack")]
		[Description("Collection of tracking details for all scanning events that occur during the shipping process (corresponding to the PackageIndex ).")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]	
		public TrackDetailList TrackEvents {
			get {
				try {
					// A new list is built over the engine's packages on each read. Failures here
					// surface as InShipException, not InShipUpstrackException.
					return new TrackDetailList(obj.GetPackages(), true);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipException(runtimeException_);
				}
			}
		}

		/// <summary>
		///   Login information for UPS.
		/// </summary>
		[Browsable(true)]
		[Category("UPSTrack")]
		[Description("Login information for UPS.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UPSAccount UPSAccount {
			get {
				try {
					MimeCore.CookieEntry val = ((MimeCore.UpsRequest)(obj)).GetCredentials();
					return (val == null) ? null : new UPSAccount(val); 
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.SetCredentials(value != null ? value.Unwrap() : null);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeUPSAccount() {
			return !(this.UPSAccount == null);
		}
		/// <summary>
		///   Type of shipment identifier by which the shipment is to be tracked.
		/// </summary>
		/// <remarks>
		/// <p class="FieldName">Possible values are:</p><ul class="fv"><li><c>uitPackageTrackingNumber(2109)</c> - (default) Tracking number assigned to a single package by UPS.</li>
		/// <li><c>uitEncryptedShipperAndRecipientInfo(2101)</c> - Encrypted shipper and recipient information (generated by UPS on behalf of a customer).</li>
		/// <li><c>uitMasterTrackingNumber(2105)</c> - UPS tracking number of the first package in a shipment.</li>
		/// </ul>
		/// </remarks>
		[Browsable(true)]
		[Category("UPSTrack")]
		[Description("Type of shipment identifier by which the shipment is to be tracked.")]
		[DefaultValue(UpstrackIdentifierTypes.uitPackageTrackingNumber)]	
		public UpstrackIdentifierTypes IdentifierType {
			get {
				try {
					// The int from the engine is cast without a range check, so a number that is
					// not a named UpstrackIdentifierTypes value still comes back as that number.
					return (UpstrackIdentifierTypes)(obj.GetBillToAddress());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.GetRegionLabel((int)value);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   UPS-assigned tracking number assigned to the whole shipment <see cref="IdentifierType">IdentifierType</see>.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("UPS-assigned tracking number assigned to the whole shipment .")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string MasterTrackingNumber {
			get {
				try {
					return (obj.GetShipFromAddress());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		/// <summary>
		///   The number of packages returned for a given shipment id or reference number <see cref="IdentifierType">IdentifierType</see>.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue(0)]
		[Category("UPSTrack")]
		[Description("The number of packages returned for a given shipment id or reference number .")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int PackageCount {
			get {
				try {
					return (obj.GetShipToAddress());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		/// <summary>
		///   The package index in a shipment returned for a given shipment id or reference number <see cref="IdentifierType">IdentifierType</see>.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(0)]
		[Category("UPSTrack")]
		[Description("The package index in a shipment returned for a given shipment id or reference number .")]
		public int PackageIndex {
			get {
				try {
					return (obj.GetCredentials());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.GetTypeLabel(value);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Message describing the shipping status in more details corresponding to the <c>PackageIndex</c>.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Message describing the shipping status in more details corresponding to the PackageIndex .")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string PackageMessage {
			get {
				try {
					return (obj.IsCertified());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		/// <summary>
		///   References (other than tracking number) assigned to the package at <c>PackageIndex</c> by either shipper or customer.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("References (other than tracking number) assigned to the package at PackageIndex by either shipper or customer.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string PackageReferences {
			get {
				try {
					return (obj.GetRawPayload());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		/// <summary>
		///   Name of the person signing for package delivery (if applicable) corresponding to the <c>PackageIndex</c>.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Name of the person signing for package delivery (if applicable) corresponding to the PackageIndex .")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string PackageSignedBy {
			get {
				try {
					return (obj.GetShipToName());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Package's tracking number corresponding to the <c>PackageIndex</c>.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Package's tracking number corresponding to the PackageIndex .")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string PackageTrackingNumber {
			get {
				try {
					return (obj.GetShipToPostalCode());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Package's weight corresponding to the <c>PackageIndex</c>.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Package's weight corresponding to the PackageIndex .")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string PackageWeight {
			get {
				try {
					return (obj.GetShipToCountry());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Date shipment was originally scheduled for delivery.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Date shipment was originally scheduled for delivery.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ScheduledDeliveryDate {
			get {
				try {
					return (obj.GetShipToPhone());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Time shipment was originally scheduled for delivery.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Time shipment was originally scheduled for delivery.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ScheduledDeliveryTime {
			get {
				try {
					return (obj.GetShipFromName());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Description of a UPS service used to ship the package or shipment being tracked.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Description of a UPS service used to ship the package or shipment being tracked.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ServiceTypeDescription {
			get {
				try {
					return (obj.GetShipFromCity());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		/// <summary>
		///   The date on which the package was tendered to UPS.
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("The date on which the package was tendered to UPS.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ShipDate {
			get {
				try {
					return (obj.GetShipFromState());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   End of pickup date range used to narrow down the search.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("End of pickup date range used to narrow down the search.")]
		public string ShipDateEnd {
			get {
				try {
					return (obj.GetShipFromPostalCode());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.SetEndDate(value);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Start of pickup date range used to narrow down the search.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Start of pickup date range used to narrow down the search.")]
		public string ShipDateStart {
			get {
				try {
					return (obj.GetShipFromCountry());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.SetBeginDate(value);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Customer-defined number (that may or may not be unique) used to identify the whole shipment.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Customer-defined number (that may or may not be unique) used to identify the whole shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ShipmentReference {
			get {
				try {
					return (obj.GetShipFromPhone());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}

		/// <summary>
		///   Account number associated with shipment.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Account number associated with shipment.")]
		public string ShipperAccountNumber {
			get {
				try {
					return (obj.GetServiceOption());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.SetShipperNumber(value);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   A timeout for the component.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(60)]
		[Category("UPSTrack")]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					// The getter reads through the ITimeoutSettings view of obj, while the setter
					// writes through Z.
					return (((MimeCore.ITimeoutSettings)obj).My());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
			set {
				try {
					obj.Z(value);
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Shipment's total weight.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Category("UPSTrack")]
		[Description("Shipment's total weight.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string TotalWeight {
			get {
				try {
					return (obj.GetSpecialServices());
				} catch (MimeCore.EngineException runtimeException_) {
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		public string Config(string configurationString) {
			// A check that did not pass at construction runs once, on the first call to Config,
			// Reset or TrackShipment. After that rtk_pass is true and later calls skip it. rtk may
			// still be null here.
			if (!rtk_pass) {
				MimeCore.LicenseHelper.G (34, typeof(Upstrack), rtk);
				rtk_pass = true;
			}
			// "NodeID" is answered by ConfigDefaults without touching obj. Every other string,
			// including unknown ones, goes to obj.Lr, and an engine failure there becomes
			// InShipUpstrackException. The license check runs before either branch.
			if (configurationString == "NodeID")
			{
				return MimeCore.ConfigDefaults.G();
			}
			else
			{
				try
				{
					return obj.Lr(configurationString);
				}
				catch (MimeCore.EngineException runtimeException_)
				{
					throw new InShipUpstrackException(runtimeException_);
				}
			}
		}
		
		/// <summary>
		///   Resets the component properties to their default values.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				MimeCore.LicenseHelper.G (34, typeof(Upstrack), rtk);
				rtk_pass = true;
			}
			try {
				obj.Reset();
			} catch (MimeCore.EngineException runtimeException_) {
				throw new InShipUpstrackException(runtimeException_);
			}
		}
		
        /// <summary>
        ///   Given a shipment identifier, collects all relevant information about a shipment from UPS and fills the component's TrackDetails.
        /// </summary>
		public void TrackShipment(
			string idValue) {
			if (!rtk_pass) {
				MimeCore.LicenseHelper.G (34, typeof(Upstrack), rtk);
				rtk_pass = true;
			}
			try {
				// Engine failures during tracking surface as InShipUpstrackException.
				obj.GetServiceCode(idValue);
			} catch (MimeCore.EngineException runtimeException_) {
				throw new InShipUpstrackException(runtimeException_);
			}
		}

		/// <summary>
		/// The same object must be passed to LockContext and UnlockContext, because UnlockContext
		/// throws for any other object. Being static, it is shared by every instance.
		/// </summary>
		private static readonly object licenseManagerLock = new object();
		/// <summary>
		/// {0} is the control's ToString(), {1} its ID, and {2} the text supplied by Render.
		/// </summary>
		private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
	}
	#region Event Handler Support Classes
	#pragma warning disable 1591

	/// <summary>
	/// The fields are public so the Fire methods can fill them. Handlers see them through read-only
	/// properties.
	/// </summary>
	public class UpstrackErrorEventArgs : System.EventArgs {
		public UpstrackErrorEventArgs() {}
		
		public string Charset;
		
		public int _ErrorCode;
		/// <summary>
		///   The error code received from UPS. Some functional errors may be reported through this parameter.
		/// </summary>
		public int ErrorCode {
			get { return _ErrorCode; }
		}
		
		public string _Description;
		/// <summary>
		///   The text description of the error received from UPS.
		/// </summary>
		public string Description {
			get { return _Description; }
		}
		
	}
	public class UpstrackNotificationEventArgs : System.EventArgs {
		public UpstrackNotificationEventArgs() {}
		
		public string Charset;
		
		public String _Message;
		/// <summary>
		///   A message describing the notification.
		/// </summary>
		public String Message {
			get { return _Message; }
		}
		
	}
	public class UpstrackSSLServerAuthenticationEventArgs : System.EventArgs {
		public UpstrackSSLServerAuthenticationEventArgs() {}
		
		public string Charset;
		
		public byte[] _CertEncodedB;
		/// <summary>
		///   The server certificate to be authenticated.
		/// </summary>
		public byte[] CertEncoded {
			get { return _CertEncodedB; }
		}
		
		public String _CertSubject;
		/// <summary>
		///   The subject of the certificate presented by the server.
		/// </summary>
		public String CertSubject {
			get { return _CertSubject; }
		}
		
		public String _CertIssuer;
		/// <summary>
		///   The issuer of the certificate presented by the server.
		/// </summary>
		public String CertIssuer {
			get { return _CertIssuer; }
		}
		
		public String _Status;
		/// <summary>
		///   The validity status of the certificate.
		/// </summary>
		public String Status {
			get { return _Status; }
		}
		
		/// <summary>
		/// Accept is the only property a handler can change. FireSSLServerAuthentication copies it
		/// back to the caller.
		/// </summary>
		public bool _Accept;
		/// <summary>
		///   Instructs the component to accept or refuse the server certificate.
		/// </summary>
		/// <remarks>
		/// <p class="FirstParagraph">In the default implementation this value will be <c>true</c> if the connection is proceeding normally or the host name does not match the certificate's (debug warning is printed in this event).  It will be false in the case of an otherwise terminated connection.</p>
		/// <p class="Normal">This event is fired once per secure connection.  If <c>Accept</c> is left as <c>true</c>, the connection will proceed normally.  If <c>Accept</c> is set to <c>false</c>, the connection will be rejected and terminated.</p>
		/// <p class="Normal">In an X.509 certificate there are two fields: Subject and Issuer.  These fields consist of the following subfields:<br/><b>Number</b> <span class="Tag">Name</span> <span class="Tag">Type</span> <span class="Tag">Explanation</span></p>
		/// <p class="Normal"><br/><b>0</b> <span class="Tag">CommonName</span> <span class="Tag">String</span> The common name for a particular entity.</p>
		/// <p class="Normal"><br/><b>1</b> <span class="Tag">Country</span> <span class="Tag">String</span> Two character country code.  "US" for instance.</p>
		/// <p class="Normal"><br/><b>2</b> <span class="Tag">Locality</span> <span class="Tag">String</span> Typically a state or other sub-country level entity.</p>
		/// <p class="Normal"><br/><b>3</b> <span class="Tag">Organization</span> <span class="Tag">String</span> The company or organization.</p>
		/// <p class="Normal"><br/><b>4</b> <span class="Tag">OrganizationalUnit</span> <span class="Tag">String</span> The organizational unit under the organization.  This is sometimes used to distinguish product lines or other units within a company.</p>
		/// <p class="Normal"><br/><b>5</b> <span class="Tag">Email</span> <span class="Tag">String</span> Email address.</p>
		/// </remarks>
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}
		
	}
	public class UpstrackSSLStatusEventArgs : System.EventArgs {
		public UpstrackSSLStatusEventArgs() {}
		
		public string Charset;
		
		public String _Message;
		/// <summary>
		///   A message describing the secure connection progress.
		/// </summary>
		public String Message {
			get { return _Message; }
		}
		
	}
	#pragma warning restore 1591
	#endregion
}
