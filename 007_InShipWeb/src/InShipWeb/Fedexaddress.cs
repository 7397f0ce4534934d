/*
 * Exposes a MimeCore.LocationSearchClient, held in obj, as an ASP.NET server control. Most
 * properties forward a read or write to one obj call and rethrow any MimeCore.EngineException as
 * InShipFedexaddressException; Locations and Matches throw the base InShipException instead. The
 * constructor builds obj around a private sync object and seeds its defaults. It then settles
 * licensing by the first of four routes that applies and records success in rtk_pass, which
 * Config, FindLocations, Reset and ValidateAddress check before they delegate to obj. The public
 * Fire methods raise the four events from argument objects they fill, and report handler
 * exceptions to obj.ReportError instead of letting them escape.
 */
using System;
using System.Web.UI;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing.Design;
using MimeCore;

namespace nsoftware.InShip {
    [DefaultEvent("OnSSLStatus")]
    [LicenseProvider(typeof(FedexaddressExtraValues))]
    public class Fedexaddress : System.Web.UI.Control, MimeCore.ILabelErrorNotifier, MimeCore.IComponentEvents
    {
        #region HttpContext Connector

        /// <summary>
        /// Returns the request context of the calling thread, which is null when no ASP.NET request
        /// is being served.
        /// </summary>
        private static object GetHttpContextBase()
        {
            return System.Web.HttpContext.Current;
        }

        /// <summary>
        /// Any exception thrown while reading the context becomes null, so the constructor treats
        /// an unreadable context the same as having no request.
        /// </summary>
        private static object GetHttpContext()
        {
            try
            {
                return GetHttpContextBase();
            }
            catch
            {
                return null;
            }
        }

        #endregion HttpContext Connector

        /// <summary>
        /// One static token is used for both LockContext and UnlockContext, because LicenseManager
        /// only unlocks with the object that locked it. The constructor relies on this to pin its
        /// embedded license context during Validate and release it afterwards.
        /// </summary>
        private static readonly object licenseManagerLock = new object();

        /// <summary>
        /// Engine behind every property, method and Fire helper. Apart from About and the license
        /// members, every member of this class reaches it.
        /// </summary>
        private MimeCore.LocationSearchClient obj;
        /// <summary>
        /// This object is handed to obj at construction. The SyncRoot property afterwards reads and
        /// replaces the root through obj, not through this field.
        /// </summary>
        private object syncObj; //for synchronization
        /// <summary>
        /// Runtime key. The constructor, the RuntimeLicense setter and the license provider can set
        /// it, and the public methods pass it to ValidateRuntimeKey while rtk_pass is false.
        /// </summary>
        private string rtk;

        /// <summary>
        /// Set only on the plain LicenseManager.Validate route of the constructor. MyDispose
        /// disposes it and clears it.
        /// </summary>
        private License lob;
        /// <summary>
        /// Format used by Render. {0} receives the control itself through its ToString, {1}
        /// receives ID and {2} receives a fixed caption.
        /// </summary>
        private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

        /// <summary>
        /// Backing delegates for the four events. The synchronized add and remove accessors change
        /// them, and each Fire method invokes its own delegate only when it is non-null.
        /// </summary>
        private OnErrorHandler onError;
        private OnNotificationHandler onNotification;
        private OnSSLServerAuthenticationHandler onSSLServerAuthentication;
        private OnSSLStatusHandler onSSLStatus;

        #region Constructors and Destructors

        /// <summary>
        /// The shorter constructors all chain into the (container, rtk) constructor and pass null
        /// for what they lack. A null rtk moves licensing on to the context-based routes.
        /// </summary>
        public Fedexaddress()
            : this(null, null)
        {
        }

        public Fedexaddress(string rtk)
            : this(null, rtk)
        {
        }

        public Fedexaddress(System.ComponentModel.IContainer container) : this(container, null)
        {
        }

        /// <summary>
        /// Set to true only after the runtime check passes or ValidateRuntimeKey returns without
        /// throwing. Both LicenseManager routes in the constructor leave it false, so on those
        /// routes the first public method call validates rtk.
        /// </summary>
        bool rtk_pass = false;

