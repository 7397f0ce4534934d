/*
 * Holds the data records for an export filing. These are a filing header with shipment text,
 * counters and four payload buffers, plus a postal address, a labelled reference code, license
 * details, a commodity line and a keyed note. Every text value lives in a TextBuffer that is
 * written through Set and read back through GetString or GetBytes, so none of the records stores a
 * raw string. The types never reference one another; each is filled through its setters and read
 * through getters of the same name. Each Clone starts from MemberwiseClone, and four of the six
 * types then swap in new buffer objects so the copy no longer shares them with the source.
 */
using System;
using System.Text;

namespace MimeCore
{
	//not intended for direct use
	internal partial class ExportRecord : ICloneable
	{
		private int recordId;
		private int sequenceNumber;
		private int versionNumber;
		private int lineCount;
		private int filingType;
		private int itemCount;
		private int errorCount;
		/// <summary>
		/// Held as long, while the constructors that take the amount as int widen it on the way in,
		/// so a value above int.MaxValue can only arrive through SetValueAmount or the full
		/// constructor.
		/// </summary>
		private long valueAmount;
		private int priority;
		/// <summary>
		/// A bit set read by the HasFlag methods. It is zeroed by every constructor and replaced
		/// whole by SetStatusFlags.
		/// </summary>
		private int statusFlags;
		/// <summary>
		/// No constructor argument reaches this counter; every constructor sets it to 0 and only
		/// SetSubmitCount changes it.
		/// </summary>
		private int submitCount;
		private bool isAmended;
		/// <summary>
		/// Each private text field gets its own TextBuffer at construction, so a getter called
		/// before any setter never meets a null field.
		/// </summary>
		private TextBuffer shipperName = new TextBuffer();
		private TextBuffer consigneeName = new TextBuffer();
		private TextBuffer exporterCode = new TextBuffer();
		private TextBuffer forwarderName = new TextBuffer();
		/// <summary>
		/// Public, unlike the text fields, so other code can reach it without the accessors.
		/// SetDocument fills it and DocumentBytes reads it back as bytes.
		/// </summary>
		public TextBuffer DocumentBuffer = new TextBuffer();
		private TextBuffer exportDate = new TextBuffer();
		private TextBuffer carrierName = new TextBuffer();
		private TextBuffer destination = new TextBuffer();
		private TextBuffer comment = new TextBuffer();
		private TextBuffer reference = new TextBuffer();
		private TextBuffer portOfExit = new TextBuffer();
		/// <summary>
		/// Written by SetReport and read as bytes by ReportBytes; it is public and copied with
		/// CopyFrom in Clone, like the other three payload buffers.
		/// </summary>
		public TextBuffer ReportBuffer = new TextBuffer();
		private TextBuffer origin = new TextBuffer();
		private TextBuffer transportMode = new TextBuffer();
		/// <summary>
		/// Written by SetAttachment, which decodes by default, and read as bytes by
		/// AttachmentBytes.
		/// </summary>
		public TextBuffer AttachmentBuffer = new TextBuffer();
		/// <summary>
		/// Unlike the other three public buffers, this one is read back as a string by Notes, and
		/// SetNotes decodes it on every call.
		/// </summary>
		public TextBuffer NotesBuffer = new TextBuffer();
		private TextBuffer instructions = new TextBuffer();
		private TextBuffer remarks = new TextBuffer();
		private TextBuffer contactName = new TextBuffer();
		private TextBuffer contactPhone = new TextBuffer();
		private TextBuffer contactEmail = new TextBuffer();
		/// <summary>
		/// Holds "0.0" after the default constructor and after every overload that takes no format
		/// argument.
		/// </summary>
		private TextBuffer defaultFormat = new TextBuffer();
		private TextBuffer reportHash = new TextBuffer();

		/// <summary>
		/// Zeroes the counters and sets the format to "0.0". Unlike the full constructor, it sends
		/// nothing through Set for destination, dates, codes or instructions, so those buffers stay
		/// as their field initializers left them.
		/// </summary>
		public ExportRecord()
		{
			recordId = 0;
			filingType = 0;
			defaultFormat.Set("0.0");
			itemCount = 0;
			sequenceNumber = versionNumber = lineCount = errorCount = priority = 0;
			valueAmount = 0L;
			isAmended = false;
			statusFlags = 0;
			submitCount = 0;
		}

		/// <summary>
		/// Each shorter constructor forwards to the sixteen-argument one and fills the values it
		/// does not take with 0, "0.0", false, 0L or empty strings. For example, ExportRecord(2,
		/// "1.5") yields filingType 2, format "1.5", and line count, priority and version 0.
		/// </summary>
		public ExportRecord(int filingType, string defaultFormat) : this(filingType, defaultFormat, 0, 0, 0, "", "", 0L, "", false, "", 0, "", 0, "", "")
		{
			
		}

		/// <summary>
		/// Takes only the three counters: new ExportRecord(3, 2, 1) gives lineCount 3, priority 2
		/// and versionNumber 1, with filingType 0 and format "0.0".
		/// </summary>
		public ExportRecord(int lineCount, int priority, int versionNumber) : this(0, "0.0", lineCount, priority, versionNumber, "", "", 0L, "", false, "", 0, "", 0, "", "")
		{
			
		}

