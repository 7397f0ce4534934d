/*
 * Builds a rate quote request for the postal rate web service, posts it, and turns the price-quote
 * reply into a list of quote objects plus parallel GST, PST and HST lists. CheckErrors runs
 * GetFormattedError. That method reads the first entry of Packages, validates required settings,
 * writes the mailing-scenario XML, posts it, and then calls OnRequestComplete to parse the reply.
 * AddOptions adds option codes from the base TickCount flags and the package. ProcessOption
 * exposes the tax lists by index. Reset clears all request and reply state before handing on to
 * the base class.
 */
using System;



namespace MimeCore {

internal sealed class

RateQuoteRequest:PostalServiceClient

{


  /// <summary>
  /// Set only when the host passed to the constructor implements IServiceErrorNotifier; otherwise
  /// it stays null.
  /// </summary>
  internal IServiceErrorNotifier Host;

  /// <summary>
  /// Either 0, which means no services element is written, or a value from 90 through 108, as
  /// SetServiceType enforces.
  /// </summary>
  private int serviceType;

  protected internal ObjectList Packages=new ObjectList();

  /// <summary>
  /// Filled by OnRequestComplete with one CommodityLine per price-quote, and entry i lines up with
  /// entry i of each tax list.
  /// </summary>
  protected internal ObjectList Quotes=new ObjectList();

  private PostalAddress2 recipient=new PostalAddress2();

  private PostalAddress2 sender=new PostalAddress2();

  private CodeList gstAmounts = new CodeList();

  private CodeList pstAmounts = new CodeList();

  private CodeList hstAmounts = new CodeList();

  /// <summary>
  /// Sent as the amount of the COD option when the CollectOnDelivery flag is set.
  /// </summary>
  private TextBuffer codAmount = new TextBuffer();


  public

  RateQuoteRequest(

  object host,

    object context

  ): base(

    host,

    context)

  {

    if (host is IServiceErrorNotifier )

    {

    this.Host=(IServiceErrorNotifier)host;

    }


    // Any EngineException from Reset is swallowed, so construction itself never fails on it.
    try

    {

    this.Reset();

    }

    catch(EngineException)

    {

    }

  }


  public PostalAddress2 GetConfig(

    )

  {

    return recipient;

  }


  public PostalAddress2 GetTickCount(

    )

  {

      return sender;

  }
  

  public string GetUsername(

    )

  {

      return codAmount.GetText();

  }

  
  /// <summary>
  /// Returns the sender postal code, which is also what the request writes as origin-postal-code.
  /// </summary>
  public string GetPassword(

    )

  {

    return sender.GetPostalCode();

  }


  public int GetLanguage(

    )

  {

    return serviceType;

  }


  /// <summary>
  /// The index follows the order of price-quote elements in the last reply, starting at 0.
  /// </summary>
  public string GetGstAmount(

    int index)

  {

    return gstAmounts.Get(index);

  }


  public string GetPstAmount(

    int index)

  {

    return pstAmounts.Get(index);

  }

  
  public string GetHstAmount(

     int index)
  
  {
      return this.hstAmounts.Get(index);
  }
  

  public ObjectList GetResponseText(

    )

  {

    return Packages;

  }


  public ObjectList GetRequestText(

    )

  {

    return this.Quotes;

  }


  public void SetRecipient(

    PostalAddress2 value)

  {

    recipient=value;

  }


  public void SetSender(

    PostalAddress2 value)

  {

    sender=value;

  }


  /// <summary>
  /// Copies the detail into the existing recipient object instead of replacing that object.
  /// </summary>
  public void AddRecipientDetail(

    AddressData detail)

  {

    recipient.CopyFrom(detail);

  }


  public void AddSenderDetail(

    AddressData detail)

  {

    sender.CopyFrom(detail);

  }


  public void SetCodAmount(

    string value)

  {

    codAmount.Assign(value);

  }

 
  /// <summary>
  /// Example: 95 is stored, while 50 or 109 throws EngineException 528 and leaves the previous
  /// value in place.
  /// </summary>
  public void SetServiceType(

     int value)
  {
    if (!(value==0

      ||
          (value >= 90 && value <= 108))

      )

    {

      throw new EngineException(528, "Invalid Service Type.");

    }


    serviceType=value;

  }


  public void CheckErrors(

    )

  {

    // Builds, sends and parses the whole quote through GetFormattedError; a missing required value
    // surfaces as EngineException 593.
    this.GetFormattedError();

  }


  public override void Reset(

    )

  {

    Packages.Clear();

    Quotes.Clear();


    codAmount.Clear();

    gstAmounts.RemoveAll();

    pstAmounts.RemoveAll();

    hstAmounts.RemoveAll();

    recipient.Clear();

    sender.Clear();

    serviceType=0;

    // The base Reset runs last, after this class has cleared its own lists, buffers, addresses and
    // service type.
    base.Reset();

  }


  public void GetFormattedError(

    )

  {

    // Only the first package is quoted, so Packages must hold at least one ExportRecord before
    // this call.
    ExportRecord package=(ExportRecord)Packages.Get(0);

    XmlRequestWriter
     writer;


    // The checks run in this order, and the first empty value stops the request before any XML is
    // written.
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


    if (Len(sender.GetPostalCode())==0)

    {

    throw new EngineException(593,

      "Sender PostalCode is a required property.");

    }


    // DefaultFormat supplies the package weight text, which also becomes the weight element below.
    if (Len(package.DefaultFormat())==0)

    {

    throw new EngineException(593,

      "You must specify a weight for this package in kilograms (i.e. 99.999).");

    }


    writer = new XmlRequestWriter();

    writer.AppendRaw("<mailing-scenario xmlns=\"http://www.canadapost.ca/ws/ship/rate\">");

    // A contract id switches the quote to commercial and adds the customer number and contract id.
    // Without a contract id, a counter quote is requested.
    if (Len(Config.GetContractId()) > 0)

    {

      writer.WriteTextElement("customer-number", Config.GetCustomerNumber(), true);

      writer.WriteTextElement("contract-id", Config.GetContractId(), true);


      writer.WriteElement("quote-type", "commercial");

    }

    else

    {

      writer.WriteElement("quote-type", "counter");

    }


    writer.WriteElement("expected-mailing-date", this.Language.GetText());


    // ItemCount is passed as the signature option value and Destination as the coverage amount.
    AddOptions(writer, package.ItemCount(), package.Destination());


    writer.OpenElement("parcel-characteristics");


    writer.WriteElement("weight", package.DefaultFormat());


    // Dimensions are written only when length, width and height are all positive; a single zero
    // drops the whole dimensions element.
    if (package.LineCount() > 0 &&

      package.Priority() > 0 &&

      package.VersionNumber() > 0)

    {

      writer.OpenElement("dimensions");


      writer.WriteNumberElement("length", package.LineCount());


      writer.WriteNumberElement("width", package.Priority());


      writer.WriteNumberElement("height", package.VersionNumber());


      writer.CloseElement("dimensions");

    }


    // FilingType 0 marks the parcel as unpackaged and 28 marks it as a mailing tube; any other
    // value writes false for both.
    writer.WriteElement("unpackaged", package.FilingType()==0 ? "true" : "false");


    writer.WriteElement("mailing-tube", package.FilingType()==28 ? "true" : "false");


    writer.CloseElement("parcel-characteristics");


    // A serviceType of 0 leaves the services element out entirely.
    if (serviceType != 0)

    {

      writer.OpenElement("services");


      writer.WriteElement("service-code", GetProductCode(serviceType));


      writer.CloseElement("services");

    }


    writer.WriteTextElement("origin-postal-code", GetPassword(), true);


    writer.OpenElement("destination");

    // The recipient country picks the destination kind. US needs a postal code, which is sent as
    // zip-code. Any country other than US or CA is sent by country code alone. CA needs a postal
    // code for the domestic block.
    if (CompareText(recipient.GetCountry(), "US")==0)

    {

    if (Len(recipient.GetPostalCode())==0)

      throw new EngineException(593,

        "Recipient PostalCode is a required property when shipping to US addresses.");


    writer.OpenElement("united-states");


    writer.WriteElement("zip-code", recipient.GetPostalCode());


    writer.CloseElement("united-states");

    }

    else

    {

    if (CompareText(recipient.GetCountry(), "CA")!=0)

    {

      writer.OpenElement("international");


      writer.WriteElement("country-code", recipient.GetCountry());


      writer.CloseElement("international");

    }

    else

    {

    if (Len(recipient.GetPostalCode())==0)

      throw new EngineException(593,

        "Recipient PostalCode is a required property when shipping to CA addresses.");


    writer.OpenElement("domestic");


    writer.WriteElement("postal-code", recipient.GetPostalCode());


    writer.CloseElement("domestic");

    }

    }


    writer.CloseElement("destination");


    writer.AppendRaw("</mailing-scenario>");


    SetAccept("application/vnd.cpc.ship.rate+xml");


    SetContentType("application/vnd.cpc.ship.rate+xml");


    ExecutePost("rs/ship/price",

      writer.GetText());


    // The reply goes through base.CheckErrors first and only then is parsed by OnRequestComplete.
    base.CheckErrors();


    OnRequestComplete();

  }

  /// <summary>
  /// Rebuilds Quotes and the three tax lists from the reply on every call, clearing them first so
  /// results from an earlier request never mix with the new ones.
  /// </summary>
  public

  override void OnRequestComplete(

    )

  {

    int index;

    TextBuffer discountText;

    TextBuffer amount;

    CommodityLine quote;

    TextBuffer surchargeText;

    TextBuffer tag;

    int surcharges;

    int discounts;

    int position;

    int dot;



    Quotes.Clear();

    gstAmounts.RemoveAll();

    pstAmounts.RemoveAll();

    hstAmounts.RemoveAll();



    // Each price-quote element becomes one CommodityLine, and BuildIndexedPath gets index+1
    // because element positions in these paths start at 1.
    int count=CountElements("/price-quotes",

            "price-quote");

    TextBuffer quotePath=new TextBuffer();


    index=0;


    while (index<count)

    {

    quote=new CommodityLine();

    BuildIndexedPath("/price-quotes/", quotePath, index+1);

    quote.SetElementPath(quotePath.GetText());

    quote.SetServiceCode(

      ParseProductCode(

      GetIndexedValue("/price-quotes/price-quote[%i]/service-code", index)

      )

      );

    quote.SetServiceName(

      GetIndexedValue("/price-quotes/price-quote[%i]/service-name", index)

      );

    quote.SetBaseCharge(

      GetIndexedValue("/price-quotes/price-quote[%i]/price-details/base", index)

      );


    // Taxes go into lists held by this request rather than on the quote. They are appended in the
    // same order as Quotes, so GetGstAmount(i) belongs to Quotes entry i.
    gstAmounts.Append(GetIndexedValue("/price-quotes/price-quote[%i]/price-details/taxes/gst", index));
    pstAmounts.Append(GetIndexedValue("/price-quotes/price-quote[%i]/price-details/taxes/pst", index));
    
    this.hstAmounts.Append(

      GetIndexedValue("/price-quotes/price-quote[%i]/price-details/taxes/hst", index)

      );


    quote.SetTotalDue(

      GetIndexedValue("/price-quotes/price-quote[%i]/price-details/due", index)

      );


    // Fresh buffers and zeroed totals for each quote keep one quote's options and adjustments out
    // of the next.
    amount=new TextBuffer();

    discountText=new TextBuffer();

    surchargeText=new TextBuffer();

    dot = 0;

    surcharges = 0;

    discounts = 0;

    position = 1;

    tag=new TextBuffer();


    /* Calculate the total sum of the adjustments (could be added or subtracted) and save

    them as one value, as well as the total sum of the adjustments (surcaharges) and

    save them as another value. This is so that surcharges are not mixed in with the discounts

    when calculating the PackageTotalCost (they have to be added kept separate to be added

    to the base cost in InShip)

  */


    tag.Assign("/price-quotes/price-quote[");

    tag.AppendNumber(index+1);

    tag.Append("]/price-details/options/option[");


    tag.AppendNumber(position);

    tag.Append("]/option-price");



    // Walks option[1], option[2] and so on until a position has no option-price node; every option
    // price counts as a surcharge.
    while(navigator.HasNode(tag.GetText()))

    {



    /* get number value */

    amount.Assign(GetXmlValue(tag.GetText()));

    // The raw text is kept in tag so the digits after the point can be taken from it once amount
    // has been cut at the point. This joins the whole and fractional digits into one integer, so
    // 12.34 is summed as 1234.
    tag.Assign(amount.GetText());




    /* next get all chars after the period in order to round the number */

    dot=amount.IndexOf(".");

    amount.Crop(0,dot);

    amount.Append(tag.SubstringFrom(dot +1));


    surcharges=surcharges+amount.ToInt();


    /* update tag for next adjustment */

    position++;



    tag.Assign("/price-quotes/price-quote[");

    tag.AppendNumber(index+1);

    tag.Append("]/price-details/options/option[");


    tag.AppendNumber(position);

    tag.Append("]/option-price");

    }


    position = 1;



    /* build tag for first adjustment */

    tag.Assign("/price-quotes/price-quote[");

    tag.AppendNumber(index+1);

    tag.Append("]/price-details/adjustments/adjustment[");

    tag.AppendNumber(position);

    tag.Append("]/adjustment-cost");


    while(navigator.HasNode(tag.GetText()))

    {


    /* get number value */

    amount.Assign(GetXmlValue(tag.GetText()));

    tag.Assign(amount.GetText());



    /* next get all chars after the period in order to round the number */

    dot=amount.IndexOf(".");

    amount.Crop(0,dot);

    amount.Append(tag.SubstringFrom(dot +1));



    // A leading minus marks a discount: the sign is dropped and the size is added to discounts,
    // while any other adjustment adds to surcharges. For example, adjustments of -1.50 and 2.00
    // give 150 in discounts and 200 in surcharges.
    if(amount.StartsWith("-"))

    {

    amount.RemoveFirst(1);

    discounts = discounts + amount.ToInt();

    }

    else

    {

    surcharges = surcharges + amount.ToInt();

    }


    /* update tag for next adjustment (surcharge) */

    position++;

    tag.Assign("/price-quotes/price-quote[");

    tag.AppendNumber(index+1);

    tag.Append("]/price-details/adjustments/adjustment[");

    tag.AppendNumber(position);

    tag.Append("]/adjustment-cost");


    }


    // Both integer totals are turned back into text by FormatDecimal before being stored on the
    // quote.
    FormatDecimal(discounts, discountText);
    FormatDecimal(surcharges, surchargeText);


    quote.SetDiscounts(discountText.GetText());

    quote.SetSurcharges(surchargeText.GetText());

    // The expected transit days are mapped to a name, and TransitTimeName returns UNKNOWN for any
    // number outside 1 to 9.
    quote.SetTransitTime(

      TransitTimeName(ParseInt(GetIndexedValue("/price-quotes/price-quote[%i]/service-standard/expected-transit-time", index))));

    quote.SetDeliveryDate(GetIndexedValue("/price-quotes/price-quote[%i]/service-standard/expected-delivery-date", index));

    // Guaranteed is true only when the reply value compares equal to true; anything else gives
    // false.
    quote.SetGuaranteed((CompareText(GetIndexedValue("/price-quotes/price-quote[%i]/service-standard/guaranteed-delivery", index),

      "true")==0 ?

      "true" : "false"));


    Quotes.Add(quote);


    index++;

    }

 }



  protected internal

  void AddOptions(

    XmlRequestWriter writer,

    int signatureOption,

      string coverage)

  {

  // Options are written only when some flag is set and the flags are not exactly the
  // ReturnShipment flag alone, so a return flag combined with other flags still writes the block.
  if (base.TickCount > 0 &&

    base.TickCount != FlagValues.ReturnShipment)

  {

    writer.BeginElement("options",

      true);


    // Values 2, 1 and 4 each add one option code. Because each test is an equality check, at most
    // one of them can apply, and any other value adds none.
    if (signatureOption==2)

    {

      writer.BeginElement("option",

        true);


      writer.WriteElement("option-code",

        "SO");


      writer.CloseElement("option");

    }


    if (signatureOption==1)

    {

      writer.BeginElement("option",

        true);


      writer.WriteElement("option-code",

        "PA18");


      writer.CloseElement("option");

    }


    if (signatureOption==4)

    {

      writer.BeginElement("option",

        true);


      writer.WriteElement("option-code",

        "LAD");


      writer.CloseElement("option");

    }


    // Empty coverage text adds no COV option; otherwise the text is sent unchanged as the option
    // amount.
    if (Len(coverage)!=0)

    {

      writer.BeginElement("option",

        true);


      writer.WriteElement("option-code",

        "COV");


      writer.WriteElement("option-amount",

        coverage);


      writer.CloseElement("option");

    }


    // The remaining options each test one bit of TickCount, so several of them can appear
    // together.
    if ((base.TickCount &

      FlagValues.CollectOnDelivery)!=0)

    {

      writer.BeginElement("option",

        true);


      writer.WriteElement("option-code",

        "COD");


      writer.WriteElement("option-amount",

        codAmount.GetText());


      writer.CloseElement("option");

    }


    if ((base.TickCount &

      FlagValues.HoldForPickup)!=0)

    {

      writer.BeginElement("option",

        true);


      writer.WriteElement("option-code",

        "HFP");


      writer.CloseElement("option");

    }


    if ((base.TickCount &

      FlagValues.DoNotSafeDrop)!=0)

    {

      writer.BeginElement("option",

        true);


      writer.WriteElement("option-code",

        "DNS");


      writer.CloseElement("option");

    }


    writer.CloseElement("options");

  }

  }


  private static

  string TransitTimeName(

    int days)

  {

    switch(days)

    {

      case 1:

        return "ONE_DAY";

      case 2:

        return "TWO_DAYS";

      case 3:

        return "THREE_DAYS";

      case 4:

        return "FOUR_DAYS";

      case 5:

        return "FIVE_DAYS";

      case 6:

        return "SIX_DAYS";

      case 7:

        return "SEVEN_DAYS";

      case 8:

        return "EIGHT_DAYS";

      case 9:

        return "NINE_DAYS";

      default:

        return "UNKNOWN";

    }

  }


  /* overrides for custom price parsing */

  protected internal

    override string ProcessOption(

    FieldReader option)

  {

    // Each of the three tax names returns the indexed entry from its list, or empty text when the
    // option carries no index. Any other name goes to the base handler.
    if (option.Matches("CanadaGstAmount"))

    {

    if (option.HasIndex())

    {

      return GetGstAmount(option.GetIndex());

    }


    return "";

    }


    if (option.Matches("CanadaPstAmount"))

    {

    if (option.HasIndex())

    {

      return GetPstAmount(option.GetIndex());

    }


    return "";

    }


    if (option.Matches("CanadaHstAmount"))

    {

    if (option.HasIndex())

    {

      return GetHstAmount(option.GetIndex());

    }


    return "";

    }


    return base.ProcessOption(option);

  }


}


} // End namespace
