/*
 * Provides package tracking as an ASP.NET control whose tracking properties and methods forward to
 * one engine object. Engine exceptions are turned into InShipCanadaposttrackException, or
 * InShipException for TrackEvents. The constructor builds the engine, seeds its starting values
 * and settles licensing. It does this either at once, or by leaving rtk_pass false so that Config,
 * Reset, SaveProofOfDelivery and TrackShipment check the runtime key on first use. The hidden Fire
 * methods raise the four events and pass any exception thrown by subscriber code to the engine's
 * ReportError; every Fire method except FireError also passes it to OnError. Dispose releases the
 * license object and then the engine.
 */
namespace nsoftware.InShip  { 
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Reflection;
	using Microsoft.Win32;
	using System.Runtime.CompilerServices;
	using System.Drawing.Design;
	using System.Security;
	using System.Web;
	using System.Web.UI;

	using System.Threading;

	// Tell the environment that we would like to use the LicenseProvider
	// implementation that we created earlier.
    [LicenseProvider(typeof(CanadaposttrackExtraValues)),
    // Tell the designer which event will be the default (Double-click)
    DefaultEvent("OnSSLStatus")]
    public class Canadaposttrack : System.Web.UI.Control, MimeCore.ITrackErrorNotifier, MimeCore.IComponentEvents { 
		#region Event, parameter types and handler types

		/// <summary>
		/// Signatures of the four public events; each handler gets this control as sender and an
		/// args object that the matching Fire method fills.
		/// </summary>
		public delegate void OnErrorHandler(object sender, CanadaposttrackErrorEventArgs e);
		public delegate void OnNotificationHandler(object sender, CanadaposttrackNotificationEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, CanadaposttrackSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, CanadaposttrackSSLStatusEventArgs e);

		#endregion

		#region Constructors
	
		/// <summary>
		/// Key object for LicenseManager.LockContext and UnlockContext; unlocking needs the same
		/// object that locked, so one static instance serves every control.
		/// </summary>
		private static readonly object licenseManagerLock = new object();
		
		/// <summary>
		/// Any exception while reading HttpContext.Current is swallowed in GetHttpContext, so a
		/// failure counts as running outside ASP.NET.
		/// </summary>
		private static object GetHttpContextBase() {
			return System.Web.HttpContext.Current;
		}
		
		private static object GetHttpContext() {
			try {
			  return GetHttpContextBase();
			} catch {
			  return null;
			}
		}
		public Canadaposttrack() : this(null,null) {
		}
		
		public Canadaposttrack(string rtk) : this(null,rtk) {
		}

		public Canadaposttrack(IContainer container) : this(container,null) {
		}
		
		/// <summary>
		/// Set true once licensing has passed; the public methods test it and validate rtk
		/// themselves while it is still false.
		/// </summary>
		private bool rtk_pass = false;
		/// <summary>
		/// An optional container takes ownership of the control; rtk, if not null, is a runtime key
		/// that is validated at once.
		/// </summary>
		public Canadaposttrack(IContainer container, string rtk) {
			if (container != null) {
				container.Add(this);
			}
		
			try {
				// syncObj must exist before the engine is built, because the engine constructor
				// receives it along with this control as its callback target.
				this.syncObj = new object();
				obj = new MimeCore.TrackingRequest(this, syncObj);

 				// dynamic initialization
 				obj.SetMailingDateTo("");
				obj.SetTrackingMode(0);
				obj.SetUsername("");
				obj.ExecuteGet("");
				obj.SetLanguage("");
				// The timeout of 60 matches the DefaultValue on Timeout, so a designer does not
				// serialize an unchanged timeout.
				obj.SetTimeout(60);

			}
			catch (MimeCore.EngineException e) {
			}
 			// Licensing is tried in order: a global IsLicensed check, then the key passed in, then
 			// validation under ASP.NET at runtime, and otherwise normal LicenseManager validation,
 			// whose License is kept in lob.
 			if (MimeCore.LicenseChecker.IsLicensed()) {
 				rtk_pass = true;
			} else
 			// runtime key in constructor arguments
			if (rtk != null) {
 				// Storing the key makes the RuntimeLicense getter return it without looking one
 				// up.
 				this.rtk = rtk;
 				MimeCore.LicenseHelper.ValidateRuntimeKey(18, typeof(Canadaposttrack), rtk);
				rtk_pass = true;
 			} else
 			if (
 				(GetHttpContext() != null) && 
 				(LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)
 			)
 			{
 				// runtime in asp.net - key was explicitly validated in CurrentContext usage runtime
 				lock (typeof(LicenseManager)) {
 					// The page's license context is saved here and put back in the finally block
 					// below, even if Validate throws.
 					LicenseContext savelc = LicenseManager.CurrentContext;
	
					try {
	 					// Validation runs against an EmbeddedLicenseContext; LockContext then
	 					// stops other code from swapping the context until it is unlocked.
	 					LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
	 					LicenseManager.LockContext(licenseManagerLock);
 						// Validate calls CanadaposttrackExtraValues.GetLicense, which in runtime
 						// mode copies a saved key into RuntimeLicense. rtk_pass is not set on this
 						// path, so the first method call still validates rtk.
 						LicenseManager.Validate(typeof(Canadaposttrack),this);
					}
 					catch (Exception e) {					
 					}
					finally {
	 					// Unlocking has to come first, because LicenseManager refuses to change
	 					// CurrentContext while the context is locked.
	 					LicenseManager.UnlockContext(licenseManagerLock);				
	 					LicenseManager.CurrentContext = savelc;
	 				}
	 			}
			}
 			else {
				// design time or runtime standalone (validated in LicenseProvider)
 				lob = LicenseManager.Validate(typeof(Canadaposttrack),this);
			}

		}
	
