/*
 * Builds gateway request bodies and post-processes the responses of other submissions. Four
 * builders produce request text from numbered fields read through GetFieldName and GetFieldValue:
 * an XML request signed with HashSha1, a TRANSACTION/FIELDS document, a SOAP envelope, and a flat
 * JetPay-style document. Each builder branches on bo() to decide which fields and elements appear,
 * then calls hG with the finished bytes, SendWithRetry, and a response step such as
 * SendSlashDelimitedRequest on gatewayResponse.hW(). The Apply* and Process* methods merge level
 * one (and sometimes level two) fields, call SubmitTransaction, and then adjust gatewayResponse
 * values.
 */
using System;
using System.Security;
namespace PaymentGateway
{
	internal partial class GatewayRequestBuilder : GatewayConfigurator
	{
		/// <summary>
		/// Checks field 40, field 8 and, for bo() 3, ns(), then writes the request element, its
		/// body and a two-stage hash, sends it, and passes the response to
		/// SendSlashDelimitedRequest. The same timestamp text is written into the request and used
		/// as the first hash part.
		/// </summary>
		protected internal int BuildSecureRequest()
		{
			int result = 0;
			TextBuilder request, timestamp;
			SessionIdGenerator generator;
			int accountIndex;
			HashBuilder hash;
			// Accepts field 40 only when dt of its value is between 1 and 40 inclusive; 0 or 41
			// throws 593.
			bool condition = (this.dt(this.GetFieldValue(40)) >= 1) && !(this.dt(this.GetFieldValue(40)) > 40);
			if(!condition) throw new EngineException(593, "InvoiceNumber must be between 1 and 40 digits.");
			// Rejects the card type when e(field 8, "NULL") returns 0.
			condition = !(this.e(this.GetFieldValue(8), "NULL") == 0);
			if(!condition) throw new EngineException(593, "Unsupported CardType.  Please see the Gateway Setup page in the help for a list of supported card types.");
			// For bo() 3, dt(ns()) must be nonzero; every other bo() value passes this check.
			condition = (this.bo() != 3) || (this.dt(this.ns()) != 0);
			if(!condition) throw new EngineException(593, "GlobalIrisRefundPassword is required when performing a Refund.");
			request = new TextBuilder();
			timestamp = new TextBuilder();
			// The generator is seeded before Next is called, and Next is called once, so the
			// request and the hash share one timestamp.
			generator = new SessionIdGenerator();
			generator.Seed();
			timestamp.Set(generator.Next(""));
			request.e("<request timestamp=\"");
			request.e(timestamp.q());
			request.e("\" type=\"");
			// The type attribute value is escaped with SecurityElement.Escape, so characters such
			// as quotes or ampersands cannot break the attribute.
			request.e(EscapeXmlText(this.GetFieldValue(35)));
			request.e("\">");
			valueWriter.p(request, this.GetFieldName(0), this.GetFieldValue(0));
			valueWriter.p(request, this.GetFieldName(40), this.GetFieldValue(40));
			// An "account" entry already in requestKeys takes priority. The "amex" value is
			// written only when no such key exists and e(field 8, "AMEX") returns 0.
			accountIndex = requestKeys.IndexOf("account");
			condition = (accountIndex < 0);
			if(!condition)
			{
				valueWriter.p(request, requestKeys.Get(accountIndex), requestValues.Get(accountIndex));
			}

			else
			{
				condition = !(this.e(this.GetFieldValue(8), "AMEX") == 0);
				if(!condition)
				{
					valueWriter.p(request, "account", "amex");
				}
			}

			// The amount element is left out for bo() 2 and 5. The hash below leaves out the same
			// two values for the same cases, so these two checks must stay in step.
			condition = (this.bo()==2 || this.bo()==5);
			if(!condition)
			{
				request.e("<amount currency=\"");
				request.e(EscapeXmlText(this.GetFieldValue(37)));
				request.e("\">");
				request.e(EscapeXmlText(this.GetFieldValue(36)));
				request.e("</amount>");
			}

			// For bo() 2, 3 and 5, only fields 42 and 41 are written, with no card or tssinfo
			// elements. Any other bo() writes the card and address elements, and bo() 6 also
			// writes field 41 first.
			condition = (this.bo()!=2 && this.bo()!=3 && this.bo()!=5);
			if(!condition)
			{
				valueWriter.p(request, this.GetFieldName(42), this.GetFieldValue(42));
				valueWriter.p(request, this.GetFieldName(41), this.GetFieldValue(41));
			}

			else
			{
				condition = !(this.bo()==6);
				if(!condition)
				{
					valueWriter.p(request, this.GetFieldName(41), this.GetFieldValue(41));
				}

				request.e("<card>");
				valueWriter.p(request, this.GetFieldName(4), this.GetFieldValue(4));
				// The expiry value comes from FormatExpirationDate(2), not from a raw field.
				valueWriter.p(request, "expdate", this.FormatExpirationDate(2));
				valueWriter.p(request, this.GetFieldName(7), this.GetFieldValue(7));
				valueWriter.p(request, this.GetFieldName(8), this.GetFieldValue(8));
				request.e("");
				valueWriter.p(request, this.GetFieldName(5), this.GetFieldValue(5));
				valueWriter.p(request, this.GetFieldName(6), this.GetFieldValue(6));
				request.e("");
				request.e("</card>");
				request.e("<tssinfo>");
				valueWriter.p(request, this.GetFieldName(13), this.GetFieldValue(13));
				request.e("<address type=\"billing\">");
				valueWriter.p(request, this.GetFieldName(20), this.GetFieldValue(20));
				valueWriter.p(request, this.GetFieldName(21), this.GetFieldValue(21));
				request.e("</address>");
				request.e("<address type=\"shipping\">");
				valueWriter.p(request, this.GetFieldName(31), this.GetFieldValue(31));
				valueWriter.p(request, this.GetFieldName(32), this.GetFieldValue(32));
				request.e("</address>");
				request.e("</tssinfo>");
			}

			// bo() 1 gets flag 0; every other value, including unknown ones, gets flag 1.
			condition = !(this.bo()==1);
			if(!condition)
			request.e("<autosettle flag=\"0\" />");
			else
			request.e("<autosettle flag=\"1\" />");
			// The mpi element is written only when dt is nonzero for all three of fields 45, 46
			// and 47; if any one is zero, the whole element is left out.
			condition = !((this.dt(this.GetFieldValue(45)) != 0) && (this.dt(this.GetFieldValue(46)) != 0) && (this.dt(this.GetFieldValue(47)) != 0));
			if(!condition)
			{
				request.e("<mpi>");
				valueWriter.p(request, this.GetFieldName(45), this.GetFieldValue(45));
				valueWriter.p(request, this.GetFieldName(46), this.GetFieldValue(46));
				valueWriter.p(request, this.GetFieldName(47), this.GetFieldValue(47));
				request.e("</mpi>");
			}

			// Field 39 is always written as comment id 1, escaped, even when empty.
			request.e("<comments>");
			request.e("<comment id=\"1\">");
			request.e(EscapeXmlText(this.GetFieldValue(39)));
			request.e("</comment>");
			request.e("</comments>");
			// The first hash input is timestamp.field0.field40.amount.currency.card, and parts
			// skipped for some bo() values still keep their dots. For example, with bo() 2 the
			// input is "T.A.B..." (T = timestamp, A = field 0, B = field 40) because the amount,
			// currency and card are all skipped.
			hash = new HashBuilder();
			hash.Append(timestamp.q());
			hash.Append(".");
			hash.Append(this.GetFieldValue(0));
			hash.Append(".");
			hash.Append(this.GetFieldValue(40));
			hash.Append(".");
			condition = (this.bo() == 5 || this.bo() == 2);
			if(!condition)
			{
				hash.Append(this.GetFieldValue(36));
			}

			hash.Append(".");
			condition = (this.bo() == 5 || this.bo() == 2);
			if(!condition)
			{
				hash.Append(this.GetFieldValue(37));
			}

			hash.Append(".");
			// This condition holds for bo() 2, 3 and 5, so field 4 is hashed only for other
			// values. That matches the branch that writes the card element.
			condition = !((this.bo() != 3) && (this.bo() != 5)) || (this.bo() == 2);
			if(!condition)
			{
				hash.Append(this.GetFieldValue(4));
			}

			// The first digest is converted and then becomes the prefix for a second round: the
			// result, ".", and field 1 are hashed again. The second result is written as sha1hash.
			hash.HashSha1();
			hash.ToHex();
			hash.ToBase64();
			hash.Append(".");
			hash.Append(this.GetFieldValue(1));
			hash.HashSha1();
			hash.ToHex();
			hash.ToBase64();
			valueWriter.p(request, "sha1hash", hash.GetResult());
			// Only bo() 3 adds refundhash. Clear drops the earlier hash state, so this digest
			// covers ns() alone.
			condition = !(this.bo() == 3);
			if(!condition)
			{
				hash.Clear();
				hash.Append(this.ns());
				hash.HashSha1();
				hash.ToHex();
				hash.ToBase64();
				valueWriter.p(request, "refundhash", hash.GetResult());
			}

			request.e("</request>");
			// The request bytes go to hG before SendWithRetry, and gatewayResponse.hW() is read
			// only after the send has returned.
			this.hG(request.GetBytes());
			this.SendWithRetry();
			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			return result;
		}

