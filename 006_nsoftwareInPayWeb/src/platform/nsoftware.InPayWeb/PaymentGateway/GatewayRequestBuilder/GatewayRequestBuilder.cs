/*
 * Holds the settings for one payment gateway request: text fields, flags and small integer
 * options, most of them reachable through a getter and setter pair. Text values live in
 * TextBuilder buffers that are written with Set and read with q, while flags and integers are
 * plain fields. Several integer setters throw EngineException instead of storing a value outside a
 * fixed range. The constructor keeps an EndpointConfig owner if it gets one and then calls
 * ResetState, which resets the base class first and then restores each field here to its default.
 * Errors raised through FireError go to that owner, and status text from the base lands in the
 * logger buffer.
 */
#region Classes

using System;

namespace PaymentGateway
{
internal partial class GatewayRequestBuilder : GatewayConfigurator
{		
	# region Private vars
	/// <summary>
	/// Only SetTestMode writes this, and it may throw instead of storing true. GetCurrencyCode
	/// reads it back, and ResetState puts it back to false.
	/// </summary>
	private bool testMode;
	/// <summary>
	/// Unlike the other flags here, ResetState sets this to true rather than false. Its field
	/// initializer leaves it false until that reset step runs.
	/// </summary>
	private bool UseFirstLevelLabels;
	/// <summary>
	/// Holds the owner only when the constructor's first argument is an EndpointConfig. Otherwise
	/// it stays null and FireError has nowhere to send errors.
	/// </summary>
	private EndpointConfig configuration 		= null;
	/// <summary>
	/// Visible to subclasses and the assembly. SetCardData swaps in another instance, GetTerminalId
	/// returns whichever instance is held, and ResetState calls hf on it.
	/// </summary>
	protected internal CardEntry CardData = new CardEntry();
	private Customer AddressInfo = new Customer();
	private ContactInfo ShippingInfo = new ContactInfo();
	private bool useEmvMode;
	/// <summary>
	/// Returned by GetEncodedResponse. ResetState calls Reset on it rather than replacing it.
	/// </summary>
	private CustomerDataFields gatewayResponse = new CustomerDataFields();
	private bool isVoidRequest;
	private bool requireCardPresent;
	/// <summary>
	/// Kept within 0 to 5 by SetFdmsGiftCardTransactionType. ResetState returns it to 0.
	/// </summary>
	private int fdmsGiftCardTransactionType;
	private bool enableTokenization;
	private bool enableDuplicateCheck;
	
	/// <summary>
	/// This and lineItems below are built with a null first argument and a new object of their own.
	/// In this class only ResetState touches them, calling Reset on each.
	/// </summary>
	private Level2Data taxInfo = new Level2Data(null, new object());
	private Level3Payload lineItems = new Level3Payload(null, new object());
	private int retryCount;
	private int retryDelay;
	/// <summary>
	/// Kept within 0 to 2 by SetHeartlandTokenMapping. The reset value is 0.
	/// </summary>
	private int heartlandTokenMapping;
	/// <summary>
	/// Kept within 1 to 4 by SetMerchantPartnersReaderType. ResetState stores 1, the lowest value
	/// the setter accepts, because 0 would be rejected.
	/// </summary>
	private int merchantPartnersReaderType;
	/// <summary>
	/// Kept to 0 or 1 by SetMitEncryptionAlgorithm. The reset value is 0.
	/// </summary>
	private int mitEncryptionAlgorithm;
	private bool useLegacyProtocol;
	private bool sendCustomerData;
	private bool sendInvoiceData;
	private bool IsRecurringDisabled;
	private bool AllowAnyTransactionType;
	private bool validateAddress;
	private bool allowPartialApproval;
	private bool isStandardProcessing;
	private bool returnRawResponse;
	private bool logRequests;
	private int reserved5;
	private bool useSecureChannel;
	/// <summary>
	/// This flag and IsCardPresent below are two separate fields. Neither has a setter in this
	/// class, both are visible to subclasses and the assembly, and ResetState sets both to false.
	/// </summary>
	protected internal bool cardPresent;
	/// <summary>
	/// Backs GetTransactionType and SetTransactionType. The setter accepts only 0 to 7, but
	/// ResetState stores -1, so -1 can come only from a reset that no later SetTransactionType call
	/// has replaced.
	/// </summary>
	private int sagePayFlag;
	protected internal bool IsCardPresent;