		/// <summary>
		/// lob is set to null after disposal, so a second call does not dispose it again.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
		}
		
		#endregion

		#region License related code

		/// <summary>
		/// RuntimeLicense holds the key that the lazy checks in the public methods validate.
		/// </summary>
		[Browsable(false)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[Category("CanadaPostTrack")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue("")] 
		public string RuntimeLicense { 
			get { 
				// A non-empty key, whether set directly, passed to the constructor or found
				// earlier, is returned without another lookup.
				if (rtk != null && rtk.Length > 0) return rtk;
		
				try {
					int status = 0;
 					// The looked-up key is cached in rtk; a lookup that throws is ignored and
 					// leaves rtk as it was.
 					rtk = MimeCore.LicenseHelper.GetLicenseKey(18, typeof(Canadaposttrack), ref status);
				} 
				catch (Exception) {}
				// Callers never get null here: a missing key reads as an empty string.
				if (rtk==null) return ""; else return rtk;
			}		
			set {
 				// A null or empty value is ignored, so an existing key is not erased by it.
 				if ((value != null) && (value.Length > 0)) rtk = value;				
 				// The value "-" clears the key: the line above first stores "-", then this line
 				// sets rtk to null, so the next get performs a lookup.
 				if (value == "-") rtk = null;
 			}
		}

 		/// <summary>
 		/// Engine that stores the settings and results and performs the requests; every tracking
 		/// property reads or writes through it.
 		/// </summary>
 		private MimeCore.TrackingRequest obj;
 		private object syncObj;
 		private string rtk;
 		/// <summary>
 		/// License from LicenseManager.Validate on the design-time or standalone path; it stays
 		/// null on the other paths.
 		/// </summary>
 		private System.ComponentModel.License lob;
	
		#endregion

		/// <summary>
		/// base.Dispose sits in finally so the control is still disposed if releasing the engine
		/// throws.
		/// </summary>
		public override void Dispose() {
			try {
				MyDispose();
			}
			finally {
				 base.Dispose();
			}
		}

#region Html Methods

        /// <summary>
        /// Format slots: {0} is the control's ToString in bold, {1} its ID and {2} a product line;
        /// the inline styles use system colors so the box looks like a button face.
        /// </summary>
        private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

		/// <summary>
		/// The box is written only when there is no HttpContext, as on a design surface; during a
		/// real request this control renders nothing.
		/// </summary>
		protected override void Render(System.Web.UI.HtmlTextWriter output) {
			if(System.Web.HttpContext.Current == null) {
				output.Write(String.Format(
					aspxRenderTemplate,
					this,
					ID,
					"Shipping Integrator V5 from Example Vendor - <a href='http://www.shipvendor.example/'>www.shipvendor.example</a>."
				));
			}
		}

#endregion

#region Pagen properties

		/// <summary>
		/// About always returns a fixed product string and its setter discards the value; the
		/// attached editor opens the product page instead.
		/// </summary>
		[ParenthesizePropertyName(true)]
		[DefaultValue("Shipping Integrator V5 - www.shipvendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		[Editor(typeof(AboutCanadaposttrackTypeEditor), typeof(UITypeEditor))]
		public string About { 
			get {
				string value = "Shipping Integrator V5 [Build 5512]";
				return value;
			}
			set {}
		}

		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			// MethodImplOptions.Synchronized locks the control instance, so adding and removing
			// handlers on all four events are serialized against each other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { errorHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { errorHandler -= value; }
		}		
		/// <summary>
		/// errorHandler is also used by the other Fire methods to report exceptions thrown by their
		/// own subscribers.
		/// </summary>
		private OnErrorHandler errorHandler;

		/// <summary>
		/// Notification returned by the server upon successful request (if applicable).
		/// </summary>
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { notificationHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { notificationHandler -= value; }
		}		
		private OnNotificationHandler notificationHandler;

		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { sslServerAuthenticationHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { sslServerAuthenticationHandler -= value; }
		}		
		private OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;

		/// <summary>
		/// Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { sslStatusHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { sslStatusHandler -= value; }
		}		
		private OnSSLStatusHandler sslStatusHandler;

		// returns an object that can take out a mutex on the component. Used when making a multithreaded client.
		[Browsable (false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
			// The sync root belongs to the engine; getting and setting it go straight to the
			// engine.
			get { 
				return obj.GetSyncRoot(); 
			}
			set { 
				obj.SetSyncRoot(value);
			}
		}
#endregion

#region Event firing methods
				
		/// <summary>
		/// Called with an engine error code and text; no args object is built when OnError has no
		/// subscribers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (this.errorHandler != null) {
				CanadaposttrackErrorEventArgs e = new CanadaposttrackErrorEventArgs();
					// Charset is copied from the engine so that text in the args can be decoded
					// the way the engine encoded it.
					e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				
				try {
					this.errorHandler(this, (CanadaposttrackErrorEventArgs)e);
				}
				catch (Exception extapp_e) {
					MimeCore.EngineException extapp_be = new MimeCore.EngineException(extapp_e, -1, "External application error: " + extapp_e.Message);
					obj.ReportError(extapp_be);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message)
		{
			if (this.notificationHandler != null) {
				CanadaposttrackNotificationEventArgs e = new CanadaposttrackNotificationEventArgs();
					e.Charset = obj.GetCharset();
				e._Message = message;
				
				try {
					this.notificationHandler(this, (CanadaposttrackNotificationEventArgs)e);
				}
				catch (Exception extapp_e) {
					MimeCore.EngineException extapp_be = new MimeCore.EngineException(extapp_e, -1, "External application error: " + extapp_e.Message);
					// An exception from a notification subscriber is first raised on OnError, with
					// the code and description of the wrapping exception, and then reported to the
					// engine.
					if (this.errorHandler != null) {
						CanadaposttrackErrorEventArgs extapp_ee = new CanadaposttrackErrorEventArgs();
						extapp_ee._ErrorCode = extapp_be.GetCode();
						extapp_ee._Description = extapp_be.GetDescription();
						this.errorHandler(this, extapp_ee);
					}
					obj.ReportError(extapp_be);
				}
			}
		}

		/// <summary>
		/// accept is a one-element array used both ways: accept[0] seeds the handler's Accept value
		/// and receives the handler's decision afterwards.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { 
			if (sslServerAuthenticationHandler != null) { 
				CanadaposttrackSSLServerAuthenticationEventArgs e = new CanadaposttrackSSLServerAuthenticationEventArgs();
					e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					sslServerAuthenticationHandler(this, e);
				}
				catch (Exception extapp_e) {
					MimeCore.EngineException extapp_be = new MimeCore.EngineException(extapp_e, -1, "External application error: " + extapp_e.Message);
					if (this.errorHandler != null) {
						CanadaposttrackErrorEventArgs extapp_ee = new CanadaposttrackErrorEventArgs();
						extapp_ee._ErrorCode = extapp_be.GetCode();
						extapp_ee._Description = extapp_be.GetDescription();
						this.errorHandler(this, extapp_ee);
					}
					obj.ReportError(extapp_be);
				}
				// The decision is copied back even when the handler threw; for example, if the
				// engine passes {false} and the handler sets Accept to true, accept[0] becomes
				// true.
				accept[0] = e._Accept;
			} 
		}

