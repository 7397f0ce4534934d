/*
 * Wraps a PaymentGateway.Level2Data engine object in an ASP.NET control that holds Level 2
 * transaction values (duty, freight, tax, purchase order, ship-from and ship-to zip, and
 * tax-exempt status) and serializes them with GetAggregate. Each property accessor forwards to obj
 * and rethrows EngineException as InPayLevel2Exception. The constructor settles licensing through
 * one of four paths. If none succeeded, the rtk_pass flag makes AddSpecialField, Config and
 * GetAggregate register the runtime key on their first call. Level2ExtraValues is the
 * LicenseProvider that LicenseManager.Validate consults for this control, and it pushes any saved
 * key back into the control's RuntimeLicense.
 */
using System;

namespace nsoftware.InPay {

/// <summary>
///   The exception that is thrown when an InPay Level2 error occurs.
/// </summary>
/// <remarks>
///   The InPayLevel2Exception type represents InPay Level2 exceptions. The InPayLevel2Exception is typically thrown when a property is set to an invalid value.
/// </remarks>
[System.Serializable]
public class InPayLevel2Exception : InPayException {
	
	public InPayLevel2Exception() : base() {
   }

   public InPayLevel2Exception(string msg) : base(msg) {
   }

   public InPayLevel2Exception(string msg, System.Exception e) : base(msg, e) {
   }

   /// <summary>
   /// Serialization constructor; with the GetObjectData override it lets the exception pass through
   /// runtime serialization, and it adds no fields beyond the base class.
   /// </summary>
   protected InPayLevel2Exception(System.Runtime.Serialization.SerializationInfo info, 
      System.Runtime.Serialization.StreamingContext context) : base(info, context) {
   }

   /// <summary>
   /// Demands serialization-formatter permission from the caller, then writes only what the base
   /// class writes.
   /// </summary>
   [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
   public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, 
      System.Runtime.Serialization.StreamingContext context)
   {
      base.GetObjectData(info, context);
   }
	
	/// <summary>
	/// Used by the property accessors and methods of Level2 that catch an EngineException;
	/// SpecialFields is the one member that wraps into the base InPayException instead.
	/// </summary>
	internal InPayLevel2Exception(PaymentGateway.EngineException e) : base(e) {
	}

} //end class InPayLevel2Exception

/// <summary>
///   The event arguments for the Level2 Error event.
/// </summary>
/// <remarks>
///   The event fires when an error occurs during data delivery.
/// </remarks>
public class Level2ErrorEventArgs : System.EventArgs {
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
  /// FireError fills these after construction; the public properties only read them, so a handler
  /// cannot alter the code or description it receives.
  /// </summary>
  internal int _ErrorCode = 0;
  internal string _Description = null;



  /// <summary>
  ///   Default constructor for Level2ErrorEventArgs
  /// </summary>

  public Level2ErrorEventArgs() : base() {}
} // Level2ErrorEventArgs

/// <summary>
///   Builds the Level 2 data aggregate (tax, freight, duty, purchase order number and zip codes) for a card transaction.
/// </summary>
/// <remarks>
///   Set TaxExempt and the other Level 2 properties, then call GetAggregate.
/// </remarks>
[ System.ComponentModel.DefaultEvent("OnError"),
  System.ComponentModel.LicenseProviderAttribute(typeof(Level2ExtraValues))]
public class Level2 : System.Web.UI.Control, PaymentGateway.ILevel2Component {
  // OBJECT FIELDS AND CONSTRUCTORS & LICENSING HANDLING

  private static object GetHttpContextBase() { 
    // Because this read sits in its own method, any failure in resolving or reading
    // HttpContext.Current happens at the call inside GetHttpContext's try block, where it becomes
    // null.
    return System.Web.HttpContext.Current; 
  }

  /// <summary>
  /// Returns null both when no request is active and when reading the context throws; the
  /// constructor treats either case as not running inside a web request.
  /// </summary>
  private static object GetHttpContext() { 
    try { 
      return GetHttpContextBase(); 
    } 
    catch { 
      return null; 
    } 
  }