		/// <summary>
		/// Writes a TRANSACTION document of FIELD KEY elements, sends it as text/xml, and turns the
		/// RESPONSE/FIELDS children into "key=value" lines. For bo() 0 and 1 those lines go to
		/// SendLevelThreeRequest; other values go through a fixed key map into ParseQueryString.
		/// </summary>
		protected internal int BuildTransactionXml()
		{
			int result = 0;
			TextBuilder request = new TextBuilder();
			request.e("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
			request.e("<TRANSACTION>\n");
			request.e("  <FIELDS>\n");
			this.AppendField(request, this.GetFieldName(0), this.GetFieldValue(0));
			// The key for field 1 is "gateway_id" when nb() is true; otherwise it is field 1's own
			// name.
			this.AppendField(request, this.nb() ? "gateway_id" : this.GetFieldName(1), this.GetFieldValue(1));
			TextBuilder transactionType;
			// Only a card-present bo() 0 or 1 gets the "retail_" prefix. For example, a field 35
			// value of "sale" becomes "retail_sale".
			bool condition = !((this.IsCardPresent) && (((this.bo() == 0) || (this.bo() == 1))));
			if(!condition)
			{
				transactionType = new TextBuilder();
				transactionType.Set("retail_");
				transactionType.e(this.GetFieldValue(35));
				this.AppendField(request, this.GetFieldName(35), transactionType.q());
			}

			else
			{
				this.AppendField(request, this.GetFieldName(35), this.GetFieldValue(35));
			}

			// Each bo() value selects its own field set. Values 2, 3 and 5 send one batch line
			// with field 42, and 2 and 3 add the amount under different keys. Values not listed
			// add nothing here.
			switch(this.bo())
			{
				case 0:
				case 1:
					this.AppendField(request, this.GetFieldName(40), this.GetFieldValue(40));
					this.AppendField(request, this.GetFieldName(36), this.GetFieldValue(36));
					this.AppendField(request, this.GetFieldName(8), this.GetFieldValue(8));
					this.AppendField(request, this.GetFieldName(9), this.GetFieldValue(9));
					this.AppendField(request, this.GetFieldName(10), this.GetFieldValue(10));
					this.AppendField(request, this.GetFieldName(4), this.GetFieldValue(4));
					this.AppendField(request, this.GetFieldName(2), this.FormatExpirationDate(2));
					this.AppendField(request, this.GetFieldName(5), this.GetFieldValue(5));
					this.AppendField(request, this.GetFieldName(7), this.GetFieldValue(7));
					this.AppendField(request, this.GetFieldName(16), this.GetFieldValue(16));
					this.AppendField(request, this.GetFieldName(17), this.GetFieldValue(17));
					this.AppendField(request, this.GetFieldName(18), this.GetFieldValue(18));
					this.AppendField(request, this.GetFieldName(19), this.GetFieldValue(19));
					this.AppendField(request, this.GetFieldName(20), this.GetFieldValue(20));
					this.AppendField(request, this.GetFieldName(21), this.GetFieldValue(21));
					this.AppendField(request, this.GetFieldName(22), this.GetFieldValue(22));
					this.AppendField(request, this.GetFieldName(23), this.GetFieldValue(23));
					this.AppendField(request, this.GetFieldName(25), this.GetFieldValue(25));
					this.AppendField(request, this.GetFieldName(27), this.GetFieldValue(27));
					this.AppendField(request, this.GetFieldName(28), this.GetFieldValue(28));
					this.AppendField(request, this.GetFieldName(29), this.GetFieldValue(29));
					this.AppendField(request, this.GetFieldName(30), this.GetFieldValue(30));
					this.AppendField(request, this.GetFieldName(31), this.GetFieldValue(31));
					this.AppendField(request, this.GetFieldName(32), this.GetFieldValue(32));
					this.AppendField(request, this.GetFieldName(33), this.GetFieldValue(33));
					this.AppendField(request, this.GetFieldName(34), this.GetFieldValue(34));
					this.AppendField(request, this.GetFieldName(13), this.GetFieldValue(13));
					// Field 43 is written as "0" when GK() is true and "1" otherwise.
					this.AppendField(request, this.GetFieldName(43), this.GK() ? "0" : "1");
					break;
				case 2:
					this.AppendField(request, "total_number_transactions", "1");
					this.AppendField(request, this.GetFieldName(42), this.GetFieldValue(42));
					this.AppendField(request, "settle_amount1", this.GetFieldValue(36));
					break;
				case 5:
					this.AppendField(request, "total_number_transactions", "1");
					this.AppendField(request, this.GetFieldName(42), this.GetFieldValue(42));
					break;
				case 3:
					this.AppendField(request, "total_number_transactions", "1");
					this.AppendField(request, this.GetFieldName(42), this.GetFieldValue(42));
					this.AppendField(request, "credit_amount1", this.GetFieldValue(36));
					break;
				default:
					break;
			}

			// After the per-type fields, every extra request key from index 0 to GetFieldCount() -
			// 1 is appended. AppendField still skips any whose value has dt of 0.
			var index = 0;
			while(true)
			{
				condition = index < base.GetFieldCount();
				if(!condition) break;
				this.AppendField(request, ((PaymentGatewayBase)this).GetRequestKey(index), this.GetRequestValue(index));
				// Advance to next iteration
				index++;
			}

			request.e("  </FIELDS>\n");
			request.e("</TRANSACTION>");
			this.hn("text/xml");
			this.hG(request.GetBytes());
			this.SendWithRetry();
			XmlDocument responseXml;
			TextBuilder responseFields;
			// Response parsing starts only after SendWithRetry has returned; the DOM is built from
			// gatewayResponse.hW().
			responseXml = new XmlDocument(null, new object());
			responseFields = new TextBuilder();
			try
			{
				responseXml.SetBuildDom(true);
				responseXml.de(gatewayResponse.hW());
				responseXml.SelectPath("/RESPONSE/FIELDS");
				int fieldCount = responseXml.ChildCount();
				// Child positions are 1-based, so the loop runs from 1 to fieldCount inclusive and
				// selects each child by a path such as "/RESPONSE/FIELDS/[3]". Each child's first
				// attribute becomes the key and its text becomes the value.
				for (int position = 1; true; position++)
				{
					condition = position <= fieldCount;
					if(!condition) break;
					TextBuilder path;
					path = new TextBuilder();
					path.Set("/RESPONSE/FIELDS/[");
					path.AppendNumber(position);
					path.e("]");
					responseXml.SelectPath(path.q());
					responseFields.e(responseXml.AttributeValue(0));
					responseFields.e("=");
					responseFields.e(responseXml.GetText());
					responseFields.e("\n");
					continue;
				}

			}

			catch(EngineException)
			{
				throw new EngineException(513, "Unable to parse response: Invalid XML");
			}
			// The condition is false only for bo() 0 and 1, so those two values take the
			// SendLevelThreeRequest branch.
			condition = (this.bo() != 0) && !(this.bo() == 1);
			if(!condition)
			{
				this.SendLevelThreeRequest(responseFields.q());
			}

			else
			{
				CsvBuilder responseMap;
				// Twelve entries in fixed order go to ParseQueryString: status1, response1,
				// reference_number1, batch_number1 and error at positions 0, 1, 3, 6 and 10, with
				// "NULL" at the others.
				responseMap = new CsvBuilder();
				responseMap.dp("status1");
				responseMap.dp("response1");
				responseMap.dp("NULL");
				responseMap.dp("reference_number1");
				responseMap.dp("NULL");
				responseMap.dp("NULL");
				responseMap.dp("batch_number1");
				responseMap.dp("NULL");
				responseMap.dp("NULL");
				responseMap.dp("NULL");
				responseMap.dp("error");
				responseMap.dp("NULL");
				this.ParseQueryString(responseMap, responseFields.q());
			}

			this.UpdateResponseStatus();
			return result;
		}

		/// <summary>
		/// Writes one FIELD line with an escaped key and value. It writes nothing when dt(value) is
		/// 0, and its return value is always 0.
		/// </summary>
		private int AppendField(TextBuilder target, string name, string value)
		{
			int result = 0;
			if(this.dt(value) == 0) return 0;
			TextBuilder field = new TextBuilder();
			field.e("<FIELD KEY=\"");
			field.e(EscapeXmlText(name));
			field.e("\">");
			field.e(EscapeXmlText(value));
			field.e("</FIELD>\n");
			target.e(field.q());
			return result;
		}

		/// <summary>
		/// Null passes through unchanged; any other string goes through SecurityElement.Escape,
		/// which replaces &lt;, &gt;, &amp;, " and ' with entity references.
		/// </summary>
		private static string EscapeXmlText(string value)
		{
			return value == null ? value : SecurityElement.Escape(value);
		}

		protected internal int ApplyDefaultFields()
		{
			int result = 0;
			// Level one fields are merged before the defaults below, so the defaults are added on
			// top of the merged set.
			this.MergeLevelOneFields(false);
			// When dt of field 14 is 0, "x_company" is set to "Company".
			bool condition = !(this.dt(this.GetFieldValue(14)) == 0);
			if(!condition)
			{
				this.t("x_company", "Company");
			}

			// For bo() 5 with dt(GetCurrencyExponent()) of 0, "x_amount" is set to "0"; other bo()
			// values never set it here.
			condition = (this.bo() != 5) || (this.dt(this.GetCurrencyExponent()) != 0);
			if(!condition)
			{
				this.t("x_amount", "0");
			}

			this.SubmitTransaction();
			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			return result;
		}

		/// <summary>
		/// Requires nA(), nv() and nq() to be non-empty by dt, builds a SOAP envelope with a Header
		/// and one transaction element, sends it, and fills token, response code and message values
		/// from the reply.
		/// </summary>
		protected internal int BuildHeartlandSoapRequest()
		{
			int result = 0;
			TextBuilder request, cardHolder;
			XmlDocument errorXml;
			bool condition = !(this.dt(this.nA()) == 0);
			if(!condition) throw new EngineException(593, "You must set the HeartlandLicenseId config for the Heartland gateway.");
			condition = !(this.dt(this.nv()) == 0);
			if(!condition) throw new EngineException(593, "You must set the HeartlandSiteId config for the Heartland gateway.");
			condition = !(this.dt(this.nq()) == 0);
			if(!condition) throw new EngineException(593, "You must set the HeartlandDeviceId config for the Heartland gateway.");
			request = new TextBuilder();
			request.e("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
			request.e("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" \r\n");
			request.e("               xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" \r\n");
			request.e("               xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\r\n");
			request.e("<soap:Body>\r\n");
			request.e("<PosRequest clientType=\"PosGatewayClient\" clientVer=\"1.0.0.0\" xmlns=\"http://Hps.Exchange.PosGateway\">\r\n");
			request.e("<Ver1.0>\r\n");
			request.e("<Header>\r\n");
			valueWriter.p(request, "LicenseId", this.nA());
			valueWriter.p(request, "SiteId", this.nv());
			valueWriter.p(request, "DeviceId", this.nq());
			valueWriter.p(request, "UniqueDeviceId", base.GetTerminalId());
			valueWriter.p(request, this.GetFieldName(0), this.GetFieldValue(0));
			valueWriter.p(request, this.GetFieldName(1), this.GetFieldValue(1));
			valueWriter.p(request, "SiteTrace", this.nv());
			valueWriter.p(request, "DeveloperID", this.no());
			valueWriter.p(request, "VersionNbr", this.nW());
			request.e("</Header>\r\n");
			request.e("<Transaction>\r\n");
			request.e("<");
			// The transaction element is named "CreditReversal" when bo() is 5 and
			// dt(GetCurrencyExponent()) is positive; otherwise the name comes from base.Keys at
			// index bo(). The same test is repeated for the closing tag, so both tests must change
			// together.
			condition = !((this.bo() == 5) && (this.dt(this.GetCurrencyExponent()) > 0));
			if(!condition)
			request.e("CreditReversal");
			else
			request.e(base.Keys.Get(this.bo()));
			request.e(">\r\n");
			condition = !((this.bo() == 5) && (this.dt(this.GetCurrencyExponent()) > 0));
			if(!condition)
			{
				request.e("    <Block1>\r\n");
				valueWriter.p(request, this.GetFieldName(42), this.GetFieldValue(42));
				valueWriter.p(request, "Amt", this.GetCurrencyExponent());
				valueWriter.p(request, "AuthAmt", this.nX());
				request.e("\r\n    </Block1>\r\n");
			}

			else
			{
				// This branch is reached for bo() 2 and 5, except a bo() 5 reversal. It writes
				// field 42 and Amt directly, with no Block1 wrapper.
				condition = (this.bo() != 2 && this.bo() != 5);
				if(!condition)
				{
					valueWriter.p(request, this.GetFieldName(42), this.GetFieldValue(42));
					valueWriter.p(request, "Amt", this.GetCurrencyExponent());
				}

				else
				{
					request.e("    <Block1>\r\n");
					condition = !(this.bo() == 3);
					if(!condition)
					{
						valueWriter.p(request, this.GetFieldName(42), this.GetFieldValue(42));
					}

					// Card data is skipped only for bo() 3 when both ne() and field 4 have dt of
					// 0. Every other bo() value always writes a CardData element.
					condition = (this.bo() == 3) && (!((this.dt(this.ne()) > 0) || (this.dt(this.GetFieldValue(4)) > 0)));
					if(!condition)
					{
						request.e("      <CardData>\r\n");
						// A non-empty ne() wins over track or keyed data. SetEntryDataSource(4) is
						// called before the token element is written.
						condition = !((this.dt(this.ne()) > 0));
						if(!condition)
						{
							this.CardData.SetEntryDataSource(4);
							request.e("        <TokenData>\r\n");
							valueWriter.p(request, "TokenValue", this.ne());
							valueWriter.p(request, this.GetFieldName(2), this.GetFieldValue(2));
							valueWriter.p(request, this.GetFieldName(3), this.FormatExpirationDate(3));
							request.e("\r\n        </TokenData>\r\n");
						}

						else
						{
							condition = this.CardData.IsKeyedEntry();
							if(!condition)
							{
								request.e("        <TrackData ");
								// Entry data sources 5 and 6 give method "proximity"; any other
								// source for a non-keyed card gives "swipe".
								condition = !((((CardEntry)this.CardData).GetEntryDataSource() == 5) || (((CardEntry)this.CardData).GetEntryDataSource() == 6));
								if(!condition)
								request.e("method=\"proximity\">\r\n");
								else
								request.e("method=\"swipe\">\r\n");
								request.e(EscapeXmlText(this.CardData.GetTrackData()));
								request.e("        </TrackData>");
							}

							else
							{
								request.e("        <ManualEntry>\r\n");
								valueWriter.p(request, this.GetFieldName(4), this.GetFieldValue(4));
								valueWriter.p(request, this.GetFieldName(2), this.GetFieldValue(2));
								valueWriter.p(request, this.GetFieldName(3), this.FormatExpirationDate(3));
								// CardPresent is taken from the cardPresent field and
								// ReaderPresent from IsCardPresent.
								valueWriter.p(request, "CardPresent", this.cardPresent ? "Y" : "N");
								valueWriter.p(request, "ReaderPresent", this.IsCardPresent ? "Y" : "N");
								valueWriter.p(request, this.GetFieldName(5), this.GetFieldValue(5));
								valueWriter.p(request, this.GetFieldName(6), this.GetFieldValue(6));
								request.e("\r\n        </ManualEntry>\r\n");
							}

						}

						// TokenRequest is added only when ne() is empty, heartlandTokenMapping is
						// positive, and bo() is neither 6 nor 4. An nt() of 1 gives UNIQUE and 2
						// gives CONSTANT; any other value leaves TokenParameters empty.
						condition = !(this.dt(this.ne()) == 0 && this.heartlandTokenMapping > 0 && this.bo() != 6) || (this.bo() == 4);
						if(!condition)
						{
							valueWriter.p(request, "TokenRequest", "Y");
							request.e("\r\n        <TokenParameters>\r\n");
							condition = !(this.nt() == 1);
							if(!condition)
							valueWriter.p(request, "Mapping", "UNIQUE");
							else
							{
								condition = !(this.nt() == 2);
								if(!condition)
								valueWriter.p(request, "Mapping", "CONSTANT");
							}

							request.e("\r\n        </TokenParameters>\r\n");
						}

						request.e("      </CardData>\r\n");
					}

					condition = (this.bo() == 7);
					if(!condition)
					{
						valueWriter.p(request, "Amt", this.GetCurrencyExponent());
					}

					// bo() 6 sends OfflineAuthCode from GetGatewayCode() instead of cardholder
					// data.
					condition = !(this.bo() == 6);
					if(!condition)
					{
						valueWriter.p(request, "OfflineAuthCode", this.GetGatewayCode());
					}

					else
					{
						// Cardholder fields are collected in their own builder so the
						// CardHolderData wrapper is written only when at least one of them
						// produced text.
						cardHolder = new TextBuilder();
						valueWriter.p(cardHolder, this.GetFieldName(14), this.GetFieldValue(14));
						valueWriter.p(cardHolder, this.GetFieldName(15), this.GetFieldValue(15));
						valueWriter.p(cardHolder, this.GetFieldName(16), this.GetFieldValue(16));
						valueWriter.p(cardHolder, this.GetFieldName(18), this.GetFieldValue(18));
						valueWriter.p(cardHolder, this.GetFieldName(19), this.GetFieldValue(19));
						valueWriter.p(cardHolder, this.GetFieldName(20), this.GetFieldValue(20));
						valueWriter.p(cardHolder, this.GetFieldName(23), this.GetFieldValue(23));
						valueWriter.p(cardHolder, this.GetFieldName(22), this.GetFieldValue(22));
						condition = (cardHolder.Length() <= 0);
						if(!condition)
						{
							request.e("\r\n<CardHolderData>\r\n");
							request.e(cardHolder.q());
							request.e("\r\n</CardHolderData>\r\n");
						}

					}

					// The direct-marketing block is entered when the card is not present, bo() is
					// not 7, and either field 40 is non-empty by dt or nC() + nu() is positive.
					// Inside, both nC() and nu() must be positive; for example nC() 5 and nu() 0
					// throws 593.
					condition = !((!this.IsCardPresent) && (this.bo() != 7)) || ((this.dt(this.GetFieldValue(40)) <= 0) && !((this.nC() + this.nu()) > 0));
					if(!condition)
					{
						condition = ((this.nC() > 0) && (this.nu() > 0));
						if(!condition) throw new EngineException(593, "HeartlandShipDay and HeartlandShipMonth must be set to valid values as specified in the help.");
						request.e("\r\n<DirectMktData>\r\n");
						valueWriter.X(request, this.GetFieldName(40), this.GetFieldValue(40), true);
						valueWriter.j(request, "DirectMktShipMonth", this.nu());
						valueWriter.j(request, "DirectMktShipDay", this.nC());
						request.e("\r\n</DirectMktData>\r\n");
					}

					condition = (this.bo() == 7);
					if(!condition)
					{
						valueWriter.p(request, "AllowDup", "Y");
					}

					// Field 43 is written only for bo() 0 and 1.
					condition = (this.bo() != 0) && (this.bo() != 1);
					if(!condition)
					{
						valueWriter.p(request, this.GetFieldName(43), this.GetFieldValue(43));
					}

					valueWriter.p(request, "TxnDescriptor", this.GC());
					condition = (this.bo() == 7);
					if(!condition)
					{
						request.e("\r\n<AdditionalTxnFields>\r\n");
						valueWriter.p(request, this.GetFieldName(39), this.GetFieldValue(39));
						valueWriter.p(request, this.GetFieldName(13), this.GetFieldValue(13));
						request.e("\r\n</AdditionalTxnFields>\r\n");
					}

					request.e("\r\n    </Block1>\r\n");
				}

			}

			request.e("</");
			condition = !((this.bo() == 5) && (this.dt(this.GetCurrencyExponent()) > 0));
			if(!condition)
			request.e("CreditReversal");
			else
			request.e(base.Keys.Get(this.bo()));
			request.e(">\r\n");
			request.e("</Transaction>\r\n");
			request.e("</Ver1.0>\r\n");
			request.e("</PosRequest>\r\n");
			request.e("</soap:Body>\r\n");
			request.e("</soap:Envelope>\r\n");
			// The SoapAction header and content type are set before hG and SendWithRetry.
			this.hf("SoapAction: \"\"");
			this.hn("text/xml; charset=utf-8");
			this.hG(request.GetBytes());
			try
			{
				this.SendWithRetry();
			}

			catch(EngineException error)
			{
				this.SendSlashDelimitedRequest(gatewayResponse.hW());
				errorXml = new XmlDocument(null, new object());
				errorXml.SetBuildDom(true);
				errorXml.de(gatewayResponse.hW());
				condition = !errorXml.HasPath("");
				if(!condition)
				{
					errorXml.SelectPath("");
					throw new EngineException(error.A(), errorXml.GetText());
				}

				throw error;
			}

			// xmlReader is queried only after SendSlashDelimitedRequest has been given the
			// response. A returned token value is passed to np.
			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			condition = !this.xmlReader.HasPath("/Envelope/Body/PosResponse/Ver1.0/Header/TokenData/TokenValue");
			if(!condition)
			{
				xmlReader.SelectPath("/Envelope/Body/PosResponse/Ver1.0/Header/TokenData/TokenValue");
				this.np(xmlReader.GetText());
			}

			// When the first transaction has no RspCode, the header's GatewayRspCode is used
			// instead; RspText falls back to GatewayRspMsg the same way.
			condition = this.xmlReader.HasPath("/Envelope/Body/PosResponse/Ver1.0/Transaction/[1]/RspCode");
			if(!condition)
			{
				xmlReader.SelectPath("/Envelope/Body/PosResponse/Ver1.0/Header/GatewayRspCode");
				gatewayResponse.hp(xmlReader.GetText());
			}

			condition = this.xmlReader.HasPath("/Envelope/Body/PosResponse/Ver1.0/Transaction/[1]/RspText");
			if(!condition)
			{
				xmlReader.SelectPath("/Envelope/Body/PosResponse/Ver1.0/Header/GatewayRspMsg");
				gatewayResponse.Gh(xmlReader.GetText());
			}

			this.UpdateResponseStatus();
			return result;
		}

		/// <summary>
		/// Adds authamount and tax_exempt_ind where they apply, submits the transaction, and then
		/// sets the response code. The code is "0" on a clean result, or is pulled from an "(error
		/// code N)" suffix in hI().
		/// </summary>
		protected internal int ApplyTaxAndErrors()
		{
			int result = 0;
			TextBuilder marker, message;
			int start, end;
			// For bo() 2, 3, 5 and 6, authamount is added from GetCurrencyExponent() unless
			// requestKeys already holds it.
			bool condition = !((this.bo()==2 || this.bo()==6 || this.bo()==3 || this.bo()==5));
			if(!condition)
			{
				condition = (requestKeys.IndexOf("authamount") >= 0);
				if(!condition)
				this.t("authamount", this.GetCurrencyExponent());
			}

			this.MergeLevelOneFields(false);
			this.MergeLevelTwoFields(false);
			condition = !((this.dt(this.GetCardType()) > 0));
			if(!condition)
			{

				// taxInfo.hv() 1 maps to "exempt" and 2 to "non-exempt"; 0 and every other value
				// map to "unknown". This is done only when dt(GetCardType()) is positive.
				switch((this.taxInfo.hv()))
				{
				case 1:
					this.t("tax_exempt_ind", "exempt");
					break;
				case 2:
					this.t("tax_exempt_ind", "non-exempt");
					break;
				case 0:
				default:
					this.t("tax_exempt_ind", "unknown");
					break;
				}
			}

			this.SubmitTransaction();
			this.SendLevelThreeRequest(this.gatewayResponse.hW());
			// CopyTo runs before the code is adjusted below.
			this.gatewayResponse.CopyTo();
			// When dt(hu()) is positive and dt(hI()) is 0, the code is set to "0".
			condition = !(this.dt(this.gatewayResponse.hu()) > 0) || (this.dt(this.gatewayResponse.hI()) != 0);
			if(!condition)
			{
				gatewayResponse.hp("0");
			}

			else
			{
				marker = new TextBuilder();
				message = new TextBuilder();
				marker.Set("(error code ");
				message.Set(this.gatewayResponse.hI());
				// The code is read between the last "(error code " marker and the last ")". The
				// marker is 12 characters long, so for "Declined (error code 12)" the crop starts
				// just after the marker and stops at ")", giving "12".
				start = message.LastIndexOf(marker.q());
				condition = !(start == -1);
				if(!condition)
				start = message.LastIndexOf(marker.q());
				end = message.LastIndexOf(")");
				// The code is left unchanged when the marker or ")" is missing, or when ")" comes
				// before the marker.
				condition = !((start != -1) && (end != -1)) || !(start < end);
				if(!condition)
				{
					message.Set(this.gatewayResponse.hI());
					message.Crop(start + marker.Length(), end);
					this.gatewayResponse.hp(message.q());
				}

			}

			this.UpdateResponseStatus();
			return result;
		}

		/// <summary>
		/// Submits the transaction and passes the response to SendLevelThreeRequest. If M returns 0
		/// for ht() with "E" or "F" and dt(hI()) is 0, a generic failure message is set through Gh.
		/// </summary>
		protected internal int ProcessFailedResponse()
		{
			int result = 0;
			bool condition = !(this.bo() == 3);
			if(!condition)
			{
				CardData.GetExpirationMonth();
			}

			this.MergeLevelOneFields(false);
			this.SubmitTransaction();
			this.SendLevelThreeRequest(this.gatewayResponse.hW());
			condition = !(this.M(this.gatewayResponse.ht(), "E", 1) == 0 || this.M(this.gatewayResponse.ht(), "F", 1) == 0) || this.dt(this.gatewayResponse.hI()) != 0;
			if(!condition)
			{
				this.gatewayResponse.Gh("Error/Failed. See ResponseData for detailed explanation.");
			}

			return result;
		}

		/// <summary>
		/// Submits the transaction, then sets the text inside ECHOTYPE1 through Gh and passes the
		/// whole ECHOTYPE3 element, tags included, to SendSlashDelimitedRequest.
		/// </summary>
		protected internal int ProcessEchoResponse()
		{
			int result = 0;
			TextBuilder response;
			int start, end;
			bool condition = !(this.bo() == 3);
			if(!condition)
			{
				CardData.GetExpirationMonth();
			}

			else
			{
				condition = !(this.bo() == 5);
				if(!condition)
				{
					this.FindCurrencyCode("");
				}

			}

			// For a card-present, non-keyed entry, IncludeSentinels is switched on and the track
			// data is set again before submission. It is switched back off right after
			// SubmitTransaction.
			condition = !((this.IsCardPresent)) || this.CardData.IsKeyedEntry();
			if(!condition)
			{
				CardData.IncludeSentinels = true;
				CardData.SetTrackData(CardData.GetTrackData());
			}

			this.MergeLevelOneFields(false);
			this.SubmitTransaction();
			CardData.IncludeSentinels = false;
			response = new TextBuilder();
			response.Set(gatewayResponse.hW());
			start = response.IndexOf("<ECHOTYPE1>");
			end = response.IndexOf("</ECHOTYPE1>");
			condition = (start == -1) || (end == -1);
			if(!condition)
			{
				// "<ECHOTYPE1>" is 11 characters, so start + 11 is the first character of the
				// inner text.
				response.Crop(start + 11, end);
				gatewayResponse.Gh(response.q());
			}

			// The response text is reloaded because the crop above changed it. The method returns
			// as soon as either ECHOTYPE3 tag is missing.
			response.Set(this.gatewayResponse.hW());
			start = response.IndexOf("<ECHOTYPE3>");
			condition = !(start == -1);
			if(!condition)
			return result;
			else
			{
				condition = !((end = response.IndexOf("</ECHOTYPE3>")) == -1);
				if(!condition)
				return result;
				else
				{
					// end + 12 covers the 12-character closing tag, so the tags are kept.
					response.Crop(start, end + 12);
					this.SendSlashDelimitedRequest(response.q());
					return result;
				}

			}

		}

		/// <summary>
		/// For bo() 5, calls FindCurrencyCode(""); for bo() 1, adds a PreAuth entry. It then
		/// submits and records field 0 as "1" when dt(hu()) is 0, or "0" otherwise.
		/// </summary>
		protected internal int ProcessPreAuthResponse()
		{
			int result = 0;
			bool condition = !(this.bo() == 5);
			if(!condition)
			{
				this.FindCurrencyCode("");
			}

			this.MergeLevelOneFields(false);
			condition = !(this.bo() == 1);
			if(!condition)
			this.t("PreAuth", "");
			this.SubmitTransaction();
			this.SendLevelThreeRequest(this.gatewayResponse.hW());
			condition = !(this.dt(this.gatewayResponse.hu()) == 0);
			if(!condition)
			{
				this.OnFieldParsed(0, "1");
			}

			else
			{
				this.OnFieldParsed(0, "0");
			}

			// UpdateResponseStatus runs before CopyTo here, the reverse of the order in
			// ApplyTaxAndErrors.
			this.UpdateResponseStatus();
			this.gatewayResponse.CopyTo();
			return result;
		}

		/// <summary>
		/// Checks TransactionId, MerchantLogin and, for voids, AuthCode, then writes a JetPay
		/// element with industry info, request keys, numbered fields, optional debit PIN data,
		/// level two values and shipping info. It sends the result and passes the response to
		/// SendSlashDelimitedRequest.
		/// </summary>
		protected internal int BuildJetPayRequest()
		{
			int result = 0;
			TextBuilder request;
			int index, fieldIndex;
			TextBuilder shippingInfo, shippingAddress;
			// bo() 0, 1, 4 and 6 require a non-empty GetMerchantAlias(); a bo() 5 void requires
			// GetGatewayCode() and fails with code 511 instead of 593.
			bool condition = !((this.bo() == 1 || this.bo() == 0 || this.bo() == 6 || this.bo() == 4)) || this.dt(this.GetMerchantAlias()) != 0;
			if(!condition) throw new EngineException(593, "The TransactionId property is required for this gateway.");
			condition = !(this.dt(this.GetFieldValue(0)) == 0);
			if(!condition) throw new EngineException(593, "You must set the MerchantLogin property (JetPay 'TerminalId') for the JetPay gateway.");
			condition = !(this.bo() == 5 && this.dt(this.GetGatewayCode()) == 0);
			if(!condition) throw new EngineException(511, "You must set an AuthCode for JetPay void transactions.");
			request = new TextBuilder();
			request.e("<JetPay>");
			// A present card gives RETAIL/POS with a reader type: CHIP for entry source 6, KEYPAD
			// for keyed entry, and MAGNETIC STRIPE otherwise. Without a card present, the industry
			// type is ECOMMERCE.
			condition = !this.IsCardPresent;
			if(!condition)
			{
				request.e("<IndustryInfo Type='RETAIL'/>");
				valueWriter.p(request, "Origin", "POS");
				condition = !(((CardEntry)this.CardData).GetEntryDataSource() == 6);
				if(!condition) valueWriter.p(request, "ReaderUsed", "CHIP"); else
				{
					condition = this.CardData.IsKeyedEntry();
					if(!condition) valueWriter.p(request, "ReaderUsed", "MAGNETIC STRIPE"); else valueWriter.p(request, "ReaderUsed", "KEYPAD");
				}

			}

			else
			request.e("<IndustryInfo Type='ECOMMERCE'/>");
			index = 0;
			while(true)
			{
				condition = index < base.GetFieldCount();
				if(!condition) break;
				valueWriter.p(request, ((PaymentGatewayBase)this).GetRequestKey(index), this.GetRequestValue(index));
				// Advance to next iteration
				index++;
			}

			// Walks every Buffer slot and skips names for which e returns 0 against "NULL" or
			// "FILLER". Indexes 25 to 34 are also skipped here; fields 25, 27, 29 to 32 and 34 are
			// written in the shipping section below.
			fieldIndex = 0;
			while(true)
			{
				condition = fieldIndex < this.Buffer.Count();
				if(!condition) break;
				condition = (this.e(this.GetFieldName(fieldIndex), "NULL") == 0 || this.e(this.GetFieldName(fieldIndex), "FILLER") == 0);
				if(!condition)
				{
					condition = !(fieldIndex < 25 || fieldIndex > 34);
					if(!condition)
					{
						valueWriter.p(request, this.GetFieldName(fieldIndex), this.GetFieldValue(fieldIndex));
					}

				}

				fieldIndex++;
				continue;
			}

			// The PIN block and Ksn are written only for bo() 0 when both field 11 and field 12
			// are non-empty by dt.
			condition = !((this.bo() == 0) && (this.dt(this.GetFieldValue(11)) > 0)) || !(this.dt(this.GetFieldValue(12)) > 0);
			if(!condition)
			{
				request.e("<Debit Type=\"DIRECT\">");
				request.e("<PinBlock Encoding=\"HEX\" Management=\"DUKPT\">");
				request.e(EscapeXmlText(this.GetFieldValue(11)));
				request.e("</PinBlock>");
				valueWriter.p(request, "Ksn", this.GetFieldValue(12));
			}

			// taxInfo.ParseXml(GetCardType()) is called before the level two fields are read.
			this.taxInfo.ParseXml(this.GetCardType());
			valueWriter.p(request, this.GetLevel2FieldName(1), this.GetLevel2FieldValue(1));
			// Address fields go into their own builder, and its text is passed as the ShippingAddr
			// value inside shippingInfo. shippingInfo is in turn the ShippingInfo value in the
			// request.
			shippingInfo = new TextBuilder();
			shippingAddress = new TextBuilder();
			valueWriter.p(shippingInfo, this.GetLevel2FieldName(0), this.GetLevel2FieldValue(0));
			valueWriter.p(shippingInfo, this.GetFieldName(25), this.GetFieldValue(25));
			valueWriter.p(shippingAddress, this.GetFieldName(27), this.GetFieldValue(27));
			valueWriter.p(shippingAddress, this.GetFieldName(29), this.GetFieldValue(29));
			valueWriter.p(shippingAddress, this.GetFieldName(30), this.GetFieldValue(30));
			valueWriter.p(shippingAddress, this.GetFieldName(31), this.GetFieldValue(31));
			valueWriter.p(shippingAddress, this.GetFieldName(32), this.GetFieldValue(32));
			valueWriter.p(shippingAddress, this.GetFieldName(34), this.GetFieldValue(34));
			valueWriter.p(shippingInfo, "ShippingAddr", shippingAddress.q());
			valueWriter.p(request, "ShippingInfo", shippingInfo.q());
			request.e("</JetPay>");
			this.hn("text/xml; charset=\"utf-8\"");
			this.hG(request.GetBytes());
			this.SendWithRetry();
			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			return result;
		}
	}

}
