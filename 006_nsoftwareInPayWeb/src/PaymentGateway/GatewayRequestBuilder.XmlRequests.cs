/*
 * Builds XML request bodies for four kinds of gateway exchange, sends each one and reads the reply
 * back into the shared response state held in base.Data and gatewayResponse. ProcessCreditCard
 * picks a modification or an authorization body, signs the authorization fields with HashBuilder
 * and checks any signature that comes back. SubmitOrderXml writes an order document, takes host
 * and port from the GetNameOnCard value and opens the connection itself instead of calling
 * SendWithRetry. ProcessGiftCard checks its inputs, builds a transaction document and signs an
 * HMAC-SHA1 over the method, content type, body digest, timestamp and path. ProcessSoapPayment
 * wraps a header and a per-type body in a SOAP envelope; in the three methods that call
 * SendWithRetry, the content type and body bytes go to hn and hG just before that call.
 */
using System;
using System.Web;
using System.IO;

namespace PaymentGateway
{
	internal partial class GatewayRequestBuilder : GatewayConfigurator
	{
		/// <summary>
		/// Returns rc, which is always 0; failures surface as EngineException. When bo() is 2, 3 or
		/// 5 a TransactionModificationRequest is sent, and for any other value an AuthorizeRequest
		/// is sent.
		/// </summary>
		protected internal int ProcessCreditCard()
		{
			int rc = 0;
			
			TextBuilder sb = new TextBuilder();
			TextBuilder temp2 = new TextBuilder();
			HashBuilder hasher = new HashBuilder();
			RecordBuffer ts = new RecordBuffer();
			// The amount from field 36 is put into ts once through valueWriter.y with 12. The same
			// ts text goes into the XML and into the signature, so what is sent and what is hashed
			// always match.
			valueWriter.y(ts, GetFieldValue(36), 12);
			
			// The same three bo() values are tested again when the endpoint path is chosen and
			// when the reply is parsed. Changing one of these sets without the others would pair
			// one body with the wrong operation path or response root.
			if (bo() == 2 || bo() == 3 || bo() == 5)
			{
				sb.e("<TransactionModificationRequest xmlns=\"http://schemas.firstatlanticcommerce.com/gateway/data\">");
				valueWriter.p(sb, "ModificationType", GetFieldValue(35));
				valueWriter.p(sb, "AcquirerId", base.FindRequestValue("AcquirerId"));
				valueWriter.p(sb, this.GetFieldName(1), GetFieldValue(1));
				valueWriter.p(sb, this.GetFieldName(0), GetFieldValue(0));
				valueWriter.p(sb, this.GetFieldName(40), GetFieldValue(40));
				valueWriter.p(sb, this.GetFieldName(36), ts.GetString());
				// When dt of the configured exponent is 0, the literal "2" is sent. Otherwise the
				// configured text is sent as it is, so a configured "3" goes out as "3".
				valueWriter.p(sb, "CurrencyExponent", (dt(base.GetCurrencyExponent()) == 0 ? "2" : base.GetCurrencyExponent()));	
				sb.e("</TransactionModificationRequest>");
			}
			else
			{
				sb.e("<AuthorizeRequest xmlns=\"http://schemas.firstatlanticcommerce.com/gateway/data\">");
				sb.e("<TransactionDetails>");
				valueWriter.p(sb, "AcquirerId", base.FindRequestValue("AcquirerId"));
				valueWriter.p(sb, this.GetFieldName(0), GetFieldValue(0));
				valueWriter.p(sb, this.GetFieldName(40), GetFieldValue(40));
				// TransactionCode is a sum of flags. bo() of 7 gives only 2. Otherwise 8 is added
				// when bo() is 0, 1 when field 16 or field 20 passes dt, and 4 when the 3-D fields
				// pass. Example: bo() is 0 with billing field 16 and both 3-D values set, which
				// gives 8 + 1 + 4 = 13.
				int transactionCode = 0;
				if (bo() == 7)
					transactionCode += 2;
				else 
				{
                    if (bo() == 0)
                        transactionCode += 8;
					if (dt(GetFieldValue(16)) > 0 || dt(GetFieldValue(20)) > 0)
						transactionCode += 1;
					// This is the same test that later adds the ThreeDSecureDetails block, so flag
					// 4 and that block always appear together.
					if (dt(GetFieldValue(47)) > 0 && dt(Gd()) > 0)
						transactionCode += 4;
				}
				valueWriter.j(sb, "TransactionCode", transactionCode);
				valueWriter.p(sb, this.GetFieldName(36), ts.GetString());
				valueWriter.p(sb, this.GetFieldName(37), GetFieldValue(37));
				valueWriter.p(sb, "CurrencyExponent", (dt(base.GetCurrencyExponent()) == 0 ? "2" : base.GetCurrencyExponent()));	
				// The signature input is field 1, field 0, AcquirerId, field 40, the amount text
				// and field 37, appended in that order. Any change to the order or to a value
				// changes the Signature that is sent.
				hasher.Clear();
				hasher.Append(GetFieldValue(1));
				hasher.Append(GetFieldValue(0));
				hasher.Append(base.FindRequestValue("AcquirerId"));
				hasher.Append(GetFieldValue(40));
				hasher.Append(ts.GetString());
				hasher.Append(GetFieldValue(37));
				hasher.HashSha1();
				hasher.HashSha256();
				valueWriter.p(sb, "SignatureMethod", "SHA1");
				valueWriter.p(sb, "Signature", hasher.GetResult());
				sb.e("</TransactionDetails>");
				
				sb.e("<CardDetails>");
				valueWriter.p(sb, this.GetFieldName(4), GetFieldValue(4));
				valueWriter.p(sb, this.GetFieldName(2), this.FormatExpirationDate(2));
				valueWriter.p(sb, this.GetFieldName(5), GetFieldValue(5));
				valueWriter.p(sb, "IssueNumber", GG());
				// DateStart is the text of Gn() followed directly by Gs(), with no separator
				// between them.
				temp2.Set(Gn());
				temp2.e(Gs());
				valueWriter.p(sb, "DateStart", temp2.q());
				sb.e("</CardDetails>");
				
				sb.e("<BillingDetails>");
				valueWriter.p(sb, this.GetFieldName(16), GetFieldValue(16));
				valueWriter.p(sb, this.GetFieldName(17), GetFieldValue(17));
				valueWriter.p(sb, this.GetFieldName(20), GetFieldValue(20));
				valueWriter.p(sb, this.GetFieldName(14), GetFieldValue(14));
				valueWriter.p(sb, this.GetFieldName(15), GetFieldValue(15));
				valueWriter.p(sb, this.GetFieldName(18), GetFieldValue(18));
				valueWriter.p(sb, this.GetFieldName(19), GetFieldValue(19));
				valueWriter.p(sb, this.GetFieldName(21), GetFieldValue(21));
				valueWriter.p(sb, this.GetFieldName(22), GetFieldValue(22));
				valueWriter.p(sb, this.GetFieldName(23), GetFieldValue(23));
				sb.e("</BillingDetails>");
				
				if (dt(GetFieldValue(47)) > 0 && dt(Gd()) > 0)
				{
					sb.e("<ThreeDSecureDetails>");
					valueWriter.p(sb, this.GetFieldName(47), GetFieldValue(47));
					valueWriter.p(sb, "AuthenticationResult", Gd());
					valueWriter.p(sb, this.GetFieldName(46), GetFieldValue(46));
					valueWriter.p(sb, this.GetFieldName(45), GetFieldValue(45));
					sb.e("</ThreeDSecureDetails>");
				}

				sb.e("</AuthorizeRequest>");
			}
			
			// If the endpoint text ends in PGServiceXML, with or without a trailing slash, a slash
			// and the operation name are added and the result is stored back through
			// FindNameOnCard. For example, ".../PGServiceXML" becomes
			// ".../PGServiceXML/Authorize". Other endpoints are used unchanged.
			temp2.Set(base.GetNameOnCard());
			if (temp2.EndsWith("PGServiceXML") || temp2.EndsWith("PGServiceXML/"))
			{
				if (!temp2.EndsWith("/"))
					temp2.e("/");
				if (bo() == 2 || bo() == 3 || bo() == 5)
					temp2.e("TransactionModification");
				else
					temp2.e("Authorize");
				base.FindNameOnCard(temp2.q());
			}
			hn("application/xml");
			hG(sb.GetBytes());
			SendWithRetry();
			if (bo() == 2 || bo() == 3 || bo() == 5)
			 	ParseXmlResponse(base.Data, gatewayResponse.hW(), "/TransactionModificationResponse/");
			else
			{
				// Authorization results are read under CreditCardTransactionResults, and the
				// reply's OrderNumber is stored through gatewayResponse.GM.
				ParseXmlResponse(base.Data, gatewayResponse.hW(), "/AuthorizeResponse/CreditCardTransactionResults/");
				gatewayResponse.GM(GetResponseValue("/AuthorizeResponse/OrderNumber"));
				// The hasher is cleared so that no request data leaks in. The reply signature is
				// then recomputed from field 1, the returned MerchantId and AcquirerId, and
				// gatewayResponse.hp().
				hasher.Clear();
				hasher.Append(GetFieldValue(1));
				hasher.Append(GetResponseValue("/AuthorizeResponse/MerchantId"));
				hasher.Append(GetResponseValue("/AuthorizeResponse/AcquirerId"));
				hasher.Append(gatewayResponse.hp());
				hasher.HashSha1();
				hasher.HashSha256();
				TextBuilder temp = new TextBuilder();
				temp.Set(GetResponseValue("/AuthorizeResponse/Signature"));
				// A reply with no Signature is accepted. Error 593 is thrown only when a non-empty
				// returned signature differs from the recomputed one.
				if (temp.Length() > 0 && temp.IsEqualTo(hasher.GetResult()) == false)
					throw new EngineException(593, "Invalid Signature value returned from the server.");
			}
			// Runs after parsing on both branches, so the status reflects the values just read.
			UpdateResponseStatus();

			return rc;
		}