	/// <summary>
	/// Handler signature for OnError; FireError always passes this control as the sender.
	/// </summary>
	public delegate void OnErrorHandler(object sender, Level2ErrorEventArgs e);


  /// <summary>
  /// Holds every Level 2 value and does the work for all properties and methods. It stays null if
  /// its constructor throws an EngineException, because that exception is caught in the
  /// constructor; MyDispose checks for null for this reason.
  /// </summary>
  private PaymentGateway.Level2Data obj; // the native object
  /// <summary>
  /// Lock object handed to obj at construction; SyncRoot later reads or replaces the object that
  /// obj keeps.
  /// </summary>
  private object syncObj;

  /// <summary>
  /// Filled from the constructor argument, from the RuntimeLicense setter (which Level2ExtraValues
  /// also calls), or by the RuntimeLicense getter when it fetches a key from LicenseKeyStore.
  /// </summary>
  private string rtk; // Run-time license key.
  /// <summary>
  /// Set only on the final constructor path, where LicenseManager.Validate's result is kept;
  /// MyDispose releases it.
  /// </summary>
  private System.ComponentModel.License lob; // license object

  /// <summary>
  /// The shorter constructors forward to the (container, rtk) constructor, passing null for
  /// whatever they omit.
  /// </summary>
  public Level2() : this((System.ComponentModel.IContainer) null, (string) null) {
  }
  public Level2(string rtk) : this((System.ComponentModel.IContainer) null, rtk) {
  }
  public Level2(System.ComponentModel.IContainer container) : this(container, (string) null) {
  }

  /// <summary>
  /// Becomes true once a license is settled. While it is false, the first call to AddSpecialField,
  /// Config or GetAggregate registers rtk and sets it, so later calls skip that step.
  /// </summary>
  private bool rtk_pass = false;

  public Level2(System.ComponentModel.IContainer container, string rtk) {
    // Adding the control to the container lets the container dispose it together with its other
    // components.
    if(container != null) {container.Add(this);}
    try {
      syncObj = new object();
      obj = new PaymentGateway.Level2Data(this, syncObj);
      // Each string value starts as "", which matches the DefaultValue("") attributes on the
      // string properties; TaxExempt starts as 0.
      obj.SetDutyAmount("");
      obj.SetFreightAmount("");
      obj.SetPONumber("");
      obj.SetShipFromZip("");
      obj.SetShipToZip("");
      obj.SetTaxAmount("");
      obj.SetTaxExempt(0);
    } catch (PaymentGateway.EngineException e) {
    }
    // License paths are tried in this order: an already-licensed process, an explicit key, a web
    // request at runtime, and otherwise LicenseManager.Validate, whose exceptions are not caught
    // here and propagate out of the constructor.
    if (PaymentGateway.LicenseChecker.IsLicensed()) {
      rtk_pass = true;
    }
    else if(rtk != null) {
      this.rtk = rtk;
      // The caller's key is registered under id 21, the id every LicenseKeyStore call in this file
      // uses, so rtk_pass can be set without consulting LicenseManager.
      PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(21, typeof(Level2), rtk);
      rtk_pass = true;
    }
    else if (GetHttpContext() != null && 
    System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)
    {
      // Locking on the LicenseManager type serializes this block across threads.
      // LockContext(licenseManagerLock) then stops other code from replacing CurrentContext until
      // the matching UnlockContext.
      lock (typeof(System.ComponentModel.LicenseManager))
      {
        // The host's context is saved so the finally block can restore it whether Validate
        // succeeds or throws.
        System.ComponentModel.LicenseContext oldContext = System.ComponentModel.LicenseManager.CurrentContext;
        try
        {
          System.ComponentModel.LicenseManager.CurrentContext =  new PaymentGateway.LicenseContextImpl();
          System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
          // Exceptions from Validate are discarded on this path and its result is not stored in
          // lob, so MyDispose has nothing to release for it.
          System.ComponentModel.LicenseManager.Validate(typeof(Level2), this);
        }
        catch (Exception) {}
        finally
        {
          // The unlock must come before the restore, because LicenseManager refuses to change
          // CurrentContext while the context is locked.
          System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
          System.ComponentModel.LicenseManager.CurrentContext = oldContext;  
        }
      }
    }
    else
    {
      // Outside a web request, or when the usage mode is not Runtime, the license object is kept
      // so MyDispose can dispose it.
      lob = System.ComponentModel.LicenseManager.Validate(typeof(Level2), this);
    }
  }

