/*
 * Builds, submits and parses check and ACH payment requests for one of many gateway codes, keeping
 * transaction, bank account, customer and per-gateway settings between calls. Callers fill fields
 * through the setters or RenderField's named settings, then call SubmitSale, AddRequestPair or
 * SubmitVoid, which fix the transaction type at 0, 1 or 2 and run ProcessTransaction.
 * ProcessTransaction validates, clears the previous reply state, saves the base endpoint value and
 * payment type, and switches on the gateway code to one Process method. That method writes
 * GetFieldValue's 34 indexed values under RequestFields names, calls SendFormRequest or
 * SendRawRequest, and parses responseData.hW() into responseData through OnFieldParsed and
 * UpdateApproval. The saved values are put back, and the stored reference cleared, whether that
 * method returns or throws; many accessors read a field other than their name suggests, so trace
 * each one to its field.
 */
namespace PaymentGateway
{
    /// <summary>
    /// RequestFields, ResponseFields, TransactionTypes, BoolFormats, requestKeys, rawRequest and
    /// the short-named helpers are not declared in this class; a call written as base.Name reaches
    /// the base class's member, not the same-named accessor below, which reads a field of this
    /// class.
    /// </summary>
    internal sealed class PaymentGatewayClient : GatewayProfile
    {
        /// <summary>
        /// Set only when the owner passed to the constructor implements IEcheckComponent; while it
        /// is null, FireError discards every error.
        /// </summary>
        private IEcheckComponent component;
        /// <summary>
        /// Payment type, kept within 0 to 7 by SetPaymentType and read through GetMerchantAlias.
        /// ProcessTransaction replaces it for credits (transaction type 1) and puts the saved value
        /// back afterwards, and GetFieldValue(31) uses it as an index into EntryClasses.
        /// </summary>
        private int paymentType;
        /// <summary>
        /// Read through GetRequestPairs; GetFieldValue(33) picks BoolValues entry 1 when this is
        /// true and entry 0 when it is false.
        /// </summary>
        private bool testMode;
        /// <summary>
        /// Read through GetUseGatewayId and the CheckRoutingNumber setting; when true,
        /// ValidateRequest runs ValidateCheckDigit on the bank account's GetOwner value before any
        /// request data is built.
        /// </summary>
        private bool checkRoutingNumber;
        /// <summary>
        /// Read through GetUseCustomFlag and the CyberSourceXMLEscape setting; when true,
        /// ProcessCyberSource writes each pair value with AppendEscaped instead of e.
        /// </summary>
        private bool cyberSourceXmlEscape;
        /// <summary>
        /// Read through GetUseMerchantFlag and the GoEMerchantUseGatewayId setting; when true,
        /// ProcessGoEMerchant writes field 1 under the key "gateway_id" instead of its
        /// RequestFields name.
        /// </summary>
        private bool useGatewayId;
        /// <summary>
        /// True only while RenderField runs a PayFlowProInquiry; ProcessPayFlowPro then builds an
        /// inquiry with TRXTYPE "I" instead of a check request.
        /// </summary>
        private bool payFlowProInquiry;
        /// <summary>
        /// Kept at 0, 1 or 2 by SetTransactionType; SubmitSale, AddRequestPair and SubmitVoid set
        /// 0, 1 and 2, and each Process method branches on it.
        /// </summary>
        private int transactionType;
        /// <summary>
        /// SetAccountInfo may replace this with null; GetFieldValue recreates an empty instance
        /// when it finds null.
        /// </summary>
        private BankAccount bankAccount = new BankAccount();
        /// <summary>
        /// SetCardInfo may replace this with null; GetFieldValue recreates an empty instance in
        /// that case.
        /// </summary>
        private Customer customer = new Customer();
        /// <summary>
        /// Receives parsed reply values through OnFieldParsed's index map and carries the approval
        /// flag from UpdateApproval; ProcessTransaction calls Reset on it before each dispatch so
        /// no earlier reply survives into the next one.
        /// </summary>
        private CustomerDataFields responseData = new CustomerDataFields();
        /// <summary>
        /// Read by GetGatewayCode and sent as field 32.
        /// </summary>
        private TextBuilder checkNumber = new TextBuilder();
        private TextBuilder companyName = new TextBuilder();
        /// <summary>
        /// Reference of an earlier transaction: FindRequestValue writes it, GetAuthorisationCode
        /// reads it as field 30, and ProcessTransaction clears it after every run, so
        /// AddRequestPair and SubmitVoid supply it again on each call.
        /// </summary>
        private TextBuilder referenceId = new TextBuilder();
        /// <summary>
        /// Written by FindNameOnCard and read back by GetFieldCount as field 29; ProcessJetPay
        /// requires it to be non-blank.
        /// </summary>
        private TextBuilder invoiceNumber = new TextBuilder();
        /// <summary>
        /// GetFieldValue indices 8, 9, 10 and 11 read this field and the next three through
        /// GetCurrencyCode, GetCurrencyExponent, GetHashSecret and GetTerminalId.
        /// </summary>
        private TextBuilder licenseNumber = new TextBuilder();
        private TextBuilder licenseState = new TextBuilder();
        private TextBuilder dateOfBirth = new TextBuilder();
        private TextBuilder taxId = new TextBuilder();
        /// <summary>
        /// Amount text: FindTerminalId writes it, GetEncodedResponse reads it as field 26, and
        /// ValidateRequest checks its decimal point against BoolFormats entry 0.
        /// </summary>
        private TextBuilder transactionAmount = new TextBuilder();
        /// <summary>
        /// Written by TryGetResponseValue and read by RebuildRequestPairs as field 28; ProcessLitle
        /// requires it to be non-blank.
        /// </summary>
        private TextBuilder transactionDesc = new TextBuilder();
        /// <summary>
        /// Written by GetResponseValue(string) and read by GetTransactionId as field 27;
        /// ProcessTransaction may clear it, and ProcessQbms and ProcessSterling require it.
        /// </summary>
        private TextBuilder transactionId = new TextBuilder();
        private TextBuilder convenienceFee = new TextBuilder();
        private TextBuilder merchantCode = new TextBuilder();
        private TextBuilder heartlandStoreId = new TextBuilder();
        private TextBuilder merchantPartnersLast4Digits = new TextBuilder();
        private TextBuilder merchantPartnersProfileId = new TextBuilder();
        private TextBuilder netbanxAccountNumber = new TextBuilder();
        /// <summary>
        /// ResetState restores "1"; ProcessNetBilling appends it after "/Version:" when the value
        /// it checks carries no version tag.
        /// </summary>
        private TextBuilder netBillingVersion = new TextBuilder();
        private TextBuilder orbitalConnectionPassword = new TextBuilder();
        private TextBuilder orbitalConnectionUsername = new TextBuilder();
        /// <summary>
        /// ResetState sets "EMPTY" here directly, bypassing the setter, so the override indicator
        /// stays blank after a reset.
        /// </summary>
        private TextBuilder orbitalProfileFromOrderInd = new TextBuilder();
        private TextBuilder orbitalProfileOrderOverrideInd = new TextBuilder();
        private TextBuilder payDirectConvenienceFee = new TextBuilder();
        /// <summary>
        /// When this and payDirectConvenienceFee are both empty, ProcessPayDirect fills them from
        /// the transaction amount and "0.00".
        /// </summary>
        private TextBuilder payDirectMerchantAmount = new TextBuilder();
        private TextBuilder payDirectSettleMerchantCode = new TextBuilder();



        /// <summary>
        /// Sets isInitialized, keeps the owner as component when it implements IEcheckComponent,
        /// then runs ResetState so every field holds its default; an EngineException raised by
        /// ResetState is swallowed so construction still completes.
        /// </summary>
        public PaymentGatewayClient(object owner, object context)
            : base(owner, context)
        {
            isInitialized = true;
            if (owner is IEcheckComponent)
                this.component = (IEcheckComponent)owner;

            try
            {
                ResetState();
            }
            catch (EngineException)
            {
            }
        }



        /// <summary>
        /// Forwards the error to the owning component; without an IEcheckComponent owner the call
        /// has no effect.
        /// </summary>
        public override void FireError(int code, string description)
        {
            if (this.component != null) this.component.FireError(code, description);
        }

#region Properties
        /// <summary>
        /// Many accessors here read a field other than the one their name suggests: GetGatewayCode
        /// returns checkNumber, GetNameOnCard returns companyName, GetAuthorisationCode returns
        /// referenceId and GetFieldCount returns invoiceNumber. GetFieldValue and the Process
        /// methods are written against these exact pairings, so check the returned field before
        /// reusing one.
        /// </summary>
        public string GetGatewayCode()
        {
            return this.checkNumber.q();
        }
        public string GetNameOnCard()
        {
            return this.companyName.q();
        }
        public string GetAuthorisationCode()
        {
            return this.referenceId.q();
        }
        /// <summary>
        /// Returns the base gatewayCode that ProcessTransaction switches on; 0 means no gateway is
        /// chosen and makes ProcessTransaction throw 510.
        /// </summary>
        public int GetCardType()
        {
            return gatewayCode;
        }
        public string GetFieldCount()
        {
            return this.invoiceNumber.q();
        }
        public string GetCurrencyCode()
        {
            return this.licenseNumber.q();
        }
        public string GetCurrencyExponent()
        {
            return this.licenseState.q();
        }
        public string GetHashSecret()
        {
            return this.dateOfBirth.q();
        }
        /// <summary>
        /// Returns paymentType; ProcessHeartland, ProcessNetbanx and ProcessFixedWidthGateway test
        /// it, and GetFieldValue(31) uses it as an EntryClasses index.
        /// </summary>
        public int GetMerchantAlias()
        {
            return this.paymentType;
        }
        public string GetTerminalId()
        {
            return this.taxId.q();
        }
        /// <summary>
        /// Returns testMode, which GetFieldValue(33) turns into a BoolValues entry.
        /// </summary>
        public bool GetRequestPairs()
        {
            return this.testMode;
        }
        /// <summary>
        /// Returns the amount held in transactionAmount; several Process methods leave their amount
        /// elements out when it is blank.
        /// </summary>
        public string GetEncodedResponse()
        {
            return this.transactionAmount.q();
        }
        public string RebuildRequestPairs()
        {
            return this.transactionDesc.q();
        }
        public string GetTransactionId()
        {
            return this.transactionId.q();
        }
        /// <summary>
        /// Returns checkRoutingNumber, the flag that makes ValidateRequest run ValidateCheckDigit.
        /// </summary>
        public bool GetUseGatewayId()
        {
            return this.checkRoutingNumber;
        }
        public string GetConvenienceFee()
        {
            return this.convenienceFee.q();
        }
        public string GetMerchantCode()
        {
            return this.merchantCode.q();
        }
        /// <summary>
        /// Returns cyberSourceXmlEscape; GetUseMerchantFlag below likewise returns useGatewayId.
        /// </summary>
        public bool GetUseCustomFlag()
        {
            return this.cyberSourceXmlEscape;
        }
        public string GetHeartlandStoreId()
        {
            return this.heartlandStoreId.q();
        }
        public bool GetUseMerchantFlag()
        {
            return this.useGatewayId;
        }
        public string GetMerchantPartnersLast4Digits()
        {
            return this.merchantPartnersLast4Digits.q();
        }
        public string GetMerchantPartnersProfileId()
        {
            return this.merchantPartnersProfileId.q();
        }
        public string GetNetbanxAccountNumber()
        {
            return this.netbanxAccountNumber.q();
        }
        public string GetNetBillingVersion()
        {
            return this.netBillingVersion.q();
        }
        public string GetOrbitalConnectionPassword()
        {
            return this.orbitalConnectionPassword.q();
        }
        public string GetOrbitalConnectionUsername()
        {
            return this.orbitalConnectionUsername.q();
        }
        public string GetOrbitalCustomerProfileFromOrderInd()
        {
            return this.orbitalProfileFromOrderInd.q();
        }
        public string GetOrbitalCustomerProfileOrderOverrideInd()
        {
            return this.orbitalProfileOrderOverrideInd.q();
        }
        public string GetPayDirectConvenienceFee()
        {
            return this.payDirectConvenienceFee.q();
        }
        public string GetPayDirectMerchantAmount()
        {
            return this.payDirectMerchantAmount.q();
        }
        public string GetPayDirectSettleMerchantCode()
        {
            return this.payDirectSettleMerchantCode.q();
        }
        /// <summary>
        /// Returns the held instance itself, so changes made through the result affect the next
        /// request; GetCardInfo and GetResponseValues behave the same way.
        /// </summary>
        public BankAccount GetAccountInfo()
        {
            return this.bankAccount;
        }
        public Customer GetCardInfo()
        {
            return this.customer;
        }
        public CustomerDataFields GetResponseValues()
        {
            return this.responseData;
        }
        public int GetTransactionType()
        {
            return this.transactionType;
        }



        /// <summary>
        /// Passes the code to GetRequestKey and returns its result without storing anything in this
        /// class; ResetState calls it with 0.
        /// </summary>
        public override int SetGatewayCode(int code)
        {
            return GetRequestKey(code);
        }

        public int SetCheckNumber(string value)
        {
            return this.checkNumber.Set(value);
        }



        public int SetCompanyName(string value)
        {
            return this.companyName.Set(value);
        }



        /// <summary>
        /// Stores the reference read back as field 30 by GetAuthorisationCode; AddRequestPair and
        /// SubmitVoid call it before ProcessTransaction, which clears it again when it finishes.
        /// </summary>
        public int FindRequestValue(string value)
        {
            return this.referenceId.Set(value);
        }



        /// <summary>
        /// Stores invoiceNumber, read back by GetFieldCount; the Find setters that follow likewise
        /// each store one of the fields that GetFieldValue reads by index.
        /// </summary>
        public int FindNameOnCard(string value)
        {
            return this.invoiceNumber.Set(value);
        }



        public int FindAuthCode(string value)
        {
            return this.licenseNumber.Set(value);
        }



        public int FindCardType(string value)
        {
            return this.licenseState.Set(value);
        }



        public int FindCurrencyCode(string value)
        {
            return this.dateOfBirth.Set(value);
        }



        /// <summary>
        /// Accepts 0 to 7; 8 or a negative value throws 503 and leaves the stored type unchanged.
        /// </summary>
        public int SetPaymentType(int value)
        {
            if (value < 0 || value >= 8)
                throw new EngineException(503, "Invalid Payment Type (Please see help file for valid values).");

            this.paymentType = value;
            return 0;
        }



        public int FindHashSecret(string value)
        {
            return this.taxId.Set(value);
        }



        /// <summary>
        /// Turning test mode on is allowed only when RequestFields entry 33 is not e-matched to
        /// "NULL" and BoolValues is not empty, the same conditions GetFieldValue(33) needs to yield
        /// a value; otherwise it throws 511. Turning it off is always accepted.
        /// </summary>
        public int SetTestMode(bool value)
        {
            if (value && !(this.e(RequestFields.Get(33), "NULL") != 0 && BoolValues.Count() != 0))
                throw new EngineException(511, "This gateway does not support TestMode.");

            this.testMode = value;
            return 0;
        }



        public int FindTerminalId(string value)
        {
            return this.transactionAmount.Set(value);
        }



        public int TryGetResponseValue(string value)
        {
            return this.transactionDesc.Set(value);
        }



        /// <summary>
        /// Stores transactionId, read back by GetTransactionId as field 27; ProcessTransaction and
        /// RenderField's PayFlowProInquiry also write it through this method.
        /// </summary>
        public int GetResponseValue(string value)
        {
            return this.transactionId.Set(value);
        }



        /// <summary>
        /// Stores checkRoutingNumber, the flag read back by GetUseGatewayId.
        /// </summary>
        public int SetUseGatewayId(bool value)
        {
            this.checkRoutingNumber = value;
            return 0;
        }



        public int SetConvenienceFee(string value)
        {
            return this.convenienceFee.Set(value);
        }



        public int SetMerchantCode(string value)
        {
            return this.merchantCode.Set(value);
        }



        public int SetUseCustomFlag(bool value)
        {
            this.cyberSourceXmlEscape = value;
            return 0;
        }



        public int SetHeartlandStoreId(string value)
        {
            return this.heartlandStoreId.Set(value);
        }



        public int SetUseMerchantFlag(bool value)
        {
            this.useGatewayId = value;
            return 0;
        }



        public int SetMerchantPartnersLast4Digits(string value)
        {
            return this.merchantPartnersLast4Digits.Set(value);
        }



        public int SetMerchantPartnersProfileId(string value)
        {
            return this.merchantPartnersProfileId.Set(value);
        }



        public int SetNetbanxAccountNumber(string value)
        {
            return this.netbanxAccountNumber.Set(value);
        }



        public int SetNetBillingVersion(string value)
        {
            return this.netBillingVersion.Set(value);
        }



        public int SetOrbitalConnectionPassword(string value)
        {
            return this.orbitalConnectionPassword.Set(value);
        }



        public int SetOrbitalConnectionUsername(string value)
        {
            return this.orbitalConnectionUsername.Set(value);
        }



        /// <summary>
        /// A non-blank indicator also sets the override indicator to "NO", and a blank one clears
        /// it, so a custom override must be set after this call. The indicator itself is stored
        /// last.
        /// </summary>
        public int SetOrbitalCustomerProfileFromOrderInd(string value)
        {
            if (dt(value) > 0)
                SetOrbitalCustomerProfileOrderOverrideInd("NO");
            else
                SetOrbitalCustomerProfileOrderOverrideInd("");

            return this.orbitalProfileFromOrderInd.Set(value);
        }



        public int SetOrbitalCustomerProfileOrderOverrideInd(string value)
        {
            return this.orbitalProfileOrderOverrideInd.Set(value);
        }



        public int SetPayDirectConvenienceFee(string value)
        {
            return this.payDirectConvenienceFee.Set(value);
        }



        public int SetPayDirectMerchantAmount(string value)
        {
            return this.payDirectMerchantAmount.Set(value);
        }



        public int SetPayDirectSettleMerchantCode(string value)
        {
            return this.payDirectSettleMerchantCode.Set(value);
        }



        /// <summary>
        /// Stores the reference as given; a null is replaced by an empty BankAccount the next time
        /// GetFieldValue runs.
        /// </summary>
        public void SetAccountInfo(BankAccount value)
        {
            this.bankAccount = value;
        }



        public void SetCardInfo(Customer value)
        {
            this.customer = value;
        }

        /// <summary>
        /// Accepts 0, 1 or 2; any other value throws 503 and leaves the stored type unchanged.
        /// </summary>
        public int SetTransactionType(int value)
        {
            if (value < 0 || value >= 3)
                throw new EngineException(503, "Invalid Transaction Type (Please see help file for valid values).");

            this.transactionType = value;
            return 0;
        }

#endregion
        /// <summary>
        /// Calls the base reset first, then returns every field of this class to its default: empty
        /// text, false flags, type 0, NetBillingVersion "1" and OrbitalCustomerProfileFromOrderInd
        /// "EMPTY". The bank account, customer and response objects have Reset called on them
        /// rather than being replaced.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();

            this.bankAccount.Reset();
            this.customer.Reset();
            this.responseData.Reset();
            this.checkNumber.X();
            this.companyName.X();
            this.referenceId.X();
            // Calls SetGatewayCode(0), which returns GetRequestKey(0); the result is not kept.
            SetGatewayCode(0);
            this.invoiceNumber.X();
            this.licenseNumber.X();
            this.licenseState.X();
            this.dateOfBirth.X();
            this.paymentType = 0;
            this.taxId.X();
            this.testMode = false;
            this.transactionAmount.X();
            this.transactionDesc.X();
            this.transactionId.X();
            this.checkRoutingNumber = false;
            this.convenienceFee.X();
            this.merchantCode.X();
            this.cyberSourceXmlEscape = false;
            this.heartlandStoreId.X();
            this.useGatewayId = false;
            this.merchantPartnersLast4Digits.X();
            this.merchantPartnersProfileId.X();
            this.netbanxAccountNumber.X();
            this.netBillingVersion.Set("1");
            this.orbitalConnectionPassword.X();
            this.orbitalConnectionUsername.X();
            this.orbitalProfileFromOrderInd.Set("EMPTY");
            this.orbitalProfileOrderOverrideInd.X();
            this.payDirectConvenienceFee.X();
            this.payDirectMerchantAmount.X();
            this.payDirectSettleMerchantCode.X();
            // Cleared here as well as in RenderField's finally block.
            this.payFlowProInquiry = false;
        }


#region Property Setting Methods