		/// <summary>
		/// Always returns 0. The order document is built with newlines and indentation, sent over a
		/// connection opened here, and the reply is parsed under an added root element.
		/// </summary>
		protected internal int SubmitOrderXml()
		{
			int rc = 0;

			TextBuilder temp1 = new TextBuilder();
			TextBuilder temp2 = new TextBuilder();

			if (bo() == 3)
				CardData.hf();

			// The gateway code is given a "NEW" prefix and passed to he, unless Description
			// already starts with "NEW". For example, "ABC" becomes "NEWABC".
			if (dt(GetGatewayCode()) > 0 && Description.StartsWith("NEW") == false)
			{
				temp2.Set("NEW");
				temp2.e(GetGatewayCode());
				he(temp2.q());
			}

			temp1.e("<order>\n");
			temp1.e("  <merchantinfo>\n");
			valueWriter.X(temp1, this.GetFieldName(0), GetFieldValue(0), true);
			temp1.e("\n  </merchantinfo>\n");
			
			temp1.e("  <orderoptions>\n");
			valueWriter.X(temp1, this.GetFieldName(35), GetFieldValue(35), true);
			// Field 44 is written only when GetCurrencyCode() returns true.
			if (GetCurrencyCode() == true) {
                valueWriter.p(temp1, this.GetFieldName(44), GetFieldValue(44));
			}
			temp1.e("\n  </orderoptions>\n");

            temp1.e("  <payment>\n");
            valueWriter.X(temp1, this.GetFieldName(36), GetFieldValue(36), true);
            // The card-type text is parsed by taxInfo.ParseXml before level-2 fields 1 and 6 are
            // read. The transaction details parse it again before reading fields 2 and 0.
            if (dt(GetCardType()) > 0)
            {
                taxInfo.ParseXml(GetCardType());
                valueWriter.p(temp1, GetLevel2FieldName(1), GetLevel2FieldValue(1));
                valueWriter.p(temp1, GetLevel2FieldName(6), GetLevel2FieldValue(6));
            }
            temp1.e("\n  </payment>\n");
			// The creditcard section is left out only when bo() is 2 or 6 and dt of both
			// CardData.he() and CardData.hW() is zero. In every other case it is written.
			if (!((bo() == 2 || bo() == 6) && dt(CardData.he()) == 0 && dt(CardData.hW()) == 0))
			{
				temp1.e("  <creditcard>\n");

				// For a card present where CardData.hR() is false, only fields 9 and 10 go out.
				// Otherwise the keyed fields 4, 2 and 3 are sent, followed by the 3-D fields 45,
				// 47 and 46.
				if (IsCardPresent == true && CardData.hR() == false)
				{
					valueWriter.p(temp1, this.GetFieldName(9), GetFieldValue(9));
					valueWriter.p(temp1, this.GetFieldName(10), GetFieldValue(10));
				}
				else
				{
					valueWriter.p(temp1, this.GetFieldName(4), GetFieldValue(4));
					valueWriter.p(temp1, this.GetFieldName(2), GetFieldValue(2));
					valueWriter.p(temp1, this.GetFieldName(3), GetFieldValue(3));
					if (dt(((CardEntry)CardData).GetRawAccountData()) > 0)
					{
						// When the raw account data passes dt and the CVV presence is 0,
						// CardData.hp(1) is called before fields 5 and 6 are read.
						if (((CardEntry)CardData).GetCvvPresence() == 0)
							CardData.hp(1);
						valueWriter.p(temp1, this.GetFieldName(5), GetFieldValue(5));
						valueWriter.p(temp1, this.GetFieldName(6), GetFieldValue(6));
					}
					valueWriter.p(temp1, this.GetFieldName(45), GetFieldValue(45));
					valueWriter.p(temp1, this.GetFieldName(47), GetFieldValue(47));
					valueWriter.p(temp1, this.GetFieldName(46), GetFieldValue(46));
				}	
				temp1.e("\n  </creditcard>\n");
			}
			temp1.e("  <billing>\n");
			// LicenseChecker.de is applied to the address. A non-zero result is written as
			// addrnum, and a result of zero leaves that element out.
			int x = ((LicenseChecker)this).de(AddressInfo.GetAddress());
			if (x != 0)
			{
				temp2.X();
				temp2.AppendNumber(x);
				valueWriter.p(temp1, "addrnum", temp2.q());
			}
			valueWriter.p(temp1, this.GetFieldName(20), GetFieldValue(20));
			valueWriter.p(temp1, this.GetFieldName(7), GetFieldValue(7));
			valueWriter.p(temp1, this.GetFieldName(16), GetFieldValue(16));
			valueWriter.p(temp1, this.GetFieldName(17), GetFieldValue(17));
			valueWriter.p(temp1, this.GetFieldName(18), GetFieldValue(18));
			valueWriter.p(temp1, this.GetFieldName(19), GetFieldValue(19));
			valueWriter.p(temp1, this.GetFieldName(21), GetFieldValue(21));
			valueWriter.p(temp1, this.GetFieldName(23), GetFieldValue(23));
			valueWriter.p(temp1, this.GetFieldName(24), GetFieldValue(24));
			valueWriter.p(temp1, this.GetFieldName(22), GetFieldValue(22));
			valueWriter.p(temp1, this.GetFieldName(13), GetFieldValue(13));
			temp1.e("\n  </billing>\n");
			
			temp1.e("  <shipping>\n");
			valueWriter.p(temp1, this.GetFieldName(25), GetFieldValue(25));
			valueWriter.p(temp1, this.GetFieldName(27), GetFieldValue(27));
			valueWriter.p(temp1, this.GetFieldName(28), GetFieldValue(28));
			valueWriter.p(temp1, this.GetFieldName(29), GetFieldValue(29));
			valueWriter.p(temp1, this.GetFieldName(30), GetFieldValue(30));
			valueWriter.p(temp1, this.GetFieldName(31), GetFieldValue(31));
			valueWriter.p(temp1, this.GetFieldName(32), GetFieldValue(32));
			valueWriter.p(temp1, this.GetFieldName(34), GetFieldValue(34));
			valueWriter.p(temp1, this.GetFieldName(33), GetFieldValue(33));
			temp1.e("\n  </shipping>\n");
			
			temp1.e("  <transactiondetails>\n");
			// When bo() is 1 or 0, field 38 is written; any other value writes field 42.
			if (bo() == 1 || bo() == 0)
			{
				valueWriter.p(temp1, this.GetFieldName(38), GetFieldValue(38));
			}
			else
			{
				valueWriter.p(temp1, this.GetFieldName(42), GetFieldValue(42));						
			}

			valueWriter.p(temp1, this.GetFieldName(41), GetFieldValue(41));
			valueWriter.p(temp1, this.GetFieldName(40), GetFieldValue(40));
			// A card-present request adds a RETAIL origin and a terminal type taken from bn().
			if (IsCardPresent == true)
			{
				valueWriter.p(temp1, "transactionorigin", "RETAIL");
				valueWriter.p(temp1, "terminaltype", bn());
			}
			if (dt(GetCardType()) > 0)
			{
				taxInfo.ParseXml(GetCardType());
				valueWriter.p(temp1, GetLevel2FieldName(2), GetLevel2FieldValue(2));
				valueWriter.p(temp1, GetLevel2FieldName(0), GetLevel2FieldValue(0));
			}

			// IndexOf gives -1 when there is no "tdate" request key, and the pair is written only
			// when the key exists.
			int loc_counter = requestKeys.IndexOf("tdate");
			if (loc_counter >= 0)
			{
				valueWriter.p(temp1, ((PaymentGatewayBase)this).GetRequestKey(loc_counter), GetRequestValue(loc_counter));
			}
			temp1.e("\n  </transactiondetails>\n");
			
			// Each line item writes level-3 fields 6, 3, 5 and 0 in that order. An item count of
			// zero yields an empty items element.
			if (dt(GetFieldCount()) > 0)
			{
				lineItems.ParseXml(GetFieldCount());
				temp1.e("<items>");
				for (int i = 0; i < lineItems.ItemCount(); i++)
				{
					temp1.e("<item>");
					valueWriter.p(temp1, GetLevel3FieldName(6), GetLevel3FieldValue(i, 6));
					valueWriter.p(temp1, GetLevel3FieldName(3), GetLevel3FieldValue(i, 3));
					valueWriter.p(temp1, GetLevel3FieldName(5), GetLevel3FieldValue(i, 5));
					valueWriter.p(temp1, GetLevel3FieldName(0), GetLevel3FieldValue(i, 0));
					temp1.e("</item>");
				}
				temp1.e("</items>");
			}
			if (dt(GetFieldValue(39)) > 0)
			{
				temp1.e("  <notes>\n");
				valueWriter.p(temp1, this.GetFieldName(39), GetFieldValue(39));
				temp1.e("\n  </notes>\n");
			}
			
			temp1.e("</order>");
			
			hn("application/url-encoded");
	    	hG(temp1.GetBytes());
	        TextBuilder buf = new TextBuilder();
			int p = 0, c = 0;
			buf.Set(base.GetNameOnCard());
     		p = buf.IndexOf("://");
    	  	p = p < 0 ? 0 : p + 3;
        	c = buf.IndexOf(":", p);
	        int u = 0;
	        // When no colon follows the host, the built-in port value 1129 is used.
	        if (c == -1)
	        {
	            u = 1129;
	        }
	        else
	        {
	        	temp2.X();
	        	temp2.Set(buf.q());
	        	temp2.RemoveStart(c + 1);
	        	u = temp2.ToInt();
	        	
	        }
	        
	        buf.Crop(p, (c == -1 ? buf.Length() : c));
	        akb = 2;
	        ((HttpClient)this).d = 1;
	        lj(1);
	        this.MC(LicenseChecker.yu);
	        b(buf.q(), u);
	        // If opening the connection throws EngineException, Mq(false) is called before the
	        // same exception is rethrown.
	        try
	        {
	            dA(((HttpClient)this).@do());
	        }
	        catch (EngineException e)
	        {
	            Mq(false);
	            throw e;
	        }
	        ((ConnectionHandler)this).dK();
	        
	        // The trimmed reply is wrapped in <root> tags, so a reply made of several top-level
	        // elements still parses as one document. The wrapped text is stored through hI and
	        // parsed under /root/.
	        TextBuilder temp = new TextBuilder();
	        temp2.X();
	        temp2.Set(base.GetEncodedResponse());
	        temp2.Trim();
	        temp.Set("<root>");
	        temp.e(temp2.q());
	        temp.e("</root>");
	        gatewayResponse.hI(temp.q());

	        ParseXmlResponse(base.Data, temp.q(), "/root/");

	        UpdateResponseStatus();
	        // When dt of he() is at least 4, the part that Crop(3, 4) keeps is passed to hj.
	        // Otherwise hj receives an empty string.
	        if (dt(gatewayResponse.he()) >= 4)
	        {
				temp2.Set(gatewayResponse.he());
				temp2.Crop(3, 4);
				gatewayResponse.hj(temp2.q());
			}
			else
				gatewayResponse.hj("");

			return rc;
		}

