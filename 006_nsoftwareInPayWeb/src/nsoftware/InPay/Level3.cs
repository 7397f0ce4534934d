/*
 * Wraps a PaymentGateway.Level3Payload engine object in an ASP.NET control for Level 3 line-item
 * data. It uses the same constructor licensing paths, rtk_pass first-use registration, OnError
 * raising and exception wrapping as the Level2 control, with id 22 for every license call.
 * LineItems exposes the engine's items as an EPLineItemList, and GetAggregate returns
 * obj.BuildXml(). Unlike Level2, the constructor sets no initial values on obj. Level3ExtraValues
 * is the LicenseProvider LicenseManager.Validate consults for this control, and
 * AboutLevel3TypeEditor backs the About property in designers.
 */
using System;

namespace nsoftware.InPay {

/// <summary>
///   The exception that is thrown when an InPay Level3 error occurs.
/// </summary>
/// <remarks>
///   The InPayLevel3Exception type represents InPay Level3 exceptions. The InPayLevel3Exception is typically thrown when a property is set to an invalid value.
/// </remarks>
[System.Serializable]
public class InPayLevel3Exception : InPayException {
	
	public InPayLevel3Exception() : base() {
   }

   public InPayLevel3Exception(string msg) : base(msg) {
   }

   public InPayLevel3Exception(string msg, System.Exception e) : base(msg, e) {
   }

   protected InPayLevel3Exception(System.Runtime.Serialization.SerializationInfo info, 
      System.Runtime.Serialization.StreamingContext context) : base(info, context) {
   }

   [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
   public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, 
      System.Runtime.Serialization.StreamingContext context)
   {
      base.GetObjectData(info, context);
   }
	
	/// <summary>
	/// Used by the Level3 property and method wrappers that catch an EngineException; LineItems and
	/// SpecialFields wrap into the base InPayException instead.
	/// </summary>
	internal InPayLevel3Exception(PaymentGateway.EngineException e) : base(e) {
	}

} //end class InPayLevel3Exception

/// <summary>
///   The event arguments for the Level3 Error event.
/// </summary>
/// <remarks>
///   The event fires when an error occurs during data delivery.
/// </remarks>
public class Level3ErrorEventArgs : System.EventArgs {
  /// <summary>
  ///   The error code.
  /// </summary>
  public int ErrorCode { get { return _ErrorCode; } }

  /// <summary>
  ///   A description of the error.
  /// </summary>
  public string Description { get { return _Description; } }


	
	// Fields
	internal string Charset = null;
  /// <summary>
  /// FireError fills these after construction; the public properties only read them.
  /// </summary>
  internal int _ErrorCode = 0;
  internal string _Description = null;



  /// <summary>
  ///   Default constructor for Level3ErrorEventArgs
  /// </summary>

  public Level3ErrorEventArgs() : base() {}
} // Level3ErrorEventArgs

/// <summary>
///   Builds the Level 3 data aggregate (line items) for a card transaction.
/// </summary>
/// <remarks>
///   Fill LineItems, then call GetAggregate.
/// </remarks>
[ System.ComponentModel.DefaultEvent("OnError"),
  System.ComponentModel.LicenseProviderAttribute(typeof(Level3ExtraValues))]
public class Level3 : System.Web.UI.Control, PaymentGateway.ILevel3Component {
  // OBJECT FIELDS AND CONSTRUCTORS & LICENSING HANDLING

  private static object GetHttpContextBase() { 
    // Because this read sits in its own method, any failure in resolving or reading
    // HttpContext.Current occurs inside GetHttpContext's try block and becomes null there.
    return System.Web.HttpContext.Current; 
  }

  /// <summary>
  /// A null result, whether from no active request or from a thrown exception, makes the
  /// constructor skip its web-request license path.
  /// </summary>
  private static object GetHttpContext() { 
    try { 
      return GetHttpContextBase(); 
    } 
    catch { 
      return null; 
    } 
  }

	public delegate void OnErrorHandler(object sender, Level3ErrorEventArgs e);


  /// <summary>
  /// Holds the line items and settings behind every member. It stays null if its constructor throws
  /// an EngineException, which the constructor catches.
  /// </summary>
  private PaymentGateway.Level3Payload obj; // the native object
  private object syncObj;

  /// <summary>
  /// Filled from the constructor argument, from the RuntimeLicense setter (also called by
  /// Level3ExtraValues), or by the RuntimeLicense getter's LicenseKeyStore lookup.
  /// </summary>
  private string rtk; // Run-time license key.
  private System.ComponentModel.License lob; // license object

  public Level3() : this((System.ComponentModel.IContainer) null, (string) null) {
  }
  public Level3(string rtk) : this((System.ComponentModel.IContainer) null, rtk) {
  }
  public Level3(System.ComponentModel.IContainer container) : this(container, (string) null) {
  }

  /// <summary>
  /// Once true, the three public methods skip registering rtk; while false, the first of them to
  /// run registers it and sets the flag.
  /// </summary>
  private bool rtk_pass = false;

