/*
 * Builds a binary image cash letter from configured header values and per-bundle check lists, then
 * either keeps it in memory or writes it to a file and uploads that file through the base transfer
 * class. BuildFile writes the records in a fixed order: file header, cash letter header, then a
 * header, check-level records and control record for each bundle, then the cash letter control and
 * file control records. Counters and running amounts live in fields that the build steps reset and
 * update as they go, so the control records depend on that order. WriteRecord is the single sink.
 * It adds a 4-byte length prefix and encodes each record in EBCDIC or ASCII. GetSetting exposes
 * the remaining options as string-named settings.
 */
using System;

namespace PaymentGateway
{
    internal sealed partial class CashLetterWriter : PairWrapper
    {
        /// <summary>
        /// When true, each check detail record is followed by an addendum record, the detail
        /// record's addendum count is written as 1, and the file control record counts two records
        /// per check instead of one. Reset sets it to true.
        /// </summary>
        private bool includeAddenda;

        /// <summary>
        /// Set only when the owner passed to the constructor implements IStatusListener. While it
        /// is null, Trace and FireStatus do nothing.
        /// </summary>
        private IStatusListener statusListener;

        /// <summary>
        /// Gates the per-step FireStatus messages that every build method emits at entry.
        /// </summary>
        private bool debugTrace;

        /// <summary>
        /// Selects which bundle the bundle-scoped getters, setters and settings act on. It is
        /// validated against bundles when set through SetBundleIndex, but SetBundleCount does not
        /// adjust it when it shrinks the list.
        /// </summary>
        private int bundleIndex;

        /// <summary>
        /// Set through SetRecordType. 1, 2 and 3 become 'E', 'I' and 'F' in the cash letter header,
        /// and any other value becomes 'N'. A value of 0 also makes BuildBundleControlRecord report
        /// any images it wrote.
        /// </summary>
        private int recordType;

        /// <summary>
        /// Set only through SetCollectionType (1, 2, 3 or 20) or to 0 by Reset. It is written as
        /// two digits in the cash letter and bundle headers. The value 20 makes BuildFile skip
        /// check records and makes the control records count no items.
        /// </summary>
        private int collectionType;

        /// <summary>
        /// Selects 'T' or 'P' for the file header's test/production character.
        /// </summary>
        private bool testFile;

        /// <summary>
        /// Written as 'Y' or 'N' into the file header.
        /// </summary>
        private bool resendIndicator;

        /// <summary>
        /// When false, OpenFile refuses to open an existing local file. CreateTempFile forces it to
        /// true because the temp file it creates already exists.
        /// </summary>
        private bool overwrite;

        /// <summary>
        /// When false, WriteFile stops with error 8 if the remote file already exists.
        /// </summary>
        private bool overwriteRemoteFile;

        /// <summary>
        /// Chooses ASCII text over EBCDIC bytes for the record text in WriteRecord. Appended binary
        /// image data is never converted.
        /// </summary>
        private bool asciiOutput;

        /// <summary>
        /// When true, the BOFDIndicator setting accepts any first character instead of only N, U or
        /// Y.
        /// </summary>
        private bool allowAllBofdIndicators;

        /// <summary>
        /// Written as a single character into every check detail record. Reset sets it to 'Y'.
        /// </summary>
        private char bofdIndicator;

        /// <summary>
        /// Records that CreateTempFile generated the file name, so WriteFile deletes that file
        /// after uploading.
        /// </summary>
        private bool usingTempFile;

        /// <summary>
        /// Number of image data records written in the whole file. It is reset in
        /// BuildFileHeaderRecord and feeds the cash letter and file control records.
        /// </summary>
        internal int ImageRecordCount;

        /// <summary>
        /// Number of image data records written in the current bundle. It is cleared by the bundle
        /// header and control builders and written as five digits in the bundle control record.
        /// </summary>
        internal int BundleImageCount;

        /// <summary>
        /// List of ProcessingState bundles. Each bundle holds its check list in Session, its
        /// creation date in Header, its id in Body, a two-character value in Footer and a
        /// nine-character value in Status.
        /// </summary>
        private BundleList bundles = new BundleList();

        /// <summary>
        /// Source of four header values: GetCode (18 characters), GetName (9 characters, reused as
        /// the default creator routing), GetAmount (14 characters) and GetRate (10 characters).
        /// </summary>
        private LineItemRecord cashLetter = new LineItemRecord();

        /// <summary>
        /// Supplies the user, password, host, port, timeout, remote file and remote path that
        /// WriteFile passes to the base transfer class.
        /// </summary>
        private ConnectionOptions options = new ConnectionOptions();

        /// <summary>
        /// Set by SetWorkingDirectory and read by FindRemoteEntry. Its first character goes into
        /// the cash letter header and into every credit and detail record.
        /// </summary>
        private RecordBuffer documentationType = new RecordBuffer();

        /// <summary>
        /// Set by SetLocalFile and read by StartList. It is the date written into the cash letter
        /// header, bundle headers, addenda and image data records, and today's date is used when
        /// its length is not 8.
        /// </summary>
        private RecordBuffer businessDate = new RecordBuffer();

        /// <summary>
        /// Set by SetProcessingDate and read by StartUpload. It is written as 18 characters in the
        /// file header.
        /// </summary>
        private RecordBuffer destinationName = new RecordBuffer();

        /// <summary>
        /// Set by SetDirEntryPattern and read by GetCalculatePercentDone. It is written as 9
        /// characters in the file, cash letter and bundle headers.
        /// </summary>
        private RecordBuffer destinationRouting = new RecordBuffer();

        /// <summary>
        /// Holds the built file in memory when no file name is set. BuildFile clears it, and
        /// GetOutputBytes returns it.
        /// </summary>
        private RecordBuffer outputData = new RecordBuffer();

        /// <summary>
        /// One-character file id for the file header. Reset sets it to "0".
        /// </summary>
        private RecordBuffer fileId = new RecordBuffer();

        /// <summary>
        /// Local output path. When empty, BuildFile writes into outputData instead. WriteFile fills
        /// it with a temp path when it is empty or ends in a slash, and clears it after uploading.
        /// </summary>
        private RecordBuffer fileName = new RecordBuffer();

        /// <summary>
        /// Four-character user field in the file header. Reset does not clear it.
        /// </summary>
        private RecordBuffer fileUserField = new RecordBuffer();

        /// <summary>
        /// Set by SetUserName and read by GetCashLetterId. It is used as the date in the cash
        /// letter control record.
        /// </summary>
        private RecordBuffer settlementDate = new RecordBuffer();

        /// <summary>
        /// Set by SetDestinationRouting and read by GetModeZCompression. It is written as 8
        /// characters in the cash letter header and serves as the bundle id when there is exactly
        /// one bundle with no id of its own.
        /// </summary>
        private RecordBuffer cashLetterId = new RecordBuffer();

        /// <summary>
        /// Dates and times in these buffers are used only when they are exactly 8 digits (dates) or
        /// at least 4 characters (times). Otherwise the current clock is written.
        /// </summary>
        private RecordBuffer fileCreationDate = new RecordBuffer();

        private RecordBuffer fileCreationTime = new RecordBuffer();

        private RecordBuffer countryCode = new RecordBuffer();

        /// <summary>
        /// Optional creation date and time for the cash letter header, set only through the
        /// CashLetterCreationDate and CashLetterCreationTime settings.
        /// </summary>
        private RecordBuffer cashLetterCreationDate = new RecordBuffer();

        private RecordBuffer cashLetterCreationTime = new RecordBuffer();

        /// <summary>
        /// One-character value written into each check detail record. Reset sets it to "0".
        /// </summary>
        private RecordBuffer returnAcceptance = new RecordBuffer();

        /// <summary>
        /// One-character value written at the end of each check detail record. Reset sets it to a
        /// single space.
        /// </summary>
        private RecordBuffer archiveType = new RecordBuffer();

        /// <summary>
        /// Only its first character is used, as the addendum record number. When it is empty, '0'
        /// is written.
        /// </summary>
        private RecordBuffer detailAddendumRecordNumber = new RecordBuffer();

