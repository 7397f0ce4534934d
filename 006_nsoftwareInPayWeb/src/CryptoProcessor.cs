/*
 * Runs encryption and decryption with symmetric algorithms chosen by an integer code. Settings
 * arrive through setters or the GetSetting name switch, and Encrypt or Decrypt calls Process,
 * which opens input and output streams, reads large chunks and passes each one through Transform.
 * The first Transform call of a run builds the key, IV and ICryptoTransform in PrepareTransform,
 * later calls reuse that transform, and a final call flushes the held-back bytes. transformState
 * links these calls, and the Add methods and mode changes reset it so the next call prepares
 * afresh. Progress and errors go to the listener given to the constructor.
 */
namespace PaymentGateway {
    using System;
    using System.IO;
    using System.Security.Cryptography;
    
    internal class CryptoProcessor : LicenseChecker {
        /// <summary>
        /// Integer code fixed at construction; InitializeAlgorithm maps 0 aes, 1 blowfish, 2 cast5,
        /// 3 des, 4 idea, 5 rc2, 6 rc4, 7 the TEA family, 8 3des and 9 twofish, and code 6 skips
        /// the BlockSize, IncludeIV and IV checks.
        /// </summary>
        private int algorithm;
        protected internal SymmetricAlgorithm symmetricAlgorithm;
        /// <summary>
        /// Padding and cipher mode are kept as small integers and converted to the .NET enums only
        /// in ApplyPaddingMode and ApplyCipherMode during PrepareTransform.
        /// </summary>
        private int paddingMode;
        private int cipherMode;
        private ICryptoTransform cryptoTransform;
        /// <summary>
        /// 0 means the next Transform must prepare the cipher, 1 that a decryption is still reading
        /// its leading IV, 2 an encryption in progress and 3 a decryption in progress; ResetState
        /// returns it to 0.
        /// </summary>
        private int transformState;
        /// <summary>
        /// totalBytes is the input length, or -1 when it cannot be read, and processedBytes the
        /// running sum that ReportProgress turns into a percentage.
        /// </summary>
        private long totalBytes;
        private long processedBytes;
        /// <summary>
        /// overwrite lets OpenStreams replace an existing output file, and encodeData sends data
        /// through the CryptoHelper encode and decode calls in Process; Reset sets both to false.
        /// </summary>
        private bool overwrite;
        private bool encodeData;
        private int teaRounds;
        private int xteaAlgorithm;
        /// <summary>
        /// BlockSize given through GetSetting is only stored here and applied in PrepareTransform;
        /// 0 keeps the algorithm's own block size.
        /// </summary>
        private int requestedBlockSize;
        private bool includeIv;
        /// <summary>
        /// ivBuffer holds the IV added by callers, derived from a key password or read from the
        /// ciphertext; iv is filled from it in PrepareTransform and is what the algorithm receives.
        /// </summary>
        protected internal TextBuilder ivBuffer = new TextBuilder();
        protected internal TextBuilder iv = new TextBuilder();
        private TextBuilder key = new TextBuilder();
        private TextBuilder inputData = new TextBuilder();
        private TextBuilder outputData = new TextBuilder();
        private TextBuilder inputFile = new TextBuilder();
        private TextBuilder outputFile = new TextBuilder();
        private TextBuilder keyPassword = new TextBuilder();
        private DataStream inputStream = null;
        private DataStream outputStream = null;
        /// <summary>
        /// pendingBuffer carries input that is not yet transformed from one Transform call to the
        /// next, and outputBuffer collects the result of a single call.
        /// </summary>
        private RecordBuffer outputBuffer = new RecordBuffer();
        private RecordBuffer pendingBuffer = new RecordBuffer();
        private int teaVariant = 0;
        private Wy eventSink = null;
        /// <summary>
        /// closeInput and closeOutput decide per run whether CloseStreams may close the streams:
        /// streams this class opens itself are closed, and caller-supplied ones follow the
        /// AfterProcessing settings.
        /// </summary>
        private bool closeInput = false;
        private bool closeOutput = false;
        private bool closeInputAfterProcessing = true;
        private bool closeOutputAfterProcessing = true;
        private TextBuilder keyPasswordAlgorithm = new TextBuilder();
        
