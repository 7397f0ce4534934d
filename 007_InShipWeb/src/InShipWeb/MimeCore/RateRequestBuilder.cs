/*
 * Holds the shipment settings for a freight rate request and writes the request sections that
 * subclasses assemble into a SOAP body. These settings include the contacts, third-party payor,
 * option bitmasks, commodities, notifications, COD, overseas leg and handling units. Resolve reads
 * and writes these settings by field name, and Reset returns them to defaults. A subclass calls
 * WriteAddress, WritePaymentInfo, WriteHandlingUnits, WriteCommodities and WriteServiceOptions,
 * then sends the request, runs ParseFaultErrors, and stores parsed results in rateItems,
 * totalCharge, billableWeight and dimensionalWeight. WriteCommodities sets hasDangerousGoods,
 * which WriteServiceOptions reads, so commodities must be written first.
 */
namespace MimeCore
{
	using System;

	internal class RateRequestBuilder : UpsRequest
	{
		/// <summary>
		/// Bitmask tested in WritePickupOptions: 1 holiday, 2 inside, 4 lift gate, 8 residential,
		/// 16 weekend. For example, 6 writes the inside and lift-gate indicators.
		/// </summary>
		private int pickupOptions = 0;

		/// <summary>
		/// Bitmask tested in WriteDeliveryOptions: the same bits as pickupOptions, plus 32 for
		/// call-before-delivery.
		/// </summary>
		private int deliveryOptions = 0;

		/// <summary>
		/// Index passed to CodeTables.GetUnitFormatCode for the COD billing option code.
		/// </summary>
		private int codBillingOption = 0;

		/// <summary>
		/// Set by WriteCommodities when a commodity's GetIsDocument is true, and cleared only by
		/// Reset. While it is set, WriteDangerousGoods requires the HazMat contact name and phone.
		/// </summary>
		private bool hasDangerousGoods = false;

		/// <summary>
		/// ServiceLabel entries that a subclass fills from the rate reply.
		/// </summary>
		protected internal ObjectList rateItems = new ObjectList();

		/// <summary>
		/// CommodityItem entries, cast back in WriteCommodities.
		/// </summary>
		protected internal ObjectList commodities = new ObjectList();

		protected internal ObjectList defaultBilling = new ObjectList();

		protected internal ObjectList secondaryAddress = new ObjectList();

		/// <summary>
		/// StatusRecord entries, cast back in WriteEmailNotifications.
		/// </summary>
		protected internal ObjectList specialServices = new ObjectList();

		private TextBuffer senderTown = new TextBuffer();

		private TextBuffer recipientTown = new TextBuffer();

		private TextBuffer senderAddress3 = new TextBuffer();

		private TextBuffer recipientAddress3 = new TextBuffer();

		private TextBuffer payorAddress3 = new TextBuffer();

		private TextBuffer payorTown = new TextBuffer();

		private TextBuffer piecesToSort = new TextBuffer();

		private TextBuffer handlingCharge = new TextBuffer();

		private TextBuffer undeliverableEmail = new TextBuffer();

		private TextBuffer codRemitToTown = new TextBuffer();

		private TextBuffer shipDate = new TextBuffer();

		private TextBuffer hazMatContactName = new TextBuffer();

		private TextBuffer hazMatContactPhone = new TextBuffer();

		private NoteRecord overseasLeg = new NoteRecord();

		private Address2 senderContact = new Address2();

		private Address2 recipientContact = new Address2();

		private AddressData codRemitToAddress = new AddressData();

		private Address2 codRemitToContact = new Address2();

		private PostalAddress thirdPartyPayor = new PostalAddress();

		protected internal TextBuffer billableWeight = new TextBuffer();

		protected internal TextBuffer totalCharge = new TextBuffer();

		protected internal TextBuffer dimensionalWeight = new TextBuffer();

		protected internal TextBuffer requestOption = new TextBuffer();

		/// <summary>
		/// Semicolon-separated handling-unit entries of the form code:quantity, parsed by
		/// WriteHandlingUnits.
		/// </summary>
		private TextBuffer handlingUnits = new TextBuffer();

		private TextBuffer codRemitToAddress3 = new TextBuffer();

		public RateRequestBuilder(object config, object context) : base(config, context)
		{
		}

		public ObjectList GetPackages()
		{
			return this.rateItems;
		}

		public ObjectList GetBillToAddress()
		{
			return this.defaultBilling;
		}

		public ObjectList GetShipFromAddress()
		{
			return this.commodities;
		}

		public ObjectList GetShipToAddress()
		{
			return this.secondaryAddress;
		}

		public ObjectList GetCredentials()
		{
			return this.specialServices;
		}

		public string IsCertified()
		{
			return this.billableWeight.q();
		}

		public string GetRawPayload()
		{
			return this.totalCharge.q();
		}

