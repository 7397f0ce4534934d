/*
 * Builds shipment, void and pickup requests as XML text and reads the replies back into this
 * object's fields. base.UseSoap picks between a single SOAP exchange and a two-step confirm/accept
 * exchange. Callers fill fields directly or through Resolve, which maps property names to gets and
 * sets. GetSpecialServices then calls WriteAccessHeader, which assembles the request from the
 * Write* helpers in element order, sends it, and parses charges, per-package results and files to
 * disk through ParsePackageResults. The void, cancel and pickup methods each build, send and parse
 * their own smaller request, and Reset restores the defaults between uses.
 */
using MimeCore;
namespace MimeCore {
using System;

/// <summary>
/// Holds the inputs and outputs of one shipment. Most numeric fields are plain codes that are
/// mapped to request strings only when a request is written.
/// </summary>
internal class ShipmentClient : UpsRequest {
	/// <summary>
	/// Read back through IsCertified. When true, only the first ReferenceNumber written by
	/// WriteReferenceNumbers gets a BarCodeIndicator element.
	/// </summary>
	public bool BarCodeIndicator;
	/// <summary>
	/// Chooses SurePost SubClassification "MA" when true and "IR" when false. Reset sets it to
	/// true.
	/// </summary>
	public bool Machineable;
	/// <summary>
	/// When true in non-SOAP mode, WriteLabelSpecification swaps stock height and width. SOAP
	/// requests never swap. Reset sets it to true, so the non-SOAP default is the swapped size.
	/// </summary>
	public bool ReverseLabelSize;
	/// <summary>
	/// Each of these four return flags causes a ReturnService block and a package Description to be
	/// written. Any one of them also suppresses LabelSpecification entirely.
	/// </summary>
	public bool ReturnPrintAndMail;
	public bool ReturnServiceFirstAttempt;
	public bool ReturnServiceThirdAttempt;
	public bool ElectronicReturnLabel;
	public bool ReturnsFlexibleAccess;
	public bool IsRequestPending;
	/// <summary>
	/// Only acts in SOAP mode. There it replaces PaymentInformation with FRSPaymentInformation,
	/// adds FRSShipmentIndicator and writes one Commodity per package.
	/// </summary>
	public bool ReturnFreightPrices;
	/// <summary>
	/// Gates the DeliveryConfirmation element in WritePackages. Reset sets it to true.
	/// </summary>
	public bool RequestDeliveryConfirmation;
	/// <summary>
	/// Mapped to label Instruction code and description text. It is used only when the
	/// ExchangeForward special-service flag is set.
	/// </summary>
	public int ExchangeForwardCode;
	public int IrregularIndicator;
	/// <summary>
	/// Limited to 0 through 4 by GetTypeLabel. A value of 0 adds an HTTPUserAgent element, skips
	/// the stock size and, outside SOAP, adds a GIF image format.
	/// </summary>
	public int LabelImageFormat;
	/// <summary>
	/// Only 0 and 1 produce a LabelStockSize element. Any other value writes no stock size.
	/// </summary>
	public int LabelSize;
	public int ContainerCode;
	public int PaymentMethod;
	/// <summary>
	/// Read by GetShipFromCountry: 1 yields "nonvalidate" and every other value yields "validate".
	/// </summary>
	public int RequestOption;
	public int USPSEndorsement;
	public int FrsPaymentType;
	/// <summary>
	/// Third address line written under Shipper; it is set through the AccountAddress3 property.
	/// </summary>
	protected internal TextBuffer AccountAddress = new TextBuffer();
	protected internal TextBuffer AccountTotalNetCharge = new TextBuffer();
	/// <summary>
	/// When non-empty, label, HTML, report and request/response logs are saved under this
	/// directory. It takes priority over ShippingLabelHtmlDirectory.
	/// </summary>
	protected internal TextBuffer CertifyDirectory = new TextBuffer();
	/// <summary>
	/// Holds the decoded control-log image taken from the response. It is saved to CertifyDirectory
	/// or to HighValueReportFileName.
	/// </summary>
	protected internal TextBuffer HighValueReport = new TextBuffer();
	protected internal TextBuffer HighValueReportFileName = new TextBuffer();
	/// <summary>
	/// Filled from the shipment response, or set from the id passed to the void methods. Log file
	/// names under CertifyDirectory embed it.
	/// </summary>
	protected internal TextBuffer ShipmentIdentificationNumber = new TextBuffer();
	protected internal TextBuffer MiCostCenter = new TextBuffer();
	protected internal TextBuffer MiPackageId = new TextBuffer();
	protected internal TextBuffer ReadyTime = new TextBuffer();
	protected internal TextBuffer PickupFloorNumber = new TextBuffer();
	protected internal TextBuffer CloseTime = new TextBuffer();
	protected internal TextBuffer PickupPrn = new TextBuffer();
	protected internal TextBuffer PickupRoomNumber = new TextBuffer();
	protected internal TextBuffer ReceiptImage = new TextBuffer();
	protected internal TextBuffer RecipientAddress3 = new TextBuffer();
	protected internal TextBuffer SenderAddress3 = new TextBuffer();
	protected internal TextBuffer PickupDate = new TextBuffer();
	/// <summary>
	/// These four buffers keep the separate non-SOAP confirm and accept exchanges. They remain
	/// readable after RequestXml and ResponseXml are replaced by combined logs.
	/// </summary>
	protected internal TextBuffer ShipmentAcceptRequest = new TextBuffer();
	protected internal TextBuffer ShipmentAcceptResponse = new TextBuffer();
	protected internal TextBuffer ShipmentConfirmRequest = new TextBuffer();
	protected internal TextBuffer ShipmentConfirmResponse = new TextBuffer();
	/// <summary>
	/// Read from the confirm response and sent back as the only payload of the accept request.
	/// </summary>
	protected internal TextBuffer ShipmentDigest = new TextBuffer();
	protected internal TextBuffer ShippingLabelHtmlDirectory = new TextBuffer();
	protected internal TextBuffer TransportationCharges = new TextBuffer();
	protected internal TextBuffer TotalCharges = new TextBuffer();
	protected internal TextBuffer ServiceOptionsCharges = new TextBuffer();
	protected internal TextBuffer SpareText = new TextBuffer();
	protected internal TextBuffer StatusDescription = new TextBuffer();
	protected internal TextBuffer VerbalConfirmationName = new TextBuffer();
	protected internal TextBuffer VerbalConfirmationPhone = new TextBuffer();
	protected internal TextBuffer FrsPaymentDescription = new TextBuffer();
	protected internal TextBuffer FrsPaymentAccountNumber = new TextBuffer();
	protected internal TextBuffer FrsPaymentPostalCode = new TextBuffer();
	protected internal TextBuffer FrsPaymentCountryCode = new TextBuffer();
	/// <summary>
	/// Reset at the start of each ParsePackageResults pass and then filled with one entry per
	/// package, in package order.
	/// </summary>
	protected internal CodeList PicNumbers = new CodeList();
	/// <summary>
	/// WriteAccessHeader and GetAccessLicenseNumber replace this with FromContact when its phone,
	/// full name, company and email are all empty.
	/// </summary>
	protected internal Address2 ShipperContact = new Address2();
	protected internal Address2 FromContact = new Address2();
	protected internal Address2 ToContact = new Address2();
	/// <summary>
	/// Payment selector for WriteShipmentCharge. Its Code chooses the billing block.
	/// </summary>
	protected internal PostalAddress Charge = new PostalAddress();
	protected internal ObjectList SpareItems = new ObjectList();
	/// <summary>
	/// Sized through the FRSCommodityCount property and matched to packages by position in
	/// WritePackages.
	/// </summary>
	protected internal ObjectList Commodities = new ObjectList();
	/// <summary>
	/// Each entry is a StatusRecord. It is either expanded into a Notification element or, when its
	/// label is set, copied into the request as-is.
	/// </summary>
	protected internal ObjectList Notifications = new ObjectList();
	///<summary>Initializes a new instance of this class.
	///</summary>
	public ShipmentClient(object owner, object host) : base(owner, host) {
	}
	/// <summary>
	/// Returns the Notifications list. WritePackages and ParsePackageResults read the inherited
	/// Packages list instead.
	/// </summary>
	public ObjectList GetPackages() {
		return this.Notifications;
	}

	public Address2 GetBillToAddress() {
		return this.ShipperContact;
	}

	/// <summary>
	/// Replaces the stored shipper contact. A blank contact set here is swapped for FromContact
	/// when the shipment or pickup request is built.
	/// </summary>
	public void SetShipperContact(Address2 contact) {
		this.ShipperContact = contact;
	}

	public Address2 GetShipFromAddress() {
		return this.FromContact;
	}

	/// <summary>
	/// The sender contact supplies the ShipFrom block, the pickup address contact and, through its
	/// email and names, the electronic return label sender.
	/// </summary>
	public void SetFromContact(Address2 contact) {
		this.FromContact = contact;
	}

	public Address2 GetShipToAddress() {
		return this.ToContact;
	}

	public void SetToContact(Address2 contact) {
		this.ToContact = contact;
	}

	/// <summary>
	/// Returns the payment selector Charge that WriteAccessHeader passes to WriteShipmentCharge.
	/// </summary>
	public PostalAddress GetCredentials() {
		return this.Charge;
	}

	public void SetCharge(PostalAddress charge) {
		this.Charge = charge;
	}

	/// <summary>
	/// WriteReferenceNumbers calls this to decide whether the first reference carries a
	/// BarCodeIndicator.
	/// </summary>
	public bool IsCertified() {
		return this.BarCodeIndicator;
	}

    /// <summary>
    /// Resolve serves the HighValueReport property from here. The text is already decoded because
    /// SetHighValueReport decodes on every set.
    /// </summary>
    public string GetRawPayload()
    {
        return this.HighValueReport.GetText();
    }

    /// <summary>
    /// Used as the fallback save path for the high value report when CertifyDirectory is empty.
    /// </summary>
    public string GetAccessLicense()
    {
        return this.HighValueReportFileName.GetText();
    }

	public int GetCodAmount() {
		return this.LabelImageFormat;
	}

	public int GetCodFundsCode() {
		return this.ContainerCode;
	}

    /// <summary>
    /// Ready and close times are sent unchanged in the PickupDateInfo block of the pickup creation
    /// request.
    /// </summary>
    public string GetCurrencyCode()
    {
        return this.ReadyTime.GetText();
    }

    public string ShouldIncludeDetails()
    {
        return this.CloseTime.GetText();
    }

	public int GetResponseXml() {
		return this.PaymentMethod;
	}

    /// <summary>
    /// WriteElectronicReturnLabel sends this recipient email as EMailAddress.
    /// </summary>
    public string GetRequestXml()
    {
        return this.ToContact.GetEmail();
    }

    /// <summary>
    /// The sender's email becomes FromEMailAddress in the electronic return label block.
    /// </summary>
    public string GetPickupType()
    {
        return this.FromContact.GetEmail();
    }

    /// <summary>
    /// First and last name of the sender are joined with one space into FromName by
    /// WriteElectronicReturnLabel.
    /// </summary>
    public string GetShipToName()
    {
        return this.FromContact.GetFirstName();
    }

    public string GetShipToCity()
    {
        return this.FromContact.GetLastName();
    }

