namespace nsoftware.InPay {

/// <summary>
///   The exception that is thrown when an InPay Recurringbilling error occurs.
/// </summary>
/// <remarks>
///   The InPayRecurringbillingException type represents InPay Recurringbilling exceptions. The InPayRecurringbillingException is typically thrown when a property is set to an invalid value.
/// </remarks>
[System.Serializable]
public class InPayRecurringbillingException : InPayException {
	
	public InPayRecurringbillingException() : base() {
   }

   public InPayRecurringbillingException(string msg) : base(msg) {
   }

   public InPayRecurringbillingException(string msg, System.Exception e) : base(msg, e) {
   }

   protected InPayRecurringbillingException(System.Runtime.Serialization.SerializationInfo info, 
      System.Runtime.Serialization.StreamingContext context) : base(info, context) {
   }

   [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
   public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, 
      System.Runtime.Serialization.StreamingContext context)
   {
      base.GetObjectData(info, context);
   }
	
	internal InPayRecurringbillingException(PaymentGateway.EngineException e) : base(e) {
	}

} //end class InPayRecurringbillingException

/// <summary>
///   The event arguments for the Recurringbilling Error event.
/// </summary>
/// <remarks>
///   The event fires when an error occurs during data delivery.
/// </remarks>
public class RecurringbillingErrorEventArgs : System.EventArgs {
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
  /// Filled before the event is raised; ErrorCode and Description only read these fields.
  /// </summary>
  internal int _ErrorCode = 0;
  internal string _Description = null;



  /// <summary>
  ///   Default constructor for RecurringbillingErrorEventArgs
  /// </summary>

  public RecurringbillingErrorEventArgs() : base() {}
} // RecurringbillingErrorEventArgs
/// <summary>
///   Information contained in the SSLServerAuthentication event.
/// </summary>
public class RecurringbillingSSLServerAuthenticationEventArgs : System.EventArgs {
  /// <summary>
  ///   The server certificate as raw bytes.
  /// </summary>
  public byte[] CertEncodedB { get { return _CertEncodedB; } }


  /// <summary>
  ///   The server certificate as text.
  /// </summary>
  public string CertEncoded { get { return PaymentGateway.CertificateEncoding.Decode(this.CertEncodedB, Charset); } }

  /// <summary>
  ///   The subject of the server certificate.
  /// </summary>
  public string CertSubject { get { return _CertSubject; } }

  /// <summary>
  ///   The issuer of the server certificate.
  /// </summary>
  public string CertIssuer { get { return _CertIssuer; } }

  /// <summary>
  ///   The status of this certificate.
  /// </summary>
  public string Status { get { return _Status; } }

  /// <summary>
  ///   Set this to true to accept the connection or false to tear down the connection.
  /// </summary>
  public bool Accept { get { return _Accept; } set { _Accept = value; } }



	
	// Fields
	internal string Charset = null;
  /// <summary>
  /// All fields start null or false until the code raising the event fills them in.
  /// </summary>
  internal byte[] _CertEncodedB = null;
  internal string _CertSubject = null;
  internal string _CertIssuer = null;
  internal string _Status = null;
  /// <summary>
  /// A handler that never sets Accept leaves it false, so the connection is not accepted.
  /// </summary>
  internal bool _Accept = false;



  /// <summary>
  ///   Default constructor for RecurringbillingSSLServerAuthenticationEventArgs.
  /// </summary>

  public RecurringbillingSSLServerAuthenticationEventArgs() : base() {}
} // RecurringbillingSSLServerAuthenticationEventArgs
/// <summary>
/// Event arguments carrying a secure-connection status message.
/// </summary>
public class RecurringbillingSSLStatusEventArgs : System.EventArgs {
  /// <summary>
  ///   The secure connection status message that was received from the control channel.
  /// </summary>
  public string Message { get { return _Message; } }



	
	// Fields
	internal string Charset = null;
  internal string _Message = null;



  /// <summary>
  ///   Default constructor for RecurringbillingSSLStatusEventArgs. 
  /// </summary>

  public RecurringbillingSSLStatusEventArgs() : base() {}
} // RecurringbillingSSLStatusEventArgs
} // end namespace
