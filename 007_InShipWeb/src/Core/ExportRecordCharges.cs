// The package record (MimeCore.ExportRecord, the public PackageDetail wraps it) under the names the rate and label
// engines use: the COD amount they read, and the charges and rate details they store from a reply. Each name goes to
// the field PackageDetail shows it in (CODAmount, NetCharge, BaseCharge, TotalSurcharges, RatingAggregate).
namespace MimeCore {
  internal partial class ExportRecord {
    public string Fx() { return ExporterCode(); }
    public void FZ(string value) { SetComment(value); }
    public void Fu(string value) { SetShipperName(value); }
    public void xd(string value) { SetContactPhone(value); }
    public void xM(string value) { SetReference(value); }
    public void Fn(int value) { SetSubmitCount(value); }
  }
}
