using System;
using System.Security;
using System.Security.Permissions;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;

namespace nsoftware.InShip {
/// <summary>The exception that is thrown when an InShip Upsfreightrates component error occurs.</summary>
[Serializable] public class InShipUpsfreightratesException : InShipException {
  public InShipUpsfreightratesException() : base() { }
  public InShipUpsfreightratesException(String msg) : base(msg) { }
  public InShipUpsfreightratesException(String msg, Exception e) : base(msg, e) { }
  /// <summary>
  /// Deserializing a [Serializable] exception calls this constructor, so removing it breaks
  /// deserialization.
  /// </summary>
  protected InShipUpsfreightratesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Serializing this exception requires the caller to hold serialization formatter permission. The
  /// override adds no fields of its own and only forwards to the base.
  /// </summary>
  [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context) { base.GetObjectData(info, context); }
  /// <summary>
  /// Engine errors are wrapped here, so callers only ever see this component's exception type.
  /// </summary>
  internal InShipUpsfreightratesException(MimeCore.EngineException e) : base(e) {}
}

public class UpsfreightratesErrorEventArgs : EventArgs {
    /// <summary>Returns the error code.</summary>
    public int ErrorCode { get { return _ErrorCode; } }
    /// <summary>Returns a textual description of the error.</summary>
    public String Description { get { return _Description; } }
    #region Implementation

    internal String Charset = null;
    internal int _ErrorCode = 0;
    internal String _Description = null;
    #endregion
}
public class UpsfreightratesNotificationEventArgs : EventArgs {
    /// <summary>The message sent by the server.</summary>
    public String Message { get { return _Message; } }
    #region Implementation

    internal String Charset = null;
    internal String _Message = null;
    #endregion
}
public class UpsfreightratesSSLServerAuthenticationEventArgs : EventArgs {
    /// <summary>Returns the server certificate.</summary>
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    /// <summary>A string representing the server certificate.</summary>
    public String CertEncoded { get { return MimeCore.TextDecoder.x(CertEncodedB, Charset); } }
    /// <summary>The complete subject of the certificate.</summary>
    public String CertSubject { get { return _CertSubject; } }
    /// <summary>The complete issuer of the certificate.</summary>
    public String CertIssuer { get { return _CertIssuer; } }
    /// <summary>The status message sent by the server.</summary>
    public String Status { get { return _Status; } }
    /// <summary>Instructs the component to accept or reject the server certificate.</summary>
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
    #region Implementation

    /// <summary>
    /// CertEncoded decodes the certificate bytes with this charset on every read. The decoded
    /// string is never cached.
    /// </summary>
    internal String Charset = null;
    internal byte[] _CertEncodedB = null;
    internal String _CertSubject = null;
    internal String _CertIssuer = null;
    internal String _Status = null;
    /// <summary>
    /// Accept starts false, so a handler that never sets it leaves the certificate not accepted.
    /// </summary>
    internal bool _Accept = false;
    #endregion
}
public class UpsfreightratesSSLStatusEventArgs : EventArgs {
    /// <summary>The message sent by the host.</summary>
    public String Message { get { return _Message; } }
    #region Implementation

    internal String Charset = null;
    internal String _Message = null;
    #endregion
}
}
