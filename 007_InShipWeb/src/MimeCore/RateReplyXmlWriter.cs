/*
 * Builds the shipment-level and package-level parts of a shipping rate request and turns the rate
 * reply into CommodityLine records. Request state lives in the fields below and is set through the
 * accessor methods or through GetOptionValue. The Write methods read that state together with the
 * inherited specialServiceFlags mask and hand XML fragments to an XmlRequestWriter.
 * ValidateRequest reads the reply through path prefixes chosen by useSoap and refills RateReplies.
 * The Account and List entries of GetOptionValue index into RateReplies, so they only return data
 * after ValidateRequest has run. ResetRequest puts every field back to its default value.
 */
#pragma warning disable 1591

namespace MimeCore
{
	using System;
	using System.Net.Mail;
	using System.Xml.Schema;
	using System.Xml.Serialization;


	
	/// <summary>
	/// Holds the rate-specific request fields on top of FedExShipRequest. The same object is used
	/// both to write the request and to hold the parsed replies.
	/// </summary>
	internal class RateReplyXmlWriter : FedExShipRequest {
		/// <summary>
		/// Passed through DropoffTypeName to produce the CollectionType element of the
		/// shipment-level CodDetail.
		/// </summary>
		protected internal int CollectionType;
		protected internal int PackageCount;
		/// <summary>
		/// Value 1 writes both Date and PhoneNumber in HomeDeliveryPremiumDetail. Value 0 writes
		/// only PhoneNumber. Any other value writes neither.
		/// </summary>
		protected internal int HomeDeliveryPremiumType;
		protected internal int WeightUnits;
		/// <summary>
		/// Value 0 makes ValidateRequest read every RateReplyDetails entry; any other value builds
		/// a single reply. 15 and 16 suppress the COD collection amount, 15 also drops the
		/// dangerous-goods Accessibility element, and a nonzero value suppresses the shipment-level
		/// DRY_ICE type.
		/// </summary>
		protected internal int ShipmentMode;
		protected internal AddressData Sender = new AddressData();
		protected internal AddressData Recipient = new AddressData();
		protected internal TrackingOption FreightGuarantee = new TrackingOption();
		protected internal PostalAddress Payor = new PostalAddress();
		/// <summary>
		/// Filled only by ValidateRequest and emptied by ResetRequest. GetOptionValue reads entries
		/// by position.
		/// </summary>
		protected internal ObjectList RateReplies = new ObjectList();
		protected internal TextBuffer CodAmount = new TextBuffer();
		/// <summary>
		/// ResetRequest sets this to "USD". It supplies the Currency element for the COD amount,
		/// the package COD amount and InsuredValue.
		/// </summary>
		protected internal TextBuffer CurrencyCode = new TextBuffer();
		protected internal TextBuffer HomeDeliveryDate = new TextBuffer();
		protected internal TextBuffer PhoneNumber = new TextBuffer();
		protected internal TextBuffer DeclaredValue = new TextBuffer();
		protected internal TextBuffer CustomerTransactionId = new TextBuffer();
		/// <summary>
		/// ResetRequest sets this to "16". It is read and written only through the "APIVersion"
		/// option.
		/// </summary>
		protected internal TextBuffer ApiVersion = new TextBuffer();
		public RateReplyXmlWriter(object owner, object context) : base(owner, context){
		}
		/// <summary>
		/// The accessors below do not follow their names. GetCurrencyCode returns Sender, IsCertify
		/// returns Recipient, GetVolumeUnit returns ShipmentMode and PaymentTypeName sets it, and
		/// WeightUnitCode sets CurrencyCode. Read each body before using one.
		/// </summary>
		public ObjectList GetClientAccount() {
			return RateReplies;
		}
		
		public AddressData IsCertify() {
			return this.Recipient;
		}
				
		public AddressData GetCurrencyCode() {
			return this.Sender;
		}
		public void SetRecipient(AddressData value) {
			this.Recipient = value;
		}
		public void SetSender(AddressData value) {
			this.Sender = value;
		}
		
		public void SetFreightGuarantee(TrackingOption value) {
			FreightGuarantee = value;
		}
		
		public TrackingOption GetServerUrl() {
			return FreightGuarantee;
		}
		
		public PostalAddress GetAlternateKey() {
			return Payor;
		}
		public virtual void SetPayor(PostalAddress value) {
			Payor = value;
		}
		public string GetAlternatePassword() {
			return CodAmount.q();
		}
		
		public int GetAlternateProductId() {
			return CollectionType;
		}
		/// <summary>
		/// Returns the CurrencyCode text. The Currency elements in COD and InsuredValue are filled
		/// through this call.
		/// </summary>
		public string GetRequestXml() {
			return CurrencyCode.q();
		}
		
		public int GetResponseXml() {
			return PackageCount;
		}
		public string GetShipDate() {
			return this.HomeDeliveryDate.q();
		}
		
		public string GetShipTime() {
			return this.PhoneNumber.q();
		}
		
		public int GetLengthUnit() {
			return HomeDeliveryPremiumType;
		}
		public string GetApiVersion() {
			return this.DeclaredValue.q();
		}
		