	/// <summary>
	/// Each TextBuilder below is written with Set and read with q. Several accessor names do not
	/// match the field they use: GetGatewayCode reads this Description buffer and SetDescription
	/// writes it. Trace an accessor by the field it touches, not by its name.
	/// </summary>
	private TextBuilder Description = new TextBuilder();
	private TextBuilder userId = new TextBuilder();
	/// <summary>
	/// Read by GetAuthorisationCode and written by FindRequestValue.
	/// </summary>
	private TextBuilder requestBuffer = new TextBuilder();
	/// <summary>
	/// Read by GetCardType and written by FindNameOnCard as declared in this class. SetGatewayCode
	/// calls the base class's FindNameOnCard instead.
	/// </summary>
	private TextBuilder CommandBuffer = new TextBuilder();
	/// <summary>
	/// Read by GetFieldCount and written by FindAuthCode.
	/// </summary>
	private TextBuilder ItemsXml = new TextBuilder();
	/// <summary>
	/// Read by GetCurrencyExponent and written by this class's FindCurrencyCode. SetGatewayCode
	/// calls the base version of FindCurrencyCode, not this one.
	/// </summary>
	private TextBuilder AmountText = new TextBuilder();
	/// <summary>
	/// Read by GetHashSecret and written by FindCurrencyExponent.
	/// </summary>
	private TextBuilder lineBuffer = new TextBuilder();
	/// <summary>
	/// Read by GetMerchantAlias and written by FindHashSecret.
	/// </summary>
	private TextBuilder CreditCardTypes = new TextBuilder();
	private TextBuilder BooleanLabels = new TextBuilder();
	/// <summary>
	/// Read by GetOutputBuffer and written by ValidateCheckDigit, which only stores its argument
	/// here.
	/// </summary>
	private TextBuilder OutputBuffer = new TextBuilder();
	private TextBuilder queryBuffer = new TextBuilder();
	private TextBuilder authBuffer = new TextBuilder();
	private TextBuilder proxyUser = new TextBuilder();
	private TextBuilder proxyPassword = new TextBuilder();
	private TextBuilder sessionToken = new TextBuilder();
	private TextBuilder addressFields = new TextBuilder();
	private TextBuilder FieldSeparators = new TextBuilder();
	private TextBuilder ErrorMessages = new TextBuilder();
	private TextBuilder poNumber = new TextBuilder();
	private TextBuilder tax = new TextBuilder();
	private TextBuilder shipping = new TextBuilder();
	private TextBuilder description = new TextBuilder();
	private TextBuilder comments = new TextBuilder();
	private TextBuilder ErrorBuffer = new TextBuilder();
	private TextBuilder RawRequest = new TextBuilder();
	private TextBuilder billingCity = new TextBuilder();
	private TextBuilder billingState = new TextBuilder();
	private TextBuilder billingZip = new TextBuilder();
	private TextBuilder shippingName = new TextBuilder();
	private TextBuilder shippingAddress = new TextBuilder();
	private TextBuilder shippingCity = new TextBuilder();
	private TextBuilder shippingState = new TextBuilder();
	private TextBuilder shippingZip = new TextBuilder();
	private TextBuilder countryCode = new TextBuilder();
	private TextBuilder email = new TextBuilder();
	private TextBuilder mailBuffer = new TextBuilder();
	private TextBuilder FlagValues = new TextBuilder();
	private TextBuilder cardHolderId = new TextBuilder();
	private TextBuilder cardNumberMask = new TextBuilder();
	private TextBuilder charBuffer = new TextBuilder();
	private TextBuilder cvv = new TextBuilder();
	private TextBuilder ResultCodes = new TextBuilder();
	private TextBuilder SpareBuffer = new TextBuilder();
	private TextBuilder pinBlock = new TextBuilder();
	private TextBuilder ksn = new TextBuilder();
	private TextBuilder emvTags = new TextBuilder();
	private TextBuilder authCode = new TextBuilder();
	private TextBuilder referenceNumber = new TextBuilder();
	private TextBuilder transactionKey = new TextBuilder();
	private TextBuilder WorkBuffer = new TextBuilder();
	private TextBuilder batchId = new TextBuilder();
	private TextBuilder lane = new TextBuilder();
	private TextBuilder clerkId = new TextBuilder();
	private TextBuilder shiftId = new TextBuilder();
	private TextBuilder taxExempt = new TextBuilder();
	/// <summary>
	/// ResetState fills this with the text "1" rather than emptying it. GetProcessorResponse
	/// therefore returns "1" after a reset until SetProcessorResponse runs.
	/// </summary>
	private TextBuilder processorResponse = new TextBuilder();
	private TextBuilder avsResult = new TextBuilder();
	private TextBuilder connectionUsername = new TextBuilder();
	/// <summary>
	/// SetDeclineReason writes this and also rewrites statusMessage on every call, so the two
	/// buffers change together.
	/// </summary>
	private TextBuilder declineReason = new TextBuilder();
	private TextBuilder statusMessage = new TextBuilder();
	/// <summary>
	/// ResetState stores the text "NULL" here. GetCurrency also reports "NULL" when the buffer is
	/// empty, so a caller cannot tell those two states apart.
	/// </summary>
	private TextBuilder currencyCode = new TextBuilder();
	private TextBuilder language = new TextBuilder();
	private TextBuilder MirrorBuffer = new TextBuilder();
	private TextBuilder locale = new TextBuilder();
	private TextBuilder merchantCategory = new TextBuilder();
	private TextBuilder CacheBuffer = new TextBuilder();
	private TextBuilder chainId = new TextBuilder();
	private TextBuilder storeId = new TextBuilder();
	/// <summary>
	/// ResetState fills this with a fixed non-empty text rather than clearing it.
	/// </summary>
	private TextBuilder environment = new TextBuilder();
	private TextBuilder appVersion = new TextBuilder();
	private TextBuilder extraData = new TextBuilder();
	/// <summary>
	/// These four reserved buffers and Output below are visible to subclasses and the assembly.
	/// ResetState does not touch them, so their values survive a reset.
	/// </summary>
	protected internal TextBuilder reservedField1 = new TextBuilder();
	protected internal TextBuilder reservedField2 = new TextBuilder();
	protected internal TextBuilder reservedField3 = new TextBuilder();
	protected internal TextBuilder reservedField4 = new TextBuilder();
	protected internal TextBuilder Output = new TextBuilder();
	/// <summary>
	/// Public buffer that OnStatusChanged writes. ResetState leaves it alone, so the last status
	/// text is still there after a reset.
	/// </summary>
	public TextBuilder logger = new TextBuilder();

