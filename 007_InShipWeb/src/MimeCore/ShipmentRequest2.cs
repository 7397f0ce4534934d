/*
 * Builds and posts a shipment creation request for one stored shipment, then hands the reply to
 * the inherited parser. CreateShipment calls SubmitShipment. SubmitShipment validates required
 * settings and addresses, then writes either a contract shipment or a non-contract shipment XML
 * document. It picks the matching media type and resource path, posts the document, checks errors
 * and parses the reply for the same index. Most addresses, contacts, flags and writer helpers come
 * from ShipmentRequest3; this class adds a service type limited to 0 and 90 through 94.
 */
namespace MimeCore

{
internal sealed class ShipmentRequest2

  : ShipmentRequest3

{

  /// <summary>
  /// Read through GetConfig during validation and written as the service code in both the delivery
  /// spec and the return spec.
  /// </summary>
  private int serviceType;


  public int GetConfig()

  {

    return this.serviceType;

  }


  public void SetServiceType(

   int value)

  {

    // Example: 92 is stored, while 95 throws EngineException 528 and keeps the old value.
    if (!(value==0

      ||

          (value>=90 &&

       value<=94)

      ))

    {

      throw new EngineException(528,

        "Only domestic services for Canada Post are supported.");

    }


    this.serviceType=value;

  }


  /// <summary>
  /// Null unless the host passed to the constructor implements IVoidErrorNotifier.
  /// </summary>
  internal IVoidErrorNotifier Host;


  public ShipmentRequest2(

    object host,

    object context

  ) : base(

    host,

    context)

  {

    if (host is IVoidErrorNotifier)

    {

      Host=(IVoidErrorNotifier)host;

    }


    // Any EngineException from Reset is swallowed, so construction itself does not fail on it.
    try

    {

    Reset();

    }

    catch(EngineException)

    {

    }

  }



  private void ValidateShipment(

    ExportRecord shipment)

  {

  // The checks run in a fixed order and throw EngineException 593 on the first empty value. The
  // service check tests the product code text rather than the stored number.
  if (Len(Config.GetUserId())==0)

  {

    throw new EngineException(593,

      "UserId is a required property.");

  }


  if (Len(Config.GetPassword())==0)

  {

  throw new EngineException(593,

    "Password is a required property.");

  }


  if (Len(Config.GetCustomerNumber())==0)

  {

    throw new EngineException(593,

      "AccountNumber is a required property.");

  }


  if (Len(GetProductCode(GetConfig()))==0)

  {

    throw new EngineException(593,

      "You must specify a ServiceType.");

  }


  if (Len(GetSenderCompany())==0)

  {

    throw new EngineException(593,

      "You must specify a SenderCompany.");

  }


  if (Len(GetSenderPhone())==0)

  {

    throw new EngineException(593,

      "You must specify a SenderPhone.");

  }


  if (Len(GetSenderAddress1())==0)

  {

    throw new EngineException(593,

      "You must specify a SenderAddress1.");

  }


  if (Len(GetSenderCity())==0)

  {

    throw new EngineException(593,

      "You must specify a SenderCity.");

  }


  if (Len(GetSenderProvince())==0)

  {

    throw new EngineException(593,

      "You must specify a SenderProvince.");

  }


  if (Len(GetSenderPostalCode())==0)

  {

    throw new EngineException(593,

      "You must specify a SenderPostalCode.");

  }


  if (Len(GetRecipientAddress1())==0)

  {

    throw new EngineException(593,

      "You must specify a RecipientAddress1.");

  }


  if (Len(GetRecipientCity())==0)

  {

    throw new EngineException(593,

      "You must specify a RecipientCity.");

  }


  if (Len(GetRecipientProvince())==0)

  {

    throw new EngineException(593,

      "You must specify a RecipientProvince.");

  }


  if (Len(GetRecipientPostalCode())==0)

  {

    throw new EngineException(593,

      "You must specify a RecipientPostalCode.");

  }


  if (Len(shipment.DefaultFormat())==0)

  {

    throw new EngineException(593,

      "You must specify a weight for this package in kilograms (i.e. 99.999).");

  }

  }



  private int SubmitShipment(

    int index)

  {

    // The shipment is looked up by index before validation, and its weight text also fills the
    // weight element.
    ExportRecord shipment=(ExportRecord)Shipments.Get(index);

    XmlRequestWriter
     writer;

    TextBuffer contentType, resource;


    ValidateShipment(shipment);


    writer = new XmlRequestWriter();

    // A contract id selects the contract shipment root, whose namespace comes from
    // WriteShipmentNamespace, and adds group, shipping point and mailing date. Without a contract
    // id, the fixed non-contract root is used and those three elements are left out.
    if (Len(Config.GetContractId()) > 0)

    {

      TextBuffer element = new TextBuffer();

      TextBuffer ns = new TextBuffer();


      WriteShipmentNamespace(ns);

      element.Assign("shipment xmlns=\"");

      element.Append(ns.GetText());

      element.Append("\"");

      writer.BeginElement(element.GetText(),

       true);

      writer.WriteElement("group-id",

       GetGroupId());

      writer.WriteElement("requested-shipping-point",

       GetShippingPoint());


      writer.WriteElement("expected-mailing-date", Language.GetText());

    }

    else

    {

      writer.BeginElement("non-contract-shipment xmlns=\"http://www.canadapost.ca/ws/ncshipment\"",

       true);

    }


    writer.BeginElement("delivery-spec",

     true);

    writer.WriteElement("service-code",

     GetProductCode(serviceType));


    // The sender block is built from ReturnAddress and ReturnContact, and the destination block
    // from SenderAddress and SenderContact.
    WriteAddress(writer,

     ReturnAddress,

     ReturnContact,

     "sender");


    WriteAddress(writer,

     SenderAddress,

     SenderContact,

     "destination");


    WriteOptions(writer,

     index);


    writer.OpenElement("parcel-characteristics");


    writer.WriteElement("weight",

      shipment.DefaultFormat());


    if (shipment.LineCount() > 0 &&

      shipment.Priority() > 0 &&

      shipment.VersionNumber() > 0)

    {

      writer.OpenElement("dimensions");


      writer.WriteNumberElement("length",

       shipment.LineCount());


      writer.WriteNumberElement("width",

       shipment.Priority());


      writer.WriteNumberElement("height",

       shipment.VersionNumber());


      writer.CloseElement("dimensions");

    }


    // The document element appears only in non-contract requests and is true for FilingType 2.
    if (Len(Config.GetContractId())==0)

    {

      writer.WriteElement("document",

       shipment.FilingType()==2 ?

       "true" : "false");

    }


    writer.WriteElement("unpackaged",

      shipment.FilingType()==0 ?

       "true" : "false");


    writer.WriteElement("mailing-tube",

      shipment.FilingType()==28 ?

       "true" : "false");


    writer.CloseElement("parcel-characteristics");


    WriteNotification(

      writer);


    // Print preferences are written only in contract requests.
    if (Len(Config.GetContractId()) > 0)

    {

      writer.OpenElement("print-preferences");


      writer.WriteElement("output-format",

        OutputFormatName(

          GetOutputFormat()));


      writer.WriteElement("encoding",

        EncodingName(

          GetEncoding()));


      writer.CloseElement("print-preferences");

    }


    writer.OpenElement("preferences");


    writer.WriteElement("show-packing-instructions",

     ShowPackagingInstructions ?

     "true" : "false");


    writer.CloseElement("preferences");


    WriteReferences(

     writer,

     shipment.PortOfExit());


    WriteCustoms(writer);


    // A COD remittance address is added only when the COD flag is set and street, city, province,
    // postal code and company are all filled; if any of them is empty, the block is left out
    // without an error.
    if ((TickCount &

      FlagValues.CollectOnDelivery)!=0 &&

      Len(CodRecipient.GetStreet()) > 0 &&

      Len(CodRecipient.GetCity()) > 0 &&

      Len(CodRecipient.GetProvince()) > 0 &&

      Len(CodRecipient.GetPostalCode()) > 0 &&

      Len(CodRecipientContact.GetCompany()) > 0)

    {

      WriteAddress(writer,

       CodRecipient,

       CodRecipientContact,

       "cod-remittance");

    }


    writer.CloseElement("delivery-spec");


    // A return spec is written only for contract shipments that have the ReturnShipment bit set.
    if ((TickCount &

      FlagValues.ReturnShipment)!=0 &&

      Len(Config.GetContractId()) > 0)

    {

      // If any part of the receiver address is empty, the return address is assigned in its place,
      // and an empty receiver name brings in the return contact. These assignments remain in
      // effect after the call.
      if (Len(ReceiverAddress.GetStreet())==0 ||

        Len(ReceiverAddress.GetCity())==0 ||

        Len(ReceiverAddress.GetProvince())==0 ||

        Len(ReceiverAddress.GetPostalCode())==0)

      {

        ReceiverAddress=ReturnAddress;

      }


      if (Len(ReceiverContact.GetName())==0)

      {

        ReceiverContact=ReturnContact;

      }


      writer.BeginElement("return-spec",

       true);

      writer.WriteElement("service-code",

       GetProductCode(serviceType));


      WriteAddress(writer,

       ReceiverAddress,

       ReceiverContact,

       "return-recipient");


      writer.WriteElement("return-notification",

       ReceiverContact.GetEmail());


      writer.CloseElement("return-spec");

    }


    if (Len(Config.GetContractId()) > 0)

    {

      writer.CloseElement("shipment");

    }

    else

    {

      writer.CloseElement("non-contract-shipment");

    }


    resource=new TextBuffer();


    // For customer number 123, the contract path is rs/123/123/shipment and the non-contract path
    // is rs/123/ncshipment.
    if (Len(Config.GetContractId()) > 0)

    {

      contentType=new TextBuffer();


      WriteShipmentContentType(contentType);


      SetAccept(contentType.GetText());

      SetContentType(contentType.GetText());


      resource.Assign("rs/");

      resource.Append(Config.GetCustomerNumber());

      resource.Append("/");

      resource.Append(Config.GetCustomerNumber());

      resource.Append("/shipment");

    }

    else

    {

    SetAccept("application/vnd.cpc.ncshipment+xml");

    SetContentType("application/vnd.cpc.ncshipment+xml");


    resource.Assign("rs/");

    resource.Append(Config.GetCustomerNumber());

    resource.Append("/ncshipment");

    }


    ExecutePost(resource.GetText(),

      writer.GetText());


    ((PostalServiceClient)this).CheckErrors();


    // The reply is parsed into the shipment at the same index, and Attempts is returned as the
    // result.
    ParseShipmentResponse(index);

    return Attempts;
  }



  public

  override void Reset(

    )

  {

    base.Reset();

  }



  /// <summary>
  /// Public entry point, where index selects the entry in Shipments to send.
  /// </summary>
  public int CreateShipment(

    int index)

  {

    return SubmitShipment(index);

  }



  protected internal

    override string ProcessOption(

    FieldReader option)

  {

    return base.ProcessOption(option);

  }


}


} // End namespace