		public int GetWeightUnit() {
			return WeightUnits;
		}
		
		/// <summary>
		/// Returns ShipmentMode. Several write conditions test this call rather than the field
		/// itself.
		/// </summary>
		public int GetVolumeUnit() {
			return ShipmentMode;
		}
		public string GetNotificationText() {
			return this.CustomerTransactionId.q();
		}
		/// <summary>
		/// Stores the COD amount text. WriteCodDetail writes a CodCollectionAmount only when this
		/// text is non-empty.
		/// </summary>
		public void CountryCodeValue(string value) {
			CodAmount.SetText(value);
		}
		
		public void ServiceName(int value) {
			CollectionType = value;
		}
		
		public void ReferenceTypeName(int value) {
			PackageCount = value;
		}
		/// <summary>
		/// Sets CurrencyCode. GetOptionValue calls this when the "CurrencyCode" option is assigned.
		/// </summary>
		public void WeightUnitCode(string value) {
			CurrencyCode.SetText(value);
		}
		public void SetHomeDeliveryDate(string value) {
			this.HomeDeliveryDate.SetText(value);
		}
		public void SetPhoneNumber(string value) {
			this.PhoneNumber.SetText(value);
		}
		
		public void SpecialServiceName(int value) {
			HomeDeliveryPremiumType = value;
		}
		public void SetDeclaredValue(string value) {
			this.DeclaredValue.SetText(value);
		}
		
		public void SetWeightUnits(int value) {
			WeightUnits = value;
		}
		
