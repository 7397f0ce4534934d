/*
 * Builds, sends and checks the XML messages of a 3-D Secure merchant exchange: card-range requests
 * (CRReq/CRRes), enrollment checks (VEReq/VERes) and payer authentication (PAReq/PARes). Callers
 * fill request fields through the string setters and then call one of three entry points:
 * SendCrReq or SendVeReq, which post a request and parse the reply, or BuildPaReqXml, which
 * returns an encrypted PAReq; ProcessPaResResponse later checks a PARes the caller supplies. Every
 * parse goes through ParseResponse, which loads the shared responseXml document and dispatches on
 * the expected message type. Each failed check calls RaiseProtocolError, which fills errorXml and
 * throws; the entry points then see a non-empty errorXml and post it back as an Error message
 * before rethrowing. Certificates from LoadCertificate feed the PARes signature check, and
 * GetOption exposes flags that change escaping, whitespace and comparison rules.
 */
using System;
namespace PaymentGateway {

  class ThreeDSecureClient : PassThroughGateway {

    /// <summary>
    /// Parsed form of the latest response. It stays null until ParseResponse first runs, and
    /// ReadConfigProperty refuses to read while it is null. The Parse and Validate methods all move
    /// its cursor with dZ, so they must run one after another on the same document.
    /// </summary>
    SignedInfoWriter responseXml;
    /// <summary>
    /// escapeFields decides where XML escaping happens: when true, WriteElement escapes every
    /// value; when false, only the browser headers and the merchant id are escaped beforehand. The
    /// other three flags relax PARes checks or set whitespace handling for the parsers. Initialize
    /// resets all four, and GetOption sets them.
    /// </summary>
    bool escapeFields, ignoreInvalidCavvAlgorithms, ignoreLeadingZeros, preserveWhitespace;

    /// <summary>
    /// Receiver of data-packet and card-range events. It is set only when the owner passed to the
    /// constructor implements IProtocolComponent; otherwise every Fire and Log helper does nothing.
    /// </summary>
    internal IProtocolComponent EventSink = null;
    private TextBuilder acsUrl = new TextBuilder();
    private TextBuilder browserAccept = new TextBuilder();
    private TextBuilder deviceCategory = new TextBuilder();
    private TextBuilder browserUserAgent = new TextBuilder();
    private TextBuilder expiryMonth = new TextBuilder();
    private TextBuilder expiryYear = new TextBuilder();
    private TextBuilder cardNumber = new TextBuilder();
    private TextBuilder currencyCode = new TextBuilder();
    private TextBuilder currencyExponent = new TextBuilder();
    private TextBuilder extensionXml = new TextBuilder();
    private TextBuilder acquirerBin = new TextBuilder();
    private TextBuilder merchantId = new TextBuilder();
    private TextBuilder merchantName = new TextBuilder();
    private TextBuilder merchantCountry = new TextBuilder();
    private TextBuilder merchantPassword = new TextBuilder();
    private TextBuilder merchantUrl = new TextBuilder();
    private TextBuilder messageId = new TextBuilder();
    private TextBuilder protocolVersion = new TextBuilder();
    private TextBuilder recurEnd = new TextBuilder();
    private TextBuilder recurFrequency = new TextBuilder();
    private TextBuilder installment = new TextBuilder();
    private TextBuilder serialNumber = new TextBuilder();
    private TextBuilder purchaseAmount = new TextBuilder();
    private TextBuilder description = new TextBuilder();
    private TextBuilder amount = new TextBuilder();
    private TextBuilder transactionId = new TextBuilder();
    private TextBuilder transactionDate = new TextBuilder();
    private TextBuilder acctInfo = new TextBuilder();
    private TextBuilder defaultCurrency = new TextBuilder();
    /// <summary>
    /// The fields from cavv to cardEnrolled, like acsUrl, hold values read from responses. The
    /// Process and Send methods clear most of them before parsing, so a failed check does not leave
    /// values from an earlier reply.
    /// </summary>
    private TextBuilder cavv = new TextBuilder();
    private TextBuilder cavvAlgorithm = new TextBuilder();
    private TextBuilder eci = new TextBuilder();
    private TextBuilder authenticationTime = new TextBuilder();
    private TextBuilder authenticationStatus = new TextBuilder();
    private TextBuilder txStatus = new TextBuilder();
    private TextBuilder cardEnrolled = new TextBuilder();
    private TextBuilder iReqVendorCode = new TextBuilder();
    /// <summary>
    /// requestXml keeps the plaintext of the last message sent or built. responseData collects the
    /// raw response, both from ProcessDataPacket as bytes arrive and from ProcessPaResResponse.
    /// </summary>
    private TextBuilder requestXml = new TextBuilder();
    private TextBuilder responseData = new TextBuilder();
    /// <summary>
    /// paReqXml holds the PAReq being composed and, after EncryptBuffer, its encrypted form.
    /// requestBuffer holds CRReq or VEReq text before posting. errorXml holds the Error message
    /// built by RaiseProtocolError, and its length tells callers whether a reply must be sent.
    /// </summary>
    private TextBuilder paReqXml = new TextBuilder();
    private TextBuilder requestBuffer = new TextBuilder();
    private TextBuilder errorXml = new TextBuilder();
    /// <summary>
    /// Protocol iReqCode from the last response. It is cleared at the start of each ParseResponse
    /// and can be read only through the "iReqCode" option.
    /// </summary>
    private TextBuilder iReqCode = new TextBuilder();
    public CsvBuilder RequestState = new CsvBuilder();
    public CsvBuilder ResponseState = new CsvBuilder();
    public TextBuilder Log = new TextBuilder();
    /// <summary>
    /// Certificates in load order, each stored as the text between its PEM markers.
    /// BuildMessageBytes and the PARes signature check both use them.
    /// </summary>
    private BundleList certificates = new BundleList();
    /// <summary>
    /// Filled by SignatureVerifier during VerifySignature through its ref parameter; null until a
    /// PARes signature has been checked.
    /// </summary>
    private byte[] responseBytes = null;
    /// <summary>
    /// Replaced by a fresh list at each CRRes parse and emptied by ResetSession; exposed through
    /// MessageList.
    /// </summary>
    protected internal BundleList Messages = new BundleList();
    /// <summary>
    /// Recreated by each EncryptBuffer or DecryptBuffer call, so no signer state carries over from
    /// one message to the next.
    /// </summary>
    private XmlSigner signer = null;
    /// <summary>
    /// Both flags are passed to SignatureVerifier; Initialize resets them and GetOption changes
    /// them.
    /// </summary>
    internal bool ignoreCertExpiration = false, useResponseCaChain = true;

    /// <summary>
    /// Runs Initialize so every field starts from its defaults. An EngineException from Initialize
    /// is swallowed, so construction still succeeds, keeping whatever defaults were applied before
    /// the failure.
    /// </summary>
    public ThreeDSecureClient(object owner, object context) : base(owner, context) 
    {
      if (owner is IProtocolComponent)
        this.EventSink = (IProtocolComponent)owner;
      try
      {
        Initialize();
      }
      catch (EngineException) {}
    }

    /// <summary>
    /// Each setter returns the result of TextBuilder.p and each getter returns q(). Values are
    /// stored as given with no length or format checks; validation happens only when a message is
    /// built or a response is parsed.
    /// </summary>
    public int AcctInfo(string value) {
      return acctInfo.p(value);
    }
    public int BrowserAccept(string value) {
      return this.browserAccept.p(value);
    }
    public int DeviceCategory(string value) {
      return this.deviceCategory.p(value);
    }
    public int BrowserUserAgent(string value) {
      return this.browserUserAgent.p(value);
    }
    public int ExpiryMonth(string value) {
      return this.expiryMonth.p(value);
    }
    public int ExpiryYear(string value) {
      return this.expiryYear.p(value);
    }
    public int CardNumber(string value) {
      return this.cardNumber.p(value);
    }
    public int CurrencyCode(string value) {
      return this.currencyCode.p(value);
    }
    public int CurrencyExponent(string value) {
      return this.currencyExponent.p(value);
    }
    public int DefaultCurrency(string value) {
      return defaultCurrency.p(value);
    }
    public int ExtensionXml(string value) {
      return this.extensionXml.p(value);
    }
    public int AcquirerBin(string value) {
      return acquirerBin.p(value);
    }
    public int MerchantId(string value) {
      return this.merchantId.p(value);
    }
    public int MerchantName(string value) {
      return this.merchantName.p(value);
    }
    public int MerchantCountry(string value) {
      return this.merchantCountry.p(value);
    }
    public int MerchantPassword(string value) {
      return this.merchantPassword.p(value);
    }
    public int MerchantUrl(string value) {
      return this.merchantUrl.p(value);
    }
    public int ProtocolVersion(string value) {
      return this.messageId.p(value);
    }
    public int RecurEnd(string value) {
      return this.protocolVersion.p(value);
    }
    public int RecurFrequency(string value) {
      return recurEnd.p(value);
    }
    public int Installment(string value) {
      return recurFrequency.p(value);
    }
    public int SerialNumber(string value) {
      return installment.p(value);
    }
    public int PurchaseAmount(string value) {
      return serialNumber.p(value);
    }
    public int Description(string value) {
      return this.purchaseAmount.p(value);
    }
    public int Amount(string value) {
      return this.description.p(value);
    }
    public int TransactionId(string value) {
      return this.amount.p(value);
    }
    public int TransactionDate(string value) {
      return transactionDate.p(value);
    }
    public int SetMessageId(string value) {
      hd(value);
      DefaultCurrency(value);
      return 0;
    }

