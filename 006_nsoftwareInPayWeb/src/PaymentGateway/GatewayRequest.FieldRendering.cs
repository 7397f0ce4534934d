/*
 * Maps configuration names to gateway settings, and wraps the submit calls and the formatting
 * helpers that the request builders use. RenderField is a long chain of name checks. In each
 * branch one path returns the current value as text and the other stores the value carried by the
 * request. Names that match no branch go on to the base class. The four submit wrappers each set a
 * numeric transaction type before ProcessSubscription. The status-index setting accepts values
 * only while that type is 3, which SetVoidReference sets. The date, month and expiration-date
 * helpers read format strings from FormatValues by index.
 */
#pragma warning disable 1591
namespace PaymentGateway {
	using System;

	internal sealed partial class GatewayRequest: GatewayAdapter {
		/// <summary>
		/// Branches are tested in order, and the first matching name wins. On the read path a
		/// branch returns the value itself, or "True"/"False" for flags. On the write path it
		/// returns an empty string, so callers get no value back from a set.
		/// </summary>
		protected internal override string RenderField(PropertyRequest request) {
			if(request.p("CardholderPresentCode")) {
				if(request.X())
					return ClientId();
				ValidateCheckDigit(request.u());
				return "";
			}
			// cardPresent is a field of this class. IsValidRequest reads it as well, so setting
			// this value changes whether a request with that card state passes validation.
			if(request.p("CardPresent")) {
				if(request.X())
					return cardPresent ? "True" : "False";
				cardPresent = request.f();
				return "";
			}
			if(request.p("CardIssueNumber")) {
				if(request.X())
					return ClientSecret();
				SetClientSecret(request.u());
				return "";
			}
			if(request.p("CardStartMonth")) {
				if(request.X())
					return PartnerId();
				SetPartnerId(request.u());
				return "";
			}
			if(request.p("CardStartYear")) {
				if(request.X())
					return PartnerKey();
				SetPartnerKey(request.u());
				return "";
			}
			if(request.p("CardType")) {
				if(request.X())
					return GetFieldValue(8);
				cardData.c(request.t());
				return "";
			}
			if(request.p("CheckRoutingNumber")) {
				if(request.X())
					return SendReceipt() ? "True" : "False";
				SetSendReceipt(request.f());
				return "";
			}
			if(request.p("CompanyName")) {
				if(request.X())
					return StoreName();
				SetStoreName(request.u());
				return "";
			}
			if(request.p("ConvenienceFee")) {
				if(request.X())
					return SessionToken();
				SetSessionToken(request.u());
				return "";
			}
			if(request.p("CustomerPassword")) {
				if(request.X())
					return SessionKey();
				SetSessionKey(request.u());
				return "";
			}
			if(request.p("CustomerUsername")) {
				if(request.X())
					return DeviceId();
				SetDeviceId(request.u());
				return "";
			}
			if(request.p("DateFormat")) {
				if(request.X())
					return DateFormat();
				SetDateFormat(request.u());
				return "";
			}
			if(request.p("ECI")) {
				if(request.X())
					return CustomerId();
				SetCustomerId(request.u());
				return "";
			}
			if(request.p("LicenseDOB")) {
				if(request.X())
					return ReferenceId();
				SetReferenceId(request.u());
				return "";
			}
			if(request.p("LicenseNumber")) {
				if(request.X())
					return InvoiceNumber();
				SetInvoiceNumber(request.u());
				return "";
			}
			if(request.p("LicenseState")) {
				if(request.X())
					return OrderNumber();
				SetOrderNumber(request.u());
				return "";
			}
			if(request.p("MerchantCode")) {
				if(request.X())
					return Description();
				SetDescription(request.u());
				return "";
			}
			if(request.p("TaxId")) {
				if(request.X())
					return PurchaseOrder();
				SetPurchaseOrder(request.u());
				return "";
			}
			if(request.p("TerminalCapability")) {
				if(request.X())
					return Comments();
				SetComments(request.u());
				return "";
			}
			if(request.p("TerminalType")) {
				if(request.X())
					return Tax();
				SetTax(request.u());
				return "";
			}
			// The stored flag is the inverse of what this setting shows. A read returns "False"
			// while cardData.hy() is true, and a write passes the negated request value to
			// cardData.GM.
			if(request.p("ValidateCardNumber")) {
				if(request.X())
					return cardData.hy() ? "False" : "True";
				cardData.GM(!request.f());
				return "";
			}
			if(request.p("AuthNetCIMRequestType")) {
				if(request.X())
					return "" + AuthNetCimRequestType();
				SetAuthNetCimRequestType(request.t());
				return "";
			}
			if(request.p("AuthNetCIMPaymentProfileId")) {
				if(request.X())
					return "" + CustomField();
				SetCustomField(request.u());
				return "";
			}
			// This setting can only be read. A write falls through to the empty return and changes
			// nothing.
			if(request.p("AuthNetCIMPaymentProfileCount")) {
				if(request.X())
					return "" + DeliveryMethod();
				return "";
			}
			// After the index is stored, LoadPaymentProfile runs against the given response path.
			// Setting this value therefore also triggers a load, not just a stored number.
			if(request.p("AuthNetCIMPaymentProfileIndex")) {
				if(request.X())
					return "" + PaymentMode();
				SetPaymentMode(request.t());
				LoadPaymentProfile("/getCustomerProfileResponse/profile/paymentProfiles");
				return "";
			}
			if(request.p("AuthNetCIMShippingAddressId")) {
				if(request.X())
					return "" + CardholderName();
				SetCardholderName(request.u());
				return "";
			}
			// This setting is read-only like the payment-profile count: a write is accepted and
			// ignored.
			if(request.p("AuthNetCIMShippingAddressCount")) {
				if(request.X())
					return "" + RecurrenceType();
				return "";
			}
			// This works like the payment-profile index. The value is stored first, and then
			// LoadShippingAddress reads from the ship-to list path.
			if(request.p("AuthNetCIMShippingAddressIndex")) {
				if(request.X())
					return "" + RecurrenceInterval();
				SetRecurrenceInterval(request.t());
				LoadShippingAddress("/getCustomerProfileResponse/profile/shipToList");
				return "";
			}
			if(request.p("BeanstreamUsername")) {
				if(request.X())
					return "" + CardType();
				SetCardType(request.u());
				return "";
			}
			if(request.p("CyberSourceXMLEscape")) {
				if(request.X())
					return AllowPartialPayment() ? "True" : "False";
				SetAllowPartialPayment(request.f());
				return "";
			}
			if(request.p("EwayCustomerID")) {
				if(request.X())
					return "" + ExpirationDate();
				SetExpirationDate(request.u());
				return "";
			}
			if(request.p("EwayInitialDate")) {
				if(request.X())
					return "" + PoNumber();
				SetPoNumber(request.u());
				return "";
			}
			if(request.p("EwayTransactionType")) {
				if(request.X())
					return "" + EWayTransactionType();
				SetEWayTransactionType(request.t());
				return "";
			}
			if(request.p("FirstDataPayPointAgreedToTerms")) {
				if(request.X())
					return RequireCardVerification() ? "True" : "False";
				SetRequireCardVerification(request.f());
				return "";
			}
			if(request.p("FirstDataPayPointTransactionType")) {
				if(request.X())
					return "" + TrackingNumber();
				SetTrackingNumber(request.t());
				return "";
			}
			if(request.p("GoToBillingTransactionType")) {
				if(request.X())
					return "" + GoToBillingTransactionType();
				SetGoToBillingTransactionType(request.t());
				return "";
			}
			if(request.p("LitleCardholderID")) {
				if(request.X())
					return TaxAmount();
				SetTaxAmount(request.u());
				return "";
			}
			if(request.p("LitleSubscriptionAggregate")) {
				if(request.X())
					return ShipMethod();
				SetShipMethod(request.u());
				return "";
			}
			if(request.p("LitleTransactionType")) {
				if(request.X())
					return "" + LitleTransactionType();
				SetLitleTransactionType(request.t());
				return "";
			}
			if(request.p("LitleTrialFrequency")) {
				if(request.X())
					return FraudCheckId();
				SetFraudCheckId(request.u());
				return "";
			}
			if(request.p("MerchantPartnersLast4Digits")) {
				if(request.X())
					return AccountType();
				SetAccountType(request.u());
				return "";
			}
			if(request.p("MerchantPartnersReaderType")) {
				if(request.X())
					return "" + MerchantPartnersReaderType();
				SetMerchantPartnersReaderType(request.t());
				return "";
			}
			if(request.p("MyVirtualMerchantUserId")) {
				if(request.X())
					return RoutingNumber();
				SetRoutingNumber(request.u());
				return "";
			}
			if(request.p("NetBillingVersion")) {
				if(request.X())
					return BankAccountNumber();
				SetCheckNumber(request.u());
				return "";
			}
			if(request.p("OrbitalConnectionPassword")) {
				if(request.X())
					return CheckType();
				SetCheckAccountName(request.u());
				return "";
			}
			if(request.p("OrbitalConnectionUsername")) {
				if(request.X())
					return CheckNumber();
				SetTokenId(request.u());
				return "";
			}
			if(request.p("OrbitalCustomerProfileFromOrderInd")) {
				if(request.X())
					return CheckAccountName();
				np(request.u());
				return "";
			}
			if(request.p("OrbitalCustomerProfileOrderOverrideInd")) {
				if(request.X())
					return TokenId();
				SetAuthCode(request.u());
				return "";
			}
			if(request.p("PaymentWorkSuiteClientCode")) {
				if(request.X())
					return nR();
				SetMerchantCode(request.u());
				return "";
			}
			if(request.p("PaymentWorkSuiteLocationCode")) {
				if(request.X())
					return AuthCode();
				SetPaymentWorkSuiteTransactionType(request.u());
				return "";
			}
			if(request.p("PaymentWorkSuiteMerchantCode")) {
				if(request.X())
					return MerchantCode();
				SetLineItem(request.u());
				return "";
			}
			if(request.p("PaymentWorkSuiteTransactionType")) {
				if(request.X())
					return "" + PaymentWorkSuiteTransactionType();
				SetPayTraceTransactionType(request.t());
				return "";
			}
			if(request.p("PayTraceIntegratorID")) {
				if(request.X())
					return LineItem();
				SetInvoiceDescription(request.u());
				return "";
			}
			if(request.p("PayTraceTransactionType")) {
				if(request.X())
					return "" + PayTraceTransactionType();
				sd(request.t());
				return "";
			}
			if(request.p("PlanetPaymentFrequencyDate")) {
				if(request.X())
					return InvoiceDescription();
				sh(request.u());
				return "";
			}
			if(request.p("PlanetPaymentFrequencyDay")) {
				if(request.X())
					return Memo();
				SetMemo(request.u());
				return "";
			}
			if(request.p("PlanetPaymentFrequencyMonth")) {
				if(request.X())
					return QBMSTransactionType();
				SetQBMSTransactionType(request.u());
				return "";
			}
			if(request.p("QBMSTransactionType")) {
				if(request.X())
					return "" + TransactionTypeCode();
				SetTransactionTypeCode(request.t());
				return "";
			}
			// This setting has no read path. Whenever TransactionType() is not 3 it throws error
			// 593, whether the request is a read or a write. Otherwise the number is handed to
			// ParseStatusIndex.
			if(request.p("SkipJackStatusIndex")) {
				if(TransactionType() != 3)
					throw new EngineException(593,
								 "This config is only applicable after a GetStatus call.");
				ParseStatusIndex(request.t());
				return "";
			}
			// Any name not matched above is left to the base adapter, which keeps the shared
			// settings working.
			return base.RenderField(request);
		}
		/// <summary>
		/// requestPairs is created on first use and reused afterwards. A second call starts from an
		/// empty list rather than adding to earlier pairs. The return value comes directly from the
		/// base GetRequestKey for gatewayCode.
		/// </summary>
		public int ProcessRequest() {
			if(requestPairs == null)
				requestPairs = new BundleList();
			else
				requestPairs.Clear();
			return base.GetRequestKey(gatewayCode);
		}
		/// <summary>
		/// This wrapper and the ones below share a pattern. Each sets a transaction type code (2
		/// here, 0, 3 and 1 below), stores the value through SetApiLogin where one is given, and
		/// then runs ProcessSubscription. Each returns 0 whatever the outcome.
		/// </summary>
		public int SetInvoiceNumber2(string value) {
			int result = 0;
			SetTransactionType(2);
			SetApiLogin(value);
			ProcessSubscription();
			return result;
		}
		/// <summary>
		/// Only type 0 is set here. SetApiLogin is not called, so the previously stored value is
		/// used.
		/// </summary>
		public int SubmitCapture() {
			int result = 0;
			SetTransactionType(0);
			ProcessSubscription();
			return result;
		}
		/// <summary>
		/// Type 3 is the state that the status-index setting in RenderField requires before it
		/// accepts a value.
		/// </summary>
		public int SetVoidReference(string value) {
			int result = 0;
			SetTransactionType(3);
			SetApiLogin(value);
			ProcessSubscription();
			return result;
		}
		public int SetAuthorizationCode(string value) {
			int result = 0;
			SetTransactionType(1);
			SetApiLogin(value);
			ProcessSubscription();
			return result;
		}
		/// <summary>
		/// The type is used as an index into Operations. When e() of that entry against "NULL"
		/// yields 0, error 593 is thrown with the built message. Otherwise the method returns
		/// without effect.
		/// </summary>
		protected internal void ValidateTransactionType(int type) {
			TextBuilder message = new TextBuilder();
			message.Set("Invalid transaction type for this gateway.");
			if(e(Operations.Get(type), "NULL") == 0)
				throw new EngineException(593, message.q());
		}
		/// <summary>
		/// This returns false in two cases: when IsAmountInvalid holds, or when cardData.hR() is
		/// true while cardPresent is false. Every other case returns true.
		/// </summary>
		private bool IsValidRequest() {
			if(!(IsAmountInvalid() || (cardData.hR() && !cardPresent)))
				return true;
			else
				return false;
		}
		/// <summary>
		/// This is true only when dt gives zero for both cardData.hW() and cardData.he() and a
		/// positive value for the bank account label.
		/// </summary>
		private bool IsAmountInvalid() {
			if(dt(cardData.hW()) == 0 && dt(cardData.he()) == 0 && dt(bankAccount.GetLabel()) > 0)
				return true;
			else
				return false;
		}
		/// <summary>
		/// The month is 1-based. For example, 3 gives "March", while 0, 13 and negative numbers all
		/// give an empty string.
		/// </summary>
		private string GetMonthName(int month) {
			switch(month) {
			case 0:
				return "";
			case 1:
				return "January";
			case 2:
				return "February";
			case 3:
				return "March";
			case 4:
				return "April";
			case 5:
				return "May";
			case 6:
				return "June";
			case 7:
				return "July";
			case 8:
				return "August";
			case 9:
				return "September";
			case 10:
				return "October";
			case 11:
				return "November";
			case 12:
				return "December";
			default:
				return "";
			}
		}
		/// <summary>
		/// The true and false spellings come from FormatValues entry 2 and fall back to
		/// "True/False".
		/// </summary>
		private string FormatLevel2Flags(bool flag) {
			TextBuilder values = new TextBuilder();
			int separator;
			if(e(FormatValues.Get(2), "NULL") == 0) {
				values.Set("True/False");
			} else {
				values.Set(FormatValues.Get(2));
			}
			// The text must contain a slash, or error 508 is thrown. With the default, the slash
			// is at index 4. A true flag keeps the part before it ("True"), and a false flag keeps
			// the part after index 5 ("False").
			separator = values.IndexOf("/");
			if(separator < 0) {
				throw new EngineException(508, "Invalid True/False values specified for Level2 data.");
			}
			if(flag) {
				values.Crop(0, separator);
			} else {
				values.RemoveStart(separator + 1);
			}
			return values.q();
		}
		/// <summary>
		/// fieldId 2 selects the month field and 3 the year field; any other id throws 508. The
		/// pattern is FormatValues entry 3, upper-cased, and walked one character at a time. Runs
		/// of M and Y are replaced by field values, and all other characters are copied as they
		/// are.
		/// </summary>
		private string FormatExpirationDate(int fieldId) {
			TextBuilder result, format;
			int index;
			if(fieldId != 2 && fieldId != 3) {
				throw new EngineException(508, "Invalid FieldID specified for formatting the Expiration Date.");
			}
			result = new TextBuilder();
			format = new TextBuilder();
			format.Set(FormatValues.Get(3));
			format.ToUpper();
			// If month output is requested but the pattern has no M, field 2 is placed in the
			// result first, before the pattern loop runs.
			if(fieldId == 2 && format.IndexOf("M") < 0) {
				result.Set(GetFieldValue(2));
				format.X();
			} else if(fieldId == 3 && format.IndexOf("M") >= 0) {
				while(format.IndexOf('M') >= 0)
					format.RemoveStart(1);
			}
			for(index = 0; index < format.Length(); index++) {
				if(format.CharAt(index) == 'M') {
					index++;
					// A lone M is an error only for fieldId 2. A third M in a row selects the
					// month name, taken from GetMonthName of field 2 passed through de, instead of
					// the raw value.
					if(format.CharAt(index) != 'M' && fieldId == 2) {
						throw new EngineException(508, "Invalid Expiration Date Format specified.");
					}
					if(format.CharAt(index + 1) == 'M')
						result.e(GetMonthName(de(GetFieldValue(2))));
					else
						result.e(GetFieldValue(2));
					// When e() of RequestFields entry 3 against "NULL" is nonzero, the index jumps
					// to the end. The rest of the pattern after the month is then not written.
					if(e(RequestFields.Get(3), "NULL") != 0)
						index = format.Length();
				} else if(format.CharAt(index) == 'Y') {
					index++;
					if(format.CharAt(index) != 'Y') {
						throw new EngineException(508, "Invalid Expiration Date Format specified.");
					}
					// A run of four Y characters puts "20" before the year field. For example,
					// "MM/YYYY" with year "27" ends in "2027". If dt of the year value is zero,
					// the whole result becomes empty.
					if(index + 1 < format.Length() && format.CharAt(index + 1) == 'Y') {
						index += 2;
						if(!(index <= format.Length() && format.CharAt(index) == 'Y')) {
							throw new EngineException(508, "Invalid Expiration Date Format specified.");
						}
						result.e("20");
						if(dt(GetFieldValue(3)) == 0)
							return "";
					}
					result.e(GetFieldValue(3));
				} else {
					result.AppendChar(format.CharAt(index));
				}
			}
			return result.q();
		}
		/// <summary>
		/// The value comes back unchanged when no request date format is configured in FormatValues
		/// entry 6, or when dt of the value is zero. Otherwise it is parsed with DateFormat() and
		/// rewritten in the entry 6 format.
		/// </summary>
		private string ConvertDateForRequest(string value) {
			if(e(FormatValues.Get(6), "NULL") == 0 || dt(value) == 0)
				return value;
			else {
				try {
					outputBuffer.X();
					DateConverter converter = new DateConverter();
					converter.lq(value, DateFormat());
					converter.lo(outputBuffer, FormatValues.Get(6));
				} catch(Exception) {
					throw new EngineException(676, "The date specified could not be converted.  Please verify the format is correct based on the DateFormat configuration setting.");
				}
				return outputBuffer.q();
			}
		}
		/// <summary>
		/// This is the reverse of ConvertDateForRequest: it parses with the FormatValues entry 6
		/// format and writes in DateFormat(). Both methods write into the shared outputBuffer
		/// field.
		/// </summary>
		private string ConvertDateFromResponse(string value) {
			if(e(FormatValues.Get(6), "NULL") == 0 || dt(value) == 0)
				return value;
			else {
				try {
					outputBuffer.X();
					DateConverter converter = new DateConverter();
					converter.lq(value, FormatValues.Get(6));
					converter.lo(outputBuffer, DateFormat());
				} catch(Exception) {
					throw new EngineException(676, "The date in the response could not be converted.");
				}
				return outputBuffer.q();
			}
		}
		/// <summary>
		/// This is a plain index lookup into RequestFields.
		/// </summary>
		protected internal string GetConfigValue(int index) {
			return RequestFields.Get(index);
		}
	}
}
#pragma warning restore 1591