		/// <summary>
		/// Follows the same pattern as FireNotification: subscriber exceptions go to OnError if it
		/// has subscribers, and then to the engine.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
			if (this.sslStatusHandler != null) {
				CanadaposttrackSSLStatusEventArgs e = new CanadaposttrackSSLStatusEventArgs();
					e.Charset = obj.GetCharset();
				e._Message = message;
				
				try {
					this.sslStatusHandler(this, (CanadaposttrackSSLStatusEventArgs)e);
				}
				catch (Exception extapp_e) {
					MimeCore.EngineException extapp_be = new MimeCore.EngineException(extapp_e, -1, "External application error: " + extapp_e.Message);
					if (this.errorHandler != null) {
						CanadaposttrackErrorEventArgs extapp_ee = new CanadaposttrackErrorEventArgs();
						extapp_ee._ErrorCode = extapp_be.GetCode();
						extapp_ee._Description = extapp_be.GetDescription();
						this.errorHandler(this, extapp_ee);
					}
					obj.ReportError(extapp_be);
				}
			}
		}

#endregion

#region Component properties

		/// <summary>
		/// Each get wraps the engine's data in a new CanadaPostAccount, or returns null when the
		/// engine has none; set unwraps the value, passing null through.
		/// </summary>
		[Description("Login information for Canada Post.")]
		[Category("CanadaPostTrack")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
	    public CanadaPostAccount CanadaPostAccount {
            get {
                try {
                    MimeCore.CanadaPostAccountData ret = obj.GetConfig();
                    return ret != null ? new CanadaPostAccount(ret) : null;
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
            set {
                try {
                    obj.SetConfig(value != null ? (MimeCore.CanadaPostAccountData)value.Unwrap() : null);
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
        }
		/// <summary>
		/// The designer calls this to decide whether to persist the property; it reads through the
		/// getter, so it queries the engine, and it persists only a non-null account.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeCanadaPostAccount() {
			return CanadaPostAccount != null;
		}

		/// <summary>
		/// Uses the same wrap-on-get and unwrap-on-set pattern as CanadaPostAccount, here for
		/// FirewallData.
		/// </summary>
		[Description("A set of properties related to firewall access.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	    public Firewall Firewall {
            get {
                try {
                    MimeCore.FirewallData ret = obj.GetFirewall();
                    return ret != null ? new Firewall(ret) : null;
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
            set {
                try {
                    obj.SetFirewall(value != null ? (MimeCore.FirewallData)value.Unwrap() : null);
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
        }
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeFirewall() {
			return Firewall != null;
		}

		/// <summary>
		/// Uses the same wrap and unwrap pattern, here for ProxyEntry.
		/// </summary>
		[Description("A set of properties related to proxy access.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	    public Proxy Proxy {
            get {
                try {
                    MimeCore.ProxyEntry ret = obj.GetProxy();
                    return ret != null ? new Proxy(ret) : null;
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
            set {
                try {
                    obj.SetProxy(value != null ? (MimeCore.ProxyEntry)value.Unwrap() : null);
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
        }
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeProxy() {
			return Proxy != null;
		}

		/// <summary>
		/// CertificateUITypeEditor lets a certificate be chosen in the designer; a null value
		/// passes null to the engine.
		/// </summary>
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]						    
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
	    public Certificate SSLAcceptServerCert {
            get {
                try {
                    MimeCore.CertificateData ret = obj.GetSSLAcceptServerCert();
                    return ret != null ? new Certificate(ret) : null;
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
            set {
                try {
                    obj.SetSSLAcceptServerCert(value != null ? (MimeCore.CertificateData)value.Unwrap() : null);
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
        }
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}

		[Description("The certificate to be used during SSL negotiation.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]						    
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
        public Certificate SSLCert {
            get {
                try {
                    MimeCore.CertificateData ret = obj.GetSSLCert();
                    return ret != null ? new Certificate(ret) : null;
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
            set {
                try {
                    obj.SetSSLCert(value != null ? (MimeCore.CertificateData)value.Unwrap() : null);
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
        }
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}

		/// <summary>
		/// This property has a getter only; the engine fills the certificate after a connection.
		/// </summary>
		[Description("The server certificate for the last established connection.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]						    
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	    public Certificate SSLServerCert {
            get {
                try {
                    MimeCore.CertificateData ret = obj.GetSSLServerCert();
                    return ret != null ? new Certificate(ret) : null;
                }
                catch(MimeCore.EngineException e) {
                    throw new InShipCanadaposttrackException(e);
                }
            }
        }
		[EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLServerCert() {
			// A server certificate is never persisted by the designer, whatever its value.
			return false;
		}

		/// <summary>
		/// A new list is built over the engine's events on every get; failures surface as the base
		/// InShipException rather than the control-specific type.
		/// </summary>
		[Description("Collection of tracking details for all scanning events that occur during the shipping process of the package at PackageIndex .")]
		[Category("CanadaPostTrack")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CanadaPostTrackDetailList TrackEvents {
            get { 
            	try {
                    return new CanadaPostTrackDetailList(obj.GetEvents(), true);
                }
            	catch(MimeCore.EngineException e) {
                    throw new InShipException(e);
                }
            }
		}

		[Description("The end date for the date range to be searched.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DefaultValue("")] 
		public string EndDate { 
			get {
				try {
					return obj.GetMailingDateTo();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
			set {
				try {
					obj.SetMailingDateTo(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		/// <summary>
		/// Read-only and hidden from serialization, like the other result properties; its value
		/// comes from the engine.
		/// </summary>
		[Description("The package's expected delivery date.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")] 
		public string ExpectedDeliveryDate { 
			get {
				try {
					return obj.GetExpectedDeliveryDate();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("The identifier type to be used to track a package.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DefaultValue(CanadaposttrackIdentifierTypes.itTrackingNumber)]
		public CanadaposttrackIdentifierTypes IdentifierType { 
			get {
				try {
					// The engine stores the identifier type as an int; the enum is cast to and
					// from that int without any range check.
					return (CanadaposttrackIdentifierTypes)obj.GetTrackingMode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
			set {
				try {
					obj.SetTrackingMode((int)value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("Identifies the recipient's postal code.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DefaultValue("")] 
		public string RecipientPostalCode { 
			get {
				try {
					return obj.GetDestinationPostalCode();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
			set {
				try {
					obj.SetUsername(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("The date on which the package was tendered.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")] 
		public string ShipDate { 
			get {
				try {
					return obj.GetLanguage();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("Customer number associated with shipment.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DefaultValue("")] 
		public string ShipperAccountNumber { 
			get {
				try {
					return obj.GetCustomerNumber();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
			set {
				try {
					obj.ExecuteGet(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("Name of person who signed for the package.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")] 
		public string SignedBy { 
			get {
				try {
					return obj.GetSignatoryName();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("The end date for the date range to be searched.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DefaultValue("")] 
		public string StartDate { 
			get {
				try {
					return obj.GetMailingDateFrom();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
			set {
				try {
					obj.SetLanguage(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("A timeout for the component.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[DefaultValue(60)]
		public int Timeout { 
			get {
				try {
					// The getter reads through the ITimeoutSettings interface, while the setter
					// calls SetTimeout on the engine directly.
					return ((MimeCore.ITimeoutSettings)obj).GetTimeout();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

		[Description("The package's tracking number.")]
		[Category("CanadaPostTrack")]
		[Browsable(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")] 
		public string TrackingNumber { 
			get {
				try {
					return obj.GetPin();
				}
				catch(MimeCore.EngineException e) {
					throw new InShipCanadaposttrackException(e);
				}
			}
		}

#endregion

#region Component methods

		/// <summary>
		/// Licensing is checked on first use; if ValidateRuntimeKey throws, rtk_pass stays false
		/// and the next call checks again.
		/// </summary>
		public string Config(string configurationString) { 
 			if (!rtk_pass) {
 				MimeCore.LicenseHelper.ValidateRuntimeKey(18, typeof(Canadaposttrack), rtk); rtk_pass = true;
 			}
			// The exact, case-sensitive string "NodeID" is answered locally and never reaches the
			// engine.
			if (configurationString == "NodeID") {
				return MimeCore.ConfigDefaults.GetNodeId();
			}
 			try {
				return obj.ProcessConfig(configurationString);
			}
			catch(MimeCore.EngineException e) {
				throw new InShipCanadaposttrackException(e);
			}
		}

		/// <summary>
		/// Uses the same lazy license check as Config before resetting the engine.
		/// </summary>
		public void Reset() { 
			if (!rtk_pass) {
 				MimeCore.LicenseHelper.ValidateRuntimeKey(18, typeof(Canadaposttrack), rtk); rtk_pass = true;
 			}
			try {
				obj.Reset();
			}
			catch(MimeCore.EngineException e) {
				throw new InShipCanadaposttrackException(e);
			}
		}

		/// <summary>
		/// Passes the tracking number and file name to the engine after the lazy license check.
		/// </summary>
		public void SaveProofOfDelivery(string trackingNumber, string filename) { 
			if (!rtk_pass) {
 				MimeCore.LicenseHelper.ValidateRuntimeKey(18, typeof(Canadaposttrack), rtk); rtk_pass = true;
 			}
			try {
				obj.FetchDeliveryCertificate(trackingNumber, filename);
			}
			catch(MimeCore.EngineException e) {
				throw new InShipCanadaposttrackException(e);
			}
		}

		/// <summary>
		/// Sends the identifier to the engine; the read-only result properties then read their
		/// values from the same engine.
		/// </summary>
		public void TrackShipment(string idValue) { 
			if (!rtk_pass) {
 				MimeCore.LicenseHelper.ValidateRuntimeKey(18, typeof(Canadaposttrack), rtk); rtk_pass = true;
 			}
			try {
				obj.PrepareTrackingRequest(idValue);
			}
			catch(MimeCore.EngineException e) {
				throw new InShipCanadaposttrackException(e);
			}
		}

#endregion
	}
}