		public ExportRecord(int filingType, int lineCount, int priority, int versionNumber) : this(filingType, "0.0", lineCount, priority, versionNumber, "", "", 0L, "", false, "", 0, "", 0, "", "")
		{
			
		}

		public ExportRecord(int filingType, string defaultFormat, int lineCount, int priority, int versionNumber) : this(filingType, defaultFormat, lineCount, priority, versionNumber, "", "", 0L, "", false, "", 0, "", 0, "", "")
		{
			
		}

		/// <summary>
		/// The int amount is cast to long. recordId and itemCount pass through, isAmended is false,
		/// and the date, port, forwarder, instructions and origin arrive as empty strings.
		/// </summary>
		public ExportRecord(int filingType, string defaultFormat, int lineCount, int priority, int versionNumber, int valueAmount, string destination, string exporterCode, int recordId, int itemCount) : this(filingType, defaultFormat, lineCount, priority, versionNumber, "", "", ((long)valueAmount), destination, false, exporterCode, recordId, "", itemCount, "", "")
		{
			
		}

		/// <summary>
		/// Carries the amended flag but no filing type or record id; both are passed as 0.
		/// </summary>
		public ExportRecord(string defaultFormat, int lineCount, int priority, int versionNumber, int valueAmount, string destination, string exporterCode, bool isAmended, int itemCount) : this(0, defaultFormat, lineCount, priority, versionNumber, "", "", ((long)valueAmount), destination, isAmended, exporterCode, 0, "", itemCount, "", "")
		{
			
		}

		/// <summary>
		/// Takes the export date, port of exit, instructions and forwarder; origin is passed empty,
		/// and filing type and record id are 0.
		/// </summary>
		public ExportRecord(string defaultFormat, int lineCount, int priority, int versionNumber, string exportDate, string portOfExit, int valueAmount, string destination, string exporterCode, bool isAmended, int itemCount, string instructions, string forwarderName) : this(0, defaultFormat, lineCount, priority, versionNumber, exportDate, portOfExit, ((long)valueAmount), destination, isAmended, exporterCode, 0, forwarderName, itemCount, instructions, "")
		{
			
		}

		/// <summary>
		/// Takes origin and recordId but not the forwarder or amended flag, which arrive as an
		/// empty string and false.
		/// </summary>
		public ExportRecord(int filingType, string defaultFormat, int lineCount, int priority, int versionNumber, string exportDate, string portOfExit, int valueAmount, string destination, string exporterCode, int recordId, int itemCount, string instructions, string origin) : this(filingType, defaultFormat, lineCount, priority, versionNumber, exportDate, portOfExit, ((long)valueAmount), destination, false, exporterCode, recordId, "", itemCount, instructions, origin)
		{
			
		}

		/// <summary>
		/// Every other constructor ends here. It stores the numbers as given, with no range checks,
		/// and writes each text argument through Set. Shipper, consignee, carrier, comment,
		/// reference, transport mode, remarks, the contact fields, report hash and the four public
		/// buffers are left untouched.
		/// </summary>
		public ExportRecord(int filingType, string defaultFormat, int lineCount, int priority, int versionNumber, string exportDate, string portOfExit, long valueAmount, string destination, bool isAmended, string exporterCode, int recordId, string forwarderName, int itemCount, string instructions, string origin)
		{
			this.recordId = recordId;
			this.filingType = filingType;
			this.destination.Set(destination);
			this.defaultFormat.Set(defaultFormat);
			this.lineCount = lineCount;
			this.priority = priority;
			this.versionNumber = versionNumber;
			// These two counters never come from an argument; whatever a caller passes, a new
			// record starts with both at 0.
			sequenceNumber = errorCount = 0;
			this.exportDate.Set(exportDate);
			this.portOfExit.Set(portOfExit);
			this.valueAmount = valueAmount;
			this.exporterCode.Set(exporterCode);
			this.isAmended = isAmended;
			statusFlags = 0;
			this.itemCount = itemCount;
			this.instructions.Set(instructions);
			this.forwarderName.Set(forwarderName);
			this.origin.Set(origin);
			submitCount = 0;
		}

		public string ShipperName()
		{
			return shipperName.GetString();
		}

		public string ConsigneeName()
		{
			return consigneeName.GetString();
		}

		/// <summary>
		/// ConsigneeAlias and ConsigneeLabel read the same consigneeName buffer as ConsigneeName,
		/// so all three return one shared value.
		/// </summary>
		public string ConsigneeAlias()
		{
			return consigneeName.GetString();
		}

		public string ConsigneeLabel()
		{
			return consigneeName.GetString();
		}

		public string ExporterCode()
		{
			return exporterCode.GetString();
		}

		public string ForwarderName()
		{
			return forwarderName.GetString();
		}

		/// <summary>
		/// Returns the buffer's bytes in whatever state SetDocument left them, decoded unless
		/// SetDocument(value, false) was used.
		/// </summary>
		public byte[] DocumentBytes()
		{
			return DocumentBuffer.GetBytes();
		}

		public int RecordId()
		{
			return recordId;
		}

		public bool IsAmended()
		{
			return isAmended;
		}

		public int StatusFlags()
		{
			return statusFlags;
		}

		public int SubmitCount()
		{
			return submitCount;
		}

