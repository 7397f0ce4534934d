namespace nsoftware.InPay {
	using PaymentGateway;
	using System;
	using System.Text;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
	using System.Security.Permissions;
	using System.Runtime.CompilerServices;
	
	[DefaultEvent("OnError"), LicenseProvider(typeof(CardvalidatorExtraValues))]
	public class Cardvalidator : System.Web.UI.Control, IGatewayComponent {
		// default events
		public delegate void OnErrorHandler(object sender, CardvalidatorErrorEventArgs e);
		
		private GatewayWrapper obj;
		private object syncObj;
		private String rtk;
		private System.ComponentModel.License lob = null;
		
		public Cardvalidator() : this(null,null) {
		}

		public Cardvalidator(String rtk) : this(null,rtk) {
		}

		public Cardvalidator(System.ComponentModel.IContainer container) : this(container,null) {
		}

		private bool rtk_pass = false;
		public Cardvalidator(System.ComponentModel.IContainer container, String rtk) {
			if (container != null) container.Add(this);
			// Create & initialize the base component class
			try {
			syncObj = new object();
			obj = new GatewayWrapper(this, syncObj);
			
			obj.SetCurrencyCode(1);
			obj.SetCurrencyExponent(0);
			obj.SetReference("");
			obj.SetTerminalId("");
			
			}
			catch(EngineException e) {
			}
			
			if (LicenseChecker.IsBypassed()) {
				rtk_pass = true;
				return;
			}
			
			if (null != rtk) {
				// License passed at design time
				this.rtk = rtk;
				LicenseKeyStore.ValidateRuntimeKey(71, typeof(Cardvalidator), rtk);
				rtk_pass = true;
				return;
			}
			
			// Check if in design mode
			if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				// Global lock, to protect the license context object
				lock (typeof(System.ComponentModel.LicenseManager)) {
					// Save the current context
					System.ComponentModel.LicenseContext savedCtx = System.ComponentModel.LicenseManager.CurrentContext;
					
					try {
						System.ComponentModel.LicenseManager.CurrentContext = new LicenseContextImpl();
						// Prevent other threads from changing the current context
						System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.Validate(typeof(Cardvalidator), this);
					} catch (System.Exception e) {
					} finally {
						// Release current context 
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.CurrentContext = savedCtx;
					}
				}
				return;
			}
			
			lob = System.ComponentModel.LicenseManager.Validate(typeof(Cardvalidator), this) as System.ComponentModel.License;
		}

		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(""), Description("Runtime license key (derived automatically from the development license)."), Category("CardValidator")]
		public String RuntimeLicense {
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int ei = 0;
					rtk = LicenseKeyStore.GetDevelopmentKey(71, typeof(Cardvalidator), ref ei);
				} catch (System.Exception e) {
				}
				return rtk == null ? "" : rtk;
			}
			set {
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		
		public override void Dispose() {
			try {
				MyDispose();
			} finally {
				base.Dispose();
			}
		}
		
		static private readonly object licenseManagerLock = new object();
        static private string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
        static private Object GetHttpContextBase()
        {
           return System.Web.HttpContext.Current;
        }

        static private Object GetHttpContext()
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
        
        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            if (System.Web.HttpContext.Current == null)
            {
                output.Write(String.Format(aspxRenderTemplate, this, this.ID, "E-Payment Integrator V6 from /n software - <a href='http://www.nsoftware.com/'>www.nsoftware.com</a>."));
            }
        }
        
        // design-time properties
		[Editor(typeof(AboutCardvalidatorTypeEditor), typeof(System.Drawing.Design.UITypeEditor)), DefaultValue("E-Payment Integrator V6 - www.nsoftware.com"), ParenthesizePropertyName(true), Description("Information about the component. Click to visit the product web page.")]
		public string About {
			get { return "E-Payment Integrator V6 [Build 5512]"; }
			set { }
		}
		
		// events
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public Object SyncRoot {
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}
		
		// This method is called by the class to fire events
		// This method is not visible in the component inspector 
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, String description) {
			if (OnError != null) {
				CardvalidatorErrorEventArgs e = new CardvalidatorErrorEventArgs();
				e.Charset = obj.GetCharset();
				
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				}
				catch (System.Exception e2) {
					EngineException e3 = new EngineException(e2, -1, "External application error: " + e2.Message);
					obj.ReportError(e3);
				}
			}
		}
		
		[Browsable(true), DefaultValue(1), Description("Expiration month of the credit card specified in CardNumber ."), Category("CardValidator")]
		public int CardExpMonth {
			get {
				try {
					return obj.GetTransactionId();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
			set {
				try {
					obj.SetCurrencyCode(value);
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(true), DefaultValue(0), Description("Expiration month of the credit card specified in CardNumber ."), Category("CardValidator")]
		public int CardExpYear {
			get {
				try {
					return obj.GetSequenceNumber();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
			set {
				try {
					obj.SetCurrencyExponent(value);
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(true), DefaultValue(""), Description("Credit card number to be validated."), Category("CardValidator")]
		public String CardNumber {
			get {
				try {
					return obj.GetAuthCode();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
			set {
				try {
					obj.SetReference(value);
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true), DefaultValue(CardvalidatorCardTypes.vctUnknown), Description("Indicates the results of the Luhn Digit Check algorithm."), Category("CardValidator")]
		public CardvalidatorCardTypes CardType {
			get {
				try {
					return (CardvalidatorCardTypes) obj.GetStatusCode();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true), DefaultValue(""), Description("Human-readable description of the CardType ."), Category("CardValidator")]
		public String CardTypeDescription {
			get {
				try {
					return obj.GetMessage();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true), DefaultValue(false), Description("Indicates whether the card is expired or not."), Category("CardValidator")]
		public bool DateCheckPassed {
			get {
				try {
					return obj.HasResult();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true), DefaultValue(false), Description("Indicates the results of the Luhn Digit Check algorithm."), Category("CardValidator")]
		public bool DigitCheckPassed {
			get {
				try {
					return obj.IsApproved();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(true), DefaultValue(""), Description("Magnetic stripe data read off the credit card."), Category("CardValidator")]
		public String TrackData {
			get {
				try {
					return obj.GetReference();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
			set {
				try {
					obj.SetTerminalId(value);
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true), DefaultValue(CardvalidatorTrackTypes.ttUnknown), Description("Indicates the type of the specified TrackData ."), Category("CardValidator")]
		public CardvalidatorTrackTypes TrackType {
			get {
				try {
					return (CardvalidatorTrackTypes) obj.GetResultCode();
				} catch (EngineException e) {
					throw new InPayCardvalidatorException(e);
				}
			}
		}

		public String Config(String configurationString) {
			if (!rtk_pass) {
				LicenseKeyStore.ValidateRuntimeKey(71, typeof(Cardvalidator), rtk);
				rtk_pass = true;
			}
			if (configurationString == "NodeID") return NodeIdProvider.GetNodeId(); // Intended for support use only
			try {
				return obj.Config(configurationString);
			} catch (EngineException e) {
				throw new InPayCardvalidatorException(e);
			}
		}

		public void Reset() {
			if (!rtk_pass) {
				LicenseKeyStore.ValidateRuntimeKey(71, typeof(Cardvalidator), rtk);
				rtk_pass = true;
			}
			try {
				obj.Initialize();
			} catch (EngineException e) {
				throw new InPayCardvalidatorException(e);
			}
		}

		public void ValidateCard() {
			if (!rtk_pass) {
				LicenseKeyStore.ValidateRuntimeKey(71, typeof(Cardvalidator), rtk);
				rtk_pass = true;
			}
			try {
				obj.Execute();
			} catch (EngineException e) {
				throw new InPayCardvalidatorException(e);
			}
		}
	}

	
	// Editor for the About property
	[ComVisible(false)]
	public class AboutCardvalidatorTypeEditor : TypeEditorBase {
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
			return EditAbout(71, context, provider, value);
		}
	}
	

	// This class provides extra licensing information for a bean
	internal sealed class CardvalidatorExtraValues : System.ComponentModel.LicenseProvider
	{
		public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			int ei = 0;
			ByteLicense u = null;
			if (null == context) return null;
			// Search (short-circuit) for user-provided license at runtime (saved on a previous build)
			if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				String key = null;
				try {
					key = context.GetSavedLicenseKey(type, null);
				} catch (System.Security.SecurityException) {
				}
				if (key != null) {
					u = new ByteLicense(System.Text.Encoding.Default.GetBytes(key + "\0"));
					Cardvalidator c = (Cardvalidator) instance;
					c.RuntimeLicense = key;
				}
				if ( u != null ) {
					return u;
				}
			}
			// Search for development license
			if ( u == null ) {
				String key = null;
				try {
					key = LicenseKeyStore.GetDevelopmentKey(71, type, ref ei);
				} catch (System.Exception e) {
				}
				if ( key != null ) {
					context.SetSavedLicenseKey(type, key);
				}
			}
			// This works as long as the Cardvalidator constructor tests the bypass check and sets the rtk_pass bool
			return new ByteLicense(null);
		}
	}

 	[Serializable]
	public class InPayCheck21Exception : nsoftware.InPay.InPayException {
		public InPayCheck21Exception() { }
		
		public InPayCheck21Exception(string msg) : base(msg) { }

		public InPayCheck21Exception(string msg, Exception e) : base(msg, e) { }

		protected InPayCheck21Exception(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			base.GetObjectData(info, context);
		}

		
		#region Internal methods

		internal InPayCheck21Exception(EngineException e) : base(e) { }
		#endregion
	}

	#region "Check21Error Event arguments"
	public class Check21ErrorEventArgs : System.EventArgs {
		public int ErrorCode { get { return _ErrorCode; } }
		
		public string Description { get { return _Description; } }
		
		internal string Charset = null;
		internal int _ErrorCode = 0;
		internal string _Description = null;
	}
	#endregion

	#region "SSLServerAuthentication Event arguments"
	public class Check21SSLServerAuthenticationEventArgs : System.EventArgs {
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		
		public string CertEncoded { get { return CertificateEncoding.Decode(CertEncodedB, Charset); } }
		
		public string CertSubject { get { return _CertSubject; } }
		
		public string CertIssuer { get { return _CertIssuer; } }
		
		public string Status { get { return _Status; } }
		
		public bool Accept { get { return _Accept; } set { _Accept = value; } }
		
		internal string Charset = null;
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		internal bool _Accept = false;
	}
	#endregion

	#region "SSLStatus Event arguments"
	public class Check21SSLStatusEventArgs : System.EventArgs {
		public string Message { get { return _Message; } }
		
		internal string Charset = null;
		internal string _Message = null;
	}
	#endregion

	#region "Status Event arguments"
	public class Check21StatusEventArgs : System.EventArgs {
		public string Message { get { return _Message; } }
		
		internal string Charset = null;
		internal string _Message = null;
	}
	#endregion
}
