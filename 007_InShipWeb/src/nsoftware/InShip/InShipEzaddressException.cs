/*
 * Gives the address component its own exception type derived from InShipException. Every
 * constructor passes straight to the matching base constructor, and serialization adds no fields
 * of its own.
 */
using System;

namespace nsoftware.InShip {
[Serializable()]
public class InShipEzaddressException : InShipException {
  
  public InShipEzaddressException() : base() {}
  public InShipEzaddressException(string msg) : base(msg) {}
  public InShipEzaddressException(string msg, Exception e) : base(msg, e) {}
  protected InShipEzaddressException(System.Runtime.Serialization.SerializationInfo info, 
         System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
  [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
  public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, 
                 System.Runtime.Serialization.StreamingContext context) {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Ezaddress uses this to rethrow a MimeCore.EngineException; it is internal, so only this
  /// assembly can build one from an engine error.
  /// </summary>
  internal InShipEzaddressException(MimeCore.EngineException e) : base(e) {}

}
}