    /// <summary>
    /// An empty result means no pickup date has been set; GetShipFromPhone tests this before
    /// filling one in.
    /// </summary>
    public string GetShipToState()
    {
        return this.PickupDate.GetText();
    }

	/// <summary>
	/// Decode runs after every set, so the buffer always holds the decoded form of whatever was
	/// stored.
	/// </summary>
	public void SetHighValueReport(string value) {
		this.HighValueReport.SetText(value);
		this.HighValueReport.Decode();
	}

	public void SetHighValueReportFileName(string value) {
		this.HighValueReportFileName.SetText(value);
	}

	/// <summary>
	/// Accepts only 0 through 4. Any other value throws EngineException 528 and leaves the stored
	/// format unchanged, so 4 is stored but 5 throws.
	/// </summary>
	public void GetTypeLabel(int value) {
		if (!(value >= 0 && value < 5)) {
			throw new EngineException(528,
			 "Label Image Format type is invalid.");
		}
		this.LabelImageFormat = value;
	}

	public void SetShipmentIdentificationNumber(string value) {
		this.ShipmentIdentificationNumber.SetText(value);
	}

	/// <summary>
	/// Stores the raw number; ToContainerCode turns it into the pickup ContainerCode string later.
	/// </summary>
	public void GetStatusLabel(int value) {
		this.ContainerCode = value;
	}

    public void SetReadyTime(string value)
    {
        this.ReadyTime.SetText(value);
    }

	public void SetCloseTime(string value) {
		this.CloseTime.SetText(value);
	}

	/// <summary>
	/// Stores the raw number; SetCodFundsCode turns it into the pickup PaymentMethod string later.
	/// </summary>
	public void GetPickupLabel(int value) {
		this.PaymentMethod = value;
	}

    public void SetPickupDate(string value)
    {
        this.PickupDate.SetText(value);
    }

    /// <summary>
    /// Stores the digest read from the confirm response so the accept request can send it back.
    /// </summary>
    public void GetServiceCode(string value)
    {
        this.ShipmentDigest.SetText(value);
    }

	/// <summary>
	/// Reads a value relative to the ShipmentResults node of the last response. The root is under
	/// the SOAP Envelope/Body/ShipmentResponse or under ShipmentAcceptResponse otherwise.
	/// </summary>
	protected internal string IsEuCountry(string path) {
		return this.ReadPathValue(base.UseSoap ? "/Envelope/Body/ShipmentResponse/ShipmentResults" : 
		 "/ShipmentAcceptResponse/ShipmentResults" ,
		 path);
	}

    /// <summary>
    /// This and the charge getters below return values GetSpecialServices parsed from the response.
    /// GetAccessLicenseNumber clears them before a pickup.
    /// </summary>
    public string GetShipToPostalCode()
    {
        return this.AccountTotalNetCharge.GetText();
    }

    public string GetShipToCountry()
    {
        return this.ShipmentIdentificationNumber.GetText();
    }

    public string GetShipToPhone()
    {
        return this.StatusDescription.GetText();
    }

    public string GetShipFromName()
    {
        return this.TransportationCharges.GetText();
    }

    public string GetShipFromCity()
    {
        return this.TotalCharges.GetText();
    }

    public string GetShipFromState()
    {
        return this.ServiceOptionsCharges.GetText();
    }

    /// <summary>
    /// Returns the pickup request number saved by GetAccessLicenseNumber; it is exposed as the
    /// PickupRequestNumber property.
    /// </summary>
    public string GetShipFromPostalCode()
    {
        return this.PickupPrn.GetText();
    }

	/// <summary>
	/// RequestOption 1 gives "nonvalidate"; 0 and every other value give "validate". The result is
	/// the RequestOption element of the shipment request.
	/// </summary>
	public string GetShipFromCountry() {
		switch (this.RequestOption) {
			case 1:
			return "nonvalidate" ;
			case 0:
			return "validate" ;
			default:
			return "validate" ;
		}
	}

	/// <summary>
	/// Writes the block only when ServiceOption is 62, 63, 64 or 65; other services produce
	/// nothing. The endorsement text comes from GetLocalizedName on the numeric USPSEndorsement.
	/// </summary>
	protected internal void WriteSurePost(XmlRequestWriter writer) {
		if (!(base.ServiceOption != 63 && base.ServiceOption != 65 && base.ServiceOption != 62
		 && base.ServiceOption != 64)) {
			writer.OpenElement("SurePostShipment");
			writer.AddElement("USPSEndorsement", this.GetLocalizedName(this.USPSEndorsement, true));
			writer.AddElement("SubClassification", this.Machineable ? "MA" : "IR");
			writer.CloseElement("SurePostShipment");
		}
	}

	/// <summary>
	/// Picks one code in priority order: the PrintReturnLabel special service first, then
	/// print-and-mail, first attempt, third attempt, electronic label. With PrintReturnLabel and
	/// ElectronicReturnLabel both set, only code 9 is written. WriteAccessHeader calls this only
	/// when at least one source is set.
	/// </summary>
	protected internal void WriteReturnService(XmlRequestWriter writer) {
		writer.Append("<ReturnService>\r\n");
		if ((base.SpecialServices & FlagValues.PrintReturnLabel) != 0) {
			writer.AddElement("Code", "9");
		} else if (this.ReturnPrintAndMail == true) {
			writer.AddElement("Code", "2");
		} else if (this.ReturnServiceFirstAttempt == true) {
			writer.AddElement("Code", "3");
		} else if (this.ReturnServiceThirdAttempt == true) {
			writer.AddElement("Code", "5");
		} else if (this.ElectronicReturnLabel == true) {
			writer.AddElement("Code", "8");
		}
		writer.Append("</ReturnService>\r\n");
	}

    /// <summary>
    /// Fills PickupDate with the local date as an eight-digit year-month-day string only when it is
    /// empty; an existing date is left untouched.
    /// </summary>
    protected internal void GetShipFromPhone()
    {
        if (GetLength(this.GetShipToState()) == 0)
        {
			this.SetPickupDate(System.DateTime.Now.ToString("yyyyMMdd"));
		}
	}

    /// <summary>
    /// Records with an empty label are expanded; records with a label have that label appended
    /// verbatim as ready-made XML. In SOAP mode the wrapper is EMail and only index 0 gets a Memo,
    /// so if the first record is verbatim no Memo is written at all. Outside SOAP each expanded
    /// record gets an EMailMessage element.
    /// </summary>
    protected internal void WriteNotifications(XmlRequestWriter writer)
    {
        int index = 0;
		while (index < this.Notifications.Size()) {
			StatusRecord notification = (StatusRecord)this.Notifications.Get(index);
			if (GetLength(notification.GetLabel()) == 0) {
				writer.Append("<Notification>\r\n");
				writer.AddElement("NotificationCode", 
				 this.GetOriginLabel(notification.GetFlags()));
				writer.Append(base.UseSoap ? "<EMail>" : 
				  "<EMailMessage>\r\n");
				writer.AddElement("EMailAddress", notification.GetDetail(), true);
				if (base.UseSoap == false) {
					writer.AddElement("EMailMessage", notification.GetNote(), true);
				}
				else if (index == 0) {
					writer.AddElement("Memo", notification.GetNote(), true);
				}
				writer.Append(base.UseSoap ? "</EMail>\r\n" : 
				  "</EMailMessage>\r\n");
				writer.Append("</Notification>\r\n");
			}
			else {
				writer.Append(notification.GetLabel());
			}
			
			index++;
		}
	}

	/// <summary>
	/// Parses fixed offsets: a two-character code, a colon, then a value ending at ';'. For
	/// "01:ABC; 02:XYZ" the first code is offsets 0-1, the value runs from 3 up to the ';' at 6,
	/// the second code is offsets 8-9 and its value runs from 11 to the next ';'. Only the first
	/// two pairs are written.
	/// </summary>
	public void WriteReferenceNumbers(XmlRequestWriter writer, string references) {
		TextBuffer buffer = new TextBuffer();
		TextBuffer code = new TextBuffer();
		TextBuffer value = new TextBuffer();
		int separator = 0;
		int end = 0;
		// Anything of three characters or fewer cannot hold a code, colon and value, so it throws
		// EngineException 528.
		if (GetLength(references) <= 3) {
			throw new EngineException(528,
			 "Invalid reference. Reference should be in the format" + ' ' + 
			 "\"type1:value1; type2:value2;\".");
		}
		buffer.SetText(references);
		buffer.Slice(separator, separator + 2);
		code.SetText(buffer.GetText());
		buffer.SetText(references);
		// The search for the first ';' starts at offset 3, past the code and colon.
		separator = buffer.IndexOf(";", separator + 3);
		// A single pair with no ';' gets one appended so the value still has an end. For "01:ABC"
		// the separator becomes 6, equal to the input length, so the second block is skipped.
		if (separator <= 0) {
			buffer.Append(";");
			separator = 0;
			separator = buffer.IndexOf(";", separator + 3);
		}
		buffer.Slice(3, separator);
		value.SetText(buffer.GetText());
		writer.Append("<ReferenceNumber>\r\n");
		if (this.IsCertified() == true) {
			writer.Append("<BarCodeIndicator/>\r\n");
		}
		writer.AddElement("Code", code.GetText());
		writer.AddElement("Value", value.GetText());
		writer.Append("</ReferenceNumber>\r\n");
		// A second pair is read only when text remains after the first ';'. It must leave more
		// than three characters after the separator and its following space, or it throws.
		if (separator > 0 && separator < GetLength(references) - 1) {
			if ((GetLength(references) - (separator + 2)) <= 3) {
				throw new EngineException(528,
				 "Invalid reference. Reference should be in the format" + ' ' + 
				 "\"type1:value1; type2:value2;\".");
			}
			buffer.SetText(references);
			buffer.Slice(separator + 2, separator + 4);
			code.SetText(buffer.GetText());
			buffer.SetText(references);
			// Appending ';' lets a second value without a trailing semicolon still end at the
			// text's end.
			buffer.Append(";");
			end = buffer.IndexOf(";", separator + 4);
			buffer.Slice(separator + 5, end);
			value.SetText(buffer.GetText());
			writer.Append("<ReferenceNumber>\r\n");
			writer.AddElement("Code", code.GetText());
			writer.AddElement("Value", value.GetText());
			writer.Append("</ReferenceNumber>\r\n");
		}
	}

