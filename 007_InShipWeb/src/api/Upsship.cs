/*
 * Exposes a ShipmentClient engine as an ASP.NET server control, so UPS shipping, pickup and void
 * requests are set up through properties and run through methods. The constructor builds the
 * engine, pushes starting values through the same calls the property setters use, and then runs
 * one of several license checks, recording success in rtk_pass. The shipment properties forward to
 * the engine, wrap returned data objects in public detail types, and turn EngineException into
 * InShipUpsshipException or InShipException. Each operation method makes a one-time license call
 * while rtk_pass is false and then forwards to the engine. Engine callbacks come in through the
 * Fire routines, which raise the public events and send handler failures back to the engine and,
 * for three of the four events, to OnError.
 */
using System;
using System.ComponentModel;
using MimeCore;
using System.Runtime.CompilerServices;
using System.Security;

using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Web.UI;
using System.Web.UI.Design;


namespace nsoftware.InShip
{
	/// <summary>
	/// DefaultEvent makes OnSSLStatus the event a designer wires by default, and LicenseProvider
	/// names the provider that LicenseManager.Validate consults for this type.
	/// </summary>
	[DefaultEvent("OnSSLStatus")]
	[LicenseProvider(typeof(UpsshipExtraValues))]
	public class Upsship
		: Control, IShipErrorNotifier, IComponentEvents
	{
		#region Constructors

		/// <summary>
		/// Any exception thrown while reading HttpContext.Current here is caught by GetHttpContext,
		/// which then reports null.
		/// </summary>
		static object GetHttpContextBase() {
			
			return global::System.Web.HttpContext.Current;
			
		}
		/// <summary>
		/// Returns the current HttpContext, or null when there is none or reading it throws; the
		/// constructor treats a non-null result as the sign to take the web license path.
		/// </summary>
		static object GetHttpContext()
        {
            try {
				return GetHttpContextBase();
            } catch {
                return null;
            }
        }
		/// <summary>
		/// Every constructor chains to the (container, rtk) overload; a null container means no
		/// container registration, and a null rtk means no runtime key was supplied.
		/// </summary>
		public Upsship() : this((IContainer)null,(string)null) { }
		public Upsship(string rtk) : this((IContainer)null,rtk) { }
		public Upsship(IContainer container) : this(container,(string)null) { }
				/// <summary>
				/// Set once a license check has passed. While it is false, every public operation
				/// method calls LicenseHelper.G with rtk before its engine call and then sets it to
				/// true, so that call runs once per instance unless it throws.
				/// </summary>
				bool rtk_pass = false; 
		public Upsship(IContainer container, string rtk)
		{
			// Registering with a container means disposing the container also disposes this
			// control.
			if (container != null) container.Add(this);

			
			// EngineException from building or initialising the engine is swallowed so
			// construction goes on; if the ShipmentClient constructor itself throws, obj stays
			// null.
			try {

				// syncObj is handed to the engine at creation; SyncRoot later reads and replaces
				// the lock object through the engine, not through this field.
				syncObj = new object();
				 obj = new ShipmentClient(this, syncObj);
				// Starting state goes through the engine calls the setters of LabelImageType,
				// PickupContainerType, PickupEarliestTime, PickupLatestTime, PickupPaymentMethod,
				// ShipDate, ShipmentSpecialServices and Timeout use, in that order; the empty
				// strings, 0 and 60 match those properties' DefaultValue attributes.
				obj.GetTypeLabel(0);
				obj.GetStatusLabel(0);
				obj.SetReadyTime("");
				obj.SetCloseTime("");
				obj.GetPickupLabel(1);
				obj.SetPickupDate("");
				obj.AddSpecialService(0 );
				obj.Z(60);
			}
			catch (EngineException) {
			}
			
			// License paths are tried in order: if LicenseChecker.v() returns true nothing more
			// runs; a supplied key is stored and passed to LicenseHelper.G; inside a web request
			// at runtime LicenseManager validation runs under a swapped context; otherwise
			// LicenseManager.Validate runs directly.
			if (LicenseChecker.v()) { rtk_pass = true; }
				else if (rtk != null) { 
				this.rtk = rtk;
				LicenseHelper.G(32,typeof(Upsship),rtk);
				rtk_pass=true;
			}else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				// Locking on the LicenseManager type serializes this block across all instances,
				// because CurrentContext is process-wide state that is swapped and put back here.
				lock(typeof(LicenseManager)) {
									// Saved so the finally block can restore whatever context was
									// active before the swap.
									LicenseContext licenseContextTemp = LicenseManager.CurrentContext;
										try {
						LicenseManager.CurrentContext = new EmbeddedLicenseContext();
					    // LockContext with the shared licenseManagerLock stops other code from
					    // changing CurrentContext until UnlockContext is called with that same
					    // object.
					    LicenseManager.LockContext(licenseManagerLock);
					    // Validation failures on this path are swallowed, and the returned License
					    // is not kept in lob.
					    LicenseManager.Validate(typeof(Upsship), this);
					} 
										catch(Exception)
					{
												
					}
					finally
					{
						// Unlocking comes first because setting CurrentContext while the context
						// is locked throws InvalidOperationException; swapping these two lines
						// would leave the embedded context in place.
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = licenseContextTemp;
					}
				}
			}
			else {
				// LicenseManager.Validate throws LicenseException when no valid license is found,
				// which makes construction fail here; the License it returns is held in lob until
				// disposal.
				lob = LicenseManager.Validate(typeof(Upsship), this);
			}
				

		}