    /// <summary>
    /// Loads one certificate in PEM or bare text form. Null or empty data clears the whole list,
    /// and a leading '+' byte makes the call append to the list instead of replacing it. The kept
    /// text runs from after the first BEGIN marker to just before the last END marker, and outer
    /// CRLF pairs are then stripped, so "-----BEGIN CERTIFICATE-----\r\nXYZ\r\n-----END
    /// CERTIFICATE-----" is stored as "XYZ". Always returns 0.
    /// </summary>
    public int LoadCertificate(byte[] data) 
    {
      bool replace;
      string beginMarker, endMarker, text;
      int start, end, length;
      bool check = (data != null) && (data.Length != 0);
      if (!check)
      {
        certificates = new BundleList();
        return 0;
      }
      replace = true;
      check = (data[0] == '+');
      if (check)
      {
        replace = false;
        data = ByteArrayCopier.M(data, 1, data.Length - 1);
      }
      beginMarker = "-----BEGIN CERTIFICATE-----";
      endMarker = "-----END CERTIFICATE-----";
      text = ByteArrayCopier.lC(data);
      start = text.IndexOf(beginMarker);
      end = text.LastIndexOf(endMarker);
      // With no BEGIN marker the slice starts at 0; otherwise it starts right after the marker.
      start = (start < 0) ? 0 : start + beginMarker.Length;
      // With no END marker the slice runs to the end of the data; otherwise it stops just before
      // the last END marker.
      length = (end < 0) ? data.Length - start : end - start;
      data = ByteArrayCopier.M(data, start, length);
      // Only whole CRLF pairs are removed from each end; a bare LF or a space stays in the stored
      // text.
      while (ByteArrayCopier.lC(data).StartsWith("\r\n"))
      {
        data = ByteArrayCopier.M(data, 2, data.Length - 2);
      }
      while (ByteArrayCopier.lC(data).EndsWith("\r\n"))
      {
        data = ByteArrayCopier.M(data, 0, data.Length - 2);
      }
      // The list is replaced only after the data has been sliced, and only when no '+' prefix was
      // given, so a '+' keeps earlier certificates.
      if (replace) certificates = new BundleList();
      certificates.Add(data);
      return 0;
    }

    public byte[] GetResponseBytes() {
      return responseBytes;
    }

    /// <summary>
    /// Concatenates the loaded certificates in load order, each followed by a blank line (CRLF
    /// CRLF). With no certificates nothing is appended.
    /// </summary>
    public byte[] BuildMessageBytes() 
    {
      ByteBuilder buffer = new ByteBuilder();
      for(int index = 0; index < certificates.C(); index++)
      {
        buffer.ll((byte[])certificates.Z(index));
        buffer.ll(ByteArrayCopier.lf("\r\n\r\n"));
      }
      return buffer.X();
    }

    public string AcctInfo() {
      return acctInfo.q();
    }
    public string BrowserAccept() {
      return this.browserAccept.q();
    }
    public string DeviceCategory() {
      return this.deviceCategory.q();
    }
    public string BrowserUserAgent() {
      return this.browserUserAgent.q();
    }
    public string CardNumber() {
      return this.cardNumber.q();
    }
    public string ExpiryMonth() {
      return this.expiryMonth.q();
    }
    public string ExpiryYear() {
      return this.expiryYear.q();
    }
    public string CurrencyCode() {
      return this.currencyCode.q();
    }
    public string CurrencyExponent() {
      return this.currencyExponent.q();
    }
    public string VeRequestXml() {
      return this.requestXml.q();
    }
    public string DefaultCurrency() {
      return defaultCurrency.q();
    }
    public string ExtensionXml() {
      return this.extensionXml.q();
    }
    public string MessageId() {
      return this.messageId.q();
    }
    public string AcquirerBin() {
      return acquirerBin.q();
    }
    public string MerchantId() {
      return this.merchantId.q();
    }
    public string MerchantName() {
      return this.merchantName.q();
    }
    public string MerchantCountry() {
      return this.merchantCountry.q();
    }
    public string MerchantPassword() {
      return this.merchantPassword.q();
    }
    public string MerchantUrl() {
      return this.merchantUrl.q();
    }
    public string ProtocolVersion() {
      return this.protocolVersion.q();
    }
    public string RecurEnd() {
      return recurEnd.q();
    }
    public string RecurFrequency() {
      return recurFrequency.q();
    }
    public string Installment() {
      return installment.q();
    }
    public string SerialNumber() {
      return serialNumber.q();
    }
    public string PurchaseAmount() {
      return this.purchaseAmount.q();
    }
    public string Description() {
      return this.description.q();
    }
    public string Amount() {
      return this.amount.q();
    }
    public string TransactionId() {
      return this.transactionId.q();
    }
    public string TransactionDate() {
      return transactionDate.q();
    }
    public string FormattedTransactionDate() {
      return dn();
    }
    public string AcsUrl() {
      return acsUrl.q();
    }
    public string AuthenticationTime() {
      return authenticationTime.q();
    }
    public string AuthenticationStatus() {
      return this.authenticationStatus.q();
    }
    public string Cavv() {
      return cavv.q();
    }
    public string Eci() {
      return eci.q();
    }
    public string CavvAlgorithm() {
      return cavvAlgorithm.q();
    }
    public string TxStatus() {
      return this.txStatus.q();
    }
    public string CardEnrolled() {
      return this.cardEnrolled.q();
    }
    public string ResponseData() {
      return this.responseData.q();
    }
    public string IReqVendorCode() {
      return this.iReqVendorCode.q();
    }
    public string ErrorXml() {
      return this.errorXml.q();
    }
    public BundleList MessageList() {
      return Messages;
    }

    public int AcsUrl(string value) {
      return acsUrl.p(value);
    }
    public int CardEnrolled(string value) {
      return this.cardEnrolled.p(value);
    }
    public int IReqVendorCode(string value) {
      return this.iReqVendorCode.p(value);
    }
    public int AuthenticationTime(string value) {
      return authenticationTime.p(value);
    }
    public int AuthenticationStatus(string value) {
      return this.authenticationStatus.p(value);
    }
    public int Cavv(string value) {
      return cavv.p(value);
    }
    public int Eci(string value) {
      return eci.p(value);
    }
    public int CavvAlgorithm(string value) {
      return cavvAlgorithm.p(value);
    }
    public int TxStatus(string value) {
      return this.txStatus.p(value);
    }