    /// <summary>
    /// Writes one Package element per entry in Packages, in list order. The index also selects the
    /// matching Commodity and the dimensions passed to WriteCod.
    /// </summary>
    protected internal void WritePackages(XmlRequestWriter writer)
    {
        int packageIndex = 0;
		while (packageIndex < this.Packages.Size()) {
			ExportRecord package = (ExportRecord)this.Packages.Get(packageIndex);
			writer.OpenElement("Package");
			// A package Description is written only for return shipments, taken from the package's
			// ExportDate value.
			if (this.ReturnPrintAndMail || this.ReturnServiceFirstAttempt || this.ReturnServiceThirdAttempt || this.ElectronicReturnLabel
			 || (base.SpecialServices & FlagValues.PrintReturnLabel) != 0) {
				writer.AddElement("Description", package.ExportDate(), true);
			}
			// SOAP calls the wrapper Packaging and the non-SOAP form calls it PackagingType. Both
			// carry the code and description mapped from FilingType.
			writer.OpenElement(base.UseSoap ? "Packaging" : "PackagingType");
			writer.AddElement("Code", base.GetTypeLabel(package.FilingType()), true);
			writer.AddElement("Description", 
			 this.GetCodeLabel(package.FilingType()), true);
			writer.CloseElement(base.UseSoap ? "Packaging" : "PackagingType");
			// Dimensions are written only when LineCount, Priority and VersionNumber are all
			// non-zero, since WriteCod sends them as length, width and height.
			if ((package.LineCount() != 0 && package.Priority() != 0 && package.VersionNumber() != 0)) {
				this.WriteCod(writer, packageIndex);
			}
			// A FilingType of 2 omits the PackageWeight block for that package.
			if (package.FilingType() != 2) {
				writer.OpenElement("PackageWeight");
				writer.OpenElement("UnitOfMeasurement");
				writer.AddElement("Code", this.GetWeightUnit());
				writer.CloseElement("UnitOfMeasurement");
				writer.AddElement("Weight", package.DefaultFormat(), true);
				writer.CloseElement("PackageWeight");
			}
			// Commodities pair with packages by position. Packages beyond the commodity count get
			// no Commodity, and NMFC codes are written only when the commodity name is non-empty.
			if (base.UseSoap && this.ReturnFreightPrices && packageIndex < this.Commodities.Size()) {
				CommodityItem commodity = (CommodityItem)this.Commodities.Get(packageIndex);
				writer.OpenElement("Commodity");
				writer.AddElement("FreightClass", commodity.GetCommodityCode());
				if (GetLength(commodity.GetCommodityName()) > 0) {
					writer.OpenElement("NMFC");
					writer.AddElement("PrimeCode", commodity.GetCommodityName());
					writer.AddElement("SubCode", commodity.GetSupplementalCode());
					writer.CloseElement("NMFC");
				}
				writer.CloseElement("Commodity");
			}
			long flags = 0;
			// ValueAmount is read as a bit set here: bit 16 selects an oversize indicator and bit
			// 64 additional handling.
			flags = package.ValueAmount();
			if ((flags & 16L) != 0) {
				// The service set that enables SurePost gets NonMachineableIndicator; every other
				// service gets LargePackageIndicator.
				if (base.ServiceOption == 63 || 
				 base.ServiceOption == 65 || 
				 base.ServiceOption == 62 || 
				 base.ServiceOption == 64) {
					writer.AddEmptyElement("NonMachineableIndicator");
				}
				else {
					writer.AddEmptyElement("LargePackageIndicator");
				}
			}
			// The package's PortOfExit text is parsed as "type:value; type:value;" reference
			// pairs.
			if (GetLength(package.PortOfExit()) > 0) {
				this.WriteReferenceNumbers(writer, package.PortOfExit());
			}
			if ((flags & 64L) != 0) {
				writer.AddEmptyElement(base.UseSoap ? 
				  "AdditionalHandlingIndicator" : 
				  "AdditionalHandling");
			}
			writer.OpenElement("PackageServiceOptions");
			// ItemCount is both the switch and the value mapped to DCISType; 0 writes no
			// confirmation.
			if ((package.ItemCount() != 0) && (this.RequestDeliveryConfirmation == true)) {
				writer.OpenElement("DeliveryConfirmation");
				writer.AddElement("DCISType", base.GetPickupLabel(package.ItemCount()));
				writer.CloseElement("DeliveryConfirmation");
			}
			// Declared or insured value is written only when the text is non-empty and parses to a
			// non-zero amount. Its type code and description are mapped from SubmitCount.
			if ((GetLength(package.Destination()) > 0) && ParseDouble(package.Destination(), 2) != 0) {
				writer.OpenElement(base.UseSoap ? "DeclaredValue" : "InsuredValue");
				writer.OpenElement("Type");
				writer.AddElement("Code", this.GetContainerLabel(package.SubmitCount()));
				writer.AddElement("Description", this.GetServiceLabel(package.SubmitCount()));
				writer.CloseElement("Type");
				writer.AddElement("CurrencyCode", base.GetCurrencyCode());
				writer.AddElement("MonetaryValue", package.Destination());
				writer.CloseElement(base.UseSoap ? "DeclaredValue" : 
				  "InsuredValue");
				
			}
			TextBuffer scratch = new TextBuffer();
			scratch.ToInt();
			// A non-zero COD amount calls the base class WriteCod with the package index, not the
			// Dimensions writer of the same name in this class.
			if ((GetLength(package.CodAmount()) > 0 && ParseDouble(package.CodAmount(), 2) != 0)) {
				base.WriteCod(writer, packageIndex);
			}
			// Written once per package when either a name or a phone is set; SOAP nests the phone
			// under Phone/Number.
			if ((this.VerbalConfirmationName.Size() > 0 || this.VerbalConfirmationPhone.Size() > 0)) {
				writer.OpenElement("VerbalConfirmation");
				writer.OpenElement("ContactInfo");
				writer.AddElement("Name", this.VerbalConfirmationName.GetText());
				if (base.UseSoap) {
					writer.OpenElement("Phone");
					writer.AddElement("Number", this.VerbalConfirmationPhone.GetText());
					writer.CloseElement("Phone");
				}
				else {
					writer.AddElement("PhoneNumber", this.VerbalConfirmationPhone.GetText());
				}
				writer.CloseElement("ContactInfo");
				writer.CloseElement("VerbalConfirmation");
			}
			// An ItemCount of 4 also adds ShipperReleaseIndicator alongside the
			// DeliveryConfirmation chosen from the same value.
			if (package.ItemCount() == 4) {
				writer.AddEmptyElement("ShipperReleaseIndicator");
			}
			if (this.ReturnsFlexibleAccess) {
				writer.AddEmptyElement("ReturnsFlexibleAccessIndicator");
			}
			writer.CloseElement("PackageServiceOptions");
			writer.CloseElement("Package");
			
			packageIndex++;
		}
	}

    /// <summary>
    /// Used by the pickup request. It sums the integer weights of all packages and flags overweight
    /// if any single package exceeds 70 in LBS or 32 in KGS. For LBS weights 50 and 75 the total is
    /// 125 and the indicator is "Y"; other units never set the flag.
    /// </summary>
    protected internal void WriteTotalWeight(XmlRequestWriter writer)
    {
        bool overweight = false;
		int totalWeight = 0;
		TextBuffer weight = new TextBuffer();
		int packageIndex = 0;
		while (packageIndex < this.Packages.Size()) {
			ExportRecord package = (ExportRecord)this.Packages.Get(packageIndex);
			weight.SetText(package.DefaultFormat());
			totalWeight += weight.ToInt();
			if ((weight.ToInt() > 70 && 
			 this.CompareText(this.WeightUnit.GetText(), "LBS")
			 == 0) ||
			 (weight.ToInt() > 32 && this.CompareText(
			 this.WeightUnit.GetText(), "KGS") == 0)) {
				overweight = true;
			}
			packageIndex++;
		}
		writer.OpenElement("TotalWeight");
		writer.AddNumber("Weight", totalWeight);
		writer.AddElement("UnitOfMeasurement", this.WeightUnit.GetText());
		writer.CloseElement("TotalWeight");
		// The OverweightIndicator element is left out when ServiceOption is 61.
		if (base.ServiceOption != 61) {
			writer.AddElement("OverweightIndicator", overweight ? "Y" : 
			 "N");
		}
	}

    /// <summary>
    /// Non-shipper form of WriteContactDetails, so no ShipperNumber is written.
    /// </summary>
    protected internal void WriteContact(XmlRequestWriter writer, Address2 contact)
    {
        this.WriteContactDetails(writer, contact, false);
	}

    /// <summary>
    /// The Name or CompanyName element takes contact.GetPhone(), and the phone writer receives
    /// contact.GetCompany(). CompanyName is used only for non-shipper contacts outside SOAP.
    /// ShipperNumber comes from the credentials' account number, and FaxNumber is written only when
    /// the reference is non-empty.
    /// </summary>
    protected internal void WriteContactDetails(XmlRequestWriter writer, Address2 contact, bool isShipper)
    {
		if ((!isShipper && !(base.UseSoap))) {
			writer.AddElement("CompanyName", contact.GetPhone());
		}
		else {
			writer.AddElement("Name", contact.GetPhone());
		}
		
		writer.AddElement("AttentionName", contact.GetFullName());
		
		this.WritePhoneElement(contact.GetCompany(), writer);
		
		if (isShipper) {
			writer.AddElement("ShipperNumber", base.Credentials.GetAccountNumber(), true);
		}
		if (GetLength(contact.GetReference()) > 0) {
			writer.AddElement("FaxNumber", contact.GetReference());
		}
		writer.AddElement("EMailAddress", contact.GetEmail());
	}

	/// <summary>
	/// Always passes residential as false, so only the ShipTo address written through
	/// WriteAddressBody can carry ResidentialAddress.
	/// </summary>
	protected internal void WriteAddress(XmlRequestWriter writer, AddressData address, string line3) {
		this.WriteAddressBody(writer, address, false, line3);
	}

	/// <summary>
	/// SOAP writes three repeated AddressLine elements, including the third line even when empty.
	/// Non-SOAP uses numbered elements and drops AddressLine3 when empty. ResidentialAddress needs
	/// both the caller's flag and the address's own residential setting.
	/// </summary>
	protected internal void WriteAddressBody(XmlRequestWriter writer, AddressData address, bool residential, string line3) {
		writer.Append("<Address>\r\n");
		if (base.UseSoap) {
			writer.AddElement("AddressLine", address.GetAddress1(), true);
			writer.AddElement("AddressLine", address.GetAddress2());
			writer.AddElement("AddressLine", line3);
		}
		else {
			writer.AddElement("AddressLine1", address.GetAddress1(), true);
			writer.AddElement("AddressLine2", address.GetAddress2());
			if (GetLength(line3) > 0) {
				writer.AddElement("AddressLine3", line3);
			}
		}
		writer.AddElement("City", address.GetCity(), true);
		writer.AddElement("StateProvinceCode", address.GetState());
		writer.AddElement("PostalCode", address.GetZipCode());
		writer.AddElement("CountryCode", address.GetCountryCode(), true);
		if ((residential && address.IsResidential())) {
			writer.Append("<ResidentialAddress/>\r\n");
		}
		writer.Append("</Address>\r\n");
	}