  /// <summary>
  /// Static key for LockContext and UnlockContext; UnlockContext only releases a lock taken with
  /// this same object.
  /// </summary>
  private static readonly object licenseManagerLock = new object();


  /// <summary>
  /// Nulling lob after disposal means a second Dispose does not dispose the license again; obj is
  /// disposed only if the constructor created it.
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

  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Runtime license key (derived automatically from the development license)."), 
    System.ComponentModel.Browsable(false),
    System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content) 
  ]
  public string RuntimeLicense 
  { 
    get {
      // A non-empty key already held is returned directly. Otherwise the key is fetched from
      // LicenseKeyStore and cached in rtk, where it may stay null if the lookup throws or finds
      // nothing.
      if (rtk != null && rtk.Length > 0)
        return rtk;
      else
        try
        {
          int status = 0;
          rtk = (string)(PaymentGateway.LicenseKeyStore.GetRuntimeLicense(21, typeof(Level2), ref status));
        }
        catch (Exception) { }
	  // A null key is reported as "", which equals the property's DefaultValue.
	  return rtk == null ? "" : rtk;
    } 
    set { 
      // Null or "" leaves the current key unchanged. "-" is first stored and then cleared, so
      // assigning "-" is the only way to reset rtk to null.
      if (value != null && value.Length > 0) 
        rtk = value;
      if (value == "-") 
        rtk = null;
    }
  }

  public override void Dispose() {
    // MyDispose runs first, and the finally block makes sure base.Dispose still runs if MyDispose
    // throws.
    try { MyDispose(); } finally { base.Dispose(); }
  }

  /// <summary>
  /// The placeholder box is written only when there is no current HttpContext, so during a real
  /// request the control renders nothing. {0} receives the control's ToString() and {1} its ID.
  /// </summary>
  protected override void Render(System.Web.UI.HtmlTextWriter output) {
    if(System.Web.HttpContext.Current == null) // not ASPX
      output.Write(String.Format(aspxRenderTemplate, this, this.ID, "E-Payment Integrator V6 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>.")); 
  }

	// OBJECT PROPERTIES AND METHODS

  ///<summary>Information about the component. Click to visit the product web page.</summary>
  [ System.ComponentModel.DefaultValue("E-Payment Integrator V6 - www.vendor.example"),
    System.ComponentModel.Description("Information about the component. Click to visit the product web page."),
    System.ComponentModel.Editor(typeof(nsoftware.InPay.AboutLevel2TypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
    System.ComponentModel.ParenthesizePropertyName(true) 
  ]
  public string About {
    // Fixed text; the empty setter discards any assigned value, so designers can show the property
    // without it ever changing.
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

  /// <summary>
  /// EditorBrowsable(Never) hides this from IntelliSense, but the method stays public and callable.
  /// </summary>
  [ System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] 
  public void FireError(int errorCode, string description) {
    // When no handler is attached nothing happens, and obj.GetCharset is not called either.
    if(OnError != null) {
      Level2ErrorEventArgs e = new Level2ErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;

      // An exception from a handler does not escape here. It is wrapped with code -1 and a
      // prefixed message (a handler throwing "boom" gives "External application error: boom"),
      // then passed to obj.RaiseError.
      try { OnError(this, e); }
      catch(Exception ex) {
        PaymentGateway.EngineException ibz = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
        obj.RaiseError(ibz);
      }
    }
  }



  ///<summary>A list of additional fields to send in the request.</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.Description("A list of additional fields to send in the request."),
    System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content),
    System.ComponentModel.Browsable(false) 
  ]
  public EPSpecialFieldList SpecialFields { 
    get{
      try {
        // Each read builds a new EPSpecialFieldList over obj.GetSpecialFields(); an engine failure
        // surfaces as InPayException rather than InPayLevel2Exception.
        return new EPSpecialFieldList(obj.GetSpecialFields(), false);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayException(e);
      }
    } 
}



  ///<summary>
  ///   Duty fees (if any) for imported goods.
  ///</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Duty fees (if any) for imported goods."), 
    System.ComponentModel.Browsable(true) 
  ]
  public string DutyAmount {
    get {
      try {
        // Values pass through as strings with no checks in this class; any validation belongs to
        // obj. The other string properties below follow the same pattern.
        return (string)(obj.GetDutyAmount());
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
    set {
      try {
        // An EngineException raised by obj while storing the value reaches the caller as
        // InPayLevel2Exception.
        obj.SetDutyAmount(value);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
  }

  ///<summary>
  ///   Shipping charges associated with this transaction.
  ///</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Shipping charges associated with this transaction."), 
    System.ComponentModel.Browsable(true) 
  ]
  public string FreightAmount {
    get {
      try {
        return (string)(obj.GetFreightAmount());
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
    set {
      try {
        obj.SetFreightAmount(value);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
  }

  ///<summary>
  ///   Purchase order number assigned by the merchant.
  ///</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Purchase order number assigned by the merchant."), 
    System.ComponentModel.Browsable(true) 
  ]
  public string PONumber {
    get {
      try {
        return (string)(obj.GetPONumber());
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
    set {
      try {
        obj.SetPONumber(value);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
  }

  ///<summary>
  ///   Zip code the goods are being shipped from.
  ///</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Zip code the goods are being shipped from."), 
    System.ComponentModel.Browsable(true) 
  ]
  public string ShipFromZip {
    get {
      try {
        return (string)(obj.GetShipFromZip());
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
    set {
      try {
        obj.SetShipFromZip(value);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
  }

  ///<summary>
  ///   Zip code the goods are being shipped TO.
  ///</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Zip code the goods are being shipped TO."), 
    System.ComponentModel.Browsable(true) 
  ]
  public string ShipToZip {
    get {
      try {
        return (string)(obj.GetShipToZip());
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
    set {
      try {
        obj.SetShipToZip(value);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
  }

  ///<summary>
  ///   Sales tax charged in addition to the original TransactionAmount.
  ///</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(""), 
    System.ComponentModel.Description("Sales tax charged in addition to the original TransactionAmount."), 
    System.ComponentModel.Browsable(true) 
  ]
  public string TaxAmount {
    get {
      try {
        return (string)(obj.GetTaxAmount());
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
    set {
      try {
        obj.SetTaxAmount(value);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
  }

  ///<summary>
  ///   Specifies the tax exempt status of the transaction.
  ///</summary>
  [ System.ComponentModel.Category("Level2"),
    System.ComponentModel.DefaultValue(Level2TaxExempts.teNotProvided), 
    System.ComponentModel.Description("Specifies the tax exempt status of the transaction."), 
    System.ComponentModel.Browsable(true) 
  ]
  public Level2TaxExempts TaxExempt {
    get {
      try {
        // The engine stores the status as an int, and the cast back to Level2TaxExempts does not
        // check that the number is a defined member.
        return (Level2TaxExempts) ((int) obj.GetTaxExempt());
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
    set {
      try {
        // The enum is passed to the engine as its underlying int value.
        obj.SetTaxExempt((int) value);
      } catch (PaymentGateway.EngineException e) {
        throw new InPayLevel2Exception(e);
      }
    }
  }




	/// <summary>
	///   Adds an additional field to send in the request.
	/// </summary>
  public void AddSpecialField(string name, string val) {
    // This runs only when no constructor path settled a license. It registers whatever rtk holds
    // at that moment, which may be null, and happens at most once per instance.
    if (!rtk_pass) {
      PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(21, typeof(Level2), rtk);
      rtk_pass = true;
    }

    try {
      // The name and value are handed to obj as given; any rejection comes back as
      // InPayLevel2Exception.
      obj.AddSpecialField(name, val);
    } catch (PaymentGateway.EngineException e) {
      throw new InPayLevel2Exception(e);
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
    // The license step runs before the NodeID check, so even a NodeID query triggers registration
    // on first use.
    if (!rtk_pass) {
         PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(21, typeof(Level2), rtk);
         rtk_pass = true;
    }

    // The "NodeID" setting returns the identifier of this machine.
    if (configurationString == "NodeID") {
      // This string is answered locally and never reaches obj.Config.
      return PaymentGateway.NodeIdProvider.GetNodeId();
    }
    try {
      // Every other setting string goes to obj.Config, and its result string is returned
      // unchanged.
      return obj.Config(configurationString);
    } catch (PaymentGateway.EngineException e) {
      throw new InPayLevel2Exception(e);
    }
  }



  /// <summary>
  ///   Returns the Level2 XML aggregate.
  /// </summary>
  /// <remarks>
  ///   Make sure to set the Level2 properties before calling this method.
  /// </remarks>
  /// <returns>Level2 XML aggregate.</returns>
  public string GetAggregate() {
    if (!rtk_pass) {
      PaymentGateway.LicenseKeyStore.RegisterRuntimeLicense(21, typeof(Level2), rtk);
      rtk_pass = true;
    }

    try {
      // The XML reflects the values obj holds at this moment; property changes made after the call
      // do not affect the returned string.
      return obj.ToXml();
    } catch (PaymentGateway.EngineException e) {
      throw new InPayLevel2Exception(e);
    }
  }

}

/// <summary>
/// LicenseManager.Validate uses this provider for Level2 because of the LicenseProviderAttribute on
/// that class.
/// </summary>
internal sealed class Level2ExtraValues : System.ComponentModel.LicenseProvider {
  public override System.ComponentModel.License
  GetLicense(System.ComponentModel.LicenseContext context, 
  System.Type type, object instance, bool allowExceptions) {
    int status = 0;
    PaymentGateway.ByteLicense license = null;
    string rtk;
    // With no context, no license is produced; LicenseManager.Validate throws a LicenseException
    // when a provider returns null.
    if (null == context) {
      return null;
    }
    // At runtime, the key saved in the host's license context is tried first. A SecurityException
    // from reading it counts as no key.
    if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
      rtk = null;
      try {
        rtk = context.GetSavedLicenseKey(type, null);
      }
      catch (System.Security.SecurityException) { /* ok */ }

      if (rtk != null) {
        // The license carries the key's bytes in the default code page followed by a zero byte;
        // for example "AB" becomes the three bytes 0x41 0x42 0x00.
        license = new PaymentGateway.ByteLicense(System.Text.Encoding.Default.GetBytes(rtk + "\0"));
        // The cast requires the instance to be a Level2. Assigning RuntimeLicense stores the key
        // in the control, so its getter returns it later.
        Level2 comp = (Level2) instance;
        comp.RuntimeLicense = rtk;
      }

      if (license != null) {
        return license;
      }
    }
    // This is reached at design time or when the context had no saved key. A key found in
    // LicenseKeyStore is saved into the context so the context can keep it.
    if (license == null) {
      rtk = null;
      try {
        rtk = (string) (PaymentGateway.LicenseKeyStore.GetRuntimeLicense(21, type, ref status));
      } catch (Exception) { }

      if (rtk != null) {
        context.SetSavedLicenseKey(type, rtk);
      }
    }
    // Every path past the null-context check returns a non-null license: the early return carries
    // the key bytes, and this one carries none.
    return new PaymentGateway.ByteLicense(null);
  }
}
} // end namespace

namespace nsoftware.InPay {

/// <summary>
///   Customized editor for this property's value.
///</summary>
[System.Runtime.InteropServices.ComVisible(false)]
public class AboutLevel2TypeEditor: PaymentGateway.TypeEditorBase {
  /// <summary>
  /// Defers to the base editor's EditAbout with 21, the same id the Level2 license calls use.
  /// </summary>
  public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
  { return EditAbout(21, context, provider, value); }
}
}
