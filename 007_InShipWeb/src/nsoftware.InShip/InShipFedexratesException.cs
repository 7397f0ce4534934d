using MimeCore;
using System;

namespace nsoftware.InShip {
  [Serializable]
  public class InShipFedexratesException : InShipException {
    public InShipFedexratesException() : base() { }
    public InShipFedexratesException(string msg) : base(msg) { }
    public InShipFedexratesException(string msg, Exception e) : base(msg, e) { }
    protected InShipFedexratesException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)] 
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
        base.GetObjectData(info, context);
    }
    internal InShipFedexratesException(EngineException e) : base(e) { }
  }
}