    /// <summary>
    /// Receives transport data. Kind 1 is incoming: it is reported as a DataIn event and appended
    /// to responseData, which ParseResponse later reads. Kind 0 is outgoing and is only reported.
    /// Any other kind is ignored.
    /// </summary>
    public override void ProcessDataPacket(int kind, long position, byte[] data) {
      bool matched = (kind == 1);
      if (matched)
      {
        FireDataIn(data);
        responseData.W(data);
      }
      else
      {
        matched = (kind == 0);
        if (matched)
        {
          FireDataOut(data);
        }
      }
    }
    /// <summary>
    /// Empties Messages and passes count to the request-state, response-state and log builders;
    /// Initialize and SendCrReq call it with 0.
    /// </summary>
    public int ResetSession(int count) {
      Messages.Clear();
      RequestState.dI(count);
      ResponseState.dI(count);
      Log.lu(count);
      return 0;
    }
    private bool IsIgnoringLeadingZeros() {
      return ignoreLeadingZeros;
    }
    /// <summary>
    /// Resets every field to its default and is also called from the constructor. Result fields
    /// such as cavv and txStatus are cleared, then the defaults below are applied through the same
    /// setters callers use. errorXml is cleared again after Prepare so no Error message survives a
    /// reset. Returns 0.
    /// </summary>
    public int Initialize() {
      escapeFields = false;
      acctInfo.X();
      acsUrl.X();
      browserAccept.X();
      deviceCategory.X();
      browserUserAgent.X();
      expiryMonth.X();
      expiryYear.X();
      cardNumber.X();
      currencyCode.X();
      currencyExponent.X();
      defaultCurrency.X();
      extensionXml.X();
      acquirerBin.X();
      merchantId.X();
      merchantName.X();
      merchantCountry.X();
      merchantPassword.X();
      merchantUrl.X();
      messageId.X();
      recurEnd.X();
      recurFrequency.X();
      installment.X();
      serialNumber.X();
      purchaseAmount.X();
      description.X();
      amount.X();
      transactionId.X();
      transactionDate.X();
      cavv.X();
      cavvAlgorithm.X();
      eci.X();
      authenticationTime.X();
      authenticationStatus.X();
      txStatus.X();
      cardEnrolled.X();
      iReqVendorCode.X();
      responseData.X();
      paReqXml.X();
      requestBuffer.X();
      errorXml.X();
      Prepare();
      errorXml.X();
      iReqCode.X();
      ignoreInvalidCavvAlgorithms = false;
      ignoreLeadingZeros = false;
      // Whitespace is preserved by default; only the PreserveWhitespace option turns it off for
      // the response parsers.
      preserveWhitespace = true;
      // Defaults are expiry month "01", year "00", currency "840" with exponent "2", merchant
      // country "840" and acquirer BIN "000000". Because WriteElement drops only empty values,
      // these elements appear in requests even if the caller never sets them.
      hd("");
      ExpiryMonth("01");
      ExpiryYear("00");
      ResetSession(0);
      CurrencyCode("840");
      CurrencyExponent("2");
      MerchantCountry("840");
      AcquirerBin("000000");
      lK(30);
      // Written straight into protocolVersion, which ProtocolVersion() returns and
      // WriteMessageHeader puts into each version element.
      protocolVersion.p("1.0.2");
      q(false, false);
      ignoreCertExpiration = false;
      useResponseCaChain = true;
      // Applies the MaxTransferredData setting through the base-class Z method.
      Z("MaxTransferredData=524288 ");
      return 0;
    }
    /// <summary>
    /// Builds the PAReq and returns it in encrypted form. Buffers are cleared first, and the
    /// plaintext is copied into requestXml before EncryptBuffer replaces paReqXml's contents.
    /// VeRequestXml therefore still returns readable XML, while the return value is the encrypted
    /// text. The plaintext is also reported as an outgoing data packet.
    /// </summary>
    public string BuildPaReqXml() {
      string result = "";
      ResetBuffers();
      ComposePaReq();
      requestXml.p(paReqXml.q());
      EncryptBuffer(paReqXml);
      LogOutgoing(requestXml.q(), requestXml.C());
      result = paReqXml.q();
      return result;
    }
    /// <summary>
    /// Checks a PARes handed in by the caller, first clearing the authentication result fields so
    /// nothing from an earlier response survives a failure. An empty response throws 513 at once,
    /// and text that does not start with '&lt;' is passed through DecryptBuffer. If parsing fails
    /// and RaiseProtocolError built an Error message, SendErrorMessage posts it before the same
    /// code and text are rethrown. Returns 0 only when every check passes.
    /// </summary>
    public int ProcessPaResResponse(string response) {
      TextBuilder message = new TextBuilder();
      int code = 0;
      Prepare();
      errorXml.X();
      AuthenticationTime("");
      AuthenticationStatus("");
      Cavv("");
      Eci("");
      CavvAlgorithm("");
      responseData.p(response);
      LogIncoming(responseData.q(), responseData.C());
      if (responseData.C() == 0) throw new EngineException(513, "ResponseData parameter empty. Cannot check an empty response.");
      if(responseData.lC(0) != '<')
      {
        DecryptBuffer(responseData);
      }
      try
      {
        code = ParseResponse("PARes");
      }
      catch(EngineException ex)
      {
        // The caught code and text are kept so they can be rethrown after any Error reply has been
        // sent.
        code = ex.A();
        message.p(ex.X());
      }
      // Reported again after decryption, so listeners see both the received and the decrypted
      // text; a plain-XML response is therefore reported twice.
      LogIncoming(responseData.q(), responseData.C());
      int result = code;
      if (errorXml.C() > 0)
      {
        SendErrorMessage(true);
        throw new EngineException(result, message.q());
      }
      if (result != 0) throw new EngineException(result, message.q());
      return 0;
    }
    /// <summary>
    /// Sends a CRReq and parses the CRRes. Parsing is not wrapped in a catch here, so any
    /// EngineException from parsing reaches the caller as is, without going through
    /// SendErrorMessage. ResetSession(0) empties Messages before the request.
    /// </summary>
    public int SendCrReq() {
      ResetBuffers();
      ResetSession(0);
      BuildCrReqXml();
      PostRequest(this.requestBuffer.q(), requestBuffer.C());
      ParseResponse("CRRes");
      return 0;
    }
    /// <summary>
    /// Sends a VEReq built from the current fields and checks the VERes. CardEnrolled and errorXml
    /// are cleared first, so a failed check leaves neither an old enrollment flag nor an old Error
    /// message. On failure with a built Error message, SendErrorMessage(false) posts it, then the
    /// original code and text are rethrown.
    /// </summary>
    public int SendVeReq() {
      int code = 0;
      TextBuilder message = new TextBuilder();
      errorXml.X();
      CardEnrolled("");
      ResetBuffers();
      BuildVeReqXml();
      PostRequest(requestBuffer.q(), requestBuffer.C());
      try
      {
        code = ParseResponse("VERes");
      }
      catch(EngineException ex)
      {
        code = ex.A();
        message.p(ex.X());
      }
      int result = code;
      if (errorXml.C() > 0)
      {
        SendErrorMessage(false);
        throw new EngineException(result, message.q());
      }
      if (result != 0) throw new EngineException(result, message.q());
      return 0;
    }
    /// <summary>
    /// Returns the text of an element or attribute of the last parsed response; the name format is
    /// described at ReadConfigProperty.
    /// </summary>
    public string GetConfigValue(string name) {
      TextBuilder value = new TextBuilder();
      ReadConfigProperty(name, value);
      return value.q();
    }
    /// <summary>
    /// Reads one value from responseXml. A plain path such as "/ThreeDSecure/Message/VERes/url"
    /// returns that element's text. A name with '@' after its first character is split there: the
    /// part before is the element path, the part after is the attribute name. Throws 540 before any
    /// response has been parsed, and any failure while locating the path or attribute becomes 599.
    /// </summary>
    public int ReadConfigProperty(string name, TextBuilder value) {
      int result = 0;
      if (responseXml == null) throw new EngineException(540, "Empty response or this feature is has not available for this gateway.");
      TextBuilder path = new TextBuilder();
      TextBuilder attribute = new TextBuilder();
      path.p(name);
      int position = path.lG("@");
      if (position > 0)
      {
        path.lK(position + 1);
        attribute.p(path.q());
        path.p(name);
        path.n(0, position);
      }
      try
      {
        responseXml.dZ(path.q());
        if (attribute.C() > 0)
        {
          value.p(responseXml.dt(attribute.q()));
          return result;
        }
        value.p(responseXml.dC());
        return result;
      }
      catch(Exception)
      {
        throw new EngineException(599, "Invalid property name");
      }
    }
    /// <summary>
    /// Posts an XML request. The response buffer is emptied first so ProcessDataPacket collects
    /// only the reply, then the content type is set and the request is recorded in requestXml
    /// before the bytes go out. The final base-class calls run under the zg lock.
    /// </summary>
    private int PostRequest(string request, int length) {
      Prepare();
      responseData.X();
      hn("application/xml; charset=\"utf-8\"");
      requestXml.h(request, length);
      SendBytes(request, length);
      lock(zg)
      {
        hl(2);
        q(false, false);
      }
      return 0;
    }
    /// <summary>
    /// Posts the Error message built by RaiseProtocolError back to the server; does nothing if
    /// errorXml is empty. responseData is saved and restored around the exchange, so ResponseData()
    /// still returns the response that failed, not the reply to the Error. isPaRes decides whether
    /// AcctInfo or DefaultCurrency is passed to dn, and that call is skipped when the chosen value
    /// is empty.
    /// </summary>
    private int SendErrorMessage(bool isPaRes) {
      TextBuilder savedResponse = new TextBuilder();
      Prepare();
      if (dt(ErrorXml()) == 0) return 0;
      savedResponse.p(responseData.q());
      hn("application/xml; charset=\"utf-8\"");
      requestXml.p(ErrorXml());
      SendBytes(ErrorXml(), dt(ErrorXml()));
      responseData.X();
      if (isPaRes)
      {
        if (dt(AcctInfo()) > 0) dn(AcctInfo());
      }
      else
      {
        if (dt(DefaultCurrency()) > 0) dn(DefaultCurrency());
      }
      responseData.p(savedResponse.q());
      return 0;
    }
    /// <summary>
    /// Builds a CRReq in requestBuffer: header with message id and version, the merchant block with
    /// password, serialNumber when set, then the footer.
    /// </summary>
    private int BuildCrReqXml() {
      requestBuffer.X();
      WriteMessageHeader(requestBuffer, "<CRReq>");
      WriteMerchantWithPassword(requestBuffer);
      WriteElement(requestBuffer, "serialNumber", SerialNumber());
      requestBuffer.e("</CRReq>");
      WriteMessageFooter(requestBuffer);
      return 0;
    }
    /// <summary>
    /// Builds a VEReq in requestBuffer. The accept and user-agent headers are escaped here only
    /// when escapeFields is off, because with it on WriteElement escapes them. Truncation runs
    /// after escaping, so the escaped text is what must fit. Values that are too long are cut to
    /// 2048 and 256 characters, and a 676 warning is fired instead of an error.
    /// </summary>
    private int BuildVeReqXml() {
      TextBuilder browser = new TextBuilder();
      TextBuilder accept = new TextBuilder();
      TextBuilder userAgent = new TextBuilder();
      accept.p(BrowserAccept());
      userAgent.p(BrowserUserAgent());
      bool check = escapeFields;
      if (!check)
      {
        SignedInfoWriter.EscapeXml(accept);
        SignedInfoWriter.EscapeXml(userAgent);
      }
      check = accept.C() <= 2048;
      if (!check)
      {
        accept.lu(2048);
        FireError(676, "Warning: BrowserAcceptHeader truncated to 2048 characters.");
      }
      check = userAgent.C() <= 256;
      if (!check)
      {
        userAgent.lu(256);
        FireError(676, "Warning: BrowserUserAgentHeader truncated to 256 characters.");
      }
      requestBuffer.X();
      WriteMessageHeader(requestBuffer, "<VEReq>");
      WriteElement(requestBuffer, "pan", CardNumber());
      WriteMerchantWithPassword(requestBuffer);
      // The Browser element is built in its own buffer and then written as one value. Since
      // WriteElement leaves out empty fields, Browser disappears when all three are empty.
      WriteElement(browser, "deviceCategory", DeviceCategory());
      WriteElement(browser, "accept", accept.q());
      WriteElement(browser, "userAgent", userAgent.q());
      WriteElement(requestBuffer, "Browser", browser.q());
      // ExtensionXml is copied in as given, without escaping, so it must already be well-formed
      // XML.
      requestBuffer.e(ExtensionXml());
      requestBuffer.e("</VEReq>");
      WriteMessageFooter(requestBuffer);
      return 0;
    }
    /// <summary>
    /// Composes the plaintext PAReq in paReqXml. The expiry is year followed by month, so the
    /// defaults give "0001", and year "12" with month "05" gives "1205". The date defaults to the
    /// current UTC time in the 17-character form ValidateTimestamp accepts, but a non-empty
    /// TransactionDate replaces it. The xid comes from transactionId through TextBuilder.q, the
    /// same transform ParsePaRes applies before comparing the returned xid.
    /// </summary>
    private int ComposePaReq() {
      TextBuilder recur = new TextBuilder();
      TextBuilder expiry = new TextBuilder();
      TextBuilder date = new TextBuilder();
      TextBuilder xid = new TextBuilder();
      expiry.p(ExpiryYear());
      expiry.e(ExpiryMonth());
      date.p(System.DateTime.Now.ToUniversalTime().ToString("yyyyMMdd HH:mm:ss"));
      if (transactionDate.C() > 0) date.p(transactionDate.q());
      xid.q(transactionId.q(), transactionId.C());
      paReqXml.X();
      WriteMessageHeader(paReqXml, "<PAReq>");
      WriteMerchant(paReqXml, false);
      paReqXml.e("<Purchase>");
      WriteElement(paReqXml, "xid", xid.q());
      WriteElement(paReqXml, "date", date.q());
      WriteElement(paReqXml, "amount", Amount());
      WriteElement(paReqXml, "purchAmount", PurchaseAmount());
      WriteElement(paReqXml, "currency", CurrencyCode());
      WriteElement(paReqXml, "exponent", CurrencyExponent());
      WriteElement(paReqXml, "desc", Description());
      // Recur is written from its own buffer, so it is omitted when both frequency and end are
      // empty.
      WriteElement(recur, "frequency", RecurFrequency());
      WriteElement(recur, "endRecur", RecurEnd());
      WriteElement(paReqXml, "Recur", recur.q());
      WriteElement(paReqXml, "install", Installment());
      paReqXml.e("</Purchase>");
      paReqXml.e("<CH>");
      WriteElement(paReqXml, "acctID", CardNumber());
      WriteElement(paReqXml, "expiry", expiry.q());
      paReqXml.e("</CH>");
      paReqXml.e(ExtensionXml());
      paReqXml.e("</PAReq>");
      WriteMessageFooter(paReqXml);
      return 0;
    }
    /// <summary>
    /// Turns an internal failure code into a protocol Error message and throws. Codes 536 to 541
    /// map to errorCodes 1 to 6, with 513 sharing code 5 with 540; element becomes errorDetail and
    /// message becomes vendorCode. errorXml is cleared first, and any other code throws before it
    /// is rebuilt, so no Error reply is sent for it. The method never returns normally, so its int
    /// result is never produced.
    /// </summary>
    private int RaiseProtocolError(int code, string message, string element) {
      TextBuilder errorCode = new TextBuilder();
      TextBuilder errorMessage = new TextBuilder();
      errorXml.X();
      switch(code)
      {  
      case 536: 
        errorCode.p("1");
        errorMessage.p("Root element invalid."); 
        break;
      case 537: 
        errorCode.p("2");
        errorMessage.p("Message element not a defined message."); 
        break;
      case 538: 
        errorCode.p("3");
        errorMessage.p("Required element missing."); 
        break;
      case 539: 
        errorCode.p("4");
        errorMessage.p("Critical element not recognized."); 
        break;
      case 513: 
      case 540: 
        errorCode.p("5");
        errorMessage.p("Format of one or more elements is invalid according to the specification."); 
        break;
      case 541: 
        errorCode.p("6");
        errorMessage.p("Protocol version too old."); 
        break;
      default: 
        throw new EngineException(code, errorMessage.q());
      }
      WriteMessageHeader(errorXml, "<Error>");
      WriteElement(errorXml, "errorCode", errorCode.q());
      WriteElement(errorXml, "errorMessage", errorMessage.q());
      WriteElement(errorXml, "errorDetail", element);
      WriteElement(errorXml, "vendorCode", message);
      errorXml.e("</Error>");
      WriteMessageFooter(errorXml);
      throw new EngineException(code, message);
    }
    /// <summary>
    /// Opens every outgoing message: the ThreeDSecure root, Message with the id from MessageId(),
    /// the message's own open tag and a version element. WriteMessageFooter must close it. The id
    /// is inserted without escaping, whatever escapeFields says.
    /// </summary>
    private int WriteMessageHeader(TextBuilder buffer, string openTag) {
      buffer.e("<ThreeDSecure>");
      buffer.e("<Message id=\"");
      buffer.e(MessageId());
      buffer.e("\">");
      buffer.e(openTag);
      WriteElement(buffer, "version", ProtocolVersion());
      return 0;
    }
    private int WriteMessageFooter(TextBuilder buffer) {
      buffer.e("</Message>");
      buffer.e("</ThreeDSecure>");
      return 0;
    }
    private int WriteMerchantWithPassword(TextBuilder buffer) {
      return WriteMerchant(buffer, true);
    }
    /// <summary>
    /// Writes the Merchant block. merID is escaped here only when escapeFields is off, so together
    /// with WriteElement it is escaped once either way. withPassword chooses the form with a
    /// password (used by CRReq and VEReq) or the PAReq form with name, country and url.
    /// </summary>
    private int WriteMerchant(TextBuilder buffer, bool withPassword) {
      TextBuilder merchantIdValue = new TextBuilder();
      merchantIdValue.p(MerchantId());
      bool check = escapeFields;
      if (!check)
      {
        SignedInfoWriter.EscapeXml(merchantIdValue);
      }
      buffer.e("<Merchant>");
      WriteElement(buffer, "acqBIN", AcquirerBin());
      WriteElement(buffer, "merID", merchantIdValue.q());
      if (withPassword)
      {
        WriteElement(buffer, "password", MerchantPassword());
      }
      else
      {
        WriteElement(buffer, "name", MerchantName());
        WriteElement(buffer, "country", MerchantCountry());
        WriteElement(buffer, "url", MerchantUrl());
      }
      buffer.e("</Merchant>");
      return 0;
    }
    /// <summary>
    /// Writes &lt;name&gt;value&lt;/name&gt;, or nothing at all when value is empty, which is how
    /// optional fields drop out of every message. With escapeFields on, the value is escaped on a
    /// copy before it is appended.
    /// </summary>
    private int WriteElement(TextBuilder buffer, string name, string value) {
      TextBuilder escaped;
      if (dt(value) == 0) return 0;
      buffer.I('<');
      buffer.e(name);
      buffer.I('>');
      if (escapeFields)
      {
        escaped = new TextBuilder();
        escaped.p(value);
        SignedInfoWriter.EscapeXml(escaped);
        buffer.e(escaped.q());
      }
      else
      {
        buffer.e(value);
      }
      buffer.e("</");
      buffer.e(name);	
      buffer.e(">");
      return 0;		
    }
    /// <summary>
    /// Loads responseData into a new responseXml and routes it to the parser for the expected
    /// message type. A body that is empty or does not start with '&lt;' throws 513 before parsing.
    /// An Error element under Message takes precedence and always ends in an exception from
    /// ParseErrorResponse. t returns 0 on a match. iReqCode is cleared first so the option reflects
    /// only this response.
    /// </summary>
    private int ParseResponse(string expected) {
      iReqCode.X();
      responseData.u();
      if (responseData.C() == 0)
      {
        throw new EngineException(513, "Response Packet Empty.");
      }
      if(responseData.lC(0) != '<')
      {
        throw new EngineException(513, "Response packet does not contain XML data.");
      }
      responseXml = new SignedInfoWriter(EventSink, zg);
      responseXml.Reset();
      responseXml.dy(true);
      responseXml.dW(true);
      responseXml.dq(preserveWhitespace);
      responseXml.de(responseData.q());
      if (responseXml.dj("/ThreeDSecure/Message/Error/")) return ParseErrorResponse();
      if (this.t(expected, "CRRes") == 0) return ParseCrRes();
      if (this.t(expected, "VERes") == 0) return ParseVeRes();
      if (this.t(expected, "PARes") == 0) return ParsePaRes();
      throw new EngineException(513, "Unknown or invalid response packet format.");
    }
    /// <summary>
    /// Checks a CRRes. serialNumber, when present, must be 1 to 20 characters, all digits. The
    /// CardRangeResponseParser then reads the same response text with this client as context, after
    /// Messages is replaced by an empty list. IReq errors throw from ParseIReq, a missing serial
    /// number afterwards throws 538, and extensions are checked only if the parser reported seeing
    /// one.
    /// </summary>
    private int ParseCrRes() {
      ValidateMessageHeader("CRRes");
      CardRangeResponseParser parser;
      if(responseXml.dj("/ThreeDSecure/Message/CRRes/serialNumber")) 
      {
        responseXml.dZ("/ThreeDSecure/Message/CRRes/serialNumber");
        if (dt(responseXml.dC()) < 1) throw new EngineException(540, "Invalid value for begin card range in CRRes (Less than 13 characters)");
        if (dt(responseXml.dC()) > 20) throw new EngineException(540, "Invalid value for serial number in CRRes (Exceeds 20 characters)");
        if (!IsNumeric(responseXml.dC())) throw new EngineException(540, "Invalid value for serial number in CRRes");
        PurchaseAmount(responseXml.dC());
      }
      else PurchaseAmount("");
      parser = new CardRangeResponseParser(zg);
      parser.ResetStateReturnZero();
      parser.SetContext(this);
      Messages = new BundleList();
      parser.dy(false);
      parser.dq(preserveWhitespace);
      parser.de(responseData.q());
      ParseIReq("CRRes");
      if (dt(SerialNumber()) == 0) throw new EngineException(538, "Serial number missing from CRRes");
      if (parser.IsExtensionSeen())
      {
        CheckExtensions("CRRes");
      }
      return 0;
    }
    /// <summary>
    /// Checks a VERes. enrolled, acctID and url are copied into CardEnrolled, CardNumber and
    /// AcsUrl, and each is set to empty when absent, so the getters reflect only this response.
    /// </summary>
    private int ParseVeRes() {
      int code = 0;
      ValidateMessageHeader("VERes");
      if(responseXml.dj("/ThreeDSecure/Message/VERes/CH/enrolled"))
      {
        responseXml.dZ("/ThreeDSecure/Message/VERes/CH/enrolled");
        CardEnrolled(responseXml.dC());
      }
      else CardEnrolled("");
      if(responseXml.dj("/ThreeDSecure/Message/VERes/CH/acctID"))
      {
        responseXml.dZ("/ThreeDSecure/Message/VERes/CH/acctID");
        CardNumber(responseXml.dC());
      }
      else CardNumber("");
      if(responseXml.dj("/ThreeDSecure/Message/VERes/url"))
      {
        responseXml.dZ("/ThreeDSecure/Message/VERes/url");
        AcsUrl(responseXml.dC());
      }
      else AcsUrl("");
      // enrolled must be one character from N, U or Y. Missing gives 538 and a wrong length gives
      // 540, but any other first character gives 513, which overrides the length code: "YES" gives
      // 540, "X" gives 513.
      if (dt(CardEnrolled()) == 0) return RaiseProtocolError(538, "Missing value for CardEnrolled in VERes.", "CH.enrolled");
      if (dt(CardEnrolled()) != 1) code = 540;
      switch(cardEnrolled.lC(0))
      {
      case 'N': 
      case 'U': 
      case 'Y':
        break;
      default: 
        code = 513;
        break;
      }
      if (code != 0) return RaiseProtocolError(code, "Invalid value for CardEnrolled in VERes.", "CH.enrolled");
      if (cardEnrolled.lC(0) == 'Y')
      {
        if (dt(CardNumber()) == 0) return RaiseProtocolError(538, "Missing acctID in VERes.", "CH.acctID");
        if (dt(CardNumber()) > 28) return RaiseProtocolError(513, "CardNumber is of invalid length.", "CH.acctID");
        if (dt(AcsUrl()) == 0) return RaiseProtocolError(538, "Missing ACSURL in VERes.", "url");
        if ((M(AcsUrl(), "https://", 8) != 0) && (M(AcsUrl(), "http://", 7) != 0)) return RaiseProtocolError(513, "ACS Url has invalid format.", "url");
        if (dt(AcsUrl()) > 2048) return RaiseProtocolError(540, "ACS Url has invalid format (Maximum length exceeded).", "url");
        if(!responseXml.dj("/ThreeDSecure/Message/VERes/protocol")) return RaiseProtocolError(538, "Invalid or missing protocol type.", "protocol");
        responseXml.dZ("/ThreeDSecure/Message/VERes/protocol");
        // An empty protocol element counts as missing (538); any other unknown value is a format
        // error (540).
        if ((t(responseXml.dC(), "SET") != 0) && (t(responseXml.dC(), "ThreeDSecure") != 0))
        {
          if (dt(responseXml.dC()) == 0) return RaiseProtocolError(538, "Invalid or missing protocol type.", "protocol");
          return RaiseProtocolError(540, "Invalid or missing protocol type.", "protocol");
        }
      }
      ParseIReq("VERes");
      CheckExtensions("VERes");
      return 0;
    }

