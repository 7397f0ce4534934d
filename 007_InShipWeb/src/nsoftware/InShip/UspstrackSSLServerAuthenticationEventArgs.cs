/*
 * Event data for OnSSLServerAuthentication. Certificate bytes, subject, issuer and status are
 * read-only, while Accept is writable so a handler can change the decision the control copies
 * back.
 */
namespace nsoftware.InShip {
using System;
using MimeCore;
public class UspstrackSSLServerAuthenticationEventArgs : EventArgs {
  internal string Charset = null;
  public byte[] CertEncodedB {
    get { return _CertEncodedB; }
  }
  internal byte[] _CertEncodedB = null;
  public string CertEncoded {
    // Decodes the raw certificate bytes as text using the Charset the control took from the
    // engine.
    get { return TextDecoder.x(CertEncodedB, Charset); }
  }
  public string CertSubject {
    get { return _CertSubject; }
  }
  internal string _CertSubject = null;
  public string CertIssuer {
    get { return _CertIssuer; }
  }
  internal string _CertIssuer = null;
  public string Status {
    get { return _Status; }
  }
  internal string _Status = null;
  public bool Accept {
    get { return _Accept; }
    set  { _Accept = value; }
  }
  internal bool _Accept = false;
}
}
