/*
 * Puts a shipping engine behind an ASP.NET server control that designers can edit. Nearly every
 * property and method forwards to one ShipmentRequestWriter built in the constructor. Values from
 * the engine are wrapped in public detail types on the way out and unwrapped on the way in, and
 * engine exceptions are rethrown as component exceptions. The constructor first seeds engine
 * defaults, then takes one of four license paths. rtk_pass records whether a deferred license
 * check is still owed, and each public method performs it on first use. The Fire methods raise the
 * events and keep exceptions thrown by handler code away from the engine.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using nsoftware.InShip;
using MimeCore;
using Microsoft.Win32;

namespace nsoftware.InShip{
	/// <summary>
	/// LicenseProvider names the provider class that LicenseManager.Validate consults for this
	/// type, and DefaultEvent makes OnSSLStatus the event a designer offers first. Deriving from
	/// Control lets the component sit on a Web Forms page. The class also implements two MimeCore
	/// interfaces, and the constructor hands this instance to the engine.
	/// </summary>
	[LicenseProvider(typeof(UpsshipintlExtraValues))]
	[DefaultEvent("OnSSLStatus")]
	public class Upsshipintl : System.Web.UI.Control, MimeCore.IShipErrorNotifier, MimeCore.IComponentEvents {
		/// <summary>
		/// The single engine object behind the component, created once in the constructor and
		/// disposed in MyDispose. Many getters cast it to UpsRequest, ShipmentClient or
		/// ITimeoutSettings, and the cast decides which of several same-named members runs, so keep
		/// each cast as written when editing a property.
		/// </summary>
		private MimeCore.ShipmentRequestWriter obj;
		/// <summary>
		/// A fresh object per instance, passed to the engine together with this component; SyncRoot
		/// reads and writes through the engine rather than through this field.
		/// </summary>
		private Object syncObj;
		/// <summary>
		/// Reads HttpContext.Current in a separate method so that GetHttpContext can wrap the
		/// access in its own try block.
		/// </summary>
		private static Object GetHttpContextBase()
		{
			return System.Web.HttpContext.Current;
		}

		/// <summary>
		/// Returns the current HTTP context, or null both when there is no request and when reading
		/// it throws. The constructor treats a non-null result as the sign to use the web licensing
		/// path.
		/// </summary>
		private static Object GetHttpContext() {
			try {
				return GetHttpContextBase();
			}
			catch {
				return null;
			}
		}

		/// <summary>
		/// The license key passed to the constructor or set through RuntimeLicense. It is what
		/// LicenseHelper.G receives in the deferred check at the top of each public method, and it
		/// may still be null at that point.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Holds the license returned by LicenseManager.Validate, which only the last constructor
		/// branch sets; MyDispose disposes it and clears it.
		/// </summary>
		private System.ComponentModel.License lob;

/// <summary>
/// Parameterless constructor for designers and page markup; it chains to the two-argument
/// constructor with no container and no key, so licensing falls to LicenseChecker.v or
/// LicenseManager.
/// </summary>
public Upsshipintl() : this(null,null)
{
}

/// <summary>
/// Supplies a runtime key without a container. Any non-null key, including an empty string, takes
/// the key branch of the license check unless LicenseChecker.v passes first.
/// </summary>
public Upsshipintl(string rtk) : this(null,rtk)
{
}


/// <summary>
/// Designer constructor: it registers the component in the container, so the container's own
/// disposal also disposes this component, and passes no runtime key.
/// </summary>
public Upsshipintl(IContainer container) : this(container,null)
{
}
		/// <summary>
		/// Shared by every instance as the key for LicenseManager.LockContext and UnlockContext, so
		/// the unlock in the finally block matches the lock taken a few lines earlier.
		/// </summary>
		static private readonly object licenseManagerLock = new object();

		/// <summary>
		/// False until a license step succeeds; while it is false, each public method calls
		/// LicenseHelper.G once before reaching the engine. Only the LicenseChecker.v branch and
		/// the key branch of the constructor set it, so the web branch and the LicenseManager
		/// branch leave that check to the first method call.
		/// </summary>
		bool rtk_pass=false;

/// <summary>
/// Container registration runs first, so the component is already in the container if a later step
/// throws. The engine defaults that follow mirror the DefaultValue attributes on the properties,
/// for example Timeout 60 and TotalCustomsValue "1". Because a designer omits values equal to their
/// DefaultValue from markup, the engine must already hold those values.
/// </summary>
public Upsshipintl(IContainer container, string rtk)
		{
			if (container != null) container.Add(this);
			try {
				// Created before the engine because ShipmentRequestWriter takes it, together with
				// this component, as a constructor argument.
				syncObj = new Object();
				this.obj = new ShipmentRequestWriter(this, syncObj);
				// Each call from here on puts one property's engine value into its default state.
				// They all run in one try block, so an EngineException from any call skips the
				// remaining calls and is dropped without reaching the caller.
				this.obj.SetAccessLicense("");
				this.obj.SetCodAmount("");
				((UpsRequest)this.obj).SetCodFundsCode(0);
				this.obj.SetFormFlags(0);
				this.obj.SetCurrencyCode3("");
				// Seeds the label image type with 0 through GetTypeLabel, the same call that the
				// LabelImageType setter makes with the enum value cast to int.
				this.obj.GetTypeLabel(0);
				this.obj.SetBlanketPeriod("");
				this.obj.SetPreferenceCriteria("");
				this.obj.SetProducerInfoCode(0);
				this.obj.SetReadyTime("");
				this.obj.SetCloseTime("");
				this.obj.SetPickupDate("");
				this.obj.SetShipmentDescription("");
				this.obj.SetPackageNumber("");
				// 0L matches DefaultValue(0L) on ShipmentSpecialServices, whose setter makes the
				// same AddSpecialService call.
				this.obj.AddSpecialService(0L);
				// 60 matches DefaultValue(60) on Timeout, whose setter also passes its value to Z.
				this.obj.Z(60);
				// TotalCustomsValue is the only string property seeded with "1" rather than an
				// empty string, matching its DefaultValue("1").
				this.obj.SetInvoiceTotal("1");

			} catch (MimeCore.EngineException e) {
			}

			// License path one: when LicenseChecker.v returns true, the instance is marked
			// licensed and no other path runs, even if a key was passed.
			if(MimeCore.LicenseChecker.v()) {
				rtk_pass = true;

			}
			else if (rtk != null) {
						// License path two: an explicit key is stored and checked at once through
						// LicenseHelper.G. If G throws, the exception leaves the constructor and
						// rtk_pass stays false.
						this.rtk = rtk;
						MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);
						rtk_pass = true;
			}
			else if ((GetHttpContext() != null)&&(LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)) {
				// License path three, taken at runtime inside a web request. Locking on the
				// LicenseManager Type serialises this swap of the process-wide CurrentContext
				// among all callers that lock the same object, including other instances of this
				// class.
				lock (typeof(LicenseManager))
				{
                    // Saved so that the finally block can put the caller's context back after
                    // validation.
                    LicenseContext licenseContext = LicenseManager.CurrentContext;
					try {
						// CurrentContext is replaced before LockContext because LicenseManager
						// refuses to change CurrentContext while the context is locked. For the
						// same reason, the finally block unlocks before it restores the saved
						// context.
						LicenseManager.CurrentContext = new EmbeddedLicenseContext();

						LicenseManager.LockContext(licenseManagerLock);
						// The returned license is discarded and any exception is swallowed. A
						// failed check here therefore leaves rtk_pass false, and the deferred
						// check in the first method call still applies.
						LicenseManager.Validate(typeof(Upsshipintl), this);
					} catch (Exception e) { } finally { 
						LicenseManager.UnlockContext(licenseManagerLock);
                        LicenseManager.CurrentContext = licenseContext;
					}
				}
			}
			else {
				// License path four, used at design time or outside a web request. Validate throws
				// a LicenseException when the provider grants no license, which aborts
				// construction; on success, the license is kept in lob until MyDispose.
				lob = LicenseManager.Validate(typeof(Upsshipintl), this);

			}

		}

		/// <summary>
		/// Releases the license first and clears lob, so a second call skips that step. obj is
		/// disposed but not cleared, so each later call disposes the engine again.
		/// </summary>
		void MyDispose()
		{
			if (lob != null)
			{
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(false),
		DefaultValue(""),
		Category("UPSShipIntl"),
		Description("Runtime license key (derived automatically from the development license).")
		]
		public string RuntimeLicense {

// Returns the stored key when it is non-empty. Otherwise it asks LicenseHelper.E for one, caches
// the result in rtk and returns it, and returns "" when E throws before assigning or yields null.
// Once a lookup succeeds the key is cached, so later reads no longer call E.
get {
				if ((rtk == null) || (rtk.Length <= 0)) {    
					try {
						int x = 0;
						rtk = MimeCore.LicenseHelper.E(33,typeof(Upsshipintl), ref x);
					} catch (Exception e) {}
					return (rtk == null) ? "" : rtk;
				}
				else return rtk;
			}
// Only non-empty values replace the key, so null and "" leave it unchanged. The value "-" is
// stored by the first test and then cleared by the second: setting "-" after a real key leaves rtk
// null, and the next get calls LicenseHelper.E again.
set{
				if ((value != null)&&(value.Length > 0)) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		/// The finally block runs Control's own disposal even if releasing the license or the
		/// engine throws.
		/// </summary>
		public override void Dispose()
		{
			try {
				MyDispose();
			} finally {
				base.Dispose();
			}
		}

		/// <summary>
		/// Writes the preview box only when there is no current HTTP request, which is the case
		/// inside a designer; during a real request the control renders nothing. The template
		/// receives the control itself as {0}, its ID as {1} and a fixed banner text as {2}.
		/// </summary>
		protected override void Render(System.Web.UI.HtmlTextWriter output) {
			if (HttpContext.Current == null) {
				output.Write(String.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
			}
		}


		/// <summary>
		/// Inline-styled box for the design surface: {0} is shown in bold, followed by {1}, with
		/// {2} on a second line; Render fills the placeholders with String.Format.
		/// </summary>
		static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

		[
		Description("Information about the component. Click to visit the product web page."),
		DefaultValue("Shipping Integrator V5 - www.vendor.example"),
		Editor(typeof(AboutUpsshipintlTypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
		ParenthesizePropertyName(true)
		]
		public string About {
			// Fixed text; the empty setter lets a designer show the property with its About editor
			// while never storing anything.
			get {
				return "Shipping Integrator V5 [Build 5512]";
			}
			set {
			}
		}

		#region Properties

		/// <summary>
		/// Content visibility makes a designer serialise the members of the detail object rather
		/// than code that assigns a new instance.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the UPS AccountNumber holder's address, if different from the sender's address.")
]
		public AddressDetail AccountAddress {
			// Shared pattern of every object-valued getter: a null engine value gives null, any
			// other value is wrapped in a new public object on each read, and an EngineException
			// is rethrown as InShipUpsshipintlException. The UpsRequest cast selects a
			// GetBillToAddress whose result is stored as AddressData; AccountContact reaches a
			// same-named member through ShipmentClient and stores an Address2.
			get {
				try {
					AddressData ret = ((UpsRequest)obj).GetBillToAddress();
                    return ret != null ? new AddressDetail(ret) : null;
                }
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			// Shared setter pattern: the engine receives the object returned by Unwrap, or null to
			// clear the value, with the same exception conversion.
			set {
				try {
					obj.SetBillToAddress(value != null ? ((MimeCore.AddressData)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		/// <summary>
		/// Designers call ShouldSerialize followed by the property name to decide whether to write
		/// a property out. Each of these checks goes through the public getter, so it builds a
		/// wrapper and can throw InShipUpsshipintlException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccountAddress() {
			return (AccountAddress != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the UPS AccountNumber holder's contact info if different from SenderContact .")
]
		public ContactDetail AccountContact {
			// The ShipmentClient cast picks the GetBillToAddress stored as Address2; SoldToContact
			// calls a GetBillToAddress directly on obj, which is also stored as Address2.
			get {
				try {
					Address2 ret = ((ShipmentClient)obj).GetBillToAddress();
                    return ret != null ? new ContactDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetShipperContact(value != null ? ((MimeCore.Address2)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccountContact() {
			return (AccountContact != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Contains specific details on Commercial Invoice (when this form is requested).")
]
		public CommercialInvoiceDetail CommercialInvoice {
			// GetCredentials called directly on obj is stored as RateQuote, while Payor and
			// UPSAccount call same-named members through ShipmentClient and UpsRequest and store a
			// PostalAddress and a CookieEntry.
			get {
				try {
					RateQuote ret = obj.GetCredentials();
                    return ret != null ? new CommercialInvoiceDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetInvoiceInfo(value != null ? ((MimeCore.RateQuote)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCommercialInvoice() {
			return (CommercialInvoice != null);
		}

		/// <summary>
		/// Browsable(false) keeps the collection out of the property grid; Content visibility still
		/// lets designer code fill its items.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(false),
		Category("UPSShipIntl"),
		Description("Collection of commodity line items.")
		]
		public CommodityDetailList Commodities {
			// Read-only: a new list object is built over obj.GetPackages() on every read. Unlike
			// the scalar getters, an EngineException becomes the general InShipException rather
			// than the component-specific one.
			get {
				try {
					return new CommodityDetailList(obj.GetPackages(), false); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipException e2 = new nsoftware.InShip.InShipException(e);
					throw e2;
				}
			}

		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the payor of duty and tax charges for the requested shipment.")
]
		public PayorDetail DutiesPayor {
			// GetShipToAddress called on obj without a cast is stored as PostalAddress;
			// RecipientAddress and RecipientContact reach same-named members through UpsRequest
			// and ShipmentClient.
			get {
				try {
					PostalAddress ret = obj.GetShipToAddress();
                    return ret != null ? new PayorDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetDutiesPayer(value != null ? ((MimeCore.PostalAddress)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeDutiesPayor() {
			return (DutiesPayor != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("A set of properties related to firewall access.")
]
		public Firewall Firewall {
			// The getter calls Mw with no argument and the setter calls it with one, so only the
			// argument list tells the two calls apart.
			get {
				try {
					FirewallData ret = obj.Mw();
                    return ret != null ? new Firewall(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.Mw(value != null ? ((MimeCore.FirewallData)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		/// <summary>
		/// The this qualifier makes plain that the property is meant, since the property shares its
		/// name with its type, Firewall.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return (this.Firewall != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(false),
		Category("UPSShipIntl"),
		Description("Collection of e-mail notifications to be sent.")
		]
		public NotifyDetailList Notify {
			// Same read-only list pattern as Commodities, built over the GetPackages reached
			// through ShipmentClient. Packages goes through UpsRequest and Commodities calls obj
			// directly, so each cast decides which GetPackages runs.
			get {
				try {
					return new NotifyDetailList(((ShipmentClient)obj).GetPackages(), false); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipException e2 = new nsoftware.InShip.InShipException(e);
					throw e2;
				}
			}

		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(false),
		Category("UPSShipIntl"),
		Description("A collection of packages contained in the shipment.")
		]
		public PackageDetailList Packages {
			// Like the other collections, it has no setter and builds a new list wrapper on each
			// read.
			get {
				try {
					return new PackageDetailList(((UpsRequest)obj).GetPackages(), false); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipException e2 = new nsoftware.InShip.InShipException(e);
					throw e2;
				}
			}

		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the payor of transportation charges for the requested shipment.")
]
		public PayorDetail Payor {
			// The ShipmentClient cast selects the GetCredentials stored as PostalAddress, the same
			// type the setter hands to SetCharge.
			get {
				try {
					PostalAddress ret = ((ShipmentClient)obj).GetCredentials();
                    return ret != null ? new PayorDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetCharge(value != null ? ((MimeCore.PostalAddress)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializePayor() {
			return (Payor != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("A set of properties related to proxy access.")
]
		public Proxy Proxy {
			// Reads through obj.LO and writes through obj.Fx; a null value passed to the setter is
			// forwarded to Fx as null.
			get {
				try {
					ProxyEntry ret = obj.LO();
                    return ret != null ? new Proxy(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.Fx(value != null ? ((MimeCore.ProxyEntry)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return (this.Proxy != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the recipient's address.")
]
		public AddressDetail RecipientAddress {
			// The UpsRequest cast selects the GetShipToAddress stored as AddressData, which is the
			// type the setter passes to SetShipToAddress.
			get {
				try {
					AddressData ret = ((UpsRequest)obj).GetShipToAddress();
                    return ret != null ? new AddressDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetShipToAddress(value != null ? ((MimeCore.AddressData)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return (RecipientAddress != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the recipient's contact info.")
]
		public ContactDetail RecipientContact {
			// The ShipmentClient cast selects the GetShipToAddress stored as Address2; the setter
			// writes through SetToContact.
			get {
				try {
					Address2 ret = ((ShipmentClient)obj).GetShipToAddress();
                    return ret != null ? new ContactDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetToContact(value != null ? ((MimeCore.Address2)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientContact() {
			return (RecipientContact != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Contains specific details on SED (when this form is requested).")
]
		public SEDDetail SED {
			// IsCertified on obj supplies the LicenseDetails wrapped as SEDDetail, and the setter
			// writes the unwrapped value through SetExportInfo.
			get {
				try {
					LicenseDetails ret = obj.IsCertified();
                    return ret != null ? new SEDDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetExportInfo(value != null ? ((MimeCore.LicenseDetails)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSED() {
			return (SED != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the sender's address.")
]
		public AddressDetail SenderAddress {
			// Goes through the UpsRequest cast to GetShipFromAddress, while SoldToAddress calls a
			// GetShipFromAddress on obj directly; both results are stored as AddressData.
			get {
				try {
					AddressData ret = ((UpsRequest)obj).GetShipFromAddress();
                    return ret != null ? new AddressDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetShipFromAddress(value != null ? ((MimeCore.AddressData)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {
			return (SenderAddress != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the sender's contact info.")
]
		public ContactDetail SenderContact {
			// The ShipmentClient cast selects the GetShipFromAddress stored as Address2, and the
			// setter writes through SetFromContact.
			get {
				try {
					Address2 ret = ((ShipmentClient)obj).GetShipFromAddress();
                    return ret != null ? new ContactDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetFromContact(value != null ? ((MimeCore.Address2)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderContact() {
			return (SenderContact != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the address of the party who imports and pays any duties due on the current shipment, or the end-user of the goods..")
]
		public AddressDetail SoldToAddress {
			// Reads with GetShipFromAddress on obj without a cast and writes with SetAddress.
			get {
				try {
					AddressData ret = obj.GetShipFromAddress();
                    return ret != null ? new AddressDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetAddress(value != null ? ((MimeCore.AddressData)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSoldToAddress() {
			return (SoldToAddress != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Identifies the contact info of the party who imports and pays any duties due on the current shipment.")
]
		public ContactDetail SoldToContact {
			// Reads with GetBillToAddress on obj without a cast and writes with SetConsignee.
			get {
				try {
					Address2 ret = obj.GetBillToAddress();
                    return ret != null ? new ContactDetail(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetConsignee(value != null ? ((MimeCore.Address2)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSoldToContact() {
			return (SoldToContact != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Editor(typeof(nsoftware.InShip.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
		Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")
]
		public Certificate SSLAcceptServerCert {
			// Follows the same wrap-and-unwrap pattern; the CertificateUITypeEditor attribute
			// gives the designer a custom editor for choosing the certificate.
			get {
				try {
					CertificateData ret = obj.MT();
                    return ret != null ? new Certificate(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.Mj(value != null ? ((MimeCore.CertificateData)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return (SSLAcceptServerCert != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Editor(typeof(nsoftware.InShip.CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
		Description("The certificate to be used during SSL negotiation.")
]
		public Certificate SSLCert {
			// Reads through obj.ME and writes through obj.MC, with null clearing the value.
			get {
				try {
					CertificateData ret = obj.ME();
                    return ret != null ? new Certificate(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.MC(value != null ? ((MimeCore.CertificateData)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return (SSLCert != null);
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		ReadOnly(true),
		Description("The server certificate for the last established connection.")
		]
		public Certificate SSLServerCert {
			// Has no setter; ReadOnly locks it in the property grid.
			get {
				try {
					CertificateData ret = obj.MA();
                    return ret != null ? new Certificate(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		/// <summary>
		/// Always false, because this value is only read from the engine and has no setter through
		/// which designer output could restore it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Login information for UPS.")
]
		public UPSAccount UPSAccount {
			// The UpsRequest cast selects the GetCredentials stored as CookieEntry, the type that
			// the setter passes to SetCredentials.
			get {
				try {
					CookieEntry ret = ((UpsRequest)obj).GetCredentials();
                    return ret != null ? new UPSAccount(ret) : null;
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetCredentials(value != null ? ((MimeCore.CookieEntry)value.Unwrap() ): null);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeUPSAccount() {
			return (this.UPSAccount != null);
		}

		/// <summary>
		/// Hidden visibility keeps this output out of designer-generated code, and Browsable(false)
		/// keeps the raw bytes out of the grid.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Category("UPSShipIntl"),
		ReadOnly(true),
		Description("Image of a COD Turn In Page.")
		]
		public byte[] CODReportB {
			// Returns the array from GetRawPayload, reached through the UpsRequest cast, without
			// wrapping it.
			get {
				try {
					return ((UpsRequest)obj).GetRawPayload();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}

		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(true),
		Category("UPSShipIntl"),
		DefaultValue(""),
		Description("Image of a COD Turn In Page.")
		]
		public String CODReport {
			// Builds a string from the same bytes as CODReportB by passing them, together with
			// obj.b(), to TextDecoder.x. obj.b() is also the value that every event argument
			// receives as its Charset.
			get {
				try {
					return TextDecoder.x(((UpsRequest)obj).GetRawPayload(), obj.b());
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		Browsable(true),
		Category("UPSShipIntl"),
		DefaultValue(""),
		Description("Filename and location to save the CODReport to.")
		]
		public String CODReportFile {
			// Written through SetAccessLicense, which the constructor calls with "" so the value
			// starts out as DefaultValue("") states.
			get {
				try {
					return ((UpsRequest)obj).GetAccessLicense();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetAccessLicense(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("The total amount to be collected on shipment level.")
		]
		public String CODTotalAmount {
			// The UpsRequest cast selects the GetCodAmount that returns a string; the constructor
			// seeds SetCodAmount with "".
			get {
				try {
					return ((UpsRequest)obj).GetCodAmount();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetCodAmount(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(UpsshipintlCODTypes.codtsCash),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("The code that indicates the type of funds that will be used for the COD payment.")
		]
		public UpsshipintlCODTypes CODType {
			// The enum travels as an int: the getter casts the UpsRequest GetCodFundsCode result
			// to UpsshipintlCODTypes, and the setter casts it back. An int with no named enum
			// member still converts without error.
			get {
				try {
					return (UpsshipintlCODTypes)((UpsRequest)obj).GetCodFundsCode();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					((UpsRequest)obj).SetCodFundsCode((int) value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(0),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Contains the collection of types for international forms that can associate an international shipment.")
		]
		public int FormTypes {
			// A plain int, read through a GetCodAmount called directly on obj, unlike the string
			// one reached through UpsRequest in CODTotalAmount. The constructor's SetFormFlags(0)
			// matches DefaultValue(0).
			get {
				try {
					return obj.GetCodAmount();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetFormFlags(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Category("UPSShipIntl"),
		ReadOnly(true),
		Description("Image of the international forms.")
		]
		public byte[] InternationalFormsB {
			// GetCodFundsCode called directly on obj supplies a byte array, unlike the int version
			// reached through UpsRequest in CODType.
			get {
				try {
					return obj.GetCodFundsCode();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}

		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(true),
		Category("UPSShipIntl"),
		DefaultValue(""),
		Description("Image of the international forms.")
		]
		public String InternationalForms {
			// Same decoding as CODReport, applied to the bytes that InternationalFormsB returns.
			get {
				try {
					return TextDecoder.x(obj.GetCodFundsCode(), obj.b());
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		Browsable(true),
		Category("UPSShipIntl"),
		DefaultValue(""),
		Description("Filename and location to save the InternationalForms to.")
		]
		public String InternationalFormsFile {
			// Reads with GetCurrencyCode on obj and writes with SetCurrencyCode3, which the
			// constructor seeds with "".
			get {
				try {
					return obj.GetCurrencyCode();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetCurrencyCode3(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(UpsshipintlLabelImageTypes.uitGIF),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Type of image or printer commands the shipping label is to be formatted in.")
		]
		public UpsshipintlLabelImageTypes LabelImageType {
			// GetCodAmount through the ShipmentClient cast yields the int that is cast to the
			// enum. The setter passes the int to GetTypeLabel, the same call the constructor makes
			// with 0.
			get {
				try {
					return (UpsshipintlLabelImageTypes)((ShipmentClient)obj).GetCodAmount();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.GetTypeLabel((int) value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(true),
		Category("UPSShipIntl"),
		ReadOnly(true),
		DefaultValue(""),
		Description("Tracking number assigned to the whole MPS shipment.")
		]
		public String MasterTrackingNumber {
			// Read-only output: Hidden keeps it out of designer code, and ReadOnly locks it in the
			// grid.
			get {
				try {
					return obj.GetShipToCountry();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}

		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Contains specific details on NAFTA CO (when this form is requested).")
		]
		public String NAFTABlanketPeriod {
			// Reads with ShouldIncludeDetails on obj and writes with SetBlanketPeriod; the
			// constructor sets "" to match DefaultValue("").
			get {
				try {
					return obj.ShouldIncludeDetails();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetBlanketPeriod(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Preference Criteria for NAFTA Certificate of Origin documents.")
		]
		public String NAFTAPreferenceCriteria {
			// Reads with GetResponseXml and writes with SetPreferenceCriteria, which the
			// constructor seeds with "".
			get {
				try {
					return obj.GetResponseXml();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetPreferenceCriteria(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(UpsshipintlNAFTAProducerInfos.piYes),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Producer information for NAFTA Certificate of Origin documents.")
		]
		public UpsshipintlNAFTAProducerInfos NAFTAProducerInfo {
			// The int from GetRequestXml is cast to the enum, and the setter passes the enum back
			// as an int to SetProducerInfoCode, which the constructor seeds with 0.
			get {
				try {
					return (UpsshipintlNAFTAProducerInfos)obj.GetRequestXml();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetProducerInfoCode((int) value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("The earliest time a shipment is ready to be picked up.")
		]
		public String PickupEarliestTime {
			// The ShipmentClient cast selects the GetCurrencyCode used here, whereas
			// InternationalFormsFile calls GetCurrencyCode on obj directly.
			get {
				try {
					return ((ShipmentClient)obj).GetCurrencyCode();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetReadyTime(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("The latest time a shipment can be picked up.")
		]
		public String PickupLatestTime {
			// The ShipmentClient cast selects this ShouldIncludeDetails, whereas
			// NAFTABlanketPeriod calls the one on obj directly; the setter writes through
			// SetCloseTime.
			get {
				try {
					return ((ShipmentClient)obj).ShouldIncludeDetails();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetCloseTime(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		DefaultValue(ServiceTypes.stUnspecified),
		Browsable(false),
		Category("UPSShipIntl"),
		Description("Identifies the UPS service type (applicable to international shipments) to use in a ship request.")
		]
		public ServiceTypes ServiceType {
			// Hidden visibility and Browsable(false) keep it out of designer code and the grid.
			// The enum is carried as an int through GetServiceOption and SetServiceType, and the
			// constructor does not seed this value.
			get {
				try {
					return (ServiceTypes)((UpsRequest)obj).GetServiceOption();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetServiceType((int) value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("The date the user requests UPS to pickup the package from the origin.")
		]
		public String ShipDate {
			// Reads with GetShipToState through the ShipmentClient cast and writes with
			// SetPickupDate, which the constructor seeds with "".
			get {
				try {
					return ((ShipmentClient)obj).GetShipToState();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetPickupDate(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("A textual description of goods for the whole shipment.")
		]
		public String ShipmentDescription {
			// Reads with GetPickupType and writes with SetShipmentDescription; both start at ""
			// after construction.
			get {
				try {
					return obj.GetPickupType();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetShipmentDescription(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Customer-defined number (that may or may not be unique) used to identify the whole shipment.")
		]
		public String ShipmentReference {
			// Reads with GetShipToName and writes with SetPackageNumber, which the constructor
			// seeds with "".
			get {
				try {
					return obj.GetShipToName();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetPackageNumber(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DefaultValue(0L),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Contains the collection of special services offered by UPS on shipment level.")
		]
		public long ShipmentSpecialServices {
			// A long value: the getter reads GetSpecialServices through the UpsRequest cast, and
			// the setter passes the whole value to AddSpecialService.
			get {
				try {
					return ((UpsRequest)obj).GetSpecialServices();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.AddSpecialService(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(true),
		Category("UPSShipIntl"),
		ReadOnly(true),
		DefaultValue(""),
		Description("Status description of shipment void request.")
		]
		public String ShipmentVoidStatus {
			// Read-only output, with the same Hidden and ReadOnly treatment as the other result
			// properties.
			get {
				try {
					return obj.GetShipToPhone();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}

		}

		[
		DefaultValue(60),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("A timeout for the component.")
		]
		public int Timeout {
			// The getter reads through the ITimeoutSettings view of obj with My; the setter writes
			// with Z.
			get {
				try {
					return ((MimeCore.ITimeoutSettings)obj).My();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.Z(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(true),
		Category("UPSShipIntl"),
		ReadOnly(true),
		DefaultValue(""),
		Description("The total base charge (transportation charges) applied to the whole shipment (specific to the AccountNumber ).")
		]
		public String TotalBaseCharge {
			// Read-only result taken from GetShipFromName; Hidden keeps it out of designer code.
			get {
				try {
					return obj.GetShipFromName();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}

		}

		[
		DefaultValue("1"),
		Browsable(true),
		Category("UPSShipIntl"),
		Description("Total customs value for the shipment.")
		]
		public String TotalCustomsValue {
			// Reads with GetShipToCity and writes with SetInvoiceTotal, the same call the
			// constructor makes with "1".
			get {
				try {
					return obj.GetShipToCity();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
			set {
				try {
					obj.SetInvoiceTotal(value);
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}
		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		DefaultValue(""),
		Browsable(true),
		Category("UPSShipIntl"),
		ReadOnly(true),
		Description("The total net charge (transport charges + options charges) applied to the whole shipment (specific  to the AccountNumber ).")
		]
		public String TotalNetCharge {
			// Read-only result taken from GetShipFromCity.
			get {
				try {
					return obj.GetShipFromCity();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}

		}

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(true),
		Category("UPSShipIntl"),
		ReadOnly(true),
		DefaultValue(""),
		Description("The total surcharges (on all options) applied to the whole shipment (specific to the AccountNumber ).")
		]
		public String TotalSurcharges {
			// Read-only result taken from GetShipFromState.
			get {
				try {
					return obj.GetShipFromState();
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
			}

		}

		#endregion

		#region Events

		/// <summary>
		/// Each event has its own delegate type declared beside it, and the matching Fire method
		/// raises it only when a handler is attached.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, UpsshipintlErrorEventArgs e);


		/// <summary>
		/// Raised by FireNotification, which routes any exception from its handler to OnError and
		/// the engine.
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification;
		public delegate void OnNotificationHandler(object sender, UpsshipintlNotificationEventArgs e);


		/// <summary>
		/// Its handler can change the accept decision through the event args, which
		/// FireSSLServerAuthentication copies back to the caller's array.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, UpsshipintlSSLServerAuthenticationEventArgs e);


		/// <summary>
		/// The default event named on the class; a handler exception here follows the same path as
		/// in FireNotification.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, UpsshipintlSSLStatusEventArgs e);

		/// <summary>
		/// Backed by the engine rather than by the syncObj field: the getter returns obj.y() and
		/// the setter passes the value to obj.A. Unlike the other properties, no try block converts
		/// exceptions here.
		/// </summary>
		[
		Description("Gets or sets an object that can be used to synchronize access to this component."),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public Object SyncRoot {
			get {
				return obj.y();
			}
			set {
				obj.A(value);
			}
		}

		#endregion

		#region Internal Implementation

		/// <summary>
		/// EditorBrowsable(Never) hides the method from code completion. The args are built only
		/// when a handler is attached. If the handler throws, OnError is not raised again, because
		/// the failing handler is the OnError handler itself.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, String description) {
			if (OnError != null) {
				UpsshipintlErrorEventArgs e = new UpsshipintlErrorEventArgs();
				e.Charset = obj.b();
				e._ErrorCode = errorCode;
				e._Description = description;

				try {
					OnError(this, e);
				}catch (Exception ex) {
					// Code -1 and the "External application error: " prefix mark the failure as
					// coming from handler code; the wrapped exception is handed to obj.w rather
					// than thrown.
					MimeCore.EngineException ex2 = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					obj.w(ex2);
				}
			}
		}

		/// <summary>
		/// A handler exception is wrapped as in FireError, then reported to any OnError handler
		/// with ErrorCode and Description taken from ex2.v() and ex2.y(), and only after that
		/// passed to obj.w.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(String message) {
			if (OnNotification != null) {
				UpsshipintlNotificationEventArgs e = new UpsshipintlNotificationEventArgs();
				e.Charset = obj.b();
				e._Message = message;

				try {
					OnNotification(this, e);
				}catch (Exception ex) {
					MimeCore.EngineException ex2 = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					if (OnError != null) {
						UpsshipintlErrorEventArgs errEvent = new UpsshipintlErrorEventArgs();
						errEvent._ErrorCode = ex2.v();
						errEvent._Description = ex2.y();
						// If this OnError call itself throws, nothing catches it, so the exception
						// leaves the method before obj.w runs.
						OnError(this, errEvent);
					}
					obj.w(ex2);
				}
			}
		}

		/// <summary>
		/// accept is a one-element in/out array: its first item seeds e._Accept, and whatever the
		/// handler leaves there is written back. For example, a caller passing {false} whose
		/// handler sets Accept to true sees accept[0] become true. With no handler attached, the
		/// array is never touched, not even read.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				UpsshipintlSSLServerAuthenticationEventArgs e = new UpsshipintlSSLServerAuthenticationEventArgs();
				e.Charset = obj.b();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// Indexes the array only after a handler is known to exist, so an empty array
				// fails here only when someone has subscribed.
				e._Accept = accept[0];

				try {
					OnSSLServerAuthentication(this, e);
				}catch (Exception ex) {
					MimeCore.EngineException ex2 = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					if (OnError != null) {
						UpsshipintlErrorEventArgs errEvent = new UpsshipintlErrorEventArgs();
						errEvent._ErrorCode = ex2.v();
						errEvent._Description = ex2.y();
						OnError(this, errEvent);
					}
					obj.w(ex2);
				}

				// Placed after the catch, so a handler that changed Accept and then threw still
				// has its choice written back.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		/// Same flow as FireNotification: a handler exception goes to OnError first and then to
		/// obj.w.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(String message) {
			if (OnSSLStatus != null) {
				UpsshipintlSSLStatusEventArgs e = new UpsshipintlSSLStatusEventArgs();
				e.Charset = obj.b();
				e._Message = message;

				try {
					OnSSLStatus(this, e);
				}catch (Exception ex) {
					MimeCore.EngineException ex2 = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
					if (OnError != null) {
						UpsshipintlErrorEventArgs errEvent = new UpsshipintlErrorEventArgs();
						errEvent._ErrorCode = ex2.v();
						errEvent._Description = ex2.y();
						OnError(this, errEvent);
					}
					obj.w(ex2);
				}
			}
		}

		#endregion


		#region Methods
		/// <summary>
		/// Cancel pickup of a package from the master tracking number.
		/// </summary>
		public void CancelPackage( string masterTrackingNumber, string packageTrackingNumber) {
			// Deferred license check shared by every public method: LicenseHelper.G runs with the
			// stored key only while rtk_pass is false, and setting the flag makes later calls skip
			// it. G sits outside the try block, so its exceptions reach the caller unconverted
			// and, since rtk_pass stays false, the next call tries again.
			if (!rtk_pass) { MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);rtk_pass = true;}
				try {
					// Both numbers go to VoidPackage exactly as given; this method does not check
					// them for null or empty values.
					obj.VoidPackage( masterTrackingNumber, packageTrackingNumber); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
		}

		/// <summary>
		/// Cancel pickup of a package from the pickup confirmation number.
		/// </summary>
		public void CancelPickup( string confirmationNumber) {
			if (!rtk_pass) { MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);rtk_pass = true;}
				try {
					// Passes the confirmation number straight to the engine's CancelPickup; only
					// an EngineException is converted.
					obj.CancelPickup( confirmationNumber); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
		}

		/// <summary>
		/// Cancel a shipment.
		/// </summary>
		public void CancelShipment( string masterTrackingNumber) {
			if (!rtk_pass) { MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);rtk_pass = true;}
				try {
					// Passes the master tracking number to VoidShipment, with the same exception
					// conversion as the other methods.
					obj.VoidShipment( masterTrackingNumber); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
		}

		/// <summary>
		/// Get various configuration parameters.
		/// </summary>
		public string Config( string configurationString) {
			if (!rtk_pass) { MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);rtk_pass = true;}
			// Only the exact, case-sensitive string "NodeID" is answered from ConfigDefaults.G,
			// without touching the engine. Any other value, including "nodeid" or null, goes to
			// obj.Lr.
			if (configurationString == "NodeID") {
				return MimeCore.ConfigDefaults.G();
			}
			try {
				// Whatever Lr returns is passed back unchanged, and its EngineException becomes
				// InShipUpsshipintlException.
				return obj.Lr( configurationString); 
			}
			catch(MimeCore.EngineException e) {
				nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
				throw e2;
			}
		}

		/// <summary>
		/// Get shipment labels.
		/// </summary>
		public void GetShipmentLabels() {
			if (!rtk_pass) { MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);rtk_pass = true;}
				try {
					// The value returned by GetShipToPostalCode is discarded, so this method
					// reports nothing beyond a possible exception.
					obj.GetShipToPostalCode(); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
		}

		/// <summary>
		/// Reset the UPS component and set default values for properties.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) { MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);rtk_pass = true;}
				try {
					// Only the engine is reset: rtk, lob and rtk_pass keep their values, so
					// licensing is not repeated after a reset.
					obj.Reset(); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
		}

		/// <summary>
		/// Schedule a pickup.
		/// </summary>
		public string SchedulePickup() {
			if (!rtk_pass) { MimeCore.LicenseHelper.G(33,typeof(Upsshipintl),rtk);rtk_pass = true;}
				try {
					// The string from GetAccessLicenseNumber becomes the method's return value.
					return obj.GetAccessLicenseNumber(); 
				}
				catch(MimeCore.EngineException e) {
					nsoftware.InShip.InShipUpsshipintlException e2 = new nsoftware.InShip.InShipUpsshipintlException(e);
					throw e2;
				}
		}

		#endregion
}


}