		public string GetAccessLicense()
		{
			return this.dimensionalWeight.q();
		}

		public int GetCodAmount()
		{
			return this.codBillingOption;
		}

		public NoteRecord GetCodFundsCode()
		{
			return this.overseasLeg;
		}

		public string GetCurrencyCode()
		{
			return this.senderAddress3.q();
		}

		public string ShouldIncludeDetails()
		{
			return this.senderTown.q();
		}

		public string GetResponseXml()
		{
			return this.recipientAddress3.q();
		}

		public string GetRequestXml()
		{
			return this.recipientTown.q();
		}

		public void SetCodBillingOption(int value)
		{
			this.codBillingOption = value;
		}

		public void SetPackageDimensions(NoteRecord value)
		{
			this.overseasLeg = value;
		}

		public string GetPickupType()
		{
			return this.handlingUnits.q();
		}

		public void SetHandlingUnits(string value)
		{
			this.handlingUnits.SetText(value);
		}

		/// <summary>
		/// These getters return parts of senderContact and recipientContact. For example,
		/// GetShipToCity returns the sender contact's GetPhone value and GetShipToPhone returns the
		/// recipient contact's GetPhone value.
		/// </summary>
		public Address2 GetShipToName()
		{
			return this.senderContact;
		}

		public string GetShipToCity()
		{
			return this.senderContact.GetPhone();
		}

		public string GetShipToState()
		{
			return this.senderContact.GetEmail();
		}

		public string GetShipToPostalCode()
		{
			return this.senderContact.GetCompany();
		}

		public void SetPayerContact(Address2 value)
		{
			this.senderContact = value;
		}

		public void SetPayerEmail(string value)
		{
			this.senderContact.SetPhone(value);
		}

		public Address2 GetShipToCountry()
		{
			return this.recipientContact;
		}

		public string GetShipToPhone()
		{
			return this.recipientContact.GetPhone();
		}

		public string GetShipFromName()
		{
			return this.recipientContact.GetEmail();
		}

		public string GetShipFromCity()
		{
			return this.recipientContact.GetCompany();
		}

		public void SetShipperContact(Address2 value)
		{
			this.recipientContact = value;
		}

		public void SetShipperEmail(string value)
		{
			this.recipientContact.SetPhone(value);
		}

		public AddressData GetShipFromState()
		{
			return this.codRemitToAddress;
		}

		public void SetRemitToBilling(AddressData value)
		{
			this.codRemitToAddress = value;
		}

		public Address2 GetShipFromPostalCode()
		{
			return this.codRemitToContact;
		}

		public void SetRemitToContact(Address2 value)
		{
			this.codRemitToContact = value;
		}

		/// <summary>
		/// These getters return parts of the third-party payor; WritePaymentInfo uses them when the
		/// billing option is 1.
		/// </summary>
		public PostalAddress GetShipFromCountry()
		{
			return this.thirdPartyPayor;
		}

		public string GetShipFromPhone()
		{
			return this.thirdPartyPayor.City();
		}

		public string GetServiceOption()
		{
			return this.thirdPartyPayor.State();
		}

		public string GetSpecialServices()
		{
			return this.thirdPartyPayor.PostalCode();
		}

		public string GetAccessLicenseNumber()
		{
			return this.thirdPartyPayor.Country();
		}

		public string GetPassword()
		{
			return this.thirdPartyPayor.Name();
		}

		public string GetUsername()
		{
			return this.thirdPartyPayor.Street();
		}

		public string GetWarnings()
		{
			return this.thirdPartyPayor.Fr();
		}

		/// <summary>
		/// Returns the payor's Code value as an int. WritePaymentInfo uses it as the billing
		/// option. It is separate from base.GetWeightUnit, which returns text.
		/// </summary>
		public int GetWeightUnit()
		{
			return this.thirdPartyPayor.Code();
		}

		public void SetServiceDetails(PostalAddress value)
		{
			this.thirdPartyPayor = value;
		}

		public string GetShipDate()
		{
			return this.shipDate.q();
		}

		public string GetHazMatContactName()
		{
			return this.hazMatContactName.q();
		}

		public void SetHazMatContactName(string value)
		{
			this.hazMatContactName.SetText(value);
		}

		public string GetHazMatContactPhone()
		{
			return this.hazMatContactPhone.q();
		}

		public void SetHazMatContactPhone(string value)
		{
			this.hazMatContactPhone.SetText(value);
		}

		public string GetRequestOption()
		{
			if(this.I(this.requestOption.q(), "1") == 0 || this.I(this.requestOption.q(), "2") == 0)
			{
				return this.requestOption.q();
			}
			else
			{
				return "1";
			}
		}