		/// <summary>
		/// Each HasFlag method tests one bit of statusFlags. With statusFlags 5 (binary 101),
		/// HasFlagOne and HasFlagFour are true, while HasFlagTwo, HasFlagEight and HasFlagSixteen
		/// are false. Higher bits are kept, but no method here tests them.
		/// </summary>
		public bool HasFlagOne()
		{
			return ((statusFlags & 1) != 0);
		}

		public bool HasFlagTwo()
		{
			return ((statusFlags & 2) != 0);
		}

		public bool HasFlagFour()
		{
			return ((statusFlags & 4) != 0);
		}

		public bool HasFlagEight()
		{
			return ((statusFlags & 8) != 0);
		}

		public bool HasFlagSixteen()
		{
			return ((statusFlags & 16) != 0);
		}

		public string ExportDate()
		{
			return exportDate.GetString();
		}

		public int SequenceNumber()
		{
			return sequenceNumber;
		}

		public int VersionNumber()
		{
			return versionNumber;
		}

		public string CarrierName()
		{
			return carrierName.GetString();
		}

		public string Destination()
		{
			return destination.GetString();
		}

		public int LineCount()
		{
			return lineCount;
		}

		public string Comment()
		{
			return comment.GetString();
		}

		public int FilingType()
		{
			return filingType;
		}

		public string Reference()
		{
			return reference.GetString();
		}

		public string PortOfExit()
		{
			return portOfExit.GetString();
		}

		public byte[] ReportBytes()
		{
			return ReportBuffer.GetBytes();
		}

		public string Origin()
		{
			return origin.GetString();
		}

		public string TransportMode()
		{
			return transportMode.GetString();
		}

		public byte[] AttachmentBytes()
		{
			return AttachmentBuffer.GetBytes();
		}

		/// <summary>
		/// Reads NotesBuffer as a string, whereas the document, report and attachment buffers are
		/// read as bytes.
		/// </summary>
		public string Notes()
		{
			return NotesBuffer.GetString();
		}

		public string Instructions()
		{
			return instructions.GetString();
		}

		public string Remarks()
		{
			return remarks.GetString();
		}

		public int ItemCount()
		{
			return itemCount;
		}

		public int ErrorCount()
		{
			return errorCount;
		}

		public long ValueAmount()
		{
			return valueAmount;
		}

		public string ContactName()
		{
			return contactName.GetString();
		}

		public string ContactPhone()
		{
			return contactPhone.GetString();
		}

		public string ContactEmail()
		{
			return contactEmail.GetString();
		}

		public string DefaultFormat()
		{
			return defaultFormat.GetString();
		}

		public string ReportHash()
		{
			return reportHash.GetString();
		}

		public int Priority()
		{
			return priority;
		}

		public void SetShipperName(string value)
		{
			shipperName.Set(value);
		}

		public void SetConsigneeName(string value)
		{
			consigneeName.Set(value);
		}

		/// <summary>
		/// SetConsigneeAlias and SetConsigneeLabel also write consigneeName, so the last of the
		/// three setters wins. For example, SetConsigneeName("A") followed by
		/// SetConsigneeLabel("B") makes ConsigneeName return "B".
		/// </summary>
		public void SetConsigneeAlias(string value)
		{
			consigneeName.Set(value);
		}

		public void SetConsigneeLabel(string value)
		{
			consigneeName.Set(value);
		}

		public void SetExporterCode(string value)
		{
			exporterCode.Set(value);
		}

		public void SetForwarderName(string value)
		{
			forwarderName.Set(value);
		}

		/// <summary>
		/// The one-argument form passes true, so it always decodes; call SetDocument(value, false)
		/// to keep the text as given.
		/// </summary>
		public void SetDocument(string value)
		{
			SetDocument(value, true);
		}

		public void SetDocument(string value, bool decode)
		{
			// Set runs before Decode, so Decode works on the new value and not on what the buffer
			// held before. The same order is used by SetReport, SetAttachment and SetNotes.
			DocumentBuffer.Set(value);
			if (decode) DocumentBuffer.Decode();
		}

		public void SetRecordId(int value)
		{
			recordId = value;
		}

		public void SetAmended(bool value)
		{
			isAmended = value;
		}

		/// <summary>
		/// Replaces the whole bit set, because no method sets or clears a single bit. To add bit 4
		/// while keeping bit 1, pass StatusFlags() | 4, which turns 1 into 5.
		/// </summary>
		public void SetStatusFlags(int value)
		{
			statusFlags = value;
		}

		public void SetSubmitCount(int value)
		{
			submitCount = value;
		}

		public void SetExportDate(string value)
		{
			exportDate.Set(value);
		}

		/// <summary>
		/// Sequence number, error count and submit count can only be changed through their setters,
		/// since every constructor forces them to 0.
		/// </summary>
		public void SetSequenceNumber(int value)
		{
			sequenceNumber = value;
		}

		public void SetVersionNumber(int value)
		{
			versionNumber = value;
		}

		public void SetCarrierName(string value)
		{
			carrierName.Set(value);
		}

		public void SetDestination(string value)
		{
			destination.Set(value);
		}

		public void SetLineCount(int value)
		{
			lineCount = value;
		}

		public void SetComment(string value)
		{
			comment.Set(value);
		}

		public void SetFilingType(int value)
		{
			filingType = value;
		}

		public void SetReference(string value)
		{
			reference.Set(value);
		}

		public void SetPortOfExit(string value)
		{
			portOfExit.Set(value);
		}

		public void SetReport(string value)
		{
			SetReport(value, true);
		}

