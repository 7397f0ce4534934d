/*
 * Wraps a FreightRateClient engine in an ASP.NET control that exposes freight rating settings as
 * designer-visible properties, four events and three methods. The constructor builds the engine,
 * seeds its defaults, then runs one of several license checks. Config, GetRates and Reset finish
 * any deferred key registration on first use, then forward to the engine. Property getters wrap
 * engine data in new wrapper objects and setters unwrap them. Engine failures come back as InShip
 * exception types. Engine callbacks reach user code through the Fire methods, which turn handler
 * exceptions into engine error reports.
 */
namespace nsoftware.InShip {
	using MimeCore;

	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Runtime.CompilerServices;
	using System.Security;
	using System.Windows.Forms;
	using System.Threading;
	using System.Web.UI;

    /// <summary>
    /// LicenseManager.Validate finds the provider for this type through this attribute, so it is
    /// the provider consulted by the constructor's web branch and its final branch.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(UpsfreightratesExtraValues))]
    [System.ComponentModel.DefaultEvent("OnSSLStatus")]
    public class Upsfreightrates : System.Web.UI.Control, IRateErrorNotifier, IComponentEvents {

      /// <summary>
      /// Returns HttpContext.Current, which is null outside an ASP.NET request. The System.Web
      /// access sits in its own method, so a failure to reach it surfaces as an exception from this
      /// call, inside the caller's try.
      /// </summary>
      private static object GetHttpContextBase() {
        return System.Web.HttpContext.Current;
      }

      /// <summary>
      /// Any exception while reading the context counts as no context. The constructor then skips
      /// its web license branch instead of failing.
      /// </summary>
      private static object GetHttpContext() {
        try {
          return GetHttpContextBase();
        } catch {
          return null;
        }
      }

      /// <summary>
      /// The shorter constructors pass nulls to the two-argument one, so every instance goes
      /// through the same engine setup and license chain.
      /// </summary>
      public Upsfreightrates() : this(null, null) { }
      public Upsfreightrates(string rtk) : this(null, rtk) { }
      public Upsfreightrates(System.ComponentModel.IContainer container) : this(container, null) { }
      /// <summary>
      /// Becomes true once a license step has passed or a key has been registered. While it is
      /// false, the first call to Config, GetRates or Reset registers rtk and sets it.
      /// </summary>
      private bool rtk_pass = false;

      public Upsfreightrates(System.ComponentModel.IContainer container, string rtk) {
        // Adding the control to a container lets that container dispose it with its other
        // components.
        if (container != null) {
          container.Add(this);
        }

        try {
          // syncObj must exist before the engine, because FreightRateClient receives it at
          // construction.
          syncObj = new System.Object();
          obj = new FreightRateClient(this, syncObj);

          ((RateRequestBuilder)obj).SetCodBillingOption(0);
          obj.SetCodAmount("");
          obj.SetCodFundsCode(0);
          ((RateRequestBuilder)obj).SetHandlingUnits("");
          obj.SetHandlingUnits("");
          obj.SetCodBillingOption(0);
          obj.SetPayerEmailAddress("");
          // The value 60 matches the DefaultValue on Timeout, so the designer treats a fresh
          // instance's timeout as unchanged.
          obj.set_Timeout(60);
        } catch (EngineException) { }

        // The first branch that applies wins: a passing LicenseChecker.Validate, then an explicit
        // runtime key, then a web request at runtime, then the standard LicenseManager check. The
        // standard check throws LicenseException when no valid license is found.
        if (LicenseChecker.Validate()) {
          rtk_pass = true;
        } else if (rtk != null) {
          this.rtk = rtk;
          // Registering the supplied key here lets the deferred registration in Config, GetRates
          // and Reset be skipped.
          LicenseHelper.AddSettings(35, typeof(Upsfreightrates), rtk);
          rtk_pass = true;
        } else if ((GetHttpContext() != null) && (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)) {
          LicenseContext ctx;
          // Locking on the LicenseManager type serialises instances that swap the process-wide
          // CurrentContext. LockContext, keyed by the static licenseManagerLock, blocks other
          // changes to the context while Validate runs.
          lock (typeof(LicenseManager)) {
            ctx = LicenseManager.CurrentContext;
            try {
              LicenseManager.CurrentContext = new EmbeddedLicenseContext();
              LicenseManager.LockContext(licenseManagerLock);
              LicenseManager.Validate(typeof(Upsfreightrates), this);
            } catch (Exception e) {
            } finally {
              // Unlocking must come before restoring, because setting CurrentContext while it is
              // locked throws. The finally brings back the previous context even when Validate
              // fails.
              LicenseManager.UnlockContext(licenseManagerLock);
              LicenseManager.CurrentContext = ctx;
            }
          }
        } else {
          // The returned License is kept in lob so MyDispose can release it. A failed check throws
          // out of the constructor.
          lob = LicenseManager.Validate(typeof(Upsfreightrates), this);
        }
      }
      // Handle Dispose method to also free native resources. -------------------
      void MyDispose() {
        // lob is nulled after disposal, so a repeated Dispose skips it. obj is disposed but not
        // cleared, so every Dispose call reaches obj.Dispose again.
        if (lob != null) {
          lob.Dispose();
          lob = null;
        }
        if (obj != null) obj.Dispose();
      }

