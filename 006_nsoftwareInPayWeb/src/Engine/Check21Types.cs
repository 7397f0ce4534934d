// Check21 public types and the engine helpers CashLetterWriter and FtpConnection use, written from Check21.cs,
// CashLetterWriter.cs and PaymentGateway/FtpConnection.cs (FtpConnection): the enums, the
// status-listener interface, the public Origin / FTPConnection / CheckDetail wrappers over the engine records, the
// local image files (System.IO) and the directory-listing matcher (System.Text.RegularExpressions).
using System;
using System.IO;
using System.Text.RegularExpressions;
using PaymentGateway;

namespace nsoftware.InPay {
	/// <summary>X9.37 collection type indicator of the cash letter and bundles (CashLetterWriter accepts 1, 2, 3 and 20).</summary>
	public enum Check21CollectionTypes {
		ctForwardInfo = 0,
		ctForwardPresentment = 1,
		ctForwardPresentmentSameDay = 2,
		ctReturn = 3,
		ctNoDetail = 20
	}

	/// <summary>X9.37 cash letter record type indicator: N, E, I or F.</summary>
	public enum Check21RecordTypes {
		rtNoChecks = 0,
		rtElectronic = 1,
		rtElectronicAndImages = 2,
		rtElectronicAndImagesExcepted = 3
	}

	/// <summary>How the FTP connection starts SSL: automatic (implicit unless port 21), implicit, explicit (AUTH TLS) or none.</summary>
	public enum Check21SSLStartModes {
		sslAutomatic = 0,
		sslImplicit = 1,
		sslExplicit = 2,
		sslNone = 3
	}

	/// <summary>Originator of the file: the names and numbers CashLetterWriter puts in the file and cash letter headers.</summary>
	public class Origin {
		internal LineItemRecord record;

		public Origin() : this(new LineItemRecord()) {
		}

		internal Origin(LineItemRecord record) {
			this.record = record;
		}

		internal LineItemRecord Unwrap() { return record; }

		/// <summary>Immediate origin name (file header, 18 characters).</summary>
		public string Name { get { return record.GetCode(); } set { record.SetCode(value); } }
		/// <summary>Immediate origin / ECE institution routing number (9 characters).</summary>
		public string RoutingNumber { get { return record.GetName(); } set { record.SetName(value); } }
		/// <summary>Originator contact name (cash letter header, 14 characters).</summary>
		public string ContactName { get { return record.GetAmount(); } set { record.SetAmount(value); } }
		/// <summary>Originator contact phone number (cash letter header, 10 characters).</summary>
		public string ContactPhone { get { return record.GetRate(); } set { record.SetRate(value); } }
	}

	/// <summary>The FTP or FTPS server a Check21 file is uploaded to.</summary>
	public class FTPConnection {
		internal ConnectionOptions options;

		public FTPConnection() : this(new ConnectionOptions()) {
		}

		internal FTPConnection(ConnectionOptions options) {
			this.options = options;
		}

		internal ConnectionOptions Unwrap() { return options; }

		public string Host { get { return options.GetHost(); } set { options.SetHost(value); } }
		/// <summary>Port of the control channel (21 unless set).</summary>
		public int Port { get { return options.GetTimeoutMode(); } set { options.SetTimeoutMode(value); } }
		public string User { get { return options.GetUser(); } set { options.SetUser(value); } }
		public string Password { get { return options.GetPassword(); } set { options.SetPassword(value); } }
		public int Timeout { get { return options.GetTimeout(); } set { options.SetTimeout(value); } }
		/// <summary>Name the file takes on the server.</summary>
		public string RemoteFile { get { return options.GetRemoteFile(); } set { options.SetProxyHost(value); } }
		/// <summary>Folder on the server the file goes to.</summary>
		public string RemotePath { get { return options.GetRemotePath(); } set { options.SetProxyUser(value); } }
	}

	/// <summary>One check (or credit) of a bundle: the fields of its X9.37 detail, addendum A and image view records.</summary>
	public class CheckDetail {
		internal RequestTemplate check;

		public CheckDetail() : this(new RequestTemplate()) {
		}

		internal CheckDetail(RequestTemplate check) {
			this.check = check;
		}

		/// <summary>Item amount in cents (10 digits).</summary>
		public string Amount { get { return check.ReadNames(); } set { check.FindNameIndex(value); } }
		public string AuxOnUs { get { return check.ReadRoles(); } set { check.FindRoleIndex(value); } }
		public string ExternalProcessingCode { get { return check.ReadHosts(); } set { check.FindHostIndex(value); } }
		public string PayorRoutingNumber { get { return check.ReadPorts(); } set { check.FindPortIndex(value); } }
		public string OnUs { get { return check.ReadPaths(); } set { check.FindPathIndex(value); } }
		public string SequenceNumber { get { return check.ReadKeys(); } set { check.FindKeyIndex(value); } }
		public string BOFDRoutingNumber { get { return check.ReadEmails(); } set { check.FindEmailIndex(value); } }
		public string BOFDAccountNumber { get { return check.ReadTags(); } set { check.FindTagIndex(value); } }
		public string BOFDBranch { get { return check.ReadLabels(); } set { check.FindLabelIndex(value); } }
		public string PayeeName { get { return check.ReadScopes(); } set { check.FindScopeIndex(value); } }
		public bool Truncated { get { return check.IsEnabled(); } set { check.SetEnabled(value); } }
		/// <summary>A credit record (type 61) rather than a check detail record (type 25).</summary>
		public bool IsCredit { get { return check.IsStrict(); } set { check.SetStrict(value); } }
		public string ImageCreatorRoutingNumber { get { return check.ReadTokens(); } set { check.FindTokenIndex(value); } }
		public string FrontImageFilename { get { return check.ReadHeaders(); } set { check.FindHeaderIndex(value); } }
		public string FrontImageDate { get { return check.ReadComments(); } set { check.FindCommentIndex(value); } }
		public string BackImageFilename { get { return check.ReadCookies(); } set { check.FindCookieIndex(value); } }
		public string BackImageDate { get { return check.ReadTitles(); } set { check.FindTitleIndex(value); } }
	}

