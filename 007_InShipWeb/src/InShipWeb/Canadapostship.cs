/*
 * Exposes a Canada Post shipping engine as an ASP.NET server control. Nearly every property and
 * method forwards to one private ShipmentRequest2 instance built in the constructor, and turns its
 * EngineException into InShipCanadapostshipException or InShipException. Licensing is settled when
 * the component is built, by the first matching path: a skipped check, an explicit runtime key, an
 * embedded license context during a live runtime request, or plain LicenseManager validation.
 * Paths that leave rtk_pass false register the stored key on the first public method call. The
 * engine reports back through the Fire methods. They wrap data in event args, call subscribed
 * handlers and route handler exceptions to OnError and DestinationClassFireEvent.
 */
using MimeCore;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

#pragma warning disable 1591

namespace nsoftware.InShip {
	[LicenseProvider(typeof(CanadapostshipExtraValues))]
	[DefaultEvent("OnSSLStatus")]
	public class Canadapostship : System.Web.UI.Control, IVoidErrorNotifier, IComponentEvents
	{
		/// <summary>
		/// Static key passed to LicenseManager.LockContext and UnlockContext. Because all instances
		/// share it, the unlock in the constructor always matches the lock taken there.
		/// </summary>
		private static readonly object licenseManagerLock = new object();
		/// <summary>
		/// Reads the context of the current web request. HttpContext.Current is null when no
		/// request is running, for example inside a designer.
		/// </summary>
		private static object GetHttpContextBase()
		{
			return System.Web.HttpContext.Current;
		}
		/// <summary>
		/// Any exception raised while reading the context becomes null. The constructor then treats
		/// that case as "no web request" and uses ordinary validation.
		/// </summary>
		private static object GetHttpContext()
		{
			try {
				return GetHttpContextBase();
			}
			catch {
				return null;
			}
		}
		/// <summary>
		/// The shorter constructors all forward to the two-argument one, passing null for the
		/// missing container or key. A null key sets no license and leaves the choice to the later
		/// licensing branches.
		/// </summary>
		public Canadapostship() : this((IContainer)null, (string)null) {}
		public Canadapostship(string rtk) : this((IContainer)null, rtk) { }
		public Canadapostship(IContainer container) : this(container, (string)null) { }

		/// <summary>
		/// Engine object that holds all shipment state. Every property and method below delegates
		/// to it, and MyDispose disposes it.
		/// </summary>
		private ShipmentRequest2 m_Obj;
		/// <summary>
		/// Created once per component and handed to the engine's constructor. SyncRoot later reads
		/// or replaces the engine's own sync object, not this field.
		/// </summary>
		private object m_SyncObj;
		/// <summary>
		/// True once licensing has been handled. While it is false, each public method first passes
		/// rtk to LicenseHelper.SetLicenses and then sets it, so registration happens once.
		/// </summary>
		private bool rtk_pass = false;
		/// <summary>
		/// Runtime key from the constructor or from RuntimeLicense. It is null when none was given,
		/// or after RuntimeLicense is set to "-".
		/// </summary>
		private string rtk;
		/// <summary>
		/// License returned by LicenseManager.Validate on the last constructor branch. It is kept
		/// only so MyDispose can dispose it.
		/// </summary>
		private License license;
		public Canadapostship(System.ComponentModel.IContainer container, string rtk)
		{
			// Adding the component to a container lets the container dispose it along with its
			// other members.
			if (container != null)
				container.Add(this);
			// Engine defaults are written before licensing. The string defaults, the zero passed
			// to SetTickCount and the timeout of 60 match the DefaultValue attributes of the
			// matching properties, so a designer sees a fresh component as unchanged. An
			// EngineException here stops the remaining assignments, but construction goes on.
			try {
				m_SyncObj = new object();
				m_Obj = new ShipmentRequest2(this, m_SyncObj);
				m_Obj.set_GroupId("");
				m_Obj.set_ManifestFile("");
				m_Obj.set_OriginPostalCode("");
				m_Obj.set_PaymentMethod((int)0);
				m_Obj.SetLanguage("");
				m_Obj.SetTickCount((long)0);
				m_Obj.set_Timeout((int)60);
			}
			catch (EngineException) {}
			// Four branches pick how licensing happens, and the first match wins: skipped check,
			// explicit key, web request at runtime, or plain LicenseManager validation.
			if (LicenseChecker.IsLicenseCheckSkipped()) {
				rtk_pass = true;
			}
			else if (rtk != null) {
				// The explicit key is stored, so RuntimeLicense returns it, and it is registered
				// at once, so rtk_pass is set and later methods skip registration.
				this.rtk = rtk;
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			else if ((GetHttpContext() != null) && (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)) {
				// Swapping LicenseManager.CurrentContext changes process-wide state. The lock
				// keeps two constructors on this path from interleaving their swap and restore.
				lock(typeof(LicenseManager)) {
					LicenseContext curctx = LicenseManager.CurrentContext;
					try {
						// Validation runs against an EmbeddedLicenseContext. LockContext stops
						// other code from replacing CurrentContext until UnlockContext is called
						// with the same key.
						LicenseManager.CurrentContext = new EmbeddedLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);
						LicenseManager.Validate(typeof(Canadapostship), this);
					}
#pragma warning disable 0168
					catch (Exception _ex) {}
#pragma warning restore 0168
					finally {
						// Unlocking and restoring the saved context sit in finally, so the
						// process-wide context is put back even when Validate throws.
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = curctx;
					}
				}
			}
			else {
				// LicenseManager.Validate throws a LicenseException when no valid license is
				// found, so construction fails here. Otherwise the returned license is kept for
				// disposal.
				license = LicenseManager.Validate(typeof(Canadapostship), this);
			}
		}