    /// <summary>
    /// Checks a PARes in this order: the header, the XML signature, the transaction fields, then
    /// that the merchant and purchase data echo the request. Any failure ends in
    /// RaiseProtocolError, which throws.
    /// </summary>
    private int ParsePaRes() 
    {
      int code = 0;
      int start = 0;
      int length = 0;
      TextBuilder buffer = new TextBuilder();
      ValidateMessageHeader("PARes");
      // VerifySignature failures are recognised by their message text and turned into Error
      // messages that name the failing signature part; a message not in this list is rethrown
      // unchanged.
      try
      {
        VerifySignature();
      }
      catch(EngineException ex)
      {
        string message = ex.X();
        if (t(message, "cannot find signing certificate") == 0)
        {
          code = RaiseProtocolError(538, message, "Signature.KeyInfo");
        }
        else
        {
        if (t(message, "cannot find signature value") == 0)
        {
          code = RaiseProtocolError(538, message, "Signature.SignatureValue");
        }
        else
        {
        if (t(message, "cannot find message digest") == 0)
        {
          code = RaiseProtocolError(538, message, "Signature.SignedInfo.Reference.DigestValue");
        }
        else
        {
        if (t(message, "invalid signature") == 0)
        {
          // For an invalid signature the error detail is built from two responseXml values joined
          // by '.'.
          buffer.p(responseXml.dA());
          buffer.I('.');
          buffer.e(responseXml.@do());
          code = RaiseProtocolError(513, message, buffer.q());
        }
        else
        {
        if (t(message, "cannot find PARes element") == 0)
        {
          code = RaiseProtocolError(538, message, "PARes");
        }
        else
        throw; }}}}
        return code;
      }
      // The value of the PARes element's first attribute may be at most 128 characters.
      if(responseXml.dj("/ThreeDSecure/Message/PARes/"))
      {
        responseXml.dZ("/ThreeDSecure/Message/PARes/");
        if (dt(responseXml.GetAttributeValue(0)) > 128) return RaiseProtocolError(540, "PARes Id is longer than 128 characters.", "PARes.id");
      }
      if (responseXml.dj("/ThreeDSecure/Message/PARes/TX/time/"))
      {
        responseXml.dZ("/ThreeDSecure/Message/PARes/TX/time/");
        AuthenticationTime(responseXml.dC());
      }
      if (responseXml.dj("/ThreeDSecure/Message/PARes/TX/status/"))
      {
        responseXml.dZ("/ThreeDSecure/Message/PARes/TX/status/");
        AuthenticationStatus(responseXml.dC());
      }
      if (responseXml.dj("/ThreeDSecure/Message/PARes/TX/cavv/"))
      {
        responseXml.dZ("/ThreeDSecure/Message/PARes/TX/cavv/");
        buffer.X();
        buffer.p(responseXml.dC());
        // Spaces are removed from the CAVV before it is stored and checked.
        buffer.o(" ", "");
        Cavv(buffer.q());
      }
      if (responseXml.dj("/ThreeDSecure/Message/PARes/TX/eci/"))
      {
        responseXml.dZ("/ThreeDSecure/Message/PARes/TX/eci/");
        Eci(responseXml.dC());
      }
      if (responseXml.dj("/ThreeDSecure/Message/PARes/TX/cavvAlgorithm/"))
      {
        responseXml.dZ("/ThreeDSecure/Message/PARes/TX/cavvAlgorithm/");
        CavvAlgorithm(responseXml.dC());
      }
      // TX.time must pass ValidateTimestamp: empty returns 538, any other format problem 513.
      code = ValidateTimestamp(AuthenticationTime());
      if (code != 0) return RaiseProtocolError(code, "Invalid value returned for AuthenticationTime.", "TX.time");
      if (dt(AuthenticationStatus()) == 0) return RaiseProtocolError(538, "Missing data in response: AuthenticationStatus.", "TX.status");
      if (dt(AuthenticationStatus()) != 1) return RaiseProtocolError(513, "Invalid value returned for AuthenticationStatus", "TX.status");
      // The status must be one character. 'A' and 'Y' require the full set of proof fields below,
      // 'N' and 'U' need none, and anything else gives 540.
      switch(authenticationStatus.lC(0))
      {
      case 'A': 
      case 'Y':
        // The CAVV must be present, exactly 28 characters, pass IsBase64 and give 20 from
        // GetByteLength. Each failure has its own message, and the cheaper length checks run
        // first.
        if (cavv.C() == 0)
        {
          return RaiseProtocolError(538, "Missing data in response: AuthenticationCAVV.", "TX.cavv");
        }
        if(cavv.C() != 28)
        {
          return RaiseProtocolError(540, "Invalid value returned for AuthenticationCAVV.", "TX.cavv");
        }
        if(!IsBase64(Cavv()))
        {
          return RaiseProtocolError(540, "Invalid value returned for AuthenticationCAVV (Invalid Base64 data).", "TX.cavv");
        }
        if(GetByteLength(Cavv()) != 20)
        {
          return RaiseProtocolError(540, "Invalid value returned for AuthenticationCAVV (Invalid decoded data length).", "TX.cavv");
        }
        if (dt(Eci()) == 0)
        {
          return RaiseProtocolError(538, "Missing data in response: AuthenticationECI", "TX.eci");
        }
        // The ECI must be exactly two decimal digits, such as "05"; "5" or "5a" fails with 540.
        if(!(eci.C() == 2 && eci.lC(0) >= '0' && eci.lC(0) <= '9' && eci.lC(1) >= '0' && eci.lC(1) <= '9'))
        {
          return RaiseProtocolError(540, "Invalid value returned for AuthenticationECI.", "TX.eci");
        }
        if (dt(CavvAlgorithm()) == 0) return RaiseProtocolError(538, "Missing data in response: AuthenticationCAVVAlgorithm", "TX.cavvAlgorithm");
        // The algorithm must be one character: '0' to '3', or any single character when
        // IgnoreInvalidCAVVAlgorithms is on.
        if(!(cavvAlgorithm.C() == 1 && (ignoreInvalidCavvAlgorithms || (cavvAlgorithm.lC(0) >= '0' && cavvAlgorithm.lC(0) <= '3'))))
        {
          return RaiseProtocolError(540, "Invalid value returned for AuthenticationCAVVAlgorithm.", "TX.cavvAlgorithm");
        }
        // The returned pan must be present and the same length as CardNumber. ByteArrayCopier.X is
        // then applied to both, starting at length minus 4 (clamped at 0), and the results must be
        // equal; for a 16-character number the start is 12.
        if (responseXml.dj("/ThreeDSecure/Message/PARes/pan"))
          responseXml.dZ("/ThreeDSecure/Message/PARes/pan");
        else return RaiseProtocolError(538, "Missing data in response: CardNumber", "pan");
        if(dt(responseXml.dC()) != dt(CardNumber()))
        {
          return RaiseProtocolError(540, "Mismatched data in response: CardNumber", "pan");
        }
        start = dt(CardNumber()) - 4;
        if (start < 0) start = 0;
        length = dt(CardNumber());
        if(!ByteArrayCopier.X(responseXml.dC(), start, length).Equals(ByteArrayCopier.X(CardNumber(), start, length)))
        {
          return RaiseProtocolError(540, "Mismatched data in response: CardNumber", "pan");
        }
        break;
      case 'N': 
        break;
      case 'U': 
        break;
      default: 
        return RaiseProtocolError(540, "Invalid value returned for AuthenticationStatus", "TX.status");
      }
      ParseIReq("PARes");
      // acqBIN and merID must be present and equal to the values sent; ll compares the builder's
      // text with the response text.
      if (responseXml.dj("/ThreeDSecure/Message/PARes/Merchant/acqBIN"))
        responseXml.dZ("/ThreeDSecure/Message/PARes/Merchant/acqBIN");
      else return RaiseProtocolError(538, "Missing data in response: MerchantBankId.", "Merchant.acqBIN");
      if(!(acquirerBin.ll(responseXml.dC()))) 
        return RaiseProtocolError(540, "Mismatched data in response: MerchantBankId.", "Merchant.acqBIN");
      if (responseXml.dj("/ThreeDSecure/Message/PARes/Merchant/merID"))
        responseXml.dZ("/ThreeDSecure/Message/PARes/Merchant/merID");
      else return RaiseProtocolError(538, "Missing data in response: MerchantNumber.", "Merchant.merID");
      if(!(merchantId.ll(responseXml.dC())))
        return RaiseProtocolError(540, "Mismatched data in response: MerchantNumber.", "Merchant.merID");
      // The xid is compared with transactionId after the same q transform ComposePaReq used, so
      // TransactionId must not change between building the PAReq and checking the PARes.
      if (responseXml.dj("/ThreeDSecure/Message/PARes/Purchase/xid"))
        responseXml.dZ("/ThreeDSecure/Message/PARes/Purchase/xid");
      else return RaiseProtocolError(538, "Missing data in response: TransactionId.", "Purchase.xid");
      buffer.X();
      buffer.q(transactionId.q(), transactionId.C());
      if(!(buffer.ll(responseXml.dC())))
        return RaiseProtocolError(540, "Mismatched data in response: TransactionId.", "Purchase.xid");
      TxStatus(responseXml.dC());
      // purchAmount is compared with purchaseAmount either exactly or, with IgnoreLeadingZeros on,
      // after leading '0' characters are stripped from both, so "000150" then matches "150".
      if (responseXml.dj("/ThreeDSecure/Message/PARes/Purchase/purchAmount"))
        responseXml.dZ("/ThreeDSecure/Message/PARes/Purchase/purchAmount");
      else return RaiseProtocolError(538, "Missing data in response: TransactionAmount.", "Purchase.purchAmount");
      if(IsIgnoringLeadingZeros())
      {
        TextBuilder expected = new TextBuilder();
        expected.p(purchaseAmount.q());
        if (expected.e() == 0)
          expected.lv(expected.lG(".") + 1);
        while (expected.lC(0) == '0')
        {
          expected.lv(1);
        }
        TextBuilder received = new TextBuilder();
        received.p(responseXml.dC());
        if (received.e() == 0)
          received.lv(received.lG(".") + 1);
        while (received.lC(0) == '0')
        {
          received.lv(1);
        }
        if(!(expected.ll(received.q())))
        {
          return RaiseProtocolError(540, "Mismatched data in response: TransactionAmount.", "Purchase.purchAmount");
        }
      }
      else
      {
        if(!(purchaseAmount.ll(responseXml.dC())))
        {
          return RaiseProtocolError(540, "Mismatched data in response: TransactionAmount.", "Purchase.purchAmount");
        }
      }
      // currency and exponent must equal CurrencyCode and CurrencyExponent; the defaults "840" and
      // "2" apply if the caller never set them.
      if (responseXml.dj("/ThreeDSecure/Message/PARes/Purchase/currency"))
        responseXml.dZ("/ThreeDSecure/Message/PARes/Purchase/currency");
      else return RaiseProtocolError(538, "Missing data in response: CurrencyCode.", "Purchase.currency");
      if(!(currencyCode.ll(responseXml.dC())))
        return RaiseProtocolError(540, "Mismatched data in response: CurrencyCode.", "Purchase.currency");
      if (responseXml.dj("/ThreeDSecure/Message/PARes/Purchase/exponent"))
        responseXml.dZ("/ThreeDSecure/Message/PARes/Purchase/exponent");
      else return RaiseProtocolError(538, "Missing data in response: CurrencyExponent.", "Purchase.exponent");
      if(!(currencyExponent.ll(responseXml.dC())))
        return RaiseProtocolError(540, "Mismatched data in response: CurrencyExponent.", "Purchase.exponent");
      // date must be present and a valid timestamp: missing text gives 538 and a bad format 513.
      // It must match exactly only when TransactionDate was set; the clock-based date ComposePaReq
      // writes otherwise is not compared.
      if (responseXml.dj("/ThreeDSecure/Message/PARes/Purchase/date/"))
        responseXml.dZ("/ThreeDSecure/Message/PARes/Purchase/date/");
      else return RaiseProtocolError(538, "Missing data in response: TransactionDate.", "Purchase.date");
      code = ValidateTimestamp(responseXml.dC());
      if (code != 0)
      {
        if (code == 538) return RaiseProtocolError(code, "Missing data in response: date and time.", "Purchase.Date");
        return RaiseProtocolError(code, "Formatting of date and time field is invalid.", "Purchase.date");
      }
      if(transactionDate.C() > 0)
      {
        if(!(transactionDate.ll(responseXml.dC())))
          return RaiseProtocolError(540, "Mismatched data in response: TransactionDate", "Purchase.date");
      }
      // Extensions are checked last, after every field has been matched.
      CheckExtensions("PARes");
      return 0;
    }

