/*
 * Builds FedEx SOAP shipment and pickup requests from the handler's shipment state, sends them,
 * and reads each reply. ProcessShipments and ProcessPackage first run AdjustShipmentOptions, which
 * can change the currency, the packaging of every package and the service type. They then build
 * one RequestedShipment document per package index with WriteShipmentRequest, send it, read the
 * reply and store the result for that index. The writers share the special-service bit flags,
 * serviceType, the packages list, the freight Items list and the text buffers that ResetState
 * clears. ReadFreightField maps named get/set fields onto the freight account and freight items,
 * and OnNotification forwards messages to the owner.
 */
namespace MimeCore
{
    using System;

    /// <summary>
    /// Concrete FedEx handler over HandlerBase. The base supplies the packages list, addresses,
    /// contacts, flags, the SOAP envelope helpers and the send/read calls that the methods here
    /// chain together.
    /// </summary>
    internal sealed class FedExShipmentRequest : HandlerBase
    {
        /// <summary>
        /// Selects the HomeDeliveryPremiumDetail variant. Value 1 adds a Date element, 0 and 1 add
        /// a PhoneNumber element, and any other value writes only the type and instructions.
        /// ResetState sets it back to 0.
        /// </summary>
        private int homeDeliveryPremiumType = 0;
        /// <summary>
        /// Written only inside ExpressFreightDetail, where EmailTypeName turns it into text.
        /// ResetState sets it back to 0.
        /// </summary>
        private int trailerSize = 0;
        /// <summary>
        /// Written only inside ExpressFreightDetail, where SignatureTypeName turns it into text.
        /// ResetState sets it back to 0.
        /// </summary>
        private int truckType = 0;
        /// <summary>
        /// Set by the constructor only when the owner implements IShipComponent2, and null
        /// otherwise. OnNotification uses it as the target for forwarded messages.
        /// </summary>
        internal IShipComponent2 Notifier = null;
        /// <summary>
        /// Sent as the premium Date only when homeDeliveryPremiumType is 1. Otherwise it is kept
        /// but not written.
        /// </summary>
        private TextBuffer deliveryDate = new TextBuffer();
        /// <summary>
        /// Can be filled from the recipient's phone while the premium detail is written. Once
        /// filled, that value stays until SetPhoneNumber or ResetState replaces it.
        /// </summary>
        private TextBuffer phoneNumber = new TextBuffer();
        /// <summary>
        /// Freight commodity lines. The FreightItemCount field grows or shrinks this list, the
        /// FreightItem* fields read and write its entries by index, and WriteBasicFreightItems
        /// writes them into the request.
        /// </summary>
        protected internal ObjectList Items = new ObjectList();

        /// <summary>
        /// The owner is checked before ResetState so that Notifier is already set when any later
        /// adjustment calls OnNotification.
        /// </summary>
        public FedExShipmentRequest(object owner, object settings)
            : base(owner, settings)
        {
            if (owner is IShipComponent2)
            {
                this.Notifier = (IShipComponent2)owner;
            }
            // An EngineException from the reset is caught and dropped, so construction still
            // completes. Fields the reset did not reach keep their initializer values.
            try
            {
                this.ResetState();
            }
            catch (EngineException)
            {
            }
        }

        /// <summary>
        /// Maps a packaging code to its FedEx enumeration text. For example, 31 gives
        /// YOUR_PACKAGING. Any code not listed, 0 included, falls through to FEDEX_ENVELOPE instead
        /// of failing.
        /// </summary>
        private static string PackagingTypeCode(int packagingType)
        {
            switch (packagingType)
            {
                case 11:
                    {
                        return "FEDEX_PAK";
                    }

                case 12:
                    {
                        return "FEDEX_BOX";
                    }

                case 28:
                    {
                        return "FEDEX_TUBE";
                    }

                case 31:
                    {
                        return "YOUR_PACKAGING";
                    }
            }
            return "FEDEX_ENVELOPE";
        }

        /// <summary>
        /// Maps a numeric service code to the FedEx ServiceType text written into the request. A
        /// non-empty hubId wins over every code and always gives SMART_POST, so a hub set on a
        /// shipment also changes its service.
        /// </summary>
        public string GetServiceTypeName(int serviceCode)
        {
            if (this.hubId.Length() > 0)
            {
                return "SMART_POST";
            }
            switch (serviceCode)
            {
                // The numbers are not in order; 27 (two-day AM) and 26 (SmartPost) sit beside
                // their relatives, so look up a code by value, not by position.
                case 10:
                    {
                        return "PRIORITY_OVERNIGHT";
                    }

                case 11:
                    {
                        return "STANDARD_OVERNIGHT";
                    }

                case 12:
                    {
                        return "FIRST_OVERNIGHT";
                    }

                case 13:
                    {
                        return "FEDEX_2_DAY";
                    }

                case 27:
                    {
                        return "FEDEX_2_DAY_AM";
                    }

                case 14:
                    {
                        return "FEDEX_EXPRESS_SAVER";
                    }

                case 15:
                    {
                        return "FEDEX_GROUND";
                    }

                case 16:
                    {
                        return "GROUND_HOME_DELIVERY";
                    }

                case 17:
                    {
                        return "FEDEX_1_DAY_FREIGHT";
                    }

                case 18:
                    {
                        return "FEDEX_2_DAY_FREIGHT";
                    }

                case 19:
                    {
                        return "FEDEX_3_DAY_FREIGHT";
                    }

                case 26:
                    {
                        return "SMART_POST";
                    }

                case 28:
                    {
                        return "FEDEX_FIRST_FREIGHT";
                    }

                case 30:
                    {
                        return "FEDEX_FREIGHT_ECONOMY";
                    }

                case 31:
                    {
                        return "FEDEX_FREIGHT_PRIORITY";
                    }
            }
            // Unknown codes, 0 included, give an empty string, so the ServiceType element is
            // written with no value rather than raising an error.
            return "";
        }

