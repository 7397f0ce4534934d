/*
 * Wraps a MimeCore.PostageLabelRequest engine as an ASP.NET server control for USPS international
 * shipments, customs forms and package labels. The full constructor builds the engine around a
 * private lock object, seeds most writable scalar settings with empty or zero values (Timeout gets
 * 60), then settles licensing by one of four paths. Properties are thin pass-throughs to the
 * engine that turn MimeCore.EngineException into InShipUspsshipintlException, or InShipException
 * for the two list properties. The engine reports back through the public Fire methods, which
 * raise the control's events. Each action method validates the runtime key once before calling the
 * engine.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;

namespace nsoftware.InShip{
    /// <summary>
    /// [ASP.NET Server Control] This control fetches shipping rates and ships packages via the USPS International service.
    /// </summary>
	[DefaultEvent("OnSSLStatus")]
    [System.ComponentModel.LicenseProvider(typeof(UspsshipintlExtraValues))]
	public class Uspsshipintl : System.Web.UI.Control, MimeCore.ILabelErrorNotifier, MimeCore.IComponentEvents
	{
		// Event handlers

		/// <summary>
	 	/// Information about errors during data delivery.
	 	/// </summary>
		public delegate void OnErrorHandler(object sender, UspsshipintlErrorEventArgs e);
		
	    /// <summary>
	 	/// Notification returned by the server upon successful request (if applicable).
	 	/// </summary>
		public delegate void OnNotificationHandler(object sender, UspsshipintlNotificationEventArgs e);
		
	    /// <summary>
	 	/// Fired after the server presents its certificate to the client.
	 	/// </summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, UspsshipintlSSLServerAuthenticationEventArgs e);
		
	    /// <summary>
	 	/// Shows the progress of the secure connection.
	 	/// </summary>
		public delegate void OnSSLStatusHandler(object sender, UspsshipintlSSLStatusEventArgs e);

			/// <summary>
			/// Writes the placeholder box only when HttpContext.Current is null. While serving a
			/// real request it writes nothing, so the control adds no markup to the page. The {0}
			/// slot receives the control itself, formatted through its ToString, and {1} receives
			/// its ID.
			/// </summary>
			protected override void Render(HtmlTextWriter output) {
		if (HttpContext.Current == null) {
            // We are working at design time
			output.Write(String.Format(aspxRenderTemplate, this, ID,
				"Shipping Integrator V5 from /n software - <a href='http://www.nsoftware.com/'>www.nsoftware.com</a>."
				));
			}
		}
		
		// START with ASP.NET-specific
		private MimeCore.PostageLabelRequest obj;

		/// <summary>
		/// Lock object created in the constructor and handed to the engine along with this control.
		/// SyncRoot reads and writes the engine's lock object directly rather than this field.
		/// </summary>
		private object syncObj;
		
		/// <summary>
		/// Static, so one object serves every instance. LockContext and UnlockContext must receive
		/// this same object, because LicenseManager unlocks only with the key that locked it.
		/// </summary>
		private static readonly object licenseManagerLock = new object();
		
		/// <summary>
		/// Composite-format template for the design-time box: {0} is the control, {1} its ID and
		/// {2} the caption text, filled by String.Format in Render.
		/// </summary>
		private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'>" +
		"<b>{0}</b> - {1}<br>" + 
		"{2}</div>";
		// END with ASP.NET-specific
			
		private string rtk;
		/// <summary>
		/// Holds the License returned by LicenseManager.Validate. It is kept only on the non-web
		/// path of the constructor; MyDispose disposes it and clears it.
		/// </summary>
		private System.ComponentModel.License license;

		/// <summary>
		/// Backing delegates for the four events. Each stays null until a handler subscribes, and
		/// the Fire methods test for null before building any event arguments, so an event with no
		/// subscriber allocates nothing.
		/// </summary>
		private OnErrorHandler onErrorHandler;
		private OnNotificationHandler onNotificationHandler;
		private OnSSLServerAuthenticationHandler onSSLServerAuthenticationHandler;
		private OnSSLStatusHandler onSSLStatusHandler;
		
		/// <summary>
		/// Reads HttpContext.Current in a method of its own, so that GetHttpContext can catch any
		/// exception that access raises.
		/// </summary>
		static object GetHttpContextBase() {
			return HttpContext.Current;
		}

        /// <summary>
        /// Yields null both when there is no current request and when reading the context throws.
        /// The constructor treats either case as not running under ASP.NET.
        /// </summary>
        static object GetHttpContext() {
            try {
                return GetHttpContextBase();
            }
                catch
            {
                return null;
            }
        }

		/// <summary>
		/// Constructor
		/// </summary>
		public Uspsshipintl() : this(null, null) {
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="rtk">Runtime license key used to unlock the component.</param>
		public Uspsshipintl(string rtk) : this(null, rtk) {
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container">An IContainer instance, used to aggregate and manage this instance.</param>
		public Uspsshipintl(System.ComponentModel.IContainer container) : this(container, null) {
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="container">An IContainer instance, used to aggregate and manage this instance.</param>
		/// <param name="rtk">Runtime license key used to unlock the component.</param>
		private bool rtk_pass = false;
		/// <summary>
		/// Every other constructor chains here, passing null for the missing arguments. The
		/// container is joined first, then the engine is built and seeded, and licensing comes
		/// last. A licence failure that throws out of this constructor therefore happens after the
		/// engine already exists.
		/// </summary>
		public Uspsshipintl(System.ComponentModel.IContainer container, string rtk) {
			// Saved LicenseManager context, restored in the finally block of the web path.
			System.ComponentModel.LicenseContext current;
			
			// START with ASP.NET-specific
			if (container != null)
				container.Add(this);
			
			// Any EngineException raised while building or seeding the engine is swallowed, so
			// construction always goes on to the licence check. Once one seeding call throws, the
			// remaining default calls are skipped.
			try {
				syncObj = new object();
				// The engine receives this control, which implements ILabelErrorNotifier and
				// IComponentEvents, and the lock object created just before it.
				obj = new MimeCore.PostageLabelRequest(this, syncObj);
				// The seeding calls follow the property declarations in order, and each is the
				// same engine call a property setter makes. Here SetImageParameters("") gives
				// CertificateNumber its empty value and SetComments("") does the same for
				// Comments.
				obj.SetImageParameters("");
				obj.SetComments("");
				obj.SetContentsType(0);
				// This is the call the CountryOfOrigin setter makes. The next lines likewise seed
				// CustomerId, CustomsFormFile, CustomsFormInstructionsFile and DeliveryType.
				obj.GetWeightPounds("");
				((MimeCore.LabelRequest)obj).GetCountryName("");
				obj.GetTotalOunces("");
				obj.GetWeightOunces("");
				obj.GetSizeName(0);
				// Seeds HSTariffNumber, then ImageLayout (through GetPackageTypeName with 0),
				// InsurancePolicy and InvoiceNumber.
				obj.SetHsTariffNumber("");
				obj.GetPackageTypeName(0);
				obj.SetInsuredNumber("");
				obj.SetInvoiceNumber("");
				// Seeds LabelImageType and LicenseNumber. The cast GetWeightPounds call after them
				// seeds MailingLocation, and GetLabelSizeName(0) seeds NonDeliveryOption.
				obj.SetImageType(0);
				obj.SetLicenseNumber("");
				((MimeCore.LabelRequest)obj).GetWeightPounds("");
				obj.GetLabelSizeName(0);
				// Sets PostageProvider to 0, then empties the recipient and sender customs
				// references, SDRInsuredValue and ShipDate.
				obj.SetPostageProvider(0);
				obj.SetToReference("");
				obj.SetSdrInsuredValue("");
				obj.SetFromCustomsReference("");
				obj.SetShipDate("");
				// Zero special-service flags and a timeout of 60 match the DefaultValue attributes
				// on ShipmentSpecialServices and Timeout. The final cast call clears
				// TransactionId.
				obj.SetFlags(0);
				obj.SetTimeout(60);
				((MimeCore.LabelRequest)obj).SetComment("");
			}
			catch (MimeCore.EngineException) {
			}
			
			// END with ASP.NET-specific

			if (MimeCore.LicenseChecker.HasValidLicense()) {
				// A licence recognised by LicenseChecker marks the instance as passed without
				// storing a key. rtk therefore stays null, and RuntimeLicense falls back to
				// LicenseHelper.GetKey when read.
				rtk_pass = true;
			}
			else if (rtk != null) {
				// An explicit key is stored and validated at once. ValidateKey sits outside any
				// try block, so an exception from it ends construction before rtk_pass is set.
				this.rtk = rtk;
				MimeCore.LicenseHelper.ValidateKey(43, typeof(Uspsshipintl), rtk);
				rtk_pass = true;
			}
			else 
				if ((GetHttpContext() != null) && (System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)) {
					// this is an ASP.NET app, so switch to the embedded license context
					lock(typeof(System.ComponentModel.LicenseManager))
					{
						// Locking on the LicenseManager type serialises this temporary swap of the
						// process-wide CurrentContext with other instances doing the same.
						current = System.ComponentModel.LicenseManager.CurrentContext;
						try {
							// Validation runs against an EmbeddedLicenseContext, and LockContext
							// stops other code from replacing that context until it is unlocked.
							System.ComponentModel.LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
							System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
							// The returned License is discarded and any exception is swallowed, so
							// this path never fails construction and leaves rtk_pass false. The
							// first action method then runs ValidateKey with whatever rtk holds at
							// that time.
							System.ComponentModel.LicenseManager.Validate(typeof(Uspsshipintl), this);
						}
						catch(System.Exception) {
						}
						finally {
							// Unlocking has to come before the restore, because LicenseManager
							// refuses to set CurrentContext while the context is locked.
							System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
							System.ComponentModel.LicenseManager.CurrentContext = current;
						}
					}
				}
				else {
					// Outside a web request, or at design time, the licence is validated in the
					// current context and kept. LicenseManager.Validate throws LicenseException
					// when no valid licence is granted, which ends construction; rtk_pass stays
					// false on this path too.
					license = System.ComponentModel.LicenseManager.Validate(typeof(Uspsshipintl), this);
				}
		}
		
		/// <summary>
		/// Releases the licence first and clears the field, so a later call does not dispose it
		/// again. It then disposes the engine, whose reference stays in obj.
		/// </summary>
		private void MyDispose() {
			if (license != null) {
				license.Dispose();
				license = null;
			}
			if (obj != null) obj.Dispose();
		}

		// Properties


	/// <summary>
	/// Runtime license key (derived automatically from the development license).
	/// </summary>
	[DefaultValue("")]
	[Category("USPSShipIntl")]
	[Description("Runtime license key (derived automatically from the development license).")]
	[Browsable(false)]
	[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
	public string RuntimeLicense {
		get {
			// A stored non-empty key is returned at once, without consulting LicenseHelper.
			if ((rtk != null) && (rtk.Length > 0)) return rtk;
			try {
				int i = 0;
				// GetKey receives the index 0 by reference, and whatever it writes back is
				// ignored. Its result, null included, is cached in rtk, and any exception is
				// swallowed.
				rtk = MimeCore.LicenseHelper.GetKey(43, typeof(Uspsshipintl), ref i);
			}
			catch (System.Exception) {
			}
			// Never returns null: a missing key reads as the empty string.
			return rtk == null ? "" : rtk;
		}
		set {
			// Null and empty values are ignored and the previous key is kept. For example, setting
			// "-" first stores "-" here; the next check then clears rtk to null, so the following
			// read asks GetKey again.
			if ((value != null) && value.Length > 0) rtk = value;
			if (value == "-") rtk = null;
		}
	}

	/// <summary>
	/// Releases resources prior to the component being destroyed.
	/// </summary>
	public override void Dispose() {
		// The finally block makes sure base.Dispose runs even when releasing the licence or the
		// engine throws.
		try {
			MyDispose();
		}
		finally {
			base.Dispose();
		}
	}

		/// <summary>
		/// Information about the component.
		/// </summary>
		[DefaultValue("Shipping Integrator V5 - www.nsoftware.com")]
		[Description("Information about the component. Click to visit the product web page.")]
		[Editor(typeof(AboutUspsshipintlTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[ParenthesizePropertyName(true)]
		public string About {
			// Returns fixed text whatever the engine state. The empty setter lets a designer
			// assign the property with no effect.
			get {
				return "Shipping Integrator V5 [Build 5512]";
			}
			set {}
		}

		// Events
		
		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			// Synchronized locks on this instance, so adding or removing handlers on any of the
			// four events is serialised against the others on the same control.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onErrorHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onErrorHandler -= value; }
		}
		
		/// <summary>
		/// Notification returned by the server upon successful request (if applicable).
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onNotificationHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onNotificationHandler -= value; }
		}
		
		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onSSLServerAuthenticationHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onSSLServerAuthenticationHandler -= value; }
		}
		
		/// <summary>
		/// Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onSSLStatusHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onSSLStatusHandler -= value; }
		}
		
		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
			// Both accessors go straight to the engine and bypass the syncObj field.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}
		
		/* fire events */
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// Raises OnError for an engine error. If the handler itself throws, the exception is
			// wrapped in an EngineException built with -1 and the handler's message after
			// "External application error: ", then passed to obj.ReportError. Unlike the other
			// Fire methods, this one does not raise OnError again for that failure.
			if (onErrorHandler != null) {
				UspsshipintlErrorEventArgs e = new UspsshipintlErrorEventArgs() ;
				// Charset is copied from the engine each time an event fires, not cached in the
				// control.
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;e._Description = description;
				try {
				onErrorHandler(this, e);
				}catch (System.Exception ex) {
					MimeCore.EngineException localobj = new MimeCore.EngineException (ex, -1, "External application error: " + ex.Message);
					obj.ReportError(localobj);
				}

			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			// Runs only with a subscriber, and copies the message into fresh event arguments for
			// each notification.
			if (onNotificationHandler != null) {
				UspsshipintlNotificationEventArgs e = new UspsshipintlNotificationEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
				onNotificationHandler(this, e);
				}catch (System.Exception ex) {
					// For example, a handler that throws with the message "bad input" yields the
					// description "External application error: bad input".
					MimeCore.EngineException localobj = new MimeCore.EngineException (ex, -1, "External application error: " + ex.Message);
					// When OnError has subscribers, they see the wrapped failure first, with code
					// and description read back from it; this second argument object gets no
					// Charset. ReportError follows whether or not OnError has subscribers.
					if (onErrorHandler != null) {
						UspsshipintlErrorEventArgs err = new UspsshipintlErrorEventArgs();
						err._ErrorCode = localobj.GetCode();
						err._Description = localobj.GetDescription();
						onErrorHandler(this, err);
					}
					obj.ReportError(localobj);
				}


			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// accept is an in/out flag with at least one element: accept[0] seeds e._Accept, and
			// the handler's final value is copied back afterwards. For example, the engine passes
			// {false}, the handler sets Accept to true, and accept[0] becomes true. With no
			// subscriber the array is left untouched.
			if (onSSLServerAuthenticationHandler != null) {
				UspsshipintlSSLServerAuthenticationEventArgs e = new UspsshipintlSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;e._CertSubject = certSubject;e._CertIssuer = certIssuer;e._Status = status;e._Accept = accept[0];
				try {
				onSSLServerAuthenticationHandler(this, e);
				}catch (System.Exception ex) {
					MimeCore.EngineException localobj = new MimeCore.EngineException (ex, -1, "External application error: " + ex.Message);
					if (onErrorHandler != null) {
						UspsshipintlErrorEventArgs err = new UspsshipintlErrorEventArgs();
						err._ErrorCode = localobj.GetCode();
						err._Description = localobj.GetDescription();
						onErrorHandler(this, err);
					}
					obj.ReportError(localobj);
				}

				// The copy-back comes after the catch block, so a value set before a handler
				// throws still reaches the array once ReportError returns.
				accept[0] = e._Accept;

			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Follows the same pattern as FireNotification: subscriber check, Charset, handler,
			// and on failure OnError and then ReportError.
			if (onSSLStatusHandler != null) {
				UspsshipintlSSLStatusEventArgs e = new UspsshipintlSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
				onSSLStatusHandler(this, e);
				}catch (System.Exception ex) {
					MimeCore.EngineException localobj = new MimeCore.EngineException (ex, -1, "External application error: " + ex.Message);
					if (onErrorHandler != null) {
						UspsshipintlErrorEventArgs err = new UspsshipintlErrorEventArgs();
						err._ErrorCode = localobj.GetCode();
						err._Description = localobj.GetDescription();
						onErrorHandler(this, err);
					}
					obj.ReportError(localobj);
				}


			}
		}
		
		/// <summary>
		/// Items being shipped inside this package.
		/// </summary>
		/// <remarks>
		/// This property is not available at design time.
		/// </remarks>		
		[Category("USPSShipIntl")]
		[Browsable(false)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[Description("Items being shipped inside this package.")]
		public CommodityDetailList Commodities {
			// Builds a new list wrapper over obj.GetSettings() on every read. Engine errors
			// surface as InShipException rather than the control-specific exception.
			get {
				try {
					return new CommodityDetailList(this.obj.GetSettings(), false);
				}catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Description("A set of properties related to firewall access.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public Firewall Firewall 
		{
			get {
				try {
					// A null from the engine stays null; otherwise the engine data is wrapped in a
					// new Firewall on each read.
					MimeCore.FirewallData val = this.obj.GetFirewall();
					return (val == null) ? null : new Firewall(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					// Null clears the engine setting; otherwise the wrapper is unwrapped back to
					// engine data.
					this.obj.SetFirewall((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		/// <summary>
		/// Designer hook: Firewall is persisted only when the engine returns a value. Because this
		/// calls the getter, an engine error surfaces during serialisation.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall()
		{
			return !((this.Firewall == null));
		}
		
		/// <summary>
		/// A collection of packages contained in the shipment.
		/// </summary>
		/// <remarks>
		/// This property is not available at design time.
		/// </remarks>	
		[Browsable(false)]
		[Description("A collection of packages contained in the shipment.")]
		[Category("USPSShipIntl")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public PackageDetailList Packages {
			get {
				try {
					// Reads through the LabelRequest view of the engine. As with Commodities, the
					// list is rebuilt on each read and errors become InShipException.
					return new PackageDetailList(((MimeCore.LabelRequest)obj).GetCertify(), false);
				}catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// A set of properties related to proxy access.
		/// </summary>
		[Description("A set of properties related to proxy access.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public Proxy Proxy 
		{
			get {
				try {
					MimeCore.ProxyEntry val = this.obj.GetProxy();
					return (val == null) ? null : new Proxy(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetProxy((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy()
		{
			return !((this.Proxy == null));
		}
		
		/// <summary>
		/// Identifies the recipient's address.
		/// </summary>
		[Description("Identifies the recipient's address.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public AddressDetail RecipientAddress 
		{
			get {
				try {
					// The getter and setter use different engine calls: reads come from the
					// LabelRequest view's GetResponseText, and writes go through SetToAddress.
					MimeCore.AddressData val = ((MimeCore.LabelRequest)this.obj).GetResponseText();
					return (val == null) ? null : new AddressDetail(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetToAddress((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress()
		{
			return RecipientAddress != null;
		}
		
		/// <summary>
		/// Identifies the recipient's contact info.
		/// </summary>
		[Description("Identifies the recipient's contact info.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public ContactDetail RecipientContact 
		{
			get {
				try {
					// Reads through the LabelRequest view's GetRequestText and writes through
					// SetRecipient.
					MimeCore.Address2 val = ((MimeCore.LabelRequest)this.obj).GetRequestText();
					return (val == null) ? null : new ContactDetail(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetRecipient((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientContact()
		{
			return RecipientContact != null;
		}
		
		/// <summary>
		/// Identifies the sender's address.
		/// </summary>
		[Description("Identifies the sender's address.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public AddressDetail SenderAddress 
		{
			get {
				try {
					// The sender address is read with the LabelRequest view's GetPostageProvider
					// and written with SetFromAddress.
					MimeCore.AddressData val = ((MimeCore.LabelRequest)this.obj).GetPostageProvider();
					return (val == null) ? null : new AddressDetail(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetFromAddress((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress()
		{
			return this.SenderAddress != null;
		}
		
		/// <summary>
		/// Identifies the sender's contact info.
		/// </summary>
		[Description("Identifies the sender's contact info.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public ContactDetail SenderContact 
		{
			get {
				try {
					// The sender contact is read with the LabelRequest view's GetFlags and written
					// with SetFromName.
					MimeCore.Address2 val = ((MimeCore.LabelRequest)this.obj).GetFlags();
					return (val == null) ? null : new ContactDetail(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetFromName((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderContact()
		{
			return this.SenderContact != null;
		}
		
		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public Certificate SSLAcceptServerCert 
		{
			get {
				try {
					// Uses the same null-preserving wrap and unwrap as Firewall, applied to
					// certificate data.
					MimeCore.CertificateData val = this.obj.GetSslAcceptServerCert();
					return (val == null) ? null : new Certificate(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetSslAcceptServerCert((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert()
		{
			return this.SSLAcceptServerCert != null;
		}
		
		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[Description("The certificate to be used during SSL negotiation.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLCert 
		{
			get {
				try {
					// The client certificate follows the same pattern: null stays null, and
					// anything else is wrapped on read and unwrapped on write.
					MimeCore.CertificateData val = this.obj.GetSslCert();
					return (val == null) ? null : new Certificate(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetSslCert((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert()
		{
			return this.SSLCert != null;
		}
		
		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Description("The server certificate for the last established connection.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[ReadOnly(true)]
		public Certificate SSLServerCert 
		{
			get {
				try {
					// Read-only certificate from the last connection; a null from the engine stays
					// null.
					MimeCore.CertificateData val = this.obj.GetSslServerCert();
					return (val == null) ? null : new Certificate(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		/// <summary>
		/// Always false, so the designer never persists the read-only server certificate.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert()
		{
			return false;
		}
		
		/// <summary>
		/// Login information for USPS.
		/// </summary>
		[Browsable(true)]
		[Description("Login information for USPS.")]
		[Category("USPSShipIntl")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public USPSAccount USPSAccount 
		{
			get {
				try {
					// The getter goes through the PostageApiClient view of the engine, while the
					// setter calls SetSettings directly.
					MimeCore.ShipAddress val = ((MimeCore.PostageApiClient)this.obj).GetSettings();
					return (val == null) ? null : new USPSAccount(val);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetSettings((value == null) ? null : value.Unwrap());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeUSPSAccount()
		{
			return !((this.USPSAccount == null));
		}
		
		
		/// <summary>
		/// Barcode number required by Customs Service.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Category("USPSShipIntl")]
		[Description("Barcode number required by Customs Service.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string BarcodeNumber 
		{
			get {
				try {
					// Read-only: there is no setter, it is hidden from designer serialisation, and
					// its DefaultValue of "" is only designer metadata.
					return this.obj.HasFlagBnd();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		/// <summary>
		/// Certificate number (if known or included in the package).
		/// </summary>
		[Description("Certificate number (if known or included in the package).")]
		[Category("USPSShipIntl")]
		[DefaultValue("")]
		[Browsable(true)]
		public string CertificateNumber 
		{
			get {
				try {
					return this.obj.HasFlagBne();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					// Writes go through SetImageParameters, the first call the constructor seeds
					// with an empty string; reads come from HasFlagBne.
					this.obj.SetImageParameters(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		/// <summary>
		/// Comments on the package being shipped.
		/// </summary>
		[Description("Comments on the package being shipped.")]
		[Category("USPSShipIntl")]
		[DefaultValue("")]
		[Browsable(true)]
		public string Comments 
		{
			get {
				try {
					return this.obj.HasFlagBms();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetComments(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Description of items being shipped.
		/// </summary>
		[Browsable(true)]
		[Description("Description of items being shipped.")]
		[DefaultValue(UspsshipintlContents.ctSample)]
		[Category("USPSShipIntl")]
		public UspsshipintlContents Contents 
		{
			get {
				try {
					// The engine's int is cast to the enum without a range check, so an undefined
					// number passes through as an unnamed enum value. The setter casts the enum
					// back to int.
					return (UspsshipintlContents) this.obj.HasFlagMo();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetContentsType((int) value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Country where the goods originated.
		/// </summary>
		[Browsable(true)]
		[Description("Country where the goods originated.")]
		[DefaultValue("")]
		[Category("USPSShipIntl")]
		public string CountryOfOrigin 
		{
			get {
				try {
					return this.obj.HasFlagMu();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					// This is the same engine call the constructor seeds with an empty string.
					this.obj.GetWeightPounds(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// User-assigned number for internal use.
		/// </summary>
		[Category("USPSShipIntl")]
		[Description("User-assigned number for internal use.")]
		[Browsable(true)]
		[DefaultValue("")]
		public string CustomerId 
		{
			get {
				try {
					// Both accessors use the LabelRequest view: HasFlagAud to read and
					// GetCountryName to write.
					return ((MimeCore.LabelRequest)this.obj).HasFlagAud();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					((MimeCore.LabelRequest)this.obj).GetCountryName(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Filename where the customs form required to mail to destination country can be saved to (optional).
		/// </summary>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("Filename where the customs form required to mail to destination country can be saved to (optional).")]
		public string CustomsFormFile 
		{
			get {
				try {
					return this.obj.HasFlagMr();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					// Writes use GetTotalOunces; reads come from HasFlagMr.
					this.obj.GetTotalOunces(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Image of customs form instructions.
		/// </summary>
		/// <remarks>
		/// This property is read-only and not available at design time.
		/// </remarks>
		[Description("Image of customs form instructions.")]
		[Category("USPSShipIntl")]
		[Browsable(false)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public byte[] CustomsFormInstructionsB 
		{
			get {
				try {
					// Raw bytes straight from the engine, hidden from the designer.
					// CustomsFormInstructions reads the same data as text.
					return this.obj.HasFlagMy();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		/// <summary>
		/// Image of customs form instructions.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Description("Image of customs form instructions.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string CustomsFormInstructions 
		{
			get {
				try {
					// Decodes the same HasFlagMy bytes with the engine's charset at read time, so
					// both properties reflect one engine value.
					return MimeCore.TextDecoder.Decode(this.obj.HasFlagMy(), this.obj.GetCharset());
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Filename and location to save the CustomsFormInstructions to.
		/// </summary>
		[Browsable(true)]
		[Description("Filename and location to save the CustomsFormInstructions to.")]
		[DefaultValue("")]
		[Category("USPSShipIntl")]
		public string CustomsFormInstructionsFile 
		{
			get {
				try {
					return this.obj.HasFlagMq();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					// Writes go through GetWeightOunces; reads go through HasFlagMq.
					this.obj.GetWeightOunces(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Sender's selection of the type of delivery.
		/// </summary>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[Description("Sender's selection of the type of delivery.")]
		[DefaultValue(UspsshipintlDeliveryTypes.dtAirmail)]
		public UspsshipintlDeliveryTypes DeliveryType 
		{
			get {
				try {
					return (UspsshipintlDeliveryTypes) this.obj.HasFlagMv();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					// The enum is passed to GetSizeName as its int, and the read side casts
					// HasFlagMv's int back to the enum.
					this.obj.GetSizeName((int) value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// HS Tariff Number that applies to the entire contents of the package being shipped.
		/// </summary>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[Description("HS Tariff Number that applies to the entire contents of the package being shipped.")]
		[DefaultValue("")]
		public string HSTariffNumber 
		{
			get {
				try {
					return this.obj.GetHsTariffNumber();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetHsTariffNumber(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Determines how the labels will be formatted for printing.
		/// </summary>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DefaultValue(UspsshipintlImageLayouts.ilOnePerFile)]
		[Description("Determines how the labels will be formatted for printing.")]
		public UspsshipintlImageLayouts ImageLayout 
		{
			get {
				try {
					// Read via GetImageLayout and written via GetPackageTypeName with the enum's
					// int, which the constructor seeds with 0.
					return (UspsshipintlImageLayouts) this.obj.GetImageLayout();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.GetPackageTypeName((int) value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Indicates the indemnity coverage for the package.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[Description("Indicates the indemnity coverage for the package.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string IndemnityCoverage 
		{
			get {
				try {
					// Read-only value reported by the engine; there is no setter.
					return this.obj.GetParcelIndemnityCoverage();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		/// <summary>
		/// Insurance number, if known.
		/// </summary>
		[Category("USPSShipIntl")]
		[Description("Insurance number, if known.")]
		[DefaultValue("")]
		[Browsable(true)]
		public string InsurancePolicy 
		{
			get {
				try {
					return this.obj.GetInsuredNumber();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetInsuredNumber(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Invoice number if known or included in the package.
		/// </summary>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[Description("Invoice number if known or included in the package.")]
		[DefaultValue("")]
		public string InvoiceNumber 
		{
			get {
				try {
					return this.obj.GetInvoiceNumber();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetInvoiceNumber(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Type of label image.
		/// </summary>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Type of label image.")]
		[DefaultValue(UspsshipintlLabelImageTypes.sitNone)]
		public UspsshipintlLabelImageTypes LabelImageType 
		{
			get {
				try {
					// Reads the LabelRequest view's HasFlagBne and casts it to the enum, while
					// writes go to SetImageType on the engine directly.
					return (UspsshipintlLabelImageTypes) ((MimeCore.LabelRequest)this.obj).HasFlagBne();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetImageType((int) value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Import License number if known, or included in package.
		/// </summary>
		[Description("Import License number if known, or included in package.")]
		[Category("USPSShipIntl")]
		[DefaultValue("")]
		[Browsable(true)]
		public string LicenseNumber 
		{
			get {
				try {
					return this.obj.GetLicenseNumber();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetLicenseNumber(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Postal Office Zip Code where the item will be mailed (if different from ZipCode ).
		/// </summary>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Postal Office Zip Code where the item will be mailed (if different from ZipCode ).")]
		[DefaultValue("")]
		public string MailingLocation 
		{
			get {
				try {
					// Uses the LabelRequest view for both reading and writing. The write call is
					// the cast GetWeightPounds that the constructor also seeds with an empty
					// string.
					return ((MimeCore.LabelRequest)this.obj).HasFlagMo();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					((MimeCore.LabelRequest)this.obj).GetWeightPounds(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Indicates what to do with the package in case it is undeliverable.
		/// </summary>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Indicates what to do with the package in case it is undeliverable.")]
		[DefaultValue(UspsshipintlNonDeliveryOptions.ndoReturn)]
		public UspsshipintlNonDeliveryOptions NonDeliveryOption 
		{
			get {
				try {
					return (UspsshipintlNonDeliveryOptions) this.obj.GetNonDeliveryOption();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					// Writes the enum's int through GetLabelSizeName, which the constructor seeds
					// with 0.
					this.obj.GetLabelSizeName((int) value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Additional information returned by the USPS Server .
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Additional information returned by the USPS Server .")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string Notes 
		{
			get {
				try {
					// Read-only output from the engine; there is no setter.
					return this.obj.GetNotes();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Additional mailing information based on country of destination.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Additional mailing information based on country of destination.")]
		[ReadOnly(true)]
		[DefaultValue("")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public string Observations 
		{
			get {
				try {
					return this.obj.GetObservations();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// The postage provider to use.
		/// </summary>
		[Description("The postage provider to use.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DefaultValue(UspsshipintlPostageProviders.ppNone)]
		public UspsshipintlPostageProviders PostageProvider 
		{
			get {
				try {
					// Read through the PostageApiClient view and written directly; the constructor
					// seeds provider 0.
					return (UspsshipintlPostageProviders) ((MimeCore.PostageApiClient)this.obj).GetPostageProvider();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetPostageProvider((int) value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// List of items prohibited from mailing to the destination country.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[Description("List of items prohibited from mailing to the destination country.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string Prohibitions 
		{
			get {
				try {
					return this.obj.GetProhibitions();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Corresponds to the person's Customs Reference field that appears on the shipping label.
		/// </summary>
		[Category("USPSShipIntl")]
		[Description("Corresponds to the person's Customs Reference field that appears on the shipping label.")]
		[DefaultValue("")]
		[Browsable(true)]
		public string RecipientCustomsReference 
		{
			get {
				try {
					// A plain pair of engine getter and setter, which the constructor seeds with
					// an empty string.
					return this.obj.GetToReference();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetToReference(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Additional regulations for shipping to the destination country.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Additional regulations for shipping to the destination country.")]
		[ReadOnly(true)]
		[DefaultValue("")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public string Regulations 
		{
			get {
				try {
					return this.obj.GetRegulations();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Customs forms required to mail packages to destination country.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Customs forms required to mail packages to destination country.")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string RequiredCustomsForms 
		{
			get {
				try {
					// Read-only list of forms reported by the engine.
					return this.obj.GetCustomsForms();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Restrictions on items being shipped based on country of destination.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[Description("Restrictions on items being shipped based on country of destination.")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string Restrictions 
		{
			get {
				try {
					return this.obj.GetRestrictions();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Insurance amount, if known.
		/// </summary>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Insurance amount, if known.")]
		[DefaultValue("")]
		public string SDRInsuredValue 
		{
			get {
				try {
					// A plain getter and setter pair, seeded empty by the constructor.
					return this.obj.GetSdrInsuredValue();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetSdrInsuredValue(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Special Drawing Right calculated on TotalValue .
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Browsable(true)]
		[Category("USPSShipIntl")]
		[Description("Special Drawing Right calculated on TotalValue .")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string SDRValue 
		{
			get {
				try {
					// Read-only value computed by the engine; nothing in this control sets it.
					return this.obj.GetSdrValue();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Corresponds to the person's Customs Reference field that appears on the shipping label.
		/// </summary>
		[Description("Corresponds to the person's Customs Reference field that appears on the shipping label.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DefaultValue("")]
		public string SenderCustomsReference 
		{
			get {
				try {
					return this.obj.GetFromCustomsReference();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetFromCustomsReference(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// The mail service type when shipping to the CountryCode .
		/// </summary>
		/// <remarks>
		/// This property is not available at design time.
		/// </remarks>
		[Browsable(false)]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[Category("USPSShipIntl")]
		[Description("The mail service type when shipping to the CountryCode .")]
		[DefaultValue(ServiceTypes.stUnspecified)]
		public ServiceTypes ServiceType 
		{
			get {
				try {
					// Not browsable, hidden from serialisation and, unlike the other writable
					// scalars, not seeded by the constructor, so it starts with whatever value the
					// engine holds.
					return (ServiceTypes) this.obj.GetInternationalServiceType();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetInternationalServiceType((int) value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Date package will be mailed.
		/// </summary>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[Description("Date package will be mailed.")]
		[DefaultValue("")]
		public string ShipDate 
		{
			get {
				try {
					// Read through the LabelRequest view's HasFlagMy, which returns a string here.
					// That differs from the byte array returned by obj.HasFlagMy for
					// CustomsFormInstructionsB.
					return ((MimeCore.LabelRequest)this.obj).HasFlagMy();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetShipDate(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Contains the collection of special services offered by USPS on shipment level.
		/// </summary>
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DefaultValue(0L)]
		[Description("Contains the collection of special services offered by USPS on shipment level.")]
		public long ShipmentSpecialServices 
		{
			get {
				try {
					// A long value read through the PostageApiClient view and written directly;
					// the constructor's SetFlags(0) matches the DefaultValue of 0L.
					return ((MimeCore.PostageApiClient)this.obj).GetFlags();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetFlags(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[DefaultValue(60)]
		[Description("A timeout for the component.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		public int Timeout 
		{
			get {
				try {
					// Read through the ITimeoutSettings view. The constructor sets 60, which
					// matches the DefaultValue.
					return ((MimeCore.ITimeoutSettings)this.obj).GetTimeout();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					this.obj.SetTimeout(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// Total value of all items being shipped.
		/// </summary>
		/// <remarks>
		/// This property is read-only.
		/// </remarks>
		[Description("Total value of all items being shipped.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		[DefaultValue("")]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string TotalValue 
		{
			get {
				try {
					// Read-only; no setter exists, unlike SDRInsuredValue.
					return this.obj.GetTotalValue();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
		
		/// <summary>
		/// The transaction Id.
		/// </summary>
		[DefaultValue("")]
		[Description("The transaction Id.")]
		[Category("USPSShipIntl")]
		[Browsable(true)]
		public string TransactionId 
		{
			get {
				try {
					// Uses the LabelRequest view in both directions: HasFlagMq reads and
					// SetComment writes.
					return ((MimeCore.LabelRequest)this.obj).HasFlagMq();
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
			set {
				try {
					((MimeCore.LabelRequest)this.obj).SetComment(value);
				}catch (MimeCore.EngineException ex) {
					throw new InShipUspsshipintlException(ex);
				}
			}
		}
		
	
		// Methods
		
		public string Config(string configurationString) {
			// Licence gate shared by every action method. The first call validates rtk with
			// LicenseHelper.ValidateKey, and the flag is set only after it returns, so a
			// validation that throws is retried on the next call.
			if (!this.rtk_pass) {
				MimeCore.LicenseHelper.ValidateKey(43, typeof(Uspsshipintl), this.rtk);
				this.rtk_pass = true;
			}
			// Exact, case-sensitive match. "NodeID" is answered locally from ConfigDefaults,
			// without reaching the engine or its exception translation.
			if (configurationString == "NodeID") return MimeCore.ConfigDefaults.GetNodeId();
			try {
				// Any other configuration string goes to the engine through its LicenseChecker
				// view, and the result is returned as text.
				return ((MimeCore.LicenseChecker) this.obj).GetConfig(configurationString);
			}catch (MimeCore.EngineException ex) {
				throw new InShipUspsshipintlException(ex);
			}
		}
		
		
		/// <summary>
		/// Instructs the component to fetch customs form CN22.
		/// </summary>
		public void GetFormCN22() {
			if (!this.rtk_pass) {
				MimeCore.LicenseHelper.ValidateKey(43, typeof(Uspsshipintl), this.rtk);
				this.rtk_pass = true;
			}
			try {
				// Runs after the gate, so the runtime key has been validated once on this instance
				// before the CN22 request is built.
				this.obj.BuildCn22Request();
			}catch (MimeCore.EngineException ex) {
				throw new InShipUspsshipintlException(ex);
			}
		}
		
		
		/// <summary>
		/// Instructs the component to fetch customs form CP72.
		/// </summary>
		public void GetFormCP72() {
			if (!this.rtk_pass) {
				MimeCore.LicenseHelper.ValidateKey(43, typeof(Uspsshipintl), this.rtk);
				this.rtk_pass = true;
			}
			try {
				// Same gate, then BuildCp72Request; engine failures surface as
				// InShipUspsshipintlException.
				this.obj.BuildCp72Request();
			}catch (MimeCore.EngineException ex) {
				throw new InShipUspsshipintlException(ex);
			}
		}
		
		
		/// <summary>
		/// Instructs the component to fetch the label for packages that were successfully shipped.
		/// </summary>
		public void GetPackageLabel() {
			if (!this.rtk_pass) {
				MimeCore.LicenseHelper.ValidateKey(43, typeof(Uspsshipintl), this.rtk);
				this.rtk_pass = true;
			}
			try {
				// After the gate, the label request goes out through RequestPostage; engine
				// failures surface as InShipUspsshipintlException.
				this.obj.RequestPostage();
			}catch (MimeCore.EngineException ex) {
				throw new InShipUspsshipintlException(ex);
			}
		}
		
		
		/// <summary>
		/// Instructs the component to reset its state.
		/// </summary>
		public void Reset() {
			if (!this.rtk_pass) {
				MimeCore.LicenseHelper.ValidateKey(43, typeof(Uspsshipintl), this.rtk);
				this.rtk_pass = true;
			}
			try {
				// Reset also passes through the licence gate before clearing engine state with
				// ResetState.
				this.obj.ResetState();
			}catch (MimeCore.EngineException ex) {
				throw new InShipUspsshipintlException(ex);
			}
		}
				
	}
}
