/*
 * Hosts an ACH/XML conversion engine as an ASP.NET control. The constructor creates a
 * PaymentGateway.AchFileConverter in obj, passing itself as host and a fresh lock object, and
 * clears the engine's input, output and verify settings. Every property and method then forwards
 * to obj and rethrows EngineException as InPayAchconverterException. Licensing runs in the
 * constructor along one of four paths. Paths that leave rtk_pass false make the first public
 * method call register rtk with LicenseKeyStore. AchconverterExtraValues is the provider that
 * LicenseManager.Validate consults, and it can write a found key back into RuntimeLicense.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.InPay {
  /// <summary>
  /// The Achconverter class is used to convert between ACH and XML formatted files.
  
                
                
  /// </summary>
  [LicenseProvider(typeof(AchconverterExtraValues))]
  [DefaultEvent("OnError")]
  public class Achconverter : System.Web.UI.Control , PaymentGateway.IConverterHost {
    /// <summary>
    /// Kept apart from GetHttpContext so that an exception raised while reading HttpContext.Current
    /// can be caught there and turned into null.
    /// </summary>
    private static object GetHttpContextBase() {
      return System.Web.HttpContext.Current;
    }
    
    /// <summary>
    /// Returns null both when there is no current request and when reading the context throws, so
    /// the constructor treats either case as not running under a web request.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return GetHttpContextBase();
      }
      catch {
        return null;
      }
    }
    #region Object Lifetime

    /// <summary>
    /// Chains through the container overload with null and ends in the full constructor with no
    /// container and rtk null, so the license is resolved by one of the paths that take no key.
    /// </summary>
    public Achconverter() : this((System.ComponentModel.IContainer)null) {
    }
    public Achconverter(string rtk) : this((System.ComponentModel.IContainer) null, rtk) {
    }
    public Achconverter(System.ComponentModel.IContainer container) : this(container, null) { }
    /// <summary>
    /// False until a licensing path completes. Config, ConvertACH, ConvertXML, Reset,
    /// SetInputStream and SetOutputStream each register rtk with LicenseKeyStore and set this flag
    /// on their first call while it is still false.
    /// </summary>
    bool rtk_pass = false;
    public Achconverter(System.ComponentModel.IContainer container, string rtk) {
      // A supplied container takes ownership of the control, so disposing the container also
      // disposes the control.
      if (container != null) container.Add(this);

      try {
        syncObj = new Object();
        // The engine gets this control as its host and syncObj as its initial lock; the four
        // setters below give it an empty input file, input data and output file, and verify mode
        // 0.
        obj = new PaymentGateway.AchFileConverter(this, syncObj);
        obj.SetInputText("");
        obj.SetInputData("");
        obj.SetOutputText("");
        obj.SetVerifyMode(0);
      } catch (PaymentGateway.EngineException e) { }
      // Branch order matters: when LicenseChecker does not enforce, the check passes at once; an
      // explicit rtk is registered under id 73; a live web request at runtime validates through a
      // temporary license context; any other case calls Validate directly and keeps the returned
      // License in lob.
      if (!PaymentGateway.LicenseChecker.IsEnforced()) {
        rtk_pass = true;
      } else if (rtk != null) {
        this.rtk = rtk;
        PaymentGateway.LicenseKeyStore.SetRuntimeKey(73, typeof(Achconverter), rtk);
        rtk_pass=true;
      } else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        // LicenseManager.CurrentContext is process-wide, so the swap to LicenseContextImpl happens
        // under a lock on the LicenseManager type and is pinned with LockContext while Validate
        // runs. The License returned here is not kept and rtk_pass stays false, so the key is
        // registered on the first public method call.
        lock (typeof(System.ComponentModel.LicenseManager)) {
          System.ComponentModel.LicenseContext cc = System.ComponentModel.LicenseManager.CurrentContext;
          try {
            System.ComponentModel.LicenseManager.CurrentContext = new PaymentGateway.LicenseContextImpl();
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.Validate(typeof(Achconverter), this);
          } catch (Exception ex) {
          } finally {
            // Unlocking must come before restoring cc, because setting CurrentContext while the
            // context is locked throws InvalidOperationException.
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = cc;
          }
        }
      } else  {
        // LicenseManager.Validate throws LicenseException when no valid license is granted, which
        // aborts construction; the License it returns is disposed in MyDispose.
        lob = System.ComponentModel.LicenseManager.Validate(typeof(Achconverter), (object)this); 
      }
    }

    private void MyDispose() {
      // lob is nulled after disposal, so a second Dispose call does not dispose the License again.
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null) obj.Dispose();
    }

    /// <summary>
    /// Static so every instance hands the same key to LockContext and UnlockContext; UnlockContext
    /// only releases a lock taken with that same object.
    /// </summary>
    private static readonly Object licenseManagerLock = new Object();
    
    [Category("ACHConverter"), Browsable(false),DefaultValue(""),Description("Runtime license key (derived automatically from the development license).")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense { 
      get {
        // When rtk is null or empty, the getter asks LicenseKeyStore for a key under id 73 and
        // caches it in rtk. A failed lookup keeps rtk unchanged, and a null key is reported as an
        // empty string.
        if(rtk == null || rtk.Length <= 0) {
          try { 
      int rt=0; 
       rtk = PaymentGateway.LicenseKeyStore.GetRuntimeKey(73, typeof(Achconverter), ref rt);
					} catch (Exception ex) { }
          return rtk == null ? "" : rtk;
        } else {
          return rtk;
        }
      }
      set {
        // Null or empty values are ignored, so assigning "" does not clear the key. Assigning "-"
        // first stores "-", then the second check sets rtk to null, so the next get looks the key
        // up again.
        if(value != null && value.Length > 0)
				rtk = value;
        if(value == "-")
				rtk = null;
			}
    }


    public override void Dispose() {
      // MyDispose runs inside try so that base.Dispose still runs if releasing the license or the
      // engine throws.
      try {
        MyDispose();
      }
      finally {
        base.Dispose();
      }
    }


    #endregion

    #region Runtime Server Render
    /// <summary>
    /// Placeholders: {0} is the control's ToString text, {1} its ID and {2} the text passed in by
    /// Render.
    /// </summary>
    private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
    protected override void Render(System.Web.UI.HtmlTextWriter output) {
      if (System.Web.HttpContext.Current == null) {
        //only render in design mode (we haven't figured out how to test in the designer - see http://support.microsoft.com/kb/832903/de)
        //when not in design mode...
        //dont actually render anything in the control
        //if we did output.Write("blah"); it would appear in the html
        //EXCEPT when the app is compiled, the blah would not appear
        //for some reason this event fires when compiled but there is no context
        //so this check assures compiled apps dont show the design time strings
        //this is only a run time test because asp.net does not call this
        //routine at design time

        output.Write(string.Format(aspxRenderTemplate, this, ID, "E-Payment Integrator V6 from Vendor Software - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
      }
    }
    #endregion

    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("E-Payment Integrator V6 - www.vendor.example")]
    [ParenthesizePropertyName(true)]
    [Editor(typeof(AboutAchconverterTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public String About {
      // Returns a fixed string, and the setter discards any value, so designer assignments to
      // About have no effect.
      get { return "E-Payment Integrator V6 [Build 5512]"; }
      set { }
    }

    #region Events

    public delegate void OnErrorHandler(object sender, AchconverterErrorEventArgs e);

    /// <summary>
    /// Information about errors during data delivery.
    
    
    /// </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;


    #endregion

    #region Unmanaged Code

    /// <summary>
    /// Conversion engine behind every property and method; settings and results live there, not in
    /// this class.
    /// </summary>
    PaymentGateway.AchFileConverter obj;
    /// <summary>
    /// Lock object handed to the engine at construction; SyncRoot reads and writes go through the
    /// engine, not through this field.
    /// </summary>
    private object syncObj;
    private string rtk;
    /// <summary>
    /// Set only by the direct LicenseManager.Validate path in the constructor; the other paths
    /// leave it null.
    /// </summary>
    private System.ComponentModel.License lob;


    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    
    /// </summary>
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Object SyncRoot {
      // Both accessors forward to the engine, so the value read is whatever the engine holds,
      // starting with the syncObj given at construction.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }


    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // With no subscriber nothing happens. A handler's exception does not reach the caller: it is
      // wrapped in an EngineException with code -1 and reported to the engine. For example, a
      // handler throwing "bad" yields the message "External application error: bad".
      if(OnError != null) {
        AchconverterErrorEventArgs e = new AchconverterErrorEventArgs();
        // Charset is taken from the engine at the moment the error is raised.
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        
        try {
          OnError(this, e);
        }catch(Exception ex) {
          PaymentGateway.EngineException exx = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
          obj.ReportError(exx);
        }
      }
    }

    /// <summary>
    /// Total number of batches contained in the file.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Total number of batches contained in the file.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DefaultValue(0L)]
    public long FileBatchCount {
      get {
        try {
          // Like every member below, the value is read from the engine on each access, and an
          // EngineException is rethrown as InPayAchconverterException.
          return obj.GetBatchCount();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Total number of blocks in a file.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Total number of blocks in a file.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DefaultValue(0L)]
    public long FileBlockCount {
      get {
        try {
          // Reads the engine's file record count, which this property reports as the block count.
          return obj.GetFileRecordCount();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Total amount credited to the merchant's bank account.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Total amount credited to the merchant's bank account.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DefaultValue("0")]
    public string FileCreditTotal {
      get {
        try {
          // Credit and debit totals come back as strings, and the engine's text is returned as is;
          // the default is "0".
          return obj.GetFileCreditTotal();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Total amount debited from the merchant's bank account.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Total amount debited from the merchant's bank account.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DefaultValue("0")]
    public string FileDebitTotal {
      get {
        try {
          return obj.GetFileDebitTotal();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Total number of entries in a file.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Total number of entries in a file.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DefaultValue(0)]
    public int FileEntryCount {
      get {
        try {
          return obj.GetFileEntryCount();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Hash of the routing numbers from each detail record in the file.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Hash of the routing numbers from each detail record in the file.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DefaultValue("0")]
    public string FileEntryHash {
      get {
        try {
          return obj.GetFileEntryHash();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Specifies the file to read data from when calling ConvertXML or ConvertACH .
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Specifies the file to read data from when calling ConvertXML or ConvertACH .")]
    [Browsable(true)]
    [DefaultValue("")]
    public string InputFile {
      // The file path and the in-memory input are two separate engine values, InputText and
      // InputData, each set to "" by the constructor.
      get {
        try {
          return obj.GetInputText();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
      set {
        try {
          obj.SetInputText(value);
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Data in memory to read from when calling ConvertXML or ConvertACH .
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Data in memory to read from when calling ConvertXML or ConvertACH .")]
    [Browsable(true)]
    [DefaultValue("")]
    public string InputString {
      get {
        try {
          return obj.GetInputData();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
      set {
        try {
          obj.SetInputData(value);
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Specifies the file data is written to when calling ConvertXML or ConvertACH .
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Specifies the file data is written to when calling ConvertXML or ConvertACH .")]
    [Browsable(true)]
    [DefaultValue("")]
    public string OutputFile {
      // Maps to the engine's OutputText, which the constructor sets to ""; OutputString reads a
      // separate engine value.
      get {
        try {
          return obj.GetOutputText();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
      set {
        try {
          obj.SetOutputText(value);
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Contains the results from ConvertXML or ConvertACH .
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Contains the results from ConvertXML or ConvertACH .")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DefaultValue("")]
    public string OutputString {
      get {
        try {
          // Read from the engine's encoded output, which is separate from the OutputFile path.
          return obj.GetOutputEncoded();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Returns the XSD Schema used to create XML from ACH files.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Returns the XSD Schema used to create XML from ACH files.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [ReadOnly(true)]
    [DefaultValue("")]
    public string Schema {
      get {
        try {
          return obj.GetXmlSchema();
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }

    /// <summary>
    /// Determines how the totals in the Batch and File control records are validated.
    
    /// </summary>
    [Category("ACHConverter")]
    [Description("Determines how the totals in the Batch and File control records are validated.")]
    [Browsable(true)]
    [DefaultValue(AchconverterVerifyModes.vmValidateTotals)]
    public AchconverterVerifyModes VerifyMode {
      get {
        try {
          // The engine's integer is cast straight to the enum with no range check, and the setter
          // sends the enum's integer back, so both sides must use the same numbering.
          return((AchconverterVerifyModes)obj.GetVerifyMode());
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
      set {
        try {
          obj.SetVerifyMode((int)value);
        }
        catch (PaymentGateway.EngineException ex) {
         throw new InPayAchconverterException(ex);
        }
      }
    }



    /// <summary>
    /// Sets or retrieves configuration settings for the component.
    
    /// </summary>
    public String Config(String configurationString) {
      // Registers rtk, possibly still null, with LicenseKeyStore under id 73 if no constructor
      // path did; the same guard opens each public method that follows.
      if (!rtk_pass) {
        PaymentGateway.LicenseKeyStore.SetRuntimeKey(73, typeof(Achconverter), rtk);
        rtk_pass = true;
      }
      // The exact, case-sensitive string "NodeID" is answered from NodeIdProvider without reaching
      // the engine; every other setting goes to obj.Config.
      if (configurationString == "NodeID") { return PaymentGateway.NodeIdProvider.GetNodeId(); }
      try {
        return obj.Config(configurationString);
      }
      catch (PaymentGateway.EngineException ex) {
       throw new InPayAchconverterException(ex);
      }
    }

    /// <summary>
    /// Converts an XML file to ACH format.
    
    /// </summary>
    public void ConvertACH() {
      if (!rtk_pass) {
        PaymentGateway.LicenseKeyStore.SetRuntimeKey(73, typeof(Achconverter), rtk);
        rtk_pass = true;
      }
      try {
        // ConvertACH maps to the engine's ConvertStreams, while ConvertXML below maps to
        // ParseIntoWriter.
        obj.ConvertStreams();
      }
      catch (PaymentGateway.EngineException ex) {
       throw new InPayAchconverterException(ex);
      }
    }

    /// <summary>
    /// Converts an ACH file to XML format.
    
    /// </summary>
    public void ConvertXML() {
      if (!rtk_pass) {
        PaymentGateway.LicenseKeyStore.SetRuntimeKey(73, typeof(Achconverter), rtk);
        rtk_pass = true;
      }
      try {
        obj.ParseIntoWriter();
      }
      catch (PaymentGateway.EngineException ex) {
       throw new InPayAchconverterException(ex);
      }
    }

    /// <summary>
    /// Clears output properties and data buffers.
    
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        PaymentGateway.LicenseKeyStore.SetRuntimeKey(73, typeof(Achconverter), rtk);
        rtk_pass = true;
      }
      try {
        // Delegates to the engine's Reset; this class holds no conversion state of its own to
        // clear.
        obj.Reset();
      }
      catch (PaymentGateway.EngineException ex) {
       throw new InPayAchconverterException(ex);
      }
    }

    /// <summary>
    /// Specifies input stream to read message from when calling Convert.
    
    /// </summary>
    public void SetInputStream(System.IO.Stream inputStream) {
      if (!rtk_pass) {
        PaymentGateway.LicenseKeyStore.SetRuntimeKey(73, typeof(Achconverter), rtk);
        rtk_pass = true;
      }
      try {
        // The stream is handed to the engine as given; this method neither opens nor closes it.
        obj.SetInputStream(inputStream);
      }
      catch (PaymentGateway.EngineException ex) {
       throw new InPayAchconverterException(ex);
      }
    }

    /// <summary>
    /// Specifies output stream to write message to when calling Convert.
    
    /// </summary>
    public void SetOutputStream(System.IO.Stream outputStream) {
      if (!rtk_pass) {
        PaymentGateway.LicenseKeyStore.SetRuntimeKey(73, typeof(Achconverter), rtk);
        rtk_pass = true;
      }
      try {
        obj.SetOutputStream(outputStream);
      }
      catch (PaymentGateway.EngineException ex) {
       throw new InPayAchconverterException(ex);
      }
    }



    #endregion
  }


  /// <summary>
  /// Named by the LicenseProvider attribute on Achconverter, so LicenseManager.Validate calls
  /// GetLicense with the control as instance.
  /// </summary>
  sealed class AchconverterExtraValues : LicenseProvider
  {

    public override License GetLicense(System.ComponentModel.LicenseContext context, System.Type type, Object instance, bool allowExceptions)
    {
      int msgref = 0; PaymentGateway.ByteLicense nv = null;
      // Without a context no license is granted, and LicenseManager.Validate then throws
      // LicenseException.
      if (null == context) return null;
      if (context.UsageMode == LicenseUsageMode.Runtime)
      {
        string rtk = null;
        try
        {
          // A SecurityException while reading the saved key is treated as no key.
          rtk = context.GetSavedLicenseKey(type, null);
        }
        catch (System.Security.SecurityException)
        {
        }
        if (rtk != null)
        {
          // The key text plus a trailing NUL is encoded with Encoding.Default, so key "ABC"
          // becomes the four bytes of "ABC\0".
          nv = new PaymentGateway.ByteLicense(System.Text.Encoding.Default.GetBytes(rtk + '\0'));
          // instance must be an Achconverter; the found key is also copied into its
          // RuntimeLicense.
          Achconverter control = (Achconverter)instance;
          control.RuntimeLicense = rtk;
        }
        if (nv != null)
        {
          return nv;
        }
      }
      // Reached at design time, or at runtime when no saved key exists. In both cases the key
      // store is asked under id 73, and any key found is saved into the context for later
      // GetSavedLicenseKey calls.
      if (nv == null) {
        string key=null;
        try {
          key = PaymentGateway.LicenseKeyStore.GetRuntimeKey(73, type, ref msgref);
        } catch (System.Exception) {}
        if (key!=null) {
          context.SetSavedLicenseKey(type, key);
        }
      }
      // A non-null ByteLicense with no bytes is returned, so Validate succeeds even when no key
      // was found.
      return new PaymentGateway.ByteLicense(null);
    }
  }

  ///<summary>A System.Drawing.Design.UITypeEditor for design time editing of the About property.</summary>
  [ComVisible(false)]
  public class AboutAchconverterTypeEditor : PaymentGateway.TypeEditorBase
  {
    /// <summary>
    /// Delegates to the shared base editor, passing the same id 73 used by the key-store calls.
    /// </summary>
    public override Object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, Object value)
    {
      return EditAbout(73, context, provider, value);
    }
  }

}
