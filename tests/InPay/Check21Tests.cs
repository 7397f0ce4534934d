using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using nsoftware.InPay;
using PaymentGateway;
using Xunit;

namespace Tests.InPay {
	// Check21 (X9.37 image cash letter): the component refuses without a key; behind it, its engine CashLetterWriter
	// builds the file from one check and uploads it over FTP (FtpConnection) to a stand-in on 127.0.0.1.
	public class Check21Tests : IDisposable {
		private readonly string image = Path.GetTempFileName();

		public Check21Tests() {
			File.WriteAllBytes(image, new byte[] { 0x49, 0x49, 0x2A, 0x00, 1, 2, 3, 4, 5, 6 });
		}

		public void Dispose() {
			File.Delete(image);
		}

		// a writer set as the Check21 component's properties set it: one check with a front image, fixed dates
		private CashLetterWriter NewWriter() {
			CashLetterWriter writer = new CashLetterWriter(null, new object());
			writer.SetDirEntryPattern("071000505");   // DestinationRoutingNumber
			writer.SetProcessingDate("FIRST BANK");   // DestinationName
			writer.SetLocalFile("20261210");          // BusinessDate
			writer.SetDestinationRouting("CL000001"); // CashLetterId
			writer.SetBundleRoutingNumber("01");      // CycleNumber
			writer.SetRecordType((int)Check21RecordTypes.rtElectronicAndImages);
			writer.SetCollectionType((int)Check21CollectionTypes.ctForwardPresentment);
			writer.SetCashLetter(new Origin { Name = "ELVODEX", RoutingNumber = "011000015", ContactName = "A CLERK", ContactPhone = "5551234567" }.Unwrap());
			CheckDetail check = new CheckDetail { Amount = "12345", PayorRoutingNumber = "071000505", OnUs = "12345678/", SequenceNumber = "1", BOFDRoutingNumber = "011000015", FrontImageFilename = image, FrontImageDate = "20261210" };
			writer.GetBundles().Add(check.check);
			foreach (string setting in new[] { "FileCreationDate=20261210", "FileCreationTime=1200", "CashLetterCreationDate=20261210", "CashLetterCreationTime=1200" })
				writer.Z(setting);
			return writer;
		}

		// the records of an X9.37 file: 4-byte big-endian length, then the record in EBCDIC (image bytes as they are)
		private static List<string> Records(byte[] file) {
			Dictionary<byte, char> ascii = new Dictionary<byte, char>();
			for (char c = ' '; c <= '~'; c++) ascii[RecordBuffer.ToEbcdic(c)] = c;
			List<string> records = new List<string>();
			for (int at = 0; at < file.Length;) {
				int length = file[at] << 24 | file[at + 1] << 16 | file[at + 2] << 8 | file[at + 3];
				records.Add(new string(file.Skip(at + 4).Take(length).Select(b => ascii.ContainsKey(b) ? ascii[b] : '?').ToArray()));
				at += 4 + length;
			}
			return records;
		}

		[Fact]
		public void Check21_without_key_refuses_to_build_or_upload() {
			Check21 check21 = new Check21();
			check21.DestinationRoutingNumber = "071000505";
			Assert.Throws<InPayCheck21Exception>(() => check21.BuildFile());
			Assert.Throws<InPayCheck21Exception>(() => check21.BuildAndUploadFile());
		}

		[Fact]
		public void One_check_makes_a_cash_letter_with_its_records_and_totals_in_ebcdic() {
			CashLetterWriter writer = NewWriter();
			writer.BuildFile();
			byte[] file = writer.GetOutputBytes();
			Assert.Equal(0xF0, file[4]); // "0" of "01" in EBCDIC
			List<string> records = Records(file);
			Assert.Equal(new[] { "01", "10", "20", "25", "26", "50", "52", "70", "90", "99" }, records.Select(r => r.Substring(0, 2)));
			Assert.All(records.Where(r => !r.StartsWith("52")), r => Assert.Equal(80, r.Length));
			Assert.Equal(117 + 10, records[6].Length);
			Assert.Equal("0103P071000505011000015202612101200NFIRST BANK        ELVODEX           0US", records[0].Substring(0, 75));
			Assert.Equal("071000505", records[3].Substring(18, 9));
			Assert.Equal("0000012345", records[3].Substring(47, 10));
			Assert.Equal("0001000000012345", records[7].Substring(2, 16));                  // bundle: 1 item, amount
			Assert.Equal("000001" + "00000001" + "00000000012345" + "000000001", records[8].Substring(2, 37)); // cash letter: bundles, items, total, images
			Assert.Equal("00000100000010", records[9].Substring(2, 14));                      // file: 10 records

			CashLetterWriter ascii = NewWriter();
			ascii.Z("ASCIIOutput=true");
			ascii.BuildFile();
			Assert.Equal((byte)'0', ascii.GetOutputBytes()[4]);
		}

