// Uspsshipintl satellites missing from the tree, on the pattern of the other components: the exception and the four
// event args (its licence provider and About editor are in the tree).
namespace nsoftware.InShip {
  using System;
  using System.ComponentModel;
  using MimeCore;

  [Serializable]
  public class InShipUspsshipintlException : InShipException {
    public InShipUspsshipintlException() : base() { }
    public InShipUspsshipintlException(string msg) : base(msg) { }
    public InShipUspsshipintlException(string msg, Exception e) : base(msg, e) { }
    protected InShipUspsshipintlException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipUspsshipintlException(EngineException e) : base(e) { }
  }

  public class UspsshipintlErrorEventArgs : EventArgs {
    internal string Charset = null;
    public int ErrorCode { get { return _ErrorCode; } }
    internal int _ErrorCode = 0;
    public string Description { get { return _Description; } }
    internal string _Description = null;
  }

  public class UspsshipintlNotificationEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }

  public class UspsshipintlSSLServerAuthenticationEventArgs : EventArgs {
    internal string Charset = null;
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    public string CertEncoded { get { return TextDecoder.x(CertEncodedB, Charset); } }
    internal byte[] _CertEncodedB = null;
    public string CertSubject { get { return _CertSubject; } }
    internal string _CertSubject = null;
    public string CertIssuer { get { return _CertIssuer; } }
    internal string _CertIssuer = null;
    public string Status { get { return _Status; } }
    internal string _Status = null;
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
    internal bool _Accept = false;
  }

  public class UspsshipintlSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    public string Message { get { return _Message; } }
    internal string _Message = null;
  }
}

// The contact record under the names the USPS label engines use, on the fields ContactDetail shows (its Company is the
// record's "phone" field and its Phone the "company" field, Fax the reference).
namespace MimeCore {
  internal partial class Address2 {
    public string FL() { return GetFirstName(); }
    public string Fx() { return GetMiddleName(); }
    public string FF() { return GetLastName(); }
    public string FO() { return GetFullName(); }
    public string FG() { return GetPhone(); }
    public string FC() { return GetCompany(); }
    public string FE() { return GetReference(); }
    public string FM() { return GetEmail(); }
  }
}
