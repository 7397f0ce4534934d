/*
 * Builds the outgoing fields for recurring-billing requests and stores the values parsed from
 * gateway replies, converting between the caller's canonical names (such as "Monthly" or "Weeks")
 * and each gateway's own lookup tables. GetFieldValue turns a request-field index into text from
 * the card, customer, shipping, bank-account and schedule objects. ApplyFieldValues or the XML
 * builders use that text to fill the request. ProcessSubscription resets the shared state,
 * dispatches on the gateway code to a builder, then restores the target URL and other saved
 * settings on both success and failure. After sending, the Append* parsers feed each reply value
 * through OnFieldParsed into response, bank and customer, and then set the success flag.
 */
using System;

namespace PaymentGateway
{
	internal sealed partial class GatewayRequest : GatewayAdapter
	{
		/// <summary>
		/// Returns the request text for one field index; every index from 0 to 65 has a case, and
		/// any other index throws 508. Several cases build their result in the shared outputBuffer,
		/// so each call overwrites what the previous call left there. Empty string means "nothing
		/// to send", and ApplyFieldValues relies on that to skip the field unless includeEmpty is
		/// set.
		/// </summary>
		protected internal string GetFieldValue(int index)
		{
			base.outputBuffer.Clear();
			// Creates empty card, customer and shipping objects on first use so that no case below
			// has to null-check them.
			if (cardData == null) cardData = new CardEntry("", -1, -1);
			if (customer == null) customer = new Customer();
			if (shippingAddress == null) shippingAddress = new ContactInfo();
			switch (index)
			{
			case 0:
				return base.GetAuthorisationCode();
			case 1:
				return base.GetCardType();
			case 2:
				// The month is only sent for keyed entry with a known month (not -1) and a
				// non-empty account number; it is zero-padded to two digits, so 3 becomes "03"
				// while 12 stays "12".
				if (((CardEntry)cardData).GetExpirationMonth() == -1 || !cardData.IsKeyedEntry() || TextLength(cardData.GetAccountNumber()) == 0)
				{
					return "";
				}
				base.outputBuffer.Clear();
				if (((CardEntry)cardData).GetExpirationMonth() < 10)
				{
					base.outputBuffer.Set("0");
				}
				base.outputBuffer.AppendNumber(((CardEntry)cardData).GetExpirationMonth());
				return base.outputBuffer.ToText();
			case 3:
				// The year uses the same rules as the month, so a year of 7 becomes "07" and 25
				// stays "25"; a four-digit year is appended unchanged.
				if (cardData.GetExpirationYear() == -1 || !cardData.IsKeyedEntry() || TextLength(cardData.GetAccountNumber()) == 0)
				{
					return "";
				}
				base.outputBuffer.Clear();
				if (cardData.GetExpirationYear() < 10)
				{
					base.outputBuffer.Set("0");
				}
				base.outputBuffer.AppendNumber(cardData.GetExpirationYear());
				return base.outputBuffer.ToText();
			case 4:
				if (cardData.IsKeyedEntry())
				{
					return cardData.GetAccountNumber();
				}
				return "";
			case 5:
				if (cardData.IsKeyedEntry())
				{
					return ((CardEntry)cardData).GetRawAccountData();
				}
				return "";
			case 6:
				// Indicator text comes from the IndicatorValues table, indexed by the card's
				// CVV-presence value, and only for keyed entry; an empty table or a "NULL"
				// RequestFields entry at this index sends nothing.
				if (base.IndicatorValues.Count() == 0)
				{
					return "";
				}
				if (CompareText(base.RequestFields.GetAt(index), "NULL") == 0)
				{
					return "";
				}
				if (cardData.IsKeyedEntry())
				{
					return base.IndicatorValues.GetAt(((CardEntry)cardData).GetCvvPresence());
				}
				return "";
			case 7:
				// When no full name is set, it is built as "First Last" and written back to the
				// customer, so later calls and case 18 see it; first "Ann" with last "Lee" gives
				// "Ann Lee", and a missing half leaves no stray space.
				if (TextLength(customer.GetFullName()) == 0)
				{
					base.outputBuffer.Set(customer.GetFirstName());
					if (base.outputBuffer.Length() > 0 && TextLength(customer.GetLastName()) > 0)
					{
						base.outputBuffer.Append(" ");
					}
					base.outputBuffer.Append(customer.GetLastName());
					customer.SetFullName(base.outputBuffer.ToText());
				}
				return customer.GetFullName();
			case 8:
				if (CompareText(base.RequestFields.GetAt(8), "NULL") == 0)
				{
					return "";
				}
				// A stored card-type index from 1 to 10 is looked up directly; any other value
				// falls back to detecting the type from the card data.
				if (cardData.GetCardTypeIndex() > 0 && cardData.GetCardTypeIndex() < 11)
				{
					return base.CardTypes.GetAt(cardData.GetCardTypeIndex());
				}
				int num = valueWriter.DetectCardType(cardData);
				// A detected index past the end of CardTypes sends nothing instead of indexing out
				// of range.
				if (num >= base.CardTypes.Count())
				{
					return "";
				}
				// A "NULL" table entry means the detected type has no code for this gateway; for
				// transaction types 0 and 1 that is an error (511), for other types the field is
				// just left empty.
				if (CompareText(base.CardTypes.GetAt(num), "NULL") == 0 && (TransactionType() == 0 || TransactionType() == 1))
				{
					throw new EngineException(511, "Invalid credit card type for this Gateway. Please see help file.");
				}
				if (CompareText(base.CardTypes.GetAt(num), "NULL") == 0)
				{
					return "";
				}
				return base.CardTypes.GetAt(num);
			case 9:
				// Track data goes out under index 9 when the entry data source is 0 and under
				// index 10 when it is 1 or 6; every other source sends neither.
				if (((CardEntry)cardData).GetEntryDataSource() == 0)
				{
					return cardData.GetTrackData();
				}
				return "";
			case 10:
				if (((CardEntry)cardData).GetEntryDataSource() == 1 || ((CardEntry)cardData).GetEntryDataSource() == 6)
				{
					return cardData.GetTrackData();
				}
				return "";
			case 11:
				return "";
			case 12:
				return "";
			case 13:
				// Indexes 13 to 18 send bank-account data only when IsAmountInvalid() is true;
				// otherwise they are empty.
				if (IsAmountInvalid())
				{
					return bankAccount.GetOwner();
				}
				return "";
			case 14:
				if (IsAmountInvalid())
				{
					return bankAccount.GetLabel();
				}
				return "";
			case 15:
				if (IsAmountInvalid())
				{
					if (AccountClasses.Count() == 0)
					{
						return "";
					}
					// The account class is looked up in the AccountClasses table; a "NULL" entry
					// means that class has no code and the field is left empty.
					if (CompareText(AccountClasses.GetAt(bankAccount.GetAccountClass()), "NULL") == 0)
					{
						return "";
					}
					return AccountClasses.GetAt(bankAccount.GetAccountClass());
				}
				return "";
			case 16:
				if (IsAmountInvalid())
				{
					if (AccountTypes.Count() == 0)
					{
						return "";
					}
					if (CompareText(AccountTypes.GetAt(bankAccount.GetAccountType()), "NULL") == 0)
					{
						return "";
					}
					return AccountTypes.GetAt(bankAccount.GetAccountType());
				}
				return "";
			case 17:
				if (IsAmountInvalid())
				{
					return bankAccount.GetNote();
				}
				return "";
			case 18:
				// The account identifier wins; otherwise the customer's full name, otherwise
				// "First Last" built the same way as case 7 (but not saved), and empty when no
				// name part is set.
				if (IsAmountInvalid())
				{
					if (TextLength(bankAccount.GetIdentifier()) > 0)
					{
						return bankAccount.GetIdentifier();
					}
					if (TextLength(customer.GetFullName()) <= 0 && TextLength(customer.GetFirstName()) <= 0 && TextLength(customer.GetLastName()) <= 0)
					{
						return "";
					}
					if (TextLength(customer.GetFullName()) > 0)
					{
						return customer.GetFullName();
					}
					base.outputBuffer.Clear();
					base.outputBuffer.Set(customer.GetFirstName());
					if (base.outputBuffer.Length() > 0 && TextLength(customer.GetLastName()) > 0)
					{
						base.outputBuffer.Append(" ");
					}
					base.outputBuffer.Append(customer.GetLastName());
					return base.outputBuffer.ToText();
				}
				return "";
			case 19:
				return InvoiceNumber();
			case 20:
				return OrderNumber();
			case 21:
				return ReferenceId();
			case 22:
				return PurchaseOrder();
			case 23:
				return StoreName();
			case 24:
				return customer.GetId();
			case 25:
				// When the RequestFields entry for last name (index 26) is "NULL", the first-name
				// field carries "First Last" so the surname still reaches the gateway; otherwise
				// only the first name is sent.
				if (CompareText(base.RequestFields.GetAt(26), "NULL") == 0)
				{
					base.outputBuffer.Set(customer.GetFirstName());
					if (base.outputBuffer.Length() > 0 && TextLength(customer.GetLastName()) > 0)
					{
						base.outputBuffer.Append(" ");
					}
					base.outputBuffer.Append(customer.GetLastName());
					return base.outputBuffer.ToText();
				}
				return customer.GetFirstName();
			case 26:
				return customer.GetLastName();
			case 27:
				return customer.GetAddress();
			case 28:
				return customer.GetAddress2();
			case 29:
				return customer.GetCity();
			case 30:
				return customer.GetState();
			case 31:
				return customer.GetZip();
			case 32:
				return customer.GetCountry();
			case 33:
				return customer.GetEmail();
			case 34:
				return customer.GetPhone();
			case 35:
				return customer.GetFax();
			case 36:
				// Shipping uses the same rule as case 25, keyed on the last-name entry at index
				// 37.
				if (CompareText(base.RequestFields.GetAt(37), "NULL") == 0)
				{
					base.outputBuffer.Set(shippingAddress.GetFirstName());
					if (base.outputBuffer.Length() > 0 && TextLength(shippingAddress.GetLastName()) > 0)
					{
						base.outputBuffer.Append(" ");
					}
					base.outputBuffer.Append(shippingAddress.GetLastName());
					return base.outputBuffer.ToText();
				}
				return shippingAddress.GetFirstName();
			case 37:
				return shippingAddress.GetLastName();
			case 38:
				return shippingAddress.GetAddress();
			case 39:
				return shippingAddress.GetAddress2();
			case 40:
				return shippingAddress.GetCity();
			case 41:
				return shippingAddress.GetState();
			case 42:
				return shippingAddress.GetZip();
			case 43:
				return shippingAddress.GetCountry();
			case 44:
				return shippingAddress.GetEmail();
			case 45:
				return shippingAddress.GetPhone();
			case 51:
				return ConvertDateForRequest(card.GetEndDate());
			case 47:
				// With no IntervalUnits table the unit passes through unchanged. Otherwise the
				// D/Day/Days, W/Week/Weeks, M/Month/Months and Y/Year/Years spellings map to table
				// slots 0 to 3, and any other text passes through; OnFieldParsed index 23 performs
				// the reverse mapping.
				if (base.IntervalUnits.Count() == 0)
				{
					return card.GetFrequencyUnit();
				}
				if (CompareText(card.GetFrequencyUnit(), "D") == 0 || CompareText(card.GetFrequencyUnit(), "Day") == 0 || CompareText(card.GetFrequencyUnit(), "Days") == 0)
				{
					base.outputBuffer.Set(base.IntervalUnits.GetAt(0));
				}
				else if (CompareText(card.GetFrequencyUnit(), "W") == 0 || CompareText(card.GetFrequencyUnit(), "Week") == 0 || CompareText(card.GetFrequencyUnit(), "Weeks") == 0)
				{
					base.outputBuffer.Set(base.IntervalUnits.GetAt(1));
				}
				else if (CompareText(card.GetFrequencyUnit(), "M") == 0 || CompareText(card.GetFrequencyUnit(), "Month") == 0 || CompareText(card.GetFrequencyUnit(), "Months") == 0)
				{
					base.outputBuffer.Set(base.IntervalUnits.GetAt(2));
				}
				else if (CompareText(card.GetFrequencyUnit(), "Y") == 0 || CompareText(card.GetFrequencyUnit(), "Year") == 0 || CompareText(card.GetFrequencyUnit(), "Years") == 0)
				{
					base.outputBuffer.Set(base.IntervalUnits.GetAt(3));
				}
				else
				{
					base.outputBuffer.Set(card.GetFrequencyUnit());
				}
				// A slot holding "NULL" means the gateway has no code for that unit, so the
				// request is refused with 593 rather than sending the marker.
				if (base.outputBuffer.IsEqualTo("NULL"))
				{
					throw new EngineException(593, "Invalid PaymentSchedule FrequencyUnit value specified.");
				}
				return base.outputBuffer.ToText();
			case 48:
				// Canonical frequency names map to IntervalNames slots 0 to 10 in the order None,
				// Daily, Weekly, BiWeekly, FourWeeks, SemiMonthly, Monthly, BiMonthly, Quarterly,
				// SemiAnnually, Annually; unknown names pass through, and a "NULL" slot is
				// rejected with 593.
				if (base.IntervalNames.Count() == 0)
				{
					return card.GetFrequency();
				}
				if (CompareText(card.GetFrequency(), "None") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(0));
				}
				else if (CompareText(card.GetFrequency(), "Daily") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(1));
				}
				else if (CompareText(card.GetFrequency(), "Weekly") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(2));
				}
				else if (CompareText(card.GetFrequency(), "BiWeekly") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(3));
				}
				else if (CompareText(card.GetFrequency(), "FourWeeks") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(4));
				}
				else if (CompareText(card.GetFrequency(), "SemiMonthly") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(5));
				}
				else if (CompareText(card.GetFrequency(), "Monthly") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(6));
				}
				else if (CompareText(card.GetFrequency(), "BiMonthly") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(7));
				}
				else if (CompareText(card.GetFrequency(), "Quarterly") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(8));
				}
				else if (CompareText(card.GetFrequency(), "SemiAnnually") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(9));
				}
				else if (CompareText(card.GetFrequency(), "Annually") == 0)
				{
					base.outputBuffer.Set(base.IntervalNames.GetAt(10));
				}
				else
				{
					base.outputBuffer.Set(card.GetFrequency());
				}
				if (base.outputBuffer.IsEqualTo("NULL"))
				{
					throw new EngineException(593, "Invalid PaymentSchedule Frequency value specified.");
				}
				return base.outputBuffer.ToText();
			case 46:
				return card.GetAmount();
			case 50:
				return ConvertDateForRequest(card.GetStartDate());
			case 49:
				// A zero count is treated as unset and sent as empty; any other value is written
				// as plain decimal text, so 12 becomes "12". Case 53 follows the same rule.
				if (card.GetFirst() == 0)
				{
					return "";
				}
				base.outputBuffer.Clear();
				base.outputBuffer.AppendNumber(card.GetFirst());
				return base.outputBuffer.ToText();
			case 52:
				return card.GetTrialAmount();
			case 53:
				if (card.GetSecond() == 0)
				{
					return "";
				}
				base.outputBuffer.Clear();
				base.outputBuffer.AppendNumber(card.GetSecond());
				return base.outputBuffer.ToText();
			case 54:
				if (CompareText(base.RequestFields.GetAt(54), "NULL") == 0)
				{
					return "";
				}
				// The operation name is picked from Operations by transaction type;
				// BuildSubscriptionXml also uses it as the XML root element name.
				return Operations.GetAt(TransactionType());
			case 55:
				return base.GetCurrencyCode();
			case 56:
				return GetHashSecret();
			case 57:
				return GetFieldCount();
			case 58:
				return GetCardType();
			case 59:
				return GetAuthorisationCode();
			case 60:
				return GetNameOnCard();
			case 61:
				return FormatLevel2Flags(false);
			case 62:
				if (CompareText(base.RequestFields.GetAt(62), "NULL") == 0)
				{
					return "";
				}
				if (base.Flags.Count() == 0)
				{
					return "";
				}
				// Flags is indexed by the boolean from GetCurrencyCode(): slot 1 when true, slot 0
				// when false.
				return base.Flags.GetAt(GetCurrencyCode() ? 1 : 0);
			case 63:
				if (EntryClasses.Count() == 0)
				{
					return "";
				}
				// EntryClasses is indexed by GetGatewayCode(); an empty table or a "NULL" entry
				// sends nothing.
				if (CompareText(EntryClasses.GetAt(GetGatewayCode()), "NULL") == 0)
				{
					return "";
				}
				return EntryClasses.GetAt(GetGatewayCode());
			case 64:
				return DeviceId();
			case 65:
				return SessionKey();
			default:
				throw new EngineException(508, "Error Indexing FieldVals.");
			}
		}

		/// <summary>
		/// Returns a stored reply value by response index for callers that read results. Indexes 7
		/// and 11 are always empty, and index 25 is rendered from the numeric payment count.
		/// Indexes not listed throw 508.
		/// </summary>
		protected internal string GetResponseValue(int index)
		{
			switch (index)
			{
			case 2:
				return response.GetText();
			case 7:
				return "";
			case 5:
				return response.GetCvvResult();
			case 0:
				return response.GetCode();
			case 4:
				return response.GetAvsResult();
			case 9:
				return response.GetApprovedAmount();
			case 10:
				return response.GetErrorCode();
			case 6:
				return response.GetInvoiceNumber();
			case 8:
				return response.GetTransactionId();
			case 1:
				return response.GetRawResponse();
			case 3:
				return response.GetApprovalCode();
			case 12:
				return response.GetErrorText();
			case 11:
				return "";
			case 27:
				return bank.GetStartDate();
			case 23:
				return bank.GetFrequencyUnit();
			case 24:
				return bank.GetFrequency();
			case 22:
				return bank.GetAmount();
			case 26:
				return bank.GetEndDate();
			case 20:
				return bank.GetSubscriptionId();
			case 21:
				return bank.GetStatus();
			case 25:
				base.outputBuffer.Clear();
				base.outputBuffer.AppendNumber(bank.GetPaymentCount());
				return base.outputBuffer.ToText();
			default:
				throw new EngineException(508, "Error Indexing ResponseVals.");
			}
		}

		/// <summary>
		/// Stores one value parsed from a gateway reply under its response index and always returns
		/// 0. The text is first stripped of CR, LF and double quotes and then has its entities
		/// decoded, so quoted or line-broken reply values land as plain text. Indexes 0 to 12 fill
		/// response, 20 to 34 fill bank, and 35 to 47 fill customer; unknown indexes throw 508.
		/// </summary>
		protected internal override int OnFieldParsed(int index, string value)
		{
			int result = 0;
			TextBuilder cleaned = new TextBuilder();
			cleaned.Set(value);
			cleaned.RemoveAll('\r');
			cleaned.RemoveAll('\n');
			cleaned.RemoveAll('"');
			valueWriter.DecodeEntities(cleaned);
			switch (index)
			{
			case 2:
				response.SetText(cleaned.ToText());
				break;
			case 7:
				break;
			case 5:
				response.SetCvvResult(cleaned.ToText());
				break;
			case 0:
				response.SetCode(cleaned.ToText());
				break;
			case 4:
				response.SetAvsResult(cleaned.ToText());
				break;
			case 9:
				response.SetApprovedAmount(cleaned.ToText());
				break;
			case 10:
				response.SetErrorCode(cleaned.ToText());
				break;
			case 6:
				response.SetInvoiceNumber(cleaned.ToText());
				break;
			case 8:
				response.SetTransactionId(cleaned.ToText());
				break;
			case 1:
				response.SetRawResponseField(cleaned.ToText());
				break;
			case 3:
				response.SetApprovalCode(cleaned.ToText());
				break;
			case 12:
				response.SetErrorText(cleaned.ToText());
				break;
			case 11:
				break;
			case 29:
				bank.SetCustomerId(cleaned.ToText());
				break;
			case 30:
				bank.SetPaymentMethod(cleaned.ToText());
				break;
			case 28:
				bank.SetDescription(cleaned.ToText());
				break;
			case 27:
				// Dates from the reply are converted by ConvertDateFromResponse before being
				// stored; the same applies to indexes 26, 33 and 34.
				bank.SetStartDate(ConvertDateFromResponse(cleaned.ToText()));
				break;
			case 23:
				// This reverses the unit mapping of GetFieldValue case 47. A value equal to
				// IntervalUnits slot 0 to 3 is stored as "Days", "Weeks", "Months" or "Years", so
				// callers see one spelling whatever the gateway used; unmatched text is stored as
				// received.
				if (base.IntervalUnits.Count() == 0)
				{
					bank.SetFrequencyUnit(cleaned.ToText());
					break;
				}
				if (CompareText(base.IntervalUnits.GetAt(0), cleaned.ToText()) == 0)
				{
					bank.SetFrequencyUnit("Days");
					break;
				}
				if (CompareText(base.IntervalUnits.GetAt(1), cleaned.ToText()) == 0)
				{
					bank.SetFrequencyUnit("Weeks");
					break;
				}
				if (CompareText(base.IntervalUnits.GetAt(2), cleaned.ToText()) == 0)
				{
					bank.SetFrequencyUnit("Months");
					break;
				}
				if (CompareText(base.IntervalUnits.GetAt(3), cleaned.ToText()) == 0)
				{
					bank.SetFrequencyUnit("Years");
					break;
				}
				bank.SetFrequencyUnit(cleaned.ToText());
				break;
			case 24:
				// This reverses the frequency mapping of GetFieldValue case 48: a match with
				// IntervalNames slot k stores the k-th canonical name, and unmatched text is kept
				// as is.
				if (base.IntervalNames.Count() == 0)
				{
					bank.SetFrequency(cleaned.ToText());
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(0), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("None");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(1), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("Daily");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(2), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("Weekly");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(3), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("BiWeekly");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(4), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("FourWeeks");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(5), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("SemiMonthly");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(6), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("Monthly");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(7), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("BiMonthly");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(8), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("Quarterly");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(9), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("SemiAnnually");
					break;
				}
				if (CompareText(base.IntervalNames.GetAt(10), cleaned.ToText()) == 0)
				{
					bank.SetFrequency("Annually");
					break;
				}
				bank.SetFrequency(cleaned.ToText());
				break;
			case 33:
				bank.SetNextPaymentDate(ConvertDateFromResponse(cleaned.ToText()));
				break;
			case 34:
				bank.SetLastPaymentDate(ConvertDateFromResponse(cleaned.ToText()));
				break;
			case 22:
				bank.SetAmount(cleaned.ToText());
				break;
			case 32:
				bank.SetTotalPayments(cleaned.ToText());
				break;
			case 26:
				bank.SetEndDate(ConvertDateFromResponse(cleaned.ToText()));
				break;
			case 20:
				bank.SetSubscriptionId(cleaned.ToText());
				break;
			case 21:
				bank.SetStatus(cleaned.ToText());
				break;
			case 31:
				bank.SetTrialAmount(cleaned.ToText());
				break;
			case 25:
				bank.SetPaymentCount(cleaned.ToText());
				break;
			case 35:
				customer.SetId(cleaned.ToText());
				break;
			case 36:
				customer.SetFullName(cleaned.ToText());
				break;
			case 37:
				customer.SetFirstName(cleaned.ToText());
				break;
			case 38:
				customer.SetLastName(cleaned.ToText());
				break;
			case 39:
				customer.SetAddress(cleaned.ToText());
				break;
			case 40:
				customer.SetAddress2(cleaned.ToText());
				break;
			case 41:
				customer.SetCity(cleaned.ToText());
				break;
			case 42:
				customer.SetState(cleaned.ToText());
				break;
			case 43:
				customer.SetZip(cleaned.ToText());
				break;
			case 44:
				customer.SetCountry(cleaned.ToText());
				break;
			case 45:
				customer.SetEmail(cleaned.ToText());
				break;
			case 46:
				customer.SetPhone(cleaned.ToText());
				break;
			case 47:
				customer.SetFax(cleaned.ToText());
				break;
			default:
				throw new EngineException(508, "Error Indexing ResponseVals.");
			}
			return result;
		}

		/// <summary>
		/// Adds a name/value pair for each request field whose config name is neither "NULL" nor
		/// "FILLER", then adds every extra request key. Empty values are skipped unless
		/// includeEmpty is true. Always returns 0.
		/// </summary>
		private int ApplyFieldValues(bool includeEmpty)
		{
			int result = 0;
			for (int num = 0; num < base.RequestFields.Count(); num++)
			{
				// When FormatValues slot 3 is not "NULL", the month and year fields (2 and 3) are
				// rendered by FormatExpirationDate instead of the plain padded values from
				// GetFieldValue.
				if ((num == 2 || num == 3) && CompareText(FormatValues.GetAt(3), "NULL") != 0)
				{
					if (CompareText(GetConfigValue(num), "NULL") != 0 && CompareText(GetConfigValue(num), "FILLER") != 0)
					{
						TextBuilder formatted = new TextBuilder();
						formatted.Set(FormatExpirationDate(num));
						if (includeEmpty || formatted.Length() > 0)
						{
							AddRequestPair(GetConfigValue(num), formatted.ToText());
						}
					}
				}
				else if ((includeEmpty || TextLength(GetFieldValue(num)) > 0) && CompareText(GetConfigValue(num), "NULL") != 0 && CompareText(GetConfigValue(num), "FILLER") != 0)
				{
					AddRequestPair(GetConfigValue(num), GetFieldValue(num));
				}
			}
			// Extra key/value pairs from requestKeys go after the mapped fields, so they follow
			// all of them in the request.
			for (int num2 = 0; num2 < requestKeys.Count(); num2++)
			{
				if (includeEmpty || TextLength(GetRequestValue(num2)) > 0)
				{
					AddRequestPair(((PaymentGatewayBase)this).GetRequestKey(num2), GetRequestValue(num2));
				}
			}
			return result;
		}

		/// <summary>
		/// POSTs the request to the URL returned by base.GetNameOnCard(). Post data is replaced by
		/// rawRequest only when rawRequest is non-empty; otherwise whatever a builder set earlier
		/// is sent. The raw reply is copied into response on success and before rethrowing a
		/// failure, so it stays readable after an exception.
		/// </summary>
		private int SubmitRequest()
		{
			int result = 0;
			try
			{
				if (base.rawRequest.Length() > 0)
				{
					SetPostData(base.rawRequest.ToBytes());
				}
				SetTargetUrl(base.GetNameOnCard());
				PostRequest(2);
			}
			catch (EngineException ex)
			{
				response.SetRawResponse(base.GetEncodedResponse());
				throw ex;
			}
			response.SetRawResponse(base.GetEncodedResponse());
			return result;
		}

		/// <summary>
		/// Uses SubmitRequest's POST when rawRequest has content and otherwise issues a GET to the
		/// same URL; the raw reply is recorded on both paths, including failures.
		/// </summary>
		private int SubmitWithFallback()
		{
			int result = 0;
			try
			{
				if (base.rawRequest.Length() > 0)
				{
					SubmitRequest();
				}
				else
				{
					SetTargetUrl(base.GetNameOnCard());
					GetRequest();
				}
			}
			catch (EngineException ex)
			{
				response.SetRawResponse(base.GetEncodedResponse());
				throw ex;
			}
			response.SetRawResponse(base.GetEncodedResponse());
			return result;
		}

		/// <summary>
		/// Parses a query-string reply into the main response paths and then sets the success flag.
		/// For transaction type 3 it clears the form-field buffers and parses the same text again
		/// with ProfilePaths, passing 20, the first of OnFieldParsed's bank and customer indexes.
		/// </summary>
		private int AppendValue(string text)
		{
			int result = 0;
			ParseQueryString(base.ResponsePaths, text);
			UpdateDecimalPoint();
			if (TransactionType() == 3)
			{
				fieldNames.Clear();
				fieldValues.Clear();
				ParseFormFields(ProfilePaths, text, 20);
			}
			return result;
		}

		/// <summary>
		/// Same flow as AppendValue for replies split on the separator character; for transaction
		/// type 3 the text is split a second time against ProfilePaths.
		/// </summary>
		private int AppendFieldWithSeparator(string text, char separator, bool flag)
		{
			int result = 0;
			SplitValues(base.ResponsePaths, text, separator, flag);
			UpdateDecimalPoint();
			if (TransactionType() == 3)
			{
				SplitValues(this.ProfilePaths, text, separator, flag);
			}
			return result;
		}

		/// <summary>
		/// Same flow for XML replies, reading element paths joined with "/"; for transaction type 3
		/// it also reads the profile fields starting at index 20.
		/// </summary>
		private int AppendWithSlash(string text)
		{
			int result = 0;
			ParseXmlResponse(base.ResponsePaths, text, "/");
			UpdateDecimalPoint();
			if (TransactionType() == 3)
			{
				ParseXmlFields(this.ProfilePaths, text, "/", 20);
			}
			return result;
		}

		/// <summary>
		/// Sets the response flag to true only when the parsed response code appears in
		/// SuccessValues, so it must run after the code has been stored by OnFieldParsed index 0.
		/// Always returns 0.
		/// </summary>
		private int UpdateDecimalPoint()
		{
			if (base.SuccessValues.IndexOf(response.GetCode()) >= 0)
			{
				response.SetFlag(true);
			}
			else
			{
				response.SetFlag(false);
			}
			return 0;
		}

		/// <summary>
		/// Checks request values before anything is built, throwing on the first problem. The
		/// FormatValues slot 0 setting decides the amount format: "True" requires a decimal point,
		/// so "1000" fails; "False" forbids one, so "10.00" fails. Any other setting, or an empty
		/// amount, skips the check.
		/// </summary>
		private int ValidateAmounts()
		{
			int result = 0;
			ValidateTransactionType(TransactionType());
			if (SendReceipt())
			{
				base.ValidateCheckDigit(bankAccount.GetOwner());
			}
			// When the RequestFields entry at 47 is not "NULL", the schedule frequency text must
			// parse as an integer, or 593 is thrown.
			if (CompareText(base.RequestFields.GetAt(47), "NULL") != 0)
			{
				bool flag = valueWriter.IsInteger(card.GetFrequency());
				if (!flag)
				{
					throw new EngineException(593, "PaymentScheduleFrequency must be an integer value for this gateway.");
				}
			}
			if (CompareText(FormatValues.GetAt(0), "True") == 0 && bodyText.Length() > 0)
			{
				bool flag = bodyText.IndexOf(".") == -1;
				if (flag)
				{
					throw new EngineException(511, "TransactionAmount must be specified with a decimal point.");
				}
			}
			else if (CompareText(FormatValues.GetAt(0), "False") == 0 && bodyText.Length() > 0 && bodyText.IndexOf(".") != -1)
			{
				throw new EngineException(511, "TransactionAmount must be formatted as the number of pennies with no decimal point.");
			}
			// The recurring amount from the card object goes through the same decimal-point rule
			// as the transaction amount above.
			TextBuilder recurAmount;
			(recurAmount = new TextBuilder()).Set(card.GetAmount());
			if (CompareText(FormatValues.GetAt(0), "True") == 0 && recurAmount.Length() > 0)
			{
				bool flag = recurAmount.IndexOf(".") == -1;
				if (flag)
				{
					throw new EngineException(511, "RecurAmount must be specified with a decimal point.");
				}
			}
			else if (CompareText(FormatValues.GetAt(0), "False") == 0 && recurAmount.Length() > 0 && recurAmount.IndexOf(".") != -1)
			{
				throw new EngineException(511, "RecurAmount must be formatted as the number of pennies with no decimal point.");
			}
			return result;
		}

		/// <summary>
		/// Runs one recurring-billing operation from start to finish and returns 0. It first saves
		/// the values it will restore, then validates and loads the request pairs. Next it clears
		/// the response, bank, parse buffers and XML reader so nothing carries over from a previous
		/// call, and fixes the HTTP settings. It then hands control to the builder for the current
		/// gateway code. Gateway codes with no case do nothing after the setup.
		/// </summary>
		private int ProcessSubscription()
		{
			int result = 0;
			TextBuilder savedHashSecret = new TextBuilder();
			savedHashSecret.Set(GetHashSecret());
			// FindCurrencyExponent("") is called only when GetNameOnCard() is non-empty, the
			// gateway code is positive, and the RequestFields entries at 60 and 56 are equal; the
			// saved GetHashSecret value is handed back to it at the end.
			if (TextLength(GetNameOnCard()) > 0 && ((PaymentGatewayBase)this).GetGatewayCode() > 0 && CompareText(base.RequestFields.GetAt(60), base.RequestFields.GetAt(56)) == 0)
			{
				FindCurrencyExponent("");
			}
			// A zero gateway code is rejected with 510 before any state is reset.
			if (base.gatewayCode == 0)
			{
				throw new EngineException(510, "Must specify gateway");
			}
			if (IsAmountInvalid())
			{
				cardData.Prepare();
			}
			ValidateAmounts();
			LoadRequestPairs(requestPairs);
			TextBuilder defaultContentType = new TextBuilder();
			TextBuilder savedNameOnCard = new TextBuilder();
			response.Reset();
			bank.Reset();
			fieldNames.Clear();
			fieldValues.Clear();
			inputValues.Clear();
			// For transaction type 3, customer data is cleared so the reply can refill it, except
			// for gateway codes 61 and 88.
			if (TransactionType() == 3 && ((PaymentGatewayBase)this).GetGatewayCode() != 61 && ((PaymentGatewayBase)this).GetGatewayCode() != 88)
			{
				customer.Reset();
			}
			xmlReader.Reset();
			// Redirects are turned off, the request mode is set to 2 and the timeout to 0; the
			// current content type is recorded as the original so it can be restored.
			SetFollowRedirects(0);
			defaultContentType.Set(GetContentType());
			SetRequestMode(2);
			SetTimeout(0);
			SetOriginalContentType(defaultContentType.ToText());
			// Builders may change the target URL, so the value of base.GetNameOnCard() is saved
			// here and reapplied afterwards.
			savedNameOnCard.Set(base.GetNameOnCard());
			try
			{
				switch (((PaymentGatewayBase)this).GetGatewayCode())
				{
				case 1:
					BuildSubscriptionXml();
					break;
				case 2:
					ProcessResponse();
					break;
				case 4:
				case 42:
					SetRecurringAmounts();
					break;
				case 6:
					SendNameValueRequest();
					break;
				case 7:
					VerifyResponseHash();
					break;
				case 8:
					ReadResponseFields();
					break;
				case 9:
					BuildRecurringRequest();
					break;
				case 15:
				case 30:
				case 44:
					BuildTransactionUrl();
					break;
				case 16:
					PrepareRequestHeader();
					break;
				case 21:
				case 66:
					BuildOrderFormXml();
					break;
				case 23:
					BuildProfileRequest();
					break;
				case 24:
				case 33:
				case 34:
				case 41:
					BuildOrderXml();
					break;
				case 25:
				case 52:
					BuildMonerisRequest();
					break;
				case 28:
				case 54:
				case 74:
				case 83:
					ClearTransactionState();
					break;
				case 31:
				case 87:
					BuildTransactionCatalogRequest();
					break;
				case 35:
				case 36:
					SendFormRequest();
					break;
				case 37:
					SubmitSubscriptionRequest();
					break;
				case 38:
					BuildManageRebillSoap();
					break;
				case 49:
					SubmitSslUser();
					break;
				case 53:
					SubmitBeanstreamTransaction();
					break;
				case 61:
					BuildCustomerRequest();
					break;
				case 63:
					BuildLitleRequest();
					break;
				case 70:
					BuildPayTraceRequest();
					break;
				case 73:
					BuildGoToBillingRequest();
					break;
				case 85:
					BuildCimRequestXml();
					break;
				case 88:
					SendSoapRequest();
					break;
				case 90:
					BuildRecurringInquirySoap();
					break;
				}
			}
			catch (EngineException ex)
			{
				// The restore steps run before rethrowing and again on success, so a failed call
				// leaves the URL, the saved secret and the empty API login the same as a
				// successful one.
				base.FindNameOnCard(savedNameOnCard.ToText());
				FindCurrencyExponent(savedHashSecret.ToText());
				SetApiLogin("");
				throw ex;
			}
			base.FindNameOnCard(savedNameOnCard.ToText());
			FindCurrencyExponent(savedHashSecret.ToText());
			SetApiLogin("");
			return result;
		}

		/// <summary>
		/// Builds an XML subscription request, posts it, and parses the reply by "/" paths even
		/// when the post fails. The root element is named after the operation from
		/// GetFieldValue(54), and the closing tag repeats it so the two always match. Each element
		/// name comes from GetConfigValue and each value from GetFieldValue at the same index.
		/// </summary>
		private int BuildSubscriptionXml()
		{
			int result = 0;
			TextBuilder xml = new TextBuilder();
			TextBuilder section = new TextBuilder();
			xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
			xml.Append("<");
			xml.Append(GetFieldValue(54));
			xml.Append(" xmlns=\"AnetApi/xml/v1/schema/AnetApiSchema.xsd\">\n");
			xml.Append("<merchantAuthentication>\n");
			valueWriter.WriteElement(xml, GetConfigValue(0), GetFieldValue(0));
			valueWriter.WriteElement(xml, GetConfigValue(1), GetFieldValue(1));
			xml.Append("\n</merchantAuthentication>\n");
			valueWriter.WriteElement(xml, GetConfigValue(56), GetFieldValue(56));
			valueWriter.WriteElement(xml, GetConfigValue(60), GetFieldValue(60));
			// Only transaction types 0 and 1 get a subscription body; other types send just the
			// authentication and the fields 56 and 60.
			if (TransactionType() == 0 || TransactionType() == 1)
			{
				xml.Append("<subscription>\n");
				valueWriter.WriteElement(xml, GetConfigValue(57), GetFieldValue(57));
				xml.Append("\n<paymentSchedule>\n");
				// Transaction type 1 leaves out the interval block, so only the start date and
				// counts go into paymentSchedule.
				if (TransactionType() != 1)
				{
					xml.Append("<interval>\n");
					valueWriter.WriteElement(xml, GetConfigValue(48), GetFieldValue(48));
					valueWriter.WriteElement(xml, GetConfigValue(47), GetFieldValue(47));
					xml.Append("\n</interval>\n");
				}
				valueWriter.WriteElement(xml, GetConfigValue(50), GetFieldValue(50));
				valueWriter.WriteElement(xml, GetConfigValue(49), GetFieldValue(49));
				valueWriter.WriteElement(xml, GetConfigValue(53), GetFieldValue(53));
				xml.Append("\n</paymentSchedule>\n");
				valueWriter.WriteElement(xml, GetConfigValue(46), GetFieldValue(46));
				valueWriter.WriteElement(xml, GetConfigValue(52), GetFieldValue(52));
				xml.Append("\n<payment>\n");
				// A non-empty bank-account label selects the bankAccount payment block; otherwise
				// card data is sent, with the expiry written by FormatExpirationDate.
				if (TextLength(bankAccount.GetLabel()) > 0)
				{
					xml.Append("<bankAccount>\n");
					// Account type 0 combined with account class 1 is sent as the literal
					// "business checking" instead of the AccountTypes table value.
					if (bankAccount.GetAccountType() == 0 && bankAccount.GetAccountClass() == 1)
					{
						valueWriter.WriteElement(xml, GetConfigValue(16), "business checking");
					}
					else
					{
						valueWriter.WriteElement(xml, GetConfigValue(16), GetFieldValue(16));
					}
					valueWriter.WriteElement(xml, GetConfigValue(13), GetFieldValue(13));
					valueWriter.WriteElement(xml, GetConfigValue(14), GetFieldValue(14));
					valueWriter.WriteElement(xml, GetConfigValue(18), GetFieldValue(18));
					valueWriter.WriteElement(xml, GetConfigValue(63), GetFieldValue(63));
					valueWriter.WriteElement(xml, GetConfigValue(17), GetFieldValue(17));
					xml.Append("\n</bankAccount>\n");
				}
				else
				{
					xml.Append("<creditCard>\n");
					valueWriter.WriteElement(xml, GetConfigValue(4), GetFieldValue(4));
					valueWriter.WriteElement(xml, GetConfigValue(2), FormatExpirationDate(2));
					valueWriter.WriteElement(xml, GetConfigValue(5), GetFieldValue(5));
					xml.Append("\n</creditCard>\n");
				}
				xml.Append("</payment>\n");
				// Each of the order, customer, billTo and shipTo groups is written into the
				// reusable section buffer and then wrapped in its named element; the buffer is
				// cleared before each group.
				section.Clear();
				valueWriter.WriteElement(section, GetConfigValue(59), GetFieldValue(59));
				valueWriter.WriteElement(section, GetConfigValue(58), GetFieldValue(58));
				valueWriter.WriteElement(xml, "order", section.ToText());
				section.Clear();
				valueWriter.WriteElement(section, GetConfigValue(24), GetFieldValue(24));
				valueWriter.WriteElement(section, GetConfigValue(33), GetFieldValue(33));
				valueWriter.WriteElement(section, GetConfigValue(34), GetFieldValue(34));
				valueWriter.WriteElement(section, GetConfigValue(35), GetFieldValue(35));
				valueWriter.WriteElement(xml, "customer", section.ToText());
				section.Clear();
				valueWriter.WriteElement(section, GetConfigValue(25), GetFieldValue(25));
				valueWriter.WriteElement(section, GetConfigValue(26), GetFieldValue(26));
				valueWriter.WriteElement(section, GetConfigValue(27), GetFieldValue(27));
				valueWriter.WriteElement(section, GetConfigValue(29), GetFieldValue(29));
				valueWriter.WriteElement(section, GetConfigValue(30), GetFieldValue(30));
				valueWriter.WriteElement(section, GetConfigValue(31), GetFieldValue(31));
				valueWriter.WriteElement(section, GetConfigValue(32), GetFieldValue(32));
				valueWriter.WriteElement(xml, "billTo", section.ToText());
				section.Clear();
				valueWriter.WriteElement(section, GetConfigValue(36), GetFieldValue(36));
				valueWriter.WriteElement(section, GetConfigValue(37), GetFieldValue(37));
				valueWriter.WriteElement(section, GetConfigValue(38), GetFieldValue(38));
				valueWriter.WriteElement(section, GetConfigValue(40), GetFieldValue(40));
				valueWriter.WriteElement(section, GetConfigValue(41), GetFieldValue(41));
				valueWriter.WriteElement(section, GetConfigValue(42), GetFieldValue(42));
				valueWriter.WriteElement(section, GetConfigValue(43), GetFieldValue(43));
				valueWriter.WriteElement(xml, "shipTo", section.ToText());
				xml.Append("</subscription>\n");
			}
			xml.Append("</");
			xml.Append(GetFieldValue(54));
			xml.Append(">");
			SetContentType("text/xml");
			SetPostData(xml.ToBytes());
			// The reply is parsed in both paths, so response fields such as error text are filled
			// before an exception reaches the caller.
			try
			{
				SubmitRequest();
				AppendWithSlash(response.GetResponseText());
			}
			catch (EngineException ex)
			{
				AppendWithSlash(response.GetResponseText());
				throw ex;
			}
			return result;
		}
	}
}