		/// <summary>
		/// Clears results, lists, text fields and option flags, then runs the base reset last.
		/// defaultBilling and secondaryAddress are not cleared here.
		/// </summary>
		public override void Reset()
		{
			this.rateItems.Clear();
			this.commodities.Clear();
			this.specialServices.Clear();
			this.billableWeight.Clear();
			this.totalCharge.Clear();
			this.CodAmount.Clear();
			this.dimensionalWeight.Clear();
			this.handlingUnits.Clear();
			base.Warnings.Clear();
			this.overseasLeg.Reset();
			this.thirdPartyPayor.Fv();
			this.senderAddress3.Clear();
			this.recipientAddress3.Clear();
			this.senderTown.Clear();
			this.recipientTown.Clear();
			this.payorAddress3.Clear();
			this.payorTown.Clear();
			this.senderContact.ClearAll();
			this.recipientContact.ClearAll();
			this.codRemitToAddress.Fq();
			this.codRemitToContact.ClearAll();
			this.requestOption.Clear();
			this.piecesToSort.SetText("");
			this.undeliverableEmail.SetText("");
			this.codRemitToAddress3.SetText("");
			this.codRemitToTown.SetText("");
			this.handlingCharge.SetText("");
			this.shipDate.SetText("");
			this.hazMatContactName.SetText("");
			this.hazMatContactPhone.SetText("");
			base.Warnings.SetText("");
			this.pickupOptions = 0;
			this.deliveryOptions = 0;
			this.codBillingOption = 0;
			this.CodFundsCode = 0;
			this.hasDangerousGoods = false;
			base.Reset();
		}

		/// <summary>
		/// Dispatches on the field name. When field.y() holds, the current value is returned as
		/// text; otherwise the field's value is stored and an empty string is returned. Names not
		/// listed here go to base.Resolve.
		/// </summary>
		protected internal override string Resolve(FieldReader field)
		{
			if(field.A("Warning"))
			{
				// Warning has no setter branch, so a non-y() access falls through and returns an
				// empty string.
				if(field.y())
				{
					return base.Warnings.q();
				}
			}
			else if(field.A("SenderAddress3"))
			{
				if(field.y())
				{
					return this.senderAddress3.q();
				}

				this.senderAddress3.SetText(field.b());
			}
			else if(field.A("RecipientAddress3"))
			{
				if(field.y())
				{
					return this.recipientAddress3.q();
				}

				this.recipientAddress3.SetText(field.b());
			}
			else if(field.A("SenderTown"))
			{
				if(field.y())
				{
					return this.senderTown.q();
				}

				this.senderTown.SetText(field.d());
			}
			else if(field.A("RecipientTown"))
			{
				if(field.y())
				{
					return this.recipientTown.q();
				}

				this.recipientTown.SetText(field.d());
			}
			else if(field.A("PayorAddress3"))
			{
				if(field.y())
				{
					return this.payorAddress3.q();
				}

				this.payorAddress3.SetText(field.d());
			}
			else if(field.A("PayorTown"))
			{
				if(field.y())
				{
					return this.payorTown.q();
				}

				this.payorTown.SetText(field.d());
			}
			else if(field.A("PickupOptions"))
			{
				if(field.y())
				{
					return ("" + this.pickupOptions);
				}

				// Stored as an int from field.K(); the read branch returns it as decimal text, for
				// example "6".
				this.pickupOptions = field.K();
			}
			else if(field.A("DeliveryOptions"))
			{
				if(field.y())
				{
					return ("" + this.deliveryOptions);
				}

				this.deliveryOptions = field.K();
			}
			else if(field.A("CurrencyCode"))
			{
				if(field.y())
				{
					return base.GetCurrencyCode();
				}

				this.SetCurrencyCode(field.d());
			}
			else if(field.A("WeightUnit"))
			{
				if(field.y())
				{
					return base.GetWeightUnit();
				}

				this.SetWeightUnit(field.d());
			}
			else if(field.A("PiecesToSort"))
			{
				if(field.y())
				{
					return this.piecesToSort.q();
				}

				this.piecesToSort.SetText(field.b());
			}
			else if(field.A("UndeliverableEmail"))
			{
				if(field.y())
				{
					return this.undeliverableEmail.q();
				}

				this.undeliverableEmail.SetText(field.b());
			}
			else if(field.A("CODRemitToAddress3"))
			{
				if(field.y())
				{
					return this.codRemitToAddress3.q();
				}

				this.codRemitToAddress3.SetText(field.b());
			}
			else if(field.A("CODRemitToTown"))
			{
				if(field.y())
				{
					return this.codRemitToTown.q();
				}

				this.codRemitToTown.SetText(field.b());
			}
			else if(field.A("HandlingCharge"))
			{
				if(field.y())
				{
					return this.handlingCharge.q();
				}

				this.handlingCharge.SetText(field.b());
			}
			else if(field.A("ShipDate"))
			{
				if(field.y())
				{
					return this.shipDate.q();
				}

				this.shipDate.SetText(field.b());
			}
			else if(field.A("RequestOption"))
			{
				if(field.y())
				{
					// Reads return the value from GetRequestOption, not the raw stored text.
					return this.GetRequestOption();
				}

				this.requestOption.SetText(field.b());
			}
			else
			{
				return base.Resolve(field);
			}

			return "";
		}

