/*
 * Wraps one ExportRecord and exposes package fields (dimensions, weight, packaging, special
 * services, COD, labels and charges) as properties, each forwarding to one getter or setter on
 * that record. Every accessor catches MimeCore.EngineException and rethrows it as InShipException,
 * so callers only see the InShip exception type. Public constructors build a new record from the
 * given values, while the internal constructor adopts an existing record and Unwrap hands that
 * same instance back. PackageDetailList relies on that pair to store raw records and wrap them on
 * demand. After Dispose the record reference is null, so later property reads fail with
 * NullReferenceException, which these catch blocks do not convert.
 */
using System;
using MimeCore;
namespace nsoftware.InShip {
 /// <summary>
 /// ExpandableObjectConverter lets a property grid show this object as an expandable node listing
 /// the properties below.
 /// </summary>
 [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
 public class PackageDetail : ICloneable, IDisposable, MimeCore.IDescriptiveProps {
		/// <summary>
		/// The single backing record that every property reads and writes; Dispose sets it to null.
		/// </summary>
		private ExportRecord obj = null;
		/// <summary>
		/// DefaultValue attributes on the properties only tell designers and serializers which
		/// values count as unchanged; nothing in this constructor assigns them.
		/// </summary>
		public PackageDetail() {
			obj = new ExportRecord();
		}
		/// <summary>
		/// Each public constructor passes its arguments in the same order to the matching
		/// ExportRecord constructor, and no check happens in this class.
		/// </summary>
		public PackageDetail(int packagingType, string weight) {
			obj = new ExportRecord(packagingType, weight);
		}
		public PackageDetail(int length, int width, int height ) {
			obj = new ExportRecord(length, width, height );
		}
		public PackageDetail(int packagingType, int length, int width, int height ) {
			obj = new ExportRecord(packagingType, length, width, height );
		}
		public PackageDetail(int packagingType, string weight, int length, int width, int height ) {
			obj = new ExportRecord(packagingType, weight, length, width, height );
		}
		public PackageDetail(int packagingType, string weight, int length, int width, int height , int specialServices, string insuredValue, string CODAmount, int CODType, int signatureType ) {
			obj = new ExportRecord(packagingType, weight, length, width, height , specialServices, insuredValue, CODAmount, CODType, signatureType );
		}
		/// <summary>
		/// Unlike the overload above, this one takes no packagingType and no CODType, and takes a
		/// dangerousGoodsAccessible flag instead.
		/// </summary>
		public PackageDetail(string weight, int length, int width, int height , int specialServices, string insuredValue, string CODAmount, bool dangerousGoodsAccessible, int signatureType ) {
			obj = new ExportRecord(weight, length, width, height , specialServices, insuredValue, CODAmount, dangerousGoodsAccessible, signatureType );
		}
		/// <summary>
		/// Adds description, reference and the two output file names (shippingLabelFile, CODFile)
		/// to the previous overload's values.
		/// </summary>
		public PackageDetail(string weight, int length, int width, int height , string description, string reference, int specialServices, string insuredValue, string CODAmount, bool dangerousGoodsAccessible, int signatureType, string shippingLabelFile, string CODFile ) {
			obj = new ExportRecord(weight, length, width, height , description, reference, specialServices, insuredValue, CODAmount, dangerousGoodsAccessible, signatureType, shippingLabelFile, CODFile );
		}
		/// <summary>
		/// Differs from the previous overload by taking packagingType and CODType, and
		/// returnReceiptFile in place of the dangerous-goods flag and CODFile.
		/// </summary>
		public PackageDetail(int packagingType, string weight, int length, int width, int height , string description, string reference, int specialServices, string insuredValue, string CODAmount, int CODType, int signatureType, string shippingLabelFile, string returnReceiptFile ) {
			obj = new ExportRecord(packagingType, weight, length, width, height , description, reference, specialServices, insuredValue, CODAmount, CODType, signatureType, shippingLabelFile, returnReceiptFile );
		}

		/// <summary>
		/// Adopts the given record without copying it, so edits through this wrapper change the
		/// record held by whoever passed it in, such as a PackageDetailList's underlying list.
		/// </summary>
		internal PackageDetail(ExportRecord obj) { this.obj = obj; }
		/// <summary>
		/// Returns the very record this wrapper edits, not a copy.
		/// </summary>
		internal ExportRecord Unwrap() { return obj; }
		/// <summary>
		/// Read-only: forwards to obj.ShipperName() and converts EngineException to
		/// InShipException, the same pattern every accessor below follows.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string BaseCharge {
			get {
				try {
					return obj.ShipperName();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string CODAmount {
			get {
				try {
					return obj.ExporterCode();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetExporterCode(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string CODFile {
			get {
				try {
					return obj.ForwarderName();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetForwarderName(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Raw bytes from obj.DocumentBytes(); the CODLabel property below reads the same bytes.
		/// </summary>
		public byte[] CODLabelB {
			get {
				try {
					return obj.DocumentBytes();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		public string CODLabel {
			get {
				try {
					// Calls DocumentBytes again on every read and decodes with a null second
					// argument, so the text always reflects the record at the time of that read.
					return MimeCore.TextDecoder.Decode(obj.DocumentBytes(), null);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Stored as an int through SetRecordId and cast back on read; a C# enum cast never throws,
		/// so a stored int outside TPCODTypes comes back as an undefined enum value.
		/// </summary>
		[System.ComponentModel.DefaultValue(TPCODTypes.codtpAny)]
		public TPCODTypes CODType {
			get {
				try {
					return (TPCODTypes) obj.RecordId();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetRecordId( (int) value );
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// The bool is kept by obj.SetAmended and read back from obj.IsAmended().
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public bool DangerousGoodsAccessible {
			get {
				try {
					return obj.IsAmended();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetAmended(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Plain int passed through to SetStatusFlags; this class gives the bits no meaning.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int DangerousGoodsOptions {
			get {
				try {
					return obj.StatusFlags();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetStatusFlags(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string Description {
			get {
				try {
					return obj.ExportDate();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetExportDate(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Girth is its own stored int (SequenceNumber) and is not computed here from Length, Width
		/// or Height.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int Girth {
			get {
				try {
					return obj.SequenceNumber();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetSequenceNumber(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue(0)]
		public int Height {
			get {
				try {
					return obj.VersionNumber();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetVersionNumber(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string Id {
			get {
				try {
					return obj.CarrierName();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetCarrierName(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string InsuredValue {
			get {
				try {
					return obj.Destination();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetDestination(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Length, Width and Height are three independent ints; nothing here relates them or checks
		/// their range.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int Length {
			get {
				try {
					return obj.LineCount();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetLineCount(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Unlike BaseCharge, RatingAggregate, TotalDiscount, TotalSurcharges and TrackingNumber,
		/// NetCharge also has a setter.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string NetCharge {
			get {
				try {
					return obj.Comment();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetComment(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Same int round trip as CODType: SetFilingType stores the cast value and an out-of-range
		/// int reads back unchecked.
		/// </summary>
		[System.ComponentModel.DefaultValue(TPackagingTypes.ptNone)]
		public TPackagingTypes PackagingType {
			get {
				try {
					return (TPackagingTypes) obj.FilingType();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetFilingType( (int) value );
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Read-only, and it reads obj.Reference(), while the Reference property below uses
		/// PortOfExit; the two are different fields.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string RatingAggregate {
			get {
				try {
					return obj.Reference();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string Reference {
			get {
				try {
					return obj.PortOfExit();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetPortOfExit(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		public byte[] ReturnReceiptB {
			get {
				try {
					return obj.ReportBytes();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Text form of ReturnReceiptB, decoded afresh from ReportBytes on each read.
		/// </summary>
		public string ReturnReceipt {
			get {
				try {
					return MimeCore.TextDecoder.Decode(obj.ReportBytes(), null);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string ReturnReceiptFile {
			get {
				try {
					return obj.Origin();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetOrigin(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		public byte[] ShippingLabelB {
			get {
				try {
					return obj.AttachmentBytes();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Text form of ShippingLabelB, decoded afresh from AttachmentBytes on each read.
		/// </summary>
		public string ShippingLabel {
			get {
				try {
					return MimeCore.TextDecoder.Decode(obj.AttachmentBytes(), null);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string ShippingLabelFile {
			get {
				try {
					return obj.Instructions();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetInstructions(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Int round trip through SetItemCount and ItemCount, with the same unchecked enum cast.
		/// </summary>
		[System.ComponentModel.DefaultValue(TSignatureTypes.stServiceDefault)]
		public TSignatureTypes SignatureType {
			get {
				try {
					return (TSignatureTypes) obj.ItemCount();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetItemCount( (int) value );
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Int round trip through SetErrorCount and ErrorCount, with the same unchecked enum cast.
		/// </summary>
		[System.ComponentModel.DefaultValue(TPackages.psRegular)]
		public TPackages Size {
			get {
				try {
					return (TPackages) obj.ErrorCount();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetErrorCount( (int) value );
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// A long here although the constructors take specialServices as an int, so only this
		/// setter can store values beyond int range.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public long SpecialServices {
			get {
				try {
					return obj.ValueAmount();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetValueAmount(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string TotalDiscount {
			get {
				try {
					return obj.ContactName();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string TotalSurcharges {
			get {
				try {
					return obj.ContactPhone();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue("")]
		public string TrackingNumber {
			get {
				try {
					return obj.ContactEmail();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Weight stays text end to end through SetDefaultFormat; this class never parses it, and
		/// its designer default is "0.0" rather than "".
		/// </summary>
		[System.ComponentModel.DefaultValue("0.0")]
		public string Weight {
			get {
				try {
					return obj.DefaultFormat();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetDefaultFormat(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		[System.ComponentModel.DefaultValue(0)]
		public int Width {
			get {
				try {
					return obj.Priority();
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
			set {
				try {
					obj.SetPriority(  value);
				} catch (MimeCore.EngineException ex) {
					throw new InShipException(ex);
				}
			}
		}
		/// <summary>
		/// Disposes the record only if it implements IDisposable, then always drops the reference,
		/// so a second call does nothing. A wrapper obtained from PackageDetailList shares the
		/// record held in that list, so disposing it also disposes that record.
		/// </summary>
		public void Dispose() {
			if (obj != null && (obj is IDisposable)) {
				((IDisposable) obj).Dispose();
			} obj = null;
		}

    /// <summary>
    /// Clones the record and wraps the copy, so the new wrapper never shares this one's record; how
    /// deep the copy goes is decided by ExportRecord.Clone.
    /// </summary>
    public object Clone() {
      return new PackageDetail((ExportRecord)obj.Clone());
    }

    /// <summary>
    /// Hidden from IntelliSense; returns the record's list when it implements IDescriptiveProps,
    /// otherwise an empty array.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps()
		{
	    if (obj is MimeCore.IDescriptiveProps) {
		    return ((MimeCore.IDescriptiveProps)obj).GetDescriptiveProps();
	    }
	    else return new string[0];
    }

    /// <summary>
    /// Falls back to false when the record does not implement IDescriptiveProps.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
	    if (obj is MimeCore.IDescriptiveProps) {
		    return ((MimeCore.IDescriptiveProps)obj).GetShouldSerialize();
	    }
	    else return false;
    }
	}
}