		[Fact]
		public void Building_again_gives_the_same_file_with_a_full_width_credit_record() {
			CashLetterWriter writer = NewWriter();
			writer.GetBundles().Add(new CheckDetail { Amount = "100", IsCredit = true }.check);
			writer.BuildFile();
			byte[] first = writer.GetOutputBytes();
			writer.BuildFile();
			Assert.Equal(first, writer.GetOutputBytes());
			Assert.Equal(80, Records(first).Single(r => r.StartsWith("61")).Length);
		}

		[Fact]
		public void Credits_outnumbering_checks_are_rejected() {
			CashLetterWriter writer = NewWriter();
			writer.GetBundles().Add(new CheckDetail { Amount = "100", IsCredit = true }.check);
			writer.GetBundles().Add(new CheckDetail { Amount = "200", IsCredit = true }.check);
			Assert.Contains("Credit records", Assert.Throws<EngineException>(() => writer.BuildFile()).Message);
		}

		private static FTPConnection Server(FtpStandIn server) {
			return new FTPConnection { Host = "127.0.0.1", Port = server.Port, User = FtpStandIn.User, Password = FtpStandIn.Password, RemoteFile = "cash.x937", RemotePath = "/incoming", Timeout = 10 };
		}

		[Fact]
		public void The_built_file_is_uploaded_over_ftp() {
			CashLetterWriter reference = NewWriter();
			reference.BuildFile();
			using (FtpStandIn server = new FtpStandIn()) {
				CashLetterWriter writer = NewWriter();
				writer.SetOptions(Server(server).Unwrap());
				writer.lj((int)Check21SSLStartModes.sslNone);
				writer.WriteFile();
				Assert.Equal(reference.GetOutputBytes(), server.Files["/incoming/cash.x937"]);
				Assert.Contains("USER check21", server.Commands);
				Assert.Contains("TYPE I", server.Commands);
				Assert.Contains("CWD /incoming", server.Commands);
				Assert.Contains(server.Commands, c => c.StartsWith("PORT 127,0,0,1,"));
				Assert.Equal(new[] { "STOR cash.x937", "QUIT" }, server.Commands.Skip(server.Commands.Count - 2));
			}
		}

		[Fact]
		public void The_upload_goes_over_explicit_tls_in_passive_mode() {
			CashLetterWriter reference = NewWriter();
			reference.BuildFile();
			using (FtpStandIn server = new FtpStandIn(FtpStandIn.TestCertificate())) {
				CashLetterWriter writer = NewWriter();
				writer.SetOptions(Server(server).Unwrap());
				writer.lj((int)Check21SSLStartModes.sslExplicit);
				writer.MM(new Certificate("*").Unwrap());
				writer.SetPassiveMode(true);
				writer.WriteFile();
				Assert.Equal(reference.GetOutputBytes(), server.Files["/incoming/cash.x937"]);
				Assert.Equal(new[] { "AUTH TLS", "USER check21", "PASS ****", "PBSZ 0", "PROT P" }, server.Commands.Take(5));
				Assert.Contains("PASV", server.Commands);
			}
		}

		[Fact]
		public void A_data_connection_showing_another_certificate_than_the_accepted_one_is_refused() {
			using (FtpStandIn server = new FtpStandIn(FtpStandIn.TestCertificate(), FtpStandIn.OtherCertificate())) {
				CashLetterWriter writer = NewWriter();
				writer.SetOptions(Server(server).Unwrap());
				writer.lj((int)Check21SSLStartModes.sslExplicit);
				writer.MM(new Certificate(FtpStandIn.TestCertificate().RawData).Unwrap());
				writer.SetPassiveMode(true);
				Assert.Throws<EngineException>(() => writer.WriteFile());
				Assert.False(server.Files.ContainsKey("/incoming/cash.x937"));
			}
		}

