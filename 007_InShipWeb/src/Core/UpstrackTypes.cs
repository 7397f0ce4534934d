// Upstrack's exception (missing from the tree), on the pattern of the other components' exceptions.
namespace nsoftware.InShip {
  using System;
  using MimeCore;

  [Serializable]
  public class InShipUpstrackException : InShipException {
    public InShipUpstrackException() : base() { }
    public InShipUpstrackException(string msg) : base(msg) { }
    public InShipUpstrackException(string msg, Exception e) : base(msg, e) { }
    protected InShipUpstrackException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipUpstrackException(EngineException e) : base(e) { }
  }
}
