/*
 * Defines the argument objects for four Ezrates events, in the same shape as the Ezaddress set.
 * Public getters expose internal fields that are filled in by the code that raises each event.
 * Only Accept on the SSL server authentication args can be changed by a handler, and the raiser
 * reads it back afterwards.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using MimeCore;

namespace nsoftware.InShip {
public class EzratesErrorEventArgs : EventArgs {
  public int ErrorCode { get { return _ErrorCode; } }
  public string Description { get { return _Description; } }

  internal string Charset = null;
  internal int _ErrorCode = 0;
  internal string _Description = null;

  public EzratesErrorEventArgs() {}
}

// Notification event args class.
public class EzratesNotificationEventArgs : EventArgs {
  public string Message { get { return _Message; } }

  internal string Charset = null;
  internal string _Message = null;

  public EzratesNotificationEventArgs() {}
}

// SSLServerAuthentication event args class.
public class EzratesSSLServerAuthenticationEventArgs : EventArgs {
  public byte[] CertEncodedB { get { return _CertEncodedB; } }
  /// <summary>
  /// Decodes the certificate bytes with the Charset stored alongside them on every read. Charset
  /// stays null unless the raiser sets it.
  /// </summary>
  public string CertEncoded { get {return TextDecoder.Decode(CertEncodedB, Charset); } }
  public string CertSubject { get { return _CertSubject; } }
  public string CertIssuer { get { return _CertIssuer; } }
  public string Status { get { return _Status; } }
  /// <summary>
  /// The raiser seeds this value and reads back whatever the handler leaves in it.
  /// </summary>
  public bool Accept { get { return _Accept; } set { _Accept = value; } }

  internal string Charset = null;
  internal byte[] _CertEncodedB = null;
  internal string _CertSubject = null;
  internal string _CertIssuer = null;
  internal string _Status = null;
  internal bool _Accept = false;

  public EzratesSSLServerAuthenticationEventArgs() {}
}

// SSLStatus event args class.
public class EzratesSSLStatusEventArgs : EventArgs {
  public string Message { get { return _Message; } }

  internal string Charset = null;
  internal string _Message = null;

  public EzratesSSLStatusEventArgs() {}
}
}