        /// <summary>
        /// Sum of ParseAmount over all non-credit checks in the file. It is reset in
        /// BuildFileHeaderRecord and written in the cash letter and file control records.
        /// </summary>
        private long totalAmount = 0L;

        /// <summary>
        /// Sum of check amounts for the current bundle. The bundle header zeroes it and the bundle
        /// control record zeroes it again after writing it.
        /// </summary>
        private long bundleAmount = 0L;

        /// <summary>
        /// Open output file between OpenFile and CloseFile. It stays null when output goes to
        /// memory.
        /// </summary>
        private ImageFileStream outputStream = null;

        /// <summary>
        /// Does all fixed-width number and padded-text formatting for the Append helpers and the
        /// amount fields.
        /// </summary>
        internal FieldFormatter Formatter = new FieldFormatter();

        /// <summary>
        /// The owner doubles as the status listener when it implements IStatusListener. Reset runs
        /// inside a try so that an EngineException from it cannot stop construction.
        /// </summary>
        public CashLetterWriter(object owner, object context) : base(owner, context)
        {
            // This cast must precede Reset so that status messages raised during initialisation
            // have somewhere to go.
            if (owner is IStatusListener) statusListener = (IStatusListener)owner;
            try
            {
                // Reset builds the initial single bundle and all defaults. Without it, bundles
                // would be empty and every bundle-scoped accessor would fail its index check.
                this.Reset();
            }
            catch (EngineException)
            {
            }
        }

        /// <summary>
        /// Routes base-class trace output, whatever its level, to the same listener as FireStatus.
        /// </summary>
        public override void Trace(int level, string message)
        {
            if (statusListener != null) statusListener.FireStatus(message);
        }

        public void FireStatus(string message)
        {
            if (statusListener != null) statusListener.FireStatus(message);
        }

        public void SetCashLetter(LineItemRecord value)
        {
            cashLetter = value;
        }

        public void SetOptions(ConnectionOptions value)
        {
            options = value;
        }

        /// <summary>
        /// Returns the current bundle's check list, or null when bundleIndex is out of range. The
        /// caller gets the live list, so checks added to it are seen by BuildFile.
        /// </summary>
        public BundleList GetBundles()
        {
            try
            {
                this.CheckCurrentBundle();
            }
            catch (EngineException)
            {
                return null;
            }
            return this.GetCurrentBundle().Session;
        }

        public LineItemRecord GetGracefulSslShutdown()
        {
            return cashLetter;
        }

        public ConnectionOptions GetClearDataChannel()
        {
            return options;
        }

        /// <summary>
        /// Returns 0 for an index in range and throws EngineException for any other index. It never
        /// returns a nonzero value, so callers use it only for its throw.
        /// </summary>
        private int ValidateBundleIndex(int index)
        {
            if (index < 0 || index >= bundles.Count()) throw new EngineException(-1, "Invalid bundle index.");
            return 0;
        }

        private int CheckCurrentBundle()
        {
            return this.ValidateBundleIndex(bundleIndex);
        }

        /// <summary>
        /// Throws through CheckCurrentBundle when bundleIndex is out of range. Otherwise it returns
        /// the live bundle object, whose buffers the setters write into directly.
        /// </summary>
        private ProcessingState GetCurrentBundle()
        {
            if (this.CheckCurrentBundle() != 0) return null;
            return (ProcessingState)bundles.GetItem(bundleIndex);
        }

        /// <summary>
        /// Keeps at least one bundle. For example, from 3 bundles a count of 2 truncates the list
        /// to 2, a count of 5 appends two new empty bundles, and 0 or a negative count throws.
        /// Existing bundles keep their contents, and bundleIndex is not moved.
        /// </summary>
        public int SetBundleCount(int count)
        {
            if (count <= 0) throw new EngineException(-1, "You must have at least one bundle within the Cash Letter.");
            if (count == bundles.Count()) return 0;
            if (count < bundles.Count())
            {
                bundles.SetSize(count);
                return 0;
            }
            for (int index = bundles.Count(); index < count; index++)
            {
                bundles.Add(new ProcessingState());
            }
            return 0;
        }

        /// <summary>
        /// Validation happens before assignment, so an invalid index throws and leaves the previous
        /// index in place.
        /// </summary>
        public int SetBundleIndex(int index)
        {
            this.ValidateBundleIndex(index);
            bundleIndex = index;
            return 0;
        }

        public int GetReuseSslSession()
        {
            return bundleIndex;
        }

        public int GetReusePiSslSession()
        {
            return bundles.Count();
        }

        /// <summary>
        /// Each of these string setters returns the RecordBuffer's own Set result and writes into
        /// the field shown, regardless of what its name suggests.
        /// </summary>
        public int SetLocalFile(string value)
        {
            return businessDate.Set(value);
        }

        /// <summary>
        /// Writes the current bundle's Footer. That value becomes the bundle header's two-character
        /// field and the cycle number in each of the bundle's image data records.
        /// </summary>
        public int SetBundleRoutingNumber(string value)
        {
            this.CheckCurrentBundle();
            this.GetCurrentBundle().Footer.Set(value);
            return 0;
        }

        public int SetProcessingDate(string value)
        {
            return destinationName.Set(value);
        }

        public int SetDirEntryPattern(string value)
        {
            return destinationRouting.Set(value);
        }

        public int SetFileName(string value)
        {
            return fileName.Set(value);
        }

        public int SetBundleDetailField(string value)
        {
            this.CheckCurrentBundle();
            this.GetCurrentBundle().Status.Set(value);
            return 0;
        }

        public int SetUserName(string value)
        {
            return settlementDate.Set(value);
        }

        public int SetRecordType(int value)
        {
            recordType = value;
            return 0;
        }

        public int SetWorkingDirectory(string value)
        {
            return documentationType.Set(value);
        }

        /// <summary>
        /// Only 1, 2, 3 and 20 are accepted. Any other value throws and leaves collectionType
        /// unchanged, so the 0 set by Reset cannot be set again through this method.
        /// </summary>
        public int SetCollectionType(int value)
        {
            switch (value)
            {
                case 1:
                case 2:
                case 3:
                case 20:
                    collectionType = value;
                    return 0;
                default:
                    throw new EngineException(-1, "Invalid value for CollectionType.");
            }
        }

        public int SetDestinationRouting(string value)
        {
            return cashLetterId.Set(value);
        }

        /// <summary>
        /// Returns businessDate, the cash letter's business date used across the header, addendum
        /// and image records.
        /// </summary>
        public string StartList()
        {
            return businessDate.GetString();
        }

        /// <summary>
        /// Returns an empty string instead of throwing when bundleIndex is out of range. StartIdle
        /// below does the same for the Status field.
        /// </summary>
        public string StartQuit()
        {
            try
            {
                this.CheckCurrentBundle();
            }
            catch (EngineException)
            {
                return "";
            }
            return this.GetCurrentBundle().Footer.GetString();
        }

        public string StartIdle()
        {
            try
            {
                this.CheckCurrentBundle();
            }
            catch (EngineException)
            {
                return "";
            }
            return this.GetCurrentBundle().Status.GetString();
        }

        public string StartUpload()
        {
            return destinationName.GetString();
        }

        public string GetCalculatePercentDone()
        {
            return destinationRouting.GetString();
        }

        public string GetFileName()
        {
            return fileName.GetString();
        }

        public string GetCashLetterId()
        {
            return settlementDate.GetString();
        }

        public int GetDirEntryPattern()
        {
            return recordType;
        }

        public string FindRemoteEntry()
        {
            return documentationType.GetString();
        }

        public int GetRemoteFileName()
        {
            return collectionType;
        }

        public string GetModeZCompression()
        {
            return cashLetterId.GetString();
        }

        /// <summary>
        /// These four getters forward to cashLetter. Since SetCashLetter and Reset replace that
        /// object, they always read whichever object is current.
        /// </summary>
        public string GetCompressionLevel()
        {
            return cashLetter.GetCode();
        }

