/*
 * Builds the XML body of an international ship-confirm request, in SOAP or plain XML form chosen
 * by UseSoap, from its own fields and state inherited from ShipmentClient. Values arrive through
 * the typed setters or through Resolve, which reads or writes one named setting, and Reset
 * restores the defaults. GetShipToPostalCode runs ValidateForms, the only code here that derives
 * the five IncludeForm flags from FormFlags and rejects inconsistent settings. WriteAccessHeader
 * then writes the whole shipment in a fixed element order. It calls the private writers for
 * contacts, payment and invoice totals, and for the international forms section, which in turn
 * writes products, invoice details, CN22 data and export data.
 */
using System;

namespace MimeCore
{
/// <summary>
/// Writes a ship-confirm request for international shipments on top of ShipmentClient, adding
/// customs forms, duties payment, sold-to data and CN22 content to what the base class writes.
/// </summary>
internal sealed class ShipmentRequestWriter : ShipmentClient
{
/// <summary>
/// Invoice data for form 01: WriteInvoiceDetails uses GetCurrency as the invoice number,
/// GetDescription as the invoice date, GetPieces and GetWeight as terms and reason codes,
/// GetServiceName as comments, GetBaseRate as freight and GetSurcharge as insurance.
/// </summary>
private RateQuote invoiceInfo = new RateQuote();

/// <summary>
/// Payer of duties, written as the "02" charge; its Code() selects the billing branch in
/// WriteItemizedCharge, and codes 1 and 2 need a non-zero base.Lv of FM() or ValidateForms throws.
/// </summary>
private PostalAddress dutiesPayer = new PostalAddress();

/// <summary>
/// Sold-to and ultimate-consignee contact; when base.Lv is zero for its phone, full name, company
/// and email, WriteSoldToContact replaces it with ToContact.
/// </summary>
private Address2 consignee = new Address2();

/// <summary>
/// Address written for SoldTo and UltimateConsignee; replaced by base.ShipToAddress when base.Lv is
/// zero for its Lw, FM, FL and FF parts.
/// </summary>
private AddressData consigneeAddress = new AddressData();

/// <summary>
/// Export license data for form 02: filing option, in-bond code, origin, transport mode, license or
/// exception code, and a Fr() value that overrides the shipper and sender tax ids when base.Lv of
/// it is non-zero.
/// </summary>
protected internal LicenseDetails ExportInfo = new LicenseDetails();

/// <summary>
/// Set through Resolve; when on, AdditionalDocumentIndicator is written and the form 04 blanket
/// period is skipped.
/// </summary>
private bool additionalDocumentIndicator;

/// <summary>
/// MILabelCN22 setting; it must match form 09 or ValidateForms throws, and it adds
/// MILabelCN22Indicator for services 37 to 39.
/// </summary>
private bool miLabelCn22;

/// <summary>
/// When on, OverridePaperlessIndicator is the last child of the forms block.
/// </summary>
private bool overridePaperlessIndicator;

/// <summary>
/// Defaults to true in Reset; when false and the country test in WriteAccessHeader passes, only the
/// shipment charge is written, never the duties payer.
/// </summary>
private bool sendDutiesPayor;

/// <summary>
/// Bit mask of requested forms: 1 is form 01, 2 is form 02, 4 is form 03, 8 is form 04, 16 is form
/// 09 (CN22); zero or a negative value writes no InternationalForms section.
/// </summary>
protected internal int FormFlags;

protected internal int ProducerInfoCode;

/// <summary>
/// CN22 type; 0 is written as type 4, which also adds CN22OtherDescription.
/// </summary>
protected internal int Cn22Type;

protected internal int Cn22Quantity;

/// <summary>
/// ValidateForms clears all five IncludeForm flags and sets them from FormFlags; they decide which
/// form types, contacts and product children are written.
/// </summary>
protected internal bool IncludeForm01;

protected internal bool IncludeForm02;

protected internal bool IncludeForm04;

protected internal bool IncludeForm03;

protected internal bool IncludeForm09;

private TextBuffer exportDate = new TextBuffer();

private TextBuffer exportingCarrier = new TextBuffer();

private TextBuffer currencyCode3 = new TextBuffer();

private TextBuffer blanketPeriod = new TextBuffer();

private TextBuffer preferenceCriteria = new TextBuffer();

private TextBuffer shipmentDescription = new TextBuffer();

private TextBuffer packageNumber = new TextBuffer();

/// <summary>
/// Invoice total text; Reset sets it to "1", and its part before the first '.' becomes
/// InvoiceLineTotal and CN22ContentTotalValue.
/// </summary>
private TextBuffer invoiceTotal = new TextBuffer();

/// <summary>
/// Form image set from the "/Form/Image/GraphicImage" value in GetShipToPostalCode, decoded if
/// base64, and read as bytes by GetCodFundsCode.
/// </summary>
protected internal TextBuffer GraphicImage = new TextBuffer();

private TextBuffer declarationStatement = new TextBuffer();

private TextBuffer invoiceDiscount = new TextBuffer();

private TextBuffer otherCharges = new TextBuffer();

private TextBuffer otherChargesDescription = new TextBuffer();

private TextBuffer accountTaxId = new TextBuffer();

private TextBuffer senderTaxId = new TextBuffer();

private TextBuffer recipientTaxId = new TextBuffer();

private TextBuffer soldToTaxId = new TextBuffer();

private TextBuffer cn22OtherDescription = new TextBuffer();

private TextBuffer cn22FoldHereText = new TextBuffer();

private TextBuffer cn22CountryOfOrigin = new TextBuffer();

private TextBuffer cn22TariffNumber = new TextBuffer();

/// <summary>
/// Set in the constructor only when the owner implements IShipErrorNotifier; otherwise it stays
/// null.
/// </summary>
internal IShipErrorNotifier ShipmentContext;

/// <summary>
/// Reset runs once so every field holds its default; an EngineException from it is caught and
/// discarded, so construction still completes.
/// </summary>
public ShipmentRequestWriter(object owner, object context) : base(owner, context) {
	if (owner is IShipErrorNotifier) {
		this.ShipmentContext = (IShipErrorNotifier) owner;
	}
	try {
		this.Reset();
	}
	catch (EngineException ) {
	}
}

/// <summary>
/// These helpers turn stored integer codes into request text by looking them up in CodeTables;
/// ProducerInfoText feeds ProducerInfo for form 04 and the others feed the export type, in-bond,
/// exception, terms and reason elements.
/// </summary>
public string ExceptionCodeText(int code) {
	return CodeTables.GetCustomsExemptionCode(code);
}

public string ExportTypeText(int code) {
	return CodeTables.GetTransportModeCode(code);
}

public string InBondCodeText(int code) {
	return CodeTables.GetDocumentCode(code);
}

public string ProducerInfoText(int code) {
	return CodeTables.GetYesNoText(code);
}

public string ReasonForExportText(int code) {
	return CodeTables.GetExportReason(code);
}

public string TermsOfShipmentText(int code) {
	return CodeTables.GetIncotermCode(code);
}

/// <summary>
/// Returns SpareItems, the commodity list that WriteProducts and the invoice line total walk;
/// Packages is a separate list used for piece count and CN22 content.
/// </summary>
public ObjectList GetPackages() {
	return this.SpareItems;
}

/// <summary>
/// The accessors below hand out and replace the shared objects themselves; WriteSoldToContact and
/// WriteConsigneeAddress may later swap in ToContact or ShipToAddress, so a value set here is used
/// only when its checked parts are not all zero under base.Lv.
/// </summary>
public Address2 GetBillToAddress() {
	return this.consignee;
}

public void SetConsignee(Address2 value) {
	this.consignee = value;
}

public AddressData GetShipFromAddress() {
	return this.consigneeAddress;
}

public void SetAddress(AddressData value) {
	this.consigneeAddress = value;
}

/// <summary>
/// Returns the duties payer object that SetDutiesPayer replaces.
/// </summary>
public PostalAddress GetShipToAddress() {
	return this.dutiesPayer;
}

public void SetDutiesPayer(PostalAddress value) {
	this.dutiesPayer = value;
}

/// <summary>
/// Returns invoiceInfo, the RateQuote holding the form 01 invoice data.
/// </summary>
public RateQuote GetCredentials() {
	return this.invoiceInfo;
}

public void SetInvoiceInfo(RateQuote value) {
	this.invoiceInfo = value;
}

/// <summary>
/// Returns ExportInfo, the license data used for form 02.
/// </summary>
public LicenseDetails IsCertified() {
	return this.ExportInfo;
}

public void SetExportInfo(LicenseDetails value) {
	this.ExportInfo = value;
}

/// <summary>
/// Returns the export date text; WriteInternationalForms reads it here and fills it from
/// base.GetShipToState() when base.Lv of it is zero.
/// </summary>
public string GetRawPayload() {
	return this.exportDate.q();
}

/// <summary>
/// Returns the exporting carrier text written under ExportingCarrier for forms 02 and 03.
/// </summary>
public string GetAccessLicense() {
	return this.exportingCarrier.q();
}

/// <summary>
/// Returns FormFlags, the form bit mask.
/// </summary>
public int GetCodAmount() {
	return this.FormFlags;
}

/// <summary>
/// Returns the form image bytes after SetGraphicImage has stored and decoded them.
/// </summary>
public byte[] GetCodFundsCode() {
	return this.GraphicImage.GetBytes();
}

/// <summary>
/// Returns currencyCode3, which GetShipToPostalCode passes to Mv with the image; the CurrencyCode
/// elements are written from base.GetCurrencyCode() instead, so this value does not reach them.
/// </summary>
public string GetCurrencyCode() {
	return this.currencyCode3.q();
}

/// <summary>
/// Returns the blanket period text that WriteBlanketPeriod splits at its first '-'.
/// </summary>
public string ShouldIncludeDetails() {
	return this.blanketPeriod.q();
}

/// <summary>
/// Returns the form 04 preference criteria.
/// </summary>
public string GetResponseXml() {
	return this.preferenceCriteria.q();
}

public int GetRequestXml() {
	return this.ProducerInfoCode;
}

/// <summary>
/// Returns the shipment description, written as Description only when origin and destination
/// country codes differ.
/// </summary>
public string GetPickupType() {
	return this.shipmentDescription.q();
}

/// <summary>
/// Returns the package number text; when base.Lv of it is non-zero, WriteAccessHeader passes it to
/// WriteReferenceNumbers.
/// </summary>
public string GetShipToName() {
	return this.packageNumber.q();
}

/// <summary>
/// Returns the invoice total text used by WriteInvoiceLineTotal and WriteCn22Form.
/// </summary>
public string GetShipToCity() {
	return this.invoiceTotal.q();
}

public void SetExportDate(string value) {
	this.exportDate.SetText(value);
}

public void SetExportingCarrier(string value) {
	this.exportingCarrier.SetText(value);
}

public void SetFormFlags(int value) {
	this.FormFlags = value;
}

/// <summary>
/// The stored text is passed through DecodeIfBase64 right away, so GetCodFundsCode returns the
/// decoded bytes.
/// </summary>
public void SetGraphicImage(string value) {
	this.GraphicImage.SetText(value);
	this.GraphicImage.DecodeIfBase64();
}

public void SetCurrencyCode3(string value) {
	this.currencyCode3.SetText(value);
}

public void SetBlanketPeriod(string value) {
	this.blanketPeriod.SetText(value);
}

public void SetPreferenceCriteria(string value) {
	this.preferenceCriteria.SetText(value);
}

public void SetProducerInfoCode(int value) {
	this.ProducerInfoCode = value;
}

/// <summary>
/// Accepts only codes 37 to 48, 50 to 60 and 62 to 65; 49, 61 and every other value throw
/// EngineException 528 and leave ServiceOption unchanged. Within the accepted set,
/// WriteAccessHeader treats 37 to 39 and 62 to 65 specially.
/// </summary>
public void SetServiceType(int value) {
	if (!(value == 40 || value == 41 || value == 42 || value == 43 || value == 44 || value == 45 || value == 46 || value == 47 || value == 48 || value == 50 || value == 51 || value == 52 || value == 53 || value == 54 || value == 55 || value == 56 || value == 57 || value == 58 || value == 59 || value == 60 || value == 38 || value == 39 || value == 37 || value == 63 || value == 64 || value == 62 || value == 65)) {
		throw new EngineException(528, "UPS International service type is invalid.");
	}
	this.ServiceOption = value;
}

public void SetShipmentDescription(string value) {
	this.shipmentDescription.SetText(value);
}

public void SetPackageNumber(string value) {
	this.packageNumber.SetText(value);
}

public void SetInvoiceTotal(string value) {
	this.invoiceTotal.SetText(value);
}

/// <summary>
/// Writes the shipper block for form 02. A non-zero base.Lv of ExportInfo.Fr() overwrites
/// accountTaxId first, so that value wins over a configured AccountTaxId. The contact's GetPhone
/// value goes into Name and Credentials.FL() into ShipperNumber.
/// </summary>
private void WriteAccountShipper(XmlRequestWriter writer) {
	if (base.Lv(this.ExportInfo.Fr()) != 0) {
		this.accountTaxId.SetText(this.ExportInfo.Fr());
	}
	writer.Ev("Name", this.ShipperContact.GetPhone());
	writer.Ev("AttentionName", this.ShipperContact.GetFullName());
	writer.K("ShipperNumber", base.Credentials.FL(), true);
	this.WritePhoneElement(this.ShipperContact.GetCompany(), writer);
	writer.Ev("EMailAddress", this.ShipperContact.GetEmail());
	writer.K("TaxIdentificationNumber", this.accountTaxId.q(), true);
}

/// <summary>
/// Writes the ShipFrom contact for form 02, like WriteAccountShipper but with senderTaxId, no
/// ShipperNumber, and the GetPhone value tagged Name under SOAP or CompanyName otherwise;
/// ExportInfo.Fr() overwrites senderTaxId under the same condition.
/// </summary>
private void WriteSedShipFrom(XmlRequestWriter writer) {
	if (base.Lv(this.ExportInfo.Fr()) != 0) {
		this.senderTaxId.SetText(this.ExportInfo.Fr());
	}
	writer.Ev(this.UseSoap ? "Name" : "CompanyName", this.ShipperContact.GetPhone());
	writer.Ev("AttentionName", this.ShipperContact.GetFullName());
	this.WritePhoneElement(this.ShipperContact.GetCompany(), writer);
	writer.Ev("EMailAddress", this.ShipperContact.GetEmail());
	writer.K("TaxIdentificationNumber", this.senderTaxId.q(), true);
}

/// <summary>
/// Writes the SoldTo contact. If base.Lv is zero for all four contact values, consignee is replaced
/// by ToContact; if it is zero for soldToTaxId, that field takes the recipientTaxId object. Both
/// replacements remain in the fields after the call.
/// </summary>
private void WriteSoldToContact(XmlRequestWriter writer) {
	if (base.Lv(this.consignee.GetPhone()) == 0 && base.Lv(this.consignee.GetFullName()) == 0 && base.Lv(this.consignee.GetCompany()) == 0 && base.Lv(this.consignee.GetEmail()) == 0) {
		this.consignee = this.ToContact;
	}
	if (base.Lv(this.soldToTaxId.q()) == 0) {
		this.soldToTaxId = this.recipientTaxId;
	}
	writer.K(this.UseSoap ? "Name" : "CompanyName", this.consignee.GetPhone(), true);
	// AttentionName gets false as the last argument of K only in SOAP mode; the company value
	// always gets true.
	writer.K("AttentionName", this.consignee.GetFullName(), this.UseSoap ? false : true);
	this.WritePhoneElement(this.consignee.GetCompany(), writer);
	writer.Ev("EMailAddress", this.consignee.GetEmail());
	writer.Ev("TaxIdentificationNumber", this.soldToTaxId.q());
}

/// <summary>
/// Writes an Address element for the consignee. When base.Lv is zero for Lw, FM, FL and FF,
/// consigneeAddress is replaced by base.ShipToAddress and stays replaced. In SOAP mode both street
/// lines use the repeated tag AddressLine, otherwise AddressLine1 and AddressLine2.
/// </summary>
private void WriteConsigneeAddress(XmlRequestWriter writer) {
	if (base.Lv(this.consigneeAddress.Lw()) == 0 && base.Lv(this.consigneeAddress.FM()) == 0 && base.Lv(this.consigneeAddress.FL()) == 0 && base.Lv(this.consigneeAddress.FF()) == 0) {
		this.consigneeAddress = base.ShipToAddress;
	}
	writer.n("<Address>\r\n");
	writer.K(this.UseSoap ? "AddressLine" : "AddressLine1", this.consigneeAddress.Lw(), true);
	writer.Ev(this.UseSoap ? "AddressLine" : "AddressLine2", this.consigneeAddress.LZ());
	writer.K("City", this.consigneeAddress.FM(), true);
	writer.Ev("StateProvinceCode", this.consigneeAddress.FL());
	writer.Ev("PostalCode", this.consigneeAddress.FF());
	writer.K("CountryCode", this.consigneeAddress.FE(), true);
	writer.n("</Address>\r\n");
}

/// <summary>
/// Writes one ShipmentCharge for the itemized (plain XML) payment form, with chargeType "01" for
/// the shipment or "02" for duties. payer.Code() picks the body: 0 bills the shipper account
/// Credentials.FL() and also passes it to payer.Fu; 1 bills the receiver; 2 bills a third party
/// with FM(), Street() and Country(); 4 writes the consignee-billed marker. Any other code leaves
/// only Type inside the element.
/// </summary>
private void WriteItemizedCharge(XmlRequestWriter writer, PostalAddress payer, string chargeType) {
	writer.n("<ShipmentCharge>\r\n");
	writer.Ev("Type", chargeType);
	if (payer.Code() == 0) {
		payer.Fu(base.Credentials.FL());
		writer.n("<BillShipper>\r\n");
		writer.Ev("AccountNumber", base.Credentials.FL());
		writer.n("</BillShipper>\r\n");
	}
	else {
		if (payer.Code() == 1) {
			writer.n("<BillReceiver>\r\n");
			writer.K("AccountNumber", payer.FM(), true);
			// The receiver PostalCode is added only when base.Lv(payer.Street()) is non-zero; the
			// third-party branch writes PostalCode unconditionally.
			if (base.Lv(payer.Street()) != 0) {
				writer.n("<Address>\r\n");
				writer.Ev("PostalCode", payer.Street());
				writer.n("</Address>\r\n");
			}
			writer.n("</BillReceiver>\r\n");
		}
		else {
			if (payer.Code() == 2) {
				writer.n("<BillThirdParty>\r\n<BillThirdPartyShipper>\r\n");
				writer.K("AccountNumber", payer.FM(), true);
				writer.n("<ThirdParty>\r\n<Address>\r\n");
				writer.Ev("PostalCode", payer.Street());
				writer.K("CountryCode", payer.Country(), true);
				writer.n("</Address>\r\n</ThirdParty>\r\n");
				writer.n("</BillThirdPartyShipper>\r\n</BillThirdParty>\r\n");
			}
			else {
				if (payer.Code() == 4) {
					// The empty marker is named ConsigneeBilledIndicator in SOAP mode and
					// ConsigneeBilled otherwise.
					writer.n(this.UseSoap ? "<ConsigneeBilledIndicator/>\r\n" : "<ConsigneeBilled/>\r\n");
				}
			}
		}
	}
	writer.n("</ShipmentCharge>\r\n");
}

/// <summary>
/// Writes InvoiceLineTotal only for origin US to destination CA or PR, compared through I, and only
/// when no entry in Packages has FilingType 2. The currency comes from base.GetCurrencyCode().
/// </summary>
private void WriteInvoiceLineTotal(XmlRequestWriter writer) {
	TextBuffer unitValue = new TextBuffer();
	int total = 0;
	bool hasFilingTypeTwo = false;
	// A single package with filing type 2 is enough to skip the element.
	for (int i = 0; i < this.Packages.H(); i++) {
		ExportRecord record = (ExportRecord) this.Packages.Z(i);
		if (record.FilingType() == 2) {
			hasFilingTypeTwo = true;
		}
	}
	if (!hasFilingTypeTwo) {
		if (this.I(base.ShipFromAddress.FE(), "US") == 0 && (this.I(base.ShipToAddress.FE(), "CA") == 0 || this.I(base.ShipToAddress.FE(), "PR") == 0)) {
			// When the invoice total has base.Lv zero or equals "0", Fq of each commodity's unit
			// value times its quantity is summed and total / 100 is appended by integer division;
			// a sum of 3750 appends 37. Reset sets the total to "1", so this runs only after it
			// was set to "0" or to text with base.Lv zero.
			if (base.Lv(this.GetShipToCity()) == 0 || this.I(this.GetShipToCity(), "0") == 0) {
				for (int j = 0; j < this.SpareItems.H(); j++) {
					CommodityItem item = (CommodityItem) this.SpareItems.Z(j);
					unitValue.SetText(item.GetUnitValue());
					total = total + this.Fq(unitValue) * item.GetQuantity();
				}
				this.invoiceTotal.AppendNumber(total / 100);
			}
			// The written value is a copy of the invoice total cut at the first '.' found in
			// invoiceTotal, so "12.50" becomes "12"; when that index is not above zero the text is
			// written whole.
			TextBuffer lineTotal = new TextBuffer();
			lineTotal.SetText(this.GetShipToCity());
			if (this.invoiceTotal.IndexOf(".") > 0) {
				lineTotal.Crop(0, this.invoiceTotal.IndexOf("."));
			}
			writer.n("<InvoiceLineTotal>\r\n");
			writer.K("CurrencyCode", base.GetCurrencyCode(), true);
			writer.K("MonetaryValue", lineTotal.q(), true);
			writer.n("</InvoiceLineTotal>\r\n");
		}
	}
}

/// <summary>
/// Order of the ShipmentServiceOptions children: special services, COD (passed -1), notifications,
/// electronic return label, then the international forms.
/// </summary>
private void WriteServiceOptions(XmlRequestWriter writer) {
	this.WriteSpecialServices(writer);
	base.WriteCod(writer, -1);
	this.WriteNotifications(writer);
	this.WriteElectronicReturnLabel(writer);
	this.WriteInternationalForms(writer);
}

/// <summary>
/// Writes the InternationalForms block from the IncludeForm flags. In SOAP mode each direct child
/// carries the forms namespace attribute; otherwise the attribute text is empty. Child order is
/// form types, additional document marker, SED filing option, CN22 form, contacts, products,
/// invoice details, blanket period, export date and carrier, SED details, and the paperless
/// override.
/// </summary>
protected internal void WriteInternationalForms(XmlRequestWriter writer) {
	string formNamespace;
	if (this.FormFlags <= 0) {
		return;
	}
	if (this.UseSoap) {
		formNamespace = " xmlns=\"http://www.ups.com/XMLSchema/XOLTWS/IF/v1.0\"";
	}
	else {
		formNamespace = "";
	}
	writer.n("<InternationalForms>\r\n");
	// On a return shipment, meaning any return flag or the FlagValues.auw bit in SpecialServices,
	// form 01 is written as type 05 and the other type codes are not written; ValidateForms
	// already rejects forms 02, 03 and 04 on returns.
	if (this.IncludeForm01 && (this.ReturnPrintAndMail || this.ReturnServiceFirstAttempt || this.ReturnServiceThirdAttempt || this.ElectronicReturnLabel || (this.SpecialServices & FlagValues.auw) != 0L)) {
		writer.n("<FormType");
		writer.n(formNamespace);
		writer.n(">05</FormType>\r\n");
	}
	else {
		if (this.IncludeForm01) {
			writer.n("<FormType");
			writer.n(formNamespace);
			writer.n(">01</FormType>\r\n");
		}
		if (this.IncludeForm02) {
			writer.n("<FormType");
			writer.n(formNamespace);
			writer.n(">02</FormType>\r\n");
		}
		if (this.IncludeForm03) {
			writer.n("<FormType");
			writer.n(formNamespace);
			writer.n(">03</FormType>\r\n");
		}
		if (this.IncludeForm04) {
			writer.n("<FormType");
			writer.n(formNamespace);
			writer.n(">04</FormType>\r\n");
		}
		if (this.IncludeForm09) {
			writer.n("<FormType");
			writer.n(formNamespace);
			writer.n(">09</FormType>\r\n");
		}
	}
	if (this.additionalDocumentIndicator) {
		writer.n("<AdditionalDocumentIndicator");
		writer.n(formNamespace);
		writer.n("/>\r\n");
	}
	// The form 02 filing option is 02 when ExportInfo.IsLicensed() is true and 01 otherwise.
	if (this.IncludeForm02) {
		if (this.ExportInfo.IsLicensed()) {
			writer.n("<SEDFilingOption");
			writer.n(formNamespace);
			writer.n(">02</SEDFilingOption>\r\n");
		}
		else {
			writer.n("<SEDFilingOption");
			writer.n(formNamespace);
			writer.n(">01</SEDFilingOption>\r\n");
		}
	}
	if (this.IncludeForm09) {
		this.WriteCn22Form(writer, formNamespace);
	}
	this.WriteContacts(writer, formNamespace);
	this.WriteProducts(writer, formNamespace);
	if (this.IncludeForm01) {
		this.WriteInvoiceDetails(writer, formNamespace);
	}
	// BlanketPeriod is written for form 04 only when the additional document indicator is off.
	if (this.IncludeForm04 && !this.additionalDocumentIndicator) {
		this.WriteBlanketPeriod(writer, formNamespace);
	}
	if (this.IncludeForm02 || this.IncludeForm03) {
		// An export date with base.Lv zero is first filled from base.GetShipToState(), and the
		// filled value stays in exportDate.
		if (base.Lv(this.GetRawPayload()) == 0) {
			this.SetExportDate(base.GetShipToState());
		}
		writer.n("<ExportDate");
		writer.n(formNamespace);
		writer.n(">");
		writer.n(this.GetRawPayload());
		writer.n("</ExportDate>\r\n");
		writer.n("<ExportingCarrier");
		writer.n(formNamespace);
		writer.n(">");
		writer.n(this.GetAccessLicense());
		writer.n("</ExportingCarrier>\r\n");
		if (this.IncludeForm02) {
			this.WriteSedDetails(writer, formNamespace);
		}
	}
	if (this.overridePaperlessIndicator) {
		writer.n("<OverridePaperlessIndicator");
		writer.n(formNamespace);
		writer.n("/>\r\n");
	}
	writer.n("</InternationalForms>\r\n");
}

/// <summary>
/// Writes one Product per SpareItems entry. Children depend on the forms: Unit for 01 or 09, origin
/// country for 01, 03 or 04, net cost and producer data for 04, package count for 03, weight for 02
/// or 03, and Schedule B, export type and total value for 02. The last argument of T and K is
/// IncludeForm01 for Unit number and value, and form 04 or 01 for CommodityCode.
/// </summary>
private void WriteProducts(XmlRequestWriter writer, string formNamespace) {
	for (int i = 0; i < this.SpareItems.H(); i++) {
		CommodityItem item = (CommodityItem) this.SpareItems.Z(i);
		writer.n("<Product");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.K("Description", item.GetDescription(), true);
		if (this.IncludeForm01 || this.IncludeForm09) {
			writer.n("<Unit>\r\n");
			writer.T("Number", item.GetQuantity(), this.IncludeForm01);
			writer.n("<UnitOfMeasurement>\r\n");
			writer.K("Code", item.GetUnitOfMeasure(), true);
			writer.n("</UnitOfMeasurement>\r\n");
			writer.K("Value", item.GetUnitValue(), this.IncludeForm01);
			writer.n("</Unit>\r\n");
		}
		writer.K("CommodityCode", item.GetHsTariffCode(), this.IncludeForm04 || this.IncludeForm01);
		if (this.IncludeForm01 || this.IncludeForm03 || this.IncludeForm04) {
			writer.K("OriginCountryCode", item.GetCountryOfOrigin(), true);
		}
		if (this.IncludeForm04) {
			writer.Ev("NetCostCode", "NC");
			// Form 04 net cost uses the fixed code NC and the same fixed date range for every
			// product.
			writer.xb("NetCostDateRange");
			writer.Ev("BeginDate", "00010101");
			writer.Ev("EndDate", "29990101");
			writer.xI("NetCostDateRange");
			writer.Ev("PreferenceCriteria", this.preferenceCriteria.q());
			writer.Ev("ProducerInfo", this.ProducerInfoText(this.ProducerInfoCode));
		}
		if (this.IncludeForm03) {
			writer.T("NumberOfPackagesPerCommodity", item.GetNumberOfUnits(), this.IncludeForm03);
		}
		if (this.IncludeForm03 || this.IncludeForm02) {
			writer.n("<ProductWeight>\r\n");
			writer.n("<UnitOfMeasurement>\r\n");
			writer.K("Code", this.GetWeightUnit(), true);
			// Code and Description of the weight unit both use the same GetWeightUnit() text.
			writer.K("Description", this.GetWeightUnit(), true);
			writer.n("</UnitOfMeasurement>\r\n");
			writer.K("Weight", item.GetUnitWeight(), true);
			writer.n("</ProductWeight>\r\n");
		}
		if (this.IncludeForm02) {
			writer.n("<ScheduleB>\r\n");
			writer.K("Number", item.GetCommodityClass(), true);
			writer.n("<UnitOfMeasurement>\r\n");
			writer.Ev("Code", "X");
			writer.Ev("Description", "No quantity required");
			writer.n("</UnitOfMeasurement>\r\n");
			writer.n("</ScheduleB>\r\n");
			writer.K("ExportType", this.ExportTypeText(item.GetSortOrder()), true);
			// SEDTotalValue starts as Fq of the unit value times the quantity and is passed to ME
			// with the buffer; what ME leaves in totalValue is written.
			TextBuffer totalValue = new TextBuffer();
			totalValue.SetText(item.GetUnitValue());
			int total = this.Fq(totalValue) * item.GetQuantity();
			this.ME(total, totalValue);
			writer.K("SEDTotalValue", totalValue.q(), true);
		}
		// GetIsSignatureRequired holds the NAFTAExcludeFromForm setting from Resolve, so a marked
		// item is excluded from form 04.
		if (item.GetIsSignatureRequired()) {
			writer.n("<ExcludeFromForm>\r\n<FormType>04</FormType>\r\n</ExcludeFromForm>\r\n");
		}
		// Every product, whatever the forms, gets PackagingListInfo linking GetPackagingType() as
		// package number and GetNumberOfUnits() as amount.
		writer.n("<PackagingListInfo>\r\n");
		writer.n("<PackageAssociated>\r\n");
		writer.Ev("PackageNumber", item.GetPackagingType());
		writer.EH("ProductAmount", item.GetNumberOfUnits());
		writer.n("</PackageAssociated>\r\n");
		writer.n("</PackagingListInfo>\r\n");
		writer.n("</Product>\r\n");
	}
}

/// <summary>
/// Writes the form 01 invoice fields from invoiceInfo. InvoiceNumber, Comments,
/// DeclarationStatement, OtherCharges and Discount are skipped when base.Lv of their text is zero;
/// InvoiceDate, TermsOfShipment, ReasonForExport and CurrencyCode are always written.
/// </summary>
private void WriteInvoiceDetails(XmlRequestWriter writer, string formNamespace) {
	if (base.Lv(this.invoiceInfo.GetCurrency()) > 0) {
		writer.n("<InvoiceNumber");
		writer.n(formNamespace);
		writer.n(">");
		writer.n(this.invoiceInfo.GetCurrency());
		writer.n("</InvoiceNumber>\r\n");
	}
	// An invoice date with base.Lv zero is filled from base.GetShipToState() and kept in
	// invoiceInfo.
	if (base.Lv(this.invoiceInfo.GetDescription()) == 0) {
		this.invoiceInfo.SetDescription(base.GetShipToState());
	}
	writer.n("<InvoiceDate");
	writer.n(formNamespace);
	writer.n(">");
	writer.n(this.invoiceInfo.GetDescription());
	writer.n("</InvoiceDate>\r\n");
	writer.n("<TermsOfShipment");
	writer.n(formNamespace);
	writer.n(">");
	writer.n(this.TermsOfShipmentText(this.invoiceInfo.GetPieces()));
	writer.n("</TermsOfShipment>\r\n");
	writer.n("<ReasonForExport");
	writer.n(formNamespace);
	writer.n(">");
	writer.n(this.ReasonForExportText(this.invoiceInfo.GetWeight()));
	writer.n("</ReasonForExport>\r\n");
	if (base.Lv(this.invoiceInfo.GetServiceName()) > 0) {
		writer.n("<Comments");
		writer.n(formNamespace);
		writer.n(">");
		writer.n(this.invoiceInfo.GetServiceName());
		writer.n("</Comments>\r\n");
	}
	if (base.Lv(this.declarationStatement.q()) > 0) {
		writer.n("<DeclarationStatement");
		writer.n(formNamespace);
		writer.n(">");
		writer.n(this.declarationStatement.q());
		writer.n("</DeclarationStatement>\r\n");
	}
	if (this.I(this.invoiceInfo.GetBaseRate(), "0.00") != 0 && base.Lv(this.invoiceInfo.GetBaseRate()) > 0) {
		writer.n("<FreightCharges");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.K("MonetaryValue", this.invoiceInfo.GetBaseRate(), true);
		writer.n("</FreightCharges>\r\n");
	}
	if (base.Lv(this.invoiceInfo.GetSurcharge()) > 0 && this.Z(this.invoiceInfo.GetSurcharge(), 2) != 0d) {
		writer.n("<InsuranceCharges");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.K("MonetaryValue", this.invoiceInfo.GetSurcharge(), true);
		writer.n("</InsuranceCharges>\r\n");
	}
	if (base.Lv(this.otherCharges.q()) != 0) {
		writer.n("<OtherCharges");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.K("MonetaryValue", this.otherCharges.q(), true);
		// OtherCharges always includes Description, even when otherChargesDescription was never
		// set.
		writer.K("Description", this.otherChargesDescription.q(), true);
		writer.n("</OtherCharges>\r\n");
	}
	if (base.Lv(this.invoiceDiscount.q()) != 0) {
		writer.n("<Discount");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.K("MonetaryValue", this.invoiceDiscount.q(), true);
		writer.n("</Discount>\r\n");
	}
	// Uses base.GetCurrencyCode(), the value the CurrencyCode setting in Resolve writes, not
	// currencyCode3.
	writer.n("<CurrencyCode");
	writer.n(formNamespace);
	writer.n(">");
	writer.n(base.GetCurrencyCode());
	writer.n("</CurrencyCode>\r\n");
}

/// <summary>
/// Splits blanketPeriod at the first '-': BeginDate keeps the text before it and EndDate the text
/// after it, so "A-B" gives A and B, and "A-B-C" gives A and B-C.
/// </summary>
private void WriteBlanketPeriod(XmlRequestWriter writer, string formNamespace) {
	TextBuffer beginDate = new TextBuffer();
	TextBuffer endDate = new TextBuffer();
	int separator = this.blanketPeriod.IndexOf("-");
	beginDate.AppendBuffer(this.blanketPeriod);
	beginDate.Crop(0, separator);
	endDate.AppendBuffer(this.blanketPeriod);
	endDate.RemoveFirst(separator + 1);
	writer.n("<BlanketPeriod");
	writer.n(formNamespace);
	writer.n(">\r\n");
	writer.K("BeginDate", beginDate.q(), true);
	writer.K("EndDate", endDate.q(), true);
	writer.n("</BlanketPeriod>\r\n");
}

/// <summary>
/// Writes the form 02 SED elements from ExportInfo. EntryNumber appears only when InBondCode() is
/// non-zero. The License block holds Number and Date when ExceptionCode() is 0; otherwise it holds
/// the exception code text and, for codes 6, 7, 8, 12 and 13, an ECCNNumber from LicenseNumber().
/// </summary>
private void WriteSedDetails(XmlRequestWriter writer, string formNamespace) {
	writer.n("<InBondCode");
	writer.n(formNamespace);
	writer.n(">\r\n");
	writer.n(this.InBondCodeText(this.ExportInfo.InBondCode()));
	writer.n("</InBondCode>\r\n");
	if (this.ExportInfo.InBondCode() != 0) {
		writer.n("<EntryNumber");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.n(this.ExportInfo.LicenseCode());
		writer.n("</EntryNumber>\r\n");
	}
	writer.n("<PointOfOrigin");
	writer.n(formNamespace);
	writer.n(">\r\n");
	writer.n(this.ExportInfo.Fu());
	writer.n("</PointOfOrigin>\r\n");
	writer.n("<ModeOfTransport");
	writer.n(formNamespace);
	writer.n(">\r\n");
	writer.n(this.ExportInfo.Fq());
	writer.n("</ModeOfTransport>\r\n");
	writer.n("<PartiesToTransaction");
	writer.n(formNamespace);
	writer.n(">\r\n");
	// PartiesToTransaction is always N.
	writer.n("N");
	writer.n("</PartiesToTransaction>\r\n");
	writer.n("<License");
	writer.n(formNamespace);
	writer.n(">\r\n");
	if (this.ExportInfo.ExceptionCode() == 0) {
		writer.n("<Number");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.n(this.ExportInfo.Importer());
		writer.n("</Number>\r\n");
		writer.n("<Date");
		writer.n(formNamespace);
		writer.n(">\r\n");
		writer.n(this.ExportInfo.Exporter());
		writer.n("</Date>\r\n");
	}
	else {
		writer.n("<ExceptionCode");
		writer.n(formNamespace);
		writer.n(">");
		writer.n(this.ExceptionCodeText(this.ExportInfo.ExceptionCode()));
		writer.n("</ExceptionCode>\r\n");
		if (this.ExportInfo.ExceptionCode() == 6 || this.ExportInfo.ExceptionCode() == 7 || this.ExportInfo.ExceptionCode() == 8 || this.ExportInfo.ExceptionCode() == 12 || this.ExportInfo.ExceptionCode() == 13) {
			writer.n("<ECCNNumber");
			writer.n(formNamespace);
			writer.n(">\r\n");
			writer.n(this.ExportInfo.LicenseNumber());
			writer.n("</ECCNNumber>\r\n");
		}
	}
	writer.n("</License>\r\n");
}

/// <summary>
/// Writes the CN22Form block for form 09. Content description and weight come from the first entry
/// of Packages, and the total value is the invoice total cut before its first '.', as in
/// WriteInvoiceLineTotal.
/// </summary>
private void WriteCn22Form(XmlRequestWriter writer, string formNamespace) {
	ExportRecord firstPackage = (ExportRecord) this.Packages.Z(0);
	int cn22Type = (this.Cn22Type == 0) ? 4 : this.Cn22Type;
	TextBuffer totalValue = new TextBuffer();
	totalValue.SetText(this.GetShipToCity());
	if (this.invoiceTotal.IndexOf(".") > 0) {
		totalValue.Crop(0, this.invoiceTotal.IndexOf("."));
	}
	writer.n("<CN22Form");
	writer.n(formNamespace);
	writer.n(">\r\n");
	// LabelSize is 6 for label size 0 and 1 for label size 2; any other label size omits the
	// element.
	if (this.LabelSize == 0) {
		writer.Ev("LabelSize", "6");
	}
	else {
		if (this.LabelSize == 2) {
			writer.Ev("LabelSize", "1");
		}
	}
	writer.Ev("PrintsPerPage", "1");
	writer.Ev("LabelPrintType", ((UpsRequest)this).GetStatusLabel(this.LabelImageFormat));
	writer.EH("CN22Type", cn22Type);
	// CN22OtherDescription is written only for type 4, which includes a stored type of 0.
	if (cn22Type == 4) {
		writer.Ev("CN22OtherDescription", this.cn22OtherDescription.q());
	}
	// Fold-here text, origin country and tariff number are optional and written only when their
	// length is above zero.
	if (this.cn22FoldHereText.Length() > 0) {
		writer.Ev("CN22FoldHereText", this.cn22FoldHereText.q());
	}
	writer.xb("CN22Content");
	writer.EH("CN22ContentQuantity", this.Cn22Quantity);
	writer.Ev("CN22ContentDescription", firstPackage.ExportDate());
	writer.xb("CN22ContentWeight");
	writer.xb("UnitOfMeasurement");
	writer.Ev("Code", this.GetWeightUnit());
	writer.xI("UnitOfMeasurement");
	writer.K("Weight", firstPackage.DefaultFormat(), true);
	writer.xI("CN22ContentWeight");
	writer.Ev("CN22ContentTotalValue", totalValue.q());
	writer.Ev("CN22ContentCurrencyCode", base.GetCurrencyCode());
	if (this.cn22CountryOfOrigin.Length() > 0) {
		writer.Ev("CN22ContentCountryOfOrigin", this.cn22CountryOfOrigin.q());
	}
	if (this.cn22TariffNumber.Length() > 0) {
		writer.Ev("CN22ContentTariffNumber", this.cn22TariffNumber.q());
	}
	writer.xI("CN22Content");
	writer.xI("CN22Form");
}

/// <summary>
/// Writes the Contacts block. UltimateConsignee (form 02) uses consignee's GetPhone value as
/// CompanyName, followed by the consignee address. Producer option 01 is added for form 04. In SOAP
/// mode SoldTo is written here; otherwise WriteAccessHeader writes it under Shipment.
/// </summary>
private void WriteContacts(XmlRequestWriter writer, string formNamespace) {
	writer.n("<Contacts");
	writer.n(formNamespace);
	writer.n(">\r\n");
	if (this.IncludeForm02) {
		writer.n("<UltimateConsignee>\r\n");
		// The GetPhone value falls back to ToContact's GetPhone and then to its GetFullName; both
		// fallbacks write into the consignee object, so they persist and also feed
		// WriteSoldToContact.
		if (base.Lv(this.consignee.GetPhone()) == 0) {
			this.consignee.SetPhone(this.ToContact.GetPhone());
		}
		if (base.Lv(this.consignee.GetPhone()) == 0) {
			this.consignee.SetPhone(this.ToContact.GetFullName());
		}
		writer.K("CompanyName", this.consignee.GetPhone(), true);
		this.WriteConsigneeAddress(writer);
		writer.n("</UltimateConsignee>\r\n");
	}
	if (this.IncludeForm04) {
		writer.n("<Producer>\r\n");
		writer.Ev("Option", "01");
		writer.n("</Producer>\r\n");
	}
	if (this.UseSoap) {
		writer.n("<SoldTo>\r\n");
		this.WriteSoldToContact(writer);
		this.WriteConsigneeAddress(writer);
		writer.n("</SoldTo>\r\n");
	}
	writer.n("</Contacts>\r\n");
}

/// <summary>
/// Rebuilds the five IncludeForm flags from FormFlags, then checks the settings; each failure
/// throws EngineException 528. Example: FormFlags 10 (8 + 2) sets forms 02 and 04, which then fails
/// on any return shipment.
/// </summary>
private void ValidateForms() {
	this.IncludeForm01 = (this.IncludeForm02 = (this.IncludeForm04 = (this.IncludeForm03 = (this.IncludeForm09 = false))));
	if ((this.FormFlags & 1) != 0) {
		this.IncludeForm01 = true;
	}
	if ((this.FormFlags & 2) != 0) {
		this.IncludeForm02 = true;
	}
	if ((this.FormFlags & 4) != 0) {
		this.IncludeForm03 = true;
	}
	if ((this.FormFlags & 8) != 0) {
		this.IncludeForm04 = true;
	}
	if ((this.FormFlags & 16) != 0) {
		this.IncludeForm09 = true;
	}
	if ((this.ReturnPrintAndMail || this.ReturnServiceFirstAttempt || this.ReturnServiceThirdAttempt || this.ElectronicReturnLabel || (this.SpecialServices & FlagValues.auw) != 0L) && (this.IncludeForm02 || this.IncludeForm04 || this.IncludeForm03)) {
		throw new EngineException(528, "The selected international form type(s) are not valid for return shipments.");
	}
	// Shipment and duties payers with code 1 or 2 need a non-zero base.Lv of FM();
	// WriteItemizedCharge writes that value as AccountNumber.
	if ((this.Charge.Code() == 1 || this.Charge.Code() == 2) && base.Lv(this.Charge.FM()) == 0) {
		throw new EngineException(528, "UPS Account Number is missing for the selected Payor type.");
	}
	if ((this.dutiesPayer.Code() == 1 || this.dutiesPayer.Code() == 2) && base.Lv(this.dutiesPayer.FM()) == 0) {
		throw new EngineException(528, "UPS Account Number is missing for the selected Duties Payor type.");
	}
	// Form 09 and the MILabelCN22 setting must be on together or off together.
	if ((!this.miLabelCn22 && this.IncludeForm09) || (this.miLabelCn22 && !this.IncludeForm09)) {
		throw new EngineException(528, "Using CN22 data, both FormType and MILabelCN22 config should be set.");
	}
}

/// <summary>
/// Restores defaults after base.Reset(). invoiceTotal starts at "1" and sendDutiesPayor at true;
/// other flags, codes and texts are cleared or zeroed, SpareItems is emptied, and the current
/// address, payer, invoice and export objects are reset through their own methods.
/// </summary>
public override void Reset() {
	base.Reset();
	this.FormFlags = 0;
	this.shipmentDescription.Clear();
	this.packageNumber.Clear();
	this.exportDate.Clear();
	this.exportingCarrier.Clear();
	this.consignee.ClearAll();
	this.consigneeAddress.Fq();
	this.dutiesPayer.Fv();
	this.currencyCode3.Clear();
	this.GraphicImage.Clear();
	this.invoiceInfo.Reset();
	this.ExportInfo.Fv();
	this.miLabelCn22 = false;
	this.blanketPeriod.Clear();
	this.preferenceCriteria.Clear();
	this.ProducerInfoCode = 0;
	this.invoiceTotal.SetText("1");
	this.SpareItems.Clear();
	this.declarationStatement.Clear();
	this.additionalDocumentIndicator = false;
	this.overridePaperlessIndicator = false;
	this.sendDutiesPayor = true;
	this.invoiceDiscount.Clear();
	this.otherCharges.Clear();
	this.otherChargesDescription.Clear();
	this.accountTaxId.Clear();
	this.soldToTaxId.Clear();
	this.recipientTaxId.Clear();
	this.senderTaxId.Clear();
	this.cn22OtherDescription.Clear();
	this.cn22FoldHereText.Clear();
	this.cn22CountryOfOrigin.Clear();
	this.cn22TariffNumber.Clear();
	this.Cn22Type = 0;
	this.Cn22Quantity = 0;
}

/// <summary>
/// Prepares the request: ValidateForms runs first, so a rejected setting throws before anything
/// else; then GetShipFromPhone and GetSpecialServices run, the form image is loaded from the
/// "/Form/Image/GraphicImage" value, and it is handed to Mv with currencyCode3.
/// </summary>
public void GetShipToPostalCode() {
	this.ValidateForms();
	this.GetShipFromPhone();
	this.GetSpecialServices();
	this.SetGraphicImage(this.IsEuCountry("/Form/Image/GraphicImage"));
	this.Mv(this.GetCurrencyCode(), this.GraphicImage);
}

/// <summary>
/// Writes the full request: header with request action and transaction reference, then Shipment
/// with description, return service, shipper, ship-to, ship-from, sold-to, payment, rating options,
/// references, service, invoice line total, piece count, elements for services 37 to 39, service
/// options, packages and SurePost, then label specification and footer. UseSoap switches the
/// element names throughout.
/// </summary>
protected internal override void WriteAccessHeader(XmlRequestWriter writer) {
	// WeightUnit is saved here and restored at the end, so the OZS override for service 62 applies
	// only to this request.
	TextBuffer savedWeightUnit = new TextBuffer();
	savedWeightUnit.SetText(this.WeightUnit.q());
	if (this.ServiceOption == 62) {
		this.WeightUnit.SetText("OZS");
	}
	this.WriteRequestHeader(writer, this.UseSoap ? "ShipmentRequest" : "ShipmentConfirmRequest", "http://www.ups.com/XMLSchema/XOLTWS/Ship/v1.0");
	writer.Ev("RequestAction", "ShipConfirm");
	writer.Ev("RequestOption", this.GetShipFromCountry());
	writer.xb("TransactionReference");
	writer.Ev("CustomerContext", this.UseSoap ? "Shipment Request" : "Ship Confirm Request");
	writer.xI("TransactionReference");
	writer.xI("Request");
	writer.Eq("Shipment", true);
	// Description is written only when origin and destination country codes differ under I.
	if (this.I(base.ShipFromAddress.FE(), base.ShipToAddress.FE()) != 0) {
		writer.Ev("Description", this.GetPickupType());
	}
	if (this.ReturnPrintAndMail || this.ReturnServiceFirstAttempt || this.ReturnServiceThirdAttempt || this.ElectronicReturnLabel || (this.SpecialServices & FlagValues.auw) != 0L) {
		this.WriteReturnService(writer);
	}
	if (((UpsRequest)this).ShouldIncludeDetails()) {
		writer.xK(this.UseSoap ? "DocumentsOnlyIndicator" : "DocumentsOnly");
	}
	writer.xb("Shipper");
	// A shipper contact, bill-to address or account tax id with base.Lv zero in all checked parts
	// falls back to FromContact, ShipFromAddress or senderTaxId; these assignments stay in the
	// fields.
	if (base.Lv(this.ShipperContact.GetPhone()) == 0 && base.Lv(this.ShipperContact.GetFullName()) == 0 && base.Lv(this.ShipperContact.GetCompany()) == 0 && base.Lv(this.ShipperContact.GetEmail()) == 0) {
		this.ShipperContact = this.FromContact;
	}
	if (base.Lv(this.BillToAddress.Lw()) == 0 && base.Lv(this.BillToAddress.FM()) == 0 && base.Lv(this.BillToAddress.FL()) == 0 && base.Lv(this.BillToAddress.FF()) == 0) {
		this.BillToAddress = base.ShipFromAddress;
	}
	if (base.Lv(this.accountTaxId.q()) == 0) {
		this.accountTaxId = this.senderTaxId;
	}
	// Form 02 writes the shipper through WriteAccountShipper, which adds ShipperNumber and the
	// export tax id; otherwise the generic contact writer is used with accountTaxId.
	if (this.IncludeForm02) {
		this.WriteAccountShipper(writer);
	}
	else {
		this.WriteContactDetails(writer, this.ShipperContact, true);
		writer.Ev("TaxIdentificationNumber", this.accountTaxId.q());
	}
	this.WriteAddress(writer, this.BillToAddress, base.AccountAddress.q());
	writer.xI("Shipper");
	writer.xb("ShipTo");
	this.WriteContact(writer, this.ToContact);
	writer.Ev("TaxIdentificationNumber", this.recipientTaxId.q());
	this.WriteAddressBody(writer, base.ShipToAddress, true, base.RecipientAddress3.q());
	// Services 62 to 65 add PoBoxIndicator to the destination.
	if (this.ServiceOption == 63 || this.ServiceOption == 65 || this.ServiceOption == 62 || this.ServiceOption == 64) {
		writer.xK("PoBoxIndicator");
	}
	writer.xI("ShipTo");
	writer.xb("ShipFrom");
	if (this.IncludeForm02) {
		this.WriteSedShipFrom(writer);
	}
	else {
		this.WriteContact(writer, this.FromContact);
		writer.Ev("TaxIdentificationNumber", this.senderTaxId.q());
	}
	this.WriteAddress(writer, base.ShipFromAddress, this.SenderAddress3.q());
	writer.xI("ShipFrom");
	// In plain XML mode SoldTo is written here for forms 01 and 04; SOAP mode writes it inside
	// Contacts.
	if (!this.UseSoap && (this.IncludeForm01 || this.IncludeForm04)) {
		writer.xb("SoldTo");
		this.WriteSoldToContact(writer);
		this.WriteConsigneeAddress(writer);
		writer.xI("SoldTo");
	}
	// SOAP with freight prices uses WriteFrsPayment. Otherwise the country test passes unless
	// origin and destination share a country code other than US and PR; DE to DE fails it, while
	// US to US, PR to PR and US to CA pass. With sendDutiesPayor off and the test passing, only
	// the 01 charge is written; with payers of different Code() and the test passing, both 01 and
	// 02; all other cases write one PaymentInformation charge.
	if (this.UseSoap && this.ReturnFreightPrices) {
		this.WriteFrsPayment(writer);
	}
	else {
		if (!this.sendDutiesPayor && !(this.I(base.ShipFromAddress.FE(), base.ShipToAddress.FE()) == 0 && (this.I(base.ShipFromAddress.FE(), "US") != 0 || this.I(base.ShipToAddress.FE(), "PR") == 0) && (this.I(base.ShipFromAddress.FE(), "PR") != 0 || this.I(base.ShipToAddress.FE(), "US") == 0))) {
			if (this.UseSoap) {
				writer.xb("PaymentInformation");
				this.WriteShipmentCharge(writer, this.Charge, "01");
				// IsRequestPending is the SplitDutyVATIndicator setting from Resolve.
				writer.n(this.IsRequestPending ? "<SplitDutyVATIndicator/>\r\n" : "");
				writer.xI("PaymentInformation");
			}
			else {
				writer.xb("ItemizedPaymentInformation");
				this.WriteItemizedCharge(writer, this.Charge, "01");
				writer.n(this.IsRequestPending ? "<SplitDutyVATIndicator/>\r\n" : "");
				writer.xI("ItemizedPaymentInformation");
			}
		}
		else {
			if (this.Charge.Code() != this.dutiesPayer.Code() && !(this.I(base.ShipFromAddress.FE(), base.ShipToAddress.FE()) == 0 && (this.I(base.ShipFromAddress.FE(), "US") != 0 || this.I(base.ShipToAddress.FE(), "PR") == 0) && (this.I(base.ShipFromAddress.FE(), "PR") != 0 || this.I(base.ShipToAddress.FE(), "US") == 0))) {
				if (this.UseSoap) {
					writer.xb("PaymentInformation");
					this.WriteShipmentCharge(writer, this.Charge, "01");
					this.WriteShipmentCharge(writer, this.dutiesPayer, "02");
					writer.n(this.IsRequestPending ? "<SplitDutyVATIndicator/>\r\n" : "");
					writer.xI("PaymentInformation");
				}
				else {
					writer.xb("ItemizedPaymentInformation");
					this.WriteItemizedCharge(writer, this.Charge, "01");
					this.WriteItemizedCharge(writer, this.dutiesPayer, "02");
					writer.n(this.IsRequestPending ? "<SplitDutyVATIndicator/>\r\n" : "");
					writer.xI("ItemizedPaymentInformation");
				}
			}
			else {
				writer.xb("PaymentInformation");
				this.WriteShipmentCharge(writer, this.Charge, "01");
				// In this last branch the tag is PaymentInformation in both modes, and the split
				// duty marker is added only in SOAP mode.
				writer.n((this.UseSoap && this.IsRequestPending) ? "<SplitDutyVATIndicator/>\r\n" : "");
				writer.xI("PaymentInformation");
			}
		}
	}
	writer.xb(this.UseSoap ? "ShipmentRatingOptions" : "RateInformation");
	// NegotiatedRatesIndicator is always requested.
	writer.xK("NegotiatedRatesIndicator");
	if (this.UseSoap && this.ReturnFreightPrices) {
		writer.xK("FRSShipmentIndicator");
	}
	writer.xI(this.UseSoap ? "ShipmentRatingOptions" : "RateInformation");
	if (base.Lv(this.GetShipToName()) > 0) {
		base.WriteReferenceNumbers(writer, this.GetShipToName());
	}
	writer.xb("Service");
	this.WriteServiceCode(writer);
	writer.xI("Service");
	this.WriteInvoiceLineTotal(writer);
	// NumPiecesInShipment counts Packages, not the commodity list.
	writer.EH("NumPiecesInShipment", this.Packages.H());
	// Services 37 to 39 add the endorsement, sub-classification MA or IR from Machineable, cost
	// center and package id, plus the CN22 marker when MILabelCN22 is on and IrregularIndicator
	// when not machineable.
	if (this.ServiceOption == 38 || this.ServiceOption == 39 || this.ServiceOption == 37) {
		writer.Ev("USPSEndorsement", this.GetLocalizedName(this.USPSEndorsement, false));
		if (this.miLabelCn22) {
			writer.xK("MILabelCN22Indicator");
		}
		writer.Ev("SubClassification", this.Machineable ? "MA" : "IR");
		writer.Ev("CostCenter", base.MiCostCenter.q());
		writer.Ev("PackageID", base.MiPackageId.q());
		if (!this.Machineable) {
			writer.Ev("IrregularIndicator", this.GetCountryLabel(this.IrregularIndicator));
		}
	}
	writer.xb("ShipmentServiceOptions");
	this.WriteServiceOptions(writer);
	writer.xI("ShipmentServiceOptions");
	this.WritePackages(writer);
	this.WriteSurePost(writer);
	writer.xI("Shipment");
	this.WriteLabelSpecification(writer);
	base.WriteRequestFooter(writer, this.UseSoap ? "ShipmentRequest" : "ShipmentConfirmRequest");
	this.WeightUnit.SetText(savedWeightUnit.q());
}

/// <summary>
/// Gets or sets one named setting. For each recognised name, when field.y() is true the current
/// value is returned as text, booleans as "True" or "False" and integers in decimal; otherwise the
/// value from field.d(), field.I() or field.K() is stored. Unrecognised names go to base.Resolve.
/// </summary>
protected internal override string Resolve(FieldReader field) {
	if (field.A("Documents")) {
		if (field.y()) {
			return this.IncludeDetails ? "True" : "False";
		}
		this.IncludeDetails = field.I();
	}
	else {
		if (field.A("ExportDate")) {
			if (field.y()) {
				return this.GetRawPayload();
			}
			this.SetExportDate(field.d());
		}
		else {
			if (field.A("ExportingCarrier")) {
				if (field.y()) {
					return this.GetAccessLicense();
				}
				this.SetExportingCarrier(field.d());
			}
			else {
				if (field.A("CurrencyCode")) {
					if (field.y()) {
						return base.GetCurrencyCode();
					}
					// CurrencyCode reads and writes the base currency, not currencyCode3.
					this.SetCurrencyCode(field.d());
				}
				else {
					if (field.A("DeclarationStatement")) {
						if (field.y()) {
							return this.declarationStatement.q();
						}
						this.declarationStatement.SetText(field.d());
					}
					else {
						if (field.A("NAFTAExcludeFromForm")) {
							// NAFTAExcludeFromForm addresses one commodity, chosen from SpareItems
							// by field.v().
							CommodityItem item = (CommodityItem) this.SpareItems.Z(field.v());
							if (field.y()) {
								return item.GetIsSignatureRequired() ? "True" : "False";
							}
							item.SetIsSignatureRequired(field.I());
						}
						else {
							if (field.A("AdditionalDocumentIndicator")) {
								if (field.y()) {
									return this.additionalDocumentIndicator ? "True" : "False";
								}
								this.additionalDocumentIndicator = field.I();
							}
							else {
								if (field.A("OverridePaperlessIndicator")) {
									if (field.y()) {
										return this.overridePaperlessIndicator ? "True" : "False";
									}
									this.overridePaperlessIndicator = field.I();
								}
								else {
									if (field.A("SplitDutyVATIndicator")) {
										if (field.y()) {
											return this.IsRequestPending ? "True" : "False";
										}
										this.IsRequestPending = field.I();
									}
									else {
										if (field.A("SendDutiesPayor")) {
											if (field.y()) {
												return this.sendDutiesPayor ? "True" : "False";
											}
											this.sendDutiesPayor = field.I();
										}
										else {
											if (field.A("InvoiceDiscount")) {
												if (field.y()) {
													return this.invoiceDiscount.q();
												}
												this.invoiceDiscount.SetText(field.d());
											}
											else {
												if (field.A("OtherCharges")) {
													if (field.y()) {
														return this.otherCharges.q();
													}
													this.otherCharges.SetText(field.d());
												}
												else {
													if (field.A("OtherChargesDescription")) {
														if (field.y()) {
															return this.otherChargesDescription.q();
														}
														this.otherChargesDescription.SetText(field.d());
													}
													else {
														// Tax ids set here can still change at write time:
														// ExportInfo.Fr() overrides the account and sender
														// ids for form 02, and the account and sold-to ids
														// fall back to the sender and recipient ids.
														if (field.A("AccountTaxId")) {
															if (field.y()) {
																return this.accountTaxId.q();
															}
															this.accountTaxId.SetText(field.d());
														}
														else {
															if (field.A("SenderTaxId")) {
																if (field.y()) {
																	return this.senderTaxId.q();
																}
																this.senderTaxId.SetText(field.d());
															}
															else {
																if (field.A("RecipientTaxId")) {
																	if (field.y()) {
																		return this.recipientTaxId.q();
																	}
																	this.recipientTaxId.SetText(field.d());
																}
																else {
																	if (field.A("SoldToTaxId")) {
																		if (field.y()) {
																			return this.soldToTaxId.q();
																		}
																		this.soldToTaxId.SetText(field.d());
																	}
																	else {
																		if (field.A("MILabelCN22")) {
																			if (field.y()) {
																				return this.miLabelCn22 ? "True" : "False";
																			}
																			this.miLabelCn22 = field.I();
																		}
																		else {
																			// A CN22Type of 0 is sent as 4 by WriteCn22Form.
																			if (field.A("CN22Type")) {
																				if (field.y()) {
																					return "" + this.Cn22Type;
																				}
																				this.Cn22Type = field.K();
																			}
																			else {
																				if (field.A("CN22OtherDescription")) {
																					if (field.y()) {
																						return this.cn22OtherDescription.q();
																					}
																					this.cn22OtherDescription.SetText(field.d());
																				}
																				else {
																					if (field.A("CN22FoldHereText")) {
																						if (field.y()) {
																							return this.cn22FoldHereText.q();
																						}
																						this.cn22FoldHereText.SetText(field.d());
																					}
																					else {
																						if (field.A("CN22CountryOfOrigin")) {
																							if (field.y()) {
																								return this.cn22CountryOfOrigin.q();
																							}
																							this.cn22CountryOfOrigin.SetText(field.d());
																						}
																						else {
																							if (field.A("CN22TariffNumber")) {
																								if (field.y()) {
																									return this.cn22TariffNumber.q();
																								}
																								this.cn22TariffNumber.SetText(field.d());
																							}
																							else {
																								if (field.A("CN22Quantity")) {
																									if (field.y()) {
																										return "" + this.Cn22Quantity;
																									}
																									this.Cn22Quantity = field.K();
																								}
																								else {
																									return base.Resolve(field);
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
	}
	// Reached after any setter branch, so storing a value always returns an empty string.
	return "";
}
}
}
