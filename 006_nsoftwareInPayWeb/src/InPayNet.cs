namespace nsoftware.InPay {
	using System;
	
	/// <summary>The event arguments for the IchargeError.Notification.</summary>
	public class IchargeErrorEventArgs : EventArgs {

		/// <summary>An error code.</summary>
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		/// <summary>Contains a description of the error.</summary>
		public string Description {
			get { return _Description; }
		}
		
		internal string Charset = null;
		/// <summary>
		/// Set only from inside the assembly; the public property is read-only, so handlers cannot
		/// change the reported code.
		/// </summary>
		internal int _ErrorCode = 0;
		internal string _Description = null;

		/// <summary>Constructor for the IchargeErrorEventArgs class.</summary>
		public IchargeErrorEventArgs() { }
	}
	
	/// <summary>The event arguments for the IchargeSSLServerAuthentication.Notification.</summary>
	public class IchargeSSLServerAuthenticationEventArgs : EventArgs {

		/// <summary>An encoded copy of the certificate. This is a PEM encoded string containing the certificate. It can be used for validation, or it can be displayed or saved to disk.</summary>
		public byte[] CertEncodedB {
			// Returns the stored array itself, not a copy, so changing its elements also changes
			// what CertEncoded yields afterwards.
			get { return _CertEncodedB; }
		}
		/// <summary>An encoded copy of the certificate. This is a PEM encoded string containing the certificate. It can be used for validation, or it can be displayed or saved to disk.</summary>
		public string CertEncoded {
			// Rebuilt from CertEncodedB and Charset on every read via G; nothing is cached, so
			// repeated reads repeat the conversion.
			get { return PaymentGateway.CertificateEncoding.G(CertEncodedB, Charset); }
		}

		/// <summary>The certificate subject.</summary>
		/// <remarks>A comma separated list of distinguished name attributes. The attributes will be in the order given in the certificate. The individual attributes are in the form of distinguished name elements as explained below.</remarks>
		public string CertSubject {
			get { return _CertSubject; }
		}

		/// <summary>The certificate issuer.</summary>
		/// <remarks>This is a comma separated list of distinguished name attributes. The attributes will be in the order given in the certificate. The individual attributes are in the form of distinguished name elements as explained below.</remarks>
		public string CertIssuer {
			get { return _CertIssuer; }
		}

		/// <summary>Describes the status of the certificate.</summary>
		/// <remarks>This contains a textual description of the certificate validation error (if any).</remarks>
		public string Status {
			get { return _Status; }
		}

		/// <summary>True if the host is to be accepted, false otherwise.</summary>
		/// <remarks><para>The return value of the certificate validation should be set here.</para><para>If there is an error or acceptance by default is desired, do not changed its default!</para></remarks>
		public bool Accept {
			get { return _Accept; }
			// The only settable member on these event arguments; it is how a handler reports its
			// decision.
			set { _Accept = value; }
		}
		
		/// <summary>
		/// Passed to G by CertEncoded; it remains null unless code within this assembly assigns it.
		/// </summary>
		internal string Charset = null;
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		/// <summary>
		/// Starts false, so a handler that never assigns Accept passes false back to the code that
		/// raised the event.
		/// </summary>
		internal bool _Accept = false;

		/// <summary>Constructor for the IchargeSSLServerAuthenticationEventArgs class.</summary>
		public IchargeSSLServerAuthenticationEventArgs() { }
	}
	
	/// <summary>The event arguments for the IchargeSSLStatus.Indication.</summary>
	public class IchargeSSLStatusEventArgs : EventArgs {

		/// <summary>Contains the status message from the SSL Provider.</summary>
		public string Message {
			get { return _Message; }
		}
		
		internal string Charset = null;
		internal string _Message = null;

		/// <summary>Constructor for the IchargeSSLStatusEventArgs class.</summary>
		public IchargeSSLStatusEventArgs() { }
	}
}
