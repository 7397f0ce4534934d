/*
 * Wraps a PaymentGateway.GatewayRequest engine object in an ASP.NET Control so pages can create,
 * update, cancel and query recurring billing subscriptions through its properties, methods and
 * events. The constructor builds the engine, writes starting values into it, and then settles
 * licensing by one of three routes, recording in rtk_pass whether a runtime key still has to be
 * registered. Each public method first registers that key if rtk_pass is still false, then makes
 * one engine call. Each property forwards to a get/set pair on the engine and turns
 * EngineException into an InPay exception type. The engine calls back through the Fire methods,
 * which raise this control's events and hand handler exceptions back to the engine.
 */
using PaymentGateway;

namespace nsoftware.InPay
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;


    /// <summary>
    /// The LicenseProvider attribute names the class that LicenseManager.Validate consults for this
    /// type in the constructor. DefaultEvent makes OnSSLStatus the event a designer opens first.
    /// </summary>
    [System.ComponentModel.DefaultEvent("OnSSLStatus")]
    [System.ComponentModel.LicenseProviderAttribute(typeof(RecurringbillingExtraValues))]
	public class Recurringbilling:Control, PaymentGateway.IHostedComponent, PaymentGateway.ICertificateHost
    {
		#region Event Handler Delegates

		/// <summary>
		/// Handler signatures for the three public events. Each handler receives this control as
		/// sender and a typed args object built in the matching Fire method below.
		/// </summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, RecurringbillingSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, RecurringbillingSSLStatusEventArgs e);
		public delegate void OnErrorHandler(object sender, RecurringbillingErrorEventArgs e);
		#endregion

        /// <summary>
        /// The engine instance that every property and method forwards to. It is created once in
        /// the constructor and disposed in MyDispose.
        /// </summary>
        private PaymentGateway.GatewayRequest obj;
        /// <summary>
        /// Passed to the engine's constructor along with this control. Nothing else in this class
        /// reads it.
        /// </summary>
        private object syncObj;



        /// <summary>
        /// Reads the current ASP.NET request context, which is null outside a request, such as at
        /// design time.
        /// </summary>
        private static object GetHttpContextBase()
        {
          return System.Web.HttpContext.Current;
        }

        /// <summary>
        /// Any exception raised while reading the request context becomes null, so the constructor
        /// treats that case like having no request.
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



		#region Constructors

		/// <summary>
		/// The three shorter constructors all chain to the two-argument one, passing null for
		/// whichever of container and key they do not take.
		/// </summary>
		public Recurringbilling() : this(null, null)
		{
        }

        public Recurringbilling(System.String rtk): this(null, rtk)
        {
        }

        public Recurringbilling(System.ComponentModel.IContainer container): this(container, null)
        {
        }

		/// <summary>
		/// True once licensing needs no further work. While it is false, the first public method
		/// call registers rtk with LicenseKeyStore and sets the flag, so that happens at most once
		/// per instance. Properties do not check it.
		/// </summary>
		private bool rtk_pass = false;
		/// <summary>
		/// Container registration and engine setup run before any licensing branch, so the engine
		/// already exists if validation on the non-request route throws out of the constructor.
		/// </summary>
		public Recurringbilling(System.ComponentModel.IContainer container, System.String rtk)
		{

			if (container != null)
			{
				// Adding this control to the container lets the container dispose it along with
				// its other components.
				container.Add(this);
			}
			
			// Each engine call below writes a property's starting value using the same call that
			// property's setter uses: 0 for ECheckPaymentType and Gateway; empty strings for
			// GatewayURL, InvoiceNumber, MerchantLogin, MerchantPassword, SubscriptionDesc,
			// SubscriptionName and TransactionId; false for TestMode; and 30 for Timeout. The
			// DefaultValue attributes on those properties name the same values, so a change to one
			// goes with the other. An EngineException during setup is swallowed.
			try{
				syncObj = new object();
				obj = new PaymentGateway.GatewayRequest(this, syncObj);

				obj.GetRequestKey(0);
				obj.SetGatewayCode(0);
				((PaymentGateway.PaymentGatewayBase) obj).FindNameOnCard("");
				obj.FindRequestValue("");
				((PaymentGateway.PaymentGatewayBase) obj).FindAuthCode("");
				obj.FindCardType("");
				obj.FindNameOnCard("");
				obj.FindAuthCode("");
				obj.SetTestMode(false);
				obj.lK(30);
				obj.FindCurrencyExponent("");
			}catch(PaymentGateway.EngineException){
			}
			// When LicenseChecker.A() returns true, both the key route and the LicenseManager
			// route are skipped and rtk_pass is set. Methods then never register a key for this
			// instance.
			if (PaymentGateway.LicenseChecker.A())
			{
				rtk_pass = true;
				return;
			}
			// An explicit key is stored as the RuntimeLicense value and registered with
			// LicenseKeyStore, using the same 27 and type that the method prologues use. rtk_pass
			// is then set so those prologues skip the registration.
			if (rtk != null)
        {
          this.rtk = rtk;
          PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          rtk_pass = true;
          return;
        }
			else
			{
		        // Inside a running request, validation runs under a temporary LicenseContextImpl.
		        // Otherwise it runs in whatever context LicenseManager currently holds.
		        if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)
				{
		          // Locking on the LicenseManager type serializes this swap with any other code
		          // that locks the same object, because CurrentContext is process-wide state.
		          lock (typeof(System.ComponentModel.LicenseManager))
		          {
		            System.ComponentModel.LicenseContext old = System.ComponentModel.LicenseManager.CurrentContext;
		            try
		            {
		              // LockContext with a private key stops other code from changing
		              // CurrentContext until UnlockContext is called with the same key in the
		              // finally block.
		              System.ComponentModel.LicenseManager.CurrentContext = new PaymentGateway.LicenseContextImpl();
		              System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
		              // The License returned here is not kept and any exception is swallowed. On
		              // this route lob stays null and rtk_pass stays false, so the first method
		              // call registers rtk. That value is still null unless RuntimeLicense was
		              // read or set in between.
		              System.ComponentModel.LicenseManager.Validate(typeof (Recurringbilling), this);
		            }
		            catch (System.Exception ex)
		            {
		            }
		            finally
		            {
		              // Unlocking comes before restoring the previous context, because
		              // LicenseManager refuses to change CurrentContext while it is locked.
		              System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
		              System.ComponentModel.LicenseManager.CurrentContext = old;
		            }
		          }
		        }
		        else
		        {
		          // On this route LicenseManager.Validate throws LicenseException when no valid
		          // license is found, and that exception leaves the constructor. On success the
		          // License is kept in lob so MyDispose can release it.
		          lob = System.ComponentModel.LicenseManager.Validate(typeof (Recurringbilling), this);
		        } 
      		}
		}

		/// <summary>
		/// Static key shared by all instances for LockContext and UnlockContext. As a static field
		/// initializer, it is set before any constructor runs.
		/// </summary>
		private static readonly object licenseManagerLock = new object();
		#endregion

		

		/// <summary>
		/// Releases the kept License and then the engine. lob is set to null, so a second call
		/// skips the License.
		/// </summary>
		private void MyDispose()
      {
         if (lob != null) 
         {
            lob.Dispose();
            lob = null;
         }
         if(obj != null) obj.Dispose();
      }

      /// <summary>
      /// Runtime license key (derived automatically from the development license).
      /// </summary>
      [System.ComponentModel.DefaultValue("")]
      [System.ComponentModel.Category("RecurringBilling")]
      [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
      [System.ComponentModel.Browsable(false)]
      [System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
      public string RuntimeLicense
      {
         // Returns the cached key when it is non-empty. Otherwise it asks LicenseKeyStore.M and
         // caches the result, swallowing any exception. A null result is reported as an empty
         // string, so callers never get null.
         get
         { 
            if (rtk != null && rtk.Length > 0) return rtk;
            try
            {
              int status = 0;
              rtk = PaymentGateway.LicenseKeyStore.M(27, typeof(Recurringbilling), ref status);
            }catch (System.Exception) { }
            return (rtk == null) ? "" : rtk;
         }
         // Null and empty values are ignored and leave the current key in place. The value "-"
         // clears the key: "-" has length 1, so rtk is first set to "-", then the next check sets
         // it to null, and the next read asks LicenseKeyStore again.
         set 
         {
            if (value != null && value.Length > 0) 
            {
              this.rtk = value;
            }
            if (value == "-") this.rtk = null;
         }
      }

	#region aspx design-time rendering
	/// <summary>
	/// Format string for the design-time placeholder box: {0} is the control's ToString, {1} its ID
	/// and {2} a fixed product notice.
	/// </summary>
	private static string aspxRenderTemplate = "<div style='display:inline-block;padding:4px;font:messagebox;color:buttontext;background-color:buttonface;border:solid 1px;border-color:buttonhighlight buttonshadow buttonshadow buttonhighlight;white-space:nowrap;'><b>{0}</b> - {1}<br>{2}</div>";
      /// <summary>
      /// License object from the non-request validation route. It is null on the other routes and
      /// after disposal.
      /// </summary>
      private System.ComponentModel.License lob;
      /// <summary>
      /// The runtime key, as given to the constructor or RuntimeLicense or as fetched by the
      /// RuntimeLicense getter. This is also the value the method prologues register.
      /// </summary>
      private string rtk;

      /// <summary>
      /// base.Dispose runs in finally, so the Control is disposed even if releasing the license or
      /// the engine throws.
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

      /// <summary>
      /// Output is written only when there is no request context, as in a designer. At run time the
      /// control renders nothing.
      /// </summary>
      protected override void Render(HtmlTextWriter output)
      {
         if (System.Web.HttpContext.Current == null)
         {
            output.Write(string.Format(aspxRenderTemplate, this, this.ID, "E-Payment Integrator V6 from nsoftware - <a href='http://www.nsoftware.example/'>www.nsoftware.example</a>."));
         }
      }
	#endregion //aspx design-time rendering

	#region About editor code
	/// <summary>
	/// Information about the component.
	/// </summary>
	
	[System.ComponentModel.DefaultValue("E-Payment Integrator V6 - www.nsoftware.example")]
	[System.ComponentModel.ParenthesizePropertyName(true)]
	[System.ComponentModel.Editor(typeof(AboutRecurringbillingTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
	[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
	public string About{
		// Returns fixed text. The empty setter lets designers treat the property as writable while
		// any value written is dropped.
		get {
			return "E-Payment Integrator V6 [Build 5512]";
		}
		set {
		}
	}
	#endregion  //about editor

		#region Events list 
		/// <summary>Information about errors during data delivery.</summary>
		[System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError
		{
			// Here and on the other two events, Synchronized add and remove lock on this instance,
			// so concurrent subscribe and unsubscribe calls do not lose updates to the delegate
			// field.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { onError += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { onError -= value; }
		}
		/// <summary>
		/// Backing delegate, null when nobody is subscribed. The Fire methods test it before
		/// building arguments.
		/// </summary>
		private OnErrorHandler onError;
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { onSSLServerAuthentication += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { onSSLServerAuthentication -= value; }
		}
		private OnSSLServerAuthenticationHandler onSSLServerAuthentication;
		/// <summary>Shows the progress of the secure connection.</summary>
		[System.ComponentModel.Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { onSSLStatus += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { onSSLStatus -= value; }
		}
		private OnSSLStatusHandler onSSLStatus;
		#endregion


        /// <summary>
        /// Gets or sets an object that can be used to synchronize access to this component.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public object SyncRoot
        {
          // Both accessors forward straight to the engine. This control keeps no copy of the
          // value.
          get{return obj.X();}
          set{obj.p(value);}
        }

        /// <summary>
        /// Raised by the engine. With no OnError subscriber nothing happens. A handler exception is
        /// wrapped in an EngineException with code -1 and the message prefix "External application
        /// error: ", then passed to obj.y. OnError itself is not raised again, unlike in the other
        /// Fire methods.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId="System.Object.Double")]
        public void FireError(int errorCode, string description)
        {
          if (onError != null)
          {
            RecurringbillingErrorEventArgs args = new RecurringbillingErrorEventArgs();
            
		
            // Charset is taken from obj.v() at the moment the event fires.
            args.Charset = obj.v();
            
            args._ErrorCode = errorCode;
            args._Description = description;

            try
            {
              onError(this, args);
            }
            catch(System.Exception ex)
            {
              PaymentGateway.EngineException error = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
              obj.y(error);
            }
          }
          
        }
		
        /// <summary>
        /// Raised by the engine. accept is a one-element array that carries the decision both ways:
        /// accept[0] seeds args.Accept, and the handler's final choice is copied back into it. With
        /// no subscriber the array is never indexed. With one, it must have at least one element.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId="System.Object.Double")]
        public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
          if (onSSLServerAuthentication != null)
          {
            RecurringbillingSSLServerAuthenticationEventArgs args = new RecurringbillingSSLServerAuthenticationEventArgs();
            
		
            args.Charset = obj.v();
            
            args._CertEncodedB = certEncoded;
            args._CertSubject = certSubject;
            args._CertIssuer = certIssuer;
            args._Status = status;
            args._Accept = accept[0];

            try
            {
              onSSLServerAuthentication(this, args);
            }
            catch(System.Exception ex)
            {
              // After a handler exception, OnError is raised with the code and text taken from the
              // wrapped error, and then the error goes to obj.y. An exception thrown by the
              // OnError handler here is not caught and leaves this method before obj.y is reached.
              PaymentGateway.EngineException error = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
              if (onError != null)
              {
                RecurringbillingErrorEventArgs errorArgs = new RecurringbillingErrorEventArgs();
                errorArgs._ErrorCode = error.A();
                errorArgs._Description = error.X();
                onError(this, errorArgs);
              }
              obj.y(error);
            }
            
            // Runs after the handler, including when the handler threw, so whatever Accept held at
            // that point is returned to the engine.
            accept[0] = args._Accept;

          }
		
        }
		
        /// <summary>
        /// Same shape as FireSSLServerAuthentication but with nothing to return. One message string
        /// goes in, and handler errors are reported through OnError and then obj.y.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId="System.Object.Double")]
        public void FireSSLStatus(string message)
        {
          if (onSSLStatus != null)
          {
            RecurringbillingSSLStatusEventArgs args = new RecurringbillingSSLStatusEventArgs();
            
		
            args.Charset = obj.v();
            
            args._Message = message;

            try
            {
              onSSLStatus(this, args);
            }
            catch(System.Exception ex)
            {
              PaymentGateway.EngineException error = new PaymentGateway.EngineException(ex, -1, "External application error: " + ex.Message);
              if (onError != null)
              {
                RecurringbillingErrorEventArgs errorArgs = new RecurringbillingErrorEventArgs();
                errorArgs._ErrorCode = error.A();
                errorArgs._Description = error.X();
                onError(this, errorArgs);
              }
              obj.y(error);
            }
          }
		
        }


		 
		/// <summary>
		/// Contains the customer's credit card information.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Contains the customer's credit card information.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("RecurringBilling")]
		public CCCard Card
		{
			// Each read wraps the engine's CardEntry from GetMerchantAlias in a new CCCard, or
			// returns null. Each write passes the unwrapped object, or null, to SetConnection.
			// Engine errors surface as InPayRecurringbillingException. The object-valued
			// properties below follow this pattern with their own engine calls.
			get{
				try{
					PaymentGateway.CardEntry inner = obj.GetMerchantAlias();
					return (inner != null) ? new CCCard(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.SetConnection((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            /// <summary>
	            /// Designer serialization hook: the property is written out only while its getter
	            /// returns non-null. Because it calls the getter, it can throw whatever the getter
	            /// throws.
	            /// </summary>
	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializeCard() {
	            return (this.Card != null);
	        }
		 
		/// <summary>
		/// Contains the customer's name, address, and other identifying information.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Contains the customer's name, address, and other identifying information.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("RecurringBilling")]
		public EPCustomer Customer
		{
			// Read through GetTerminalId and written through SetBillingInfo.
			get{
				try{
					PaymentGateway.Customer inner = obj.GetTerminalId();
					return (inner != null) ? new EPCustomer(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.SetBillingInfo((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializeCustomer() {
	            return (this.Customer != null);
	        }
		 
		/// <summary>
		/// Bank account and routing information for an electronic check transaction.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Bank account and routing information for an electronic check transaction.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("RecurringBilling")]
		public EPBank ECheckBank
		{
			// Read through the uncast GetRequestPairs and written through SetShippingInfo.
			// SpecialFields calls GetRequestPairs through the PaymentGatewayBase cast instead.
			get{
				try{
					PaymentGateway.BankAccount inner = obj.GetRequestPairs();
					return (inner != null) ? new EPBank(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.SetShippingInfo((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializeECheckBank() {
	            return (this.ECheckBank != null);
	        }
		 
		/// <summary>
		/// This property is used to specify the payment schedule for a recurring billing.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("This property is used to specify the payment schedule for a recurring billing.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("RecurringBilling")]
		public EPPaymentSchedule PaymentSchedule
		{
			// Read through GetEncodedResponse and written through SetCard.
			get{
				try{
					PaymentGateway.BillingAddress inner = obj.GetEncodedResponse();
					return (inner != null) ? new EPPaymentSchedule(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.SetCard((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializePaymentSchedule() {
	            return (this.PaymentSchedule != null);
	        }
		 
		/// <summary>
		/// A set of properties related to proxy access.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Description("A set of properties related to proxy access.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public Proxy Proxy
		{
			// Read through db and written through hh. Unlike the hidden properties above, this one
			// is Browsable with Content serialization, so designers show it and persist its
			// sub-properties.
			get{
				try{
					PaymentGateway.ProxyData inner = obj.db();
					return (inner != null) ? new Proxy(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.hh((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializeProxy() {
	            return this.Proxy != null;
	        }
		 
		/// <summary>
		/// Contains the response to the recurring transaction.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Contains the response to the recurring transaction.")]
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.Category("RecurringBilling")]
		public EPRecurringResponse Response
		{
			// Read-only, through Check. ShouldSerializeResponse returns false, so designers never
			// persist it.
			get{
				try{
					PaymentGateway.CustomerFields inner = obj.Check();
					return (inner != null) ? new EPRecurringResponse(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeResponse() {
            return false;
        }
		 
		/// <summary>
		/// Contains the customer's shipping name, address, and other identifying information.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Contains the customer's shipping name, address, and other identifying information.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("RecurringBilling")]
		public EPShipInfo ShippingInfo
		{
			get{
				try{
					// Read through Recurring and written through SetRecurring.
					PaymentGateway.ContactInfo inner = obj.Recurring();
					return (inner != null) ? new EPShipInfo(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.SetRecurring((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializeShippingInfo() {
	            return (this.ShippingInfo != null);
	        }
		 
		/// <summary>
		/// A list of additional fields to send in the request.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Description("A list of additional fields to send in the request.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("RecurringBilling")]
		public EPSpecialFieldList SpecialFields
		{
			// Each read returns a new list object built from GetRequestPairs through the
			// PaymentGatewayBase cast, with false as the second argument. Engine errors here
			// surface as InPayException rather than InPayRecurringbillingException. There is no
			// setter.
			get{
				try{
					return new EPSpecialFieldList(((PaymentGateway.PaymentGatewayBase) obj).GetRequestPairs(), false);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayException(ex);
				}

			}
		}
		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public Certificate SSLAcceptServerCert
		{
			// Read through lZ and written through MM. The Certificate editor lets designers pick
			// the value.
			get{
				try{
					PaymentGateway.CertificateData inner = obj.lZ();
					return (inner != null) ? new Certificate(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.MM((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializeSSLAcceptServerCert() {
	            return (this.SSLAcceptServerCert != null);
	        }
		 
		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public Certificate SSLCert
		{
			// Read through ld and written through lb, following the same wrap and unwrap pattern.
			get{
				try{
					PaymentGateway.CertificateData inner = obj.ld();
					return (inner != null) ? new Certificate(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.lb((value==null)?null:value.Unwrap());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }

	            [EditorBrowsable(EditorBrowsableState.Never)]
	        private bool ShouldSerializeSSLCert() {
	            return (this.SSLCert != null);
	        }
		 
		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.Description("The server certificate for the last established connection.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public Certificate SSLServerCert
		{
			// Read-only, through Ml. Its serialization hook returns false.
			get{
				try{
					PaymentGateway.CertificateData inner = obj.Ml();
					return (inner != null) ? new Certificate(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLServerCert() {
            return false;
        }
		 
		/// <summary>
		/// Contains the recurring subscription details.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Contains the recurring subscription details.")]
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category("RecurringBilling")]
		public EPSubscriptionDetails SubscriptionDetails
		{
			get{
				try{
					// Read-only, through RebuildRequestPairs, and never serialized.
					PaymentGateway.TransactionDetails inner = obj.RebuildRequestPairs();
					return (inner != null) ? new EPSubscriptionDetails(inner) : null;
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
		}
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSubscriptionDetails() {
            return false;
        }
		 
		/// <summary>
		/// The type of check payment request (commonly referred to as SEC Code).
		/// </summary>
		///<remarks>
		///The default value is ptWEB (web).
		///</remarks>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(RecurringbillingECheckPaymentTypes.ptWEB)]
		[System.ComponentModel.Description("The type of check payment request (commonly referred to as SEC Code).")]
		[System.ComponentModel.Category("RecurringBilling")]
		public RecurringbillingECheckPaymentTypes ECheckPaymentType
		{
			get{
				try{
					// The engine's integer is cast straight to the enum, so a number with no
					// matching member comes back as that bare value instead of failing. This reads
					// the uncast GetGatewayCode and writes through GetRequestKey.
					return (RecurringbillingECheckPaymentTypes) (obj.GetGatewayCode());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.GetRequestKey((int)value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Gateway to process transactions with.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(RecurringbillingGateways.gwNoGateway)]
		[System.ComponentModel.Description("Gateway to process transactions with.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public RecurringbillingGateways Gateway
		{
			get{
				try{
					// Reads GetGatewayCode through the PaymentGatewayBase cast, whereas
					// ECheckPaymentType makes the uncast call. Writes the enum's integer value
					// through SetGatewayCode.
					return (RecurringbillingGateways) (((PaymentGateway.PaymentGatewayBase) obj).GetGatewayCode());
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.SetGatewayCode((int)value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Default URL for a specific Gateway .
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Default URL for a specific Gateway .")]
		[System.ComponentModel.Category("RecurringBilling")]
		public string GatewayURL
		{
			get{
				try{
					// Both accessors go through the PaymentGatewayBase cast: GetNameOnCard to read
					// and FindNameOnCard to write.
					return ((PaymentGateway.PaymentGatewayBase) obj).GetNameOnCard();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					((PaymentGateway.PaymentGatewayBase) obj).FindNameOnCard(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Merchant-generated invoice number.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Merchant-generated invoice number.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public string InvoiceNumber
		{
			get{
				try{
					// Read through the uncast GetAuthorisationCode and written through
					// FindRequestValue.
					return obj.GetAuthorisationCode();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.FindRequestValue(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Merchant's Gateway login.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Merchant's Gateway login.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public string MerchantLogin
		{
			get{
				try{
					// Both accessors use the PaymentGatewayBase cast: GetAuthorisationCode to read
					// and FindAuthCode to write.
					return ((PaymentGateway.PaymentGatewayBase) obj).GetAuthorisationCode();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					((PaymentGateway.PaymentGatewayBase) obj).FindAuthCode(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Merchant's Gateway password.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Merchant's Gateway password.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public string MerchantPassword
		{
			get{
				try{
					// Read through GetCardType with the PaymentGatewayBase cast, written through
					// the uncast FindCardType.
					return ((PaymentGateway.PaymentGatewayBase) obj).GetCardType();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.FindCardType(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Description of recurring subscription.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Description of recurring subscription.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public string SubscriptionDesc
		{
			get{
				try{
					// Read through the uncast GetCardType and written through the uncast
					// FindNameOnCard.
					return obj.GetCardType();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.FindNameOnCard(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// The name of the recurring subscription or profile.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("The name of the recurring subscription or profile.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public string SubscriptionName
		{
			get{
				try{
					// Read through GetFieldCount and written through the uncast FindAuthCode.
					return obj.GetFieldCount();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.FindAuthCode(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Turns test mode on and off for transactions sent to the current Gateway .
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.Description("Turns test mode on and off for transactions sent to the current Gateway .")]
		[System.ComponentModel.Category("RecurringBilling")]
		public bool TestMode
		{
			get{
				try{
					// Read through GetCurrencyCode and written through SetTestMode.
					return obj.GetCurrencyCode();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.SetTestMode(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(30)]
		[System.ComponentModel.Description("A timeout for the component.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public int Timeout
		{
			get{
				try{
					// Read through the ITimeoutSettings interface as lv and written with lK. The
					// constructor writes 30 with lK, matching DefaultValue.
					return ((PaymentGateway.ITimeoutSettings) obj).lv();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.lK(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		/// <summary>
		/// Merchant-generated transaction Id used for all transactions.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Merchant-generated transaction Id used for all transactions.")]
		[System.ComponentModel.Category("RecurringBilling")]
		public string TransactionId
		{
			get{
				try{
					// Read through GetHashSecret and written through FindCurrencyExponent.
					return obj.GetHashSecret();
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			}
			set{
				try{
					obj.FindCurrencyExponent(value);
				}catch(PaymentGateway.EngineException ex){
					throw new InPayRecurringbillingException(ex);
				}
			 }
		 }
		
		/// <summary>
		/// Like every public method here, this starts with the one-time key registration guarded by
		/// rtk_pass and then makes one engine call. Here that call is AddRequestPair with the name
		/// and value passed unchanged.
		/// </summary>
		public void AddSpecialField(string name, string val){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				obj.AddRequestPair(name, val);
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		/// <summary>
		/// After the key prologue, passes the subscription id unchanged to SetInvoiceNumber2.
		/// </summary>
		public void CancelSubscription(string subscriptionId){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				obj.SetInvoiceNumber2(subscriptionId);
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		
		/// <summary>
		/// "NodeID" is checked after the key prologue and matched exactly and case-sensitively. It
		/// is answered by NodeIdProvider.K without consulting the engine. Any other string,
		/// including null, goes to obj.Z, and its result is returned.
		/// </summary>
		public string Config(string configurationString){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			if (configurationString == "NodeID") {
				return PaymentGateway.NodeIdProvider.K();
			}
			try{
				return obj.Z(configurationString);
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		/// <summary>
		/// Only calls SubmitCapture. Since the method takes no arguments, any input it uses comes
		/// from state already held by obj.
		/// </summary>
		public void CreateSubscription(){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				obj.SubmitCapture();
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		/// <summary>
		/// Passes the name to GetResponseValue and returns the result unchanged.
		/// </summary>
		public string GetResponseVar(string name){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				return obj.GetResponseValue(name);
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		/// <summary>
		/// Returns nothing itself. It only passes the id to SetVoidReference.
		/// </summary>
		public void GetSubscriptionStatus(string subscriptionId){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				obj.SetVoidReference(subscriptionId);
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		/// <summary>
		/// The @ prefix is required because do is a C# keyword.
		/// </summary>
		public void Interrupt(){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				obj.@do();
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		/// <summary>
		/// Calls ProcessRequest on the engine with no arguments.
		/// </summary>
		public void ResetSpecialFields(){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				obj.ProcessRequest();
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}
		/// <summary>
		/// Passes the subscription id unchanged to SetAuthorizationCode.
		/// </summary>
		public void UpdateSubscription(string subscriptionId){
			
          if (!rtk_pass)
          {
          	PaymentGateway.LicenseKeyStore.K(27, typeof(Recurringbilling), rtk);
          	rtk_pass = true;
          }
			try{
				obj.SetAuthorizationCode(subscriptionId);
			}catch(PaymentGateway.EngineException ex){
				throw new InPayRecurringbillingException(ex);
			}
		}

	}
}