        public CryptoProcessor(object listener, object owner, int algorithm) :
                base(owner) {
            if (listener is Wy) {
                eventSink = ((Wy)(listener));
            }
            this.algorithm = algorithm;
            includeIv = false;
            requestedBlockSize = 0;
            this.SetKeyPassword("MD5");
            // InitializeAlgorithm runs before Reset, so for code 7 it uses the field's initial
            // teaVariant of 0; Reset then sets the other defaults, including 64 TEA rounds, and
            // SetKeyPassword above stores MD5 as the key-derivation hash name in
            // keyPasswordAlgorithm.
            this.InitializeAlgorithm();
            this.Reset();
            this.SetPaddingMode(0);
        }
        
        public void AddIvData(byte[] data) {
            // Changing the IV, key or input resets transformState so that the next Transform
            // rebuilds the transform with the new values.
            this.ResetState();
            ivBuffer.j(data);
        }
        
        public void AddKeyData(byte[] data) {
            this.ResetState();
            this.key.j(data);
        }
        
        public int GetCipherMode() {
            return cipherMode;
        }
        
        public void SetCipherMode(int mode) {
            cipherMode = mode;
        }
        
        public int GetPaddingMode() {
            return paddingMode;
        }
        
        public void SetPaddingMode(int mode) {
            paddingMode = mode;
        }
        
        public int GetBlockSize() {
            return GetBatchCount.d(symmetricAlgorithm);
        }
        
        public void SetBlockSize(int size) {
            try {
                symmetricAlgorithm.BlockSize = size;
            }
            catch (CryptographicException) {
                // Clearing the request keeps PrepareTransform from trying the rejected size again
                // on the next run; the .NET setter raises CryptographicException for sizes the
                // algorithm does not support.
                requestedBlockSize = 0;
                throw new EngineException(107, "Block size is not valid for this algorithm.");
            }
            
            // Both IV buffers are passed the block size in bytes, 16 for 128 bits, and the
            // feedback size is set equal to the block size in bits.
            ivBuffer.lu(size / 8);
            this.iv.lu(size / 8);
            this.SetFeedbackSize(size);
        }
        
        public void SetFeedbackSize(int size) {
            symmetricAlgorithm.FeedbackSize = size;
        }
        
        public int GetKeySize() {
            try {
                // A failing key size query surfaces as error 108, the same code SetKeySize uses.
                return GetBatchCount.M(symmetricAlgorithm);
            }
            catch (CryptographicException) {
                throw new EngineException(108, "Key size is not valid for this algorithm.");
            }
        }
        
        public void SetKeySize(int size) {
            try {
                GetBatchCount.s(symmetricAlgorithm, size);
            }
            catch (CryptographicException) {
                throw new EngineException(108, "Key size is not valid for this algorithm.");
            }
        }
        
        public void AddInputData(byte[] data) {
            this.ResetState();
            this.inputData.j(data);
        }
        
        public byte[] GetOutputData() {
            return this.outputData.A();
        }
        
        public bool IsIncludeIv() {
            return includeIv;
        }
        
        public void SetIncludeIv(bool value) {
            includeIv = value;
        }
        
        public void SetTeaVariant(int variant) {
            teaVariant = variant;
            // Variant 0 asks for xxtea, 1 for xtea and 2 for tea, each replacing
            // symmetricAlgorithm; any other value is stored but leaves the current algorithm
            // object in place.
            try {
                if (teaVariant == 0) {
                    symmetricAlgorithm = GetBatchCount.n("xxtea");
                }
                else {
                    if (teaVariant == 1) {
                        symmetricAlgorithm = GetBatchCount.n("xtea");
                    }
                    else {
                        if (teaVariant == 2) {
                            symmetricAlgorithm = GetBatchCount.n("tea");
                        }
                    }
                }
            }
            catch (CryptographicException ex) {
                throw new EngineException(101, ex.Message);
            }
        }
        
        public void SetTeaRounds(int rounds) {
            teaRounds = rounds;
            // Rounds reach the algorithm object only for variants 2 and 1; for variant 0 the count
            // is just stored for the TeaRounds getter and for ConfigureAlgorithm.
            if (teaVariant == 2) {
                ((GC)(symmetricAlgorithm)).e(teaRounds);
            }
            else {
                if (teaVariant == 1) {
                    ((GZ)(symmetricAlgorithm)).e(teaRounds);
                }
            }
        }
        
        public void SetKeyPassword(string value) {
            this.keyPasswordAlgorithm.p(value);
        }
        
