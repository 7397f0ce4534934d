/*
 * Builds XML, SOAP or name/value requests for several gateway message formats, submits them, and
 * copies fields from the replies back onto this object. The customer-profile path picks a root
 * element name from TransactionType and AuthNetCimRequestType, writes the matching body, submits
 * it, and for create and get calls counts the returned payment profiles and shipping addresses
 * before loading the selected entries into customer, bankAccount and shippingAddress. The counters
 * deliveryMethod and recurrenceType and the indexes paymentMode and recurrenceInterval are shared
 * by these steps, so they are reset at the start of every profile request. Other methods build an
 * order-form document, a recurring or purchase parameter set, and a SOAP envelope of name=value
 * pairs.
 */
using System;

namespace PaymentGateway
{
  
    internal sealed partial class GatewayRequest : GatewayAdapter
    {
		/// <summary>
		/// Sends one customer-profile request and returns 0. The work runs in three passes that
		/// must agree: the first picks the root element name, the second writes the body, and the
		/// third reads the reply. Each pass branches on TransactionType (0 create, 1 update, 2
		/// delete, 3 get) and AuthNetCimRequestType (0 profile, 1 payment profile, 2 shipping
		/// address), so a new combination has to be added to all three passes or the root name,
		/// body and reply handling will disagree.
		/// </summary>
		private int BuildCimRequestXml()
		{
			int a = 0;

			int nameLength;
			int accountType;
			
			TextBuilder requestName = null;
			TextBuilder xml = null;
			TextBuilder section = null;
			
			// The counts and indexes are reset before anything else because ParseProfileIndexes
			// counts upward from deliveryMethod and recurrenceType and the Load methods read the
			// indexes; without the reset a second get would start counting from the totals left by
			// the previous request.
			deliveryMethod = 0;
			paymentMode = 1;
			recurrenceType = 0;
			recurrenceInterval = 1;
			
			requestName = new TextBuilder();
			
			bool actionMatch;
			bool profileMatch;
			bool paymentMatch;
			bool shippingMatch;
			
			// A TransactionType outside 0 to 3, or a request type outside 0 to 2, sets no name
			// here, and requestName keeps the value it was constructed with.
			actionMatch = (TransactionType() == 0);
			if (actionMatch)
			{
				profileMatch = (AuthNetCimRequestType() == 0);
				if (profileMatch)
				{
					requestName.Set("createCustomerProfileRequest");
				}
				else
				{
					paymentMatch = (AuthNetCimRequestType() == 1);
					if (paymentMatch)
					{
						requestName.Set("createCustomerPaymentProfileRequest");
					}
					else
					{
						shippingMatch = (AuthNetCimRequestType() == 2);
						if (shippingMatch)
						{
							requestName.Set("createCustomerShippingAddressRequest");
						}
					}
				}
			}
			else
			{
				actionMatch = (TransactionType() == 1);
				if (actionMatch)
				{
					profileMatch = (AuthNetCimRequestType() == 0);
					if (profileMatch)
					{
						requestName.Set("updateCustomerProfileRequest");
					}
					else
					{
						paymentMatch = (AuthNetCimRequestType() == 1);
						if (paymentMatch)
						{
							requestName.Set("updateCustomerPaymentProfileRequest");
						}
						else
						{
							shippingMatch = (AuthNetCimRequestType() == 2);
							if (shippingMatch)
							{
								requestName.Set("updateCustomerShippingAddressRequest");
							}
						}
					}
				}
				else
				{
					actionMatch = (TransactionType() == 2);
					if (actionMatch)
					{
						profileMatch = (AuthNetCimRequestType() == 0);
						if (profileMatch)
						{
							requestName.Set("deleteCustomerProfileRequest");
						}
						else
						{
							paymentMatch = (AuthNetCimRequestType() == 1);
							if (paymentMatch)
							{
								requestName.Set("deleteCustomerPaymentProfileRequest");
							}
							else
							{
								shippingMatch = (AuthNetCimRequestType() == 2);
								if (shippingMatch)
								{
									requestName.Set("deleteCustomerShippingAddressRequest");
								}
							}
						}
					}
					else
					{
						actionMatch = (TransactionType() == 3);
						if (actionMatch)
						{
							profileMatch = (AuthNetCimRequestType() == 0);
							if (profileMatch)
							{
								// A whole-profile get becomes getCustomerProfileIdsRequest when dt
								// of GetNameOnCard() is 0, and getCustomerProfileRequest
								// otherwise.
								nameLength = dt(GetNameOnCard());
								profileMatch = (nameLength == 0);
								if (profileMatch)
								{
									requestName.Set("getCustomerProfileIdsRequest");
								}
								else
								{
									requestName.Set("getCustomerProfileRequest");
								}
							}
							else
							{
								paymentMatch = (AuthNetCimRequestType() == 1);
								if (paymentMatch)
								{
									requestName.Set("getCustomerPaymentProfileRequest");
								}
								else
								{
									shippingMatch = (AuthNetCimRequestType() == 2);
									if (shippingMatch)
									{
										requestName.Set("getCustomerShippingAddressRequest");
									}
								}
							}
						}
					}
				}
			}
			xml = new TextBuilder();
			section = new TextBuilder();
			// The same requestName text opens the root element here and closes it after the body,
			// so the two tags match for every combination.
			xml.e("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
			xml.e("<");
			xml.e(requestName.q());
			xml.e(" xmlns=\"AnetApi/xml/v1/schema/AnetApiSchema.xsd\">\n");
			// Config and field entries 0 and 1 are the only pairs inside merchantAuthentication;
			// entry 56 follows at the top level for every request type.
			xml.e("<merchantAuthentication>\n");
			XmlFieldWriter.p(xml,GetConfigValue(0),GetFieldValue(0));
			XmlFieldWriter.p(xml,GetConfigValue(1),GetFieldValue(1));
			xml.e("\n</merchantAuthentication>\n");
			XmlFieldWriter.p(xml,GetConfigValue(56),GetFieldValue(56));
			// For a create, wrappers opened here are closed further down in reverse order:
			// paymentProfiles or paymentProfile after the payment block, then profile after the
			// address block. Moving a step across those closing tags changes how the document
			// nests.
			actionMatch = (TransactionType() == 0);
			if (actionMatch)
			{
				profileMatch = (AuthNetCimRequestType() == 0);
				if (profileMatch)
				{
					xml.e("\n<profile>\n");
					XmlFieldWriter.p(xml,GetConfigValue(24),GetFieldValue(24));
					XmlFieldWriter.p(xml,GetConfigValue(58),GetFieldValue(58));
					XmlFieldWriter.p(xml,GetConfigValue(33),GetFieldValue(33));
					xml.e("\n<paymentProfiles>\n");
				}
				else
				{
					paymentMatch = (AuthNetCimRequestType() == 1);
					if (paymentMatch)
					{
						XmlFieldWriter.p(xml,GetConfigValue(57),GetFieldValue(57));
						xml.e("\n<paymentProfile>\n");
					}
					else
					{
						shippingMatch = (AuthNetCimRequestType() == 2);
						if (shippingMatch)
						{
							XmlFieldWriter.p(xml,GetConfigValue(57),GetFieldValue(57));
						}
					}
				}
				// Billing and payment data go only into profile and payment-profile creates; a
				// shipping-address create (type 2) goes straight to the address block.
				paymentMatch = (AuthNetCimRequestType() >= 2);
				if (!paymentMatch)
				{
					XmlFieldWriter.p(xml,"customerType",base.FindRequestValue("customerType"));
					// section is reused for billTo here and for the address block later, and
					// section.X() is called before each reuse; its text is passed as the billTo
					// value only after all ten pairs are added.
					section.X();
					XmlFieldWriter.p(section,GetConfigValue(25),GetFieldValue(25));
					XmlFieldWriter.p(section,GetConfigValue(26),GetFieldValue(26));
					XmlFieldWriter.p(section,GetConfigValue(23),GetFieldValue(23));
					XmlFieldWriter.p(section,GetConfigValue(27),GetFieldValue(27));
					XmlFieldWriter.p(section,GetConfigValue(29),GetFieldValue(29));
					XmlFieldWriter.p(section,GetConfigValue(30),GetFieldValue(30));
					XmlFieldWriter.p(section,GetConfigValue(31),GetFieldValue(31));
					XmlFieldWriter.p(section,GetConfigValue(32),GetFieldValue(32));
					XmlFieldWriter.p(section,GetConfigValue(34),GetFieldValue(34));
					XmlFieldWriter.p(section,GetConfigValue(35),GetFieldValue(35));
					XmlFieldWriter.p(xml,"billTo",section.q());
					xml.e("\n<payment>\n");
					// IsAmountInvalid() selects the bankAccount block when true and the creditCard
					// block when false.
					paymentMatch = IsAmountInvalid();
					if (paymentMatch)
					{
						xml.e("<bankAccount>\n");
						accountType = bankAccount.GetAccountType();
						// businessChecking replaces field 16 only when the account type is 0 and
						// the account class is 1; type 0 with any other class, or any other type,
						// sends field 16's own value.
						paymentMatch = (accountType == 0);
						if (paymentMatch)
						{
							paymentMatch = (bankAccount.GetAccountClass() == 1);
						}
						if (paymentMatch)
						{
							XmlFieldWriter.p(xml,GetConfigValue(16),"businessChecking");
						}
						else
						{
							XmlFieldWriter.p(xml,GetConfigValue(16),GetFieldValue(16));
						}
						XmlFieldWriter.p(xml,GetConfigValue(13),GetFieldValue(13));
						XmlFieldWriter.p(xml,GetConfigValue(14),GetFieldValue(14));
						XmlFieldWriter.p(xml,GetConfigValue(18),GetFieldValue(18));
						XmlFieldWriter.p(xml,GetConfigValue(63),GetFieldValue(63));
						XmlFieldWriter.p(xml,GetConfigValue(17),GetFieldValue(17));
						xml.e( "\n</bankAccount>\n");
					}
					else
					{
						xml.e("<creditCard>\n");
						XmlFieldWriter.p(xml,GetConfigValue(4),GetFieldValue(4));
						// The expiration element keeps its name from config entry 2 but takes its
						// value from FormatExpirationDate(2) rather than GetFieldValue.
						XmlFieldWriter.p(xml,GetConfigValue(2),FormatExpirationDate(2));
						XmlFieldWriter.p(xml,GetConfigValue(5),GetFieldValue(5));
						xml.e("\n</creditCard>\n");
					}
					xml.e("</payment>\n");
				}
				// These closing tags mirror the wrappers opened at the start of the create branch:
				// paymentProfiles for type 0, paymentProfile for type 1, none for type 2.
				paymentMatch = (AuthNetCimRequestType() == 0);
				if (paymentMatch)
				{
					xml.e("\n</paymentProfiles>\n");
				}
				else
				{
					shippingMatch = (AuthNetCimRequestType() == 1);
					if (shippingMatch)
					{
						xml.e("\n</paymentProfile>\n");
					}
				}
				// The address block is written for profile creates, as shipToList still inside
				// profile, and for shipping-address creates, as address at the top level;
				// payment-profile creates send no address.
				paymentMatch = (AuthNetCimRequestType() == 0);
				if (!paymentMatch)
				{
					paymentMatch = (AuthNetCimRequestType() == 2);
				}
				if (paymentMatch)
				{
					section.X();
					XmlFieldWriter.p(section,GetConfigValue(36),GetFieldValue(36));
					XmlFieldWriter.p(section,GetConfigValue(37),GetFieldValue(37));
					XmlFieldWriter.p(section,GetConfigValue(38),GetFieldValue(38));
					XmlFieldWriter.p(section,GetConfigValue(40),GetFieldValue(40));
					XmlFieldWriter.p(section,GetConfigValue(41),GetFieldValue(41));
					XmlFieldWriter.p(section,GetConfigValue(42),GetFieldValue(42));
					XmlFieldWriter.p(section,GetConfigValue(43),GetFieldValue(43));
					XmlFieldWriter.p(xml,(AuthNetCimRequestType() == 2) ? "address" : "shipToList",section.q());
				}
				paymentMatch = (AuthNetCimRequestType() == 0);
				if (paymentMatch)
				{
					xml.e("\n</profile>\n");
				}
				// validationMode comes after profile has closed and is sent only for profile and
				// payment-profile creates.
				paymentMatch = (AuthNetCimRequestType() >= 2);
				if (!paymentMatch)
				{
					XmlFieldWriter.p(xml,"validationMode",base.FindRequestValue("validationMode"));
				}
			}
			else
			{
				// Updates carry field 60 too: a profile update writes it inside profile, while
				// payment-profile and address updates write it before their payload.
				actionMatch = (TransactionType() == 1);
				if (actionMatch)
				{
					profileMatch = (AuthNetCimRequestType() == 0);
					if (profileMatch)
					{
						xml.e("\n<profile>\n");
						XmlFieldWriter.p(xml,GetConfigValue(24),GetFieldValue(24));
						XmlFieldWriter.p(xml,GetConfigValue(58),GetFieldValue(58));
						XmlFieldWriter.p(xml,GetConfigValue(33),GetFieldValue(33));
						XmlFieldWriter.p(xml,GetConfigValue(60),GetFieldValue(60));
						xml.e("\n</profile>\n");
					}
					else
					{
						paymentMatch = (AuthNetCimRequestType() == 1);
						if (paymentMatch)
						{
							// The payment-profile update repeats the create's billTo and payment
							// blocks, then adds the CustomField value as customerPaymentProfileId
							// inside paymentProfile, followed by validationMode outside it.
							XmlFieldWriter.p(xml,GetConfigValue(60),GetFieldValue(60));
							xml.e("\n<paymentProfile>\n");
							XmlFieldWriter.p(xml,"customerType",base.FindRequestValue("customerType"));
							section.X();
							XmlFieldWriter.p(section,GetConfigValue(25),GetFieldValue(25));
							XmlFieldWriter.p(section,GetConfigValue(26),GetFieldValue(26));
							XmlFieldWriter.p(section,GetConfigValue(23),GetFieldValue(23));
							XmlFieldWriter.p(section,GetConfigValue(27),GetFieldValue(27));
							XmlFieldWriter.p(section,GetConfigValue(29),GetFieldValue(29));
							XmlFieldWriter.p(section,GetConfigValue(30),GetFieldValue(30));
							XmlFieldWriter.p(section,GetConfigValue(31),GetFieldValue(31));
							XmlFieldWriter.p(section,GetConfigValue(32),GetFieldValue(32));
							XmlFieldWriter.p(section,GetConfigValue(34),GetFieldValue(34));
							XmlFieldWriter.p(section,GetConfigValue(35),GetFieldValue(35));
							XmlFieldWriter.p(xml,"billTo",section.q());
							xml.e("\n<payment>\n");
							paymentMatch = IsAmountInvalid();
							if (paymentMatch)
							{
								xml.e("<bankAccount>\n");
								accountType = bankAccount.GetAccountType();
								paymentMatch = (accountType == 0);
								if (paymentMatch)
								{
									paymentMatch = (bankAccount.GetAccountClass() == 1);
								}
								if (paymentMatch)
								{
									XmlFieldWriter.p(xml,GetConfigValue(16),"businessChecking");
								}
								else
								{
									XmlFieldWriter.p(xml,GetConfigValue(16),GetFieldValue(16));
								}
								XmlFieldWriter.p(xml,GetConfigValue(13),GetFieldValue(13));
								XmlFieldWriter.p(xml,GetConfigValue(14),GetFieldValue(14));
								XmlFieldWriter.p(xml,GetConfigValue(18),GetFieldValue(18));
								XmlFieldWriter.p(xml,GetConfigValue(63),GetFieldValue(63));
								XmlFieldWriter.p(xml,GetConfigValue(17),GetFieldValue(17));
								xml.e( "\n</bankAccount>\n");
							}
							else
							{
								xml.e("<creditCard>\n");
								XmlFieldWriter.p(xml,GetConfigValue(4),GetFieldValue(4));
								XmlFieldWriter.p(xml,GetConfigValue(2),FormatExpirationDate(2));
								XmlFieldWriter.p(xml,GetConfigValue(5),GetFieldValue(5));
								xml.e("\n</creditCard>\n");
							}
							xml.e("</payment>\n");
							XmlFieldWriter.p(xml,"customerPaymentProfileId",CustomField());
							xml.e("\n</paymentProfile>\n");
							XmlFieldWriter.p(xml,"validationMode",base.FindRequestValue("validationMode"));
						}
						else
						{
							shippingMatch = (AuthNetCimRequestType() == 2);
							if (shippingMatch)
							{
								XmlFieldWriter.p(xml,GetConfigValue(60),GetFieldValue(60));
								section.X();
								XmlFieldWriter.p(section,GetConfigValue(36),GetFieldValue(36));
								XmlFieldWriter.p(section,GetConfigValue(37),GetFieldValue(37));
								XmlFieldWriter.p(section,GetConfigValue(38),GetFieldValue(38));
								XmlFieldWriter.p(section,GetConfigValue(40),GetFieldValue(40));
								XmlFieldWriter.p(section,GetConfigValue(41),GetFieldValue(41));
								XmlFieldWriter.p(section,GetConfigValue(42),GetFieldValue(42));
								XmlFieldWriter.p(section,GetConfigValue(43),GetFieldValue(43));
								// The address id comes from CardholderName() and is written last
								// inside the address section, after the seven address pairs.
								XmlFieldWriter.p(section,"customerAddressId",CardholderName());
								XmlFieldWriter.p(xml,(AuthNetCimRequestType() == 2) ? "address" : "shipTo",section.q());
							}
						}
					}
				}
				else
				{
					// Delete and get share one body: field 60 plus, for payment profiles, the
					// CustomField value as customerPaymentProfileId, or, for addresses, the
					// CardholderName value as customerAddressId; a whole-profile request sends
					// field 60 alone.
					actionMatch = (TransactionType() == 2);
					if (!actionMatch)
					{
						actionMatch = (TransactionType() == 3);
					}
					if (actionMatch)
					{
						XmlFieldWriter.p(xml,GetConfigValue(60),GetFieldValue(60));
						profileMatch = (AuthNetCimRequestType() == 1);
						if (profileMatch)
						{
							XmlFieldWriter.p(xml,"customerPaymentProfileId",CustomField());
						}
						else
						{
							paymentMatch = (AuthNetCimRequestType() == 2);
							if (paymentMatch)
							{
								XmlFieldWriter.p(xml,"customerAddressId",CardholderName());
							}
						}
					}
				}
			}
			xml.e( "</");
			xml.e(requestName.q());
			xml.e(">");
			hn("text/xml");
			hG(xml.GetBytes());
			// The reply text is passed to AppendWithSlash whether SubmitRequest returns or throws,
			// so the raw reply is kept even for a failed call before the exception is rethrown.
			try
			{
				SubmitRequest();
				AppendWithSlash(response.he());
			}
			catch (EngineException ex)
			{
				AppendWithSlash(response.he());
				throw ex;
			}
			// Only creates and gets read anything from the reply; updates and deletes end once the
			// reply text has been recorded.
			actionMatch = (TransactionType() == 0);
			if (actionMatch)
			{
				profileMatch = (AuthNetCimRequestType() == 0);
				if (profileMatch)
				{
					// For a new profile, the first entries of the returned payment-profile and
					// shipping-address id lists are stored through SetCustomField and
					// SetCardholderName, the same values later update, delete and get bodies send
					// as customerPaymentProfileId and customerAddressId.
					ParseProfileIndexes();
					SetCustomField(TryGetResponseValue("/[1]/customerPaymentProfileIdList/[1]"));
					SetCardholderName(TryGetResponseValue("/[1]/customerShippingAddressIdList/[1]"));
				}
				else
				{
					paymentMatch = (AuthNetCimRequestType() == 1);
					if (paymentMatch)
					{
						SetCustomField(TryGetResponseValue("/[1]/customerPaymentProfileId"));
					}
					else
					{
						shippingMatch = (AuthNetCimRequestType() == 2);
						if (shippingMatch)
						{
							SetCardholderName(TryGetResponseValue("/[1]/customerAddressId"));
						}
					}
				}
			}
			else
			{
				actionMatch = (TransactionType() == 3);
				if (actionMatch)
				{
					profileMatch = (AuthNetCimRequestType() == 0);
					if (profileMatch)
					{
						// ParseProfileIndexes must run before the two Load calls: they check their
						// indexes against the counts it sets and return without loading when a
						// count is 0.
						ParseProfileIndexes();
						LoadPaymentProfile("/getCustomerProfileResponse/profile/paymentProfiles");
						LoadShippingAddress("/getCustomerProfileResponse/profile/shipToList");
					}
					else
					{
						paymentMatch = (AuthNetCimRequestType() == 1);
						if (paymentMatch)
						{
							LoadPaymentProfile("/getCustomerPaymentProfileResponse/paymentProfile");
						}
						else
						{
							shippingMatch = (AuthNetCimRequestType() == 2);
							if (shippingMatch)
							{
								LoadShippingAddress("/getCustomerShippingAddressResponse/address");
							}
						}
					}
				}
			}
			return a;
		}
		
		/// <summary>
		/// Counts payment profiles and shipping addresses in the last reply and returns 0. After a
		/// create the counts are the child counts of the two id lists, passed to SetDeliveryMethod
		/// and SetRecurrenceType; after a get each list is probed by position, starting at the
		/// current count plus one, until a position is missing. Any EngineException while parsing
		/// is rethrown as code 513 with a fixed message.
		/// </summary>
		private int ParseProfileIndexes()
		{
			int a = 0;

			XmlDocument document = new XmlDocument(null,
				new object());
			
			try
			{
				document.SetBuildDom(true);
				document.de(response.he());
				
				bool actionMatch;
				TextBuilder path;
				bool found;
				
				actionMatch = (TransactionType() == 0);
				if (actionMatch)
				{
					document.SelectPath("/createCustomerProfileResponse/customerPaymentProfileIdList");
					SetDeliveryMethod(document.ChildCount());
					document.SelectPath("/createCustomerProfileResponse/customerShippingAddressIdList");
					SetRecurrenceType(document.ChildCount());
				}
				else
				{
					actionMatch = (TransactionType() == 3);
					if (actionMatch)
					{
						path = new TextBuilder();
						// Example: with deliveryMethod reset to 0 and two paymentProfiles in the
						// reply, paths [1] and [2] are found, [3] is not, and deliveryMethod ends
						// at 2; shipToList is counted the same way into recurrenceType.
						path.Set("/getCustomerProfileResponse/profile/paymentProfiles[");
						path.AppendNumber((deliveryMethod + 1));
						path.e("]");
						for (found = document.HasPath(path.q()); found;
							 found = document.HasPath(path.q()))
						{
							deliveryMethod++;
							path.Crop(0, (path.Length() - 2));
							path.AppendNumber((deliveryMethod + 1));
							path.e("]");
						}
						path.Set("/getCustomerProfileResponse/profile/shipToList[");
						path.AppendNumber((recurrenceType + 1));
						path.e("]");
						for (found = document.HasPath(path.q()); found;
							 found = document.HasPath(path.q()))
						{
							recurrenceType++;
							path.Crop(0, (path.Length() - 2));
							path.AppendNumber((recurrenceType + 1));
							path.e("]");
						}
					}
				}
			}
			catch (EngineException)
			{
				throw new EngineException(513,"Unable to parse response: Invalid XML");
			}
			return a;
		}
		/// <summary>
		/// Loads one payment profile found under basePath into customer, bankAccount and the
		/// CustomField value, and returns 0. For a whole-profile reply (request type 0) basePath
		/// names a list, so an index is needed; a payment-profile reply is read at basePath
		/// directly with no index check.
		/// </summary>
		private int LoadPaymentProfile(string basePath)
		{
			int a = 0;

			bool condition;
			
			bool isList;
			bool isMatch;
			
			TextBuilder profilePath;
			TextBuilder fieldPath;
			TextBuilder accountTypeValue;
			
			isList = (AuthNetCimRequestType() == 0);
			if (isList)
			{
				// A count of 0 returns quietly, so a profile with no payment profiles loads
				// nothing rather than failing the range check.
				condition = (DeliveryMethod() > 0);
				if (!condition)
				{
					return 0;
				}
				// The index is 1-based: with 3 profiles, indexes 1 to 3 pass, while 0 or 4 throws
				// code 593.
				condition = ((PaymentMode() < 1) || (PaymentMode() > DeliveryMethod()));
				if (condition)
				{
					throw new EngineException(593,"AuthNetCIMPaymentProfileIndex must be greater than 0 and less than or equal to AuthNetCIMPaymentProfileCount.");
				}
			}
			profilePath = new TextBuilder();
			fieldPath = new TextBuilder();
			accountTypeValue = new TextBuilder();
			customer.Reset();
			// Example: basePath /getCustomerProfileResponse/profile/paymentProfiles with index 2
			// gives .../paymentProfiles[2]/, and each field path below is that prefix plus a child
			// name such as customerPaymentProfileId.
			profilePath.Set(basePath);
			isList = (AuthNetCimRequestType() == 0);
			if (isList)
			{
				profilePath.e("[");
				profilePath.AppendNumber(PaymentMode());
				profilePath.e("]");
			}
			profilePath.e("/");
			ParseXmlFields(ProfilePaths,response.he(),profilePath.q(),20);
			fieldPath.Set(profilePath.q());
			fieldPath.e("customerPaymentProfileId");
			SetCustomField(TryGetResponseValue(fieldPath.q()));
			bankAccount.Reset();
			fieldPath.Set(profilePath.q());
			fieldPath.e("payment/bankAccount/accountType");
			accountTypeValue.Set(TryGetResponseValue(fieldPath.q()));
			// The accountType text is compared case-insensitively with AccountTypes entries 0 and
			// 1; a match sets type 0 or 1, and any other text leaves the type untouched after
			// bankAccount.Reset().
			isMatch = accountTypeValue.EqualsIgnoreCase(AccountTypes.Get(0));
			if (isMatch)
			{
				bankAccount.SetAccountType(0);
			}
			else
			{
				isMatch = accountTypeValue.EqualsIgnoreCase(AccountTypes.Get(1));
				if (isMatch)
				{
					bankAccount.SetAccountType(1);
				}
			}
			fieldPath.Set(profilePath.q());
			fieldPath.e("payment/bankAccount/routingNumber");
			// Bank fields go through the setters as they are named: routingNumber via SetOwner,
			// accountNumber via SetLabel, nameOnAccount via SetIdentifier and bankName via
			// SetNote.
			bankAccount.SetOwner(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(profilePath.q());
			fieldPath.e("payment/bankAccount/accountNumber");
			bankAccount.SetLabel(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(profilePath.q());
			fieldPath.e("payment/bankAccount/nameOnAccount");
			bankAccount.SetIdentifier(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(profilePath.q());
			fieldPath.e("payment/bankAccount/bankName");
			bankAccount.SetNote(TryGetResponseValue(fieldPath.q()));
			return a;
		}
		/// <summary>
		/// Loads one shipping address from the reply and returns 0, following the same pattern as
		/// LoadPaymentProfile. For a whole-profile reply it returns early when RecurrenceType() is
		/// 0, throws code 593 unless RecurrenceInterval() lies between 1 and RecurrenceType(), and
		/// appends that index to basePath. The address id goes to SetCardholderName; the other
		/// child elements go to shippingAddress in the order firstName, lastName, address, city,
		/// state, zip, country, phoneNumber.
		/// </summary>
		private int LoadShippingAddress(string basePath)
		{
			int a = 0;

			bool condition;
			
			bool isList;
			
			TextBuilder addressPath;
			TextBuilder fieldPath;
			
			isList = (AuthNetCimRequestType() == 0);
			if (isList)
			{
				condition = (RecurrenceType() > 0);
				if (!condition)
				{
					return 0;
				}
				condition = ((RecurrenceInterval() < 1) || (RecurrenceInterval() > RecurrenceType()));
				if (condition)
				{
					throw new EngineException(593,"AuthNetCIMShippingAddressIndex must be greater than 0 and less than or equal to AuthNetCIMShippingAddressCount.");
				}
			}
			addressPath = new TextBuilder();
			fieldPath = new TextBuilder();
			shippingAddress.Reset();
			addressPath.Set(basePath);
			isList = (AuthNetCimRequestType() == 0);
			if (isList)
			{
				addressPath.e("[");
				addressPath.AppendNumber(RecurrenceInterval());
				addressPath.e("]");
			}
			addressPath.e("/");
			fieldPath.Set(addressPath.q());
			fieldPath.e("customerAddressId");
			SetCardholderName(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("firstName");
			shippingAddress.he(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("lastName");
			shippingAddress.hW(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("address");
			shippingAddress.hy(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("city");
			shippingAddress.hp(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("state");
			shippingAddress.hj(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("zip");
			shippingAddress.hI(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("country");
			shippingAddress.hZ(TryGetResponseValue(fieldPath.q()));
			fieldPath.Set(addressPath.q());
			fieldPath.e("phoneNumber");
			shippingAddress.Gl(TryGetResponseValue(fieldPath.q()));
			return a;
		}
		/// <summary>
		/// Sends a transaction as name/value parameters for a second gateway and returns 0.
		/// Transaction types 1 and 2 take a recurring form whose reply is read as XML; every other
		/// type sends a purchase form (trnType P) whose reply is passed to AppendValue and then
		/// response.CopyTo().
		/// </summary>
		private int SubmitBeanstreamTransaction()
		{
			int a = 0;

			bool isDefaultUrl;
			bool isRecurringAction;
			
			ApplyFieldValues(false);
			isRecurringAction = (TransactionType() == 1);
			if (!isRecurringAction)
			{
				isRecurringAction = (TransactionType() == 2);
			}
			if (isRecurringAction)
			{
				t("merchantId",GetFieldValue(0));
				t("passCode",GetFieldValue(1));
				t("Amount",GetFieldValue(46));
				t("serviceVersion","1.0");
				// The value from base.GetNameOnCard() is replaced through base.FindNameOnCard with
				// the recurring-billing script address only when e returns 0 for it against the
				// process-transaction script address; any other configured address is left as set.
				isDefaultUrl = (e(base.GetNameOnCard(),"https://www.beanstream.com/scripts/process_transaction.asp") == 0);
				if (isDefaultUrl)
				{
					base.FindNameOnCard("https://www.beanstream.com/scripts/recurring_billing.asp");
				}
			}
			else
			{
				t("merchant_id",GetFieldValue(0));
				t("username",CardType());
				t("password",GetFieldValue(1));
				t("trnAmount",GetFieldValue(46));
				t("trnType","P");
				t("trnRecurring",FormatLevel2Flags(true));
			}
			SubmitWithFallback();
			// The type check is repeated after submission so the reply is read in the same form
			// that was sent.
			isRecurringAction = (TransactionType() == 1);
			if (!isRecurringAction)
			{
				isRecurringAction = (TransactionType() == 2);
			}
			if (isRecurringAction)
			{
				// The reply text goes to AppendWithSlash before the account id, code and message
				// are read from it, and any EngineException in these steps is rethrown as code
				// 513.
				try
				{
					AppendWithSlash(response.he());
					response.Gh(GetResponseValue("/response/accountId"));
					response.hR(GetResponseValue("/response/code"));
					response.GM(GetResponseValue("/response/message"));
					UpdateDecimalPoint();
				}
				catch (EngineException)
				{
					throw new EngineException(513,"Unable to parse response: Invalid XML");
				}
			}
			else
			{
				AppendValue(response.he());
				response.CopyTo();
			}
			return a;
		}
		/// <summary>
		/// Builds an EngineDocList order-form document, submits it and returns 0. Each element goes
		/// through AppendXmlElement, which writes nothing when dt of the value is 0, so single
		/// optional fields need no check here; whole blocks such as BillTo, ShipTo, Address,
		/// StartDate and CurrentTotals are guarded separately, because their wrapper tags would
		/// otherwise be written around nothing.
		/// </summary>
		private int BuildOrderFormXml()
		{
			int a = 0;

			bool isEmpty;
			bool isSet;
			TextBuilder mode;
			TextBuilder startDate;
			
			TextBuilder xml = new TextBuilder();
			
			xml.e("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> \n");
			xml.e("<EngineDocList>\n");
			xml.e("  <DocVersion DataType=\"String\">1.0</DocVersion>\n");
			xml.e("  <EngineDoc>\n");
			xml.e("    <ContentType DataType=\"String\">OrderFormDoc</ContentType>\n");
			xml.e("    <User>");
			AppendXmlElement(xml,"Alias",base.GetMerchantAlias(),"String");
			AppendXmlElement(xml,"ClientId",base.GetTerminalId(),"S32");
			AppendXmlElement(xml,GetConfigValue(0),GetFieldValue(0),"String");
			AppendXmlElement(xml,GetConfigValue(1),GetFieldValue(1),"String");
			xml.e("    </User>\n");
			xml.e("    <Instructions>\n");
			xml.e("      <Pipeline DataType=\"String\">Payment</Pipeline>\n");
			xml.e("    </Instructions>\n");
			xml.e("    <OrderFormDoc>\n");
			mode = new TextBuilder();
			mode.Set(GetFieldValue(62));
			// The Mode element uses field 62 unless dt of the request value Mode is above 0, in
			// which case that request value is sent instead.
			isSet = (dt(base.FindRequestValue("Mode")) > 0);
			if (isSet)
			{
				mode.Set(base.FindRequestValue("Mode"));
			}
			AppendXmlElement(xml,GetConfigValue(62),mode.q(),"String");
			// Type 2 sends only field 60 in place of the whole Consumer block.
			isSet = (TransactionType() == 2);
			if (isSet)
			{
				AppendXmlElement(xml,GetConfigValue(60),GetFieldValue(60),"String");
			}
			else
			{
				AppendXmlElement(xml,GetConfigValue(56),GetFieldValue(56),"String");
				xml.e("      <Consumer>\n");
				AppendXmlElement(xml,GetConfigValue(33),GetFieldValue(33),"String");
				xml.e("        <PaymentMech>\n");
				xml.e("          <Type DataType=\"String\">CreditCard</Type>\n");
				xml.e("          <CreditCard>\n");
				// When cardData.hR() is false, fields 9 and 10 stand in for the card number,
				// expiration and related fields; StartDate below is considered in both cases.
				isSet = cardData.hR();
				if (!isSet)
				{
					AppendXmlElement(xml,GetConfigValue(9),GetFieldValue(9),"String");
					AppendXmlElement(xml,GetConfigValue(10),GetFieldValue(10),"String");
				}
				else
				{
					AppendXmlElement(xml,GetConfigValue(4),GetFieldValue(4),"String");
					AppendXmlElement(xml,GetConfigValue(2),FormatExpirationDate(2),"ExpirationDate");
					AppendXmlElement(xml,GetConfigValue(6),GetFieldValue(6),"String");
					AppendXmlElement(xml,GetConfigValue(5),GetFieldValue(5),"String");
					AppendXmlElement(xml,GetConfigValue(8),GetFieldValue(8),"S32");
					AppendXmlElement(xml,"IssueNum",ClientSecret(),"String");
				}
				// StartDate is written only when both parts pass the dt check, joined with a
				// slash: values A and B give A/B.
				isSet = (dt(PartnerId()) > 0) && (dt(PartnerKey()) > 0);
				if (isSet)
				{
					startDate = new TextBuilder();
					startDate.Set(PartnerId());
					startDate.e("/");
					startDate.e(PartnerKey());
					AppendXmlElement(xml,"StartDate",startDate.q(),"StartDate");
				}
				xml.e("          </CreditCard>\n");
				xml.e("        </PaymentMech>\n");
				// BillTo is left out only when both the contact fields and the address fields are
				// empty; Address alone is left out when just the address fields are empty, so a
				// contact-only bill-to still gets its Location. ShipTo below follows the same
				// rule.
				isSet = IsBillToContactEmpty() && IsBillingAddressEmpty();
				if (!isSet)
				{
					xml.e("        <BillTo>\n");
					xml.e("          <Location>\n");
					AppendXmlElement(xml,GetConfigValue(33),GetFieldValue(33),"String");
					AppendXmlElement(xml,GetConfigValue(24),GetFieldValue(24),"String");
					AppendXmlElement(xml,GetConfigValue(35),GetFieldValue(35),"String");
					AppendXmlElement(xml,GetConfigValue(34),GetFieldValue(34),"String");
					isEmpty = IsBillingAddressEmpty();
					if (!isEmpty)
					{
						xml.e("            <Address>\n");
						AppendXmlElement(xml,GetConfigValue(27),GetFieldValue(27),"String");
						AppendXmlElement(xml,GetConfigValue(28),GetFieldValue(28),"String");
						AppendXmlElement(xml,GetConfigValue(31),GetFieldValue(31),"String");
						AppendXmlElement(xml,GetConfigValue(29),GetFieldValue(29),"String");
						AppendXmlElement(xml,GetConfigValue(30),GetFieldValue(30),"String");
						AppendXmlElement(xml,GetConfigValue(25),GetFieldValue(25),"String");
						AppendXmlElement(xml,GetConfigValue(26),GetFieldValue(26),"String");
						AppendXmlElement(xml,GetConfigValue(7),GetFieldValue(7),"String");
						AppendXmlElement(xml,GetConfigValue(32),GetFieldValue(32),"String");
						xml.e("            </Address>\n");
					}
					xml.e("          </Location>\n");
					xml.e("        </BillTo>\n");
				}
				isSet = IsShipToContactEmpty() && IsShipToAddressEmpty();
				if (!isSet)
				{
					xml.e("        <ShipTo>\n");
					xml.e("          <Location>\n");
					AppendXmlElement(xml,GetConfigValue(44),GetFieldValue(44),"String");
					AppendXmlElement(xml,GetConfigValue(45),GetFieldValue(45),"String");
					isEmpty = IsShipToAddressEmpty();
					if (!isEmpty)
					{
						xml.e("            <Address>\n");
						AppendXmlElement(xml,GetConfigValue(38),GetFieldValue(38),"String");
						AppendXmlElement(xml,GetConfigValue(39),GetFieldValue(39),"String");
						AppendXmlElement(xml,GetConfigValue(42),GetFieldValue(42),"String");
						AppendXmlElement(xml,GetConfigValue(40),GetFieldValue(40),"String");
						AppendXmlElement(xml,GetConfigValue(41),GetFieldValue(41),"String");
						AppendXmlElement(xml,GetConfigValue(36),GetFieldValue(36),"String");
						AppendXmlElement(xml,GetConfigValue(37),GetFieldValue(37),"String");
						AppendXmlElement(xml,GetConfigValue(43),GetFieldValue(43),"String");
						xml.e("            </Address>\n");
					}
					xml.e("          </Location>\n");
					xml.e("        </ShipTo>\n");
				}
				xml.e("      </Consumer>\n");
			}
			xml.e("      <PbOrder>\n");
			AppendXmlElement(xml,GetConfigValue(47),GetFieldValue(47),"String");
			AppendXmlElement(xml,GetConfigValue(48),GetFieldValue(48),"S32");
			AppendXmlElement(xml,GetConfigValue(50),GetFieldValue(50),"DateTime");
			AppendXmlElement(xml,GetConfigValue(49),GetFieldValue(49),"S32");
			xml.e("      </PbOrder>\n");
			xml.e("      <Transaction>\n");
			AppendXmlElement(xml,GetConfigValue(59),GetFieldValue(59),"String");
			AppendXmlElement(xml,GetConfigValue(54),GetFieldValue(54),"String");
			// When IsValidRequest() is true, a ClientId passing the dt check is sent as is,
			// otherwise 14 or 1 depending on cardData.hR(); when false, ClientId is sent directly
			// and is dropped by AppendXmlElement if dt of it is 0.
			isSet = IsValidRequest();
			if (isSet)
			{
				isSet = (dt(ClientId()) > 0);
				if (isSet)
				{
					AppendXmlElement(xml,"CardholderPresentCode",ClientId(),"S32");
				}
				else
				{
					isSet = cardData.hR();
					if (isSet)
					{
						AppendXmlElement(xml,"CardholderPresentCode","14","S32");
					}
					else
					{
						AppendXmlElement(xml,"CardholderPresentCode","1","S32");
					}
				}
			}
			else
			{
				AppendXmlElement(xml,"CardholderPresentCode",ClientId(),"S32");
			}
			// Totals are sent only when dt of GetCurrencyExponent() is above 0; the Money data
			// type makes AppendXmlElement add a Currency attribute to the amount.
			isSet = (dt(GetCurrencyExponent()) > 0);
			if (isSet)
			{
				xml.e("        <CurrentTotals>\n");
				xml.e("          <Totals>\n");
				AppendXmlElement(xml,GetConfigValue(46),GetFieldValue(46),"Money");
				xml.e("          </Totals>\n");
				xml.e("        </CurrentTotals>\n");
			}
			xml.e("      </Transaction>\n");
			xml.e("    </OrderFormDoc>\n");
			xml.e("  </EngineDoc>\n");
			xml.e("</EngineDocList>\n");
			hG(xml.GetBytes());
			SubmitRequest();
			AppendWithSlash(response.he());
			// Both conditions must hold: the city value 1 together with the state text Approved.
			// causes empty strings to be passed to response.hI and response.hZ.
			isSet = (response.city.IsEqualTo("1") && response.state.IsEqualTo("Approved."));
			if (isSet)
			{
				response.hI("");
				response.hZ("");
			}
			return a;
		}
		/// <summary>
		/// Appends one typed element to target and returns 0, writing nothing when dt of value is
		/// 0. Only the value goes through AppendEscaped. Example: name Amount, value 10.00, type
		/// Money, and a currency code whose dt is 0 give &lt;Amount DataType="Money"
		/// Currency="840"&gt;10.00&lt;/Amount&gt;.
		/// </summary>
		private int AppendXmlElement(TextBuilder target, string name, string value, string dataType)
		{
			int a = 0;

			bool isSet;
			TextBuilder element;
			isSet = (dt(value) == 0);
			if (isSet)
			{
				return 0;
			}
			element = new TextBuilder();
			element.Set("<");
			element.e(name);
			element.e(" DataType=\"");
			element.e(dataType);
			isSet = (e(dataType,"Money") == 0);
			if (isSet)
			{
				element.e("\" Currency=\"");
				element.e((dt(base.GetCurrencyCode()) == 0) ? "840" : base.GetCurrencyCode());
			}
			element.e("\">");
			element.AppendEscaped(value);
			element.e("</");
			element.e(name);
			element.e(">\n");
			target.e(element.q());
			return a;
		}
		
		/// <summary>
		/// True only when dt returns 0 for every field written inside BillTo's Address block; this
		/// list must stay in step with that block, or BillTo could be dropped while one of its
		/// fields holds data.
		/// </summary>
		private bool IsBillingAddressEmpty()
		{
			return ((dt(GetFieldValue(27)) == 0) && (dt(GetFieldValue(28)) == 0) && (dt(GetFieldValue(31)) == 0) && (dt(GetFieldValue(29)) == 0) && (dt(GetFieldValue(30)) == 0) && (dt(GetFieldValue(25)) == 0) && (dt(GetFieldValue(26)) == 0) && (dt(GetFieldValue(7)) == 0) && (dt(GetFieldValue(32)) == 0));
		}

		/// <summary>
		/// Covers the four contact fields written directly under BillTo's Location, and must match
		/// them in the same way.
		/// </summary>
		private bool IsBillToContactEmpty()
		{
			return ((dt(GetFieldValue(33)) == 0) && (dt(GetFieldValue(24)) == 0) && (dt(GetFieldValue(35)) == 0) && (dt(GetFieldValue(34)) == 0));
		}

		/// <summary>
		/// Mirrors the eight fields written inside ShipTo's Address block.
		/// </summary>
		private bool IsShipToAddressEmpty()
		{
			return ((dt(GetFieldValue(38)) == 0) && (dt(GetFieldValue(39)) == 0) && (dt(GetFieldValue(42)) == 0) && (dt(GetFieldValue(40)) == 0) && (dt(GetFieldValue(41)) == 0) && (dt(GetFieldValue(36)) == 0) && (dt(GetFieldValue(37)) == 0) && (dt(GetFieldValue(43)) == 0));
		}

		/// <summary>
		/// Mirrors the two contact fields written directly under ShipTo's Location.
		/// </summary>
		private bool IsShipToContactEmpty()
		{
			return ((dt(GetFieldValue(44)) == 0) && (dt(GetFieldValue(45)) == 0));
		}

		/// <summary>
		/// Builds a SOAP envelope whose body is a list of name=value lines, submits it, and stores
		/// the returned subscription id; returns 0. Create and update add optional card issue and
		/// start values; every other type calls cardData.hf() and resets customer and
		/// shippingAddress before AddFieldParameters runs. The reply may arrive wrapped in SOAP or
		/// bare.
		/// </summary>
		private int SubmitSubscriptionRequest()
		{
			int a = 0;

			TextBuilder text = new TextBuilder();
			
			TextBuilder envelope;
			int index;
			NameValuePair pair;

			EngineException error;
			XmlDocument document;
			
			bool isSet;
			
			isSet = (TransactionType() == 0);
			if (!isSet)
			{
				isSet = (TransactionType() == 1);
			}
				
			if (isSet)
			{
				isSet = (dt(ClientSecret()) > 0);
				if (isSet)
				{
					t("card_issueNumber",ClientSecret());
				}
				isSet = (dt(PartnerId()) > 0);
				if (isSet)
				{
					t("card_startMonth",PartnerId());
				}
				isSet = (dt(PartnerKey()) > 0);
				if (isSet)
				{
					t("card_startYear",PartnerKey());
				}
			}
			else
			{
				cardData.hf();
				customer.Reset();
				shippingAddress.Reset();
			}
			// IsAmountInvalid() picks check when true and credit card when false, the same test
			// that picks bank or card data in the profile requests.
			isSet = IsAmountInvalid();
			if (isSet)
			{
				t("subscription_paymentMethod","check");
			}
			else
			{
				t("subscription_paymentMethod","credit card");
			}
			AddFieldParameters();
			text.X();
			// Operations.Get(TransactionType()) names the service to run; unless e returns 0 for
			// it against NULL, that name plus _run is set, so a name such as
			// paySubscriptionCreateService gives paySubscriptionCreateService_run.
			isSet = (e(Operations.Get(TransactionType()),"NULL") == 0);
			if (!isSet)
			{
				text.Set(Operations.Get(TransactionType()));
				text.e("_run");
				t(text.q(),FormatLevel2Flags(true));
				// A create whose field 52 passes the dt check also sets the authorization and
				// capture run flags; a type-2 request instead sets the subscription status to
				// cancel.
				isSet = ((TransactionType() == 0) && (dt(GetFieldValue(52)) > 0));
				if (isSet)
				{
					t("ccAuthService_run",FormatLevel2Flags(true));
					t("ccCaptureService_run",FormatLevel2Flags(true));
				}
				else
				{
					isSet = (TransactionType() == 2);
					if (isSet)
					{
						t("recurringSubscriptionInfo_status","cancel");
					}
				}
			}
			envelope = new TextBuilder();
			envelope.e("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			envelope.e("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\n");
			envelope.e("  <soap:Header>\n");
			envelope.e("    <wsse:Security mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">\n");
			envelope.e("      <wsse:UsernameToken>\n");
			// The username comes from base.GetAuthorisationCode() and the password text from
			// base.GetCardType(), written inside the PasswordText element.
			XmlFieldWriter.p(envelope,"wsse:Username",base.GetAuthorisationCode());
			envelope.e("        <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">");
			envelope.e(base.GetCardType());
			envelope.e("</wsse:Password>\n");
			envelope.e("      </wsse:UsernameToken>\n");
			envelope.e("    </wsse:Security>\n");
			envelope.e("  </soap:Header>\n");
			envelope.e("  <soap:Body Id=\"MsgBody\">\n");
			envelope.e("    <nvpRequest xmlns=\"urn:schemas-cybersource-com:transaction-data-1.28\">\n");
			// Pairs are written as name=value lines joined by newlines with none after the last,
			// so pairs a=1 and b=2 give a=1, a newline, then b=2. Values go through AppendEscaped
			// only when AllowPartialPayment() is true.
			for (index = 0; index < dX();
				 index++)
			{
				pair = dj(index);
				envelope.e(pair.GetName());
				envelope.e("=");
				isSet = AllowPartialPayment();
				if (isSet)
				{
					envelope.AppendEscaped(pair.GetValue());
				}
				else
				{
					envelope.e(pair.GetValue());
				}
				isSet = (index < (dX() - 1));
				if (isSet)
				{
					envelope.e("\n");
				}
			}
			envelope.e("</nvpRequest>");
			envelope.e("</soap:Body></soap:Envelope>");
			hG(envelope.GetBytes());
			// On failure the reply text is recorded through AppendWithSlash before the exception
			// is rethrown.
			try
			{
				SubmitRequest();
			}
			catch (EngineException ex)
			{
				error = ex;
				AppendWithSlash(response.he());
				throw error;
			}
			document = new XmlDocument(null,
				new object());
			
			text.X();
			// A reply containing soap:Envelope is parsed and reduced to the text of
			// /Envelope/Body/nvpReply, with parse failures rethrown as code 513; any other reply
			// is used whole.
			isSet = response.address2.Contains("soap:Envelope");
			if (isSet)
			{
				try
				{
					document.SetBuildDom(true);
					document.de(response.he());
					document.SelectPath("/Envelope/Body/nvpReply");
					text.Set(document.GetText());
				}
				catch (EngineException)
				{
					throw new EngineException(513, "Unable to parse response: Invalid XML");
				}
			}
			else
			{
				text.Set(response.he());
			}
			AppendValue(text.q());
			// The subscription id is read from the create reply key for type 0 and from the update
			// reply key for every other type.
			isSet = (TransactionType() == 0);
			if (isSet)
			{
				response.Gh(GetResponseValue("paySubscriptionCreateReply_subscriptionID"));
			}
			else
			{
				response.Gh(GetResponseValue("paySubscriptionUpdateReply_subscriptionID"));
			}
			return a;
		}
	}
}