		[Fact]
		public void A_data_connection_that_is_not_answered_fails_after_the_timeout() {
			using (FtpStandIn server = new FtpStandIn { PassiveUnanswered = true }) {
				CashLetterWriter writer = NewWriter();
				FTPConnection options = Server(server);
				options.Timeout = 1;
				writer.SetOptions(options.Unwrap());
				writer.lj((int)Check21SSLStartModes.sslNone);
				writer.SetPassiveMode(true);
				System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
				Assert.Throws<EngineException>(() => writer.WriteFile());
				Assert.True(watch.Elapsed.TotalSeconds < 30, watch.Elapsed.ToString());
			}
		}

		[Fact]
		public void The_upload_goes_over_extended_passive_mode() {
			CashLetterWriter reference = NewWriter();
			reference.BuildFile();
			using (FtpStandIn server = new FtpStandIn()) {
				CashLetterWriter writer = NewWriter();
				writer.SetOptions(Server(server).Unwrap());
				writer.lj((int)Check21SSLStartModes.sslNone);
				writer.SetPassiveMode(true);
				writer.Z("UseEPSV=true");
				writer.WriteFile();
				Assert.Contains("EPSV", server.Commands);
				Assert.Equal(reference.GetOutputBytes(), server.Files["/incoming/cash.x937"]);
			}
		}

		[Fact]
		public void The_upload_can_be_compressed_with_mode_z() {
			CashLetterWriter reference = NewWriter();
			reference.BuildFile();
			using (FtpStandIn server = new FtpStandIn()) {
				CashLetterWriter writer = NewWriter();
				writer.SetOptions(Server(server).Unwrap());
				writer.lj((int)Check21SSLStartModes.sslNone);
				writer.Z("UseModeZ=true");
				writer.WriteFile();
				Assert.Contains("MODE Z", server.Commands);
				Assert.Equal(reference.GetOutputBytes(), server.Files["/incoming/cash.x937"]);
			}
		}

		[Fact]
		public void Mode_z_data_whose_first_piece_is_one_byte_inflates_whole() {
			byte[] listing = System.Text.Encoding.ASCII.GetBytes("-rw-r--r-- 1 ftp ftp 10 Dec 10 12:00 cash.x937\r\n");
			byte[] compressed = new DeflateHelper().Compress(listing, 0, listing.Length);
			DeflateHelper inflater = new DeflateHelper();
			List<byte> received = new List<byte>(inflater.Decompress(compressed, 0, 1));
			received.AddRange(inflater.Decompress(compressed, 1, compressed.Length - 1));
			Assert.Equal(listing, received.ToArray());
		}

		[Fact]
		public void A_file_already_on_the_server_is_kept_unless_overwriting_is_allowed() {
			using (FtpStandIn server = new FtpStandIn()) {
				server.Files["/incoming/cash.x937"] = new byte[] { 1, 2, 3 };
				CashLetterWriter writer = NewWriter();
				writer.SetOptions(Server(server).Unwrap());
				writer.lj((int)Check21SSLStartModes.sslNone);
				writer.Z("OverwriteRemoteFile=false");
				Assert.Equal(8, Assert.Throws<EngineException>(() => writer.WriteFile()).GetCode());
				Assert.Equal(new byte[] { 1, 2, 3 }, server.Files["/incoming/cash.x937"]);
				Assert.DoesNotContain("STOR cash.x937", server.Commands);
			}
		}

		[Fact]
		public void Disconnect_closes_a_logged_on_connection() {
			using (FtpStandIn server = new FtpStandIn()) {
				FtpConnection ftp = new FtpConnection(null, new object());
				ftp.lj((int)Check21SSLStartModes.sslNone);
				ftp.SetRemoteHost("127.0.0.1");
				ftp.SetRemotePort(server.Port);
				ftp.SetUserName(FtpStandIn.User);
				ftp.SetPassword(FtpStandIn.Password);
				ftp.StartIdle();
				Assert.True(ftp.IsConnected());
				ftp.Disconnect();
				Assert.False(ftp.IsConnected());
			}
		}
	}
}