        /// <summary>
        /// Handles the named settings of this class. Each block is chosen by request.p with a
        /// setting name; when request.X() is true the current value is returned, with flags as
        /// "True" or "False", otherwise the value from request.u(), or request.f() for flags, is
        /// stored and an empty string returned.
        /// </summary>
        protected internal override string RenderField(PropertyRequest request)
        {
            // CheckRoutingNumber maps to checkRoutingNumber through GetUseGatewayId and
            // SetUseGatewayId.
            if (request.p("CheckRoutingNumber"))
            {
                if (request.X())
                    return GetUseGatewayId() ? "True" : "False";

                SetUseGatewayId(request.f());

                return "";
            }

            if (request.p("ConvenienceFee"))
            {
                if (request.X())
                    return GetConvenienceFee();

                SetConvenienceFee(request.u());

                return "";
            }

            if (request.p("MerchantCode"))
            {
                if (request.X())
                    return this.GetMerchantCode();

                this.SetMerchantCode(request.u());

                return "";
            }

            // CyberSourceXMLEscape maps to cyberSourceXmlEscape through GetUseCustomFlag and
            // SetUseCustomFlag.
            if (request.p("CyberSourceXMLEscape"))
            {
                if (request.X())
                    return this.GetUseCustomFlag() ? "True" : "False";

                SetUseCustomFlag(request.f());

                return "";
            }

            if (request.p("HeartlandStoreId"))
            {
                if (request.X())
                    return this.GetHeartlandStoreId();

                this.SetHeartlandStoreId(request.u());

                return "";
            }

            // GoEMerchantUseGatewayId maps to useGatewayId through GetUseMerchantFlag and
            // SetUseMerchantFlag.
            if (request.p("GoEMerchantUseGatewayId"))
            {
                if (request.X())
                    return this.GetUseMerchantFlag() ? "True" : "False";

                SetUseMerchantFlag(request.f());

                return "";
            }

            if (request.p("MerchantPartnersLast4Digits"))
            {
                if (request.X())
                    return this.GetMerchantPartnersLast4Digits();

                this.SetMerchantPartnersLast4Digits(request.u());

                return "";
            }

            if (request.p("MerchantPartnersProfileId"))
            {
                if (request.X())
                    return this.GetMerchantPartnersProfileId();

                this.SetMerchantPartnersProfileId(request.u());

                return "";
            }

            if (request.p("NetbanxAccountNumber"))
            {
                if (request.X())
                    return this.GetNetbanxAccountNumber();

                this.SetNetbanxAccountNumber(request.u());

                return "";
            }
            if (request.p("NetBillingVersion"))
            {
                if (request.X())
                    return this.GetNetBillingVersion();

                this.SetNetBillingVersion(request.u());

                return "";
            }
            if (request.p("OrbitalConnectionPassword"))
            {
                if (request.X())
                    return this.GetOrbitalConnectionPassword();

                this.SetOrbitalConnectionPassword(request.u());

                return "";
            }

            if (request.p("OrbitalConnectionUsername"))
            {
                if (request.X())
                    return this.GetOrbitalConnectionUsername();

                this.SetOrbitalConnectionUsername(request.u());

                return "";
            }
            if (request.p("OrbitalCustomerProfileFromOrderInd"))
            {
                if (request.X())
                    return this.GetOrbitalCustomerProfileFromOrderInd();

                // Goes through the setter, so storing this also sets or clears
                // OrbitalCustomerProfileOrderOverrideInd; set that setting afterwards to keep a
                // custom value.
                SetOrbitalCustomerProfileFromOrderInd(request.u());

                return "";
            }
            if (request.p("OrbitalCustomerProfileOrderOverrideInd"))
            {
                if (request.X())
                    return this.GetOrbitalCustomerProfileOrderOverrideInd();

                SetOrbitalCustomerProfileOrderOverrideInd(request.u());

                return "";
            }
            if (request.p("PayDirectConvenienceFee"))
            {
                if (request.X())
                    return this.GetPayDirectConvenienceFee();

                this.SetPayDirectConvenienceFee(request.u());

                return "";
            }
            if (request.p("PayDirectMerchantAmount"))
            {
                if (request.X())
                    return this.GetPayDirectMerchantAmount();

                this.SetPayDirectMerchantAmount(request.u());

                return "";
            }

            if (request.p("PayDirectSettleMerchantCode"))
            {
                if (request.X())
                    return this.GetPayDirectSettleMerchantCode();

                SetPayDirectSettleMerchantCode(request.u());

                return "";
            }

            // PayFlowProInquiry runs a whole transaction instead of storing a value, and returns
            // an empty string whether request.X() is true or not.
            if (request.p("PayFlowProInquiry"))
            {
                // Gateway code 6 is the one ProcessTransaction sends to ProcessPayFlowPro; any
                // other code throws 593 before the flag is touched.
                if (GetCardType() != 6)
                    throw new EngineException(593, "The PayFlowProInquiry configuration setting is only available for the PayFlowPro gateway.");

                try
                {
                    payFlowProInquiry = true;
                    // When request.X() is false and request.u() is non-blank, that value is stored
                    // as the transaction id, which ProcessPayFlowPro sends in its request-id
                    // header.
                    if (!request.X() && dt(request.u()) > 0)
                    {
                        GetResponseValue(request.u());
                    }
                    ProcessTransaction();
                }
                finally
                {
                    // Runs even when ProcessTransaction throws, so the next transaction is built
                    // as a normal check request.
                    payFlowProInquiry = false;
                }

                return "";
            }

            // Names not handled above fall through to the base class.
            return base.RenderField(request);
        }


#endregion



#region Methods
        /// <summary>
        /// Creates requestPairs on first use and empties it on later calls, then returns
        /// GetRequestKey for the current gateway code.
        /// </summary>
        public int ResetSpecialFields()
        {
            if (requestPairs == null)
                requestPairs = new BundleList();
            else
                requestPairs.Clear();

            return GetRequestKey(gatewayCode);
        }

        /// <summary>
        /// Always returns 0; failures surface only as an EngineException from SetTransactionType or
        /// ProcessTransaction.
        /// </summary>
        public int SubmitSale()
        {
            int retVal = 0;

            SetTransactionType(0);
            ProcessTransaction();

            return retVal;
        }

        /// <summary>
        /// Runs a transaction of type 1 with the given reference, stored through FindRequestValue
        /// as field 30, and amount, stored through FindTerminalId as field 26. The amount stays
        /// stored after the call; ProcessTransaction clears the reference.
        /// </summary>
        public int AddRequestPair(string reference, string amount)
        {
            int retVal = 0;

            SetTransactionType(1);
            FindRequestValue(reference);
            FindTerminalId(amount);
            ProcessTransaction();

            return retVal;
        }

        /// <summary>
        /// Runs a transaction of type 2 with the given reference; the stored amount is left as it
        /// was, though ProcessAsmxGateway and ProcessAdyen clear it for voids.
        /// </summary>
        public int SubmitVoid(string reference)
        {
            int retVal = 0;

            SetTransactionType(2);
            FindRequestValue(reference);
            ProcessTransaction();

            return retVal;
        }


        /// <summary>
        /// Throws 593 for a type outside TransactionTypes or one whose entry e-matches "NULL", so
        /// placing "NULL" at a type's index in TransactionTypes turns that type off.
        /// </summary>
        protected internal void ValidateTransactionType(int type)
        {
            TextBuilder message = new TextBuilder();
            message.Set("Invalid transaction type for this gateway.");

            if (type < 0 || type >= TransactionTypes.Count())
                throw new EngineException(593, message.q());

            if (e(TransactionTypes.Get(type), "NULL") == 0)
                throw new EngineException(593, message.q());
        }


        /// <summary>
        /// Picks one half of BoolFormats entry 1, or of "True/False" when that entry e-matches
        /// "NULL": the part before the first "/" for true, the part after it for false. An entry
        /// "Y/N" gives "Y" for true and "N" for false; an entry with no "/" throws 508.
        /// </summary>
        private string GetBoolValue(bool value)
        {
            TextBuilder TrueFalseValues = new TextBuilder();
            int iDivider;
            if (e(BoolFormats.Get(1), "NULL") == 0)
            {
                TrueFalseValues.Set("True/False");
            }
            else
            {
                TrueFalseValues.Set(BoolFormats.Get(1));
            }

            iDivider = TrueFalseValues.IndexOf("/");

            if (iDivider < 0)
            {
                throw new EngineException(508,
                    "Invalid True/False values specified for Level2 data.");
            }

            if (value)
            {
                TrueFalseValues.Crop(0, iDivider);
            }
            else
            {
                TrueFalseValues.RemoveStart(iDivider + 1);
            }
            return TrueFalseValues.q();
        }


        /// <summary>
        /// Only the name table is consulted; the value at the same index comes from GetFieldValue.
        /// </summary>
        private string GetFieldName(int index)
        {
            return RequestFields.Get(index);
        }

