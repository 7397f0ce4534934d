/*
 * A web control that wraps one FreightShipment engine object and exposes its shipment, COD,
 * hazardous-material, certificate, proxy and firewall settings as designer-visible properties.
 * Config, GetShipmentDocuments and Reset are forwarded to the same engine. The constructor creates
 * the engine with a shared lock object, seeds its defaults, and then settles licensing by one of
 * three routes. Anything left unresolved there is re-checked once by the first public method call
 * that succeeds. Most property accessors convert EngineException into a component exception,
 * wrapping engine data in detail objects on read and unwrapping them on write. The Fire methods
 * raise this control's events and route handler exceptions into the engine's error reporting.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using MimeCore;
using nsoftware.InShip;

namespace nsoftware.InShip {
	/// <summary>
	/// The Upsfreightship Control.
	/// </summary>
	[LicenseProvider(typeof(nsoftware.InShip.UpsfreightshipExtraValues))]
	[DefaultEvent("OnSSLStatus")]
	public class Upsfreightship : Control, IShipErrorNotifier, IComponentEvents {
		/// <summary>
		/// Engine that every property and method delegates to. It is created once in the
		/// constructor with this control and syncObj, and disposed by MyDispose.
		/// </summary>
		private FreightShipment	obj;
		/// <summary>
		/// Lock object handed to the engine at construction. The SyncRoot property reads and
		/// replaces the engine's root, not this field.
		/// </summary>
		private object			syncObj;
		/// <summary>
		/// Runtime key. It comes from the constructor argument or the RuntimeLicense setter, or is
		/// filled lazily by the RuntimeLicense getter. It is passed, possibly null, to every
		/// deferred CheckRuntimeLicense call.
		/// </summary>
		private string			rtk;
		/// <summary>
		/// License returned by LicenseManager.Validate on the non-request path only. It stays null
		/// on the other routes and is disposed and cleared by MyDispose.
		/// </summary>
		private License			lob;

		/// <summary>
		/// Returns the current request's HttpContext, which is null when code runs outside a
		/// request.
		/// </summary>
		private static Object GetHttpContextBase()
		{
			return HttpContext.Current;
		}

		/// <summary>
		/// Turns any exception from reading the context into null, which the constructor treats the
		/// same as running outside a request.
		/// </summary>
		private static Object GetHttpContext()
		{
			try {
				return GetHttpContextBase();
			}
			catch {
				return null;
			}
		}

		#region Constructors and Destructors
		/// <summary>
		/// Chains to the full constructor with no container and no key, so licensing falls to the
		/// LicenseManager routes.
		/// </summary>
		public Upsfreightship() : this(null, null) {
		}
		/// <summary>
		/// Becomes true once licensing is satisfied. If the constructor leaves it false, the first
		/// Config, GetShipmentDocuments or Reset call runs CheckRuntimeLicense and sets it. If that
		/// check throws, the flag stays false and the next call retries.
		/// </summary>
		private bool rtk_pass = false;
		/// <summary>
		/// Supplies an explicit runtime key, which the constructor checks immediately instead of
		/// going through LicenseManager.
		/// </summary>
		public Upsfreightship(string rtk) : this(null, rtk) {
		}
		/// <summary>
		/// Registers with a designer or component container without a key.
		/// </summary>
		public Upsfreightship(IContainer container) : this(container, null) {
		}
		/// <summary>
		/// The container is joined before anything else. Engine setup catches only EngineException,
		/// so a failing default leaves the later defaults unapplied but still lets licensing run.
		/// </summary>
		public Upsfreightship(IContainer container, string rtk) {
			if (container != null) container.Add(this);
			try {
				this.syncObj = new Object();
				// The engine receives a reference to this control and the same lock object that
				// syncObj holds.
				this.obj = new FreightShipment(this, syncObj);
				// Each seed call is the same engine member the matching property setter uses.
				// SetCodBillingOption backs CODPayorType, SetCodAmount backs CODTotalAmount,
				// SetCodFundsCode backs CODType, and SetHandlingUnits backs HandlingUnit.
				this.obj.SetCodBillingOption(0);
				this.obj.SetCodAmount("");
				this.obj.SetCodFundsCode(0);
				this.obj.SetHandlingUnits("");
				this.obj.SetHazMatContactName("");
				((RateRequestBuilder)this.obj).SetHazMatContactPhone("");
				// GetServiceLabel(int) is what the ServiceType setter calls. Passing 0 here stores
				// the initial service selection.
				this.obj.GetServiceLabel(0);
				// Sixty matches the [DefaultValue(60)] on Timeout, so an untouched Timeout is not
				// written into designer code.
				this.obj.SetTimeout(60);
			}
			catch (EngineException) {
			}

			// When fully licensed, no further checks run for this instance. Otherwise an explicit
			// key is checked now. Without a key, LicenseManager is used in one of two ways
			// depending on whether a request is active.
			if (LicenseChecker.IsFullyLicensed()) {
				rtk_pass = true;
			}
			else {
				// rtk_pass is set only after CheckRuntimeLicense returns. The key is stored first,
				// so later deferred checks and the RuntimeLicense getter see it.
				if (rtk != null) {
					this.rtk = rtk;
					LicenseHelper.CheckRuntimeLicense(36, typeof(Upsfreightship), rtk);
					rtk_pass = true;
				}
				else {
					// Inside a request at runtime, validation runs under a temporarily swapped
					// EmbeddedLicenseContext. Its result and any exception are discarded, which
					// leaves lob null and rtk_pass false, so the first public method call performs
					// the real check.
					if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
						// Locking on the LicenseManager type serialises these context swaps across
						// all instances in the process.
						lock (typeof(LicenseManager)) {
							LicenseContext oldContext = LicenseManager.CurrentContext;
							try {
								LicenseManager.CurrentContext = new EmbeddedLicenseContext();
								// LockContext with the static licenseManagerLock stops other code
								// from replacing CurrentContext while Validate runs. UnlockContext
								// only succeeds with that same key object.
								LicenseManager.LockContext(licenseManagerLock);
								LicenseManager.Validate(typeof(Upsfreightship), this);
							}
							catch (Exception)
							{
							}
							finally {
								// Unlocking must come before restoring the old context, because
								// LicenseManager rejects assignments to CurrentContext while the
								// context is locked.
								LicenseManager.UnlockContext(licenseManagerLock);
								LicenseManager.CurrentContext = oldContext;
							}
						}
					} else {
						// Outside a request, or when not in runtime usage mode, Validate throws
						// LicenseException if no license can be granted. The License it returns is
						// kept so MyDispose can release it.
						this.lob = LicenseManager.Validate(typeof(Upsfreightship), this);
					}
				}
			}
		}

		/// <summary>
		/// Releases the license before the engine. lob is nulled so a repeat call skips it, while
		/// obj keeps its reference after disposal.
		/// </summary>
		private void MyDispose() {
			if (this.lob != null) {
				this.lob.Dispose();
				this.lob = null;
			}
			if (this.obj != null) this.obj.Dispose();
		}
		#endregion

		#region Properties

		/// <summary>
		///Information about the component.

		/// </summary>
		[Editor(typeof(AboutUpsfreightshipTypeEditor), typeof(UITypeEditor))]
		[ParenthesizePropertyName(true)]
		[DefaultValue("Shipping Integrator V5 - www.vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// The getter returns a constant string, whatever was assigned.
			get {
				return "Shipping Integrator V5 [Build 5512]";
			}
			// Assignments are discarded.
			set {
			}
		}

		/// <summary>
		///An object that can be used to synchronize access to this component.

		/// </summary>
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
			// Delegates to the engine, so after a set the returned object is whatever the engine
			// now holds rather than syncObj.
			get {
				return this.obj.GetSyncRoot();
			}
			set {
				this.obj.SetSyncRoot(value);
			}
		}

		/// <summary>
		///An externally exposable list of the individual shipment charges by type.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Collection of shipment charges.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.ChargeDetailList Charges {
			// A new ChargeDetailList is built around the engine's collection on every read, so two
			// reads return distinct wrapper objects. The second argument is false here and for the
			// other lists, but true for References.
			get {
				try {
					return new nsoftware.InShip.ChargeDetailList(((RateRequestBuilder)this.obj).GetPackages(), false);
				}
				catch (EngineException e) {
					// Collection properties throw InShipException, while scalar and object
					// properties throw InShipUpsfreightshipException.
					throw new nsoftware.InShip.InShipException(e);
				}
			}
		}

		/// <summary>
		///Specifies the contact address detail of the contact to whom to send COD funds. If not specified, sender address will be used.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Specifies the contact address detail of the contact to whom to send COD funds. If not specified, sender address will be used.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.AddressDetail CODRemitToAddress {
			// A null from the engine becomes a null property value, which makes
			// ShouldSerializeCODRemitToAddress return false.
			get {
				try {
					AddressData t = obj.GetShipFromState();
					return (t != null)? new nsoftware.InShip.AddressDetail(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					// Null is passed through as null; any other value is unwrapped to its engine
					// data. The read side uses a differently named engine member, so changes must
					// be made on both sides together.
					obj.SetRemitToBilling((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		/// <summary>
		/// The designer serializer finds this method by its ShouldSerialize name. It reads the
		/// property through the engine, so it can throw the same wrapped exception as the getter.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCODRemitToAddress() {
			return this.CODRemitToAddress != null;
		}

		/// <summary>
		///Specifies the contact detail of the contact to whom to send COD funds. If not specified, funds will be sent to the sender.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Specifies the contact detail of the contact to whom to send COD funds. If not specified, funds will be sent to the sender.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.ContactDetail CODRemitToContact {
			// The read goes through GetShipFromPostalCode and the write through SetRemitToContact.
			// Null maps to null in both directions.
			get {
				try {
					Address2 x = obj.GetShipFromPostalCode();
					return (x != null)? new nsoftware.InShip.ContactDetail(x) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetRemitToContact((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCODRemitToContact() {
			return this.CODRemitToContact != null;
		}

		/// <summary>
		///An externally exposable list of the individual shipment commodities

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Collection of commodity items of the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.CommodityDetailList Commodities {
			// Wraps the collection returned by the RateRequestBuilder member named
			// GetShipFromAddress. This is distinct from the string-returning member of the same
			// name that ShipmentNumber reads.
			get {
				try {
					return new nsoftware.InShip.CommodityDetailList(((RateRequestBuilder)this.obj).GetShipFromAddress(), false);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipException(e);
				}
			}
		}

		/// <summary>
		///Information about each of the requested documents

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Collection of information about each of the requested documents.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.DocumentInfoList Documents {
			// Wraps the collection from the RateRequestBuilder member named GetShipToAddress. The
			// uncast call of that name in GetShipmentDocuments reaches a different member.
			get {
				try {
					return new nsoftware.InShip.DocumentInfoList(((RateRequestBuilder)this.obj).GetShipToAddress(), false);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipException(e);
				}
			}
		}

		/// <summary>
		///Contains all of the firewall settings

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("A set of properties related to firewall access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.Firewall Firewall {
			// Firewall settings are wrapped on read and unwrapped on write, with null kept as
			// null.
			get {
				try {
					FirewallData t = this.obj.GetFirewall();
					return (t != null)? new nsoftware.InShip.Firewall(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.SetFirewall((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {	
			// The firewall block is written by the designer only when the engine reports one.
			return (this.Firewall != null);
		}

		/// <summary>
		///An externally exposable list of the individual e-mail notifications to be sent.

		/// </summary>
		[Browsable(false)]
		[Category("UPSFreightShip")]
		[Description("Collection of e-mail notifications to be sent.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.NotifyDetailList Notify {
			// Browsable(false) hides the list from the property grid, while Content visibility
			// still lets the designer serialize its items.
			get {
				try {
					return new nsoftware.InShip.NotifyDetailList(((RateRequestBuilder)this.obj).GetCredentials(), false);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipException(e);
				}
			}
		}

		/// <summary>
		///Identifies the OverSeasLeg detail. Required when origin or destination is Hawaii, Alaska, and Puerto Rico.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the OverSeasLeg detail. Required when origin or destination is Hawaii, Alaska, and Puerto Rico.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.OverSeasLegDetail OverSeasLeg {
			// A null NoteRecord from GetCodFundsCode yields null. The write goes through
			// SetPackageDimensions instead.
			get {
				try {
					NoteRecord t = obj.GetCodFundsCode();
					return (t != null)? new nsoftware.InShip.OverSeasLegDetail(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetPackageDimensions((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeOverSeasLeg() {	
			return this.OverSeasLeg != null;
		}

		/// <summary>
		///Identifies the payor of transportation charges for the shipment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the payor of transportation charges for the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.PayorDetail Payor {
			// A PostalAddress from the engine becomes a PayorDetail. A non-null value is unwrapped
			// for SetServiceDetails.
			get {
				try {
					PostalAddress t = obj.GetShipFromCountry();
					return (t != null)? new nsoftware.InShip.PayorDetail(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetServiceDetails((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializePayor() {	
			return this.Payor != null;
		}

		/// <summary>
		///Identifies the pickup requester's contact info. Used with the EarliestPickupTime and LatestPickupTime configuration settings.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the pickup requester's contact info. Used with the EarliestPickupTime and LatestPickupTime configuration settings.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.ContactDetail PickupRequester {
			// Reads through GetBillToAddress and writes through SetRequester, with null kept as
			// null both ways.
			get {
				try {
					Address2 x = obj.GetBillToAddress();
					return (x != null)? new nsoftware.InShip.ContactDetail(x) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetRequester((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializePickupRequester() {	
			return this.PickupRequester != null;
		}

		/// <summary>
		///Contains all of the proxy settings

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("A set of properties related to proxy access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.Proxy Proxy {
			// Proxy settings follow the same wrap-on-read, unwrap-on-write pattern as Firewall.
			get {
				try {
					ProxyEntry t = this.obj.GetProxy();
					return (t != null)? new nsoftware.InShip.Proxy(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.SetProxy((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {	
			return this.Proxy != null;
		}

		/// <summary>
		///Identifies the recipient's address.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the recipient's address.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.AddressDetail RecipientAddress {
			// The UpsRequest cast picks the member named GetShipToAddress that returns
			// AddressData. Removing the cast would bind to a differently typed member.
			get {
				try {
					AddressData t = ((UpsRequest)this.obj).GetShipToAddress();
					return (t != null)? new nsoftware.InShip.AddressDetail(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.SetShipToAddress((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {	
			return this.RecipientAddress != null;
		}

		/// <summary>
		///Identifies the recipient's contact info.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the recipient's contact info.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.ContactDetail RecipientContact {
			get {
				try {
					// Reads the recipient contact through GetShipToCountry and writes it through
					// SetShipperContact.
					Address2 x = obj.GetShipToCountry();
					return (x != null)? new nsoftware.InShip.ContactDetail(x) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetShipperContact((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientContact() {	
			return this.RecipientContact != null;
		}

		/// <summary>
		///An externally exposable list of the individual reference numbers

		/// </summary>
		[Browsable(false)]
		[Category("UPSFreightShip")]
		[Description("Collection of reference numbers for the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public nsoftware.InShip.ReferenceDetailList References {
			get {
				try {
					// Unlike the other lists, this wrapper is built with true, and References
					// alone uses Visible rather than Content serialization.
					return new nsoftware.InShip.ReferenceDetailList(((RateRequestBuilder)this.obj).GetBillToAddress(), true);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipException(e);
				}
			}
		}

		/// <summary>
		///Identifies the sender's address.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the sender's address.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.AddressDetail SenderAddress {
			get {
				try {
					// The UpsRequest cast selects the AddressData-returning GetShipFromAddress,
					// not the RateRequestBuilder or uncast members of that name.
					AddressData t = ((UpsRequest)this.obj).GetShipFromAddress();
					return (t != null)? new nsoftware.InShip.AddressDetail(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.SetShipFromAddress((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {	
			return this.SenderAddress != null;
		}

		/// <summary>
		///Identifies the sender's contact info.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the sender's contact info.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.ContactDetail SenderContact {
			get {
				try {
					// Reads through GetShipToName and writes through SetPayerContact.
					Address2 x = obj.GetShipToName();
					return (x != null)? new nsoftware.InShip.ContactDetail(x) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetPayerContact((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderContact() {	
			return this.SenderContact != null;
		}

		/// <summary>
		///Used to unconditionally accept the server certificate with the specified subject.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public nsoftware.InShip.Certificate SSLAcceptServerCert {
			// A null value is passed to the engine as null. Any other certificate is unwrapped to
			// its engine data.
			get {
				try {
					CertificateData t = obj.GetSSLAcceptServerCert();
					return (t != null)? new nsoftware.InShip.Certificate(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetSSLAcceptServerCert((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {	
			return this.SSLAcceptServerCert != null;
		}

		/// <summary>
		///The certificate to be used during SSL negotiation.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The certificate to be used during SSL negotiation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		public nsoftware.InShip.Certificate SSLCert {
			// The client certificate round-trips through the engine's SSL certificate members,
			// with null kept as null.
			get {
				try {
					CertificateData t = obj.GetSSLCert();
					return (t != null)? new nsoftware.InShip.Certificate(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetSSLCert((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {	
			return this.SSLCert != null;
		}

		/// <summary>
		///The server certificate for the last established connection.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The server certificate for the last established connection.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[ReadOnly(true)]
		public nsoftware.InShip.Certificate SSLServerCert {
			// Read-only and without a setter, it reports what the engine holds from the last
			// connection.
			get {
				try {
					CertificateData t = obj.GetSSLServerCert();
					return (t != null)? new nsoftware.InShip.Certificate(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {	
			// Always false, so this read-only certificate is never written into designer code.
			return false;	
		}

		/// <summary>
		///Login information for a UPS Freight account.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Login information for UPS.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public nsoftware.InShip.UPSAccount UPSAccount {
			// The UpsRequest cast selects the CookieEntry-returning GetCredentials. Notify reaches
			// another member of that name through RateRequestBuilder.
			get {
				try {
					CookieEntry t = ((UpsRequest)this.obj).GetCredentials();
					return (t != null)? new nsoftware.InShip.UPSAccount(t) : null;
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.SetCredentials((value != null)? value.Unwrap() : null);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeUPSAccount() {	
			// Account details are serialized only when the engine returns a non-null entry.
			return this.UPSAccount != null;
		}
		
		/// <summary>
		///Represents the billable weight associated with the shipment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Represents the billable weight associated with the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string BillableWeight {
			// A read-only string taken straight from the engine, with no conversion.
			get {
				try {
					return obj.IsCertified();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}

		/// <summary>
		///The retrieval key for the stored BOL (Bill of Lading).

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The retrieval key for the stored BOL (Bill of Lading).")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string BOLID {
			get {
				try {
					// The uncast GetPackages returns this string, whereas Charges casts to
					// RateRequestBuilder to get a collection.
					return obj.GetPackages();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		
		/// <summary>
		///The type of payment that will be used for the COD payment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The type of payment that will be used for the COD payment.")]
		[DefaultValue(nsoftware.InShip.UpsfreightshipCODPayorTypes.fcodptCollect)]
		public nsoftware.InShip.UpsfreightshipCODPayorTypes CODPayorType {
			get {
				try {
					// The engine's integer is cast to the enum without a range check, so an
					// unlisted integer comes back as an undefined enum value.
					return (nsoftware.InShip.UpsfreightshipCODPayorTypes)obj.GetCodAmount();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					// The enum is stored as its integer through the same member the constructor
					// seeds with 0.
					this.obj.SetCodBillingOption((int)value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}

		/// <summary>
		///The total amount of additional fees.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The total amount of additional fees.")]
		[DefaultValue("")]
		public string CODTotalAmount {
			get {
				try {
					// The UpsRequest cast picks the string-returning GetCodAmount. The uncast call
					// in CODPayorType returns an integer.
					return ((UpsRequest)obj).GetCodAmount();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetCodAmount(value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}

		/// <summary>
		///The code that indicates the type of funds that will be used for the COD payment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The code that indicates the type of funds that will be used for the COD payment.")]
		[DefaultValue(nsoftware.InShip.UpsfreightshipCODTypes.fcodtsCertifiedCheck)]
		public nsoftware.InShip.UpsfreightshipCODTypes CODType {
			get {
				try {
					// Casts through UpsRequest, then to the enum, again without validating the
					// range.
					return (nsoftware.InShip.UpsfreightshipCODTypes)((UpsRequest)this.obj).GetCodFundsCode();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.SetCodFundsCode((int)value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		
		/// <summary>
		///Represents the dimensional weight associated with the shipment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Represents the dimensional weight associated with the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string DimensionalWeight {
			get {
				try {
					// A read-only string from the engine.
					return obj.GetAccessLicense();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		
		/// <summary>
		///Describes the HandlingUnit in this Shipment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Describe the Handling Units (Movable Pieces) in this Shipment.")]
		[DefaultValue("")]
		public string HandlingUnit {
			get {
				try {
					// Reads through GetPickupType and writes through SetHandlingUnits, whose
					// empty-string default the constructor applies.
					return obj.GetPickupType();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetHandlingUnits(value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}

		/// <summary>
		///Identifies the contact name for questions of the hazardous materials. Required when any commodity is marked as a hazardous material.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the contact name for questions of the hazardous materials. Required when any commodity  is marked as a hazardous material.")]
		[DefaultValue("")]
		public string HazMatContactName {
			get {
				try {
					// A plain string pass-through in both directions, seeded to empty by the
					// constructor.
					return obj.GetHazMatContactName();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					obj.SetHazMatContactName(value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		
		/// <summary>
		///Identifies the contact phone for questions of the hazardous materials. Required when any commodity is marked as a hazardous material.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Identifies the contact phone for questions of the hazardous materials. Required when any commodity  is marked as a hazardous material.")]
		[DefaultValue("")]
		public string HazMatContactPhone {
			get {
				try {
					// The read is uncast, while the write below goes through the
					// RateRequestBuilder cast.
					return obj.GetHazMatContactPhone();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					((RateRequestBuilder)this.obj).SetHazMatContactPhone(value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}

		/// <summary>
		///The service selected for the shipment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The service selected for the shipment.")]
		[DefaultValue(nsoftware.InShip.UpsfreightshipServiceTypes.stUPSFreight)]
		public nsoftware.InShip.UpsfreightshipServiceTypes ServiceType {
			get {
				try {
					// The getter reads GetServiceOption through UpsRequest. The setter passes the
					// enum's integer to GetServiceLabel, the same call the constructor makes with
					// 0.
					return (nsoftware.InShip.UpsfreightshipServiceTypes)((UpsRequest)this.obj).GetServiceOption();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.GetServiceLabel((int)value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		
		/// <summary>
		///The shipment number assigned to the shipment.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("The shipment number assigned to the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string ShipmentNumber {
			get {
				try {
					// The uncast GetShipFromAddress returns this string.
					return obj.GetShipFromAddress();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}

		/// <summary>
		///A timeout for the component.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					// The read goes through ITimeoutSettings, and the write through the direct
					// SetTimeout member.
					return ((ITimeoutSettings)this.obj).GetTimeout();
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
			set {
				try {
					this.obj.SetTimeout(value);
				}
				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		
		/// <summary>
		///Represents the total shipment charge.

		/// </summary>
		[Browsable(true)]
		[Category("UPSFreightShip")]
		[Description("Represents the total shipment charge.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string TotalCharge {
			get {
				try {
					// A read-only string from the engine's GetRawPayload.
					return obj.GetRawPayload();
				}

				catch (EngineException e) {
					throw new nsoftware.InShip.InShipUpsfreightshipException(e);
				}
			}
		}
		#endregion

		#region Methods

		/// <summary>
		///Set a configuration setting or return the current value.

		/// </summary>
		public string Config(
		    string configurationString
		) {
			// Deferred license gate shared by all three public methods. rtk may still be null here
			// when no key was ever supplied.
			if (!rtk_pass) {
				LicenseHelper.CheckRuntimeLicense(36, typeof(Upsfreightship), rtk);
				rtk_pass = true;
			}
			// An exact, case-sensitive match on this one setting is answered locally, without
			// touching the engine or its error wrapping. Every other string goes to the engine.
			if (configurationString == "NodeID") return ConfigDefaults.GetNodeId();
			try {
				// The engine parses the string itself, so whether a call sets or reads a value is
				// decided there.
				return this.obj.Config(configurationString);
			}
			catch (EngineException e) {
				throw new nsoftware.InShip.InShipUpsfreightshipException(e);
			}
		}

		/// <summary>
		///Get additional documents of the shipment.

		/// </summary>
		public void GetShipmentDocuments() {
			if (!rtk_pass) {
				LicenseHelper.CheckRuntimeLicense(36, typeof(Upsfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// The return value is discarded, so any outcome is visible only through engine
				// state or a thrown exception.
				obj.GetShipToAddress();
			}
			catch (EngineException e) {
				throw new nsoftware.InShip.InShipUpsfreightshipException(e);
			}
		}

		/// <summary>
		///Resets the control's properties.

		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				LicenseHelper.CheckRuntimeLicense(36, typeof(Upsfreightship), rtk);
				rtk_pass = true;
			}
			try {
				// Engine state is reset, but this control's event subscriptions and rtk are left
				// untouched.
				obj.Reset();
			}
			catch (EngineException e) {
				throw new nsoftware.InShip.InShipUpsfreightshipException(e);
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Static so every instance and every constructor call locks and unlocks the LicenseManager
		/// context with the same key.
		/// </summary>
		private static readonly Object licenseManagerLock = new Object();
		/// <summary>
		///Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Each event uses its own delegate type, whose args type carries the fields the matching
		/// Fire method fills.
		/// </summary>
		public delegate void OnErrorHandler(object sender, UpsfreightshipErrorEventArgs e);

		/// <summary>
		///Notification returned by the server upon successful request (if applicable).
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification;
		public delegate void OnNotificationHandler(object sender, UpsfreightshipNotificationEventArgs e);

		/// <summary>
		///Event fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, UpsfreightshipSSLServerAuthenticationEventArgs e);

		/// <summary>
		///Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, UpsfreightshipSSLStatusEventArgs e);

		/// <summary>
		/// Wraps a handler exception as code -1 with a prefixed message, raises OnError with that
		/// code and description, then reports it to the engine. This OnError call has no catch, so
		/// an exception from it escapes and ReportError is skipped.
		/// </summary>
		private void RaiseHandlerFailure(Exception ex) {
			EngineException err = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				UpsfreightshipErrorEventArgs args = new UpsfreightshipErrorEventArgs();
				args._ErrorCode = err.GetCode();
				args._Description = err.GetDescription();
				OnError(this, args);
			}
			obj.ReportError(err);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError == null) return;
			UpsfreightshipErrorEventArgs e = new UpsfreightshipErrorEventArgs();
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				OnError(this, e);
			}
			catch (Exception ex) {
				obj.ReportError(new EngineException(ex, -1, "External application error: " + ex.Message));
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			// Raised only when subscribed. A handler exception becomes an OnError event plus an
			// engine error report.
			if (OnNotification == null) return;
			UpsfreightshipNotificationEventArgs e = new UpsfreightshipNotificationEventArgs();
			e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				OnNotification(this, e);
			}
			catch (Exception ex) {
				RaiseHandlerFailure(ex);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication == null) return;
			UpsfreightshipSSLServerAuthenticationEventArgs e = new UpsfreightshipSSLServerAuthenticationEventArgs();
			e.Charset = obj.GetCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try {
				OnSSLServerAuthentication(this, e);
			}
			catch (Exception ex) {
				RaiseHandlerFailure(ex);
			}
			accept[0] = e._Accept;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Same pattern as FireNotification, with the status text as the only payload.
			if (OnSSLStatus == null) return;
			UpsfreightshipSSLStatusEventArgs e = new UpsfreightshipSSLStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				OnSSLStatus(this, e);
			}
			catch (Exception ex) {
				RaiseHandlerFailure(ex);
			}
		}

		#endregion

		#region Runtime Licensing
		/// <summary>
		///Runtime license key (derived automatically from the development license).
		/// </summary>
		[Browsable(false)]
		[Category("UPSFreightShip")]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue("")]
		public string RuntimeLicense {
			// A non-empty cached key is returned at once. Otherwise LicenseHelper is asked and its
			// answer cached in rtk. Any exception is swallowed, so the getter returns an empty
			// string rather than null.
			get {
				if ((rtk != null) && (rtk.Length > 0)) return rtk;
				try {
					int state = 0;
					rtk = LicenseHelper.GetRuntimeLicense(36, typeof(Upsfreightship), ref state);
				}
				catch (Exception) {} 
				return (rtk != null)? rtk : "";
			}
			set {
				// Null or empty values keep the previous key. Setting "-" first stores "-",
				// because its length is 1, and then the next line clears rtk to null, so the two
				// lines must stay in this order.
				if ((value != null) && (value.Length > 0)) rtk = value;
				if (value == "-") rtk = null;
			}
		}
		#endregion

		#region Internal
		/// <summary>
		/// The finally block ensures the base control is disposed even if releasing the license or
		/// the engine throws.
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
		/// The placeholders are the control's ToString, its ID, and a product line with a link.
		/// </summary>
		private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
		protected override void Render(HtmlTextWriter output) {
			// The placeholder box is written only when HttpContext.Current is null; inside a
			// request the control renders no markup at all.
			if (HttpContext.Current == null) {
				output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
			}
		}
		#endregion
	}
}
