/*
 * Builds and sends payment requests in several provider-specific formats from the shared field
 * buffer, then feeds the reply back into the shared response handling. Each builder first fills
 * the request from the numbered fields, the card data and the line items, then calls SetPostData
 * and a send method. The reply text comes from gatewayResponse and goes to SendLevelThreeRequest
 * or SendSlashDelimitedRequest for parsing. BuildSoapRequest collects name/value pairs through
 * AddField and AddTransactionFields, while BuildXmlRequest2 and BuildEwayRequest write XML
 * directly through valueWriter. BuildOgoneRequest briefly overwrites a Keys entry and restores it
 * before submitting.
 */
namespace PaymentGateway
{
	using global::System;
	using global::System.IO;

	internal partial class GatewayRequestBuilder : GatewayConfigurator
	{
		/// <summary>
		/// Builds a SOAP envelope whose body is a newline-separated name=value list, sends it, and
		/// passes the unwrapped reply to SendLevelThreeRequest. The reply's reason code is then
		/// turned into text by SetReasonMessage. It always returns 0 and signals failure only by
		/// exceptions.
		/// </summary>
		private int BuildSoapRequest()
		{
			int _result = 0;
			TextBuilder tmpmsgxml = new TextBuilder();
			int i, j, k;
			TextBuilder l;
			NameValuePair m;
			EngineException n;
			XmlDocument os;

			// For types 0, 1 and 4 the optional issue and start fields are added. A subscription
			// ID replaces the account data, so the card details are cleared before the
			// subscription field is added. For every other type the account data is cleared, and
			// type 5 also drops billing and shipping data.
			if (GetTransactionType() == 0 || GetTransactionType() == 1 || (GetTransactionType() == 4))
			{
				if (TextLength(GetIssueNumber()) > 0)
				{
					AddField("card_issueNumber", GetIssueNumber());
				}
				if (TextLength(GetStartMonth()) > 0)
				{
					AddField("card_startMonth", GetStartMonth());
				}
				if (TextLength(GetStartYear()) > 0)
				{
					AddField("card_startYear", GetStartYear());
				}
				if (TextLength(GetSubscriptionId()) > 0)
				{
					this.CardData.ClearAccountData();
					AddField("recurringSubscriptionInfo_subscriptionID", GetSubscriptionId());
				}
			}
			else
			{
				this.CardData.ClearAccountData();
				if (GetTransactionType() == 5)
				{
					this.AddressInfo.Reset();
					this.ShippingInfo.Reset();
				}
			}

			// Must run before the service fields below, because it adds the general buffer fields
			// and the commerce indicator.
			AddTransactionFields();

			if (IsCardPresent)
			{
				AddField("pos_cardPresent", "Y");
				// The entry mode is derived from the card data: keyed entry gives "keyed",
				// anything else gives "swiped".
				AddField("pos_entryMode", ((this.CardData.IsKeyedEntry()) ? "keyed" : "swiped"));
				if (TextLength(GetTerminalCapability()) > 0)
				{
					AddField("pos_terminalCapability", GetTerminalCapability());
				}
				else
				{
					// With no terminal capability set, the default is "3" when the entry data
					// source is 4 and "2" otherwise.
					AddField("pos_terminalCapability", ((((CardEntry)this.CardData).GetEntryDataSource() == 4) ? "3" : "2"));
				}
			}

			tmpmsgxml.Clear();
			// The service flag name is the Keys entry for the transaction type plus "_run". For
			// example, a key "ccAuthService" gives "ccAuthService_run". A key of "NULL" means no
			// service flag is written at all.
			if (CompareText(base.Keys.GetAt(GetTransactionType()), "NULL") != 0)
			{
				// Type 5 with isVoidRequest set is sent as an authorization reversal instead of
				// using its Keys entry.
				if (!(GetTransactionType() == 5 && isVoidRequest))
				{
					tmpmsgxml.SetText(base.Keys.GetAt(GetTransactionType()));
				}
				else
				{
					tmpmsgxml.SetText("ccAuthReversalService");
				}
				tmpmsgxml.Append("_run");
				AddField(tmpmsgxml.GetText(), BuildTrueFalseLabel(true));

				// Type 0 runs capture together with the keyed service in one request. Type 6 runs
				// both auth and capture with authType "verbal".
				if (GetTransactionType() == 0)
				{
					AddField("ccCaptureService_run", BuildTrueFalseLabel(true));
				}
				else if (GetTransactionType() == 6)
				{
					//CreditCardVerbalAuth - Both services
					AddField("ccAuthService_run", BuildTrueFalseLabel(true));
					AddField("ccAuthService_authType", "verbal");
					AddField("ccCaptureService_authType", "verbal");
				}
			}

			// The request token is routed to a different field per type: 2 goes to capture, 4 to
			// credit, and 5 to either reversal or void depending on isVoidRequest. Other types do
			// not send the token.
			if (TextLength(GetRequestToken()) > 0)
			{
				if ((GetTransactionType() == 2))
				{
					AddField("ccCaptureService_authRequestToken", GetRequestToken());
				}
				else if (GetTransactionType() == 4)
				{
					AddField("ccCreditService_captureRequestToken", GetRequestToken());
				}
				else if (GetTransactionType() == 5)
				{
					//CreditCardCancel / CreditCardPreAuthCancel (void)
					if (isVoidRequest)
					{
						AddField("ccAuthReversalService_authRequestToken", GetRequestToken());
					}
					else
					{
						AddField("voidService_voidRequestToken", GetRequestToken());
					}
				}
			}

			if (GetTransactionType() == 0 || GetTransactionType() == 1 || GetTransactionType() == 2 || (GetTransactionType() == 4))
			{
				// Level two fields and the taxable flag are added only for types 2 and 4 with a
				// non-empty GetCardType value. Tax status 1 writes "false", 2 writes "true", and
				// any other status adds nothing.
				if ((TextLength(GetCardType()) > 0) && (GetTransactionType() == 2 || (GetTransactionType() == 4)))
				{
					MergeLevelTwoFields(false);
					if (TextLength(GetCardType()) > 0)
					{
						switch (this.taxInfo.GetTaxStatus())
						{
							case 1:
								AddField("invoiceHeader_taxable", "false");
								break;
							case 2:
								AddField("invoiceHeader_taxable", "true");
								break;
						}
					}
				}

				// Level three items are added only when ItemsXml is not empty. For types 2 and 4,
				// purchasingLevel "3" is set on the credit service (type 4) or the capture service
				// (type 2).
				if (this.ItemsXml.GetLength() > 0)
				{
					if ((GetTransactionType() == 2 || (GetTransactionType() == 4)))
					{
						AddField(((GetTransactionType() == 4) ? "ccCreditService_purchasingLevel" : "ccCaptureService_purchasingLevel"), "3");
					}

					tmpmsgxml.Clear();
					this.lineItems.ParseXml(this.ItemsXml.GetText());
					for (i = 0; i < this.lineItems.ItemCount(); i++)
					{
						for (j = 0; j < base.Cache.Count(); j++)
						{
							if (TextLength(this.GetLevel3FieldValue(i, j)) > 0)
							{
								// Item field names use a zero-based item index. For example, item
								// 0 with field name "unitPrice" becomes "item_0_unitPrice". Fields
								// with empty values are skipped.
								tmpmsgxml.SetText("item_");
								tmpmsgxml.AppendNumber(i);
								tmpmsgxml.Append("_");
								tmpmsgxml.Append(this.GetLevel3FieldName(j));
								AddField(tmpmsgxml.GetText(), this.GetLevel3FieldValue(i, j));
							}
						}
					}

					for (k = 0; k < this.lineItems.SpecialFieldCount(); k++)
					{
						AddField(this.lineItems.GetSpecialFieldName(k), this.lineItems.GetSpecialFieldValue(k));
					}
				}
			}

			l = new TextBuilder();
			l.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			l.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\n");
			l.Append("  <soap:Header>\n");
			l.Append("    <wsse:Security mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">\n");

			l.Append("");
			// The username comes from GetAuthorisationCode and the password text from GetCardType.
			this.valueWriter.WriteElement(l, "wsse:Username", base.GetAuthorisationCode());
			l.Append("        <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">");
			l.Append(base.GetCardType());
			l.Append("</wsse:Password>\n");
			l.Append("      </wsse:UsernameToken>\n");
			l.Append("    </wsse:Security>\n");
			l.Append("  </soap:Header>\n");

			l.Append("  <soap:Body Id=\"MsgBody\">\n");
			l.Append("    <nvpRequest xmlns=\"urn:schemas-cybersource-com:transaction-data-1.28\">\n");

			// Every collected request field becomes one name=value line. Lines are joined with
			// "\n" and there is no newline after the last field. Values are escaped only when
			// UseEscaping is true.
			for (i = 0; i < RequestFieldCount(); i++)
			{
				m = GetRequestField(i);
				l.Append(m.GetName());
				l.Append("=");
				if (UseEscaping())
				{
					l.AppendEscaped(m.GetValue());
				}
				else
				{
					l.Append(m.GetValue());
				}
				if (i < (RequestFieldCount() - 1))
				{
					l.Append("\n");
				}
			}

			l.Append("</nvpRequest>");
			l.Append("</soap:Body></soap:Envelope>");

			SetPostData(l.GetBytes());
			// On a send failure the response text received so far is still handed to
			// SendSlashDelimitedRequest, so response fields get filled before the same exception
			// is rethrown.
			try
			{
				SendWithRetry();
			}
			catch (EngineException ex)
			{
				n = ex;
				SendSlashDelimitedRequest(gatewayResponse.GetResponseText());
				throw n;
			}

			os = new XmlDocument(null, new object());
			tmpmsgxml.Clear();
			// A reply containing "soap:Envelope" is parsed as XML, and the inner text of
			// /Envelope/Body/nvpReply is used. Any other reply is used as raw text. An XML parse
			// failure becomes error 513.
			if (gatewayResponse.city.Contains("soap:Envelope"))
			{
				try
				{
					os.SetBuildDom(true);
					os.Input(gatewayResponse.GetResponseText());
					os.SetXPath("/Envelope/Body/nvpReply");
					tmpmsgxml.SetText(os.GetInnerText());
				}
				catch (EngineException _ex)
				{
					n = _ex;
					throw new EngineException(513, "Unable to parse response: Invalid XML");
				}
			}
			else
			{
				tmpmsgxml.SetText(gatewayResponse.GetResponseText());
			}

			SendLevelThreeRequest(tmpmsgxml.GetText());
			// The reason code is read as an integer from gatewayResponse.fax, so it must be set by
			// SendLevelThreeRequest, which runs just before.
			SetReasonMessage(gatewayResponse.fax.ToInteger());
			return _result;
		}

		/// <summary>
		/// Adds the buffer fields for the SOAP request, applying per-index rules, and then appends
		/// any non-empty custom request key/value pairs. Most fields are added only when their
		/// value is non-empty and their name is not "NULL". It always returns 0.
		/// </summary>
		private int AddTransactionFields()
		{
			int securev = 0;
			int n = 0;
			TextBuilder strFieldValue;
			int ist;
			TextBuilder accountType;
			for (; n < Buffer.Count(); n++)
			{
				// Indexes 2 and 3 send the formatted expiration date rather than the raw value,
				// and only when formatting produced text.
				if (n == 2 || n == 3)
				{
					strFieldValue = new TextBuilder();
					strFieldValue.SetText(this.FormatExpirationDate(n));
					if (strFieldValue.GetLength() > 0)
					{
						AddField(GetFieldName(n), strFieldValue.GetText());
					}
				}
				else if (n == 47)
				{
					// Index 47 is written under the name Keys[type] plus "_commerceIndicator",
					// only for types 0, 1 and 4. A card-present transaction always sends "retail",
					// even when the field itself is empty.
					if (TextLength(GetFieldValue(n)) > 0 || IsCardPresent)
					{
						if (GetTransactionType() == 0 || GetTransactionType() == 1 || (GetTransactionType() == 4))
						{
							accountType = new TextBuilder();
							accountType.SetText(base.Keys.GetAt(GetTransactionType()));
							accountType.Append("_commerceIndicator");
							AddField(accountType.GetText(), (IsCardPresent) ? "retail" : GetFieldValue(n));
						}
					}
				}
				else if ((n == 8 && TextLength(GetSubscriptionId()) > 0))
				{
					continue;
				}
				else if (TextLength(GetFieldValue(n)) > 0)
				{
					if ((CompareText(GetFieldName(n), "NULL") != 0))
					{
						// Index 41 is sent only for type 6, duplicated into both the auth and
						// capture verbal-code fields.
						if (n == 41)
						{
							if (GetTransactionType() == 6)
							{
								AddField("ccAuthService_verbalAuthCode", GetFieldValue(n));
								AddField("ccCaptureService_verbalAuthCode", GetFieldValue(n));
							}
						}
						else if (n == 42)
						{
							if ((GetTransactionType() == 2))
							{
								AddField("ccCaptureService_authRequestID", GetFieldValue(n));
							}
							else if (GetTransactionType() == 5)
							{
								if (isVoidRequest)
								{
									AddField("ccAuthReversalService_authRequestID", GetFieldValue(n));
								}
								else
								{
									AddField("voidService_voidRequestID", GetFieldValue(n));
								}
							}
							else if (GetTransactionType() == 4 || GetTransactionType() == 3)
							{
								AddField("ccCreditService_captureRequestID", GetFieldValue(n));
							}
						}
						else if (n == 45 || n == 46 || n == 43)
						{
							if ((GetTransactionType() == 0 || GetTransactionType() == 1))
							{
								AddField(GetFieldName(n), GetFieldValue(n));
							}
						}
						else
						{
							AddField(GetFieldName(n), GetFieldValue(n));
						}
					}
				}
			}

			for (ist = 0; ist < requestKeys.Count(); ist++)
			{
				if (TextLength(GetRequestValue(ist)) > 0)
				{
					AddField(((PaymentGatewayBase)this).GetRequestKey(ist), GetRequestValue(ist));
				}
			}

			return securev;
		}

		/// <summary>
		/// Stores "K: description" as the response reason. For example, 204 gives "204:
		/// Insufficient funds in the account." and an unlisted code such as 999 gives "999: Unknown
		/// Reason Code.". A code of 0 is stored as just "0", with no description. It always returns
		/// 0.
		/// </summary>
		private int SetReasonMessage(int K)
		{
			TextBuilder response = new TextBuilder();
			response.AppendNumber(K);
			if (K != 0)
			{
				response.Append(": ");
				switch (K)
				{
					case 100:
						response.Append("Successful transaction.");
						break;
					case 101:
						response.Append("The request is missing one or more required fields.");
						break;
					case 102:
						response.Append("One or more fields in the request contains invalid data.");
						break;
					case 150:
						response.Append("Error - General system failure.");
						break;
					case 151:
						response.Append("Error - The request was received but there was a server timeout. This error does not include timeouts between the client and the server.");
						break;
					case 152:
						response.Append("Error - The request was received, but a service did not finish running in time.");
						break;
					case 200:
						response.Append("The authorization request was approved by the issuing bank but declined by CyberSource because it did not pass the Address Verification Service (AVS) check.");
						break;
					case 201:
						response.Append("The issuing bank has questions about the request. You do not receive an authorization code programmatically, but you might receive one verbally by calling the processor.");
						break;
					case 202:
						response.Append("Expired card. You might also receive this if the expiration date you provided does not match the date the issuing bank has on file.");
						break;
					case 203:
						response.Append("General decline of the card. No other information provided by the issuing bank.");
						break;
					case 204:
						response.Append("Insufficient funds in the account.");
						break;
					case 205:
						response.Append("Stolen or lost card.");
						break;
					case 207:
						response.Append("Issuing bank unavailable.");
						break;
					case 208:
						response.Append("Inactive card or card not authorized for card-not-present transactions.");
						break;
					case 209:
						response.Append("American Express Card Identification Digits (CID) did not match.");
						break;
					case 210:
						response.Append("The card has reached the credit limit.");
						break;
					case 211:
						response.Append("Invalid card verification number.");
						break;
					case 221:
						response.Append("The customer matched an entry on the processor's negative file.");
						break;
					case 230:
						response.Append("The authorization request was approved by the issuing bank but declined by CyberSource because it did not pass the card verification (CV) check.");
						break;
					case 231:
						response.Append("Invalid account number.");
						break;
					case 232:
						response.Append("The card type is not accepted by the payment processor.");
						break;
					case 233:
						response.Append("General decline by the processor.");
						break;
					case 234:
						response.Append("There is a problem with your CyberSource merchant configuration.");
						break;
					case 235:
						response.Append("The requested amount exceeds the originally authorized amount. Occurs, for example, if you try to capture an amount larger than the original authorization amount.");
						break;
					case 236:
						response.Append("Processor failure.");
						break;
					case 237:
						response.Append("The authorization has already been reversed.");
						break;
					case 238:
						response.Append("The authorization has already been captured.");
						break;
					case 239:
						response.Append("The requested transaction amount must match the previous transaction amount.");
						break;
					case 240:
						response.Append("The card type sent is invalid or does not correlate with the credit card number.");
						break;
					case 241:
						response.Append("The request ID is invalid.");
						break;
					case 242:
						response.Append("You requested a capture, but there is no corresponding, unused authorization record. Occurs if there was not a previously successful authorization request or if the previously successful authorization has already been used by another capture request.");
						break;
					case 243:
						response.Append("The transaction has already been settled or reversed.");
						break;
					case 246:
						response.Append("The capture or credit is not voidable because the capture or credit information has already been submitted to your processor. Or, you requested a void for a type of transaction that cannot be voided.");
						break;
					case 247:
						response.Append("You requested a credit for a capture that was previously voided.");
						break;
					case 250:
						response.Append("Error - The request was received, but there was a timeout at the payment processor.");
						break;
					default:
						response.Append("Unknown Reason Code.");
						break;
				}
			}

			gatewayResponse.SetResponseReason(response.GetText());
			return 0;
		}

		/// <summary>
		/// Builds a nested XML request from fixed field indexes and sends it. The reply is parsed
		/// with SendSlashDelimitedRequest. Exceptions from sending are not caught here.
		/// </summary>
		protected internal int BuildXmlRequest2()
		{
			int _result = 0;
			TextBuilder cxmlreqmsg, accounttype, secureval, xmlitemdet;
			int i, m;
			CsvBuilder h, w;
			int c, x;

			// Only the length of field 40 is checked, with 6 to 30 characters inclusive. For
			// example, a 5-character value throws error 593 before anything is built.
			if (TextLength(GetFieldValue(40)) < 6 || TextLength(GetFieldValue(40)) > 30)
			{
				throw new EngineException(593, "InvoiceNumber must be between 6 and 30 digits.");
			}

			cxmlreqmsg = new TextBuilder();
			cxmlreqmsg.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
			cxmlreqmsg.Append("<Request>");
			cxmlreqmsg.Append("<Authentication>");
			this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(0), GetFieldValue(0));
			this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(1), GetFieldValue(1));
			cxmlreqmsg.Append("</Authentication>");
			cxmlreqmsg.Append("<Transaction>");
			// Types 2, 5 and 3 refer to an earlier transaction through fields 42, 41 and 35. All
			// other types send full card, address-check and secure data.
			if (GetTransactionType() == 2 || (GetTransactionType() == 5) || (GetTransactionType() == 3))
			{
				cxmlreqmsg.Append("<HistoricTxn>");
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(42), GetFieldValue(42));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(41), GetFieldValue(41));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(35), GetFieldValue(35));
				cxmlreqmsg.Append("</HistoricTxn>");
			}
			else
			{
				cxmlreqmsg.Append("<CardTxn>");
				cxmlreqmsg.Append("<Card>");
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(4), GetFieldValue(4));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(2), FormatExpirationDate(2));
				cxmlreqmsg.Append("<Cv2Avs>");
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(16), GetFieldValue(16));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(17), GetFieldValue(17));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(18), GetFieldValue(18));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(19), GetFieldValue(19));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(21), GetFieldValue(21));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(20), GetFieldValue(20));
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(5), GetFieldValue(5));
				if (TextLength(GetExtendedPolicy()) > 0)
				{
					this.valueWriter.WriteElement(cxmlreqmsg, "ExtendedPolicy", GetExtendedPolicy());
				}
				cxmlreqmsg.Append("</Cv2Avs>");
				cxmlreqmsg.Append("</Card>");
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(41), GetFieldValue(41));
				// For type 1 with a final flag, field 35 gets an attribute. For example, a flag
				// "true" produces final="true" on that element.
				if (GetTransactionType() == 1 && TextLength(GetFinalFlag()) > 0)
				{
					accounttype = new TextBuilder();
					accounttype.SetText("final=\"");
					accounttype.Append(GetFinalFlag());
					accounttype.Append("\"");
					this.valueWriter.WriteElementWithAttributes(cxmlreqmsg, GetFieldName(35), GetFieldValue(35), false, accounttype.GetText());
				}
				else
				{
					this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(35), GetFieldValue(35));
				}

				// The secure sub-elements are built in a separate builder and then written as the
				// text of one "Secure" element.
				secureval = new TextBuilder();
				this.valueWriter.WriteElement(secureval, GetFieldName(45), GetFieldValue(45));
				this.valueWriter.WriteElement(secureval, "cardholder_registered", GetCardholderRegistered());
				this.valueWriter.WriteElement(secureval, GetFieldName(47), GetFieldValue(47));
				this.valueWriter.WriteElement(secureval, GetFieldName(46), GetFieldValue(46));
				this.valueWriter.WriteElement(cxmlreqmsg, "Secure", secureval.GetText());

				cxmlreqmsg.Append("</CardTxn>");
			}
			cxmlreqmsg.Append("<TxnDetails>");

			// The amount element from field 36 is written by hand so that it can carry an optional
			// currency attribute. Its value is appended without going through valueWriter.
			cxmlreqmsg.Append("<");
			cxmlreqmsg.Append(GetFieldName(36));
			if (TextLength(base.GetCurrencyCode()) > 0)
			{
				cxmlreqmsg.Append(" currency=\"");
				cxmlreqmsg.Append(base.GetCurrencyCode());
				cxmlreqmsg.Append("\"");
			}
			cxmlreqmsg.Append(">");
			cxmlreqmsg.Append(GetFieldValue(36));
			cxmlreqmsg.Append("</");
			cxmlreqmsg.Append(GetFieldName(36));
			cxmlreqmsg.Append(">");

			// The invoice field is omitted only for type 5 when field 42 is set.
			if (!(GetTransactionType() == 5 && TextLength(GetFieldValue(42)) != 0))
			{
				this.valueWriter.WriteElement(cxmlreqmsg, GetFieldName(40), GetFieldValue(40));
			}
			secureval = new TextBuilder();

			this.valueWriter.WriteElement(secureval, GetFieldName(14), GetFieldValue(14));
			this.valueWriter.WriteElement(secureval, GetFieldName(15), GetFieldValue(15));
			this.valueWriter.WriteElement(secureval, GetFieldName(23), GetFieldValue(23));
			this.valueWriter.WriteElement(secureval, GetFieldName(25), GetFieldValue(25));
			this.valueWriter.WriteElement(secureval, GetFieldName(26), GetFieldValue(26));
			this.valueWriter.WriteElement(secureval, GetFieldName(27), GetFieldValue(27));
			this.valueWriter.WriteElement(secureval, GetFieldName(31), GetFieldValue(31));
			this.valueWriter.WriteElement(secureval, GetFieldName(32), GetFieldValue(32));
			this.valueWriter.WriteElement(secureval, GetFieldName(34), GetFieldValue(34));
			// AdditionalDetails is added only when at least one of the writes above produced text.
			if (secureval.GetLength() > 0)
			{
				cxmlreqmsg.Append("<AdditionalDetails>");
				this.valueWriter.WriteElement(cxmlreqmsg, "AAV", secureval.GetText());
				cxmlreqmsg.Append("</AdditionalDetails>");
			}

			// Line item detail is written when either source text is non-empty. The tax data is
			// parsed from GetCardType and the items from GetFieldCount, and transactionVATstatus
			// is always "1".
			if (TextLength(GetCardType()) > 0 || TextLength(GetFieldCount()) > 0)
			{
				this.taxInfo.ParseXml(GetCardType());
				this.lineItems.ParseXml(GetFieldCount());

				cxmlreqmsg.Append("<LineItemDetail>");

				this.valueWriter.WriteElement(cxmlreqmsg, GetLevel2FieldName(1), GetLevel2FieldValue(1));
				this.valueWriter.WriteElement(cxmlreqmsg, "transactionVATstatus", "1");
				for (i = 0; i < this.taxInfo.FieldCount(); i++)
				{
					this.valueWriter.WriteElement(cxmlreqmsg, this.taxInfo.GetFieldName(i), this.taxInfo.GetFieldValue(i));
				}

				h = new CsvBuilder();
				w = new CsvBuilder();
				// Passing -1 collects the special fields that are not tied to an item. The names
				// and values arrive in two parallel lists, read by the same index.
				this.lineItems.CollectSpecialFields(-1, h, w);
				for (c = 0; c < h.Count(); c++)
				{
					this.valueWriter.WriteElement(cxmlreqmsg, h.GetAt(c), w.GetAt(c));
				}

				if (this.lineItems.ItemCount() > 0)
				{
					cxmlreqmsg.Append("<Items>");
					// Each item writes every Cache field, including those with empty values,
					// unlike the SOAP builder, which skips empty ones.
					for (x = 0; x < this.lineItems.ItemCount(); x++)
					{
						cxmlreqmsg.Append("<Item>");
						for (m = 0; m < base.Cache.Count(); m++)
						{
							this.valueWriter.WriteElement(cxmlreqmsg, this.GetLevel3FieldName(m), this.GetLevel3FieldValue(x, m));
						}
						cxmlreqmsg.Append("</Item>");

					}
					cxmlreqmsg.Append("</Items>");
				}
				cxmlreqmsg.Append("</LineItemDetail>");
			}
			cxmlreqmsg.Append("</TxnDetails>");

			cxmlreqmsg.Append("</Transaction>");

			cxmlreqmsg.Append("</Request>");

			SetPostData(cxmlreqmsg.GetBytes());
			SendWithRetry();
			SendSlashDelimitedRequest(gatewayResponse.GetResponseText());

			return _result;
		}

		/// <summary>
		/// Builds a form-style field request, optionally signs it, picks the endpoint path, submits
		/// it, and turns the attributes of the XML reply into name=value lines for
		/// SendLevelThreeRequest. It always returns 0.
		/// </summary>
		protected internal int BuildOgoneRequest()
		{
			int _result = 0;
			TextBuilder xml = new TextBuilder();
			TextBuilder val = new TextBuilder();
			// The original Keys entry for this type is saved here, because the keep-open branch
			// overwrites it. It is restored before submitting, so later requests see the original
			// key.
			val.SetText(base.Keys.GetAt(GetTransactionType()));
			int m;
			int c;
			int s;
			CsvBuilder l;
			HashBuilder SigGen;
			XmlDocument mt;

			// With keep-open set, types 1, 2, 5 and 3 each get a replacement operation code. Any
			// other type throws error 593.
			if (GetKeepTransactionOpen())
			{
				if (GetTransactionType() == 1)
				{
					base.Keys.SetAt(1, "REN");
				}
				else if (GetTransactionType() == 2)
				{
					base.Keys.SetAt(2, "SAL");
				}
				else if (GetTransactionType() == 5)
				{
					base.Keys.SetAt(5, "DEL");
				}
				else if (GetTransactionType() == 3)
				{
					base.Keys.SetAt(3, "RFD");
				}
				else
				{
					throw new EngineException(593, "Method does not support BarclayKeepTransactionOpen=True");
				}
			}

			MergeLevelOneFields(false);
			AddField("USERID", GetUserId());

			if (this.ItemsXml.GetLength() > 0)
			{
				this.lineItems.ParseXml(this.ItemsXml.GetText());
				for (m = 0; m < this.lineItems.ItemCount(); m++)
				{
					for (c = 0; c < base.Cache.Count(); c++)
					{
						if (TextLength(this.GetLevel3FieldValue(m, c)) > 0)
						{
							// Item field names use a one-based suffix with no separator. For
							// example, item index 0 with name "ITEMID" becomes "ITEMID1".
							xml.SetText(this.GetLevel3FieldName(c));
							xml.AppendNumber(m + 1);
							AddField(xml.GetText(), this.GetLevel3FieldValue(m, c));
						}
					}
				}

				for (s = 0; s < this.lineItems.SpecialFieldCount(); s++)
				{
					AddField(this.lineItems.GetSpecialFieldName(s), this.lineItems.GetSpecialFieldValue(s));
				}
			}

			// The signature is built only when a hash secret is set. Each entry from
			// BuildSignatureString is followed by the secret, the whole string is hashed once, and
			// the result is sent as uppercase hex.
			if (TextLength(base.GetHashSecret()) > 0)
			{
				l = new CsvBuilder();
				SigGen = new HashBuilder();
				BuildSignatureString(l);
				for (s = 0; s < l.Count(); s++)
				{
					SigGen.Append(l.GetAt(s));
					SigGen.Append(base.GetHashSecret());
				}
				SigGen.Compute();
				SigGen.ToHex();
				SigGen.ToUpperCase();

				AddField("SHASIGN", SigGen.GetResult());
			}

			xml.Clear();
			xml.SetText(base.GetNameOnCard());
			// When the configured endpoint ends with "/", "prod", "test" or one of the two page
			// names, a page is appended. Non-keep-open types 0, 1 and 4 use orderdirect.asp, and
			// everything else uses maintenancedirect.asp.
			if (xml.EndsWith("/") || xml.EndsWith("prod") || xml.EndsWith("test") || xml.EndsWith("orderdirect.asp") || xml.EndsWith("maintenancedirect.asp"))
			{
				if (!GetKeepTransactionOpen() && (GetTransactionType() == 0 || GetTransactionType() == 1 || (GetTransactionType() == 4)))
				{
					xml.Append("orderdirect.asp");
				}
				else
				{
					xml.Append("maintenancedirect.asp");
				}
			}
			base.Keys.SetAt(GetTransactionType(), val.GetText());
			base.FindNameOnCard(xml.GetText());

			SubmitTransaction();

			mt = new XmlDocument(null, new object());
			try
			{
				mt.SetBuildDom(true);
				mt.Input(gatewayResponse.GetResponseText());
				// A reply that is not valid XML becomes error 513. The reply attributes are read
				// from the /ogone/ncresponse element.
				mt.SetXPath("/ogone/ncresponse");
			}
			catch (EngineException)
			{
				throw new EngineException(513, "Unable to parse response: Invalid XML");
			}

			xml.Clear();
			// Each attribute becomes one "name=value\n" line, so the parser receives the same line
			// format as the SOAP reply.
			for (c = 0; c < mt.AttributeCount(); c++)
			{
				xml.Append(mt.AttributeName(c));
				xml.AppendChar('=');
				xml.Append(mt.AttributeValue(c));
				xml.AppendChar('\n');
			}
			SendLevelThreeRequest(xml.GetText());
			return _result;
		}

		/// <summary>
		/// Submits the level one and two fields and parses a comma-separated reply by position into
		/// numbered response fields. It always returns 0.
		/// </summary>
		protected internal int ParseGatewayResponse()
		{
			int _result = 0;
			MergeLevelOneFields(false);
			TextBuilder eq;


			if (IsCardPresent)
			{
				AddField("Swiped", "1");
			}

			MergeLevelTwoFields(false);
			SubmitTransaction();

			ExecuteWithDelimiter(gatewayResponse.GetResponseText(), ',', true);

			// A reply with no values, or with a first value shorter than 5 characters, throws
			// error 512.
			if (inputValues.Count() == 0 || inputValues.LengthAt(0) < 5)
			{
				throw new EngineException(512, "Truncated response from Gateway.");
			}

			eq = new TextBuilder();
			TextBuilder bufTag = new TextBuilder();

			bufTag.SetText(inputValues.GetAt(0));
			// The first character of the first value maps Y to "0", N to "1" and U to "2". Any
			// other character goes to ProcessChar.
			switch (bufTag.CharAt(0))
			{
				case 'Y':
					OnFieldParsed(0, "0");
					eq.SetText(inputValues.GetAt(0));
					// For a Y reply containing a space after the first character, the last 6
					// characters of the first value become field 2.
					if (eq.IndexOf(" ") > 0)
					{
						bufTag.SetText(inputValues.GetAt(0));
						bufTag.Crop(inputValues.LengthAt(0) - 6, inputValues.LengthAt(0));
						OnFieldParsed(2, bufTag.GetText());
					}
					break;
				case 'N':
					OnFieldParsed(0, "1");
					break;
				case 'U':
					OnFieldParsed(0, "2");
					break;
				default:
					ProcessChar(0, bufTag.CharAt(0));
					break;
			}

			UpdateResponseStatus();

			// Field 1 receives the first value without its leading status character.
			bufTag.SetText(inputValues.GetAt(0));
			bufTag.Crop(1, inputValues.LengthAt(0));
			OnFieldParsed(1, bufTag.GetText());

			// For the second and third values longer than 5 characters, the second-to-last
			// character is passed to ProcessChar as field 5 and field 4 respectively.
			if (inputValues.LengthAt(1) > 5)
			{
				bufTag.SetText(inputValues.GetAt(1));
				ProcessChar(5, bufTag.CharAt(inputValues.LengthAt(1) - 2));
			}
			if (inputValues.LengthAt(2) > 5)
			{
				bufTag.SetText(inputValues.GetAt(2));
				ProcessChar(4, bufTag.CharAt(inputValues.LengthAt(2) - 2));
			}
			OnFieldParsed(6, inputValues.GetAt(3));
			OnFieldParsed(3, inputValues.GetAt(4));

			// Only the text after the first "=" of the sixth value is stored as field 7. It is
			// skipped when there is no "=" or it is the first character.
			bufTag.SetText(inputValues.GetAt(5));

			if (bufTag.IndexOf("=") > 0)
			{
				bufTag.RemoveLeading(bufTag.IndexOf("=") + 1);
				OnFieldParsed(7, bufTag.GetText());
			}
			return _result;
		}

		/// <summary>
		/// Writes an XML document whose elements depend on the transaction type, picks the endpoint
		/// when the default one is configured, sends it, and parses the reply with
		/// SendSlashDelimitedRequest. It always returns 0.
		/// </summary>
		protected internal int BuildEwayRequest()
		{
			int _result = 0;
			TextBuilder xml = new TextBuilder(), sb;

			// Type 3 clears the account data before any fields are read.
			if (GetTransactionType() == 3)
			{
				this.CardData.ClearAccountData();
			}

			xml.Append("<ewaygateway>");
			// Types 3, 2 and 5 each have their own element set. All other types send a full card
			// payment. The three empty option elements are always written.
			if (GetTransactionType() == 3)
			{
				//Refund
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(0), GetFieldValue(0), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(36), GetFieldValue(36), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(2), GetFieldValue(2), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(3), GetFieldValue(3), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(42), GetFieldValue(42), true);
				xml.Append("<ewayOption1></ewayOption1>");
				xml.Append("<ewayOption2></ewayOption2>");
				xml.Append("<ewayOption3></ewayOption3>");
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(1), GetFieldValue(1), true);
				this.valueWriter.WriteElement(xml, GetFieldName(40), GetFieldValue(40));
			}
			else if (GetTransactionType() == 2)
			{
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(0), GetFieldValue(0), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(36), GetFieldValue(36), true);
				xml.Append("<ewayAuthTrxnNumber>");
				xml.Append(GetNameOnCard());
				xml.Append("</ewayAuthTrxnNumber>");
				this.valueWriter.WriteElement(xml, GetFieldName(2), GetFieldValue(2));
				this.valueWriter.WriteElement(xml, GetFieldName(3), GetFieldValue(3));
				xml.Append("<ewayOption1></ewayOption1>");
				xml.Append("<ewayOption2></ewayOption2>");
				xml.Append("<ewayOption3></ewayOption3>");
			}
			else if (GetTransactionType() == 5)
			{
				//Void
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(0), GetFieldValue(0), true);
				xml.Append("<ewayAuthTrxnNumber>");
				xml.Append(GetNameOnCard());
				xml.Append("</ewayAuthTrxnNumber>");
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(36), GetFieldValue(36), true);
				xml.Append("<ewayOption1></ewayOption1>");
				xml.Append("<ewayOption2></ewayOption2>");
				xml.Append("<ewayOption3></ewayOption3>");
			}
			else
			{
				//Payment
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(0), GetFieldValue(0), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(36), GetFieldValue(36), true);
				this.valueWriter.WriteElement(xml, GetFieldName(14), GetFieldValue(14));
				this.valueWriter.WriteElement(xml, GetFieldName(15), GetFieldValue(15));
				this.valueWriter.WriteElement(xml, GetFieldName(22), GetFieldValue(22));
				this.valueWriter.WriteElement(xml, GetFieldName(16), GetFieldValue(16));
				this.valueWriter.WriteElement(xml, GetFieldName(20), GetFieldValue(20));
				this.valueWriter.WriteElement(xml, GetFieldName(40), GetFieldValue(40));
				this.valueWriter.WriteElement(xml, GetFieldName(39), GetFieldValue(39));
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(7), GetFieldValue(7), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(4), GetFieldValue(4), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(2), GetFieldValue(2), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(3), GetFieldValue(3), true);
				this.valueWriter.WriteRequiredElement(xml, GetFieldName(38), GetFieldValue(38), true);
				xml.Append("<ewayOption1></ewayOption1>");
				xml.Append("<ewayOption2></ewayOption2>");
				xml.Append("<ewayOption3></ewayOption3>");
				this.valueWriter.WriteElement(xml, GetFieldName(5), GetFieldValue(5));
			}
			xml.Append("</ewaygateway>");

			SetContentType("application/url-encoded");
			// The endpoint is rebuilt only when it equals the Header text. Any other configured
			// endpoint is used unchanged.
			if (CompareText(base.GetNameOnCard(), base.Header.GetText()) == 0)
			{
				sb = new TextBuilder();
				sb.SetText("https://www.eway.com.au/gateway");
				// The "_cvn" path variant is used for payment types other than 3, 2 and 5 when
				// field 5 is non-empty.
				if ((GetTransactionType() != 3 && GetTransactionType() != 2 && GetTransactionType() != 5) && (TextLength(GetFieldValue(5)) > 0))
				{
					sb.Append("_cvn");
				}
				// When GetCurrencyCode returns true, the test page path is used regardless of
				// transaction type.
				if (GetCurrencyCode())
				{
					sb.Append("/xmltest/TestPage.asp");
				}
				else if (GetTransactionType() == 3)
				{
					sb.Append("/xmlpaymentrefund.asp");
				}
				else if (GetTransactionType() == 1)
				{
					sb.Append("/xmlauth.asp");
				}
				else if (GetTransactionType() == 2)
				{
					sb.Append("/xmlauthcomplete.asp");
				}
				else if (GetTransactionType() == 5)
				{
					sb.Append("/xmlauthvoid.asp");
				}
				else
				{
					sb.Append("/xmlpayment.asp");
				}
				base.FindNameOnCard(sb.GetText());
			}
			SetPostData(xml.GetBytes());
			SendWithRetry();
			SendSlashDelimitedRequest(gatewayResponse.GetResponseText());
			return _result;
		}
	}
}