        /// <summary>
        /// Maps an index from 0 to 33 to the value sent under the RequestFields name at the same
        /// index; the Process methods choose indices, so the meaning of each index is fixed here.
        /// Any other index throws 508.
        /// </summary>
        private string GetFieldValue(int index)
        {
            // SetAccountInfo and SetCardInfo accept null, so empty objects are put back here
            // before any getter call.
            if (this.bankAccount == null)
                this.bankAccount = new BankAccount();

            if (this.customer == null)
                this.customer = new Customer();

            switch (index)
            {
                // Indices 0 and 1 read the base class's GetAuthorisationCode and GetCardType, not
                // this class's referenceId and gateway code.
                case 0:
                    return base.GetAuthorisationCode();
                case 1:
                    return base.GetCardType();
                case 2:
                    return this.bankAccount.GetOwner();
                case 3:
                    return this.bankAccount.GetLabel();
                // The text comes from AccountHolderTypes at the account class; an empty table or
                // an entry e-matched to "NULL" gives blank. Index 5 does the same lookup in
                // AccountTypes with the account type.
                case 4:
                    if (AccountHolderTypes.Count() == 0)
                        return "";
                    if (e(AccountHolderTypes.Get(this.bankAccount.GetAccountClass()), "NULL") == 0)
                        return "";
                    return AccountHolderTypes.Get(this.bankAccount.GetAccountClass());
                case 5:
                    if (AccountTypes.Count() == 0)
                        return "";
                    if (e(AccountTypes.Get(this.bankAccount.GetAccountType()), "NULL") == 0)
                        return "";
                    return AccountTypes.Get(this.bankAccount.GetAccountType());
                case 6:
                    return this.bankAccount.GetNote();
                // Uses the account identifier when non-blank, else the customer's full name, else
                // the first and last names joined by one space, which is left out when either is
                // blank. First "A" and last "B" give "A B"; last "B" alone gives "B"; no names at
                // all give blank.
                case 7:
                    if (dt(this.bankAccount.GetIdentifier()) > 0)
                        return this.bankAccount.GetIdentifier();

                    if (dt(this.customer.GetFullName()) > 0 || dt(this.customer.GetFirstName()) > 0 || dt(this.customer.GetLastName()) > 0)
                    {
                        if (dt(this.customer.GetFullName()) > 0)
                            return this.customer.GetFullName();

                        // outputBuffer is shared with index 14, so its text holds only until the
                        // next call to either index.
                        outputBuffer.X();
                        outputBuffer.Set(this.customer.GetFirstName());
                        if (outputBuffer.Length() > 0 && dt(this.customer.GetLastName()) > 0)
                            outputBuffer.e(" ");
                        outputBuffer.e(this.customer.GetLastName());
                        return outputBuffer.q();
                    }
                    return "";
                case 8:
                    return this.GetCurrencyCode();
                case 9:
                    return this.GetCurrencyExponent();
                case 10:
                    return this.GetHashSecret();
                case 11:
                    return this.GetTerminalId();
                case 12:
                    return this.GetNameOnCard();
                case 13:
                    return this.customer.GetId();
                // When RequestFields entry 15 e-matches "NULL" there is no separate last-name
                // field, so index 14 carries first and last names joined as for index 7; otherwise
                // it is the first name alone.
                case 14:
                    if (e(RequestFields.Get(15), "NULL") == 0)
                    {
                        outputBuffer.X();
                        outputBuffer.Set(this.customer.GetFirstName());
                        if (outputBuffer.Length() > 0 && dt(this.customer.GetLastName()) > 0)
                            outputBuffer.e(" ");
                        outputBuffer.e(this.customer.GetLastName());
                        return outputBuffer.q();
                    }
                    return this.customer.GetFirstName();
                case 15:
                    return this.customer.GetLastName();
                case 16:
                    return this.customer.GetAddress();
                case 17:
                    return this.customer.GetAddress2();
                case 18:
                    return this.customer.GetCity();
                case 19:
                    return this.customer.GetState();
                case 20:
                    return this.customer.GetZip();
                case 21:
                    return this.customer.GetCountry();
                case 22:
                    return this.customer.GetEmail();
                case 23:
                    return this.customer.GetPhone();
                case 24:
                    return this.customer.GetFax();
                // Blank when RequestFields entry 25 e-matches "NULL"; otherwise the
                // TransactionTypes entry for the current type, which several Process methods use
                // as an element or operation name.
                case 25:
                    if (e(RequestFields.Get(25), "NULL") == 0)
                        return "";
                    else
                        return TransactionTypes.Get(GetTransactionType());
                case 26:
                    return this.GetEncodedResponse();
                case 27:
                    return GetTransactionId();
                case 28:
                    return RebuildRequestPairs();
                case 29:
                    return GetFieldCount();
                case 30:
                    return GetAuthorisationCode();
                // The EntryClasses entry at the payment type; blank for an empty table or an entry
                // e-matched to "NULL".
                case 31:
                    if (EntryClasses.Count() == 0)
                        return "";
                    if (e(EntryClasses.Get(GetMerchantAlias()), "NULL") == 0)
                        return "";
                    return EntryClasses.Get(GetMerchantAlias());
                case 32:
                    return this.GetGatewayCode();
                // Blank when RequestFields entry 33 e-matches "NULL" or BoolValues is empty;
                // otherwise BoolValues entry 1 when test mode is on and entry 0 when it is off.
                case 33:
                    if (e(RequestFields.Get(33), "NULL") == 0)
                        return "";
                    else
                    {
                        if (BoolValues.Count() == 0)
                            return "";
                        return BoolValues.Get(GetRequestPairs() ? 1 : 0);
                    }
                default:
                    throw new EngineException(508, "Error Indexing FieldVals.");
            }
        } // end method
        /// <summary>
        /// Cleans one reply value and stores it in the responseData slot for its index; the Process
        /// methods also call it directly with the same indices. Always returns 0; any index outside
        /// 0 to 10 throws 508.
        /// </summary>
        protected internal override int OnFieldParsed(int field, string value)
        {
            int sRetVal = 0;
            TextBuilder sRes = new TextBuilder();

            sRes.Set(value);
            // Carriage returns, line feeds and double quotes are all removed, so a value arriving
            // as "OK" in quotes with a trailing CRLF is stored as OK.
            sRes.RemoveAll('\r');
            sRes.RemoveAll('\n');
            sRes.RemoveAll('"');


            // valueWriter.GG receives the cleaned text before it is stored.
            this.valueWriter.GG(sRes);
            // Index map: 0 to hp, 1 to Gh, 2 to hW, 3 to GG, 4 to hj, 5 to hR, 6 to GM, 7 to hy, 8
            // to Gd, 9 to GK and 10 to Gl; several Process methods also call Gh, GK and Gl
            // directly, writing the slots of indices 1, 9 and 10.
            switch (field)
            {
                case 2:
                    this.responseData.hW(sRes.q());
                    break;
                case 7:
                    this.responseData.hy(sRes.q());
                    break;
                case 5:
                    this.responseData.hR(sRes.q());
                    break;
                case 0:
                    this.responseData.hp(sRes.q());
                    break;
                case 4:
                    this.responseData.hj(sRes.q());
                    break;
                case 9:
                    this.responseData.GK(sRes.q());
                    break;
                case 10:
                    this.responseData.Gl(sRes.q());
                    break;
                case 6:
                    this.responseData.GM(sRes.q());
                    break;
                case 8:
                    this.responseData.Gd(sRes.q());
                    break;
                case 1:
                    this.responseData.Gh(sRes.q());
                    break;
                case 3:
                    this.responseData.GG(sRes.q());
                    break;
                default:
                    throw new EngineException(508, "Error Indexing ResponseVals.");
            } // end switch
            return sRetVal;
        } // end method
        /// <summary>
        /// Hands each field to t under its RequestFields name, then each requestKeys entry with its
        /// GetRequestValue value. With includeEmpty false only non-blank values are passed; names
        /// e-matched to "NULL" or "FILLER" are never passed. Always returns 0.
        /// </summary>
        private int AddRequestFields(bool includeEmpty)
        {
            int sRetVal = 0;
            int i = 0;

            for (i = 0; i < RequestFields.Count(); i++)
            {
                if ((includeEmpty || dt(GetFieldValue(i)) > 0) && e(GetFieldName(i), "NULL") != 0)
                {
                    if (e(GetFieldName(i), "FILLER") != 0)
                    {
                        t(GetFieldName(i), GetFieldValue(i));
                    }
                }
            }

            // The requestKeys entries come after the fixed fields, so a key that repeats a field
            // name is passed to t a second time.
            for (i = 0; i < this.requestKeys.Count(); i++)
            {
                if (includeEmpty || dt(GetRequestValue(i)) > 0)
                {
                    t(((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
                }
            }

            return sRetVal;
        }

        /// <summary>
        /// Passes rawRequest's bytes to hG when it holds text, then calls hd with the base
        /// GetNameOnCard value and hM(2). responseData.hI receives base.GetEncodedResponse() on
        /// success and on failure alike, so that value is set before any exception is rethrown.
        /// Always returns 0.
        /// </summary>
        private int SendRawRequest()
        {
            int iRetVal = 0;
            try
            {
                if (rawRequest.Length() > 0)
                {
                    hG(rawRequest.GetBytes());
                }
                hd(base.GetNameOnCard());
                hM(2);
            }
            catch (EngineException e)
            {
                responseData.hI(base.GetEncodedResponse());
                throw e;
            }
            responseData.hI(base.GetEncodedResponse());
            return iRetVal;
        }

        /// <summary>
        /// When rawRequest holds text the work goes to SendRawRequest; otherwise hd and dq are
        /// called. As in SendRawRequest, responseData.hI is filled whether or not an
        /// EngineException is raised.
        /// </summary>
        private int SendFormRequest()
        {
            int iRetVal = 0;
            try
            {
                if (rawRequest.Length() > 0)
                {
                    SendRawRequest();
                }
                else
                {
                    hd(base.GetNameOnCard());
                    dq();
                }
            }
            catch (EngineException e)
            {
                responseData.hI(base.GetEncodedResponse());
                throw e;
            }
            responseData.hI(base.GetEncodedResponse());
            return iRetVal;
        }

        /// <summary>
        /// Passes ResponseFields and the text to ParseQueryString, then runs UpdateApproval so the
        /// flag follows the new result code.
        /// </summary>
        private int ParseNameValueResponse(string response)
        {
            int sRetVal = 0;
            ParseQueryString(ResponseFields, response);
            UpdateApproval();
            return sRetVal;
        }

        /// <summary>
        /// Same pattern with SplitValues, given the delimiter and quote flag.
        /// </summary>
        private int ParseDelimitedResponse(string response, char delimiter, bool quoted)
        {
            int sRetVal = 0;
            SplitValues(ResponseFields, response, delimiter, quoted);
            UpdateApproval();
            return sRetVal;
        }

        /// <summary>
        /// Same pattern with ParseXmlResponse and a "/" path prefix; ProcessLinkPoint calls
        /// ParseXmlResponse itself with "/root/" instead.
        /// </summary>
        private int ParseXmlResult(string response)
        {
            int sRetVal = 0;
            ParseXmlResponse(ResponseFields, response, "/");
            UpdateApproval();
            return sRetVal;
        }

        /// <summary>
        /// The approval flag is true when ResultCodes.IndexOf finds responseData.ht() and false
        /// otherwise; methods that rewrite the result code call this again so the flag follows the
        /// final code.
        /// </summary>
        private int UpdateApproval()
        {
            if (ResultCodes.IndexOf(responseData.ht()) >= 0)
                responseData.SetFlag(true);
            else
                responseData.SetFlag(false);
            return 0;
        }


        /// <summary>
        /// Checks the transaction type for this gateway, the check digit when checkRoutingNumber is
        /// on, and the amount format; each failure throws before any request data is built. Always
        /// returns 0.
        /// </summary>
        private int ValidateRequest()
        {
            int sRetVal = 0;

            ValidateTransactionType(GetTransactionType());

            if (GetUseGatewayId())
            {
                ValidateCheckDigit(this.bankAccount.GetOwner());
            }

            // BoolFormats entry 0 decides the amount format: "True" requires a decimal point, so
            // "1000" throws 511; "False" forbids one, so "10.00" throws 511. A blank amount, or
            // any other entry, skips the check.
            if (e(BoolFormats.Get(0), "True") == 0 && this.transactionAmount.Length() > 0)
            {
                if (this.transactionAmount.IndexOf(".") == -1)
                    throw new EngineException(511, "TransactionAmount must be specified with a decimal point.");
            }
            else if (e(BoolFormats.Get(0), "False") == 0 && this.transactionAmount.Length() > 0)
            {
                if (this.transactionAmount.IndexOf(".") != -1)
                    throw new EngineException(511, "TransactionAmount must be formatted as the number of pennies with no decimal point.");
            }

            return sRetVal;
        }

        /// <summary>
        /// Runs one transaction end to end: checks the gateway, validates, loads requestPairs,
        /// resets reply state, then calls the Process method chosen by the gateway code. The base
        /// GetNameOnCard value and the payment type are saved first and restored on both exit
        /// paths, because several Process methods change them, and the stored reference is cleared
        /// each time.
        /// </summary>
        private int ProcessTransaction()
        {
            int sRetVal = 0;
            int iTemp;
            TextBuilder savedUrl;
            TextBuilder t;

            // When a reference is held, a gateway is set and RequestFields entries 30 and 27
            // e-match, the transaction id is cleared so that shared name is not given two values.
            if (dt(GetAuthorisationCode()) > 0 && GetCardType() > 0)
            {
                if (e(RequestFields.Get(30), RequestFields.Get(27)) == 0)
                {
                    GetResponseValue("");
                }
            }

            // Gateway code 0 is the reset value, so a gateway must be chosen before any
            // transaction.
            if (GetCardType() == 0)
            {
                throw new EngineException(510, "Must specify gateway");
            }

            // Validation runs before anything is reset, so a rejected request leaves the previous
            // reply in responseData.
            ValidateRequest();
            LoadRequestPairs(requestPairs);
            iTemp = 0;
            savedUrl = new TextBuilder();
            this.dZ(0);

            // Clears the previous reply, fieldNames, fieldValues, inputValues and the XML reader,
            // so each parse starts from empty state.
            responseData.Reset();
            fieldNames.Clear();
            fieldValues.Clear();
            inputValues.Clear();
            xmlReader.Reset();

            t = new TextBuilder();
            t.Set(this.dW());
            this.dy(2);
            this.dp(0);
            this.hv(t.q());

            // Saved before dispatch because ProcessAsmxGateway, ProcessPayDirect,
            // ProcessCheckVerify and ProcessTransFirst overwrite it through base.FindNameOnCard.
            savedUrl.Set(base.GetNameOnCard());
            iTemp = GetMerchantAlias();

            // Credits force payment type 3 for account class 1 and type 1 for any other class; the
            // caller's own type comes back after the call.
            if (GetTransactionType() == 1)
            {
                if (bankAccount.GetAccountClass() == 1)
                {
                    this.SetPaymentType(3);
                }
                else
                {
                    this.SetPaymentType(1);
                }
            }

            try
            {
                // Several codes share one handler: 24, 33, 34 and 41 use ProcessLinkPoint; 28, 54,
                // 74 and 83 ProcessPaymentCheckGateway; 15, 30 and 44 ProcessCheckVerify; 4 and 42
                // ProcessAuthCheckGateway; 5 and 27 ProcessNetBilling; 21 and 66
                // ProcessClearCommerce; 22 and 32 ProcessHtmlFormGateway; 35 and 36
                // ProcessEndOfDataGateway; 31 and 87 ProcessMerchantPartners. A code with no case
                // throws 508.
                switch (GetCardType())
                {
                    case 86:
                        ProcessPayTypeGateway();
                        break;
                    case 78:
                        ProcessAsmxGateway();
                        break;
                    case 35:
                        ProcessEndOfDataGateway();
                        break;
                    case 68:
                        ProcessAdyen();
                        break;
                    case 1:
                        ProcessAuthorizeNet();
                        break;
                    case 82:
                        SubmitAchTransaction();
                        break;
                    case 67:
                        ProcessBluePay();
                        break;
                    case 64:
                        ProcessRefundTypeGateway();
                        break;
                    case 41:
                        ProcessLinkPoint();
                        break;
                    case 32:
                        ProcessHtmlFormGateway();
                        break;
                    case 37:
                        ProcessCyberSource();
                        break;
                    case 2:
                        ProcessNcn();
                        break;
                    case 27:
                        ProcessNetBilling();
                        break;
                    case 33:
                        ProcessLinkPoint();
                        break;
                    case 90:
                        ProcessGovConnect();
                        break;
                    case 39:
                        ProcessGoEMerchant();
                        break;
                    case 73:
                        ProcessAchAccountTypeGateway();
                        break;
                    case 62:
                        ProcessHeartland();
                        break;
                    case 66:
                        ProcessClearCommerce();
                        break;
                    case 17:
                        ProcessEcho();
                        break;
                    case 4:
                        ProcessAuthCheckGateway();
                        break;
                    case 65:
                        ProcessJetPay();
                        break;
                    case 24:
                        ProcessLinkPoint();
                        break;
                    case 63:
                        ProcessLitle();
                        break;
                    case 15:
                        ProcessCheckVerify();
                        break;
                    case 31:
                        ProcessMerchantPartners();
                        break;
                    case 75:
                        ProcessNetbanx();
                        break;
                    case 5:
                        ProcessNetBilling();
                        break;
                    case 28:
                        ProcessPaymentCheckGateway();
                        break;
                    case 42:
                        ProcessAuthCheckGateway();
                        break;
                    case 23:
                        ProcessOrbital();
                        break;
                    case 84:
                        ProcessPayDirect();
                        break;
                    case 22:
                        ProcessHtmlFormGateway();
                        break;
                    case 6:
                        ProcessPayFlowPro();
                        break;
                    case 21:
                        ProcessClearCommerce();
                        break;
                    case 36:
                        ProcessEndOfDataGateway();
                        break;
                    case 83:
                        ProcessPaymentCheckGateway();
                        break;
                    case 70:
                        ProcessPayTrace();
                        break;
                    case 9:
                        ProcessTerminalGateway();
                        break;
                    case 8:
                        ProcessOnlineCheckGateway();
                        break;
                    case 30:
                        ProcessCheckVerify();
                        break;
                    case 61:
                        ProcessQbms();
                        break;
                    case 50:
                        ProcessFixedWidthGateway();
                        break;
                    case 45:
                        ProcessSterling();
                        break;
                    case 44:
                        ProcessCheckVerify();
                        break;
                    case 40:
                        ProcessTransFirst();
                        break;
                    case 74:
                        ProcessPaymentCheckGateway();
                        break;
                    case 19:
                        ProcessSavingsFlagGateway();
                        break;
                    case 7:
                        ProcessUsaEpay();
                        break;
                    case 54:
                        ProcessPaymentCheckGateway();
                        break;
                    case 87:
                        ProcessMerchantPartners();
                        break;
                    case 34:
                        ProcessLinkPoint();
                        break;
                    default:
                        throw new EngineException(508, "Gateway does not contain a method definition.");
                } // end switch
            }
            catch (EngineException ex)
            {
                // The failure path restores the saved endpoint value and payment type and clears
                // the reference before rethrowing; iTemp came from a value SetPaymentType already
                // accepted, so the restore cannot throw 503.
                base.FindNameOnCard(savedUrl.q());
                FindRequestValue("");

                SetPaymentType(iTemp);

                throw ex;
            }

            // The same restoration on success, so the next call starts from the caller's own
            // settings.
            base.FindNameOnCard(savedUrl.q());
            FindRequestValue("");

            SetPaymentType(iTemp);

            return sRetVal;
        }


        /// <summary>
        /// Sales and credits add paytype "check" ahead of the fields; voids send only the non-blank
        /// fields. The reply is parsed as name=value text and then responseData.CopyTo runs.
        /// </summary>
        private int ProcessPayTypeGateway()
        {
            int sRetVal = 0;

            if (GetTransactionType() == 0 || GetTransactionType() == 1)
            {
                t("paytype", "check");
            }

            AddRequestFields(false);

            SendFormRequest(); // performs the actual posting.

            ParseNameValueResponse(responseData.hW());

            responseData.CopyTo();

            return sRetVal;
        }

        /// <summary>
        /// Voids clear the stored amount and send only fields 1 and 30; other types send every
        /// field, blanks included, plus a transactioncode. An operation name is appended to the
        /// endpoint value, and the reply is read either as a wrapped &lt;string&gt; document or
        /// through the ResponseFields XML map.
        /// </summary>
        protected internal int ProcessAsmxGateway()
        {
            int sRetVal = 0;
            TextBuilder tmpStr;
            TextBuilder strBuf;
            int iTemp;
            XmlDocument cXMLResponse;

            // The cleared amount stays cleared after the call.
            if (GetTransactionType() == 2)
                FindTerminalId("");

            tmpStr = new TextBuilder();
            if (GetTransactionType() == 2)
            {
                t(GetFieldName(1), GetFieldValue(1));
                t(GetFieldName(30), GetFieldValue(30));
            }
            else
            {
                this.AddRequestFields(true);

                // transactioncode joins the account type text (field 5) and the transaction type
                // text (field 25) with no separator.
                tmpStr.e(GetFieldValue(5));
                tmpStr.e(GetFieldValue(25));
                t("transactioncode", tmpStr.q());
            }

            strBuf = new TextBuilder();
            strBuf.Set(base.GetNameOnCard());
            // An endpoint ending "gateway.asmx" gets "/", and one ending "/" gets VoidTransaction
            // or SaveSingleTransaction, so a value that already names an operation is used
            // unchanged.
            if (strBuf.EndsWith("gateway.asmx"))
            {
                strBuf.e("/");
            }
            if (strBuf.EndsWith("/"))
            {
                if (GetTransactionType() == 2)
                    strBuf.e("VoidTransaction");
                else
                    strBuf.e("SaveSingleTransaction");
            }
            // For save operations an eed pair is added unless requestKeys already has one; it
            // joins timestamp parts 0, 1 and 2 with no separator, so parts YYYY, MM and DD give
            // YYYYMMDD.
            if ((strBuf.EndsWith("SaveSingleTransaction") || strBuf.EndsWith("SaveRecurringTransaction")) && this.requestKeys.IndexOf("eed") == -1)
            {
                CsvBuilder edate = new CsvBuilder();
                TextBuilder eed = new TextBuilder();
                this.WriteTimestamp(edate, true, true);
                eed.e(edate.Get(0));
                eed.e(edate.Get(1));
                eed.e(edate.Get(2));

                t("eed", eed.q());
            }

            // Written back through base.FindNameOnCard; ProcessTransaction restores the original
            // value afterwards.
            base.FindNameOnCard(strBuf.q());

            SendFormRequest();

            tmpStr.X();
            tmpStr.Set(responseData.hW());
            tmpStr.Set(ByteArrayCopier.G(9, tmpStr.q()));

            // A reply containing "<string" is read as a document whose Code, Message and Value
            // under /string/Response go to indices 0, 1 and 3; an EngineException while reading it
            // is swallowed, keeping whatever was stored before it.
            iTemp = tmpStr.IndexOf("<string");
            if (iTemp != -1)
            {
                try
                {
                    cXMLResponse = new XmlDocument(null, new object());
                    cXMLResponse.Reset();
                    cXMLResponse.SetBuildDom(true);
                    cXMLResponse.de(tmpStr.q());
                    cXMLResponse.SelectPath("/string/Response/Code");
                    OnFieldParsed(0, cXMLResponse.GetText());
                    if (e(responseData.ht(), "856") == 0) // if query duplicate
                    {
                        responseData.SetFlag(true);
                    }
                    cXMLResponse.SelectPath("/string/Response/Message");
                    OnFieldParsed(1, cXMLResponse.GetText());
                    cXMLResponse.SelectPath("/string/Response/Value");
                    OnFieldParsed(3, cXMLResponse.GetText());
                }
                catch (EngineException)
                {
                }
            }
            else
            {
                ParseXmlResult(tmpStr.q());
            }

            UpdateApproval();
            return sRetVal;
        }

        /// <summary>
        /// Builds a SOAP envelope whose body element is named by field 25, holding a payment
        /// request for sales or a modification request that references field 30 for credits and
        /// voids, then sends it raw and parses the reply with ParseAdyenResponse. Send errors are
        /// swallowed, so parsing runs on whatever reply text is held.
        /// </summary>
        private int ProcessAdyen()
        {
            int sRetVal = 0;

            TextBuilder tpStr;
            TextBuilder urlStr;
            TextBuilder nsStr;

            // The special field shopperIP must be non-blank for every transaction type, although
            // only sales write it; 593 otherwise.
            if (dt(base.FindRequestValue("shopperIP")) == 0)
                throw new EngineException(593, "You must specify the 'shopperIP' SpecialField for this gateway.");

            tpStr = new TextBuilder();
            urlStr = new TextBuilder();
            nsStr = new TextBuilder();
            urlStr.Set("http://payment.services.adyen.com");
            nsStr.Set("http://common.services.adyen.com");

            tpStr.e("<?xml version=\"1.0\"?>\r\n");
            tpStr.e("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" \r\n");
            tpStr.e("               xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" \r\n ");
            tpStr.e("               xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n");
            tpStr.e("  <soap:Body>\r\n");
            tpStr.e("<");
            // Field 25 is the TransactionTypes entry, so the operation element changes with the
            // transaction type, and the same value closes it at the end.
            tpStr.e(GetFieldValue(25));
            tpStr.e(" xmlns=\"" + urlStr.q() + "\">\r\n");

            switch (GetTransactionType())
            {
                case 0:
                    tpStr.e("    <ns1:paymentRequest>\r\n");
                    if (dt(GetEncodedResponse()) > 0) // if not a 0 amount verification transaction
                    {
                        tpStr.e("      <amount xmlns=\"http://payment.services.adyen.com\">\r\n");
                        // The currency defaults to "USD" when the base currency code is blank; the
                        // modification request uses the same default.
                        AppendNamespacedElement(tpStr, "currency", (dt(base.GetCurrencyCode()) > 0 ? base.GetCurrencyCode() : "USD"), nsStr.q());
                        AppendNamespacedElement(tpStr, GetFieldName(26), GetFieldValue(26), nsStr.q());
                        tpStr.e("      </amount>\r\n");
                    }
                    tpStr.e("      <bankAccount xmlns=\"http://payment.services.adyen.com\">\r\n");
                    valueWriter.p(tpStr, GetFieldName(3), GetFieldValue(3));
                    valueWriter.p(tpStr, GetFieldName(2), GetFieldValue(2));
                    valueWriter.p(tpStr, "countryCode", base.FindRequestValue("countryCode"));
                    valueWriter.p(tpStr, GetFieldName(7), GetFieldValue(7));
                    valueWriter.p(tpStr, GetFieldName(6), GetFieldValue(6));
                    valueWriter.p(tpStr, GetFieldName(5), GetFieldValue(5));
                    tpStr.e("      </bankAccount>\r\n");

                    AppendNamespacedElement(tpStr, "merchantAccount", base.GetTerminalId(), urlStr.q());
                    AppendNamespacedElement(tpStr, GetFieldName(29), GetFieldValue(29), urlStr.q());
                    AppendNamespacedElement(tpStr, GetFieldName(22), GetFieldValue(22), urlStr.q());
                    AppendNamespacedElement(tpStr, "shopperIP", base.FindRequestValue("shopperIP"), urlStr.q());
                    AppendNamespacedElement(tpStr, GetFieldName(13), GetFieldValue(13), urlStr.q());

                    tpStr.e("</ns1:paymentRequest>\r\n");
                    break;
                // Voids clear the stored amount so the modification request below carries no
                // amount block; the amount stays cleared after the call.
                case 2:
                    FindTerminalId("");
                    break;
                case 1:
                    break;
                default:
                    throw new EngineException(511, "Invalid transaction type for this gateway.");
            }

            // Credits and voids share the modification request, which names the earlier
            // transaction through field 30.
            if (GetTransactionType() != 0)
            {
                tpStr.e("<ns1:modificationRequest>\r\n");

                AppendNamespacedElement(tpStr, "merchantAccount", base.GetTerminalId(), urlStr.q());

                if (dt(GetEncodedResponse()) > 0) // if not a 0 amount verification transaction
                {
                    tpStr.e("<modificationAmount xmlns=\"" + urlStr.q() + "\">\r\n");
                    AppendNamespacedElement(tpStr, "currency", (dt(base.GetCurrencyCode()) > 0 ? base.GetCurrencyCode() : "USD"), nsStr.q());
                    AppendNamespacedElement(tpStr, GetFieldName(26), GetFieldValue(26), nsStr.q());
                    tpStr.e("</modificationAmount>\r\n");
                }

                AppendNamespacedElement(tpStr, GetFieldName(30), GetFieldValue(30), urlStr.q());

                tpStr.e("</ns1:modificationRequest>\r\n");
            }


            tpStr.e("    </" + GetFieldValue(25) + ">\r\n");
            tpStr.e("  </soap:Body>\r\n");
            tpStr.e("</soap:Envelope>\r\n");

            hn("application/soap+xml");

            hG(tpStr.GetBytes());

            hq(base.GetAuthorisationCode());
            hA(base.GetCardType());

            try
            {
                SendRawRequest();
            }
            catch (EngineException)
            {
            }

            ParseAdyenResponse(responseData.hW());

            return sRetVal;
        } // end method

        /// <summary>
        /// Writes the element with its namespace and a CRLF, or nothing for a blank value: name
        /// "currency", value "EUR" and namespace N give &lt;currency
        /// xmlns="N"&gt;EUR&lt;/currency&gt;. Always returns 0.
        /// </summary>
        private int AppendNamespacedElement(TextBuilder buffer, string name, string value, string ns)
        {
            int sRetVal = 0;

            if (dt(value) == 0) // if string is blank don't add it
            {
                return 0;
            }

            buffer.e("<");
            buffer.e(name);
            buffer.e(" xmlns=\"" + ns + "\">");
            buffer.e(value);
            buffer.e("</");
            buffer.e(name);
            buffer.e(">\r\n");

            return sRetVal;
        }


        /// <summary>
        /// Parses the reply through the ResponseFields XML map, then reads the additionalData key
        /// and value list. When ht() is blank but hj() holds text, hp receives that text and Gd is
        /// cleared before approval is recomputed; this must precede the loop, which may overwrite
        /// hj with the cvcResult value.
        /// </summary>
        private int ParseAdyenResponse(string response)
        {
            int sRetVal = 0;

            ParseXmlResult(response);

            if (dt(responseData.ht()) == 0 && dt(responseData.hj()) > 0)
            {
                responseData.hp(responseData.hj());
                responseData.Gd("");
            }

            UpdateApproval();

            XmlDocument DOMdoc;
            DOMdoc = new XmlDocument(null, new object());

            // A reply without additionalData, or with XML that fails to load, raises an
            // EngineException that is swallowed here, leaving the results of the main parse in
            // place.
            try
            {
                DOMdoc.Reset();
                DOMdoc.SetBuildDom(true);
                DOMdoc.de(response);

                // Children are counted under the first child of the first child of Body; the loop
                // then visits them with 1-based indices, reading each entry's key and its sibling
                // value.
                DOMdoc.SelectPath("/Envelope/Body/[1]/[1]/additionalData");

                int i = DOMdoc.ChildCount();

                for (int x = 1; x <= i; x++)
                {
                    TextBuilder entry = new TextBuilder();
                    TextBuilder str = new TextBuilder();
                    TextBuilder field = new TextBuilder();

                    entry.Set("/Envelope/Body/[1]/[1]/additionalData/[");
                    entry.AppendNumber(x);
                    entry.e("]/key");
                    DOMdoc.SelectPath(entry.q());

                    str.Set(DOMdoc.GetText());
                    DOMdoc.SelectPath("../value");
                    field.Set(DOMdoc.GetText());

                    // avsResult goes to the hR slot (index 5 in OnFieldParsed) and cvcResult to
                    // the hj slot (index 4); other keys are ignored.
                    if (str.EqualsIgnoreCase("avsResult"))
                    {
                        responseData.hR(field.q());
                    }
                    else if (str.EqualsIgnoreCase("cvcResult"))
                    {
                        responseData.hj(field.q());
                    }
                }
            }
            catch (EngineException)
            {
            }

            return sRetVal;
        }


        /// <summary>
        /// Sends every non-blank field plus x_bank_acct_type, splits the reply on the delimiter
        /// named by an x_delim_char request key, and, when a base hash secret is set, checks the
        /// reply's hash value.
        /// </summary>
        private int ProcessAuthorizeNet()
        {
            int sRetVal = 0;

            AddRequestFields(false);

            // Account type and class map to CHECKING (0,0), BUSINESSCHECKING (0,1) and SAVINGS
            // (1,0); every other combination throws 593 before anything is sent.
            if (bankAccount.GetAccountType() == 0 && bankAccount.GetAccountClass() == 0)
            {
                t("x_bank_acct_type", "CHECKING");
            }
            else if (bankAccount.GetAccountType() == 0 && bankAccount.GetAccountClass() == 1)
            {
                t("x_bank_acct_type", "BUSINESSCHECKING");
            }
            else if (bankAccount.GetAccountType() == 1 && bankAccount.GetAccountClass() == 0)
            {
                t("x_bank_acct_type", "SAVINGS");
            }
            else
            {
                throw new EngineException(593, "A Business Savings account is not a valid AccountClass and AccountType for this gateway.");
            }

            SendFormRequest(); // performs the actual posting.

            // The delimiter defaults to ','; when requestKeys holds x_delim_char more than once
            // the last one's first character wins, and a '\0' result falls back to ','.
            char DivChar = ',';

            for (int i = 0; i < requestKeys.Count(); i++)
            {
                if (e("x_delim_char", requestKeys.Get(i)) == 0)
                {
                    TextBuilder temp = new TextBuilder();

                    temp.Set(requestValues.Get(i));

                    DivChar = temp.CharAt(0);
                }
            }

            if (DivChar == '\0')
            {
                DivChar = ',';
            }

            ParseDelimitedResponse(responseData.hW(), DivChar, true);

            // The check uses base.GetHashSecret, not this class's GetHashSecret, which reads
            // dateOfBirth. The MD5 hex digest of the secret, base.GetAuthorisationCode(),
            // responseData.hZ() and the amount, joined with no separator, must e-match inputValues
            // entry 37 of the split reply, or 542 is thrown after the reply has already been
            // parsed.
            if (dt(base.GetHashSecret()) > 0)
            {
                HashBuilder hashtmp = new HashBuilder();

                hashtmp.SetValue(base.GetHashSecret());
                hashtmp.Append(base.GetAuthorisationCode());
                hashtmp.Append(responseData.hZ());
                hashtmp.Append(GetEncodedResponse());
                hashtmp.HashMd5();
                hashtmp.ToHex();

                if (e(hashtmp.GetResult(), this.inputValues.Get(37)) != 0)
                {
                    throw new EngineException(542, "Hash data returned from server differs from computed hash. (Use Config method to add HASHVALUE).");
                }
            }

            return sRetVal;
        } // end method

        /// <summary>
        /// Adds tender_type "ACH" after the non-blank fields; an EngineException from the send is
        /// swallowed, so the held reply text is parsed regardless and CopyTo runs.
        /// </summary>
        protected internal int SubmitAchTransaction()
        {
            int sRetVal = 0;

            AddRequestFields(false);
            t("tender_type", "ACH");

            try
            {
                SendFormRequest();
            }
            catch (EngineException)
            {
            }

            ParseNameValueResponse(responseData.hW());
            responseData.CopyTo();

            return sRetVal;
        }


        /// <summary>
        /// Adds PAYMENT_ACCOUNT and a TAMPER_PROOF_SEAL computed over the same values, plus USER_ID
        /// when the base terminal id is non-blank; send errors are swallowed before
        /// ParseBluePayResponse runs.
        /// </summary>
        private int ProcessBluePay()
        {
            int sRetVal = 0;

            TextBuilder paymentAcct;
            paymentAcct = new TextBuilder();
            HashBuilder sTamperProof;


            AddRequestFields(false);

            // PAYMENT_ACCOUNT is the values of fields 5, 2 and 3 separated by colons: "C", "111"
            // and "222" give "C:111:222".
            paymentAcct.e(GetFieldValue(5));
            paymentAcct.e(":");
            paymentAcct.e(GetFieldValue(2));
            paymentAcct.e(":");
            paymentAcct.e(GetFieldValue(3));
            t("PAYMENT_ACCOUNT", paymentAcct.q());
            // The seal is the upper-case MD5 hex digest of fields 1, 0, 25, 26, 30 and 14 followed
            // by the PAYMENT_ACCOUNT text, appended with no separator; changing the order changes
            // the digest.
            sTamperProof = new HashBuilder();
            sTamperProof.Append(GetFieldValue(1));
            sTamperProof.Append(GetFieldValue(0));
            sTamperProof.Append(GetFieldValue(25));
            sTamperProof.Append(GetFieldValue(26));
            sTamperProof.Append(GetFieldValue(30));
            sTamperProof.Append(GetFieldValue(14));
            sTamperProof.Append(paymentAcct.q());
            sTamperProof.HashMd5();
            sTamperProof.ToHex();
            sTamperProof.ToUpperCase();
            t("TAMPER_PROOF_SEAL", sTamperProof.GetResult());

            if (dt(base.GetTerminalId()) > 0)
            {
                t("USER_ID", base.GetTerminalId());
            }

            try
            {
                SendFormRequest();
            }
            catch (EngineException)
            {
            }

            ParseBluePayResponse(responseData.hW());

            return sRetVal;
        }

        /// <summary>
        /// Reads responseData.hW() itself, the same text its caller passes. When
        /// ((LicenseChecker)this).t on ht() and "1" is non-zero, the hI text is copied to the
        /// index-10 slot (Gl) and the code to the index-9 slot (GK).
        /// </summary>
        private int ParseBluePayResponse(string response)
        {
            int sRetVal = 0;

            ParseNameValueResponse(responseData.hW());
            responseData.CopyTo();

            if (((LicenseChecker)this).t(responseData.ht(), "1") != 0)
            {
                responseData.Gl(responseData.hI());
                responseData.GK(responseData.ht());
            }

            return sRetVal;
        } // end method


        /// <summary>
        /// Credits with a reference send a refund built from fields 0, 1, 26 and 30; voids send
        /// fields 0, 1, 25 and 30 plus the special field payment; sales, and credits without a
        /// reference, send every non-blank field.
        /// </summary>
        private int ProcessRefundTypeGateway()
        {
            int sRetVal = 0;

            if (GetTransactionType() == 1 && dt(GetAuthorisationCode()) > 0)
            {
                t(GetFieldName(0), GetFieldValue(0));
                t(GetFieldName(1), GetFieldValue(1));

                t("type", "refund");
                t(GetFieldName(26), GetFieldValue(26));
                t(GetFieldName(30), GetFieldValue(30));

            }
            else if (GetTransactionType() == 2)
            {

                t(GetFieldName(0), GetFieldValue(0));
                t(GetFieldName(1), GetFieldValue(1));
                t(GetFieldName(25), GetFieldValue(25));
                t(GetFieldName(30), GetFieldValue(30));

                t("payment", base.FindRequestValue("payment"));

            }
            else
            {
                AddRequestFields(false);
            }

            SendFormRequest(); // performs the actual posting.
            ParseNameValueResponse(responseData.hW());
            responseData.CopyTo();

            return sRetVal;

        }


        /// <summary>
        /// Builds an EngineDoc XML request with user credentials, a Mode element, either a
        /// reference (credits and voids) or consumer, check and optional billing data (sales), and
        /// an optional amount, then sends it raw and parses the XML reply.
        /// </summary>
        private int ProcessClearCommerce()
        {
            int sRetVal = 0;

            TextBuilder hold;
            hold = new TextBuilder();
            hold.e("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> \n");
            hold.e("<EngineDocList>\n");
            hold.e("  <DocVersion DataType=\"String\">1.0</DocVersion>\n");
            hold.e("  <EngineDoc>\n");
            hold.e("    <ContentType DataType=\"String\">OrderFormDoc</ContentType>\n");
            hold.e("    <User>");
            // These read the base class's GetMerchantAlias and GetTerminalId, not paymentType and
            // taxId.
            AppendTypedElement(hold, "Alias", base.GetMerchantAlias(), "String");
            AppendTypedElement(hold, "ClientId", base.GetTerminalId(), "S32");
            AppendTypedElement(hold, GetFieldName(0), GetFieldValue(0), "String");
            AppendTypedElement(hold, GetFieldName(1), GetFieldValue(1), "String");
            hold.e("    </User>\n");
            hold.e("    <Instructions>\n");
            hold.e("      <Pipeline DataType=\"String\">Payment</Pipeline>\n");
            hold.e("    </Instructions>\n");
            hold.e("    <OrderFormDoc>\n");

            TextBuilder tMode;
            tMode = new TextBuilder();
            // The Mode element starts from the test-mode value in field 33, and a non-blank
            // special field Mode replaces it.
            tMode.Set(GetFieldValue(33));

            if (dt(base.FindRequestValue("Mode")) > 0) tMode.Set(base.FindRequestValue("Mode"));
            AppendTypedElement(hold, GetFieldName(33), tMode.q(), "String");


            if (GetTransactionType() == 1 || GetTransactionType() == 2)
            {
                AppendTypedElement(hold, GetFieldName(30), GetFieldValue(30), "String");
            }
            else
            {
                // Sales identify the order by field 27, the transaction id.
                AppendTypedElement(hold, GetFieldName(27), GetFieldValue(27), "String");

                hold.e("      <Consumer>\n");
                AppendTypedElement(hold, GetFieldName(22), GetFieldValue(22), "String");
                hold.e("        <PaymentMech>\n");
                hold.e("          <Type DataType=\"String\">Check</Type>\n");
                hold.e("          <Check>\n");
                AppendTypedElement(hold, "AuthType", base.FindRequestValue("AuthType"), "S32");
                AppendTypedElement(hold, GetFieldName(2), GetFieldValue(2), "String");
                AppendTypedElement(hold, GetFieldName(3), GetFieldValue(3), "String");
                AppendTypedElement(hold, GetFieldName(5), GetFieldValue(5), "S32");
                AppendTypedElement(hold, GetFieldName(32), GetFieldValue(32), "String");
                AppendTypedElement(hold, GetFieldName(4), GetFieldValue(4), "S32");
                AppendTypedElement(hold, GetFieldName(31), GetFieldValue(31), "String");
                hold.e("          </Check>\n");
                hold.e("        </PaymentMech>\n");
                // BillTo is written only when at least one field checked by IsBillingAddressEmpty
                // is non-blank.
                if (!IsBillingAddressEmpty())
                {
                    hold.e("        <BillTo>\n");
                    hold.e("          <Location>\n");
                    AppendTypedElement(hold, GetFieldName(22), GetFieldValue(22), "String");
                    AppendTypedElement(hold, GetFieldName(13), GetFieldValue(13), "String");
                    AppendTypedElement(hold, GetFieldName(24), GetFieldValue(24), "String");
                    AppendTypedElement(hold, GetFieldName(23), GetFieldValue(23), "String");
                    hold.e("            <Address>\n");
                    AppendTypedElement(hold, GetFieldName(16), GetFieldValue(16), "String");
                    AppendTypedElement(hold, GetFieldName(17), GetFieldValue(17), "String");
                    AppendTypedElement(hold, GetFieldName(20), GetFieldValue(20), "String");
                    AppendTypedElement(hold, GetFieldName(18), GetFieldValue(18), "String");
                    AppendTypedElement(hold, GetFieldName(19), GetFieldValue(19), "String");
                    AppendTypedElement(hold, GetFieldName(14), GetFieldValue(14), "String");
                    AppendTypedElement(hold, GetFieldName(15), GetFieldValue(15), "String");
                    AppendTypedElement(hold, GetFieldName(12), GetFieldValue(12), "String");
                    AppendTypedElement(hold, GetFieldName(21), GetFieldValue(21), "String");
                    hold.e("            </Address>\n");
                    hold.e("          </Location>\n");
                    hold.e("        </BillTo>\n");
                }
                hold.e("      </Consumer>\n");
            }

            hold.e("      <Transaction>\n");
            AppendTypedElement(hold, GetFieldName(29), GetFieldValue(29), "String");
            AppendTypedElement(hold, GetFieldName(25), GetFieldValue(25), "String");
            // The totals block, typed Money, appears only when an amount is held.
            if (dt(GetEncodedResponse()) > 0)
            {
                hold.e("        <CurrentTotals>\n");
                hold.e("          <Totals>\n");
                AppendTypedElement(hold, GetFieldName(26), GetFieldValue(26), "Money");
                hold.e("          </Totals>\n");
                hold.e("        </CurrentTotals>\n");
            }
            hold.e("      </Transaction>\n");
            hold.e("    </OrderFormDoc>\n");
            hold.e("  </EngineDoc>\n");
            hold.e("</EngineDocList>\n");



            hG(hold.GetBytes());



            SendRawRequest();
            ParseXmlResult(responseData.hW());

            // When responseData.state is "1" and responseData.zip is "Approved.", the index-9 and
            // index-10 slots are cleared.
            if (responseData.state.IsEqualTo("1") && responseData.zip.IsEqualTo("Approved."))
            {

                responseData.GK("");
                responseData.Gl("");
            }
            return sRetVal;
        }


        /// <summary>
        /// Writes the typed element and a newline, or nothing for a blank value. Money adds a
        /// Currency attribute from the base currency code, "840" when that is blank: name T, value
        /// "10.00" and type Money give &lt;T DataType="Money" Currency="840"&gt;10.00&lt;/T&gt;.
        /// Always returns 0.
        /// </summary>
        private int AppendTypedElement(TextBuilder buffer, string name, string value, string dataType)
        {
            int sRetVal = 0;
            TextBuilder hold;

            if (dt(value) == 0)
                return 0;

            hold = new TextBuilder();
            hold.Set("<");
            hold.e(name);
            hold.e(" DataType=\"");
            hold.e(dataType);
            if (e(dataType, "Money") == 0)
            {
                hold.e("\" Currency=\"");
                hold.e(dt(base.GetCurrencyCode()) == 0 ? "840" : base.GetCurrencyCode());
            }
            hold.e("\">");
            hold.e(value);
            hold.e("</");
            hold.e(name);
            hold.e(">\n");
            buffer.e(hold.q());

            return sRetVal;
        }

        /// <summary>
        /// True when every field from 14 to 21 is blank; fields 22, 23, 24, 13 and 12 are written
        /// inside BillTo but do not make the block appear on their own.
        /// </summary>
        private bool IsBillingAddressEmpty()
        {
            return (dt(GetFieldValue(16)) == 0
                    && dt(GetFieldValue(17)) == 0
                    && dt(GetFieldValue(20)) == 0
                    && dt(GetFieldValue(18)) == 0
                    && dt(GetFieldValue(19)) == 0
                    && dt(GetFieldValue(14)) == 0
                    && dt(GetFieldValue(15)) == 0
                    && dt(GetFieldValue(21)) == 0);
        }


        /// <summary>
        /// Voids send a void service pair referencing field 30; sales and credits send every
        /// non-blank field with tax id, account type and a debit or credit run flag. All pairs
        /// become name=value lines in a SOAP body with username-token credentials, sent raw, parsed
        /// as name=value text and given a reason message.
        /// </summary>
        private int ProcessCyberSource()
        {
            int sRetVal = 0;

            TextBuilder pPostData;
            NameValuePair pFormat;
            int i;

            if (GetTransactionType() == 2)
            {
                t(GetFieldName(0), GetFieldValue(0));
                t(GetFieldName(29), GetFieldValue(29));
                t("voidService_run", GetBoolValue(true));
                t("voidService_debitRequestID", GetFieldValue(30));
            }
            else
            {
                AddRequestFields(false);

                // Field 11 goes as billTo_companyTaxID for account class 1 and as customer_ssn for
                // any other class.
                if (dt(GetFieldValue(11)) > 0)
                {
                    t((bankAccount.GetAccountClass() == 1 ? "billTo_companyTaxID" : "customer_ssn"), GetFieldValue(11));
                }
                // Personal accounts send S for type 1 and C otherwise; business checking sends X;
                // business savings throws 593.
                if (bankAccount.GetAccountClass() == 0)
                {
                    if (bankAccount.GetAccountType() == 1)
                    {
                        t("check_accountType", "S");
                    }
                    else
                    {
                        t("check_accountType", "C");
                    }
                }
                else if (bankAccount.GetAccountType() == 0)
                {
                    t("check_accountType", "X");
                }
                else
                {
                    throw new EngineException(593, "Business Savings accounts are not supported by this gateway.");
                }

                // Run flags come from GetBoolValue(true), so they follow BoolFormats entry 1.
                if (GetTransactionType() == 0)
                {
                    t("ecDebitService_run", GetBoolValue(true));
                }
                else
                {
                    t("ecCreditService_run", GetBoolValue(true));
                    t("ecCreditService_debitRequestID", GetFieldValue(30));
                }
            }
            pPostData = new TextBuilder();

            pPostData.e("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            pPostData.e("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\n");
            pPostData.e("  <soap:Header>\n");
            pPostData.e("    <wsse:Security mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">\n");
            pPostData.e("      <wsse:UsernameToken>\n");
            // Credentials come from base.GetAuthorisationCode and base.GetCardType, not from this
            // class's reference and gateway code accessors.
            valueWriter.p(pPostData, "wsse:Username", base.GetAuthorisationCode());
            pPostData.e("        <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">");
            pPostData.e(base.GetCardType());
            pPostData.e("</wsse:Password>\n");
            pPostData.e("      </wsse:UsernameToken>\n");
            pPostData.e("    </wsse:Security>\n");
            pPostData.e("  </soap:Header>\n");
            pPostData.e("  <soap:Body Id=\"MsgBody\">\n");
            pPostData.e("    <nvpRequest xmlns=\"urn:schemas-cybersource-com:transaction-data-1.28\">\n");

            // Each dj pair becomes a name=value line, lines are joined by newlines with none after
            // the last, and values go through AppendEscaped only when cyberSourceXmlEscape is on.
            for (i = 0; i < this.dX(); i++)
            {
                pFormat = this.dj(i);

                pPostData.e(pFormat.GetName());
                pPostData.e("=");

                if (GetUseCustomFlag())
                    pPostData.AppendEscaped(pFormat.GetValue());
                else
                    pPostData.e(pFormat.GetValue());

                if (i < dX() - 1)
                {
                    pPostData.e("\n");
                }
            }

            pPostData.e("</nvpRequest>");
            pPostData.e("</soap:Body></soap:Envelope>");

            hG(pPostData.GetBytes());

            // On a send error the reply text is still parsed before rethrowing, so responseData
            // holds whatever came back.
            try
            {
                SendRawRequest();
            }
            catch (EngineException)
            {
                ParseNameValueResponse(responseData.hW());
                throw;
            }

            ParseNameValueResponse(responseData.hW());

            // The reason code is responseData.fax converted with ToInt.
            SetCyberSourceReasonMessage(responseData.fax.ToInt());

            return sRetVal;
        }



        /// <summary>
        /// Stores "code: text" through Gh, the index-1 slot; 0 stores just "0", and a code missing
        /// from the table gets "Unknown Reason Code.". Code 102 gives "102: One or more fields in
        /// the request contains invalid data.". Always returns 0.
        /// </summary>
        private int SetCyberSourceReasonMessage(int reasonCode)
        {

            int sRetVal = 0;
            TextBuilder sOutput;

            sOutput = new TextBuilder();
            sOutput.AppendNumber(reasonCode); // error number
            if (reasonCode != 0)
            {
                sOutput.e(": ");
                switch (reasonCode)
                {
                    case 100:
                        sOutput.e("Successful transaction.");
                        break;
                    case 101:
                        sOutput.e("The request is missing one or more required fields.");
                        break;
                    case 102:
                        sOutput.e("One or more fields in the request contains invalid data.");
                        break;
                    case 150:
                        sOutput.e("Error - General system failure.");
                        break;
                    case 151:
                        sOutput.e("Error - The request was received but there was a server timeout. This error does not include timeouts between the client and the server.");
                        break;
                    case 152:
                        sOutput.e("Error - The request was received, but a service did not finish running in time.");
                        break;
                    case 200:
                        sOutput.e("The authorization request was approved by the issuing bank but declined by CyberSource because it did not pass the Address Verification Service (AVS) check.");
                        break;
                    case 201:
                        sOutput.e("The issuing bank has questions about the request. You do not receive an authorization code programmatically, but you might receive one verbally by calling the processor.");
                        break;
                    case 202:
                        sOutput.e("Expired card. You might also receive this if the expiration date you provided does not match the date the issuing bank has on file.");
                        break;
                    case 203:
                        sOutput.e("General decline of the card. No other information provided by the issuing bank.");
                        break;
                    case 204:
                        sOutput.e("Insufficient funds in the account.");
                        break;
                    case 205:
                        sOutput.e("Stolen or lost card.");
                        break;
                    case 207:
                        sOutput.e("Issuing bank unavailable.");
                        break;
                    case 208:
                        sOutput.e("Inactive card or card not authorized for card-not-present transactions.");
                        break;
                    case 209:
                        sOutput.e("American Express Card Identification Digits (CID) did not match.");
                        break;
                    case 210:
                        sOutput.e("The card has reached the credit limit.");
                        break;
                    case 211:
                        sOutput.e("Invalid card verification number.");
                        break;
                    case 221:
                        sOutput.e("The customer matched an entry on the processor's negative file.");
                        break;
                    case 230:
                        sOutput.e("The authorization request was approved by the issuing bank but declined by CyberSource because it did not pass the card verification (CV) check.");
                        break;
                    case 231:
                        sOutput.e("Invalid account number.");
                        break;
                    case 232:
                        sOutput.e("The card type is not accepted by the payment processor.");
                        break;
                    case 233:
                        sOutput.e("General decline by the processor.");
                        break;
                    case 234:
                        sOutput.e("There is a problem with your CyberSource merchant configuration.");
                        break;
                    case 235:
                        sOutput.e("The requested amount exceeds the originally authorized amount. Occurs, for example, if you try to capture an amount larger than the original authorization amount.");
                        break;
                    case 236:
                        sOutput.e("Processor failure.");
                        break;
                    case 237:
                        sOutput.e("The authorization has already been reversed.");
                        break;
                    case 238:
                        sOutput.e("The authorization has already been captured.");
                        break;
                    case 239:
                        sOutput.e("The requested transaction amount must match the previous transaction amount.");
                        break;
                    case 240:
                        sOutput.e("The card type sent is invalid or does not correlate with the credit card number.");
                        break;
                    case 241:
                        sOutput.e("The request ID is invalid.");
                        break;
                    case 242:
                        sOutput.e("You requested a capture, but there is no corresponding, unused authorization record. Occurs if there was not a previously successful authorization request or if the previously successful authorization has already been used by another capture request.");
                        break;
                    case 243:
                        sOutput.e("The transaction has already been settled or reversed.");
                        break;
                    case 246:
                        sOutput.e("The capture or credit is not voidable because the capture or credit information has already been submitted to your processor. Or, you requested a void for a type of transaction that cannot be voided.");
                        break;
                    case 247:
                        sOutput.e("You requested a credit for a capture that was previously voided.");
                        break;
                    case 250:
                        sOutput.e("Error - The request was received, but there was a timeout at the payment processor.");
                        break;
                    default:
                        sOutput.e("Unknown Reason Code.");
                        break;

                } // end switch
            } // end if

            responseData.Gh(sOutput.q());

            return sRetVal;
        } // end method

        /// <summary>
        /// Sends PaymentType "Check", the non-blank fields and two joined values, then decodes a
        /// comma-separated reply by position: the first value's leading letter sets the result
        /// code, the rest becomes the message, and later values feed indices 5, 4, 6, 3 and 7.
        /// </summary>
        private int ProcessNcn()
        {
            int sRetVal = 0;
            TextBuilder ncnValue;


            t("PaymentType", "Check");

            AddRequestFields(false);

            ncnValue = new TextBuilder();
            // NCNAccountType is field 4 and field 5 with one space between; NCNTran below is field
            // 31 followed directly by field 25.
            ncnValue.Set(GetFieldValue(4));
            ncnValue.e(" ");
            ncnValue.e(GetFieldValue(5));
            t("NCNAccountType", ncnValue.q());

            ncnValue.X();
            ncnValue.Set(GetFieldValue(31));
            ncnValue.e(GetFieldValue(25));
            t("NCNTran", ncnValue.q());



            SendFormRequest();
            ParseDelimitedResponse(responseData.hW(), ',', true);

            // An empty split, or a first value shorter than five characters, throws 512.
            if ((inputValues.Count() == 0) || inputValues.LengthAt(0) < 5)
                throw new EngineException(512, "Truncated response from Gateway.");

            TextBuilder checkString = new TextBuilder();
            ncnValue.X();
            ncnValue.Set(inputValues.Get(0));
            // The first character picks result code "0" for Y, "1" for N and "2" for U; any other
            // character is passed to ProcessChar with index 0.
            switch (ncnValue.CharAt(0))
            {
                case 'Y':
                    OnFieldParsed(0, "0");   // Success
                    checkString.Set(inputValues.Get(0));
                    // For Y, when the first value has a space after its first character, its last
                    // six characters go to index 2; a first value of length 12 gives characters 6
                    // to 11.
                    if (checkString.IndexOf(" ") > 0)
                    {
                        ncnValue.Set(inputValues.Get(0));
                        ncnValue.Crop(inputValues.LengthAt(0) - 6, inputValues.LengthAt(0));

                        OnFieldParsed(2, ncnValue.q());
                    }
                    break;
                case 'N':
                    OnFieldParsed(0, "1");   // Decline
                    break;
                case 'U':
                    OnFieldParsed(0, "2");   // Unavailable
                    break;
                default:
                    ProcessChar(0, ncnValue.CharAt(0));
                    break;
            }

            UpdateApproval();

            // Index 1 gets the first value without its leading letter.
            ncnValue.Set(inputValues.Get(0));
            ncnValue.Crop(1, inputValues.LengthAt(0));
            OnFieldParsed(1, ncnValue.q());

            // Values 1 and 2, when longer than five characters, pass their second-to-last
            // character to ProcessChar for indices 5 and 4.
            if (inputValues.LengthAt(1) > 5)
            {
                ncnValue.Set(inputValues.Get(1));
                ProcessChar(5, ncnValue.CharAt(inputValues.LengthAt(1) - 2));
            }
            if (inputValues.LengthAt(2) > 5)
            {
                ncnValue.Set(inputValues.Get(2));
                ProcessChar(4, ncnValue.CharAt(inputValues.LengthAt(2) - 2));
            }

            // Values 3 and 4 go to indices 6 and 3 as they are.
            OnFieldParsed(6, inputValues.Get(3));
            OnFieldParsed(3, inputValues.Get(4));

            // Index 7 gets the text after the first "=" of value 5, only when "=" is not its first
            // character; "ID=42" gives "42".
            ncnValue.Set(inputValues.Get(5));
            if (ncnValue.IndexOf("=") > 0)
            {
                ncnValue.RemoveStart(ncnValue.IndexOf("=") + 1);
                OnFieldParsed(7, ncnValue.q());

            }

            return sRetVal;
        } // end method

        /// <summary>
        /// Builds an &lt;order&gt; XML document, passes the host and port taken from the base
        /// GetNameOnCard value to b instead of calling SendRawRequest, and parses the reply under a
        /// wrapper root element.
        /// </summary>
        private int ProcessLinkPoint()
        {
            int sRetVal = 0;
            TextBuilder template;
            TextBuilder bAddrnum;

            template = new TextBuilder();
            bAddrnum = new TextBuilder();

            template.e("<order>\n");
            template.e("  <merchantinfo>\n");
            valueWriter.X(template, GetFieldName(0), GetFieldValue(0), true);
            template.e("\n  </merchantinfo>\n");

            template.e("  <orderoptions>\n");
            valueWriter.X(template, GetFieldName(25), GetFieldValue(25), true);
            valueWriter.p(template, GetFieldName(33), GetFieldValue(33));
            template.e("\n  </orderoptions>\n");
            template.e("  <payment>\n");
            valueWriter.X(template, GetFieldName(26), GetFieldValue(26), true);
            template.e("\n  </payment>\n");

            template.e("  <telecheck>\n");
            valueWriter.X(template, GetFieldName(3), GetFieldValue(3), true);
            valueWriter.X(template, GetFieldName(2), GetFieldValue(2), true);
            valueWriter.p(template, GetFieldName(32), GetFieldValue(32));
            valueWriter.X(template, GetFieldName(6), GetFieldValue(6), true);

            bAddrnum.X();
            // bankstate comes from the special field of that name, or from field 9 when that is
            // blank.
            bAddrnum.Set(base.FindRequestValue("bankstate"));
            if (bAddrnum.Length() == 0)
                bAddrnum.Set(GetFieldValue(9));

            valueWriter.X(template, "bankstate", bAddrnum.q(), true);
            valueWriter.X(template, GetFieldName(8), GetFieldValue(8), true);
            valueWriter.X(template, GetFieldName(9), GetFieldValue(9), true);
            bAddrnum.X();
            bAddrnum.Set(GetFieldValue(4));
            bAddrnum.e(GetFieldValue(5));
            // accounttype joins fields 4 and 5 with no separator.
            valueWriter.X(template, "accounttype", bAddrnum.q(), true);
            valueWriter.p(template, GetFieldName(11), GetFieldValue(11));
            template.e("\n  </telecheck>\n");

            template.e("  <billing>\n");

            // addrnum is written only when LicenseChecker.de returns a non-zero number for the
            // customer address.
            int addressNumber = ((LicenseChecker)this).de(customer.GetAddress());
            if (addressNumber != 0)
            {
                bAddrnum.X();
                bAddrnum.AppendNumber(addressNumber);

                valueWriter.p(template, "addrnum", bAddrnum.q());
            }

            valueWriter.p(template, GetFieldName(20), GetFieldValue(20));
            valueWriter.p(template, GetFieldName(7), GetFieldValue(7));
            valueWriter.p(template, GetFieldName(12), GetFieldValue(12));
            valueWriter.p(template, GetFieldName(16), GetFieldValue(16));
            valueWriter.p(template, GetFieldName(17), GetFieldValue(17));
            valueWriter.p(template, GetFieldName(18), GetFieldValue(18));
            valueWriter.p(template, GetFieldName(19), GetFieldValue(19));
            valueWriter.p(template, GetFieldName(21), GetFieldValue(21));
            valueWriter.p(template, GetFieldName(23), GetFieldValue(23));
            valueWriter.p(template, GetFieldName(24), GetFieldValue(24));
            valueWriter.p(template, GetFieldName(22), GetFieldValue(22));
            valueWriter.p(template, GetFieldName(13), GetFieldValue(13));
            template.e("\n  </billing>\n");

            template.e("  <transactiondetails>\n");
            valueWriter.p(template, GetFieldName(29), GetFieldValue(29));
            valueWriter.p(template, "transactionorigin", base.FindRequestValue("transactionorigin"));
            template.e("\n  </transactiondetails>\n");

            // The notes element appears only when field 28 is non-blank.
            if (dt(GetFieldValue(28)) > 0)
            {
                template.e("  <notes>\n");
                valueWriter.p(template, GetFieldName(28), GetFieldValue(28));
                template.e("\n  </notes>\n");
            }

            template.e("</order>");

            hn("application/url-encoded");
            hG(template.GetBytes());
            // extract the request URL into host and port.

            TextBuilder url, strPort;
            int iLength = 0;
            int iStart = 0;


            url = new TextBuilder();
            strPort = new TextBuilder();

            url.Set(base.GetNameOnCard());

            iLength = url.IndexOf("://");
            iStart = iLength < 0 ? 0 : iLength + 3;
            iLength = url.IndexOf(":", iStart);
            int iPort = 0;
            if (iLength == -1)
            {
                iPort = 1129;
            }
            else
            {
                strPort.X();
                strPort.Set(url.q());
                strPort.RemoveStart(iLength + 1);
                iPort = strPort.ToInt();
            }

            url.Crop(iStart, iLength == -1 ? url.Length() : iLength);

            akb = 2;
            ((HttpClient)this).d = 1;
            lj(1);

            MC(LicenseChecker.yu);
            b(url.q(), iPort);

            // When dA throws an EngineException, Mq(false) runs before it is rethrown.
            try
            {
                dA(((HttpClient)this).@do());
            }
            catch (EngineException ex)
            {
                Mq(false);
                throw ex;
            }

            ((ResponseBase)this).dK();
            // responseData.hI gets base.GetEncodedResponse() here, as SendRawRequest does on its
            // own path.
            responseData.hI(base.GetEncodedResponse());

            TextBuilder tmpStr;
            tmpStr = new TextBuilder();

            // The reply is wrapped in <root> so it has a single root element, and the "/root/"
            // prefix given to ParseXmlResponse matches that wrapper.
            tmpStr.Set("<root>");
            tmpStr.e(responseData.hW());
            tmpStr.e("</root>");
            ParseXmlResponse(ResponseFields, tmpStr.q(), "/root/");

            UpdateApproval();

            // When dt of he() is 4 or more, its fourth character (index 3) goes to the hj slot, so
            // "ABCD" gives "D"; shorter values blank the slot.
            if (!(dt(responseData.he()) < 4))
            {
                tmpStr.Set(responseData.he());
                tmpStr.Crop(3, 4);
                responseData.hj(tmpStr.q());
            }
            else
            {
                responseData.hj("");
            }

            return sRetVal;

        }


        /// <summary>
        /// Builds a SOAP request whose operation element is the TransactionTypes entry, with a
        /// header of credentials and special fields, then payment details for sales or refund
        /// details for credits; voids throw 593.
        /// </summary>
        private int ProcessGovConnect()
        {
            int sRetVal = 0;
            TextBuilder template;
            TextBuilder bAddrnum;

            template = new TextBuilder();
            bAddrnum = new TextBuilder();

            template.e("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
            template.e("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n");
            template.e("<soap:Body>\r\n");
            template.e("<");
            template.e(TransactionTypes.Get(GetTransactionType()));
            template.e(" xmlns=\"http://govconnect.com/epay\">\r\n");
            template.e("<request>\r\n");
            template.e("<Header>\r\n");
            valueWriter.p(template, GetFieldName(0), GetFieldValue(0));
            valueWriter.p(template, GetFieldName(1), GetFieldValue(1));

            valueWriter.p(template, "PaymentChannel", base.FindRequestValue("PaymentChannel"));

            valueWriter.p(template, "SourceIP", base.FindRequestValue("SourceIP"));
            template.e("\r\n" + "</Header>" + "\r\n");

            switch (GetTransactionType())
            {
                case 0:
                    valueWriter.p(template, GetFieldName(29), GetFieldValue(29));
                    valueWriter.p(template, GetFieldName(13), GetFieldValue(13));
                    valueWriter.X(template, "PaymentAmount", GetFieldValue(26), true);
                    valueWriter.p(template, "ConvenienceFee", GetConvenienceFee());
                    template.e("\r\n" + "<PaymentInfo>" + "\r\n");

                    {
                        // A business account whose special field PaymentMedium is "eCheck" is sent
                        // as "BusinessCheck"; any other value passes through.
                        string PaymentMediumEC = base.FindRequestValue("PaymentMedium");
                        if (bankAccount.GetAccountClass() == 1 && e(PaymentMediumEC, "eCheck") == 0)
                            valueWriter.p(template, "PaymentMedium", "BusinessCheck"); // Overrides eCheck
                        else
                            valueWriter.p(template, "PaymentMedium", base.FindRequestValue("PaymentMedium"));
                    }
                    template.e("\r\n" + "<PaymentInfoEFT>" + "\r\n");
                    valueWriter.p(template, GetFieldName(5), GetFieldValue(5));
                    valueWriter.p(template, GetFieldName(2), GetFieldValue(2));
                    valueWriter.p(template, GetFieldName(3), GetFieldValue(3));
                    valueWriter.p(template, "BankState", base.FindRequestValue("BankState"));
                    valueWriter.p(template, GetFieldName(6), GetFieldValue(6));
                    valueWriter.p(template, GetFieldName(8), GetFieldValue(8));
                    valueWriter.p(template, GetFieldName(9), GetFieldValue(9));
                    // Personal accounts send field 11 as SSN; business accounts send field 12, and
                    // field 11 as FederalTaxID.
                    if (bankAccount.GetAccountClass() == 0)
                        valueWriter.p(template, "SSN", GetFieldValue(11));
                    else
                    {
                        valueWriter.p(template, GetFieldName(12), GetFieldValue(12));
                        valueWriter.p(template, "FederalTaxID", GetFieldValue(11));
                    }
                    valueWriter.p(template, "AuthorizationMedium", base.FindRequestValue("AuthorizationMedium"));
                    valueWriter.p(template, "PreNoteStatus", base.FindRequestValue("PreNoteStatus"));

                    // The billing address elements are built in a separate buffer and then passed
                    // as the value of AddressBilling.
                    bAddrnum.X();

                    valueWriter.p(bAddrnum, GetFieldName(14), GetFieldValue(14));
                    valueWriter.p(bAddrnum, GetFieldName(15), GetFieldValue(15));
                    valueWriter.p(bAddrnum, GetFieldName(23), GetFieldValue(23));
                    valueWriter.p(bAddrnum, GetFieldName(22), GetFieldValue(22));
                    valueWriter.p(bAddrnum, GetFieldName(16), GetFieldValue(16));
                    valueWriter.p(bAddrnum, GetFieldName(17), GetFieldValue(17));
                    valueWriter.p(bAddrnum, GetFieldName(18), GetFieldValue(18));
                    valueWriter.p(bAddrnum, GetFieldName(19), GetFieldValue(19));
                    valueWriter.p(bAddrnum, GetFieldName(20), GetFieldValue(20));
                    valueWriter.p(bAddrnum, GetFieldName(21), GetFieldValue(21));

                    valueWriter.p(template, "AddressBilling", bAddrnum.q());
                    template.e("\r\n" + "</PaymentInfoEFT>" + "\r\n");
                    template.e("</PaymentInfo>" + "\r\n");
                    break;

                case 1:
                    valueWriter.p(template, GetFieldName(30), GetFieldValue(30));
                    // Credits reference field 30 and send the amount as RefundAmount and the
                    // ConvenienceFee setting as ConvenienceFeeRefundAmount.
                    valueWriter.X(template, "RefundAmount", GetFieldValue(26), true);
                    valueWriter.p(template, "ConvenienceFeeRefundAmount", GetConvenienceFee());
                    break;
                default:
                    throw new EngineException(593, "Transaction Type not supported.");
            }

            template.e("</request>" + "\r\n");

            template.e("</");
            template.e(TransactionTypes.Get(GetTransactionType()));
            template.e(">" + "\r\n");
            template.e("</soap:Body>" + "\r\n");
            template.e("</soap:Envelope>" + "\r\n");

            hn("text/xml; charset=utf-8");

            hG(template.GetBytes());



            try
            {
                SendRawRequest();
            }
            catch (EngineException ex)
            {
                // On a send error the reply is parsed first; then, depending on DOMdoc.HasPath,
                // the exception is either replaced by one with the same code (ex.A()) and the
                // selected text as message, or rethrown as it is.
                ParseXmlResult(responseData.hW());

                XmlDocument DOMdoc;
                DOMdoc = new XmlDocument(null, new object());
                DOMdoc.SetBuildDom(true);
                DOMdoc.de(responseData.hW());

                if (DOMdoc.HasPath(""))
                {
                    DOMdoc.SelectPath("");
                    throw new EngineException(ex.A(), DOMdoc.GetText());
                }

                throw;
            }

            ParseXmlResult(responseData.hW());

            if (GetTransactionType() == 2)
            {
                responseData.hy(base.TryGetResponseValue("/Envelope/Body/[1]/[1]/RefundAmount"));
            }
            return sRetVal;
        }


        /// <summary>
        /// Builds a TRANSACTION document of FIELD elements from fixed indices and request keys,
        /// sends it raw, turns the FIELDS of the reply into name=value lines, and parses those.
        /// </summary>
        private int ProcessGoEMerchant()
        {
            int sRetVal = 0;
            TextBuilder template;

            template = new TextBuilder();

            template.e("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            template.e("<TRANSACTION>\n");
            template.e("  <FIELDS>\n");
            // AppendFieldElement writes blank values too, so every listed field appears even when
            // empty.
            AppendFieldElement(template, GetFieldName(0), GetFieldValue(0));
            AppendFieldElement(template, (GetUseMerchantFlag() ? "gateway_id" : GetFieldName(1)), GetFieldValue(1));
            AppendFieldElement(template, GetFieldName(25), GetFieldValue(25));
            AppendFieldElement(template, GetFieldName(29), GetFieldValue(29));
            AppendFieldElement(template, GetFieldName(26), GetFieldValue(26));

            AppendFieldElement(template, GetFieldName(28), GetFieldValue(28));
            AppendFieldElement(template, GetFieldName(2), GetFieldValue(2));
            AppendFieldElement(template, GetFieldName(3), GetFieldValue(3));
            AppendFieldElement(template, GetFieldName(5), GetFieldValue(5));
            AppendFieldElement(template, GetFieldName(6), GetFieldValue(6));

            AppendFieldElement(template, GetFieldName(7), GetFieldValue(7));
            AppendFieldElement(template, GetFieldName(16), GetFieldValue(16));
            AppendFieldElement(template, GetFieldName(17), GetFieldValue(17));
            AppendFieldElement(template, GetFieldName(18), GetFieldValue(18));
            AppendFieldElement(template, GetFieldName(19), GetFieldValue(19));

            AppendFieldElement(template, GetFieldName(20), GetFieldValue(20));
            AppendFieldElement(template, GetFieldName(21), GetFieldValue(21));
            AppendFieldElement(template, GetFieldName(22), GetFieldValue(22));
            AppendFieldElement(template, GetFieldName(23), GetFieldValue(23));
            AppendFieldElement(template, GetFieldName(13), GetFieldValue(13));

            // This loop is bounded by base.GetFieldCount(), not this class's GetFieldCount, which
            // returns the invoice text.
            for (int i = 0; i < base.GetFieldCount(); i++)
            {
                AppendFieldElement(template, ((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
            }

            template.e("  </FIELDS>\n");
            template.e("</TRANSACTION>");

            hn("text/xml");

            hG(template.GetBytes());

            SendRawRequest();

            XmlDocument DOMdoc;
            TextBuilder buffer;
            DOMdoc = new XmlDocument(null, new object());
            buffer = new TextBuilder();
            // Each child of /RESPONSE/FIELDS becomes a line of its first attribute value, "=" and
            // its text; a child with first attribute "status" and text "1" adds "status=1". Any
            // XML error becomes 513.
            try
            {
                DOMdoc.SetBuildDom(true);
                DOMdoc.de(responseData.hW());
                DOMdoc.SelectPath("/RESPONSE/FIELDS");

                int iCount = DOMdoc.ChildCount();

                for (int i = 1; i <= iCount; i++)
                {
                    TextBuilder buffer2 = new TextBuilder();
                    buffer2.Set("/RESPONSE/FIELDS/[");
                    buffer2.AppendNumber(i);
                    buffer2.e("]");
                    DOMdoc.SelectPath(buffer2.q());
                    buffer.e(DOMdoc.AttributeValue(0));
                    buffer.e("=");
                    buffer.e(DOMdoc.GetText());
                    buffer.e("\n");
                }

            }
            catch (EngineException)
            {
                throw new EngineException(513, "Unable to parse response: Invalid XML");
            }

            ParseNameValueResponse(buffer.q());

            UpdateApproval();

            return sRetVal;

        }


        /// <summary>
        /// Writes &lt;FIELD KEY="key"&gt;value&lt;/FIELD&gt; and a newline; unlike the other
        /// element helpers here it does not skip blank values.
        /// </summary>
        private int AppendFieldElement(TextBuilder buffer, string key, string value)
        {
            int sRetVal = 0;
            TextBuilder tmp;
            tmp = new TextBuilder();
            tmp.e("<FIELD KEY=\"");
            tmp.e(key);
            tmp.e("\">");
            tmp.e(value);
            tmp.e("</FIELD>\n");
            buffer.e(tmp.q());

            return sRetVal;
        }


        /// <summary>
        /// Requires field 14 or field 12 to be non-blank, else 593, then sends every non-blank
        /// field plus x_ach_account_type (fields 4 and 5 joined) and parses the XML reply.
        /// </summary>
        private int ProcessAchAccountTypeGateway()
        {
            int sRetVal = 0;
            TextBuilder holder;

            if (dt(GetFieldValue(14)) <= 0 && dt(GetFieldValue(12)) <= 0)
            {
                throw new EngineException(593, "You must set either the Customer's Name or the CompanyName.");
            }

            holder = new TextBuilder();

            AddRequestFields(false);

            holder.e(GetFieldValue(4));
            holder.e(GetFieldValue(5));

            t("x_ach_account_type", holder.q());

            SendFormRequest(); // performs the actual posting.

            ParseXmlResult(responseData.hW());

            return sRetVal;
        }


        /// <summary>
        /// Checks that the payment type fits the transaction type and account class, builds a SOAP
        /// ACH request with store credentials, account, customer, amount and date fields, sends it
        /// raw with a SOAPAction header, and maps the numeric result to a message.
        /// </summary>
        private int ProcessHeartland()
        {
            int sRetVal = 0;
            TextBuilder template;

            // ProcessTransaction has already set the payment type to 1 or 3 from the account class
            // for credits, so these checks mainly catch a sale whose payment type and class
            // disagree: type 1 needs class 0 and type 3 needs class 1.
            if (GetTransactionType() == 1 && GetMerchantAlias() != 1 && GetMerchantAlias() != 3)
            {
                throw new EngineException(593, "PaymentType must be set to 'CCD' or 'PPD' when performing a credit.");
            }

            if (GetMerchantAlias() == 1 && bankAccount.GetAccountClass() != 0)
            {
                throw new EngineException(593, "Bank AccountClass must be set to 'Personal' when the 'PPD' PaymentType is specified.");
            }

            if (GetMerchantAlias() == 3 && bankAccount.GetAccountClass() != 1)
            {
                throw new EngineException(593, "Bank AccountClass must be set to 'Business' when the 'CCD' PaymentType is specified.");
            }


            template = new TextBuilder();
            CsvBuilder cardExpValues;
            TextBuilder strHref;

            template.e("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ach=\"http://ach.services.web.jcx.com\">\n");
            template.e(" <soapenv:Header/>\n");
            template.e(" <soapenv:Body>\n");
            template.e("   <ach:submitAchRequest>\n");
            template.e("     <auth>\n");
            valueWriter.p(template, "authenticationType", "0");
            valueWriter.p(template, GetFieldName(0), GetFieldValue(0));
            valueWriter.p(template, GetFieldName(1), GetFieldValue(1));
            valueWriter.p(template, "storeId", GetHeartlandStoreId());
            template.e("     </auth>\n");
            template.e("     <achFullRequest>\n");
            valueWriter.p(template, GetFieldName(3), GetFieldValue(3));
            valueWriter.p(template, GetFieldName(2), GetFieldValue(2));
            valueWriter.p(template, GetFieldName(5), GetFieldValue(5));
            valueWriter.p(template, GetFieldName(4), GetFieldValue(4));
            valueWriter.p(template, GetFieldName(31), GetFieldValue(31));

            valueWriter.p(template, GetFieldName(7), GetFieldValue(7));
            valueWriter.p(template, GetFieldName(12), GetFieldValue(12));
            valueWriter.p(template, GetFieldName(16), GetFieldValue(16));
            valueWriter.p(template, GetFieldName(17), GetFieldValue(17));
            valueWriter.p(template, GetFieldName(18), GetFieldValue(18));
            valueWriter.p(template, GetFieldName(22), GetFieldValue(22));
            valueWriter.p(template, GetFieldName(23), GetFieldValue(23));
            valueWriter.p(template, GetFieldName(19), GetFieldValue(19));
            valueWriter.p(template, GetFieldName(20), GetFieldValue(20));

            valueWriter.p(template, GetFieldName(25), GetFieldValue(25));
            valueWriter.p(template, GetFieldName(26), GetFieldValue(26));
            valueWriter.p(template, GetFieldName(29), GetFieldValue(29));

            // Timestamp parts 1, 2 and 0 form MM/DD/YYYY, sent as both submit_date and
            // authorization_date_on_file.
            cardExpValues = new CsvBuilder();
            strHref = new TextBuilder();
            this.WriteTimestamp(cardExpValues, true, true);
            strHref.Set(cardExpValues.Get(1));
            strHref.e("/");
            strHref.e(cardExpValues.Get(2));
            strHref.e("/");
            strHref.e(cardExpValues.Get(0));

            valueWriter.p(template, "submit_date", strHref.q());
            valueWriter.p(template, "authorization_date_on_file", strHref.q());


            // Request keys are written after the fixed fields with valueWriter.X and true.
            for (int i = 0; i < base.GetFieldCount(); i++)
            {
                valueWriter.X(template, ((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i), true);
            }

            template.e("     </achFullRequest>\n");
            template.e("   </ach:submitAchRequest>\n");
            template.e(" </soapenv:Body>\n");
            template.e("</soapenv:Envelope>\n");

            hG(template.GetBytes());

            hn("text/xml;charset=UTF-8");

            hf("SOAPAction: \"submitAchRequest\"");

            SendRawRequest();

            ParseXmlResult(responseData.hW());
            // LicenseChecker.de turns ht() into the number passed to SetHeartlandResultMessage.
            SetHeartlandResultMessage(((LicenseChecker)this).de(responseData.ht()));
            return sRetVal;

        }

        /// <summary>
        /// Stores the message for the code through Gh; 8 and 16 share "System error.", unknown
        /// codes get "Unknown Reason Code.", and any non-zero code also copies hI into the index-10
        /// slot. Always returns 0.
        /// </summary>
        private int SetHeartlandResultMessage(int resultCode)
        {

            int sRetVal = 0;
            switch (resultCode)
            {
                case 0:
                    responseData.Gh("ACH OK.");
                    break;
                case 1:
                    responseData.Gh("Validation error.");
                    break;
                case 4:
                    responseData.Gh("Data base error.");
                    break;
                case 8:
                    responseData.Gh("System error.");
                    break;
                case 16:
                    responseData.Gh("System error.");
                    break;
                case 32:
                    responseData.Gh("Authentication error: wrong login/password.");
                    break;
                case 128:
                    responseData.Gh("Authentication error: Unknown store.");
                    break;
                case 256:
                    responseData.Gh("Authentication error: wrong authentication type.");
                    break;
                default:
                    responseData.Gh("Unknown Reason Code.");
                    break;
            } // end switch


            if (resultCode != 0) // if not 00 set decline
            {
                responseData.Gl(responseData.hI());
            }

            return sRetVal;
        } // end method


        /// <summary>
        /// Sends the non-blank fields plus an account type and a timestamp, takes the ECHOTYPE1
        /// text as the message and parses only the ECHOTYPE3 block as XML; without that block the
        /// method returns before any XML parse or approval update.
        /// </summary>
        private int ProcessEcho()
        {
            int sRetVal = 0;
            TextBuilder template;
            template = new TextBuilder();
            CsvBuilder transaction_dt;
            transaction_dt = new CsvBuilder();

            AddRequestFields(false);

            // ec_account_type joins fields 4 and 5; ec_transaction_dt below joins six timestamp
            // parts with no separator, giving YYYYMMDDHHmmss.
            template.e(GetFieldValue(4));
            template.e(GetFieldValue(5));
            t("ec_account_type", template.q());

            template.X();
            this.WriteTimestamp(transaction_dt, true, true);
            template.e(transaction_dt.Get(0));
            template.e(transaction_dt.Get(1));
            template.e(transaction_dt.Get(2));
            template.e(transaction_dt.Get(3));
            template.e(transaction_dt.Get(4));
            template.e(transaction_dt.Get(5));
            t("ec_transaction_dt", template.q());

            SendFormRequest();

            TextBuilder tmpHold;
            tmpHold = new TextBuilder();
            tmpHold.Set(responseData.hW());

            // 11 is the length of "<ECHOTYPE1>", so the start offset lands just after the opening
            // tag and the text up to the closing tag is kept.
            int iStart = tmpHold.IndexOf("<ECHOTYPE1>");
            int iStop = tmpHold.IndexOf("</ECHOTYPE1>");
            if ((iStart != -1 && iStop != -1))
            {
                tmpHold.Crop(iStart + 11, iStop);
                responseData.Gh(tmpHold.q());
            }

            tmpHold.Set(responseData.hW());
            iStart = tmpHold.IndexOf("<ECHOTYPE3>");
            if (iStart == -1)
            {
                return sRetVal;
            }

            iStop = tmpHold.IndexOf("</ECHOTYPE3>");
            if (iStop == -1)
            {
                return sRetVal;
            }
            // 12 is the length of "</ECHOTYPE3>", so the kept block includes both tags and parses
            // as one element.
            tmpHold.Crop(iStart, iStop + 12);

            ParseXmlResult(tmpHold.q());
            return sRetVal;
        }
        /// <summary>
        /// Parses the name=value reply, then forces result code "1" when hu() is blank and "0"
        /// otherwise, recomputes approval and runs CopyTo.
        /// </summary>
        private int ProcessAuthCheckGateway()
        {
            int sRetVal = 0;

            AddRequestFields(false);

            SendFormRequest(); // performs the actual posting.

            ParseNameValueResponse(responseData.hW());

            if (dt(responseData.hu()) == 0)
            {
                OnFieldParsed(0, "1");
            }
            else
            {
                OnFieldParsed(0, "0");
            }

            UpdateApproval();

            responseData.CopyTo();

            return sRetVal;
        }

        /// <summary>
        /// Requires the invoice text (this class's GetFieldCount) and field 0, writes request keys
        /// and then every named field except 2 to 5 and 32, and puts the account fields inside an
        /// ACH element.
        /// </summary>
        private int ProcessJetPay()
        {
            int sRetVal = 0;

            TextBuilder mRequest;

            if (dt(GetFieldCount()) == 0)
                throw new EngineException(593, "The Invoice property is required for this gateway.");

            if (dt(GetFieldValue(0)) == 0)
                throw new EngineException(593, "You must set the MerchantLogin property (JetPay 'TerminalId') for the JetPay gateway.");


            mRequest = new TextBuilder();

            mRequest.e("<JetPay>");
            for (int i = 0; i < base.GetFieldCount(); i++)
            {
                valueWriter.p(mRequest, ((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
            }

            for (int i2 = 0; i2 < RequestFields.Count(); i2++)
            {
                if ((e(GetFieldName(i2), "NULL") != 0) && (e(GetFieldName(i2), "FILLER") != 0))
                {
                    // Fields 2, 3 and 32 go inside the ACH element instead, and 4 and 5 are
                    // expressed by its Type attribute, which reads the account class and type
                    // directly.
                    if (!((i2 >= 2 && i2 <= 5) || (i2 == 32)))
                    {
                        valueWriter.p(mRequest, GetFieldName(i2), GetFieldValue(i2));
                    }
                }
            }

            mRequest.e("<ACH Type=\"");
            // Personal accounts give SAVINGS for type 1 and CHECKING otherwise; business checking
            // gives BUSINESSCK; business savings throws 593. The SEC attribute is field 31.
            if (bankAccount.GetAccountClass() == 0) // PERSONAL
            {
                if (bankAccount.GetAccountType() == 1)
                {
                    mRequest.e("SAVINGS\" ");
                }
                else
                {
                    mRequest.e("CHECKING\" ");
                }
            }
            else // BUSINESS
            {
                if (bankAccount.GetAccountType() == 0)
                {
                    mRequest.e("BUSINESSCK\" ");
                }
                else
                {
                    throw new EngineException(593, "Business Savings accounts are not supported by this gateway.");
                }
            }

            mRequest.e("SEC=\"");
            mRequest.e(GetFieldValue(31));
            mRequest.e("\">");

            valueWriter.p(mRequest, GetFieldName(3), GetFieldValue(3));
            valueWriter.p(mRequest, GetFieldName(2), GetFieldValue(2));
            valueWriter.p(mRequest, GetFieldName(32), GetFieldValue(32));

            mRequest.e("</ACH>");

            mRequest.e("</JetPay>");

            hn("text/xml; charset=\"utf-8\"");
            hG(mRequest.GetBytes());

            SendRawRequest();

            ParseXmlResult(responseData.hW());

            return sRetVal;

        }


        /// <summary>
        /// Requires the MerchantCode setting and the transaction description, builds an online
        /// request whose operation element is the TransactionTypes entry with optional attributes,
        /// and parses the XML reply.
        /// </summary>
        private int ProcessLitle()
        {
            int sRetVal = 0;

            CsvBuilder TimeStamp;
            TextBuilder TimeStamp2;

            if (dt(GetMerchantCode()) == 0)
                throw new EngineException(593, "This gateway requires the MerchantCode config be set with the merchant id supplied to you by Litle.");

            if (dt(RebuildRequestPairs()) == 0)
                throw new EngineException(593, "This gateway requires the TransactionDesc property for all transactions.");

            TimeStamp = new CsvBuilder();
            TimeStamp2 = new TextBuilder();

            this.WriteTimestamp(TimeStamp, true, true);
            TimeStamp2.e(TimeStamp.Get(0)); 	//Year
            TimeStamp2.e("-");
            TimeStamp2.e(TimeStamp.Get(1));	//Month
            TimeStamp2.e("-");
            TimeStamp2.e(TimeStamp.Get(2));	//Day

            TextBuilder request;
            request = new TextBuilder();
            request.e("<litleOnlineRequest version=\"8.13\" xmlns=\"http://www.litle.com/schema\" merchantId=\"");
            request.e(GetMerchantCode());
            request.e("\">\r\n");
            request.e("<authentication>\r\n");
            valueWriter.p(request, GetFieldName(0), GetFieldValue(0));
            valueWriter.p(request, GetFieldName(1), GetFieldValue(1));
            request.e("\r\n</authentication>\r\n");
            request.e("<" + TransactionTypes.Get(GetTransactionType()));
            // The id, reportGroup and customerId attributes are each added only when their field
            // is non-blank.
            if (dt(GetFieldValue(27)) > 0)
            {
                request.e(" id=\"");
                request.e(GetFieldValue(27));
                request.e("\"");
            }
            if (dt(GetFieldValue(28)) > 0)
            {
                request.e(" reportGroup=\"");
                request.e(GetFieldValue(28));
                request.e("\"");
            }
            if (dt(GetFieldValue(13)) > 0)
            {
                request.e(" customerId=\"");
                request.e(GetFieldValue(13));
                request.e("\"");
            }
            request.e(">\r\n  ");
            switch (GetTransactionType())
            {
                case 0:
                    // Sales also require field 29 and carry amount, billing address and an echeck
                    // block; credits send field 30 and the amount; voids send field 30 only.
                    if (dt(GetFieldValue(29)) == 0)
                        throw new EngineException(593, "Litle requires the InvoiceNumber property for this type of transaction.");

                    valueWriter.p(request, GetFieldName(29), GetFieldValue(29));
                    valueWriter.p(request, GetFieldName(26), GetFieldValue(26));
                    valueWriter.p(request, "orderSource", base.FindRequestValue("orderSource"));

                    request.e("\r\n");
                    request.e("<billToAddress>\r\n");
                    valueWriter.p(request, GetFieldName(7), GetFieldValue(7));
                    valueWriter.p(request, GetFieldName(14), GetFieldValue(14));
                    valueWriter.p(request, GetFieldName(15), GetFieldValue(15));
                    valueWriter.p(request, GetFieldName(16), GetFieldValue(16));
                    valueWriter.p(request, GetFieldName(17), GetFieldValue(17));
                    valueWriter.p(request, GetFieldName(18), GetFieldValue(18));
                    valueWriter.p(request, GetFieldName(19), GetFieldValue(19));
                    valueWriter.p(request, GetFieldName(20), GetFieldValue(20));
                    valueWriter.p(request, GetFieldName(21), GetFieldValue(21));
                    valueWriter.p(request, GetFieldName(22), GetFieldValue(22));
                    valueWriter.p(request, GetFieldName(23), GetFieldValue(23));
                    request.e("\r\n</billToAddress>\r\n");

                    request.e("<echeck>\r\n");
                    // Business accounts give "Corp Savings" for type 1 and "Corporate" otherwise;
                    // personal accounts give "Savings" or "Checking".
                    if (bankAccount.GetAccountClass() == 1)
                    {
                        valueWriter.p(request, "accType", (bankAccount.GetAccountType() == 1 ? "Corp Savings" : "Corporate"));
                    }
                    else
                    {
                        valueWriter.p(request, "accType", (bankAccount.GetAccountType() == 1 ? "Savings" : "Checking"));
                    }
                    valueWriter.p(request, GetFieldName(5), GetFieldValue(5));
                    valueWriter.p(request, GetFieldName(3), GetFieldValue(3));
                    valueWriter.p(request, GetFieldName(2), GetFieldValue(2));
                    valueWriter.p(request, GetFieldName(32), GetFieldValue(32));
                    request.e("\r\n</echeck>");

                    break;
                case 1:
                    valueWriter.p(request, GetFieldName(30), GetFieldValue(30));
                    valueWriter.p(request, GetFieldName(26), GetFieldValue(26));
                    break;
                case 2:
                    valueWriter.p(request, GetFieldName(30), GetFieldValue(30));
                    break;
                default:
                    throw new EngineException(511, "Invalid transaction type for this Gateway. Please see help file.");
            }

            request.e("\r\n</" + TransactionTypes.Get(GetTransactionType()) + ">\r\n");

            request.e("</litleOnlineRequest>");

            hn("text/xml; charset=utf-8");
            hG(request.GetBytes());

            SendRawRequest();

            ParseXmlResult(responseData.hW());

            return sRetVal;

        }

        /// <summary>
        /// Requires the Netbanx account number setting and fields 0, 1, 6 and 32 (511 for each),
        /// then sends txnMode and an XML txnRequest as one body and parses the XML reply.
        /// </summary>
        private int ProcessNetbanx()
        {
            int sRetVal = 0;

            TextBuilder structredRequest;
            TextBuilder checkProperties;

            if (dt(GetNetbanxAccountNumber()) == 0)
                throw new EngineException(511, "Netbanx requires the NetBanxAccountNumber configuration setting to be specified.");

            if (dt(GetFieldValue(0)) == 0)
                throw new EngineException(511, "Netbanx requires the MerchantLogin property to be specified.");

            if (dt(GetFieldValue(1)) == 0)
                throw new EngineException(511, "Netbanx requires the MerchantPassword property to be specified.");

            if (dt(GetFieldValue(6)) == 0)
                throw new EngineException(511, "Netbanx requires the BankName property to be specified.");

            if (dt(GetFieldValue(32)) == 0)
                throw new EngineException(511, "Netbanx requires the CheckNumber property to be specified.");

            if (GetTransactionType() == 1 && GetMerchantAlias() == 0)
            {
                SetPaymentType(1);
            }

            structredRequest = new TextBuilder();


            checkProperties = new TextBuilder();

            // The body has the form txnMode=field 25 value, then "&txnRequest=" and the XML
            // appended after the equals sign.
            structredRequest.e("txnMode=");
            structredRequest.e(GetFieldValue(25));
            structredRequest.e("&txnRequest=");
            structredRequest.e("<ddCheckRequestV1 xmlns=\"http://www.optimalpayments.com/directdebit/xmlschema/v1\">");
            structredRequest.e("<merchantAccount>");
            valueWriter.p(structredRequest, "accountNum", GetNetbanxAccountNumber());
            valueWriter.p(structredRequest, GetFieldName(0), GetFieldValue(0));
            valueWriter.p(structredRequest, GetFieldName(1), GetFieldValue(1));
            structredRequest.e("</merchantAccount>");
            valueWriter.p(structredRequest, GetFieldName(29), GetFieldValue(29));
            valueWriter.p(structredRequest, GetFieldName(26), GetFieldValue(26));

            // accountType joins fields 4 and 5 with no separator.
            checkProperties.e(GetFieldValue(4));
            checkProperties.e(GetFieldValue(5));

            structredRequest.e("<check>");
            valueWriter.p(structredRequest, "accountType", checkProperties.q());
            valueWriter.p(structredRequest, GetFieldName(6), GetFieldValue(6));
            valueWriter.p(structredRequest, GetFieldName(32), GetFieldValue(32));
            valueWriter.p(structredRequest, GetFieldName(3), GetFieldValue(3));
            valueWriter.p(structredRequest, GetFieldName(2), GetFieldValue(2));
            structredRequest.e("</check>");

            structredRequest.e("<billingDetails>");
            valueWriter.p(structredRequest, GetFieldName(31), GetFieldValue(31));
            valueWriter.p(structredRequest, GetFieldName(14), GetFieldValue(14));
            valueWriter.p(structredRequest, GetFieldName(15), GetFieldValue(15));
            valueWriter.p(structredRequest, GetFieldName(12), GetFieldValue(12));
            valueWriter.p(structredRequest, GetFieldName(16), GetFieldValue(16));
            valueWriter.p(structredRequest, GetFieldName(17), GetFieldValue(17));
            valueWriter.p(structredRequest, GetFieldName(18), GetFieldValue(18));
            valueWriter.p(structredRequest, GetFieldName(19), GetFieldValue(19));
            valueWriter.p(structredRequest, GetFieldName(21), GetFieldValue(21));
            valueWriter.p(structredRequest, GetFieldName(20), GetFieldValue(20));
            valueWriter.p(structredRequest, GetFieldName(23), GetFieldValue(23));
            valueWriter.p(structredRequest, GetFieldName(22), GetFieldValue(22));
            structredRequest.e("</billingDetails>");

            // The personalID block, with idType "DL", is sent only when field 8 is non-blank.
            if (dt(GetFieldValue(8)) > 0)
            {
                structredRequest.e("<personalID>");
                valueWriter.p(structredRequest, GetFieldName(8), GetFieldValue(8));
                valueWriter.p(structredRequest, "idType", "DL");
                valueWriter.p(structredRequest, GetFieldName(9), GetFieldValue(9));
                structredRequest.e("</personalID>");
            }

            structredRequest.e("</ddCheckRequestV1>");

            hG(structredRequest.GetBytes());

            SendRawRequest();

            ParseXmlResult(responseData.hW());

            return sRetVal;

        }

        /// <summary>
        /// Adds a version tag to the value read from dt() when it lacks one, then sends pay_type
        /// "K", an account_number built from fields 2 and 3, and the non-blank fields.
        /// </summary>
        private int ProcessNetBilling()
        {
            int sRetVal = 0;
            TextBuilder versionCheck;

            versionCheck = new TextBuilder();


            // The test runs on a lowercased copy, so "Version:" in any case counts; otherwise the
            // original value plus "/Version:" and the NetBillingVersion setting goes to hC. Value
            // V with version "1" gives "V/Version:1".
            versionCheck.Set(dt());


            versionCheck.ToLower();

            if (versionCheck.IndexOf("version:") < 0)
            {
                versionCheck.Set(dt());
                versionCheck.e("/Version:");
                versionCheck.e(GetNetBillingVersion());
                hC(versionCheck.q());
            }

            TextBuilder acctInfo;
            acctInfo = new TextBuilder();
            t("pay_type", "K");
            // account_number is field 2, a colon and field 3: "111" and "222" give "111:222".
            acctInfo.Set(GetFieldValue(2));
            acctInfo.e(":");
            acctInfo.e(GetFieldValue(3));
            t("account_number", acctInfo.q());

            AddRequestFields(false);

            SendFormRequest();

            ParseNameValueResponse(responseData.hW());
            responseData.CopyTo();

            return sRetVal;
        }

        /// <summary>
        /// Adds payment "check" ahead of the non-blank fields, sends, parses the name=value reply
        /// and runs CopyTo.
        /// </summary>
        private int ProcessPaymentCheckGateway()
        {
            int sRetVal = 0;

            t("payment", "check");

            AddRequestFields(false);

            SendFormRequest();

            ParseNameValueResponse(responseData.hW());
            responseData.CopyTo();

            return sRetVal;
        }

        /// <summary>
        /// Builds an interface_driver document: credits and voids send fields 25, 0, 1 and 30,
        /// credits also the amount; sales send every field with valueWriter.X and false; all types
        /// then append the request keys.
        /// </summary>
        private int ProcessMerchantPartners()
        {
            int sRetVal = 0;
            TextBuilder template;
            int i;

            template = new TextBuilder();

            template.e("<?xml version=\"1.0\"?>");
            template.e("<interface_driver>");
            template.e("<trans_catalog>");
            template.e("<transaction name=\"ach\">");

            template.e("<inputs>");

            if (GetTransactionType() == 1 || GetTransactionType() == 2)
            {
                valueWriter.p(template, GetFieldName(25), GetFieldValue(25));
                valueWriter.p(template, GetFieldName(0), GetFieldValue(0));
                valueWriter.p(template, GetFieldName(1), GetFieldValue(1));
                valueWriter.p(template, GetFieldName(30), GetFieldValue(30));
                if (GetTransactionType() == 1)
                    valueWriter.p(template, GetFieldName(26), GetFieldValue(26));
            }
            else
            {
                for (i = 0; i < RequestFields.Count(); i++)
                {
                    // For a sale with a stored profile id, field 25 is written as "8", and
                    // userprofileid and last4digits are added after it.
                    if (i == 25 && dt(GetMerchantPartnersProfileId()) > 0 && (GetTransactionType() == 0 || GetTransactionType() == 1))
                    {
                        valueWriter.X(template, GetFieldName(i), (GetTransactionType() == 1 ? "13" : "8"), false);
                        valueWriter.X(template, "userprofileid", GetMerchantPartnersProfileId(), false);
                        valueWriter.X(template, "last4digits", GetMerchantPartnersLast4Digits(), false);
                    }
                    else
                    {
                        valueWriter.X(template, GetFieldName(i), GetFieldValue(i), false);
                    }
                }
            }

            for (i = 0; i < base.GetFieldCount(); i++)
            {
                valueWriter.p(template, ((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
            }

            template.e("</inputs>");

            template.e("</transaction>");

            template.e("</trans_catalog>");

            template.e("</interface_driver>");
            hG(template.GetBytes());

            SendRawRequest();
            ParseXmlResult(responseData.hW());

            return sRetVal;
        }

        /// <summary>
        /// Defaults the base terminal id to "001", builds a NewOrder request from the Orbital
        /// connection settings, account data and profile indicators, adds fixed headers and a
        /// content type, sends raw and parses the XML reply, parsing it before rethrow on failure
        /// too.
        /// </summary>
        private int ProcessOrbital()
        {
            int sRetVal = 0;
            TextBuilder template;
            TextBuilder headers;

            template = new TextBuilder();

            // The "001" default is stored through base.FindTerminalId and stays after the call.
            if (dt(base.GetTerminalId()) == 0)
                base.FindTerminalId("001");

            template.e("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
            template.e("<Request>");

            // Credits write CurrencyExponent and the amount with valueWriter.X and include field
            // 30; sales and voids write address fields instead, use valueWriter.p for
            // CurrencyExponent and the amount, and omit field 30.
            if (GetTransactionType() == 1)
            {
                template.e("<NewOrder>");
                valueWriter.X(template, "OrbitalConnectionUsername", orbitalConnectionUsername.q(), false);
                valueWriter.X(template, "OrbitalConnectionPassword", orbitalConnectionPassword.q(), false);

                valueWriter.p(template, "IndustryType", base.FindRequestValue("IndustryType"));
                valueWriter.p(template, GetFieldName(25), GetFieldValue(25));

                valueWriter.X(template, GetFieldName(1), GetFieldValue(1), true);

                valueWriter.X(template, GetFieldName(0), GetFieldValue(0), true);
                valueWriter.X(template, "TerminalID", base.GetTerminalId(), true);

                valueWriter.X(template, "CardBrand", "EC", true);
                // CurrencyCode defaults to "840" when the base currency code is blank.
                valueWriter.p(template, "CurrencyCode", dt(base.GetCurrencyCode()) > 0 ? base.GetCurrencyCode() : "840");
                valueWriter.X(template, "CurrencyExponent", base.GetCurrencyExponent(), true);

                valueWriter.X(template, GetFieldName(2), GetFieldValue(2), true);
                valueWriter.X(template, GetFieldName(3), GetFieldValue(3), true);

                // Personal accounts send S for type 1 and C otherwise; business checking sends X;
                // business savings throws 593.
                if (bankAccount.GetAccountClass() == 0)
                {
                    if (bankAccount.GetAccountType() == 1)
                    {
                        valueWriter.p(template, "BankAccountType", "S");
                    }
                    else
                    {
                        valueWriter.p(template, "BankAccountType", "C");
                    }
                }
                else if (bankAccount.GetAccountType() == 0)
                {
                    valueWriter.p(template, "BankAccountType", "X");
                }
                else
                {
                    throw new EngineException(593, "Business Savings accounts are not supported by this gateway.");
                }

                valueWriter.X(template, "BankPmtDelv", base.FindRequestValue("BankPmtDelv"), true);
                valueWriter.p(template, "CustomerProfileFromOrderInd", GetOrbitalCustomerProfileFromOrderInd());
                valueWriter.p(template, GetFieldName(13), GetFieldValue(13));
                valueWriter.p(template, "CustomerProfileOrderOverrideInd", GetOrbitalCustomerProfileOrderOverrideInd());


                valueWriter.X(template, GetFieldName(29), GetFieldValue(29), true);
                valueWriter.X(template, GetFieldName(26), GetFieldValue(26), true);
                valueWriter.p(template, GetFieldName(28), GetFieldValue(28));
                valueWriter.X(template, GetFieldName(30), GetFieldValue(30), true);
                template.e("</NewOrder>");
            }
            else
            {
                template.e("<NewOrder>");
                valueWriter.X(template, "OrbitalConnectionUsername", orbitalConnectionUsername.q(), false);
                valueWriter.X(template, "OrbitalConnectionPassword", orbitalConnectionPassword.q(), false);

                valueWriter.p(template, "IndustryType", base.FindRequestValue("IndustryType"));
                valueWriter.p(template, GetFieldName(25), GetFieldValue(25));

                valueWriter.X(template, GetFieldName(1), GetFieldValue(1), true);
                valueWriter.X(template, GetFieldName(0), GetFieldValue(0), true);
                valueWriter.X(template, "TerminalID", base.GetTerminalId(), true);

                valueWriter.X(template, "CardBrand", "EC", true);
                valueWriter.p(template, "CurrencyCode", dt(base.GetCurrencyCode()) > 0 ? base.GetCurrencyCode() : "840");
                valueWriter.p(template, "CurrencyExponent", base.GetCurrencyExponent());

                valueWriter.X(template, GetFieldName(2), GetFieldValue(2), true);
                valueWriter.X(template, GetFieldName(3), GetFieldValue(3), true);

                if (bankAccount.GetAccountClass() == 0)
                {
                    if (bankAccount.GetAccountType() == 1)
                    {
                        valueWriter.p(template, "BankAccountType", "S");
                    }
                    else
                    {
                        valueWriter.p(template, "BankAccountType", "C");
                    }
                }
                else if (bankAccount.GetAccountType() == 0)
                {
                    valueWriter.p(template, "BankAccountType", "X");
                }
                else
                {
                    throw new EngineException(593, "Business Savings accounts are not supported by this gateway.");
                }

                valueWriter.X(template, "BankPmtDelv", base.FindRequestValue("BankPmtDelv"), true);

                valueWriter.p(template, GetFieldName(20), GetFieldValue(20));
                valueWriter.p(template, GetFieldName(16), GetFieldValue(16));
                valueWriter.p(template, GetFieldName(17), GetFieldValue(17));
                valueWriter.p(template, GetFieldName(18), GetFieldValue(18));
                valueWriter.p(template, GetFieldName(19), GetFieldValue(19));
                valueWriter.p(template, GetFieldName(23), GetFieldValue(23));
                valueWriter.p(template, GetFieldName(7), GetFieldValue(7));

                valueWriter.p(template, GetFieldName(21), GetFieldValue(21));
                valueWriter.p(template, "CustomerProfileFromOrderInd", GetOrbitalCustomerProfileFromOrderInd());
                valueWriter.p(template, GetFieldName(13), GetFieldValue(13));
                valueWriter.p(template, "CustomerProfileOrderOverrideInd", GetOrbitalCustomerProfileOrderOverrideInd());


                valueWriter.X(template, GetFieldName(29), GetFieldValue(29), true);
                valueWriter.p(template, GetFieldName(26), GetFieldValue(26));
                valueWriter.p(template, GetFieldName(28), GetFieldValue(28));
                template.e("</NewOrder>");
            }


            template.e("</Request>");

            // These fixed header lines go to hf as one string, CRLF between lines and none after
            // the last.
            headers = new TextBuilder();

            headers.e("Content-Transfer-Encoding: text" + "\r\n");
            headers.e("MIME-Version: 1.0" + "\r\n");
            headers.e("Request-Number: 1" + "\r\n");
            headers.e("Document-Type: Request" + "\r\n");
            headers.e("Interface-Version: EvsaVel E-Payment Integrator V6");

            hf(headers.q());
            hn("application/PTI60");
            hG(template.GetBytes());

            // On a send error the reply is parsed before rethrowing, so responseData holds what
            // came back.
            try
            {
                SendRawRequest();
            }
            catch (EngineException)
            {
                ParseXmlResult(responseData.hW());
                throw;
            }

            ParseXmlResult(responseData.hW());

            return sRetVal;

        }

        /// <summary>
        /// Fills the PayDirect amounts when neither is set, adds them and the settle merchant code
        /// to the non-blank fields, appends an operation name to the endpoint for sales, and passes
        /// the reply through valueWriter.Gn before parsing it as name=value text.
        /// </summary>
        private int ProcessPayDirect()
        {
            int sRetVal = 0;
            TextBuilder cXmlTemplate;

            // When both amounts are empty, the merchant amount takes the transaction amount and
            // the fee becomes "0.00"; these stay stored after the call until changed or until
            // ResetState runs.
            if (payDirectConvenienceFee.Length() == 0 && payDirectMerchantAmount.Length() == 0)
            {
                SetPayDirectMerchantAmount(GetEncodedResponse());
                SetPayDirectConvenienceFee(("0.00"));
            }

            AddRequestFields(false);
            t("SettleMerchantCode", GetPayDirectSettleMerchantCode());
            t("ConvenienceFee", GetPayDirectConvenienceFee());
            t("MerchantAmount", GetPayDirectMerchantAmount());

            cXmlTemplate = new TextBuilder();

            cXmlTemplate.Set(base.GetNameOnCard());

            // An endpoint ending ".com" gets "/", and one ending "/" gets ProcessTransactionEcheck
            // for sales only; ProcessTransaction restores the original value afterwards.
            if (cXmlTemplate.EndsWith(".com"))
            {
                cXmlTemplate.e("/");
            }

            if (cXmlTemplate.EndsWith("/"))
            {
                switch (this.GetTransactionType())
                {
                    case 0:
                        cXmlTemplate.e("ProcessTransactionEcheck");
                        break;
                }
            }
            TextBuilder templateProcessor;
            templateProcessor = new TextBuilder();

            base.FindNameOnCard(cXmlTemplate.q());

            SendFormRequest();

            templateProcessor.Set(responseData.hW());

            valueWriter.Gn(templateProcessor);

            ParseNameValueResponse(templateProcessor.q());

            UpdateApproval();

            return sRetVal;
        }

        /// <summary>
        /// Sends the non-blank fields plus a MICR value, then reads the HTML reply in one of three
        /// ways: form fields after a marker comment, an "Error:" line, or the first header and data
        /// cells of the order-information table. Only the first way recomputes approval.
        /// </summary>
        private int ProcessHtmlFormGateway()
        {
            int sRetVal = 0;
            TextBuilder TransDate;

            TextBuilder routing2;
            int iIndex;

            hy(1);

            AddRequestFields(false);

            TransDate = new TextBuilder();
            // MICR joins fields 2, 3 and 32 with no separator.
            TransDate.e(GetFieldValue(2));
            TransDate.e(GetFieldValue(3));
            TransDate.e(GetFieldValue(32));
            t("MICR", TransDate.q());

            SendFormRequest();

            HtmlFormWriter xmlResultNode = new HtmlFormWriter(zg);
            xmlResultNode.SetBuildDom(false);

            routing2 = new TextBuilder();

            routing2.Set(responseData.hW());

            int xml = routing2.IndexOf("<!-- Fields from the user request -->");

            if (xml != -1)
            {
                // the comment marks the end of the XML and the start of the HTML form fields.

                iIndex = xml;
                // 37 is the length of the marker comment, so removing that many characters past
                // its start also drops the marker itself.
                iIndex += 37;

                routing2.RemoveStart(iIndex);

                // The form section ends at the next "<!--", if there is one.
                xml = routing2.IndexOf("<!--");

                if (xml != -1)
                    routing2.Truncate(xml);

                xmlResultNode.de(routing2.q());

                // Each parsed form name is compared with every ResponseFields entry, and a match
                // stores its value under that entry's index.
                for (xml = 0; xml < xmlResultNode.NameCount(); xml++)
                {

                    for (int index = 0; index < ResponseFields.Count(); index++)
                    {
                        if (e(xmlResultNode.NameAt(xml), ResponseFields.Get(index)) == 0)
                        {

                            OnFieldParsed(index, xmlResultNode.ValueAt(xml));
                        }
                    } // end for
                } // end for

                // When nothing reached the hI slot, the writer's free text becomes the message at
                // index 1.
                if (dt(this.responseData.hI()) == 0 && dt(xmlResultNode.Text()) > 0)
                {
                    OnFieldParsed(1, xmlResultNode.Text());
                }

                UpdateApproval();
                return sRetVal;
            }

            TextBuilder buffer2 = new TextBuilder();

            // The error text runs from "Error:" to the next "<br>", or "</li>" when there is none,
            // is trimmed, and goes to indices 1 and 10.
            xml = routing2.IndexOf("Error:");

            if (xml >= 0)
            {
                int a = 0;

                a = routing2.IndexOf("<br>", xml);

                if (a == -1)
                {
                    a = routing2.IndexOf("</li>", xml);
                }

                if (a > 0)
                {
                    buffer2.Set(routing2.SliceFrom(xml));
                    buffer2.Truncate(a - xml);
                    buffer2.Trim();
                    OnFieldParsed(1, buffer2.q());
                    OnFieldParsed(10, buffer2.q());
                    return 0;
                }
            }

            // Each step searches from the previous position, and the chain stops once a marker is
            // missing (-1); the first header cell's text goes to index 10 and the first data
            // cell's text up to "<br" goes to index 1.
            xml = routing2.IndexOf("<table id=\"order-information\"");

            if (xml >= 0)
            {
                xml = routing2.IndexOf("<tr>", xml);
            }

            if (xml >= 0)
            {
                xml = routing2.IndexOf("<th", xml); // table header
            }

            if (xml >= 0)
            {
                xml = routing2.IndexOf(">", xml); // closing to the table header tag.
            }

            if (xml >= 0)
            {
                xml++; // ignore the closing tag.
            }

            if (xml >= 0)
            {
                int a;
                a = routing2.IndexOf("</th>", xml);

                if (a > 0)
                {
                    buffer2.Set(routing2.SliceFrom(xml));
                    buffer2.Truncate(a - xml);
                    buffer2.Trim();
                    OnFieldParsed(10, buffer2.q());
                }
            }

            if (xml >= 0)
            {
                int iTemp;

                iTemp = routing2.IndexOf("<tbody>", xml);

                if (iTemp < 0)
                {
                    iTemp = routing2.IndexOf("<tr", xml);
                }

                xml = iTemp;

            }
            if (xml >= 0)
                xml = routing2.IndexOf("<td", xml);

            if (xml >= 0)
                xml = routing2.IndexOf(">", xml);

            if (xml >= 0)

                xml++; // ignore the closing tag.

            if (xml >= 0)

            {

                int a;

                a = routing2.IndexOf("<br", xml);

                if (a > 0)

                {

                    buffer2.Set(routing2.SliceFrom(xml));

                    buffer2.Truncate(a - xml);

                    buffer2.Trim();

                    OnFieldParsed(1, buffer2.q());

                }
            }

            return 0;
        }


        /// <summary>
        /// Adds fixed integration headers and the client timeout, then sends either an inquiry
        /// (TRXTYPE "I" with credentials, field 25 and request keys) or a check request with TENDER
        /// "K" and MICR, as name=value pairs joined by "&amp;". The reply is parsed as name=value
        /// text and the AVSZIP value appended to the hR slot.
        /// </summary>
        private int ProcessPayFlowPro()
        {

            int sRetVal = 0;

            TextBuilder endok;

            endok = new TextBuilder();

            hn("text/namevalue");
            // The certification id is a fixed header value; the client timeout is read from
            // ITimeoutSettings.lv().
            endok.Set("X-VPS-VIT-CLIENT-CERTIFICATION-ID: 01191978\n");
            endok.e("X-VPS-CLIENT-TIMEOUT: ");
            endok.AppendNumber(((ITimeoutSettings)this).lv());
            endok.e("\n");
            endok.e("X-VPS-VIT-Integration-Product: InPay\n");
            endok.e("X-VPS-VIT-Integration-Version: 6.0");

            // X-VPS-REQUEST-ID is added only when a transaction id is held; RenderField's
            // PayFlowProInquiry stores one before running.
            if (dt(GetTransactionId()) > 0)
            {
                endok.e("\nX-VPS-REQUEST-ID: ");
                endok.e(GetTransactionId());
            }

            hf(endok.q());

            if (payFlowProInquiry == true) // if PayFlowProInquiry is True
            {

                t("TRXTYPE", "I");
                t(GetFieldName(0), GetFieldValue(0));
                t(GetFieldName(1), GetFieldValue(1));
                if (dt(GetFieldValue(25)) > 0)
                {
                    t(GetFieldName(25), GetFieldValue(25));
                }
                for (int i = 0; i < requestKeys.Count(); i++)
                {
                    t(requestKeys.Get(i), requestValues.Get(i));
                }
            }
            else
            {

                TextBuilder tempBuffer;
                tempBuffer = new TextBuilder();

                t("TENDER", "K");            // tender type = check
                tempBuffer.e(GetFieldValue(2));	    // bank routing
                tempBuffer.e(GetFieldValue(3));        // accnt number
                tempBuffer.e(GetFieldValue(32));	    // chck number

                t("MICR", tempBuffer.q());

                AddRequestFields(false);

            }

            // USER is added from base.GetAuthorisationCode only when no request key is already
            // named USER.
            if (requestKeys.IndexOf("USER") < 0)
            {
                t("USER", base.GetAuthorisationCode());
            }
            RecordBuffer qpFormatter;
            qpFormatter = new RecordBuffer();

            // Pairs are joined as name=value with "&" between and none at the end: A=1 and B=2
            // give "A=1&B=2".
            for (int i = 0; i < this.dX(); i++)
            {

                NameValuePair tmp = this.dj(i);

                qpFormatter.Append(tmp.GetName());
                qpFormatter.Append("=");
                qpFormatter.Append(tmp.GetValue());

                if (i < dX() - 1)
                {
                    qpFormatter.Append("&");
                }

            }

            dZ(0);
            hG(qpFormatter.GetBytes());

            SendRawRequest();

            ParseNameValueResponse(responseData.hW());

            // parse the rest of AVS
            TextBuilder tmponly = new TextBuilder();

            // The hf text and the AVSZIP reply value are joined into the hR slot: "Y" and "N" give
            // "YN".
            tmponly.Set(responseData.hf());
            tmponly.e(base.GetResponseValue("AVSZIP"));
            responseData.hR(tmponly.q());

            return sRetVal;
        }

        /// <summary>
        /// Sends the non-blank fields URL-encoded as name=value&amp; pairs followed by
        /// "endofdata&amp;", then parses the name=value reply and runs CopyTo.
        /// </summary>
        private int ProcessEndOfDataGateway()
        {
            int sRetVal = 0;
            TextBuilder template;

            AddRequestFields(false);

            template = new TextBuilder();

            for (int i = 0; i < dX(); i++)
            {
                NameValuePair form = dj(i);
                template.AppendUrlEncoded(form.GetName());
                template.AppendChar('=');
                template.AppendUrlEncoded(form.GetValue());
                template.AppendChar('&');
            }
            // The terminator follows the last pair's "&", so pairs a=1 and b=2 give
            // "a=1&b=2&endofdata&".
            template.e("endofdata&");

            hG(template.GetBytes());

            SendRawRequest();

            ParseNameValueResponse(responseData.hW());

            responseData.CopyTo();

            return sRetVal;
        }

        /// <summary>
        /// Packs fields into one PARMLIST pair of NAME~value| segments; after the common
        /// credential, terms, test-mode, method and type segments, voids add only field 30 while
        /// other types add account, amount, address fields and request keys. The reply goes to
        /// ParsePayTraceResponse and approval is recomputed.
        /// </summary>
        private int ProcessPayTrace()
        {

            int sRetVal = 0;
            TextBuilder template;

            template = new TextBuilder();

            this.AppendPayTraceParam(template, GetFieldName(0), GetFieldValue(0));
            this.AppendPayTraceParam(template, GetFieldName(1), GetFieldValue(1));
            this.AppendPayTraceParam(template, "TERMS",  "Y");
            this.AppendPayTraceParam(template, GetFieldName(33), GetFieldValue(33));
            this.AppendPayTraceParam(template, "METHOD",  "ProcessCheck");
            this.AppendPayTraceParam(template, GetFieldName(25), GetFieldValue(25));

            if (GetTransactionType() == 2)
            {

                this.AppendPayTraceParam(template, GetFieldName(30), GetFieldValue(30));
            }
            else
            {
                this.AppendPayTraceParam(template, GetFieldName(2), GetFieldValue(2));
                this.AppendPayTraceParam(template, GetFieldName(3), GetFieldValue(3));
                this.AppendPayTraceParam(template, GetFieldName(26), GetFieldValue(26));
                this.AppendPayTraceParam(template, GetFieldName(28), GetFieldValue(28));
                this.AppendPayTraceParam(template, GetFieldName(29), GetFieldValue(29));
                this.AppendPayTraceParam(template, GetFieldName(7), GetFieldValue(7));
                this.AppendPayTraceParam(template, GetFieldName(13), GetFieldValue(13));
                this.AppendPayTraceParam(template, GetFieldName(16), GetFieldValue(16));
                this.AppendPayTraceParam(template, GetFieldName(17), GetFieldValue(17));
                this.AppendPayTraceParam(template, GetFieldName(18), GetFieldValue(18));
                this.AppendPayTraceParam(template, GetFieldName(19), GetFieldValue(19));
                this.AppendPayTraceParam(template, GetFieldName(20), GetFieldValue(20));
                this.AppendPayTraceParam(template, GetFieldName(21), GetFieldValue(21));
                this.AppendPayTraceParam(template, GetFieldName(22), GetFieldValue(22));
                this.AppendPayTraceParam(template, GetFieldName(30), GetFieldValue(30));

                for (int i = 0; i < base.GetFieldCount(); i++)
                {
                    this.AppendPayTraceParam(template, ((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
                }
            }


            t("PARMLIST", template.q());

            SendFormRequest();

            ParsePayTraceResponse(responseData.hW());

            UpdateApproval();

            return sRetVal;
        } // end method 

        /// <summary>
        /// Appends name, "~", value and "|", or nothing for a blank value: "TERMS" and "Y" give
        /// "TERMS~Y|". Always returns 0.
        /// </summary>
        private int AppendPayTraceParam(TextBuilder buffer, string name, string value)
        {
            int sRetVal = 0;

            if (dt(value) == 0)
            {
                return 0;
            }

            buffer.e(name);
            buffer.e("~");
            buffer.e(value);
            buffer.e("|");

            return sRetVal;
        }


        /// <summary>
        /// Splits a reply of name~value| segments into parallel name and value lists, then maps
        /// ERROR, RESPONSE and five ResponseFields names to OnFieldParsed indices. A reply lacking
        /// '|' or '~' stores "-1" at index 9 and a fixed message at index 10.
        /// </summary>
        private int ParsePayTraceResponse(string response)
        {
            int sRetVal = 0;
            TextBuilder s = new TextBuilder();
            s.Set(response);

            if (!(s.Length() > 0) || s.IndexOf('|') < 0 || s.IndexOf('~') < 0)
            {
                OnFieldParsed(9, "-1");
                OnFieldParsed(10, "The response from the PayTrace API was null.");
                return sRetVal;
            }
             
            CsvBuilder ResultNames = new CsvBuilder();
            CsvBuilder ResultValues = new CsvBuilder();

            int iNextStartIndex = -1;
            int iDelimiter = -1;
            int iDividerPoint = -1;
            TextBuilder temp = new TextBuilder();

            // Each pass reads from just after the previous '|' to the next one and splits at the
            // first '~' after the segment start: "A~1|B~2|" yields A with 1, then B with 2, and
            // any text after the last '|' is ignored.
            while (iDelimiter < s.Length())
            {
                iNextStartIndex = iDelimiter + 1;

                iDelimiter = s.IndexOf('|', iNextStartIndex);
                if (iDelimiter == -1)
                    break;

                iDividerPoint = s.IndexOf('~', iNextStartIndex);
                temp.Set(s.q());
                temp.Crop(iNextStartIndex, iDividerPoint);
                ResultNames.dp(temp.q());

                temp.Set(s.q());
                temp.Crop(iDividerPoint + 1, iDelimiter);
                ResultValues.dp(temp.q());

            } // end while

            int subIndex = -1;
            for (int i = 0; i < ResultNames.Count(); i++)
            {
                // ERROR "12. Bad data" gives "12" at indices 9 and 0 and "Bad data" at index 10;
                // without a '.' after the first character the whole value goes to indices 9 and 0.
                if (e("ERROR", ResultNames.Get(i)) == 0)
                {
                    temp.Set(ResultValues.Get(i));
                    subIndex = temp.IndexOf('.');
                    if (subIndex > 0)
                    {
                        temp.Set(ResultValues.Get(i));
                        temp.Crop(0, subIndex);
                        OnFieldParsed(9, temp.q());

                        temp.Set(ResultValues.Get(i));
                        temp.Crop(0, subIndex);
                        OnFieldParsed(0, temp.q());

                        temp.Set(ResultValues.Get(i));
                        temp.RemoveStart(subIndex + 1);
                        temp.Trim();
                        OnFieldParsed(10, temp.q());
                    }
                    else
                    {
                        OnFieldParsed(9, ResultValues.Get(i));
                        OnFieldParsed(0, ResultValues.Get(i));
                    }

                }
                else if (e("RESPONSE", ResultNames.Get(i)) == 0)
                {
                    // RESPONSE always sets result code "0"; "101. Approved" gives "101" at index 8
                    // and "Approved" at index 1, and a value without '.' goes wholly to index 8.
                    temp.Set(ResultValues.Get(i));
                    subIndex = temp.IndexOf('.');
                    OnFieldParsed(0, "0");
                    if (subIndex > 0)
                    {
                        temp.Set(ResultValues.Get(i));
                        temp.Crop(0, subIndex);
                        OnFieldParsed(8, temp.q());

                        temp.Set(ResultValues.Get(i));
                        temp.RemoveStart(subIndex + 1);
                        temp.Trim();
                        OnFieldParsed(1, temp.q());
                    }
                    else
                    {
                        OnFieldParsed(8, ResultValues.Get(i));
                    }
                }
                else if (e(ResponseFields.Get(2), ResultNames.Get(i)) == 0)
                {
                    // Remaining names are compared with ResponseFields entries 2, 5, 3, 4 and 7 in
                    // that order, and the first match stores the value under that index.
                    OnFieldParsed(2, ResultValues.Get(i));
                }
                else if (e(ResponseFields.Get(5), ResultNames.Get(i)) == 0)
                {
                    OnFieldParsed(5, ResultValues.Get(i));
                }
                else if (e(ResponseFields.Get(3), ResultNames.Get(i)) == 0)
                {
                    OnFieldParsed(3, ResultValues.Get(i));
                }
                else if (e(ResponseFields.Get(4), ResultNames.Get(i)) == 0)
                {
                    OnFieldParsed(4, ResultValues.Get(i));
                }
                else if (e(ResponseFields.Get(7), ResultNames.Get(i)) == 0)
                {
                    OnFieldParsed(7, ResultValues.Get(i));
                }

            }

            return sRetVal;
        }

        /// <summary>
        /// Builds a REQUEST document keyed by base.GetAuthorisationCode with fixed service values,
        /// every non-blank named field except index 0, a currency code and the request keys, sends
        /// it raw and parses the XML reply.
        /// </summary>
        private int ProcessTerminalGateway()
        {
            int sRetVal = 0;
            TextBuilder template;

            template = new TextBuilder();

            template.e("<REQUEST KEY=\"");
            template.e(base.GetAuthorisationCode());
            template.e("\" PROTOCOL=\"1\" FMT=\"1\" ENCODING=\"0\">\r\n");
            template.e("<TRANSACTION>\r\n");
            template.e("<FIELDS>\r\n");

            valueWriter.p(template, "TERMINAL_ID", base.GetTerminalId());

            valueWriter.p(template, "VERBOSE_RESPONSE", "1");
            // SERVICE_TYPE is CREDIT for type 1 and DEBIT for sales and voids alike.
            valueWriter.p(template, "SERVICE_TYPE", (this.GetTransactionType() == 1 ? "CREDIT" : "DEBIT"));
            valueWriter.p(template, "SERVICE_FORMAT", "1010");
            valueWriter.p(template, "SERVICE", "ACH");

            valueWriter.p(template, "ENTRY_MODE", "3");

            // Index 0 is skipped because its value, base.GetAuthorisationCode, is already the KEY
            // attribute.
            for (int i = 0; i < RequestFields.Count(); i++)
            {
                if (dt(GetFieldValue(i)) > 0 && i != 0)
                {
                    if (e(GetFieldName(i), "NULL") != 0)
                    {
                        valueWriter.p(template, GetFieldName(i), GetFieldValue(i));
                    }
                }
            }

            // CURRENCY_CODE defaults to "840" when the base currency code is blank.
            valueWriter.p(template, "CURRENCY_CODE", dt(base.GetCurrencyCode()) > 0 ? base.GetCurrencyCode() : "840");

            for (int i = 0; i < this.requestKeys.Count(); i++)
            {
                valueWriter.p(template, this.requestKeys.Get(i), this.requestValues.Get(i));
            }

            template.e("</FIELDS>\r\n");
            template.e("</TRANSACTION>\r\n");
            template.e("</REQUEST>");

            hG(template.GetBytes());

            SendRawRequest();

            ParseXmlResult(responseData.hW());

            return sRetVal;
        }



        /// <summary>
        /// Sends paymethod "onlinecheck" and the non-blank fields, adds authtype "authpostauth" for
        /// sales only, and passes the reply through valueWriter.Gn before parsing it as name=value
        /// text.
        /// </summary>
        private int ProcessOnlineCheckGateway()
        {
            int sRetVal = 0;
            TextBuilder buffer;


            buffer = new TextBuilder();

            t("paymethod", "onlinecheck");
            AddRequestFields(false);

            if (GetTransactionType() == 0)
                t("authtype", "authpostauth");

            SendFormRequest();

            buffer.Set(responseData.hW());

            valueWriter.Gn(buffer);

            ParseNameValueResponse(buffer.q());

            return sRetVal;
        }


        /// <summary>
        /// Requires a transaction id (593), builds a signon section with a formatted timestamp and
        /// base credentials followed by an operation element named by TransactionTypes, sends it
        /// raw and parses the XML reply.
        /// </summary>
        private int ProcessQbms()
        {
            int sRetVal = 0;
            TextBuilder template;

            template = new TextBuilder();

            if (dt(GetTransactionId()) == 0)
                throw new EngineException(593, "The TransactionId property is required for this gateway.");

            CsvBuilder tmpTimeStamp;
            TextBuilder buildTimeStamp;

            tmpTimeStamp = new CsvBuilder();
            buildTimeStamp = new TextBuilder();

            this.WriteTimestamp(tmpTimeStamp, true, true);

            // FORMAT: YYYY-MM-DDTHH:mm:ss
            buildTimeStamp.e(tmpTimeStamp.Get(0));//YEAR
            buildTimeStamp.e("-");
            buildTimeStamp.e(tmpTimeStamp.Get(1));//MONTH
            buildTimeStamp.e("-");
            buildTimeStamp.e(tmpTimeStamp.Get(2));//DAY

            buildTimeStamp.e("T");

            buildTimeStamp.e(tmpTimeStamp.Get(3));//HOUR
            buildTimeStamp.e(":");
            buildTimeStamp.e(tmpTimeStamp.Get(4));//MINUTE
            buildTimeStamp.e(":");
            buildTimeStamp.e(tmpTimeStamp.Get(5)); //SECOND

            template.e("<?xml version=\"1.0\"?>\r\n");
            template.e("<?qbmsxml version=\"4.5\"?>\r\n");

            template.e("");

            template.e("<SignonMsgsRq>\r\n<SignonDesktopRq>\r\n");
            valueWriter.p(template, "ClientDateTime", buildTimeStamp.q());
            valueWriter.p(template, "ApplicationLogin", base.GetAuthorisationCode());
            // ConnectionTicket is base.GetCardType(), not this class's gateway code.
            valueWriter.p(template, "ConnectionTicket", base.GetCardType());

            template.e("");

            template.e("<" + TransactionTypes.Get(GetTransactionType()) + ">");


            valueWriter.p(template, GetFieldName(27), GetFieldValue(27));

            // Voids send fields 30, 8, 9, 29 and 28; sales and credits send check data with a
            // business or personal block chosen by account class, then phone, fields 8 and 9,
            // amount, PaymentMode, 29 and 28.
            if (GetTransactionType() == 2)
            {
                valueWriter.p(template, GetFieldName(30), GetFieldValue(30));
                valueWriter.p(template, GetFieldName(8), GetFieldValue(8));
                valueWriter.p(template, GetFieldName(9), GetFieldValue(9));
                valueWriter.p(template, GetFieldName(29), GetFieldValue(29));
                valueWriter.p(template, GetFieldName(28), GetFieldValue(28));
            }

            else
            {
                template.e("<KeyEnteredCheckInfo>");

                valueWriter.p(template, GetFieldName(2), GetFieldValue(2));
                valueWriter.p(template, GetFieldName(3), GetFieldValue(3));
                valueWriter.p(template, GetFieldName(32), GetFieldValue(32));


                if (bankAccount.GetAccountClass() == 1)
                {
                    template.e("<BusinessPaymentInfo>");
                    valueWriter.p(template, "BusinessDebitAccountType", GetFieldValue(5));
                    valueWriter.p(template, GetFieldName(14), GetFieldValue(14));
                    valueWriter.p(template, GetFieldName(15), GetFieldValue(15));
                    template.e("</BusinessPaymentInfo>");
                }
                else
                {
                    template.e("<PersonalPaymentInfo>");
                    valueWriter.p(template, "PersonalDebitAccountType", GetFieldValue(5));
                    valueWriter.p(template, GetFieldName(14), GetFieldValue(14));
                    valueWriter.p(template, GetFieldName(15), GetFieldValue(15));
                    template.e("</PersonalPaymentInfo>");
                }

                template.e("</KeyEnteredCheckInfo>");
                valueWriter.p(template, GetFieldName(23), GetFieldValue(23));
                valueWriter.p(template, GetFieldName(8), GetFieldValue(8));
                valueWriter.p(template, GetFieldName(9), GetFieldValue(9));
                valueWriter.p(template, GetFieldName(26), GetFieldValue(26));
                valueWriter.p(template, "PaymentMode", base.FindRequestValue("PaymentMode"));

                valueWriter.p(template, GetFieldName(29), GetFieldValue(29));
                valueWriter.p(template, GetFieldName(28), GetFieldValue(28));

            }

            template.e("</" + TransactionTypes.Get(GetTransactionType()) + ">");

            template.e("");

            hn("application/x-qbmsxml");
            hG(template.GetBytes());

            SendRawRequest();

            ParseXmlResult(responseData.hW());

            return sRetVal;
        }


        /// <summary>
        /// Sends the non-blank fields plus an EIN or SSN pair, then cuts the fixed-width reply into
        /// fields using the start and length specs held in ResponseFields.
        /// </summary>
        private int ProcessFixedWidthGateway()
        {
            int sRetVal = 0;
            int i;
            TextBuilder fieldVal;
            StringTokenizer cnvFunctions;
            TextBuilder unitFormat;
            int counter;
            int delimiter;

            AddRequestFields(false);

            // Payment type 3 sends field 11 as C_ein; any other type sends it as C_ssn.
            if (this.GetMerchantAlias() == 3)
                t("C_ein", GetFieldValue(11));
            else
                t("C_ssn", GetFieldValue(11));

            SendFormRequest();

            // A blank reply throws 513, and a reply whose dt is below 57 throws 512.
            if (dt(responseData.hW()) == 0)
            {
                throw new EngineException(513, "No response received from server.");
            }

            if (dt(responseData.hW()) < 57)
            {
                throw new EngineException(512, "Server response truncated.");
            }
            for (i = 0; i < ResponseFields.Count(); i++)
            {
                // Entries e-matched to "NULL" are skipped.
                if (e(ResponseFields.Get(i), "NULL") == 0)
                {
                    continue;
                }
                fieldVal = new TextBuilder();
                fieldVal.Set(responseData.hW());

                cnvFunctions = new StringTokenizer();
                cnvFunctions.SetSource(ResponseFields.Get(i), ",");

                unitFormat = new TextBuilder();
                counter = 0;
                delimiter = 0;

                // each field spec holds the start column, then the length or "FS".
                unitFormat.Set(cnvFunctions.NextToken());
                counter = unitFormat.ToInt();

                unitFormat.Set(cnvFunctions.NextToken());

                if (unitFormat.IsEqualTo("FS"))
                {
                    delimiter = fieldVal.IndexOf('\u001C', counter);

                    if (delimiter == -1)
                    {
                        delimiter = fieldVal.Length();
                    }
                }
                else
                    delimiter = counter + unitFormat.ToInt();

                // A field whose start lies at or past the end of the reply is left unset.
                if (counter < fieldVal.Length())
                {
                    fieldVal.Crop(counter, delimiter);

                    OnFieldParsed(i, fieldVal.q());
                }
            }
            UpdateApproval();
            return sRetVal;

        }


        /// <summary>
        /// Requires field 0 and a transaction id (593 each), builds a TRANSACTION document with
        /// check data, a CODE for the transaction type and a merchant key, sends it raw, and maps
        /// responseData.address to a message; an HTML error page becomes an error result instead of
        /// an exception.
        /// </summary>
        private int ProcessSterling()
        {
            int sRetVal = 0;
            TextBuilder s;

            if (dt(GetFieldValue(0)) == 0)
                throw new EngineException(593, "You must set the MerchantLogin property (Sterling XML 'SECURENETID') for the Sterling gateway.");

            if (dt(GetTransactionId()) == 0)
                throw new EngineException(593, "You must set the TransactionId property (Sterling XML 'OrderId') for the Sterling gateway.");

            s = new TextBuilder();

            s.e("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            s.e("<TRANSACTION xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://gateway.securenet.com/API/Contracts\">\n");

            valueWriter.X(s, GetFieldName(26), GetFieldValue(26), true);

            s.e("<CHECK>\n");
            valueWriter.p(s, GetFieldName(2), GetFieldValue(2));
            valueWriter.p(s, GetFieldName(7), GetFieldValue(7));
            valueWriter.p(s, GetFieldName(3), GetFieldValue(3));
            valueWriter.p(s, GetFieldName(5), GetFieldValue(5));
            valueWriter.p(s, GetFieldName(6), GetFieldValue(6));
            valueWriter.p(s, GetFieldName(32), GetFieldValue(32));
            valueWriter.p(s, GetFieldName(31), GetFieldValue(31));
            s.e("</CHECK>\n");

            // Transaction types 0, 1 and 2 send CODE "0100", "0500" and "0400".
            switch (GetTransactionType())
            {
                case 0:
                    valueWriter.p(s, "CODE", "0100");
                    break;
                case 1:
                    valueWriter.p(s, "CODE", "0500");
                    break;
                case 2:
                    valueWriter.p(s, "CODE", "0400");
                    break;
                default:
                    throw new EngineException(593, "Invalid transaction type for this gateway.");
            }

            valueWriter.p(s, GetFieldName(13), GetFieldValue(13));

            // Billing fields are built in a separate buffer and passed as the value of
            // CUSTOMER_BILL.
            TextBuilder tmpHold2 = new TextBuilder();
            valueWriter.p(tmpHold2, GetFieldName(16), GetFieldValue(16));
            valueWriter.p(tmpHold2, GetFieldName(18), GetFieldValue(18));
            valueWriter.p(tmpHold2, GetFieldName(21), GetFieldValue(21));
            valueWriter.p(tmpHold2, GetFieldName(22), GetFieldValue(22));
            valueWriter.p(tmpHold2, GetFieldName(12), GetFieldValue(12));
            valueWriter.p(tmpHold2, GetFieldName(14), GetFieldValue(14));
            valueWriter.p(tmpHold2, GetFieldName(15), GetFieldValue(15));
            valueWriter.p(tmpHold2, GetFieldName(23), GetFieldValue(23));
            valueWriter.p(tmpHold2, GetFieldName(19), GetFieldValue(19));
            valueWriter.p(tmpHold2, GetFieldName(20), GetFieldValue(20));
            valueWriter.p(s, "CUSTOMER_BILL", tmpHold2.q());

            valueWriter.p(s, "DCI", "0");

            valueWriter.p(s, "INSTALLMENT_SEQUENCENUM", "0");
            valueWriter.p(s, GetFieldName(28), GetFieldValue(28));
            valueWriter.p(s, GetFieldName(29), GetFieldValue(29));

            s.e("<MERCHANT_KEY>\n");
            valueWriter.p(s, "GROUPID", "0");
            valueWriter.p(s, GetFieldName(1), GetFieldValue(1));
            valueWriter.p(s, GetFieldName(0), GetFieldValue(0));
            s.e("</MERCHANT_KEY>\n");

            valueWriter.p(s, "METHOD", "ECHECK");
            valueWriter.X(s, GetFieldName(27), GetFieldValue(27), true);
            valueWriter.p(s, "OVERRIDE_FROM", "0");
            valueWriter.p(s, GetFieldName(30), GetFieldValue(30));
            valueWriter.p(s, "RETAIL_LANENUM", "0");
            valueWriter.p(s, GetFieldName(33), GetFieldValue(33));
            valueWriter.p(s, "TOTAL_INSTALLMENTCOUNT", "0");
            valueWriter.p(s, "TRANSACTION_SERVICE", "0");
            s.e("</TRANSACTION>");

            hn("text/xml");
            hG(s.GetBytes());

            try
            {
                SendRawRequest();
                ParseXmlResult(responseData.hW());
            }
            catch (EngineException)
            {
                XmlDocument DOMdoc = new XmlDocument(null, new object());
                DOMdoc.SetBuildDom(true);
                DOMdoc.de(responseData.hW());

                // When the reply has /HTML/BODY/P, its text goes to the index-10 slot and hp
                // receives "3"; any other failure is rethrown.
                if (DOMdoc.HasPath("/HTML/BODY/P"))
                {
                    DOMdoc.SelectPath("/HTML/BODY/P");
                    responseData.Gl(DOMdoc.GetText()); // Error Message
                    responseData.hp("3"); // status code
                }
                else
                {
                    throw;
                }
            }

            // Status "1" gives "Approved" and clears the index-10 slot, "2" gives "Declined", "3"
            // gives "Error / Invalid Data"; other values leave the message as parsed.
            if (responseData.address.IsEqualTo("1"))
            {
                responseData.Gh("Approved");
                responseData.Gl("");
            }
            else if (responseData.address.IsEqualTo("2"))
            {
                responseData.Gh("Declined");
            }
            else if (responseData.address.IsEqualTo("3"))
            {
                responseData.Gh("Error / Invalid Data");
            }

            return sRetVal;
        }

        /// <summary>
        /// Voids send fields 0, 1 and 30; sales and credits send every field, blanks included, plus
        /// ProcessDate. The endpoint is cut back to scheme and host, given a service path and an
        /// operation chosen by transaction type and the NctID special field, then used for a form
        /// request whose XML reply is parsed.
        /// </summary>
        private int ProcessCheckVerify()
        {
            int sRetVal = 0;

            TextBuilder template = new TextBuilder();
            CsvBuilder TimeStamp = new CsvBuilder();
            TextBuilder endok = new TextBuilder();


            if (GetTransactionType() == 2)
            {
                t(GetFieldName(0), GetFieldValue(0));
                t(GetFieldName(1), GetFieldValue(1));
                t(GetFieldName(30), GetFieldValue(30));
            }
            else
            {
                AddRequestFields(true);

                WriteTimestamp(TimeStamp, true, true);

                // ProcessDate is month, day and the year without its first two characters: parts
                // YYYY, MM and DD give MMDDYY.
                endok.Set(TimeStamp.Get(0));// Year
                endok.RemoveStart(2);
                template.e(TimeStamp.Get(1));// Month
                template.e(TimeStamp.Get(2));// Day
                template.e(endok.q());// Year

                t("ProcessDate", template.q());
            }

            endok = new TextBuilder();
            endok.Set(base.GetNameOnCard());
            endok.Trim();

            // Everything from the first '/' after "://", or after the start when there is none, is
            // dropped before the service path is appended.
            int x = endok.IndexOf("://");

            if (x == -1)
                x = 0;
            else
                x += 3;

            int y = endok.IndexOf('/', x);

            if (y != -1)
                endok.Crop(0, y);

            endok.e("/CheckVerifyWS/CheckVerifyWS.asmx/");

            // A blank NctID selects ACHDebit, ACHCredit or ACHVoidTransaction; a non-blank one
            // selects ACHVerifyDebit, ACHVerifyCredit or ACHVoidTransaction.
            if (dt(base.FindRequestValue("NctID")) == 0)
            {
                if (GetTransactionType() == 0)
                    endok.e("ACHDebit?");
                else if (GetTransactionType() == 1)
                    endok.e("ACHCredit?");
                else
                    endok.e("ACHVoidTransaction?");
            }
            else
            {
                if (GetTransactionType() == 0)
                    endok.e("ACHVerifyDebit?");
                else if (GetTransactionType() == 1)
                    endok.e("ACHVerifyCredit?");
                else
                    endok.e("ACHVoidTransaction?");
            }

            // The rebuilt endpoint is written back through base.FindNameOnCard; ProcessTransaction
            // restores the original value.
            base.FindNameOnCard(endok.q());

            SendFormRequest();

            ParseXmlResult(responseData.hW());

            return sRetVal;

        }


        /// <summary>
        /// Sends the non-blank fields, swapping the built-in debit endpoint for the credit one on
        /// credits, and splits the reply on '|' without quote handling.
        /// </summary>
        private int ProcessTransFirst()
        {
            int sRetVal = 0;

            AddRequestFields(false);

            // The swap happens only when the base GetNameOnCard value e-matches the first literal;
            // any other endpoint is used unchanged for every type.
            if (e("https://epaysecure.transfirst.com/eLink/checkPD.asp", base.GetNameOnCard()) == 0)
            {
                switch (GetTransactionType())
                {
                    case 0:
                        base.FindNameOnCard("https://epaysecure.transfirst.com/eLink/checkPD.asp");
                        break;
                    case 1:
                        base.FindNameOnCard("https://epaysecure.transfirst.com/eLink/checkcreditpd.asp");
                        break;
                } // end switch
            }

            SendFormRequest();

            ParseDelimitedResponse(responseData.hW(), '|', false); // irregular deliminter

            return sRetVal;
        }

        /// <summary>
        /// Credits and voids send fields 0, 1, 25, 30 and 26 only; sales send the non-blank fields
        /// plus savings "y" for account type 1.
        /// </summary>
        private int ProcessSavingsFlagGateway()
        {
            int sRetVal = 0;


            if (GetTransactionType() == 1 || GetTransactionType() == 2)
            {
                t(GetFieldName(0), GetFieldValue(0));
                t(GetFieldName(1), GetFieldValue(1));
                t(GetFieldName(25), GetFieldValue(25));
                t(GetFieldName(30), GetFieldValue(30));
                t(GetFieldName(26), GetFieldValue(26));

            }
            else
            {

                AddRequestFields(false);

                if (bankAccount.GetAccountType() == 1) // SAVINGS
                {
                    t("savings", "y");
                }
            }

            SendFormRequest();

            ParseNameValueResponse(responseData.hW());

            responseData.CopyTo();

            return sRetVal;

        }

        /// <summary>
        /// Sends the non-blank fields and, when a base hash secret is set, a UMhash pair; the reply
        /// is parsed as name=value text and CopyTo runs.
        /// </summary>
        private int ProcessUsaEpay()
        {
            int sRetVal = 0;

            AddRequestFields(false);

            if (dt(base.GetHashSecret()) > 0)
            {
                HashBuilder cXmlTemplate = new HashBuilder();
                CsvBuilder TimeStamp = new CsvBuilder();
                TextBuilder endok;
                this.WriteTimestamp(TimeStamp, true, false); // we don't want gmt-converted time.
                endok = new TextBuilder();

                // The six timestamp parts are joined with no separator, giving YYYYMMDDHHmmss.
                endok.e(TimeStamp.Get(0));
                endok.e(TimeStamp.Get(1));
                endok.e(TimeStamp.Get(2));
                endok.e(TimeStamp.Get(3));
                endok.e(TimeStamp.Get(4));
                endok.e(TimeStamp.Get(5));

                // The digest input is field 25, the secret, field 26, field 29 and the timestamp
                // joined by colons; the pair value is "m/", the timestamp, "/", the MD5 hex digest
                // and "/y".
                cXmlTemplate.SetValue(GetFieldValue(25));
                cXmlTemplate.Append(":");
                cXmlTemplate.Append(base.GetHashSecret());
                cXmlTemplate.Append(":");
                cXmlTemplate.Append(GetFieldValue(26));
                cXmlTemplate.Append(":");
                cXmlTemplate.Append(GetFieldValue(29));
                cXmlTemplate.Append(":");
                cXmlTemplate.Append(endok.q());

                cXmlTemplate.HashMd5();
                cXmlTemplate.ToHex();


                t("UMhash", "m/" + endok.q() + "/" + cXmlTemplate.GetResult() + "/y");

            }

            SendFormRequest();

            ParseNameValueResponse(responseData.hW());

            responseData.CopyTo();

            return sRetVal;
        }


        #endregion
    }
}
