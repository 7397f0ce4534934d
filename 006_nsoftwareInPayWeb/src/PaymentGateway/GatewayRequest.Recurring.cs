/*
 * Builds recurring-billing requests in several gateway formats, sends them, and turns the replies
 * into parsed response fields. AddFieldParameters and ProcessResponse fill name/value form fields:
 * ProcessResponse posts them to a URL derived from base.GetNameOnCard() and splits the
 * comma-separated reply. BuildManageRebillSoap and BuildRecurringInquirySoap assemble SOAP
 * envelopes, and BuildOrderXml writes an order document and sends it over a direct socket
 * connection. Most values come from GetConfigValue(n)/GetFieldValue(n) pairs, so an element or
 * field name and its value share one slot number. TransactionType() selects the operation in each
 * method, and each returns 0 unless it throws EngineException.
 */
using System;
namespace PaymentGateway
{
	internal sealed partial class GatewayRequest : GatewayAdapter
	{
		/// <summary>
		/// Copies the request field slots, in slot order, into the outgoing form with AddField. It
		/// then copies the extra request keys that have non-empty values.
		/// </summary>
		private int AddFieldParameters()
		{
			int result = 0;
			int i;
			TextBuilder value;
			
			for ( i = 0; i < base.RequestFields.Count(); i ++ )
			{
				// Slots 2 and 3 are run through FormatExpirationDate rather than sent raw, and
				// they skip the "NULL" name check below. Each is added only if formatting yields
				// text.
				if ((i == 2) || (i == 3))
				{
					value = new TextBuilder();
					value.SetValue(FormatExpirationDate(i));
					if (value.Length() > 0)
					{
						AddField(GetConfigValue(i), value.ToText());
					}
				}
				else if (i == 49)
				{
					// Slot 49 is always added, even when empty, under a name that depends on the
					// operation: TransactionType 1 uses the "ToAdd" name and every other type uses
					// the plain count name.
					if (TransactionType() == 1)
					{
						AddField("recurringSubscriptionInfo_numberOfPaymentsToAdd", GetFieldValue(i));
					}
					else
					{
						AddField("recurringSubscriptionInfo_numberOfPayments", GetFieldValue(i));
					}
				}
				else if (((StringLength(GetFieldValue(i)) > 0)) && ((CompareIgnoreCase(GetConfigValue(i),"NULL") != 0)))
				{
					// Other slots are sent only when the value is non-empty and the configured
					// name is not "NULL" in any letter case, so setting a slot's name to NULL
					// leaves it out.
					AddField(GetConfigValue(i), GetFieldValue(i));
				}
			}
			// Extra keys come after all slots and are skipped when their value is empty; the key
			// and value are read with the same index.
			for ( i = 0; i < requestKeys.Count(); i ++ )
			{
				if (StringLength(GetRequestValue(i)) > 0)
				{
					AddField(((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
				}
			}
			return result;
		}
		
		/// <summary>
		/// Fills the form for the current operation, posts it, and maps the comma-separated reply
		/// onto parsed fields. TransactionType 2 and 1 send a fixed set of slots plus extra keys;
		/// other types use ApplyFieldValues(false) with fixed extras. The reply is read in full for
		/// type 0 and only briefly for the others.
		/// </summary>
		private int ProcessResponse()
		{
			int result = 0;
			int i;
			TextBuilder url;
			XmlDocument doc;
			TextBuilder approval;
			TextBuilder text;
			
			// Type 2 sends only slots 0, 1, 54 and 60 plus non-empty extra keys; unlike
			// AddFieldParameters, these slots are added even when empty.
			if (TransactionType() == 2)
			{
				AddField(GetConfigValue(0), GetFieldValue(0));
				AddField(GetConfigValue(1), GetFieldValue(1));
				AddField(GetConfigValue(54), GetFieldValue(54));
				AddField(GetConfigValue(60), GetFieldValue(60));
				for ( i = 0; i < requestKeys.Count(); i ++ )
				{
					if (StringLength(GetRequestValue(i)) > 0)
					{
						AddField(((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
					}
				}
			}
			else if (TransactionType() == 1)
			{
				// Type 1 sends the same four slots as type 2 plus slots 4, 2 and 3. Slots 2 and 3
				// go in raw here, without FormatExpirationDate.
				AddField(GetConfigValue(0), GetFieldValue(0));
				AddField(GetConfigValue(1), GetFieldValue(1));
				AddField(GetConfigValue(54), GetFieldValue(54));
				AddField(GetConfigValue(60), GetFieldValue(60));
				AddField(GetConfigValue(4), GetFieldValue(4));
				AddField(GetConfigValue(2), GetFieldValue(2));
				AddField(GetConfigValue(3), GetFieldValue(3));
				for ( i = 0; i < requestKeys.Count(); i ++ )
				{
					if (StringLength(GetRequestValue(i)) > 0)
					{
						AddField(((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
					}
				}
			}
			else
			{
				// Every other type takes its form from ApplyFieldValues. Type 0 adds two fixed
				// recurrence fields, and any entry that is not keyed adds Swiped=1.
				ApplyFieldValues(false);
				if (TransactionType() == 0)
				{
					AddField("RecurMethodID","0");
					AddField("RCRChargeWhen","OnDayOfCycle");
				}
				if (!cardData.IsKeyedEntry())
				{
					AddField("Swiped","1");
				}
			}
			#region execute transaction

			// base.GetNameOnCard() is used as the endpoint URL. Only when it ends in "/" is a
			// script name appended: transact.pl for type 0 and Recur.pl otherwise. A URL without
			// the trailing slash is used unchanged.
			url = new TextBuilder();
			url.SetValue(base.GetNameOnCard());
			if (url.EndsWith("/"))
			{
				if (TransactionType() == 0)
				{
					url.Append("transact.pl");
				}
				else
				{
					url.Append("Recur.pl");
				}
			}
			// The built URL is handed to FindNameOnCard before SubmitWithFallback sends the form.
			base.FindNameOnCard(url.ToText());
			SubmitWithFallback();
			doc = new XmlDocument(null, new object());
			text = new TextBuilder();
			// When response.address2 contains "html", the reply is parsed leniently and only the
			// text of /html/body is kept; a parse failure is reported as error 513. Otherwise the
			// raw content is used as is.
			if (response.address2.Contains("html"))
			{
				try
				{
					doc.SetLenient(true);
					doc.Parse(response.GetContent());
					doc.SelectPath("/html/body");
					text.SetValue(doc.GetText());
				}
				catch (EngineException)
				{
					throw new EngineException(513, "Unable to parse response: Invalid XML");
				}
			}
			else
				text.SetValue(response.GetContent());
			// The reply text is split on commas, and the parts are read back below through
			// inputValues, starting at index 0.
			AppendFieldWithSeparator(text.ToText(), ',', true);
			if (TransactionType() == 0)
			{
				// Type 0 rejects an empty reply, or a first part shorter than 5 characters, with
				// error 512 before any character is read.
				if ((inputValues.Count() == 0) || (inputValues.LengthAt(0) < 5))
				{
					throw new EngineException(512, "Truncated response from Gateway.");
				}
				approval = new TextBuilder();
				text.Clear();
				text.SetValue(inputValues.Get(0));
				// The first character of part 0 gives the status: Y, N and U map to "0", "1" and
				// "2" in field 0, and any other character goes to ProcessChar(0, …).
				switch (text.CharAt(0))
				{
					case 'Y':
						OnFieldParsed(0, "0");
						approval.SetValue(inputValues.Get(0));
						// For an approval whose first part has a space after its first character,
						// the last six characters become field 2. For example, "YAPPROVED 123456"
						// sets field 2 to "123456".
						if (approval.IndexOf(" ") > 0)
						{
							text.SetValue(inputValues.Get(0));
							text.Slice(inputValues.LengthAt(0) - 6, inputValues.LengthAt(0));
							OnFieldParsed(2, text.ToText());
						}
						break;
					
					case 'N':
						OnFieldParsed(0, "1");
						break;
					
					case 'U':
						OnFieldParsed(0, "2");
						break;
					
					default:
						ProcessChar(0, text.CharAt(0));
						break;
				}
				UpdateDecimalPoint();
				// Field 1 receives part 0 without its status letter, so "YAPPROVED 123456" gives
				// "APPROVED 123456".
				text.SetValue(inputValues.Get(0));
				text.Slice(1, inputValues.LengthAt(0));
				OnFieldParsed(1, text.ToText());
				// For parts 1 and 2 longer than five characters, the second-to-last character is
				// passed to ProcessChar with codes 5 and 4. Shorter parts leave those fields
				// untouched.
				if (inputValues.LengthAt(1) > 5)
				{
					text.SetValue(inputValues.Get(1));
					ProcessChar(5, text.CharAt(inputValues.LengthAt(1) - 2));
				}
				if (inputValues.LengthAt(2) > 5)
				{
					text.SetValue(inputValues.Get(2));
					ProcessChar(4, text.CharAt(inputValues.LengthAt(2) - 2));
				}
				// With exactly four parts, part 3 is the reference text. With more parts, parts 3
				// and 4 go to fields 6 and 3 and part 5 is the reference text.
				if (inputValues.Count() == 4)
				{
					text.SetValue(inputValues.Get(3));
				}
				else
				{
					OnFieldParsed(6, inputValues.Get(3));
					OnFieldParsed(3, inputValues.Get(4));
					text.SetValue(inputValues.Get(5));
				}
				// Only the text after the first "=" is kept for field 12, so "ref=A1" gives "A1".
				// An "=" at index 0, or no "=" at all, leaves field 12 unset.
				if (text.IndexOf("=") > 0)
				{
					text.RemoveUpTo(text.IndexOf("=") + 1);
					OnFieldParsed(12, text.ToText());
				}
			}
			else
			{
				// Other types read only the status letter of part 0, using the same Y/N/U mapping,
				// and take part 1 whole as field 1; there is no length check on this path.
				text.Clear();
				text.SetValue(inputValues.Get(0));
				switch (text.CharAt(0))
				{
					case 'Y':
						OnFieldParsed(0, "0");
						break;
					
					case 'N':
						OnFieldParsed(0, "1");
						break;
					
					case 'U':
						OnFieldParsed(0, "2");
						break;
					
					default:
						ProcessChar(0, text.CharAt(0));
						break;
				}
				UpdateDecimalPoint();
				OnFieldParsed(1, inputValues.Get(1));
			}
			
			#endregion
			return result;
		}
		
		/// <summary>
		/// Builds a SOAP envelope for the rebill service, posts it, and for a customer query copies
		/// the reply into box. EWayTransactionType selects event (0) or customer (1) elements, and
		/// TransactionType selects create (0), update (1), delete (2) or query (3). Any other
		/// combination throws error 593 before anything is sent.
		/// </summary>
		private int BuildManageRebillSoap()
		{
			int result = 0;
			TextBuilder xml = new TextBuilder();
			
			xml.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
			xml.Append("<soap:Header>\r\n");
			xml.Append("  <eWAYHeader xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">\r\n");
			// The header carries the value of ExpirationDate() as the customer ID, plus slots 0
			// and 1 under their configured names.
			XmlFieldWriter.Write(xml, "eWAYCustomerID", ExpirationDate());
			XmlFieldWriter.Write(xml, GetConfigValue(0), GetFieldValue(0));
			XmlFieldWriter.Write(xml, GetConfigValue(1), GetFieldValue(1));
			xml.Append("\r\n  </eWAYHeader>\r\n");
			xml.Append("</soap:Header>\r\n");
			xml.Append("<soap:Body>\r\n");
			if (EWayTransactionType() == 0)
			{
				if ((TransactionType() == 0) || (TransactionType() == 1))
				{
					// Create and update share one field list; update adds only RebillID from slot
					// 60 and uses the Update element name.
					if (TransactionType() == 1)
					{
						xml.Append("  <UpdateRebillEvent xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
						XmlFieldWriter.WriteEscaped(xml, "RebillID", GetFieldValue(60), true);
					}
					else
					{
						xml.Append("  <CreateRebillEvent xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
					}
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(56), GetFieldValue(56), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(59), GetFieldValue(59), true);
					XmlFieldWriter.WriteEscaped(xml, "RebillInvDes", GetFieldValue(58), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(7), GetFieldValue(7), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(4), GetFieldValue(4), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(2), GetFieldValue(2), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(3), GetFieldValue(3), true);
					// An empty slot 52 is sent as "0". The following date element comes from
					// PoNumber() run through ConvertDateForRequest.
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(52), ((StringLength(GetFieldValue(52)) > 0)) ? GetFieldValue(52) : "0", true);
					// RebillInitDate
					XmlFieldWriter.WriteEscaped(xml, "RebillInitDate", ConvertDateForRequest(PoNumber()), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(46), GetFieldValue(46), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(50), GetFieldValue(50), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(48), GetFieldValue(48), true);
					// Slot 47 passes through when it is empty or numeric. The unit names Days,
					// Weeks, Months and Years, in any letter case, become 1 to 4, so "weeks" is
					// sent as "2"; any other text throws 593.
					if ((StringLength(GetFieldValue(47)) == 0) || (XmlFieldWriter.IsNumeric(GetFieldValue(47))))
					{
						XmlFieldWriter.WriteEscaped(xml, GetConfigValue(47), GetFieldValue(47), true);
					}
					else if (CompareIgnoreCase("Days", GetFieldValue(47)) == 0)
					{
						XmlFieldWriter.Write(xml, GetConfigValue(47), "1");
					}
					else if (CompareIgnoreCase("Weeks", GetFieldValue(47)) == 0)
					{
						XmlFieldWriter.Write(xml, GetConfigValue(47), "2");
					}
					else if (CompareIgnoreCase("Months", GetFieldValue(47)) == 0)
					{
						XmlFieldWriter.Write(xml, GetConfigValue(47), "3");
					}
					else if (CompareIgnoreCase("Years", GetFieldValue(47)) == 0)
					{
						XmlFieldWriter.Write(xml, GetConfigValue(47), "4");
					}
					else
					{
						throw new EngineException(593, "Invalid FrequencyUnit value specified.");
					}
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(51), GetFieldValue(51), true);
					if (TransactionType() == 1)
					{
						xml.Append("\r\n  </UpdateRebillEvent>\r\n");
					}
					else
					{
						xml.Append("\r\n  </CreateRebillEvent>\r\n");
					}
				}
				else if (TransactionType() == 2)
				{
					// Delete and query send only slot 56 and RebillID from slot 60, written with
					// Write rather than WriteEscaped.
					xml.Append("\r\n  <DeleteRebillEvent xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
					XmlFieldWriter.Write(xml, GetConfigValue(56), GetFieldValue(56));
					XmlFieldWriter.Write(xml, "RebillID", GetFieldValue(60));
					xml.Append("\r\n  </DeleteRebillEvent>\r\n");
				}
				else if (TransactionType() == 3)
				{
					xml.Append("\r\n  <QueryRebillEvent xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
					XmlFieldWriter.Write(xml, GetConfigValue(56), GetFieldValue(56));
					XmlFieldWriter.Write(xml, "RebillID", GetFieldValue(60));
					xml.Append("\r\n  </QueryRebillEvent>\r\n");
				}
				else
				{
					throw new EngineException(593, "TransactionType Not Supported By Eway Gateway 'Rebill Event' Transaction Type.");
				}
			}
			else if (EWayTransactionType() == 1)
			{
				if ((TransactionType() == 0) || (TransactionType() == 1))
				{
					if (TransactionType() == 1)
					{
						// Customer update identifies the record with RebillCustomerID from slot
						// 60; create leaves it out.
						xml.Append("  <UpdateRebillCustomer xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
						XmlFieldWriter.Write(xml, "RebillCustomerID", GetFieldValue(60));
					}
					else
					{
						xml.Append("  <CreateRebillCustomer xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
					}
					// customerTitle
					XmlFieldWriter.WriteEscaped(xml, "customerTitle", base.FindRequestValue("customerTitle"), true);
					// Customer fields mix configured slots with optional request values looked up
					// by name, and slot 58 is reused as customerComments.
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(25), GetFieldValue(25), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(26), GetFieldValue(26), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(27), GetFieldValue(27), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(29), GetFieldValue(29), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(30), GetFieldValue(30), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(23), GetFieldValue(23), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(31), GetFieldValue(31), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(32), GetFieldValue(32), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(33), GetFieldValue(33), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(35), GetFieldValue(35), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(34), GetFieldValue(34), true);
					XmlFieldWriter.WriteEscaped(xml, "customerPhone2", base.FindRequestValue("customerPhone2"), true);
					XmlFieldWriter.WriteEscaped(xml, GetConfigValue(24), GetFieldValue(24), true);
					// customerJobDesc
					XmlFieldWriter.WriteEscaped(xml, "customerJobDesc", base.FindRequestValue("customerJobDesc"), true);
					XmlFieldWriter.WriteEscaped(xml, "customerComments", GetFieldValue(58), true);
					XmlFieldWriter.WriteEscaped(xml, "customerURL", base.FindRequestValue("customerURL"), true);
					if (TransactionType() == 1)
					{
						xml.Append("\r\n  </UpdateRebillCustomer>\r\n");
					}
					else
					{
						xml.Append("\r\n  </CreateRebillCustomer>\r\n");
					}
				}
				else if (TransactionType() == 2)
				{
					xml.Append("\r\n  <DeleteRebillCustomer xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
					XmlFieldWriter.Write(xml, "RebillCustomerID", GetFieldValue(60));
					xml.Append("\r\n  </DeleteRebillCustomer>\n");
				}
				else if (TransactionType() == 3)
				{
					xml.Append("\r\n  <QueryRebillCustomer xmlns=\"http://www.eway.com.au/gateway/rebill/manageRebill\">");
					XmlFieldWriter.Write(xml, "RebillCustomerID", GetFieldValue(60));
					xml.Append("\r\n  </QueryRebillCustomer>\r\n");
				}
				else
				{
					throw new EngineException(593, "TransactionType Not Supported By Eway Gateway 'Rebill Customer' Transaction Type.");
				}
			}
			else
			{
				throw new EngineException(593, "Invalid EwayTransactionType.");
			}
			xml.Append("</soap:Body>\r\n");
			xml.Append("</soap:Envelope>\r\n");
			// The envelope is posted as UTF-8 XML, and the reply body goes to AppendWithSlash
			// before any GetResponseValue lookup.
			SetContentType("text/xml; charset=utf-8");
			SetPostData(xml.ToBytes());
			SubmitRequest();
			AppendWithSlash(response.GetContent());
			// Only a customer query reads the reply back. box is reset first so no earlier values
			// remain, then it is filled from the first child of Body and that child's first child.
			if ((TransactionType() == 3) && (EWayTransactionType() == 1))
			{
				box.Reset();
				box.SetId(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerRef"));
				box.SetFirstName(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerFirstName"));
				box.SetLastName(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerLastName"));
				amountBuilder.SetValue(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerCompany"));
				box.SetEmail(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerEmail"));
				box.SetAddress(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerAddress"));
				box.SetCity(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerSuburb"));
				box.SetState(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerState"));
				box.SetZip(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerPostCode"));
				box.SetCountry(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerCountry"));
				box.SetPhone(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerPhone1"));
				box.SetFax(GetResponseValue("/Envelope/Body/[1]/[1]/CustomerFax"));
			}
			return result;
		}
		
		/// <summary>
		/// Writes an order XML document from the slots, sends it to the host and port taken from
		/// base.GetNameOnCard(), and parses the XML reply into responseFields. The order type is
		/// always SALE.
		/// </summary>
		private int BuildOrderXml()
		{
			int result = 0;
			TextBuilder xml = new TextBuilder();
			TextBuilder temp = new TextBuilder();
			int addressNumber;
			TextBuilder host;
			int hostStart;
			int portIndex;
			int port;
			TextBuilder wrapped;

			xml.Append("<order>\n");
			// merchant info
			xml.Append("  <merchantinfo>\n");
			
			XmlFieldWriter.WriteEscaped(xml, GetConfigValue(0), GetFieldValue(0), true);
			xml.Append("\n  </merchantinfo>\n");
			xml.Append("  <orderoptions>\n");
			XmlFieldWriter.WriteEscaped(xml, "ordertype", "SALE", true);
			// Currency slot 62 is written only when GetCurrencyCode() returns true.
			if (GetCurrencyCode())
			{
				XmlFieldWriter.Write(xml, GetConfigValue(62), GetFieldValue(62));
			}
			xml.Append("\n  </orderoptions>\n");
			xml.Append("  <payment>\n");
			XmlFieldWriter.WriteEscaped(xml, GetConfigValue(46), GetFieldValue(46), true);
			xml.Append("\n  </payment>\n");
			// The creditcard element appears only when track data or an account number is present.
			if ((StringLength(cardData.GetTrackData()) != 0) || (StringLength(cardData.GetAccountNumber()) != 0))
			{
				xml.Append("  <creditcard>\n");
				
				// A request that passes IsValidRequest and was not keyed sends track slots 9 and
				// 10. Otherwise the card number and expiry slots 4, 2 and 3 are sent.
				if (IsValidRequest() && ! (cardData.IsKeyedEntry()))
				{
					XmlFieldWriter.Write(xml, GetConfigValue(9), GetFieldValue(9));
					XmlFieldWriter.Write(xml, GetConfigValue(10), GetFieldValue(10));
				}
				else
				{
					XmlFieldWriter.Write(xml, GetConfigValue(4), GetFieldValue(4));
					XmlFieldWriter.Write(xml, GetConfigValue(2), GetFieldValue(2));
					XmlFieldWriter.Write(xml, GetConfigValue(3), GetFieldValue(3));
					// When raw account data exists, a CVV presence of 0 is raised to 1 before
					// slots 5 and 6 are written, so those slots are read after the change.
					if (StringLength(((CardEntry) cardData).GetRawAccountData()) > 0)
					{
						if (((CardEntry)cardData).GetCvvPresence() == 0)
							((CardEntry)cardData).SetCvvPresence(1);
						
						XmlFieldWriter.Write(xml, GetConfigValue(5), GetFieldValue(5));
						XmlFieldWriter.Write(xml, GetConfigValue(6), GetFieldValue(6));
					}
				}
				xml.Append("\n  </creditcard>\n");
			}
			xml.Append("  <billing>\n");
			
			// A street number parsed from box.GetAddress() is written as addrnum; a result of 0
			// means none, and the element is left out.
			addressNumber = ((LicenseChecker)this).ParseNumber(box.GetAddress());
			if (addressNumber != 0)
			{
				temp.Clear();
				temp.AppendNumber(addressNumber);
				XmlFieldWriter.Write(xml, "addrnum", temp.ToText());
			}
			XmlFieldWriter.Write(xml, GetConfigValue(31), GetFieldValue(31));
			XmlFieldWriter.Write(xml, GetConfigValue(7), GetFieldValue(7));
			XmlFieldWriter.Write(xml, GetConfigValue(27), GetFieldValue(27));
			XmlFieldWriter.Write(xml, GetConfigValue(28), GetFieldValue(28));
			XmlFieldWriter.Write(xml, GetConfigValue(29), GetFieldValue(29));
			XmlFieldWriter.Write(xml, GetConfigValue(30), GetFieldValue(30));
			XmlFieldWriter.Write(xml, GetConfigValue(32), GetFieldValue(32));
			XmlFieldWriter.Write(xml, GetConfigValue(34), GetFieldValue(34));
			XmlFieldWriter.Write(xml, GetConfigValue(35), GetFieldValue(35));
			XmlFieldWriter.Write(xml, GetConfigValue(33), GetFieldValue(33));
			XmlFieldWriter.Write(xml, GetConfigValue(24), GetFieldValue(24));
			xml.Append("\n  </billing>\n");
			// The shipping children are built in temp and written as the content of a single
			// shipping element.
			temp.Clear();
			XmlFieldWriter.Write(temp, GetConfigValue(36), GetFieldValue(36));
			XmlFieldWriter.Write(temp, GetConfigValue(38), GetFieldValue(38));
			XmlFieldWriter.Write(temp, GetConfigValue(39), GetFieldValue(39));
			XmlFieldWriter.Write(temp, GetConfigValue(40), GetFieldValue(40));
			XmlFieldWriter.Write(temp, GetConfigValue(41), GetFieldValue(41));
			XmlFieldWriter.Write(temp, GetConfigValue(42), GetFieldValue(42));
			XmlFieldWriter.Write(temp, GetConfigValue(43), GetFieldValue(43));
			XmlFieldWriter.Write(temp, GetConfigValue(45), GetFieldValue(45));
			XmlFieldWriter.Write(temp, GetConfigValue(44), GetFieldValue(44));
			XmlFieldWriter.Write(xml, "shipping", temp.ToText());
			// transaction details
			xml.Append("  <transactiondetails>\n");
			
			// Type 0 identifies the order by slot 56, and other types by slot 60.
			if (TransactionType() == 0)
			{
				XmlFieldWriter.Write(xml, GetConfigValue(56), GetFieldValue(56));
			}
			else
			{
				XmlFieldWriter.Write(xml, GetConfigValue(60), GetFieldValue(60));
			}
			XmlFieldWriter.Write(xml, GetConfigValue(59), GetFieldValue(59));
			// Requests that pass IsValidRequest add a fixed RETAIL origin and a terminal type
			// taken from Tax().
			if (IsValidRequest())
			{
				XmlFieldWriter.Write(xml, "transactionorigin", "RETAIL");
				XmlFieldWriter.Write(xml, "terminaltype", Tax());
			}
			xml.Append("\n  </transactiondetails>\n");
			// periodic
			temp.Clear();
			// periodicity joins slot 47 and slot 48 with no separator, so "m" and "1" give "m1".
			temp.Append(GetFieldValue(47));
			temp.Append(GetFieldValue(48));
			xml.Append("  <periodic>\n");
			
			XmlFieldWriter.Write(xml, GetConfigValue(54), GetFieldValue(54));
			//numberofpayments
			XmlFieldWriter.Write(xml, GetConfigValue(49), GetFieldValue(49));
			//threshold
			XmlFieldWriter.Write(xml, "threshold", base.FindRequestValue("threshold"));
			//Periodicity
			XmlFieldWriter.Write(xml, "periodicity", temp.ToText());
			XmlFieldWriter.Write(xml, GetConfigValue(50), GetFieldValue(50));
			XmlFieldWriter.Write(xml, GetConfigValue(58), GetFieldValue(58));
			xml.Append("\n  </periodic>\n");
			xml.Append("</order>");
			
			// now establish the connection
			SetContentType("application/url-encoded");
			SetPostData(xml.ToBytes());
			host = new TextBuilder();
			hostStart = 0;
			portIndex = 0;
			host.SetValue(base.GetNameOnCard());
			hostStart = host.IndexOf("://");
			if (hostStart < 0)
				hostStart = 0;
			else
				hostStart += 3;
			portIndex = host.IndexOf(":", hostStart);
			port = 0;
			if (portIndex == -1)
			{
				port = 1129;
			}
			else
			{
				temp.Clear();
				temp.SetValue(host.ToText());
				temp.RemoveUpTo(portIndex + 1);
				port = temp.ToInt();
			}
			host.Crop(hostStart, portIndex == -1 ? host.Length() : portIndex);
			// Connection settings are applied before Connect: connection mode 2, transfer state 1,
			// protocol 1 and the default firewall option.
			connectionMode = 2;
			((HttpClient)this).transferState = 1;
			SetProtocol(1);
			SetFirewallType(PaymentGateway.LicenseChecker.DefaultOption);
			Connect(host.ToText(), port);
			// If sending fails, the connection is marked as not connected before the exception is
			// rethrown, so the object does not report a live connection afterwards.
			try
			{
				SendData(((HttpClient)this).GetRequestData());
			}
			catch (EngineException)
			{
				SetConnected(false);
				throw;
			}
			((ResponseBase)this).ReadResponse();
			#region process HTTP response
			// The trimmed reply is wrapped in a root element so that a body made of several
			// sibling elements parses as one document. The wrapped text also replaces the stored
			// response content, and fields are read under /root/.
			wrapped = new TextBuilder();
			temp.Clear();
			temp.SetValue(base.GetEncodedResponse());
			temp.Trim();
			wrapped.SetValue("<root>");
			wrapped.Append(temp.ToText());
			wrapped.Append("</root>");
			response.SetContent(wrapped.ToText());
			
			ParseXmlResponse(base.responseFields, wrapped.ToText(), "/root/");
			#endregion
			UpdateDecimalPoint();
			// The result code is the fourth character of the result text, so "ABCDE" gives "D".
			// Text shorter than four characters gives an empty code.
			if (StringLength(response.GetResultText()) >= 4)
			{
				temp.SetValue(response.GetResultText());
				temp.Slice(3, 4);
				response.SetResultCode(temp.ToText());
			}
			else
				response.SetResultCode("");
			
			return result;
		}
		
		/// <summary>
		/// Builds a SOAP request with an inquiry or a CRD body, posts it, and records the reply
		/// with AppendWithSlash. TransactionType 3 chooses inquiry and any other type chooses CRD;
		/// TrackingNumber() 0 chooses the recurring-payment form and any other value the
		/// registration form. All four forms share a header of slots 0 and 1 plus the
		/// PaymentChannel and SourceIP request values.
		/// </summary>
		protected internal int BuildRecurringInquirySoap()
		{
			int result = 0;
			TextBuilder xml = new TextBuilder();
			TextBuilder temp = new TextBuilder();
			
			xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
			xml.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n");
			xml.Append("<soap:Body>\r\n");
			if (TransactionType() == 3)
			{
				if (TrackingNumber() == 0)
				{
					xml.Append("<RecurringPaymentInquiry xmlns=\"http://govconnect.com/epay\">\r\n");
					// request
					xml.Append("<request>\r\n");
					// Header
					xml.Append("<Header>\r\n");
					XmlFieldWriter.Write(xml, GetConfigValue(0), GetFieldValue(0));
					XmlFieldWriter.Write(xml, GetConfigValue(1), GetFieldValue(1));
					XmlFieldWriter.Write(xml, "PaymentChannel", base.FindRequestValue("PaymentChannel"));
					XmlFieldWriter.Write(xml, "SourceIP", base.FindRequestValue("SourceIP"));
					xml.Append("\r\n</Header>\r\n");
					XmlFieldWriter.Write(xml, "RecurringID", GetFieldValue(60));
					xml.Append("\r\n</request>\r\n");
					xml.Append("</RecurringPaymentInquiry>\r\n");
				}
				else
				{
					xml.Append("<RegistrationInquiry xmlns=\"http://govconnect.com/epay\">\r\n");
					// request
					xml.Append("<request>\r\n");
					// Header
					xml.Append("<Header>\r\n");
					XmlFieldWriter.Write(xml, GetConfigValue(0), GetFieldValue(0));
					XmlFieldWriter.Write(xml, GetConfigValue(1), GetFieldValue(1));
					XmlFieldWriter.Write(xml, "PaymentChannel", base.FindRequestValue("PaymentChannel"));
					XmlFieldWriter.Write(xml, "SourceIP", base.FindRequestValue("SourceIP"));
					xml.Append("\r\n</Header>\r\n");
					XmlFieldWriter.Write(xml, "RegistrationID", GetFieldValue(60));
					xml.Append("\r\n</request>\r\n");
					xml.Append("</RegistrationInquiry>\r\n");
				}
			}
			else
			{
				if (TrackingNumber() == 0)
				{
					xml.Append("<RecurringPaymentCRD xmlns=\"http://govconnect.com/epay\">\r\n");
				}
				else
				{
					xml.Append("<RegistrationCRD xmlns=\"http://govconnect.com/epay\">\r\n");
				}
				// request
				xml.Append("<request>\r\n");
				// Header
				xml.Append("<Header>\r\n");
				XmlFieldWriter.Write(xml, GetConfigValue(0), GetFieldValue(0));
				XmlFieldWriter.Write(xml, GetConfigValue(1), GetFieldValue(1));
				XmlFieldWriter.Write(xml, "PaymentChannel", base.FindRequestValue("PaymentChannel"));
				XmlFieldWriter.Write(xml, "SourceIP", base.FindRequestValue("SourceIP"));
				xml.Append("\r\n</Header>\r\n");
				// A non-empty Action request value overrides slot 54.
				XmlFieldWriter.Write(xml, GetConfigValue(54), ((StringLength(base.FindRequestValue("Action")) > 0)) ? base.FindRequestValue("Action") : GetFieldValue(54));
				if (TrackingNumber() == 0)
				{
					// The recurring-payment form carries RecurringID from slot 60 and its schedule
					// fields; ConvFeeAmount comes from SessionToken().
					XmlFieldWriter.Write(xml, "RecurringID", GetFieldValue(60));
					xml.Append("\r\n<RecurringPaymentInfo>\r\n");
					XmlFieldWriter.Write(xml, GetConfigValue(56), GetFieldValue(56));
					XmlFieldWriter.Write(xml, GetConfigValue(50), GetFieldValue(50));
					XmlFieldWriter.Write(xml, GetConfigValue(51), GetFieldValue(51));
					XmlFieldWriter.Write(xml, GetConfigValue(48), GetFieldValue(48));
					XmlFieldWriter.Write(xml, "IntervalParam1", base.FindRequestValue("IntervalParam1"));
					XmlFieldWriter.Write(xml, "IntervalParam2", base.FindRequestValue("IntervalParam2"));
					XmlFieldWriter.Write(xml, "IntervalParam3", base.FindRequestValue("IntervalParam3"));
					XmlFieldWriter.Write(xml, "IntervalParam4", base.FindRequestValue("IntervalParam4"));
					XmlFieldWriter.Write(xml, GetConfigValue(46), GetFieldValue(46));
					//Conveniencefee
					XmlFieldWriter.Write(xml, "ConvFeeAmount", SessionToken());
					XmlFieldWriter.Write(xml, GetConfigValue(59), GetFieldValue(59));
					//ScheduleType
					XmlFieldWriter.Write(xml, "ScheduleType", base.FindRequestValue("ScheduleType"));
					xml.Append("\r\n</RecurringPaymentInfo>\r\n");
				}
				else
				{
					//LookupReference
					XmlFieldWriter.Write(xml, "LookupReference", base.FindRequestValue("LookupReference"));
					//AgreedToTerms
					XmlFieldWriter.Write(xml, "AgreedToTerms", FormatLevel2Flags(RequireCardVerification()));
					// The registration form sends AgreedToTerms from
					// FormatLevel2Flags(RequireCardVerification()) and RegisterID from slot 60,
					// followed by exactly one payment block.
					XmlFieldWriter.Write(xml, "RegisterID", GetFieldValue(60));
					//EFT
					if ((StringLength(GetFieldValue(14)) > 0) || (StringLength(GetFieldValue(13)) > 0))
					{
						// Bank details are sent when slot 14 or slot 13 is non-empty; otherwise a
						// card block is sent.
						xml.Append("\r\n<PaymentInfo>\r\n");
						// A PaymentMedium request value wins. Otherwise account class 1 gives
						// BusinessCheck and any other class gives eCheck.
						if (StringLength(base.FindRequestValue("PaymentMedium")) > 0)
							XmlFieldWriter.Write(xml, "PaymentMedium", base.FindRequestValue("PaymentMedium"));
						else if (bankAccount.GetAccountClass() == 1)
							XmlFieldWriter.Write(xml, "PaymentMedium", "BusinessCheck");
						else
							XmlFieldWriter.Write(xml, "PaymentMedium", "eCheck");
						xml.Append("\r\n<PaymentInfoEFT>\r\n");
						XmlFieldWriter.Write(xml, GetConfigValue(16), GetFieldValue(16));
						XmlFieldWriter.Write(xml, GetConfigValue(13), GetFieldValue(13));
						XmlFieldWriter.Write(xml, GetConfigValue(14), GetFieldValue(14));
						XmlFieldWriter.Write(xml, "BankState", base.FindRequestValue("BankState"));
						XmlFieldWriter.Write(xml, GetConfigValue(17), GetFieldValue(17));
						XmlFieldWriter.Write(xml, GetConfigValue(19), GetFieldValue(19));
						XmlFieldWriter.Write(xml, GetConfigValue(20), GetFieldValue(20));
						// Account class 0 sends slot 22 as SSN. Any other class sends slot 23, and
						// slot 22 as FederalTaxID.
						if (bankAccount.GetAccountClass() == 0)
						{
							XmlFieldWriter.Write(xml, "SSN", GetFieldValue(22));
						}
						else
						{
							XmlFieldWriter.Write(xml, GetConfigValue(23), GetFieldValue(23));
							XmlFieldWriter.Write(xml, "FederalTaxID", GetFieldValue(22));
						}
						//authorizationMedium
						XmlFieldWriter.Write(xml, "AuthorizationMedium", base.FindRequestValue("AuthorizationMedium"));
						//prenotestatus
						XmlFieldWriter.Write(xml, "PreNoteStatus", base.FindRequestValue("PreNoteStatus"));
						//Address
						temp.Clear();
						XmlFieldWriter.Write(temp, GetConfigValue(25), GetFieldValue(25));
						XmlFieldWriter.Write(temp, GetConfigValue(26), GetFieldValue(26));
						XmlFieldWriter.Write(temp, GetConfigValue(34), GetFieldValue(34));
						XmlFieldWriter.Write(temp, GetConfigValue(33), GetFieldValue(33));
						XmlFieldWriter.Write(temp, GetConfigValue(27), GetFieldValue(27));
						XmlFieldWriter.Write(temp, GetConfigValue(28), GetFieldValue(28));
						XmlFieldWriter.Write(temp, GetConfigValue(29), GetFieldValue(29));
						XmlFieldWriter.Write(temp, GetConfigValue(30), GetFieldValue(30));
						XmlFieldWriter.Write(temp, GetConfigValue(31), GetFieldValue(31));
						XmlFieldWriter.Write(temp, GetConfigValue(32), GetFieldValue(32));
						XmlFieldWriter.Write(xml, "AddressBilling", temp.ToText());
						xml.Append("\r\n</PaymentInfoEFT>\r\n");
						xml.Append("</PaymentInfo>\r\n");
					}
					else
					{
						xml.Append("\r\n<PaymentInfo>\r\n");
						// Without a PaymentMedium request value, an entry that is not keyed is
						// sent as POS and a keyed one as CreditCard.
						if (StringLength(base.FindRequestValue("PaymentMedium")) > 0)
							XmlFieldWriter.Write(xml, "PaymentMedium", base.FindRequestValue("PaymentMedium"));
						else if (!cardData.IsKeyedEntry())
						{
							XmlFieldWriter.Write(xml, "PaymentMedium", "POS");
						}
						else
							XmlFieldWriter.Write(xml, "PaymentMedium", "CreditCard");
						xml.Append("\r\n<PaymentInfoCC>\r\n");
						XmlFieldWriter.Write(xml, GetConfigValue(4), GetFieldValue(4));
						XmlFieldWriter.Write(xml, GetConfigValue(2), FormatExpirationDate(2));
						XmlFieldWriter.Write(xml, GetConfigValue(56), GetFieldValue(56));
						// Swiped entries add slot 9 and chip entries add slot 10; any other entry
						// sends neither.
						if (cardData.IsSwipedEntry())
							XmlFieldWriter.Write(xml, GetConfigValue(9), GetFieldValue(9));
						else if (cardData.IsChipEntry())
							XmlFieldWriter.Write(xml, GetConfigValue(10), GetFieldValue(10));
						XmlFieldWriter.Write(xml, GetConfigValue(5), GetFieldValue(5));
						//Address
						temp.Clear();
						XmlFieldWriter.Write(temp, GetConfigValue(25), GetFieldValue(25));
						XmlFieldWriter.Write(temp, GetConfigValue(26), GetFieldValue(26));
						XmlFieldWriter.Write(temp, GetConfigValue(7), GetFieldValue(7));
						XmlFieldWriter.Write(temp, GetConfigValue(34), GetFieldValue(34));
						XmlFieldWriter.Write(temp, GetConfigValue(33), GetFieldValue(33));
						XmlFieldWriter.Write(temp, GetConfigValue(27), GetFieldValue(27));
						XmlFieldWriter.Write(temp, GetConfigValue(28), GetFieldValue(28));
						XmlFieldWriter.Write(temp, GetConfigValue(29), GetFieldValue(29));
						XmlFieldWriter.Write(temp, GetConfigValue(30), GetFieldValue(30));
						XmlFieldWriter.Write(temp, GetConfigValue(31), GetFieldValue(31));
						XmlFieldWriter.Write(temp, GetConfigValue(32), GetFieldValue(32));
						XmlFieldWriter.Write(xml, "BillingAddress", temp.ToText());
						temp.Clear();
						XmlFieldWriter.Write(temp, GetConfigValue(36), GetFieldValue(36));
						XmlFieldWriter.Write(temp, GetConfigValue(37), GetFieldValue(37));
						XmlFieldWriter.Write(temp, GetConfigValue(45), GetFieldValue(45));
						XmlFieldWriter.Write(temp, GetConfigValue(44), GetFieldValue(44));
						XmlFieldWriter.Write(temp, GetConfigValue(38), GetFieldValue(38));
						XmlFieldWriter.Write(temp, GetConfigValue(39), GetFieldValue(39));
						XmlFieldWriter.Write(temp, GetConfigValue(40), GetFieldValue(40));
						XmlFieldWriter.Write(temp, GetConfigValue(41), GetFieldValue(41));
						XmlFieldWriter.Write(temp, GetConfigValue(42), GetFieldValue(42));
						XmlFieldWriter.Write(temp, GetConfigValue(43), GetFieldValue(43));
						XmlFieldWriter.Write(xml, "ShippingAddress", temp.ToText());
						XmlFieldWriter.Write(xml, GetConfigValue(8), GetFieldValue(8));
						//ECommerce
						XmlFieldWriter.Write(xml, "ECommerceGoodsFlag", base.FindRequestValue("ECommerceGoodsFlag"));
						XmlFieldWriter.Write(xml, GetConfigValue(11), GetFieldValue(11));
						XmlFieldWriter.Write(xml, GetConfigValue(12), GetFieldValue(12));
						xml.Append("\r\n</PaymentInfoCC>\r\n");
						xml.Append("</PaymentInfo>\r\n");
					}
				}
				xml.Append("</request>\r\n");
				if (TrackingNumber() == 0)
					xml.Append("</RecurringPaymentCRD>\r\n");
				else
					xml.Append("</RegistrationCRD>\r\n");
			}
			xml.Append("</soap:Body>\r\n");
			xml.Append("</soap:Envelope>\r\n");
			SetContentType("text/xml; charset=utf-8");
			SetPostData(xml.ToBytes());
			// On a failed submit, the reply is still recorded and parsed leniently. If the path
			// test succeeds, a new exception keeps the original code but carries the selected
			// text; otherwise the original exception is rethrown.
			try
			{
				SubmitRequest();
			}
			catch (EngineException ex)
			{
				AppendWithSlash(response.GetContent());
				XmlDocument doc = new XmlDocument(null, new object());
				doc.SetLenient(true);
				doc.Parse(response.GetContent());
				if (doc.TryPath(""))
				{
					doc.SelectPath("");
					throw new EngineException(ex.Code(), doc.GetText());
				}
				throw;
			}
			AppendWithSlash(response.GetContent());
			
			return result;
		}
	}
}