    /// <summary>
    /// Turns a server Error message into an exception and never returns. vendorCode is kept in
    /// IReqVendorCode. The text is "Server Error Response ", errorCode, ": ", errorMessage and,
    /// when non-empty, " - " and errorDetail, for example "Server Error Response 3: Required
    /// element missing. - pan". Always throws 524.
    /// </summary>
    private int ParseErrorResponse() {
      TextBuilder message = new TextBuilder();
      if(responseXml.dj("/ThreeDSecure/Message/Error/vendorCode"))
      {
        responseXml.dZ("/ThreeDSecure/Message/Error/vendorCode");
        IReqVendorCode(responseXml.dC());
      }
      message.p("Server Error Response ");
      if(responseXml.dj("/ThreeDSecure/Message/Error/errorCode"))
      {
        responseXml.dZ("/ThreeDSecure/Message/Error/errorCode");
        message.e(responseXml.dC());
      }
      message.e(": ");
      if(responseXml.dj("/ThreeDSecure/Message/Error/errorMessage"))
      {
        responseXml.dZ("/ThreeDSecure/Message/Error/errorMessage");
        message.e(responseXml.dC());
      }
      if(responseXml.dj("/ThreeDSecure/Message/Error/errorDetail"))
      {
        responseXml.dZ("/ThreeDSecure/Message/Error/errorDetail");
        if (dt(responseXml.dC()) > 0)
        {
          message.e(" - ");
          message.e(responseXml.dC());
        }
      }
      throw new EngineException(524, message.q());
    }