        public string GetCashLetterDate()
        {
            return cashLetter.GetName();
        }

        public string GetCashLetterTime()
        {
            return cashLetter.GetAmount();
        }

        public string GetCashLetterIdentifier()
        {
            return cashLetter.GetRate();
        }

        /// <summary>
        /// Holds data only after a BuildFile run with no file name. When output went to a file,
        /// this buffer stays empty.
        /// </summary>
        public byte[] GetOutputBytes()
        {
            return outputData.GetBytes();
        }

        /// <summary>
        /// Replaces cashLetter, bundles and options with new objects, so references previously
        /// handed out by GetBundles or GetGracefulSslShutdown no longer affect the writer. It then
        /// restores one bundle, index 0 and the default flags and values.
        /// </summary>
        public int Reset()
        {
            cashLetter = new LineItemRecord();
            bundles = new BundleList();
            options = new ConnectionOptions();
            bundles.Clear();
            // Recreates the single bundle that the rest of the writer assumes exists.
            this.SetBundleCount(1);
            bundleIndex = 0;
            countryCode.Set("US");
            testFile = false;
            resendIndicator = false;
            fileId.Set("0");
            returnAcceptance.Set("0");
            archiveType.Set(" ");
            cashLetter.Clear();
            totalAmount = 0L;
            ImageRecordCount = 0;
            BundleImageCount = 0;
            overwrite = true;
            overwriteRemoteFile = true;
            recordType = 0;
            collectionType = 0;
            documentationType.Clear();
            businessDate.Clear();
            destinationName.Clear();
            destinationRouting.Clear();
            outputData.Clear();
            fileName.Clear();
            settlementDate.Clear();
            cashLetterId.Clear();
            fileCreationDate.Clear();
            fileCreationTime.Clear();
            cashLetterCreationDate.Clear();
            cashLetterCreationTime.Clear();
            detailAddendumRecordNumber.Clear();
            asciiOutput = false;
            debugTrace = false;
            allowAllBofdIndicators = false;
            bofdIndicator = 'Y';
            includeAddenda = true;
            return 0;
        }

        /// <summary>
        /// Builds the message "Check at index N is null." with code -1. It is also used for the
        /// out-of-range index in the CheckIsCredit setting.
        /// </summary>
        private static EngineException NullCheckError(int index)
        {
            RecordBuffer message = new RecordBuffer();
            message.Set("Check at index ");
            message.AppendInt(index);
            message.Append(" is null.");
            return new EngineException(-1, message.GetString());
        }

        /// <summary>
        /// Opens the output first and always closes it in the finally block, even when a record
        /// builder throws partway. On that path a partly written file can be left behind. Records
        /// are produced strictly in file order, and the counters that BuildFileHeaderRecord resets
        /// must be filled by the check and image builders before the control records read them.
        /// </summary>
        public int BuildFile()
        {
            if (debugTrace) this.FireStatus("do_BuildFile.");
            // Clearing first keeps an in-memory build from being appended to the previous run's
            // bytes.
            outputData.Clear();
            // When no file name is set, this returns without opening anything and WriteRecord
            // falls back to outputData.
            this.OpenFile();
            try
            {
            this.BuildFileHeaderRecord();
            this.BuildCashLetterHeaderRecord();
            // Each bundle is framed by its own header and control record, whatever its collection
            // type.
            for (int bundleNumber = 0; bundleNumber < bundles.Count(); bundleNumber++)
            {
                ProcessingState bundle = (ProcessingState)bundles.GetItem(bundleNumber);
                this.BuildBundleHeaderRecord(bundleNumber);
                // A bundle whose check list was never assigned gets an empty one, so the count
                // checks below and in the control builders see zero instead of null.
                if (bundle.Session == null) bundle.Session = new BundleList();
                // Any collection type other than 20 requires at least one check per bundle and
                // verifies that every named image file exists before writing that bundle's check
                // records.
                if (this.GetRemoteFileName() != 20)
                {
                    if (bundle.Session.Count() == 0) throw new EngineException(-1, "The CollectionType indicates check detail records are contained in the file, but no Checks are present.");
                    // Checking the image files up front means a missing image fails the build
                    // before any of this bundle's check records are written, rather than in the
                    // middle of them.
                    this.CheckImageFiles(bundleNumber);
                    // Checks flagged IsStrict are treated as credits, and the two groups are kept
                    // as lists of positions in the bundle's check list.
                    CsvBuilder credits = new CsvBuilder();
                    CsvBuilder checks = new CsvBuilder();
                    for (int index = 0; index < bundle.Session.Count(); index++)
                    {
                        RequestTemplate item = (RequestTemplate)bundle.Session.GetItem(index);
                        if (item == null) throw NullCheckError(index);
                        if (item.IsStrict())
                        {
                            credits.Add(index);
                        }
                        else
                        {
                            checks.Add(index);
                        }
                    }
                    // Each credit is paired with a check, so the pairing loop below needs at least
                    // as many checks as credits.
                    if (credits.Count() > checks.Count()) throw new EngineException(-1, "The number of Credit records cannot exceed the number of Check records.");
                    // Interleaves the two groups by position. For example, with credits at
                    // positions 1 and 4 and checks at 0, 2 and 3, the output is credit 1, check 0,
                    // credit 4, check 2, check 3. Each check is followed by its optional addendum
                    // and then front and back image records.
                    for (int index = 0; index < checks.Count(); index++)
                    {
                        // The null checks in this loop report the pairing position, not the
                        // check's position in the bundle.
                        if (index < credits.Count())
                        {
                            RequestTemplate credit = (RequestTemplate)bundle.Session.GetItem(credits.GetInt(index));
                            if (credit == null) throw NullCheckError(index);
                            this.BuildCreditRecord(credit);
                        }
                        RequestTemplate check = (RequestTemplate)bundle.Session.GetItem(checks.GetInt(index));
                        if (check == null) throw NullCheckError(index);
                        this.BuildDetailRecord(check);
                        if (includeAddenda)
                        {
                            this.BuildAddendaARecord(check);
                        }
                        // Side 0 is the front image and side 1 is the back. The view detail
                        // builder skips a side whose size resolves to 0, and the data builder
                        // skips a side with no size and no file name.
                        this.BuildImageViewDetailRecord(check, 0);
                        this.BuildImageViewDataRecord(check, 0, bundle.Footer.GetString());
                        this.BuildImageViewDetailRecord(check, 1);
                        this.BuildImageViewDataRecord(check, 1, bundle.Footer.GetString());
                    }
                }
                else if (bundle.Session.Count() > 0)
                {
                    FireError(-1, "The CollectionType indicates check detail records should not be contained in the file. The Checks in the collection were ignored.");
                }
                // When a collection of type 20 holds checks, they are reported through FireError
                // and then ignored, and the bundle still gets its control record.
                this.BuildBundleControlRecord(bundleNumber);
            }
            // Both final records use totals gathered while the bundles were written, so they must
            // come last.
            this.BuildCashLetterControlRecord();
            this.BuildFileControlRecord();
            }
            finally
            {
                // Closing in finally releases the output stream whether or not a builder threw.
                this.CloseFile();
            }
            return 0;
        }

        /// <summary>
        /// Leaves the configured name alone unless it is empty or ends in a directory separator. In
        /// that case it takes the path returned by ImageFile.CreateTempFile and marks it for
        /// deletion after upload.
        /// </summary>
        private int CreateTempFile()
        {
            if (debugTrace) this.FireStatus("CreateTempFile.");
            usingTempFile = false;
            // An empty name or a trailing "\\" or "/" is read as a directory, or no location at
            // all, rather than as a file name.
            if (fileName.GetLength() == 0 || fileName.EndsWith("\\") || fileName.EndsWith("/"))
            {
                // The temp file already exists, so OpenFile would raise error 8 unless overwrite
                // is forced on.
                overwrite = true;
                usingTempFile = true;
                // The directory-style fileName is passed to ImageFile.CreateTempFile, and the path
                // it returns replaces fileName.
                ImageFile tempFile = ImageFile.CreateTempFile(fileName.GetString());
                fileName.Set(tempFile.GetPath());
            }
            return 0;
        }

