/*
 * Exposes an ASP.NET control that builds check files through a CashLetterWriter, which the
 * constructor creates and hands this control to, along with a lock object. Most properties and
 * methods forward to writer getters and setters and rethrow EngineException as
 * InPayCheck21Exception, so the writer holds nearly all state. The public Fire methods turn calls
 * into the OnError, OnStatus, OnSSLStatus and OnSSLServerAuthentication events and hand handler
 * exceptions back to the writer. Licensing runs in the constructor through LicenseManager and
 * Check21ExtraValues. When the constructor did not set rtk_pass, the first public method registers
 * a key before doing its work.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using System.Drawing.Design;
using PaymentGateway;

#pragma warning disable 0219, 1591

namespace nsoftware.InPay {
	/// <summary>
	/// LicenseProvider makes every LicenseManager.Validate call for this type go to
	/// Check21ExtraValues, defined below.
	/// </summary>
	[DefaultEvent("OnStatus")]
	[LicenseProvider(typeof(Check21ExtraValues))]
	public class Check21 : System.Web.UI.Control, IStatusListener, ICertificateHost {

    /* public delegates */
    public delegate void OnErrorHandler(object sender, Check21ErrorEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, Check21SSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, Check21SSLStatusEventArgs e);
    public delegate void OnStatusHandler(object sender, Check21StatusEventArgs e);

    /* private controls, storage, and events */
    private CashLetterWriter m_writer;
    /// <summary>
    /// Created before the writer and passed to its constructor; this class uses it nowhere else.
    /// </summary>
    private object m_syncObj;
    /// <summary>
    /// Runtime key. It is set by the constructor or the RuntimeLicense setter and filled lazily by
    /// the RuntimeLicense getter. The first public method passes it to LicenseKeyStore.K when
    /// rtk_pass is false.
    /// </summary>
    private String m_rtk;
    /// <summary>
    /// Holds the license that LicenseManager.Validate returns on the non-web path; MyDispose
    /// disposes and clears it.
    /// </summary>
    private License m_lob;
    /// <summary>
    /// Backing delegates for the four events. Each stays null until a handler is added, and the
    /// Fire methods test for that before building any arguments.
    /// </summary>
    private OnErrorHandler m_OnError;
    private OnSSLServerAuthenticationHandler m_OnSSLServerAuthentication;
    private OnSSLStatusHandler m_OnSSLStatus;
    private OnStatusHandler m_OnStatus;


    /// <summary>
    /// The HttpContext access sits in its own method so that the call is made inside the try of
    /// GetHttpContext, which catches any exception it raises.
    /// </summary>
    private static System.Object GetHttpContextBase()
    {
      return System.Web.HttpContext.Current;
    }

    /// <summary>
    /// Returns null both when there is no current request and when reading the context throws. The
    /// constructor treats either case as not running under ASP.NET.
    /// </summary>
    private static System.Object GetHttpContext() 
    {			
      try
      {
        return GetHttpContextBase();
      }
      catch(Exception) 
      {
        return null;
      }
    }

    /// <summary>
    /// Every public constructor chains to the (container, rtk) constructor, passing null for
    /// whatever the caller did not give.
    /// </summary>
    public Check21() : this(null, null) {
    }

    public Check21(String rtk) : this(null, rtk) {
    }

    public Check21(IContainer container) : this(container, null) {
    }

    /// <summary>
    /// True once key handling is settled. The constructor sets it on the LicenseChecker.A path and
    /// on the explicit-key path, and the first public method sets it otherwise. Both LicenseManager
    /// paths leave it false, so the next public method calls LicenseKeyStore.K with m_rtk.
    /// </summary>
    private Boolean rtk_pass = false;

    public Check21(IContainer container, string rtk) {
      // Adding to the container comes first, so the component stays registered even if the setup
      // or licensing below throws.
      if(container != null) container.Add(this);
      try {
        m_syncObj = new object();
        m_writer = new CashLetterWriter(this, m_syncObj);
        // Seeds each settable string property with an empty string, CollectionType with 1 and
        // RecordType with 0, and SSLStartMode with 0 through lj. These go through the same setters
        // the properties use. An EngineException from any setter is swallowed, and the setters
        // after it are skipped.
        m_writer.SetLocalFile("");
        m_writer.SetDestinationRouting("");
        m_writer.SetCollectionType(1);
        m_writer.SetBundleRoutingNumber("");
        m_writer.SetProcessingDate("");
        m_writer.SetDirEntryPattern("");
        m_writer.SetWorkingDirectory("");
        m_writer.SetFileName("");
        m_writer.SetRecordType(0);
        m_writer.SetBundleDetailField("");
        m_writer.SetUserName("");
        m_writer.lj(0);
      }
      catch (EngineException) { }
			
      // When LicenseChecker.A() returns true, no key registration or LicenseManager check is done.
      if (LicenseChecker.A()) {
        rtk_pass = true;
        return;
      }

      // An explicit key is stored and registered at once, so later public methods skip the
      // deferred registration.
      if(rtk != null) {
        m_rtk = rtk;
        LicenseKeyStore.K(33, typeof(Check21), rtk);
        rtk_pass = true;
        return;
      }

      // Under a live HttpContext at runtime, validation runs against a temporary
      // LicenseContextImpl. The global CurrentContext is swapped inside a lock on
      // typeof(LicenseManager), frozen with licenseManagerLock and restored in finally. Any
      // exception is swallowed and the result is discarded, so m_lob stays null. On every other
      // path the license is kept in m_lob, and a LicenseException from Validate reaches the
      // caller.
      if((GetHttpContext() != null) && (LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)) {
      	lock(typeof(LicenseManager)) {
        LicenseContext myLicenseContext = LicenseManager.CurrentContext;	
        try {
	      LicenseManager.CurrentContext = new LicenseContextImpl();
	      LicenseManager.LockContext(licenseManagerLock);
	      LicenseManager.Validate(typeof(Check21), this);
        }
        catch (System.Exception) { }
        finally {
	      LicenseManager.UnlockContext(licenseManagerLock);
          LicenseManager.CurrentContext = myLicenseContext;
        }
      	}
      }
      else
        m_lob = LicenseManager.Validate(typeof(Check21), this);
    }
		
    /// <summary>
    /// Releases the license and then the writer. Clearing m_lob makes a repeated call skip
    /// disposing the license.
    /// </summary>
    private void MyDispose() {
      if(m_lob != null) { m_lob.Dispose(); m_lob = null; }
      if(m_writer != null) m_writer.Dispose();
    }

    /// <summary>
    /// The getter returns the cached key if it is non-empty. Otherwise it asks LicenseKeyStore.M
    /// for a key and caches the result, swallows any exception, and turns null into "".
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    [DefaultValue("")]
    [Category("Check21")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public String RuntimeLicense {
      get {
        if((m_rtk != null)&&(m_rtk.Length > 0)) return m_rtk;
        try {
          int n = 0;
          m_rtk = LicenseKeyStore.M(33, typeof(Check21), ref n);
        }
        catch(Exception) { }
        return (m_rtk == null) ? "" : m_rtk;
      }
      // Null and empty values are ignored, so the key cannot be blanked this way. The value "-"
      // clears it: m_rtk becomes "-" and then null, and the next get loads the key from
      // LicenseKeyStore again.
      set {
        if((value != null)&&(value.Length > 0)) m_rtk = value;
        if(value == "-") m_rtk = null;
      }
    }

    /// <summary>
    /// The finally makes base.Dispose run even when releasing the license or the writer throws.
    /// </summary>
    public override void Dispose() {
      try { MyDispose(); }
      finally { base.Dispose(); }
    }

    /// <summary>
    /// Draws the placeholder box only when there is no current HttpContext, such as on a design
    /// surface; during a request the control writes nothing. The template receives the control
    /// itself in slot 0, its ID in slot 1 and a text line in slot 2.
    /// </summary>
    protected override void Render(HtmlTextWriter output) {
      if(System.Web.HttpContext.Current == null) {
        output.Write(String.Format(aspxRenderTemplate, this, ID, "E-Payment Integrator V6 from Example Vendor - <a href='http://www.vendor.example/'>www.vendor.example</a>."));
      }
    }
    
    /// <summary>
    /// Key for LicenseManager.LockContext and UnlockContext. Both calls must pass this same object,
    /// or UnlockContext throws.
    /// </summary>
    private static readonly object licenseManagerLock = new object();
    private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";

    /// <summary>
    /// The getter returns a fixed string and the setter discards any value, so the property exists
    /// only to be shown and opened through AboutCheck21TypeEditor.
    /// </summary>
    [EditorAttribute(typeof(AboutCheck21TypeEditor), typeof(UITypeEditor))]
    [ParenthesizePropertyName(true)]
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("E-Payment Integrator V6 - www.vendor.example")]		
    public string About {
      get { return "E-Payment Integrator V6 [Build 5512]"; }
			set { }
    }

    /* OnError event */
    [Description("Information about non-fatal errors encountered during file construction.")]
    public event OnErrorHandler OnError
    {
      // Synchronized accessors lock on this instance, as in the other three events, so handler
      // lists change one at a time.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_OnError += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_OnError -= value; }
    }


    /* OnSSLServerAuthentication event */
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_OnSSLServerAuthentication += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_OnSSLServerAuthentication -= value; }
    }


    /* OnSSLStatus event */
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_OnSSLStatus += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_OnSSLStatus -= value; }
    }


    /* OnStatus event */
    [Description("Traces the commands sent to the server, and the respective replies.")]
    public event OnStatusHandler OnStatus
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { m_OnStatus += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { m_OnStatus -= value; }
    }


    /* Events firers */
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, String description) {
      // Handler exceptions are wrapped with code -1 and a prefixed message and passed to
      // m_writer.y rather than rethrown. OnError is not raised again for them, unlike in the other
      // Fire methods.
      if(m_OnError != null) {
        Check21ErrorEventArgs e = new Check21ErrorEventArgs();
        e.Charset = m_writer.v();		
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          m_OnError(this, e);
        } catch(Exception ex) {
          EngineException n = new EngineException(ex, -1, "External application error: " + ex.Message);
          m_writer.y(n);
        }
      }

    }
    /// <summary>
    /// accept is a one-element in/out array: accept[0] seeds e.Accept and then receives the
    /// handler's final value. For example, false goes in, the handler sets Accept to true, and true
    /// comes out. The copy-back runs after the catch, so a value set before a handler throws is
    /// kept. With no handler, accept[0] is left as it was.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
      if(m_OnSSLServerAuthentication != null) {
        Check21SSLServerAuthenticationEventArgs e = new Check21SSLServerAuthenticationEventArgs();
        e.Charset = m_writer.v();		
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          m_OnSSLServerAuthentication(this, e);
        } catch(Exception ex) {
          EngineException n = new EngineException(ex, -1, "External application error: " + ex.Message);
          // A failing handler is also reported through OnError, with code and text taken from the
          // wrapped exception. These error args carry no Charset, and an exception from this
          // OnError call is not caught here.
          if(m_OnError != null) {
            Check21ErrorEventArgs err = new Check21ErrorEventArgs();
            err._ErrorCode = n.A();
            err._Description = n.X();
            m_OnError(this, err);
          }
          m_writer.y(n);
        }
        accept[0] = e._Accept;

      }

    }
    /// <summary>
    /// Follows the same steps as FireSSLServerAuthentication, without the accept round trip.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(String message) {
      if(m_OnSSLStatus != null) {
        Check21SSLStatusEventArgs e = new Check21SSLStatusEventArgs();
        e.Charset = m_writer.v();		
        e._Message = message;
        try {
          m_OnSSLStatus(this, e);
        } catch(Exception ex) {
          EngineException n = new EngineException(ex, -1, "External application error: " + ex.Message);
          if(m_OnError != null) {
            Check21ErrorEventArgs err = new Check21ErrorEventArgs();
            err._ErrorCode = n.A();
            err._Description = n.X();
            m_OnError(this, err);
          }
          m_writer.y(n);
        }

      }

    }
    /// <summary>
    /// Message strings pass through unchanged; Charset comes from m_writer.v() each time an event
    /// fires.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStatus(String message) {
      if(m_OnStatus != null) {
        Check21StatusEventArgs e = new Check21StatusEventArgs();
        e.Charset = m_writer.v();		
        e._Message = message;
        try {
          m_OnStatus(this, e);
        } catch(Exception ex) {
          EngineException n = new EngineException(ex, -1, "External application error: " + ex.Message);
          if(m_OnError != null) {
            Check21ErrorEventArgs err = new Check21ErrorEventArgs();
            err._ErrorCode = n.A();
            err._Description = n.X();
            m_OnError(this, err);
          }
          m_writer.y(n);
        }

      }

    }

    /// <summary>
    /// The value lives in the writer, not in m_syncObj: reads call m_writer.X and writes call
    /// m_writer.p.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      get { return m_writer.X(); }
      set { m_writer.p(value); }
    }

		/// <summary>
		/// Each read builds a new CheckDetailList over m_writer.GetBundles(), so read it once
		/// rather than inside a loop. Unlike the other properties, it rethrows as InPayException
		/// instead of InPayCheck21Exception.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Collection of checks to be written to the file.")]
		[Category("Check21")]
		public CheckDetailList Checks {
			get {
				try { return new CheckDetailList(m_writer.GetBundles(), false); }
				catch (EngineException e) { throw new InPayException(e); }
			}
		}

		/// <summary>
		/// Null passes through both ways: a null writer value reads as null, and assigning null
		/// sends null to SetOptions. Each read creates a new FTPConnection wrapper.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Check21")]
		[Description("Information about the FTP or FTPS server you're uploading to.")]
		public FTPConnection FTP	{
			get {
				try { ConnectionOptions val = m_writer.GetClearDataChannel();
				return (val != null) ? new FTPConnection(val) : null; }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetOptions((value != null) ? value.Unwrap() : null); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// Designer serialization persists FTP only when it is set. The check goes through the
		/// getter, so it can throw InPayCheck21Exception.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFTP() {
			return (this.FTP != null);
		}

		/// <summary>
		/// Reads through GetGracefulSslShutdown and writes through SetCashLetter, with the same
		/// null handling and fresh wrappers as FTP.
		/// </summary>
		[Category("Check21")]
		[Browsable(false)]
		[Description("Contains information about the originator of this file and the checks contained within.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Origin Origin {
			get {
				try { LineItemRecord val = m_writer.GetGracefulSslShutdown();
				return (val != null) ? new Origin(val) : null; }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetCashLetter((value != null) ? value.Unwrap() : null); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeOrigin() {
			return (this.Origin != null);
		}

		/// <summary>
		/// Reads through lZ and writes through MM, unwrapping Certificate to CertificateData; null
		/// passes through both ways.
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLAcceptServerCert {
			get {
				try { CertificateData val = m_writer.lZ();
				return (val != null) ? new Certificate(val) : null; }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.MM((value != null) ? value.Unwrap() : null); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return (this.SSLAcceptServerCert != null);
		}

		/// <summary>
		/// Has the same shape as SSLAcceptServerCert, but reads through ld and writes through lb.
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Description("The certificate to be used during SSL negotiation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLCert {
			get {
				try { CertificateData val = m_writer.ld();
				return (val != null) ? new Certificate(val) : null; }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.lb((value != null) ? value.Unwrap() : null); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return (this.SSLCert != null);
		}

		/// <summary>
		/// A read-only view through Ml. ShouldSerializeSSLServerCert returns false, so the designer
		/// never writes this property.
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[ReadOnly(true)]
		[Description("The server certificate for the last established connection.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert {
			get {
				try { CertificateData val = m_writer.Ml();
				return (val != null) ? new Certificate(val) : null; }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}

		/// <summary>
		/// The getter calls StartList and the setter calls SetLocalFile, which the constructor
		/// seeds with "".
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The year, month, and day that designates the business date at the Bank of First Deposit.")]
		public string BusinessDate	{
			get {
				try { return m_writer.StartList(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetLocalFile(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The getter calls GetModeZCompression and the setter calls SetDestinationRouting.
		/// </summary>
		[Category("Check21")]
		[Description("A code used to uniquely identify the cash letter inside the file.")]
		[DefaultValue("")]
		[Browsable(true)]
		public string CashLetterId	{
			get {
				try { return m_writer.GetModeZCompression(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetDestinationRouting(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The writer stores this as an int. The getter casts it to the enum and the setter casts
		/// it back, so an int with no matching member reads back as that raw value.
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[DefaultValue(Check21CollectionTypes.ctForwardInfo)]
		[Description("A code that indicates the type of cash letter and bundle contained in the file.")]
		public Check21CollectionTypes CollectionType	{
			get {
				try { return (Check21CollectionTypes) m_writer.GetRemoteFileName(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetCollectionType((int) value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The getter calls StartQuit and the setter calls SetBundleRoutingNumber.
		/// </summary>
		[Category("Check21")]
		[DefaultValue("")]
		[Description("Denotes the cycle under which the file is created.")]
		[Browsable(true)]
		public string CycleNumber	{
			get {
				try { return m_writer.StartQuit(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetBundleRoutingNumber(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The getter calls StartUpload and the setter calls SetProcessingDate.
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The short name that identifies the institution that receives the file.")]
		public string DestinationName	{
			get {
				try { return m_writer.StartUpload(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetProcessingDate(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The getter calls GetCalculatePercentDone and the setter calls SetDirEntryPattern.
		/// </summary>
		[Category("Check21")]
		[DefaultValue("")]
		[Description("This number identifies the institution that receives the file.")]
		[Browsable(true)]
		public string DestinationRoutingNumber	{
			get {
				try { return m_writer.GetCalculatePercentDone(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetDirEntryPattern(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The getter calls FindRemoteEntry and the setter calls SetWorkingDirectory.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("Check21")]
		[Description("A code that indicates the type of documentation that supports all Checks records in the file.")]
		public string DocumentationType	{
			get {
				try { return m_writer.FindRemoteEntry(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetWorkingDirectory(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// FileDataB and FileData both read m_writer.GetOutputBytes, and neither has a setter.
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[Description("Contains the binary contents of the X9.37 file created by the BuildFile method.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Check21")]
		public byte[] FileDataB	{
			get {
				try { return m_writer.GetOutputBytes(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// Converts the output bytes through CertificateEncoding.G with m_writer.v() on every read.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("Check21")]
		[Description("Contains the binary contents of the X9.37 file created by the BuildFile method.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string FileData	{
			get {
				try { return CertificateEncoding.G(m_writer.GetOutputBytes(), m_writer.v()); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// Reads through GetFileName and writes through SetFileName.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		[Category("Check21")]
		[Description("Path and name of the file to be written to disk by the BuildFile method.")]
		public string Filename	{
			get {
				try { return m_writer.GetFileName(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetFileName(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// Uses the same int round trip as CollectionType, through GetDirEntryPattern and
		/// SetRecordType; the constructor seeds 0.
		/// </summary>
		[DefaultValue(Check21RecordTypes.rtNoChecks)]
		[Browsable(true)]
		[Category("Check21")]
		[Description("A code that indicates the type of records contained in this file.")]
		public Check21RecordTypes RecordType	{
			get {
				try { return (Check21RecordTypes) m_writer.GetDirEntryPattern(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetRecordType((int) value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The getter calls StartIdle and the setter calls SetBundleDetailField.
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("A routing number indicating the location to which returns and return notifications should be sent.")]
		public string ReturnRoutingNumber	{
			get {
				try { return m_writer.StartIdle(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetBundleDetailField(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// The getter calls GetCashLetterId and the setter calls SetUserName.
		/// </summary>
		[Category("Check21")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The date that the institution that created the file expects settlement.")]
		public string SettlementDate	{
			get {
				try { return m_writer.GetCashLetterId(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.SetUserName(value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// Uses an int round trip through ly and lj; the constructor seeds 0 through lj.
		/// </summary>
		[Description("Determines how the component starts the SSL negotiation.")]
		[Browsable(true)]
		[DefaultValue(Check21SSLStartModes.sslAutomatic)]
		[Category("Check21")]
		public Check21SSLStartModes SSLStartMode	{
			get {
				try { return (Check21SSLStartModes) m_writer.ly(); }
				catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
			set {
				try { m_writer.lj((int) value); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
			}
		}

		/// <summary>
		/// Every public method from here down opens with the same guard, which registers m_rtk once
		/// when the constructor left rtk_pass false. This one then calls m_writer.WriteFile.
		/// </summary>
		public void BuildAndUploadFile() {
			if (!rtk_pass) {
				LicenseKeyStore.K(33, typeof(Check21), m_rtk);
				rtk_pass = true;
			}
			try { m_writer.WriteFile(); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
		}

		public void BuildFile() {
			if (!rtk_pass) {
				LicenseKeyStore.K(33, typeof(Check21), m_rtk);
				rtk_pass = true;
			}
			try { m_writer.BuildFile(); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
		}

		/// <summary>
		/// "NodeID", matched exactly and case-sensitively, is answered by NodeIdProvider.K without
		/// touching the writer. Any other string goes to m_writer.Z, whose result is returned. The
		/// license guard runs in both cases.
		/// </summary>
		public string Config(string configurationString) {
			if (!rtk_pass) {
				LicenseKeyStore.K(33, typeof(Check21), m_rtk);
				rtk_pass = true;
			}
			if (configurationString == "NodeID")
				return NodeIdProvider.K();
			try { return m_writer.Z(configurationString); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
		}

		/// <summary>
		/// Calls the writer's parameterless y, which is a separate overload from the
		/// y(EngineException) used by the Fire methods.
		/// </summary>
		public void Interrupt() {
			if (!rtk_pass) {
				LicenseKeyStore.K(33, typeof(Check21), m_rtk);
				rtk_pass = true;
			}
			try { m_writer.y(); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
		}

		/// <summary>
		/// Calls m_writer.Reset. This control's own license state (rtk_pass, m_rtk, m_lob) is left
		/// as it is.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				LicenseKeyStore.K(33, typeof(Check21), m_rtk);
				rtk_pass = true;
			}
			try { m_writer.Reset(); } catch (EngineException e) { throw new InPayCheck21Exception(e); }
		}

	}

#region License Helpers
  /// <summary>
  /// At runtime, a key saved in the context wins. It becomes a ByteLicense over its
  /// Encoding.Default bytes plus a trailing NUL (key "AB" gives the bytes A, B, 0), and it is
  /// copied into the instance's RuntimeLicense. Otherwise a key from LicenseKeyStore.M is saved
  /// into the context and a ByteLicense with null data is returned.
  /// </summary>
  internal sealed class Check21ExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, System.Type type, object instance, bool allowExceptions) {
      int n = 0;
      ByteLicense n2 = null;
      // A null context yields no license, which makes LicenseManager.Validate fail for that call.
      if(null == context) return null;
      if(context.UsageMode == LicenseUsageMode.Runtime) {
        String rdkey = null;
        // A context that refuses access with a SecurityException is treated as having no saved
        // key.
        try { rdkey = context.GetSavedLicenseKey(type, null); }
        catch(System.Security.SecurityException) { } // ignore
        if(rdkey != null) {
          n2 = new ByteLicense(Encoding.Default.GetBytes(rdkey + "\x00"));
          // Assumes the instance is a Check21; another type throws on the cast, and null throws on
          // the next line.
          Check21 c = (Check21)instance;
          c.RuntimeLicense = rdkey;
        }
        if(n2 != null) return n2;
      }
      // n2 is always null here, because a found runtime key returns above. Design-time calls and
      // runtime calls without a saved key both reach this point.
      if(n2 == null) {
        String nrdkey = null;
        try { nrdkey = LicenseKeyStore.M(33, type, ref n); }
        catch(System.Exception) { } // ignore
        // The saved key becomes what GetSavedLicenseKey returns to a later runtime context.
        if(nrdkey != null)
          context.SetSavedLicenseKey(type, nrdkey);
      }
      return new ByteLicense(null);
    }
  }
  
  /// <summary>
  /// Forwards editing of About to the inherited r, passing 33, the same number the license calls
  /// use.
  /// </summary>
  [ComVisible(false)]
	public class AboutCheck21TypeEditor : TypeEditorBase {
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			return r(33, context, provider, value);
		}
	}

#endregion
}