        /// <summary>
        /// Clears every request-specific buffer and option so the handler can build a new shipment.
        /// serviceType returns to 10, which GetServiceTypeName maps to PRIORITY_OVERNIGHT. The
        /// other numeric options return to 0.
        /// </summary>
        public override void ResetState()
        {
            checked
            {
                // The base reset runs first, and the fields this class owns are cleared after it.
                base.ResetState();
                this.ServiceOptionOne.Clear();
                this.ServiceOptionTwo.Clear();
                this.ServiceOptionThree.Clear();
                this.ServiceOptionFour.Clear();
                this.ServiceOptionFive.Clear();
                this.ServiceOptionSix.Clear();
                this.ServiceOptionSeven.Clear();
                this.detailBuffer.Clear();
                this.optionBuffer.Clear();
                this.AccountStore.Clear();
                this.Items.Clear();
                this.deliveryDate.Clear();
                this.phoneNumber.Clear();
                this.rmaNumber.Clear();
                this.rmaReason.Clear();
                this.merchantPhoneNumber.Clear();
                // Marks that no reply belongs to the freshly reset state.
                base.responseReady = false;
                this.dropoffType = 0;
                this.homeDeliveryPremiumType = 0;
                this.serviceType = 10;
                this.trailerSize = 0;
                this.truckType = 0;
            }
        }

        /// <summary>
        /// Ships every package, one request per package. The options are adjusted once before the
        /// loop, so every package sees the same packaging and service choices.
        /// </summary>
        public void ProcessShipments()
        {
            this.AdjustShipmentOptions();
            checked
            {
                // The loop covers indexes 0 through Size()-1. With 3 packages it sends for 0, 1
                // and 2; with none, the body never runs.
                int lastIndex = this.packages.Size() - 1;
                int index = 0;
                while (index <= lastIndex)
                {
                    // A new writer for each package keeps one package's XML from being added to
                    // the next request.
                    XmlRequestWriter writer = new XmlRequestWriter();
                    this.WriteShipmentRequest(writer, index);
                    // The send must come before ReadShipResponse, and the read before
                    // StorePackageResult, because each step uses what the one before it produced
                    // for this index.
                    this.SendRequest(writer.GetText());
                    this.ReadShipResponse(index);
                    this.StorePackageResult(index);
                    index++;
                }
            }
        }

        /// <summary>
        /// Ships a single package by index. The index must be from 0 to Size()-1. Anything else,
        /// including any index when the list is empty, raises error 432 before anything is sent.
        /// </summary>
        public void ProcessPackage(int packageIndex)
        {
            checked
            {
                if (packageIndex < 0 || packageIndex >= this.packages.Size())
                {
                    throw new EngineException(432, "No packages exists for the specified index.");
                }
                XmlRequestWriter writer = new XmlRequestWriter();
                // The adjustment runs only after the index check passes, so a rejected call leaves
                // packaging, service type and currency unchanged.
                this.AdjustShipmentOptions();
                this.WriteShipmentRequest(writer, packageIndex);
                this.SendRequest(writer.GetText());
                this.ReadShipResponse(packageIndex);
                this.StorePackageResult(packageIndex);
            }
        }

