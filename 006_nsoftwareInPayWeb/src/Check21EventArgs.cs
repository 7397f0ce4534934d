/*
 * Carries the data for error, server-certificate and secure-connection status events. Each class
 * exposes read-only properties over internal fields that code in this assembly fills before
 * raising the event. Each also keeps a Charset string for text conversion. Accept is the only
 * writable property, and it is how a handler's decision reaches the code that raised the event.
 */
using System;
using PaymentGateway;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Security.Permissions;
using System.Runtime.CompilerServices;


#pragma warning disable 0219, 1591

namespace nsoftware.InPay {
	public class EcheckErrorEventArgs : EventArgs {

		public int ErrorCode {
			get { return _ErrorCode; }
		}

		public string Description {
			get { return _Description; }
		}

		internal string Charset = null;

		internal int _ErrorCode = 0;
		internal string _Description = null;

	}

	public class EcheckSSLServerAuthenticationEventArgs : EventArgs {

		public byte[] CertEncodedB {
			get { return _CertEncodedB; }
		}
		/// <summary>
		/// Converts CertEncodedB through CertificateEncoding.G with Charset on every read.
		/// </summary>
		public string CertEncoded {
			get { return CertificateEncoding.G(CertEncodedB, Charset);}
		}

		public string CertSubject {
			get { return _CertSubject; }
		}

		public string CertIssuer {
			get { return _CertIssuer; }
		}

		public string Status {
			get { return _Status; }
		}

		public bool Accept {
			get { return _Accept;}
			set { _Accept=value;}
		}

		internal string Charset = null;

		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		internal bool _Accept = false;

	}

	public class EcheckSSLStatusEventArgs : EventArgs {

		public string Message {
			get { return _Message; }
		}

		internal string Charset = null;

		internal string _Message = null;

	}
}