  public Level3(System.ComponentModel.IContainer container, string rtk) {
    if(container != null) {container.Add(this);}
    try {
      syncObj = new object();
      // Only the engine object is created here; no line items or fields are preset.
      obj = new PaymentGateway.Level3Payload(this, syncObj);
    } catch (PaymentGateway.EngineException e) {
    }
    // Same four license paths as Level2, in the same order. Only the last path keeps the license
    // in lob, and only it lets a Validate exception escape the constructor.
    if (PaymentGateway.LicenseChecker.IsLicensed()) {
      rtk_pass = true;
    }
    else if(rtk != null) {
      this.rtk = rtk;
      PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(22, typeof(Level3), rtk);
      rtk_pass = true;
    }
    else if (GetHttpContext() != null && 
    System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)
    {
      // Locking on the LicenseManager type serializes this block, and LockContext stops other code
      // from replacing CurrentContext until UnlockContext runs with the same key.
      lock (typeof(System.ComponentModel.LicenseManager))
      {
        System.ComponentModel.LicenseContext oldContext = System.ComponentModel.LicenseManager.CurrentContext;
        try
        {
          System.ComponentModel.LicenseManager.CurrentContext =  new PaymentGateway.LicenseContextImpl();
          System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
          System.ComponentModel.LicenseManager.Validate(typeof(Level3), this);
        }
        catch (Exception) {}
        finally
        {
          // The context must be unlocked before the saved one is restored, because CurrentContext
          // cannot change while it is locked.
          System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
          System.ComponentModel.LicenseManager.CurrentContext = oldContext;  
        }
      }
    }
    else
    {
      lob = System.ComponentModel.LicenseManager.Validate(typeof(Level3), this);
    }
  }

  private static readonly object licenseManagerLock = new object();


  /// <summary>
  /// The license is disposed at most once because lob is nulled; obj is disposed only if
  /// construction created it.
  /// </summary>
  private void MyDispose() {
    if(lob != null) { 
      lob.Dispose(); lob = null; }
    if(obj != null) 
      obj.Dispose();
  }

  // DESIGNER SUPPORT
	
  private const string aspxRenderTemplate = 
    "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;"
    +"background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow "
    +"buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

  [ System.ComponentModel.Category("Level3"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Runtime license key (derived automatically from the development license)."), 
    System.ComponentModel.Browsable(false),
    System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content) 
  ]
  public string RuntimeLicense 
  { 
    get {
      // A non-empty key is returned as is; otherwise LicenseKeyStore is asked under id 22 and the
      // answer, possibly null, is cached in rtk.
      if (rtk != null && rtk.Length > 0)
        return rtk;
      else
        try
        {
          int status = 0;
          rtk = (string)(PaymentGateway.LicenseKeyStore.GetRuntimeLicense(22, typeof(Level3), ref status));
        }
        catch (Exception) { }
	  return rtk == null ? "" : rtk;
    } 
    set { 
      // "" and null are ignored. "-" is stored and then immediately cleared, which is the only way
      // to set rtk back to null.
      if (value != null && value.Length > 0) 
        rtk = value;
      if (value == "-") 
        rtk = null;
    }
  }

  public override void Dispose() {
    try { MyDispose(); } finally { base.Dispose(); }
  }

  protected override void Render(System.Web.UI.HtmlTextWriter output) {
    // Nothing is rendered during a real request; the placeholder box appears only when
    // HttpContext.Current is null.
    if(System.Web.HttpContext.Current == null) // not ASPX
      output.Write(String.Format(aspxRenderTemplate, this, this.ID, "E-Payment Integrator V6 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>.")); 
  }

	// OBJECT PROPERTIES AND METHODS