		public void SetReport(string value, bool decode)
		{
			ReportBuffer.Set(value);
			if (decode) ReportBuffer.Decode();
		}

		public void SetOrigin(string value)
		{
			origin.Set(value);
		}

		public void SetTransportMode(string value)
		{
			transportMode.Set(value);
		}

		public void SetAttachment(string value)
		{
			SetAttachment(value, true);
		}

		public void SetAttachment(string value, bool decode)
		{
			AttachmentBuffer.Set(value);
			if (decode) AttachmentBuffer.Decode();
		}

		/// <summary>
		/// Has no overload that skips decoding; every SetNotes call runs Decode after storing the
		/// value.
		/// </summary>
		public void SetNotes(string value)
		{
			NotesBuffer.Set(value);
			NotesBuffer.Decode();
		}

		public void SetInstructions(string value)
		{
			instructions.Set(value);
		}

		public void SetRemarks(string value)
		{
			remarks.Set(value);
		}

		public void SetItemCount(int value)
		{
			itemCount = value;
		}

		public void SetErrorCount(int value)
		{
			errorCount = value;
		}

		/// <summary>
		/// Takes a long directly, so this setter and the full constructor are the only ways to
		/// store an amount outside the int range.
		/// </summary>
		public void SetValueAmount(long value)
		{
			valueAmount = value;
		}

		public void SetContactName(string value)
		{
			contactName.Set(value);
		}

		public void SetContactPhone(string value)
		{
			contactPhone.Set(value);
		}

		public void SetContactEmail(string value)
		{
			contactEmail.Set(value);
		}

		/// <summary>
		/// Overwrites the "0.0" that the default and shorter constructors put here.
		/// </summary>
		public void SetDefaultFormat(string value)
		{
			defaultFormat.Set(value);
		}

		public void SetReportHash(string value)
		{
			reportHash.Set(value);
		}

		public void SetPriority(int value)
		{
			priority = value;
		}

		/// <summary>
		/// Returns null in every case, not a string from any buffer, so a caller must test for null
		/// before using the result.
		/// </summary>
		public string ReservedText()
		{
			return null;
		}

		/// <summary>
		/// MemberwiseClone copies the numbers and flags but would leave every buffer field pointing
		/// at the source's TextBuffer objects, so each one is replaced. The private buffers get new
		/// TextBuffer objects built from the source buffer's q() result, and the public ones get
		/// empty buffers filled by CopyFrom. After this, Set or Decode on the copy reaches only the
		/// copy's buffer objects.
		/// </summary>
		public object Clone()
		{
			ExportRecord copy = (ExportRecord)this.MemberwiseClone();
			copy.shipperName = new TextBuffer(shipperName.q());
			copy.consigneeName = new TextBuffer(consigneeName.q());
			copy.exporterCode = new TextBuffer(exporterCode.q());
			copy.forwarderName = new TextBuffer(forwarderName.q());
			copy.exportDate = new TextBuffer(exportDate.q());
			copy.carrierName = new TextBuffer(carrierName.q());
			copy.destination = new TextBuffer(destination.q());
			copy.comment = new TextBuffer(comment.q());
			copy.reference = new TextBuffer(reference.q());
			copy.portOfExit = new TextBuffer(portOfExit.q());
			copy.origin = new TextBuffer(origin.q());
			copy.transportMode = new TextBuffer(transportMode.q());
			copy.instructions = new TextBuffer(instructions.q());
			copy.remarks = new TextBuffer(remarks.q());
			copy.contactName = new TextBuffer(contactName.q());
			copy.contactPhone = new TextBuffer(contactPhone.q());
			copy.contactEmail = new TextBuffer(contactEmail.q());
			copy.defaultFormat = new TextBuffer(defaultFormat.q());
			copy.reportHash = new TextBuffer(reportHash.q());
			// The public buffers are rebuilt through CopyFrom rather than the constructor used
			// above. A buffer field added to this class must also be replaced here, or the copy
			// and the source will share it.
			copy.DocumentBuffer = new TextBuffer();
			copy.DocumentBuffer.CopyFrom(DocumentBuffer);
			copy.ReportBuffer = new TextBuffer();
			copy.ReportBuffer.CopyFrom(ReportBuffer);
			copy.AttachmentBuffer = new TextBuffer();
			copy.AttachmentBuffer.CopyFrom(AttachmentBuffer);
			copy.NotesBuffer = new TextBuffer();
			copy.NotesBuffer.CopyFrom(NotesBuffer);
			return copy;
		}
	}

	//not intended for direct use
	internal partial class PostalAddress : ICloneable
	{
		private int code;
		private TextBuffer company = new TextBuffer();
		private TextBuffer country = new TextBuffer();
		private TextBuffer street = new TextBuffer();
		private TextBuffer city = new TextBuffer();
		private TextBuffer state = new TextBuffer();
		private TextBuffer postalCode = new TextBuffer();
		private TextBuffer name = new TextBuffer();
		private TextBuffer phone = new TextBuffer();
		private TextBuffer taxId = new TextBuffer();

		/// <summary>
		/// A new address has code 0 and country "US"; the other text fields keep the state their
		/// field initializers gave them.
		/// </summary>
		public PostalAddress()
		{
			code = 0;
			country.Set("US");
		}