        /// <summary>
        /// Builds the file locally, then connects, uploads and disconnects. The finally block
        /// leaves the connection closed on every path. The temp file is deleted and the file name
        /// cleared only on success.
        /// </summary>
        public int WriteFile()
        {
            try
            {
                // Makes sure a file name exists, so BuildFile writes to disk and there is a local
                // file to upload.
                this.CreateTempFile();
                // The base. prefix reaches the transfer class's own members. This class declares
                // same-named members (SetUserName, StartIdle, SetLocalFile, FindRemoteEntry and
                // others) that read or write cash letter fields instead.
                base.SetUserName(options.GetUser());
                this.SetPassword(options.GetPassword());
                this.SetRemoteHost(options.GetRemoteHost());
                this.SetRemotePort(options.GetRemotePort());
                base.SetTimeout(options.GetTimeout());
                // The file is built before connecting, so a build error never opens a connection.
                this.BuildFile();
                this.SetConnected(true);
                // The transfer type is set right after the session starts and before the file
                // names are set.
                base.StartIdle();
                this.SetTransferType(2);
                base.SetLocalFile(this.GetFileName());
                this.SetRemoteFileName(options.GetRemoteFile());
                base.SetWorkingDirectory(options.GetRemotePath());
                // base.FindRemoteEntry looks up the remote file in the configured working
                // directory. An existing file stops the upload with code 8 unless
                // overwriteRemoteFile is true.
                if (base.FindRemoteEntry() && !overwriteRemoteFile)
                {
                    RecordBuffer message = new RecordBuffer();
                    message.Set("File \"");
                    message.Append(base.GetRemoteFileName());
                    message.Append("\" exists on the server, and OverwriteRemoteFile is set to false.");
                    // The exception leaves through the finally block below, which disconnects. Any
                    // temp file is kept in that case.
                    throw new EngineException(8, message.GetString());
                }
                base.StartUpload();
                base.StartQuit();
                this.SetConnected(false);
                // The temp file is deleted only when CreateTempFile created it, so a user-supplied
                // output file is kept.
                if (usingTempFile) this.DeleteTempFile(this.GetFileName());
                // Clearing the name means the next WriteFile call goes through CreateTempFile
                // again, and the next BuildFile writes to memory.
                this.SetFileName("");
                return 0;
            }
            finally
            {
                // Runs after the explicit disconnect on success as well, so the connection state
                // is false on every exit path.
                this.SetConnected(false);
            }
        }

        /// <summary>
        /// A missing file counts as successfully deleted. Otherwise it returns ImageFile.Delete's
        /// result.
        /// </summary>
        private bool DeleteTempFile(string path)
        {
            ImageFile file = new ImageFile(path);
            if (file.Exists()) return file.Delete();
            return true;
        }

        /// <summary>
        /// The file header is the first record, so it also zeroes the file-wide image count and
        /// total amount that the control records read later.
        /// </summary>
        private int BuildFileHeaderRecord()
        {
            if (debugTrace) this.FireStatus("BuildFileHeaderRecord");
            RecordBuffer record = new RecordBuffer();
            // Clearing these here means every build starts from zero counts, even when the
            // previous build threw partway.
            ImageRecordCount = 0;
            BundleImageCount = 0;
            totalAmount = 0L;
            record.Set("01");
            record.Append("03");
            // testFile picks 'T', and otherwise 'P' is written.
            record.AppendChar(testFile ? 'T' : 'P');
            this.AppendText(record, this.GetCalculatePercentDone(), 9, ' ', 1);
            this.AppendText(record, this.GetCashLetterDate(), 9, ' ', 1);
            // Uses fileCreationDate when it has exactly 8 characters, or today's date otherwise.
            // The time uses its first 4 characters, or the current HHmm when it has fewer.
            this.AppendDate(record, fileCreationDate);
            this.AppendTime(record, fileCreationTime);
            record.AppendChar(resendIndicator ? 'Y' : 'N');
            this.AppendText(record, this.StartUpload(), 18, ' ', 1);
            this.AppendText(record, this.GetCompressionLevel(), 18, ' ', 1);
            this.AppendText(record, fileId.GetString(), 1, ' ', 1);
            this.AppendText(record, countryCode.GetString(), 2, ' ', 1);
            this.AppendText(record, fileUserField.GetString(), 4, ' ', 1);
            record.AppendChar(' ');
            this.WriteRecord(record);
            return 0;
        }

        /// <summary>
        /// Returns the result of appending the record-type character, which is the only value it
        /// captures.
        /// </summary>
        private int BuildCashLetterHeaderRecord()
        {
            if (debugTrace) this.FireStatus("BuildCashLetterHeaderRecord.");
            RecordBuffer record = new RecordBuffer();
            int result;
            record.Set("10");
            // Two-digit collection type. For example, 20 is written as "20" and the Reset default
            // 0 is written by Formatter.WriteInt at width 2.
            this.AppendNumber(record, this.GetRemoteFileName(), 2);
            this.AppendText(record, this.GetCalculatePercentDone(), 9, ' ', 1);
            this.AppendText(record, this.GetCashLetterDate(), 9, ' ', 1);
            this.AppendDate(record, this.StartList());
            this.AppendDate(record, cashLetterCreationDate);
            this.AppendTime(record, cashLetterCreationTime);
            // Maps recordType 1, 2 and 3 to 'E', 'I' and 'F'. Every other value, including the
            // default 0, gives 'N'.
            switch (this.GetDirEntryPattern())
            {
                case 1:
                    result = record.AppendChar('E');
                    break;
                case 2:
                    result = record.AppendChar('I');
                    break;
                case 3:
                    result = record.AppendChar('F');
                    break;
                default:
                    result = record.AppendChar('N');
                    break;
            }
            // Only the first character of documentationType fits the one-character field.
            this.AppendText(record, this.FindRemoteEntry(), 1, ' ', 1);
            this.AppendText(record, this.GetModeZCompression(), 8, ' ', 1);
            this.AppendText(record, this.GetCashLetterTime(), 14, ' ', 1);
            this.AppendText(record, this.GetCashLetterIdentifier(), 10, ' ', 1);
            record.AppendChar(' ');
            record.Append("  ");
            record.AppendChar(' ');
            this.WriteRecord(record);
            // Any error while appending the other fields is not reported through this return
            // value.
            return result;
        }

        /// <summary>
        /// The bundle header also starts this bundle's image count and amount from zero, so it must
        /// be written before any of the bundle's check or image records.
        /// </summary>
        private int BuildBundleHeaderRecord(int index)
        {
            if (debugTrace) this.FireStatus("BuildBundleHeaderRecord.");
            int result;
            RecordBuffer record = new RecordBuffer();
            // Both counters are zeroed here as well as in the bundle control builder, so a bundle
            // is counted correctly even if the previous bundle's control record was never reached.
            BundleImageCount = 0;
            bundleAmount = 0L;
            ProcessingState bundle = (ProcessingState)bundles.GetItem(index);
            if (bundle == null) throw new EngineException(508, "Error indexing bundles when building bundle header record.");
            record.Set("20");
            this.AppendNumber(record, this.GetRemoteFileName(), 2);
            this.AppendText(record, this.GetCalculatePercentDone(), 9, ' ', 1);
            this.AppendText(record, this.GetCashLetterDate(), 9, ' ', 1);
            this.AppendDate(record, this.StartList());
            this.AppendDate(record, bundle.Header);
            // The bundle id is chosen in this order: the bundle's own Body when non-empty;
            // otherwise cashLetterId when there is exactly one bundle; otherwise the bundle index
            // formatted by AppendAlternateText. For example, the third of three bundles with no id
            // writes index 2.
            if (bundle.Body.GetLength() > 0)
            {
                result = this.AppendText(record, bundle.Body.GetString(), 10, ' ', 1);
            }
            else if (index == 0 && bundles.Count() == 1)
            {
                result = this.AppendText(record, this.GetModeZCompression(), 10, ' ', 1);
            }
            else
            {
                result = this.AppendAlternateText(record, index, 10, ' ', 1);
            }
            // The bundle sequence number is the zero-based index in four digits, so the first
            // bundle is numbered 0.
            this.AppendNumber(record, index, 4);
            this.AppendText(record, bundle.Footer.GetString(), 2, ' ', 1);
            this.AppendText(record, bundle.Status.GetString(), 9, ' ', 1);
            record.AppendRepeated(5, ' ');
            record.AppendRepeated(12, ' ');
            this.WriteRecord(record);
            return result;
        }

