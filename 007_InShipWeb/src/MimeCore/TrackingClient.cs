/*
 * Builds tracking, notification and signature-proof request documents, sends them, and turns the
 * replies into per-detail lists, event records and addresses the caller can read back. Each public
 * request method sets requestType first, writes its envelope and body, sends, checks the fault
 * paths, and ends with ProcessReply, which picks its reply paths by requestType. After
 * TrackPackage, SetTrackDetailIndex chooses which detail the per-detail getters return, because
 * this class's GetShipDate returns that index. ResetRequest, run by the constructor, clears the
 * shared request state between uses.
 */
using System;

namespace MimeCore
{
    internal sealed class TrackingClient : FedExShipRequest
    {

  /// <summary>
  /// Selects the PackageIdentifier type sent by TrackPackage; CountryName accepts only 0 through
  /// 16, and a nonzero value also enables the account number and destination elements.
  /// </summary>
  private int identifierType;
  /// <summary>
  /// Parsed from the reply's PackageCount by ProcessReply, or set to 0 when that value is not
  /// present.
  /// </summary>
  private int packageCount;
  /// <summary>
  /// Slot read by every per-detail getter, and the detail whose events ParseEvents reads.
  /// </summary>
  private int trackDetailIndex;

  private Address2 sender = new Address2();
  private AddressData originAddress = new AddressData();
  private AddressData destinationAddress = new AddressData();
  /// <summary>
  /// RequestRecord entries, one per scan event, appended by ParseEvents.
  /// </summary>
  protected internal ObjectList events = new ObjectList();
  /// <summary>
  /// StatusRecord entries; the notification and fax requests cast items back to StatusRecord.
  /// </summary>
  protected internal ObjectList recipients = new ObjectList();
  private TextBuffer carrierName = new TextBuffer();
  private TextBuffer estimatedPickup = new TextBuffer();
  private TextBuffer requestType = new TextBuffer();
  private TextBuffer shipDateRangeEnd = new TextBuffer();
  private TextBuffer shipDateRangeBegin = new TextBuffer();
  private TextBuffer accountNumber = new TextBuffer();
  private TextBuffer reservedText1 = new TextBuffer();
  private TextBuffer reservedText2 = new TextBuffer();
  /// <summary>
  /// Filled in parallel by ParseTrackDetails, each list holding one entry per track detail at the
  /// same index.
  /// </summary>
  private CodeList estimatedDeliveries = new CodeList();
  private CodeList actualDeliveries = new CodeList();
  private CodeList deliveryLocations = new CodeList();
  private CodeList statusDescriptions = new CodeList();
  private CodeList notifications = new CodeList();
  private CodeList packagings = new CodeList();
  private CodeList otherIdentifiers = new CodeList();
  private CodeList serviceInfos = new CodeList();
  private CodeList signatureNames = new CodeList();
  private CodeList trackingNumbers = new CodeList();
  private CodeList packageWeights = new CodeList();
  /// <summary>
  /// Set from the owner when it implements IComponentHost, otherwise null.
  /// </summary>
  private IComponentHost listener;


  public TrackingClient(object owner, object context) : base(owner, context)
  {
    // If ResetRequest throws EngineException it is swallowed, and the listener assignment after it
    // is skipped, leaving listener null.
    try
    {
      this.ResetRequest();
      listener = owner as IComponentHost;
    }
    catch (EngineException) { }
  }


  /// <summary>
  /// These accessors return the live objects rather than copies, so changes a caller makes are seen
  /// by the next request.
  /// </summary>
  public ObjectList GetClientAccount()
  {
    return recipients;
  }
  public ObjectList IsCertify()
  {
    return events;
  }
  public AddressData GetCurrencyCode()
  {
    return destinationAddress;
  }
  public AddressData GetServerUrl()
  {
    return originAddress;
  }
  public Address2 GetAlternateKey()
  {
    return sender;
  }

  public void SetDestinationAddress(AddressData address)
  {
    destinationAddress = address;
  }