        /// <summary>
        /// Writes one complete SOAP shipment request for one package. The shipment-wide blocks
        /// (shipper, recipient, payment, services, labels) are repeated in every package's request,
        /// followed by the single RequestedPackage for packageIndex. The blocks are appended in a
        /// fixed order, so moving a call moves its element in the XML that is sent.
        /// </summary>
        private void WriteShipmentRequest(XmlRequestWriter writer, int packageIndex)
        {
            // The operation name chosen here must match the one passed to WriteSoapEnvelopeEnd;
            // both use GetShipRequestName.
            this.WriteSoapEnvelopeStart(writer, this.GetShipRequestName(), "http://fedex.com/ws/ship/v12");
            this.WriteWebAuthenticationDetail(writer);
            writer.Append("<TransactionDetail>\r\n");
            // Uses GetTransactionId only when TransactionOptions has text. Otherwise it falls back
            // to the literal "test ship".
            writer.WriteElement("CustomerTransactionId", (this.TransactionOptions.Length()) > (0) ? this.GetTransactionId() : "test ship");
            writer.Append("</TransactionDetail>\r\n");
            // The version stated here (ship 12.1.0) matches the v12 namespace in the envelope
            // start, so the two must change together.
            writer.Append("<Version>\r\n<ServiceId>ship</ServiceId>\r\n<Major>12</Major>\r\n<Intermediate>1</Intermediate>\r\n<Minor>0</Minor>\r\n</Version>\r\n");
            writer.Append("<RequestedShipment>\r\n");
            this.WriteTimestamp(writer, "ShipTimestamp", false);
            writer.WriteElement("DropoffType", this.ReferenceTypeName(this.GetDropoffValue()));
            writer.WriteElement("ServiceType", this.GetServiceTypeName(this.GetServiceCode()));
            // Only the first package's packaging type is sent for the whole shipment.
            // AdjustShipmentOptions changes all packages together so the first one stays
            // representative.
            writer.WriteElement("PackagingType", FedExShipmentRequest.PackagingTypeCode(this.GetFirstPackagePackagingType()));
            writer.Append("<TotalWeight>\r\n");
            writer.WriteElement("Units", this.GetWeightUnit());
            writer.WriteElement("Value", this.GetApiVersion());
            writer.Append("</TotalWeight>\r\n");
            // TotalInsuredValue is written only when the insured value is non-empty and
            // ParseAmount does not give 0.0, so an empty or zero amount leaves the block out.
            if (LengthOf(this.GetInsuredValue()) > 0 && !(this.ParseAmount(this.GetInsuredValue(), 2) == 0.0))
            {
                writer.Append("<TotalInsuredValue>\r\n");
                writer.WriteElement("Currency", this.GetCurrencyCode());
                writer.WriteElement("Amount", this.GetInsuredValue());
                writer.Append("</TotalInsuredValue>\r\n");
            }
            writer.WriteElement("PreferredCurrency", this.GetCurrencyCode());
            writer.Append("<Shipper>\r\n");
            this.WriteContact(writer, this.ShipperContact);
            this.WriteAddress(writer, this.ShipperAddress, "Address");
            writer.Append("</Shipper>\r\n");
            writer.Append("<Recipient>\r\n");
            this.WriteContact(writer, this.RecipientContact);
            this.WriteAddress(writer, this.RecipientAddress, "Address");
            writer.Append("</Recipient>\r\n");
            // Origin is written only when street, city, state and postal code all have text. A
            // partly filled origin address is left out entirely instead of being sent incomplete.
            if (LengthOf(this.OriginAddress.GetStreet()) != 0 && LengthOf(this.OriginAddress.GetCity()) != 0 && LengthOf(this.OriginAddress.GetState()) != 0 && LengthOf(this.OriginAddress.GetPostalCode()) != 0)
            {
                writer.Append("<Origin>\r\n");
                this.WriteContact(writer, this.OriginContact);
                this.WriteAddress(writer, this.OriginAddress, "Address");
                writer.Append("</Origin>\r\n");
            }
            writer.Append("<ShippingChargesPayment>\r\n");
            // The payment type number is turned into text by RegionCodeName. WritePayor then adds
            // the payor for the same payment detail.
            writer.WriteElement("PaymentType", this.RegionCodeName(this.PaymentDetail.GetPaymentType()));
            this.WritePayor(this.PaymentDetail, writer);
            writer.Append("</ShippingChargesPayment>\r\n");
            this.WriteSpecialServices(writer);
            this.WriteFreightDetails(writer);
            this.WriteBasicFreightItems(writer, this.serviceType, this.Items);
            writer.WriteElement("DeliveryInstructions", this.GetDeliveryInstructions());
            // The element is written only when the flag is true, so its value here is always "1".
            if (this.IsBlockInsightVisibility())
            {
                writer.WriteElement("BlockInsightVisibility", this.IsBlockInsightVisibility() ? "1" : "0");
            }
            // Uses the same hubId test as GetServiceTypeName, so SmartPostDetail appears exactly
            // when ServiceType says SMART_POST because of a hub.
            if (this.hubId.Length() > 0)
            {
                this.WriteSmartPostDetail(writer);
            }
            this.WriteLabelSpecification(writer);
            writer.WriteElement("RateRequestTypes", this.ReservedName(this.GetRateRequestType()));
            // MasterTrackingId is sent only for shipments with more than one package, and only
            // once a master tracking number is held. A single-package shipment never gets it, even
            // when a number is held.
            if (this.packages.Size() > 1 && LengthOf(this.GetMasterTrackingNumber()) != 0)
            {
                writer.Append("<MasterTrackingId>\r\n");
                writer.WriteElement("FormId", this.GetMasterFormId());
                writer.WriteElement("TrackingNumber", this.GetMasterTrackingNumber());
                writer.Append("</MasterTrackingId>\r\n");
            }
            checked
            {
                // PackageCount is the total number of packages, even though only the package at
                // packageIndex is described below.
                writer.WriteIntElement("PackageCount", this.packages.Size());
                this.WriteRequestedPackage(writer, packageIndex);
                writer.Append("</RequestedShipment>\r\n");
                this.WriteSoapEnvelopeEnd(writer, this.GetShipRequestName());
            }
        }