    /// <summary>
    /// Charge.Code picks the billing block: 0 bills the shipper, 1 the receiver, 2 a third party, 4
    /// the consignee. Any other code writes no billing content, though SOAP still emits the
    /// ShipmentCharge wrapper with its Type. SOAP drops the Prepaid, FreightCollect and ThirdParty
    /// wrappers that the non-SOAP form needs.
    /// </summary>
    public void WriteShipmentCharge(XmlRequestWriter writer, PostalAddress charge, string chargeType)
    {
        if (base.UseSoap)
        {
            writer.Append("<ShipmentCharge>\r\n");
            writer.AddElement("Type", chargeType);
        }
        if (charge.Code() == 0)
        {
			// Shipper billing overwrites the charge's own account number with the credentials'
			// account number, so the Charge object is changed by writing it.
			charge.SetAccountNumber(base.Credentials.GetAccountNumber());
			writer.Append(base.UseSoap ? "" : "<Prepaid>\r\n");
			writer.Append("<BillShipper>\r\n");
			writer.AddElement("AccountNumber", base.Credentials.GetAccountNumber());
			writer.Append("</BillShipper>\r\n");
			writer.Append(base.UseSoap ? "" : "</Prepaid>\r\n");
        }
        else if (charge.Code() == 1)
        {
			writer.Append(base.UseSoap ? "" : "<FreightCollect>\r\n");
			writer.Append("<BillReceiver>\r\n");
			writer.AddElement("AccountNumber", charge.AccountNumber(), true);
            // For receiver billing the charge's Street value is sent as a PostalCode, and only
            // when non-empty. Third-party billing below always sends it.
            if (GetLength(charge.Street()) != 0)
            {
				writer.Append("<Address>\r\n");
				writer.AddElement("PostalCode", charge.Street());
				writer.Append("</Address>\r\n");
			}
			writer.Append("</BillReceiver>\r\n");
			writer.Append(base.UseSoap ? "" : "</FreightCollect>\r\n");
        }
        else if (charge.Code() == 2)
        {
			writer.Append("<BillThirdParty>\r\n");
			writer.Append(base.UseSoap ? "" : "<BillThirdPartyShipper>\r\n");
			writer.AddElement("AccountNumber", charge.AccountNumber(), true);
			writer.Append(base.UseSoap ? "" : "<ThirdParty>\r\n");
			writer.Append("<Address>\r\n");
			writer.AddElement("PostalCode", charge.Street());
			writer.AddElement("CountryCode", charge.Country(), true);
			writer.Append("</Address>\r\n");
			writer.Append(base.UseSoap ? "" : "</ThirdParty>\r\n");
			writer.Append(base.UseSoap ? "" : "</BillThirdPartyShipper>\r\n");
			writer.Append("</BillThirdParty>\r\n");
        }
        else if (charge.Code() == 4)
        {
			writer.Append(base.UseSoap ? 
			  "<ConsigneeBilledIndicator/>\r\n" : 
			  "<ConsigneeBilled/>\r\n");
        }
		writer.Append(base.UseSoap ? "</ShipmentCharge>\r\n" : "");
	}

    /// <summary>
    /// The service code depends on the service option and both the origin and destination country
    /// codes.
    /// </summary>
    public void WriteServiceCode(XmlRequestWriter writer)
    {
        writer.AddElement("Code", UpsRequest.GetServiceIdentifier(base.GetServiceOption(),
		 base.ShipFromAddress.GetCountryCode(), base.ShipToAddress.GetCountryCode(), false), true);
		writer.AddElement("Description", UpsRequest.GetServiceName(base.GetServiceOption()));
	}

	/// <summary>
	/// The payment type is mapped through ToFrsPaymentCode; the remaining values are sent as stored
	/// text.
	/// </summary>
	public void WriteFrsPayment(XmlRequestWriter writer) {
		writer.OpenElement("FRSPaymentInformation");
		writer.OpenElement("Type");
		writer.AddElement("Code", this.ToFrsPaymentCode(this.FrsPaymentType));
		writer.AddElement("Description", this.FrsPaymentDescription.GetText(), false);
		writer.CloseElement("Type");
		writer.AddElement("AccountNumber", this.FrsPaymentAccountNumber.GetText());
		writer.OpenElement("Address");
		writer.AddElement("PostalCode", this.FrsPaymentPostalCode.GetText());
		writer.AddElement("CountryCode", this.FrsPaymentCountryCode.GetText());
		writer.CloseElement("Address");
		writer.CloseElement("FRSPaymentInformation");
	}

	/// <summary>
	/// Skipped entirely when any of the four return flags is set; the PrintReturnLabel special
	/// service alone does not skip it. The print method code is mapped from LabelImageFormat.
	/// </summary>
	protected internal void WriteLabelSpecification(XmlRequestWriter writer) {
		
		if (!this.ReturnPrintAndMail && !this.ReturnServiceFirstAttempt && !this.ReturnServiceThirdAttempt
		 && !this.ElectronicReturnLabel) {
			writer.Append("<LabelSpecification>\r\n");
			writer.Append(base.UseSoap ? 
			 "<LabelImageFormat>\r\n" : "<LabelPrintMethod>\r\n");
			writer.AddElement("Code", 
			 base.GetStatusLabel(this.LabelImageFormat));
			writer.Append(base.UseSoap ? 
			 "</LabelImageFormat>\r\n" : "</LabelPrintMethod>\r\n");
			if (this.LabelImageFormat == 0) {
				writer.Append("<HTTPUserAgent>Mozilla/4.5</HTTPUserAgent>\r\n");
			}
			// Stock size table: LabelSize 0 gives height 6 and width 4, or 4 by 6 when reversed;
			// LabelSize 1 gives 8 by 4, or 4 by 8 when reversed. Reversal needs ReverseLabelSize
			// true and non-SOAP mode.
			if (this.LabelImageFormat != 0) {
				if (this.LabelSize == 0 && (!this.ReverseLabelSize || 
				 base.UseSoap)) {
					writer.Append("<LabelStockSize>\r\n");
					writer.AddElement("Height", "6");
					writer.AddElement("Width", "4");
					writer.Append("</LabelStockSize>\r\n");
				}
				else if (this.LabelSize == 0) {
					writer.Append("<LabelStockSize>\r\n");
					writer.AddElement("Height", "4");
					writer.AddElement("Width", "6");
					writer.Append("</LabelStockSize>\r\n");
				}
				else if (this.LabelSize == 1 && (!this.ReverseLabelSize || 
				 base.UseSoap)) {
					writer.Append("<LabelStockSize>\r\n");
					writer.AddElement("Height", "8");
					writer.AddElement("Width", "4");
					writer.Append("</LabelStockSize>\r\n");
				}
				else if (this.LabelSize == 1) {
					writer.Append("<LabelStockSize>\r\n");
					writer.AddElement("Height", "4");
					writer.AddElement("Width", "8");
					writer.Append("</LabelStockSize>\r\n");
				}
			}
			if (this.LabelImageFormat == 0 && base.UseSoap == false) {
				writer.Append("<LabelImageFormat>\r\n");
				writer.AddElement("Code", "GIF");
				writer.Append("</LabelImageFormat>\r\n");
			}
			// Exchange forward instructions depend only on the special-service flag, with code and
			// description both mapped from ExchangeForwardCode.
			if ((base.SpecialServices & FlagValues.ExchangeForward) != 0) {
				writer.Append("<Instruction>\r\n");
				writer.AddElement("Code", 
				 this.GetPackageLabel(this.ExchangeForwardCode));
				writer.AddElement("Description", 
				 this.GetDestinationLabel(this.ExchangeForwardCode));
				writer.Append("</Instruction>\r\n");
			}
			writer.Append("</LabelSpecification>\r\n");
		}
	}

	/// <summary>
	/// Emails the return label to ToContact's address, naming FromContact as sender with a fixed
	/// subject.
	/// </summary>
	protected internal void WriteElectronicReturnLabel(XmlRequestWriter writer) {
		
		if (this.ElectronicReturnLabel) {
			TextBuffer fromName = new TextBuffer();
			
			writer.Append("<LabelDelivery>\r\n");
			writer.Append("<EMailMessage>\r\n");
			writer.AddElement("EMailAddress", this.GetRequestXml());
			writer.AddElement("FromEMailAddress", this.GetPickupType());
			fromName.Append(this.GetShipToName());
			fromName.Append(" ");
			fromName.Append(this.GetShipToCity());
			writer.AddElement("FromName", 
			 fromName.GetText());
			writer.AddElement("Subject", "Electronic Return Label");
			writer.Append("</EMailMessage>\r\n");
			writer.Append("</LabelDelivery>\r\n");
		}
	}

    /// <summary>
    /// Writes the Dimensions block for one package, using its LineCount, Priority and VersionNumber
    /// as length, width and height. LBS or OZS weight selects IN, and any other unit, such as KGS,
    /// selects CM.
    /// </summary>
    public void WriteCod(XmlRequestWriter writer, int packageIndex)
    {
        writer.Append("<Dimensions>\r\n");
		writer.Append("<UnitOfMeasurement>\r\n");
		string unit = "";
        if (this.CompareText(this.GetWeightUnit(), "LBS") == 0 || this.CompareText(this.GetWeightUnit(), "OZS") == 0)
        {
			unit = "IN";
        }
        else
        {
			unit = "CM";
		}
		ExportRecord package = (ExportRecord)this.Packages.Get(packageIndex);
		writer.AddElement("Code", unit);
		writer.Append("</UnitOfMeasurement>\r\n");
		writer.AddNumber("Length", package.LineCount());
		writer.AddNumber("Width", package.Priority());
		writer.AddNumber("Height", package.VersionNumber());
		writer.Append("</Dimensions>\r\n");
	}

	/// <summary>
	/// Maps 0, 1 and 2 to "01", "02" and "03"; any other code falls back to "01".
	/// </summary>
	protected internal string ToContainerCode(int code) {
		
		switch (code) {
			case 0:
			return "01" ;
			case 1:
			return "02" ;
			case 2:
			return "03" ;
			default:
			return "01" ;
		}
	}

	/// <summary>
	/// Maps 0 to "00", 1 to "01", 2 to "04" and 3 to "05"; other values fall back to "01". The
	/// result is the pickup PaymentMethod element.
	/// </summary>
	protected internal string SetCodFundsCode(int code) {
		switch (code) {
			case 0:
			return "00" ;
			case 1:
			return "01" ;
			case 2:
			return "04" ;
			case 3:
			return "05" ;
			default:
			return "01" ;
		}
	}

	/// <summary>
	/// Maps 0, 1 and 2 to "01", "02" and "03"; any other type falls back to "01".
	/// </summary>
	protected internal string ToFrsPaymentCode(int code) {
		switch (code) {
			case 0:
			return "01" ;
			case 1:
			return "02" ;
			case 2:
			return "03" ;
			default:
			return "01" ;
		}
	}