		public void PaymentTypeName(int value) {
			ShipmentMode = value;
		}
		public void SetCustomerTransactionId(string value) {
			this.CustomerTransactionId.SetText(value);
		}
		/// <summary>
		/// Produces one SpecialServiceTypes element for each bit of specialServiceFlags that is
		/// set, in a fixed order. Several bits can be set at once, and each element is written
		/// independently.
		/// </summary>
		protected internal void WriteSpecialServiceTypes(XmlRequestWriter writer) {
			bool skip = (specialServiceFlags & FlagValues.G) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>BROKER_SELECT_OPTION</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.M) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>CALL_BEFORE_DELIVERY</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aud) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>COD</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>CUSTOM_DELIVERY_WINDOW</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.F) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>DANGEROUS_GOODS</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.x) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>DO_NOT_BREAK_DOWN_PALLETS</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.C) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>DO_NOT_STACK_PALLETS</SpecialServiceTypes>\r\n");
			}
			// DRY_ICE at shipment level needs the flag set and ShipmentMode equal to 0. For
			// example, with the flag set and ShipmentMode 3 the element is left out here.
			// WriteRequestedPackageLineItem may still mark the package for dry ice.
			skip = (specialServiceFlags & FlagValues.O) == 0L || this.GetVolumeUnit() != 0;
			if (!skip) {
				writer.n("<SpecialServiceTypes>DRY_ICE</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.u) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>EAST_COAST_SPECIAL</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aue) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>ELECTRONIC_TRADE_DOCUMENTS</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auf) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>EMAIL_NOTIFICATION</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auh) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>FOOD</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aui) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>FREIGHT_GUARANTEE</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auj) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>FUTURE_DAY_SHIPMENT</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auk) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>HOLD_AT_LOCATION</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aum) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>HOME_DELIVERY_PREMIUM</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aun) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>INSIDE_DELIVERY</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auo) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>INSIDE_PICKUP</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aul) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>INTERNATIONAL_CONTROLLED_EXPORT_SERVICE</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.Md) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>INTERNATIONAL_TRAFFIC_IN_ARMS_REGULATIONS</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aup) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>LIFTGATE_DELIVERY</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auq) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>LIFTGATE_PICKUP</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aur) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>LIMITED_ACCESS_DELIVERY</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aus) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>LIMITED_ACCESS_PICKUP</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aut) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>PENDING_SHIPMENT</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auu) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>POISON</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auv) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>PROTECTION_FROM_FREEZING</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auw) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>RETURN_SHIPMENT</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.aux) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>SATURDAY_DELIVERY</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auy) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>SATURDAY_PICKUP</SpecialServiceTypes>\r\n");
			}
			skip = (specialServiceFlags & FlagValues.auz) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>TOP_LOAD</SpecialServiceTypes>\r\n");
			}
		}
		/// <summary>
		/// The whole CodDetail block depends on the same flag that produces the COD service type in
		/// WriteSpecialServiceTypes. Without that flag nothing is written.
		/// </summary>
		protected internal void WriteCodDetail(XmlRequestWriter writer) {
			bool skip = (specialServiceFlags & FlagValues.aud) == 0L;
			if (!skip) {
				writer.n("<CodDetail>\r\n");
				// The amount is written only when CodAmount is non-empty and ShipmentMode is
				// neither 15 nor 16. For example, amount "25.00" with mode 0 writes it, while the
				// same amount with mode 16 skips it.
				skip = !(CodAmount.Length() > 0 && ShipmentMode != 15) || ShipmentMode == 16;
				if (!skip) {
					writer.n("<CodCollectionAmount>\r\n");
					writer.Ev("Currency", this.GetRequestXml());
					writer.Ev("Amount", CodAmount.q());
					writer.n("</CodCollectionAmount>\r\n");
				}
				writer.Ev("CollectionType", this.DropoffTypeName(CollectionType));
				writer.n("<CodRecipient>");
				// The COD recipient is always the Recipient address, wrapped in an element named
				// "Address" and placed inside CodRecipient.
				this.WriteAddress(writer, this.Recipient, "Address");
				writer.n("</CodRecipient>");
				writer.Ev("ReferenceIndicator", this.ReferenceCodeValue(base.codReferenceIndicator));
				writer.n("</CodDetail>\r\n");
			}
		}
		/// <summary>
		/// The HomeDeliveryPremiumType element is always written once the flag is set. The two
		/// optional children depend on the type value.
		/// </summary>
		protected internal void WriteHomeDeliveryPremiumDetail(XmlRequestWriter writer) {
			bool skip = (specialServiceFlags & FlagValues.aum) == 0L;
			if (!skip) {
				writer.n("<HomeDeliveryPremiumDetail>\r\n");
				writer.Ev("HomeDeliveryPremiumType", this.PackageTypeName(HomeDeliveryPremiumType));
				skip = !(HomeDeliveryPremiumType == 1);
				if (!skip) {
					writer.Ev("Date", this.HomeDeliveryDate.q());
				}
				// The phone number is written for types 0 and 1. For example, type 2 writes only
				// the type element.
				skip = HomeDeliveryPremiumType != 1 && HomeDeliveryPremiumType != 0;
				if (!skip) {
					writer.Ev("PhoneNumber", this.PhoneNumber.q());
				}
				writer.n("</HomeDeliveryPremiumDetail>\r\n");
			}
		}
		/// <summary>
		/// The Type element comes from FreightGuarantee's option code through ShipmentTypeName. The
		/// Date element comes from the option's text.
		/// </summary>
		protected internal void WriteFreightGuaranteeDetail(XmlRequestWriter writer) {
			if ((specialServiceFlags & FlagValues.aui) != 0L) {
				writer.n("<FreightGuaranteeDetail>\r\n");
				writer.Ev("Type", this.ShipmentTypeName(FreightGuarantee.GetOptionCode()));
				writer.Ev("Date", FreightGuarantee.GetOptionText());
				writer.n("</FreightGuaranteeDetail>\r\n");
			}
		}
		/// <summary>
		/// Writes one RequestedPackageLineItems element for the package at the zero-based index.
		/// The caller loops over packages.
		/// </summary>
		protected internal void WriteRequestedPackageLineItem(XmlRequestWriter writer, int index) {
			writer.n("<RequestedPackageLineItems>\r\n");
			// SequenceNumber is one-based, so index 0 is written as 1. GroupPackageCount is always
			// "1".
			writer.EH("SequenceNumber", index + 1);
			writer.Ev("GroupPackageCount", "1");
			ExportRecord item = (ExportRecord) packages.Z(index);
			ExportRecord first;
			long flags;
			// InsuredValue is written only when both checks on item.Destination() return nonzero.
			// That value becomes the Amount, and CurrencyCode supplies the Currency.
			bool skip = ((LicenseChecker)this).Lv(item.Destination()) == 0 || this.Z(item.Destination(), 2) == 0;
			if (!skip) {
				writer.n("<InsuredValue>\r\n");
				writer.Ev("Currency", this.GetRequestXml());
				writer.Ev("Amount", item.Destination());
				writer.n("</InsuredValue>\r\n");
			}
			writer.n("<Weight>\r\n");
			// The unit comes from base.GetWeightUnit, not from this class's GetWeightUnit, which
			// returns the WeightUnits int.
			writer.Ev("Units", base.GetWeightUnit());
			// Applies only when packages.H() is 1 and base.GetApiVersion() passes both checks. In
			// that case the base value may be copied into the first package through first.xI,
			// before this item's weight value is written.
			skip = !(packages.H() == 1 && ((LicenseChecker)this).Lv(base.GetApiVersion()) != 0) || this.I(base.GetApiVersion(), "0.0") == 0;
			if (!skip) {
				first = (ExportRecord) packages.Z(0);
				skip = this.I(first.DefaultFormat(), "0.0") != 0 && this.GetVolumeUnit() != 0;
				if (!skip)first.xI(base.GetApiVersion());
			}
			writer.K("Value", item.DefaultFormat(), true);
			writer.n("</Weight>\r\n");
			// Dimensions are written only when item.FilingType() is 31. The Units element comes
			// from base.GetLengthUnit.
			skip = !(item.FilingType() == 31);
			if (!skip) {
				writer.n("<Dimensions>\r\n");
				writer.EH("Length", item.LineCount());
				writer.EH("Width", item.Priority());
				writer.EH("Height", item.VersionNumber());
				writer.Ev("Units", base.GetLengthUnit());
				writer.n("</Dimensions>\r\n");
			}
			writer.n("<SpecialServicesRequested>\r\n");
			// flags starts as the package's own mask. Bits added below are passed back to the item
			// through item.xy, and the local copy drives the element list.
			flags = item.ValueAmount();
			// Signature bit 128 is added unless item.ItemCount() is 0 or 4. For example, a count
			// of 2 adds it and later writes SIGNATURE_OPTION.
			skip = item.ItemCount() == 0 || item.ItemCount() == 4;
			if (!skip) {
				flags |= 128L;
				item.xy(flags);
			}
			// Package dry ice bit 4 is added when the shipment dry-ice flag is set and either
			// packages.H() is 1 or ShipmentMode is 0. The && binds tighter than ||.
			skip = (specialServiceFlags & FlagValues.O) == 0L || packages.H() != 1 && this.GetVolumeUnit() != 0;
			if (!skip) {
				flags |= 4L;
				item.xy(flags);
			}
			// Bits 256, 1, 2, 4, 8, 16 and 128 of the local mask each map to one
			// SpecialServiceTypes element, written in this order.
			skip = (flags & 256L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>ALCOHOL</SpecialServiceTypes>\r\n");
			}
			skip = (flags & 1L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>APPOINTMENT_DELIVERY</SpecialServiceTypes>\r\n");
			}
			skip = (flags & 2L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>DANGEROUS_GOODS</SpecialServiceTypes>\r\n");
			}
			skip = (flags & 4L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>DRY_ICE</SpecialServiceTypes>\r\n");
			}
			skip = (flags & 8L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>PRIORITY_ALERT</SpecialServiceTypes>\r\n");
			}
			skip = (flags & 16L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>NON_STANDARD_CONTAINER</SpecialServiceTypes>\r\n");
			}
			skip = (flags & 128L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>SIGNATURE_OPTION</SpecialServiceTypes>\r\n");
			}
			// This detail block and the ones after it test item.ValueAmount() again instead of the
			// local flags variable.
			skip = (item.ValueAmount() & 32L) == 0L;
			if (!skip) {
				writer.n("<SpecialServiceTypes>COD</SpecialServiceTypes>\r\n");
				writer.n("<CodDetail><CodCollectionAmount>\r\n");
				writer.Ev("Currency", this.GetRequestXml());
				writer.K("Amount", item.Fx(), true);
				writer.n("</CodCollectionAmount>\r\n");
				writer.Ev("CollectionType", this.DropoffTypeName(item.RecordId()));
				// The EngineException 530 is raised after the COD opening tags, currency, amount
				// and collection type have already been handed to the writer.
				skip = !(((LicenseChecker)this).Lv(item.Fx()) == 0);
				if (!skip) {
					throw new EngineException(530, "Package COD Amount is required to be provided for a COD package");
				}
				writer.n("</CodDetail>\r\n");
			}
			skip = (item.ValueAmount() & 2L) == 0L;
			if (!skip) {
				writer.n("<DangerousGoodsDetail>\r\n");
				// Accessibility is left out when ShipmentMode is 15. Otherwise item.IsAmended()
				// selects ACCESSIBLE or INACCESSIBLE.
				skip = this.GetVolumeUnit() == 15;
				if (!skip) {
					writer.Ev("Accessibility", item.IsAmended() ? "ACCESSIBLE" : "INACCESSIBLE");
				}
				writer.n("</DangerousGoodsDetail>\r\n");
			}
			skip = (item.ValueAmount() & 4L) == 0L;
			if (!skip) {
				// Dry-ice package detail is handed to WriteDryIcePackageWeight with the same
				// index.
				this.WriteDryIcePackageWeight(writer, index);
			}
			skip = (item.ValueAmount() & 128L) == 0L;
			if (!skip) {
				writer.n("<SignatureOptionDetail>\r\n");
				// The signature option type is derived from item.ItemCount(), the same value that
				// decided whether bit 128 was added above.
				writer.Ev("OptionType", this.ShipmentCodeName(item.ItemCount()));
				writer.n("</SignatureOptionDetail>\r\n");
			}
			writer.n("</SpecialServicesRequested>\r\n");
			writer.n("</RequestedPackageLineItems>\r\n");
		}
		/// <summary>
		/// The whole payment block is written only when the check on Payor.FM() is positive.
		/// PaymentType is always "SENDER".
		/// </summary>
		protected internal void WriteShippingChargesPayment(XmlRequestWriter writer) {
			if (((LicenseChecker)this).Lv(Payor.FM()) > 0) {
				writer.Eq("ShippingChargesPayment", true);
				writer.Ev("PaymentType", "SENDER");
				writer.n("<Payor>\r\n");
				writer.n("<ResponsibleParty>\r\n");
				writer.K("AccountNumber", Payor.FM(), true);
				writer.n("<Contact>\r\n");
				writer.K("PersonName", Payor.Fr(), true);
				writer.n("</Contact>\r\n");
				writer.n("<Address>");
				// Each Address child takes the Payor getter shown on its line. Two StreetLines
				// elements are written: first from City(), then from State().
				writer.Ev("StreetLines", Payor.City());
				writer.Ev("StreetLines", Payor.State());
				writer.Ev("City", Payor.PostalCode());
				writer.Ev("StateOrProvinceCode", Payor.Name());
				writer.Ev("PostalCode", Payor.Street());
				writer.K("CountryCode", Payor.Country(), true);
				writer.n("</Address>");
				writer.n("</ResponsibleParty>\r\n");
				writer.n("</Payor>\r\n");
				writer.xI("ShippingChargesPayment");
			}
		}
		/// <summary>
		/// Reply path prefix. For example, with useSoap true this returns
		/// "/Envelope/Body/RateReply/", otherwise "/RateReply/".
		/// </summary>
		protected internal string GetPackageCount() {
			return base.useSoap ? "/Envelope/Body/RateReply/" : "/RateReply/";
		}
		/// <summary>
		/// Same choice as GetPackageCount, but one level deeper at RateReplyDetails.
		/// </summary>
		protected internal string GetDryIceWeight() {
			return base.useSoap ? "/Envelope/Body/RateReply/RateReplyDetails/" : "/RateReply/RateReplyDetails/";
		}
		protected internal string GetRateReplyPath(int replyIndex, int detailIndex, string path) {
			return this.j(this.GetPackageCount(), replyIndex, detailIndex, path);
		}
		protected internal string GetRateReplyValue(int replyIndex, string path) {
			return this.S(this.GetPackageCount(), replyIndex, path);
		}
		/// <summary>
		/// detailIndex is zero-based. It is passed to T as a one-based occurrence, and the result
		/// is shifted back by one before the value lookup.
		/// </summary>
		protected internal string GetRatedShipmentValue(string path, int replyIndex, int detailIndex) {
			return this.S(this.GetDryIceWeight(), this.T(this.GetDryIceWeight(), "RatedShipmentDetails", detailIndex + 1) - 1, path);
		}
		protected internal int FindPayorRateIndex(string rateType, string path, int detailIndex) {
			TextBuffer basePath = new TextBuffer();
			basePath.Append(this.GetDryIceWeight());
			int position = 1;
			TextBuffer value = new TextBuffer();
			int detail = this.T(basePath.q(), "RatedShipmentDetails", detailIndex + 1);
			TraceLog.LT(basePath.q());
			// position and detail advance together, so the returned position counts entries from
			// the starting detail.
			for (position = 1; position <= 4; position++){
				value.SetText(this.S(basePath.q(), detail - 1, path));
				bool notFound = !(this.I(value.q(), rateType) == 0);
				if (!notFound) {
					return position;
				}
				detail++;
			}
			return 0;
		}
		/// <summary>
		/// Prefers the PAYOR_ACCOUNT_PACKAGE position and falls back to PAYOR_ACCOUNT_SHIPMENT. It
		/// returns 0 when neither is found, which ValidateRequest turns into -1.
		/// </summary>
		protected internal int GetSpecialServiceFlags() {
			int packageRate = this.FindPayorRateIndex("PAYOR_ACCOUNT_PACKAGE", "/ShipmentRateDetail/RateType", 0);
			int shipmentRate = this.FindPayorRateIndex("PAYOR_ACCOUNT_SHIPMENT", "/ShipmentRateDetail/RateType", 0);
			return packageRate == 0 ? shipmentRate : packageRate;
		}
		/// <summary>
		/// Same preference order as GetSpecialServiceFlags, but for the PAYOR_LIST rate types.
		/// </summary>
		protected internal int GetPackages() {
			int packageRate = this.FindPayorRateIndex("PAYOR_LIST_PACKAGE", "/ShipmentRateDetail/RateType", 0);
			int shipmentRate = this.FindPayorRateIndex("PAYOR_LIST_SHIPMENT", "/ShipmentRateDetail/RateType", 0);
			return packageRate == 0 ? shipmentRate : packageRate;
		}
		/// <summary>
		/// Rebuilds RateReplies from the reply document. The list is cleared first, so repeated
		/// calls do not accumulate entries.
		/// </summary>
		protected internal void ValidateRequest() {
			TextBuffer deliveryTimestamp = new TextBuffer();
			TextBuffer deliveryDay = new TextBuffer();
			TextBuffer transitTime = new TextBuffer();
			RateReplies.Clear();
			int replyCount, replyIndex, i;
			CommodityLine rate;
			int detail;
			TextBuffer rateType;
			int detailIndex, accountPackage, accountShipment, listPackage, listShipment, accountIndex, listIndex;
			TextBuffer aggregate;
			int aggregateIndex, accountRate, listRate;
			// ShipmentMode 0 produces one CommodityLine for each RateReplyDetails entry. Any other
			// mode produces a single line built from first-match paths.
			bool skip= !(ShipmentMode == 0);
			if (!skip) {
				replyCount = this.MM(this.GetPackageCount(), "RateReplyDetails");
				replyIndex = 0;
				for (i = 0; i < replyCount; i++){
					rate = new CommodityLine();
					// Position in the reply for the i-th RateReplyDetails, converted back to
					// zero-based.
					replyIndex = this.T(this.GetPackageCount(), "RateReplyDetails", i + 1) - 1;
					rate.xy(this.GetRateReplyValue(replyIndex, "/ServiceType"));
					rate.xv(this.PackagingCodeValue(rate.xx()));
					rate.xu(this.GetRateReplyValue(replyIndex, "/RatedShipmentDetails/ShipmentRateDetail/RateScale"));
					rate.xr(this.GetRateReplyValue(replyIndex, "/RatedShipmentDetails/ShipmentRateDetail/RateZone"));
					transitTime.SetText(this.GetRateReplyValue(replyIndex, "/TransitTime"));
					deliveryDay.SetText(this.GetRateReplyValue(replyIndex, "/DeliveryDayOfWeek"));
					deliveryTimestamp.SetText(this.GetRateReplyValue(replyIndex, "/DeliveryTimestamp"));
					rate.xb(this.GetRateReplyValue(replyIndex, "/SignatureOption"));
					detail = 0;
					rateType = new TextBuffer();
					TraceLog.LT(this.GetPackageCount());
					detailIndex = 0;
					// The four slots start at -1 so that "not found" can be told apart from index
					// 0.
					accountPackage = -1;
					accountShipment = -1;
					listPackage = -1;
					listShipment = -1;
					accountIndex = -1;
					listIndex = -1;
					// Checks five rated detail entries (0 through 4). A later entry with the same
					// rate type overwrites an earlier one, so the last match wins within each
					// slot.
					for (detail = 0; detail <= 4; detail++){
						TraceLog.LT(this.GetPackageCount());
						detailIndex = this.d(this.GetPackageCount(), replyIndex + 1, "RatedShipmentDetails", detail + 1) - 1;
						rateType.SetText(this.GetRateReplyPath(replyIndex, detailIndex, "/ShipmentRateDetail/RateType"));
						skip = !(this.I(rateType.q(), "PAYOR_ACCOUNT_PACKAGE") == 0);
						if (!skip) {
							accountPackage = detailIndex;
						}
						else {
							skip = !(this.I(rateType.q(), "PAYOR_ACCOUNT_SHIPMENT") == 0);
							if (!skip) {
								accountShipment = detailIndex;
							}
							else {
								skip = !(this.I(rateType.q(), "PAYOR_LIST_PACKAGE") == 0);
								if (!skip) {
									listPackage = detailIndex;
								}
								else {
									skip = !(this.I(rateType.q(), "PAYOR_LIST_SHIPMENT") == 0);
									if (!skip) {
										listShipment = detailIndex;
									}
								}
							}
						}
					}
					// Package-level rates take priority over shipment-level ones for both the
					// account and list totals. When neither exists the index stays -1 and those
					// fields are left unset.
					accountIndex = accountPackage == -1 ? accountShipment : accountPackage;
					listIndex = listPackage == -1? listShipment : listPackage;
					TraceLog.LT(this.GetPackageCount());
					skip = accountIndex == -1;
					if (!skip) {
						rate.FA(this.GetRateReplyPath(replyIndex, accountIndex, "/EffectiveNetDiscount/Amount"));
						rate.Fu(this.GetRateReplyPath(replyIndex, accountIndex, "/ShipmentRateDetail/TotalBaseCharge/Amount"));
						rate.Fr(this.GetRateReplyPath(replyIndex, accountIndex, "/ShipmentRateDetail/TotalNetCharge/Amount"));
						rate.Fq(this.GetRateReplyPath(replyIndex, accountIndex, "/ShipmentRateDetail/TotalFreightDiscounts/Amount"));
						rate.Fv(this.GetRateReplyPath(replyIndex, accountIndex, "/ShipmentRateDetail/TotalSurcharges/Amount"));
						rate.xn(this.GetRateReplyPath(replyIndex, accountIndex, "/ShipmentRateDetail/CurrencyExchangeRate/FromCurrency"));
						rate.xT(this.GetRateReplyPath(replyIndex, accountIndex, "/ShipmentRateDetail/CurrencyExchangeRate/IntoCurrency"));
						rate.xj(this.GetRateReplyPath(replyIndex, accountIndex, "/ShipmentRateDetail/CurrencyExchangeRate/Rate"));
					}
					skip = listIndex == -1;
					if (!skip) {
						rate.xM(this.GetRateReplyPath(replyIndex, listIndex, "/ShipmentRateDetail/TotalBaseCharge/Amount"));
						rate.xE(this.GetRateReplyPath(replyIndex, listIndex, "/ShipmentRateDetail/TotalNetCharge/Amount"));
						rate.xL(this.GetRateReplyPath(replyIndex, listIndex, "/ShipmentRateDetail/TotalFreightDiscounts/Amount"));
						rate.xF(this.GetRateReplyPath(replyIndex, listIndex, "/ShipmentRateDetail/TotalSurcharges/Amount"));
						rate.xA(this.GetRateReplyPath(replyIndex, listIndex, "/ShipmentRateDetail/CurrencyExchangeRate/FromCurrency"));
						rate.xS(this.GetRateReplyPath(replyIndex, listIndex, "/ShipmentRateDetail/CurrencyExchangeRate/IntoCurrency"));
						rate.xP(this.GetRateReplyPath(replyIndex, listIndex, "/ShipmentRateDetail/CurrencyExchangeRate/Rate"));
					}
					// Each derivation runs only when its target buffer is empty and its source is
					// non-empty. If ComputeDaysBetween fills transitTime here, the day-of-week
					// step below sees a non-empty transit time and can run as well.
					skip = transitTime.Length() != 0  ||  !(deliveryTimestamp.Length() > 0);
					if (!skip) {
						this.ComputeDaysBetween(transitTime, base.shipDate, deliveryTimestamp);
					}
					skip = deliveryTimestamp.Length() != 0  ||  !(transitTime.Length() > 0);
					if (!skip) {
						this.AddDaysToDate(deliveryTimestamp, base.shipDate, transitTime);
					}
					skip = deliveryDay.Length() != 0  ||  !(transitTime.Length() > 0);
					if (!skip) {
						this.ComputeDayOfWeek(deliveryDay, base.shipDate, transitTime);
					}
					// Delivery data is stored after the derivations above, so derived values reach
					// the CommodityLine as well as values read from the reply.
					rate.Fn(deliveryTimestamp.q());
					rate.FT(deliveryDay.q());
					rate.xI(transitTime.q());
					// Built on every iteration so that each CommodityLine gets its own aggregate
					// text.
					aggregate = new TextBuffer();
					skip = ShipmentMode == 0;
					if (!skip) {
						aggregate.SetText("<ServiceAggregate>");
						aggregateIndex = 1;
						for (; aggregateIndex <= 4; aggregateIndex++){
							this.j(this.GetPackageCount(), aggregate, this.T(this.GetPackageCount(), "RatedShipmentDetails", aggregateIndex + 1) - 1);
						}
						aggregate.Append("</ServiceAggregate>");
					}
					else {
						this.j(this.GetPackageCount(), aggregate, this.T(this.GetPackageCount(), "RateReplyDetails", i + 1) - 1);
					}
					rate.Fy(aggregate.q());
					RateReplies.Add(rate);
				}
			}
			else {
				// Single-reply path. Values are read with MO against the reply prefix instead of
				// per-reply indexes.
				rate = new CommodityLine();
				rate.xb(this.MO(this.GetPackageCount(), "RateReplyDetails/SignatureOption"));
				transitTime.SetText(this.MO(this.GetPackageCount(), "RateReplyDetails/TransitTime"));
				deliveryTimestamp.SetText(this.MO(this.GetPackageCount(), "RateReplyDetails/DeliveryTimestamp"));
				deliveryDay.SetText(this.MO(this.GetPackageCount(), "RateReplyDetails/DeliveryDayOfWeek"));
				// Same fill-in order as the multi-reply branch: transit time first, then
				// timestamp, then day of week.
				skip = transitTime.Length() != 0  ||  !(deliveryTimestamp.Length() > 0);
				if (!skip) {
					this.ComputeDaysBetween(transitTime, base.shipDate, deliveryTimestamp);
				}
				skip = deliveryTimestamp.Length() != 0  ||  !(transitTime.Length() > 0);
				if (!skip) {
					this.AddDaysToDate(deliveryTimestamp, base.shipDate, transitTime);
				}
				skip = deliveryDay.Length() != 0  ||  !(transitTime.Length() > 0);
				if (!skip) {
					this.ComputeDayOfWeek(deliveryDay, base.shipDate, transitTime);
				}
				// The rate helpers return one-based positions, and subtracting one gives
				// zero-based detail offsets. For example, an account match at position 2 gives
				// accountRate 1, and no match gives -1.
				accountRate = this.GetSpecialServiceFlags() - 1;
				listRate = this.GetPackages() - 1;
				rate.Fn(deliveryTimestamp.q());
				rate.FT(deliveryDay.q());
				rate.xI(transitTime.q());
				// The service code and type come from ShipmentMode itself rather than from the
				// reply.
				rate.xy(this.ContactTypeName(ShipmentMode));
				rate.xv(ShipmentMode);
				rate.xu(this.GetRatedShipmentValue("/ShipmentRateDetail/RateScale", 0, accountRate));
				rate.xr(this.GetRatedShipmentValue("/ShipmentRateDetail/RateZone", 0, accountRate));
				rate.xb(this.MO(this.GetPackageCount(), "RateReplyDetails/SignatureOption"));
				rate.xr(this.GetRatedShipmentValue("/ShipmentRateDetail/RateZone", 0, accountRate));
				rate.xu(this.GetRatedShipmentValue("/ShipmentRateDetail/RateScale", 0, accountRate));
				rate.FA(this.GetRatedShipmentValue("/EffectiveNetDiscount/Amount", 0, accountRate));
				rate.Fr(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalNetCharge/Amount", 0, accountRate));
				rate.Fq(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalFreightDiscounts/Amount", 0, accountRate));
				rate.Fu(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalBaseCharge/Amount", 0, accountRate));
				rate.Fv(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalSurcharges/Amount", 0, accountRate));
				rate.xE(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalNetCharge/Amount", 0, listRate));
				rate.xL(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalFreightDiscounts/Amount", 0, listRate));
				rate.xM(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalBaseCharge/Amount", 0, listRate));
				rate.xF(this.GetRatedShipmentValue("/ShipmentRateDetail/TotalSurcharges/Amount", 0, listRate));
				rate.xn(this.GetRatedShipmentValue("/ShipmentRateDetail/CurrencyExchangeRate/FromCurrency", 0, accountRate));
				rate.xT(this.GetRatedShipmentValue("/ShipmentRateDetail/CurrencyExchangeRate/IntoCurrency", 0, accountRate));
				rate.xj(this.GetRatedShipmentValue("/ShipmentRateDetail/CurrencyExchangeRate/Rate", 0, accountRate));
				rate.xA(this.GetRatedShipmentValue("/ShipmentRateDetail/CurrencyExchangeRate/FromCurrency", 0, listRate));
				rate.xS(this.GetRatedShipmentValue("/ShipmentRateDetail/CurrencyExchangeRate/IntoCurrency", 0, listRate));
				rate.xP(this.GetRatedShipmentValue("/ShipmentRateDetail/CurrencyExchangeRate/Rate", 0, listRate));
				RateReplies.Add(rate);
			}
		}
		/// <summary>
		/// The base reset runs first, then the fields here return to their defaults. RateReplies is
		/// emptied, so the Account and List options return nothing until ValidateRequest runs
		/// again.
		/// </summary>
		public override void ResetRequest() {
			base.ResetRequest();
			CodAmount.Clear();
			CollectionType = 0;
			ShipmentMode = 0;
			PackageCount = WeightUnits = 0;
			CurrencyCode.SetText("USD");
			HomeDeliveryDate.Clear();
			PhoneNumber.Clear();
			HomeDeliveryPremiumType = 0;
			Sender.Fq();
			Recipient.Fq();
			base.shipDate.Clear();
			DeclaredValue.SetText("0.00");
			ApiVersion.SetText("16");
			RateReplies.Clear();
			CustomerTransactionId.Clear();
			FreightGuarantee.ResetOption();
			SetPackageCount(0);
		}
		/// <summary>
		/// Each recognised option name behaves as a getter when field.y() is true and as a setter
		/// otherwise. A setter falls through to return "". Unrecognised names go to the base class.
		/// </summary>
		protected internal override string GetOptionValue(FieldReader field) {
			bool skip = !field.A("DryIceCount");
			if (!skip) {
				skip = !field.y();
				if (!skip) {
					return "" + packageCount.ToInt();
				}
				// DryIceCount is stored as text in the inherited packageCount buffer and returned
				// as its integer form.
				packageCount.SetText(field.d());
			}
			else {
				skip = !field.A("DryIceWeight");
				if (!skip) {
					skip = !field.y();
					if (!skip) {
						return base.GetDryIceWeight();
					}
					this.SetDryIceWeight(field.d());
				}
				else {
					skip = !field.A("CurrencyCode");
					if (!skip) {
						skip = !field.y();
						if (!skip) {
							return this.GetRequestXml();
						}
						this.WeightUnitCode(field.d());
					}
					else {
						skip = !field.A("CustomerTransactionId");
						if (!skip) {
							skip = !field.y();
							if (!skip) {
								return this.GetNotificationText();
							}
							// Unlike the other setters, this one takes its value from field.b()
							// rather than field.d().
							this.SetCustomerTransactionId(field.b());
						}
						else {
							// The Account and List currency options only read. When field.y() is
							// false they change nothing and return "". They index RateReplies by
							// field.v(), so an index outside the filled list depends on
							// ObjectList.Z.
							skip = !field.A("AccountFromCurrency");
							if (!skip) {
								skip = !field.y();
								if (!skip) {
									return ((CommodityLine)RateReplies.Z(field.v())).xv();
								}
							}
							else {
								skip = !field.A("AccountIntoCurrency");
								if (!skip) {
									skip = !field.y();
									if (!skip) {
										return ((CommodityLine)RateReplies.Z(field.v())).xy();
									}
								}
								else {
									skip = !field.A("AccountExchangeRate");
									if (!skip) {
										skip = !field.y();
										if (!skip) {
											return ((CommodityLine)RateReplies.Z(field.v())).xH();
										}
									}
									else {
										skip = !field.A("ListFromCurrency");
										if (!skip) {
											skip = !field.y();
											if (!skip) {
												return ((CommodityLine)RateReplies.Z(field.v())).xd();
											}
										}
										else {
											skip = !field.A("ListIntoCurrency");
											if (!skip) {
												skip = !field.y();
												if (!skip) {
													return ((CommodityLine)RateReplies.Z(field.v())).xb();
												}
											}
											else {
												skip = !field.A("ListExchangeRate");
												if (!skip) {
													skip = !field.y();
													if (!skip) {
														return ((CommodityLine)RateReplies.Z(field.v())).xI();
													}
												}
												else {
													skip = !field.A("APIVersion");
													if (!skip) {
														skip = !field.y();
														if (!skip) {
															return this.ApiVersion.q();
														}
														// The new API version is stored as given.
														// ResetRequest later sets it back to "16".
														this.ApiVersion.SetText(field.d());
													}
													else {
														return base.GetOptionValue(field);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return "";
		}
	}
}