        public Fedexaddress(System.ComponentModel.IContainer container, string rtk)
        {

			// Adding the control to a container lets the container dispose it together with its
			// other components.
			if (container != null)
            {
                container.Add(this);
            }

            // Seeds obj so that Company, GeographicCoordinates, Phone, Timeout and
            // TotalLocationsFound start at the values in their DefaultValue attributes: empty
            // strings, 60 and 0. An EngineException thrown while creating or seeding obj is
            // swallowed, so licensing below still runs.
            try
            {
                this.syncObj = new object();
                this.obj = new MimeCore.LocationSearchClient(this, syncObj);
                this.obj.SetCompanyName("");
                this.obj.SetCoordinates("");
                this.obj.CountryCodeValue("");
                this.obj.ServiceName(0);
                this.obj.ReferenceTypeName(0);
                this.obj.SetTimeout(60);
                this.obj.SetMatchMode(0);
            }
            catch(MimeCore.EngineException)
            {
            }

			// Routes are tried in order. First an already licensed runtime, then an explicit key,
			// then a live web request at runtime using the embedded license context, and otherwise
			// ordinary LicenseManager validation.
			if (MimeCore.LicenseChecker.IsRuntimeLicensed())
			{
				rtk_pass = true;
			}
			else if (rtk != null)
			{
				this.rtk = rtk;
				// If the key is rejected with an exception, rtk_pass stays false and the exception
				// propagates out of the constructor.
				MimeCore.LicenseHelper.ValidateRuntimeKey(20, typeof(Fedexaddress), rtk);
				rtk_pass = true;
			}
            else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)
            {
				// CurrentContext is process-wide. Locking on the LicenseManager type makes this
				// swap-and-restore exclusive against other code that locks the same type.
				lock(typeof (System.ComponentModel.LicenseManager))
				{
					// The previous context is saved here so the finally block can put it back even
					// when validation throws.
					LicenseContext tempContext = System.ComponentModel.LicenseManager.CurrentContext;
					try
					{
						try
						{
							// Installs the embedded context and locks it so nothing can replace it
							// while Validate runs. Any validation exception on this route is
							// discarded, so this route never fails construction.
							System.ComponentModel.LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
							System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
							// The returned license is not stored in lob, so MyDispose has nothing
							// to release for this route.
							System.ComponentModel.LicenseManager.Validate(typeof(Fedexaddress), this);
						}
						catch (System.Exception)
						{
						}
					}
					finally
					{
						// Restore license context.
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						// The context is unlocked first because LicenseManager refuses to assign
						// CurrentContext while a lock is held.
						System.ComponentModel.LicenseManager.CurrentContext = tempContext;
					}
				}
			}
			else
			{
				// Used outside a web request or when the usage mode is not Runtime. Validate asks
				// FedexaddressExtraValues for a license and throws LicenseException if none is
				// granted; a granted license is kept in lob for disposal.
				lob = System.ComponentModel.LicenseManager.Validate(typeof(Fedexaddress), this);
			}
		}

