/*
 * Builds, sends and stores the results of international and customs-form postage label requests,
 * keeping the customs, return-address and recipient settings that the base label request does not
 * hold. Callers set values through the setters or through ProcessRequest by property name. They
 * then call RequestPostage or one of the CN22/CP72 builders, which read the record at Errors.Z(0)
 * plus base sender and recipient data, assemble XML with XmlRequestWriter, and either send it or
 * save it to a file. OnCompleted then pulls postage, tracking values and base64 label or form
 * images out of RequestXml and saves them under names derived from the record or the customs file
 * settings. ResetState restores the defaults and is run by the constructor.
 */
namespace MimeCore {
    using System;
    /// <summary>
    /// Provides a communication layer with the Endicia tool.
    /// </summary>
    internal sealed class PostageLabelRequest : LabelRequest {
        /// <summary>
        /// the type of the contents within the package.
        /// </summary>
        private int contentsType;
        /// <summary>
        /// Index turned into text by GetDeliveryTypeName, where 0 is Airmail and 1 is Surface. It
        /// is sent only by the CP72 request as DeliveryType, and GetSizeName stores it without a
        /// range check.
        /// </summary>
        private int deliveryType;
        /// <summary>
        /// Layout index from 0 to 3, kept in range by GetPackageTypeName and named by
        /// GetImageLayoutName for the ImageLayout element of the international requests.
        /// </summary>
        private int imageLayout;
        /// <summary>
        /// What to do if a package cannot be delivered.
        /// </summary>
        private int nonDeliveryOption;
        /// <summary>
        /// The USPS international service type used in label creation.
        /// </summary>
        private int internationalServiceType;
        /// <summary>
        /// The type of customs form to produce with the label.
        /// </summary>
        private int customsFormType;
        /// <summary>
        /// Whether the sender's address should be standardized.
        /// </summary>
        private bool standardizeAddress;
        /// <summary>
        /// Whether to use insurance.  Defaults to true.
        /// </summary>
        private bool useInsurance;
        /// <summary>
        /// The customs items in the package.
        /// </summary>
        private ObjectList customsItems = new ObjectList();
        /// <summary>
        /// First line of the sender's return address used with CN22 and CP72.
        /// </summary>
        private TextBuffer altReturnAddress1 = new TextBuffer();
        /// <summary>
        /// Second line of the sender's return address used with CN22 and CP72.
        /// </summary>
        private TextBuffer altReturnAddress2 = new TextBuffer();
        /// <summary>
        /// Third line of the sender's return address used with CN22 and CP72.
        /// </summary>
        private TextBuffer altReturnAddress3 = new TextBuffer();
        /// <summary>
        /// Fourth line of the sender's return address used with CN22 and CP72.
        /// </summary>
        private TextBuffer altReturnAddress4 = new TextBuffer();
        /// <summary>
        /// Fifth line of the sender's return address used with CN22 and CP72.
        /// </summary>
        private TextBuffer altReturnAddress5 = new TextBuffer();
        /// <summary>
        /// Sixth line of the sender's return address used with CN22 and CP72.
        /// </summary>
        private TextBuffer altReturnAddress6 = new TextBuffer();
        /// <summary>
        /// Country of the sender's return address used with CN22 and CP72.
        /// </summary>
        private TextBuffer altReturnCountry = new TextBuffer();
        /// <summary>
        /// Sent as CertificateNumber by the CP72 request, the web customs block, the file request's
        /// customs data and the non-First-Class international requests.
        /// </summary>
        private TextBuffer certificateNumber = new TextBuffer();
        /// <summary>
        /// Additional comments on the package.
        /// </summary>
        private TextBuffer comments = new TextBuffer();
        /// <summary>
        /// Package-level country of origin, sent only by the CN22 request; each customs item
        /// carries its own country as well.
        /// </summary>
        private TextBuffer countryOfOrigin = new TextBuffer();
        /// <summary>
        /// Path under which OnCompleted saves returned customs form images; while it is empty, no
        /// form image is saved.
        /// </summary>
        private TextBuffer customsFormFile = new TextBuffer();
        /// <summary>
        /// Filled by OnCompleted from the CN22V2 or CP72V3 instructions image in the response,
        /// decoded, then saved to instructionsFile and exposed as bytes by HasFlagMy.
        /// </summary>
        private TextBuffer instructionsImage = new TextBuffer();
        /// <summary>
        /// Destination path used by OnCompleted for the decoded instructions image.
        /// </summary>
        private TextBuffer instructionsFile = new TextBuffer();
        /// <summary>
        /// When non-empty, the web customs block and the file request add a CustomsSigner element
        /// together with CustomsCertify set to TRUE.
        /// </summary>
        private TextBuffer customsSigner = new TextBuffer();
        /// <summary>
        /// Sent as EMCAAccount by BuildInternationalRequest, read through GetServiceText.
        /// </summary>
        private TextBuffer emcaAccount = new TextBuffer();
        /// <summary>
        /// Sent as EMCAPassword by BuildInternationalRequest.
        /// </summary>
        private TextBuffer emcaPassword = new TextBuffer();
        /// <summary>
        /// Set through SetComment or the HoldForManifest property and sent as HoldForManifest in
        /// the international requests.
        /// </summary>
        private TextBuffer holdForManifest = new TextBuffer();
        /// <summary>
        /// Package-level tariff number, sent only by the CN22 request; item-level tariff codes come
        /// from each CommodityItem.
        /// </summary>
        private TextBuffer hsTariffNumber = new TextBuffer();
        /// <summary>
        /// Insured, invoice and license numbers are sent by the CP72 request, the web customs block
        /// and the non-First-Class international requests.
        /// </summary>
        private TextBuffer insuredNumber = new TextBuffer();
        private TextBuffer invoiceNumber = new TextBuffer();
        private TextBuffer licenseNumber = new TextBuffer();
        /// <summary>
        /// Label text for the "other" contents choice, sent by CP72 every time and by
        /// BuildInternationalRequest only when the contents type is 4.
        /// </summary>
        private TextBuffer contentTypeOther = new TextBuffer();
        /// <summary>
        /// Read only by RequestLabel for its POZipCode element; the international requests take
        /// POZipCode from base.HasFlagMo instead.
        /// </summary>
        private TextBuffer poZipCode = new TextBuffer();
        /// <summary>
        /// Third line of the recipient's address used with CN22 and CP72.
        /// </summary>
        private TextBuffer recipientAddress3 = new TextBuffer();
        /// <summary>
        /// Fourth line of the recipient's address used with CN22 and CP72.
        /// </summary>
        private TextBuffer recipientAddress4 = new TextBuffer();
        /// <summary>
        /// Fifth line of the recipient's address used with CN22 and CP72.
        /// </summary>
        private TextBuffer recipientAddress5 = new TextBuffer();
        /// <summary>
        /// Sixth line of the recipient's address used with CN22 and CP72.
        /// </summary>
        private TextBuffer recipientAddress6 = new TextBuffer();
        /// <summary>
        /// APO/FPO zip code of the recipient.
        /// </summary>
        private TextBuffer apoFpoZip = new TextBuffer();
        /// <summary>
        /// Sent as ToReference by the CP72 request and as ToCustomsReference by the non-First-Class
        /// international requests.
        /// </summary>
        private TextBuffer toReference = new TextBuffer();
        /// <summary>
        /// SDR value of a package.  Used by some customs forms.
        /// </summary>
        private TextBuffer sdrInsuredValue = new TextBuffer();
        /// <summary>
        /// Sent as FromCustomsReference by CP72 and by the international requests other than type
        /// 83.
        /// </summary>
        private TextBuffer fromCustomsReference = new TextBuffer();
        /// <summary>
        /// Sent as EELPFC or EelPfc by every request builder in this class.
        /// </summary>
        private TextBuffer eelPfc = new TextBuffer();
        /// <summary>
        /// ResetState sets every field to its default through the same range-checked setters
        /// callers use; an EngineException raised there during construction is discarded, so the
        /// object is still created.
        /// </summary>
        public PostageLabelRequest(object owner, object context) : base(owner, context) {
            try {
                this.ResetState();
            } catch (EngineException) {
            }
        }
        /// <summary>
        /// Returns a list of customs declarations inside a package.  Used for all customs forms.
        /// </summary>
        public ObjectList GetSettings() {
            // Returns the list object itself, so callers add CommodityItem entries to it directly.
            // Each loop over it casts the entries to CommodityItem, and ResetState clears this
            // same list.
            return this.customsItems;
        }
        /// <summary>
        /// Returns the first line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public string GetCertify() {
            // Returns the first alternate return line. The builders' ((PostageApiClient)
            // this).GetCertify() is a different member with a boolean result, which picks the
            // Certify request names.
            return altReturnAddress1.q();
        }
        /// <summary>
        /// Returns the second line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public string GetResponseText() {
            return this.altReturnAddress2.q();
        }
        /// <summary>
        /// Returns the third line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public string GetRequestText() {
            return this.altReturnAddress3.q();
        }
        /// <summary>
        /// Returns the fourth line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public string GetPostageProvider() {
            return this.altReturnAddress4.q();
        }
        /// <summary>
        /// Returns the fifth line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public string GetFlags() {
            return this.altReturnAddress5.q();
        }
        /// <summary>
        /// Returns the sixth line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public string HasFlagAud() {
            // With the other alternate-line getters, this answers ProcessRequest reads and fills
            // the AltReturnAddress elements in BuildInternationalRequest when the non-delivery
            // option is 1.
            return this.altReturnAddress6.q();
        }
        /// <summary>
        /// Returns the country of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public string HasFlagCnc() {
            return this.altReturnCountry.q();
        }
        /// <summary>
        /// Returns the Endicia customs barcode number.
        /// </summary>
        public string HasFlagBnd() {
            // Reads from the last response XML rather than from a field, so the result depends on
            // which request completed last; the other GetXmlText getters here behave the same way.
            return this.GetXmlText("", "/CustomsBarcodeNumber");
        }
        public string HasFlagBne() {
            // Certificate number as stored by SetImageParameters.
            return this.certificateNumber.q();
        }
        /// <summary>
        /// Returns additional comments regarding the contents of a package.
        /// </summary>
        public string HasFlagBms() {
            return this.comments.q();
        }
        /// <summary>
        /// Returns the type of contents within a package.  Used for the customs forms.
        /// </summary>
        public int HasFlagMo() {
            // The 0 to 5 index kept by SetContentsType. The builders turn it into text with
            // GetContentsTypeName, and the value 4 is what makes BuildInternationalRequest add
            // ContentTypeOther.
            return contentsType;
        }
        public string HasFlagMu() {
            return this.countryOfOrigin.q();
        }
        public string HasFlagMr() {
            return this.customsFormFile.q();
        }
        public byte[] HasFlagMy() {
            // Returns the instructions image as bytes; it holds data only once OnCompleted has
            // filled it from a customs form response, and ResetState clears it.
            return this.instructionsImage.GetBytes();
        }
        public string HasFlagMq() {
            return this.instructionsFile.q();
        }
        public int HasFlagMv() {
            // Returns the raw delivery type. Because GetSizeName accepts any integer,
            // GetDeliveryTypeName yields an empty string for values other than 0 and 1.
            return deliveryType;
        }
        public string GetServiceText() {
            // Returns the stored EMCA account text.
            return this.emcaAccount.q();
        }
        public string GetEmcaPassword() {
            return this.emcaPassword.q();
        }
        public string GetHoldForManifest() {
            return this.holdForManifest.q();
        }
        public string GetHsTariffNumber() {
            return this.hsTariffNumber.q();
        }
        public int GetImageLayout() {
            return imageLayout;
        }
        /// <summary>
        /// Returns the amount of insured dollars that are covered by an additional fee.
        /// </summary>
        public string GetParcelIndemnityCoverage() {
            // Read from the response of the last completed request, not from caller input.
            return this.GetXmlText("", "/ParcelIndemnityCoverage");
        }
        /// <summary>
        /// Returns the insurance number.  Used with the CN22 and CP72 customs forms.
        /// </summary>
        public string GetInsuredNumber() {
            return this.insuredNumber.q();
        }
        /// <summary>
        /// Returns the invoice number.  Used with the CP72 customs form.
        /// </summary>
        public string GetInvoiceNumber() {
            return this.invoiceNumber.q();
        }
        /// <summary>
        /// Returns the license number.  Used with the CP72 customs form.
        /// </summary>
        public string GetLicenseNumber() {
            return licenseNumber.q();
        }
        /// <summary>
        /// Returns the value that determines what to do if a package cannot be delivered.
        /// </summary>
        public int GetNonDeliveryOption() {
            return nonDeliveryOption;
        }
        public string GetNotes() {
            return this.GetXmlText("", "/Notes");
        }
        /// <summary>
        /// Returns observations from the transaction.
        /// </summary>
        public string GetObservations() {
            return this.GetXmlText("", "/Observations");
        }
        /// <summary>
        /// Returns a label for the "other" checkbox.
        /// </summary>
        public string GetContentTypeOther() {
            return this.contentTypeOther.q();
        }
        /// <summary>
        /// Returns the prohibitions for the label request.
        /// </summary>
        public string GetProhibitions() {
            return this.GetXmlText("", "/Prohibitions");
        }
        public string GetToReference() {
            return this.toReference.q();
        }
        /// <summary>
        /// Returns any regulations for the label request.
        /// </summary>
        public string GetRegulations() {
            return this.GetXmlText("", "/Regulations");
        }
        public string GetCustomsForms() {
            return this.GetXmlText("", "/CustomsForms");
        }
        /// <summary>
        /// Returns any restrictions for the label request.
        /// </summary>
        public string GetRestrictions() {
            return this.GetXmlText("", "/Restrictions");
        }
        /// <summary>
        /// Returns the SDR value.
        /// </summary>
        public string GetSdrValue() {
            // SDRValue from the response, separate from sdrInsuredValue, which the caller sets and
            // which only the CP72 request sends.
            return this.GetXmlText("", "/SDRValue");
        }
        public string GetSdrInsuredValue() {
            return this.sdrInsuredValue.q();
        }
        /// <summary>
        /// Returns the customs reference.
        /// </summary>
        public string GetFromCustomsReference() {
            return this.fromCustomsReference.q();
        }
        public int GetInternationalServiceType() {
            // Holds 78, 82, 83 or 84 once set through SetInternationalServiceType; ResetState
            // starts it at 82.
            return internationalServiceType;
        }
        /// <summary>
        /// Returns the total value of the package.
        /// </summary>
        public string GetTotalValue() {
            return this.GetXmlText("", "/TotalValue");
        }
        public string GetEelPfc() {
            return this.eelPfc.q();
        }
        /// <summary>
        /// Returns the form type for the customs forms.
        /// </summary>
        public int GetCustomsFormType() {
            // Returns 1 or 2, which RequestLabel maps to the IntegratedFormType values Form2976
            // and Form2976A.
            return customsFormType;
        }
        /// <summary>
        /// Sets the first line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public void SetAltReturnAddress1(string value) {
            altReturnAddress1.SetText(value);
        }
        /// <summary>
        /// Sets the second line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public void SetAltReturnAddress2(string value) {
            this.altReturnAddress2.SetText(value);
        }
        /// <summary>
        /// Sets the third line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public void SetAltReturnAddress3(string value) {
            this.altReturnAddress3.SetText(value);
        }
        /// <summary>
        /// Sets the fourth line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public void SetAltReturnAddress4(string value) {
            this.altReturnAddress4.SetText(value);
        }
        /// <summary>
        /// Sets the fifth line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public void GetCountryName(string value) {
            // Stores the fifth alternate return line; ProcessRequest routes AltReturnAddress5
            // writes here and ResetState calls it with an empty string.
            this.altReturnAddress5.SetText(value);
        }
        /// <summary>
        /// Sets the sixth line of a sender's return address.  Used for CN22 and CP72 customs forms.
        /// </summary>
        public void ThrowOnErrorAt(string value) {
            // Stores the sixth alternate return line; ProcessRequest routes AltReturnAddress6
            // writes here.
            this.altReturnAddress6.SetText(value);
        }
        /// <summary>
        /// Sets the country of the sender's return address.
        /// </summary>
        public void GetXmlValue(string value) {
            // Stores the alternate return country; ProcessRequest routes AltReturnCountry writes
            // here.
            this.altReturnCountry.SetText(value);
        }
        public void SetImageParameters(string value) {
            // Stores the certificate number; ResetState calls it with an empty string.
            this.certificateNumber.SetText(value);
        }
        /// <summary>
        /// Sets additional comments regarding the contents of a package.
        /// </summary>
        public void SetComments(string value) {
            this.comments.SetText(value);
        }
        /// <summary>
        /// Sets the type of contents involved in a parcel.
        /// </summary>
        public void SetContentsType(int value) {
            // Accepts 0 through 5 only. The conditional is false for negatives and for 6 or more,
            // so SetContentsType(5) succeeds, while SetContentsType(6) throws and leaves the
            // stored value unchanged. The six accepted values match the cases of
            // GetContentsTypeName.
            if (!(value < 0 ? false : value < 6)) {
                throw new EngineException(528, "Invalid value for contents type.");
            }
            contentsType = value;
        }
        public void GetWeightPounds(string value) {
            // Stores the package-level country of origin.
            this.countryOfOrigin.SetText(value);
        }
        public void GetTotalOunces(string value) {
            // Sets the path where OnCompleted saves returned customs form images.
            this.customsFormFile.SetText(value);
        }
        public void GetWeightOunces(string value) {
            // Sets the path where OnCompleted saves the instructions image.
            this.instructionsFile.SetText(value);
        }
        public void GetSizeName(int value) {
            // Stores the delivery type with no range check.
            deliveryType = value;
        }
        public void SetComment(string value) {
            // Stores the hold-for-manifest text.
            this.holdForManifest.SetText(value);
        }
        public void SetHsTariffNumber(string value) {
            this.hsTariffNumber.SetText(value);
        }
        public void GetPackageTypeName(int value) {
            // Image layout must be 0 to 3, the four cases GetImageLayoutName names; for example, 4
            // throws and keeps the old layout.
            if (!(value < 0 ? false : value < 4)) {
                throw new EngineException(528, "Invalid Image Layout.");
            }
            imageLayout = value;
        }
        /// <summary>
        /// Sets the insurance number.
        /// </summary>
        public void SetInsuredNumber(string value) {
            this.insuredNumber.SetText(value);
        }
        /// <summary>
        /// Sets the invoice number.
        /// </summary>
        public void SetInvoiceNumber(string value) {
            this.invoiceNumber.SetText(value);
        }
        /// <summary>
        /// Sets the license number.
        /// </summary>
        public void SetLicenseNumber(string value) {
            licenseNumber.SetText(value);
        }
        /// <summary>
        /// Sets what to do with the package if it cannot be delivered.
        /// </summary>
        public void GetLabelSizeName(int value) {
            // Non-delivery option must be 0, 1 or 2, matching Return, Redirect and Abandon in
            // GetNonDeliveryOptionName. The value 1 is what makes BuildInternationalRequest add
            // the alternate return address lines.
            if (!(value < 0 ? false : value < 3)) {
                throw new EngineException(528, "Invalid Non Delivery Option.");
            }
            nonDeliveryOption = value;
        }
        /// <summary>
        /// Sets the label for the "other" checkbox.
        /// </summary>
        public void SetContentTypeOther(string value) {
            this.contentTypeOther.SetText(value);
        }
        public void SetToReference(string value) {
            this.toReference.SetText(value);
        }
        public void SetSdrInsuredValue(string value) {
            this.sdrInsuredValue.SetText(value);
        }
        public void SetFromCustomsReference(string value) {
            this.fromCustomsReference.SetText(value);
        }
        public void SetInternationalServiceType(int value) {
            // Only 78, 82, 83 and 84 pass. RequestPostage routes 82, 83 and 84 to their own
            // requests on the non-1 provider path, while 78 gets a mail class only in
            // WriteDazzleRequest.
            switch (value) {
            case 78:
            case 82:
            case 83:
            case 84: {
                break;
            }
            default: {
                throw new EngineException(528, "USPS international service type is invalid.");
            }
            }
            internationalServiceType = value;
        }
        /// <summary>
        /// Sets the customs form type.
        /// </summary>
        public void SetCustomsFormType(int value) {
            // Only 1 or 2 pass; ResetState sets 1.
            if (!(value == 1 ? true : value == 2)) {
                throw new EngineException(528, "USPS Endicia customs form type is invalid.");
            }
            customsFormType = value;
        }
        /// <summary>
        /// Assembles and sends a CN22 customs form request. It throws before building anything when
        /// PostageProvider is 1. It needs the record at Errors.Z(0) for the gross weight, and picks
        /// the Certify request and API names when the PostageApiClient certify flag is true.
        /// </summary>
        public void BuildCn22Request() {
            XmlRequestWriter writer;
            string requestName, apiName;
            ExportRecord record;
            if (PostageProvider == 1) {
                throw new EngineException(528, "Endicia does not support this functionality.");
            }
            writer = new XmlRequestWriter();
            apiName = "";
            record = (ExportRecord) Errors.Z(0);
            if (((PostageApiClient) this).GetCertify()) {
                requestName = "CustomsCN22V2CertifyRequest";
                apiName = "CustomsCN22V2Certify";
            } else {
                requestName = "CustomsCN22V2Request";
                apiName = "CustomsCN22V2";
            }
            // The root element and its USERID and PASSWORD attributes are emitted as raw text from
            // Settings, and writer.xI closes the same requestName at the end, so the opening and
            // closing names must stay in step.
            writer.n("<");
            writer.n(requestName);
            writer.n(" USERID=\"");
            writer.n(Settings.FC());
            writer.n("\" PASSWORD=\"");
            writer.n(Settings.FF());
            writer.n("\">\n");
            writer.K("Option", base.Description.q(), true);
            writer.K("FromFirstName", FromName.FL(), true);
            writer.K("FromLastName", FromName.FF(), true);
            writer.K("FromFirm", FromName.FG(), true);
            writer.K("FromAddress1", base.FromAddress.LZ(), true);
            writer.K("FromAddress2", base.FromAddress.Lw(), true);
            writer.K("FromUrbanization", base.SenderUrbanization.q(), true);
            writer.K("FromCity", base.FromAddress.FM(), true);
            writer.K("FromState", base.FromAddress.FL(), true);
            writer.K("FromZip5", base.FromAddress.Fx(), true);
            writer.K("FromZip4", base.FromAddress.FC(), true);
            writer.K("FromPhone", FromName.FC(), true);
            writer.K("ToFirstName", Recipient.FL(), true);
            writer.K("ToLastName", Recipient.FF(), true);
            writer.K("ToFirm", Recipient.FG(), true);
            writer.K("ToAddress3", base.ToAddress.Lw(), true);
            writer.K("ToAddress4", base.ToAddress.LZ(), true);
            writer.K("ToAddress5", this.recipientAddress3.q(), true);
            writer.K("ToAddress6", recipientAddress4.q(), true);
            writer.K("ToCountry", ((PostageApiClient) this).GetCountryName(base.ToAddress.FE()), true);
            writer.Ev("ToAPOFPOZip5", this.apoFpoZip.q());
            writer.K("ToPhone", Recipient.FC(), true);
            writer.K("ToFax", Recipient.FE(), true);
            writer.K("ToEmail", Recipient.FM(), true);
            // Items are written with required set to false, so tariff code and country of origin
            // are passed to K with false here, unlike in the CP72 and international requests.
            this.WriteItemDetails(writer, false);
            // Gross pounds and ounces both come from the same record weight value, split through
            // GetWeightPounds and GetWeightOunces.
            writer.T("GrossPounds", ((PostageApiClient) this).GetWeightPounds(record.DefaultFormat()), true);
            writer.T("GrossOunces", base.GetWeightOunces(record.DefaultFormat()), true);
            writer.K("ImageType", this.GetImageTypeName(base.HasFlagBne()), true);
            writer.K("ContentType", this.GetContentsTypeName(this.HasFlagMo()), true);
            writer.K("HSTariffNumber", this.hsTariffNumber.q(), true);
            writer.K("CountryOfOrigin", this.countryOfOrigin.q(), true);
            writer.K("CustomerRefNo", Note.q(), true);
            writer.K("EELPFC", this.eelPfc.q(), true);
            writer.xI(requestName);
            // OnCompleted later looks for the CN22V2 form and instructions images in the response
            // under these names.
            this.SendXmlRequest(writer.q(), apiName);
        }
        /// <summary>
        /// Follows the same steps as BuildCn22Request with the CP72 names. It also adds sender and
        /// recipient customs references, postal code and city, the non-delivery option, every
        /// alternate return line, insured and postage values, the delivery type and the other
        /// customs numbers.
        /// </summary>
        public void BuildCp72Request() {
            XmlRequestWriter writer;
            string requestName, apiName;
            ExportRecord record;
            if (PostageProvider == 1) {
                throw new EngineException(528, "Endicia does not support this functionality.");
            }
            writer = new XmlRequestWriter();
            apiName = "";
            record = (ExportRecord) Errors.Z(0);
            if (((PostageApiClient) this).GetCertify()) {
                requestName = "CustomsCP72V3CertifyRequest";
                apiName = "CustomsCP72V3Certify";
            } else {
                requestName = "CustomsCP72V3Request";
                apiName = "CustomsCP72V3";
            }
            writer.n("<");
            writer.n(requestName);
            writer.n(" USERID=\"");
            writer.n(Settings.FC());
            writer.n("\" PASSWORD=\"");
            writer.n(Settings.FF());
            writer.n("\">\n");
            writer.K("Option", base.Description.q(), true);
            writer.K("FromFirstName", FromName.FL(), true);
            writer.K("FromLastName", FromName.FF(), true);
            writer.K("FromFirm", FromName.FG(), true);
            writer.K("FromAddress1", base.FromAddress.LZ(), true);
            writer.K("FromAddress2", base.FromAddress.Lw(), true);
            writer.K("FromUrbanization", base.SenderUrbanization.q(), true);
            writer.K("FromCity", base.FromAddress.FM(), true);
            writer.K("FromState", base.FromAddress.FL(), true);
            writer.K("FromZip5", base.FromAddress.Fx(), true);
            writer.K("FromZip4", base.FromAddress.FC(), true);
            writer.K("FromPhone", FromName.FC(), true);
            writer.K("FromCustomsReference", this.fromCustomsReference.q(), true);
            writer.K("ToFirstName", Recipient.FL(), true);
            writer.K("ToLastName", Recipient.FF(), true);
            writer.K("ToFirm", Recipient.FG(), true);
            writer.K("ToAddress3", base.ToAddress.Lw(), true);
            writer.K("ToAddress4", base.ToAddress.LZ(), true);
            writer.K("ToAddress5", this.recipientAddress3.q(), true);
            writer.K("ToPostalCode", base.ToAddress.FF(), true);
            writer.K("ToCity", base.ToAddress.FM(), true);
            writer.K("ToCountry", ((PostageApiClient) this).GetCountryName(base.ToAddress.FE()), true);
            writer.K("ToAPOFPOZip5", this.apoFpoZip.q(), true);
            writer.K("ToPhone", Recipient.FC(), true);
            writer.K("ToFax", Recipient.FE(), true);
            writer.K("ToEmail", Recipient.FM(), true);
            writer.K("ToReference", this.toReference.q(), true);
            // The stored option index goes out as text through GetNonDeliveryOptionName; the
            // alternate return lines that follow are written here whatever the option is.
            writer.K("NonDeliveryOption", this.GetNonDeliveryOptionName(this.GetNonDeliveryOption()), true);
            writer.K("AltReturnAddress1", altReturnAddress1.q(), true);
            writer.K("AltReturnAddress2", this.altReturnAddress2.q(), true);
            writer.K("AltReturnAddress3", this.altReturnAddress3.q(), true);
            writer.K("AltReturnAddress4", this.altReturnAddress4.q(), true);
            writer.K("AltReturnAddress5", this.altReturnAddress5.q(), true);
            writer.K("AltReturnAddress6", this.altReturnAddress6.q(), true);
            writer.K("AltReturnCountry", this.altReturnCountry.q(), true);
            // Items are written with required true, so tariff code and country are passed to K
            // with true.
            this.WriteItemDetails(writer, true);
            writer.K("InsuredNumber", this.insuredNumber.q(), true);
            // The record's Destination value is the insured amount. RequestLabel sends the same
            // value as InsuredValue and BuildInternationalRequest as InsuredAmount.
            writer.K("InsuredAmount", record.Destination(), true);
            writer.K("SDRInsuredValue", this.sdrInsuredValue.q(), true);
            writer.K("Postage", record.Comment(), true);
            writer.T("GrossPounds", ((PostageApiClient) this).GetWeightPounds(record.DefaultFormat()), true);
            writer.T("GrossOunces", base.GetWeightOunces(record.DefaultFormat()), true);
            // The delivery type goes out as Airmail, Surface or an empty string, depending on the
            // stored index.
            writer.K("DeliveryType", this.GetDeliveryTypeName(this.HasFlagMv()), true);
            writer.K("ContentType", this.GetContentsTypeName(this.HasFlagMo()), true);
            writer.K("ContentTypeOther", this.contentTypeOther.q(), true);
            writer.K("Comments", this.comments.q(), true);
            writer.K("LicenseNumber", licenseNumber.q(), true);
            writer.K("CertificateNumber", this.certificateNumber.q(), true);
            writer.K("InvoiceNumber", this.invoiceNumber.q(), true);
            writer.K("ImageType", this.GetImageTypeName(base.HasFlagBne()), true);
            writer.K("CustomerRefNo", Note.q(), true);
            writer.K("EELPFC", this.eelPfc.q(), true);
            writer.xI(requestName);
            this.SendXmlRequest(writer.q(), apiName);
        }
        /// <summary>
        /// Connects to the Endicia service.
        /// </summary>
        public void RequestPostage() {
            ExportRecord record;
            // When PostageProvider is 1, the service type does not decide the route. If the E test
            // of the Settings.Fx value against "http" with 4 returns 0, the web label request runs
            // for record 0. Otherwise, a positive Lv result on that value writes a local request
            // file with form type 0, and anything else throws error 152.
            if (PostageProvider == 1) {
                if (this.E(Settings.Fx(), "http", 4) == 0) {
                    this.RequestLabel(0);
                } else if (((LicenseChecker) this).Lv(Settings.Fx()) > 0) {
                    this.WriteDazzleRequest(0, 0);
                } else {
                    throw new EngineException(152, "Invalid server.");
                }
                return;
            }
            // On the other providers, the stored service type picks the request: 82, 83 and 84
            // each build their own, and any other value, including 78, throws.
            switch (internationalServiceType) {
            case 82: {
                this.RequestExpressLabel();
                break;
            }
            case 83: {
                this.RequestFirstClassLabel();
                break;
            }
            case 84: {
                this.RequestPriorityLabel();
                break;
            }
            default: {
                throw new EngineException(528, "USPS international service type is invalid.");
            }
            }
            // After the service request, the Postage value from the response is stored on the
            // record through FZ.
            record = (ExportRecord) Errors.Z(0);
            record.FZ(this.GetXmlText("", "/Postage"));
        }
        /// <summary>
        /// Maps a USPS service type to the corresponding Endicia mail class
        /// </summary>
        private string GetMailClass(int serviceType) {
            // Used only for international web labels; an unknown type gives an empty MailClass.
            switch (serviceType) {
            case 82: {
                return "ExpressMailInternational";
            }
            case 84: {
                return "PriorityMailInternational";
            }
            case 83: {
                return "FirstClassMailInternational";
            }
            default: {
                return "";
            }
            }
        }
        /// <summary>
        /// Requests a label image and other shipping information from Endicia.
        /// </summary>
        private void RequestLabel(int index) {
            // Builds a LabelRequest document for the record at index and sends it as form field
            // labelRequestXML. It then saves each returned label page and copies tracking,
            // postage, transaction, postmark and balance values back onto the record and base
            // fields. RequestPostage calls it with index 0.
            XmlRequestWriter writer = new XmlRequestWriter();
            writer.xd(EscapeXml);
            ExportRecord record = (ExportRecord) Errors.Z(index);
            writer.A("<LabelRequest Test=\"");
            // The Test attribute is YES when the certify flag is true and NO otherwise.
            writer.n(((PostageApiClient) this).GetCertify() ? "YES" : "NO");
            TextBuffer weight;
            int page;
            TextBuffer pagePath;
            TextBuffer image;
            TextBuffer baseName;
            TextBuffer extension;
            TextBuffer fileName;
            int dot;
            // A non-empty APO/FPO zip switches the request to Domestic. That means LabelType here,
            // a weight-based MailClass, and the APO zip sent as ToPostalCode with no
            // ToCountryCode.
            if (this.apoFpoZip.Length() > 0) {
                writer.n("\" LabelType=\"Domestic\" LabelSubtype=\"Integrated\" LabelSize=\"");
            } else {
                writer.n("\" LabelType=\"International\" LabelSubtype=\"Integrated\" LabelSize=\"");
            }
            writer.n(base.GetLabelSizeName(LabelSize));
            writer.n("\" ImageFormat=\"");
            writer.n(this.GetImageTypeName(ImageType));
            // An ImageResolution of 0 leaves the attribute out; ResetState sets it to 0.
            if (ImageResolution > 0) {
                writer.n("\" ImageResolution=\"");
                writer.n(this.GetResolutionName(ImageResolution));
            }
            writer.n("\" ImageRotation=\"");
            writer.n(this.GetRotationName(ImageRotation));
            writer.n("\">\r\n");
            writer.Ev("RequesterID", RequesterId.q());
            writer.Ev("AccountID", Settings.FL());
            writer.Ev("PassPhrase", Settings.FF());
            if (this.apoFpoZip.Length() > 0) {
                weight = new TextBuffer();
                weight.Append(record.DefaultFormat());
                // The record weight text is read with ToInt, and the same text goes out as
                // WeightOz. A value of 13 or more selects Priority, so "12" gives First and "13"
                // gives Priority.
                writer.Ev("MailClass", weight.ToInt() >= 13 ? "Priority" : "First");
            } else {
                writer.Ev("MailClass", this.GetMailClass(internationalServiceType));
            }
            this.AddDateAdvance(writer);
            writer.Ev("WeightOz", record.DefaultFormat());
            this.WriteMailpieceShape(writer, record);
            // MailpieceDimensions is emitted only when at least one of length, width or height is
            // non-zero; when all three are zero the block is omitted.
            if (record.LineCount() != 0 || record.Priority() != 0 || record.VersionNumber() != 0) {
                writer.n("<MailpieceDimensions>\r\n");
                writer.EH("Length", record.LineCount());
                writer.EH("Width", record.Priority());
                writer.EH("Height", record.VersionNumber());
                writer.n("</MailpieceDimensions>\r\n");
            }
            writer.Ev("Machinable", ExtraFlag ? "TRUE" : "FALSE");
            writer.Ev("SortType", this.GetPresortName(SortType));
            writer.Ev("EntryFacility", this.GetDestinationCodeName(EntryFacility));
            // Only for service 82: SignatureWaiver is TRUE when ItemCount is 4, the same value
            // that turns SignatureConfirmation OFF below.
            if (internationalServiceType == 82) {
                writer.Ev("SignatureWaiver", record.ItemCount() == 4 ? "TRUE" : "FALSE");
                writer.Ev("NoWeekendDelivery", ((PostageApiClient) this).HasFlagMu() ? "TRUE" : "FALSE");
                writer.Ev("SundayHolidayDelivery", ((PostageApiClient) this).HasFlagMo() ? "TRUE" : "FALSE");
            }
            // RetryCount is raised from 0 to 2 when Lv of the value sent as InsuredValue is
            // positive; a non-zero RetryCount is kept. GetProviderName of RetryCount then fills
            // the InsuredMail attribute.
            if (((LicenseChecker) this).Lv(record.Destination()) > 0 && RetryCount == 0) RetryCount = 2;
            writer.Ev("IncludePostage", IncludePostage ? "TRUE" : "FALSE");
            writer.Ev("Stealth", UseStealth ? "TRUE" : "FALSE");
            writer.n("<Services InsuredMail=\"");
            writer.n(this.GetProviderName(RetryCount));
            writer.n("\"");
            // SignatureConfirmation is left out when ItemCount is 0; a value of 4 gives OFF and
            // any other non-zero value gives ON.
            if (record.ItemCount() != 0) {
                writer.n(" SignatureConfirmation=\"");
                writer.n(record.ItemCount() == 4 ? "OFF" : "ON");
                writer.n("\"");
            }
            writer.n("/>\r\n");
            writer.Ev("InsuredValue", record.Destination());
            writer.Ev("TrackingNumber", record.ContactEmail());
            writer.Ev("BarcodeFormat", "");
            writer.Ev("CostCenter", "");
            // Value is the total of the customs item values, formatted by WriteTotalValue.
            this.WriteTotalValue(writer);
            writer.Ev("Description", record.ExportDate());
            // Form type 1 gives Form2976 and 2 gives Form2976A; SetCustomsFormType allows no other
            // values.
            if (customsFormType == 1) writer.Ev("IntegratedFormType", "Form2976"); else if (customsFormType == 2) writer.Ev("IntegratedFormType", "Form2976A");
            writer.Ev("ReferenceID", record.PortOfExit());
            writer.K("PartnerCustomerID", Note.q(), true);
            writer.K("PartnerTransactionID", base.Comment.q(), true);
            writer.Ev("BpodClientDunsNumber", "");
            writer.Ev("RubberStamp1", base.RubberStamp1.q());
            writer.Ev("RubberStamp2", base.RubberStamp2.q());
            writer.Ev("RubberStamp3", base.RubberStamp3.q());
            writer.K("POZipCode", this.poZipCode.q(), true);
            this.WriteCustomsInfo(writer);
            writer.Ev("FromName", FromName.FO());
            writer.Ev("FromCompany", FromName.FG());
            writer.Ev("ReturnAddress1", base.FromAddress.Lw());
            writer.Ev("ReturnAddress2", base.FromAddress.LZ());
            writer.Ev("FromCity", base.FromAddress.FM());
            writer.Ev("FromState", base.FromAddress.FL());
            writer.Ev("FromPostalCode", base.FromAddress.Fx());
            writer.Ev("FromZIP4", base.FromAddress.FC());
            writer.Ev("FromCountry", ((PostageApiClient) this).GetCountryName(base.FromAddress.FE()));
            writer.Ev("FromPhone", FromName.FC());
            writer.Ev("FromEMail", FromName.FM());
            writer.Ev("ToName", Recipient.FO());
            writer.Ev("ToCompany", Recipient.FG());
            writer.Ev("ToAddress1", base.ToAddress.Lw());
            writer.Ev("ToAddress2", base.ToAddress.LZ());
            writer.Ev("ToAddress3", this.recipientAddress3.q());
            writer.Ev("ToAddress4", recipientAddress4.q());
            writer.Ev("ToCity", base.ToAddress.FM());
            writer.Ev("ToState", base.ToAddress.FL());
            if (this.apoFpoZip.Length() > 0) {
                writer.Ev("ToPostalCode", this.apoFpoZip.q());
            } else {
                writer.Ev("ToPostalCode", base.ToAddress.Fx());
                writer.K("ToCountryCode", base.ToAddress.FE(), true);
            }
            writer.Ev("ToPhone", Recipient.FC());
            writer.Ev("ToEMail", Recipient.FM());
            writer.n("</LabelRequest>");
            // The code below reads RequestXml, so it depends on SendFormRequest having loaded the
            // response into it.
            this.SendFormRequest("labelRequestXML", writer.q(), "GetPostageLabelXML", false, "/Status", "/ErrorMessage");
            RequestXml.LT("/LabelRequestResponse/Label");
            // Each pass hands LT a bracketed page index, reads and decodes that page's data, saves
            // it, and then hands LT ".." before the next index. With Instructions "label.png",
            // page 2 is saved as "label.page2.png"; a name with no dot gives "label.page2" with no
            // extension.
            for (page = 1; page <= RequestXml.LH(); page++) {
                pagePath = new TextBuffer();
                image = new TextBuffer();
                baseName = new TextBuffer();
                extension = new TextBuffer();
                fileName = new TextBuffer();
                pagePath.SetText("[");
                pagePath.AppendNumber(page);
                pagePath.Append("]");
                RequestXml.LT(pagePath.q());
                image.SetText(RequestXml.Lb());
                image.DecodeIfBase64();
                baseName.SetText(record.Instructions());
                dot = baseName.LastIndexOf(".");
                if (dot != -1) {
                    extension.SetText(baseName.q().Substring(dot));
                    baseName.KeepFirst(dot);
                }
                fileName.SetText(baseName.q());
                fileName.Append(".page");
                fileName.AppendNumber(page);
                fileName.Append(extension.q());
                this.SaveFile(fileName.q(), image);
                RequestXml.LT("..");
            }
            // TrackingNumber is preferred and PIC is used only when no TrackingNumber node exists;
            // with neither node, xb is not called.
            if (RequestXml.LK("/LabelRequestResponse/TrackingNumber")) {
                record.xb(this.GetXmlText("/LabelRequestResponse", "/TrackingNumber"));
            } else if (RequestXml.LK("/LabelRequestResponse/PIC")) {
                record.xb(this.GetXmlText("/LabelRequestResponse", "/PIC"));
            }
            // The final postage, transaction ID, postmark date and balance from the response
            // overwrite the record and base fields.
            record.FZ(this.GetXmlText("/LabelRequestResponse", "/FinalPostage"));
            base.Comment.SetText(this.GetXmlText("/LabelRequestResponse", "/TransactionID"));
            base.ShipDate.SetText(this.GetXmlText("/LabelRequestResponse", "/PostmarkDate"));
            base.PostageBalance.SetText(this.GetXmlText("/LabelRequestResponse", "/PostageBalance"));
        }
        /// <summary>
        /// Writes the CustomsInfo block for the web label request. Restriction fields, the importer
        /// reference and the non-delivery option are sent empty, and the sender's reference reuses
        /// Note. Description, quantity, weight and value for each item are passed with true, and
        /// tariff code and country with false.
        /// </summary>
        private void WriteCustomsInfo(XmlRequestWriter writer) {
            writer.xb("CustomsInfo");
            writer.Ev("ContentsType", this.GetContentsTypeName(this.HasFlagMo()));
            writer.Ev("ContentsExplanation", this.comments.q());
            writer.Ev("RestrictionType", "");
            writer.Ev("RestrictionComments", "");
            writer.Ev("SendersCustomsReference", Note.q());
            writer.Ev("ImportersCustomsReference", "");
            writer.Ev("LicenseNumber", licenseNumber.q());
            writer.Ev("CertificateNumber", this.certificateNumber.q());
            writer.Ev("InvoiceNumber", this.invoiceNumber.q());
            writer.Ev("NonDeliveryOption", "");
            writer.Ev("InsuredNumber", this.insuredNumber.q());
            writer.Ev("EelPfc", this.eelPfc.q());
            int i;
            CommodityItem item;
            if (this.customsItems.H() > 0) {
                writer.n("<CustomsItems>\r\n");
                for (i = 0; i < this.customsItems.H(); i++) {
                    item = (CommodityItem) this.customsItems.Z(i);
                    writer.n("<CustomsItem>\r\n");
                    writer.K("Description", item.GetDescription(), true);
                    writer.T("Quantity", item.GetQuantity(), true);
                    writer.K("Weight", item.GetUnitWeight(), true);
                    writer.K("Value", item.GetCustomsDuty(), true);
                    writer.K("HSTariffNumber", item.GetHsTariffCode(), false);
                    writer.K("CountryOfOrigin", item.GetCountryOfOrigin(), false);
                    writer.n("</CustomsItem>\r\n");
                }
                writer.n("</CustomsItems>\r\n");
            } else {
                // An empty item list still produces an empty CustomsItems element.
                writer.n("<CustomsItems/>\r\n");
            }
            writer.xI("CustomsInfo");
            // The signer and certify pair is written after CustomsInfo closes and only when a
            // signer has been set; the two elements appear together or not at all.
            if (this.customsSigner.Length() > 0) {
                writer.Ev("CustomsSigner", this.customsSigner.q());
                writer.Ev("CustomsCertify", "TRUE");
            }
        }
        /// <summary>
        /// Writes a package description to the file named by Settings.Fx instead of sending it. The
        /// OutputFile attribute is taken from that same name, cropped at the first ".xml" and given
        /// ".out.xml", so "labels/req.xml" becomes "labels/req.out.xml". formType selects None,
        /// CN22, CP72 or GEM for 0 to 3; RequestPostage passes 0.
        /// </summary>
        private void WriteDazzleRequest(int index, int formType) {
            XmlRequestWriter writer = new XmlRequestWriter();
            writer.xd(EscapeXml);
            ExportRecord record = (ExportRecord) Errors.Z(index);
            writer.A("<DAZzle ");
            writer.n("Prompt=\"NO\" AbortOnError=\"NO\" Test=\"");
            writer.n(((PostageApiClient) this).GetCertify() ? "YES" : "NO");
            writer.n("\" Start=\"PRINTING\" OutputFile=\"");
            TextBuffer outputFile = new TextBuffer();
            outputFile.SetText(Settings.Fx());
            outputFile.Crop(0, outputFile.IndexOf(".xml"));
            outputFile.Append(".out.xml");
            writer.n(outputFile.q());
            writer.n("\" SkipUnverified=\"NO\" AutoClose=\"YES\" AutoPrintCustomsForms=\"YES\">\r\n<Package ID=\"1\">\r\n");
            int i;
            CommodityItem item;
            TextBuffer key;
            // Service types map to this file's own mail class names; a value with no case here
            // writes no MailClass element.
            switch (internationalServiceType) {
            case 0: {
                writer.Ev("MailClass", "NONE");
                break;
            }
            case 83: {
                writer.Ev("MailClass", "INTLFIRST");
                break;
            }
            case 82: {
                writer.Ev("MailClass", "INTLEXPRESS");
                break;
            }
            case 84: {
                writer.Ev("MailClass", "INTLPRIORITY");
                break;
            }
            case 78: {
                writer.Ev("MailClass", "INTLGXG");
                break;
            }
            }
            this.AddDateAdvance(writer);
            // Filing types with no case here produce no PackageType element.
            switch (record.FilingType()) {
            case 1: {
                writer.Ev("PackageType", "POSTCARD");
                break;
            }
            case 2: {
                writer.Ev("PackageType", "ENVELOPE");
                break;
            }
            case 3: {
                writer.Ev("PackageType", "FLAT");
                break;
            }
            case 18: {
                writer.Ev("PackageType", "FLATRATEBOX");
                break;
            }
            case 4: {
                writer.Ev("PackageType", "FLATRATEENVELOPE");
                break;
            }
            case 21: {
                writer.Ev("PackageType", "FLATRATELARGEBOX");
                break;
            }
            case 26: {
                writer.Ev("PackageType", "RECTPARCEL");
                break;
            }
            case 27: {
                writer.Ev("PackageType", "NONRECTPARCEL");
                break;
            }
            }
            writer.Ev("WeightOz", record.DefaultFormat());
            writer.EH("Width", record.Priority());
            writer.EH("Length", record.LineCount());
            writer.EH("Depth", record.VersionNumber());
            // NonMachinable is the inverse of ExtraFlag, whereas RequestLabel sends ExtraFlag
            // directly as Machinable; ResetState sets ExtraFlag true.
            writer.Ev("NonMachinable", ExtraFlag ? "FALSE" : "TRUE");
            writer.Ev("OversizeRate", record.ErrorCount() == 2 ? "TRUE" : "FALSE");
            writer.Ev("Stealth", UseStealth ? "TRUE" : "FALSE");
            writer.Ev("SignatureWaiver", record.ItemCount() == 4 ? "TRUE" : "FALSE");
            if (internationalServiceType == 70) {
                writer.Ev("ExpressMailPremiumService", ((PostageApiClient) this).HasFlagMq() ? "TRUE" : "FALSE");
                writer.Ev("NoHolidayDelivery", ((PostageApiClient) this).HasFlagMo() ? "TRUE" : "FALSE");
                writer.Ev("NoWeekendDelivery", ((PostageApiClient) this).HasFlagMu() ? "TRUE" : "FALSE");
            }
            if (internationalServiceType == 78) {
                writer.Ev("ReturnToSender", "TRUE");
            }
            // The Services attributes come from the PostageApiClient flags, CertifiedMail is
            // written as OFF, and SignatureConfirmation follows the ItemCount rule used in
            // RequestLabel.
            writer.n("<Services RegisteredMail=\"");
            writer.n(((PostageApiClient) this).HasFlagMr() ? "ON" : "OFF");
            writer.n("\" InsuredMail=\"");
            writer.n(this.GetProviderName(RetryCount));
            writer.n("\" CertifiedMail=\"");
            writer.n("OFF");
            writer.n("\" RestrictedDelivery=\"");
            writer.n(((PostageApiClient) this).HasFlagCnc() ? "ON" : "OFF");
            writer.n("\" CertificateOfMailing=\"");
            writer.n(((PostageApiClient) this).HasFlagBne() ? "ON" : "OFF");
            writer.n("\" ReturnReceipt=\"");
            writer.n(((PostageApiClient) this).HasFlagBnd() ? "ON" : "OFF");
            writer.n("\" SignatureConfirmation=\"");
            writer.n(record.ItemCount() == 4 ? "OFF" : "ON");
            writer.n("\" COD=\"");
            writer.n(((PostageApiClient) this).HasFlagAud() ? "ON" : "OFF");
            writer.n("\" />");
            writer.Ev("CostCenter", "");
            writer.Ev("Value", "");
            writer.Ev("Description", record.ExportDate());
            switch (formType) {
            case 0: {
                writer.Ev("CustomsFormType", "None");
                break;
            }
            case 1: {
                writer.Ev("CustomsFormType", "CN22");
                break;
            }
            case 2: {
                writer.Ev("CustomsFormType", "CP72");
                break;
            }
            case 3: {
                writer.Ev("CustomsFormType", "GEM");
                break;
            }
            }
            // Items are flattened into numbered elements starting at 1, so the second item writes
            // CustomsQuantity2, CustomsWeight2, CustomsDescription2, CustomsValue2 and
            // CustomsCountry2.
            for (i = 0; i < this.customsItems.H(); i++) {
                item = (CommodityItem) this.customsItems.Z(i);
                key = new TextBuffer();
                key.SetText("CustomsQuantity");
                key.AppendNumber(i + 1);
                writer.EH(key.q(), item.GetQuantity());
                key.SetText("CustomsWeight");
                key.AppendNumber(i + 1);
                writer.Ev(key.q(), item.GetUnitWeight());
                key.SetText("CustomsDescription");
                key.AppendNumber(i + 1);
                writer.Ev(key.q(), item.GetDescription());
                key.SetText("CustomsValue");
                key.AppendNumber(i + 1);
                writer.Ev(key.q(), item.GetCustomsDuty());
                key.SetText("CustomsCountry");
                key.AppendNumber(i + 1);
                writer.Ev(key.q(), item.GetCountryOfOrigin());
            }
            writer.Ev("ContentsType", this.GetContentsTypeName(this.HasFlagMo()));
            if (this.customsSigner.Length() > 0) {
                writer.Ev("CustomsSigner", this.customsSigner.q());
                writer.Ev("CustomsCertify", "TRUE");
            }
            writer.Ev("EndorsementLine", "");
            writer.Ev("ReferenceID", record.PortOfExit());
            writer.Ev("ToName", Recipient.FO());
            writer.Ev("ToTitle", "");
            writer.Ev("ToCompany", Recipient.FG());
            writer.Ev("ToAddress1", base.ToAddress.Lw());
            writer.Ev("ToAddress2", base.ToAddress.LZ());
            writer.Ev("ToCity", base.ToAddress.FM());
            writer.Ev("ToState", base.ToAddress.FL());
            writer.Ev("ToPostalCode", base.ToAddress.Fx());
            writer.Ev("ToZIP4", base.ToAddress.FC());
            writer.Ev("ToCountry", ((PostageApiClient) this).GetCountryName(base.ToAddress.FE()));
            writer.Ev("ToDeliveryPoint", "");
            writer.Ev("ToCarrierRoute", "");
            writer.Ev("ToReturnCode", "");
            writer.Ev("ToEMail", Recipient.FM());
            writer.Ev("ToPhone", Recipient.FC());
            // Rubber stamps and return address lines are written empty in this file request,
            // unlike RequestLabel, which sends the base rubber stamps.
            writer.Ev("RubberStamp1", "");
            writer.Ev("RubberStamp2", "");
            writer.Ev("RubberStamp3", "");
            writer.Ev("ReturnAddress1", "");
            writer.Ev("ReturnAddress2", "");
            writer.Ev("ReturnAddress3", "");
            writer.Ev("ReturnAddress4", "");
            writer.Ev("ReturnAddress5", "");
            writer.Ev("ReturnAddress6", "");
            writer.n("</Package>\r\n</DAZzle>");
            // The writer itself is handed to SaveFile with the same path that the OutputFile name
            // was derived from.
            this.SaveFile(Settings.Fx(), writer);
        }
        /// <summary>
        /// Adds up the item values in whole cents. Each item adds FF of its full value text times
        /// 100, plus FF of the first two digits after the dot, padded with zeros. The total is then
        /// printed as units, a dot and two cent digits.
        /// </summary>
        private void WriteTotalValue(XmlRequestWriter writer) {
            int cents = 0;
            int i = 0;
            for (i = 0; i < this.customsItems.H(); i++) {
                CommodityItem item = (CommodityItem) this.customsItems.Z(i);
                cents += ((LicenseChecker) this).FF(item.GetCustomsDuty()) * 100;
                TextBuffer fraction = new TextBuffer();
                fraction.SetText(item.GetCustomsDuty());
                if (fraction.IndexOf('.') > -1) {
                    fraction.RemoveFirst(fraction.IndexOf('.') + 1);
                    // A fraction of "5" becomes "500" and then "50", "07" stays "07", "123" is cut
                    // to "12", and a trailing dot with no digits adds nothing.
                    cents += fraction.Length() == 0 ? 0 : ((LicenseChecker) this).FF((fraction.q() + "00").Substring(0, 2));
                }
            }
            TextBuffer total = new TextBuffer();
            // For cents 1557 this gives 15, then ".", then 57, so "15.57". For 1205 the cent part
            // 5 is under 10, so a 0 is inserted first, giving "12.05". With no items the result is
            // "0.00".
            total.AppendNumber((cents - cents % 100) / 100);
            total.Append(".");
            if (cents % 100 < 10) {
                total.AppendNumber(0);
            }
            total.AppendNumber(cents % 100);
            writer.Ev("Value", total.q());
        }
        /// <summary>
        /// Label request setup for First-Class Mail
        /// </summary>
        private void RequestFirstClassLabel() {
            // Builds with service type 83 and sends to the Certify API name when the certify flag
            // is true; the same flag also makes BuildInternationalRequest append Certify to the
            // root element.
            XmlRequestWriter writer = new XmlRequestWriter();
            this.BuildInternationalRequest(writer, 83);
            if (((PostageApiClient) this).GetCertify()) {
                this.SendXmlRequest(writer.q(), "FirstClassMailIntlCertify");
            } else {
                this.SendXmlRequest(writer.q(), "FirstClassMailIntl");
            }
        }
        /// <summary>
        /// Label request setup for Priority Mail
        /// </summary>
        private void RequestPriorityLabel() {
            // The same steps for service type 84 with the Priority API names.
            XmlRequestWriter writer = new XmlRequestWriter();
            this.BuildInternationalRequest(writer, 84);
            if (((PostageApiClient) this).GetCertify()) {
                this.SendXmlRequest(writer.q(), "PriorityMailIntlCertify");
            } else {
                this.SendXmlRequest(writer.q(), "PriorityMailIntl");
            }
        }
        /// <summary>
        /// Label request setup for Express Mail
        /// </summary>
        private void RequestExpressLabel() {
            // The same steps for service type 82 with the Express API names.
            XmlRequestWriter writer = new XmlRequestWriter();
            this.BuildInternationalRequest(writer, 82);
            if (((PostageApiClient) this).GetCertify()) {
                this.SendXmlRequest(writer.q(), "ExpressMailIntlCertify");
            } else {
                this.SendXmlRequest(writer.q(), "ExpressMailIntl");
            }
        }
        /// <summary>
        /// Builds the full international request for service 82, 83 or 84 and throws error 508 for
        /// anything else. The root name is the service name, then an optional Certify, then
        /// Request, so 84 with certify gives PriorityMailIntlCertifyRequest, and xI closes it with
        /// the same text. Type 83 leaves out the customs references, non-delivery data, insured
        /// number and amount, the customs numbers, POZipCode and CommercialPrice, and writes
        /// Container near the end.
        /// </summary>
        private void BuildInternationalRequest(XmlRequestWriter writer, int serviceType) {
            TextBuffer requestName = new TextBuffer();
            switch (serviceType) {
            case 83: {
                requestName.SetText("FirstClassMailIntl");
                break;
            }
            case 84: {
                requestName.SetText("PriorityMailIntl");
                break;
            }
            case 82: {
                requestName.SetText("ExpressMailIntl");
                break;
            }
            default: {
                throw new EngineException(508, "Invalid Request Type.");
            }
            }
            ExportRecord record;
            if (((PostageApiClient) this).GetCertify()) {
                requestName.Append("Certify");
            }
            requestName.Append("Request");
            writer.n("<");
            writer.n(requestName.q());
            writer.n(" USERID=\"");
            writer.n(Settings.FC());
            writer.n("\" PASSWORD=\"");
            writer.n(Settings.FF());
            writer.n("\">\n");
            // Revision is sent as "2" every time, and Agreement further down as "Y".
            writer.Ev("Revision", "2");
            writer.Ev("Option", base.HasFlagBms());
            writer.Ev("ImageParameters", base.HasFlagBnd());
            writer.K("FromFirstName", FromName.FL(), true);
            writer.Ev("FromMiddleInitial", FromName.Fx());
            writer.K("FromLastName", FromName.FF(), true);
            writer.Ev("FromFirm", FromName.FG());
            // With standardizeAddress true, the two base sender lines are sent in the order LZ
            // then Lw; with false, the order is Lw then LZ. ResetState sets the flag to false.
            writer.K("FromAddress1", standardizeAddress ? base.FromAddress.LZ() : base.FromAddress.Lw(), true);
            writer.K("FromAddress2", standardizeAddress ? base.FromAddress.Lw() : base.FromAddress.LZ(), true);
            writer.Ev("FromUrbanization", base.HasFlagMu());
            writer.K("FromCity", base.FromAddress.FM(), true);
            writer.K("FromState", base.FromAddress.FL(), true);
            writer.K("FromZip5", base.FromAddress.Fx(), true);
            writer.Ev("FromZip4", base.FromAddress.FC());
            writer.K("FromPhone", FromName.FC(), true);
            if (serviceType != 83) {
                writer.Ev("FromCustomsReference", this.GetFromCustomsReference());
            }
            writer.K("ToFirstName", Recipient.FL(), true);
            writer.K("ToLastName", Recipient.FF(), true);
            writer.K("ToFirm", Recipient.FG(), true);
            writer.K("ToAddress1", base.ToAddress.Lw(), true);
            writer.Ev("ToAddress2", base.ToAddress.LZ());
            writer.Ev("ToAddress3", this.recipientAddress3.q());
            writer.K("ToCity", base.ToAddress.FM(), true);
            writer.Ev("ToProvince", base.ToAddress.FL());
            writer.K("ToCountry", ((PostageApiClient) this).GetCountryName(base.ToAddress.FE()), true);
            writer.K("ToPostalCode", base.ToAddress.FF(), true);
            writer.Ev("ToPOBoxFlag", base.ToAddress.FO() ? "Y" : "N");
            writer.Ev("ToPhone", Recipient.FC());
            writer.Ev("ToFax", Recipient.FE());
            writer.Ev("ToEmail", Recipient.FM());
            // The record at Errors.Z(0) supplies the container, insurance, postage and weight
            // values below.
            record = (ExportRecord) Errors.Z(0);
            if (serviceType != 83) {
                writer.Ev("ToCustomsReference", this.GetToReference());
                writer.Ev("NonDeliveryOption", this.GetNonDeliveryOptionName(this.GetNonDeliveryOption()));
                // Alternate return lines are sent only for non-delivery option 1, which
                // GetNonDeliveryOptionName names Redirect.
                if (this.GetNonDeliveryOption() == 1) {
                    writer.Ev("AltReturnAddress1", this.GetCertify());
                    writer.Ev("AltReturnAddress2", this.GetResponseText());
                    writer.Ev("AltReturnAddress3", this.GetRequestText());
                    writer.Ev("AltReturnAddress4", this.GetPostageProvider());
                    writer.Ev("AltReturnAddress5", this.GetFlags());
                    writer.Ev("AltReturnAddress6", this.HasFlagAud());
                    writer.Ev("AltReturnCountry", this.HasFlagCnc());
                }
                writer.Ev("Container", this.GetContainerName(record.FilingType()));
            }
            this.WriteShippingContents(writer);
            if (serviceType == 84 && ((LicenseChecker) this).Lv(record.Destination()) > 0 && ((LicenseChecker) this).I(record.Destination(), "0.00") != 0) {
                if (useInsurance) {
                    writer.Ev("Insured", "Y");
                } else {
                    writer.Ev("Insured", "N");
                }
            }
            if (serviceType != 83) {
                writer.Ev("InsuredNumber", this.GetInsuredNumber());
                writer.Ev("InsuredAmount", record.Destination());
            }
            writer.K("Postage", record.Comment(), true);
            writer.EH("GrossPounds", ((PostageApiClient) this).GetWeightPounds(record.DefaultFormat()));
            writer.EH("GrossOunces", base.GetWeightOunces(record.DefaultFormat()));
            writer.Ev("ContentType", this.GetContentsTypeName(this.HasFlagMo()));
            // ContentTypeOther is sent only when the contents type is 4, the value named Other.
            if (this.HasFlagMo() == 4) {
                writer.Ev("ContentTypeOther", this.GetContentTypeOther());
            }
            writer.Ev("Agreement", "Y");
            if (serviceType != 83) {
                writer.Ev("Comments", this.HasFlagBms());
                writer.Ev("LicenseNumber", this.GetLicenseNumber());
                writer.Ev("CertificateNumber", this.HasFlagBne());
                writer.Ev("InvoiceNumber", this.GetInvoiceNumber());
            }
            writer.Ev("ImageType", this.GetImageTypeName(base.HasFlagBne()));
            writer.Ev("ImageLayout", this.GetImageLayoutName(this.GetImageLayout()));
            writer.Ev("CustomerRefNo", base.HasFlagAud());
            if (serviceType != 83) {
                // POZipCode here comes from base.HasFlagMo rather than from the poZipCode field
                // that RequestLabel uses.
                writer.Ev("POZipCode", base.HasFlagMo());
            }
            writer.Ev("LabelDate", base.HasFlagMy());
            writer.Ev("EMCAAccount", this.GetServiceText());
            writer.Ev("EMCAPassword", this.GetEmcaPassword());
            writer.Ev("HoldForManifest", this.GetHoldForManifest());
            writer.Ev("EELPFC", this.GetEelPfc());
            // Type 83 gets its Container element here, since the earlier Container element sits in
            // the non-83 block.
            if (serviceType != 83) {
                writer.Ev("CommercialPrice", CommercialPrice ? "true" : "false");
            } else {
                writer.Ev("Container", this.GetContainerName(record.FilingType()));
            }
            this.WriteDimensions(record, writer);
            writer.xI(requestName.q());
        }
        /// <summary>
        /// Appends XML for product codes into the request.
        /// </summary>
        public void WriteShippingContents(XmlRequestWriter writer) {
            // Calls WriteItemDetails with required true, so BuildInternationalRequest passes
            // tariff code and country to K with true.
            this.WriteItemDetails(writer, true);
        }
        /// <summary>
        /// Appends XML for product codes into the request.
        /// </summary>
        public void WriteItemDetails(XmlRequestWriter writer, bool required) {
            // Writes one ItemDetail per customs item, with description, quantity, value and net
            // weight split into pounds and ounces from the item's unit weight; the country of
            // origin is converted through GetCountryName. required is passed to K only for tariff
            // code and country: BuildCn22Request passes false, and the CP72 and international
            // paths pass true. An empty list writes an empty ShippingContents element.
            int i;
            CommodityItem item;
            if (this.customsItems.H() > 0) {
                writer.n("<ShippingContents>\r\n");
                for (i = 0; i < this.customsItems.H(); i++) {
                    item = (CommodityItem) this.customsItems.Z(i);
                    writer.n("<ItemDetail>\r\n");
                    writer.K("Description", item.GetDescription(), true);
                    writer.T("Quantity", item.GetQuantity(), true);
                    writer.K("Value", item.GetCustomsDuty(), true);
                    writer.T("NetPounds", ((PostageApiClient) this).GetWeightPounds(item.GetUnitWeight()), true);
                    writer.T("NetOunces", base.GetWeightOunces(item.GetUnitWeight()), true);
                    writer.K("HSTariffNumber", item.GetHsTariffCode(), required);
                    writer.K("CountryOfOrigin", ((PostageApiClient) this).GetCountryName(item.GetCountryOfOrigin()), required);
                    writer.n("</ItemDetail>\r\n");
                }
                writer.n("</ShippingContents>\r\n");
            } else {
                writer.n("<ShippingContents/>\r\n");
            }
        }
        /// <summary>
        /// Handles the response of the XML requests. It stores Postage on record 0, then saves
        /// label images when a LabelImage node is found, or customs form and instructions images
        /// otherwise, and finally runs the base handler. Response paths are prefixed with "/" plus
        /// the root name returned by Lr.
        /// </summary>
        public override void OnCompleted() {
            TextBuffer rootPath = new TextBuffer();
            ExportRecord record = (ExportRecord) Errors.Z(0);
            // LT is given "/" before the root name is read and again before the LK checks, so both
            // start from the same point.
            RequestXml.LT("/");
            rootPath.AppendChar('/');
            rootPath.Append(RequestXml.Lr());
            record.FZ(this.GetXmlText(rootPath.q(), "/Postage"));
            RequestXml.LT("/");
            if (RequestXml.LK("LabelImage")) {
                TextBuffer labelImage = new TextBuffer();
                record.xb(this.GetXmlText(rootPath.q(), "/BarcodeNumber"));
                labelImage.SetText(this.GetXmlText(rootPath.q(), "/LabelImage"));
                labelImage.DecodeIfBase64();
                int pageCount = 0;
                if (labelImage.Length() > 0) {
                    int page = 0;
                    // The page count is found by checking from Page6Image down to Page2Image and
                    // stopping at the first whose text passes the Lv check; if Page3Image is the
                    // first to pass, pageCount is 3. If none pass, the loop ends at 1, and an
                    // empty first image leaves pageCount at 0, so no extra pages are saved.
                    for (page = 6; page > 1; page--) {
                        string pageKey = "/Page" + page + "Image";
                        if (((LicenseChecker) this).Lv(this.GetXmlText(rootPath.q(), pageKey)) > 0) {
                            break;
                        }
                    }
                    pageCount = page;
                }
                // Nothing is saved unless Lv of the record's Instructions name is positive. The
                // first image goes to that name unchanged, and pages 2 onward go to
                // name.pageN.ext, so "label.gif" yields "label.page2.gif".
                if (((LicenseChecker) this).Lv(record.Instructions()) > 0) {
                    TextBuffer baseName = new TextBuffer();
                    TextBuffer extension = new TextBuffer();
                    TextBuffer fileName = new TextBuffer();
                    baseName.SetText(record.Instructions());
                    int dot = baseName.LastIndexOf(".");
                    if (dot != -1) {
                        extension.SetText(baseName.q().Substring(dot));
                        baseName.KeepFirst(dot);
                    }
                    this.SaveFile(record.Instructions(), labelImage);
                    for (int page = 2; page <= pageCount; page++) {
                        TextBuffer pagePath = new TextBuffer();
                        fileName.SetText(baseName.q());
                        fileName.Append(".page");
                        fileName.AppendNumber(page);
                        fileName.Append(extension.q());
                        pagePath.SetText("/Page");
                        pagePath.AppendNumber(page);
                        pagePath.Append("Image");
                        // Extra pages are read with an empty base path, while the first image and
                        // barcode are read under the root path.
                        labelImage.SetText(this.GetXmlText("", pagePath.q()));
                        labelImage.DecodeIfBase64();
                        this.SaveFile(fileName.q(), labelImage);
                    }
                }
            } else {
                // A non-empty CN22V2FormImage decides which instructions image is used: CN22V2
                // when present, CP72V3 otherwise. All five CP72V3 page images are read either way.
                if (RequestXml.LK("CN22V2FormImage") || RequestXml.LK("")) {
                    TextBuffer formImage = new TextBuffer();
                    TextBuffer page1 = new TextBuffer();
                    TextBuffer page2 = new TextBuffer();
                    TextBuffer page3 = new TextBuffer();
                    TextBuffer page4 = new TextBuffer();
                    TextBuffer page5 = new TextBuffer();
                    formImage.SetText(this.GetXmlText(rootPath.q(), "/CN22V2FormImage"));
                    formImage.DecodeIfBase64();
                    if (formImage.Length() > 0) {
                        this.instructionsImage.SetText(this.GetXmlText(rootPath.q(), "/CN22V2InstructionsImage"));
                        this.instructionsImage.DecodeIfBase64();
                    } else {
                        this.instructionsImage.SetText(this.GetXmlText(rootPath.q(), "/CP72V3InstructionsImage"));
                        this.instructionsImage.DecodeIfBase64();
                    }
                    page1.SetText(this.GetXmlText(rootPath.q(), "/CP72V3Page1Image"));
                    page1.DecodeIfBase64();
                    page2.SetText(this.GetXmlText(rootPath.q(), "/CP72V3Page2Image"));
                    page2.DecodeIfBase64();
                    page3.SetText(this.GetXmlText(rootPath.q(), "/CP72V3Page3Image"));
                    page3.DecodeIfBase64();
                    page4.SetText(this.GetXmlText(rootPath.q(), "/CP72V3Page4Image"));
                    page4.DecodeIfBase64();
                    page5.SetText(this.GetXmlText(rootPath.q(), "/CP72V3Page5Image"));
                    page5.DecodeIfBase64();
                    // Form images are saved only when a customs form file name is set. A CN22
                    // image goes to that name as one file; otherwise the five CP72 pages go to
                    // name.page1.ext through name.page5.ext, each saved even when empty.
                    if (this.customsFormFile.Length() > 0) {
                        if (formImage.Length() != 0) {
                            this.SaveFile(this.HasFlagMr(), formImage);
                        } else {
                            TextBuffer baseName = new TextBuffer();
                            TextBuffer extension = new TextBuffer();
                            TextBuffer fileName = new TextBuffer();
                            baseName.SetText(this.HasFlagMr());
                            int dot = baseName.LastIndexOf(".");
                            if (dot != -1) {
                                extension.SetText(baseName.q().Substring(dot));
                                baseName.KeepFirst(dot);
                            }
                            for (int page = 1; page <= 5; page++) {
                                fileName.SetText(baseName.q());
                                fileName.Append(".page");
                                fileName.AppendNumber(page);
                                fileName.Append(extension.q());
                                switch (page) {
                                case 1: {
                                    this.SaveFile(fileName.q(), page1);
                                    break;
                                }
                                case 2: {
                                    this.SaveFile(fileName.q(), page2);
                                    break;
                                }
                                case 3: {
                                    this.SaveFile(fileName.q(), page3);
                                    break;
                                }
                                case 4: {
                                    this.SaveFile(fileName.q(), page4);
                                    break;
                                }
                                case 5: {
                                    this.SaveFile(fileName.q(), page5);
                                    break;
                                }
                                }
                            }
                        }
                    }
                    // The instructions image is saved to the instructions file name whether or not
                    // a form file name was set.
                    this.SaveFile(this.HasFlagMq(), this.instructionsImage);
                }
            }
            // The base handler runs last, after both branches.
            base.OnCompleted();
        }
        /// <summary>
        /// Resets many of the Endicia specific fields.
        /// </summary>
        public override void ResetState() {
            // Clears the item list and the text fields and puts the numeric options back to
            // in-range defaults: contents type 0, image layout 0, non-delivery 0, service 82,
            // customs form 1 and image type 3. ExtraFlag and useInsurance become true and
            // standardizeAddress false. The range-checked setters here are given values they
            // accept, and base.ResetState runs last.
            this.customsItems.Clear();
            this.customsSigner.Clear();
            this.SetAltReturnAddress1("");
            this.SetAltReturnAddress2("");
            this.SetAltReturnAddress3("");
            this.SetAltReturnAddress4("");
            this.GetCountryName("");
            this.ThrowOnErrorAt("");
            this.GetXmlValue("");
            this.SetImageParameters("");
            this.SetComments("");
            this.SetContentsType(0);
            this.countryOfOrigin.Clear();
            this.customsFormFile.Clear();
            this.instructionsImage.Clear();
            this.instructionsFile.Clear();
            deliveryType = 0;
            this.hsTariffNumber.Clear();
            this.GetPackageTypeName(0);
            this.SetInsuredNumber("");
            this.SetInvoiceNumber("");
            // Label size, resolution and rotation are base members reset here as well; a
            // resolution of 0 makes RequestLabel omit ImageResolution.
            LabelSize = 0;
            ImageResolution = 0;
            ImageRotation = 0;
            this.SetLicenseNumber("");
            this.SetImageType(3);
            ExtraFlag = true;
            this.GetLabelSizeName(0);
            this.SetContentTypeOther("");
            this.SetToReference("");
            this.recipientAddress3.Clear();
            recipientAddress4.Clear();
            recipientAddress5.Clear();
            recipientAddress6.Clear();
            this.apoFpoZip.Clear();
            this.SetFromCustomsReference("");
            internationalServiceType = 82;
            this.sdrInsuredValue.Clear();
            this.eelPfc.Clear();
            standardizeAddress = false;
            useInsurance = true;
            this.SetCustomsFormType(1);
            base.ResetState();
        }
        /// <summary>
        /// Returns the string equivalent of GetPostageLabel request layouts.
        /// </summary>
        private string GetImageLayoutName(int layout) {
            // An out-of-range layout gives an empty string, though GetPackageTypeName keeps the
            // stored value between 0 and 3.
            switch (layout) {
            case 0: {
                return "ONEPERFILE";
            }
            case 1: {
                return "ALLINONEFILE";
            }
            case 2: {
                return "TRIMONEPERFILE";
            }
            case 3: {
                return "TRIMALLINONEFILE";
            }
            default: {
                return "";
            }
            }
        }
        /// <summary>
        /// Returns the string equivalent of customs contents.
        /// </summary>
        private string GetContentsTypeName(int type) {
            // The text depends on the route. Provider 1 with the E test returning 0 uses
            // mixed-case names, provider 1 otherwise uses upper case, and other providers use
            // upper case with RETURN instead of RETURNEDGOODS for 3. Values outside 0 to 5 give an
            // empty string.
            if (PostageProvider == 1) {
                if (this.E(Settings.Fx(), "http", 4) == 0) {
                    switch (type) {
                    case 0: {
                        return "Sample";
                    }
                    case 1: {
                        return "Gift";
                    }
                    case 2: {
                        return "Documents";
                    }
                    case 3: {
                        return "ReturnedGoods";
                    }
                    case 4: {
                        return "Other";
                    }
                    case 5: {
                        return "Merchandise";
                    }
                    default: {
                        return "";
                    }
                    }
                }
                switch (type) {
                case 0: {
                    return "SAMPLE";
                }
                case 1: {
                    return "GIFT";
                }
                case 2: {
                    return "DOCUMENTS";
                }
                case 3: {
                    return "RETURNEDGOODS";
                }
                case 4: {
                    return "OTHER";
                }
                case 5: {
                    return "MERCHANDISE";
                }
                default: {
                    return "";
                }
                }
            }
            switch (type) {
            case 0: {
                return "SAMPLE";
            }
            case 1: {
                return "GIFT";
            }
            case 2: {
                return "DOCUMENTS";
            }
            case 3: {
                return "RETURN";
            }
            case 4: {
                return "OTHER";
            }
            case 5: {
                return "MERCHANDISE";
            }
            default: {
                return "";
            }
            }
        }
        /// <summary>
        /// Returns the string equivalent of package container types.
        /// </summary>
        private string GetContainerName(int container) {
            // Keys are the record's filing type, and 0 or any unlisted type gives an empty string.
            // Some keys also appear in the WriteDazzleRequest package type switch under other
            // names: 21 is LGFLATRATEBOX here and FLATRATELARGEBOX there.
            switch (container) {
            case 0: {
                return "";
            }
            case 4: {
                return "FLATRATEENV";
            }
            case 5: {
                return "LEGALFLATRATEENV";
            }
            case 6: {
                return "PADDEDFLATRATEENV";
            }
            case 18: {
                return "FLATRATEBOX";
            }
            case 21: {
                return "LGFLATRATEBOX";
            }
            case 20: {
                return "MDFLATRATEBOX";
            }
            case 19: {
                return "SMFLATRATEBOX";
            }
            case 23: {
                return "LGVIDEOBOX";
            }
            case 22: {
                return "DVDBOX";
            }
            case 8: {
                return "WINDOWFLATRATEENV";
            }
            case 10: {
                return "SMFLATRATEENV";
            }
            case 7: {
                return "GIFTCARDFLATRATEENV";
            }
            case 26: {
                return "RECTANGULAR";
            }
            case 27: {
                return "NONRECTANGULAR";
            }
            case 31: {
                return "VARIABLE";
            }
            }
            return "";
        }
        /// <summary>
        /// Returns the string equivalent of the non-delivery option.
        /// </summary>
        private string GetNonDeliveryOptionName(int option) {
            // The indexes match the 0 to 2 range enforced by GetLabelSizeName; any other value
            // gives an empty string.
            switch (option) {
            case 0: {
                return "Return";
            }
            case 1: {
                return "Redirect";
            }
            case 2: {
                return "Abandon";
            }
            default: {
                return "";
            }
            }
        }
        /// <summary>
        /// Returns a string value to represent the delivery type.
        /// </summary>
        private string GetDeliveryTypeName(int type) {
            // Only 0 and 1 have names; since GetSizeName does not check its input, other stored
            // values give an empty string.
            switch (type) {
            case 0: {
                return "Airmail";
            }
            case 1: {
                return "Surface";
            }
            default: {
                return "";
            }
            }
        }
        /// <summary>
        /// Handles this class's named properties and passes any other name to base.ProcessRequest.
        /// For a matched name, when field.y() is true the current value is returned; otherwise the
        /// value from field.d() is stored and an empty string is returned. Some names go through
        /// checked setters, so CustomsFormType 3 throws, while others, such as the recipient lines,
        /// are written straight to their buffers.
        /// </summary>
        protected internal override string ProcessRequest(FieldReader field) {
            if (field.A("AltReturnAddress1")) {
                if (field.y()) {
                    return this.GetCertify();
                }
                this.SetAltReturnAddress1(field.d());
            } else if (field.A("AltReturnAddress2")) {
                if (field.y()) {
                    return this.GetResponseText();
                }
                this.SetAltReturnAddress2(field.d());
            } else if (field.A("AltReturnAddress3")) {
                if (field.y()) {
                    return this.GetRequestText();
                }
                this.SetAltReturnAddress3(field.d());
            } else if (field.A("AltReturnAddress4")) {
                if (field.y()) {
                    return this.GetPostageProvider();
                }
                this.SetAltReturnAddress4(field.d());
            } else if (field.A("AltReturnAddress5")) {
                if (field.y()) {
                    return this.GetFlags();
                }
                this.GetCountryName(field.d());
            } else if (field.A("AltReturnAddress6")) {
                if (field.y()) {
                    return this.HasFlagAud();
                }
                this.ThrowOnErrorAt(field.d());
            } else if (field.A("AltReturnCountry")) {
                if (field.y()) {
                    return this.HasFlagCnc();
                }
                this.GetXmlValue(field.d());
            } else if (field.A("OtherContents")) {
                if (field.y()) {
                    return this.GetContentTypeOther();
                }
                this.SetContentTypeOther(field.d());
            } else if (field.A("HoldForManifest")) {
                if (field.y()) {
                    return this.GetHoldForManifest();
                }
                this.SetComment(field.d());
            } else if (field.A("SenderUrbanization")) {
                // SenderUrbanization is held by the base class: this branch reads base.HasFlagMu
                // and writes through base.GetTotalOunces.
                if (field.y()) {
                    return base.HasFlagMu();
                }
                base.GetTotalOunces(field.d());
            } else if (field.A("RecipientAddress3")) {
                if (field.y()) {
                    return this.recipientAddress3.q();
                }
                this.recipientAddress3.SetText(field.d());
            } else if (field.A("RecipientAddress4")) {
                if (field.y()) {
                    return recipientAddress4.q();
                }
                recipientAddress4.SetText(field.d());
            } else if (field.A("RecipientAddress5")) {
                if (field.y()) {
                    return recipientAddress5.q();
                }
                recipientAddress5.SetText(field.d());
            } else if (field.A("RecipientAddress6")) {
                if (field.y()) {
                    return recipientAddress6.q();
                }
                recipientAddress6.SetText(field.d());
            } else if (field.A("RecipientAPOFPOZip")) {
                if (field.y()) {
                    return this.apoFpoZip.q();
                }
                this.apoFpoZip.SetText(field.d());
            } else if (field.A("CustomsSigner")) {
                if (field.y()) {
                    return this.customsSigner.q();
                }
                this.customsSigner.SetText(field.d());
            } else if (field.A("EELPFC")) {
                if (field.y()) {
                    return this.GetEelPfc();
                }
                this.eelPfc.SetText(field.d());
            } else if (field.A("CustomsFormType")) {
                if (field.y()) {
                    // The form type comes back as text, "1" or "2".
                    return "" + this.GetCustomsFormType();
                }
                this.SetCustomsFormType(field.K());
            } else if (field.A("StandardizeAddress")) {
                if (field.y()) {
                    // Booleans come back as "True" or "False" and are set from field.I().
                    return standardizeAddress ? "True" : "False";
                }
                standardizeAddress = field.I();
            } else if (field.A("UseInsurance")) {
                if (field.y()) {
                    return useInsurance ? "True" : "False";
                }
                useInsurance = field.I();
            } else {
                return base.ProcessRequest(field);
            }
            return "";
        }
    }
}