		/// <summary>
		/// The accountNumber argument is stored in the taxId buffer and is returned by TaxId. This
		/// constructor also takes the country from its argument instead of using "US".
		/// </summary>
		public PostalAddress(int code, string accountNumber, string country)
		{
			this.code = code;
			this.taxId.Set(accountNumber);
			this.country.Set(country);
		}

		public string Company()
		{
			return company.GetString();
		}

		public string Country()
		{
			return country.GetString();
		}

		public int Code()
		{
			return code;
		}

		public string Street()
		{
			return street.GetString();
		}

		public string City()
		{
			return city.GetString();
		}

		public string State()
		{
			return state.GetString();
		}

		public string PostalCode()
		{
			return postalCode.GetString();
		}

		public string Name()
		{
			return name.GetString();
		}

		public string Phone()
		{
			return phone.GetString();
		}

		public string TaxId()
		{
			return taxId.GetString();
		}

		public void SetCompany(string value)
		{
			company.Set(value);
		}

		public void SetCountry(string value)
		{
			country.Set(value);
		}

		public void SetCode(int value)
		{
			code = value;
		}

		public void SetStreet(string value)
		{
			street.Set(value);
		}

		public void SetCity(string value)
		{
			city.Set(value);
		}

		public void SetState(string value)
		{
			state.Set(value);
		}

		public void SetPostalCode(string value)
		{
			postalCode.Set(value);
		}

		public void SetName(string value)
		{
			name.Set(value);
		}

		public void SetPhone(string value)
		{
			phone.Set(value);
		}

		public void SetTaxId(string value)
		{
			taxId.Set(value);
		}

		/// <summary>
		/// Brings the address back to the default constructor's state: it calls Clear on each text
		/// buffer except country, which is set back to "US", and sets code to 0. The buffer objects
		/// are reused rather than replaced, and an earlier Clone is unaffected because it holds its
		/// own buffers.
		/// </summary>
		public void Reset()
		{
			company.Clear();
			country.Set("US");
			code = 0;
			street.Clear();
			city.Clear();
			state.Clear();
			postalCode.Clear();
			name.Clear();
			phone.Clear();
			taxId.Clear();
		}

		/// <summary>
		/// Replaces all nine buffers with new objects built from the source's q() results, while
		/// code is copied by MemberwiseClone. Changes to the copy therefore never reach the
		/// source's buffer objects.
		/// </summary>
		public object Clone()
		{
			PostalAddress copy = (PostalAddress)this.MemberwiseClone();
			copy.company = new TextBuffer(company.q());
			copy.country = new TextBuffer(country.q());
			copy.street = new TextBuffer(street.q());
			copy.city = new TextBuffer(city.q());
			copy.state = new TextBuffer(state.q());
			copy.postalCode = new TextBuffer(postalCode.q());
			copy.name = new TextBuffer(name.q());
			copy.phone = new TextBuffer(phone.q());
			copy.taxId = new TextBuffer(taxId.q());
			return copy;
		}
	}

	//not intended for direct use
	internal class ReferenceCode : ICloneable
	{
		/// <summary>
		/// Plain counters with no range checks; they start at 0 and change only through their
		/// setters.
		/// </summary>
		private int sequence;
		private int length;
		private TextBuffer label = new TextBuffer();
		private TextBuffer valueText = new TextBuffer();

		public ReferenceCode() { }

		public string Label()
		{
			return label.GetString();
		}

		public string Value()
		{
			return valueText.GetString();
		}

		public int Sequence()
		{
			return sequence;
		}

		public int Length()
		{
			return length;
		}

		public void SetLabel(string value)
		{
			label.Set(value);
		}

		public void SetSequence(int value)
		{
			sequence = value;
		}

		public void SetValue(string value)
		{
			valueText.Set(value);
		}

		public void SetLength(int value)
		{
			length = value;
		}

		/// <summary>
		/// Gives the copy new label and value buffers, so editing one code does not reach the
		/// other's buffer objects.
		/// </summary>
		public object Clone()
		{
			ReferenceCode copy = (ReferenceCode)this.MemberwiseClone();
			copy.label = new TextBuffer(label.q());
			copy.valueText = new TextBuffer(valueText.q());
			return copy;
		}
	}

	//not intended for direct use
	internal sealed partial class LicenseDetails : ICloneable
	{
		private bool isLicensed;
		private int exceptionCode;
		private int inBondCode;
		private TextBuffer licenseNumber = new TextBuffer();
		private TextBuffer licenseCode = new TextBuffer();
		private TextBuffer exporter = new TextBuffer();
		private TextBuffer importer = new TextBuffer();
		private TextBuffer controlNumber = new TextBuffer();
		private TextBuffer entryNumber = new TextBuffer();
		private TextBuffer transportMethod = new TextBuffer();

		/// <summary>
		/// Starts unlicensed with both codes at 0 and transport method "Air"; Reset returns to this
		/// same state.
		/// </summary>
		public LicenseDetails()
		{
			isLicensed = false;
			transportMethod.Set("Air");
			exceptionCode = inBondCode = 0;
		}

		/// <summary>
		/// The shorter constructors forward to the ten-argument one, passing empty strings for
		/// missing text and 0 for a missing exception code. For example, the importer/exporter
		/// overload passes licenseCode "", exceptionCode 0 and licenseNumber "".
		/// </summary>
		public LicenseDetails(bool isLicensed, string controlNumber, string transportMethod, int inBondCode, int exceptionCode, string entryNumber) : this(isLicensed, controlNumber, transportMethod, inBondCode, "", "", "", exceptionCode, "", entryNumber)
		{
			
		}

