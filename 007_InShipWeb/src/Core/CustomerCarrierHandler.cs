// USPS tracking engine of Uspstrack (missing from the tree), on the pattern of its siblings over PostageApiClient
// (RateClient, AddressValidator2): Web Tools API "TrackV2" posted to the account's Server. RequestType 0 (rtDetail) sends
// a TrackFieldRequest and reads each event's fields; 1 (rtSummary) sends a TrackRequest whose events are text lines.
// Events are RequestRecords as TrackDetail reads them (Query date, Boundary time, Charset status, Host city, Cookie state,
// Realm zip, Path country, Port company).
namespace MimeCore {
  using System;

  internal sealed class CustomerCarrierHandler : PostageApiClient {
    private const string Info = "/TrackResponse/TrackInfo";
    private int requestType;
    private readonly ObjectList events = new ObjectList();
    private readonly TextBuffer signedBy = new TextBuffer();

    public CustomerCarrierHandler(object owner, object context) : base(owner, context) {
      try { ResetState(); } catch (EngineException) { }
    }

    // RequestType
    public int FO() { return requestType; }
    public void Fr(int value) { requestType = value; }
    // TrackEvents
    public ObjectList Fx() { return events; }
    // PackageSignedBy
    public string FC() { return signedBy.q(); }

    // TrackShipment
    public void Fv(string trackingNumber) {
      if (trackingNumber == null || trackingNumber.Trim().Length == 0) throw new EngineException(502, "No tracking number specified.");
      string root = requestType == 0 ? "TrackFieldRequest" : "TrackRequest";
      XmlRequestWriter request = new XmlRequestWriter();
      request.n("<" + root + " USERID=\"");
      request.n(Settings.FC());
      request.n("\"><TrackID ID=\"");
      request.n(System.Security.SecurityElement.Escape(trackingNumber.Trim()));
      request.n("\"></TrackID></" + root + ">");
      SendXmlRequest(request.q(), "TrackV2");
    }

    public override void OnCompleted() {
      events.Clear();
      signedBy.Clear();
      ThrowOnErrorAt(Info + "/Error");
      if (requestType == 0) {
        if (RequestXml.LK(Info + "/TrackSummary")) AddEvent(Info + "/TrackSummary");
        for (int i = 1; RequestXml.LK(Info + "/TrackDetail[" + i + "]"); i++) AddEvent(Info + "/TrackDetail[" + i + "]");
        signedBy.SetText(GetXmlValue(Info + "/TrackSummary/Name"));
      }
      else {
        AddLine(Info + "/TrackSummary");
        for (int i = 1; RequestXml.LK(Info + "/TrackDetail[" + i + "]"); i++) AddLine(Info + "/TrackDetail[" + i + "]");
      }
    }

    private void AddEvent(string path) {
      RequestRecord e = new RequestRecord();
      e.SetQuery(GetXmlValue(path + "/EventDate"));
      e.SetBoundary(GetXmlValue(path + "/EventTime"));
      e.SetCharset(GetXmlValue(path + "/Event"));
      e.SetNonce(GetXmlValue(path + "/EventCode"));
      e.SetHost(GetXmlValue(path + "/EventCity"));
      e.SetCookie(GetXmlValue(path + "/EventState"));
      e.SetRealm(GetXmlValue(path + "/EventZIPCode"));
      e.SetPath(GetXmlValue(path + "/EventCountry"));
      e.SetPort(GetXmlValue(path + "/FirmName"));
      events.Add(e);
    }

    private void AddLine(string path) {
      if (!RequestXml.LK(path)) return;
      RequestRecord e = new RequestRecord();
      e.SetCharset(GetXmlValue(path));
      events.Add(e);
    }

    public override void ResetState() {
      requestType = 0;
      events.Clear();
      signedBy.Clear();
      base.ResetState();
    }
  }
}
