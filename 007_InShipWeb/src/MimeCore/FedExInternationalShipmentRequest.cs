/*
 * Builds and sends FedEx international ship requests, one package at a time. ProcessEachPackage or
 * ProcessPackage first runs ValidatePackaging, which may rewrite every package's packaging type or
 * reject COD. BuildShipRequest then writes a SOAP ProcessShipmentRequest into a fresh
 * XmlRequestWriter, and the text is sent, parsed and stored under that package index. Request
 * building reads shared state from the base class (special service flag bits, packages, addresses,
 * shipmentDetail) together with this class's payor, commodity list and statement text.
 * HandleRequestField gets and sets commodity, NAFTA certificate and notification values by field
 * name, and passes any other name to the base class.
 */
using System;

namespace MimeCore {
	internal sealed class FedExInternationalShipmentRequest : HandlerBase {
		/// <summary>
		/// Set only when the constructor's host implements IShipComponent. OnStatusMessage uses it
		/// only when statusHandler is null.
		/// </summary>
		internal IShipComponent NotificationHost;
		/// <summary>
		/// Duties payor, written inside DutiesPayment. Its Code() picks the PaymentType name. Reset
		/// clears this object in place, while SetPayor replaces it with the caller's object.
		/// </summary>
		private PostalAddress payor = new PostalAddress();
		/// <summary>
		/// Entries are cast to CommodityItem by WriteCommodities and HandleRequestField, so any
		/// other type stored here fails the cast.
		/// </summary>
		protected internal ObjectList Commodities = new ObjectList();
		/// <summary>
		/// Read and written through the "CODType" request field. Reset sets it to "ANY" rather than
		/// leaving it empty.
		/// </summary>
		private TextBuffer referenceText = new TextBuffer();
		/// <summary>
		/// This class has no setter for it. When non-empty it is written as StatementTypes inside
		/// DestinationControlDetail, and Reset clears it.
		/// </summary>
		private TextBuffer statementText = new TextBuffer();

		/// <summary>
		/// Reset runs so a new object starts from the same defaults as after an explicit Reset. An
		/// EngineException from it is swallowed so that construction still completes.
		/// </summary>
		public FedExInternationalShipmentRequest(object host, object settings) : base(host, settings) {
			if (host is IShipComponent) {
				NotificationHost = (IShipComponent)host;
			}
			try {
				Reset();
			} catch (EngineException) {
			}
		}

		/// <summary>
		/// Any code not listed, including zero or a negative value, falls through to
		/// "FEDEX_ENVELOPE". Code 31 gives "YOUR_PACKAGING", the value ValidatePackaging forces on
		/// every package in some cases.
		/// </summary>
		private static string PackagingTypeName(int packagingType) {
			switch (packagingType) {
				case 11:
					return "FEDEX_PAK";
				case 12:
					return "FEDEX_BOX";
				case 28:
					return "FEDEX_TUBE";
				case 13:
					return "FEDEX_10KG_BOX";
				case 14:
					return "FEDEX_25KG_BOX";
				case 31:
					return "YOUR_PACKAGING";
			}
			return "FEDEX_ENVELOPE";
		}