        /// <summary>
        /// Chooses the SOAP operation name: CreatePendingShipmentRequest when the shipment is
        /// pending, otherwise ProcessShipmentRequest. The same name opens and closes the envelope.
        /// </summary>
        private string GetShipRequestName()
        {
            string result;
            if (this.IsPendingShipment())
            {
                result = "CreatePendingShipmentRequest";
            }
            else
            {
                result = "ProcessShipmentRequest";
            }
            return result;
        }

        /// <summary>
        /// Writes SpecialServicesRequested only when at least one special-service flag is set. With
        /// flags equal to 0, the whole block, including every detail writer, is skipped.
        /// </summary>
        private void WriteSpecialServices(XmlRequestWriter writer)
        {
            checked
            {
                if (this.specialServiceFlags != 0L)
                {
                    writer.Append("<SpecialServicesRequested>\r\n");
                    // The type list comes first, then the detail blocks.
                    // WriteHomeDeliveryPremiumDetail checks its own flag, and COD is checked here,
                    // so each of these writes only for a flag that is set.
                    this.WriteSpecialServiceTypes(writer);
                    if ((this.specialServiceFlags & FlagValues.CollectOnDelivery) != 0L)
                    {
                        this.WriteCodDetail(writer, -1);
                    }
                    this.WriteHoldAtLocationDetail(writer);
                    this.WriteEmailNotificationDetail(writer);
                    this.WriteReturnShipmentDetail(writer);
                    this.WriteDryIceDetail(writer);
                    this.WriteHomeDeliveryPremiumDetail(writer);
                    this.WriteFreightGuaranteeDetail(writer);
                    writer.Append("</SpecialServicesRequested>\r\n");
                }
            }
        }