		/// <summary>
		/// Always returns 0. Field 7 and the hash secret must pass dt, or error 593 is thrown. When
		/// nG() is true, only bo() values 0, 1, 2, 4 and 6 are allowed.
		/// </summary>
		protected internal int ProcessGiftCard()
		{
			int rc = 0;

			if (dt(GetFieldValue(7)) == 0)
				throw new EngineException(593, "Customer FullName must be specified.");
			if (dt(base.GetHashSecret()) == 0)
				throw new EngineException(593, "HashSecret config must be specified.");
			if (nG() && (bo() != 0 && bo() != 1 && bo() != 2 && bo() != 4 && bo() != 6))
			{
				throw new EngineException(593, "Invalid transaction type for processing Gift Cards.");
			}

			TextBuilder buf = new TextBuilder();
			TextBuilder temp = new TextBuilder();
			
			buf.e("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
			buf.e("<Transaction>");
			
			valueWriter.p(buf, this.GetFieldName(0), GetFieldValue(0));			
			valueWriter.p(buf, this.GetFieldName(1), GetFieldValue(1));
			
			// When nG() is true, bo() is 0 and nd() is above 0, field 35 is taken from a table:
			// nd() values 1 to 5 map to "85", "86", "88", "83" and "89", and any other positive
			// value throws. With a gateway code, bo() values 2, 5 and 3 map to "32", "33" and
			// "34".
			if (nG() && bo() == 0 && nd() > 0)
			{
				if (nd() == 1)		
					valueWriter.p(buf, this.GetFieldName(35), "85");
				else if (nd() == 2)		
					valueWriter.p(buf, this.GetFieldName(35), "86");
				else if (nd() == 3)		
					valueWriter.p(buf, this.GetFieldName(35), "88");
				else if (nd() == 4)		
					valueWriter.p(buf, this.GetFieldName(35), "83");
				else if (nd() == 5)		
					valueWriter.p(buf, this.GetFieldName(35), "89");
				else
					throw new EngineException(593, "Invalid FDMSGiftCardTransactionType.");
			}
			else if (dt(GetGatewayCode()) > 0)
			{
				if (bo() == 2)
					valueWriter.p(buf, this.GetFieldName(35), "32");
				else if (bo() == 5)
					valueWriter.p(buf, this.GetFieldName(35), "33");
				else if (bo() == 3)
					valueWriter.p(buf, this.GetFieldName(35), "34");
				else
					valueWriter.p(buf, this.GetFieldName(35), GetFieldValue(35));
			}
			else
			{
				valueWriter.p(buf, this.GetFieldName(35), GetFieldValue(35));
			}

			valueWriter.p(buf, this.GetFieldName(36), GetFieldValue(36));
			valueWriter.p(buf, this.GetFieldName(37), GetFieldValue(37));

			// A follow-up with a gateway code and bo() of 2, 5 or 3 sends only fields 41 and 42
			// after the amount, with no card, address or level-3 data.
			if (dt(GetGatewayCode()) > 0 && (bo() == 2 || bo() == 5 || bo() == 3))
			{
				valueWriter.p(buf, this.GetFieldName(41), GetFieldValue(41));
				valueWriter.p(buf, this.GetFieldName(42), GetFieldValue(42));
			}
			else
			{
				// The card source is chosen in this order: the token from nn(), then card-present
				// data unless hR() is true, then keyed fields. When nG() is true, field 8 is sent
				// as "Gift".
				if (dt(nn()) > 0)
				{
					valueWriter.p(buf, "TransarmorToken", nn());
					valueWriter.p(buf, this.GetFieldName(8), nG() ? "Gift" : GetFieldValue(8));
					valueWriter.p(buf, this.GetFieldName(2), FormatExpirationDate(2));
					valueWriter.p(buf, this.GetFieldName(7), GetFieldValue(7));
				}
				else if (IsCardPresent == true && CardData.hR() == false)
				{
					// An entry data source of 0 sends field 9, and 1 or 6 sends field 10. Any
					// other source value writes neither.
					if (((CardEntry)CardData).GetEntryDataSource() == 0)
					{
						//Swiped
						valueWriter.p(buf, this.GetFieldName(9), GetFieldValue(9));
					}
					else if (((CardEntry)CardData).GetEntryDataSource() == 1 || ((CardEntry)CardData).GetEntryDataSource() == 6)
					{
						//Keyed
						valueWriter.p(buf, this.GetFieldName(10), GetFieldValue(10));
					}
				}
				else
				{
					valueWriter.p(buf, this.GetFieldName(4), GetFieldValue(4));
					valueWriter.p(buf, this.GetFieldName(8), nG() ? "Gift" : GetFieldValue(8));
					valueWriter.p(buf, this.GetFieldName(2), FormatExpirationDate(2));
					valueWriter.p(buf, this.GetFieldName(5), GetFieldValue(5));
					valueWriter.p(buf, this.GetFieldName(6), GetFieldValue(6));
					valueWriter.p(buf, this.GetFieldName(7), GetFieldValue(7));
				}
				valueWriter.p(buf, this.GetFieldName(42), GetFieldValue(42));

				valueWriter.p(buf, this.GetFieldName(13), GetFieldValue(13));
				// VerificationStr1 joins fields 16, 20, 18, 19 and 21 with "|", so only 16 and 20
				// set gives "A|B|||". When all five are empty the text is "||||", and an empty
				// value is sent instead.
				TextBuilder verification = new TextBuilder();
				verification.e(GetFieldValue(16));
				verification.e("|");
				verification.e(GetFieldValue(20));
				verification.e("|");
				verification.e(GetFieldValue(18));
				verification.e("|");
				verification.e(GetFieldValue(19));
				verification.e("|");
				verification.e(GetFieldValue(21));
				valueWriter.p(buf, "VerificationStr1", verification.IsEqualTo("||||") ? "" : verification.q());
				valueWriter.p(buf, this.GetFieldName(43), GetFieldValue(43));

				valueWriter.p(buf, this.GetFieldName(46), GetFieldValue(46));
				valueWriter.p(buf, this.GetFieldName(45), GetFieldValue(45));
				valueWriter.p(buf, this.GetFieldName(47), GetFieldValue(47));
				
				// Every request key and value pair is copied, one for each index below
				// base.GetFieldCount().
				for (int i = 0; i < base.GetFieldCount(); i++)
				{
					valueWriter.p(buf, ((PaymentGatewayBase)this).GetRequestKey(i), GetRequestValue(i));
				}

				//Level 3
				if (dt(GetCardType()) > 0 && dt(GetFieldCount()) > 0)
				{
					taxInfo.ParseXml(GetCardType());
					lineItems.ParseXml(GetFieldCount());

					if (lineItems.ItemCount() == 0)
						throw new EngineException(593, "You must specify at least 1 LineItem when specifying Level3 data.");

					valueWriter.p(buf, this.GetLevel2FieldName(3), GetLevel2FieldValue(3));
					buf.e("<Level3>");
					valueWriter.p(buf, this.GetLevel2FieldName(1), GetLevel2FieldValue(1));
					valueWriter.p(buf, this.GetLevel2FieldName(5), GetLevel2FieldValue(5));
					valueWriter.p(buf, this.GetLevel2FieldName(6), GetLevel2FieldValue(6));
					valueWriter.p(buf, this.GetLevel2FieldName(3), GetLevel2FieldValue(3));					
					// The taxInfo name and value pairs come first, then the order-level extras
					// that CollectSpecialFields gathers for index -1.
					for (int i = 0; i < taxInfo.hy(); i++)
					{
						valueWriter.p(buf, taxInfo.he(i), taxInfo.hW(i));
					}
					CsvBuilder keys = new CsvBuilder();
					CsvBuilder values = new CsvBuilder();
					lineItems.CollectSpecialFields(-1, keys, values);
					for (int i = 0; i < keys.Count(); i++)
					{
						valueWriter.p(buf, keys.Get(i), values.Get(i));
					}

					buf.e("<ShipToAddress>");
					valueWriter.p(buf, this.GetFieldName(25), GetFieldValue(25));
					valueWriter.p(buf, this.GetFieldName(27), GetFieldValue(27));
					valueWriter.p(buf, this.GetFieldName(29), GetFieldValue(29));
					valueWriter.p(buf, this.GetFieldName(30), GetFieldValue(30));
					valueWriter.p(buf, this.GetFieldName(31), GetFieldValue(31));
					valueWriter.p(buf, this.GetFieldName(32), GetFieldValue(32));
					valueWriter.p(buf, this.GetFieldName(33), GetFieldValue(33));
					valueWriter.p(buf, this.GetFieldName(34), GetFieldValue(34));
					buf.e("</ShipToAddress>");

					// Each item must have level-3 fields 3, 9, 0 and 5. The first item that lacks
					// one throws before its LineItem element is written, which fails the whole
					// request.
					for (int x = 0; x < lineItems.ItemCount(); x++)
					{
						if (dt(GetLevel3FieldValue(x, 3)) == 0)
							throw new EngineException(593, "An ItemDescription must be specified within Level3 data.");
						if (dt(GetLevel3FieldValue(x, 9)) == 0)
							throw new EngineException(593, "An ItemTotal must be specified within Level3 data.");
						if (dt(GetLevel3FieldValue(x, 0)) == 0)
							throw new EngineException(593, "An ItemQuantity must be specified within Level3 data.");
						if (dt(GetLevel3FieldValue(x, 5)) == 0)
							throw new EngineException(593, "An ItemUnitCost must be specified within Level3 data.");
								
						buf.e("<LineItem>");
						// One element is written for each index below base.Cache.Count(), followed
						// by that item's extras from CollectSpecialFields.
						for (int j = 0; j < base.Cache.Count(); j++)
						{
							valueWriter.p(buf, GetLevel3FieldName(j), GetLevel3FieldValue(x, j));
						}
						lineItems.CollectSpecialFields(x, keys, values);
						for (int j = 0; j < keys.Count(); j++)
						{
							valueWriter.p(buf, keys.Get(j), values.Get(j));							
						}
						buf.e("</LineItem>");
					}
					buf.e("</Level3>");
				}
			}
			
			buf.e("</Transaction>");
			
			/* Hash the Document with the Secret */
			TextBuilder doc = new TextBuilder();
			HashBuilder hasher = new HashBuilder();
			CsvBuilder dtpair = new CsvBuilder();
			TextBuilder timestamp = new TextBuilder();
			// The SHA-1 hex digest of the finished body is used both in the string to sign and in
			// the x-gge4-content-sha1 header. If the body changed after this point, the two would
			// disagree.
			hasher.SetValue(buf.q());
			hasher.HashSha1();
			hasher.ToHex();
			// The six parts from WriteTimestamp are joined as 0-1-2T3:4:5Z.
			WriteTimestamp(dtpair, false, true);
			timestamp.e(dtpair.Get(0));
			timestamp.e("-");
			timestamp.e(dtpair.Get(1));
			timestamp.e("-");
			timestamp.e(dtpair.Get(2));
			timestamp.e("T");
			timestamp.e(dtpair.Get(3));
			timestamp.e(":");
			timestamp.e(dtpair.Get(4));
			timestamp.e(":");
			timestamp.e(dtpair.Get(5));
			timestamp.e("Z");
			temp.Set(base.GetNameOnCard());

			if (temp.IndexOf(".com") > 0)
			{
				temp.RemoveStart(temp.IndexOf(".com") + 4);
			}
			// The string to sign is POST, the content type, the digest, the timestamp and the
			// path, joined by newlines with no trailing newline. Its content type must match the
			// one set before sending.
			doc.Set("POST\n");
			doc.e("application/xml");
			doc.e("\n");
			doc.e(hasher.GetResult());
			doc.e("\n");
			doc.e(timestamp.q());
			doc.e("\n");
			doc.e(temp.q());
			TextBuilder qs = new TextBuilder();
			// Both the secret and the document are converted to Latin-1 bytes. The HMAC-SHA1
			// result is Base64 encoded, and any exception is reported as error 602.
			byte[] hs = ByteArrayCopier.ToLatin1Bytes(base.GetHashSecret());
			byte[] dc = ByteArrayCopier.ToLatin1Bytes(doc.q());
			try
			{
				qs.Set(ByteArrayCopier.ToLatin1String(ByteArrayCopier.ToBase64Bytes(Hmac.Compute(System.Security.Cryptography.HashAlgorithm.Create("SHA1"), Hmac.PrepareKey(System.Security.Cryptography.HashAlgorithm.Create("SHA1"), hs), dc))));
			}
			catch (Exception)
			{
				throw new EngineException(602, "Cryptographic packages not available, unable to compute HMAC");
			}

			// The authorization value is the fixed prefix, nh(), a colon and the signature, passed
			// to hX. The date and digest headers are joined by CRLF and passed to hf.
			temp.X();
			temp.Set("GGE4_API ");
			temp.e(nh());
			temp.e(":");
			temp.e(qs.q());
			hX(temp.q());
			
			temp.X();
			temp.Set("x-gge4-date: ");
			temp.e(timestamp.q());
			temp.e("\r\n");
			temp.e("x-gge4-content-sha1: ");
			temp.e(hasher.GetResult());
			hf(temp.q());
			
			hn("application/xml");
			hG(buf.GetBytes());

			/* Post */
			SendWithRetry();

			// The reply text goes through SendSlashDelimitedRequest before its paths are read. The
			// flag is set true only when e() compares Transaction_Approved with "true" as 0, and
			// an EngineException thrown while these values are read is ignored.
			SendSlashDelimitedRequest(gatewayResponse.hW());
			nq(GetResponseValue("/TransactionResult/TransarmorToken"));
			
			try
			{
				if (e(GetResponseValue("/TransactionResult/Transaction_Approved"), "true") == 0)
					gatewayResponse.SetFlag(true);
				else
					gatewayResponse.SetFlag(false);
				nn(GetResponseValue("/TransactionResult/CurrentBalance"));
			}
			catch (EngineException) 
			{
			}
			
			return rc;
		}
		
		/// <summary>
		/// Always returns 0. The operation element is named by base.Keys.Get(bo()) and closed with
		/// the same key. Only bo() values 0, 2 and 3 are supported, and any other value throws 593
		/// before anything is sent.
		/// </summary>
		protected internal int ProcessSoapPayment()
		{
			int rc = 0;

			TextBuilder buf = new TextBuilder();
			TextBuilder temp = new TextBuilder();

			buf.e("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
			buf.e("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n");
			buf.e("<soap:Body>\r\n");
			buf.e("<");
			buf.e(base.Keys.Get(bo()));
			buf.e(" xmlns=\"http://govconnect.com/epay\">\r\n");
			buf.e("<request>\r\n");
			buf.e("<Header>\r\n");

			valueWriter.p(buf, this.GetFieldName(0), GetFieldValue(0));
			
			valueWriter.p(buf, this.GetFieldName(1), GetFieldValue(1));
			
			// For a card-present payment, a configured "Web" channel is sent as "WalkIn". Every
			// other case sends the configured value as it is.
			valueWriter.p(buf, "PaymentChannel", IsCardPresent == true ? (e(base.FindRequestValue("PaymentChannel"), "Web") == 0 ? "WalkIn" : base.FindRequestValue("PaymentChannel")) : base.FindRequestValue("PaymentChannel"));
			
			valueWriter.p(buf, "SourceIP", base.FindRequestValue("SourceIP"));
			
			buf.e("\r\n</Header>\r\n");
			
			switch (bo())
			{
				case 0:
                    taxInfo.ParseXml(GetCardType());
					valueWriter.p(buf, this.GetFieldName(40), GetFieldValue(40));
					valueWriter.p(buf, this.GetFieldName(13), GetFieldValue(13));
					
					valueWriter.X(buf, "PaymentAmount", GetFieldValue(36), true);
					
					valueWriter.p(buf, "ConvenienceFee", Gq());
					
					valueWriter.p(buf, GetLevel2FieldName(1), GetLevel2FieldValue(1));

					buf.e("\r\n<PaymentInfo>\r\n");
					// A card-present CreditCard medium is sent as PINDebit when dt of GX() or GA()
					// is above 0, and as POS otherwise. Other media are sent as configured.
					if (IsCardPresent == true && e(base.FindRequestValue("PaymentMedium"), "CreditCard") == 0)
					{
						if (dt(GX()) > 0 || dt(GA()) > 0)
							valueWriter.p(buf, "PaymentMedium", "PINDebit");
						else
							valueWriter.p(buf, "PaymentMedium", "POS");
					}
					else
						valueWriter.p(buf, "PaymentMedium", base.FindRequestValue("PaymentMedium"));
					
					buf.e("\r\n<PaymentInfoCC>\r\n");					
					valueWriter.p(buf, this.GetFieldName(4), GetFieldValue(4));										
					valueWriter.p(buf, this.GetFieldName(2), FormatExpirationDate(2));					
					valueWriter.p(buf, this.GetFieldName(38), GetFieldValue(38));
															
					// Field 9 is sent when CardData.hp() is true, field 10 when CardData.hj() is
					// true, and neither when both are false.
					if (CardData.hp() == true)					
						valueWriter.p(buf, this.GetFieldName(9), GetFieldValue(9));					
					else if (CardData.hj() == true)					
						valueWriter.p(buf, this.GetFieldName(10), GetFieldValue(10));
					valueWriter.p(buf, this.GetFieldName(5), GetFieldValue(5));
					temp.X();
					// The billing fields are gathered in temp and written as a single
					// BillingAddress value. After X(), temp is filled the same way for
					// ShippingAddress.
					valueWriter.p(temp, this.GetFieldName(14), GetFieldValue(14));
					valueWriter.p(temp, this.GetFieldName(15), GetFieldValue(15));
					valueWriter.p(temp, this.GetFieldName(7), GetFieldValue(7));
					valueWriter.p(temp, this.GetFieldName(23), GetFieldValue(23));
					valueWriter.p(temp, this.GetFieldName(22), GetFieldValue(22));
					valueWriter.p(temp, this.GetFieldName(16), GetFieldValue(16));
					valueWriter.p(temp, this.GetFieldName(17), GetFieldValue(17));
					valueWriter.p(temp, this.GetFieldName(18), GetFieldValue(18));
					valueWriter.p(temp, this.GetFieldName(19), GetFieldValue(19));
					valueWriter.p(temp, this.GetFieldName(20), GetFieldValue(20));
					valueWriter.p(temp, this.GetFieldName(21), GetFieldValue(21));					
					valueWriter.p(buf, "BillingAddress", temp.q());
					temp.X();
					valueWriter.p(temp, this.GetFieldName(25), GetFieldValue(25));
					valueWriter.p(temp, this.GetFieldName(26), GetFieldValue(26));
					valueWriter.p(temp, this.GetFieldName(34), GetFieldValue(34));
					valueWriter.p(temp, this.GetFieldName(33), GetFieldValue(33));
					valueWriter.p(temp, this.GetFieldName(27), GetFieldValue(27));
					valueWriter.p(temp, this.GetFieldName(28), GetFieldValue(28));
					valueWriter.p(temp, this.GetFieldName(29), GetFieldValue(29));
					valueWriter.p(temp, this.GetFieldName(30), GetFieldValue(30));
					valueWriter.p(temp, this.GetFieldName(31), GetFieldValue(31));
					valueWriter.p(temp, this.GetFieldName(32), GetFieldValue(32));
					valueWriter.p(buf, "ShippingAddress", temp.q());
					valueWriter.p(buf, this.GetFieldName(8), GetFieldValue(8));
					// CardStatusFlag is Not_Present without a card present, Swiped when
					// CardData.hR() is false and Present when it is true.
					if (IsCardPresent == true)
					{
						if (!CardData.hR())
							valueWriter.p(buf, "CardStatusFlag", "Swiped");
						else
							valueWriter.p(buf, "CardStatusFlag", "Present");
					}
					else
						valueWriter.p(buf, "CardStatusFlag", "Not_Present");
					valueWriter.p(buf, "ECommerceGoodsFlag", base.FindRequestValue("ECommerceGoodsFlag"));
					valueWriter.p(buf, this.GetFieldName(11), GetFieldValue(11));
					valueWriter.p(buf, this.GetFieldName(12), GetFieldValue(12));
					buf.e("\r\n</PaymentInfoCC>\r\n");
					buf.e("</PaymentInfo>\r\n");
					break;
				case 2:
					valueWriter.p(buf, this.GetFieldName(42), GetFieldValue(42));
					
					valueWriter.X(buf, "Amount", GetFieldValue(36), true);
					
					break;
				case 3:
					valueWriter.p(buf, this.GetFieldName(42), GetFieldValue(42));
					
					valueWriter.X(buf, "RefundAmount", GetFieldValue(36), true);
					
					valueWriter.p(buf, "ConvenienceFeeRefundAmount", Gq());
					if (CardData.hp() == true)					
						valueWriter.p(buf, this.GetFieldName(9), GetFieldValue(9));					
					else if (CardData.hj() == true)					
						valueWriter.p(buf, this.GetFieldName(10), GetFieldValue(10));
					valueWriter.p(buf, this.GetFieldName(11), GetFieldValue(11));
					valueWriter.p(buf, this.GetFieldName(12), GetFieldValue(12));
					valueWriter.p(buf, this.GetFieldName(2), FormatExpirationDate(2));
					break;
				default:
					throw new EngineException(593, "Transaction Type not supported.");
			}
			buf.e("</request>\r\n");
			buf.e("</");
			buf.e(base.Keys.Get(bo()));
			buf.e(">\r\n");
			buf.e("</soap:Body>\r\n");
			buf.e("</soap:Envelope>\r\n");
			
			hn("text/xml; charset=utf-8");
			hG(buf.GetBytes());

			// On a send failure the reply is still loaded into an XmlDocument. When HasPath
			// returns false, a new EngineException carries ex.A() and that document's text;
			// otherwise the original exception is rethrown.
			try
			{
				SendWithRetry();
			}
			catch (EngineException ex)
			{
				SendSlashDelimitedRequest(gatewayResponse.hW());
				XmlDocument inpay = new XmlDocument(null, new object());
				inpay.SetBuildDom(true);
				inpay.de(gatewayResponse.hW());
				if (inpay.HasPath("") == false)
				{
					inpay.SelectPath("");
					throw new EngineException(ex.A(), inpay.GetText());
				}
				throw ex;
			}
			
			SendSlashDelimitedRequest(gatewayResponse.hW());
			
			// For bo() of 3, the RefundAmount is read from the first body element's first child
			// and stored through hy.
			if (bo() == 3)
			{
				gatewayResponse.hy(TryGetResponseValue("/Envelope/Body/[1]/[1]/RefundAmount"));
			}
			
			return rc;
		}
	}
}
