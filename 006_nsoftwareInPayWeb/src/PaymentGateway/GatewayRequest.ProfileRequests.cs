/*
 * Builds and sends customer-profile, stored-card and recurring-billing requests in several wire
 * formats. The formats are an XML trans_catalog document, a Request/Profile XML document, a
 * name=value body, a URL-encoded form body, a SOAP envelope, and a parameter list of name~value|
 * pairs. Each sender takes element or parameter names from GetConfigValue(n) and values from
 * GetFieldValue(n), plus any extra request keys, then passes the bytes to hG, calls SubmitRequest
 * and passes response.he() on. When TransactionType() is 3, most senders also read an expiration
 * value or shipping address back into fields 29 and 30 or into shippingAddress. The Write* helpers
 * nest SOAP elements, and WriteNameValuePair serves the ~| list; all share cardData, customer,
 * requestKeys, requestValues and response.
 */
namespace PaymentGateway 
{
	using PaymentGateway;
	using System;
	internal sealed partial class GatewayRequest : GatewayAdapter
	{
		/// <summary>
		/// Builds a trans_catalog XML request, submits it and, when TransactionType() is 3, reads
		/// the decrypted expiration back into fields 29 and 30; it always returns 0, and failures
		/// surface as exceptions.
		/// </summary>
		private int BuildTransactionCatalogRequest()
		{
			int result = 0;
			TextBuilder request = new TextBuilder();
			request.e("<?xml version=\"1.0\"?>");
			request.e("<interface_driver>");
			request.e("<trans_catalog>");
			request.e("<transaction ");
			// When IsAmountInvalid() is true the transaction is named "ach"; otherwise it is named
			// "creditcard".
			bool flag = !this.IsAmountInvalid();
			if (!flag) request.e("name=\"ach\">"); else request.e("name=\"creditcard\">");
			request.e("<inputs>");
			// TransactionType() 2 or 3 writes only fields 54, 0, 1 and 60 plus last4digits; every
			// other type writes the full field loop and the card-entry details below.
			flag = this.TransactionType() != 2 && !(this.TransactionType() == 3);
			if (!flag)
			{
				XmlFieldWriter.p(request, this.GetConfigValue(54), this.GetFieldValue(54));
				XmlFieldWriter.p(request, this.GetConfigValue(0), this.GetFieldValue(0));
				XmlFieldWriter.p(request, this.GetConfigValue(1), this.GetFieldValue(1));
				XmlFieldWriter.p(request, this.GetConfigValue(60), this.GetFieldValue(60));
				XmlFieldWriter.p(request, "last4digits", this.AccountType());
			}
			else
			{
				int index;
				// Walks every configured request field by index; field 24 is never written in this
				// loop.
				for (index = 0; index < base.RequestFields.Count(); index++)
				{
					if (index == 24)
					{
					}
					else
					{
						// Field 63 is always written through XmlFieldWriter.X, but it carries its
						// value only when IsAmountInvalid() is true and an empty value otherwise.
						if (index == 63)
						{
							XmlFieldWriter.X(request, this.GetConfigValue(index), this.IsAmountInvalid() ? this.GetFieldValue(index) : "", false);
						}
						else if (this.e(this.GetConfigValue(index), "NULL") != 0 && this.e(this.GetConfigValue(index), "FILLER") != 0)
						{
							// Other indices are written only when both this.e checks of the config
							// name, against "NULL" and against "FILLER", are nonzero.
							XmlFieldWriter.X(request, this.GetConfigValue(index), this.GetFieldValue(index), false);
						}
					}
				}
				// Swiped and chip entries carry their track data URL-encoded; keyed entries send
				// no swipe element.
				if (cardData.IsSwipedEntry() || cardData.IsChipEntry())
				{
					TextBuilder swipeData = new TextBuilder();
					swipeData.AppendUrlEncoded(cardData.GetTrackData());
					// When HasTrackData() is true the data goes out as encryptedswipedata together
					// with a reader type; otherwise it goes out as plain swipedata.
					if (cardData.HasTrackData())
					{
						XmlFieldWriter.p(request, "encryptedswipedata", swipeData.q());
						XmlFieldWriter.j(request, "encryptedreadertype", this.MerchantPartnersReaderType());
					}
					else
					{
						XmlFieldWriter.p(request, "swipedata", swipeData.q());
					}
				}
				// The cardpresent flag is set for an explicit cardPresent request and also for any
				// swiped or chip entry.
				if (cardPresent || cardData.IsSwipedEntry() || cardData.IsChipEntry())
				{
					XmlFieldWriter.p(request, "cardpresent", "1");
				}
				// cardpresentreader is sent for every entry data source except 4.
				if (((CardEntry)cardData).GetEntryDataSource() != 4)
				{
					XmlFieldWriter.p(request, "cardpresentreader", "1");
				}
				// Type 1 sends last4digits from AccountType(); every other type in this branch
				// sends profileactiontype and recur_create instead.
				if (this.TransactionType() == 1)
				{
					XmlFieldWriter.p(request, "last4digits", this.AccountType());
				}
				else
				{
					XmlFieldWriter.p(request, "profileactiontype", base.FindRequestValue("profileactiontype"));
					XmlFieldWriter.p(request, "recur_create", this.FormatLevel2Flags(true));
				}
			}
			int i;
			// Copies each extra request key into the inputs, except keys where this.e against
			// "profileactiontype" yields 0; that name is already written explicitly in the
			// non-type-1 branch.
			for (i = 0; i < base.GetFieldCount(); i++)
			{
				if (this.e(((PaymentGatewayBase)this).GetRequestKey(i), "profileactiontype") != 0)
				{
					XmlFieldWriter.p(request, ((PaymentGatewayBase)this).GetRequestKey(i), this.GetRequestValue(i));
				}
			}
			request.e("</inputs>");
			request.e("</transaction>");
			request.e("</trans_catalog>");
			request.e("</interface_driver>");
			// The closing tags must be in place before the bytes are taken, since GetBytes
			// captures the document as it stands at this point.
			this.hG(request.GetBytes());
			this.SubmitRequest();
			this.AppendWithSlash(response.he());
			// Only a type-3 request reads the expiration back from the outputs.
			if (!(this.TransactionType() == 3))
			{
			}
			else
			{
				try
				{
					TextBuilder expiration = new TextBuilder();
					// SliceFrom(3) is taken before Crop(0, 2) because the crop shortens the
					// builder; field 30 gets the text from offset 3 and field 29 the first two
					// characters. An EngineException while reading leaves both fields unchanged.
					expiration.Set(this.GetResponseValue("/interface_driver/trans_catalog/transaction/outputs/expdate_decrypt"));
					this.OnFieldParsed(30, expiration.SliceFrom(3));
					expiration.Crop(0, 2);
					this.OnFieldParsed(29, expiration.q());
				}
				catch (EngineException)
				{
				}
			}
			return result;
		}
		/// <summary>
		/// Builds a Request/Profile XML document, sends it with its own MIME-style headers and, for
		/// type 3, copies a four-character CCExpireDate back into fields 29 and 30; it returns 0 or
		/// throws.
		/// </summary>
		private int BuildProfileRequest()
		{
			int result = 0;
			TextBuilder request = new TextBuilder();
			request.e("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
			request.e("<Request>");
			request.e("<Profile>");
			// The connection username is taken from bankAccountNumber and the password from
			// passwordBuilder; both go through XmlFieldWriter.X with true, like fields 1 and 0.
			XmlFieldWriter.X(request, "OrbitalConnectionUsername", this.bankAccountNumber.q(), true);
			XmlFieldWriter.X(request, "OrbitalConnectionPassword", this.passwordBuilder.q(), true);
			XmlFieldWriter.X(request, this.GetConfigValue(1), this.GetFieldValue(1), true);
			XmlFieldWriter.X(request, this.GetConfigValue(0), this.GetFieldValue(0), true);
			XmlFieldWriter.p(request, this.GetConfigValue(25), this.GetFieldValue(25));
			// Field 24 carries its value only on a type-0 request; every other type passes an
			// empty value under the same name.
			XmlFieldWriter.p(request, this.GetConfigValue(24), this.TransactionType() == 0 ? this.GetFieldValue(24) : "");
			XmlFieldWriter.p(request, this.GetConfigValue(60), this.GetFieldValue(60));
			XmlFieldWriter.p(request, this.GetConfigValue(27), this.GetFieldValue(27));
			XmlFieldWriter.p(request, this.GetConfigValue(28), this.GetFieldValue(28));
			XmlFieldWriter.p(request, this.GetConfigValue(29), this.GetFieldValue(29));
			XmlFieldWriter.p(request, this.GetConfigValue(30), this.GetFieldValue(30));
			XmlFieldWriter.p(request, this.GetConfigValue(31), this.GetFieldValue(31));
			XmlFieldWriter.p(request, this.GetConfigValue(33), this.GetFieldValue(33));
			XmlFieldWriter.p(request, this.GetConfigValue(34), this.GetFieldValue(34));
			XmlFieldWriter.p(request, this.GetConfigValue(32), this.GetFieldValue(32));
			XmlFieldWriter.p(request, this.GetConfigValue(54), this.GetFieldValue(54));
			XmlFieldWriter.p(request, "CustomerProfileOrderOverrideInd", this.TokenId());
			XmlFieldWriter.p(request, "CustomerProfileFromOrderInd", this.CheckAccountName());
			XmlFieldWriter.p(request, this.GetConfigValue(58), this.GetFieldValue(58));
			XmlFieldWriter.p(request, this.GetConfigValue(46), this.GetFieldValue(46));
			// "EC" replaces the caller's CustomerAccountType only when IsAmountInvalid() is true
			// and this.e of the supplied value against "CC" is 0; in every other case the supplied
			// value is passed through unchanged.
			bool flag = !this.IsAmountInvalid() || this.e(base.FindRequestValue("CustomerAccountType"), "CC") != 0;
			if (!flag)
			{
				XmlFieldWriter.p(request, "CustomerAccountType", "EC");
			}
			else
			{
				XmlFieldWriter.p(request, "CustomerAccountType", base.FindRequestValue("CustomerAccountType"));
			}
			XmlFieldWriter.p(request, "Status", base.FindRequestValue("Status"));
			// The bank-account branch writes field 14, an ECPAccountType code, field 13 and
			// ECPBankPmtDlv; the card branch writes the card fields and the expiration.
			flag = !this.IsAmountInvalid();
			if (!flag)
			{
				XmlFieldWriter.X(request, this.GetConfigValue(14), this.GetFieldValue(14), true);
				// Account class 0 maps account type 1 to "S" and any other type to "C"; a nonzero
				// class accepts only type 0, which maps to "X", and any other type throws error
				// 593.
				flag = !(bankAccount.GetAccountClass() == 0);
				if (!flag)
				{
					flag = !(bankAccount.GetAccountType() == 1);
					if (!flag)
					{
						XmlFieldWriter.p(request, "ECPAccountType", "S");
					}
					else
					{
						XmlFieldWriter.p(request, "ECPAccountType", "C");
					}
				}
				else
				{
					flag = !(bankAccount.GetAccountType() == 0);
					if (!flag)
					{
						XmlFieldWriter.p(request, "ECPAccountType", "X");
					}
					else throw new EngineException(593, "Business Savings accounts are not supported by this gateway.");
				}
				XmlFieldWriter.X(request, this.GetConfigValue(13), this.GetFieldValue(13), true);
				XmlFieldWriter.X(request, "ECPBankPmtDlv", base.FindRequestValue("ECPBankPmtDlv"), true);
			}
			else
			{
				// On a type-3 request, field 4 is left out when this.dt of GetNameOnCard() is
				// nonzero; in every other case it is written.
				flag = this.TransactionType() == 3 && this.dt(this.GetNameOnCard()) != 0;
				if (!flag)
				{
					XmlFieldWriter.p(request, this.GetConfigValue(4), this.GetFieldValue(4));
				}
				// The expiration has three outcomes: "0000" when this.dt of
				// FormatExpirationDate(2) is 0, no element when this.e against "0100" yields 0,
				// and the formatted value otherwise.
				flag = !(this.dt(this.FormatExpirationDate(2)) == 0);
				if (!flag)
				{
					XmlFieldWriter.p(request, this.GetConfigValue(2), "0000");
				}
				else
				{
					flag = this.e(this.FormatExpirationDate(2), "0100") == 0;
					if (!flag)
					{
						XmlFieldWriter.p(request, this.GetConfigValue(2), this.FormatExpirationDate(2));
					}
				}
			}
			XmlFieldWriter.p(request, "MBType", base.FindRequestValue("MBType"));
			XmlFieldWriter.p(request, "MBOrderIdGenerationMethod", base.FindRequestValue("MBOrderIdGenerationMethod"));
			XmlFieldWriter.p(request, this.GetConfigValue(50), this.GetFieldValue(50));
			XmlFieldWriter.p(request, this.GetConfigValue(51), this.GetFieldValue(51));
			XmlFieldWriter.p(request, "MBRecurringNoEndDateFlag", base.FindRequestValue("MBRecurringNoEndDateFlag"));
			// Field 49 depends on the sign of card.GetFirst(): a negative value sends "~" through
			// XmlFieldWriter.X, a positive value sends the field value, and 0 omits the element.
			flag = card.GetFirst() >= 0;
			if (!flag)
			{
				XmlFieldWriter.X(request, this.GetConfigValue(49), "~", true);
			}
			else
			{
				flag = card.GetFirst() <= 0;
				if (!flag)
				{
					XmlFieldWriter.p(request, this.GetConfigValue(49), this.GetFieldValue(49));
				}
			}
			XmlFieldWriter.p(request, this.GetConfigValue(48), this.GetFieldValue(48));
			int index;
			// Copies the remaining request keys, skipping any key for which this.e against one of
			// the six names written explicitly above yields 0, so those names are not written a
			// second time.
			for (index = 0; index < requestKeys.Count(); index++)
			{
				flag = !(this.e(requestKeys.Get(index), "CustomerAccountType") != 0 && this.e(requestKeys.Get(index), "MBOrderIdGenerationMethod") != 0 && this.e(requestKeys.Get(index), "ECPBankPmtDlv") != 0 && this.e(requestKeys.Get(index), "Status") != 0 && this.e(requestKeys.Get(index), "MBType") != 0) || this.e(requestKeys.Get(index), "MBRecurringNoEndDateFlag") == 0;
				if (!flag)
				{
					XmlFieldWriter.p(request, ((PaymentGatewayBase)this).GetRequestKey(index), this.GetRequestValue(index));
				}
			}
			request.e("</Profile>");
			request.e("</Request>");
			// The header lines are joined with CRLF, and the last one has no terminator of its
			// own.
			TextBuilder headers = new TextBuilder();
			headers.e("Content-Transfer-Encoding: text\r\n");
			headers.e("MIME-Version: 1.0\r\n");
			headers.e("Request-Number: 1\r\n");
			headers.e("Document-Type: Request\r\n");
			headers.e("Interface-Version: IBiz E-Payment Integrator V6");
			this.hf(headers.q());
			// The content type is set through hn, and the body bytes go to hG only after both the
			// headers and the content type are set.
			this.hn("application/PTI60");
			this.hG(request.GetBytes());
			// On failure the raw response is still passed to AppendWithSlash before the exception
			// is rethrown, so it is available to the caller.
			try
			{
				this.SubmitRequest();
			}
			catch (EngineException ex)
			{
				this.AppendWithSlash(response.he());
				throw ex;
			}
			this.AppendWithSlash(response.he());
			if (!(this.TransactionType() == 3))
			{
			}
			else
			{
				TextBuilder expiration = new TextBuilder();
				expiration.Set(this.GetResponseValue("/Response/ProfileResp/CCExpireDate"));
				// Only a four-character CCExpireDate is split: for "1234", field 30 gets "34" and
				// field 29 gets "12". Any other length leaves both fields unchanged.
				if (!(expiration.Length() == 4))
				{
				}
				else
				{
					this.OnFieldParsed(30, expiration.SliceFrom(2));
					expiration.Crop(0, 2);
					this.OnFieldParsed(29, expiration.q());
				}
			}
			return result;
		}
		/// <summary>
		/// Sends the request as a name=value body with client headers, adds swipe data and USER
		/// when they are needed, and then merges AVSZIP into the response and reads EXPDATE on type
		/// 3.
		/// </summary>
		private int SendNameValueRequest()
		{
			int result = 0;
			TextBuilder headers = new TextBuilder();
			TextBuilder buffer = new TextBuilder();
			this.hn("text/namevalue");
			headers.Set("X-VPS-VIT-CLIENT-CERTIFICATION-ID: CLIENT_CERTIFICATION_ID\n");
			headers.e("X-VPS-CLIENT-TIMEOUT: ");
			// The client timeout header carries the number returned by lv() from ITimeoutSettings.
			headers.AppendNumber(((ITimeoutSettings)this).lv());
			headers.e("\n");
			headers.e("X-VPS-VIT-Integration-Product: InPay\n");
			headers.e("X-VPS-VIT-Integration-Version: 6.0");
			// The request-id header is added only when this.dt of GetHashSecret() is positive, and
			// it carries the GetHashSecret() value.
			bool flag = this.dt(this.GetHashSecret()) <= 0;
			if (!flag)
			{
				headers.e("\nX-VPS-REQUEST-ID: ");
				headers.e(this.GetHashSecret());
			}
			this.hf(headers.q());
			flag = !(this.TransactionType() == 2);
			if (!flag)
			{
				cardData.GetExpirationMonth();
			}
			// TRXTYPE is fixed to "R" before ApplyFieldValues(false) adds the configured fields.
			this.t("TRXTYPE", "R");
			this.ApplyFieldValues(false);
			// Swiped and chip entries add a pair whose name is "SWIPE[" + this.dt of the track
			// data + "]" and whose value is the track data itself.
			flag = cardData.IsKeyedEntry();
			if (!flag)
			{
				buffer.X();
				buffer.Set("SWIPE[");
				buffer.AppendNumber(this.dt(cardData.GetTrackData()));
				buffer.e("]");
				this.t(buffer.q(), cardData.GetTrackData());
			}
			// USER is added from GetAuthorisationCode() only when the caller has not already
			// supplied a USER key.
			flag = requestKeys.IndexOf("USER") >= 0;
			if (!flag)
			{
				this.t("USER", base.GetAuthorisationCode());
			}
			// Joins the dX() pairs returned by dj(i) as name=value, with "&" only between pairs:
			// pairs A/1 and B/2 give "A=1&B=2", with no trailing separator.
			RecordBuffer encoder = new RecordBuffer();
			int i;
			for (i = 0; i < this.dX(); i++)
			{
				NameValuePair pair = this.dj(i);
				encoder.Append(pair.GetName());
				encoder.Append("=");
				encoder.Append(pair.GetValue());
				flag = i >= this.dX() - 1;
				if (!flag)
				{
					encoder.Append("&");
				}
			}
			this.dZ(0);
			this.hG(encoder.GetBytes());
			this.SubmitRequest();
			this.AppendValue(response.he());
			// The AVSZIP response value is appended to response.hv() and the combined text is
			// stored back through response.hy.
			buffer.X();
			buffer.Set(response.hv());
			buffer.e(this.GetResponseValue("AVSZIP"));
			response.hy(buffer.q());
			// On type 3 the EXPDATE response is split by offset, as in the profile request: "1234"
			// gives "34" to field 30 and "12" to field 29.
			flag = !(this.TransactionType() == 3);
			if (!flag)
			{
				buffer.X();
				buffer.e(this.GetResponseValue("EXPDATE"));
				this.OnFieldParsed(30, buffer.SliceFrom(2));
				buffer.Crop(0, 2);
				this.OnFieldParsed(29, buffer.q());
			}
			return result;
		}
		/// <summary>
		/// Sends the request as a URL-encoded form body ended by "endofdata&amp;", adjusting the
		/// pg_avs_method entry and field 54 to the request kind first; it returns 0 or throws.
		/// </summary>
		private int SendFormRequest()
		{
			int result = 0;
			bool flag = !(this.TransactionType() == 2);
			if (!flag)
			{
				cardData.GetExpirationMonth();
				customer.Reset();
				this.FindRequestValue("");
				this.FindCurrencyCode("");
			}
			// The AVS adjustment runs for types 1 and 2 and for any request where
			// IsAmountInvalid() is true; other requests keep pg_avs_method as supplied.
			flag = this.TransactionType() != 1 && this.TransactionType() != 2 && !this.IsAmountInvalid();
			if (!flag)
			{
				int avsIndex = requestKeys.IndexOf("pg_avs_method");
				flag = avsIndex < 0;
				if (!flag)
				{
					flag = !this.IsAmountInvalid();
					if (!flag)
					{
						// For a non-bank request, a value where this.e against "11111" yields 0
						// becomes "00000".
						flag = !(this.e(requestValues.Get(avsIndex), "11111") == 0);
						if (!flag)
						{
							requestValues.SetAt(avsIndex, "00000");
						}
					}
					else
					{
						// For a bank request both the key and its value are set to empty strings
						// at the same index, so the two lists stay aligned.
						requestKeys.SetAt(avsIndex, "");
						requestValues.SetAt(avsIndex, "");
					}
				}
			}
			// Type 2 sends only fields 0, 1, 54 and 60; every other type applies all field values
			// instead.
			flag = !(this.TransactionType() == 2);
			if (!flag)
			{
				this.t(this.GetConfigValue(0), this.GetFieldValue(0));
				this.t(this.GetConfigValue(1), this.GetFieldValue(1));
				this.t(this.GetConfigValue(54), this.GetFieldValue(54));
				this.t(this.GetConfigValue(60), this.GetFieldValue(60));
			}
			else
			{
				this.ApplyFieldValues(false);
				// On type 0, field 54 is overwritten with "20" when IsAmountInvalid() is true and
				// with "10" otherwise.
				flag = !(this.TransactionType() == 0);
				if (!flag)
				{
					flag = !this.IsAmountInvalid();
					if (!flag)
					{
						this.t(this.GetConfigValue(54), "20");
					}
					else
					{
						this.t(this.GetConfigValue(54), "10");
					}
				}
			}
			// Every name and value is URL-encoded and followed by "&": a single pair a/b gives
			// "a=b&endofdata&".
			TextBuilder body = new TextBuilder();
			int i;
			for (i = 0; i < this.dX(); i++)
			{
				NameValuePair pair = this.dj(i);
				body.AppendUrlEncoded(pair.GetName());
				body.AppendChar('=');
				body.AppendUrlEncoded(pair.GetValue());
				body.AppendChar('&');
			}
			body.e("endofdata&");
			this.hG(body.GetBytes());
			this.SubmitRequest();
			this.AppendValue(response.he());
			response.CopyTo();
			return result;
		}
		/// <summary>
		/// Builds and sends a SOAP envelope. The SOAP mode selector
		/// PaymentWorkSuiteTransactionType() chooses customer operations (value 1) or stored-card
		/// operations (any other value), and TransactionType() chooses the operation within each.
		/// For type 3 it also parses the returned Customer or CreditCard fields and the shipping
		/// address.
		/// </summary>
		protected internal int SendSoapRequest()
		{
			int result = 0;
			TextBuilder envelope = new TextBuilder();
			TextBuilder soapAction = new TextBuilder();
			TextBuilder methodName = new TextBuilder();
			envelope.e("<?xml version=\"1.0\"?>\r\n");
			envelope.e("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n");
			envelope.e("<soap:Body>\r\n");
			bool flag = !(this.PaymentWorkSuiteTransactionType() == 1);
			if (!flag)
			{
				// 0 creates, 1 updates, 2 deletes, and 3 or any other value reads the customer.
				// Update, delete and read first set the customer id from field 60.
				switch (this.TransactionType())
				{
					case 0:
					{
						methodName.Set("CreateCustomer");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/CreateCustomer");
						// WriteClientCredentials opens the operation element that is named by
						// methodName, so each case must set methodName before calling it; the
						// matching close tag is written after the switch.
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<createCustomerParams>\r\n");
						this.WriteCustomerElement(envelope);
						this.WriteLocationElement(envelope);
						envelope.e("</createCustomerParams>\r\n");
						break;
					}

					case 1:
					{
						methodName.Set("UpdateCustomer");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/UpdateCustomer");
						customer.SetId(this.GetFieldValue(60));
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<updateCustomerParams>\r\n");
						this.WriteCustomerElement(envelope);
						this.WriteLocationElement(envelope);
						envelope.e("</updateCustomerParams>\r\n");
						break;
					}

					case 2:
					{
						methodName.Set("DeleteCustomer");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/DeleteCustomer");
						customer.SetId(this.GetFieldValue(60));
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<deleteCustomerParams>\r\n");
						this.WriteCustomerIdentifier(envelope);
						envelope.e("</deleteCustomerParams>\r\n");
						break;
					}

					default:
					// An unknown type falls through to the read case and is sent as GetCustomer.
					case 3:
					{
						methodName.Set("GetCustomer");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/GetCustomer");
						customer.SetId(this.GetFieldValue(60));
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<getCustomerParams>\r\n");
						this.WriteCustomerIdentifier(envelope);
						envelope.e("</getCustomerParams>\r\n");
						break;
					}
				}
			}
			else
			{
				// The stored-card operations use the same type mapping: 0 adds, 1 updates, 2
				// deletes, and 3 or any other value reads; the card is identified by field 60 as
				// Token.
				switch (this.TransactionType())
				{
					case 0:
					{
						methodName.Set("AddStoredCreditCard");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/AddStoredCreditCard");
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<addStoredCardParams>\r\n");
						this.WriteCreditCardElement(envelope);
						this.WriteCustomerIdentifier(envelope);
						envelope.e("</addStoredCardParams>\r\n");
						break;
					}

					case 1:
					{
						methodName.Set("UpdateStoredCreditCard");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/UpdateStoredCreditCard");
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<updateStoredCardParams>\r\n");
						this.WriteCreditCardElement(envelope);
						this.WriteCustomerIdentifier(envelope);
						envelope.e("</updateStoredCardParams>\r\n");
						break;
					}

					case 2:
					{
						methodName.Set("DeleteStoredCreditCard");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/DeleteStoredCreditCard");
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<deleteStoredCardParams>\r\n");
						this.WriteCustomerIdentifier(envelope);
						this.WriteXmlElement(envelope, "Token", this.GetFieldValue(60), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Parameters.CreditCardManagement");
						envelope.e("</deleteStoredCardParams>\r\n");
						break;
					}

					default:
					case 3:
					{
						methodName.Set("GetStoredCreditCard");
						soapAction.Set("http://3DSI.org/WebServices/CreditCardManagement/ICreditCardManagement/GetStoredCreditCard");
						this.WriteClientCredentials(envelope, methodName.q());
						envelope.e("<getStoredCreditCardParams>\r\n");
						this.WriteCustomerIdentifier(envelope);
						this.WriteXmlElement(envelope, "RetrieveCardNumber", base.FindRequestValue("RetrieveCardNumber"), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Parameters.CreditCardManagement");
						this.WriteXmlElement(envelope, "Token", this.GetFieldValue(60), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Parameters.CreditCardManagement");
						envelope.e("</getStoredCreditCardParams>\r\n");
						break;
					}
				}
			}
			// After building a type-3 envelope, customer is reset, before the request is sent.
			flag = !(this.TransactionType() == 3);
			if (!flag) customer.Reset();
			TextBuilder headers = new TextBuilder();
			// Closes the operation element that WriteClientCredentials opened, then the body and
			// the envelope.
			envelope.e("</");
			envelope.e(methodName.q());
			envelope.e(">\r\n");
			envelope.e("</soap:Body>\r\n");
			envelope.e("</soap:Envelope>\r\n");
			// The SoapAction header value is wrapped in double quotes.
			headers.Set("SoapAction: \"");
			headers.e(soapAction.q());
			headers.e("\"");
			this.hf(headers.q());
			this.hn("text/xml; charset=utf-8");
			this.hG(envelope.GetBytes());
			// When a SOAP call fails, the response is parsed. If the path is present, a new
			// EngineException is thrown with the same code from ex.A() and the text found there;
			// otherwise the original exception is rethrown.
			try
			{
				this.SubmitRequest();
			}
			catch (EngineException ex)
			{
				this.AppendWithSlash(response.he());
				XmlDocument reader = new XmlDocument(null, new object());
				reader.SetBuildDom(true);
				reader.de(response.he());
				flag = !reader.HasPath("");
				if (!flag)
				{
					reader.SelectPath("");
					throw new EngineException(ex.A(), reader.GetText());
				}
				throw ex;
			}
			// Both modes record the response and update the decimal point; only type 3 parses
			// fields, using a base path under Customer/ or CreditCard/ that matches the mode.
			flag = !(this.PaymentWorkSuiteTransactionType() == 1);
			if (!flag)
			{
				this.AppendWithSlash(response.he());
				this.UpdateDecimalPoint();
				flag = !(this.TransactionType() == 3);
				if (!flag)
				{
					// ApplyShippingAddress must be given the same base path as ParseXmlFields so
					// that the shipping lookups read the same returned record.
					this.ParseXmlFields(ProfilePaths, response.he(), "/Envelope/Body/[1]/[1]/Customer/", 20);
					this.ApplyShippingAddress("/Envelope/Body/[1]/[1]/Customer/");
				}
			}
			else
			{
				this.AppendWithSlash(response.he());
				this.UpdateDecimalPoint();
				flag = !(this.TransactionType() == 3);
				if (!flag)
				{
					this.ParseXmlFields(ProfilePaths, response.he(), "/Envelope/Body/[1]/[1]/CreditCard/", 20);
					this.ApplyShippingAddress("/Envelope/Body/[1]/[1]/CreditCard/");
				}
			}
			return result;
		}
		/// <summary>
		/// Writes one element into builder and returns 0 or the XmlFieldWriter.p result. Nothing is
		/// written when this.dt of value is 0, which is how empty nested sections such as addresses
		/// are dropped.
		/// </summary>
		private int WriteXmlElement(TextBuilder builder, string name, string value, string ns)
		{
			int result = 0;
			bool flag = !(this.dt(value) == 0);
			if (!flag) return 0; else
			{
				// When this.dt of ns is 0 the element is delegated to XmlFieldWriter.p; otherwise
				// it is written with an xmlns attribute and value inserted as-is, so a value may
				// itself be prebuilt child XML.
				flag = !(this.dt(ns) == 0);
				if (!flag) return XmlFieldWriter.p(builder, name, value); else
				{
					builder.e("<");
					builder.e(name);
					builder.e(" xmlns=\"");
					builder.e(ns);
					builder.e("\">");
					builder.e(value);
					builder.e("</");
					builder.e(name);
					builder.e(">\r\n");
					return result;
				}
			}
		}
		/// <summary>
		/// Writes the opening tag of the operation element, with its service namespace, followed by
		/// a clientCredentials block; the operation element stays open for the caller to close.
		/// </summary>
		private int WriteClientCredentials(TextBuilder builder, string methodName)
		{
			int result = 0;
			builder.e("<");
			builder.e(methodName);
			builder.e(" xmlns=\"http://3DSI.org/WebServices/CreditCardManagement\">\r\n");
			builder.e("<clientCredentials>");
			// ClientCode comes from nR(), followed by the values of fields 1 and 0 under their
			// configured names.
			this.WriteXmlElement(builder, "ClientCode", this.nR(), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions");
			this.WriteXmlElement(builder, this.GetConfigValue(1), this.GetFieldValue(1), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions");
			this.WriteXmlElement(builder, this.GetConfigValue(0), this.GetFieldValue(0), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions");
			builder.e("</clientCredentials>");
			return result;
		}
		/// <summary>
		/// Writes the Customer element: billing address, customer code from field 24, flags passed
		/// through from the request values, name from field 7, shipping address and the remaining
		/// passthrough values.
		/// </summary>
		private int WriteCustomerElement(TextBuilder builder)
		{
			int result = 0;
			TextBuilder address = new TextBuilder();
			TextBuilder ns = new TextBuilder();
			ns.Set("http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions");
			builder.e("<Customer xmlns=\"http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Parameters.CreditCardManagement\">");
			// The address builder is reused for the billing and the shipping block; each block
			// wraps six fields (27–32 for billing, 38–43 for shipping), and a block is omitted
			// when its combined text fails the this.dt check in WriteXmlElement.
			address.X();
			XmlFieldWriter.p(address, this.GetConfigValue(27), this.GetFieldValue(27));
			XmlFieldWriter.p(address, this.GetConfigValue(28), this.GetFieldValue(28));
			XmlFieldWriter.p(address, this.GetConfigValue(29), this.GetFieldValue(29));
			XmlFieldWriter.p(address, this.GetConfigValue(32), this.GetFieldValue(32));
			XmlFieldWriter.p(address, this.GetConfigValue(31), this.GetFieldValue(31));
			XmlFieldWriter.p(address, this.GetConfigValue(30), this.GetFieldValue(30));
			this.WriteXmlElement(builder, "BillingAddress", address.q(), ns.q());
			this.WriteXmlElement(builder, "Code", this.GetFieldValue(24), ns.q());
			this.WriteXmlElement(builder, "DisplayTransactionInfo", base.FindRequestValue("DisplayTransactionInfo"), ns.q());
			this.WriteXmlElement(builder, this.GetConfigValue(35), this.GetFieldValue(35), ns.q());
			this.WriteXmlElement(builder, "IsDefault", base.FindRequestValue("IsDefault"), ns.q());
			this.WriteXmlElement(builder, "IsShared", base.FindRequestValue("IsShared"), ns.q());
			this.WriteXmlElement(builder, "Name", this.GetFieldValue(7), ns.q());
			this.WriteXmlElement(builder, this.GetConfigValue(34), this.GetFieldValue(34), ns.q());
			address.X();
			XmlFieldWriter.p(address, this.GetConfigValue(38), this.GetFieldValue(38));
			XmlFieldWriter.p(address, this.GetConfigValue(39), this.GetFieldValue(39));
			XmlFieldWriter.p(address, this.GetConfigValue(40), this.GetFieldValue(40));
			XmlFieldWriter.p(address, this.GetConfigValue(43), this.GetFieldValue(43));
			XmlFieldWriter.p(address, this.GetConfigValue(42), this.GetFieldValue(42));
			XmlFieldWriter.p(address, this.GetConfigValue(41), this.GetFieldValue(41));
			this.WriteXmlElement(builder, "ShippingAddress", address.q(), ns.q());
			this.WriteXmlElement(builder, "TransactionInfo", base.FindRequestValue("TransactionInfo"), ns.q());
			this.WriteXmlElement(builder, "Url", base.FindRequestValue("Url"), ns.q());
			builder.e("</Customer>");
			return result;
		}
		/// <summary>
		/// Writes the CreditCard element: billing address, fields 4 and 8, a Cardholder block,
		/// field 2, the expiration from FormatExpirationDate(3), the name from field 7, shipping
		/// address, the passthrough values, field 58 and the Token from field 60.
		/// </summary>
		private int WriteCreditCardElement(TextBuilder builder)
		{
			int result = 0;
			TextBuilder section = new TextBuilder();
			TextBuilder ns = new TextBuilder();
			ns.Set("http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions");
			builder.e("<CreditCard xmlns=\"http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Parameters.CreditCardManagement\">");
			section.X();
			XmlFieldWriter.p(section, this.GetConfigValue(27), this.GetFieldValue(27));
			XmlFieldWriter.p(section, this.GetConfigValue(28), this.GetFieldValue(28));
			XmlFieldWriter.p(section, this.GetConfigValue(29), this.GetFieldValue(29));
			XmlFieldWriter.p(section, this.GetConfigValue(32), this.GetFieldValue(32));
			XmlFieldWriter.p(section, this.GetConfigValue(31), this.GetFieldValue(31));
			XmlFieldWriter.p(section, this.GetConfigValue(30), this.GetFieldValue(30));
			this.WriteXmlElement(builder, "BillingAddress", section.q(), ns.q());
			this.WriteXmlElement(builder, this.GetConfigValue(4), this.GetFieldValue(4), ns.q());
			this.WriteXmlElement(builder, this.GetConfigValue(8), this.GetFieldValue(8), ns.q());
			section.X();
			// The Email wrapper is added only when this.dt of field 33 is positive, so no empty
			// wrapper is written into Cardholder.
			if (this.dt(this.GetFieldValue(33)) > 0)
			{
				section.e("<Email>");
				XmlFieldWriter.p(section, this.GetConfigValue(33), this.GetFieldValue(33));
				section.e("</Email>");
			}
			XmlFieldWriter.p(section, this.GetConfigValue(35), this.GetFieldValue(35));
			XmlFieldWriter.p(section, this.GetConfigValue(25), this.GetFieldValue(25));
			XmlFieldWriter.p(section, this.GetConfigValue(26), this.GetFieldValue(26));
			XmlFieldWriter.p(section, this.GetConfigValue(34), this.GetFieldValue(34));
			this.WriteXmlElement(builder, "Cardholder", section.q(), ns.q());
			this.WriteXmlElement(builder, this.GetConfigValue(2), this.GetFieldValue(2), ns.q());
			// The expiration is written under the configured name of field 3, but its value comes
			// from FormatExpirationDate(3) rather than from field 3.
			this.WriteXmlElement(builder, this.GetConfigValue(3), this.FormatExpirationDate(3), ns.q());
			this.WriteXmlElement(builder, "NameOnCard", this.GetFieldValue(7), ns.q());
			section.X();
			XmlFieldWriter.p(section, this.GetConfigValue(38), this.GetFieldValue(38));
			XmlFieldWriter.p(section, this.GetConfigValue(39), this.GetFieldValue(39));
			XmlFieldWriter.p(section, this.GetConfigValue(40), this.GetFieldValue(40));
			XmlFieldWriter.p(section, this.GetConfigValue(43), this.GetFieldValue(43));
			XmlFieldWriter.p(section, this.GetConfigValue(42), this.GetFieldValue(42));
			XmlFieldWriter.p(section, this.GetConfigValue(41), this.GetFieldValue(41));
			this.WriteXmlElement(builder, "ShippingAddress", section.q(), ns.q());
			this.WriteXmlElement(builder, "DisplayNotesDuringTransaction", base.FindRequestValue("DisplayNotesDuringTransaction"), ns.q());
			this.WriteXmlElement(builder, "FriendlyName", base.FindRequestValue("FriendlyName"), ns.q());
			this.WriteXmlElement(builder, this.GetConfigValue(58), this.GetFieldValue(58), ns.q());
			this.WriteXmlElement(builder, "Token", this.GetFieldValue(60), ns.q());
			builder.e("</CreditCard>");
			return result;
		}
		/// <summary>
		/// Wraps the LocationCode from AuthCode() and the MerchantCode from MerchantCode() in a
		/// LocationIdentifier element; if both inner values are dropped, the wrapper is dropped
		/// too.
		/// </summary>
		private int WriteLocationElement(TextBuilder builder)
		{
			int result = 0;
			TextBuilder location = new TextBuilder();
			TextBuilder ns = new TextBuilder();
			ns.Set("http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions");
			location.X();
			this.WriteXmlElement(location, "LocationCode", this.AuthCode(), ns.q());
			this.WriteXmlElement(location, "MerchantCode", this.MerchantCode(), ns.q());
			this.WriteXmlElement(builder, "LocationIdentifier", location.q(), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Parameters.CreditCardManagement");
			return result;
		}
		/// <summary>
		/// Wraps CustomerCode from field 24, LocationCode and MerchantCode in a CustomerIdentifier
		/// element; the delete and read operations use it to identify the record.
		/// </summary>
		private int WriteCustomerIdentifier(TextBuilder builder)
		{
			int result = 0;
			TextBuilder identifier = new TextBuilder();
			TextBuilder ns = new TextBuilder();
			ns.Set("http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Definitions");
			identifier.X();
			this.WriteXmlElement(identifier, "CustomerCode", this.GetFieldValue(24), ns.q());
			this.WriteXmlElement(identifier, "LocationCode", this.AuthCode(), ns.q());
			this.WriteXmlElement(identifier, "MerchantCode", this.MerchantCode(), ns.q());
			this.WriteXmlElement(builder, "CustomerIdentifier", identifier.q(), "http://schemas.datacontract.org/2004/07/ThreeDelta.Web.Services.ECLinx.Parameters.CreditCardManagement");
			return result;
		}
		/// <summary>
		/// Resets shippingAddress and fills its six parts from the response under basePath, using
		/// TryGetResponseValue for each lookup.
		/// </summary>
		private int ApplyShippingAddress(string basePath)
		{
			int result = 0;
			TextBuilder path = new TextBuilder();
			shippingAddress.Reset();
			path.Set(basePath);
			path.e("ShippingAddress/AddressLine1");
			shippingAddress.hy(this.TryGetResponseValue(path.q()));
			// The path is rebuilt from basePath before each lookup so that suffixes do not pile
			// up: ".../Customer/" plus "ShippingAddress/City" gives
			// ".../Customer/ShippingAddress/City".
			path.Set(basePath);
			path.e("ShippingAddress/AddressLine2");
			shippingAddress.hR(this.TryGetResponseValue(path.q()));
			path.Set(basePath);
			path.e("ShippingAddress/City");
			shippingAddress.hp(this.TryGetResponseValue(path.q()));
			path.Set(basePath);
			path.e("ShippingAddress/PostalCode");
			shippingAddress.hI(this.TryGetResponseValue(path.q()));
			path.Set(basePath);
			path.e("ShippingAddress/CountryCode");
			shippingAddress.hj(this.TryGetResponseValue(path.q()));
			path.Set(basePath);
			path.e("ShippingAddress/StateProvinceCode");
			shippingAddress.hZ(this.TryGetResponseValue(path.q()));
			return result;
		}
		/// <summary>
		/// Builds a ~|-delimited parameter list, stores it as PARMLIST, sends it through
		/// SubmitWithFallback and parses the response; an unsupported combination of selectors
		/// throws error 593 before anything is sent.
		/// </summary>
		private int BuildPayTraceRequest()
		{
			int result = 0;
			TextBuilder parameters = new TextBuilder();
			// Fields 0 and 1, TERMS=Y and field 62 are placed first in every request, whatever the
			// selectors.
			this.WriteNameValuePair(parameters, this.GetConfigValue(0), this.GetFieldValue(0));
			this.WriteNameValuePair(parameters, this.GetConfigValue(1), this.GetFieldValue(1));
			this.WriteNameValuePair(parameters, "TERMS", "Y");
			this.WriteNameValuePair(parameters, this.GetConfigValue(62), this.GetFieldValue(62));
			int i;
			// An outer selector value of 0 chooses the customer methods, 1 the recurring-billing
			// methods, and anything else throws.
			bool flag = !(this.PayTraceTransactionType() == 0);
			if (!flag)
			{
				// Types 0 and 1 share the full customer payload; type 2 sends only DeleteCustomer
				// with CUSTID, and any other type throws.
				flag = this.TransactionType() != 0 && !(this.TransactionType() == 1);
				if (!flag)
				{
					flag = !(this.TransactionType() == 0);
					if (!flag)
					{
						this.WriteNameValuePair(parameters, this.GetConfigValue(54), "CreateCustomer");
						this.WriteNameValuePair(parameters, "CUSTID", this.GetFieldValue(24));
					}
					else
					{
						// An update sends the existing id from field 60 as CUSTID and field 24 as
						// NEWCUSTID; a create sends field 24 as CUSTID.
						this.WriteNameValuePair(parameters, this.GetConfigValue(54), "UpdateCustomer");
						this.WriteNameValuePair(parameters, "CUSTID", this.GetFieldValue(60));
						this.WriteNameValuePair(parameters, "NEWCUSTID", this.GetFieldValue(24));
					}
					// Bank requests send fields 14, 13 and 18; card requests send fields 4, 2, 3,
					// 5, 7, 9 and 10. Both then send the address fields.
					flag = !this.IsAmountInvalid();
					if (!flag)
					{
						this.WriteNameValuePair(parameters, this.GetConfigValue(14), this.GetFieldValue(14));
						this.WriteNameValuePair(parameters, this.GetConfigValue(13), this.GetFieldValue(13));
						this.WriteNameValuePair(parameters, this.GetConfigValue(18), this.GetFieldValue(18));
					}
					else
					{
						this.WriteNameValuePair(parameters, this.GetConfigValue(4), this.GetFieldValue(4));
						this.WriteNameValuePair(parameters, this.GetConfigValue(2), this.GetFieldValue(2));
						this.WriteNameValuePair(parameters, this.GetConfigValue(3), this.GetFieldValue(3));
						this.WriteNameValuePair(parameters, this.GetConfigValue(5), this.GetFieldValue(5));
						this.WriteNameValuePair(parameters, this.GetConfigValue(7), this.GetFieldValue(7));
						this.WriteNameValuePair(parameters, this.GetConfigValue(9), this.GetFieldValue(9));
						this.WriteNameValuePair(parameters, this.GetConfigValue(10), this.GetFieldValue(10));
					}
					this.WriteNameValuePair(parameters, this.GetConfigValue(27), this.GetFieldValue(27));
					this.WriteNameValuePair(parameters, this.GetConfigValue(28), this.GetFieldValue(28));
					this.WriteNameValuePair(parameters, this.GetConfigValue(29), this.GetFieldValue(29));
					this.WriteNameValuePair(parameters, this.GetConfigValue(30), this.GetFieldValue(30));
					this.WriteNameValuePair(parameters, this.GetConfigValue(31), this.GetFieldValue(31));
					this.WriteNameValuePair(parameters, this.GetConfigValue(32), this.GetFieldValue(32));
					this.WriteNameValuePair(parameters, this.GetConfigValue(33), this.GetFieldValue(33));
					this.WriteNameValuePair(parameters, this.GetConfigValue(36), this.GetFieldValue(36));
					this.WriteNameValuePair(parameters, this.GetConfigValue(38), this.GetFieldValue(38));
					this.WriteNameValuePair(parameters, this.GetConfigValue(39), this.GetFieldValue(39));
					this.WriteNameValuePair(parameters, this.GetConfigValue(40), this.GetFieldValue(40));
					this.WriteNameValuePair(parameters, this.GetConfigValue(41), this.GetFieldValue(41));
					this.WriteNameValuePair(parameters, this.GetConfigValue(42), this.GetFieldValue(42));
					this.WriteNameValuePair(parameters, this.GetConfigValue(43), this.GetFieldValue(43));
				}
				else
				{
					flag = !(this.TransactionType() == 2);
					if (!flag)
					{
						this.WriteNameValuePair(parameters, this.GetConfigValue(54), "DeleteCustomer");
						this.WriteNameValuePair(parameters, "CUSTID", this.GetFieldValue(60));
					}
					else
					{
						throw new EngineException(593, "Invalid Transaction Type for Customer PayTraceTransactionType.");
					}
				}
			}
			else
			{
				flag = !(this.PayTraceTransactionType() == 1);
				if (!flag)
				{
					// A recurring create sends TRANXTYPE=Sale with START from field 50; an update
					// sends RECURID from field 60 with NEXT from field 50. Both then send CUSTID
					// from field 56 and fields 48, 49, 46 and 58.
					flag = this.TransactionType() != 0 && !(this.TransactionType() == 1);
					if (!flag)
					{
						flag = !(this.TransactionType() == 0);
						if (!flag)
						{
							this.WriteNameValuePair(parameters, this.GetConfigValue(54), "CreateRecur");
							this.WriteNameValuePair(parameters, "TRANXTYPE", "Sale");
							this.WriteNameValuePair(parameters, "START", this.GetFieldValue(50));
						}
						else
						{
							this.WriteNameValuePair(parameters, this.GetConfigValue(54), "UpdateRecur");
							this.WriteNameValuePair(parameters, "RECURID", this.GetFieldValue(60));
							this.WriteNameValuePair(parameters, "NEXT", this.GetFieldValue(50));
						}
						this.WriteNameValuePair(parameters, "CUSTID", this.GetFieldValue(56));
						this.WriteNameValuePair(parameters, this.GetConfigValue(48), this.GetFieldValue(48));
						this.WriteNameValuePair(parameters, this.GetConfigValue(49), this.GetFieldValue(49));
						this.WriteNameValuePair(parameters, this.GetConfigValue(46), this.GetFieldValue(46));
						this.WriteNameValuePair(parameters, this.GetConfigValue(58), this.GetFieldValue(58));
					}
					else
					{
						flag = !(this.TransactionType() == 2);
						if (!flag)
						{
							this.WriteNameValuePair(parameters, this.GetConfigValue(54), "DeleteRecur");
							// A recurring delete targets CUSTID from field 56 when this.dt of
							// GetNameOnCard() is 0, and RECURID from field 60 otherwise.
							flag = !(this.dt(this.GetNameOnCard()) == 0);
							if (!flag)
							{
								this.WriteNameValuePair(parameters, "CUSTID", this.GetFieldValue(56));
							}
							else
							{
								this.WriteNameValuePair(parameters, "RECURID", this.GetFieldValue(60));
							}
						}
						else
						{
							throw new EngineException(593, "Invalid Transaction Type for Recurring Billing PayTraceTransactionType.");
						}
					}
				}
				else
				{
					throw new EngineException(593, "Invalid PayTraceTransactionType value specified.");
				}
			}
			// Extra request keys are appended after the built parameters, followed by INTEGRATORID
			// from LineItem().
			for (i = 0; i < base.GetFieldCount(); i++)
			{
				this.WriteNameValuePair(parameters, ((PaymentGatewayBase)this).GetRequestKey(i), this.GetRequestValue(i));
			}
			this.WriteNameValuePair(parameters, "INTEGRATORID", this.LineItem());
			// The whole ~|-delimited text becomes the single PARMLIST value that
			// SubmitWithFallback sends.
			this.t("PARMLIST", parameters.q());
			this.SubmitWithFallback();
			this.ParseResponse(response.he());
			this.UpdateDecimalPoint();
			return result;
		}
		/// <summary>
		/// Appends name~value| to builder, for example "TERMS~Y|", and writes nothing when this.dt
		/// of value is 0; it returns 0 in both cases.
		/// </summary>
		private int WriteNameValuePair(TextBuilder builder, string name, string value)
		{
			int result = 0;
			if (this.dt(value) == 0) return 0; else
			{
				builder.e(name);
				builder.e("~");
				builder.e(value);
				builder.e("|");
				return result;
			}
		}
	}
}
