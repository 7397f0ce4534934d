/*
 * Builds and sends payment requests for several gateway protocols, reads back their replies, and
 * defines a small per-run state holder. Each request method reads merchant, card, address and item
 * values from the shared configurator by field index and branches on the value of bo(). It then
 * either adds name/value pairs through t() or assembles an XML body that is handed to hG() with
 * the content type text/xml. Every request method submits through SubmitTransaction or
 * SendWithRetry and then passes gatewayResponse.hW() to a follow-up call, so the order build,
 * send, then read must be kept. Level 2 and level 3 data come from taxInfo and lineItems, which
 * must be parsed before their accessors are read.
 */
namespace PaymentGateway {
	using System;

	using System.Runtime.CompilerServices;
	internal partial class GatewayRequestBuilder : GatewayConfigurator {

		/// <summary>
		/// Writes the whole transaction as one XML document, sends it, and sets the response text
		/// from the result code. Two values are required up front and raise EngineException 593
		/// when dt of them is zero: field 0 (named MerchantLogin in the message) and
		/// GetMerchantAlias(). Element order below follows the order of the writes, so moving a
		/// write moves the element in the request.
		/// </summary>
		protected internal int BuildSterlingRequest () {
			int result = 0;
			TextBuilder xml;
			TextBuilder billing;
			TextBuilder shipping;
			int index;
			CsvBuilder names;
			CsvBuilder values;
			TextBuilder products;
			int item;
			TextBuilder mpi;
			XmlDocument html;
			bool condition = !(this.dt(this.GetFieldValue(0)) == 0);
			if (!condition) throw new EngineException(593, "You must set the MerchantLogin property (Sterling XML '" + "SECURENETID" + "') for the Sterling gateway.");
			condition = !(this.dt(this.GetMerchantAlias()) == 0);
			if (!condition) throw new EngineException(593, "You must set the TransactionId property (Sterling XML '" + "OrderId" + "') for the Sterling gateway.");
			xml = new TextBuilder();
			xml.e("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			xml.e("<TRANSACTION xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://gateway.securenet.com/API/Contracts\">\n");
			XmlFieldWriter.X(xml, this.GetFieldName(36), this.GetFieldValue(36), true);
			XmlFieldWriter.p(xml, this.GetFieldName(41), this.GetFieldValue(41));
			// The CARD block is written only when dt is positive for field 4, for field 2 or for
			// the track data. If all three are zero or less, no CARD element is sent at all.
			condition = this.dt(this.GetFieldValue(4)) <= 0 && this.dt(this.GetFieldValue(2)) <= 0 && !(this.dt(CardData.GetTrackData()) > 0);
			if (!condition) {
				xml.e("<CARD>\n");
				XmlFieldWriter.p(xml, this.GetFieldName(5), this.GetFieldValue(5));
				XmlFieldWriter.p(xml, this.GetFieldName(4), this.GetFieldValue(4));
				XmlFieldWriter.p(xml, this.GetFieldName(2), this.FormatExpirationDate(2));
				XmlFieldWriter.p(xml, this.GetFieldName(9), this.GetFieldValue(9));
				XmlFieldWriter.p(xml, this.GetFieldName(10), this.GetFieldValue(10));
				xml.e("</CARD>\n");
			}
			// Maps bo() to the CODE element: 0 gives 0100, 1 gives 0000, 2 gives 0200, 3 and 4
			// both give 0500, 5 and 7 both give 0400, and 6 gives 0300. Any other value writes no
			// CODE element.
			switch (this.bo()) {
			case 0:
				XmlFieldWriter.p(xml, "CODE", "0100");
				break;
			case 1:
				XmlFieldWriter.p(xml, "CODE", "0000");
				break;
			case 2:
				XmlFieldWriter.p(xml, "CODE", "0200");
				break;
			case 4:
				XmlFieldWriter.p(xml, "CODE", "0500");
				break;
			case 6:
				XmlFieldWriter.p(xml, "CODE", "0300");
				break;
			case 3:
				XmlFieldWriter.p(xml, "CODE", "0500");
				break;
			case 7:
				XmlFieldWriter.p(xml, "CODE", "0400");
				break;
			case 5:
				XmlFieldWriter.p(xml, "CODE", "0400");
				break;
			}
			XmlFieldWriter.p(xml, this.GetFieldName(13), this.GetFieldValue(13));
			// Billing and shipping fields are gathered in their own builders and then written as
			// the content of a single CUSTOMER_BILL or CUSTOMER_SHIP element. This keeps them
			// nested under one parent element.
			billing = new TextBuilder();
			shipping = new TextBuilder();
			XmlFieldWriter.p(billing, this.GetFieldName(16), this.GetFieldValue(16));
			XmlFieldWriter.p(billing, this.GetFieldName(18), this.GetFieldValue(18));
			XmlFieldWriter.p(billing, this.GetFieldName(21), this.GetFieldValue(21));
			XmlFieldWriter.p(billing, this.GetFieldName(22), this.GetFieldValue(22));
			XmlFieldWriter.p(billing, this.GetFieldName(14), this.GetFieldValue(14));
			XmlFieldWriter.p(billing, this.GetFieldName(15), this.GetFieldValue(15));
			XmlFieldWriter.p(billing, this.GetFieldName(23), this.GetFieldValue(23));
			XmlFieldWriter.p(billing, this.GetFieldName(19), this.GetFieldValue(19));
			XmlFieldWriter.p(billing, this.GetFieldName(20), this.GetFieldValue(20));
			XmlFieldWriter.p(xml, "CUSTOMER_BILL", billing.q());
			XmlFieldWriter.p(shipping, this.GetFieldName(27), this.GetFieldValue(27));
			XmlFieldWriter.p(shipping, this.GetFieldName(29), this.GetFieldValue(29));
			XmlFieldWriter.p(shipping, this.GetFieldName(32), this.GetFieldValue(32));
			XmlFieldWriter.p(shipping, this.GetFieldName(25), this.GetFieldValue(25));
			XmlFieldWriter.p(shipping, this.GetFieldName(26), this.GetFieldValue(26));
			XmlFieldWriter.p(shipping, this.GetFieldName(30), this.GetFieldValue(30));
			XmlFieldWriter.p(shipping, this.GetFieldName(31), this.GetFieldValue(31));
			XmlFieldWriter.p(xml, "CUSTOMER_SHIP", shipping.q());
			XmlFieldWriter.p(xml, "DCI", "0");
			XmlFieldWriter.p(xml, "INSTALLMENT_SEQUENCENUM", "0");
			XmlFieldWriter.p(xml, this.GetFieldName(39), this.GetFieldValue(39));
			XmlFieldWriter.p(xml, this.GetFieldName(40), this.GetFieldValue(40));
			// The LEVEL2 block appears only when dt of GetCardType() is positive. taxInfo is
			// parsed from that same value first, so its hy() count and its he/hW pairs are valid
			// inside the loop.
			condition = this.dt(this.GetCardType()) <= 0;
			if (!condition) {
				taxInfo.ParseXml(this.GetCardType());
				xml.e("<LEVEL2>");
				XmlFieldWriter.p(xml, this.GetLevel2FieldName(5), this.GetLevel2FieldValue(5));
				XmlFieldWriter.p(xml, this.GetLevel2FieldName(6), this.GetLevel2FieldValue(6));
				XmlFieldWriter.p(xml, this.GetLevel2FieldName(0), this.GetLevel2FieldValue(0));
				XmlFieldWriter.p(xml, this.GetLevel2FieldName(1), this.GetLevel2FieldValue(1));
				for (index = 0; index < taxInfo.hy(); index++) {
					XmlFieldWriter.p(xml, taxInfo.he(index), taxInfo.hW(index));
				}
				xml.e("</LEVEL2>");
			}
			// The LEVEL3 block is driven by GetFieldCount(), which is parsed into lineItems. Each
			// item becomes one LEVEL3PRODUCT holding twelve fixed fields and then its extra
			// fields. All products are wrapped in one LEVEL3PRODUCTS element.
			condition = this.dt(this.GetFieldCount()) <= 0;
			if (!condition) {
				lineItems.ParseXml(this.GetFieldCount());
				xml.e("<LEVEL3>");
				names = new CsvBuilder();
				values = new CsvBuilder();
				products = new TextBuilder();
				for (item = 0; item < lineItems.ItemCount(); item++) {
					products.e("<LEVEL3PRODUCT>");
					XmlFieldWriter.p(products, this.GetLevel3FieldName(1), this.GetLevel3FieldValue(item, 1));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(7), this.GetLevel3FieldValue(item, 7));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(8), this.GetLevel3FieldValue(item, 8));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(6), this.GetLevel3FieldValue(item, 6));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(2), this.GetLevel3FieldValue(item, 2));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(9), this.GetLevel3FieldValue(item, 9));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(0), this.GetLevel3FieldValue(item, 0));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(11), this.GetLevel3FieldValue(item, 11));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(12), this.GetLevel3FieldValue(item, 12));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(13), this.GetLevel3FieldValue(item, 13));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(4), this.GetLevel3FieldValue(item, 4));
					XmlFieldWriter.p(products, this.GetLevel3FieldName(5), this.GetLevel3FieldValue(item, 5));
					// names and values are reused for every item, so they must be cleared before
					// each CollectSpecialFields call. Without the clear, an item would repeat the
					// previous item's extra fields.
					names.Clear();
					values.Clear();
					lineItems.CollectSpecialFields(item, names, values);
					for (index = 0; index < names.Count(); index++) {
						XmlFieldWriter.p(products, names.Get(index), values.Get(index));
					}
					products.e("</LEVEL3PRODUCT>");
				}
				XmlFieldWriter.p(xml, "LEVEL3PRODUCTS", products.q());
				XmlFieldWriter.p(xml, this.GetLevel2FieldName(3), this.GetLevel2FieldValue(3));
				XmlFieldWriter.p(xml, this.GetLevel2FieldName(4), this.GetLevel2FieldValue(4));
				names.Clear();
				values.Clear();
				// Passing -1 instead of an item index collects the order-level extra fields. They
				// are written directly under LEVEL3, after the two level 2 values at indices 3 and
				// 4.
				lineItems.CollectSpecialFields(-1, names, values);
				for (index = 0; index < names.Count(); index++) {
					XmlFieldWriter.p(xml, names.Get(index), values.Get(index));
				}
				xml.e("</LEVEL3>");
			}
			xml.e("<MERCHANT_KEY>\n");
			XmlFieldWriter.p(xml, "GROUPID", "0");
			XmlFieldWriter.p(xml, this.GetFieldName(1), this.GetFieldValue(1));
			XmlFieldWriter.p(xml, this.GetFieldName(0), this.GetFieldValue(0));
			xml.e("</MERCHANT_KEY>\n");
			XmlFieldWriter.p(xml, "METHOD", "CC");
			mpi = new TextBuilder();
			XmlFieldWriter.p(mpi, this.GetFieldName(47), this.GetFieldValue(47));
			XmlFieldWriter.p(mpi, this.GetFieldName(45), this.GetFieldValue(45));
			XmlFieldWriter.p(xml, "MPI", mpi.q());
			XmlFieldWriter.X(xml, this.GetFieldName(38), this.GetFieldValue(38), true);
			XmlFieldWriter.p(xml, "OVERRIDE_FROM", "0");
			XmlFieldWriter.p(xml, this.GetFieldName(42), this.GetFieldValue(42));
			XmlFieldWriter.p(xml, "RETAIL_LANENUM", "0");
			XmlFieldWriter.p(xml, this.GetFieldName(44), this.GetFieldValue(44));
			XmlFieldWriter.p(xml, "TOTAL_INSTALLMENTCOUNT", "0");
			XmlFieldWriter.p(xml, "TRANSACTION_SERVICE", "0");
			xml.e("</TRANSACTION>");
			this.hn("text/xml");
			this.hG(xml.GetBytes());
			// If the send raises EngineException, the reply body is parsed as HTML. When a
			// /HTML/BODY/P element exists, its text goes to Gl and "3" goes to hp, and processing
			// continues. Otherwise the original exception is rethrown.
			try {
				this.SendWithRetry();
				this.SendSlashDelimitedRequest(gatewayResponse.hW());
			} catch (EngineException) {
				html = new XmlDocument(null, new object());
				html.SetBuildDom(true);
				html.de(gatewayResponse.hW());
				condition = !html.HasPath("/HTML/BODY/P");
				if (!condition) {
					html.SelectPath("/HTML/BODY/P");
					gatewayResponse.Gl(html.GetText());
					gatewayResponse.hp("3");
				} else {
					throw;
				}
			}
			// gatewayResponse.address selects the text passed to Gh: "1" gives Approved and also
			// clears Gl, "2" gives Declined, and "3" gives Error / Invalid Data. Any other value
			// leaves Gh untouched.
			condition = !gatewayResponse.address.IsEqualTo("1");
			if (!condition) {
				gatewayResponse.Gh("Approved");
				gatewayResponse.Gl("");
			} else {
				condition = !gatewayResponse.address.IsEqualTo("2");
				if (!condition) {
					gatewayResponse.Gh("Declined");
				} else {
					condition = !gatewayResponse.address.IsEqualTo("3");
					if (!condition) {
						gatewayResponse.Gh("Error / Invalid Data");
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sends a card request as name/value pairs to a URL rebuilt from GetNameOnCard() plus the
		/// entry of Keys that bo() selects. The XML reply is then parsed into Data.
		/// </summary>
		protected internal int ProcessTransFirstCard () {
			int result = 0;
			TextBuilder url;
			int position;
			// When bo() is 3 or 5, some values are reset or blanked before the level one merge, so
			// those values are not sent. When bo() is 5, the address, name and zip values are
			// blanked one by one.
			bool condition = !(this.bo() == 3);
			if (!condition) {
				this.CardData.GetExpirationMonth();
				AddressInfo.Reset();
				this.FindCurrencyExponent("");
			} else {
				condition = !(this.bo() == 5);
				if (!condition) {
					CardData.GetExpirationMonth();
					AddressInfo.SetAddress("");
					AddressInfo.SetFirstName("");
					AddressInfo.SetLastName("");
					AddressInfo.SetFullName("");
					AddressInfo.SetZip("");
					this.FindCurrencyExponent("");
				}
			}
			this.MergeLevelOneFields(true);
			// Track data is parsed only for non-keyed entry. The card number, expiration and track
			// values are then added from CardData either way.
			condition = CardData.IsKeyedEntry();
			if (!condition) {
				CardData.ParseTrackData();
			}
			this.t("CardNumber", CardData.GetAccountNumber());
			this.t("Expiration", CardData.FormatExpiration());
			this.t("TrackData", CardData.GetTrackData());
			this.MergeLevelTwoFields(true);
			condition = this.dt(this.GetCardType()) <= 0;
			if (!condition) {
				// The indicator mapping is inverted: taxInfo.hv() of 1 sends TaxIndicator 2, and 2
				// sends 1. Any other value sends no indicator.
				condition = !(taxInfo.hv() == 1);
				if (!condition) {
					this.t("TaxIndicator", "2");
				} else {
					condition = !(taxInfo.hv() == 2);
					if (!condition) {
						this.t("TaxIndicator", "1");
					}
				}
			}
			// The endpoint is rebuilt from the trimmed GetNameOnCard(). If creditcard.asmx is
			// already present, the text is cropped at that position so the path is not doubled.
			// For example, "base/creditcard.asmx/Old" becomes "base/", then
			// "base/creditcard.asmx/" followed by the Keys entry.
			url = new TextBuilder();
			url.Set(base.GetNameOnCard());
			url.Trim();
			position = url.IndexOf("creditcard.asmx");
			condition = position == -1;
			if (!condition) url.Crop(0, position);
			condition = url.EndsWith("/");
			if (!condition) url.e("/");
			url.e("creditcard.asmx/");
			url.e(base.Keys.Get(this.bo()));
			base.FindNameOnCard(url.q());
			this.SubmitTransaction();
			this.ParseXmlResponse(base.Data, this.gatewayResponse.hW(), "/[1]/");
			this.UpdateResponseStatus();
			return result;
		}

		/// <summary>
		/// Sends a name/value request whose endpoint and reply layout depend on bo(). The
		/// pipe-delimited reply is split by a column list when bo() is 2, 4 or 5, and passed whole
		/// to ExecuteWithDelimiter otherwise.
		/// </summary>
		protected internal int ProcessTransFirstPd () {
			int result = 0;
			CsvBuilder columns;
			bool condition = !((this.bo() == 5) || (this.bo() == 2));
			if (!condition) {
				this.t(this.GetFieldName(0), this.GetFieldValue(0));
				this.t(this.GetFieldName(1), this.GetFieldValue(1));
				this.t(this.GetFieldName(42), this.GetFieldValue(42));
				this.t(this.GetFieldName(44), this.GetFieldValue(44));
			} else {
				this.MergeLevelOneFields(false);
				this.t("eCommerce", "Y");
			}
			// The URL is replaced only when GetNameOnCard() matches the built-in test endpoint or
			// the text in Header. The replacement is then chosen by bo() among 2, 4 and 5. Any
			// other bo() value, or a non-matching URL, keeps the configured URL.
			condition = !(this.e("https://web.cert.transfirst.com/elink/AuthPD.asp", base.GetNameOnCard()) == 0);
			if (!condition) {
				switch (this.bo()) {
				case 2:
					base.FindNameOnCard("https://web.cert.transfirst.com/eLink/settlepd.asp");
					break;
				case 4:
					base.FindNameOnCard("https://web.cert.transfirst.com/eLink/creditpd.asp");
					break;
				case 5:
					base.FindNameOnCard("https://web.cert.transfirst.com/eLink/voidpd.asp");
					break;
				}
			} else {
				condition = !(this.e(base.Header.q(), base.GetNameOnCard()) == 0);
				if (!condition) {
					switch (this.bo()) {
					case 2:
						base.FindNameOnCard("https://epaysecure1.transfirst.com/eLink/settlepd.asp");
						break;
					case 4:
						base.FindNameOnCard("https://epaysecure1.transfirst.com/eLink/creditpd.asp");
						break;
					case 5:
						base.FindNameOnCard("https://epaysecure1.transfirst.com/eLink/voidpd.asp");
						break;
					}
				}
			}
			this.SubmitTransaction();
			// Both column lists have twelve entries in reply order and are passed to SplitValues
			// with '|'. They differ only in entries one, four, eight and ten: 8, 9, 5 and 13 for
			// bo() 2 or 4, against 6, 7, -1 and 11 for bo() 5.
			columns = new CsvBuilder();
			condition = !((this.bo() == 2) || (this.bo() == 4));
			if (!condition) {
				columns.dp("8");
				columns.dp("-1");
				columns.dp("-1");
				columns.dp("9");
				columns.dp("-1");
				columns.dp("-1");
				columns.dp("-1");
				columns.dp("5");
				columns.dp("0");
				columns.dp("13");
				columns.dp("-1");
				columns.dp("-1");
				this.SplitValues(columns, this.gatewayResponse.hW(), '|', false);
			} else {
				condition = !((this.bo() == 5));
				if (!condition) {
					columns.dp("6");
					columns.dp("-1");
					columns.dp("-1");
					columns.dp("7");
					columns.dp("-1");
					columns.dp("-1");
					columns.dp("-1");
					columns.dp("-1");
					columns.dp("0");
					columns.dp("11");
					columns.dp("-1");
					columns.dp("-1");
					this.SplitValues(columns, this.gatewayResponse.hW(), '|', false);
				} else {
					this.ExecuteWithDelimiter(this.gatewayResponse.hW(), '|', false);
				}
			}
			this.UpdateResponseStatus();
			return result;
		}

		/// <summary>
		/// Sends a name/value request whose field set depends on bo(). It adds optional
		/// partial-auth, PIN, tax and line-item values, and sends purchaselevel 2 or 3 when level
		/// data is present.
		/// </summary>
		protected internal int BuildEcommercePayload () {
			int result = 0;
			int index;
			TextBuilder pin;
			TextBuilder purchaseLevel;
			TextBuilder name;
			int column;
			// The condition is false when bo() is 5, 2 or 3. In that case only the merchant and
			// reference fields are sent, and field 38 is added only when bo() is 2.
			bool condition = ((this.bo() != 5) && (this.bo() != 2)) && (this.bo() != 3);
			if (!condition) {
				this.t(this.GetFieldName(0), this.GetFieldValue(0));
				this.t(this.GetFieldName(1), this.GetFieldValue(1));
				this.t(this.GetFieldName(35), this.GetFieldValue(35));
				this.t(this.GetFieldName(42), this.GetFieldValue(42));
				this.t(this.GetFieldName(36), this.GetFieldValue(36));
				condition = !((this.bo() == 2));
				if (!condition) {
					this.t(this.GetFieldName(38), this.GetFieldValue(38));
				}
			} else {
				condition = !((this.bo() == 4) || (this.bo() == 7));
				if (!condition) {
					this.t(this.GetFieldName(0), this.GetFieldValue(0));
					this.t(this.GetFieldName(1), this.GetFieldValue(1));
					this.t(this.GetFieldName(35), this.GetFieldValue(35));
					// For bo() 4 or 7, the card data sent depends on the entry data source. Source
					// 0 sends field 9, sources 1 and 6 send field 10, and any other source sends
					// the keyed card fields.
					condition = !((((CardEntry)this.CardData).GetEntryDataSource() == 0));
					if (!condition) {
						this.t(this.GetFieldName(9), this.GetFieldValue(9));
					} else {
						condition = !(((((CardEntry)this.CardData).GetEntryDataSource() == 1) || (((CardEntry)this.CardData).GetEntryDataSource() == 6)));
						if (!condition) {
							this.t(this.GetFieldName(10), this.GetFieldValue(10));
						} else {
							this.t(this.GetFieldName(4), this.GetFieldValue(4));
							this.t(this.GetFieldName(2), this.FormatExpirationDate(2));
							this.t(this.GetFieldName(5), this.GetFieldValue(5));
							this.t(this.GetFieldName(6), this.GetFieldValue(6));
						}
					}
					this.t(this.GetFieldName(38), this.GetFieldValue(38));
					condition = !((this.bo() == 7));
					if (!condition) {
						// When bo() is 7, fields 13 to 24 are each sent only if the name is not
						// matched to "NULL" by e() and dt of the value is positive.
						for (index = 13; index <= 24; index++) {
							condition = (this.e(this.GetFieldName(index), "NULL") == 0) || !(this.dt(this.GetFieldValue(index)) > 0);
							if (!condition) {
								this.t(this.GetFieldName(index), this.GetFieldValue(index));
							}
						}
					} else {
						this.t(this.GetFieldName(36), this.GetFieldValue(36));
					}
				} else {
					this.MergeLevelOneFields(false);
				}
			}
			condition = !((this.bo() == 0) || (this.bo() == 1));
			if (!condition) {
				this.t("partialauth", this.GetFieldValue(43));
			}
			// The PIN value is the text of field 11 followed by field 12. It is sent only when dt
			// of both fields is positive.
			condition = !((this.dt(this.GetFieldValue(11)) > 0) && (this.dt(this.GetFieldValue(12)) > 0));
			if (!condition) {
				pin = new TextBuilder();
				pin.Set(this.GetFieldValue(11));
				pin.e(this.GetFieldValue(12));
				this.t("pin", pin.q());
			}
			this.MergeLevelTwoFields(false);
			// purchaseLevel becomes "2" when card-type data is present, and "3" overrides it when
			// ItemsXml is non-empty. If it stays empty, no purchaselevel pair is sent.
			purchaseLevel = new TextBuilder();
			condition = this.dt(this.GetCardType()) <= 0;
			if (!condition) {
				condition = !(this.taxInfo.hv() == 1);
				if (!condition) {
					this.t("taxidentifier", "taxexempt");
				} else {
					condition = !(this.taxInfo.hv() == 2);
					if (!condition) {
						this.t("taxidentifier", "localsales");
					}
				}
				purchaseLevel.Set("2");
			}
			condition = this.ItemsXml.Length() <= 0;
			if (!condition) {
				purchaseLevel.Set("3");
				name = new TextBuilder();
				this.lineItems.ParseXml(this.ItemsXml.q());
				for (index = 0; index < this.lineItems.ItemCount(); index++) {
					for (column = 0; column < base.Cache.Count(); column++) {
						condition = this.dt(this.GetLevel3FieldValue(index, column)) <= 0;
						if (!condition) {
							// Line-item names get the item index plus one as a suffix, so column
							// name N for the first item becomes N1. Column 10 is sent as
							// localsales when e() returns 0 against "True", and as taxexempt
							// otherwise.
							name.Set(this.GetLevel3FieldName(column));
							name.AppendNumber(index + 1);
							condition = !((column == 10));
							if (!condition) {
								this.t(name.q(), (this.e(this.GetLevel3FieldValue(index, column), "True") == 0 ? "localsales" : "taxexempt"));
							} else {
								this.t(name.q(), this.GetLevel3FieldValue(index, column));
							}
						}
					}
				}
			}
			condition = purchaseLevel.Length() <= 0;
			if (!condition) {
				this.t("purchaselevel", purchaseLevel.q());
			}
			this.SubmitTransaction();
			this.SendLevelThreeRequest(this.gatewayResponse.hW());
			this.gatewayResponse.CopyTo();
			return result;
		}

		/// <summary>
		/// Sends a name/value request with UM-prefixed options, line items and an optional request
		/// hash. When a hash secret is set and the reply carries UMresponseHash, the reply hash is
		/// checked against a value computed locally.
		/// </summary>
		protected internal int SendUmRequest () {
			int result = 0;
			TextBuilder buffer = new TextBuilder();
			int item;
			int field;
			TextBuilder seed;
			SessionIdGenerator generator;
			HashBuilder hash;
			TextBuilder responseHash;
			StringTokenizer tokenizer;
			bool condition = !(this.UseFirstLevelLabels);
			if (!condition) {
				this.t("UMallowPartialAuth", "Yes");
			}
			condition = !(this.bo() == 3);
			if (!condition) {
				this.CardData.GetExpirationMonth();
			} else {
				condition = !(this.bo() == 5);
				if (!condition) {
					this.FindCurrencyCode("");
				}
			}
			this.MergeLevelOneFields(false);
			condition = !(this.IsCardPresent);
			if (!condition) {
				this.t("UMcardpresent", "true");
				condition = this.dt(this.bn()) <= 0;
				if (!condition) {
					this.t("UMtermtype", this.bn());
				}
				condition = !((((CardEntry)this.CardData).GetEntryDataSource() == 6));
				if (!condition) {
					this.t("UMcontactless", "yes");
				}
				// UMdukpt is the text of field 11 followed by field 12. It is added only for
				// card-present requests where dt of both fields is positive.
				condition = (this.dt(this.GetFieldValue(12)) <= 0) || !(this.dt(this.GetFieldValue(11)) > 0);
				if (!condition) {
					buffer.X();
					buffer.Set(this.GetFieldValue(11));
					buffer.e(this.GetFieldValue(12));
					this.t("UMdukpt", buffer.q());
				}
			}
			this.MergeLevelTwoFields(false);
			condition = this.ItemsXml.Length() <= 0;
			if (!condition) {
				this.lineItems.ParseXml(this.ItemsXml.q());
				for (item = 0; item < this.lineItems.ItemCount(); item++) {
					for (field = 0; field < base.Cache.Count(); field++) {
						condition = this.dt(this.GetLevel3FieldValue(item, field)) <= 0;
						if (!condition) {
							// Each line-item pair name is UMline, then the item number counted
							// from one, then the field name. For example, the second item's field
							// F is sent as UMline2F.
							buffer.X();
							buffer.Set("UMline");
							buffer.AppendNumber(item + 1);
							buffer.e(this.GetLevel3FieldName(field));
							this.t(buffer.q(), this.GetLevel3FieldValue(item, field));
						}
					}
				}
			}
			// With a hash secret set, a fresh seed from SessionIdGenerator is used to build an MD5
			// hex digest. The digest input is field 35, the secret, GetCurrencyExponent(),
			// GetAuthorisationCode() and the seed, joined by colons. It is sent as
			// m/seed/digest/y.
			condition = this.dt(base.GetHashSecret()) <= 0;
			if (!condition) {
				seed = new TextBuilder();
				generator = new SessionIdGenerator();
				generator.Seed();
				seed.Set(generator.Next(""));
				hash = new HashBuilder();
				hash.SetValue(this.GetFieldValue(35));
				hash.Append(":");
				hash.Append(base.GetHashSecret());
				hash.Append(":");
				hash.Append(this.GetCurrencyExponent());
				hash.Append(":");
				hash.Append(this.GetAuthorisationCode());
				hash.Append(":");
				hash.Append(seed.q());
				hash.HashMd5();
				hash.ToHex();
				buffer.X();
				buffer.Set("m/");
				buffer.e(seed.q());
				buffer.e("/");
				buffer.e(hash.GetResult());
				buffer.e("/y");
				this.t("UMhash", buffer.q());
			}
			this.SubmitTransaction();
			this.SendLevelThreeRequest(this.gatewayResponse.hW());
			this.gatewayResponse.CopyTo();
			responseHash = new TextBuilder();
			responseHash.X();
			responseHash.Set(this.GetResponseValue("UMresponseHash"));
			// The reply hash is split on "/". The first token selects MD5 for "m" or SHA-1 for
			// "s", and any other token raises 519. The second token is the last part of
			// secret:UMresult:hZ():token. Unless e() returns 0 for the result and the third token,
			// EngineException 593 is raised.
			condition = (this.dt(base.GetHashSecret()) <= 0) || !(responseHash.Length() > 0);
			if (!condition) {
				hash = new HashBuilder();
				responseHash.Trim();
				tokenizer = new StringTokenizer();
				tokenizer.SetSource(responseHash.q(), "/");
				buffer.Set(tokenizer.NextToken());
				hash.SetValue(base.GetHashSecret());
				hash.Append(":");
				hash.Append(this.GetResponseValue("UMresult"));
				hash.Append(":");
				hash.Append(this.gatewayResponse.hZ());
				hash.Append(":");
				hash.Append(tokenizer.NextToken());
				condition = !(this.e(buffer.q(), "m") == 0);
				if (!condition) {
					hash.HashMd5();
					hash.ToHex();
				} else {
					condition = !(this.e(buffer.q(), "s") == 0);
					if (!condition) {
						hash.HashSha1();
						hash.ToHex();
					} else {
						throw new EngineException(519, "Invalid Response hash algorithm returned.");
					}
				}
				condition = this.e(hash.GetResult(), tokenizer.NextToken()) == 0;
				if (!condition) throw new EngineException(593, "Computed hash does not match the hash value returned in the response.");
			}
			return result;
		}

		/// <summary>
		/// Merges the level one fields, submits, and passes the raw reply to SendLevelThreeRequest
		/// before CopyTo is called on the response.
		/// </summary>
		protected internal int SubmitPlainRequest () {
			int result = 0;
			this.MergeLevelOneFields(false);
			this.SubmitTransaction();
			this.SendLevelThreeRequest(this.gatewayResponse.hW());
			this.gatewayResponse.CopyTo();
			return result;
		}

		/// <summary>
		/// Merges the level one fields, submits, and hands the reply to ExecuteWithDelimiter with a
		/// comma separator and true as the flag.
		/// </summary>
		protected internal int SubmitCsvRequest () {
			int result = 0;
			this.MergeLevelOneFields(false);
			this.SubmitTransaction();
			this.ExecuteWithDelimiter(this.gatewayResponse.hW(), ',', true);
			return result;
		}

		/// <summary>
		/// Writes an XML paymentService document that submits a new order when bo() is 0 or 1, or
		/// modifies an existing order otherwise. It sends the document and records fields from the
		/// ok or error element of the reply.
		/// </summary>
		protected internal int BuildWorldpayRequest () {
			int result = 0;
			TextBuilder xml;
			TextBuilder shipping;
			XmlDocument reply;
			switch (this.bo()) {
				case 2:
				case 3:
				case 5:
					if ((this.dt(this.GetNameOnCard()) > 0)) this.FindRequestValue(this.GetNameOnCard());
					break;
			}
			xml = new TextBuilder();
			xml.e("<?xml version=\"1.0\"?>\r\n");
			xml.e("<!DOCTYPE paymentService PUBLIC \"-//Bibit//DTD Bibit PaymentService v1//EN\" \r\n\"http://dtd.bibit.com/paymentService_v1.dtd\">\r\n");
			xml.e("<paymentService version=\"1.4\"");
			xml.e(" merchantCode=\"");
			// merchantCode comes from Gv() when dt of it is positive, and from
			// base.GetAuthorisationCode() otherwise.
			xml.e((this.dt(this.Gv()) > 0)?this.Gv():base.GetAuthorisationCode());
			xml.e("\">\r\n");
			if (!((this.bo() != 1) && (this.bo() != 0))) {
				xml.e("<submit>\r\n");
				xml.e("<order");
				xml.e(" orderCode=\"");
				xml.e(this.GetAuthorisationCode());
				xml.e("\"");
				// A new order requires a TerminalId. If dt of it is zero, EngineException 511 is
				// raised before any further XML is written.
				if ((this.dt(base.GetTerminalId()) == 0)) throw new EngineException(511, "You must set the \"TerminalId\" Configuration Setting with the Installation Id provided to you by Worldpay.");
				xml.e(" installationId=\"");
				xml.e(base.GetTerminalId());
				xml.e("\"");
				xml.e(">\r\n");
				XmlFieldWriter.p(xml, "description", this.GetHashSecret());
				xml.e("\r\n");
				xml.e("<amount value=\"");
				xml.e(this.GetCurrencyExponent());
				xml.e("\" currencyCode=\"");
				// An empty currency code is written as USD and an empty exponent as 2. The same
				// defaults are repeated in the refund and capture amount below.
				xml.e((this.dt(base.GetCurrencyCode()) == 0)?"USD":base.GetCurrencyCode());
				xml.e("\" exponent=\"");
				xml.e((this.dt(base.GetCurrencyExponent()) == 0)?"2":base.GetCurrencyExponent());
				xml.e("\"/>\r\n");
				xml.e("<paymentDetails action=\"AUTHORISE\">\r\n");
				// The element that wraps the card details is named by the value of field 8. The
				// same value closes it after the address blocks, so the name must be the same in
				// both places.
				xml.e("<");
				xml.e(this.GetFieldValue(8));
				xml.e(">\r\n");
				if (!this.CardData.IsKeyedEntry()) {
					xml.e("\r\n<cardSwipe>\r\n");
					xml.e("  <track track=\"");
					// Swiped data writes track 1 when the entry data source is 0 and track 2 for
					// any other source. The raw track text then follows the track element.
					if (((CardEntry)this.CardData).GetEntryDataSource() == 0) xml.e("1"); else xml.e("2");
					xml.e("\"/>\r\n");
					xml.e(this.CardData.GetTrackData());
					xml.e("</cardSwipe>\r\n");
				} else {
					XmlFieldWriter.p(xml, "cardNumber", this.GetFieldValue(4));
					xml.e("\r\n<expiryDate>\r\n");
					xml.e("  <date month=\"");
					xml.e(this.GetFieldValue(2));
					xml.e("\" year=\"");
					xml.e(this.FormatExpirationDate(3));
					xml.e("\"/>\r\n");
					xml.e("</expiryDate>\r\n");
					XmlFieldWriter.p(xml, "cardHolderName", this.GetFieldValue(7));
					// startDate is written only when dt of both Gn() and Gs() is positive.
					if (!((this.dt(this.Gn()) <= 0) || !(this.dt(this.Gs()) > 0))) {
						xml.e("<startDate>\r\n");
						xml.e("  <date month=\"");
						xml.e(this.Gn());
						xml.e("\" year=\"");
						xml.e(this.Gs());
						xml.e("\"/>\r\n</startDate>\r\n");
					}
					XmlFieldWriter.p(xml, "issueNumber", this.GG());
					XmlFieldWriter.p(xml, "cvc", this.GetFieldValue(5));
				}
				xml.e("\r\n<cardAddress>\r\n");
				xml.e("  <address>\r\n    ");
				XmlFieldWriter.p(xml, this.GetFieldName(14), this.GetFieldValue(14));
				XmlFieldWriter.p(xml, this.GetFieldName(15), this.GetFieldValue(15));
				XmlFieldWriter.p(xml, this.GetFieldName(16), this.GetFieldValue(16));
				XmlFieldWriter.p(xml, this.GetFieldName(19), this.GetFieldValue(19));
				XmlFieldWriter.p(xml, this.GetFieldName(20), this.GetFieldValue(20));
				XmlFieldWriter.p(xml, this.GetFieldName(18), this.GetFieldValue(18));
				XmlFieldWriter.p(xml, this.GetFieldName(21), this.GetFieldValue(21));
				XmlFieldWriter.p(xml, this.GetFieldName(23), this.GetFieldValue(23));
				xml.e("\r\n  </address>\r\n");
				xml.e("</cardAddress>\r\n");
				shipping = new TextBuilder();
				XmlFieldWriter.p(shipping, this.GetFieldName(25), this.GetFieldValue(25));
				XmlFieldWriter.p(shipping, this.GetFieldName(26), this.GetFieldValue(26));
				XmlFieldWriter.p(shipping, this.GetFieldName(27), this.GetFieldValue(27));
				XmlFieldWriter.p(shipping, this.GetFieldName(30), this.GetFieldValue(30));
				XmlFieldWriter.p(shipping, this.GetFieldName(31), this.GetFieldValue(31));
				XmlFieldWriter.p(shipping, this.GetFieldName(29), this.GetFieldValue(29));
				XmlFieldWriter.p(shipping, this.GetFieldName(32), this.GetFieldValue(32));
				XmlFieldWriter.p(shipping, this.GetFieldName(34), this.GetFieldValue(34));
				// The shippingAddress block is written only if at least one shipping write left
				// text in the builder.
				if (!(shipping.Length() <= 0)) {
					xml.e("\r\n<shippingAddress>\r\n");
					xml.e("  <address>\r\n    ");
					xml.e(shipping.q());
					xml.e("\r\n  </address>\r\n");
					xml.e("</shippingAddress>\r\n");
				}
				xml.e("</");
				xml.e(this.GetFieldValue(8));
				xml.e(">\r\n");
				if ((this.dt(this.bG()) > 0)) {
					xml.e(this.bG());
				}
				xml.e("</paymentDetails>\r\n");
				if ((this.dt(this.GetFieldValue(22)) > 0)) {
					xml.e("<shopper>\r\n  ");
					XmlFieldWriter.p(xml, this.GetFieldName(22), this.GetFieldValue(22));
					xml.e("\r\n</shopper>\r\n");
				}
				xml.e("</order>\r\n</submit>\r\n");
			} else {
				xml.e("<modify>\r\n<orderModification ");
				xml.e(" orderCode=\"");
				xml.e(this.GetAuthorisationCode());
				xml.e("\">\r\n");
				// bo() 3 writes a refund and 2 writes a capture, each with the amount. 5 writes
				// cancel, and 6 writes authorise with GetGatewayCode(). Any other value, such as 4
				// or 7, writes orderModification with no child element.
				if (!((this.bo() != 3) && (this.bo() != 2))) {
					xml.e((this.bo() == 3)?"<refund>\r\n":"<capture>\r\n");
					xml.e("<amount value=\"");
					xml.e(this.GetCurrencyExponent());
					xml.e("\" currencyCode=\"");
					xml.e((this.dt(base.GetCurrencyCode()) == 0)?"USD":base.GetCurrencyCode());
					xml.e("\" exponent=\"");
					xml.e((this.dt(base.GetCurrencyExponent()) == 0)?"2":base.GetCurrencyExponent());
					xml.e("\"/>\r\n");
					xml.e((this.bo() == 3)?"</refund>\r\n":"</capture>\r\n");
				} else {
					if ((this.bo() == 5)) {
						xml.e("<cancel/>\r\n");
					} else {
						if ((this.bo() == 6)) {
							xml.e("<authorise authorisationCode=\"");
							xml.e(this.GetGatewayCode());
							xml.e("\"/>\r\n");
						}
					}
				}
				xml.e("</orderModification>\r\n</modify>\r\n");
			}
			xml.e("</paymentService>\r\n");
			this.hG(xml.GetBytes());
			this.hn("text/xml");
			this.hq(base.GetAuthorisationCode());
			this.hA(base.GetCardType());
			this.SendWithRetry();
			reply = new XmlDocument(null, new object());
			reply.SetBuildDom(true);
			reply.de(this.gatewayResponse.hW());
			// For bo() 0 or 1, an orderStatus error sets fields 9 and 10 from its code attribute
			// and text, and the reply is then passed on. For 2, 3, 5 and 6, a first child under ok
			// sets field 0 to "ok" and field 6 from its orderCode.
			switch (this.bo()) {
				case 0:
				case 1:
					if (reply.HasPath("/paymentService/reply/orderStatus/error")) {
						reply.SelectPath("/paymentService/reply/orderStatus/error");
						this.OnFieldParsed(9, reply.df("code"));
						this.OnFieldParsed(10, reply.GetText());
					}
					this.SendSlashDelimitedRequest(this.gatewayResponse.hW());
					break;
				case 2:
				case 3:
				case 5:
				case 6:
					if (reply.HasPath("/paymentService/reply/ok/[1]")) {
						reply.SelectPath("/paymentService/reply/ok/[1]");
						this.OnFieldParsed(0, "ok");
						this.OnFieldParsed(6, reply.df("orderCode"));
					}
					break;
			}
			this.UpdateResponseStatus();
			return result;
		}

		/// <summary>
		/// Merges the level one fields, submits, and passes on only the text before the first
		/// newline of the reply. For example, "A,B\nC" becomes "A,B". A reply with no newline is
		/// passed unchanged.
		/// </summary>
		protected internal int SubmitLineRequest () {
			int result = 0;
			this.MergeLevelOneFields(false);
			this.SubmitTransaction();
			TextBuilder response = new TextBuilder();
			response.Set(this.gatewayResponse.hW());
			int position = response.IndexOf("\n");
			if (!(position < 0)) response.Crop(0, position);
			this.SendLevelThreeRequest(response.q());
			return result;
		}


	}

	/// <summary>
	/// Holds one session list and four record buffers for a processing run. All five are created
	/// when the object is built, and the constructor then calls Reset.
	/// </summary>
	internal sealed class ProcessingState {


		public BundleList Session = new BundleList();

		public RecordBuffer Header = new RecordBuffer();

		public RecordBuffer Body = new RecordBuffer();

		public RecordBuffer Footer = new RecordBuffer();

		public RecordBuffer Status = new RecordBuffer();

		internal ProcessingState () {
			this.Reset();
		}

		/// <summary>
		/// Reset replaces Session with a new BundleList and clears it. It calls GetLength on each
		/// record buffer without replacing any of them, and always returns 0.
		/// </summary>
		internal int Reset () {
			this.Session = new BundleList();
			this.Session.Clear();
			Header.GetLength();
			Body.GetLength();
			Footer.GetLength();
			Status.GetLength();
			return 0;
		}


	}

}