		public LicenseDetails(bool isLicensed, string controlNumber, string transportMethod, int inBondCode, int exceptionCode, string licenseNumber, string entryNumber) : this(isLicensed, controlNumber, transportMethod, inBondCode, "", "", "", exceptionCode, licenseNumber, entryNumber)
		{
			
		}

		public LicenseDetails(bool isLicensed, string controlNumber, string transportMethod, int inBondCode, string importer, string exporter, string entryNumber) : this(isLicensed, controlNumber, transportMethod, inBondCode, "", importer, exporter, 0, "", entryNumber)
		{
			
		}

		public LicenseDetails(bool isLicensed, string controlNumber, string transportMethod, int inBondCode, string licenseCode, int exceptionCode, string licenseNumber, string entryNumber) : this(isLicensed, controlNumber, transportMethod, inBondCode, licenseCode, "", "", exceptionCode, licenseNumber, entryNumber)
		{
			
		}

		public LicenseDetails(bool isLicensed, string controlNumber, string transportMethod, int inBondCode, string licenseCode, string importer, string exporter, string entryNumber) : this(isLicensed, controlNumber, transportMethod, inBondCode, licenseCode, importer, exporter, 0, "", entryNumber)
		{
			
		}

		/// <summary>
		/// Stores every value as given, without the range checks that SetExceptionCode and
		/// SetInBondCode apply.
		/// </summary>
		public LicenseDetails(bool isLicensed, string controlNumber, string transportMethod, int inBondCode, string licenseCode, string importer, string exporter, int exceptionCode, string licenseNumber, string entryNumber)
		{
			this.isLicensed = isLicensed;
			this.controlNumber.Set(controlNumber);
			this.transportMethod.Set(transportMethod);
			this.inBondCode = inBondCode;
			this.licenseCode.Set(licenseCode);
			this.importer.Set(importer);
			this.exporter.Set(exporter);
			this.exceptionCode = exceptionCode;
			this.licenseNumber.Set(licenseNumber);
			this.entryNumber.Set(entryNumber);
		}

		public string LicenseNumber()
		{
			return licenseNumber.GetString();
		}

		public string LicenseCode()
		{
			return licenseCode.GetString();
		}

		public int ExceptionCode()
		{
			return exceptionCode;
		}

		public bool IsLicensed()
		{
			return isLicensed;
		}

		public int InBondCode()
		{
			return inBondCode;
		}

		public string Exporter()
		{
			return exporter.GetString();
		}

		public string Importer()
		{
			return importer.GetString();
		}

		public string ControlNumber()
		{
			return controlNumber.GetString();
		}

		public string EntryNumber()
		{
			return entryNumber.GetString();
		}

		public string TransportMethod()
		{
			return transportMethod.GetString();
		}

		public void SetLicenseNumber(string value)
		{
			licenseNumber.Set(value);
		}

		public void SetLicenseCode(string value)
		{
			licenseCode.Set(value);
		}

		/// <summary>
		/// Accepts 0 through 18. A value of 18 is stored, while 19 or -1 throws EngineException
		/// 528, and the throw comes before the assignment, so the old code stays in place.
		/// </summary>
		public void SetExceptionCode(int value)
		{
			if (value >= 0 && value < 19)
			{
				exceptionCode = value;
			}
			else
			{
				throw new EngineException(528, "Invalid license exception code for the requested SED.");
			}
		}

		public void SetLicensed(bool value)
		{
			isLicensed = value;
		}

		/// <summary>
		/// Accepts 0 through 6. A value of 6 is stored, while 7 or -1 throws EngineException 528
		/// and the previous code is kept.
		/// </summary>
		public void SetInBondCode(int value)
		{
			if (value >= 0 && value < 7)
			{
				inBondCode = value;
			}
			else
			{
				throw new EngineException(528, "Invalid InBond code for the requested SED.");
			}
		}

		public void SetExporter(string value)
		{
			exporter.Set(value);
		}

		public void SetImporter(string value)
		{
			importer.Set(value);
		}

		public void SetControlNumber(string value)
		{
			controlNumber.Set(value);
		}

		public void SetEntryNumber(string value)
		{
			entryNumber.Set(value);
		}

		public void SetTransportMethod(string value)
		{
			transportMethod.Set(value);
		}

		/// <summary>
		/// Clears every text buffer and zeroes both codes and the flag. transportMethod is set back
		/// to "Air" instead of being cleared, which matches the default constructor.
		/// </summary>
		public void Reset()
		{
			licenseNumber.Clear();
			licenseCode.Clear();
			exceptionCode = 0;
			isLicensed = false;
			inBondCode = 0;
			exporter.Clear();
			importer.Clear();
			controlNumber.Clear();
			entryNumber.Clear();
			transportMethod.Set("Air");
		}

		/// <summary>
		/// Replaces all seven buffers with new objects; the flag and the two codes are copied by
		/// MemberwiseClone.
		/// </summary>
		public object Clone()
		{
			LicenseDetails copy = (LicenseDetails)this.MemberwiseClone();
			copy.licenseNumber = new TextBuffer(licenseNumber.q());
			copy.licenseCode = new TextBuffer(licenseCode.q());
			copy.exporter = new TextBuffer(exporter.q());
			copy.importer = new TextBuffer(importer.q());
			copy.controlNumber = new TextBuffer(controlNumber.q());
			copy.entryNumber = new TextBuffer(entryNumber.q());
			copy.transportMethod = new TextBuffer(transportMethod.q());
			return copy;
		}
	}