		/// <summary>
		/// Writes a tag block in a fixed order. AddressLine line1, City and CountryCode are always
		/// written. The second and third AddressLine, StateProvinceCode, Town, PostalCode, Phone
		/// and EMailAddress are written only when Lv of the value is positive.
		/// </summary>
		protected internal void WriteAddress(XmlRequestWriter writer, string tag, string name, string line1, string line2, string line3, string city, string state, string town, string postalCode, string countryCode, string phone, string email)
		{
			writer.xb(tag);
			writer.Ev("Name", name);
			writer.xb("Address");
			writer.Ev("AddressLine", line1);

			if(((LicenseChecker)(this)).Lv(line2) > 0)
			{
				writer.Ev("AddressLine", line2);
			}

			if(((LicenseChecker)(this)).Lv(line3) > 0)
			{
				writer.Ev("AddressLine", line3);
			}

			writer.Ev("City", city);

			if(((LicenseChecker)(this)).Lv(state) > 0)
			{
				writer.Ev("StateProvinceCode", state);
			}

			if(((LicenseChecker)(this)).Lv(town) > 0)
			{
				writer.Ev("Town", town);
			}

			if(((LicenseChecker)(this)).Lv(postalCode) > 0)
			{
				writer.Ev("PostalCode", postalCode);
			}

			writer.Ev("CountryCode", countryCode);
			writer.xI("Address");

			// Only the ShipFrom block repeats the name as AttentionName.
			if(this.I(tag, "ShipFrom") == 0)
			{
				writer.Ev("AttentionName", name);
			}

			if(((LicenseChecker)(this)).Lv(phone) > 0)
			{
				this.WritePhone(writer, phone);
			}

			if(((LicenseChecker)(this)).Lv(email) > 0)
			{
				writer.Ev("EMailAddress", email);
			}

			writer.xI(tag);
		}

		/// <summary>
		/// Splits the text at the dash: "555-1234" gives Number "555" and Extension "1234". Text
		/// with no dash is written whole as Number with no Extension.
		/// </summary>
		protected internal void WritePhone(XmlRequestWriter writer, string phone)
		{
			writer.xb("Phone");
			TextBuffer buffer = new TextBuffer();
			buffer.SetText(phone);
			string number = phone;
			string extension = "";
			int dash = buffer.IndexOf("-");

			if(dash > -1)
			{
				extension = buffer.SubstringFrom(dash + 1);
				buffer.Crop(0, dash);
				number = buffer.q();
			}

			writer.Ev("Number", number);

			if(((LicenseChecker)(this)).Lv(extension) > 0)
			{
				writer.Ev("Extension", extension);
			}

			writer.xI("Phone");
		}

		/// <summary>
		/// Cuts text at each separator and adds each trimmed piece to the list, skipping empty
		/// pieces. With ';', "A:2;;B:1" adds "A:2" and "B:1". A trailing piece without a separator
		/// is added by the check after the loop.
		/// </summary>
		protected internal void SplitValues(CodeList list, string text, char separator)
		{
			list.ES();
			TextBuffer source = new TextBuffer();
			TextBuffer item = new TextBuffer();
			source.SetText(text);

			for(int i = 0; i < source.Length(); i++)
			{
				char ch = source.CharAt(i);

				if(ch == separator)
				{
					if(item.Length() == 0)
					{
						continue;
					}

					item.Trim();
					list.Lv(item.q());
					item.Clear();
				}
				else
				{
					item.AppendChar(ch);
				}
			}

			if(item.Length() > 0)
			{
				item.Trim();
				list.Lv(item.q());
			}
		}

		protected internal string GetWeightUnit2()
		{
			if(this.I(base.GetWeightUnit(), "LBS") == 0)
			{
				return "IN";
			}
			else
			{
				return "CM";
			}
		}