  public void SetSender(Address2 address)
  {
    this.sender = address;
  }
  public string GetAlternatePassword()
  {
    return carrierName.q();
  }
  public string GetAlternateProductId()
  {
    return estimatedPickup.q();
  }
  public int GetRequestXml()
  {
    return identifierType;
  }
  public int GetResponseXml()
  {
    return packageCount;
  }
  public int GetShipDate()
  {
    return trackDetailIndex;
  }
  public string GetShipTime()
  {
    return shipDateRangeEnd.q();
  }
  public string GetLengthUnit()
  {
    return shipDateRangeBegin.q();
  }
  public string GetApiVersion()
  {
    return accountNumber.q();
  }
  /// <summary>
  /// Accepts 0 through 16 inclusive; for example 17 or -1 throws EngineException 528 and leaves
  /// identifierType unchanged.
  /// </summary>
  public void CountryName(int type)
  {
    if (!(0 <= type && type < 17))
    {
      throw new EngineException(528, "Identifier Type is invalid.");
    }
    identifierType = type;
  }
  public void SetTrackDetailIndex(int index)
  {
    trackDetailIndex = index;
  }
  public void SetShipDateRangeBegin(string value)
  {
    shipDateRangeBegin.SetText(value);
  }
  public void SetShipDateRangeEnd(string value)
  {
    shipDateRangeEnd.SetText(value);
  }
  public void WeightUnitCode(string value)
  {
    accountNumber.SetText(value);
  }
  /// <summary>
  /// Joins the track reply path with TrackDetails before the lookup; without SOAP, for /CarrierCode
  /// this passes /TrackReply/TrackDetails and /CarrierCode to MO.
  /// </summary>
  private string GetTrackDetailValue(string path)
  {
    TextBuffer detailPath = new TextBuffer();
    detailPath.Append(TrackReplyPath());
    detailPath.Append("TrackDetails");
    return MO(detailPath.q(), path);
  }
  private string GetNotificationValue(string path)
  {
    return MO(NotificationReplyPath(), path);
  }
  private int CountOtherIdentifiers(int detail)
  {
    int identifiersPosition = T(TrackReplyPath(), "TrackDetails", detail + 1) + 1;
    return K(TrackReplyPath(), "OtherIdentifiers", identifiersPosition - 1);
  }
  private string GetOtherIdentifierValue(string path, int index, int detail)
  {
    int detailPosition = T(TrackReplyPath(), "TrackDetails", detail + 1);
    avi.LT(TrackReplyPath());
    return j(TrackReplyPath(), detailPosition - 1, d(TrackReplyPath(), detailPosition, "OtherIdentifiers", index + 1) - 1, path);
  }
  /// <summary>
  /// Reads every track detail in the reply into the parallel CodeLists, so slot n in each list
  /// belongs to detail n. Each list is first given the detail count through Ly, then every detail's
  /// offset is found and its fields stored with I.
  /// </summary>
  private void ParseTrackDetails()
  {
    string replyPath = TrackReplyPath();
    int detailCount = MM(replyPath, "TrackDetails");
    int detailOffset = 0;
    serviceInfos.Ly(detailCount);
    packagings.Ly(detailCount);
    notifications.Ly(detailCount);
    trackingNumbers.Ly(detailCount);
    estimatedDeliveries.Ly(detailCount);
    actualDeliveries.Ly(detailCount);
    deliveryLocations.Ly(detailCount);
    signatureNames.Ly(detailCount);
    statusDescriptions.Ly(detailCount);
    packageWeights.Ly(detailCount);
    otherIdentifiers.Ly(detailCount);
    for (int detail = 0; detail < detailCount; detail++)
    {
			TextBuffer scratch = new TextBuffer();
			// The detail number goes to T one-based, and its result minus one is the offset used
			// with S.
			detailOffset = T(replyPath, "TrackDetails", detail + 1) - 1;
      serviceInfos.I(detail, S(replyPath, detailOffset, "/ServiceInfo"));
      packagings.I(detail, S(replyPath, detailOffset, "/Packaging"));
      notifications.I(detail, S(replyPath, detailOffset, "/Notification"));
      trackingNumbers.I(detail, S(replyPath, detailOffset, "/TrackingNumber"));
      estimatedDeliveries.I(detail, TruncateToTen(S(replyPath, detailOffset, "/EstimatedDeliveryTimestamp"), scratch));
      actualDeliveries.I(detail, TruncateToTen(S(replyPath, detailOffset, "/ActualDeliveryTimestamp"), scratch));
      deliveryLocations.I(detail, S(replyPath, detailOffset, "/DeliveryLocationDescription"));
      signatureNames.I(detail, S(replyPath, detailOffset, "/DeliverySignatureName"));
      statusDescriptions.I(detail, S(replyPath, detailOffset, "/StatusDescription"));
      packageWeights.I(detail, S(replyPath, detailOffset, "/PackageWeight/Value"));
      // Joins this detail's other identifiers as Type: Value pairs separated by semicolons; for
      // two identifiers A/1 and B/2 the stored text is A: 1; B: 2.
      TextBuffer identifiers = new TextBuffer();
      // CountOtherIdentifiers is evaluated again in the loop test and in the separator test on
      // every pass.
      for (int index = 0; index < CountOtherIdentifiers(detail); index++)
      {
        identifiers.Append(this.GetOtherIdentifierValue("/Type", index, detail));
        identifiers.Append(": ");
        identifiers.Append(this.GetOtherIdentifierValue("/Value", index, detail));
        // The separator is skipped after the last pair, so the text never ends in a semicolon.
        if (index < CountOtherIdentifiers(detail) - 1)
        {
          identifiers.Append("; ");
        }
      }
      otherIdentifiers.I(detail, identifiers.q());
    }
  }
  /// <summary>
  /// Each getter from here on reads its list at GetShipDate, which returns trackDetailIndex, so its
  /// value depends on the last SetTrackDetailIndex call; this one returns the actualDeliveries
  /// entry and the next one the estimatedDeliveries entry.
  /// </summary>
  public string GetNotificationText()
  {
    return actualDeliveries.Lr(GetShipDate());
  }
  public string GetPackageCount()
  {
    return estimatedDeliveries.Lr(GetShipDate());
  }
  public string GetDryIceWeight()
  {
    return deliveryLocations.Lr(GetShipDate());
  }
  public string GetSpecialServiceFlags()
  {
    return statusDescriptions.Lr(GetShipDate());
  }
  public string GetPackages()
  {
    return packagings.Lr(GetShipDate());
  }
  public string ValidateRequest()
  {
    return otherIdentifiers.Lr(GetShipDate());
  }
  public string CountDryIcePackages()
  {
    return serviceInfos.Lr(GetShipDate());
  }
  public string GetDeliverySignatureName()
  {
    return signatureNames.Lr(GetShipDate());
  }
  public string GetTrackingNumber()
  {
    return trackingNumbers.Lr(GetShipDate());
  }
  public string GetPackageWeight()
  {
    return packageWeights.Lr(GetShipDate());
  }
  /// <summary>
  /// Appends one RequestRecord per event of the detail selected by trackDetailIndex; it never
  /// clears events itself, so TrackPackage clears the list before calling it.
  /// </summary>
  private void ParseEvents()
  {
    string replyPath = TrackReplyPath();
    int detailPosition = 0;
    int eventOffset = 0;
    int detailOffset = 0;
    int eventsPosition = T(replyPath, "TrackDetails", GetShipDate() + 1) + 1;
    int eventCount = K(replyPath, "Events", eventsPosition - 1);
    for (int index = 0; index < eventCount; index++)
    {
      RequestRecord trackEvent = new RequestRecord();
      detailPosition = T(replyPath, "TrackDetails", GetShipDate() + 1);
      detailOffset = detailPosition - 1;
      eventOffset = d(replyPath, detailPosition, "Events", index + 1) - 1;
			TextBuffer scratch = new TextBuffer();
			// The RequestRecord setters serve as slots: Query and Boundary take the timestamp
			// through TruncateToTen and TruncateToEleven, Fragment the exception description,
			// Charset the event description, Username and Password the street lines, Host the
			// city, Cookie the state, Path the country and Realm the postal code.
			trackEvent.SetQuery(TruncateToTen(j(replyPath, detailOffset, eventOffset, "/Timestamp"), scratch));
      trackEvent.SetBoundary(TruncateToEleven(j(replyPath, detailOffset, eventOffset, "/Timestamp"), scratch));
      trackEvent.SetFragment(j(replyPath, detailOffset, eventOffset, "/StatusExceptionDescription"));
      trackEvent.SetCharset(j(replyPath, detailOffset, eventOffset, "/EventDescription"));
      trackEvent.SetUsername(j(replyPath, detailOffset, eventOffset, "/Address/StreetLines"));
      trackEvent.SetPassword(j(replyPath, detailOffset, eventOffset, "/Address/StreetLines"));
      trackEvent.SetHost(j(replyPath, detailOffset, eventOffset, "/Address/City"));
      trackEvent.SetCookie(j(replyPath, detailOffset, eventOffset, "/Address/StateOrProvinceCode"));
      trackEvent.SetPath(j(replyPath, detailOffset, eventOffset, "/Address/CountryCode"));
      trackEvent.SetRealm(j(replyPath, detailOffset, eventOffset, "/Address/PostalCode"));
      events.Add(trackEvent);
    }
  }