		/// <summary>
		/// Releases the License kept by the constructor and then the engine; lob is nulled so a
		/// later call skips it, while obj is disposed but left assigned.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
		}

		#endregion

		#region Properties
 
		
		/// <summary>
		///   Runtime license key (derived automatically from the development license).
		/// </summary>
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Category("UPSShip")]
		public string RuntimeLicense {
			get {
				// A cached or previously set key is returned as is; otherwise one is derived below
				// and cached in rtk for later reads.
				if (!String.IsNullOrEmpty(rtk)) return rtk;
				try {
					int lic_res = 0;
					// lic_res receives a status from LicenseHelper.E that this getter ignores; an
					// exception leaves rtk unchanged, so the getter returns an empty string
					// instead of throwing.
					rtk = LicenseHelper.E(32,typeof(Upsship),ref lic_res);
				} 
				catch (Exception) {
					
				}
				return (rtk == null) ? "" : rtk;
			}
			set {
				// null and empty values are ignored and keep the current key. The value "-" clears
				// it: it lands in rtk as a non-empty string, the next line sets rtk to null, and
				// the next read derives a key again.
				if (!String.IsNullOrEmpty(value)) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		///   Clean up any resources being used.
		/// </summary>
		public override void Dispose() {
			// The finally block makes base.Dispose run even when releasing the license or the
			// engine throws.
			try {
				MyDispose();
			}
			finally {
				base.Dispose();
			}
		}
		
			protected override void Render(HtmlTextWriter output) 
			{
				// Output is written only when there is no current HttpContext, as on a design
				// surface; during a live request this control renders no markup.
				if (global::System.Web.HttpContext.Current == null) {  
					// Fills aspxRenderTemplate with {0} as the control's ToString text, {1} as its
					// ID and {2} as the product line, giving a small button-styled box.
					output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
					return;
				}
			}
		

		/// <summary>
		///   Information about the component. Click to visit the product web page.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("Shipping Integrator V5 - www.vendor.example")]
		[ParenthesizePropertyName(true)]
		[Editor(typeof(AboutUpsshipTypeEditor), typeof(UITypeEditor))]
		public string About {
			get {
				// The setter discards every value, so this fixed build text is returned whatever a
				// designer serializes into the property.
				return "Shipping Integrator V5 [Build 5512]";
			}
			set {
			}
		}

		#endregion

		#region Events
		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		///   Notification returned by the server upon successful request (if applicable).
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification;
		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

		#endregion

		#region Methods

		
		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get {
				// Both accessors forward to the engine rather than to the syncObj field, so a
				// value set here is the one the engine uses.
				return obj.y();
			}
			set {
				obj.A(value);
			}
		}

		# region Externally Invocable
		#endregion

		#region Fire routines
		/// <summary>
		///   Fires the OnError event and updates the object's last error.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {

			// With no OnError subscriber nothing happens. Unlike the other Fire routines, a
			// failing OnError handler is not reported through OnError again; it is only wrapped as
			// an EngineException with code -1 and passed to obj.w.
			if (OnError != null) {
				UpsshipErrorEventArgs e = new UpsshipErrorEventArgs();
				e.Charset = obj.b();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				}
				catch (Exception ex) {
					EngineException fdex = new EngineException(ex, -1, "External application error: " + ex.Message);
					obj.w(fdex);
				}
			}

		}

		/// <summary>
		///   Fires the OnNotification event and reports any external errors.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			// Runs only when subscribed. If the handler throws, the exception is wrapped as an
			// EngineException with code -1, reported through OnError when that has subscribers,
			// and then passed to obj.w.
			if (OnNotification != null) {
				UpsshipNotificationEventArgs e = new UpsshipNotificationEventArgs();
				e.Charset = obj.b();
				e._Message = message;
				try {
					OnNotification(this, e);
				}
				catch (Exception ex) {
					EngineException fdex = new EngineException(ex, -1, "External application error: " + ex.Message);
					if (OnError != null) {
						UpsshipErrorEventArgs errorEventArgs = new UpsshipErrorEventArgs();
						// The code and description come from the wrapped exception's v() and y(),
						// not straight from the handler's exception.
						errorEventArgs._ErrorCode = fdex.v();
						errorEventArgs._Description = fdex.y();
						OnError(this,errorEventArgs);
					}
					obj.w(fdex);
				}
			}
		}

		/// <summary>
		///   Fires the OnSSLServerAuthentication event and reports any external errors.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// accept is an in/out slot that needs at least one element: its first entry seeds
			// e._Accept, and the handler's choice is written back to it afterwards.
			if (OnSSLServerAuthentication != null) {
				UpsshipSSLServerAuthenticationEventArgs e = new UpsshipSSLServerAuthenticationEventArgs();
				e.Charset = obj.b();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				}
				catch (Exception ex) {
					EngineException fdex = new EngineException(ex, -1, "External application error: " + ex.Message);
					if (OnError != null) {
						UpsshipErrorEventArgs errorEventArgs = new UpsshipErrorEventArgs();
						errorEventArgs._ErrorCode = fdex.v();
						errorEventArgs._Description = fdex.y();
						OnError(this,errorEventArgs);
					}
					obj.w(fdex);
				}
				// Written back outside the try, so a choice the handler made before throwing still
				// reaches the caller: with accept[0] false, a handler that sets the flag to true
				// and then throws leaves accept[0] true.
				accept[0] = e._Accept;

			}
		}

		/// <summary>
		///   Fires the OnSSLStatus event and reports any external errors.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Same pattern as FireNotification: no subscriber means no work, and a handler failure
			// goes to OnError and then to obj.w.
			if (OnSSLStatus != null) {
				UpsshipSSLStatusEventArgs e = new UpsshipSSLStatusEventArgs();
				e.Charset = obj.b();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				}
				catch (Exception ex) {
					EngineException fdex = new EngineException(ex, -1, "External application error: " + ex.Message);
					if (OnError != null) {
						UpsshipErrorEventArgs errorEventArgs = new UpsshipErrorEventArgs();
						errorEventArgs._ErrorCode = fdex.v();
						errorEventArgs._Description = fdex.y();
						OnError(this,errorEventArgs);
					}
					obj.w(fdex);
				}
			}
		}
		#endregion

		#endregion   

		#region Indexers
		
		/// <summary>
		///   Identifies the UPS AccountNumber holder's address, if different from the sender's address.
		/// </summary>
		[Category("UPSShip")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the UPS AccountNumber holder's address, if different from the sender's address.")]
		public AddressDetail AccountAddress {
			// Each read wraps the engine's data object in a new wrapper, with null passed through,
			// and EngineException becomes InShipUpsshipException. The UpsRequest cast picks the
			// GetBillToAddress that yields AddressData; AccountContact calls it on obj directly
			// and gets an Address2.
			get {
				try {
					 AddressData val = ((UpsRequest)obj).GetBillToAddress();
					return (val != null ? new AddressDetail(val) : (AddressDetail)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					// Setters hand the engine the wrapper's unwrapped data, or null when the value
					// is null.
					obj.SetBillToAddress((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		/// Designer serialization hook: the property is written only while the engine holds a
		/// value. It reads through the getter, so an engine error surfaces during serialization.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccountAddress() {
			return !(this.AccountAddress == null);
		}
		/// <summary>
		///   Identifies the UPS AccountNumber holder's contact info if different from SenderContact .
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the UPS AccountNumber holder's contact info if different from SenderContact .")]
		public ContactDetail AccountContact {
			get {
				try {
					 Address2 val = obj.GetBillToAddress();
					return (val != null ? new ContactDetail(val) : (ContactDetail)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetShipperContact((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccountContact() {
			return !(this.AccountContact == null);
		}
		/// <summary>
		///   A set of properties related to firewall access.
		/// </summary>
		[Category("UPSShip")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					 FirewallData val = obj.Mw();
					return (val != null ? new Firewall(val) : (Firewall)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.Mw((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return !(this.Firewall == null);
		}
		/// <summary>
		///   Collection of e-mail notifications to be sent.
		/// </summary>
		[Browsable(false)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Collection of e-mail notifications to be sent.")]
		public NotifyDetailList Notify {
			get {
				try {
					 // A new NotifyDetailList over the engine's package data is built on each
					 // read; there is no setter, and failures surface as InShipException rather
					 // than InShipUpsshipException.
					 return new NotifyDetailList(((ShipmentClient)obj).GetPackages(), false);
				}
				catch (EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		
		/// <summary>
		///   A collection of packages contained in the shipment.
		/// </summary>
		[Browsable(false)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A collection of packages contained in the shipment.")]
		public PackageDetailList Packages {
			get {
				try {
					 // Built fresh on each read from the engine's package data; Browsable(false)
					 // keeps it out of the property grid, and failures surface as InShipException.
					 return new PackageDetailList(((UpsRequest)obj).GetPackages(), false);
				}
				catch (EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		
		/// <summary>
		///   Identifies the payor of transportation charges for the requested shipment.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the payor of transportation charges for the requested shipment.")]
		public PayorDetail Payor {
			get {
				try {
					 // Called on obj without a cast, GetCredentials returns a PostalAddress;
					 // UPSAccount casts to UpsRequest and gets a CookieEntry from the same name.
					 PostalAddress val = obj.GetCredentials();
					return (val != null ? new PayorDetail(val) : (PayorDetail)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetCharge((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializePayor() {
			return !(this.Payor == null);
		}
		/// <summary>
		///   A set of properties related to proxy access.
		/// </summary>
		[Category("UPSShip")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					 ProxyEntry val = obj.LO();
					return (val != null ? new Proxy(val) : (Proxy)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.Fx((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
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
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the recipient's address.")]
		public AddressDetail RecipientAddress {
			get {
				try {
					 // Same overload split as the account pair: through UpsRequest,
					 // GetShipToAddress returns AddressData, while RecipientContact calls it on
					 // obj and gets an Address2.
					 AddressData val = ((UpsRequest)obj).GetShipToAddress();
					return (val != null ? new AddressDetail(val) : (AddressDetail)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetShipToAddress((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return !(this.RecipientAddress == null);
		}
		/// <summary>
		///   Identifies the recipient's contact info.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the recipient's contact info.")]
		public ContactDetail RecipientContact {
			get {
				try {
					 Address2 val = obj.GetShipToAddress();
					return (val != null ? new ContactDetail(val) : (ContactDetail)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetToContact((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientContact() {
			return !(this.RecipientContact == null);
		}
		/// <summary>
		///   Identifies the sender's address.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the sender's address.")]
		public AddressDetail SenderAddress {
			get {
				try {
					 // The UpsRequest cast returns AddressData here; SenderContact reads the same
					 // name on obj as an Address2.
					 AddressData val = ((UpsRequest)obj).GetShipFromAddress();
					return (val != null ? new AddressDetail(val) : (AddressDetail)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetShipFromAddress((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {
			return !(this.SenderAddress == null);
		}
		/// <summary>
		///   Identifies the sender's contact info.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the sender's contact info.")]
		public ContactDetail SenderContact {
			get {
				try {
					 Address2 val = obj.GetShipFromAddress();
					return (val != null ? new ContactDetail(val) : (ContactDetail)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetFromContact((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderContact() {
			return !(this.SenderContact == null);
		}
		/// <summary>
		///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Category("UPSShip")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					 CertificateData val = obj.MT();
					return (val != null ? new Certificate(val) : (Certificate)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.Mj((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return !(this.SSLAcceptServerCert == null);
		}
		/// <summary>
		///   The certificate to be used during SSL negotiation.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					 CertificateData val = obj.ME();
					return (val != null ? new Certificate(val) : (Certificate)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.MC((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return !(this.SSLCert == null);
		}
		/// <summary>
		///   The server certificate for the last established connection.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			get {
				try {
					 CertificateData val = obj.MA();
					return (val != null ? new Certificate(val) : (Certificate)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			// Always false, so the certificate from the last connection is never written into
			// designer code.
			return false;
		}
		/// <summary>
		///   Login information for UPS.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Login information for UPS.")]
		public UPSAccount UPSAccount {
			get {
				try {
					 // The UpsRequest cast picks the GetCredentials that returns CookieEntry,
					 // which is wrapped as UPSAccount.
					 CookieEntry val = ((UpsRequest)obj).GetCredentials();
					return (val != null ? new UPSAccount(val) : (UPSAccount)null);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetCredentials((value != null ? value.Unwrap() : null));
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeUPSAccount() {
			return !(this.UPSAccount == null);
		}
		
		/// <summary>
		///   Type of image or printer commands the shipping label is to be formatted in.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue(UpsshipLabelImageTypes.uitGIF)]
		[Description("Type of image or printer commands the shipping label is to be formatted in.")]
		public UpsshipLabelImageTypes LabelImageType {
			get {
				try {
					// Enum properties cross into the engine as int: the getter casts the engine
					// value to the enum and the setter casts back, with no range check here, so an
					// undefined enum value passes through unchanged.
					return (UpsshipLabelImageTypes)obj.GetCodAmount();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.GetTypeLabel((int)value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   Tracking number assigned to the whole MPS shipment.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Tracking number assigned to the whole MPS shipment.")]
		[ReadOnly(true)]
		public string MasterTrackingNumber {
			get {
				try {
					// Read-only string from the engine; Hidden visibility keeps it out of
					// generated designer code.
					return obj.GetShipToCountry();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The type of container to be picked up.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue(UpsshipPickupContainerTypes.pccPackage)]
		[Description("The type of container to be picked up.")]
		public UpsshipPickupContainerTypes PickupContainerType {
			get {
				try {
					return (UpsshipPickupContainerTypes)obj.GetCodFundsCode();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.GetStatusLabel((int)value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The earliest time a shipment is ready to be picked up.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[Description("The earliest time a shipment is ready to be picked up.")]
		public string PickupEarliestTime {
			get {
				try {
					// Time strings pass to and from the engine as given; this wrapper does no
					// parsing or format check, and empty is the default.
					return obj.GetCurrencyCode();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetReadyTime(value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The latest time a shipment can be picked up.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[Description("The latest time a shipment can be picked up.")]
		public string PickupLatestTime {
			get {
				try {
					return obj.ShouldIncludeDetails();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetCloseTime(value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The method of payment for a pickup.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue(UpsshipPickupPaymentMethods.ppmAccount)]
		[Description("The method of payment for a pickup.")]
		public UpsshipPickupPaymentMethods PickupPaymentMethod {
			get {
				try {
					return (UpsshipPickupPaymentMethods)obj.GetResponseXml();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.GetPickupLabel((int)value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   Identifies the UPS service type (applicable to US domestic shipments) to use in a ship request.
		/// </summary>
		[Browsable(false)]
		[Category("UPSShip")]
		[DefaultValue(ServiceTypes.stUnspecified)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Identifies the UPS service type (applicable to US domestic shipments) to use in a ship request.")]
		public ServiceTypes ServiceType {
			get {
				try {
					// Hidden from both the property grid and designer code, so this value is set
					// only from code.
					return (ServiceTypes)((UpsRequest)obj).GetServiceOption();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetServiceType((int)value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The date the user requests UPS to pickup the package from the origin.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[Description("The date the user requests UPS to pickup the package from the origin.")]
		public string ShipDate {
			get {
				try {
					return obj.GetShipToState();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.SetPickupDate(value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   Contains the collection of special services offered by UPS on shipment level.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue(0L)]
		[Description("Contains the collection of special services offered by UPS on shipment level.")]
		public long ShipmentSpecialServices {
			get {
				try {
					// The long passes to the engine unchanged; 0 is the default and matches the
					// constructor's AddSpecialService(0).
					return ((UpsRequest)obj).GetSpecialServices();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.AddSpecialService(value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   Status description of shipment void request.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Status description of shipment void request.")]
		[ReadOnly(true)]
		public string ShipmentVoidStatus {
			get {
				try {
					return obj.GetShipToPhone();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   A timeout for the component.
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue(60)]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					// Read through the engine's ITimeoutSettings view and written through obj.Z,
					// the same call the constructor makes with 60.
					return ((ITimeoutSettings)obj).My();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
			set {
				try {
					obj.Z(value);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The total base charge (transportation charges) applied to the whole shipment (specific to the AccountNumber ).
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The total base charge (transportation charges) applied to the whole shipment (specific to the AccountNumber ).")]
		[ReadOnly(true)]
		public string TotalBaseCharge {
			get {
				try {
					// The three totals are read-only strings returned by the engine as text, so a
					// caller needing numbers parses them itself.
					return obj.GetShipFromName();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The total net charge (transport charges + options charges) applied to the whole shipment (specific  to the AccountNumber ).
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The total net charge (transport charges + options charges) applied to the whole shipment (specific  to the AccountNumber ).")]
		[ReadOnly(true)]
		public string TotalNetCharge {
			get {
				try {
					return obj.GetShipFromCity();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		
		/// <summary>
		///   The total surcharges (on all options) applied to the whole shipment (specific to the AccountNumber ).
		/// </summary>
		[Browsable(true)]
		[Category("UPSShip")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The total surcharges (on all options) applied to the whole shipment (specific to the AccountNumber ).")]
		[ReadOnly(true)]
		public string TotalSurcharges {
			get {
				try {
					return obj.GetShipFromState();
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}
		}
		#endregion   

		#region Methods
		/// <summary>
		/// Static, so LockContext and UnlockContext in every instance share one key; the unlock
		/// must pass this exact object.
		/// </summary>
		private static readonly object licenseManagerLock = new object();
		
		/// <summary>
		/// Each operation method follows the same steps: the one-time LicenseHelper.G call while
		/// rtk_pass is false, then the engine call, with EngineException rethrown as
		/// InShipUpsshipException.
		/// </summary>
		public void CancelPackage(string masterTrackingNumber, string packageTrackingNumber) {
			
				if (!rtk_pass) { 
					// rtk can be null here when no key was supplied and RuntimeLicense was never
					// read or set.
					LicenseHelper.G(32,typeof(Upsship),rtk);
					rtk_pass=true;
				}
			try {
				obj.VoidPackage(masterTrackingNumber, packageTrackingNumber);
			}
			catch (EngineException e) {
				throw new InShipUpsshipException(e);
			}
		}

		/// <summary>
		/// The confirmation number goes to the engine as given; this wrapper does not check it for
		/// null or empty.
		/// </summary>
		public void CancelPickup(string confirmationNumber) {
			
				if (!rtk_pass) { 
					LicenseHelper.G(32,typeof(Upsship),rtk);
					rtk_pass=true;
				}
			try {
				obj.CancelPickup(confirmationNumber);
			}
			catch (EngineException e) {
				throw new InShipUpsshipException(e);
			}
		}

		/// <summary>
		/// Only the master tracking number is passed here, while CancelPackage also passes a
		/// package tracking number.
		/// </summary>
		public void CancelShipment(string masterTrackingNumber) {
			
				if (!rtk_pass) { 
					LicenseHelper.G(32,typeof(Upsship),rtk);
					rtk_pass=true;
				}
			try {
				obj.VoidShipment(masterTrackingNumber);
			}
			catch (EngineException e) {
				throw new InShipUpsshipException(e);
			}
		}

		
		/// <summary>
		/// The license call runs even for the NodeID query that the engine never sees.
		/// </summary>
		public string Config(string configurationString) {
			if (!rtk_pass) { 
					LicenseHelper.G(32,typeof(Upsship),rtk);
					rtk_pass=true;
				}

				// Exact, case-sensitive match: "NodeID" is answered by ConfigDefaults.G() without
				// the engine, while "nodeid" or any other string goes to obj.Lr.
				if (configurationString == "NodeID") {
				    return ConfigDefaults.G();
				}
				
				try {
					return obj.Lr(configurationString);
				}
				catch (EngineException e) {
					throw new InShipUpsshipException(e);
				}
			}

		/// <summary>
		/// Two engine calls in a fixed order, GetShipFromPhone then GetSpecialServices, with both
		/// results discarded; if the first throws, the second never runs.
		/// </summary>
		public void GetShipmentLabels() {
			
				if (!rtk_pass) { 
					LicenseHelper.G(32,typeof(Upsship),rtk);
					rtk_pass=true;
				}
			try {
				obj.GetShipFromPhone(); obj.GetSpecialServices();
			}
			catch (EngineException e) {
				throw new InShipUpsshipException(e);
			}
		}

		/// <summary>
		/// Only the engine is reset; rtk, rtk_pass and lob in this wrapper stay as they are.
		/// </summary>
		public void Reset() {
			
				if (!rtk_pass) { 
					LicenseHelper.G(32,typeof(Upsship),rtk);
					rtk_pass=true;
				}
			try {
				obj.Reset();
			}
			catch (EngineException e) {
				throw new InShipUpsshipException(e);
			}
		}

		/// <summary>
		/// The string from the engine's GetAccessLicenseNumber is returned unchanged as this
		/// method's result.
		/// </summary>
		public string SchedulePickup() {
			
				if (!rtk_pass) { 
					LicenseHelper.G(32,typeof(Upsship),rtk);
					rtk_pass=true;
				}
			try {
				return obj.GetAccessLicenseNumber();
			}
			catch (EngineException e) {
				throw new InShipUpsshipException(e);
			}
		}

		#endregion   
		
		#region Event-related Declarations

		/// <summary>
		///   The support event class for <code>OnError</code> events.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public delegate void OnErrorHandler(object sender, UpsshipErrorEventArgs e);
		/// <summary>
		///   The support event class for <code>OnNotification</code> events.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public delegate void OnNotificationHandler(object sender, UpsshipNotificationEventArgs e);
		/// <summary>
		///   The support event class for <code>OnSSLServerAuthentication</code> events.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public delegate void OnSSLServerAuthenticationHandler(object sender, UpsshipSSLServerAuthenticationEventArgs e);
		/// <summary>
		///   The support event class for <code>OnSSLStatus</code> events.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public delegate void OnSSLStatusHandler(object sender, UpsshipSSLStatusEventArgs e);
		

		
		#region DNA

		/// <summary>
		/// Composite format string used by Render; the inline styles use system colors so the box
		/// looks like a button.
		/// </summary>
		static string aspxRenderTemplate = 
							@"<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
		/// <summary>
		/// Engine behind every shipment property, operation method and Fire routine; created once
		/// in the constructor and disposed in MyDispose.
		/// </summary>
		ShipmentClient obj;
        /// <summary>
        /// Passed to the ShipmentClient constructor and not read again in this class.
        /// </summary>
        private object syncObj;
		
		/// <summary>
		/// Runtime key: set by the constructor or the RuntimeLicense setter, derived on demand by
		/// the RuntimeLicense getter, and passed to LicenseHelper.G.
		/// </summary>
		string rtk;
		/// <summary>
		/// License returned by LicenseManager.Validate on the direct validation path; disposed and
		/// nulled in MyDispose.
		/// </summary>
		global::System.ComponentModel.License lob;
		#endregion

		#endregion
	}
}