		/// <summary>
		/// Releases the license first and then the engine. The license field is set to null so that
		/// a second call does not dispose the license again.
		/// </summary>
		void MyDispose()
		{
			if (license != null) {
				license.Dispose();
				license = null;
			}
			if (m_Obj != null) m_Obj.Dispose();
		}

		/// <summary>
		/// A read returns the cached key when one is set. Otherwise it asks
		/// LicenseHelper.GetLicenses and caches whatever comes back. A write ignores null and "",
		/// stores any other value, and treats "-" as a request to clear the key.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[Category("CanadaPostShip")]
		public string RuntimeLicense
		{
			get {
				if (!(string.IsNullOrEmpty(rtk))) return rtk;
				try {
					int sz = 0;
					// sz is passed by reference, but the value it returns is not used here.
					this.rtk = LicenseHelper.GetLicenses(16, typeof(Canadapostship), ref sz);
				}
#pragma warning disable 0168
				catch (Exception _ex) {}
#pragma warning restore 0168
				// A failed or null lookup is returned as an empty string, never as null.
				return rtk ?? "";
			}
			set {
				// Example: setting "ABC" stores "ABC", and a later "" keeps "ABC". Setting "-"
				// first stores "-" and then clears it to null, so the next read queries
				// LicenseHelper again.
				if (!(string.IsNullOrEmpty(value))) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		/// MyDispose runs inside try so that base.Dispose in finally still runs when MyDispose
		/// throws.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				MyDispose();
			}
			finally
			{
				base.Dispose();
			}
		}

		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
			// Output is written only when there is no current request, which the code takes to
			// mean design time. At runtime the control renders nothing.
			if (System.Web.HttpContext.Current == null) { // design-time
				output.Write(string.Format (aspxRenderTemplate, this, ID, "Shipping Integrator V5 from /n software - <a href='http://www.nsoftware.com/'>www.nsoftware.com</a>."));
			}
		}
		/// <summary>
		/// Inline-styled box that string.Format fills in Render: {0} is the component in bold, {1}
		/// its ID and {2} a fixed info line.
		/// </summary>
		private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
		[Editor(typeof(AboutCanadapostshipTypeEditor), typeof(System.Drawing.Design.UITypeEditor)), ParenthesizePropertyName(true)]
		[DefaultValue("Shipping Integrator V5 - www.nsoftware.com")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About
		{
			// The getter returns a fixed string and the setter discards its value, so assigning
			// About has no effect.
			get { return "Shipping Integrator V5 [Build 5512]"; }
			set {}
		}
		public delegate void OnErrorHandler(object sender, CanadapostshipErrorEventArgs e);
		/// <summary>
		/// Backing delegate read by FireError. When no handler is attached it is null, and
		/// FireError does nothing.
		/// </summary>
		private OnErrorHandler m_OnError;
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError
		{
			// MethodImplOptions.Synchronized locks on the component instance for each add and
			// remove. The same pattern guards the other three events.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				m_OnError += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				m_OnError -= value;
			}
		}