	/// <summary>
	/// Walks Packages and the response's PackageResults in step, storing tracking number, option
	/// charge, label and HTML images, and a PIC number on each package. It then saves each label to
	/// disk.
	/// </summary>
	private void ParsePackageResults() {
		
		TextBuffer labelPath = new TextBuffer();
		TextBuffer htmlPath = new TextBuffer();
		TextBuffer resultsPath = new TextBuffer();
		resultsPath.SetText(base.UseSoap ? 
		 "/Envelope/Body/ShipmentResponse/ShipmentResults/" : 
		 "/ShipmentAcceptResponse/ShipmentResults/");
		// FindElementIndex returns a 1-based position that is turned 0-based. Each package then
		// reads the next result, so the Nth package takes the Nth PackageResults after the first
		// found.
		int resultIndex = this.FindElementIndex(resultsPath.GetText(), "PackageResults", 
		 1) - 1;
		TraceLog.Write("/");
		this.PicNumbers.Reset();
		int packageIndex = 0;
		while (packageIndex < this.Packages.Size()) {
			ExportRecord package = (ExportRecord)this.Packages.Get(packageIndex);
			package.SetTrackingNumber(this.ReadIndexedValue(resultsPath.GetText(), resultIndex, "/TrackingNumber"));
			package.SetOptionsCharge(
			 this.ReadIndexedValue(resultsPath.GetText(), 
			 resultIndex, "/ServiceOptionsCharges/MonetaryValue"));
			package.SetLabelImage(this.ReadIndexedValue(resultsPath.GetText(), resultIndex, base.UseSoap ? 
			 "/ShippingLabel/GraphicImage" : 
			 "/LabelImage/GraphicImage"));
			package.SetHtmlImage(this.ReadIndexedValue(resultsPath.GetText(), resultIndex, base.UseSoap ? 
			 "/ShippingLabel/HTMLImage" : "/LabelImage/HTMLImage"));
			// One PIC number is added per package, even when empty, so PicNumbers indexes line up
			// with packages.
			this.PicNumbers.AddCode(this.ReadIndexedValue(resultsPath.GetText(), resultIndex, "/USPSPICNumber"));
			// CertifyDirectory wins over ShippingLabelHtmlDirectory. With directory "out" and
			// ContactEmail "1", the label goes to out\label1.gif and the HTML page to
			// out\label1.html unless Remarks gives a name.
			if (this.CertifyDirectory.Size() > 0 || this.ShippingLabelHtmlDirectory.Size() > 0) {
				if (this.CertifyDirectory.Size() > 0) {
					labelPath.SetText(this.CertifyDirectory.GetText());
					htmlPath.SetText(this.CertifyDirectory.GetText());
				}
				else {
					labelPath.SetText(this.ShippingLabelHtmlDirectory.GetText());
					htmlPath.SetText(this.ShippingLabelHtmlDirectory.GetText());
				}
				// A set Remarks name is used as given and not stored back as the HTML file name.
				// The generated name is stored.
				if (GetLength(package.Remarks()) > 0) {
					htmlPath.Append("\\");
					htmlPath.Append(package.Remarks());
				}
				else {
					htmlPath.Append("\\label");
					htmlPath.Append(package.ContactEmail());
					htmlPath.Append(".html");
					package.SetHtmlFileName(htmlPath.GetText());
				}
				labelPath.Append("\\label");
				labelPath.Append(package.ContactEmail());
				labelPath.Append(".gif");
				package.SetLabelFileName(labelPath.GetText());
				
			}
			else {
				// Without either directory, the package's own Instructions and Remarks values
				// serve as the label and HTML paths.
				labelPath.SetText(package.Instructions());
				htmlPath.SetText(package.Remarks());
			}
			
			this.SaveToFile(labelPath.GetText(), package.LabelData);
			this.SaveToFile(htmlPath.GetText(), package.HtmlData);
			// Receipt images are read only for the PrintReturnLabel special service. They are
			// copied into ReceiptImage and saved to the package's Origin path.
			if ((base.SpecialServices & FlagValues.PrintReturnLabel) != 0) {
				package.SetReceiptImage(this.ReadIndexedValue(resultsPath.GetText(), resultIndex, base.UseSoap ? 
				 "/ShippingReceipt/GraphicImage" : 
				 "/Receipt/Image/GraphicImage"));
				this.ReceiptImage.CopyFrom(package.ReceiptData);
				this.SaveToFile(package.Origin(), this.ReceiptImage);
			}
			
			
			resultIndex += 1;
			packageIndex++;
		}
	}

	/// <summary>
	/// Builds the shipment request with WriteAccessHeader, sends it and parses the results. SOAP
	/// needs one exchange; otherwise the confirm response's digest is sent in a second accept
	/// request and both exchanges are logged together.
	/// </summary>
	public void GetSpecialServices() {
		// These logs are used only on the non-SOAP path to concatenate the confirm and accept
		// exchanges.
		TextBuffer requestLog = new TextBuffer();
		TextBuffer responseLog = new TextBuffer();
		XmlRequestWriter writer = new XmlRequestWriter();
		this.WriteAccessHeader(writer);
		this.ProcessRequest(writer.GetText());
		if (base.UseSoap) {
			// Errors are parsed before any result is read, so values are read only after the error
			// check has run.
			this.ParseErrors("/Envelope/Body/Fault/detail/Errors/");
			this.ShipmentIdentificationNumber.SetText(this.IsEuCountry("/ShipmentIdentificationNumber"));
			this.AccountTotalNetCharge.SetText(this.IsEuCountry("/NegotiatedRateCharges/" + 
			 "TotalCharge/MonetaryValue"));
			this.TransportationCharges.SetText(this.IsEuCountry("/ShipmentCharges/TransportationCharges" + 
			 "/MonetaryValue"));
			this.TotalCharges.SetText(this.IsEuCountry("/ShipmentCharges/TotalCharges/MonetaryValue"));
			this.ServiceOptionsCharges.SetText(this.IsEuCountry("/ShipmentCharges/ServiceOptionsCharges" + 
			 "/MonetaryValue"));
			// Package results are parsed after the shipment id is read; file names and PIC numbers
			// come from this pass.
			this.ParsePackageResults();
			this.SetHighValueReport(this.IsEuCountry("/ControlLogReceipt/GraphicImage"));
			TextBuffer buffer = new TextBuffer();
			TextBuffer reportPath = new TextBuffer();
			// With a certify directory, the request and response are saved with the shipment id in
			// their names and the report goes to HighValueReport.html there. Otherwise the report
			// goes to HighValueReportFileName.
			if ((this.CertifyDirectory.Size() > 0)) {
				buffer.SetText(this.CertifyDirectory.GetText());
				buffer.Append("\\ShipmentRequest_label");
				buffer.Append(this.ShipmentIdentificationNumber.GetText());
				buffer.Append(".xml");
				this.SaveToFile(buffer.GetText(), base.RequestXml);
				buffer.Clear();
				buffer.SetText(this.CertifyDirectory.GetText());
				buffer.Append("\\ShipmentResponse_label");
				buffer.Append(this.ShipmentIdentificationNumber.GetText());
				buffer.Append(".xml");
				this.SaveToFile(buffer.GetText(), base.ResponseXml);
				reportPath.SetText(this.CertifyDirectory.GetText());
				reportPath.Append("\\HighValueReport.html");
			}
			else {
				reportPath.SetText(this.GetAccessLicense());
			}
			this.SaveToFile(reportPath.GetText(), this.HighValueReport);
			// The COD turn-in page is decoded into the inherited RawPayload and saved to the path
			// held in the inherited AccessLicense.
			this.RawPayload.SetText(this.IsEuCountry("/CODTurnInPage/Image/GraphicImage"));
			this.RawPayload.Decode();
			this.SaveToFile(this.AccessLicense.GetText(), this.RawPayload);
		}
		else {
			this.ParseErrors("/ShipmentConfirmResponse/Response/");
			// The confirm exchange is kept in its own buffers before the accept request overwrites
			// RequestXml and ResponseXml.
			this.ShipmentConfirmRequest.SetText(base.RequestXml.GetText());
			requestLog.SetText(base.RequestXml.GetText());
			// A line of '=' characters separates the confirm and accept parts once the accept
			// exchange is appended to the logs.
			requestLog.Append("\r\n\r\n" + 
			 "===========================================================\r\n\r\n");
			this.ShipmentConfirmResponse.SetText(base.ResponseXml.GetText());
			responseLog.SetText(base.ResponseXml.GetText());
			responseLog.Append("\r\n\r\n" + 
			 "===========================================================\r\n\r\n");
			this.GetServiceCode(this.ReadValue("/ShipmentConfirmResponse/ShipmentDigest"));
			TextBuffer buffer = new TextBuffer();
			int position = 0;
			// Derives the accept endpoint by cutting the configured URL at "ShipConfirm" and
			// appending "ShipAccept", so a URL ending in .../ShipConfirm ends in .../ShipAccept.
			// The credentials keep the changed URL.
			buffer.SetText(base.Credentials.GetServerUrl());
			position = buffer.Find("ShipConfirm");
			buffer.Slice(0, position);
			buffer.Append("ShipAccept");
			base.Credentials.SetServerUrl(buffer.GetText());
			if (this.CompareText(base.Credentials.GetServerUrl(), "https://wwwcie.ups.com/ups.app/xml/ShipConfirm") == 0) {
				base.Credentials.SetServerUrl("https://wwwcie.ups.com/ups.app/xml/ShipAccept");
			}
			else if (this.CompareText(base.Credentials.GetServerUrl(), "https://www.ups.com/ups.app/xml/ShipConfirm") == 0) {
				base.Credentials.SetServerUrl("https://www.ups.com/ups.app/xml/ShipAccept");
			}
			// The accept request is two XML documents in one string: an access request with
			// license, user and password, followed by the ShipmentAcceptRequest carrying only the
			// digest.
			writer.Clear();
			writer.Append("<?xml version=\"1.0\"?>\r\n" + 
			 "<AccessRequest xml:lang=\"en-US\">\r\n");
			writer.AddElement("AccessLicenseNumber", base.Credentials.GetAccessKey());
			writer.AddElement("UserId", base.Credentials.GetUserId());
			writer.AddElement("Password", base.Credentials.GetPassword());
			writer.Append("</AccessRequest>\r\n");
			writer.Append("<?xml version=\"1.0\"?>\r\n<ShipmentAcceptRequest " + 
			 "xml:lang=\"en-US\">\r\n");
			writer.Append("<Request>\r\n<RequestAction>ShipAccept</RequestAction>\r\n");
			writer.Append("<TransactionReference>\r\n" + 
			 "<CustomerContext>Ship Accept Request</CustomerContext>\r\n");
			writer.Append("<XpciVersion>1.0001</XpciVersion>\r\n</TransactionReference>\r\n" + 
			 "</Request>\r\n");
			writer.AddElement("ShipmentDigest", this.ShipmentDigest.GetText());
			writer.Append("</ShipmentAcceptRequest>");
			this.ProcessRequest(writer.GetText());
			// After the accept exchange, each log holds confirm, separator, then accept; the
			// individual accept texts are kept separately below.
			requestLog.Append(base.RequestXml.GetText());
			responseLog.Append(base.ResponseXml.GetText());
			this.ShipmentAcceptRequest.SetText(base.RequestXml.GetText());
			this.ShipmentAcceptResponse.SetText(base.ResponseXml.GetText());
			this.ParseErrors("/ShipmentAcceptResponse/Response/");
			// In non-SOAP mode IsEuCountry reads under ShipmentAcceptResponse, so the shipment id
			// and charges come from the accept reply.
			this.ShipmentIdentificationNumber.SetText(this.IsEuCountry("/ShipmentIdentificationNumber"));
			// The combined logs are put into RequestXml and ResponseXml here and again after the
			// files are written.
			base.RequestXml.SetText(requestLog.GetText());
			base.ResponseXml.SetText(responseLog.GetText());
			this.ParsePackageResults();
			this.SetHighValueReport(this.IsEuCountry("/ControlLogReceipt/GraphicImage"));
			TextBuffer reportPath = new TextBuffer();
			// With a certify directory, all four confirm and accept texts are saved, each file
			// name embedding the shipment id.
			if ((this.CertifyDirectory.Size() > 0)) {
				buffer.SetText(this.CertifyDirectory.GetText());
				buffer.Append("\\ShipmentConfirmRequest_label");
				buffer.Append(this.ShipmentIdentificationNumber.GetText());
				buffer.Append(".xml");
				this.SaveToFile(buffer.GetText(), this.ShipmentConfirmRequest);
				buffer.Clear();
				buffer.SetText(this.CertifyDirectory.GetText());
				buffer.Append("\\ShipmentConfirmResponse_label");
				buffer.Append(this.ShipmentIdentificationNumber.GetText());
				buffer.Append(".xml");
				this.SaveToFile(buffer.GetText(), this.ShipmentConfirmResponse);
				buffer.Clear();
				buffer.SetText(this.CertifyDirectory.GetText());
				buffer.Append("\\ShipmentAcceptRequest_label");
				buffer.Append(this.ShipmentIdentificationNumber.GetText());
				buffer.Append(".xml");
				this.SaveToFile(buffer.GetText(), this.ShipmentAcceptRequest);
				buffer.Clear();
				buffer.SetText(this.CertifyDirectory.GetText());
				buffer.Append("\\ShipmentAcceptResponse_label");
				buffer.Append(this.ShipmentIdentificationNumber.GetText());
				buffer.Append(".xml");
				this.SaveToFile(buffer.GetText(), this.ShipmentAcceptResponse);
				reportPath.SetText(this.CertifyDirectory.GetText());
				reportPath.Append("\\HighValueReport.html");
			}
			else {
				reportPath.SetText(this.GetAccessLicense());
			}
			this.SaveToFile(reportPath.GetText(), this.HighValueReport);
			this.RawPayload.SetText(this.IsEuCountry("/CODTurnInPage/Image/GraphicImage"));
			this.RawPayload.Decode();
			this.SaveToFile(this.AccessLicense.GetText(), this.RawPayload);
			base.RequestXml.SetText(requestLog.GetText());
			base.ResponseXml.SetText(responseLog.GetText());
			// Non-SOAP reads the negotiated total from NetSummaryCharges/GrandTotal, while the
			// SOAP path reads NegotiatedRateCharges/TotalCharge.
			this.AccountTotalNetCharge.SetText(this.IsEuCountry("/NegotiatedRates/NetSummaryCharges/" + 
			 "GrandTotal/MonetaryValue"));
			this.TransportationCharges.SetText(this.IsEuCountry("/ShipmentCharges/TransportationCharges" + 
			 "/MonetaryValue"));
			this.TotalCharges.SetText(this.IsEuCountry("/ShipmentCharges/TotalCharges/MonetaryValue"));
			this.ServiceOptionsCharges.SetText(this.IsEuCountry("/ShipmentCharges/ServiceOptionsCharges" + 
			 "/MonetaryValue"));
		}
	}

