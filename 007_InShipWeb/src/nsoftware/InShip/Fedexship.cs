/*
 * Exposes a FedEx shipping engine, a FedExShipmentRequest held in obj, as an ASP.NET server
 * control whose properties, methods and events all forward to that one engine instance. The
 * constructor builds the engine with a shared lock object and seeds its defaults, then settles
 * licensing. This leaves rtk and rtk_pass to tell each later method whether a runtime key must
 * still be registered. Properties wrap engine objects in public detail types on read, call Unwrap
 * on write, and turn each EngineException into InShipFedexshipException or InShipException. The
 * engine receives this control at construction, and the public Fire methods raise the four events,
 * storing any handler exception as the engine's last error instead of letting it propagate.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using MimeCore;
using nsoftware.InShip;





namespace nsoftware.InShip{
/// <summary>
/// LicenseManager.Validate, called in the constructor's last two licensing branches, reads this
/// attribute to find the provider type that grants or refuses the license.
/// </summary>
[LicenseProvider(typeof(FedexshipExtraValues))]
[DefaultEvent("OnSSLStatus")]
public class Fedexship : System.Web.UI.Control, IShipComponent2, IComponentEvents
{
	/// <summary>
	/// The single engine behind every member, created in the constructor and never reassigned
	/// afterwards; if its construction throws an EngineException it stays null, and MyDispose tests
	/// it for null before disposing.
	/// </summary>
	private FedExShipmentRequest obj;
	/// <summary>
	/// Lock object handed to the engine at construction; the SyncRoot property reads and writes the
	/// engine's copy, so assigning SyncRoot does not change this field.
	/// </summary>
	private object syncObj;
	/// <summary>
	/// Holds the License returned by LicenseManager.Validate only in the constructor's final
	/// branch; it stays null on every other path, and MyDispose disposes and clears it.
	/// </summary>
	private License lob;

	/// <summary>
	/// Returns HttpContext.Current, which is null when no ASP.NET request is being processed on the
	/// current thread.
	/// </summary>
	private static object GetHttpContextBase() {
		return HttpContext.Current;
	}

	/// <summary>
	/// Reports any exception from the context lookup as null, the same as having no request; the
	/// constructor treats null as not running inside a web request.
	/// </summary>
	private static object GetHttpContext() {
		try {
			return GetHttpContextBase();
		} catch {
			return null;
		}
	}

	/// <summary>
	/// Parameterless form: no container and no runtime key, so licensing falls to the checker, web
	/// or LicenseManager branches.
	/// </summary>
	public Fedexship() : this((System.ComponentModel.IContainer) null) {
	}

	/// <summary>
	/// Key-only form; a non-null key is stored and registered unless the global check has already
	/// passed.
	/// </summary>
	public Fedexship(string rtk) : this((System.ComponentModel.IContainer) null, rtk) {
	}

	/// <summary>
	/// Container-only form; it passes a null key, so licensing is decided without one.
	/// </summary>
	public Fedexship(System.ComponentModel.IContainer container) : this(container, null) {
	}

	/// <summary>
	/// Runtime key used by every method's lazy registration. It is set by the constructor or the
	/// RuntimeLicense setter, and filled from LicenseHelper.GetKey when RuntimeLicense is read
	/// while empty.
	/// </summary>
	private string rtk;
	/// <summary>
	/// True once no further key registration is needed. Each method checks it first and, when it is
	/// false, registers rtk and sets it, so registration happens at most once per instance.
	/// </summary>
	private bool rtk_pass = false;
	/// <summary>
	/// Adding to the container first lets the container dispose this control along with its other
	/// components. The engine is built and seeded before any licensing step runs.
	/// </summary>
	public Fedexship(System.ComponentModel.IContainer container, string rtk) {
		if (container != null) {
			container.Add(this);
		}
		// Any EngineException raised while seeding is swallowed, and every default after the
		// failing call is skipped, so the caller sees no error even if only some defaults were
		// applied.
		try
		{
			syncObj = new System.Object();
			// The engine receives this control and the shared lock object. obj is assigned before
			// any default is set, so a failing setter below still leaves the engine in place.
			obj = new FedExShipmentRequest(this, syncObj);
			// Seeds the carrier type that the CarrierType property reads back as an enum.
			obj.setCarrierType(1);
			// CODLabelFile starts empty, matching its DefaultValue of "".
			obj.setCODLabelFile("");
			// SetAccountNumber is the setter behind the CODTotalAmount property, so this gives
			// that property its empty starting value.
			obj.SetAccountNumber("");
			// SetDropoffType with a capital S backs CODType, while setDropoffType two calls later
			// backs DropoffType; they are separate engine members and both start at 0.
			obj.SetDropoffType(0);
			// CompanyCloseTime starts empty, matching its DefaultValue.
			obj.setCompanyCloseTime("");
			obj.setDropoffType(0);
			// HoldAtLocationPhone starts empty, matching its DefaultValue.
			obj.setHoldAtLocationPhone("");
			// SetDeliveryDate with a capital S backs HomeDeliveryDate, not the read-only
			// DeliveryDate, which reads a different member, getDeliveryDate.
			obj.SetDeliveryDate("");
			// SetPhoneNumber backs HomeDeliveryPhone, and SetHomeDeliveryPremiumType on the next
			// line backs HomeDeliveryType.
			obj.SetPhoneNumber("");
			obj.SetHomeDeliveryPremiumType(0);
			// SetCspUserKey is the setter behind InsuredValue, so "0.00" is that property's
			// starting value and matches its DefaultValue.
			obj.SetCspUserKey("0.00");
			// The label image type starts at 0 through the same setter the LabelImageType property
			// uses.
			obj.setLabelImageType(0);
			// SetDryIceWeight is the setter behind the Location property, so Location's written
			// value starts empty; reads of Location go through getLocation instead.
			obj.SetDryIceWeight("");
			// Package location starts at 0. The following call casts obj to FedExShipRequest to
			// reach SetShipDate, the same call the ShipDate setter makes, so ShipDate starts
			// empty.
			obj.setPackageLocation(0);
			((FedExShipRequest)obj).SetShipDate("");
			// AddSpecialServiceFlag is the setter behind ShipmentSpecialServices; 0L matches that
			// property's DefaultValue.
			obj.AddSpecialServiceFlag(0L);
			// Timeout starts at 60, equal to the Timeout property's DefaultValue.
			obj.setTimeout(60);
			// SetApiVersion is the setter behind TotalWeight, so "1.0" is TotalWeight's starting
			// value and matches its DefaultValue.
			obj.SetApiVersion("1.0");
		}
		catch (EngineException)
		{
		}
		// Licensing is tried in a fixed order and the first match wins: the global checker, then
		// an explicit key, then validation inside a runtime web request, then plain LicenseManager
		// validation. Only the first two set rtk_pass here. The other two leave it false, so the
		// first method call still registers rtk.
		if (LicenseChecker.IsValid())
			this.rtk_pass = true;
		else if (rtk != null) {
			// Kept so RuntimeLicense returns it without a lookup.
			this.rtk = rtk;
			// Registers the key for this type under the same id that every method uses, and the
			// flag set next makes those methods skip their own registration.
			LicenseHelper.SetKey(22, typeof(Fedexship), rtk);
			this.rtk_pass = true;
		}
		else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
			LicenseContext current;
			// CurrentContext is process-wide, so the swap below is serialized across threads and
			// instances by locking on the LicenseManager type.
			lock (typeof(LicenseManager)) {
				// Saved so the finally block can put the caller's context back whatever the
				// validation does.
				current = LicenseManager.CurrentContext;
				try {
					// Validation runs against a fresh EmbeddedLicenseContext instead of whatever
					// context the host had installed.
					LicenseManager.CurrentContext = new EmbeddedLicenseContext();
					// LockContext blocks any other code from replacing CurrentContext until
					// UnlockContext is called with the same object, so the static
					// licenseManagerLock is passed to both calls.
					LicenseManager.LockContext(licenseManagerLock);
					// The returned License is discarded and any exception, including a
					// LicenseException, is swallowed, so this branch never fails construction and
					// leaves lob null.
					LicenseManager.Validate(typeof(Fedexship), this);
				} catch (Exception ex) {
				} finally {
					// Unlocking must come before the restore: while the context is locked,
					// assigning CurrentContext throws, so swapping these two steps would make the
					// finally block itself fail.
					LicenseManager.UnlockContext(licenseManagerLock);
					LicenseManager.CurrentContext = current;
				}
			}
		}
		else
			lob = LicenseManager.Validate(typeof(Fedexship), this);
	}

	/// <summary>
	/// Static and readonly, so every instance passes the same object to LockContext and
	/// UnlockContext; static initialization completes before any constructor can use it.
	/// </summary>
	private static readonly object licenseManagerLock = new object();

	/// <summary>
	/// Disposes the license object first and nulls it so a repeat call skips it, then disposes the
	/// engine if one was created.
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
	/// Runtime license key (derived automatically from the development license).
	/// </summary>
	[Category("FedExShip")]
	[Description("Runtime license key (derived automatically from the development license).")]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Browsable(false)]
	public string RuntimeLicense {
		// Returns the stored key when it is non-empty; otherwise asks LicenseHelper.GetKey and
		// stores the result in rtk, where later lazy registration in the methods picks it up.
		get {
			if(rtk != null && rtk.Length > 0)
				return rtk;
			// Any failure in the lookup is ignored and leaves rtk as it was.
			try {
				// The ref argument is required by GetKey's signature; its updated value is never
				// read.
				int dummy = 0;
				rtk = LicenseHelper.GetKey(22, typeof(Fedexship), ref dummy);
			} catch (Exception e) {
			}
			// Never returns null: an absent key is reported as the empty string.
			return rtk == null ? "" : rtk;
		}
		// Null or empty values are ignored and keep the previous key, while "-" clears it. For
		// example, "-" has length 1, so it is first stored and then replaced with null, and the
		// next read triggers a fresh GetKey lookup.
		set {
			if(value != null && value.Length > 0)
				rtk = value;
			if(value == "-")
				rtk = null;
		}
	}

	#region Dispose related

	/// <summary>
	/// Cleans up unmanaged resources.
	/// </summary>
	public override void Dispose() {
		// MyDispose runs inside try so that Control.Dispose in the finally still runs when engine
		// disposal throws.
		try {
		this.MyDispose();
		} finally {
			base.Dispose();
		}
	}

	#endregion Dispose related

	#region HTML Rendering implementation

	/// <summary>
	/// Placeholders: {0} is this control's ToString result, {1} its ID, {2} the banner text passed
	/// by Render.
	/// </summary>
	private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

	protected override void Render(HtmlTextWriter output) {
		// Output is produced only when there is no current HttpContext; while a real request is
		// being served the control writes nothing.
		if(HttpContext.Current == null){
			output.Write(string.Format(aspxRenderTemplate, this, this.ID, "Shipping Integrator V5 from nsoftware - <a href='http://www.nsoftware.com/'>www.nsoftware.com</a>."));
		}
	}

	#endregion HTML Rendering implementation

	/// <summary>
	/// Information about the component.
	/// </summary>
	[DefaultValue("Shipping Integrator V5 - www.nsoftware.com")]
	[Description("Information about the component. Click to visit the product web page.")]
	[ParenthesizePropertyName(true)]
	[Editor(typeof(AboutFedexshipTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public string About {
		// A fixed string; the setter below discards any value assigned.
		get { return "Shipping Integrator V5 [Build 5512]"; }
		set {}
	}

//Events

	// OnError handler delegate
	public delegate void OnErrorHandler(object sender, FedexshipErrorEventArgs e);

	// OnNotification handler delegate
	public delegate void OnNotificationHandler(object sender, FedexshipNotificationEventArgs e);

	// OnSSLServerAuthentication handler delegate
	public delegate void OnSSLServerAuthenticationHandler(object sender, FedexshipSSLServerAuthenticationEventArgs e);

	// OnSSLStatus handler delegate
	public delegate void OnSSLStatusHandler(object sender, FedexshipSSLStatusEventArgs e);

	/// <summary>
	/// Information about errors during data delivery.
	/// </summary>
	[Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;
	/// <summary>
	/// Notification returned by the server upon successful request (if applicable).
	/// </summary>
	[Description("Notification returned by the server upon successful request (if applicable).")]
	public event OnNotificationHandler OnNotification;
	/// <summary>
	/// Fired after the server presents its certificate to the client.
	/// </summary>
	[Description("Fired after the server presents its certificate to the client.")]
	public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
	/// <summary>
	/// Shows the progress of the secure connection.
	/// </summary>
	[Description("Shows the progress of the secure connection.")]
	public event OnSSLStatusHandler OnSSLStatus;


	/// <summary>
	/// Gets or sets an object that can be used to synchronize access to this component.
	/// </summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		// Goes through the engine in both directions rather than returning syncObj, so after a set
		// the engine's lock object and the syncObj field can differ.
		get { return obj.getSyncRoot(); }
		set { obj.setSyncRoot(value); }
	}

	#region Externally implemented Event raiser methods

	/// <summary>
	/// Publishes the OnError event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		// Does nothing when no handler is attached. A handler exception is wrapped as an
		// EngineException with code -1 and stored as the engine's last error rather than rethrown.
		// OnError is not raised again here, because the failing handler is OnError itself.
		if(OnError != null) {
			FedexshipErrorEventArgs e = new FedexshipErrorEventArgs();
			// Each event argument carries the engine's charset as it stands when the event is
			// raised.
			e.Charset = obj.getCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				OnError(this, e);
			} catch (Exception ex) {
				// Example: a handler throwing "bad state" is stored with code -1 and the
				// description "External application error: bad state".
				EngineException iex = new EngineException(ex, -1, "External application error: " + ex.Message);
				obj.setLastError(iex);
			}
		}
	}


	/// <summary>
	/// Publishes the OnNotification event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireNotification(string message) {
		// A handler failure is reported twice: first through OnError with the wrapped code and
		// message, then stored through setLastError. An exception thrown from that OnError call is
		// not caught here and leaves the method before setLastError runs.
		if(OnNotification != null) {
			FedexshipNotificationEventArgs e = new FedexshipNotificationEventArgs();
			e.Charset = obj.getCharset();
			e._Message = message;
			try {
				OnNotification(this, e);
			} catch (Exception ex) {
				EngineException iex = new EngineException(ex, -1, "External application error: " + ex.Message);
				if(OnError != null) {
					FedexshipErrorEventArgs en = new FedexshipErrorEventArgs();
					en._ErrorCode = iex.GetCode();
					en._Description = iex.GetMessage();
					OnError(this, en);
				}
				obj.setLastError(iex);
			}
		}
	}

	/// <summary>
	/// Publishes the OnSSLServerAuthentication event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		// When a handler is attached, accept must hold at least one element; with no handler the
		// array is left untouched. accept[0] seeds the Accept flag the handler sees and receives
		// its final value afterwards.
		if(OnSSLServerAuthentication != null) {
			FedexshipSSLServerAuthenticationEventArgs e = new FedexshipSSLServerAuthenticationEventArgs();
			e.Charset = obj.getCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			// Index 0 is read only inside this branch, so an empty array causes no error when
			// nobody is subscribed.
			e._Accept = accept[0];
			try {
				OnSSLServerAuthentication(this, e);
			} catch (Exception ex) {
				EngineException iex = new EngineException(ex, -1, "External application error: " + ex.Message);
				if(OnError != null) {
					FedexshipErrorEventArgs en = new FedexshipErrorEventArgs();
					en._ErrorCode = iex.GetCode();
					en._Description = iex.GetMessage();
					OnError(this, en);
				}
				obj.setLastError(iex);
			}
			// Written back after the catch, so a handler that throws still returns whatever Accept
			// value it set before failing. Example: accept[0] is false on entry, the handler sets
			// Accept to true and then throws; the engine still sees true.
			accept[0] = e._Accept;
		}
	}

	/// <summary>
	/// Publishes the OnSSLStatus event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLStatus(string message) {
		// Same pattern as FireNotification: a handler failure is raised through OnError and then
		// stored as the engine's last error.
		if(OnSSLStatus != null) {
			FedexshipSSLStatusEventArgs e = new FedexshipSSLStatusEventArgs();
			e.Charset = obj.getCharset();
			e._Message = message;
			try {
				OnSSLStatus(this, e);
			} catch (Exception ex) {
				EngineException iex = new EngineException(ex, -1, "External application error: " + ex.Message);
				if(OnError != null) {
					FedexshipErrorEventArgs en = new FedexshipErrorEventArgs();
					en._ErrorCode = iex.GetCode();
					en._Description = iex.GetMessage();
					OnError(this, en);
				}
				obj.setLastError(iex);
			}
		}
	}
	#endregion

	/// <summary>
	/// Identifies the close request.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the close request.")]
	public CloseDetail CloseRequest {
	  // Each read wraps the engine's ContactParty in a new CloseDetail, so two reads give distinct
	  // objects over the same data, and a null engine value comes back as null.
	  get {
			try {
				ContactParty ret = obj.getCloseRequest();
				return (ret != null ? new CloseDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  // Passes the wrapper's Unwrap result to the engine, or null to clear it; an EngineException
	  // surfaces as InShipFedexshipException.
	  set {
			try {
				
				obj.setCloseRequest(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	/// <summary>
	/// Designer serialization writes the property only when the getter returns non-null; this check
	/// runs the getter, so an engine error can surface here too.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeCloseRequest() { return (CloseRequest != null); }

	/// <summary>
	/// Login information for FedEx.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Login information for FedEx.")]
	public FedExAccount FedExAccount {
	  // The getter casts obj to FedExShipRequest to reach GetClientAccount, while the setter calls
	  // SetClientAccount on obj directly.
	  get {
			try {
				ShipmentRecord ret = ((FedExShipRequest)obj).GetClientAccount();
				return (ret != null ? new FedExAccount(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.SetClientAccount(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFedExAccount() { return (FedExAccount != null); }

	/// <summary>
	/// A set of properties related to firewall access.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
	  // Same wrap-on-read and Unwrap-on-write pattern, over the engine's FirewallData.
	  get {
			try {
				FirewallData ret = obj.getFirewall();
				return (ret != null ? new Firewall(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setFirewall(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() { return (Firewall != null); }

	/// <summary>
	/// Identifies the freight guarantee details.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the freight guarantee details.")]
	public FreightGuaranteeDetail FreightGuarantee {
	  // The engine holds this value as a TrackingOption, which is wrapped as a
	  // FreightGuaranteeDetail on each read.
	  get {
			try {
				TrackingOption ret = obj.getFreightGuarantee();
				return (ret != null ? new FreightGuaranteeDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setFreightGuarantee(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFreightGuarantee() { return (FreightGuarantee != null); }

	/// <summary>
	/// Identifies the FedEx location where you want to have your shipment held for pickup.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the FedEx location where you want to have your shipment held for pickup.")]
	public AddressDetail HoldAtLocation {
	  // The engine's AddressData is wrapped as an AddressDetail; null passes through in both
	  // directions.
	  get {
			try {
				AddressData ret = obj.getHoldAtLocation();
				return (ret != null ? new AddressDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setHoldAtLocation(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeHoldAtLocation() { return (HoldAtLocation != null); }

	/// <summary>
	/// The contact information for shipment when the Hold At Location service is used.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("The contact information for shipment when the Hold At Location service is used.")]
	public ContactDetail HoldAtLocationContact {
	  // The engine's Address2 is wrapped as a ContactDetail, the same pairing used by every
	  // contact property on this control.
	  get {
			try {
				Address2 ret = obj.getHoldAtLocationContact();
				return (ret != null ? new ContactDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setHoldAtLocationContact(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeHoldAtLocationContact() { return (HoldAtLocationContact != null); }

	/// <summary>
	/// Collection of recipients to get notified.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Collection of recipients to get notified.")]
	public NotifyDetailList Notify {
	  get {
			try {
				// Read-only: each read builds a new NotifyDetailList over the engine's collection,
				// passing false as its second argument, and errors surface as InShipException
				// rather than InShipFedexshipException.
				return new NotifyDetailList(((HandlerBase)obj).getNotify(), false);
			}
			catch(EngineException e) {
				throw new InShipException(e);
			}
	  }
	}

	/// <summary>
	/// Identifies the originating address.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the originating address.")]
	public AddressDetail OriginAddress {
	  get {
			try {
				// The getter reaches the engine through a HandlerBase cast, while the setter calls
				// setOriginAddress on obj directly.
				AddressData ret = ((HandlerBase)obj).getOriginAddress();
				return (ret != null ? new AddressDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setOriginAddress(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeOriginAddress() { return (OriginAddress != null); }

	/// <summary>
	/// Identifies the sender's contact info.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the sender's contact info.")]
	public ContactDetail OriginContact {
	  get {
			try {
				// Read through a HandlerBase cast and written directly on obj, like OriginAddress.
				Address2 ret = ((HandlerBase)obj).getOriginContact();
				return (ret != null ? new ContactDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setOriginContact(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeOriginContact() { return (OriginContact != null); }

	/// <summary>
	/// A collection of packages contained in the shipment.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("A collection of packages contained in the shipment.")]
	public PackageDetailList Packages {
	  get {
			try {
				// Read-only and built like Notify: a new PackageDetailList over the engine's
				// collection on each read, with errors surfacing as InShipException.
				return new PackageDetailList(((HandlerBase)obj).getPackages(), false);
			}
			catch(EngineException e) {
				throw new InShipException(e);
			}
	  }
	}

	/// <summary>
	/// Identifies the payor of transportation charges for the requested shipment.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the payor of transportation charges for the requested shipment.")]
	public PayorDetail Payor {
	  get {
			try {
				// The engine holds the payor as a PostalAddress, which is wrapped as a PayorDetail
				// on each read.
				PostalAddress ret = obj.getPayor();
				return (ret != null ? new PayorDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setPayor(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializePayor() { return (Payor != null); }

	/// <summary>
	/// A set of properties related to proxy access.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("A set of properties related to proxy access.")]
	public Proxy Proxy {
	  get {
			try {
				// The engine's ProxyEntry is wrapped as a Proxy on read and unwrapped on write.
				ProxyEntry ret = obj.getProxy();
				return (ret != null ? new Proxy(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setProxy(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeProxy() { return (Proxy != null); }

	/// <summary>
	/// Identifies the recipient's address.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the recipient's address.")]
	public AddressDetail RecipientAddress {
	  get {
			try {
				// Read directly from obj, unlike RecipientContact, which goes through a
				// HandlerBase cast.
				AddressData ret = obj.getRecipientAddress();
				return (ret != null ? new AddressDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setRecipientAddress(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeRecipientAddress() { return (RecipientAddress != null); }

	/// <summary>
	/// Identifies the recipient's contact info.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the recipient's contact info.")]
	public ContactDetail RecipientContact {
	  get {
			try {
				// Read through a HandlerBase cast and written directly on obj.
				Address2 ret = ((HandlerBase)obj).getRecipientContact();
				return (ret != null ? new ContactDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setRecipientContact(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeRecipientContact() { return (RecipientContact != null); }

	/// <summary>
	/// Identifies the return address to be printed on the label.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the return address to be printed on the label.")]
	public AddressDetail ReturnAddress {
	  get {
			try {
				// Read directly from obj, unlike ReturnContact, which goes through a HandlerBase
				// cast.
				AddressData ret = obj.getReturnAddress();
				return (ret != null ? new AddressDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setReturnAddress(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeReturnAddress() { return (ReturnAddress != null); }

	/// <summary>
	/// Identifies the return contact info to be printed on the label.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the return contact info to be printed on the label.")]
	public ContactDetail ReturnContact {
	  get {
			try {
				// Read through a HandlerBase cast and written directly on obj.
				Address2 ret = ((HandlerBase)obj).getReturnContact();
				return (ret != null ? new ContactDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setReturnContact(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeReturnContact() { return (ReturnContact != null); }

	/// <summary>
	/// Identifies the sender's address.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the sender's address.")]
	public AddressDetail SenderAddress {
	  get {
			try {
				// Read directly from obj, unlike SenderContact, which goes through a HandlerBase
				// cast.
				AddressData ret = obj.getSenderAddress();
				return (ret != null ? new AddressDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setSenderAddress(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSenderAddress() { return (SenderAddress != null); }

	/// <summary>
	/// Identifies the sender's contact info.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Identifies the sender's contact info.")]
	public ContactDetail SenderContact {
	  get {
			try {
				// Read through a HandlerBase cast and written directly on obj.
				Address2 ret = ((HandlerBase)obj).getSenderContact();
				return (ret != null ? new ContactDetail(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setSenderContact(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSenderContact() { return (SenderContact != null); }

	/// <summary>
	/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public Certificate SSLAcceptServerCert {
	  get {
			try {
				// The engine's CertificateData is wrapped as a Certificate; setting null clears
				// the accepted certificate in the engine.
				CertificateData ret = obj.getSSLAcceptServerCert();
				return (ret != null ? new Certificate(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setSSLAcceptServerCert(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() { return (SSLAcceptServerCert != null); }

	/// <summary>
	/// The certificate to be used during SSL negotiation.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("The certificate to be used during SSL negotiation.")]
	[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public Certificate SSLCert {
	  get {
			try {
				// Same CertificateData-to-Certificate wrapping as SSLAcceptServerCert.
				CertificateData ret = obj.getSSLCert();
				return (ret != null ? new Certificate(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	  set {
			try {
				
				obj.setSSLCert(value != null ? value.Unwrap() : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() { return (SSLCert != null); }

	/// <summary>
	/// The server certificate for the last established connection.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true), ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
	  // Has no setter; each read wraps whatever certificate data the engine currently holds.
	  get {
			try {
				CertificateData ret = obj.getSSLServerCert();
				return (ret != null ? new Certificate(ret) : null);
			}
			catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
	  }
	}
	/// <summary>
	/// Always false, so the designer never writes this read-only certificate.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() { return false; }

	/// <summary>
	/// The carrier type.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(FedexshipCarrierTypes.ctFDXE)]
	[Description("The carrier type.")]
	public FedexshipCarrierTypes CarrierType {
		// The engine's int is cast straight to the enum with no range check, so a value the enum
		// does not name comes back as an unnamed enum value.
		get {
			try {
				return (FedexshipCarrierTypes) obj.getCarrierType();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				// Passes the enum's underlying int to the engine unchanged.
				obj.setCarrierType((int) value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The label that is returned.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true), ReadOnly(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("The label that is returned.")]
	public string CODLabel {
		get {
			try {
				// Read-only; the value is whatever the engine currently holds.
				return obj.getCODLabel();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The file the COD label should be written to.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("The file the COD label should be written to.")]
	public string CODLabelFile {
		get {
			try {
				// The path string is passed through unchanged in both directions; empty is the
				// seeded starting value.
				return obj.getCODLabelFile();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.setCODLabelFile(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The total amount to be collected on delivery.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("The total amount to be collected on delivery.")]
	public string CODTotalAmount {
		get {
			try {
				// Reads through GetAccountNumber and writes through SetAccountNumber; the amount
				// stays a string and is not parsed here.
				return obj.GetAccountNumber();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.SetAccountNumber(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Contains the tracking number for the COD return shipment.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true), ReadOnly(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Contains the tracking number for the COD return shipment.")]
	public string CODTrackingNumber {
		get {
			try {
				return obj.getCODTrackingNumber();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// COD type.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(FedexshipCODTypes.codtAny)]
	[Description("COD type.")]
	public FedexshipCODTypes CODType {
		get {
			try {
				// Uses the capital-S GetDropoffType and SetDropoffType pair, not the lowercase
				// pair behind DropoffType.
				return (FedexshipCODTypes) obj.GetDropoffType();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.SetDropoffType((int) value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The time your company closes.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("The time your company closes.")]
	public string CompanyCloseTime {
		get {
			try {
				// The time string is passed through unchanged; no format is checked here.
				return obj.getCompanyCloseTime();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.setCompanyCloseTime(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Date on which shipment is expected to be delivered.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true), ReadOnly(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Date on which shipment is expected to be delivered.")]
	public string DeliveryDate {
		get {
			try {
				// Read-only through getDeliveryDate, a different member from the GetDeliveryDate
				// behind HomeDeliveryDate.
				return obj.getDeliveryDate();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Identifies the method by which the package is to be tendered to FedEx.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(FedexshipDropoffTypes.dtRegularPickup)]
	[Description("Identifies the method by which the package is to be tendered to FedEx.")]
	public FedexshipDropoffTypes DropoffType {
		get {
			try {
				// Uses the lowercase getDropoffType and setDropoffType pair, separate from the one
				// behind CODType.
				return (FedexshipDropoffTypes) obj.getDropoffType();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.setDropoffType((int) value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Image of a Hazardous Materials certification report.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(false), ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Image of a Hazardous Materials certification report.")]
	public byte[] HazMatCertificateB {
		get {
			try {
				// Returns the raw bytes; the HazMatCertificate property gives the same data as a
				// string.
				return obj.getHazMatCertificateB();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Image of a Hazardous Materials certification report.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Image of a Hazardous Materials certification report.")]
	public string HazMatCertificate {
		get {
			try {
				// Converts the same bytes with the engine's current charset on every read, so the
				// string depends on the charset at read time.
				return TextDecoder.encode(obj.getHazMatCertificateB(), obj.getCharset());
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Phone number of the FedEx location where the shipment will be hold at.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("Phone number of the FedEx location where the shipment will be hold at.")]
	public string HoldAtLocationPhone {
		get {
			try {
				// The phone string is passed through unchanged in both directions.
				return obj.getHoldAtLocationPhone();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.setHoldAtLocationPhone(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Date for Ground Home Delivery service.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("Date for Ground Home Delivery service.")]
	public string HomeDeliveryDate {
		get {
			try {
				// Reads through GetDeliveryDate and writes through SetDeliveryDate, both with a
				// capital letter.
				return obj.GetDeliveryDate();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.SetDeliveryDate(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The phone number of the delivery location.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("The phone number of the delivery location.")]
	public string HomeDeliveryPhone {
		get {
			try {
				// Reads through GetPhoneNumber and writes through SetPhoneNumber.
				return obj.GetPhoneNumber();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.SetPhoneNumber(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The type of Home Delivery Premium service being requested.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(FedexshipHomeDeliveryTypes.hdtAppointment)]
	[Description("The type of Home Delivery Premium service being requested.")]
	public FedexshipHomeDeliveryTypes HomeDeliveryType {
		get {
			try {
				// The engine's int is cast to the enum with no range check, and the setter passes
				// the underlying int back.
				return (FedexshipHomeDeliveryTypes) obj.GetHomeDeliveryPremiumType();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.SetHomeDeliveryPremiumType((int) value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Total insured amount.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("0.00")]
	[Description("Total insured amount.")]
	public string InsuredValue {
		get {
			try {
				// Reads through getInsuredValue, while writes go through SetCspUserKey below.
				return obj.getInsuredValue();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				// SetCspUserKey is the write path for InsuredValue, the same call the constructor
				// makes with "0.00".
				obj.SetCspUserKey(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Type of image or printer commands the label is to be formatted in.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(FedexshipLabelImageTypes.fitPDF)]
	[Description("Type of image or printer commands the label is to be formatted in.")]
	public FedexshipLabelImageTypes LabelImageType {
		get {
			try {
				// The engine's int is cast to the enum with no range check.
				return (FedexshipLabelImageTypes) obj.getLabelImageType();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.setLabelImageType((int) value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The FedEx location identifier that received the express dispatch request.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("The FedEx location identifier that received the express dispatch request.")]
	public string Location {
		get {
			try {
				// Reads through getLocation, while writes go through SetDryIceWeight below.
				return obj.getLocation();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				// SetDryIceWeight is the write path for Location, the same call the constructor
				// makes with "".
				obj.SetDryIceWeight(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Image of the manifest for FedEx Ground shipment activity.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(false), ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Image of the manifest for FedEx Ground shipment activity.")]
	public byte[] ManifestB {
		get {
			try {
				// Returns the raw bytes; the Manifest property gives the same data as a string.
				return obj.getManifestB();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Image of the manifest for FedEx Ground shipment activity.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Image of the manifest for FedEx Ground shipment activity.")]
	public string Manifest {
		get {
			try {
				// Converts the manifest bytes with the engine's current charset on every read.
				return TextDecoder.encode(obj.getManifestB(), obj.getCharset());
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Tracking number assigned to the whole MPS shipment.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true), ReadOnly(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Tracking number assigned to the whole MPS shipment.")]
	public string MasterTrackingNumber {
		get {
			try {
				// Read-only; the value is whatever the engine currently holds.
				return obj.getMasterTrackingNumber();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Image of a multiweight report.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(false), ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Image of a multiweight report.")]
	public byte[] MultiweightReportB {
		get {
			try {
				// Returns the raw bytes; the MultiweightReport property gives the same data as a
				// string.
				return obj.getMultiweightReportB();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Image of a multiweight report.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Image of a multiweight report.")]
	public string MultiweightReport {
		get {
			try {
				// Converts the report bytes with the engine's current charset on every read.
				return TextDecoder.encode(obj.getMultiweightReportB(), obj.getCharset());
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The location of pickup.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(FedexshipPackageLocations.plNone)]
	[Description("The location of pickup.")]
	public FedexshipPackageLocations PackageLocation {
		get {
			try {
				// The engine's int is cast to the enum with no range check.
				return (FedexshipPackageLocations) obj.getPackageLocation();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.setPackageLocation((int) value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Identifies the FedEx domestic service to use in a ship request.
	/// </summary>
	[Browsable(false)]
	[Category("FedExShip")]
	[DefaultValue(ServiceTypes.stUnspecified)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Identifies the FedEx domestic service to use in a ship request.")]
	public ServiceTypes ServiceType {
		get {
			try {
				// Reads through getServiceType, while writes go through SetDomesticServiceType.
				// The constructor does not seed this value, so its starting value is whatever the
				// engine holds.
				return (ServiceTypes) obj.getServiceType();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.SetDomesticServiceType((int) value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The date on which the package will be tendered to FedEx.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("")]
	[Description("The date on which the package will be tendered to FedEx.")]
	public string ShipDate {
		get {
			try {
				// Both directions cast obj to FedExShipRequest to reach GetShipDate and
				// SetShipDate.
				return ((FedExShipRequest)obj).GetShipDate();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		// The setter makes the same cast the constructor uses to seed the empty ship date.
		set {
			try {
				((FedExShipRequest)obj).SetShipDate(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Contains the collection of special services offered by FedEx.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(0L)]
	[Description("Contains the collection of special services offered by FedEx.")]
	public long ShipmentSpecialServices {
		get {
			try {
				// The getter casts to FedExShipRequest for GetSpecialServiceFlags, while the
				// setter hands the whole value to AddSpecialServiceFlag on obj.
				return ((FedExShipRequest)obj).GetSpecialServiceFlags();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				// Passes the long unchanged, the same call the constructor makes with 0L.
				obj.AddSpecialServiceFlag(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// A timeout for the component.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue(60)]
	[Description("A timeout for the component.")]
	public int Timeout {
		get {
			try {
				// The getter goes through the ITimeoutSettings interface, while the setter calls
				// setTimeout on obj directly.
				return ((ITimeoutSettings) obj).getTimeout();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				// The value is passed unchanged; no range check happens here.
				obj.setTimeout(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// The total net charge applied to the whole shipment (specific to the AccountNumber ).
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true), ReadOnly(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("The total net charge applied to the whole shipment (specific to the AccountNumber ).")]
	public string TotalNetCharge {
		get {
			try {
				// Read-only; the charge string comes back from the engine unparsed.
				return obj.getTotalNetCharge();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Total shipment weight.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(true)]
	[DefaultValue("1.0")]
	[Description("Total shipment weight.")]
	public string TotalWeight {
		get {
			try {
				// Reads through GetApiVersion on a FedExShipRequest cast and writes through
				// SetApiVersion, the pair the constructor seeds with "1.0".
				return ((FedExShipRequest)obj).GetApiVersion();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
		set {
			try {
				obj.SetApiVersion(value);
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Expected number of days in transit from pickup to delivery.
	/// </summary>
	[Category("FedExShip")]
	[Browsable(false), ReadOnly(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Description("Expected number of days in transit from pickup to delivery.")]
	public string TransitTime {
		get {
			try {
				// Read-only; the value is whatever the engine currently holds.
				return obj.getTransitTime();
			} catch(EngineException e) {
				throw new InShipFedexshipException(e);
			}
		}
	}

	/// <summary>
	/// Every operation starts with the same lazy registration: when the constructor left rtk_pass
	/// false, rtk is registered now, even if null, and the flag is set so later calls skip it.
	/// Example: the control is built inside a request with no key, then RuntimeLicense is set to
	/// "K"; the first call registers "K", and changing RuntimeLicense afterwards no longer affects
	/// registration.
	/// </summary>
	public void CancelPackage(string trackingNumber, int trackingIdType) {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// The tracking number and the int type are passed unchanged; an EngineException
			// surfaces as InShipFedexshipException.
			obj.cancelPackage(trackingNumber, trackingIdType);
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	/// <summary>Cancels the given pickup.</summary>
	public string CancelPickup(string confirmationNumber, string reason) {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Returns the engine's string result unchanged.
			return obj.cancelPickup(confirmationNumber, reason);
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public void CancelShipment(string masterTrackingNumber, int trackingIdType) {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// The master tracking number and the int type are passed unchanged.
			obj.cancelShipment(masterTrackingNumber, trackingIdType);
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public void CloseGroundShipments() {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Takes no arguments; any EngineException surfaces as InShipFedexshipException.
			obj.closeGroundShipments();
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	/// <summary>Gets or sets common configuration settings for component.</summary>
	public string Config(string configurationString) {
		// Saves the flag's earlier state, then registers the key the same way as the other
		// operations.
		bool runtimeEvaluation = this.rtk_pass;
		if (!runtimeEvaluation) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		// An exact, case-sensitive match: "NodeID" is answered from ConfigDefaults and never
		// reaches the engine, while any other string, including "nodeid", is handed to the engine.
		if(configurationString == "NodeID") {
			return ConfigDefaults.GetNodeId();
		}

		try
		{
			// The engine's result string is returned unchanged.
			return obj.config(configurationString);
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public void CSPVersionCapture() {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Forwards to the engine with no arguments.
			obj.CSPVersionCapture();
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public void GetPackageLabel(int index) {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// The index is passed unchanged to ProcessPackage; no range check happens here.
			obj.ProcessPackage(index);
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public void GetShipmentLabels() {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Forwards to ProcessShipments with no arguments.
			obj.ProcessShipments();
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public void PickupAvailability() {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Forwards to the engine with no arguments.
			obj.pickupAvailability();
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public void ReprintDocuments() {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Forwards to the engine with no arguments.
			obj.reprintDocuments();
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	/// <summary>Resets the component to its original state.</summary>
	public void Reset() {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Only the engine's ResetState runs: rtk, rtk_pass, lob and event subscriptions are
			// untouched, and the constructor's seeded defaults are not reapplied here.
			obj.ResetState();
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
	public string SchedulePickup() {
		if (!this.rtk_pass) {
			LicenseHelper.SetKey(22, typeof(Fedexship), this.rtk);
			this.rtk_pass = true;
		}
		try
		{
			// Returns the string produced by BuildPickupRequest unchanged.
			return obj.BuildPickupRequest();
		}
		catch(EngineException e) {
			throw new InShipFedexshipException(e);
		}
	}
}

}