		/// <summary>
		/// Returns quietly when the faultcode lookup raises EngineException. Otherwise it always
		/// ends by throwing EngineException 527. The exception message holds the fault code and
		/// fault string, plus one Severity, Error Code and Description line per error detail.
		/// </summary>
		protected internal void ParseFaultErrors()
		{
			string faultPath = "/soapenv:Envelope/soapenv:Body/soapenv:Fault/faultcode";
			TextBuffer message = new TextBuffer();

			try
			{
				avi.LT(faultPath);
			}
			catch(EngineException)
			{
				return;
			}

			string faultCode = this.Fv("/soapenv:Envelope/soapenv:Body/soapenv:Fault/faultcode");
			string faultString = this.Fv("/soapenv:Envelope/soapenv:Body/soapenv:Fault/faultstring");
			int errorCount = 0;
			message.Append("Fault Code: ");
			message.Append(faultCode);
			message.Append("Fault String: ");
			message.Append(faultString);

			try
			{
				avi.LT("/soapenv:Envelope/soapenv:Body/soapenv:Fault/detail/err:Errors");
				// errorCount stays 0 when the Errors lookup fails, so the message then has no
				// detail section.
				errorCount = avi.LH();
			}
			catch(EngineException)
			{
			}

			if(errorCount > 0) message.Append("\r\n\r\nError Detail:");

			for(int i = 1; i <= errorCount; i++)
			{
				// The loop counts from 1, while S takes the 0-based index i - 1.
				string severity = this.S("/soapenv:Envelope/soapenv:Body/soapenv:Fault/detail/err:Errors/err:ErrorDetail", i - 1, "/Severity");
				string code = this.S("/soapenv:Envelope/soapenv:Body/soapenv:Fault/detail/err:Errors/err:ErrorDetail", i - 1, "/err:PrimaryErrorCode/err:Code");
				string description = this.S("/soapenv:Envelope/soapenv:Body/soapenv:Fault/detail/err:Errors/err:ErrorDetail", i - 1, "/err:PrimaryErrorCode/err:Description");
				message.Append("\r\n\nSeverity: [");
				message.Append(severity);
				message.Append("] ");
				message.Append("Error Code: [");
				message.Append(code);
				message.Append("] ");
				message.Append("Description: [");
				message.Append(description);
				message.Append("]");
			}

			throw new EngineException(527, message.q());
		}

		protected internal void WritePaymentInfo(XmlRequestWriter writer)
		{
			writer.xb("PaymentInformation");
			// The payor's Code picks the payer data. 0 uses the sender contact with UpsRequest's
			// ShipFrom members, 2 uses the recipient contact with UpsRequest's ShipTo members, and
			// 1 uses the third-party payor with payorAddress3 and payorTown. Any other value
			// writes no Payer block, though ShipmentBillingOption is still written.
			int billingOption = this.GetWeightUnit();

			if(billingOption == 0)
			{
				this.WriteAddress(writer, "Payer", this.senderContact.GetPhone(), base.ShipFromAddress.Lw(), base.ShipFromAddress.LZ(), this.senderAddress3.q(), base.GetShipFromState(), base.GetShipFromCountry(), this.senderTown.q(), base.GetShipFromPhone(), base.GetShipFromPostalCode(), this.GetShipToPostalCode(), this.GetShipToState());
			}
			else if(billingOption == 2)
			{
				this.WriteAddress(writer, "Payer", this.recipientContact.GetPhone(), base.GetShipToName(), base.GetShipToCity(), this.recipientAddress3.q(), base.GetShipToState(), base.GetShipToCountry(), this.recipientTown.q(), base.GetShipToPhone(), base.GetShipToPostalCode(), this.GetShipFromCity(), this.GetShipFromName());
			}
			else if(billingOption == 1)
			{
				this.WriteAddress(writer, "Payer", this.GetWarnings(), this.GetShipFromPhone(), this.GetServiceOption(), this.payorAddress3.q(), this.GetSpecialServices(), this.GetPassword(), this.payorTown.q(), this.GetUsername(), this.GetAccessLicenseNumber(), "", "");
			}

			writer.xb("ShipmentBillingOption");
			writer.Ev("Code", CodeTables.GetChargeTypeCode(billingOption));
			writer.xI("ShipmentBillingOption");
			writer.xI("PaymentInformation");
		}

