/*
 * Exposes a FedEx international shipment request as an ASP.NET server control, with one
 * MimeCore.FedExInternationalShipmentRequest engine held in obj doing the work. The shipping
 * properties and operations all forward to that engine and turn its EngineException into
 * InShipFedexshipintlException, or into InShipException for the collection properties. The
 * constructor builds the engine, pushes starting values that mirror the properties' DefaultValue
 * attributes, and then runs one of four licensing branches. Any branch that leaves rtk_pass false
 * is finished by the first public operation. The Fire methods raise the public events and hand any
 * handler exception back to the engine as an EngineException with code -1.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.CompilerServices;

using System.Web;
using System.Web.UI;

using MimeCore;

namespace nsoftware.InShip{
	/// <summary>
	/// DefaultEvent names OnSSLStatus as the event the designer wires up on a double-click, and
	/// LicenseProvider tells LicenseManager.Validate to consult FedexshipintlExtraValues when it
	/// checks this type.
	/// </summary>
	[System.ComponentModel.DefaultEvent("OnSSLStatus")]
	[System.ComponentModel.LicenseProvider(typeof(FedexshipintlExtraValues))]
	public class Fedexshipintl : System.Web.UI.Control, MimeCore.IShipComponent, MimeCore.IComponentEvents {

		/// <summary>
		/// The single engine instance behind every shipping property, event argument charset and
		/// operation. It is created in the constructor and disposed in MyDispose, and it is never
		/// replaced afterwards.
		/// </summary>
		private MimeCore.FedExInternationalShipmentRequest obj;
		/// <summary>
		/// A private lock object created before the engine and passed into the engine's
		/// constructor, so both start out sharing it.
		/// </summary>
		private Object syncObj;
		/// <summary>
		/// Runtime license key. It stays null until the two-argument constructor receives one, the
		/// RuntimeLicense setter stores one, or the RuntimeLicense getter looks one up.
		/// </summary>
		private string rtk;
		/// <summary>
		/// The License returned by LicenseManager.Validate in the final constructor branch. It
		/// stays null in the other branches and is disposed and cleared in MyDispose.
		/// </summary>
		private License lob;

		#region Compatibility
		/// <summary>
		/// Reads the ambient request context. It returns null outside an ASP.NET request.
		/// </summary>
		static private object GetHttpContextBase() { return HttpContext.Current; }
		/// <summary>
		/// Any exception raised while reading HttpContext.Current becomes null here, so the
		/// constructor treats that case exactly like having no request context and falls through to
		/// the plain LicenseManager.Validate branch.
		/// </summary>
		static private object GetHttpContext() { try { return GetHttpContextBase(); } catch { return null; } }
		#endregion

		/// <summary>
		/// The three shorter constructors all chain into the two-argument one. A null container
		/// means the control is not registered anywhere, and a null key sends licensing to the
		/// context-based branches.
		/// </summary>
		public Fedexshipintl() : this(null, null) {}

		public Fedexshipintl(string rtk) : this(null, rtk) {}

		public Fedexshipintl(IContainer container) : this(container, null) {}
		
		/// <summary>
		/// Only the two-argument constructor has a body, so the instance field initializers,
		/// including rtk_pass = false, have already run before this code starts, whichever overload
		/// was called.
		/// </summary>
		public Fedexshipintl(IContainer container, string rtk) {
			if(container != null) {
				// Adding the control to the container means that disposing the container also
				// disposes this control, through Dispose below.
				container.Add(this);
			}
			// Engine creation and the initial values share one try block. If any call throws an
			// EngineException, the remaining initial values are skipped silently and construction
			// still continues into licensing.
			try {
				syncObj = new Object();
				// The engine receives this control and the shared sync object, so it is in place
				// before any property can be read.
				obj = new MimeCore.FedExInternationalShipmentRequest(this, syncObj);
				// Each value here is the same call a property setter uses, fed that property's
				// DefaultValue. For example, xA("") matches HoldAtLocationPhone, CC("0.00")
				// matches InsuredValue and Z(60) matches Timeout. This keeps the designer from
				// treating untouched properties as changed.
				obj.xx(0);
				obj.xd(0);
				obj.xA("");
				obj.CC("0.00");
				obj.CO(0);
				obj.Cu("");
				obj.Cr("");
				obj.Cq("");
				obj.Cv(0);
				obj.OL(0);
				((MimeCore.FedExShipRequest)obj).SetShipDate("");
				// Sets 0L, the DefaultValue of ShipmentSpecialServices, through the same call that
				// property's setter uses.
				obj.AddSpecialServiceFlag(0L);
				obj.Z(60);
				obj.OF("0.00");
				// The "1.0" here is the same value the TotalWeight property declares as its
				// DefaultValue and reads back through GetApiVersion.
				obj.SetApiVersion("1.0");
			}
			catch(EngineException) { }
			
			// The licensing branches are tried in order and only the first one that matches runs.
			// Only the first two set rtk_pass, so in the other two the first public operation
			// performs the LicenseHelper.G step itself.
			if (LicenseChecker.v()) {		
				rtk_pass = true; 
			}
			else if (rtk != null) {		
				// A key passed to the constructor is kept for RuntimeLicense and used immediately,
				// so later operations skip their own licensing step.
				this.rtk = rtk;
				LicenseHelper.G(23, typeof(Fedexshipintl), rtk);
				rtk_pass = true;
			}
			
			else if((GetHttpContext() != null) && (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)){
				// Locking on the LicenseManager type serialises these context swaps between
				// instances that are being constructed concurrently on different request threads.
				lock (typeof(LicenseManager)) {
						// The current context is saved first so the finally block can put it back,
						// whatever validation does.
						LicenseContext currentContext = LicenseManager.CurrentContext;
						try {
							// EmbeddedLicenseContext is installed only for this one Validate call.
							LicenseManager.CurrentContext = new EmbeddedLicenseContext();
							// While the context is locked with licenseManagerLock, other code
							// cannot replace LicenseManager.CurrentContext. The static lock object
							// is the key that UnlockContext needs later.
							LicenseManager.LockContext(licenseManagerLock);
							// The License returned here is not stored in lob. A failed validation
							// is swallowed by the empty catch, so the constructor does not throw
							// in this branch and rtk_pass stays false.
							LicenseManager.Validate(typeof(Fedexshipintl), this);
						} catch (Exception) {
					} finally {
							// Unlocking has to happen before the saved context is restored,
							// because assigning CurrentContext while it is locked throws.
							// Reversing these two lines would make the restore fail.
							LicenseManager.UnlockContext(licenseManagerLock);
							LicenseManager.CurrentContext = currentContext;
					}
				}
			}
			else {
				// Outside a request, or at design time, LicenseManager.Validate throws a
				// LicenseException when no valid license is found, so construction fails in that
				// case. On success the License is kept for disposal.
				this.lob = LicenseManager.Validate(typeof(Fedexshipintl), this);				
			}
		}
	
		/// <summary>
		/// Set to true by the constructor's first two branches or by the first public operation.
		/// Once it is true, later operations skip their LicenseHelper.G call.
		/// </summary>
		private bool rtk_pass = false;

		/// <summary>
		/// Static, so every instance presents the same key to LicenseManager.LockContext and
		/// UnlockContext, and any instance's unlock matches any instance's lock.
		/// </summary>
		private static readonly Object licenseManagerLock = new Object();

		/// <summary>
		/// Releases the License first and clears it, so a repeated call skips it. The engine is
		/// then disposed whenever obj is non-null; obj itself is not cleared.
		/// </summary>
		private void MyDispose() {
			if (this.lob != null) {
				this.lob.Dispose();
				this.lob = null;
			}
			if (obj != null) obj.Dispose();
		}

		#region RuntimeLicense	
		/// <summary>
		/// Browsable(false) hides the key from the property grid, while Content serialization still
		/// lets the designer persist it.
		/// </summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[DefaultValue("")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get { 		
				// A null or empty key triggers a lookup through LicenseHelper.E. Any exception
				// from the lookup is ignored and the error code it reports is not examined.
				if (this.rtk == null || this.rtk.Length <= 0) {
					try { int rtk_error_code = 0; this.rtk = LicenseHelper.E(23, typeof(Fedexshipintl), ref rtk_error_code); } catch (Exception) {}
				}
				// Callers receive an empty string rather than null when no key is stored or found.
				return (this.rtk == null) ? "" : this.rtk;
			}
			set {
				// A null or empty value leaves the stored key unchanged, so assigning "" does not
				// clear it.
				if(value != null && value.Length > 0) this.rtk = value;
				// "-" works as the clearing value. The previous line first stores "-" because it
				// is non-empty, and then this line resets rtk to null, so the next get performs a
				// fresh lookup.
				if(value == "-") this.rtk = null;
			}
		}				
		#endregion

		/// <summary>
		/// MyDispose runs inside try so that Control.Dispose in the finally block still runs if
		/// releasing the license or the engine throws.
		/// </summary>
		public override void Dispose() {
			try { this.MyDispose(); } 
			finally { base.Dispose(); }
		}

		/// <summary>
		/// Produces HTML only when there is no current request, which is the case on a design
		/// surface. During a real page request nothing is written.
		/// </summary>
		protected override void Render(HtmlTextWriter output) {
			if (HttpContext.Current == null) {
				// The arguments fill the template in order: the control itself, through its
				// ToString, goes into {0}, the control ID into {1} and the product text into {2}.
				String htmlOut = String.Format(aspxRenderTemplate, this, this.ID, "Shipping Integrator V5 from nsoftware - <a href='http://www.nsoftware.example/'>www.nsoftware.example</a>.");
				output.Write(htmlOut);
			}
		}
		
		/// <summary>
		/// Inline-styled box that uses system colours to resemble a button face. The three numbered
		/// placeholders are filled by Render.
		/// </summary>
		private static String aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

		#region About
		///<summary>
		///Information about the component. Click to visit the product web page.
		///</summary>
		[Editor(typeof(AboutFedexshipintlTypeEditor), typeof(UITypeEditor))]
		[ParenthesizePropertyName(true)]
		[DefaultValue("Shipping Integrator V5 - www.nsoftware.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Returns a fixed product and build string, independent of any engine state.
			get {
				return "Shipping Integrator V5 [Build 5512]";
			}
			// The setter discards its value, so assignments from the designer or from code have no
			// effect.
			set {
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Each event below is paired with its own delegate type and a public Fire method. The Fire
		/// methods build the event arguments and return immediately if no handler is attached.
		/// </summary>
		public delegate void OnErrorHandler(object sender, FedexshipintlErrorEventArgs e);
		///<summary>
		///Information about errors during data delivery.
		///</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		public delegate void OnNotificationHandler(object sender, FedexshipintlNotificationEventArgs e);
		///<summary>
		///Notification returned by the server upon successful request (if applicable).
		///</summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification;

		public delegate void OnSSLServerAuthenticationHandler(object sender, FedexshipintlSSLServerAuthenticationEventArgs e);
		///<summary>
		///Fired after the server presents its certificate to the client.
		///</summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

		public delegate void OnSSLStatusHandler(object sender, FedexshipintlSSLStatusEventArgs e);
		///<summary>
		///Shows the progress of the secure connection.
		///</summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

		#region SyncRoot
		///<summary>
		///Gets or sets an object that can be used to synchronize access to this component.
		///</summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public object SyncRoot {
			// SyncRoot reads and writes the engine directly, without the EngineException
			// translation the shipping properties apply.
			get { return obj.y(); }
			set { obj.A(value); }
		}
		#endregion

		///<summary>
		///This method can be used to force the control to raise the OnError event.
		///</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// With no OnError subscriber, the error is dropped silently here.
			if(OnError != null) {
				FedexshipintlErrorEventArgs e = new FedexshipintlErrorEventArgs();
				// Charset comes from the current engine state every time the event fires, so a
				// later change in the engine shows up in the next event's arguments.
				e.Charset = obj.b();
				e._ErrorCode = errorCode;
				e._Description = description;
				
				// A handler exception is not rethrown to the caller of FireError. OnError is not
				// raised a second time here, which avoids looping back into the same handler.
				try { OnError(this, e);
				 } catch(Exception ex) {
					// The caught exception is kept as the inner exception, given code -1, and has
					// its message prefixed with "External application error: ". The result is
					// passed to obj.w.
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
					this.obj.w(fd);
				}}}
		
		///<summary>
		///This method can be used to force the control to raise the OnNotification event.
		///</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			// Follows the same pattern as FireError, but a handler exception first raises OnError
			// and is then passed to the engine.
			if(OnNotification != null) {
				FedexshipintlNotificationEventArgs e = new FedexshipintlNotificationEventArgs();
				e.Charset = obj.b();
				e._Message = message;
				
				try { OnNotification(this, e);
				 } catch(Exception ex) {
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
					// The OnError arguments take their code and text from fd.v() and fd.y().
					// Unlike the other event arguments, they get no Charset.
					if(OnError != null) {
					FedexshipintlErrorEventArgs ee = new FedexshipintlErrorEventArgs();
					ee._ErrorCode = fd.v();
					ee._Description = fd.y();
					OnError(this, ee);
					}
					this.obj.w(fd);
				}}}
		
		///<summary>
		///This method can be used to force the control to raise the OnSSLServerAuthentication event.
		///</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// accept is an in/out holder. Element 0 supplies the initial decision and receives the
			// handler's final one, so the array needs at least one element.
			if(OnSSLServerAuthentication != null) {
				FedexshipintlSSLServerAuthenticationEventArgs e = new FedexshipintlSSLServerAuthenticationEventArgs();
				e.Charset = obj.b();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// Handlers see the engine's current decision and may flip e.Accept to override it.
				e._Accept = accept[0];
				
				try { OnSSLServerAuthentication(this, e);
				 } catch(Exception ex) {
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
					if(OnError != null) {
					FedexshipintlErrorEventArgs ee = new FedexshipintlErrorEventArgs();
					ee._ErrorCode = fd.v();
					ee._Description = fd.y();
					OnError(this, ee);
					}
					this.obj.w(fd);
				}
				// The write-back follows the error handling. Whatever the handler left in e.Accept
				// before returning or throwing is passed back to the caller. With no handler
				// attached, accept is left untouched.
				accept[0] = e._Accept;}}
		
		///<summary>
		///This method can be used to force the control to raise the OnSSLStatus event.
		///</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// Same shape as FireNotification, carrying a progress message for the secure
			// connection.
			if(OnSSLStatus != null) {
				FedexshipintlSSLStatusEventArgs e = new FedexshipintlSSLStatusEventArgs();
				e.Charset = obj.b();
				e._Message = message;
				
				try { OnSSLStatus(this, e);
				 } catch(Exception ex) {
					EngineException fd = new EngineException(ex, -1, "External application error: " + ex.Message);
					if(OnError != null) {
					FedexshipintlErrorEventArgs ee = new FedexshipintlErrorEventArgs();
					ee._ErrorCode = fd.v();
					ee._Description = fd.y();
					OnError(this, ee);
					}
					this.obj.w(fd);
				}}}
		#endregion
		

		#region Properties
		#region BrokerAddress
		///<summary>
		///Identifies the broker's address.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the broker's address.")]
		public AddressDetail BrokerAddress {
			// Read pattern shared by the object-valued properties: fetch the engine object, wrap
			// it in the public type, or return null if the engine holds none. For example, a
			// shipment with no broker set returns null rather than an empty AddressDetail.
			get { try { MimeCore.AddressData val = ((MimeCore.HandlerBase)obj).Fx(); return (val == null) ? null : new AddressDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			// Write pattern: null is passed straight through, and otherwise the wrapped engine
			// object is handed back through Unwrap.
			set { try { obj.FH(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		/// <summary>
		/// ShouldSerializeX is the designer convention consulted before persisting X. Returning
		/// true only when the property is non-null keeps unset objects out of the generated markup.
		/// Each such check performs a full property read.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeBrokerAddress() {
			return BrokerAddress != null;
		}

		#endregion

		#region BrokerContact
		///<summary>
		///Identifies the broker's contact info.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the broker's contact info.")]
		public ContactDetail BrokerContact {
			// The getter goes through HandlerBase and the setter through Fy.
			get { try { MimeCore.Address2 val = ((MimeCore.HandlerBase)obj).FF(); return (val == null) ? null : new ContactDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Fy(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeBrokerContact() {
			return BrokerContact != null;
		}

		#endregion

		#region BrokerType
		///<summary>
		///Identifies the type of brokerage.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue(FedexshipintlBrokerTypes.btUnassigned)]
		[Description("Identifies the type of brokerage.")]
		public FedexshipintlBrokerTypes BrokerType {
			// The engine's integer is cast to the enum without any range check, so a value with no
			// named member comes back as an unnamed enum value.
			get { try { return (FedexshipintlBrokerTypes)obj.FZ(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			// The enum's underlying integer is passed unchanged. The constructor's xx(0) goes
			// through this same setter.
			set { try { obj.xx((int)value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region CloseRequest
		///<summary>
		///Identifies the close request.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the close request.")]
		public CloseDetail CloseRequest {
			// CloseDetail wraps an engine ContactParty object. FK reads it and FZ writes it.
			get { try { MimeCore.ContactParty val = obj.FK(); return (val == null) ? null : new CloseDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.FZ(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCloseRequest() {
			return CloseRequest != null;
		}

		#endregion

		#region CommercialInvoice
		///<summary>
		///Contains the collection of commercial Invoice (CI) details.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Contains the collection of commercial Invoice (CI) details.")]
		public CommercialInvoiceDetail CommercialInvoice {
			// The commercial invoice wraps the engine's RateQuote detail object, which
			// GetShipmentDetail and SetShipmentDetail read and write.
			get { try { MimeCore.RateQuote val = obj.GetShipmentDetail(); return (val == null) ? null : new CommercialInvoiceDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.SetShipmentDetail(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCommercialInvoice() {
			return CommercialInvoice != null;
		}

		#endregion

		#region Commodities
		///<summary>
		///Collection of commodity line items.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Description("Collection of commodity line items.")]
		public CommodityDetailList Commodities {
			// Each read builds a new list wrapper over the engine's commodity collection. There is
			// no setter, so callers change the contents through the returned list. Failures here
			// surface as InShipException.
			get { try { return new CommodityDetailList(obj.GetCommodities(), false); }
				catch (EngineException e) { throw new InShipException(e); }			}
		}


		#endregion

		#region DeliveryDate
		///<summary>
		///Date on which shipment is expected to be delivered.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Description("Date on which shipment is expected to be delivered.")]
		public string DeliveryDate {
			// This value is read only, with no setter. It is filled in by the engine rather than
			// by the caller.
			get { try { return obj.OH(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		#endregion

		#region DropoffType
		///<summary>
		///Identifies the method by which the package is to be tendered to FedEx.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue(FedexshipintlDropoffTypes.dtRegularPickup)]
		[Description("Identifies the method by which the package is to be tendered to FedEx.")]
		public FedexshipintlDropoffTypes DropoffType {
			// Read and write go through different engine members: xC reads and xd writes. The
			// constructor's xd(0) uses the write path.
			get { try { return (FedexshipintlDropoffTypes)obj.xC(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.xd((int)value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region DutiesPayor
		///<summary>
		///Identifies how payment of duties for the shipment will be made.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies how payment of duties for the shipment will be made.")]
		public PayorDetail DutiesPayor {
			// DutiesPayor uses GetPayor and SetPayor, while the transportation Payor property
			// further down uses Fd and FS.
			get { try { MimeCore.PostalAddress val = obj.GetPayor(); return (val == null) ? null : new PayorDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.SetPayor(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeDutiesPayor() {
			return DutiesPayor != null;
		}

		#endregion

		#region FedExAccount
		///<summary>
		///Login information for FedEx.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Login information for FedEx.")]
		public FedExAccount FedExAccount {
			// The cast selects the FedExShipRequest GetClientAccount. The setter calls
			// SetClientAccount on the engine directly.
			get { try { MimeCore.ShipmentRecord val = ((MimeCore.FedExShipRequest)obj).GetClientAccount(); return (val == null) ? null : new FedExAccount(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.SetClientAccount(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFedExAccount() {
			return this.FedExAccount != null;
		}

		#endregion

		#region Firewall
		///<summary>
		///A set of properties related to firewall access.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			// Mw is used both to read and to write the firewall settings; the overload is chosen
			// by the argument.
			get { try { MimeCore.FirewallData val = obj.Mw(); return (val == null) ? null : new Firewall(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Mw(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}

		#endregion

		#region FreightGuarantee
		///<summary>
		///Identifies the freight guarantee details.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the freight guarantee details.")]
		public FreightGuaranteeDetail FreightGuarantee {
			// FT reads the guarantee and xM writes it.
			get { try { MimeCore.TrackingOption val = obj.FT(); return (val == null) ? null : new FreightGuaranteeDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.xM(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFreightGuarantee() {
			return FreightGuarantee != null;
		}

		#endregion

		#region HoldAtLocation
		///<summary>
		///Identifies the FedEx location where you want to have your shipment held for pickup.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the FedEx location where you want to have your shipment held for pickup.")]
		public AddressDetail HoldAtLocation {
			// Fb reads the hold-at-location address and FP writes it.
			get { try { MimeCore.AddressData val = obj.Fb(); return (val == null) ? null : new AddressDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.FP(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeHoldAtLocation() {
			return HoldAtLocation != null;
		}

		#endregion

		#region HoldAtLocationContact
		///<summary>
		///The contact information for shipment when the Hold At Location service is used.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("The contact information for shipment when the Hold At Location service is used.")]
		public ContactDetail HoldAtLocationContact {
			// FI reads the hold-at-location contact and Fw writes it.
			get { try { MimeCore.Address2 val = obj.FI(); return (val == null) ? null : new ContactDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Fw(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeHoldAtLocationContact() {
			return HoldAtLocationContact != null;
		}

		#endregion

		#region HoldAtLocationPhone
		///<summary>
		///Phone number of the FedEx location where the shipment will be hold at.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[Description("Phone number of the FedEx location where the shipment will be hold at.")]
		[DefaultValue("")]
		public string HoldAtLocationPhone {
			// This is a plain string pass-through, initialised to "" by the constructor through
			// xA.
			get { try { return obj.xH(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.xA(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region InsuredValue
		///<summary>
		///Total insured amount.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue("0.00")]
		[Description("Total insured amount.")]
		public string InsuredValue {
			// Money is kept as text, starting at "0.00". Any format checking is left to the engine
			// setter CC.
			get { try { return obj.xw(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.CC(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region IntlExportControlledExportType
		///<summary>
		///The controlled export type.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue(FedexshipintlIntlExportControlledExportTypes.cetDEA036)]
		[Description("The controlled export type.")]
		public FedexshipintlIntlExportControlledExportTypes IntlExportControlledExportType {
			// The engine integer is cast to the export type enum. The constructor sets 0 through
			// CO.
			get { try { return (FedexshipintlIntlExportControlledExportTypes)obj.xZ(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.CO((int)value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region IntlExportEntryNumber
		///<summary>
		///The entry number for the controlled export.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The entry number for the controlled export.")]
		public string IntlExportEntryNumber {
			// CG reads the entry number and Cu writes it. The constructor starts it at "".
			get { try { return obj.CG(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Cu(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region IntlExportForeignTradeZoneCode
		///<summary>
		///The foreign trade zone code.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The foreign trade zone code.")]
		public string IntlExportForeignTradeZoneCode {
			// CM reads the code and Cr writes it. The constructor starts it at "".
			get { try { return obj.CM(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Cr(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region IntlExportLicenseNumberExpiration
		///<summary>
		///The license or permit number expiration date.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The license or permit number expiration date.")]
		public string IntlExportLicenseNumberExpiration {
			// The date is kept as text with no parsing here. CE reads it and Cq writes it.
			get { try { return obj.CE(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Cq(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region LabelImageType
		///<summary>
		///Type of image or printer commands the label is to be formatted in.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue(FedexshipintlLabelImageTypes.fitPDF)]
		[Description("Type of image or printer commands the label is to be formatted in.")]
		public FedexshipintlLabelImageTypes LabelImageType {
			// CL reads the label format and Cv writes it. The constructor starts it at 0.
			get { try { return (FedexshipintlLabelImageTypes)obj.CL(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Cv((int)value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region MasterTrackingNumber
		///<summary>
		///Tracking number assigned to the whole MPS shipment.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Description("Tracking number assigned to the whole MPS shipment.")]
		public string MasterTrackingNumber {
			// This value is read only and filled in by the engine.
			get { try { return obj.Ob(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		#endregion

		#region Packages
		///<summary>
		///A collection of packages contained in the shipment.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Description("A collection of packages contained in the shipment.")]
		public PackageDetailList Packages {
			// A new PackageDetailList wraps the engine's package collection on every read.
			// Failures are reported as InShipException.
			get { try { return new PackageDetailList(((MimeCore.HandlerBase)obj).FM(), false); }
				catch (EngineException e) { throw new InShipException(e); }			}
		}


		#endregion

		#region Payor
		///<summary>
		///Identifies the payor of transportation charges for the requested shipment.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the payor of transportation charges for the requested shipment.")]
		public PayorDetail Payor {
			// The transportation payor is read through Fd and written through FS.
			get { try { MimeCore.PostalAddress val = obj.Fd(); return (val == null) ? null : new PayorDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.FS(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializePayor() {
			return Payor != null;
		}

		#endregion

		#region Proxy
		///<summary>
		///A set of properties related to proxy access.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			// LO reads the proxy settings and Fx writes them.
			get { try { MimeCore.ProxyEntry val = obj.LO(); return (val == null) ? null : new Proxy(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Fx(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return this.Proxy != null;
		}

		#endregion

		#region RecipientAddress
		///<summary>
		///Identifies the recipient's address.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the recipient's address.")]
		public AddressDetail RecipientAddress {
			// Fy reads the recipient address and Fj writes it.
			get { try { MimeCore.AddressData val = obj.Fy(); return (val == null) ? null : new AddressDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Fj(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return RecipientAddress != null;
		}

		#endregion

		#region RecipientContact
		///<summary>
		///Identifies the recipient's contact info.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the recipient's contact info.")]
		public ContactDetail RecipientContact {
			// Fu reads the recipient contact and FI writes it.
			get { try { MimeCore.Address2 val = obj.Fu(); return (val == null) ? null : new ContactDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.FI(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientContact() {
			return RecipientContact != null;
		}

		#endregion

		#region RequestedETDDocuments
		///<summary>
		///Specifies which document type to request from FedEx as an Electronic Trade Document.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue(0)]
		[Description("Specifies which document type to request from FedEx as an Electronic Trade Document.")]
		public int RequestedETDDocuments {
			// Cj reads this integer and OL writes it unchanged. The constructor starts it at 0.
			get { try { return obj.Cj(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.OL(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region ReturnAddress
		///<summary>
		///Identifies the return address to be printed on the label.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the return address to be printed on the label.")]
		public AddressDetail ReturnAddress {
			// FH reads the return address and FA writes it.
			get { try { MimeCore.AddressData val = obj.FH(); return (val == null) ? null : new AddressDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.FA(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReturnAddress() {
			return ReturnAddress != null;
		}

		#endregion

		#region ReturnContact
		///<summary>
		///Identifies the return contact info to be printed on the label.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the return contact info to be printed on the label.")]
		public ContactDetail ReturnContact {
			// Fr reads the return contact and FK writes it.
			get { try { MimeCore.Address2 val = obj.Fr(); return (val == null) ? null : new ContactDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.FK(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReturnContact() {
			return ReturnContact != null;
		}

		#endregion

		#region SenderAddress
		///<summary>
		///Identifies the sender's address.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the sender's address.")]
		public AddressDetail SenderAddress {
			// Fv reads the sender address and FT writes it.
			get { try { MimeCore.AddressData val = obj.Fv(); return (val == null) ? null : new AddressDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.FT(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {
			return SenderAddress != null;
		}

		#endregion

		#region SenderContact
		///<summary>
		///Identifies the sender's contact info.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Identifies the sender's contact info.")]
		public ContactDetail SenderContact {
			// The getter goes through HandlerBase and the setter through Fb.
			get { try { MimeCore.Address2 val = ((MimeCore.HandlerBase)obj).FO(); return (val == null) ? null : new ContactDetail(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Fb(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderContact() {
			return SenderContact != null;
		}

		#endregion

		#region ServiceType
		///<summary>
		///Identifies the FedEx international service to use in a ship request.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(ServiceTypes.stUnspecified)]
		[Description("Identifies the FedEx international service to use in a ship request.")]
		public ServiceTypes ServiceType {
			// The property is hidden from both the grid and serialization. Cn reads the service,
			// and writes go through SetInternationalServiceType.
			get { try { return (ServiceTypes)obj.Cn(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.SetInternationalServiceType((int)value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region ShipDate
		///<summary>
		///The date on which the package will be tendered to FedEx.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The date on which the package will be tendered to FedEx.")]
		public string ShipDate {
			// Both directions go through the FedExShipRequest view of the engine, the same one the
			// constructor used to set "".
			get { try { return ((MimeCore.FedExShipRequest)obj).GetShipDate(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { ((MimeCore.FedExShipRequest)obj).SetShipDate(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region ShipmentSpecialServices
		///<summary>
		///Contains the collection of special services offered by FedEx.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue(0L)]
		[Description("Contains the collection of special services offered by FedEx.")]
		public long ShipmentSpecialServices {
			// The getter reads the whole flag set. The setter passes its value to
			// AddSpecialServiceFlag, the call the constructor made with 0L.
			get { try { return ((MimeCore.FedExShipRequest)obj).GetSpecialServiceFlags(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.AddSpecialServiceFlag(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region SSLAcceptServerCert
		///<summary>
		///Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			// MT reads this certificate and Mj writes it.
			get { try { MimeCore.CertificateData val = obj.MT(); return (val == null) ? null : new Certificate(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Mj(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}

		#endregion

		#region SSLCert
		///<summary>
		///The certificate to be used during SSL negotiation.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			// ME reads the client certificate and MC writes it.
			get { try { MimeCore.CertificateData val = obj.ME(); return (val == null) ? null : new Certificate(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.MC(value == null ? null : value.Unwrap()); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}

		#endregion

		#region SSLServerCert
		///<summary>
		///The server certificate for the last established connection.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[ReadOnly(true)]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			// This is the certificate presented on the last connection. It is read only.
			get { try { MimeCore.CertificateData val = obj.MA(); return (val == null) ? null : new Certificate(val); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			// This is always false, so the read-only server certificate is never written into
			// designer markup.
			return false;
		}

		#endregion

		#region Timeout
		///<summary>
		///A timeout for the component.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue(60)]
		[Description("A timeout for the component.")]
		public int Timeout {
			// The timeout is read through the ITimeoutSettings interface and written through Z.
			// The constructor sets 60, matching DefaultValue.
			get { try { return ((MimeCore.ITimeoutSettings)obj).My(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.Z(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region TotalCustomsValue
		///<summary>
		///Total customs value for the shipment.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue("0.00")]
		[Description("Total customs value for the shipment.")]
		public string TotalCustomsValue {
			// CT reads the total and OF writes it. The constructor starts it at "0.00".
			get { try { return obj.CT(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.OF(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region TotalNetCharge
		///<summary>
		///The total net charge applied to the whole shipment (specific to the AccountNumber).
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Description("The total net charge applied to the whole shipment (specific to the AccountNumber ).")]
		public string TotalNetCharge {
			// This value is read only and filled in by the engine.
			get { try { return obj.OK(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		#endregion

		#region TotalWeight
		///<summary>
		///Total shipment weight.
		///</summary>
		[Category("FedExShipIntl")]
		[Browsable(true)]
		[DefaultValue("1.0")]
		[Description("Total shipment weight.")]
		public string TotalWeight {
			// The value is read through GetApiVersion and written through SetApiVersion. The
			// constructor's "1.0" matches the DefaultValue declared above.
			get { try { return ((MimeCore.FedExShipRequest)obj).GetApiVersion(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
			set { try { obj.SetApiVersion(value); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}


		#endregion

		#region TransitTime
		///<summary>
		///Expected number of days in transit from pickup to delivery.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[ReadOnly(true)]
		[DefaultValue("")]
		[Description("Expected number of days in transit from pickup to delivery.")]
		public string TransitTime {
			// This value is read only, hidden from the grid and filled in by the engine.
			get { try { return obj.On(); } catch (EngineException e) { throw new InShipFedexshipintlException(e); }			}
		}

		#endregion

		#region UploadDocumentDetails
		///<summary>
		///Collection of documents to be uploaded to FedEx.
		///</summary>
		[Category("FedExShipIntl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Description("Collection of documents to be uploaded to FedEx.")]
		public UploadDocumentDetailList UploadDocumentDetails {
			// A new UploadDocumentDetailList wraps the engine collection on every read. Failures
			// are reported as InShipException.
			get { try { return new UploadDocumentDetailList(((MimeCore.HandlerBase)obj).FL(), false); }
				catch (EngineException e) { throw new InShipException(e); }			}
		}


		#endregion
		#endregion

		#region Methods

		


		///<summary>
		///Cancels the specified package.
		///</summary>
		public void CancelPackage(string trackingNumber, int trackingIdType) {
		// This is the licensing step each operation performs on first use. It runs LicenseHelper.G
		// once, with the stored key, which may be null, and sets rtk_pass so later calls skip it.
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// The tracking number and id type are passed to the engine unchanged.
			try { obj.Mx(trackingNumber, trackingIdType); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///Cancels the whole shipment, by cancelling all packages.
		///</summary>
		public void CancelShipment(string masterTrackingNumber, int trackingIdType) {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// The master tracking number and id type are passed to the engine unchanged.
			try { obj.MC(masterTrackingNumber, trackingIdType); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///Closes ground shipments. By closing ground shipments, you tell FedEx that all packages for the day have been tendered.
		///</summary>
		public void CloseGroundShipments() {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// This takes no arguments. It acts on whatever state the engine currently holds.
			try { obj.OA(); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///This method can be used to set or retrieve configuration settings.
		///</summary>
		public string Config(string configurationString) {
			// The licensing step runs before anything else, including the NodeID shortcut.
			bool c = rtk_pass;
		if (!c) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// An exact, case-sensitive match on "NodeID" returns ConfigDefaults.G() without
			// reaching the engine. Every other string goes to obj.Lr.
			c = configurationString == "NodeID";
			if (c) {return ConfigDefaults.G();}
			// The engine decides whether the string is a query or an assignment and returns its
			// result.
			try { return obj.Lr(configurationString); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		
		///<summary>
		///Captures the version of the service running on the server.
		///</summary>
		public void CSPVersionCapture() {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// This takes no arguments and runs against the engine's current settings.
			try { obj.OS(); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///Gets the label for the specified package.
		///</summary>
		public void GetPackageLabel(int index) {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// The index is passed through unchecked. Any range error would come from the engine as
			// an EngineException.
			try { obj.ProcessPackage(index); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///Gets the labels for all packages in the shipment.
		///</summary>
		public void GetShipmentLabels() {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// One call covers every package in the Packages collection, through
			// ProcessEachPackage.
			try { obj.ProcessEachPackage(); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///Reprints shipment documents that were previously requested.
		///</summary>
		public void ReprintDocuments() {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// This reprints documents from the engine's current state.
			try { obj.Oj(); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///Resets the request elements to their default values.
		///</summary>
		public void Reset() {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// Reset is handled by the engine. Nothing here reapplies the constructor's initial
			// values afterwards.
			try { obj.Reset(); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		

		///<summary>
		///Uploads documents to FedEx.
		///</summary>
		public void UploadDocuments() {
		if (!rtk_pass) { LicenseHelper.G(23, typeof(Fedexshipintl), rtk); rtk_pass = true; }
			// The documents come from the UploadDocumentDetails collection held by the engine.
			try { obj.OP(); } catch (EngineException e) { throw new InShipFedexshipintlException(e);			}
		}
		
		
		#endregion

	}
}
