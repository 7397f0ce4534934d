/*
 * Defines the argument objects for the Canadapostrates error, notification, SSL server
 * authentication and SSL status events. Callers see read-only properties, while the underscore
 * fields and Charset are internal so firing code in this assembly can fill them before raising the
 * event. Accept is the only value a handler can change, which lets it pass a decision back.
 */
using System;
namespace nsoftware.InShip{
	public class CanadapostratesErrorEventArgs : EventArgs {
		public int ErrorCode { get { return _ErrorCode; } }
		public string Description { get { return _Description; } }
		internal string Charset = null;
		internal int _ErrorCode = 0;
		internal string _Description = null;
	}
	public class CanadapostratesNotificationEventArgs : EventArgs {
		public string Message { get { return _Message; } }
		internal string Charset = null;
		internal string _Message = null;
	}
	public class CanadapostratesSSLServerAuthenticationEventArgs : EventArgs {
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Decodes the raw certificate bytes as text using the Charset set by the firing code, each
		/// time it is read.
		/// </summary>
		public string CertEncoded { get { return MimeCore.TextDecoder.Decode(CertEncodedB, Charset); } }
		public string CertSubject { get { return _CertSubject; } }
		public string CertIssuer { get { return _CertIssuer; } }
		public string Status { get { return _Status; } }
		/// <summary>
		/// Writable so the handler's choice can be copied back after the event returns.
		/// </summary>
		public bool Accept { get { return _Accept; } set { _Accept = value; } }
		internal string Charset = null;
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		internal bool _Accept = false;
	}
	public class CanadapostratesSSLStatusEventArgs : EventArgs {
		public string Message { get { return _Message; } }
		internal string Charset = null;
		internal string _Message = null;
	}
}