  /// <summary>
  /// Fills carrierName, shipDate, estimatedPickup, apiVersion and packageCount from the last reply.
  /// The carrier code and ship date come from the track path for TRACK and from the notification
  /// path for NOTIFICATION; for any other requestType, such as SPOD, the code stays empty and
  /// carrierName is cleared. Estimated pickup, shipment weight and package count are read from the
  /// track path whatever the request type.
  /// </summary>
  public void ProcessReply()
  {
		TextBuffer carrierCode = new TextBuffer();
		TextBuffer scratch = new TextBuffer();
    carrierCode.SetText("");
    if (I(requestType.q(), "TRACK") == 0)
    {
      carrierCode.SetText(GetTrackDetailValue("/CarrierCode"));
      shipDate.SetText(TruncateToTen(GetTrackDetailValue("/ShipTimestamp"), scratch));
    }
    if (I(requestType.q(), "NOTIFICATION") == 0)
    {
      carrierCode.SetText(GetNotificationValue("Packages/CarrierCode"));
      shipDate.SetText(TruncateToTen(GetNotificationValue("Packages/ShipDate"), scratch));
    }
    // Carrier codes match case-insensitively, so fdxg gives the same name as FDXG; an unknown code
    // clears carrierName.
    if (carrierCode.EqualsIgnoreCase("FDXG"))
    {
      carrierName.SetText("FedEx Ground");
    }
    else if (carrierCode.EqualsIgnoreCase("FDXE"))
    {
      carrierName.SetText("FedEx Express");
    }
    else if (carrierCode.EqualsIgnoreCase("FDXC"))
    {
      carrierName.SetText("FedEx Cargo");
    }
    else if (carrierCode.EqualsIgnoreCase("FXCC"))
    {
      carrierName.SetText("FedEx Custom Critical®");
    }
    else if (carrierCode.EqualsIgnoreCase("FXFR"))
    {
      carrierName.SetText("FedEx Freight®");
    }
    else
    {
      carrierName.Clear();
    }
    estimatedPickup.SetText(TruncateToTen(GetTrackDetailValue("/EstimatedPickupTimestamp"), scratch));
		apiVersion.SetText(GetTrackDetailValue("/ShipmentWeight/Value"));
    // int.Parse throws FormatException or OverflowException if PackageCount is not a valid Int32.
    if (((LicenseChecker)this).Lv(GetTrackDetailValue("/PackageCount")) > 0)
    {
      packageCount = int.Parse(GetTrackDetailValue("/PackageCount"));
    }
    else
    {
      packageCount = 0;
    }
  }
  /// <summary>
  /// The base state is cleared first, then this class's own fields; the per-detail CodeLists are
  /// not cleared here and are refilled by the next ParseTrackDetails.
  /// </summary>
  public override void ResetRequest()
  {
    base.ResetRequest();
    requestType.Clear();
    trackDetailIndex = packageCount = identifierType = 0;
    shipDateRangeBegin.Clear();
    shipDateRangeEnd.Clear();
    accountNumber.Clear();
    reservedText1.Clear();
    reservedText2.Clear();
    recipients.Clear();
    destinationAddress.Fq();
    originAddress.Fq();
    sender.ClearAll();
    shipDate.Clear();
    events.Clear();
  }
  /// <summary>
  /// Writes one Recipients element for the recipient at index: the type name from GetLevel, the
  /// address from GetDetail, one NotificationEventsRequested entry per set flag in the order
  /// shipment, exception, delivery, and the format name from GetStatusCode. The list item must be a
  /// StatusRecord or the cast throws InvalidCastException.
  /// </summary>
  private void WriteRecipient(XmlRequestWriter writer, int index)
  {
		StatusRecord recipient = (StatusRecord)recipients.Z(index);
    writer.n("<Recipients>\r\n");
    writer.Ev("EMailNotificationRecipientType", ServiceLabelName(recipient.GetLevel()));
    writer.n("<EMailAddress>");
    writer.n(recipient.GetDetail());
    writer.n("</EMailAddress>\r\n");
    if (recipient.IsFlagOne())
    {
      writer.Ev("NotificationEventsRequested", "ON_SHIPMENT");
    }
    if (recipient.IsFlagTwo())
    {
      writer.Ev("NotificationEventsRequested", "ON_EXCEPTION");
    }
    if (recipient.IsFlagFour())
    {
      writer.Ev("NotificationEventsRequested", "ON_DELIVERY");
    }
    writer.Ev("Format", SpecialServiceName(recipient.GetStatusCode()));
    writer.n("</Recipients>\r\n");
  }
  /// <summary>
  /// Each reply path helper adds the /Envelope/Body prefix when useSoap is set; for example the
  /// track path is /Envelope/Body/TrackReply/ with SOAP and /TrackReply/ without.
  /// </summary>
  private string NotificationReplyPath()
  {
    return (useSoap) ? "/Envelope/Body/TrackNotificationReply/" : "/TrackNotificationReply/";
  }
  private string LetterReplyPath()
  {
    return (useSoap) ? "/Envelope/Body/SignatureProofOfDeliveryLetterReply/" : "/SignatureProofOfDeliveryLetterReply/";
  }
  private string FaxReplyPath()
  {
    return (useSoap) ? "/Envelope/Body/SignatureProofOfDeliveryFaxReply/" : "/SignatureProofOfDeliveryFaxReply/";
  }
  private string TrackReplyPath()
  {
    return (useSoap) ? "/Envelope/Body/TrackReply/" : "/TrackReply/";
  }
  /// <summary>
  /// Sends a track notification request for trackingNumber, then reads the destination address and
  /// the common reply fields. requestType is set first so that ProcessReply, run last, reads the
  /// notification paths.
  /// </summary>
  public void RequestTrackNotification(string trackingNumber)
  {
    XmlRequestWriter writer = new XmlRequestWriter();
    requestType.SetText("NOTIFICATION");
    WriteSoapEnvelopeStart(writer, "TrackNotificationRequest", "http://fedex.com/ws/track/v6");
    WriteWebAuthenticationDetail(writer);
    writer.n("<TransactionDetail>\r\n<CustomerTransactionId>test notification request</CustomerTransactionId>\r\n</TransactionDetail>\r\n");
    writer.n("<Version>\r\n<ServiceId>trck</ServiceId>\r\n<Major>6</Major>\r\n<Intermediate>0</Intermediate>\r\n<Minor>0</Minor>\r\n</Version>\r\n");
    writer.Ev("TrackingNumber", trackingNumber);
    // ShipDateRangeBegin is written before the end is adjusted; when Lv gives 0 for the end and a
    // positive value for the begin, the end is set to the begin, so both range elements carry the
    // same date and the stored end keeps it afterward.
    writer.Ev("ShipDateRangeBegin", GetLengthUnit());
    if (((LicenseChecker)this).Lv(GetShipTime()) == 0 && ((LicenseChecker)this).Lv(GetLengthUnit()) > 0)
    {
      SetShipDateRangeEnd(GetLengthUnit());
    }
    writer.Ev("ShipDateRangeEnd", GetShipTime());
    writer.Ev("SenderEMailAddress", sender.GetEmail());
    writer.Ev("SenderContactName", sender.GetFullName());
    writer.n("<NotificationDetail>\r\n");
    // Only the first recipient's note is sent, as the single PersonalMessage.
    if (recipients.H() > 0)
    {
			StatusRecord firstRecipient = (StatusRecord)recipients.Z(0);
      writer.Ev("PersonalMessage", firstRecipient.GetNote());
    }
    for (int index = 0; index < recipients.H(); index++)
    {
      WriteRecipient(writer, index);
    }
    writer.n("</NotificationDetail>\r\n");
    WriteSoapEnvelopeEnd(writer, "TrackNotificationRequest");
    SendRequest(writer.q());
    // Faults are checked before the reply path, and ThrowIfFault is given the fault path that was
    // found.
    if (avi.LK("/soapenv:Fault/"))
    {
      ThrowIfFault("/soapenv:Fault/");
    }
    else if (avi.LK("/Envelope/Body/Fault"))
    {
      ThrowIfFault("/Envelope/Body/Fault/");
    }
    else if (avi.LK(NotificationReplyPath()))
    {
      ParseNotifications(NotificationReplyPath());
    }
    // The destination address is read after the fault checks whether or not the notification reply
    // path was found.
    destinationAddress.FC(GetNotificationValue("Packages/Destination/StreetLines"));
    destinationAddress.Fr(GetNotificationValue("Packages/Destination/City"));
    destinationAddress.Fv(GetNotificationValue("Packages/Destination/StateOrProvinceCode"));
    destinationAddress.Fq(GetNotificationValue("Packages/Destination/CountryCode"));
    destinationAddress.Fy(GetNotificationValue("Packages/Destination/PostalCode"));
    destinationAddress.FH(I(GetNotificationValue("Packages/Destination/Residential"), "true") == 0);
    ProcessReply();
  }
  /// <summary>
  /// Sends the fax form of the signature-proof request and returns the confirmation number read
  /// from the fax reply path.
  /// </summary>
  public string RequestFaxConfirmationNumber(string trackingNumber)
  {
		string confirmationNumber = "";
    SendSignatureProofRequest(trackingNumber, 1);
    confirmationNumber = MO(FaxReplyPath(), "FaxConfirmationNumber");
    return confirmationNumber;
  }
  /// <summary>
  /// Sends the letter form of the signature-proof request and returns the Letter text as bytes
  /// after DecodeIfBase64.
  /// </summary>
  public byte[] FreightClassCode(string trackingNumber)
  {
		byte[] letterBytes;
		TextBuffer letter = new TextBuffer();
    SendSignatureProofRequest(trackingNumber, 0);
    letter.SetText(MO(LetterReplyPath(), "Letter"));
    letter.DecodeIfBase64();
		letterBytes = letter.GetBytes();
    return letterBytes;
  }
  /// <summary>
  /// Same request as FreightClassCode, but the decoded letter buffer is passed to Mv with fileName
  /// instead of being returned.
  /// </summary>
  public void SaveSignatureLetter(string trackingNumber, string fileName)
  {
		TextBuffer letter = new TextBuffer();
    SendSignatureProofRequest(trackingNumber, 0);
    letter.SetText(MO(LetterReplyPath(), "Letter"));
    letter.DecodeIfBase64();
    Mv(fileName, letter);
  }
  /// <summary>
  /// Mode 0 builds the letter request and mode 1 the fax request; the mode picks the element names,
  /// the letter format or fax contact block, and the reply path to parse. requestType SPOD matches
  /// neither branch in ProcessReply.
  /// </summary>
  public void SendSignatureProofRequest(string trackingNumber, int mode)
  {
    XmlRequestWriter writer = new XmlRequestWriter();
    requestType.SetText("SPOD");
    recipients.A(1);
    if (mode == 0)
    {
      WriteSoapEnvelopeStart(writer, "SignatureProofOfDeliveryLetterRequest", "http://fedex.com/ws/track/v6");
    }
    else if (mode == 1)
    {
      WriteSoapEnvelopeStart(writer, "SignatureProofOfDeliveryFaxRequest", "http://fedex.com/ws/track/v6");
    }
    WriteWebAuthenticationDetail(writer);
    writer.n("<TransactionDetail>\r\n<CustomerTransactionId>test SPOD request</CustomerTransactionId>\r\n");
      if (mode == 0)
      {
        writer.n("</TransactionDetail>\r\n<Version>\r\n<ServiceId>trck</ServiceId>\r\n<Major>6</Major>\r\n");
      }
    else if (mode == 1)
    {
      writer.n("</TransactionDetail>\r\n<Version>\r\n<ServiceId>trck</ServiceId>\r\n<Major>6</Major>\r\n");
    }
    writer.n("<Intermediate>0</Intermediate>\r\n<Minor>0</Minor>\r\n</Version>\r\n");
    writer.n("<QualifiedTrackingNumber>");
    writer.Ev("TrackingNumber", trackingNumber);
    // This calls the base class's GetShipDate; this class's own GetShipDate returns
    // trackDetailIndex instead.
    writer.Ev("ShipDate", base.GetShipDate());
    writer.Ev("AccountNumber", GetApiVersion());
    writer.n("</QualifiedTrackingNumber>");
    if (mode == 0)
    {
      writer.n("<LetterFormat>PDF</LetterFormat>\r\n");
    }
    else if (mode == 1)
    {
			// The fax recipient is the first item in recipients, which must be a StatusRecord.
			StatusRecord faxRecipient = (StatusRecord)recipients.Z(0);
      writer.n("<FaxSender>\r\n");
      writer.n("<Contact>\r\n");
      writer.Ev("PersonName", sender.GetFullName());
      writer.Ev("PhoneNumber", sender.GetCompany());
      writer.n("</Contact>\r\n");
      writer.n("</FaxSender>\r\n");
      writer.n("<FaxRecipient>\r\n");
      writer.n("<Contact>\r\n");
      writer.Ev("PersonName", faxRecipient.GetReason());
      writer.Ev("FaxNumber", faxRecipient.GetCode());
      writer.n("</Contact>\r\n");
      writer.n("</FaxRecipient>\r\n");
    }
    if (mode == 0)
    {
      WriteSoapEnvelopeEnd(writer, "SignatureProofOfDeliveryLetterRequest");
    }
    else if (mode == 1)
    {
      WriteSoapEnvelopeEnd(writer, "SignatureProofOfDeliveryFaxRequest");
    }
    SendRequest(writer.q());
		string replyPath = "";
    if (mode == 0)
    {
      replyPath = LetterReplyPath();
    }
    else if (mode == 1)
    {
      replyPath = FaxReplyPath();
    }
    if (avi.LK("/soapenv:Fault/"))
    {
      ThrowIfFault("/soapenv:Fault/");
    }
    else if (avi.LK("/Envelope/Body/Fault"))
    {
      ThrowIfFault("/Envelope/Body/Fault/");
    }
    else if (avi.LK(replyPath))
    {
      ParseNotifications(replyPath);
    }
    ProcessReply();
  }
  /// <summary>
  /// Sends a track request for identifier, then fills origin and destination addresses, weight
  /// unit, per-detail lists, events and the common reply fields. The identifier type comes from
  /// identifierType through GetRequestXml and PackageCodeName.
  /// </summary>
  public void TrackPackage(string identifier)
  {
    XmlRequestWriter writer = new XmlRequestWriter();
    requestType.SetText("TRACK");
    WriteSoapEnvelopeStart(writer, "TrackRequest", "http://fedex.com/ws/track/v6");
    WriteWebAuthenticationDetail(writer);
    writer.n("<TransactionDetail>\r\n<CustomerTransactionId>test track</CustomerTransactionId>\r\n");
    writer.n("</TransactionDetail>\r\n<Version>\r\n<ServiceId>trck</ServiceId>\r\n<Major>6</Major>\r\n");
    writer.n("<Intermediate>0</Intermediate>\r\n<Minor>0</Minor>\r\n</Version>\r\n<PackageIdentifier>\r\n");
    writer.Ev("Value", identifier);
    writer.Ev("Type", PackageCodeName(GetRequestXml()));
    writer.n("</PackageIdentifier>\r\n");
    writer.Ev("ShipDateRangeBegin", GetLengthUnit());
    if (((LicenseChecker)this).Lv(GetShipTime()) == 0 && ((LicenseChecker)this).Lv(GetLengthUnit()) > 0)
    {
      SetShipDateRangeEnd(GetLengthUnit());
    }
    writer.Ev("ShipDateRangeEnd", GetShipTime());
    // The account number and destination are sent only for a nonzero identifierType, and the
    // destination also needs Lv to be nonzero for both FE and FF; PostalCode is written from FF
    // and CountryCode from FE.
    if (GetRequestXml() != 0)
    {
      writer.Ev("ShipmentAccountNumber", GetApiVersion());
    }
    if (GetRequestXml() != 0 && ((LicenseChecker)this).Lv(destinationAddress.FE()) != 0 && ((LicenseChecker)this).Lv(destinationAddress.FF()) != 0)
    {
      writer.n("<Destination>\r\n");
      writer.Ev("PostalCode", destinationAddress.FF());
      writer.Ev("CountryCode", destinationAddress.FE());
      writer.n("</Destination>\r\n");
    }
    writer.n("<IncludeDetailedScans>true</IncludeDetailedScans>\r\n");
    WriteSoapEnvelopeEnd(writer, "TrackRequest");
    SendRequest(writer.q());
    // Only the soapenv fault path is checked here; when there is no TrackReply path,
    // ParseNotifications is given the TrackDetails path instead.
    if (avi.LK("/soapenv:Fault/"))
    {
      ThrowIfFault("/soapenv:Fault/");
    }
    else if (avi.LK(TrackReplyPath()))
    {
      ParseNotifications(TrackReplyPath());
    }
    else
    {
			TextBuffer detailsPath = new TextBuffer();
			detailsPath.Append(TrackReplyPath());
      detailsPath.Append("TrackDetails/");
      ParseNotifications(detailsPath.q());
    }
    // If events.H() is 0 and resultBuffer has any length, EngineException 527 is thrown with
    // resultBuffer.q() as its message, before any address or detail is stored.
    if (events.H() == 0 && resultBuffer.Length() > 0)
    {
      throw new EngineException(527, resultBuffer.q());
    }
    originAddress.FC(GetTrackDetailValue("/OriginLocationAddress/StreetLines"));
    originAddress.Fr(GetTrackDetailValue("/OriginLocationAddress/City"));
    originAddress.Fv(GetTrackDetailValue("/OriginLocationAddress/StateOrProvinceCode"));
    originAddress.Fq(GetTrackDetailValue("/OriginLocationAddress/CountryCode"));
    originAddress.Fy(GetTrackDetailValue("/OriginLocationAddress/PostalCode"));
    originAddress.FH(I(GetTrackDetailValue("/OriginLocationAddress/Residential"), "true") == 0);
    destinationAddress.FC(GetTrackDetailValue("/DestinationAddress/StreetLines"));
    destinationAddress.Fr(GetTrackDetailValue("/DestinationAddress/City"));
    destinationAddress.Fv(GetTrackDetailValue("/DestinationAddress/StateOrProvinceCode"));
    destinationAddress.Fq(GetTrackDetailValue("/DestinationAddress/CountryCode"));
    destinationAddress.Fy(GetTrackDetailValue("/DestinationAddress/PostalCode"));
    destinationAddress.FH(I(GetTrackDetailValue("/DestinationAddress/Residential"), "true") == 0);
    SetWeightUnit(GetTrackDetailValue("/ShipmentWeight/Units"));
    // events is cleared right before ParseEvents because ParseEvents only appends; ProcessReply
    // runs last so it sees the TRACK request type set at the top.
    events.Clear();
    ParseTrackDetails();
    ParseEvents();
    ProcessReply();
  }
  /// <summary>
  /// Forwards notification text to the host only when mt is null and a listener was found in the
  /// constructor.
  /// </summary>
  public override void OnNotificationText(string text)
  {
    if (mt == null && listener != null)
    {
      listener.FireNotification(text);
    }
  }

  /// <summary>
  /// Handles Overwrite and WeightUnit here and passes any other option to the base class. For
  /// Overwrite, when y() is true it reports avk as True or False; otherwise it stores option.I()
  /// into avk. WeightUnit can only be read; in every other case both options fall through to the
  /// empty-string return.
  /// </summary>
  protected internal override string GetOptionValue(FieldReader option)
  {
    if (option.A("Overwrite"))
    {
      if (option.y())
      {
        return (avk) ? "True" : "False";
      }
      avk = option.I();
    }
    else if (option.A("WeightUnit"))
    {
      if (option.y())
      {
        return base.GetWeightUnit();
      }
    }
    else
    {
      return base.GetOptionValue(option);
    }
    return "";
  }
}


}
