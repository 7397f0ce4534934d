/*
 * Turns card, customer, shipping, tax and line-item data into named request fields, sends them for
 * the configured gateway, and stores the reply fields in gatewayResponse. DispatchTransaction is
 * the entry point: it validates, clears the response and parsing state, then picks a per-gateway
 * builder by GetGatewayCode. Builders such as ProcessItemizedTransaction merge fields through
 * MergeLevelOneFields, MergeLevelTwoFields and per-item loops, call SubmitTransaction, then hand
 * gatewayResponse.hW() to a parser that ends in UpdateResponseStatus. Field names come from index
 * tables (Buffer, Index, Cache, Keys, Labels); an entry for which e(entry, "NULL") is 0 makes that
 * field yield "" or be skipped. base.outputBuffer is shared scratch space, so a value built in it
 * must be read with q() before the next lookup reuses it.
 */
using System;
using System.Web;
using System.Windows.Forms;

namespace PaymentGateway {
		partial class GatewayRequestBuilder : GatewayConfigurator {
		/// <summary>
		/// Throws EngineException 593 in two cases: the guard fails, or the guard passes but the
		/// Keys entry at transactionType is "NULL". The guard passes when the index lies in [0,
		/// Keys.Count()), or when the gateway is not code 6 with IsRecurringDisabled false, or when
		/// AllowAnyTransactionType is set. For example, type 2 with Keys entry 2 equal to "NULL"
		/// throws 593. ValidateTransactionAmount calls this with bo() before anything is built.
		/// </summary>
		protected internal void ValidateTransactionType(int transactionType) {
			TextBuilder message = new TextBuilder();
			message.Set("Invalid transaction type for this gateway.");
			if( ((transactionType >= 0) && (transactionType < base.Keys.Count())) || !((((PaymentGatewayBase) this).GetGatewayCode() == 6) && (IsRecurringDisabled == false)) || AllowAnyTransactionType) {
				if(e(base.Keys.Get(transactionType), "NULL") == 0) {
					throw new EngineException(593, message.q());
				}
			} else {
				throw new EngineException(593, message.q());
			}
			
		}


		
		/// <summary>
		/// Maps 1 to 12 to English month names. 0 and any other value return "".
		/// FormatExpirationDate uses this only when its pattern has three or more M's in a row.
		/// </summary>
		private string GetMonthName(int month) {
			switch (month) {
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
		/// Accepts only values that e matches to "True" or "False" and turns them into the
		/// gateway's label through BuildTrueFalseLabel. Any other text, including "", throws 508.
		/// </summary>
		private string ParseTrueFalse(string value) {
			if(e(value, "True") == 0) {
				return BuildTrueFalseLabel(true);
			} else {
				if(e(value, "False") == 0) {
					return BuildTrueFalseLabel(false);
				} else {
					throw new EngineException(508, "Invalid True/False value specified.");
				}
			}
			
		}


		/// <summary>
		/// Labels entry 2 holds the gateway's true/false pair, split at its first "/". If that
		/// entry is "NULL", "True/False" is used instead. A true value keeps the text before the
		/// slash and a false value keeps the text after it, so "Y/N" gives "Y" or "N". A pair with
		/// no slash throws 508.
		/// </summary>
		private string BuildTrueFalseLabel(bool value) {
			TextBuilder labels = new TextBuilder();
			int separator;
			
			if(e(base.Labels.Get(2), "NULL") == 0) {
				labels.Set("True/False");
			} else {
				labels.Set(base.Labels.Get(2));
			}
			
			separator = labels.IndexOf("/");
			if(separator < 0) {
				throw new EngineException(508, "Invalid True/False values specified for Level2 data.");
			}
			
			if(value) {
				labels.Crop(0, separator);
			} else {
				labels.RemoveStart(separator + 1);
			}
			
			return labels.q();
		}


		private string FormatExpirationDate(int fieldId) {
			TextBuilder result, format;
			int position;
			
			// Only field 2 (the month) and field 3 (the year) have an expiration pattern. Any
			// other id is rejected before any work is done.
			if ((fieldId != 2) && (fieldId != 3)) {
				throw new EngineException(508, "Invalid FieldID specified for formatting the Expiration Date.");
			}
			
			result = new TextBuilder();
			format = new TextBuilder();
			// The pattern is read from Labels entry 3 and upper-cased, so "mm/yy" and "MM/YY" give
			// the same result.
			format.Set(base.Labels.Get(3));
			format.ToUpper();
			if(fieldId == 2) {
				// For the month field, a pattern with no M means the padded month value is taken
				// as the result from the start.
				if(format.IndexOf("M") < 0) {
					result.Set(this.GetFieldValue(2));
					format.X();
				}
			} else if(fieldId == 3) {
				// For the year field, leading characters are dropped until no M is left, so the
				// pattern is cut to just after its last M. For example, "MM/YY" becomes "/YY", and
				// the year field is then rendered from "/YY".
				if(format.IndexOf("M") >= 0) {
					while(format.IndexOf('M') >= 0) {
						format.RemoveStart(1);
					}
				}
			}
			
			
			// Walks the pattern one character at a time. An M run emits the month and a Y run
			// emits the year; any other character is copied as it is. Example: month 3, year 26,
			// pattern "MM/YY", and Buffer entry 3 equal to "NULL" gives "03/26".
			position = 0;
			while(position < format.Length()) {
				if(format.CharAt(position) == 'M') {
					position++;
					// A single M is an error for the month field. "MMM" emits the month name built
					// from de of the padded month value, and "MM" emits the two-digit month.
					if((format.CharAt(position) != 'M') && (fieldId == 2)) {
						throw new EngineException(508, "Invalid Expiration Date Format specified.");
					} else if(format.CharAt(position + 1) == 'M') {
						result.e(this.GetMonthName(((LicenseChecker) this).de(this.GetFieldValue(2))));
					} else {
						result.e(this.GetFieldValue(2));
					}
					
					// When the year has its own field name in Buffer entry 3, the walk stops after
					// the month. The month field then carries only the month part.
					if(this.e(Buffer.Get(3), "NULL") != 0) {
						position = format.Length();
					}
					
				} else if(format.CharAt(position) == 'Y') {
					position++;
					if(format.CharAt(position) != 'Y') {
						throw new EngineException(508, "Invalid Expiration Date Format specified.");
					}
					
					// "YY" appends the padded year as it is. "YYYY" needs four Y's, puts "20" in
					// front of the year, and returns "" when no year is set, so an empty date is
					// never sent as just "20".
					if(((position + 1) < format.Length()) && (format.CharAt(position + 1) == 'Y')) {
						position += 2;
						if((position > format.Length()) || (format.CharAt(position) != 'Y')) {
							throw new EngineException(508, "Invalid Expiration Date Format specified.");
						}
						
						result.e("20");
						if(this.dt(this.GetFieldValue(3)) == 0) {
							return "";
						}
						
					}
					
					result.e(this.GetFieldValue(3));
				} else {
					result.AppendChar(format.CharAt(position));
				}
				
				
				
				position++;
			}
			

			return result.q();
		}


		protected internal string GetFieldName(int index) {
			return Buffer.Get(index);
		}


		/// <summary>
		/// Returns the request value for a field index from 0 to 47, and throws 508 for any other
		/// index. CardData, AddressInfo and ShippingInfo are created empty when missing, so each
		/// case can read them without null checks. Some results are built in the shared
		/// base.outputBuffer.
		/// </summary>
		protected internal string GetFieldValue(int index) {
			base.outputBuffer.X();
			int cardTypeIndex;
			
			if(CardData == null) {
				CardData = new CardEntry("", -1, -1);
			}
			
			
			if(AddressInfo == null) {
				AddressInfo = new Customer();
			}
			
			
			if(ShippingInfo == null) {
				ShippingInfo = new ContactInfo();
			}
			
			
			
			switch (index) {
				case 0: 
					return base.GetAuthorisationCode();
				case 1: 
					return base.GetCardType();
				case 2: 
					// The expiration month is only given for keyed entries with a month set, and
					// is padded to two digits: 7 becomes "07" and 11 stays "11".
					if((((CardEntry) CardData).GetExpirationMonth() == -1) || !CardData.IsKeyedEntry()) {
						return "";
					} else {
						base.outputBuffer.X();
						if(((CardEntry) CardData).GetExpirationMonth() < 10) {
							base.outputBuffer.Set("0");
						}
						
						
						base.outputBuffer.AppendNumber(((CardEntry) CardData).GetExpirationMonth());
						
						return base.outputBuffer.q();
					}
					
					
				case 3: 
					// The year is padded the same way. 5 becomes "05", while a four-digit year
					// such as 2026 is returned unchanged, because a zero is only added below 10.
					if((CardData.GetExpirationYear() == -1) || !CardData.IsKeyedEntry()) {
						return "";
					} else {
						base.outputBuffer.X();
						if(CardData.GetExpirationYear() < 10) {
							base.outputBuffer.Set("0");
						}
						
						
						base.outputBuffer.AppendNumber(CardData.GetExpirationYear());
						
						return base.outputBuffer.q();
					}
					
					
				case 4: 
					if(CardData.IsKeyedEntry()) {
						return CardData.GetAccountNumber();
					} else {
						return "";
					}
					
				case 5: 
					if(CardData.IsKeyedEntry()) {
						return ((CardEntry) CardData).GetRawAccountData();
					} else {
						return "";
					}
					
				case 6: 
					// The card-code indicator is looked up in Nodes by GetCvvPresence. It is given
					// only when Nodes is not empty, the field has a name, and the card was keyed.
					if(base.Nodes.Count() == 0) {
						return "";
					} else {
						if(e(Buffer.Get(index), "NULL") == 0) {
							return "";
						} else {
							if(CardData.IsKeyedEntry()) {
								return base.Nodes.Get(((CardEntry) CardData).GetCvvPresence());
							} else {
								return "";
							}
							
						}
						
					}
					
					
				case 7: 
					// When no full name is stored, one is built as first name plus last name. The
					// space is added only when both parts are present, so "Ann" and "" give "Ann".
					// The result is saved back with SetFullName, so later calls reuse it.
					if(this.dt(AddressInfo.GetFullName()) == 0) {
						base.outputBuffer.Set(AddressInfo.GetFirstName());
						if((base.outputBuffer.Length() > 0) && (this.dt(AddressInfo.GetLastName()) > 0)) {
							base.outputBuffer.e(" ");
						}
						
						base.outputBuffer.e(AddressInfo.GetLastName());
						AddressInfo.SetFullName(base.outputBuffer.q());
					}
					
					return AddressInfo.GetFullName();
				case 8: 
					if(e(Buffer.Get(8), "NULL") == 0) {
						return "";
					} else {
						// A data-source value from 1 to 10 indexes Edges directly. Otherwise the
						// index comes from valueWriter.hj(CardData), and an index past the end of
						// Edges yields "".
						if((CardData.GetEntryDataSource() > 0) && (CardData.GetEntryDataSource() < 11)) {
							return base.Edges.Get(CardData.GetEntryDataSource());
						} else {
							cardTypeIndex = valueWriter.hj(CardData);
							
							if(cardTypeIndex >= base.Edges.Count()) {
								return "";
							}
							
							
							// An unsupported ("NULL") card-type entry throws 511 when bo() is 0, 1
							// or 4. For any other bo() it just yields "", so the field is left
							// out.
							if((e(base.Edges.Get(cardTypeIndex), "NULL") == 0) && ((this.bo() == 0) || (this.bo() == 1) || (this.bo() == 4))) {
								throw new EngineException(511, "Invalid credit card type for this Gateway. Please see help file.");
							}
							
							
							if(e(base.Edges.Get(cardTypeIndex), "NULL") == 0) {
								return "";
							}
							
							
							return base.Edges.Get(cardTypeIndex);
						}
						
					}
					
					
				case 9: 
					if(CardData.IsSwipedEntry()) {
						return CardData.GetTrackData();
					} else {
						return "";
					}
					
				case 10: 
					if(CardData.IsChipEntry()) {
						return CardData.GetTrackData();
					} else {
						return "";
					}
					
				case 11: 
					return this.GX();
				case 12: 
					return this.GA();
				case 13: 
					return AddressInfo.GetId();
				case 14: 
					// When the last-name field (index 15) has no name in Buffer, the first-name
					// field carries the whole name, built the same way as in case 7. Otherwise
					// only the first name is returned.
					if(e(Buffer.Get(15), "NULL") == 0) {
						base.outputBuffer.Set(AddressInfo.GetFirstName());
						if((base.outputBuffer.Length() > 0) && (this.dt(AddressInfo.GetLastName()) > 0)) {
							base.outputBuffer.e(" ");
						}
						
						base.outputBuffer.e(AddressInfo.GetLastName());
						return base.outputBuffer.q();
					} else {
						return AddressInfo.GetFirstName();
					}
					
				case 15: 
					return AddressInfo.GetLastName();
				case 16: 
					return AddressInfo.GetAddress();
				case 17: 
					return AddressInfo.GetAddress2();
				case 18: 
					return AddressInfo.GetCity();
				case 19: 
					return AddressInfo.GetState();
				case 20: 
					return AddressInfo.GetZip();
				case 21: 
					return AddressInfo.GetCountry();
				case 22: 
					return AddressInfo.GetEmail();
				case 23: 
					return AddressInfo.GetPhone();
				case 24: 
					return AddressInfo.GetFax();
				case 25: 
					// This mirrors case 14 for shipping data. When field 26 has no name, hu() is
					// appended to hC() after a space, used only when both are present.
					if(e(Buffer.Get(26), "NULL") == 0) {
						base.outputBuffer.Set(ShippingInfo.hC());
						if((base.outputBuffer.Length() > 0) && (this.dt(ShippingInfo.hu()) > 0)) {
							base.outputBuffer.e(" ");
						}
						
						base.outputBuffer.e(ShippingInfo.hu());
						return base.outputBuffer.q();
					} else {
						return ShippingInfo.hC();
					}
					
				case 26: 
					return ShippingInfo.hu();
				case 27: 
					return ShippingInfo.hv();
				case 28: 
					return ShippingInfo.hf();
				case 29: 
					return ShippingInfo.ht();
				case 30: 
					return ShippingInfo.he();
				case 31: 
					return ShippingInfo.hW();
				case 32: 
					return ShippingInfo.hy();
				case 33: 
					return ShippingInfo.hR();
				case 34: 
					return ShippingInfo.hp();
				case 35: 
					if(e(Buffer.Get(35), "NULL") == 0) {
						return "";
					}
					
					// Returns the Keys entry for bo(), the same table that ValidateTransactionType
					// checks. It yields "" when this field has no name.
					return base.Keys.Get(this.bo());
				case 36: 
					return this.GetCurrencyExponent();
				case 37: 
					return base.GetCurrencyCode();
				case 38: 
					return this.GetMerchantAlias();
				case 39: 
					return this.GetHashSecret();
				case 40: 
					return this.GetAuthorisationCode();
				case 41: 
					return this.Description.q();
				case 42: 
					return this.GetNameOnCard();
				case 43: 
					if(e(Buffer.Get(43), "NULL") == 0) {
						return "";
					} else {
						return BuildTrueFalseLabel(UseFirstLevelLabels);
					}
					
				case 44: 
					if(e(Buffer.Get(44), "NULL") == 0) {
						return "";
					}
					
					if(base.Events.Count() == 0) {
						return "";
					}
					
					// Picks Events entry 1 or entry 0 according to this.GetCurrencyCode(). It
					// yields "" when the field has no name or Events is empty.
					return base.Events.Get(this.GetCurrencyCode() ? 1 : 0);
				case 45: 
					return this.Gb();
				case 46: 
					return this.Gt();
				case 47: 
					return this.Gu();
				default: 
					throw new EngineException(508, "Error Indexing FieldVals.");
			}
		}




		private string GetLevel2FieldName(int index) {
			return base.Index.Get(index);
		}


		/// <summary>
		/// Level-2 values come from taxInfo, which MergeLevelTwoFields fills just before it calls
		/// this. An index whose name is "NULL" yields "". Index 2 has three states: hv() equal to 1
		/// gives the true label, 2 gives the false label, and anything else gives "".
		/// </summary>
		private string GetLevel2FieldValue(int index) {
			string value;
			if((index < 0) || (index > base.Index.Count())) {
				throw new EngineException(508, "Error Indexing Level2 FieldVals.");
			}
			
			if(e(this.GetLevel2FieldName(index), "NULL") == 0) {
				value = "";
			} else if(index == 0) {
				value = taxInfo.hf();
			} else if(index == 1) {
				value = taxInfo.hW();
			} else if(index == 2) {
				if(taxInfo.hv() == 1) {
					value = BuildTrueFalseLabel(true);
				} else if(taxInfo.hv() == 2) {
					value = BuildTrueFalseLabel(false);
				} else {
					value = "";
				}
			} else if(index == 3) {
				value = taxInfo.ht();
			} else if(index == 4) {
				value = taxInfo.he();
			} else if(index == 5) {
				value = taxInfo.hC();
			} else if(index == 6) {
				value = taxInfo.hu();
			} else {
				throw new EngineException(508, "Error Indexing Level2 FieldVals.");
			}
			
			
			return value;
		}


		private string GetLevel3FieldName(int index) {
			return base.Cache.Get(index);
		}


		/// <summary>
		/// Level-3 values are read per line item from lineItems, after ItemsXml has been parsed.
		/// Field numbers 0 to 13 each map to one accessor. A field whose Cache name is "NULL"
		/// yields "", and any other field number throws 508.
		/// </summary>
		private string GetLevel3FieldValue(int item, int field) {
			string value;
			
			if((item < 0) || (item > lineItems.ItemCount()) || (field < 0) || (field > base.Cache.Count())) {
				throw new EngineException(508, "Error Indexing Level3 FieldVals.");
			}
			
			
			if(e(this.GetLevel3FieldName(field), "NULL") == 0) {
				value = "";
			} else {
				base.outputBuffer.X();
				switch (field) {
					case 1: 
						value = lineItems.GetCommodityCode(item);
						break;
					case 3: 
						value = lineItems.GetDescription(item);
						break;
					case 7: 
						value = lineItems.GetDiscountAmount(item);
						break;
					case 8: 
						value = lineItems.GetDiscountRate(item);
						break;
					case 2: 
						value = lineItems.GetItemName(item);
						break;
					case 6: 
						value = lineItems.GetProductCode(item);
						break;
					// The quantity is numeric, so it is turned into text through the shared
					// outputBuffer before being returned.
					case 0: 
						base.outputBuffer.X();
						base.outputBuffer.AppendNumber(lineItems.GetQuantity(item));
						value = base.outputBuffer.q();
						break;
					
					case 10: 
						value = BuildTrueFalseLabel(lineItems.IsTaxable(item));
						break;
					case 11: 
						value = lineItems.GetTaxAmount(item);
						break;
					case 12: 
						value = lineItems.GetTaxRate(item);
						break;
					case 13: 
						value = lineItems.GetTaxType(item);
						break;
					case 9: 
						value = lineItems.GetTotal(item);
						break;
					case 5: 
						value = lineItems.GetUnitCost(item);
						break;
					case 4: 
						value = lineItems.GetUnits(item);
						break;
					default: 
						throw new EngineException(508, "Error Indexing Level3 FieldVals.");
				}
			}
			
			return value;
		}


		/// <summary>
		/// Reads a reply value back by response index 0 to 11. Index 11 comes from Go(), not from
		/// gatewayResponse. Any other index throws 508.
		/// </summary>
		protected internal string GetResponseValue(int index) {
			switch (index) {
				case 2: 
					return gatewayResponse.hu();
				case 7: 
					return gatewayResponse.hv();
				case 5: 
					return gatewayResponse.hf();
				case 0: 
					return gatewayResponse.ht();
				case 4: 
					return gatewayResponse.he();
				case 9: 
					return gatewayResponse.hy();
				case 10: 
					return gatewayResponse.hR();
				case 6: 
					return gatewayResponse.hp();
				case 8: 
					return gatewayResponse.hj();
				case 1: 
					return gatewayResponse.hI();
				case 3: 
					return gatewayResponse.hZ();
				case 11: 
					return this.Go();
				default: 
					throw new EngineException(508, "Error Indexing ResponseVals.");
			}
		}


		/// <summary>
		/// Called for each parsed reply field. It removes every CR, LF and double quote before
		/// storing the value, so "\"OK\"\r\n" reaches valueWriter.GG as OK. The index picks the
		/// gatewayResponse setter, index 11 goes to GC, and other indexes throw 508. It always
		/// returns 0.
		/// </summary>
		protected internal override int OnFieldParsed(int index, string value) {
			int result = 0;
			TextBuilder cleaned = new TextBuilder();
			cleaned.Set(value);
			
			cleaned.RemoveAll('\r');
			
			cleaned.RemoveAll('\n');
			
			cleaned.RemoveAll('"');
			
			
			valueWriter.GG(cleaned);
			switch (index) {
				case 2: 
					gatewayResponse.hW(cleaned.q());
					break;
				case 7: 
					gatewayResponse.hy(cleaned.q());
					break;
				case 5: 
					gatewayResponse.hR(cleaned.q());
					break;
				case 0: 
					gatewayResponse.hp(cleaned.q());
					break;
				case 4: 
					gatewayResponse.hj(cleaned.q());
					break;
				case 9: 
					gatewayResponse.GK(cleaned.q());
					break;
				case 10: 
					gatewayResponse.Gl(cleaned.q());
					break;
				case 6: 
					gatewayResponse.GM(cleaned.q());
					break;
				case 8: 
					gatewayResponse.Gd(cleaned.q());
					break;
				case 1: 
					gatewayResponse.Gh(cleaned.q());
					break;
				case 3: 
					gatewayResponse.GG(cleaned.q());
					break;
				case 11: 
					this.GC(cleaned.q());
					break;
				default: 
					throw new EngineException(508, "Error Indexing ResponseVals.");
			}
			
			return result;
		}


		/// <summary>
		/// Adds each Level-1 field in Buffer order, and then each request key/value pair. Fields
		/// named "NULL" or "FILLER" are skipped. When includeEmpty is false, empty values are
		/// skipped as well. Returns 0.
		/// </summary>
		private int MergeLevelOneFields(bool includeEmpty) {
			int result = 0;
			int index = 0;
			
			while(index < Buffer.Count()) {
				// The month (2) and year (3) fields take the plain path only when Labels entry 3
				// has no date pattern. Otherwise they go through FormatExpirationDate.
				if(((index != 2) && (index != 3)) || (this.e(base.Labels.Get(3), "NULL") == 0)) {
					if(((includeEmpty || (this.dt(this.GetFieldValue(index)) > 0))) && ((this.e(this.GetFieldName(index), "NULL") != 0) && (this.e(this.GetFieldName(index), "FILLER") != 0))) {
						this.t(this.GetFieldName(index), this.GetFieldValue(index));
					}
					
				} else {
					if((this.e(this.GetFieldName(index), "NULL") != 0) && (this.e(this.GetFieldName(index), "FILLER") != 0)) {
						TextBuilder formatted = new TextBuilder();
						formatted.Set(this.FormatExpirationDate(index));
						if((includeEmpty != false) || (formatted.Length() > 0)) {
							this.t(this.GetFieldName(index), formatted.q());
						}
						
					}
					
				}
				
				
				
				index++;
			}
			
			
			int pair = 0;
			// The request pairs from GetRequestKey and GetRequestValue are added after all indexed
			// fields and follow the same empty-value rule. They are never checked for "NULL" or
			// "FILLER" names.
			while(pair < requestKeys.Count()) {
				if(includeEmpty || (this.dt(this.GetRequestValue(pair)) > 0)) {
					this.t(((PaymentGatewayBase) this).GetRequestKey(pair), this.GetRequestValue(pair));
				}
				
				
				pair++;
			}
			

			return result;
		}


		/// <summary>
		/// Runs only when GetCardType() has content or includeEmpty is set. That text is parsed
		/// into taxInfo first, because GetLevel2FieldValue reads from taxInfo.
		/// </summary>
		private int MergeLevelTwoFields(bool includeEmpty) {
			int result = 0;
			
			if(((this.dt(this.GetCardType()) > 0)) || (includeEmpty != false)) {
				taxInfo.ParseXml(this.GetCardType());
				for(int index = 0; index < base.Index.Count(); index++) {
					// When Level-2 field 4 has the same name as Level-1 field 31, it is added only
					// if field 31 is empty. If field 31 has a value, MergeLevelOneFields has
					// already sent that name.
					if((index == 4) && (this.e(this.GetLevel2FieldName(4), this.GetFieldName(31)) == 0)) {
						if(this.dt(this.GetFieldValue(31)) == 0) {
							if(((includeEmpty || (this.dt(this.GetLevel2FieldValue(4))) > 0)) && ((this.e(this.GetLevel2FieldName(4), "NULL") != 0) && (this.e(this.GetFieldName(4), "FILLER") != 0))) {
								this.t(this.GetLevel2FieldName(4), this.GetLevel2FieldValue(4));
							}
							
						}
						
					} else {
						if(((includeEmpty || (this.dt(this.GetLevel2FieldValue(index)) > 0))) && ((this.e(this.GetLevel2FieldName(index), "NULL") != 0) && (this.e(this.GetLevel2FieldName(index), "FILLER") != 0))) {
							this.t(this.GetLevel2FieldName(index), this.GetLevel2FieldValue(index));
						}
						
					}
					
				}
				
				// Extra pairs held in taxInfo are always added, without the empty-value or name
				// checks used above.
				for(int special = 0; special < taxInfo.hy(); special++) {
					this.t(taxInfo.he(special), taxInfo.hW(special));
				}
				
			}
			
			return result;
		}


		/// <summary>
		/// Appends each pair from dj(0) up to dX() to pairs as "NAME=value", with the name
		/// upper-cased. It then runs an insertion sort over the whole list, including any entries
		/// that were already there. Each entry is moved left while t(previous, entry) is greater
		/// than 0, so the final order is whatever t defines. Returns 0.
		/// </summary>
		private int BuildSignatureString(CsvBuilder pairs) {
			int result = 0;
			TextBuilder entry = new TextBuilder();
			
			
			for(int index = 0; index < this.dX(); index++) {
				NameValuePair pair = this.dj(index);
				entry.Set(pair.GetName());
				entry.ToUpper();
				pairs.dp(entry.q());
				pairs.AppendToLast("=");
				pairs.AppendToLast(pair.GetValue());
			}
			
			
			entry.X();
			
			for(int current = 1; current < pairs.Count(); current++) {
				entry.Set(pairs.Get(current));
				int previous;
				for(previous = current - 1; (previous >= 0) && (((LicenseChecker) this).t(pairs.Get(previous), entry.q()) > 0); previous--) {
					pairs.SetAt(previous + 1, pairs.Get(previous));
				}
				
				pairs.SetAt(previous + 1, entry.q());
			}
			
			return result;
		}


		/// <summary>
		/// When rawRequest has content, its bytes are passed to hG. hd then gets
		/// base.GetNameOnCard() and hM is called with 2. Whether this succeeds or throws
		/// EngineException, gatewayResponse.hI receives GetEncodedResponse(), so the reply text is
		/// kept before the exception is rethrown.
		/// </summary>
		private int SendWithRetry() {
			int result = 0;
			try {
				if(this.rawRequest.Length() > 0) {
					this.hG(this.rawRequest.GetBytes());
				}
				
				this.hd(base.GetNameOnCard());
				this.hM(2);
			} catch (EngineException ex) {
				gatewayResponse.hI(base.GetEncodedResponse());
				throw ex;
			}
			
			
			gatewayResponse.hI(base.GetEncodedResponse());
			return result;
		}


		/// <summary>
		/// A non-empty rawRequest takes the SendWithRetry path; otherwise hd and dq are called. In
		/// both cases the encoded reply is copied into gatewayResponse.hI, on success and on
		/// EngineException, so the reply parsers that builders call next always have its hW() to
		/// read.
		/// </summary>
		private int SubmitTransaction() {
			int result = 0;
			try {
				if(this.rawRequest.Length() > 0) {
					this.SendWithRetry();
				} else {
					this.hd(base.GetNameOnCard());
					this.dq();
				}
				
			} catch (EngineException ex) {
				gatewayResponse.hI(base.GetEncodedResponse());
				throw ex;
			}
			
			
			gatewayResponse.hI(base.GetEncodedResponse());
			return result;
		}


		/// <summary>
		/// Parses the reply as a query string into base.Data, then sets the response flag. Returns
		/// 0.
		/// </summary>
		private int SendLevelThreeRequest(string response) {
			int result = 0;
			this.ParseQueryString(base.Data, response);
			this.UpdateResponseStatus();
			return result;
		}


		/// <summary>
		/// Splits the reply on the given delimiter into base.Data, passing flag on to SplitValues,
		/// then sets the response flag.
		/// </summary>
		private int ExecuteWithDelimiter(string response, char delimiter, bool flag) {
			int result = 0;
			this.SplitValues(base.Data, response, delimiter, flag);
			this.UpdateResponseStatus();
			return result;
		}


		/// <summary>
		/// Parses the reply with "/" as the separator into base.Data, then sets the response flag.
		/// </summary>
		private int SendSlashDelimitedRequest(string response) {
			int result = 0;
			this.ParseXmlResponse(base.Data, response, "/");
			this.UpdateResponseStatus();
			return result;
		}


		private int UpdateResponseStatus() {
			// The flag is set to true exactly when base.Pending.IndexOf finds
			// gatewayResponse.ht(), and to false otherwise. It is recomputed on every call.
			if(base.Pending.IndexOf(gatewayResponse.ht()) >= 0) {
				gatewayResponse.SetFlag(true);
			} else {
				gatewayResponse.SetFlag(false);
			}
			
			
			return 0;
		}


		/// <summary>
		/// Checks the transaction type first, then the decimal point in AmountText against Labels
		/// entry 0. "True" requires a ".", except on gateway 6 with IsRecurringDisabled set.
		/// "False" forbids one. For example, "1000" under "True" throws 511, and "10.00" under
		/// "False" throws 511. An empty amount is not checked.
		/// </summary>
		private int ValidateTransactionAmount() {
			int result = 0;
			this.ValidateTransactionType(this.bo());
			if((e(base.Labels.Get(0), "True") == 0) && (this.AmountText.Length() > 0)) {
				if ((((PaymentGatewayBase) this).GetGatewayCode() != 6) || !IsRecurringDisabled) {
					if (this.AmountText.IndexOf(".") == -1) throw new EngineException(511, "TransactionAmount must be specified with a decimal point.");
				}
			} else if((e(base.Labels.Get(0), "False") == 0) && (this.AmountText.Length() > 0)) {
				if (this.AmountText.IndexOf(".") >= 0) throw new EngineException(511, "TransactionAmount must be formatted as the number of pennies with no decimal point.");
			}
			
			
			return result;
		}


		private int DispatchTransaction() {
			int result = 0;
			// The merchant alias is saved so it can be put back with FindHashSecret after the
			// builder runs, whether it succeeds or throws.
			TextBuilder savedAlias = new TextBuilder();
			savedAlias.Set(this.GetMerchantAlias());
			
			// When this.GetNameOnCard() has content, the gateway code is above 0, and e returns 0
			// for Buffer entries 42 and 38, FindHashSecret is called with "".
			if(((this.dt(this.GetNameOnCard()) > 0)) && (((PaymentGatewayBase) this).GetGatewayCode() > 0)) {
				if(e(Buffer.Get(42), Buffer.Get(38)) == 0) {
					this.FindHashSecret("");
				}
				
			}
			
			// The gateway code is checked only after that step. With no gateway set, the
			// transaction stops here with 510.
			if(this.gatewayCode == 0) {
				throw new EngineException(510, "Must specify gateway");
			}
			
			
			this.ValidateTransactionAmount();
			
			// Validation runs before LoadRequestPairs and before any state is cleared, so a
			// rejected amount or type leaves the previous response in place.
			this.LoadRequestPairs(requestPairs);
			
			TextBuilder savedState = new TextBuilder();
			
			TextBuilder savedNameOnCard = new TextBuilder();
			
			
			// The response, the field name and value lists, the inputs and the XML reader are all
			// cleared, so values from an earlier transaction cannot appear in this one's request
			// or reply.
			gatewayResponse.Reset();
			
			fieldNames.Clear();
			
			fieldValues.Clear();
			
			inputValues.Clear();
			
			xmlReader.Reset();
			
			
			this.dZ(0);
			
			// The dW() value is captured before dy(2) and dp(0), and then handed to hv.
			savedState.Set(this.dW());
			this.dy(2);
			this.dp(0);
			
			this.hv(savedState.q());
			
			// base.GetNameOnCard() is saved because builders can replace it;
			// ProcessCodeTransaction does so through FindNameOnCard. It is restored after the
			// builder returns or throws.
			savedNameOnCard.Set(base.GetNameOnCard());
			try {
				// Each gateway code runs one builder, and several codes share the same builder;
				// for example, 1, 10, 11 and 12 all use BuildPostFields. A code with no case here
				// does nothing, and the method still returns 0.
				switch (((PaymentGatewayBase) this).GetGatewayCode()) {
					case 18: 
						this.ProcessItemizedTransaction();
						break;
					case 86: 
						this.ProcessCardAuthorization();
						break;
					case 78: 
						this.ProcessCodeTransaction();
						break;
					case 35: 
						this.BuildGenericPost();
						break;
					case 68: 
						this.GetFieldValue();
						break;
					case 1: 
						this.BuildPostFields();
						break;
					case 85: 
						this.BuildCustomerProfileRequest();
						break;
					case 13: 
						this.ProcessGiftCard();
						break;
					case 69: 
						this.BuildOgoneRequest();
						break;
					case 53: 
						this.PrepareLineItemFields();
						break;
					case 82: 
						this.SubmitCardPayment();
						break;
					case 67: 
						this.SubmitDebitPayment();
						break;
					case 64: 
						this.ApplyTaxExemption();
						break;
					case 41: 
						this.SubmitOrderXml();
						break;
					case 72: 
						this.SubmitWithCallback();
						break;
					case 32: 
						this.ParseHtmlResponse();
						break;
					case 37: 
						this.BuildSoapRequest();
						break;
					case 77: 
						this.BuildXmlRequest2();
						break;
					case 12: 
						this.BuildPostFields();
						break;
					case 2: 
						this.ParseGatewayResponse();
						break;
					case 38: 
						this.BuildEwayRequest();
						break;
					case 27: 
						this.AddCardIssueFields();
						break;
					case 81: 
						this.ProcessCreditCard();
						break;
					case 33: 
						this.SubmitOrderXml();
						break;
					case 80: 
						this.ProcessGiftCard();
						break;
					case 90: 
						this.ProcessSoapPayment();
						break;
					case 79: 
						this.BuildSecureRequest();
						break;
					case 39: 
						this.BuildTransactionXml();
						break;
					case 73: 
						this.ApplyDefaultFields();
						break;
					case 62: 
						this.BuildHeartlandSoapRequest();
						break;
					case 66: 
						this.BuildOrderFormDoc();
						break;
					case 14: 
						this.ApplyTaxAndErrors();
						break;
					case 3: 
						this.ProcessFailedResponse();
						break;
					case 17: 
						this.ProcessEchoResponse();
						break;
					case 4: 
						this.ProcessPreAuthResponse();
						break;
					case 65: 
						this.BuildJetPayRequest();
						break;
					case 24: 
						this.SubmitOrderXml();
						break;
					case 63: 
						this.qh();
						break;
					case 15: 
						this.ProcessTransFirstCard();
						break;
					case 56: 
						this.qG();
						break;
					case 31: 
						this.BuildTransCatalogXml();
						break;
					case 76: 
						this.qn();
						break;
					case 25: 
						this.qs();
						break;
					case 52: 
						this.qs();
						break;
					case 10: 
						this.BuildPostFields();
						break;
					case 49: 
						this.qo();
						break;
					case 75: 
						this.qq();
						break;
					case 5: 
						this.AddCardIssueFields();
						break;
					case 28: 
						this.SendLineItems();
						break;
					case 42: 
						this.ProcessPreAuthResponse();
						break;
					case 29: 
						this.BuildOgoneRequest();
						break;
					case 23: 
						this.BuildOrbitalXml();
						break;
					case 84: 
						this.ProcessSettlement();
						break;
					case 22: 
						this.ParseHtmlResponse();
						break;
					case 6: 
						this.BuildVpsNameValue();
						break;
					case 21: 
						this.BuildOrderFormDoc();
						break;
					case 46: 
						this.ProcessPostResponse();
						break;
					case 57: 
						this.BuildBillingData();
						break;
					case 48: 
						this.AddCardIssueAndStart();
						break;
					case 36: 
						this.BuildGenericPost();
						break;
					case 88: 
						this.BuildSoapEnvelope();
						break;
					case 58: 
						this.BuildXmlRequest3();
						break;
					case 83: 
						this.SendLineItems();
						break;
					case 70: 
						this.BuildPayloadRequest();
						break;
					case 9: 
						this.BuildKeyedRequest();
						break;
					case 8: 
						this.BuildLevel3Request();
						break;
					case 30: 
						this.ProcessTransFirstCard();
						break;
					case 60: 
						this.BuildXmlRequest();
						break;
					case 20: 
						this.ProcessRedirectResponse();
						break;
					case 89: 
						this.BuildOrderXml();
						break;
					case 61: 
						this.BuildQbmsRequest();
						break;
					case 11: 
						this.BuildPostFields();
						break;
					case 55: 
						this.BuildSagePayRequest();
						break;
					case 50: 
						this.ParseResponse();
						break;
					case 47: 
						this.BuildXmlRequest3();
						break;
					case 51: 
						this.FinalizeResponse();
						break;
					case 16: 
						this.BuildSkipJackRequest();
						break;
					case 45: 
						this.BuildSterlingRequest();
						break;
					case 44: 
						this.ProcessTransFirstCard();
						break;
					case 40: 
						this.ProcessTransFirstPd();
						break;
					case 74: 
						this.SendLineItems();
						break;
					case 19: 
						this.BuildEcommercePayload();
						break;
					case 7: 
						this.SendUmRequest();
						break;
					case 26: 
						this.SubmitPlainRequest();
						break;
					case 54: 
						this.SendLineItems();
						break;
					case 43: 
						this.SubmitCsvRequest();
						break;
					case 87: 
						this.BuildTransCatalogXml();
						break;
					case 59: 
						this.BuildWorldpayRequest();
						break;
					case 71: 
						this.SubmitLineRequest();
						break;
					case 34: 
						this.SubmitOrderXml();
						break;
				}
			} catch (EngineException ex) {
				// On failure, the saved value and alias are put back, hW is cleared, and he is
				// cleared when bo() is 6, before the exception is rethrown. The success path below
				// does the same.
				base.FindNameOnCard(savedNameOnCard.q());
				this.FindHashSecret(savedAlias.q());
				this.hW("");
				if(this.bo() == 6) this.he("");
				throw ex;
			}
			base.FindNameOnCard(savedNameOnCard.q());
			this.FindHashSecret(savedAlias.q());
			this.hW("");
			if(this.bo() == 6) this.he("");
			return result;
		}


		protected internal int ProcessItemizedTransaction() {
			int result = 0;
			
			// DbCr is "C" when bo() is 3 and "D" for every other transaction type.
			if(this.bo() == 3) {
				this.t("DbCr", "C");
			} else {
				this.t("DbCr", "D");
			}
			
			
			// Level-1 and Level-2 fields are merged with empty values left out.
			this.MergeLevelOneFields(false);
			
			this.MergeLevelTwoFields(false);
			
			if(this.ItemsXml.Length() > 0) {
				
				TextBuilder fieldName = new TextBuilder();
				
				
				lineItems.ParseXml(this.ItemsXml.q());
				
				// NumberOfItems is the parsed item count. Each non-empty item field is sent under
				// its Cache name with the 1-based item number added, so a Cache name "Qty" for the
				// first item becomes "Qty1".
				fieldName.AppendNumber(lineItems.ItemCount());
				this.t("NumberOfItems", fieldName.q());
				
				for(int item = 0; item < lineItems.ItemCount(); item++) {
					for(int field = 0; field < base.Cache.Count(); field++) {
						if(this.dt(this.GetLevel3FieldValue(item, field)) > 0) {
							fieldName.Set(this.GetLevel3FieldName(field));
							fieldName.AppendNumber(item + 1);
							this.t(fieldName.q(), this.GetLevel3FieldValue(item, field));
						}
						
					}
					
				}
				
				
			} else {
				// Without ItemsXml, "0" is sent as the item count, so the field is always present.
				this.t("NumberOfItems", "0");
			}
			
			
			this.SubmitTransaction();
			
			// The reply is parsed as slash-delimited values, which also sets the response flag.
			this.SendSlashDelimitedRequest(gatewayResponse.hW());
			
			return result;
		}


		protected internal int ProcessCardAuthorization() {
			int result = 0;
			
			// For transaction types 3 and 5, CardData.hf() is called and the billing and shipping
			// data are reset, so those fields come out empty in the merge below.
			if((this.bo() == 3) || (this.bo() == 5)) {
				CardData.hf();
				AddressInfo.Reset();
				ShippingInfo.Reset();
				
			}
			
			
			TextBuilder savedTrack = new TextBuilder();
			// When track data is present, the field-9 name gets the hex result that HashBuilder
			// produces from it. The track is then cleared during the merge, so GetFieldValue(9)
			// yields "" and, with empty values skipped, the raw track is not also sent under that
			// name.
			if(this.dt(CardData.GetTrackData()) > 0) {
				savedTrack.Set(CardData.GetTrackData());
				HashBuilder hash = new HashBuilder();
				hash.SetValue(CardData.GetTrackData());
				hash.ToHex();
				
				this.t(this.GetFieldName(9), hash.GetResult());
				CardData.SetTrackData("");
			}
			
			
			this.MergeLevelOneFields(false);
			
			this.MergeLevelTwoFields(false);
			
			if(this.ItemsXml.Length() > 0) {
				TextBuilder fieldName = new TextBuilder();
				lineItems.ParseXml(this.ItemsXml.q());
				// Line-item fields are numbered from 1, as in ProcessItemizedTransaction, but no
				// NumberOfItems field is sent. The special name/value pairs held by lineItems
				// follow.
				for(int item = 0; item < lineItems.ItemCount(); item++) {
					for(int field = 0; field < base.Cache.Count(); field++) {
						if(this.dt(this.GetLevel3FieldValue(item, field)) > 0) {
							fieldName.Set(this.GetLevel3FieldName(field));
							fieldName.AppendNumber(item + 1);
							this.t(fieldName.q(), this.GetLevel3FieldValue(item, field));
						}
						
					}
					
				}
				
				
				for(int special = 0; special < lineItems.SpecialFieldCount(); special++) {
					this.t(lineItems.GetSpecialFieldName(special), lineItems.GetSpecialFieldValue(special));
				}
				
			}
			
			
			// The original track data is restored before sending, so CardData is unchanged once
			// this method returns.
			CardData.SetTrackData(savedTrack.q());
			
			
			this.SubmitTransaction();
			
			
			// The reply is parsed as a query string, and CopyTo is then called on gatewayResponse.
			this.SendLevelThreeRequest(gatewayResponse.hW());
			
			gatewayResponse.CopyTo();
			
			return result;
		}


		protected internal int ProcessCodeTransaction() {
			int result = 0;
			
			// Both merges include empty values, so every named field is sent even when it has no
			// content.
			this.MergeLevelOneFields(true);
			
			this.MergeLevelTwoFields(true);
			
			// The two card-code flags come from GetCvvPresence: 2 sets codeIllegible to true, 3
			// sets noCodeOnCard to true, and any other value sends both as false.
			if(((CardEntry) CardData).GetCvvPresence() == 2) {
				this.t("codeIllegible", "true");
				this.t("noCodeOnCard", "false");
			} else if(((CardEntry) CardData).GetCvvPresence() == 3) {
				this.t("codeIllegible", "false");
				this.t("noCodeOnCard", "true");
			} else {
				this.t("codeIllegible", "false");
				this.t("noCodeOnCard", "false");
			}
			
			
			TextBuilder url = new TextBuilder();
			
			// The base.GetNameOnCard() value is used here as the service address. A value ending
			// in "gateway.asmx" gets a "/" added, and any value ending in "/" then gets the Keys
			// entry for bo() appended; for example, ".../gateway.asmx" with key K becomes
			// ".../gateway.asmx/K". DispatchTransaction puts the saved value back afterwards.
			url.Set(base.GetNameOnCard());
			if(url.EndsWith("gateway.asmx") == true) {
				url.e("/");
			}
			
			
			if(url.EndsWith("/") == true) {
				url.e(base.Keys.Get(this.bo()));
			}
			
			
			base.FindNameOnCard(url.q());
			
			this.SubmitTransaction();
			
			TextBuilder response = new TextBuilder();
			
			
			response.Set(gatewayResponse.hW());
			// The reply text is passed through ByteArrayCopier.G with 9 before it is examined.
			response.Set(PaymentGateway.ByteArrayCopier.G(9, response.q()));
			
			
			int position = response.IndexOf("<string");
			
			
			// A reply without "<string" is treated as slash-delimited values.
			if(position == -1) {
				this.SendSlashDelimitedRequest(response.q());
			} else {
				try {
					// An XML reply is loaded into a DOM, and the Code and Message nodes under
					// /string/Response are stored as reply fields 0 and 1. A code of "856" sets
					// the response flag. Any EngineException raised while reading the XML is
					// ignored, leaving the fields that were stored before it.
					XmlDocument document = new XmlDocument(null, new Object());
					document.Reset();
					document.SetBuildDom(true);
					document.de(response.q());
					document.SelectPath("/string/Response/Code");
					this.OnFieldParsed(0, document.GetText());
					if(this.e(gatewayResponse.ht(), "856") == 0) gatewayResponse.SetFlag(true);
					document.SelectPath("/string/Response/Message");
					this.OnFieldParsed(1, document.GetText());
				} catch (EngineException) {
				}
				
			}
			
			
			this.UpdateResponseStatus();
			return result;
		}

	}

}
