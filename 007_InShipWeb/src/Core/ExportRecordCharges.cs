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
    // UPS label engine: COD amount, tracking number, options charge, the label / HTML page / return receipt images
    // (base64 in the reply; ShippingLabel, ReturnReceipt) and their files (ShippingLabelFile, ReturnReceiptFile),
    // declared value type
    public string CodAmount() { return ExporterCode(); }
    public void SetTrackingNumber(string value) { SetContactEmail(value); }
    public void xb(string value) { SetContactEmail(value); }
    public void SetOptionsCharge(string value) { SetContactPhone(value); }
    public void SetLabelImage(string value) { SetAttachment(value); }
    public TextBuffer LabelData { get { return AttachmentBuffer; } }
    public void SetHtmlImage(string value) { SetNotes(value); }
    public TextBuffer HtmlData { get { return NotesBuffer; } }
    public void SetReceiptImage(string value) { SetReport(value); }
    public TextBuffer ReceiptData { get { return ReportBuffer; } }
    public void SetLabelFileName(string value) { SetInstructions(value); }
    public void SetHtmlFileName(string value) { SetRemarks(value); }
    public void SetDeclaredValueType(int value) { SetSubmitCount(value); }
  }
}