        /// <summary>
        /// Clearing lob after disposing it means a second call will not dispose the license again.
        /// obj is disposed on each call but is never set to null.
        /// </summary>
        private void MyDispose()
        {
            if (lob!=null)
            {
                lob.Dispose();
                lob = null;
            }

            if (this.obj!=null) this.obj.Dispose();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue("")]
        [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
        [System.ComponentModel.Category("FedExAddress")]
        public string RuntimeLicense
        {
            // Returns the stored key when it is non-empty. Otherwise it asks LicenseHelper for a
            // design-time key and caches the result in rtk. A null result or a failed lookup comes
            // back as an empty string.
            get
            {
                if (rtk != null && (rtk.Length > 0)) return rtk;
                try
                {
                    int k = 0;
                    // k exists only to satisfy the ref parameter; its value after the call is
                    // never read.
                    rtk = MimeCore.LicenseHelper.GetDesignTimeKey(20, typeof(Fedexaddress), ref k);
                }
                catch(Exception)
                {
                }
                return (rtk == null) ? "" : rtk;
            }
            // Null or empty input leaves the key unchanged. Setting "-" first stores "-" in rtk
            // and then clears rtk to null, so the next read falls back to the design-time lookup.
            set
            {
                if (value != null && (value.Length > 0)) this.rtk = value;
                if (value == "-") this.rtk = null;
            }
        }

        /// <summary>
        /// The finally block guarantees base.Dispose runs even if releasing the license or obj
        /// throws.
        /// </summary>
        public override void Dispose()
        {
            try { MyDispose(); } finally { base.Dispose(); }
        }

        /// <summary>
        /// Writes the placeholder box only when HttpContext.Current is null. During a live request
        /// this override writes nothing.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            if (System.Web.HttpContext.Current == null)
            {
                output.Write(string.Format(aspxRenderTemplate, this, ID, "Shipping Integrator V5 from /n software - <a href='http://www.nsoftware.example/'>www.nsoftware.example</a>."));
            }
        }
        #endregion

        #region Properties

