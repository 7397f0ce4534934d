using nsoftware.InPay;
using PaymentGateway;
using Xunit;

namespace Tests.InPay {
	// ACH file <-> XML conversion (Achconverter's engine), behind the licence check.
	public class AchConversionTests {
		private const string Xml =
			"<ACHFile><FileHeader PriorityCode=\"1\" ImmediateDestination=\" 071000505\" ImmediateOrigin=\"1234567890\" FileCreationDate=\"261210\" FileCreationTime=\"1200\" FileIdModifier=\"A\" RecordSize=\"94\" BlockingFactor=\"10\" FormatCode=\"1\" ImmediateDestinationName=\"FIRST BANK\" ImmediateOriginName=\"ELVODEX\" ReferenceCode=\"\">"
			+ "<BatchHeader ServiceClassCode=\"200\" CompanyName=\"ELVODEX\" CompanyId=\"1234567890\" StandardEntryClass=\"PPD\" CompanyEntryDescription=\"PAYROLL\" EffectiveEntryDate=\"261211\" OriginatorStatusCode=\"1\" OriginatingDFI=\"07100050\" BatchNumber=\"1\">"
			+ "<Entry TransactionCode=\"22\" ReceivingDFI=\"07100050\" CheckDigit=\"5\" DFIAccountNumber=\"12345678\" Amount=\"10000\" ReceiverName=\"JANE DOE\" AddendaRecordIndicator=\"0\" TraceNumber=\"71000500000001\"/>"
			+ "<Entry TransactionCode=\"27\" ReceivingDFI=\"01100001\" CheckDigit=\"5\" DFIAccountNumber=\"87654321\" Amount=\"2550\" ReceiverName=\"JOHN ROE\" AddendaRecordIndicator=\"1\" TraceNumber=\"71000500000002\">"
			+ "<Addenda AddendaTypeCode=\"5\" PaymentRelatedInformation=\"INVOICE 42\" AddendaSequenceNumber=\"1\" EntryDetailSequenceNumber=\"2\"/></Entry>"
			+ "<BatchControl ServiceClassCode=\"200\" EntryAddendaCount=\"3\" EntryHash=\"8200051\" TotalDebit=\"2550\" TotalCredit=\"10000\" CompanyId=\"1234567890\" OriginatingDFI=\"07100050\" BatchNumber=\"1\"/>"
			+ "</BatchHeader><FileControl BatchCount=\"1\" BlockCount=\"1\" EntryAddendaCount=\"3\" EntryHash=\"8200051\" TotalDebit=\"2550\" TotalCredit=\"10000\"/></FileHeader></ACHFile>";

		[Fact]
		public void Achconverter_without_key_refuses() {
			Achconverter converter = new Achconverter();
			converter.InputString = Xml;
			Assert.Throws<InPayAchconverterException>(() => converter.ConvertXML());
		}

		[Fact]
		public void Xml_becomes_a_blocked_ach_file_and_converts_back_with_its_totals() {
			AchFileConverter converter = new AchFileConverter(null, new object());
			converter.SetInputData(Xml);
			converter.ParseIntoWriter();
			string[] lines = converter.GetOutputEncoded().TrimEnd().Split('\n');
			Assert.Equal(10, lines.Length);
			Assert.All(lines, line => Assert.Equal(94, line.TrimEnd('\r').Length));
			Assert.StartsWith("622071000505", lines[2]);
			Assert.Equal("0000010000", lines[2].Substring(29, 10));
			Assert.Equal(new string('9', 94), lines[9].TrimEnd('\r'));

			AchFileConverter back = new AchFileConverter(null, new object());
			back.SetInputData(converter.GetOutputEncoded());
			back.ConvertStreams();
			Assert.Contains("PaymentRelatedInformation=\"INVOICE 42\"", back.GetOutputEncoded());
			Assert.Equal(1, back.GetBatchCount());
			Assert.Equal(3, back.GetFileEntryCount());
			Assert.Equal("25.50", back.GetFileDebitTotal());
			Assert.Equal("100.00", back.GetFileCreditTotal());
			Assert.Equal("0008200051", back.GetFileEntryHash());
		}

		private static string Ach() {
			AchFileConverter converter = new AchFileConverter(null, new object());
			converter.SetInputData(Xml);
			converter.ParseIntoWriter();
			return converter.GetOutputEncoded();
		}

		[Fact]
		public void Xml_written_from_an_ach_file_validates_against_the_schema() {
			AchFileConverter converter = new AchFileConverter(null, new object());
			converter.SetInputData(Ach());
			converter.ConvertStreams();
			System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings { ValidationType = System.Xml.ValidationType.Schema };
			settings.Schemas.Add(null, System.Xml.XmlReader.Create(new System.IO.StringReader(converter.GetXmlSchema())));
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(converter.GetOutputEncoded()), settings)) while (reader.Read()) { }
		}

		[Fact]
		public void Xml_written_to_an_output_stream_reads_back_as_xml() {
			AchFileConverter converter = new AchFileConverter(null, new object());
			System.IO.MemoryStream output = new System.IO.MemoryStream();
			converter.SetInputData(Ach());
			converter.SetOutputStream(output);
			converter.ConvertStreams();
			System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
			xml.Load(new System.IO.MemoryStream(output.ToArray()));
			Assert.Equal("ACHFile", xml.DocumentElement.Name);
		}

		[Fact]
		public void An_ach_file_whose_destination_starts_with_a_space_converts_to_xml_and_back_unchanged() {
			string ach = Ach();
			AchFileConverter toXml = new AchFileConverter(null, new object());
			toXml.SetInputData(ach);
			toXml.ConvertStreams();
			AchFileConverter back = new AchFileConverter(null, new object());
			back.SetInputData(toXml.GetOutputEncoded());
			back.ParseIntoWriter();
			Assert.Equal(ach, back.GetOutputEncoded());
		}

		[Fact]
		public void Control_totals_that_do_not_match_are_rejected_unless_checking_is_off() {
			string wrong = Xml.Replace("TotalDebit=\"2550\" TotalCredit=\"10000\" CompanyId", "TotalDebit=\"2500\" TotalCredit=\"10000\" CompanyId");
			AchFileConverter converter = new AchFileConverter(null, new object());
			converter.SetInputData(wrong);
			Assert.Equal(705, Assert.Throws<EngineException>(() => converter.ParseIntoWriter()).GetCode());
			converter.SetVerifyMode(1);
			converter.ParseIntoWriter();
			Assert.Contains("00000000250000000001000", converter.GetOutputEncoded());
		}
	}
}
