using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.UI.WebControls;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using MimeCore;
using System.Runtime.CompilerServices;

namespace nsoftware.InShip {
	[System.ComponentModel.DefaultEvent("OnSSLStatus")]
	[System.ComponentModel.LicenseProviderAttribute(typeof(UspsratesExtraValues))]
	public class Uspsrates : System.Web.UI.Control, IRateErrorNotifier, IComponentEvents {
		private static readonly object licenseManagerLock = new object();

		private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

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

		private RateClient obj;
		private object syncObj;
		private string rtk;
		private System.ComponentModel.License lob;
		private bool rtk_pass = false;



		#region Events

		public delegate void OnErrorHandler(object sender, UspsratesErrorEventArgs e);
		public delegate void OnNotificationHandler(object sender, UspsratesNotificationEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, UspsratesSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, UspsratesSSLStatusEventArgs e);

		private OnErrorHandler m_onError;
		private OnNotificationHandler m_onNotification;
		private OnSSLServerAuthenticationHandler m_onSSLServerAuthentication;
		private OnSSLStatusHandler m_onSSLStatus;



		/// <summary> This event is fired for information about exceptional conditions during the course of the operation.</summary>
		[DescriptionAttribute("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onError += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onError -= value; }
		}

		/// <summary> This event is fired when the server returns an notification.</summary>
		[DescriptionAttribute("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onNotification += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onNotification -= value; }
		}

		/// <summary> This event is fired after the server presents its certificate to the client.</summary>
		[DescriptionAttribute("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onSSLServerAuthentication += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onSSLServerAuthentication -= value; }
		}

		/// <summary> This event is fired to indicate changes in the secure connection.</summary>
		[DescriptionAttribute("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_onSSLStatus += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_onSSLStatus -= value; }
		}

		#endregion

		#region Construction

		public Uspsrates() : this(null, null) {}
		public Uspsrates(string rtk) : this(null, rtk) {}
		public Uspsrates(System.ComponentModel.IContainer container) : this(container, null) {}

		public Uspsrates(System.ComponentModel.IContainer container, string rtk) {
			if (container != null) container.Add(this);
			
			try {
				syncObj = new object();
				obj = new RateClient(this, syncObj);
				obj.SetMachinable(true);
				((PostageApiClient)obj).SetPostageProvider(0);
				obj.SetServiceType(0);
				obj.SetFlags(0L);
				obj.SetTimeout(60);
				obj.GetXmlValue("");
			} catch (EngineException) {}


			if (LicenseChecker.IsRoyaltyLicense()) {
				rtk_pass = true;
			}
			else
			if (rtk != null) {
				this.rtk = rtk;
				LicenseHelper.SetLicensingInfo(41, typeof(Uspsrates), rtk);
				rtk_pass = true;
			}
			else
			if ((GetHttpContext() != null)
				&& (System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)) {
				System.ComponentModel.LicenseContext currentContext;
				lock (typeof(System.ComponentModel.LicenseManager)) {
					currentContext = System.ComponentModel.LicenseManager.CurrentContext;
					try {
						System.ComponentModel.LicenseManager.CurrentContext = new EmbeddedLicenseContext();
						System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.Validate(typeof(Uspsrates), this);
					}
					catch(Exception) {
					}
					finally {
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.CurrentContext = currentContext;
					}
				}
			}
			else
			{
				lob = System.ComponentModel.LicenseManager.Validate(typeof(Uspsrates), this);
			}

		}
		#endregion


		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}

			if (obj != null) obj.Dispose();
		}

		#region Runtime License

		/// <summary> Runtime license key, derived automatically from the development license.</summary>
		[Browsable(false)]
		[Category("USPSRates")]
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string RuntimeLicense {
			get {
				if (!string.IsNullOrEmpty(rtk)) return rtk;

				try {
					int ctxIdx = 0;
					rtk = LicenseHelper.GetLicensingInfo(41, typeof(Uspsrates), ref ctxIdx);
				} catch (Exception) {
				}
				return rtk ?? "";
			}
			set {
				if (!string.IsNullOrEmpty(value)) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		#endregion

		public override void Dispose() {
			try {
				MyDispose();
			} finally {
				base.Dispose();
			}
		}

		protected override void Render(System.Web.UI.HtmlTextWriter output) {
			if (System.Web.HttpContext.Current == null)　{        
				output.Write(String.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from nsoftware - <a href='http://www.nsoftware.example/'>www.nsoftware.example</a>."));
			}
		}

		#region Properties

		[DefaultValue("Shipping Integrator V5 - www.nsoftware.example")]
		[ParenthesizePropertyName(true)]
		[Description("Information about the component. Click to visit the product web page.")]
		[Editor(typeof(AboutUspsratesTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string About {
			get {
				return "Shipping Integrator V5 [Build 5512]";
			}
			set {}
		}
		/// <summary>
		/// Firewall data for the component.
		/// </summary>
		[Category("USPSRates")]
		[Description("A set of properties related to firewall access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Firewall Firewall {
		  get {
			try {
				FirewallData e = obj.GetFirewall();
				return e != null ? new Firewall(e) : null;
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		  set {
			try {
				obj.SetFirewall(value != null ? value.Unwrap() : null);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		}

		///<summary>Determines whether to send the Firewall property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}
		/// <summary>
		/// Collection of packages in the shipment to rate.
		/// </summary>
		[Category("USPSRates")]
		[Description("A collection of packages contained in the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public PackageDetailList Packages {
			get {
				try {
					return new PackageDetailList(this.obj.GetSettings(), false);
				} catch (EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// This property contains the Proxy Server information the component should use during the request if it is required.
		/// </summary>
		[Category("USPSRates")]
		[Description("A set of properties related to proxy access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Proxy Proxy {
		  get {
			try {
				ProxyEntry e = obj.GetProxy();
				return e != null ? new Proxy(e) : null;
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		  set {
			try {
				obj.SetProxy(value != null ? value.Unwrap() : null);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		}

		///<summary>Determines whether to send the Proxy property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return this.Proxy != null;
		}
		/// <summary>
		/// This property indicates the recipient's address.
		///  RecipientAddress describes the destination of the current shipment and its shipping or invoice address.
		/// </summary>
		[Category("USPSRates")]
		[Description("Identifies the recipient's address.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public AddressDetail RecipientAddress {
		  get {
			try {
				AddressData e = obj.GetResponseText();
				return e != null ? new AddressDetail(e) : null;
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		  set {
			try {
				obj.SetToAddress(value != null ? value.Unwrap() : null);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		}

		///<summary>Determines whether to send the RecipientAddress property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() {
			return RecipientAddress != null;
		}
		/// <summary>
		/// This is the sender's address from which the shipment is being shipped.
		/// </summary>
		[Category("USPSRates")]
		[Description("Identifies the sender's address from which the shipment is originating.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public AddressDetail SenderAddress {
		  get {
			try {
				AddressData e = obj.GetRequestText();
				return e != null ? new AddressDetail(e) : null;
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		  set {
			try {
				obj.SetFromAddress(value != null ? value.Unwrap() : null);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		}

		///<summary>Determines whether to send the SenderAddress property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() {
			return SenderAddress != null;
		}
		/// <summary>
		/// This is the service list the shipment is being rated for.
		/// </summary>
		[Category("USPSRates")]
		[Description("Collection of all mail services available, as returned by USPS Server .")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public ServiceDetailList Services {
			get {
				try {
					return new ServiceDetailList(this.obj.GetCertify(), true);
				} catch (EngineException e) {
					throw new InShipException(e);
				}
			}
		}
		/// <summary>
		/// This property tells the component to unconditionally accept the server cert that matches the supplied certificate.
		/// </summary>
		[Category("USPSRates")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Browsable(true)]
		public Certificate SSLAcceptServerCert {
		  get {
			try {
				CertificateData e = obj.GetSSLAcceptServerCert();
				return e != null ? new Certificate(e) : null;
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		  set {
			try {
				obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		}

		///<summary>Determines whether to send the SSLAcceptServerCert property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}
		/// <summary>
		/// A client certificate for SSL authentication.
		///</summary>
		[Category("USPSRates")]
		[Description("The certificate to be used during SSL negotiation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Browsable(true)]
		public Certificate SSLCert {
		  get {
			try {
				CertificateData e = obj.GetSSLCert();
				return e != null ? new Certificate(e) : null;
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		  set {
			try {
				obj.SetSSLCert(value != null ? value.Unwrap() : null);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		}

		///<summary>Determines whether to send the SSLCert property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}
		/// <summary>
		/// A server certificate for the last established connection.
		/// </summary>
		[Category("USPSRates")]
		[Description("The server certificate for the last established connection.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[ReadOnly(true)]
		public Certificate SSLServerCert {
			get {
				try {
					CertificateData e = obj.GetSSLServerCert();
					return e != null ? new Certificate(e) : null;
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		///<summary>Determines whether to send the SSLServerCert property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}
		/// <summary>
		/// This is the information required to login to USPS to access special rates provided to shippers.
		/// </summary>
		[Category("USPSRates")]
		[Description("Login information for USPS.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public USPSAccount USPSAccount {
		  get {
			try {
				ShipAddress e = ((PostageApiClient)obj).GetSettings();
				return e != null ? new USPSAccount(e) : null;
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		  set {
			try {
				obj.SetSettings(value != null ? value.Unwrap() : null);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		  }
		}

		///<summary>Determines whether to send the USPSAccount property to the control.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeUSPSAccount() {
			return this.USPSAccount != null;
		}
		/// <summary>
		/// This is the location where the PackagingType service is available when shipped to the CountryCode location.
		/// </summary>
		[Category("USPSRates")]
		[Description("Areas where the PackagingType service is available when shipped to CountryCode .")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string AreasServed {
			get {
				try {
					return obj.GetPostageProvider();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// These are the additional forms required to mail to the CountryCode location.
		/// </summary>
		[Category("USPSRates")]
		[Description("Customs forms required to mail to CountryCode .")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string CustomsForms {
			get {
				try {
					return obj.GetFlags();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This is an estimate of how many days delivery is
		///  expected to take.
		/// </summary>
		[Category("USPSRates")]
		[Description("Estimated time for delivery.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string Days {
			get {
				try {
					return obj.HasFlagAud();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// These are the additional Express Mail information which must be present when shipping to the CountryCode location.
		/// </summary>
		[Category("USPSRates")]
		[Description("Express Mail information when shipping to CountryCode .")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string ExpressMailInfo {
			get {
				try {
					return obj.HasFlagCnc();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This parameter specifies where the package being shipped is classified as machinable or not.
		/// </summary>
		[Category("USPSRates")]
		[Description("Indicates if the package being shipped is classified as machinable.")]
		[DefaultValue(true)]
		[Browsable(true)]
		public bool Machinable {
			get {
				try {
					return obj.HasFlagBnd();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
			set {
				try {
					obj.SetMachinable(value);
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This parameter contains the additional mailing information based on country of destination.
		/// </summary>
		[Category("USPSRates")]
		[Description("Additional mailing information based on country of destination.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string Observations {
			get {
				try {
					return obj.HasFlagBne();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This parameter specifies which postage provider to be used for rating.
		/// </summary>
		[Category("USPSRates")]
		[Description("The postage provider to use.")]
		[DefaultValue(UspsratesPostageProviders.ppNone)]
		[Browsable(true)]
		public UspsratesPostageProviders PostageProvider {
			get {
				try {
					return (UspsratesPostageProviders) ((PostageApiClient)obj).GetPostageProvider();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
			set {
				try {
					((PostageApiClient)obj).SetPostageProvider((int)value);
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This parameter indicates the number of postal rate zones between the origin and destination zip codes.
		/// </summary>
		[Category("USPSRates")]
		[Description("Indicates the number of postal rate zones between the origin and destination zip codes.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string PostalZone {
			get {
				try {
					return obj.HasFlagBms();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This is a list of items which may NOT be mailed to the destination country.
		/// </summary>
		[Category("USPSRates")]
		[Description("List of items prohibited from mailing to the destination country.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string Prohibitions {
			get {
				try {
					return obj.HasFlagMo();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This is a service type for which to receive rate information.
		/// </summary>
		[Category("USPSRates")]
		[Description("Service type for which the shipping rate is requested.")]
		[DefaultValue(ServiceTypes.stUnspecified)]
		[Browsable(true)]
		public ServiceTypes RequestedService {
			get {
				try {
					return (ServiceTypes) obj.HasFlagMy();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
			set {
				try {
					obj.SetServiceType((int)value);
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This parameters indicate the Restrictions on items being shipped.
		/// </summary>
		[Category("USPSRates")]
		[Description("Restrictions on items being shipped.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[ReadOnly(true)]
		public string Restrictions {
			get {
				try {
					return obj.HasFlagMq();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This parameter contains the collection of special services offered by USPS on shipment level.
		/// </summary>
		[Category("USPSRates")]
		[Description("Contains the collection of special services offered by USPS on shipment level.")]
		[DefaultValue(0L)]
		[Browsable(true)]
		public long ShipmentSpecialServices {
			get {
				try {
					return ((PostageApiClient)obj).GetFlags();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
			set {
				try {
					obj.SetFlags(value);
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This is the Timeout used while requesting Shipping rates information.
		/// </summary>
		[Category("USPSRates")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		[Browsable(true)]
		public int Timeout {
			get {
				try {
					return ((ITimeoutSettings)obj).GetTimeout();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		/// <summary>
		/// This parameter specifies the Total value of the items inside the package.
		/// </summary>
		[Category("USPSRates")]
		[Description("Total value of the items inside the package.")]
		[DefaultValue("")]
		[Browsable(true)]
		public string TotalValue {
			get {
				try {
					return obj.GetServiceText();
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
			set {
				try {
					obj.GetXmlValue(value);
				} catch (EngineException e) {
					throw new InShipUspsratesException(e);
				}
			}
		}
		#endregion
		#region Methods

		/// <include file='docs.xml' path='docs/method[@name="Config"]/*' />
		public string Config(string configurationString) {
			if(!rtk_pass){
				 LicenseHelper.SetLicensingInfo(41, typeof(Uspsrates), rtk);
				rtk_pass = true;
			}
			if (configurationString == "NodeID"){
				return ConfigDefaults.GetNodeId();
			}
 			try {
				return ((LicenseChecker)obj).Config(configurationString);
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		}

		/// <include file='docs.xml' path='docs/method[@name="GetRates"]/*' />
		public void GetRates() {
			if(!rtk_pass){
				 LicenseHelper.SetLicensingInfo(41, typeof(Uspsrates), rtk);
				rtk_pass = true;
			}
			try {
				obj.SubmitRateRequest();
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		}

		/// <include file='docs.xml' path='docs/method[@name="GetShippingTime"]/*' />
		public void GetShippingTime() {
			if(!rtk_pass){
				 LicenseHelper.SetLicensingInfo(41, typeof(Uspsrates), rtk);
				rtk_pass = true;
			}
			try {
				obj.BuildDomesticCommitmentRequest();
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		}

		/// <include file='docs.xml' path='docs/method[@name="Reset"]/*' />
		public void Reset() {
			if(!rtk_pass){
				 LicenseHelper.SetLicensingInfo(41, typeof(Uspsrates), rtk);
				rtk_pass = true;
			}
			try {
				obj.ResetState();
			} catch (EngineException e) {
				throw new InShipUspsratesException(e);
			}
		}

		#endregion

		#region Events

		/// <summary> This event is fired for information about exceptional conditions during the course of the operation.</summary>
		///<eparam name="e">A UspsratesErrorEventArgs that contains the event data.</eparam>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
		  if (m_onError != null) {
			UspsratesErrorEventArgs e = new UspsratesErrorEventArgs();
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				m_onError(this, e);
			} catch (Exception ex) {
				EngineException xe = new EngineException(ex, -1, "External application error: " + ex.Message);
				obj.RaiseException(xe);
			}
		  }
		}

		/// <summary> This event is fired when the server returns an notification.</summary>
		///<eparam name="e">A UspsratesNotificationEventArgs that contains the event data.</eparam>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
		  if (m_onNotification != null) {
			UspsratesNotificationEventArgs e = new UspsratesNotificationEventArgs();
			e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				m_onNotification(this, e);
			} catch (Exception ex) {
				EngineException xe = new EngineException(ex, -1, "External application error: " + ex.Message);
				if (m_onError != null) {
					UspsratesErrorEventArgs er = new UspsratesErrorEventArgs();
					er._ErrorCode = xe.GetErrorCode();
					er._Description = xe.GetDescription();
					m_onError(this, er);
				}
				obj.RaiseException(xe);
			}
		  }
		}

		/// <summary> This event is fired after the server presents its certificate to the client.</summary>
		///<eparam name="e">A UspsratesSSLServerAuthenticationEventArgs that contains the event data.</eparam>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		  if (m_onSSLServerAuthentication != null) {
			UspsratesSSLServerAuthenticationEventArgs e = new UspsratesSSLServerAuthenticationEventArgs();
			e.Charset = obj.GetCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try {
				m_onSSLServerAuthentication(this, e);
			} catch (Exception ex) {
				EngineException xe = new EngineException(ex, -1, "External application error: " + ex.Message);
				if (m_onError != null) {
					UspsratesErrorEventArgs er = new UspsratesErrorEventArgs();
					er._ErrorCode = xe.GetErrorCode();
					er._Description = xe.GetDescription();
					m_onError(this, er);
				}
				obj.RaiseException(xe);
			}
			accept[0] = e._Accept;
		  }
		}

		/// <summary> This event is fired to indicate changes in the secure connection.</summary>
		///<eparam name="e">A UspsratesSSLStatusEventArgs that contains the event data.</eparam>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
		  if (m_onSSLStatus != null) {
			UspsratesSSLStatusEventArgs e = new UspsratesSSLStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				m_onSSLStatus(this, e);
			} catch (Exception ex) {
				EngineException xe = new EngineException(ex, -1, "External application error: " + ex.Message);
				if (m_onError != null) {
					UspsratesErrorEventArgs er = new UspsratesErrorEventArgs();
					er._ErrorCode = xe.GetErrorCode();
					er._Description = xe.GetDescription();
					m_onError(this, er);
				}
				obj.RaiseException(xe);
			}
		  }
		}

		#endregion

		/// <summary>
		/// Gets an object used to synchronize access to this component.
		/// </summary>
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot { 
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}
	}

}namespace nsoftware.InShip {

	internal sealed class UspsratesExtraValues : LicenseProvider {
		public override System.ComponentModel.License GetLicense(LicenseContext context, 	System.Type type, object instance, bool allowExceptions){
			int ctxIdx = 0;
			LicenseBlob license = null;
			
			if(null == context){
				return null;
			}
			
			if(context.UsageMode == LicenseUsageMode.Runtime){
				string licenseKey = null;
				
				try {
					licenseKey = context.GetSavedLicenseKey(type, null);
				}catch(System.Security.SecurityException ) {
				}
				if(null != licenseKey){
					license = new LicenseBlob(System.Text.Encoding.Default.GetBytes(licenseKey + "\0"));
					Uspsrates c = (Uspsrates) instance;
					c.RuntimeLicense = licenseKey;
				}
				
				if(null != license){
					return license;
				}
			}				
					
			if(null == license){
				
				string licenseKey = null;
				
				try {
					licenseKey = LicenseHelper.GetLicensingInfo(41, type, ref ctxIdx);
				}catch (System.Exception ) {
				}
				
				if(null != licenseKey) {
					context.SetSavedLicenseKey(type, licenseKey);
				}
			}
			
			return new LicenseBlob(null);
		}
    }
}