        [DefaultValue("Shipping Integrator V5 - www.nsoftware.example")]
        [ParenthesizePropertyName(true)]
        [Editor(typeof(AboutFedexaddressTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Information about the component. Click to visit the product web page.")]
        public string About
        {
            // Always returns the same fixed text, and the setter discards its value. The Editor
            // attribute links the property to AboutFedexaddressTypeEditor in the designer.
            get
            {
                return "Shipping Integrator V5 [Build 5512]";
            }
            set
            {
            }
        }

    [Category("FedExAddress")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("Identifies the address to be validated.")]
    public nsoftware.InShip.AddressDetail Address
    {
      // Wraps the AddressData returned by obj.GetCurrencyCode in a new AddressDetail on each read.
      // It returns null when obj has no data.
      get      {
        try
        {
          MimeCore.AddressData val = obj.GetCurrencyCode();

          return (val == null) ? null : new AddressDetail(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      // Passes the unwrapped engine object, or null, to obj.SetAddressInfo. Engine failures
      // surface as InShipFedexaddressException.
      set      {
        try
        {
          obj.SetAddressInfo(value == null ? null : value.Unwrap());
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    /// <summary>
    /// Designer hook that persists Address only when the getter returns non-null. Each call runs
    /// the getter, so an engine error can also be thrown from here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeAddress()
    {
      return (Address != null);
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Description("Specifies the constraints to be used.")]
    [Category("FedExAddress")]
    public nsoftware.InShip.LocationConstraintDetail Constraints
    {
      // Follows the same pattern as Address. It reads a CarrierInfo through obj.GetServerUrl and
      // writes through obj.SetSearchOptions.
      get      {
        try
        {
          MimeCore.CarrierInfo val = obj.GetServerUrl();

          return (val == null) ? null : new LocationConstraintDetail(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetSearchOptions(value == null ? null : value.Unwrap());
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeConstraints()
    {
      return (Constraints != null);
    }

    [Description("Login information for FedEx.")]
    [Browsable(true)]
    [Category("FedExAddress")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public nsoftware.InShip.FedExAccount FedExAccount
    {
      // Reads through obj cast to MimeCore.FedExShipRequest but writes through SetClientAccount on
      // obj directly. The cast throws InvalidCastException, which the catch does not wrap, if obj
      // is not that type.
      get      {
        try
        {
          MimeCore.ShipmentRecord val = ((MimeCore.FedExShipRequest)obj).GetClientAccount();

          return (val == null) ? null : new FedExAccount(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetClientAccount(value == null ? null : value.Unwrap());
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFedExAccount()
    {
      return (this.FedExAccount != null);
    }

    [Category("FedExAddress")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Description("A set of properties related to firewall access.")]
    public nsoftware.InShip.Firewall Firewall
    {
      // Reads through obj.GetFirewall and writes through obj.SetFirewall, with null passed through
      // in both directions.
      get      {
        try
        {
          MimeCore.FirewallData val = obj.GetFirewall();

          return (val == null) ? null : new Firewall(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetFirewall(value == null ? null : value.Unwrap());
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall()
    {
      return (this.Firewall != null);
    }

    [Description("Collection of location matches in the FedEx server response.")]
    [Category("FedExAddress")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public nsoftware.InShip.LocationDetailList Locations
    {
      // Builds a new LocationDetailList over obj.GetClientAccount() with false as the second
      // argument on each read. There is no setter.
      get      {
        try
        {
          return new LocationDetailList(obj.GetClientAccount(), false);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipException(e);
        }
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("Collection of address candidates that meet the search criteria.")]
    [Category("FedExAddress")]
    [Browsable(true)]
    public nsoftware.InShip.MatchDetailList Matches
    {
      // Builds a new MatchDetailList over obj.IsCertify() with true as the second argument on each
      // read. There is no setter, and engine errors become InShipException.
      get      {
        try
        {
          return new MatchDetailList(obj.IsCertify(), true);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipException(e);
        }
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Description("A set of properties related to proxy access.")]
    [Category("FedExAddress")]
    public nsoftware.InShip.Proxy Proxy
    {
      // Reads through obj.GetProxy and writes through obj.SetProxy. A null value passes through as
      // null.
      get      {
        try
        {
          MimeCore.ProxyEntry val = obj.GetProxy();

          return (val == null) ? null : new Proxy(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetProxy(value == null ? null : value.Unwrap());
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy()
    {
      return (this.Proxy != null);
    }

    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Category("FedExAddress")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public nsoftware.InShip.Certificate SSLAcceptServerCert
    {
      // Both directions wrap or unwrap a CertificateData, so assigning null sends null to
      // obj.SetSSLAcceptServerCert.
      get      {
        try
        {
          MimeCore.CertificateData val = obj.GetSSLAcceptServerCert();

          return (val == null) ? null : new Certificate(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetSSLAcceptServerCert(value == null ? null : value.Unwrap());
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert()
    {
      return (SSLAcceptServerCert != null);
    }

    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("The certificate to be used during SSL negotiation.")]
    [Category("FedExAddress")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public nsoftware.InShip.Certificate SSLCert
    {
      // Follows the same wrapping as SSLAcceptServerCert, through GetSSLCert and SetSSLCert.
      get      {
        try
        {
          MimeCore.CertificateData val = obj.GetSSLCert();

          return (val == null) ? null : new Certificate(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetSSLCert(value == null ? null : value.Unwrap());
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert()
    {
      return (SSLCert != null);
    }

    [Category("FedExAddress")]
    [Description("The server certificate for the last established connection.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [ReadOnly(true)]
    public nsoftware.InShip.Certificate SSLServerCert
    {
      // Read-only, with no setter. ShouldSerializeSSLServerCert returns false, so the designer
      // never persists it.
      get      {
        try
        {
          MimeCore.CertificateData val = obj.GetSSLServerCert();

          return (val == null) ? null : new Certificate(val); 
        }
        catch(MimeCore.EngineException e)    
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert()
    {
      return false;
    }

    [Browsable(true)]
    [DefaultValue("")]
    [Category("FedExAddress")]
    [Description("Name of the company that resides at the address to be validated.")]
    public string Company
    {
      // Reads through obj.GetAlternateKey and writes through obj.SetCompanyName, the setter the
      // constructor seeds with an empty string.
      get      {
        try
        {
          return obj.GetAlternateKey();
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetCompanyName(value);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [Category("FedExAddress")]
    [Browsable(true)]
    [DefaultValue("")]
    [Description("Specifies the geographic coordinates by which nearby FedEx locations are to be found.")]
    public string GeographicCoordinates
    {
      // Reads through obj.GetAlternatePassword and writes through obj.SetCoordinates, which the
      // constructor seeds with an empty string.
      get      {
        try
        {
          return obj.GetAlternatePassword();
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetCoordinates(value);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [Browsable(true)]
    [Description("Phone number for which nearby FedEx locations are to be found.")]
    [Category("FedExAddress")]
    [DefaultValue("")]
    public string Phone
    {
      // Reads through obj.GetAlternateProductId and writes through obj.CountryCodeValue, which the
      // constructor seeds with an empty string.
      get      {
        try
        {
          return obj.GetAlternateProductId();
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.CountryCodeValue(value);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [Category("FedExAddress")]
    [Browsable(true)]
    [Description("The criteria to be used to find FedEx Locations.")]
    [DefaultValue(FedexaddressSearchCriterias.sctAddress)]
    public nsoftware.InShip.FedexaddressSearchCriterias SearchCriteria
    {
      // The engine's integer is cast straight to the enum. A number with no declared member yields
      // an undeclared enum value, not an exception. The setter sends (int)value to
      // obj.ServiceName, seeded with 0 by the constructor.
      get      {
        try
        {
          return (FedexaddressSearchCriterias)obj.GetRequestXml();
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.ServiceName((int)value);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [Description("The criteria to be used to sort the results.")]
    [DefaultValue(FedexaddressSortCriterias.scDistance)]
    [Browsable(true)]
    [Category("FedExAddress")]
    public nsoftware.InShip.FedexaddressSortCriterias SortCriteria
    {
      // Cast the same way as SearchCriteria. It reads obj.GetResponseXml and writes through
      // obj.ReferenceTypeName, seeded with 0.
      get      {
        try
        {
          return (FedexaddressSortCriterias)obj.GetResponseXml();
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.ReferenceTypeName((int)value);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [Browsable(true)]
    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    [Category("FedExAddress")]
    public int Timeout
    {
      // Reads through the MimeCore.ITimeoutSettings interface on obj but writes through
      // obj.SetTimeout. The constructor seeds that setter with 60.
      get      {
        try
        {
          return ((MimeCore.ITimeoutSettings)obj).GetTimeout();
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetTimeout(value);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }

    [Description("Specifies the total number of locations found.")]
    [Category("FedExAddress")]
    [DefaultValue(0)]
    [Browsable(true)]
    public int TotalLocationsFound
    {
      // Reads through obj.GetShipDate and writes through obj.SetMatchMode. The constructor seeds
      // that setter with 0, matching DefaultValue(0).
      get      {
        try
        {
          return obj.GetShipDate();
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
      set      {
        try
        {
          obj.SetMatchMode(value);
        }
        catch(MimeCore.EngineException e)
        {
          throw new nsoftware.InShip.InShipFedexaddressException(e);
        }
      }
    }
        #endregion

        #region Events

        /// <summary>
        /// Delegate for the OnError event.
        /// </summary>
        public delegate void OnErrorHandler(object sender, FedexaddressErrorEventArgs e);

        /// <summary>
        /// Information about errors during data delivery.
        /// </summary>
        [Description("Information about errors during data delivery.")]
        public event OnErrorHandler OnError
        {
            // MethodImplOptions.Synchronized locks the instance around each add and remove.
            // Concurrent subscribers therefore cannot overwrite each other's combined delegate;
            // the same holds for the other three events.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.onError += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.onError -= value; }
        }

        /// <summary>
        /// Delegate for the OnNotification event.
        /// </summary>
        public delegate void OnNotificationHandler(object sender, FedexaddressNotificationEventArgs e);

        /// <summary>
        /// Notification returned by the server upon successful request (if applicable).
        /// </summary>
        [Description("Notification returned by the server upon successful request (if applicable).")]
        public event OnNotificationHandler OnNotification
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.onNotification += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.onNotification -= value; }
        }

        /// <summary>
        /// Delegate for the OnSSLServerAuthentication event.
        /// </summary>
        public delegate void OnSSLServerAuthenticationHandler(object sender, FedexaddressSSLServerAuthenticationEventArgs e);

        /// <summary>
        /// Fired after the server presents its certificate to the client.
        /// </summary>
        [Description("Fired after the server presents its certificate to the client.")]
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.onSSLServerAuthentication += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.onSSLServerAuthentication -= value; }
        }

        /// <summary>
        /// Delegate for the OnSSLStatus event.
        /// </summary>
        public delegate void OnSSLStatusHandler(object sender, FedexaddressSSLStatusEventArgs e);

        /// <summary>
        /// Shows the progress of the secure connection.
        /// </summary>
        [Description("Shows the progress of the secure connection.")]
        public event OnSSLStatusHandler OnSSLStatus
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.onSSLStatus += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.onSSLStatus -= value; }
        }

        #endregion

        #region Public Methods

        #region SyncRoot

        [Description("Gets or sets an object that can be used to synchronize access to this component.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SyncRoot 
        {
            // Returns obj.GetSyncRoot(), whose starting value comes from the syncObj given to obj
            // at construction. The setter hands the new object to obj.SetSyncRoot. Unlike most
            // properties, neither accessor wraps EngineException.
            get 
            { 
                return this.obj.GetSyncRoot();
            }
            set 
            {
                this.obj.SetSyncRoot(value);
            }
        }

        #endregion SyncRoot
        
        #region FireEvent methods

        /// <summary>
        /// Fires the OnError event.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]    
        public void FireError(int errorCode, string description)
        {
            // Does nothing when there are no subscribers. A handler exception is wrapped as
            // EngineException with code -1 and passed to obj.ReportError instead of propagating,
            // and OnError is not invoked again for its own failure.
            if (this.onError != null)
            {
                FedexaddressErrorEventArgs e = new FedexaddressErrorEventArgs();
                e.Charset = obj.GetCharset();
                e._ErrorCode = errorCode;
                e._Description = description;
                try
                {
                    onError(this, e);
                }
                catch (Exception except)
                {
                    // For example, a handler that throws with the message "boom" is reported as
                    // "External application error: boom".
                    EngineException exc = new EngineException(except, -1, "External application error: "+ except.Message);
                    obj.ReportError(exc);
                }
            }
        }

        /// <summary>
        /// Fires the OnNotification event.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]    
        public void FireNotification( string message )
        {
            // A handler exception is first raised through OnError when it has subscribers, using
            // args without a Charset, and then reported to obj. If that OnError handler throws,
            // nothing catches it here and ReportError is skipped.
            if (this.onNotification != null)
            {
                FedexaddressNotificationEventArgs e = new FedexaddressNotificationEventArgs();
                e.Charset = obj.GetCharset();
                e._Message = message;
                try
                {
                    onNotification(this, e);
                }
                catch (Exception except)
                {
                    EngineException exc = new EngineException(except, -1, "External application error: "+ except.Message);
                    if (this.onError != null)
                    {
                        FedexaddressErrorEventArgs e1 = new FedexaddressErrorEventArgs();
                        e1._ErrorCode = exc.GetCode();
                        e1._Description = exc.GetDescription();
                        onError(this, e1);
                    }
                    obj.ReportError(exc);
                }
            }
        }

        /// <summary>
        /// Fires the OnSSLServerAuthentication event.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]    
        public void FireSSLServerAuthentication( byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept )
        {
            // accept is a one-element in/out array and must hold at least one element. accept[0]
            // seeds e.Accept, and the handler's final value is written back. For example, with
            // accept[0] false and a handler setting Accept to true, the caller sees true.
            if (this.onSSLServerAuthentication != null)
            {
                FedexaddressSSLServerAuthenticationEventArgs e = new FedexaddressSSLServerAuthenticationEventArgs();
                e.Charset = obj.GetCharset();
                e._CertEncodedB = certEncoded;
                e._CertSubject = certSubject;
                e._CertIssuer = certIssuer;
                e._Status = status;
                e._Accept = accept[0];
                try
                {
                    onSSLServerAuthentication(this, e);
                }
                catch (Exception except)
                {
                    EngineException exc = new EngineException(except, -1, "External application error: "+ except.Message);
                    if (this.onError != null)
                    {
                        FedexaddressErrorEventArgs e1 = new FedexaddressErrorEventArgs();
                        e1._ErrorCode = exc.GetCode();
                        e1._Description = exc.GetDescription();
                        onError(this, e1);
                    }
                    obj.ReportError(exc);
                }
                // Runs after the try/catch, so the handler's decision is copied back even when the
                // handler threw.
                accept[0] = e._Accept;
            }
        }

        /// <summary>
        /// Fires the OnSSLStatus event.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]    
        public void FireSSLStatus( string message )
        {
            // Handles failures the same way as FireNotification. A handler exception is routed to
            // OnError when subscribed and then to obj.ReportError.
            if (this.onSSLStatus != null)
            {
                FedexaddressSSLStatusEventArgs e = new FedexaddressSSLStatusEventArgs();
                e.Charset = obj.GetCharset();
                e._Message = message;
                try
                {
                    onSSLStatus(this, e);
                }
                catch (Exception except)
                {
                    EngineException exc = new EngineException(except, -1, "External application error: "+ except.Message);
                    if (this.onError != null)
                    {
                        FedexaddressErrorEventArgs e1 = new FedexaddressErrorEventArgs();
                        e1._ErrorCode = exc.GetCode();
                        e1._Description = exc.GetDescription();
                        onError(this, e1);
                    }
                    obj.ReportError(exc);
                }
            }
        }

        #endregion
        
        #endregion

        #region Public Methods

        #region Config / Runtimelicense

        /// <summary>
        /// Validates rtk on first use when no constructor route set rtk_pass. The literal "NodeID"
        /// is answered by ConfigDefaults without touching obj. Any other string goes to obj.Config,
        /// with engine errors wrapped.
        /// </summary>
        public string Config(string configurationString)
        {
			if (!rtk_pass)
			{
				// rtk may still be null here. If validation throws, rtk_pass stays false and the
				// next public call checks again.
				MimeCore.LicenseHelper.ValidateRuntimeKey(20, typeof(Fedexaddress), rtk);
				rtk_pass = true;
			}
			if (configurationString == "NodeID")
			{
				return MimeCore.ConfigDefaults.GetNodeId();
			}
			else
			{
				try
				{
					return obj.Config(configurationString);
				}
				catch(MimeCore.EngineException e)
				{
					throw new nsoftware.InShip.InShipFedexaddressException(e);            
				}
			}
        }
        #endregion Config / Runtimelicense

        /// <summary>
        /// This method retrieves a collection of FedEx locations.
        /// </summary>
    public void FindLocations()   
    {
      // Uses the same first-use license check as Config, then calls obj.GetNotificationText and
      // discards its return value.
      if (!rtk_pass)
      {
        MimeCore.LicenseHelper.ValidateRuntimeKey(20, typeof(Fedexaddress), rtk);
        rtk_pass = true;
      }

      try
      {
        obj.GetNotificationText();
      }
      catch(MimeCore.EngineException e)
      {
        throw new nsoftware.InShip.InShipFedexaddressException(e);
      }
    }

    /// <summary>
    /// Uses the same first-use license check, then calls obj.ResetRequest, with engine errors
    /// wrapped.
    /// </summary>
    public void Reset()   
    {
      if (!rtk_pass)
      {
        MimeCore.LicenseHelper.ValidateRuntimeKey(20, typeof(Fedexaddress), rtk);
        rtk_pass = true;
      }

      try
      {
        obj.ResetRequest();
      }
      catch(MimeCore.EngineException e)
      {
        throw new nsoftware.InShip.InShipFedexaddressException(e);
      }
    }

    /// <summary>
    /// This method retrieves a list of all address candidates which match the provided address.
    /// </summary>
    public void ValidateAddress()   
    {
      // Uses the same first-use license check, then calls obj.GetPackageCount and discards its
      // return value.
      if (!rtk_pass)
      {
        MimeCore.LicenseHelper.ValidateRuntimeKey(20, typeof(Fedexaddress), rtk);
        rtk_pass = true;
      }

      try
      {
        obj.GetPackageCount();
      }
      catch(MimeCore.EngineException e)
      {
        throw new nsoftware.InShip.InShipFedexaddressException(e);
      }
    }

        #endregion

    }
}
