// Members the card engine's fragments call on GatewayRequestBuilder that no fragment holds, written from those
// callers: the short names of settings and values (mapped to the settings they read, by the request field each one
// fills), helpers the builders share, and the builders for the gateway codes whose fragment is missing, which send
// the gateway's configured request fields as a form post and read a name=value answer.
using System;

namespace PaymentGateway {
	internal partial class GatewayRequestBuilder {
		/// <summary>The configured FieldFormatter, reached under the name some builders use.</summary>
		protected internal static readonly FieldFormatter XmlFieldWriter = new FieldFormatter();

		private string terminalType = "";
		private string dataCash3DSCardholderRegistered = "";

		// transaction type and request values
		public int bo() { return GetTransactionType(); }
		/// <summary>The original transaction id for captures, refunds and voids (request field 42).</summary>
		public int SetTransactionId(string value) { return SetUserId(value ?? ""); }
		public int GetLength(string value) { return dt(value); }
		/// <summary>The authorization code of a forced sale (request field 41).</summary>
		public int he(string value) { return Description.Set(value); }
		public int hW(string value) { return SetTransactionId(value); }
		public int TextLength(string value) { return dt(value); }
		public int CompareText(string left, string right) { return e(left, right); }
		public int CompareNoCase(string left, string right) { return e(left, right); }

		// name/value request fields (form variables); t is declared here, below PaymentGatewayBase, whose own t compares
		public new int t(string name, string value) { return AddFormVar(name, value); }
		public int AddField(string name, string value) { return t(name, value); }
		public int SetConfigValue(string name, string value) { return t(name, value); }
		public int RequestFieldCount() { return dX(); }
		public NameValuePair GetRequestField(int index) { return dj(index); }

		// card issue / start date, 3-D Secure values (request fields 45..47), wallet data
		public string Gn() { return GetCardStartMonth(); }
		public string Gs() { return GetCardStartYear(); }
		public string GG() { return GetCardIssueNumber(); }
		public string GX() { return GetCardIssueNumber(); }
		public string GA() { return GetCardStartMonth(); }
		public string Gb() { return GetCavv(); }
		public string Gt() { return GetXid(); }
		public string Gd() { return GetXid(); }
		public string Gu() { return GetEci(); } public int Gu(string value) { return SetEci(value); }
		public string Gh() { return GetCardholderPresentCode(); }
		public string GetTerminalCapability() { return GetCardholderPresentCode(); }
		public string Gl() { return GetApplePayData(); }
		public string GM() { return GetApplePayDescriptor(); }
		public string Gq() { return GetConvenienceFee(); }
		public string GC() { return GetDynamicDescriptor(); } public int GC(string value) { return SetDynamicDescriptor(value); }
		public bool GK() { return GetAllowPartialAuths(); }
		/// <summary>Response value 11 (CAVV result) as the gateway returned it.</summary>
		public string Go() { return GetCavvResponse(); }
		public bool IsTaxExempt() { return taxInfo.GetTaxExempt() == 1; }

