using System;
using nsoftware.InShip;

// *** Event class for Fedexfreightrates.SSLServerAuthentication ***
namespace nsoftware.InShip {
public class FedexfreightratesSSLServerAuthenticationEventArgs : EventArgs {

	/**
	* DER (binary) encoding of the certificate.
	*
	* This is the binary encoded certificate passed by Fedexfreightrates to be authenticated.  
	* The other certificate properties on this interface contain the decoded strings.
	*/
	public byte[] CertEncodedB {
		get { return _CertEncodedB; }
	}
	/// <summary>
	/// Internal fields are filled within the assembly; handlers get read-only properties, except
	/// Accept.
	/// </summary>
	internal byte[] _CertEncodedB = null;

	/**
	* DER (binary) encoding of the certificate.
	*
	* This is the binary encoded certificate passed by Fedexfreightrates to be authenticated.  
	* The other certificate properties on this interface contain the decoded strings.
	*/
	public string CertEncoded {
		// Decoded again on every read from the raw bytes using Charset, so the text depends on the
		// charset set within the assembly, while CertEncodedB keeps the bytes unchanged.
		get { return MimeCore.TextDecoder.Decode(CertEncodedB, Charset); }
	}
	internal string Charset = null;

	/**
	* This is the subject of the certificate that needs to be validated.
	*
	* If the application agrees with this identity, the Accept parameter should be set to true.
	*/
	public string CertSubject {
		get { return _CertSubject; }
	}
	internal string _CertSubject = null;

	/**
	* This is the issuer of the certificate that needs to be validated.
	*/
	public string CertIssuer {
		get { return _CertIssuer; }
	}
	internal string _CertIssuer = null;

	/**
	* Status of certificate (i.e. expired, self-signed, or revoked).
	*/
	public string Status {
		get { return _Status; }
	}
	internal string _Status = null;

	/**
	* Set this to true to accept the certificate and false to reject it.
	*/
	public bool Accept {
		get { return _Accept; }
		set { _Accept = value; }
	}
	/// <summary>
	/// Starts false, so a handler that never sets Accept leaves the certificate unaccepted.
	/// </summary>
	internal bool _Accept = false;

}

}