        /// <summary>
        /// The credit record has the same layout as the detail record's first fields, followed by
        /// fixed fill. Credits add nothing to totalAmount or bundleAmount.
        /// </summary>
        private int BuildCreditRecord(RequestTemplate check)
        {
            if (debugTrace) this.FireStatus("BuildCreditRecord.");
            RecordBuffer record = new RecordBuffer();
            record.Set("61");
            this.AppendText(record, check.ReadRoles(), 15, ' ', 2);
            this.AppendText(record, check.ReadHosts(), 1, ' ', 1);
            this.AppendText(record, check.ReadPorts(), 9, ' ', 1);
            this.AppendText(record, check.ReadPaths(), 20, ' ', 2);
            this.AppendText(record, check.ReadNames(), 10, '0', 2);
            this.AppendText(record, check.ReadKeys(), 15, ' ', 1);
            this.AppendText(record, this.FindRemoteEntry(), 1, ' ', 1);
            record.AppendChar(' ');
            record.AppendChar('3');
            record.AppendChar(' ');
            record.AppendChar(' ');
            record.AppendRepeated(3, ' ');
            this.WriteRecord(record);
            return 0;
        }

        /// <summary>
        /// Writes the check detail record and adds the check's amount to both the file total and
        /// the bundle total. Those totals are read by the bundle, cash letter and file control
        /// records.
        /// </summary>
        private int BuildDetailRecord(RequestTemplate check)
        {
            if (debugTrace) this.FireStatus("BuildDetailRecord.");
            RecordBuffer record = new RecordBuffer();
            record.Set("25");
            this.AppendText(record, check.ReadRoles(), 15, ' ', 2);
            this.AppendText(record, check.ReadHosts(), 1, ' ', 1);
            this.AppendText(record, check.ReadPorts(), 9, ' ', 1);
            this.AppendText(record, check.ReadPaths(), 20, ' ', 2);
            this.AppendText(record, check.ReadNames(), 10, '0', 2);
            this.AppendText(record, check.ReadKeys(), 15, ' ', 1);
            this.AppendText(record, this.FindRemoteEntry(), 1, ' ', 1);
            // Uses the single-character returnAcceptance value set through settings, which
            // defaults to "0".
            this.AppendText(record, returnAcceptance.GetString(), 1, ' ', 1);
            record.AppendChar('1');
            // bofdIndicator was validated in GetSetting unless AllowAllBOFDIndicators was on.
            record.AppendChar(bofdIndicator);
            // The addendum count agrees with the records that follow. For example, includeAddenda
            // true writes "01" and BuildFile then writes one addendum record.
            this.AppendNumber(record, includeAddenda ? 1 : 0, 2);
            record.AppendChar('0');
            this.AppendText(record, archiveType.GetString(), 1, ' ', 1);
            this.WriteRecord(record);
            // The same text written into the amount field is passed to ParseAmount, so both totals
            // match what was written, as ParseAmount reads it.
            totalAmount += this.ParseAmount(check.ReadNames());
            bundleAmount += this.ParseAmount(check.ReadNames());
            return 0;
        }

        /// <summary>
        /// Written only when includeAddenda is true, right after its detail record. It repeats the
        /// check's ReadKeys value and the business date.
        /// </summary>
        private int BuildAddendaARecord(RequestTemplate check)
        {
            if (debugTrace) this.FireStatus("BuildAddendaARecord.");
            RecordBuffer record = new RecordBuffer();
            record.Set("26");
            // Only the first character of the setting is used. For example, "2A" writes '2', and
            // an empty setting writes '0'.
            record.AppendChar(detailAddendumRecordNumber.GetLength() > 0 ? detailAddendumRecordNumber.CharAt(0) : '0');
            this.AppendText(record, check.ReadEmails(), 9, ' ', 1);
            this.AppendDate(record, this.StartList());
            this.AppendText(record, check.ReadKeys(), 15, ' ', 1);
            this.AppendText(record, check.ReadTags(), 18, ' ', 2);
            this.AppendText(record, check.ReadLabels(), 5, ' ', 1);
            this.AppendText(record, check.ReadScopes(), 15, ' ', 1);
            // IsEnabled is written as 'Y' or 'N'.
            record.AppendChar(check.IsEnabled() ? 'Y' : 'N');
            this.AppendText(record, check.ReadNotes(), 1, ' ', 1);
            this.AppendText(record, check.ReadOwners(), 1, ' ', 1);
            record.AppendChar(' ');
            record.Append("   ");
            this.WriteRecord(record);
            return 0;
        }

        /// <summary>
        /// Selects front fields for side 0 and back fields for any other side. Nothing is written
        /// when neither an in-memory size nor an existing file gives a nonzero size, so an
        /// imageless side leaves no trace.
        /// </summary>
        private int BuildImageViewDetailRecord(RequestTemplate check, int side)
        {
            if (debugTrace) this.FireStatus("BuildImageViewDetailRecord.");
            RecordBuffer record = new RecordBuffer();
            string imageDate;
            int imageSize;
            string imageFile;
            // Side 0 reads ReadComments, GetRawPayloadCount and ReadHeaders. Side 1 reads
            // ReadTitles, GetPayloadCount and ReadCookies, matching the pairs used by
            // BuildImageViewDataRecord and CheckImageFiles.
            if (side == 0)
            {
                imageDate = check.ReadComments();
                imageSize = check.GetRawPayloadCount();
                imageFile = check.ReadHeaders();
            }
            else
            {
                imageDate = check.ReadTitles();
                imageSize = check.GetPayloadCount();
                imageFile = check.ReadCookies();
            }
            // An in-memory payload size wins. Only a zero size falls back to the length of the
            // named file, and a missing file gives 0.
            if (imageSize == 0) imageSize = this.GetImageFileSize(imageFile);
            // Returns before anything is written or counted. ImageRecordCount is incremented only
            // in the data record builder.
            if (imageSize == 0) return 0;
            string creatorRouting = check.ReadTokens();
            // When the check has no creator routing, the cashLetter GetName value is used.
            if (this.GetStringLength(creatorRouting) == 0) creatorRouting = this.GetCashLetterDate();
            record.Set("50");
            record.AppendChar('1');
            this.AppendText(record, creatorRouting, 9, ' ', 1);
            this.AppendDate(record, imageDate);
            // The values from GetBufferSize and GetMaxRetries are written as two-digit numbers.
            this.AppendNumber(record, check.GetBufferSize(), 2);
            this.AppendNumber(record, check.GetMaxRetries(), 2);
            // The image length is written as seven digits. For example, 12345 bytes gives
            // "0012345".
            this.AppendNumber(record, imageSize, 7);
            this.AppendNumber(record, side, 1);
            record.Append("00");
            record.AppendChar('0');
            record.Append("  ");
            record.AppendRepeated(5, ' ');
            record.AppendRepeated(7, '0');
            record.AppendRepeated(7, '0');
            // IsVerbose true writes '0' and false writes '1'.
            record.AppendChar(check.IsVerbose() ? '0' : '1');
            record.AppendRepeated(8, ' ');
            record.AppendRepeated(15, ' ');
            this.WriteRecord(record);
            return 0;
        }

