// The package record (MimeCore.ExportRecord, the public PackageDetail wraps it) under the names the rate and label
// engines use: the COD amount they read, the charges and rate details they store from a reply, and what the FedEx
// engine sets on a package. Each name goes to
// the field PackageDetail shows it in (CODAmount, NetCharge, BaseCharge, TotalSurcharges, RatingAggregate).
namespace MimeCore {
  internal partial class ExportRecord {
    public string Fx() { return ExporterCode(); }
    public void FZ(string value) { SetComment(value); }
    public void Fu(string value) { SetShipperName(value); }
    public void xd(string value) { SetContactPhone(value); }
    public void xM(string value) { SetReference(value); }
    public void Fn(int value) { SetSubmitCount(value); }
    // FedEx: packaging type, weight, special-service flags, dry ice weight
    public void xG(int value) { SetFilingType(value); }
    public void xI(string value) { SetDefaultFormat(value); }
    public void xy(long value) { SetValueAmount(value); }
    public void xK(string value) { SetReportHash(value); }
  }
}