		public delegate void OnNotificationHandler(object sender, CanadapostshipNotificationEventArgs e);
		/// <summary>
		/// Backing delegate read by FireNotification; null when nobody subscribes.
		/// </summary>
		private OnNotificationHandler m_OnNotification;
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				m_OnNotification += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				m_OnNotification -= value;
			}
		}

		public delegate void OnSSLServerAuthenticationHandler(object sender, CanadapostshipSSLServerAuthenticationEventArgs e);
		/// <summary>
		/// Backing delegate read by FireSSLServerAuthentication. Whether accept[0] is changed
		/// depends on whether this is null.
		/// </summary>
		private OnSSLServerAuthenticationHandler m_OnSSLServerAuthentication;
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				m_OnSSLServerAuthentication += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				m_OnSSLServerAuthentication -= value;
			}
		}

		public delegate void OnSSLStatusHandler(object sender, CanadapostshipSSLStatusEventArgs e);
		/// <summary>
		/// Backing delegate read by FireSSLStatus; null when nobody subscribes.
		/// </summary>
		private OnSSLStatusHandler m_OnSSLStatus;
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				m_OnSSLStatus += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				m_OnSSLStatus -= value;
			}
		}



		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot
		{
			// Both accessors go straight to the engine. m_SyncObj is not updated when a new value
			// is set.
			get { return m_Obj.get_SyncRoot(); }
			set { m_Obj.set_SyncRoot(value); }
		}

		#pragma warning disable 0108

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			if (m_OnError != null) {
				CanadapostshipErrorEventArgs e = new CanadapostshipErrorEventArgs();
				e.Charset = m_Obj.get_AttributeCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try
				{
					m_OnError(this, e);
				}
				catch(Exception ex)
				{
					EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message);
					m_Obj.DestinationClassFireEvent(exc);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message)
		{
			if (m_OnNotification != null) {
				CanadapostshipNotificationEventArgs e = new CanadapostshipNotificationEventArgs();
				e.Charset = m_Obj.get_AttributeCharset();
				e._Message = message;
				try
				{
					m_OnNotification(this, e);
				}
				catch(Exception ex)
				{
					EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message);
					if(m_OnError!=null)
					{
						CanadapostshipErrorEventArgs err = new CanadapostshipErrorEventArgs();
						err._ErrorCode = exc.GetCode();
						err._Description = exc.GetMessage();
						m_OnError(this, err);
					}
					m_Obj.DestinationClassFireEvent(exc);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (m_OnSSLServerAuthentication != null) {
				CanadapostshipSSLServerAuthenticationEventArgs e = new CanadapostshipSSLServerAuthenticationEventArgs();
				e.Charset = m_Obj.get_AttributeCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try
				{
					m_OnSSLServerAuthentication(this, e);
				}
				catch(Exception ex)
				{
					EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message);
					if(m_OnError!=null)
					{
						CanadapostshipErrorEventArgs err = new CanadapostshipErrorEventArgs();
						err._ErrorCode = exc.GetCode();
						err._Description = exc.GetMessage();
						m_OnError(this, err);
					}
					m_Obj.DestinationClassFireEvent(exc);
				}
				// The write-back also runs after a handler exception, so a choice the handler made
				// before throwing is kept.
				accept[0] = e._Accept;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
			if (m_OnSSLStatus != null) {
				CanadapostshipSSLStatusEventArgs e = new CanadapostshipSSLStatusEventArgs();
				e.Charset = m_Obj.get_AttributeCharset();
				e._Message = message;
				try
				{
					m_OnSSLStatus(this, e);
				}
				catch(Exception ex)
				{
					EngineException exc = new EngineException(ex, -1, "External application error: " + ex.Message);
					if(m_OnError!=null)
					{
						CanadapostshipErrorEventArgs err = new CanadapostshipErrorEventArgs();
						err._ErrorCode = exc.GetCode();
						err._Description = exc.GetMessage();
						m_OnError(this, err);
					}
					m_Obj.DestinationClassFireEvent(exc);
				}
			}
		}




		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Login information for Canada Post.")]
		[Category("CanadaPostShip")]
		public CanadaPostAccount CanadaPostAccount
		{
			get {
				try {
					CanadaPostAccountData threeState = ((PostalServiceClient)m_Obj).GetConfig();
					return threeState == null ? null : new CanadaPostAccount(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.SetConfig(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCanadaPostAccount() { return CanadaPostAccount != null; }
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
		[Category("CanadaPostShip")]
		public Firewall Firewall
		{
			get {
				try {
					FirewallData firewallO = m_Obj.get_Firewall();
					return firewallO == null ? null : new Firewall(firewallO);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_Firewall(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return Firewall != null; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("CanadaPostShip")]
		[Description("The details returned for a manifest.")]
		public ManifestDetailList ManifestDetails
		{
			get {
				try {
					return new ManifestDetailList(m_Obj.GetRequestText(), true);
				}
				catch (EngineException e) {
					throw new InShipException((EngineException)e);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Collection of recipients to get notified.")]
		[Category("CanadaPostShip")]
		[Browsable(false)]
		public NotifyDetailList Notify
		{
			get {
				try {
					return new NotifyDetailList(m_Obj.CheckErrors(), false);
				}
				catch (EngineException e) {
					throw new InShipException((EngineException)e);
				}
			}
		}

		[Category("CanadaPostShip")]
		[Description("A collection of packages contained in the shipment.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public PackageDetailList Packages
		{
			get {
				try {
					return new PackageDetailList(m_Obj.GetFormattedError(), false);
				}
				catch (EngineException e) {
					throw new InShipException((EngineException)e);
				}
			}
		}

		[Browsable(true)]
		[Category("CanadaPostShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy
		{
			get {
				try {
					ProxyEntry threeState = m_Obj.get_Proxy();
					return threeState == null ? null : new Proxy(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_Proxy(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return Proxy != null; }
		[Description("Identifies the recipient's address.")]
		[Browsable(true)]
		[Category("CanadaPostShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public CanadaPostAddressDetail RecipientAddress
		{
			get {
				try {
					PostalAddress2 threeState = ((ShipmentRequest3)m_Obj).GetConfig();
					return threeState == null ? null : new CanadaPostAddressDetail(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_RecipientAddress(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientAddress() { return RecipientAddress != null; }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostShip")]
		[Description("Identifies the recipient's contact info.")]
		[Browsable(true)]
		public ContactDetail RecipientContact
		{
			get {
				try {
					Address2 threeState = m_Obj.GetTickCount();
					return threeState == null ? null : new ContactDetail(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_RecipientContact(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientContact() { return RecipientContact != null; }
		[Description("Identifies the return address.")]
		[Browsable(true)]
		[Category("CanadaPostShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public CanadaPostAddressDetail ReturnAddress
		{
			get {
				try {
					PostalAddress2 threeState = m_Obj.GetUsername();
					return threeState == null ? null : new CanadaPostAddressDetail(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_ReturnAddress(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReturnAddress() { return ReturnAddress != null; }
		[Browsable(true)]
		[Category("CanadaPostShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the return contact info.")]
		public ContactDetail ReturnContact
		{
			get {
				try {
					Address2 threeState = m_Obj.GetPassword();
					return threeState == null ? null : new ContactDetail(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_ReturnContact(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReturnContact() { return ReturnContact != null; }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Identifies the sender's address.")]
		[Browsable(true)]
		[Category("CanadaPostShip")]
		public CanadaPostAddressDetail SenderAddress
		{
			get {
				try {
					PostalAddress2 threeState = m_Obj.GetLanguage();
					return threeState == null ? null : new CanadaPostAddressDetail(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_SenderAddress(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderAddress() { return SenderAddress != null; }
		[Category("CanadaPostShip")]
		[Description("Identifies the sender's contact info.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public ContactDetail SenderContact
		{
			get {
				try {
					Address2 threeState = m_Obj.GetResponseText();
					return threeState == null ? null : new ContactDetail(threeState);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_SenderContact(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSenderContact() { return SenderContact != null; }
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostShip")]
		[Browsable(true)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert
		{
			get {
				try {
					CertificateData oned = m_Obj.get_SSLAcceptServerCert();
					return oned == null ? null : new Certificate(oned);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_SSLAcceptServerCert(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("CanadaPostShip")]
		[Browsable(true)]
		[Description("The certificate to be used during SSL negotiation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLCert
		{
			get {
				try {
					CertificateData oned = m_Obj.get_SSLCert();
					return oned == null ? null : new Certificate(oned);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_SSLCert(value == null ? null : value.Unwrap());
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }
		[Category("CanadaPostShip")]
		[Description("The server certificate for the last established connection.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[ReadOnly(true)]
		public Certificate SSLServerCert
		{
			get {
				try {
					CertificateData oned = m_Obj.get_SSLServerCert();
					return oned == null ? null : new Certificate(oned);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }



		[Category("CanadaPostShip")]
		[Description("The Group Id that will be associated with the shipment.")]
		[Browsable(true)]
		[DefaultValue("")]
		public string GroupId
		{
			get {
				try {
					return (string)m_Obj.get_GroupId();
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_GroupId(value);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[DefaultValue("")]
		[Browsable(true)]
		[ReadOnly(true)]
		[Category("CanadaPostShip")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Image of the manifest.")]
		public string Manifest
		{
			get {
				try {
					return (string)m_Obj.get_Manifest();
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}

		[Browsable(true)]
		[Category("CanadaPostShip")]
		[DefaultValue("")]
		[Description("The location where the manifest files will be written.")]
		public string ManifestFile
		{
			get {
				try {
					return (string)m_Obj.get_ManifestFile();
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_ManifestFile(value);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}

		[Category("CanadaPostShip")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The Postal Code of the client sending location when using the Canada Post provider.")]
		public string OriginPostalCode
		{
			get {
				try {
					return (string)m_Obj.get_OriginPostalCode();
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.set_OriginPostalCode(value);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}

		[Browsable(true)]
		[Description("The intended payment method when using Canada Post.")]
		[DefaultValue(CanadapostshipPaymentMethods.pmAccount)]
		[Category("CanadaPostShip")]
		public CanadapostshipPaymentMethods PaymentMethod
		{
			get {
				try {
					return (CanadapostshipPaymentMethods)m_Obj.get_PaymentMethod();
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
			set {
				try
				{
					m_Obj.set_PaymentMethod((int)value);
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("CanadaPostShip")]
		[Description("Identifies the domestic service to use in a ship request.")]
		[DefaultValue(ServiceTypes.stUnspecified)]
		public ServiceTypes ServiceType
		{
			get {
				try {
					return (ServiceTypes)m_Obj.GetConfig();
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
			set {
				try
				{
					m_Obj.SetServiceType((int)value);
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
		}

		[Description("The date on which the package will be tendered.")]
		[DefaultValue("")]
		[Category("CanadaPostShip")]
		[Browsable(true)]
		public string ShipDate
		{
			get {
				try {
					return ((PostalServiceClient)m_Obj).GetLanguage();
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
			set {
				try
				{
					m_Obj.SetLanguage(value);
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
		}

		[Category("CanadaPostShip")]
		[DefaultValue("")]
		[Description("The unique identifier for this shipment.")]
		[Browsable(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ShipmentId
		{
			get {
				try {
					return (string)m_Obj.get_ShipmentId();
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}
		[Browsable(true)]
		[Category("CanadaPostShip")]
		[DefaultValue((long)0)]
		[Description("Contains the collection of special services offered.")]
		public long ShipmentSpecialServices
		{
			get {
				try {
					return ((PostalServiceClient)m_Obj).GetTickCount();
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
			set {
				try {
					m_Obj.SetTickCount(value);
				}
				catch (EngineException e) {
					throw new InShipCanadapostshipException((EngineException)e);
				}
			}
		}

		[Category("CanadaPostShip")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		[Browsable(true)]
		public int Timeout
		{
			get {
				try {
					return ((ITimeoutSettings)m_Obj).get_Timeout();
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
			set {
				try
				{
					m_Obj.set_Timeout(value);
				}
				catch(EngineException e) {
					throw new InShipCanadapostshipException(e);
				}
			}
		}

		#pragma warning restore 0108
		/// <summary>
		/// Every public method starts with the same one-time registration: if rtk_pass is false,
		/// the current rtk, which may be null, goes to SetLicenses before the engine call. Engine
		/// errors become InShipCanadapostshipException.
		/// </summary>
		public void CancelShipment(string trackingNumber)
		{
			if ((rtk_pass == false)) {
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			try
			{
				m_Obj.CancelShipment(trackingNumber);
			}
			catch(EngineException e) {
				throw new InShipCanadapostshipException(e);
			}
		}

		/// <summary>
		/// Registration still happens first. "NodeID", matched exactly and case-sensitively, is
		/// answered by ConfigDefaults without touching the engine; any other string is forwarded to
		/// the engine.
		/// </summary>
		public string Config(string configurationString)
		{
			if ((rtk_pass == false)) {
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			if (configurationString == "NodeID")
				return ConfigDefaults.GetNodeID();
			try
			{
				return m_Obj.Config(configurationString);
			}
			catch(EngineException e) {
				throw new InShipCanadapostshipException(e);
			}
		}

		/// <summary>
		/// The index goes to the engine unchecked, and any range error comes back as
		/// InShipCanadapostshipException.
		/// </summary>
		public void GetManifest(int manifestIdx)
		{
			if ((rtk_pass == false)) {
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			try
			{
				m_Obj.ApplyManifestDetails(manifestIdx);
			}
			catch(EngineException e) {
				throw new InShipCanadapostshipException(e);
			}
		}

		/// <summary>
		/// The package index goes to the engine unchecked, and engine failures are wrapped the same
		/// way.
		/// </summary>
		public void GetPackageLabel(int packageIndex)
		{
			if ((rtk_pass == false)) {
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			try
			{
				m_Obj.CreateShipment(packageIndex);
			}
			catch(EngineException e) {
				throw new InShipCanadapostshipException(e);
			}
		}

		/// <summary>
		/// Forwards to the engine after the one-time registration.
		/// </summary>
		public void Reset()
		{
			if ((rtk_pass == false)) {
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			try
			{
				m_Obj.Reset();
			}
			catch(EngineException e) {
				throw new InShipCanadapostshipException(e);
			}
		}

		/// <summary>
		/// Both dates are passed on as strings without parsing here, so format problems surface as
		/// engine errors.
		/// </summary>
		public void SearchManifests(string startDate, string endDate)
		{
			if ((rtk_pass == false)) {
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			try
			{
				m_Obj.FetchManifests(startDate, endDate);
			}
			catch(EngineException e) {
				throw new InShipCanadapostshipException(e);
			}
		}

		/// <summary>
		/// Forwards to the engine after the one-time registration, wrapping engine failures like
		/// the other methods.
		/// </summary>
		public void TransmitShipments()
		{
			if ((rtk_pass == false)) {
				LicenseHelper.SetLicenses(16, typeof(Canadapostship), rtk);
				rtk_pass = true;
			}
			try
			{
				m_Obj.TransmitShipments();
			}
			catch(EngineException e) {
				throw new InShipCanadapostshipException(e);
			}
		}
	}
}
#pragma warning restore 1591