	protected internal virtual void WriteAccessHeader(XmlRequestWriter writer) {
		// the domestic shipment request (Ship v1.0, or ShipConfirm without SOAP); the international engine writes its own
		TextBuffer savedWeightUnit = new TextBuffer();
		// The weight unit is saved because ServiceOption 62 forces OZS while the request is
		// written; it is restored as the last step.
		savedWeightUnit.SetText(this.WeightUnit.GetText());
		if (base.ServiceOption == 62) {
			this.WeightUnit.SetText("OZS");
		}
		this.WriteRequestHeader(writer, base.UseSoap ? "ShipmentRequest" : "ShipmentConfirmRequest", "http://www.ups.com/XMLSchema/XOLTWS/Ship/v1.0");
		writer.AddElement("RequestAction", "ShipConfirm");
		writer.AddElement("RequestOption", this.GetShipFromCountry());
		writer.OpenElement("TransactionReference");
		writer.AddElement("CustomerContext", base.UseSoap ? "Shipment Request" : "Ship Confirm Request");
		writer.CloseElement("TransactionReference");
		writer.CloseElement("Request");
		writer.OpenElement("Shipment");
		if (this.ReturnPrintAndMail || this.ReturnServiceFirstAttempt || this.ReturnServiceThirdAttempt || this.ElectronicReturnLabel
		 || (base.SpecialServices & FlagValues.PrintReturnLabel) != 0) {
			this.WriteReturnService(writer);
		}
		if ((GetLength(this.ShipperContact.GetPhone()) == 0) && (GetLength(this.ShipperContact.GetFullName()) == 0)
		 && (GetLength(this.ShipperContact.GetCompany()) == 0) && (GetLength(this.ShipperContact.GetEmail()) == 0)) {
			this.ShipperContact = this.FromContact;
		}
		if ((GetLength(this.BillToAddress.GetAddress1()) == 0) && (GetLength(this.BillToAddress.GetCity()) == 0)
		 && (GetLength(this.BillToAddress.GetState()) == 0) && (GetLength(this.BillToAddress.GetZipCode()) == 0)) {
			this.BillToAddress = base.ShipFromAddress;
		}
		writer.OpenElement("Shipper");
		this.WriteContactDetails(writer, this.ShipperContact, true);
		this.WriteAddress(writer, this.BillToAddress, this.AccountAddress.GetText());
		writer.CloseElement("Shipper");
		writer.OpenElement("ShipTo");
		this.WriteContact(writer, this.ToContact);
		this.WriteAddressBody(writer, base.ShipToAddress, true, this.RecipientAddress3.GetText());
		writer.CloseElement("ShipTo");
		writer.OpenElement("ShipFrom");
		this.WriteContact(writer, this.FromContact);
		this.WriteAddress(writer, base.ShipFromAddress, this.SenderAddress3.GetText());
		writer.CloseElement("ShipFrom");
		// Only SOAP with ReturnFreightPrices uses FRS payment; every other case bills through
		// WriteShipmentCharge with type "01".
		if (base.UseSoap && this.ReturnFreightPrices) {
			this.WriteFrsPayment(writer);
		}
		else {
			writer.OpenElement("PaymentInformation");
			this.WriteShipmentCharge(writer, this.Charge, "01");
			writer.CloseElement("PaymentInformation");
		}
		writer.OpenElement(base.UseSoap ? "ShipmentRatingOptions" : "RateInformation");
		writer.AddEmptyElement("NegotiatedRatesIndicator");
		if (base.UseSoap && this.ReturnFreightPrices) {
			writer.AddEmptyElement("FRSShipmentIndicator");
		}
		writer.CloseElement(base.UseSoap ? "ShipmentRatingOptions" : "RateInformation");
		writer.OpenElement("Service");
		this.WriteServiceCode(writer);
		writer.CloseElement("Service");
		// Service options combine the base special services, notifications and the electronic
		// return label, in that order.
		writer.OpenElement("ShipmentServiceOptions");
		base.WriteSpecialServices(writer);
		this.WriteNotifications(writer);
		this.WriteElectronicReturnLabel(writer);
		writer.CloseElement("ShipmentServiceOptions");
		// Packages and the SurePost block go inside Shipment, while the label specification
		// follows after Shipment closes.
		this.WritePackages(writer);
		this.WriteSurePost(writer);
		writer.CloseElement("Shipment");
		this.WriteLabelSpecification(writer);
		this.WriteRequestFooter(writer, base.UseSoap ? "ShipmentRequest" : "ShipmentConfirmRequest");
		this.WeightUnit.SetText(savedWeightUnit.GetText());
	}

	public void SetServiceType(int value) {
		base.ServiceOption = value;
	}

	/// <summary>
	/// Voids packages of a shipment. The id is stored in ShipmentIdentificationNumber and
	/// BuildTrackingNumbers formats the tracking list into one TrackingNumber element.
	/// </summary>
	public void VoidPackage(string shipmentId, string trackingNumbers) {
		XmlRequestWriter writer = new XmlRequestWriter();
		TextBuffer buffer = new TextBuffer();
		string responsePath = base.UseSoap ? "/Envelope/Body/VoidShipmentResponse/" : 
		 "/VoidShipmentResponse/";
		string description = "";
		this.SetShipmentIdentificationNumber(shipmentId);
		this.WriteRequestHeader(writer, "VoidShipmentRequest", 
		 "http://www.ups.com/XMLSchema/XOLTWS/Void/v1.1");
		writer.Append("<RequestAction>1</RequestAction>\r\n");
		writer.Append("<TransactionReference>\r\n");
		writer.Append("<CustomerContext>Void Packages Request</CustomerContext>\r\n");
		writer.Append("</TransactionReference>\r\n");
		writer.Append("</Request>\r\n");
		writer.Append(base.UseSoap ? "<VoidShipment>\r\n" : 
		 "<ExpandedVoidShipment>\r\n");
		writer.AddElement("ShipmentIdentificationNumber", this.ShipmentIdentificationNumber.GetText());
		base.BuildTrackingNumbers(buffer, trackingNumbers);
		writer.AddElement("TrackingNumber", buffer.GetText(), true);
		writer.Append(base.UseSoap ? "</VoidShipment>\r\n" : 
		 "</ExpandedVoidShipment>\r\n");
		this.WriteRequestFooter(writer, "VoidShipmentRequest");
		this.ProcessRequest(writer.GetText());
		this.ParseErrors(base.UseSoap ? 
		 "/Envelope/Body/Fault/detail/Errors/" : 
		 "/VoidShipmentResponse/Response/");
		buffer.SetText(responsePath);
		buffer.Append(base.UseSoap ? 
		  "PackageLevelResult/Description" : 
		  "PackageLevelResults/Description");
		// A direct PackageLevelResult(s)/Description wins. If it is empty, the status description
		// of the first package result found by FindElementIndex, made 0-based, is used instead.
		description = this.ReadValue(buffer.GetText());
		if (GetLength(description) > 0) {
			this.StatusDescription.SetText(description);
		}
		else {
			int resultIndex = this.FindElementIndex(responsePath, 
			 base.UseSoap ? "PackageLevelResult" : 
			 "PackageLevelResults", 1) - 1;
			this.StatusDescription.SetText(this.ReadIndexedValue(responsePath, resultIndex, 
			 base.UseSoap ? "/Status/Description" : 
			 "/StatusCode/Description"));
		}
	}

	/// <summary>
	/// Voids a whole shipment by id. The non-SOAP form writes ShipmentIdentificationNumber with no
	/// wrapper, and the summary status description goes into StatusDescription.
	/// </summary>
	public void VoidShipment(string shipmentId) {
		XmlRequestWriter writer = new XmlRequestWriter();
		string responsePath = base.UseSoap ? "/Envelope/Body/VoidShipmentResponse/" : 
		 "/VoidShipmentResponse/";
		this.SetShipmentIdentificationNumber(shipmentId);
		this.WriteRequestHeader(writer, "VoidShipmentRequest", 
		 "http://www.ups.com/XMLSchema/XOLTWS/Void/v1.1");
		writer.Append("<RequestAction>1</RequestAction>\r\n");
		writer.Append("<TransactionReference>\r\n");
		writer.Append("<CustomerContext>Void Packages Request</CustomerContext>\r\n");
		writer.Append("</TransactionReference>\r\n");
		writer.Append("</Request>\r\n");
		writer.Append(base.UseSoap ? "<VoidShipment>\r\n" : "");
		writer.AddElement("ShipmentIdentificationNumber", this.ShipmentIdentificationNumber.GetText());
		writer.Append(base.UseSoap ? "</VoidShipment>\r\n" : "");
		this.WriteRequestFooter(writer, "VoidShipmentRequest");
		this.ProcessRequest(writer.GetText());
		this.ParseErrors(base.UseSoap ? 
		 "/Envelope/Body/Fault/detail/Errors/" : 
		 "/VoidShipmentResponse/Response/");
		this.StatusDescription.SetText(this.ReadPathValue(responsePath, base.UseSoap ? 
		 "SummaryResult/Status/Description" : 
		 "Status/StatusCode/Description"));
	}