        /// <summary>
        /// Writes the text header followed by the raw image bytes in one WriteRecord call, so the
        /// length prefix covers both. This is the only place the image counters are incremented.
        /// </summary>
        private int BuildImageViewDataRecord(RequestTemplate check, int side, string cycleNumber)
        {
            if (debugTrace) this.FireStatus("BuildImageViewDataRecord");
            RecordBuffer record = new RecordBuffer();
            int imageSize;
            byte[] imageData;
            string imageFile;
            string imageReference;
            if (side == 0)
            {
                imageSize = check.GetRawPayloadCount();
                imageFile = check.ReadHeaders();
                imageData = check.ReadRawPayload();
                imageReference = check.ReadSessions();
            }
            else
            {
                imageSize = check.GetPayloadCount();
                imageFile = check.ReadCookies();
                imageData = check.ReadPayload();
                imageReference = check.ReadUrls();
            }
            // Skips a side that has neither payload bytes nor a file name. A file name with a zero
            // payload size means the image is loaded from disk.
            if (imageSize == 0 && this.GetStringLength(imageFile) == 0) return 0;
            // The file's existence was checked by CheckImageFiles before the bundle's records were
            // written. LoadImageFile turns any read failure into error 4.
            if (imageSize == 0)
            {
                RecordBuffer image = new RecordBuffer();
                this.LoadImageFile(image, imageFile);
                imageSize = image.GetLength();
                imageData = image.GetBytes();
            }
            // Both counters count data records only. The file control record assumes two records
            // per counted image.
            ImageRecordCount++;
            BundleImageCount++;
            record.Set("52");
            this.AppendText(record, this.GetCashLetterDate(), 9, ' ', 1);
            this.AppendDate(record, this.StartList());
            this.AppendText(record, cycleNumber, 2, ' ', 1);
            this.AppendText(record, check.ReadKeys(), 15, ' ', 1);
            record.AppendRepeated(16, ' ');
            record.AppendRepeated(16, ' ');
            record.AppendRepeated(16, ' ');
            record.AppendChar('0');
            record.AppendRepeated(4, ' ');
            record.AppendRepeated(4, ' ');
            record.AppendRepeated(4, ' ');
            record.AppendRepeated(4, ' ');
            // The reference is length-prefixed. For example, a 6-character reference writes "0006"
            // followed by those 6 characters, and an empty reference writes "0000" and nothing
            // after it.
            this.AppendNumber(record, this.GetStringLength(imageReference), 4);
            record.Append(imageReference);
            record.AppendRepeated(5, '0');
            this.AppendNumber(record, imageSize, 7);
            // The image bytes go after the encoded text without EBCDIC conversion. Only the first
            // imageSize bytes of imageData are written.
            this.WriteRecord(record, imageData, imageSize);
            return 0;
        }

        /// <summary>
        /// Summarises the bundle from the counters that its header reset and its check and image
        /// records filled, then zeroes them for the next bundle.
        /// </summary>
        private int BuildBundleControlRecord(int index)
        {
            if (debugTrace) this.FireStatus("BuildBundleControlRecord");
            RecordBuffer record = new RecordBuffer();
            ProcessingState bundle = (ProcessingState)bundles.GetItem(index);
            if (bundle == null) throw new EngineException(508, "Error indexing bundles when building bundle control record.");
            // Images written with recordType 0 are reported through FireError here instead of
            // being thrown.
            if (this.GetDirEntryPattern() == 0 && BundleImageCount > 0) FireError(-1, "RecordType indicates no check images are to be present in the file, but one or more images were encountered in the Checks collection.");
            int itemCount = 0;
            // Counts only non-credit checks. The loop condition stops at once for collection type
            // 20, so those bundles report 0 items.
            for (int item = 0; this.GetRemoteFileName() != 20 && item < bundle.Session.Count(); item++)
            {
                RequestTemplate check = (RequestTemplate)bundle.Session.GetItem(item);
                if (!check.IsStrict()) itemCount++;
            }
            record.Set("70");
            this.AppendNumber(record, itemCount, 4);
            // The bundle amount is formatted by Formatter.WriteLong in two consecutive 12-wide
            // fields.
            Formatter.WriteLong(record, bundleAmount, 12);
            Formatter.WriteLong(record, bundleAmount, 12);
            this.AppendNumber(record, BundleImageCount, 5);
            record.AppendRepeated(20, ' ');
            record.AppendRepeated(25, ' ');
            this.WriteRecord(record);
            // Resetting after writing keeps this bundle's totals out of the next bundle.
            BundleImageCount = 0;
            bundleAmount = 0L;
            return 0;
        }

        /// <summary>
        /// Recounts non-credit checks across all bundles instead of keeping a running count. The
        /// amount and image totals come from the fields filled during the build.
        /// </summary>
        private int BuildCashLetterControlRecord()
        {
            if (debugTrace) this.FireStatus("BuildCashLetterControlRecord.");
            RecordBuffer record = new RecordBuffer();
            int itemCount = 0;
            for (int bundleNumber = 0; bundleNumber < bundles.Count(); bundleNumber++)
            {
                ProcessingState bundle = (ProcessingState)bundles.GetItem(bundleNumber);
                // As in the bundle control record, collection type 20 yields zero items.
                for (int item = 0; this.GetRemoteFileName() != 20 && item < bundle.Session.Count(); item++)
                {
                    RequestTemplate check = (RequestTemplate)bundle.Session.GetItem(item);
                    if (!check.IsStrict()) itemCount++;
                }
            }
            record.Set("90");
            // The bundle count is the current list size in six digits. For example, 3 bundles
            // gives "000003".
            this.AppendNumber(record, bundles.Count(), 6);
            this.AppendNumber(record, itemCount, 8);
            Formatter.WriteLong(record, totalAmount, 14);
            this.AppendNumber(record, ImageRecordCount, 9);
            this.AppendText(record, this.GetCompressionLevel(), 18, ' ', 1);
            // Uses settlementDate when it has exactly 8 characters, or today's date otherwise.
            this.AppendDate(record, this.GetCashLetterId());
            record.AppendRepeated(15, ' ');
            this.WriteRecord(record);
            return 0;
        }

        /// <summary>
        /// Computes the file's total record count from the bundle structure instead of counting
        /// WriteRecord calls, so it must stay in step with what BuildFile writes.
        /// </summary>
        private int BuildFileControlRecord()
        {
            if (debugTrace) this.FireStatus("BuildFileControlRecord.");
            RecordBuffer record = new RecordBuffer();
            int itemCount = 0;
            // The starting 4 covers the file header, cash letter header, cash letter control and
            // file control records, and each bundle adds its header and control. For example, one
            // bundle with two checks, one credit, addenda on and 4 image data records gives 4 + 2
            // + 4 + 1 + 8 = 19.
            int recordCount = 4;
            recordCount += 2 * bundles.Count();
            for (int bundleNumber = 0; bundleNumber < bundles.Count(); bundleNumber++)
            {
                ProcessingState bundle = (ProcessingState)bundles.GetItem(bundleNumber);
                for (int item = 0; this.GetRemoteFileName() != 20 && item < bundle.Session.Count(); item++)
                {
                    RequestTemplate check = (RequestTemplate)bundle.Session.GetItem(item);
                    if (!check.IsStrict())
                    {
                        // A check counts itself plus its addendum when addenda are on. A credit
                        // counts as one record and is not included in the item count.
                        if (includeAddenda)
                        {
                            recordCount += 2;
                        }
                        else recordCount++;
                        itemCount++;
                    }
                    else
                    {
                        recordCount++;
                    }
                }
            }
            // Adds two per counted image data record, one for it and one for the view detail
            // record written before it.
            recordCount += 2 * ImageRecordCount;
            record.Set("99");
            // The literal "000001" is the cash letter count, matching the single cash letter
            // header that BuildFile writes.
            record.Append("000001");
            this.AppendNumber(record, recordCount, 8);
            this.AppendNumber(record, itemCount, 8);
            Formatter.WriteLong(record, totalAmount, 16);
            this.AppendText(record, this.GetCashLetterTime(), 14, ' ', 1);
            this.AppendText(record, this.GetCashLetterIdentifier(), 10, ' ', 1);
            record.AppendRepeated(16, ' ');
            this.WriteRecord(record);
            return 0;
        }