  ///<summary>Information about the component. Click to visit the product web page.</summary>
  [ System.ComponentModel.DefaultValue("E-Payment Integrator V6 - www.vendor.example"),
    System.ComponentModel.Description("Information about the component. Click to visit the product web page."),
    System.ComponentModel.Editor(typeof(nsoftware.InPay.AboutLevel3TypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
    System.ComponentModel.ParenthesizePropertyName(true) 
  ]
  public string About {
    get { return "E-Payment Integrator V6 [Build 5512]"; }
    set { }
  }

  [ System.ComponentModel.Description("Information about errors during data delivery.") ]
	public event OnErrorHandler OnError;

	[ System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.") ,
    System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden),
    System.ComponentModel.Browsable(false)
	]
  public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); }	}

  [ System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] 
  public void FireError(int errorCode, string description) {
    // With no handler attached, no event args are built and obj.GetCharset is not called.
    if(OnError != null) {
      Level3ErrorEventArgs e = new Level3ErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;

      // A handler's exception is wrapped with code -1 and the "External application error: "
      // prefix, then passed to obj.RaiseError instead of propagating.
      try { OnError(this, e); }
      catch(Exception ex) {
        PaymentGateway.EngineException ibz = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
        obj.RaiseError(ibz);
      }
    }
  }


  ///<summary>A collection of line items to be included in the Level 3 addendum.</summary>
  [ System.ComponentModel.Category("Level3"),
    System.ComponentModel.Description("A collection of line items to be included in the Level 3 addendum."),
    System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content),
    System.ComponentModel.Browsable(true) 
  ]
  public EPLineItemList LineItems { 
    get{
      try {
        // Each read builds a new EPLineItemList over obj.GetItems(), so changes go through to the
        // engine's list rather than to a copy held here.
        return new EPLineItemList(obj.GetItems(), false);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayException(e);
      }
    } 
}




  ///<summary>A list of additional fields to send in the request.</summary>
  [ System.ComponentModel.Category("Level3"),
    System.ComponentModel.Description("A list of additional fields to send in the request."),
    System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content),
    System.ComponentModel.Browsable(false) 
  ]
  public EPSpecialFieldList SpecialFields { 
    get{
      try {
        // Each read wraps obj.GetLineItems() in a new EPSpecialFieldList; LineItems reads
        // obj.GetItems() instead.
        return new EPSpecialFieldList(obj.GetLineItems(), false);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayException(e);
      }
    } 
}


	/// <summary>
	///   Adds an additional field to send in the request.
	/// </summary>
  public void AddSpecialField(string name, string val) {
    if (!rtk_pass) {
      PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(22, typeof(Level3), rtk);
      rtk_pass = true;
    }

    try {
      // The name and value go to obj.SetLineItem; an EngineException surfaces as
      // InPayLevel3Exception.
      obj.SetLineItem(name, val);
    } catch (PaymentGateway.EngineException e) {
      throw new InPayLevel3Exception(e);
    }
    

  }

  /// <summary>
  ///   Set non-standard configuration settings.
  /// </summary>
  /// <remarks>
  ///   Config is a generic method available in every class. It is used to set seldom-used or
  /// advanced configuration settings.
  /// </remarks>
  public string Config(string configurationString) {
    // Registration runs before the NodeID check, so a NodeID query also settles the license on
    // first use.
    if (!rtk_pass) {
         PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(22, typeof(Level3), rtk);
         rtk_pass = true;
    }

    // The "NodeID" setting returns the identifier of this machine.
    if (configurationString == "NodeID") {
      // This string is answered locally and never passed to obj.Config.
      return PaymentGateway.NodeIdProvider.GetNodeId();
    }
    try {
      return obj.Config(configurationString);
    } catch (PaymentGateway.EngineException e) {
      throw new InPayLevel3Exception(e);
    }
  }


  /// <summary>
  ///   Returns the Level3 XML aggregate.
  /// </summary>
  /// <returns>Level 3 XML aggregate.</returns>
  public string GetAggregate() {
    if (!rtk_pass) {
      PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(22, typeof(Level3), rtk);
      rtk_pass = true;
    }

    try {
      // The XML is built from the engine's state at the time of the call.
      return obj.BuildXml();
    } catch (PaymentGateway.EngineException e) {
      throw new InPayLevel3Exception(e);
    }
  }

}

/// <summary>
/// Provider named by Level3's LicenseProviderAttribute; it follows the same steps as
/// Level2ExtraValues but uses id 22 and casts the instance to Level3.
/// </summary>
internal sealed class Level3ExtraValues : System.ComponentModel.LicenseProvider {
  public override System.ComponentModel.License
  GetLicense(System.ComponentModel.LicenseContext context, 
  System.Type type, object instance, bool allowExceptions) {
    int status = 0;
    PaymentGateway.ByteLicense license = null;
    string rtk;
    // A null context yields a null license, which LicenseManager.Validate turns into a
    // LicenseException.
    if (null == context) {
      return null;
    }
    if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
      rtk = null;
      try {
        // A SecurityException while reading the saved key is treated the same as having no key.
        rtk = context.GetSavedLicenseKey(type, null);
      }
      catch (System.Security.SecurityException) { /* ok */ }

      if (rtk != null) {
        // The key's default-code-page bytes plus a terminating zero byte form the license, and the
        // key is copied into the control's RuntimeLicense.
        license = new PaymentGateway.ByteLicense(System.Text.Encoding.Default.GetBytes(rtk + "\0"));
        Level3 comp = (Level3) instance;
        comp.RuntimeLicense = rtk;
      }

      if (license != null) {
        return license;
      }
    }
    // This is reached at design time or when no saved key exists; a key from LicenseKeyStore is
    // written into the context.
    if (license == null) {
      rtk = null;
      try {
        rtk = (string) (PaymentGateway.LicenseKeyStore.GetRuntimeLicense(22, type, ref status));
      } catch (Exception) { }

      if (rtk != null) {
        context.SetSavedLicenseKey(type, rtk);
      }
    }
    // On this path the returned license carries no key bytes, but it is never null.
    return new PaymentGateway.ByteLicense(null);
  }
}
} // end namespace

namespace nsoftware.InPay {

/// <summary>
///   Customized editor for this property's value.
///</summary>
[System.Runtime.InteropServices.ComVisible(false)]
public class AboutLevel3TypeEditor: PaymentGateway.TypeEditorBase {
  /// <summary>
  /// Defers to the base editor's EditAbout with 22, the same id the Level3 license calls use.
  /// </summary>
  public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
  { return EditAbout(22, context, provider, value); }
}
}
