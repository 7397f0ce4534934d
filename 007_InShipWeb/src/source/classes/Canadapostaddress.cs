/*
 * Runs a Canada Post location lookup as an ASP.NET control on top of a MimeCore.PostOfficeLocator
 * engine. Each property forwards to an engine getter or setter and rethrows
 * MimeCore.EngineException as InShipCanadapostaddressException. Config, FindLocations and Reset
 * call into the engine after a one-time runtime-key check. The engine reports back through the
 * public Fire methods, which build an event-args object, call any subscribed handler and pass
 * handler exceptions back through obj.ReportError. The constructor resolves licensing by one of
 * four paths, and CanadapostaddressExtraValues supplies the license whenever
 * LicenseManager.Validate runs.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Web.UI;
using System.Web;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Web.SessionState;
namespace nsoftware.InShip {
	[DefaultEvent("OnSSLStatus")]
	[LicenseProviderAttribute(typeof(CanadapostaddressExtraValues))]
	public class Canadapostaddress : System.Web.UI.Control, MimeCore.IComponentEvents, MimeCore.IAddressErrorNotifier {
		/// <summary>
		/// Engine created in the constructor together with syncObj; every property and method below
		/// reads or writes through it.
		/// </summary>
		private MimeCore.PostOfficeLocator obj;
		/// <summary>
		/// Lock object given to the engine when it is created; SyncRoot later reads and replaces
		/// the engine's copy, not this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime license key. It is set by the two-argument constructor, the RuntimeLicense
		/// accessors or the license provider, and is passed to ValidateRuntimeKey on first use when
		/// no other check has passed.
		/// </summary>
		private string rtk;
		private License lob;
		/// <summary>
		/// Reading HttpContext.Current sits in its own method so GetHttpContext can turn any
		/// exception into null, which the constructor then treats as "no web request".
		/// </summary>
		private static object GetHttpContextBase() { return HttpContext.Current; }
		private static object GetHttpContext() { try { return GetHttpContextBase(); } catch { return null; } }
		public Canadapostaddress() : this(null, null) { }
		public Canadapostaddress(string rtk) : this(null, rtk) { }
		public Canadapostaddress(System.ComponentModel.IContainer container) : this(container, null) { }
		/// <summary>
		/// Becomes true once a license check passes. While it is false, Config, FindLocations and
		/// Reset validate rtk first and then set it, so later calls skip the check.
		/// </summary>
		private bool rtk_pass = false;
		/// <summary>
		/// Every other constructor ends up here. The engine starts with "", false, 10 and 60,
		/// matching the DefaultValue attributes of GeographicCoordinates, IncludeHours, MaxResults
		/// and Timeout. Keep the two in step, because the designer omits values equal to the
		/// default.
		/// </summary>
		public Canadapostaddress(System.ComponentModel.IContainer container, string rtk) {
			// Adding to the container lets the container dispose this component when it is itself
			// disposed.
			if (container != null) container.Add(this);
			try { syncObj = new object(); obj = new MimeCore.PostOfficeLocator(this, syncObj); obj.SetUsername(""); obj.SetFetchDetails(false); obj.SetMaxResults(10); obj.SetTimeout(60); } catch(MimeCore.EngineException e) { }
			// Checks are tried in order: no check required, an explicit key validated at once,
			// validation under an embedded context during a web request at runtime, or a plain
			// Validate whose license is kept in lob. The last two leave rtk_pass false.
			if(!MimeCore.LicenseChecker.IsCheckRequired()) { rtk_pass = true; }
			else if(rtk != null) { this.rtk = rtk; MimeCore.LicenseHelper.ValidateRuntimeKey(14, typeof(Canadapostaddress), rtk); rtk_pass = true; }
			else if(GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				// LicenseManager.CurrentContext is shared by the whole process, so it is swapped
				// only while holding a lock on the LicenseManager type.
				lock(typeof(LicenseManager)) {
					System.ComponentModel.LicenseContext context = LicenseManager.CurrentContext;
					try {
						// The embedded context is installed and then locked with
						// licenseManagerLock so nothing can replace it while Validate runs. The
						// license returned here is not kept.
						LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);
						LicenseManager.Validate(typeof(Canadapostaddress), this);
					} catch (Exception) {
					} finally {
						// Unlocking has to come first, because LicenseManager refuses to change
						// CurrentContext while it is locked. Restoring the saved context would
						// fail otherwise.
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = context;
					}
				}
			}
			else { lob = LicenseManager.Validate(typeof(Canadapostaddress), this); }
		}
		/// <summary>
		/// lob is cleared after disposal so a repeated Dispose skips it.
		/// </summary>
		private void MyDispose() {
			if (lob != null) { lob.Dispose(); lob = null; }
			if (obj != null) obj.Dispose();
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue("")]
		[Browsable(false)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[Category("CanadaPostAddress")]
		public string RuntimeLicense {
			// Returns a key already held. Otherwise it derives one from the development license
			// and stores it in rtk for later reads and checks. If that fails, the result is ""
			// rather than null.
			get { if (!(rtk == null || rtk.Length <= 0)) return rtk; try { int useV4Runtime = 0; rtk = MimeCore.LicenseHelper.GetRuntimeKey(14, typeof(Canadapostaddress), ref useV4Runtime); } catch (Exception) { } return rtk == null ? "" : rtk; }
			// null and "" are ignored and keep the current key. "-" is stored and then cleared, so
			// assigning "-" leaves rtk null and the next get tries to derive a key again.
			set { if (value != null && value.Length > 0) rtk = value; if (value == "-") rtk = null; }
		}
		public override void Dispose() {
			// base.Dispose sits in finally so the control is still disposed if releasing the
			// license or the engine throws.
			try { MyDispose(); } finally { base.Dispose(); }
		}
		/// <summary>
		/// The same object must be passed to LockContext and UnlockContext; only the holder of this
		/// key can unlock the context.
		/// </summary>
		readonly static object licenseManagerLock = new object();
		/// <summary>
		/// Writes the placeholder box only when no HTTP request is current. During a page request
		/// the control renders nothing.
		/// </summary>
		protected override void Render(HtmlTextWriter output) {
			if (HttpContext.Current == null) {
				output.Write(String.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from Shipvendor - <a href='http://www.shipvendor.example/'>www.shipvendor.example</a>."));
			}
		}
		/// <summary>
		/// {0} is the control itself, formatted with ToString; {1} is its ID; {2} is the
		/// descriptive text.
		/// </summary>
		static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
		[DefaultValue("Shipping Integrator V5 - www.shipvendor.example")]
		[Editor(typeof(AboutCanadapostaddressTypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
		[ParenthesizePropertyName(true)]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// The setter discards every value, so the getter always returns this fixed text.
			get { return "Shipping Integrator V5 [Build 5512]"; } 
			set { } 
		}
		public delegate void OnErrorHandler(object sender, CanadapostaddressErrorEventArgs e);
		/// <summary>
		/// The Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe
		/// calls cannot lose a handler. The Fire methods read the backing field directly.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError { [MethodImpl(MethodImplOptions.Synchronized)] add { errorHandler += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { errorHandler -= value; } }
		private OnErrorHandler errorHandler;
		public delegate void OnNotificationHandler(object sender, CanadapostaddressNotificationEventArgs e);
		[Description("Notification returned by the server upon successful request (if applicable).")]
		public event OnNotificationHandler OnNotification { [MethodImpl(MethodImplOptions.Synchronized)] add { notificationHandler += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { notificationHandler -= value; } }
		private OnNotificationHandler notificationHandler;
		public delegate void OnSSLServerAuthenticationHandler(object sender, CanadapostaddressSSLServerAuthenticationEventArgs e);
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication { [MethodImpl(MethodImplOptions.Synchronized)] add { sslServerAuthenticationHandler += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { sslServerAuthenticationHandler -= value; } }
		private OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;
		public delegate void OnSSLStatusHandler(object sender, CanadapostaddressSSLStatusEventArgs e);
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus { [MethodImpl(MethodImplOptions.Synchronized)] add { sslStatusHandler += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { sslStatusHandler -= value; } }
		private OnSSLStatusHandler sslStatusHandler;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if(errorHandler != null) {
				CanadapostaddressErrorEventArgs e = new CanadapostaddressErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try { errorHandler(this, e); }
				catch(Exception ex) { MimeCore.EngineException nex = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message); obj.ReportError(nex); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireNotification(string message) {
			if(notificationHandler != null) {
				CanadapostaddressNotificationEventArgs e = new CanadapostaddressNotificationEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try { notificationHandler(this, e); }
				catch(Exception ex) { MimeCore.EngineException nex = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message); if (errorHandler != null) { var errArgs = new CanadapostaddressErrorEventArgs(); errArgs._ErrorCode = nex.GetCode(); errArgs._Description = nex.GetDescription(); errorHandler(this, errArgs); } obj.ReportError(nex); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if(sslServerAuthenticationHandler != null) {
				CanadapostaddressSSLServerAuthenticationEventArgs e = new CanadapostaddressSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try { sslServerAuthenticationHandler(this, e); }
				catch(Exception ex) { MimeCore.EngineException nex = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message); if (errorHandler != null) { var errArgs = new CanadapostaddressErrorEventArgs(); errArgs._ErrorCode = nex.GetCode(); errArgs._Description = nex.GetDescription(); errorHandler(this, errArgs); } obj.ReportError(nex); }
				 // Runs after the try/catch, so a value the handler set before throwing still
				 // reaches the engine.
				 accept[0] = e._Accept; 
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if(sslStatusHandler != null) {
				CanadapostaddressSSLStatusEventArgs e = new CanadapostaddressSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try { sslStatusHandler(this, e); }
				catch(Exception ex) { MimeCore.EngineException nex = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message); if (errorHandler != null) { var errArgs = new CanadapostaddressErrorEventArgs(); errArgs._ErrorCode = nex.GetCode(); errArgs._Description = nex.GetDescription(); errorHandler(this, errArgs); } obj.ReportError(nex); }
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("The address to be validated.")]
		[Browsable(true)]
		public CanadaPostAddressDetail Address { get { try { MimeCore.PostalAddress2 val = obj.GetTickCount(); return val != null ? new CanadaPostAddressDetail(val) : null; } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			// Assigning null clears the engine's address; otherwise the wrapper's underlying data
			// is handed to the engine.
			set { try { obj.SetAddress(value != null ? value.Unwrap() : null); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		/// <summary>
		/// The designer serializes Address only when it is non-null. This check runs the getter, so
		/// engine errors can surface here.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAddress() { return !(Address == null); }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("Login information for Canada Post.")]
		[Browsable(true)]
		public CanadaPostAccount CanadaPostAccount { get { try { MimeCore.CanadaPostAccountData val = ((MimeCore.PostalServiceClient)(obj)).GetConfig(); return val != null ? new CanadaPostAccount(val) : null; } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetConfig(value != null ? value.Unwrap() : null); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCanadaPostAccount() { return !(CanadaPostAccount == null); }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("A set of properties related to firewall access.")]
		[Browsable(true)]
		public Firewall Firewall { get { try { MimeCore.FirewallData val = obj.GetFirewall(); return val != null ? new Firewall(val) : null; } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetFirewall(value != null ? value.Unwrap() : null); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return !(Firewall == null); }
		/// <summary>
		/// Each read builds a new list wrapper around the engine's data. Engine errors surface here
		/// as InShipException, not the component-specific type.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("Collection of location matches.")]
		[Browsable(false)]
		public CanadaPostLocationDetailList Locations { get { try { return new CanadaPostLocationDetailList(obj.GetConfig(), false); } catch(MimeCore.EngineException e) { throw new InShipException(e); } } }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("A set of properties related to proxy access.")]
		[Browsable(true)]
		public Proxy Proxy { get { try { MimeCore.ProxyEntry val = obj.GetProxy(); return val != null ? new Proxy(val) : null; } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetProxy(value != null ? value.Unwrap() : null); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return !(Proxy == null); }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLAcceptServerCert { get { try { MimeCore.CertificateData val = obj.GetSSLAcceptServerCert(); return val != null ? new Certificate(val) : null; } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return !(SSLAcceptServerCert == null); }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("The certificate to be used during SSL negotiation.")]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor),typeof(System.Drawing.Design.UITypeEditor))]
		public Certificate SSLCert { get { try { MimeCore.CertificateData val = obj.GetSSLCert(); return val != null ? new Certificate(val) : null; } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetSSLCert(value != null ? value.Unwrap() : null); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return !(SSLCert == null); }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("CanadaPostAddress")]
		[Description("The server certificate for the last established connection.")]
		[Browsable(true)]
		[ReadOnly(true)]
		public Certificate SSLServerCert { get { try { MimeCore.CertificateData val = obj.GetSSLServerCert(); return val != null ? new Certificate(val) : null; } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } }	}
		/// <summary>
		/// The server certificate is read-only connection state, so the designer never writes it
		/// out.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
		[DefaultValue("")]
		[Category("CanadaPostAddress")]
		[Description("Specifies the geographic coordinates by which nearby Canada Post locations are to be found.")]
		[Browsable(true)]
		public string GeographicCoordinates { get { try { return obj.GetPassword();  } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetUsername(value); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[DefaultValue(false)]
		[Category("CanadaPostAddress")]
		[Description("Indicates whether to include the hours with the location details.")]
		[Browsable(true)]
		public bool IncludeHours { get { try { return obj.GetUsername();  } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetFetchDetails(value); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[DefaultValue(10)]
		[Category("CanadaPostAddress")]
		[Description("The maximum number of results to be returned.")]
		[Browsable(true)]
		public int MaxResults { get { try { return obj.GetLanguage();  } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetMaxResults(value); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		[DefaultValue(60)]
		[Category("CanadaPostAddress")]
		[Description("A timeout for the component.")]
		[Browsable(true)]
		public int Timeout { get { try { return ((MimeCore.ITimeoutSettings)obj).GetTimeout();  } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } 
			set { try { obj.SetTimeout(value); } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } } }
		/// <summary>
		/// The key "NodeID" is answered from ConfigDefaults without touching the engine; any other
		/// string goes to QueryConfig. Both run only after the one-time key check.
		/// </summary>
		public string Config(string configurationString) { if (!rtk_pass) { MimeCore.LicenseHelper.ValidateRuntimeKey(14, typeof(Canadapostaddress), rtk); rtk_pass=true;}  if(configurationString == "NodeID") { return MimeCore.ConfigDefaults.GetNodeId(); } else {try { return obj.QueryConfig(configurationString);  } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); } }  }
		/// <summary>
		/// Runs the lookup on the engine after the one-time key check and rethrows engine errors as
		/// InShipCanadapostaddressException.
		/// </summary>
		public void FindLocations() { if (!rtk_pass) { MimeCore.LicenseHelper.ValidateRuntimeKey(14, typeof(Canadapostaddress), rtk); rtk_pass=true;}     try { obj.GetResponseText();  } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); }  }
		/// <summary>
		/// Returns the engine to its reset state after the same one-time key check.
		/// </summary>
		public void Reset() { if (!rtk_pass) { MimeCore.LicenseHelper.ValidateRuntimeKey(14, typeof(Canadapostaddress), rtk); rtk_pass=true;}     try { obj.Reset();  } catch(MimeCore.EngineException e) { throw new InShipCanadapostaddressException(e); }  }
	}
	/// <summary>
	/// License provider named by the LicenseProviderAttribute on Canadapostaddress;
	/// LicenseManager.Validate in the constructor calls GetLicense.
	/// </summary>
	internal sealed class CanadapostaddressExtraValues : LicenseProvider { 
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			// A null context yields null. At runtime a saved key becomes a null-terminated byte
			// blob, is copied into the instance's RuntimeLicense, and that blob is returned.
			// Otherwise a derived key, if any, is saved into the context and an empty blob is
			// returned, so every non-null context gets a license.
			int useV4Runtime = 0; MimeCore.LicenseBlob l = null; if (null == context) { return null; } if (context.UsageMode == LicenseUsageMode.Runtime) {string key = null; try {key = context.GetSavedLicenseKey(type, null);} catch (System.Security.SecurityException) {} if (key != null) { l = new MimeCore.LicenseBlob(Encoding.Default.GetBytes(key + "\0")); Canadapostaddress c = (Canadapostaddress)instance; c.RuntimeLicense = key; }if (l != null) { return l; } } if (l == null) {string key = null; try { key = MimeCore.LicenseHelper.GetRuntimeKey(14, type, ref useV4Runtime); } catch (Exception) { } if (key != null) { context.SetSavedLicenseKey(type, key); }}return new MimeCore.LicenseBlob(null);
		} 
	}
	[ComVisible(false)]
	public class AboutCanadapostaddressTypeEditor : MimeCore.ProductLinkEditor { 
		/// <summary>
		/// Opens the product page when the About property is edited, passing the same constant 14
		/// that the license calls use.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return OpenProductPage(14, context, provider, value); }
	}
}