		/// <summary>
		/// When rawValues is false, the Weight, CommodityValue and NMFCCommodity parts are written
		/// in full. When it is true, the weight precision and customs duty are passed to j and n,
		/// and a single NMFCCommodityCode is written. NumberOfPieces is written only for a count
		/// above 0.
		/// </summary>
		protected internal void WriteCommodities(XmlRequestWriter writer, bool rawValues)
		{
			for(int i = 0; i < this.commodities.H(); i++)
			{
				CommodityItem item = (CommodityItem)this.commodities.Z(i);
				writer.xb("Commodity");
				writer.Ev("Description", item.GetDescription());
				writer.xb("Weight");

				if(!rawValues)
				{
					writer.xb("UnitOfMeasurement");
					writer.Ev("Code", base.GetWeightUnit());
					writer.xI("UnitOfMeasurement");
					writer.Ev("Value", item.GetUnitWeight());
				}
				else
				{
					writer.j(item.GetUnitWeightPrecision());
				}

				writer.xI("Weight");

				if(item.GetNumberOfUnits() > 0)
				{
					writer.EH("NumberOfPieces", item.GetNumberOfUnits());
				}

				writer.xb("PackagingType");
				writer.Ev("Code", CodeTables.GetPackageUnitCode(item.GetItemCount()));
				writer.xI("PackagingType");

				// Setting the flag here is what later makes WriteServiceOptions require HazMat
				// contact data.
				if(item.GetIsDocument())
				{
					writer.xK("DangerousGoodsIndicator");
					this.hasDangerousGoods = true;
				}

				if(((LicenseChecker)(this)).Lv(item.GetCustomsDuty()) > 0)
				{
					writer.xb("CommodityValue");

					if(!rawValues)
					{
						writer.Ev("CurrencyCode", base.GetCurrencyCode());
						writer.Ev("MonetaryValue", item.GetCustomsDuty());
					}
					else
					{
						writer.n(item.GetCustomsDuty());
					}

					writer.xI("CommodityValue");
				}

				writer.Ev("FreightClass", item.GetCommodityCode());

				if(!rawValues)
				{
					writer.xb("NMFCCommodity");
					writer.Ev("PrimeCode", item.GetCommodityName());
					writer.Ev("SubCode", item.GetSupplementalCode());
					writer.xI("NMFCCommodity");
				}
				else
				{
					writer.Ev("NMFCCommodityCode", item.GetCommodityName());
				}

				writer.xI("Commodity");
			}
		}

		protected internal void WriteHandlingUnits(XmlRequestWriter writer)
		{
			CodeList units = new CodeList();
			this.SplitValues(units, this.handlingUnits.q(), ';');

			// At most the first two entries are written: "A:2;B:1;C:3" writes only A and B.
			for(int i = 0; i < units.EA() && i < 2; i++)
			{
				this.WriteHandlingUnit(writer, units.Lr(i));
			}
		}

		protected internal void WriteServiceOptions(XmlRequestWriter writer)
		{
			// The ShipmentServiceOptions block is skipped entirely when no list entry, option bit,
			// overseas leg, COD amount, dangerous-goods flag, sort quantity or handling charge is
			// present.
			bool nothingToWrite = this.specialServices.H() <= 0 && this.pickupOptions <= 0 && this.deliveryOptions <= 0 && this.overseasLeg.IsEmpty() && this.CodAmount.Length() <= 0 && !this.hasDangerousGoods && this.piecesToSort.Length() <= 0 && this.handlingCharge.Length() <= 0;

			if(!nothingToWrite)
			{
				writer.xb("ShipmentServiceOptions");
				this.WriteEmailNotifications(writer);
				this.WritePickupOptions(writer);
				this.WriteDeliveryOptions(writer);
				this.WriteOverseasLeg(writer);
				this.WriteCodOptions(writer);
				// Can throw EngineException 528 in the middle of writing when dangerous goods lack
				// contact data.
				this.WriteDangerousGoods(writer);
				this.WriteSortingAndSegregating(writer);
				this.WriteHandlingCharge(writer);
				writer.xI("ShipmentServiceOptions");
			}
		}

		protected internal void EnsureShipDate()
		{
			if(((LicenseChecker)(this)).Lv(this.GetShipDate()) == 0)
			{
				// Fills an empty ship date with today's local date as eight digits: year, month,
				// day.
				this.shipDate.SetText(DateTime.Now.ToString("yyyyMMdd"));
			}
		}

		private void WriteEmailNotifications(XmlRequestWriter writer)
		{
			// One record can yield up to four blocks, with type codes 001 to 004 chosen by its
			// flags in this order.
			for(int i = 0; i < this.specialServices.H(); i++)
			{
				StatusRecord notification = (StatusRecord)this.specialServices.Z(i);

				if(notification.IsFlagOne())
				{
					this.WriteEmailInformation(writer, "001", notification.GetLabel(), notification.GetDetail(), notification.GetNote());
				}

				if(notification.IsFlagFour())
				{
					this.WriteEmailInformation(writer, "002", notification.GetLabel(), notification.GetDetail(), notification.GetNote());
				}

				if(notification.IsFlagTwo())
				{
					this.WriteEmailInformation(writer, "003", notification.GetLabel(), notification.GetDetail(), notification.GetNote());
				}

				if(notification.IsFlag256())
				{
					this.WriteEmailInformation(writer, "004", notification.GetLabel(), notification.GetDetail(), notification.GetNote());
				}
			}
		}