	/// <summary>
	/// Cancels a pickup by its request number with CancelBy "02". Only the SOAP fault path is
	/// parsed for errors.
	/// </summary>
	public void CancelPickup(string prn) {
		XmlRequestWriter writer = new XmlRequestWriter();
		this.WriteRequestHeader(writer, "PickupCancelRequest", 
		 "http://www.ups.com/XMLSchema/XOLTWS/Pickup/v1.1");
		writer.Append("<TransactionReference>\r\n<CustomerContext>");
		writer.Append("Cancel Pickup Request");
		writer.Append("</CustomerContext>\r\n</TransactionReference>\r\n");
		writer.Append("</Request>\r\n");
		writer.AddElement("CancelBy", "02");
		writer.AddElement("PRN", prn);
		this.WriteRequestFooter(writer, "PickupCancelRequest");
		this.ProcessRequest(writer.GetText());
		this.ParseErrors("/Envelope/Body/Fault/detail/Errors/");
	}

	/// <summary>
	/// Creates a pickup and returns its request number. It needs SOAP mode and throws
	/// EngineException 528 otherwise, and applies the same shipper and bill-to fallbacks as
	/// WriteAccessHeader.
	/// </summary>
	public string GetAccessLicenseNumber() {
		string prn = "";
		XmlRequestWriter writer = new XmlRequestWriter();
		if (!(this.UseSoap)) throw new EngineException(528, 
		 "Please make sure the config 'UseSOAP' is enabled.");
		if (((GetLength(this.ShipperContact.GetPhone()) == 0) && (GetLength(this.ShipperContact.GetFullName()) == 0)
		  && (GetLength(this.ShipperContact.GetCompany()) == 0)) && (GetLength(this.ShipperContact.GetEmail()) == 0))
		{
			this.ShipperContact = this.FromContact;
		}
		if (((GetLength(this.BillToAddress.GetAddress1()) == 0) && (GetLength(
		 this.BillToAddress.GetCity()) == 0) && (GetLength(
		 this.BillToAddress.GetState()) == 0)) && 
		 (GetLength(this.BillToAddress.GetZipCode()) == 0))
		{
			this.BillToAddress = base.ShipFromAddress;
		}
		this.WriteRequestHeader(writer, "PickupCreationRequest", 
		 "http://www.ups.com/XMLSchema/XOLTWS/Pickup/v1.1");
		writer.Append("<TransactionReference>\r\n<CustomerContext>");
		writer.Append("Create Pickup Request");
		writer.Append("</CustomerContext>\r\n</TransactionReference>\r\n");
		writer.Append("</Request>\r\n");
		writer.AddElement("RatePickupIndicator", "Y");
		writer.Append("<Shipper>\r\n");
		writer.Append("<Account>\r\n");
		writer.AddElement("AccountNumber", base.Credentials.GetAccountNumber(), true);
		writer.AddElement("AccountCountryCode", this.BillToAddress.GetCountryCode(), true);
		writer.Append("</Account>\r\n");
		writer.Append("</Shipper>\r\n");
		writer.Append("<PickupDateInfo>\r\n");
		writer.AddElement("CloseTime", this.CloseTime.GetText(), true);
		writer.AddElement("ReadyTime", this.ReadyTime.GetText(), true);
		writer.AddElement("PickupDate", this.PickupDate.GetText(), true);
		writer.Append("</PickupDateInfo>\r\n");
		writer.Append("<PickupAddress>\r\n");
		writer.AddElement("CompanyName", this.FromContact.GetPhone());
		writer.AddElement("ContactName", this.FromContact.GetFullName());
		writer.AddElement("AddressLine", base.ShipFromAddress.GetAddress1(), true);
		writer.AddElement("Room", this.PickupRoomNumber.GetText());
		writer.AddElement("Floor", this.PickupFloorNumber.GetText());
		writer.AddElement("City", base.ShipFromAddress.GetCity(), true);
		writer.AddElement("StateProvinceCode", base.ShipFromAddress.GetState());
		writer.AddElement("PostalCode", base.ShipFromAddress.GetZipCode());
		writer.AddElement("CountryCode", base.ShipFromAddress.GetCountryCode(), true);
		writer.AddElement("ResidentialIndicator", base.ShipFromAddress.IsResidential() ? "Y" : 
		 "N");
		this.WriteContact(writer, this.FromContact);
		this.WritePhone(this.FromContact.GetCompany(), writer, true, true);
		writer.Append("</PickupAddress>\r\n");
		if (((this.CompareText(this.BillToAddress.GetAddress1(), base.ShipFromAddress.GetAddress1()) == 0) && (
		 this.CompareText(this.BillToAddress.GetCity(), base.ShipFromAddress.GetCity()) == 0) && (
		 this.CompareText(this.BillToAddress.GetState(), base.ShipFromAddress.GetState()) == 0)) && 
		 (this.CompareText(this.BillToAddress.GetZipCode(), base.ShipFromAddress.GetZipCode()) == 0))
		{
			writer.AddElement("AlternateAddressIndicator", "N");
		}
		else
		{
			writer.AddElement("AlternateAddressIndicator", "Y");
		}
		writer.Append("<PickupPiece>\r\n");
		writer.AddElement("ServiceCode", UpsRequest.GetServiceIdentifier(this.ServiceOption,
		 base.ShipFromAddress.GetCountryCode(), base.ShipToAddress.GetCountryCode(), false));
		// Quantity is the number of packages; the pickup total weight is computed from the same
		// list.
		writer.AddNumber("Quantity", this.Packages.Size());
		writer.AddElement("DestinationCountryCode", base.ShipToAddress.GetCountryCode(), true);
		writer.AddElement("ContainerCode", this.ToContainerCode(this.ContainerCode));
		writer.Append("</PickupPiece>\r\n");
		this.WriteTotalWeight(writer);
		writer.AddElement("PaymentMethod", this.SetCodFundsCode(this.PaymentMethod));
		// Every notification contributes only its detail as a ConfirmationEmailAddress; labels and
		// notes are not used here.
		writer.Append("<Notification>\r\n");
		int index = 0;
		while (index < this.Notifications.Size())
		{
			StatusRecord notification = (StatusRecord)this.Notifications.Get(index);
			writer.AddElement("ConfirmationEmailAddress", notification.GetDetail());
			index++;
		}
		writer.Append("</Notification>\r\n");
		this.WriteRequestFooter(writer, "PickupCreationRequest");
		this.ProcessRequest(writer.GetText());
		// The four charge buffers are cleared so that after a normal return only TotalCharges,
		// from the pickup rate result, holds a value.
		this.AccountTotalNetCharge.Clear();
		this.ServiceOptionsCharges.Clear();
		this.TotalCharges.Clear();
		this.TransportationCharges.Clear();
		this.ParseErrors("/Envelope/Body/Fault/detail/Errors/");
		this.TotalCharges.SetText(this.ReadValue("/Envelope/Body/PickupCreationResponse/" + 
		 "RateResult/GrandTotalOfAllCharge"));
		// The pickup number is kept in PickupPrn so the PickupRequestNumber property can read it
		// later.
		this.PickupPrn.SetText(this.ReadValue("/Envelope/Body/PickupCreationResponse/PRN"));
		prn = this.PickupPrn.GetText();
		return prn;
	}

	/// <summary>
	/// Restores defaults after the base reset. Machineable, ReverseLabelSize and
	/// RequestDeliveryConfirmation go to true and ServiceOption to 40. Fields not listed, such as
	/// ShippingLabelHtmlDirectory, PickupRoomNumber, PickupFloorNumber and IrregularIndicator, keep
	/// their values.
	/// </summary>
	public override void Reset() {
		base.Reset();
		this.AccountAddress.Clear();
		this.ShipperContact.ClearAll();
		this.AccountTotalNetCharge.Clear();
		this.ReturnFreightPrices = this.ElectronicReturnLabel = this.ReturnServiceThirdAttempt = this.ReturnServiceFirstAttempt = this.ReturnPrintAndMail = this.BarCodeIndicator = false;
		this.CertifyDirectory.Clear();
		this.AccessLicense.Clear();
		this.ExchangeForwardCode = 0;
		this.HighValueReport.Clear();
		this.HighValueReportFileName.Clear();
		this.LabelImageFormat = 0;
		this.RequestOption = 0;
		this.LabelSize = 0;
		this.Machineable = true;
		this.ShipmentIdentificationNumber.Clear();
		this.MiCostCenter.Clear();
		this.MiPackageId.Clear();
		this.Notifications.Clear();
		this.Packages.Clear();
		this.Charge.Clear();
		this.ContainerCode = 0;
		this.ReadyTime.Clear();
		this.CloseTime.Clear();
		this.PaymentMethod = 0;
		this.ReceiptImage.Clear();
		this.RecipientAddress3.Clear();
		this.ToContact.ClearAll();
		this.ReverseLabelSize = true;
		this.SenderAddress3.Clear();
		this.FromContact.ClearAll();
		this.ServiceOption = 40;
		this.IsRequestPending = false;
		this.PickupDate.Clear();
		this.ShipmentAcceptRequest.Clear();
		this.ShipmentAcceptResponse.Clear();
		this.ShipmentConfirmRequest.Clear();
		this.ShipmentConfirmResponse.Clear();
		this.SpecialServices = 0L;
		this.StatusDescription.Clear();
		this.TransportationCharges.Clear();
		this.TotalCharges.Clear();
		this.ServiceOptionsCharges.Clear();
		this.ReturnsFlexibleAccess = false;
		this.VerbalConfirmationName.Clear();
		this.VerbalConfirmationPhone.Clear();
		this.PicNumbers.Reset();
		this.USPSEndorsement = 0;
		this.FrsPaymentType = 0;
		this.FrsPaymentDescription.Clear();
		this.FrsPaymentAccountNumber.Clear();
		this.FrsPaymentPostalCode.Clear();
		this.FrsPaymentCountryCode.Clear();
		this.Commodities.Clear();
		this.RequestDeliveryConfirmation = true;
	}