      /// <summary>
      /// Holds the runtime key, which comes from the constructor argument, the RuntimeLicense
      /// setter or the getter's lookup. Null means no key is known.
      /// </summary>
      private string rtk = null;
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [DefaultValue("")]
      [System.ComponentModel.Category("UPSFreightRates")]
      [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
      [System.ComponentModel.Browsable(false)]
      public string RuntimeLicense {
        get {
          // A non-empty cached key is returned unchanged. Otherwise each read repeats the
          // LicenseHelper lookup and caches what it finds, ignores lookup failures, and returns an
          // empty string instead of null.
          if ((rtk != null) && (!(rtk.Length <= 0))) return rtk;
          else
            try {
              int i = 0;
              rtk = LicenseHelper.GetTableString(35, typeof(Upsfreightrates), ref i);
            } catch (Exception e) {};
          return (rtk == null) ? "" : rtk;
        }
        set {
          // Null and empty values leave the key unchanged. The value "-" is stored and then
          // cleared to null, so the next get repeats the lookup.
          if ((value != null) && (value.Length > 0)) rtk = value;
          if (value == "-") rtk = null;
        }
      }

      /// <summary>
      /// MyDispose runs first and base.Dispose runs in the finally, so the control's own disposal
      /// happens even if releasing the license or the engine throws.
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
      /// The format arguments are the control's ToString text, its ID and a fixed description line.
      /// </summary>
      static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
      /// <summary>
      /// Writes the box only when no HTTP request is current, such as on a design surface. During a
      /// live request the control renders nothing.
      /// </summary>
      protected override void Render(HtmlTextWriter output) {
        if (System.Web.HttpContext.Current == null) {
          output.Write(String.Format(aspxRenderTemplate, this.ToString(), this.ID, "Shipping Integrator V5 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
        }
      }

      [DefaultValue("Shipping Integrator V5 - www.vendor.example")]
      [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
      [System.ComponentModel.ParenthesizePropertyName(true)]
      [System.ComponentModel.Editor(typeof(AboutUpsfreightratesTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
      public string About
      {
        // The getter returns a fixed build string and the setter discards its value, so assigning
        // About has no effect.
        get { return "Shipping Integrator V5 [Build 5512]"; }
        set { }

      }

      // Events
      /// <summary>
      /// Information about errors during data delivery.
      /// </summary>

      [Description("Information about errors during data delivery.")]
      public event OnErrorHandler OnError  {
        // Synchronized instance accessors lock on the component, so concurrent subscribe and
        // unsubscribe calls on the four events do not lose handlers.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { onErrorHandler += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { onErrorHandler -= value; }
      }      
      /// <summary>
      /// Notification returned by the server upon successful request (if applicable).
      /// </summary>

      [Description("Notification returned by the server upon successful request (if applicable).")]
      public event OnNotificationHandler OnNotification  {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { onNotificationHandler += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { onNotificationHandler -= value; }
      }      
      /// <summary>
      /// Fired after the server presents its certificate to the client.
      /// </summary>

      [Description("Fired after the server presents its certificate to the client.")]
      public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication  {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { onSSLServerAuthenticationHandler += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { onSSLServerAuthenticationHandler -= value; }
      }      
      /// <summary>
      /// Shows the progress of the secure connection.
      /// </summary>

      [Description("Shows the progress of the secure connection.")]
      public event OnSSLStatusHandler OnSSLStatus  {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { onSSLStatusHandler += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { onSSLStatusHandler -= value; }
      }      

      // Input and Output
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
      public Object SyncRoot {
        // Both accessors forward to the engine, and the component keeps no copy of the sync root.
        get { return obj.GetSyncRoot(); }
        set { obj.SetSyncRoot(value); }
      }

      // Start of Events class
      #region Events class

      /// <include file="Upsfreightrates.xml" path="docs/events/event[@name='OnError']/*" />
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireError(int errorCode, string description) {
        // Does nothing when no one is subscribed. A handler exception is wrapped in an
        // EngineException with code -1 and reported through obj.FireErrorInfo. It is not raised
        // again through OnError, which would re-enter this same handler.
        if (onErrorHandler != null) {
          UpsfreightratesErrorEventArgs e = new UpsfreightratesErrorEventArgs();
          // Charset is read from the engine on every raise, so handlers see its current value.
          e.Charset = obj.get_Charsetl();
          e._ErrorCode = errorCode;
          e._Description = description;
          try {
            onErrorHandler(this, e);
          } catch (Exception ex) { 
              EngineException ex1 = new EngineException(ex, -1, "External application error: " + ex.Message);
              obj.FireErrorInfo(ex1);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/events/event[@name='OnNotification']/*" />
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireNotification(string message) {
        // Unlike FireError, a handler exception here is first delivered to OnError subscribers as
        // code -1 with "External application error: " plus the original message, and then reported
        // to the engine. That error args object gets no Charset. An exception thrown by the
        // OnError handler leaves this method uncaught.
        if (onNotificationHandler != null) {
          UpsfreightratesNotificationEventArgs e = new UpsfreightratesNotificationEventArgs();
          e.Charset = obj.get_Charsetl();
          e._Message = message;
          try {
            onNotificationHandler(this, e);
          } catch (Exception ex) { 
              EngineException ex1 = new EngineException(ex, -1, "External application error: " + ex.Message);
              if (onErrorHandler != null) {
                UpsfreightratesErrorEventArgs e2 = new UpsfreightratesErrorEventArgs();
                e2._ErrorCode = ex1.Code;
                e2._Description = ex1.Message;
                onErrorHandler(this, e2);
              }
              obj.FireErrorInfo(ex1);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/events/event[@name='OnSSLServerAuthentication']/*" />
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
        // accept is a one-element in/out array: accept[0] seeds e.Accept before the handler runs.
        // For example, false going in and a handler setting Accept to true hands true back to the
        // engine. With no subscriber, accept is not touched.
        if (onSSLServerAuthenticationHandler != null) {
          UpsfreightratesSSLServerAuthenticationEventArgs e = new UpsfreightratesSSLServerAuthenticationEventArgs();
          e.Charset = obj.get_Charsetl();
          e._CertEncodedB = certEncoded;
          e._CertSubject = certSubject;
          e._CertIssuer = certIssuer;
          e._Status = status;
          e._Accept = accept[0];
          try {
            onSSLServerAuthenticationHandler(this, e);
          } catch (Exception ex) { 
              EngineException ex1 = new EngineException(ex, -1, "External application error: " + ex.Message);
              if (onErrorHandler != null) {
                UpsfreightratesErrorEventArgs e2 = new UpsfreightratesErrorEventArgs();
                e2._ErrorCode = ex1.Code;
                e2._Description = ex1.Message;
                onErrorHandler(this, e2);
              }
              obj.FireErrorInfo(ex1);
          }
            // This sits outside the try, so the handler's last Accept value is copied back even
            // when the handler threw.
            accept[0] = e._Accept;
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/events/event[@name='OnSSLStatus']/*" />
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void FireSSLStatus(string message) {
        // Routes handler exceptions the same way as FireNotification: to OnError subscribers
        // first, then to obj.FireErrorInfo.
        if (onSSLStatusHandler != null) {
          UpsfreightratesSSLStatusEventArgs e = new UpsfreightratesSSLStatusEventArgs();
          e.Charset = obj.get_Charsetl();
          e._Message = message;
          try {
            onSSLStatusHandler(this, e);
          } catch (Exception ex) { 
              EngineException ex1 = new EngineException(ex, -1, "External application error: " + ex.Message);
              if (onErrorHandler != null) {
                UpsfreightratesErrorEventArgs e2 = new UpsfreightratesErrorEventArgs();
                e2._ErrorCode = ex1.Code;
                e2._Description = ex1.Message;
                onErrorHandler(this, e2);
              }
              obj.FireErrorInfo(ex1);
          }
        }
      }

      #endregion
      // End of Events class

      // Start of Properties
      #region Properties

        /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='Charges']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Collection of shipment charges.")]
      public ChargeDetailList Charges
      {
        // Each read builds a new ChargeDetailList over the result of the RateRequestBuilder
        // GetPackages member, so two reads give two distinct wrappers. Failures surface as
        // InShipException rather than InShipUpsfreightratesException.
        get
        {
          try
          {
            return new ChargeDetailList(((RateRequestBuilder)obj).GetPackages(), false);
          }
          catch (EngineException ex)
          {
            throw new InShipException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='Commodities']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Collection of commodity items of the shipment.")]
      public CommodityDetailList Commodities
      {
        // Each read wraps the result of the RateRequestBuilder GetShipFromAddress member in a new
        // CommodityDetailList. As with Charges, errors become InShipException.
        get
        {
          try
          {
            return new CommodityDetailList(((RateRequestBuilder)obj).GetShipFromAddress(), false);
          }
          catch (EngineException ex)
          {
            throw new InShipException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='Firewall']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("A set of properties related to firewall access.")]
      public Firewall Firewall
      {
        // Returns null when the engine holds no firewall data, otherwise a new Firewall wrapper on
        // each read. The setter passes the unwrapped data, or null when given null. Most wrapper
        // properties below follow this pattern.
        get
        {
          try
          {
            FirewallData fw = obj.get_FirewallPdk();
            return (fw != null) ? new Firewall(fw) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.set_FirewallPdk((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <summary>
      /// The designer finds ShouldSerialize methods by name, and writes Firewall into the markup
      /// only while its getter returns non-null. Each check makes a fresh round-trip to the engine.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeFirewall() { return (this.Firewall != null); }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='OverSeasLeg']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Identifies the OverSeasLeg detail. Required when origin or destination is Hawaii, Alaska, and Puerto Rico.")]
      public OverSeasLegDetail OverSeasLeg
      {
        // The getter reads through obj.GetCodFundsCode and the setter writes through
        // obj.SetPackageDimensions. Both pass null straight through.
        get
        {
          try
          {
            NoteRecord ol = obj.GetCodFundsCode();
            return (ol != null) ? new OverSeasLegDetail(ol) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetPackageDimensions((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <summary>
      /// Serialised only while the getter returns a leg.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeOverSeasLeg() { return (OverSeasLeg != null); }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='Payor']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Identifies the payor of transportation charges for the shipment.")]
      public PayorDetail Payor
      {
        get
        {
          try
          {
            // The getter reads through obj.GetShipFromCountry and the setter writes through
            // obj.SetServiceDetails. Null means no payor.
            PostalAddress pd = obj.GetShipFromCountry();
            return (pd != null) ? new PayorDetail(pd) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetServiceDetails((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializePayor() { return (Payor != null); }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='Proxy']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("A set of properties related to proxy access.")]
      public Proxy Proxy
      {
        get
        {
          try
          {
            // Backed by the engine's proxy entry, in the same get-wrap and set-unwrap pattern as
            // Firewall.
            ProxyEntry pp = obj.get_ProxyPdk();
            return (pp != null) ? new Proxy(pp) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.set_ProxyPdk((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeProxy() { return (this.Proxy != null); }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='RecipientAddress']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Identifies the recipient's address.")]
      public AddressDetail RecipientAddress
      {
        get
        {
          try
          {
            // The cast to UpsRequest binds the getter to GetShipToAddress as declared on that
            // type. The setter calls obj's own SetShipToAddress.
            AddressData ad = ((UpsRequest)obj).GetShipToAddress();
            return (ad != null) ? new AddressDetail(ad) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetShipToAddress((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeRecipientAddress() { return (RecipientAddress != null); }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='SenderAddress']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Identifies the sender's address.")]
      public AddressDetail SenderAddress
      {
        get
        {
          try
          {
            // The UpsRequest cast binds to that type's GetShipFromAddress, which returns address
            // data. The uncast obj.GetShipFromAddress used by RecipientName returns a string.
            AddressData ad = ((UpsRequest)obj).GetShipFromAddress();
            return (ad != null) ? new AddressDetail(ad) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetShipFromAddress((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSenderAddress() { return (SenderAddress != null); }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='SSLAcceptServerCert']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
      [System.ComponentModel.Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
      public Certificate SSLAcceptServerCert
      {
        get
        {
          try
          {
            // Each read builds a new Certificate wrapper. Assigning null passes null to the
            // engine.
            CertificateData cm = obj.get_SSLAcceptServerCertM();
            return (cm != null) ? new Certificate(cm) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.set_SSLAcceptServerCertM((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLAcceptServerCert() { return (SSLAcceptServerCert != null); }


      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='SSLCert']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
      [System.ComponentModel.Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
      public Certificate SSLCert
      {
        get
        {
          try
          {
            // Same wrapper pattern, over the engine's SSL client certificate.
            CertificateData cm = obj.get_SSLCert();
            return (cm != null) ? new Certificate(cm) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.set_SSLCert((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLCert() { return (SSLCert != null); }


      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='SSLServerCert']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("The server certificate for the last established connection.")]
      [System.ComponentModel.ReadOnly(true)]
      public Certificate SSLServerCert
      {
        get
        {
          try
          {
            // Read-only: it reflects whatever certificate the engine holds for the last
            // connection.
            CertificateData cm = obj.get_SSLServerCertM();
            return (cm != null) ? new Certificate(cm) : null;
            }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLServerCert() { return false; }


      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='UPSAccount']/*" />

      [Category("UPSFreightRates")]
      [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [System.ComponentModel.Browsable(true)]
      [System.ComponentModel.Description("Login information for UPS.")]
      public UPSAccount UPSAccount
      {
        get
        {
          try
          {
            // The credentials come from the UpsRequest member GetCredentials, with a new
            // UPSAccount wrapper on each read.
            CookieEntry ua = ((UpsRequest)obj).GetCredentials();
            return (ua != null) ? new UPSAccount(ua) : null;
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetCredentials((value != null) ? value.Unwrap() : null);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeUPSAccount() { return (this.UPSAccount != null); }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='BillableWeight']/*" />

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(true)]
      [DefaultValue("")]
      [ReadOnly(true)]
      [System.ComponentModel.Category("UPSFreightRates")]
      [System.ComponentModel.Description("Represents the billable weight associated with the shipment.")]
      public string BillableWeight
      {
        get
        {
          try
          {
            // A read-only string taken from obj.IsCertified. Hidden serialization keeps it out of
            // the markup.
            return obj.IsCertified();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='CODPayorType']/*" />

      [Browsable(true)]
      [DefaultValue(UpsfreightratesCODPayorTypes.fcodptCollect)]
      [System.ComponentModel.Category("UPSFreightRates")]
      [System.ComponentModel.Description("The type of payment that will be used for the COD payment.")]
      public UpsfreightratesCODPayorTypes CODPayorType
      {
        get
        {
          try
          {
            // The integer from obj's own GetCodAmount is cast to the enum without a range check,
            // so an undefined number comes back as an unnamed enum value.
            return (UpsfreightratesCODPayorTypes)obj.GetCodAmount();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          // Writes the enum's integer through the RateRequestBuilder SetCodBillingOption, the same
          // member the constructor seeds with 0.
          try
          {
            ((RateRequestBuilder)obj).SetCodBillingOption((int)value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='CODTotalAmount']/*" />

      [Browsable(true)]
      [DefaultValue("")]
      [System.ComponentModel.Category("UPSFreightRates")]
      [System.ComponentModel.Description("The total amount of additional fees.")]
      public string CODTotalAmount
      {
        get
        {
          try
          {
            // The UpsRequest cast binds to a GetCodAmount that returns a string, while
            // CODPayorType reads obj's own GetCodAmount as a number. The setter's SetCodAmount is
            // seeded with an empty string in the constructor.
            return ((UpsRequest)obj).GetCodAmount();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetCodAmount(value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
          }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='CODType']/*" />

      [Browsable(true)]
      [DefaultValue(UpsfreightratesCODTypes.fcodtsCertifiedCheck)]
      [System.ComponentModel.Category("UPSFreightRates")]
      [System.ComponentModel.Description("The code that indicates the type of funds that will be used for the COD payment.")]
      public UpsfreightratesCODTypes CODType
      {
        get
        {
          try
          {
            // Reads the UpsRequest GetCodFundsCode as an integer and casts it to the enum.
            // OverSeasLeg reads obj's own member of that name, which returns a record. The
            // setter's SetCodFundsCode is seeded with 0.
            return (UpsfreightratesCODTypes)((UpsRequest)obj).GetCodFundsCode();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetCodFundsCode((int)value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='DimensionalWeight']/*" />

      [Browsable(true)]
      [DefaultValue("")]
      [ReadOnly(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [System.ComponentModel.Category("UPSFreightRates")]
      [System.ComponentModel.Description("Represents the dimensional weight associated with the shipment.")]
      public string DimensionalWeight
      {
        get
        {
          try
          {
            // A read-only string returned by obj.GetAccessLicense, kept out of serialization.
            return obj.GetAccessLicense();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='HandlingUnit']/*" />

      [Category("UPSFreightRates")]
      [Browsable(true)]
      [DefaultValue("")]
      [System.ComponentModel.Description("Describe the Handling Units (Movable Pieces) in this Shipment.")]
      public string HandlingUnit
      {
        get
        {
          try
          {
            // The getter reads through obj.GetPickupType. The setter writes through the
            // RateRequestBuilder SetHandlingUnits, while RecipientName writes through obj's own
            // SetHandlingUnits.
            return obj.GetPickupType();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            ((RateRequestBuilder)obj).SetHandlingUnits(value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='RecipientName']/*" />

      [Category("UPSFreightRates")]
      [Browsable(true)]
      [DefaultValue("")]
      [System.ComponentModel.Description("Identifies the recipient's name or company name.")]
      public string RecipientName
      {
        get
        {
          try
          {
            // The getter reads obj.GetShipFromAddress as a string. The setter writes through
            // obj.SetHandlingUnits, which the constructor seeds with an empty string.
            return obj.GetShipFromAddress();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetHandlingUnits(value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='RequestedService']/*" />

      [Category("UPSFreightRates")]
      [Browsable(true)]
      [DefaultValue(UpsfreightratesRequestedServices.stUPSFreight)]
      [System.ComponentModel.Description("The service selected for the shipment.")]
      public UpsfreightratesRequestedServices RequestedService
      {
        get
        {
          try
          {
            // The getter casts the integer from obj.GetPackages to the enum, with no range check.
            // The setter writes through obj.SetCodBillingOption, which the constructor seeds with
            // 0.
            return (UpsfreightratesRequestedServices)obj.GetPackages();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetCodBillingOption((int)value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='SenderName']/*" />

      [Category("UPSFreightRates")]
      [Browsable(true)]
      [DefaultValue("")]
      [System.ComponentModel.Description("Identifies the sender's locations name or company name.")]
      public string SenderName
      {
        get
        {
          try
          {
            // The getter reads through obj.GetBillToAddress and the setter writes through
            // obj.SetPayerEmailAddress, which the constructor seeds with an empty string.
            return obj.GetBillToAddress();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.SetPayerEmailAddress(value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='Timeout']/*" />

      [Category("UPSFreightRates")]
      [Browsable(true)]
      [System.ComponentModel.Description("A timeout for the component.")]
      [DefaultValue(60)]
      public int Timeout
      {
        get
        {
          try
          {
            // The getter goes through the ITimeoutSettings interface. No range check happens here:
            // any integer, including zero or a negative, goes to the engine, and engine rejections
            // come back as InShipUpsfreightratesException.
            return ((ITimeoutSettings)obj).get_Timeout();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
        set
        {
          try
          {
            obj.set_Timeout(value);
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/properties/property[@name='TotalCharge']/*" />

      [Browsable(true)]
      [DefaultValue("")]
      [ReadOnly(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [System.ComponentModel.Category("UPSFreightRates")]
      [System.ComponentModel.Description("Represents the total shipment charge.")]
      public string TotalCharge
      {
        get
        {
          try
          {
            // A read-only string from obj.GetRawPayload, hidden from serialization like the other
            // result properties.
            return obj.GetRawPayload();
          }
          catch (EngineException ex)
          {
            throw new InShipUpsfreightratesException(ex);
          }
        }
      }

      #endregion
      // End of Properties

      #region Methods

      private static readonly object licenseManagerLock = new object();

      /// <include file="Upsfreightrates.xml" path="docs/methods/method[@name='Config(string)']/*" />

      public string Config(string configurationString)
      {
        // Deferred registration: if the constructor's license chain did not set rtk_pass, the
        // stored key is registered once here, even when it is null. rtk_pass is then set, so later
        // calls skip this step.
        if (!rtk_pass) {
          LicenseHelper.AddSettings(35, typeof(Upsfreightrates), rtk);
          rtk_pass = true;
        }

        // Only the exact, case-sensitive name NodeID is answered locally from
        // ConfigDefaults.GetDllKey, and it never reaches the engine. Every other string, null
        // included, goes to obj.Config.
        if (configurationString == "NodeID") {
          return ConfigDefaults.GetDllKey();
        }

        try
        {
          return obj.Config(configurationString);
        }
        catch (EngineException ex)
        {
          throw new InShipUpsfreightratesException(ex);
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/methods/method[@name='GetRates()']/*" />

      public void GetRates()
      {
        // Does the same one-time registration as Config. Whichever of the three methods runs first
        // performs it.
        if (!rtk_pass) {
          LicenseHelper.AddSettings(35, typeof(Upsfreightrates), rtk);
          rtk_pass = true;
        }
        try
        {
          // The rating request itself is obj.GetShipToAddress. Nothing is returned here, and
          // engine errors are rethrown as InShipUpsfreightratesException.
          obj.GetShipToAddress();
        }
        catch (EngineException ex)
        {
          throw new InShipUpsfreightratesException(ex);
        }
      }

      /// <include file="Upsfreightrates.xml" path="docs/methods/method[@name='Reset()']/*" />

      public void Reset()
      {
        if (!rtk_pass) {
          LicenseHelper.AddSettings(35, typeof(Upsfreightrates), rtk);
          rtk_pass = true;
        }
        try
        {
          // Only the engine is reset. Event subscriptions and the runtime key held by this control
          // are kept.
          obj.Reset();
        }
        catch (EngineException ex)
        {
          throw new InShipUpsfreightratesException(ex);
        }
      }

      #endregion
      // Start of Delegates
      #region Delegates

      public delegate void OnErrorHandler(object sender, UpsfreightratesErrorEventArgs e);
      /// <summary>
      /// Each event has its own delegate type, taking the component as sender and the matching args
      /// class.
      /// </summary>
      public delegate void OnNotificationHandler(object sender, UpsfreightratesNotificationEventArgs e);
      public delegate void OnSSLServerAuthenticationHandler(object sender, UpsfreightratesSSLServerAuthenticationEventArgs e);
      public delegate void OnSSLStatusHandler(object sender, UpsfreightratesSSLStatusEventArgs e);

      #endregion
      // End of Delegates

      private FreightRateClient obj;
      /// <summary>
      /// Created in the constructor and handed to the engine. This class does not read it again.
      /// </summary>
      private object syncObj;
      /// <summary>
      /// Set only by the constructor's final LicenseManager branch, so every other branch leaves it
      /// null. It is released in MyDispose.
      /// </summary>
      private System.ComponentModel.License lob;
      /// <summary>
      /// These back the synchronized event accessors, and the Fire methods check them for null
      /// before invoking.
      /// </summary>
      private OnErrorHandler onErrorHandler;
      private OnNotificationHandler onNotificationHandler;
      private OnSSLServerAuthenticationHandler onSSLServerAuthenticationHandler;
      private OnSSLStatusHandler onSSLStatusHandler;

    }
   
}
