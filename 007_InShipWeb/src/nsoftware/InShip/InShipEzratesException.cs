/*
 * Gives the rates events their own exception type derived from InShipException. Every constructor
 * passes straight to the matching base constructor, and serialization adds no fields of its own.
 */
using System;

namespace nsoftware.InShip {
[Serializable()]
public class InShipEzratesException : InShipException {
  
  public InShipEzratesException() : base() {}
  public InShipEzratesException(string msg) : base(msg) {}
  public InShipEzratesException(string msg, Exception e) : base(msg, e) {}
  protected InShipEzratesException(System.Runtime.Serialization.SerializationInfo info, 
         System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
  [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
  public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, 
                 System.Runtime.Serialization.StreamingContext context) {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Internal constructor that lets code in this assembly turn a MimeCore.EngineException into this
  /// type through the base constructor.
  /// </summary>
  internal InShipEzratesException(MimeCore.EngineException e) : base(e) {}

}
}