        /// <summary>
        /// With no file name it returns at once, leaving outputStream null so that WriteRecord
        /// writes to memory. Otherwise the file is created if needed and opened, and any failure is
        /// mapped to an EngineException code.
        /// </summary>
        private int OpenFile()
        {
            if (debugTrace) this.FireStatus("OpenFile.");
            // WriteRecord makes the same empty-name test, so output goes to the file only when a
            // stream was opened here.
            if (this.GetStringLength(this.GetFileName()) == 0) return 0;
            ImageFile file = new ImageFile(this.GetFileName());
            // The overwrite check runs before any creation, so a protected existing file fails
            // with code 8 and is left untouched.
            if (!overwrite && file.Exists())
            {
                throw new EngineException(8, "File \"" + this.GetFileName() + "\" exists and Overwrite is set to false.");
            }
            // An IOException while creating the file becomes error 3.
            if (!file.Exists())
            {
                try
                {
                    file.Create();
                }
                catch (System.IO.IOException)
                {
                    throw new EngineException(3, "Cannot create file \"" + this.GetFileName() + "\".");
                }
            }
            // An open failure maps to code 4 when the file exists and to code 3 when it does not,
            // which tells an access failure apart from a failed creation.
            try
            {
                outputStream = new ImageFileStream(file);
            }
            catch (System.IO.IOException)
            {
                if (file.Exists())
                {
                    throw new EngineException(4, "Cannot open file \"" + this.GetFileName() + "\".");
                }
                throw new EngineException(3, "Cannot create file \"" + this.GetFileName() + "\".");
            }
            return 0;
        }

        /// <summary>
        /// Validates every front and back image file name in the bundle before any of its records
        /// are written. Empty names are allowed, and a named file that does not exist throws code
        /// 4.
        /// </summary>
        private int CheckImageFiles(int index)
        {
            if (debugTrace) this.FireStatus("CheckImageFiles.");
            ProcessingState bundle = (ProcessingState)bundles.GetItem(index);
            if (bundle == null) throw new EngineException(508, "Error indexing bundles when building bundle header record.");
            for (int item = 0; item < bundle.Session.Count(); item++)
            {
                RequestTemplate check = (RequestTemplate)bundle.Session.GetItem(item);
                string frontImage = check.ReadHeaders();
                string backImage = check.ReadCookies();
                // Front names come from ReadHeaders and back names from ReadCookies, the same
                // sources the image builders load from.
                if (frontImage.Length > 0 && !new ImageFile(frontImage).Exists())
                {
                    // For bundle 0 the message gives only the check index. Other bundles also name
                    // the bundle number.
                    if (index == 0) throw new EngineException(4, "FrontImageFilename specified at index " + item + " does not exist.");
                    throw new EngineException(4, "FrontImageFilename specified at index " + item + " in bundle " + index + " does not exist.");
                }
                if (backImage.Length > 0 && !new ImageFile(backImage).Exists())
                {
                    if (index == 0) throw new EngineException(4, "BackImageFilename specified at index " + item + " does not exist.");
                    throw new EngineException(4, "BackImageFilename specified at index " + item + " in bundle " + index + " does not exist.");
                }
            }
            return 0;
        }

        /// <summary>
        /// A missing file gives 0, which the view detail builder treats as no image for that side.
        /// </summary>
        private int GetImageFileSize(string path)
        {
            if (debugTrace) this.FireStatus("GetImageFileSize.");
            ImageFile file = new ImageFile(path);
            if (!file.Exists()) return 0;
            // The long length is cast to int, which matches the seven-digit size field for any
            // image up to 9,999,999 bytes.
            return (int)file.GetLength();
        }

        /// <summary>
        /// Reads the whole file into a byte array of the file's length with a single Read call and
        /// stores it in the buffer. Any exception, including a failed open, becomes code 4.
        /// </summary>
        private int LoadImageFile(RecordBuffer buffer, string path)
        {
            if (debugTrace) this.FireStatus("LoadImageFile.");
            try
            {
                ImageFile file = new ImageFile(path);
                ImageFileReader reader = new ImageFileReader(file);
                // The array is sized from the file length before reading, so its length is the
                // size the caller then writes.
                byte[] data = new byte[(int)file.GetLength()];
                reader.Read(data);
                reader.Close();
                buffer.SetBytes(data);
            }
            catch (Exception)
            {
                // The error code is the same as the one CheckImageFiles uses for a missing image.
                throw new EngineException(4, "Internal error opening image file \"" + path + "\".");
            }
            return 0;
        }

        /// <summary>
        /// Safe to call when no file was opened. An IOException on close is ignored, so it cannot
        /// replace an exception already leaving BuildFile.
        /// </summary>
        private int CloseFile()
        {
            if (debugTrace) this.FireStatus("CloseFile.");
            try
            {
                // The stream is set to null only after a successful close, so a later call sees
                // null and returns at once.
                if (outputStream == null) return 0;
                outputStream.Close();
                outputStream = null;
            }
            catch (System.IO.IOException)
            {
            }
            return 0;
        }

        /// <summary>
        /// Convenience overload for text-only records, with no appended binary data.
        /// </summary>
        private int WriteRecord(RecordBuffer record)
        {
            return this.WriteRecord(record, null, 0);
        }

        /// <summary>
        /// Frames each record with a 4-byte big-endian length that counts the text characters plus
        /// any binary data. It then encodes the text, appends the data and sends the result to
        /// either the open file or outputData.
        /// </summary>
        private int WriteRecord(RecordBuffer record, byte[] data, int dataLength)
        {
            if (debugTrace) this.FireStatus("WriteRecord.");
            RecordBuffer output = new RecordBuffer();
            // The prefix counts the characters before encoding, since each text character becomes
            // exactly one byte in either encoding.
            int length = record.GetLength() + dataLength;
            // The length is written most significant byte first. For example, an 80-character
            // record with no data gives bytes 0, 0, 0, 80, and 70000 gives 0, 1, 17, 112.
            output.AppendByte((byte)(255 & length >> 24));
            output.AppendByte((byte)(255 & length >> 16));
            output.AppendByte((byte)(255 & length >> 8));
            output.AppendByte((byte)(255 & length));
            // ASCII mode appends the characters directly. Otherwise each character is converted
            // with RecordBuffer.ToEbcdic.
            if (asciiOutput)
            {
                output.AppendChars(record.GetString(), record.GetLength());
            }
            else
            {
                for (int index = 0; index < record.GetLength(); index++)
                {
                    byte value = RecordBuffer.ToEbcdic(record.CharAt(index));
                    // A conversion result of 0 is written as 255 instead, so no zero byte appears
                    // in the encoded text.
                    if (value == 0)
                    {
                        output.AppendByte(255);
                    }
                    else
                    {
                        output.AppendByte(value);
                    }
                }
            }
            // Binary image data is appended unconverted, after the encoded text.
            if (dataLength > 0)
            {
                output.AppendBytes(data, dataLength);
            }
            // This empty-name test must match the one in OpenFile, because outputStream is only
            // opened when a file name is set.
            if (this.GetStringLength(this.GetFileName()) == 0)
            {
                outputData.AppendBytes(output.GetBytes());
            }
            else
            {
                try
                {
                    outputStream.Write(output.GetBytes());
                }
                catch (System.IO.IOException)
                {
                    throw new EngineException(6, "Cannot write to file \"" + this.GetFileName() + "\".");
                }
            }
            return 0;
        }

        private int AppendDate(RecordBuffer record, RecordBuffer value)
        {
            return this.AppendDate(record, value.GetString());
        }

        /// <summary>
        /// Accepts only a value of exactly 8 characters and returns that Append result. Any other
        /// length, such as an empty string or "2024-1-1", is replaced by today's date as yyyyMMdd,
        /// in which case 0 is returned.
        /// </summary>
        private int AppendDate(RecordBuffer record, string value)
        {
            if (debugTrace) this.FireStatus("AppendDate.");
            // The length is the only check, so any 8 characters pass through unchanged.
            if (this.GetStringLength(value) == 8) return record.Append(value);
            record.Append(DateTime.Now.ToString("yyyyMMdd"));
            return 0;
        }

