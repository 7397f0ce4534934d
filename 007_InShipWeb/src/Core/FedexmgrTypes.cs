// Fedexmgr's exception (missing from the tree; its licence provider, About editor and event args are in Fedexmgr.cs),
// and the FedEx account record under the names the CSP registration engine uses, on the fields FedExAccount shows
// (CSP credential = developer key / password, user credential = CSPUserKey / CSPUserPassword).
namespace nsoftware.InShip {
  using System;
  using MimeCore;

  [Serializable]
  public class InShipFedexmgrException : InShipException {
    public InShipFedexmgrException() : base() { }
    public InShipFedexmgrException(string msg) : base(msg) { }
    public InShipFedexmgrException(string msg, Exception e) : base(msg, e) { }
    protected InShipFedexmgrException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    internal InShipFedexmgrException(EngineException e) : base(e) { }
  }
}

namespace MimeCore {
  internal partial class ShipmentRecord {
    public string FG() { return GetName(); }
    public string FM() { return GetCompany(); }
    public string FL() { return GetEmail(); }
    public string Fx() { return GetAddress2(); }
    public void Fv(string value) { SetAddress2(value); }
    public string FC() { return GetCity(); }
    public void Fy(string value) { SetCity(value); }
    public string FE() { return GetPhone(); }
    public void Fu(string value) { SetPhone(value); }
    public string FO() { return GetPostalCode(); }
    public string Fu() { return GetState(); }
  }
}
