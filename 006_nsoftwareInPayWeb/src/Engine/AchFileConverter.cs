// Engine of the Achconverter component, written from its callers (missing whole): it converts NACHA ACH files
// (94-character records 1 file header, 5 batch header, 6 entry, 7 addenda, 8 batch control, 9 file control) to an
// XML document whose elements carry the record fields as attributes, and back. With verify mode 0 the batch and file
// control totals (counts, entry hash, debit and credit totals) must match the entries. Input comes from a file, a
// string or a stream; output goes to a file, a stream, or is kept as a string.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace PaymentGateway {
	internal interface IConverterHost : IErrorListener {
	}

	internal sealed class AchFileConverter : ITimeoutSettings {
		private sealed class Field {
			internal readonly string Name; internal readonly int Start; internal readonly int Length; internal readonly bool Numeric;
			internal Field(string name, int start, int length, bool numeric) { Name = name; Start = start; Length = length; Numeric = numeric; }
		}

		// record layouts: name, 1-based start, length, numeric (zero-filled) or alphanumeric (space-filled)
		private static readonly Dictionary<char, Field[]> Layouts = new Dictionary<char, Field[]> {
			{ '1', new[] { F("PriorityCode", 2, 2, true), F("ImmediateDestination", 4, 10, false), F("ImmediateOrigin", 14, 10, false), F("FileCreationDate", 24, 6, true),
				F("FileCreationTime", 30, 4, true), F("FileIdModifier", 34, 1, false), F("RecordSize", 35, 3, true), F("BlockingFactor", 38, 2, true), F("FormatCode", 40, 1, true),
				F("ImmediateDestinationName", 41, 23, false), F("ImmediateOriginName", 64, 23, false), F("ReferenceCode", 87, 8, false) } },
			{ '5', new[] { F("ServiceClassCode", 2, 3, true), F("CompanyName", 5, 16, false), F("CompanyDiscretionaryData", 21, 20, false), F("CompanyId", 41, 10, false),
				F("StandardEntryClass", 51, 3, false), F("CompanyEntryDescription", 54, 10, false), F("CompanyDescriptiveDate", 64, 6, false), F("EffectiveEntryDate", 70, 6, true),
				F("SettlementDate", 76, 3, false), F("OriginatorStatusCode", 79, 1, false), F("OriginatingDFI", 80, 8, true), F("BatchNumber", 88, 7, true) } },
			{ '6', new[] { F("TransactionCode", 2, 2, true), F("ReceivingDFI", 4, 8, true), F("CheckDigit", 12, 1, true), F("DFIAccountNumber", 13, 17, false),
				F("Amount", 30, 10, true), F("IdentificationNumber", 40, 15, false), F("ReceiverName", 55, 22, false), F("DiscretionaryData", 77, 2, false),
				F("AddendaRecordIndicator", 79, 1, true), F("TraceNumber", 80, 15, true) } },
			{ '7', new[] { F("AddendaTypeCode", 2, 2, true), F("PaymentRelatedInformation", 4, 80, false), F("AddendaSequenceNumber", 84, 4, true), F("EntryDetailSequenceNumber", 88, 7, true) } },
			{ '8', new[] { F("ServiceClassCode", 2, 3, true), F("EntryAddendaCount", 5, 6, true), F("EntryHash", 11, 10, true), F("TotalDebit", 21, 12, true),
				F("TotalCredit", 33, 12, true), F("CompanyId", 45, 10, false), F("MessageAuthenticationCode", 55, 19, false), F("Reserved", 74, 6, false),
				F("OriginatingDFI", 80, 8, true), F("BatchNumber", 88, 7, true) } },
			{ '9', new[] { F("BatchCount", 2, 6, true), F("BlockCount", 8, 6, true), F("EntryAddendaCount", 14, 8, true), F("EntryHash", 22, 10, true),
				F("TotalDebit", 32, 12, true), F("TotalCredit", 44, 12, true), F("Reserved", 56, 39, false) } }
		};
		private static readonly Dictionary<char, string> Elements = new Dictionary<char, string> {
			{ '1', "FileHeader" }, { '5', "BatchHeader" }, { '6', "Entry" }, { '7', "Addenda" }, { '8', "BatchControl" }, { '9', "FileControl" }
		};

		private static Field F(string name, int start, int length, bool numeric) { return new Field(name, start, length, numeric); }

		private readonly IConverterHost host;
		private string inputFile = "", inputData = "", outputFile = "", outputText = "";
		private Stream inputStream, outputStream;
		private int verifyMode;
		private long batchCount, blockCount, entryCount, entryHash, debitTotal, creditTotal;

		public AchFileConverter(object owner, object context) : base(context) {
			host = owner as IConverterHost;
		}

		public override void FireError(int code, string description) {
			if (host != null) host.FireError(code, description);
		}

		// inputs and outputs
		public string GetInputText() { return inputFile; } public int SetInputText(string value) { inputFile = value ?? ""; return 0; }
		public string GetInputData() { return inputData; } public int SetInputData(string value) { inputData = value ?? ""; return 0; }
		public string GetOutputText() { return outputFile; } public int SetOutputText(string value) { outputFile = value ?? ""; return 0; }
		public string GetOutputEncoded() { return outputText; }
		public void SetInputStream(Stream value) { inputStream = value; }
		public void SetOutputStream(Stream value) { outputStream = value; }
		/// <summary>0 checks the control records' totals against the entries; 1 converts without checking.</summary>
		public int GetVerifyMode() { return verifyMode; }
		public int SetVerifyMode(int value) {
			if (value < 0 || value > 1) throw new EngineException(503, "Invalid VerifyMode (0 validates totals, 1 does not).");
			verifyMode = value;
			return 0;
		}

		// file totals of the last conversion
		public long GetBatchCount() { return batchCount; }
		public long GetFileRecordCount() { return blockCount; }
		public int GetFileEntryCount() { return (int)entryCount; }
		public string GetFileEntryHash() { return entryHash.ToString("D10"); }
		public string GetFileDebitTotal() { return Money(debitTotal); }
		public string GetFileCreditTotal() { return Money(creditTotal); }

		private static string Money(long cents) { return (cents / 100) + "." + (cents % 100).ToString("D2"); }

		public int Reset() {
			inputFile = inputData = outputFile = outputText = "";
			inputStream = outputStream = null;
			verifyMode = 0;
			batchCount = blockCount = entryCount = entryHash = debitTotal = creditTotal = 0;
			return 0;
		}

		/// <summary>XML schema of the documents ConvertACH writes and ConvertXML reads.</summary>
		public string GetXmlSchema() {
			StringBuilder schema = new StringBuilder("<?xml version=\"1.0\"?>\r\n<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">\r\n");
			foreach (KeyValuePair<char, string> element in Elements) {
				schema.Append(" <xs:complexType name=\"").Append(element.Value).Append("Type\"><xs:sequence>");
				if (element.Key == '5') schema.Append("<xs:element name=\"Entry\" type=\"EntryType\" minOccurs=\"0\" maxOccurs=\"unbounded\"/><xs:element name=\"BatchControl\" type=\"BatchControlType\"/>");
				if (element.Key == '6') schema.Append("<xs:element name=\"Addenda\" type=\"AddendaType\" minOccurs=\"0\" maxOccurs=\"unbounded\"/>");
				if (element.Key == '1') schema.Append("<xs:element name=\"BatchHeader\" type=\"BatchHeaderType\" minOccurs=\"0\" maxOccurs=\"unbounded\"/><xs:element name=\"FileControl\" type=\"FileControlType\"/>");
				schema.Append("</xs:sequence>");
				foreach (Field field in Layouts[element.Key]) schema.Append("<xs:attribute name=\"").Append(field.Name).Append("\" type=\"xs:string\"/>");
				schema.Append("</xs:complexType>\r\n");
			}
			schema.Append(" <xs:element name=\"ACHFile\"><xs:complexType><xs:sequence><xs:element name=\"FileHeader\" type=\"FileHeaderType\"/></xs:sequence></xs:complexType></xs:element>\r\n</xs:schema>");
			return schema.ToString();
		}

		private string ReadInput() {
			if (inputStream != null) using (StreamReader reader = new StreamReader(inputStream, Encoding.ASCII, false, 4096, true)) return reader.ReadToEnd();
			if (inputFile.Length > 0) return File.ReadAllText(inputFile, Encoding.ASCII);
			return inputData;
		}

		private void WriteOutput(string text) {
			outputText = text;
			if (outputStream != null) { byte[] bytes = Encoding.UTF8.GetBytes(text); outputStream.Write(bytes, 0, bytes.Length); outputStream.Flush(); }
			else if (outputFile.Length > 0) File.WriteAllText(outputFile, text);
		}

		/// <summary>ACH file to XML.</summary>
		public int ConvertStreams() {
			string[] lines = ReadInput().Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
			XmlElement file = null, batch = null, entry = null;
			ClearTotals();
			long batchEntries = 0, batchHash = 0, batchDebit = 0, batchCredit = 0;
			int recordCount = 0;
			foreach (string raw in lines) {
				if (raw.Length != 94) throw new EngineException(701, "ACH record " + (recordCount + 1) + " is " + raw.Length + " characters long; records must be 94.");
				recordCount++;
				char type = raw[0];
				if (type == '9' && raw.Trim('9').Length == 0) continue; // block filler
				if (!Layouts.ContainsKey(type)) throw new EngineException(702, "Unknown ACH record type '" + type + "' in record " + recordCount + ".");
				XmlElement element = xml.CreateElement(Elements[type]);
				foreach (Field field in Layouts[type]) element.SetAttribute(field.Name, raw.Substring(field.Start - 1, field.Length).TrimEnd());
				switch (type) {
					case '1':
						if (file != null) throw new EngineException(703, "The ACH file has more than one file header.");
						file = element; xml.AppendChild(xml.CreateElement("ACHFile")).AppendChild(file); break;
					case '5':
						Require(file != null && batch == null, "A batch header must follow the file header or a batch control.");
						batch = element; file.AppendChild(batch); batchEntries = batchHash = batchDebit = batchCredit = 0; batchCount++; break;
					case '6':
						Require(batch != null, "An entry must be inside a batch.");
						entry = element; batch.AppendChild(entry); batchEntries++;
						batchHash += long.Parse(raw.Substring(3, 8));
						long amount = long.Parse(raw.Substring(29, 10));
						int code = int.Parse(raw.Substring(1, 2));
						if (code % 10 >= 5) batchDebit += amount; else batchCredit += amount;
						break;
					case '7':
						Require(entry != null, "An addenda record must follow an entry."); entry.AppendChild(element); batchEntries++; break;
					case '8':
						Require(batch != null, "A batch control must close a batch.");
						batch.AppendChild(element);
						Verify("batch " + batch.GetAttribute("BatchNumber"), element, batchEntries, batchHash, batchDebit, batchCredit);
						entryCount += batchEntries; entryHash += batchHash; debitTotal += batchDebit; creditTotal += batchCredit;
						batch = null; entry = null; break;
					case '9':
						Require(file != null && batch == null, "The file control must follow the last batch control.");
						file.AppendChild(element);
						Verify("file", element, entryCount, entryHash, debitTotal, creditTotal);
						if (verifyMode == 0 && long.Parse(element.GetAttribute("BatchCount")) != batchCount)
							throw new EngineException(705, "The file control's batch count does not match the batches in the file.");
						break;
				}
			}
			Require(file != null, "The input holds no ACH file header.");
			entryHash %= 10000000000L;
			blockCount = (recordCount + 9) / 10;
			MemoryStream text = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = false, Encoding = new UTF8Encoding(false) })) xml.Save(writer);
			WriteOutput(Encoding.UTF8.GetString(text.ToArray()));
			return 0;
		}

		private void ClearTotals() { batchCount = blockCount = entryCount = entryHash = debitTotal = creditTotal = 0; }

		private static void Require(bool condition, string message) {
			if (!condition) throw new EngineException(704, message);
		}

		private void Verify(string what, XmlElement control, long entries, long hash, long debit, long credit) {
			if (verifyMode != 0) return;
			if (long.Parse(control.GetAttribute("EntryAddendaCount")) != entries) throw new EngineException(705, "The entry/addenda count of the " + what + " control does not match its records.");
			if (long.Parse(control.GetAttribute("EntryHash")) != hash % 10000000000L) throw new EngineException(705, "The entry hash of the " + what + " control does not match its entries.");
			if (long.Parse(control.GetAttribute("TotalDebit")) != debit) throw new EngineException(705, "The debit total of the " + what + " control does not match its entries.");
			if (long.Parse(control.GetAttribute("TotalCredit")) != credit) throw new EngineException(705, "The credit total of the " + what + " control does not match its entries.");
		}

		/// <summary>XML to an ACH file (records padded to their widths, the file filled to whole blocks of ten).</summary>
		public int ParseIntoWriter() {
			System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
			xml.XmlResolver = null;
			try { xml.LoadXml(ReadInput()); }
			catch (XmlException ex) { throw new EngineException(ex, 706, "The input is not a valid XML document: " + ex.Message); }
			StringBuilder ach = new StringBuilder();
			int records = 0;
			Require(xml.DocumentElement != null && xml.DocumentElement.Name == "ACHFile", "The XML document's root must be ACHFile.");
			WriteTree(xml.DocumentElement, ach, ref records);
			int filler = (10 - records % 10) % 10;
			for (int index = 0; index < filler; index++) ach.Append(new string('9', 94)).Append("\r\n");
			string text = ach.ToString();
			Stream keepInput = inputStream; string keepData = inputData, keepFile = inputFile, keepOut = outputFile; Stream keepOutStream = outputStream;
			inputData = text; inputStream = null; inputFile = ""; outputFile = ""; outputStream = null;
			try { ConvertStreams(); } // re-reads the result to check its totals and fill the file totals
			finally { inputStream = keepInput; inputData = keepData; inputFile = keepFile; outputFile = keepOut; outputStream = keepOutStream; }
			WriteOutput(text);
			return 0;
		}

		private static void WriteTree(XmlElement element, StringBuilder ach, ref int records) {
			foreach (KeyValuePair<char, string> kind in Elements) {
				if (kind.Value != element.Name) continue;
				char[] record = new string(' ', 94).ToCharArray();
				record[0] = kind.Key;
				foreach (Field field in Layouts[kind.Key]) {
					string value = element.GetAttribute(field.Name);
					if (value.Length > field.Length) throw new EngineException(707, field.Name + " of " + element.Name + " is longer than " + field.Length + " characters.");
					string padded = field.Numeric ? value.PadLeft(field.Length, '0') : value.PadRight(field.Length, ' ');
					padded.CopyTo(0, record, field.Start - 1, field.Length);
				}
				ach.Append(record).Append("\r\n");
				records++;
			}
			foreach (XmlNode child in element.ChildNodes) {
				XmlElement childElement = child as XmlElement;
				if (childElement != null) WriteTree(childElement, ach, ref records);
			}
		}
	}
}