        /// <summary>
        /// Takes the first 4 characters of value when there are at least 4, so "143059" writes
        /// "1430". With fewer, it writes the current time as HHmm.
        /// </summary>
        private int AppendTime(RecordBuffer record, RecordBuffer value)
        {
            if (debugTrace) this.FireStatus("AppendTime.");
            if (value.GetLength() >= 4) return record.AppendChars(value.GetString(), 4);
            record.AppendChars(DateTime.Now.ToString("HHmm"), 4);
            return 0;
        }

        /// <summary>
        /// These three wrappers delegate to Formatter. They are internal, presumably so other parts
        /// of the partial class can use them.
        /// </summary>
        internal int AppendNumber(RecordBuffer record, int value, int width)
        {
            return Formatter.WriteInt(record, value, width);
        }

        internal int AppendText(RecordBuffer record, string value, int width, char padding, int alignment)
        {
            return Formatter.WritePaddedString(record, value, width, padding, alignment);
        }

        internal int AppendAlternateText(RecordBuffer record, int value, int width, char padding, int alignment)
        {
            return Formatter.WriteIntPadded(record, value, width, padding, alignment);
        }

        /// <summary>
        /// Handles the string-named settings this class owns. Each one returns its current value as
        /// text when not being set, or stores the new value and returns an empty string. Names not
        /// matched here go to the base class.
        /// </summary>
        protected internal override string GetSetting(PropertyRequest request)
        {
            if (request.Matches("IncludeAddenda"))
            {
                // Booleans are returned as "True" or "False".
                if (!request.IsSet()) return includeAddenda ? "True" : "False";
                includeAddenda = request.GetBool();
                return "";
            }
            if (request.Matches("ASCIIOutput"))
            {
                if (!request.IsSet()) return asciiOutput ? "True" : "False";
                asciiOutput = request.GetBool();
                return "";
            }
            // Bundle count and index go through the same validating methods as the public setters,
            // so an invalid value throws.
            if (request.Matches("BundleCount"))
            {
                if (!request.IsSet()) return "" + this.GetReusePiSslSession();
                this.SetBundleCount(request.GetInt());
                return "";
            }
            if (request.Matches("BundleIndex"))
            {
                if (!request.IsSet()) return "" + this.GetReuseSslSession();
                this.SetBundleIndex(request.GetInt());
                return "";
            }
            if (request.Matches("Overwrite"))
            {
                if (!request.IsSet()) return overwrite ? "True" : "False";
                overwrite = request.GetBool();
                return "";
            }
            if (request.Matches("OverwriteRemoteFile"))
            {
                if (!request.IsSet()) return overwriteRemoteFile ? "True" : "False";
                overwriteRemoteFile = request.GetBool();
                return "";
            }
            if (request.Matches("ArchiveType"))
            {
                if (!request.IsSet()) return archiveType.GetString();
                archiveType.Set(request.GetValue());
                return "";
            }
            if (request.Matches("ResendIndicator"))
            {
                if (!request.IsSet()) return resendIndicator ? "True" : "False";
                resendIndicator = request.GetBool();
                return "";
            }
            if (request.Matches("TestFile"))
            {
                if (!request.IsSet()) return testFile ? "True" : "False";
                testFile = request.GetBool();
                return "";
            }
            if (request.Matches("FileCreationDate"))
            {
                if (!request.IsSet()) return fileCreationDate.GetString();
                fileCreationDate.Set(request.GetValue());
                return "";
            }
            if (request.Matches("FileCreationTime"))
            {
                if (!request.IsSet()) return fileCreationTime.GetString();
                fileCreationTime.Set(request.GetValue());
                return "";
            }
            if (request.Matches("CashLetterCreationDate"))
            {
                if (!request.IsSet()) return cashLetterCreationDate.GetString();
                cashLetterCreationDate.Set(request.GetValue());
                return "";
            }
            if (request.Matches("CashLetterCreationTime"))
            {
                if (!request.IsSet()) return cashLetterCreationTime.GetString();
                cashLetterCreationTime.Set(request.GetValue());
                return "";
            }
            // BundleCreationDate and BundleId act on the current bundle and throw through the
            // index check when bundleIndex is out of range.
            if (request.Matches("BundleCreationDate"))
            {
                if (!request.IsSet()) return this.GetCurrentBundle().Header.GetString();
                this.GetCurrentBundle().Header.Set(request.GetValue());
                return "";
            }
            if (request.Matches("FileId"))
            {
                if (!request.IsSet()) return fileId.GetString();
                fileId.Set(request.GetValue());
                return "";
            }
            if (request.Matches("FileUserField"))
            {
                if (!request.IsSet()) return fileUserField.GetString();
                fileUserField.Set(request.GetValue());
                return "";
            }
            if (request.Matches("CountryCode"))
            {
                if (!request.IsSet()) return countryCode.GetString();
                countryCode.Set(request.GetValue());
                return "";
            }
            if (request.Matches("BundleId"))
            {
                if (!request.IsSet()) return this.GetCurrentBundle().Body.GetString();
                this.GetCurrentBundle().Body.Set(request.GetValue());
                return "";
            }
            if (request.Matches("ReturnAcceptance"))
            {
                if (!request.IsSet()) return returnAcceptance.GetString();
                returnAcceptance.Set(request.GetValue());
                return "";
            }
            if (request.Matches("DebugTrace"))
            {
                if (!request.IsSet()) return debugTrace ? "True" : "False";
                debugTrace = request.GetBool();
                return "";
            }
            if (request.Matches("AllowAllBOFDIndicators"))
            {
                if (!request.IsSet()) return allowAllBofdIndicators ? "True" : "False";
                allowAllBofdIndicators = request.GetBool();
                return "";
            }
            // The BOFDIndicator getter returns the single character.
            if (request.Matches("BOFDIndicator"))
            {
                if (!request.IsSet()) return "" + bofdIndicator;
                // Only the first character of the value is stored, so "Yes" stores 'Y'. Indexing
                // an empty value throws IndexOutOfRangeException in either branch.
                if (allowAllBofdIndicators)
                {
                    bofdIndicator = request.GetValue()[0];
                }
                else
                {
                    // Without AllowAllBOFDIndicators, only 'N', 'U' and 'Y' are accepted, and any
                    // other character throws with the indicator unchanged.
                    switch (request.GetValue()[0])
                    {
                        case 'N':
                        case 'U':
                        case 'Y':
                            bofdIndicator = request.GetValue()[0];
                            break;
                        default:
                            throw new EngineException(-1, "Invalid BOFDIndicator.");
                    }
                }
                return "";
            }
            if (request.Matches("DetailAddendumRecordNumber"))
            {
                if (!request.IsSet()) return detailAddendumRecordNumber.GetString();
                detailAddendumRecordNumber.Set(request.GetValue());
                return "";
            }
            // An indexed setting on the current bundle's checks. The index must lie within the
            // bundle's check list, or the "Check at index N is null." error is thrown.
            if (request.Matches("CheckIsCredit"))
            {
                ProcessingState bundle = (ProcessingState)bundles.GetItem(bundleIndex);
                int count = bundle.Session.Count();
                // An index equal to the count is rejected as well. For example, with 3 checks only
                // indices 0 to 2 are valid.
                if (request.GetIndex() < 0 || request.GetIndex() >= count)
                {
                    throw NullCheckError(request.GetIndex());
                }
                RequestTemplate check = (RequestTemplate)bundle.Session.GetItem(request.GetIndex());
                if (!request.IsSet()) return check.IsStrict() ? "True" : "False";
                // This flag decides whether BuildFile writes the check as a credit record or as a
                // detail record with addendum and images.
                check.SetStrict(request.GetBool());
                return "";
            }
            // Unmatched names, including the transfer settings, are resolved by the base class.
            return base.GetSetting(request);
        }
    }
}
