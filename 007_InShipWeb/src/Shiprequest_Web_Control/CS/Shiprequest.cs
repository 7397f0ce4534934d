/*
 * A server control for sending HTTP requests and reading the XML replies, built as a thin shell
 * around a MimeCore.ParserEventRelay engine held in obj. Most properties and methods pass straight
 * through to that engine. Engine failures are rethrown as InShipShiprequestException, or as the
 * general InShipException for the collection properties. The engine reports progress by calling
 * the public Fire methods. Each one builds an args object stamped with the engine's charset, calls
 * the subscribers and sends any subscriber exception to OnError and back to the engine. The
 * constructor picks one of four license checks, and each method in the Methods region repeats the
 * runtime-key check until rtk_pass is set.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using nsoftware.InShip;
namespace nsoftware.InShip {
  /// <summary>
  /// Designers use OnStatus as the default event. The LicenseProvider named on the next line is the
  /// provider that LicenseManager.Validate consults in the constructor's last two license branches.
  /// </summary>
  [DefaultEvent("OnStatus")]
  [LicenseProvider(typeof(nsoftware.InShip.ShiprequestExtraValues))]
  public class Shiprequest : System.Web.UI.Control, MimeCore.ParserEventSource, MimeCore.IComponentEvents {
    #region Event Handler Delegate Definitions
    /// <summary>
    /// Each delegate goes with one public event in the Events region and one Fire method that fills
    /// its args object through internal fields.
    /// </summary>
    public delegate void OnCharactersHandler(object sender, ShiprequestCharactersEventArgs e);
    public delegate void OnCommentHandler(object sender, ShiprequestCommentEventArgs e);
    public delegate void OnConnectedHandler(object sender, ShiprequestConnectedEventArgs e);
    public delegate void OnConnectionStatusHandler(object sender, ShiprequestConnectionStatusEventArgs e);
    public delegate void OnDisconnectedHandler(object sender, ShiprequestDisconnectedEventArgs e);
    public delegate void OnEndElementHandler(object sender, ShiprequestEndElementEventArgs e);
    public delegate void OnEndPrefixMappingHandler(object sender, ShiprequestEndPrefixMappingEventArgs e);
    public delegate void OnErrorHandler(object sender, ShiprequestErrorEventArgs e);
    public delegate void OnEvalEntityHandler(object sender, ShiprequestEvalEntityEventArgs e);
    public delegate void OnHeaderHandler(object sender, ShiprequestHeaderEventArgs e);
    public delegate void OnIgnorableWhitespaceHandler(object sender, ShiprequestIgnorableWhitespaceEventArgs e);
    public delegate void OnMetaHandler(object sender, ShiprequestMetaEventArgs e);
    public delegate void OnPIHandler(object sender, ShiprequestPIEventArgs e);
    public delegate void OnRedirectHandler(object sender, ShiprequestRedirectEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, ShiprequestSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, ShiprequestSSLStatusEventArgs e);
    public delegate void OnSetCookieHandler(object sender, ShiprequestSetCookieEventArgs e);
    public delegate void OnSpecialSectionHandler(object sender, ShiprequestSpecialSectionEventArgs e);
    public delegate void OnStartElementHandler(object sender, ShiprequestStartElementEventArgs e);
    public delegate void OnStartPrefixMappingHandler(object sender, ShiprequestStartPrefixMappingEventArgs e);
    public delegate void OnStatusHandler(object sender, ShiprequestStatusEventArgs e);
    #endregion
    #region Shiprequest Members
    /// <summary>
    /// This is the engine that almost every member forwards to. It is created in the constructor
    /// and disposed in MyDispose. An EngineException thrown during setup is swallowed there, so obj
    /// can be null or only partly configured afterwards.
    /// </summary>
    private MimeCore.ParserEventRelay obj;
    /// <summary>
    /// This lock object is handed to the engine at construction. SyncRoot reads and replaces the
    /// engine's copy through obj, so writing SyncRoot does not change this field.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Holds the runtime license key. It is set from the constructor argument or the RuntimeLicense
    /// setter, or fetched lazily by the RuntimeLicense getter. Methods pass it to
    /// ValidateRuntimeKey when rtk_pass is still false.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Reads HttpContext.Current. It is only called through GetHttpContext, whose try block catches
    /// anything this access throws.
    /// </summary>
    private static object GetHttpContextBase() {
      return System.Web.HttpContext.Current;
    }
    /// <summary>
    /// Turns any failure to reach HttpContext.Current into null, so the constructor treats that
    /// case the same as being outside a web request.
    /// </summary>
    private static object GetHttpContext() {
      try 
      {
        return GetHttpContextBase();
      }
      catch  
      {   
        return null;
      }
    }
    /// <summary>Initializes a new instance of the component.</summary>
    public Shiprequest() : this(null, null) {}
    /// <summary>Initializes a new instance of the component with a runtime license.</summary>
    public Shiprequest(string rtk) : this(null, rtk) {}
    /// <summary>Initializes a new instance of the component.</summary>
    public Shiprequest(System.ComponentModel.IContainer container) : this(container, null) {}
    /// <summary>
    /// Set only by the constructor's final LicenseManager.Validate branch. MyDispose disposes it
    /// and clears it to null.
    /// </summary>
    private System.ComponentModel.License lob;
    /// <summary>
    /// Static token used with LicenseManager.LockContext and UnlockContext. While the constructor
    /// has swapped in its temporary license context, only code holding this same object can unlock
    /// it.
    /// </summary>
    private static readonly object licenseManagerLock = new object();
    /// <summary>
    /// Becomes true once a license check has passed. While it is false, each method in the Methods
    /// region calls ValidateRuntimeKey first and sets the flag only if that call returns normally.
    /// After the first success the check is skipped.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>Initializes a new instance of the component with a runtime license.</summary>
    public Shiprequest(System.ComponentModel.IContainer container, string rtk) {
      // Adding the control to a container lets that container dispose it along with its other
      // components.
      if (container != null) container.Add(this);
      // Any EngineException from these setup calls is swallowed, and the license checks below
      // still run.
      try {
        syncObj = new object();
        obj = new MimeCore.ParserEventRelay(this, syncObj);
        // These initial values match the DefaultValue attributes on BuildDOM (true), LocalFile
        // (""), Timeout (60), TransferredDataLimit (0), Validate (true), XErrorPath and XPath
        // (""). Because of that, designers treat a new control as unchanged.
        obj.SetBuildDom(true);
        obj.SetFollowRedirects(0);
        ((MimeCore.TransportBase)obj).SetLocalFile("");
        obj.SetTimeout(60);
        obj.SetTransferredDataLimit(0);
        obj.SetValidate(true);
        obj.SetPendingToken("");
        obj.SetCurrentPath("");
      } catch (MimeCore.EngineException) {
      }
      // Branches are tried in order. An environment that is already runtime-licensed ends the
      // check. Next, an explicit key is validated. Next, inside a live web request at run time, an
      // embedded license context is used. Otherwise the standard LicenseManager path runs.
      if (MimeCore.LicenseChecker.IsRuntimeLicensed()) {
        rtk_pass = true;
      } else if (rtk != null) {
        // The key is stored before validation, so it stays set even if ValidateRuntimeKey throws
        // out of the constructor. In that case rtk_pass remains false.
        this.rtk = rtk;
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      } else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        // LicenseManager.CurrentContext is process-wide static state, so swaps by instances
        // constructed at the same time must not interleave.
        lock (typeof(System.ComponentModel.LicenseManager)) {
          // Saved so the finally block can restore the caller's context whatever Validate does.
          System.ComponentModel.LicenseContext savedLicenseContext = System.ComponentModel.LicenseManager.CurrentContext;
          try  
          {
            System.ComponentModel.LicenseManager.CurrentContext = new MimeCore.EmbeddedLicenseContext();
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            // Any exception from this validation is swallowed below, and rtk_pass stays false
            // either way. The first method call then runs ValidateRuntimeKey with rtk, which is
            // still null on this path.
            System.ComponentModel.LicenseManager.Validate(typeof(Shiprequest), this);
          }
          catch (Exception)
          {
          } 
          finally  
          {
            // Unlock comes before the restore because LicenseManager refuses to change
            // CurrentContext while it is locked. The reverse order would throw and leave the
            // embedded context in place.
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = savedLicenseContext;
          }
        }
      } else {
        // Used outside a web request or at design time. Validate throws LicenseException if no
        // license is granted, and the License it returns is kept until Dispose. rtk_pass stays
        // false here as well.
        lob = System.ComponentModel.LicenseManager.Validate(typeof(Shiprequest), this);
      }
    }
    /// <summary>
    /// Releases the license first, then the engine. lob is nulled so a second call skips it, but
    /// obj is left assigned.
    /// </summary>
    private void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null) obj.Dispose();
    }
    #region Runtime Licensing
    [Category("ShipRequest")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Browsable(false)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense {
      // Returns the stored key when it is non-empty. Otherwise it asks LicenseHelper to derive
      // one, caches the result in rtk and returns it.
      get {
        if (rtk != null && rtk.Length > 0) return rtk;
        try {
          // ctx is passed by reference, but its value is not read afterwards.
          int ctx = 0;
          rtk = MimeCore.LicenseHelper.GetRuntimeKey(50, typeof(Shiprequest), ref ctx);
        } catch (System.Exception) {
        }
        // Returns "" when derivation threw or produced null, so callers never see null.
        return ((rtk == null) ? "" : rtk);
      }
      set {
        // Null or empty values are ignored, so they cannot clear an existing key.
        if (value != null && value.Length > 0) rtk = value;
        // "-" is the only way to reset rtk to null. The previous line first stores "-" because its
        // length is 1, and this line then clears it.
        if (value == "-") rtk = null;
      } 
    }
    #endregion
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      get {
        // Reads the engine's current synchronization object, which starts as syncObj from the
        // constructor.
        return obj.GetSyncRoot();
      }
      set {
        obj.SetSyncRoot(value);
      }
    }
    /// <summary>
    /// The finally block makes the base Control.Dispose run even if releasing the license or the
    /// engine throws.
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
    /// The info box is written only when there is no current HttpContext, as on a design surface.
    /// During a live request the control renders nothing.
    /// </summary>
    protected override void Render(HtmlTextWriter output) {
      if(System.Web.HttpContext.Current == null) {
        // Fills the template: {0} is this control's ToString(), {1} is its ID, {2} is the product
        // line with its link markup.
        output.Write(String.Format(aspxRenderTemplate, this, ID,
            "Shipping Integrator V5 from Vendor Works - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
      }
    }
    /// <summary>
    /// Produces an inline-block box in system colors. It shows {0} in bold, then " - " and {1}, a
    /// line break, and {2}.
    /// </summary>
    private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
    [DefaultValue("Shipping Integrator V5 - www.vendor.example")]
    [Editor(typeof(AboutShiprequestTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [ParenthesizePropertyName(true)]
    [Description("Information about the component. Click to visit the product web page.")]
    public string About {
      get {
        // The getter returns a fixed string and the empty setter discards whatever is assigned.
        // The Editor attribute above lets a designer click through to the product page.
        return "Shipping Integrator V5 [Build 5512]";
      }
      set {}
    }
    #region Events
    /// <summary>Fired for plain text segments of the input stream.</summary>
    [Description("Fired for plain text segments of the input stream.")]
    public event OnCharactersHandler OnCharacters;
    /// <summary>Fired when a comment section is encountered.</summary>
    [Description("Fired when a comment section is encountered.")]
    public event OnCommentHandler OnComment;
    /// <summary>Fired immediately after a connection completes (or fails).</summary>
    [Description("Fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;
    /// <summary>Fired to indicate changes in connection state.</summary>
    [Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;
    /// <summary>Fired when a connection is closed.</summary>
    [Description("Fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;
    /// <summary>Fired when an end-element tag is encountered.</summary>
    [Description("Fired when an end-element tag is encountered.")]
    public event OnEndElementHandler OnEndElement;
    /// <summary>Fired when leaving the scope of a namespace declaration.</summary>
    [Description("Fired when leaving the scope of a namespace declaration.")]
    public event OnEndPrefixMappingHandler OnEndPrefixMapping;
    /// <summary>Information about errors during data delivery.</summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    /// <summary>Fired every time an entity needs to be evaluated.</summary>
    [Description("Fired every time an entity needs to be evaluated.")]
    public event OnEvalEntityHandler OnEvalEntity;
    /// <summary>Fired every time a header line comes in.</summary>
    [Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    /// <summary>Fired when a section of ignorable whitespace is encountered.</summary>
    [Description("Fired when a section of ignorable whitespace is encountered.")]
    public event OnIgnorableWhitespaceHandler OnIgnorableWhitespace;
    /// <summary>Fired when a meta section is encountered.</summary>
    [Description("Fired when a meta section is encountered.")]
    public event OnMetaHandler OnMeta;
    /// <summary>Fired when a processing instruction section is encountered.</summary>
    [Description("Fired when a processing instruction section is encountered.")]
    public event OnPIHandler OnPI;
    /// <summary>Fired when a redirection is received from the server.</summary>
    [Description("Fired when a redirection is received from the server.")]
    public event OnRedirectHandler OnRedirect;
    /// <summary>Fired for every cookie set by the server.</summary>
    [Description("Fired for every cookie set by the server.")]
    public event OnSetCookieHandler OnSetCookie;
    /// <summary>Fired when a special section is encountered.</summary>
    [Description("Fired when a special section is encountered.")]
    public event OnSpecialSectionHandler OnSpecialSection;
    /// <summary>Fired after the server presents its certificate to the client.</summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    /// <summary>Shows the progress of the secure connection.</summary>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    /// <summary>Fired when a begin-element tag is encountered in the document.</summary>
    [Description("Fired when a begin-element tag is encountered in the document.")]
    public event OnStartElementHandler OnStartElement;
    /// <summary>Fired when entering the scope of a namespace declaration.</summary>
    [Description("Fired when entering the scope of a namespace declaration.")]
    public event OnStartPrefixMappingHandler OnStartPrefixMapping;
    /// <summary>Fired when the HTTP status line is received from the server.</summary>
    [Description("Fired when the HTTP status line is received from the server.")]
    public event OnStatusHandler OnStatus;
    /// <summary>Fired for plain text segments of the input stream.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireCharacters(byte[] text) {
      // With no subscribers it returns before reading the engine charset or allocating args. The
      // raw bytes are stored as given, without copying, next to the engine's current charset.
      if (OnCharacters != null) {
        ShiprequestCharactersEventArgs e = new ShiprequestCharactersEventArgs();
        e.Charset = obj.GetCharset();
        e._TextB = text;
        // A subscriber's exception is caught here and does not reach the caller of this method
        // directly.
        try {
          OnCharacters(this, e);
        }
        catch (System.Exception ex) {
          // The exception is wrapped as an EngineException with code -1 and the text "External
          // application error: " followed by the original message. OnError subscribers get that
          // code and description, with Charset left unset on their args. The wrapped exception
          // then goes to the engine through ReportEventError. An exception thrown by an OnError
          // handler at this point is not caught, and ReportEventError is then skipped.
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a comment section is encountered.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireComment(string text) {
      // Uses the same subscriber check, charset stamp and error routing as FireCharacters, but
      // passes the text as a string instead of bytes.
      if (OnComment != null) {
        ShiprequestCommentEventArgs e = new ShiprequestCommentEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnComment(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired immediately after a connection completes (or fails).</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, string description) {
      // The status code and description are passed through unchanged. Their meaning comes from the
      // engine that calls this method.
      if (OnConnected != null) {
        ShiprequestConnectedEventArgs e = new ShiprequestConnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnected(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired to indicate changes in connection state.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      // Carries the connection event text together with a status code and description, using the
      // same error routing as FireCharacters.
      if (OnConnectionStatus != null) {
        ShiprequestConnectionStatusEventArgs e = new ShiprequestConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnConnectionStatus(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a connection is closed.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, string description) {
      // Mirrors FireConnected with the same two values, for the moment the engine reports the
      // connection closed.
      if (OnDisconnected != null) {
        ShiprequestDisconnectedEventArgs e = new ShiprequestDisconnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnDisconnected(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when an end-element tag is encountered.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndElement(string nameSpace, string element, string QName, bool isEmpty) {
      // Passes the namespace, local name, qualified name and isEmpty flag straight into the args;
      // nothing is computed here.
      if (OnEndElement != null) {
        ShiprequestEndElementEventArgs e = new ShiprequestEndElementEventArgs();
        e.Charset = obj.GetCharset();
        e._Namespace = nameSpace;
        e._Element = element;
        e._QName = QName;
        e._IsEmpty = isEmpty;
        try {
          OnEndElement(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when leaving the scope of a namespace declaration.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndPrefixMapping(string prefix) {
      // Only the prefix is passed. Error handling matches FireCharacters.
      if (OnEndPrefixMapping != null) {
        ShiprequestEndPrefixMappingEventArgs e = new ShiprequestEndPrefixMappingEventArgs();
        e.Charset = obj.GetCharset();
        e._Prefix = prefix;
        try {
          OnEndPrefixMapping(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Information about errors during data delivery.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // Unlike the other Fire methods, a failure in an OnError handler is not sent back to
      // OnError, which avoids calling the same handler again. It goes straight to
      // ReportEventError.
      if (OnError != null) {
        ShiprequestErrorEventArgs e = new ShiprequestErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired every time an entity needs to be evaluated.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEvalEntity(string entity, string[] value) {
      // value is a one-element array used as an in/out slot. value[0] seeds e.Value, and the line
      // after the try block copies whatever a handler left there back into value[0]. That happens
      // even when the handler threw. With no subscribers, value[0] is left untouched. An empty
      // array would throw IndexOutOfRangeException.
      if (OnEvalEntity != null) {
        ShiprequestEvalEntityEventArgs e = new ShiprequestEvalEntityEventArgs();
        e.Charset = obj.GetCharset();
        e._Entity = entity;
        e._Value = value[0];
        try {
          OnEvalEntity(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
        // This write-back returns the handler's replacement text to the engine. If no handler
        // changed e._Value, the original value is written back unchanged.
        value[0] = e._Value;
      }
    }
    /// <summary>Fired every time a header line comes in.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      // Each header line arrives as a separate field and value pair; nothing is split or joined
      // here.
      if (OnHeader != null) {
        ShiprequestHeaderEventArgs e = new ShiprequestHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          OnHeader(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a section of ignorable whitespace is encountered.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireIgnorableWhitespace(string text) {
      // Same pattern as FireComment, for whitespace text.
      if (OnIgnorableWhitespace != null) {
        ShiprequestIgnorableWhitespaceEventArgs e = new ShiprequestIgnorableWhitespaceEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnIgnorableWhitespace(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a meta section is encountered.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMeta(string text) {
      // Same pattern as FireComment, for meta section text.
      if (OnMeta != null) {
        ShiprequestMetaEventArgs e = new ShiprequestMetaEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnMeta(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a processing instruction section is encountered.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePI(string text) {
      // Same pattern as FireComment, for processing-instruction text.
      if (OnPI != null) {
        ShiprequestPIEventArgs e = new ShiprequestPIEventArgs();
        e.Charset = obj.GetCharset();
        e._Text = text;
        try {
          OnPI(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a redirection is received from the server.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireRedirect(string location, bool[] accept) {
      // accept works like FireEvalEntity's value array. accept[0] seeds e.Accept, and the
      // handler's final choice is copied back below, so a handler can change the engine's decision
      // on this redirect. With no subscribers, accept[0] keeps the engine's own value.
      if (OnRedirect != null) {
        ShiprequestRedirectEventArgs e = new ShiprequestRedirectEventArgs();
        e.Charset = obj.GetCharset();
        e._Location = location;
        e._Accept = accept[0];
        try {
          OnRedirect(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
        // Copied back after the try block, so a handler that set Accept and then threw still has
        // its choice applied.
        accept[0] = e._Accept;
      }
    }
    /// <summary>Fired for every cookie set by the server.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
      // All six cookie attributes are copied as received, including the secure flag; none are
      // parsed or validated here.
      if (OnSetCookie != null) {
        ShiprequestSetCookieEventArgs e = new ShiprequestSetCookieEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Value = value;
        e._Expires = expires;
        e._Domain = domain;
        e._Path = path;
        e._Secure = secure;
        try {
          OnSetCookie(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a special section is encountered.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSpecialSection(string sectionId, string text) {
      // The section id and its text are passed together. Error routing matches FireCharacters.
      if (OnSpecialSection != null) {
        ShiprequestSpecialSectionEventArgs e = new ShiprequestSpecialSectionEventArgs();
        e.Charset = obj.GetCharset();
        e._SectionId = sectionId;
        e._Text = text;
        try {
          OnSpecialSection(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired after the server presents its certificate to the client.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      // The certificate bytes are stored by reference, and accept[0] is an in/out slot as in
      // FireRedirect. Whatever e.Accept holds after the handlers run, even after an exception, is
      // written back for the engine to act on.
      if (OnSSLServerAuthentication != null) {
        ShiprequestSSLServerAuthenticationEventArgs e = new ShiprequestSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          OnSSLServerAuthentication(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
        accept[0] = e._Accept;
      }
    }
    /// <summary>Shows the progress of the secure connection.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      // Only the progress message is passed on.
      if (OnSSLStatus != null) {
        ShiprequestSSLStatusEventArgs e = new ShiprequestSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          OnSSLStatus(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when a begin-element tag is encountered in the document.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartElement(string nameSpace, string element, string QName, bool isEmpty) {
      // Mirrors FireEndElement field for field.
      if (OnStartElement != null) {
        ShiprequestStartElementEventArgs e = new ShiprequestStartElementEventArgs();
        e.Charset = obj.GetCharset();
        e._Namespace = nameSpace;
        e._Element = element;
        e._QName = QName;
        e._IsEmpty = isEmpty;
        try {
          OnStartElement(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when entering the scope of a namespace declaration.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartPrefixMapping(string prefix, string URI) {
      // Passes the prefix and the namespace URI it is bound to.
      if (OnStartPrefixMapping != null) {
        ShiprequestStartPrefixMappingEventArgs e = new ShiprequestStartPrefixMappingEventArgs();
        e.Charset = obj.GetCharset();
        e._Prefix = prefix;
        e._URI = URI;
        try {
          OnStartPrefixMapping(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    /// <summary>Fired when the HTTP status line is received from the server.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStatus(string HTTPVersion, int statusCode, string description) {
      // The HTTP version, status code and reason text are passed separately rather than as one
      // line.
      if (OnStatus != null) {
        ShiprequestStatusEventArgs e = new ShiprequestStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._HTTPVersion = HTTPVersion;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          OnStatus(this, e);
        }
        catch (System.Exception ex) {
          MimeCore.EngineException exception = new MimeCore.EngineException(ex, -1, "External application error: " + ex.Message);
          if(OnError != null) {
            ShiprequestErrorEventArgs ex2 = new ShiprequestErrorEventArgs();
            ex2._ErrorCode = exception.GetCode();
            ex2._Description = exception.GetDescription();
            OnError(this, ex2);
          }
          obj.ReportEventError(exception);
        }
      }
    }
    #endregion
    #region Properties
    [Category("ShipRequest")]
    [Description("A set of properties related to firewall access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Firewall Firewall {
      // Each read wraps the engine's firewall data in a new Firewall object, or returns null if
      // the engine has none. EngineException becomes InShipShiprequestException.
      get {
        try {
          MimeCore.FirewallData ret = obj.GetFirewall();
          return ret == null ? null : new Firewall(ret);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // Unwrap hands the engine the data behind the wrapper, and a null value is passed as
          // null.
          obj.SetFirewall(value == null ? null : value.Unwrap());
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    /// <summary>
    /// A designer serialization hook found by its name. It reads Firewall through the engine and
    /// asks for serialization only when the engine reports firewall data.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return !(this.Firewall == null);
    }
    [Category("ShipRequest")]
    [Description("A collection of namespaces in the current stack.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public XMLNamespaceList Namespaces {
      // Like the other collection properties, it builds a new list object on each read and wraps
      // errors in the general InShipException rather than InShipShiprequestException.
      get {
        try {
          return new XMLNamespaceList(obj.GetHttpVersion(), true);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("Parameters to be sent in the request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public ShipParamList Parameters {
      get {
        try {
          // This list is constructed with false as its second argument, while the other collection
          // properties in this class pass true.
          return new ShipParamList(obj.ThrowOnError(), false);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("Collection of headers returned from the last request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public HeaderList ParsedHeaders {
      get {
        try {
          // obj is cast to MimeCore.HttpConnection here. If the engine were not of that type, the
          // cast would throw InvalidCastException, which is not converted.
          return new HeaderList(((MimeCore.HttpConnection)obj).GetResponseHeaders(), true);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("A set of properties related to proxy access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Proxy Proxy {
      // Same wrapping as Firewall: a new Proxy per read, or null if the engine holds no proxy
      // settings.
      get {
        try {
          MimeCore.ProxyEntry ret = obj.GetProxySettings();
          return ret == null ? null : new Proxy(ret);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // A null value is forwarded as null rather than being ignored.
          obj.SetProxySettings(value == null ? null : value.Unwrap());
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return !(this.Proxy == null);
    }
    [Category("ShipRequest")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Certificate SSLAcceptServerCert {
      // Same get and set wrapping as Firewall, using the engine's accepted-server-certificate
      // slot.
      get {
        try {
          MimeCore.CertificateData ret = obj.GetSslAcceptServerCert();
          return ret == null ? null : new Certificate(ret);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetSslAcceptServerCert(value == null ? null : value.Unwrap());
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      // Asks for serialization only while an accepted server certificate is set.
      return !(SSLAcceptServerCert == null);
    }
    [Category("ShipRequest")]
    [Description("The certificate to be used during SSL negotiation.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Certificate SSLCert {
      get {
        try {
          // Same get and set wrapping as Firewall, using the engine's client certificate slot.
          MimeCore.CertificateData ret = obj.GetSslCert();
          return ret == null ? null : new Certificate(ret);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetSslCert(value == null ? null : value.Unwrap());
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return !(SSLCert == null);
    }
    [Category("ShipRequest")]
    [Description("The server certificate for the last established connection.")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Certificate SSLServerCert {
      get {
        try {
          // Read-only. The value is a new wrapper over whatever certificate the engine kept from
          // its last connection.
          MimeCore.CertificateData ret = obj.GetSslServerCert();
          return ret == null ? null : new Certificate(ret);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      // Always returns false, so a designer never writes the last connection's server certificate
      // into markup.
      return false;
    }
    [Category("ShipRequest")]
    [Description("A collection of attributes of the current element.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public XMLAttributeList XAttributes {
      get {
        try {
          return new XMLAttributeList(obj.GetAttributeList(), true);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("Collection of child elements of the current element.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public XMLElementList XChildren {
      get {
        try {
          return new XMLElementList(obj.GetFollowRedirects(), true);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("When True, an internal object model of the XML document is created.")]
    [DefaultValue(true)]
    [Browsable(true)]
    public bool BuildDOM {
      get {
        try {
          return obj.GetUsePlatformClient();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // Sets the engine's DOM-building switch, which the constructor initializes to true.
          obj.SetBuildDom(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("Shows whether the component is connected.")]
    [DefaultValue(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public bool Connected {
      get {
        try {
          return obj.GetConnected();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetConnected(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("Content type for posts and puts.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string ContentType {
      get {
        try {
          return obj.GetContentType();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetContentType(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("Determines what happens when the server issues a redirect.")]
    [DefaultValue(ShiprequestFollowRedirects.frNever)]
    [Browsable(true)]
    public ShiprequestFollowRedirects FollowRedirects {
      get {
        try {
          // The engine stores the setting as an int and it is cast to the enum here. An int with
          // no matching enum member comes back as an undefined enum value without any error.
          return (ShiprequestFollowRedirects) ((MimeCore.HttpConnection)obj).GetFollowRedirects();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // The enum is passed to the engine as its underlying int.
          obj.SetFollowRedirects((int)value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The HTTP method used for the request.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string HTTPMethod {
      get {
        try {
          return ((MimeCore.HttpConnection)obj).GetOverrideUrl();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetOverrideUrl(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The current status of the component.")]
    [ReadOnly(true)]
    [DefaultValue(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The path to a local file for downloading.  If the file exists, it is overwritten.")]
    [DefaultValue("")]
    [Browsable(true)]
    public string LocalFile {
      get {
        try {
          // The constructor initializes this to "", matching DefaultValue.
          return ((MimeCore.TransportBase)obj).GetLocalFile();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          ((MimeCore.TransportBase)obj).SetLocalFile(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("Other headers as determined by the user (optional).")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string OtherHeaders {
      get {
        try {
          return obj.GetOtherHeaders();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetOtherHeaders(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The data to post with the URL if the POST method is used.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte[] PostDataB {
      get {
        try {
          // Returns whatever array the engine gives back; no copy is made here.
          return obj.GetPostData();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // Clones the array, so later changes by the caller to their own array do not reach the
          // engine. null is passed through as null.
          obj.SetPostData(value == null ? null : (byte[])value.Clone());
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The data to post with the URL if the POST method is used.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string PostData {
      get {
        try {
          // A text view of the same buffer that PostDataB uses, decoded with the engine's charset
          // at read time. If the charset changes between a set and a get, the text read back can
          // differ from the text stored.
          return MimeCore.TextDecoder.Decode(obj.GetPostData(), obj.GetCharset());
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // Encodes with the engine's current charset before storing, so text and byte writes
          // replace the same post data.
          obj.SetPostData(MimeCore.TextDecoder.Encode(value, obj.GetCharset()));
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    /// <summary>
    /// Stores only part of value. For example, offset 2 and length 3 on a 10-byte array post bytes
    /// 2, 3 and 4. Bounds checks are left to TextHelper.CopyRange.
    /// </summary>
    public void SetPostData(byte[] value, int offset, int length) {
      try {
        obj.SetPostData(MimeCore.TextHelper.CopyRange(value, offset, length));
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    [Category("ShipRequest")]
    [Description("The first line of the last server response.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string StatusLine {
      get {
        try {
          return obj.GetStatusLine();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    [Browsable(true)]
    public int Timeout {
      get {
        try {
          // Reads through the ITimeoutSettings interface, while the setter calls obj directly. The
          // constructor starts the value at 60, matching DefaultValue.
          return ((MimeCore.ITimeoutSettings)obj).GetTimeout();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The contents of the last response from the server.")]
    [ReadOnly(true)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte[] TransferredDataB {
      get {
        try {
          // The raw bytes of the last response, returned from the engine without a copy.
          return ((MimeCore.HttpConnection)obj).GetTransferredData();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The contents of the last response from the server.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string TransferredData {
      get {
        try {
          // Decodes the same bytes as TransferredDataB on every read, using the engine's current
          // charset.
          return MimeCore.TextDecoder.Decode(((MimeCore.HttpConnection)obj).GetTransferredData(), obj.GetCharset());
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The maximum of bytes of data to be transferred.")]
    [DefaultValue(0L)]
    [Browsable(true)]
    public long TransferredDataLimit {
      get {
        try {
          // The constructor starts this at 0, matching DefaultValue(0L).
          return ((MimeCore.HttpConnection)obj).GetTransferredDataLimit();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetTransferredDataLimit(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("The full set of headers as received from the server.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string TransferredHeaders {
      get {
        try {
          return ((MimeCore.HttpConnection)obj).GetTransferredHeaders();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("When True, the parser checks that the document consists of well-formed XML.")]
    [DefaultValue(true)]
    [Browsable(true)]
    public bool Validate {
      get {
        try {
          return ((MimeCore.FilingSession)obj).IsXmlMode();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          obj.SetValidate(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("XPath")]
    [Description("The name of the current element.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public string XElement {
      get {
        try {
          return obj.GetTransferredDataLimit();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("ShipRequest")]
    [Description("An XPath to check the server response for errors.")]
    [DefaultValue("")]
    [Browsable(true)]
    public string XErrorPath {
      get {
        try {
          return obj.PendingToken();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // Stored on the engine as a string. The constructor initializes it to "".
          obj.SetPendingToken(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("XPath")]
    [Description("The namespace of the current element.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public string XNamespace {
      get {
        try {
          return obj.GetResponseHeaders();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("XPath")]
    [Description("The parent of the current element.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public string XParent {
      get {
        try {
          return obj.GetOverrideUrl();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("XPath")]
    [Description("Provides a way to point to a specific element in the response.")]
    [DefaultValue("")]
    [Browsable(true)]
    public string XPath {
      get {
        try {
          return obj.GetTransferredData();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
      set {
        try {
          // Stored through SetCurrentPath, which the constructor initializes to "".
          obj.SetCurrentPath(value);
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("XPath")]
    [Description("The prefix of the current element.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public string XPrefix {
      get {
        try {
          return obj.GetTransferredHeaders();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("XPath")]
    [Description("A snapshot of the current element in the document.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public string XSubTree {
      get {
        try {
          return obj.ClearUploadLog();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    [Category("XPath")]
    [Description("The text of the current element.")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public string XText {
      get {
        try {
          return obj.GetSelectedText();
        }
        catch (MimeCore.EngineException ex) {
          throw new InShipShiprequestException(ex);
        }
      }
    }
    #endregion
    #region Methods
    /// <summary>Adds a new parameter for the protocol used.</summary>
    public void AddParameter(string paramName, string paramValue) {
      // A license gate repeated at the top of each method in this region. Until rtk_pass is true,
      // the runtime key is validated, and the flag is set only if that call returns normally. A
      // failing call leaves the flag false, so the next call tries again.
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        obj.AddResponseHeader(paramName, paramValue);
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Extracts the value of a given attribute.</summary>
    public string Attr(string attrName) {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        return ((MimeCore.FilingSession)obj).GetText(attrName);
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Decodes Base64-encoded data.</summary>
    public byte[] Base64Decode(string encodedData) {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        return obj.GetText(encodedData);
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Sets or retrieves a configuration setting.</summary>
    public string Config(string configurationString) {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      // An exact, case-sensitive match on "NodeID" is answered by ConfigDefaults without reaching
      // the engine, but only after the license gate. Every other string goes to the engine's
      // Config, and its result is returned.
      if (configurationString == "NodeID") {
        return MimeCore.ConfigDefaults.GetNodeId();
      }
      try {
        return obj.Config(configurationString);
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Processes pending events.</summary>
    public void DoEvents() {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        ((MimeCore.ITimeoutSettings)obj).DoEvents();
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Requests a resource from the server via HTTP GET.</summary>
    public void Get(string URL) {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        // The URL is passed to the engine unchanged. Engine errors surface as
        // InShipShiprequestException.
        obj.Get(URL);
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Interrupts the current action.</summary>
    public void Interrupt() {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        // Forwards to the engine's Abort, behind the same license gate.
        obj.Abort();
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Resets the component to its initial state.</summary>
    public void Reset() {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        // Resets only the engine. rtk, rtk_pass and lob are left as they are, so licensing does
        // not need to happen again.
        obj.Initialize();
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    /// <summary>Submits an HTML form to the server using the POST method.</summary>
    public void SubmitTo(string URL) {
      if (!rtk_pass) {
        MimeCore.LicenseHelper.ValidateRuntimeKey(50, typeof(Shiprequest), rtk);
        rtk_pass = true;
      }
      try {
        // Hands the URL to the engine. Any EngineException is converted as in the other methods.
        obj.ProcessResponse(URL);
      }
      catch (MimeCore.EngineException ex) {
        throw new InShipShiprequestException(ex);
      }
    }
    #endregion
    #endregion
  }
}
