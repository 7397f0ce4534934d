namespace nsoftware.InShip {
	/// <summary>
	/// Fired after the server presents its certificate to the client.
	/// </summary>
	public class UspsaddressSSLServerAuthenticationEventArgs : System.EventArgs {
		/// <summary>
		/// The complete certificate in Base64-encoded PEM form.
		/// </summary>
		public byte[] CertEncodedB {
			get { return this._CertEncodedB; }
		}
		
		/// <summary>
		/// The complete certificate in Base64-encoded PEM form.
		/// </summary>
		public string CertEncoded {
			// The bytes are decoded again on every read using Charset. A null CertEncodedB or
			// Charset reaches the decoder unchanged.
			get { return MimeCore.TextDecoder.Decode(this.CertEncodedB, this.Charset); }
		}
		
		/// <summary>
		/// The subject of the server certificate.
		/// </summary>
		public string CertSubject {
			get { return this._CertSubject; }
		}
		
		/// <summary>
		/// The text description of the issuer (CA) of the certificate.
		/// </summary>
		public string CertIssuer {
			get { return this._CertIssuer; }
		}
		
		/// <summary>
		/// A text description of the status of the certificate.
		/// </summary>
		public string Status {
			get { return this._Status; }
		}
		
		/// <summary>
		/// A Boolean value indicating whether or not to accept the certificate.
		/// </summary>
		public bool Accept {
			get { return this._Accept; }
			set { this._Accept = value; }
		}
		
		internal string Charset = null;
		internal byte[] _CertEncodedB = null;
		internal string _CertSubject = null;
		internal string _CertIssuer = null;
		internal string _Status = null;
		/// <summary>
		/// This starts false, but the firing method overwrites it with the engine's proposed value
		/// before handlers run. The final value is copied back afterwards.
		/// </summary>
		internal bool _Accept = false;
	}
}
