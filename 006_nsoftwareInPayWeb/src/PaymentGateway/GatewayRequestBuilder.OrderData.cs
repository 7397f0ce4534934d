/*
 * Builds outgoing gateway requests in several wire formats and sends them: slash-path name/value
 * fields, a trans_catalog XML document, an Orbital-style XML Request with a MIME-like header
 * block, an NVP body joined with "&", a framed field block, and a URL-encoded post ending in
 * "endofdata&". Most methods follow the same path. They prepare shared state
 * (requestKeys/requestValues, ItemsXml, CommandBuffer, lineItems, taxInfo), merge the level-one
 * and level-two fields, write the body through valueWriter or the pair list read by dX()/dj(i),
 * and pass the bytes to hG. They then call SendWithRetry or SubmitTransaction and hand
 * gatewayResponse.hW() to SendLevelThreeRequest or SendSlashDelimitedRequest. ParseHtmlResponse
 * instead scrapes HTML returned after SubmitTransaction, and each method here returns 0 whatever
 * path it takes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PaymentGateway
{
	internal partial class GatewayRequestBuilder : GatewayConfigurator
	{
		/// <summary>
		/// Adds a "/Version:" suffix when the dt() text lacks one, runs the bo()-specific profile
		/// preparation, and merges the level-one fields. It then appends card_issue_number and
		/// card_start_date, submits, and passes the response text on to SendLevelThreeRequest
		/// followed by gatewayResponse.CopyTo.
		/// </summary>
		protected internal int AddCardIssueFields()
		{
			int ret = 0;

			// Searches a lower-cased copy so "Version:", "VERSION:" and "version:" all count as
			// present, which keeps the suffix from being added twice.
			TextBuilder tbuf = new TextBuilder();
			tbuf.Set(this.dt());
			tbuf.ToLower();

			if (tbuf.IndexOf("version:") < 0)
			{
				// Rebuilds from dt() rather than from the lower-cased copy, so the text handed to
				// hC keeps its original casing.
				tbuf.Set(this.dt());
				tbuf.e("/Version:");
				tbuf.e(this.sq());
				this.hC(tbuf.q());
			}

			// check Profile fields
			if (this.bo() == 3)
			{
				CardData.GetExpirationMonth();
			}
			else if (this.bo() == 5)
			{
				this.FindCurrencyCode("");
			}

			// save request
			this.MergeLevelOneFields(false);

			// process issue number and check date at the end
			if (this.dt(this.GG()) > 0)
			{
				this.t("card_issue_number", this.GG());
			}

			// The start date is sent only when both parts pass the dt check; AddCardIssueAndStart
			// accepts either part alone. For example, parts "03" and "21" become card_start_date
			// "0321".
			if (this.dt(this.Gn()) > 0 && this.dt(this.Gs()) > 0)
			{
				TextBuilder buf = new TextBuilder();
				buf.X();
				buf.Set(this.Gn());
				buf.e(this.Gs());
				this.t("card_start_date", buf.q());
			}

			// process billing and shipping info
			this.SubmitTransaction();
			// SubmitTransaction must run first, because gatewayResponse.hW() is only read after it
			// returns.
			this.SendLevelThreeRequest(gatewayResponse.hW());
			gatewayResponse.CopyTo();


			return ret;
		}

		/// <summary>
		/// Merges the level-one and level-two fields, then flattens the parsed ItemsXml products
		/// into numbered fields and appends unnumbered special fields before submitting. For bo()
		/// values 3 and 5, the address and shipping info are reset first.
		/// </summary>
		protected internal int SendLineItems()
		{
			int ret = 0;

			// input merchant profile fields
			if (this.bo() == 3 || this.bo() == 5)
			{
				CardData.GetExpirationMonth();
				AddressInfo.Reset();
				ShippingInfo.Reset();
			}

			// save request
			this.MergeLevelOneFields(false);

			// save products
			this.MergeLevelTwoFields(false);

			// process products
			if (this.ItemsXml.Length() > 0)
			{
				TextBuilder nprod = new TextBuilder();
				lineItems.ParseXml(this.ItemsXml.q());
				// The outer loop runs over each product i and the inner loop over each level-3
				// field j up to base.Cache.Count(). Values for which dt returns 0 are skipped. The
				// name gets a 1-based suffix, so field "qty" of the first product is sent as
				// "qty1" and of the second as "qty2".
				for (int i = 0; i < lineItems.ItemCount(); i++)
				{
					for (int j = 0; j < base.Cache.Count(); j++)
					{
						if (this.dt(this.GetLevel3FieldValue(i, j)) > 0)
						{
							// Add products as part of the order info array.
							nprod.Set(this.GetLevel3FieldName(j));
							nprod.AppendNumber(i + 1);
							this.t(nprod.q(), this.GetLevel3FieldValue(i, j));
						}
					}
				}
				// Special fields are written once, without an index, after every product has been
				// written.
				for (int i = 0; i < lineItems.SpecialFieldCount(); i++)
				{
					// Add any additional order info (not included for every product.)
					this.t(lineItems.GetSpecialFieldName(i), lineItems.GetSpecialFieldValue(i));
				}
			}
			// process extra elements
			this.SubmitTransaction();
			this.SendLevelThreeRequest(gatewayResponse.hW());
			gatewayResponse.CopyTo();

			return ret;
		}

		/// <summary>
		/// Builds an XML document of interface_driver/trans_catalog/transaction/inputs. For bo()
		/// values 2, 3 and 5, only identifying fields are written. Otherwise the method writes the
		/// whole field buffer, card-present data and an optional purchasecardlevel2 block. All
		/// branches then append every request key/value pair, close the document, send with retry,
		/// and pass the response to SendSlashDelimitedRequest.
		/// </summary>
		protected internal int BuildTransCatalogXml()
		{
			int ret = 0;

			// load profile provisioning if applicable

			if (this.bo() == 3) {
                AddressInfo.Reset();
                ShippingInfo.Reset();
			}

			// start document

			TextBuilder ox = new TextBuilder();

			ox.e("<?xml version=\"1.0\"?>");
			ox.e("<interface_driver>");
			ox.e("<trans_catalog>");
			ox.e("<transaction name=\"creditcard\">");
			ox.e("<inputs>");

			if (this.bo() == 2 || this.bo() == 3 || this.bo() == 5)
			{
				valueWriter.p(ox, this.GetFieldName(35), this.GetFieldValue(35)); // step_id
				valueWriter.p(ox, this.GetFieldName(0), this.GetFieldValue(0)); // merchant_id
				valueWriter.p(ox, this.GetFieldName(1), this.GetFieldValue(1)); // user_name
				valueWriter.p(ox, this.GetFieldName(36), this.GetFieldValue(36)); // request_guid
				valueWriter.p(ox, this.GetFieldName(42), this.GetFieldValue(42)); // orderid

				if (this.bo() == 3 || this.bo() == 5)
				{
					valueWriter.p(ox, this.GetFieldName(40), this.GetFieldValue(40)); // merchant_transaction_id
				}
			}
			else
			{
				for (int i = 0; i < Buffer.Count(); i++)
				{
					// Field index 13 is never written in the full-buffer branch.
					if (i == 13) continue;
					// When np() is non-empty and bo() is 0 or 4, slot 35 is replaced by three
					// elements. The slot's own name carries "13" for bo() 4 or "8" for bo() 0,
					// followed by userprofileid from np() and last4digits from nR().
					if (i == 35 && this.dt(this.np()) > 0 && (this.bo() == 0 || this.bo() == 4))
					{
						valueWriter.X(ox, this.GetFieldName(i), this.bo() == 4 ? "13" : "8", false);
						valueWriter.X(ox, "userprofileid", this.np(), false);
						valueWriter.X(ox, "last4digits", this.nR(), false);
					}
					else if (this.e(this.GetFieldName(i),"FILLER") != 0)
					{
						// Names for which e(name, "FILLER") returns 0 are left out; every other
						// buffer field is written with its value.
						valueWriter.X(ox, this.GetFieldName(i), this.GetFieldValue(i), false);
					}
				}
				if (IsCardPresent)
				{
					if (CardData.IsSwipedEntry() || CardData.IsChipEntry())
					{
						TextBuilder cdata = new TextBuilder();
						// The track data is URL-encoded first. HasTrackData then chooses between
						// encryptedswipedata plus encryptedreadertype and a plain swipedata
						// element.
						cdata.AppendUrlEncoded(CardData.GetTrackData());
                        if (CardData.HasTrackData())
                        {
                            valueWriter.p(ox, "encryptedswipedata", cdata.q());
                            valueWriter.j(ox, "encryptedreadertype", this.nj());
                        }
                        else
                        {
                            valueWriter.p(ox, "swipedata", cdata.q());
                        }
					}
                    // cardpresent is written for every card-present request; cardpresentreader is
                    // omitted only when the entry data source is 4.
                    valueWriter.p(ox,"cardpresent","1");
					if (! (((CardEntry)CardData).GetEntryDataSource() == 4))
					{
						valueWriter.p(ox,"cardpresentreader","1");
					}
					// customerid is the concatenation of GX() and GA() and is written when either
					// part passes the dt check.
					if (this.dt(this.GX()) > 0 || this.dt(this.GA()) > 0)
					{
						TextBuilder cbuf = new TextBuilder();
						cbuf.Set(this.GX());
						cbuf.e(this.GA());
						valueWriter.p(ox,"customerid",cbuf.q());
					}
				}

				// taxInfo is parsed from GetCardType() just before the three level-2 elements are
				// written inside purchasecardlevel2, and only for bo() 0 or 1.
				if (this.dt(this.GetCardType()) > 0 && (this.bo() == 1 || this.bo() == 0))
				{
					taxInfo.ParseXml(this.GetCardType());
					ox.e("<purchasecardlevel2>");
					valueWriter.p(ox, this.GetLevel2FieldName(0), this.GetLevel2FieldValue(0)); // purchase_card_tax_amount
					valueWriter.p(ox, this.GetLevel2FieldName(1), this.GetLevel2FieldValue(1)); // ctrlreport
					valueWriter.p(ox, this.GetLevel2FieldName(2), this.GetLevel2FieldValue(2)); // fraudtype
					ox.e("</purchasecardlevel2>");
				}
			}

			// This loop sits outside the branches, so request key/value pairs follow the built-in
			// fields for every bo() value.
			for (int i = 0; i < base.GetFieldCount(); i++)
			{
				valueWriter.p(ox, ((PaymentGatewayBase)(this)).GetRequestKey(i), this.GetRequestValue(i));
			}


			ox.e("</inputs>");
			ox.e("</transaction>");
			ox.e("</trans_catalog>");
			ox.e("</interface_driver>");

			// The closing tags are appended before GetBytes, so the bytes passed to hG hold the
			// complete document.
			this.hG(ox.GetBytes());

			this.SendWithRetry();
			this.SendSlashDelimitedRequest(gatewayResponse.hW());

			return ret;
		}

		/// <summary>
		/// Builds an Orbital Request element: MarkForCapture for bo() 2, Reversal for bo() 5, a
		/// reduced NewOrder for bo() 3, and a full NewOrder otherwise. The method then sets a CRLF
		/// header block and the "application/PTI60" content type before sending. Afterwards it
		/// stores the TxRefIdx response value and, for reversals, copies the error fields and sets
		/// the success flag.
		/// </summary>
		protected internal int BuildOrbitalXml()
		{
			const string cHeaderLine = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";

			int ret = 0;

			TextBuilder ox = new TextBuilder();

			// An empty terminal id is replaced with "001" before any branch writes TerminalID.
			if (this.dt(base.GetTerminalId()) == 0) this.FindTerminalId("001");

			ox.e(cHeaderLine);
			ox.e("<Request>");

			if (this.bo() == 2)
			{
				ox.e("<MarkForCapture>");
				valueWriter.X(ox, "OrbitalConnectionUsername", this.connectionUsername.q(), false);
				valueWriter.X(ox, "OrbitalConnectionPassword", this.avsResult.q(), false);
				valueWriter.X(ox, this.GetFieldName(40), this.GetFieldValue(40), true); // merchant_tx_id
				valueWriter.X(ox, this.GetFieldName(36), this.GetFieldValue(36), false); // guid
				this.AddPurchaseCardLevel2(ox);
				valueWriter.X(ox, this.GetFieldName(1), this.GetFieldValue(1), true);
				valueWriter.X(ox, this.GetFieldName(0), this.GetFieldValue(0), true);
				valueWriter.X(ox, "TerminalID", base.GetTerminalId(), true);
				valueWriter.X(ox, this.GetFieldName(42), this.GetFieldValue(42), true);
				this.AddPc3LineItems(ox);
				ox.e("</MarkForCapture>");
			}
			else if (this.bo() == 5)
			{
				ox.e("<Reversal>");
				valueWriter.X(ox, "OrbitalConnectionUsername", this.connectionUsername.q(), false);
				valueWriter.X(ox, "OrbitalConnectionPassword", this.avsResult.q(), false);
				valueWriter.X(ox, this.GetFieldName(42), this.GetFieldValue(42), true);
				valueWriter.X(ox, "TxRefIdx", this.sf(), false);
				valueWriter.X(ox, "AdjustedAmt", this.st(), false);
				valueWriter.X(ox, this.GetFieldName(40), this.GetFieldValue(40), false);
				valueWriter.X(ox, this.GetFieldName(1), this.GetFieldValue(1), true);
				valueWriter.X(ox, this.GetFieldName(0), this.GetFieldValue(0), true);
				valueWriter.X(ox, "TerminalID", base.GetTerminalId(), true);
				valueWriter.X(ox, "OnlineReversalInd", this.sA() ? "Y" : "", false);
				ox.e("</Reversal>");
			}
			else if (this.bo() == 3)
			{
				ox.e("<NewOrder>");
				valueWriter.X(ox, "OrbitalConnectionUsername", this.connectionUsername.q(), false);
				valueWriter.X(ox, "OrbitalConnectionPassword", this.avsResult.q(), false);
				valueWriter.p(ox, "IndustryType", base.FindRequestValue("IndustryType"));
				valueWriter.p(ox, this.GetFieldName(35), this.GetFieldValue(35));
				valueWriter.X(ox, this.GetFieldName(1), this.GetFieldValue(1), true);
				valueWriter.X(ox, this.GetFieldName(0), this.GetFieldValue(0), true);
				valueWriter.X(ox, "TerminalID", base.GetTerminalId(), true);
				// The bo() 3 order writes fields 4 and 2 with empty values, so their elements are
				// present but carry no card number or expiration.
				valueWriter.X(ox, this.GetFieldName(4), "", true);
				valueWriter.X(ox, this.GetFieldName(2), "", true);
				valueWriter.X(ox, "CurrencyCode", base.GetCurrencyCode(), true);
				valueWriter.X(ox, "CurrencyExponent", base.GetCurrencyExponent(), true);
				valueWriter.X(ox, "CustomerProfileFromOrderInd", this.su(), true);
				valueWriter.p(ox, this.GetFieldName(13), this.GetFieldValue(13)); // order_default_description
				valueWriter.p(ox, "CustomerProfileOrderOverrideInd", this.sv()); // profile_order_override_ind
				valueWriter.X(ox, this.GetFieldName(40), this.GetFieldValue(40), true);
				valueWriter.X(ox, this.GetFieldName(36), this.GetFieldValue(36), true);
				valueWriter.p(ox, this.GetFieldName(39), this.GetFieldValue(39)); // gateway_source
				this.AddPurchaseCardLevel2(ox);
				valueWriter.X(ox, this.GetFieldName(42), this.GetFieldValue(42), true); // orderid
				this.AddPc3LineItems(ox);
				if (CardData.hv() == 1 || CardData.hv() == 7 || CardData.hv() == 2 || CardData.hv() == 3 || CardData.hv() == 4)
				{
					valueWriter.p(ox, this.GetFieldName(43), this.GetFieldValue(43)); // amex merchant number
				}
				ox.e("</NewOrder>");
			}
			else
			{
				ox.e("<NewOrder>");
				valueWriter.X(ox, "OrbitalConnectionUsername", this.connectionUsername.q(), false);
				valueWriter.X(ox, "OrbitalConnectionPassword", this.avsResult.q(), false);
				valueWriter.p(ox, "IndustryType", base.FindRequestValue("IndustryType"));
				valueWriter.p(ox, this.GetFieldName(35), this.GetFieldValue(35)); // step_id
				valueWriter.X(ox, this.GetFieldName(1), this.GetFieldValue(1), true);
				valueWriter.X(ox, this.GetFieldName(0), this.GetFieldValue(0), true);
				valueWriter.X(ox, "TerminalID", base.GetTerminalId(), true);
				valueWriter.p(ox, this.GetFieldName(4), this.GetFieldValue(4)); // cardnumber
				// The expiration element is written empty when the formatted date fails the dt
				// check, omitted when it equals "0100", and written with its value otherwise.
				if (this.dt(this.FormatExpirationDate(2)) == 0)
				{
					valueWriter.p(ox, this.GetFieldName(2), "");
				}
				else if (this.e(this.FormatExpirationDate(2), "0100") != 0)
				{ 
					// NOTE: per Orbital DTD cannot send exp "0100" (leave out element if that is the desired value)
					valueWriter.p(ox, this.GetFieldName(2), this.FormatExpirationDate(2)); // exp_month
				}
				valueWriter.p(ox, "CurrencyCode", base.GetCurrencyCode());
				valueWriter.p(ox, "CurrencyExponent", base.GetCurrencyExponent());
				// cpc_ind is written only when hv() is 1 or 4.
				if (CardData.hv() == 1 || CardData.hv() == 4) // Visa
				{
					valueWriter.p(ox, this.GetFieldName(6), this.GetFieldValue(6)); // cpc_ind
				}
				valueWriter.p(ox, this.GetFieldName(5), this.GetFieldValue(5)); // cvv2
				valueWriter.p(ox, this.GetFieldName(20), this.GetFieldValue(20)); // phone
				valueWriter.p(ox, this.GetFieldName(16), this.GetFieldValue(16));
				valueWriter.p(ox, this.GetFieldName(17), this.GetFieldValue(17));
				valueWriter.p(ox, this.GetFieldName(18), this.GetFieldValue(18));
				valueWriter.p(ox, this.GetFieldName(19), this.GetFieldValue(19));
				valueWriter.p(ox, this.GetFieldName(23), this.GetFieldValue(23)); // fee_amount
				valueWriter.p(ox, this.GetFieldName(7), this.GetFieldValue(7)); // email_address
				valueWriter.p(ox, this.GetFieldName(21), this.GetFieldValue(21)); // countrycode
				valueWriter.p(ox, this.GetFieldName(31), this.GetFieldValue(31)); // ship_to_name
				valueWriter.p(ox, this.GetFieldName(27), this.GetFieldValue(27)); // ship_to_addr
				valueWriter.p(ox, this.GetFieldName(28), this.GetFieldValue(28)); // ship_to_city
				valueWriter.p(ox, this.GetFieldName(29), this.GetFieldValue(29)); // ship_to_state
				valueWriter.p(ox, this.GetFieldName(30), this.GetFieldValue(30)); // ship_to_zip
				valueWriter.p(ox, this.GetFieldName(34), this.GetFieldValue(34)); // ship_to_country
				valueWriter.p(ox, this.GetFieldName(25), this.GetFieldValue(25));
				valueWriter.p(ox, this.GetFieldName(32), this.GetFieldValue(32));
				valueWriter.p(ox, "CustomerProfileFromOrderInd", this.su()); // customer_profile_from_order_ind
				valueWriter.p(ox, this.GetFieldName(13), this.GetFieldValue(13)); // order_default_description
				valueWriter.p(ox, "CustomerProfileOrderOverrideInd", this.sv()); // profile_order_override_ind
				valueWriter.p(ox, this.GetFieldName(47), this.GetFieldValue(47)); // ignore_ax_address_error_ind
				// Field 45 is written as its own element when hv() is not 2, and as "AAV" when
				// hv() is 2, so exactly one of the two appears.
				if (CardData.hv() != 2) // Amex
				{
					valueWriter.p(ox, this.GetFieldName(45), this.GetFieldValue(45)); // sequence_number
				}
				valueWriter.p(ox, this.GetFieldName(46), this.GetFieldValue(46)); // aci_ind
				valueWriter.p(ox, this.GetFieldName(41), this.GetFieldValue(41)); // ebt_purchase_type
				valueWriter.X(ox, this.GetFieldName(40), this.GetFieldValue(40), true); // merchant_tx_id
				valueWriter.p(ox, this.GetFieldName(36), this.GetFieldValue(36)); // guid
				valueWriter.p(ox, this.GetFieldName(39), this.GetFieldValue(39)); // gateway_source
				this.AddPurchaseCardLevel2(ox);
				if (CardData.hv() == 2) // Amex
				{
					valueWriter.p(ox, "AAV", this.GetFieldValue(45));
				}
				this.AddPc3LineItems(ox);
				// Field 43 is written only when hv() is 1, 2, 3, 4 or 7.
				if (CardData.hv() == 1 || CardData.hv() == 7 || CardData.hv() == 2 || CardData.hv() == 3 || CardData.hv() == 4)
				{
					valueWriter.p(ox, this.GetFieldName(43), this.GetFieldValue(43)); // amex merchant number
				}
				ox.e("</NewOrder>");
			}

			ox.e("</Request>");


			// Format as email message body.
			TextBuilder msg = new TextBuilder();

			// Each header line ends with CRLF except the final Interface-Version line, which is
			// passed to hf without a terminator.
			msg.e("Content-Transfer-Encoding: text\r\n");
			msg.e("MIME-Version: 1.0\r\n");
			msg.e("Request-Number: 1\r\n");
			msg.e("Document-Type: Request\r\n");

			// Trace-Number and Merchant-ID are added together, and only when field 38 passes the
			// dt check.
			if (this.dt(this.GetFieldValue(38)) > 0)
			{
				msg.e("Trace-Number: ");
				msg.e(this.GetFieldValue(38));
				msg.e("\r\n");
				msg.e("Merchant-ID: ");
				msg.e(this.GetFieldValue(0));
				msg.e("\r\n");
			}

			msg.e("Interface-Version: IBiz E-Payment Integrator V6");
			this.hf(msg.q());
			this.hn("application/PTI60");

			this.hG(ox.GetBytes());

			// When SendWithRetry throws EngineException, the response is still passed to
			// SendSlashDelimitedRequest before the exception is thrown again, so any returned text
			// is processed first.
			try
			{
				this.SendWithRetry();
			}
			catch (EngineException xError)
			{
				this.SendSlashDelimitedRequest(gatewayResponse.hW());
				throw xError;
			}
			
			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			// Runs for every bo() value, not only reversals; it reads the first Response child's
			// TxRefIdx.
			this.sy(this.TryGetResponseValue("/Response/[1]/TxRefIdx")); // for reversals

			if (this.bo() == 5) // for reversals
			{
				// For bo() 5, hy() is copied into hp and hR() into Gh. SetFlag(true) is called
				// only when e(ht(), "0") returns 0.
				gatewayResponse.hp(gatewayResponse.hy()); // error_code
				gatewayResponse.Gh(gatewayResponse.hR()); // error_desc

				if (this.e(gatewayResponse.ht(), "0") == 0) gatewayResponse.SetFlag(true);
			}

			return ret;
		}

		/// <summary>
		/// Writes two level-2 elements only when CommandBuffer is non-empty. The value for level-2
		/// name 2 comes from taxInfo.hv(): 1 gives "2", 2 gives "1", and 0 or any other value gives
		/// "0". For example, hv() returning 2 writes "1", followed by level-2 field 1.
		/// </summary>
		protected internal int AddPurchaseCardLevel2(TextBuilder K)
		{
			int ret = 0;

			if (this.CommandBuffer.Length() > 0)
			{
				taxInfo.ParseXml(this.GetCardType());
				TextBuilder fl = new TextBuilder();
				switch (taxInfo.hv())
				{
					case 1: // Level 2
						fl.Set("2");
						break;
					case 2: // Level 3
						fl.Set("1");
						break;
					case 0: // None
					default: // None
						fl.Set("0");
						break;
				}
				valueWriter.p(K, this.GetLevel2FieldName(2), fl.q());
				valueWriter.p(K, this.GetLevel2FieldName(1), this.GetLevel2FieldValue(1));
			}
			return ret;
		}

		/// <summary>
		/// Has two independent parts. When CommandBuffer is non-empty, it writes level-2 fields 0
		/// and 4, every taxInfo name/value pair up to hy(), and then level-2 fields 6 and 5. When
		/// ItemsXml is non-empty, it writes order-level special fields (index -1) and, if there are
		/// items, PC3LineItemCount plus a PC3LineItemArray.
		/// </summary>
		protected internal int AddPc3LineItems(TextBuilder K)
		{
			int ret = 0;

			if (this.CommandBuffer.Length() > 0)
			{
				taxInfo.ParseXml(this.GetCardType());
				valueWriter.p(K, this.GetLevel2FieldName(0), this.GetLevel2FieldValue(0));
				valueWriter.p(K, this.GetLevel2FieldName(4), this.GetLevel2FieldValue(4));
				for (int i = 0; i < taxInfo.hy(); i++)
				{
					valueWriter.p(K, taxInfo.he(i), taxInfo.hW(i));
				}
				valueWriter.p(K, this.GetLevel2FieldName(6), this.GetLevel2FieldValue(6));
				valueWriter.p(K, this.GetLevel2FieldName(5), this.GetLevel2FieldValue(5));
			}

			if (this.ItemsXml.Length() > 0)
			{
				lineItems.ParseXml(this.GetFieldCount());
				CsvBuilder names = new CsvBuilder();
				CsvBuilder values = new CsvBuilder();
				lineItems.CollectSpecialFields(-1, names, values);
				for (int i = 0; i < names.Count(); i++)
				{
					valueWriter.p(K, names.Get(i), values.Get(i));
				}
				if (lineItems.ItemCount() > 0)
				{
					TextBuilder nbuf = new TextBuilder();
					// The count is written as text. Two items produce PC3LineItemCount "2" and
					// PC3DtlIndex values "1" and "2".
					nbuf.AppendNumber(lineItems.ItemCount());
					valueWriter.p(K, "PC3LineItemCount", nbuf.q());

					K.e("<PC3LineItemArray>");
					for (int i = 0; i < lineItems.ItemCount(); i++)
					{
						K.e("<PC3LineItem>");

						nbuf.X();
						nbuf.AppendNumber(i + 1);
						valueWriter.p(K, "PC3DtlIndex", nbuf.q());

						// The level-3 fields are written in this fixed index order (3, 6, 0, 4,
						// 11, 12, 9, 7, 1, 5, 10, 13), then the item's special fields, then field
						// 8 last.
						valueWriter.p(K, this.GetLevel3FieldName(3), this.GetLevel3FieldValue(i, 3));
						valueWriter.p(K, this.GetLevel3FieldName(6), this.GetLevel3FieldValue(i, 6));
						valueWriter.p(K, this.GetLevel3FieldName(0), this.GetLevel3FieldValue(i, 0));
						valueWriter.p(K, this.GetLevel3FieldName(4), this.GetLevel3FieldValue(i, 4));
						valueWriter.p(K, this.GetLevel3FieldName(11), this.GetLevel3FieldValue(i, 11));
						valueWriter.p(K, this.GetLevel3FieldName(12), this.GetLevel3FieldValue(i, 12));
						valueWriter.p(K, this.GetLevel3FieldName(9), this.GetLevel3FieldValue(i, 9));
						valueWriter.p(K, this.GetLevel3FieldName(7), this.GetLevel3FieldValue(i, 7));
						valueWriter.p(K, this.GetLevel3FieldName(1), this.GetLevel3FieldValue(i, 1));
						valueWriter.p(K, this.GetLevel3FieldName(5), this.GetLevel3FieldValue(i, 5));
						valueWriter.p(K, this.GetLevel3FieldName(10), this.GetLevel3FieldValue(i, 10));
						valueWriter.p(K, this.GetLevel3FieldName(13), this.GetLevel3FieldValue(i, 13));

						// The same names/values builders are reused for each item's special fields
						// after the order-level call with -1.
						lineItems.CollectSpecialFields(i, names, values);
						for (int j = 0; j < names.Count(); j++)
						{
							valueWriter.p(K, names.Get(j), values.Get(j));
						}

						// Field 8's element is always written, but it carries the item value only
						// when e(base.GetCardType(), "000001") returns 0; otherwise its value is
						// empty.
						valueWriter.p(K, this.GetLevel3FieldName(8), (this.e(base.GetCardType(), "000001") == 0 ? this.GetLevel3FieldValue(i, 8) : ""));
						K.e("</PC3LineItem>");
					}
					K.e("</PC3LineItemArray>");
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Sets the amount fields for the current bo(): RefundAmount for 3, SettleAmount for 2, or
		/// sp/Gu defaults when no error or mirror text exists. It then merges the fixed fields and
		/// builds an operation path on the GetNameOnCard value. After submitting, it runs the
		/// response through valueWriter.Gn before SendLevelThreeRequest and UpdateResponseStatus.
		/// </summary>
		protected internal int ProcessSettlement()
		{
			int ret = 0;

			if (this.bo() == 3)
			{
				this.t("RefundAmount", this.GetCurrencyExponent());
				this.FindCurrencyCode("");
				this.sp("");
				this.Gu("");
			}
			else if (this.bo() == 2)
			{
				this.t("SettleAmount", this.GetCurrencyExponent());
				this.FindCurrencyCode("");
				this.sp("");
				this.Gu("");
			}
			else if (this.ErrorMessages.Length() == 0 && this.MirrorBuffer.Length() == 0)
			{
				this.sp(this.GetCurrencyExponent());
				this.Gu("0.00");
			}

			this.MergeLevelOneFields(false);

			this.t("SettleMerchantCode", this.sW());
			this.t("ConvenienceFee", this.Gq());
            this.t("MerchantAmount", this.se());

            TextBuilder nbuff = new TextBuilder();
            nbuff.Set(base.GetNameOnCard());
            // A value ending in ".com" first gets "/" appended. Then, for bo() 0,
            // "ProcessTransactionCreditCard" is added after the slash. bo() values with no case,
            // such as 4, leave the path unchanged.
            if (nbuff.EndsWith(".com")) nbuff.e("/");
            if (nbuff.EndsWith("/"))
            {
				switch (this.bo())
				{
					case 1: // AuthOnly
						nbuff.e("ProcessTransactionCreditCardAuthorization");
						break;
					case 0: // Regular
						nbuff.e("ProcessTransactionCreditCard");
						break;
					case 2: // Settle
						nbuff.e("ProcessTransactionCreditCardSettle");
						break;
					case 3:
					case 5: // Refund/Reverse
						nbuff.e("ProcessTransactionReversal");
						break;
				}
            }
            TextBuilder rbuf = new TextBuilder();

            // The extended value is written back through FindNameOnCard before SubmitTransaction
            // runs.
            base.FindNameOnCard(nbuff.q());

            // action perform
            this.SubmitTransaction();

            rbuf.Set(gatewayResponse.hW());

            // The response is copied into rbuf and passed through valueWriter.Gn before being
            // handed on.
            valueWriter.Gn(rbuf);

            this.SendLevelThreeRequest(rbuf.q());

            this.UpdateResponseStatus();

            return ret;
		}

		/// <summary>
		/// Submits, then scrapes the HTML reply. If the "Fields from the user request" marker is
		/// present, the form fields after it are mapped to response indexes by name. Otherwise an
		/// "Error:" fragment, or the order-information table, is read into response fields 1 and
		/// 10. UpdateResponseStatus runs only on the marker path.
		/// </summary>
		protected internal int ParseHtmlResponse()
		{
			int ret = 0;

			this.hy(1);

			// merchant profile values for refunds and settles.
			this.MergeLevelOneFields(false);

			// save products (not important for refund/settle).
			this.MergeLevelTwoFields(false);

			// action perform
			this.SubmitTransaction();

			HtmlFormWriter form = new HtmlFormWriter(zg);
			form.SetBuildDom(false);

			TextBuilder resp = new TextBuilder();
			resp.Set(gatewayResponse.hW());

			int p = resp.IndexOf("<!-- Fields from the user request -->");
			if (p == -1)
			{
				TextBuilder outer = new TextBuilder();
				// The error text runs from "Error:" up to the next "<br>", or "</li>" if there is
				// none. For "Error:" at 100 and "<br>" at 130, the 30 characters starting at
				// "Error:" go to fields 1 and 10, and the method returns.
				int lip = resp.IndexOf("Error:");
				if (lip >= 0)
				{
					int p2 = resp.IndexOf("<br>", lip);
					if (p2 == -1)
					{
						p2 = resp.IndexOf("</li>", lip);
					}
					if (p2 > 0)
					{
						outer.Set(resp.SliceFrom(lip));
						outer.Truncate(p2 - lip);
						outer.Trim();
						this.OnFieldParsed(1, outer.q());
						this.OnFieldParsed(10, outer.q());
						return 0;
					}
				}
				// Each search starts from the previous hit and runs only if every earlier step
				// found its target; the ++ steps past the ">" so the slice starts at the cell
				// text.
				int ti = resp.IndexOf("<table id=\"order-information\"");
				if (ti >= 0) ti = resp.IndexOf("<tr>", ti);
				if (ti >= 0) ti = resp.IndexOf("<th", ti);
				if (ti >= 0) ti = resp.IndexOf(">", ti);
				if (ti >= 0) ti++;
				if (ti >= 0)
				{
					int tj = resp.IndexOf("</th>", ti);
					if (tj > 0)
					{
						outer.Set(resp.SliceFrom(ti));
						outer.Truncate(tj - ti);
						outer.Trim();
						this.OnFieldParsed(10, outer.q());
					}
				}
				if (ti >= 0)
				{
					// The data row search prefers "<tbody>" and falls back to "<tr".
					int k = resp.IndexOf("<tbody>", ti);
					if (k < 0) k = resp.IndexOf("<tr", ti);
					ti = k;
				}
				if (ti >= 0) ti = resp.IndexOf("<td", ti);
				if (ti >= 0) ti = resp.IndexOf(">", ti);
				if (ti >= 0) ti++;
				if (ti >= 0)
				{
					// The first data cell's text up to "<br" becomes response field 1; nothing is
					// set if no "<br" follows.
					int l = resp.IndexOf("<br", ti);
					if (l > 0)
					{
						outer.Set(resp.SliceFrom(ti));
						outer.Truncate(l - ti);
						outer.Trim();
						this.OnFieldParsed(1, outer.q());
					}
				}

				// This path returns without calling UpdateResponseStatus.
				return 0;
			}
			else
			{
				// Removes everything through the end of the marker (37 characters), so this count
				// must change with the marker text. Truncating at the next "<!--" limits parsing
				// to the user-field section.
				p += 37; // length of "<!-- Fields from the user request -->"
				resp.RemoveStart(p);
				int ipd = resp.IndexOf("<!--");
				if (ipd != -1) resp.Truncate(ipd);

				form.de(resp.q());
				for (int i = 0; i < form.NameCount(); i++)
				{
					// A form name matching several Data entries is reported for each match; names
					// with no match are ignored.
					for (int j = 0; j < base.Data.Count(); j++)
					{
						if (this.e(form.NameAt(i), base.Data.Get(j)) == 0)
						{
							this.OnFieldParsed(j, form.ValueAt(i));
						}
					}
				}

				// The form's free text becomes response field 1 only when hI() fails the dt check
				// and the text passes it.
				if (this.dt(gatewayResponse.hI()) == 0 && this.dt(form.Text()) > 0)
				{
					this.OnFieldParsed(1, form.Text());
				}

				this.UpdateResponseStatus();
			}

			return ret;
		}

		// ** NVP
		protected internal int BuildVpsNameValue()
		{
			int ret = 0;

			// Builds name/value headers and then one of three bodies. An inquiry ("I") is built
			// when IsRecurringDisabled is set, a "L" request when AllowAnyTransactionType is set,
			// and a full order otherwise. A USER entry is ensured, every pair is joined with "&",
			// and the result is sent. Afterwards, hf() and the AVSZIP response value are
			// concatenated into hR.
			TextBuilder headers = new TextBuilder();

			this.hn("text/namevalue");
			headers.Set("X-VPS-VIT-CLIENT-CERTIFICATION-ID: YOUR_CERTIFICATION_ID\n");
			headers.e("X-VPS-CLIENT-TIMEOUT: ");
			headers.AppendNumber(((ITimeoutSettings)this).lv());
			headers.e("\n");
			headers.e("X-VPS-VIT-Integration-Product: InPay\n");
			headers.e("X-VPS-VIT-Integration-Version: 6.0");

			// X-VPS-REQUEST-ID is added only when the merchant alias passes the dt check; its "\n"
			// is written before it, so the headers never end in a newline.
			if (this.dt(this.GetMerchantAlias()) > 0)
			{
				headers.e("\nX-VPS-REQUEST-ID: ");
				headers.e(this.GetMerchantAlias());
			}

			this.hf(headers.q());

			if (this.IsRecurringDisabled)
			{
				this.t("TRXTYPE", "I");
				this.t(this.GetFieldName(0), this.GetFieldValue(0));
				this.t(this.GetFieldName(1), this.GetFieldValue(1));
				// An inquiry needs field 42 or a CUSTREF request key; with neither,
				// EngineException 593 is thrown before anything is sent.
				if (this.dt(this.GetFieldValue(42)) > 0)
				{
					this.t(this.GetFieldName(42), this.GetFieldValue(42));
				}
				else if (this.requestKeys.IndexOf("CUSTREF") < 0)
				{
					throw new EngineException(593, "You must add the CUSTREF SpecialField or pass the ResponseTransactionId into this configuration setting to submit an Inquiry.");
				}
				for (int i = 0; i < this.requestKeys.Count(); i++)
				{
					this.t(this.requestKeys.Get(i), this.requestValues.Get(i));
				}
			}
			else if (this.AllowAnyTransactionType)
			{
				this.FindCurrencyCode("");
				this.t("TRXTYPE", "L");
				this.MergeLevelOneFields(false);
				for (int i = 0; i < this.requestKeys.Count(); i++)
				{
					this.t(this.requestKeys.Get(i), this.requestValues.Get(i));
				}
			}
			else
			{
				// load profile provisioning if applicable
				if (this.bo() == 3)
				{
					CardData.GetExpirationMonth();
				}
				else if (this.bo() == 5)
				{
					this.FindCurrencyCode("");
				}
				// ORIGID is added only when sy() passes the dt check and bo() is 0, 1 or 4.
				if (this.dt(this.sy()) > 0 && (this.bo() == 0 || this.bo() == 1 || this.bo() == 4)) // ORIGID
				{
					CardData.GetExpirationMonth();
					this.t("ORIGID", this.sy());
				}

				// save request
				this.MergeLevelOneFields(false);

				if (IsCardPresent)
				{
					// Track data is sent only for non-keyed card-present entries without ORIGID.
					// The key holds dt of the track in brackets, so dt returning 37 gives
					// "SWIPE[37]".
					if (CardData.IsKeyedEntry() == false && this.dt(this.sy()) == 0)
					{
						TextBuilder swipeKey = new TextBuilder();
						swipeKey.Set("SWIPE[");
						swipeKey.AppendNumber(this.dt(CardData.GetTrackData()));
						swipeKey.e("]");
						this.t(swipeKey.q(), CardData.GetTrackData());
					}
				}
                
				// save products 
				this.MergeLevelTwoFields(false);
				
				// process products
				if (this.ItemsXml.Length() > 0)
				{
					TextBuilder nprod = new TextBuilder();
					lineItems.ParseXml(this.ItemsXml.q());
					for (int i = 0; i < lineItems.ItemCount(); i++)
					{
						for (int j = 0; j < base.Cache.Count(); j++)
						{
							if (this.dt(this.GetLevel3FieldValue(i, j)) > 0)
							{
								// Add products as part of the order info array.
								nprod.Set(this.GetLevel3FieldName(j));
								nprod.AppendNumber(i + 1);
								this.t(nprod.q(), this.GetLevel3FieldValue(i, j));
							}
						}
					}
				}
			}

			// USER comes from GetAuthorisationCode only when no request key is already named USER.
			if (this.requestKeys.IndexOf("USER") < 0)
			{
				this.t("USER", base.GetAuthorisationCode());
			}
			RecordBuffer encoder = new RecordBuffer();
			for (int i = 0; i < this.dX(); i++)
			{
				NameValuePair pair = this.dj(i);
				encoder.Append(pair.GetName());
				encoder.Append("=");
				encoder.Append(pair.GetValue());
				// The separator is placed only between pairs, so three pairs give "a=1&b=2&c=3"
				// with no trailing "&". Names and values are appended without URL encoding.
				if (i < this.dX() - 1)
				{
					encoder.Append("&");
				}
			}
			// dZ(0) is called once the pairs have been copied into the body.
			this.dZ(0);

			this.hG(encoder.GetBytes());

			this.SendWithRetry();
			this.SendLevelThreeRequest(gatewayResponse.hW());

			TextBuilder addr = new TextBuilder();
			addr.Set(gatewayResponse.hf());
			addr.e(this.GetResponseValue("AVSZIP"));
			gatewayResponse.hR(addr.q());
			return ret;
		}

		/// <summary>
		/// Parses the track data unless the entry is keyed. It then adds the card and contact
		/// fields as top-level pairs and nests billing data as Address inside BillTo inside Invoice
		/// inside ExtData. Sending goes through SubmitTransaction, and the response is passed to
		/// SendSlashDelimitedRequest.
		/// </summary>
		protected internal int BuildBillingData()
		{
			int ret = 0;

			if (! CardData.IsKeyedEntry())
			{
				CardData.ParseTrackData();
			}
			
			// build request parameters
			this.t(this.GetFieldName(0), this.GetFieldValue(0));
			this.t(this.GetFieldName(1), this.GetFieldValue(1));
			this.t(this.GetFieldName(35), this.GetFieldValue(35));
			this.t(this.GetFieldName(4), CardData.GetAccountNumber()); // cardnumber
			this.t(this.GetFieldName(2), CardData.FormatExpiration()); // expdate
			this.t("MagData", CardData.GetTrackData()); // MagData
			if (this.dt(this.GetFieldValue(11)) > 0)
			{
				this.t(this.GetFieldName(11), this.GetFieldValue(11)); // token
			}
			this.t(this.GetFieldName(7), this.GetFieldValue(7)); // email
			this.t(this.GetFieldName(36), this.GetFieldValue(36)); // request guid
			this.t(this.GetFieldName(40), this.GetFieldValue(40)); // merchant_tx_id
			this.t(this.GetFieldName(42), this.GetFieldValue(42)); // OrderID
			this.t(this.GetFieldName(20), this.GetFieldValue(20)); // phone
			this.t(this.GetFieldName(16), this.GetFieldValue(16)); // billing name
			this.t(this.GetFieldName(5), this.GetFieldValue(5)); // cvv2

			TextBuilder billAddress = new TextBuilder();
			// Fields 16 and 20 are sent both as top-level pairs and inside the nested Address.
			valueWriter.p(billAddress, this.GetFieldName(16), this.GetFieldValue(16));
			valueWriter.p(billAddress, this.GetFieldName(18), this.GetFieldValue(18));
			valueWriter.p(billAddress, this.GetFieldName(19), this.GetFieldValue(19));
			valueWriter.p(billAddress, this.GetFieldName(20), this.GetFieldValue(20));
			valueWriter.p(billAddress, this.GetFieldName(21), this.GetFieldValue(21));

			TextBuilder billTo = new TextBuilder();
			valueWriter.p(billTo, this.GetFieldName(14), this.GetFieldValue(14));
			valueWriter.p(billTo, "Address", billAddress.q());
			valueWriter.p(billTo, this.GetFieldName(22), this.GetFieldValue(22));
			valueWriter.p(billTo, this.GetFieldName(23), this.GetFieldValue(23));
			valueWriter.p(billTo, this.GetFieldName(24), this.GetFieldValue(24));

			TextBuilder invoice = new TextBuilder();
			// The BillTo wrapper is added only when billTo has content; otherwise Invoice is
			// written from an empty buffer.
			if (billTo.Length() > 0)
			{
				invoice.Set("<BillTo>");
				invoice.e(billTo.q());
				invoice.e("</BillTo>");
			}

			TextBuilder extData = new TextBuilder();
			valueWriter.p(extData, this.GetFieldName(41), this.GetFieldValue(41));
			valueWriter.p(extData, this.GetFieldName(44), this.GetFieldValue(44));
			valueWriter.p(extData, this.GetFieldName(13), this.GetFieldValue(13));
			valueWriter.p(extData, this.GetFieldName(6), this.GetFieldValue(6));
			valueWriter.p(extData, this.GetFieldName(12), this.GetFieldValue(12));

			// taxInfo is parsed from GetCardType() before level-2 fields 1 and 0 are written into
			// ExtData.
			taxInfo.ParseXml(this.GetCardType());
			valueWriter.p(extData, this.GetLevel2FieldName(1), this.GetLevel2FieldValue(1));
			valueWriter.p(extData, this.GetLevel2FieldName(0), this.GetLevel2FieldValue(0));

			valueWriter.p(extData, "Invoice", invoice.q());

			this.t("ExtData", extData.q());

			this.SubmitTransaction(); // Process shipping/billing info

			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			return ret;
		}

		/// <summary>
		/// Merges the level-one fields, adds IssueNumber and DateStart, and writes every pair
		/// through valueWriter.p between two runs of three CRLFs. It then clears with dZ(0), sends
		/// with retry, and passes the response to SendSlashDelimitedRequest.
		/// </summary>
		protected internal int AddCardIssueAndStart()
		{
			int ret = 0;

			this.MergeLevelOneFields(false);

			if (this.dt(this.GG()) > 0) this.t("IssueNumber", this.GG());

			// Unlike AddCardIssueFields, DateStart is added when either part passes the dt check;
			// with only "03" present it is sent as "03".
			if (this.dt(this.Gn()) > 0 || this.dt(this.Gs()) > 0)
			{
				TextBuilder buf = new TextBuilder();
				buf.Set(this.Gn());
				buf.e(this.Gs());
				this.t("DateStart", buf.q());
			}

			TextBuilder body = new TextBuilder();
			body.e("\r\n\r\n\r\n");

			for (int i = 0; i < this.dX(); i++)
			{
				NameValuePair pair = this.dj(i);
				valueWriter.p(body, pair.GetName(), pair.GetValue());
			}

			body.e("\r\n\r\n\r\n");
			this.dZ(0);

			this.hG(body.GetBytes());

			this.SendWithRetry();
			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			return ret;
		}

		/// <summary>
		/// Prepares profile state for bo() 2 and 5, blanks any pg_avs_method entry for bo() 2, 5
		/// and 6, and merges the level-one and level-two fields. It then URL-encodes every pair
		/// into a body ending in "endofdata&amp;", sends it, and passes the response to
		/// SendLevelThreeRequest and CopyTo.
		/// </summary>
		protected internal int BuildGenericPost()
		{
			int ret = 0;

			// Load merchant profile if necessary
			if (this.bo() == 2 || this.bo() == 5)
			{
				CardData.GetExpirationMonth();
				AddressInfo.Reset();
				this.FindRequestValue("");
				this.FindCurrencyCode("");
			}

			if (this.bo() == 2 || this.bo() == 6 || this.bo() == 5)
			{
				int k = requestKeys.IndexOf("pg_avs_method");
				if (k >= 0)
				{
					// The entry is blanked in both lists at the same index rather than removed, so
					// the keys and values stay aligned position for position.
					requestKeys.SetAt(k, "");
					requestValues.SetAt(k, "");
				}
			}

			// save request
			this.MergeLevelOneFields(false);

			// save products
			this.MergeLevelTwoFields(false);

			TextBuilder buf = new TextBuilder();

			for (int i = 0; i < this.dX(); i++)
			{
				NameValuePair pair = this.dj(i);

				// For bo() 2 and 5, the pair whose name matches field 43's name is not sent.
				if ((this.bo() == 2 || this.bo() == 5) && this.e(pair.GetName(), this.GetFieldName(43)) == 0)
				{
					continue;
				}

				// Every pair, the last one included, is followed by "&". One pair a=b produces
				// "a=b&endofdata&".
				buf.AppendUrlEncoded(pair.GetName());
				buf.AppendChar('=');
				buf.AppendUrlEncoded(pair.GetValue());
				buf.AppendChar('&');
			}

			buf.e("endofdata&");

			this.hG(buf.GetBytes());

			this.SendWithRetry();
			this.SendLevelThreeRequest(gatewayResponse.hW());
			gatewayResponse.CopyTo();

			return ret;
		}
	}
}