	internal TextBuilder diagnostics = new TextBuilder();

	#endregion
	
	#region Properties (Property Procs)	

	#endregion
	
	#region Events (Class Delegates)

	public override void FireError(int e, String m)
	{
		// Errors are passed on only to the EndpointConfig captured by the constructor. With no
		// such owner the call does nothing: it neither throws nor keeps the error.
		if (this.configuration != null) this.configuration.FireError(e, m);
	}

	#endregion
	
	#region Methods

	public GatewayRequestBuilder(object r, object f) : base(r, f) 
	{
		// Set first, so the flag is already true while ResetState and SetGatewayCode run below.
		isInitialized = true;
		// The base constructor gets r in every case. This class also keeps r as configuration only
		// when it is an EndpointConfig, so any other object leaves FireError without a target.
		if (r is EndpointConfig)
		{
			this.configuration = (EndpointConfig)r;
		}
	
		// ResetState is this class's override, so construction runs the base reset and then sets
		// every default below. An EngineException thrown part-way is swallowed: the object is
		// still built, but fields after the failing step keep their initializer values. For
		// example, a throw from SetGatewayCode leaves UseFirstLevelLabels false instead of true.
		// Exceptions of other types still propagate out of the constructor.
		try
		{
			this.ResetState();
		}
		catch (EngineException)
		{
			//Errors are ignored on init.
		}
	}

	public override void OnStatusChanged(String b, bool[] q)
	{
		// Only b is used. The bool array q is ignored.
		this.logger.Set(b);
	}
	
