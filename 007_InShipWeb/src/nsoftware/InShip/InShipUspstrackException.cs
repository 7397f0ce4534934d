/*
 * Exception type thrown by the Uspstrack control, adding no members to InShipException. The
 * internal constructor lets the control rethrow an engine EngineException as this public type. The
 * protected constructor and GetObjectData pass through to the base so the type stays serializable.
 */
namespace nsoftware.InShip {
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using MimeCore;
[Serializable]
public class InShipUspstrackException : InShipException {
  public InShipUspstrackException() {}
  public InShipUspstrackException(string msg) : base(msg) {}
  public InShipUspstrackException(string msg, Exception e) : base(msg, e) {}
  protected InShipUspstrackException(
                                SerializationInfo info,
                                StreamingContext context) : base(info, context) {}
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context) {
    base.GetObjectData(info, context);
  }
  internal InShipUspstrackException(EngineException e) : base(e) {}
}
}
