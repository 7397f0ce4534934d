/*
 * Carries the server certificate and status to OnSSLServerAuthentication subscribers; Accept is
 * the only writable member, and FireSSLServerAuthentication copies it back to the engine.
 */
namespace nsoftware.InShip  { 
	using System;

	public class CanadaposttrackSSLServerAuthenticationEventArgs : System.EventArgs { 
		public byte[] CertEncodedB { get { return _CertEncodedB; } }
		/// <summary>
		/// Decodes the raw certificate bytes with the Charset that the Fire method copied from the
		/// engine.
		/// </summary>
		public string CertEncoded { get { return MimeCore.TextDecoder.Decode(CertEncodedB, Charset); } }
		public string CertSubject { get { return _CertSubject; } }
		public string CertIssuer { get { return _CertIssuer; } }
		public string Status { get { return _Status; } }
		public bool Accept {
			get { return _Accept; }
			set { _Accept = value; }
		}

		internal string Charset = null;
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		internal bool _Accept = false;
	}  
}