		/// <summary>
		/// Unlisted codes return an empty string. This includes 15, which
		/// SetInternationalServiceType accepts but which has no name here.
		/// </summary>
		private static string InternationalServiceTypeName(int serviceType) {
			switch (serviceType) {
				case 20:
					return "INTERNATIONAL_PRIORITY";
				case 21:
					return "INTERNATIONAL_ECONOMY";
				case 22:
					return "INTERNATIONAL_FIRST";
				case 29:
					return "FEDEX_GROUND";
				case 23:
					return "INTERNATIONAL_PRIORITY_FREIGHT";
				case 24:
					return "INTERNATIONAL_ECONOMY_FREIGHT";
				case 25:
					return "EUROPE_FIRST_INTERNATIONAL_PRIORITY";
				default:
					return "";
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy, so items a caller adds or changes appear in
		/// the next request built.
		/// </summary>
		public ObjectList GetCommodities() {
			return Commodities;
		}

		public PostalAddress GetPayor() {
			return payor;
		}

		public void SetPayor(PostalAddress value) {
			this.payor = value;
		}

		/// <summary>
		/// shipmentDetail is dereferenced without a null check while customs clearance is written.
		/// It must be set before a request is built.
		/// </summary>
		public RateQuote GetShipmentDetail() {
			return shipmentDetail;
		}

		public void SetShipmentDetail(RateQuote value) {
			shipmentDetail = value;
		}

		public string GetReferenceText() {
			return referenceText.GetValue();
		}

		public string GetStatementText() {
			return statementText.GetValue();
		}

		public void SetReferenceText(string value) {
			referenceText.SetValue(value);
		}

		/// <summary>
		/// Accepts only 20 through 25, 29 and 15; any other value throws EngineException 528 and
		/// leaves state unchanged. Codes 15 and 29 set shipmentCounter to 2, and every other
		/// accepted code sets it to 1. For example, 29 passes the check, sets shipmentCounter to 2
		/// and stores 29 in weightUnit. ValidatePackaging and WriteBasicFreightItems read the code
		/// from weightUnit, and Reset restores it to 21.
		/// </summary>
		public void SetInternationalServiceType(int serviceType) {
			bool check = serviceType == 21 || serviceType == 20 || serviceType == 22 || serviceType == 24 || serviceType == 23 || serviceType == 25 || serviceType == 29 || serviceType == 15;
			if (!check) {
				throw new EngineException(528, "FedEx International service type is invalid.");
			}
			check = serviceType != 15 && !(serviceType == 29);
			if (check) {
				shipmentCounter = 1;
			} else {
				shipmentCounter = 2;
			}
			weightUnit = serviceType;
		}

		/// <summary>
		/// When no special service bit is set, the whole SpecialServicesRequested block is omitted.
		/// Otherwise all service type names come first, followed by the detail sections in a fixed
		/// order. The COD detail is written only when the Cod bit is set.
		/// </summary>
		private void WriteSpecialServicesRequested(XmlRequestWriter writer) {
			bool check = specialServiceFlags != 0L;
			if (check) {
				writer.Write("<SpecialServicesRequested>\r\n");
				WriteSpecialServiceTypes(writer);
				check = (specialServiceFlags & FlagValues.Cod) != 0L;
				if (check) {
					WriteCodDetail(writer, -1);
				}
				WriteHoldAtLocationDetail(writer);
				WriteEmailNotificationDetail(writer);
				WriteReturnShipmentDetail(writer);
				WritePendingShipmentDetail(writer);
				WriteExportControlDetail(writer);
				WriteTradeRegulationsDetail(writer);
				WriteDryIceDetail(writer);
				WriteHomeDeliveryDetail(writer);
				WriteFreightGuaranteeDetail(writer);
				writer.Write("</SpecialServicesRequested>\r\n");
			}
		}

		/// <summary>
		/// Writes one SpecialServiceTypes element for each set flag bit, in the fixed order below,
		/// so output order does not depend on the order in which flags were set.
		/// </summary>
		private void WriteSpecialServiceTypes(XmlRequestWriter writer) {
			bool check = (specialServiceFlags & FlagValues.BrokerSelect) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>BROKER_SELECT_OPTION</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.CallBeforeDelivery) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>CALL_BEFORE_DELIVERY</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.DangerousGoods) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>DANGEROUS_GOODS</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.DoNotBreakDownPallets) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>DO_NOT_BREAK_DOWN_PALLETS</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.DoNotStackPallets) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>DO_NOT_STACK_PALLETS</SpecialServiceTypes>\r\n");
			}
			// DRY_ICE is listed only when GetServiceType() returns 0, even if the DryIce bit is
			// set.
			check = (specialServiceFlags & FlagValues.DryIce) != 0L && GetServiceType() == 0;
			if (check) {
				writer.Write("<SpecialServiceTypes>DRY_ICE</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.EastCoastSpecial) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>EAST_COAST_SPECIAL</SpecialServiceTypes>\r\n");
			}
			// ELECTRONIC_TRADE_DOCUMENTS needs both the flag and at least one trade document. With
			// a zero count the flag is silently skipped.
			check = (specialServiceFlags & FlagValues.ElectronicTradeDocuments) != 0L;
			if (check) {
				check = GetTradeDocumentCount() == 0;
				if (!check) {
					writer.Write("<SpecialServiceTypes>ELECTRONIC_TRADE_DOCUMENTS</SpecialServiceTypes>\r\n");
				}
			}
			check = (specialServiceFlags & FlagValues.EmailNotification) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>EMAIL_NOTIFICATION</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.Food) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>FOOD</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.FreightGuarantee) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>FREIGHT_GUARANTEE</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.FutureDayShipment) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>FUTURE_DAY_SHIPMENT</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.HoldAtLocation) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>HOLD_AT_LOCATION</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.HomeDeliveryPremium) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>HOME_DELIVERY_PREMIUM</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.InsideDelivery) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>INSIDE_DELIVERY</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.InsidePickup) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>INSIDE_PICKUP</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.TrafficInArms) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>INTERNATIONAL_TRAFFIC_IN_ARMS_REGULATIONS</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.ControlledExport) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>INTERNATIONAL_CONTROLLED_EXPORT_SERVICE</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.LiftgateDelivery) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>LIFTGATE_DELIVERY</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.LiftgatePickup) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>LIFTGATE_PICKUP</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.LimitedAccessDelivery) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>LIMITED_ACCESS_DELIVERY</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.LimitedAccessPickup) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>LIMITED_ACCESS_PICKUP</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.Poison) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>POISON</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.ProtectionFromFreezing) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>PROTECTION_FROM_FREEZING</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.ReturnShipment) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>RETURN_SHIPMENT</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.SaturdayDelivery) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>SATURDAY_DELIVERY</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.SaturdayPickup) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>SATURDAY_PICKUP</SpecialServiceTypes>\r\n");
			}
			check = (specialServiceFlags & FlagValues.TopLoad) != 0L;
			if (check) {
				writer.Write("<SpecialServiceTypes>TOP_LOAD</SpecialServiceTypes>\r\n");
			}
		}

		/// <summary>
		/// Writes the CustomsClearanceDetail block: broker, duties payment, document content,
		/// customs value, insurance, commercial invoice, commodities, export detail and regulatory
		/// controls, in that order. The commercial invoice and several export elements depend on
		/// IsDocumentsOnly and on the shipper and recipient countries.
		/// </summary>
		private void WriteCustomsClearanceDetail(XmlRequestWriter writer) {
			writer.Write("<CustomsClearanceDetail>\r\n");
			TextBuffer customsValue;
			// Broker detail appears only when the BrokerSelect bit is set. ClearanceBrokerage is
			// written either way.
			bool check = (specialServiceFlags & FlagValues.BrokerSelect) != 0L;
			if (check) {
				WriteBrokerDetail(writer);
			}
			writer.WriteElement("ClearanceBrokerage", base.ServiceTypeName(GetBrokerageType()));
			writer.Write("<DutiesPayment>\r\n");
			// Duties use this class's payor object, separate from the PaymentDetail used for
			// shipping charges in BuildShipRequest.
			writer.WriteElement("PaymentType", RegionCodeName(this.payor.Code()));
			WritePayor(this.payor, writer);
			writer.Write("</DutiesPayment>\r\n");
			writer.WriteElement("DocumentContent", IsDocumentsOnly() ? "DOCUMENTS_ONLY" : "NON_DOCUMENTS");
			WriteCustomsValue(writer);
			// InsuranceCharges is written when the surcharge text is non-empty and parses to a
			// non-zero value at 2 decimals, or when the pieces value is 4 or 5. In that second
			// case the Amount still goes through WriteRequiredElement, even if the surcharge is
			// empty or zero.
			check = (GetLength(shipmentDetail.GetSurcharge()) > 0 && ParseAmount(shipmentDetail.GetSurcharge(), 2) != 0d) || shipmentDetail.GetPieces() == 4 || shipmentDetail.GetPieces() == 5;
			if (check) {
				writer.Write("<InsuranceCharges>\r\n");
				writer.WriteElement("Currency", GetCurrencyCode());
				writer.WriteRequiredElement("Amount", shipmentDetail.GetSurcharge(), true);
				writer.Write("</InsuranceCharges>\r\n");
			}
			// Non-document shipments get a CommercialInvoice; documents-only shipments skip it
			// entirely.
			check = IsDocumentsOnly();
			if (!check) {
				writer.Write("<CommercialInvoice>\r\n");
				writer.WriteElement("Comments", shipmentDetail.GetServiceName());
				// FreightCharge is written when the base rate parses to non-zero, or when the
				// pieces value is 3, 4, 5 or 6, even if the base rate is zero.
				check = ParseAmount(shipmentDetail.GetBaseRate(), 2) != 0d || shipmentDetail.GetPieces() == 3 || shipmentDetail.GetPieces() == 6 || shipmentDetail.GetPieces() == 4 || shipmentDetail.GetPieces() == 5;
				if (check) {
					writer.Write("<FreightCharge>\r\n");
					writer.WriteElement("Currency", GetCurrencyCode());
					writer.WriteRequiredElement("Amount", shipmentDetail.GetBaseRate(), true);
					writer.Write("</FreightCharge>\r\n");
				}
				writer.WriteElement("SpecialInstructions", specialInstructions.GetValue());
				writer.WriteElement("Purpose", ContainerTypeName(shipmentDetail.GetWeight()));
				writer.Write("<CustomerReferences>\r\n");
				writer.WriteRequiredElement("CustomerReferenceType", "INVOICE_NUMBER", true);
				writer.WriteRequiredElement("Value", shipmentDetail.GetCurrency(), true);
				writer.Write("</CustomerReferences>\r\n");
				writer.WriteElement("TermsOfSale", ContactNameName(shipmentDetail.GetPieces()));
				writer.Write("</CommercialInvoice>\r\n");
			}
			// Commodities must be written before the customs value is read again below, because a
			// correspondence item sets the shipment customs value to "0.00" inside
			// WriteCommodities.
			WriteCommodities(writer);
			customsValue = new TextBuffer();
			customsValue.SetValue(GetCustomsValue());
			writer.Write("<ExportDetail>\r\n");
			// B13AFilingOption is written for every non-document shipment. A documents-only
			// shipment gets it only when the ToCents value divided by 100 (integer division) is at
			// least 2000, the shipper is in CA, and the recipient is outside CA, US, PR and VI.
			// For example, a documents-only 2500.00 shipment from CA to GB gets it, while the same
			// shipment to VI does not.
			check = IsDocumentsOnly() && (!(IsDocumentsOnly() && ToCents(customsValue) / 100 >= 2000 && CompareText(ShipperAddress.Country(), "CA") == 0 && CompareText(RecipientAddress.Country(), "CA") != 0 && CompareText(RecipientAddress.Country(), "US") != 0 && CompareText(RecipientAddress.Country(), "PR") != 0) || CompareText(RecipientAddress.Country(), "VI") == 0);
			if (!check) {
				writer.WriteElement("B13AFilingOption", ValidateRequest());
			}
			// A "MANUALLY_ATTACHED" filing option clears the stored compliance statement, so
			// ExportComplianceStatement is written empty and stays empty for later requests.
			check = CompareText(ValidateRequest(), "MANUALLY_ATTACHED") == 0;
			if (check) {
				SetExportComplianceStatement("");
			}
			writer.WriteElement("ExportComplianceStatement", GetExportComplianceStatement());
			// PermitNumber is written only for non-document shipments whose shipper country is CA.
			check = IsDocumentsOnly() || CompareText(ShipperAddress.Country(), "CA") != 0;
			if (!check) {
				writer.WriteElement("PermitNumber", GetPermitNumber());
			}
			check = GetLength(GetStatementText()) > 0;
			if (check) {
				writer.Write("<DestinationControlDetail>\r\n");
				writer.WriteElement("StatementTypes", GetStatementText());
				writer.Write("</DestinationControlDetail>\r\n");
			}
			writer.Write("</ExportDetail>\r\n");
			writer.WriteElement("RegulatoryControls", GetRegulatoryControls());
			writer.Write("</CustomsClearanceDetail>\r\n");
		}

		/// <summary>
		/// Writes one Commodities element per item, in list order; an empty list writes none. Some
		/// steps change the item and the shipment, and those changes persist into later requests.
		/// </summary>
		private void WriteCommodities(XmlRequestWriter writer) {
			int index = 0;
			while (index < Commodities.Count()) {
				CommodityItem item = (CommodityItem)Commodities.Get(index);
				writer.StartElement("Commodities");
				writer.WriteIntElement("NumberOfPieces", item.GetNumberOfUnits());
				writer.WriteElement("Description", item.GetDescription());
				writer.WriteElement("CountryOfManufacture", item.GetCountryOfOrigin());
				// When omitHarmonizedCode is set, HarmonizedCode is left out for every item.
				bool check = omitHarmonizedCode;
				if (!check) {
					writer.WriteElement("HarmonizedCode", item.GetHsTariffCode());
				}
				// With exactly one commodity, one package and one unit, the item's unit weight is
				// overwritten with GetApiVersion(), the same value BuildShipRequest writes as
				// TotalWeight. This keeps the two weights equal.
				check = Commodities.Count() == 1 && packages.Count() == 1 && item.GetNumberOfUnits() == 1;
				if (check) {
					item.SetUnitWeight(GetApiVersion());
				}
				writer.StartElement("Weight");
				writer.WriteElement("Units", GetWeightUnit());
				writer.WriteElement("Value", item.GetUnitWeight());
				writer.EndElement("Weight");
				writer.WriteIntElement("Quantity", item.GetQuantity());
				writer.WriteElement("QuantityUnits", item.GetUnitOfMeasure());
				// An item described exactly as "Correspondence/No Commercial Value" (by
				// CompareText) zeroes both the shipment customs value and its own unit value. It
				// then gets no CustomsValue block.
				check = CompareText(item.GetDescription(), "Correspondence/No Commercial Value") != 0;
				if (!check) {
					SetCustomsValue("0.00");
					item.SetUnitValue("0.00");
				}
				writer.StartElement("UnitPrice");
				writer.WriteElement("Currency", GetCurrencyCode());
				writer.WriteElement("Amount", item.GetUnitValue());
				writer.EndElement("UnitPrice");
				check = CompareText(item.GetDescription(), "Correspondence/No Commercial Value") != 0;
				if (check) {
					writer.StartElement("CustomsValue");
					writer.WriteElement("Currency", GetCurrencyCode());
					writer.StartElement("Amount");
					var dollarAmount = new TextBuffer();
					// A single item in a single package with one unit takes the shipment customs
					// value as is. Otherwise the unit value goes through ToCents, is multiplied by
					// quantity and is formatted back by AppendAmount; a ToCents value of 1250 with
					// quantity 3 gives 3750.
					check = Commodities.Count() == 1 && packages.Count() == 1 && item.GetNumberOfUnits() == 1;
					if (check) {
						dollarAmount.SetValue(GetCustomsValue());
					} else {
						var multiplier = 1;
						dollarAmount.SetValue(item.GetUnitValue());
						multiplier = ToCents(dollarAmount) * item.GetQuantity();
						dollarAmount.Clear();
						AppendAmount(multiplier, dollarAmount);
					}
					writer.WriteText(dollarAmount.GetValue());
					writer.EndElement("Amount");
					writer.EndElement("CustomsValue");
				}
				// NaftaDetail is written only when bit 4 of lengthUnit is set. Its values come
				// from the dimension, notes and reference members that HandleRequestField fills
				// from the CommodityNafta fields.
				check = (lengthUnit & 4) != 0;
				if (check) {
					writer.StartElement("NaftaDetail");
					writer.WriteElement("PreferenceCriterion", HazmatTypeName(item.GetDimensionLength()));
					writer.WriteElement("ProducerDetermination", PackageUnitName(item.GetDimensionWidth()));
					writer.WriteElement("ProducerId", item.GetCustomsNotes());
					writer.WriteElement("NetCostMethod", AccountTypeName(item.GetDimensionHeight()));
					writer.StartElement("NetCostDateRange");
					writer.WriteElement("Begins", item.GetLineNotes());
					writer.WriteElement("Ends", item.GetLineReference());
					writer.EndElement("NetCostDateRange");
					writer.EndElement("NaftaDetail");
				}
				writer.EndElement("Commodities");
				index++;
			}
		}

		/// <summary>
		/// Reads package 0, so it expects at least one package. Only the first package's filing
		/// type is tested, but every package is rewritten to 31. notificationText accumulates
		/// across calls, so each status message carries all earlier notices too.
		/// </summary>
		private void ValidatePackaging() {
			var package = (ExportRecord)packages.Get(0);
			// Service codes 29, 24 and 23 (held in weightUnit) force packaging 31 unless the first
			// package already uses it.
			var m1 = !(weightUnit == 29 || weightUnit == 24 || weightUnit == 23) || package.FilingType() == 31;
			if (!m1) {
				int x;
				for (x = 0; x < packages.Count(); x++) {
					((ExportRecord)packages.Get(x)).SetFilingType(31);
				}
				notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for selected service type. \r\r\n");
				OnStatusMessage(notificationText.GetValue());
			}
			// A set DryIce bit likewise forces packaging 31 on every package.
			m1 = (specialServiceFlags & FlagValues.DryIce) == 0L || package.FilingType() == 31;
			if (!m1) {
				int x;
				for (x = 0; x < packages.Count(); x++) {
					((ExportRecord)packages.Get(x)).SetFilingType(31);
				}
				notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for Dry Ice shipment(s). \r\r\n");
				OnStatusMessage(notificationText.GetValue());
			}
			// A COD bit with any service other than 29 throws EngineException 528. This can happen
			// after the packaging changes above are already applied.
			m1 = (specialServiceFlags & FlagValues.Cod) == 0L || GetServiceType() == 29;
			if (!m1) {
				throw new EngineException(528, "In international shipments, COD special service is available for FedEx Ground only.");
			}
		}

		/// <summary>
		/// The base defaults are restored first, then this class's own state. weightUnit returns to
		/// service code 21 and referenceText to "ANY".
		/// </summary>
		public override void Reset() {
			base.Reset();
			Commodities.Clear();
			base.requestFlag = false;
			referenceText.SetValue("ANY");
			messageText.Clear();
			statementText.Clear();
			payor.Reset();
			weightUnit = 21;
		}

		/// <summary>
		/// Validation runs once, then each package gets its own new writer, send, parse and store,
		/// in index order. An exception stops the loop, leaving results already stored for earlier
		/// packages.
		/// </summary>
		public void ProcessEachPackage() {
			ValidatePackaging();
			for (int i = 0; i < packages.Count(); i++) {
				XmlRequestWriter request = new XmlRequestWriter();
				BuildShipRequest(request, i);
				SendRequest(request.GetText());
				ParseShipResponse(i);
				StorePackageResult(i);
			}
		}

		/// <summary>
		/// The index is checked before any validation or writing. Out-of-range values throw
		/// EngineException 432 without changing packages.
		/// </summary>
		public void ProcessPackage(int index) {
			if (index < 0 || index >= packages.Count()) {
				throw new EngineException(432, "No packages exists for the specified index.");
			}
			XmlRequestWriter request = new XmlRequestWriter();
			ValidatePackaging();
			BuildShipRequest(request, index);
			SendRequest(request.GetText());
			ParseShipResponse(index);
			StorePackageResult(index);
		}

		/// <summary>
		/// PackagingType always comes from package 0, whatever packageIndex is. PackageCount always
		/// gives the total number of packages, and only the line items depend on packageIndex.
		/// </summary>
		private void BuildShipRequest(XmlRequestWriter writer, int packageIndex) {
			ExportRecord firstPackage = (ExportRecord)packages.Get(0);
			WriteSoapEnvelopeStart(writer, "ProcessShipmentRequest", "http://fedex.com/ws/ship/v12");
			WriteWebAuthenticationDetail(writer);
			writer.Write("<TransactionDetail>\r\n");
			// With non-empty TransactionOptions the id is the CountDryIcePackages() result;
			// otherwise it is the literal "test ship".
			writer.WriteElement("CustomerTransactionId", TransactionOptions.Length() > 0 ? CountDryIcePackages() : "test ship");
			writer.Write("</TransactionDetail>\r\n");
			writer.Write("<Version>\r\n<ServiceId>ship</ServiceId>\r\n<Major>12</Major>\r\n<Intermediate>1</Intermediate>\r\n<Minor>0</Minor>\r\n</Version>\r\n");
			writer.Write("<RequestedShipment>\r\n");
			WriteTimestamp(writer, "ShipTimestamp", false);
			writer.WriteElement("DropoffType", base.ReferenceTypeName(GetDropoffType()));
			writer.WriteElement("ServiceType", InternationalServiceTypeName(GetServiceType()));
			writer.WriteElement("PackagingType", PackagingTypeName(firstPackage.FilingType()));
			writer.Write("<TotalWeight>\r\n");
			writer.WriteElement("Units", GetWeightUnit());
			writer.WriteElement("Value", GetApiVersion());
			writer.Write("</TotalWeight>\r\n");
			// TotalInsuredValue is omitted when the insured value is empty or parses to zero at 2
			// decimals.
			bool check = GetLength(GetInsuredValue()) > 0 && ParseAmount(GetInsuredValue(), 2) != 0d;
			if (check) {
				writer.Write("<TotalInsuredValue>\r\n");
				writer.WriteElement("Currency", GetCurrencyCode());
				writer.WriteElement("Amount", GetInsuredValue());
				writer.Write("\n</TotalInsuredValue>\r\n");
			}
			writer.WriteElement("PreferredCurrency", GetCurrencyCode());
			writer.Write("<Shipper>\r\n");
			// Shipper Tins depend on shipperTin being non-empty, while recipient Tins depend on
			// recipientTinType, not on the number.
			check = shipperTin.Length() > 0;
			if (check) {
				writer.Write("<Tins>\r\n");
				writer.WriteElement("TinType", GetShipperTinType());
				writer.WriteElement("Number", GetShipperTinNumber());
				writer.Write("</Tins>\r\n");
			}
			WriteContact(writer, ShipperContact);
			WriteAddress(writer, ShipperAddress, "Address");
			writer.Write("</Shipper>\r\n");
			writer.Write("<Recipient>\r\n");
			check = recipientTinType.Length() > 0;
			if (check) {
				writer.Write("<Tins>\r\n");
				writer.WriteElement("TinType", recipientTinType.GetValue());
				writer.WriteElement("Number", recipientTinNumber.GetValue());
				writer.Write("</Tins>\r\n");
			}
			WriteContact(writer, RecipientContact);
			WriteAddress(writer, RecipientAddress, "Address");
			writer.Write("</Recipient>\r\n");
			// Origin is written only when full address, region, code and street are all non-empty.
			// A partial origin is dropped rather than sent.
			check = GetLength(OriginAddress.FullAddress()) != 0 && GetLength(OriginAddress.Region()) != 0 && GetLength(OriginAddress.Code()) != 0 && GetLength(OriginAddress.Street()) > 0;
			if (check) {
				writer.Write("<Origin>\r\n");
				WriteContact(writer, OriginContact);
				WriteAddress(writer, OriginAddress, "Address");
				writer.Write("</Origin>\r\n");
			}
			writer.Write("<ShippingChargesPayment>\r\n");
			writer.WriteElement("PaymentType", RegionCodeName(PaymentDetail.Code()));
			WritePayor(PaymentDetail, writer);
			writer.Write("</ShippingChargesPayment>\r\n");
			WriteSpecialServicesRequested(writer);
			WriteFreightDetail(writer);
			// weightUnit holds the service code here, as set by SetInternationalServiceType.
			WriteBasicFreightItems(writer, weightUnit, Commodities);
			writer.WriteElement("DeliveryInstructions", GetDeliveryInstructions());
			WriteCustomsClearanceDetail(writer);
			check = IsInsightBlocked();
			if (check) {
				writer.WriteElement("BlockInsightVisibility", "1");
			}
			WriteLabelSpecification(writer);
			WriteDocumentSpecification(writer);
			writer.WriteElement("RateRequestTypes", ReservedName(GetRateRequestType()));
			// MasterTrackingId is written only for multi-package shipments once
			// GetMasterTrackingNumber returns a non-empty value.
			check = packages.Count() > 1 && GetLength(GetMasterTrackingNumber()) > 0;
			if (check) {
				writer.Write("<MasterTrackingId>\r\n");
				writer.WriteElement("FormId", GetMasterFormId());
				writer.WriteElement("TrackingNumber", GetMasterTrackingNumber());
				writer.Write("</MasterTrackingId>\r\n");
			}
			writer.WriteIntElement("PackageCount", packages.Count());
			WritePackageLineItems(writer, packageIndex);
			writer.Write("</RequestedShipment>\r\n");
			WriteSoapEnvelopeEnd(writer, "ProcessShipmentRequest");
		}

		/// <summary>
		/// Matches the field name against each known name in turn. A get returns the stored value
		/// as text, with int members turned into text by concatenation. A set stores field.Value()
		/// or field.IntValue() and then falls through to return "". Indexed names use field.Index()
		/// against Commodities, packages or notifications.
		/// </summary>
		protected internal override string HandleRequestField(FieldReader field) {
			// CODType is backed by referenceText.
			bool check = field.Matches("CODType");
			if (check) {
				check = field.IsGet();
				if (check) {
					return GetReferenceText();
				}
				SetReferenceText(field.Value());
			} else {
				// PackageCODAmount is kept in the indexed package's Instructions.
				check = field.Matches("PackageCODAmount");
				if (check) {
					check = field.IsGet();
					if (check) {
						return ((ExportRecord)packages.Get(field.Index())).Instructions();
					}
					((ExportRecord)packages.Get(field.Index())).SetInstructions(field.Value());
				} else {
					// CIMarksAndNumbers is kept in the commodity's Sku.
					check = field.Matches("CIMarksAndNumbers");
					if (check) {
						check = field.IsGet();
						if (check) {
							return ((CommodityItem)Commodities.Get(field.Index())).GetSku();
						}
						((CommodityItem)Commodities.Get(field.Index())).SetSku(field.Value());
					} else {
						// The NAFTA commodity values live in dimension, customs note, line note
						// and line reference members. WriteCommodities reads them back from the
						// same members.
						check = field.Matches("CommodityNaftaPreferenceCriterion");
						if (check) {
							check = field.IsGet();
							if (check) {
								return string.Concat("", ((CommodityItem)Commodities.Get(field.Index())).GetDimensionLength());
							}
							((CommodityItem)Commodities.Get(field.Index())).SetDimensionLength(field.IntValue());
						} else {
							check = field.Matches("CommodityNaftaProducerDetermination");
							if (check) {
								check = field.IsGet();
								if (check) {
									return string.Concat("", ((CommodityItem)Commodities.Get(field.Index())).GetDimensionWidth());
								}
								((CommodityItem)Commodities.Get(field.Index())).SetDimensionWidth(field.IntValue());
							} else {
								check = field.Matches("CommodityNaftaProducerId");
								if (check) {
									check = field.IsGet();
									if (check) {
										return ((CommodityItem)Commodities.Get(field.Index())).GetCustomsNotes();
									}
									((CommodityItem)Commodities.Get(field.Index())).SetCustomsNotes(field.Value());
								} else {
									check = field.Matches("CommodityNaftaNetCostMethod");
									if (check) {
										check = field.IsGet();
										if (check) {
											return string.Concat("", ((CommodityItem)Commodities.Get(field.Index())).GetDimensionHeight());
										}
										((CommodityItem)Commodities.Get(field.Index())).SetDimensionHeight(field.IntValue());
									} else {
										check = field.Matches("CommodityNaftaNetCostBeginDate");
										if (check) {
											check = field.IsGet();
											if (check) {
												return ((CommodityItem)Commodities.Get(field.Index())).GetLineNotes();
											}
											((CommodityItem)Commodities.Get(field.Index())).SetLineNotes(field.Value());
										} else {
											check = field.Matches("CommodityNaftaNetCostEndDate");
											if (check) {
												check = field.IsGet();
												if (check) {
													return ((CommodityItem)Commodities.Get(field.Index())).GetLineReference();
												}
												((CommodityItem)Commodities.Get(field.Index())).SetLineReference(field.Value());
											} else {
												// The signature and blanket period values go to the
												// shared NaftaCertificate rather than to a
												// commodity, so they take no index.
												check = field.Matches("NaftaAuthorizedSignatureName");
												if (check) {
													check = field.IsGet();
													if (check) {
														return NaftaCertificate.GetSignatory().GetName();
													}
													NaftaCertificate.GetSignatory().SetName(field.Value());
												} else {
													check = field.Matches("NaftaAuthorizedSignatureCompany");
													if (check) {
														check = field.IsGet();
														if (check) {
															return NaftaCertificate.GetSignatory().GetCompany();
														}
														NaftaCertificate.GetSignatory().SetCompany(field.Value());
													} else {
														check = field.Matches("NaftaAuthorizedSignaturePhone");
														if (check) {
															check = field.IsGet();
															if (check) {
																return NaftaCertificate.GetSignatory().GetPhone();
															}
															NaftaCertificate.GetSignatory().SetPhone(field.Value());
														} else {
															check = field.Matches("NaftaBlanketPeriodBeginDate");
															if (check) {
																check = field.IsGet();
																if (check) {
																	return NaftaCertificate.GetBlanketBeginDate();
																}
																NaftaCertificate.SetBlanketBeginDate(field.Value());
															} else {
																check = field.Matches("NaftaBlanketPeriodEndDate");
																if (check) {
																	check = field.IsGet();
																	if (check) {
																		return NaftaCertificate.GetBlanketEndDate();
																	}
																	NaftaCertificate.SetBlanketEndDate(field.Value());
																} else {
																	check = field.Matches("NaftaImporterSpecification");
																	if (check) {
																		check = field.IsGet();
																		if (check) {
																			return string.Concat("", NaftaCertificate.GetImporterSpecification());
																		}
																		NaftaCertificate.SetImporterSpecification(field.IntValue());
																	} else {
																		// Setting NotifyCount resizes the list to the new
																		// count. With 3 entries, a set of 5 gives a
																		// difference of 2, so two new StatusRecord entries
																		// are added; a set of 1 gives -2, so Resize(1) runs.
																		// An equal count changes nothing.
																		check = field.Matches("NotifyCount");
																		if (check) {
																			check = field.IsGet();
																			if (check) {
																				return string.Concat("", notifications.Count());
																			}
																			var v2 = field.IntValue() - notifications.Count();
																			check = v2 < 0;
																			if (check) {
																				notifications.Resize(field.IntValue());
																			} else {
																				int i;
																				for (i = 0; i < v2; i++) {
																					notifications.Add(new StatusRecord());
																				}
																			}
																		} else {
																			// The Notify fields map onto StatusRecord members:
																			// Aggregate to Label, Email to Detail, Fax to Code,
																			// Message to Note, Name to Reason, NotificationFlags
																			// to Flags and RecipientType to Level.
																			check = field.Matches("NotifyAggregate");
																			if (check) {
																				check = field.IsGet();
																				if (check) {
																					return ((StatusRecord)notifications.Get(field.Index())).GetLabel();
																				}
																				((StatusRecord)notifications.Get(field.Index())).SetLabel(field.Value());
																			} else {
																				check = field.Matches("NotifyEmail");
																				if (check) {
																					check = field.IsGet();
																					if (check) {
																						return ((StatusRecord)notifications.Get(field.Index())).GetDetail();
																					}
																					((StatusRecord)notifications.Get(field.Index())).SetDetail(field.Value());
																				} else {
																					check = field.Matches("NotifyFax");
																					if (check) {
																						check = field.IsGet();
																						if (check) {
																							return ((StatusRecord)notifications.Get(field.Index())).GetCode();
																						}
																						((StatusRecord)notifications.Get(field.Index())).SetCode(field.Value());
																					} else {
																						check = field.Matches("NotifyMessage");
																						if (check) {
																							check = field.IsGet();
																							if (check) {
																								return ((StatusRecord)notifications.Get(field.Index())).GetNote();
																							}
																							((StatusRecord)notifications.Get(field.Index())).SetNote(field.Value());
																						} else {
																							check = field.Matches("NotifyName");
																							if (check) {
																								check = field.IsGet();
																								if (check) {
																									return ((StatusRecord)notifications.Get(field.Index())).GetReason();
																								}
																								((StatusRecord)notifications.Get(field.Index())).SetReason(field.Value());
																							} else {
																								check = field.Matches("NotifyNotificationFlags");
																								if (check) {
																									check = field.IsGet();
																									if (check) {
																										return string.Concat("", ((StatusRecord)notifications.Get(field.Index())).GetFlags());
																									}
																									((StatusRecord)notifications.Get(field.Index())).SetFlags(field.IntValue());
																								} else {
																									check = field.Matches("NotifyRecipientType");
																									if (check) {
																										check = field.IsGet();
																										if (check) {
																											return string.Concat("", ((StatusRecord)notifications.Get(field.Index())).GetLevel());
																										}
																										((StatusRecord)notifications.Get(field.Index())).SetLevel(field.IntValue());
																									} else {
																										// Any name not matched above is passed to the base
																										// class, whose result is returned unchanged.
																										return base.HandleRequestField(field);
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
			}
			// Reached only after a set, which returns an empty string.
			return "";
		}

		/// <summary>
		/// The message goes to NotificationHost only when statusHandler is null and a host exists.
		/// In every other case this override does nothing with it.
		/// </summary>
		public override void OnStatusMessage(string message) {
			if (statusHandler != null || NotificationHost == null) {
				return;
			}
			NotificationHost.FireNotification(message);
		}
	}
}