        /// <summary>
        /// Writes one SpecialServiceTypes element for each set flag, in the fixed order below. For
        /// example, flags with CallBeforeDelivery and SaturdayDelivery set produce
        /// CALL_BEFORE_DELIVERY and then SATURDAY_DELIVERY.
        /// </summary>
        private void WriteSpecialServiceTypes(XmlRequestWriter writer)
        {
            checked
            {
                if ((this.specialServiceFlags & FlagValues.BrokerSelectOption) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>BROKER_SELECT_OPTION</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.CallBeforeDelivery) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>CALL_BEFORE_DELIVERY</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.DangerousGoods) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>DANGEROUS_GOODS</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.DoNotBreakDownPallets) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>DO_NOT_BREAK_DOWN_PALLETS</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.DoNotStackPallets) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>DO_NOT_STACK_PALLETS</SpecialServiceTypes>\r\n");
                }
                // DRY_ICE needs both the flag and a GetServiceCode() result of 0. With the flag
                // set and any other service code, no DRY_ICE type is written.
                if ((this.specialServiceFlags & FlagValues.DryIce) != 0L && this.GetServiceCode() == 0)
                {
                    writer.Append("<SpecialServiceTypes>DRY_ICE</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.EastCoastSpecial) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>EAST_COAST_SPECIAL</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.EmailNotification) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>EMAIL_NOTIFICATION</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.Food) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>FOOD</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.FreightGuarantee) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>FREIGHT_GUARANTEE</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.FutureDayShipment) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>FUTURE_DAY_SHIPMENT</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.HoldAtLocation) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>HOLD_AT_LOCATION</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.HomeDeliveryPremium) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>HOME_DELIVERY_PREMIUM</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.InsideDelivery) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>INSIDE_DELIVERY</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.InsidePickup) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>INSIDE_PICKUP</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.LiftgateDelivery) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>LIFTGATE_DELIVERY</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.LiftgatePickup) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>LIFTGATE_PICKUP</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.LimitedAccessDelivery) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>LIMITED_ACCESS_DELIVERY</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.LimitedAccessPickup) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>LIMITED_ACCESS_PICKUP</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.PendingShipment) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>PENDING_SHIPMENT</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.Poison) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>POISON</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.ProtectionFromFreezing) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>PROTECTION_FROM_FREEZING</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.ReturnShipment) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>RETURN_SHIPMENT</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.SaturdayDelivery) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>SATURDAY_DELIVERY</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.SaturdayPickup) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>SATURDAY_PICKUP</SpecialServiceTypes>\r\n");
                }
                if ((this.specialServiceFlags & FlagValues.TopLoad) != 0L)
                {
                    writer.Append("<SpecialServiceTypes>TOP_LOAD</SpecialServiceTypes>\r\n");
                }
            }
        }

        /// <summary>
        /// Writes the premium delivery detail only when the HomeDeliveryPremium flag is set. For
        /// example, type 1 with no phone set produces the type, Date, DeliveryInstructions, and the
        /// recipient's phone as PhoneNumber. Type 2 produces only the type and the instructions.
        /// </summary>
        private void WriteHomeDeliveryPremiumDetail(XmlRequestWriter writer)
        {
            if ((this.specialServiceFlags & FlagValues.HomeDeliveryPremium) != 0L)
            {
                writer.Append("<HomeDeliveryPremiumDetail>\r\n");
                // The premium type number is turned into text by PackageTypeName.
                writer.WriteElement("HomeDeliveryPremiumType", this.PackageTypeName(this.homeDeliveryPremiumType));
                checked
                {
                    if (this.homeDeliveryPremiumType == 1)
                    {
                        writer.WriteTextElement("Date", this.deliveryDate.GetText(), true);
                    }
                    writer.WriteElement("DeliveryInstructions", this.GetDeliveryInstructions());
                    // The phone is copied into the phoneNumber field itself, not just into the
                    // XML. It therefore stays in place for later packages and requests until it is
                    // reset.
                    if ((this.homeDeliveryPremiumType == 1 || this.homeDeliveryPremiumType == 0) && LengthOf(this.phoneNumber.GetText()) == 0)
                    {
                        this.phoneNumber.SetText(this.RecipientContact.GetPhone());
                    }
                    if (this.homeDeliveryPremiumType == 1 || this.homeDeliveryPremiumType == 0)
                    {
                        writer.WriteTextElement("PhoneNumber", this.phoneNumber.GetText(), true);
                    }
                    writer.Append("</HomeDeliveryPremiumDetail>\r\n");
                }
            }
        }

        public string GetAccountNumber()
        {
            return this.AccountStore.GetText();
        }

        public int GetDropoffType()
        {
            return this.dropoffType;
        }

        /// <summary>
        /// Reads the packaging type of package 0 through FilingType. At least one package must
        /// exist, because index 0 is read without a check.
        /// </summary>
        public int GetFirstPackagePackagingType()
        {
            checked
            {
                ExportRecord record = (ExportRecord)this.packages.GetItem(0);
                return record.FilingType();
            }
        }

        public string GetDeliveryDate()
        {
            return this.deliveryDate.GetText();
        }

        public string GetPhoneNumber()
        {
            return this.phoneNumber.GetText();
        }

        public int GetHomeDeliveryPremiumType()
        {
            return this.homeDeliveryPremiumType;
        }

        /// <summary>
        /// Applies one packaging type to every package. This keeps the first package, which is what
        /// the request reports, in step with the rest.
        /// </summary>
        public void SetAllPackagingTypes(int packagingType)
        {
            checked
            {
                int lastIndex = this.packages.Size() - 1;
                int index = 0;
                while (index <= lastIndex)
                {
                    ExportRecord record = (ExportRecord)this.packages.GetItem(index);
                    record.SetPackagingType(packagingType);
                    index++;
                }
            }
        }

        public void SetAccountNumber(string value)
        {
            this.AccountStore.SetText(value);
        }

        public void SetDropoffType(int value)
        {
            this.dropoffType = value;
        }

        /// <summary>
        /// The date is sent only when the premium type is 1.
        /// </summary>
        public void SetDeliveryDate(string value)
        {
            this.deliveryDate.SetText(value);
        }

        public void SetPhoneNumber(string value)
        {
            this.phoneNumber.SetText(value);
        }

        /// <summary>
        /// No range check happens here. Values other than 0 and 1 simply drop the Date and
        /// PhoneNumber elements.
        /// </summary>
        public void SetHomeDeliveryPremiumType(int value)
        {
            this.homeDeliveryPremiumType = value;
        }

        public void SetRmaNumber(string value)
        {
            this.rmaNumber.SetText(value);
        }

        public void SetRmaReason(string value)
        {
            this.rmaReason.SetText(value);
        }

        /// <summary>
        /// Accepts 0 and the listed service codes, and raises error 528 for anything else before
        /// changing state. Codes 15 and 16 set shipmentCounter to 2, and every other accepted code
        /// sets it to 1. For example, 16 gives counter 2 and serviceType 16, while 10 gives counter
        /// 1.
        /// </summary>
        public void SetDomesticServiceType(int value)
        {
            checked
            {
                if (value != 0 && value != 10 && value != 11 && value != 26 && value != 12 && value != 13 && value != 27 && value != 14 && value != 17 && value != 18 && value != 19 && value != 28 && value != 30 && value != 31 && value != 15 && value != 16)
                {
                    throw new EngineException(528, "FedEx domestic service type is invalid.");
                }
                if (value == 15 || value == 16)
                {
                    this.shipmentCounter = 2;
                }
                else
                {
                    this.shipmentCounter = 1;
                }
                this.serviceType = value;
            }
        }

        public void SetMerchantPhoneNumber(string value)
        {
            this.merchantPhoneNumber.SetText(value);
        }

        /// <summary>
        /// Changes options in place before a request is built, and reports each change through
        /// OnNotification. The first two messages are appended to notificationText, so each
        /// notification carries all text gathered so far. The home-delivery service message uses
        /// SetText and replaces that text. For example, service 15 with dry ice and packaging 12:
        /// the first check sets every package to 31 and notifies, and the dry-ice check then sees
        /// 31 and does nothing.
        /// </summary>
        private void AdjustShipmentOptions()
        {
            checked
            {
                // The currency becomes CAD only when both the shipper and the recipient country
                // compare equal to "CA".
                if (this.CompareText(this.ShipperAddress.GetCountryCode(), "CA") == 0 && this.CompareText(this.RecipientAddress.GetCountryCode(), "CA") == 0)
                {
                    this.SetCurrencyCode("CAD");
                }
                // Services 15 through 19 need packaging code 31. The packages are changed only
                // when the first one is not already 31.
                if ((this.serviceType == 15 || this.serviceType == 16 || this.serviceType == 17 || this.serviceType == 18 || this.serviceType == 19) && this.GetFirstPackagePackagingType() != 31)
                {
                    this.SetAllPackagingTypes(31);
                    this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for selected service type. \r\n");
                    this.OnNotification(this.notificationText.GetText());
                }
                if ((this.specialServiceFlags & FlagValues.DryIce) != 0L && this.GetFirstPackagePackagingType() != 31)
                {
                    this.SetAllPackagingTypes(31);
                    this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for Dry Ice shipment(s). \r\n");
                    this.OnNotification(this.notificationText.GetText());
                }
                // Home delivery premium forces service 16, needs a residential recipient and needs
                // packaging 31.
                if ((this.specialServiceFlags & FlagValues.HomeDeliveryPremium) != 0L)
                {
                    if (this.serviceType != 16)
                    {
                        this.serviceType = 16;
                        // SetText drops any packaging message gathered above, so this notification
                        // starts fresh.
                        this.notificationText.SetText("HD special service you selected is available for Ground Home Delivery Premium service type only. Service type was automatically changed to Ground Home Delivery type. \r\n");
                        this.OnNotification(this.notificationText.GetText());
                    }
                    // The error is raised after the service type, and possibly the packaging, has
                    // already been changed. Those changes are not undone when it fails.
                    if (!this.RecipientAddress.IsResidential())
                    {
                        throw new EngineException(528, "Ground Home Delivery must be designated as residential delivery.");
                    }
                    if (this.GetFirstPackagePackagingType() != 31)
                    {
                        this.SetAllPackagingTypes(31);
                        this.notificationText.Append("Packaging type was automatically changed to 'Your Packaging' type as the only option for Ground Home Delivery. ");
                        this.OnNotification(this.notificationText.GetText());
                    }
                }
            }
        }

        /// <summary>
        /// Builds a pickup request under the pickup v5 namespace, sends it straight away, and
        /// returns the text that ReadPickupResponse writes into response. It uses the same
        /// authentication block as the ship requests but none of the package loop.
        /// </summary>
        public string BuildPickupRequest()
        {
            string response = "";
            XmlRequestWriter writer = new XmlRequestWriter();
            this.WriteSoapEnvelopeStart(writer, "CreatePickupRequest", "http://fedex.com/ws/pickup/v5");
            this.WriteWebAuthenticationDetail(writer);
            this.WritePickupDetail(writer);
            this.WriteSoapEnvelopeEnd(writer, "CreatePickupRequest");
            this.SendRequest(writer.GetText());
            this.ReadPickupResponse(ref response);
            return response;
        }

        /// <summary>
        /// Writes ExpressFreightDetail only when expressFreightMode is 1 and serviceType is one of
        /// 17, 18, 19, 28, 24 or 23. Every other combination writes nothing.
        /// </summary>
        protected internal override void WriteExpressFreightDetail(XmlRequestWriter writer)
        {
            checked
            {
                if (this.expressFreightMode == 1 && (this.serviceType == 17 || this.serviceType == 18 || this.serviceType == 19 || this.serviceType == 28 || this.serviceType == 24 || this.serviceType == 23))
                {
                    // The dimensions come from package 0 only: LineCount as length, Priority as
                    // width and VersionNumber as height, in the units from GetLengthUnit.
                    ExportRecord record = (ExportRecord)this.packages.GetItem(0);
                    writer.Append("<ExpressFreightDetail>\r\n");
                    // The service number is turned into text by ContactTypeName, not by
                    // GetServiceTypeName.
                    writer.WriteElement("Service", this.ContactTypeName(this.serviceType));
                    writer.WriteElement("BookingNumber", this.GetBookingNumber());
                    writer.Append("<Dimensions>\r\n");
                    writer.WriteIntElement("Length", record.LineCount());
                    writer.WriteIntElement("Width", record.Priority());
                    writer.WriteIntElement("Height", record.VersionNumber());
                    writer.WriteElement("Units", this.GetLengthUnit());
                    writer.Append("</Dimensions>\r\n");
                    writer.WriteElement("TruckType", this.SignatureTypeName(this.truckType));
                    writer.WriteElement("TrailerSize", this.EmailTypeName(this.trailerSize));
                    writer.Append("</ExpressFreightDetail>\r\n");
                }
            }
        }

        /// <summary>
        /// Handles a named field as either a get, which returns the value as a string, or a set,
        /// which stores it and falls through to return "". Integer values are turned into text by
        /// joining them to "". Names not matched here go to the base handler.
        /// </summary>
        protected internal override string ReadFreightField(FieldReader field)
        {
            if (field.Is("RMANumber"))
            {
                if (field.IsGet())
                {
                    return this.GetRmaNumber();
                }
                this.SetRmaNumber(field.StringValue());
            }
            else if (field.Is("RMAReason"))
            {
                if (field.IsGet())
                {
                    return this.GetRmaReason();
                }
                this.SetRmaReason(field.StringValue());
            }
            else if (field.Is("MerchantPhoneNumber"))
            {
                if (field.IsGet())
                {
                    return this.GetMerchantPhoneNumber();
                }
                // This field is set from RawValue, while the other text fields use StringValue.
                this.SetMerchantPhoneNumber(field.RawValue());
            }
            else if (field.Is("FreightAccountNumber"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAccountNumber();
                }
                this.freightAccount.SetAccountNumber(field.StringValue());
            }
            else if (field.Is("FreightClientDiscountPercent"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetClientDiscountPercent();
                }
                this.freightAccount.SetClientDiscountPercent(field.StringValue());
            }
            else if (field.Is("FreightCollectTermsType"))
            {
                if (field.IsGet())
                {
                    return "" + this.freightAccount.GetCollectTermsType();
                }
                this.freightAccount.SetCollectTermsType(field.IntValue());
            }
            else if (field.Is("FreightComment"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetComment();
                }
                this.freightAccount.SetComment(field.StringValue());
            }
            else if (field.Is("FreightDeclaredValue"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetDeclaredValue();
                }
                this.freightAccount.SetDeclaredValue(field.StringValue());
            }
            else if (field.Is("FreightDeclaredValueUnits"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetDeclaredValueUnits();
                }
                this.freightAccount.SetDeclaredValueUnits(field.StringValue());
            }
            else if (field.Is("FreightHazardousMaterialsOfferor"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetHazardousMaterialsOfferor();
                }
                this.freightAccount.SetHazardousMaterialsOfferor(field.StringValue());
            }
            else if (field.Is("FreightLiabilityCoverageAmount"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetLiabilityCoverageAmount();
                }
                this.freightAccount.SetLiabilityCoverageAmount(field.StringValue());
            }
            else if (field.Is("FreightLiabilityCoverageType"))
            {
                if (field.IsGet())
                {
                    return "" + this.freightAccount.GetLiabilityCoverageType();
                }
                this.freightAccount.SetLiabilityCoverageType(field.IntValue());
            }
            else if (field.Is("FreightPalletWeight"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetPalletWeight();
                }
                this.freightAccount.SetPalletWeight(field.StringValue());
            }
            else if (field.Is("FreightRole"))
            {
                if (field.IsGet())
                {
                    return "" + this.freightAccount.GetRole();
                }
                this.freightAccount.SetRole(field.IntValue());
            }
            else if (field.Is("FreightShipmentLength"))
            {
                if (field.IsGet())
                {
                    return "" + this.freightAccount.GetShipmentLength();
                }
                this.freightAccount.SetShipmentLength(field.IntValue());
            }
            else if (field.Is("FreightShipmentWidth"))
            {
                if (field.IsGet())
                {
                    return "" + this.freightAccount.GetShipmentWidth();
                }
                this.freightAccount.SetShipmentWidth(field.IntValue());
            }
            else if (field.Is("FreightShipmentHeight"))
            {
                if (field.IsGet())
                {
                    return "" + this.freightAccount.GetShipmentHeight();
                }
                this.freightAccount.SetShipmentHeight(field.IntValue());
            }
            else if (field.Is("FreightTotalHandlingUnits"))
            {
                if (field.IsGet())
                {
                    return "" + this.freightAccount.GetTotalHandlingUnits();
                }
                this.freightAccount.SetTotalHandlingUnits(field.IntValue());
            }
            else if (field.Is("FreightBillingPersonName"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingPersonName();
                }
                this.freightAccount.SetBillingPersonName(field.StringValue());
            }
            else if (field.Is("FreightBillingCompanyName"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingCompanyName();
                }
                this.freightAccount.SetBillingCompanyName(field.StringValue());
            }
            else if (field.Is("FreightBillingPhone"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingPhone();
                }
                this.freightAccount.SetBillingPhone(field.StringValue());
            }
            else if (field.Is("FreightBillingFax"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingFax();
                }
                this.freightAccount.SetBillingFax(field.StringValue());
            }
            else if (field.Is("FreightBillingEmail"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingEmail();
                }
                this.freightAccount.SetBillingEmail(field.StringValue());
            }
            else if (field.Is("FreightBillingAddress1"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingAddress1();
                }
                this.freightAccount.SetBillingAddress1(field.StringValue());
            }
            else if (field.Is("FreightBillingAddress2"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingAddress2();
                }
                this.freightAccount.SetBillingAddress2(field.StringValue());
            }
            else if (field.Is("FreightBillingCity"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingCity();
                }
                this.freightAccount.SetBillingCity(field.StringValue());
            }
            else if (field.Is("FreightBillingState"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingState();
                }
                this.freightAccount.SetBillingState(field.StringValue());
            }
            else if (field.Is("FreightBillingCountryCode"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingCountryCode();
                }
                this.freightAccount.SetBillingCountryCode(field.StringValue());
            }
            else if (field.Is("FreightBillingZipCode"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetBillingZipCode();
                }
                this.freightAccount.SetBillingZipCode(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingAccountNumber"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingAccountNumber();
                }
                this.freightAccount.SetAlternateBillingAccountNumber(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingPersonName"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingPersonName();
                }
                this.freightAccount.SetAlternateBillingPersonName(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingCompanyName"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingCompanyName();
                }
                this.freightAccount.SetAlternateBillingCompanyName(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingStreetAddress"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingStreetAddress();
                }
                this.freightAccount.SetAlternateBillingStreetAddress(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingCity"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingCity();
                }
                this.freightAccount.SetAlternateBillingCity(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingState"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingState();
                }
                this.freightAccount.SetAlternateBillingState(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingCountryCode"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingCountryCode();
                }
                this.freightAccount.SetAlternateBillingCountryCode(field.StringValue());
            }
            else if (field.Is("FreightAlternateBillingZipCode"))
            {
                if (field.IsGet())
                {
                    return this.freightAccount.GetAlternateBillingZipCode();
                }
                this.freightAccount.SetAlternateBillingZipCode(field.StringValue());
            }
            else if (field.Is("FreightItemCount"))
            {
                if (field.IsGet())
                {
                    return "" + this.Items.Size();
                }
                // A set resizes Items to the requested count. A smaller count shrinks the list
                // with SetSize. A larger count adds new CommodityItem entries: with 2 items and a
                // request for 5, the loop runs for 5, 4 and 3 and adds three. An equal count
                // changes nothing.
                int currentCount = this.Items.Size();
                int requestedCount = field.IntValue();
                if (currentCount > requestedCount)
                {
                    this.Items.SetSize(field.IntValue());
                }
                else
                {
                    for (int index = requestedCount; index > currentCount; index--)
                    {
                        CommodityItem item = new CommodityItem();
                        this.Items.Add(item);
                    }
                }
            }
            else if (field.Is("FreightItemClass"))
            {
                if (field.IsGet())
                {
                    // The item fields pick an entry by field.Index() with no range check here.
                    // Each name is tied to a CommodityItem member as written: PackagingType to
                    // ItemCount, Length to HsCodeCount, Height to Priority, Width to
                    // SequenceNumber and Volume to ImporterReference.
                    return ((CommodityItem)this.Items.GetItem(field.Index())).GetCommodityCode();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetCommodityCode(field.StringValue());
            }
            else if (field.Is("FreightItemPackagingType"))
            {
                if (field.IsGet())
                {
                    return "" + ((CommodityItem)this.Items.GetItem(field.Index())).GetItemCount();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetItemCount(field.IntValue());
            }
            else if (field.Is("FreightItemDescription"))
            {
                if (field.IsGet())
                {
                    return ((CommodityItem)this.Items.GetItem(field.Index())).GetDescription();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetDescription(field.StringValue());
            }
            else if (field.Is("FreightItemWeight"))
            {
                if (field.IsGet())
                {
                    return ((CommodityItem)this.Items.GetItem(field.Index())).GetUnitWeight();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetUnitWeight(field.StringValue());
            }
            else if (field.Is("FreightItemLength"))
            {
                if (field.IsGet())
                {
                    return "" + ((CommodityItem)this.Items.GetItem(field.Index())).GetHsCodeCount();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetHsCodeCount(field.IntValue());
            }
            else if (field.Is("FreightItemHeight"))
            {
                if (field.IsGet())
                {
                    return "" + ((CommodityItem)this.Items.GetItem(field.Index())).GetPriority();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetPriority(field.IntValue());
            }
            else if (field.Is("FreightItemWidth"))
            {
                if (field.IsGet())
                {
                    return "" + ((CommodityItem)this.Items.GetItem(field.Index())).GetSequenceNumber();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetSequenceNumber(field.IntValue());
            }
            else if (field.Is("FreightItemVolume"))
            {
                if (field.IsGet())
                {
                    return "" + ((CommodityItem)this.Items.GetItem(field.Index())).GetImporterReference();
                }
                ((CommodityItem)this.Items.GetItem(field.Index())).SetImporterReference(field.StringValue());
            }
            else
            {
                // Only names none of the branches above match reach the base handler. Its result
                // is returned unchanged.
                return base.ReadFreightField(field);
            }
            // Every set path ends here, so a set always returns an empty string.
            return "";
        }

        /// <summary>
        /// Forwards a message to the owner only when no NotificationHandler is set and the owner
        /// implements IShipComponent2. In every other case the message is dropped here.
        /// </summary>
        public override void OnNotification(string message)
        {
            if (this.NotificationHandler != null || this.Notifier == null)
            {
                return;
            }
            this.Notifier.FireNotification(message);
        }
    }

}