		private void WritePickupOptions(XmlRequestWriter writer)
		{
			if(this.pickupOptions != 0)
			{
				writer.xb("PickupOptions");

				if((this.pickupOptions & 1) != 0)
				{
					writer.xK("HolidayPickupIndicator");
				}

				if((this.pickupOptions & 2) != 0)
				{
					writer.xK("InsidePickupIndicator");
				}

				if((this.pickupOptions & 4) != 0)
				{
					writer.xK("LiftGateRequiredIndicator");
				}

				if((this.pickupOptions & 8) != 0)
				{
					writer.xK("ResidentialPickupIndicator");
				}

				if((this.pickupOptions & 16) != 0)
				{
					writer.xK("WeekendPickupIndicator");
				}

				writer.xI("PickupOptions");
			}
		}

		private void WriteDeliveryOptions(XmlRequestWriter writer)
		{
			if(this.deliveryOptions != 0)
			{
				writer.xb("DeliveryOptions");

				if((this.deliveryOptions & 32) != 0)
				{
					writer.xK("CallBeforeDeliveryIndicator");
				}

				if((this.deliveryOptions & 1) != 0)
				{
					writer.xK("HolidayDeliveryIndicator");
				}

				if((this.deliveryOptions & 2) != 0)
				{
					writer.xK("InsideDeliveryIndicator");
				}

				if((this.deliveryOptions & 4) != 0)
				{
					writer.xK("LiftGateRequiredIndicator");
				}

				if((this.deliveryOptions & 8) != 0)
				{
					writer.xK("ResidentialDeliveryIndicator");
				}

				if((this.deliveryOptions & 16) != 0)
				{
					writer.xK("WeekendDeliveryIndicator");
				}

				writer.xI("DeliveryOptions");
			}
		}

		private void WriteOverseasLeg(XmlRequestWriter writer)
		{
			if(!this.overseasLeg.IsEmpty())
			{
				writer.xb("OverSeasLeg");
				writer.xb("Dimensions");

				// A non-empty footer value is written as Volume instead of Height, Length and
				// Width. The unit comes from GetWeightUnit2. Cube and CWT are each written only
				// when their value is present.
				if(((LicenseChecker)(this)).Lv(this.overseasLeg.GetFooter()) != 0)
				{
					writer.Ev("Volume", this.overseasLeg.GetFooter());
				}
				else
				{
					writer.EH("Height", this.overseasLeg.GetPriority());
					writer.EH("Length", this.overseasLeg.GetCount());
					writer.EH("Width", this.overseasLeg.GetOffset());
				}

				writer.xb("UnitOfMeasurement");
				writer.Ev("Code", this.GetWeightUnit2());
				writer.xI("UnitOfMeasurement");
				writer.xI("Dimensions");
				writer.xb("Value");

				if(((LicenseChecker)(this)).Lv(this.overseasLeg.GetTitle()) != 0)
				{
					writer.xb("Cube");
					writer.Ev("CurrencyCode", base.GetCurrencyCode());
					writer.Ev("MonetaryValue", this.overseasLeg.GetTitle());
					writer.xI("Cube");
				}

				if(((LicenseChecker)(this)).Lv(this.overseasLeg.GetBody()) != 0)
				{
					writer.xb("CWT");
					writer.Ev("CurrencyCode", base.GetCurrencyCode());
					writer.Ev("MonetaryValue", this.overseasLeg.GetBody());
					writer.xI("CWT");
				}

				writer.xI("Value");
				writer.xI("OverSeasLeg");
			}
		}

		private void WriteCodOptions(XmlRequestWriter writer)
		{
			// COD is written only when CodAmount has text. The payment method code comes from
			// CodFundsCode and the billing option code from codBillingOption.
			if(this.CodAmount.Length() > 0)
			{
				writer.xb("COD");
				writer.xb("CODValue");
				writer.Ev("CurrencyCode", base.GetCurrencyCode());
				writer.Ev("MonetaryValue", this.CodAmount.q());
				writer.xI("CODValue");
				writer.xb("CODPaymentMethod");
				writer.Ev("Code", CodeTables.GetUnitFlagCode(this.CodFundsCode));
				writer.xI("CODPaymentMethod");
				writer.xb("CODBillingOption");
				writer.Ev("Code", CodeTables.GetUnitFormatCode(this.codBillingOption));
				writer.xI("CODBillingOption");
				// The remit-to address counts as empty only when all four of Lw, FM, FL and FF
				// give zero. It then falls back to base.ShipFromAddress, and a remit-to contact
				// with an empty GetPhone value falls back to senderContact.
				bool remitToAddressEmpty = ((LicenseChecker)(this)).Lv(this.codRemitToAddress.Lw()) == 0 && ((LicenseChecker)(this)).Lv(this.codRemitToAddress.FM()) == 0 && ((LicenseChecker)(this)).Lv(this.codRemitToAddress.FL()) == 0 && ((LicenseChecker)(this)).Lv(this.codRemitToAddress.FF()) == 0;

				if(remitToAddressEmpty)
				{
					this.codRemitToAddress = base.ShipFromAddress;
				}

				if(((LicenseChecker)(this)).Lv(this.codRemitToContact.GetPhone()) == 0)
				{
					this.codRemitToContact = this.senderContact;
				}

				this.WriteAddress(writer, "RemitTo", this.codRemitToContact.GetPhone(), this.codRemitToAddress.Lw(), this.codRemitToAddress.LZ(), this.codRemitToAddress3.q(), this.codRemitToAddress.FM(), this.codRemitToAddress.FL(), this.codRemitToTown.q(), this.codRemitToAddress.FF(), this.codRemitToAddress.FE(), this.codRemitToContact.GetCompany(), this.codRemitToContact.GetEmail());
				writer.xI("COD");
			}
		}