	//not intended for direct use
	internal partial class CommodityLine : ICloneable
	{
		private int quantity;
		private int secondQuantity;
		private int lineValue;
		private int weight;
		private int ddtcQuantity;
		private int lineNumber;
		private TextBuffer hts = new TextBuffer();
		private TextBuffer description = new TextBuffer();
		private TextBuffer scheduleB = new TextBuffer();
		private TextBuffer exportInfoCode = new TextBuffer();
		private TextBuffer originCode = new TextBuffer();
		private TextBuffer unitOfMeasure = new TextBuffer();
		private TextBuffer secondUnitOfMeasure = new TextBuffer();
		private TextBuffer eccn = new TextBuffer();
		private TextBuffer licenseType = new TextBuffer();
		private TextBuffer licenseNumber = new TextBuffer();
		private TextBuffer licenseCode = new TextBuffer();
		private TextBuffer vehicleId = new TextBuffer();
		private TextBuffer vehicleIdType = new TextBuffer();
		private TextBuffer vehicleTitle = new TextBuffer();
		private TextBuffer vehicleTitleState = new TextBuffer();
		private TextBuffer itarExemption = new TextBuffer();
		private TextBuffer ddtcRegistration = new TextBuffer();
		private TextBuffer ddtcCategory = new TextBuffer();
		private TextBuffer ddtcQuantityUnit = new TextBuffer();
		private TextBuffer ddtcUsml = new TextBuffer();
		private TextBuffer ddtcSme = new TextBuffer();
		private TextBuffer ddtcEligibility = new TextBuffer();
		private TextBuffer ddtcLicenseType = new TextBuffer();
		private TextBuffer ddtcLicenseNumber = new TextBuffer();
		private TextBuffer productCode = new TextBuffer();
		private TextBuffer productName = new TextBuffer();
		private TextBuffer manufacturer = new TextBuffer();
		private TextBuffer serialNumber = new TextBuffer();
		private TextBuffer countryOfManufacture = new TextBuffer();
		private TextBuffer partNumber = new TextBuffer();
		private TextBuffer comments = new TextBuffer();
		private TextBuffer customsValue = new TextBuffer();
		private TextBuffer unitPrice = new TextBuffer();
		private TextBuffer packageType = new TextBuffer();
		private TextBuffer marks = new TextBuffer();
		private TextBuffer remarks = new TextBuffer();

		/// <summary>
		/// Sets the six counters to 0, the same value int fields already hold; the text buffers
		/// come from their field initializers.
		/// </summary>
		public CommodityLine()
		{
			lineNumber = ddtcQuantity = weight = lineValue = secondQuantity = quantity = 0;
		}

		public string Hts()
		{
			return hts.GetString();
		}

		public string Description()
		{
			return description.GetString();
		}

		public string ScheduleB()
		{
			return scheduleB.GetString();
		}

		public string ExportInfoCode()
		{
			return exportInfoCode.GetString();
		}

		public string OriginCode()
		{
			return originCode.GetString();
		}

		public int Quantity()
		{
			return quantity;
		}

		public int SecondQuantity()
		{
			return secondQuantity;
		}

		public string UnitOfMeasure()
		{
			return unitOfMeasure.GetString();
		}

		public string SecondUnitOfMeasure()
		{
			return secondUnitOfMeasure.GetString();
		}

		public int LineValue()
		{
			return lineValue;
		}

		public string Eccn()
		{
			return eccn.GetString();
		}

		public string LicenseType()
		{
			return licenseType.GetString();
		}

		public string LicenseNumber()
		{
			return licenseNumber.GetString();
		}

		public string LicenseCode()
		{
			return licenseCode.GetString();
		}

		public string VehicleId()
		{
			return vehicleId.GetString();
		}

		public int Weight()
		{
			return weight;
		}

		public string VehicleIdType()
		{
			return vehicleIdType.GetString();
		}

		public string VehicleTitle()
		{
			return vehicleTitle.GetString();
		}

		public string VehicleTitleState()
		{
			return vehicleTitleState.GetString();
		}

		public string ItarExemption()
		{
			return itarExemption.GetString();
		}

		public string DdtcRegistration()
		{
			return ddtcRegistration.GetString();
		}

		public string DdtcCategory()
		{
			return ddtcCategory.GetString();
		}

		public string DdtcQuantityUnit()
		{
			return ddtcQuantityUnit.GetString();
		}

		public string DdtcUsml()
		{
			return ddtcUsml.GetString();
		}

		public string DdtcSme()
		{
			return ddtcSme.GetString();
		}

		public string DdtcEligibility()
		{
			return ddtcEligibility.GetString();
		}

		public string DdtcLicenseType()
		{
			return ddtcLicenseType.GetString();
		}

		public string DdtcLicenseNumber()
		{
			return ddtcLicenseNumber.GetString();
		}

		public int DdtcQuantity()
		{
			return ddtcQuantity;
		}

		public int LineNumber()
		{
			return lineNumber;
		}

		public string ProductCode()
		{
			return productCode.GetString();
		}