	public override void OnGatewayResponse(String v, String g, String m, String i, String m3, bool b)
	{
		// Only v and g reach u, and the other four arguments go unused. An EngineException from u
		// is discarded, so this callback never raises one to its caller.
		try {
			this.u(v, g);
		} catch(EngineException) {
			// errors are ignored here
		}
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetGatewayCode()
	{
		// Reads the Description buffer, the same one SetDescription writes.
		return Description.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetNameOnCard()
	{
		return userId.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetAuthorisationCode()
	{
		return this.requestBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCardType()
	{
		return this.CommandBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetFieldCount()
	{
		return this.ItemsXml.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetCurrencyCode() 
	{
		// Returns testMode, the flag that SetTestMode controls.
		return testMode;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCurrencyExponent()
	{
		return this.AmountText.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetHashSecret()
	{
		return this.lineBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetMerchantAlias()
	{
		return this.CreditCardTypes.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public CardEntry GetTerminalId()
	{
		// Returns the CardEntry held now: the one created with the object, or the one last given
		// to SetCardData.
		return CardData;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public Customer GetRequestPairs()
	{
		// Returns the Customer held now: the initial one, or the one last given to SetAddressInfo.
		return AddressInfo;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public CustomerDataFields GetEncodedResponse()
	{
		return gatewayResponse;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public ContactInfo RebuildRequestPairs()
	{
		// Despite its name, this only returns the ShippingInfo object held now. It is replaced by
		// SetShippingInfo.
		return ShippingInfo;
	}

	public bool GetUseFirstLevelLabels() 
	{
		// Returns true after a reset, because ResetState sets it to true.
		return UseFirstLevelLabels;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetOutputBuffer()
	{
		return this.OutputBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetBooleanLabels()
	{
		return this.BooleanLabels.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetQueryBuffer()
	{
		return this.queryBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetAuthBuffer()
	{
		return this.authBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetProxyUser()
	{
		return proxyUser.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetProxyPassword()
	{
		return proxyPassword.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetSessionToken()
	{
		return sessionToken.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetAddressFields()
	{
		return this.addressFields.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetFieldSeparators()
	{
		return this.FieldSeparators.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetErrorMessages()
	{
		return this.ErrorMessages.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetReservedField1()
	{
		return this.reservedField1.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetReservedField2()
	{
		return this.reservedField2.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetPoNumber()
	{
		return poNumber.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetTax()
	{
		return tax.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetShipping()
	{
		return shipping.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetItemDescription()
	{
		return description.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetComments()
	{
		return comments.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetErrorBuffer()
	{
		return this.ErrorBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetRawRequest()
	{
		return this.RawRequest.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetBillingCity()
	{
		return billingCity.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetUseEmvMode()
	{
		return useEmvMode;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetBillingState()
	{
		return billingState.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetBillingZip()
	{
		return billingZip.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetRequireCardPresent()
	{
		return requireCardPresent;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetShippingName()
	{
		return shippingName.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetShippingAddress()
	{
		return shippingAddress.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetShippingCity()
	{
		return shippingCity.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetShippingState()
	{
		return shippingState.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int GetFdmsGiftCardTransactionType()
	{
		return fdmsGiftCardTransactionType;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetShippingZip()
	{
		return shippingZip.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetEnableTokenization()
	{
		return enableTokenization;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCountryCode()
	{
		return countryCode.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetEmail()
	{
		return email.q();
	}

    /// <summary>
	///  Property 
	/// </summary>
	public bool GetEnableDuplicateCheck()
	{
		return enableDuplicateCheck;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetMailBuffer()
	{
		return this.mailBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetFlagValues()
	{
		return this.FlagValues.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCardHolderId()
	{
		return this.cardHolderId.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCardNumberMask()
	{
		return this.cardNumberMask.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int GetRetryCount()
	{
		return retryCount;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int GetRetryDelay()
	{
		return retryDelay;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCharBuffer()
	{
		return this.charBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCvv()
	{
		return this.cvv.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int GetHeartlandTokenMapping()
	{
		return heartlandTokenMapping;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetResultCodes()
	{
		return this.ResultCodes.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetSpareBuffer()
	{
		return this.SpareBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetPinBlock()
	{
		return this.pinBlock.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetKsn()
	{
		return this.ksn.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetEmvTags()
	{
		return this.emvTags.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int GetMerchantPartnersReaderType()
	{
		return merchantPartnersReaderType;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetAuthCode()
	{
		return this.authCode.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetReferenceNumber()
	{
		return this.referenceNumber.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetTransactionKey()
	{
		return this.transactionKey.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetWorkBuffer()
	{
		return this.WorkBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int GetMitEncryptionAlgorithm()
	{
		return mitEncryptionAlgorithm;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetBatchId()
	{
		return this.batchId.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetUseLegacyProtocol()
	{
		return useLegacyProtocol;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetLane()
	{
		return this.lane.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	private bool GetSendCustomerData()
	{
		// This getter is private, so only this class can read the flag, while SetSendCustomerData
		// is public.
		return sendCustomerData;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetClerkId()
	{
		return this.clerkId.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetShiftId()
	{
		return this.shiftId.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetTaxExempt()
	{
		return this.taxExempt.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetProcessorResponse()
	{
		return this.processorResponse.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	private bool GetSendInvoiceData()
	{
		// This getter is private, while SetSendInvoiceData is public, so outside code can write
		// the flag but not read it.
		return sendInvoiceData;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetAvsResult()
	{
		return this.avsResult.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetConnectionUsername()
	{
		return this.connectionUsername.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetDeclineReason()
	{
		return this.declineReason.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetStatusMessage()
	{
		return this.statusMessage.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCurrency()
	{
		// For example, after ResetState the buffer holds "NULL" and that text is returned as is.
		// After a set that leaves the buffer empty, the length check also gives "NULL".
		if (this.currencyCode.Length() == 0) return "NULL"; else return this.currencyCode.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetLanguage()
	{
		return this.language.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetMirrorBuffer()
	{
		return this.MirrorBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetLocale()
	{
		return this.locale.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetMerchantCategory()
	{
		return this.merchantCategory.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	private bool GetValidateAddress()
	{
		// This getter is private, while SetValidateAddress is public.
		return validateAddress;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetCacheBuffer()
	{
		return this.CacheBuffer.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetChainId()
	{
		return this.chainId.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetStoreId()
	{
		return this.storeId.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	private bool GetAllowPartialApproval()
	{
		// This getter is private, while SetAllowPartialApproval is public.
		return allowPartialApproval;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetEnvironment()
	{
		return this.environment.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetReturnRawResponse()
	{
		return returnRawResponse;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetLogRequests()
	{
		return logRequests;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetAppVersion()
	{
		return this.appVersion.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public bool GetUseSecureChannel()
	{
		return useSecureChannel;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetExtraData()
	{
		return this.extraData.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetReservedField3()
	{
		return this.reservedField3.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetReservedField4()
	{
		return this.reservedField4.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public string GetOutput()
	{
		return this.Output.q();
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int GetTransactionType()
	{
		// Returns -1 after ResetState until SetTransactionType stores a value from 0 to 7.
		return sagePayFlag;
	}
	#endregion

	#region Properties (Property Procs)
		
	/// <summary>
	/// Always returns 0. The int argument goes only to GetRequestKey. The base Header text is then
	/// passed to the base FindNameOnCard, and entry 4 of base Labels goes on to the base
	/// FindCurrencyCode. ResetState calls this with 0 after base.ResetState has already run.
	/// </summary>
	public override int SetGatewayCode(int e) {
		int ret_val = 0;
		this.GetRequestKey(e);
		// The base prefix selects GatewayConfigurator's FindNameOnCard rather than the one
		// declared in this class, so this call does not go through this class's version.
		base.FindNameOnCard(base.Header.q());
		// Entry 4 of Labels is passed on only when e, applied to it and "NULL", gives a non-zero
		// result. Otherwise the base currency value is left as it is.
		if (this.e(base.Labels.Get(4), "NULL") != 0) base.FindCurrencyCode(base.Labels.Get(4));
		return ret_val;
	}

    /// <summary>
	///  Property 
	/// </summary>
	public int SetDescription(string value) {
		return Description.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetUserId(string value) {
		return userId.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int FindRequestValue(string value) {
		// Writes requestBuffer, which GetAuthorisationCode reads, and returns whatever Set
		// returns.
		return this.requestBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int FindNameOnCard(string value) {
		// Writes CommandBuffer, which GetCardType reads.
		return this.CommandBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int FindAuthCode(string value) {
		// Writes ItemsXml, which GetFieldCount reads.
		return this.ItemsXml.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetTestMode(bool value) {
		// Because && binds tighter than ||, false is always accepted. True is accepted only when
		// e(Buffer.Get(44), "NULL") is non-zero and base.Events.Count() is non-zero. Otherwise
		// error 511 is thrown before testMode changes, so a failed call keeps the old value.
		if (!value || this.e(Buffer.Get(44), "NULL") != 0 && base.Events.Count() != 0) 
		{} else throw new EngineException(511, "This gateway does not support TestMode.");
		testMode = value;
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int FindCurrencyCode(string value) {
		// Writes AmountText, which GetCurrencyExponent reads.
		return this.AmountText.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int FindCurrencyExponent(string value) {
		// Writes lineBuffer, which GetHashSecret reads.
		return this.lineBuffer.Set(value);
	}
	
	/// <summary>
	///  Property 
	/// </summary>
	public int FindHashSecret(string value) {
		// Writes CreditCardTypes, which GetMerchantAlias reads.
		return this.CreditCardTypes.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public void SetCardData(CardEntry value) {
		// Replaces the held instance. GetTerminalId returns this one from now on, and ResetState
		// calls hf on it.
		CardData = value;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public void SetAddressInfo(Customer value) {
		AddressInfo = value;
	}

	/// <summary>
	///  Property 
	/// </summary>
	public void SetShippingInfo(ContactInfo value) {
		ShippingInfo = value;
	}
	
	/// <summary>
	///  Property 
	/// </summary>
	public int SetUseFirstLevelLabels(bool value) {
		UseFirstLevelLabels = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int ValidateCheckDigit(string value) {
		// Only stores the argument in OutputBuffer. Nothing in this method checks it.
		return this.OutputBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetBooleanLabels(string value) {
		return this.BooleanLabels.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetQueryBuffer(string value) {
		return this.queryBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetAuthBuffer(string value) {
		return this.authBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetProxyUser(string value) {
		return proxyUser.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetProxyPassword(string value) {
		return proxyPassword.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetSessionToken(string value) {
		return sessionToken.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetAddressFields(string value) {
		return this.addressFields.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetFieldSeparators(string value) {
		return this.FieldSeparators.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetErrorMessages(string value) {
		return this.ErrorMessages.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetReservedField1(string value) {
		return this.reservedField1.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetReservedField2(string value) {
		return this.reservedField2.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetPoNumber(string value) {
		return poNumber.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetTax(string value) {
		return tax.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetShipping(string value) {
		return shipping.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetItemDescription(string value) {
		return description.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetComments(string value) {
		return comments.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetErrorBuffer(string value) {
		return this.ErrorBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetRawRequest(string value) {
		return this.RawRequest.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetBillingCity(string value) {
		return billingCity.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetUseEmvMode(bool value) {
		useEmvMode = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetBillingState(string value) {
		return billingState.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetBillingZip(string value) {
		return billingZip.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetRequireCardPresent(bool value) {
		requireCardPresent = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetShippingName(string value) {
		return shippingName.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetShippingAddress(string value) {
		return shippingAddress.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetShippingCity(string value) {
		return shippingCity.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetShippingState(string value) {
		return shippingState.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetFdmsGiftCardTransactionType(int value) {
		// The check runs before the store, so a rejected value leaves the field unchanged. For
		// example, 5 is stored, but 6 or -1 throws error 593.
		if (!(value < 0 || value > 5)) 
		{} else throw new EngineException(593, "Invalid FDMSGiftCardTransactionType");
		fdmsGiftCardTransactionType = value;
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetShippingZip(string value) {
		return shippingZip.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetEnableTokenization(bool value) {
		enableTokenization = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetCountryCode(string value) {
		return countryCode.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetEmail(string value) {
		return email.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetEnableDuplicateCheck(bool value) {
		enableDuplicateCheck = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetMailBuffer(string value) {
		return this.mailBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetFlagValues(string value) {
		return this.FlagValues.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetCardHolderId(string value) {
		return this.cardHolderId.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetCardNumberMask(string value) {
		return this.cardNumberMask.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetRetryCount(int value) {
		retryCount = value;
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetRetryDelay(int value) {
		retryDelay = value;
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetCharBuffer(string value) {
		return this.charBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetCvv(string value) {
		return this.cvv.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetHeartlandTokenMapping(int  value) {
		// Only 0, 1 and 2 pass. For example, 3 throws error 593 and the previous mapping stays.
		if (!(value < 0 || value > 2)) 
		{} else throw new EngineException(593, "Invalid HeartlandTokenMapping value.  Must be 0, 1, or 2 (please see help for more information).");
		heartlandTokenMapping = value;
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetResultCodes(string value) {
		return this.ResultCodes.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetSpareBuffer(string value) {
		return this.SpareBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetPinBlock(string value) {
		return this.pinBlock.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetKsn(string value) {
		return this.ksn.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetEmvTags(string value) {
		return this.emvTags.Set(value);
	}

	/// <summary>
	///  Property 
	/// </summary>
	public int SetMerchantPartnersReaderType(int value) {
		// The accepted range is 1 to 4, not starting at 0. Passing 0 throws error 593, which is
		// why ResetState uses 1 as the default.
		if (!(value < 1 || value > 4)) 
		{} else throw new EngineException(593, "MerchantPartnersReaderType must be either 1, 2, 3, or 4.");
		merchantPartnersReaderType = value;
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetAuthCode(string value) {
		return this.authCode.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetReferenceNumber(string value) {
		return this.referenceNumber.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetTransactionKey(string value) {
		return this.transactionKey.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetWorkBuffer(string value) {
		return this.WorkBuffer.Set(value);
	}

    /// <summary>
	///  Property 
	/// </summary>
	public int SetMitEncryptionAlgorithm(int value) {
		// Only 0 and 1 pass. Any other value throws error 593 before the field changes.
		if (!(value < 0 || value > 1)) 
		{} else throw new EngineException(593, "MITEncryptionAlgorithm must be either 0 or 1."); 
		mitEncryptionAlgorithm = value;
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetBatchId(string value) {
		return this.batchId.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetUseLegacyProtocol(bool value) {
		useLegacyProtocol = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetLane(string value) {
		return this.lane.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetSendCustomerData(bool value) {
		sendCustomerData = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetClerkId(string value) {
		return this.clerkId.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetShiftId(string value) {
		return this.shiftId.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetTaxExempt(string value) {
		return this.taxExempt.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetProcessorResponse(string value) {
		return this.processorResponse.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetSendInvoiceData(bool value) {
		sendInvoiceData = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetAvsResult(string value) {
		return this.avsResult.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetConnectionUsername(string value) {
		return this.connectionUsername.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetDeclineReason(string value) {
		// statusMessage is updated first: "NO" when dt gives a positive result for the value,
		// otherwise empty. The decline text is stored after that, and the result of that Set is
		// returned.
		if (this.dt(value) > 0) this.SetStatusMessage("NO"); else this.SetStatusMessage("");
		return this.declineReason.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetStatusMessage(string value) {
		return this.statusMessage.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetCurrency(string value) {
		// Both branches store the value unchanged, so dt's result does not affect what is kept.
		// The int from currencyCode.Set is returned.
		if (this.dt(value) == 0) return this.currencyCode.Set(value); else return this.currencyCode.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetLanguage(string value) {
		return this.language.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetMirrorBuffer(string value) {
		return this.MirrorBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetLocale(string value) {
		return this.locale.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetMerchantCategory(string value) {
		return this.merchantCategory.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetValidateAddress(bool value) {
		validateAddress = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetCacheBuffer(string value) {
		return this.CacheBuffer.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetChainId(string value) {
		return this.chainId.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetStoreId(string value) {
		return this.storeId.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetAllowPartialApproval(bool value) {
		allowPartialApproval = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetEnvironment(string value) {
		return this.environment.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetReturnRawResponse(bool value) {
		returnRawResponse = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetLogRequests(bool value) {
		logRequests = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetAppVersion(string value) {
		return this.appVersion.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetUseSecureChannel(bool value) {
		useSecureChannel = value; 
		return 0;
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetExtraData(string value) {
		return this.extraData.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetReservedField3(string value) {
		return this.reservedField3.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetReservedField4(string value) {
		return this.reservedField4.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetOutput(string value) {
		return this.Output.Set(value);
	}
		
	/// <summary>
	///  Property 
	/// </summary>
	public int SetTransactionType(int value) {
		// The range here is 0 to 7 and the error code is 503, unlike the 593 used by the other
		// range checks. ResetState's -1 lies outside this range and cannot be set through this
		// method.
		if (!(value < 0 || value > 7)) {}
		else throw new EngineException(503, "Invalid Transaction Type (Please see help file for valid values).");
		sagePayFlag = value; 
		return 0;
	}	
	#endregion

	#region Methods
	/// <summary>
	/// Restores defaults in two stages: base.ResetState first, then every field of this class in
	/// order. Most buffers are emptied with X and most flags and numbers go to false or 0.
	/// UseFirstLevelLabels, merchantPartnersReaderType, processorResponse, currencyCode,
	/// environment and sagePayFlag get other values. reservedField1 to reservedField4, Output,
	/// logger and diagnostics are not touched. An EngineException from any step stops all later
	/// steps.
	/// </summary>
	public override void ResetState() 
	{
	// Clear at parent
	base.ResetState();

	// Clear at self
	CardData.hf();
	// Reset is called on the Customer and ContactInfo objects held now, which may be ones that
	// callers passed to SetAddressInfo or SetShippingInfo.
	AddressInfo.Reset();
	ShippingInfo.Reset();
	Description.X();
	userId.X();
	// Calls into the base class after base.ResetState has already reset it. If this throws, every
	// step after it is skipped, and the constructor swallows an EngineException without finishing
	// them.
	this.SetGatewayCode(0);
	this.requestBuffer.X();
	this.CommandBuffer.X();
	this.ItemsXml.X();
	testMode = false;
	this.AmountText.X();
	this.lineBuffer.X();
	this.CreditCardTypes.X();
	gatewayResponse.Reset();
	taxInfo.Reset();
	lineItems.Reset();
	// The only flag here whose reset value is true.
	UseFirstLevelLabels = true;
	this.OutputBuffer.X();
	this.BooleanLabels.X();
	this.queryBuffer.X();
	this.authBuffer.X();
	proxyUser.X();
	proxyPassword.X();
	sessionToken.X();
	this.addressFields.X();
	this.FieldSeparators.X();
	this.ErrorMessages.X();
	poNumber.X();
	tax.X();
	shipping.X();
	description.X();
	comments.X();
	this.ErrorBuffer.X();
	this.RawRequest.X();
	billingCity.X();
	useEmvMode = false;
	billingState.X();
	billingZip.X();
	isVoidRequest = false;
	requireCardPresent = false;
	shippingName.X();
	shippingAddress.X();
	shippingCity.X();
	shippingState.X();
	fdmsGiftCardTransactionType = 0;
	shippingZip.X();
	enableTokenization = false;
	countryCode.X();
	email.X();
	enableDuplicateCheck = false;
	this.mailBuffer.X();
	this.FlagValues.X();
	this.cardHolderId.X();
	this.cardNumberMask.X();
	retryCount = 0;
	retryDelay = 0;
	this.charBuffer.X();
	this.cvv.X();
	heartlandTokenMapping = 0;
	this.ResultCodes.X();
	this.SpareBuffer.X();
	this.pinBlock.X();
	this.ksn.X();
	this.emvTags.X();
	// Set to 1 rather than 0 so the reset value lies inside the 1 to 4 range that
	// SetMerchantPartnersReaderType enforces.
	merchantPartnersReaderType = 1;
	this.authCode.X();
	this.referenceNumber.X();
	this.transactionKey.X();
	this.WorkBuffer.X();
	mitEncryptionAlgorithm = 0;
	this.batchId.X();
	useLegacyProtocol = false;
	this.lane.X();
	sendCustomerData = false;
	this.clerkId.X();
	this.shiftId.X();
	this.taxExempt.X();
	// Filled with "1" instead of being emptied, so GetProcessorResponse returns "1" after every
	// reset.
	this.processorResponse.Set("1");
	sendInvoiceData = false;
	this.avsResult.X();
	this.connectionUsername.X();
	this.declineReason.X();
	this.statusMessage.X();
	// Stores "NULL", the same text GetCurrency returns for an empty buffer, so the getter returns
	// "NULL" either way.
	this.currencyCode.Set("NULL");
	this.language.X();
	this.MirrorBuffer.X();
	this.locale.X();
	this.merchantCategory.X();
	IsRecurringDisabled = false;
	AllowAnyTransactionType = false;
	validateAddress = false;
	this.CacheBuffer.X();
	this.chainId.X();
	this.storeId.X();
	allowPartialApproval = false;
	isStandardProcessing = false;
	// A fixed text rather than an empty buffer. GetEnvironment returns it until SetEnvironment
	// replaces it.
	this.environment.Set("YOUR_DEVELOPER_ID");
	returnRawResponse = false;
	logRequests = false;
	this.appVersion.X();
	reserved5 = 0;
	useSecureChannel = false;
	this.extraData.X();
	cardPresent = false;
	// -1 lies outside the 0 to 7 range that SetTransactionType accepts, so it can only come from
	// this reset.
	sagePayFlag = -1;
	IsCardPresent = false;
	// Runs last, so it is reached only if no earlier step threw.
	requestPairs.Clear();
	}
	#endregion
}

}

#endregion