	public class CheckDetailList : EPListBase<CheckDetail> {
		internal CheckDetailList(BundleList engine, bool readOnly) : base(engine, readOnly) {
		}

		internal override CheckDetail Wrap(object item) { return new CheckDetail((RequestTemplate)item); }
		internal override object Unwrap(CheckDetail item) { return item.check; }
	}
}

namespace PaymentGateway {
	/// <summary>The owner of a CashLetterWriter that reports its progress (the Check21 component).</summary>
	internal interface IStatusListener {
		void FireStatus(string message);
	}

	/// <summary>The owner of an FtpConnection that takes its transfer events.</summary>
	internal interface IFtpEventSink {
		void OnLog(string message, int level, string source);
		void OnStartTransfer(int direction);
		void OnTransfer(int direction, long bytes, int percentDone, byte[] text);
		void OnEndTransfer(int direction);
		void OnError(int code, string description);
		void OnPITrail(int direction, string message);
		void OnDirList(string entry, string name, bool isDir, long size, string time);
	}

	/// <summary>A local file by path: the X9.37 output file and the check images.</summary>
	internal sealed class ImageFile {
		private readonly string path;

		public ImageFile(string path) {
			this.path = path ?? "";
		}

		/// <summary>A new empty file in the temp folder, named after <paramref name="name"/> when one is given.</summary>
		public static ImageFile CreateTempFile(string name) {
			string path = name != null && name.Length > 0 ? Path.Combine(Path.GetTempPath(), Path.GetFileName(name)) : Path.GetTempFileName();
			ImageFile file = new ImageFile(path);
			file.Create();
			return file;
		}

		public string GetPath() { return path; }
		public bool Exists() { return path.Length > 0 && File.Exists(path); }
		public long GetLength() { return Exists() ? new FileInfo(path).Length : 0; }
		public bool Delete() {
			if (!Exists()) return false;
			File.Delete(path);
			return true;
		}
		public bool Create() {
			try { using (File.Create(path)) { } return true; }
			catch (IOException ex) { throw new EngineException(ex); }
		}
	}

	/// <summary>Reads a local file.</summary>
	internal sealed class ImageFileReader : Stream {
		private readonly FileStream stream;

		public ImageFileReader(ImageFile file) {
			try { stream = new FileStream(file.GetPath(), FileMode.Open, FileAccess.Read); }
			catch (IOException ex) { throw new EngineException(ex); }
		}

		/// <summary>Fills <paramref name="buffer"/> as far as the file goes; returns the bytes read.</summary>
		public int Read(byte[] buffer) {
			int total = 0, read;
			while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0) total += read;
			return total;
		}

		public override int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); }
		public override void Close() { stream.Close(); base.Close(); }
		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return stream.CanSeek; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { return stream.Length; } }
		public override long Position { get { return stream.Position; } set { stream.Position = value; } }
		public override long Seek(long offset, SeekOrigin origin) { return stream.Seek(offset, origin); }
		public override void Flush() { }
		public override void SetLength(long value) { throw new NotSupportedException("The file is open for reading."); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException("The file is open for reading."); }
	}

	/// <summary>Writes a local file, from the start or (append) after what it holds.</summary>
	internal sealed class ImageFileStream : Stream {
		private readonly FileStream stream;

		public ImageFileStream(ImageFile file) : this(file, false) {
		}

		public ImageFileStream(ImageFile file, bool append) {
			try { stream = new FileStream(file.GetPath(), append ? FileMode.Append : FileMode.Create, FileAccess.Write); }
			catch (IOException ex) { throw new EngineException(ex); }
		}

		public void Write(byte[] data) { stream.Write(data, 0, data.Length); }

		public override void Write(byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); }
		public override void Close() { stream.Close(); base.Close(); }
		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return stream.Length; } }
		public override long Position { get { return stream.Position; } set { throw new NotSupportedException("The file is written in sequence."); } }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException("The file is written in sequence."); }
		public override void Flush() { stream.Flush(); }
		public override void SetLength(long value) { stream.SetLength(value); }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException("The file is open for writing."); }
	}

	/// <summary>A regular expression over directory-listing lines; the option flags are those of RegexOptions.</summary>
	internal sealed class RegexMatcher {
		private readonly Regex regex;

		public RegexMatcher(string pattern, int options) {
			regex = new Regex(pattern, (RegexOptions)options);
		}

		public RegexMatch Match(string input) { return new RegexMatch(regex.Match(input ?? "")); }

		public static string Replace(string input, string pattern, string replacement) {
			return Regex.Replace(input ?? "", pattern, replacement);
		}
	}

	internal sealed class RegexMatch {
		private readonly Match match;

		internal RegexMatch(Match match) {
			this.match = match;
		}

		public bool Success() { return match.Success; }

		/// <summary>The text of group <paramref name="index"/>, or "" when it did not take part.</summary>
		public string Group(int index) { return match.Groups[index].Success ? match.Groups[index].Value : ""; }
	}
}