    /// <summary>
    /// Checks the IReq block of a response of the given type, and messageType is limited to 10
    /// characters. vendorCode, when present, is stored and may be at most 256 characters; when
    /// absent it is cleared. An iReqCode of 1 to 3 characters becomes exception 542, and an IReq
    /// without an iReqCode also throws 542. Only a response with no IReq returns 0.
    /// </summary>
    private int ParseIReq(string messageType) {
      Prepare();
      if (dt(messageType) > 10)
      {
        throw new EngineException(508, "Invalid variable passed to ParseIReq.");
      }
      
      string iReqPath = "/ThreeDSecure/Message/" + messageType + "/IReq";
      string vendorCodePath = "/ThreeDSecure/Message/" + messageType + "/IReq/vendorCode";
      string iReqCodePath = "/ThreeDSecure/Message/" + messageType + "/IReq/iReqCode";
      string iReqDetailPath = "/ThreeDSecure/Message/" + messageType + "/IReq/iReqDetail";
      TextBuilder message = new TextBuilder();
      if(responseXml.dj(vendorCodePath))
      {
        responseXml.dZ(vendorCodePath);
        IReqVendorCode(responseXml.dC());	
        if(dt(IReqVendorCode()) > 256)
        {
          return RaiseProtocolError(513, "Vendor Code greater than 256 characters.", "IReq.vendorCode");
        }
      }
      else IReqVendorCode("");
      if(responseXml.dj(iReqCodePath))
      {
        responseXml.dZ(iReqCodePath);
        if (dt(responseXml.dC()) == 0) return RaiseProtocolError(538, "Invalid iReqCode in response.", "IReq.iReqCode");
        if (dt(responseXml.dC()) > 3) return RaiseProtocolError(513, "Invalid iReqCode in response.", "IReq.iReqCode");
        message.p(responseXml.dC());
        iReqCode.p(responseXml.dC());
        message.e(": ");
        // The code text goes through de; 50 to 57, 98 and 99 have descriptions and every other
        // value reads "Unknown error.". For example "52" gives "52: Password required, but no
        // password was supplied." followed by any detail in parentheses.
        switch(de(responseXml.dC()))
        {
        case 50: 
          message.e("Acquirer not participating in 3-D Secure."); 
          break;
        case 51: 
          message.e("Merchant not participating in 3-D Secure."); 
          break;
        case 52: 
          message.e("Password required, but no password was supplied."); 
          break;
        case 53: 
          message.e("Supplied password is not valid."); 
          break;
        case 54: 
          message.e("ISO code not valid per ISO tables."); 
          break;
        case 55: 
          message.e("Transaction data not valid."); 
          break;
        case 56: 
          message.e("PAReq was incorrectly routed."); 
          break;
        case 57: 
          message.e("Serial Number cannot be located."); 
          break;
        case 98: 
          message.e("Transient system failure."); 
          break;
        case 99: 
          message.e("Permanent system failure."); 
          break;
        default: 
          message.e("Unknown error."); 
          break;
        }
        if(responseXml.dj(iReqDetailPath))
        {
          responseXml.dZ(iReqDetailPath);
          // An iReqDetail longer than 2048 characters gives 540 instead of the 542 that would
          // otherwise follow.
          if(dt(responseXml.dC()) > 2048)
          {
            return RaiseProtocolError(540, "iReqDetail in response has invalid format (Maximum length exceeded).", "IReq.iReqDetail");
          }
          if (dt(responseXml.dC()) > 0)
          {
            message.e("(");
            message.e(responseXml.dC());
            message.e(")");
          }
        }
        throw new EngineException(542, message.q());
      }
      if(responseXml.dj(iReqPath))
      {
        message.p("iReqCode is missing from response: ");
        if(responseXml.dj(iReqDetailPath))
        {
          responseXml.dZ(iReqDetailPath);
          if (dt(responseXml.dC()) > 0)
          {
            message.e("(");
            message.e(responseXml.dC());
            message.e(")");
          }
        }
        throw new EngineException(542, message.q());
      }
      return 0;
    }
    /// <summary>
    /// Scans the direct children of the message element, addressed by 1-based index up to the count
    /// from dX, looking for Extension elements. An Extension with no attributes gives 538, and one
    /// with a single attribute needs that attribute to be a non-empty id. With two or more
    /// attributes only the first two are read. Each must be named id or critical, the id must be
    /// non-empty, critical="true" gives 539, and a critical value other than "true" or "false"
    /// gives 513.
    /// </summary>
    private int CheckExtensions(string messageType) {
      int count = 0;
      string path = "/ThreeDSecure/Message/" + messageType + "/";
      if(!responseXml.dj(path)) 
        count = 0;
      else
      {
        responseXml.dZ(path);
        count = responseXml.dX();
      }
      for(int index = 1; index <= count; index++)
      {
        path = "/ThreeDSecure/Message/"+ messageType + "/[" + index + "]";
        responseXml.dZ(path);
        if (t(responseXml.@do(), "Extension") == 0)
        {
          if(responseXml.GetAttributeCount() == 0) return RaiseProtocolError(538, "Missing attribute in Extension field.", "Extension.id");
          if(responseXml.GetAttributeCount() == 1)
          {
            if(t(responseXml.GetAttributeName(0), "id") != 0)
              return RaiseProtocolError(513, "Invalid attribute in Extension field.", "Extension.id");
            if(dt(responseXml.GetAttributeValue(0)) == 0) 
              return RaiseProtocolError(513, "Missing id attribute in Extension field.", "Extension.id");
            return 0;
          }
          else
          {
            int criticalIndex = 0;
            int idIndex = 1;
            if(t(responseXml.GetAttributeName(0), "critical") != 0)
            {
              if(t(responseXml.GetAttributeName(0), "id") == 0) 
                idIndex = 0;
              else 
                return RaiseProtocolError(513, "Invalid attribute in Extension field.", "Extension.critical");
            }
            if(t(responseXml.GetAttributeName(1), "id") != 0)
            {
              if(t(responseXml.GetAttributeName(1), "critical") == 0)
                criticalIndex = 1;
              else
                return RaiseProtocolError(513, "Invalid attribute in Extension field.", "Extension.id");
            }
            if((dt(responseXml.GetAttributeValue(0)) == 0) && (dt(responseXml.GetAttributeValue(1)) == 0))
            {
              return RaiseProtocolError(513, "Missing id and critical attributes in Extension field.", "Extension.id, Extension.critical");
            }
            if(dt(responseXml.GetAttributeValue(idIndex)) == 0)
            {
              return RaiseProtocolError(513, "Missing id attribute in Extension field.", "Extension.id");
            }
            if(t(responseXml.GetAttributeValue(criticalIndex), "true") == 0)
            {
              return RaiseProtocolError(539, "Unsupported critical extension.", "Extension");
            }
            if(t(responseXml.GetAttributeValue(criticalIndex), "false") != 0)
            {
              return RaiseProtocolError(513, "Invalid critical attribute value in Extension field.", "Extension.critical");
            }
          }
        }
      }
      return 0;
    }
    /// <summary>
    /// Clears the request record, vendor code and response buffer before a new exchange; callers
    /// clear the other response fields themselves.
    /// </summary>
    public int ResetBuffers() {
      requestXml.X();
      iReqVendorCode.X();
      responseData.X();
      return 0;
    }
    /// <summary>
    /// Stores the transaction id used as xid. A 28-character value is stored and then passed
    /// through W(). Otherwise the value must be at most 20 characters, or 501 is thrown, and it is
    /// left-padded with spaces to 20: "ABC" becomes 17 spaces followed by "ABC", and an empty value
    /// becomes 20 spaces.
    /// </summary>
    public int SetTransactionId(string value) {
      if (dt(value) == 28)
      {
        transactionId.p(value);
        transactionId.W();
        return 0;
      }
      if (dt(value) > 20)
      {
        throw new EngineException(501, "Invalid length. TransactionId is 20 bytes.");
      }
      transactionId.X();
      for(int index = 0; index < 20 - dt(value); index++)
      {
        transactionId.I(' ');
      }
      return transactionId.e(value);
    }
    /// <summary>
    /// Checks the envelope shared by all responses: the root must be ThreeDSecure (else 536), a
    /// Message element must exist (else 538), and it must have a child named messageType (else 537,
    /// with the first child's name as detail). Message needs attributes (else 538), the first named
    /// id and with a value equal to MessageId(); otherwise 513.
    /// </summary>
    internal int ValidateMessageHeader(string messageType) {
      int code = 0;
      string path = "";
      TextBuilder message = new TextBuilder();
      responseXml.dZ("/");
      if (t(responseXml.@do(), "ThreeDSecure") != 0) return RaiseProtocolError(536, "Root element is not ThreeDSecure", responseXml.@do());
      if(responseXml.dj("/ThreeDSecure/Message"))
        responseXml.dZ("/ThreeDSecure/Message");
      else return RaiseProtocolError(538, "Message element missing in response.", "Message");
      path = "/ThreeDSecure/Message/" + messageType;
      if(responseXml.dj(path))
        responseXml.dZ(path);
      else
      {
        responseXml.dZ("/ThreeDSecure/Message/[1]");
        message.p(messageType);
        message.e(" element missing from response.");
        return RaiseProtocolError(537, message.q(), responseXml.@do());
      }
      responseXml.dZ("/ThreeDSecure/Message");
      if(responseXml.GetAttributeCount() == 0)
      {
        return RaiseProtocolError(538, "Missing data in response: id attribute of Message element.", "Message.id");
      }
      else
      {
        if(t(responseXml.GetAttributeName(0), "id") != 0) code = 513;
        if (t(responseXml.GetAttributeValue(0), MessageId()) != 0) code = 513;
        if(code != 0)
        {
          if (dt(responseXml.GetAttributeValue(0)) > 0)
          {
            ProtocolVersion(responseXml.GetAttributeValue(0));
          }
          return RaiseProtocolError(code, "Response Data Mismatch: MessageId", "Message.id");
        }
        else
        {
          // The version must be "1.0.2" or "1.0.1". "1.0.0" or anything starting with "0." counts
          // as too old (541), anything else such as "2.0" is a format error (513), and missing or
          // empty gives 538.
          path = "/ThreeDSecure/Message/" + messageType + "/version";
          if(responseXml.dj(path))
            responseXml.dZ(path);
          else return RaiseProtocolError(538, "Missing version number in response.", "version");
          if(dt(responseXml.dC()) == 0) return RaiseProtocolError(538, "Missing version number in response.", "version");
          if((t(responseXml.dC(), "1.0.2") != 0) && (t(responseXml.dC(), "1.0.1") != 0))
          {
            if ((t(responseXml.dC(), "1.0.0") == 0) || (M(responseXml.dC(), "0.", 2) == 0))
            {
              message.p("Incorrect version number in response: ");
              message.e(responseXml.dC());
              return RaiseProtocolError(541, message.q(), ProtocolVersion());
            }
            else
            {
              message.p("Incorrect version number in response: ");
              message.e(responseXml.dC());
              return RaiseProtocolError(513, message.q(), "version");
            }
          }
          else
          {
            RecurEnd(responseXml.dC());
            // The first child of Message must be CRRes, VERes, PARes or Error; any other name
            // gives 537.
            if(responseXml.dj("/ThreeDSecure/Message/[1]"))
              responseXml.dZ("/ThreeDSecure/Message/[1]");
            else return RaiseProtocolError(513, "Missing xml under Message tag.", "Message");
            if((t(responseXml.@do(), "CRRes") != 0) && (t(responseXml.@do(), "VERes") != 0) &&
              (t(responseXml.@do(), "PARes") != 0) && (t(responseXml.@do(), "Error") != 0))
            {
              message.p("Undefined message type: ");
              message.e(responseXml.@do());
              return RaiseProtocolError(537, message.q(), responseXml.@do());
            }
          }
        }
      }
      return 0;
    }
    /// <summary>
    /// Checks a 17-character timestamp of the form "DDDDDDDD DD:DD:DD": digits everywhere except a
    /// space at index 8 and colons at 11 and 14. Only character classes are checked, so "99999999
    /// 99:99:99" passes. Returns 538 for empty, 513 for any other error and 0 when valid.
    /// </summary>
    internal int ValidateTimestamp(string value) {
      int index = 0;
      if (dt(value) == 0)
      {
        return 538;
      }
      else  if(dt(value) != 17)
      {
        return 513;	
      }
      else
      {
        for(index = 0; index < dt(value); index++)
        {
          switch(value[index])
          {
          case '0': 
          case '1': 
          case '2': 
          case '3': 
          case '4': 
          case '5': 
          case '6': 
          case '7': 
          case '8': 
          case '9': 
            if((index == 8) || (index == 11) || (index == 14))
              return 513;
            break;
          case ' ': 
            if(index != 8)
              return 513;
            break;
          case ':': 
            if((index != 11) && (index != 14))
              return 513;
            break;
          default: 
            return 513;
          }
        }
      }
      return 0;
    }
    /// <summary>
    /// Accepts only A–Z, a–z, 0–9, '+' and '/', plus '=' in the last two positions; an empty string
    /// returns true. Overall length is not checked here.
    /// </summary>
    internal bool IsBase64(string value) {
      TextBuilder text = new TextBuilder();
      text.p(value);
      for(int index = 0; index < text.C(); index++)
      {
        if((text.lC(index) < 'A' || text.lC(index) > 'Z') &&
          (text.lC(index) < 'a' || text.lC(index) > 'z') &&
          (text.lC(index) < '0' || text.lC(index) > '9') &&
          (text.lC(index) != '+') && (text.lC(index) != '/') && !(text.lC(index) == '=' && index > (text.C() - 3)))
        {
          return false;
        }
      }
      return true;
    }
    /// <summary>
    /// Returns the length HashBuilder reports after W() processes the text, or -1 when that throws;
    /// ParsePaRes requires 20 for a CAVV.
    /// </summary>
    internal int GetByteLength(string value) {
      HashBuilder decoder = new HashBuilder();
      try {
        decoder.p(value);
        decoder.W();
      } catch(Exception) {
        return -1;
      }
      return decoder.C();
    }