		// gateway-specific settings under their short names
		public string Gv() { return GetUserId(); }
		public string Ge() { return GetAuthNetCimProfileId(); }
		public string GW() { return GetAuthNetCimPaymentProfileId(); }
		public string Gy() { return GetAuthNetCimShippingAddressId(); }
		public bool nG() { return GetFdmsProcessGiftCard(); }
		public int nd() { return GetFdmsGiftCardTransactionType(); }
		public string nn() { return GetFdmsTransArmorToken(); } public int nn(string value) { return SetFdmsTransArmorToken(value); } public int nq(string value) { return SetFdmsTransArmorToken(value); }
		public string nq() { return GetHeartlandDeviceId(); }
		public string nh() { return GetFdmsKeyId(); }
		public string nA() { return GetHeartlandLicenseId(); }
		public string nv() { return GetHeartlandSiteId(); }
		public string no() { return GetHeartlandDeveloperId(); }
		public string nW() { return GetHeartlandVersionNumber(); }
		public string nX() { return GetHeartlandReversalAmount(); }
		public string ne() { return GetHeartlandTokenValue(); }
		public int nt() { return GetHeartlandTokenMapping(); }
		public int nC() { return GetHeartlandShipDay(); }
		public int nu() { return GetHeartlandShipMonth(); }
		public int nj() { return GetMerchantPartnersReaderType(); }
		public string nR() { return GetMerchantPartnersLast4Digits(); }
		public bool nb() { return GetGoEMerchantUseGatewayId(); }
		public string ns() { return GetGlobalIrisRefundPassword(); }
		public string sy() { return GetOrbitalTxRefIdx(); } public int sy(string value) { return SetOrbitalTxRefIdx(value); }
		public string sf() { return GetOrbitalTxRefIdx(); }
		public string st() { return GetOrbitalVoidAdjustedAmount(); }
		public string su() { return GetOrbitalCustomerProfileFromOrderInd(); }
		public string sv() { return GetOrbitalCustomerProfileOrderOverrideInd(); }
		public bool sA() { return GetOrbitalAuthReversal(); }
		public string se() { return GetPayDirectMerchantAmount(); }
		public string sW() { return GetPayDirectSettleMerchantCode(); }
		public string sq() { return GetPaymentWorkSuiteClientCode(); }
		public string np() { return GetPayFlowProToken(); } public int np(string value) { return SetPayFlowProToken(value); }
		public int sp(string value) { return SetSagePayToken(value); }
		public bool bh() { return GetSagePayUseAbort(); }
		public string bd() { return GetSagePayToken(); } public int bs(string value) { return SetSagePayToken(value); }
		public bool bl() { return GetSagePayStoreToken(); }
		public bool bM() { return GetSagePayRequestToken(); }
		public string bG() { return GetLitleCustomBillingAggregate(); }
		public string bn() { return terminalType; }
		// settings of the retail (card-present) builder
		private string debitKsn = "", debitPin = "", litleCardholderId = "";
		public string GetDebitKsn() { return debitKsn; } public int SetDebitKsn(string value) { debitKsn = value ?? ""; return 0; }
		public string GetDebitPin() { return debitPin; } public int SetDebitPin(string value) { debitPin = value ?? ""; return 0; }
		public string GetTerminalType() { return terminalType; } public int SetTerminalType(string value) { terminalType = value ?? ""; return 0; }
		public int SetTerminalCapability(string value) { return SetCardholderPresentCode(value); }
		public string GetLitleCardholderId() { return litleCardholderId; } public int SetLitleCardholderId(string value) { litleCardholderId = value ?? ""; return 0; }
		/// <summary>Records a response header (the retail engine's hook hands headers here).</summary>
		public int SendRequest(string name, string value) { return u(name, value); }
		public string GetRequestToken() { return GetCyberSourceAuthToken(); }
		public string GetSubscriptionId() { return GetCyberSourceProfileId(); }
		public bool UseEscaping() { return GetCyberSourceXmlEscape(); }
		public bool GetKeepTransactionOpen() { return GetBarclayKeepTransactionOpen(); }
		public string GetFinalFlag() { return GetDataCashAuthOnlyFinality(); }
		public string GetExtendedPolicy() { return GetDataCashExtendedPolicyAggregate(); }
		public string GetCardholderRegistered() { return dataCash3DSCardholderRegistered; }
		public string GetDataCash3DSCardholderRegistered() { return dataCash3DSCardholderRegistered; }
		public int SetDataCash3DSCardholderRegistered(string value) { dataCash3DSCardholderRegistered = value ?? ""; return 0; }
		public bool HasAmountUpdate() { return GetPayJunctionUpdateAmount(); }
		public bool UseXmlRpc() { return GetPayPointFreedomApi(); }
		/// <summary>Adds a header line to the next request (e.g. an Authorization header).</summary>
		public int hX(string value) { return hf(value); }

		/// <summary>Reads a Moneris name=value answer given to Config("MonerisParseNVPResponse=...") into the response.</summary>
		public int ParseMonerisNvpResponse(string response) {
			gatewayResponse.hI(response);
			return SendLevelThreeRequest(response);
		}

		/// <summary>Builders for the gateway codes without their own fragment (25/52, 49, 56, 63, 75, 76): the
		/// configured request fields and special fields go out as a form post; the answer is read as name=value pairs.</summary>
		private int PostConfiguredFields() {
			for (int index = 0; index < base.Buffer.Count(); index++) {
				string name = base.Buffer.Get(index);
				if (e(name, "NULL") == 0 || e(name, "FILLER") == 0) continue;
				string value = GetFieldValue(index);
				if (dt(value) > 0) t(name, value);
			}
			for (int index = 0; index < base.GetFieldCount(); index++) t(((PaymentGatewayBase)this).GetRequestKey(index), base.GetRequestValue(index));
			SubmitTransaction();
			return SendLevelThreeRequest(gatewayResponse.hW());
		}
		public int qs() { return PostConfiguredFields(); }
		public int qo() { return PostConfiguredFields(); }
		public int qG() { return PostConfiguredFields(); }
		public int qh() { return PostConfiguredFields(); }
		public int qq() { return PostConfiguredFields(); }
		public int qn() { return PostConfiguredFields(); }
	}
}