        public void Encrypt() {
            this.Process(true);
        }
        
        public void Decrypt() {
            this.Process(false);
        }
        
        protected internal override string GetSetting(PropertyRequest request) {
            // Each branch matches a setting name with request.p; when request.X() is true the
            // branch returns the current value as text, otherwise it stores a value from the
            // request and control falls through to the empty-string return.
            if (request.p("CloseInputStreamAfterProcessing")) {
                if (request.X()) {
                    return "" + closeInputAfterProcessing;
                }
                else {
                    closeInputAfterProcessing = request.f();
                }
            }
            else {
                if (request.p("CloseOutputStreamAfterProcessing")) {
                    if (request.X()) {
                        return "" + closeOutputAfterProcessing;
                    }
                    else {
                        closeOutputAfterProcessing = request.f();
                    }
                }
                else {
                    // For RC4, code 6, BlockSize and IncludeIV are not handled here and drop
                    // through to later names and finally the base class; a BlockSize set here is
                    // only recorded until PrepareTransform applies it.
                    if ((request.p("BlockSize") && (this.algorithm != 6))) {
                        if (request.X()) {
                            return "" + this.GetBlockSize();
                        }
                        else {
                            requestedBlockSize = request.t();
                        }
                    }
                    else {
                        if (request.p("KeySize")) {
                            if (request.X()) {
                                return "" + this.GetKeySize();
                            }
                            else {
                                this.SetKeySize(request.t());
                            }
                        }
                        else {
                            if ((request.p("IncludeIV") && (this.algorithm != 6))) {
                                if (request.X()) {
                                    return "" + this.IsIncludeIv();
                                }
                                else {
                                    this.SetIncludeIv(request.f());
                                }
                            }
                            else {
                                if (request.p("TeaRounds")) {
                                    if (request.X()) {
                                        return "" + teaRounds;
                                    }
                                    else {
                                        this.SetTeaRounds(request.t());
                                    }
                                }
                                else {
                                    if (request.p("XTEAAlgorithm")) {
                                        if (request.X()) {
                                            return "" + xteaAlgorithm;
                                        }
                                        else {
                                            xteaAlgorithm = request.t();
                                        }
                                    }
                                    else {
                                        if (request.p("KeyPasswordAlgorithm")) {
                                            if (request.X()) {
                                                return "" + this.keyPasswordAlgorithm.q();
                                            }
                                            else {
                                                this.SetKeyPassword(request.u());
                                            }
                                        }
                                        else {
                                            if (request.p("UseFIPSCompliantAPI")) {
                                                if (request.X()) {
                                                    return base.GetSetting(request);
                                                }
                                                else {
                                                    // The algorithm object is rebuilt only when the
                                                    // requested value differs from LicenseChecker.za;
                                                    // rebuilding discards key and block sizes set on the
                                                    // old object, while requestedBlockSize survives and
                                                    // is applied again in PrepareTransform.
                                                    if (LicenseChecker.za != request.f()) {
                                                        base.GetSetting(request);
                                                        this.InitializeAlgorithm();
                                                    }
                                                }
                                            }
                                            else {
                                                if (request.p("CipherMode")) {
                                                    if (request.X()) {
                                                        return "" + this.GetCipherMode();
                                                    }
                                                    else {
                                                        this.SetCipherMode(request.t());
                                                    }
                                                }
                                                else {
                                                    return base.GetSetting(request);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return "";
        }
        
        protected internal virtual void Reset() {
            // Reset returns the modes and TEA settings to defaults (padding 0, cipher mode 0, 64
            // rounds, variant 0) and closes streams the class owns, but leaves the algorithm
            // object, requestedBlockSize, includeIv, keyPasswordAlgorithm and the AfterProcessing
            // flags as they are.
            this.ResetState();
            this.inputData.X();
            this.outputData.X();
            this.inputFile.X();
            this.outputFile.X();
            outputBuffer.hv();
            pendingBuffer.hv();
            this.key.X();
            ivBuffer.X();
            this.iv.X();
            this.keyPassword.X();
            this.CloseStreams();
            totalBytes = 0;
            processedBytes = 0;
            overwrite = false;
            encodeData = false;
            paddingMode = 0;
            cipherMode = 0;
            xteaAlgorithm = 0;
            teaRounds = 64;
            teaVariant = 0;
        }
        
        protected internal virtual void InitializeAlgorithm() {
            try {
                // Each code picks a name for GetBatchCount.n and the result becomes
                // symmetricAlgorithm; unknown codes and code 7 with a variant outside 0 to 2 raise
                // error 101, and so does a CryptographicException thrown while creating the
                // algorithm.
                switch (this.algorithm) {
                    case 0:
                        symmetricAlgorithm = GetBatchCount.n("aes");
                        break;
                    case 3:
                        symmetricAlgorithm = GetBatchCount.n("des");
                        break;
                    case 4:
                        symmetricAlgorithm = GetBatchCount.n("idea");
                        break;
                    case 5:
                        symmetricAlgorithm = GetBatchCount.n("rc2");
                        break;
                    case 6:
                        symmetricAlgorithm = GetBatchCount.n("rc4");
                        break;
                    case 8:
                        symmetricAlgorithm = GetBatchCount.n("3des");
                        break;
                    case 1:
                        symmetricAlgorithm = GetBatchCount.n("blowfish");
                        break;
                    case 9:
                        symmetricAlgorithm = GetBatchCount.n("twofish");
                        break;
                    case 2:
                        symmetricAlgorithm = GetBatchCount.n("cast5");
                        break;
                    case 7:
                        if (((teaVariant == 0) || (teaVariant == 1)) || (teaVariant == 2)) {
                            this.SetTeaVariant(teaVariant);
                        }
                        else {
                            throw new EngineException(101, "Unsupported algorithm");
                        }
                        
                        break;
                    default:
                        throw new EngineException(101, "Unsupported algorithm");
                }
            }
            catch (CryptographicException ex) {
                throw new EngineException(101, ex.Message);
            }
        }
        
        protected internal virtual void ConfigureAlgorithm(bool encrypt) {
            // Only the TEA family is adjusted here: variant 0 refuses block sizes over 2048 bits
            // with padding modes 0, 3 or 4, the rounds are applied again because the algorithm
            // object may have been replaced since they were set, and variant 1 also receives the
            // XTEAAlgorithm value.
            if (this.algorithm == 7) {
                if (teaVariant == 0) {
                    if ((this.GetBlockSize() > 2048) && (((this.GetPaddingMode() == 0) || (this.GetPaddingMode() == 3)) || (this.GetPaddingMode() == 4))) {
                        throw new EngineException(119, "Invalid PaddingMode.");
                    }
                }
                
                this.SetTeaRounds(teaRounds);
                if (teaVariant == 1) {
                    ((GZ)(symmetricAlgorithm)).W(xteaAlgorithm);
                }
            }
        }
        
        private void OpenStreams() {
            totalBytes = processedBytes = 0;
            // Error 111 is raised when no output stream is present, an output file is named,
            // overwrite is false and CryptoHelper.CanWriteFile is true for that path.
            if ((outputStream == null) && (this.outputFile.C() > 0) && !(overwrite) && CryptoHelper.CanWriteFile(this.outputFile.q())) {
                throw new EngineException(111, "OutputFile already exists and Overwrite is False.");
            }
            closeInput = closeOutput = false;
            // Without a supplied input stream, input comes from inputFile when one is named and
            // otherwise from inputData, and the stream opened here is closed after the run.
            if (inputStream == null) {
                closeInput = true;
                if (this.inputFile.C() > 0) {
                    try {
                        inputStream = new ImageFileReader(this.inputFile.q());
                    }
                    catch (FileNotFoundException ex) {
                        throw new EngineException(305, "An I/O exception has occurred: " + EngineException.p(ex));
                    }
                }
                else {
                    inputStream = new sR(this.inputData.A());
                }
            }
            else {
                closeInput = closeInputAfterProcessing;
            }
            
            try {
                // A length that cannot be read becomes -1, which makes ReportProgress send -1 as
                // the percentage.
                totalBytes = inputStream.f();
            }
            catch (System.IO.IOException) {
                totalBytes = -1;
            }
            
            // Output goes to the named file or, when none is named, to an in-memory sy stream
            // whose R() result CloseStreams passes to outputData, the source GetOutputData reads.
            if (outputStream == null) {
                closeOutput = true;
                if (this.outputFile.C() > 0) {
                    try {
                        outputStream = new ImageFileStream(this.outputFile.q());
                    }
                    catch (FileNotFoundException ex) {
                        throw new EngineException(306, "An I/O exception has occurred: " + EngineException.p(ex));
                    }
                }
                else {
                    outputStream = new sy();
                }
            }
            else {
                closeOutput = closeOutputAfterProcessing;
            }
        }
        
        private void CloseStreams() {
            try {
                if ((closeInput && (inputStream != null))) {
                    inputStream.e();
                    inputStream = null;
                }
                
                if ((closeOutput && (outputStream != null))) {
                    // The in-memory result has to be taken before the stream is closed and the
                    // field set to null.
                    if ((outputStream is sy)) {
                        this.outputData.j(((sy)(outputStream)).R());
                    }
                    
                    outputStream.e();
                    outputStream = null;
                }
            }
            catch (System.IO.IOException) {
                // An IOException while closing surfaces as error 304.
                throw new EngineException(304, "Error writing data.");
            }
        }
        
        private void PrepareTransform(bool encrypt) {
            // Mode and padding are applied before the requested block size, and key and block
            // lengths are read only afterwards, so the derived key and IV fit the final sizes; a
            // 256-bit key and 128-bit block give 32 and 16 bytes.
            this.ConfigureAlgorithm(encrypt);
            this.ApplyCipherMode(cipherMode);
            this.ApplyPaddingMode(paddingMode);
            if (requestedBlockSize > 0) {
                this.SetBlockSize(requestedBlockSize);
            }
            
            try {
                int keyLength = this.GetKeySize() / 8;
                int blockLength = this.GetBlockSize() / 8;
                // With a key password, derivedKey and derivedIv are passed to hW.l along with the
                // password, the checked hash name and the iteration count, then handed to the key
                // and ivBuffer, replacing anything added directly; names containing HMAC get 10000
                // iterations instead of 10.
                if (this.keyPassword.C() > 0) {
                    byte[] derivedKey = new byte[keyLength];
                    byte[] derivedIv = new byte[blockLength];
                    this.ValidateKeyPasswordAlgorithm();
                    TextBuilder algorithmName = new TextBuilder();
                    algorithmName.p(this.keyPasswordAlgorithm.q());
                    algorithmName.o("-", "");
                    algorithmName.o("_", "");
                    algorithmName.f();
                    int iterations = 10;
                    if (algorithmName.lG("HMAC") >= 0) {
                        iterations = 10000;
                    }
                    
                    hW deriver = new hW();
                    deriver.e(algorithmName.q());
                    deriver.W(this.keyPassword.q());
                    deriver.l(iterations, derivedKey, derivedIv);
                    ivBuffer.G(derivedIv, blockLength);
                    this.key.G(derivedKey, keyLength);
                }
                
                // Without a key, whether added or derived, the run stops with error 102.
                if (this.key.C() <= 0) {
                    throw new EngineException(102, "No Key specified.");
                }
                
                symmetricAlgorithm.Key = this.key.A();
                this.iv.lb(ivBuffer);
                // cipherMode 1 becomes CipherMode.ECB once ApplyCipherMode adds one, and RC4 is a
                // stream cipher, so both run without an IV; otherwise decryption requires one
                // (error 103), while encryption passes the block length to
                // CryptoHelper.AppendIntBytes to supply it.
                if (((this.algorithm != 6) && (this.GetCipherMode() != 1)) && (this.iv.C() <= 0)) {
                    if (!(encrypt)) {
                        throw new EngineException(103, "IV must be specified.");
                    }
                    
                    CryptoHelper.AppendIntBytes(this.iv, blockLength);
                }
                
                if (this.iv.C() > 0) {
                    symmetricAlgorithm.IV = this.iv.A();
                }
                
                if (encrypt) {
                    cryptoTransform = symmetricAlgorithm.CreateEncryptor();
                }
                else {
                    cryptoTransform = symmetricAlgorithm.CreateDecryptor();
                }
            }
            catch (CryptographicException ex) {
                // Any CryptographicException from key, IV or transform setup is wrapped as an
                // EngineException.
                throw new EngineException(ex);
            }
        }
        
        private byte[] Transform(bool encrypt, byte[] data, int length, bool isFinal) {
            // Each call returns only its own output; the transform built on the first call stays
            // in use while transformState is 2 or 3 in the same direction.
            outputBuffer.hv();
            // Switching direction in the middle of a run drops the state to 0, so the transform is
            // rebuilt below for the new direction.
            if ((transformState == 2) || (transformState == 3)) {
                if ((transformState != (encrypt ? 2 : 3))) {
                    transformState = 0;
                }
            }
            
            // A decrypt call that finds state 1 also goes back to 0, so the block below clears
            // ivBuffer and collects the IV again from the head of this call's data.
            if ((!(encrypt) && (transformState == 1))) {
                transformState = 0;
            }
            
            int blockLength = this.GetBlockSize() / 8;
            if ((transformState == 0) || (transformState == 1)) {
                // With includeIv, decryption feeds leading input bytes into ivBuffer one by one
                // until it holds blockLength of them; if the data runs out first the call returns
                // LicenseChecker.yu without building a transform, otherwise the bytes after the IV
                // continue as data.
                if ((includeIv && !(encrypt))) {
                    if (transformState == 0) {
                        ivBuffer.X();
                        transformState = 1;
                    }
                    
                    int consumed = 0;
                    while ((ivBuffer.C() < blockLength) && consumed < length) {
                        ivBuffer.Z(data[consumed++]);
                    }
                    
                    if (!(ivBuffer.C() >= blockLength)) return LicenseChecker.yu;
                    
                    length -= consumed;
                    byte[] remaining = new byte[length];
                    SocketUtil.n(data, consumed, remaining, 0, length);
                    data = remaining;
                }
                
                // PrepareTransform runs only here, after any IV has been read; with includeIv an
                // encryption places the IV in outputBuffer ahead of the first ciphertext, which
                // matches the decrypt branch above.
                this.PrepareTransform(encrypt);
                pendingBuffer.hv();
                if ((includeIv && encrypt)) {
                    outputBuffer.lA(this.iv.A(), this.iv.C());
                }
                
                transformState = encrypt ? 2 : 3;
            }
            
            pendingBuffer.lq(data, length);
            // processLength holds one whole block back for TransformFinalBlock, which needs the
            // last block to add or strip padding; with blockLength 16, a pendingBuffer.hf() of 40
            // gives (2 - 1) * 16 = 16 bytes now, and 31 or less gives 0.
            int processLength = ((pendingBuffer.hf() / blockLength) - 1) * blockLength;
            if (processLength > 0) {
                try {
                    int written = 0;
                    byte[] result = new byte[processLength];
                    written = this.cryptoTransform.TransformBlock(pendingBuffer.hu(), 0, processLength, result, 0);
                    outputBuffer.lq(result, written);
                }
                catch (Exception ex) {
                    throw new EngineException(0, EngineException.p(ex));
                }
                
                pendingBuffer.Gs(processLength);
            }
            
            // The final call transforms everything still pending, then resets the state so the
            // next run prepares again.
            if (isFinal) {
                try {
                    byte[] result = this.cryptoTransform.TransformFinalBlock(pendingBuffer.hu(), 0, pendingBuffer.hf());
                    outputBuffer.lq(result, result.Length);
                }
                catch (Exception ex) {
                    throw new EngineException(0, EngineException.p(ex));
                }
                
                this.ResetState();
            }
            
            return outputBuffer.hu();
        }
        
        private void Process(bool encrypt) {
            // Each 262144-byte chunk is transformed and written before the next read, and
            // ReportProgress gets every read count, including the final one of 0 or less, which it
            // ignores.
            byte[] buffer = new byte[262144];
            TextBuilder encoded = new TextBuilder();
            int count;
            this.OpenStreams();
            try {
                do {
                    count = inputStream.I(buffer);
                    if (count > 0) {
                        // With encodeData, encryption encodes the transformed bytes before writing
                        // them, and decryption decodes the raw chunk before transforming it.
                        if (!(encodeData)) {
                            outputStream.Z(this.Transform(encrypt, buffer, count, false));
                        }
                        else {
                            encoded.X();
                            if (encrypt) {
                                byte[] transformed = this.Transform(encrypt, buffer, count, false);
                                CryptoHelper.EncodeBytesInto(transformed, transformed.Length, encoded);
                                outputStream.h(encoded.A(), 0, encoded.C());
                            }
                            else {
                                CryptoHelper.DecodeBytesInto(buffer, 0, count, encoded);
                                outputStream.Z(this.Transform(encrypt, encoded.A(), encoded.C(), false));
                            }
                        }
                    }
                    
                    this.ReportProgress(count);
                }
                while (count > 0);
                
                // A decryption that never reached state 3 got no usable ciphertext, either no
                // input at all or only part of an IV prefix, so it fails with 112; RC4 is exempt
                // from this check.
                if ((((count <= 0) && !(encrypt)) && (transformState != 3)) && (this.algorithm != 6)) {
                    throw new EngineException(112, "Input cannot be empty.");
                }
                
                // The final Transform call adds no new data and flushes the held-back bytes along
                // with the padding.
                buffer = this.Transform(encrypt, LicenseChecker.yu, 0, true);
                if ((encodeData && encrypt)) {
                    encoded.X();
                    CryptoHelper.EncodeBytesInto(buffer, buffer.Length, encoded);
                }
                else {
                    encoded.j(buffer);
                }
                
                outputStream.h(encoded.A(), 0, encoded.C());
            }
            catch (System.IO.IOException ex) {
                // I/O failures become error 104, and the finally block closes the streams this run
                // owns even when an error occurs.
                throw new EngineException(104, "An I/O exception has occurred: " + EngineException.p(ex));
            }
            finally {
                this.CloseStreams();
            }
        }

        private void ResetState() {
            transformState = 0;
        }
        
        private void ApplyPaddingMode(int mode) {
            this.ResetState();
            // Modes map to .NET PaddingMode values: 0 PKCS7 (2), 1 Zeros (3), 2 None (1), 3
            // ANSIX923 (4) and 4 ISO10126 (5); any other mode passes -1 through the cast.
            int padding = -1;
            if (mode == 0) {
                padding = 2;
            }
            else {
                if (mode == 1) {
                    padding = 3;
                }
                else {
                    if (mode == 2) {
                        padding = 1;
                    }
                    else {
                        if (mode == 3) {
                            padding = 4;
                        }
                        else {
                            if (mode == 4) {
                                padding = 5;
                            }
                        }
                    }
                }
            }
            
            GetBatchCount.h(symmetricAlgorithm, ((System.Security.Cryptography.PaddingMode)(padding)));
        }
        
        private void ApplyCipherMode(int mode) {
            this.ResetState();
            // The stored mode plus one gives the .NET CipherMode: 0 CBC, 1 ECB, 2 OFB, 3 CFB and 4
            // CTS.
            GetBatchCount.d(symmetricAlgorithm, ((System.Security.Cryptography.CipherMode)(mode + 1)));
        }
        
        private void ValidateKeyPasswordAlgorithm() {
            TextBuilder name = new TextBuilder();
            name.p(this.keyPasswordAlgorithm.q());
            // Accepted names either pass the hmac test together with one of RIPEMD160, SHA1, MD5,
            // SHA224, SHA256, SHA384 or SHA512, or pass the ll test for sha1, md5 or md2; anything
            // else stops with error 101.
            name.t();
            if ((name.lG("hmac") == 0) && ((name.lG("ripemd160") >= 0) || (name.lG("sha1") >= 0) || (name.lG("md5") >= 0) || (name.lG("sha224") >= 0) || (name.lG("sha256") >= 0) || (name.lG("sha384") >= 0) || (name.lG("sha512") >= 0))) {
                return ;
            }
            
            if (((name.ll("sha1") || name.ll("md5")) || name.ll("md2"))) {
                return ;
            }
            
            throw new EngineException(101, "Invalid KeyPasswordAlgorithm.");
        }
        
        public virtual void ReportProgress(long count) {
            // Reads of zero or fewer bytes add nothing; the percentage is processed * 100 / total
            // in long arithmetic, capped at 100, so 262144 of 1048576 bytes gives 25, and it stays
            // -1 when the total is zero or unknown.
            if (count <= 0) return;
            processedBytes += count;
            int percent = -1;
            if (totalBytes > 0) {
                percent = ((int)(((processedBytes * 100) / totalBytes)));
                if (percent > 100) percent = 100;
            }
            this.OnProgress(processedBytes, percent);
        }
        
        public override void FireError(int code, string description) {
            // Errors and progress reach the listener only when the constructor's listener was a
            // Wy; otherwise they are dropped.
            if (eventSink != null) {
                eventSink.K(code, description);
            }
        }
        
        public virtual void OnProgress(long bytesProcessed, int percentDone) {
            if (eventSink != null) {
                eventSink.l(bytesProcessed, percentDone);
            }
        }
    }
}