    /// <summary>
    /// True when every character is '0' to '9'. An empty string counts as numeric, so callers must
    /// check length separately, as ParseCrRes does.
    /// </summary>
    public bool IsNumeric(string value) {
      TextBuilder text = new TextBuilder();
      text.p(value);
      int index = 0;
      while (index < text.C())
      {
        if(text.lC(index) < '0' || text.lC(index) > '9') return false;
        index++;
      }
      return true;
    }

    /// <summary>
    /// Replaces the buffer's text with its encrypted form: a MessageEncryptor set up through Z with
    /// v() processes the text, a new XmlSigner transforms that result, and the bytes become the
    /// buffer's new content. DecryptBuffer reverses these steps.
    /// </summary>
    internal int EncryptBuffer(TextBuilder buffer) 
    {
      signer = new XmlSigner(this.EventSink, zg);
      signer.df(XmlSigner.l);
      MessageEncryptor encryptor = new MessageEncryptor();
      encryptor.Z(v());
      byte[] encrypted = signer.dW(encryptor.lh(buffer.q()));
      buffer.X();
      buffer.A(encrypted, encrypted.Length);
      return 0;
    }

    internal int DecryptBuffer(TextBuilder buffer) 
    {
      buffer.W();
      signer = new XmlSigner(this.EventSink, zg);
      signer.df(XmlSigner.l);
      MessageEncryptor encryptor = new MessageEncryptor();
      encryptor.I(v());
      byte[] decrypted = signer.dy(buffer.A());
      buffer.X();
      buffer.p(encryptor.ld(decrypted));
      return 0;
    }
    private void Prepare() {
    }