	/// <summary>
	/// Maps a property name to a get or set. Gets return the value as text and sets fall through to
	/// return "". Names not matched here go to the base class. Read-only properties, such as the
	/// confirm/accept texts and AccountTotalNetCharge, ignore sets.
	/// </summary>
	protected internal override string Resolve(FieldReader field) {
		
		ExportRecord package = null;
		int index;
		int count;
		CommodityItem commodity = null;
		if (field.Is("Overwrite")) {
			if (!field.IsGet()) {
				this.Overwrite = field.AsBool();
			}
			else {
				return this.Overwrite ? "True" : "False";
			}
		}
		else if (field.Is("WeightUnit")) {
			if (!field.IsGet()) {
				this.SetWeightUnit(field.AsString());
			}
			else {
				return this.GetWeightUnit();
			}
		}
		else if (field.Is("BarCodeReference")) {
			if (!field.IsGet()) {
				this.BarCodeIndicator = field.AsBool();
			}
			else {
				return this.BarCodeIndicator ? "True" : "False";
			}
		}
		else if (field.Is("HighValueReport")) {
			if (field.IsGet()) {
				return this.GetRawPayload();
			}
		}
		else if (field.Is("HighValueReportFileName")) {
			if (!field.IsGet()) {
				this.SetHighValueReportFileName(field.AsString());
			}
			else {
				return this.GetAccessLicense();
			}
		}
		else if (field.Is("ReturnPrintAndMail")) {
			if (!field.IsGet()) {
				this.ReturnPrintAndMail = field.AsBool();
			}
			else {
				return "" + this.ReturnPrintAndMail;
			}
		}
		else if (field.Is("ReturnServiceFirstAttempt")) {
			if (!field.IsGet()) {
				this.ReturnServiceFirstAttempt = field.AsBool();
			}
			else {
				return "" + this.ReturnServiceFirstAttempt;
			}
		}
		else if (field.Is("ReturnServiceThirdAttempt")) {
			if (!field.IsGet()) {
				this.ReturnServiceThirdAttempt = field.AsBool();
			}
			else {
				return "" + this.ReturnServiceThirdAttempt;
			}
		}
		else if (field.Is("ElectronicReturnLabel")) {
			if (!field.IsGet()) {
				this.ElectronicReturnLabel = field.AsBool();
			}
			else {
				return this.ElectronicReturnLabel ? "True" : "False";
			}
		}
		else if (field.Is("ShipmentConfirmRequest")) {
			if (field.IsGet()) {
				return this.ShipmentConfirmRequest.GetText();
			}
		}
		else if (field.Is("ShipmentConfirmResponse")) {
			if (field.IsGet()) {
				return this.ShipmentConfirmResponse.GetText();
			}
		}
		else if (field.Is("ShipmentAcceptRequest")) {
			if (field.IsGet()) {
				return this.ShipmentAcceptRequest.GetText();
			}
		}
		else if (field.Is("ShipmentAcceptResponse")) {
			if (field.IsGet()) {
				return this.ShipmentAcceptResponse.GetText();
			}
		}
		else if (field.Is("PackageShippingLabelHTML")) {
			if (field.IsGet()) {
				// Package-indexed properties use field.Index directly on Packages without a range
				// check here.
				return ((ExportRecord)this.Packages.Get(field.Index())).Notes();
			}
		}
		else if (field.Is("PackageShippingLabelFileHTML")) {
			if (!field.IsGet()) {
				((ExportRecord)this.Packages.Get(field.Index())).SetHtmlFileName(field.AsString());
			}
			else {
				return ((ExportRecord)this.Packages.Get(field.Index())).Remarks();
			}
		}
		else if (field.Is("CertifyDirectory")) {
			if (!field.IsGet()) {
				this.CertifyDirectory.SetText(field.AsString());
			}
			else {
				return this.CertifyDirectory.GetText();
			}
		}
		else if (field.Is("ShippingLabelHTMLDirectory")) {
			if (!field.IsGet()) {
				this.ShippingLabelHtmlDirectory.SetText(field.AsString());
			}
			else {
				return this.ShippingLabelHtmlDirectory.GetText();
			}
		}
		else if (field.Is("AccountTotalNetCharge")) {
			if (field.IsGet()) {
				return this.GetShipToPostalCode();
			}
		}
		else if (field.Is("AccountAddress3")) {
			if (!field.IsGet()) {
				this.AccountAddress.SetText(field.AsString());
			}
			else {
				return this.AccountAddress.GetText();
			}
		}
		else if (field.Is("RecipientAddress3")) {
			if (!field.IsGet()) {
				this.RecipientAddress3.SetText(field.AsString());
			}
			else {
				return this.RecipientAddress3.GetText();
			}
		}
		else if (field.Is("SenderAddress3")) {
			if (!field.IsGet()) {
				this.SenderAddress3.SetText(field.AsString());
			}
			else {
				return this.SenderAddress3.GetText();
			}
		}
		else if (field.Is("PickupRequestNumber")) {
			if (field.IsGet()) {
				return this.GetShipFromPostalCode();
			}
		}
		else if (field.Is("RequestOption")) {
			if (!field.IsGet()) {
				this.RequestOption = field.AsInt();
			}
			else {
				return "" + this.RequestOption;
			}
		}
		else if (field.Is("ReturnsFlexibleAccessIndicator")) {
			if (!field.IsGet()) {
				this.ReturnsFlexibleAccess = field.AsBool();
			}
			else {
				return this.ReturnsFlexibleAccess ? "True" : 
				  "False";
			}
		}
		else if (field.Is("VerbalConfirmationName")) {
			if (!field.IsGet()) {
				this.VerbalConfirmationName.SetText(field.AsString());
			}
			else {
				return this.VerbalConfirmationName.GetText();
			}
		}
		else if (field.Is("VerbalConfirmationPhone")) {
			if (!field.IsGet()) {
				this.VerbalConfirmationPhone.SetText(field.AsString());
			}
			else {
				return this.VerbalConfirmationPhone.GetText();
			}
		}
		else if (field.Is("ExchangeForwardCode")) {
			if (!field.IsGet()) {
				this.ExchangeForwardCode = field.AsInt();
			}
			else {
				return LicenseChecker.ToText(this.ExchangeForwardCode);
			}
		}
		else if (field.Is("PickupRoomNumber")) {
			if (!field.IsGet()) {
				this.PickupRoomNumber.SetText(field.AsString());
			}
			else {
				return this.PickupRoomNumber.GetText();
			}
		}
		else if (field.Is("PickupFloorNumber")) {
			if (!field.IsGet()) {
				this.PickupFloorNumber.SetText(field.AsString());
			}
			else {
				return this.PickupFloorNumber.GetText();
			}
		}
		else if (field.Is("LabelSize")) {
			if (!field.IsGet()) {
				this.LabelSize = field.AsInt();
			}
			else {
				return "" + this.LabelSize;
			}
		}
		else if (field.Is("ReverseLabelSize")) {
			if (!field.IsGet()) {
				this.ReverseLabelSize = field.AsBool();
				return "";
			}
			else {
				return "" + this.ReverseLabelSize;
			}
		}
		else if (field.Is("PackageDeclaredValueType")) {
			package = (ExportRecord)this.Packages.Get(field.Index());
			if (!field.IsGet()) {
				package.SetDeclaredValueType(field.AsInt());
			}
			else {
				return "" + package.SubmitCount();
			}
		}
		else if (field.Is("USPSEndorsement")) {
			if (!field.IsGet()) {
				this.USPSEndorsement = field.AsInt();
			}
			else {
				return "" + this.USPSEndorsement;
			}
		}
		else if (field.Is("Machineable")) {
			if (!field.IsGet()) {
				this.Machineable = field.AsBool();
			}
			else {
				return this.Machineable ? "True" : "False";
			}
		}
		else if (field.Is("MICostCenter")) {
			if (!field.IsGet()) {
				this.MiCostCenter.SetText(field.AsString());
			}
			else {
				return this.MiCostCenter.GetText();
			}
		}
		else if (field.Is("MIPackageID")) {
			if (!field.IsGet()) {
				this.MiPackageId.SetText(field.AsString());
			}
			else {
				return this.MiPackageId.GetText();
			}
		}
		else if (field.Is("IrregularIndicator")) {
			if (!field.IsGet()) {
				this.IrregularIndicator = field.AsInt();
			}
			else {
				return "" + this.IrregularIndicator;
			}
		}
		else if (field.Is("USPSPICNumber")) {
			if (field.IsGet()) {
				index = field.Index();
				// An out-of-range PIC index yields "" instead of reading PicNumbers.
				if (index < 0 || index >= this.PicNumbers.Size())	return "";
				return this.PicNumbers.Get(index);
			}
		}
		else if (field.Is("ReturnFreightPrices")) {
			if (!field.IsGet()) {
				this.ReturnFreightPrices = field.AsBool();
			}
			else {
				return "" + this.ReturnFreightPrices;
			}
		}
		else if (field.Is("FRSPaymentType")) {
			if (!field.IsGet()) {
				this.FrsPaymentType = field.AsInt();
			}
			else {
				return "" + this.FrsPaymentType;
			}
		}
		else if (field.Is("FRSPaymentDescription")) {
			if (!field.IsGet()) {
				this.FrsPaymentDescription.SetText(field.AsString());
			}
			else {
				return this.FrsPaymentDescription.GetText();
			}
		}
		else if (field.Is("FRSPaymentAccountNumber")) {
			if (!field.IsGet()) {
				this.FrsPaymentAccountNumber.SetText(field.AsString());
			}
			else {
				return this.FrsPaymentAccountNumber.GetText();
			}
		}
		else if (field.Is("FRSPaymentPostalCode")) {
			if (!field.IsGet()) {
				this.FrsPaymentPostalCode.SetText(field.AsString());
			}
			else {
				return this.FrsPaymentPostalCode.GetText();
			}
		}
		else if (field.Is("FRSPaymentCountryCode")) {
			if (!field.IsGet()) {
				this.FrsPaymentCountryCode.SetText(field.AsString());
			}
			else {
				return this.FrsPaymentCountryCode.GetText();
			}
		}
		else if (field.Is("FRSCommodityCount")) {
			
			if (!field.IsGet()) {
				count = field.AsInt();
				// Zero or less clears the list; a smaller count truncates; a larger count appends
				// blank CommodityItem entries. With 3 items, setting 1 keeps the first item and
				// setting 5 adds two new items.
				if (count <= 0)
					this.Commodities.Clear();
				else if (count < this.Commodities.Size())
					this.Commodities.Truncate(count);
				else
					while (count > this.Commodities.Size())
						this.Commodities.Add(new CommodityItem());
			}
			else {
				return "" + this.Commodities.Size();
			}
		}
		else if (field.Is("FRSCommodityFreightClass")) {
			
			index = field.Index();
			// Commodity properties with an out-of-range index return "" for both get and set, so a
			// set is silently ignored.
			if (index >= 0 && index < this.Commodities.Size())
				commodity = (CommodityItem)this.Commodities.Get(index);
			else
				return "";
			if (!field.IsGet()) {
				commodity.SetCommodityCode(field.AsString());
			}
			else {
				return commodity.GetCommodityCode();
			}
		}
		else if (field.Is("FRSCommodityFreightNMFC")) {
			
			index = field.Index();
			if (index >= 0 && index < this.Commodities.Size())
				commodity = (CommodityItem)this.Commodities.Get(index);
			else
				return "";
			if (!field.IsGet()) {
				commodity.SetCommodityName(field.AsString());
			}
			else {
				return commodity.GetCommodityName();
			}
		}
		else if (field.Is("FRSCommodityFreightNMFCSub")) {
			
			index = field.Index();
			if (index >= 0 && index < this.Commodities.Size())
				commodity = (CommodityItem)this.Commodities.Get(index);
			else
				return "";
			if (!field.IsGet()) {
				commodity.SetSupplementalCode(field.AsString());
			}
			else {
				return commodity.GetSupplementalCode();
			}
		}
		else if (field.Is("RequestDeliveryConfirmation")) {
			if (!field.IsGet()) {
				this.RequestDeliveryConfirmation = field.AsBool();
			}
			else {
				return this.RequestDeliveryConfirmation ? "True" : "False";
			}
		}
		else {
			return base.Resolve(field);
		}
		return "";
	}
}
}
