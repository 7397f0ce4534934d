// Gateway-specific settings of the card engine (the Config() names RenderField dispatches), written from their callers:
// each is a plain value the per-gateway builders read. Readable aliases used by some fragments point at the same values.
using System;

namespace PaymentGateway {
	internal partial class GatewayRequestBuilder {
		private bool settingAllowPartialAuths;
		public bool GetAllowPartialAuths() { return settingAllowPartialAuths; } public int SetAllowPartialAuths(bool value) { settingAllowPartialAuths = value; return 0; }
		private string settingApplePayDescriptor = "";
		public string GetApplePayDescriptor() { return settingApplePayDescriptor; } public int SetApplePayDescriptor(string value) { settingApplePayDescriptor = value ?? ""; return 0; }
		private string settingAuthNetCimPaymentProfileId = "";
		public string GetAuthNetCimPaymentProfileId() { return settingAuthNetCimPaymentProfileId; } public int SetAuthNetCimPaymentProfileId(string value) { settingAuthNetCimPaymentProfileId = value ?? ""; return 0; }
		private string settingAuthNetCimProfileId = "";
		public string GetAuthNetCimProfileId() { return settingAuthNetCimProfileId; } public int SetAuthNetCimProfileId(string value) { settingAuthNetCimProfileId = value ?? ""; return 0; }
		private string settingAuthNetCimShippingAddressId = "";
		public string GetAuthNetCimShippingAddressId() { return settingAuthNetCimShippingAddressId; } public int SetAuthNetCimShippingAddressId(string value) { settingAuthNetCimShippingAddressId = value ?? ""; return 0; }
		private string settingAuthenticationStatus = "";
		public string GetAuthenticationStatus() { return settingAuthenticationStatus; } public int SetAuthenticationStatus(string value) { settingAuthenticationStatus = value ?? ""; return 0; }
		private bool settingBarclayKeepTransactionOpen;
		public bool GetBarclayKeepTransactionOpen() { return settingBarclayKeepTransactionOpen; } public int SetBarclayKeepTransactionOpen(bool value) { settingBarclayKeepTransactionOpen = value; return 0; }
		private string settingCardIssueNumber = "";
		public string GetCardIssueNumber() { return settingCardIssueNumber; } public int SetCardIssueNumber(string value) { settingCardIssueNumber = value ?? ""; return 0; }
		private string settingCardStartMonth = "";
		public string GetCardStartMonth() { return settingCardStartMonth; } public int SetCardStartMonth(string value) { settingCardStartMonth = value ?? ""; return 0; }
		private string settingCardStartYear = "";
		public string GetCardStartYear() { return settingCardStartYear; } public int SetCardStartYear(string value) { settingCardStartYear = value ?? ""; return 0; }
		private string settingCardholderPresentCode = "";
		public string GetCardholderPresentCode() { return settingCardholderPresentCode; } public int SetCardholderPresentCode(string value) { settingCardholderPresentCode = value ?? ""; return 0; }
		private string settingCavv = "";
		public string GetCavv() { return settingCavv; } public int SetCavv(string value) { settingCavv = value ?? ""; return 0; }
		private string settingConvenienceFee = "";
		public string GetConvenienceFee() { return settingConvenienceFee; } public int SetConvenienceFee(string value) { settingConvenienceFee = value ?? ""; return 0; }
		private string settingCyberSourceAuthToken = "";
		public string GetCyberSourceAuthToken() { return settingCyberSourceAuthToken; } public int SetCyberSourceAuthToken(string value) { settingCyberSourceAuthToken = value ?? ""; return 0; }
		private string settingCyberSourceProfileId = "";
		public string GetCyberSourceProfileId() { return settingCyberSourceProfileId; } public int SetCyberSourceProfileId(string value) { settingCyberSourceProfileId = value ?? ""; return 0; }
		private bool settingCyberSourceXmlEscape;
		public bool GetCyberSourceXmlEscape() { return settingCyberSourceXmlEscape; } public int SetCyberSourceXmlEscape(bool value) { settingCyberSourceXmlEscape = value; return 0; }
		private string settingDataCashAuthOnlyFinality = "";
		public string GetDataCashAuthOnlyFinality() { return settingDataCashAuthOnlyFinality; } public int SetDataCashAuthOnlyFinality(string value) { settingDataCashAuthOnlyFinality = value ?? ""; return 0; }
		private string settingDataCashExtendedPolicyAggregate = "";
		public string GetDataCashExtendedPolicyAggregate() { return settingDataCashExtendedPolicyAggregate; } public int SetDataCashExtendedPolicyAggregate(string value) { settingDataCashExtendedPolicyAggregate = value ?? ""; return 0; }
		private string settingDynamicDescriptor = "";
		public string GetDynamicDescriptor() { return settingDynamicDescriptor; } public int SetDynamicDescriptor(string value) { settingDynamicDescriptor = value ?? ""; return 0; }
		private string settingEci = "";
		public string GetEci() { return settingEci; } public int SetEci(string value) { settingEci = value ?? ""; return 0; }
		private string settingFdmsKeyId = "";
		public string GetFdmsKeyId() { return settingFdmsKeyId; } public int SetFdmsKeyId(string value) { settingFdmsKeyId = value ?? ""; return 0; }
		private bool settingFdmsProcessGiftCard;
		public bool GetFdmsProcessGiftCard() { return settingFdmsProcessGiftCard; } public int SetFdmsProcessGiftCard(bool value) { settingFdmsProcessGiftCard = value; return 0; }
		private string settingFdmsTransArmorToken = "";
		public string GetFdmsTransArmorToken() { return settingFdmsTransArmorToken; } public int SetFdmsTransArmorToken(string value) { settingFdmsTransArmorToken = value ?? ""; return 0; }
		private string settingGlobalIrisRefundPassword = "";
		public string GetGlobalIrisRefundPassword() { return settingGlobalIrisRefundPassword; } public int SetGlobalIrisRefundPassword(string value) { settingGlobalIrisRefundPassword = value ?? ""; return 0; }
		private bool settingGoEMerchantUseGatewayId;
		public bool GetGoEMerchantUseGatewayId() { return settingGoEMerchantUseGatewayId; } public int SetGoEMerchantUseGatewayId(bool value) { settingGoEMerchantUseGatewayId = value; return 0; }
		private string settingHeartlandDeveloperId = "";
		public string GetHeartlandDeveloperId() { return settingHeartlandDeveloperId; } public int SetHeartlandDeveloperId(string value) { settingHeartlandDeveloperId = value ?? ""; return 0; }
		private string settingHeartlandDeviceId = "";
		public string GetHeartlandDeviceId() { return settingHeartlandDeviceId; } public int SetHeartlandDeviceId(string value) { settingHeartlandDeviceId = value ?? ""; return 0; }
		private string settingHeartlandLicenseId = "";
		public string GetHeartlandLicenseId() { return settingHeartlandLicenseId; } public int SetHeartlandLicenseId(string value) { settingHeartlandLicenseId = value ?? ""; return 0; }
		private string settingHeartlandReversalAmount = "";
		public string GetHeartlandReversalAmount() { return settingHeartlandReversalAmount; } public int SetHeartlandReversalAmount(string value) { settingHeartlandReversalAmount = value ?? ""; return 0; }
		private int settingHeartlandShipDay;
		public int GetHeartlandShipDay() { return settingHeartlandShipDay; } public int SetHeartlandShipDay(int value) { settingHeartlandShipDay = value; return 0; }
		private int settingHeartlandShipMonth;
		public int GetHeartlandShipMonth() { return settingHeartlandShipMonth; } public int SetHeartlandShipMonth(int value) { settingHeartlandShipMonth = value; return 0; }
		private string settingHeartlandSiteId = "";
		public string GetHeartlandSiteId() { return settingHeartlandSiteId; } public int SetHeartlandSiteId(string value) { settingHeartlandSiteId = value ?? ""; return 0; }
		private string settingHeartlandSiteTrace = "";
		public string GetHeartlandSiteTrace() { return settingHeartlandSiteTrace; } public int SetHeartlandSiteTrace(string value) { settingHeartlandSiteTrace = value ?? ""; return 0; }
		private string settingHeartlandTokenValue = "";
		public string GetHeartlandTokenValue() { return settingHeartlandTokenValue; } public int SetHeartlandTokenValue(string value) { settingHeartlandTokenValue = value ?? ""; return 0; }
		private string settingHeartlandVersionNumber = "";
		public string GetHeartlandVersionNumber() { return settingHeartlandVersionNumber; } public int SetHeartlandVersionNumber(string value) { settingHeartlandVersionNumber = value ?? ""; return 0; }
		private string settingLitleCustomBillingAggregate = "";
		public string GetLitleCustomBillingAggregate() { return settingLitleCustomBillingAggregate; } public int SetLitleCustomBillingAggregate(string value) { settingLitleCustomBillingAggregate = value ?? ""; return 0; }
		private string settingMerchantPartnersProfileId = "";
		public string GetMerchantPartnersProfileId() { return settingMerchantPartnersProfileId; } public int SetMerchantPartnersProfileId(string value) { settingMerchantPartnersProfileId = value ?? ""; return 0; }
		private string settingMitAesSeedId = "";
		public string GetMitAesSeedId() { return settingMitAesSeedId; } public int SetMitAesSeedId(string value) { settingMitAesSeedId = value ?? ""; return 0; }
		private string settingMitBranchId = "";
		public string GetMitBranchId() { return settingMitBranchId; } public int SetMitBranchId(string value) { settingMitBranchId = value ?? ""; return 0; }
		private string settingMitCompanyId = "";
		public string GetMitCompanyId() { return settingMitCompanyId; } public int SetMitCompanyId(string value) { settingMitCompanyId = value ?? ""; return 0; }
		private string settingMitCountry = "";
		public string GetMitCountry() { return settingMitCountry; } public int SetMitCountry(string value) { settingMitCountry = value ?? ""; return 0; }
		private string settingMitEncryptionKey = "";
		public string GetMitEncryptionKey() { return settingMitEncryptionKey; } public int SetMitEncryptionKey(string value) { settingMitEncryptionKey = value ?? ""; return 0; }
		private bool settingMitRecurring;
		public bool GetMitRecurring() { return settingMitRecurring; } public int SetMitRecurring(bool value) { settingMitRecurring = value; return 0; }
		private string settingMitTpOperation = "";
		public string GetMitTpOperation() { return settingMitTpOperation; } public int SetMitTpOperation(string value) { settingMitTpOperation = value ?? ""; return 0; }
		private bool settingMonerisNvpApi;
		public bool GetMonerisNvpApi() { return settingMonerisNvpApi; } public int SetMonerisNvpApi(bool value) { settingMonerisNvpApi = value; return 0; }
		private string settingMyVirtualMerchantTransactionType = "";
		public string GetMyVirtualMerchantTransactionType() { return settingMyVirtualMerchantTransactionType; } public int SetMyVirtualMerchantTransactionType(string value) { settingMyVirtualMerchantTransactionType = value ?? ""; return 0; }
		private string settingMyVirtualMerchantUserId = "";
		public string GetMyVirtualMerchantUserId() { return settingMyVirtualMerchantUserId; } public int SetMyVirtualMerchantUserId(string value) { settingMyVirtualMerchantUserId = value ?? ""; return 0; }
		private string settingNetBillingVersion = "";
		public string GetNetBillingVersion() { return settingNetBillingVersion; } public int SetNetBillingVersion(string value) { settingNetBillingVersion = value ?? ""; return 0; }
		private string settingNetbanxAccountNumber = "";
		public string GetNetbanxAccountNumber() { return settingNetbanxAccountNumber; } public int SetNetbanxAccountNumber(string value) { settingNetbanxAccountNumber = value ?? ""; return 0; }
		private bool settingOrbitalAuthReversal;
		public bool GetOrbitalAuthReversal() { return settingOrbitalAuthReversal; } public int SetOrbitalAuthReversal(bool value) { settingOrbitalAuthReversal = value; return 0; }
		private string settingOrbitalConnectionPassword = "";
		public string GetOrbitalConnectionPassword() { return settingOrbitalConnectionPassword; } public int SetOrbitalConnectionPassword(string value) { settingOrbitalConnectionPassword = value ?? ""; return 0; }
		private string settingOrbitalConnectionUsername = "";
		public string GetOrbitalConnectionUsername() { return settingOrbitalConnectionUsername; } public int SetOrbitalConnectionUsername(string value) { settingOrbitalConnectionUsername = value ?? ""; return 0; }
		private string settingOrbitalCustomerProfileFromOrderInd = "";
		public string GetOrbitalCustomerProfileFromOrderInd() { return settingOrbitalCustomerProfileFromOrderInd; } public int SetOrbitalCustomerProfileFromOrderInd(string value) { settingOrbitalCustomerProfileFromOrderInd = value ?? ""; return 0; }
		private string settingOrbitalCustomerProfileOrderOverrideInd = "";
		public string GetOrbitalCustomerProfileOrderOverrideInd() { return settingOrbitalCustomerProfileOrderOverrideInd; } public int SetOrbitalCustomerProfileOrderOverrideInd(string value) { settingOrbitalCustomerProfileOrderOverrideInd = value ?? ""; return 0; }
		private string settingOrbitalTxRefIdx = "";
		public string GetOrbitalTxRefIdx() { return settingOrbitalTxRefIdx; } public int SetOrbitalTxRefIdx(string value) { settingOrbitalTxRefIdx = value ?? ""; return 0; }
		private string settingOrbitalVoidAdjustedAmount = "";
		public string GetOrbitalVoidAdjustedAmount() { return settingOrbitalVoidAdjustedAmount; } public int SetOrbitalVoidAdjustedAmount(string value) { settingOrbitalVoidAdjustedAmount = value ?? ""; return 0; }
		private string settingPayDirectMerchantAmount = "";
		public string GetPayDirectMerchantAmount() { return settingPayDirectMerchantAmount; } public int SetPayDirectMerchantAmount(string value) { settingPayDirectMerchantAmount = value ?? ""; return 0; }
		private string settingPayDirectSettleMerchantCode = "";
		public string GetPayDirectSettleMerchantCode() { return settingPayDirectSettleMerchantCode; } public int SetPayDirectSettleMerchantCode(string value) { settingPayDirectSettleMerchantCode = value ?? ""; return 0; }
		private string settingPayFlowProToken = "";
		public string GetPayFlowProToken() { return settingPayFlowProToken; } public int SetPayFlowProToken(string value) { settingPayFlowProToken = value ?? ""; return 0; }
		private bool settingPayJunctionUpdateAmount;
		public bool GetPayJunctionUpdateAmount() { return settingPayJunctionUpdateAmount; } public int SetPayJunctionUpdateAmount(bool value) { settingPayJunctionUpdateAmount = value; return 0; }
		private bool settingPayPointFreedomApi;
		public bool GetPayPointFreedomApi() { return settingPayPointFreedomApi; } public int SetPayPointFreedomApi(bool value) { settingPayPointFreedomApi = value; return 0; }
		private string settingPayTraceIntegratorId = "";
		public string GetPayTraceIntegratorId() { return settingPayTraceIntegratorId; } public int SetPayTraceIntegratorId(string value) { settingPayTraceIntegratorId = value ?? ""; return 0; }
		private string settingPaymentWorkSuiteClientCode = "";
		public string GetPaymentWorkSuiteClientCode() { return settingPaymentWorkSuiteClientCode; } public int SetPaymentWorkSuiteClientCode(string value) { settingPaymentWorkSuiteClientCode = value ?? ""; return 0; }
		private string settingPaymentWorkSuiteLocationCode = "";
		public string GetPaymentWorkSuiteLocationCode() { return settingPaymentWorkSuiteLocationCode; } public int SetPaymentWorkSuiteLocationCode(string value) { settingPaymentWorkSuiteLocationCode = value ?? ""; return 0; }
		private string settingPaymentWorkSuiteMerchantCode = "";
		public string GetPaymentWorkSuiteMerchantCode() { return settingPaymentWorkSuiteMerchantCode; } public int SetPaymentWorkSuiteMerchantCode(string value) { settingPaymentWorkSuiteMerchantCode = value ?? ""; return 0; }
		private bool settingSagePayRequestToken;
		public bool GetSagePayRequestToken() { return settingSagePayRequestToken; } public int SetSagePayRequestToken(bool value) { settingSagePayRequestToken = value; return 0; }
		private bool settingSagePayStoreToken;
		public bool GetSagePayStoreToken() { return settingSagePayStoreToken; } public int SetSagePayStoreToken(bool value) { settingSagePayStoreToken = value; return 0; }
		private string settingSagePayToken = "";
		public string GetSagePayToken() { return settingSagePayToken; } public int SetSagePayToken(string value) { settingSagePayToken = value ?? ""; return 0; }
		private bool settingSagePayUseAbort;
		public bool GetSagePayUseAbort() { return settingSagePayUseAbort; } public int SetSagePayUseAbort(bool value) { settingSagePayUseAbort = value; return 0; }
		private string settingWorldPayXmlSession = "";
		public string GetWorldPayXmlSession() { return settingWorldPayXmlSession; } public int SetWorldPayXmlSession(string value) { settingWorldPayXmlSession = value ?? ""; return 0; }
		private string settingXid = "";
		public string GetXid() { return settingXid; } public int SetXid(string value) { settingXid = value ?? ""; return 0; }
		private string settingMerchantPartnersLast4Digits = "";
		public string GetMerchantPartnersLast4Digits() { return settingMerchantPartnersLast4Digits; } public int SetMerchantPartnersLast4Digits(string value) { settingMerchantPartnersLast4Digits = value ?? ""; return 0; }

		// readable names used by some builders for the same settings
		public string GetIssueNumber() { return GetCardIssueNumber(); }
		public string GetStartMonth() { return GetCardStartMonth(); }
		public string GetStartYear() { return GetCardStartYear(); }
		public string GetClientCode() { return GetPaymentWorkSuiteClientCode(); }
		public string GetLocationCode() { return GetPaymentWorkSuiteLocationCode(); }
		public string GetMerchantCode() { return GetPaymentWorkSuiteMerchantCode(); }
		public string GetIntegratorId() { return GetPayTraceIntegratorId(); }
		public string GetUserId() { return GetMyVirtualMerchantUserId(); }
		public int SetMerchantCode(string value) { return SetPaymentWorkSuiteMerchantCode(value); }

		// the Apple Pay token Config() writes, and values that gateways return and Config() reads back
		private string applePayData = "", cavvResponse = "", fdmsCurrentBalance = "";
		public string GetApplePayData() { return applePayData; } public int SetApplePayData(string value) { applePayData = value ?? ""; return 0; }
		public string GetCavvResponse() { return cavvResponse; }
		public string GetFdmsCurrentBalance() { return fdmsCurrentBalance; }
	}
}