    /// <summary>
    /// Converts the string to bytes with ByteArrayCopier.lf and hands them to the base-class hG.
    /// </summary>
    private void SendBytes(string data, int length) {
      hG(ByteArrayCopier.lf(data));
    }

    /// <summary>
    /// Each event helper below does nothing when EventSink is null.
    /// </summary>
    internal void FireDataIn(byte[] data) {
      if (this.EventSink != null) this.EventSink.FireDataPacketIn(data);
    }

    internal void FireDataOut(byte[] data) {
      if (this.EventSink != null) this.EventSink.FireDataPacketOut(data);
    }

    /// <summary>
    /// Reports a whole logged message as a data packet, so listeners receive logged messages
    /// through the same events as raw traffic.
    /// </summary>
    internal void LogIncoming(string data, int length) {
      if (this.EventSink != null) this.EventSink.FireDataPacketIn(ByteArrayCopier.lf(data));
    }

    internal void LogOutgoing(string data, int length) {
      if (this.EventSink != null) this.EventSink.FireDataPacketOut(ByteArrayCopier.lf(data));
    }
    /// <summary>
    /// Forwards a card range and its action to the event sink, when one is set.
    /// </summary>
    internal void FireCardRange(string begin, string end, string action) {
      if (this.EventSink != null) this.EventSink.FireCardRange(begin, end, action);
    }

    /// <summary>
    /// Checks the PARes signature in responseXml against the loaded certificates, and
    /// SignatureVerifier also fills responseBytes. Failures arrive as EngineException messages that
    /// ParsePaRes matches by their text, so those texts must stay in step.
    /// </summary>
    internal int VerifySignature() {
      SignatureVerifier.o(responseXml, certificates, ref responseBytes, ignoreCertExpiration, useResponseCaChain);
      return 0;
    }
    
    /// <summary>
    /// Handles named options by checking each name with request.p. On a match, X() true means a
    /// read and returns the current value; otherwise the value carried by the request is stored and
    /// "" is returned. Booleans read as "True" or "False", except EscapeFields, which reads as "On"
    /// or "Off". Firewall options go to FirewallSettings, iReqCode is read-only, and unmatched
    /// names go to the base class.
    /// </summary>
    protected internal override string GetOption(PropertyRequest request) {
      bool flag = !request.p("IgnoreCertExpiration");
      if (!flag)
      {
        flag = !request.X();
        if (!flag) return (ignoreCertExpiration ? "True" : "False");
        else ignoreCertExpiration = (request.f());
        return "";
      }
      else
      {
        flag = !request.p("UseResponseCAChain");
        if (!flag)
        {
          flag = !request.X();
          if (!flag) return (useResponseCaChain ? "True" : "False");
          else useResponseCaChain = (request.f());
          return "";
        }
        else
        {
          flag = !request.p("FirewallAutoDetect");
          if (!flag)
          {
            flag = !request.X();
            if (!flag) return (FirewallSettings.ld()? "True" : "False");
            else FirewallSettings.lo(request.f());
            return "";
          }
          else
          {
            flag = !request.p("FirewallHost");
            if (!flag)
            {
              flag = !request.X();
              if (!flag) return FirewallSettings.j();
              else FirewallSettings.lh(request.v());
              return "";
            }
            else
            {
              flag = !request.p("FirewallPort");
              if (!flag)
              {
                flag = !request.X();
                if (!flag) return "" + FirewallSettings.Z();
                else FirewallSettings.ln(request.t());
                return "";
              }
              else
              {
                flag = !request.p("FirewallType");
                if (!flag)
                {
                  flag = !request.X();
                  if (!flag) return "" + FirewallSettings.lK(); 
                  else FirewallSettings.ls(request.t());
                  return "";
                }
                else
                {
                  flag = !request.p("FirewallUser");
                  if (!flag)
                  {
                    flag = !request.X();
                    if (!flag) return FirewallSettings.ll();
                    else FirewallSettings.lb(request.v());
                    return "";
                  }
                  else
                  {
                    flag = !request.p("FirewallPassword");
                    if (!flag)
                    {
                      flag = !request.X();
                      if (!flag) return FirewallSettings.I();
                      else FirewallSettings.lG(request.v());
                      return "";
                    }
                    else
                    {
                      flag = !request.p("EscapeFields");
                      if (!flag)
                      {
                        flag = !request.X();
                        if (!flag) return (escapeFields ? "On" : "Off");
                        else escapeFields = (request.f());
                        return "";
                      }
                      else
                      {
                        flag = !request.p("IgnoreInvalidCAVVAlgorithms");
                        if (!flag)
                        {
                          flag = !request.X();
                          if (!flag) return (ignoreInvalidCavvAlgorithms ? "True" : "False");
                          else ignoreInvalidCavvAlgorithms = (request.f());
                          return "";
                        }
                        else
                        {
                          flag = !request.p("IgnoreLeadingZeros");
                          if (!flag)
                          {
                            flag = !request.X();
                            if (!flag) return (ignoreLeadingZeros ? "True" : "False");
                            else ignoreLeadingZeros = (request.f());
                            return "";
                          }
                          else
                          {
                            flag = !request.p("PreserveWhitespace");
                            if (!flag)
                            {
                              flag = !request.X();
                              if (!flag) return (preserveWhitespace ? "True" : "False");
                              else preserveWhitespace = (request.f());
                              return "";
                            }
                            else
                            {
                              flag = !request.p("iReqCode");
                              if (!flag)
                              {
                                return iReqCode.q();
                              }
                              else return base.GetOption(request);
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
        }
      }
    }
  }
}