		private void WriteDangerousGoods(XmlRequestWriter writer)
		{
			if(this.hasDangerousGoods)
			{
				// Throws EngineException 528 before writing anything when the HazMat contact name
				// or phone is empty.
				if(this.hazMatContactName.Length() == 0)
				{
					throw new EngineException(528, "The HazMatContactName is required for the dangerous goods.");
				}

				if(this.hazMatContactPhone.Length() == 0)
				{
					throw new EngineException(528, "The HazMatContactPhone is required for the dangerous goods.");
				}

				writer.xb("DangerousGoods");
				writer.Ev("Name", this.hazMatContactName.q());
				this.WritePhone(writer, this.hazMatContactPhone.q());
				writer.xI("DangerousGoods");
			}
		}

		private void WriteSortingAndSegregating(XmlRequestWriter writer)
		{
			if(this.piecesToSort.Length() > 0)
			{
				writer.xb("SortingAndSegregating");
				writer.Ev("Quantity", this.piecesToSort.q());
				writer.xI("SortingAndSegregating");
			}
		}

		private void WriteHandlingCharge(XmlRequestWriter writer)
		{
			TextBuffer percentage;

			if(this.handlingCharge.Length() > 0)
			{
				writer.xb("HandlingCharge");

				// A trailing "%" marks a percentage: "5%" writes Percentage "5". Any other text,
				// such as "12.50", becomes an Amount in the base currency.
				if(this.handlingCharge.EndsWith("%"))
				{
					percentage = new TextBuffer();
					percentage.SetText(this.handlingCharge.q());
					percentage.Crop(0, percentage.Length() - 1);
					writer.Ev("Percentage", percentage.q());
				}
				else
				{
					writer.xb("Amount");
					writer.Ev("CurrencyCode", base.GetCurrencyCode());
					writer.Ev("MonetaryValue", this.handlingCharge.q());
					writer.xI("Amount");
				}

				writer.xI("HandlingCharge");
			}
		}

		private void WriteEmailInformation(XmlRequestWriter writer, string typeCode, string customXml, string address, string text)
		{
			// Non-empty customXml is passed to n as it stands, and the address and text arguments
			// are then ignored.
			if(((LicenseChecker)(this)).Lv(customXml) > 0)
			{
				writer.n(customXml);
			}
			else
			{
				writer.xb("EMailInformation");
				writer.xb("EMailType");
				writer.Ev("Code", typeCode);
				writer.xI("EMailType");
				writer.xb("EMail");
				writer.Ev("EMailAddress", address);
				writer.Ev("EMailText", text);

				// The same undeliverableEmail value is added to every generated notification
				// block.
				if(this.undeliverableEmail.Length() > 0)
				{
					writer.Ev("UndeliverableEMailAddress", this.undeliverableEmail.q());
				}

				writer.xI("EMail");
				writer.xI("EMailInformation");
			}
		}

		private void WriteHandlingUnit(XmlRequestWriter writer, string entry)
		{
			CodeList parts = new CodeList();
			TextBuffer message = new TextBuffer();
			this.SplitValues(parts, entry, ':');
			// The first piece is the unit code and the second is the quantity; pieces after the
			// second are ignored. Fewer than two pieces, or a code that GetUnitCodeIndex does not
			// find, throws 528 naming the entry.
			int unitIndex = CodeTables.GetUnitCodeIndex(parts.Lr(0));

			if(parts.EA() < 2 || unitIndex < 0)
			{
				message.SetText("Invalid HandlingUnit data [");
				message.Append(entry);
				message.Append("].");
				throw new EngineException(528, message.q());
			}

			// Codes with index 0 to 3 go under HandlingUnitOne and higher ones under
			// HandlingUnitTwo. For example, "X:3" with index 2 writes HandlingUnitOne with
			// Quantity 3 and Type Code X.
			string tag = unitIndex < 4? "HandlingUnitOne" : "HandlingUnitTwo";
			writer.xb(tag);
			writer.Ev("Quantity", parts.Lr(1));
			writer.xb("Type");
			writer.Ev("Code", parts.Lr(0));
			writer.xI("Type");
			writer.xI(tag);
		}
	}
}