		public string ProductName()
		{
			return productName.GetString();
		}

		public string Manufacturer()
		{
			return manufacturer.GetString();
		}

		public string SerialNumber()
		{
			return serialNumber.GetString();
		}

		public string CountryOfManufacture()
		{
			return countryOfManufacture.GetString();
		}

		public string PartNumber()
		{
			return partNumber.GetString();
		}

		public string Comments()
		{
			return comments.GetString();
		}

		public string CustomsValue()
		{
			return customsValue.GetString();
		}

		public string UnitPrice()
		{
			return unitPrice.GetString();
		}

		public string PackageType()
		{
			return packageType.GetString();
		}

		public string Marks()
		{
			return marks.GetString();
		}

		public string Remarks()
		{
			return remarks.GetString();
		}

		public void SetHts(string value)
		{
			hts.Set(value);
		}

		public void SetDescription(string value)
		{
			description.Set(value);
		}

		public void SetScheduleB(string value)
		{
			scheduleB.Set(value);
		}

		public void SetExportInfoCode(string value)
		{
			exportInfoCode.Set(value);
		}

		public void SetOriginCode(string value)
		{
			originCode.Set(value);
		}

		public void SetQuantity(int value)
		{
			quantity = value;
		}

		public void SetSecondQuantity(int value)
		{
			secondQuantity = value;
		}

		public void SetUnitOfMeasure(string value)
		{
			unitOfMeasure.Set(value);
		}

		public void SetSecondUnitOfMeasure(string value)
		{
			secondUnitOfMeasure.Set(value);
		}

		public void SetLineValue(int value)
		{
			lineValue = value;
		}

		public void SetEccn(string value)
		{
			eccn.Set(value);
		}

		public void SetLicenseType(string value)
		{
			licenseType.Set(value);
		}

		public void SetLicenseNumber(string value)
		{
			licenseNumber.Set(value);
		}

		public void SetLicenseCode(string value)
		{
			licenseCode.Set(value);
		}

		public void SetVehicleId(string value)
		{
			vehicleId.Set(value);
		}

		public void SetWeight(int value)
		{
			weight = value;
		}

		public void SetVehicleIdType(string value)
		{
			vehicleIdType.Set(value);
		}

		public void SetVehicleTitle(string value)
		{
			vehicleTitle.Set(value);
		}

		public void SetVehicleTitleState(string value)
		{
			vehicleTitleState.Set(value);
		}

		public void SetItarExemption(string value)
		{
			itarExemption.Set(value);
		}

		public void SetDdtcRegistration(string value)
		{
			ddtcRegistration.Set(value);
		}

		public void SetDdtcCategory(string value)
		{
			ddtcCategory.Set(value);
		}

		public void SetDdtcQuantityUnit(string value)
		{
			ddtcQuantityUnit.Set(value);
		}

		public void SetDdtcUsml(string value)
		{
			ddtcUsml.Set(value);
		}

		public void SetDdtcSme(string value)
		{
			ddtcSme.Set(value);
		}

		public void SetDdtcEligibility(string value)
		{
			ddtcEligibility.Set(value);
		}

		public void SetDdtcLicenseType(string value)
		{
			ddtcLicenseType.Set(value);
		}

		public void SetDdtcLicenseNumber(string value)
		{
			ddtcLicenseNumber.Set(value);
		}

		public void SetDdtcQuantity(int value)
		{
			ddtcQuantity = value;
		}

		public void SetLineNumber(int value)
		{
			lineNumber = value;
		}

		public void SetProductCode(string value)
		{
			productCode.Set(value);
		}

		public void SetProductName(string value)
		{
			productName.Set(value);
		}

		public void SetManufacturer(string value)
		{
			manufacturer.Set(value);
		}

		public void SetSerialNumber(string value)
		{
			serialNumber.Set(value);
		}

		public void SetCountryOfManufacture(string value)
		{
			countryOfManufacture.Set(value);
		}

		public void SetPartNumber(string value)
		{
			partNumber.Set(value);
		}

		public void SetComments(string value)
		{
			comments.Set(value);
		}

		public void SetCustomsValue(string value)
		{
			customsValue.Set(value);
		}

		public void SetUnitPrice(string value)
		{
			unitPrice.Set(value);
		}

		public void SetPackageType(string value)
		{
			packageType.Set(value);
		}

		public void SetMarks(string value)
		{
			marks.Set(value);
		}

		public void SetRemarks(string value)
		{
			remarks.Set(value);
		}

		/// <summary>
		/// MemberwiseClone alone copies the field references, so the copy and the source hold the
		/// same TextBuffer objects. SetDescription on either one changes what Description returns
		/// on both; only the six int fields become independent.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	//not intended for direct use
	internal sealed class FilingNote : ICloneable
	{
		/// <summary>
		/// Both buffers are created with the note and shared with any Clone, because Clone does not
		/// replace them.
		/// </summary>
		private TextBuffer key = new TextBuffer();
		private TextBuffer text = new TextBuffer();

		public FilingNote() { }

		public string Key()
		{
			return key.GetString();
		}

		public void SetKey(string value)
		{
			key.Set(value);
		}

		public string Text()
		{
			return text.GetString();
		}

		public void SetText(string value)
		{
			text.Set(value);
		}

		/// <summary>
		/// A shallow copy: the copy and the source share the key and text buffers, so SetText on
		/// one is seen through Text on the other.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
